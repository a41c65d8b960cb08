/*
 * Defines two holders: ReadingsBean for one meter reading or consumption period, and
 * ReadingsTypesBean for a reading type with its description and last read. Both contain only
 * auto-properties and no logic.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class ReadingsBean
    {
        public string MeterSerialNumber { get; set; }
        public string Description { get; set; }
        public DateTime? InitialDate { get; set; }
        public DateTime? FinalDate { get; set; }
        public DateTime? ReadingDate { get; set; }
        public int? Days { get; set; }
        public decimal? LastRealRead { get; set; }
        public decimal? LastInvoicedRead { get; set; }
        public decimal? Read { get; set; }
        public decimal? ReadComunicated { get; set; }
        public decimal? RealConsumption { get; set; }
        public decimal? EstimatedRead { get; set; }
        public decimal? EstimatedConsumption { get; set; }
        public string Source { get; set; }
        public string Period { get; set; }
        public string ContractNo { get; set; }
        public string ReadingsNumber { get; set; }
        /// <summary>
        /// ReadDate, Reading and ToBeInvoiced are non-nullable, so unset values read as
        /// DateTime.MinValue, 0 and false. The nullable fields above stay null instead.
        /// </summary>
        public DateTime ReadDate { get; set; }
        public string ReadType { get; set; }
        public decimal Reading { get; set; }
        public bool ToBeInvoiced { get; set; }
        
    }

    /// <summary>
    /// LastRead is a string, not a decimal, so comparing it with ReadingsBean values requires
    /// parsing.
    /// </summary>
    public class ReadingsTypesBean
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string LastRead { get; set; }
    }
}
