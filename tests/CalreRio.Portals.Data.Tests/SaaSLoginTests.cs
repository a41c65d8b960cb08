using CalreRio.Portals.Data.Account;
using CalreRio.Portals.Data.DataTypes;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 1 and 2, SaaS mode: logins through Business Central's web services.</summary>
    public class SaaSLoginTests : Bc
    {
        [Fact]
        public void AgentLoginReadsTheAgentRecord()
        {
            Records("GetLoginAgent", @"<Agents><Agent><No>AG07</No><Password>pw7</Password><AgentsPortalPassword>pw7</AgentsPortalPassword>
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

            AgentBean agent = DoLogin.LoginAgent("AG07", "pw7");

            Assert.Equal("AG07", agent.AgentID);
            Assert.True(agent.AllowCreateClients);
            Assert.False(agent.AllowRegisterContracts_ELES);
            Assert.Equal("Agente Sete", agent.AgentName);
            Assert.Equal("AG08", agent.TeamAgents);
            Assert.Null(DoLogin.LoginAgent("AG07", "wrong"));
        }

        [Fact]
        public void CustomerLoginReadsTheCustomerRecord()
        {
            Records("GetLogin", @"<Customers><Customer><No>C0009</No><Password>pw9</Password><CustPortalPassword>pw9</CustPortalPassword>
                <Name>Maria</Name><PhoneNo>9</PhoneNo><VATRegistrationNo>PT9</VATRegistrationNo><Email>m@example.com</Email></Customer></Customers>");

            ClientBean client = DoLogin.Login("C0009", "pw9");

            Assert.Equal("Maria", client.ClientName);
            Assert.Equal("m@example.com", client.ClientEmail);
            Assert.Null(DoLogin.Login("C0009", "wrong"));
        }
    }
}
