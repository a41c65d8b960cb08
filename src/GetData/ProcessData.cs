using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CalreRio.Portals.Data.GetData
{
    /// <summary>
    /// Class with helper functions used to call Business Central
    /// </summary>
    public class ProcessData
    {
        #region Declarations

        //This is for the OData calls
        const string baseODataURL = "{baseURL}/ODataV4/{serviceName}_{procedureName}";
        #endregion

        #region CallBusinessCentralWS

        /// <summary>
        /// Method used to make a REST call to BC
        /// </summary>
        /// <param name="clientConfig"></param>
        /// <param name="stringContent"></param>
        /// <param name="serviceName"></param>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        public static async Task<string> CallBusinessCentralWS(ClientConfig clientConfig, StringContent stringContent, string serviceName, string procedureName)
        {
            Uri uri = new Uri(baseODataURL.Replace("{baseURL}", clientConfig.BaseURL).Replace("{serviceName}", serviceName).Replace("{procedureName}", procedureName));
            string returnString;
            // Each call makes its own client (and handler) and response; both are disposed at the end.
            HttpClient client = null;
            HttpResponseMessage response = null;
            // Any exception, whether from token, network or JSON, becomes "ERROR", just as a
            // non-success status does.
            try
            {
                //If the connection with the business central is in 'token' mode, we have to get it first and pass it in the header
                if (clientConfig.NeedsToken)
                {
                    // In token mode a new HttpClient is created on every call and carries a bearer
                    // token fetched each time.
                    client = new HttpClient();

                    //Get the token
                    AuthenticationResult authResult = await GetDataAux.GetAccessToken(clientConfig);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);
                }
                //If the connection with the business central is in 'NTLM' mode, we have to get it first
                else
                {
                    //Decrypt the password for the credentials
                    NetworkCredential myNetworkCredential = new NetworkCredential(clientConfig.Username, GenericMethods.Decrypt(clientConfig.Password, true), clientConfig.Domain);
                    CredentialCache credentials = new CredentialCache
                    {
                        { uri, "NTLM", myNetworkCredential }
                    };

                    // In NTLM mode the credentials are bound to this exact URI, so the handler
                    // authenticates only requests to it.
                    HttpClientHandler handler = new HttpClientHandler()
                    {
                        Credentials = credentials
                    };

                    client = new HttpClient(handler);
                }

                //Add the header
                client.DefaultRequestHeaders.Add("company", clientConfig.CompanyName);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The company header selects the Business Central company the procedure runs
                // against.
                response = await client.PostAsync(uri, stringContent).ConfigureAwait(true);

                if (response.IsSuccessStatusCode)
                {
                    //Get the resulting string
                    returnString = await response.Content.ReadAsStringAsync();
                    // OData unbound actions wrap their return in {"value": ...}, so only that
                    // field is kept.
                    dynamic result = JsonConvert.DeserializeObject(returnString);
                    returnString = result.value;
                    // The service's "-1" reply is mapped to the same "ERROR" sentinel that callers
                    // check.
                    if (returnString == "-1")
                        returnString = "ERROR";
                }
                else
                {
                    returnString = "ERROR";
                }
                return returnString;
            }
            catch (Exception)
            {
                return "ERROR";
            }
            finally
            {
                response?.Dispose();
                client?.Dispose();
            }
        }
        #endregion
    }
}
