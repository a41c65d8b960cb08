/*
 * Provides configuration and data-access helpers. Decrypt turns Base64 TripleDES cipher text from
 * configuration into plain text, and GetConnectionString and both message lookups use it for
 * stored passwords. The message lookups choose by the client configuration's IsSaaS flag between a
 * JSON call through ProcessData and a web-service proxy that signs in with admin credentials from
 * app settings. GetQueryHelpers and RenameSqlObject produce the company prefix, extension suffixes
 * and table-name resources that query builders such as GetAgents put into SQL table names, and
 * ConvertTo parses configuration strings into typed values.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Configuration;
using System.Data.SqlClient;
using CalreRio.Portals.WebServices.WSCalreRioWebPortal;
using System.Web.Security;
using System.Net;
using System.Web.UI.WebControls;
using CalreRio.Portals.WebServices.WSCalreRioAgentsWebPortal;
using Newtonsoft.Json;
using System.Xml;
using System.Net.Http;
using System.IO.Compression;

namespace CalreRio.Portals.Data.Helpers
{
    public static class GenericMethods
    {
        /// <summary>
        /// Reverses TripleDES encryption in ECB mode with PKCS7 padding. With useHashing, the key
        /// is the 16-byte MD5 digest of the key string's UTF-8 bytes; without it, the raw bytes are
        /// the key and must be a valid TripleDES key length, or setting Key throws. Input that is
        /// not Base64 throws, and input encrypted under another key usually fails the padding check
        /// with a CryptographicException.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            string securityKey = "YOUR_SECURITY_KEY";
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(securityKey));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(securityKey);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return UTF8Encoding.UTF8.GetString(resultArray);

        }
        /// <summary>
        /// Returns the "navision" connection string with its encrypted Password value replaced by
        /// the decrypted one. The search for "Password=" is case-sensitive, so "password=" counts
        /// as absent, and a missing "navision" entry makes the first property access throw.
        /// </summary>
        public static string GetConnectionString()
        {
            ///Buscar la clave encriptada de la BD de Navision/BusinessCentral
            ConnectionStringSettings connectionStringSettings = ConfigurationManager.ConnectionStrings["navision"];
            string connString = connectionStringSettings.ConnectionString;
            string encryptPassword = null;
            if (connString.LastIndexOf("Password=") >= 0)
            {
                // The text after the last "Password=" (9 characters), up to the next ";", is the
                // cipher text (Base64 holds no ";"). With no Password entry, null reaches Decrypt
                // and FromBase64String throws.
                encryptPassword = connString.Substring(connString.LastIndexOf("Password=") + 9).Split(';')[0];
            }

            // The builder parses the same configured string, and setting Password overwrites the
            // cipher text. The builder regenerates the returned string, so key names and their
            // order can differ from the configured text.
            SqlConnectionStringBuilder csBuilder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["navision"].ConnectionString);
            csBuilder.Password = GenericMethods.Decrypt(encryptPassword, true);

            return csBuilder.ConnectionString;
        }

        /// <summary>
        /// But an ID, and this method will return three messages, Message, Text and Explanation
        /// </summary>
        /// <param name="ID">ID of the message to seacrh</param>
        /// <returns>string with tree messages separated by space, Message, Text and Explanation</returns>
        public static string getMessagesFromID(int ID)
        {
            ClientConfig ccfg = GetDataAux.GetClientConfig();

            if (ccfg.IsSaaS)
            {
                var content = new StringContent(JsonConvert.SerializeObject(new { ID }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                return Task.Run(() => ProcessData.CallBusinessCentralWS(ccfg, content, ccfg.WSCustomerPortal, "FxGetMessageByID")).Result;
            }
            else
            {
                string sPassword = ConfigurationManager.AppSettings["NAVAdminPassword"];
                string sPwdDecript = GenericMethods.Decrypt(sPassword, true);

                WSCalreRioWebPortal ws = new WSCalreRioWebPortal();
                ws.Url = System.Configuration.ConfigurationManager.AppSettings["WSCalreRioWebPortal"];
                ws.UseDefaultCredentials = false;
                ws.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["NAVAdminUserName"], sPwdDecript, ConfigurationManager.AppSettings["NAVAdminDomain"]);
                return ws.FxGetMessageByID(ID);
            }
        }
        /// <summary>
        /// Follows the pattern of getMessagesFromID, but sends a string ID plus source. It targets
        /// the agent portal endpoint in SaaS mode and the agents web-service URL otherwise.
        /// </summary>
        public static string getMessagesFromID_Agent(string ID, int source)
        {
            ClientConfig ccfg = GetDataAux.GetClientConfig();

            if (ccfg.IsSaaS)
            {
                var content = new StringContent(JsonConvert.SerializeObject(new { ID, source }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                return Task.Run(() => ProcessData.CallBusinessCentralWS(ccfg, content, ccfg.WSAgentPortal, "FxGetMessageByID")).Result;
            }
            else
            {
                string sPassword = ConfigurationManager.AppSettings["NAVAdminPassword"];
                string sPwdDecript = GenericMethods.Decrypt(sPassword, true);

                WSCalreRioAgentsWebPortal ws = new WSCalreRioAgentsWebPortal();
                ws.Url = System.Configuration.ConfigurationManager.AppSettings["WSCalreRioAgentsWebPortal"];
                ws.UseDefaultCredentials = false;
                ws.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["NAVAdminUserName"], sPwdDecript, ConfigurationManager.AppSettings["NAVAdminDomain"]);
                return ws.FxGetMessageByID(ID, source);
            }
        }

        /// <summary>
        /// Method to connect with the NAV/BC web service and returns all the complemntary methhod to be use in the query
        /// </summary>
        /// <returns>List with the values to complete the query</returns>
        public static Tuple<string, string, ResourceManager, string, string> GetQueryHelpers()
        {
            string sExtMode = System.Configuration.ConfigurationManager.AppSettings["Extension Mode"];
            string sTableEmpPrefix = RenameSqlObject(System.Configuration.ConfigurationManager.AppSettings["COMPANY_NAME"]);
            ResourceManager newRm = null;
            string sCalreRioAppIDExt = null;
            string sBaseAppIDExt = null;
            if (sExtMode == "ON")
            {
                sCalreRioAppIDExt = ConfigurationManager.AppSettings["CalreRio Extension ID"];
                sBaseAppIDExt = ConfigurationManager.AppSettings["Base Application Extension ID"];

                if (sCalreRioAppIDExt == "" || sBaseAppIDExt == "")
                {
                    return null;
                }
                //Generar Nombre de las tabla añadiendo el ID de la App y del Responsable de la Aplicación 
                sCalreRioAppIDExt = "$" + sCalreRioAppIDExt;
                sBaseAppIDExt = "$" + sBaseAppIDExt;

                newRm = new System.Resources.ResourceManager("CalreRio.Portals.Data.Resources.TableNames.Ext",
                                System.Reflection.Assembly.GetExecutingAssembly());
            }
            else
            {
                newRm = new System.Resources.ResourceManager("CalreRio.Portals.Data.Resources.TableNames",
                                System.Reflection.Assembly.GetExecutingAssembly());
            }


            return new Tuple<string, string, ResourceManager, string, string>(sExtMode, sTableEmpPrefix, newRm, sCalreRioAppIDExt, sBaseAppIDExt);
        }

        /// <summary>
        /// Method to convert Table name from Business Central to SQL Server Name
        /// </summary>
        public static string RenameSqlObject(this string pObject)
        {
            pObject = pObject.Replace('.', '_');
            pObject = pObject.Replace('/', '_'); //Enviroment name import
            return pObject;
        }

        /// <summary>
        /// Bool accepts true/false text or an integer, and any nonzero integer is true, so "1"
        /// gives true and "0" gives false. Anything else falls through to null. Double and int try
        /// the current culture first, then the invariant culture, whose Parse throws on failure.
        /// Enum targets return a boxed int, not the enum type, so "2" gives 2, and other types go
        /// through Convert.ChangeType.
        /// </summary>
        public static object ConvertTo(this string KeyValue, Type type)
        {
            try
            {
                if (type == typeof(bool))
                {
                    if (bool.TryParse(KeyValue, out bool value)) return Convert.ChangeType(value, type);
                    if (int.TryParse(KeyValue, out int valueInt)) return Convert.ChangeType(valueInt, type);
                }
                else if (type == typeof(double))
                {
                    if (double.TryParse(KeyValue, out double value)) return Convert.ChangeType(value, type);
                    return double.Parse(KeyValue, System.Globalization.CultureInfo.InvariantCulture);

                }
                else if (type == typeof(int))
                {
                    if (int.TryParse(KeyValue, out int value)) return Convert.ChangeType(value, type);
                    return int.Parse(KeyValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (type == typeof(string))
                {
                    return Convert.ChangeType(KeyValue, typeof(string));
                }
                else if (type.BaseType == typeof(Enum))
                {
                    return Convert.ChangeType(KeyValue, typeof(int));
                }
                else
                {
                    return Convert.ChangeType(KeyValue, type);
                }
                return null;
            }

            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the message, so the original
                // exception type and stack trace are not kept.
                throw new Exception(ex.Message);
            }
        }




    }
}
