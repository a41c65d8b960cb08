/*
 * Holds shared constant data: a palette of colour codes, the key strings grouped under Session,
 * resource key names for contract states and proposal statuses, and a two-field result object.
 */
using CalreRio.Portals.Data.GetData;
using System;
using System.Linq;

namespace CalreRio.Portals.Data.Helpers
{
    public class Constants
    {
        /// <summary>
        /// Holds 23 hex colour codes at indices 0 to 22. The letter case of the hex digits is
        /// mixed.
        /// </summary>
        public static string[] ColourValues =
                {   "#f17f1e",
                    "#475f77",
                    "#BCBCBC",
                    "#777777",
                    "#6685a4",
                    "#5cb85c",
                    "#666BA3",
                    "#e64d4d",
                    "#d2d37d",
                    "#e64daa",
                    "#7fd37d",
                    "#a9d37d",
                    "#b373df",
                    "#8b7dd3",
                    "#7da3d3",
                    "#d3857d",
                    "#7dd3ae",
                    "#e258d0",
                    "#cd58e2",
                    "#e64d78",
                    "#d3b67d",
                    "#d3977d",
                    "#7dd2d3"};
        /// <summary>
        /// Each value equals its field name except Contract ("Client"), List_Contracts
        /// ("LST_CONTRACTS") and Has_Different_Contracts ("BOOL_HasDifferentContracts"), so search
        /// by value as well as by name to find every use of an entry. These are static fields and
        /// not const, so other assemblies read the current value at run time instead of a copy
        /// fixed when they were compiled.
        /// </summary>
        public class Session
        {
            public static string ClientID = "ClientID";
            public static string Contract = "Client";
            public static string List_Contracts = "LST_CONTRACTS";
            public static string Has_Different_Contracts = "BOOL_HasDifferentContracts";
            public static string SelectedContract = "SelectedContract";
            public static string SelectedLanguage = "SelectedLanguage";
            public static string AgentID = "AgentID";

            public static string Agent = "Agent";

            /// <summary>
            /// Each AgentAllow field is its own key. The four RegisterContracts entries differ only
            /// by suffix and must stay distinct strings so they do not share one entry.
            /// </summary>
            public static string AgentAllowCheckManageContracts = "AgentAllowCheckManageContracts";
            public static string AgentAllowRegisterCollections = "AgentAllowRegisterCollections";
            public static string AgentAllowCheckPendingOperations = "AgentAllowCheckPendingOperations";
            public static string AgentAllowPrintDocuments = "AgentAllowPrintDocuments";
            public static string AgentAllowViewClientMovements = "AgentAllowViewClientMovements";
            public static string AgentAllowCreateConsumptionLocal = "AgentAllowCreateConsumptionLocal";
            public static string AgentAllowCreateClients = "AgentAllowCreateClients";
            public static string AgentAllowCreateAltAddress = "AgentAllowCreateAltAddress";
            public static string AgentAllowRegisterContracts_EL = "AgentAllowRegisterContracts_EL";
            public static string AgentAllowRegisterContracts_GN = "AgentAllowRegisterContracts_GN";
            public static string AgentAllowRegisterContracts_GP = "AgentAllowRegisterContracts_GP";
            public static string AgentAllowRegisterContracts_ELES = "AgentAllowRegisterContracts_ELES";
            public static string AgentAllowChangeCustomerData = "AgentAllowChangeCustomerData";
            public static string AgentMaskOtherCustContacts = "AgentMaskOtherCustContacts";
            public static string AgentAllowChangeShipmentAndPayment = "AgentAllowChangeShipmentAndPayment";
            public static string AgentAllowChangeTariff = "AgentAllowChangeTariff";
            public static string AgentAllowViewCommission = "AgentAllowViewCommission";
            public static string AgentAutomaticA2 = "AgentAutomaticA2";
            public static string AgentAutomaticA012 = "AgentAutomaticA012";

            public static string AllowViewProposals = "AllowViewProposals";
            public static string MandatoryAdhesionViaProposal = "MandatoryAdhesionViaProposal";
        }

        public class ContractState
        {
        
                /// <summary>
                /// Holds a resource key name, not a contract state value.
                /// </summary>
                public static string ContractStateResxKey = "ContractState";

        
        }

        public class ProposalStatus
        {
            /// <summary>
            /// Resource key name for proposal statuses, parallel to ContractStateResxKey.
            /// </summary>
            public static string ProposalStatusResxKey = "ProposalStatus";
        }


        /// <summary>
        /// Object used to send information from server to page
        /// </summary>
        public class ResultWeb
        {
            /// <summary>
            /// These are public fields with no constructor, so a new instance has Content null and
            /// Result false until they are set.
            /// </summary>
            public string Content;
            public bool Result;
        }


    }
}
