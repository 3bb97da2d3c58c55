/*
 * Manages transfer bills that move repair orders between parties: building them from selected
 * orders, previewing and confirming them, confirming receipt, voiding them, listing and searching
 * them, and exporting one to an Excel template. Selected orders arrive as comma-separated strings.
 * DealTransferType groups them, and CreateTransfer passes each group, with a remark per order read
 * from the posted form, to OBUCareOrderMgr.Transfer. Listing runs on SQL where-fragments that
 * Search builds and that pass through UIUtility.KeepSql and KeptSql, with an agent filter added
 * for users tied to an agent. The context and manager fields belong to the controller instance and
 * are released together in Dispose.
 */
using System;
using System.Web.Mvc;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Models;
using System.Linq;
using OBUCare.Web.Infrastructure;
using System.Collections.Generic;
using Telerik.Web.Mvc;
using System.Collections;
using OBUCare.Core.BL;
using Telerik.Web.Mvc.UI;
using OBUCare.Core.Common;
using System.Transactions;
using OBUCare.Web.Models;
using AutoMapper;


namespace OBUCare.Web.Controllers
{
    public class TransferController : Controller
    {
        /// <summary>
        /// Context shared by CheckTransfer, the bill-detail query and the export price lookups; it
        /// is disposed in Dispose.
        /// </summary>
        OBU_CAREContext db = new OBUCare.Core.DataAccess.OBU_CAREContext();
        /// <summary>
        /// Manager behind every bill write (Transfer, ConfirmReceived, CancelTransferBills) and the
        /// bill and repair-order queries.
        /// </summary>
        OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        UserMgr uMgr = new UserMgr();
        /// <summary>
        /// Used here only by PrepareTransfer, to look up the display title of a transfer type.
        /// </summary>
        ConfigMgr configMgr = new ConfigMgr();

        //
        // GET: /Transfer/

        public ActionResult ParentPage()
        {
            return View();
        }


        public ActionResult Index()
        {
            return View();
        }
        
        [GridAction]
        public ActionResult Delete(long id,string sql, string searchSql)
        {
            // Both strings go through UIUtility.KeptSql, the same step ListTransferBillSqlItems
            // applies to the fragments that Search returns through KeepSql.
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            return View();
        }

        /// <summary>
        /// Decides whether a bill may still be voided. It returns true when all of the bill's
        /// repair orders share one status that has not passed the ceiling for the bill's type and
        /// state, or when the bill has no orders. It returns false when the orders have different
        /// statuses or their common status is above the ceiling. Example: for a 维修组给厂商 bill whose
        /// orders all sit at RepairOrderStatus.已移交维修组, "ceiling &lt; status" is false, so the
        /// result stays true; one status higher makes it false.
        /// </summary>
        public bool CheckTransfer(long id)
        {
            bool exists = true;
        
            var transfer = db.TRANSFER_BILLS.Where(g => g.ID == id).FirstOrDefault();
            int? transfertype = transfer.TRANSFER_TYPE;
            int transferstatus = transfer.STATUS;

            TransferType type=(TransferType)(transfertype.Value);

            // Reads the order ids first, then their statuses. The ids are materialized as an array
            // so that Contains can be turned into a single IN query.
            long[] transferid = (from i in db.TRANSFER_BILL_DETAIL where i.TRANSAFER_BILL_ID == id select i.REPAIR_ORDER_ID).ToArray();
            int[] statuscount = (from r in db.REPAIR_ORDERS where transferid.Contains(r.ID) select (r.STATUS)).ToArray();
            var statusresult = statuscount.Distinct();
            // Mixed statuses mean the orders have moved on unevenly, so the bill is not voidable.
            if (statusresult.Count() > 1)
            {
                exists = false;
            }
            else
            {
                if (statusresult.Count() == 1)
                {
                    switch (type)
                    {
                        // For this direction the ceiling depends on the bill's state: a bill
                        // already received by the repair group is compared with 营业厅确认接收, any other
                        // bill with 营业厅确认检测. All these checks rely on the integer order of
                        // RepairOrderStatus.
                        case TransferType.营业厅给维修组:
                            if (transferstatus == Utility.ToInt(TransferStatus.维修组已确认接收))
                            {
                                if (Utility.ToInt(RepairOrderStatus.营业厅确认接收) < statusresult.FirstOrDefault()) exists = false;
                            }
                            else
                            {
                                if (Utility.ToInt(RepairOrderStatus.营业厅确认检测) < statusresult.FirstOrDefault()) exists = false;
                            }
                            break;
                        case TransferType.维修组给厂商:
                            if (Utility.ToInt(RepairOrderStatus.已移交维修组) < statusresult.FirstOrDefault()) exists = false;
                            break;
                        case TransferType.厂商给维修组:
                            if (Utility.ToInt(RepairOrderStatus.维修组确认接收) < statusresult.FirstOrDefault()) exists = false;
                            break;
                        case TransferType.维修组给营业厅:
                            // Same pattern for the return direction: a bill the 营业厅 has received
                            // is compared with 速通报价等待营业厅确认, an unreceived one with 已移交营业厅.
                            if (transferstatus == Utility.ToInt(TransferStatus.营业厅已确认接收))
                            {
                                if (Utility.ToInt(RepairOrderStatus.速通报价等待营业厅确认) < statusresult.FirstOrDefault()) exists = false;
                            }
                            else
                            {
                                if (Utility.ToInt(RepairOrderStatus.已移交营业厅) < statusresult.FirstOrDefault()) exists = false;
                            }
                        break;
                    }
                }
                else
                {
                    // No repair orders were found on the bill, so there is nothing that blocks
                    // voiding it.
                    exists = true;
                }
            }

            return exists;
        }

        /// <summary>
        /// Voids one bill for the current user. The posted agentNO is replaced by the agent that
        /// UIUtility assigns to the user for the Transfer menu, so the value sent by the client has
        /// no effect. Only after the agent rule and CheckTransfer both pass does
        /// CancelTransferBills run with the remark. Any exception, including one from the manager,
        /// is returned as success=false JSON carrying its message.
        /// </summary>
        [HttpPost] 
        public ActionResult deleteTranfer(long ID, string agentNO, string Remark)
        { 
            try
            {
                //营业厅用户的网点取自登录用户的权限，与列表页相同
                agentNO = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), UIUtility.getMenuName("/Transfer/Index/"));
                //清除相应的关联数据
                var bill = db.TRANSFER_BILLS.Find(ID);
                // An empty agent string means the user is not tied to an agent and skips this
                // rule. An agent user cannot void a 营业厅给维修组 bill that the repair group has already
                // confirmed.
                if (agentNO != "" && (bill.TRANSFER_TYPE == Utility.ToInt(TransferType.营业厅给维修组) && bill.STATUS == Utility.ToInt(TransferStatus.维修组已确认接收)))
                {
                    return Json(new { success = false, msg = "该交接单已确认或交接单方向不涉及本营业厅，无操作权限" });
                }
                if (CheckTransfer(ID))
                { 
                    obuMgr.CancelTransferBills(new long[] { ID }, UIUtility.GetCurrentUser(),Remark);
                    return Json(new { success = true, msg = "" });
                }
                else
                {
                    return Json(new { success = false, msg = "该交接单有维修单已经进入下一流程，不允许作废" });
                }
            }
            catch (Exception ex)
            {
                //处理异常信息
                return Json(new { success = false, msg = ex.Message });
            }
        }

        /// <summary>
        /// Each entry in strIDs has the shape "orderId-supplier*agent", which is what
        /// DealTransferType's substring parsing expects. Both outcomes return a script that shows
        /// an alert and redirects to the index page. Because every group is saved by its own
        /// Transfer call, an exception in a later group leaves the bills for earlier groups already
        /// created.
        /// </summary>
        [HttpPost]
        public ActionResult CreateTransfer(string TransferType, string strIDs)
        {
            List<string> ids = strIDs.Split(',').ToList();
            try
            {
                DealTransferType(TransferType, ids);
                return Content("<script>alert('生成交接单成功！');window.location='/Transfer/Index/'</script>");
            }
            catch (Exception ex)
            {
                return Content("<script>alert('生成交接单失败！</br>" + ex.Message + "');window.location='/Transfer/Index/'</script>");
            }
        }

        /// <summary>
        /// Splits the selection into bills. Type "1" makes one bill from all ids, "2" and "3" make
        /// one bill per supplier name, and "4" makes one bill per agent; any other type creates
        /// nothing. Example: "10-A*X,11-B*X,12-A*Y" with type "2" gives bills {12,10} and {11};
        /// with type "4" it gives {11,10} and {12}.
        /// </summary>
        private void DealTransferType(string TransferType, List<string> ids)
        {
            switch (TransferType)
            {
                case "1": //营业厅给维修主管
                    List<long> sameSupNameIds = new List<long>();
                    sameSupNameIds.Clear();
                    // Keeps the text before the first '-' as the order id. An entry without '-'
                    // makes Substring throw, and the action reports that as a failure.
                    ids.Each(s => sameSupNameIds.Add(Convert.ToInt64(s.Substring(0, s.IndexOf('-')))));
                    CreateTransfer(TransferType, sameSupNameIds);
                    break;
                case "2": //维修主管给厂商
                case "3": //厂商给维修主管
                    while (ids.Count != 0)
                    {
                        List<long> sameSupplierIds = new List<long>();
                        sameSupplierIds.Clear();
                        // The supplier name is the text between the first '-' and the first '*'.
                        string firSupplierName = ids[0].Substring(ids[0].IndexOf('-') + 1, ids[0].IndexOf('*') - ids[0].IndexOf('-') - 1);
                        // Walking backwards lets matching entries be removed without skipping the
                        // next one. Entry 0 always matches itself, so every pass shrinks the list
                        // and the while loop ends.
                        for (int i = ids.Count - 1; i >= 0; i--)
                        {
                            long ID = System.Convert.ToInt64(ids[i].Substring(0, ids[i].IndexOf('-')));
                            string curSupplierName = ids[i].Substring(ids[i].IndexOf('-') + 1, ids[i].IndexOf('*') - ids[i].IndexOf('-') - 1);
                            if (firSupplierName == curSupplierName)
                            {
                                sameSupplierIds.Add(ID);
                                ids.Remove(ids[i]);
                            }
                        }
                        CreateTransfer(TransferType, sameSupplierIds);
                    }
                    break;
                case "4"://维修主管给营业厅
                    while (ids.Count != 0)
                    {
                        List<long> sameAgentIds = new List<long>();

                        sameAgentIds.Clear();
                        // The agent is everything after the first '*'.
                        string firAgent = ids[0].Substring(ids[0].IndexOf('*') + 1);
                        for (int i = ids.Count - 1; i >= 0; i--)
                        {
                            long ID = System.Convert.ToInt64(ids[i].Substring(0, ids[i].IndexOf('-')));
                            string curAgentName = ids[i].Substring(ids[i].IndexOf('*') + 1);
                            if (firAgent == curAgentName)
                            {
                                sameAgentIds.Add(ID);
                                ids.Remove(ids[i]);
                            }
                        }
                        CreateTransfer(TransferType, sameAgentIds);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds one bill for a group, stamps every date field with the current time and the
        /// current operator, and pairs each order id with its form remark. A repeated id makes
        /// Dictionary.Add throw before anything is saved.
        /// </summary>
        private void CreateTransfer(string TransferType, List<long> sameSupIds)
        {
            Dictionary<long, string> details = new Dictionary<long, string>();
            sameSupIds.Each(id =>
            {
                long Id = Utility.ToLong(id).Value;
                string comments = getTransferComments(Id);
                details.Add(Id, comments);
            });

            var user = UIUtility.GetCurrentUser();

            TRANSFER_BILLS bill = new TRANSFER_BILLS();
            bill.CONFIRM_DATE = DateTime.Now;
            bill.SEND_DATE = DateTime.Now;
            bill.TRANSFER_DATE = DateTime.Now;
            bill.CREATED_BY = user.OPERATOR_NAME;
            bill.CREATED_DATE = DateTime.Now;
            bill.OPERATOR_NO = user.OPERATOR_NO;
            bill.TRANSFER_TYPE = Utility.ToInt(TransferType).Value;
            var billId = obuMgr.Transfer(bill, details, user);
        }

        /// <summary>
        /// Renders the Transfer view in edit mode. The ViewBag values point the form at
        /// TransferConfirmed and its grid at ListPrepareTransferBillDetails, with the same strIDs.
        /// </summary>
        [HttpPost]
        public ActionResult PrepareTransfer(string strIDs, string TransferType)
        {
            ViewBag.strIDs = strIDs;
            ViewBag.TransferType = TransferType;
            ViewBag.IsPreView = false;
            ViewBag.ActionName = "TransferConfirmed";
            ViewBag.SelectAction = "ListPrepareTransferBillDetails";
            ViewBag.SelectActionRouteValues = new { strIDs = strIDs };
            // The title comes from the "TransferBillType" config entry keyed by the numeric
            // transfer type as text. If that entry is missing, ViewBag.Title is left unset.
            var tmp = configMgr.GetTypeValue("TransferBillType", Utility.ToText(Utility.ToInt(TransferType)));
            if (tmp != null)
            {
                ViewBag.Title = string.Format("电子标签维修维护交接单（{0}）", tmp.DICT_TITLE);
            }
            ViewResult resultPreview = View("Transfer");
            return resultPreview;
        }

        [GridAction]
        public ActionResult ListPrepareTransferBillDetails(string strIDs)
        {
            // Grid rows for the preview, built from the repair orders whose ids appear in strIDs.
            var ds = getTransferDetailsViewModel(strIDs);
            var grid = new GridModel(ds);            
            return View(grid);
        }

        /// <summary>
        /// Unlike CreateTransfer, this puts every id into one bill, using the posted bill fields
        /// and the type from the form. On success, the saved bill is rendered through the
        /// _TransferBill partial and sent back as HTML inside the JSON. A null id from Transfer
        /// produces the generic failure message.
        /// </summary>
        [HttpPost] 
        public ActionResult TransferConfirmed(TRANSFER_BILLS transferBill , string strIDs, TransferType TransferType)
        { 
            try
            {
                string[] ids = strIDs.Split(',');
                Dictionary<long, string> details = new Dictionary<long, string>();
                ids.Each(id =>
                {
                    long Id = Utility.ToLong(id).Value;
                    string comments = getTransferComments(Id);
                    details.Add(Id, comments);
                });
                var user = UIUtility.GetCurrentUser();
               
                transferBill.TRANSFER_TYPE = Utility.ToInt(TransferType).Value;
                var result = obuMgr.Transfer(transferBill, details, user);

                if (result.HasValue)
                {
                    // Set before rendering so the partial sees the preview flag.
                    ViewBag.IsPreView = true;                   
                    var bill = obuMgr.GetTransferBillViewInfo(result.Value);

                    var partialViewHtml = this.RenderPartialViewToString("_TransferBill", bill);
                    return Json(new { success = true, msg = "", html = partialViewHtml });
                }
                else
                {
                    return Json(new { success = false, msg = "未知错误", html = "" });
                }
            }
            catch (Exception ex)
            {
                //处理异常信息
                return Json(new { success = false, msg = ex.Message, html = "" });
            }
        }


        /// <summary>
        /// Read-only view of an existing bill, which posts to ConfirmReceived. ViewBag.Agent is an
        /// empty string when the request carries no agentNo.
        /// </summary>
        [GridAction]
        public ActionResult ConfirmReceivedPreview(long id, string agentNo)
        {
            ViewBag.ID = Utility.ToText(id);
            ViewBag.Agent = Request["agentNo"] == null ? "" : Request["agentNo"].ToString();
            ViewBag.IsPreView = true;
            ViewBag.ActionName = "ConfirmReceived";
            ViewBag.SelectAction = "ListTransferBillDetails";
            ViewBag.SelectActionRouteValues = new { id = id };

            var model = obuMgr.GetTransferBillViewInfo(id);
            ViewBag.Title = string.Format("电子标签维修维护交接单（{0}）", model.TRANSFER_TYPE_Title);
            
            return View("Transfer", model);
        }

        [GridAction]
        public ActionResult ListTransferBillDetails(long id)
        {
            // Grid rows for a saved bill, read from its detail table rather than from an id list.
            var ds = getTransferDetailsViewModel(id);

            var grid = new GridModel(ds);

            return View(grid);
        }

        /// <summary>
        /// JSON variant of confirming receipt; ConfirmReceivedNew performs the same manager call
        /// but answers with an alert-and-redirect script.
        /// </summary>
        [GridAction]
        public ActionResult ConfirmReceived(long id)
        {
            try
            {
                obuMgr.ConfirmReceived(id, UIUtility.GetCurrentUser());
                //处理正确信息
                return Json(new { success = true, msg = "" });
            }
            catch (Exception ex)
            {
                //处理异常信息
                return Json(new { success = false, msg = ex.Message });
            }
        }

        public ActionResult ConfirmReceivedNew(long id)
        {
            try
            {
                obuMgr.ConfirmReceived(id, UIUtility.GetCurrentUser());
                return Content("<script>alert('接收成功！');window.location='/Transfer/Index/'</script>");
            }
            catch (Exception ex)
            {
                return Content("<script>alert('接收失败！</br>" + ex.Message + "');window.location='/Transfer/Index/'</script>");
            }
        }


        /// <summary>
        /// Returns an empty string for every input.
        /// </summary>
        [HttpPost]
        public string checkIfValidOper(string TransferType, string itemIDs)
        {
            var result = "";
            return result;
        }

        /// <summary>
        /// A repair order's remark comes from the posted form field named "remark" followed by its
        /// id, for example "remark42". It is an empty string when that field is absent.
        /// </summary>
        private string getTransferComments(long id)
        {
            string result = "";
            string commentID = "remark" + id.ToString();
            if (Request.Form.AllKeys.Contains(commentID))
                result = Request.Form[commentID];
            return result;
        }

        /// <summary>
        /// Returns an empty list, without querying, when strIDs is null or empty.
        /// </summary>
        private IEnumerable<TransferBillDetailViewModel> getTransferDetailsViewModel(string strIDs)
        {
            IList<TransferBillDetailViewModel> result = new List<TransferBillDetailViewModel>();

            if (!Utility.IsNullOrEmpty(strIDs))
            {
                // Entries that do not parse as longs are dropped, so "5,x,7" produces the clause "
                // ID in (5,7)".
                var safeIds = strIDs.Split(',').Select(s => Utility.ToLong(s)).Where(v => v.HasValue).Select(v => v.Value.ToString()).ToArray();
                string tmpStr = string.Format(" ID in ({0})", string.Join(",", safeIds));
   
                var tmpResult = obuMgr.GetRepairOrders(tmpStr).ToList();

                tmpResult.Each(i =>
                {
                    // Each order row is converted through AutoMapper's mapping from
                    // View_RepariOrders to TransferBillDetailViewModel.
                    var tmp = Mapper.Map<View_RepariOrders, TransferBillDetailViewModel>(i);
                    result.Add(tmp);
                });
            }

            return result;
        }

        /// <summary>
        /// Loads a bill's rows by joining TRANSFER_BILL_DETAIL to View_RepariOrders, which adds
        /// each detail's REMARK and bill id to the order columns. SqlQuery fills the view model by
        /// column name, so every selected column must keep its property's name.
        /// </summary>
        private IEnumerable<TransferBillDetailViewModel> getTransferDetailsViewModel(long TRANSAFER_BILL_ID)
        {
            string tmpSql = @"SELECT o.[ID]
	  ,[REPAIR_ORDER_NO]
	  ,[OBU_NO]
	  ,[USER_NO]
	  ,[USER_NAME]
	  ,[SUPPLIER]
	  ,[SPEC_NAME]
	  ,[REGISTER_DATE]
	  ,[REPORTER]
	  ,[TEL_NO]
	  ,[MOBILE_TEL_NO]
	  ,[MAX_PRICE]
	  ,[AGENT_NO]
	  ,[AGENT_NAME]
	  ,[CLIENT_IP]
	  ,[FACE_STATUS]
	  ,[FACE_STATUSTitle]
	  ,[REPAIR_TYPE]
	  ,[REPAIR_TYPE_Title]
	  ,[REPAIRED_COMMENT]
	  ,[IS_FREE]
	  ,[IsFreeTitle]
	  ,[IsNeedSPARE_OBU]
	  ,[SPARE_OBU_NO]
	  ,[SPARE_OBU_PRICE]
	  ,[SPARE_OBU_ISSUE_DATE]
	  ,[STATUS]
	  ,[StatusTitle]
	  ,[CURRENT_HANDLER]
	  ,[CONFIRM_REPAIRED]
	  ,[CONFIRM_REPAIRED_Title]
	  ,[DISPOSE_TYPE]
	  ,[DISPOSE_TYPE_Title]
	  ,[FINISHED_DATE]
	  ,[GET_BACK_DATE]
	  ,[IS_RETURNED_SPARE_OBU]
	  ,[IS_RETURNED_SPARE_OBU_Title]
	  ,[RETURNED_COMMENT]
	  ,[CREATED_BY]
	  ,[CreatedByName]
	  ,[CREATED_DATE]
	  ,[MODIFY_BY]
	  ,[ModifyByName]
	  ,[MODIFY_DATE]
	  ,[SUPPLIER_ShortName]
	  ,[VEHICLE_PLATE_NO]
	  ,td.REMARK
	  ,td.TRANSAFER_BILL_ID
  FROM TRANSFER_BILL_DETAIL td
	INNER join [View_RepariOrders] o on td.REPAIR_ORDER_ID=o.ID";

            // The id is a long, so formatting it adds only digits to the statement.
            tmpSql = string.Format(tmpSql + " where TRANSAFER_BILL_ID={0}", TRANSAFER_BILL_ID);

            // The raw query is deferred: it runs on every enumeration. In Export, Count, First and
            // ExportToExcel each run it again.
            var result = db.Database.SqlQuery<TransferBillDetailViewModel>(tmpSql);
            return result;
        }

        //导出
        public ActionResult Export(string exportID)
        {
            // Exports one bill to an .xls template chosen by transfer type. The two 营业厅 directions
            // share one template, 厂商给维修组 has its own, and every other type uses the 维修组 template.
            // Each branch fills header cells first, then writes one row per detail starting at
            // startRowIndex. A non-numeric exportID returns null, a bill with no details returns
            // an alert script, and exceptions go to ExportHelper.HandleExportException.
            string defaultFileName = "交接单.xls";
            ActionResult result = null;
            try
            {
                long? tmpID = Utility.ToLong(exportID);
                if (tmpID.HasValue)
                {
                    string templateFilePath = "";
                    ExportHelper exportHandler = null;

                    var CurrentUser = UIUtility.GetCurrentUser();
                    var bill = obuMgr.GetTransferBillViewInfo(tmpID.Value);

                    var items = getTransferDetailsViewModel(tmpID.Value);
                    if (items != null && items.Count() > 0)
                    {

                        if (Utility.ToInt(TransferType.营业厅给维修组).Equals(bill.TRANSFER_TYPE) ||
                            Utility.ToInt(TransferType.维修组给营业厅).Equals(bill.TRANSFER_TYPE))
                        {
                            templateFilePath = UIUtility.GetTemplateFilePath(this, "交接单打印模板-营业厅.xls");
                            exportHandler = new ExportHelper(templateFilePath);

                            // index numbers the rows from 1. The row callback captures it, so it
                            // goes up once per exported item.
                            int startRowIndex = 4, sheetIndex = 0, index = 1;
                            exportHandler.ExportAddionalInfomation((excel, ep) =>
                            {
                                //填充模板抬头
                                switch (bill.TRANSFER_TYPE)
                                {
                                    case (int)TransferType.营业厅给维修组:
                                        excel[0, 0] = "KTKF-F-J032";
                                        excel[3, 5] = "可接受费用";
                                        excel[1, 0] = "电子标签维修维护交接单(营业厅->维修组)";
                                        break;
                                    case (int)TransferType.维修组给营业厅:
                                        excel[0, 0] = "KTKF-F-J034";
                                        excel[3, 5] = "速通报价";
                                        excel[1, 0] = "电子标签维修维护交接单(维修组->营业厅)";
                                        break;
                                    default:
                                        excel[0, 0] = "KTKF-F-J032";
                                        excel[3, 5] = "可接受费用";
                                        excel[1, 0] = "电子标签维修维护交接单(营业厅->维修组)";
                                        break;
                                }


                                excel.ActiveSheetIndex = sheetIndex;

                                // Shifts template rows by items.Count() - 1 to make room for the
                                // extra data rows. For three items the shift is 2.
                                excel.ShiftRows(5, 8, items.Count() - 1);

                                // The agent name in the header comes from the first detail only.
                                excel[2, 1] = items.First().AGENT_NAME;
                                excel[2, 2] = "交接单号：";
                                excel[2, 3] = bill.TRANSFER_BILL_NO;
                                excel[2, 6] = DateTime.Now.ToString("yyyy-MM-dd");
                            }
                            );

                            // The two 营业厅 directions write the same columns; only the price source
                            // differs. 营业厅给维修组 uses the order's MAX_PRICE.
                            if (Utility.ToInt(TransferType.营业厅给维修组).Equals(bill.TRANSFER_TYPE))
                            {
                                exportHandler.ExportToExcel(items, (item, excel, rowIndex) =>
                                {
                                    int lastColumnIndex = 0;
                                    excel[rowIndex, lastColumnIndex++] = (index++).ToString();
                                    excel[rowIndex, lastColumnIndex++] = item.REPAIR_ORDER_NO;
                                    excel[rowIndex, lastColumnIndex++] = item.OBU_NO;
                                    excel[rowIndex, lastColumnIndex++] = item.SUPPLIER_ShortName;
                                    excel[rowIndex, lastColumnIndex++] = item.SPEC_NAME;
                                    excel.SetCellValue(rowIndex, lastColumnIndex++, item.MAX_PRICE);
                                    excel[rowIndex, lastColumnIndex++] = item.REMARK;

                                    for (int line = 0; line < lastColumnIndex; line++)
                                    {
                                        excel.SetCellStyle(startRowIndex, line, rowIndex, line);
                                    }
                                }
                                , sheetIndex, startRowIndex);
                            }
                            else
                            {

                                exportHandler.ExportToExcel(items, (item, excel, rowIndex) =>
                                {
                                    int lastColumnIndex = 0;
                                    // For 维修组给营业厅 the price is the sum of PRICE over the order's
                                    // REPAIR_ORDER_PRICE rows whose PRICE_FLAG is not "0".
                                    // Example: prices 30 and 20 with flags "1" and "0" give 30; an
                                    // order with no such rows gives 0.
                                    var price = db.REPAIR_ORDER_PRICE.ToList().Where(i => i.REPAIR_ORDER_ID == item.ID && i.PRICE_FLAG!="0").ToList();

                                    decimal sumPrice = 0;
                                    if (price != null && price.Count > 0)
                                    {
                                        price.Each(o =>
                                        { 
                                            sumPrice = sumPrice + o.PRICE;
                                        });
                                    }
                                    excel[rowIndex, lastColumnIndex++] = (index++).ToString();
                                    excel[rowIndex, lastColumnIndex++] = item.REPAIR_ORDER_NO;
                                    excel[rowIndex, lastColumnIndex++] = item.OBU_NO;
                                    excel[rowIndex, lastColumnIndex++] = item.SUPPLIER_ShortName;
                                    excel[rowIndex, lastColumnIndex++] = item.SPEC_NAME;
                                    excel.SetCellValue(rowIndex, lastColumnIndex++, sumPrice);
                                    excel[rowIndex, lastColumnIndex++] = item.REMARK;

                                    for (int line = 0; line < lastColumnIndex; line++)
                                    {
                                        excel.SetCellStyle(startRowIndex, line, rowIndex, line);
                                    }
                                }
                                , sheetIndex, startRowIndex);
                            
                            }

                        }
                        else if (Utility.ToInt(TransferType.厂商给维修组).Equals(bill.TRANSFER_TYPE))
                        {
                            templateFilePath = UIUtility.GetTemplateFilePath(this, "交接单打印模板-厂商.xls");
                            exportHandler = new ExportHelper(templateFilePath);

                            // This template's data starts one row higher than the other two, at
                            // row 3.
                            int startRowIndex = 3, sheetIndex = 0, index = 1;
                            exportHandler.ExportAddionalInfomation((excel, ep) =>
                            {
                                excel[0, 0] = "电子标签维修维护交接单(厂商->维修组)";
                                excel.ActiveSheetIndex = sheetIndex;

                                excel.ShiftRows(5, 7, items.Count() - 1);

                                // The header supplier comes from the first detail only.
                                excel[1, 1] = items.First().SUPPLIER_ShortName;
                                excel[1, 2] = "交接单号：";
                                excel[1, 3] = bill.TRANSFER_BILL_NO;
                                excel[1, 5] = "日期：";
                                excel[1, 6] = DateTime.Now.ToString("yyyy-MM-dd");
                            }
                            );

                            exportHandler.ExportToExcel(items, (item, excel, rowIndex) =>
                            {

                                int lastColumnIndex = 0;
                                // Same filter as the 营业厅 export, but this sums SUPPLIER_PRICE. The
                                // columns here drop the supplier name and add
                                // CONFIRM_REPAIRED_Title before the remark.
                                var price = db.REPAIR_ORDER_PRICE.ToList().Where(i => i.REPAIR_ORDER_ID == item.ID && i.PRICE_FLAG!="0").ToList();
                                decimal sumPrice = 0;
                                if (price != null && price.Count > 0)
                                {
                                    price.Each(o =>
                                    {
                                        sumPrice = sumPrice + o.SUPPLIER_PRICE;
                                    });
                                }
                                excel[rowIndex, lastColumnIndex++] = (index++).ToString();
                                excel[rowIndex, lastColumnIndex++] = item.REPAIR_ORDER_NO;
                                excel[rowIndex, lastColumnIndex++] = item.OBU_NO;
                                excel[rowIndex, lastColumnIndex++] = item.SPEC_NAME;
                                excel.SetCellValue(rowIndex, lastColumnIndex++, sumPrice);
                                excel[rowIndex, lastColumnIndex++] = item.CONFIRM_REPAIRED_Title;
                                excel[rowIndex, lastColumnIndex++] = item.REMARK;

                                for (int line = 0; line < lastColumnIndex; line++)
                                {
                                    excel.SetCellStyle(startRowIndex, line, rowIndex, line);
                                }
                            }
                            , sheetIndex, startRowIndex);
                        }
                        else
                        {
                            // Reached for 维修组给厂商 and for any type value not matched above. It uses
                            // MAX_PRICE and no price lookup.
                            templateFilePath = UIUtility.GetTemplateFilePath(this, "交接单打印模板-维修组.xls");
                            exportHandler = new ExportHelper(templateFilePath);

                            int startRowIndex = 4, sheetIndex = 0, index = 1;
                            exportHandler.ExportAddionalInfomation((excel, ep) =>
                            {
                                excel[0, 0] = "KTKF-F-J033";
                                excel[1, 0] = "电子标签维修维护交接单(维修组->厂商)";
                                excel.ActiveSheetIndex = sheetIndex;

                                excel.ShiftRows(5, 7, items.Count() - 1);

                                excel[2, 1] = items.First().SUPPLIER_ShortName;
                                excel[2, 2] = "交接单号：";
                                excel[2, 3] = bill.TRANSFER_BILL_NO;
                                excel[2, 5] = DateTime.Now.ToString("yyyy-MM-dd");
                            }
                            );

                            exportHandler.ExportToExcel(items, (item, excel, rowIndex) =>
                            {
                                int lastColumnIndex = 0;
                                excel[rowIndex, lastColumnIndex++] = (index++).ToString();
                                excel[rowIndex, lastColumnIndex++] = item.REPAIR_ORDER_NO;
                                excel[rowIndex, lastColumnIndex++] = item.OBU_NO;
                                excel[rowIndex, lastColumnIndex++] = item.SPEC_NAME;
                                excel.SetCellValue(rowIndex, lastColumnIndex++, item.MAX_PRICE);
                                excel[rowIndex, lastColumnIndex++] = item.REMARK;

                                for (int line = 0; line < lastColumnIndex; line++)
                                {
                                    excel.SetCellStyle(startRowIndex, line, rowIndex, line);
                                }
                            }
                            , sheetIndex, startRowIndex);
                        }

                        // Returns the filled workbook as a file download through Controller.File.
                        result = exportHandler.DownLoad(this.File, defaultFileName);
                    }
                    else
                    {
                        return Content("<Script>alert('数据为空，打印失败!');window.location.href='/Transfer/Index/';</Script>");
                    }
                }
            }
            catch (Exception ex)
            {
                result = ExportHelper.HandleExportException(this,ex, defaultFileName);
            }
            return result;
        }

        /// <summary>
        /// Builds a where-fragment from the filters. Each text filter first passes through
        /// UIUtility.ChangAllTextToNull, and agentNO is read from the raw request. The fragment is
        /// returned as newSql through KeepSql, and ListTransferBillSqlItems later turns it back
        /// with KeptSql.
        /// </summary>
        [HttpPost]
        public ActionResult Search(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Supplier, string TRANSFER_TYPE, string AgentType, string Agent,string TransferBillStatus)
        {
            try
            {
                
                var agentNO = Request["agentNO"] == null ? "" : Request["agentNO"].ToString();
    
                string whereExp = obuMgr.GetSearhTransferBillsSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(Supplier),
                    UIUtility.ChangAllTextToNull(TRANSFER_TYPE), UIUtility.ChangAllTextToNull(AgentType),
                    UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(TransferBillStatus),
                    agentNO);
                return Json(new { newSql = UIUtility.KeepSql(whereExp), success = true, msg = "" });
            }
            catch (Exception ex)
            {
                //处理异常信息
                return Json(new { newSql = "", success = false, msg = ex.Message });
            }
        }

        /// <summary>
        /// Lists bills for the grid and sets each row's confirm and void button visibility.
        /// </summary>
        [GridAction]
        public ActionResult ListTransferBillSqlItems(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            //判断是否是营业厅
            //当访问用户如果是营业厅或维修组用户时，交接单列表，只能看到和本营业厅有关系交接单（TransferFrom 或者 TransferTo是本营业厅）
            string strAgentNo = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), UIUtility.getMenuName("/Transfer/Index/"));
            // Doubles single quotes so the agent number stays inside its SQL literal; for example
            // O'B becomes 'O''B'.
            string safeAgentNo = strAgentNo.Replace("'", "''");

            // Agent users see only bills whose TRANSFER_FROM or TRANSFER_TO is their agent. Users
            // without an agent get no clause.
            string agentNoWithAndSql = (strAgentNo != "" ? " AND (TRANSFER_FROM='" + safeAgentNo + "' OR TRANSFER_TO='" + safeAgentNo + "')" : "");

            string sqlWhere = "";
            // Joins the two fragments with "and" only when both are non-empty; otherwise they are
            // concatenated with a space.
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                sqlWhere = sql + " and " + searchSql;
            else
                sqlWhere = string.Format("{0} {1}", sql, searchSql);

            // When no filter remains, the list falls back to bills created today: from today's
            // short date up to, but not including, tomorrow's.
            string defaultWhere = sqlWhere.Trim() == "" ? " CREATED_DATE>='" + DateTime.Now.ToShortDateString() +
                                                          "' AND CREATED_DATE <" + "'" +
                                                          DateTime.Now.AddDays(1).ToShortDateString() + "' " : "";
            //查询条件里有 TRANSFER_FROM 时也加本营业厅的限制，营业厅用户仍只看到本营业厅的交接单
            strAgentNo = agentNoWithAndSql;


            var result = obuMgr.GetTransferBills(sqlWhere + defaultWhere + strAgentNo).ToList();
#region 判断此交接单是否可以作废
            // Users without an agent: confirm shows only for 营业厅给维修组 bills at 营业厅已提交交接单. Void is
            // hidden for those bills, for 维修组给营业厅 bills already 营业厅已确认接收, and for voided bills.
            if (safeAgentNo == "")
            {
                result.Each(r =>
                {
                    if (r.TRANSFER_TYPE == Utility.ToInt(TransferType.营业厅给维修组) && r.STATUS == Utility.ToInt(TransferStatus.营业厅已提交交接单))
                        r.setConfirmShowTime("inline");
                    else
                        r.setConfirmShowTime("none");

                    if ((r.TRANSFER_TYPE == Utility.ToInt(TransferType.营业厅给维修组) && r.STATUS == Utility.ToInt(TransferStatus.营业厅已提交交接单)) ||
                        (r.TRANSFER_TYPE == Utility.ToInt(TransferType.维修组给营业厅) && r.STATUS == Utility.ToInt(TransferStatus.营业厅已确认接收)) ||
                        r.STATUS == Utility.ToInt(TransferStatus.作废))
                        r.setDeleteVisable("none");
                    else
                        r.setDeleteVisable("inline");
                });
            }
            else
            {
                result.Each(r =>
                {

                    // Agent users: confirm shows for 维修组给营业厅 bills at 维修组已提交交接单. Void shows only
                    // for their own submitted 营业厅给维修组 bills, matching the rule deleteTranfer
                    // checks.
                    if (r.TRANSFER_TYPE == Utility.ToInt(TransferType.维修组给营业厅) && r.STATUS == Utility.ToInt(TransferStatus.维修组已提交交接单))
                        r.setConfirmShowTime("inline");
                    else
                        r.setConfirmShowTime("none");

                    if ((r.TRANSFER_TYPE == Utility.ToInt(TransferType.营业厅给维修组) && r.STATUS == Utility.ToInt(TransferStatus.营业厅已提交交接单)))
                        r.setDeleteVisable("inline");
                    else
                        r.setDeleteVisable("none");
                });
            }
#endregion
            // Newest bills first.
            var grid = new GridModel(result.OrderByDescending(t=>t.CREATED_DATE));
            return View(grid);
        }

        /// <summary>
        /// Opens the index view filtered to one transfer type at status 营业厅已提交交接单. With no id, both
        /// ViewBag values are "全部" and no filter is set.
        /// </summary>
        public ActionResult List(TransferType? id)
        {

            ViewBag.TransferTypeS = id.HasValue ? Utility.ToText(Utility.ToInt(id)) : "全部";
            ViewBag.TransferStatus = id.HasValue ? Utility.ToText(Utility.ToInt(TransferStatus.营业厅已提交交接单)) : "全部";
            var whereSql = "";
            // An id of 0 still sets the ViewBag values but adds no where-clause.
            if (id != null && id > 0)
            {
                whereSql = " TRANSFER_TYPE=" + Utility.ToText(Utility.ToInt(id)) + " AND STATUS=" + Utility.ToInt(TransferStatus.营业厅已提交交接单) ;
            }
            ViewBag.Sql = UIUtility.KeepSql(whereSql);
            return View("Index");
        }


        /// <summary>
        /// Releases the context and all three managers before the base controller is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            obuMgr.Dispose();
            configMgr.Dispose();
            uMgr.Dispose();
            base.Dispose(disposing);
        }
    }
}
