/*
 * Mapper.Map fills this from View_RepariOrders. Each member whose name matches a View_RepariOrders
 * property is copied, widening DateTime to DateTime? and int to int?. REMARK and TRANSAFER_BILL_ID
 * are skipped by the map, so they stay null until set. Every value member is nullable, so an unset
 * member reads as null rather than as zero or a default date.
 */
using System;

namespace OBUCare.Web.Models
{
    /// <summary>
    /// A repair order on a transfer bill: the View_RepariOrders columns that TransferController selects,
    /// with the detail's REMARK and TRANSAFER_BILL_ID (spelt as the column is).
    /// </summary>
    public class TransferBillDetailViewModel
    {
        public long ID { get; set; }
        public string REPAIR_ORDER_NO { get; set; }
        public string OBU_NO { get; set; }
        public string USER_NO { get; set; }
        public string USER_NAME { get; set; }
        public string SUPPLIER { get; set; }
        public string SPEC_NAME { get; set; }
        public DateTime? REGISTER_DATE { get; set; }
        public string REPORTER { get; set; }
        public string TEL_NO { get; set; }
        public string MOBILE_TEL_NO { get; set; }
        public decimal? MAX_PRICE { get; set; }
        public string AGENT_NO { get; set; }
        public string AGENT_NAME { get; set; }
        public string CLIENT_IP { get; set; }
        /// <summary>
        /// CLIENT_IP, FACE_STATUS, FACE_STATUSTitle, IS_FREE, IsFreeTitle and IsNeedSPARE_OBU have
        /// no same-named View_RepariOrders member, so the map leaves them null.
        /// </summary>
        public bool? FACE_STATUS { get; set; }
        public string FACE_STATUSTitle { get; set; }
        public int? REPAIR_TYPE { get; set; }
        public string REPAIR_TYPE_Title { get; set; }
        public string REPAIRED_COMMENT { get; set; }
        public bool? IS_FREE { get; set; }
        public string IsFreeTitle { get; set; }
        public string IsNeedSPARE_OBU { get; set; }
        public string SPARE_OBU_NO { get; set; }
        public decimal? SPARE_OBU_PRICE { get; set; }
        /// <summary>
        /// SPARE_OBU_ISSUE_DATE and CURRENT_HANDLER also have no View_RepariOrders counterpart and
        /// stay null after mapping.
        /// </summary>
        public DateTime? SPARE_OBU_ISSUE_DATE { get; set; }
        /// <summary>
        /// STATUS arrives as int? from the view's int, with StatusTitle copied beside it;
        /// CONFIRM_REPAIRED and its title work the same way.
        /// </summary>
        public int? STATUS { get; set; }
        public string StatusTitle { get; set; }
        public string CURRENT_HANDLER { get; set; }
        public int? CONFIRM_REPAIRED { get; set; }
        public string CONFIRM_REPAIRED_Title { get; set; }
        public int? DISPOSE_TYPE { get; set; }
        /// <summary>
        /// DISPOSE_TYPE_Title, FINISHED_DATE, GET_BACK_DATE, the IS_RETURNED_SPARE_OBU pair and
        /// RETURNED_COMMENT receive nothing from View_RepariOrders.
        /// </summary>
        public string DISPOSE_TYPE_Title { get; set; }
        public DateTime? FINISHED_DATE { get; set; }
        public DateTime? GET_BACK_DATE { get; set; }
        public bool? IS_RETURNED_SPARE_OBU { get; set; }
        public string IS_RETURNED_SPARE_OBU_Title { get; set; }
        public string RETURNED_COMMENT { get; set; }
        /// <summary>
        /// CREATED_BY, CreatedByName, MODIFY_BY and ModifyByName are absent from View_RepariOrders
        /// as well. Of this group only CREATED_DATE and MODIFY_DATE arrive through the map.
        /// </summary>
        public string CREATED_BY { get; set; }
        public string CreatedByName { get; set; }
        public DateTime? CREATED_DATE { get; set; }
        public string MODIFY_BY { get; set; }
        public string ModifyByName { get; set; }
        public DateTime? MODIFY_DATE { get; set; }
        public string SUPPLIER_ShortName { get; set; }
        public string VEHICLE_PLATE_NO { get; set; }
        public string REMARK { get; set; }
        public long? TRANSAFER_BILL_ID { get; set; }
    }
}
