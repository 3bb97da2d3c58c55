namespace OBUCare.Core.Models
{
    /// <summary>
    /// REPAIR_TYPE.ID values the code singles out.
    /// </summary>
    public enum RepairType
    {
        /// <summary>
        /// Orders of this repair type get both quoted prices set to 0 on import.
        /// </summary>
        [ValueName("额外维修")]
        Extra = 3
    }
}
