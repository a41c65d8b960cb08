/*
 * Fetches downloadable document lists and the upload size limit for the agents portal, and picks
 * the data source on each call from GetDataAux.GetClientConfig. In SaaS mode it calls a Business
 * Central web service through ProcessData.CallBusinessCentralWS and parses the Base64-encoded XML
 * reply. Otherwise it runs a SQL query against a table whose name is built from
 * GenericMethods.GetQueryHelpers. Each data method catches every exception and returns an empty
 * list or 0 instead. Two content-type helpers map a file extension first to a representative
 * extension and then to a MIME type.
 */
using CalreRio.Portals.Data.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using CalreRio.Portals.Data.DataTypes;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CalreRio.Portals.Data.GetData
{
    public static class GetDocuments
    {
        /// <summary>
        /// Returns the utility templates marked as available on the agents portal. A null helper
        /// tuple, an empty or ERROR service reply and any exception all produce an empty list, so
        /// an empty result cannot be told apart from a failure.
        /// </summary>
        public static List<DocumentBean> GetUtilitiesDocument()
        {
            try
            {
                List<DocumentBean> lstDocumentBean = null;
                // Item2, Item3 and Item4 of the tuple form the table name in the SQL branch. The
                // tuple is fetched before the mode check, so a null tuple returns an empty list
                // even in SaaS mode.
                Tuple<string, string, System.Resources.ResourceManager, string, string> helpers = GenericMethods.GetQueryHelpers();

                if (helpers == null)
                    return new List<DocumentBean>();

                // The configuration is read again from appSettings on every call. A bad IsSaaS or
                // NeedsToken value throws here and ends in the empty-list catch.
                ClientConfig clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {
                    // This service call needs no request body, so empty content is sent.
                    StringContent jsonContent = new StringContent(string.Empty);
                    // Task.Run moves the async call onto a pool thread, so blocking on Result does
                    // not wait on the request's synchronization context. A fault surfaces as an
                    // AggregateException and is caught below.
                    string responseJSON = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, jsonContent, clientConfig.WSAgentPortal, "GetUtilitiesDocument")).Result;
                    if (string.IsNullOrEmpty(responseJSON) || responseJSON == "ERROR")
                        return new List<DocumentBean>();

                    // The reply is Base64 text wrapping an XML document. Invalid Base64 or invalid
                    // XML throws and ends in the empty-list catch.
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(responseJSON));
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(stream);

                    // GetElementsByTagName matches at any depth, and the five lists are paired
                    // purely by position, so record i takes the i-th Code, Name, Description,
                    // Extension and MESSAGE. Any other element with one of these names anywhere in
                    // the reply shifts the pairing.
                    XmlNodeList cNodeList = xmlDocument.GetElementsByTagName("Code");
                    XmlNodeList cNameList = xmlDocument.GetElementsByTagName("Name");
                    XmlNodeList cDescriptionList = xmlDocument.GetElementsByTagName("Description");
                    XmlNodeList cExtensionList = xmlDocument.GetElementsByTagName("Extension");
                    XmlNodeList cMessageList = xmlDocument.GetElementsByTagName("MESSAGE");

                    lstDocumentBean = new List<DocumentBean>();

                    // The count of Code nodes drives the loop. If another list is shorter, Item(i)
                    // returns null and the InnerText access throws, so three Code elements with
                    // only two Name elements yield no documents at all.
                    for (int i = 0; i < cNodeList.Count; i++)
                    {
                        lstDocumentBean.Add(new DocumentBean
                        {
                            Code = cNodeList.Item(i).InnerText,
                            Name = cNameList.Item(i).InnerText,
                            Description = cDescriptionList.Item(i).InnerText,
                            Download = cMessageList.Item(i).InnerText,
                            Extension = cExtensionList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    // The table name is Item2, a dollar sign, the UtilitiesDocumentSetup resource
                    // string passed through RenameSqlObject, then Item4, all inside one pair of
                    // brackets. The CASE yields the fixed download label when a template exists,
                    // and the WHERE keeps only such rows, so MESSAGE is never blank in the result.
                    StringBuilder sSQL = new StringBuilder();
                    sSQL.Append
                    (@"
                                 SELECT 
                                  [Code] AS [Code]
                                 ,[Template File Name] AS Name
                                 ,[Description] AS Description
								 ,[Blob Extension] AS Extension
								 ,CASE WHEN [Template] is not null AND ISNULL([Template File Name], '') <> '' THEN 'Descarregar' ELSE '' END AS MESSAGE
                                 FROM
                                     [" + helpers.Item2 + "$" + GenericMethods.RenameSqlObject(helpers.Item3.GetString("UtilitiesDocumentSetup")) + helpers.Item4 + @"] 
								 WHERE [Available on Agents Portal] = 1 AND [Template] is not null AND ISNULL([Template File Name], '') <> ''"
                    );

                    SqlDataSource data = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sSQL.ToString()
                    };

                    // With its default mode, SqlDataSource.Select returns a DataView, which this
                    // cast relies on.
                    DataView dataView = (DataView)data.Select(DataSourceSelectArguments.Empty);

                    lstDocumentBean = new List<DocumentBean>();
                    foreach (DataRowView d in dataView)
                    {
                        // The as string casts give null for DBNull values. The column is selected
                        // as MESSAGE but read as Message, and DataRow name lookup falls back to a
                        // case-insensitive match, so the read still resolves.
                        lstDocumentBean.Add
                        (
                           new DocumentBean
                           {
                               Code = d["Code"] as string,
                               Name = d["Name"] as string,
                               Description = d["Description"] as string,
                               Download = d["Message"] as string,
                               Extension = d["Extension"] as string
                           }
                        );
                    }
                }

                return lstDocumentBean;
            }
            catch (Exception)
            {
                return new List<DocumentBean>();
            }
        }

        /// <summary>
        /// Returns the documents attached to one contract. In SaaS mode the ID travels in an
        /// indented JSON body under the key companyName, so for C001 the body is an object holding
        /// companyName with the value C001.
        /// </summary>
        public static List<DocumentBean> GetContractDocument(string contractID)
        {
            try
            {
                List<DocumentBean> lstDocumentBean = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> helpers = GenericMethods.GetQueryHelpers();

                if (helpers == null)
                    return new List<DocumentBean>();

                ClientConfig clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {
                    StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(new { companyName = contractID }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    string responseJSON = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, jsonContent, clientConfig.WSAgentPortal, "GetContractDocument")).Result;
                    if (string.IsNullOrEmpty(responseJSON) || responseJSON == "ERROR")
                        return new List<DocumentBean>();

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(responseJSON));
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(stream);

                    XmlNodeList cNodeList = xmlDocument.GetElementsByTagName("Code");
                    XmlNodeList cNameList = xmlDocument.GetElementsByTagName("Name");
                    XmlNodeList cDescriptionList = xmlDocument.GetElementsByTagName("Description");
                    XmlNodeList cExtensionList = xmlDocument.GetElementsByTagName("Extension");
                    XmlNodeList cMessageList = xmlDocument.GetElementsByTagName("MESSAGE");

                    lstDocumentBean = new List<DocumentBean>();

                    for (int i = 0; i < cNodeList.Count; i++)
                    {
                        lstDocumentBean.Add(new DocumentBean
                        {
                            Code = cNodeList.Item(i).InnerText,
                            Name = cNameList.Item(i).InnerText,
                            Description = cDescriptionList.Item(i).InnerText,
                            Download = cMessageList.Item(i).InnerText,
                            Extension = cExtensionList.Item(i).InnerText
                        });
                    }
                }
                else
                {
                    StringBuilder sSQL = new StringBuilder();
                    // Document ID is cast to text because the reader below uses as string, which
                    // yields null for any value that is not a string.
                    sSQL.Append
                    (@"
                                 SELECT 
                                  CAST([Document ID] AS VARCHAR(4)) AS [Code]
                                 ,[Document Name] AS Name
                                 ,[Document Note] AS Description
								 ,[Document Extension] AS Extension
								 ,CASE WHEN [Document] is not null AND ISNULL([Document Name], '') <> '' THEN 'Descarregar' ELSE '' END AS MESSAGE
                                 FROM
                                     [" + helpers.Item2 + "$" + GenericMethods.RenameSqlObject(helpers.Item3.GetString("UtilitiesContractDocuments")) + helpers.Item4 + @"] 
								 WHERE [Contract No_] = @contractID AND [Document] is not null AND ISNULL([Document Name], '') <> '' "
                    );

                    SqlDataSource data = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sSQL.ToString()
                    };
                    // The contract ID is bound as a parameter rather than concatenated into the
                    // SQL. With ConvertEmptyStringToNull off, an empty ID is sent as an empty
                    // string instead of NULL.
                    data.SelectParameters.Add(new Parameter("contractID", TypeCode.String, contractID) { ConvertEmptyStringToNull = false });

                    DataView dataView = (DataView)data.Select(DataSourceSelectArguments.Empty);

                    lstDocumentBean = new List<DocumentBean>();
                    foreach (DataRowView d in dataView)
                    {
                        lstDocumentBean.Add
                        (
                           new DocumentBean
                           {
                               Code = d["Code"] as string,
                               Name = d["Name"] as string,
                               Description = d["Description"] as string,
                               Download = d["Message"] as string,
                               Extension = d["Extension"] as string
                           }
                        );
                    }
                }

                return lstDocumentBean;
            }
            catch (Exception)
            {
                return new List<DocumentBean>();
            }
        }

        /// <summary>
        /// Follows the same shape as GetContractDocument and uses the same contracts table and the
        /// same service method, with the adhesion ID as the contract number. Each DocumentBean also
        /// carries the document content as Base64 text in Template.
        /// </summary>
        public static List<DocumentBean> GetAdhesionDocument(string adhesionID)
        {
            try
            {
                List<DocumentBean> lstDocumentBean = null;
                Tuple<string, string, System.Resources.ResourceManager, string, string> helpers = GenericMethods.GetQueryHelpers();

                if (helpers == null)
                    return new List<DocumentBean>();

                ClientConfig clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {
                    StringContent jsonContent = new StringContent(JsonConvert.SerializeObject(new { companyName = adhesionID }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    string responseJSON = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, jsonContent, clientConfig.WSAgentPortal, "GetContractDocument")).Result;
                    if (string.IsNullOrEmpty(responseJSON) || responseJSON == "ERROR")
                        return new List<DocumentBean>();

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(responseJSON));
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(stream);

                    XmlNodeList cNodeList = xmlDocument.GetElementsByTagName("Code");
                    XmlNodeList cNameList = xmlDocument.GetElementsByTagName("Name");
                    XmlNodeList cDescriptionList = xmlDocument.GetElementsByTagName("Description");
                    XmlNodeList cExtensionList = xmlDocument.GetElementsByTagName("Extension");
                    // Template elements join the positional pairing, so each record must also
                    // carry a Template element, or the call returns an empty list.
                    XmlNodeList cTemplateList = xmlDocument.GetElementsByTagName("Template");
                    XmlNodeList cMessageList = xmlDocument.GetElementsByTagName("MESSAGE");

                    lstDocumentBean = new List<DocumentBean>();
                    for (int i = 0; i < cNodeList.Count; i++)
                    {
                        lstDocumentBean.Add(new DocumentBean
                        {
                            Code = cNodeList.Item(i).InnerText,
                            Name = cNameList.Item(i).InnerText,
                            Description = cDescriptionList.Item(i).InnerText,
                            Download = cMessageList.Item(i).InnerText,
                            Extension = cExtensionList.Item(i).InnerText,
                            Template = cTemplateList.Item(i).InnerText
                        });                           
                    }
                }
                else
                {
                    StringBuilder sSQL = new StringBuilder();
                    sSQL.Append
                    (@"
                                 SELECT 
                                  CAST([Document ID] AS VARCHAR(4)) AS [Code]
                                 ,[Document Name] AS Name
                                 ,[Document Note] AS Description
								 ,[Document Extension] AS Extension
                                 ,[Document] AS Template
								 ,CASE WHEN [Document] is not null AND ISNULL([Document Name], '') <> '' THEN 'Descarregar' ELSE '' END AS MESSAGE
                                 FROM
                                     [" + helpers.Item2 + "$" + GenericMethods.RenameSqlObject(helpers.Item3.GetString("UtilitiesContractDocuments")) + helpers.Item4 + @"] 
								 WHERE [Contract No_] = @adhesionID AND [Document] is not null AND ISNULL([Document Name], '') <> '' 
                                        "
                    );

                    SqlDataSource data = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sSQL.ToString()
                    };
                    data.SelectParameters.Add(new Parameter("adhesionID", TypeCode.String, adhesionID) { ConvertEmptyStringToNull = false });

                    DataView dataView = (DataView)data.Select(DataSourceSelectArguments.Empty);

                    lstDocumentBean = new List<DocumentBean>();
                    foreach (DataRowView d in dataView)
                    {
                        // The WHERE clause excludes rows whose Document is null, so facContent
                        // holds the binary content, and Convert.ToBase64String turns it into text
                        // for Template. A value that is not a byte array would give null here,
                        // making the conversion throw and ending in the empty-list catch.
                        byte[] facContent = d["Template"] as byte[];

                        lstDocumentBean.Add
                        (
                           new DocumentBean
                           {
                               Code = d["Code"] as string,
                               Name = d["Name"] as string,
                               Description = d["Description"] as string,
                               Download = d["Message"] as string,
                               Extension = d["Extension"] as string,
                               Template = Convert.ToBase64String(facContent)
                           }
                        );
                    }
                }

                return lstDocumentBean;
            }
            catch (Exception)
            {
                return new List<DocumentBean>();
            }
        }

        /// <summary>
        /// Returns the maximum upload file size from the agents portal setup. It returns 0 when the
        /// helpers are missing, the reply is empty or ERROR, no size is present, or anything
        /// throws.
        /// </summary>
        public static int GetDocumentMaxSize()
        {
            try
            {
                Tuple<string, string, System.Resources.ResourceManager, string, string> helpers = GenericMethods.GetQueryHelpers();

                if (helpers == null)
                    return 0;

                ClientConfig clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {
                    StringContent jsonContent = new StringContent(string.Empty);
                    string responseJSON = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, jsonContent, clientConfig.WSAgentPortal, "GetDocumentMaxSize")).Result;
                    if (string.IsNullOrEmpty(responseJSON) || responseJSON == "ERROR")
                        return 0;

                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(responseJSON));
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(stream);

                    // Only the first Size element is read. Empty text gives 0, a Size of 2048
                    // returns 2048, and non-numeric text makes int.Parse throw, which the catch
                    // turns into 0.
                    if (xmlDocument.GetElementsByTagName("Size").Count == 0)
                        return 0;

                    return xmlDocument.GetElementsByTagName("Size").Item(0).InnerText == "" ? 0 : int.Parse(xmlDocument.GetElementsByTagName("Size").Item(0).InnerText);
                }
                else
                {
                    // This query has no WHERE clause, so the whole setup table is read and only
                    // its first row is used.
                    StringBuilder sSQL = new StringBuilder();
                    sSQL.Append
                    (@"
                                 SELECT 
                                  [Max_ Upload File Size] AS Size
                                 FROM
                                     [" + helpers.Item2 + "$" + GenericMethods.RenameSqlObject(helpers.Item3.GetString("AgentsPortalSetup")) + helpers.Item4 + @"] "
                    );

                    SqlDataSource data = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = sSQL.ToString()
                    };

                    DataView dataView = (DataView)data.Select(DataSourceSelectArguments.Empty);

                    int maxSize = 0;

                    // When the setup table is empty, maxSize stays at 0.
                    if (dataView.Table.Rows.Count > 0)
                    {
                        DataRow dr = dataView.Table.Rows[0];
                        // A NULL size becomes an empty string through DBNull.ToString.
                        // Convert.ToInt32 rejects an empty string, so the method then returns 0
                        // through the catch.
                        maxSize = Convert.ToInt32(dr["Size"].ToString());
                    }

                    return maxSize;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps a file extension, given without a leading dot and in any case, to a MIME type by
        /// first folding it to a family representative. For example, XLS becomes xls, then xlsx,
        /// then application/vnd.ms-excel, and bmp becomes jpeg and so image/jpeg. A .pdf with its
        /// dot matches nothing and gets application/octet-stream. A null DocType throws from
        /// ToLower, and this method has no catch.
        /// </summary>
        public static string getDocumentContentType(string DocType)
        {
            string content = string.Empty;
            string relativeExt = getRelativeExtension(DocType.ToLower());
            // png and mpeg belong to no family, so they reach the switch unchanged and still hit
            // their own cases. Any other unknown extension falls to the default.
            switch (relativeExt)
            {
                case "xlsx":
                    content = "application/vnd.ms-excel";
                    break;
                case "docx":
                    content = "application/msword";
                    break;
                case "pdf":
                    content = "application/pdf";
                    break;
                case "zip":
                    content = "application/zip";
                    break;
                case "txt":
                    content = "text/plain";
                    break;
                case "jpeg":
                    content = "image/jpeg";
                    break;
                case "png":
                    content = "image/png";
                    break;
                case "pptx":
                    content = "application/vnd.ms-powerpoint";
                    break;
                case "mp4":
                    content = "video/mp4";
                    break;
                case "mpeg":
                    content = "video/mpeg";
                    break;
                default:
                    content = "application/octet-stream";
                    break;
            }
            return content;
        }

        /// <summary>
        /// Returns a representative extension for whichever list contains DocType, or DocType
        /// unchanged when no list does. No extension appears in two lists, so the order of the
        /// checks does not change the result. Matching is exact and case-sensitive, which is why
        /// the caller lowercases first.
        /// </summary>
        private static string getRelativeExtension(string DocType)
        {
            string Result = DocType;
            string[] excelExtensions = { "xlsx", "xls", "xlsm", "xlsm", "xlsb", "ods", "csv" };
            string[] wordExtensions = { "docx", "docm", "dotx", "doc", "dotm", "dot", "odt" };
            string[] pptExtensions = { "odp", "pps", "ppsm", "ppsx", "ppt", "pptm", "pptx" };
            string[] pdfExtensions = { "pdf" };
            string[] txtExtensions = { "txt", "rtf", "xml" };
            string[] imgExtensions = { "jpeg", "bmp" };
            string[] videoExtensions = { "mp4", "wmv", "mov", "avi", "mkv", "flv" };
            string[] compressedExtensions = { "zip", "rar", "7z" };
            if (excelExtensions.Contains(DocType))
            {
                Result = "xlsx";
            }
            else if (wordExtensions.Contains(DocType))
            {
                Result = "docx";
            }
            else if (pptExtensions.Contains(DocType))
            {
                Result = "pptx";
            }
            else if (pdfExtensions.Contains(DocType))
            {
                Result = "pdf";
            }
            else if (txtExtensions.Contains(DocType))
            {
                Result = "txt";
            }
            else if (imgExtensions.Contains(DocType))
            {
                Result = "jpeg";
            }
            else if (videoExtensions.Contains(DocType))
            {
                Result = "mp4";
            }
            else if (compressedExtensions.Contains(DocType))
            {
                Result = "zip";
            }
            return Result;
        }
    }
}
