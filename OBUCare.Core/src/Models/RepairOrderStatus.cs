/*
 * Lifecycle states of a repair order, numbered 1 to 17 with no member for 7. The second block
 * reuses those numbers under other names and labels, so it adds no new states. Because aliases
 * share values, Enum.GetValues lists each shared number more than once. Enum.ToString or
 * Enum.GetName can return any of the names for a number, so code that maps stored numbers to names
 * or labels cannot rely on which alias comes back.
 */
namespace OBUCare.Core.Models
{
    /// <summary>
    /// 维修订单状态
    /// </summary>
    public enum RepairOrderStatus
    {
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

        [ValueName("无人取件关闭")]
        ClosedWithoutCustomerPickedBack = 13,

        [ValueName("有人取件关闭")]
        ClosedWithCustomerPickedBack = 14,

        [ValueName("无连系入户")]
        ConnectionWithoutCustomers = 15,

        [ValueName("未取件")]
        InformedWithoutCustomer=16,

        /// <summary>
        /// 一口价维修: set when the order is registered, with the fee paid at once.
        /// </summary>
        [ValueName("一口价维修")]
        OneRepair = 17,

        /// <summary>
        /// Names the web part uses for the states above (same numbers, no rows of their own).
        /// </summary>
        [ValueName("已退回维修中心")]
        ConfirmWhetherToRepair = ReturnedToRepairGroup,
        /// <summary>
        /// 营业厅确认检测 and ConfirmWhetherToRepair both equal 2, so a check for either also matches
        /// ReturnedToRepairGroup.
        /// </summary>
        [ValueName("营业厅确认检测")]
        营业厅确认检测 = ReturnedToRepairGroup,
        [ValueName("营业厅确认接收")]
        营业厅确认接收 = ReadyForReturnToSupplier,
        [ValueName("已移交维修组")]
        已移交维修组 = ReturnedToSupplier,
        [ValueName("供应商已返修价")]
        Conifrm = SupplierReturnedRepariPrice,
        /// <summary>
        /// UnRepaired is the same number as ConfirmedWithRepairByCustomer (6), so comparing an
        /// order's status against either name matches the same orders.
        /// </summary>
        [ValueName("客户已确认维修")]
        UnRepaired = ConfirmedWithRepairByCustomer,
        [ValueName("供应商已维修完毕并返回")]
        NewCarRepaired = RepairedAndReturnedToRepariGroup,
        [ValueName("维修组确认接收")]
        维修组确认接收 = RepairedAndReturnedToRepariGroup,
        [ValueName("已移交营业厅")]
        已移交营业厅 = RepairedAndReturnedToAgent,
        [ValueName("速通报价等待营业厅确认")]
        速通报价等待营业厅确认 = ReadyForInformCustomer,
        [ValueName("已通知客户")]
        InformeCustomerToGetBack = InformedCustomer,
        [ValueName("无人取件关闭")]
        Closed = ClosedWithoutCustomerPickedBack,
        [ValueName("有人取件关闭")]
        HaveBackTheTransaction = ClosedWithCustomerPickedBack,
        [ValueName("无连系入户")]
        ReportToAwait = ConnectionWithoutCustomers,
        [ValueName("未取件")]
        InformeWithoutCustomerToGetBack = InformedWithoutCustomer
    }
}
