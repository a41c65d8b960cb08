using System.Collections.Generic;
using System.Data;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>The option lists that the library gives a page's drop-downs, as text to compare.</summary>
    public static class Lists
    {
        /// <summary>Each row's values joined by "=", the rows by ";".</summary>
        public static string Pairs(DataTable table) => string.Join(";", table.Rows.Cast<DataRow>().Select(r => string.Join("=", r.ItemArray)));

        public static string Pairs(IEnumerable<DropDownListBean> list) => string.Join(";", list.Select(d => d.Value + "=" + d.Text));
    }
}
