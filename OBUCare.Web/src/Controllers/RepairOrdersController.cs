/*
 * Serves the repair-order screens for OBU tags: it creates orders through three entry forms, edits
 * and deletes them, moves groups of orders through workflow steps, and feeds the grids, dropdowns
 * and print view. Entity reads and simple writes go through the db context, while agent and
 * registration lookups go through rptDB. Workflow changes and order creation are handed to
 * OBUCareOrderMgr. Searches travel as SQL where-fragments: List and Search hand the page a
 * fragment wrapped by UIUtility.KeepSql, and ListSqlItems passes incoming fragments through
 * UIUtility.KeptSql, adds agent and creator limits, and queries the order view. Fault checkboxes
 * posted as "orderFault<code>" fields are turned into fault rows by getFaultInfos before an order
 * is saved or altered.
 */
using AutoMapper;
using OBUCare.Core.BL;
using OBUCare.Core.Common;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Models;
using OBUCare.Web.Infrastructure;
using OBUCare.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Telerik.Web.Mvc;
using log4net;

namespace OBUCare.Web.Controllers
{
    /// <summary>
    /// MVC creates one controller per request, so the contexts and managers built by the field
    /// initializers live for a single request and are released together in Dispose.
    /// </summary>
    public class RepairOrdersController : Controller
    {
        /// <summary>
        /// The entity context used for direct reads and for the simple Create, Edit and
        /// DeleteConfirmed writes.
        /// </summary>
        private OBU_CAREContext db = new OBU_CAREContext();
        /// <summary>
        /// A second context used only for agent client-IP lookups and OBU registration dates.
        /// </summary>
        private ISSUE_RPTContext rptDB = new ISSUE_RPTContext();
        /// <summary>
        /// The manager that carries order creation, alteration, deletion, searching and every
        /// workflow step; the controller mostly prepares arguments for it.
        /// </summary>
        private OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        private UserMgr uMgr = new UserMgr();
        private ConfigMgr configMgr = new ConfigMgr();
       
        public ActionResult ParentPage()
        {
            return View();
        }
      
        /// <summary>
        /// Builds the detail page from several sources: tracking rows, the first price row's back
        /// date, the view row with its fees and adjustments, and the fault titles joined into one
        /// remark.
        /// </summary>
        public ActionResult RepairOrderDetails(int id = 0)
        {
            var RepairOrderDetailsView = new RepairDetailsViewModel();

            // Tracking rows are sorted oldest first, so the view shows the order's history in the
            // sequence it happened.
            RepairOrderDetailsView.OrderTracking = db.REPAIR_ORDER_TRACKING.Where(c => c.REPAIR_ORDER_ID == id).OrderBy(c => c.CREATED_DATE).ToArray();

            UserReceiveObuController urObu = new UserReceiveObuController();
            // Only the first price row is read, and only its BACK_DATE; when no price row exists
            // BackDate keeps its default.
            var orderPrice = db.REPAIR_ORDER_PRICE.Where(c => c.REPAIR_ORDER_ID == id).ToList().FirstOrDefault();
            if (orderPrice != null)
                RepairOrderDetailsView.BackDate  = orderPrice.BACK_DATE;

            // 设置查询参数
            string strWhere = " 1=1 ";
            // The ID condition is appended only for a positive id; otherwise the where-fragment
            // stays " 1=1 ".
            if (id > 0)
            {
                strWhere += " AND ID=" + id;
            }

            View_RepariOrders repairOrder = null;
            IEnumerable<View_RepariOrders> list = obuMgr.GetRepairOrders(strWhere);
            if (list != null && list.Count() > 0)
                repairOrder = list.FirstOrDefault();

            OPERATOR currentOporator = UIUtility.GetCurrentUser();
            if (repairOrder != null)
            {
                // IsOneRepair is true only when the order's status equals the numeric value of
                // RepairOrderStatus.OneRepair; the view gets the one-repair fee alongside it.
                ViewBag.IsOneRepair = repairOrder.STATUS == Utility.ToInt(RepairOrderStatus.OneRepair).Value;
                ViewBag.OnePay = obuMgr.GetOneRepairPay();

                // All parts types are loaded once, so each fee row below is matched in memory
                // instead of through one query per fee.
                var partsTypes = db.PARTS_TYPE.ToList();
                var repairType = obuMgr.getRepairTypeValueBy(repairOrder.REPAIR_TYPE);

                var allRepairFee = obuMgr.getRepairFee(repairOrder.ID);
                var obuRepairFee = new List<RepairFeeModel>();
                foreach (var item in allRepairFee)
                {
                    // A fee whose FAULT_PARTS matches no parts type still gets a model, with
                    // PartsType left null.
                    var partsType = partsTypes.Where(parts => parts.ID == item.FAULT_PARTS).FirstOrDefault();
                    var newRepairFee = new RepairFeeModel
                    {
                        RepairPrice = item,
                        PartsType = partsType,
                    };
                    obuRepairFee.Add(newRepairFee);
                }

                // Adjustments are fetched twice, once per AdjustType, so repair-price and
                // service-price adjustments reach the view as separate lists.
                var repairFeeAdjust = obuMgr.getRepairFeeAdjust(repairOrder.ID, AdjustType.RepairPrice).ToList();
                var serviceFeeAdjust = obuMgr.getRepairFeeAdjust(repairOrder.ID, AdjustType.ServicePrice).ToList();
                var obuInfo = new UserReceiveObuInfo
                {
                    RepairOrder = repairOrder,
                    RepairType = repairType,
                    RepairFeeModel = obuRepairFee,
                    RepairFeeAdjust = repairFeeAdjust,
                    ServiceFeeAdjust = serviceFeeAdjust
                };
                RepairOrderDetailsView.ObuInfo = obuInfo;
                                
            }

            // Fault codes are turned into titles from the "FaultType" dictionary and joined with
            // "、"; for example, two faults titled X and Y build "X、Y、" and the trailing separator
            // is cut to give "X、Y".
            var repairOrderFault = db.REPAIR_ORDER_FAULT.Where( c => c.REPAIR_ORDER_ID == id ).ToList();
            var faultTxt = "";
            foreach( var fault in repairOrderFault )
            {
                var faultType = fault.FAULT_TYPE.ToString();
                // One dictionary query per fault; DICT_CODE is stored as text, so the numeric
                // fault type is converted to its string form before comparing.
                var faultValue = db.DICT_TYPE_VALUE.Include("DICT_TYPE")
                    .Where(i => i.DICT_TYPE.TYPE_CODE == "FaultType"
                        && i.DICT_CODE == faultType)
                    .FirstOrDefault();
                // A fault code with no dictionary entry is silently left out of the joined text.
                if (faultValue != null)
                    faultTxt += faultValue.DICT_TITLE.ToString() + "、";
            }
            // With no matched faults the text stays empty and RepairFaultRemark is not set, which
            // also avoids calling Substring with a length of -1.
            if(faultTxt!="")
                RepairOrderDetailsView.RepairFaultRemark = faultTxt.Substring(0, faultTxt.Length - 1);

            if (RepairOrderDetailsView == null)
            {
                return HttpNotFound();
            }
            return View("RepairOrderDetails", RepairOrderDetailsView);
        }

        //
        // GET: /RepairOrders/Create

        public ActionResult Create()
        {
            return View();
        } 

        //
        // POST: /RepairOrders/Create

        [HttpPost]
        public ActionResult Create(REPAIR_ORDERS repair_orders)
        {
            // The posted entity is saved unchanged; Index then redirects to NewOrder.
            if (ModelState.IsValid)
            {
                db.REPAIR_ORDERS.Add(repair_orders);
                db.SaveChanges();                
                return RedirectToAction("Index");  
            }
            return View(repair_orders);
        }
        
        //
        // GET: /RepairOrders/Edit/5

        public ActionResult Edit(long id = 0)
        {
            // Find looks the order up by primary key; an unknown id yields a 404.
            REPAIR_ORDERS repair_orders = db.REPAIR_ORDERS.Find(id);
            if (repair_orders == null)
            {
                return HttpNotFound();
            }
            return View(repair_orders);
        }

        //
        // POST: /RepairOrders/Edit/5

        [HttpPost]
        public ActionResult Edit(REPAIR_ORDERS repair_orders)
        {
            if (ModelState.IsValid)
            {
                // Marking the whole entity Modified makes SaveChanges write every mapped column
                // from the posted values, so fields missing from the form are written with their
                // defaults.
                db.Entry(repair_orders).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(repair_orders);
        }

        //
        // GET: /RepairOrders/Delete/5

        public ActionResult Delete(long id = 0)
        {
            REPAIR_ORDERS repair_orders = db.REPAIR_ORDERS.Find(id);
            if (repair_orders == null)
            {
                return HttpNotFound();
            }
            return View(repair_orders);
        }

        /// <summary>
        /// Removal is delegated to the manager with the operator's number and agent; every outcome,
        /// including any exception, is reported to the page as JSON with success and msg.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteData(string ID, string Remark)
        {
            try
            {
                var repairOrders = db.REPAIR_ORDERS.Find(Utility.ToLong(ID));
                // Relies on the numeric order of RepairOrderStatus: any order at or beyond
                // ConfirmWhetherToRepair is refused, with OneRepair the single status still
                // allowed through.
                if (repairOrders != null && repairOrders.STATUS >= Utility.ToInt(RepairOrderStatus.ConfirmWhetherToRepair) && repairOrders.STATUS != Utility.ToInt(RepairOrderStatus.OneRepair))
                {
                    return Json(new { success = false, msg = "该标签已退回维修组，不允许删除" });
                }
                int repairOrderId;
                // The id is parsed twice: as a long for the lookup above and as an int for the
                // manager calls, so a value beyond int range is refused here with the non-integer
                // message.
                if (int.TryParse(ID, out repairOrderId))
                {
                    // The other-repair and invoice notes are gathered before DeleteRepair runs, so
                    // they describe the state before deletion and are appended to the success
                    // message.
                    string txtMsg = "", whetherChangeMsg = obuMgr.GetOtherRepair(repairOrderId);
                    string InvoicMsg;
                    if (obuMgr.GetOtherInvoice(obuMgr.GetOperationIdByRepairId(repairOrderId)) == false)
                    {
                        InvoicMsg = "";
                    }
                    else
                    {
                        InvoicMsg = "此维修单的发票涉及其他业务流水，请重新提交其他流水的发票信息";
                    }
                    // txtMsg is passed by reference so DeleteRepair can return its failure reason,
                    // which goes into the failure message.
                    if (obuMgr.DeleteRepair(repairOrderId, Remark, UIUtility.GetCurrentUser().OPERATOR_NO, UIUtility.GetCurrentUser().AgentNo, ref txtMsg))
                    {
                        return Json(new { success = true, msg = "删除成功" + whetherChangeMsg + InvoicMsg });
                    }
                    return Json(new { success = false, msg = "删除失败：" + txtMsg });
                }
                return Json(new { success = false, msg = "删除失败，ID为非整数" });
            }
            catch (Exception)
            {
                // Any exception from the lookups or the deletion is turned into a generic message,
                // and its details are not returned.
                return Json(new { success = false, msg = "未知错误，请联系管理员" });
            }
        }

        //
        // POST: /RepairOrders/Delete/5

        [HttpPost, ActionName("Delete")]
        [GridAction]
        public ActionResult DeleteConfirmed(long id)
        {
            // The row is not removed: REPAIR_TYPE is set to -1 and saved, and the grid is rebuilt.
            REPAIR_ORDERS repair_orders = db.REPAIR_ORDERS.Find(id);
            repair_orders.REPAIR_TYPE = -1;
            db.SaveChanges();

            IEnumerable<View_RepariOrders> repairorderList = obuMgr.GetRepairOrders();
            IEnumerable<View_RepariOrders> repairRongliang = null;
            //状态取自列表页的地址(/RepairOrders/List/状态)，本请求地址末尾是维修单ID
            var url = this.HttpContext.Request.UrlReferrer == null ? "" : this.HttpContext.Request.UrlReferrer.AbsolutePath;
            // The status is the last path segment of the referring list page; for example, a
            // referrer path /RepairOrders/List/3 gives "3", and only orders with status 3 are
            // returned.
            int? status = Utility.ToInt(Utility.ToText(url.Substring(url.LastIndexOf("/") + 1)));
            // When no status can be read, the grid gets every order from GetRepairOrders.
            if (status != null)
            {
                repairRongliang = repairorderList.Where( s => s.STATUS.Equals( status ) ).ToList();
            }
            else
            {
                repairRongliang = repairorderList;
            }
            var gridModel = new GridModel( repairRongliang );
            return View( gridModel );

        }

        public ActionResult Index( )
        {
            // Index has no page of its own; it redirects to the transfer form for new orders.
            return RedirectToAction( "NewOrder" );
        }

        /// <summary>
        /// The edit form needs OBU details in the View_OBU_Info shape, so they are copied from the
        /// order view row, and SPEC_ID is taken from the entity.
        /// </summary>
        public ActionResult EditOrder( long id )
        {
            var order = obuMgr.GetRepairOrders( " ID=" + id ).FirstOrDefault();
            var repairOrder = db.REPAIR_ORDERS.Where( m => m.ID == id ).FirstOrDefault();
            var obuInfo = new View_OBU_Info();
            obuInfo.OBU_NO = order.OBU_NO;
            obuInfo.REGISTE_DATE = order.REGISTER_DATE;
            obuInfo.SPEC_ID = repairOrder.SPEC_ID;
            obuInfo.SPEC_NAME = order.SPEC_NAME;
            obuInfo.SUPPLIER_ShortName = order.SUPPLIER;
            obuInfo.SUPPLIER = order.SUPPLIER;
            obuInfo.SUPPLIERS_ID = order.SUPPLIERS_ID;
            obuInfo.USER_NAME = order.OWNER_NAME;
            obuInfo.USER_NO = order.USER_NO;
            // VEHICLE_CLASS is read through .Value, so this step needs the view row to carry a
            // vehicle class.
            obuInfo.VEHICLE_CLASS = order.VEHICLE_CLASS.Value;
            obuInfo.VEHICLE_CLASS_NAME = order.VEHICLE_CLASS_NAME;
            obuInfo.VEHICLE_PLATE_NO = order.VEHICLE_PLATE_NO;
            
            var obu = new ObuInfo { ObuBaseInfo = obuInfo, OperatorInfo = UIUtility.GetCurrentUser() };
            ViewBag.ObuInfo=obu;


            ViewBag.FaultViewModel = getFaultViewModel();
            ViewBag.RepairTypeViewModel = getRepairType();
            var orderFaults = db.REPAIR_ORDER_FAULT.Where( m => m.REPAIR_ORDER_ID == id );
            var faultTxt = string.Empty;
            var orderFaultReMark = String.Empty;
            var isLocalObu = true;

            // Fault codes are joined with commas for the checkbox state; for example, faults 2 and
            // 7 give "2,7". Only the last non-empty remark is kept, as a single free-text box
            // holds it.
            foreach (var fa in orderFaults)
            {
                faultTxt += fa.FAULT_TYPE + ",";
                if (!Utility.IsNullOrEmpty(fa.REMARK))
                {
                    orderFaultReMark = fa.REMARK;
                }
            }
            if (faultTxt.Length > 0)
            {
                faultTxt = faultTxt.Substring(0, faultTxt.Length - 1);
            }

            // FACE_STATUS is passed to the view as FaceStatus; the true set above is always
            // replaced here.
            isLocalObu = repairOrder.FACE_STATUS;
            ViewBag.FaultTxt = orderFaultReMark;
            ViewBag.FaultType = faultTxt;
            ViewBag.FaceStatus = isLocalObu;

            return View("EditOrder", repairOrder);
        }

        [HttpPost]
        public ActionResult EditOrder(REPAIR_ORDERS repair_orders, string orderFaultReMark, DateTime REPORT_DATE_UI)
        {
            try
            {
                // The report date arrives as a separate REPORT_DATE_UI parameter and overwrites
                // whatever the model binder put in REPORT_DATE.
                repair_orders.REPORT_DATE = REPORT_DATE_UI;

                // The spare OBU issue date is read raw from the form; text that DateTime.Parse
                // can't read throws, and the catch below answers with the failure alert.
                var spare_obu_issue_date = Request["SPARE_OBU_ISSUE_DATE_UI"];
                if (!Utility.IsNullOrEmpty(spare_obu_issue_date))
                {
                    repair_orders.SPARE_OBU_ISSUE_DATE = DateTime.Parse(spare_obu_issue_date);
                }

                if (ModelState.IsValid)
                {
                    OPERATOR currentUser = UIUtility.GetCurrentUser();
                    var orderFaults = getFaultInfos(orderFaultReMark);

                    var agentNo = "";
                    var clientIP = "";
                    // With an Agent field, the client IP comes from that agent's record, falling
                    // back to the current user's CLIENT_IP when rptDB knows no such agent; without
                    // the field, both values stay empty.
                    if (Request["Agent"] != null)
                    {
                        agentNo = Request["Agent"];
                        clientIP = rptDB.GetAgentByNo(agentNo) == null ? currentUser.CLIENT_IP : rptDB.GetAgentByNo(agentNo).ClientIP;
                    }
                    // The manager receives the order, the fault rows rebuilt from the checkboxes,
                    // the operator and the agent details, and applies the change.
                    obuMgr.AlterRepariOrder(repair_orders, orderFaults, currentUser, agentNo, clientIP);
                    // The response is a script block rather than JSON: the page runs it to show an
                    // alert and then goes to the order list.
                    return Content("<Script>alert('修改成功！');window.location.href='/RepairOrders/List/';</Script>");
                }
                else
                {
                    return Content("<Script>alert('修改失败！');</Script>");
                }
            }
            catch(Exception ex)
            {
                string ss = ex.Message;
                return Content("<Script>alert('修改失败!');</Script>");
            }
        }

        #region 新建无基本信息维修单可编辑

        /// <summary>
        /// One action serves both create and edit: a null id renders an empty form that posts back
        /// to NewOrderWithNoBaseInfo, and a given id loads that order and switches the form's
        /// target to EditNewOrderWithNoBaseInfo.
        /// </summary>
        public ActionResult NewOrderWithNoBaseInfo(string id)
        {
            REPAIR_ORDERS order = null;
            var orderFaultReMark = string.Empty;
            var faultTxt = string.Empty;
            ViewBag.FaultViewModel = getFaultViewModel();

            var action = "NewOrderWithNoBaseInfo";

            if (id!=null)
            {
                // All orders are loaded with ToList before filtering, so the Utility.ToLong call
                // inside the predicate runs in memory rather than being translated to SQL.
                order = db.REPAIR_ORDERS.ToList().Where(m => m.ID == Utility.ToLong(id)).FirstOrDefault();
                var orderFaults = db.REPAIR_ORDER_FAULT.Where(s => s.REPAIR_ORDER_ID == order.ID);
                // Builds the same comma-joined fault codes and last non-empty remark as EditOrder,
                // so both edit forms restore their checkboxes the same way.
                foreach (var fa in orderFaults)
                {
                    faultTxt += fa.FAULT_TYPE + ",";
                    if (!Utility.IsNullOrEmpty(fa.REMARK))
                    {
                        orderFaultReMark = fa.REMARK;
                    }
                }
                if (faultTxt.Length > 0)
                {
                    faultTxt = faultTxt.Substring(0, faultTxt.Length - 1);
                }

                action = "EditNewOrderWithNoBaseInfo";
            }

            ViewBag.ActionName = action;
            ViewBag.FaultTxt = orderFaultReMark;
            ViewBag.FaultType = faultTxt;

            ViewBag.RepairTypeViewModel = getRepairType();

            return View(order);
        }

        [HttpPost]
        public ActionResult EditNewOrderWithNoBaseInfo(REPAIR_ORDERS repair_orders, string orderFaultReMark, DateTime REPORT_DATE_UI, DateTime REGISTER_DATE_UI)
        {
            try
            {
                // Both dates come from their own UI parameters and overwrite the bound model
                // values; on this form the register date can be edited because the order has no
                // base OBU data.
                repair_orders.REPORT_DATE = REPORT_DATE_UI;

                repair_orders.REGISTER_DATE = REGISTER_DATE_UI;

                var spare_obu_issue_date = Request["SPARE_OBU_ISSUE_DATE_UI"];
                if (!Utility.IsNullOrEmpty(spare_obu_issue_date))
                {
                    repair_orders.SPARE_OBU_ISSUE_DATE = DateTime.Parse(spare_obu_issue_date);
                }

                // Supplier and Specs carry numeric ids; the matching name is looked up and stored
                // next to the id, and it becomes null when no row has that id. Text that int.Parse
                // can't read ends in the catch.
                var supplierId = Request["Supplier"];
                if (supplierId != null)
                {
                    var id = int.Parse(supplierId);

                    repair_orders.SUPPLIER_ID = id;

                    repair_orders.SUPPLIER = db.SUPPLIERS.Where(m => m.ID == id).Select(m => m.NAME).FirstOrDefault();
                }
                var specsId = Request["Specs"];
                if (specsId != null)
                {
                    var id = int.Parse(specsId);

                    repair_orders.SPEC_ID = id;

                    repair_orders.SPEC_NAME = db.SPECS.Where(m => m.ID == id).Select(m => m.SPEC_NAME).FirstOrDefault();
                }

                if (ModelState.IsValid)
                {
                    OPERATOR currentUser = UIUtility.GetCurrentUser();
                    var orderFaults = getFaultInfos(orderFaultReMark);

                    var agentNo = "";
                    var clientIP = "";
                    if (Request["Agent"] != null)
                    {
                        agentNo = Request["Agent"];
                        clientIP = rptDB.GetAgentByNo(agentNo) == null ? currentUser.CLIENT_IP : rptDB.GetAgentByNo(agentNo).ClientIP;
                    }
                    obuMgr.AlterRepariOrder(repair_orders, orderFaults, currentUser, agentNo, clientIP);
                    return Content("<Script>alert('修改成功！');window.location.href='/RepairOrders/List/';</Script>");
                }
                else
                {
                    // Unlike EditOrder, both failure paths send the browser back to the NewOrder
                    // page after the alert.
                    return Content("<Script>alert('修改失败！');window.location.href='/RepairOrders/NewOrder/';</Script>");
                }
            }
            catch (Exception ex)
            {
                string ss = ex.Message;
                return Content("<Script>alert('修改失败!');window.location.href='/RepairOrders/NewOrder/';</Script>");
            }
        }

        [HttpPost]
        public ActionResult NewOrderWithNoBaseInfo(REPAIR_ORDERS repair_orders, string orderFaultReMark)
        {
            try
            {
                // checkExitObuRepair returns false when the tag already has an order still in
                // progress, so a false result stops creation.
                var exit=checkExitObuRepair(repair_orders.OBU_NO);
                if(!exit)
                    return Json(new { id = -1, userNo = "", success = false, message = "该标签号已有维修单信息，流程未结束，不允许再次录入！" });

                OPERATOR currentUser = UIUtility.GetCurrentUser();

                // A radio value of "0" means no spare device, so any spare price and issue date
                // posted with the form are cleared before saving.
                if (Request["radisNeedSpareObu"] != null && Request["radisNeedSpareObu"].ToString() == "0")
                {
                    repair_orders.SPARE_OBU_PRICE = null;
                    repair_orders.SPARE_OBU_ISSUE_DATE = null;
                }

                string AgentMessage = "";
                // Dates are read from the raw form and set only when present, which leaves the
                // bound values in place when a field is blank.
                var registerDate = Request["REGISTER_DATE_UI"];
                if (!Utility.IsNullOrEmpty(registerDate))
                {
                    repair_orders.REGISTER_DATE = Convert.ToDateTime(registerDate);
                }

                var REPORT_DATE = Request["REPORT_DATE_UI"];
                if (!Utility.IsNullOrEmpty(REPORT_DATE))
                {
                    repair_orders.REPORT_DATE = Convert.ToDateTime(REPORT_DATE);
                }

                var spare_obu_issue_date = Request["SPARE_OBU_ISSUE_DATE_UI"];
                if (!Utility.IsNullOrEmpty(spare_obu_issue_date))
                {
                    repair_orders.SPARE_OBU_ISSUE_DATE = DateTime.Parse(spare_obu_issue_date);
                }

                var supplierId = Request["Supplier"];
                if (supplierId != null)
                {
                    var id = int.Parse(supplierId);

                    repair_orders.SUPPLIER_ID = id;

                    repair_orders.SUPPLIER = db.SUPPLIERS.Where(m => m.ID == id).Select(m => m.NAME).FirstOrDefault();
                }
                var specsId = Request["Specs"];
                if (specsId != null)
                {
                    var id = int.Parse(specsId);

                    repair_orders.SPEC_ID = id;

                    repair_orders.SPEC_NAME = db.SPECS.Where(m => m.ID == id).Select(m => m.SPEC_NAME).FirstOrDefault();
                }

                var agentNo = string.Empty;
                // When AgentNo is posted empty, the Agent field supplies the agent and the
                // operator's own IP is used. Any other value, including a missing field, is looked
                // up to find the agent's client IP.
                if (Request["AgentNo"] == "")
                {
                    agentNo = Request["Agent"];
                    AgentMessage = currentUser.CLIENT_IP;
               
                }
                else
                {
                    agentNo = Request["AgentNo"];
                    AgentMessage = rptDB.GetAgentByNo(agentNo) == null ? currentUser.CLIENT_IP : rptDB.GetAgentByNo(agentNo).ClientIP;

                }

                if (ModelState.IsValid)
                {
                    var orderFaults = getFaultInfos(orderFaultReMark);
                    // The code comment here marks ORDER_TYPE 1 as the type for orders dispatched
                    // by after-sales.
                    repair_orders.ORDER_TYPE = 1;//维修单类型为--售后派发维修

                    obuMgr.NewRepariOrder(repair_orders, orderFaults, currentUser, agentNo, AgentMessage, true, null, null);
                    // The lifted comparison is false for a null SPARE_OBU_PRICE, so only a
                    // positive spare price returns the user number that lets the page move on to
                    // the contract step.
                    if (repair_orders.SPARE_OBU_PRICE > 0)//新建维修单的成功，需要判断是需要补偿设备来决定是否跳转至电子合约编辑页面
                        return Json(new { id = repair_orders.ID, userNo = repair_orders.USER_NO, success = true, message = "" });
                    else
                        return Json(new { id = repair_orders.ID, userNo = "", success = true, message = "" });
                }
                return Json(new { id = -1, userNo = "", success = false, message = "添加失败！" });
            }
            catch (Exception ex)
            {
                // Exceptions are returned as the JSON message with id -1, so the page shows the
                // error text directly.
                return Json(new { id = -1, userNo = "", success = false, message = ex.Message });
            }
        }
        #endregion

        #region 维修单列表

        /// <summary>
        /// Renders the shared Index view and gives it a where-fragment for the chosen status;
        /// without a status the label is the "全部" text and the fragment stays empty.
        /// </summary>
        public ActionResult List(RepairOrderStatus? id)
        {
            ViewBag.RepairOrderStatus = id != null ? Utility.ToText(Utility.ToInt(id)) : "全部";
            ViewData["SupplierShortName"] = new ObuDropDownListHlper().GetSuppliersShortName("全部",true, new[] { new KeyValuePair<string, string>("全部", "全部") });
            var str = "";
            // Some statuses are listed together: choosing Conifrm also shows ReportToAwait, and
            // choosing InformeCustomerToGetBack also shows InformeWithoutCustomerToGetBack. Any
            // other positive status becomes a single equality, for example "STATUS=4" for a status
            // whose value is 4.
            if (id != null && Utility.ToInt(id) > 0)
            {
                if (id == RepairOrderStatus.Conifrm)
                    str = "STATUS IN (" + Utility.ToText(Utility.ToInt(id)) + "," + Utility.ToText(Utility.ToInt(RepairOrderStatus.ReportToAwait)) + ")";
                else if (id == RepairOrderStatus.InformeCustomerToGetBack)
                    str = "STATUS IN (" + Utility.ToText(Utility.ToInt(id)) + "," + Utility.ToText(Utility.ToInt(RepairOrderStatus.InformeWithoutCustomerToGetBack)) + ")";
                else
                    str = "STATUS=" + Utility.ToText(Utility.ToInt(id));
            }
            // The fragment is wrapped by KeepSql before it is handed to the view.
            ViewBag.Sql = UIUtility.KeepSql(str);//searSql
            return View("Index");
        }

        /// <summary>
        /// Grid data source filtered in memory to one exact status; unlike List, it doesn't pair
        /// any statuses.
        /// </summary>
        [GridAction]
        public ActionResult ListItems(RepairOrderStatus? id)
        {
            IEnumerable<View_RepariOrders> repairorderList = obuMgr.GetRepairOrders();
            IEnumerable<View_RepariOrders> repairRongliang = null;
            if (id != null && Utility.ToInt(id) > 0)
            {
                repairRongliang = repairorderList.Where(s => s.STATUS.Equals(Utility.ToInt(id.Value).Value)).ToList();
            }
            else
            {
                repairRongliang = repairorderList;
            }
            var gridModel = new GridModel(repairRongliang);
            return View(gridModel);
        }
        #endregion

        #region 传输新建维修单

        public ActionResult NewOrder()
        {
            ViewBag.FaultViewModel = getFaultViewModel();
            ViewBag.RepairTypeViewModel = getRepairType();

            // The view is given the manager's one-repair fee values, GetOneRepairPay and
            // GetOneRepairPaySup.
            ViewBag.RepairPay = obuMgr.GetOneRepairPay();
            ViewBag.RepairPaySup = obuMgr.GetOneRepairPaySup();
            return View();
        }

        [HttpPost]
        public ActionResult NewOrder(REPAIR_ORDERS repair_orders, string orderFaultReMark)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // A repairTypeRBtn value of "1" means the order goes to repair; any other
                    // value is handled as the user's own repair.
                    var isNeedRepair = Request["repairTypeRBtn"] == "1";
                    var exit = checkExitObuRepair(repair_orders.OBU_NO);
                    if (!exit)
                        return Json(new { id = -1, userNo = "", success = false, message = "该标签号已有维修单信息，流程未结束，不允许再次录入！" });

                    if (Request["radisNeedSpareObu"] != null && Request["radisNeedSpareObu"].ToString() == "0")
                    {
                        repair_orders.SPARE_OBU_PRICE = null;
                        repair_orders.SPARE_OBU_ISSUE_DATE = null;
                    }

                    OPERATOR currentUser = UIUtility.GetCurrentUser();

                    // The type is set from the posted SUPPLIER before any supplier id is resolved
                    // below: 0 when a repair has a supplier, 1 when it has none, and 2 for the
                    // user's own repair. Faults are collected only for repairs.
                    repair_orders.ORDER_TYPE = isNeedRepair ? (repair_orders.SUPPLIER != null ? 0 : 1) : 2;//0、供报单维修 1、售后派发维修 2、用户自修
                    var orderFaults = isNeedRepair ? getFaultInfos(orderFaultReMark) : null;

                    var supplier = Request["Supplier"];
                    var supplierId = Request["SUPPLIER_ID"];
                    var specsId = Request["SPEC_ID"];
                    // Convert.ToInt16 turns a missing field into 0, so the ids start from the
                    // hidden fields and may be replaced by the Supplier and Specs values below.
                    repair_orders.SUPPLIER_ID = Convert.ToInt16(supplierId);
                    repair_orders.SPEC_ID = Convert.ToInt16(specsId);
                    // A leading comma marks the Supplier value as an id rather than a name; for
                    // example, ",12" is trimmed to "12" and gives supplier id 12 with its name
                    // looked up.
                    if (supplier.Contains(','))//先取值看是否前面带逗号，判断是否取的是供应商id值还是供应商名称的值
                    {
                        supplier = supplier.Substring(1);
                        var id = int.Parse(supplier);

                        repair_orders.SUPPLIER_ID = id;

                        repair_orders.SUPPLIER = db.SUPPLIERS.Where(m => m.ID == id).Select(m => m.NAME).FirstOrDefault();
                    }
                    var specs = Request["Specs"];
                    if (specs != null)
                    {
                        var id = int.Parse(specs);

                        repair_orders.SPEC_ID = id;

                        repair_orders.SPEC_NAME = db.SPECS.Where(m => m.ID == id).Select(m => m.SPEC_NAME).FirstOrDefault();
                    }

                    string Agent = "", AgentMessage = "";
                    if (Request["Agent"] != null)
                    {
                        Agent = Request["Agent"];
                        AgentMessage = rptDB.GetAgentByNo(Agent) == null ? currentUser.CLIENT_IP : rptDB.GetAgentByNo(Agent).ClientIP;
                    }

                    // The two one-repair amounts are passed only when their fields exist;
                    // Convert.ToDecimal throws on other text, which the catch returns as the
                    // message.
                    obuMgr.NewRepariOrder(repair_orders, orderFaults, currentUser, Agent, AgentMessage, isNeedRepair
                        , Request["oneRepairPay"] != null ? (decimal?)Convert.ToDecimal(Request["oneRepairPay"]) : null
                        , Request["oneRepairPaySup"] != null ? (decimal?)Convert.ToDecimal(Request["oneRepairPaySup"]) : null);

                    // A user number is returned for self-repair orders as well as for orders with
                    // a spare device, so the page moves on to the follow-up step in both cases.
                    if (repair_orders.SPARE_OBU_PRICE > 0 || !isNeedRepair)//新建维修单的成功，需要判断是需要补偿设备来决定是否跳转至电子合约编辑页面
                        return Json(new { id = repair_orders.ID, userNo = repair_orders.USER_NO, success = true, message = "" });
                    return Json(new { id = repair_orders.ID, userNo = "", success = true, message = "" });
                }
                return Json(new { id = -1, userNo = "", success = false, message = "添加失败！" });
            }
            catch (Exception ex)
            {
                return Json(new { id = -1, userNo = "", success = false, message = ex.Message });
            }
        }
        #endregion

        #region 维修流程
        #region 保存故障码

        /// <summary>
        /// Scans every form key starting with "orderFault" and treats the rest of the key as the
        /// fault code. For example, a checked "orderFault12" becomes a row with FAULT_TYPE 12. With
        /// nothing checked the list is empty.
        /// </summary>
        private IList<REPAIR_ORDER_FAULT> getFaultInfos(string orderFaultReMark)
        {
            var form = this.Request.Form;
            var faults = new List<REPAIR_ORDER_FAULT>();
            // The "other" fault type is read from configuration, and only a fault whose code
            // matches its DICT_CODE receives the free-text remark.
            var otherFault = configMgr.GetTypeValue("FaultType", ConfigMgr.tblFaultType_Other);
            form.AllKeys.Each(k =>
            {
                if (k.StartsWith("orderFault"))
                {
                    // The check state is read through UIUtility.GetCheckBoxValue, so a key that is
                    // present but unchecked adds no row.
                    var checked1 = UIUtility.GetCheckBoxValue(Request, k);
                    if (checked1)
                    {
                        var fault = new REPAIR_ORDER_FAULT();
                        var faultType = Utility.ToInt( k.Replace("orderFault", "")).Value;
                        fault.FAULT_TYPE = faultType;
                        if (faultType.ToString().Equals(otherFault.DICT_CODE))
                            fault.REMARK = orderFaultReMark;
                        faults.Add(fault);
                    }
                }
            });
            return faults;
        }
        #endregion

        #region 预览
        public ActionResult PreviewOrder(long id)
        {
            // The preview model is filled in from lookups: the agent name by agent number, the
            // repair type title, and the fault titles through getFaults.
            var orderInfo = obuMgr.GetRepairOrder(id);
            var repairOrder = new RepairOrderViewModel(orderInfo);
            var obuInfo = this.getObuInfo(repairOrder.OBU_NO);
            repairOrder.AGENT_Name = uMgr.GetAgentInfo(repairOrder.AGENT_NO).AgentName;
            repairOrder.REPAIR_TYPE_Text = obuMgr.getRepairTypeValueBy(repairOrder.REPAIR_TYPE).TITLE;
            ViewBag.FaultViewModel = getFaults(repairOrder.ID);
            return View(repairOrder);
        }
        #endregion
        #region 确认是否维修（维修组）
        [HttpPost]
        public ActionResult ConfirmWhetherToRepair(string strIDs, ConfirmRepairedStatus repair)
        {
            bool success = false;
            string message = null;
            try
            {
                OPERATOR currentUser = UIUtility.GetCurrentUser();
                // IDs arrive as one comma-separated string, and every entry is converted to a long
                // before the manager call; any exception, including a conversion failure, becomes
                // success false with the exception text.
                string[] strTemp = strIDs.Split(',');
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // The manager gets the selected ids, the chosen ConfirmRepairedStatus and the
                // current operator, and its result is returned unchanged as success.
                success = obuMgr.ConfirmWhetherToRepair(selectedIds, repair, UIUtility.GetCurrentUser());
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message });

        }
        #endregion

        #region 通知供应商维修
        [HttpPost]
        public ActionResult InformeSupplierToRepair(string strIDs)
        {
            bool success = false;
            string message = null;
            try
            {
                OPERATOR currentUser = UIUtility.GetCurrentUser();
                string[] strTemp = strIDs.Split(',');
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // Same id-list handling as ConfirmWhetherToRepair; success is the manager's own
                // result.
                success = obuMgr.InformeSupplierToRepair(selectedIds, UIUtility.GetCurrentUser());
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message });
        }

        #endregion

        #region 通知客户取回

        [HttpPost]
        public ActionResult InformeCustomerToGetBack(string strIDs)
        {
            bool success = false;
            string message = null;
            try
            {
                OPERATOR currentUser = UIUtility.GetCurrentUser();
                string[] strTemp = strIDs.Split(',');
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // Same id-list handling; success comes straight from the manager.
                success = obuMgr.InformeCustomerToGetBack(selectedIds, UIUtility.GetCurrentUser());
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message });
        }
        #endregion

        #region 通知客户取回（直接）

        [HttpPost]
        public ActionResult InformeWithoutCustomerToGetBack(string strIDs)
        {
            IList<REPAIR_ORDERS> returnList = new List<REPAIR_ORDERS>();
            bool success = false;
            string message = "";
            try
            {
                OPERATOR currentUser = UIUtility.GetCurrentUser();
                string[] strTemp = strIDs.Split(',');                
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // success is set true whenever the manager call returns without throwing, and the
                // message stays empty on that path.
                returnList = obuMgr.InformeWithoutCustomerToGetBack(selectedIds, UIUtility.GetCurrentUser());
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message });
        }
        #endregion

        #region 联络客户（直接）
        [HttpPost]
        public ActionResult ConnectionWithoutCustomer(string strIDs)
        {
            IList<REPAIR_ORDERS> returnList = null;
            bool success = false;
            string message = "";
            try
            {
                OPERATOR currentUser = UIUtility.GetCurrentUser();
                string[] strTemp = strIDs.Split(',');
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // The manager returns the orders it couldn't submit within 24 hours, and their
                // numbers are listed in the message. For example, two such orders give the prefix
                // followed by "R1；R2；". success stays true even then.
                returnList = obuMgr.ConnectionCustomers(selectedIds, UIUtility.GetCurrentUser());
                success = true;
                if (returnList.Count > 0)
                {
                    message+="以下维修单在24小时以内无法提交：";
                    foreach (REPAIR_ORDERS item in returnList)
                    {
                        message +=item.REPAIR_ORDER_NO+"；";
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message });
        }
        #endregion
     
        #region 结束维修单
        [HttpPost]
        public ActionResult CloseRepariOrder(string strIDs)
        {
            bool success = false;
            string message = null;
            try
            {
                OPERATOR currentUser = UIUtility.GetCurrentUser();
                string[] strTemp = strIDs.Split(',');
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // Same id-list handling; success comes from the manager's close operation.
                success = obuMgr.CloseRepariOrder(selectedIds, UIUtility.GetCurrentUser());
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message });

        }

        /// <summary>
        /// Each entry has the form "&lt;id&gt;-&lt;suffix&gt;" and only the part before the first
        /// '-' is kept; for example, "15-3" becomes 15. An entry without '-' makes Substring throw,
        /// and the catch reports it.
        /// </summary>
        public ActionResult checkChangeValid(string TransferType, string strIDs) 
        {
            bool success = false;
            string message = "";
            try
            {
                string[] strTemp = strIDs.Split(',');
                for (int i = 0; i < strTemp.Length; i++)
                {
                    strTemp[i] = strTemp[i].Substring(0,strTemp[i].IndexOf('-'));
                }
              
                IList<long> selectedIds = Utility.ConvertTo(strTemp, s => Utility.ToLong(s).Value);
                // Answers whether all selected orders share one status; a mismatch gives a message
                // asking the user to choose again.
                success = obuMgr.checkStatusIsSame(selectedIds);
                if (!success)
                    message = "所选中的维修单状态不一致，请重新选择！";
                return Json(new { success = success, message = message });
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }
            return Json(new { success = success, message = message }); 
        }
        
        #endregion
        #endregion

        /// <summary>
        /// Faults are mapped to view models with AutoMapper, then each one gets its title through
        /// one configMgr lookup per fault.
        /// </summary>
        private IEnumerable<RepairOrderFaultViewModel> getFaults(long orderID)
        {
            var faults = obuMgr.GetRepairOrderFaults(orderID);
            var viewModels = faults.Select(f => Mapper.Map<REPAIR_ORDER_FAULT, RepairOrderFaultViewModel>(f)).ToList();
            viewModels.Each(r =>
            {
                r.FAULT_TYPE_Text = configMgr.GetTypeValue(r.FAULT_TYPE).DICT_TITLE;
            });
            return viewModels;
        }

        #region 查询维修单

        private IEnumerable<RepairOrderViewModel> GetRepairOrders()
        {
            // Orders are read newest first and wrapped in view models. The status title comes from
            // the "RepairOrderStatus" dictionary by matching DICT_CODE to the status as text, and
            // a status with no entry keeps its default text.
            var repairOrderList = db.REPAIR_ORDERS.OrderByDescending(item => item.CREATED_DATE);
            var rorder = repairOrderList.ToList().Select(c => new RepairOrderViewModel(c)).ToList();
            var tblStatus = configMgr.GetTypeValues("RepairOrderStatus").ToList();
            rorder.Each(i =>
            {
                var ss = tblStatus.FirstOrDefault(s => s.DICT_CODE.Equals(Utility.ToText(i.STATUS)));
                if (ss != null)
                    i.STATUS_Text = ss.DICT_TITLE;
            });

            return rorder;
        }
        #endregion

        public ActionResult TestCheckBoxList(String[] TestCheckBoxList)
        {
            // Renders the fault checkbox options; the posted array is not read.
            var faults = getFaultViewModel();
            return View(faults);
        }

        private IEnumerable<ExtendedSelectListItem<DICT_TYPE_VALUE>> getFaultViewModel()
        {
            // Each fault dictionary row becomes an option whose value is the row's ID as text and
            // whose text is its title; the whole row travels in ExtendedValue for the view.
            var stutus = configMgr.GetTypeValues("FaultType");
            var viewModels = stutus.Select(s => new ExtendedSelectListItem<DICT_TYPE_VALUE>()
            {
                Value = Utility.ToText(s.ID),
                Text = s.DICT_TITLE,
                ExtendedValue = s,
            }).ToList();
            return viewModels;
        }

        private IEnumerable<ExtendedSelectListItem<REPAIR_TYPE>> getRepairType()
        {
            // Repair types are loaded and then filtered in memory, leaving out those whose status
            // equals DictTypeStatus.DELETED.
            var stutus = db.REPAIR_TYPE.ToList().Where(s => s.STATUS != Utility.ToInt(DictTypeStatus.DELETED).Value);
            var viewModels = stutus.Select(s => new ExtendedSelectListItem<REPAIR_TYPE>()
            {
                Value = Utility.ToText(s.ID),
                Text = s.TITLE,
                ExtendedValue = s,
            }).ToList();
            return viewModels;
        }

        public ActionResult ObuBaseInfoControl(string id)
        {
            var obu = this.getObuInfo(id);
            // The plain string "false" tells the caller that no base information exists for this
            // tag; otherwise the partial view is rendered.
            if (obu.ObuBaseInfo == null)
                return Content("false");
            return PartialView("ObuBaseInfoControl", obu);
        }

        public ActionResult CheckTransferUrl(string obu_no, string id)
        { 
            //Json后台出现Bug 返回请求为HTML类型,Json自动转为了Html导致的问，所以将"true"/"false"设置为转入页面
            string message=string.Empty;
            // "true" is returned only when an order with this id exists and its ORDER_TYPE is 0;
            // every other case, an unknown id included, gives "false".
            var repairOrder = db.REPAIR_ORDERS.ToList().Where(i => i.ID == Utility.ToLong(id)).FirstOrDefault();
            if (repairOrder != null && repairOrder.ORDER_TYPE== 0)
            {
                message = "true";
            }else{
                message = "false";
            }

            return Json(new { message = message });
        }

        /// <summary>
        /// Decides whether the tag can get a new order by looking at all its orders; statuses
        /// Closed, HaveBackTheTransaction, Cancel and OneRepair count as finished.
        /// </summary>
        public ActionResult CheckStatus(string id)
        {
            string message=string.Empty;
                            
                List<REPAIR_ORDERS> order=db.REPAIR_ORDERS.ToList().Where(o=>o.OBU_NO==id).ToList();

                if (order != null && order.Count>0)
                {
                    // "repaired" wins once set: any order in another status fixes the result,
                    // whatever order comes after. For example, statuses [Closed, in progress] give
                    // "success" and then "repaired". A tag with no orders gives "success".
                    order.Each(c =>
                    {
                        if (message != "repaired" && (c.STATUS == Utility.ToInt(RepairOrderStatus.Closed) || c.STATUS == Utility.ToInt(RepairOrderStatus.HaveBackTheTransaction) || c.STATUS == Utility.ToInt(DictTypeStatus.Cancel) ||
                            c.STATUS == Utility.ToInt(RepairOrderStatus.OneRepair)
                            ))
                        {
                            message = "success";
                        }
                        else
                        {
                            message = "repaired";
                        }
                    });

                }
                else
                {
                    message="success";
                }
            

            return Json(new { message = message });
        }

        public ActionResult ObuBaseInfoControlEdit(string id)
        {
            // Same partial as ObuBaseInfoControl but without the empty check, so it always
            // renders.
            var obu = this.getObuInfo(id);
            return PartialView("ObuBaseInfoControl", obu);
        }

        /// <summary>
        /// Fills in the tag's registration date: rptDB's direct date is used first, and otherwise
        /// the date comes from the oldest tag in the user's chain of replaced tags.
        /// </summary>
        private ObuInfo getObuInfo(string obuNo)
        {
            var obu = obuMgr.GetObuInfo(obuNo);
            var registeDate = rptDB.GetRegisteDateByObuNo(obuNo);
            if (registeDate != null)
            {
                if (obu != null) obu.REGISTE_DATE = registeDate;
            }
            else
            {
                // The chain starts from the manager's previous number for this tag, falling back
                // to the tag's own LAST_OBU_NO, but it is walked only when LAST_OBU_NO is
                // non-blank.
                var oldNo = obuMgr.GetBeaforOldNo(obuNo);
                if (oldNo == null && obu != null)
                {
                    oldNo = obu.LAST_OBU_NO;
                }
                if (obu != null && obu.LAST_OBU_NO != null && obu.LAST_OBU_NO.Trim() != "")
                {
                    // Follows LAST_OBU_NO back to the oldest tag and takes its date. For example,
                    // tag C replacing B replacing A: B's record points to A, A's has no
                    // predecessor, and A's REGISTE_DATE is used. A missing record ends the walk
                    // and the date stays as it was.
                    while (true)
                    {
                        var registeObu = rptDB.getRegisteBy(oldNo, obu.USER_NO);
                        if (registeObu != null)
                        {
                            if (registeObu.LAST_OBU_NO != null && registeObu.LAST_OBU_NO.Trim() != "")
                            {
                                oldNo = registeObu.LAST_OBU_NO;
                                continue;
                            }
                            obu.REGISTE_DATE = registeObu.REGISTE_DATE;
                        }
                        break;
                    }
                }
            }

            // The base info may be null when the manager knows no such tag; callers check
            // ObuBaseInfo for that.
            var viewModel = new ObuInfo { ObuBaseInfo = obu, OperatorInfo = UIUtility.GetCurrentUser() };

            
            return viewModel;
        }

        //获取旧标签原有效期
        public DateTime GetLifeDate(string obuNo, DateTime? reDate)
        {
            var lifeDate = rptDB.GetDateForOldOfOld(obuNo);
            //判断结算日期是否为空是的话，返回原有效期
            if (lifeDate == null)
            {
                // With no settlement date, the result is the registration day plus two years and
                // one day.
                return Convert.ToDateTime(((DateTime)reDate).ToShortDateString()).AddYears(2).AddDays(1);
            }
            //判断获取到的结算日期为最近24个月开户或者使用暂存标签的转换结算日期。是的话，返回转换结算日期+3个月
            if (lifeDate > ((DateTime)reDate).AddYears(2)) 
            {
                return Convert.ToDateTime(((DateTime)lifeDate).ToShortDateString()).AddMonths(3).AddDays(1);
            }
            //不是则返回开户日期+2年+3个月的有效期
            return Convert.ToDateTime(((DateTime)reDate).ToShortDateString()).AddYears(2).AddMonths(3).AddDays(1);
        }
        #region 查询维修单

        /// <summary>
        /// 查询维修单
        /// </summary>
        /// <param name="FromCreatedDate">申请日期-从</param>
        /// <param name="ToCreatedDate">申请日期-到</param>
        /// <param name="RepairOrderNO">维修单号</param>
        /// <param name="ObuNO">标签号</param>
        /// <param name="Supplier">供应商编号</param>
        /// <param name="Status">维修单状态</param>
        /// <param name="Agent">办理网点</param>
        /// <param name="IsNeedSpareObu">是否需要补偿设备</param>
        /// <returns>返回后台处理结果</returns>
        /// 
        [HttpPost]
        public ActionResult Search(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string RepairOrderNO, string ObuNO, //查询条件值
            string Supplier, string Status, string Agent, string Operator, string IsNeedSpareObu,string txtVehicleNo,string txtMobileNo,string ddlConfirmRepaired,string txtOperator)
        {
            try
            {
                // The text fields are trimmed and every filter goes through ChangAllTextToNull
                // before the manager builds the SQL; the fragment goes back wrapped by KeepSql for
                // the grid to send on to ListSqlItems.
                var strSql = obuMgr.GetSearhRepairOrdersSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(RepairOrderNO.Trim()), UIUtility.ChangAllTextToNull(ObuNO.Trim()), 
                    UIUtility.ChangAllTextToNull(Supplier), UIUtility.ChangAllTextToNull(Status), UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(Operator), 
                    UIUtility.ChangAllTextToNull(IsNeedSpareObu), UIUtility.ChangAllTextToNull(txtVehicleNo.Trim()), UIUtility.ChangAllTextToNull(txtMobileNo.Trim()), UIUtility.ChangAllTextToNull(ddlConfirmRepaired),
                    UIUtility.ChangAllTextToNull(txtOperator.Trim()));

                return Json(new { sql = UIUtility.KeepSql(strSql), success = true, message = "" });
            }
            catch (Exception ex)
            {
                return Json(new { sql = "", success = false, message = ex.Message });
            }
        }

        [GridAction]
        public ActionResult ListSqlItems(string sql, string searchSql)
        {
            // Both incoming fragments are passed through KeptSql first, and only then combined and
            // extended.
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            //网点与菜单取自登录用户的权限，与列表页相同
            string menuids = UIUtility.getMenuName("/RepairOrders/List/");
            string agent_no = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuids);
            string str_where = "";
            
            // Two non-empty fragments are joined with " and "; otherwise they are concatenated
            // with a space, leaving whichever one exists.
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql)) str_where = sql + " and " + searchSql;
            else str_where = string.Format("{0} {1} ", sql, searchSql);
            // Single quotes in the agent number are doubled before it is put inside quotes. The
            // AGENT_NO condition gets " AND " only when a where-fragment already exists; for
            // example, "STATUS=3" with agent A01 ends in " AND AGENT_NO='A01'".
            agent_no = agent_no.Replace("'", "''");
            agent_no = agent_no == "" ? "" : (str_where.Trim() == "" ? " AGENT_NO='" + agent_no + "'" : " AND AGENT_NO='" + agent_no + "'");
            OPERATOR current_user = UIUtility.GetCurrentUser();
            // The menu id found for the list page must be numeric, because it is converted to an
            // int; when the operator flag for that menu is "6", the list is limited to orders the
            // current operator created.
            string operatorFlag = UIUtility.getOperatorByModule(current_user, Convert.ToInt32(menuids));
            if (operatorFlag == "6")
                agent_no = agent_no + " AND CREATED_BY='" + current_user.OPERATOR_NO + "'";
            IEnumerable<View_RepariOrders> repairorderList = obuMgr.GetRepairOrders(str_where + agent_no);
            // Rows are sorted by MODIFY_DATE, newest first, in memory after the query.
            var gridModel = new GridModel(repairorderList.OrderByDescending(m => m.MODIFY_DATE));

            return View(gridModel);
        }
        #endregion 查询维修单
         public ActionResult Print(long id, string userNO, string flag)
        {
            //将flag改为数字类型是1则表示打印单独的维修单，0则还有返回按钮功能
            View_RepariOrders repairorder = obuMgr.GetRepairOrders(string.Format("id={0}", id)).FirstOrDefault();
            // Any flag value, even an empty one, gives "1"; only an absent flag gives "0".
            ViewBag.Flag = (flag == null ? "0" : "1" );
            IList<REPAIR_ORDER_FAULT> fault = db.REPAIR_ORDER_FAULT.Where(f => f.REPAIR_ORDER_ID == id).ToList();
            ViewBag.Faults = fault;
            string url ="/RepairOrders/List/";
            // A user number sends the back button to the transaction page for that user instead of
            // the repair order list.
            if(!Utility.IsNullOrEmpty(userNO))
            {
                url = "/Transaction/Index/?orderUserNo="+userNO;
            }
            ViewBag.URL = url;
            return View("PrintRepairOrder", repairorder);
        }

        /// <summary>
        /// Returns true when the tag has no order still in progress, that is, when every order is
        /// Cancel, HaveBackTheTransaction, Closed or OneRepair; the NewOrder actions treat false as
        /// a reason to refuse.
        /// </summary>
        [HttpPost]
        public  Boolean  checkExitObuRepair(string  obu_no)
         {
             // All orders are loaded before filtering, so the enum conversions in the predicate
             // run in memory.
             var order = db.REPAIR_ORDERS.ToList().Where(f => f.OBU_NO.Equals(obu_no)
                 && (f.STATUS != Utility.ToInt(DictTypeStatus.Cancel) && f.STATUS!=Utility.ToInt(RepairOrderStatus.HaveBackTheTransaction)
                 && f.STATUS!=Utility.ToInt(RepairOrderStatus.Closed) && f.STATUS != Utility.ToInt(RepairOrderStatus.OneRepair))).FirstOrDefault();

             if (order != null)
             {
                 return false ;
             }

             return true;
         }

        protected override void Dispose(bool disposing)
        {
            // All five resources are disposed whatever the disposing flag is, and then the base
            // controller is disposed.
            db.Dispose();
            rptDB.Dispose();
            obuMgr.Dispose();
            configMgr.Dispose();
            uMgr.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// 异步根据代办处类型获取代办处
        /// </summary>
        /// <param name="AgentType">办理网点类型（空或不为空）</param>
        /// <returns>返回代办处列表Json结果</returns> 
        [HttpPost]
        public JsonResult _GetAgent(string AgentType, string AgentNo)
        {
            // 设置默认值为""
            string agentNo = AgentNo == null ? "" : AgentNo;
            // 获取办理网点
            var SelectListItems = new ObuDropDownListHlper().GetAgents(
                "全部", false, AgentType, agentNo, new[] { new KeyValuePair<string, string>("全部", "全部") }).ToList();
            // 当重新选择办理网点和网点类型，网点为空则默认选择自己所绑定的网点
            if (agentNo == "")
            {
                // With no agent number, the full list from GetAgents is returned, including the
                // added "全部" entry.
                var selectList = new SelectList(SelectListItems, "Value", "Text");
                return Json(selectList, JsonRequestBehavior.AllowGet);
            }
            // 为“查询”页面选择网点，网点不为空则调换顺序，选择自己绑定的网点
            else
            {
                // With an agent number, the list is cut down to the current user's own agent
                // entry; if that agent isn't in the list, the single entry is null.
                var currentAgent = SelectListItems.Find(s => s.Value == UIUtility.GetCurrentUser().AgentNo);
                SelectListItems.Clear();
                SelectListItems.Insert(0, currentAgent);
                var selectList = new SelectList(SelectListItems, "Value", "Text");
                return Json(selectList, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 异步根据代办处编号获取代办处及其位置
        /// </summary>
        /// <param name="AgentNo">办理网点编号</param>
        /// <returns>返回代办处列表Json结果</returns> 
        [HttpPost]
        public JsonResult _GetAgentReturnIndex(string AgentNo)
        {
            // 获取办理网点
            var SelectListItems = new ObuDropDownListHlper().GetAgents(
                "全部", false, "", "").ToList();
            // The index is the position of the last item whose value equals the trimmed AgentNo;
            // with no match it stays 0, the first entry.
            var currentAgent = SelectListItems.Find(s => s.Value == AgentNo);
            int index = 0;
            for (int i = 0; i < SelectListItems.Count; i++)
            {
                if (SelectListItems[i].Value == AgentNo.Trim())
                {
                    index = i;
                }
            }
            return Json(new
            {
                index = index,
                selectList = new SelectList(SelectListItems, "Value", "Text")
            });
        }

        /// <summary>
        /// 异步根据代办处类型获取代办处(用户自修)
        /// </summary>
        /// <param name="AgentType">办理网点类型（空或不为空）</param>
        /// <returns>返回代办处列表Json结果</returns> 
        [HttpPost]
        public JsonResult _GetAgentC(string AgentType, string AgentNo)
        {
            // 设置默认值为""
            string agentNo = AgentNo == null ? "" : AgentNo;
            // 获取办理网点
            var SelectListItems = new ObuDropDownListHlper().GetAgents(
                "全部", false, AgentType, agentNo, new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("全部", "全部") }).ToList();
            // 当重新选择办理网点和网点类型，网点为空则默认选择自己所绑定的网点
            if (agentNo == "")
            {
                // Behaves the same as _GetAgent: an empty agent number returns the full list.
                var selectList = new SelectList(SelectListItems, "Value", "Text");
                return Json(selectList, JsonRequestBehavior.AllowGet);
            }
            // 为“查询”页面选择网点，网点不为空则调换顺序，选择自己绑定的网点
            else
            {
                // As in _GetAgent, a given agent number reduces the list to the current user's
                // agent entry alone.
                var currentAgent = SelectListItems.Find(s => s.Value == UIUtility.GetCurrentUser().AgentNo);
                SelectListItems.Clear();
                SelectListItems.Insert(0, currentAgent);
                var selectList = new SelectList(SelectListItems, "Value", "Text");
                return Json(selectList, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 异步根据代办处类型获取代办处(用户自修)
        /// </summary>
        /// <param name="AgentType">办理网点类型（空或不为空）</param>
        /// <returns>返回代办处列表Json结果</returns> 
        public JsonResult _GetAgentCR(string AgentType, string AgentNo)
        {
            // 设置默认值为""
            string agentNo = AgentNo == null ? "" : AgentNo;
            // 获取办理网点
            var SelectListItems = new ObuDropDownListHlper().GetAgents(
                "全部", false, AgentType, agentNo, new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("全部", "全部") }).ToList();
            // 当重新选择办理网点和网点类型，网点为空则默认选择自己所绑定的网点
            if (agentNo == "")
            {
                // For an empty agent number, the first entry of the list is dropped before it is
                // returned; this action also has no HttpPost attribute.
                SelectListItems.RemoveAt(0);
                var selectList = new SelectList(SelectListItems, "Value", "Text");
                return Json(selectList, JsonRequestBehavior.AllowGet);
            }
            // 为“查询”页面选择网点，网点不为空则调换顺序，选择自己绑定的网点
            else
            {
                var currentAgent = SelectListItems.Find(s => s.Value == UIUtility.GetCurrentUser().AgentNo);
                SelectListItems.Clear();
                SelectListItems.Insert(0, currentAgent);
                var selectList = new SelectList(SelectListItems, "Value", "Text");
                return Json(selectList, JsonRequestBehavior.AllowGet);
            }
        }

        [HttpPost]
        public JsonResult _GetSpecs(string Supplier)
        {
            string show = "请选择";
            // When the supplier box still shows the "请选择" placeholder, a fixed list is returned
            // without querying specs.
            if (Supplier == show)
            {
                SelectList selectList1 = new SelectList("无", "无");
                return Json(new SelectList(selectList1, "Value", "Text"), JsonRequestBehavior.AllowGet);
            }
            // The supplier value must be numeric here; the specs come back with a "请选择"
            // placeholder added at the top.
            int iSupplier = Convert.ToInt32(Supplier);
            var SelectListItems = new ObuDropDownListHlper().GetSpecs("全部", false, iSupplier).ToList();
            SelectListItem selectItem = new SelectListItem();
            selectItem.Text = show;
            selectItem.Value = show;
            SelectListItems.Insert(0, selectItem);
            var selectList = new SelectList(SelectListItems, "Value", "Text");
            return Json(selectList, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult _GetSpecsReturnIndex(string specsID,string supplierID)
        { 
            int iSpecsID = Convert.ToInt32(specsID);
            int iSupplier = Convert.ToInt32(supplierID);
            var SelectListItems = new ObuDropDownListHlper().GetSpecs("全部", false, iSupplier).ToList();
            int index = 0;
            // Finds the position of the given spec id in that supplier's list, and 0 when it is
            // absent; the caller gets both the list and the index.
            for (int i = 0; i < SelectListItems.Count; i++)
            {
                if (SelectListItems[i].Value == specsID)
                {
                    index = i;
                }
            }
            return Json(new
            {
                index = index,
                selectList = new SelectList(SelectListItems, "Value", "Text")
            }); 
        }

        [HttpPost]
        public JsonResult _GetSupplier(string supplierID)
        { 
            var SelectListItems = new ObuDropDownListHlper().GetSuppliers("全部", false).ToList();
            int index = 0;
            // Only the position of the supplier id in the supplier list is returned, with 0 when
            // it is absent.
            for (int i = 0; i < SelectListItems.Count; i++)
            {
                if (SelectListItems[i].Value == supplierID)
                {
                    index = i;
                }
            }
            return Json(new
            {
                index = index
            }); 
        }

        [HttpPost]
        public JsonResult _GetVehicleClass() 
        {
            List<SelectListItem> selectItem = new List<SelectListItem>();
            // Each letter becomes an item whose value is its one-based position; for example, "C"
            // gets value "3".
            string strSelectItem = "ABCDE";       
            for (int i = 0; i < strSelectItem.Length;i++ )
            {
                SelectListItem itemx = new SelectListItem();
                itemx.Text = strSelectItem[i].ToString();
                itemx.Value = (i + 1).ToString();               
                selectItem.Insert(i, itemx);  
            }
            var selectList = new SelectList(selectItem, "Value", "Text");
            return Json(selectList, JsonRequestBehavior.AllowGet);
        }
    }
}
