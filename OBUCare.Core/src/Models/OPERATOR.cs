namespace OBUCare.Core.Models
{
    /// <summary>
    /// The logged-in operator (ISSUE_RPT OPERATORS). CLIENT_IP, PosID, AgentNo and AgentName are
    /// set at login from the outlet the operator works at.
    /// </summary>
    public class OPERATOR
    {
        public string OPERATOR_NO { get; set; }
        public string OPERATOR_NAME { get; set; }
        public string CLIENT_IP { get; set; }
        public long PosID { get; set; }
        public string AgentNo { get; set; }
        public string AgentName { get; set; }
    }
}
