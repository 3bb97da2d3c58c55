/*
 * Reads a transaction log row, identified by TLogID, with its serial, user, operation kind and
 * title, amount, fund text and remark. It also carries the agent's number, type and name, and a
 * non-nullable STATUS.
 */
using System;

namespace OBUCare.Core.Models
{
    public class View_Transaction_Serial_Info
    {
        public long TLogID { get; set; }
        public long? SERIAL_ID { get; set; }
        public string SERIAL_NO { get; set; }
        public string USER_NO { get; set; }
        public string USER_NAME { get; set; }
        public int? OPERATION_KIND { get; set; }
        public string OPERATION_KIND_Title { get; set; }
        public decimal? AMOUNT { get; set; }
        public string FUNDINFO { get; set; }
        public string FUND_REMARK { get; set; }
        public DateTime? RECORD_TIME { get; set; }
        /// <summary>
        /// The tLogOperator pair and the SERIAL_log_Operator pair are separate columns and need not
        /// name the same operator.
        /// </summary>
        public string tLogOperator { get; set; }
        public string tLogOperatorName { get; set; }
        public string SERIAL_log_Operator { get; set; }
        public string SERIAL_log_OperatorName { get; set; }
        public string AGENT_NO { get; set; }
        public string AGENT_TYPE_NO { get; set; }
        public string AGENT_NAME { get; set; }
        public int STATUS { get; set; }
    }
}
