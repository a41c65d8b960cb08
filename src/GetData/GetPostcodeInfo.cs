/*
 * Loads postcode data for the portal from one of two back ends, chosen on each call by the client
 * configuration. When the configuration marks the client as SaaS, the code calls a web service;
 * otherwise it queries SQL directly against a table whose name is built from two query-helper
 * parts. Two list methods return every postcode row for a fixed country/region code, "PT" or "ES",
 * as PostcodeBean objects, and a lookup returns the city for one postcode. Each method requires
 * GenericMethods.GetQueryHelpers to return non-null, even on the web-service path where its parts
 * go unused. Every failure, including thrown exceptions, becomes an empty list or empty string
 * instead of reaching the caller.
 */
namespace CalreRio.Portals.Data.GetData
{
    using CalreRio.Portals.Data.DataTypes;
    using CalreRio.Portals.Data.Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Net.Http;
    using System.Resources;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml;

    /// <summary>
    /// Holds only static methods and no fields, so no state is kept between calls.
    /// </summary>
    public class GetPostcodeInfo
    {
        #region "Methods"

        /// <summary>
        /// Returns all postcodes whose country/region code is "PT". Any failure yields an empty
        /// list, so callers cannot tell "no postcodes" apart from an error.
        /// </summary>
        public static List<PostcodeBean> GetPostcodeList()
        {
            try
            {
                List<PostcodeBean> listRet = null;
                Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                // A null result means there is no query context, so the method returns before the
                // client configuration is even read.
                if (queryHelpers == null)
                {
                    return new List<PostcodeBean>();
                }

                ClientConfig configValues = GetDataAux.GetClientConfig();
                if (configValues.IsSaaS)
                {
                    // The request body is the JSON form of a ListCountryRegion built with "PT";
                    // the indented formatting only adds whitespace.
                    var str = new StringContent(JsonConvert.SerializeObject(new ListCountryRegion<string>("PT"), Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    // Task.Run(...).Result blocks the calling thread until the service call
                    // finishes. Any exception from it arrives wrapped in an AggregateException and
                    // ends in the catch below.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(configValues, str, configValues.WSAgentPortal, "GetPostcodeList")).Result;

                    // The service reports failure with the literal text "ERROR". A null reply, an
                    // empty reply or that text all give an empty list.
                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                    {
                        return new List<PostcodeBean>();
                    }

                    // The reply is Base64-encoded XML. Malformed Base64 or malformed XML throws
                    // here and ends in the catch.
                    MemoryStream ss = new MemoryStream(Convert.FromBase64String(result));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ss);

                    // Each field is gathered by tag name across the whole document, whatever the
                    // nesting. This gives three parallel lists, and position i in each is taken to
                    // be the same record.
                    XmlNodeList Code = doc.GetElementsByTagName("Code");
                    XmlNodeList City = doc.GetElementsByTagName("City");
                    XmlNodeList CountryRegionCode = doc.GetElementsByTagName("CountryRegionCode");

                    listRet = new List<PostcodeBean>();

                    // The loop count comes from Code alone. For example, with 3 Code nodes but 2
                    // City nodes, City.Item(2) is null and InnerText throws at i = 2, so the catch
                    // returns an empty list rather than two entries.
                    for (int i = 0; i < Code.Count; i++)
                    {
                        listRet.Add(new PostcodeBean
                        {
                            Code = Code.Item(i).InnerText,
                            City = City.Item(i).InnerText,
                            CountryRegionCode = CountryRegionCode.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // The table name is assembled as Item2 + "$Post Code" + Item5 and
                    // bracket-quoted. The country filter is a literal in the SQL text, so this
                    // query has no parameters.
                    sb.Append(
                    @"select 
                                    [Code], 
                                    [City], 
                                    [Country_Region Code] 
                                FROM 
                                    [" + queryHelpers.Item2 + @"$Post Code" + queryHelpers.Item5 + @"] 
                                where 
                                    [Country_Region Code] = 'PT'");

                    SqlDataSource SQLDSPostcodeList = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sb.ToString()
                    };

                    // The cast to DataView holds because SqlDataSource defaults to DataSet mode,
                    // in which Select returns a DataView.
                    DataView dvPostcodeList = (DataView)SQLDSPostcodeList.Select(DataSourceSelectArguments.Empty);

                    listRet = new List<PostcodeBean>();

                    foreach (DataRowView drv in dvPostcodeList)
                    {
                        // The column keys must match the SELECT list exactly, including the space
                        // in "Country_Region Code".
                        listRet.Add(new PostcodeBean
                        {
                            Code = drv["Code"].ToString(),
                            City = drv["City"].ToString(),
                            CountryRegionCode = drv["Country_Region Code"].ToString()
                        });
                    }
                }

                return listRet;
            }
            catch (Exception)
            {
                return new List<PostcodeBean>();
            }
        }

        /// <summary>
        /// Returns the city for one postcode. It gives an empty string when no row matches, when
        /// the helpers are missing, or when anything fails.
        /// </summary>
        public static string GetCityByPostCode(string postCode)
        {
            try
            {
                string strRet = string.Empty;

                Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                {
                    return string.Empty;
                }

                ClientConfig configValues = GetDataAux.GetClientConfig();
                if (configValues.IsSaaS)
                {
                    // Unlike the list calls, the service reply is used directly as the city, with
                    // no Base64 or XML decoding.
                    var str = new StringContent(JsonConvert.SerializeObject(new ListPostCode<string>(postCode), Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(configValues, str, configValues.WSAgentPortal, "GetCityByPostCode")).Result;

                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                    {
                        return string.Empty;
                    }

                    strRet = result;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // The postcode is bound as the @PostCode parameter instead of being
                    // concatenated, while the table name is still built from the helper parts.
                    sb.Append("select [City] FROM [" + queryHelpers.Item2 + @"$Post Code" + queryHelpers.Item5 + @"] where [Code] = @PostCode");
                    SqlDataSource SQLDSCountry = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sb.ToString()
                    };
                    // A null postCode becomes an empty string, and ConvertEmptyStringToNull =
                    // false keeps it that way. The query therefore compares against '' rather than
                    // NULL, so a null input matches only rows whose Code is empty.
                    SQLDSCountry.SelectParameters.Add(new Parameter("PostCode", DbType.String, postCode ?? string.Empty) { ConvertEmptyStringToNull = false });

                    DataView dvCountry = (DataView)SQLDSCountry.Select(DataSourceSelectArguments.Empty);

                    // When several rows share the code, each pass overwrites strRet, so the last
                    // row's city wins. With no rows, strRet stays empty.
                    foreach (DataRowView drv in dvCountry)
                    {
                        strRet = drv["City"].ToString();
                    }
                }

                return strRet;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same flow as GetPostcodeList, but filtered on "ES". The service operation name is still
        /// "GetPostcodeList"; only the country code in the request body differs. Changes to either
        /// method usually need mirroring in the other.
        /// </summary>
        public static List<PostcodeBean> GetPostcodeList_ELES()
        {
            try
            {
                List<PostcodeBean> listRet = null;
                Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                {
                    return new List<PostcodeBean>();
                }

                ClientConfig configValues = GetDataAux.GetClientConfig();
                if (configValues.IsSaaS)
                {
                    var str = new StringContent(JsonConvert.SerializeObject(new ListCountryRegion<string>("ES"), Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(configValues, str, configValues.WSAgentPortal, "GetPostcodeList")).Result;

                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                    {
                        return new List<PostcodeBean>();
                    }

                    // The same Base64-then-XML decoding as the "PT" list applies, with the same
                    // parallel-list pairing by position below.
                    MemoryStream ss = new MemoryStream(Convert.FromBase64String(result));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ss);

                    XmlNodeList Code = doc.GetElementsByTagName("Code");
                    XmlNodeList City = doc.GetElementsByTagName("City");
                    XmlNodeList CountryRegionCode = doc.GetElementsByTagName("CountryRegionCode");

                    listRet = new List<PostcodeBean>();

                    for (int i = 0; i < Code.Count; i++)
                    {
                        listRet.Add(new PostcodeBean
                        {
                            Code = Code.Item(i).InnerText,
                            City = City.Item(i).InnerText,
                            CountryRegionCode = CountryRegionCode.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // Only the literal 'ES' distinguishes this query from the "PT" one.
                    sb.Append(
                    @"select 
                                    [Code], 
                                    [City], 
                                    [Country_Region Code] 
                                FROM 
                                    [" + queryHelpers.Item2 + @"$Post Code" + queryHelpers.Item5 + @"] 
                                where 
                                    [Country_Region Code] = 'ES'");

                    SqlDataSource SQLDSPostcodeList = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sb.ToString()
                    };

                    DataView dvPostcodeList = (DataView)SQLDSPostcodeList.Select(DataSourceSelectArguments.Empty);

                    listRet = new List<PostcodeBean>();

                    foreach (DataRowView drv in dvPostcodeList)
                    {
                        listRet.Add(new PostcodeBean
                        {
                            Code = drv["Code"].ToString(),
                            City = drv["City"].ToString(),
                            CountryRegionCode = drv["Country_Region Code"].ToString()
                        });
                    }
                }

                return listRet;
            }
            catch (Exception)
            {
                // Failures anywhere above, including a blocked or faulted service call, collapse
                // to an empty list here.
                return new List<PostcodeBean>();
            }
        }

        #endregion "Methods"
    }
}
