namespace CalreRio.Portals.Data.DataTypes
{
    /// <summary>
    /// This class encapsulates the configuration that is used by the portal
    /// to connect to the DB (BC) and get the additional info needed...
    /// </summary>
    public class ClientConfig
    {
        /// <summary>
        /// Client config code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// true if it's a saas
        /// </summary>
        public bool IsSaaS { get; set; }

        /// <summary>
        /// The company name
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Base url of business central
        /// </summary>
        public string BaseURL { get; set; }

        /// <summary>
        /// The client id used by the APP to authenticate using OAUTH
        /// </summary>
        public string AadClientID { get; set; }

        /// <summary>
        /// The client secret used by the APP to authenticate using OAUTH
        /// </summary>
        public string AadClientSecret { get; set; }

        /// <summary>
        /// The tenant id to be used when authenticating with OAUTH
        /// </summary>
        public string AadTenantID { get; set; }

        /// <summary>
        /// The username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// The custommer portal webservice name that the portal will use
        /// </summary>
        public string WSCustomerPortal { get; set; }

        /// <summary>
        /// The agent portal webservice name that the portal will use
        /// </summary>
        public string WSAgentPortal { get; set; }

        /// <summary>
        /// true if calls to business central authenticate with a token instead of NTLM
        /// </summary>
        public bool NeedsToken { get; set; }

        /// <summary>
        /// Init
        /// </summary>
        public ClientConfig()
        {
            // Defaults to direct SQL access. IsSaaS must be set to route calls through the
            // Business Central web services.
            IsSaaS = false;
        }
    }
}
