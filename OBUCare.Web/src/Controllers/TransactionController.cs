using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using OBUCare.Core.BL;
using OBUCare.Core.Common;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Models;
using OBUCare.Web.Infrastructure;

namespace OBUCare.Web.Controllers
{
    /// <summary>
    /// Transaction serials and invoices of a customer's business logs.
    /// </summary>
    public class TransactionController : Controller
    {
        OBUCareOrderMgr obuMgr = new OBUCareOrderMgr();
        OBU_CAREContext db = new OBU_CAREContext();

        /// <summary>
        /// The customer's live business logs that are on no live serial (deposits, fees, part sales), and the customer's serials.
        /// </summary>
        public ActionResult Index(string orderUserNo)
        {
            ViewBag.UserNo = orderUserNo;
            if (Utility.IsNullOrEmpty(orderUserNo))
                return View();
            ViewBag.Serials = db.PRINT_LOG.Where(p => p.USER_NO == orderUserNo && p.STATUS == 1).OrderByDescending(p => p.ID).ToList();
            var live = db.Database.SqlQuery<long>("SELECT ID FROM OPERATION_CARE_LOGS WHERE USER_NO = @p0 AND STATUS = 1", orderUserNo).ToList();
            var logs = obuMgr.GetOperationLogs(null, null).AsQueryable().Where(l => live.Contains(l.ID)).OrderBy(l => l.ID).ToList();
            return View(logs.Where(l => obuMgr.IsAlreadySerial(l.ID) == null).ToList());
        }

        /// <summary>
        /// Puts the picked logs on a new serial with the money received (funds[i].FUND_FROM/AMOUNT/REMARK, rows without an amount are left out).
        /// </summary>
        [HttpPost]
        public ActionResult NewSerial(List<long> logIDs, string USER_NO, List<FUND_INFO> funds)
        {
            var serialNo = (logIDs ?? new List<long>()).Select(obuMgr.IsAlreadySerial).FirstOrDefault(s => s != null);
            if (serialNo != null)
                return Json(new { success = false, message = "业务已生成流水：" + serialNo });
            var log = obuMgr.NewTransactionSerial(logIDs, USER_NO, UIUtility.GetCurrentUser(), (funds ?? new List<FUND_INFO>()).Where(f => f.AMOUNT != 0).ToList());
            return Json(new { success = log.ID > 0, id = log.ID, message = log.ID > 0 ? log.SERIAL_NO : "生成流水失败" });
        }

        /// <summary>
        /// The serial for printing: its items, funds and invoices.
        /// </summary>
        public ActionResult Print(long id)
        {
            ViewBag.Items = db.View_Transaction_Serial_Info.Where(v => v.SERIAL_ID == id).ToList();
            ViewBag.Funds = db.FUND_DETAIL.Where(f => f.SERIAL_ID == id).Select(f => f.FUND_INFO).ToList();
            ViewBag.Invoices = db.View_Invoice_Info.Where(v => v.SERIAL_ID == id).ToList();
            return View(obuMgr.GetPrintLogs(id));
        }

        /// <summary>
        /// Records an invoice (INVOICE_TYPE, INVOICE_NO, AMOUNT) for the serial serialId.
        /// </summary>
        [HttpPost]
        public ActionResult NewInvoice(long serialId, INVOICE_INFO info)
        {
            var user = UIUtility.GetCurrentUser();
            info.CREATED_BY = user.OPERATOR_NO;
            var ok = obuMgr.NewInvoice(new List<long> { serialId }, obuMgr.GetPrintLogs(serialId).USER_NO, user, new List<INVOICE_INFO> { info });
            return Json(new { success = ok, message = ok ? "发票已登记" : "发票登记失败" });
        }

        /// <summary>
        /// The live business logs with their outlet's POS info (alias postInfo) and the serial they are on (alias prints,
        /// null when on none); where is appended to the WHERE clause (" AND ..."), its @p0... taken from parameters.
        /// </summary>
        [NonAction]
        public IEnumerable<OPERATION_CARE_LOGS> getTransLogs(string where, params object[] parameters)
        {
            var sql = @"SELECT l.ID, l.OPERATION_KIND, l.POS_ID, l.OPERATOR_NO, l.OPERATION_ID, l.OBU_NO, l.AMOUNT, l.USER_NO, l.RECORD_TIME, l.CLIENT_IP, l.REMARK
  FROM OPERATION_CARE_LOGS l
  LEFT JOIN ISSUE_RPT.dbo.TABLE_POSINFO postInfo ON postInfo.ID = l.POS_ID
  LEFT JOIN PRINT_DETAIL pd ON pd.LOG_ID = l.ID
  LEFT JOIN PRINT_LOG prints ON prints.ID = pd.SERIAL_ID
 WHERE l.STATUS = 1 " + where;
            return db.Database.SqlQuery<OPERATION_CARE_LOGS>(sql, parameters).ToList();
        }
    }
}
