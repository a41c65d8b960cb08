/*
 * One list choice: a Value with display Text, plus optional voltage and tariff descriptions.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class DropDownListBean
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public string VoltageCode { get; set; }
        public string VoltageTypeDesc { get; set; }
        public string TariffTypeDesc { get; set; }
    }
}
