/*
 * Serves the parts stock-in and parts sale report pages. View actions render the pages, the search
 * actions turn posted filter fields into a condition string returned as JSON, and the grid actions
 * take that string back, join it with a second condition and ask OBUCareOrderMgr for the rows
 * shown in a Telerik grid. When no condition arrives, both grid queries fall back to today's
 * records. The sale query is also narrowed by the logged-in user's agent number and, for one
 * operator type, by creator. getSpecs fills a dependent spec drop-down from a supplier choice.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Telerik.Web.Mvc;
using OBUCare.Core.BL;
using OBUCare.Core.DataAccess;
using OBUCare.Web.Infrastructure;
using OBUCare.Core.Models;
using OBUCare.Core.Common;
using System.Data;
using System.Data.SqlClient;
using OBUCare.Core.BL.OrderObjs;

namespace OBUCare.Web.Controllers
{
    public class PartsReportController : Controller
    {
        /// <summary>
        /// These objects live for one controller instance; db and obuMgr are released in Dispose.
        /// </summary>
        OBU_CAREContext db = new OBU_CAREContext();
        OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        ConfigMgr configMrg = new ConfigMgr();

        /// <summary>
        /// Index renders the Transaction view directly, so both actions show the same page.
        /// </summary>
        public ActionResult Index()
        {
            return View("Transaction");
        }

        /// <summary>
        /// 调配
        /// </summary>
        /// <returns></returns>
        public ActionResult Transaction()
        { 
           
            return View();
        }

        public ActionResult StockIn()
        {
            ViewBag.StockType = "全部";
            IList<SelectListItem> inStockList = new List<SelectListItem>();
            // The empty list from the previous line is replaced. GetInStockBy adds a "全部" entry,
            // passed as both key and value, which matches the "全部" default in ViewBag.StockType.
            inStockList=new ObuDropDownListHlper().GetInStockBy("全部", true, new KeyValuePair<string, string>("全部", "全部"));
            
            ViewBag.ListData = inStockList;
            return View();
        }

         [GridAction]
        public ActionResult ListPartsStockIn(string sql,string searchSql)
        {
            // Both strings pass through UIUtility.KeptSql before reaching the query, just as the
            // search actions pass their result through UIUtility.KeepSql before sending it.
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            List<View_PartsStockDetails> PartsStockIns = getPartsStockIn(sql, searchSql).ToList();
            // All matching rows are loaded first and then sorted in memory, newest CREATED_DATE
            // first.
            var gridModel = new GridModel
            {
                Data = PartsStockIns.OrderByDescending(m => m.CREATED_DATE),
            };
            return View(gridModel);
        }


        /// <summary>
        /// Two non-empty parts are joined with " and ". Otherwise the parts are formatted with a
        /// space between them, so a single empty part leaves only the other plus whitespace.
        /// </summary>
        private IEnumerable<View_PartsStockDetails> getPartsStockIn(string sql,string searchSql)
        {
                string where = "";
                if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                    where = sql + " and " + searchSql;
                else
                    where = string.Format("{0} {1}", sql, searchSql);

                // Trim catches the lone space that string.Format yields when both parts are null
                // or empty. The default RECORD_DATE range runs from today's short date up to, but
                // not including, tomorrow's, so the literal follows the server culture's date
                // format.
                if (where.Trim() == "")
                    where = where +
                           " RECORD_DATE>='" + DateTime.Now.ToShortDateString() + "' and RECORD_DATE<'" + DateTime.Now.AddDays(1).ToShortDateString() + "'";

                var orderSearchResults = obuMgr.GetPartsStockIn(where);
                return orderSearchResults;
        }

         [HttpPost]
        public JsonResult PartsStockInSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate,string Supplier,string SpecName,string PartType,string StockType)
        {
            try
            {
                // Blank-like filter values go through ChangAllTextToNull before
                // GetSearhPartsStockInSql builds the condition. The success flag tells the client
                // whether sql is usable.
                string sql = obuMgr.GetSearhPartsStockInSql(FromCreatedDate,ToCreatedDate,
                       UIUtility.ChangAllTextToNull(Supplier),
                        UIUtility.ChangAllTextToNull(SpecName),
                        UIUtility.ChangAllTextToNull(PartType),
                        UIUtility.ChangAllTextToNull(StockType));
                return Json(new
                {
                    sql=
                    UIUtility.KeepSql(sql),
                    success = true,
                    error = ""
                });
            }
            catch
            (Exception ex)
            {
                // Any exception while building the condition comes back as success false with its
                // message and an empty sql, rather than as an error response.
                return Json(new
                {
                    sql = "",
                    success = false,
                    error = ex.Message
                });
            }

        }

         /// <summary>
         /// 配件收发
         /// </summary>
         /// <returns></returns>
         public ActionResult Sale()
         {
             return View();
         }


         /// <summary>
         /// Same flow as ListPartsStockIn, applied to sale rows from getPartsSale.
         /// </summary>
         [GridAction]
         public ActionResult ListPartsSale(string sql, string searchSql)
         {
             sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
             List<View_PARTS_SALE> tPartsSale = getPartsSale( sql, searchSql).ToList();
             var gridModel = new GridModel
             {
                 Data = tPartsSale.OrderByDescending(r => r.CREATED_DATE),
             };
             return View(gridModel);
         }
      

        private IEnumerable<View_PARTS_SALE> getPartsSale(string sql, string searchSql)
        {
            //菜单与网点取自登录用户的权限，与销售查询页相同
            string menuNames = UIUtility.getMenuName("/PartsReport/Sale");
            // The agent number comes from the current user's rights for the menu found by the Sale
            // page path. menuNames is later passed to Convert.ToInt32, so it must be numeric text
            // or that call throws.
            string agentNO = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuNames);
            // The parameter captures the real agent number before agentNO is reused below as SQL
            // text.
            var agentParam = new SqlParameter("@agentNo", agentNO);
            string where = "";
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                where = sql + " and " + searchSql;
            else
                where = string.Format("{0} {1}", sql, searchSql);

            // An empty agent number adds no clause; otherwise the clause refers to @agentNo
            // instead of embedding the value.
            agentNO = agentNO == "" ? "" : " AND AGENT_NO=@agentNo";

            OPERATOR operatorInfo = UIUtility.GetCurrentUser();
           string operatorType= UIUtility.getOperatorByModule(operatorInfo,Convert.ToInt32(menuNames));
            // When getOperatorByModule returns "6" for this menu, rows are further limited to
            // those created by the current operator.
            if (operatorType=="6")
            {
                agentNO = agentNO + " AND CREATED_BY='" + operatorInfo.OPERATOR_NO + "'";
            }

            // After this step the condition is never blank, so the agent and creator clauses,
            // which start with AND, always follow a real condition.
            if (where.Trim() == "")
                where = where +
                         "  [REPORT_DATE]>='" + DateTime.Now.ToShortDateString() + "' AND [REPORT_DATE] <'" + DateTime.Now.AddDays(1).ToShortDateString() + "' ";

            var orderSearchResults = obuMgr.GetPartsSale(where+agentNO, agentParam);
            
            return orderSearchResults;
            
        }



        [HttpPost]
        public JsonResult PartsSaleSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string PartType, string Supplier,
            string SpecName, string AgentType, string Agent, string Operator, string ObuNo, string Amount)
        {
            try
            {
                // Same JSON contract as PartsStockInSearch. ObuNo and Amount are trimmed, and a
                // null from ChangAllTextToNull becomes an empty string for them, while the other
                // fields stay null.
                string sql = obuMgr.GetSearhPartsSaleSql(FromCreatedDate, ToCreatedDate,
                       UIUtility.ChangAllTextToNull(PartType), 
                       UIUtility.ChangAllTextToNull(Supplier),
                        UIUtility.ChangAllTextToNull(SpecName),
                        UIUtility.ChangAllTextToNull(AgentType),
                        UIUtility.ChangAllTextToNull(Agent),
                        UIUtility.ChangAllTextToNull(Operator),
                        (UIUtility.ChangAllTextToNull(ObuNo) ?? "").Trim(),
                        (UIUtility.ChangAllTextToNull(Amount) ?? "").Trim());

                return Json(new
                {
                    sql = UIUtility.KeepSql(sql),
                    success = true,
                    error = ""
                });
            }
            catch
            (Exception ex)
            {
                return Json(new
                {
                    sql = "",
                    success = false,
                    error = ex.Message
                });
            }

        }

        [HttpPost]
        public JsonResult getSpecs(string supplierID)
        {
            int supplierIDInt = 0;
            // "全部" maps to supplier ID 0. Any other text must parse as an integer, or
            // Convert.ToInt32 throws.
            if (supplierID == "全部")
                supplierIDInt = 0;
            else

                supplierIDInt = Convert.ToInt32(supplierID);
            IList<SelectListItem> PartsTypeList = new ObuDropDownListHlper().GetPartsSpecs(null, supplierIDInt, true);
            // An empty spec list gets a single "无" item with value 0. Otherwise "全部" is placed
            // first so the user can pick all specs.
            if (PartsTypeList.Count() == 0)
                PartsTypeList.Add(new SelectListItem() { Value = "0", Text = "无" });
            else
                PartsTypeList.Insert(0, new SelectListItem() { Value = "全部", Text = "全部" });
            return Json(new SelectList(PartsTypeList, "Value", "Text"), JsonRequestBehavior.AllowGet);
        } 

        /// <summary>
        /// Releases the context and the order manager before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            obuMgr.Dispose();
            base.Dispose(disposing);
        }

    }
}
