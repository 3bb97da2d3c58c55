/*
 * Holds a PRINT_LIST row that refers to a serial by its numeric SERIAL_ID, with print time,
 * operator, agent, user and remark.
 */
using System;

namespace OBUCare.Core.Models
{
    public class PRINT_LIST
    {
        public long ID { get; set; }
        public long SERIAL_ID { get; set; }
        public DateTime PRINT_TIME { get; set; }
        public string OPERATOR_NO { get; set; }
        public string AGENT_NO { get; set; }
        public string USER_NO { get; set; }
        public string REMARK { get; set; }
    }
}
