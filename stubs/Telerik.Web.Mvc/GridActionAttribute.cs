// Stand-in for Telerik.Web.Mvc.GridActionAttribute (Telerik Extensions for ASP.NET MVC): an ajax request
// whose action returns a view with a GridModel gets JSON {data, total} instead, holding the page that the
// posted `page` and `size` ask for (all rows when none is posted), serialised by MVC's JsonResult.
using System.Linq;
using System.Web.Mvc;

namespace Telerik.Web.Mvc
{
    public class GridActionAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            var view = filterContext.Result as ViewResult;
            var grid = view == null ? null : view.ViewData.Model as GridModel;
            var request = filterContext.HttpContext.Request;
            if (grid == null || !request.IsAjaxRequest())
                return;

            var rows = grid.Data == null ? new object[0] : grid.Data.Cast<object>().ToArray();
            var page = rows;
            int size, number;
            if (int.TryParse(request["size"], out size) && size > 0)
            {
                if (!int.TryParse(request["page"], out number) || number < 1)
                    number = 1;
                page = rows.Skip((number - 1) * size).Take(size).ToArray();
            }

            filterContext.Result = new JsonResult
            {
                Data = new { data = page, total = rows.Length },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
        }
    }
}
