/*
 * Confirmation state of a repair, stored as 0, 1 or 2. The later members are aliases for those
 * values.
 */
namespace OBUCare.Core.Models
{
    public enum ConfirmRepairedStatus
    {
        [ValueName("未确认")]
        WaitingForConfirm = 0,

        [ValueName("修复")]
        Repair = 1,

        [ValueName("未修复")]
        NotRepair = 2,

        /// <summary>
        /// NotConfirm, Y and N reuse 0, 1 and 2, so converting a stored value back to a name may
        /// return either alias.
        /// </summary>
        [ValueName("未确认")]
        NotConfirm = WaitingForConfirm,
        [ValueName("修复")]
        Y = Repair,
        [ValueName("未修复")]
        N = NotRepair
    }
}
