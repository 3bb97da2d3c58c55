/*
 * Status values -2, -1 and 0, plus aliases. Because several names share each value, Enum.ToString
 * on -1 may return Deleted, DELETED or Cancel.
 */
namespace OBUCare.Core.Models
{
    public enum DictTypeStatus
    {
        [ValueName("未使用")]
        NotUsed = -2,

        [ValueName("删除")]
        Deleted = -1,

        [ValueName("正常")]
        Normal = 0,

        [ValueName("删除")]
        DELETED = Deleted,
        [ValueName("删除")]
        Cancel = Deleted,
        [ValueName("已作废")]
        Canceled = NotUsed,
        [ValueName("正常")]
        Available = Normal,
        [ValueName("正常")]
        Enable = Normal,
        [ValueName("正常")]
        正常 = Normal
    }
}
