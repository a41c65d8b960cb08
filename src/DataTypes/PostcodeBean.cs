/*
 * One postcode with its city and country or region code.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class PostcodeBean
    {
        public string Code { get; set; }
        public string City { get; set; }
        public string CountryRegionCode { get; set; }
    }
}
