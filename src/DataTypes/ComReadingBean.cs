using System;
using System.ComponentModel;

namespace CalreRio.Portals.Data.DataTypes
{
    public class ComReadingBean
    {
        [DefaultValue("")]
        ///<summary> 
        /// Reading type
        ///</summary> 
        public string Type { get; set; }

        /// <summary>
        /// DefaultValue("") on a DateTime? property does not match the property type.
        /// </summary>
        [DefaultValue("")]
        ///<summary> 
        /// Comunicate Date
        ///</summary> 
        public DateTime? ComunicateDate { get; set; }

        [DefaultValue("")]
        ///<summary> 
        /// Value
        ///</summary> 
        public decimal? Value { get; set; }

        /// <summary>
        /// DefaultValue(0) gives an int default for a string property.
        /// </summary>
        [DefaultValue(0)]
        ///<summary> 
        /// Source
        ///</summary> 
        public string Source { get; set; }
    }
}
