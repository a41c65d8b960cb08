/*
 * Matches CreditNotesItemBean field for field for one invoice line. Value is stored as given and
 * not derived from Quantity and Price.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class InvoicesItemBean
    {
        public DateTime? InitialDate { get; set; }
        public DateTime? FinalDate { get; set; }
        public string Description { get; set; }
        public string Tariff { get; set; }
        public decimal? Quantity { get; set; }
        public string Unity { get; set; }
        public decimal? Price { get; set; }
        public decimal? Value { get; set; }
    }
}
