using System.ComponentModel;

namespace CalreRio.Portals.Data.DataTypes
{
    public class ConsumptionLocalBean
    {
        [DefaultValue("")]
        ///<summary> 
        /// CPENumber
        ///</summary> 
        public string CPENumber { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// CommTypeCode
        ///</summary> 
        public string CommTypeCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// BuildingCode
        ///</summary> 
        public string BuildingCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///SupplyingUnitCode
        ///</summary> 
        public string SupplyingUnitCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///NoSeries
        ///</summary> 
        public string NoSeries { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Floor
        ///</summary> 
        public string Floor { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Address
        ///</summary> 
        public string Address { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Street
        ///</summary> 
        public string Street { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///MatricialCode
        ///</summary> 
        public string MatricialCode { get; set; }

        /// <summary>
        /// MatricialDate is held as a string, unlike BuildingBean's DateTime?, so callers format
        /// and parse it themselves.
        /// </summary>
        [DefaultValue("")]
        ///<summary> 
        ///MatricialDate
        ///</summary> 
        public string MatricialDate { get; set; }
        
        [DefaultValue("")]
        ///<summary> 
        ///Fraction
        ///</summary> 
        public string Fraction { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///DistCode
        ///</summary> 
        public string DistCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Phases
        ///</summary> 
        public string Phases { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///District
        ///</summary> 
        public string District { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///County
        ///</summary> 
        public string County { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///PortNo
        ///</summary> 
        public string PortNo { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///AgentNo
        ///</summary> 
        public string AgentNo { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///SupplyingVoltageType
        ///</summary> 
        public string SupplyingVoltageType { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///PostCode
        ///</summary> 
        public string PostCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///PostCodeDesc
        ///</summary> 
        public string PostCodeDesc { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Province
        ///</summary> 
        public string Province { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Municipal
        ///</summary> 
        public string Municipal { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Address2
        ///</summary> 
        public string Address2 { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///OptionalChar
        ///</summary> 
        public string OptionalChar { get; set; }
    }
}
