// Stand-in for SQL Server (stubs/SqlServer): a small TDS server on 127.0.0.1 that accepts the
// login of System.Data.SqlClient without TLS, translates the T-SQL of SQL batches and of
// sp_executesql RPCs to PostgreSQL's dialect and hands it on to a local PostgreSQL database,
// which does the real querying. Results go back as typed TDS result sets; PostgreSQL's errors as
// TDS errors.
//
// Usage: SqlServer <port> <PostgreSQL connection string>
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn;

public static class Program
{
    public static async Task Main(string[] args)
    {
        int port = int.Parse(args[0]);
        string pg = args[1];
        var dataSource = new NpgsqlDataSourceBuilder(pg).Build();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SqlServer stand-in listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(async () =>
            {
                try
                {
                    using (client)
                        await new TdsSession(client.GetStream(), dataSource).RunAsync();
                }
                catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is SocketException)
                {
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            });
        }
    }
}
