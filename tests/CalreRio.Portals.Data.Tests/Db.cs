using System.Data.SqlClient;
using CalreRio.Portals.Data.Helpers;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>
    /// Puts a test's own rows in the database the library reads (through the "navision"
    /// connection string, so through stubs/SqlServer): tables are named without the company.
    /// </summary>
    public static class Db
    {
        public static void Clear(params string[] tables)
        {
            foreach (string table in tables)
                Execute("DELETE FROM [CRONUS$" + table + "]");
        }

        /// <summary>Inserts one row: columnsAndValues holds column, value, column, value...</summary>
        public static void Insert(string table, params object[] columnsAndValues)
        {
            var columns = new string[columnsAndValues.Length / 2];
            var values = new object[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = (string)columnsAndValues[2 * i];
                values[i] = columnsAndValues[2 * i + 1];
            }
            string names = string.Join(", ", System.Array.ConvertAll(columns, c => "[" + c + "]"));
            string parameters = string.Join(", ", System.Array.ConvertAll(columns, c => "@p" + System.Array.IndexOf(columns, c)));
            Execute("INSERT INTO [CRONUS$" + table + "] (" + names + ") VALUES (" + parameters + ")", values);
        }

        static void Execute(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(GenericMethods.GetConnectionString()))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
