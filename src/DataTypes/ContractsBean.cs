/*
 * Holds one contract's data as a flat set of auto-properties with no logic. Whatever fills an
 * instance decides every value, and nothing here checks or computes anything. Identifiers,
 * addresses, tariff codes, meter readings, agent data and client contact details all sit on one
 * object. Codes are paired with separate description strings that are stored side by side, not
 * looked up.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class ContractsBean
    {
        /// <summary>
        /// ContractNumber, ContractNo and ContractNumberText are three independent strings. Setting
        /// one leaves the others untouched, so a reader must use the same one the filler wrote.
        /// </summary>
        public string ContractNumber { get; set; }
        public string ContractNo { get; set; }
        public string CPE { get; set; }
        public string CustomerNo { get; set; }
        public string SupplyAddress { get; set; }
        public string CorrespondenceAddress { get; set; }
        /// <summary>
        /// Nullable, so a missing start time stays null instead of becoming DateTime.MinValue. The
        /// same holds for State, TariffType, CycleType, CounterState and MeterAssemblyDate.
        /// </summary>
        public DateTime? InitialTime { get; set; }
        public string Tariff { get; set; }
        public string NLocalConsCPE { get; set; }
        /// <summary>
        /// State is a numeric code, while StateDescription and StateDescriptionResxCode carry text
        /// for it. Nothing here keeps the three in step.
        /// </summary>
        public int? State { get; set; }
        public string StateDescription { get; set; }
        public string TariffTypeCode { get; set; }
        public string TariffCode { get; set; }
        public int? TariffType { get; set; }
        /// <summary>
        /// Stored as a string, so it is neither parsed nor range-checked. The per-slot values are
        /// kept separately in Energy1ContractedOuput to Energy6ContractedOuput.
        /// </summary>
        public string ContractedOutput { get; set; }
        public int? CycleType { get; set; }
        public string PressureCode { get; set; }
        public string ConsumptionProfile { get; set; }
        public string CommercializationTypeCode { get; set; }
        /// <summary>
        /// A plain bool reads false until set, so an unset value cannot be told apart from an
        /// explicit false. The same applies to Autoconsumption and ElectricMobility.
        /// </summary>
        public bool HasDifferentContracts { get; set; }
        public string DGGEConsumerTypeCode { get; set; }
        public string ConsumptionType { get; set; }
        public string CommunicationType { get; set; }
        public string CommunicationTypeDesc { get; set; }
        public string SEPALocalCode { get; set; }
        public string RequestOrderNo { get; set; }
        /// <summary>
        /// ElectronicInvoice is a string kept apart from this email, so whether electronic
        /// invoicing applies is decided by whatever interprets that string.
        /// </summary>
        public string ElectronicInvoiceEmail { get; set; }
        public string NIB { get; set; }
        public string ElectronicInvoice { get; set; }
        public string PaymentMethodCode { get; set; }
        public string PaymentMethodDesc { get; set; }
        public string VoltageCode { get; set; }
        public string VoltageCodeDesc { get; set; }
        public bool Autoconsumption { get; set; }
        public bool ElectricMobility { get; set; }
        public string CommissionValue { get; set; }
        public string Scoring { get; set; }
        public string AnnualAverageConsumption { get; set; }
        public string AgentComments { get; set; }
        public string AgentCommentsRexCode { get; set; }
        /// <summary>
        /// Six numbered energy blocks follow, each holding a start reading, an end reading and a
        /// type string for each. All are strings, so any consumption arithmetic must parse them
        /// first.
        /// </summary>
        public string Energy1StartReading { get; set; }
        public string Energy1StartReadingType { get; set; }
        public string Energy1EndReading { get; set; }
        public string Energy1EndReadingType { get; set; }
        public string Energy2StartReading { get; set; }
        public string Energy2StartReadingType { get; set; }
        public string Energy2EndReading { get; set; }
        public string Energy2EndReadingType { get; set; }
        public string Energy3StartReading { get; set; }
        public string Energy3StartReadingType { get; set; }
        public string Energy3EndReading { get; set; }
        public string Energy3EndReadingType { get; set; }
        public string Energy4StartReading { get; set; }
        public string Energy4StartReadingType { get; set; }
        public string Energy4EndReading { get; set; }
        public string Energy4EndReadingType { get; set; }
        public string Energy5StartReading { get; set; }
        public string Energy5StartReadingType { get; set; }
        public string Energy5EndReading { get; set; }
        public string Energy5EndReadingType { get; set; }
        public string Energy6StartReading { get; set; }
        public string Energy6StartReadingType { get; set; }
        public string Energy6EndReading { get; set; }
        public string Energy6EndReadingType { get; set; }
        public int? CounterState { get; set; }
        public string MeterSerialNumber { get; set; }
        public DateTime? MeterAssemblyDate { get; set; }
        /// <summary>
        /// ClientAddress, ClientAddress1 and ClientAddress2 are separate strings, and there is no
        /// rule here on how they combine into one address.
        /// </summary>
        public string ClientID { get; set; }
        public string ClientName { get; set; }
        public string ClientAddress { get; set; }
        public string ClientAddress1 { get; set; }
        public string ClientAddress2 { get; set; }
        public string ClientAddressPostCode { get; set; }
        public string ClientVAT { get; set; }
        public string ClientPhone { get; set; }
        public string ClientCellPhone { get; set; }
        public string ClientEmail { get; set; }
        public string StateDescriptionResxCode { get; set; }
        /// <summary>
        /// Contracted output per numbered slot, spelled Ouput as declared. These slots line up with
        /// the Energy1 to Energy6 reading blocks only by their numbering.
        /// </summary>
        public string Energy1ContractedOuput { get; set; }
        public string Energy2ContractedOuput { get; set; }
        public string Energy3ContractedOuput { get; set; }
        public string Energy4ContractedOuput { get; set; }
        public string Energy5ContractedOuput { get; set; }
        public string Energy6ContractedOuput { get; set; }
        public string NATTarifDescription { get; set; }
        public string CycleTypeCodeDescription { get; set; }
        public string ContractNumberText { get; set; }
        public string AgentNo { get; set; }
        public string AgentName { get; set; }
    }
}
