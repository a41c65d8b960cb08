using CalreRio.Portals.Data.Account;
using CalreRio.Portals.Data.DataTypes;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 1 and 2, database mode: agent and customer login.</summary>
    public class LoginTests
    {
        public LoginTests()
        {
            Settings.Load();
            Db.Clear("Utilities Agents Setup", "Vendor", "Customer");
        }

        [Fact]
        public void AgentLoginReadsPermissionsAndVendorData()
        {
            Db.Insert("Utilities Agents Setup", "No_", "AG01", "Agents Portal Password", "s3cret", "Allow Check Manage Contracts", 1,
                "Allow Check Commissions", 1, "Mask Other Cust_ Contacts", 1, "Portal Access Level", 2);
            Db.Insert("Vendor", "No_", "AG01", "Name", "Ana & Filhos", "E-Mail", "ana@example.com", "Phone No_", "210000000");

            AgentBean agent = DoLogin.LoginAgent("AG01", "s3cret");

            Assert.Equal("AG01", agent.AgentID);
            Assert.True(agent.AllowCheckManageContracts);
            Assert.True(agent.AllowViewCommission);
            Assert.True(agent.MaskOtherCustContacts);
            Assert.False(agent.AllowCreateClients);
            Assert.Equal((AgentAccessLevel)2, agent.AgentAccessLevel);
            Assert.Equal("ana@example.com", agent.AgentEmail);
            Assert.Equal("Ana &amp; Filhos", agent.AgentName);
            Assert.Null(DoLogin.LoginAgent("AG01", "wrong"));
        }

        [Fact]
        public void CustomerLoginReturnsTheCustomer()
        {
            Db.Insert("Customer", "No_", "C0001", "Name", "Rui Costa", "E-Mail", "rui@example.com", "Phone No_", "910000000",
                "VAT Registration No_", "PT123456789", "Cust_ Portal Password", "pw");

            ClientBean client = DoLogin.Login("C0001", "pw");

            Assert.Equal("Rui Costa", client.ClientName);
            Assert.Equal("rui@example.com", client.ClientEmail);
            Assert.Equal("PT123456789", client.ClientVAT);
            Assert.Null(DoLogin.Login("C0001", "wrong"));
        }
    }
}
