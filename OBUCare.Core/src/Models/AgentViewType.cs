namespace OBUCare.Core.Models
{
    /// <summary>
    /// Agent view rights are the codes "0" (all agents), "3" and "6" held in the level-2 menu rows.
    /// </summary>
    public enum AgentViewType
    {
        /// <summary>
        /// No rights row; must not be 0, which would grant every agent.
        /// </summary>
        [ValueName("无")]
        None = -1
    }
}
