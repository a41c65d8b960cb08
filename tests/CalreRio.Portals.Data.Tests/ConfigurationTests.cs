using CalreRio.Portals.Data.Helpers;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    public class ConfigurationTests
    {
        public ConfigurationTests() { Settings.Load(); }

        [Fact]
        public void QueryHelpersGiveCompanyPrefixAndTableNames()
        {
            Settings.Set("COMPANY_NAME", "CRONUS Portugal S.A.");
            var helpers = GenericMethods.GetQueryHelpers();
            Settings.Set("COMPANY_NAME", "CRONUS");

            Assert.Equal("CRONUS Portugal S_A_", helpers.Item2);
            Assert.Equal("Utilities Agents Setup", helpers.Item3.GetString("UtilitiesAgentsSetup"));
            Assert.Equal("Utilities Supply", helpers.Item3.GetString("UtilitiesSupply"));
        }
    }
}
