/*
 * Tests the tariff getters of GetCustomersInfo and GetTariffBean. This covers tariff types,
 * tariffs, contracted outputs, prices and the output-values table name. Each test first asserts
 * results from rows passed to Db.Insert, then results inside a Bc.SaaS() scope fed by Bc.Records
 * XML. Most list results are compared as Lists.Pairs strings of the form "Code=Description;...".
 * Several asserts sort by Value first, so they do not depend on the getter's order.
 */
using System;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Job 11: tariffs and contracted output.</summary>
    public class TariffTests
    {
        public TariffTests()
        {
            Settings.Load();
            // xUnit builds a new instance for each test, so these tables are emptied before every
            // test.
            Db.Clear("Tariff Type", "Tariff", "Voltage", "Tariff Component", "Tariff Output Values", "Output", "Energy Tariff Type", "Energy Type");
        }


        /// <summary>
        /// Defaults: available on the portal, not multicom, tariff type 0 and use type 0. Each test
        /// overrides one of these to show which rows a getter drops.
        /// </summary>
        static void Tariff(string no, string type, string name, string voltage, string comm, int available = 1, int multicom = 0, int tariffType = 0, int useType = 0) =>
            Db.Insert("Tariff", "No_", no, "Tariff Code", type, "Tariff", name, "Voltage Code", voltage, "Commercialization Type Code", comm,
                "Available on Agents Portal", available, "Multicom Tariff", multicom, "Tariff Type", tariffType, "Use Type", useType);

        [Fact]
        public void TariffTypesAndTariffsOfTheAgentsPortal()
        {
            Db.Insert("Tariff Type", "Code", "BTN", "Description", "Baixa tensão normal", "Commercialization Type Code", "EL");
            Db.Insert("Tariff Type", "Code", "GAS", "Description", "Gás natural", "Commercialization Type Code", "GN");
            Db.Insert("Tariff Type", "Code", "2.0TD", "Description", "Peaje 2.0", "Commercialization Type Code", "ELES");
            Db.Insert("Voltage", "Code", "BT", "Description", "Baixa tensão");
            // T2 differs from T1 only by tariff type 1, and T3 only by multicom 1.
            Tariff("T1", "BTN", "Simples", "BT", "EL");
            Tariff("T2", "BTN", "Bi-horaria", "BT", "EL", tariffType: 1);
            Tariff("T3", "BTN", "Multi", "BT", "EL", multicom: 1);
            Tariff("G1", "GAS", "Escalão 1", "BP", "GN", useType: 1);
            Tariff("E1", "2.0TD", "Peaje", "BT", "ELES");

            // Only the EL tariff type is listed; GAS and 2.0TD belong to other commercialization
            // types.
            Assert.Equal("BTN=Baixa tensão normal", Lists.Pairs(GetCustomersInfo.GetTariffTypeCode("EL")));
            var byType = GetCustomersInfo.GetTariffCodeByTariffTypeCode("BTN").OrderBy(d => d.Value).ToList();
            // T3, the multicom tariff, is missing from the per-type list, while T2 stays.
            Assert.Equal("T1=Simples;T2=Bi-horaria", Lists.Pairs(byType));
            // Voltage description comes from the Voltage table. Tariff type 0 reads "Normal" and 1
            // reads "Social".
            Assert.Equal(("BT", "Baixa tensão", "Normal", "Social"), (byType[0].VoltageCode, byType[0].VoltageTypeDesc, byType[0].TariffTypeDesc, byType[1].TariffTypeDesc));
            Assert.Equal("2.0TD=Peaje 2.0", Lists.Pairs(GetCustomersInfo.GetTariffTypeCode_ELES()));
            Assert.Equal("E1=Peaje", Lists.Pairs(GetCustomersInfo.GetTariffCode_ELES("2.0TD")));
            // Four of the five tariffs inserted above are counted.
            Assert.Equal(4, GetTariffBean.GetTariffsList().Count);
            Assert.Equal("BTN=Baixa tensão normal", Lists.Pairs(GetTariffBean.GetTariffTypeCodeByTariffAndTariffType("BT", 1)));
            // Here T3 appears and T2, with tariff type 1, does not: the reverse of the per-type
            // list above.
            Assert.Equal("T1=Simples;T3=Multi", Lists.Pairs(GetTariffBean.GetTariffCodeByVoltage_TariffTypeCode_TariffType("BTN", "EL").OrderBy(d => d.Value)));
            // G1 is found through its use type "1", and its tariff type 0 reads "Normal".
            DropDownListBean gas = Assert.Single(GetTariffBean.GetTariffCode_GN("GAS", "GN", "1"));
            Assert.Equal(("G1", "Normal"), (gas.Value, gas.TariffTypeDesc));
        }

        [Fact]
        public void ContractedOutputsAndPricesOfATariff()
        {
            Db.Insert("Tariff Component", "Tariff No_", "T1", "Line No_", 10000, "Price According Output", 1, "Price According Contract", 1, "According Days", 1,
                "According Energy Type", "P1", "Unit Price", 0.1589m, "Valid from", DateTime.Today.AddYears(-1), "Valid to", DateTime.Today.AddYears(1));
            Db.Insert("Tariff Component", "Tariff No_", "T1", "Line No_", 20000, "Price According Output", 1, "Valid from", DateTime.Today.AddYears(-3), "Valid to", DateTime.Today.AddYears(-2));
            Db.Insert("Tariff Output Values", "Tariff No_", "T1", "Rank Component Line No_", 10000, "Contracted Output", 6.9m);
            Db.Insert("Tariff Output Values", "Tariff No_", "T1", "Rank Component Line No_", 10000, "Contracted Output", 3.45m);
            Db.Insert("Tariff Output Values", "Tariff No_", "T1", "Rank Component Line No_", 20000, "Contracted Output", 41.4m);
            Db.Insert("Output", "Code", "O1", "Contracted Output", 10.35m);
            Db.Insert("Energy Tariff Type", "Code", "3.0TD", "Commercialization Type Code", "ELES", "Energy_Output Type Code", "P1");
            Db.Insert("Energy Tariff Type", "Code", "3.0TD", "Commercialization Type Code", "ELES", "Energy_Output Type Code", "P2");
            Db.Insert("Energy Tariff Type", "Code", "3.0TD", "Commercialization Type Code", "ELES", "Energy_Output Type Code", "Q1");
            Db.Insert("Energy Type", "Code", "P1");
            Db.Insert("Energy Type", "Code", "P2");
            // Q1 is flagged as reactive energy, unlike P1 and P2.
            Db.Insert("Energy Type", "Code", "Q1", "Reactive Energy", 1);

            Assert.Equal("Tariff Output Values", GetTariffBean.GetOutputValuesTableName());
            // With extension mode on and an empty extension ID, the table name is still expected
            // to stay the same.
            Settings.Set("Extension Mode", "ON");
            Settings.Set("CalreRio Extension ID", "");
            try
            {
                Assert.Equal("Tariff Output Values", GetTariffBean.GetOutputValuesTableName());
            }
            finally
            {
                // Settings.Set changes the configuration the whole process reads, so the finally
                // block restores it. Null removes the extension ID key again for the tests that
                // follow.
                Settings.Set("Extension Mode", "OFF");
                Settings.Set("CalreRio Extension ID", null);
            }
            // Only the two outputs of the valid line remain, in ascending order. The expected
            // strings come from decimal.ToString, so 6.9 shows as "6.90".
            Assert.Equal(new[] { 3.45m, 6.90m }.Select(v => v.ToString()), GetCustomersInfo.GetConTractedOutputByTariffCode("T1").Select(d => d.Value));
            Assert.Equal(10.35m.ToString(), GetCustomersInfo.GetContractOutputValueByCode("O1"));
            // The price is expected padded to twenty decimal places.
            Assert.Equal("P1=" + 0.15890000000000000000m, Lists.Pairs(GetCustomersInfo.GetTariffPricesByTariffCode("T1")));
            // Of the three 3.0TD energy types, reactive Q1 is left out, giving 2.
            Assert.Equal(2, GetCustomersInfo.GetCount_ContractedOutput_ELES("3.0TD"));
        }

        [Fact]
        public void SaaSTariffsComeFromTheService()
        {
            Bc.Records("GetTariffTypeCode", "<T><R><commTypeCode>EL</commTypeCode><Code>BTN</Code><Description>Baixa tensão normal</Description></R></T>");
            Bc.Records("GetTariffCodeByTariffTypeCode", @"<T><R><tariffTypeCode>BTN</tariffTypeCode><Code>T1</Code><VoltageCode>BT</VoltageCode><Tariff>Simples</Tariff>
                <VoltageCodeDesc>Baixa tensão</VoltageCodeDesc><TariffTypeDesc>Normal</TariffTypeDesc></R></T>");
            Bc.Records("GetConTractedOutputByTariffCode", "<T><R><tariffCode>T1</tariffCode><OutputValue>6.9</OutputValue></R></T>");
            Bc.Records("GetContractOutputValueByCode", "<T><R><code>O1</code><Contracted_Output>10.35</Contracted_Output></R></T>");
            Bc.Records("GetTariffPricesByTariffCode", "<T><R><tariffCode>T1</tariffCode><period>P1</period><price>0.1589</price></R></T>");
            Bc.Records("GetTariffsList", "<T><R><No>T1</No><TariffCode>BTN</TariffCode><Tariff>Simples</Tariff><VoltageCode>BT</VoltageCode></R></T>");
            Bc.Records("GetTariffTypeCodeByTariffAndTariffType", "<T><R><tariff_>BT</tariff_><tariffType>0</tariffType><Code>BTN</Code><Description>Baixa tensão normal</Description></R></T>");
            Bc.Records("GetTariffCodeByVoltage_TariffTypeCode_TariffType", "<T><R><_tariffTypeCode>BTN</_tariffTypeCode><Code>T1</Code><Description>Simples</Description></R></T>");
            Bc.Records("GetTariffCode_GN", "<T><R><_useType>1</_useType><Code>G1</Code><Description>Escalão 1</Description><TariffTypeDesc>Normal</TariffTypeDesc></R></T>");
            using (Bc.SaaS())
            {
                Assert.Equal("BTN=Baixa tensão normal", Lists.Pairs(GetCustomersInfo.GetTariffTypeCode("EL")));
                Assert.Equal("Baixa tensão", Assert.Single(GetCustomersInfo.GetTariffCodeByTariffTypeCode("BTN")).VoltageTypeDesc);
                // Compared through ToString of 6.9m, while the output value at 283 must be exactly
                // "10.35".
                Assert.Equal(6.9m.ToString(), Assert.Single(GetCustomersInfo.GetConTractedOutputByTariffCode("T1")).Value);
                Assert.Equal("10.35", GetCustomersInfo.GetContractOutputValueByCode("O1"));
                // The price keeps the record's text unpadded, unlike the database case at 261.
                Assert.Equal("P1=0.1589", Lists.Pairs(GetCustomersInfo.GetTariffPricesByTariffCode("T1")));
                TariffBean tariff = Assert.Single(GetTariffBean.GetTariffsList());
                Assert.Equal(("T1", "BTN", "Simples", "BT"), (tariff.TariffNumber, tariff.Type, tariff.Description, tariff.VoltageCode));
                Assert.Equal("BTN=Baixa tensão normal", Lists.Pairs(GetTariffBean.GetTariffTypeCodeByTariffAndTariffType("BT", 0)));
                Assert.Equal("T1=Simples", Lists.Pairs(GetTariffBean.GetTariffCodeByVoltage_TariffTypeCode_TariffType("BTN", "EL")));
                Assert.Equal("Normal", Assert.Single(GetTariffBean.GetTariffCode_GN("GAS", "GN", "1")).TariffTypeDesc);
            }
        }
    }
}
