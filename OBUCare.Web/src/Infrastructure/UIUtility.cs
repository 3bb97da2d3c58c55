/*
 * Static helpers and extension methods for the MVC web layer, tied together by session state.
 * Login puts the signed-in OPERATOR and its AccessRightsMgr into session under "userInfo" and
 * "AccessRightsMgr". CheckAccessRight, GetDefaultPage, GetCurrentUser and the menu helpers read
 * those keys back, so they fall back to their defaults until Login has succeeded in the same
 * session. The menu helpers run raw SQL joining operator roles, role modules and module functions
 * at levels 0, 1 and 2 to find the current page's module and its submenu. KeepSql and KeptSql keep
 * query fragments in session and hand the page only short keys.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using OBUCare.Core.BL;
using OBUCare.Core.Common;
using OBUCare.Core.Models;
using System.Linq;
using System.Data.SqlClient;
using OBUCare.Web.Models;
using OBUCare.Core.DataAccess;
using OBUCare.Web.Controllers;


namespace OBUCare.Web.Infrastructure
{
    public static class UIUtility
    {
        #region accessright

        /// <summary>
        /// Walks the InnerException chain and returns the deepest exception; an exception with no
        /// inner one is returned as is.
        /// </summary>
        public static Exception GetInnermostException(this Exception exception)
        {
            while (exception.InnerException != null)
                exception = exception.InnerException.GetInnermostException();
            return exception;
        }

        /// <summary>
        /// The MVC CheckBox helper posts a hidden "false" after the box, so a checked box arrives
        /// as "true,false" and an unchecked one as "false"; only the first part is read. If
        /// ToBoolean yields no value, the result is false.
        /// </summary>
        public static bool GetCheckBoxValue(this HttpRequestBase rquest, string key) {
            bool? checkboxValue = false;
            var fieldValue = Utility.GetValueByName(rquest.Form, key);
            var values = fieldValue.Split(',');
            // Split always returns at least one element, so values[0] exists even when the field
            // is empty.
            if (values.Length > 0)
                checkboxValue = values[0].ToBoolean();
            return checkboxValue.HasValue ? checkboxValue.Value : false;
        }

        public static string ToJsonString(this object value)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(value);
        }

        #endregion

        #region logins
        /// <summary>
        /// Returns true only when UserMgr.Login returns a user for these credentials and the client
        /// IP. The session entries are written before the auth cookie, so later requests carrying
        /// the cookie also find the user and the rights manager. The cookie is not persistent
        /// (false) and carries OPERATOR_NAME.
        /// </summary>
        public static bool Login(string uid,string pwd)
        {
            var userService = new UserMgr();
            string IP = RequestHelper.GetClientIpAddress(HttpContext.Current.Request);
            var user = userService.Login(uid, pwd, IP);
         
            if (user != null)
            {
                var permissionManager = new AccessRightsMgr(user);
                HttpContext.Current.Session["userInfo"] = user;
                HttpContext.Current.Session["AccessRightsMgr"] = permissionManager;
                System.Web.Security.FormsAuthentication.SetAuthCookie(user.OPERATOR_NAME, false);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Denies access (false) when no AccessRightsMgr is in session, for example before Login or
        /// after the session expires.
        /// </summary>
        public static bool CheckAccessRight(string  url)
        {
            var manager = HttpContext.Current.Session["AccessRightsMgr"] as AccessRightsMgr;
            if (manager==null)
            {
                return false;
            }
            return manager.CheckAccessRight(url);
        }

        /// <summary>
        /// Without a rights manager in session the user is sent to "/home"; otherwise the manager
        /// chooses the page.
        /// </summary>
        public static string GetDefaultPage()
        {
            var manager =  HttpContext.Current.Session["AccessRightsMgr"] as AccessRightsMgr ;
            if (manager == null)
            {
                return "/home";
            }
            return manager.GetDefaultPage();
        }

        public static OPERATOR GetCurrentUser(this Controller controller)
        {
            return GetCurrentUser();
        }

        /// <summary>
        /// When no user is in session and the request is not already under "/home", the response is
        /// redirected there. Response.Redirect(string) ends the current response. On "/home" itself
        /// the method returns null, so callers must handle null.
        /// </summary>
        public static OPERATOR GetCurrentUser()
        {
            var user = HttpContext.Current.Session["userInfo"] as OPERATOR;
            if (user == null)
            {
                if (!HttpContext.Current.Request.RawUrl.StartsWith("/home"))
                    HttpContext.Current.Response.Redirect("/home");
            }
            return user;
        }

        #endregion

        #region files

        public static string GetTempFolderPath()
        {
            return HttpContext.Current.Server.MapPath("~/TemporaryFolder");
        }

        /// <summary>
        /// The template name is trimmed before being mapped under ~/Templates, so " a.xlsx " and
        /// "a.xlsx" resolve to the same file.
        /// </summary>
        public static string GetTemplateFilePath(string template)
        {
            return HttpContext.Current.Server.MapPath("~/Templates/" + template.Trim());
        }

        public static string GetTemplateFilePath(this  Controller c, string template)
        {
            return GetTemplateFilePath(template);
        }

        /// <summary>
        /// Deletes old temp files on a thread-pool thread and returns at once; failures at either
        /// level are swallowed, so the calling request never sees them.
        /// </summary>
        public static void RemoveFilesinTempFolder()
        {
            try
            {
                // Resolved here on the request thread, because HttpContext.Current is not
                // available inside the background delegate.
                var tempFolder = GetTempFolderPath();
                Action act = () =>
                {
                    try
                    {
                        // A file is removed when it was created before midnight at the start of
                        // yesterday. Example: at 10:00 on day D the cutoff is 00:00 on D-1, so a
                        // file from D-1 08:00 stays and one from D-2 23:00 goes.
                        Utility.RemoveFiles(tempFolder, false,
                            (f => DateTime.Today.AddDays(-1) > f.CreationTime));
                    }
                    catch (Exception)
                    {
                    }
                };
                // BeginInvoke runs the delegate asynchronously; no EndInvoke is called, so its
                // outcome is never collected.
                act.BeginInvoke(null, null);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Menu

        /// <summary>
        /// Fills PageData["moduleID"] and PageData["SubMenu"] for the layout. The current local
        /// path is matched first against the operator's level-1 modules and then against the
        /// level-0 modules. Nothing is set when there is no user, no level-0 module or no match.
        /// </summary>
        public static void ConfigSubMenu(this ViewStartPage page)
        {
            var currentContorller = page.ViewContext.RouteData.Values["controller"].ToString();
            OPERATOR operatorInfo = GetCurrentUser();
            if (operatorInfo == null)
                return;

            var menuitems = getModulFunctionParent(operatorInfo); ;
            if (menuitems.Count() > 0)
            {
                var items = getModulFunctionChild(operatorInfo, "");
                string keyRoute = page.ViewContext.HttpContext.Request.Url.LocalPath;
                var itemCON = items.Where(i => i.ModuleURL == keyRoute);
                if (itemCON != null && itemCON.Count() == 0)
                    itemCON = menuitems.Where(i => i.ModuleURL == keyRoute);
                if (itemCON != null && itemCON.Count() > 0)
                {
                    //取得當前module ID
                    var current_module = itemCON.ToList().First();
                    page.PageData["moduleID"] = current_module.ModuleID;
                    string parentId = "";
                    // A matched child uses its parent's ID, and a matched top-level module uses
                    // its own. Example: path matches a child whose ParentID is 12005, or matches
                    // module 12005 itself; either way SubMenu holds the level-1 children of 12005.
                    if (current_module.ParentID != null && current_module.ParentID > 0)
                        parentId = current_module.ParentID.ToString();
                    else
                        parentId = current_module.ModuleID.ToString();
                    var subitem = getModulFunctionChild(operatorInfo, parentId);
                    page.PageData["SubMenu"] = subitem;
                }

            }
        }

        /// <summary>
        /// Uses the same lookup as ConfigSubMenu against the given URL and returns the matched
        /// ModuleID as text, or "" when nothing matches.
        /// </summary>
        public static string getMenuName(string requestURL)
        {
            string menuID = "";
            OPERATOR operatorInfo = GetCurrentUser();

            var menuitems = getModulFunctionParent(operatorInfo);;
            if (menuitems.Count() > 0)
            {
                var items = getModulFunctionChild(operatorInfo, "");
                string keyRoute = requestURL;
                var itemCON = items.Where(i => i.ModuleURL == keyRoute);
                if (itemCON != null && itemCON.Count() == 0)
                    itemCON = menuitems.Where(i => i.ModuleURL == keyRoute);
                if (itemCON != null && itemCON.Count() > 0)
                {
                    //取得當前module ID
                    var current_module = itemCON.ToList().First();
                    menuID = current_module.ModuleID.ToString();
                }

            }
            return menuID;
        }

        /// <summary>
        /// 取得父項目(index=0)
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static IEnumerable<ModuleFunctionViewModel> getModulFunctionParent(OPERATOR o)
        {
            try
            {
                // DISTINCT collapses duplicate rows when several of the operator's roles grant the
                // same module. Only level-0 modules with no parent, IDs 12001 to 13000 and a
                // non-negative index are returned, ordered by MODULE_INDEX.
                string sqlstr = "SELECT DISTINCT OPERATOR_NO OperatorNO,C.MODULE_NAME OperatorName ,"
    + "C.PARENT_ID ParentID,C.MODULE_INDEX ModuleIndex, "
    + "C.MODULE_LEVEL ModuleLevel,C.MODULE_RIGHT ModuleRight,"
    + "C.MODULE_URI ModuleURL,C.URI_MESSAGE ModuleMessage,C.ID ModuleID "
 + " FROM ISSUE_RPT.dbo.S_OPERATOR_ROLE AS A "
 + " JOIN ISSUE_RPT.dbo.S_ROLE_MODULE AS B ON A.ROLE_ID = B.ROLE_ID "
 + " JOIN ISSUE_RPT.dbo.S_MODULE_FUNCTION AS C ON B.MODULE_ID=C.ID"
 + " WHERE C.MODULE_LEVEL=0 AND C.PARENT_ID IS NULL AND C.ID>=12001"
 + " AND C.ID<=13000"
 + " AND C.MODULE_INDEX>=0 AND  OPERATOR_NO=@operatorNo "
 + "ORDER BY A.OPERATOR_NO,C.MODULE_INDEX";

                // ToList runs the query before the using block disposes the context, so callers
                // get a loaded list rather than a deferred query.
                using (var cons = new OBU_CAREContext())
                return cons.Database.SqlQuery<ModuleFunctionViewModel>(sqlstr,
                    new SqlParameter("@operatorNo", (object)o.OPERATOR_NO ?? DBNull.Value)).ToList();
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// 取得子項目(index=1)
        /// 當使用者有父項目，找出子項目
        /// </summary>
        /// <param name="o"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public static IEnumerable<ModuleFunctionViewModel> getModulFunctionChild(OPERATOR o,string parentID)
        {
            try
            {
                // An empty parentID drops the parent filter and returns every level-1 module the
                // operator's roles grant. Any other value, including null, adds the PARENT_ID
                // condition.
                var pc = parentID == "" ? "" : " AND PARENT_ID=@parentId";
                string sqlstr = "SELECT DISTINCT OPERATOR_NO OperatorNO,C.MODULE_NAME OperatorName ,"
    + "C.PARENT_ID ParentID,C.MODULE_INDEX ModuleIndex, "
    + "C.MODULE_LEVEL ModuleLevel,C.MODULE_RIGHT ModuleRight,"
    + "C.MODULE_URI ModuleURL,C.URI_MESSAGE ModuleMessage,C.ID ModuleID "
    + " FROM ISSUE_RPT.dbo.S_OPERATOR_ROLE AS A "
    + " JOIN ISSUE_RPT.dbo.S_ROLE_MODULE AS B ON A.ROLE_ID = B.ROLE_ID "
    + " JOIN ISSUE_RPT.dbo.S_MODULE_FUNCTION AS C ON B.MODULE_ID=C.ID"
    + " WHERE  " 
    + " C.ID>=12001"
    + " AND C.ID<=13000"
    + " AND MODULE_LEVEL=1 "
    + " AND OPERATOR_NO=@operatorNo "
    + "" + pc + " ORDER BY A.OPERATOR_NO,C.MODULE_INDEX";
                var parameters = new List<object> { new SqlParameter("@operatorNo", (object)o.OPERATOR_NO ?? DBNull.Value) };
                // @parentId is added only when the condition that uses it is in the SQL, so
                // placeholders and parameters always match.
                if (parentID != "")
                    parameters.Add(new SqlParameter("@parentId", (object)parentID ?? DBNull.Value));
                using (var cons = new OBU_CAREContext())
                return cons.Database.SqlQuery<ModuleFunctionViewModel>(sqlstr, parameters.ToArray()).ToList();

            }
            catch (Exception exp)
            {
                throw;
            }
        }



        public static IEnumerable<ModuleFunctionViewModel> getOnlyModuleByParent(OPERATOR o, string modelID)
        {
            try
            {
                var pc = modelID == "" ? "" : " AND PARENT_ID=@parentId";
                string sqlstr = "SELECT DISTINCT OPERATOR_NO OperatorNO,C.MODULE_NAME OperatorName ,"
    + "C.PARENT_ID ParentID,C.MODULE_INDEX ModuleIndex, "
    + "C.MODULE_LEVEL ModuleLevel,C.MODULE_RIGHT ModuleRight,"
    + "C.MODULE_URI ModuleURL,C.URI_MESSAGE ModuleMessage,C.ID ModuleID "
    + " FROM ISSUE_RPT.dbo.S_OPERATOR_ROLE AS A "
    + " JOIN ISSUE_RPT.dbo.S_ROLE_MODULE AS B ON A.ROLE_ID = B.ROLE_ID "
    + " JOIN ISSUE_RPT.dbo.S_MODULE_FUNCTION AS C ON B.MODULE_ID=C.ID"
    + " WHERE  "
    + " C.ID>=12001"
    + " AND C.ID<=13000"
    + " AND MODULE_LEVEL=2 "
    + " AND OPERATOR_NO=@operatorNo "
    + "" + pc + " ORDER BY A.OPERATOR_NO,C.MODULE_INDEX";
                var parameters = new List<object> { new SqlParameter("@operatorNo", (object)o.OPERATOR_NO ?? DBNull.Value) };
                if (modelID != "")
                    parameters.Add(new SqlParameter("@parentId", (object)modelID ?? DBNull.Value));

                using (var cons = new OBU_CAREContext())
                return cons.Database.SqlQuery<ModuleFunctionViewModel>(sqlstr, parameters.ToArray()).ToList();
            }
            catch (Exception exp)
            {
                throw;
            }
        }

        /// <summary>
        /// 取得功能模組別設定權限
        /// </summary>
        /// <param name="operatorInfo"></param>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        public static string getAgentByModule(OPERATOR operatorInfo, string moduleID)
        {
            // Picks the largest ModuleURL, read as a short integer, among the level-2 modules
            // under moduleID. The agent number is returned only when that value is not 0. Example:
            // URLs "1" and "3" give 3, so AgentNo is returned; only "0" entries give "". With no
            // modules, the outcome depends on AgentViewType.None.
            var modName = moduleID == null ? "" : moduleID.ToString();
            var all = UIUtility.getOnlyModuleByParent(operatorInfo, modName);
            int isAll=0;
            if (all != null && all.Count() > 0)
            {
                Utility.Each(all, m =>
                {
                    // The two tests together mean "greater than the current value", so the loop
                    // keeps a running maximum that starts at 0.
                    if (Convert.ToInt16(m.ModuleURL) != isAll && Convert.ToInt16(m.ModuleURL) >= isAll)
                        isAll = Convert.ToInt16(m.ModuleURL);
                });
            }
            else
            {
                isAll = (int)AgentViewType.None;
            }

            return isAll.ToString() == "0" ? "" : operatorInfo.AgentNo;
        }

        /// <summary>
        /// 檢查是否擁有該功能權限
        /// </summary>
        /// <param name="operatorInfo"></param>
        /// <param name="modelID"></param>
        /// <returns></returns>
        public static string getOperatorByModule(OPERATOR operatorInfo, int modelID)
        {
            // Finds the operator's level-1 module with this ID, then its level-2 modules, and
            // returns the smallest ModuleURL. The sort is by string, so "10" comes before "2".
            // With no level-2 modules it returns AgentViewType.None as text.
            var innerFunction = UIUtility.getModulFunctionChild(operatorInfo, "");
            var inner = innerFunction.Where(i => i.ModuleID == modelID);
            var all = UIUtility.getOnlyModuleByParent(operatorInfo, inner.First().ModuleID.ToString());
            if (all != null && all.Count() > 0)
            {
                all = all.OrderBy(m => m.ModuleURL);
                return (all.First().ModuleURL);
            }
            else
                return ((int)AgentViewType.None).ToString();

        }

        /// <summary>
        /// Copies each row through toFunctionsViewModel into a new, fully loaded list.
        /// </summary>
        public static IEnumerable<ModuleFunctionViewModel> toFunctionViewModel(IEnumerable<ModuleFunctionViewModel> functions)
        {
            try
            {
                var dvM = functions.Select(log => toFunctionsViewModel(log));
                return dvM.ToList();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Copies eight query columns into a new instance; ParentID is not set, so the copy keeps
        /// its default.
        /// </summary>
        public static ModuleFunctionViewModel toFunctionsViewModel(ModuleFunctionViewModel log)
        {
            return new ModuleFunctionViewModel()
                {
                    OperatorNO = log.OperatorNO,
                    OperatorName = log.OperatorName,
                    ModuleURL = log.ModuleURL,
                    ModuleID = log.ModuleID,
                    ModuleIndex = log.ModuleIndex,
                    ModuleLevel = log.ModuleLevel,
                    ModuleMessage = log.ModuleMessage,
                    ModuleRight = log.ModuleRight
                };
        }

        #endregion

        #region Common
        /// <summary>
        /// 如果查詢條件等於全部:回傳空白
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static string ChangAllTextToNull(this string v)
        {
            // Only an exact match of the literal "全部" is turned into null; any other text, and
            // null, comes back unchanged.
            if ("全部".Equals(v))
                return null;
            return v;
        }

        /// <summary>
        /// 查詢條件留在伺服器:頁面只拿到它的鍵,列表憑鍵用 KeptSql 取回
        /// </summary>
        public static string KeepSql(string sql)
        {
            // A WHERE fragment built here never goes to the browser: the page gets "sql" plus
            // its place in this session's list, and sends that back with the grid request.
            if (Utility.IsNullOrEmpty(sql)) return "";
            // The list lives for the session, and a fragment keeps its position once added.
            // Example: the first distinct fragment gets "sql0", the next "sql1", and keeping the
            // first again returns "sql0".
            var kept = HttpContext.Current.Session["keptSql"] as List<string>;
            if (kept == null) HttpContext.Current.Session["keptSql"] = kept = new List<string>();
            if (!kept.Contains(sql)) kept.Add(sql);
            return "sql" + kept.IndexOf(sql);
        }

        /// <summary>
        /// KeepSql 的鍵換回查詢條件;其他請求文字不當 SQL 用,回傳空白
        /// </summary>
        public static string KeptSql(string key)
        {
            var kept = HttpContext.Current.Session["keptSql"] as List<string>;
            int i;
            // A key is accepted only when it is "sql" followed by an integer within the session
            // list. Example: "sql1" with two kept fragments returns the second, while "sqlx",
            // "sql-1", "sql2" or a missing list return "".
            if (kept == null || key == null || !key.StartsWith("sql") || !int.TryParse(key.Substring(3), out i) || i < 0 || i >= kept.Count)
                return "";
            return kept[i];
        }
        #endregion

        #region Extension Method

        /// <summary>
        /// 庫存管理使用
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string View_PartsStockToString(this View_PartsStock item)
        {
            // Joins the four fields with commas and ends with a trailing comma. Example: Owner
            // "A", PARTS_ID 5, PARTS_SPEC_ID 7, SUPPLIER_ID 9 give "A,5,7,9,". A null field is
            // written as an empty segment.
            var returnStr = item.Owner + "," + item.PARTS_ID + "," + item.PARTS_SPEC_ID + "," + item.SUPPLIER_ID + ",";
            return returnStr;
        }
        #endregion
    }
}
