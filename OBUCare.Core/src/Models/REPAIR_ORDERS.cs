/*
 * Holds one repair order: the OBU and vehicle, who reported it and when, the spare OBU fields, the
 * status codes, and copies of supplier and spec names beside their ids. Its long ID is what
 * REPAIR_ORDER_ADJUST, REPAIR_ORDER_FAULT, REPAIR_ORDER_TRACKING, SENT_OUT_MESSAGE and
 * TRANSFER_BILL_DETAIL carry as REPAIR_ORDER_ID.
 */
using System;

namespace OBUCare.Core.Models
{
    public class REPAIR_ORDERS
    {
        public long ID { get; set; }
        public string REPAIR_ORDER_NO { get; set; }
        public string OBU_NO { get; set; }
        public string USER_NO { get; set; }
        public string OWNER_NAME { get; set; }
        public string VEHICLE_PLATE_NO { get; set; }
        /// <summary>
        /// VEHICLE_CLASS is a nullable short here, while View_OBU_Info holds it as a non-nullable
        /// short.
        /// </summary>
        public short? VEHICLE_CLASS { get; set; }
        public DateTime REGISTER_DATE { get; set; }
        public DateTime REPORT_DATE { get; set; }
        public string REPORTER { get; set; }
        public string TEL_NO { get; set; }
        public string MOBILE_TEL_NO { get; set; }
        public decimal? MAX_PRICE { get; set; }
        public string AGENT_NO { get; set; }
        public string CLIENT_IP { get; set; }
        public bool FACE_STATUS { get; set; }
        public int REPAIR_TYPE { get; set; }
        public string REPAIRED_COMMENT { get; set; }
        public string SPARE_OBU_NO { get; set; }
        public decimal? SPARE_OBU_PRICE { get; set; }
        public DateTime? SPARE_OBU_ISSUE_DATE { get; set; }
        /// <summary>
        /// STATUS and CONFIRM_REPAIRED are int codes; View_RepariOrders reads their texts as
        /// StatusTitle and CONFIRM_REPAIRED_Title.
        /// </summary>
        public int STATUS { get; set; }
        public string CURRENT_HANDLER { get; set; }
        public int CONFIRM_REPAIRED { get; set; }
        public int DISPOSE_TYPE { get; set; }
        public bool IS_RETURNED_SPARE_OBU { get; set; }
        public string RETURNED_COMMENT { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string MODIFY_BY { get; set; }
        public DateTime MODIFY_DATE { get; set; }
        public string SUPPLIER { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public int SPEC_ID { get; set; }
        public int ORDER_TYPE { get; set; }
    }
}
