using System.Linq;
using System.Web.Mvc;
using OBUCare.Core.BL;
using OBUCare.Core.Common;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Models;
using OBUCare.Web.Infrastructure;
using OBUCare.Web.Models;

namespace OBUCare.Web.Controllers
{
    /// <summary>
    /// Hands a repaired OBU back to its customer (model UserReceiveObuInfo).
    /// </summary>
    public class UserReceiveObuController : Controller
    {
        OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        OBU_CAREContext db = new OBU_CAREContext();

        /// <summary>
        /// The order (by id, or by its order number) with its repair type, quoted fees and adjustments.
        /// </summary>
        public ActionResult Index(long? id, string orderNo)
        {
            if (!id.HasValue && !Utility.IsNullOrEmpty(orderNo))
            {
                var order = obuMgr.getRepairOrderBy("", orderNo);
                if (order != null) id = order.ID;
            }
            var repairOrder = id.HasValue ? db.View_RepariOrders.Find(id.Value) : null;
            if (repairOrder == null)
                return View();
            var parts = db.PARTS_TYPE.ToList();
            return View(new UserReceiveObuInfo
            {
                RepairOrder = repairOrder,
                RepairType = obuMgr.getRepairTypeValueBy(repairOrder.REPAIR_TYPE),
                RepairFeeModel = obuMgr.getRepairFee(id.Value).ToList().Select(p => new RepairFeeModel { RepairPrice = p, PartsType = parts.FirstOrDefault(t => t.ID == p.FAULT_PARTS) }).ToList(),
                RepairFeeAdjust = obuMgr.getRepairFeeAdjust(id.Value, AdjustType.RepairPrice).ToList(),
                ServiceFeeAdjust = obuMgr.getRepairFeeAdjust(id.Value, AdjustType.ServicePrice).ToList()
            });
        }

        /// <summary>
        /// Closes the order as picked up, logs its fees and the deposit return, then goes to the customer's serial page.
        /// </summary>
        [HttpPost]
        public ActionResult GetObuBack(long id, bool returnSpareObu, string spareObuRemark, decimal? repairFee, decimal serviceFee, decimal serviceFeeAjust, string serviceFeeRemark)
        {
            obuMgr.GetObuBack(id, returnSpareObu, spareObuRemark, repairFee, serviceFee, serviceFeeAjust, serviceFeeRemark, UIUtility.GetCurrentUser());
            return Redirect("/Transaction/Index/?orderUserNo=" + Url.Encode(obuMgr.GetRepairOrder(id).USER_NO.Trim()));
        }
    }
}
