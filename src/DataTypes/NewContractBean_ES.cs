/*
 * Carries new-contract input in the same layout as NewContractBean_EL, but without the matricial,
 * owner, customer condition, DGGE and usage fields. It adds six numbered output voltage and price
 * slots plus person and document identification.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class NewContractBean_ES
    {
		public string CPE { get; set; }
		public string ClientID { get; set; }
		/// <summary>
		/// Defaults to false when unset, like the other bools here.
		/// </summary>
		public bool HasVatEvidence { get; set; }

		//  Informação Complementar
		public string CAE { get; set; }
		public bool HasAltAddress { get; set; }
		public string AltAddressCode { get; set; }
		public bool HasElecInvoicing { get; set; }
		public string ElectInvoicingEmail { get; set; }

		//  Informação Técnica
		public string CycleType { get; set; }
		public string TariffTypeCode { get; set; }
		public string TariffCode { get; set; }
        /// <summary>
        /// A string as in NewContractBean_EL, so copying it to ContractsBean.TariffType needs the
        /// same int conversion.
        /// </summary>
        public string TariffType { get; set; }
		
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
		/// <summary>
		/// Six voltage slots and six price slots, all strings. OutputVoltage_n and OutputPrice_n
		/// share a number, but nothing here ties them together or checks that both are filled.
		/// </summary>
		public string OutputVoltage_1 { get; set; }
		public string OutputVoltage_2 { get; set; }
		public string OutputVoltage_3 { get; set; }
		public string OutputVoltage_4 { get; set; }
		public string OutputVoltage_5 { get; set; }
		public string OutputVoltage_6 { get; set; }
		public string OutputPrice_1 { get; set; }
		public string OutputPrice_2 { get; set; }
		public string OutputPrice_3 { get; set; }
		public string OutputPrice_4 { get; set; }
		public string OutputPrice_5 { get; set; }
		public string OutputPrice_6 { get; set; }
		public string PersonType { get; set; }
		public string DocType { get; set; }
		public string DocNumber { get; set; }

    }
}
