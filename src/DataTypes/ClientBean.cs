namespace CalreRio.Portals.Data.DataTypes
{
    public class ClientBean
    {
        ///<summary> 
        /// ClientID
        ///</summary> 
        public string ClientID { get; set; }

        ///<summary> 
        /// Client name
        ///</summary> 
        public string ClientName { get; set; }

        ///<summary> 
        /// Client address
        ///</summary> 
        public string ClientAddress { get; set; }

        ///<summary> 
        /// Client address 2
        ///</summary> 
        public string ClientAddress2 { get; set; }

        ///<summary> 
        /// Client post code
        ///</summary> 
        public string ClientPostCode { get; set; }

        ///<summary> 
        /// Client VAT
        ///</summary> 
        public string ClientVAT { get; set; }

        ///<summary> 
        /// Client phone
        ///</summary> 
        public string ClientPhone { get; set; }

        ///<summary> 
        /// Client cell phone
        ///</summary> 
        public string ClientCellPhone { get; set; }

        ///<summary> 
        /// Client payment terms
        ///</summary> 
        public string ClientPaymentTermsCode { get; set; }

        ///<summary> 
        /// Client payment method
        ///</summary> 
        public string ClientPaymentMethod { get; set; }

        ///<summary> 
        /// Client email
        ///</summary> 
        public string ClientEmail { get; set; }

        ///<summary> 
        /// Agent Number
        ///</summary> 
        public string AgentNo { get; set; }

        ///<summary> 
        /// Client password
        ///</summary> 
        public string ClientPassword { get; set; }

        ///<summary> 
        /// Person Type
        ///</summary> 
        public string PersonType { get; set; }

        ///<summary> 
        /// ID document type
        ///</summary> 
        public string IdDocType { get; set; }

        ///<summary> 
        /// ID document number
        ///</summary>
        public string IdDocNumber { get; set; }
    }
}
