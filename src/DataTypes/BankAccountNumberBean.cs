using System.ComponentModel;

namespace CalreRio.Portals.Data.DataTypes
{
    public class BankAccountNumberBean
    {
        /// <summary>
        /// The DefaultValue attributes here only inform serializers and designers; the properties
        /// still start as null.
        /// </summary>
        [DefaultValue("")]
        ///<summary> 
        /// Method of Bank Operation
        ///</summary> 
        public string Code { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// IBAN
        ///</summary> 
        public string IBAN { get; set; }
    }
}
