/*
 * One credit note line with a period, description, tariff, quantity, unit, price and value. Value
 * is stored as given, not computed from Quantity times Price.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class CreditNotesItemBean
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
