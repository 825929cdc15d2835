using System;
using System.Data;
using SydaZo;
using System.Windows;

namespace Vellanex.DDEServer
{
    /// <summary>
    /// Gets the info related to the StockInfo PlugIn
    /// </summary>
    public class StockInfoProvider
    {

        /// <summary>
        /// Gets all the symbol info datatable.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetStockInfoDatatable()
        {
            // One row per symbol with its code, name, type and market; values are read from
            // Marketdata.Symbols each call.
            var dt = new DataTable();
            dt.Columns.Add("Symbol", typeof(String));
            dt.Columns.Add("Name", typeof(String));
            dt.Columns.Add("Type", typeof(String));
            dt.Columns.Add("Market", typeof(String));

            foreach (var item in Marketdata.Symbols)
                dt.Rows.Add(item.Ativo, item.Nome, item.Tipo, item.Mercado);

            return dt;
        }
    }
}
