/*
 * Reads proposals, proposal lines, the contracts linked to agents' proposals, and code/description
 * lookups, taking them either from a web service or straight from SQL. Each public method first
 * gets the query-helper tuple and the client configuration, then branches on IsSaaS. The service
 * branch posts a JSON body to ProcessData.CallBusinessCentralWS and decodes a Base64 XML reply,
 * building row i from the i-th element of each per-tag node list. The SQL branch builds a T-SQL
 * query over table names made from the helper tuple and runs it through a SqlDataSource with named
 * parameters. Rows become bean objects or a two-column DataTable, and status codes become
 * resource-key strings by adding a constant prefix.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace CalreRio.Portals.Data.GetData
{

    /// <summary>
    /// All members are static, and every public method reads the query helpers and client
    /// configuration again on each call.
    /// </summary>
    public class GetProposalsData
    {
        /// <summary>
        /// Public and static, so one value is shared by every caller in the process, and a write by
        /// any caller changes it for all of them.
        /// </summary>
        public static string countryCode = "";

        /// <summary>
        /// Turns a comma-separated agent list into separate values for one SQL parameter each.
        /// Example: "'A01', 'B''2', C3" yields A01, B'2 and C3. Empty segments are kept, so "A,,B"
        /// yields three values with an empty middle one. The caller must not pass null, because
        /// Split would then throw.
        /// </summary>
        private static List<string> SplitAgentList(string list)
        {
            var values = new List<string>();
            // The split happens at every comma, including commas inside quotes, so "'A,B'" becomes
            // "'A" and "B'" and neither part loses its quote.
            foreach (var item in list.Split(','))
            {
                var value = item.Trim();
                // Requiring at least two characters stops a lone "'" from being read as both the
                // opening and the closing quote.
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                {
                    // Removes the outer pair of quotes and turns each doubled quote back into a
                    // single one.
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Carrega os contratos que o agente gestor de clientes enviou proposta.
        /// </summary>
        /// <param name="AgentID">Agente do utilizador</param>
        /// <returns>Lista com os dados pedidos</returns>
        public static List<ProposalsContractBean> GetProposalClientsContracts(string AgentID)
        {
            try
            {
                // Stays null when the query helpers are missing or the service reply is empty or
                // "ERROR", so callers get null in those cases but an empty list when an exception
                // is caught.
                List<ProposalsContractBean> retData = null;
                var queryHelper = GenericMethods.GetQueryHelpers();

                if (queryHelper == null) return retData;

                // The tuple's Item2 goes before the $ in each table name, Item3 supplies table
                // names from resources, and Item4 is appended after them.
                var companyName = queryHelper.Item2;
                var resxData = queryHelper.Item3;
                var schemaName = queryHelper.Item4;

                var clientConfigData = GetDataAux.GetClientConfig();

                // True sends the request to the web service and false queries SQL directly; both
                // branches must fill the same bean fields.
                if (clientConfigData.IsSaaS)
                {
                    // The body is a JSON object with one agentNo property that holds the raw
                    // AgentID string, comma list included; only the SQL branch splits it.
                    var WSContent = new StringContent(JsonConvert.SerializeObject(
           new
           {
               agentNo = AgentID
           },
        Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // Task.Run runs the asynchronous call on the thread pool, and .Result blocks
                    // this thread until it finishes. A failure in the call comes out as an
                    // AggregateException and ends in the catch's empty list.
                    var WSData = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfigData, WSContent, clientConfigData.WSAgentPortal, "GetProposalClientsContracts")).Result;

                    // The literal "ERROR" is handled like an empty reply: the method returns null
                    // without parsing anything.
                    if (string.IsNullOrEmpty(WSData) || WSData == "ERROR") return retData;

                    // The reply is Base64 text that wraps an XML document. Invalid Base64 or
                    // malformed XML throws, and the method then returns an empty list.
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(WSData));
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(stream);

                    // Each list holds every element with that tag anywhere in the document, in
                    // document order, so the lists line up only when each row carries every tag
                    // once.
                    XmlNodeList AgentNo, CustomerNo, CPE, Scoring, AnnualConsumption, State, StartDate, EndDate,
                        ClientFiscalId, ClientName, CommissionValue, TariffCode;

                    AgentNo = xDoc.GetElementsByTagName("AgentNo");
                    CustomerNo = xDoc.GetElementsByTagName("CustomerNo");
                    CPE = xDoc.GetElementsByTagName("ConsumptionLocalNo");
                    Scoring = xDoc.GetElementsByTagName("Scoring");
                    AnnualConsumption = xDoc.GetElementsByTagName("AnnualConsumption");
                    State = xDoc.GetElementsByTagName("State");
                    StartDate = xDoc.GetElementsByTagName("StartDate");
                    EndDate = xDoc.GetElementsByTagName("EndDate");
                    ClientFiscalId = xDoc.GetElementsByTagName("ClientFiscalId");
                    ClientName = xDoc.GetElementsByTagName("ClientName");
                    // The tag is matched exactly as spelled here; if the reply spells it
                    // differently, this list is shorter and Item(i) returns null.
                    CommissionValue = xDoc.GetElementsByTagName("CommisionValue");
                    TariffCode = xDoc.GetElementsByTagName("TariffCode");

                    retData = new List<ProposalsContractBean>();

                    /* for every row in the XML data*/
                    for (int i = 0; i < AgentNo.Count; i++)
                    {
                        // If any list is shorter than AgentNo, Item(i) returns null and InnerText
                        // throws, so the whole call returns an empty list instead of partial rows.
                        // State is the contract-state key prefix plus the code, with empty text
                        // mapped to "0", e.g. code 2 gives prefix + "2". Dates are parsed with
                        // pt-PT rules (day before month), and empty text gives null.
                        retData.Add(new ProposalsContractBean
                        {
                            AgentNo = AgentNo.Item(i).InnerText,
                            ClientFiscalId = ClientFiscalId.Item(i).InnerText,
                            ClientName = ClientName.Item(i).InnerText,
                            CPE = CPE.Item(i).InnerText,
                            Scoring = Scoring.Item(i).InnerText,
                            AnnualConsumption = AnnualConsumption.Item(i).InnerText,
                            State = Constants.ContractState.ContractStateResxKey + (State.Item(i).InnerText == "" ? "0" : State.Item(i).InnerText),
                            StartDate = StartDate.Item(i).InnerText == "" ? (DateTime?)null : DateTime.Parse(StartDate.Item(i).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            EndDate = EndDate.Item(i).InnerText == "" ? (DateTime?)null : DateTime.Parse(EndDate.Item(i).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            CommissionValue = CommissionValue.Item(i).InnerText,
                            TariffCode = TariffCode.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    var sqlQuery = new StringBuilder();
                    // Example: "A1,'A2'" gives the two ids A1 and A2. Null or empty gives no ids,
                    // and then no agent filter is added, so contracts of all agents are returned.
                    var agentIds = string.IsNullOrEmpty(AgentID) ? new List<string>() : SplitAgentList(AgentID);
                    // One placeholder per agent keeps every value a bound parameter; two ids give
                    // "AND uc.[Agent No_] IN (@AgentID0, @AgentID1)". The text starts with AND
                    // because it extends the existing commercialization-type condition.
                    var agentsCondition = agentIds.Count == 0 ? "" : "AND uc.[Agent No_] IN (" + string.Join(", ", agentIds.Select((a, idx) => "@AgentID" + idx)) + ")";

                    // Table names follow [company$table schema], with the table part read from
                    // resources and passed through RenameSqlObject. Dates in year 1900 or earlier
                    // are returned as NULL. Only EL and GN contracts are kept. Customers are
                    // left-joined, so a contract with no matching customer still appears with an
                    // empty name and fiscal id.
                    sqlQuery.Append($@"
                    SELECT
                        uc.[Agent No_],
                        uc.[Customer No_],
                        uc.[Consumption Local No_],
                        cast(uc.[Scoring] as decimal(18,2)) as Scoring,
                        cast(uc.[Annual Consumption Proposal] as varchar(max)) as AnnualConsumption,
                        uc.[State],
                        IIF(year(uc.[Proposal Start Date]) <= 1900, null, uc.[Proposal Start Date]) as StartDate,
                        IIF(year(uc.[Proposal End Date]) <= 1900, null, uc.[Proposal End Date]) as EndDate,
                        cus.[VAT Registration No_] as ClientFiscalId,
                        cus.[Name] as ClientName,
						cast(uc.[Commission Value] as decimal(18,2)) as [Commission Value],
                        uc.[Tariff Code]
                    FROM
                        [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("UtilitiesContract"))}{schemaName}] uc
                        LEFT OUTER JOIN [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("Customer"))}{schemaName}] as cus on uc.[Customer No_] = cus.[No_]
                    WHERE 
                        uc.[Commercialization Type Code] in ('EL','GN') {agentsCondition}
                    ORDER BY uc.[No_]");

                    // CancelSelectOnNullParameter set to false lets the select run even when a
                    // parameter value is null; otherwise the select would be cancelled.
                    SqlDataSource dsReport = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sqlQuery.ToString(),
                        CancelSelectOnNullParameter = false
                    };

                    for (int idx = 0; idx < agentIds.Count; idx++)
                    {
                        // Each name must match its placeholder above by index.
                        // ConvertEmptyStringToNull set to false sends an empty agent value as ''
                        // rather than NULL.
                        dsReport.SelectParameters.Add(new Parameter("AgentID" + idx, TypeCode.String, agentIds[idx]) { ConvertEmptyStringToNull = false });
                    }

                    // In the default DataSet mode, Select returns a DataView, which is why this
                    // cast holds.
                    DataView dv = (DataView)dsReport.Select(DataSourceSelectArguments.Empty);

                    retData = new List<ProposalsContractBean>();

                    foreach (DataRowView dr in dv)
                    {
                        // Unlike the service branch, an empty or NULL State is not replaced by "0"
                        // here, so it yields the key prefix alone. The tariff code is HTML-encoded
                        // only in this branch.
                        retData.Add(new ProposalsContractBean
                        {
                            AgentNo = dr["Agent No_"].ToString(),
                            ClientFiscalId = dr["ClientFiscalId"].ToString(),
                            ClientName = dr["ClientName"].ToString(),
                            CPE = dr["Consumption Local No_"].ToString(),
                            Scoring = dr["Scoring"].ToString(),
                            AnnualConsumption = dr["AnnualConsumption"].ToString(),
                            State = Constants.ContractState.ContractStateResxKey + dr["State"].ToString(),
                            StartDate = dr["StartDate"] != DBNull.Value ? (DateTime?)dr["StartDate"] : null,
                            EndDate = dr["EndDate"] != DBNull.Value ? (DateTime?)dr["EndDate"] : null,
                            CommissionValue = dr["Commission Value"].ToString(),
                            TariffCode = HttpUtility.HtmlEncode(dr["Tariff Code"].ToString())
                        });
                    }
                }

                return retData;
            }
            catch (Exception)
            {
                // Every exception, including service and parsing failures, becomes an empty list,
                // so a failure looks the same as an empty result.
                return new List<ProposalsContractBean>();
            }
        }

        /// <summary>
        /// Carrega as propostas pelo número do agente.
        /// </summary>
        /// <param name="AgentID">Agente do utilizador</param>
        /// <returns>Lista com os dados pedidos</returns>
        public static List<ProposalsBean> GetProposals(string AgentID)
        {
            try
            {
                // Same return rules as the contracts method: null for missing helpers or an empty
                // or "ERROR" reply, and an empty list for any exception.
                List<ProposalsBean> retData = null;
                var queryHelper = GenericMethods.GetQueryHelpers();

                if (queryHelper == null) return retData;

                var companyName = queryHelper.Item2;
                var resxData = queryHelper.Item3;
                var schemaName = queryHelper.Item4;

                var clientConfigData = GetDataAux.GetClientConfig();

                if (clientConfigData.IsSaaS)
                {
                    var WSContent = new StringContent(JsonConvert.SerializeObject(
           new
           {
               agentNo = AgentID
           },
        Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // Calls the "GetProposals" operation with the same single agentNo body.
                    var WSData = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfigData, WSContent, clientConfigData.WSAgentPortal, "GetProposals")).Result;

                    if (string.IsNullOrEmpty(WSData) || WSData == "ERROR") return retData;

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(WSData));
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(stream);

                    XmlNodeList No, AgentNo, CPE, ClientName, ClientFiscalId, AnnualConsumption, State, Scoring, Comment, AdhesionNo, ContractNo, ContractState, CommercializationTypeCode;

                    // GetElementsByTagName matches whole names, so "No" does not also pick up
                    // AgentNo, AdhesionNo or ContractNo elements.
                    No = xDoc.GetElementsByTagName("No");
                    AgentNo = xDoc.GetElementsByTagName("AgentNo");
                    CPE = xDoc.GetElementsByTagName("ConsumptionLocal");
                    ClientName = xDoc.GetElementsByTagName("CustomerName");
                    ClientFiscalId = xDoc.GetElementsByTagName("CustomerFiscalId");
                    AnnualConsumption = xDoc.GetElementsByTagName("AnnualConsumption");
                    // The Status tag feeds the proposal status, while the State tag below feeds
                    // the linked contract's state; swapping them would mix the two resource-key
                    // families.
                    State = xDoc.GetElementsByTagName("Status");
                    Scoring = xDoc.GetElementsByTagName("Scoring");
                    Comment = xDoc.GetElementsByTagName("Comment");
                    AdhesionNo = xDoc.GetElementsByTagName("AdhesionNo");
                    ContractNo = xDoc.GetElementsByTagName("ContractNo");
                    ContractState = xDoc.GetElementsByTagName("State");
                    CommercializationTypeCode = xDoc.GetElementsByTagName("CommercializationTypeCode");

                    retData = new List<ProposalsBean>();

                    /* for every row in the XML data*/
                    for (int i = 0; i < No.Count; i++)
                    {
                        // The number of No elements sets the row count, and each other tag must
                        // appear at least that often or the call ends in the catch. Both status
                        // fields map empty text to "0" before adding their own prefix.
                        retData.Add(new ProposalsBean
                        {
                            No = No.Item(i).InnerText,
                            AgentNo = AgentNo.Item(i).InnerText,
                            CPE = CPE.Item(i).InnerText,
                            ClientName = ClientName.Item(i).InnerText,
                            ClientFiscalId = ClientFiscalId.Item(i).InnerText,
                            AnnualConsumption = AnnualConsumption.Item(i).InnerText,
                            State = Constants.ProposalStatus.ProposalStatusResxKey + (State.Item(i).InnerText == "" ? "0" : State.Item(i).InnerText),
                            Scoring = Scoring.Item(i).InnerText,
                            Comment = Comment.Item(i).InnerText,
                            AdhesionNo = AdhesionNo.Item(i).InnerText,
                            ContractNo = ContractNo.Item(i).InnerText,
                            ContractState = Constants.ContractState.ContractStateResxKey + (ContractState.Item(i).InnerText == "" ? "0" : ContractState.Item(i).InnerText),
                            CommercializationTypeCode = CommercializationTypeCode.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    var sqlQuery = new StringBuilder();
                    var agentIds = string.IsNullOrEmpty(AgentID) ? new List<string>() : SplitAgentList(AgentID);
                    // Starts with WHERE because this query has no other filter. An empty AgentID
                    // leaves the filter out, and every proposal is returned.
                    var agentsCondition = agentIds.Count == 0 ? "" : "WHERE up.[Agent No_] IN (" + string.Join(", ", agentIds.Select((a, idx) => "@AgentID" + idx)) + ")";

                    // Contracts are left-joined on the contract number, so a proposal without a
                    // contract still appears, with a NULL contract state. Sorting by descending
                    // No_ puts the highest numbers first.
                    sqlQuery.Append($@"
                    SELECT
                        up.[No_],
                        up.[Agent No_],
                        up.[Consumption Local],
                        up.[Customer Name],
                        up.[Customer VAT Registration No_] as CustomerFiscalId,
                        cast(up.[Annual Consumption] as varchar(max)) as AnnualConsumption,
                        up.[Status],
                        cast(up.[Scoring] as decimal(18,2)) as Scoring,
                        up.[Comment],
                        up.[Adhesion No_] as AdhesionNo,
                        up.[Utilities Contract No_] as ContractNo,
                        uc.[State],
                        up.[Commercialization Type Code] as CommercializationTypeCode
                    FROM
                        [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("UtilitiesProposals"))}{schemaName}] up
                    LEFT OUTER JOIN [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("UtilitiesContract"))}{schemaName}] as uc on up.[Utilities Contract No_] = uc.[No_]
                    {agentsCondition}
                    ORDER BY up.[No_] DESC");

                    SqlDataSource dsReport = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sqlQuery.ToString(),
                        CancelSelectOnNullParameter = false
                    };

                    for (int idx = 0; idx < agentIds.Count; idx++)
                    {
                        // Placeholders @AgentID0 onward line up with agentIds by index, the same
                        // as in the contracts query.
                        dsReport.SelectParameters.Add(new Parameter("AgentID" + idx, TypeCode.String, agentIds[idx]) { ConvertEmptyStringToNull = false });
                    }

                    DataView dv = (DataView)dsReport.Select(DataSourceSelectArguments.Empty);

                    retData = new List<ProposalsBean>();

                    foreach (DataRowView dr in dv)
                    {
                        // Both state strings are built without the "0" fallback, so a proposal
                        // with no linked contract gets the contract-state prefix alone.
                        retData.Add(new ProposalsBean
                        {
                            No = dr["No_"].ToString(),
                            AgentNo = dr["Agent No_"].ToString(),
                            CPE = dr["Consumption Local"].ToString(),
                            ClientName = dr["Customer Name"].ToString(),
                            ClientFiscalId = dr["CustomerFiscalId"].ToString(),
                            AnnualConsumption = dr["AnnualConsumption"].ToString(),
                            State = Constants.ProposalStatus.ProposalStatusResxKey + dr["Status"].ToString(),
                            Scoring = dr["Scoring"].ToString(),
                            Comment = dr["Comment"].ToString(),
                            AdhesionNo = dr["AdhesionNo"].ToString(),
                            ContractNo = dr["ContractNo"].ToString(),
                            ContractState = Constants.ContractState.ContractStateResxKey + dr["State"].ToString(),
                            //Commercialization
                            CommercializationTypeCode = dr["CommercializationTypeCode"].ToString()
                        });
                    }
                }

                return retData;
            }
            catch (Exception)
            {
                // Any exception yields an empty list rather than null.
                return new List<ProposalsBean>();
            }
        }


        /// <summary>
        /// Carrega a proposta pelo número.
        /// </summary>
        /// <param name="ProposalNo">número da proposta</param>
        /// <returns>Proposta com os dados pedidos</returns>
        public static ProposalsBean GetProposalByNo(string ProposalNo)
        {
            try
            {
                // Stays null when helpers are missing, when the reply is empty or "ERROR", or when
                // the reply has no No element. The SQL branch instead always returns a bean,
                // possibly with no fields set.
                ProposalsBean retData = null;
                var queryHelper = GenericMethods.GetQueryHelpers();

                if (queryHelper == null) return retData;

                var companyName = queryHelper.Item2;
                var resxData = queryHelper.Item3;
                var schemaName = queryHelper.Item4;

                var clientConfigData = GetDataAux.GetClientConfig();

                if (clientConfigData.IsSaaS)
                {
                    var WSContent = new StringContent(JsonConvert.SerializeObject(
           new
           {
               proposalNo = ProposalNo
           },
        Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // The body carries proposalNo instead of agentNo.
                    var WSData = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfigData, WSContent, clientConfigData.WSAgentPortal, "GetProposalByNo")).Result;

                    if (string.IsNullOrEmpty(WSData) || WSData == "ERROR") return retData;

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(WSData));
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(stream);

                    XmlNodeList No, AgentNo, CPE, CPENo, ClientName, ClientFiscalId, ClientNo, AnnualConsumption, State, Scoring, Comment, AdhesionNo, ContractNo;
                    No = xDoc.GetElementsByTagName("No");
                    AgentNo = xDoc.GetElementsByTagName("AgentNo");
                    CPE = xDoc.GetElementsByTagName("ConsumptionLocal");
                    CPENo = xDoc.GetElementsByTagName("CPENo");
                    ClientName = xDoc.GetElementsByTagName("CustomerName");
                    ClientFiscalId = xDoc.GetElementsByTagName("CustomerFiscalId");
                    ClientNo = xDoc.GetElementsByTagName("CustomerNo");
                    AnnualConsumption = xDoc.GetElementsByTagName("AnnualConsumption");
                    State = xDoc.GetElementsByTagName("Status");
                    Scoring = xDoc.GetElementsByTagName("Scoring");
                    Comment = xDoc.GetElementsByTagName("Comment");
                    AdhesionNo = xDoc.GetElementsByTagName("AdhesionNo");
                    ContractNo = xDoc.GetElementsByTagName("ContractNo");

                    /* for every row in the XML data*/
                    for (int i = 0; i < No.Count; i++)
                    {
                        // Each pass replaces retData, so if the reply holds several rows only the
                        // last one is returned.
                        retData = new ProposalsBean
                        {
                            No = No.Item(i).InnerText,
                            AgentNo = AgentNo.Item(i).InnerText,
                            CPE = CPE.Item(i).InnerText,
                            CPENo = CPENo.Item(i).InnerText,
                            ClientName = ClientName.Item(i).InnerText,
                            ClientFiscalId = ClientFiscalId.Item(i).InnerText,
                            ClientNo = ClientNo.Item(i).InnerText,
                            AnnualConsumption = AnnualConsumption.Item(i).InnerText,
                            State = Constants.ProposalStatus.ProposalStatusResxKey + (State.Item(i).InnerText == "" ? "0" : State.Item(i).InnerText),
                            Scoring = Scoring.Item(i).InnerText,
                            Comment = Comment.Item(i).InnerText,
                            AdhesionNo = AdhesionNo.Item(i).InnerText,
                            ContractNo = ContractNo.Item(i).InnerText,
                        };
                    }
                }
                else
                {
                    var sqlQuery = new StringBuilder();
                    // With an empty number no WHERE is added and every proposal is read. Because
                    // rows are ordered by ascending No_, the bean ends up holding the last one.
                    var proposalFilter = string.IsNullOrEmpty(ProposalNo) ? "" : "WHERE up.[No_] = @ProposalNo";

                    // Only the proposals table is read, with no contract join. " kWh" is appended
                    // to the annual consumption, so 3500 becomes "3500 kWh"; the service branch
                    // returns the value as sent.
                    sqlQuery.Append($@"
                    SELECT
                        up.[No_],
                        up.[Agent No_],
                        up.[Consumption Local],
                        up.[Consumption Local No_] as CPENo,
                        up.[Customer Name],
                        up.[Customer VAT Registration No_] as CustomerFiscalId,
                        up.[Customer No_] as CustomerNo,
                        cast(up.[Annual Consumption] as varchar(max)) + ' kWh' as AnnualConsumption,
                        up.[Status],
                        cast(up.[Scoring] as decimal(18,2)) as Scoring,
                        up.[Comment],
                        up.[Adhesion No_] as AdhesionNo,
                        up.[Utilities Contract No_] as ContractNo
                    FROM
                        [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("UtilitiesProposals"))}{schemaName}] up
                    {proposalFilter}
                    ORDER BY up.[No_]");

                    SqlDataSource dsReport = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sqlQuery.ToString(),
                        CancelSelectOnNullParameter = false
                    };

                    if (!string.IsNullOrEmpty(ProposalNo))
                    {
                        dsReport.SelectParameters.Add(new Parameter("ProposalNo", TypeCode.String, ProposalNo) { ConvertEmptyStringToNull = false });
                    }

                    DataView dv = (DataView)dsReport.Select(DataSourceSelectArguments.Empty);

                    // Created before the loop, so a number that matches no row still yields a
                    // non-null bean with its fields unset.
                    retData = new ProposalsBean();

                    // Fields are overwritten for each row, so the last row read wins.
                    foreach (DataRowView dr in dv)
                    {
                        retData.No = dr["No_"].ToString();
                        retData.AgentNo = dr["Agent No_"].ToString();
                        retData.CPE = dr["Consumption Local"].ToString();
                        retData.CPENo = (string.IsNullOrEmpty(dr["CPENo"].ToString())) ? "" : dr["CPENo"].ToString();
                        retData.ClientName = dr["Customer Name"].ToString();
                        retData.ClientFiscalId = dr["CustomerFiscalId"].ToString();
                        retData.ClientNo = (string.IsNullOrEmpty(dr["CustomerNo"].ToString())) ? "" : dr["CustomerNo"].ToString();
                        retData.AnnualConsumption = dr["AnnualConsumption"].ToString();
                        // Uses the proposal-status prefix without the "0" fallback of the service
                        // branch.
                        retData.State = Constants.ProposalStatus.ProposalStatusResxKey + dr["Status"].ToString();
                        retData.Scoring = dr["Scoring"].ToString();
                        retData.Comment = dr["Comment"].ToString();
                        retData.AdhesionNo = dr["AdhesionNo"].ToString();
                        retData.ContractNo = dr["ContractNo"].ToString();
                    }
                }

                return retData;
            }
            catch (Exception)
            {
                // Returns an empty bean here but null on the early returns above, so callers must
                // handle both.
                return new ProposalsBean();
            }
        }

        /// <summary>
        /// Carrega as linhas de uma proposta.
        /// </summary>
        /// <param name="ProposalNo">Proposta do utilizador</param>
        /// <returns>Lista com os dados pedidos</returns>
        public static List<ProposalsLinesBean> GetProposalLines(string ProposalNo)
        {
            try
            {
                List<ProposalsLinesBean> retData = null;
                var queryHelper = GenericMethods.GetQueryHelpers();

                if (queryHelper == null) return retData;

                var companyName = queryHelper.Item2;
                var resxData = queryHelper.Item3;
                var schemaName = queryHelper.Item4;

                var clientConfigData = GetDataAux.GetClientConfig();

                if (clientConfigData.IsSaaS)
                {
                    var WSContent = new StringContent(JsonConvert.SerializeObject(
            new
            {
                proposalNo = ProposalNo
            },
         Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // Calls the "GetProposalLines" operation. Of the reply, only the dates, the
                    // product range description and the price type reach the beans.
                    var WSData = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfigData, WSContent, clientConfigData.WSAgentPortal, "GetProposalLines")).Result;

                    if (string.IsNullOrEmpty(WSData) || WSData == "ERROR") return retData;

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(WSData));
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(stream);

                    XmlNodeList StartDate, EndDate, ProductRangeCode, PriceType, ProductRange;

                    StartDate = xDoc.GetElementsByTagName("StartDate");
                    EndDate = xDoc.GetElementsByTagName("EndDate");
                    ProductRangeCode = xDoc.GetElementsByTagName("ProductRangeCode");
                    PriceType = xDoc.GetElementsByTagName("PriceType");
                    ProductRange = xDoc.GetElementsByTagName("ProductRange");

                    retData = new List<ProposalsLinesBean>();

                    /* for every row in the XML data*/
                    for (int i = 0; i < StartDate.Count; i++)
                    {
                        // Empty date text becomes null; other text is parsed day-before-month with
                        // pt-PT rules, and unparseable text throws, so an empty list is returned.
                        retData.Add(new ProposalsLinesBean
                        {
                            StartDate = StartDate.Item(i).InnerText == "" ? (DateTime?)null : DateTime.Parse(StartDate.Item(i).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            EndDate = EndDate.Item(i).InnerText == "" ? (DateTime?)null : DateTime.Parse(EndDate.Item(i).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            ProductRange = ProductRange.Item(i).InnerText,
                            PriceType = PriceType.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    var sqlQuery = new StringBuilder();
                    // These fixed values are written into the join, so only active miscellaneous
                    // records of type PRODRANGE used for 1 supply product range descriptions.
                    var recordType = "PRODRANGE";
                    var recordUsedFor = "1";
                    // Unlike the other queries, this filter is always applied, so only lines of
                    // the given proposal are returned.
                    var proposalFilter = "WHERE upl.[Proposal No_] = @ProposalNo";

                    // The WHERE clause follows the ON conditions of the left join. A line whose
                    // product range has no matching active record still appears with a NULL
                    // description, which becomes an empty string below. Lines are sorted by start
                    // date.
                    sqlQuery.Append($@"
                    SELECT
                        IIF(year(upl.[Start Date]) <= 1900, null, upl.[Start Date]) as StartDate,
                        IIF(year(upl.[End Date]) <= 1900, null, upl.[End Date]) as EndDate,
                        upl.[Product Range] as ProductRangeCode,
                        upl.[Price Type] as PriceType,
                        misc.[Description] as ProductRange
                    FROM
                        [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("UtilitiesProposalsLines"))}{schemaName}] upl LEFT JOIN [{companyName}${GenericMethods.RenameSqlObject(resxData.GetString("MiscelaneousTable"))}{schemaName}] misc
                    ON misc.[Record Type] = '{recordType}' AND misc.[Record Used For] = CONVERT(int, {recordUsedFor}) AND misc.[Inactive] = 0 AND upl.[Product Range] = misc.[Code] {proposalFilter}
                    ORDER BY upl.[Start Date]");

                    SqlDataSource dsReport = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sqlQuery.ToString(),
                        CancelSelectOnNullParameter = false
                    };

                    // A null proposal number is sent as an empty string, so it matches only lines
                    // whose proposal number is empty, not all lines.
                    dsReport.SelectParameters.Add(new Parameter("ProposalNo", TypeCode.String, ProposalNo ?? "") { ConvertEmptyStringToNull = false });

                    DataView dv = (DataView)dsReport.Select(DataSourceSelectArguments.Empty);

                    retData = new List<ProposalsLinesBean>();

                    foreach (DataRowView dr in dv)
                    {
                        retData.Add(new ProposalsLinesBean()
                        {
                            StartDate = dr["StartDate"] != DBNull.Value ? (DateTime?)dr["StartDate"] : null,
                            EndDate = dr["EndDate"] != DBNull.Value ? (DateTime?)dr["EndDate"] : null,
                            ProductRange = dr["ProductRange"].ToString(),
                            PriceType = dr["PriceType"].ToString()
                        });
                    }
                }

                return retData;
            }
            catch (Exception)
            {
                // Any exception yields an empty list rather than null.
                return new List<ProposalsLinesBean>();
            }
        }

        /// <summary>
        /// Carrega os dados de uma tabela miscelanea consoante parametros enviados.
        /// </summary>
        /// <param name="RecordType">RecordType</param>
        /// <param name="RecordUsedFor">RecordUsedFor</param>
        /// <param name="Inactive">Inactive</param>
        /// <returns>Data table com os dados</returns>
        public static DataTable GetMiscelaneousTableData(string RecordType, string RecordUsedFor, bool? Inactive)
        {
            // This method has no try/catch, so exceptions from configuration, the service call,
            // parsing or SQL reach the caller. Null is returned only for missing helpers or an
            // empty or "ERROR" reply.
            var queryHelper = GenericMethods.GetQueryHelpers();

            if (queryHelper == null) return null;
            else
            {

                var clientConfigData = GetDataAux.GetClientConfig();

                if (clientConfigData.IsSaaS)
                {
                    // A null Inactive is sent to the service as true, while the SQL branch treats
                    // null as no filter at all.
                    var loadInactive = Inactive != null ? Convert.ToBoolean(Inactive) : true;
                    var WSContent = new StringContent(JsonConvert.SerializeObject(
           new
           {
               recordType = RecordType,
               recordUsedFor = RecordUsedFor,
               inactive = loadInactive
           },
        Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    var WSData = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfigData, WSContent, clientConfigData.WSAgentPortal, "GetMiscelaneousTableData")).Result;

                    if (string.IsNullOrEmpty(WSData) || WSData == "ERROR") return null;

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(WSData));
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(stream);

                    XmlNodeList Code, Description;

                    Code = xDoc.GetElementsByTagName("Code");
                    Description = xDoc.GetElementsByTagName("Description");

                    // Both branches return the same two string columns: Value filled from Code and
                    // Text filled from Description.
                    DataTable getData = new DataTable();

                    getData.Columns.Add("Value");
                    getData.Columns.Add("Text");

                    /* for every row in the XML data*/
                    for (int i = 0; i < Code.Count; i++)
                    {
                        // Row i pairs the i-th Code with the i-th Description; a missing
                        // Description element makes InnerText throw.
                        getData.Rows.Add(Code.Item(i).InnerText, Description.Item(i).InnerText);
                    }

                    return getData;
                }
                else
                {
                    var sqlQuery = new StringBuilder();

                    // Record type and used-for value are bound parameters. The used-for value is
                    // sent as a string and converted to int on the server, so non-numeric text
                    // makes the query fail, and the exception reaches the caller.
                    sqlQuery.Append($@"select 
                                * 
                            FROM 
                                [{queryHelper.Item2}${GenericMethods.RenameSqlObject(queryHelper.Item3.GetString("MiscelaneousTable"))}{queryHelper.Item4}] 
                            where 
                                [Record Type] = @RecordType 
                                and [Record Used For] = CONVERT(int, @RecordUsedFor)");

                    // Only a non-null Inactive adds a filter: true appends "= 1" and false appends
                    // "= 0". The appended text comes from a converted bool, never from caller
                    // text.
                    if (Inactive != null)
                    {
                        sqlQuery.Append(" and [Inactive] = " + Convert.ToInt32(Inactive).ToString());
                    }

                    SqlDataSource dsQuery = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sqlQuery.ToString(),
                        CancelSelectOnNullParameter = false
                    };

                    // A null RecordType is sent as an empty string, so it matches only records
                    // with an empty type.
                    dsQuery.SelectParameters.Add(new Parameter("RecordType", TypeCode.String, RecordType ?? "") { ConvertEmptyStringToNull = false });
                    dsQuery.SelectParameters.Add(new Parameter("RecordUsedFor", TypeCode.String, RecordUsedFor) { ConvertEmptyStringToNull = false });

                    DataView dv = (DataView)dsQuery.Select(DataSourceSelectArguments.Empty);

                    DataTable retData = new DataTable();
                    retData.Columns.Add("Value");
                    retData.Columns.Add("Text");

                    foreach (DataRowView dr in dv)
                    {
                        // The query selects every column, but only Code and Description are copied
                        // into the result.
                        retData.Rows.Add(dr["Code"].ToString(), dr["Description"].ToString());
                    }

                    return retData;
                }
            }
        }
    }
}
