/*
 * Fetches meter readings for one supply point and the contract that links a customer to a supply
 * point. The source is chosen by the client configuration's IsSaaS flag. When it is set, the
 * filters are posted as JSON to a web service on the customer-portal endpoint. The service answers
 * with Base64-encoded XML, which is decoded and read element by element. Otherwise a parameterized
 * SQL query runs against tables whose names are built from GenericMethods' query helpers. Both
 * methods catch every exception and return an empty result, so a caller cannot tell a failure from
 * finding nothing.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Data;
using CalreRio.Portals.WebServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CalreRio.Portals.Data.GetData
{
    public class GetReadingsData
    {
        #region Read Data
        /// <summary>
        /// Returns all Consumption Data
        /// </summary>
        /// <returns>List with all Consumption</returns>
        public static List<ReadingsBean> GetReadings(
            string ClientId,
            string PodId,
            DateTime ReadDate,
            DateTime PreviousReadDate,
            string ReadType,
            string CommercializationTypeCode,
            bool mustBeUsedToInvoice = false
        )
        {
            // Any failure below ends in the catch, which returns an empty list instead of
            // rethrowing. That covers the web call, Base64 decoding, XML parsing, value conversion
            // and the SQL select.
            try
            {
                // Consumption Data variable
                List<ReadingsBean> ConsumptionList = new List<ReadingsBean>();

                // Get Client Config
                ClientConfig _clientConfig = GetDataAux.GetClientConfig();

                // Both branches fill the same ReadingsBean list from the same filters. The SaaS
                // branch sends the commercialization code under the name DataAreaId.
                if (_clientConfig.IsSaaS)
                {
                    // All Parameters to Data Base Method
                    var getReadingsParams = new 
                    { 
                        DataAreaId = CommercializationTypeCode,
                        ClientId = ClientId,
                        CpeNr = PodId,
                        ReadDate = ReadDate,
                        PreviousReadDate = PreviousReadDate,
                        ReadType = ReadType,
                        MustBeUsedToInvoice = mustBeUsedToInvoice
                    };

                    // Create JSon from Parameters
                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(getReadingsParams, Newtonsoft.Json.Formatting.Indented),
                        Encoding.UTF8,
                        "application/json")
                        ;

                    // Call Business Central WS
                    var task = Task.Run(() =>
                        ProcessData.CallBusinessCentralWS(
                            _clientConfig,
                            stringContent,
                            _clientConfig.WSCustomerPortal,
                            "GetReadings"
                        ));
                    // Result blocks the calling thread until the service answers. A failure inside
                    // the call surfaces here wrapped in an AggregateException and is handled by
                    // the catch below.
                    string response = task.Result;

                    // Check Response
                    if (string.IsNullOrEmpty(response) || response == "ERROR")
                        return new List<ReadingsBean>();

                    // Convert Response to XML
                    var stream = new MemoryStream(Convert.FromBase64String(response));
                    // The reply is Base64 text. It is decoded to bytes and loaded as an XML
                    // document, and invalid Base64 or malformed XML throws into the catch.
                    XmlDocument xmlDocResult = new XmlDocument();
                    xmlDocResult.Load(stream);
                    // Each field is gathered into its own list across the whole document, and item
                    // i of every list is taken to belong to the same reading. This only holds if
                    // each reading carries all six tags in the same order. If a list is shorter,
                    // Item(i) returns null, InnerText throws, and the whole result becomes empty.
                    // Tag names match exactly, so Reading does not also pick up ReadingsNumber.
                    XmlNodeList contractNoList = xmlDocResult.GetElementsByTagName("ContractNo");
                    XmlNodeList readingsNumberList = xmlDocResult.GetElementsByTagName("ReadingsNumber");
                    XmlNodeList readDateList = xmlDocResult.GetElementsByTagName("ReadDate");
                    XmlNodeList readTypeList = xmlDocResult.GetElementsByTagName("ReadType");
                    XmlNodeList readingList = xmlDocResult.GetElementsByTagName("Reading");
                    XmlNodeList toBeInvoicedList = xmlDocResult.GetElementsByTagName("ToBeInvoiced");

                    // For each Item...
                    for (int i = 0; i < contractNoList.Count; i++)
                    {
                        // ReadDate and Reading are parsed with the thread's current culture.
                        // Convert.ToBoolean accepts only the text true or false, in any letter
                        // case; text such as 1 throws and empties the result. Reading is not
                        // rounded on this path.
                        ConsumptionList.Add(
                            new ReadingsBean()
                            {
                                ContractNo = contractNoList.Item(i).InnerText,
                                ReadingsNumber = readingsNumberList.Item(i).InnerText,
                                ReadDate = Convert.ToDateTime(readDateList.Item(i).InnerText),
                                ReadType = readTypeList.Item(i).InnerText,
                                Reading = Convert.ToDecimal(readingList.Item(i).InnerText),
                                ToBeInvoiced = Convert.ToBoolean(toBeInvoicedList.Item(i).InnerText),
                            }
                        );
                    }
                }
                else
                {
                    // Check Query Helpers
                    var queryHelpers = GenericMethods.GetQueryHelpers();
                    // Without the query helpers no table names can be built, so nothing is
                    // queried.
                    if (queryHelpers == null) return new List<ReadingsBean>();

                    // Build SQL Query
                    string toBeUsedInvoiceFilter = $"AND a.[ToBeInvoiced] = {(mustBeUsedToInvoice ? '1' : '0')}";

                    // The invoice filter is always appended. With mustBeUsedToInvoice false it
                    // reads AND a.[ToBeInvoiced] = 0, so rows marked to be invoiced are excluded
                    // rather than returned alongside the others.
                    StringBuilder sbSQLQuery = new StringBuilder();
                    // Reading lines join to their contract and the contract to its supply. Because
                    // the CPE match sits in the supply join, only readings whose supply has the
                    // given PodId survive. Each table name is the helper tuple's second item, a
                    // dollar sign, the renamed object name and the fourth item, inside brackets.
                    sbSQLQuery.Append($@"
                        SELECT
                            a.[Contract No_]         as ContractNo,
                            a.[Readings Number]      as ReadingsNumber,
                            a.[Read Date]            as ReadDate,
                            a.[Read Type]            as ReadType,
                            a.[Reading]              as Reading,
                            a.[ToBeInvoiced]         as ToBeInvoiced
                        FROM   
                            [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContractReadingLines")) + queryHelpers.Item4}] as a
                            INNER JOIN [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContract")) + queryHelpers.Item4}] as b
                                ON b.[No_] = a.[Contract No_]                             
                            INNER JOIN [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesSupply")) + queryHelpers.Item4}] as c
                                ON c.[No_] = b.[Utilities Supply No_] AND c.[CPE] = @Parameter1
                        WHERE  b.[Customer No_] = @Parameter2 
                            AND a.[Read Date] = @Parameter3
                            AND a.[Previous Reading Date] = @Parameter4
                            AND	a.[Read Type] = @Parameter5                         
                            AND a.[Commercialization Type Code] = @Parameter6
                            {toBeUsedInvoiceFilter}
                        ORDER BY c.[CPE] asc");

                    // Create data source for the SQL server.
                    SqlDataSource dataSrc = new SqlDataSource
                    {
                        // Set Connection String
                        ConnectionString = GenericMethods.GetConnectionString(),

                        // Set Query
                        SelectCommand = sbSQLQuery.ToString()
                    };

                    // Set Values
                    dataSrc.SelectParameters.Clear();
                    // These names must match the @ParameterN placeholders in the query text, with
                    // the @ left off. PodId binds to the CPE condition and ClientId to the
                    // customer number.
                    dataSrc.SelectParameters.Add("Parameter1", PodId);
                    dataSrc.SelectParameters.Add("Parameter2", ClientId);
                    // The dates go as typed date parameters, so SQL Server's date format plays no
                    // part. Only the date part is sent, without the time.
                    dataSrc.SelectParameters.Add("Parameter3", TypeCode.DateTime, ReadDate.ToShortDateString());
                    dataSrc.SelectParameters.Add("Parameter4", TypeCode.DateTime, PreviousReadDate.ToShortDateString());
                    dataSrc.SelectParameters.Add("Parameter5", ReadType);
                    dataSrc.SelectParameters.Add("Parameter6", CommercializationTypeCode);

                    // Execute Query
                    DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);

                    // For each Row....
                    foreach (DataRowView drv in data)
                    {
                        // ReadDate and Reading are cast directly, so a NULL in either column
                        // throws and the method returns an empty list. Reading is rounded to two
                        // places with the default midpoint-to-even rule: 12.345 becomes 12.34 and
                        // 12.355 becomes 12.36.
                        ConsumptionList.Add(
                            new ReadingsBean
                            {
                                ContractNo = drv["ContractNo"].ToString(),
                                ReadingsNumber = drv["ReadingsNumber"].ToString(),
                                ReadDate = (DateTime)drv["ReadDate"],
                                ReadType = drv["ReadType"].ToString(),
                                Reading = Math.Round((decimal)drv["Reading"], 2),
                                ToBeInvoiced = Convert.ToBoolean(drv["ToBeInvoiced"])
                            }
                        );
                    }
                } // End If

                // SQL rows come in ORDER BY c.[CPE] order, but CPE is fixed by the filter, so rows
                // have no further defined order.
                return ConsumptionList;
            }
            catch (Exception)
            {
                // Error Message
                return new List<ReadingsBean>();
            }
        } // End Method


        /// <summary>
        /// Returns all Consumption Data
        /// </summary>
        /// <returns>List with all Consumption</returns>
        public static ContractsBean GetContracts(string ClientId, string PodId, string commercializationTypeCode)
        {
            // Any exception yields a new ContractsBean with default field values, which looks the
            // same as finding no contract.
            try
            {
                // Contract Beans
                ContractsBean contractBean = new ContractsBean();

                // Get Client Config
                ClientConfig _clientConfig = GetDataAux.GetClientConfig();

                if (_clientConfig.IsSaaS)
                {
                    // All Parameters to Data Base Method
                    var getContractsParams = new { DataAreaId = commercializationTypeCode, ClientId = ClientId, CpeNr = PodId };

                    // Create JSon from Parameters
                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(getContractsParams, Newtonsoft.Json.Formatting.Indented),
                        Encoding.UTF8,
                        "application/json")
                        ;

                    // Call Business Central WS
                    var task = Task.Run(() =>
                        ProcessData.CallBusinessCentralWS(
                            _clientConfig,
                            stringContent,
                            _clientConfig.WSCustomerPortal,
                            "GetReadingsContract")
                        );
                    string response = task.Result;

                    // Check Response
                    if (string.IsNullOrEmpty(response) || response == "ERROR")
                        return new ContractsBean();

                    // Convert Response to XML
                    var stream = new MemoryStream(Convert.FromBase64String(response));
                    XmlDocument xmlDocResult = new XmlDocument();
                    xmlDocResult.Load(stream);
                    XmlElement xmlElementProp;
                    // The decoded XML must have a root element named ContractsBean with
                    // ContractNo, CPE and CustomerNo children. If any is absent, the indexer
                    // returns null, the InnerText read throws, and an empty bean is returned.
                    xmlElementProp = xmlDocResult["ContractsBean"];

                    contractBean.ContractNo = xmlElementProp["ContractNo"].InnerText;
                    contractBean.CPE = xmlElementProp["CPE"].InnerText;
                    contractBean.CustomerNo = xmlElementProp["CustomerNo"].InnerText;

                }
                else
                {
                    // Check Query Helpers
                    var queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null) return new ContractsBean();

                    // Build SQL Query
                    StringBuilder sbSQLQuery = new StringBuilder();
                    // One contract table is filtered by customer, CPE and commercialization code.
                    // Sorting by the CPE the filter already fixes leaves several matching
                    // contracts in no defined order.
                    sbSQLQuery.Append($@"
                        SELECT
                              a.[No_]           as ContractNo
                            , a.[Supply CPE]    as CPE
                            , a.[Customer No_]  as CustomerNo
                        FROM   
                            [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContract")) + queryHelpers.Item4}] as a 
                        WHERE  
                                  a.[Customer No_] = @Parameter1 
                              AND a.[Supply CPE] = @Parameter2
                              AND a.[Commercialization Type Code] = @Parameter3
                        ORDER BY a.[Supply CPE] asc");

                    // Create data source for the SQL server.
                    SqlDataSource dataSrc = new SqlDataSource
                    {
                        // Set Connection String
                        ConnectionString = GenericMethods.GetConnectionString(),

                        // Set Query
                        SelectCommand = sbSQLQuery.ToString()
                    };

                    // Set Values
                    dataSrc.SelectParameters.Clear();
                    // ClientId is Parameter1 and PodId is Parameter2 here, the reverse of the
                    // order GetReadings uses.
                    dataSrc.SelectParameters.Add("Parameter1", ClientId);
                    dataSrc.SelectParameters.Add("Parameter2", PodId);
                    dataSrc.SelectParameters.Add("Parameter3", commercializationTypeCode);

                    // Execute Query
                    DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);

                    // For each Row....
                    foreach (DataRowView drv in data)
                    {
                        // Each row overwrites the same bean, so with several matching contracts
                        // the last row read is returned. With none, the bean keeps its default
                        // values.
                        contractBean.ContractNo = drv["ContractNo"].ToString();
                        contractBean.CPE = drv["CPE"].ToString();
                        contractBean.CustomerNo = drv["CustomerNo"].ToString();
                    }
                } // End If

                return contractBean;
            }
            catch (Exception)
            {
                // Error Message
                return new ContractsBean();
            }
        } // End Method
        #endregion
    }
}
