/*
 * Supplies the option lists and single-customer lookups used by the client data and new client
 * screens, returning each result as a list of beans, a DataTable with Value and Text columns, a
 * single string or a count. Most lookups first get the query helper tuple from
 * GenericMethods.GetQueryHelpers and the settings from GetDataAux.GetClientConfig, then branch on
 * config.IsSaaS. When it is true they post JSON to a named operation through
 * ProcessData.CallBusinessCentralWS and parse the Base64-wrapped XML that comes back. Otherwise
 * they build a SQL SELECT over table names assembled from the tuple and run it through a
 * SqlDataSource. A few lists are built in memory from fixed codes and resource strings, and the
 * shared helpers at the end build the miscellaneous-table query, double quotes in literals, split
 * agent id lists and mask contact details using the AgentID and AgentMaskOtherCustContacts session
 * values.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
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
    /// Has no fields and every member is static, so nothing carries over between calls: each call
    /// reads configuration, query helpers and session values again.
    /// </summary>
    public class GetCustomersInfo
    {

        #region A)Init

        #endregion A)Init

        #region B)Screen's properties

        #region B1)Page: ClientData.aspx
        //ClientData - CAE Code
        public static List<CAEBean> GetCAECodeList(string commTypeCode)
        {
            // Builds the CAE code list for one commercialization type, and only "EL" and "GN" pick
            // a record type. Fallbacks differ by cause. An exception anywhere in the try returns
            // an empty list, for example a reply that is not Base64 or a database error. An empty
            // or "ERROR" reply from the web service returns null, so callers have to handle both.
            try
            {
                List<CAEBean> CAECodeList = null;
                // Only the SQL branch reads QH, through GetMiscelaneousTableData, but a null tuple
                // ends the call with an empty list before either branch runs.
                Tuple<string, string, ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<CAEBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                // Only a true IsSaaS takes the web-service path; any other value builds and runs
                // the SQL query directly.
                if (config.IsSaaS == true)
                {
                    // For a commTypeCode other than "EL" or "GN" these defaults are posted
                    // unchanged: empty record type, empty used-for and empty code, with Inactive
                    // true.
                    string RecordType = string.Empty;
                    string RecordUsedFor = string.Empty; string Code = string.Empty; bool Inactive = true;
                    if (commTypeCode == "EL")
                    {
                        // EL sends record type T10051 with used-for "0" and Inactive false, the
                        // same three values the SQL branch below filters on for EL.
                        RecordType = "T10051";
                        RecordUsedFor = "0";
                        Code = string.Empty;
                        Inactive = false;//EL:T10051, 0;
                    }
                    else if (commTypeCode == "GN")
                    {
                        // GN sends Q13410 with used-for "2" and Inactive true. The SQL branch
                        // passes no Inactive argument for GN, so that query has no Inactive clause
                        // at all.
                        RecordType = "Q13410";
                        RecordUsedFor = "2";
                        Code = string.Empty;
                        Inactive = true;//GN:Q13410, 2;
                    }


                    // The anonymous type's property names RecordType, RecordUsedFor, Code and
                    // Inactive become the JSON keys posted to the GetMiscelaneousTableData
                    // operation.
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    // Task.Run(...).Result blocks this thread until the web-service call finishes.
                    // If the task faults, the exception comes back wrapped in an
                    // AggregateException, which the catch below turns into the empty-list
                    // fallback.
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    // The two failure replies tested here return null. The catch returns an empty
                    // list instead, so the result tells which kind of failure happened.
                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    // The reply is Base64 text that wraps an XML document. A reply that is not
                    // valid Base64 makes FromBase64String throw FormatException, which ends in the
                    // catch.
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    // GetElementsByTagName searches the whole document in document order, so the
                    // i-th Code is paired with the i-th Description. The reply must carry them in
                    // the same count and order: a missing Description makes Item(i) return null,
                    // and the resulting exception sends control to the catch.
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    CAECodeList = new List<CAEBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        CAECodeList.Add(new CAEBean
                        {
                            CAECode = codeList.Item(i).InnerText,
                            CAEDescription = descriptionList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    // query stays null for any type other than EL or GN. Then query.ToString()
                    // throws NullReferenceException, and the caller gets an empty list from the
                    // catch.
                    string query = null;
                    // EL filters on record type T10051, used-for 0 and Inactive 0. GN leaves out
                    // the Inactive argument, so GetMiscelaneousTableData writes no Inactive clause
                    // for it.
                    if (commTypeCode == "EL")
                        query = GetMiscelaneousTableData("T10051", "0", "", false);//EL:T10051, 0;
                    else if (commTypeCode == "GN")
                        query = GetMiscelaneousTableData("Q13410", "2", "");//GN:Q13410, 2;

                    // The SqlDataSource is built only to run this one SELECT against the
                    // connection string from GenericMethods. No parameters are added, because
                    // every value is already inlined in SelectCommand.
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    // Select with empty arguments runs the command synchronously. With the default
                    // DataSet mode the IEnumerable it returns is a DataView, which is what the
                    // cast depends on.
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    CAECodeList = new List<CAEBean>();
                    // Each row becomes one CAEBean, and a query with no rows gives an empty list
                    // rather than null.
                    foreach (DataRowView obj in view)
                    {
                        CAECodeList.Add(new CAEBean
                        {
                            CAECode = obj["Code"].ToString(),
                            CAEDescription = obj["Description"].ToString()
                        });
                    }
                }
                return CAECodeList;
            }
            catch (Exception)
            {
                return new List<CAEBean>();
            }
        }

        //ClientData - Customer Condition Code
        public static DataTable GetCustomerConditionCode()
        {
            // Returns customer condition codes from record type AT_QUALIDADE_CLIENTE as a
            // Value/Text DataTable. Unlike GetCAECodeList, every failure here returns null: a
            // missing helper tuple, a failed reply and the catch.
            try
            {
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // Only the record type carries a value. Used-for and code go out empty, with
                    // Inactive true.
                    string RecordType = "AT_QUALIDADE_CLIENTE"; string RecordUsedFor = string.Empty; string Code = string.Empty; bool Inactive = true;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    // Columns.Add with just a name creates a string column. Value and Text are the
                    // names every DataTable in this class uses.
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        // Rows.Add with an object array fills columns by position, so the code
                        // goes into Value and the description into Text.
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    // With empty used-for and code and no Inactive argument, the only filter
                    // generated is WHERE [Record Type] = 'AT_QUALIDADE_CLIENTE'.
                    string query = GetMiscelaneousTableData("AT_QUALIDADE_CLIENTE", "", "");
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    
                    foreach (DataRowView obj in view)
                    {
                        // ToString turns a DBNull Code or Description into an empty string, so a
                        // row with a missing description still produces a row with empty Text.
                        newDT.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return newDT;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists payment terms as Value/Text rows, but the two branches label rows differently. The
        /// web-service branch uses the description alone as Text. The SQL branch puts the code in
        /// front, so code 30D with description "30 days" shows as "30D 30 days". Every failure
        /// returns null.
        /// </summary>
        public static DataTable GetCollectionPaymentTerms()
        {
            try
            {
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // This operation takes no input, so an empty StringContent is posted with its
                    // default text/plain content type instead of a JSON body.
                    var content = new StringContent(string.Empty);
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, content, config.WSAgentPortal, "GetCollectionPaymentTerms")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    // Payment Terms is a fixed table name placed between the Item2 prefix with "$"
                    // and the Item5 suffix. Tables whose names come from resource keys go through
                    // RenameSqlObject and take the Item4 suffix instead.
                    StringBuilder query = new StringBuilder("select [Code], [Description] " +
                                                            "FROM [" + QH.Item2 + "$Payment Terms" + QH.Item5 + "]");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable dsCol = new DataTable();
                    dsCol.Columns.Add("Value");
                    dsCol.Columns.Add("Text");

                    foreach (DataRowView obj in view)
                    {
                        // Text joins code and description with exactly one space, so an empty
                        // description leaves a trailing space after the code.
                        dsCol.Rows.Add(new object[] { obj["Code"].ToString(), obj["Code"].ToString() + " " + obj["Description"].ToString() });
                    }
                    return dsCol;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists payment methods as Value/Text rows plus a third column, IsDD, which holds the
        /// direct-debit flag as text. A missing helper tuple, a failed reply or any exception
        /// returns null.
        /// </summary>
        public static DataTable GetCollectionPaymentMethods()
        {
            try
            {
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var content = new StringContent(string.Empty);
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, content, config.WSAgentPortal, "GetCollectionPaymentMethods")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    // DirectDebit nodes are paired with Code by index like the descriptions, so
                    // the reply needs one DirectDebit element for each method.
                    XmlNodeList directDebitList = doc.GetElementsByTagName("DirectDebit");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    newDT.Columns.Add("IsDD");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText, directDebitList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    // The utilities payment method table named by the UtilitiesPaymentMethod
                    // resource key is the driving table. It is filtered to Available on Agents
                    // Portal = 1 and left-joined to Payment Method on Code to pick up Direct
                    // Debit.
                    StringBuilder query = new StringBuilder("select " +
                                                                "pt.[Code] as Code, " +
                                                                "pt.[Description], " +
                                                                "cth.[Direct Debit] as DirectDebit " +
                                                            "from " +
                                                                "[" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("UtilitiesPaymentMethod")) + QH.Item4 + "] pt" +
                                                                "\r\n                                    left outer join [" + QH.Item2 + "$Payment Method" + QH.Item5 + "] cth on pt.[Code] = cth.Code" +
                                                            "\r\n                                where " +
                                                                "\r\n                                    pt.[Available on Agents Portal] = 1");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable dsCol = new DataTable();
                    dsCol.Columns.Add("Value");
                    dsCol.Columns.Add("Text");
                    dsCol.Columns.Add("IsDD");
                    foreach (DataRowView obj in view)
                    {
                        // Because of the left outer join, a method without a Payment Method row
                        // reads DirectDebit as DBNull, which ToString turns into an empty IsDD
                        // value.
                        dsCol.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString(), obj["DirectDebit"].ToString() });
                    }
                    return dsCol;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a fixed two-row table: value "1" with text CORE and value "2" with text B2B. It
        /// reads no configuration, session or data, so the list is the same whether or not IsSaaS
        /// is set, and the catch only guards building the table.
        /// </summary>
        public static DataTable GetCollectionSEPALocalInstrument()
        {
            try
            {
                DataTable dsCol = new DataTable();
                dsCol.Columns.Add("Value");
                dsCol.Columns.Add("Text");
                dsCol.Rows.Add(new object[] { "1", "CORE" });
                dsCol.Rows.Add(new object[] { "2", "B2B" });
                return dsCol;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion B1)Page: ClientData.aspx

        #region B2)Page: NewClient.aspx
        //Client Data - ConsumerType
        public static DataTable GetConditionDGGE()
        {
            try
            {
                // Lists consumer types as Value/Text rows. On the SQL path they are read from the
                // table named by the ConsumerType resource key. A null helper tuple, a failed
                // reply and any exception all return null.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var content = new StringContent(string.Empty);
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, content, config.WSAgentPortal, "GetConditionDGGE")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    StringBuilder query = new StringBuilder("select [Code], [Description] " +
                                                            "FROM [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("ConsumerType")) + QH.Item4 + "]");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable dsCol = new DataTable();
                    dsCol.Columns.Add("Value");
                    dsCol.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        dsCol.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return dsCol;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - ConsumptionType
        public static DataTable GetConditionConsumptionType(ResourceManager R, CultureInfo C)
        {
            // Two rows from resources in culture C: "0" with the domestic text and "1" with the
            // nonDomestic text. A null R makes the first GetString call throw, and the catch
            // returns null.
            try
            {
                DataTable dsCol = new DataTable();
                dsCol.Columns.Add("Value");
                dsCol.Columns.Add("Text");
                dsCol.Rows.Add(new object[] { "0", R.GetString("domestic", C) });
                dsCol.Rows.Add(new object[] { "1", R.GetString("nonDomestic", C) });
                return dsCol;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - Contracted Output
        public static List<DropDownListBean> GetConTractedOutputByTariffCode(string tariffCode)
        {
            // Returns the contracted output values offered for one tariff, using each value as
            // both Value and Text. A failed reply, a missing helper tuple and any exception all
            // return null.
            try
            {
                List<DropDownListBean> outputValueList = null;
                Tuple<string, string, ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // tariffCode is HTML-decoded before use, undoing the HtmlEncode that
                    // GetTariffCodeByTariffTypeCode applies to the tariff codes it returns, so
                    // "A&amp;B" is looked up as "A&B". The SQL branch decodes it the same way.
                    var jsonSend = (new { tariffCode = HttpUtility.HtmlDecode(tariffCode) });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetConTractedOutputByTariffCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList nodeList = doc.GetElementsByTagName("OutputValue");
                    outputValueList = new List<DropDownListBean>();

                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        // Each value is parsed with the invariant culture and then rounded to two
                        // places with Decimal.Round's default to-even rule: "12.345" becomes 12.34
                        // and "12.355" becomes 12.36. ToString then formats with the current
                        // culture, which sets the decimal separator. An empty node gives an empty
                        // option.
                        string OutputValue = (nodeList.Item(i).InnerText == "") ? "" : Decimal.Round(decimal.Parse(nodeList.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture), 2).ToString();

                        outputValueList.Add(new DropDownListBean
                        {
                            Value = OutputValue,
                            Text = OutputValue
                        });
                    }
                }
                else
                {
                    // The table name returned here decides where ov comes from. The literal
                    // "Output Values" uses the bare table name with no suffix; the renamed
                    // TariffOutputValues resource name takes the Item4 suffix.
                    string outputValuesTable = GetTariffBean.GetOutputValuesTableName();
                    // DISTINCT applies after the CONVERT to decimal(18, 2), so outputs that round
                    // to the same two decimals, such as 6.904 and 6.896, become one 6.90 option.
                    StringBuilder query = new StringBuilder("SELECT distinct " +
                                                                "CONVERT(decimal(18, 2), ov.[Contracted Output]) as OutputValue" +
                                                            "\r\n                                FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("TariffComponent")) + QH.Item4 + "] tc, ");

                    if (outputValuesTable == "Output Values")
                    {
                        query.Append("[" + QH.Item2 + "$Output Values] ov ");
                    }
                    else if (outputValuesTable == GenericMethods.RenameSqlObject(QH.Item3.GetString("TariffOutputValues")))
                    {
                        query.Append("[" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("TariffOutputValues")) + QH.Item4 + "] ov ");
                    }

                    // tc and ov are joined in this WHERE clause, on tariff number and on ov's Rank
                    // Component Line No_ matching tc's line. Only components priced according to
                    // output and valid at SYSDATETIME() are kept, and results are sorted by the
                    // OutputValue alias.
                    query.Append(" where " +
                                    "\r\n                                    tc.[Tariff No_] = '" + EscapeSqlValue(HttpUtility.HtmlDecode(tariffCode)) +
                                    "' \r\n                                    AND tc.[Price According Output] = 1" +
                                    " \r\n                                    AND SYSDATETIME() BETWEEN tc.[Valid from] AND tc.[Valid to] " +
                                    "\r\n                                    AND ov.[Rank Component Line No_] = tc.[Line No_] " +
                                    "\r\n                                    AND ov.[Tariff No_] = tc.[Tariff No_]" +
                                    "\r\n                                order by " +
                                    "\r\n                                    OutputValue");
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    outputValueList = new List<DropDownListBean>();
                    foreach (DataRowView obj in view)
                    {
                        outputValueList.Add(new DropDownListBean
                        {
                            Value = obj["OutputValue"].ToString(),
                            Text = obj["OutputValue"].ToString()
                        });
                    }
                }
                return outputValueList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - Alternative Address Code
        public static List<DropDownListBean> GetAlternativeAddresByClientID(string customerID)
        {
            // Lists a customer's ship-to addresses, with the code as Value and "Address Address2"
            // as Text. Unlike most lookups here, every failure returns an empty list and never
            // null, and a customer with no addresses also gives an empty list.
            try
            {
                List<DropDownListBean> altAddress = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<DropDownListBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // customerID travels as a JSON string value, so it is sent raw; only the SQL
                    // branch doubles its quotes through EscapeSqlValue.
                    var jsonSend = (new { customerID = customerID });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetAlternativeAddresByClientID")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList address1 = doc.GetElementsByTagName("Address");
                    XmlNodeList address2 = doc.GetElementsByTagName("Address2");
                    altAddress = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        // This branch does not HTML-encode the address text, while the SQL branch
                        // below does, so the two branches return different Text for addresses
                        // containing characters such as & or <.
                        altAddress.Add(new DropDownListBean
                        {
                            Value = codeList.Item(i).InnerText,
                            Text = address1.Item(i).InnerText + " " + address2.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder query = new StringBuilder("select " +
                                                                "sta.[Code], " +
                                                                "sta.[Address], " +
                                                                "sta.[Address 2] " +
                                                            "FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$Ship-to Address" + QH.Item5 + "] sta " +
                                                            "\r\n                                where " +
                                                                "\r\n                                    [Customer No_] = '" + EscapeSqlValue(customerID) + "'");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    altAddress = new List<DropDownListBean>();

                    foreach (DataRowView obj in view)
                    {
                        // The two address parts are joined with a space before encoding, so an
                        // empty Address 2 leaves a trailing space inside the encoded Text.
                        altAddress.Add(new DropDownListBean
                        {
                            Value = obj["Code"].ToString(),
                            Text = HttpUtility.HtmlEncode(obj["Address"].ToString() + " " + obj["Address 2"].ToString())
                        });
                    }
                }

                return altAddress;
            }
            catch (Exception)
            {
                return new List<DropDownListBean>();
            }
        }

        //Client Data - TariffTypeCode
        public static DataTable GetTariffTypeCode(string commTypeCode)
        {
            // Lists the tariff types of one commercialization type as Value/Text rows. A null
            // helper tuple, an error reply or any exception returns null.
            try
            {
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { commTypeCode = commTypeCode });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetTariffTypeCode")).Result;
                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;

                }
                else
                {
                    // DISTINCT is needed because each tariff type is paired with every matching
                    // tariff row; a type with three eligible tariffs would otherwise appear three
                    // times.
                    StringBuilder query = new StringBuilder("SELECT distinct " +
                                                                "tt.[Code], " +
                                                                "tt.[Description]");
                    query.Append("\r\n                                FROM " +
                                    "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("TariffType")) + QH.Item4 + "] tt, " +
                                    "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("Tariff")) + QH.Item4 + "] ta");
                    // Only tariffs available on the agents portal and with Multicom Tariff = 0
                    // count, and the type must belong to commTypeCode. A tariff type with no such
                    // tariff is left out of the list.
                    query.Append("\r\n                                WHERE " +
                                    "\r\n                                    tt.[Code] = ta.[Tariff Code] " +
                                    "\r\n                                    and ta.[Available on Agents portal] = 1" +
                                    "\r\n                                    " +
                                    "AND tt.[Commercialization Type Code]= '" + EscapeSqlValue(commTypeCode) + "' " +
                                    "\r\n                                    " +
                                    "and ta.[Multicom Tariff] = 0");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable dsCol = new DataTable();
                    dsCol.Columns.Add("Value");
                    dsCol.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        dsCol.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return dsCol;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - CycleType
        public static DataTable GetCycleType(ResourceManager R, CultureInfo C)
        {
            // Fixed four-row list of cycle types, values "1" to "4", with texts from the resource
            // keys daily, weekly, weeklyOptional and weeklyWithoutHolidays in culture C.
            try
            {
                DataTable dsCol = new DataTable();
                dsCol.Columns.Add("Value");
                dsCol.Columns.Add("Text");

                dsCol.Rows.Add(new object[] { "1", R.GetString("daily", C) });
                dsCol.Rows.Add(new object[] { "2", R.GetString("weekly", C) });
                dsCol.Rows.Add(new object[] { "3", R.GetString("weeklyOptional", C) });
                dsCol.Rows.Add(new object[] { "4", R.GetString("weeklyWithoutHolidays", C) });

                return dsCol;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - ConsumptionSupplyVoltageType
        public static DataTable GetConsumptionSupplyVoltageType(ResourceManager R, CultureInfo C)
        {
            // Fixed four-row list whose values pair with keys exactly as written: "1"
            // SuppVoltType_High, "2" SuppVoltType_Low, "3" SuppVoltType_VHigh and "4"
            // SuppVoltType_Middle.
            try
            {
                DataTable dsCol = new DataTable();
                dsCol.Columns.Add("Value");
                dsCol.Columns.Add("Text");

                dsCol.Rows.Add(new object[] { "1", R.GetString("SuppVoltType_High", C) });
                dsCol.Rows.Add(new object[] { "2", R.GetString("SuppVoltType_Low", C) });
                dsCol.Rows.Add(new object[] { "3", R.GetString("SuppVoltType_VHigh", C) });
                dsCol.Rows.Add(new object[] { "4", R.GetString("SuppVoltType_Middle", C) });

                return dsCol;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - Phases
        public static DataTable GetPhases(ResourceManager R, CultureInfo C)
        {
            // Three-row list: first a row with value "0" and empty text, then "1" for singlePhase
            // and "2" for threePhase.
            try
            {
                DataTable dsCol = new DataTable();
                dsCol.Columns.Add("Value");
                dsCol.Columns.Add("Text");

                dsCol.Rows.Add(new object[] { "0", "" });
                dsCol.Rows.Add(new object[] { "1", R.GetString("singlePhase", C) });
                dsCol.Rows.Add(new object[] { "2", R.GetString("threePhase", C) });

                return dsCol;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Service Address - DistCode
        public static List<DropDownListBean> GetDistCode()
        {
            // Lists districts as Value/Text beans. Fallbacks differ by cause: a null helper tuple
            // or an exception returns null, while an empty or "ERROR" reply returns an empty list.
            try
            {
                List<DropDownListBean> distCode = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var content = new StringContent(string.Empty);
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, content, config.WSAgentPortal, "GetDistCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descrList = doc.GetElementsByTagName("Description");
                    distCode = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        distCode.Add(new DropDownListBean
                        {
                            Value = codeList.Item(i).InnerText,
                            Text = descrList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    // The SQL branch fixes the country to 'PT' inside the query. The web-service
                    // branch posts an empty body and applies no country filter of its own.
                    StringBuilder query = new StringBuilder("select " +
                                                                "ud.[Code], " +
                                                                "ud.[Description] " +
                                                            "FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("UtilitiesDistrict")) + QH.Item4 + "] ud" +
                                                            "\r\n                                where " +
                                                                "\r\n                                    ud.[Country_Region Code] = 'PT'");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    distCode = new List<DropDownListBean>();

                    foreach (DataRowView obj in view)
                    {
                        distCode.Add(new DropDownListBean
                        {
                            Value = obj["Code"].ToString(),
                            Text =  obj["Description"].ToString() 
                        });
                    }
                }
                return distCode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Service Address - CountyCode
        public static List<DropDownListBean> GetCountyCode(string distCode)
        {
            // Lists counties, optionally narrowed to one district, with the same fallbacks as
            // GetDistCode: null for a missing tuple or an exception, and an empty list for a
            // failed reply.
            try
            {
                List<DropDownListBean> countyCode = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // distCode is posted as it is, even when empty or null; only the SQL branch
                    // drops the district clause for an empty value.
                    var jsonSend = (new { distCode = distCode });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetCountyCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descrList = doc.GetElementsByTagName("Description");
                    countyCode = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        countyCode.Add(new DropDownListBean
                        {
                            Value = codeList.Item(i).InnerText,
                            Text = descrList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder query = new StringBuilder("select " +
                                                                "uc.[Code], " +
                                                                "uc.[Description] " +
                                                            "FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("UtilitiesCounty")) + QH.Item4 + "] uc" +
                                                            "\r\n                                where " +
                                                                "\r\n                                    uc.[Country_Region Code] = 'PT' ");

                    // A null or empty distCode skips the district clause and returns every PT
                    // county. distCode "11" appends and uc.[District Code] = '11' after the
                    // country filter.
                    if (!string.IsNullOrEmpty(distCode))
                    {
                        query.Append(" and uc.[District Code] = '" + EscapeSqlValue(distCode) + "'");
                    }

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    countyCode = new List<DropDownListBean>();

                    foreach (DataRowView obj in view)
                    {
                        countyCode.Add(new DropDownListBean
                        {
                            Value = obj["Code"].ToString(),
                            Text = obj["Description"].ToString()
                        });
                    }
                }
                return countyCode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Service Address - ParishCode
        public static List<DropDownListBean> GetParishCode(string distCode, string countyCode)
        {
            // Lists parishes filtered by whichever of district and county are non-empty. With both
            // empty the SQL has no WHERE and returns the whole parish table; no country filter is
            // applied here.
            try
            {
                List<DropDownListBean> parishCode = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { distCode = distCode, countyCode = countyCode });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetParishCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descrList = doc.GetElementsByTagName("Description");
                    parishCode = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        parishCode.Add(new DropDownListBean
                        {
                            Value = codeList.Item(i).InnerText,
                            Text = descrList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder query = new StringBuilder("select " +
                                                                "up.[Code], " +
                                                                "up.[Description] " +
                                                            "FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("UtilitiesParish")) + QH.Item4 + "] up ");

                    // queryWhere records whether WHERE has already been written, so the county
                    // clause opens with "where" when it comes first and with "and" after a
                    // district. District "11" with county "05" gives where up.[District Code] =
                    // '11' and up.[County Code] = '05'.
                    bool queryWhere = false;
                    if (!string.IsNullOrEmpty(distCode))
                    {
                        queryWhere = true;
                        query.Append("where up.[District Code] = '" + EscapeSqlValue(distCode) + "' ");
                    }

                    if (!string.IsNullOrEmpty(countyCode))
                    {
                        if (queryWhere)
                        {
                            query.Append("and up.[County Code] = '" + EscapeSqlValue(countyCode) + "' ");
                        }
                        else
                        {
                            query.Append("where up.[County Code] = '" + EscapeSqlValue(countyCode) + "'");
                        }
                    }

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    parishCode = new List<DropDownListBean>();
                    foreach (DataRowView obj in view)
                    {
                        parishCode.Add(new DropDownListBean
                        {
                            Value = obj["Code"].ToString(),
                            Text = obj["Description"].ToString()
                        });
                    }
                }
                return parishCode;
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Service Address - LocalityCode
        public static List<DropDownListBean> GetLocalityCode(string distCode, string countyCode, string parishCode)
        {
            // Lists localities filtered by any non-empty mix of district, county and parish,
            // chaining where and and the same way GetParishCode does, but across three clauses.
            try
            {
                List<DropDownListBean> localityCode = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { distCode = distCode, countyCode = countyCode, parishCode = parishCode });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetLocalityCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descrList = doc.GetElementsByTagName("Description");
                    localityCode = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        localityCode.Add(new DropDownListBean
                        {
                            Value = codeList.Item(i).InnerText,
                            Text = descrList.Item(i).InnerText
                        });
                    }

                }
                else
                {
                    StringBuilder query = new StringBuilder("select " +
                                                                "ul.[Code], " +
                                                                "ul.[Description] " +
                                                            "FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("UtilitiesLocality")) + QH.Item4 + "] ul ");

                    // Trace with district "11", empty county and parish "07": the district writes
                    // where and sets queryWhere, the county is skipped, and the parish appends and
                    // ul.[Parish Code] = '07'. With only the parish given, it writes where itself.
                    bool queryWhere = false;
                    if (!string.IsNullOrEmpty(distCode))
                    {
                        queryWhere = true;
                        query.Append("where ul.[District Code] = '" + EscapeSqlValue(distCode) + "' ");
                    }

                    if (!string.IsNullOrEmpty(countyCode))
                    {
                        if (queryWhere)
                        {
                            query.Append("and ul.[County Code] = '" + EscapeSqlValue(countyCode) + "' ");
                        }
                        else
                        {
                            queryWhere = true;
                            query.Append("where ul.[County Code] = '" + EscapeSqlValue(countyCode) + "' ");
                        }
                    }

                    if (!string.IsNullOrEmpty(parishCode))
                    {
                        if (queryWhere)
                        {
                            query.Append("and ul.[Parish Code] = '" + EscapeSqlValue(parishCode) + "'");
                        }
                        else
                        {
                            queryWhere = true;
                            query.Append("where ul.[Parish Code] = '" + EscapeSqlValue(parishCode) + "'");
                        }
                    }

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    localityCode = new List<DropDownListBean>();

                    foreach (DataRowView obj in view)
                    {
                        localityCode.Add(new DropDownListBean
                        {
                            Value = obj["Code"].ToString(),
                            Text = obj["Description"].ToString()
                        });
                    }
                }
                return localityCode;

            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - IsExisting ClientID
        public static ClientBean IsExistingClient(string clientID)
        {
            // Looks up one customer by number and returns a ClientBean whose contact fields are
            // HTML-encoded and masked when the current agent does not own the customer. The result
            // carries meaning: null when no customer matched, and a new empty ClientBean when the
            // tuple is missing, the reply failed or an exception was caught.
            try
            {
                ClientBean cb = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new ClientBean();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { clientID = clientID });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "IsExistingClient")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new ClientBean();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    // The customer fields are read by tag name into parallel lists. No drives the
                    // loop, and every other list must have a node at the same index, or the
                    // resulting exception returns an empty ClientBean.
                    XmlNodeList codeList = doc.GetElementsByTagName("No");
                    XmlNodeList name = doc.GetElementsByTagName("Name");
                    XmlNodeList vat = doc.GetElementsByTagName("VATRegistrationNo");
                    XmlNodeList phone = doc.GetElementsByTagName("PhoneNo");
                    XmlNodeList email = doc.GetElementsByTagName("EMail");
                    XmlNodeList address = doc.GetElementsByTagName("Address");
                    XmlNodeList address2 = doc.GetElementsByTagName("Address2");
                    XmlNodeList postCode = doc.GetElementsByTagName("PostCode");
                    XmlNodeList paymentTermsCode = doc.GetElementsByTagName("PaymentTermsCode");
                    XmlNodeList paymentMethodCode = doc.GetElementsByTagName("PaymentMethodCode");
                    XmlNodeList cellPhone = doc.GetElementsByTagName("CellPhoneNo");
                    XmlNodeList agentNo = doc.GetElementsByTagName("AgentNo");

                    // If several customers come back, each pass replaces cb, so the last one in
                    // document order is returned.
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        string Address = address.Item(i).InnerText;
                        string Address2 = address2.Item(i).InnerText;
                        string PostCode = postCode.Item(i).InnerText;
                        // The city is not in the reply. It is looked up from the raw post code
                        // through GetPostcodeInfo.GetCityByPostCode and later appended after it in
                        // ClientPostCode.
                        string City = GetPostcodeInfo.GetCityByPostCode(PostCode);
                        string Email = email.Item(i).InnerText;
                        string PhoneNumber = phone.Item(i).InnerText;
                        string CellPhoneNumber = cellPhone.Item(i).InnerText;
                        // Both session values are read for each row. A missing
                        // AgentMaskOtherCustContacts leaves the bool? null, which never equals
                        // true, so nothing is masked. HttpContext.Current.Session needs a request
                        // with session state; without one the exception reaches the catch.
                        bool? AgentMaskOtherCustContacts = HttpContext.Current.Session["AgentMaskOtherCustContacts"] as bool?;
                        var AgentNo = HttpContext.Current.Session["AgentID"] as string;

                        // Masking runs before HtmlEncode so that the '*' count matches the raw
                        // text length.
                        if (AgentNo != agentNo.Item(i).InnerText && AgentMaskOtherCustContacts == true)
                        {
                            // Address and city words and post code parts longer than three
                            // characters keep only their first letter, so "1000-001" becomes
                            // "1***-001". Phone groups longer than one digit are masked, so "912
                            // 345 678" becomes "9** 3** 6**".
                            Address = MaskText(Address, ' ', 3);
                            Address2 = MaskText(Address2, ' ', 3);
                            PostCode = MaskText(PostCode, '-', 3);
                            City = MaskText(City, ' ', 3);
                            Email = MaskEmail(Email, 3);
                            PhoneNumber = MaskText(PhoneNumber, ' ', 1);
                            CellPhoneNumber = MaskText(CellPhoneNumber, ' ', 1);
                        }
                        // ClientID, ClientVAT, AgentNo and the payment codes are stored raw; every
                        // contact text is HTML-encoded. ClientPostCode holds the encoded post code
                        // and the encoded city joined by one space.
                        cb = new ClientBean
                        {
                            ClientID = codeList.Item(i).InnerText,
                            ClientName = HttpUtility.HtmlEncode(name.Item(i).InnerText),
                            ClientVAT = vat.Item(i).InnerText,
                            ClientPhone = HttpUtility.HtmlEncode(PhoneNumber),
                            ClientEmail = HttpUtility.HtmlEncode(Email),
                            ClientAddress = HttpUtility.HtmlEncode(Address),
                            ClientAddress2 = HttpUtility.HtmlEncode(Address2),
                            ClientPostCode = HttpUtility.HtmlEncode(PostCode) + " " + HttpUtility.HtmlEncode(City),
                            ClientCellPhone = HttpUtility.HtmlEncode(CellPhoneNumber),
                            AgentNo = agentNo.Item(i).InnerText,
                            ClientPaymentTermsCode = paymentTermsCode.Item(i).InnerText,
                            ClientPaymentMethod = paymentMethodCode.Item(i).InnerText
                        };
                    }
                }
                else
                {
                    // The column list is completed by one of two branches, so the cell phone and
                    // agent columns always come back under the names Cell Phone No_ and Agent No_
                    // that the row reader below uses.
                    StringBuilder query = new StringBuilder("select " +
                                                                "c.[No_]," +
                                                                "c.[Name]," +
                                                                "c.[VAT Registration No_]," +
                                                                "c.[Phone No_]," +
                                                                "c.[E-Mail]," +
                                                                "c.[Address]," +
                                                                "c.[Address 2]," +
                                                                "c.[Post Code]," +
                                                                "c.[Payment Terms Code]," +
                                                                "c.[Payment Method Code], ");

                    // When Item1 is "ON", those two columns come from a second customer table,
                    // named with the Item4 suffix and joined on No_, and their HUHYD names are
                    // aliased back to the plain names.
                    if (QH.Item1 == "ON")
                    {
                        query.Append("cExt.[Cell Phone No_ HUHYD] as [Cell Phone No_]," +
                                        "\r\n                                        cExt.[Agent No_ HUHYD] as [Agent No_]" +
                                        "\r\n                                    from  " +
                                            "\r\n                                        [" + QH.Item2 + "$Customer" + QH.Item5 + "] c" +
                                            "\r\n                                        INNER JOIN [" + QH.Item2 + "$Customer" + QH.Item4 + "] cExt ON c.[No_] = cExt.[No_]");
                    }
                    else
                    {
                        // Otherwise both columns come from the bare Customer table, which takes
                        // neither the Item5 suffix used in the ON branch nor the Item4 one.
                        query.Append("c.[Cell Phone No_]," +
                                        "\r\n                                        c.[Agent No_]" +
                                        "\r\n                                    from  " +
                                            "\r\n                                        [" + QH.Item2 + "$Customer] c ");
                    }
                    // The customer number becomes a quoted literal with its single quotes doubled
                    // by EscapeSqlValue, so AB'1 is compared as 'AB''1'.
                    query.Append("where c.[No_]= '" + EscapeSqlValue(clientID) + "'");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    // One row is expected per customer number; if several come back, the loop
                    // below replaces cb each time, and with none, cb stays null.
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    foreach (DataRowView obj in view)
                    {
                        string Address = obj["Address"].ToString();
                        string Address2 = obj["Address 2"].ToString();
                        string PostCode = obj["Post Code"].ToString();
                        string City = GetPostcodeInfo.GetCityByPostCode(obj["Post Code"].ToString());
                        string Email = obj["E-Mail"].ToString();
                        string PhoneNumber = obj["Phone No_"].ToString();
                        string CellPhonenumber = obj["Cell Phone No_"].ToString();
                        bool? AgentMaskOtherCustContacts = HttpContext.Current.Session["AgentMaskOtherCustContacts"] as bool?;
                        string AgentNo = HttpContext.Current.Session["AgentID"] as string;
                        // Same ownership test as the web-service branch: masking applies only when
                        // the session AgentID differs from the row's Agent No_ and the session
                        // flag is true. A null session AgentID differs from every row value.
                        if (AgentNo != obj["Agent No_"].ToString() && AgentMaskOtherCustContacts == true)
                        {
                            Address = MaskText(Address, ' ', 3);
                            Address2 = MaskText(Address2, ' ', 3);
                            PostCode = MaskText(PostCode, '-', 3);
                            City = MaskText(City, ' ', 3);
                            Email = MaskEmail(Email, 3);
                            PhoneNumber = MaskText(PhoneNumber, ' ', 1);
                            CellPhonenumber = MaskText(CellPhonenumber, ' ', 1);
                        }
                        cb = new ClientBean
                        {
                            ClientID = obj["No_"].ToString(),
                            ClientName = HttpUtility.HtmlEncode(obj["Name"].ToString()),
                            ClientVAT = obj["VAT Registration No_"].ToString(),
                            ClientPhone = HttpUtility.HtmlEncode(PhoneNumber),
                            ClientEmail = HttpUtility.HtmlEncode(Email),
                            ClientAddress = HttpUtility.HtmlEncode(Address),
                            ClientAddress2 = HttpUtility.HtmlEncode(Address2),
                            ClientPostCode = HttpUtility.HtmlEncode(PostCode) + " " + HttpUtility.HtmlEncode(City),
                            ClientCellPhone = HttpUtility.HtmlEncode(CellPhonenumber),
                            AgentNo = obj["Agent No_"].ToString(),
                            ClientPaymentTermsCode = obj["Payment Terms Code"].ToString(),
                            ClientPaymentMethod = obj["Payment Method Code"].ToString()
                        };
                    }
                }
                // cb is still null when nothing matched, which is distinct from the empty
                // ClientBean returned by the early exits and the catch.
                return cb;
            }
            catch (Exception)
            {
                return new ClientBean();
            }
        }

        public static string MaskEmail(string s, int srtLenght)
        {
            string retorno = "";
            string retorno_aux = "";
            List<string> myList = s.Split('@').ToList();
            int i = 0;
            foreach (string word in myList)
            {
                // i counts parts so the first is written without a leading '@' and every later
                // part is joined with one. An address without '@' is masked as a single part.
                i++;
                retorno_aux = MaskText(word, '.', srtLenght);
                if (i == 1)
                    retorno = retorno_aux;
                else
                    retorno = retorno + "@" + retorno_aux;
            }
            return retorno;
        }

        /// <summary>
        /// Splits s on c, masks each piece longer than strLength as its first character followed by
        /// one '*' per remaining character, then rejoins with c, so separators and total length are
        /// kept. With ' ' and 3, "Main Street 12" becomes "M*** S***** 12". Empty pieces from
        /// doubled separators stay empty.
        /// </summary>
        public static string MaskText(string s, char c, int strLength)
        {
            string retorno = "";
            string retorno_aux = "";
            List<string> myList = s.Split(c).ToList();
            int i = 0;
            foreach (string word in myList)
            {
                i++;
                // The test is strictly greater than, so a piece of exactly strLength characters is
                // shown in full. With strLength 1 only single characters survive, so "A 12"
                // becomes "A 1*".
                if (word.Length > strLength)
                    retorno_aux = word.Substring(0, 1) + new string('*', word.Length - 1);
                else
                    retorno_aux = word;
                if (i == 1)
                    retorno = retorno_aux;
                else
                    retorno = retorno + c + retorno_aux;
            }
            return retorno;
        }

        //Client Data - TemplateModelCode
        public static DataTable GetTemplateModelCode()
        {
            // Lists configuration templates as Value/Text rows. A missing helper tuple, a failed
            // reply or any exception returns null.
            try
            {
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return null;

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var content = new StringContent(string.Empty);
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, content, config.WSAgentPortal, "GetTemplateModelCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    // Templates come from the PortalsTemplates resource table with Used For = '1'.
                    // Their Description comes from a left join to Config_ Template Header limited
                    // in the join to Table ID '18', so a template without a matching header keeps
                    // its row with an empty description.
                    StringBuilder query = new StringBuilder("select " +
                                                                "pt.[Template No_] as Code, " +
                                                                "cth.[Description] " +
                                                            "from " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("PortalsTemplates")) + QH.Item4 + "] pt" +
                                                                "\r\n                                    left outer join [" + QH.Item2 + "$Config_ Template Header" + QH.Item5 + "] cth " +
                                                                    "\r\n                                        on pt.[Template No_] = cth.Code and cth.[Table ID]= '18' where pt.[Used For] = '1'");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable dsCol = new DataTable();
                    dsCol.Columns.Add("Value");
                    dsCol.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        dsCol.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return dsCol;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        //Client Data - TariffCode
        public static List<DropDownListBean> GetTariffCodeByTariffTypeCode(string tariffTypeCode)
        {
            // Lists the EL tariffs of one tariff type with voltage code, voltage description and a
            // Normal or Social label. Value and Text are HTML-encoded here, which the HtmlDecode
            // in GetConTractedOutputByTariffCode and GetTariffPricesByTariffCode undoes. Every
            // failure returns an empty list.
            try
            {
                List<DropDownListBean> newList = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<DropDownListBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { tariffTypeCode = tariffTypeCode });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetTariffCodeByTariffTypeCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList voltageList = doc.GetElementsByTagName("VoltageCode");
                    XmlNodeList tariffList = doc.GetElementsByTagName("Tariff");
                    XmlNodeList voltageCodeDescList = doc.GetElementsByTagName("VoltageCodeDesc");
                    XmlNodeList tariffTypeDescList = doc.GetElementsByTagName("TariffTypeDesc");
                    newList = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newList.Add(new DropDownListBean
                        {
                            Value = HttpUtility.HtmlEncode(codeList.Item(i).InnerText),
                            Text = HttpUtility.HtmlEncode(tariffList.Item(i).InnerText),
                            VoltageCode = voltageList.Item(i).InnerText,
                            VoltageTypeDesc = voltageCodeDescList.Item(i).InnerText,
                            TariffTypeDesc = tariffTypeDescList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    // IIF maps Tariff Type 0 to 'Normal' and any other value, NULL included, to
                    // 'Social', since a NULL comparison is not true.
                    StringBuilder query = new StringBuilder("SELECT " +
                                                                "[No_] as Code, " +
                                                                "[Voltage Code], " +
                                                                "[Tariff], " +
                                                                "vo.[Description] as VoltageCodeDesc, " +
                                                                "IIF([Tariff Type] = 0, 'Normal', 'Social') as TariffTypeDesc");
                    // The tariff table is left unaliased and paired with the voltage table vo by
                    // the comma join plus the Voltage Code = vo.[Code] condition, so a tariff
                    // whose voltage code has no voltage row is dropped.
                    query.Append("\r\n                                FROM " +
                                    "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("Tariff")) + QH.Item4 + "]," +
                                    "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("Voltage")) + QH.Item4 + "] vo");
                    // The commercialization type is fixed to 'EL' in the query rather than taken
                    // from a parameter, and multicom tariffs are excluded.
                    query.Append("\r\n                                WHERE " +
                                    "\r\n                                    [Available on Agents portal] = 1 " +
                                    "\r\n                                    AND [Tariff Code] = '" + EscapeSqlValue(tariffTypeCode) + "'  " +
                                    "\r\n                                    AND[Voltage Code] = vo.[Code]" +
                                    "\r\n                                    AND[Commercialization Type Code] = 'EL'" +
                                    "\r\n                                    AND[Multicom Tariff] = 0");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    newList = new List<DropDownListBean>();
                    foreach (DataRowView obj in view)
                    {
                        newList.Add(new DropDownListBean
                        {
                            Value = HttpUtility.HtmlEncode(obj["Code"].ToString()),
                            Text = HttpUtility.HtmlEncode(obj["Tariff"].ToString()),
                            VoltageTypeDesc = obj["VoltageCodeDesc"].ToString(),
                            TariffTypeDesc = obj["TariffTypeDesc"].ToString(),
                            VoltageCode = obj["Voltage Code"].ToString()
                        });
                    }
                }
                return newList;
            }
            catch (Exception)
            {
                return new List<DropDownListBean>();
            }
        }

        //Client Data - PriorityCustomerCode
        public static DataTable GetPriorityCustomerCode()
        {
            try
            {
                // Lists priority customer codes from record type T13310, used-for 0, Inactive
                // false. Fallbacks differ: a missing tuple and an exception return an empty
                // DataTable, while a failed web-service reply returns null.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new DataTable();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "T13310"; string RecordUsedFor = "0"; string Code = string.Empty; bool Inactive = false;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    // Trace: GetMiscelaneousTableData("T13310", "0", "", false) writes WHERE
                    // [Record Type] = 'T13310' and [Record Used For] = CONVERT(int, 0) and
                    // [Inactive] = 0. The code clause is skipped because Code is empty.
                    string query = GetMiscelaneousTableData("T13310", "0", "", false);
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        newDT.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return newDT;
                }
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        //Client Data - SpecialNeedCode
        public static DataTable GetSpecialNeedCode()
        {
            try
            {
                // Same shape as GetPriorityCustomerCode, for record type T13240 with used-for 0
                // and Inactive false, and with the same mix of empty-table and null fallbacks.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new DataTable();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "T13240"; string RecordUsedFor = "0"; string Code = string.Empty; bool Inactive = false;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    string query = GetMiscelaneousTableData("T13240", "0", "", false);
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        newDT.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return newDT;
                }
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        //Client Data -  GetCAEDescriptionByCAECode(string caeCode)
        public static string GetCAEDescriptionByCAECode(string caeCode)
        {
            try
            {
                // Returns the description of one CAE code from record type T10051, used-for 0,
                // Inactive false. Three outcomes are possible: the description; an empty string
                // when nothing matched or after an exception; and null when the web service
                // replies empty or "ERROR".
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return "";

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // Code carries caeCode here, whereas the list lookups send it empty, so the
                    // reply is filtered to this one code.
                    string RecordType = "T10051"; string RecordUsedFor = "0"; string Code = caeCode; bool Inactive = false;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);

                    string caeDescriptionByCAECode = string.Empty;
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    // Each Description node overwrites the previous one, so the last in document
                    // order wins; with none, string.Empty is returned.
                    for (int i = 0; i < descriptionList.Count; i++)
                    {
                        caeDescriptionByCAECode = descriptionList.Item(i).InnerText;
                    }

                    return caeDescriptionByCAECode;
                }
                else
                {
                    // Passing caeCode as Code adds and [Code] = '...' to the filter. An empty
                    // caeCode drops that clause, and the description of the last row of the whole
                    // record type is returned.
                    string query = GetMiscelaneousTableData("T10051", "0", caeCode, false);
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    string caeDescriptionByCAECode = string.Empty;
                    foreach (DataRowView obj in view)
                    {
                        caeDescriptionByCAECode = obj["Description"].ToString();
                    }
                    return caeDescriptionByCAECode;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        //Client Data - GetContractOutputValueByCode(string code)
        public static string GetContractOutputValueByCode(string code)
        {
            try
            {
                // Returns the contracted output for one output code as text, or an empty string on
                // any failure or when nothing matches. The SQL branch converts it to decimal(18,
                // 2), so it always has two decimals; the web-service branch returns the node text
                // as sent.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return "";

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { code = code });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetContractOutputValueByCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return string.Empty;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);

                    string contractOutputValue = string.Empty;
                    // The tag name Contracted_Output matches the column alias the SQL branch uses,
                    // so both branches read the same field name.
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Contracted_Output");
                    for (int i = 0; i < descriptionList.Count; i++)
                    {
                        contractOutputValue = descriptionList.Item(i).InnerText;
                    }

                    return contractOutputValue;
                }
                else
                {
                    StringBuilder query = new StringBuilder("select " +
                                                                "CONVERT(decimal(18, 2), [Contracted Output]) as Contracted_Output " +
                                                            "FROM  " +
                                                                " \r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("Output")) + QH.Item4 + "]" +
                                                            "\r\n                                where " +
                                                                "\r\n                                    [Code] = '" + EscapeSqlValue(code) + "'");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    string retorno = string.Empty;
                    foreach (DataRowView obj in view)
                    {
                        // If several rows share the code, the last one read is returned.
                        retorno = obj["Contracted_Output"].ToString();
                    }

                    return retorno;
                }
            }
            catch
            {
                return "";
            }
        }

        //Client Data - GetIBANByCode(string code, string clientID)
        public static string GetIBANByCode(string code, string clientID)
        {
            try
            {
                // Returns the IBAN of one bank account code for one customer, or an empty string
                // when no account matches or anything fails.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return "";

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { code = code, clientID = clientID });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetIBANByCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return string.Empty;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);

                    string ibanCode = string.Empty;
                    XmlNodeList descriptionList = doc.GetElementsByTagName("IBAN");
                    for (int i = 0; i < descriptionList.Count; i++)
                    {
                        ibanCode = descriptionList.Item(i).InnerText;
                    }
                    return ibanCode;
                }
                else
                {
                    StringBuilder query = new StringBuilder("select " +
                                                                "[IBAN] " +
                                                            "FROM  " +
                                                                "\r\n                                    [" + QH.Item2 + "$Customer Bank Account" + QH.Item5 + "]" +
                                                            "\r\n                                where " +
                                                                "\r\n                                    [Customer No_] = '" + EscapeSqlValue(clientID) + "' " +
                                                                "\r\n                                    and[Code] = '" + EscapeSqlValue(code) + "'");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    string retorno = string.Empty;
                    foreach (DataRowView obj in view)
                    {
                        // Spaces are removed only on the SQL path, so "AB12 3456 7890" comes back
                        // as "AB1234567890". The web-service branch returns the IBAN node text
                        // unchanged.
                        retorno = obj["IBAN"].ToString().Replace(" ", "");
                    }

                    return retorno;
                }
            }
            catch
            {
                return "";
            }
        }

        //ClientData.aspx
        public static List<ClientBean> GetClientListByAgentID(string agentID)
        {
            // Returns every customer assigned to the given agent or agents, with HTML-encoded
            // contact fields and no masking. A missing helper tuple, a failed reply and any
            // exception all return an empty list.
            try
            {
                List<ClientBean> clientList = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<ClientBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    var jsonSend = (new { agentID = agentID });
                    // The whole agentID string, commas and quotes included, is posted as one
                    // value; only the SQL path splits it into separate ids.
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetClientListByAgentID")).Result;
                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<ClientBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    // PaymentMethodCode is not read here, so ClientPaymentMethod stays unset in
                    // these beans, unlike those built by IsExistingClient.
                    XmlNodeList codeList = doc.GetElementsByTagName("No");
                    XmlNodeList name = doc.GetElementsByTagName("Name");
                    XmlNodeList vat = doc.GetElementsByTagName("VATRegistrationNo");
                    XmlNodeList phone = doc.GetElementsByTagName("PhoneNo");
                    XmlNodeList email = doc.GetElementsByTagName("EMail");
                    XmlNodeList address = doc.GetElementsByTagName("Address");
                    XmlNodeList address2 = doc.GetElementsByTagName("Address2");
                    XmlNodeList postCode = doc.GetElementsByTagName("PostCode");
                    XmlNodeList paymentTermsCode = doc.GetElementsByTagName("PaymentTermsCode");
                    XmlNodeList agentNo = doc.GetElementsByTagName("AgentNo");
                    XmlNodeList cellPhone = doc.GetElementsByTagName("CellPhoneNo");

                    clientList = new List<ClientBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        clientList.Add(new ClientBean
                        {
                            ClientID = codeList.Item(i).InnerText,
                            ClientName = HttpUtility.HtmlEncode(name.Item(i).InnerText),
                            ClientVAT = vat.Item(i).InnerText,
                            ClientPhone = HttpUtility.HtmlEncode(phone.Item(i).InnerText),
                            ClientEmail = HttpUtility.HtmlEncode(email.Item(i).InnerText),
                            AgentNo = agentNo.Item(i).InnerText,
                            ClientAddress = HttpUtility.HtmlEncode(address.Item(i).InnerText),
                            ClientAddress2 = HttpUtility.HtmlEncode(address2.Item(i).InnerText),
                            ClientPostCode = HttpUtility.HtmlEncode(postCode.Item(i).InnerText),
                            ClientCellPhone = HttpUtility.HtmlEncode(cellPhone.Item(i).InnerText),
                            ClientPaymentTermsCode = paymentTermsCode.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    // The column list stops before the agent and cell phone columns, which are
                    // appended by whichever table layout is chosen below.
                    StringBuilder query = new StringBuilder("select\r\n" +
                                                                "cust.[No_],\r\n" +
                                                                "cust.[Name],\r\n" +
                                                                "cust.[VAT Registration No_],\r\n" +
                                                                "cust.[Phone No_],\r\n" +
                                                                "cust.[E-Mail],\r\n" +
                                                                "cust.[Address],\r\n" +
                                                                "cust.[Address 2],\r\n" +
                                                                "cust.[Post Code],\r\n" +
                                                                "cust.[Payment Terms Code], ");

                    // agentID may hold several comma-separated ids, optionally quoted as SQL
                    // literals, and each becomes its own parameter. For "'A1','A2'" the values are
                    // A1 and A2. An empty agentID gives no values and no WHERE clause, so every
                    // customer is listed.
                    List<string> agentIDValues = string.IsNullOrEmpty(agentID) ? new List<string>() : SplitInListValues(agentID);
                    // Placeholders are numbered by position, @agentID0, @agentID1 and so on, and
                    // must match the parameter names added to SelectParameters once the query is
                    // built.
                    string agentIDParams = string.Join(", ", agentIDValues.Select((v, idx) => "@agentID" + idx));
                    string whereAgentNo_CUST = string.IsNullOrEmpty(agentID) ? "" : "where cust.[Agent No_] IN (" + agentIDParams + ")";
                    string whereAgentNo_ON = string.IsNullOrEmpty(agentID) ? "" : "where custExt.[Agent No_ HUHYD] IN (" + agentIDParams + ")";
                    // With Item1 "ON" the IN filter targets custExt.[Agent No_ HUHYD], otherwise
                    // cust.[Agent No_]. Each where string was prepared above to name the column of
                    // its layout.
                    if (QH.Item1 == "ON")
                    {
                        query.Append("custExt.[Agent No_ HUHYD] as [Agent No_],\r\n" +
                                        "custExt.[Cell Phone No_ HUHYD] as [Cell Phone No_]\r\n" +
                                        "FROM   \r\n" +
                                            "\r\n                                        [" + QH.Item2 + "$Customer" + QH.Item5 + "] cust" +
                                            "\r\n                                        INNER JOIN [" + QH.Item2 + "$Customer" + QH.Item4 + "] custExt ON cust.[No_] = custExt.[No_]\r\n" +
                                        whereAgentNo_ON);
                    }
                    else
                    {
                        query.Append("cust.[Agent No_],\r\n" +
                                        "cust.[Cell Phone No_]\r\n" +
                                        "FROM   \r\n" +
                                            "\r\n                                        [" + QH.Item2 + "$Customer] cust \r\n" +
                                        whereAgentNo_CUST);
                    }
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };
                    // Parameters use the same names as the IN list. ConvertEmptyStringToNull is
                    // false so an empty entry, as from "A1,,A2", is matched as '' rather than
                    // NULL.
                    for (int p = 0; p < agentIDValues.Count; p++)
                    {
                        dataSource.SelectParameters.Add(new Parameter("agentID" + p, TypeCode.String, agentIDValues[p]) { ConvertEmptyStringToNull = false });
                    }

                    // Select binds the string parameters registered above before running the
                    // query, so the ids never appear inside the SQL text.
                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    clientList = new List<ClientBean>();
                    foreach (DataRowView obj in view)
                    {
                        clientList.Add(new ClientBean
                        {
                            ClientID = obj["No_"].ToString(),
                            ClientName = HttpUtility.HtmlEncode(obj["Name"].ToString()),
                            ClientVAT = obj["VAT Registration No_"].ToString(),
                            ClientPhone = HttpUtility.HtmlEncode(obj["Phone No_"].ToString()),
                            ClientEmail = HttpUtility.HtmlEncode(obj["E-Mail"].ToString()),
                            ClientAddress = HttpUtility.HtmlEncode(obj["Address"].ToString()),
                            AgentNo = obj["Agent No_"].ToString(),
                            ClientAddress2 = HttpUtility.HtmlEncode(obj["Address 2"].ToString()),
                            ClientPostCode = HttpUtility.HtmlEncode(obj["Post Code"].ToString()),
                            ClientCellPhone = HttpUtility.HtmlEncode(obj["Cell Phone No_"].ToString()),
                            ClientPaymentTermsCode = obj["Payment Terms Code"].ToString()
                        });
                    }
                }
                return clientList;
            }
            catch (Exception)
            {
                return new List<ClientBean>();
            }
        }

        //ClientData - ELES
        public static List<DropDownListBean> GetTariffTypeCode_ELES()
        {
            try
            {
                // Lists ELES tariff types through SQL only: IsSaaS is never read, so this query
                // runs even when other lookups use the web service. Any failure returns an empty
                // list.
                List<DropDownListBean> newList = null;
                Tuple<string, string, ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<DropDownListBean>();

                // The columns are aliased to tarifftypecode and tariffTypeDescription, the names
                // the row reader below indexes by.
                StringBuilder query = new StringBuilder("select " +
                                                            "Code as tarifftypecode, " +
                                                            "Description as tariffTypeDescription  " +
                                                        "FROM   " +
                                                            "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("TariffType")) + QH.Item4 + "]" +
                                                        "\r\n                                where " +
                                                            "\r\n                                    [Commercialization Type Code] = 'ELES'");
                SqlDataSource dataSource = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = query.ToString()
                };

                DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                newList = new List<DropDownListBean>();

                foreach (DataRowView obj in view)
                {
                    newList.Add(new DropDownListBean
                    {
                        Value = obj["tarifftypecode"].ToString(),
                        Text = obj["tariffTypeDescription"].ToString()
                    });
                }
                return newList;
            }
            catch (Exception)
            {
                return new List<DropDownListBean>();
            }
        }

        //ClientData - ELES
        public static List<DropDownListBean> GetTariffCode_ELES(string ttc)
        {
            try
            {
                // Lists the ELES tariffs of tariff type ttc through SQL only. Code and description
                // are HTML-encoded as in GetTariffCodeByTariffTypeCode, and any failure returns an
                // empty list.
                List<DropDownListBean> newList = null;
                Tuple<string, string, ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<DropDownListBean>();

                StringBuilder query = new StringBuilder("select " +
                                                            "No_ as tariffcode, " +
                                                            "Tariff as tariffdescription " +
                                                        "FROM  " +
                                                            "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("Tariff")) + QH.Item4 + "]" +
                                                        "\r\n                                where " +
                                                            "\r\n                                    [Commercialization Type Code] = 'ELES' " +
                                                            "\r\n                                    and [Tariff Code] = '" + EscapeSqlValue(ttc) + "'");
                SqlDataSource dataSource = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = query.ToString()
                };

                DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                newList = new List<DropDownListBean>();

                foreach (DataRowView obj in view)
                {
                    newList.Add(new DropDownListBean
                    {
                        Value = HttpUtility.HtmlEncode(obj["tariffcode"].ToString()),
                        Text = HttpUtility.HtmlEncode(obj["tariffdescription"].ToString())
                    });
                }
                return newList;
            }
            catch (Exception)
            {
                return new List<DropDownListBean>();
            }
        }

        //ClientData - ELES
        public static List<DropDownListBean> GetCycleType_ELES()
        {
            try
            {
                // Lists cycle types from record type "35". The web-service branch sends Inactive
                // true, while the SQL branch passes no Inactive, so its filter is just WHERE
                // [Record Type] = '35'. A failed reply returns null; other failures return an
                // empty list.
                List<DropDownListBean> newList = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<DropDownListBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "35"; string RecordUsedFor = string.Empty; string Code = string.Empty; bool Inactive = true;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    newList = new List<DropDownListBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newList.Add(new DropDownListBean
                        {
                            Value = codeList.Item(i).InnerText,
                            Text = descriptionList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    string query = GetMiscelaneousTableData("35", "");
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    newList = new List<DropDownListBean>();

                    foreach (DataRowView obj in view)
                    {
                        newList.Add(new DropDownListBean
                        {
                            Value = obj["Code"].ToString(),
                            Text = obj["Description"].ToString()
                        });
                    }
                }
                return newList;
            }
            catch (Exception)
            {
                return new List<DropDownListBean>();
            }
        }

        //ClientData - ELES
        public static int GetCount_ContractedOutput_ELES(string tariffTypeCode)
        {
            try
            {
                // Counts energy tariff type rows for one ELES tariff type code that have an empty
                // parent code and whose energy type has Reactive Energy '0'. Returns 0 for a
                // missing tuple, on any exception and when nothing matches.
                Tuple<string, string, ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return 0;

                // et.[Reactive Energy] is tested in the WHERE clause, so an ett row without a
                // matching et row fails that test and the left join counts like an inner join.
                StringBuilder query = new StringBuilder("select " +
                                                            "count(*) as Count " +
                                                        "from" +
                                                            "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("EnergyTariffType")) + QH.Item4 + "] ett" +
                                                            "\r\n                                    left join [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("EnergyType")) + QH.Item4 + "] et on ett.[Energy_Output Type Code] = et.Code" +
                                                        "\r\n                                where " +
                                                            "\r\n                                    ett.[Commercialization Type Code] = 'ELES' " +
                                                            "\r\n                                    and ett.Code = '" + EscapeSqlValue(tariffTypeCode) + "' " +
                                                            "\r\n                                    and ett.[Parent Energy_Output Type Code] = ''" +
                                                            "\r\n                                    and et.[Reactive Energy] = '0'");
                SqlDataSource dataSource = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = query.ToString()
                };

                DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                int count = 0;
                // count(*) always returns exactly one row, so the loop runs once and
                // Convert.ToInt32 turns its value into the result.
                foreach (DataRowView obj in view)
                {
                    count = Convert.ToInt32(obj["Count"]);
                }
                return count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        //Client Data - CAE Code ELES
        public static List<CAEBean> GetCAECodeList_ELES()
        {
            try
            {
                // Lists ELES CAE codes from record type "66" as CAEBean items. The web-service
                // call sends Inactive true, and the SQL filter is only the record type. A failed
                // reply returns null; a missing tuple and exceptions return an empty list.
                List<CAEBean> CAECodeList = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<CAEBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "66"; string RecordUsedFor = string.Empty; string Code = string.Empty; bool Inactive = true;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    CAECodeList = new List<CAEBean>();
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        CAECodeList.Add(new CAEBean
                        {
                            CAECode = codeList.Item(i).InnerText,
                            CAEDescription = descriptionList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    string query = GetMiscelaneousTableData("66", "");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    CAECodeList = new List<CAEBean>();
                    foreach (DataRowView obj in view)
                    {
                        CAECodeList.Add(new CAEBean
                        {
                            CAECode = obj["Code"].ToString(),
                            CAEDescription = obj["Description"].ToString()
                        });
                    }
                }
                return CAECodeList;
            }
            catch (Exception)
            {
                return new List<CAEBean>();
            }
        }

        //ClientData - ELES
        public static ClientBean IsExistingClient_ELES(string clientID)
        {
            try
            {
                // SQL-only counterpart of IsExistingClient that also reads the ES identity fields:
                // customer type, ID document type and ID document number. It returns null when no
                // row matched and a new ClientBean for a missing tuple or any exception.
                ClientBean cb = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new ClientBean();

                StringBuilder query = new StringBuilder("select " +
                                                            "cust.[No_]," +
                                                            "cust.[Name]," +
                                                            "cust.[VAT Registration No_]," +
                                                            "cust.[Phone No_]," +
                                                            "cust.[E-Mail]," +
                                                            "cust.[Address]," +
                                                            "cust.[Address 2]," +
                                                            "cust.[Post Code]," +
                                                            "cust.[Payment Terms Code]," +
                                                            "cust.[Payment Method Code], ");

                if (QH.Item1 == "ON")
                {
                    // ON layout: besides cell phone and agent, the three ES columns also come from
                    // the second customer table, each HUHYD name aliased back to the plain name
                    // read below.
                    query.Append("custExt.[ID Doc_ Type Code ES HUHYD] as [ID Doc_ Type Code ES]," +
                                    "\r\n                                        custExt.[ID Doc_ No_ ES HUHYD] as [ID Doc_ No_ ES]," +
                                    "\r\n                                        custExt.[Customer Type ES HUHYD] as [Customer Type ES]," +
                                    "\r\n                                        custExt.[Cell Phone No_ HUHYD] as [Cell Phone No_]," +
                                    "\r\n                                        custExt.[Agent No_ HUHYD] as [Agent No_]" +
                                    "\r\n                                    from  " +
                                        "\r\n                                        [" + QH.Item2 + "$Customer" + QH.Item5 + "] cust" +
                                        "\r\n                                        INNER JOIN [" + QH.Item2 + "$Customer" + QH.Item4 + "] custExt ON cust.[No_] = custExt.[No_] ");
                }
                else
                {
                    query.Append("cust.[ID Doc_ Type Code ES]," +
                                    "\r\n                                        cust.[ID Doc_ No_ ES]," +
                                    "\r\n                                        cust.[Customer Type ES]," +
                                    "\r\n                                        cust.[Cell Phone No_]," +
                                    "\r\n                                        cust.[Agent No_]" +
                                    "\r\n                                    from  " +
                                        "\r\n                                        [" + QH.Item2 + "$Customer] cust ");
                }
                query.Append("where cust.[No_] = '" + EscapeSqlValue(clientID) + "'");

                SqlDataSource dataSource = new SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = query.ToString()
                };

                DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                foreach (DataRowView obj in view)
                {
                    string PhoneNumber = obj["Phone No_"].ToString();
                    string Email = obj["E-Mail"].ToString();
                    string Address = obj["Address"].ToString();
                    string Address2 = obj["Address 2"].ToString();
                    string PostCode = obj["Post Code"].ToString();
                    string City = GetPostcodeInfo.GetCityByPostCode(obj["Post Code"].ToString());
                    string CellPhonenumber = obj["Cell Phone No_"].ToString();
                    bool? AgentMaskOtherCustContacts = HttpContext.Current.Session["AgentMaskOtherCustContacts"] as bool?;
                    string AgentNo = HttpContext.Current.Session["AgentID"] as string;
                    // Masking follows the same rule and lengths as IsExistingClient. Name and VAT
                    // number are never masked, and neither are the identity document fields.
                    if (AgentNo != obj["Agent No_"].ToString() && AgentMaskOtherCustContacts == true)
                    {
                        PhoneNumber = MaskText(PhoneNumber, ' ', 1);
                        Email = MaskEmail(Email, 3);
                        Address = MaskText(Address, ' ', 3);
                        Address2 = MaskText(Address2, ' ', 3);
                        PostCode = MaskText(PostCode, '-', 3);
                        City = MaskText(City, ' ', 3);
                        CellPhonenumber = MaskText(CellPhonenumber, ' ', 1);
                    }
                    // PersonType, IdDocType and IdDocNumber are copied raw, without HTML encoding,
                    // like ClientVAT.
                    cb = new ClientBean
                    {
                        ClientID = obj["No_"].ToString(),
                        ClientName = HttpUtility.HtmlEncode(obj["Name"].ToString()),
                        ClientVAT = obj["VAT Registration No_"].ToString(),
                        ClientPhone = HttpUtility.HtmlEncode(PhoneNumber),
                        ClientEmail = HttpUtility.HtmlEncode(Email),
                        ClientAddress = HttpUtility.HtmlEncode(Address),
                        ClientAddress2 = HttpUtility.HtmlEncode(Address2),
                        ClientPostCode = HttpUtility.HtmlEncode(PostCode) + " " + HttpUtility.HtmlEncode(City),
                        ClientCellPhone = HttpUtility.HtmlEncode(CellPhonenumber),
                        AgentNo = obj["Agent No_"].ToString(),
                        ClientPaymentTermsCode = obj["Payment Terms Code"].ToString(),
                        ClientPaymentMethod = obj["Payment Method Code"].ToString(),
                        PersonType = obj["Customer Type ES"].ToString(),
                        IdDocType = obj["ID Doc_ Type Code ES"].ToString(),
                        IdDocNumber = obj["ID Doc_ No_ ES"].ToString()
                    };
                }
                return cb;
            }
            catch (Exception)
            {
                return new ClientBean();
            }
        }

        //ClientData - ELES
        public static string GetCAEDescriptionByCAECode_ELES(string caeCode)
        {
            try
            {
                // ELES version of GetCAEDescriptionByCAECode, for record type "66". The
                // web-service call sends Inactive true, and the SQL filter has no Inactive clause.
                // Return values match the EL version: the description, an empty string, or null
                // for a failed reply.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return "";

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "66"; string RecordUsedFor = string.Empty; string Code = caeCode; bool Inactive = true;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");

                    string caeDescriptionByCAECode = string.Empty;
                    for (int i = 0; i < descriptionList.Count; i++)
                    {
                        caeDescriptionByCAECode = descriptionList.Item(i).InnerText;
                    }
                    return caeDescriptionByCAECode;
                }
                else
                {
                    // Trace: GetMiscelaneousTableData("66", "", caeCode) gives WHERE [Record Type]
                    // = '66' and [Code] = '...', the used-for clause being skipped because it is
                    // empty.
                    string query = GetMiscelaneousTableData("66", "", caeCode);
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    string caeDescriptionByCAECode = string.Empty;
                    foreach (DataRowView obj in view)
                    {
                        caeDescriptionByCAECode = obj["Description"].ToString();
                    }
                    return caeDescriptionByCAECode;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        //Client Data - GetTariffPricesByTariffCode
        public static List<DropDownListBean> GetTariffPricesByTariffCode(string tariffCode)
        {
            try
            {
                // Returns period and unit price pairs for one tariff, as the Value and Text of
                // each bean. Any failure returns an empty list.
                List<DropDownListBean> newList = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new List<DropDownListBean>();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    // The tariff code is HTML-decoded before sending, matching the encoded codes
                    // returned by GetTariffCodeByTariffTypeCode.
                    var jsonSend = (new { tariffCode = HttpUtility.HtmlDecode(tariffCode) });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(jsonSend, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetTariffPricesByTariffCode")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return new List<DropDownListBean>();
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList periodList = doc.GetElementsByTagName("period");
                    XmlNodeList priceList = doc.GetElementsByTagName("price");
                    newList = new List<DropDownListBean>();
                    for (int i = 0; i < periodList.Count; i++)
                    {
                        newList.Add(new DropDownListBean
                        {
                            Value = periodList.Item(i).InnerText,
                            Text = priceList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    // Only components priced according to output, contract and days at once are
                    // returned. No validity-date filter is applied, unlike
                    // GetConTractedOutputByTariffCode.
                    StringBuilder query = new StringBuilder("SELECT " +
                                                                "\r\n                                    [According Energy Type] as period, " +
                                                                "\r\n                                    [Unit Price] as price     " +
                                                            "\r\n                                FROM " +
                                                                "\r\n                                    [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("TariffComponent")) + QH.Item4 + "]" +
                                                            "\r\n                                where " +
                                                                "\r\n                                    [Tariff No_] = '" + EscapeSqlValue(HttpUtility.HtmlDecode(tariffCode)) + "' " +
                                                                "\r\n                                    and [Price According Output] = 1" +
                                                                "\r\n                                    and [Price According Contract] = 1" +
                                                                "\r\n                                    and [According Days] = 1");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);
                    newList = new List<DropDownListBean>();
                    foreach (DataRowView obj in view)
                    {
                        newList.Add(new DropDownListBean
                        {
                            Value = obj["period"].ToString(),
                            Text = obj["price"].ToString()
                        });
                    }
                }
                return newList;
            }
            catch (Exception)
            {
                return new List<DropDownListBean>();
            }
        }

        //ClientData - GN
        public static DataTable GetSpecialNeedCode_GN()
        {
            try
            {
                // GN special needs from record type Q13400, used-for 2. The web-service call sends
                // Inactive true, and the SQL filter has no Inactive clause. A failed reply returns
                // null; other failures return an empty DataTable.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new DataTable();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "Q13400"; string RecordUsedFor = "2"; string Code = string.Empty; bool Inactive = true;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    // Trace: the filter becomes WHERE [Record Type] = 'Q13400' and [Record Used
                    // For] = CONVERT(int, 2).
                    string query = GetMiscelaneousTableData("Q13400", "2");
                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        newDT.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return newDT;
                }
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        //ClientData - GN
        public static DataTable GetPriorityCustomerCode_GN()
        {
            try
            {
                // GN priority customer codes from record type Q12490, used-for 2, with the same
                // Inactive handling and the same null and empty-table fallbacks as
                // GetSpecialNeedCode_GN.
                Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
                if (QH == null) return new DataTable();

                ClientConfig config = GetDataAux.GetClientConfig();

                if (config.IsSaaS == true)
                {
                    string RecordType = "Q12490"; string RecordUsedFor = "2"; string Code = string.Empty; bool Inactive = true;
                    var send = (new { RecordType, RecordUsedFor, Code, Inactive });
                    var jsonResult = Task.Run(() => GetData.ProcessData.CallBusinessCentralWS(config, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(send, Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.UTF8, "application/json"), config.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(jsonResult) || jsonResult == "ERROR")
                    {
                        return null;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(jsonResult));
                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);
                    XmlNodeList codeList = doc.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = doc.GetElementsByTagName("Description");
                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        newDT.Rows.Add(new object[] { codeList.Item(i).InnerText, descriptionList.Item(i).InnerText });
                    }
                    return newDT;
                }
                else
                {
                    string query = GetMiscelaneousTableData("Q12490", "2");

                    SqlDataSource dataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query.ToString()
                    };

                    DataView view = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

                    DataTable newDT = new DataTable();
                    newDT.Columns.Add("Value");
                    newDT.Columns.Add("Text");
                    foreach (DataRowView obj in view)
                    {
                        newDT.Rows.Add(new object[] { obj["Code"].ToString(), obj["Description"].ToString() });
                    }
                    return newDT;
                }
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        //NewClient.aspx - GN - Condition ConsumptionType
        public static DataTable GetConditionConsumptionType_GN(ResourceManager R, CultureInfo C)
        {
            // Four fixed rows, values "0" to "3", with texts from consumptionType_Option1 to
            // consumptionType_Option4, so value n pairs with option n+1.
            try
            {
                DataTable dsCol = new DataTable();
                dsCol.Columns.Add("Value");
                dsCol.Columns.Add("Text");
                dsCol.Rows.Add(new object[] { "0", R.GetString("consumptionType_Option1", C) });
                dsCol.Rows.Add(new object[] { "1", R.GetString("consumptionType_Option2", C) });
                dsCol.Rows.Add(new object[] { "2", R.GetString("consumptionType_Option3", C) });
                dsCol.Rows.Add(new object[] { "3", R.GetString("consumptionType_Option4", C) });
                return dsCol;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion B2)Page: NewClient.aspx

        #endregion B)Screen's properties




        //Client Data
        protected static string GetMiscelaneousTableData(
            string RecordType,
            string RecordUsedFor,
            string Code = "",
            bool? Inactive = null
        )
        {
            // Builds, without running it, the SELECT of Code and Description from the
            // miscellaneous table named by the MiscelaneousTable resource key. Each argument adds
            // one clause only when set: a non-empty RecordType, RecordUsedFor or Code, or a
            // non-null Inactive. Returns null when QH is null.
            Tuple<string, string, System.Resources.ResourceManager, string, string> QH = GenericMethods.GetQueryHelpers();
            if (QH == null) return null;

            // queryWhere decides whether WHERE is written at all. queryAnd records that a clause
            // already exists, so each later clause is prefixed with " and ".
            bool queryWhere = false;
            bool queryAnd = false;
            // With every argument empty or null, no WHERE is added and the whole table is
            // selected.
            if (RecordType != "" || RecordUsedFor != "" || Code != "" || Inactive != null)
            {
                queryWhere = true;
            }
            StringBuilder query = new StringBuilder("SELECT " +
                                                        "[Code]," +
                                                        "[Description]" +
                                                    "\r\n						    FROM" +
                                                        "\r\n                                [" + QH.Item2 + "$" + GenericMethods.RenameSqlObject(QH.Item3.GetString("MiscelaneousTable")) + QH.Item4 + "] ");
            if (queryWhere)
            {
                query.Append("WHERE ");

                if (RecordType != "")
                {
                    query.Append((queryAnd ? " and " : "") + "[Record Type] = '" + EscapeSqlValue(RecordType) + "'");
                    queryAnd = true;
                }
                if (RecordUsedFor != "")
                {
                    // RecordUsedFor is placed unquoted inside CONVERT(int, ...), so it must be an
                    // integer literal such as "0" or "2". Every caller in this class passes one of
                    // those or an empty string.
                    query.Append((queryAnd ? " and " : "") + "[Record Used For] = CONVERT(int, " + RecordUsedFor + ")");
                    queryAnd = true;
                }
                if (Code != "")
                {
                    query.Append((queryAnd ? " and " : "") + "[Code] = '" + EscapeSqlValue(Code) + "'");
                    queryAnd = true;
                }
                if (Inactive != null)
                {
                    // Convert.ToInt32 on the boxed bool gives 1 for true and 0 for false, so
                    // Inactive false filters on [Inactive] = 0.
                    query.Append((queryAnd ? " and " : "") + "[Inactive] = " + Convert.ToInt32(Inactive).ToString());
                    queryAnd = true;
                }
            }
            return query.ToString();
        }

        /// <summary>
        /// Doubles every single quote so the value can sit between quotes in a SQL literal; AB'C
        /// becomes AB''C. Null is returned as null, which string concatenation then treats as
        /// empty.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated id list into raw parameter values. Each piece is trimmed, and a
        /// piece wrapped in single quotes loses them and has doubled quotes reduced to one. "'A1',
        /// 'B''2', C3" gives A1, B'2 and C3; empty pieces stay as empty strings.
        /// </summary>
        private static List<string> SplitInListValues(string values)
        {
            List<string> result = new List<string>();
            foreach (string part in values.Split(','))
            {
                string item = part.Trim();
                // Requiring at least two characters keeps a lone "'" from counting as both opening
                // and closing quote, so it is kept as it is.
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                result.Add(item);
            }
            return result;
        }

    }
}
