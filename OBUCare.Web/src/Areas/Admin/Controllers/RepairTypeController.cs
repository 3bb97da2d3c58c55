/*
 * Manages repair types for the admin area. List shows every row whose STATUS is not the deleted
 * value. Insert and Update bind posted form fields onto an entity and stamp the audit fields from
 * the current operator. Delete only sets STATUS to that deleted value, which hides the row from
 * List. All actions share one context per controller instance, and every write redirects to Index,
 * which forwards to List.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using OBUCare.Core.Models;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Common;
using OBUCare.Web.Infrastructure;

namespace OBUCare.Web.Areas.Admin.Controllers
{
    public class RepairTypeController : Controller
    {
        private OBU_CAREContext db = new OBU_CAREContext();

        /// <summary>
        /// These fields are excluded from model binding, so posted values can never overwrite the
        /// audit stamps set in code.
        /// </summary>
        private static readonly string[] AuditProperties = new[] { "CREATED_BY", "CREATED_DATE", "MODIFY_BY", "MODIFY_DATE" };

        public ActionResult Index()
        {
            return RedirectToAction("List");
        }

        public ViewResult List()
        {
            int status = Utility.ToInt(DictTypeStatus.DELETED).Value;
            // Every row is loaded and the deleted ones are filtered in memory.
            List<REPAIR_TYPE> catLst = db.REPAIR_TYPE.ToList();
            var DamageLst = catLst.Where(i => i.STATUS != status);
            return View(DamageLst.ToList());
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Insert()
        {
            try
            {
                // Audit fields are set before binding, and binding skips them, so their values
                // survive.
                REPAIR_TYPE data = new REPAIR_TYPE();
                OPERATOR currOper = UIUtility.GetCurrentUser();
                data.CREATED_BY = currOper.OPERATOR_NO;
                data.CREATED_DATE = DateTime.Now;
                data.MODIFY_BY = currOper.OPERATOR_NO;
                data.MODIFY_DATE = DateTime.Now;
                // When binding fails, nothing is added or saved, but the request still redirects.
                if (TryUpdateModel(data, null, null, AuditProperties))
                {
                    db.REPAIR_TYPE.Add(data);
                    db.SaveChanges();
                }
            }
            catch (Exception)
            {
                throw;
            }

            return RedirectToAction("Index");
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Update(int id)
        {
            var data = db.REPAIR_TYPE.Find(id);
            if (data == null)
            {
                return RedirectToAction("Index");
            }

            // Modifier fields are stamped only after binding succeeds, so a failed bind leaves the
            // tracked entity unsaved.
            if (TryUpdateModel(data, null, null, AuditProperties))
            {
                OPERATOR currOper = UIUtility.GetCurrentUser();
                data.MODIFY_BY = currOper.OPERATOR_NO;
                data.MODIFY_DATE = DateTime.Now;
                db.SaveChanges();
            }

            return RedirectToAction("Index");
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            REPAIR_TYPE damageType = db.REPAIR_TYPE.Find(id);
            if (damageType == null)
            {
                return RedirectToAction("Index");
            }

            // The row is kept and marked deleted rather than removed, so List's STATUS filter
            // hides it.
            damageType.STATUS = Utility.ToInt(DictTypeStatus.DELETED).Value;
            db.SaveChanges();

            return RedirectToAction("Index");
        }

    }
}
