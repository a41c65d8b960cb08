/*
 * Tests how settings become runtime configuration: the company prefix and table names from the
 * query helpers, and the extension-mode app id suffixes. It also covers database versus SaaS
 * client configuration, the connection string, and typed conversion of setting strings. The
 * constructor reloads settings for every test instance. Two tests put back the mode or name they
 * changed before asserting.
 */
using System;
using System.Data.SqlClient;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using CalreRio.Portals.Data.Helpers;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Job 25: configuration.</summary>
    public class ConfigurationTests
    {
        public ConfigurationTests() { Settings.Load(); }

        [Fact]
        public void QueryHelpersGiveCompanyPrefixAndTableNames()
        {
            Settings.Set("COMPANY_NAME", "CRONUS Portugal S.A.");
            var helpers = GenericMethods.GetQueryHelpers();
            // Restored before the asserts, so a failing assertion cannot leave the long name in
            // place.
            Settings.Set("COMPANY_NAME", "CRONUS");

            // The dots in the company name become underscores in Item2, so S.A. ends up as S_A_.
            Assert.Equal("CRONUS Portugal S_A_", helpers.Item2);
            Assert.Equal("Utilities Agents Setup", helpers.Item3.GetString("UtilitiesAgentsSetup"));
            Assert.Equal("Utilities Supply", helpers.Item3.GetString("UtilitiesSupply"));
        }

        [Fact]
        public void ExtensionModeNeedsBothAppIdsAndReadsTheExtensionTableNames()
        {
            Settings.Set("Extension Mode", "ON");
            Settings.Set("CalreRio Extension ID", "");
            // With extension mode on and an empty CalreRio Extension ID, no helpers are built at
            // all.
            Assert.Null(GenericMethods.GetQueryHelpers());
            Settings.Set("CalreRio Extension ID", "app-1");
            Settings.Set("Base Application Extension ID", "base-1");
            var helpers = GenericMethods.GetQueryHelpers();
            Settings.Set("Extension Mode", "OFF");

            // Each app id comes back with a leading $, as Item4 and Item5.
            Assert.Equal(("$app-1", "$base-1"), (helpers.Item4, helpers.Item5));
            Assert.Equal("Utilities Contract", helpers.Item3.GetString("UtilitiesContract"));
        }

        [Fact]
        public void ClientConfigIsDatabaseModeUnlessIsSaaSIsSet()
        {
            ClientConfig database = GetDataAux.GetClientConfig();
            Assert.False(database.IsSaaS);
            // Without IsSaaS the configuration carries no base URL.
            Assert.Null(database.BaseURL);

            Settings.Set("AADTenantID", "tenant");
            Settings.Set("AADClientID", "client");
            Settings.Set("AADClientSecret", "secret");
            using (Bc.SaaS())
            {
                ClientConfig saas = GetDataAux.GetClientConfig();
                // The AAD values set above pass into the SaaS configuration, and NeedsToken stays
                // false.
                Assert.Equal((true, false, "CRONUS", "http://127.0.0.1:7048/BC", "CustomerPortal", "AgentsPortal", "portal"),
                    (saas.IsSaaS, saas.NeedsToken, saas.CompanyName, saas.BaseURL, saas.WSCustomerPortal, saas.WSAgentPortal, saas.Username));
                Assert.Equal(("tenant", "client", "secret"), (saas.AadTenantID, saas.AadClientID, saas.AadClientSecret));
            }
        }

        [Fact]
        public void ConnectionStringCarriesTheDecryptedPassword()
        {
            // Parsed back with SqlConnectionStringBuilder so that password, user and data source
            // (in host,port form) can be compared field by field.
            var builder = new SqlConnectionStringBuilder(GenericMethods.GetConnectionString());

            Assert.Equal(("Portal.2026", "portal", "127.0.0.1,14330"), (builder.Password, builder.UserID, builder.DataSource));
            // Decrypt is expected to throw for this input when its second argument is false.
            Assert.ThrowsAny<Exception>(() => GenericMethods.Decrypt("8XNbEzR2N3vLDpAxE30cug==", false));
        }

        [Fact]
        public void ConvertToReadsSettingsAsTheirTypes()
        {
            Assert.Equal(true, "true".ConvertTo(typeof(bool)));
            Assert.Equal(false, "0".ConvertTo(typeof(bool)));
            // A string that is not read as a bool yields null rather than an exception. A bad int
            // further down does throw, and Assert.Throws requires exactly Exception, not a
            // subclass.
            Assert.Null("yes".ConvertTo(typeof(bool)));
            Assert.Equal(42, "42".ConvertTo(typeof(int)));
            Assert.Equal(2.5, "2.5".ConvertTo(typeof(double)));
            // The enum type is expected to come back equal to the plain number 3.
            Assert.Equal(3, "3".ConvertTo(typeof(DayOfWeek)));
            Assert.Throws<Exception>(() => "x".ConvertTo(typeof(int)));
        }
    }
}
