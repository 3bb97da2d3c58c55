/*
 * TransferStatus marks a transfer record as past (0), current (1) or cancelled (-1). TransferType
 * gives its direction among agent, repair centre and supplier, as 1 to 4. The Chinese-named
 * members in each enum are aliases of those values.
 */
using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// 流转状态
    /// </summary>
    public enum TransferStatus
    {
        [ValueName("过去的")]
        Normal = 0,

        [ValueName("当前的")]
        Confirmed = 1,

        [ValueName("取消的")]
        Obsolete = -1,

        /// <summary>
        /// Both submitted-handover names equal Normal and both confirmed-receipt names equal
        /// Confirmed, so the stored status alone does not show which side acted.
        /// </summary>
        [ValueName("营业厅已提交交接单")]
        营业厅已提交交接单 = Normal,
        [ValueName("维修组已提交交接单")]
        维修组已提交交接单 = Normal,
        [ValueName("维修组已确认接收")]
        维修组已确认接收 = Confirmed,
        [ValueName("营业厅已确认接收")]
        营业厅已确认接收 = Confirmed,
        [ValueName("作废")]
        作废 = Obsolete
    }


    /// <summary>
    /// 流转种类
    /// </summary>
    public enum TransferType
    {
        [ValueName("代理人->维修中心")]
        AgentToRepairCenter = 1,

        [ValueName("维修中心->供应商")]
        RepairCenterToSupplier = 2,

        [ValueName("供应商->维修中心")]
        SupplierToRepairCenter = 3,

        [ValueName("维修中心->代理人")]
        RepairCenterToAgent = 4,

        [ValueName("营业厅给维修组")]
        营业厅给维修组 = AgentToRepairCenter,
        [ValueName("维修组给厂商")]
        维修组给厂商 = RepairCenterToSupplier,
        [ValueName("厂商给维修组")]
        厂商给维修组 = SupplierToRepairCenter,
        [ValueName("维修组给营业厅")]
        维修组给营业厅 = RepairCenterToAgent
    }
}
