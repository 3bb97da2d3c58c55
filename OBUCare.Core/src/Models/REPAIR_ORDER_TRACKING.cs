/*
 * Logs a REPAIR_ORDER_Status for the order named by REPAIR_ORDER_ID, with the operator number,
 * creation time and a remark.
 */
using System;

namespace OBUCare.Core.Models
{
    public class REPAIR_ORDER_TRACKING
    {
        public long ID { get; set; }
        public long REPAIR_ORDER_ID { get; set; }
        public int REPAIR_ORDER_Status { get; set; }
        public string Operator_NO { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string REMARK { get; set; }
    }
}
