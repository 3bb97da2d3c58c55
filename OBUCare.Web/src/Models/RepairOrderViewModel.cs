using OBUCare.Core.Models;

namespace OBUCare.Web.Models
{
    /// <summary>
    /// An order copied for the preview page, with the texts of its agent, repair type and status.
    /// </summary>
    public class RepairOrderViewModel
    {
        public RepairOrderViewModel(REPAIR_ORDERS order)
        {
            ID = order.ID;
            OBU_NO = order.OBU_NO;
            AGENT_NO = order.AGENT_NO;
            REPAIR_TYPE = order.REPAIR_TYPE;
            STATUS = order.STATUS;
            REPAIR_ORDER_NO = order.REPAIR_ORDER_NO;
            REPORTER = order.REPORTER;
            MOBILE_TEL_NO = order.MOBILE_TEL_NO;
            REPORT_DATE = order.REPORT_DATE;
            SPARE_OBU_NO = order.SPARE_OBU_NO;
            SPARE_OBU_PRICE = order.SPARE_OBU_PRICE;
        }

        public long ID { get; set; }
        public string OBU_NO { get; set; }
        public string AGENT_NO { get; set; }
        public string AGENT_Name { get; set; }
        public int REPAIR_TYPE { get; set; }
        public string REPAIR_TYPE_Text { get; set; }
        public int STATUS { get; set; }
        public string STATUS_Text { get; set; }
        public string REPAIR_ORDER_NO { get; set; }
        public string REPORTER { get; set; }
        public string MOBILE_TEL_NO { get; set; }
        public System.DateTime REPORT_DATE { get; set; }
        public string SPARE_OBU_NO { get; set; }
        public decimal? SPARE_OBU_PRICE { get; set; }
    }

    /// <summary>
    /// A fault of an order (mapped from REPAIR_ORDER_FAULT) with the title of its fault type.
    /// </summary>
    public class RepairOrderFaultViewModel
    {
        public int FAULT_TYPE { get; set; }
        public string FAULT_TYPE_Text { get; set; }
    }
}
