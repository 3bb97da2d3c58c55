/*
 * Holds one invoice row from View_Invoice_Info: its number, type code with title, amount and
 * STATUS, the serial it belongs to, and user, agent and operator numbers with their names.
 */
using System;

namespace OBUCare.Core.Models
{
    public class View_Invoice_Info
    {
        public long ID { get; set; }
        public string INVOICE_NO { get; set; }
        public int? INVOICE_TYPE { get; set; }
        public string INVOICE_TYPE_Title { get; set; }
        public decimal? AMOUNT { get; set; }
        /// <summary>
        /// INCOICE_TIME is a non-nullable DateTime, so any row read into this type must supply that
        /// column.
        /// </summary>
        public DateTime INCOICE_TIME { get; set; }
        public string REMARK { get; set; }
        public int STATUS { get; set; }
        public long? SERIAL_ID { get; set; }
        public string SERIAL_NO { get; set; }
        public string USER_NO { get; set; }
        public string USER_NAME { get; set; }
        public string AGENT_NO { get; set; }
        public string AGENT_NAME { get; set; }
        public string OPERATOR_NO { get; set; }
        public string OPERATOR_NAME { get; set; }
    }
}
