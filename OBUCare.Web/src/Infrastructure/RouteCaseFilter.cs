using System.Web.Mvc;

namespace OBUCare.Web.Infrastructure
{
    /// <summary>
    /// Views are found by the route's controller and action text (e.g. "/home" looks for Views/home/Index), and file
    /// names are case-sensitive under Mono on Linux: give the route the names the controller and action declare.
    /// </summary>
    public class RouteCaseFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            filterContext.RouteData.Values["controller"] = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            filterContext.RouteData.Values["action"] = filterContext.ActionDescriptor.ActionName;
        }
    }
}
