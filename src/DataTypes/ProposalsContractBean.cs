/*
 * A proposal's contract data. Only StartDate and EndDate are typed, as nullable DateTime;
 * everything else, including CommissionValue and AnnualConsumption, is an unparsed string.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{    
    public class ProposalsContractBean
    {
        public string AgentNo { get; set; }
        public string ClientFiscalId { get; set; }
        public string ClientName { get; set; }
        public string CPE { get; set; }
        public string Scoring { get; set; }
        public string AnnualConsumption { get; set; }
        public string State { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Symbol { get; set; }
        public string TariffCode { get; set; }
        public string CommissionValue { get; set; }

    }
}
