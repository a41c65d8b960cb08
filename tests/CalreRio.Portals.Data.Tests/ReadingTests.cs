/*
 * Checks the reading data of a contract. This covers the readings list with its period and source
 * label, communicated readings, reading types, and the last reading of a type. It also covers the
 * data used when a customer communicates a reading, with its recommended window, and the chart
 * colours. Each area is tested from table rows and again inside a using block around Bc.SaaS().
 * The asserts fix rounding, date formats and the sentinel values returned when nothing matches.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 16 (readings of a contract), 17 (reading communication) and 18 (chart colours).</summary>
    public class ReadingTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these calls run before every test.
        /// </summary>
        public ReadingTests()
        {
            Settings.Load();
            Db.Clear("Meter", "Energy Type", "Reading", "Reading Line", "Communicated Reading", "Utilities Contract", "Energy Tariff Type",
                "Utilities Supply", "Utilities Contract Reading Lines", "Utilities Setup", "Reading Invoicing Setup", "Reading Route Line Detail", "Utilities Report Selection");
        }

        /// <summary>
        /// Every line shares contract K1, meter M1, energy type EA and reading RD1, with 29 days, a
        /// last real reading of 100 and a real consumption of 50. Only the communication date,
        /// reading, estimated reading and reading type vary.
        /// </summary>
        static void ReadingLine(int id, DateTime communicated, decimal reading, decimal estimated, int type) =>
            Db.Insert("Reading Line", "ID", id, "Contract No_", "K1", "Meter No_", "M1", "Energy Type", "EA", "Reading No_", "RD1", "Starting Date", new DateTime(2026, 9, 1),
                "Reading Communication Date", communicated, "Days", 29, "Last Real Reading", 100m, "Last Reading", 100m, "Reading", reading, "Estimated Reading", estimated,
                "Consumption Last Real Read", 50m, "Communicated Reading", reading, "Communicated Reading Type", type, "Invoiced", 1);

        [Fact]
        public void ReadingsOfAContractWithTheirMeterAndSource()
        {
            Db.Insert("Meter", "Code", "M1", "Meter Serial No_", "SN-001");
            Db.Insert("Energy Type", "Code", "EA", "Description", "Energia ativa");
            Db.Insert("Reading", "No_", "RD1", "Date", new DateTime(2026, 9, 30));
            // The first line has a real reading of 150.4 with type 1, and the second only an
            // estimate of 160 with type 2. The asserts expect these types labelled Cliente and
            // Estimativa.
            ReadingLine(1, new DateTime(2026, 9, 30), 150.4m, 0m, 1);
            ReadingLine(2, new DateTime(2026, 10, 31), 0m, 160m, 2);

            var readings = GetReadingsInfo.GetReadingsByContractID("K1");
            // The line communicated later comes first, so the estimate leads the list.
            Assert.Equal(new[] { "Estimativa", "Cliente" }, readings.Select(r => r.Source));
            ReadingsBean real = readings[1];
            // Read is shown as a whole number, so 150.4 becomes 150. The serial number and energy
            // description come from the Meter and Energy Type rows.
            Assert.Equal(("SN-001", "Energia ativa", 150m, 100m, 50m, 29), (real.MeterSerialNumber, real.Description, real.Read.Value, real.LastRealRead.Value, real.RealConsumption.Value, real.Days.Value));
            // The period runs from the line's starting date to the date of reading RD1, both as
            // day/month/year, joined by " a ".
            Assert.Equal("01/09/2026 a 30/09/2026", real.Period);
            Assert.Equal(160m, readings[0].EstimatedRead);

            // The estimate line, whose reading is 0, is dropped here.
            Assert.Equal("Cliente", Assert.Single(GetReadingsInfo.GetReadingsWithoutBlankByContractID("K1")).Source);
            // Unlike the list, the last reading keeps its decimals.
            Assert.Equal(150.4m, GetReadingsInfo.GetLastReadByContractIDAndReadType("K1", "EA", "M1", "EL", "BTN"));
            // An unknown meter under GN with no tariff gives -2 rather than an exception.
            Assert.Equal(-2m, GetReadingsInfo.GetLastReadByContractIDAndReadType("K1", "EA", "M9", "GN", ""));
        }

        [Fact]
        public void CommunicatedReadingsAndReadingTypesOfAContract()
        {
            Db.Insert("Energy Type", "Code", "EA", "Description", "Energia ativa");
            Db.Insert("Communicated Reading", "ID", 1, "Contract No_", "K1", "Date", new DateTime(2026, 11, 2), "Reading", 155.4m, "Energy Type Code", "EA", "Communication Method", 5);
            // This row is disabled, and the test expects only the other one back.
            Db.Insert("Communicated Reading", "ID", 2, "Contract No_", "K1", "Date", new DateTime(2026, 11, 3), "Reading", 1m, "Energy Type Code", "EA", "Disabled", 1);
            Db.Insert("Utilities Contract", "No_", "K1", "Tariff Type Code", "BTN-S");
            // The contract's tariff type BTN-S ties commercialization type EL to output type EA.
            // So asking for EL yields EA, and asking for GN yields nothing.
            Db.Insert("Energy Tariff Type", "Code", "BTN-S", "Commercialization Type Code", "EL", "Energy_Output Type Code", "EA");

            ComReadingBean communicated = Assert.Single(GetReadingsInfo.GetComunReadingsByContractID("K1"));
            // 155.4 is expected as 155, and communication method 5 as the label Portal Clientes.
            Assert.Equal(("Energia ativa", 155m, "Portal Clientes", new DateTime(2026, 11, 2)), (communicated.Type, communicated.Value.Value, communicated.Source, communicated.ComunicateDate.Value));
            ReadingsTypesBean type = Assert.Single(GetReadingsTypes.GetReadingsTypesByContractID("K1", "EL"));
            Assert.Equal(("EA", "Energia ativa"), (type.Code, type.Description));
            Assert.Empty(GetReadingsTypes.GetReadingsTypesByContractID("K1", "GN"));
        }

        [Fact]
        public void ReadingCommunicationFindsTheContractItsReadingsAndThePeriod()
        {
            Db.Insert("Utilities Contract", "No_", "K1", "Customer No_", "C0001", "Utilities Supply No_", "SUP1", "Supply CPE", "PT0001", "Commercialization Type Code", "EL");
            Db.Insert("Utilities Supply", "No_", "SUP1", "CPE", "PT0001");
            // Reading 1234.567 is expected back as 1234.57, and Readings Number 3 as the text "3".
            Db.Insert("Utilities Contract Reading Lines", "Contract No_", "K1", "Readings Number", 3, "Read Date", new DateTime(2026, 11, 30),
                "Previous Reading Date", new DateTime(2026, 10, 31), "Read Type", "R", "Reading", 1234.567m, "Commercialization Type Code", "EL");
            // The invoicing day sits ten days after today's UTC date. The expected window runs
            // from six days before it to the day before, so it starts four days from now and ends
            // nine days from now.
            DateTime invoicing = DateTime.UtcNow.Date.AddDays(10);
            Db.Insert("Utilities Setup", "No_ of Days Rec_ Com_ Period", 5);
            // Only the day and month are stored, with no year.
            Db.Insert("Reading Invoicing Setup", "Route No_", "R1", "Invoicing Day", invoicing.Day, "Invoicing Month", invoicing.Month);
            // Only consumption local L1 is on route R1, so L2 is expected to get the FALSE answer
            // with placeholder dates.
            Db.Insert("Reading Route Line Detail", "Route No_", "R1", "Consumption Local No_", "L1");

            ReadingsBean reading = Assert.Single(GetReadingsData.GetReadings("C0001", "PT0001", new DateTime(2026, 11, 30), new DateTime(2026, 10, 31), "R", "EL"));
            Assert.Equal(("K1", "3", 1234.57m, false), (reading.ContractNo, reading.ReadingsNumber, reading.Reading, reading.ToBeInvoiced));
            // The same query with the extra true argument is expected to return nothing for this
            // row.
            Assert.Empty(GetReadingsData.GetReadings("C0001", "PT0001", new DateTime(2026, 11, 30), new DateTime(2026, 10, 31), "R", "EL", true));
            ContractsBean contract = GetReadingsData.GetContracts("C0001", "PT0001", "EL");
            Assert.Equal(("K1", "PT0001", "C0001"), (contract.ContractNo, contract.CPE, contract.CustomerNo));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // pt-PT makes ToShortDateString print day/month/year. The finally block restores the
            // thread's culture so later tests are unaffected.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("pt-PT");
            try
            {
                // The reading query must still find the row while the thread culture is pt-PT.
                Assert.Single(GetReadingsData.GetReadings("C0001", "PT0001", new DateTime(2026, 11, 30), new DateTime(2026, 10, 31), "R", "EL"));
                string[] period = GetReadingsInfo.GetRecommendedReadingCommunicationPeriod("L1").Split('|');
                // Each part is trimmed before comparing, so spaces around the '|' do not matter.
                Assert.Equal(new[] { "TRUE", invoicing.AddDays(-6).ToShortDateString(), invoicing.AddDays(-1).ToShortDateString() }, period.Select(p => p.Trim()));
                Assert.Equal("FALSE|dd/mm/aaaa|dd/mm/aaaa", GetReadingsInfo.GetRecommendedReadingCommunicationPeriod("L2"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ChartColoursOfTheCurrentReportSelection()
        {
            // One selection spans today and the other ended a month ago; only the current one's
            // colours are expected.
            Db.Insert("Utilities Report Selection", "Usage", 0, "Start Date", DateTime.Today.AddDays(-10), "End Date", DateTime.Today.AddDays(10),
                "Misc Color 5", "#333333", "Misc Color 6", "#111111", "Misc Color 7", "#222222");
            Db.Insert("Utilities Report Selection", "Usage", 0, "Start Date", DateTime.Today.AddDays(-90), "End Date", DateTime.Today.AddDays(-30),
                "Misc Color 5", "#999999", "Misc Color 6", "#999999", "Misc Color 7", "#999999");

            // The plain call gives Misc Color 6 and 7, and the ES variant appends Misc Color 5.
            Assert.Equal("#111111|#222222", GetReadingsInfo.GetChartColors());
            Assert.Equal("#111111|#222222|#333333", GetReadingsInfo.GetChartColors_ES("K1"));
        }

        [Fact]
        public void SaaSReadingsComeFromTheCustomerPortal()
        {
            // The template's Read is filled in with 150.4 and with 0, giving one real row and one
            // blank row.
            const string reading = @"<R><ContractID>K1</ContractID><InitialDate>01-09-2026</InitialDate><FinalDate>30-09-2026</FinalDate><ReadingDate>30-09-2026</ReadingDate>
                <CodigoEnergia>EA</CodigoEnergia><Descricao>Energia ativa</Descricao><Days>29</Days><LastRealRead>100</LastRealRead><ConsumoRealM3>50</ConsumoRealM3>
                <ConsumoEstimadoM3>0</ConsumoEstimadoM3><LastInvoicedRead>100</LastInvoicedRead><Read>{0}</Read><RealConsumption>50</RealConsumption>
                <ReadComunicated>150</ReadComunicated><EstimatedRead>0</EstimatedRead><EstimatedConsumption>0</EstimatedConsumption><Source>Cliente</Source>
                <MeterSerialNumber>SN-001</MeterSerialNumber></R>";
            Bc.Records("GetReadingsByContractID", "<L>" + string.Format(reading, "150.4") + string.Format(reading, "0") + "</L>");
            Bc.Records("GetComunReadingsByContractID", "<L><R><ContractID>K1</ContractID><Value>155.6</Value><Date>02-11-2026</Date><Type>Energia ativa</Type><Source>Portal Clientes</Source></R></L>");
            Bc.Records("GetLastReadingByContractIDAndReadType", @"<L text=""Reading""><R><ContractID>K1</ContractID><Type>EA</Type><Reading>150.4</Reading></R></L>");
            Bc.Records("GetReadingsTypesByContractID", "<L><R><ContractID>K1</ContractID><DataAreaId>EL</DataAreaId><Code>EA</Code><Description>Energia ativa</Description></R></L>");
            using (Bc.SaaS())
            {
                var readings = GetReadingsInfo.GetReadingsByContractID("K1");
                Assert.Equal(2, readings.Count);
                // Here the period keeps the dashes of the record's dates instead of slashes, and
                // FinalDate is parsed as day-month-year.
                Assert.Equal(("SN-001", 150m, new DateTime(2026, 9, 30), "01-09-2026 a 30-09-2026"), (readings[0].MeterSerialNumber, readings[0].Read.Value, readings[0].FinalDate.Value, readings[0].Period));
                Assert.Single(GetReadingsInfo.GetReadingsWithoutBlankByContractID("K1"));
                // 155.6 is expected as the whole number 156.
                Assert.Equal(156m, Assert.Single(GetReadingsInfo.GetComunReadingsByContractID("K1")).Value);
                Assert.Equal(150.4m, GetReadingsInfo.GetLastReadByContractIDAndReadType("K1", "EA", "M1", "EL", "BTN"));
                // A type with no record gives -1 here, not the -2 seen for a miss in the table
                // path.
                Assert.Equal(-1m, GetReadingsInfo.GetLastReadByContractIDAndReadType("K1", "ER", "M1", "EL", "BTN"));
                Assert.Equal("EA", Assert.Single(GetReadingsTypes.GetReadingsTypesByContractID("K1", "EL")).Code);
            }
        }

        [Fact]
        public void SaaSReadingCommunicationAndColours()
        {
            // ReadDate is in ISO form here, unlike the day-month-year dates of the other records.
            Bc.Records("GetReadings", @"<L><R><ClientId>C0001</ClientId><CpeNr>PT0001</CpeNr><ContractNo>K1</ContractNo><ReadingsNumber>3</ReadingsNumber>
                <ReadDate>2026-11-30T00:00:00</ReadDate><ReadType>R</ReadType><Reading>1234.5</Reading><ToBeInvoiced>false</ToBeInvoiced></R></L>");
            Bc.Records("GetReadingsContract", @"<L single=""true""><ContractsBean><ClientId>C0001</ClientId><ContractNo>K1</ContractNo><CPE>PT0001</CPE><CustomerNo>C0001</CustomerNo></ContractsBean></L>");
            Bc.Records("GetRecommendedReadingCommunicationPeriod", @"<L text=""Period""><R><ConsumptionLocal>L1</ConsumptionLocal><Period>TRUE|01/12/2026|06/12/2026</Period></R></L>");
            Bc.Records("GetChartColors", @"<L text=""Colors""><R><Colors>#111111|#222222</Colors></R></L>");
            using (Bc.SaaS())
            {
                ReadingsBean reading = Assert.Single(GetReadingsData.GetReadings("C0001", "PT0001", new DateTime(2026, 11, 30), new DateTime(2026, 10, 31), "R", "EL"));
                Assert.Equal(("K1", new DateTime(2026, 11, 30), 1234.5m), (reading.ContractNo, reading.ReadDate, reading.Reading));
                Assert.Equal("PT0001", GetReadingsData.GetContracts("C0001", "PT0001", "EL").CPE);
                // The period string is expected exactly as the record holds it.
                Assert.Equal("TRUE|01/12/2026|06/12/2026", GetReadingsInfo.GetRecommendedReadingCommunicationPeriod("L1"));
                Assert.Equal("#111111|#222222", GetReadingsInfo.GetChartColors());
            }
        }
    }
}
