/*
 * Checks the proposal queries for an agent: the contracts behind proposals, the proposal list, one
 * proposal by number, and its lines. Each is tested from table rows and again inside a using block
 * around Bc.SaaS(). The asserts fix how raw values become display strings: status numbers turned
 * into labels, decimals formatted and names HTML-encoded.
 */
using System;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Job 22: proposals.</summary>
    public class ProposalTests
    {
        public ProposalTests()
        {
            Settings.Load();
            Db.Clear("Utilities Contract", "Customer", "Utilities Proposals", "Utilities Proposals Lines", "Miscelaneous Table");
        }

        [Fact]
        public void ProposalsWithTheirContractsLinesAndStatuses()
        {
            Db.Insert("Customer", "No_", "C0001", "Name", "Rui", "VAT Registration No_", "PT1");
            // The values are picked to show formatting. Scoring 87.456 is expected as "87.46",
            // Commission 12.5 as "12.50", State 2 as the label ContractState2, and tariff T&1 as
            // T&amp;1.
            Db.Insert("Utilities Contract", "No_", "K1", "Agent No_", "AG01", "Customer No_", "C0001", "Consumption Local No_", "L1", "Scoring", 87.456m,
                "Annual Consumption Proposal", 3500m, "State", 2, "Proposal Start Date", new DateTime(2026, 1, 1), "Commission Value", 12.5m, "Tariff Code", "T&1", "Commercialization Type Code", "EL");
            // K2 has the same agent but type ELES, and the test expects only K1 back.
            Db.Insert("Utilities Contract", "No_", "K2", "Agent No_", "AG01", "Commercialization Type Code", "ELES");
            Db.Insert("Utilities Proposals", "No_", "P1", "Agent No_", "AG01", "Consumption Local", "L1", "Consumption Local No_", "L1", "Customer Name", "Rui",
                "Customer VAT Registration No_", "PT1", "Customer No_", "C0001", "Annual Consumption", 3500m, "Status", 1, "Scoring", 50m, "Comment", "Urgente",
                "Adhesion No_", "A1", "Utilities Contract No_", "K1", "Commercialization Type Code", "EL");
            // P2 belongs to another agent, so it shows up only when no agent is given.
            Db.Insert("Utilities Proposals", "No_", "P2", "Agent No_", "AG02");
            Db.Insert("Utilities Proposals Lines", "Proposal No_", "P1", "Product Range", "PR1", "Price Type", 1, "Start Date", new DateTime(2026, 2, 1));
            // This row maps the line's product range code PR1 to the description the line is
            // expected to show.
            Db.Insert("Miscelaneous Table", "Record Type", "PRODRANGE", "Record Used For", 1, "Code", "PR1", "Description", "Gama verde");

            // The agent is passed already wrapped in single quotes here, while the SaaS call below
            // passes it bare.
            ProposalsContractBean contract = Assert.Single(GetProposalsData.GetProposalClientsContracts("'AG01'"));
            Assert.Equal(("Rui", "PT1", "L1", "87.46", "ContractState2", "12.50", "T&amp;1"), (contract.ClientName, contract.ClientFiscalId, contract.CPE, contract.Scoring, contract.State, contract.CommissionValue, contract.TariffCode));
            Assert.Equal((new DateTime(2026, 1, 1), (DateTime?)null), (contract.StartDate.Value, contract.EndDate));
            // Annual consumption comes back as text, so it is parsed with the invariant culture
            // before comparing.
            Assert.Equal(3500m, decimal.Parse(contract.AnnualConsumption, System.Globalization.CultureInfo.InvariantCulture));

            ProposalsBean proposal = Assert.Single(GetProposalsData.GetProposals("AG01"));
            // Status 1 becomes ProposalStatus1, the contract state comes from the linked contract
            // K1, and Scoring 50 shows as "50.00".
            Assert.Equal(("P1", "ProposalStatus1", "ContractState2", "50.00", "A1", "EL"), (proposal.No, proposal.State, proposal.ContractState, proposal.Scoring, proposal.AdhesionNo, proposal.CommercializationTypeCode));
            Assert.Equal(2, GetProposalsData.GetProposals("").Count);
            ProposalsBean byNo = GetProposalsData.GetProposalByNo("P1");
            Assert.Equal(("C0001", "L1", "ProposalStatus1"), (byNo.ClientNo, byNo.CPENo, byNo.State));
            // Looked up by number, the annual consumption carries a " kWh" suffix.
            Assert.EndsWith(" kWh", byNo.AnnualConsumption);
            ProposalsLinesBean line = Assert.Single(GetProposalsData.GetProposalLines("P1"));
            Assert.Equal(("Gama verde", "1", new DateTime(2026, 2, 1), (DateTime?)null), (line.ProductRange, line.PriceType, line.StartDate.Value, line.EndDate));
        }

        [Fact]
        public void SaaSProposalsAreLabelledWithTheProposalStatus()
        {
            // An empty State is expected to read as ContractState0. CommisionValue 12.5 stays
            // "12.5" here, instead of the two-decimal form of the table path.
            Bc.Records("GetProposalClientsContracts", @"<L><R><agentNo>AG01</agentNo><AgentNo>AG01</AgentNo><CustomerNo>C0001</CustomerNo><ConsumptionLocalNo>L1</ConsumptionLocalNo>
                <Scoring>87.46</Scoring><AnnualConsumption>3500</AnnualConsumption><State></State><StartDate>01-01-2026</StartDate><EndDate></EndDate><ClientFiscalId>PT1</ClientFiscalId>
                <ClientName>Rui</ClientName><CommisionValue>12.5</CommisionValue><TariffCode>T1</TariffCode></R></L>");
            // One proposal record serves both the list and the lookup by number.
            const string proposal = @"<R><agentNo>AG01</agentNo><proposalNo>P1</proposalNo><No>P1</No><AgentNo>AG01</AgentNo><ConsumptionLocal>L1</ConsumptionLocal><CPENo>L1</CPENo>
                <CustomerName>Rui</CustomerName><CustomerFiscalId>PT1</CustomerFiscalId><CustomerNo>C0001</CustomerNo><AnnualConsumption>3500</AnnualConsumption><Status>1</Status>
                <Scoring>50</Scoring><Comment></Comment><AdhesionNo>A1</AdhesionNo><ContractNo>K1</ContractNo><State>2</State><CommercializationTypeCode>EL</CommercializationTypeCode></R>";
            Bc.Records("GetProposals", "<L>" + proposal + "</L>");
            Bc.Records("GetProposalByNo", "<L>" + proposal + "</L>");
            Bc.Records("GetProposalLines", "<L><R><proposalNo>P1</proposalNo><StartDate>01-02-2026</StartDate><EndDate></EndDate><ProductRangeCode>PR1</ProductRangeCode><PriceType>1</PriceType><ProductRange>Gama verde</ProductRange></R></L>");
            using (Bc.SaaS())
            {
                ProposalsContractBean contract = Assert.Single(GetProposalsData.GetProposalClientsContracts("AG01"));
                Assert.Equal(("ContractState0", "12.5", new DateTime(2026, 1, 1)), (contract.State, contract.CommissionValue, contract.StartDate.Value));
                ProposalsBean listed = Assert.Single(GetProposalsData.GetProposals("AG01"));
                Assert.Equal(("ProposalStatus1", "ContractState2"), (listed.State, listed.ContractState));
                Assert.Equal(("ProposalStatus1", "C0001"), (GetProposalsData.GetProposalByNo("P1").State, GetProposalsData.GetProposalByNo("P1").ClientNo));
                Assert.Equal("Gama verde", Assert.Single(GetProposalsData.GetProposalLines("P1")).ProductRange);
            }
        }
    }
}
