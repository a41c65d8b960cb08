using System;

namespace CalreRio.Portals.Data.DataTypes
{
    /// <summary>
    /// One payment agreement entry. Pending is a string and PendingB is a nullable decimal; these
    /// two separate values are not kept consistent here.
    /// </summary>
    public class PaymentAgreementBean
    {
        public string EntryNumber { get; set; }
        public string DocumentNumber { get; set; }
        public string Agreement { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? PostingDate { get; set; }
        public decimal? Value { get; set; }
        public decimal? PendingValue { get; set; }
        public string Pending { get; set; }
        public decimal? PendingB { get; set; }
    }
}
