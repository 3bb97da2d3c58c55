/*
 * Runs once when the application starts: it registers areas, a global filter and routes, then
 * builds the AutoMapper configuration.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using AutoMapper;
using OBUCare.Core.Models;
using OBUCare.Web.Models;

namespace OBUCare.Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // Areas register first so that Admin/ URLs match Admin_default before Default, which
            // would otherwise read Admin as a controller name.
            AreaRegistration.RegisterAllAreas();
            // Because it is added to GlobalFilters, this filter runs for every action in every
            // controller, including those in areas.
            GlobalFilters.Filters.Add(new Infrastructure.RouteCaseFilter());

            // Ignoring .axd resources before Default keeps those handler requests out of
            // controller routing.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            // AutoMapper's maps are made once here; the controllers call Mapper.Map.
            Mapper.Initialize(cfg =>
            {
                // Same-named members are copied and the two detail fields are skipped; see
                // TransferBillDetailViewModel.
                cfg.CreateMap<View_RepariOrders, TransferBillDetailViewModel>()
                    .ForMember(t => t.TRANSAFER_BILL_ID, o => o.Ignore())
                    .ForMember(t => t.REMARK, o => o.Ignore());
                cfg.CreateMap<REPAIR_ORDER_FAULT, RepairOrderFaultViewModel>();
            });
        }
    }
}
