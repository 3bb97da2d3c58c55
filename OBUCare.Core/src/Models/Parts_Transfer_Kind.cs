/*
 * Parts operation kinds stored as 1 to 4. 划拨物, Switch and Correct are aliases of Transfer, Change
 * and Reversal, each with its own label.
 */
namespace OBUCare.Core.Models
{
    /// <summary>
    /// 操作种类
    /// </summary>
    public enum Parts_Transfer_Kind
    {
        [ValueName("转入")]
        Transfer = 1,

        [ValueName("替换")]
        Change = 2,

        [ValueName("返还")]
        Return = 3,

        [ValueName("转换")]
        Reversal = 4,

        [ValueName("划拨")]
        划拨物 = Transfer,
        [ValueName("调库")]
        Switch = Change,
        [ValueName("冲正")]
        Correct = Reversal
    }
}
