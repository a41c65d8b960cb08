/*
 * Holds location and contracted-output data for one CPE. It includes postal, municipal and
 * province codes with their descriptions, a CNAE code and six numbered output values.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class SIPSBeans
    {
        public string CPE { get; set; }
        public string PostCode { get; set; }
        public string MunicipalCPECode { get; set; }
        public string ProvinceCPECode { get; set; }
        public string CNAE { get; set; }
        public string ProvinceDesc { get; set; }
        public string MunicipalDesc { get; set; }
        public string PostCodeDesc { get; set; }        
        /// <summary>
        /// Six output slots are kept as unparsed strings, spelled Contrated as declared. No count
        /// of filled slots is kept.
        /// </summary>
        public string ContratedOutput1 { get; set; }
        public string ContratedOutput2 { get; set; }
        public string ContratedOutput3 { get; set; }
        public string ContratedOutput4 { get; set; }
        public string ContratedOutput5 { get; set; }
        public string ContratedOutput6 { get; set; }
    }
}
