/*
 * Carries one CAE code and its description as strings; the DefaultValue attributes are metadata
 * only, so unset properties stay null.
 */
using System.ComponentModel;

namespace CalreRio.Portals.Data.DataTypes
{
    public class CAEBean
    {
        [DefaultValue("")]
        ///<summary> 
        /// CAECode
        ///</summary> 
        public string CAECode { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// CAEDescription
        ///</summary> 
        public string CAEDescription { get; set; }
    }
}
