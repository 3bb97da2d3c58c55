/*
 * Handles the public pages and the login. The landing page clears any forms-authentication ticket
 * and the session's user entry. Login checks credentials through UIUtility and replies with JSON
 * holding a success flag, a message and a redirect URL.
 */
using System;
using System.Data.Objects;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

using OBUCare.Core;
using OBUCare.Core.Common;
using OBUCare.Core.Models;
using OBUCare.Web.Models;
using OBUCare.Web.Infrastructure;

namespace OBUCare.Web.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// Visiting the landing page always logs the caller out, removing both the auth cookie and
        /// the session's userInfo entry.
        /// </summary>
        public ActionResult Index()
        {
            ViewBag.Message = "Modify this template to jump-start your ASP.NET MVC application.";
            //清除登陆状态
            FormsAuthentication.SignOut();
            //清除session 中登录信息
            if (null != System.Web.HttpContext.Current.Session["userInfo"])
            {
                System.Web.HttpContext.Current.Session["userInfo"] = null;
            }
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your app description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }

        /// <summary>
        /// login 验证用户和密码
        /// </summary>
        public ActionResult Login(string name, string pwd)
        {
            bool result = false;
            string message = "";
            string url = "";
            // The name is parsed as an int first, so a name with non-digits raises FormatException
            // before any credential check. A digit-only name too large for an int raises
            // OverflowException, which falls to the general catch.
            try
            {
                //当用户登录名全部为数字时才校验
                int.Parse(name);               
                result = UIUtility.Login(name, pwd);
                if(result)
                    url = UIUtility.GetDefaultPage();
                else
                    message = "登录失败，用户名或密码不正确，请重试！";
                // A valid login whose default page is empty still returns result true, but with a
                // no-permission message and a blank URL.
                if (result && url=="")
                    message = "无权限访问此系统，请与管理员联系";
            }
            catch (FormatException fex)
            {
                TraceHelper.TraceError("用户登录:", fex);
                message = string.Format("登录失败，用户名必须由0~9的数字组成！");
            }
            catch (Exception ex)
            {
                TraceHelper.TraceError("用户登录:", ex);
                message = string.Format("登录失败:{0}，请重试！", ex.Message);
            }
            return Json(new { result = result, message = message, url=url});
        }
    }
}
