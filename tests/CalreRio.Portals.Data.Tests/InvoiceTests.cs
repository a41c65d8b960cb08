/*
 * Tests the invoice, balance, billing, search, payment agreement and current account queries for
 * customer C0001. They run first against fixed ledger rows and then against XML records in SaaS
 * mode. Each test instance clears the sales, ledger and contract tables and rebuilds the data
 * through Document. Expected amounts can therefore be traced by hand: K1's open balance, for
 * example, is INV1's remaining 30 plus the 15 instalment. Database dates are relative to today
 * through LastMonth.
 */
using System;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 12 (invoices of a contract), 13 (billing per month), 14 (invoice search and collection), 15 (current account).</summary>
    public class InvoiceTests
    {
        /// <summary>
        /// First day of the previous month. Headers bill that month as their period, while their
        /// documents are posted early in the current month.
        /// </summary>
        static readonly DateTime LastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);

        public InvoiceTests()
        {
            Settings.Load();
            Db.Clear("Sales Invoice Header", "Sales Cr_Memo Header", "Cust_ Ledger Entry", "Detailed Cust_ Ledg_ Entry", "Utilities Contract");
            // Contract K1: invoice INV1 (50, 20 paid, overdue), credit memo CM1 (-10, closed) and
            // agreement instalment PA1-01 (15); multi-contract MK1: invoice INV2 (70).
            Document("Sales Invoice Header", "INV1", "K1", "", 1, 2, 1, 50m, 20m, DateTime.Today.AddDays(-3));
            // A credit memo: document type 3, closed, with a negative amount and a due date still
            // ahead.
            Document("Sales Cr_Memo Header", "CM1", "K1", "", 2, 3, 0, -10m, 0m, DateTime.Today.AddDays(20));
            Document("Sales Invoice Header", "INV2", "", "MK1", 3, 2, 1, 70m, 0m, DateTime.Today.AddDays(20));
            // A null header writes only ledger entries, marked as a payment agreement with
            // external document AC1.
            Document(null, "PA1-01", "K1", "", 4, 2, 1, 15m, 0m, DateTime.Today.AddDays(20));
            // K1's supply start, which a later search uses as its criterion.
            Db.Insert("Utilities Contract", "No_", "K1", "Customer No_", "C0001", "Supply Starting Date", LastMonth);
        }

        /// <summary>
        /// Writes one document: an optional header row, its customer ledger entry, and one or two
        /// detailed entries. The amount is an entry of type 1 and any payment a negative entry of
        /// type 2. These are numbered entry*10 and entry*10+1 so the numbers stay unique across
        /// documents. For example, INV1 gets 10 with 50 and 11 with −20, which leaves 30 open.
        /// </summary>
        static void Document(string header, string no, string contract, string multicom, int entry, int type, int open, decimal amount, decimal paid, DateTime due)
        {
            // The 3rd of the current month, after the whole billed period that headers give as
            // last month.
            DateTime posted = LastMonth.AddMonths(1).AddDays(2);
            if (header != null)
                Db.Insert(header, "No_", no, "Bill-to Customer No_", "C0001", "Utilities Contract No_", contract, "Multicom Contract No_", multicom,
                    "Supply Invoice", 1, "Posting Date", posted, "Due Date", due, "Starting Date", LastMonth, "Ending Date", LastMonth.AddMonths(1).AddDays(-1));
            Db.Insert("Cust_ Ledger Entry", "Entry No_", entry, "Customer No_", "C0001", "Document Type", type, "Document No_", no, "Open", open,
                "Utilities Contract No_", contract, "Multicom Contract No_", multicom, "Due Date", due, "Posting Date", posted, "Document Date", posted,
                "Payment Agreement", header == null ? 1 : 0, "External Document No_", header == null ? "AC1" : "");
            Db.Insert("Detailed Cust_ Ledg_ Entry", "Entry No_", entry * 10, "Cust_ Ledger Entry No_", entry, "Entry Type", 1, "Amount", amount, "Customer No_", "C0001");
            if (paid != 0)
                Db.Insert("Detailed Cust_ Ledg_ Entry", "Entry No_", entry * 10 + 1, "Cust_ Ledger Entry No_", entry, "Entry Type", 2, "Amount", -paid, "Customer No_", "C0001");
        }

        [Fact]
        public void ContractInvoicesAndCreditMemosWithWhatIsPending()
        {
            var invoices = GetInvoicesInfo.GetInvoicesByContractID("K1");

            // The credit memo comes first, then the invoice.
            Assert.Equal(new[] { "CM1", "INV1" }, invoices.Select(i => i.DocumentNumber));
            InvoicesBean inv1 = invoices[1];
            // The pending value is the amount less the payment, 50 − 20 = 30. An open entry reads
            // Pendente with PendingB 1.
            Assert.Equal(("Fatura", 50m, 30m, "Pendente", (byte?)1), (inv1.DocumentType, inv1.Value.Value, inv1.PendingValue.Value, inv1.Pending, inv1.PendingB));
            Assert.Equal((LastMonth, LastMonth.AddMonths(1).AddDays(-1)), (inv1.StartingDate.Value, inv1.EndingDate.Value));
            // The closed credit memo reads Pago.
            Assert.Equal(("Nota Crédito", "Pago"), (invoices[0].DocumentType, invoices[0].Pending));
            // The two latest values, in the same order as the full list.
            Assert.Equal(new decimal?[] { -10m, 50m }, GetInvoicesInfo.GetLast2InvoicesByContractID("K1").Select(i => i.Value));
        }

        [Fact]
        public void MultiContractNumbersSelectTheMultiContractColumns()
        {
            // The mc| prefix switches to the multi-contract columns. The bare MK1 is looked for
            // among ordinary contract numbers and finds nothing.
            Assert.Equal("INV2", Assert.Single(GetInvoicesInfo.GetInvoicesByContractID("mc|MK1")).DocumentNumber);
            Assert.Equal(70m, Assert.Single(GetInvoicesInfo.GetLast2InvoicesByContractID("mc|MK1")).Value);
            Assert.Empty(GetInvoicesInfo.GetInvoicesByContractID("MK1"));
        }

        [Fact]
        public void OpenBalancesByContractOrClientAndOverdue()
        {
            // Only open entries count: INV1's remaining 30 plus the 15 instalment gives 45 over 2
            // documents, and the closed credit memo is left out. The scope word is accepted in
            // lower case.
            InvoicesBean byContract = Assert.Single(GetInvoicesInfo.GetInvoicesCreditByContractID("K1", DateTime.Now, "contract"));
            Assert.Equal((45m, "2"), (byContract.Value.Value, byContract.TotalDocs));
            // By client, the open INV2 adds 70: 30 + 70 + 15 = 115 over 3 documents.
            InvoicesBean byClient = Assert.Single(GetInvoicesInfo.GetInvoicesCreditByContractID(null, DateTime.Now, "CLIENT", "C0001"));
            Assert.Equal((115m, "3"), (byClient.Value.Value, byClient.TotalDocs));
            // Only INV1 is past its due date, so the overdue total is its remaining 30.
            InvoicesBean overdue = Assert.Single(GetInvoicesInfo.GetInvoicesCreditVencByContractID("K1", DateTime.Now, "CONTRACT"));
            Assert.Equal((30m, "1"), (overdue.Value.Value, overdue.TotalDocs));
            Assert.Equal(30m, Assert.Single(GetInvoicesInfo.GetInvoicesCreditVencByContractID(null, DateTime.Now, "CLIENT", "C0001")).Value);
        }

        [Fact]
        public void PaymentAgreementInstalmentsOfAContract()
        {
            PaymentAgreementBean instalment = Assert.Single(GetInvoicesInfo.GetPaymentAgreementByContractID("K1"));

            // EntryNumber is ledger entry 4 as text, and Agreement is the external document number
            // AC1.
            Assert.Equal(("4", "PA1-01", "AC1", "Pendente", 1m, 15m), (instalment.EntryNumber, instalment.DocumentNumber, instalment.Agreement, instalment.Pending, instalment.PendingB.Value, instalment.Value.Value));
        }

        [Fact]
        public void BillingPerMonthCoversTheLastSixMonths()
        {
            // Months run newest first, starting with the current month.
            var months = GetInvoicesInfo.GetBillingPerMonthByContractIDAndYear("K1", DateTime.Now);

            Assert.Equal(6, months.Count);
            // The current month shows nothing billed, although both K1 documents were posted in
            // it.
            Assert.Equal((LastMonth.AddMonths(1).ToString("MMM/yy"), 0m), (months[0].XValue, months[0].Value.Value));
            // Last month, the headers' billing period, holds INV1's 50 plus the credit memo's −10.
            // INV2 belongs to the multi-contract MK1 and is not counted for K1.
            Assert.Equal((LastMonth.ToString("MMM/yy"), 40m), (months[1].XValue, months[1].Value.Value));
            Assert.Equal(40m, GetInvoicesInfo.GetValuePerMonthByContractIDAndYear("K1"));
        }

        [Fact]
        public void SearchFindsOpenDocumentsAndInstalmentsAndCollectionById()
        {
            // Criteria are written as KIND$value. The closed credit memo is left out, and the
            // instalment, which has no header, has no starting date.
            var byContract = GetInvoicesInfo.GetInvoicesBySearch("CONTRACT$K1");
            Assert.Equal(new[] { "INV1:Fatura", "PA1-01:Prestação" }, byContract.Select(i => i.DocumentNumber + ":" + i.DocumentType).OrderBy(x => x));
            Assert.Null(byContract.Single(i => i.DocumentNumber == "PA1-01").StartingDate);
            // INV% acts as a wildcard over invoice numbers and reaches both the contract and the
            // multi-contract invoice.
            Assert.Equal(new[] { "INV1", "INV2" }, GetInvoicesInfo.GetInvoicesBySearch("DOCUMENT$INVOICE|INV%").Select(i => i.DocumentNumber).OrderBy(x => x));
            // A semicolon joins criteria, narrowing the client's documents to one number.
            Assert.Equal("INV2", Assert.Single(GetInvoicesInfo.GetInvoicesBySearch("CLIENT$C0001;DOCUMENT$INVOICE|INV2")).DocumentNumber);
            Db.Insert("Utilities Contract", "No_", "K2", "Customer No_", "C0001", "Supply Starting Date", LastMonth.AddYears(-1));
            Document("Sales Invoice Header", "INV3", "K2", "MK3", 5, 2, 1, 30m, 0m, DateTime.Today.AddDays(20));
            // The supply start date is written month/day/year and ends with a pipe. K2 started a
            // year earlier, so only K1's open documents match.
            Assert.Equal(new[] { "INV1", "PA1-01" }, GetInvoicesInfo.GetInvoicesBySearch("SUPPLYSTARTINGDATE$" + LastMonth.ToString("MM/dd/yyyy") + "|").Select(i => i.DocumentNumber).OrderBy(x => x));
            // mc| works in a contract search too, reaching INV3 through MK3.
            Assert.Equal("INV3", Assert.Single(GetInvoicesInfo.GetInvoicesBySearch("CONTRACT$mc|MK3")).DocumentNumber);

            // Collection ids are comma-separated, and the trailing comma adds no result.
            InvoicesBean collected = Assert.Single(GetInvoicesInfo.GetCollectionInvoicesById("PA1-01,"));
            Assert.Equal(("Prestação", 15m, "Pendente"), (collected.DocumentType, collected.Value.Value, collected.Pending));
        }

        [Fact]
        public void CurrentAccountListsTheMovementsWithARunningBalance()
        {
            // Called with the customer number. Movements come with the newest ledger entry first.
            var movements = GetCurrentAccount.GetCurrentAccountByContractID("C0001");

            Assert.Equal(new[] { "Mensalidade Nº PA1-01", "Factura Nº INV2", "Nota Crédito Nº CM1", "Factura Nº INV1" }, movements.Select(m => m.MovDescription));
            // The oldest movement opens the running balance with its own 50.
            Assert.Equal(("K1 / C0001", 50m, 50m), (movements[3].ContractClient, movements[3].MovValue.Value, movements[3].ControlBalance.Value));
            // The newest movement holds the closing balance of 105. That equals the sum of every
            // detailed entry inserted: 50 − 20 − 10 + 70 + 15.
            Assert.Equal(105m, movements[0].ControlBalance);
            // With true as the second argument, the multi-contract number MK1 shows in place of
            // INV2's empty contract number.
            Assert.Equal("MK1 / C0001", GetCurrentAccount.GetCurrentAccountByContractID("C0001", true)[1].ContractClient);
        }

        [Fact]
        public void SaaSInvoicesComeFromTheCustomerPortal()
        {
            // Dates are written day-month-year. The K9 record belongs to another contract and is
            // expected to be dropped. The empty Ending_Date and Sum_ValorPendente cells exercise
            // missing values.
            Bc.Records("GetInvoicesByContractID", @"<I><R><ContractID>K1</ContractID><EntryNo>7</EntryNo><DocumentNo>INV7</DocumentNo><Tipo_Documento>Fatura</Tipo_Documento>
                <Due_Date>05-11-2026</Due_Date><Posting_Date>05-10-2026</Posting_Date><Valor>50.004</Valor><Sum_ValorPendente>30</Sum_ValorPendente>
                <Starting_Date>01-09-2026</Starting_Date><Ending_Date></Ending_Date><Pendente>Pendente</Pendente></R>
                <R><ContractID>K1</ContractID><EntryNo>6</EntryNo><DocumentNo>INV6</DocumentNo><Tipo_Documento>Fatura</Tipo_Documento><Due_Date></Due_Date><Posting_Date></Posting_Date>
                <Valor>1</Valor><Sum_ValorPendente></Sum_ValorPendente><Starting_Date></Starting_Date><Ending_Date></Ending_Date><Pendente>Pago</Pendente></R>
                <R><ContractID>K9</ContractID><EntryNo>5</EntryNo><DocumentNo>INV5</DocumentNo><Tipo_Documento>Fatura</Tipo_Documento><Due_Date></Due_Date><Posting_Date></Posting_Date>
                <Valor>1</Valor><Sum_ValorPendente></Sum_ValorPendente><Starting_Date></Starting_Date><Ending_Date></Ending_Date><Pendente>Pago</Pendente></R></I>");
            Bc.Records("GetPaymentAgreementByContractID", @"<P><R><ContractID>K1</ContractID><EntryNo>4</EntryNo><DocumentNo>PA1-01</DocumentNo><Agreement>AC1</Agreement>
                <Pendente>Pendente</Pendente><PendenteB>1</PendenteB><Due_Date>01-12-2026</Due_Date><Posting_Date></Posting_Date><Valor>15</Valor><Valor_Pendente>15</Valor_Pendente></R></P>");
            using (Bc.SaaS())
            {
                var invoices = GetInvoicesInfo.GetInvoicesByContractID("K1");
                Assert.Equal(2, invoices.Count);
                // 50.004 comes back as 50, and the posting date fills EmissionDate.
                Assert.Equal((7, 50m, 30m, new DateTime(2026, 10, 5), new DateTime(2026, 9, 1)), (invoices[0].EntryNo, invoices[0].Value.Value, invoices[0].PendingValue.Value, invoices[0].EmissionDate.Value, invoices[0].StartingDate.Value));
                // An empty Ending_Date gives null rather than a default date.
                Assert.Null(invoices[0].EndingDate);
                // The order follows the served records.
                Assert.Equal(new[] { "INV7", "INV6" }, GetInvoicesInfo.GetLast2InvoicesByContractID("K1").Select(i => i.DocumentNumber));

                PaymentAgreementBean instalment = Assert.Single(GetInvoicesInfo.GetPaymentAgreementByContractID("K1"));
                // PendenteB reads as 1, and the due date is parsed day first.
                Assert.Equal(("AC1", 1m, new DateTime(2026, 12, 1)), (instalment.Agreement, instalment.PendingB.Value, instalment.DueDate.Value));
            }
        }

        [Fact]
        public void SaaSBalancesBillingAndCurrentAccount()
        {
            Bc.Records("GetInvoicesCreditByContractID", "<C><R><ByContractOrClient>CLIENT</ByContractOrClient><totRemaining_Value>115.5</totRemaining_Value><totDocuments>3</totDocuments></R></C>");
            Bc.Records("GetInvoicesCreditVencByContractID", "<C><R><ContractID>K1</ContractID><totRemaining_Value>30</totRemaining_Value><totDocuments>1</totDocuments></R></C>");
            // The months are served newest first, as day-month-year dates with decimal values.
            Bc.Records("GetBillingPerMonthByContractIDAndYear", "<B><R><Month>01-10-2026</Month><Value>40.5</Value></R><R><Month>01-09-2026</Month><Value>0</Value></R></B>");
            // Two Valor records, expected summed: 40.5 + 9.5 = 50.
            Bc.Records("GetValuePerMonthByContractIDAndYear", "<B><R><Valor>40.5</Valor></R><R><Valor>9.5</Valor></R></B>");
            Bc.Records("GetCurrentAccountByContractID", @"<A><R><strClientID>C0001</strClientID><Posting_Date>05-10-2026</Posting_Date><Value_Date></Value_Date>
                <Contract_Client>K1 / C0001</Contract_Client><Mov_Description>Factura Nº INV1</Mov_Description><Mov_Value>50.004</Mov_Value><Control_Balance></Control_Balance></R></A>");
            using (Bc.SaaS())
            {
                Assert.Equal((115.5m, "3"), (GetInvoicesInfo.GetInvoicesCreditByContractID(null, DateTime.Now, "CLIENT", "C0001")[0].Value.Value, GetInvoicesInfo.GetInvoicesCreditByContractID(null, DateTime.Now, "CLIENT", "C0001")[0].TotalDocs));
                Assert.Equal(30m, Assert.Single(GetInvoicesInfo.GetInvoicesCreditVencByContractID("K1", DateTime.Now, "CONTRACT")).Value);
                var months = GetInvoicesInfo.GetBillingPerMonthByContractIDAndYear("K1", DateTime.Now);
                // The first served month is formatted as MMM/yy and keeps its 40.5.
                Assert.Equal((new DateTime(2026, 10, 1).ToString("MMM/yy"), 40.5m), (months[0].XValue, months[0].Value.Value));
                Assert.Equal(50m, GetInvoicesInfo.GetValuePerMonthByContractIDAndYear("K1"));
                CurrentAccountBean movement = Assert.Single(GetCurrentAccount.GetCurrentAccountByContractID("C0001"));
                // Mov_Value 50.004 becomes 50, the empty Control_Balance becomes 0, and the empty
                // Value_Date becomes null.
                Assert.Equal(("Factura Nº INV1", 50m, 0m, (DateTime?)null), (movement.MovDescription, movement.MovValue.Value, movement.ControlBalance.Value, movement.ValueDate));
            }
        }
    }
}
