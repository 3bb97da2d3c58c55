namespace OBUCare.Core.Models
{
    /// <summary>
    /// 调整费用的类型：例如调整维修费，调整服务费，生成服务费
    /// </summary>
    public enum AdjustType
    {
        /// <summary>
        /// Codes start at 1, so a default zero value matches no adjustment type.
        /// </summary>
        [ValueName("调整维修费")]
        AdjustRepairFee = 1,

        [ValueName("调整服务费")]
        AdjustServiceFee = 2,

        [ValueName("生成服务费")]
        GenerateServiceFee = 3,

        [ValueName("调整维修费")]
        RepairPrice = AdjustRepairFee,
        /// <summary>
        /// The service-fee adjustment is stored as GenerateServiceFee when the tag is picked up.
        /// </summary>
        [ValueName("生成服务费")]
        ServicePrice = GenerateServiceFee
    }
}
