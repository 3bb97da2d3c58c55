namespace OBUCare.Core.Models
{
    /// <summary>
    /// 维修订单状态
    /// </summary>
    public enum RepairOrderStatus
    {
        /// <summary>
        /// Values are stored codes, so existing numbers must not shift when states are added.
        /// </summary>
        [ValueName("待退回维修中心")]
        ReadyForReturnToRepairGroup = 1,

        [ValueName("已退回维修中心")]
        ReturnedToRepairGroup = 2,

        [ValueName("待退回供应商")]
        ReadyForReturnToSupplier = 3,

        [ValueName("已退回供应商")]
        ReturnedToSupplier = 4,

        [ValueName("供应商已返修价")]
        SupplierReturnedRepariPrice = 5,

        [ValueName("客户已确认维修")]
        ConfirmedWithRepairByCustomer = 6,

        /// <summary>
        /// There is no code 7; the next state after customer confirmation is 8.
        /// </summary>
        [ValueName("已通知供应商")]
        InformeSupplierToRepair = 8,

        [ValueName("供应商已维修完毕并返回")]
        RepairedAndReturnedToRepariGroup = 9,

        [ValueName("已返回代理人")]
        RepairedAndReturnedToAgent = 10,

        [ValueName("待通知客户")]
        ReadyForInformCustomer = 11,

        [ValueName("已通知客户")]
        InformedCustomer = 12,

        /// <summary>
        /// Codes 13 and 14 both close an order and differ only in whether the customer picked the
        /// tag up.
        /// </summary>
        [ValueName("无人取件关闭")]
        ClosedWithoutCustomerPickedBack = 13,

        [ValueName("有人取件关闭")]
        ClosedWithCustomerPickedBack = 14,

        [ValueName("无连系入户")]
        ConnectionWithoutCustomers = 15,

        [ValueName("未取件")]
        InformedWithoutCustomer=16
    }
}
