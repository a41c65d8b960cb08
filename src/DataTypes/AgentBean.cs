namespace CalreRio.Portals.Data.DataTypes
{
    /// <summary>
    /// These are agent details together with permission flags that gate portal features for the
    /// agent.
    /// </summary>
    public class AgentBean
    {
        ///<summary> 
        /// AgentID
        ///</summary> 
        public string AgentID { get; set; }

        ///<summary> 
        /// Agent name
        ///</summary> 
        public string AgentName { get; set; }

        ///<summary> 
        /// Agent Address
        ///</summary> 
        public string AgentAddress { get; set; }

        ///<summary> 
        /// Agent VAT
        ///</summary> 
        public string AgentVAT { get; set; }

        ///<summary> 
        /// Agent Phone
        ///</summary> 
        public string AgentPhone { get; set; }

        ///<summary> 
        /// Agent Email
        ///</summary> 
        public string AgentEmail { get; set; }

        ///<summary> 
        /// Password
        ///</summary> 
        public string AgentPassword { get; set; }

        ///<summary> 
        /// AgentBlocked
        ///</summary> 
        public bool AgentBlocked { get; set; }

        ///<summary> 
        /// AllowCheckManageContracts
        ///</summary> 
        public bool AllowCheckManageContracts { get; set; }

        ///<summary> 
        /// AllowCheckPendingOperations
        ///</summary> 
        public bool AllowCheckPendingOperations { get; set; }

        ///<summary> 
        /// AllowPrintDocuments
        ///</summary> 
        public bool AllowPrintDocuments { get; set; }

        ///<summary> 
        /// AllowViewClientMovements
        ///</summary> 
        public bool AllowViewClientMovements { get; set; }

        ///<summary> 
        /// AllowCreateConsumptionLocal
        ///</summary> 
        public bool AllowCreateConsumptionLocal { get; set; }

        ///<summary> 
        /// AllowCreateClients
        ///</summary> 
        public bool AllowCreateClients { get; set; }

        ///<summary> 
        /// AllowRegisterCollections
        ///</summary> 
        public bool AllowRegisterCollections { get; set; }

        ///<summary> 
        /// AllowCreateAltAddress
        ///</summary> 
        public bool AllowCreateAltAddress { get; set; }

        ///<summary> 
        /// AllowChangeCustomerData
        ///</summary> 
        public bool AllowChangeCustomerData { get; set; }

        ///<summary> 
        /// AllowChangeShipmentAndPaymentData
        ///</summary> 
        public bool AllowChangeShipmentAndPaymentData { get; set; }

        ///<summary> 
        /// AllowChangeTariff
        ///</summary> 
        public bool AllowChangeTariff { get; set; }

        ///<summary> 
        /// AllowViewCommission
        ///</summary> 
        public bool AllowViewCommission { get; set; }

        ///<summary> 
        /// AllowRegisterContracts_EL
        ///</summary> 
        public bool AllowRegisterContracts_EL { get; set; }

        ///<summary> 
        /// AllowRegisterContracts_GN
        ///</summary> 
        public bool AllowRegisterContracts_GN { get; set; }

        ///<summary> 
        /// AllowRegisterContracts_GP
        ///</summary> 
        public bool AllowRegisterContracts_GP { get; set; }

        ///<summary> 
        /// AllowRegisterContracts_ELES
        ///</summary> 
        public bool AllowRegisterContracts_ELES { get; set; }

        ///<summary> 
        /// MaskOtherCustContacts
        ///</summary> 
        public bool MaskOtherCustContacts { get; set; }

        ///<summary> 
        /// AutomaticA2
        ///</summary> 
        public bool AutomaticA2 { get; set; }

        ///<summary> 
        /// AutomaticA012
        ///</summary> 
        public bool AutomaticA012 { get; set; }


        ///<summary> 
        /// The Agent view proposal
        ///</summary> 
        public bool AllowViewProposals { get; set; }

        ///<summary> 
        /// The Agent require a proposal to signup a client
        ///</summary> 
        public bool MandatoryAdhesionViaProposal { get; set; }


        ///<summary> 
        /// TeamAgents
        ///</summary> 
        public string TeamAgents { get; set; }

        ///<summary> 
        /// AgentAccessLevel
        ///</summary> 
        public AgentAccessLevel AgentAccessLevel { get; set; }
    }
}
