/*
 * Tests the customer payment, administrative-division, address, building and post-code lookups of
 * GetCustomersInfo, GetBuidingInfo and GetPostcodeInfo, each behaviour twice: once against rows
 * put in the database with Db.Insert, once in SaaS mode against XML records written with
 * Bc.Records. xUnit builds a new instance for each test, so the constructor's Settings.Load and
 * Db.Clear run before every test. The SaaS tests write their records before entering Bc.SaaS,
 * whose using block turns IsSaaS on and sets it back to null at its end. Lists.Pairs turns a
 * lookup result into the string that each assertion compares.
 */
using System;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 9 (payment data) and 10 (addresses).</summary>
    public class AddressTests
    {
        public AddressTests()
        {
            Settings.Load();
            // The list covers every table the tests below insert into, so a table newly used by a
            // test has to be added here as well.
            Db.Clear("Payment Terms", "Utilities Payment Method", "Payment Method", "Customer Bank Account", "Utilities District", "Utilities County",
                "Utilities Parish", "Utilities Locality", "Ship-to Address", "Building", "Street", "Post Code");
        }


        [Fact]
        public void PaymentTermsMethodsAndIbanComeFromTheirTables()
        {
            Db.Insert("Payment Terms", "Code", "30D", "Description", "30 dias");
            Db.Insert("Utilities Payment Method", "Code", "DD", "Description", "Débito direto", "Available on Agents Portal", 1);
            Db.Insert("Utilities Payment Method", "Code", "MB", "Description", "Multibanco", "Available on Agents Portal", 1);
            // NUM is marked unavailable on the Agents Portal and is missing from the expected list
            // below, so only available methods are expected.
            Db.Insert("Utilities Payment Method", "Code", "NUM", "Description", "Numerário", "Available on Agents Portal", 0);
            // This row gives DD its third field, 1, from the Direct Debit column; MB has no
            // Payment Method row and its third field is expected empty.
            Db.Insert("Payment Method", "Code", "DD", "Direct Debit", 1);
            Db.Insert("Customer Bank Account", "Customer No_", "C0001", "Code", "B1", "IBAN", "PT50 0000 0000 1234");

            // In the database path a term's value is its code and description joined by a space,
            // while the SaaS test expects the description alone.
            Assert.Equal("30D=30D 30 dias", Lists.Pairs(GetCustomersInfo.GetCollectionPaymentTerms()));
            Assert.Equal("DD=Débito direto=1;MB=Multibanco=", Lists.Pairs(GetCustomersInfo.GetCollectionPaymentMethods()));
            // No table is filled for the SEPA local instruments, so this fixed list, 1=CORE and
            // 2=B2B, is expected with no data.
            Assert.Equal("1=CORE;2=B2B", Lists.Pairs(GetCustomersInfo.GetCollectionSEPALocalInstrument()));
            // The stored IBAN loses its spaces: PT50 0000 0000 1234 comes back as
            // PT50000000001234; an account code with no row for the customer gives an empty
            // string, not null.
            Assert.Equal("PT50000000001234", GetCustomersInfo.GetIBANByCode("B1", "C0001"));
            Assert.Equal("", GetCustomersInfo.GetIBANByCode("B1", "C0002"));
        }

        [Fact]
        public void SaaSPaymentDataComesFromTheService()
        {
            Bc.Records("GetCollectionPaymentTerms", "<Terms><T><Code>30D</Code><Description>30 dias</Description></T></Terms>");
            Bc.Records("GetCollectionPaymentMethods", "<Methods><M><Code>DD</Code><Description>Débito direto</Description><DirectDebit>true</DirectDebit></M></Methods>");
            // Both records share code B1, so the expected PT50999 shows the client ID is matched
            // too, not just the first record with that code.
            Bc.Records("GetIBANByCode", "<Accounts><A><code>B1</code><clientID>C0001</clientID><IBAN>PT50000000001234</IBAN></A><A><code>B1</code><clientID>C0002</clientID><IBAN>PT50999</IBAN></A></Accounts>");
            using (Bc.SaaS())
            {
                Assert.Equal("30D=30 dias", Lists.Pairs(GetCustomersInfo.GetCollectionPaymentTerms()));
                Assert.Equal("DD=Débito direto=true", Lists.Pairs(GetCustomersInfo.GetCollectionPaymentMethods()));
                Assert.Equal("PT50999", GetCustomersInfo.GetIBANByCode("B1", "C0002"));
            }
        }

        [Fact]
        public void AdministrativeDivisionsNarrowDownByTheirParents()
        {
            Db.Insert("Utilities District", "Code", "11", "Description", "Lisboa", "Country_Region Code", "PT");
            // The ES district Madrid is left out of the expected district list, which holds only
            // the PT one.
            Db.Insert("Utilities District", "Code", "28", "Description", "Madrid", "Country_Region Code", "ES");
            Db.Insert("Utilities County", "District Code", "11", "Code", "06", "Description", "Lisboa", "Country_Region Code", "PT");
            // County 12 belongs to district 13, so asking for district 11 is expected to give only
            // county 06.
            Db.Insert("Utilities County", "District Code", "13", "Code", "12", "Description", "Porto", "Country_Region Code", "PT");
            Db.Insert("Utilities Parish", "District Code", "11", "County Code", "06", "Code", "01", "Description", "Ajuda");
            Db.Insert("Utilities Parish", "District Code", "11", "County Code", "07", "Code", "02", "Description", "Loures");
            Db.Insert("Utilities Locality", "District Code", "11", "County Code", "06", "Parish Code", "01", "Code", "L1", "Description", "Belém");
            Db.Insert("Utilities Locality", "District Code", "11", "County Code", "06", "Parish Code", "03", "Code", "L2", "Description", "Alcântara");

            Assert.Equal("11=Lisboa", Lists.Pairs(GetCustomersInfo.GetDistCode()));
            Assert.Equal("06=Lisboa", Lists.Pairs(GetCustomersInfo.GetCountyCode("11")));
            Assert.Equal("01=Ajuda", Lists.Pairs(GetCustomersInfo.GetParishCode("11", "06")));
            // An empty district code is expected not to filter: parish 02 is found by its county
            // 07 alone.
            Assert.Equal("02=Loures", Lists.Pairs(GetCustomersInfo.GetParishCode("", "07")));
            Assert.Equal("L1=Belém", Lists.Pairs(GetCustomersInfo.GetLocalityCode("11", "06", "01")));
            // With district and parish left empty, both localities of county 06 are expected,
            // although they sit in parishes 01 and 03.
            Assert.Equal(2, GetCustomersInfo.GetLocalityCode("", "06", "").Count);
        }

        [Fact]
        public void SaaSAdministrativeDivisionsAreAskedByTheirParents()
        {
            Bc.Records("GetDistCode", "<D><R><Code>11</Code><Description>Lisboa</Description></R></D>");
            // The service file holds counties of two districts; asking for 13 expects only Porto,
            // so the SaaS path filters the records by distCode.
            Bc.Records("GetCountyCode", "<D><R><distCode>11</distCode><Code>06</Code><Description>Lisboa</Description></R><R><distCode>13</distCode><Code>12</Code><Description>Porto</Description></R></D>");
            Bc.Records("GetParishCode", "<D><R><distCode>11</distCode><countyCode>06</countyCode><Code>01</Code><Description>Ajuda</Description></R></D>");
            Bc.Records("GetLocalityCode", "<D><R><distCode>11</distCode><countyCode>06</countyCode><parishCode>01</parishCode><Code>L1</Code><Description>Belém</Description></R></D>");
            using (Bc.SaaS())
            {
                Assert.Equal("11=Lisboa", Lists.Pairs(GetCustomersInfo.GetDistCode()));
                Assert.Equal("12=Porto", Lists.Pairs(GetCustomersInfo.GetCountyCode("13")));
                Assert.Equal("01=Ajuda", Lists.Pairs(GetCustomersInfo.GetParishCode("11", "06")));
                Assert.Equal("L1=Belém", Lists.Pairs(GetCustomersInfo.GetLocalityCode("11", "06", "01")));
            }
        }

        [Fact]
        public void AlternativeAddressesAndBuildingsOfAStreet()
        {
            Db.Insert("Ship-to Address", "Customer No_", "C0001", "Code", "CASA", "Address", "Rua A 1", "Address 2", "3º Dto");
            Db.Insert("Street", "No_", "ST1", "Street", "Rua Augusta", "District Code", "11", "County Code", "06", "Parish Code", "01",
                "Locality Code", "L1", "Post Code", "1100-053", "City Description", "Lisboa", "Country_Region Code", "PT");
            Db.Insert("Building", "No_", "B1", "Street No_", "ST1", "Port No_", "25", "Duplicator", "A", "Matricial Declaration Code", "MD1",
                "Matricial Declaration Date", new DateTime(2020, 5, 4));
            Db.Insert("Building", "No_", "B2", "Street No_", "ST1", "Port No_", "27", "Duplicator", "");
            Db.Insert("Utilities District", "Code", "11", "Description", "Lisboa", "Country_Region Code", "PT");

            // The database path joins Address and Address 2 with a space and turns º into the
            // character reference &#186;, while the SaaS test keeps º as it is.
            Assert.Equal("CASA=Rua A 1 3&#186; Dto", Lists.Pairs(GetCustomersInfo.GetAlternativeAddresByClientID("C0001")));
            // Sorting by BuildingCode makes index 0 building B1 and index 1 building B2.
            var buildings = GetBuidingInfo.GetAddressToCreateCPE("11", "06", "", "", "PT").OrderBy(b => b.BuildingCode).ToList();
            Assert.Equal(2, buildings.Count);
            // DistrictCode is expected to hold the district description Lisboa and CountryCode the
            // county code 06; Address joins street, port number and duplicator, so Rua Augusta, 25
            // and A give Rua Augusta 25 A.
            Assert.Equal(("Lisboa", "06", "Rua Augusta 25 A", "1100-053"), (buildings[0].DistrictCode, buildings[0].CountryCode, buildings[0].Address, buildings[0].PostCode));
            Assert.Equal(new DateTime(2020, 5, 4), buildings[0].MatricialDeclarationDate);
            // B2 was inserted without a Matricial Declaration Date, so its date is expected to be
            // null.
            Assert.Null(buildings[1].MatricialDeclarationDate);
            // District 12 has no streets and so no buildings; the next call shows that an empty
            // country code is expected not to filter.
            Assert.Empty(GetBuidingInfo.GetAddressToCreateCPE("12", "", "", "", "PT"));
            Assert.Equal(2, GetBuidingInfo.GetAddressToCreateCPE("11", "", "", "", "").Count);
        }

        [Fact]
        public void SaaSAlternativeAddressesAndBuildings()
        {
            Bc.Records("GetAlternativeAddresByClientID", "<A><R><customerID>C0001</customerID><Code>CASA</Code><Address>Rua A 1</Address><Address2>3º Dto</Address2></R></A>");
            // The date 04-05-2020 is expected as 4 May 2020, so the SaaS path reads it day first.
            Bc.Records("GetAddressToCreateCPE", @"<B><R><dist>11</dist><DistrictDesc>Lisboa</DistrictDesc><CountyDesc>Lisboa</CountyDesc><ParishCode>01</ParishCode>
                <LocalDesc>Belém</LocalDesc><PostCode>1100-053</PostCode><CityDescription>Lisboa</CityDescription><Street>Rua Augusta</Street><PortNo>25</PortNo>
                <MatricialDeclarationCode>MD1</MatricialDeclarationCode><MatricialDeclarationDate>04-05-2020</MatricialDeclarationDate><Duplicator>A</Duplicator>
                <BuildingAddress>Rua Augusta 25 A</BuildingAddress><BuildingNo>B1</BuildingNo></R></B>");
            using (Bc.SaaS())
            {
                Assert.Equal("CASA=Rua A 1 3º Dto", Lists.Pairs(GetCustomersInfo.GetAlternativeAddresByClientID("C0001")));
                BuildingBean building = Assert.Single(GetBuidingInfo.GetAddressToCreateCPE("11", "", "", "", "PT"));
                Assert.Equal(("B1", "Rua Augusta 25 A", new DateTime(2020, 5, 4)), (building.BuildingCode, building.Address, building.MatricialDeclarationDate.Value));
            }
        }

        [Fact]
        public void PostCodesAreListedPerCountryAndGiveTheirCity()
        {
            Db.Insert("Post Code", "Code", "1000-001", "City", "Lisboa", "Country_Region Code", "PT");
            Db.Insert("Post Code", "Code", "28001", "City", "Madrid", "Country_Region Code", "ES");

            // Only the PT post code is expected from GetPostcodeList, and the next line expects
            // only the ES one from GetPostcodeList_ELES.
            Assert.Equal("1000-001 Lisboa PT", string.Join(";", GetPostcodeInfo.GetPostcodeList().Select(p => p.Code + " " + p.City + " " + p.CountryRegionCode)));
            Assert.Equal("28001", Assert.Single(GetPostcodeInfo.GetPostcodeList_ELES()).Code);
            Assert.Equal("Madrid", GetPostcodeInfo.GetCityByPostCode("28001"));
            // A null post code gives an empty string rather than null or an exception.
            Assert.Equal("", GetPostcodeInfo.GetCityByPostCode(null));
        }

        [Fact]
        public void SaaSPostCodesAreAskedByCountry()
        {
            // The service returns the codes of both countries, and each list method is expected to
            // keep only its own country, as in the database path.
            Bc.Records("GetPostcodeList", @"<P><R><Code>1000-001</Code><City>Lisboa</City><CountryRegionCode>PT</CountryRegionCode></R>
                <R><Code>28001</Code><City>Madrid</City><CountryRegionCode>ES</CountryRegionCode></R></P>");
            Bc.Records("GetCityByPostCode", @"<P text=""City""><R><PostCode>28001</PostCode><City>Madrid</City></R></P>");
            using (Bc.SaaS())
            {
                Assert.Equal("1000-001", Assert.Single(GetPostcodeInfo.GetPostcodeList()).Code);
                Assert.Equal("Madrid", Assert.Single(GetPostcodeInfo.GetPostcodeList_ELES()).City);
                Assert.Equal("Madrid", GetPostcodeInfo.GetCityByPostCode("28001"));
            }
        }
    }
}
