namespace OBUCare.Core.Models
{
    /// <summary>
    /// An outlet or agent: ID is its POS id, Type the agent type code, ClientIP the outlet's address.
    /// </summary>
    public class AgentInfo
    {
        public long ID { get; set; }
        public string AgentNo { get; set; }
        public string AgentName { get; set; }
        public string Type { get; set; }
        public string ClientIP { get; set; }
    }
}
