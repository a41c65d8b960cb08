/*
 * One current-account movement with posting and value dates, a description, the movement amount
 * and a control balance. All are nullable, so gaps stay null.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class CurrentAccountBean
    {
        public DateTime? PostingDate { get; set; }
        public DateTime? ValueDate { get; set; }
        public string ContractClient { get; set; }
        public string MovDescription { get; set; }
        public decimal? MovValue { get; set; }
        public decimal? ControlBalance { get; set; }
    }
}
