/*
 * Loads meter readings, communicated readings, the last invoiced reading, chart colours and a
 * recommended reading-communication window for the customer portal. Most public methods first read
 * the client configuration. When IsSaaS is set, they post a JSON body to a named operation through
 * ProcessData.CallBusinessCentralWS: list results come back as Base64-encoded XML, and scalar
 * results come back as plain strings. Otherwise they build T-SQL whose table names come from the
 * GenericMethods.GetQueryHelpers tuple and run it through a SqlDataSource.
 * GetReadingsByContractIDData builds the SQL for both readings methods, and every public method
 * turns any exception into a fixed fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Xml;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace CalreRio.Portals.Data.GetData
{
    /// <summary>
    /// Classe utilizada para devolver informação relativa a leituras
    /// </summary>
    public class GetReadingsInfo
    {
        /// <summary>
        /// Método utilizado para obter leituras
        /// </summary>
        /// <param name="ContractID">ID do contrato</param>
        /// <returns>Lista com as leituras</returns>
        public static List<ReadingsBean> GetReadingsByContractID(string ContractID)
        {
            // Any exception (network, Base64, XML, parsing or a cast on a database value) ends in
            // the catch below, so callers get an empty list on failure as well as when there are
            // no readings.
            try
            {
                var lst = new List<ReadingsBean>();
                // The IsSaaS flag on this configuration picks the branch: the remote web service
                // or direct SQL against the configured connection string.
                var cc = GetDataAux.GetClientConfig();

                if (cc.IsSaaS)
                {
                    // The request body is a JSON object with a single ContractID property,
                    // serialized with indentation and sent as UTF-8 application/json.
                    var httpContent = new StringContent(JsonConvert.SerializeObject(new { ContractID = ContractID }, Formatting.Indented), Encoding.UTF8, "application/json");
                    // Task.Run(...).Result blocks the calling thread until the service replies,
                    // and a failure surfaces as an AggregateException that the outer catch
                    // absorbs.
                    var res = Task.Run(() => ProcessData.CallBusinessCentralWS(cc, httpContent, cc.WSCustomerPortal, "GetReadingsByContractID")).Result;
                    // An empty reply or the literal text "ERROR" both count as "no data" and
                    // return the still-empty list.
                    if (string.IsNullOrEmpty(res) || res == "ERROR")
                        return lst;
                    var xmlResult = new XmlDocument();
                    // The reply must be Base64 text of an XML document; invalid Base64 or
                    // malformed XML throws, which yields an empty list through the catch.
                    xmlResult.Load(new System.IO.MemoryStream(Convert.FromBase64String(res)));
                    // Each tag gets its own document-wide node list, and record k is rebuilt from
                    // the k-th node of every list. Every record in the reply must therefore carry
                    // every tag, or later records pick up values from their neighbours, and a
                    // shorter list makes Item(k) return null and the whole call fall back to an
                    // empty list.
                    var InitialDate = xmlResult.GetElementsByTagName("InitialDate");
                    var FinalDate = xmlResult.GetElementsByTagName("FinalDate");
                    var ReadingDate = xmlResult.GetElementsByTagName("ReadingDate");
                    var CodigoEnergia = xmlResult.GetElementsByTagName("CodigoEnergia");
                    var Descricao = xmlResult.GetElementsByTagName("Descricao");
                    var Days = xmlResult.GetElementsByTagName("Days");
                    var LastRealRead = xmlResult.GetElementsByTagName("LastRealRead");
                    var ConsumoRealM3 = xmlResult.GetElementsByTagName("ConsumoRealM3");
                    var ConsumoEstimadoM3 = xmlResult.GetElementsByTagName("ConsumoEstimadoM3");
                    var LastInvoicedRead = xmlResult.GetElementsByTagName("LastInvoicedRead");
                    var Read = xmlResult.GetElementsByTagName("Read");
                    var RealConsumption = xmlResult.GetElementsByTagName("RealConsumption");
                    var ReadComunicated = xmlResult.GetElementsByTagName("ReadComunicated");
                    var EstimatedRead = xmlResult.GetElementsByTagName("EstimatedRead");
                    var EstimatedConsumption = xmlResult.GetElementsByTagName("EstimatedConsumption");
                    var Source = xmlResult.GetElementsByTagName("Source");
                    var MeterSerialNumber = xmlResult.GetElementsByTagName("MeterSerialNumber");

                    // The number of MeterSerialNumber elements sets how many records are built.
                    for (int k = 0; k < MeterSerialNumber.Count; k++)
                    {
                        // Empty text becomes a null date or a zero. Dates are parsed with the
                        // pt-PT culture, so "05/03" reads as day 5 of month 3. Numbers are parsed
                        // with the invariant culture, so "123.6" gives 123.6 and is then rounded
                        // half to even: 123.6 gives 124 and 12.5 gives 12. Period joins the raw
                        // date texts with " a ".
                        lst.Add(new ReadingsBean
                        {
                            MeterSerialNumber = MeterSerialNumber.Item(k).InnerText,
                            Description = Descricao.Item(k).InnerText,
                            InitialDate = InitialDate.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(InitialDate.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            FinalDate = FinalDate.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(FinalDate.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            ReadingDate = ReadingDate.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(ReadingDate.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            Days = Days.Item(k).InnerText == "" ? 0 : int.Parse(Days.Item(k).InnerText),
                            LastRealRead = LastRealRead.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(LastRealRead.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            LastInvoicedRead = LastInvoicedRead.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(LastInvoicedRead.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            Read = Read.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(Read.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            ReadComunicated = ReadComunicated.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(ReadComunicated.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            RealConsumption = RealConsumption.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(RealConsumption.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            EstimatedRead = EstimatedRead.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(EstimatedRead.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            EstimatedConsumption = EstimatedConsumption.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(EstimatedConsumption.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            Source = Source.Item(k).InnerText,
                            Period = InitialDate.Item(k).InnerText + " a " + FinalDate.Item(k).InnerText
                        });
                    }
                }
                else
                {
                    // The returned SQL is null when no query helpers are available.
                    var strSql = GetReadingsByContractIDData(ContractID);

                    // SqlDataSource runs in its default DataSet mode, which is why the Select
                    // result below can be cast to a DataView.
                    var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = strSql
                    };
                    // DataSourceSelectArguments.Empty asks for every row, with no paging or
                    // sorting.
                    var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                    foreach (DataRowView row in results)
                    {
                        // The direct casts need non-null database values: a NULL in any date, day
                        // count or reading column fails the unboxing, and the whole call returns
                        // an empty list. In Period, the '/' in the format string is replaced by
                        // the current culture's date separator.
                        lst.Add(new ReadingsBean
                        {
                            MeterSerialNumber = row["Nº Série Contador"].ToString(),
                            Description = row["Descricao"].ToString(),
                            InitialDate = (DateTime?)row["Data Inicial"],
                            FinalDate = (DateTime?)row["Data Final"],
                            ReadingDate = (DateTime?)row["Data Leitura"],
                            Days = (int?)row["Dias"],
                            LastRealRead = decimal.Round((decimal)row["Ultima Leitura Real"], 0),
                            LastInvoicedRead = decimal.Round((decimal)row["Ultima Leitura Facturada"], 0),
                            Read = decimal.Round((decimal)row["Leitura"], 0),
                            ReadComunicated = decimal.Round((decimal)row["Leitura Comunicada"], 0),
                            RealConsumption = decimal.Round((decimal)row["Consumo Ultima Leitura Real"], 0),
                            EstimatedRead = decimal.Round((decimal)row["Leitura Estimada"], 0),
                            EstimatedConsumption = decimal.Round((decimal)row["Consumo Estimado"], 0),
                            Source = row["Origem"].ToString(),
                            Period = ((DateTime)row["Data Inicial"]).ToString("dd/MM/yyyy") + " a " + ((DateTime)row["Data Final"]).ToString("dd/MM/yyyy"),
                        });
                    }
                }

                // The rows keep the order of the source: the service reply order, or, for SQL,
                // newest communication date first.
                return lst;
            }
            catch (Exception)
            {
                // A fresh empty list is returned, so no partially filled list ever reaches the
                // caller.
                return new List<ReadingsBean>();
            }
        }

        /// <summary>
        /// Método utilizado para obter leituras válidas (sem leituras a 0)
        /// </summary>
        /// <param name="ContractID">ID do contrato</param>
        /// <returns>Lista com as leituras</returns>
        public static List<ReadingsBean> GetReadingsWithoutBlankByContractID(string ContractID)
        {
            // Works like GetReadingsByContractID but drops readings with no value or a zero value,
            // and leaves Period unset. As there, any exception gives an empty list.
            try
            {
                var lst = new List<ReadingsBean>();
                var cc = GetDataAux.GetClientConfig();

                if (cc.IsSaaS)
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(new { ContractID = ContractID }, Formatting.Indented), Encoding.UTF8, "application/json");
                    // The same remote operation as the unfiltered method is called, and the zero
                    // filtering happens locally in the loop below.
                    var res = Task.Run(() => ProcessData.CallBusinessCentralWS(cc, httpContent, cc.WSCustomerPortal, "GetReadingsByContractID")).Result;
                    if (string.IsNullOrEmpty(res) || res == "ERROR")
                        return lst;
                    var xmlResult = new XmlDocument();
                    xmlResult.Load(new System.IO.MemoryStream(Convert.FromBase64String(res)));
                    var InitialDate = xmlResult.GetElementsByTagName("InitialDate");
                    var FinalDate = xmlResult.GetElementsByTagName("FinalDate");
                    var ReadingDate = xmlResult.GetElementsByTagName("ReadingDate");
                    var CodigoEnergia = xmlResult.GetElementsByTagName("CodigoEnergia");
                    var Descricao = xmlResult.GetElementsByTagName("Descricao");
                    var Days = xmlResult.GetElementsByTagName("Days");
                    var LastRealRead = xmlResult.GetElementsByTagName("LastRealRead");
                    var ConsumoRealM3 = xmlResult.GetElementsByTagName("ConsumoRealM3");
                    var ConsumoEstimadoM3 = xmlResult.GetElementsByTagName("ConsumoEstimadoM3");
                    var LastInvoicedRead = xmlResult.GetElementsByTagName("LastInvoicedRead");
                    var Read = xmlResult.GetElementsByTagName("Read");
                    var RealConsumption = xmlResult.GetElementsByTagName("RealConsumption");
                    var ReadComunicated = xmlResult.GetElementsByTagName("ReadComunicated");
                    var EstimatedRead = xmlResult.GetElementsByTagName("EstimatedRead");
                    var EstimatedConsumption = xmlResult.GetElementsByTagName("EstimatedConsumption");
                    var Source = xmlResult.GetElementsByTagName("Source");
                    var MeterSerialNumber = xmlResult.GetElementsByTagName("MeterSerialNumber");

                    // Record k is again rebuilt from the k-th node of each tag list, so the tag
                    // lists must line up across records.
                    for (int k = 0; k < MeterSerialNumber.Count; k++)
                    {
                        //criar objeto "leituras" e preencher o campo verificando Null apenas nos campos que necessitam de formatação específica
                        if (Read.Item(k).InnerText != "" && Read.Item(k).InnerText != "0")
                        {
                            // The check above compares text, so "0.4" or "0.00" passes the check
                            // and is stored as a Read of 0 after rounding.
                            lst.Add(new ReadingsBean
                            {
                                MeterSerialNumber = MeterSerialNumber.Item(k).InnerText,
                                Description = Descricao.Item(k).InnerText,
                                InitialDate = InitialDate.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(InitialDate.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                                FinalDate = FinalDate.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(FinalDate.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                                ReadingDate = ReadingDate.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(ReadingDate.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                                Days = Days.Item(k).InnerText == "" ? 0 : int.Parse(Days.Item(k).InnerText),
                                LastRealRead = LastRealRead.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(LastRealRead.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                LastInvoicedRead = LastInvoicedRead.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(LastInvoicedRead.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                Read = Read.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(Read.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                ReadComunicated = ReadComunicated.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(ReadComunicated.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                RealConsumption = RealConsumption.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(RealConsumption.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                EstimatedRead = EstimatedRead.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(EstimatedRead.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                EstimatedConsumption = EstimatedConsumption.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(EstimatedConsumption.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                                Source = Source.Item(k).InnerText
                            });
                        }
                    }
                }
                else
                {
                    // The same query as the unfiltered method; only the loop below differs.
                    var strSql = GetReadingsByContractIDData(ContractID);

                    var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = strSql
                    };
                    var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                    foreach (DataRowView row in results)
                    {
                        // The SQL path filters on the rounded value, so a reading of 0.4 rounds to
                        // 0 and is dropped, while 0.6 rounds to 1 and is kept.
                        if (decimal.Round((decimal)row["Leitura"], 0) != 0)
                        {
                            // The same field mapping and non-null cast requirements as the
                            // unfiltered SQL loop, without Period.
                            lst.Add(new ReadingsBean
                            {
                                MeterSerialNumber = row["Nº Série Contador"].ToString(),
                                Description = row["Descricao"].ToString(),
                                InitialDate = (DateTime?)row["Data Inicial"],
                                FinalDate = (DateTime?)row["Data Final"],
                                ReadingDate = (DateTime?)row["Data Leitura"],
                                Days = (int?)row["Dias"],
                                LastRealRead = decimal.Round((decimal)row["Ultima Leitura Real"], 0),
                                LastInvoicedRead = decimal.Round((decimal)row["Ultima Leitura Facturada"], 0),
                                Read = decimal.Round((decimal)row["Leitura"], 0),
                                ReadComunicated = decimal.Round((decimal)row["Leitura Comunicada"], 0),
                                RealConsumption = decimal.Round((decimal)row["Consumo Ultima Leitura Real"], 0),
                                EstimatedRead = decimal.Round((decimal)row["Leitura Estimada"], 0),
                                EstimatedConsumption = decimal.Round((decimal)row["Consumo Estimado"], 0),
                                Source = row["Origem"].ToString()
                            });
                        }
                    }
                }

                // Only readings that passed the zero filter are in the list.
                return lst;
            }
            catch (Exception)
            {
                // Failures look the same as a contract with no non-zero readings.
                return new List<ReadingsBean>();
            }
        }

        /// <summary>
        /// Método auxiliar para Método GetReadingsByContractID
        /// </summary>
        /// <param name="ContractID">ID do contrato</param>
        /// <returns>Texto SQL</returns>
        protected static string GetReadingsByContractIDData(string ContractID)
        {
            // Without query helpers no table names can be built, so null is returned and no SQL is
            // produced.
            var queryHelpers = GenericMethods.GetQueryHelpers();
            if (queryHelpers == null)
                return null;

            // Each single quote is doubled so the value stays inside the quoted literal of the
            // WHERE clause: O'X becomes O''X. A null ID becomes an empty string and matches
            // contracts whose number is empty.
            var safeContractID = (ContractID ?? string.Empty).Replace("'", "''");

            var strSql = new StringBuilder();
            // Selects the invoiced, non-deactivated reading lines of the contract. The inner joins
            // drop lines without a matching meter or energy type. Data Final comes from a
            // correlated subquery on the reading table keyed by the line's reading number.
            // ConsumoEstimadoM3 subtracts from Reading, or from Last Reading when Reading is 0:
            // estimated 150 with reading 0 and last reading 120 gives 30, and with reading 140
            // gives 10. Origem maps type codes 0 to 6 to labels; any other code is NULL and turns
            // into an empty string through ToString. Rows are ordered by communication date
            // descending, then ID ascending.
            strSql.Append(@"SELECT 
                                [Starting Date] AS [Data Inicial], 
                                (SELECT Date FROM [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Reading")) + queryHelpers.Item4 + @"] WHERE (No_ = rl.[Reading No_])) AS [Data Final], 
                                [Reading Communication Date] AS [Data Leitura],  
                                et.[Code] as CodigoEnergia,
                                et.[Description] As Descricao,
                                rl.Days AS Dias, 
                                rl.[Last Real Reading] [Ultima Leitura Real], 
                                CASE [Reading] WHEN 0 THEN '0' ELSE Reading - [Last Real Reading] END AS ConsumoRealM3, 
                                CASE [Estimated Reading] WHEN 0 THEN '0' ELSE CASE Reading WHEN 0 THEN [Estimated Reading] - [Last Reading] ELSE [Estimated Reading] - [Reading] END END AS ConsumoEstimadoM3, 
                                rl.[Last Reading] AS [Ultima Leitura Facturada], 
                                rl.Reading AS Leitura, 
                                rl.[Consumption Last Real Read] AS [Consumo Ultima Leitura Real], 
                                rl.[Communicated Reading] AS [Leitura Comunicada], 
                                rl.[Estimated Reading] [Leitura Estimada], 
                                rl.[Estimated Consumption] [Consumo Estimado], 
                                CASE rl.[Communicated Reading Type] 
                                    WHEN 0 THEN 'Leitor' 
                                    WHEN 1 THEN 'Cliente' 
                                    WHEN 2 THEN 'Estimativa' 
                                    WHEN 3 THEN 'Ordem Serviço' 
                                    WHEN 4 THEN 'Sem Leitura' 
                                    WHEN 5 THEN 'Teleleitura' 
                                    WHEN 6 THEN 'ORD' 
                                END AS Origem,
                                m.[Meter Serial No_] as [Nº Série Contador] 
                            FROM 
                                [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("ReadingLine")) + queryHelpers.Item4 + @"] rl
                                INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("Meter")) + queryHelpers.Item4 + @"] m ON rl.[Meter No_] = m.Code 
                                INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("EnergyType")) + queryHelpers.Item4 + @"] et  ON rl.[Energy Type] = et.[Code]
                            WHERE  
                                (rl.Deactivated = 0) 
                                AND (rl.Invoiced = 1) 
                                AND (rl.[Contract No_] = '" + safeContractID + @"')
                            ORDER BY 
                                rl.[Reading Communication Date] DESC, 
                                rl.[ID] ASC");
            // The builder holds a single Append, so this is the query text exactly as composed
            // above.
            return strSql.ToString();
        }

        /// <summary>
        /// Método utilizado para obter comunicações de leituras
        /// </summary>
        /// <param name="ContractID">ID do contrato</param>
        /// <returns>Lista com comunicações de leitura</returns>
        public static List<ComReadingBean> GetComunReadingsByContractID(string ContractID)
        {
            // Any exception from the service call, the XML parsing or the database casts gives an
            // empty list.
            try
            {
                var lst = new List<ComReadingBean>();
                var cc = GetDataAux.GetClientConfig();

                if (cc.IsSaaS)
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(new { ContractID = ContractID }, Formatting.Indented), Encoding.UTF8, "application/json");
                    // This uses its own remote operation, with the same JSON body shape as the
                    // readings calls.
                    var res = Task.Run(() => ProcessData.CallBusinessCentralWS(cc, httpContent, cc.WSCustomerPortal, "GetComunReadingsByContractID")).Result;
                    if (string.IsNullOrEmpty(res) || res == "ERROR")
                        return lst;
                    var xmlResult = new XmlDocument();
                    xmlResult.Load(new System.IO.MemoryStream(Convert.FromBase64String(res)));
                    // These four tag lists must line up record by record, in the same way as the
                    // readings XML.
                    var Value = xmlResult.GetElementsByTagName("Value");
                    var Date = xmlResult.GetElementsByTagName("Date");
                    var Type = xmlResult.GetElementsByTagName("Type");
                    var Source = xmlResult.GetElementsByTagName("Source");

                    // The Value element count sets the number of records.
                    for (int k = 0; k < Value.Count; k++)
                    {
                        // The date is parsed with the pt-PT culture (day before month), and the
                        // value is parsed with the invariant culture and rounded half to even to a
                        // whole number; empty text gives null or 0.
                        lst.Add(new ComReadingBean
                        {
                            Type = Type.Item(k).InnerText,
                            ComunicateDate = Date.Item(k).InnerText == "" ? null : (DateTime?)DateTime.Parse(Date.Item(k).InnerText, CultureInfo.GetCultureInfo("pt-PT")),
                            Value = Value.Item(k).InnerText == "" ? 0 : decimal.Round(decimal.Parse(Value.Item(k).InnerText, CultureInfo.InvariantCulture), 0),
                            Source = Source.Item(k).InnerText,
                        });
                    }
                }
                else
                {
                    // Without query helpers an empty list is returned directly, without going
                    // through the catch.
                    var queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null)
                        return new List<ComReadingBean>();

                    var strSql = new StringBuilder();
                    // Selects the non-disabled communicated readings of the contract with their
                    // energy type description. Communication method codes 0 to 7 map to labels;
                    // other codes give NULL and become an empty string. In the ORDER BY, DESC
                    // applies only to cr.ID, so dates run oldest first and same-date rows run from
                    // the highest ID down.
                    strSql.Append(@"SELECT  
                                    cr.Reading as Leitura,
                                    cr.Date as Data,
                                    et.Description as TipoEnergia,
                                    CASE 
                                        WHEN cr.[Communication Method] = 0 THEN 'Email'
                                        WHEN cr.[Communication Method] = 1 THEN 'Telefone'
                                        WHEN cr.[Communication Method] = 2 THEN 'Presencial'
                                        WHEN cr.[Communication Method] = 3 THEN 'Internet'
                                        WHEN cr.[Communication Method] = 4 THEN 'Central Telefónica'
                                        WHEN cr.[Communication Method] = 5 THEN 'Portal Clientes'
                                        WHEN cr.[Communication Method] = 6 THEN 'Portal Agentes'
                                        WHEN cr.[Communication Method] = 7 THEN 'Distribuidor'
                                    END AS TipoComunicacao
                                FROM 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("CommunicatedReading")) + queryHelpers.Item4 + @"] cr
                                    JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("EnergyType")) + queryHelpers.Item4 + @"] et ON cr.[Energy Type Code] = et.[Code]
                                WHERE 
                                    cr.[Contract No_]= @ContractID
                                    AND cr.[Disabled] = 0
                                ORDER BY 
                                    cr.Date, cr.ID DESC");

                    var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                    {
                        ConnectionString = GenericMethods.GetConnectionString(),
                        SelectCommand = strSql.ToString()
                    };
                    // The contract ID is bound to @ContractID as a parameter instead of being
                    // spliced into the text.
                    sqlDs.SelectParameters.Add("ContractID", ContractID);
                    var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                    foreach (DataRowView row in results)
                    {
                        // Date and Reading must be non-null for these casts; a NULL in either
                        // aborts the whole list into the empty fallback.
                        lst.Add(new ComReadingBean
                        {
                            Type = row["TipoEnergia"].ToString(),
                            ComunicateDate = (DateTime?)row["Data"],
                            Value = decimal.Round((decimal)row["Leitura"], 0),
                            Source = row["TipoComunicacao"].ToString(),
                        });
                    }
                }

                return lst;
            }
            catch (Exception)
            {
                return new List<ComReadingBean>();
            }
        }

        /// <summary>
        /// Método que permite obter a última leitura de um determinado tipo
        /// </summary>
        /// <param name="ContractID">ID do contrato</param>
        /// <param name="Type">ID do tipo</param>
        /// <param name="MeterSerialNumber">ID do contador</param>
        /// <param name="CommercializationTypeCode">ID do tipo de mercado</param>
        /// <param name="VoltageCode">ID do nivel de tensão</param>
        /// <returns>Leituura</returns>
        public static decimal GetLastReadByContractIDAndReadType(string ContractID, string Type, string MeterSerialNumber, string CommercializationTypeCode, string VoltageCode)
        {
            // The return value uses sentinels: -1 for an error reply, missing query helpers or any
            // exception; -2 when the SQL ran but no row matched; otherwise the reading itself.
            try
            {
                // -2 survives only if the result loop below never runs, which marks "no matching
                // reading" as distinct from a failure.
                decimal read = -2;
                var cc = GetDataAux.GetClientConfig();

                if (cc.IsSaaS)
                {
                    // All five arguments go to the remote operation, which applies its own
                    // filtering and returns the value as text.
                    var httpContent = new StringContent(JsonConvert.SerializeObject(new { ContractID = ContractID, Type = Type, MeterSerialNumber = MeterSerialNumber, CommercializationTypeCode = CommercializationTypeCode, VoltageCode = VoltageCode }, Formatting.Indented), Encoding.UTF8, "application/json");
                    var res = Task.Run(() => ProcessData.CallBusinessCentralWS(cc, httpContent, cc.WSCustomerPortal, "GetLastReadingByContractIDAndReadType")).Result;
                    if (string.IsNullOrEmpty(res) || res == "ERROR")
                        return -1;

                    // The reply must be a number in invariant form such as "1234.5"; anything else
                    // throws and becomes -1 in the catch.
                    return decimal.Parse(res, CultureInfo.InvariantCulture);
                }

                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return -1;

                var strSql = new StringBuilder();
                // Only invoiced, active lines with a positive reading for the given energy type
                // and contract are considered. The trailing space lets the optional meter filter
                // be appended directly.
                strSql.Append(@"SELECT TOP 1 
                                    Reading 
                                FROM 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("ReadingLine")) + queryHelpers.Item4 + @"] 
                                WHERE 
                                    Invoiced = 1 
                                    AND [Deactivated] = 0 
                                    AND Reading > 0 
                                    AND [Energy Type] = @Type 
                                    AND [Contract No_] = @ContractID ");
                // Records whether the @MeterSerialNumber placeholder was added, so that the
                // parameter is bound only when the SQL refers to it.
                bool filterByMeter = false;
                // EL filters by meter only when VoltageCode is "BTN"; GN, GP and ELES always
                // filter by meter. Any other code, including null, filters only by contract and
                // type. The meter filter compares the Meter No_ column with the MeterSerialNumber
                // argument.
                switch (CommercializationTypeCode)
                {
                    case "EL":
                        if (VoltageCode == "BTN")
                        {
                            strSql.Append(@"AND [Meter No_] = @MeterSerialNumber ");
                            filterByMeter = true;
                        }
                        break;
                    case "GN":
                    case "GP":
                    case "ELES":
                        strSql.Append(@"AND [Meter No_] = @MeterSerialNumber ");
                        filterByMeter = true;
                        break;
                    default:
                        break;
                }

                // With TOP 1, this ordering returns the line with the latest communication date.
                strSql.Append(@" ORDER BY [Reading Communication Date] DESC");

                var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = strSql.ToString()
                };
                sqlDs.SelectParameters.Add("Type", Type);
                sqlDs.SelectParameters.Add("ContractID", ContractID);
                if (filterByMeter)
                    sqlDs.SelectParameters.Add("MeterSerialNumber", MeterSerialNumber);
                var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                // TOP 1 means this loop runs at most once.
                foreach (DataRowView row in results)
                {
                    // The Reading column must be non-null for this cast; a failing cast returns -1
                    // through the catch.
                    read = (decimal)row["Reading"];
                }

                return read;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Método utilizado para obter as cores do gráfico do consumo energético
        /// </summary>
        /// <returns>String com as cores separadas por '|'</returns>
        public static string GetChartColors()
        {
            // The result is the two colours joined with '|'; the same two-colour default covers an
            // error reply, missing helpers and every exception.
            try
            {
                string colours = "#f1c40f|#f39c12";
                // Today's date in UTC, at midnight, is used to pick the report selection row whose
                // date range covers it.
                var currentDate = DateTime.UtcNow.Date;
                var cc = GetDataAux.GetClientConfig();

                if (cc.IsSaaS)
                {
                    // This operation takes no parameters, so the request body is empty.
                    var httpContent = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                    var res = Task.Run(() => ProcessData.CallBusinessCentralWS(cc, httpContent, cc.WSCustomerPortal, "GetChartColors")).Result;
                    if (string.IsNullOrEmpty(res) || res == "ERROR")
                        return "#f1c40f|#f39c12";

                    // Any non-empty reply other than "ERROR" is returned as is, without checking
                    // its format.
                    return res;
                }

                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return "#f1c40f|#f39c12";

                var strSql = new StringBuilder();
                // ToString("s") writes the sortable "yyyy-MM-ddTHH:mm:ss" form, which does not
                // depend on culture and is embedded as a literal. BETWEEN includes both the start
                // date and the end date.
                strSql.Append(@"SELECT 
                                    [Misc Color 6], 
                                    [Misc Color 7] 
                                FROM 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesReportSelection")) + queryHelpers.Item4 + @"] 
                                WHERE 
                                    [Usage] = 0 
                                    AND '" + currentDate.ToString("s") + @"' BETWEEN [Start Date] AND [End Date]");

                // The query takes no parameters, so only the command text is set.
                var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = strSql.ToString()
                };
                // A DataView comes back because the SqlDataSource is in its default DataSet mode.
                var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                foreach (DataRowView row in results)
                {
                    // With several matching rows the last one read wins. With none, the default
                    // colours stay, and a NULL colour column makes the cast throw into the default.
                    colours = (string)row["Misc Color 6"] + "|" + (string)row["Misc Color 7"];
                }

                // Holds either the colours of the last matching row or the default pair.
                return colours;
            }
            catch (Exception)
            {
                return "#f1c40f|#f39c12";
            }
        }

        /// <summary>
        /// Método utilizado para obter o recomendado do período de comunicação de leituras
        /// </summary>
        /// <param name="consumptionLocal">ID do local de consumo</param>
        /// <returns>String com a Data</returns>
        /// <remarks>
        /// Devolve no formato: [TRUE/FALSE]|data inicial|data final
        /// TRUE se foi possível determinar o período recomendado, FALSE caso contrário
        /// </remarks>
        public static string GetRecommendedReadingCommunicationPeriod(string consumptionLocal)
        {
            // Returns "TRUE|start|end" for the window that ends the day before the next invoicing
            // date. Every failure path returns the fixed "FALSE|dd/mm/aaaa|dd/mm/aaaa" text.
            try
            {
                var cc = GetDataAux.GetClientConfig();

                if (cc.IsSaaS)
                {
                    var httpContent = new StringContent(JsonConvert.SerializeObject(new { ConsumptionLocal = consumptionLocal }, Formatting.Indented), Encoding.UTF8, "application/json");
                    // A successful service reply is passed back unchanged, so the remote side must
                    // produce the same TRUE/FALSE|start|end format.
                    var res = Task.Run(() => ProcessData.CallBusinessCentralWS(cc, httpContent, cc.WSCustomerPortal, "GetRecommendedReadingCommunicationPeriod")).Result;
                    if (string.IsNullOrEmpty(res) || res == "ERROR")
                        return "FALSE|dd/mm/aaaa|dd/mm/aaaa";

                    return res;
                }

                DateTime initialDate;
                DateTime finalDate;
                // Today's UTC date is the reference for deciding which invoicing dates are still
                // ahead.
                var currentDate = DateTime.UtcNow.Date;
                var dates = new List<DateTime>();
                int day = 0;
                int month = 0;
                int year = 0;
                // Each result row overwrites this value, so the day count from the last row read
                // is the one used.
                int daysOfInvoicePeriod = 0;

                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return "FALSE|dd/mm/aaaa|dd/mm/aaaa";

                var strSql = new StringBuilder();
                // UtilitiesSetup is cross-joined with the invoicing setup rows of the routes that
                // contain the consumption local, so each invoicing day and month arrives paired
                // with the setup's day count.
                strSql.Append(@"SELECT 
                                    ReadInvSetup.[Invoicing Day],
                                    ReadInvSetup.[Invoicing Month],
                                    UtilSetup.[No_ of Days Rec_ Com_ Period]
                                FROM 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesSetup")) + queryHelpers.Item4 + @"] AS UtilSetup,
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("ReadingInvoicingSetup")) + queryHelpers.Item4 + @"] AS ReadInvSetup
                                    INNER JOIN [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("ReadingRouteLineDetail")) + queryHelpers.Item4 + @"] AS ReadRouteDetail ON ReadInvSetup.[Route No_] = ReadRouteDetail.[Route No_] 
                                WHERE 
                                    ReadRouteDetail.[Consumption Local No_] = @ConsumptionLocal 
                                ORDER BY 
                                    ReadInvSetup.[Invoicing Month]");

                var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = strSql.ToString()
                };
                sqlDs.SelectParameters.Add("ConsumptionLocal", consumptionLocal);
                var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                foreach (DataRowView row in results)
                {
                    // Convert.ToInt32 throws on a NULL column, which ends the call with the FALSE
                    // result.
                    day = Convert.ToInt32(row["Invoicing Day"]);
                    month = Convert.ToInt32(row["Invoicing Month"]);
                    year = currentDate.Year;
                    daysOfInvoicePeriod = Convert.ToInt32(row["No_ of Days Rec_ Com_ Period"]);

                    // Encoding month and day as month*100+day makes calendar order a plain integer
                    // comparison. With today at day 15 of month 3 (315), invoicing day 10 of month
                    // 3 (310) is already past and moves to next year, while day 20 (320) stays in
                    // this year.
                    if ((month * 100 + day) < (currentDate.Month * 100 + currentDate.Day))
                    {
                        year++;
                    }

                    // An impossible day and month pair, such as day 29 of month 2 in a non-leap
                    // year, throws here and the call returns FALSE. An invoicing date equal to
                    // today is not later than today and is skipped.
                    DateTime dateCandidate = new DateTime(year, month, day);
                    if (dateCandidate > currentDate)
                    {
                        dates.Add(dateCandidate);
                    }
                }

                // No upcoming invoicing date means no window can be recommended.
                if (dates.Count <= 0)
                    return "FALSE|dd/mm/aaaa|dd/mm/aaaa";

                // The earliest upcoming invoicing date anchors the window.
                DateTime dateAux = dates.Min();

                // The window starts daysOfInvoicePeriod + 1 days before the invoicing date and
                // ends the day before it. For invoicing on day 20 with 5 days, that gives day 14
                // to day 19.
                initialDate = new DateTime(dateAux.Year, dateAux.Month, dateAux.Day);
                initialDate = initialDate.AddDays(-daysOfInvoicePeriod - 1);
                finalDate = new DateTime(dateAux.Year, dateAux.Month, dateAux.Day);
                finalDate = finalDate.AddDays(-1);

                // The date part only, in the current culture's short date format.
                string stringInitialDate = initialDate.ToShortDateString();
                string stringFinalDate = finalDate.ToShortDateString();

                // Both dates use the current culture's short date format, so the text of the reply
                // depends on the server culture.
                return "TRUE|" + stringInitialDate + "|" + stringFinalDate;
            }
            catch (Exception)
            {
                return "FALSE|dd/mm/aaaa|dd/mm/aaaa";
            }
        }

        /// <summary>
        /// Método utilizado para obter as cores do gráfico do consumo energético - ESPANHA
        /// </summary>
        /// <param name="ContractID">ID do contrato</param>
        /// <returns>String com as cores separadas por '|'</returns>
        public static string GetChartColors_ES(string ContractID)
        {
            // Always queries the database; this method has no IsSaaS branch. A match gives three
            // colours (6, 7 and 5) joined with '|', while no match or any exception gives the
            // two-colour default.
            try
            {
                string colours = "#f1c40f|#f39c12";
                // The date filter uses today's UTC date at midnight, embedded in the same sortable
                // literal form as in GetChartColors.
                var currentDate = DateTime.UtcNow.Date;

                var queryHelpers = GenericMethods.GetQueryHelpers();
                if (queryHelpers == null)
                    return "#f1c40f|#f39c12";

                var strSql = new StringBuilder();
                strSql.Append(@"SELECT 
                                    [Misc Color 6] ,
                                    [Misc Color 7], 
                                    [Misc Color 5] 
                                FROM 
                                    [" + queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesReportSelection")) + queryHelpers.Item4 + @"] 
                                WHERE 
                                    [Usage] = 0 
                                    AND '" + currentDate.ToString("s") + @"' BETWEEN [Start Date] AND [End Date]");
                var sqlDs = new System.Web.UI.WebControls.SqlDataSource
                {
                    ConnectionString = GenericMethods.GetConnectionString(),
                    SelectCommand = strSql.ToString()
                };
                var results = (DataView)sqlDs.Select(DataSourceSelectArguments.Empty);
                foreach (DataRowView row in results)
                {
                    // When several rows match, the last one read wins. A NULL in any of the three
                    // colour columns makes its cast throw, which returns the two-colour default.
                    colours = (string)row["Misc Color 6"] + "|" + (string)row["Misc Color 7"] + "|" + (string)row["Misc Color 5"];
                }

                return colours;
            }
            catch (Exception)
            {
                return "#f1c40f|#f39c12";
            }
        }

    }
}
