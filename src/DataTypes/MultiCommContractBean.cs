/*
 * Groups several ContractsBean entries under one MultiContractNumber, along with shared
 * correspondence, invoicing, payment and client details.
 */
using System.Collections.Generic;

namespace CalreRio.Portals.Data.DataTypes
{
    public class MultiCommContractBean
    {
        public string MultiContractNumber { get; set; }
        /// <summary>
        /// Not initialised here, so the list is null until assigned. Callers must create it before
        /// adding contracts.
        /// </summary>
        public List<ContractsBean> ContractELAndGN { get; set; }
        public string CorrespondenceAddress { get; set; }
        public string ElectronicInvoice { get; set; }
        public string PaymentMethodCode { get; set; }
        public string NIB { get; set; }
        public string ClientName { get; set; }
        public string ClientAddress { get; set; }
        public string ClientVAT { get; set; }
        public string ClientPhone { get; set; }
        public string ClientEmail { get; set; }
        public string ClientID { get; set; }
    }
}
