namespace OBUCare.Web.Models
{
    /// <summary>
    /// A menu module the operator holds, as UIUtility's SQL aliases the S_MODULE_FUNCTION columns.
    /// </summary>
    public class ModuleFunctionViewModel
    {
        public string OperatorNO { get; set; }
        public string OperatorName { get; set; }
        public int? ParentID { get; set; }
        public short ModuleIndex { get; set; }
        public short ModuleLevel { get; set; }
        public short ModuleRight { get; set; }
        public string ModuleURL { get; set; }
        public string ModuleMessage { get; set; }
        public int ModuleID { get; set; }
    }
}
