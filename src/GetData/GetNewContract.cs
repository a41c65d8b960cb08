/*
 * Reads a new-contract request, the owner behind it, and two related checks from the ERP back end,
 * choosing a source on each call. Each public static method first needs
 * GenericMethods.GetQueryHelpers to return a tuple. It then asks GetDataAux.GetClientConfig
 * whether the client is SaaS. If so, it posts a small JSON body to
 * ProcessData.CallBusinessCentralWS under a named operation and reads the Base64 XML reply by tag
 * name. Otherwise it runs a parameterised SELECT through an SqlDataSource against tables named
 * from that tuple, and maps the columns of the last row returned. Every method catches any
 * exception and returns its own failure value (null, an empty string, an empty bean or false), so
 * nothing propagates to callers.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace CalreRio.Portals.Data.GetData
{
    /// <summary>
    /// Has only static methods and no fields, so each call fetches the query helpers and client
    /// configuration again and carries no state into the next call.
    /// </summary>
    public class GetNewContract
    {
        #region Electricity (EL)

        #region GetNewContract_EL_ByRequestId

        /// <summary>
        /// Returns null when the query helpers are missing, when the service replies empty or
        /// ERROR, when the XML has no CPE element, or when anything throws. In the SQL branch, a
        /// request with no matching row gives a bean with default property values instead, so
        /// callers must handle both null and an empty bean.
        /// </summary>
        public static NewContractBean_EL GetNewContract_EL_ByRequestId(string RequestId)
        {
            // Every failure below lands in the catch and returns null: a faulted service call, bad
            // Base64, malformed XML, a missing tag, a flag that bool.Parse rejects, or a NULL date
            // column.
            try
            {
                var retVal = new NewContractBean_EL();

                //ERP Connection ODBC
                var querryHelpers = GenericMethods.GetQueryHelpers();
                // The SQL branch builds its table name from this tuple, but the SaaS branch never
                // reads it. Even so, the method stops here for both kinds of client when the tuple
                // is missing.
                if (querryHelpers == null)
                    return null;

                // IsSaaS selects the web-service branch. When it is false, the method falls
                // through to the direct SQL query further down.
                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {

                    //BC WebService
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        RequestId
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    // The anonymous object serialises to a one-property indented JSON body; a
                    // RequestId of R-1 gives {"RequestId": "R-1"}. The last argument names the
                    // operation the service call invokes. Task.Run runs the call on a thread-pool
                    // thread.
                    var task = Task.Run(() => ProcessData.CallBusinessCentralWS(
                        clientConfig,
                        myContent,
                        clientConfig.WSAgentPortal,
                        "GetNewContract_EL_ByRequestId"));
                    // Reading Result blocks this thread until the call finishes. If the call
                    // faulted, the AggregateException raised here is caught below and the method
                    // returns null.
                    var TheResult = task.Result;

                    // An empty reply and the literal text ERROR both mean failure. Any other text
                    // is treated as Base64, and if it fails to decode, the FormatException goes to
                    // the catch.
                    if (string.IsNullOrEmpty(TheResult) || TheResult == "ERROR")
                        return null;

                    // The reply carries the XML document as Base64. The decoded bytes go to the
                    // parser as a stream, so it takes the encoding from the document's declaration
                    // or byte-order mark.
                    var ms = new MemoryStream(Convert.FromBase64String(TheResult));

                    var xmlDoc = new XmlDocument();
                    // Malformed XML throws an XmlException here, and the catch turns it into null.
                    xmlDoc.Load(ms);

                    // GetElementsByTagName matches elements of that name at any depth. Each list
                    // below is used only through its first match in document order, so nesting and
                    // extra repeats are ignored.
                    var nlCPE = xmlDoc.GetElementsByTagName("CPE");
                    var nlOwnerCode = xmlDoc.GetElementsByTagName("OwnerCode");
                    var nlClientID = xmlDoc.GetElementsByTagName("ClientID");
                    var nlHasVatEvidence = xmlDoc.GetElementsByTagName("HasVatEvidence");
                    var nlCustConditionCode = xmlDoc.GetElementsByTagName("CustConditionCode");
                    var nlCustPriorityCode = xmlDoc.GetElementsByTagName("CustPriorityCode");
                    var nlCustSpecialNeedCode = xmlDoc.GetElementsByTagName("CustSpecialNeedCode");
                    var nlCAE = xmlDoc.GetElementsByTagName("CAE");
                    var nlHasAltAddress = xmlDoc.GetElementsByTagName("HasAltAddress");
                    var nlAltAddressCode = xmlDoc.GetElementsByTagName("AltAddressCode");
                    var nlHasElecInvoicing = xmlDoc.GetElementsByTagName("HasElecInvoicing");
                    var nlElectInvoicingEmail = xmlDoc.GetElementsByTagName("ElectInvoicingEmail");
                    var nlDGGE = xmlDoc.GetElementsByTagName("DGGE");
                    var nlConsumptionType = xmlDoc.GetElementsByTagName("ConsumptionType");
                    var nlCycleType = xmlDoc.GetElementsByTagName("CycleType");
                    var nlTariffTypeCode = xmlDoc.GetElementsByTagName("TariffTypeCode");
                    var nlTariffCode = xmlDoc.GetElementsByTagName("TariffCode");
                    var nlTariffType = xmlDoc.GetElementsByTagName("TariffType");
                    var nlVoltageCode_Contract = xmlDoc.GetElementsByTagName("VoltageCode_Contract");
                    var nlContractedOutput = xmlDoc.GetElementsByTagName("ContractedOutput");
                    var nlPaymentTermsCode = xmlDoc.GetElementsByTagName("PaymentTermsCode");
                    var nlPaymentMethodCode = xmlDoc.GetElementsByTagName("PaymentMethodCode");
                    var nlRequestOrderNo = xmlDoc.GetElementsByTagName("RequestOrderNo");
                    var nlSEPA = xmlDoc.GetElementsByTagName("SEPA");
                    var nlIsIBANEvidence = xmlDoc.GetElementsByTagName("IsIBANEvidence");
                    var nlBankAccountNo = xmlDoc.GetElementsByTagName("BankAccountNo");
                    var nlSigningDate = xmlDoc.GetElementsByTagName("SigningDate");
                    var nlSupplyStartDate = xmlDoc.GetElementsByTagName("SupplyStartDate");
                    var nlIsMarketUse = xmlDoc.GetElementsByTagName("IsMarketUse");
                    var nlIsCustomerChange = xmlDoc.GetElementsByTagName("IsCustomerChange");
                    var nlInstallationCAE = xmlDoc.GetElementsByTagName("InstallationCAE");

                    // Only CPE is tested, and its absence is taken to mean no contract. Any other
                    // missing tag leaves Item(0) null, so reading InnerText throws and the method
                    // returns null rather than a partly filled bean.
                    if (nlCPE.Count == 0)
                        return null;

                    // bool.Parse accepts only true or false, ignoring case and surrounding
                    // whitespace, so a reply that uses 1 or 0 for a flag throws and ends in null.
                    // Dates are kept as the text the service sent, while the SQL branch formats
                    // them itself. TariffCode alone is HTML-encoded, so A&B becomes A&amp;B, and
                    // encoding it again would show the entity text.
                    retVal = new NewContractBean_EL
                    {
                        CPE = nlCPE.Item(0).InnerText,
                        OwnerCode = nlOwnerCode.Item(0).InnerText,
                        ClientID = nlClientID.Item(0).InnerText,
                        HasVatEvidence = bool.Parse(nlHasVatEvidence.Item(0).InnerText),
                        CustConditionCode = nlCustConditionCode.Item(0).InnerText,
                        CustPriorityCode = nlCustPriorityCode.Item(0).InnerText,
                        CustSpecialNeedCode = nlCustSpecialNeedCode.Item(0).InnerText,
                        CAE = nlCAE.Item(0).InnerText,
                        HasAltAddress = bool.Parse(nlHasAltAddress.Item(0).InnerText),
                        AltAddressCode = nlAltAddressCode.Item(0).InnerText,
                        HasElecInvoicing = bool.Parse(nlHasElecInvoicing.Item(0).InnerText),
                        ElectInvoicingEmail = nlElectInvoicingEmail.Item(0).InnerText,
                        DGGE = nlDGGE.Item(0).InnerText,
                        ConsumptionType = nlConsumptionType.Item(0).InnerText,
                        Phases_Contract = "",
                        CycleType = nlCycleType.Item(0).InnerText,
                        TariffTypeCode = nlTariffTypeCode.Item(0).InnerText,
                        TariffCode = HttpUtility.HtmlEncode(nlTariffCode.Item(0).InnerText),
                        TariffType = nlTariffType.Item(0).InnerText,
                        VoltageCode_Contract = nlVoltageCode_Contract.Item(0).InnerText,
                        ContractedOutput = nlContractedOutput.Item(0).InnerText,
                        PaymentTermsCode = nlPaymentTermsCode.Item(0).InnerText,
                        PaymentMethodCode = nlPaymentMethodCode.Item(0).InnerText,
                        RequestOrderNo = nlRequestOrderNo.Item(0).InnerText,
                        SEPA = nlSEPA.Item(0).InnerText,
                        IsIBANEvidence = bool.Parse(nlIsIBANEvidence.Item(0).InnerText),
                        BankAccountNo = nlBankAccountNo.Item(0).InnerText,
                        SigningDate = nlSigningDate.Item(0).InnerText,
                        SupplyStartDate = nlSupplyStartDate.Item(0).InnerText,
                        IsMarketUse = bool.Parse(nlIsMarketUse.Item(0).InnerText),
                        IsCustomerChange = bool.Parse(nlIsCustomerChange.Item(0).InnerText),
                        InstallationCAE = nlInstallationCAE.Item(0).InnerText
                    };
                }
                else
                {
                    //NAV Connection ODBC
                    var selectCommand = new StringBuilder();
                    // SQL identifiers cannot be bound as parameters, so the table name is put
                    // together from the tuple inside one pair of brackets. It is Item2, a dollar
                    // sign, the name looked up under UtilitiesAdhesions through Item3 and passed
                    // through RenameSqlObject, then Item4. Only the request number is bound, as
                    // @RequestId.
                    selectCommand.Append("select * FROM [" + querryHelpers.Item2 + "$" +
                                          GenericMethods.RenameSqlObject(querryHelpers.Item3.GetString("UtilitiesAdhesions")) + querryHelpers.Item4 +
                                          "] where [Request No_] = @RequestId");

                    // The data source is used here just to run a query, with no page or control
                    // bound to it; Select below executes the command against this connection
                    // string.
                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = selectCommand.ToString()
                    };
                    // ConvertEmptyStringToNull = false keeps an empty RequestId as an empty
                    // string. With the default setting it would be sent as NULL, and the equality
                    // test in the WHERE clause would then match no row.
                    source.SelectParameters.Add(new Parameter("RequestId", DbType.String, RequestId) { ConvertEmptyStringToNull = false });

                    // In its default DataSet mode, SqlDataSource.Select returns a DataView. In
                    // DataReader mode this cast would fail and the method would return null from
                    // the catch.
                    var dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

                    // When the query returns no rows, this empty bean is what the method returns,
                    // not null as in the SaaS branch.
                    retVal = new NewContractBean_EL();
                    // Each row replaces retVal, so if several rows share a request number, only
                    // the last in the view's order is kept.
                    foreach (DataRowView drv in dv)
                    {
                        // A flag column is true only when its text is exactly 1; 0, an empty value
                        // or anything else gives false. The signing and supply dates are cast to
                        // DateTime and written day first, so day 5 of month 3 becomes 05/03
                        // followed by the four-digit year, with the slash taken from the current
                        // culture's date separator. A NULL date fails the cast, and the whole
                        // method returns null.
                        retVal = new NewContractBean_EL
                        {
                            CPE = drv["Consumption Local No_"].ToString(),
                            OwnerCode = drv["Owner Code"].ToString(),
                            ClientID = drv["Customer No_"].ToString(),
                            HasVatEvidence = drv["VAT Evidence"].ToString() == "1",
                            CustConditionCode = drv["Customer Condition Code"].ToString(),
                            CustPriorityCode = drv["Prioritary Customer Code"].ToString(),
                            CustSpecialNeedCode = drv["Customer Special Need Code"].ToString(),
                            CAE = drv["Customer CAE"].ToString(),
                            HasAltAddress = drv["Has Alternative Address"].ToString() == "1",
                            AltAddressCode = drv["Alternative Address Code"].ToString(),
                            HasElecInvoicing = drv["Electronic Invoice"].ToString() == "1",
                            ElectInvoicingEmail = drv["Electronic Invoice E-mail"].ToString(),
                            DGGE = drv["DGGE Consumer Type Code"].ToString(),
                            ConsumptionType = drv["Consumption Type"].ToString(),
                            Phases_Contract = "",
                            CycleType = drv["Cycle Type"].ToString(),
                            TariffTypeCode = drv["Tariff Type Code"].ToString(),
                            TariffCode = HttpUtility.HtmlEncode(drv["Tariff Code"].ToString()),
                            TariffType = drv["Tariff Type"].ToString(),
                            VoltageCode_Contract = drv["Voltage Code"].ToString(),
                            ContractedOutput = drv["Contracted Output"].ToString(),
                            PaymentTermsCode = drv["Payment Terms Code"].ToString(),
                            PaymentMethodCode = drv["Payment Method Code"].ToString(),
                            RequestOrderNo = drv["Request Order No_"].ToString(),
                            SEPA = drv["SEPA Local Instrument"].ToString(),
                            IsIBANEvidence = drv["IBAN Evidence"].ToString() == "1",
                            BankAccountNo = drv["Bank Account IBAN"].ToString(),
                            SigningDate = ((DateTime)drv["Signing Date"]).ToString("dd/MM/yyyy"),
                            SupplyStartDate = ((DateTime)drv["Supply Start Date"]).ToString("dd/MM/yyyy"),
                            IsMarketUse = drv["Marketing Data Use"].ToString() == "1",
                            IsCustomerChange = drv["With Customer Change"].ToString() == "1",
                            InstallationCAE = drv["Installation CAE"].ToString()
                        };
                    }
                }

                // Reached with a filled bean, or in the SQL branch with the empty bean when no row
                // matched.
                return retVal;
            }
            catch (Exception)
            {
                // The exception is discarded, so callers see only the null and cannot tell why the
                // lookup failed.
                return null;
            }
        }

        #endregion

        #region GetOwnerNifAndName_ByOwnerCode

        /// <summary>
        /// Returns the owner's VAT registration number and name joined by a dollar sign, with the
        /// number first, so 123 and NAME give 123$NAME. Any failure returns null. In the SQL
        /// branch, a code that matches no contact returns an empty string.
        /// </summary>
        public static string GetOwnerNifAndName_ByOwnerCode(string OwnerCode)
        {
            try
            {
                // This value is returned only when the SQL query matches no contact, which is the
                // only way the method returns an empty string.
                var retVal = string.Empty;

                //ERP Connection ODBC
                var querryHelpers = GenericMethods.GetQueryHelpers();
                // As in the contract loaders, a missing tuple stops the method before the client
                // type is checked, even though only the SQL branch uses it.
                if (querryHelpers == null)
                    return null;

                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {

                    //BC WebService
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        OwnerCode
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    // The body looks like {"OwnerCode": "C001"}. It is sent under the operation
                    // name GetOwnerNifAndName_ByOwnerCode, and Result then blocks until the call
                    // finishes.
                    var task = Task.Run(() => ProcessData.CallBusinessCentralWS(
                        clientConfig,
                        myContent,
                        clientConfig.WSAgentPortal,
                        "GetOwnerNifAndName_ByOwnerCode"));
                    // retVal first holds the raw Base64 reply and is overwritten with the joined
                    // result further down.
                    retVal = task.Result;

                    // An empty reply or the text ERROR returns null here, not the empty string
                    // used for a contact that is not found.
                    if (string.IsNullOrEmpty(retVal) || retVal == "ERROR")
                        return null;

                    var ms = new MemoryStream(Convert.FromBase64String(retVal));

                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(ms);

                    var nlNome = xmlDoc.GetElementsByTagName("Name");
                    var nlNIF = xmlDoc.GetElementsByTagName("VATRegistrationNo");

                    // Only Name is tested. A reply that has Name but no VATRegistrationNo leaves
                    // nlNIF.Item(0) null, so the line below throws and the method returns null.
                    if (nlNome.Count == 0)
                        return null;

                    // Only the first Name and the first VATRegistrationNo element are used,
                    // wherever they sit in the document.
                    retVal = nlNIF.Item(0).InnerText + "$" + nlNome.Item(0).InnerText;
                }
                else
                {
                    //NAV Connection ODBC
                    var selectCommand = new StringBuilder();
                    // Reads the Contact table, named as Item2 + $Contact + Item5, which uses a
                    // different suffix item than the request table. Only the two columns needed
                    // for the result are selected.
                    selectCommand.Append("select [Name], [VAT Registration No_] FROM [" + querryHelpers.Item2 + "$Contact" + querryHelpers.Item5 +
                                            "] where [No_] = @OwnerCode");

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = selectCommand.ToString()
                    };
                    // The owner code is bound as a parameter and is sent as an empty string rather
                    // than NULL when blank, as in the other queries.
                    source.SelectParameters.Add(new Parameter("OwnerCode", DbType.String, OwnerCode) { ConvertEmptyStringToNull = false });

                    var dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

                    // If several contacts share the code, the last row's values are kept.
                    foreach (DataRowView drv in dv)
                    {
                        // Name is appended as an object, so a NULL name becomes empty text after
                        // the dollar sign. Unlike the VAT lookup below, the name is not
                        // HTML-encoded here.
                        retVal = drv["VAT Registration No_"].ToString() + "$" + drv["Name"];
                    }
                }

                return retVal;
            }
            catch (Exception)
            {
                // Any exception, including a faulted service call or bad Base64, gives null.
                return null;
            }
        }

        #endregion

        #region IsOwnerVATExist_ByOwnerCode

        /// <summary>
        /// Looks up a contact by VAT registration number and returns its name. The result has three
        /// outcomes: a name when one is found, null when the SQL branch finds no contact, and an
        /// empty string when the helpers are missing, the service reply is empty or ERROR, or
        /// anything throws. Null and empty therefore mean different things here.
        /// </summary>
        public static string IsOwnerVATExist_ByOwnerCode(string VAT)
        {
            try
            {
                // Starting at null means a SQL query with no rows returns null rather than an
                // empty string.
                string retVal = null;

                //ERP Connection ODBC
                var querryHelpers = GenericMethods.GetQueryHelpers();
                // This failure returns an empty string, not null, which differs from the other
                // string lookup in this class.
                if (querryHelpers == null)
                    return string.Empty;

                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {

                    //BC WebService
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        VAT
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    // The body carries only the VAT value, as {"VAT": "..."}. It is sent under the
                    // operation name IsOwnerVATExist_ByOwnerCode.
                    var task = Task.Run(() => ProcessData.CallBusinessCentralWS(
                        clientConfig,
                        myContent,
                        clientConfig.WSAgentPortal,
                        "IsOwnerVATExist_ByOwnerCode"));
                    // Unlike the other service calls in this class, this reply is returned as it
                    // stands. It is not Base64-decoded, parsed as XML or HTML-encoded.
                    retVal = task.Result;

                    // Any reply other than empty or ERROR, whatever its content, goes straight
                    // back to the caller.
                    if (string.IsNullOrEmpty(retVal) || retVal == "ERROR")
                        return string.Empty;
                }
                else
                {
                    //NAV Connection ODBC
                    var selectCommand = new StringBuilder();
                    // Searches the Contact table on [VAT Registration No_] and selects only the
                    // name.
                    selectCommand.Append("select [Name] FROM [" + querryHelpers.Item2 + "$Contact" + querryHelpers.Item5 +
                                          "] where [VAT Registration No_] = @VAT");

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = selectCommand.ToString()
                    };
                    // The VAT value is upper-cased under the current culture before it is bound. A
                    // null VAT throws here, and the catch returns an empty string.
                    source.SelectParameters.Add(new Parameter("VAT", DbType.String, VAT.ToUpper()) { ConvertEmptyStringToNull = false });

                    // As in the other SQL branches, the default DataSet mode of the data source
                    // makes this cast to DataView valid.
                    var dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

                    // When several contacts have the same VAT number, the last row's name is the
                    // one returned.
                    foreach (DataRowView drv in dv)
                    {
                        retVal = drv["Name"].ToString();
                        // The name is HTML-encoded, so A&B becomes A&amp;B. The SaaS branch
                        // returns its reply without this step.
                        retVal = HttpUtility.HtmlEncode(retVal);
                    }
                }

                return retVal;
            }
            catch (Exception)
            {
                // Any exception, including a faulted service call, ends here with an empty string.
                return string.Empty;
            }
        }

        #endregion

        #region GetNewContract_ELES_ByRequestId

        /// <summary>
        /// Loads a request into a NewContractBean_ES. This covers fewer of the base fields than
        /// GetNewContract_EL_ByRequestId, and adds six output and price pairs, a person type and an
        /// ID document. Null marks a failure or, in the SaaS branch, a reply with no CPE. In the
        /// SQL branch, an unmatched request gives an empty bean.
        /// </summary>
        public static NewContractBean_ES GetNewContract_ELES_ByRequestId(string RequestId)
        {
            try
            {
                var retVal = new NewContractBean_ES();

                //ERP Connection ODBC
                var querryHelpers = GenericMethods.GetQueryHelpers();
                // As in the other loaders, a missing tuple returns null before the client type is
                // checked.
                if (querryHelpers == null)
                    return null;

                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {

                    //BC WebService
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        RequestId
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    // The same RequestId body is sent under the operation name
                    // GetNewContract_ELES_ByRequestId.
                    var task = Task.Run(() => ProcessData.CallBusinessCentralWS(
                        clientConfig,
                        myContent,
                        clientConfig.WSAgentPortal,
                        "GetNewContract_ELES_ByRequestId"));
                    var TheResult = task.Result;

                    // An empty reply or the text ERROR returns null, so it looks the same to
                    // callers as a missing contract.
                    if (string.IsNullOrEmpty(TheResult) || TheResult == "ERROR")
                        return null;

                    // The Base64 reply is decoded and parsed just as in the electricity loader
                    // above, and bad input ends in the catch.
                    var ms = new MemoryStream(Convert.FromBase64String(TheResult));

                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(ms);

                    var nlCPE = xmlDoc.GetElementsByTagName("CPE");
                    var nlClientID = xmlDoc.GetElementsByTagName("ClientID");
                    var nlHasVatEvidence = xmlDoc.GetElementsByTagName("HasVatEvidence");
                    var nlCAE = xmlDoc.GetElementsByTagName("CAE");
                    var nlHasAltAddress = xmlDoc.GetElementsByTagName("HasAltAddress");
                    var nlAltAddressCode = xmlDoc.GetElementsByTagName("AltAddressCode");
                    var nlHasElecInvoicing = xmlDoc.GetElementsByTagName("HasElecInvoicing");
                    var nlElectInvoicingEmail = xmlDoc.GetElementsByTagName("ElectInvoicingEmail");
                    var nlCycleType = xmlDoc.GetElementsByTagName("CycleType");
                    var nlTariffTypeCode = xmlDoc.GetElementsByTagName("TariffTypeCode");
                    var nlTariffCode = xmlDoc.GetElementsByTagName("TariffCode");
                    var nlTariffType = xmlDoc.GetElementsByTagName("TariffType");
                    var nlPaymentTermsCode = xmlDoc.GetElementsByTagName("PaymentTermsCode");
                    var nlPaymentMethodCode = xmlDoc.GetElementsByTagName("PaymentMethodCode");
                    var nlRequestOrderNo = xmlDoc.GetElementsByTagName("RequestOrderNo");
                    var nlSEPA = xmlDoc.GetElementsByTagName("SEPA");
                    var nlIsIBANEvidence = xmlDoc.GetElementsByTagName("IsIBANEvidence");
                    var nlBankAccountNo = xmlDoc.GetElementsByTagName("BankAccountNo");
                    var nlSigningDate = xmlDoc.GetElementsByTagName("SigningDate");
                    var nlSupplyStartDate = xmlDoc.GetElementsByTagName("SupplyStartDate");
                    var nlIsMarketUse = xmlDoc.GetElementsByTagName("IsMarketUse");
                    var nlIsCustomerChange = xmlDoc.GetElementsByTagName("IsCustomerChange");
                    var nlInstallationCAE = xmlDoc.GetElementsByTagName("InstallationCAE");

                    // Only CPE is checked. Every other tag read in the initializer below must be
                    // present, or Item(0) is null and the method returns null.
                    if (nlCPE.Count == 0)
                        return null;

                    // Built the same way as the electricity reply: the first element for each tag,
                    // strict bool.Parse for flags, dates kept as sent, and TariffCode
                    // HTML-encoded.
                    retVal = new NewContractBean_ES
                    {
                        CPE = nlCPE.Item(0).InnerText,
                        ClientID = nlClientID.Item(0).InnerText,
                        HasVatEvidence = bool.Parse(nlHasVatEvidence.Item(0).InnerText),
                        CAE = nlCAE.Item(0).InnerText,
                        HasAltAddress = bool.Parse(nlHasAltAddress.Item(0).InnerText),
                        AltAddressCode = nlAltAddressCode.Item(0).InnerText,
                        HasElecInvoicing = bool.Parse(nlHasElecInvoicing.Item(0).InnerText),
                        ElectInvoicingEmail = nlElectInvoicingEmail.Item(0).InnerText,
                        CycleType = nlCycleType.Item(0).InnerText,
                        TariffTypeCode = nlTariffTypeCode.Item(0).InnerText,
                        TariffCode = HttpUtility.HtmlEncode(nlTariffCode.Item(0).InnerText),
                        TariffType = nlTariffType.Item(0).InnerText,
                        PaymentTermsCode = nlPaymentTermsCode.Item(0).InnerText,
                        PaymentMethodCode = nlPaymentMethodCode.Item(0).InnerText,
                        RequestOrderNo = nlRequestOrderNo.Item(0).InnerText,
                        SEPA = nlSEPA.Item(0).InnerText,
                        IsIBANEvidence = bool.Parse(nlIsIBANEvidence.Item(0).InnerText),
                        BankAccountNo = nlBankAccountNo.Item(0).InnerText,
                        SigningDate = nlSigningDate.Item(0).InnerText,
                        SupplyStartDate = nlSupplyStartDate.Item(0).InnerText,
                        IsMarketUse = bool.Parse(nlIsMarketUse.Item(0).InnerText),
                        IsCustomerChange = bool.Parse(nlIsCustomerChange.Item(0).InnerText),
                        InstallationCAE = nlInstallationCAE.Item(0).InnerText
                    };

                    // The output, person and document tags are optional only as a group. Only
                    // OutputVoltage_1 is tested; when it is present, all fourteen others must be
                    // present too, or the first missing one throws and the whole result is null.
                    // When it is absent, those properties are left unset here.
                    if (xmlDoc.GetElementsByTagName("OutputVoltage_1").Count > 0)
                    {
                        retVal.OutputVoltage_1 = xmlDoc.GetElementsByTagName("OutputVoltage_1").Item(0).InnerText;
                        retVal.OutputVoltage_2 = xmlDoc.GetElementsByTagName("OutputVoltage_2").Item(0).InnerText;
                        retVal.OutputVoltage_3 = xmlDoc.GetElementsByTagName("OutputVoltage_3").Item(0).InnerText;
                        retVal.OutputVoltage_4 = xmlDoc.GetElementsByTagName("OutputVoltage_4").Item(0).InnerText;
                        retVal.OutputVoltage_5 = xmlDoc.GetElementsByTagName("OutputVoltage_5").Item(0).InnerText;
                        retVal.OutputVoltage_6 = xmlDoc.GetElementsByTagName("OutputVoltage_6").Item(0).InnerText;
                        retVal.OutputPrice_1 = xmlDoc.GetElementsByTagName("OutputPrice_1").Item(0).InnerText;
                        retVal.OutputPrice_2 = xmlDoc.GetElementsByTagName("OutputPrice_2").Item(0).InnerText;
                        retVal.OutputPrice_3 = xmlDoc.GetElementsByTagName("OutputPrice_3").Item(0).InnerText;
                        retVal.OutputPrice_4 = xmlDoc.GetElementsByTagName("OutputPrice_4").Item(0).InnerText;
                        retVal.OutputPrice_5 = xmlDoc.GetElementsByTagName("OutputPrice_5").Item(0).InnerText;
                        retVal.OutputPrice_6 = xmlDoc.GetElementsByTagName("OutputPrice_6").Item(0).InnerText;
                        // PersonType maps code 1 to F and every other value, including an empty
                        // one, to J. The SQL branch applies the same rule to Customer Type ES.
                        retVal.PersonType = xmlDoc.GetElementsByTagName("PersonType").Item(0).InnerText == "1" ? "F" : "J";
                        retVal.DocType = xmlDoc.GetElementsByTagName("DocType").Item(0).InnerText;
                        retVal.DocNumber = xmlDoc.GetElementsByTagName("DocNumber").Item(0).InnerText;
                    }
                }
                else
                {
                    //NAV Connection ODBC
                    var selectCommand = new StringBuilder();
                    // Queries the same request table as the electricity loader, named from Item2,
                    // the UtilitiesAdhesions lookup and Item4.
                    selectCommand.Append("select * FROM [" + querryHelpers.Item2 + "$" +
                                          GenericMethods.RenameSqlObject(querryHelpers.Item3.GetString("UtilitiesAdhesions")) + querryHelpers.Item4 +
                                          "] where [Request No_]= @RequestId");

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = selectCommand.ToString()
                    };
                    // RequestId is bound as an empty string rather than NULL when blank, so the
                    // comparison can still match.
                    source.SelectParameters.Add(new Parameter("RequestId", DbType.String, RequestId) { ConvertEmptyStringToNull = false });

                    var dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

                    // This empty bean is returned when no row matches the request number.
                    retVal = new NewContractBean_ES();

                    // Each row replaces retVal, so only the last row in the view's order is kept.
                    foreach (DataRowView drv in dv)
                    {
                        // CycleType is read from Cycle Type Code ES here, not from Cycle Type.
                        // Each output and price value is cut to its first six characters, so the
                        // text 12.50000 becomes 12.500. A value shorter than six characters, or a
                        // NULL column that converts to empty text, makes Substring throw, and the
                        // method returns null.
                        retVal = new NewContractBean_ES
                        {
                            CPE = drv["Consumption Local No_"].ToString(),
                            ClientID = drv["Customer No_"].ToString(),
                            HasVatEvidence = drv["VAT Evidence"].ToString() == "1",
                            CAE = drv["Customer CAE"].ToString(),
                            HasAltAddress = drv["Has Alternative Address"].ToString() == "1",
                            AltAddressCode = drv["Alternative Address Code"].ToString(),
                            HasElecInvoicing = drv["Electronic Invoice"].ToString() == "1",
                            ElectInvoicingEmail = drv["Electronic Invoice E-mail"].ToString(),
                            CycleType = drv["Cycle Type Code ES"].ToString(),
                            TariffTypeCode = drv["Tariff Type Code"].ToString(),
                            TariffCode = HttpUtility.HtmlEncode(drv["Tariff Code"].ToString()),
                            TariffType = drv["Tariff Type"].ToString(),
                            PaymentTermsCode = drv["Payment Terms Code"].ToString(),
                            PaymentMethodCode = drv["Payment Method Code"].ToString(),
                            RequestOrderNo = drv["Request Order No_"].ToString(),
                            SEPA = drv["SEPA Local Instrument"].ToString(),
                            IsIBANEvidence = drv["IBAN Evidence"].ToString() == "1",
                            BankAccountNo = drv["Bank Account IBAN"].ToString(),
                            SigningDate = ((DateTime)drv["Signing Date"]).ToString("dd/MM/yyyy"),
                            SupplyStartDate = ((DateTime)drv["Supply Start Date"]).ToString("dd/MM/yyyy"),
                            IsMarketUse = drv["Marketing Data Use"].ToString() == "1",
                            IsCustomerChange = drv["With Customer Change"].ToString() == "1",
                            InstallationCAE = drv["Installation CAE"].ToString(),
                            OutputVoltage_1 = drv["Contracted Output 1 ES"].ToString().Substring(0, 6),
                            OutputVoltage_2 = drv["Contracted Output 2 ES"].ToString().Substring(0, 6),
                            OutputVoltage_3 = drv["Contracted Output 3 ES"].ToString().Substring(0, 6),
                            OutputVoltage_4 = drv["Contracted Output 4 ES"].ToString().Substring(0, 6),
                            OutputVoltage_5 = drv["Contracted Output 5 ES"].ToString().Substring(0, 6),
                            OutputVoltage_6 = drv["Contracted Output 6 ES"].ToString().Substring(0, 6),
                            OutputPrice_1 = drv["Contracted Output Price 1 ES"].ToString().Substring(0, 6),
                            OutputPrice_2 = drv["Contracted Output Price 2 ES"].ToString().Substring(0, 6),
                            OutputPrice_3 = drv["Contracted Output Price 3 ES"].ToString().Substring(0, 6),
                            OutputPrice_4 = drv["Contracted Output Price 4 ES"].ToString().Substring(0, 6),
                            OutputPrice_5 = drv["Contracted Output Price 5 ES"].ToString().Substring(0, 6),
                            OutputPrice_6 = drv["Contracted Output Price 6 ES"].ToString().Substring(0, 6),
                            PersonType = drv["Customer Type ES"].ToString() == "1" ? "F" : "J",
                            DocType = drv["ID Doc_ Type Code ES"].ToString(),
                            DocNumber = drv["ID Doc_ No_ ES"].ToString()
                        };
                    }
                }

                // Reached with a filled bean, or with the empty bean when the SQL query found no
                // row.
                return retVal;
            }
            catch (Exception)
            {
                // Any exception, whether from parsing, a cast, or Substring, gives null.
                return null;
            }
        }

        #endregion
        #endregion

        #region Gas Natural (GN)

        #region GetNewContract_GN_ByRequestId

        /// <summary>
        /// Fills the same NewContractBean_EL type, adding the pressure, use type, matricial and
        /// fraction fields. Unlike the other contract loaders, it never returns null. Missing
        /// helpers, an empty or ERROR reply and any exception all return a fresh empty bean, so
        /// callers can spot a failure only by looking at its fields.
        /// </summary>
        public static NewContractBean_EL GetNewContract_GN_ByRequestId(string RequestId)
        {
            try
            {
                var retVal = new NewContractBean_EL();

                //ERP Connection ODBC
                var querryHelpers = GenericMethods.GetQueryHelpers();
                // Returns an empty bean where the other loaders return null.
                if (querryHelpers == null)
                    return new NewContractBean_EL();

                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {

                    //BC WebService
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        RequestId
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    // The RequestId body is sent under the operation name
                    // GetNewContract_GN_ByRequestId.
                    var task = Task.Run(() => ProcessData.CallBusinessCentralWS(
                        clientConfig,
                        myContent,
                        clientConfig.WSAgentPortal,
                        "GetNewContract_GN_ByRequestId"));
                    var TheResult = task.Result;

                    // An empty reply or the text ERROR also gives the empty bean.
                    if (string.IsNullOrEmpty(TheResult) || TheResult == "ERROR")
                        return new NewContractBean_EL();

                    var ms = new MemoryStream(Convert.FromBase64String(TheResult));

                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(ms);

                    // No tag is checked before use. A reply missing any of these tags, CPE
                    // included, throws on Item(0) and ends in the empty bean from the catch.
                    var nlCPE = xmlDoc.GetElementsByTagName("CPE");
                    var nlOwnerCode = xmlDoc.GetElementsByTagName("OwnerCode");
                    var nlClientID = xmlDoc.GetElementsByTagName("ClientID");
                    var nlHasVatEvidence = xmlDoc.GetElementsByTagName("HasVatEvidence");
                    var nlCustConditionCode = xmlDoc.GetElementsByTagName("CustConditionCode");
                    var nlCustPriorityCode = xmlDoc.GetElementsByTagName("CustPriorityCode");
                    var nlCustSpecialNeedCode = xmlDoc.GetElementsByTagName("CustSpecialNeedCode");
                    var nlCAE = xmlDoc.GetElementsByTagName("CAE");
                    var nlHasAltAddress = xmlDoc.GetElementsByTagName("HasAltAddress");
                    var nlAltAddressCode = xmlDoc.GetElementsByTagName("AltAddressCode");
                    var nlHasElecInvoicing = xmlDoc.GetElementsByTagName("HasElecInvoicing");
                    var nlElectInvoicingEmail = xmlDoc.GetElementsByTagName("ElectInvoicingEmail");
                    var nlDGGE = xmlDoc.GetElementsByTagName("DGGE");
                    var nlConsumptionType = xmlDoc.GetElementsByTagName("ConsumptionType");
                    var nlCycleType = xmlDoc.GetElementsByTagName("CycleType");
                    var nlTariffTypeCode = xmlDoc.GetElementsByTagName("TariffTypeCode");
                    var nlTariffCode = xmlDoc.GetElementsByTagName("TariffCode");
                    var nlTariffType = xmlDoc.GetElementsByTagName("TariffType");
                    var nlUsePressureCode = xmlDoc.GetElementsByTagName("UsePressureCode");
                    var nlVoltageCode_Contract = xmlDoc.GetElementsByTagName("VoltageCode_Contract");
                    var nlContractedOutput = xmlDoc.GetElementsByTagName("ContractedOutput");
                    var nlPaymentTermsCode = xmlDoc.GetElementsByTagName("PaymentTermsCode");
                    var nlPaymentMethodCode = xmlDoc.GetElementsByTagName("PaymentMethodCode");
                    var nlRequestOrderNo = xmlDoc.GetElementsByTagName("RequestOrderNo");
                    var nlSEPA = xmlDoc.GetElementsByTagName("SEPA");
                    var nlIsIBANEvidence = xmlDoc.GetElementsByTagName("IsIBANEvidence");
                    var nlBankAccountNo = xmlDoc.GetElementsByTagName("BankAccountNo");
                    var nlSigningDate = xmlDoc.GetElementsByTagName("SigningDate");
                    var nlSupplyStartDate = xmlDoc.GetElementsByTagName("SupplyStartDate");
                    var nlIsMarketUse = xmlDoc.GetElementsByTagName("IsMarketUse");
                    var nlIsCustomerChange = xmlDoc.GetElementsByTagName("IsCustomerChange");
                    var nlInstallationCAE = xmlDoc.GetElementsByTagName("InstallationCAE");
                    var nlUseType = xmlDoc.GetElementsByTagName("UseType");
                    var nlMatricialCode = xmlDoc.GetElementsByTagName("MatricialCode");
                    var nlFraction = xmlDoc.GetElementsByTagName("Fraction");
                    var nlMatricialDate = xmlDoc.GetElementsByTagName("MatricialDate");

                    // Flags are read with strict bool.Parse and dates are kept as sent, as in the
                    // electricity reply. Unlike the electricity loader, Phases_Contract is not
                    // assigned here.
                    retVal = new NewContractBean_EL
                    {
                        CPE = nlCPE.Item(0).InnerText,
                        OwnerCode = nlOwnerCode.Item(0).InnerText,
                        ClientID = nlClientID.Item(0).InnerText,
                        HasVatEvidence = bool.Parse(nlHasVatEvidence.Item(0).InnerText),
                        CustConditionCode = nlCustConditionCode.Item(0).InnerText,
                        CustPriorityCode = nlCustPriorityCode.Item(0).InnerText,
                        CustSpecialNeedCode = nlCustSpecialNeedCode.Item(0).InnerText,
                        CAE = nlCAE.Item(0).InnerText,
                        HasAltAddress = bool.Parse(nlHasAltAddress.Item(0).InnerText),
                        AltAddressCode = nlAltAddressCode.Item(0).InnerText,
                        HasElecInvoicing = bool.Parse(nlHasElecInvoicing.Item(0).InnerText),
                        ElectInvoicingEmail = nlElectInvoicingEmail.Item(0).InnerText,
                        DGGE = nlDGGE.Item(0).InnerText,
                        ConsumptionType = nlConsumptionType.Item(0).InnerText,
                        CycleType = nlCycleType.Item(0).InnerText,
                        TariffTypeCode = nlTariffTypeCode.Item(0).InnerText,
                        TariffCode = HttpUtility.HtmlEncode(nlTariffCode.Item(0).InnerText),
                        TariffType = nlTariffType.Item(0).InnerText,
                        UsePressureCode = nlUsePressureCode.Item(0).InnerText,//SAAS_GAS
                        VoltageCode_Contract = nlVoltageCode_Contract.Item(0).InnerText,
                        ContractedOutput = nlContractedOutput.Item(0).InnerText,
                        PaymentTermsCode = nlPaymentTermsCode.Item(0).InnerText,
                        PaymentMethodCode = nlPaymentMethodCode.Item(0).InnerText,
                        RequestOrderNo = nlRequestOrderNo.Item(0).InnerText,
                        SEPA = nlSEPA.Item(0).InnerText,
                        IsIBANEvidence = bool.Parse(nlIsIBANEvidence.Item(0).InnerText),
                        BankAccountNo = nlBankAccountNo.Item(0).InnerText,
                        SigningDate = nlSigningDate.Item(0).InnerText,
                        SupplyStartDate = nlSupplyStartDate.Item(0).InnerText,
                        IsMarketUse = bool.Parse(nlIsMarketUse.Item(0).InnerText),
                        IsCustomerChange = bool.Parse(nlIsCustomerChange.Item(0).InnerText),
                        InstallationCAE = nlInstallationCAE.Item(0).InnerText,
                        UseType = nlUseType.Item(0).InnerText,//SAAS_GAS
                        MatricialCode = nlMatricialCode.Item(0).InnerText,//SAAS_GAS
                        Fraction = nlFraction.Item(0).InnerText,//SAAS_GAS
                        MatricialDate = nlMatricialDate.Item(0).InnerText//SAAS_GAS
                    };
                }
                else
                {
                    //NAV Connection ODBC
                    var selectCommand = new StringBuilder();
                    // Reads the same request table as the other loaders, with the request number
                    // bound as @RequestId.
                    selectCommand.Append("select * FROM [" + querryHelpers.Item2 + "$" +
                                          GenericMethods.RenameSqlObject(querryHelpers.Item3.GetString("UtilitiesAdhesions")) + querryHelpers.Item4 +
                                          "] where [Request No_]= @RequestId");

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = selectCommand.ToString()
                    };
                    source.SelectParameters.Add(new Parameter("RequestId", DbType.String, RequestId) { ConvertEmptyStringToNull = false });

                    var dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

                    // Returned as is when no row matches, so it is an empty bean like the one used
                    // for failures.
                    retVal = new NewContractBean_EL();
                    // Each row replaces retVal, so the last matching row wins.
                    foreach (DataRowView drv in dv)//SAAS_GAS
                    {
                        // MatricialDate is cast to DateTime like the signing and supply dates. A
                        // request whose matricial declaration date is NULL therefore fails the
                        // cast and gives the empty bean rather than a partial record. Flags count
                        // as true only for the text 1.
                        retVal = new NewContractBean_EL
                        {
                            CPE = drv["Consumption Local No_"].ToString(),
                            OwnerCode = drv["Owner Code"].ToString(),
                            ClientID = drv["Customer No_"].ToString(),
                            HasVatEvidence = drv["VAT Evidence"].ToString() == "1",
                            CustConditionCode = drv["Customer Condition Code"].ToString(),
                            CustPriorityCode = drv["Prioritary Customer Code"].ToString(),
                            CustSpecialNeedCode = drv["Customer Special Need Code"].ToString(),
                            CAE = drv["Customer CAE"].ToString(),
                            HasAltAddress = drv["Has Alternative Address"].ToString() == "1",
                            AltAddressCode = drv["Alternative Address Code"].ToString(),
                            HasElecInvoicing = drv["Electronic Invoice"].ToString() == "1",
                            ElectInvoicingEmail = drv["Electronic Invoice E-mail"].ToString(),
                            DGGE = drv["DGGE Consumer Type Code"].ToString(),
                            ConsumptionType = drv["Consumption Type"].ToString(),
                            CycleType = drv["Cycle Type"].ToString(),
                            TariffTypeCode = drv["Tariff Type Code"].ToString(),
                            TariffCode = HttpUtility.HtmlEncode(drv["Tariff Code"].ToString()),
                            TariffType = drv["Tariff Type"].ToString(),
                            UsePressureCode = drv["Use Pressure Code"].ToString(),//SAAS_GAS
                            VoltageCode_Contract = drv["Voltage Code"].ToString(),
                            ContractedOutput = drv["Contracted Output"].ToString(),
                            PaymentTermsCode = drv["Payment Terms Code"].ToString(),
                            PaymentMethodCode = drv["Payment Method Code"].ToString(),
                            RequestOrderNo = drv["Request Order No_"].ToString(),
                            SEPA = drv["SEPA Local Instrument"].ToString(),
                            IsIBANEvidence = drv["IBAN Evidence"].ToString() == "1",
                            BankAccountNo = drv["Bank Account IBAN"].ToString(),
                            SigningDate = ((DateTime)drv["Signing Date"]).ToString("dd/MM/yyyy"),
                            SupplyStartDate = ((DateTime)drv["Supply Start Date"]).ToString("dd/MM/yyyy"),
                            IsMarketUse = drv["Marketing Data Use"].ToString() == "1",
                            IsCustomerChange = drv["With Customer Change"].ToString() == "1",
                            InstallationCAE = drv["Installation CAE"].ToString(),
                            UseType = drv["Use Type"].ToString(),//SAAS_GAS
                            MatricialCode = drv["Matricial Declaration Code"].ToString(),//SAAS_GAS
                            Fraction = drv["Consumption Local Fraction"].ToString(),//SAAS_GAS
                            MatricialDate = ((DateTime)drv["Matricial Declaration Date"]).ToString("dd/MM/yyyy")//SAAS_GAS
                        };
                    }
                }

                // Reached with a filled bean or with the empty bean. Neither case is null.
                return retVal;
            }
            catch (Exception)
            {
                // Every exception is mapped to a fresh empty bean, which matches the other failure
                // paths of this method.
                return new NewContractBean_EL();
            }
        }

        #endregion

        #endregion

        #region Sub-Functions

        #region IsLoggedinAgentIsCreatorForRequest

        /// <summary>
        /// Tells whether the given agent is the one recorded on the request. Missing helpers, an
        /// empty or ERROR reply, unparsable text and any exception all give false, the same answer
        /// as a genuine mismatch.
        /// </summary>
        public static bool IsLoggedinAgentIsCreatorForRequest(string RequestId, string LoggedinAgent)
        {
            try
            {
                //ERP Connection ODBC
                var querryHelpers = GenericMethods.GetQueryHelpers();
                // Without the tuple the check cannot run, and the answer is false.
                if (querryHelpers == null)
                    return false;

                var clientConfig = GetDataAux.GetClientConfig();
                if (clientConfig.IsSaaS)
                {

                    //BC WebService
                    var myContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        RequestId,
                        LoggedinAgent
                    }, Formatting.Indented), Encoding.UTF8, "application/json");

                    // Both values go in the body, as in {"RequestId": "R-1", "LoggedinAgent":
                    // "A1"}. In this branch the service itself makes the comparison.
                    var task = Task.Run(() => ProcessData.CallBusinessCentralWS(
                        clientConfig,
                        myContent,
                        clientConfig.WSAgentPortal,
                        "IsLoggedinAgentIsCreatorForRequest"));
                    var retVal = task.Result;

                    // An empty reply or the text ERROR counts as not the creator.
                    if (string.IsNullOrEmpty(retVal) || retVal == "ERROR")
                        return false;

                    // The reply must read true or false in any letter case. Other text throws a
                    // FormatException, and the catch returns false.
                    return bool.Parse(retVal);
                }
                else
                {
                    //NAV Connection ODBC
                    var selectCommand = new StringBuilder();
                    // Only the Agent No column of the request table is read.
                    selectCommand.Append("select [Agent No] FROM [" + querryHelpers.Item2 + "$" +
                                            GenericMethods.RenameSqlObject(querryHelpers.Item3.GetString("UtilitiesAdhesions")) + querryHelpers.Item4 +
                                            "] where [Request No_] = @RequestId");

                    var source = new SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = selectCommand.ToString()
                    };
                    source.SelectParameters.Add(new Parameter("RequestId", DbType.String, RequestId) { ConvertEmptyStringToNull = false });

                    var dv = (DataView)source.Select(DataSourceSelectArguments.Empty);

                    // Stays empty when no row matches the request number.
                    var AgentNo = string.Empty;
                    // If several rows match, the agent on the last row is the one compared.
                    foreach (DataRowView drv in dv)
                    {
                        AgentNo = drv["Agent No"].ToString();
                    }

                    // The comparison ignores surrounding spaces and letter case, so " a01 "
                    // matches A01. With no matching row AgentNo is empty, so a blank or
                    // whitespace-only LoggedinAgent also compares equal and yields true. A null
                    // LoggedinAgent throws and yields false.
                    if (AgentNo.Trim().ToUpper() == LoggedinAgent.Trim().ToUpper())
                        return true;

                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a faulted query or a null agent, means the agent is not
                // treated as the creator.
                return false;
            }
        }

        #endregion

        #endregion
    }
}
