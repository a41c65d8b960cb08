/*
 * Builds a list of building address records filtered by district, county, parish and locality, and
 * reads them from one of two sources chosen by the client configuration. With the SaaS flag set,
 * the filters are posted as JSON to a web service whose reply is a Base64 string holding XML, and
 * the XML is read tag by tag. Otherwise a SQL query is built over the building, street and
 * description tables, whose names come from the query helpers, and it runs through a
 * SqlDataSource. Both paths fill the same BuildingBean fields, and a missing helper, an empty or
 * "ERROR" reply, or any exception all give an empty list.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Resources;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace CalreRio.Portals.Data.GetData
{
    public class GetBuidingInfo
    {
        /// <summary>
        /// Callers can't tell a failure from a search with no matches, because every failure path
        /// returns an empty list. countryRegionCode is used only on the SQL path, and only "ES" and
        /// "PT" change the query.
        /// </summary>
        public static List<BuildingBean> GetAddressToCreateCPE(string dist, string county, string parish, string locality, string countryRegionCode)
        {
            try
            {
                List<BuildingBean> ObjList = null;
                // The helpers are checked before the configuration is read, so a null tuple gives
                // an empty list even when the web service would be used. Table names below are
                // built as "[" + Item2 + "$" + renamed resource string + Item4 + "]".
                var queryHelpers = GenericMethods.GetQueryHelpers();

                if (queryHelpers == null)
                    return new List<BuildingBean>();

                ClientConfig ObjCC = GetDataAux.GetClientConfig();

                if (ObjCC.IsSaaS)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { dist = dist, county = county, parish = parish, locality = locality }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // Task.Run moves the call onto the thread pool, and .Result blocks this thread
                    // until the reply arrives. A failure inside the call comes back as an
                    // AggregateException, which the outer catch turns into an empty list.
                    string resultToXML = System.Threading.Tasks.Task.Run(() => ProcessData.CallBusinessCentralWS(ObjCC, content, ObjCC.WSAgentPortal, "GetAddressToCreateCPE")).Result;

                    if (string.IsNullOrEmpty(resultToXML) || resultToXML == "ERROR")
                        return new List<BuildingBean>();

                    // A reply that isn't valid Base64 throws a FormatException here, and malformed
                    // XML throws in Load, so both end as an empty list.
                    MemoryStream resultMemoryS = new MemoryStream(Convert.FromBase64String(resultToXML));
                    XmlDocument resultsDoc = new XmlDocument();
                    resultsDoc.Load(resultMemoryS);

                    // Each tag list is collected across the whole document, and records are
                    // matched by position. Item nI of every list belongs to the same building.
                    XmlNodeList DistrictDescList = resultsDoc.GetElementsByTagName("DistrictDesc");
                    XmlNodeList CountyDescList = resultsDoc.GetElementsByTagName("CountyDesc");
                    XmlNodeList ParishCodeList = resultsDoc.GetElementsByTagName("ParishCode");
                    XmlNodeList LocalDescList = resultsDoc.GetElementsByTagName("LocalDesc");
                    XmlNodeList PostCodeList = resultsDoc.GetElementsByTagName("PostCode");
                    XmlNodeList CityDescriptionList = resultsDoc.GetElementsByTagName("CityDescription");
                    XmlNodeList StreetList = resultsDoc.GetElementsByTagName("Street");
                    XmlNodeList PortNoList = resultsDoc.GetElementsByTagName("PortNo");
                    XmlNodeList MatricialDeclarationCodeList = resultsDoc.GetElementsByTagName("MatricialDeclarationCode");
                    XmlNodeList MatricialDeclarationDateList = resultsDoc.GetElementsByTagName("MatricialDeclarationDate");
                    XmlNodeList DuplicatorList = resultsDoc.GetElementsByTagName("Duplicator");
                    XmlNodeList BuildingAddressList = resultsDoc.GetElementsByTagName("BuildingAddress");
                    XmlNodeList BuildingNoList = resultsDoc.GetElementsByTagName("BuildingNo");

                    ObjList = new List<BuildingBean>();
                    // The DistrictDesc count drives the loop. If any other list is shorter, Item
                    // returns null, InnerText throws, and the whole call returns an empty list.
                    for (int nI = 0; nI < DistrictDescList.Count; nI++)
                    {
                        // The description values go into the code-named properties, as on the SQL
                        // path, where each description falls back to its code. An empty date
                        // becomes null. Otherwise the date is parsed with the pt-PT culture, so
                        // the day comes before the month.
                        ObjList.Add(
                            new BuildingBean
                            {
                                DistrictCode = DistrictDescList.Item(nI).InnerText,
                                CountryCode = CountyDescList.Item(nI).InnerText,
                                LocalityCode = LocalDescList.Item(nI).InnerText,
                                ParishCode = ParishCodeList.Item(nI).InnerText,
                                PostCode = PostCodeList.Item(nI).InnerText,
                                CityDesciption = CityDescriptionList.Item(nI).InnerText,
                                StreetDescription = StreetList.Item(nI).InnerText,
                                PortNumber = PortNoList.Item(nI).InnerText,
                                MatricialDeclarationCode = MatricialDeclarationCodeList.Item(nI).InnerText,
                                MatricialDeclarationDate = MatricialDeclarationDateList.Item(nI).InnerText == "" ? (DateTime?)null : DateTime.Parse(MatricialDeclarationDateList.Item(nI).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                                BuildingCode = BuildingNoList.Item(nI).InnerText,
                                Duplicator = DuplicatorList.Item(nI).InnerText,
                                Address = BuildingAddressList.Item(nI).InnerText
                            });
                    }
                }
                else
                {
                    var sqlCmdBuilder = new StringBuilder();
                    // ISNULL returns the raw code when no description row joins. Buildings and
                    // streets are paired by the WHERE condition further down. BuildingAddress
                    // joins street, port and duplicator with single spaces.
                    sqlCmdBuilder.Append(@"SELECT 
                                    ISNULL(Ud.[Description], Se.[District Code]) as DistrictDesc, 
                                    ISNULL(Uc.[Description], Se.[County Code]) as CountyDesc, 
                                    ISNULL(Up.[Description], Se.[Parish Code]) as ParishDesc, 
                                    ISNULL(Ul.[Description], Se.[Locality Code])  as LocalDesc, 
                                    Se.[Post Code],
                                    Se.[City Description], 
                                    Se.Street, 
                                    Bu.[Port No_], 
                                    Bu.[Matricial Declaration Code], 
                                    Bu.[Matricial Declaration Date], 
                                    Bu.[Duplicator], 
                                    Se.Street + SPACE(1) + Bu.[Port No_] + SPACE(1) + Bu.[Duplicator] as BuildingAddress,
                                    Bu.[No_] as BuildingNo
                                FROM 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Building")) + queryHelpers.Item4 + @"] Bu, 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Street")) + queryHelpers.Item4 + @"] Se
                                    left join [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesDistrict")) + queryHelpers.Item4 + @"] Ud on Se.[District Code] = Ud.[Code] ");

                    // This country condition is added to the ON clause of the left join, not to
                    // WHERE. It limits which district descriptions can match without removing
                    // streets, and a street without a match shows its district code instead.
                    if (countryRegionCode == "ES")
                        sqlCmdBuilder.Append("and Ud.[Country_Region Code] = 'ES' ");
                    else if (countryRegionCode == "PT")
                        sqlCmdBuilder.Append("and Ud.[Country_Region Code] = 'PT' ");

                    // The county description is matched on district and county code together,
                    // because a county code alone is only unique within its district.
                    sqlCmdBuilder.Append("left join [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesCounty")) + queryHelpers.Item4 + @"] Uc on Se.[District Code] = Uc.[District Code] and Se.[County Code] = Uc.[Code] ");

                    if (countryRegionCode == "ES")
                        sqlCmdBuilder.Append("and Uc.[Country_Region Code] = 'ES' ");
                    else if (countryRegionCode == "PT")
                        sqlCmdBuilder.Append("and Uc.[Country_Region Code] = 'PT' ");

                    // The parish and locality joins carry no country condition, and they widen the
                    // key one level at a time: district, county, parish, then locality. The WHERE
                    // clause pairs each building with its street through Bu.[Street No_] =
                    // Se.[No_].
                    sqlCmdBuilder.Append("left join [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesParish")) + queryHelpers.Item4 + @"] Up on Se.[District Code] = Up.[District Code] and Se.[County Code] = Up.[County Code] and Se.[Parish Code] = Up.[Code]
                                    left join [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesLocality")) + queryHelpers.Item4 + @"] Ul on Se.[District Code] = Ul.[District Code] and Se.[County Code] = Ul.[County Code] and Se.[Parish Code] = Ul.[Parish Code] and Se.[Locality Code] = Ul.[Code]
                                    WHERE Bu.[Street No_] = Se.[No_] ");

                    // Each filter opens with its own "and", so a country other than ES or PT adds
                    // no condition and the query stays valid.
                    if (countryRegionCode == "ES")
                        sqlCmdBuilder.Append("and Se.[Country_Region Code] = 'ES' ");
                    else if (countryRegionCode == "PT")
                        sqlCmdBuilder.Append("and Se.[Country_Region Code] = 'PT' ");

                    // Filter values only ever appear as named placeholders. Each condition is
                    // appended only when its value is non-empty, so an empty or null argument
                    // leaves that level unfiltered.
                    if (!string.IsNullOrEmpty(dist))
                        sqlCmdBuilder.Append("and Se.[District Code] = @dist ");

                    if (!string.IsNullOrEmpty(county))
                        sqlCmdBuilder.Append("and Se.[County Code] = @county ");

                    if (!string.IsNullOrEmpty(parish))
                        sqlCmdBuilder.Append("and Se.[Parish Code] = @parish ");

                    if (!string.IsNullOrEmpty(locality))
                        sqlCmdBuilder.Append("and Se.[Locality Code] = @locality ");

                    // SqlDataSource defaults to DataSet mode, which is why Select below returns a
                    // DataView that can be cast.
                    var sqlDs = new SqlDataSource()
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sqlCmdBuilder.ToString()
                    };

                    // These checks must match the ones that added the placeholders. A placeholder
                    // without a bound parameter, or the reverse, makes the query fail, and the
                    // method returns an empty list.
                    if (!string.IsNullOrEmpty(dist))
                        sqlDs.SelectParameters.Add("dist", dist);

                    if (!string.IsNullOrEmpty(county))
                        sqlDs.SelectParameters.Add("county", county);

                    if (!string.IsNullOrEmpty(parish))
                        sqlDs.SelectParameters.Add("parish", parish);

                    if (!string.IsNullOrEmpty(locality))
                        sqlDs.SelectParameters.Add("locality", locality);

                    var view = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                    ObjList = new List<BuildingBean>();

                    // 1753 is the earliest year SQL Server's datetime type can hold. Rows that
                    // carry this value come back with a null date. The string reads as the first
                    // of January whether the current culture puts day or month first.
                    var minDate = DateTime.Parse("01/01/1753");
                    foreach (DataRowView dr in view)
                    {
                        // Unboxing to DateTime? throws if the date column is DBNull. One such row
                        // makes the whole call return an empty list.
                        ObjList.Add(
                            new BuildingBean
                            {
                                DistrictCode = dr["DistrictDesc"].ToString(),
                                CountryCode = dr["CountyDesc"].ToString(),
                                LocalityCode = dr["LocalDesc"].ToString(),
                                ParishCode = dr["ParishDesc"].ToString(),
                                PostCode = dr["Post Code"].ToString(),
                                CityDesciption = dr["City Description"].ToString(),
                                StreetDescription = dr["Street"].ToString(),
                                PortNumber = dr["Port No_"].ToString(),
                                MatricialDeclarationCode = dr["Matricial Declaration Code"].ToString(),
                                MatricialDeclarationDate = (DateTime?)dr["Matricial Declaration Date"] == minDate ? (DateTime?)null : (DateTime?)dr["Matricial Declaration Date"],
                                BuildingCode = dr["BuildingNo"].ToString(),
                                Duplicator = dr["Duplicator"].ToString(),
                                Address = dr["BuildingAddress"].ToString()
                            });
                    }
                }

                return ObjList;
            }
            catch (Exception)
            {
                // Any exception on either path, including the XML or the SQL path, ends here with
                // an empty list.
                return new List<BuildingBean>();
            }
        }
    }
}
