/*
 * One chart point: a text X label with a nullable value.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class PlotBean
    {
        public string XValue { get; set; }
        public decimal? Value { get; set; }
    }
}
