/*
 * One proposal as flat strings, covering client, CPE, consumption, state, scoring and the
 * resulting adhesion and contract numbers.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class ProposalsBean
    {
        public string No { get; set; }
        public string AgentNo { get; set; }
        public string ClientFiscalId { get; set; }
        public string ClientName { get; set; }
        public string ClientNo { get; set; }
        /// <summary>
        /// CPE and CPENo are independent strings, as are State and ContractState. Nothing here
        /// derives one from the other.
        /// </summary>
        public string CPE { get; set; }
        public string CPENo { get; set; }
        public string AnnualConsumption { get; set; }
        public string State { get; set; }
        public string Scoring { get; set; }
        public string Comment { get; set; }
        public string AdhesionNo { get; set; }
        public string ContractNo { get; set; }
        public string ContractState { get; set; }
        public string Symbol { get; set; }
        public string CommercializationTypeCode { get; set; }

    }
}
