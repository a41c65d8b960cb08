using System;

namespace CalreRio.Portals.Data.DataTypes
{
    /// <summary>
    /// Invoice header. EntryNo is a non-nullable int, so it reads 0 when not set.
    /// </summary>
    public class InvoicesBean
    {
        public int EntryNo { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime? EmissionDate { get; set; }
        public DateTime? PayDate { get; set; }
        public decimal? Value { get; set; }
        public decimal? PendingValue { get; set; }
        /// <summary>
        /// Pending is held twice: as text here and as a nullable byte in PendingB. Nothing in this
        /// class keeps the two in step, so set both when building one.
        /// </summary>
        public string Pending { get; set; }
        public byte? PendingB { get; set; }
        public string ClientID { get; set; }
        /// <summary>
        /// Tem de ser um código interno porque é um "option" e não uma referencia a tabela outra tabela.
        /// </summary>
        public string DocumentType { get; set; }
        public DateTime? StartingDate { get; set; }
        public DateTime? EndingDate { get; set; }
        public string InvoiceCreditNumber { get; set; }
        public string InvoiceCreditPendingNumber { get; set; }
        /// <summary>
        /// A string, not a number, so it must be parsed before it is used in arithmetic.
        /// </summary>
        public string TotalDocs { get; set; }

    }
}
