/*
 * Tests the agent list of GetAgents and the paid and unpaid commission sums of GetCommission, each
 * once against rows put in the database with Db.Insert and once in SaaS mode against XML records
 * written by Bc.Records. The constructor runs before every test, loading settings and calling
 * Db.Clear on the three tables the tests fill.
 */
using System.Linq;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 3 (agent list) and 4 (agent commissions).</summary>
    public class AgentTests
    {
        public AgentTests()
        {
            Settings.Load();
            Db.Clear("Utilities Agents Setup", "Vendor", "Agent Commission");
        }

        [Fact]
        public void AgentListJoinsSetupAndVendorAndFiltersByCode()
        {
            foreach (var (no, name) in new[] { ("AG01", "Ana"), ("AG02", "Bruno") })
            {
                Db.Insert("Utilities Agents Setup", "No_", no);
                // Each agent gets a setup row and a vendor row with the same number, and the
                // expected name is the one stored in Vendor.
                Db.Insert("Vendor", "No_", no, "Name", name);
            }

            Assert.Equal(new[] { "AG01", "AG02" }, GetAgents.getAgents("").Select(a => a.AgentID).OrderBy(x => x));
            // The filter is passed as a quoted SQL literal list, 'AG02', while an empty filter
            // returns every agent.
            var filtered = GetAgents.getAgents("'AG02'");
            Assert.Equal("Bruno", Assert.Single(filtered).AgentName);
        }

        [Fact]
        public void SaaSAgentListReadsCodeAndName()
        {
            Bc.Records("FxGetAgents", "<Agents><Agent><Code>AG05</Code><Name>Carla</Name></Agent><Agent><Code>AG06</Code><Name>Duarte</Name></Agent></Agents>");
            using (Bc.SaaS())
            {
                var agents = GetAgents.getAgents("");

                Assert.Equal(new[] { "AG05:Carla", "AG06:Duarte" }, agents.Select(a => a.AgentID + ":" + a.AgentName));
            }
        }

        [Fact]
        public void CommissionsArePaidOrUnpaidSumsPerMonth()
        {
            Db.Insert("Agent Commission", "Agent No_", "AG01", "Year", 2026, "Month", 3, "No_ of Contracts", 2, "Commission Value", 10.5m, "Paid", 1);
            Db.Insert("Agent Commission", "Agent No_", "AG01", "Year", 2026, "Month", 3, "No_ of Contracts", 1, "Commission Value", 4.25m, "Paid", 1);
            Db.Insert("Agent Commission", "Agent No_", "AG01", "Year", 2026, "Month", 4, "No_ of Contracts", 5, "Commission Value", 20m, "Paid", 0);
            Db.Insert("Agent Commission", "Agent No_", "AG02", "Year", 2026, "Month", 3, "No_ of Contracts", 9, "Commission Value", 99m, "Paid", 1);

            var paid = Assert.Single(GetCommission.GetCommissionByAgent_Paid("AG01"));
            // The two paid AG01 rows of March 2026 are summed into one: contracts 2 + 1 = 3 and
            // value 10.5 + 4.25 = 14.75; Year and Month come back as strings.
            Assert.Equal(("2026", "3", 3, 14.75m), (paid.Year, paid.Month, paid.NoOfContract, paid.CommissionValue));
            var unpaid = Assert.Single(GetCommission.GetCommissionByAgent_UnPaid("'AG01'"));
            Assert.Equal(("4", 5, 20m), (unpaid.Month, unpaid.NoOfContract, unpaid.CommissionValue));
            // An unquoted, comma-separated list also works: it expects the March rows of both AG01
            // and AG02.
            Assert.Equal(2, GetCommission.GetCommissionByAgent_Paid("AG01, AG02").Count);
        }

        [Fact]
        public void SaaSCommissionsComeFromTheServiceByPaidFlag()
        {
            Bc.Records("GetCommissionByAgentData", @"<Commissions>
                <C><AgentID>AG01</AgentID><Payed_True>true</Payed_True><comm_year>2026</comm_year><comm_month>1</comm_month><contractQty>4</contractQty><commValue>12.346</commValue><AgentNo>AG01</AgentNo></C>
                <C><AgentID>AG01</AgentID><Payed_True>false</Payed_True><comm_year>2026</comm_year><comm_month>2</comm_month><contractQty></contractQty><commValue>7</commValue><AgentNo>AG01</AgentNo></C></Commissions>");
            using (Bc.SaaS())
            {
                var paid = Assert.Single(GetCommission.GetCommissionByAgent_Paid("AG01"));
                // commValue 12.346 is expected as 12.35, rounded to two decimals, and Payed_True
                // decides whether a record counts as paid or unpaid.
                Assert.Equal(("1", 4, 12.35m), (paid.Month, paid.NoOfContract, paid.CommissionValue));
                var unpaid = Assert.Single(GetCommission.GetCommissionByAgent_UnPaid("AG01"));
                // An empty contractQty is expected to read as 0.
                Assert.Equal(("2", 0), (unpaid.Month, unpaid.NoOfContract));
            }
        }
    }
}
