/*
 * Describes one credit note. Dates and amounts are nullable, so missing values stay null, and
 * Pending is a nullable byte rather than a bool.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class CreditNotesBean
    {
        public string DocumentNumber { get; set; }
        public DateTime? EmissionDate { get; set; }
        public DateTime? PayDate { get; set; }
        public decimal? Value { get; set; }
        public decimal? PendingValue { get; set; }
        public byte? Pending { get; set; }
    }
}
