/*
 * Checks that each code-list lookup returns the entries of its own record type. The data comes
 * first from rows put into the miscellaneous, consumer type and template tables, then, inside a
 * Bc.SaaS scope, from XML built from the same tuples. The expectations for active entries sit in
 * one shared method, so both modes are held to them. A last test reads fixed option lists from the
 * test assembly's PageResources in the pt-PT culture.
 */
using System.Globalization;
using System.Linq;
using System.Resources;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 7 (code lists from the miscellaneous table) and 8 (option lists from the page's resources).</summary>
    public class CodeListTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with settings loaded
        /// and these four tables emptied. Db.Clear deletes all rows of each named company table.
        /// </summary>
        public CodeListTests()
        {
            Settings.Load();
            Db.Clear("Miscelaneous Table", "Consumer Type", "Portals Templates", "Config_ Template Header");
        }

        // Record type, record used for, code, description, inactive: one list each.
        static readonly (string, int, string, string, int)[] Misc =
        {
            ("T10051", 0, "01110", "Cereais", 0), ("T10051", 0, "99999", "Extinto", 1), ("T10051", 1, "01120", "Arroz", 0),
            ("Q13410", 2, "35220", "Gás", 1), ("66", 0, "E01", "Agricultura", 0), ("AT_QUALIDADE_CLIENTE", 0, "Q1", "Normal", 0),
            ("T13310", 0, "P1", "Hospital", 0), ("T13240", 0, "S1", "Oxigénio", 0), ("Q13400", 2, "S2", "Ventilador", 0),
            ("Q12490", 2, "P2", "Escola", 0), ("35", 0, "C1", "Mensal", 0)
        };

        /// <summary>
        /// Shared by the database and SaaS tests. Of the three T10051 rows, only 01110 is both
        /// active and Record Used For 0, so the EL list and the description lookup see just that
        /// one: 99999 is inactive and 01120 is used for 1. The final call passes false as its third
        /// argument and gets only the active row.
        /// </summary>
        static void EachCodeListGivesItsActiveRecords()
        {
            Assert.Equal("01110:Cereais", string.Join(";", GetCustomersInfo.GetCAECodeList("EL").Select(c => c.CAECode + ":" + c.CAEDescription)));
            Assert.Equal("E01", Assert.Single(GetCustomersInfo.GetCAECodeList_ELES()).CAECode);
            Assert.Equal("Cereais", GetCustomersInfo.GetCAEDescriptionByCAECode("01110"));
            Assert.Equal("Agricultura", GetCustomersInfo.GetCAEDescriptionByCAECode_ELES("E01"));
            Assert.Equal("Q1=Normal", Lists.Pairs(GetCustomersInfo.GetCustomerConditionCode()));
            Assert.Equal("P1=Hospital", Lists.Pairs(GetCustomersInfo.GetPriorityCustomerCode()));
            Assert.Equal("S1=Oxigénio", Lists.Pairs(GetCustomersInfo.GetSpecialNeedCode()));
            Assert.Equal("P2=Escola", Lists.Pairs(GetCustomersInfo.GetPriorityCustomerCode_GN()));
            Assert.Equal("S2=Ventilador", Lists.Pairs(GetCustomersInfo.GetSpecialNeedCode_GN()));
            Assert.Equal("C1=Mensal", Lists.Pairs(GetCustomersInfo.GetCycleType_ELES()));
            Assert.Equal("01110=Cereais", Lists.Pairs(GetProposalsData.GetMiscelaneousTableData("T10051", "0", false)));
        }

        [Fact]
        public void EachCodeListReadsItsOwnRecordTypeFromTheMiscellaneousTable()
        {
            foreach (var (type, usedFor, code, description, inactive) in Misc)
                Db.Insert("Miscelaneous Table", "Record Type", type, "Record Used For", usedFor, "Code", code, "Description", description, "Inactive", inactive);

            EachCodeListGivesItsActiveRecords();
            // Kept out of the shared method for two reasons. The GN list is expected to return
            // Q13410's 35220 even though that row is marked inactive. The served SaaS data leaves
            // inactive rows out.
            Assert.Equal("35220", Assert.Single(GetCustomersInfo.GetCAECodeList("GN")).CAECode);
            // An inactive code gives an empty description rather than its text.
            Assert.Equal("", GetCustomersInfo.GetCAEDescriptionByCAECode("99999"));
            // With null in place of false, the inactive 99999 row is listed too, after 01110.
            Assert.Equal("01110=Cereais;99999=Extinto", Lists.Pairs(GetProposalsData.GetMiscelaneousTableData("T10051", "0", null)));
        }

        [Fact]
        public void ConsumerTypesAndTemplatesHaveTheirOwnTables()
        {
            Db.Insert("Consumer Type", "Code", "DOM", "Description", "Doméstico");
            // TPL2 has a different Used For and no header row. Only TPL1, paired with its header
            // description, is expected back.
            Db.Insert("Portals Templates", "Template No_", "TPL1", "Used For", 1);
            Db.Insert("Portals Templates", "Template No_", "TPL2", "Used For", 2);
            Db.Insert("Config_ Template Header", "Code", "TPL1", "Description", "Cliente particular", "Table ID", 18);

            Assert.Equal("DOM=Doméstico", Lists.Pairs(GetCustomersInfo.GetConditionDGGE()));
            Assert.Equal("TPL1=Cliente particular", Lists.Pairs(GetCustomersInfo.GetTemplateModelCode()));
        }

        [Fact]
        public void SaaSCodeListsAskTheServiceByRecordType()
        {
            // Builds one <R> element for each Misc tuple whose fifth item (Inactive) is 0,
            // carrying record type, used for, code and description. The served data therefore
            // holds no inactive rows.
            Bc.Records("GetMiscelaneousTableData", "<Records>" + string.Concat(Misc.Where(m => m.Item5 == 0).Select(m =>
                $"<R><RecordType>{m.Item1}</RecordType><RecordUsedFor>{m.Item2}</RecordUsedFor><Code>{m.Item3}</Code><Description>{m.Item4}</Description></R>")) + "</Records>");
            Bc.Records("GetConditionDGGE", "<Types><T><Code>DOM</Code><Description>Doméstico</Description></T></Types>");
            Bc.Records("GetTemplateModelCode", "<Templates><T><Code>TPL1</Code><Description>Cliente particular</Description></T></Templates>");
            using (Bc.SaaS())
            {
                // Runs the same assertions as the database test while the Bc.SaaS scope is open.
                EachCodeListGivesItsActiveRecords();
                Assert.Equal("DOM=Doméstico", Lists.Pairs(GetCustomersInfo.GetConditionDGGE()));
                Assert.Equal("TPL1=Cliente particular", Lists.Pairs(GetCustomersInfo.GetTemplateModelCode()));
            }
        }

        [Fact]
        public void OptionListsTakeTheirTextsFromThePagesResources()
        {
            // The texts come from the PageResources resources embedded in this test assembly. The
            // pt-PT culture selects the Portuguese strings.
            var resources = new ResourceManager("CalreRio.Portals.Data.Tests.PageResources", typeof(CodeListTests).Assembly);
            var pt = CultureInfo.GetCultureInfo("pt-PT");

            Assert.Equal("0=Doméstico;1=Não doméstico", Lists.Pairs(GetCustomersInfo.GetConditionConsumptionType(resources, pt)));
            Assert.Equal("0=Doméstico;1=Pequeno negócio <10000;2=Industrial;3=Serviços", Lists.Pairs(GetCustomersInfo.GetConditionConsumptionType_GN(resources, pt)));
            Assert.Equal("1=Diário;2=Semanal;3=Semanal opcional;4=Semanal sem feriados", Lists.Pairs(GetCustomersInfo.GetCycleType(resources, pt)));
            Assert.Equal("1=Alta tensão;2=Baixa tensão;3=Muito alta tensão;4=Média tensão", Lists.Pairs(GetCustomersInfo.GetConsumptionSupplyVoltageType(resources, pt)));
            // Each option is keyed by its number. Phase 0 is expected with an empty text.
            Assert.Equal("0=;1=Monofásico;2=Trifásico", Lists.Pairs(GetCustomersInfo.GetPhases(resources, pt)));
            // Option 1 keeps a trailing space here, while the GN consumption list goes on after
            // the same words with <10000.
            Assert.Equal("0=Doméstico;1=Pequeno negócio ;2=Serviços", Lists.Pairs(GetTariffBean.GetUseType(resources, pt)));
        }
    }
}
