/*
 * Exercises agent and customer login in two ways. First the data comes from column-value pairs
 * under table names; then the calls run inside a using block around Bc.SaaS(), with XML given to
 * Bc.Records. Each test checks the fields copied onto the returned bean. It also checks that a
 * wrong or empty credential yields null rather than an exception.
 */
using CalreRio.Portals.Data.Account;
using CalreRio.Portals.Data.DataTypes;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 1 and 2: agent and customer login, in database and SaaS mode.</summary>
    public class LoginTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so these calls run before each test in this
        /// class.
        /// </summary>
        public LoginTests()
        {
            Settings.Load();
            Db.Clear("Utilities Agents Setup", "Vendor", "Customer");
        }

        [Fact]
        public void AgentLoginReadsPermissionsAndVendorData()
        {
            // Three permission columns are set to 1 and Allow Create Clients is left out. The
            // asserts expect true for the three and false for the missing one.
            Db.Insert("Utilities Agents Setup", "No_", "AG01", "Agents Portal Password", "s3cret", "Allow Check Manage Contracts", 1,
                "Allow Check Commissions", 1, "Mask Other Cust_ Contacts", 1, "Portal Access Level", 2);
            // The name holds an ampersand so the test can see it come back HTML-encoded as &amp;.
            Db.Insert("Vendor", "No_", "AG01", "Name", "Ana & Filhos", "E-Mail", "ana@example.com", "Phone No_", "210000000");

            AgentBean agent = DoLogin.LoginAgent("AG01", "s3cret");

            Assert.Equal("AG01", agent.AgentID);
            Assert.True(agent.AllowCheckManageContracts);
            Assert.True(agent.AllowViewCommission);
            Assert.True(agent.MaskOtherCustContacts);
            Assert.False(agent.AllowCreateClients);
            // The raw access level 2 is expected back as the enum value with that number.
            Assert.Equal((AgentAccessLevel)2, agent.AgentAccessLevel);
            Assert.Equal("ana@example.com", agent.AgentEmail);
            Assert.Equal("Ana &amp; Filhos", agent.AgentName);
            // The same agent with a wrong password must give null, not throw.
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

        [Fact]
        public void SaaSAgentLoginReadsTheAgentRecord()
        {
            // Flags here are the words Yes and No. The asserts expect AllowCreateClients, set to
            // Yes, to read as true, and the registration flags, all No, to read as false.
            Bc.Records("GetLoginAgent", @"<Agents><Agent><No>AG07</No><Password>pw7</Password><AgentsPortalPassword>pw7</AgentsPortalPassword>
                <AllowCheckManageContracts>Yes</AllowCheckManageContracts><AllowRegElectContracts>No</AllowRegElectContracts>
                <AllowRegGNContracts>No</AllowRegGNContracts><AllowRegGPContracts>No</AllowRegGPContracts><AllowRegMulticomCont>No</AllowRegMulticomCont>
                <AllowRegisterCollections>No</AllowRegisterCollections><AllowPrintDocuments>No</AllowPrintDocuments>
                <AllowViewClientMovements>No</AllowViewClientMovements><AllowCreateConsumptionLocal>No</AllowCreateConsumptionLocal>
                <AllowCreateClients>Yes</AllowCreateClients><AllowCreateAltAddress>No</AllowCreateAltAddress><BlockAccess>No</BlockAccess>
                <AllowChangeCustomerData>No</AllowChangeCustomerData><AllowChangeShippPaymData>No</AllowChangeShippPaymData>
                <AllowChangeTariff>No</AllowChangeTariff><AllowCheckCommissions>No</AllowCheckCommissions>
                <MaskOtherCustContacts>Yes</MaskOtherCustContacts><AutomaticA2>No</AutomaticA2><AutomaticA012>No</AutomaticA012>
                <PortalAccessLevel>2</PortalAccessLevel><ActivateProposals>No</ActivateProposals><MandatoryProposal>No</MandatoryProposal>
                <Email>a7@example.com</Email><Name>Agente Sete</Name><PhoneNo>1</PhoneNo><VATRegistrationNo>PT7</VATRegistrationNo>
                <TeamAgents>AG08</TeamAgents></Agent></Agents>");

            // Every assert sits inside the using block, so all of them run before the object
            // returned by Bc.SaaS() is disposed.
            using (Bc.SaaS())
            {
                AgentBean agent = DoLogin.LoginAgent("AG07", "pw7");

                Assert.Equal("AG07", agent.AgentID);
                Assert.True(agent.AllowCreateClients);
                Assert.False(agent.AllowRegisterContracts_ELES);
                Assert.Equal("Agente Sete", agent.AgentName);
                Assert.Equal("AG08", agent.TeamAgents);
                Assert.Null(DoLogin.LoginAgent("AG07", "wrong"));
                // An empty password, and then an empty ID as well, must both fail like a wrong
                // password.
                Assert.Null(DoLogin.LoginAgent("AG07", ""));
                Assert.Null(DoLogin.LoginAgent("", ""));
            }
        }

        [Fact]
        public void SaaSCustomerLoginReadsTheCustomerRecord()
        {
            // The customer record holds only the fields the asserts read back, plus the password.
            Bc.Records("GetLogin", @"<Customers><Customer><No>C0009</No><Password>pw9</Password><CustPortalPassword>pw9</CustPortalPassword>
                <Name>Maria</Name><PhoneNo>9</PhoneNo><VATRegistrationNo>PT9</VATRegistrationNo><Email>m@example.com</Email></Customer></Customers>");

            using (Bc.SaaS())
            {
                ClientBean client = DoLogin.Login("C0009", "pw9");

                Assert.Equal("Maria", client.ClientName);
                Assert.Equal("m@example.com", client.ClientEmail);
                Assert.Null(DoLogin.Login("C0009", "wrong"));
                Assert.Null(DoLogin.Login("C0009", ""));
                Assert.Null(DoLogin.Login("", ""));
            }
        }
    }
}
