/*
 * One proposal line keyed by an int id and the proposal No, with a nullable date range, product
 * range and price type.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class ProposalsLinesBean
    {
        public int id { get; set; }
        public string No { get; set; }        
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public string ProductRange { get; set; }
        public string PriceType { get; set; }
    }
}
