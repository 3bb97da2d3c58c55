/*
 * Exposes the current MVC view's HtmlHelper statically by casting the executing WebPageContext
 * page to WebViewPage.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using OBUCare.Web.Models;

namespace OBUCare.Web.Infrastructure
{
    public class HelperPage : System.Web.WebPages.HelperPage
    {
        public static HtmlHelper Html
        {
            get { return ((WebViewPage) WebPageContext.Current.Page).Html; }
        }
    }
}
