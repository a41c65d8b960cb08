/*
 * Builds the message lists shown for a contract, one variant for agents and one for clients. Each
 * public method picks its data source from the client config. When IsSaaS is set, it posts JSON to
 * a web service and reads parallel tag lists from the Base64-encoded XML reply. Otherwise, it runs
 * the SQL text from GetMessagesData through a SqlDataSource. Any exception in either path is
 * swallowed, and the caller gets an empty list. setLanguage writes countryCode, a static field
 * that every caller in the process shares.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Resources;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using System.Threading.Tasks;
namespace CalreRio.Portals.Data.GetData
{
    public class GetMessages
    {
        /// <summary>
        /// Being static, this holds whichever value setLanguage stored last, for all requests.
        /// </summary>
        public static string countryCode;
        /// <summary>
        /// Each row gets marker strings rather than message text: Message is "Message" when text
        /// exists for the row's source, and MotiveRejection is "MotiveRejection" when a type-2
        /// agent lookup finds text.
        /// </summary>
        public static List<MessagesBean> GetMessagesByContractID_Agents(string ContractID)
        {
            try
            {
                var list = new List<MessagesBean>();
                string motiveRejection = "";
                string bar = "";
                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {
                    // The request carries tipo = true here and false in the clients method, with
                    // the same cntrctId field.
                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(new { cntrctId = ContractID, tipo = true }, Newtonsoft.Json.Formatting.Indented),
                          Encoding.UTF8,
                          "application/json"
                    );
                    // The call runs on the thread pool and the caller blocks on Result; a failure
                    // arrives as an AggregateException and ends in the catch below.
                    var str = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, stringContent, clientConfig.WSCustomerPortal, "GetMessagesData")).Result;
                    // An empty reply or the literal "ERROR" gives an empty list without throwing.
                    if (string.IsNullOrEmpty(str) || str == "ERROR")
                    {
                        return list;
                    }

                    // A reply that is not valid Base64 throws FormatException here, and the catch
                    // turns it into an empty list.
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(str));
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(stream);
                    // These five node lists are paired by index in the loop below, so each record
                    // must contain all five tags. If one list is shorter, Item(i) returns null,
                    // InnerText throws, and the whole result is discarded.
                    var id = xmlDoc.GetElementsByTagName("ID");
                    var messageSource = xmlDoc.GetElementsByTagName("MessageSource");
                    var typeId = xmlDoc.GetElementsByTagName("Tipo_Mensagem_Key");
                    var status = xmlDoc.GetElementsByTagName("Status");
                    var date = xmlDoc.GetElementsByTagName("Data_Envio");

                    for (int i = 0; i < id.Count; i++)
                    {
                        // Both markers are reset for every row so a value from the previous row
                        // cannot carry over.
                        motiveRejection = "";
                        bar = "";
                        if (GenericMethods.getMessagesFromID_Agent(id.Item(i).InnerText, 2) != "")
                            motiveRejection = "MotiveRejection";

                        var Message = string.Empty;
                        // "C" rows are looked up by integer id, so a non-numeric id throws here;
                        // "A" rows use the string lookup with 0.
                        if (messageSource.Item(i).InnerText == "C")
                            if (GenericMethods.getMessagesFromID(Convert.ToInt32(id.Item(i).InnerText)) != "")
                                Message = "Message";

                        if (messageSource.Item(i).InnerText == "A")
                            if (GenericMethods.getMessagesFromID_Agent(id.Item(i).InnerText, 0) != "")
                                Message = "Message";

                        // The separator is set only when both markers are present, for example
                        // Message "Message" and MotiveRejection "MotiveRejection".
                        if (Message != "" && motiveRejection != "") bar = " / ";
                        list.Add(new MessagesBean()
                        {
                            ID = id.Item(i).InnerText,
                            Message = Message,
                            SendDate = DateTime.Parse(date.Item(i).InnerText,
                            System.Globalization.CultureInfo.GetCultureInfo("pt-PT")),
                            Treated = status.Item(i).InnerText,
                            TypeId = typeId.Item(i).InnerText,
                            MotiveRejection = motiveRejection,
                            Bar = bar,
                            MessageEntitySource = messageSource.Item(i).InnerText

                        });
                    }
                }
                else
                {
                    var query = GetMessagesData(ContractID, true);

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query
                    };

                    // The cast depends on SqlDataSource's default DataSet mode, in which Select
                    // returns a DataView.
                    var view = (System.Data.DataView)source.Select(DataSourceSelectArguments.Empty);



                    // This loop applies the same marker rules as the service branch, reading
                    // columns from the query's aliases.
                    foreach (System.Data.DataRowView r in view)
                    {
                        motiveRejection = "";
                        bar = "";
                        if (GenericMethods.getMessagesFromID_Agent(r["ID"].ToString(), 2) != "")
                        {
                            motiveRejection = "MotiveRejection";
                        }
                        var Message = string.Empty;
                        if (r["MessageSource"].ToString() == "C")
                        {
                            if (GenericMethods.getMessagesFromID(Convert.ToInt32(r["ID"])) != "")
                            {
                                Message = "Message";
                            }
                        }

                        if (r["MessageSource"].ToString() == "A")
                        {
                            if (GenericMethods.getMessagesFromID_Agent(r["ID"].ToString(), 0) != "")
                            {
                                Message = "Message";
                            }
                        }

                        if (Message != "" && motiveRejection != "")
                        {
                            bar = " / ";
                        }

                        list.Add(new MessagesBean()
                        {
                            ID = r["ID"].ToString(),
                            Message = Message,
                            SendDate = (DateTime)r["Data_Envio"],
                            Treated = r["Status"].ToString(),
                            TypeId = r["Tipo_Mensagem_Key"].ToString(),
                            MotiveRejection = motiveRejection,
                            Bar = bar,
                            MessageEntitySource = r["MessageSource"].ToString()
                        });
                    }
                }

                return list;
            }
            catch (Exception)
            {
                return new List<MessagesBean>();
            }
        }

        /// <summary>
        /// Unlike the agents list, each row carries a shortened preview of the message text, and
        /// MotiveRejection, Bar and MessageEntitySource are left unset.
        /// </summary>
        public static List<MessagesBean> GetMessagesByContractID_Clients(string ContractID)
        {
            try
            {
                var list = new List<MessagesBean>();
                // A "mc|" prefix is dropped before any lookup, so "mc|C123" is queried as "C123".
                if (ContractID.StartsWith("mc|"))
                {
                    ContractID = ContractID.Remove(0, 3);
                }
                string desc = "";
                int pos = 0;
                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {
                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(new { cntrctId = ContractID, tipo = false }, Newtonsoft.Json.Formatting.Indented),
                          Encoding.UTF8,
                          "application/json"
                    );
                    var str = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, stringContent, clientConfig.WSCustomerPortal, "GetMessagesData")).Result;
                    if (string.IsNullOrEmpty(str) || str == "ERROR")
                    {
                        return list;
                    }

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(str));
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(stream);
                    var messageSource = xmlDoc.GetElementsByTagName("MessageSource");
                    var id = xmlDoc.GetElementsByTagName("ID");
                    var typeId = xmlDoc.GetElementsByTagName("Tipo_Mensagem_Key");
                    var status = xmlDoc.GetElementsByTagName("Status");
                    var date = xmlDoc.GetElementsByTagName("Data_Envio");

                    // The loop count comes from MessageSource, but the other four lists are read
                    // at the same index.
                    for (int i = 0; i < messageSource.Count; i++)
                    {
                        desc = "";
                        pos = 0;
                        // int.Parse throws on a non-numeric ID, which empties the whole result
                        // through the catch.
                        desc = GenericMethods.getMessagesFromID(int.Parse(id.Item(i).InnerText));
                        if (desc != "")
                        {
                            // Text over 50 characters keeps 25, text of 26 to 50 keeps half
                            // (integer division), and text of 25 or fewer is kept whole. For
                            // example, 60 characters give 25, 41 give 20, and 10 give 10.
                            if (desc.Length > 50)
                            {
                                pos = 25;
                            }
                            else
                            {
                                if (desc.Length <= 25)
                                {
                                    pos = desc.Length;
                                }
                                else
                                {
                                    pos = desc.Length / 2;
                                }
                            }

                            // Only shortened text gets the " ..." suffix; a 10-character message
                            // stays unchanged.
                            if (pos != desc.Length)
                            {
                                desc = desc.Substring(0, pos) + " ...";
                            }
                            else
                            {
                                desc = desc.Substring(0, desc.Length);
                            }
                            // The replacement runs after shortening, so a "|" counts as one
                            // character in the cut, and any "|" cut off is never converted.
                            desc = desc.Replace("|", "</br>");
                        }

                        list.Add(new MessagesBean()
                        {
                            ID = id.Item(i).InnerText,
                            Message = desc,
                            SendDate = DateTime.Parse(date.Item(i).InnerText,
                            System.Globalization.CultureInfo.GetCultureInfo("pt-PT")),
                            Treated = status.Item(i).InnerText,
                            TypeId = typeId.Item(i).InnerText,
                        });
                    }
                }
                else
                {
                    desc = string.Empty;
                    pos = 0;
                    var query = GetMessagesData(ContractID, false);

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = query
                    };

                    var view = (System.Data.DataView)source.Select(DataSourceSelectArguments.Empty);

                    foreach (System.Data.DataRowView r in view)
                    {
                        desc = "";
                        pos = 0;

                        // The SQL branch applies the same length rules as the service branch,
                        // fetching the text by the row's integer ID.
                        if (GenericMethods.getMessagesFromID(Convert.ToInt32(r["ID"])) != "")
                        {
                            desc = GenericMethods.getMessagesFromID(Convert.ToInt32(r["ID"]));

                            if (desc.Length > 50)
                            {
                                pos = 25;
                            }
                            else
                            {
                                if (desc.Length <= 25)
                                {
                                    pos = desc.Length;
                                }
                                else
                                {
                                    pos = desc.Length / 2;
                                }
                            }

                            if (pos != desc.Length)
                            {
                                desc = desc.Substring(0, pos) + " ...";
                            }
                            else
                            {
                                // With pos equal to the length, this keeps the full text.
                                desc = desc.Substring(0, pos);
                            }
                            desc = desc.Replace("|", "</br>");
                        }

                        list.Add(new MessagesBean()
                        {
                            ID = r["ID"].ToString(),
                            Message = desc,
                            SendDate = (DateTime)r["Data_Envio"],
                            Treated = r["Status"].ToString(),
                            TypeId = r["Tipo_Mensagem_Key"].ToString(),
                        });
                    }
                }
                return list;
            }
            catch (Exception)
            {
                return new List<MessagesBean>();
            }
        }

        /// <summary>
        /// Returns the SELECT text for a contract's messages, or null when no query helpers are
        /// available. Table names are built as "[" + Item2 + "$" + renamed name + Item4 + "]", with
        /// the name read from Item3 by key.
        /// </summary>
        protected static string GetMessagesData(string ContractID, bool FromAgentsPortal)
        {
            var queryHelpers = GenericMethods.GetQueryHelpers();
            if (queryHelpers == null) return null;
            // A null id becomes empty, and single quotes are doubled so the value stays inside its
            // SQL string literal; for example, A'1 becomes A''1.
            var contractId = (ContractID ?? string.Empty).Replace("'", "''");
            var text = new StringBuilder();
            text.Append(
                "SELECT " +
                "'C' as MessageSource," +
                "CONVERT(varchar, ID) as ID, " +
                "[Change Type] AS Tipo_Mensagem_Key, " +
                "[Accepted] AS Status, " +
                "cast(cast([Creation Date] as date)as datetime) + cast(cast([Creation Time] as time) as datetime) AS Data_Envio " +
                "FROM [" + queryHelpers.Item2 + "$" +
                  GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("CustPortalOperation")) +
                queryHelpers.Item4 + "] ");

            // The agents text unions "C" rows with change type 2 or 3 on Contract No_, and "A"
            // rows from the agents table with change type 4 or 5 on Utilities Contract No_. The
            // column names come from the first SELECT, and UNION drops duplicate rows.
            if (FromAgentsPortal == true)
            {
                text.Append("WHERE " +
                                  "[Contract No_] = ('" + contractId + "') and ([Change Type] = 3 OR [Change Type] = 2) " +
                              "UNION " +
                                  "SELECT " +
                                      "'A' as MessageSource, " +
                                      "[Request No_] as ID," +
                                      "[Change Type] AS Tipo_Mensagem_Key, " +
                                      "[Status]," +
                                      "[Creation Date] AS Data_Envio " +
                                  "FROM " +
                                      "[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("AgentsPortalOperation")) + queryHelpers.Item4 + "] " +
                                  "WHERE " +
                                      "[Utilities Contract No_] = ('" + contractId + "') and ([Change Type] = 5 OR [Change Type] = 4) ");
            }
            else
            {
                // Clients match the contract in either Contract No_ or Multicom Contract No_,
                // limited to change types 2 and 3.
                text.Append("WHERE ([Contract No_] = ('" + contractId + "') OR [Multicom Contract No_] = ('" + contractId + "')) and ([Change Type] = 3 OR [Change Type] = 2) ");
            }

            // The ordering applies to the whole result, including both halves of the union, and
            // puts the newest rows first by the Data_Envio alias.
            text.Append("ORDER BY [Data_Envio] DESC");

            return text.ToString();
        }


        /// <summary>
        /// This only stores the code in the shared static field, replacing any earlier value for
        /// all callers.
        /// </summary>
        public static void setLanguage(string cntrCode)
        {
            countryCode = cntrCode;
        }
    }
}
