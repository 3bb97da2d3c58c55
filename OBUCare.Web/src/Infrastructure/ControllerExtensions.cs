using System.IO;
using System.Web.Mvc;

namespace OBUCare.Web.Infrastructure
{
    public static class ControllerExtensions
    {
        /// <summary>
        /// Renders a partial view with the given model into a string (e.g. HTML to send back inside JSON).
        /// </summary>
        public static string RenderPartialViewToString(this Controller controller, string viewName, object model)
        {
            controller.ViewData.Model = model;
            using (var writer = new StringWriter())
            {
                var result = ViewEngines.Engines.FindPartialView(controller.ControllerContext, viewName);
                var context = new ViewContext(controller.ControllerContext, result.View, controller.ViewData, controller.TempData, writer);
                result.View.Render(context, writer);
                result.ViewEngine.ReleaseView(controller.ControllerContext, result.View);
                return writer.ToString();
            }
        }
    }
}
