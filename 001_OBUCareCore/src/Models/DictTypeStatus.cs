namespace OBUCare.Core.Models
{
    /// <summary>
    /// Negative codes mark entries that are out of use; only zero is a live entry.
    /// </summary>
    public enum DictTypeStatus
    {
        [ValueName("未使用")]
        NotUsed = -2,

        [ValueName("删除")]
        Deleted = -1,

        [ValueName("正常")]
        Normal = 0
    }
}
