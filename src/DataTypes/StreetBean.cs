/*
 * One street entry with number, code, city and postcode, all stored as strings.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class StreetBean
    {
        public string StreetNumber { get; set; }
        public string StreetCode { get; set; }
        public string StreetCity { get; set; }
        public string StreetPostCode { get; set; }
    }
}
