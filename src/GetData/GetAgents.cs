/*
 * Fetches the list of agents as code and name pairs. When the client configuration's IsSaaS flag
 * is set, it posts the filter as JSON to the agent portal web service; otherwise it queries the
 * agents setup table joined to the vendor table in SQL. GetQueryHelpers supplies the table prefix,
 * resource names and suffix, and it must return non-null even for the service path. A null helper
 * tuple, an empty or "ERROR" reply, or any exception each yield an empty list, so callers cannot
 * tell a failure from having no agents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using CalreRio.Portals.WebServices.WSCalreRioAgentsWebPortal;
using System.Linq;
using System.Resources;
using System.Text;
using System.IO;
using System.Xml;
using CalreRio.Portals.Data.GetData;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO.Compression;

namespace CalreRio.Portals.Data.GetData
{
    public static class GetAgents
    {
        /// <summary>
        /// On the SQL path, filter is a comma-separated list of agent codes, optionally
        /// single-quoted, and null or empty means all agents. The service path sends it unchanged
        /// as the "filter" JSON property.
        /// </summary>
        public static List<AgentBean> getAgents(string filter)
        {
            List<AgentBean> l = null;

            try
            {
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                {
                    return new List<AgentBean>() { };
                }

                ClientConfig ccfg = GetDataAux.GetClientConfig();

                if (ccfg.IsSaaS)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { filter }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    // .Result blocks until the call completes. Any reply other than empty or
                    // "ERROR" is decoded from Base64 and loaded as XML, and a malformed reply
                    // throws into the catch.
                    var sWSReturn = Task.Run(() => ProcessData.CallBusinessCentralWS(ccfg, content, ccfg.WSAgentPortal, "FxGetAgents")).Result;
                    if (string.IsNullOrEmpty(sWSReturn) || sWSReturn == "ERROR")
                    {
                        return new List<AgentBean>() { };
                    }
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(sWSReturn));

                    XmlDocument document = new XmlDocument();
                    document.Load(stream);

                    // Codes and names are paired by position across the whole document, so the
                    // i-th Code element goes with the i-th Name element. With fewer Name elements,
                    // Item(i) returns null, the access throws, and the catch returns an empty
                    // list.
                    XmlNodeList nodesCode = document.GetElementsByTagName("Code");
                    XmlNodeList nodesName = document.GetElementsByTagName("Name");

                    l = new List<AgentBean>();
                    for (int i = 0; i < nodesCode.Count; i++)
                    {
                        l.Add(new AgentBean()
                        {
                            AgentID = nodesCode.Item(i).InnerText,
                            AgentName = nodesName.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder commandText = new StringBuilder();
                    // Each code is trimmed of spaces and then of single quotes, so "'A1', 'B2'"
                    // gives A1 and B2, and comodin becomes WHERE AgentsSetup.[No_] IN
                    // (@agent0,@agent1).
                    List<string> agentCodes = string.IsNullOrEmpty(filter) ? new List<string>() : filter.Split(',').Select(code => code.Trim().Trim('\'')).ToList();
                    string comodin = agentCodes.Count == 0 ? " " : " WHERE AgentsSetup.[No_] IN (" + string.Join(",", agentCodes.Select((code, index) => "@agent" + index)) + ")";
                    // Each table name is built as [company prefix$resource table name suffix],
                    // where the suffix is "$" plus the extension ID in extension mode and empty
                    // otherwise. Any '.' or '/' in the resource value becomes '_'.
                    commandText.Append($@"SELECT 
                                    AgentsSetup.[No_] AS Code
	                                ,Vendor.[Name] AS Name
                                    FROM 
                                    [{queryHelpers.Item2}${ GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesAgentsSetup"))}{ queryHelpers.Item4}] AS AgentsSetup
                                    INNER JOIN [{queryHelpers.Item2}${ GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Vendor"))}{ queryHelpers.Item4}] AS Vendor
                                    ON AgentsSetup.[No_] = Vendor.[No_]" + comodin);


                    SqlDataSource ds = new SqlDataSource()
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = commandText.ToString()
                    };
                    // Each placeholder @agentN gets the code at the same index, so the codes reach
                    // SQL Server as parameter values and not as part of the command text.
                    for (int i = 0; i < agentCodes.Count; i++)
                    {
                        ds.SelectParameters.Add("agent" + i, agentCodes[i]);
                    }

                    DataView view = (DataView)ds.Select(DataSourceSelectArguments.Empty);
                    l = new List<AgentBean>();
                    foreach (DataRowView dr in view)
                    {
                        // The as string cast turns a DBNull column into null instead of throwing.
                        l.Add(new AgentBean()
                        {
                            AgentID = dr["Code"] as string,
                            AgentName = dr["Name"] as string
                        });
                    }
                }



                return l;
            }
            catch (Exception)
            {
                return new List<AgentBean>() { };
            }
        }
    }
}
