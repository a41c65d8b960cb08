/*
 * Reads the portal's connection settings from the web.config appSettings into a ClientConfig, and
 * gets an app-only access token from the Microsoft identity platform using the configured tenant,
 * client ID and secret. GetClientConfig supplies the ClientConfig that GetAccessToken needs.
 * GetAccessToken returns null when the token service reports an error.
 */
using System;
using Microsoft.Identity.Client;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using CalreRio.Portals.Data.DataTypes;
using System.Web.Configuration;

namespace CalreRio.Portals.Data.GetData
{
    public class GetDataAux
    {
        /// <summary>
        /// GetAccessToken replaces the {tenantId} placeholder with the configured tenant ID, which
        /// gives the v2.0 token endpoint for that tenant.
        /// </summary>
        private const string authority = "https://login.microsoftonline.com/{tenantId}/oauth2/v2.0/token";
        private const string bcAPIURL = "https://api.businesscentral.dynamics.com";

        /// <summary>
        /// When the IsSaaS setting is absent or empty, a default ClientConfig is returned and no
        /// other key is read. Otherwise IsSaaS and NeedsToken go through bool.Parse, which throws
        /// for a missing key or for any text other than true or false (case-insensitive), so
        /// callers must handle that.
        /// </summary>
        public static ClientConfig GetClientConfig()
        {
            if (string.IsNullOrEmpty(WebConfigurationManager.AppSettings["IsSaaS"]))
                return new ClientConfig();

            ClientConfig clientConfig = new ClientConfig
            {
                CompanyName = WebConfigurationManager.AppSettings["COMPANY_NAME"],
                BaseURL = WebConfigurationManager.AppSettings["BaseURL"],
                IsSaaS = bool.Parse(WebConfigurationManager.AppSettings["IsSaaS"]),
                NeedsToken = bool.Parse(WebConfigurationManager.AppSettings["NeedsToken"]),
                AadTenantID = WebConfigurationManager.AppSettings["AADTenantID"],
                AadClientID = WebConfigurationManager.AppSettings["AADClientID"],
                AadClientSecret = WebConfigurationManager.AppSettings["AADClientSecret"],
                Username = WebConfigurationManager.AppSettings["NAVAdminUserName"],
                Password = WebConfigurationManager.AppSettings["NAVAdminPassword"],
                Domain = WebConfigurationManager.AppSettings["NAVAdminDomain"],
                WSCustomerPortal = WebConfigurationManager.AppSettings["WSCustomerPortal"],
                WSAgentPortal = WebConfigurationManager.AppSettings["WSAgentPortal"],
            };

            return clientConfig;
        }

        /// <summary>
        /// Retrieves access token.
        /// </summary>
        /// <returns>Access token.</returns>
        public static async Task<AuthenticationResult> GetAccessToken(ClientConfig clientConfig)
        {
            AuthenticationResult result = null;

            // These ServicePointManager settings are process-wide, so they apply to every later
            // HTTP connection in the application and not only to this token request.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Uri uri = new Uri(authority.Replace("{tenantId}", clientConfig.AadTenantID));
            try
            {
                // A new confidential client is built on every call, and passing true makes the
                // library validate the authority URI.
                IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(clientConfig.AadClientID)
                                                       .WithClientSecret(clientConfig.AadClientSecret)
                                                       .WithAuthority(uri, true).Build();

                // The /.default scope requests the application permissions already granted to this
                // client for the Business Central API, as the client-credentials flow requires.
                var scopes = new string[] { bcAPIURL + "/.default" };

                result = await app.AcquireTokenForClient(scopes).ExecuteAsync();
            }
            catch (MsalServiceException ex)
            {
                var errorMsg = new StringBuilder("Error occurred while retrieving access token");
                errorMsg.AppendLine();
                errorMsg.AppendLine("Error code: " + ex.ErrorCode);
                errorMsg.AppendLine("Error message: " + ex.Message);
            }

            // Null here means the token service raised an MsalServiceException. Exceptions of any
            // other type are not caught and reach the caller.
            return result;
        }
    }
}
