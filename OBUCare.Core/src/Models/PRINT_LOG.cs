/*
 * Holds a PRINT_LOG row that names the serial by its SERIAL_NO string rather than an id. It also
 * records operator, agent, client IP, user, remark, creation date and an int STATUS.
 */
using System;

namespace OBUCare.Core.Models
{
    public class PRINT_LOG
    {
        public long ID { get; set; }
        public string SERIAL_NO { get; set; }
        public string OPERATOR_NO { get; set; }
        public string AGENT_NO { get; set; }
        public string CLIENT_IP { get; set; }
        public string USER_NO { get; set; }
        public string REMARK { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public int STATUS { get; set; }
    }
}
