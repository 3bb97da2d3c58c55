/*
 * Reads repair orders with user, agent, supplier and vehicle-class names and title texts beside
 * their codes, keyed on ID by View_RepariOrdersMap. At application start AutoMapper maps it to
 * TransferBillDetailViewModel, copying every member of the same name.
 */
using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// Row of the View_RepariOrders view (name spelt as the view is); also read with SELECT *.
    /// </summary>
    public class View_RepariOrders
    {
        public long ID { get; set; }
        public string REPAIR_ORDER_NO { get; set; }
        public string OBU_NO { get; set; }
        public string USER_NO { get; set; }
        public string USER_NAME { get; set; }
        public string OWNER_NAME { get; set; }
        public string SUPPLIER { get; set; }
        /// <summary>
        /// SUPPLIERS_ID is a nullable int, while REPAIR_ORDERS.SUPPLIER_ID is not.
        /// </summary>
        public int? SUPPLIERS_ID { get; set; }
        public string SUPPLIER_ShortName { get; set; }
        public string SPEC_NAME { get; set; }
        /// <summary>
        /// REGISTER_DATE is non-nullable here, so when mapped it always fills the view model's
        /// DateTime? with a value.
        /// </summary>
        public DateTime REGISTER_DATE { get; set; }
        public DateTime REPORT_DATE { get; set; }
        public string MOBILE_TEL_NO { get; set; }
        public string REPORTER { get; set; }
        public string TEL_NO { get; set; }
        public decimal? MAX_PRICE { get; set; }
        public decimal? SPARE_OBU_PRICE { get; set; }
        public string REPAIR_TYPE_Title { get; set; }
        public string REPAIRED_COMMENT { get; set; }
        public string AGENT_NO { get; set; }
        public string AGENT_NAME { get; set; }
        public int REPAIR_TYPE { get; set; }
        public int STATUS { get; set; }
        public string StatusTitle { get; set; }
        public int CONFIRM_REPAIRED { get; set; }
        public string CONFIRM_REPAIRED_Title { get; set; }
        public int DISPOSE_TYPE { get; set; }
        public string SPARE_OBU_NO { get; set; }
        /// <summary>
        /// VEHICLE_CLASS stays a nullable short, matching REPAIR_ORDERS.
        /// </summary>
        public short? VEHICLE_CLASS { get; set; }
        public string VEHICLE_CLASS_NAME { get; set; }
        public string VEHICLE_PLATE_NO { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public DateTime MODIFY_DATE { get; set; }
    }
}
