/*
 * Looks up the reading types, as code and description pairs, that apply to one contract. When the
 * client configuration is SaaS, the contract number and commercialization code are posted as JSON
 * to the customer-portal web service, and its Base64-encoded XML reply is read by tag name.
 * Otherwise a SQL join walks from the contract to its tariff type and from there to the energy
 * type. Any exception yields an empty list.
 */
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.Helpers;
using CalreRio.Portals.WebServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace CalreRio.Portals.Data.GetData
{
    public static class GetReadingsTypes
    {
        #region Read Data

        /// <summary>
        /// Returns all Readings Types of Supply Utilities in Contract
        /// </summary>
        /// <returns>List with all Readings Types</returns>
        public static List<ReadingsTypesBean> GetReadingsTypesByContractID(
            string ContractID,
            string commercializationTypeCode
        )
        {
            // Decoding, parsing and the SQL select all throw into the catch. Its empty list looks
            // the same as a contract with no reading types.
            try
            {
                // Readings Types variable
                List<ReadingsTypesBean> ReadingsTypesList = new List<ReadingsTypesBean>();

                // Get Client Config
                ClientConfig _clientConfig = GetDataAux.GetClientConfig();

                if (_clientConfig.IsSaaS)
                {
                    // All Parameters to Data Base Method
                    var getReadingsTypesParams = new
                    {
                        ContractID = ContractID,
                        DataAreaId = commercializationTypeCode
                    };

                    // Create JSon from Parameters
                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(getReadingsTypesParams, Newtonsoft.Json.Formatting.Indented),
                        Encoding.UTF8,
                        "application/json"
                    );

                    // Call Business Central WS
                    var task = Task.Run(() =>
                        ProcessData.CallBusinessCentralWS(
                            _clientConfig,
                            stringContent,
                            _clientConfig.WSCustomerPortal,
                            "GetReadingsTypesByContractID"
                        ));
                    // Result blocks until the GetReadingsTypesByContractID operation answers, and
                    // a failure there reaches the catch.
                    string response = task.Result;

                    // Check Response
                    if (string.IsNullOrEmpty(response) || response == "ERROR")
                        return new List<ReadingsTypesBean>();

                    // Convert Response to XML
                    var stream = new MemoryStream(Convert.FromBase64String(response));
                    XmlDocument xmlDocResult = new XmlDocument();
                    xmlDocResult.Load(stream);
                    // Codes and descriptions are paired by position, so the reply must give every
                    // type both elements in the same order. GetElementsByTagName searches the
                    // whole document, so any other element named Code or Description would be
                    // counted too. If descriptions run short, Item(i) is null and InnerText
                    // throws.
                    XmlNodeList codeList = xmlDocResult.GetElementsByTagName("Code");
                    XmlNodeList descriptionList = xmlDocResult.GetElementsByTagName("Description");

                    // For each Item...
                    for (int i = 0; i < codeList.Count; i++)
                    {
                        ReadingsTypesList.Add(new ReadingsTypesBean
                        {
                            Code = codeList.Item(i).InnerText,
                            Description = descriptionList.Item(i).InnerText
                        });
                    }

                }
                else
                {
                    // Check Query Helpers
                    var queryHelpers = GenericMethods.GetQueryHelpers();
                    if (queryHelpers == null) return new List<ReadingsTypesBean>();

                    // Build SQL Query
                    StringBuilder sbSQLQuery = new StringBuilder();
                    // The commercialization code is checked inside the tariff-type join, not in
                    // WHERE. A contract whose tariff type has a different code therefore yields no
                    // rows. There is no ORDER BY, so row order is whatever the server returns.
                    sbSQLQuery.Append($@"select 
                                    pe.[Code] [Code],
                                    pe.[Description] [Description]
                                FROM 
                                    [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("UtilitiesContract")) + queryHelpers.Item4}] c
                                    INNER JOIN [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("EnergyTariffType")) + queryHelpers.Item4}] tte ON tte.[Code] = c.[Tariff Type Code] 
                                        and tte.[Commercialization Type Code] = @Parameter1
                                    INNER JOIN [{queryHelpers.Item2 + "$" + GenericMethods.RenameSqlObject(queryHelpers.Item3.GetString("EnergyType")) + queryHelpers.Item4}] pe ON tte.[Energy_Output Type Code] = pe.[Code]
                                WHERE 
                                    c.[No_] = @Parameter2");

                    // Create data source for the SQL server.
                    SqlDataSource dataSrc = new SqlDataSource
                    {
                        // Set Connection String
                        ConnectionString = GenericMethods.GetConnectionString(),

                        // Set Query
                        SelectCommand = sbSQLQuery.ToString()
                    };

                    // Set Values
                    dataSrc.SelectParameters.Clear();
                    // Parameter1 is the commercialization code and Parameter2 is the contract
                    // number, matching where each placeholder appears in the query.
                    dataSrc.SelectParameters.Add("Parameter1", commercializationTypeCode);
                    dataSrc.SelectParameters.Add("Parameter2", ContractID);

                    // Execute Query
                    DataView data = (DataView)dataSrc.Select(DataSourceSelectArguments.Empty);

                    // For each Row....
                    foreach (DataRowView drv in data)
                    {
                        ReadingsTypesList.Add(
                            new ReadingsTypesBean
                            {
                                Code = drv["Code"].ToString(),
                                Description = drv["Description"].ToString()
                            }
                        );
                    }
                } // End If

                return ReadingsTypesList;
            }
            catch (Exception)
            {
                // Error Message
                return new List<ReadingsTypesBean>();
            }
        } // End Method
        #endregion
    }
}
