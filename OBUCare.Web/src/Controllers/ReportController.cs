/*
 * Builds the report pages for repair orders: daily cashier summaries, invoices, transaction logs,
 * supplier price, fault, settlement and turnaround statistics, part sales and stock, OBU
 * replacement counts and per-OBU history. Most reports make one round trip. A POST Search action
 * turns form fields into SQL condition fragments and returns them as JSON through
 * UIUtility.KeepSql. A GridAction List action takes values of that kind, restores them with
 * UIUtility.KeptSql, splices them into a query run through obuMgr, the db context or
 * DatabaseHelper, and wraps the rows in a Telerik GridModel. Export actions reuse the same query
 * methods and fill an .xls template under /Templates through ExportHelper: data rows first, then
 * headers, totals and dates in ExportAddionalInfomation callbacks that read ep.LastRowIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using OBUCare.Core.DataAccess;
using System.Transactions;
using System.Web.Script.Serialization;
using System.IO;
using System.Web;
using OBUCare.Web.Models;
using System.Web.Mvc;
using OBUCare.Web.Infrastructure;
using OBUCare.Core.Models;
using OBUCare.Core.Common;
using OBUCare.Core.BL;
using Telerik.Web.Mvc;

namespace OBUCare.Web.Controllers
{
    public class ReportController : Controller
    {
        /// <summary>
        /// Both data sources live as long as this controller instance and are released in Dispose.
        /// db is the context used for raw SqlQuery calls and for the SUPPLIERS and PARTS_SPECS
        /// sets. obuMgr builds search fragments and returns the invoice, money, transaction and
        /// invoice-list rows.
        /// </summary>
        private OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        OBU_CAREContext db = new OBU_CAREContext();

        /// <summary>
        /// Runs the base controller's disposal, then releases obuMgr and db, which were created
        /// with the controller. The extra OBU_CAREContext created in ListTransactionSqlItems and
        /// the DatabaseHelper instances made inside methods are not part of this disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            obuMgr.Dispose();
            db.Dispose();
        }

        /// <summary>
        /// Requests to the controller root go straight to the daily report page.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("Daily");
        }

        public ActionResult ParentPage()
        {
            return View();
        }

        /// <summary>
        /// 每日报告
        /// </summary>
        /// <returns></returns>
        public ActionResult Daily()
        {
            return View();
        }

        /// <summary>
        /// Grid data source for the daily page's invoice table. Both incoming values are restored
        /// with UIUtility.KeptSql, handed to getOperatorInvoices, and the rows are wrapped in a
        /// GridModel so the GridAction binding can page and sort them.
        /// </summary>
        [GridAction]
        public ActionResult ListOperatorInvoicesSqlItems(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var priceItems = getOperatorInvoices(sql, searchSql);

            var numberGridModel = new GridModel(priceItems);

            return View(numberGridModel);
        }

        /// <summary>
        /// Assembles the WHERE text for obuMgr.GetOperatorInvoices in a fixed order: the caller's
        /// conditions, a default today window if those are blank, the agent clause, then the
        /// operator clause. Both access clauses start with AND, so something must always come
        /// before them; the default window guarantees that when sql and searchSql are both empty.
        /// PrintDaily and exportDailyReport reuse this method, so any change here also changes the
        /// printed and exported daily reports.
        /// </summary>
        private IEnumerable<View_Operator_InvoiceInfos> getOperatorInvoices(string sql, string searchSql)
        {
            //菜单与网点取自登录用户的权限，与日报页相同
            string menuNames = UIUtility.getMenuName("/Report/Daily");
            // The agent comes from the current user's permissions on the /Report/Daily menu. An
            // empty result adds no AGENT_NO filter. Otherwise the clause refers to @p0, and the
            // agent code is passed as the second argument to GetOperatorInvoices so it can fill
            // that placeholder.
            string agent = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuNames);
            string agentNo = agent == "" ? "" : " AND AGENT_NO=@p0";

            string hisSql = "";
            // With sql "A=1" and searchSql "B=2" the result is "A=1 and B=2". If either one is
            // empty, string.Format just places them side by side, e.g. "A=1 " with a trailing
            // space. If both are empty the result is a single space, which the next line treats as
            // blank.
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                hisSql = sql + " and " + searchSql;
            else
                hisSql = string.Format("{0} {1}", sql, searchSql);

            // Used only when the caller gave no conditions: RECORD_TIME from today's date
            // inclusive up to tomorrow's date exclusive. The dates are written with
            // ToShortDateString, so their text follows the server's current culture.
            string createdSql = (hisSql.Trim() == "") ? " [RECORD_TIME]>='" + DateTime.Now.ToShortDateString() + "' AND [RECORD_TIME] <'" + DateTime.Now.AddDays(1).ToShortDateString() + "' " : "";

            //权限
            OPERATOR user = UIUtility.GetCurrentUser();
            // menuNames is parsed with Convert.ToInt32, so getMenuName must return a numeric text
            // or this throws. When the module check returns "6", the query is also limited to rows
            // whose OPERATOR_NO equals the logged-in operator's number.
            var currentMouldModule = UIUtility.getOperatorByModule(user, Convert.ToInt32(menuNames));
            string sqlWhere = "";
            if (currentMouldModule == "6")
                sqlWhere = " AND OPERATOR_NO='" + UIUtility.GetCurrentUser().OPERATOR_NO + "' ";

            var result = obuMgr.GetOperatorInvoices(hisSql + createdSql + agentNo + sqlWhere, agent);

            return result;
        }

        /// <summary>
        /// Grid data source for the daily page's received/returned money table. It follows the
        /// invoice action step for step, but reads View_Received_Returned_Money.
        /// </summary>
        [GridAction]
        public ActionResult ListOperatorReceivedReturnedMoneySqlItems(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var priceItems = getOperatorReceivedReturnedMoney(sql, searchSql);

            var numberGridModel = new GridModel(priceItems);

            return View(numberGridModel);
        }

        private IEnumerable<View_Received_Returned_Money> getOperatorReceivedReturnedMoney(string sql, string searchSql)
        {
            //菜单与网点取自登录用户的权限，与日报页相同
            string menuNames = UIUtility.getMenuName("/Report/Daily");
            string agent = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuNames);
            string agentNo = agent == "" ? "" : " AND AGENT_NO=@p0";

            string hisSql = "";
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                hisSql = sql + " and " + searchSql;
            else
                hisSql = string.Format("{0} {1}", sql, searchSql);

            string createdSql = (hisSql.Trim() == "") ? " [RECORD_TIME]>='" + DateTime.Now.ToShortDateString() + "' AND [RECORD_TIME] <'" + DateTime.Now.AddDays(1).ToShortDateString() + "' " : "";

            //权限
            OPERATOR user = UIUtility.GetCurrentUser();
            var currentMouldModule = UIUtility.getOperatorByModule(user, Convert.ToInt32(menuNames));
            string sqlWhere = "";
            if (currentMouldModule == "6")
                sqlWhere = " AND OPERATOR_NO='" + UIUtility.GetCurrentUser().OPERATOR_NO + "' ";

            var result = obuMgr.GetOperatorReceivedReturnedMoney(hisSql + createdSql + agentNo + sqlWhere, agent);

            return result;
        }

        /// <summary>
        /// Called by the daily page's search form. It returns the stored condition fragment plus a
        /// warning when the agent still has repair transactions today without a print record. A
        /// null txtOperator makes Trim throw; the catch turns that, like any other failure, into
        /// success=false carrying the exception message.
        /// </summary>
        [HttpPost]
        public ActionResult DailySearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Operator, string Agent, string txtOperator)
        {
            try
            {
                var sql = obuMgr.GetSearhDailyReportSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(Operator), UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(txtOperator.Trim()));
                // The agent clause here uses the postInfo alias, because it is spliced into
                // TransactionController.getTransLogs' query and not into the report views. Agent
                // ?? "" makes sure a value is always passed for @p0.
                var agentNo = (Agent == null || Agent == "") ? "" : " AND postInfo.AGENT_NO=@p0";
                // Limits the count to today's log rows that have no joined prints row (prints.ID
                // IS NULL). Only the count is used, to decide whether to warn.
                var dateSql = " AND RECORD_TIME>='" + DateTime.Now.ToShortDateString() + "' AND RECORD_TIME<'" + DateTime.Now.AddDays(1).ToShortDateString() + "'  AND prints.ID IS NULL ";
                var transCount = new TransactionController().getTransLogs(agentNo + dateSql, Agent ?? "").Count();
                var transMsg = "";
                if (transCount > 0)
                    transMsg = "今日还有未提交流水的维修业务";
                // msg is empty when nothing is pending. success stays true even when the warning
                // is set, so the page receives both the fragment and the message.
                return Json(new { sql = UIUtility.KeepSql(sql), success = true, msg = transMsg });
            }
            catch (Exception e)
            {
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }

        /// <summary>
        /// Renders the printable daily report. The model is the invoice list merged so that each
        /// fee type has one row. The money-table totals and the header values go into ViewBag. When
        /// no invoices match, the model stays null and the header keeps the initial date text and
        /// the user's agent name.
        /// </summary>
        public ActionResult PrintDaily(string sql, string DailySql, DateTime? StartDate, DateTime? EndDate, string agentNo)
        {
            sql = UIUtility.KeptSql(sql); DailySql = UIUtility.KeptSql(DailySql);
            var endDate = EndDate;
            var startDate = StartDate;

            // Initial header values. If a date is missing, only the "~" separator plus whatever
            // Utility.ToText gives for the missing date remains. These values are replaced below
            // when invoices exist.
            ViewBag.recordDate = Utility.ToText(startDate, "yyyy-MM-dd") + "~" + Utility.ToText(endDate, "yyyy-MM-dd");
            ViewBag.agent_name = UIUtility.GetCurrentUser().AgentName;

            var operatorInvoices1 = getOperatorInvoices(sql, DailySql);
            List<View_Operator_InvoiceInfos> operatorInvoices = null;
            if (operatorInvoices1 != null && operatorInvoices1.Count() > 0)
            {
                operatorInvoices = operatorInvoices1.Select(i => i).ToList();
                //日期（搜不出来日期的情况下给默认值）
                var recordDate = "全部";
                // With both dates set the header reads "from~to". With one date it shows only that
                // date. With neither, and ToText returning empty for a null date, the text falls
                // back to today's short date on both sides of "~".
                if (endDate.HasValue && startDate.HasValue)
                {
                    recordDate = string.Format("{0}~{1}", Utility.ToText(startDate, "yyyy-MM-dd"), Utility.ToText(endDate, "yyyy-MM-dd"));
                }
                else
                {
                    recordDate = endDate.HasValue ? Utility.ToText(endDate, "yyyy-MM-dd") : Utility.ToText(startDate, "yyyy-MM-dd");
                }

                if (Utility.IsNullOrEmpty(recordDate))
                {
                    recordDate = DateTime.Now.ToShortDateString() + "~" + DateTime.Now.ToShortDateString();
                }
                ViewBag.recordDate = recordDate;
                if (operatorInvoices.Count > 0)
                {
                    // The header agent name is taken from the first invoice row and replaces the
                    // user's own AgentName. It is also copied into every placeholder row added
                    // below.
                    ViewBag.agent_name = operatorInvoices[0].AGENT_NAME;

                    View_Operator_InvoiceInfos inciInfo;
                    //维修费
                    inciInfo = operatorInvoices.FirstOrDefault(iv => iv.FeeType == "维修费");
                    if (inciInfo == null)
                    {
                        inciInfo = new View_Operator_InvoiceInfos();
                        inciInfo.AGENT_NAME = operatorInvoices[0].AGENT_NAME;
                        inciInfo.FeeType = "维修费";
                        operatorInvoices.Add(inciInfo);
                    }

                    //服务费 已经是城市服务费
                    inciInfo = operatorInvoices.FirstOrDefault(iv => iv.FeeType == "服务费");
                    if (inciInfo == null)
                    {
                        inciInfo = new View_Operator_InvoiceInfos();
                        inciInfo.AGENT_NAME = operatorInvoices[0].AGENT_NAME;
                        inciInfo.FeeType = "服务费";
                        operatorInvoices.Add(inciInfo);
                    }

                    //押金
                    inciInfo = operatorInvoices.FirstOrDefault(iv => iv.FeeType == "押金");
                    if (inciInfo == null)
                    {
                        inciInfo = new View_Operator_InvoiceInfos();
                        inciInfo.AGENT_NAME = operatorInvoices[0].AGENT_NAME;
                        inciInfo.FeeType = "押金";
                        operatorInvoices.Add(inciInfo);
                    }

                    var incilists = new List<View_Operator_InvoiceInfos>();

                    // Collapses the list to one row per distinct FeeType. Example: two "维修费" rows
                    // with Amount 30 and 20 become a single "维修费" row with Amount 50, and likewise
                    // for FUND_AMOUNT and InvoiceCount. AGENT_NAME, AGENT_NO and INVOICE_TYPE come
                    // from the first row of that type.
                    var feeTypesAll = operatorInvoices.Select(a => a.FeeType).Distinct();

                    for (int j = 0; j < feeTypesAll.Count(); j++)
                    {
                        View_Operator_InvoiceInfos inciList = new View_Operator_InvoiceInfos();
                        switch (feeTypesAll.ElementAt(j))
                        {
                            case "维修费":
                                var weixiufeeLists = operatorInvoices.Where(w => w.FeeType.Equals("维修费")).ToList();
                                inciList.AGENT_NAME = weixiufeeLists.FirstOrDefault().AGENT_NAME;
                                inciList.AGENT_NO = weixiufeeLists.FirstOrDefault().AGENT_NO;
                                inciList.FeeType = "维修费";
                                inciList.FUND_AMOUNT = weixiufeeLists.Sum(b => b.FUND_AMOUNT);
                                inciList.INVOICE_TYPE = weixiufeeLists.FirstOrDefault().INVOICE_TYPE;
                                inciList.InvoiceCount = weixiufeeLists.Sum(b => b.InvoiceCount);
                                inciList.Amount = weixiufeeLists.Sum(b => b.Amount);
                                break;
                            case "服务费":

                                var fuwufeeLists = operatorInvoices.Where(w => w.FeeType.Equals("服务费")).ToList();

                                inciList.AGENT_NAME = fuwufeeLists.FirstOrDefault().AGENT_NAME;
                                inciList.AGENT_NO = fuwufeeLists.FirstOrDefault().AGENT_NO;
                                inciList.FeeType = "服务费";
                                inciList.FUND_AMOUNT = fuwufeeLists.Sum(b => b.FUND_AMOUNT);
                                inciList.INVOICE_TYPE = fuwufeeLists.FirstOrDefault().INVOICE_TYPE;
                                inciList.InvoiceCount = fuwufeeLists.Sum(b => b.InvoiceCount);
                                inciList.Amount = fuwufeeLists.Sum(b => b.Amount);
                                break;
                            case "押金":
                                var yajinLists = operatorInvoices.Where(w => w.FeeType.Equals("押金")).ToList();
                                inciList.AGENT_NAME = yajinLists.FirstOrDefault().AGENT_NAME;
                                inciList.AGENT_NO = yajinLists.FirstOrDefault().AGENT_NO;
                                inciList.FeeType = "押金";
                                inciList.FUND_AMOUNT = yajinLists.Sum(b => b.FUND_AMOUNT);
                                inciList.INVOICE_TYPE = yajinLists.FirstOrDefault().INVOICE_TYPE;
                                inciList.InvoiceCount = yajinLists.Sum(b => b.InvoiceCount);
                                inciList.Amount = yajinLists.Sum(b => b.Amount);
                                break;
                            // A FeeType other than the three listed still adds a row to incilists,
                            // but that row is a new, unfilled object.
                            default:
                                break;

                        }
                        incilists.Add(inciList);
                    }
                    operatorInvoices = incilists;
                }
            }

            // The money query runs even when there were no invoices. Its rows are summed into
            // report-wide totals for the view, and the individual rows are not passed on.
            var receivedReturnedMoneyItems = getOperatorReceivedReturnedMoney(sql, DailySql);
            var moneyItems = receivedReturnedMoneyItems.Select(m => m).ToList();

            decimal from_0 = new decimal(0), from_1 = new decimal(0), from_2 = new decimal(0), from_3 = new decimal(0), from_4 = new decimal(0), from_5 = new decimal(0), from_10 = new decimal(0);
            decimal all_amount = new decimal(0), ReturnedAmount = new decimal(0), ReturnToFinance = new decimal(0), ReturnedAllAmount = new decimal(0);

            // Each field is added through Convert.ToDecimal. All eleven totals start at zero and
            // stay zero when the query returns no rows, so the view always receives numbers.
            if (receivedReturnedMoneyItems.Count() > 0)
            {
                var groupMoneyItems = moneyItems.GroupBy(m => m.AGENT_NO).Select(g => g);

                moneyItems.Each(v =>
                {
                    from_0 += Convert.ToDecimal(v.from_0);
                    from_1 += Convert.ToDecimal(v.from_1);
                    from_2 += Convert.ToDecimal(v.from_2);
                    from_3 += Convert.ToDecimal(v.from_3);
                    from_4 += Convert.ToDecimal(v.from_4);
                    from_5 += Convert.ToDecimal(v.from_5);
                    from_10 += Convert.ToDecimal(v.from_10);
                    all_amount += Convert.ToDecimal(v.AmountAll);
                    ReturnedAmount += Convert.ToDecimal(v.ReturnedAmount);
                    ReturnToFinance += Convert.ToDecimal(v.ReturnToFinance);
                    ReturnedAllAmount += Convert.ToDecimal(v.ReturnedAllAmount);
                });
            }

            ViewBag.from_0 = from_0;
            ViewBag.from_1 = from_1;
            ViewBag.from_2 = from_2;
            ViewBag.from_3 = from_3;
            ViewBag.from_4 = from_4;
            ViewBag.from_5 = from_5;
            ViewBag.from_10 = from_10;
            ViewBag.AllAmount = all_amount;
            ViewBag.returnAmount = ReturnedAmount;
            ViewBag.returnFinace = ReturnToFinance;
            ViewBag.returnAll = ReturnedAllAmount;
            // The printed operator name is always the logged-in user, whatever operator filter was
            // used in the search.
            ViewBag.Operator = UIUtility.GetCurrentUser().OPERATOR_NAME;//根据需求
            return View(operatorInvoices);
        }

        /// <summary>
        /// Excel export of the daily report; errStr is used as the download file name. Users
        /// without a fixed agent for the /Report/Daily menu get the two-sheet template: invoices on
        /// sheet 0, money on sheet 1. Users with a fixed agent get the single-sheet agent template.
        /// Any exception goes to ExportHelper.HandleExportException.
        /// </summary>
        public ActionResult ExportDaily(string sql, string searchSql, DateTime? FromCreatedDate, DateTime? ToCreatedDate)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var errStr = "营业厅维修日报.xls";


            ActionResult result = null;

            try
            {
                var agentNo = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), UIUtility.getMenuName("/Report/Daily"));

                var templateFilePath = "";
                ExportHelper export = null;

                OPERATOR user = UIUtility.GetCurrentUser();
                if (agentNo == "")
                {
                    templateFilePath = Server.MapPath("/Templates/速通日报.xls");
                    export = new ExportHelper(templateFilePath);
                    exportDailyReport(export, sql, searchSql, FromCreatedDate, ToCreatedDate, 0);
                    // The two calls share one ExportHelper. Each one sets export.LastRowIndex back
                    // to the start row and selects its own sheet index before writing.
                    exportDailyReport(export, sql, searchSql, FromCreatedDate, ToCreatedDate, 1);
                }
                else
                {
                    templateFilePath = Server.MapPath("/Templates/营业厅日报.xls");
                    export = new ExportHelper(templateFilePath);
                    // The agent export filters rows by user.AgentNo, the current user's own agent
                    // number, not by the agentNo value that was looked up for the menu.
                    exportAgentDailyReport(export, sql, searchSql, FromCreatedDate, ToCreatedDate, user.AgentNo);
                }

                result = export.DownLoad(File, errStr);
            }
            catch (Exception e)
            {
                result = ExportHelper.HandleExportException(this, e, errStr);
            }

            return result;
        }

        /// <summary>
        /// Fills one sheet of the two-sheet daily template. sheetIndex 0 takes invoice rows with
        /// eleven columns; any other value takes money rows with fourteen. Data starts at
        /// zero-based row 3. A footer callback then writes the date range, a SUM row and the print
        /// date. The footer is written even when there are no rows, with the sums covering only the
        /// template rows.
        /// </summary>
        private void exportDailyReport(ExportHelper export, string sql, string searchSql, DateTime? FromCreatedDate, DateTime? ToCreatedDate, int sheetIndex)
        {
            int startRowIndex, printDateIndex;

            startRowIndex = 3;
            // Zero-based column where the print date is anchored. Sheet 0 writes the date at
            // printDateIndex + 1 = column 10. Sheet 1 writes it at printDateIndex + 2 = column 13.
            printDateIndex = sheetIndex == 0 ? 9 : 11;

            if (sheetIndex == 0)
            {
                var operatorInvoices = getOperatorInvoices(sql, searchSql).ToList();
                // Reset before writing so the footer's ep.LastRowIndex refers to this sheet, not
                // to rows left over from a previous call on the shared ExportHelper.
                export.LastRowIndex = startRowIndex;

                if (operatorInvoices.Count > 0)
                {
                    export.ExportAddionalInfomation((excel, ep) =>
                    {
                        excel.ActiveSheetIndex = sheetIndex;
                        // Selects the sheet, then shifts template rows 4 to 5 by count − 1 before
                        // the data is written. Example: 5 invoices shift them by 4.
                        excel.ShiftRows(4, 5, operatorInvoices.Count() - 1);
                    });

                    export.ExportToExcel(operatorInvoices, (item, excel, rowIndex) =>
                    {
                        int colIndex = 0;
                        excel[rowIndex, colIndex++] = Utility.ToText(item.RECORD_TIME, "yyyy-MM-dd");
                        excel[rowIndex, colIndex++] = Utility.ToText(item.AGENT_NAME);
                        excel[rowIndex, colIndex++] = Utility.ToText(item.OPERATOR_NAME);
                        excel[rowIndex, colIndex++] = Utility.ToText(item.FeeType);
                        excel.SetCellValue(rowIndex, colIndex++, item.FUND_AMOUNT);
                        excel.SetCellValue(rowIndex, colIndex++, item.StatetaxCount);
                        excel.SetCellValue(rowIndex, colIndex++, item.StatetaxAmount);
                        excel.SetCellValue(rowIndex, colIndex++, item.LocaltaxCount);
                        excel.SetCellValue(rowIndex, colIndex++, item.LocaltaxAmount);
                        excel.SetCellValue(rowIndex, colIndex++, item.ReceipttaxCount);
                        excel.SetCellValue(rowIndex, colIndex++, item.ReceipttaxAmount);

                        // Copies the style of the first data row, startRowIndex, onto the row just
                        // written, for each column filled so far.
                        for (var i = 0; i < colIndex; i++)
                        {
                            excel.SetCellStyle(startRowIndex, i, rowIndex, i);
                        }
                    }, sheetIndex, startRowIndex);
                }
            }
            else
            {
                var receivedReturnedMoneyItems = getOperatorReceivedReturnedMoney(sql, searchSql).ToList();
                export.LastRowIndex = startRowIndex;

                if (receivedReturnedMoneyItems.Count > 0)
                {
                    export.ExportAddionalInfomation((excel, ep) =>
                    {
                        excel.ActiveSheetIndex = sheetIndex;
                        excel.ShiftRows(4, 5, receivedReturnedMoneyItems.Count() - 1);
                    });

                    export.ExportToExcel(receivedReturnedMoneyItems, (item, excel, rowIndex) =>
                    {
                        int colIndex = 0;

                        excel[rowIndex, colIndex++] = Utility.ToText(item.RECORD_TIME, "yyyy-MM-dd");
                        excel[rowIndex, colIndex++] = Utility.ToText(item.AGENT_NAME);
                        excel[rowIndex, colIndex++] = Utility.ToText(item.OPERATOR_NAME);

                        excel.SetCellValue(rowIndex, colIndex++, item.from_0);
                        excel.SetCellValue(rowIndex, colIndex++, item.from_1);
                        excel.SetCellValue(rowIndex, colIndex++, item.from_2);
                        excel.SetCellValue(rowIndex, colIndex++, item.from_3);
                        excel.SetCellValue(rowIndex, colIndex++, item.from_4);
                        excel.SetCellValue(rowIndex, colIndex++, item.from_5);
                        excel.SetCellValue(rowIndex, colIndex++, item.from_10);
                        excel.SetCellValue(rowIndex, colIndex++, item.AmountAll);
                        excel.SetCellValue(rowIndex, colIndex++, item.ReturnedAmount);
                        excel.SetCellValue(rowIndex, colIndex++, item.ReturnToFinance);
                        excel.SetCellValue(rowIndex, colIndex++, item.ReturnedAllAmount);

                        for (var i = 0; i < colIndex; i++)
                        {
                            excel.SetCellStyle(startRowIndex, i, rowIndex, i);
                        }
                    }, sheetIndex, startRowIndex);
                }
            }

            // Footer for the selected sheet. It writes the date range into cell (1,1), using the
            // same rules as PrintDaily's header, then adds totals and the print date below the
            // last data row.
            export.ExportAddionalInfomation((excel, ep) =>
            {
                excel.ActiveSheetIndex = sheetIndex;

                //日期
                var recordDate = "全部";
                if (ToCreatedDate.HasValue && FromCreatedDate.HasValue)
                {
                    recordDate = string.Format("{0}~{1}", Utility.ToText(FromCreatedDate, "yyyy-MM-dd"), Utility.ToText(ToCreatedDate, "yyyy-MM-dd"));
                }
                else
                {
                    recordDate = ToCreatedDate.HasValue ? Utility.ToText(ToCreatedDate, "yyyy-MM-dd") : Utility.ToText(FromCreatedDate, "yyyy-MM-dd");
                }

                if (Utility.IsNullOrEmpty(recordDate))
                {
                    recordDate = DateTime.Now.ToShortDateString() + "~" + DateTime.Now.ToShortDateString();
                }

                excel[1, 1] = recordDate;

                //合计

                var from_0_index = sheetIndex == 0 ? 4 : 3;
                var all_amount_index = sheetIndex == 0 ? 10 : 12;

                for (var c = from_0_index; c <= all_amount_index; c++)
                {
                    char colStart = Utility.AsciiToChar(Utility.CharToAscii('A') + c);
                    var formula = string.Format("SUM({0}{1}:{0}{2})", colStart, startRowIndex + 1, ep.LastRowIndex + 1);
                    excel.SetCellFormula(ep.LastRowIndex + 1, c, formula);
                }

                // Moves two rows past the last data row, one below the totals row, for the print
                // date.
                ep.LastRowIndex += 2;

                if (sheetIndex == 0)
                {
                    excel[ep.LastRowIndex, printDateIndex + 1] = DateTime.Now.ToString("yyyy-MM-dd");
                }
                else
                {
                    excel[ep.LastRowIndex, printDateIndex + 2] = DateTime.Now.ToString("yyyy-MM-dd");
                }
            });
        }

        /// <summary>
        /// Fills the single-sheet agent template. Invoice rows for agentNo are grouped by fee type
        /// and written from row 3. The agent's money totals are written into fixed row 7. A header
        /// callback adds the date range, agent name, operator name and print date. It throws when
        /// the invoice query returns nothing at all; a non-empty result with no rows for this agent
        /// writes no invoice rows and does not throw.
        /// </summary>
        private void exportAgentDailyReport(ExportHelper export, string sql, string searchSql, DateTime? FromCreatedDate, DateTime? ToCreatedDate, string agentNo)
        {
            var startDataRowIndex = 3;
            var printDateIndex = 9;
            var agentName = "";

            var operatorInvoices1 = getOperatorInvoices(sql, searchSql);
            if (operatorInvoices1 != null && operatorInvoices1.Count() > 0)
            {
                // The query may return several agents' rows, so only rows whose AGENT_NO equals
                // agentNo are kept. agentName comes from the first of them and stays empty if none
                // match.
                var operatorInvoices = operatorInvoices1.Where(i => i.AGENT_NO == agentNo).ToList();
                if (operatorInvoices.Count > 0)
                {
                    agentName = operatorInvoices[0].AGENT_NAME;

                    View_Operator_InvoiceInfos inciInfo;
                    //维修费
                    inciInfo = operatorInvoices.FirstOrDefault(iv => iv.FeeType == "维修费");
                    if (inciInfo == null)
                    {
                        inciInfo = new View_Operator_InvoiceInfos();
                        inciInfo.AGENT_NAME = agentName;
                        inciInfo.FeeType = "维修费";
                        operatorInvoices.Add(inciInfo);
                    }

                    //服务费 
                    inciInfo = operatorInvoices.FirstOrDefault(iv => iv.FeeType == "服务费");
                    if (inciInfo == null)
                    {
                        inciInfo = new View_Operator_InvoiceInfos();
                        inciInfo.AGENT_NAME = agentName;
                        inciInfo.FeeType = "服务费";
                        operatorInvoices.Add(inciInfo);
                    }

                    //押金
                    inciInfo = operatorInvoices.FirstOrDefault(iv => iv.FeeType == "押金");
                    if (inciInfo == null)
                    {
                        inciInfo = new View_Operator_InvoiceInfos();
                        inciInfo.AGENT_NAME = agentName;
                        inciInfo.FeeType = "押金";
                        operatorInvoices.Add(inciInfo);
                    }

                    // One group per FeeType, and each group becomes one sheet row. Thanks to the
                    // placeholders added above, "维修费", "服务费" and "押金" always appear; their order
                    // follows the order in which the types first occur in the list.
                    var operatorInvoicesGroup = operatorInvoices.GroupBy(i => i.FeeType).ToList();

                    export.ExportToExcel(operatorInvoicesGroup, (item, excel, rowIndex) =>
                    {
                        int colIndex = 0;

                        if (!Utility.IsNullOrEmpty(item.Key))
                        {
                            excel[rowIndex, colIndex] = Utility.ToText(item.Key);

                            // The fee type name goes in column 0. The seven sums fill columns 4
                            // through 10; columns 1–3 of the template are left as they are.
                            colIndex = 4;

                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.Amount));
                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.StatetaxCount));
                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.StatetaxAmount));
                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.LocaltaxCount));
                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.LocaltaxAmount));
                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.ReceipttaxCount));
                            excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.ReceipttaxAmount));
                        }
                    }, 0, startDataRowIndex);
                }
            }
            else
            {
                // The message is raised as an Exception, so ExportDaily's catch passes it to
                // ExportHelper.HandleExportException.
                throw new Exception("数据为空，无法操作导出");
            }

            var receivedReturnedMoneyItems = getOperatorReceivedReturnedMoney(sql, searchSql);
            var agentMoneyItems = receivedReturnedMoneyItems.Where(i => i.AGENT_NO == agentNo).ToList();

            // The check uses the unfiltered count, but only agentMoneyItems are grouped. If the
            // agent has no money rows, the group is empty and nothing is written.
            if (receivedReturnedMoneyItems.Count() > 0)
            {
                var receivedReturnedMoneyGroup = agentMoneyItems.GroupBy(m => m.AGENT_NO).Select(g => g);

                export.ExportToExcel(receivedReturnedMoneyGroup, (item, excel, rowIndex) =>
                {
                    int colIndex = 0;

                    // rowIndex is overwritten, so every group writes into zero-based row 7. Since
                    // the list holds one agent only, there is at most one group and the row is
                    // written once.
                    rowIndex = 7;

                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_0));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_1));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_2));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_3));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_4));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_5));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.from_10));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.AmountAll));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.ReturnedAmount));
                    // ReturnToFinance is cast to int, so its fractional part is dropped; e.g.
                    // 12.75 is written as 12.
                    excel.SetCellValue(rowIndex, colIndex++, (int)item.Sum(v => v.ReturnToFinance));
                    excel.SetCellValue(rowIndex, colIndex++, item.Sum(v => v.ReturnedAllAmount));
                }, 0, startDataRowIndex);
            }

            // Header and footer cells are at fixed template positions: date range at (1,1), agent
            // name at (1,4), operator name at (1,7), and the "打印时间：" label with today's date in
            // row 8, columns 9 and 10.
            export.ExportAddionalInfomation((excel, ep) =>
            {
                excel.ActiveSheetIndex = 0;

                //日期
                var recordDate = "全部";
                if (ToCreatedDate.HasValue && FromCreatedDate.HasValue)
                {
                    recordDate = string.Format("{0}~{1}", Utility.ToText(FromCreatedDate, "yyyy-MM-dd"), Utility.ToText(ToCreatedDate, "yyyy-MM-dd"));
                }
                else
                {
                    recordDate = ToCreatedDate.HasValue ? Utility.ToText(ToCreatedDate, "yyyy-MM-dd") : Utility.ToText(FromCreatedDate, "yyyy-MM-dd");
                }

                if (Utility.IsNullOrEmpty(recordDate))
                {
                    recordDate = DateTime.Now.ToShortDateString() + "~" + DateTime.Now.ToShortDateString();
                }

                excel[1, 1] = recordDate;
                excel[1, 4] = agentName;
                excel[1, 7] = UIUtility.GetCurrentUser().OPERATOR_NAME;
                excel[8, printDateIndex] = "打印时间：";
                excel[8, printDateIndex + 1] = DateTime.Now.ToString("yyyy-MM-dd");
            });
        }

        #region 发票
        public ActionResult Invoice()
        {
            return View();
        }

        /// <summary>
        /// Grid source for the invoice report. It uses the /Report/Invoice menu permissions,
        /// filters the default today window on the INCOICE_TIME column, and calls
        /// obuMgr.GetInvoices. The ordering rules and the access clauses are the same as
        /// getOperatorInvoices, except that the access clauses are built before the caller's
        /// conditions are combined.
        /// </summary>
        [GridAction]
        public ActionResult ListInvoiceSqlItems(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            //菜单与网点取自登录用户的权限，与发票报表页相同
            string menuNames = UIUtility.getMenuName("/Report/Invoice");
            string agent = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuNames);
            string agentNO = agent == "" ? "" : " AND AGENT_NO=@p0";
            //权限
            OPERATOR user = UIUtility.GetCurrentUser();
            var currentMouldModule = UIUtility.getOperatorByModule(user, Convert.ToInt32(menuNames));
            string sqlWhere = "";
            if (currentMouldModule == "6")
                sqlWhere = " AND OPERATOR_NO='" + UIUtility.GetCurrentUser().OPERATOR_NO + "' ";

            string hisSql = "";
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                hisSql = sql + " and " + searchSql;
            else
                hisSql = string.Format("{0} {1}", sql, searchSql);
            string createdSql = (hisSql.Trim() == "") ? " [INCOICE_TIME]>='" + DateTime.Now.ToShortDateString() + "' AND [INCOICE_TIME] <'" + DateTime.Now.AddDays(1).ToShortDateString() + "' " : "";

            var invoices = obuMgr.GetInvoices(hisSql + createdSql + agentNO + sqlWhere, agent);
            var numberGridModel = new GridModel(invoices);
            return View(numberGridModel);
        }

        /// <summary>
        /// Sends the invoice search fields to obuMgr.GetSearhInvoiceReportSql after
        /// UIUtility.ChangAllTextToNull. A null txtOperator makes Trim throw, and that ends in the
        /// success=false reply.
        /// </summary>
        [HttpPost]
        public ActionResult InvoiceSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string InvoiceType, string UserNo, string SERIAL_NO, string Operator, string AgentType, string Agent, string txtOperator)
        {
            try
            {
                var sql = obuMgr.GetSearhInvoiceReportSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(InvoiceType),
                                                        UIUtility.ChangAllTextToNull(UserNo), UIUtility.ChangAllTextToNull(SERIAL_NO), UIUtility.ChangAllTextToNull(Operator),
                                                        UIUtility.ChangAllTextToNull(AgentType), UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(txtOperator.Trim()));

                return Json(new { sql = UIUtility.KeepSql(sql), success = true, msg = "" });
            }
            catch (Exception e)
            {
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }
        #endregion

        #region 流水报表

        /// <summary>
        /// 流水报表
        /// </summary>
        /// <returns></returns>
        public ActionResult Transaction()
        {
            return View();
        }

        /// <summary>
        /// Grid source for the transaction log report. The operator restriction here filters on
        /// tLogOperator, and the default window uses RECORD_TIME without brackets. After the query,
        /// each row is filled with a text summary of its fund records.
        /// </summary>
        [GridAction]
        public ActionResult ListTransactionSqlItems(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            //菜单与网点取自登录用户的权限，与流水报表页相同
            string menuNames = UIUtility.getMenuName("/Report/Transaction");
            string agent = UIUtility.getAgentByModule(UIUtility.GetCurrentUser(), menuNames);
            string agentNO = agent == "" ? "" : " AND AGENT_NO=@p0";
            //权限
            OPERATOR user = UIUtility.GetCurrentUser();
            var currentMouldModule = UIUtility.getOperatorByModule(user, Convert.ToInt32(menuNames));
            string sqlWhere = "";
            if (currentMouldModule == "6")
                sqlWhere = " AND tLogOperator='" + UIUtility.GetCurrentUser().OPERATOR_NO + "' ";

            string hisSql = "";
            if (!Utility.IsNullOrEmpty(sql) && !Utility.IsNullOrEmpty(searchSql))
                hisSql = sql + " and " + searchSql;
            else
                hisSql = string.Format("{0} {1}", sql, searchSql);
            string createdSql = (hisSql.Trim() == "") ? " RECORD_TIME>='" + DateTime.Now.ToShortDateString() + "' AND RECORD_TIME <'" + DateTime.Now.AddDays(1).ToShortDateString() + "' " : "";

            // The rows are materialized with ToList so that FUNDINFO and FUND_REMARK can be set on
            // them and those values reach the grid.
            var report = obuMgr.GetTransactions(hisSql + createdSql + agentNO + sqlWhere, agent).ToList();

            try
            {
                var logSerialIds = report.Select(i => i.SERIAL_ID).ToArray();
                // All fund details for the listed SERIAL_IDs are loaded in one query, together
                // with their FUND_INFO, through a fresh context. Rows are then matched in memory
                // instead of querying once per row.
                var fundDetailResult = new OBU_CAREContext().FUND_DETAIL.Include("FUND_INFO").Where(i => i.FUND_INFO.ID == i.FUND_ID && logSerialIds.Contains(i.SERIAL_ID)).ToList();
                report.Each(r =>
                {
                    if (r.SERIAL_ID != null && Utility.ToText(r.SERIAL_ID) != "")
                    {
                        // SERIAL_ID is converted through its text to long to match
                        // FUND_DETAIL.SERIAL_ID. Rows with a null or empty SERIAL_ID keep their
                        // FUNDINFO and FUND_REMARK unchanged.
                        var fundInfos = fundDetailResult.Where(i => i.SERIAL_ID == long.Parse(r.SERIAL_ID.ToString())).ToList();
                        string fundInfo = "";
                        string fundremark = "";
                        fundInfos.Each(f =>
                        {
                            // Each fund adds "title:amount " to the summary, with the title taken
                            // from the FundType dictionary entry for FUND_FROM. Example: two funds
                            // give "title1:100 title2:50 ", with a trailing space. A new ConfigMgr
                            // is created for every fund.
                            fundInfo += new ConfigMgr().GetTypeValue<int>(f.FUND_INFO.FUND_FROM, "FundType").DICT_TITLE + ":" + f.FUND_INFO.AMOUNT + " ";
                            fundremark += f.FUND_INFO.REMARK + " ";
                        });
                        r.FUNDINFO = fundInfo;
                        r.FUND_REMARK = fundremark;
                    }
                });

                var numberGridModel = new GridModel(report);

                return View(numberGridModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the transaction report fragment through obuMgr. UserNo, SERIAL_NO and txtOperator
        /// are trimmed before ChangAllTextToNull, so a null in any of them throws and is returned
        /// as success=false with the message.
        /// </summary>
        [HttpPost]
        public ActionResult TransactionSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string TransactionType, string UserNo, string SERIAL_NO, string Operator, string AgentType, string Agent, string txtOperator)
        {
            try
            {
                var sql = obuMgr.GetSearhTransactionReportSql(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(TransactionType),
                                                              UIUtility.ChangAllTextToNull(UserNo.Trim()), UIUtility.ChangAllTextToNull(SERIAL_NO.Trim()),
                                                              UIUtility.ChangAllTextToNull(Operator), UIUtility.ChangAllTextToNull(AgentType), UIUtility.ChangAllTextToNull(Agent), UIUtility.ChangAllTextToNull(txtOperator.Trim()));

                return Json(new { sql = UIUtility.KeepSql(sql), success = true, msg = "" });
            }
            catch (Exception e)
            {
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }
        #endregion

        #region 厂商价格统计
        public ActionResult SupplierPriceReport()
        {
            return View();
        }

        [GridAction]
        public ActionResult ListSupplierPrice(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var priceItems = getList(sql, searchSql);

            var numberGridModel = new GridModel(priceItems);
            return View(numberGridModel);
        }

        /// <summary>
        /// Per-supplier price statistics. searchSql goes inside the subquery on
        /// REPAIR_ORDER_TRACKING, so it filters tracking rows such as their CREATED_DATE. sql goes
        /// into the outer WHERE after the price joins, where B.SUPPLIER_ID is in scope.
        /// </summary>
        [NonAction]
        public IEnumerable<SupplierPriceViewModel> getList(string sql, string searchSql)
        {           
            // The inner query takes distinct repair orders with a tracking status of 10–14, sums
            // each order's flagged prices per supplier, and skips orders with status −1 or
            // price_flag '0'. The outer query then aggregates per supplier. Example: two orders
            // totalling 100 and 50 give MIN 50, MAX 100, AVG 75.00, SUM 150, COUNT 2.
            var strSql = "select a.SUPPLIER_ID,SHORTNAME,min(sumprice) MIN_PRICE,max(sumprice)MAX_PRICE,CONVERT(DECIMAL(8,2),sum(SUMPRICE)/count(1)) AVG_PRICE,sum(sumprice) SUM_PRICE, count(1)SUM_COUNT from ( SELECT b.supplier_id,b.repair_order_id,E.SHORTNAME,sum(price) sumprice FROM ( SELECT DISTINCT REPAIR_ORDER_ID  FROM REPAIR_ORDER_TRACKING  WHERE REPAIR_ORDER_STATUS IN (10,11,12,13,14) " + searchSql + ") AS A  INNER JOIN REPAIR_ORDER_PRICE AS B ON A.REPAIR_ORDER_id=b.repair_order_id  inner join repair_orders as c on b.repair_order_id=c.id  INNER JOIN SUPPLIERS AS E ON B.SUPPLIER_ID=E.ID  where c.status!=-1 and price_flag!='0' " + sql + " group by b.supplier_id,b.repair_order_Id,E.SHORTNAME  ) as a  group by supplier_id,SHORTNAME";
            return db.Database.SqlQuery<SupplierPriceViewModel>(strSql);
        }

        /// <summary>
        /// Str holds the supplier clause and Str2 the date clause. A Supplier other than "全部" must
        /// parse as a long, or the catch replies with success=false. The end date is pushed one day
        /// forward so that an end of day D becomes "&lt; D+1" and includes all of D.
        /// </summary>
        [HttpPost]
        public JsonResult SupplierPriceSearch(DateTime? sDate, DateTime? eDate, string Supplier)
        {
            try
            {
                string str = "";
                if (Supplier != "全部")
                    str = " AND B.SUPPLIER_ID=" + long.Parse(Supplier);
                string str2 = "";
                if (sDate.HasValue && eDate.HasValue)
                    str2 = " AND CREATED_DATE>='" + sDate.Value + "' AND CREATED_DATE<'" + eDate.Value.AddDays(1) + "'";

                return Json(new { Str = UIUtility.KeepSql(str), Str2 = UIUtility.KeepSql(str2), success = true, msg = "" });
            }
            catch (Exception e)
            {
                return Json(new { Str = "", Str2 = "", success = false, msg = e.Message });
            }
        }
        #endregion

        #region  厂商故障报表
        public ActionResult SupplierFault()
        {
            return View();
        }

        /// <summary>
        /// Both dates are required. If either is missing, the response is a script that shows an
        /// alert and sends the browser back to the SupplierFault page. Otherwise the pivot table is
        /// built and streamed as an Excel file.
        /// </summary>
        public ActionResult ListSupplierFault(DateTime? sDate, DateTime? eDate)
        {

            if (!sDate.HasValue || !eDate.HasValue)
            {
                return Content("<Script>alert('请输入完整日期');window.location.href='/Report/SupplierFault/';</Script>");
            }
            DataTable dt = getSupplierFault(sDate, eDate);
            return excelCheckOut(dt, sDate, eDate);
        }
        /// <summary>
        /// Builds a pivot with one row per fault part name and one count column per supplier. Only
        /// repair orders that reached tracking status 10–14 within the date range are counted, and
        /// orders with status −1 are excluded. str is always empty, so no further filter is added.
        /// </summary>
        public DataTable getSupplierFault(DateTime? sDate, DateTime? eDate)
        {
            String str = "";
            String str2 = "";
            str2 = " AND CREATED_DATE>='" + sDate.Value + "' AND CREATED_DATE<'" + eDate.Value.AddDays(1) + "' ";

            //动态列
            List<SUPPLIER> suppliers = db.SUPPLIERS.ToList();
            String sqlCol = "";
            foreach (SUPPLIER s in suppliers)
            {
                // One COUNT column per supplier, named with its SHORTNAME. Example: suppliers with
                // ID 1 and 2 give "COUNT(CASE WHEN B.SUPPLIER_ID=1 THEN 1 END )X,COUNT(CASE WHEN
                // B.SUPPLIER_ID=2 THEN 1 END )Y,".
                sqlCol += "COUNT(CASE WHEN B.SUPPLIER_ID=" + s.ID + " THEN 1 END )" + s.SHORTNAME + ",";
            }
            // Removes the trailing comma. With no suppliers at all, sqlCol is empty and Substring
            // with length −1 throws ArgumentOutOfRangeException.
            sqlCol = sqlCol.Substring(0, sqlCol.Length - 1);

            String sql = "SELECT  PARTS_NAME '元器件', " + sqlCol + "  FROM (   SELECT DISTINCT REPAIR_ORDER_ID  FROM REPAIR_ORDER_TRACKING WHERE REPAIR_ORDER_STATUS IN (10,11,12,13,14) " + str2 + "  )AS A INNER JOIN REPAIR_ORDER_PRICE AS B ON A.REPAIR_ORDER_id=b.repair_order_id   inner join repair_orders as c on b.repair_order_id=c.id  INNER JOIN PARTS_TYPE AS D ON B.FAULT_PARTS=D.ID  where c.status!=-1 " + str + " GROUP BY D.PARTS_NAME ";
            return new DatabaseHelper().ExecuteSqlDataSet(sql).Tables[0];
        }
        /// <summary>
        /// Writes the fault pivot into its template. Each data row gets a row total in the column
        /// after the last data column. Supplier names become headers in row 2 followed by "合计". A
        /// final "合计：" row sums every numeric column, including the row-total column.
        /// </summary>
        private ActionResult excelCheckOut(DataTable dt, DateTime? sDate, DateTime? eDate)
        {

            var errStr = "厂商故障分类统计.xls";
            var templateFilePath = Server.MapPath("/Templates/厂商故障分类统计.xls");

            ExportHelper export = new ExportHelper(templateFilePath);

            int startRowIndex = 3;
            int startColIndex = 0;

            export.ExportToExcel(dt.Rows.Cast<DataRow>(), (item, excel, rowIndex) =>
            {

                int i = 0;
                for (; i < item.Table.Columns.Count; i++)
                {
                    if (i == startColIndex)
                        excel[rowIndex, i] = Utility.ToText(item[i]);
                    else
                        excel.SetCellValue(rowIndex, i, Utility.ToDouble(item[i]));

                }
                // Row total over columns B to the last data column. Example: three columns (part
                // name plus two suppliers) end with i = 3, so rowIndex 4 gets SUM(B5:C5) in column
                // 3 (D).
                char c = Utility.AsciiToChar(Utility.CharToAscii('A') + (startColIndex + 1));
                char d = Utility.AsciiToChar(Utility.CharToAscii('A') + (i - 1));
                var formula = string.Format("SUM({0}{1}:{2}{1})", c, rowIndex + 1, d);
                excel.SetCellFormula(rowIndex, i, formula);
                for (int j = startColIndex; j <= i; j++)
                {
                    excel.SetCellStyle(startRowIndex, startColIndex, rowIndex, j);       //如果是第一行，其实就是复制了个样式了而已

                }
            }, 0, startRowIndex);

            export.ExportAddionalInfomation((excel, ep) =>
            {
                // Merges the title row across Columns.Count + 1 cells, one more than the data
                // columns, to cover the row-total column too. The header row (startRowIndex − 1)
                // takes the style of the first data row.
                excel.Merge(0, 0, 0, dt.Columns.Count + 1);
                excel[1, 1] = System.DateTime.Now.ToString("yyyy-MM-dd");
                int i = startColIndex + 1;
                for (; i < dt.Columns.Count; i++)
                {
                    excel[startRowIndex - 1, i] = dt.Columns[i].ColumnName;
                }
                excel[startRowIndex - 1, i] = "合计";
                for (int k = startColIndex + 1; k <= i; k++)
                {
                    excel.SetCellStyle(startRowIndex, startColIndex + 1, startRowIndex - 1, k);
                }
                // Overwrites the print date written a few lines earlier, so cell (1,1) ends up
                // holding the searched range "start至end".
                excel[1, 1] = sDate.Value.ToShortDateString() + "至" + eDate.Value.ToShortDateString();

                // Totals row at LastRowIndex + 1. For column j it sums zero-based rows
                // startRowIndex to LastRowIndex, e.g. SUM(B4:B8) when LastRowIndex is 7.
                excel[ep.LastRowIndex + 1, startColIndex] = "合计：";
                for (int j = startColIndex + 1; j <= dt.Columns.Count; j++)
                {
                    char colStart = Utility.AsciiToChar(Utility.CharToAscii('A') + j);
                    var formula = string.Format("SUM({0}{1}:{0}{2})", colStart, startRowIndex + 1, ep.LastRowIndex + 1);
                    excel.SetCellFormula(ep.LastRowIndex + 1, j, formula);
                }
                for (int j = startColIndex; j <= dt.Columns.Count; j++)
                {
                    excel.SetCellStyle(startRowIndex, startColIndex, ep.LastRowIndex + 1, j);
                }

            });




            return export.DownLoad(File, errStr);

        }
        #endregion

        #region  厂商维修结账统计表
        public ActionResult SupplierRepairReport()
        {
            return View();
        }
        [GridAction]
        public ActionResult ListSupplierRepair(string sql, string searchSql)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var itmes = getResult(sql, searchSql);
            var numberGridModel = new GridModel(itmes);
            return View(numberGridModel);
        }
        /// <summary>
        /// Returns the settlement list from two queries, appended in this order. The first covers
        /// repair orders tracked with the NewCarRepaired status; there sql filters the tracking
        /// subquery and searchSql the outer joins, and only NotConfirm orders are taken. The second
        /// covers status-17 orders with CONFIRM_REPAIRED = 1, priced from care-log remarks. Every
        /// row then gets its fault part list through getFaultRemark.
        /// </summary>
        [NonAction]
        public List<SupplierRepairViewModel> getResult(String sql, String searchSql)
        {
            // This local DatabaseHelper hides the controller's db field within this method. It is
            // the instance getFaultRemark reuses for each row.
            DatabaseHelper db = new DatabaseHelper();
            String nsql = "SELECT D.AGENT_NAME,C.SHORTNAME,B.SPEC_NAME,B.OBU_NO,B.ID,SUM(R.SUPPLIER_PRICE) PRICE  FROM (SELECT DISTINCT REPAIR_ORDER_ID FROM REPAIR_ORDER_TRACKING  WHERE REPAIR_ORDER_STATUS in (" + Utility.ToInt(RepairOrderStatus.NewCarRepaired).Value + ") " + sql + " )AS A  INNER JOIN REPAIR_ORDERS AS B ON A.REPAIR_ORDER_ID=B.ID  INNER JOIN SUPPLIERS AS C ON B.SUPPLIER_ID=C.ID  INNER JOIN (SELECT AGENT_NO,AGENT_NAME,AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUER_AGENTS  UNION ALL SELECT ISSUER_NO,ISSUER_NAME,'' AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUERS)  AS D ON B.AGENT_NO=D.AGENT_NO  INNER JOIN REPAIR_ORDER_PRICE AS R ON A.REPAIR_ORDER_ID=R.REPAIR_ORDER_ID WHERE B.STATUS not in (-1,17) AND R.PRICE_FLAG!='N' AND R.PRICE_FLAG!='0' "
                + searchSql + " AND CONFIRM_REPAIRED=" + Utility.ToInt(ConfirmRepairedStatus.NotConfirm).Value + " GROUP BY  AGENT_NAME,C.SHORTNAME,B.SPEC_NAME,B.OBU_NO,B.ID";
            DataTable dt = new DatabaseHelper().ExecuteSqlDataSet(nsql).Tables[0];

            //“厂商维修结账统计”报表中，将新车安装提交的数据加进去


            var nsqlInstall = @"SELECT 
	d.AGENT_NAME,C.SHORTNAME,B.SPEC_NAME,B.OBU_NO,B.ID,
	sum( CONVERT(DECIMAL,BB.REMARK) ) PRICE  
FROM REPAIR_ORDERS as b
inner join OPERATION_CARE_LOGS as bb on b.id = bb.OPERATION_ID and bb.OPERATION_KIND = 3007 
	INNER JOIN SUPPLIERS AS C ON B.SUPPLIER_ID=C.ID  
	INNER JOIN (
			SELECT AGENT_NO,AGENT_NAME,AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUER_AGENTS  
			UNION ALL SELECT ISSUER_NO,ISSUER_NAME,'' AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUERS
			)  AS D ON B.AGENT_NO=D.AGENT_NO 
	WHERE 
	B.STATUS =17 " + sql.Replace("CREATED_DATE","RECORD_TIME") + @" AND CONFIRM_REPAIRED=1 
	GROUP BY  AGENT_NAME,C.SHORTNAME,B.SPEC_NAME,B.OBU_NO,B.ID";

            // The second query sums REMARK values converted to DECIMAL from OPERATION_CARE_LOGS
            // rows of kind 3007 as the price. It reuses sql with CREATED_DATE renamed to
            // RECORD_TIME and does not apply searchSql. A REMARK that is not numeric makes the SQL
            // conversion fail.
            DataTable dt2 = new DatabaseHelper().ExecuteSqlDataSet(nsqlInstall).Tables[0];

            List<SupplierRepairViewModel> list = new List<SupplierRepairViewModel>();
            // Each DataRow becomes a SupplierRepairViewModel. PRICE goes through its text to
            // Convert.ToDecimal, so a NULL sum (empty text) throws a FormatException.
            foreach (DataRow dr in dt.Rows)
            {
                SupplierRepairViewModel s = new SupplierRepairViewModel();
                s.agentName = dr["AGENT_NAME"].ToString();
                s.shortName = dr["SHORTNAME"].ToString();
                s.specName = dr["SPEC_NAME"].ToString();
                s.obuNO = dr["OBU_NO"].ToString();
                s.faultRemark = getFaultRemark(dr["ID"].ToString(), db);
                s.sumPrice = Convert.ToDecimal(dr["PRICE"].ToString());
                list.Add(s);
            }

            foreach (DataRow dr1 in dt2.Rows)
            {
                SupplierRepairViewModel s = new SupplierRepairViewModel();
                s.agentName = dr1["AGENT_NAME"].ToString();
                s.shortName = dr1["SHORTNAME"].ToString();
                s.specName = dr1["SPEC_NAME"].ToString();
                s.obuNO = dr1["OBU_NO"].ToString();
                s.faultRemark = getFaultRemark(dr1["ID"].ToString(), db);
                s.sumPrice = Convert.ToDecimal(dr1["PRICE"].ToString());
                list.Add(s);
            }

            return list;
        }
        /// <summary>
        /// Lists the fault part names of one repair order, each followed by "、". Example: parts A
        /// and B give "A、B、". An order with no matching prices gives an empty text. The order ID is
        /// spliced into the statement as text.
        /// </summary>
        [NonAction]
        public string getFaultRemark(String repairOrderID, DatabaseHelper db)
        {
            String sql = " SELECT A.REPAIR_ORDER_ID,A.SUPPLIER_PRICE,B.PARTS_NAME FROM REPAIR_ORDER_PRICE AS A  INNER JOIN PARTS_TYPE AS B ON A.FAULT_PARTS=B.ID  WHERE PRICE_FLAG!='0'  AND A.REPAIR_ORDER_ID=" + repairOrderID;
            DataTable dt = db.ExecuteSqlDataSet(sql).Tables[0];
            String faultRemark = "";
            foreach (DataRow dr in dt.Rows)
            {
                faultRemark += dr["PARTS_NAME"].ToString() + "、";
            }
            return faultRemark;
        }
        /// <summary>
        /// Builds the date clause (str) and the agent, supplier and OBU clauses (str2). With flag
        /// "report" it streams the Excel file directly instead of returning JSON. A failure gives
        /// an alert script on export and success=false JSON otherwise.
        /// </summary>
        [HttpPost]
        public ActionResult RepairSearch(DateTime? sDate, DateTime? eDate, string Agent, string Supplier, string ObuNO, string flag)
        {
            try
            {
                string str = "";
                string str2 = "";
                if (eDate.HasValue && sDate.HasValue)  //CREATED_DATE 厂商结账时间
                    str = " AND CREATED_DATE>='" + sDate.Value + "' AND CREATED_DATE<'" + eDate.Value.AddDays(1) + "' ";
                // "全部" means no filter. Single quotes in agent and OBU numbers are doubled. The
                // supplier value must parse as a long, or the catch handles it.
                if (Agent != "全部")
                    str2 = str2 + " AND B.AGENT_NO='" + UIUtility.ChangAllTextToNull(Agent).Trim().Replace("'", "''") + "'";
                if (Supplier != "全部")
                    str2 = str2 + " AND C.ID=" + long.Parse(UIUtility.ChangAllTextToNull(Supplier));
                if (!Utility.IsNullOrEmpty(ObuNO))
                    str2 = str2 + " AND B.OBU_NO='" + ObuNO.Replace("'", "''") + "'";


                //报表导出
                if (flag == "report")
                    return ReportRepair(str, str2, sDate, eDate);
                //查询            
                return Json(new { Str = UIUtility.KeepSql(str), Str2 = UIUtility.KeepSql(str2), success = true, msg = "" });
            }
            catch (Exception e)
            {
                //报表导出
                if (flag == "report")
                    return Content("<script>alert('导出失败！');</script>");
                //查询
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }
        /// <summary>
        /// Exports only when getResult returns rows. Otherwise the response is an alert script that
        /// goes back to the SupplierRepairReport page. Without both dates the date label reads
        /// "全部时间".
        /// </summary>
        private ActionResult ReportRepair(string sql, string searchSql, DateTime? sDate, DateTime? eDate)
        {
            var list = getResult(sql, searchSql);
            if (list.Count > 0)
            {
                string errStr = "厂商维修结账统计.xls";
                string templateFilePath = Server.MapPath("/Templates/厂商维修结账统计.xls");
                ExportHelper export = new ExportHelper(templateFilePath);
                string dateStr = "全部时间";
                if (sDate.HasValue && eDate.HasValue)
                {
                    dateStr = sDate.Value.ToShortDateString() + " 至 " + eDate.Value.ToShortDateString();
                }
                ExportRepair(export, list, dateStr);
                return export.DownLoad(File, errStr);
            }
            else
            {
                return Content("<script>alert('该条件范围内数据不存在！');window.location.href='/Report/SupplierRepairReport/';</script>");
            }
        }
        /// <summary>
        /// Writes six columns per settlement row from row 3, then a "合计：" row whose price column F
        /// sums the data rows. It returns without writing anything when the list is empty.
        /// </summary>
        private void ExportRepair(ExportHelper export, List<SupplierRepairViewModel> list, string dateStr)
        {
            int startRowIndex = 3;

            var sheetIndex = 0;

            if (list.Count > 0)
            {
                export.ExportToExcel(list, (item, excel, rowIndex) =>
                {
                    excel[rowIndex, 0] = item.agentName;
                    excel[rowIndex, 1] = item.shortName;
                    excel[rowIndex, 2] = item.specName;
                    excel[rowIndex, 3] = item.obuNO;
                    excel[rowIndex, 4] = item.faultRemark;
                    excel.SetCellValue(rowIndex, 5, item.sumPrice);

                    //复制样式
                    for (int i = startRowIndex + 1; i < list.Count + startRowIndex; i++)
                    {
                        // Each row's callback copies row 3's style onto rows startRowIndex + 1
                        // through list.Count + startRowIndex − 1. Example: 3 rows style rows 4 and
                        // 5, and this repeats for every row.
                        excel.SetCellStyle(startRowIndex, 0, i, 0);
                        excel.SetCellStyle(startRowIndex, 1, i, 1);
                        excel.SetCellStyle(startRowIndex, 2, i, 2);
                        excel.SetCellStyle(startRowIndex, 3, i, 3);
                        excel.SetCellStyle(startRowIndex, 4, i, 4);
                        excel.SetCellStyle(startRowIndex, 5, i, 5);
                    }
                }, sheetIndex, startRowIndex);
                export.ExportAddionalInfomation((excel, ep) =>
                {
                    excel[1, 0] = "日期：" + dateStr;
                    excel[ep.LastRowIndex + 1, 0] = "合计：";

                    // Column index 5 gives 'F', so the total formula reads
                    // SUM(F4:F{LastRowIndex+1}) and is placed below the data in column 5.
                    char colStart = Utility.AsciiToChar(Utility.CharToAscii('A') + 5);
                    var formula = string.Format("SUM({0}{1}:{0}{2})", colStart, startRowIndex + 1, ep.LastRowIndex + 1);
                    excel.SetCellFormula(ep.LastRowIndex + 1, 5, formula);

                    for (int j = 0; j <= 5; j++)
                    {
                        excel.SetCellStyle(startRowIndex, j, ep.LastRowIndex + 1, j);
                    }
                });
            }
        }
        #endregion

        #region 维修日报
        public ActionResult RepairDaily()
        {
            return View();
        }

        /// <summary>
        /// Grid source for the repair daily report. It calls the two-argument getResult overload
        /// with isSelectSum false, so the rows are grouped per date, agent and operator, and
        /// renders the "RepairDaily" view.
        /// </summary>
        [GridAction]
        public ActionResult ListRepairDaily(string searchSql)
        {
            searchSql = UIUtility.KeptSql(searchSql);
            var itmes = getResult(searchSql, false);
            var numberGridModel = new GridModel(itmes);
            return View("RepairDaily", numberGridModel);
        }

        /// <summary>
        /// Always returns the text "0".
        /// </summary>
        public ActionResult _viewSum()
        {
            ViewBag.ReturnDeposit = 0;

            return Content(Convert.ToString(ViewBag.ReturnDeposit));
        }

        /// <summary>
        /// Builds one amount column per TransactionType dictionary entry. The column alias is the
        /// enum name parsed from DICT_CODE, and Enum.Parse throws for a code that is not in the
        /// enum. With isSelectSum true, the grouping columns and GROUP BY are dropped, so the query
        /// yields a single grand-total row.
        /// </summary>
        [NonAction]
        public IEnumerable<RepairDailyViewModel> getResult(string searchSql, bool isSelectSum)
        {
            var trans = new ConfigMgr().GetTypeValues("TransactionType");
            string sql = "";
            foreach (var tran in trans)
            {
                // Example: a dictionary code that parses to enum member X adds "ISNULL(SUM(CASE
                // WHEN OPERATION_KIND='code' THEN AMOUNT END),0)X,". ISNULL makes a kind with no
                // records report 0 instead of NULL.
                sql += "ISNULL(SUM(CASE WHEN OPERATION_KIND='" + tran.DICT_CODE + "' THEN AMOUNT END),0)" + Utility.ToText(Enum.Parse(typeof(TransactionType), tran.DICT_CODE)) + ",";
            }
            sql = sql.Substring(0, sql.Length - 1);

            // searchSql must be empty or start with WHERE. The status conditions are appended with
            // AND if the text contains "WHERE" in any case, and they start a new WHERE otherwise.
            var strSql1 = " SELECT " + (isSelectSum ? "" : "CONVERT(DATE,RECORD_TIME) RECORD_DATE ,I.AGENT_NO,I.AGENT_NAME,O.OPERATOR_NO,O.OPERATOR_NAME,") + sql +
                " FROM OPERATION_CARE_LOGS  AS A  INNER JOIN PRINT_DETAIL AS B ON A.ID=B.LOG_ID  INNER JOIN PRINT_LOG AS C ON C.ID=B.SERIAL_ID  INNER JOIN ISSUE_RPT.DBO.ISSUER_AGENTS AS I ON C.AGENT_NO=I.AGENT_NO  INNER JOIN ISSUE_RPT.DBO.OPERATORS AS O ON C.OPERATOR_NO=O.OPERATOR_NO " +
                searchSql + (searchSql.ToUpper().Contains("WHERE") ? " AND A.STATUS=1 AND C.STATUS=1 " : " WHERE A.STATUS=1 AND C.STATUS=1 ") + (isSelectSum ? "" : " GROUP BY CONVERT(DATE,RECORD_TIME), I.AGENT_NO,I.AGENT_NAME,O.OPERATOR_NO,O.OPERATOR_NAME ");
            // SqlQuery maps the result columns onto RepairDailyViewModel by name, so the
            // enum-named aliases built above are what fill its amount properties.
            return db.Database.SqlQuery<RepairDailyViewModel>(strSql1);
        }

        /// <summary>
        /// Turns the obuMgr fragment into a WHERE clause and runs the summing query. The single
        /// row's totals are returned alongside the fragment so the page can show them with the
        /// grid.
        /// </summary>
        [HttpPost]
        public ActionResult repairDailySearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Agent, string Operator)
        {
            try
            {
                string searchSql = obuMgr.GetRepairDailySearch(FromCreatedDate, ToCreatedDate, UIUtility.ChangAllTextToNull(Agent),
                                                        UIUtility.ChangAllTextToNull(Operator));
                searchSql = searchSql == "" ? "" : "WHERE " + searchSql;
                // Without GROUP BY the aggregate query always returns exactly one row, so index 0
                // exists even when no records match.
                var sums = getResult(searchSql, true).ToList()[0];
                decimal oneRepair = 0,
                        returnDeposit = 0,
                        collectsDeposit = 0,
                        repairObu = 0,
                        issueSpareTape = 0,
                        issueBase = 0,
                        repairServiceFee = 0,
                        sumPrice = 0;

                oneRepair += sums.OneRepair;
                returnDeposit += sums.ReturnDeposit;
                collectsDeposit += sums.CollectsDeposit;
                repairObu += sums.RepairObu;
                issueSpareTape += sums.IssueSpareTape;
                issueBase += sums.IssueBase;
                repairServiceFee += sums.RepairServiceFee;
                sumPrice += sums.SUM_PRICE;
                return Json(new { sql = UIUtility.KeepSql(searchSql), success = true, msg = "", OneRepair = oneRepair, ReturnDeposit = returnDeposit, CollectsDeposit = collectsDeposit, RepairObu = repairObu, IssueSpareTape = issueSpareTape, IssueBase = issueBase, RepairServiceFee = repairServiceFee, SUM_PRICE = sumPrice });
            }
            catch (Exception e)
            {
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }
        #endregion
        #region 维修超时报表

        public ActionResult SupplierRepairTime()
        {
            return View();
        }

        [GridAction]
        public ActionResult ListRepairTime(string searchSql)
        {
            searchSql = UIUtility.KeptSql(searchSql);
            var sResult = getSupplierRepairTime(searchSql);
            var numberGridModel = new GridModel(sResult);
            return View(numberGridModel);
        }

        /// <summary>
        /// Per-supplier turnaround. For each repair order it takes the latest tracking
        /// CREATED_DATE, optionally filtered by searchSql. Orders with status −1 are excluded, and
        /// the count and average days are returned for each SHORTNAME.
        /// </summary>
        [NonAction]
        public IEnumerable<RepairTimeViewModel> getSupplierRepairTime(string searchSql)
        {
            try
            {
                searchSql = (searchSql == "") ? "" : " WHERE " + searchSql;
                // The average is integer division in SQL. Example: orders taking 3 and 4 days give
                // (3+4)/2 = 3, not 3.5.
                var strSql = "SELECT C.SHORTNAME,COUNT(DISTINCT REPAIR_ORDER_ID) SUM_ORDER, SUM(DATEDIFF ( day  ,B.CREATED_DATE, A.CREATED_DATE  ))/ COUNT(DISTINCT REPAIR_ORDER_ID) AVG_DAY  FROM (SELECT DISTINCT REPAIR_ORDER_ID,MAX(CREATED_DATE) CREATED_DATE FROM REPAIR_ORDER_TRACKING " + searchSql + " GROUP BY REPAIR_ORDER_ID) AS A   INNER JOIN REPAIR_ORDERS AS B ON A.REPAIR_ORDER_ID=B.ID  INNER JOIN SUPPLIERS AS C ON B.SUPPLIER_ID=C.ID  WHERE B.STATUS!=-1  GROUP BY SHORTNAME ";
                return db.Database.SqlQuery<RepairTimeViewModel>(strSql);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds a plain condition without WHERE; getSupplierRepairTime adds the WHERE keyword.
        /// The date range ends one day after ToCreatedDate, exclusive. A Status other than "全部"
        /// must parse as a long.
        /// </summary>
        public ActionResult RepairTimeSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Status)
        {
            try
            {
                string searchSql = "";
                if (FromCreatedDate.HasValue && ToCreatedDate.HasValue)
                    searchSql = " CREATED_DATE>='" + FromCreatedDate.Value + "' AND CREATED_DATE<'" + ToCreatedDate.Value.AddDays(1) + "' ";
                if (Status != "全部")
                    searchSql = searchSql + (searchSql == "" ? "" : " AND ") + " REPAIR_ORDER_STATUS=" + long.Parse(Status);
                return Json(new { sql = UIUtility.KeepSql(searchSql), success = true, msg = "" });
            }
            catch (Exception e)
            {
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }
        #endregion

        #region 维修超时详细

        public ActionResult RepairTimeDetail()
        {
            return View();
        }

        [GridAction]
        public ActionResult ListRepairTimeDetail(string sql, string searchSql, string Check_Day)
        {
            sql = UIUtility.KeptSql(sql); searchSql = UIUtility.KeptSql(searchSql);
            var sResult = getRepairDetail(sql, searchSql, Check_Day);
            var numberGridModel = new GridModel(sResult);
            return View(numberGridModel);
        }
        /// <summary>
        /// Lists each order's days over the limit. sql must be empty or a WHERE clause for the
        /// tracking subquery, and searchSql is appended after the outer WHERE, so it starts with
        /// AND. This is exactly what RepairTimeDetailSearch returns as Str and Str2.
        /// </summary>
        [NonAction]
        public IEnumerable<RepairTimeDetailModel> getRepairDetail(string sql, string searchSql, string Check_Day)
        {
            var strSql = " SELECT D.AGENT_NAME,B.OBU_NO,C.SHORTNAME,E.DICT_TITLE AS CURRENT_STATUS,B.CREATED_DATE, DATEDIFF ( day  ,B.CREATED_DATE, A.CREATED_DATE  )+1-@p0 REPAIR_DAYS  FROM ( SELECT DISTINCT REPAIR_ORDER_ID,MAX(CREATED_DATE) CREATED_DATE FROM REPAIR_ORDER_TRACKING " + sql + " GROUP BY REPAIR_ORDER_ID) AS A  INNER JOIN REPAIR_ORDERS AS B ON A.REPAIR_ORDER_ID=B.ID  INNER JOIN SUPPLIERS AS C ON B.SUPPLIER_ID=C.ID  INNER JOIN (SELECT AGENT_NO,AGENT_NAME,AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUER_AGENTS   UNION ALL SELECT ISSUER_NO,ISSUER_NAME,'' AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUERS) AS D ON B.AGENT_NO=D.AGENT_NO  INNER JOIN (SELECT B.* FROM DICT_TYPE AS A INNER JOIN DICT_TYPE_VALUE AS B ON B.DICT_TYPE_ID=A.ID  WHERE A.TYPE_CODE='RepairOrderStatus') AS E ON B.STATUS=E.DICT_CODE  WHERE B.STATUS!=-1 " + searchSql;
            // REPAIR_DAYS = days between order creation and latest tracking + 1 − Check_Day.
            // Example: created on day 1, last tracked on day 5, Check_Day 3 gives 4 + 1 − 3 = 2. A
            // null Check_Day counts as 0, and a non-numeric one throws FormatException.
            return db.Database.SqlQuery<RepairTimeDetailModel>(strSql, Convert.ToInt32(Check_Day));
        }
        [HttpPost]
        public ActionResult RepairTimeDetailSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Status, string Supplier, string Agent, string txt_day, string txt_obuNo)
        {
            try
            {
                string str = "";
                string str2 = "";
                if (FromCreatedDate.HasValue && ToCreatedDate.HasValue)
                    str = " CREATED_DATE >='" + FromCreatedDate.Value + "' AND CREATED_DATE<'" + ToCreatedDate.Value.AddDays(1) + "'";
                if (Status != "全部")
                    str = str + (str == "" ? "" : " AND ") + " REPAIR_ORDER_STATUS=" + long.Parse(Status);

                if (Supplier != "全部")
                    str2 = str2 + " AND B.SUPPLIER_ID='" + Supplier.Replace("'", "''") + "'";
                if (Agent != "全部")
                    str2 = str2 + " AND B.AGENT_NO='" + Agent.Replace("'", "''") + "'";
                if (txt_obuNo.Trim() != "")
                    str2 = str2 + " AND B.OBU_NO ='" + txt_obuNo.Replace("'", "''") + "'";
                // The WHERE keyword is added only when a condition exists, matching the "empty or
                // WHERE clause" expectation of getRepairDetail's sql argument.
                str = (str == "") ? "" : " WHERE " + str;

                // Str3 carries the day threshold back as text for ListRepairTimeDetail's
                // Check_Day. A null txt_obuNo has already made Trim throw above, which leads to
                // the failure reply with Str3 = 0.
                return Json(new { Str = UIUtility.KeepSql(str), Str2 = UIUtility.KeepSql(str2), Str3 = UIUtility.ChangAllTextToNull(txt_day).Trim(), success = true, msg = "" });
            }
            catch (Exception e)
            {
                return Json(new { Str = "", Str2 = "", Str3 = 0, success = false, msg = e.Message });
            }
        }
        #endregion

        #region 元器件数量汇总
        public ActionResult PartsSaleCol()
        {
            return View();
        }
        [GridAction]
        public ActionResult ListPartSaleCol(string searchSql)
        {
            searchSql = UIUtility.KeptSql(searchSql);
            var itmes = getPartSaleInfo(searchSql, false);
            var numberGridModel = new GridModel(itmes);
            return View(numberGridModel);
        }
        /// <summary>
        /// Counts and sums sales for parts 16 and 17, paid (AMOUNT &gt; 0) and free (AMOUNT = 0).
        /// The columns are aliased to PartSaleCollect's property names. With isGetSum true the
        /// grouping is dropped and one total row comes back.
        /// </summary>
        [NonAction]
        public IEnumerable<PartSaleCollect> getPartSaleInfo(string searchSql, bool isGetSum)
        {
            try
            {
                // Once a non-empty searchSql has been wrapped in WHERE, the later
                // Contains("WHERE") test is true, so the status filter is joined with AND. For
                // empty input it starts its own WHERE.
                searchSql = (searchSql == "") ? "" : " WHERE " + searchSql;
                var strSql1 = " SELECT " + (isGetSum ? "" : "D.AGENT_NAME,C.SHORTNAME,B.SPEC_NAME,") + " COUNT(CASE WHEN A.PARTS_ID=16 AND AMOUNT>0 THEN 1 END) 'BJ_SALE_COUNT', ISNULL(SUM(CASE WHEN A.PARTS_ID=16 AND AMOUNT>0 THEN AMOUNT END),0) 'BJ_SALE',  COUNT(CASE WHEN A.PARTS_ID=17 AND AMOUNT>0 THEN 1 END) 'DZ_SALE_COUNT', ISNULL(SUM(CASE WHEN A.PARTS_ID=17 AND AMOUNT>0 THEN AMOUNT END),0) 'DZ_SALE', COUNT(CASE WHEN A.PARTS_ID=16 AND AMOUNT=0 THEN 1 END) 'BJ_FREE', COUNT(CASE WHEN A.PARTS_ID=17 AND AMOUNT=0 THEN 1 END) 'DZ_FREE'  FROM PARTS_SALE AS A  INNER JOIN PARTS_SPECS AS B ON A.PARTS_SPEC_ID=B.ID  INNER JOIN SUPPLIERS AS C ON B.SUPPLIER_ID=C.ID  INNER JOIN ISSUE_RPT.DBO.ISSUER_AGENTS AS D ON A.AGENT_NO=D.AGENT_NO " + searchSql + (searchSql.ToUpper().Contains("WHERE") ? " AND A.STATUS!=-1 " : " WHERE A.STATUS!=-1 ") + (isGetSum ? "" : " GROUP BY D.AGENT_NAME,C.SHORTNAME,B.SPEC_NAME ");
                return db.Database.SqlQuery<PartSaleCollect>(strSql1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Joins the date, agent and supplier conditions with " and " and runs the summing query.
        /// The fragment is returned together with the totals. Dates are written as yyyy-MM-dd, and
        /// the upper bound is the day after ToCreatedDate, exclusive.
        /// </summary>
        public ActionResult PartSaleSearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate, string Agent, string Supplier)
        {
            try
            {

                List<string> searchList = new List<string>();

                if (FromCreatedDate.HasValue)
                {
                    searchList.Add(string.Format(" [REPORT_DATE]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
                }

                if (ToCreatedDate.HasValue)
                {
                    searchList.Add(string.Format(" [REPORT_DATE]<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
                }

                if (Agent != "全部")
                {
                    searchList.Add(string.Format(" A.[AGENT_NO]='{0}' ", Agent.Replace("'", "''")));
                }

                if (Supplier != "全部")
                {
                    searchList.Add(string.Format(" A.SUPPLIER_ID='{0}' ", Supplier.Replace("'", "''")));
                }

                var searchsql = Utility.ConcatToString(searchList, " and ");

                var okList = getPartSaleInfo(searchsql, true).ToList();


                int BJ_COUNT = 0;
                int DZ_COUNT = 0;
                decimal BJ_SALE = 0;
                decimal DZ_SALE = 0;
                decimal BJ_FREE = 0;
                decimal DZ_FREE = 0;


                // The summing query has no GROUP BY, so row 0 always exists and holds the totals.
                BJ_COUNT += okList[0].BJ_SALE_COUNT;
                DZ_COUNT += okList[0].DZ_SALE_COUNT;
                BJ_SALE += okList[0].BJ_SALE;
                DZ_SALE += okList[0].DZ_SALE;
                BJ_FREE += okList[0].BJ_FREE;
                DZ_FREE += okList[0].DZ_FREE;

                return Json(new { sql = UIUtility.KeepSql(searchsql), success = true, msg = "", BJ_COUNT = BJ_COUNT, DZ_COUNT = DZ_COUNT, BJ_SALE = BJ_SALE, DZ_SALE = DZ_SALE, BJ_FREE = BJ_FREE, DZ_FREE = DZ_FREE });
            }
            catch (Exception e)
            {
                return Json(new { sql = "", success = false, msg = e.Message });
            }
        }
        #endregion

        #region 元器件库存统计
        public ActionResult PartsStockCol()
        {
            return View();
        }

        /// <summary>
        /// Stock export for one day. The spare-tape and base part IDs from ConfigMgr are written as
        /// sheets 0 and 1 of the template. If either table is empty, it gets one row with the
        /// agent's name and zeros, so every sheet has at least one data row.
        /// </summary>
        public ActionResult ListPartsStock(DateTime? sDate, string AgentType, string Agent)
        {
            if (!sDate.HasValue)
            {
                return Content("<Script>alert('请输入完整日期');window.location.href='/Report/PartsStockCol/';</Script>");
            }
            List<string> searchList = new List<string>();
            if (sDate.HasValue)
            {
                searchList.Add(string.Format(" [SUM_DATE]='{0}' ", sDate.Value.ToString("yyyy-MM-dd")));
            }
            if (AgentType != "全部")
            {
                searchList.Add(string.Format(" B.[AGENT_TYPE_NO]='{0}' ", AgentType.Replace("'", "''")));
            }
            if (Agent != "全部")
            {
                searchList.Add(string.Format(" A.[AGENT_NO]='{0}' ", Agent.Replace("'", "''")));
            }
            var searchsql = Utility.ConcatToString(searchList, " and ");
            var errStr = "元器件库存统计.xls";
            var templateFilePath = Server.MapPath("/Templates/元器件库存统计.xls");
            ExportHelper export = new ExportHelper(templateFilePath);
            // getStockCollect appends this text straight after "WHERE PARTS_ID=…", so a non-empty
            // filter must begin with AND.
            searchsql = searchsql == "" ? "" : " AND " + searchsql;
            var dt = getStockCollect(searchsql, ConfigMgr.PartSpareTapeID);
            var dt2 = getStockCollect(searchsql, ConfigMgr.PartBaseID);
            var agentName = "";
            // The name is looked up only when a placeholder row is needed. Agent codes are
            // searched in both the agents and issuers tables, and the first match is used.
            if (dt.Rows.Count <= 0 || dt2.Rows.Count <= 0)
            {
                var existreport = "SELECT AGENT_NAME FROM ISSUE_RPT.DBO.ISSUER_AGENTS WHERE AGENT_NO=@p0  " +
                             " UNION ALL SELECT ISSUER_NAME FROM ISSUE_RPT.DBO.ISSUERS" +
                             "  WHERE ISSUER_NO=@p0;";

                agentName = db.Database.SqlQuery<String>(existreport, Agent ?? "").FirstOrDefault();
            }
            if (!(dt.Rows.Count > 0))
            {
                var row = dt.NewRow();
                row[0] = agentName;
                for (var i = 1; i < dt.Columns.Count; i++)
                {
                    row[i] = 0;
                }
                dt.Rows.Add(row);
            }
            if (!(dt2.Rows.Count > 0))
            {
                var row = dt2.NewRow();
                row[0] = agentName;
                for (var i = 1; i < dt2.Columns.Count; i++)
                {
                    row[i] = 0;
                }
                dt2.Rows.Add(row);
            }
            // Both sheets go through one ExportHelper and are written in order, sheet 0 first,
            // each selecting its own sheet in its callbacks.
            exportStock(export, dt, 0, sDate.Value.ToShortDateString());
            exportStock(export, dt2, 1, sDate.Value.ToShortDateString());
            return export.DownLoad(File, errStr);
        }

        /// <summary>
        /// Pivots the stock of one part type: one row per agent name, one column per enabled spec,
        /// summing CURRENT_STOCK. When the part has no enabled specs, an empty DataTable without
        /// columns is returned.
        /// </summary>
        [NonAction]
        public DataTable getStockCollect(string searchSql, int partID)
        {
            try
            {
                DataTable dt = new DataTable();
                // All PARTS_SPECS rows are loaded first and then filtered in memory by partID and
                // the Enable status value.
                List<PARTS_SPECS> specs = db.PARTS_SPECS.ToList().Where(i => i.PARTS_ID == partID && i.STATUS == Utility.ToInt(DictTypeStatus.Enable).Value).ToList();
                if (specs != null && specs.Count() > 0)
                {
                    String sqlCol = "";
                    foreach (PARTS_SPECS s in specs)
                    {
                        // Example: spec ID 5 named S adds " ISNULL( SUM(CASE WHEN PARTS_SPEC_ID=5
                        // THEN CURRENT_STOCK END) ,0) 'S',". ISNULL turns an agent with no stock
                        // for that spec into 0.
                        sqlCol += " ISNULL( SUM(CASE WHEN PARTS_SPEC_ID=" + s.ID + " THEN CURRENT_STOCK END) ,0) '" + s.SPEC_NAME + "',";
                    }
                    sqlCol = sqlCol.Substring(0, sqlCol.Length - 1);

                    String sql = "SELECT B.AGENT_NAME," + sqlCol +
                    " FROM SUM_PARTS_STOCK  AS A  INNER JOIN (SELECT AGENT_NO,AGENT_NAME,AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUER_AGENTS  UNION ALL SELECT ISSUER_NO,ISSUER_NAME,''AGENT_TYPE_NO FROM ISSUE_RPT.DBO.ISSUERS)  AS B ON A.AGENT_NO=B.AGENT_NO  WHERE PARTS_ID=" + partID +
                                 searchSql + "  GROUP BY B.AGENT_NAME ORDER BY  B.AGENT_NAME";
                    dt = new DatabaseHelper().ExecuteSqlDataSet(sql).Tables[0];
                }
                return dt;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes one stock pivot to its sheet in three steps. First it shifts template rows to fit
        /// the data. Then it writes the rows, each with a row total after the last spec column.
        /// Finally it writes the spec headers, "合计", a totals row and the date, then restyles the
        /// full range.
        /// </summary>
        private void exportStock(ExportHelper export, DataTable dt, int sheetIndex, string sDate)
        {
            int startRowIndex = 3;
            int startColIndex = 0;

            var printDateIndex = sheetIndex == 0 ? 9 : 11;
            export.ExportAddionalInfomation((excel, ep) =>
            {
                excel.ActiveSheetIndex = sheetIndex;
                // The shift is Rows.Count − 1. ListPartsStock always supplies at least one row, so
                // this is never negative there.
                excel.ShiftRows(4, 5, dt.Rows.Count - 1);
            });

            if (dt.Rows.Count > 0)
            {
                export.ExportToExcel(dt.Rows.Cast<DataRow>(), (item, excel, rowIndex) =>
                {

                    int i = 0;
                    for (; i < item.Table.Columns.Count; i++)
                    {
                        if (i == startColIndex)
                            excel[rowIndex, i] = Utility.ToText(item[i]);
                        else
                            excel.SetCellValue(rowIndex, i, Utility.ToDouble(item[i]));

                    }
                    char c = Utility.AsciiToChar(Utility.CharToAscii('A') + (startColIndex + 1));
                    char d = Utility.AsciiToChar(Utility.CharToAscii('A') + (i - 1));
                    var formula = string.Format("SUM({0}{1}:{2}{1})", c, rowIndex + 1, d);
                    excel.SetCellFormula(rowIndex, i, formula);
                    for (int j = startColIndex; j <= i; j++)
                    {
                        excel.SetCellStyle(startRowIndex, startColIndex, rowIndex, j);       //如果是第一行，其实就是复制了个样式了而已
                    }
                }, sheetIndex, startRowIndex);
            }

            export.ExportAddionalInfomation((excel, ep) =>
            {
                excel.ActiveSheetIndex = sheetIndex;
                excel.Merge(0, 0, 0, dt.Columns.Count + 1);
                excel[1, 1] = sDate;
                int i = startColIndex + 1;
                for (; i < dt.Columns.Count; i++)
                {
                    excel[startRowIndex - 1, i] = dt.Columns[i].ColumnName;
                }
                // The header "合计" and the totals row are written only when the table has rows. The
                // header labels and the final restyling are applied in either case.
                if (dt != null && dt.Rows.Count > 0)
                {
                    excel[startRowIndex - 1, i] = "合计";
                    for (int k = startColIndex + 1; k <= i; k++)
                    {
                        excel.SetCellStyle(startRowIndex, startColIndex + 1, startRowIndex - 1, k);
                    }

                    excel[ep.LastRowIndex + 1, startColIndex] = "合计：";
                    for (int j = startColIndex + 1; j <= dt.Columns.Count; j++)
                    {
                        char colStart = Utility.AsciiToChar(Utility.CharToAscii('A') + j);
                        var formula = string.Format("SUM({0}{1}:{0}{2})", colStart, startRowIndex + 1, ep.LastRowIndex + 1);
                        excel.SetCellFormula(ep.LastRowIndex + 1, j, formula);
                    }
                }
                for (int j = startColIndex; j <= dt.Columns.Count; j++)
                {
                    excel.SetCellStyle(startRowIndex, startColIndex, ep.LastRowIndex + 1, j);
                }
            });

        }
        #endregion

        #region 电子标签更换次数统计
        public ActionResult ObuChangeStatistics()
        {
            return View();
        }

        [GridAction]
        public ActionResult ListObuChange(string dateSql, string otherSql)
        {
            dateSql = UIUtility.KeptSql(dateSql); otherSql = UIUtility.KeptSql(otherSql);

            var list = GetObuChange(dateSql, otherSql);
            var numberGridModel = new GridModel(list);
            return View("RepairDaily", numberGridModel);
        }
        /// <summary>
        /// Counts how many OBU_ISSUE rows share each LAST_OBU_NO (optionally within dateSql) and
        /// buckets those counts into 1, 2, 3 and 4 or more, per supplier and spec. The supplier and
        /// spec come from the contract range holding the number, and are '其它' when no contract
        /// matches. dateSql is joined with AND inside the subquery, and otherSql must be empty or a
        /// WHERE clause.
        /// </summary>
        List<ObuChangeStatisticsViewModel> GetObuChange(String dateSql, String otherSql)
        {
            try
            {
                //SQL
                var sql = @"SELECT  CASE WHEN  S.SHORTNAME IS NULL THEN '其它' ELSE S.SHORTNAME END '厂商' 
,CASE WHEN D.SPEC_CODE IS NULL THEN '其它' ELSE D.SPEC_CODE END '型号',COUNT(CASE WHEN CHANGE_COUNT=1 THEN 1 END)'更换一次',COUNT(CASE WHEN CHANGE_COUNT=2 THEN 1 END)'更换两次',COUNT(CASE WHEN CHANGE_COUNT=3 THEN 1 END)'更换三次',COUNT(CASE WHEN CHANGE_COUNT>=4 THEN 1 END)'更换四次以上'
FROM (SELECT LAST_OBU_NO,COUNT(1) CHANGE_COUNT FROM ISSUE_RPT.DBO.OBU_ISSUE WHERE LAST_OBU_NO IS NOT NULL AND LAST_OBU_NO!='' " +
             (String.IsNullOrEmpty(dateSql) ? "" : " AND " + dateSql) + " GROUP BY LAST_OBU_NO ) AS A " +
             "LEFT JOIN CONTRACT_DETAIL AS B ON A.LAST_OBU_NO BETWEEN B.START_NO AND B.END_NO AND B.STATUS!=-1 " +
             "LEFT JOIN CONTRACTS AS CON ON B.CONTRACT_ID=CON.ID " +
             "LEFT JOIN SUPPLIERS AS S ON CON.SECOND_PARTY=S.ID " +
             "LEFT JOIN SPECS AS C ON B.VERSION_ID=C.ID " +
             "LEFT JOIN DEVICE_VERSION AS D ON C.VERSION_ID=D.ID " + otherSql + " GROUP BY SHORTNAME,SPEC_CODE ORDER BY SHORTNAME,SPEC_CODE";

                // The Chinese column aliases match the Chinese-named properties of
                // ObuChangeStatisticsViewModel, which SqlQuery fills by name and ExportObuChange
                // reads.
                return db.Database.SqlQuery<ObuChangeStatisticsViewModel>(sql).ToList();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the REGISTE_DATE range (end day + 1, exclusive) and a WHERE clause for the
        /// supplier. A numeric supplier ID is required. With flag "report" the Excel file is
        /// streamed directly; otherwise the fragments are serialized with JavaScriptSerializer and
        /// returned as Content.
        /// </summary>
        [HttpPost]
        public ActionResult ObuChangeSearch(DateTime? sDate, DateTime? eDate, String Supplier, string flag)
        {
            try
            {
                String dateSql = "";
                String otherSql = "";
                String sDateStr = "全部时间";

                if (sDate.HasValue && eDate.HasValue)
                {
                    dateSql = " REGISTE_DATE>='" + sDate.Value + "' AND REGISTE_DATE<'" + eDate.Value.AddDays(1) + "' ";
                    sDateStr = sDate.Value.ToShortDateString() + "至" + eDate.Value.ToShortDateString();
                }
                if (Supplier != "全部")
                    otherSql = otherSql + " WHERE S.ID=" + long.Parse(Supplier);

                //报表导出
                if (flag == "report")
                    return ExcelObuChange(sDateStr, dateSql, otherSql);

                var serializer = new JavaScriptSerializer();

                //查询
                return Content(serializer.Serialize(new { Str = UIUtility.KeepSql(dateSql), Str2 = UIUtility.KeepSql(otherSql), success = true, msg = "" }));
            }
            catch (Exception e)
            {
                //报表导出
                if (flag == "report")
                    return Content("<script>alert('导出失败！');</script>");
                //查询
                return Json(new { Str = "", Str2 = "", success = false, msg = e.Message });
            }
        }

        /// <summary>
        /// Exports only when rows exist. Otherwise the response is an alert script that goes back
        /// to the ObuChangeStatistics page.
        /// </summary>
        private ActionResult ExcelObuChange(String dateStr, String dateSql, String otherSql)
        {
            var list = GetObuChange(dateSql, otherSql);
            if (list.Count > 0)
            {
                String errStr = "电子标签更换次数统计.xls";
                string templateFilePath = Server.MapPath("/Templates/电子标签更换次数统计.xls");
                ExportHelper export = new ExportHelper(templateFilePath);
                ExportObuChange(export, list, dateStr);
                return export.DownLoad(File, errStr);
            }
            else
            {
                return Content("<script>alert('该条件范围内数据不存在！');window.location.href='/Report/ObuChangeStatistics/';</script>");
            }
        }

        /// <summary>
        /// Writes six columns per row from row 3. The date label goes in cell (1,3), and a "合计："
        /// row sums the four count columns C–F over the data rows.
        /// </summary>
        private void ExportObuChange(ExportHelper export, List<ObuChangeStatisticsViewModel> list, String sDate)
        {
            int startRowIndex = 3;
            var sheetIndex = 0;

            if (list.Count > 0)
            {
                export.ExportToExcel(list, (item, excel, rowIndex) =>
                {
                    excel[rowIndex, 0] = item.厂商;
                    excel[rowIndex, 1] = item.型号;
                    excel.SetCellValue(rowIndex, 2, item.更换一次);
                    excel.SetCellValue(rowIndex, 3, item.更换两次);
                    excel.SetCellValue(rowIndex, 4, item.更换三次);
                    excel.SetCellValue(rowIndex, 5, item.更换四次以上);

                    //复制样式
                    for (int i = startRowIndex + 1; i < list.Count + startRowIndex; i++)
                    {
                        excel.SetCellStyle(startRowIndex, 0, i, 0);
                        excel.SetCellStyle(startRowIndex, 1, i, 1);
                        excel.SetCellStyle(startRowIndex, 2, i, 2);
                        excel.SetCellStyle(startRowIndex, 3, i, 3);
                        excel.SetCellStyle(startRowIndex, 4, i, 4);
                        excel.SetCellStyle(startRowIndex, 5, i, 5);
                    }
                }, sheetIndex, startRowIndex);
                export.ExportAddionalInfomation((excel, ep) =>
                {
                    var user = UIUtility.GetCurrentUser();
                    excel[1, 3] = "日期：" + sDate;

                    excel[ep.LastRowIndex + 1, 0] = "合计：";
                    for (int j = 2; j <= 5; j++)
                    {
                        char colStart = Utility.AsciiToChar(Utility.CharToAscii('A') + j);
                        var formula = string.Format("SUM({0}{1}:{0}{2})", colStart, startRowIndex + 1, ep.LastRowIndex + 1);
                        excel.SetCellFormula(ep.LastRowIndex + 1, j, formula);
                    }
                    for (int j = 0; j <= 5; j++)
                    {
                        excel.SetCellStyle(startRowIndex, j, ep.LastRowIndex + 1, j);
                    }
                });
            }
        }
        #endregion

        #region 电子标签历史查询

        public ActionResult ObuHistoryInfo()
        {
            return View();
        }
             
        public ActionResult ObuHistoryInfoSearch(string txtObuNo,string txtCustomerNo,string txtCarNo, DateTime? sDate, DateTime? eDate)
        {
            try
            {
                string dateSql = "";
                string obuNoSql = "";
                string userSql = "";
                string carSql = "";

                if (sDate.HasValue && eDate.HasValue)
                {
                    dateSql = " AND RECORD_TIME>='" + sDate.Value + "' AND RECORD_TIME<'" + eDate.Value.AddDays(1) + "' ";
                }

                if (!string.IsNullOrEmpty(txtObuNo))
                    obuNoSql = txtObuNo;
                if (!string.IsNullOrEmpty(txtCustomerNo))
                    userSql = " AND C.USER_NO='" + txtCustomerNo.Replace("'", "''") + "' ";
                if (!string.IsNullOrEmpty(txtCarNo))
                    carSql = " AND B.VEHICLE_PLATE_NO='" + txtCarNo.Replace("'", "''") + "' ";
                //条件留在服务器,页面只拿到键
                return Content(new JavaScriptSerializer().Serialize(new { DateSql = UIUtility.KeepSql(dateSql), ObuNoSql =obuNoSql, UserSql = UIUtility.KeepSql(userSql), CarSql = UIUtility.KeepSql(carSql), success = true, msg = "" }));
            }
            catch (Exception e)
            {
                return Json(new { DateSql = "", ObuNoSql="", UserSql = "", CarSql = "", success = false, msg = e.Message });
            }
        }

        /// <summary>
        /// Restores the three wrapped fragments. obuNoSql is used as received, since it is never
        /// spliced into SQL text.
        /// </summary>
        [GridAction]
        public ActionResult ListObuHistoryInfo(string dateSql, string obuNoSql,string userSql,string carSql)
        {
            dateSql = UIUtility.KeptSql(dateSql); userSql = UIUtility.KeptSql(userSql); carSql = UIUtility.KeptSql(carSql);
            var list = GetObuHistoryInfo(dateSql,obuNoSql,userSql,carSql);
            var numberGridModel = new GridModel(list.AsEnumerable());
            return View("ObuHistoryInfo", numberGridModel);
        }

        /// <summary>
        /// Follows the OBU's replacement chain first, then runs the history query once per OBU
        /// number and concatenates the results in chain order. The ID from row_number restarts at 1
        /// for each OBU, because it is computed within each separate query.
        /// </summary>
        private List<View_ObuHistoryInfo> GetObuHistoryInfo(string dateSql, string obuNoSql, string userSql, string carSql)
        {
            var obuNos = GetAllHistoryObuNoByDate(obuNoSql, dateSql);

            var returnResult = new List<View_ObuHistoryInfo>();

            // Distinct keeps the first occurrence of each number, so an OBU that appears twice in
            // the chain is queried only once.
            obuNos = obuNos.Distinct().ToList();

            foreach (var obuNo in obuNos)
            {
                // Unions issuance log entries for @p0, whose kind codes are labelled in the CASE,
                // with the repair orders of that OBU, newest first. The alias replacements point
                // the customer and plate conditions at the REPAIR_ORDERS columns for the second
                // branch.
                var sql = @"
	select row_number() over (order by operationTime desc) as ID,* from (
	SELECT A.REMARK AS ObuNo,B.USER_NO as UserNo,C.USER_NAME as UserName,B.VEHICLE_PLATE_NO as CarNo,(case a.OPERATION_KIND when 162 then '标签发行' when 168 then '标签过户' when 160 then '标签正常更换' when 161 then '标签损坏更换' when 165 then '标签注销' when 187 then '标签以旧换新发行' when 175 then '标签以旧换新正常更换' when 178 then '标签以旧换新损坏更换' when 179 then '标签以旧换新正常回收' when 180 then '标签以旧换新损坏回收' when 188 then '标签以旧换翻新发行' when 189 then '标签以旧换翻新更换' when 190 then '标签以旧换翻新损坏更换' when 191 then '标签以旧换翻新回收' when 195 then '标签以旧换翻新损坏回收' when 196 then '标签重构升级' end) as OperationType,A.CARD_ID AS ObuNoOld,RECORD_TIME as OperationTime,E.AGENT_NAME AS AgentName,O.OPERATOR_NAME as Operator FROM (select * FROM ISSUE_RPT..OPERATION_LOGS WHERE REMARK=@p0 AND OPERATION_KIND IN (162,168,160,161,165,187,175,178,179,180,188,189,190,191,195,196) " + dateSql + @" ) AS A INNER JOIN ISSUE_RPT..OBU_ISSUE AS B ON A.CARD_ID=B.OBU_NO  AND ((CONVERT(DATE,A.RECORD_TIME)>=CONVERT(DATE,B.REGISTE_DATE) AND B.OBU_STATE=3) OR (CONVERT(DATE,A.RECORD_TIME)<=CONVERT(DATE,B.MODIFY_DATE) AND B.OBU_STATE!=3)) " + carSql + @"  INNER JOIN ISSUE_RPT..CUSTOMERS AS C ON B.USER_NO=C.USER_NO " + userSql + @"  INNER JOIN ISSUE_RPT..TABLE_POSINFO AS D ON A.POS_ID=D.ID left JOIN (SELECT AGENT_NO,AGENT_NAME FROM ISSUE_RPT..ISSUER_AGENTS UNION ALL SELECT ISSUER_NO,ISSUER_NAME FROM ISSUE_RPT..ISSUERS) AS E ON D.AGENT_NO=E.AGENT_NO left JOIN ISSUE_RPT..OPERATORS AS O ON A.ADMID=O.OPERATOR_NO
	    union all
	    SELECT 
	    OBU_NO  obuNo,
	    USER_NO userNo,
	    OWNER_NAME userName,
	VEHICLE_PLATE_NO carNo,
	(CASE WHEN ORDER_TYPE=2 THEN '一口价维修' ELSE '普通维修' END) as OperationType,
	null as ObuNoOld,
    CREATED_DATE OperationTime,
    AGENT.ISSUER_NAME AgentName,
    c.OPERATOR_NAME  operator
    FROM REPAIR_ORDERS AS A
    LEFT JOIN (SELECT ISSUER_NO,ISSUER_NAME FROM ISSUE_RPT.DBO.ISSUERS UNION ALL SELECT AGENT_NO,AGENT_NAME FROM ISSUE_RPT.DBO.ISSUER_AGENTS) AS AGENT ON 
    A.AGENT_NO=AGENT.ISSUER_NO
    LEFT JOIN ISSUE_RPT.DBO.OPERATORS AS c ON A.CREATED_BY=c.OPERATOR_NO WHERE OBU_NO=@p0 AND STATUS!=-1 " + userSql.Replace("C.USER_NO", "A.USER_NO") + carSql.Replace("B.VEHICLE_PLATE_NO", "A.VEHICLE_PLATE_NO") + @") as a"
                      ;

                // obuNo ?? "" makes sure a value is always bound to @p0, even for a null number.
                var result = db.Database.SqlQuery<View_ObuHistoryInfo>(sql, obuNo ?? "").ToList();
                if (result.Count > 0)
                {
                    returnResult.AddRange(result);
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Builds the chain of OBU numbers, starting with the given one. Each step takes the first
        /// CARD_ID logged under a replacement kind for the current number and recurses on it.
        /// Example: X replaced by Y, Y replaced by Z gives [X, Y, Z]. The recursion stops only when
        /// a lookup returns nothing or an empty text.
        /// </summary>
        private List<string> GetAllHistoryObuNoByDate(string obuNoSql, string dateSql)
        {
            List<string> result = new List<string>();
            result.Add(obuNoSql);

            var sql = @"select card_id from ISSUE_RPT..OPERATION_LOGS WHERE REMARK=@p0 AND OPERATION_KIND IN (160,161,175,178,189,190) " + dateSql;
            var getNewObuNo = db.Database.SqlQuery<string>(sql, obuNoSql ?? "").FirstOrDefault();
            if (!string.IsNullOrEmpty(getNewObuNo))
            {
                result.AddRange(GetAllHistoryObuNoByDate(getNewObuNo, dateSql).ToList());
            }

            return result;
        }
        #endregion
    }
}
