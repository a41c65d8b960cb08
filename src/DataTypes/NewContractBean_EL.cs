/*
 * Collects the input for a new contract as strings and bools, grouped by the section comments.
 * Dates such as SigningDate and SupplyStartDate are kept as text, so parsing and validation happen
 * wherever this object is consumed.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class NewContractBean_EL
    {
		public string CPE { get; set; }
		public string MatricialCode { get; set; }
		public string MatricialDate { get; set; }
		public string Fraction { get; set; }
		public string OwnerCode { get; set; }
		public string ClientID { get; set; }
		/// <summary>
		/// Bools default to false, so an unset flag cannot be told apart from a deliberate no. The
		/// same is true for every bool below.
		/// </summary>
		public bool HasVatEvidence { get; set; }
		public string CustConditionCode { get; set; }
		public string CustPriorityCode { get; set; }
		public string CustSpecialNeedCode { get; set; }

		//  Informação Complementar
		public string CAE { get; set; }
		/// <summary>
		/// HasAltAddress and AltAddressCode are set independently, and nothing here clears the code
		/// when the flag is false. HasElecInvoicing and ElectInvoicingEmail behave the same way.
		/// </summary>
		public bool HasAltAddress { get; set; }
		public string AltAddressCode { get; set; }
		public bool HasElecInvoicing { get; set; }
		public string ElectInvoicingEmail { get; set; }
		public string DGGE { get; set; }
		public string ConsumptionType { get; set; }
		public string Phases_Contract { get; set; }

		//  Informação Técnica
		public string CycleType { get; set; }
		public string TariffTypeCode { get; set; }
		public string TariffCode { get; set; }
        /// <summary>
        /// TariffType is a string here but a nullable int on ContractsBean, so copying between the
        /// two needs a conversion. Unparseable text such as an empty string would fail int.Parse.
        /// </summary>
        public string TariffType { get; set; }
        public string VoltageCode_Contract { get; set; }
		public string ContractedOutput { get; set; }

		//  Condições Comerciais / Dados de pagamento
		public string PaymentTermsCode { get; set; }
		public string PaymentMethodCode { get; set; }
		public string RequestOrderNo { get; set; }
		public string SEPA { get; set; }
		public bool IsIBANEvidence { get; set; }
		public string BankAccountNo { get; set; }

        //  Outras informações
        public string SigningDate { get; set; }
		public string SupplyStartDate { get; set; }
		public bool IsMarketUse { get; set; }
		public bool IsCustomerChange { get; set; }
		public string InstallationCAE { get; set; }

		public string UseType { get; set; }
        public string UsePressureCode { get; set; }
    }

}
