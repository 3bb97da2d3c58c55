/*
 * Holds a transfer bill header: its number, TRANSFER_TYPE, FROM and TO parties, operator, STATUS,
 * delete remark and audit fields. TRANSFER_BILL_DETAIL rows point to its long ID.
 */
using System;

namespace OBUCare.Core.Models
{
    public class TRANSFER_BILLS
    {
        public long ID { get; set; }
        public string TRANSFER_BILL_NO { get; set; }
        public int? TRANSFER_TYPE { get; set; }
        public string TRANSFER_FROM { get; set; }
        public string TRANSFER_TO { get; set; }
        /// <summary>
        /// TRANSFER_DATE, SEND_DATE and CONFIRM_DATE are nullable, unlike the audit dates, so each
        /// stays null until it is set.
        /// </summary>
        public DateTime? TRANSFER_DATE { get; set; }
        public DateTime? SEND_DATE { get; set; }
        public DateTime? CONFIRM_DATE { get; set; }
        public string OPERATOR_NO { get; set; }
        public int STATUS { get; set; }
        public string DeleteRemark { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string MODIFY_BY { get; set; }
        public DateTime MODIFY_DATE { get; set; }
    }
}
