using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// One business log row. The table's STATUS column is left out on purpose: the log queries
    /// select exactly these columns.
    /// </summary>
    public class OPERATION_CARE_LOGS
    {
        public long ID { get; set; }
        public int OPERATION_KIND { get; set; }
        public long POS_ID { get; set; }
        public string OPERATOR_NO { get; set; }
        public long OPERATION_ID { get; set; }
        public string OBU_NO { get; set; }
        public decimal? AMOUNT { get; set; }
        public string USER_NO { get; set; }
        public DateTime RECORD_TIME { get; set; }
        public string CLIENT_IP { get; set; }
        public string REMARK { get; set; }
    }
}
