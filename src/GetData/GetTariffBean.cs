/*
 * Loads tariff reference data for the portal's selection lists from one of two sources, chosen on
 * each call by the client configuration. When IsSaaS is set, a method posts a JSON body to a named
 * procedure through ProcessData.CallBusinessCentralWS, blocks until it answers, base64-decodes the
 * reply into an XML document and pairs same-named elements by index. Otherwise it builds a SQL
 * select against a table whose name comes from GenericMethods.GetQueryHelpers and runs it through
 * a SqlDataSource. Results come back as TariffBean or DropDownListBean lists or as two-column
 * Value/Text DataTables. GetTariffsList answers failure with an empty list, while the other
 * methods that return a list or table answer with null.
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
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace CalreRio.Portals.Data.GetData
{
    /// <summary>
    /// Class to getTariff
    /// </summary>
    public class GetTariffBean
    {
        #region getTariff
        /// <summary>
        /// Returns a list of all Tariffs
        /// </summary>
        /// <returns>List of Tariffs</returns>
        public static List<TariffBean> GetTariffsList()
        {
            // Every exception below, such as a failed decode, malformed XML or a missing column,
            // lands in the catch and yields an empty list rather than null.
            try
            {
                TariffBean itemT;
                List<TariffBean> tL;

                //List
                tL = new List<TariffBean>();

                //Get client config
                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                //db should be business central's one. Choose how to get this info.
                if (clientConfig.IsSaaS) 
                {
                    // The procedure takes no parameters, so the request body is an empty string
                    // sent with a JSON content type.
                    StringContent stringContent = new StringContent(string.Empty, System.Text.Encoding.UTF8, "application/json");
                    // Task.Run moves the async call to the thread pool and .Result blocks this
                    // thread until it finishes. CallBusinessCentralWS returns the JSON 'value'
                    // field, or 'ERROR' on an exception, a non-success status or a value of '-1'.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, stringContent, clientConfig.WSAgentPortal, "GetTariffsList")).Result;

                    // Both an empty reply and the 'ERROR' marker end the SaaS branch with an empty
                    // list.
                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                        return new List<TariffBean>();

                    //Transform the string in an xml, so we can process it
                    MemoryStream memStream = new MemoryStream(Convert.FromBase64String(result));
                    // The reply is base64 text. It is decoded to bytes and loaded as XML, so a
                    // reply that is not base64 or not well-formed XML throws into the catch.
                    XmlDocument oDocument = new XmlDocument();
                    oDocument.Load(memStream);

                    // GetElementsByTagName collects matching elements across the whole document in
                    // document order, so the four lists are parallel: entry i of each belongs to
                    // the same tariff record. Matching is on the exact tag name, so 'Tariff' does
                    // not pick up 'TariffCode'.
                    XmlNodeList xnList_no_ = oDocument.GetElementsByTagName("No");
                    XmlNodeList xnList_tariff_code = oDocument.GetElementsByTagName("TariffCode");
                    XmlNodeList xnList_tariff = oDocument.GetElementsByTagName("Tariff");
                    XmlNodeList xnList_voltage_code = oDocument.GetElementsByTagName("VoltageCode");

                    // The 'No' list sets the record count. If another list is shorter, Item(i)
                    // returns null and reading InnerText throws, so the catch returns an empty
                    // list and drops the records already added.
                    for (int i = 0; i < xnList_no_.Count; i++)
                    {
                        tL.Add(new TariffBean()
                        {
                            TariffNumber = xnList_no_.Item(i).InnerText,
                            Type = xnList_tariff_code.Item(i).InnerText,
                            Description = xnList_tariff.Item(i).InnerText,
                            VoltageCode = xnList_voltage_code.Item(i).InnerText
                        });
                    }
                }
                else //db should be the one used in the portal directly
                {
                    // Item2, the ResourceManager in Item3 and Item4 build the bracketed table name
                    // as Item2 + '$' + renamed resource name + Item4. Without helpers the method
                    // returns an empty list and no query runs.
                    Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null)
                        return new List<TariffBean>();

                    StringBuilder sb = new StringBuilder();
                    // Only rows whose Commercialization Type Code is 'EL' or 'GN' are selected;
                    // the filter is literal SQL and takes no parameters.
                    sb.Append(@"select 
                            [No_], 
                            [Tariff Code], 
                            [Tariff], 
                            [Voltage Code] 
                        FROM 
                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Tariff")) + queryHelpers.Item4 + @"] 
                        where 
                            [Commercialization Type Code] in ('EL','GN')");

                    // SqlDataSource is used here only to run a one-off select. Its Select returns
                    // a DataView because the default data source mode is DataSet, and the cast
                    // below relies on that.
                    SqlDataSource sds = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sb.ToString()
                    };

                    DataView tariffs = (DataView)sds.Select(DataSourceSelectArguments.Empty);

                    foreach (DataRowView row in tariffs)
                    {
                        // No_ and Tariff are HTML-encoded before storing. Tariff Code and Voltage
                        // Code are copied as read, and the SaaS branch copies all four values
                        // unencoded.
                        itemT = new TariffBean
                        {
                            TariffNumber = HttpUtility.HtmlEncode(row["No_"].ToString()),
                            Type = row["Tariff Code"].ToString(),
                            Description = HttpUtility.HtmlEncode(row["Tariff"].ToString()),
                            VoltageCode = row["Voltage Code"].ToString()
                        };
                        tL.Add(itemT);
                    }
                }
                // Returns what was collected, which is an empty list when the reply or query holds
                // no records.
                return tL;
            }
            catch (Exception)
            {
                return new List<TariffBean>();
            }
        }
        #endregion

        #region getTariffTypeCodeByTariff

        /// <summary>
        /// Returns all the descriptions for the Voltage Codes
        /// </summary>
        /// <param name="tariff">tariff Code</param>
        /// <returns></returns>
        public static DataTable GetTariffTypeCodeByTariffAndTariffType(string tariff, int tariffType)
        {
            // Returns a Value/Text table of tariff-type codes and descriptions for one voltage
            // code and tariff type, or null on any failure or empty reply.
            try
            {
                //Get client config
                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                //db should be business central's one. Choose how to get this info.
                if (clientConfig.IsSaaS)
                {
                    //Create a json with parameters
                    var jsonParams = new
                    {
                        tariff_ = tariff,
                        tariffType = tariffType,
                    };

                    // The anonymous object's member names become the JSON keys, so 'tariff_' and
                    // 'tariffType' must keep matching the names the procedure expects. Indented
                    // only adds whitespace, and a null tariff is serialized as JSON null.
                    StringContent stringContent = new StringContent(JsonConvert.SerializeObject(jsonParams, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json");
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, stringContent, clientConfig.WSAgentPortal, "GetTariffTypeCodeByTariffAndTariffType")).Result;

                    // Unlike GetTariffsList, an empty or 'ERROR' reply yields null here rather
                    // than an empty table.
                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                        return null;

                    //Transform the string in an xml, so we can process it
                    MemoryStream memStream = new MemoryStream(Convert.FromBase64String(result));
                    XmlDocument oDocument = new XmlDocument();
                    oDocument.Load(memStream);

                    //Names
                    XmlNodeList xnList_code = oDocument.GetElementsByTagName("Code");
                    // Code and Description elements are paired by index. A shorter Description
                    // list makes Item(i) null, and the catch then returns null.
                    XmlNodeList xnList_desc = oDocument.GetElementsByTagName("Description");

                    //Prepare a create a DataTable to keep the results
                    DataTable tb = new DataTable();
                    // Both branches name the columns Value and Text, so either source produces the
                    // same table shape.
                    tb.Columns.Add("Value");
                    tb.Columns.Add("Text");
                    for (int i = 0; i < xnList_code.Count; i++)
                    {
                        tb.Rows.Add(xnList_code.Item(i).InnerText, xnList_desc.Item(i).InnerText);
                    }

                    return tb;
                }
                else{
                    Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null)
                        return null;

                StringBuilder sb = new StringBuilder();
                // Tariff rows are joined to tariff-type rows on Tariff Code and filtered on
                // Voltage Code through @tariff. DISTINCT keeps one row per code and description
                // even when several tariffs share a type. tariffType is an int and is written into
                // the text as a number, e.g. 1 gives '[Tariff Type] = 1'.
                sb.Append(@"select distinct 
                                    tt.[Code] as cd, 
                                    tt.[Description] 
                                from 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Tariff")) + queryHelpers.Item4 + @"] t
                                    INNER join [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("TariffType")) + queryHelpers.Item4 + "] tt on t.[Tariff Code] = tt.Code " +
                                        "AND [Voltage Code] = @tariff and [Tariff Type] = " + tariffType);

                SqlDataSource sds = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = sb.ToString(),
                    CancelSelectOnNullParameter = false
                };
                // CancelSelectOnNullParameter is false, and a null tariff becomes an empty string
                // with ConvertEmptyStringToNull off, so the select always runs. With null input it
                // matches rows whose Voltage Code is empty.
                sds.SelectParameters.Add(new Parameter("tariff", TypeCode.String, tariff ?? string.Empty) { ConvertEmptyStringToNull = false });

                DataView tariffTypes = (DataView)sds.Select(DataSourceSelectArguments.Empty);

                DataTable tb = new DataTable();
                tb.Columns.Add("Value");
                tb.Columns.Add("Text");

                    // The select aliases Code as cd but leaves Description unaliased.
                    // row["description"] still resolves because a DataTable column lookup falls
                    // back to a case-insensitive match.
                    foreach (DataRowView row in tariffTypes)
                        tb.Rows.Add(row["cd"].ToString(), row["description"].ToString());

                    return tb;
                }
            }
            catch (Exception)
            {
                // Any failure, including a database error, returns null.
                return null;
            }
        }
        #endregion

        #region GetTariffCodeByVoltage_TariffTypeCode_TariffType

        /// <summary>
        /// Method used to get the description 
        /// </summary>
        /// <param name="tariffTypeCode"></param>
        /// <param name="commTypeCode"></param>
        /// <returns></returns>
        public static List<DropDownListBean> GetTariffCodeByVoltage_TariffTypeCode_TariffType(string tariffTypeCode, string commTypeCode)
        {
            // data stays null unless a branch completes. An empty reply, missing query helpers or
            // an exception all give null, while a query that matches no rows gives an empty list.
            List<DropDownListBean> data = null;
            try
            {
                //Get client config
                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                //db should be business central's one. Choose how to get this info.
                if (clientConfig.IsSaaS)
                {
                    //Create a json with parameters
                    var jsonParams = new
                    {
                        _commTypeCode = commTypeCode,
                        _tariffTypeCode = tariffTypeCode,
                    };

                    StringContent stringContent = new StringContent(JsonConvert.SerializeObject(jsonParams, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json");
                    // The procedure receives '_commTypeCode' and '_tariffTypeCode' as keys, taken
                    // from the anonymous type's member names.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, stringContent, clientConfig.WSAgentPortal, "GetTariffCodeByVoltage_TariffTypeCode_TariffType")).Result;

                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                        return null;

                    //Transform the string in an xml, so we can process it
                    MemoryStream memStream = new MemoryStream(Convert.FromBase64String(result));
                    XmlDocument oDocument = new XmlDocument();
                    oDocument.Load(memStream);

                    //Names
                    XmlNodeList xnList_tariffCode = oDocument.GetElementsByTagName("Code");
                    XmlNodeList xnList_tariffDesc = oDocument.GetElementsByTagName("Description");
                    XmlNodeList xnList_CommType = oDocument.GetElementsByTagName("CommercializationTypeCode");

                    //Return the data
                    data = new List<DropDownListBean>();
                    // Code and Description are paired by index as in the other SaaS branches, and
                    // become Value and Text.
                    for (int i = 0; i < xnList_tariffCode.Count; i++)
                        data.Add(new DropDownListBean
                        {
                            Value = xnList_tariffCode.Item(i).InnerText,
                            Text = xnList_tariffDesc.Item(i).InnerText
                        });
                }
                else{
                    //Now, the db context is that of Business Central
                    Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null)
                        return null;

                    StringBuilder sb = new StringBuilder();
                    // Only tariffs with Tariff Type 0 are returned, matched on the
                    // commercialization type and on Tariff Code equal to the tariffTypeCode
                    // argument. code becomes Value and description becomes Text.
                    sb.Append(@"select 
                                    t.[Tariff] as description, 
                                    t.[No_] as code, 
                                    t.[Commercialization Type Code] 
                                from 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Tariff")) + queryHelpers.Item4 + @"] t 
                                where 
                                    t.[Tariff Type] = 0 
                                    and t.[Commercialization Type Code] = @commTypeCode 
                                    and t.[Tariff Code] = @tariffTypeCode");
                SqlDataSource sds = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = sb.ToString(),
                    CancelSelectOnNullParameter = false
                };
                // Both parameters fall back to an empty string when null, so the select is not
                // cancelled; it then matches rows with empty values in those columns.
                sds.SelectParameters.Add(new Parameter("commTypeCode", TypeCode.String, commTypeCode ?? string.Empty) { ConvertEmptyStringToNull = false });
                sds.SelectParameters.Add(new Parameter("tariffTypeCode", TypeCode.String, tariffTypeCode ?? string.Empty) { ConvertEmptyStringToNull = false });

                DataView tariffs = (DataView)sds.Select(DataSourceSelectArguments.Empty);

                    // Codes and descriptions are HTML-encoded on this path only; the SaaS branch
                    // copies element text unchanged.
                    data = new List<DropDownListBean>();
                    foreach (DataRowView row in tariffs)
                        data.Add(new DropDownListBean
                        {
                            Value = HttpUtility.HtmlEncode(row["code"].ToString()),
                            Text = HttpUtility.HtmlEncode(row["description"].ToString())
                        });
                }

                return data;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region GetOutputValuesTableName

        /// <summary>
        /// Not in use...
        /// </summary>
        /// <returns></returns>
        public static string GetOutputValuesTableName()
        {
            //Do the querry
            Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();

            // Without query helpers there is no resource manager to read, so the default
            // layout's name is returned.
            if (queryHelpers == null)
                return GenericMethods.RenameSqlObject(Resources.TableNames.TariffOutputValues);
            else
            {
                //If it fails, just return the "Tariff Output Values"
                try
                {
                    //Prepare the db query
                    StringBuilder sb = new StringBuilder();
                    // The count is never read. The select only checks that a table named Item2 +
                    // '$Output Values' can be queried, and any error sends control to the catch.
                    sb.Append(@"SELECT count(*) FROM [" + queryHelpers.Item2 + "$Output Values]");
                    SqlDataSource sds = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sb.ToString()
                    };

                    //Call the db
                    sds.Select(DataSourceSelectArguments.Empty);

                    // On success the fixed name is returned unchanged, with no RenameSqlObject
                    // call and no Item4 suffix as used for the other tables.
                    return @"Output Values";
                }
                catch (Exception)
                {
                    //Used if user configs are not selected
                    return GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("TariffOutputValues"));
                }
            }
        }
        #endregion

        #region GetUseType

        /// <summary>
        /// Method used to get the Type of Use
        /// </summary>
        /// <param name="R"></param>
        /// <param name="C"></param>
        /// <returns></returns>
        public static DataTable GetUseType(ResourceManager R, CultureInfo C)
        {
            // Builds a fixed three-row Value/Text table from localized resource strings. A null R,
            // or a missing option 2 key (GetString returns null and the Replace call then throws),
            // gives null through the catch.
            try
            {
                //Get list
                DataTable tb = new DataTable();
                tb.Columns.Add("Value");
                tb.Columns.Add("Text");
                // The values are the codes 0, 1 and 2, while the texts come from the resource keys
                // for options 1, 2 and 4, each read in culture C.
                tb.Rows.Add("0", R.GetString("consumptionType_Option1", C));
                // Every '<10000' occurrence is removed from the option 2 text, e.g. 'X <10000'
                // becomes 'X ' with its trailing space kept.
                tb.Rows.Add("1", R.GetString("consumptionType_Option2", C).Replace("<10000", ""));
                tb.Rows.Add("2", R.GetString("consumptionType_Option4", C));

                return tb;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region GetTariffCode_GN

        /// <summary>
        /// Method used to get tariff Code GN
        /// </summary>
        /// <param name="tariffTypeCode"></param>
        /// <param name="commTypeCode"></param>
        /// <param name="useType"></param>
        /// <returns></returns>
        public static List<DropDownListBean> GetTariffCode_GN(string tariffTypeCode, string commTypeCode, string useType)
        {
            // Null results follow the same rules as the voltage lookup: an early exit or an
            // exception gives null, and no matching rows give an empty list.
            List<DropDownListBean> data = null;
            try
            {
                //Get client config
                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                //db should be business central's one. Choose how to get this info.
                if (clientConfig.IsSaaS)
                {
                    //Create a json with parameters
                    var jsonParams = new
                    {
                        _commTypeCode = commTypeCode,
                        _tariffTypeCode = tariffTypeCode,
                        _useType = useType,
                    };

                    // Three JSON keys are sent, '_commTypeCode', '_tariffTypeCode' and '_useType',
                    // taken from the anonymous type's member names.
                    StringContent stringContent = new StringContent(JsonConvert.SerializeObject(jsonParams, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json");
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, stringContent, clientConfig.WSAgentPortal, "GetTariffCode_GN")).Result;

                    if (string.IsNullOrEmpty(result) || result == "ERROR")
                        return null;

                    //Transform the string in an xml, so we can process it
                    MemoryStream memStream = new MemoryStream(Convert.FromBase64String(result));
                    XmlDocument oDocument = new XmlDocument();
                    oDocument.Load(memStream);

                    //Names
                    XmlNodeList xnList_tariffCode = oDocument.GetElementsByTagName("Code");
                    XmlNodeList xnList_tariffDesc = oDocument.GetElementsByTagName("Description");
                    XmlNodeList xnList_CommType = oDocument.GetElementsByTagName("CommTypeCode");
                    // TariffTypeDesc is paired by index with Code and Description and fills the
                    // third DropDownListBean field. A missing element makes Item(i) null, and the
                    // catch returns null.
                    XmlNodeList xnList_TariffType = oDocument.GetElementsByTagName("TariffTypeDesc");

                    //Return the data
                    data = new List<DropDownListBean>();
                    for (int i = 0; i < xnList_tariffCode.Count; i++)
                        data.Add(new DropDownListBean
                        {
                            Value = xnList_tariffCode.Item(i).InnerText,
                            Text = xnList_tariffDesc.Item(i).InnerText,
                            TariffTypeDesc = xnList_TariffType.Item(i).InnerText
                        });      
                }
                else{
                Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return null;

                StringBuilder sb = new StringBuilder();
                // Rows must match the commercialization type, tariff type code and use type, and
                // must also be flagged as available on the agents portal. The filter keeps only
                // Tariff Type 0, so the IIF yields 'Normal' for every returned row.
                sb.Append(@"select 
                                    t.[Tariff] as description, 
                                    t.[No_] as code, 
                                    t.[Commercialization Type Code],
                                    IIF([Tariff Type] = 0, 'Normal', 'Social') as TariffTypeDesc 
                                from 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Tariff")) + queryHelpers.Item4 + @"] t 
                                where 
                                    t.[Available on Agents portal] = 1 
                                    and t.[Tariff Type] = 0 
                                    and t.[Commercialization Type Code] = @commTypeCode 
                                    and t.[Tariff Code] = @tariffTypeCode 
                                    and t.[Use Type] = @useType");

                SqlDataSource sds = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = sb.ToString(),
                    CancelSelectOnNullParameter = false
                };
                // All three parameters use the same null-to-empty rule, so a null use type matches
                // rows with an empty Use Type instead of cancelling the select.
                sds.SelectParameters.Add(new Parameter("commTypeCode", TypeCode.String, commTypeCode ?? string.Empty) { ConvertEmptyStringToNull = false });
                sds.SelectParameters.Add(new Parameter("tariffTypeCode", TypeCode.String, tariffTypeCode ?? string.Empty) { ConvertEmptyStringToNull = false });
                sds.SelectParameters.Add(new Parameter("useType", TypeCode.String, useType ?? string.Empty) { ConvertEmptyStringToNull = false });

                DataView tariffs = (DataView)sds.Select(DataSourceSelectArguments.Empty);

                    // Code and description are HTML-encoded, but TariffTypeDesc is copied as read,
                    // as in the SaaS branch.
                    data = new List<DropDownListBean>();
                    foreach (DataRowView row in tariffs)
                        data.Add(new DropDownListBean
                        {
                            Value = HttpUtility.HtmlEncode(row["code"].ToString()),
                            Text = HttpUtility.HtmlEncode(row["description"].ToString()),
                            TariffTypeDesc = row["TariffTypeDesc"].ToString()
                        });
                }

                // Returns the filled list, an empty list when nothing matched, or null from any
                // early exit.
                return data;
            }
            catch (Exception)
            {
                // Any exception, from the web-service call, XML parsing or the database, becomes
                // null.
                return null;
            }
        }
        #endregion
    }
}
