using System;
using System.ComponentModel;

namespace CalreRio.Portals.Data.DataTypes
{
    public class BuildingBean
    {
        [DefaultValue("")]
        ///<summary> 
        /// Building ID
        ///</summary> 
        public string StreetNumber { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// BuildingCode
        ///</summary> 
        public string BuildingCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///DistrictCode
        ///</summary> 
        public string DistrictCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///CountryCode
        ///</summary> 
        public string CountryCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///ParishCode
        ///</summary> 
        public string ParishCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///LocalityCode
        ///</summary> 
        public string LocalityCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///PostCode
        ///</summary> 
        public string PostCode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Building Description
        ///</summary> 
        public string CityDesciption { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Street Description
        ///</summary> 
        public string StreetDescription { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// PortNumber
        ///</summary> 
        public string PortNumber { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///MatricialDeclarationCode
        ///</summary> 
        public string MatricialDeclarationCode { get; set; }

        /// <summary>
        /// The matricial declaration date is nullable, and null means no date.
        /// </summary>
        [DefaultValue(null)]
        ///<summary> 
        ///MatricialDeclarationDate
        ///</summary> 
        public DateTime? MatricialDeclarationDate { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Duplicator
        ///</summary> 
        public string Duplicator { get; set; }

        [DefaultValue("")]
        ///<summary> 
        ///Address
        ///</summary> 
        public string Address { get; set; }
    }
}
