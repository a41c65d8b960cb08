/*
 * One message record. SendDate is a non-nullable DateTime, so an unset instance reports
 * DateTime.MinValue, while Treated and the remaining fields are strings.
 */
using System;

namespace CalreRio.Portals.Data.DataTypes
{
    public class MessagesBean
    {
        public string ID { get; set; }
        public System.DateTime SendDate { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public string Treated { get; set; }
        public string MotiveRejection { get; set; }
        public string Bar { get; set; }
        public string MessageEntitySource { get; set; }
        public string TypeId { get; set; }
    }
}
