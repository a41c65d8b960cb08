/*
 * Reads a customer's billing documents, balances and chart data for a contract, a client or a
 * free-form search, from one of two back ends chosen on each call by
 * GetDataAux.GetClientConfig().IsSaaS. When that flag is true, a method posts a JSON body through
 * ProcessData.CallBusinessCentralWS, base64-decodes the reply and pairs same-named XML tags by
 * position. Otherwise it assembles T-SQL whose table names and column suffixes come from the tuple
 * returned by GenericMethods.GetQueryHelpers(); Item1 equal to "ON" switches to a layout with
 * extension tables. SQL results come through a SqlDataSource, whose parameters are added by
 * AddSelectParameter, after GetContractNumber strips the "mc|" prefix and AddSearchParameter names
 * search values.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace CalreRio.Portals.Data.GetData
{
    /// <summary>
    /// Holds only static readers and keeps no state between calls. Each method looks up the
    /// configuration and helper tuple it needs on every call and builds its own SqlDataSource or
    /// web-service request. GetInvoicesBySearch and GetCollectionInvoicesById have no web-service
    /// branch and always query SQL.
    /// </summary>
    public class GetInvoicesInfo
    {
        /// <summary>
        /// Returns the amounts of the two most recent supply documents of a contract, filling only
        /// Value on each bean. In SaaS mode it reuses GetInvoicesByContractID and keeps the first
        /// two entries. Otherwise one SQL statement unions invoice and credit-memo amounts and
        /// keeps the two highest ledger entry numbers. Any exception yields an empty list, so
        /// callers see a failure the same way as a contract with no documents.
        /// </summary>
        public static List<InvoicesBean> GetLast2InvoicesByContractID(string ContractID)
        {
            try
            {
                List<InvoicesBean> my2Invoices = new List<InvoicesBean>();
                // The back end is decided per call from the client configuration, so a change to
                // IsSaaS takes effect on the next call without any state to reset.
                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                if (clientConfig.IsSaaS == true)
                {
                    // The helper-tuple check and the web call both run inside
                    // GetInvoicesByContractID, which returns an empty list rather than null on
                    // every failure path, so Take below always has a list to work on.
                    List<InvoicesBean> allInvoicesFromContract = GetInvoicesByContractID(ContractID);

                    // Take(2) keeps the service's own ordering, so which two entries come back
                    // depends on how the service sorts its reply. A list of zero or one entries is
                    // returned as it is.
                    my2Invoices = allInvoicesFromContract.Take(2).ToList();
                }
                else
                {
                    // Only this branch needs the helper tuple directly. If the tuple is missing,
                    // the result is an empty list before any SQL is built.
                    var queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null)
                        return new List<InvoicesBean>();

                    StringBuilder selectCommand = new StringBuilder();
                    // The outer query reads a derived table HIST. HIST unions one row per detailed
                    // ledger line for invoices and for credit memos, tagged with the ledger entry
                    // number as myorder. TOP 2 with ORDER BY myorder DESC then keeps the two
                    // highest entry numbers. The FROM list is left open here because the table
                    // names that follow depend on the layout.
                    selectCommand.Append(@"select top 2 
                                    myorder, HIST.Valor 
                                from 
                                    ( 
                                        SELECT 
                                            b.[Entry No_] as myorder,
                                            CONVERT(decimal(18, 2), c.Amount) AS Valor
                                        FROM ");
                    // With Item1 equal to "ON", the header table name gets the Item5 suffix and is
                    // inner-joined on the document number to a second header table with the Item4
                    // suffix, aliased aExt. Otherwise the plain header table is used with no
                    // suffix. Both forms end with a comma, because b and c are added in the
                    // comma-join style and linked in WHERE.
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item5 + "] a" +
                                    @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item4 + "] aExt On a.[No_] = aExt.[No_], ");
                    }
                    else
                    {
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + "] a, ");
                    }
                    // b is the customer ledger entry table and c holds its detailed entries. Their
                    // names follow the pattern "[" + Item2 + "$" + renamed object + Item5 + "]",
                    // which recurs across this class. WHERE is opened here so the contract filter
                    // can follow.
                    selectCommand.Append(@"[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] b, 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c
                                WHERE ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        // A contract ID starting with "mc|" is compared with the multi-contract
                        // column; any other ID is compared with the utilities-contract column. In
                        // both cases @ContractID later receives the ID without the prefix. The ON
                        // layout reads these columns and the supply-invoice flag from aExt, with
                        // the HUHYD suffix; the other layout reads them from a.
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        }
                        else
                        {
                            selectCommand.Append("aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        }
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                        else
                        {
                            selectCommand.Append("a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                    }
                    // These conditions chain header, ledger entry and detail rows together. The
                    // ledger entry must belong to the bill-to customer, carry Document Type 2 and
                    // share the header's number, and only detail lines with Entry Type 1
                    // contribute. UNION ALL keeps duplicate amounts instead of collapsing them.
                    selectCommand.Append(@"AND b.[Customer No_] = a.[Bill-to Customer No_] 
                                        AND b.[Document Type] = 2 
                                        AND b.[Document No_] = a.[No_] 
                                        and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                        and c.[Entry Type] = 1
                                UNION ALL
                                    SELECT 
                                        b.[Entry No_] as myorder,
                                        CONVERT(decimal(18, 2), c.Amount) AS Valor
                                    FROM");
                    // The second half of the union mirrors the first but reads the credit-memo
                    // header, whose name, unlike the invoice header's, passes through
                    // RenameSqlObject. Its column list must keep the same order and types as the
                    // first SELECT for the union to be valid.
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item5 + "] a" +
                                    @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item4 + "] aExt On a.[No_] = aExt.[No_], ");
                    }
                    else
                    {
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + "] a, ");
                    }
                    selectCommand.Append(@"[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] b, 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c
                                WHERE ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        }
                        else
                        {
                            selectCommand.Append("aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        }
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                        else
                        {
                            selectCommand.Append("a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                    }
                    // The credit-memo half uses Document Type 3 with the same chain. Closing the
                    // derived table here makes TOP and ORDER BY apply to the union as a whole
                    // rather than to either half.
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                            AND b.[Document Type] = 3 
                                            AND b.[Document No_] = a.[No_] 
                                            and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                            and c.[Entry Type] = 1
                                        ) HIST
                                ORDER BY 
                                    myorder DESC");

                    // A fresh SqlDataSource is built per call. Its Select runs the statement with
                    // the connection string from GenericMethods and the parameter added below.
                    SqlDataSource ds = new SqlDataSource();
                    ds.ConnectionString = GenericMethods.GetConnectionString();
                    ds.SelectCommand = selectCommand.ToString();
                    // Only @ContractID is referenced. For "mc|123" it is bound as "123", and the
                    // prefix has already chosen the column above.
                    AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));

                    // Select with DataSourceSelectArguments.Empty returns a DataView in the
                    // control's default dataset mode, hence the cast. Each row is then read
                    // through DataRowView by column alias.
                    DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                    foreach (DataRowView dataRow in dv)
                    {
                        // Valor is produced by CONVERT(decimal(18, 2)) in SQL, so the unboxing
                        // cast to decimal? matches its type. Every other bean field keeps its
                        // default.
                        my2Invoices.Add(new InvoicesBean { Value = ((decimal?)dataRow["Valor"]) });
                    }
                }

                return my2Invoices;
            }
            catch (Exception)
            {
                // Every exception, whether from SQL, conversion or configuration, collapses to an
                // empty list.
                return new List<InvoicesBean> { };
            }
        }

        /// <summary>
        /// Returns every supply invoice and credit memo of a contract with dates, amount, remaining
        /// amount and a status text. On the SQL path, the highest ledger entry number comes first.
        /// GetLast2InvoicesByContractID depends on this method in SaaS mode. A missing helper
        /// tuple, an error reply or any exception gives an empty list, never null.
        /// </summary>
        public static List<InvoicesBean> GetInvoicesByContractID(string ContractID)
        {
            try
            {
                List<InvoicesBean> myContractInvoices = new List<InvoicesBean>();
                // This check comes before the mode test, so a null helper tuple empties the result
                // in SaaS mode as well as on the SQL path.
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return new List<InvoicesBean>();

                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                if (clientConfig.IsSaaS == true)
                {
                    // The body is a one-property JSON object named ContractID, serialized indented
                    // as UTF-8. It carries the ID with any "mc|" prefix intact, because
                    // GetContractNumber is applied only on the SQL path.
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        ContractID
                    }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // Task.Run moves the asynchronous call to a thread-pool thread, and .Result
                    // blocks until it completes, keeping this method synchronous. The last
                    // argument names the service operation.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, myContent, clientConfig.WSCustomerPortal, "GetInvoicesByContractID")).Result;

                    // An empty string or the literal "ERROR" counts as failure. The list is then
                    // returned empty without further parsing.
                    if (!string.IsNullOrEmpty(result) && result != "ERROR")
                    {
                        // The reply is a base64 string whose decoded bytes form an XML document.
                        // Invalid base64 or malformed XML throws and ends in the catch's empty
                        // list.
                        MemoryStream stream = new MemoryStream(Convert.FromBase64String(result));

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(stream);

                        // GetElementsByTagName searches the whole document, so each list holds
                        // every occurrence of its tag in document order, and record i is assembled
                        // from item i of each list. The service must therefore emit all ten tags
                        // once per record in the same order. If a tag is missing, its list is
                        // shorter, Item(i) returns null, and reading InnerText throws.
                        XmlNodeList nodEntryNo = xmlDoc.GetElementsByTagName("EntryNo");
                        XmlNodeList nodDocumentNo = xmlDoc.GetElementsByTagName("DocumentNo");
                        XmlNodeList nodtipoDoc = xmlDoc.GetElementsByTagName("Tipo_Documento");
                        XmlNodeList nodDueDate = xmlDoc.GetElementsByTagName("Due_Date");
                        XmlNodeList nodPostingDate = xmlDoc.GetElementsByTagName("Posting_Date");
                        XmlNodeList nodValue = xmlDoc.GetElementsByTagName("Valor");
                        XmlNodeList nodRemValue = xmlDoc.GetElementsByTagName("Sum_ValorPendente");
                        XmlNodeList nodStartDate = xmlDoc.GetElementsByTagName("Starting_Date");
                        XmlNodeList nodEndDate = xmlDoc.GetElementsByTagName("Ending_Date");
                        XmlNodeList nodPending = xmlDoc.GetElementsByTagName("Pendente");

                        // EntryNo drives the count. For a reply with three EntryNo tags, indexes
                        // 0, 1 and 2 are read from every other list.
                        for (int i = 0; i < nodEntryNo.Count; i++)
                        {
                            // Empty date tags become null and empty amounts become zero. Dates are
                            // parsed with pt-PT culture rules and amounts with the invariant
                            // culture, which uses a dot as decimal separator. Both amounts are
                            // rounded to two places with decimal.Round's default banker's
                            // rounding, so "12.345" becomes 12.34 and "12.355" becomes 12.36.
                            // EntryNo goes through Int32.Parse, and PendingB is not filled on this
                            // path.
                            myContractInvoices.Add(new InvoicesBean
                            {
                                EntryNo = Int32.Parse(nodEntryNo.Item(i).InnerText),
                                DocumentNumber = nodDocumentNo.Item(i).InnerText,
                                EmissionDate = (nodPostingDate.Item(i).InnerText == "" ? ((DateTime?)null) : DateTime.Parse(nodPostingDate.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"))),
                                PayDate = (nodDueDate.Item(i).InnerText == "" ? ((DateTime?)null) : DateTime.Parse(nodDueDate.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"))),
                                Value = (nodValue.Item(i).InnerText == "" ? decimal.Zero : decimal.Round(decimal.Parse(nodValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture), 2)),
                                PendingValue = (nodRemValue.Item(i).InnerText == "" ? decimal.Zero : decimal.Round(decimal.Parse(nodRemValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture), 2)),
                                Pending = nodPending.Item(i).InnerText,
                                DocumentType = nodtipoDoc.Item(i).InnerText,
                                StartingDate = (nodStartDate.Item(i).InnerText == "" ? ((DateTime?)null) : DateTime.Parse(nodStartDate.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"))),
                                EndingDate = (nodEndDate.Item(i).InnerText == "" ? ((DateTime?)null) : DateTime.Parse(nodEndDate.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT")))
                            });
                        }
                    }
                }
                else
                {
                    // The SQL path builds one statement: a UNION ALL of an invoice SELECT and a
                    // credit-memo SELECT with identical column lists, sorted at the end by ledger
                    // entry number.
                    StringBuilder selectCommand = new StringBuilder();
                    // Each row is one detailed ledger line: Valor is its amount, and
                    // Valor_Pendente is a correlated subquery summing all detail amounts recorded
                    // for the same ledger entry. The subquery is left open here because the layout
                    // branch that follows writes its closing parenthesis together with any extra
                    // filter.
                    selectCommand.Append(@"SELECT 
                                    b.[Entry No_],
                                    a.[No_] AS Document_No_,
                                    'Fatura' AS Tipo_Documento,
                                    b.[Open] AS PendenteB,
                                    a.[Due Date] AS Due_Date,
                                    a.[Posting Date] AS Posting_Date,
                                    CONVERT(decimal(18, 2), c.Amount) AS Valor,
                                    ( 
                                    SELECT 
                                        Sum(CONVERT(DECIMAL(18, 2), Amount))
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                    WHERE  
                                        [Cust_ Ledger Entry No_] = b.[Entry No_] ");
                    // In the ON layout, both the header and the ledger table are inner-joined to
                    // their extensions, aExt and bExt. Rows without an extension row therefore
                    // drop out. Period dates come from aExt and the payment agreement number from
                    // bExt.
                    if (queryHelpers.Item1 == "ON")
                    {
                        // The subquery closes at once, with no further filter. Pendente is 'Pago'
                        // or 'Pendente' according to b.[Open] being 0 or 1, with '*' appended when
                        // a payment agreement number is set. An open entry with an agreement
                        // therefore reads 'Pendente*'.
                        selectCommand.Append(@") AS Valor_Pendente,
                                        aExt.[Starting Date HUHYD] AS Starting_Date,
                                        aExt.[Ending Date HUHYD] AS Ending_Date,
                                        CASE b.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(bExt.[Payment Agreement No_ HUHYD] <> '', '*', '') AS Pendente
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item5 + "] a" +
                                    @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item4 + "] aExt ON a.[No_] = aExt.[No_]," +
                                        @"
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] b" +
                                    @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] bExt ON bExt.[Entry No_] = b.[Entry No_], ");
                    }
                    else
                    {
                        // The other layout closes the subquery only after adding [Excluded from
                        // calculation] = 0, so excluded detail lines do not count toward
                        // Valor_Pendente here. It reads dates and the agreement number from a and
                        // b directly, and those two table names carry no Item5 suffix.
                        selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                        a.[Starting Date] AS Starting_Date,
                                        a.[Ending Date] AS Ending_Date,
                                        CASE b.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(b.[Payment Agreement No_] <> '', '*', '') AS Pendente
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + @"] a,
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] b, ");
                    }
                    // c supplies the per-line amounts, and its name keeps the Item5 suffix in both
                    // layouts. WHERE is opened for the contract filter.
                    selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c WHERE ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        // The column choice follows the same "mc|" rule as the other contract
                        // readers; only the alias and the HUHYD suffix differ by layout.
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1  ");
                        }
                        else
                        {
                            selectCommand.Append("aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        }
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                        else
                        {
                            selectCommand.Append("a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                    }
                    // After the invoice chain (Document Type 2, detail Entry Type 1), UNION ALL
                    // starts the credit-memo SELECT, labelled 'Nota Crédito' instead of 'Fatura'.
                    // Keeping the column order identical to the first SELECT is what lets the
                    // union work and the later reads by alias find each column.
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                    AND b.[Document Type] = 2 
                                    AND b.[Document No_] = a.[No_] 
                                    and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                    and c.[Entry Type]=1
                                UNION ALL
                                SELECT 
                                    b.[Entry No_],
                                    a.[No_] AS Document_No_,
                                    'Nota Crédito' AS Tipo_Documento,
                                    b.[Open] AS PendenteB,
                                    a.[Due Date] AS Due_Date,
                                    a.[Posting Date] AS Posting_Date,
                                    CONVERT(decimal(18, 2), c.Amount) AS Valor,
                                    ( 
                                    SELECT 
                                        Sum(CONVERT(DECIMAL(18, 2), Amount))
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                    WHERE  
                                        [Cust_ Ledger Entry No_] = b.[Entry No_] ");
                    // The credit-memo half repeats the layout choice, reading from the renamed
                    // credit-memo header and its extension, with the same status expression.
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append(@") AS Valor_Pendente,
                                        aExt.[Starting Date HUHYD] AS Starting_Date,
                                        aExt.[Ending Date HUHYD] AS Ending_Date,
                                        CASE b.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(bExt.[Payment Agreement No_ HUHYD] <> '', '*', '') AS Pendente
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item5 + "] a" +
                                    @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item4 + "] aExt ON a.[No_] = aExt.[No_]," +
                                        @"
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] b" +
                                    @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] bExt ON bExt.[Entry No_] = b.[Entry No_], ");
                    }
                    else
                    {
                        // As in the invoice half, only this layout applies the exclusion filter to
                        // Valor_Pendente.
                        selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                        a.[Starting Date] AS Starting_Date,
                                        a.[Ending Date] AS Ending_Date,
                                        CASE b.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(b.[Payment Agreement No_] <> '', '*', '') AS Pendente
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + @"] a,
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] b, ");
                    }
                    selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c WHERE ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1  ");
                        }
                        else
                        {
                            selectCommand.Append("aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        }
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                        {
                            selectCommand.Append("a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                        else
                        {
                            selectCommand.Append("a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        }
                    }
                    // ORDER BY after the last SELECT sorts the whole union. [Entry No_] resolves
                    // to the first SELECT's unaliased column, so the highest entry numbers come
                    // first.
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                    AND b.[Document Type] = 3 
                                    AND b.[Document No_] = a.[No_] 
                                    and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                    and c.[Entry Type] = 1
                                ORDER  BY 
                                    [Entry No_] DESC");

                    SqlDataSource ds = new SqlDataSource();
                    ds.ConnectionString = GenericMethods.GetConnectionString();
                    ds.SelectCommand = selectCommand.ToString();
                    // The single parameter receives the contract number without the "mc|" prefix,
                    // while the prefix has already decided which column is compared.
                    AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));

                    DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                    foreach (DataRowView dataRow in dv)
                    {
                        // Columns are read by alias. Posting_Date, Due_Date, Valor, Valor_Pendente
                        // and PendenteB are unboxed directly, while the two period dates are
                        // compared with DBNull.Value first and become null when absent. PendingB
                        // is filled only on this SQL path.
                        myContractInvoices.Add(new InvoicesBean
                        {
                            DocumentNumber = dataRow["Document_No_"].ToString(),
                            EmissionDate = (DateTime?)dataRow["Posting_Date"],
                            PayDate = (DateTime?)dataRow["Due_Date"],
                            Value = (decimal?)dataRow["Valor"],
                            PendingValue = (decimal?)dataRow["Valor_Pendente"],
                            Pending = dataRow["Pendente"].ToString(),
                            PendingB = (byte?)dataRow["PendenteB"],
                            DocumentType = dataRow["Tipo_Documento"].ToString(),
                            StartingDate = (dataRow["Starting_Date"] != DBNull.Value ? (DateTime?)dataRow["Starting_Date"] : ((DateTime?)null)),
                            EndingDate = (dataRow["Ending_Date"] != DBNull.Value ? (DateTime?)dataRow["Ending_Date"] : ((DateTime?)null))
                        });
                    }
                }

                return myContractInvoices;
            }
            catch (Exception)
            {
                // Any exception yields an empty list, the same value a contract without documents
                // produces.
                return new List<InvoicesBean> { };
            }
        }

        /// <summary>
        /// Returns the open balance of a contract or a client as one bean. Value is the summed
        /// remaining amount and TotalDocs is the row count as text. ByContractOrClient chooses the
        /// grouping, compared case-insensitively with "CONTRACT" and "CLIENT". Unlike the list
        /// readers, this method returns null for a missing helper tuple, an error reply or any
        /// exception, so callers must check for null separately from an empty list.
        /// </summary>
        public static List<InvoicesBean> GetInvoicesCreditByContractID(string ContractID, DateTime date, string ByContractOrClient, string ClientID = null)
        {
            try
            {
                // Stays empty when the SQL grouping finds no open entries or the reply has no
                // total tags; that is distinct from the null returned on failure.
                List<InvoicesBean> myOpenBalance = new List<InvoicesBean>();
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return null;

                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                if (clientConfig.IsSaaS == true)
                {
                    StringContent myContent;
                    // A null ClientID is sent as an empty string, so the service always receives
                    // four properties with a string ClientID.
                    if (ClientID != null)
                    {
                        myContent = new StringContent(JsonConvert.SerializeObject(new
                        {
                            ContractID,
                            date,
                            ByContractOrClient,
                            ClientID
                        }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    }
                    else
                    {
                        myContent = new StringContent(JsonConvert.SerializeObject(new
                        {
                            ContractID,
                            date,
                            ByContractOrClient,
                            ClientID = ""
                        }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    }

                    // The call blocks on .Result like the other readers; only the operation name
                    // differs.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, myContent, clientConfig.WSCustomerPortal, "GetInvoicesCreditByContractID")).Result;

                    if (!string.IsNullOrEmpty(result) && result != "ERROR")
                    {
                        MemoryStream stream = new MemoryStream(Convert.FromBase64String(result));

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(stream);

                        // totRemaining_Value and totDocuments are paired by position. The loop
                        // follows the count of value tags, so each value needs a matching
                        // totDocuments tag.
                        XmlNodeList nodValue = xmlDoc.GetElementsByTagName("totRemaining_Value");
                        XmlNodeList nodTotDocs = xmlDoc.GetElementsByTagName("totDocuments");
                        for (int i = 0; i < nodValue.Count; i++)
                        {
                            // An empty total becomes zero. A non-empty one is parsed with the
                            // invariant culture and, unlike in GetInvoicesByContractID, is not
                            // rounded. TotalDocs keeps the tag's text as it is.
                            myOpenBalance.Add(new InvoicesBean { Value = (nodValue.Item(i).InnerText == "" ? decimal.Zero : decimal.Parse(nodValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture)), TotalDocs = nodTotDocs.Item(i).InnerText });
                        }
                    }
                    else
                    {
                        // An empty or "ERROR" reply gives null here, not an empty list.
                        return null;
                    }
                }
                else
                {
                    StringBuilder selectCommand = new StringBuilder();

                    // ToUpper makes the check case-insensitive, so "contract", "Contract" and
                    // "CONTRACT" all take this branch.
                    if (ByContractOrClient.ToUpper() == "CONTRACT")
                    {
                        // The inner query myBalance produces one row per ledger entry and matching
                        // detail line. Each row carries the entry's customer, entry number, summed
                        // detail amount and both contract columns. The outer query sums that
                        // amount and counts the rows. The subquery parenthesis is again closed by
                        // the layout branch.
                        selectCommand.Append(@"SELECT 
                                        sum(myDocRemainingValue) AS totRemaining_Value, 
                                        count(myDocument) as totDocuments
                                    FROM (
                                        SELECT
                                            a.[Customer No_] AS myCustomer,
                                            a.[Entry No_] AS myDocument,
                                            (
                                            SELECT 
                                                Sum(CONVERT(DECIMAL(18, 2), Amount))
                                            FROM   
                                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                            WHERE  
                                                [Cust_ Ledger Entry No_] = a.[Entry No_] ");
                        // In the ON layout, the contract columns come from the ledger extension
                        // aExt, and the subquery has no exclusion filter.
                        if (queryHelpers.Item1 == "ON")
                        {
                            selectCommand.Append(@") AS myDocRemainingValue,
                                            aExt.[Multicom Contract No_ HUHYD] AS myMultiContract,
                                            aExt.[Utilities Contract No_ HUHYD] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] a" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] aExt ON a.[Entry No_] = aExt.[Entry No_], ");
                        }
                        else
                        {
                            // In the other layout, the ledger table name has no Item5 suffix, the
                            // subquery skips detail lines marked [Excluded from calculation], and
                            // the contract columns are read from a.
                            selectCommand.Append(@"AND [Excluded from calculation] = 0) AS myDocRemainingValue, 
                                            a.[Multicom Contract No_] AS myMultiContract,
                                            a.[Utilities Contract No_] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] a, ");
                        }
                        // Here b is the detailed ledger table joined to a in WHERE. This aliasing
                        // differs from the document readers, where b is the ledger entry.
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] b WHERE ");
                        if (queryHelpers.Item1 == "ON")
                        {
                            // The prefix test picks which contract column must equal @ContractID.
                            // The same test picks the GROUP BY column below, so grouping and
                            // filtering use the same column.
                            if (ContractID.StartsWith("mc|"))
                                selectCommand.Append("aExt.[Multicom Contract No_ HUHYD] = @ContractID ");
                            else
                                selectCommand.Append("aExt.[Utilities Contract No_ HUHYD] = @ContractID ");
                        }
                        else
                        {
                            if (ContractID.StartsWith("mc|"))
                                selectCommand.Append("a.[Multicom Contract No_] = @ContractID ");
                            else
                                selectCommand.Append("a.[Utilities Contract No_] = @ContractID ");
                        }
                        // Only open ledger entries ([Open] = 1) joined to detail lines of Entry
                        // Type 1 are kept, and the derived table is closed and named myBalance.
                        selectCommand.Append(@"and a.[Entry No_] = b.[Cust_ Ledger Entry No_] and b.[Entry Type] = 1 and a.[Open] = 1) myBalance ");

                        // Grouping by the filtered contract column yields at most one row, since
                        // every surviving row has the same value there. When no entries match
                        // there are no rows, and the method returns an empty list.
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append(@"Group BY myMultiContract");
                        else
                            selectCommand.Append(@"Group BY myContract");
                    }
                    else if (ByContractOrClient.ToUpper() == "CLIENT")
                    {
                        // The derived table is the same as in the contract case; only the WHERE
                        // and GROUP BY differ.
                        selectCommand.Append(@"SELECT 
                                        sum(myDocRemainingValue) AS totRemaining_Value,
                                        count(myDocument) as totDocuments
                                    FROM (
                                        SELECT
                                            a.[Customer No_] AS myCustomer,
                                            a.[Entry No_] AS myDocument,
                                            (
                                            SELECT 
                                                Sum(CONVERT(DECIMAL(18, 2), Amount))
                                            FROM   
                                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                            WHERE  
                                                [Cust_ Ledger Entry No_] = a.[Entry No_] ");
                        if (queryHelpers.Item1 == "ON")
                        {
                            selectCommand.Append(@") AS myDocRemainingValue, 
                                            aExt.[Multicom Contract No_ HUHYD] AS myMultiContract,
                                            aExt.[Utilities Contract No_ HUHYD] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] a" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] aExt ON a.[Entry No_] = aExt.[Entry No_], ");
                        }
                        else
                        {
                            selectCommand.Append(@"AND [Excluded from calculation] = 0 ) AS myDocRemainingValue, 
                                            a.[Multicom Contract No_] AS myMultiContract,
                                            a.[Utilities Contract No_] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + "] a, ");
                        }
                        // Rows are filtered by a.[Customer No_] = @ClientID and grouped by
                        // customer, which again gives at most one row.
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] b
                                        WHERE 
                                            a.[Customer No_] = @ClientID
                                            and a.[Entry No_] = b.[Cust_ Ledger Entry No_]
                                            and b.[Entry Type] = 1
                                            and a.[Open] = 1
                                        ) myBalance
                                    Group BY myCustomer");
                    }

                    SqlDataSource ds = new SqlDataSource();
                    ds.ConnectionString = GenericMethods.GetConnectionString();
                    ds.SelectCommand = selectCommand.ToString();
                    // Both parameters are added in either mode. A null ClientID is bound as an
                    // empty string, and GetContractNumber passes a null contract ID through
                    // unchanged.
                    AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));
                    AddSelectParameter(ds, "ClientID", ClientID);

                    DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                    foreach (DataRowView dataRow in dv)
                    {
                        // totRemaining_Value is a SUM over decimal(18, 2) values and totDocuments
                        // is a COUNT, turned into text with ToString.
                        myOpenBalance.Add(new InvoicesBean { Value = (decimal?)dataRow["totRemaining_Value"], TotalDocs = dataRow["totDocuments"].ToString() });
                    }
                }

                return myOpenBalance;
            }
            catch (Exception)
            {
                // Any exception gives null.
                return null;
            }
        }

        /// <summary>
        /// Has the same shape as GetInvoicesCreditByContractID but counts only overdue open
        /// entries. On the SQL path, an entry qualifies only when its due date lies before the
        /// database server's current date. The null conventions are the same: a missing helper
        /// tuple, an error reply or an exception gives null.
        /// </summary>
        public static List<InvoicesBean> GetInvoicesCreditVencByContractID(string ContractID, DateTime date, string ByContractOrClient, string ClientID = null)
        {
            try
            {
                List<InvoicesBean> myOpenBalance = new List<InvoicesBean>();
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return null;

                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                if (clientConfig.IsSaaS == true)
                {
                    // ClientID is sent as given here, so a null ClientID is serialized by Json.NET
                    // as JSON null instead of the empty string that GetInvoicesCreditByContractID
                    // sends.
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        ContractID,
                        date,
                        ByContractOrClient,
                        ClientID
                    }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // Only the operation name distinguishes this call from the non-overdue reader.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, myContent, clientConfig.WSCustomerPortal, "GetInvoicesCreditVencByContractID")).Result;

                    if (!string.IsNullOrEmpty(result) && result != "ERROR")
                    {
                        MemoryStream stream = new MemoryStream(Convert.FromBase64String(result));

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(stream);

                        // Reply parsing matches GetInvoicesCreditByContractID: totals and counts
                        // are paired by position, empty totals become zero, and values are not
                        // rounded.
                        XmlNodeList nodValue = xmlDoc.GetElementsByTagName("totRemaining_Value");
                        XmlNodeList nodTotDocs = xmlDoc.GetElementsByTagName("totDocuments");
                        for (int i = 0; i < nodValue.Count; i++)
                        {
                            myOpenBalance.Add(new InvoicesBean { Value = (nodValue.Item(i).InnerText == "" ? decimal.Zero : decimal.Parse(nodValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture)), TotalDocs = nodTotDocs.Item(i).InnerText });
                        }
                    }
                    else
                    {
                        // An empty or "ERROR" reply gives null.
                        return null;
                    }
                }
                else
                {
                    StringBuilder selectCommand = new StringBuilder();

                    // The mode check is case-insensitive, as in the non-overdue reader.
                    if (ByContractOrClient.ToUpper() == "CONTRACT")
                    {
                        // The derived-table sum and count are the same as in the non-overdue
                        // version; only the due-date condition is added below.
                        selectCommand.Append(@"SELECT 
                                        sum(myDocRemainingValue) AS totRemaining_Value, 
                                        count(myDocument) as totDocuments
                                    FROM (
                                        SELECT
                                            a.[Customer No_] AS myCustomer,
                                            a.[Entry No_] AS myDocument,
                                            (
                                            SELECT 
                                                Sum( CONVERT( DECIMAL(18, 2), Amount) )
                                            FROM   
                                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                            WHERE  
                                                [Cust_ Ledger Entry No_] = a.[Entry No_] ");
                        if (queryHelpers.Item1 == "ON")
                        {
                            selectCommand.Append(@") AS myDocRemainingValue, 
                                            aExt.[Multicom Contract No_ HUHYD] AS myMultiContract,
                                            aExt.[Utilities Contract No_ HUHYD] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] a" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] aExt ON a.[Entry No_] = aExt.[Entry No_], ");
                        }
                        else
                        {
                            selectCommand.Append(@"AND [Excluded from calculation] = 0 ) AS myDocRemainingValue, 
                                            a.[Multicom Contract No_] AS myMultiContract,
                                            a.[Utilities Contract No_] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + "] a, ");
                        }
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] b WHERE ");
                        if (queryHelpers.Item1 == "ON")
                        {
                            if (ContractID.StartsWith("mc|"))
                                selectCommand.Append("aExt.[Multicom Contract No_ HUHYD] = @ContractID ");
                            else
                                selectCommand.Append("aExt.[Utilities Contract No_ HUHYD] = @ContractID ");
                        }
                        else
                        {
                            if (ContractID.StartsWith("mc|"))
                                selectCommand.Append("a.[Multicom Contract No_] = @ContractID ");
                            else
                                selectCommand.Append("a.[Utilities Contract No_] = @ContractID ");
                        }
                        // cast(GETDATE() as DATE) drops the time of day, and the comparison is
                        // strict. An entry due today is therefore not yet counted; only due dates
                        // before today qualify.
                        selectCommand.Append(@"and a.[Entry No_] = b.[Cust_ Ledger Entry No_] 
                                        and b.[Entry Type] = 1
                                        and a.[Open] = 1
                                        and a.[Due Date] < cast (GETDATE() as DATE)
                                    ) myBalance ");

                        // Grouping again follows the filtered contract column, giving at most one
                        // row.
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append(@"Group BY myMultiContract");
                        else
                            selectCommand.Append(@"Group BY myContract");
                    }
                    else if (ByContractOrClient.ToUpper() == "CLIENT")
                    {
                        // The client case mirrors the contract case with the customer filter.
                        selectCommand.Append(@"SELECT 
                                        sum(myDocRemainingValue) AS totRemaining_Value, 
                                        count(myDocument) as totDocuments
                                    FROM (
                                        SELECT
                                            a.[Customer No_] AS myCustomer,
                                            a.[Entry No_] AS myDocument,
                                            (
                                            SELECT 
                                                Sum(CONVERT(DECIMAL(18, 2), Amount))
                                            FROM   
                                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                            WHERE  
                                                [Cust_ Ledger Entry No_] = a.[Entry No_] ");
                        if (queryHelpers.Item1 == "ON")
                        {
                            selectCommand.Append(@") AS myDocRemainingValue, 
                                            aExt.[Multicom Contract No_ HUHYD] AS myMultiContract,
                                            aExt.[Utilities Contract No_ HUHYD] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] a" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] aExt ON a.[Entry No_] = aExt.[Entry No_], ");
                        }
                        else
                        {
                            selectCommand.Append(@"AND [Excluded from calculation] = 0 ) AS myDocRemainingValue, 
                                            a.[Multicom Contract No_] AS myMultiContract,
                                            a.[Utilities Contract No_] AS myContract
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + "] a, ");
                        }
                        // The client filter carries the same due-date cutoff as the contract case
                        // and groups by customer.
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] b
                                        WHERE 
                                            a.[Customer No_] = @ClientID
                                            and a.[Entry No_] = b.[Cust_ Ledger Entry No_]
                                            and b.[Entry Type] = 1
                                            and a.[Open] = 1
                                            and a.[Due Date] < cast(GETDATE() as DATE)
                                        ) myBalance
                                    Group BY myCustomer");
                    }

                    SqlDataSource ds = new SqlDataSource();
                    ds.ConnectionString = GenericMethods.GetConnectionString();
                    ds.SelectCommand = selectCommand.ToString();
                    // Both parameters are bound whatever the mode, with null values sent as empty
                    // strings.
                    AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));
                    AddSelectParameter(ds, "ClientID", ClientID);

                    DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                    foreach (DataRowView dataRow in dv)
                    {
                        // Mapping is the same as in the non-overdue reader.
                        myOpenBalance.Add(new InvoicesBean { Value = (decimal?)dataRow["totRemaining_Value"], TotalDocs = dataRow["totDocuments"].ToString() });
                    }
                }

                return myOpenBalance;
            }
            catch (Exception)
            {
                // Any exception gives null.
                return null;
            }
        }

        /// <summary>
        /// Produces chart points of billed amount per month for a contract. XValue is the month
        /// formatted "MMM/yy" and Value is that month's total. The SQL path groups amounts by the
        /// month of each document's ending date and aims at six points, padding with empty ones
        /// when fewer come back. A missing helper tuple, a failed service call or an exception
        /// gives null.
        /// </summary>
        public static List<PlotBean> GetBillingPerMonthByContractIDAndYear(string ContractID, DateTime nowDate)
        {
            try
            {
                // The list is filled newest month first, and padding points are appended after the
                // rows read from SQL.
                List<PlotBean> myBillingPerMonth = new List<PlotBean>();
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return null;

                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                if (clientConfig.IsSaaS == true)
                {
                    // The payload carries ContractID, with any prefix, and nowDate.
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        ContractID,
                        nowDate
                    }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // The call blocks synchronously on .Result under the operation name
                    // GetBillingPerMonthByContractIDAndYear.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, myContent, clientConfig.WSCustomerPortal, "GetBillingPerMonthByContractIDAndYear")).Result;

                    if (!string.IsNullOrEmpty(result) && result != "ERROR")
                    {
                        MemoryStream stream = new MemoryStream(Convert.FromBase64String(result));

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(stream);

                        // Value and Month tags pair by position, and the loop follows the Value
                        // count.
                        XmlNodeList nodValue = xmlDoc.GetElementsByTagName("Value");
                        XmlNodeList nodMonth = xmlDoc.GetElementsByTagName("Month");
                        for (int i = 0; i < nodValue.Count; i++)
                        {
                            // Month is parsed with pt-PT rules and reformatted to "MMM/yy" with
                            // the current thread culture, so the label language follows the
                            // server's culture. Value is parsed with the invariant culture and
                            // kept unrounded.
                            myBillingPerMonth.Add(new PlotBean { XValue = DateTime.Parse(nodMonth.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT")).ToString("MMM/yy"), Value = decimal.Parse(nodValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture) });
                        }
                    }
                    else
                    {
                        // An empty or "ERROR" reply gives null.
                        return null;
                    }
                }
                else
                {
                    StringBuilder selectCommand = new StringBuilder();
                    // The statement sums a union of invoice lines, credit-memo lines and six zero
                    // rows per month key. TOP 6 with ORDER BY month descending keeps the six
                    // latest month groups.
                    selectCommand.Append(@"select top 6 
                                    sum(HIST.Valor) AS Valor,
                                    HIST.Ending_Month 
                                from ( 
                                    SELECT 
                                        CONVERT(decimal(18, 2), c.Amount) AS Valor, ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        // DATEADD(month, DATEDIFF(month, 0, d), 0) counts whole months from the
                        // base date 0 and adds them back. Any day is thus truncated to the first
                        // of its month, so documents ending in the same month share one
                        // Ending_Month key.
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, aExt.[Ending Date HUHYD]), 0) as Ending_Month
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item5 + "] a" +
                                        @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item4 + "] aExt ON aExt.[No_] = a.[No_],");
                    }
                    else
                    {
                        // The other layout reads the ending date from the header itself.
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, a.[Ending Date]), 0) as Ending_Month
                                    FROM
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + "] a, ");
                    }
                    // b and c follow as comma joins. Unlike GetInvoicesByContractID, the WHERE
                    // keyword here is part of each contract-filter string below.
                    selectCommand.Append(@"[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] b, 
                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        else
                            selectCommand.Append("WHERE aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        else
                            selectCommand.Append("WHERE a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                    }
                    // The invoice lines (Document Type 2, detail Entry Type 1) end here. The
                    // credit-memo half then starts with the same Valor and Ending_Month columns.
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                        AND b.[Document Type] = 2 
                                        AND b.[Document No_] = a.[No_] 
                                        and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                        and c.[Entry Type] = 1
                                UNION ALL
                                    SELECT 
                                        CONVERT(decimal(18, 2), c.Amount) AS Valor, ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, aExt.[Ending Date HUHYD]), 0) as Ending_Month
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item5 + "] a" +
                                        @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item4 + "] aExt ON aExt.[No_] = a.[No_],");
                    }
                    else
                    {
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, a.[Ending Date]), 0) as Ending_Month
                                    FROM
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + "] a, ");
                    }
                    selectCommand.Append(@"[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] b, 
                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        else
                            selectCommand.Append("WHERE aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        else
                            selectCommand.Append("WHERE a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                    }
                    // After the credit-memo conditions, six rows with Valor 0 are unioned: one for
                    // the current month and one for each of the five before it, each truncated
                    // from SYSDATETIME() to the first of its month. They make sure those months
                    // form groups even without documents, and add nothing to any sum. Documents
                    // ending in later months sort first and can push older months out of the TOP
                    // 6.
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                        AND b.[Document Type] = 3 
                                        AND b.[Document No_] = a.[No_] 
                                        and b.[Entry No_]=c.[Cust_ Ledger Entry No_] and c.[Entry Type]=1
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-1,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-2,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-3,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-4,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-5,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    ) HIST
                                group BY HIST.Ending_Month
                                ORDER  BY HIST.Ending_Month DESC");

                    SqlDataSource ds = new SqlDataSource();
                    ds.ConnectionString = GenericMethods.GetConnectionString();
                    ds.SelectCommand = selectCommand.ToString();
                    // The single parameter is the prefix-free contract number; the prefix has
                    // already chosen the column.
                    AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));

                    DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                    // auxDate starts at DateTime's default value. It is set to one month before
                    // each row read, so after the loop it holds the month preceding the last,
                    // oldest row.
                    DateTime auxDate = new DateTime();
                    // Always retrieves at least 1 month
                    if (dv != null && dv.Count > 0)
                    {
                        // Rows arrive newest month first, and each becomes one point labelled
                        // "MMM/yy" in the current culture.
                        foreach (DataRowView dataRow in dv)
                        {
                            myBillingPerMonth.Add(new PlotBean { XValue = ((DateTime)dataRow["Ending_Month"]).ToString("MMM/yy"), Value = (decimal?)dataRow["Valor"] });
                            auxDate = ((DateTime)dataRow["Ending_Month"]).AddMonths(-1);
                        }
                    }

                    // Plot zero values to get at least 6 months
                    if ((myBillingPerMonth != null && myBillingPerMonth.Count < 6))
                    {
                        // Padding continues backwards from auxDate. With four rows whose oldest
                        // month is M, numAddDate is 2, and labels for M-1 and M-2 are added.
                        int numAddDate = 6 - myBillingPerMonth.Count;
                        for (int i = 0; i < numAddDate; i++)
                        {
                            // Padding points carry a null Value, not zero, which keeps them
                            // distinguishable from months whose sum was zero.
                            myBillingPerMonth.Add(new PlotBean { XValue = auxDate.AddMonths(-i).ToString("MMM/yy"), Value = null });
                        }
                    }
                }

                return myBillingPerMonth;
            }
            catch (Exception)
            {
                // Any exception gives null.
                return null;
            }
        }

        /// <summary>
        /// Lists the payment-agreement ledger entries of a contract with status, dates, amount and
        /// remaining amount. Unlike the other readers it has no try/catch, so SQL, conversion and
        /// reply-parsing exceptions reach the caller. A missing helper tuple or an empty or "ERROR"
        /// reply gives an empty list.
        /// </summary>
        public static List<PaymentAgreementBean> GetPaymentAgreementByContractID(string ContractID)
        {
            List<PaymentAgreementBean> myPayAgreement = new List<PaymentAgreementBean>();
            var queryHelpers = GenericMethods.GetQueryHelpers();
            if (queryHelpers == null)
                return myPayAgreement;

            ClientConfig clientConfig = GetDataAux.GetClientConfig();

            if (clientConfig.IsSaaS == true)
            {
                // The body carries only ContractID, prefix included.
                var myContent = new StringContent(JsonConvert.SerializeObject(new
                {
                    ContractID
                }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                // The call blocks on .Result under the operation name
                // GetPaymentAgreementByContractID.
                string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, myContent, clientConfig.WSCustomerPortal, "GetPaymentAgreementByContractID")).Result;

                if (!string.IsNullOrEmpty(result) && result != "ERROR")
                {
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(result));

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(stream);

                    // Nine tags are read and paired by position, with the EntryNo count driving
                    // the loop.
                    XmlNodeList nodEntryNumber = xmlDoc.GetElementsByTagName("EntryNo");
                    XmlNodeList nodDocumentNumber = xmlDoc.GetElementsByTagName("DocumentNo");
                    XmlNodeList nodAgreement = xmlDoc.GetElementsByTagName("Agreement");
                    XmlNodeList nodPending = xmlDoc.GetElementsByTagName("Pendente");
                    XmlNodeList nodPendentB = xmlDoc.GetElementsByTagName("PendenteB");
                    XmlNodeList nodDueDate = xmlDoc.GetElementsByTagName("Due_Date");
                    XmlNodeList nodPostingDate = xmlDoc.GetElementsByTagName("Posting_Date");
                    XmlNodeList nodValue = xmlDoc.GetElementsByTagName("Valor");
                    XmlNodeList nodRemValue = xmlDoc.GetElementsByTagName("Valor_Pendente");

                    for (int i = 0; i < nodEntryNumber.Count; i++)
                    {
                        // EntryNumber stays text here. Empty date tags become null, empty amounts
                        // zero and an empty PendenteB null; non-empty amounts and PendenteB are
                        // parsed with the invariant culture and not rounded.
                        myPayAgreement.Add(new PaymentAgreementBean
                        {
                            EntryNumber = nodEntryNumber.Item(i).InnerText,
                            DocumentNumber = nodDocumentNumber.Item(i).InnerText,
                            Agreement = nodAgreement.Item(i).InnerText,
                            Pending = nodPending.Item(i).InnerText,
                            DueDate = (nodDueDate.Item(i).InnerText == "" ? ((DateTime?)null) : DateTime.Parse(nodDueDate.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"))),
                            PostingDate = (nodPostingDate.Item(i).InnerText == "" ? ((DateTime?)null) : DateTime.Parse(nodPostingDate.Item(i).InnerText, System.Globalization.CultureInfo.GetCultureInfo("pt-PT"))),
                            Value = (nodValue.Item(i).InnerText == "" ? decimal.Zero : decimal.Parse(nodValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture)),
                            PendingValue = (nodRemValue.Item(i).InnerText == "" ? decimal.Zero : decimal.Parse(nodRemValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture)),
                            PendingB = (nodPendentB.Item(i).InnerText == "" ? ((decimal?)null) : decimal.Parse(nodPendentB.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture))
                        });
                    }
                }
            }
            else
            {
                // The SQL path reads ledger entries directly, with no document header, and keeps
                // those flagged as payment agreements for the contract.
                StringBuilder selectCommand = new StringBuilder();
                // For Pendente, a reversed entry shows 'Estornada' when its [Reversed Entry No_]
                // is 0 and an empty string otherwise, while an entry that is not reversed shows
                // 'Paga' or 'Pendente' from [Open]. Agreement is the external document number.
                // Valor_Pendente is the entry's summed detail amount, left open for the layout
                // branch to close.
                selectCommand.Append(@"SELECT
                                b.[Entry No_],
                                b.[Document No_] AS Document_No_,
                                b.[External Document No_] AS Agreement,
                                IIF 
                                (b.[Reversed] = 1, 
                                    IIF (b.[Reversed Entry No_] = 0, 'Estornada', ''),
                                    CASE b.[Open] WHEN '0' THEN 'Paga' WHEN '1' THEN 'Pendente' END
                                ) AS Pendente,
                                b.[Open] AS PendenteB,
                                b.[Due Date] AS Due_Date,
                                b.[Posting Date] AS Posting_Date,
                                CONVERT(decimal(18, 2), c.Amount) AS Valor,
                                ( 
                                SELECT 
                                    Sum( CONVERT(DECIMAL(18, 2), Amount))
                                FROM   
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                WHERE  
                                    [Cust_ Ledger Entry No_] = b.[Entry No_] ");
                // In the ON layout, the ledger table is inner-joined to its extension bExt, from
                // which the contract and agreement flag are read. The subquery closes without an
                // exclusion filter.
                if (queryHelpers.Item1 == "ON")
                {
                    selectCommand.Append(@") AS Valor_Pendente
                                FROM
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] b" +
                                    @"
                                    INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] bExt ON b.[Entry No_] = bExt.[Entry No_], ");
                }
                else
                {
                    // In the other layout, the subquery ignores excluded detail lines and the
                    // ledger table name carries no Item5 suffix.
                    selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente
                                FROM [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + "] b, ");
                }
                selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c ");
                if (queryHelpers.Item1 == "ON")
                {
                    // The contract column again follows the "mc|" prefix, combined with the
                    // agreement flag being 1.
                    if (ContractID.StartsWith("mc|"))
                        selectCommand.Append("WHERE bExt.[Multicom Contract No_ HUHYD] = @ContractID and bExt.[Payment Agreement HUHYD] = 1 ");
                    else
                        selectCommand.Append("WHERE bExt.[Utilities Contract No_ HUHYD] = @ContractID and bExt.[Payment Agreement HUHYD] = 1");
                }
                else
                {
                    if (ContractID.StartsWith("mc|"))
                        selectCommand.Append("WHERE b.[Multicom Contract No_] = @ContractID and b.[Payment Agreement] = 1 ");
                    else
                        selectCommand.Append("WHERE b.[Utilities Contract No_] = @ContractID and b.[Payment Agreement] = 1");
                }
                // Only entries with [Reversed Entry No_] = 0 are kept, so a reversed entry that
                // passes always shows 'Estornada' in Pendente. Results are ordered by entry
                // number, highest first.
                selectCommand.Append(@"and b.[Reversed Entry No_] = 0 
                                and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                and c.[Entry Type] = 1
                            ORDER  BY [Entry No_] DESC");

                SqlDataSource ds = new SqlDataSource();
                ds.ConnectionString = GenericMethods.GetConnectionString();
                ds.SelectCommand = selectCommand.ToString();
                // The parameter is the prefix-free contract number.
                AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));

                DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                foreach (DataRowView dataRow in dv)
                {
                    // Entry No_ is read under its unaliased name and stored as text. PendenteB
                    // arrives as a byte and is widened to decimal? for the bean.
                    myPayAgreement.Add(new PaymentAgreementBean
                    {
                        EntryNumber = dataRow["Entry No_"].ToString(),
                        DocumentNumber = dataRow["Document_No_"].ToString(),
                        Agreement = dataRow["Agreement"].ToString(),
                        Pending = dataRow["Pendente"].ToString(),
                        PendingB = ((byte?)dataRow["PendenteB"] == null) ? ((decimal?)null) : ((byte?)dataRow["PendenteB"]),
                        DueDate = ((DateTime?)dataRow["Due_Date"]),
                        PostingDate = ((DateTime?)dataRow["Posting_Date"]),
                        Value = ((decimal?)dataRow["Valor"]),
                        PendingValue = ((decimal?)dataRow["Valor_Pendente"])
                    });
                }
            }

            return myPayAgreement;
        }

        /// <summary>
        /// Returns the total billed for a contract. On the SQL path it sums the monthly groups of
        /// the same query GetBillingPerMonthByContractIDAndYear uses; on the SaaS path it sums
        /// every Valor tag. It starts at 0, so a contract with no documents gives 0. Null means a
        /// missing helper tuple, a failed service call or an exception.
        /// </summary>
        public static decimal? GetValuePerMonthByContractIDAndYear(string ContractID)
        {
            // Starting at 0 rather than null matters, because adding to a null decimal? would keep
            // the total null.
            decimal? totalValue = 0;

            try
            {
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return null;

                ClientConfig clientConfig = GetDataAux.GetClientConfig();

                if (clientConfig.IsSaaS == true)
                {
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        ContractID
                    }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");

                    // The call blocks on .Result under its own operation name.
                    string result = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, myContent, clientConfig.WSCustomerPortal, "GetValuePerMonthByContractIDAndYear")).Result;

                    if (!string.IsNullOrEmpty(result) && result != "ERROR")
                    {
                        MemoryStream stream = new MemoryStream(Convert.FromBase64String(result));

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(stream);

                        // Every Valor tag anywhere in the reply is added; with tags 10.00, 0 and
                        // 5.50 the result is 15.50.
                        XmlNodeList nodValue = xmlDoc.GetElementsByTagName("Valor");
                        for (int i = 0; i < nodValue.Count; i++)
                        {
                            // Each tag is parsed with the invariant culture and added to a total
                            // that starts non-null.
                            totalValue = totalValue + decimal.Parse(nodValue.Item(i).InnerText, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    else
                    {
                        // An empty or "ERROR" reply gives null, not 0.
                        return null;
                    }
                }
                else
                {
                    StringBuilder selectCommand = new StringBuilder();
                    // This is the same month-grouped union as the billing chart, so the sum covers
                    // the six months that chart would show; only the Valor column is used.
                    selectCommand.Append(@"select top 6 
                                    sum(HIST.Valor) as Valor,                                    
                                    HIST.Ending_Month
                                from ( 
                                    SELECT 
                                        CONVERT(decimal(18, 2), c.Amount) AS Valor, ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, aExt.[Ending Date HUHYD]), 0) as Ending_Month
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item5 + "] a" +
                                        @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item4 + "] aExt ON aExt.[No_] = a.[No_], ");
                    }
                    else
                    {
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, a.[Ending Date]), 0) as Ending_Month
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + "] a,");
                    }
                    selectCommand.Append(@"[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] b, 
                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        else
                            selectCommand.Append("WHERE aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        else
                            selectCommand.Append("WHERE a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                    }
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                    AND b.[Document Type] = 2 
                                    AND b.[Document No_] = a.[No_] 
                                    and b.[Entry No_] = c.[Cust_ Ledger Entry No_] 
                                    and c.[Entry Type] = 1
                                UNION ALL
                                SELECT 
                                    CONVERT(decimal(18, 2), c.Amount) AS Valor, ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, aExt.[Ending Date HUHYD]), 0) as Ending_Month
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item5 + "] a" +
                                        @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item4 + "] aExt ON aExt.[No_] = a.[No_], ");
                    }
                    else
                    {
                        selectCommand.Append(@"DATEADD(month, DATEDIFF(month, 0, a.[Ending Date]), 0) as Ending_Month
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + "] a,");
                    }
                    selectCommand.Append(@"[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] b, 
                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] c ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE aExt.[Multicom Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                        else
                            selectCommand.Append("WHERE aExt.[Utilities Contract No_ HUHYD] = @ContractID AND aExt.[Supply Invoice HUHYD] = 1 ");
                    }
                    else
                    {
                        if (ContractID.StartsWith("mc|"))
                            selectCommand.Append("WHERE a.[Multicom Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                        else
                            selectCommand.Append("WHERE a.[Utilities Contract No_] = @ContractID AND a.[Supply Invoice] = 1 ");
                    }
                    // The zero rows keep the six latest months present in the grouping but add
                    // nothing to the total.
                    selectCommand.Append(@"and b.[Customer No_] = a.[Bill-to Customer No_] 
                                        AND b.[Document Type] = 3 
                                        AND b.[Document No_] = a.[No_] 
                                        and b.[Entry No_]=c.[Cust_ Ledger Entry No_] and c.[Entry Type]=1
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-1,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-2,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-3,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-4,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    UNION ALL
                                    select 0 AS Valor, DATEADD(month,-5,DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0)) as Ending_Month
                                    ) HIST
                                group BY HIST.Ending_Month
                                ORDER  BY HIST.Ending_Month DESC");

                    SqlDataSource ds = new SqlDataSource();
                    ds.ConnectionString = GenericMethods.GetConnectionString();
                    ds.SelectCommand = selectCommand.ToString();
                    AddSelectParameter(ds, "ContractID", GetContractNumber(ContractID));

                    DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                    // Always retrieves at least 1 month
                    if (dv != null && dv.Count > 0)
                    {
                        foreach (DataRowView dataRow in dv)
                        {
                            // Groups for the six latest months each include a zero row, so their
                            // SUM is not NULL. With monthly sums 120.00, 0, 0, 80.50, 0 and 0, the
                            // result is 200.50.
                            totalValue = totalValue + (decimal?)dataRow["Valor"];
                        }
                    }
                }

                return totalValue;
            }
            catch (Exception)
            {
                // Any exception gives null.
                return null;
            }
        }

        /// <summary>
        /// Runs a free-form search over open supply invoices, open credit memos and open
        /// payment-agreement installments, always against SQL, with filters encoded in inputClause.
        /// Text filters become parameterized LIKE conditions, and date bounds become inlined
        /// comparisons. A DOCUMENT item can narrow the search to one of the three kinds. Results
        /// carry the customer number, and any failure gives an empty list.
        /// </summary>
        public static List<InvoicesBean> GetInvoicesBySearch(string inputClause)
        {
            try
            {
                // Filled from the final DataView; an empty result and a failure both give an empty
                // list.
                List<InvoicesBean> myInvoices = new List<InvoicesBean>();

                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return new List<InvoicesBean>();

                #region Set Building Blocks
                // inputClause is a ';'-separated list of NAME$value items. For example,
                // "CLIENT$C001;DOCUMENT$INVOICE|FT1" binds p0 = "C001" to the customer number and
                // p1 = "FT1" to the document number, and searches invoices only. A recognised name
                // without '$' throws when its value is read, which ends in the catch.
                string[] inputFilterClause = inputClause.Split(';');
                List<string> nonNullComparatives = new List<string>();
                // searchParameters collects one name-value pair per LIKE filter.
                // AddSearchParameter names them p0, p1 and so on in insertion order, and they are
                // bound to the SqlDataSource after the statement is built.
                Dictionary<string, string> searchParameters = new Dictionary<string, string>();

                // If ClauseTypes.CONTRACT or ClauseTypes.CPE is included in the input, "Utilities Contract" table must be included in the JOIN clause
                StringBuilder joinBlock = new StringBuilder();

                // To know if cpe table entries must be included with documents, two fields need to be specifically known if they are included for the search
                bool isContractIn = false;
                // The three document flags decide which SELECTs are emitted. When none is set, all
                // three are unioned; when one is set, only that SELECT is.
                bool isInvoice = false;
                bool isCredit = false;
                bool isDue = false;
                // Build the WHERE block from the input
                StringBuilder whereSelectClause = new StringBuilder();
                // whereSelectClause holds conditions on the header alias a or aExt, for the
                // invoice and credit-memo SELECTs. whereSelectClausePend holds the matching
                // conditions on the ledger alias cle or cleExt, for the installment SELECT, which
                // has no header. joinBlock holds conditions shared by all three.
                StringBuilder whereSelectClausePend = new StringBuilder();
                // Items are processed in order. A repeated name appends another AND condition, so
                // two CLIENT items must both match, and the last DOCUMENT item with a type decides
                // the flags.
                for (int i = 0; i < inputFilterClause.Length; i++)
                {
                    // The text before the first '$' is upper-cased, so names match
                    // case-insensitively. Unknown names fall through every branch and are ignored.
                    string itemNameDecoded = inputFilterClause[i].Split('$')[0].ToUpper();
                    if (itemNameDecoded == "CONTRACT")
                    {
                        string caseContract = "";
                        string caseContract2 = "";
                        string itemValueDecoded;

                        // Contract-related filters set isContractIn. This adds the contract table
                        // uc to every FROM list and, after the loop, ties it to the document's
                        // contract column.
                        isContractIn = true;
                        // As in the other contract methods, a "mc|" prefix selects the
                        // multi-contract column; GetContractNumber strips it from the value.
                        if (inputFilterClause[i].Split('$')[1].StartsWith("mc|"))
                        {
                            if (queryHelpers.Item1 == "ON")
                            {
                                caseContract = "aExt.[Multicom Contract No_ HUHYD]";
                                caseContract2 = "cleExt.[Multicom Contract No_ HUHYD]";
                            }
                            else
                            {
                                caseContract = "a.[Multicom Contract No_]";
                                caseContract2 = "cle.[Multicom Contract No_]";
                            }
                        }

                        else
                        {
                            if (queryHelpers.Item1 == "ON")
                            {
                                caseContract = "aExt.[Utilities Contract No_ HUHYD]";
                                caseContract2 = "cleExt.[Utilities Contract No_ HUHYD]";
                            }
                            else
                            {
                                caseContract = "a.[Utilities Contract No_]";
                                caseContract2 = "cle.[Utilities Contract No_]";
                            }
                        }             

                        // Decode Value
                        itemValueDecoded = GetContractNumber(inputFilterClause[i].Split('$')[1]).ToUpper();
                        // The value, stripped of "mc|" and upper-cased, is bound once and
                        // referenced from both WHERE builders under the same name. As the first
                        // item, "mc|ab12" gives p0 = "AB12" compared with the multi-contract
                        // column.
                        string parameterName = AddSearchParameter(searchParameters, itemValueDecoded);
                        whereSelectClause.Append(" and " + caseContract + " like @" + parameterName);
                        whereSelectClausePend.Append(" and " + caseContract2 + " like @" + parameterName);
                    }
                    else if (itemNameDecoded == "CLIENT")
                    {
                        // A client filter compares the ledger entry's customer number. It goes
                        // into joinBlock, so it applies to all three SELECTs alike, and it does
                        // not set isContractIn.
                        string caseContract2 = "cle.[Customer No_]";
                        string itemValueDecoded;

                        itemValueDecoded = inputFilterClause[i].Split('$')[1].ToUpper();
                        string parameterName = AddSearchParameter(searchParameters, itemValueDecoded);
                        joinBlock.Append(" and " + caseContract2 + " like @" + parameterName);
                    }

                    else if (itemNameDecoded == "CPE")
                    {
                        // CPE filters uc.[Consumption Local No_]. It therefore needs uc and sets
                        // isContractIn, with its condition placed in joinBlock.
                        isContractIn = true;
                        string caseCpe = "uc.[Consumption Local No_]";
                        string itemValueDecoded;

                        itemValueDecoded = inputFilterClause[i].Split('$')[1].ToUpper();
                        string parameterName = AddSearchParameter(searchParameters, itemValueDecoded);
                        joinBlock.Append(" and " + caseCpe + " like @" + parameterName);
                    }
                    else if (itemNameDecoded == "TARIFF_CD")
                    {
                        // TARIFF_CD uses the same pattern against uc.[Tariff Code]: an upper-cased
                        // value, a generated parameter and a LIKE condition in joinBlock.
                        isContractIn = true;
                        string caseContract = "uc.[Tariff Code]";
                        string itemValueDecoded;

                        itemValueDecoded = inputFilterClause[i].Split('$')[1].ToUpper();
                        string parameterName = AddSearchParameter(searchParameters, itemValueDecoded);
                        joinBlock.Append(" and " + caseContract + " like @" + parameterName);
                    }
                    else if (itemNameDecoded == "STATE")
                    {
                        // STATE also compares a uc column, uc.[State], and so depends on uc being
                        // joined.
                        isContractIn = true;
                        string caseContract = "uc.[State]";
                        string itemValueDecoded;

                        itemValueDecoded = inputFilterClause[i].Split('$')[1].ToUpper();
                        string parameterName = AddSearchParameter(searchParameters, itemValueDecoded);
                        joinBlock.Append(" and " + caseContract + " like @" + parameterName);
                    }
                    else if (itemNameDecoded == "DOCUMENT")
                    {
                        string caseContractFatura;

                        // A DOCUMENT value is "TYPE|NUMBER", upper-cased as a whole, and either
                        // part may be empty. "|FT1" filters all kinds by number, while "CREDIT|"
                        // keeps only credit memos. A value without '|' throws when the number is
                        // read.
                        string itemValueDecodedTipoDoc = inputFilterClause[i].Split('$')[1].ToUpper();
                        string typeDocument = itemValueDecodedTipoDoc.Split('|')[0];
                        string numberDocument = itemValueDecodedTipoDoc.Split('|')[1];
                        if (!String.IsNullOrEmpty(typeDocument))
                        {
                            // The three flags are reassigned together. An unrecognised type such
                            // as "ALL" clears them all, so all three kinds are searched.
                            isInvoice = typeDocument.ToUpper() == "INVOICE";
                            isCredit = typeDocument.ToUpper() == "CREDIT";
                            isDue = typeDocument.ToUpper() == "INSTALLMENT";
                        }
                        // The number is matched with LIKE against a.[No_] for invoices and credit
                        // memos and against cle.[Document No_] for installments, sharing one
                        // parameter.
                        if (!String.IsNullOrEmpty(numberDocument))
                        {
                            string parameterName = AddSearchParameter(searchParameters, numberDocument);

                            caseContractFatura = " a.[No_]";
                            whereSelectClause.Append(" and " + caseContractFatura + " like @" + parameterName);

                            caseContractFatura = " cle.[Document No_]";
                            whereSelectClausePend.Append(" and " + caseContractFatura + " like @" + parameterName);
                        }
                    }
                    else if (itemNameDecoded == "SUPPLYSTARTINGDATE")
                    {
                        // Date-range items hold "from|to", and either bound is optional. Each
                        // given bound is parsed with DateTime.Parse under the current culture,
                        // rewritten with the MM/dd/yyyy pattern and placed in the SQL as a quoted
                        // literal. Supply-start bounds go into joinBlock against the unqualified
                        // [Supply Starting Date] column and set isContractIn.
                        string condicoes = string.Empty;
                        isContractIn = true;
                        string itemValueDecoded = inputFilterClause[i].Split('$')[1];

                        string valI = "";
                        string valF = "";
                        // Trim affects only the emptiness test. DateTime.Parse receives the
                        // untrimmed text, and it accepts surrounding whitespace.
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[0].Trim()))
                        {
                            // The pattern writes month, day, then year, and its '/' is the current
                            // culture's date separator.
                            valI = DateTime.Parse(itemValueDecoded.Split('|')[0]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[1].Trim()))
                        {
                            valF = DateTime.Parse(itemValueDecoded.Split('|')[1]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(valI))
                        {
                            // Continue only if equal or higher than a certain date
                            string caseContract = "[Supply Starting Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " >= '" + valI + "'";
                            // A start bound adds a >= comparison and an end bound a <= comparison,
                            // so giving both yields an inclusive range.
                            joinBlock.Append(" and " + caseContract + condicoes);
                        }
                        if (!string.IsNullOrEmpty(valF))
                        {
                            // Continue only if equal or lower than a certain date
                            string caseContract = "[Supply Starting Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " <= '" + valF + "'";
                            joinBlock.Append(" and " + caseContract + condicoes);
                        }
                    }
                    else if (itemNameDecoded == "SUPPLYENDDATE")
                    {
                        // End-date bounds work the same way against the unqualified [End Date]
                        // column in joinBlock, and they also require uc.
                        string condicoes = string.Empty;
                        isContractIn = true;
                        string itemValueDecoded = inputFilterClause[i].Split('$')[1];

                        string valI = "";
                        string valF = "";
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[0].Trim()))
                        {
                            valI = DateTime.Parse(itemValueDecoded.Split('|')[0]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[1].Trim()))
                        {
                            valF = DateTime.Parse(itemValueDecoded.Split('|')[1]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(valI))
                        {
                            // Continue only if equal or higher than a certain date
                            string caseContract = "[End Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " >= '" + valI + "'";
                            joinBlock.Append(" and " + caseContract + condicoes);
                        }
                        if (!string.IsNullOrEmpty(valF))
                        {
                            // Continue only if equal or lower than a certain date
                            string caseContract = "[End Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " <= '" + valF + "'";
                            joinBlock.Append(" and " + caseContract + condicoes);
                        }
                    }
                    else if (itemNameDecoded == "EMMISSIONDATE")
                    {
                        // Emission-date bounds filter posting dates: a.[Posting Date] in the
                        // invoice and credit-memo SELECTs and cle.[Posting Date] in the
                        // installment SELECT. They do not need uc.
                        string condicoes = string.Empty;
                        string itemValueDecoded = inputFilterClause[i].Split('$')[1];

                        string valI = "";
                        string valF = "";
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[0].Trim()))
                        {
                            valI = DateTime.Parse(itemValueDecoded.Split('|')[0]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[1].Trim()))
                        {
                            valF = DateTime.Parse(itemValueDecoded.Split('|')[1]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(valI))
                        {
                            // Continue only if equal or higher than a certain date
                            string caseContract = "a.[Posting Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " >= '" + valI + "'";
                            // The same literal condition is appended to both builders, so each
                            // document kind is filtered on its own posting-date column.
                            whereSelectClause.Append(" and " + caseContract + condicoes);

                            string caseContractFatura = "cle.[Posting Date]";
                            whereSelectClausePend.Append(" and " + caseContractFatura + condicoes);
                        }
                        if (!string.IsNullOrEmpty(valF))
                        {
                            // Continue only if equal or lower than a certain date
                            string caseContract = "a.[Posting Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " <= '" + valF + "'";
                            whereSelectClause.Append(" and " + caseContract + condicoes);

                            string caseContractFatura = "cle.[Posting Date]";
                            whereSelectClausePend.Append(" and " + caseContractFatura + condicoes);
                        }
                    }
                    else if (itemNameDecoded == "DUEDATE")
                    {
                        // Due-date bounds mirror the emission-date handling on the [Due Date]
                        // columns of a and cle.
                        string condicoes = string.Empty;

                        string itemValueDecoded = inputFilterClause[i].Split('$')[1];
                        string valI = "";
                        string valF = "";
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[0].Trim()))
                        {
                            valI = DateTime.Parse(itemValueDecoded.Split('|')[0]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(itemValueDecoded.Split('|')[1].Trim()))
                        {
                            valF = DateTime.Parse(itemValueDecoded.Split('|')[1]).ToString("MM/dd/yyyy");
                        }
                        if (!string.IsNullOrEmpty(valI))
                        {
                            // Continue only if equal or higher than a certain date
                            string caseContract = "a.[Due Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " >= '" + valI + "'";
                            whereSelectClause.Append(" and " + caseContract + condicoes);

                            string caseContractFatura = "cle.[Due Date]";
                            whereSelectClausePend.Append(" and " + caseContractFatura + condicoes);
                        }
                        if (!string.IsNullOrEmpty(valF))
                        {
                            // Continue only if equal or lower than a certain date
                            string caseContract = "a.[Due Date]";
                            nonNullComparatives.Add(caseContract);
                            condicoes = " <= '" + valF + "'";
                            whereSelectClause.Append(" and " + caseContract + condicoes);

                            string caseContractFatura = "cle.[Due Date]";
                            whereSelectClausePend.Append(" and " + caseContractFatura + condicoes);
                        }
                    }
                }

                // UtilitiesContract-related connections
                if (isContractIn)
                {
                    // When any contract-table filter is present, each SELECT ties uc to the
                    // document's utilities-contract column through the layout's alias, so uc rows
                    // combine only with their own documents. The link always uses the
                    // utilities-contract column, even when the CONTRACT filter targeted the
                    // multi-contract one.
                    if (queryHelpers.Item1 == "ON")
                    {
                        whereSelectClause.Append(" and aExt.[Utilities Contract No_ HUHYD] = uc.[No_] ");
                        whereSelectClausePend.Append(" and cleExt.[Utilities Contract No_ HUHYD] = uc.[No_] ");
                    }
                    else
                    {
                        whereSelectClause.Append(" and a.[Utilities Contract No_] = uc.[No_] ");
                        whereSelectClausePend.Append(" and cle.[Utilities Contract No_] = uc.[No_] ");
                    }
                }
                #endregion

                StringBuilder selectCommand = new StringBuilder();

                // Invoices

                if (isInvoice || (!isInvoice && !isCredit && !isDue))
                {
                    // In the invoice block, DISTINCT drops identical rows, and clientID is
                    // selected so the bean can carry the customer number. The Valor_Pendente
                    // subquery is again left open for the layout branch.
                    selectCommand.Append(@"SELECT distinct 
                                        cle.[Entry No_] ,
                                        cle.[Customer No_] as clientID, 
                                        a.[No_] AS Document_No_, 
                                        'Fatura' AS Tipo_Documento,
                                        a.[Due Date] AS Due_Date,
                                        a.[Posting Date] AS Posting_Date,
                                        CONVERT(decimal(18, 2), dcle.Amount) AS Valor,
                                        ( 
                                        SELECT 
                                            Sum( CONVERT(DECIMAL(18, 2), Amount))
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                        WHERE  
                                            [Cust_ Ledger Entry No_] = cle.[Entry No_] ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        // The status and Valor_Pendente are built as in GetInvoicesByContractID,
                        // here on the alias cle with its extension cleExt.
                        selectCommand.Append(@") AS Valor_Pendente,
                                            CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cleExt.[Payment Agreement No_ HUHYD] <> '', '*', '') AS Pendente,
                                            aExt.[Starting Date HUHYD] AS Starting_Date,
                                            aExt.[Ending Date HUHYD] AS Ending_Date
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item5 + "] a" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item4 + @"] aExt ON a.[No_] = aExt.[No_],
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] cle
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] cleExt ON cle.[Entry No_] = cleExt.[Entry No_], ");
                    }
                    else
                    {
                        selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                            CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cle.[Payment Agreement No_] <> '', '*', '') AS Pendente,
                                            a.[Starting Date] AS Starting_Date,
                                            a.[Ending Date] AS Ending_Date
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + @"] a,
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] cle, ");
                    }
                    // The contract table name comes from
                    // queryHelpers.Item3.GetString("UtilitiesContract"), passed through
                    // RenameSqlObject and suffixed with Item4. It is added only when isContractIn
                    // is set, since only then do conditions reference uc.
                    if (isContractIn)
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContract")) + queryHelpers.Item4 + @"] uc, ");
                    selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] dcle WHERE ");
                    if (queryHelpers.Item1 == "ON")
                        selectCommand.Append("aExt.[Supply Invoice HUHYD] = 1 ");
                    else
                        selectCommand.Append("a.[Supply Invoice] = 1 ");
                    // The fixed chain keeps only open entries ([Open] = 1). joinBlock and
                    // whereSelectClause are then appended, and because each of their conditions
                    // starts with " and ", the strings can be concatenated directly.
                    selectCommand.Append(@"AND cle.[Customer No_] = a.[Bill-to Customer No_] 
                                        AND cle.[Document Type] = 2 
                                        AND cle.[Document No_] = a.[No_] 
                                        and cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] 
                                        and dcle.[Entry Type] = 1 
                                        and cle.[Open] = 1
                                        " + joinBlock.ToString() +
                                         whereSelectClause.ToString());
                }

                // UNION ALL separators are written only when all three SELECTs are emitted. With
                // one flag set, that single SELECT stands alone.
                if (!isInvoice && !isCredit && !isDue)
                {
                    selectCommand.Append(" UNION ALL ");
                }

                // Credit Notes
                if (isCredit || (!isInvoice && !isCredit && !isDue))
                {
                    // The credit-memo block has the same shape with the credit-memo header,
                    // Document Type 3 and the label 'Nota Crédito'.
                    selectCommand.Append(@"SELECT distinct 
                                        cle.[Entry No_],
                                        cle.[Customer No_] as clientID,
                                        a.[No_] AS Document_No_,
                                        'Nota Crédito' AS Tipo_Documento,
                                        a.[Due Date] AS Due_Date,
                                        a.[Posting Date] AS Posting_Date,
                                        CONVERT(decimal(18, 2), dcle.Amount) AS Valor,
                                        ( 
                                        SELECT 
                                            Sum(CONVERT(DECIMAL(18, 2), Amount))
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                        WHERE  
                                            [Cust_ Ledger Entry No_] = cle.[Entry No_] ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append(@") AS Valor_Pendente,
                                            CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cleExt.[Payment Agreement No_ HUHYD] <> '', '*', '') AS Pendente,
                                            aExt.[Starting Date HUHYD] AS Starting_Date,
                                            aExt.[Ending Date HUHYD] AS Ending_Date
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item5 + "] a" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item4 + @"] aExt ON a.[No_] = aExt.[No_],
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] cle
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] cleExt ON cle.[Entry No_] = cleExt.[Entry No_], ");
                    }
                    else
                    {
                        selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                            CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cle.[Payment Agreement No_] <> '', '*', '') AS Pendente,
                                            a.[Starting Date] AS Starting_Date,
                                            a.[Ending Date] AS Ending_Date
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + @"] a,
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] cle, ");
                    }
                    if (isContractIn)
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContract")) + queryHelpers.Item4 + @"] uc, ");
                    selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] dcle WHERE ");
                    if (queryHelpers.Item1 == "ON")
                        selectCommand.Append("aExt.[Supply Invoice HUHYD] = 1 ");
                    else
                        selectCommand.Append("a.[Supply Invoice] = 1 ");
                    selectCommand.Append(@"AND cle.[Customer No_] = a.[Bill-to Customer No_] 
                                        AND cle.[Document Type] = 3 
                                        AND cle.[Document No_] = a.[No_] 
                                        and cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] 
                                        and dcle.[Entry Type] = 1 
                                        and cle.[Open] = 1
                                        " + joinBlock.ToString() +
                                         whereSelectClause.ToString());
                }

                if (!isInvoice && !isCredit && !isDue)
                    selectCommand.Append(" UNION ALL ");

                // Installments
                if (isDue || (!isInvoice && !isCredit && !isDue))
                {
                    // The installment block reads payment-agreement ledger entries with no header
                    // and labels them 'Prestação'. Its period dates are null so its columns line
                    // up with the other two SELECTs, and it uses whereSelectClausePend instead of
                    // whereSelectClause.
                    selectCommand.Append(@"SELECT distinct
                                        cle.[Entry No_],
                                        cle.[Customer No_] as clientID,
                                        cle.[Document No_] AS Document_No_,
                                        'Prestação'	AS Tipo_Documento,
                                        cle.[Due Date] AS Due_Date,
                                        cle.[Posting Date]  AS Posting_Date,
                                        CONVERT(decimal(18, 2), dcle.Amount) AS Valor, ");
                    // In the ON layout, the subquery has no exclusion filter, and the status
                    // follows the reversal logic of GetPaymentAgreementByContractID.
                    if (queryHelpers.Item1 == "ON")
                    {
                        selectCommand.Append(@"( 
                                            SELECT 
                                                Sum(CONVERT(DECIMAL(18, 2), Amount))
                                            FROM   
                                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                            WHERE  
                                                [Cust_ Ledger Entry No_] = cle.[Entry No_]
/* legacy                                       AND [Excluded from calculation] = 0) AS Valor_Pendente */
                                                ) AS Valor_Pendente,
                                            IIF (cle.[Reversed]=1, 
                                                IIF (cle.[Reversed Entry No_] = 0, 'Estornada',''),
                                                CASE cle.[Open] WHEN '0' THEN 'Paga' WHEN '1' THEN 'Pendente' END
                                            ) AS Pendente,
                                            null AS Starting_Date,
                                            null AS Ending_Date
                                        FROM
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] cle" +
                                        @"
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] cleExt ON cle.[Entry No_] = cleExt.[Entry No_], ");
                    }
                    else
                    {
                        selectCommand.Append(@"( 
                                            SELECT 
                                                Sum(CONVERT(DECIMAL(18, 2), Amount))
                                            FROM   
                                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                            WHERE  
                                                [Cust_ Ledger Entry No_] = cle.[Entry No_] 
                                                AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                            IIF (cle.[Reversed]=1, 
                                                IIF (cle.[Reversed Entry No_] = 0, 'Estornada',''),
                                                CASE cle.[Open] WHEN '0' THEN 'Paga' WHEN '1' THEN 'Pendente' END
                                            ) AS Pendente,
                                            null AS Starting_Date,
                                            null AS Ending_Date
                                        FROM 
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] cle, ");
                    }
                    if (isContractIn)
                        selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContract")) + queryHelpers.Item4 + @"] uc, ");
                    selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] dcle WHERE ");
                    // Installments are ledger entries flagged as payment agreements that are not
                    // reversed, not linked to a reversed entry, and still open.
                    if (queryHelpers.Item1 == "ON")
                        selectCommand.Append("cleExt.[Payment Agreement HUHYD] = 1 ");
                    else
                        selectCommand.Append("cle.[Payment Agreement] = 1 ");
                    // ORDER BY [Entry No_] DESC is appended only here. It sorts the whole union
                    // when all three blocks run, and only the installment SELECT when that block
                    // runs alone; invoice-only or credit-only searches carry no ORDER BY.
                    selectCommand.Append(@"and cle.[Reversed Entry No_] = 0 
                                        and cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] 
                                        and dcle.[Entry Type] = 1 
                                        and cle.[Reversed] = 0 and cle.[Open] = 1
	                                    " + joinBlock.ToString() +
                                            whereSelectClausePend.ToString() + " ORDER  BY [Entry No_] DESC");
                }

                SqlDataSource ds = new SqlDataSource();
                ds.ConnectionString = GenericMethods.GetConnectionString();
                ds.SelectCommand = selectCommand.ToString();
                // Every collected value is bound as a string parameter under its generated name.
                // The date bounds are not among them, because they are written into the statement.
                foreach (KeyValuePair<string, string> searchParameter in searchParameters)
                    AddSelectParameter(ds, searchParameter.Key, searchParameter.Value);

                DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                foreach (DataRowView dataRow in dv)
                {
                    // The mapping matches GetInvoicesByContractID except that ClientID comes from
                    // the clientID alias and PendingB is not set.
                    myInvoices.Add(new InvoicesBean
                    {
                        DocumentNumber = dataRow["Document_No_"].ToString(),
                        EmissionDate = (DateTime?)dataRow["Posting_Date"],
                        PayDate = (DateTime?)dataRow["Due_Date"],
                        Value = (decimal?)dataRow["Valor"],
                        PendingValue = (decimal?)dataRow["Valor_Pendente"],
                        Pending = dataRow["Pendente"].ToString(),
                        DocumentType = dataRow["Tipo_Documento"].ToString(),
                        ClientID = dataRow["clientID"].ToString(),
                        StartingDate = (dataRow["Starting_Date"] != DBNull.Value ? (DateTime?)dataRow["Starting_Date"] : ((DateTime?)null)),
                        EndingDate = (dataRow["Ending_Date"] != DBNull.Value ? (DateTime?)dataRow["Ending_Date"] : ((DateTime?)null))
                    });
                }

                return myInvoices;
            }
            catch (Exception)
            {
                // Any exception gives an empty list.
                return new List<InvoicesBean> { };
            }
        }

        /// <summary>
        /// Fetches open invoices, credit memos and installments whose document numbers match any
        /// entry of a comma-separated list, always through SQL. Each number becomes a LIKE
        /// parameter, and the alternatives are OR-ed inside one parenthesized group appended to all
        /// three SELECTs. Results come back with the highest entry number first, and failures give
        /// an empty list.
        /// </summary>
        public static List<InvoicesBean> GetCollectionInvoicesById(string inputDocsId)
        {
            try
            {
                List<InvoicesBean> myInvoices = new List<InvoicesBean>();
                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return new List<InvoicesBean>();

                #region Set Building Blocks
                // Trim and TrimEnd(',') remove surrounding spaces and trailing commas before
                // splitting: " A1, B2," becomes items "A1" and " B2", which are trimmed again
                // below. An empty input still yields one empty item, bound as an empty string.
                string[] arrInputDocsId = inputDocsId.Trim().TrimEnd(',').Split(',');
                Dictionary<string, string> documentParameters = new Dictionary<string, string>();

                // Build the WHERE block from the input
                StringBuilder whereSelectClause = new StringBuilder();
                StringBuilder whereSelectClausePend = new StringBuilder();

                // The group opens with " and (" so the OR alternatives stay inside the surrounding
                // AND conditions.
                whereSelectClause.Append(" and (");
                whereSelectClausePend.Append(" and (");
                for (int i = 0; i < arrInputDocsId.Length; i++)
                {
                    string caseContract = "a.[No_]";
                    string caseContractFatura = "cle.[Document No_]";
                    string itemValueDecoded;

                    // Decode Value
                    itemValueDecoded = arrInputDocsId[i].Trim().ToUpper();
                    string parameterName = AddSearchParameter(documentParameters, itemValueDecoded);

                    // The first item is written without " or ". For "A1, B2", the header builder
                    // ends as " and (a.[No_] like @p0 or a.[No_] like @p1)" with p0 = "A1" and p1
                    // = "B2", and the ledger builder uses cle.[Document No_] the same way.
                    if (i == 0)
                    {
                        whereSelectClause.Append(caseContract + " like @" + parameterName);
                        whereSelectClausePend.Append(caseContractFatura + " like @" + parameterName);
                    }
                    else
                    {
                        whereSelectClause.Append(" or " + caseContract + " like @" + parameterName);
                        whereSelectClausePend.Append(" or " + caseContractFatura + " like @" + parameterName);
                    }
                }
                whereSelectClause.Append(")");
                whereSelectClausePend.Append(")");
                #endregion

                StringBuilder selectCommand = new StringBuilder();

                // The statement always contains the three blocks of GetInvoicesBySearch joined by
                // UNION ALL, without clientID and without the contract table. The subquery is left
                // open for the layout branch.
                selectCommand.Append(@"SELECT distinct 
                                    cle.[Entry No_] , 
                                    a.[No_] AS Document_No_, 
                                    'Fatura' AS Tipo_Documento,
                                    a.[Due Date] AS Due_Date,
                                    a.[Posting Date] AS Posting_Date,
                                    CONVERT(decimal(18, 2), dcle.Amount) AS Valor,
                                    ( 
                                    SELECT 
                                        Sum(CONVERT(DECIMAL(18, 2), Amount))
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                    WHERE  
                                        [Cust_ Ledger Entry No_] = cle.[Entry No_] ");
                if (queryHelpers.Item1 == "ON")
                {
                    selectCommand.Append(@") AS Valor_Pendente,
                                        CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cleExt.[Payment Agreement No_ HUHYD] <> '', '*', '') AS Pendente,
                                        aExt.[Starting Date HUHYD] AS Starting_Date,
                                        aExt.[Ending Date HUHYD] AS Ending_Date
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item5 + "] a" +
                                            @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + queryHelpers.Item4 + @"] aExt ON a.[No_] = aExt.[No_],
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] cle
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] cleExt ON cle.[Entry No_] = cleExt.[Entry No_], ");
                }
                else
                {
                    selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                        CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cle.[Payment Agreement No_] <> '', '*', '') AS Pendente,
                                        a.[Starting Date] AS Starting_Date,
                                        a.[Ending Date] AS Ending_Date
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + "Sales Invoice Header" + @"] a,
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] cle, ");
                }
                selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] dcle WHERE ");
                if (queryHelpers.Item1 == "ON")
                    selectCommand.Append("aExt.[Supply Invoice HUHYD] = 1 ");
                else
                    selectCommand.Append("a.[Supply Invoice] = 1 ");
                // The invoice chain keeps only open entries with Document Type 2 and adds the
                // document-number group. The credit-memo SELECT follows.
                selectCommand.Append(@"AND cle.[Customer No_] = a.[Bill-to Customer No_] 
                                    AND cle.[Document Type] = 2 
                                    AND cle.[Document No_] = a.[No_] 
                                    and cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] 
                                    and dcle.[Entry Type] = 1 
                                    and cle.[Open] = 1 	
                                    " + whereSelectClause.ToString() + @" 
                                UNION ALL
                                SELECT distinct 
                                    cle.[Entry No_],
                                    a.[No_] AS Document_No_,
                                    'Nota Crédito' AS Tipo_Documento,
                                    a.[Due Date] AS Due_Date,
                                    a.[Posting Date] AS Posting_Date,
                                    CONVERT(decimal(18, 2), dcle.Amount) AS Valor,
                                    ( 
                                    SELECT 
                                        Sum(CONVERT(DECIMAL(18, 2), Amount))
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                    WHERE  
                                        [Cust_ Ledger Entry No_] = cle.[Entry No_] ");
                if (queryHelpers.Item1 == "ON")
                {
                    selectCommand.Append(@") AS Valor_Pendente,
                                        CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cleExt.[Payment Agreement No_ HUHYD] <> '', '*', '') AS Pendente,
                                        aExt.[Starting Date HUHYD] AS Starting_Date,
                                        aExt.[Ending Date HUHYD] AS Ending_Date
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item5 + "] a" +
                                            @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + queryHelpers.Item4 + @"] aExt ON a.[No_] = aExt.[No_],
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] cle
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] cleExt ON cle.[Entry No_] = cleExt.[Entry No_], ");
                }
                else
                {
                    selectCommand.Append(@"AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                        CASE cle.[Open] WHEN '0' THEN 'Pago' WHEN '1' THEN 'Pendente' END + IIF(cle.[Payment Agreement No_] <> '', '*', '') AS Pendente,
                                        a.[Starting Date] AS Starting_Date,
                                        a.[Ending Date] AS Ending_Date
                                    FROM   
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Sales Cr.Memo Header") + @"] a,
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + @"] cle, ");
                }
                selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] dcle WHERE ");
                if (queryHelpers.Item1 == "ON")
                    selectCommand.Append("aExt.[Supply Invoice HUHYD] = 1 ");
                else
                    selectCommand.Append("a.[Supply Invoice] = 1 ");
                // Credit memos use Document Type 3 and the same number group on a.[No_]. The
                // installment SELECT starts next.
                selectCommand.Append(@"AND cle.[Customer No_] = a.[Bill-to Customer No_] 
                                    AND cle.[Document Type] = 3 
                                    AND cle.[Document No_] = a.[No_] 
                                    and cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] 
                                    and dcle.[Entry Type] = 1 
                                    and cle.[Open] = 1
                                    " + whereSelectClause.ToString() + @"
                                UNION ALL
                                SELECT distinct
                                    cle.[Entry No_],
                                    cle.[Document No_] AS Document_No_,
                                    'Prestação' AS Tipo_Documento,
                                    cle.[Due Date] AS Due_Date,
                                    cle.[Posting Date] AS Posting_Date,
                                    CONVERT(decimal(18, 2), dcle.Amount) AS Valor, ");
                if (queryHelpers.Item1 == "ON")
                {
                    selectCommand.Append(@"( 
                                        SELECT 
                                            Sum(CONVERT(DECIMAL(18, 2), Amount))
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                        WHERE
/* legacy                                   [Cust_ Ledger Entry No_] = cle.[Entry No_] AND [Excluded from calculation] = 0) AS Valor_Pendente, */
                                            [Cust_ Ledger Entry No_] = cle.[Entry No_]) AS Valor_Pendente,
                                        IIF (cle.[Reversed] = 1, 
                                        IIF (cle.[Reversed Entry No_] = 0, 'Estornada',''),
                                        CASE cle.[Open] WHEN '0' THEN 'Paga' WHEN '1' THEN 'Pendente' END
                                        ) AS Pendente,
                                        null AS Starting_Date,
                                        null AS Ending_Date
                                    FROM
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + "] cle" +
                                        @"
                                        INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item4 + "] cleExt ON cle.[Entry No_] = cleExt.[Entry No_], ");
                }
                else
                {
                    selectCommand.Append(@"( 
                                        SELECT 
                                            Sum(CONVERT(DECIMAL(18, 2), Amount))
                                        FROM   
                                            [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"]
                                        WHERE  
                                            [Cust_ Ledger Entry No_] = cle.[Entry No_] AND [Excluded from calculation] = 0) AS Valor_Pendente,
                                        IIF (cle.[Reversed] = 1, 
                                        IIF (cle.[Reversed Entry No_] = 0, 'Estornada',''),
                                        CASE cle.[Open] WHEN '0' THEN 'Paga' WHEN '1' THEN 'Pendente' END
                                        ) AS Pendente,
                                        null AS Starting_Date,
                                        null AS Ending_Date
                                    FROM
                                        [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Cust. Ledger Entry") + queryHelpers.Item5 + @"] cle, ");
                }
                selectCommand.Append("[" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject("Detailed Cust. Ledg. Entry") + queryHelpers.Item5 + @"] dcle WHERE ");
                if (queryHelpers.Item1 == "ON")
                    selectCommand.Append("cleExt.[Payment Agreement HUHYD] = 1 ");
                else
                    selectCommand.Append("cle.[Payment Agreement] = 1 ");
                // Installments match the number group against cle.[Document No_], and the final
                // ORDER BY sorts the whole union by highest entry number.
                selectCommand.Append(@"and cle.[Reversed Entry No_] = 0 
                                    and cle.[Entry No_] = dcle.[Cust_ Ledger Entry No_] 
                                    and dcle.[Entry Type] = 1 
                                    and cle.[Reversed] = 0 
                                    and cle.[Open] = 1
                                    " + whereSelectClausePend.ToString() + @" 
                                ORDER  BY [Entry No_] DESC");

                SqlDataSource ds = new SqlDataSource();
                ds.ConnectionString = GenericMethods.GetConnectionString();
                ds.SelectCommand = selectCommand.ToString();
                // Each generated name is bound to its trimmed, upper-cased document number.
                foreach (KeyValuePair<string, string> documentParameter in documentParameters)
                    AddSelectParameter(ds, documentParameter.Key, documentParameter.Value);

                DataView dv = (DataView)ds.Select(DataSourceSelectArguments.Empty);

                foreach (DataRowView dataRow in dv)
                {
                    // The mapping is the same as in GetInvoicesByContractID, without PendingB.
                    myInvoices.Add(new InvoicesBean
                    {
                        DocumentNumber = dataRow["Document_No_"].ToString(),
                        EmissionDate = (DateTime?)dataRow["Posting_Date"],
                        PayDate = (DateTime?)dataRow["Due_Date"],
                        Value = (decimal?)dataRow["Valor"],
                        PendingValue = (decimal?)dataRow["Valor_Pendente"],
                        Pending = dataRow["Pendente"].ToString(),
                        DocumentType = dataRow["Tipo_Documento"].ToString(),
                        StartingDate = (dataRow["Starting_Date"] != DBNull.Value ? (DateTime?)dataRow["Starting_Date"] : ((DateTime?)null)),
                        EndingDate = (dataRow["Ending_Date"] != DBNull.Value ? (DateTime?)dataRow["Ending_Date"] : ((DateTime?)null))
                    });
                }
                return myInvoices;
            }
            catch (Exception)
            {
                return new List<InvoicesBean> { };
            }
        }

        /// <summary>
        /// Strips a leading "mc|" so the bare number can be bound as a parameter: "mc|12345" gives
        /// "12345", while "12345" and null are returned unchanged.
        /// </summary>
        private static string GetContractNumber(string contractID)
        {
            return (contractID != null && contractID.StartsWith("mc|")) ? contractID.Remove(0, 3) : contractID;
        }

        private static string AddSearchParameter(Dictionary<string, string> parameters, string value)
        {
            // Names follow the dictionary's current count, so the first value gets "p0" and the
            // second "p1". Since entries are only ever added, a name never repeats within one
            // dictionary.
            string name = "p" + parameters.Count;
            parameters.Add(name, value);
            return name;
        }

        private static void AddSelectParameter(SqlDataSource ds, string name, string value)
        {
            // Adds a String-typed parameter. Null becomes an empty string, and
            // ConvertEmptyStringToNull = false keeps that empty string from being sent as NULL, so
            // a comparison with an empty value compares with '' rather than NULL.
            ds.SelectParameters.Add(new Parameter(name, TypeCode.String, value ?? string.Empty) { ConvertEmptyStringToNull = false });
        }
    }
}
