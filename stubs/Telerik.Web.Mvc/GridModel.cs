// Stand-in for Telerik.Web.Mvc.GridModel (Telerik Extensions for ASP.NET MVC): the rows a [GridAction]
// action hands to the grid, built from an IEnumerable or with Data.
using System.Collections;

namespace Telerik.Web.Mvc
{
    public class GridModel
    {
        public GridModel()
        {
        }

        public GridModel(IEnumerable data)
        {
            Data = data;
        }

        public IEnumerable Data { get; set; }
    }
}
