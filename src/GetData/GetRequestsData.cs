/*
 * Builds the request lists shown to an agent: adhesion requests for three commercialization codes,
 * and other portal operations. Each list method uses the client configuration's IsSaaS flag.
 * Either it posts filters as JSON to the agent-portal web service and reads the Base64-encoded XML
 * reply, or it runs SQL. The adhesion queries share GetRequestListData. Every SQL path turns the
 * agent argument into an IN list through SplitAgentList, whose output feeds both the placeholder
 * names and the bound values. Each list method catches every exception and returns an empty list.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using CalreRio.Portals.WebServices;
using System.Linq;
using Newtonsoft.Json;

namespace CalreRio.Portals.Data.GetData
{
	public class GetRequestsData
	{

		/// <summary>
		/// Set only through setLanguage in this class. As a static field, one value is shared by
		/// every caller in the process, and each call replaces it.
		/// </summary>
		public static string countryCode = "";

		#region Get Data
		public static List<RequestBean> GetRequestListByEL(string AgentID)
		{
			// Every failure below ends in the catch and an empty list, including a null query
			// string from GetRequestListData.
			try
			{
				List<RequestBean> requestsBean = null;

				// Get Client Config
				ClientConfig _clientConfig = GetDataAux.GetClientConfig();

				if (_clientConfig.IsSaaS)
				{
					// All Parameters to Data Base Method
					var requestParams = new { AgentNo = AgentID, RequestType = 0, CommercializationTypeCode = "EL" };

					// Create JSon from Parameters
					var stringContent = new StringContent(
						JsonConvert.SerializeObject(requestParams, Newtonsoft.Json.Formatting.Indented),
						Encoding.UTF8,
						"application/json")
						;

					// Call Business Central WS
					var task = Task.Run(() =>
						ProcessData.CallBusinessCentralWS(
							_clientConfig,
							stringContent,
							_clientConfig.WSAgentPortal,
							"GetRequestsList")
						);
					// Blocks until the service answers. The request type 0 and code EL sent here
					// are the same values the SQL branch passes to GetRequestListData.
					string response = task.Result;

					// Check Response
					if (string.IsNullOrEmpty(response) || response == "ERROR")
						return new List<RequestBean>();

					// Convert Response to XML
					var stream = new MemoryStream(Convert.FromBase64String(response));
					XmlDocument xmlDocResult = new XmlDocument();
					xmlDocResult.Load(stream);
					// Fields are paired by index across eight separate tag lists, so each request
					// must carry all eight tags. A shorter list makes Item(i) null and the whole
					// call returns empty. Dates stay as the text the service sent, not reformatted
					// as in the SQL branch.
					XmlNodeList Numbers = xmlDocResult.GetElementsByTagName("RequestNo");
					XmlNodeList DatesStr = xmlDocResult.GetElementsByTagName("RequestDate");
					XmlNodeList CPEs = xmlDocResult.GetElementsByTagName("ConsumptionLocalNo");
					XmlNodeList ClientIds = xmlDocResult.GetElementsByTagName("CustomerNo");
					XmlNodeList States = xmlDocResult.GetElementsByTagName("Status");
					XmlNodeList StatusDates = xmlDocResult.GetElementsByTagName("StatusDate");
					XmlNodeList AgentNos = xmlDocResult.GetElementsByTagName("AgentNo");
					XmlNodeList ClientFiscalIds = xmlDocResult.GetElementsByTagName("VATRegistrationNo");
					
					requestsBean = new List<RequestBean>();

					// For each Item...
					for (int i = 0; i < Numbers.Count; i++)
					{
						requestsBean.Add(
							new RequestBean()
							{
								No = Numbers.Item(i).InnerText,
								CPE = CPEs.Item(i).InnerText,
								ClientId = ClientIds.Item(i).InnerText,
								State = States.Item(i).InnerText,
								RequestDate_str = DatesStr.Item(i).InnerText,
								StatusDate_str = StatusDates.Item(i).InnerText,
								AgentNo = AgentNos.Item(i).InnerText,
								ClientFiscalId = ClientFiscalIds.Item(i).InnerText
							}
						);
					}
				}
				else
				{
					// This is null when the query helpers are missing, and requestData.ToString()
					// below then throws into the catch. The query already holds @Agent0, @Agent1
					// and so on for this AgentID, so AddAgentParameters must receive the same
					// string for every placeholder to get a value.
					string requestData = GetRequestListData(AgentID, 0, "EL");

					// Create data source for the SQL server.
					SqlDataSource dataSrc = new SqlDataSource
					{
						// Set Connection String
						ConnectionString = GenericMethods.GetConnectionString(),

						// Set Query
						SelectCommand = requestData.ToString()
					};

					// Set Values
					AddAgentParameters(dataSrc, AgentID);

					// Execute Query
					DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);
					requestsBean = new List<RequestBean>();

					// For each Row....
					foreach (DataRowView drv in data)
					{
						// The query turns dates at or before year 1900 into NULL, which becomes an
						// empty string here. Other dates are written as day/month/year with
						// 24-hour time. Status is already text because the query converts it.
						requestsBean.Add(
							new RequestBean()
							{
								No = drv["Request No_"].ToString(),
								CPE = drv["Consumption Local No_"].ToString(),
								ClientId = drv["Customer No_"].ToString(),
								State = drv["Status"].ToString(),
								RequestDate_str = drv["Request Date"] == DBNull.Value ? "" : ((DateTime)drv["Request Date"]).ToString("dd/MM/yyyy HH:mm"),
								StatusDate_str = drv["Status Date"] == DBNull.Value ? "" : ((DateTime)drv["Status Date"]).ToString("dd/MM/yyyy HH:mm"),
								AgentNo = drv["Agent No"].ToString(),								
								ClientFiscalId = drv["VAT Registration No_"].ToString()								
							}
						);
					}
				} // End If

				return requestsBean;
			}
			catch (Exception)
			{
				// Error Message
				return new List<RequestBean>();
			}
		} // End Method
		/// <summary>
		/// Lists the agent's portal operations other than adhesions. The rejection reason and
		/// message of each operation are reduced to fixed marker words, not copied as text.
		/// </summary>
		public static List<RequestBean> GetRequestListByOther(string AgentID)
		{
			try
			{
				List<RequestBean> requestsBean = null;

				// Get Client Config
				ClientConfig _clientConfig = GetDataAux.GetClientConfig();

				if (_clientConfig.IsSaaS)
				{
					// All Parameters to Data Base Method
					var requestParams = new { AgentNo = AgentID };

					// Create JSon from Parameters
					var stringContent = new StringContent(
						JsonConvert.SerializeObject(requestParams, Newtonsoft.Json.Formatting.Indented),
						Encoding.UTF8,
						"application/json")
						;

					// Call Business Central WS
					var task = Task.Run(() =>
						ProcessData.CallBusinessCentralWS(
							_clientConfig,
							stringContent,
							_clientConfig.WSAgentPortal,
							"GetRequestsListByOther")
						);
					// Unlike the adhesion lists, only the agent number is sent, and the operation
					// is GetRequestsListByOther.
					string response = task.Result;

					// Check Response
					if (string.IsNullOrEmpty(response) || response == "ERROR")
						return new List<RequestBean>();

					// Convert Response to XML
					var stream = new MemoryStream(Convert.FromBase64String(response));
					XmlDocument xmlDocResult = new XmlDocument();
					xmlDocResult.Load(stream);
					// As in the other XML readers, the nine tag lists are paired by index and must
					// line up one to one.
					XmlNodeList Numbers = xmlDocResult.GetElementsByTagName("RequestNo");
					XmlNodeList RejectReasons = xmlDocResult.GetElementsByTagName("RejectReason");
					XmlNodeList Messages = xmlDocResult.GetElementsByTagName("Message");
					XmlNodeList ChangeTypes = xmlDocResult.GetElementsByTagName("ChangeType");
					XmlNodeList CreationDates = xmlDocResult.GetElementsByTagName("CreationDate");
					XmlNodeList ContractNos = xmlDocResult.GetElementsByTagName("UtilitiesContractNo");
					XmlNodeList States = xmlDocResult.GetElementsByTagName("Status");
					XmlNodeList StatusDates = xmlDocResult.GetElementsByTagName("StatusDate");
					XmlNodeList AgentNos = xmlDocResult.GetElementsByTagName("AgentNo");

					requestsBean = new List<RequestBean>();

					// For each Item...
					for (int i = 0; i < Numbers.Count; i++)
					{
						string messageRead = "";
						string motiveRejectionRead = "";
						string barRead = "";

						// MotiveRejection is set whenever a reject reason exists. Message is set
						// only when a message exists and the change type equals the
						// information-request label. The separator is set only when both are. So a
						// rejected information request with a message gets both markers joined by
						// " / ", while the same request with another change type gets only
						// MotiveRejection.
						if (RejectReasons.Item(i).InnerText != "")
							motiveRejectionRead = "MotiveRejection";
						if (Messages.Item(i).InnerText != "" && ChangeTypes.Item(i).InnerText == "Pedido de Informação")
							messageRead = "Message";

						if (messageRead != "" && motiveRejectionRead != "")
							barRead = " / ";

						requestsBean.Add(
							new RequestBean()
							{
								No = Numbers.Item(i).InnerText,
								ChangeType = ChangeTypes.Item(i).InnerText,
								ContractNo = ContractNos.Item(i).InnerText,
								State = States.Item(i).InnerText,
								MotiveRejection = motiveRejectionRead,
								Message = messageRead,
								Bar = barRead,
								CreationDate_str = CreationDates.Item(i).InnerText,
								StatusDate_str = StatusDates.Item(i).InnerText,
								AgentNo = AgentNos.Item(i).InnerText,
							}
						);
					}
				}
				else
				{
					// Check Query Helpers
					var queryHelpers = GenericMethods.GetQueryHelpers();
					if (queryHelpers == null) return new List<RequestBean>();

					// Build SQL Query
					StringBuilder sbSQLQuery = new StringBuilder();
					// A null or empty AgentID drops the WHERE clause, so every operation is
					// listed. Otherwise one placeholder is written per value from SplitAgentList,
					// for example @Agent0, @Agent1 for two agents. This table's column is [Agent
					// No_], not [Agent No] as in the adhesion query.
					string agentFilter = string.IsNullOrEmpty(AgentID) ? "" : $"WHERE [Agent No_] IN ({AgentParameterList(AgentID)})";
					
					// Change type codes 0 to 16 become display labels in SQL. Any other code
					// matches no WHEN, gives NULL, and reaches the bean as an empty string. Status
					// 0 to 2 get labels and other values come back as their number in text. An
					// empty contract number is replaced by a fixed label.
					sbSQLQuery.Append($@"SELECT 
                                    [Request No_],
                                    [Reject Reason],
                                    [Message],
                                    CASE [Change Type]
                                        WHEN '0' THEN ''
                                        WHEN '1' THEN 'Recuperação de Senha'
                                        WHEN '2' THEN 'Nova Conta'
                                        WHEN '3' THEN 'Alteração de Senha'
                                        WHEN '4' THEN 'Pedido de Informação'
                                        WHEN '5' THEN 'Reclamação'
                                        WHEN '6' THEN 'Envio de Senha'
                                        WHEN '7' THEN 'Comunicação de Leituras'
                                        WHEN '8' THEN 'Alteração Morada Cliente'
                                        WHEN '9' THEN 'Alteração Email Cliente'
                                        WHEN '10' THEN 'Alteração Telefone Cliente'
                                        WHEN '11' THEN 'Alteração Telemóvel Cliente'
                                        WHEN '12' THEN 'Alteração Nº Pedido Compra'
                                        WHEN '13' THEN 'Alteração Método Pagamento'
                                        WHEN '14' THEN 'Alteração Faturação Eletrónica'
                                        WHEN '15' THEN 'Alteração Morada Alternativa'
                                        WHEN '16' THEN 'Alteração Tarifário'
                                    END as [Change Type],
                                    IIF(year([Creation Date]) <= 1900, null, [Creation Date]) as [Creation Date],
                                    IIF([Utilities Contract No_] = '', 'Não Aplicável', [Utilities Contract No_]) as [Utilities Contract No_],
                                    CASE [Status] 
                                        WHEN '0' THEN 'Registado' 
                                        WHEN '1' THEN 'Aceite' 
                                        WHEN '2' THEN 'Rejeitado' 
                                        ELSE CONVERT(varchar(10), [Status]) 
                                    END as [Status],
                                    IIF(year([Status Date]) <= 1900, null, [Status Date]) as [Status Date],
                                    [Agent No_]
                                FROM   
                                    [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("AgentsPortalOperation")) + queryHelpers.Item4}]
                               {agentFilter} 
                                ORDER BY 
                                    [Request No_] desc");

					// Create data source for the SQL server.
					SqlDataSource dataSrc = new SqlDataSource
					{
						// Set Connection String
						ConnectionString = GenericMethods.GetConnectionString(),

						// Set Query
						SelectCommand = sbSQLQuery.ToString()
					};

					// Set Values
					AddAgentParameters(dataSrc, AgentID);

					// Execute Query
					DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);
					requestsBean = new List<RequestBean>();
					string messageRead = "";
					string motiveRejectionRead = "";
					string barRead = "";

					// For each Row....
					foreach (DataRowView drv in data)
					{
						// The three flags are declared outside the loop, so they must be cleared
						// for each row; otherwise a marker set for one row would carry into the
						// next.
						messageRead = "";
						motiveRejectionRead = "";
						barRead = "";

						if (drv["Reject Reason"].ToString() != "")
						{
							motiveRejectionRead = "MotiveRejection";
						}

						// This compares with the label the CASE gives code 4. Changing that label
						// in the query also changes which rows get the Message marker.
						if (drv["Message"].ToString() != "" && drv["Change Type"].ToString() == "Pedido de Informação")
						{
							messageRead = "Message";
						}

						if (messageRead != "" && motiveRejectionRead != "")
						{
							barRead = " / ";
						}
						requestsBean.Add(
							new RequestBean()
							{
								No = drv["Request No_"].ToString(),
								ChangeType = drv["Change Type"].ToString(),
								ContractNo = drv["Utilities Contract No_"].ToString(),
								State = drv["Status"].ToString(),
								MotiveRejection = motiveRejectionRead,
								Message = messageRead,
								Bar = barRead,
								CreationDate_str = drv["Creation Date"] == DBNull.Value ? "" : ((DateTime)drv["Creation Date"]).ToString("dd/MM/yyyy HH:mm"),
								StatusDate_str = drv["Status Date"] == DBNull.Value ? "" : ((DateTime)drv["Status Date"]).ToString("dd/MM/yyyy HH:mm"),
								AgentNo = drv["Agent No_"].ToString(),
							}
						);
					}
				} // End If

				return requestsBean;
			}
			catch (Exception)
			{
				// Error Message
				return new List<RequestBean>();
			}
		} // End Method
		  /// <summary>
		  /// Returns all Requests Data
		  /// </summary>
		  /// <returns>List with all Requests for an Agent (with Fixed Network)</returns>
		public static List<RequestBean> GetRequestListByES(string AgentID)
		{
			try
			{
				List<RequestBean> requestsBean = null;

				// Get Client Config
				ClientConfig _clientConfig = GetDataAux.GetClientConfig();

				// Same flow as GetRequestListByEL but with code ELES. In both branches, AgentNo
				// and ClientFiscalId are not copied into the beans here.
				if (_clientConfig.IsSaaS)
				{
					// All Parameters to Data Base Method
					var requestParams = new { AgentNo = AgentID, RequestType = 0, CommercializationTypeCode = "ELES" };

					// Create JSon from Parameters
					var stringContent = new StringContent(
						JsonConvert.SerializeObject(requestParams, Newtonsoft.Json.Formatting.Indented),
						Encoding.UTF8,
						"application/json")
						;

					// Call Business Central WS
					var task = Task.Run(() =>
						ProcessData.CallBusinessCentralWS(
							_clientConfig,
							stringContent,
							_clientConfig.WSAgentPortal,
							"GetRequestsList")
						);
					string response = task.Result;

					// Check Response
					if (string.IsNullOrEmpty(response) || response == "ERROR")
						return new List<RequestBean>();

					// Convert Response to XML
					var stream = new MemoryStream(Convert.FromBase64String(response));
					XmlDocument xmlDocResult = new XmlDocument();
					xmlDocResult.Load(stream);
					XmlNodeList Numbers = xmlDocResult.GetElementsByTagName("RequestNo");
					XmlNodeList DatesStr = xmlDocResult.GetElementsByTagName("RequestDate");
					XmlNodeList CPEs = xmlDocResult.GetElementsByTagName("ConsumptionLocalNo");
					XmlNodeList ClientIds = xmlDocResult.GetElementsByTagName("CustomerNo");
					XmlNodeList States = xmlDocResult.GetElementsByTagName("Status");
					XmlNodeList StatusDates = xmlDocResult.GetElementsByTagName("StatusDate");
					XmlNodeList AgentNos = xmlDocResult.GetElementsByTagName("AgentNo");
					XmlNodeList ClientFiscalIds = xmlDocResult.GetElementsByTagName("VATRegistrationNo");

					requestsBean = new List<RequestBean>();

					// For each Item...
					for (int i = 0; i < Numbers.Count; i++)
					{
						requestsBean.Add(
							new RequestBean()
							{
								No = Numbers.Item(i).InnerText,
								CPE = CPEs.Item(i).InnerText,
								ClientId = ClientIds.Item(i).InnerText,
								State = States.Item(i).InnerText,
								RequestDate_str = DatesStr.Item(i).InnerText,
								StatusDate_str = StatusDates.Item(i).InnerText,
							}
						);
					}
				}
				else
				{
					string requestData = GetRequestListData(AgentID, 0, "ELES");

					// Create data source for the SQL server.
					SqlDataSource dataSrc = new SqlDataSource
					{
						// Set Connection String
						ConnectionString = GenericMethods.GetConnectionString(),

						// Set Query
						SelectCommand = requestData.ToString()
					};

					// Set Values
					AddAgentParameters(dataSrc, AgentID);

					// Execute Query
					DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);
					requestsBean = new List<RequestBean>();

					// For each Row....
					foreach (DataRowView drv in data)
					{
						requestsBean.Add(
							new RequestBean()
							{
								No = drv["Request No_"].ToString(),
								CPE = drv["Consumption Local No_"].ToString(),
								ClientId = drv["Customer No_"].ToString(),
								State = drv["Status"].ToString(),
								RequestDate_str = drv["Request Date"] == DBNull.Value ? "" : ((DateTime)drv["Request Date"]).ToString("dd/MM/yyyy HH:mm"),
								StatusDate_str = drv["Status Date"] == DBNull.Value ? "" : ((DateTime)drv["Status Date"]).ToString("dd/MM/yyyy HH:mm")
							}
						);
					}
				} // End If

				return requestsBean;
			}
			catch (Exception)
			{
				// Error Message
				return new List<RequestBean>();
			}
		} // End Method
		/// <summary>
		/// Returns all Requests Data
		/// </summary>
		/// <returns>List with all Requests for an Agent (with Gas Natural)</returns>
		public static List<RequestBean> GetRequestListByGN(string AgentID)
		{
			try
			{
				List<RequestBean> requestsBean = null;

				// Get Client Config
				ClientConfig _clientConfig = GetDataAux.GetClientConfig();

				// Request type 1 and code GN are used both in the service call and in
				// GetRequestListData, so both branches select the same kind of request.
				if (_clientConfig.IsSaaS)
				{
					// All Parameters to Data Base Method
					var requestParams = new { AgentNo = AgentID, RequestType = 1, CommercializationTypeCode = "GN" };

					// Create JSon from Parameters
					var stringContent = new StringContent(
						JsonConvert.SerializeObject(requestParams, Newtonsoft.Json.Formatting.Indented),
						Encoding.UTF8,
						"application/json")
						;

					// Call Business Central WS
					var task = Task.Run(() =>
						ProcessData.CallBusinessCentralWS(
							_clientConfig,
							stringContent,
							_clientConfig.WSAgentPortal,
							"GetRequestsList")
						);
					string response = task.Result;

					// Check Response
					if (string.IsNullOrEmpty(response) || response == "ERROR")
						return new List<RequestBean>();

					// Convert Response to XML
					var stream = new MemoryStream(Convert.FromBase64String(response));
					XmlDocument xmlDocResult = new XmlDocument();
					xmlDocResult.Load(stream);
					XmlNodeList Numbers = xmlDocResult.GetElementsByTagName("RequestNo");
					XmlNodeList DatesStr = xmlDocResult.GetElementsByTagName("RequestDate");
					XmlNodeList CPEs = xmlDocResult.GetElementsByTagName("ConsumptionLocalNo");
					XmlNodeList ClientIds = xmlDocResult.GetElementsByTagName("CustomerNo");
					XmlNodeList States = xmlDocResult.GetElementsByTagName("Status");
					XmlNodeList StatusDates = xmlDocResult.GetElementsByTagName("StatusDate");
					XmlNodeList AgentNos = xmlDocResult.GetElementsByTagName("AgentNo");
					XmlNodeList ClientFiscalIds = xmlDocResult.GetElementsByTagName("VATRegistrationNo");

					requestsBean = new List<RequestBean>();

					// For each Item...
					for (int i = 0; i < Numbers.Count; i++)
					{
						requestsBean.Add(
							new RequestBean()
							{
								No = Numbers.Item(i).InnerText,
								CPE = CPEs.Item(i).InnerText,
								ClientId = ClientIds.Item(i).InnerText,
								State = States.Item(i).InnerText,
								RequestDate_str = DatesStr.Item(i).InnerText,
								StatusDate_str = StatusDates.Item(i).InnerText,
							}
						);
					}
				}
				else
				{
					string requestData = GetRequestListData(AgentID, 1, "GN");

					// Create data source for the SQL server.
					SqlDataSource dataSrc = new SqlDataSource
					{
						// Set Connection String
						ConnectionString = GenericMethods.GetConnectionString(),

						// Set Query
						SelectCommand = requestData.ToString()
					};

					// Set Values
					AddAgentParameters(dataSrc, AgentID);

					// Execute Query
					DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);
					requestsBean = new List<RequestBean>();

					// For each Row....
					foreach (DataRowView drv in data)
					{
						requestsBean.Add(
							new RequestBean()
							{
								No = drv["Request No_"].ToString(),
								CPE = drv["Consumption Local No_"].ToString(),
								ClientId = drv["Customer No_"].ToString(),
								State = drv["Status"].ToString(),
								RequestDate_str = drv["Request Date"] == DBNull.Value ? "" : ((DateTime)drv["Request Date"]).ToString("dd/MM/yyyy HH:mm"),
								StatusDate_str = drv["Status Date"] == DBNull.Value ? "" : ((DateTime)drv["Status Date"]).ToString("dd/MM/yyyy HH:mm")
							}
						);
					}
				} // End If

				return requestsBean;
			}
			catch (Exception)
			{
				// Error Message
				return new List<RequestBean>();
			}
		} // End Method

		/// <summary>
		/// Returns the SELECT text for adhesion requests, or null when query helpers are
		/// unavailable. RequestType and CommercializationTypeCode are written into the text as
		/// literals, and the three callers here pass fixed values. Only the agent filter uses
		/// parameters, which the caller then binds with AddAgentParameters.
		/// </summary>
		protected static string GetRequestListData(string AgentID, int RequestType, string CommercializationTypeCode)
		{
			// Check Query Helpers
			var queryHelpers = GenericMethods.GetQueryHelpers();
			if (queryHelpers == null) return null;

			// Build SQL Query
			StringBuilder sbSQLQuery = new StringBuilder();
			// With an empty AgentID no agent condition is added. Otherwise the IN list holds one
			// placeholder per split value, for example @Agent0, @Agent1, @Agent2 for three agents.
			string agentFilter = string.IsNullOrEmpty(AgentID) ? "" : $"AND [Agent No] IN ({AgentParameterList(AgentID)})";

			// IIF turns dates at or before year 1900 into NULL, which the callers show as an empty
			// string. The LEFT OUTER JOIN keeps requests with no matching customer; their VAT
			// number is NULL and becomes an empty string.
			sbSQLQuery.Append($@"SELECT 
                                Adh.[Request No_],
                                IIF (year(Adh.[Request Date]) <= 1900, null, Adh.[Request Date]) as [Request Date],
                                Adh.[Consumption Local No_],
                                Adh.[Customer No_],
                                CONVERT(varchar(10), Adh.[Status]) as [Status],
                                IIF (year(Adh.[Status Date]) <= 1900, null, Adh.[Status Date]) as [Status Date],
                                Adh.[Agent No],
                                Cust.[VAT Registration No_]
                            FROM   
                                [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesAdhesions")) + queryHelpers.Item4}] as Adh
                            LEFT OUTER JOIN  [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Customer")) + queryHelpers.Item4}] as Cust
							ON Adh.[Customer No_] = Cust.[No_]
                            WHERE  
                                [Request Type] = {RequestType}{agentFilter}
                                AND [Commercialization Type Code] = '{CommercializationTypeCode}'
                            ORDER BY 
                                [Request No_] desc");
			return sbSQLQuery.ToString();
		}

		/// <summary>
		/// Splits a comma-separated agent list. A value may be wrapped in single quotes, and inside
		/// quotes a doubled quote stands for one quote. Whitespace outside quotes is dropped and
		/// kept inside them, so 'A1', 'B''2' ,C 3 gives A1, B'2 and C3. Null or empty input gives
		/// no values. A trailing comma adds an empty last value, a lone space gives one empty
		/// value, and an unclosed quote takes the rest of the string as is.
		/// </summary>
		private static List<string> SplitAgentList(string agentList)
		{
			var values = new List<string>();
			if (string.IsNullOrEmpty(agentList)) return values;

			var current = new StringBuilder();
			bool inQuotes = false;
			for (int i = 0; i < agentList.Length; i++)
			{
				char ch = agentList[i];
				if (inQuotes)
				{
					if (ch == '\'')
					{
						// A quote followed by another quote is an escaped quote: one quote is kept
						// and i skips the second. A single quote ends the quoted part.
						if (i + 1 < agentList.Length && agentList[i + 1] == '\'')
						{
							current.Append('\'');
							i++;
						}
						else
							inQuotes = false;
					}
					else
						current.Append(ch);
				}
				else if (ch == '\'')
					inQuotes = true;
				else if (ch == ',')
				{
					values.Add(current.ToString());
					current.Clear();
				}
				else if (!char.IsWhiteSpace(ch))
					current.Append(ch);
			}
			// The text after the last comma is always added, so any non-empty input yields at
			// least one value.
			values.Add(current.ToString());
			return values;
		}

		private static string AgentParameterList(string AgentID)
		{
			int count = SplitAgentList(AgentID).Count;
			return string.Join(", ", Enumerable.Range(0, count).Select(i => "@Agent" + i));
		}

		/// <summary>
		/// Binds each split value to the matching AgentN name, without the @ used in the query
		/// text. It must get the same string that built the query, or the counts may differ and
		/// some placeholders get no value.
		/// </summary>
		private static void AddAgentParameters(SqlDataSource dataSrc, string AgentID)
		{
			List<string> agents = SplitAgentList(AgentID);
			for (int i = 0; i < agents.Count; i++)
				dataSrc.SelectParameters.Add("Agent" + i, agents[i]);
		}
		#endregion

		#region Language
		/// <summary>
		/// Replaces the shared static countryCode for every caller in the process.
		/// </summary>
		public static void setLanguage(string cntrCode)
		{
			countryCode = cntrCode;
		}
		#endregion
	}
}
