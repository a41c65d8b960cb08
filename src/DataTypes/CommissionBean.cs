namespace CalreRio.Portals.Data.DataTypes
{
    public class CommissionBean
    {
        ///<summary> 
        /// Year
        ///</summary> 
        public string Year { get; set; }

        ///<summary> 
        /// Month
        ///</summary> 
        public string Month { get; set; }

        ///<summary> 
        /// The number of the contracts subscribed by the agent in this month
        ///</summary> 
        public int? NoOfContract { get; set; }

        ///<summary> 
        /// The value of the commission in this month
        ///</summary> 
        public decimal? CommissionValue { get; set; }

        ///<summary> 
        /// The number of the Agent
        ///</summary> 
        public string AgentNo { get; set; }
    }
}
