/*
 * Shared Telerik grid defaults, held as static properties and set once by the static constructor:
 * numeric pager with page-size drop-down and messages at the bottom, page 1, height 500, 10 rows
 * per page, text buttons.
 */
using System.Web.Mvc;
using Telerik.Web.Mvc.UI;

namespace OBUCare.Web.Infrastructure
{
    public static class CommonStyleForUI
    {
        static CommonStyleForUI()
        {
            Grid_PageStyle = GridPagerStyles.NextPreviousAndNumeric | GridPagerStyles.PageSizeDropDown | GridPagerStyles.Messages;
            Grid_PagePosition = GridPagerPosition.Bottom;
            Grid_CurrentPage = 1;
            Grid_Height = 500;
            Grid_PageSize = 10;
            Grid_ButtuonType = GridButtonType.Text;
        }
        /// <summary>
        /// Setters are public, so a change made at runtime applies process-wide to every later
        /// reader.
        /// </summary>
        public static GridPagerStyles Grid_PageStyle { get; set; }
        public static GridPagerPosition Grid_PagePosition { get; set; }
        public static int Grid_CurrentPage { get; set; }
        public static int Grid_Height { get; set; }
        public static int Grid_PageSize { get; set; }
        public static GridButtonType Grid_ButtuonType { get; set; }
    }
}
