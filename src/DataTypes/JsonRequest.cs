namespace CalreRio.Portals.Data.DataTypes
{
    /// <summary>
    /// JSON body of the login calls to Business Central: the login code and the password.
    /// </summary>
    public class JsonRequest<T1, T2>
    {
        public T1 No { get; set; }
        public T2 Password { get; set; }

        public JsonRequest(T1 no, T2 password)
        {
            No = no;
            Password = password;
        }
    }

    /// <summary>
    /// JSON body of the Business Central calls that ask by post code.
    /// </summary>
    public class ListPostCode<T>
    {
        public T PostCode { get; set; }

        public ListPostCode(T postCode)
        {
            PostCode = postCode;
        }
    }

    /// <summary>
    /// JSON body of the Business Central calls that ask by country or region code.
    /// </summary>
    public class ListCountryRegion<T>
    {
        public T CountryRegionCode { get; set; }

        public ListCountryRegion(T countryRegionCode)
        {
            CountryRegionCode = countryRegionCode;
        }
    }
}
