/*
 * Reads commission totals per year, month and agent, split into paid and unpaid, from a web
 * service or from SQL depending on the client configuration. The web-service path posts the agent
 * ID and a paid flag as JSON, then reads a Base64 XML reply by position. The SQL path builds its
 * query text in GetCommissionByAgentData and binds agent numbers with AddAgentParameters. Both
 * rely on SplitAgentIds, so the count of "@agentN" placeholders always equals the count of bound
 * values. An empty or "ERROR" service reply gives null, while an exception gives an empty list.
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
    public class GetCommission
    {
        /// <summary>
        /// Returns paid rows: Payed_True is true for the service and Paid = 1 for SQL. Callers must
        /// handle both null and an empty list.
        /// </summary>
        public static List<CommissionBean> GetCommissionByAgent_Paid(string AgentID)
        {
            try
            {
                List<CommissionBean> ObjList = null;

                ClientConfig ObjCC = GetDataAux.GetClientConfig();

                if (ObjCC.IsSaaS)
                {
                    // AgentID is sent unchanged, even when it is a comma-separated list. Splitting
                    // happens only on the SQL path.
                    var content = new StringContent(JsonConvert.SerializeObject(new { AgentID = AgentID, Payed_True = true }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    string resultToXML = System.Threading.Tasks.Task.Run(() => ProcessData.CallBusinessCentralWS(ObjCC, content, ObjCC.WSAgentPortal, "GetCommissionByAgentData")).Result;

                    // ObjList is still null at this point, so this path returns null rather than
                    // an empty list.
                    if (string.IsNullOrEmpty(resultToXML) || resultToXML == "ERROR")
                        return ObjList;

                    MemoryStream resultMemoryS = new MemoryStream(Convert.FromBase64String(resultToXML));
                    XmlDocument resultsDoc = new XmlDocument();
                    resultsDoc.Load(resultMemoryS);

                    // The comm_year count drives the loop below, and the other lists are read at
                    // the same index. A shorter list makes Item return null, and the call then
                    // fails into the catch.
                    XmlNodeList YearList = resultsDoc.GetElementsByTagName("comm_year");
                    XmlNodeList MonthList = resultsDoc.GetElementsByTagName("comm_month");
                    XmlNodeList QtyList = resultsDoc.GetElementsByTagName("contractQty");
                    XmlNodeList CommisValueList = resultsDoc.GetElementsByTagName("commValue");
                    XmlNodeList AgentNoList = resultsDoc.GetElementsByTagName("AgentNo");

                    ObjList = new List<CommissionBean>();
                    // Empty quantity or value text becomes 0. The value is parsed with the
                    // invariant culture, so the decimal separator is a dot. It is then rounded to
                    // two places with banker's rounding: "12.345" becomes 12.34.
                    for (int nI = 0; nI < YearList.Count; nI++)
                    {
                        ObjList.Add(new CommissionBean
                        {
                            Year = YearList.Item(nI).InnerText,
                            Month = MonthList.Item(nI).InnerText,
                            NoOfContract = QtyList.Item(nI).InnerText == "" ? 0 : int.Parse(QtyList.Item(nI).InnerText),
                            CommissionValue = CommisValueList.Item(nI).InnerText == "" ? 0 : decimal.Round(decimal.Parse(CommisValueList.Item(nI).InnerText, CultureInfo.InvariantCulture), 2),
                            AgentNo = AgentNoList.Item(nI).InnerText
                        });
                    }
                }
                else
                {
                    string strSQL = GetCommissionByAgentData(AgentID, 1);

                    var sqlDs = new SqlDataSource()
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = strSQL
                    };

                    // Binds agent0, agent1 and so on. The names line up with the placeholders
                    // because both come from SplitAgentIds on the same AgentID.
                    AddAgentParameters(sqlDs.SelectParameters, AgentID);

                    var view = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                    ObjList = new List<CommissionBean>();

                    foreach (DataRowView dr in view)
                    {
                        // The casts unbox directly, so each column must be exactly int and
                        // decimal. commValue is converted to decimal(18,2) in the query. A DBNull
                        // or another type throws, and the call returns an empty list.
                        ObjList.Add(new CommissionBean
                        {
                            Year = dr["comm_year"].ToString(),
                            Month = dr["comm_month"].ToString(),
                            NoOfContract = (int?)dr["contractQty"],
                            CommissionValue = (decimal?)dr["commValue"],
                            AgentNo = dr["AgentNo"].ToString()
                        });
                    }
                }

                return ObjList;
            }
            catch (Exception)
            {
                return new List<CommissionBean>();
            }
        }

        /// <summary>
        /// Same as the paid method but with Payed_True false and Paid = 0, so it returns unpaid
        /// rows.
        /// </summary>
        public static List<CommissionBean> GetCommissionByAgent_UnPaid(string AgentID)
        {
            try
            {
                List<CommissionBean> ObjList = null;

                ClientConfig ObjCC = GetDataAux.GetClientConfig();

                if (ObjCC.IsSaaS)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { AgentID = AgentID, Payed_True = false }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    string resultToXML = System.Threading.Tasks.Task.Run(() => ProcessData.CallBusinessCentralWS(ObjCC, content, ObjCC.WSAgentPortal, "GetCommissionByAgentData")).Result;

                    if (string.IsNullOrEmpty(resultToXML) || resultToXML == "ERROR")
                        return ObjList;

                    MemoryStream resultMemoryS = new MemoryStream(Convert.FromBase64String(resultToXML));
                    XmlDocument resultsDoc = new XmlDocument();
                    resultsDoc.Load(resultMemoryS);

                    XmlNodeList YearList = resultsDoc.GetElementsByTagName("comm_year");
                    XmlNodeList MonthList = resultsDoc.GetElementsByTagName("comm_month");
                    XmlNodeList QtyList = resultsDoc.GetElementsByTagName("contractQty");
                    XmlNodeList CommisValueList = resultsDoc.GetElementsByTagName("commValue");
                    XmlNodeList AgentNoList = resultsDoc.GetElementsByTagName("AgentNo");

                    ObjList = new List<CommissionBean>();
                    for (int nI = 0; nI < YearList.Count; nI++)
                    {
                        ObjList.Add(new CommissionBean
                        {
                            Year = YearList.Item(nI).InnerText,
                            Month = MonthList.Item(nI).InnerText,
                            NoOfContract = QtyList.Item(nI).InnerText == "" ? 0 : int.Parse(QtyList.Item(nI).InnerText),
                            CommissionValue = CommisValueList.Item(nI).InnerText == "" ? 0 : decimal.Round(decimal.Parse(CommisValueList.Item(nI).InnerText, CultureInfo.InvariantCulture), 2),
                            AgentNo = AgentNoList.Item(nI).InnerText
                        });
                    }
                }
                else
                {
                    string strSQL = GetCommissionByAgentData(AgentID, 0);

                    var sqlDs = new SqlDataSource()
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = strSQL
                    };

                    AddAgentParameters(sqlDs.SelectParameters, AgentID);

                    var view = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                    ObjList = new List<CommissionBean>();

                    foreach (DataRowView dr in view)
                    {
                        ObjList.Add(new CommissionBean
                        {
                            Year = dr["comm_year"].ToString(),
                            Month = dr["comm_month"].ToString(),
                            NoOfContract = (int?)dr["contractQty"],
                            CommissionValue = (decimal?)dr["commValue"],
                            AgentNo = dr["AgentNo"].ToString()
                        });
                    }
                }

                return ObjList;
            }
            catch (Exception)
            {
                return new List<CommissionBean>();
            }
        }

        /// <summary>
        /// Returns null when the query helpers are missing. Paid is written into the text as a
        /// number, while agent IDs appear only as placeholders. A null or empty AgentID leaves
        /// strAG as a single space, so every agent's rows are returned.
        /// </summary>
        protected static string GetCommissionByAgentData(string AgentID, int Paid)
        {
            Tuple<string, string, ResourceManager, string, string> queryHelpers = GenericMethods.GetQueryHelpers();

            if (queryHelpers == null)
                return null;

            var sqlCmdBuilder = new StringBuilder();
            string strAG = " ";
            if (!string.IsNullOrEmpty(AgentID))
            {
                var paramNames = new List<string>();
                int count = SplitAgentIds(AgentID).Count;
                for (int i = 0; i < count; i++)
                    paramNames.Add("@agent" + i.ToString(CultureInfo.InvariantCulture));
                // For "'A1', 'B2'" this gives " AND [Agent No_] IN (@agent0, @agent1)". The
                // closing parenthesis separates it from the GROUP BY that is appended directly
                // after.
                strAG = " AND [Agent No_] IN (" + string.Join(", ", paramNames) + ")";
            }

            // Grouping by year, month and agent gives one summed row per combination. The caller's
            // parameters must be added before Select runs.
            sqlCmdBuilder.Append(@"SELECT 
                                [Year] as comm_year,
								[Month] as comm_month,
								sum([No_ of Contracts]) as contractQty,
								CONVERT(decimal(18,2), sum([Commission Value])) as commValue,
                                [Agent No_] as AgentNo
						    FROM 
                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("AgentCommission")) + queryHelpers.Item4 + @"] 
							WHERE 
                                [Paid] = " + Paid.ToString() + strAG + "GROUP BY [Year], [Month], [Agent No_]");

            return sqlCmdBuilder.ToString();
        }

        /// <summary>
        /// Splits on commas, trims each part and removes one pair of enclosing single quotes,
        /// turning doubled quotes back into one. For example, "'A1', 'O''B'" gives A1 and O'B.
        /// Empty parts are kept, and a comma inside quotes still splits. Both callers check for
        /// null or empty input first.
        /// </summary>
        private static List<string> SplitAgentIds(string AgentID)
        {
            var ids = new List<string>();
            foreach (string part in AgentID.Split(','))
            {
                string id = part.Trim();
                if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    id = id.Substring(1, id.Length - 2).Replace("''", "'");
                ids.Add(id);
            }
            return ids;
        }

        private static void AddAgentParameters(ParameterCollection parameters, string AgentID)
        {
            if (string.IsNullOrEmpty(AgentID))
                return;

            List<string> ids = SplitAgentIds(AgentID);
            for (int i = 0; i < ids.Count; i++)
                parameters.Add("agent" + i.ToString(CultureInfo.InvariantCulture), ids[i]);
        }
    }
}
