/*
 * Runs the parts pages: parts stock-in with a printable voucher, moving stock between agents and
 * reversing those moves, selling parts against an OBU tag, and the grid queries and searches
 * behind each page. Each action reads form fields or grid parameters, builds entity rows or WHERE
 * fragments, and hands them to OBUCareOrderMgr for writing and querying. The contexts db and
 * issueDB are used for lookups. Search actions return a WHERE fragment wrapped by
 * UIUtility.KeepSql. The matching grid action unwraps it with UIUtility.KeptSql and adds its own
 * default filter. The session values partsName, fromAgent and toAgent carry display names from a
 * successful Incoming or ConfirmTransfer to the print page that follows, so printing must come
 * after that post in the same session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Telerik.Web.Mvc;
using OBUCare.Core.DataContext;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Models;
using OBUCare.Core.Common;
using OBUCare.Core.BL;
using OBU.OBUCare.Web.Models;
using System.Collections.Specialized;
using OBUCare.Core.BL.Common;
using System.Transactions;
using OBUCare.Web.Infrastructure;
using log4net;
using System.Web.Security;
using OBUCare.Web.Areas.Sys.Models;
using WebMatrix.WebData;
using System.Data.SqlClient;


namespace OBUCare.Web.Controllers
{
    public class PartsController : Controller
    {
        //
        // GET: /Parts/

        ConfigMgr configMrg = new ConfigMgr();
        /// <summary>
        /// Entity context created with the controller and released in Dispose. Here it serves Find
        /// lookups, in-memory LINQ filters and raw count queries.
        /// </summary>
        OBU_CAREContext db = new OBU_CAREContext();
        /// <summary>
        /// Does every write (stock-in, transfer, sale, reversal, delete) and builds the search
        /// fragments and filtered lists. Disposed with the controller.
        /// </summary>
        OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        /// <summary>
        /// Supplies the centre agent and agent-by-number lookups that fill owners and the names
        /// shown on print pages.
        /// </summary>
        ISSUE_RPTContext issueDB = new ISSUE_RPTContext();

        /// <summary>
        /// Backed by session state. It reads as an empty string when the key is absent or holds a
        /// non-string. Incoming writes it and StockInPrint reads it.
        /// </summary>
        private string partsName { get { return (Session["partsName"] as string) ?? ""; } set { Session["partsName"] = value; } }
        /// <summary>
        /// Written by ConfirmTransfer and read by TransferPrint. It holds the name of the agent the
        /// first transferred row came from.
        /// </summary>
        private string fromAgent { get { return (Session["fromAgent"] as string) ?? ""; } set { Session["fromAgent"] = value; } }
        /// <summary>
        /// Written by ConfirmTransfer and read by TransferPrint. It holds the name of the agent the
        /// first transferred row went to.
        /// </summary>
        private string toAgent { get { return (Session["toAgent"] as string) ?? ""; } set { Session["toAgent"] = value; } }

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult ParentPage()
        {

            return View();
        }

        #region 部件库存管理

        /// <summary>
        /// 部件控制表格模版
        /// </summary>
        public ActionResult PartControl(int id)
        {
            // The int id is passed as the partial view's model.
            return PartialView("PartControl", id);
        }

        #region 部件入库打印

        /// <summary>
        /// 打印部件入库凭证
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult StockInPrint(string id)
        {
            // id is expected to be the comma-separated stock IDs that Incoming returns as retdata.
            // The view receives it unchanged.
            ViewBag.IDs = id;
            // The part name saved by the last successful Incoming in this session, or an empty
            // string if there was none.
            ViewBag.parts = partsName;
            return View();
        }
        /// <summary>
        /// 打印入库数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [GridAction]
        public ActionResult ListStockInDetails(string id)
        {
            //取得部件ID
            IEnumerable<View_PartsStockDetails> list = null;
            // An empty or null id skips the query, so the grid is built on a null list.
            if (!Utility.IsNullOrEmpty(id))
            {
                // Each comma-separated item goes through long.Parse, so only numbers reach the
                // filter text. For id "12,15" the filter is an IN list of 12 and 15. A non-numeric
                // item throws FormatException here, and nothing in this action catches it.
                var where = string.Format(" ID in ({0})", Utility.ConcatToString(id.Split(',').Select(i => long.Parse(i)).ToList(), ","));
                list = obuMgr.GetPartsStockIn(where);
            }

            // Wraps the rows in a GridModel for the grid's data call, which the GridAction
            // attribute marks.
            GridModel gridModel = new GridModel(list);
            return View(gridModel);
        }

        #endregion

        #region 部件入库

        /// <summary>
        /// 部件入库
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// 
        [HttpPost]
        public ActionResult Incoming(int PartType, int hidPartControlIndex, FormCollection form, string specAll)
        {        //打印 partsName
            // Cleared before any work, so a failed stock-in cannot leave a previous part name for
            // the print page.
            partsName = "";
            try
            {
                var partStocks = new List<PARTS_STOCK>();
                // specAll holds one spec ID per control index, in the same order as the form's
                // index suffixes. An entry of "undefined" marks a control with no spec, and that
                // control is skipped.
                var specAlls = specAll.Split(',').ToArray();//折分控件的具体ID值
                // hidPartControlIndex is how many control slots to scan. If it is larger than the
                // number of specAll entries, specAlls[i] throws, and the catch returns that
                // message with success false.
                for (int i = 0; i < hidPartControlIndex; i++)
                {
                    if (specAlls[i] != "undefined")
                    {
                        // ToInt(...).Value throws when the spec entry is not a number.
                        // getPartsStockInfo returns null for slots with no Supplier field, so
                        // those slots add no row.
                        PARTS_STOCK pStock = getPartsStockInfo(PartType, form, i, Utility.ToInt(specAlls[i]).Value);
                        if (pStock != null)//如果pStock为null表示没有下余内容，则不取出控件的数据信息
                            partStocks.Add(pStock);
                    }
                }
                // All rows are stored in one call. The IDs gathered on the next line are whatever
                // PartsStockIn leaves on the entities.
                obuMgr.PartsStockIn(partStocks);
                var sIDs = Utility.ConcatToString(partStocks.Select(i => i.ID).ToList(), ",");//返回已入库信息ID
                // Only the first row is used to look up the name, and every row carries the same
                // PARTS_ID (PartType). With no rows, FirstOrDefault gives null and the next access
                // throws. The caught error is returned as a failure after PartsStockIn has already
                // run with an empty list.
                var pType = db.PARTS_TYPE.Find(partStocks.FirstOrDefault().PARTS_ID);
                partsName = pType.PARTS_NAME;//此变量只在入库时用。
                // retdata is the comma-separated stock IDs, the form StockInPrint and
                // ListStockInDetails take as id.
                return Json(new { success = true, message = "", retdata = sIDs });
            }
            catch (Exception e)
            {
                // Any failure, including parse errors and failed lookups, returns its message with
                // success false. partsName stays empty in that case.
                return Json(new { success = false, message = e.Message });
            }
            finally
            {

            }
        }


        /// <summary>
        /// 获取界面上“部件控制表格模块”的具体输入值
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        private PARTS_STOCK getPartsStockInfo(int PartType, FormCollection form, int index, int specID)
        {
            // Returns null when the form has no Supplier field for this index, which is how
            // Incoming skips missing controls. Otherwise it reads Amount, RecordDate and Supplier
            // with the same index suffix. Each .Value throws if that field is missing or cannot be
            // parsed.
            PARTS_STOCK pStock = null;
            var names = form.AllKeys;
            if (names.Contains("Supplier" + index.ToText()))
            {
                pStock = new PARTS_STOCK();
                var currUser = UIUtility.GetCurrentUser();
                pStock.CREATED_BY = currUser.OPERATOR_NO;
                pStock.CREATED_DATE = System.DateTime.Now;
                // The owner is always the centre agent from issueDB, whoever is logged in, so
                // every stock-in is credited to the centre.
                pStock.OWNER = issueDB.GetCenterAgentNo().AgentNo;
                pStock.PARTS_COUNT = Utility.ToInt(form["Amount" + index.ToText()]).Value;
                pStock.PARTS_ID = PartType;
                pStock.PARTS_SPEC_ID = specID;
                pStock.RECORD_DATE = Utility.ToDateTime(form["RecordDate" + index.ToText()]).Value;
                // Spec name and supplier short name are copied onto the row. Both lookups must
                // find a record, or the member access throws and Incoming reports the error.
                pStock.SPEC_NAME = configMrg.GetPartsSpec(pStock.PARTS_SPEC_ID).SPEC_NAME;
                // Rows start at the DictTypeStatus.正常 status value.
                pStock.status = Utility.ToInt(DictTypeStatus.正常).Value;
                pStock.SUPPLIER_ID = Utility.ToInt(form["Supplier" + index.ToText()]).Value;
                pStock.SUPPLIER_NAME = configMrg.GetSupplier(pStock.SUPPLIER_ID).SHORTNAME;
            }
            return pStock;
        }

        #endregion

        #region 部件划拨

        /// <summary>
        /// 根据代理商查询部件库存信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IList<View_PartsStock> getViewPartsStock(string id)
        {
            // id is comma-separated and only the first item is used as the agent number. For
            // example, "A01,x" gives "A01".
            string[] sarr = id.Split(',');
            var agentNo = sarr[0];
            // An empty first item, as from "" or ",x", falls back to the centre agent from
            // configMrg.
            if (Utility.IsNullOrEmpty(agentNo)) agentNo = configMrg.GetCenterAgentNo().AgentNo;//如果没有传代理商号，则取服务中心
            // ToList always returns a list, never null, so the null check below only guards
            // against an empty result.
            var list = db.View_PartsStock.Where(p => p.Owner == agentNo).OrderBy(p => p.ID).ToList();
            if (list != null && list.Count() > 0)
            {
                //给不存在的ID赋值
                int i = 1;
                // After the rows are ordered by ID, they are renumbered 1, 2, 3 and so on in
                // memory. For three rows the IDs become 1, 2 and 3 whatever they were loaded as.
                Utility.Each(list, e =>
                {
                    e.ID = i++;
                });
            }
            return list;
        }
        /// <summary>
        /// 部件划拨
        /// </summary>
        /// <returns></returns>
        public ActionResult Transfer()
        {
            // The page opens on the centre agent's stock. The agent record is the model and its
            // stock rows go in ViewBag.Items.
            var agentInfo = configMrg.GetCenterAgentNo();
            string id = agentInfo.AgentNo;
            IList<View_PartsStock> objectOne = getViewPartsStock(id);
            ViewBag.Items = objectOne;
            return View(agentInfo);
        }

        /// <summary>
        /// Reloads the stock grid for another agent. id follows the first-item rule of
        /// getViewPartsStock.
        /// </summary>
        public ActionResult TransferGridView(string id)
        {
            IList<View_PartsStock> objectOne = getViewPartsStock(id);
            return View(objectOne);
        }

        [HttpPost]
        public ActionResult ConfirmTransfer(string Agent, string sAgent, int ItemCount, string txtComments)
        {
            try
            {
                var tranSferList = new List<PARTS_TRANSFER>();
                //代理商代码：Agent
                //目标代理商代码：sAgent
                //数量
                //拣选组合控件 第几个 ：PartsControlIndex
                //拣选组合控件 ：objectInfo0~n
                //表单控件(划拨数量) ： Amount+拣选组合控件第几个
                for (int i = 1; i <= ItemCount; i++)
                {
                    // Agent becomes AGENT_NO on every row and is the side shown as toAgent. Each
                    // row's OWNER comes from its serialized stock record.
                    PARTS_TRANSFER pTransFer = getPartsTransferInfo(Request.Form, i, Agent);
                    if (pTransFer != null)
                    {
                        pTransFer.Remark = txtComments;
                        tranSferList.Add(pTransFer);
                    }
                }

                // All rows go to Transfer in one call, and the rows' IDs are read after it
                // returns.
                obuMgr.Transfer(tranSferList);
                // If no row was built, FirstOrDefault gives null and this line throws after
                // Transfer has run. The catch then reports failure. An owner number with no agent
                // record shows the centre agent's name.
                fromAgent = issueDB.GetAgentByNo(tranSferList.FirstOrDefault().OWNER) != null
                           ? issueDB.GetAgentByNo(tranSferList.FirstOrDefault().OWNER).AgentName
                           : issueDB.GetCenterAgentNo().AgentName;

                // The same lookup for the receiving side, with the same fallback to the centre
                // agent's name.
                toAgent = issueDB.GetAgentByNo(tranSferList.FirstOrDefault().AGENT_NO) != null
                           ? issueDB.GetAgentByNo(tranSferList.FirstOrDefault().AGENT_NO).AgentName
                           : issueDB.GetCenterAgentNo().AgentName;
                // For IDs 5 and 9 the fragment is "ID in (5,9)". It is wrapped by KeepSql so the
                // print page can pass it back to a grid that unwraps it with KeptSql.
                var ids = Utility.ConcatToString(tranSferList.Select(i => i.ID).ToList(), ",");//要返回给打印的内容
                var where = string.Format("ID in ({0})", ids);
                return Json(new { success = true, message = "", retdata = UIUtility.KeepSql(where) });
            }
            catch (Exception e)
            {
                return Json(new { success = false, message = e.Message });
            }
        }




        /// <summary>
        /// 从界面取得划拨信息
        /// </summary>
        /// <param name="form"></param>
        /// <param name="index"></param>
        /// <param name="agent"></param>
        /// <returns></returns>
        private PARTS_TRANSFER getPartsTransferInfo(NameValueCollection form, int index, string agent)
        {
            // Returns null when the objectInfo field for this index is missing or the amount is
            // not positive. For example, Amount3 of "0", empty or non-numeric all give null.
            PARTS_TRANSFER pTransfer = null;
            var names = form.AllKeys;
            if (names.Contains("objectInfo" + index.ToText()))
            {
                // A missing or unparsable amount counts as 0, so it is skipped rather than raising
                // an error.
                var amount = form["Amount" + index.ToText()].ToInt() == null ? 0 : form["Amount" + index.ToText()].ToInt().Value;
                if (amount > 0)
                {
                    // objectInfo is URL-encoded JSON for one View_PartsStock row. It is decoded
                    // and then deserialized, and part, spec, supplier and owner are all copied
                    // from it as the client sent them.
                    var objectJson = HttpUtility.UrlDecode(form["objectInfo" + index.ToText()]);
                    var pView = JsonHelper.JsonDeserialize<View_PartsStock>(objectJson);

                    var opr = UIUtility.GetCurrentUser();
                    pTransfer = new PARTS_TRANSFER();
                    pTransfer.AGENT_NO = agent;
                    pTransfer.CREATED_BY = opr.OPERATOR_NO;
                    pTransfer.CREATED_DATE = DateTime.Now;
                    pTransfer.OWNER = pView.Owner;
                    pTransfer.PARTS_COUNT = amount;
                    pTransfer.PARTS_ID = pView.PARTS_ID;
                    pTransfer.PARTS_SPEC_ID = pView.PARTS_SPEC_ID;
                    // Both CREATED_DATE and RECORD_DATE are the server's current time, not a date
                    // entered on the form.
                    pTransfer.RECORD_DATE = System.DateTime.Now;
                    pTransfer.SPEC_NAME = pView.SPEC_NAME;
                    pTransfer.SUPPLIER_ID = pView.SUPPLIER_ID;
                    pTransfer.SUPPLIER_NAME = pView.SUPPLIER_NAME;
                    // Marks the row with the Parts_Transfer_Kind.划拨物 kind, one of the values the
                    // reversal search can filter on as TransferKind.
                    pTransfer.TRANSFER_KIND = Utility.ToInt(Parts_Transfer_Kind.划拨物).Value;
                    pTransfer.Status = Utility.ToInt(DictTypeStatus.正常).Value;
                }
            }
            return pTransfer;
        }

        /// <summary>
        /// 部件划拨打印
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult TransferPrint(string id)
        {
            // id is the KeepSql-wrapped fragment from ConfirmTransfer. It is passed on as the
            // model unchanged.
            var where = id;
            ViewBag.fromAgent = fromAgent;
            ViewBag.toAgent = toAgent;
            // The cast to object picks the View(object model) overload. Without it, View(string)
            // would treat the fragment as a view name.
            return View((object)where);
        }


        #endregion

        #region 部件划拨冲正

        public ActionResult Reversal()
        {
            return View();
        }

        /// <summary>
        /// 查找冲正数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        [GridAction]
        public ActionResult ListPartsTransfer(string sql, string searchSql)
        {
            // Reverses the KeepSql wrapping applied by ConfirmTransfer and ReversalSearch before
            // the fragments are combined into a WHERE clause.
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            try
            {
                var partsTransfers = getPartsTransfers(sql, searchSql).ToList();
                // Sorted newest first by CREATED_DATE in memory, after the whole filtered list has
                // been loaded.
                var model = new GridModel(partsTransfers.OrderByDescending(r => r.CREATED_DATE));
                return View(model);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 部件划拨信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="searchSql"></param>
        /// <returns></returns>
        private IEnumerable<View_Parts_Transfer> getPartsTransfers(string sql, string searchSql)
        {
            string wheresql = "";

            // With no search fragment the filter defaults to today. It runs from today's date up
            // to tomorrow's, as ToShortDateString formats them in the server culture. searchSql is
            // therefore never empty after this line.
            if (Utility.IsNullOrEmpty(searchSql))
                searchSql = " RECORD_DATE>='" + DateTime.Now.ToShortDateString() + "' AND RECORD_DATE<'" + DateTime.Now.AddDays(1).ToShortDateString() + "'";
            // Both parts present are joined with " and ". If sql is empty, the format just
            // prefixes a space to searchSql.
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                wheresql = sql + " and " + searchSql;
            else
                wheresql = string.Format("{0} {1}", sql, searchSql);

            IEnumerable<View_Parts_Transfer> partRansfers = obuMgr.GetPartsTransfers(wheresql);
            return partRansfers;
        }

        /// <summary>
        /// 冲正
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>true or flase</returns>
        [GridAction]
        public JsonResult ConfirmReversal(int id)
        {
            try
            {
                var opr = UIUtility.GetCurrentUser();
                // Reversal receives the current operator and returns the success flag that is
                // passed straight back to the page.
                var data = obuMgr.Reversal(id, opr);
                return Json(new { success = data, message = "" });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = ex.Message });
            }
        }
        /// <summary>
        /// 查询按条件查询冲正数据
        /// </summary>
        /// <param name="FromCreatedDate"></param>
        /// <param name="ToCreatedDate"></param>
        /// <param name="Supplier"></param>
        /// <param name="SpecName"></param>
        /// <param name="sAgentType"></param>
        /// <param name="sAgent"></param>
        /// <param name="AgentType"></param>
        /// <param name="Agent"></param>
        /// <param name="PartType"></param>
        /// <param name="TransferKind"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult ReversalSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Supplier, string SpecName, string sAgentType, string sAgent, string AgentType, string Agent, string PartType, string TransferKind)
        {
            try
            {
                // Each text filter passes through UIUtility.ChangAllTextToNull before
                // GetSearhReversalSql builds the fragment. The dates go in as given.
                string resql = obuMgr.GetSearhReversalSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(Supplier), UIUtility.ChangAllTextToNull(SpecName),
                                                                                      UIUtility.ChangAllTextToNull(sAgentType), UIUtility.ChangAllTextToNull(sAgent), UIUtility.ChangAllTextToNull(AgentType),
                                                                                      UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(PartType), UIUtility.ChangAllTextToNull(TransferKind));

                // The wrapped fragment is meant to come back as ListPartsTransfer's searchSql.
                return Json(new { retdata = UIUtility.KeepSql(resql), success = true, message = "" });
            }
            catch (Exception ex)
            {
                return Json(new { retdata = "", success = false, message = ex.Message });
            }
        }
        #endregion

        #region 部件销售功能
        public ActionResult Sell()
        {
            return View();
        }

        /// <summary>
        /// Returns the string "true" when the spec exists and has enough stock. Otherwise it
        /// returns the message to show, so callers compare against "true".
        /// </summary>
        private string CheckSpecAndCount(int partType, int supplier, int spec, int count)
        {
            // All values are ints, so only numbers are formatted into the query. The count checks
            // that spec ID belongs to both the given part type and supplier.
            string sql = string.Format("SELECT COUNT(1) FROM PARTS_SPECS WHERE PARTS_ID={0} AND ID={1} AND SUPPLIER_ID={2}"
                , partType, spec, supplier);
            int n = db.Database.SqlQuery<int>(sql).FirstOrDefault();

            string hasNum = "true";

            if (!(n > 0))
            {
                hasNum = "没有此型号的元器件，请重新选择！";
            }
            else
            {
                // Stock comes from getStockNumBy's anonymous object, read by property name
                // "StockNum". That value is the balance minus the number of normal-status sale
                // rows.
                int? stocknum = Utility.ToInt(Utility.GetValue(getStockNumBy(partType, spec.ToString()).Data, "StockNum"));
                // Written as a negation so that a null stock value counts as a shortage, since
                // null >= count is false. For example, stock 1 with count 2 gives a shortage.
                if (!(stocknum >= count))
                {
                    hasNum = "此型号的元器件库存不足！";
                }
            }
            return hasNum;
        }

        /// <summary>
        /// 部件销售管理表格模块中"确认"按钮的点击事件
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// 
        [HttpPost]
        public JsonResult ConfirmSell(List<PartsSellInfo> data)
        {
            // Read outside the try block, so a failure here is not turned into a JSON reply.
            OPERATOR opr = UIUtility.GetCurrentUser();
            try
            {
                JsonResult checkResult = null;
                // Every item is checked, and count is how many items in the request share its
                // SpecID. Two items on spec 7 need stock of at least 2. A later failing item
                // overwrites an earlier message, so the last failure is the one reported.
                Utility.Each(data, d =>
                {
                    string hasNum = CheckSpecAndCount(d.PartTypeID, d.SupplierID, d.SpecID, data.Count(x => x.SpecID == d.SpecID));
                    if (!(hasNum == "true"))
                    {
                        checkResult = Json(new { success = false, message = hasNum, retdata = "" });
                    }
                });
                if (checkResult != null)
                    return checkResult;

                // All items are sold in one SellParts call, and only after every item has passed
                // the check.
                long saleID = obuMgr.SellParts(data, opr);
                // Only the first item's OBU number is used to find the user number returned. An
                // empty list passes the checks and then throws here, and the catch reports that as
                // a failure.
                var oInfo = obuMgr.getObuInfoByObu(data[0].Obu_No);
                return Json(new { success = true, message = "", retdata = oInfo.USER_NO });
            }
            catch (Exception e)
            {
                return Json(new { success = false, message = Utility.GetErrorMessage(e), retdata = "" });
            }
        }

        /// <summary>
        /// 根据标签号捞取obu信息
        /// </summary>
        /// <param name="id">obu标签号</param>
        /// <returns>obu信息</returns>
        public JsonResult GetObuInfo(string id)
        {
            object dataObj = null;
            try
            {
                var obuInfo = obuMgr.getObuInfoByObu(id);

                // A null obuInfo throws here, and the catch reports the tag as not existing.
                if (obuInfo.LAST_OBU_NO != "")
                {
                    string LastNo = obuInfo.LAST_OBU_NO;
                    // Follows the chain of earlier tag numbers for the same user until it reaches
                    // a record with a blank LAST_OBU_NO, whose registration date is then used. For
                    // tag C pointing to B and B pointing to A, A's date is taken. If a link is not
                    // found, the loop stops and the tag keeps its own date.
                    while (true)
                    {
                        var obuInfo2 = issueDB.getRegisteBy(LastNo, obuInfo.USER_NO);
                        if (obuInfo2 != null)
                        {
                            if (obuInfo2.LAST_OBU_NO != null && obuInfo2.LAST_OBU_NO.Trim() != "")
                            {
                                LastNo = obuInfo2.LAST_OBU_NO;
                            }
                            else
                            {
                                obuInfo.REGISTE_DATE = obuInfo2.REGISTE_DATE;
                                break;
                            }
                        }
                        else break;

                    }

                }
                // Loads every spec-detail row and keeps the first normal-status range whose
                // START_NO to END_NO, compared as numbers, contains id. For example, id 1005
                // matches a row running 1000–1999. A non-numeric id or range value throws, and the
                // catch reports the tag as not existing.
                var specInfo = db.PARTS_SPECS_DETAIL.ToList().Where(i => (Convert.ToInt64(i.START_NO) <= Convert.ToInt64(id) && Convert.ToInt64(i.END_NO) >= Convert.ToInt64(id) && i.STATUS == Utility.ToInt(DictTypeStatus.正常).Value)).FirstOrDefault();
                // The placeholder text is returned for spec, supplier and part type when no range
                // matches, with stock 0 and no spec list.
                var SpecID = "请选择";
                var SupplierID = "请选择";
                var PartTypeID = "请选择";
                int? Stock = 0;
                IList<SelectListItem> specList = null;
                if (specInfo != null)
                {
                    SpecID = specInfo.PARTS_SPEC_ID.ToString();
                    // The matched spec gives the supplier and part type that drive the stock
                    // figure and the spec dropdown filled for the page.
                    var _specInfo = db.PARTS_SPECS.ToList().Where(i => i.ID == specInfo.PARTS_SPEC_ID).FirstOrDefault();
                    SupplierID = _specInfo.SUPPLIER_ID.ToString();
                    PartTypeID = _specInfo.PARTS_ID.ToString();
                    Stock = Utility.ToInt(Utility.GetValue(getStockNumBy(_specInfo.PARTS_ID, SpecID).Data, "StockNum"));
                    specList = getSpecs(Convert.ToInt32(SupplierID), _specInfo.PARTS_ID);
                }
                // RecordDate falls back to today's date when the tag has no registration date.
                dataObj = new { ObuNo = id, RecordDate = obuInfo.REGISTE_DATE == null ? DateTime.Now.ToShortDateString() : Convert.ToDateTime(obuInfo.REGISTE_DATE).ToShortDateString(), SpecList = specList, StockNum = Stock, SupplierID = SupplierID, SpecID = SpecID, partTypeID = PartTypeID, success = true, message = "" };
            }
            catch (Exception)
            {
                dataObj = new { ObuNo = "", RecordDate = "", success = false, message = "标签号不存在" };
            }

            // AllowGet lets this JSON answer GET requests, which MVC refuses by default.
            return Json(dataObj, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 根据部件规格ID获取界面上“部件单价”的赋值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult GetDDLPartsPrie(int id)
        {
            var list = new List<SelectListItem>();
            // -100 is the no-selection value and returns only a 0 price option. Any other id is
            // looked up in PARTS_TYPE and gives its price followed by 0.
            if (id != -100)
            {
                // If no part type matches, Find returns null and the next line throws, and nothing
                // in this action catches it.
                var parts = db.PARTS_TYPE.Find(id);
                list.Add(new SelectListItem() { Value = parts.PRICE.ToText(), Text = parts.PRICE.ToText() });
                list.Add(new SelectListItem() { Value = 0.ToText(), Text = 0.ToText() });
                return Json(list, JsonRequestBehavior.AllowGet);
            }
            else
            {
                list.Add(new SelectListItem() { Value = 0.ToText(), Text = 0.ToText() });
                return Json(list, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        #region 部件入库管理
        /// <summary>
        /// 部件入库管理
        /// </summary>
        /// <returns></returns>
        public ActionResult StockCallBack()
        {
            //设置查询条件
            ViewBag.StockType = "1";//默认入库
            // The page opens in stock-in mode with the type selector turned off.
            ViewBag.Enable = false;

            //获取入库类型
            IList<SelectListItem> stockin = new List<SelectListItem>();
            var list = new List<SelectListItem>();
            // Of the stock-type options, only the one with value "1" is kept, so the dropdown
            // offers that single choice.
            stockin = new ObuDropDownListHlper().GetInStockBy("全部", true, new KeyValuePair<string, string>("全部", "全部"));
            foreach (var item in stockin)
            {
                if (item.Value == "1")
                    list.Add(item);
            }

            ViewBag.ListData = list;
            return View();
        }

        /// <summary>
        /// 查询入库信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="searchSql"></param>
        /// <returns></returns>
        [GridAction]
        public ActionResult ListPartsStockIn(string sql, string searchSql)
        {
            // Unwraps the fragments from PartsStockInSearch before getPartsStockIn combines them.
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var list = getPartsStockIn(sql, searchSql).ToList();
            // Newest CREATED_DATE first, sorted in memory after loading.
            var sortedList = list.OrderByDescending(o => o.CREATED_DATE);
            GridModel gridModel = new GridModel(sortedList);
            return View(gridModel);
        }

        private IEnumerable<View_PartsStockDetails> getPartsStockIn(string sql, string searchSql)
        {
            var wheresql = "";
            // Both fragments present are joined with " and ". Otherwise the one present is used,
            // with a leading or trailing space.
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                wheresql = sql + " and " + searchSql;
            else
                wheresql = string.Format("{0} {1}", sql, searchSql);

            // Only when both fragments are empty does it default to today's RECORD_DATE range. It
            // then adds the stock-type condition for "1" from GetStrWhereByInStockBy.
            if (wheresql.Trim() == "")
                //默认查询当天入库
                wheresql = wheresql + " RECORD_DATE>='" + DateTime.Now.ToShortDateString() + "' and RECORD_DATE<'" +
                           DateTime.Now.AddDays(1).ToShortDateString() + "' AND " + obuMgr.GetStrWhereByInStockBy("1");


            return obuMgr.GetPartsStockIn(wheresql);
        }

        /// <summary>
        /// 查詢部件入库
        /// </summary>
        /// <param name="FromCreatedDate"></param>
        /// <param name="ToCreatedDate"></param>
        /// <param name="Supplier"></param>
        /// <param name="SpecName"></param>
        /// <param name="PartType"></param>
        /// <param name="Stock_type"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult PartsStockInSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Supplier, string SpecName, string PartType, string Stock_type)
        {
            try
            {
                // Each text filter passes through ChangAllTextToNull before
                // GetSearhPartsStockInSql builds the fragment. The result goes back wrapped by
                // KeepSql.
                string resql = obuMgr.GetSearhPartsStockInSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(Supplier), UIUtility.ChangAllTextToNull(SpecName), UIUtility.ChangAllTextToNull(PartType), UIUtility.ChangAllTextToNull(Stock_type));
                return Json(new { retdata = UIUtility.KeepSql(resql), success = true, message = "" });
            }
            catch (Exception ex)
            {
                return Json(new { retdata = "", success = false, message = ex.Message });
            }
        }
        /// <summary>
        /// 冲正
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult ConfirmCallBack(int ID)
        {
            try
            {
                // If no stock row has this ID, the balance check is skipped and StockCallBack
                // decides the outcome.
                PARTS_STOCK stock = db.PARTS_STOCK.Find(ID);
                long count = 0;
                if (stock != null)
                {
                    // Sums PARTS_COUNT over every row for the same part, spec and owner, giving
                    // that owner's remaining balance. The values come from the stored row, not
                    // from the request.
                    string strSql = " SELECT ISNULL(SUM(PARTS_COUNT),0) FROM PARTS_STOCK WHERE PARTS_ID='" + stock.PARTS_ID + "'  AND PARTS_SPEC_ID='" + stock.PARTS_SPEC_ID + "' AND OWNER='" + stock.OWNER + "'";
                    object objBalNum = new DatabaseHelper().ExecuteScalarSql(strSql);
                    if (objBalNum != null) count = Convert.ToInt64(objBalNum);
                    // A row larger than the balance means some of it has already moved out. For
                    // example, a row of 10 against a balance of 6 is refused.
                    if (stock.PARTS_COUNT > count)
                    {
                        return Json(new { success = false, message = "该库存已划拨，不允许操作冲正" });
                    }
                }

                var success = obuMgr.StockCallBack(ID, UIUtility.GetCurrentUser());
                // The reply carries StockCallBack's flag with a fixed message text.
                return Json(new { success = success, message = "冲正成功" });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, message = ex.Message });
            }
        }

        #endregion
        #region Common

        /// <summary>
        /// 库存数量
        /// </summary>
        public JsonResult getStockNumBy(int partID, string specID)
        {
            long StockNum = 0;
            try
            {
                // The placeholder text, "0" or blank means no spec was chosen, and the stock
                // returned is 0. A null specID throws on Trim and ends up in the catch, which also
                // returns 0.
                if (specID == "请选择" || specID == "0" || specID.Trim() == "")
                {
                    return Json(new { success = false, message = " ", StockNum = 0 });
                }
                else
                {
                    var o = UIUtility.GetCurrentUser();
                    // specID goes through ToInt before it is placed in the text, so only a number
                    // reaches the query. The balance is taken for the logged-in user's agent, not
                    // for an agent passed in.
                    string strSql = " SELECT ISNULL(SUM(PARTS_COUNT),0) FROM PARTS_STOCK WHERE PARTS_ID='" + partID + "'  AND PARTS_SPEC_ID='" + Utility.ToInt(specID).Value + "' AND OWNER='" + o.AgentNo + "'";
                    object objBalNum = new DatabaseHelper().ExecuteScalarSql(strSql);
                    long BalNum = 0;
                    if (objBalNum != null) BalNum = Convert.ToInt64(objBalNum);
                    //获取销售数量
                    var Parts_Sales = db.PARTS_SALE.ToList().Where(i => i.PARTS_SPEC_ID == Utility.ToInt(specID).Value && i.AGENT_NO == o.AgentNo && i.PARTS_ID == partID && i.STATUS == Utility.ToInt(DictTypeStatus.正常).Value).ToList();
                    // For example, a balance of 10 with 3 sale rows gives 7. The result can be
                    // negative if sales outnumber the balance.
                    StockNum = BalNum - Parts_Sales.Count();
                    // success is false on every path, and the callers shown here read only
                    // StockNum.
                    return Json(new { success = false, message = " ", StockNum = StockNum });
                }
            }
            catch (Exception)
            {
                return Json(new { success = false, message = "获取库存数量失败", StockNum = 0 });
            }
        }

        /// <summary>
        /// 根据厂商级联更新规格下拉框
        /// </summary>    
        [HttpPost]
        public JsonResult _getSpecs(string supplierID, string PartsType)
        {
            // Both dropdowns must have a real choice, otherwise only the placeholder is returned.
            // Convert.ToInt16 throws on any other non-numeric value.
            if (supplierID != "请选择" && PartsType != "请选择")
            {
                // An empty spec list gets a single "0" entry with text 无. A non-empty one gets the
                // placeholder inserted first, so the first option is never a real spec.
                var list = new ObuDropDownListHlper().GetPartsSpecs(null, Convert.ToInt16(supplierID), Convert.ToInt16(PartsType), true);
                if (list.Count() == 0)
                    list.Add(new SelectListItem() { Value = "0", Text = "无" });
                else
                    list.Insert(0, new SelectListItem() { Value = "请选择", Text = "请选择" });
                return Json(new SelectList(list, "Value", "Text"), JsonRequestBehavior.AllowGet);
            }
            else
            {
                var list = new List<SelectListItem>();
                list.Insert(0, new SelectListItem() { Value = "请选择", Text = "请选择" });
                return Json(new SelectList(list, "Value", "Text"), JsonRequestBehavior.AllowGet);
            }
        }
        [HttpPost]
        public IList<SelectListItem> getSpecs(int supplierID, int PartsType)
        {
            // The same list rules as _getSpecs, but it takes ints and returns the raw list that
            // GetObuInfo puts in its reply.
            var list = new ObuDropDownListHlper().GetPartsSpecs(null, supplierID, PartsType, true);
            if (list.Count() == 0)
                list.Add(new SelectListItem() { Value = "0", Text = "无" });
            else
            {
                list.Insert(0, new SelectListItem() { Value = "请选择", Text = "请选择" });
            }

            return list;
        }

        #endregion

        #region 零部件销售查询
        public ActionResult SaleMgr()
        {
            return View();
        }

        /// <summary>
        /// 查询部件销售数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        [GridAction]
        public ActionResult ListPartsSale(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var list = getPartsSale(sql, searchSql).ToList();
            GridModel model = new GridModel(list.OrderByDescending(r => r.CREATED_DATE));
            return View(model);
        }

        /// <summary>
        /// 部件销售信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="searchSql"></param>
        /// <returns></returns>
        private IEnumerable<View_PARTS_SALE> getPartsSale(string sql, string searchSql)
        {

            //菜单与网点取自登录用户的权限，与销售管理页相同
            var menuNames = UIUtility.getMenuName("/Parts/SaleMgr");
            // The agent number comes from the user's rights on the SaleMgr menu and is sent as the
            // @agentNo parameter, not written into the text.
            string agentNO = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuNames);
            var agentParam = new SqlParameter("@agentNo", agentNO);

            var wheresql = "";
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                wheresql = sql + " and " + searchSql;
            else
                wheresql = string.Format("{0} {1}", sql, searchSql);


            // agentNO is reused to hold the condition to append. An empty agent number adds no
            // agent filter.
            agentNO = agentNO == "" ? "" : " AND AGENT_NO=@agentNo";
            var o = UIUtility.GetCurrentUser();
            //权限代码处理
            string OPType = UIUtility.getOperatorByModule(o, Convert.ToInt32(menuNames));//取的当前登录用户的权限类型
            // Rights type "6" adds a condition limiting results to rows the current operator
            // created.
            if (OPType == "6")//限制操作者只能查询当前登录操作者
                agentNO = agentNO + " AND CREATED_BY='" + o.OPERATOR_NO + "'";

            // With no fragments the filter is today's REPORT_DATE range, so the appended agent
            // condition always follows an existing clause.
            if (wheresql.Trim() == "")
                wheresql = "  [REPORT_DATE]>='" + DateTime.Now.ToShortDateString() + "' AND [REPORT_DATE] <'" + DateTime.Now.AddDays(1).ToShortDateString() + "' ";

            // For example, with no search and an agent set, the clause is today's range followed
            // by " AND AGENT_NO=@agentNo".
            var sale = obuMgr.GetPartsSale(wheresql + agentNO, agentParam);
            return sale;
        }

        /// <summary>
        /// 销售查詢
        /// </summary>
        /// <param name="FromCreatedDate"></param>
        /// <param name="ToCreatedDate"></param>
        /// <param name="PartType"></param>
        /// <param name="Supplier"></param>
        /// <param name="SpecName"></param>
        /// <param name="AgentType"></param>
        /// <param name="Agent"></param>
        /// <param name="Operator"></param>
        /// <param name="ObuNo"></param>
        /// <param name="Amount"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult PartsSaleSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string PartType, string Supplier, string SpecName, string AgentType, string Agent, string Operator, string ObuNo, string Amount)
        {
            try
            {
                // ObuNo and Amount are trimmed, with null turned into "" first so Trim cannot
                // throw.
                string resql = obuMgr.GetSearhPartsSaleSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(PartType), UIUtility.ChangAllTextToNull(Supplier), UIUtility.ChangAllTextToNull(SpecName),
                                                                                      UIUtility.ChangAllTextToNull(AgentType), UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(Operator), (UIUtility.ChangAllTextToNull(ObuNo) ?? "").Trim(), (UIUtility.ChangAllTextToNull(Amount) ?? "").Trim());

                return Json(new { retdata = UIUtility.KeepSql(resql), success = true, message = "" });
            }
            catch (Exception ex)
            {
                return Json(new { retdata = "", success = false, message = ex.Message });
            }
        }

        #endregion

        #region 删除元器件信息

        /// <summary>
        ///  删除元器件信息
        /// </summary>
        /// <param name="ID">元器件ID</param>
        /// <param name="Remark">删除原因</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult DeleteData(string ID, string Remark)
        {
            string message = null;

            try
            {
                int getID;
                // A non-integer ID is rejected without calling the manager.
                if (Int32.TryParse(ID, out getID))
                {
                    //如果当前条元器件信息已经成功入账或已明细到某个工单的，则提示用户该元器件已经使用。
                    string otherData = obuMgr.GetOtherRarts(getID);
                    //如果发票涉及其他业务则提示发票涉及业务
                    string otherInvoice = obuMgr.GetOtherInvoice(obuMgr.GetOpertionIdByPartsId(getID)) ? "此元器件信息的发票涉及其他业务流水，请重新提交其他流水的发票信息" : "";
                    // The two notes gathered above are worked out before the delete and are only
                    // shown when it succeeds.
                    var currentUser = UIUtility.GetCurrentUser();
                    // DeleteParts fills message through ref, and that text is shown when it
                    // returns false.
                    if (obuMgr.DeleteParts(getID, Remark, currentUser.OPERATOR_NO, currentUser.AgentNo, ref message))
                    {
                        return Json(new { success = true, message = ("删除成功" + otherData + otherInvoice) });
                    }
                    else
                    {
                        return Json(new { success = false, message = "删除失败：" + message });
                    }
                }
                else
                {
                    return Json(new { success = false, message = "删除失败，ID为非整数" });
                }
            }
            catch (Exception)
            {
                // Any exception gets a fixed message, and its details are not returned.
                return Json(new { success = false, message = "未知错误，请联系管理员" });
            }
        }

        #endregion

        #endregion

        protected override void Dispose(bool disposing)
        {
            // All four data objects are released however disposing is set, before the base class
            // cleans up.
            db.Dispose();
            obuMgr.Dispose();
            configMrg.Dispose();
            issueDB.Dispose();
            base.Dispose(disposing);
        }
    }
}
