// Stand-in for the Telerik.Web.Mvc.UI enums (Telerik Extensions for ASP.NET MVC) that
// Infrastructure/CommonStyleForUI.cs names; only the members it uses.
using System;

namespace Telerik.Web.Mvc.UI
{
    [Flags]
    public enum GridPagerStyles
    {
        NextPreviousAndNumeric = 1,
        PageSizeDropDown = 2,
        Messages = 4
    }

    public enum GridPagerPosition
    {
        Bottom
    }

    public enum GridButtonType
    {
        Text
    }
}
