/*
 * One tariff entry. UnityPrice is a string, so any price arithmetic must parse it first.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class TariffBean
    {
        public string Description { get; set; }
        public string Unity { get; set; }
        public string UnityPrice { get; set; }
        public string TariffNumber { get; set; }
        public string Type { get; set; }
        public string VoltageCode { get; set; }
    }
}
