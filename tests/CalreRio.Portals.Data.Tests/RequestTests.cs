/*
 * Tests the agents-portal request readers: the request lists of GetRequestsData and the
 * new-contract, owner and creator lookups of GetNewContract. Each test runs twice over the same
 * getters. It first asserts results built from rows passed to Db.Insert, then, inside a Bc.SaaS()
 * scope, results built from the XML records handed to Bc.Records. xUnit builds a fresh instance
 * per test, so the constructor resets the tables before every test. The expected values pin down
 * label texts, date formats, decimal formats and XML escaping.
 */
using System;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 20 (agents' requests) and 21 (new contract requests).</summary>
    public class RequestTests
    {
        public RequestTests()
        {
            // Calling a static member runs the Settings static constructor first, so the
            // application configuration is in place before any getter reads it.
            Settings.Load();
            Db.Clear("Utilities Adhesions", "Customer", "Agents Portal Operation", "Contact");
            // Customer C0001 with VAT PT1 is the customer that Adhesion ties to every request,
            // which is why the assertions expect ClientFiscalId "PT1".
            Db.Insert("Customer", "No_", "C0001", "VAT Registration No_", "PT1");
        }

        /// <summary>
        /// The array alternates column names and values: fixed customer, a local number built as
        /// "L-" plus the request number, status 1, and fixed request, signing and supply-start
        /// dates. Any extra pairs in more are appended after these.
        /// </summary>
        static void Adhesion(string no, int type, string comm, string agent, params object[] more) =>
            Db.Insert("Utilities Adhesions", new object[] { "Request No_", no, "Request Type", type, "Commercialization Type Code", comm, "Agent No", agent,
                "Customer No_", "C0001", "Consumption Local No_", "L-" + no, "Status", 1, "Request Date", new DateTime(2026, 11, 1, 10, 0, 0),
                "Signing Date", new DateTime(2026, 10, 30), "Supply Start Date", new DateTime(2026, 12, 1) }.Concat(more).ToArray());

        [Fact]
        public void AdhesionRequestsPerCommercializationTypeAndAgent()
        {
            // Four requests mixing commercialization type, request type and agent, so each list
            // getter must filter on both type and agent.
            Adhesion("R1", 0, "EL", "AG01");
            Adhesion("R2", 0, "ELES", "AG01");
            Adhesion("R3", 1, "GN", "AG02");
            Adhesion("R4", 0, "EL", "AG02");

            // Only R1 is EL for AG01: R2 is ELES and R4 belongs to AG02. Dates come back day first
            // with hours and minutes, and StatusDate_str is empty because no status date was set.
            RequestBean r1 = Assert.Single(GetRequestsData.GetRequestListByEL("AG01"));
            Assert.Equal(("R1", "L-R1", "C0001", "PT1", "1", "01/11/2026 10:00", "", "AG01"), (r1.No, r1.CPE, r1.ClientId, r1.ClientFiscalId, r1.State, r1.RequestDate_str, r1.StatusDate_str, r1.AgentNo));
            // The agent argument can be a quoted, comma-separated list. The expected order puts R4
            // before R1.
            Assert.Equal(new[] { "R4", "R1" }, GetRequestsData.GetRequestListByEL("'AG01','AG02'").Select(r => r.No));
            Assert.Equal("R2", Assert.Single(GetRequestsData.GetRequestListByES("AG01")).No);
            Assert.Equal("R3", Assert.Single(GetRequestsData.GetRequestListByGN("AG02")).No);
            // R3 is the only GN request and belongs to AG02, so AG01 gets an empty list.
            Assert.Empty(GetRequestsData.GetRequestListByGN("AG01"));
        }

        [Fact]
        public void OtherRequestsOfAnAgentWithTheirLabels()
        {
            // Change Type 4 and Status 0 should map to the Portuguese labels asserted below. No
            // contract number is set on this row.
            Db.Insert("Agents Portal Operation", "Request No_", "R8", "Agent No_", "AG01", "Change Type", 4, "Message", "Quando?", "Status", 0, "Creation Date", new DateTime(2026, 10, 1, 8, 0, 0));
            Db.Insert("Agents Portal Operation", "Request No_", "R9", "Agent No_", "AG02", "Change Type", 16, "Reject Reason", "Duplicado", "Status", 2, "Utilities Contract No_", "K1");

            RequestBean r8 = Assert.Single(GetRequestsData.GetRequestListByOther("AG01"));
            // With no contract number, ContractNo reads "Não Aplicável". Message and
            // MotiveRejection do not carry the stored texts: Message holds the literal "Message"
            // and MotiveRejection is empty.
            Assert.Equal(("Pedido de Informação", "Não Aplicável", "Registado", "Message", "", "01/10/2026 08:00", ""), (r8.ChangeType, r8.ContractNo, r8.State, r8.Message, r8.MotiveRejection, r8.CreationDate_str, r8.StatusDate_str));
            // An empty agent string still returns rows, and the first one is R9 from AG02.
            RequestBean r9 = GetRequestsData.GetRequestListByOther("").First();
            // Change Type 16 and Status 2 become "Alteração Tarifário" and "Rejeitado". This time
            // MotiveRejection holds its own name as text and Message is empty.
            Assert.Equal(("R9", "Alteração Tarifário", "K1", "Rejeitado", "MotiveRejection", ""), (r9.No, r9.ChangeType, r9.ContractNo, r9.State, r9.MotiveRejection, r9.Message));
        }

        [Fact]
        public void SaaSRequestListsComeFromTheAgentsPortal()
        {
            // Three AG01 records, one per commercialization type (EL, ELES, GN). Dates arrive as
            // already-formatted strings, and two of them are empty.
            Bc.Records("GetRequestsList", @"<L>
                <R><AgentNo>AG01</AgentNo><RequestType>0</RequestType><CommercializationTypeCode>EL</CommercializationTypeCode><RequestNo>R1</RequestNo><RequestDate>01/11/2026 10:00</RequestDate>
                <ConsumptionLocalNo>L1</ConsumptionLocalNo><CustomerNo>C0001</CustomerNo><Status>1</Status><StatusDate></StatusDate><VATRegistrationNo>PT1</VATRegistrationNo></R>
                <R><AgentNo>AG01</AgentNo><RequestType>0</RequestType><CommercializationTypeCode>ELES</CommercializationTypeCode><RequestNo>R2</RequestNo><RequestDate></RequestDate>
                <ConsumptionLocalNo>L2</ConsumptionLocalNo><CustomerNo>C0001</CustomerNo><Status>1</Status><StatusDate></StatusDate><VATRegistrationNo>PT1</VATRegistrationNo></R>
                <R><AgentNo>AG01</AgentNo><RequestType>1</RequestType><CommercializationTypeCode>GN</CommercializationTypeCode><RequestNo>R3</RequestNo><RequestDate></RequestDate>
                <ConsumptionLocalNo>L3</ConsumptionLocalNo><CustomerNo>C0001</CustomerNo><Status>1</Status><StatusDate></StatusDate><VATRegistrationNo>PT1</VATRegistrationNo></R></L>");
            // Unlike the database row, ChangeType and Status come as ready-made labels.
            Bc.Records("GetRequestsListByOther", @"<L><R><AgentNo>AG01</AgentNo><RequestNo>R8</RequestNo><RejectReason>Duplicado</RejectReason><Message>Quando?</Message>
                <ChangeType>Pedido de Informação</ChangeType><CreationDate>01/10/2026 08:00</CreationDate><UtilitiesContractNo>K1</UtilitiesContractNo><Status>Rejeitado</Status><StatusDate></StatusDate></R></L>");
            using (Bc.SaaS())
            {
                RequestBean el = Assert.Single(GetRequestsData.GetRequestListByEL("AG01"));
                // CPE is taken from ConsumptionLocalNo ("L1"), and the request date passes through
                // as the record's text.
                Assert.Equal(("R1", "L1", "01/11/2026 10:00", "PT1"), (el.No, el.CPE, el.RequestDate_str, el.ClientFiscalId));
                Assert.Equal("R2", Assert.Single(GetRequestsData.GetRequestListByES("AG01")).No);
                Assert.Equal("R3", Assert.Single(GetRequestsData.GetRequestListByGN("AG01")).No);
                RequestBean other = Assert.Single(GetRequestsData.GetRequestListByOther("AG01"));
                // Bar is " / " and ContractNo comes from UtilitiesContractNo. Message and
                // MotiveRejection again hold their own names rather than the record's texts.
                Assert.Equal(("Message", "MotiveRejection", " / ", "K1"), (other.Message, other.MotiveRejection, other.Bar, other.ContractNo));
            }
        }

        [Fact]
        public void NewContractRequestsReadTheAdhesion()
        {
            // Extra adhesion columns for an EL request. The ampersand in the tariff code and the 1
            // flags are read back below in escaped and boolean form.
            Adhesion("R1", 0, "EL", "AG01", "Owner Code", "O1", "VAT Evidence", 1, "Customer CAE", "01110", "Tariff Code", "T&1", "Contracted Output", 6.9m,
                "Bank Account IBAN", "PT50000201231234567890154", "SEPA Local Instrument", 1, "Electronic Invoice", 1, "Electronic Invoice E-mail", "f@x.pt");
            Adhesion("R2", 0, "ELES", "AG01", "Contracted Output 1 ES", 3.45m, "Contracted Output Price 1 ES", 0.1234567m, "Customer Type ES", 1,
                "ID Doc_ Type Code ES", "NIF", "ID Doc_ No_ ES", "X1", "Cycle Type Code ES", "M", "Bank Account IBAN", "ES91");
            Adhesion("R3", 1, "GN", "AG02", "Use Type", 2, "Use Pressure Code", "BP", "Matricial Declaration Code", "MD1",
                "Matricial Declaration Date", new DateTime(2020, 5, 4), "Consumption Local Fraction", "A", "Bank Account IBAN", "PT77");
            Db.Insert("Contact", "No_", "O1", "Name", "Ana & Lima", "VAT Registration No_", "PT500");

            NewContractBean_EL el = GetNewContract.GetNewContract_EL_ByRequestId("R1");
            // The tariff code comes back XML-escaped. 1 flags become true, SEPA becomes the string
            // "1", and the dates read day first without a time.
            Assert.Equal(("L-R1", "O1", true, "01110", "T&amp;1", "PT50000201231234567890154", "1", "30/10/2026", "01/12/2026", "f@x.pt", true),
                (el.CPE, el.OwnerCode, el.HasVatEvidence, el.CAE, el.TariffCode, el.BankAccountNo, el.SEPA, el.SigningDate, el.SupplyStartDate, el.ElectInvoicingEmail, el.HasElecInvoicing));
            // ContractedOutput is parsed back to a decimal rather than compared as text, so its
            // string form is not fixed by this test.
            Assert.Equal(6.9m, decimal.Parse(el.ContractedOutput));
            NewContractBean_ES es = GetNewContract.GetNewContract_ELES_ByRequestId("R2");
            // ES outputs and prices use four decimals. 3.45 becomes "3.4500"; 0.1234567 becomes
            // "0.1234", cut rather than rounded. The unset second output reads "0.0000", and
            // customer type 1 becomes "F".
            Assert.Equal(("3.4500", "0.1234", "0.0000", "F", "NIF", "X1", "M", "ES91"), (es.OutputVoltage_1, es.OutputPrice_1, es.OutputVoltage_2, es.PersonType, es.DocType, es.DocNumber, es.CycleType, es.BankAccountNo));
            NewContractBean_EL gn = GetNewContract.GetNewContract_GN_ByRequestId("R3");
            // UseType 2 comes back as the string "2", and the matricial date reads day before
            // month.
            Assert.Equal(("2", "BP", "MD1", "04/05/2020", "A", "PT77"), (gn.UseType, gn.UsePressureCode, gn.MatricialCode, gn.MatricialDate, gn.Fraction, gn.BankAccountNo));

            // VAT number and name are joined by "$", and here the name is not escaped.
            Assert.Equal("PT500$Ana & Lima", GetNewContract.GetOwnerNifAndName_ByOwnerCode("O1"));
            // The lowercase "pt500" still matches PT500, and the name is returned XML-escaped.
            Assert.Equal("Ana &amp; Lima", GetNewContract.IsOwnerVATExist_ByOwnerCode("pt500"));
            Assert.Null(GetNewContract.IsOwnerVATExist_ByOwnerCode("PT9"));
            // A leading space and lowercase letters in the agent number still match AG01, the
            // creator of R1.
            Assert.True(GetNewContract.IsLoggedinAgentIsCreatorForRequest("R1", " ag01"));
            Assert.False(GetNewContract.IsLoggedinAgentIsCreatorForRequest("R3", "AG01"));
        }

        /// <summary>A web-service record answering RequestId with every tag given: Has*/Is* true, the rest "v-Tag".</summary>
        static string Record(string requestId, string tags) =>
            $"<R><RequestId>{requestId}</RequestId>" + string.Concat(tags.Split(' ').Select(t => $"<{t}>{(t.StartsWith("Has") || t.StartsWith("Is") ? "true" : "v-" + t)}</{t}>")) + "</R>";

        [Fact]
        public void SaaSNewContractRequestsComeFromTheAgentsPortal()
        {
            // Tag names shared by EL, ELES and GN records. Record fills each tag with "true" or
            // "v-" plus the tag name, so every field can be checked against its own tag.
            const string common = "CPE ClientID HasVatEvidence CAE HasAltAddress AltAddressCode HasElecInvoicing ElectInvoicingEmail CycleType TariffTypeCode TariffCode TariffType "
                + "PaymentTermsCode PaymentMethodCode RequestOrderNo SEPA IsIBANEvidence BankAccountNo SigningDate SupplyStartDate IsMarketUse IsCustomerChange InstallationCAE";
            const string portuguese = common + " OwnerCode CustConditionCode CustPriorityCode CustSpecialNeedCode DGGE ConsumptionType VoltageCode_Contract ContractedOutput";
            // The EL and GN records carry the Portuguese extras; the ELES record carries only the
            // common tags.
            Bc.Records("GetNewContract_EL_ByRequestId", "<L>" + Record("R1", portuguese) + "</L>");
            Bc.Records("GetNewContract_ELES_ByRequestId", "<L>" + Record("R2", common) + "</L>");
            Bc.Records("GetNewContract_GN_ByRequestId", "<L>" + Record("R3", portuguese + " UsePressureCode UseType MatricialCode Fraction MatricialDate") + "</L>");
            Bc.Records("GetOwnerNifAndName_ByOwnerCode", "<L><R><OwnerCode>O1</OwnerCode><Name>Ana</Name><VATRegistrationNo>PT500</VATRegistrationNo></R></L>");
            Bc.Records("IsOwnerVATExist_ByOwnerCode", @"<L text=""Name""><R><VAT>PT500</VAT><Name>Ana</Name></R></L>");
            Bc.Records("IsLoggedinAgentIsCreatorForRequest", @"<L text=""IsCreator""><R><RequestId>R1</RequestId><LoggedinAgent>AG01</LoggedinAgent><IsCreator>true</IsCreator></R></L>");
            using (Bc.SaaS())
            {
                NewContractBean_EL el = GetNewContract.GetNewContract_EL_ByRequestId("R1");
                // IsIBANEvidence starts with "Is", so its record text is "true" and the property
                // is true; the other fields echo "v-" plus their tag.
                Assert.Equal(("v-CPE", "v-BankAccountNo", true, "v-OwnerCode"), (el.CPE, el.BankAccountNo, el.IsIBANEvidence, el.OwnerCode));
                // No record answers R9, so the getter returns null.
                Assert.Null(GetNewContract.GetNewContract_EL_ByRequestId("R9"));
                Assert.Equal("v-BankAccountNo", GetNewContract.GetNewContract_ELES_ByRequestId("R2").BankAccountNo);
                NewContractBean_EL gn = GetNewContract.GetNewContract_GN_ByRequestId("R3");
                Assert.Equal(("v-UseType", "v-MatricialDate", "v-BankAccountNo"), (gn.UseType, gn.MatricialDate, gn.BankAccountNo));
                Assert.Equal("PT500$Ana", GetNewContract.GetOwnerNifAndName_ByOwnerCode("O1"));
                Assert.Equal("Ana", GetNewContract.IsOwnerVATExist_ByOwnerCode("PT500"));
                Assert.True(GetNewContract.IsLoggedinAgentIsCreatorForRequest("R1", "AG01"));
                // The only record is for AG01, so AG02 gets false for the same request.
                Assert.False(GetNewContract.IsLoggedinAgentIsCreatorForRequest("R1", "AG02"));
            }
        }
    }
}
