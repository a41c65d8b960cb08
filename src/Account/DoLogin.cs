/*
 * Authenticates portal agents and customers by ID and password and maps the matching record into
 * an AgentBean or ClientBean, returning null whenever the login does not succeed. Each method
 * reads the client configuration and branches. In SaaS mode it posts the credentials as JSON
 * through ProcessData.CallBusinessCentralWS, decodes the base64 reply into XML and reads named
 * tags. Otherwise it runs parameterized SELECTs through SqlDataSource against tables whose names
 * are composed from GenericMethods.GetQueryHelpers. Each method catches every exception and
 * returns null, so callers cannot tell a wrong password from a service or database error.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using CalreRio.Portals.Data.Helpers;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace CalreRio.Portals.Data.Account
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls, so each call re-reads the
    /// configuration and query helpers.
    /// </summary>
    public class DoLogin
    {
        /// <summary>
        /// This method logs in and returns the AgentBean
        /// </summary>
        public static AgentBean LoginAgent(string AgentID, string Password)
        {
            // The web service or the WHERE clause decides whether AgentID and Password match; this
            // method only maps the returned record. The try covers every step, so a failed call,
            // bad base64, malformed XML, a missing tag or an unparsable access level all give
            // null, the same as wrong credentials.
            try
            {
                // IsSaaS picks the branch, and cfg is also passed to the service call together
                // with its WSAgentPortal endpoint.
                ClientConfig cfg = CalreRio.Portals.Data.GetData.GetDataAux.GetClientConfig();

                if (cfg.IsSaaS)
                {
                    // The request body is a JsonRequest built from the ID and password in that
                    // order, serialized as indented JSON.
                    string jsonString = JsonConvert.SerializeObject(new JsonRequest<string, string>(AgentID, Password), Newtonsoft.Json.Formatting.Indented);
                    // The content is sent as UTF-8 application/json. Task.Run runs the service
                    // call on a thread-pool thread and .Result blocks until it finishes; an
                    // exception inside surfaces as an AggregateException, which the outer catch
                    // turns into null.
                    var httpContent = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");

                    //We make a call to the web service for not to stop the 
                    string base64Result = Task.Run(() => { return ProcessData.CallBusinessCentralWS(cfg, httpContent, cfg.WSAgentPortal, "GetLoginAgent"); }).Result;


                    // The literal reply "ERROR" and an empty or null reply are treated as a
                    // rejected login and are not decoded.
                    if (string.IsNullOrEmpty(base64Result) || base64Result == "ERROR")
                    {
                        return null;
                    }
                    else
                    {
                        // Any other reply must be base64 of an XML document; FromBase64String
                        // throws on malformed text and Load throws on invalid XML, and both end in
                        // the catch.
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64Result));
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(ms);

                        // The No tag is the success check: a reply without it means no matching
                        // agent.
                        XmlNodeList customerNoNodeList = xmlDocument.GetElementsByTagName("No");

                        if (customerNoNodeList.Count == 0)
                        {
                            return null;
                        }

                        // From here every tag except AllowRegElectESContracts is required.
                        // GetElementsByTagName searches the whole document and the first match is
                        // used; if a tag is absent, Item(0) is null, InnerText throws, and the
                        // catch returns null.
                        string No = xmlDocument.GetElementsByTagName("No").Item(0).InnerText;
                        string AgentsPortalPassword = xmlDocument.GetElementsByTagName("AgentsPortalPassword").Item(0).InnerText;
                        string AllowCheckManageContracts = xmlDocument.GetElementsByTagName("AllowCheckManageContracts").Item(0).InnerText;
                        string AllowRegElectContracts = xmlDocument.GetElementsByTagName("AllowRegElectContracts").Item(0).InnerText;
                        string AllowRegGNContracts = xmlDocument.GetElementsByTagName("AllowRegGNContracts").Item(0).InnerText;
                        string AllowRegGPContracts = xmlDocument.GetElementsByTagName("AllowRegGPContracts").Item(0).InnerText;
                        string AllowRegMulticomCont = xmlDocument.GetElementsByTagName("AllowRegMulticomCont").Item(0).InnerText;
                        string AllowRegisterCollections = xmlDocument.GetElementsByTagName("AllowRegisterCollections").Item(0).InnerText;
                        string AllowPrintDocuments = xmlDocument.GetElementsByTagName("AllowPrintDocuments").Item(0).InnerText;
                        string AllowViewClientMovements = xmlDocument.GetElementsByTagName("AllowViewClientMovements").Item(0).InnerText;
                        string AllowCreateConsumptionLocal = xmlDocument.GetElementsByTagName("AllowCreateConsumptionLocal").Item(0).InnerText;
                        string AllowCreateClients = xmlDocument.GetElementsByTagName("AllowCreateClients").Item(0).InnerText;
                        string AllowCreateAltAddress = xmlDocument.GetElementsByTagName("AllowCreateAltAddress").Item(0).InnerText;
                        string BlockAccess = xmlDocument.GetElementsByTagName("BlockAccess").Item(0).InnerText;
                        string AllowChangeCustomerData = xmlDocument.GetElementsByTagName("AllowChangeCustomerData").Item(0).InnerText;
                        string AllowChangeShippPaymData = xmlDocument.GetElementsByTagName("AllowChangeShippPaymData").Item(0).InnerText;
                        string AllowChangeTariff = xmlDocument.GetElementsByTagName("AllowChangeTariff").Item(0).InnerText;
                        string AllowCheckCommissions = xmlDocument.GetElementsByTagName("AllowCheckCommissions").Item(0).InnerText;
                        // This tag is optional and defaults to "no", so a reply without it gives a
                        // false flag instead of a failed login.
                        string AllowRegElectESContracts = string.Empty;
                        if (xmlDocument.GetElementsByTagName("AllowRegElectESContracts").Count == 0)
                            AllowRegElectESContracts = "no";
                        else AllowRegElectESContracts = xmlDocument.GetElementsByTagName("AllowRegElectESContracts").Item(0).InnerText;
                        string MaskOtherCustContacts = xmlDocument.GetElementsByTagName("MaskOtherCustContacts").Item(0).InnerText;
                        string AutomaticA2 = xmlDocument.GetElementsByTagName("AutomaticA2").Item(0).InnerText;
                        string AutomaticA012 = xmlDocument.GetElementsByTagName("AutomaticA012").Item(0).InnerText;
                        string PortalAccessLevel = xmlDocument.GetElementsByTagName("PortalAccessLevel").Item(0).InnerText;
                        string ActivateProposals = xmlDocument.GetElementsByTagName("ActivateProposals").Item(0).InnerText;
                        string MandatoryProposal = xmlDocument.GetElementsByTagName("MandatoryProposal").Item(0).InnerText;
                        string Email = xmlDocument.GetElementsByTagName("Email").Item(0).InnerText;
                        string Name = xmlDocument.GetElementsByTagName("Name").Item(0).InnerText;
                        string PhoneNo = xmlDocument.GetElementsByTagName("PhoneNo").Item(0).InnerText;
                        string VATRegistrationNo = xmlDocument.GetElementsByTagName("VATRegistrationNo").Item(0).InnerText;
                        string TeamAgents = xmlDocument.GetElementsByTagName("TeamAgents").Item(0).InnerText;

                        // Text flags become booleans by a case-insensitive comparison with "yes":
                        // "Yes" gives true, while "no", "true", "1" or empty give false.
                        // PortalAccessLevel is parsed and cast, so "0", "1" and "2" map to
                        // MyWallet, MyTeam and All; non-numeric text throws into the catch, and an
                        // integer outside 0 to 2 is still cast without error. Email and Name are
                        // HTML-encoded (an ampersand becomes &amp;), the other text fields are
                        // kept as read, and AllowCheckPendingOperations is always false.
                        AgentBean agentBean = new AgentBean()
                        {
                            AgentID = No,
                            AgentPassword = AgentsPortalPassword,
                            AllowCheckManageContracts = AllowCheckManageContracts.ToLower() == "yes",
                            AllowRegisterContracts_EL = AllowRegElectContracts.ToLower() == "yes",
                            AllowRegisterContracts_GN = AllowRegGNContracts.ToLower() == "yes",
                            AllowRegisterContracts_GP = AllowRegGPContracts.ToLower() == "yes",
                            AllowCheckPendingOperations = false,
                            AllowPrintDocuments = AllowPrintDocuments.ToLower() == "yes",
                            AllowViewClientMovements = AllowViewClientMovements.ToLower() == "yes",
                            AllowCreateConsumptionLocal = AllowCreateConsumptionLocal.ToLower() == "yes",
                            AllowCreateClients = AllowCreateClients.ToLower() == "yes",
                            AllowCreateAltAddress = AllowCreateAltAddress.ToLower() == "yes",
                            AgentBlocked = BlockAccess.ToLower() == "yes",
                            AllowChangeCustomerData = AllowChangeCustomerData.ToLower() == "yes",
                            AllowChangeShipmentAndPaymentData = AllowChangeShippPaymData.ToLower() == "yes",
                            AllowChangeTariff = AllowChangeTariff.ToLower() == "yes",
                            AllowRegisterCollections = AllowRegisterCollections.ToLower() == "yes",
                            AllowViewCommission = AllowCheckCommissions.ToLower() == "yes",
                            AllowRegisterContracts_ELES = AllowRegElectESContracts.ToLower() == "yes",
                            MaskOtherCustContacts = MaskOtherCustContacts.ToLower() == "yes",
                            AutomaticA2 = AutomaticA2.ToLower() == "yes",
                            AutomaticA012 = AutomaticA012.ToLower() == "yes",
                            AgentAccessLevel = (AgentAccessLevel)Convert.ToInt32(PortalAccessLevel),
                            AllowViewProposals = ActivateProposals.ToLower() == "yes",
                            MandatoryAdhesionViaProposal = MandatoryProposal.ToLower() == "yes",
                            TeamAgents = TeamAgents,
                            AgentEmail = System.Web.HttpUtility.HtmlEncode(Email),
                            AgentName = System.Web.HttpUtility.HtmlEncode(Name),
                            AgentPhone = PhoneNo,
                            AgentVAT = VATRegistrationNo
                        };

                        return agentBean;
                    }
                }
                else
                {
					// A null helper tuple ends the login before any SQL runs. Item2 prefixes both
					// table names, Item3 supplies the setup table name from resources, and Item4
					// and Item5 are appended as suffixes.
					Tuple<string, string, System.Resources.ResourceManager, string, string> helpers = GenericMethods.GetQueryHelpers();
					if (helpers == null) return null;
					System.Text.StringBuilder str = new System.Text.StringBuilder();
					// Returns the setup row only when both No_ and the portal password match. The
					// table name is Item2, "$", the "UtilitiesAgentsSetup" resource string passed
					// through RenameSqlObject, then Item4. Column names must match the indexer
					// strings used below exactly.
					str.Append(@"SELECT 
                                [No_],
                                [Agents Portal Password],
                                [Allow Check Manage Contracts],
                                [Allow Reg_ Elect_ Contracts],
                                [Allow Reg_ GN Contracts],
                                [Allow Reg_ GP Contracts],
                                [Allow Reg_ Multicom Cont_],
                                [Allow Register Collections],
                                [Allow Print Documents],
                                [Allow View Client Movements], 
                                [Allow Create Consumption Local], 
                                [Allow Create Clients], 
                                [Allow Create Alt_ Address],
                                [Block Access],
                                [Allow Change Customer Data],
                                [Allow Change Shipp_ Paym_ Data],
                                [Allow Change Tariff],
                                [Allow Check Commissions], 
                                [Allow Reg_ Elect_ ES Contracts],
                                [Mask Other Cust_ Contacts],
                                [Automatic A2],
                                [Automatic A012],
                                [Portal Access Level],
                                [Activate Proposals],
                                [Mandatory Proposal]
                            FROM 
                                [" + helpers.Item2 + "$" + GenericMethods.RenameSqlObject(helpers.Item3.GetString("UtilitiesAgentsSetup")) + helpers.Item4 + @"]
                            WHERE 
                                [No_] = @User 
                                AND [Agents Portal Password] = @Pass");

					// The command text is only stored here; it runs when Select is called.
					SqlDataSource sqlDataSource = new SqlDataSource
					{
						ConnectionString = GenericMethods.GetConnectionString(),
						SelectCommand = str.ToString()
					};
					// The names must match @User and @Pass in the WHERE clause.
					sqlDataSource.SelectParameters.Add("User", AgentID);
					sqlDataSource.SelectParameters.Add("Pass", Password);

					// Contact details come from the Vendor table keyed by the same number, so the
					// agent must also exist there.
					str = new System.Text.StringBuilder();
					str.Append(@"SELECT 
                                [E-Mail],
                                [Name],
                                [Phone No_],
                                [VAT Registration No_]
                            FROM 
                                [" + helpers.Item2 + "$Vendor" + helpers.Item5 + @"]
                            WHERE 
                                [No_] = @Agent");

					SqlDataSource sqlDataSourceVendor = new SqlDataSource
					{
						ConnectionString = GenericMethods.GetConnectionString(),
						SelectCommand = str.ToString()
					};
					// Bound to AgentID as supplied, not to the No_ read back from the setup row.
					sqlDataSourceVendor.SelectParameters.Add("Agent", AgentID);

					// With SqlDataSource's default DataSet mode, Select returns a DataView, which
					// these casts rely on. Both queries run before either result is checked.
					DataView dataView = (DataView)sqlDataSource.Select(DataSourceSelectArguments.Empty);
					DataView dataViewVendor = (DataView)sqlDataSourceVendor.Select(DataSourceSelectArguments.Empty);
					AgentBean agentBean = new AgentBean();
					// Both queries must return rows; correct credentials without a Vendor row
					// still give null.
					if (dataView.Count <= 0 || dataViewVendor.Count <= 0)
					{
						return null;
					}
					// If several rows match, each pass overwrites the fields and the last row
					// wins. A flag is true only when the column's string form is exactly "1".
					foreach (DataRowView dataRowView in dataView)
					{
						agentBean.AgentID = dataRowView["No_"].ToString();
						agentBean.AgentPassword = dataRowView["Agents Portal Password"].ToString();
						agentBean.AllowCheckManageContracts = dataRowView["Allow Check Manage Contracts"].ToString() == "1";
						agentBean.AllowRegisterContracts_EL = dataRowView["Allow Reg_ Elect_ Contracts"].ToString() == "1";
						agentBean.AllowRegisterContracts_GN = dataRowView["Allow Reg_ GN Contracts"].ToString() == "1";
						agentBean.AllowRegisterContracts_GP = dataRowView["Allow Reg_ GP Contracts"].ToString() == "1";
						agentBean.AllowCheckPendingOperations = false;
						agentBean.AllowPrintDocuments = dataRowView["Allow Print Documents"].ToString() == "1";
						agentBean.AllowViewClientMovements = dataRowView["Allow View Client Movements"].ToString() == "1";
						agentBean.AllowCreateConsumptionLocal = dataRowView["Allow Create Consumption Local"].ToString() == "1";
						agentBean.AllowCreateClients = dataRowView["Allow Create Clients"].ToString() == "1";
						agentBean.AllowCreateAltAddress = dataRowView["Allow Create Alt_ Address"].ToString() == "1";
						agentBean.AgentBlocked = dataRowView["Block Access"].ToString() == "1";
						agentBean.AllowChangeCustomerData = dataRowView["Allow Change Customer Data"].ToString() == "1";
						agentBean.AllowChangeShipmentAndPaymentData = dataRowView["Allow Change Shipp_ Paym_ Data"].ToString() == "1";
						agentBean.AllowChangeTariff = dataRowView["Allow Change Tariff"].ToString() == "1";
						agentBean.AllowRegisterCollections = dataRowView["Allow Register Collections"].ToString() == "1";
						agentBean.AllowViewCommission = dataRowView["Allow Check Commissions"].ToString() == "1";
						agentBean.AllowRegisterContracts_ELES = dataRowView["Allow Reg_ Elect_ ES Contracts"].ToString() == "1";
						agentBean.MaskOtherCustContacts = dataRowView["Mask Other Cust_ Contacts"].ToString() == "1";
						agentBean.AutomaticA2 = dataRowView["Automatic A2"].ToString() == "1";
						agentBean.AutomaticA012 = dataRowView["Automatic A012"].ToString() == "1";
						// The access level is parsed and cast as in the SaaS path; a DBNull value
						// becomes an empty string, which Convert.ToInt32 rejects, ending in null.
						agentBean.AgentAccessLevel = (AgentAccessLevel)Convert.ToInt32(dataRowView["Portal Access Level"].ToString());
						agentBean.AllowViewProposals = dataRowView["Activate Proposals"].ToString() == "1";
						agentBean.MandatoryAdhesionViaProposal = dataRowView["Mandatory Proposal"].ToString() == "1";
					}
					// As in the SaaS path, only e-mail and name are HTML-encoded. TeamAgents is
					// not read on this path and keeps its initial AgentBean value.
					foreach (DataRowView dataRowView in dataViewVendor)
					{
						agentBean.AgentEmail = dataRowView["E-Mail"].ToString();
						agentBean.AgentEmail = System.Web.HttpUtility.HtmlEncode(agentBean.AgentEmail);
						agentBean.AgentName = dataRowView["Name"].ToString();
						agentBean.AgentName = System.Web.HttpUtility.HtmlEncode(agentBean.AgentName);
						agentBean.AgentPhone = dataRowView["Phone No_"].ToString();
						agentBean.AgentVAT = dataRowView["VAT Registration No_"].ToString();
					}
					return agentBean;
				}
            }
            catch (Exception)
            {
                // The exception is discarded, so no detail about the cause reaches the caller.
                return null;
            }
        }

        /// <summary>
        /// This method logs in and returns the ClientBean
        /// </summary>
        public static ClientBean Login(string ClientID, string Password)
        {
            // Follows the same two-branch shape as LoginAgent but reads six customer fields and
            // applies no HTML encoding.
            try
            {
                // The helpers are fetched before the configuration, so a null tuple rejects the
                // login in SaaS mode too, although only the SQL path uses them.
                Tuple<string, string, System.Resources.ResourceManager, string, string> helpers = GenericMethods.GetQueryHelpers();

                if (helpers == null)
                    return null;

                ClientConfig cfg = CalreRio.Portals.Data.GetData.GetDataAux.GetClientConfig();

                if (cfg.IsSaaS)
                {
                    // Same request shape as the agent login, sent to cfg.WSCustomerPortal under
                    // the GetLogin operation through a blocking Task.Run call.
                    string jsonString = JsonConvert.SerializeObject(new JsonRequest<string, string>(ClientID, Password), Newtonsoft.Json.Formatting.Indented);
                    var httpContent = new StringContent(jsonString, System.Text.Encoding.UTF8, "application/json");

                    //We make a call to the web service for not to stop the 
                    string base64Result = Task.Run(() => { return ProcessData.CallBusinessCentralWS(cfg, httpContent, cfg.WSCustomerPortal, "GetLogin"); }).Result;


                    // Empty, null or "ERROR" replies mean no login; anything else must be base64
                    // of an XML document.
                    if (string.IsNullOrEmpty(base64Result) || base64Result == "ERROR")
                    {
                        return null;
                    }
                    else
                    {
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64Result));
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.Load(ms);

                        XmlNodeList customerNoNodeList = xmlDocument.GetElementsByTagName("No");

                        if (customerNoNodeList.Count == 0)
                        {
                            return null;
                        }

                        // Only No was checked; if any of these other tags is absent, Item(0) is
                        // null and reading InnerText below throws into the catch.
                        XmlNode no = xmlDocument.GetElementsByTagName("No").Item(0);
                        XmlNode name = xmlDocument.GetElementsByTagName("Name").Item(0);
                        XmlNode phone = xmlDocument.GetElementsByTagName("PhoneNo").Item(0);
                        XmlNode vat = xmlDocument.GetElementsByTagName("VATRegistrationNo").Item(0);
                        XmlNode email = xmlDocument.GetElementsByTagName("Email").Item(0);
                        XmlNode portalPassword = xmlDocument.GetElementsByTagName("CustPortalPassword").Item(0);

                        // ClientPassword holds the value from the CustPortalPassword tag, not the
                        // argument.
                        return new ClientBean()
                        {
                            ClientID = no.InnerText,
                            ClientEmail = email.InnerText,
                            ClientName = name.InnerText,
                            ClientPhone = phone.InnerText,
                            ClientVAT = vat.InnerText,
                            ClientPassword = portalPassword.InnerText
                        };
                    }
                }
                else
                {
                    // Reads the customer row from the Item2-prefixed Customer table only when No_
                    // and Cust_ Portal Password both equal the parameters. The two Append calls
                    // join at the comma after [E-Mail].
                    System.Text.StringBuilder str = new System.Text.StringBuilder();
                    str.Append(@"SELECT 
                                    cust.[No_],
                                    cust.[Name],
                                    cust.[Phone No_],
                                    cust.[VAT Registration No_],
                                    cust.[E-Mail], ");
                    str.Append(@"cust.[Cust_ Portal Password] 
                                FROM 
                                    [" + helpers.Item2 + @"$Customer] cust
                                WHERE 
                                    cust.[No_] = @User 
                                    AND cust.[Cust_ Portal Password] = @Pass");

                    SqlDataSource sqlDataSource = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = str.ToString()
                    };
                    sqlDataSource.SelectParameters.Add("User", ClientID);
                    sqlDataSource.SelectParameters.Add("Pass", Password);

                    DataView dataView = (DataView)sqlDataSource.Select(DataSourceSelectArguments.Empty);

                    if (dataView.Count > 0)
                    {
                        // The first row is returned at once; further matching rows are ignored.
                        foreach (DataRowView dataRowView in dataView)
                        {
                            return new ClientBean()
                            {
                                ClientID = dataRowView["No_"].ToString(),
                                ClientEmail = dataRowView["E-Mail"].ToString(),
                                ClientName = dataRowView["Name"].ToString(),
                                ClientPhone = dataRowView["Phone No_"].ToString(),
                                ClientVAT = dataRowView["VAT Registration No_"].ToString(),
                                ClientPassword = dataRowView["Cust_ Portal Password"].ToString()
                            };
                        }
                        return null;
                    }
                    // No row means the ID or password did not match.
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
