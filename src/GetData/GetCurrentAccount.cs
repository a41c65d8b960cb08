/*
 * Loads a customer's current-account movements, each with dates, a contract/customer label, a text
 * description, the amount and a running balance, as a list of CurrentAccountBean. In SaaS mode it
 * posts the request to a Business Central web service and reads back an XML document. Otherwise it
 * builds one SQL query against customer ledger tables and runs it with the client ID as a
 * parameter. Either way, any exception yields an empty list, so an error and an account with no
 * movements look the same.
 */
using CalreRio.Portals.Data.DataTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using CalreRio.Portals.Data.Helpers;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CalreRio.Portals.Data.GetData
{
    public class GetCurrentAccount
    {
        /// <summary>
        /// strClientID is matched against the ledger's [Customer No_] in the SQL path. isMultiComm
        /// makes the contract label combine the Multicom and Utilities contract numbers instead of
        /// using the Utilities number alone.
        /// </summary>
        public static List<CurrentAccountBean> GetCurrentAccountByContractID(string strClientID, bool isMultiComm = false)
        {
            try
            {
                var currentAccountList = new List<CurrentAccountBean>();

                //Validação da coneção SQL (OnPrem/SaaS)
                var queryHelpers = GenericMethods.GetQueryHelpers();
                // This check runs before the SaaS test, so a null result yields an empty list in
                // both modes.
                if (queryHelpers == null)
                    return new List<CurrentAccountBean>();

                var clientConfig = GetDataAux.GetClientConfig();

                // SaaS
                if (clientConfig.IsSaaS)
                {
                    // The JSON property names match the parameter names, giving a body like
                    // {"strClientID": "...", "isMultiComm": false}.
                    var strContent = new StringContent(JsonConvert.SerializeObject(new { strClientID = strClientID, isMultiComm = isMultiComm }, Newtonsoft.Json.Formatting.Indented), Encoding.UTF8, "application/json");
                    // Task.Run puts the async call on the thread pool, away from the request's
                    // context, and .Result blocks until it finishes. A failure surfaces as an
                    // AggregateException, which the outer catch turns into an empty list.
                    var responseResult = Task.Run(() => ProcessData.CallBusinessCentralWS(clientConfig, strContent, clientConfig.WSCustomerPortal, "GetCurrentAccountByContractID")).Result;
                    // An empty reply or the literal "ERROR" means no data.
                    if (string.IsNullOrEmpty(responseResult) || responseResult == "ERROR")
                        return currentAccountList;

                    // The reply is a Base64-encoded XML document. Text that is not valid Base64
                    // throws a FormatException, which ends in the catch.
                    var memStream = new MemoryStream(Convert.FromBase64String(responseResult));
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(memStream);

                    // Each tag is collected across the whole document, and the lists are paired by
                    // index. Record i takes the i-th element of every list, so every record must
                    // carry all six tags. The loop runs over the Posting_Date count; if another
                    // list is shorter, Item(i) returns null and the whole call returns an empty
                    // list.
                    var posting_date = xmlDoc.GetElementsByTagName("Posting_Date");
                    var value_date = xmlDoc.GetElementsByTagName("Value_Date");
                    var contract_client = xmlDoc.GetElementsByTagName("Contract_Client");
                    var mov_description = xmlDoc.GetElementsByTagName("Mov_Description");
                    var mov_value = xmlDoc.GetElementsByTagName("Mov_Value");
                    var control_balance = xmlDoc.GetElementsByTagName("Control_Balance");

                    currentAccountList = new List<CurrentAccountBean>();

                    for (var i = 0; i < posting_date.Count; i++)
                    {
                        // Dates are read with Portuguese culture, day before month, and an empty
                        // tag gives null. Amounts are read with a dot as the decimal sign and
                        // rounded to two places with decimal.Round's default to-even rule, so
                        // "12.345" becomes 12.34. An empty amount becomes 0.
                        currentAccountList.Add(new CurrentAccountBean
                        {
                            PostingDate = (posting_date.Item(i).InnerText == "") ? null : (DateTime?)DateTime.Parse(posting_date.Item(i).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            ValueDate = (value_date.Item(i).InnerText == "") ? null : (DateTime?)DateTime.Parse(value_date.Item(i).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            ContractClient = contract_client.Item(i).InnerText,
                            MovDescription = mov_description.Item(i).InnerText,
                            MovValue = mov_value.Item(i).InnerText == "" ? 0 : decimal.Round(decimal.Parse(mov_value.Item(i).InnerText, CultureInfo.InvariantCulture), 2),
                            ControlBalance = control_balance.Item(i).InnerText == "" ? 0 : decimal.Round(decimal.Parse(control_balance.Item(i).InnerText, CultureInfo.InvariantCulture), 2)
                        });
                    }
                }
                else 
                {
                    // When Item1 is "ON", the contract and payment-agreement columns (suffixed
                    // HUHYD) live in an extension table. That table is joined to the base ledger
                    // table on [Entry No_], and Item4 and Item5 give the two table-name suffixes.
                    // Otherwise the same columns sit on the base table. Item2 is the prefix before
                    // "$" in every table name.
                    var queryStr = new StringBuilder();

                    queryStr.Append("SELECT a.[Posting Date] AS Posting_Date, a.[Document Date] AS Value_Date, ");
                    if (queryHelpers.Item1 == "ON")
                    {
                        if (isMultiComm)
                        {
                            // The two contract numbers are concatenated, and '-' appears only when
                            // both are empty. Multicom 'M1' with an empty Utilities number and
                            // customer 'C100' gives 'M1 / C100'.
                            queryStr.Append("CONCAT(iif(aExt.[Multicom Contract No_ HUHYD] = '' and aExt.[Utilities Contract No_ HUHYD] = '', '-', aExt.[Multicom Contract No_ HUHYD] + aExt.[Utilities Contract No_ HUHYD]), ' / ', a.[Customer No_]) AS Contract_Client, ");
                        }
                        else
                        {
                            queryStr.Append("CONCAT(CASE aExt.[Utilities Contract No_ HUHYD] WHEN '' THEN '-' ELSE aExt.[Utilities Contract No_ HUHYD] END, ' / ', a.[Customer No_]) AS Contract_Client, ");
                        }
                    }
                    else
                    {
                        if (isMultiComm)
                        {
                            queryStr.Append("CONCAT(iif(a.[Multicom Contract No_] = '' and a.[Utilities Contract No_] = '', '-', a.[Multicom Contract No_] + a.[Utilities Contract No_]), ' / ', a.[Customer No_]) AS Contract_Client, ");
                        }
                        else
                        {
                            queryStr.Append("CONCAT(CASE a.[Utilities Contract No_] WHEN '' THEN '-' ELSE a.[Utilities Contract No_] END, ' / ', a.[Customer No_]) AS Contract_Client, ");
                        }
                    }
                    // The description is built as: 'Estorno ' when the entry is reversed and has a
                    // nonzero reversing entry number, then a label by document type, then '
                    // Estornado' when it is reversed with entry number 0, then ' Nº ' and the
                    // document number. A reversed type-2 entry with entry number 0, no agreement
                    // flag and document 'F1' reads 'Factura Estornado Nº F1'.
                    queryStr.Append(@"CONCAT(IIF (a.[Reversed] = 1, IIF(a.[Reversed Entry No_] <> 0, 'Estorno ', ''), ''),
                                        CASE a.[Document Type]
                                            WHEN '0' THEN '' 
                                            WHEN '1' THEN ");
                    // A type-1 document is labelled 'Acordo de Pagamento' when another ledger
                    // entry on the same contract has this document number as its External Document
                    // No_ and carries the payment-agreement flag. Otherwise it is 'Pagamento'. A
                    // type-2 document is 'Mensalidade' or 'Factura' depending on its own flag.
                    if (queryHelpers.Item1 == "ON")                    {                        queryStr.Append(
@"IIF (
                                            (  SELECT 
                                                    COUNT([External Document No_]) 
                                                FROM 
                                                    [" + queryHelpers.Item2 + "$" + "Cust. Ledger Entry".RenameSqlObject() + queryHelpers.Item5 + @"] cle
                                                    INNER JOIN [" + queryHelpers.Item2 + "$" + "Cust. Ledger Entry".RenameSqlObject() + queryHelpers.Item4 + @"] cleExt ON cle.[Entry No_] = cleExt.[Entry No_]
                                                WHERE 
                                                    cleExt.[Utilities Contract No_ HUHYD] = aExt.[Utilities Contract No_ HUHYD] 
                                                    and cle.[External Document No_] = a.[Document No_] 
                                                    and cleExt.[Payment Agreement HUHYD] = 1
                                            ) > 0, 'Acordo de Pagamento', 'Pagamento') 
                                            WHEN '2' THEN IIF(aExt.[Payment Agreement HUHYD] = 1, 'Mensalidade', 'Factura')"); }
                    else { queryStr.Append(
@"IIF (
                                            (  SELECT 
                                                    COUNT([External Document No_]) 
                                                FROM 
                                                    [" + queryHelpers.Item2 + "$" + "Cust. Ledger Entry".RenameSqlObject() + @"] cle
                                                WHERE 
                                                    cle.[Utilities Contract No_] = a.[Utilities Contract No_] 
                                                    and cle.[External Document No_] = a.[Document No_] 
                                                    and cle.[Payment Agreement] = 1
                                            ) > 0, 'Acordo de Pagamento', 'Pagamento') 
                                            WHEN '2' THEN IIF(a.[Payment Agreement] = 1, 'Mensalidade', 'Factura')"); }
                    // The CASE has no ELSE, so types outside 0–7 give NULL, which CONCAT treats as
                    // empty text. Control_Balance is a running total: the sum of the customer's
                    // detailed entries whose [Entry No_] is at most the current row's detailed
                    // entry.
                    queryStr.Append(@"WHEN '3' THEN 'Nota Crédito' 
                                        WHEN '4' THEN 'Nota Juros' 
                                        WHEN '5' THEN 'Carta Aviso' 
                                        WHEN '6' THEN 'Reembolso' 
                                        WHEN '7' THEN 'Titulo' END,
                                        IIF(a.[Reversed] = 1, IIF(a.[Reversed Entry No_] <> 0, '',' Estornado'), ''), ' Nº ', a.[Document No_]) AS Mov_Description, 
                                        CONVERT(decimal(18, 2), b.Amount) AS Mov_Value,
                                        (SELECT 
                                            SUM(CONVERT(decimal(18, 2), Amount)) 
                                        FROM  
                                            [" + queryHelpers.Item2 + "$" + "Detailed Cust. Ledg. Entry".RenameSqlObject() + queryHelpers.Item5 + @"] 
                                         WHERE 
                                            [Entry No_] <= b.[Entry No_] 
                                            and [Customer No_] = a.[Customer No_] ");
                    // Both branches close the balance subquery and end with a comma, because the
                    // detailed-entry table b is appended next as a comma join. Only the branch
                    // without the extension table also excludes rows marked [Excluded from
                    // calculation].
                    if (queryHelpers.Item1 == "ON") { queryStr.Append(@") AS Control_Balance
                                        FROM 
                                            [" + queryHelpers.Item2 + "$" + "Cust. Ledger Entry".RenameSqlObject() + queryHelpers.Item5 + @"] a
                                            INNER JOIN [" + queryHelpers.Item2 + "$" + "Cust. Ledger Entry".RenameSqlObject() + queryHelpers.Item4 + @"] aExt ON a.[Entry No_] = aExt.[Entry No_], ");}
                    else { queryStr.Append("and [Excluded from calculation] = 0) AS Control_Balance " +  
                                @"FROM 
                                    [" + queryHelpers.Item2 + "$" + "Cust. Ledger Entry".RenameSqlObject() + @"] a, ");}
                    // Only detailed entries of type 1 are kept. The date window starts on the
                    // first day of the month eleven months back: DATEDIFF/DATEADD from 0 first
                    // rounds now down to the start of this month. So the current month plus the
                    // previous eleven are returned, newest detailed entry first.
                    queryStr.Append("[" + queryHelpers.Item2 + "$" + "Detailed Cust. Ledg. Entry".RenameSqlObject() + queryHelpers.Item5 + @"] b
                                    WHERE 
                                        a.[Customer No_] = @ClientID 
                                        and a.[Entry No_] = b.[Cust_ Ledger Entry No_] 
                                        and b.[Entry Type] = 1
                                        and a.[Posting Date] >= DATEADD(month, -11, DATEADD(month, DATEDIFF(month, 0, SYSDATETIME()), 0))
                                    ORDER BY 
                                        b.[Entry No_] DESC");

                    // Only the client ID is bound as a parameter; the table names are built into
                    // the SQL text from the helper values.
                    var src = new SqlDataSource() { ConnectionString = GenericMethods.GetConnectionString(), SelectCommand = queryStr.ToString() };
                    src.SelectParameters.Add("ClientID", strClientID);
                    var dataView = (DataView)src.Select(DataSourceSelectArguments.Empty);

                    // Columns are unboxed directly. A NULL in a date or amount column makes the
                    // cast throw, and the catch then returns an empty list instead of partial
                    // rows.
                    foreach (DataRowView row in dataView)
                    {
                        currentAccountList.Add(new CurrentAccountBean
                        {
                            PostingDate = (DateTime?)row["Posting_Date"],
                            ValueDate = (DateTime?)row["Value_Date"],
                            ContractClient = row["Contract_Client"].ToString(),
                            MovDescription = row["Mov_Description"].ToString(),
                            MovValue = (decimal?)row["Mov_Value"],
                            ControlBalance = (decimal?)row["Control_Balance"],
                        });
                    }
                }
                return currentAccountList;
            }
            catch (Exception)
            {
                // Every failure, whether in the web call, parsing, SQL or casts, is swallowed
                // here.
                return new List<CurrentAccountBean>();
            }
        }

    }
}
