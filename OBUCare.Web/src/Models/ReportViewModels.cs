using System;

namespace OBUCare.Web.Models
{
    /// <summary>
    /// Row of ReportController.getList: repair prices per supplier.
    /// </summary>
    public class SupplierPriceViewModel
    {
        public int SUPPLIER_ID { get; set; }
        public string SHORTNAME { get; set; }
        public decimal? MIN_PRICE { get; set; }
        public decimal? MAX_PRICE { get; set; }
        public decimal? AVG_PRICE { get; set; }
        public decimal? SUM_PRICE { get; set; }
        public int SUM_COUNT { get; set; }
    }

    /// <summary>
    /// Row of the supplier repair settlement report, filled by hand in ReportController.getResult.
    /// </summary>
    public class SupplierRepairViewModel
    {
        public string agentName { get; set; }
        public string shortName { get; set; }
        public string specName { get; set; }
        public string obuNO { get; set; }
        public string faultRemark { get; set; }
        public decimal sumPrice { get; set; }
    }

    /// <summary>
    /// Row of ReportController.getSupplierRepairTime: orders and average repair days per supplier.
    /// </summary>
    public class RepairTimeViewModel
    {
        public string SHORTNAME { get; set; }
        public int SUM_ORDER { get; set; }
        public int AVG_DAY { get; set; }
    }

    /// <summary>
    /// Row of ReportController.getRepairDetail: an order and the days it is over the allowed repair time.
    /// </summary>
    public class RepairTimeDetailModel
    {
        public string AGENT_NAME { get; set; }
        public string OBU_NO { get; set; }
        public string SHORTNAME { get; set; }
        public string CURRENT_STATUS { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public int REPAIR_DAYS { get; set; }
    }

    /// <summary>
    /// Row of ReportController.GetObuChange: how many tags of a supplier and model were replaced once, twice, ...
    /// (property names are the SQL's column aliases).
    /// </summary>
    public class ObuChangeStatisticsViewModel
    {
        public string 厂商 { get; set; }
        public string 型号 { get; set; }
        public int 更换一次 { get; set; }
        public int 更换两次 { get; set; }
        public int 更换三次 { get; set; }
        public int 更换四次以上 { get; set; }
    }

    /// <summary>
    /// Row of ReportController.GetObuHistoryInfo: one issue operation or repair order in a tag's history.
    /// </summary>
    public class View_ObuHistoryInfo
    {
        public long ID { get; set; }
        public string ObuNo { get; set; }
        public string UserNo { get; set; }
        public string UserName { get; set; }
        public string CarNo { get; set; }
        public string OperationType { get; set; }
        public string ObuNoOld { get; set; }
        public DateTime OperationTime { get; set; }
        public string AgentName { get; set; }
        public string Operator { get; set; }
    }
}
