using OBUCare.Core.Models;

namespace OBUCare.Web.Models
{
    /// <summary>
    /// Model of the ObuBaseInfoControl partial: the OBU's issue data and the operator looking at it.
    /// </summary>
    public class ObuInfo
    {
        public View_OBU_Info ObuBaseInfo { get; set; }
        public OPERATOR OperatorInfo { get; set; }
    }
}
