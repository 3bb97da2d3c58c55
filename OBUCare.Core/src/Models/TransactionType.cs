/*
 * Transaction type codes 3001 to 3007, one per kind of transaction, such as repair, deposit
 * collection and deposit refund. No two members share a number.
 */
namespace OBUCare.Core.Models
{
    public enum TransactionType
    {
        [ValueName("维修OBU")]
        RepairObu = 3001,
        [ValueName("发行备用标签")]
        IssueSpareTape = 3002,
        [ValueName("发行基站")]
        IssueBase = 3003,
        [ValueName("收取押金")]
        CollectsDeposit = 3004,
        [ValueName("收取服务费")]
        RepairServiceFee = 3005,
        [ValueName("清退押金")]
        ReturnDeposit = 3006,
        [ValueName("一口价维修")]
        OneRepair = 3007,
    }
}
