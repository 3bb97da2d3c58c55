using System.Collections.Generic;
using OBUCare.Core.Models;

namespace OBUCare.Web.Models
{
    /// <summary>
    /// An order with its repair type, quoted repair fees and fee adjustments, as the details and collect pages show it.
    /// </summary>
    public class UserReceiveObuInfo
    {
        public View_RepariOrders RepairOrder { get; set; }
        public REPAIR_TYPE RepairType { get; set; }
        public List<RepairFeeModel> RepairFeeModel { get; set; }
        public List<REPAIR_ORDER_ADJUST> RepairFeeAdjust { get; set; }
        public List<REPAIR_ORDER_ADJUST> ServiceFeeAdjust { get; set; }
    }
}
