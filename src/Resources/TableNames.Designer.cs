namespace CalreRio.Portals.Data.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TableNames {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TableNames() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CalreRio.Portals.Data.Resources.TableNames", typeof(TableNames).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AgentCommission {
            get {
                return ResourceManager.GetString("AgentCommission", resourceCulture);
            }
        }
        
        internal static string AgentsPortalOperation {
            get {
                return ResourceManager.GetString("AgentsPortalOperation", resourceCulture);
            }
        }
        
        internal static string AgentsPortalSetup {
            get {
                return ResourceManager.GetString("AgentsPortalSetup", resourceCulture);
            }
        }
        
        internal static string Building {
            get {
                return ResourceManager.GetString("Building", resourceCulture);
            }
        }
        
        internal static string CommunicatedReading {
            get {
                return ResourceManager.GetString("CommunicatedReading", resourceCulture);
            }
        }
        
        internal static string ConsumerType {
            get {
                return ResourceManager.GetString("ConsumerType", resourceCulture);
            }
        }
        
        internal static string ConsumptionLocal {
            get {
                return ResourceManager.GetString("ConsumptionLocal", resourceCulture);
            }
        }
        
        internal static string Customer {
            get {
                return ResourceManager.GetString("Customer", resourceCulture);
            }
        }
        
        internal static string CustPortalOperation {
            get {
                return ResourceManager.GetString("CustPortalOperation", resourceCulture);
            }
        }
        
        internal static string ELESSIPSImportedCUPS {
            get {
                return ResourceManager.GetString("ELESSIPSImportedCUPS", resourceCulture);
            }
        }
        
        internal static string EnergyTariffType {
            get {
                return ResourceManager.GetString("EnergyTariffType", resourceCulture);
            }
        }
        
        internal static string EnergyType {
            get {
                return ResourceManager.GetString("EnergyType", resourceCulture);
            }
        }
        
        internal static string Meter {
            get {
                return ResourceManager.GetString("Meter", resourceCulture);
            }
        }
        
        internal static string MiscelaneousTable {
            get {
                return ResourceManager.GetString("MiscelaneousTable", resourceCulture);
            }
        }
        
        internal static string MulticomContract {
            get {
                return ResourceManager.GetString("MulticomContract", resourceCulture);
            }
        }
        
        internal static string MulticomContractLine {
            get {
                return ResourceManager.GetString("MulticomContractLine", resourceCulture);
            }
        }
        
        internal static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        internal static string PortalsTemplates {
            get {
                return ResourceManager.GetString("PortalsTemplates", resourceCulture);
            }
        }
        
        internal static string Reading {
            get {
                return ResourceManager.GetString("Reading", resourceCulture);
            }
        }
        
        internal static string ReadingInvoicingSetup {
            get {
                return ResourceManager.GetString("ReadingInvoicingSetup", resourceCulture);
            }
        }
        
        internal static string ReadingLine {
            get {
                return ResourceManager.GetString("ReadingLine", resourceCulture);
            }
        }
        
        internal static string ReadingRouteLineDetail {
            get {
                return ResourceManager.GetString("ReadingRouteLineDetail", resourceCulture);
            }
        }
        
        internal static string Street {
            get {
                return ResourceManager.GetString("Street", resourceCulture);
            }
        }
        
        internal static string Tariff {
            get {
                return ResourceManager.GetString("Tariff", resourceCulture);
            }
        }
        
        internal static string TariffComponent {
            get {
                return ResourceManager.GetString("TariffComponent", resourceCulture);
            }
        }
        
        internal static string TariffOutputValues {
            get {
                return ResourceManager.GetString("TariffOutputValues", resourceCulture);
            }
        }
        
        internal static string TariffType {
            get {
                return ResourceManager.GetString("TariffType", resourceCulture);
            }
        }
        
        internal static string UsePressure {
            get {
                return ResourceManager.GetString("UsePressure", resourceCulture);
            }
        }
        
        internal static string UtilitiesAdhesions {
            get {
                return ResourceManager.GetString("UtilitiesAdhesions", resourceCulture);
            }
        }
        
        internal static string UtilitiesAgentsSetup {
            get {
                return ResourceManager.GetString("UtilitiesAgentsSetup", resourceCulture);
            }
        }
        
        internal static string UtilitiesContract {
            get {
                return ResourceManager.GetString("UtilitiesContract", resourceCulture);
            }
        }
        
        internal static string UtilitiesContractDocuments {
            get {
                return ResourceManager.GetString("UtilitiesContractDocuments", resourceCulture);
            }
        }
        
        internal static string UtilitiesCounty {
            get {
                return ResourceManager.GetString("UtilitiesCounty", resourceCulture);
            }
        }
        
        internal static string UtilitiesDistrict {
            get {
                return ResourceManager.GetString("UtilitiesDistrict", resourceCulture);
            }
        }
        
        internal static string UtilitiesDocumentSetup {
            get {
                return ResourceManager.GetString("UtilitiesDocumentSetup", resourceCulture);
            }
        }
        
        internal static string UtilitiesLocality {
            get {
                return ResourceManager.GetString("UtilitiesLocality", resourceCulture);
            }
        }
        
        internal static string UtilitiesParish {
            get {
                return ResourceManager.GetString("UtilitiesParish", resourceCulture);
            }
        }
        
        internal static string UtilitiesPaymentMethod {
            get {
                return ResourceManager.GetString("UtilitiesPaymentMethod", resourceCulture);
            }
        }
        
        internal static string UtilitiesProposals {
            get {
                return ResourceManager.GetString("UtilitiesProposals", resourceCulture);
            }
        }
        
        internal static string UtilitiesProposalsLines {
            get {
                return ResourceManager.GetString("UtilitiesProposalsLines", resourceCulture);
            }
        }
        
        internal static string UtilitiesReportSelection {
            get {
                return ResourceManager.GetString("UtilitiesReportSelection", resourceCulture);
            }
        }
        
        internal static string UtilitiesSetup {
            get {
                return ResourceManager.GetString("UtilitiesSetup", resourceCulture);
            }
        }
        
        internal static string Vendor {
            get {
                return ResourceManager.GetString("Vendor", resourceCulture);
            }
        }
        
        internal static string Voltage {
            get {
                return ResourceManager.GetString("Voltage", resourceCulture);
            }
        }
    }
}
