/*
 * Runs the whole life of an OBU repair order and the money and stock records around it, all
 * through one Entity Framework context held in obuDB. A new order is saved and then moves through
 * a chain of statuses: to the repair group, to the supplier, back with a price, customer decision,
 * back to the agent, pickup or closure. Every status change goes through changRepariOrderStatus,
 * which also adds a REPAIR_ORDER_TRACKING row whose remark depends on the new status and sometimes
 * on the old one. Money events become OPERATION_CARE_LOGS rows. These are later grouped into
 * PRINT_LOG serials and invoices, and transfer bills move batches of orders between agent, repair
 * group and supplier. Most helpers only add entities to the context, so nothing reaches the
 * database until a caller runs SaveChanges. The Search*Sql builders return WHERE-clause text that
 * the query methods paste after "where".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Common;
using OBUCare.Core.Models;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Linq.Expressions;
namespace OBUCare.Core.BL
{
    /// <summary>
    /// Implements IDisposable: Dispose releases both contexts and configMgr, so dispose the
    /// instance only after every query it returned has been enumerated.
    /// </summary>
    public class OBUCareOrderMgr : IDisposable
    {
        /// <summary>
        /// Static, so every instance in the process shares it, and it is never persisted.
        /// GetTransferOrderNO stores the current year here when it takes its new-year restart
        /// branch, so that branch runs at most once per year per process. The starting value is
        /// below any current year, so the first qualifying call can fire.
        /// </summary>
        private static int year = 2000;

        OBU_CAREContext obuDB = new OBU_CAREContext();
        ISSUE_RPTContext rptDB = new ISSUE_RPTContext();
        /// <summary>
        /// Supplies dictionary lookups (GetTypeValue) used in tracking remarks and serial creation,
        /// and the center agent used when classifying parts transfers.
        /// </summary>
        ConfigMgr configMgr = new ConfigMgr();
        

        /// <summary>
        /// Maps vehicle class numbers 1 to 5 onto the letters A to E, so 3 becomes "C". Any other
        /// value, including 0 or a negative number, falls to the default branch and returns the
        /// empty string.
        /// </summary>
        public string GetVehicelClass(short vehicelclass)
        {
            string strvc = string.Empty;

            switch (vehicelclass)
            {
                case 1:
                    strvc = "A";
                    break;
                case 2:
                    strvc = "B";
                    break;
                case 3:
                    strvc = "C";
                    break;
                case 4:
                    strvc = "D";
                    break;
                case 5:
                    strvc = "E";
                    break;
                default:
                    break;
            }
            return strvc;
        }






        #region 维修单管理
        #region 新建维修单
        /// <summary>
        /// isNeedRepair false is the one-price repair (一口价维修): the order is settled at once,
        /// the customer's fee is logged and the supplier's fee is kept as the log's remark.
        /// </summary>
        public bool NewRepariOrder(REPAIR_ORDERS repair_orders, IList<REPAIR_ORDER_FAULT> faults, OPERATOR u, string AgentNo, string ip, bool isNeedRepair, decimal? oneRepairPay, decimal? oneRepairPaySup)
        {
            // Stays false unless every step inside the scope succeeds. On failure the exception
            // propagates, so callers never actually receive false.
            bool result = false;
            // The one flag picks both the starting status here and the CONFIRM_REPAIRED value
            // below. With true the order waits to be sent to the repair group and waits for
            // customer confirmation. With false it is a settled one-price order in status
            // OneRepair.
            RepairOrderStatus status = isNeedRepair ? RepairOrderStatus.ReadyForReturnToRepairGroup : RepairOrderStatus.OneRepair;
            // Both SaveChanges calls run inside this scope, so the order row, its faults, the logs
            // and the tracking row are committed together or rolled back together when Complete is
            // not reached.
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    repair_orders.CREATED_BY = u.OPERATOR_NO;
                    repair_orders.CREATED_DATE = DateTime.Now;
                    repair_orders.MODIFY_BY = u.OPERATOR_NO;
                    repair_orders.MODIFY_DATE = DateTime.Now;
                    string strip = string.Empty;
                    // Only an exactly empty AgentNo falls back to the operator's own agent number
                    // and client IP. Any other value, null included, is stored as given together
                    // with the caller's ip.
                    if (AgentNo == "")
                    {
                        strip = u.CLIENT_IP;
                        AgentNo = u.AgentNo;
                    }
                    else
                    {
                        strip = ip;
                    }
                    repair_orders.CLIENT_IP = strip;
                    repair_orders.AGENT_NO = AgentNo;
                    repair_orders.CURRENT_HANDLER = u.OPERATOR_NO;
                    // Must run after AGENT_NO is resolved, because the number starts with the
                    // agent number and its counter is per agent per day.
                    repair_orders.REPAIR_ORDER_NO = GetRepairOrderNO(repair_orders.AGENT_NO);
                    repair_orders.STATUS = Utility.ToInt(status).Value;
                    repair_orders.DISPOSE_TYPE = Utility.ToInt(DisposeType.Repair).Value;
                    repair_orders.CONFIRM_REPAIRED = Utility.ToInt(isNeedRepair ? ConfirmRepairedStatus.WaitingForConfirm : ConfirmRepairedStatus.Repair).Value;
                    obuDB.REPAIR_ORDERS.Add(repair_orders);
                    // This first save makes the database assign repair_orders.ID. The fault rows,
                    // the log rows and the tracking row all need that ID.
                    obuDB.SaveChanges();
                    // Each fault is bound to the new order's ID. The faults are written by the
                    // second SaveChanges, not here.
                    Utility.Each<REPAIR_ORDER_FAULT>(faults, f =>
                    {
                        f.REPAIR_ORDER_ID = repair_orders.ID;
                        obuDB.REPAIR_ORDER_FAULT.Add(f);
                    });
                    OPERATION_CARE_LOGS log = null;
                    // Null fails the "> 0" test, so a deposit log is written only for a positive
                    // spare tag price. A price of 0 writes no deposit log.
                    if (repair_orders.SPARE_OBU_PRICE > 0 && repair_orders.SPARE_OBU_PRICE != null)
                    {
                        string remark = "收取备用标签押金:" + Utility.ToText(repair_orders.SPARE_OBU_PRICE);
                        log = LogtransactionLog(u, TransactionType.CollectsDeposit, repair_orders.ID, repair_orders.OBU_NO, repair_orders.SPARE_OBU_PRICE, repair_orders.USER_NO, remark);
                    }
                    // For a one-price repair a OneRepair log is added with the customer's amount.
                    // The supplier's amount is stored only as text in the remark. If a deposit was
                    // also logged, both rows are kept; the local log just points at the last one.
                    if (!isNeedRepair)
                        log = LogtransactionLog(u, TransactionType.OneRepair, repair_orders.ID, repair_orders.OBU_NO, oneRepairPay, repair_orders.USER_NO, Utility.ToText(oneRepairPaySup));
                    // Re-finds the already tracked order by ID. STATUS is written again with the
                    // same value and a tracking row is added for the starting status. For
                    // OneRepair the tracking switch has no case, so that row's remark is empty.
                    changRepariOrderStatus(repair_orders.ID, status, u);
                    // Writes the faults, the log rows and the tracking row. Complete then commits
                    // them together with the order row saved earlier.
                    obuDB.SaveChanges();
                    ts.Complete();
                    result = true;
                }
                catch (Exception ex)
                {
                    // Rethrown from inside the using block, so the scope is disposed without
                    // Complete and everything saved above is rolled back.
                    throw ex;
                }
            }
            return result;
        }
        #endregion

        #region 修改维修单
        /// <summary>
        /// Overwrites a saved order with the editable fields of a detached copy and replaces its
        /// fault list. STATUS, REPAIR_ORDER_NO, AGENT_NO, CLIENT_IP, CONFIRM_REPAIRED and the
        /// CREATED fields keep their stored values.
        /// </summary>
        public bool AlterRepariOrder(REPAIR_ORDERS repair_orders, IList<REPAIR_ORDER_FAULT> faults, OPERATOR u, string AgentNo, string ip)
        {
            bool result = false;
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    // If no row has this ID, order is null and the next assignment throws
                    // NullReferenceException, which leaves the scope uncompleted.
                    REPAIR_ORDERS order = obuDB.REPAIR_ORDERS.Where(m => m.ID == repair_orders.ID).OrderBy(m => m.ID).FirstOrDefault();
                    OPERATION_CARE_LOGS log = null;
                    order.MODIFY_BY = u.OPERATOR_NO;
                    order.MODIFY_DATE = DateTime.Now;
                    order.CURRENT_HANDLER = u.OPERATOR_NO;
                    // Every edit resets DISPOSE_TYPE to Repair, whatever an earlier price import
                    // set.
                    order.DISPOSE_TYPE = Utility.ToInt(DisposeType.Repair).Value;                   
                    order.FACE_STATUS = repair_orders.FACE_STATUS;
                    order.MAX_PRICE = repair_orders.MAX_PRICE;
                    order.MOBILE_TEL_NO = repair_orders.MOBILE_TEL_NO;
                    order.OWNER_NAME = repair_orders.OWNER_NAME;
                    order.REGISTER_DATE = repair_orders.REGISTER_DATE;
                    order.REPAIR_TYPE = repair_orders.REPAIR_TYPE;
                    order.REPORT_DATE = repair_orders.REPORT_DATE;
                    order.SUPPLIER = repair_orders.SUPPLIER;
                    order.SPEC_NAME = repair_orders.SPEC_NAME;
                    order.SUPPLIER_ID = repair_orders.SUPPLIER_ID;
                    order.SPEC_ID = repair_orders.SPEC_ID;
                    order.OBU_NO = repair_orders.OBU_NO;
                    order.VEHICLE_CLASS = repair_orders.VEHICLE_CLASS;
                    order.VEHICLE_PLATE_NO = repair_orders.VEHICLE_PLATE_NO;
                    order.USER_NO = repair_orders.USER_NO;
                    order.TEL_NO = repair_orders.TEL_NO;
                    order.REPORTER = repair_orders.REPORTER;
                    order.SPARE_OBU_ISSUE_DATE = repair_orders.SPARE_OBU_ISSUE_DATE;
                    order.SPARE_OBU_NO = repair_orders.SPARE_OBU_NO;
                    order.REPAIRED_COMMENT = repair_orders.REPAIRED_COMMENT;
                    obuDB.SaveChanges();
                    // Delete-then-insert: every stored fault of the order is removed and the
                    // supplied list is added. An empty faults list leaves the order with no
                    // faults.
                    var list = Utility.FindAll<REPAIR_ORDER_FAULT>(obuDB.REPAIR_ORDER_FAULT, m => m.REPAIR_ORDER_ID == repair_orders.ID);
                    Utility.Each<REPAIR_ORDER_FAULT>(list, m => obuDB.REPAIR_ORDER_FAULT.Remove(m));
                    Utility.Each<REPAIR_ORDER_FAULT>(faults, f =>
                    {
                        f.REPAIR_ORDER_ID = repair_orders.ID;
                        obuDB.REPAIR_ORDER_FAULT.Add(f);
                    });
                    // The removals and the inserts are saved together, and the surrounding scope
                    // commits them along with the header update saved earlier.
                    obuDB.SaveChanges();
                    ts.Complete();
                    result = true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return result;
        }
        #endregion
        #region 私有方法 记交易流水
        /// <summary>
        /// Builds one operation log from the operator (IP, POS and operator number) plus the given
        /// kind, amount and remark, and only adds it to the context. Its ID stays 0 until a caller
        /// saves. user_no is trimmed, so a null user number throws here.
        /// </summary>
        private OPERATION_CARE_LOGS LogtransactionLog(OPERATOR u, TransactionType transactionType, long OPERATION_ID, string obuNo, decimal? AMOUNT, string user_no, string remark)
        {
            OPERATION_CARE_LOGS log = new OPERATION_CARE_LOGS();
            log.AMOUNT = AMOUNT;
            log.CLIENT_IP = u.CLIENT_IP;
            log.OBU_NO = obuNo;
            log.OPERATION_ID = OPERATION_ID;
            log.OPERATION_KIND = Utility.ToInt(transactionType).Value;
            log.OPERATOR_NO = u.OPERATOR_NO;
            log.POS_ID = u.PosID;
            log.RECORD_TIME = DateTime.Now;
            log.REMARK = remark;
            log.USER_NO = user_no.Trim();
            obuDB.OPERATION_CARE_LOGS.Add(log);
            return log;
        }
        #endregion
        #region 私有方法 维修单费用调整
        /// <summary>
        /// Builds a fee adjustment row. Both the foreign key and the navigation property are set to
        /// the order. The row is added but not saved, so GetObuBack's final SaveChanges writes it.
        /// </summary>
        private REPAIR_ORDER_ADJUST ServerFeeLog(REPAIR_ORDERS repairOrder, int adjustType, decimal Amount, string remark, OPERATOR u)
        {
            REPAIR_ORDER_ADJUST log = new REPAIR_ORDER_ADJUST();
            log.REPAIR_ORDER_ID = repairOrder.ID;
            log.REPAIR_ORDERS = repairOrder;
            log.ADJUST_TYPE = adjustType;
            log.AMOUNT = Amount;
            log.CREATED_BY = u.OPERATOR_NO;
            log.CREATED_DATE = DateTime.Now;
            log.MODIFY_BY = u.OPERATOR_NO;
            log.MODIFY_DATE = DateTime.Now;
            log.COMMENT = remark;
            obuDB.REPAIR_ORDER_ADJUST.Add(log);
            return log;
        }

        /// <summary>
        /// Adds caller-built adjustment rows and saves once, without a transaction scope. It
        /// returns true whenever SaveChanges does not throw; an empty list just saves nothing.
        /// </summary>
        public bool AdjustRepariOrderFee(IList<REPAIR_ORDER_ADJUST> list)
        {
            Utility.Each<REPAIR_ORDER_ADJUST>(list,
                    a =>
                    {
                        obuDB.REPAIR_ORDER_ADJUST.Add(a);
                    });
            obuDB.SaveChanges();
            return true;
        }
        #endregion
        #region 厂商报价日志导入
        /// <summary>
        /// True when price rows are already stored for the order, so a caller can tell that
        /// importing again will replace them.
        /// </summary>
        public bool ImportBefore(long repairOrderID)
        {
            return obuDB.REPAIR_ORDER_PRICE.Count(r => r.REPAIR_ORDER_ID == repairOrderID) > 0;
        }
        /// <summary>
        /// 导入厂商报价日志
        /// </summary>
        /// <param name="priceList"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public bool ImportRepairOrderPrice(IList<REPAIR_ORDER_PRICE> priceList, OPERATOR u)
        {
            TraceHelper.TraceInfo("开始导入厂商报价");
            bool result = false;
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    // Anonymous objects compare by value, so Distinct keeps one entry per order ID
                    // and dispose type pair. If an order's rows yield two dispose types, that ID
                    // appears twice.
                    var list = priceList.Select(r => new { ID = r.REPAIR_ORDER_ID, DisposeType = r.getDisposeType() }).Distinct();
                    // Joins the IDs with commas, for example "12,15". A repeated ID is harmless
                    // inside the IN list below.
                    string ids = Utility.ConcatToString(list, o => o.ID.ToString(), ",");
                    // An empty price list gives an empty ID string, and both bulk statements are
                    // skipped.
                    if (!Utility.IsNullOrEmpty(ids))
                    {
                        TraceHelper.TraceInfo("删除先前导入的数据,编号：{0}", ids);
                        string sql = string.Format("DELETE FROM [REPAIR_ORDER_PRICE] where REPAIR_ORDER_ID in ({0})", ids);
                        // Raw SQL runs straight in the database: old price rows for these orders
                        // are deleted and DISPOSE_TYPE is reset to Repair. Entities already
                        // tracked by the context are not updated by this.
                        obuDB.Database.ExecuteSqlCommand(sql);
                        sql = string.Format("UPDATE [REPAIR_ORDERS] SET [DISPOSE_TYPE] ={0}  WHERE ID in ({1})",
                                                DisposeType.Repair.ToInt(), ids);
                        obuDB.Database.ExecuteSqlCommand(sql);
                    }

                    list.Each(
                        item =>
                        {

                            var order = obuDB.REPAIR_ORDERS.Find(item.ID);
                            // Reload pulls the DISPOSE_TYPE just reset by raw SQL into a tracked
                            // entity that might otherwise hold stale values. The imported dispose
                            // type is then set, and the status change adds a tracking row. For an
                            // ID listed twice, the last dispose type wins and two tracking rows
                            // are added.
                            obuDB.Entry(order).Reload();
                            order.DISPOSE_TYPE = item.DisposeType.ToInt().Value;
                            changRepariOrderStatus(order, RepairOrderStatus.SupplierReturnedRepariPrice, u);
                        });
                    //求先前导入的数据是否存在,如果存在 先删除 ,在添加
                    priceList.Each(price =>
                                       {
                                       // A second cleanup, keyed by OBU_NO rather than by order.
                                       // It also removes stored price rows of other orders for the
                                       // same tag. The count is taken first, so the loop deletes
                                       // exactly that many rows, saving after each one.
                                       int count = obuDB.REPAIR_ORDER_PRICE.Count(p => p.OBU_NO == price.OBU_NO);
                                       while (count-- > 0)
                                       {
                                           var item = obuDB.REPAIR_ORDER_PRICE.FirstOrDefault(p => p.OBU_NO == price.OBU_NO);
                                           obuDB.REPAIR_ORDER_PRICE.Remove(item);
                                           obuDB.SaveChanges();
                                       }
                                       // The new price row is only added here and is written by
                                       // the final SaveChanges.
                                       obuDB.REPAIR_ORDER_PRICE.Add(price);
                                       }
                                   );
                    obuDB.SaveChanges();
                    ts.Complete();
                    result = true;
                }
                catch (Exception ex)
                {
                    // The error is traced and then rethrown, so the scope ends without Complete
                    // and the deletes, the update and the status changes roll back.
                    TraceHelper.TraceError("导入厂商报价出错：", ex);
                    throw ex;
                }
            }
            TraceHelper.TraceInfo("导入厂商报价结束");
            return result;
        }
        #endregion
        #endregion
        #region 转换单
        #region 创建转换单
        /// <summary>
        /// Creates one transfer bill holding every repair order in details (key is the order ID,
        /// value is the line remark). It moves each order to the status that matches the bill's
        /// direction and returns the new bill ID.
        /// </summary>
        public long? Transfer(TRANSFER_BILLS info, Dictionary<long, string> details, OPERATOR u)
        {
            long? result = null;
            TransactionOptions option = new TransactionOptions();
            // Uses a ten minute timeout and RequiresNew, so the work commits or rolls back in its
            // own transaction even if the caller already has an ambient one.
            option.Timeout = new TimeSpan(0, 10, 0);
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.RequiresNew, option))
            {
                try
                {
                    //保存TransferBill主表   
                    info.CREATED_BY = u.OPERATOR_NO;
                    info.CREATED_DATE = DateTime.Now;
                    info.MODIFY_BY = u.OPERATOR_NO;
                    info.MODIFY_DATE = DateTime.Now;
                    // TRANSFER_TYPE must already hold a value; otherwise .Value throws
                    // InvalidOperationException.
                    TransferType type = (TransferType)info.TRANSFER_TYPE.Value;
                    info.TRANSFER_TYPE = Utility.ToInt(type).Value;
                    // Repair-center-to-supplier bills are created already Confirmed. All other
                    // directions start Normal and are confirmed later through ConfirmReceived.
                    if (type == TransferType.RepairCenterToSupplier)
                        info.STATUS = Utility.ToInt(TransferStatus.Confirmed).Value;
                    else info.STATUS = Utility.ToInt(TransferStatus.Normal).Value;
                    info.TRANSFER_BILL_NO = GetTransferOrderNO(type);
                    RepairOrderStatus repairOrderStatus = RepairOrderStatus.ReturnedToRepairGroup;
                    // details must not be empty, because First throws on an empty dictionary. The
                    // supplier and agent for the whole bill come from whichever order enumerates
                    // first, so all orders on one bill should share them; checkSuppliersIsSame can
                    // check this beforehand.
                    long oID = details.First().Key;
                    // If the first order has no row in View_RepariOrders, repariOrder is null and
                    // the next line throws, rolling back the scope.
                    var repariOrder = obuDB.View_RepariOrders.ToList().Where(o => o.ID == oID).FirstOrDefault();
                    string supplierno = repariOrder.SUPPLIERS_ID.ToString();
                    string agentno = repariOrder.AGENT_NO;
                    // Direction table: agent to center sends the operator's agent to
                    // RepairGroupNo; center to supplier uses the first order's supplier; supplier
                    // to center is the reverse; center to agent uses the first order's agent. A
                    // type outside these four leaves FROM and TO unset and keeps
                    // ReturnedToRepairGroup.
                    switch (type)
                    {
                        case TransferType.AgentToRepairCenter:
                            info.TRANSFER_FROM = u.AgentNo;
                            info.TRANSFER_TO = ConfigMgr.RepairGroupNo;
                            repairOrderStatus = RepairOrderStatus.ReturnedToRepairGroup;
                            break;
                        case TransferType.RepairCenterToSupplier:
                            info.TRANSFER_FROM = ConfigMgr.RepairGroupNo;
                            info.TRANSFER_TO = supplierno;
                            repairOrderStatus = RepairOrderStatus.ReturnedToSupplier;
                            break;
                        case TransferType.SupplierToRepairCenter:
                            info.TRANSFER_FROM = supplierno;
                            info.TRANSFER_TO = ConfigMgr.RepairGroupNo;
                            repairOrderStatus = RepairOrderStatus.RepairedAndReturnedToRepariGroup;
                            break;
                        case TransferType.RepairCenterToAgent:
                            info.TRANSFER_FROM = ConfigMgr.RepairGroupNo;
                            info.TRANSFER_TO = agentno;
                            repairOrderStatus = RepairOrderStatus.RepairedAndReturnedToAgent;
                            break;
                    }

                    obuDB.TRANSFER_BILLS.Add(info);
                    // Saved now so that info.ID exists before the detail rows reference it.
                    obuDB.SaveChanges();
                    long tbID = info.ID;
                    //保存TransferBill明细
                    Utility.Each<KeyValuePair<long, string>>(
                        details,
                        kv =>
                        {
                            TRANSFER_BILL_DETAIL item = new TRANSFER_BILL_DETAIL();
                            item.REPAIR_ORDER_ID = kv.Key;
                            item.TRANSAFER_BILL_ID = tbID;
                            item.REMARK = kv.Value;
                            obuDB.TRANSFER_BILL_DETAIL.Add(item);
                            //更新RepairOrder状态为已转换
                            changRepariOrderStatus(kv.Key, repairOrderStatus, u);
                        });

                    obuDB.SaveChanges();
                    result = info.ID;
                    ts.Complete();
                }
                catch (Exception ex)
                {
                    string emsg = ex.Message;
                    throw ex;
                }
            }
            return result;
        }






        #endregion
        #region 确认转移单
        /// <summary>
        /// Only confirms bills between agent and repair center. Agent-to-center bills move their
        /// orders to ReadyForReturnToSupplier, and center-to-agent bills move them to
        /// ReadyForInformCustomer. Bills of the other two types are left untouched, and true is
        /// still returned. An unknown id gives a null bill and a NullReferenceException on the next
        /// line but one.
        /// </summary>
        public bool ConfirmReceived(long id, OPERATOR u)
        {
            var bill = obuDB.TRANSFER_BILLS.Find(id);
            RepairOrderStatus repairStatus = RepairOrderStatus.ReadyForReturnToSupplier;
            //目前待寄回中心实际上已经不存在,中心和供应商的转移直接确认通过
            TransferType transferType = (TransferType)bill.TRANSFER_TYPE.Value;
            if (transferType == TransferType.AgentToRepairCenter || transferType == TransferType.RepairCenterToAgent)
            {
                if (transferType == TransferType.RepairCenterToAgent)
                {
                    repairStatus = RepairOrderStatus.ReadyForInformCustomer;
                }
                //变更转移单状态为已确认，确认时间
                bill.STATUS = Utility.ToInt(TransferStatus.Confirmed).Value;
                bill.CONFIRM_DATE = DateTime.Now;
                bill.MODIFY_BY = bill.MODIFY_BY = u.OPERATOR_NO;
                bill.MODIFY_DATE = DateTime.Now;
                // The detail query is enumerated while each order is re-found by ID. The status
                // changes and the bill update are all saved by the single SaveChanges below,
                // without a transaction scope.
                var billDetails = obuDB.TRANSFER_BILL_DETAIL.Where(d => d.TRANSAFER_BILL_ID == bill.ID);
                Utility.Each<TRANSFER_BILL_DETAIL>(billDetails,
                    d =>
                    {
                        //更改维修单的状态
                        changRepariOrderStatus(d.REPAIR_ORDER_ID, repairStatus, u);
                    });
                obuDB.SaveChanges();
            }

            return true;
        }
        #endregion
        #endregion
        #region 维修单
        #region 私有方法 维修单状态变更
        /// <summary>
        /// 维修单状态变更
        /// </summary>
        /// <param name="id">维修单ID</param>
        /// <param name="status">目标状态</param>
        /// <returns>维修单变更结果</returns>
        private bool changRepariOrderStatus(long id, RepairOrderStatus status, OPERATOR u)
        {
            // Find returns the tracked entity. An unknown id gives null, and the overload below
            // then throws.
            var order = obuDB.REPAIR_ORDERS.Find(id);
            return changRepariOrderStatus(order, status, u);
        }
        /// <summary>
        /// The old status is read before it is overwritten because the tracking remark for a closed
        /// order depends on it. Nothing is saved here, so every caller must run SaveChanges.
        /// </summary>
        private bool changRepariOrderStatus(REPAIR_ORDERS order, RepairOrderStatus status, OPERATOR u)
        {
            RepairOrderStatus previousStatus = (RepairOrderStatus)order.STATUS;
            order.STATUS = Utility.ToInt(status).Value;
            order.MODIFY_BY = u.OPERATOR_NO;
            order.MODIFY_DATE = DateTime.Now;
            LogRepairOrderTracking(order, previousStatus, u);
            return true;
        }
        /// <summary>
        /// Adds a tracking row carrying the new status, the operator and a fixed remark for that
        /// status. The agent name comes from View_RepariOrders when the order has a row there.
        /// Statuses without a case below, such as OneRepair, get an empty remark.
        /// </summary>
        private bool LogRepairOrderTracking(REPAIR_ORDERS order, RepairOrderStatus previousStatus, OPERATOR u)
        {
            REPAIR_ORDER_TRACKING tracking = new REPAIR_ORDER_TRACKING();
            tracking.CREATED_DATE = DateTime.Now;
            tracking.Operator_NO = u.OPERATOR_NO;
            tracking.REPAIR_ORDER_ID = order.ID;
            tracking.REPAIR_ORDER_Status = order.STATUS;
            string remark = "";
            RepairOrderStatus currentStatus = (RepairOrderStatus)order.STATUS;
            var repairOrder = obuDB.View_RepariOrders.Find(order.ID);
            string agentname = "";
            if (repairOrder != null) agentname = repairOrder.AGENT_NAME;
            switch (currentStatus)
            {
                
                case RepairOrderStatus.ReadyForReturnToRepairGroup:
                    remark = string.Format("{0}营业厅接收,待退回维修组", agentname);
                    break;
                case RepairOrderStatus.ReturnedToRepairGroup:
                    remark = string.Format("{0}营业厅已退回维修组，待维修组确认接收", agentname);
                    break;
                case RepairOrderStatus.ReadyForReturnToSupplier:
                    remark = string.Format("维修组确认接收,待返厂");
                    break;
                case RepairOrderStatus.ReturnedToSupplier:
                    remark = string.Format("维修组已返厂，待厂商返回报价");
                    break;
                case RepairOrderStatus.SupplierReturnedRepariPrice:
                    remark = string.Format("厂商返回报价,待通知客户");
                    break;
                case RepairOrderStatus.ConfirmedWithRepairByCustomer:
                    // The remark includes the dictionary title of the order's CONFIRM_REPAIRED
                    // value, so callers must set CONFIRM_REPAIRED before switching to this status,
                    // as ConfirmWhetherToRepair and ConnectionCustomers do.
                    var dictValue = configMgr.GetTypeValue("ConfirmRepaired", order.CONFIRM_REPAIRED.ToString());
                    remark = string.Format("客户确认" + dictValue.DICT_TITLE + ",待通知厂商");
                    break;
                case RepairOrderStatus.InformeSupplierToRepair:
                    remark = string.Format("已将客户确认信息返给厂商");
                    break;
                case RepairOrderStatus.RepairedAndReturnedToRepariGroup:
                    remark = string.Format("标签已返回维修组");
                    break;
                case RepairOrderStatus.RepairedAndReturnedToAgent:
                    remark = string.Format("标签返回营业厅,待营业厅确认接收");
                    break;
                case RepairOrderStatus.ReadyForInformCustomer:
                    remark = string.Format("营业厅确认接收,待通知客户领取标签");
                    break;
                case RepairOrderStatus.InformedCustomer:
                    remark = string.Format("已通知客户领取标签");
                    break;
                case RepairOrderStatus.ClosedWithCustomerPickedBack:
                    remark = string.Format("客户领取标签,维修结束");
                    break;
                case RepairOrderStatus.ConnectionWithoutCustomers:
                    remark = string.Format("未联系上客户");
                    break;
                case RepairOrderStatus.InformedWithoutCustomer:
                    remark = string.Format("未联系上客户领取标签");
                    break;
                case RepairOrderStatus.ClosedWithoutCustomerPickedBack:
                    // Three possible texts: coming from InformedCustomer means the customer was
                    // told but never came; otherwise CONFIRM_REPAIRED equal to NotRepair means the
                    // customer declined the repair; anything else gets the generic closing text.
                    if (previousStatus == RepairOrderStatus.InformedCustomer)
                        remark = string.Format("已通知客户领取标签,但客户没有来领取标签，维修结束");
                    else
                        if (order.CONFIRM_REPAIRED == Utility.ToInt(ConfirmRepairedStatus.NotRepair))
                            remark = "客户确认不维修标签，维修结束";
                        else
                            remark = "维修结束(客户未领取标签)";
                    break;
            }
            tracking.REMARK = remark;
            obuDB.REPAIR_ORDER_TRACKING.Add(tracking);
            return true;
        }
        #endregion

        #region 维修流水
        #region 创建维修流水

        /// <summary>
        /// Groups operation logs into one printable serial. It saves a PRINT_LOG, adds one
        /// PRINT_DETAIL per log ID, and saves each FUND_INFO with a FUND_DETAIL linking it to the
        /// serial. On failure it returns an unsaved PRINT_LOG instead of throwing.
        /// </summary>
        public PRINT_LOG NewTransactionSerial(IList<long> logIDs, string USER_NO, OPERATOR u, IList<FUND_INFO> fundInfos)
        {
            PRINT_LOG pLog = null;
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    pLog = new PRINT_LOG();
                    // An empty logIDs makes First throw. That lands in the catch below, so the
                    // caller gets a PRINT_LOG with ID 0.
                    long firstLogID = logIDs.First();
                    //仅用于取流水单流水号
                    OPERATION_CARE_LOGS log = GetOperationLogs(firstLogID);
                    var tType = configMgr.GetTypeValue(log.OPERATION_KIND);
                    pLog.AGENT_NO = u.AgentNo;
                    pLog.CLIENT_IP = u.CLIENT_IP;
                    pLog.CREATED_DATE = DateTime.Now;
                    pLog.OPERATOR_NO = u.OPERATOR_NO;
                    pLog.REMARK = "";
                    // The serial number is agent number + yyyyMMdd + the first log's kind as a
                    // number + that log's ID, with no padding. Agent "X1", kind 7 and log 42 give
                    // "X1" followed by the date digits and then "742".
                    pLog.SERIAL_NO = GetSerialOrderNO(u.AgentNo, (TransactionType)Utility.ToInt(log.OPERATION_KIND).Value, log.ID);
                    pLog.USER_NO = USER_NO;
                    // Status 1 is the value that IsAlreadySerial, GetOtherRepair and
                    // GetOtherInvoice look for, so new serials count as active for those checks.
                    pLog.STATUS = 1;
                    obuDB.PRINT_LOG.Add(pLog);
                    // Saved now so that pLog.ID exists for the detail and fund link rows.
                    obuDB.SaveChanges();


                    Utility.Each<long>(logIDs, logID =>
                    {
                        PRINT_DETAIL detail = new PRINT_DETAIL();
                        detail.LOG_ID = logID;
                        detail.SERIAL_ID = pLog.ID;
                        obuDB.PRINT_DETAIL.Add(detail);
                    });
                    //引用资金流水信息
                    Utility.Each<FUND_INFO>(fundInfos, f =>
                                                           {
                                                               // Each fund row is saved on its own so its database
                                                               // ID is known before the FUND_DETAIL that points to
                                                               // it is built.
                                                               obuDB.FUND_INFO.Add(f);
                                                               obuDB.SaveChanges();
                                                               FUND_DETAIL fd = new FUND_DETAIL();
                                                               fd.SERIAL_ID = pLog.ID;
                                                               fd.FUND_ID = f.ID;
                                                               obuDB.FUND_DETAIL.Add(fd);
                                                           });
                    obuDB.SaveChanges();
                    ts.Complete();
                }
                catch (Exception ex)
                {
                    //失败时返回未保存的流水(ID为0)
                    pLog = new PRINT_LOG();
                }
            }
            return pLog;
        }




        #endregion
        #endregion
        #region 增票
        #region 请求增票
        /// <summary>
        /// 创建发票        
        /// </summary>
        /// <param name="logIDs">运营日志集合</param>
        /// <param name="USER_NO">字审核</param>
        /// <param name="u">操作人</param>
        /// <param name="infos">发票集合</param>
        /// <returns>发票创建结果</returns>
        public bool NewInvoice(IList<long> logIDs, string USER_NO, OPERATOR u, IList<INVOICE_INFO> infos)
        {
            // Creates each invoice and links it to every ID in logIDs, which is stored as
            // INVOICE_DETAIL.SERIAL_ID. Two invoices and three IDs therefore give six detail rows.
            // Everything runs in one scope.
            bool result = false;
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {

                    //创建多张发票                       
                    Utility.Each<INVOICE_INFO>(infos, f =>
                    {
                        // Each invoice is saved before its details so that f.ID is set. The
                        // details are saved at the end of the same iteration.
                        obuDB.INVOICE_INFO.Add(f);
                        obuDB.SaveChanges();
                        Utility.Each<long>(logIDs, id =>
                        {
                            INVOICE_DETAIL detail = new INVOICE_DETAIL();
                            detail.INVOICE_ID = f.ID;
                            detail.SERIAL_ID = id;
                            obuDB.INVOICE_DETAIL.Add(detail);
                        });
                        obuDB.SaveChanges();
                    });
                    ts.Complete();
                    result = true;
                }
                catch (Exception ex)
                {
                    // The exception is swallowed, so the method returns false and the uncompleted
                    // scope rolls back every invoice and detail.
                    string msg = ex.Message;
                }
            }
            return result;
        }
        #endregion
        #endregion
        #region 维修单
        #region 退OBU
        /// <summary>
        /// Closes an order when the customer collects the tag. It records whether the spare tag
        /// came back, and when charges apply it adds the fee logs and a service fee adjustment. All
        /// of this is written by one SaveChanges with no transaction scope. An unknown id gives a
        /// null order and throws.
        /// </summary>
        public bool GetObuBack(long id, bool returnSpareObu, string spareObuRemark, decimal? repairFee, decimal serviceFee,decimal serviceFeeAjust, string serviceFeeRemark,OPERATOR u)
        {
            bool result = false;
            try
            {
                var order = this.obuDB.REPAIR_ORDERS.Find(id);
                order.IS_RETURNED_SPARE_OBU = returnSpareObu;
                order.RETURNED_COMMENT = spareObuRemark;
                string remark = "领取标签：" + order.OBU_NO;
                // Charges apply only when the customer confirmed the repair or a spare tag price
                // is set. HasValue is true even for 0, so a zero deposit still triggers the
                // service fee log and a zero refund log.
                if (order.CONFIRM_REPAIRED == Utility.ToInt(ConfirmRepairedStatus.Repair)
                    || order.SPARE_OBU_PRICE.HasValue)
                {
                    // The service fee is logged at the given amount, and the adjustment row
                    // records serviceFeeAjust with its remark under GenerateServiceFee.
                    LogtransactionLog(u, TransactionType.RepairServiceFee, order.ID, order.OBU_NO, serviceFee, order.USER_NO, remark);
                    ServerFeeLog(order, Convert.ToInt32(AdjustType.GenerateServiceFee), serviceFeeAjust, serviceFeeRemark, u);
                    if (order.CONFIRM_REPAIRED == Utility.ToInt(ConfirmRepairedStatus.Repair))
                    {
                        LogtransactionLog(u, TransactionType.RepairObu, order.ID, order.OBU_NO, repairFee, order.USER_NO, remark);
                    }
                    if (order.SPARE_OBU_PRICE.HasValue)
                    {
                        // The deposit refund is logged as a negative amount, so a 50 deposit
                        // becomes a ReturnDeposit log of -50 and the log amounts net to zero.
                        decimal spare_obuprice = -order.SPARE_OBU_PRICE.Value;
                        LogtransactionLog(u, TransactionType.ReturnDeposit, order.ID, order.OBU_NO, spare_obuprice, order.USER_NO, remark);//退备用标签押金
                    }
                }
                // The pickup status is set even when no charges apply, and its tracking row is
                // saved with everything else.
                changRepariOrderStatus(order, RepairOrderStatus.ClosedWithCustomerPickedBack,u);
                obuDB.SaveChanges();
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        #region 生成流水单号
        /// <summary>
        /// 生成维修单号
        /// </summary>
        /// <param name="agentno">营业厅</param>
        /// <returns>订单号</returns>
        public string GetRepairOrderNO(string agentno)
        {
            // Builds agent number + yyyyMMdd + a four digit daily counter. The counter is read
            // from the last four characters of the newest order this agent created today, then
            // incremented: a last number ending "0007" gives "0008", and no order today gives
            // "0001".
            StringBuilder sb = new StringBuilder(agentno);
            sb.Append(DateTime.Now.ToString("yyyyMMdd"));
            DateTime enddate = DateTime.Now.AddDays(1);
            var lastrepairorder = (from o in obuDB.REPAIR_ORDERS
                                   where o.AGENT_NO.Equals(agentno) && o.CREATED_DATE >= DateTime.Today && o.CREATED_DATE < enddate
                                   orderby o.CREATED_DATE descending
                                   select o).Take(1).FirstOrDefault();
            int maxNO = 0;
            if (lastrepairorder != null)
            {
                string sn = lastrepairorder.REPAIR_ORDER_NO;
                maxNO = Utility.ToInt(sn.Substring(sn.Length - 4, 4)).Value;
            }
            maxNO++;
            sb.Append(maxNO.ToString().PadLeft(4, '0'));
            return sb.ToString();
        }
        /// <summary>
        ///  生成维修流水单号（营业厅编码+YYYYMMDD+流水类型+运营日志ID）
        /// </summary>
        /// <param name="agentno">营业厅编码</param>
        /// <param name="transactionType">流水类型</param>
        /// <param name="operationid">运营日志ID</param>
        /// <returns>维修流水单号</returns>
        public string GetSerialOrderNO(string agentno, TransactionType transactionType, long operationid)
        {
            // Serial number as agent + yyyyMMdd + transaction type number + operation log ID. No
            // padding is applied, so the length varies with the type number and the ID.
            StringBuilder sb = new StringBuilder(agentno);
            sb.Append(DateTime.Now.ToString("yyyyMMdd"));
            string logid = Utility.ToText(operationid);
            sb.Append(Utility.ToText(transactionType.ToInt()));
            sb.Append(logid);
            return sb.ToString();
        }

        public string GetTransferOrderNO(TransferType transferType)
        {
            // Builds yyyyMMdd + the transfer type padded to two digits + a counter padded to six
            // digits. The counter comes from the newest bill of any type created today. Type 3
            // gives "03".
            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyyMMdd"));
            var lasttransferbill = (from o in obuDB.TRANSFER_BILLS
                                    where o.CREATED_DATE >= DateTime.Today
                                    orderby o.CREATED_DATE descending
                                    select o).Take(1).FirstOrDefault();
            sb.Append(Utility.ToText((int?)(transferType)).PadLeft(2, '0'));
            int maxNO = 0;
            //新年第一天，转移单的流水号重新计数
            if (CheckNewYear()&&year != DateTime.Now.Year&&lasttransferbill == null)
            {
                year = DateTime.Now.Year;
                sb.Append(maxNO.ToString().PadLeft(6, '0'));
                return sb.ToString();
            }
            else
            {
                if (lasttransferbill != null)
                {
                    string sn = lasttransferbill.TRANSFER_BILL_NO;
                    // The last four characters of the newest bill number are read as the counter
                    // and incremented. A bill ending "000012" gives 12, and the new number ends
                    // "000013".
                    maxNO = Utility.ToInt(sn.Substring(sn.Length - 4, 4)).Value;
                }
                maxNO++;
                sb.Append(maxNO.ToString().PadLeft(6, '0'));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 判断是否是新的一年
        /// </summary>
        /// <returns></returns>
        public bool CheckNewYear()
        {
            // True only on the first day of a year, because only then is yesterday's year exactly
            // one lower.
            return DateTime.Now.Year - DateTime.Now.AddDays(-1).Year == 1;
        }
        #endregion
        #endregion
        #region 转换单
        #region 取消转换单作废
        /// <param name="ids">转移单ID</param>
        /// <param name="u"></param>
        /// <param name="remark">备注</param>
        public bool CancelTransferBills(long[] ids, OPERATOR u, string remark)
        {
            // Marks each bill Obsolete with the given remark and moves every order on it back to
            // the status it had before that direction of transfer. All changes are saved together,
            // and true is returned.
            var bills = obuDB.TRANSFER_BILLS.Where(t => ids.Contains(t.ID));
            Utility.Each<TRANSFER_BILLS>(bills,
                i =>
                {
                    i.STATUS = Utility.ToInt(TransferStatus.Obsolete).Value;
                    i.MODIFY_BY = u.OPERATOR_NO;
                    i.MODIFY_DATE = DateTime.Now;
                    i.DeleteRemark = remark;
                    // A transfer type outside the four cases leaves s at the enum's default value,
                    // and the orders are set to that status.
                    RepairOrderStatus s = default(RepairOrderStatus);
                    switch ((TransferType)i.TRANSFER_TYPE.Value)
                    {
                        case TransferType.AgentToRepairCenter: s = RepairOrderStatus.ReadyForReturnToRepairGroup;
                            break;
                        case TransferType.RepairCenterToSupplier: s = RepairOrderStatus.ReadyForReturnToSupplier;
                            break;
                        case TransferType.SupplierToRepairCenter: s = RepairOrderStatus.InformeSupplierToRepair;
                            break;
                        case TransferType.RepairCenterToAgent: s = RepairOrderStatus.RepairedAndReturnedToRepariGroup;
                            break;
                    }

                    // The ID is copied to a local so the detail query's expression captures a
                    // plain value instead of the entity.
                    long billID = i.ID;
                    var list = obuDB.TRANSFER_BILL_DETAIL.Where(d => d.TRANSAFER_BILL_ID == billID);
                    Utility.Each<TRANSFER_BILL_DETAIL>(list,
                                                       dt => this.changRepariOrderStatus(dt.REPAIR_ORDER_ID, s, u));
                });
            obuDB.SaveChanges();
            return true;
        }
        #endregion
        #endregion
        #region 业务日志确认
        #region 是否维修
        #region 客户是否维修标签
        /// <summary>
        /// 客户是否维修标签
        /// </summary>
        /// <param name="ids">维修单ID集合</param>
        /// <param name="repair">客户维修状态</param>
        /// <param name="user">操作人</param>
        /// <returns>返回操作结果，成功返回true，失败返回false</returns>
        public bool ConfirmWhetherToRepair(IEnumerable<long> ids, ConfirmRepairedStatus repair, OPERATOR u)
        {
            // CONFIRM_REPAIRED is set before the status change because the tracking remark for
            // ConfirmedWithRepairByCustomer reads it. IDs with no order are skipped, and true is
            // always returned.
            Utility.Each<long>(ids,
                                       id =>
                                       {
                                           var repairOrder = obuDB.REPAIR_ORDERS.Find(id);
                                           if (repairOrder != null)
                                           {
                                               repairOrder.CONFIRM_REPAIRED = repair.ToInt().Value;
                                               RepairOrderStatus status = RepairOrderStatus.ConfirmedWithRepairByCustomer;
                                               this.changRepariOrderStatus(repairOrder, status, u);
                                           }
                                       });
            obuDB.SaveChanges();
            return true;
        }
        #endregion
        #endregion
        #region 通知厂商修理
        /// <summary>
        /// 通知厂商修理
        /// </summary>
        /// <param name="ids">维修单ID集合</param>
        /// <param name="user">操作人</param>
        /// <returns>返回操作结果，成功返回true，失败返回false</returns>
        public bool InformeSupplierToRepair(IEnumerable<long> ids, OPERATOR u)
        {
            // Moves each existing order to InformeSupplierToRepair with a tracking row. Unknown
            // IDs are skipped, and one save covers the whole batch.
            Utility.Each<long>(ids,
                                       id =>
                                       {
                                           var repairOrder = obuDB.REPAIR_ORDERS.Find(id);
                                           if (repairOrder != null)
                                           {
                                               RepairOrderStatus status = RepairOrderStatus.InformeSupplierToRepair;
                                               this.changRepariOrderStatus(repairOrder, status, u);
                                           }
                                       });
            obuDB.SaveChanges();
            return true;
        }
        #endregion
        #region 通知领取标签
        #region 通知客户领取标签
        /// <summary>
        /// 通知客户领取标签
        /// </summary>
        /// <param name="ids">维修单ID集合</param>
        /// <param name="user">操作人</param>
        /// <returns>返回操作结果，成功返回true，失败返回false</returns>
        public bool InformeCustomerToGetBack(IEnumerable<long> ids, OPERATOR u)
        {
            // Same batch pattern for InformedCustomer. That status later decides the closing
            // remark in LogRepairOrderTracking.
            Utility.Each<long>(ids,
                                       id =>
                                       {
                                           var repairOrder = obuDB.REPAIR_ORDERS.Find(id);
                                           if (repairOrder != null)
                                           {
                                               RepairOrderStatus status = RepairOrderStatus.InformedCustomer;
                                               this.changRepariOrderStatus(repairOrder, status, u);
                                           }
                                       });
            obuDB.SaveChanges();
            return true;
        }
        #endregion
        #region 未通知客户领取标签
        /// <summary>
        /// 未联系上客户领取标签
        /// </summary>
        /// <param name="ids">维修单ID集合</param>
        /// <param name="user">操作人</param>
        /// <returns>返回空的维修单集合</returns>
        public IList<REPAIR_ORDERS> InformeWithoutCustomerToGetBack(IEnumerable<long> ids, OPERATOR u)
        {
            // The returned list is created empty and never filled, so callers always get an empty
            // list.
            IList<REPAIR_ORDERS> Ilist = new List<REPAIR_ORDERS>();
            Utility.Each<long>(ids,
                                       id =>
                                       {
                                           var repairOrder = obuDB.REPAIR_ORDERS.Find(id);
                                           if (repairOrder != null)
                                           {
                                               RepairOrderStatus status = RepairOrderStatus.InformedWithoutCustomer;
                                               this.changRepariOrderStatus(repairOrder, status, u);
                                           }
                                       });
            obuDB.SaveChanges();
            return Ilist;
        }
        #endregion
        #region 联系客户
        /// <summary>
        /// 联系客户
        /// </summary>
        /// <param name="ids">维修单ID集合</param>
        /// <param name="user">操作人</param>
        /// <returns>返回当天已标记未联系上客户的维修单</returns>
        public IList<REPAIR_ORDERS> ConnectionCustomers(IEnumerable<long> ids, OPERATOR u)
        {
            // Two-step handling of customers who could not be reached. The first call marks an
            // order ConnectionWithoutCustomers. A call on a later calendar day turns it into a
            // customer refusal. A repeat call on the same day changes nothing and returns that
            // order in the list.
            IList<REPAIR_ORDERS> Ilist = new List<REPAIR_ORDERS>();
            Utility.Each<long>(ids,
                                       id =>
                                       {
                                           var order = obuDB.REPAIR_ORDERS.Find(id);
                                           if (order != null)
                                           {
                                               if (Utility.ToInt(order.STATUS) == Utility.ToInt(RepairOrderStatus.ConnectionWithoutCustomers))
                                               {
                                                   DateTime time = new DateTime();
                                                   var trackingList = obuDB.REPAIR_ORDER_TRACKING.ToList();
                                                   // The date of the mark is taken from the newest
                                                   // tracking row with that status, or from MODIFY_DATE
                                                   // when there is none.
                                                   var firstOrDefault =
                                                       trackingList.Where(
                                                           m =>m.REPAIR_ORDER_ID == order.ID
                                                               && m.REPAIR_ORDER_Status ==
                                                               Utility.ToInt(RepairOrderStatus.
                                                               ConnectionWithoutCustomers)
                                                           ).OrderByDescending(m => m.CREATED_DATE).FirstOrDefault();
                                                   if (firstOrDefault != null) time = firstOrDefault.CREATED_DATE;
                                                   else time = order.MODIFY_DATE;
                                                   TimeSpan ts = DateTime.Now.Date - time.Date;
                                                   // Only whole calendar days count: a mark made late
                                                   // yesterday and checked early today gives 1 day and
                                                   // converts; a mark made today gives 0 and the order
                                                   // is returned instead.
                                                   if (ts.Days > 0)
                                                   {
                                                       RepairOrderStatus os = RepairOrderStatus.ConnectionWithoutCustomers;
                                                       // The status is written again, then CONFIRM_REPAIRED
                                                       // is set to NotRepair before the confirmation
                                                       // change, so the second tracking row's remark reads
                                                       // the NotRepair title. Two tracking rows are added
                                                       // in total.
                                                       this.changRepariOrderStatus(order, os, u);
                                                       order.CONFIRM_REPAIRED = Convert.ToInt32(ConfirmRepairedStatus.NotRepair);
                                                       RepairOrderStatus status =
                                                           RepairOrderStatus.ConfirmedWithRepairByCustomer;
                                                       this.changRepariOrderStatus(order, status, u);
                                                   }
                                                   else
                                                   {
                                                       Ilist.Add(order);
                                                   }
                                               }
                                               else
                                               {
                                                   RepairOrderStatus status =
                                                       RepairOrderStatus.ConnectionWithoutCustomers;
                                                   this.changRepariOrderStatus(order, status, u);
                                               }
                                               
                                           }
                                       });
            obuDB.SaveChanges();
            return Ilist;
        }

        /// <summary>
        /// 关闭维修单
        /// </summary>
        /// <param name="ids">维修单ID集合</param>
        /// <param name="user">操作人</param>
        /// <returns>返回操作结果，成功返回true，失败返回false</returns>
        public bool CloseRepariOrder(IEnumerable<long> ids, OPERATOR u)
        {
            // Closes each existing order without pickup. The tracking remark is chosen from the
            // previous status and CONFIRM_REPAIRED, so calls after InformeCustomerToGetBack or a
            // refusal get different texts.
            Utility.Each<long>(ids,
                                       id =>
                                       {
                                           var repairOrder = obuDB.REPAIR_ORDERS.Find(id);
                                           if (repairOrder != null)
                                           {
                                               RepairOrderStatus status = RepairOrderStatus.ClosedWithoutCustomerPickedBack;
                                               this.changRepariOrderStatus(repairOrder, status, u);
                                           }
                                       });
            obuDB.SaveChanges();
            return true;
        }
        #endregion
        #endregion
        #endregion



        #region 辅助方法
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal in the Search*Sql
        /// builders: "a'b" becomes "a''b". Null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// True when all listed orders share one status. Null returns true. An empty list, or IDs
        /// with no match, gives a distinct count of 0 and returns false.
        /// </summary>
        public bool checkStatusIsSame(IEnumerable<long> ids)
        {
            if (ids == null) return true;
            var query = (from o in obuDB.REPAIR_ORDERS
                         where ids.Contains(o.ID)
                         select o.STATUS).Distinct();
            return query.Count() == 1;
        }
        /// <summary>
        /// Same rule as checkStatusIsSame, applied to SUPPLIER in View_RepariOrders. Transfer takes
        /// the supplier from one order only, so this lets callers check the batch first.
        /// </summary>
        public bool checkSuppliersIsSame(IEnumerable<long> ids)
        {
            if (ids == null) return true;
            var query = (from o in obuDB.View_RepariOrders
                         where ids.Contains(o.ID)
                         select o.SUPPLIER).Distinct();
            return query.Count() == 1;
        }
        #endregion

        #region 实现IDisposable接口
        public void Dispose()
        {
            this.obuDB.Dispose();
            this.rptDB.Dispose();
            this.configMgr.Dispose();
        }
        #endregion



        #region 查询方法
        /// <summary>
        /// Returns the DbSet itself, so the query runs only when enumerated and must be enumerated
        /// before this manager is disposed.
        /// </summary>
        public IEnumerable<View_RepariOrders> GetRepairOrders()
        {
            return this.obuDB.View_RepariOrders;
        }

        /// <summary>
        /// sqlWhere is the clause text without the keyword, for example one produced by
        /// GetSearhRepairOrdersSql. It is trimmed and placed after "where". An empty or null value
        /// selects the whole view.
        /// </summary>
        public IEnumerable<View_RepariOrders> GetRepairOrders(string sqlWhere)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_RepariOrders] {0} {1}",
                Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_RepariOrders>(sql);
        }

        /// <summary>
        /// Same clause building, but parameters are handed to SqlQuery, so the clause text may
        /// refer to parameter names.
        /// </summary>
        public IEnumerable<View_Invoice_Info> GetInvoices(string sqlWhere, params object[] parameters)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_Invoice_Info] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_Invoice_Info>(sql, parameters);
        }

        /// <summary>
        /// Same clause-and-parameters pattern over View_Operator_InvoiceInfos.
        /// </summary>
        public IEnumerable<View_Operator_InvoiceInfos> GetOperatorInvoices(string sqlWhere, params object[] parameters)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_Operator_InvoiceInfos] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_Operator_InvoiceInfos>(sql, parameters);
        }

        /// <summary>
        /// Same clause-and-parameters pattern over View_Received_Returned_Money.
        /// </summary>
        public IEnumerable<View_Received_Returned_Money> GetOperatorReceivedReturnedMoney(string sqlWhere, params object[] parameters)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_Received_Returned_Money] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_Received_Returned_Money>(sql, parameters);
        }

        /// <summary>
        /// Same pattern over View_Transaction_Serial_Info. GetSearhTransactionReportSql builds the
        /// matching clause.
        /// </summary>
        public IEnumerable<View_Transaction_Serial_Info> GetTransactions(string sqlWhere, params object[] parameters)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_Transaction_Serial_Info] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_Transaction_Serial_Info>(sql, parameters);
        }

        public REPAIR_ORDERS GetRepairOrder(long id)
        {
            var order = this.obuDB.REPAIR_ORDERS.Find(id);
            return order;
        }

        /// <summary>
        /// Exact match on the order number. Returns null when no order has it.
        /// </summary>
        public REPAIR_ORDERS GetRepairOrder(string repariOrderNo)
        {
            var query = from r in this.obuDB.REPAIR_ORDERS
                        where r.REPAIR_ORDER_NO.Equals(repariOrderNo)
                        select r;
            return query.FirstOrDefault();
        }

        /// <summary>
        /// Deferred query over the order's faults, tied to this manager's context.
        /// </summary>
        public IEnumerable<REPAIR_ORDER_FAULT> GetRepairOrderFaults(long orderID)
        {
            var query = from f in this.obuDB.REPAIR_ORDER_FAULT
                        where f.REPAIR_ORDER_ID == orderID
                        select f;
            return query;
        }

        /// <summary>
        /// First View_OBU_Info row for the tag number, or null when none exists.
        /// </summary>
        public View_OBU_Info GetObuInfo(string obuNo)
        {
            var query = from o in this.obuDB.View_OBU_Info
                        where o.OBU_NO.Equals(obuNo)
                        select o;
            return query.FirstOrDefault();
        }

        public IEnumerable<TRANSFER_BILLS> GetTransferBills()
        {
            return this.obuDB.TRANSFER_BILLS;
        }

        public TRANSFER_BILLS GetTransferBill(long id)
        {
            return this.obuDB.TRANSFER_BILLS.Find(id);
        }

        public IEnumerable<TRANSFER_BILL_DETAIL> GetTransferBillDetails(long transferBillID)
        {
            var query = from item in this.obuDB.TRANSFER_BILL_DETAIL
                        where item.TRANSAFER_BILL_ID == transferBillID
                        select item;
            return query;
        }

        /// <summary>
        /// Clause text from GetSearhTransferBillsSql goes after "where". Empty selects every bill
        /// in the view.
        /// </summary>
        public IEnumerable<View_TRANSFER_BILL_Info> GetTransferBills(string sqlWhere)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_TRANSFER_BILL_Info] {0} {1}",
                Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_TRANSFER_BILL_Info>(sql);
        }

        public View_TRANSFER_BILL_Info GetTransferBillViewInfo(long id)
        {
            return this.obuDB.View_TRANSFER_BILL_Info.Find(id);
        }

        /// <summary>
        /// Null returns every log through the DbSet. True selects logs that have a print serial or
        /// an invoice, because both tests become "not null" joined by OR. False selects logs
        /// missing either one. Both SQL branches drop CollectsDeposit logs; the null branch does
        /// not.
        /// </summary>
        public IEnumerable<OPERATION_CARE_LOGS> GetOperationLogs(bool? handled)
        {
            string condition = " AND L.OPERATION_KIND!=" + TransactionType.CollectsDeposit.ToInt() ;
            string s = @"SELECT l.[ID]
								  ,[OPERATION_KIND]
								  ,[POS_ID]
								  ,l.[OPERATOR_NO]
								  ,[OPERATION_ID]
								  ,[OBU_NO]
								  ,[AMOUNT]
								  ,[USER_NO]
								  ,[RECORD_TIME]
								  ,[CLIENT_IP]
								  ,l.[REMARK]
							  FROM [OPERATION_CARE_LOGS] l
							  left outer join PRINT_DETAIL p on p.LOG_ID=l.ID
							  left outer join dbo.INVOICE_DETAIL d on d.SERIAL_ID = p.SERIAL_ID
							  left outer join dbo.TRANSFER_BILL_DETAIL dbill on dbill.REPAIR_ORDER_ID = l.operation_id
							  left outer join dbo.TRANSFER_BILLS bill on  bill.id= dbill.TRANSAFER_BILL_ID
							  where (p.SERIAL_ID is {0} null or d.SERIAL_ID is {1}  null) " + condition;
            string strsql = null;
            if (!handled.HasValue)
            {
                return this.obuDB.OPERATION_CARE_LOGS;
            }
            else
            {
                string tt = handled.Value ? "not" : "";
                strsql = string.Format(s, tt, tt);
                return this.obuDB.Database.SqlQuery<OPERATION_CARE_LOGS>(strsql);
            }
        }

        /// <summary>
        /// Like the overload above, but only the print serial is tested, and the results are
        /// ordered newest first. sqlWhere is appended right after the deposit condition, so it must
        /// begin with " AND ". A null handled ignores sqlWhere completely.
        /// </summary>
        public IEnumerable<OPERATION_CARE_LOGS> GetOperationLogs(bool? handled,string sqlWhere)
        {
            string condition = " AND L.OPERATION_KIND!=" + TransactionType.CollectsDeposit.ToInt() + sqlWhere;
            string s = @"SELECT l.[ID]
								  ,[OPERATION_KIND]
								  ,[POS_ID]
								  ,l.[OPERATOR_NO]
								  ,[OPERATION_ID]
								  ,[OBU_NO]
								  ,[AMOUNT]
								  ,[USER_NO]
								  ,[RECORD_TIME]
								  ,[CLIENT_IP]
								  ,l.[REMARK]
							  FROM [OPERATION_CARE_LOGS] l
							  left outer join PRINT_DETAIL p on p.LOG_ID=l.ID
							  left outer join dbo.TRANSFER_BILL_DETAIL dbill on dbill.REPAIR_ORDER_ID = l.operation_id
							  left outer join dbo.TRANSFER_BILLS bill on  bill.id= dbill.TRANSAFER_BILL_ID
							  where p.SERIAL_ID is {0} null  " + condition + @" order by l.[RECORD_TIME] desc";
            string strsql = null;
            if (!handled.HasValue)
            {
                return this.obuDB.OPERATION_CARE_LOGS;
            }
            else
            {
                string tt = handled.Value ? "not" : "";
                strsql = string.Format(s, tt, tt);
                return this.obuDB.Database.SqlQuery<OPERATION_CARE_LOGS>(strsql);
            }
        }

        /// <summary>
        /// Find by primary key. NewTransactionSerial uses it to read the kind and ID of the first
        /// log.
        /// </summary>
        public OPERATION_CARE_LOGS GetOperationLogs(long id)
        {
            return this.obuDB.OPERATION_CARE_LOGS.Find(id);
        }

        public PRINT_LOG GetPrintLogs(long id)
        {
            return this.obuDB.PRINT_LOG.Find(id);
        }

        /// <summary>
        /// Clause text goes after "where". Empty returns every price row.
        /// </summary>
        public IEnumerable<REPAIR_ORDER_PRICE> GetRepairOrderPrices(string sqlWhere)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [REPAIR_ORDER_PRICE] {0} {1}",
                Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<REPAIR_ORDER_PRICE>(sql);
        }
        /// <summary>
        /// Returns the first order with this tag number. No ordering is applied, and null is
        /// returned when none exists.
        /// </summary>
        public REPAIR_ORDERS getRepairOrderBy(string obuNo)
        {
            try
            {
                var query = from r in this.obuDB.REPAIR_ORDERS
                            where r.OBU_NO.Equals(obuNo)
                            select r;
                return query.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Each non-empty argument adds a parameterised condition to " where 1=1 ". Null is not
        /// equal to "", so a null argument adds a condition matching the empty string. With both
        /// arguments empty, the first row of the whole table is returned.
        /// </summary>
        public REPAIR_ORDERS getRepairOrderBy(string obuNo, string orderNo)
        {
            try
            {
                string strsql = @" where 1=1 ";
                List<SqlParameter> parameters = new List<SqlParameter>();
                if (obuNo != "")
                {
                    strsql = strsql + " AND OBU_NO=@OBUNO";
                    parameters.Add(new SqlParameter("@OBUNO", obuNo ?? ""));
                }
                if (orderNo != "")
                {
                    strsql = strsql + " AND REPAIR_ORDER_NO=@ORDERNO";
                    parameters.Add(new SqlParameter("@ORDERNO", orderNo ?? ""));
                }
                string query = "SELECT * FROM REPAIR_ORDERS " + strsql;
                return this.obuDB.Database.SqlQuery<REPAIR_ORDERS>(query, parameters.ToArray()).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 一口价维修: what the customer pays and what the supplier gets, kept on the PARTS_TYPE row
        /// ConfigMgr.PartOneRepairID.
        /// </summary>
        public decimal GetOneRepairPay()
        {
            // Find returns null when the configured row is missing, and reading PRICE then throws.
            return obuDB.PARTS_TYPE.Find(ConfigMgr.PartOneRepairID).PRICE;
        }

        /// <summary>
        /// Supplier side of the same configured row. NewRepariOrder stores this value as the
        /// OneRepair log's remark.
        /// </summary>
        public decimal GetOneRepairPaySup()
        {
            return obuDB.PARTS_TYPE.Find(ConfigMgr.PartOneRepairID).SUPPLIER_PRICE;
        }

        /// <summary>
        /// Find by primary key; returns null for an unknown type ID.
        /// </summary>
        public REPAIR_TYPE getRepairTypeValueBy(int typeID)
        {
            try
            {
                return this.obuDB.REPAIR_TYPE.Find(typeID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region 维修费用核算
        /// <summary>
        /// Adjustment rows of one type for one order. The enum is converted to int first so the
        /// query compares plain integers.
        /// </summary>
        public IEnumerable<REPAIR_ORDER_ADJUST> getRepairFeeAdjust(long orderID, AdjustType adjustType)
        {
            int adjustTypeInt = adjustType.ToInt().Value;
            var query = from f in this.obuDB.REPAIR_ORDER_ADJUST
                        where f.REPAIR_ORDER_ID == orderID&&f.ADJUST_TYPE ==adjustTypeInt
                        select f;
            return query;
        }

        /// <summary>
        /// Supplier price rows for the order, excluding those whose PRICE_FLAG is the string "0".
        /// </summary>
        public IEnumerable<REPAIR_ORDER_PRICE> getRepairFee(long orderID)
        {
            var query = from f in this.obuDB.REPAIR_ORDER_PRICE
                        where f.REPAIR_ORDER_ID == orderID && f.PRICE_FLAG != "0"
                        select f;
            return query;
        }
        #endregion

        #region 导出维修单列表
        /// <summary>
        /// Each supplied filter adds one clause, and the clauses are joined with " and ". The
        /// result is passed to GetRepairOrders(sqlWhere), and no filters gives an empty string.
        /// Numbers, plate and phone use LIKE with wildcards on both sides; the other fields must
        /// match exactly.
        /// </summary>
        public string GetSearhRepairOrdersSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string RepairOrderNO, string ObuNO, string Supplier, string Status, string Agent, string Operator, string IsNeedSpareObu
            , string Vehicle_Plate_No
            , string Mobile_No
            , string ConfirmRepaired
            , string operatorNo
        )
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" REPORT_DATE>='{0}' ", ((DateTime)FromCreatedDate).ToString("yyyy-MM-dd")))
                ;
            }
            if (ToCreatedDate.HasValue)
            {
                // The end date is pushed one day forward and compared with "<", so all of the To
                // day is included: a To date of day N becomes REPORT_DATE before day N+1.
                sqlWhere.Add(string.Format(" REPORT_DATE<'{0}' ", ((DateTime)ToCreatedDate).AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(RepairOrderNO))
            {
                sqlWhere.Add(string.Format(" REPAIR_ORDER_NO like '%{0}%' ", EscapeSql(RepairOrderNO)));
            }
            if (!Utility.IsNullOrEmpty(ObuNO))
            {
                sqlWhere.Add(string.Format(" OBU_NO like '%{0}%' ", EscapeSql(ObuNO)));
            }
            if (!Utility.IsNullOrEmpty(Supplier))
            {
                sqlWhere.Add(string.Format(" SUPPLIERS_ID='{0}' ", EscapeSql(Supplier)));
            }
            if (!Utility.IsNullOrEmpty(Status))
            {
                sqlWhere.Add(string.Format(" [STATUS]='{0}' ", EscapeSql(Status)));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" [AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }
            if (!Utility.IsNullOrEmpty(Operator))
            {
                sqlWhere.Add(string.Format(" [CREATED_BY]='{0}' ", EscapeSql(Operator)));
            }
            // Both Operator and operatorNo produce a CREATED_BY clause, so when both are given
            // they must be equal for any row to match.
            if (operatorNo != null)
            {
                if (!Utility.IsNullOrEmpty(operatorNo))
                {
                    sqlWhere.Add(string.Format(" [CREATED_BY]='{0}' ", EscapeSql(operatorNo)));
                }
            }
            if (!Utility.IsNullOrEmpty(IsNeedSpareObu))
            {
                sqlWhere.Add(string.Format(" [IsNeedSPARE_OBU]='{0}' ", EscapeSql(IsNeedSpareObu)));
            }
            if (!Utility.IsNullOrEmpty(Vehicle_Plate_No))
            {
                sqlWhere.Add(string.Format(" [VEHICLE_PLATE_NO] LIKE '%{0}%'", EscapeSql(Vehicle_Plate_No)));
            }
            if (!Utility.IsNullOrEmpty(Mobile_No))
            {
                sqlWhere.Add(string.Format(" [MOBILE_TEL_NO] LIKE '%{0}%'", EscapeSql(Mobile_No)));
            }
            if (!Utility.IsNullOrEmpty(ConfirmRepaired))
            {
                sqlWhere.Add(string.Format(" [CONFIRM_REPAIRED]='{0}'", EscapeSql(ConfirmRepaired)));
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion
        #region 导出发票报表
        /// <summary>
        /// Builds the clause for the invoice views. The date columns take the From day inclusive
        /// and the To day whole, and user and serial numbers use wildcard LIKE.
        /// </summary>
        public string GetSearhInvoiceReportSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string InvoiceType, string UserNo, string SERIAL_NO, string Operator, string AgentType, string Agent, string operatorNo
        )
        {

            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [INCOICE_TIME]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [INCOICE_TIME]<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(InvoiceType))
            {
                sqlWhere.Add(string.Format(" [INVOICE_TYPE] = '{0}' ", EscapeSql(InvoiceType)));
            }
            if (!Utility.IsNullOrEmpty(UserNo))
            {
                sqlWhere.Add(string.Format(" [USER_NO] like '%{0}%' ", EscapeSql(UserNo)));
            }
            if (!Utility.IsNullOrEmpty(SERIAL_NO))
            {
                sqlWhere.Add(string.Format(" SERIAL_NO like '%{0}%' ", EscapeSql(SERIAL_NO)));
            }
            if (!Utility.IsNullOrEmpty(AgentType))
            {
                sqlWhere.Add(string.Format(" [AGENT_TYPE_NO]='{0}' ", EscapeSql(AgentType)));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" [AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }
            if (!Utility.IsNullOrEmpty(Operator))
            {
                sqlWhere.Add(string.Format(" [OPERATOR_NO]='{0}' ", EscapeSql(Operator)));
            }
            if (operatorNo != null)
            {
                if (!Utility.IsNullOrEmpty(operatorNo))
                {
                    sqlWhere.Add(string.Format(" [OPERATOR_NO]='{0}' ", EscapeSql(operatorNo)));
                }
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion
        #region 导出资金交易报表
        public string GetSearhTransactionReportSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string TransactionType, string UserNo, string SERIAL_NO, string Operator, string AgentType, string Agent, string operatorNo
        )
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_TIME]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                // Unlike the other date bounds, this one is formatted with the default DateTime
                // text, which depends on the thread culture and includes the time of day.
                sqlWhere.Add(string.Format(" [RECORD_TIME]<'{0}' ", Convert.ToDateTime(ToCreatedDate.Value).AddDays(1)));
            }
            if (!Utility.IsNullOrEmpty(TransactionType))
            {
                sqlWhere.Add(string.Format(" [OPERATION_KIND] = '{0}' ", EscapeSql(TransactionType)));
            }
            if (!Utility.IsNullOrEmpty(UserNo))
            {
                sqlWhere.Add(string.Format(" [USER_NO] like '%{0}%' ", EscapeSql(UserNo)));
            }
            if (!Utility.IsNullOrEmpty(SERIAL_NO))
            {
                sqlWhere.Add(string.Format(" [SERIAL_NO] like '%{0}%' ", EscapeSql(SERIAL_NO)));
            }
            if (!Utility.IsNullOrEmpty(AgentType))
            {
                sqlWhere.Add(string.Format(" [AGENT_TYPE_NO]='{0}' ", EscapeSql(AgentType)));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" [AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }
            if (!Utility.IsNullOrEmpty(Operator))
            {
                // The operator filter here uses the column tLogOperator, and operatorNo below adds
                // a second clause on the same column.
                sqlWhere.Add(string.Format(" [tLogOperator]='{0}' ", EscapeSql(Operator)));
            }
            if (operatorNo != null)
            {
                if (!Utility.IsNullOrEmpty(operatorNo))
                {
                    sqlWhere.Add(string.Format(" [tLogOperator]='{0}' ", EscapeSql(operatorNo)));
                }
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion
        #region 导出每日营运报表
        /// <summary>
        /// Clause for the daily report: a date range on RECORD_TIME plus agent and operator; the
        /// two operator arguments combine as in the other builders.
        /// </summary>
        public string GetSearhDailyReportSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string Operator, string Agent, string operatorNo
        )
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_TIME]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_TIME]<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" [AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }
            if (!Utility.IsNullOrEmpty(Operator))
            {
                sqlWhere.Add(string.Format(" [OPERATOR_NO]='{0}' ", EscapeSql(Operator)));
            }
            if (operatorNo != null)
            {
                if (!Utility.IsNullOrEmpty(operatorNo))
                {
                    sqlWhere.Add(string.Format(" [OPERATOR_NO]='{0}' ", EscapeSql(operatorNo)));
                }
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion
        #region 导出转移单报表
        /// <summary>
        /// Clause for transfer bill reports. A supplier matches bills on either the FROM or TO
        /// side, and TRANSFER_TYPE and STATUS match exactly.
        /// </summary>
        public string GetSearhTransferBillsSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string Supplier, string TRANSFER_TYPE, string AgentType, string Agent, string TransferBillStatus, string normalAgentNo
        )
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" TRANSFER_DATE>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" TRANSFER_DATE<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(Supplier))
            {
                string sWhere;
                string supplierText = EscapeSql(Supplier);
                // When normalAgentNo is non-blank, only bills between that supplier and that
                // agent, in either direction, match. normalAgentNo is trimmed without a null
                // check, so it must not be null whenever Supplier is set.
                if (!"".Equals(normalAgentNo.Trim()))
                {
                    string agentText = EscapeSql(normalAgentNo);
                    sWhere = @"( (TRANSFER_FROM ='" + supplierText + "' AND TRANSFER_TO='" + agentText + "') " +
                                     "OR( TRANSFER_FROM='" + agentText + "'" + "AND TRANSFER_TO='" + supplierText + "' ) ) ";
                }
                else
                {
                    sWhere = @" (TRANSFER_FROM ='" + supplierText + "' OR TRANSFER_TO='" + supplierText + "') ";
                }
                sqlWhere.Add(string.Format(" {0} ",sWhere));
            }
            if (!Utility.IsNullOrEmpty(TRANSFER_TYPE))
            {
                sqlWhere.Add(string.Format(" TRANSFER_TYPE='{0}' ", EscapeSql(TRANSFER_TYPE)));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                // The agent may appear on either side of the bill, so both directions are
                // returned.
                sqlWhere.Add(string.Format(" ( TRANSFER_FROM ='{0}' OR TRANSFER_TO='{1}') ", EscapeSql(Agent), EscapeSql(Agent)));
            }
            if (!Utility.IsNullOrEmpty(AgentType))
            {
                sqlWhere.Add(string.Format(" AGENT_TYPE_NO='{0}' ", EscapeSql(AgentType)));
            }
            if (!Utility.IsNullOrEmpty(TransferBillStatus))
            {
                sqlWhere.Add(string.Format(" [STATUS]='{0}' ", EscapeSql(TransferBillStatus)));
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion
        #region
        /// <summary>
        /// The agent and operator columns carry the alias C, so the clause only fits a query that
        /// defines that alias.
        /// </summary>
        public string GetRepairDailySearch(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
           string Agent, string operatorNo)
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_TIME]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_TIME]<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" C.[AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }
            if (operatorNo != null)
            {
                if (!Utility.IsNullOrEmpty(operatorNo))
                {
                    sqlWhere.Add(string.Format(" C.[OPERATOR_NO]='{0}' ", EscapeSql(operatorNo)));
                }
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion
        #endregion

        #region 元器件管理
        #region 作废型号
        /// <summary>
        /// 作废型号
        /// </summary>
        public bool DeletePartSpec(int id)
        {
            //无法删除已经产生入库的型号
            PARTS_STOCK p = obuDB.PARTS_STOCK.Where(s => s.PARTS_SPEC_ID == id).FirstOrDefault();
            // Any stock row for the spec blocks the change with an exception. Otherwise the spec
            // and its details not already Deleted are set to NotUsed rather than removed. An
            // unknown id returns true without changes.
            if (p != null) throw new Exception("此型号已经入过库，无法删除");
            PARTS_SPECS specs = obuDB.PARTS_SPECS.Find(id);
            if (specs != null)
            {
                int delStatus = DictTypeStatus.Deleted.ToInt().Value;
                List<PARTS_SPECS_DETAIL> details = obuDB.PARTS_SPECS_DETAIL.Where(dt => dt.PARTS_SPEC_ID == id && dt.STATUS != delStatus).ToList();
                int notUsedStatus = DictTypeStatus.NotUsed.ToInt().Value;
                Utility.Each<PARTS_SPECS_DETAIL>(details,
                    t => t.STATUS = notUsedStatus);
                specs.STATUS = notUsedStatus;
                obuDB.SaveChanges();
            }
            return true;
        }
        #endregion

        #region 元器件入库
        /// <summary>
        /// Adds every stock row and saves once, without a transaction scope.
        /// </summary>
        public bool PartsStockIn(IEnumerable<PARTS_STOCK> items)
        {
            Utility.Each<PARTS_STOCK>(items, item => obuDB.PARTS_STOCK.Add(item));
            obuDB.SaveChanges();
            return true;
        }
        #endregion


        #region 元器件销售
        /// <summary>
        /// 元器件销售
        /// </summary>
        public long SellParts(List<PartsSellInfo> data, OPERATOR user)
        {
            // Returns the ID of the log for the last sale; an empty list leaves -1. All sales and
            // logs are inside one scope, and any exception rolls them all back.
            long id = -1;
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    Utility.Each<PartsSellInfo>(
                        data
                        , d =>
                        {
                            PARTS_SALE ps = new PARTS_SALE();                            
                            // A tag with no registration row still yields an entity with the
                            // current time and a fixed user number, so the sale keeps going.
                            View_OBU_INFO_BY obuInfo = getObuInfoByObu(d.Obu_No);
                            ps.AGENT_NO = user.AgentNo;
                            ps.AMOUNT = d.Price;
                            ps.CREATED_BY = user.OPERATOR_NO;
                            ps.CREATED_DATE = DateTime.Now;
                            ps.Modify_by = user.OPERATOR_NO;
                            ps.Modify_date = DateTime.Now;
                            ps.OBU_NO = d.Obu_No;
                            ps.OBU_REGISTE_DATE = Convert.ToDateTime(obuInfo.REGISTE_DATE);
                            ps.PARTS_ID = d.PartTypeID;
                            ps.PARTS_SPEC_ID = d.SpecID;
                            ps.REMARK = d.Comments == null ? "" : d.Comments;
                            ps.REPORT_DATE = DateTime.Now;
                            ps.SPEC_NAME = d.Spec;
                            ps.STATUS = DictTypeStatus.Normal.ToInt().Value;
                            ps.SUPPLIER_ID = d.SupplierID;
                            ps.SUPPLIER_NAME = d.Supplier;
                            ps.USER_NO = obuInfo.USER_NO;
                            obuDB.PARTS_SALE.Add(ps);
                            // Saved per sale so ps.ID exists as the log's OPERATION_ID.
                            obuDB.SaveChanges();
                            //销售记流水单
                            TransactionType transactionType = TransactionType.IssueSpareTape;
                            string remark = "备胶销售";
                            // A part equal to ConfigMgr.PartBaseID is logged as IssueBase. Every
                            // other part is logged as IssueSpareTape. The remark is the matching
                            // label followed by the amount.
                            if (ps.PARTS_ID == ConfigMgr.PartBaseID)
                            {
                                transactionType = TransactionType.IssueBase;
                                remark = "底座销售：";
                            }
                            remark += Utility.ToText(ps.AMOUNT);
                            OPERATION_CARE_LOGS log = LogtransactionLog(
                                user,
                                transactionType,
                                ps.ID,
                                ps.OBU_NO,
                                ps.AMOUNT,
                                ps.USER_NO,
                                remark);
                            obuDB.SaveChanges();


                            // Overwritten on every pass, so only the last sale's log ID is
                            // returned.
                            id = log.ID;
                        });                    
                    ts.Complete();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return id;
        }
        #endregion


        #region 元器件冲正
        /// <summary>
        /// Reverses a parts transfer. The original is marked Deleted and a new Reversal transfer is
        /// added with AGENT_NO and OWNER swapped, the same count, and Reversal_ID pointing back.
        /// There is no transaction scope, and an unknown id throws.
        /// </summary>
        public bool Reversal(int id, OPERATOR oper)
        {
            bool result = false;
            PARTS_TRANSFER transfer = obuDB.PARTS_TRANSFER.Find(id);
            transfer.Status = DictTypeStatus.Deleted.ToInt().Value;

            PARTS_TRANSFER t = new PARTS_TRANSFER();
            t.AGENT_NO = transfer.OWNER;
            t.CREATED_BY = oper.OPERATOR_NO;
            t.CREATED_DATE = DateTime.Now;
            t.OWNER = transfer.AGENT_NO;
            t.PARTS_COUNT = transfer.PARTS_COUNT;
            t.PARTS_ID = transfer.PARTS_ID;
            t.PARTS_SPEC_ID = transfer.PARTS_SPEC_ID;
            t.RECORD_DATE = DateTime.Now;
            t.Remark = "冲正划拨编号：" + transfer.ID;
            t.Reversal_ID = transfer.ID;
            t.SPEC_NAME = transfer.SPEC_NAME;
            t.Status = DictTypeStatus.Normal.ToInt().Value;
            t.SUPPLIER_ID = transfer.SUPPLIER_ID;
            t.SUPPLIER_NAME = transfer.SUPPLIER_NAME;
            t.TRANSFER_KIND = Parts_Transfer_Kind.Reversal.ToInt().Value;
            obuDB.PARTS_TRANSFER.Add(t);
            // The reversal must be saved first so t.ID exists for the TransferID of the stock rows
            // built next.
            obuDB.SaveChanges();
            if (this.transfer(t)) obuDB.SaveChanges();

            result = true;
            return result;
        }
        #endregion
        #region 元器件入库冲正
        /// <summary>
        /// Cancels a stock-in. The original row is marked Deleted and a row with the negated count
        /// is added with In_Stock_ID pointing back, so 20 parts become a -20 row.
        /// GetStrWhereByInStockBy option "3" selects these rows.
        /// </summary>
        public bool StockCallBack(int id, OPERATOR oper)
        {
            bool result = false;
            PARTS_STOCK stock = obuDB.PARTS_STOCK.Find(id);
            stock.status = DictTypeStatus.Deleted.ToInt().Value;

            PARTS_STOCK t = new PARTS_STOCK();
            t.OWNER = stock.OWNER;
            t.CREATED_BY = oper.OPERATOR_NO;
            t.CREATED_DATE = DateTime.Now;
            t.PARTS_COUNT = -stock.PARTS_COUNT;
            t.PARTS_ID = stock.PARTS_ID;
            t.PARTS_SPEC_ID = stock.PARTS_SPEC_ID;
            t.RECORD_DATE = DateTime.Now;
            t.In_Stock_ID = stock.ID;
            t.SPEC_NAME = stock.SPEC_NAME;
            t.SUPPLIER_ID = stock.SUPPLIER_ID;
            t.SUPPLIER_NAME = stock.SUPPLIER_NAME;
            obuDB.PARTS_STOCK.Add(t);
            obuDB.SaveChanges();

            result = true;
            return result;
        }
        #endregion

        #region 元器件划拨
        /// <summary>
        /// 元器件划拨方法
        /// </summary>
        public bool Transfer(IList<PARTS_TRANSFER> items)
        {
            using (TransactionScope ts = new TransactionScope())
            {
                // The center agent decides the kind of each transfer: leaving the center is
                // Transfer, arriving at the center is Return, and anything else is Change. Both
                // comparisons call Equals on the item's value, so OWNER and AGENT_NO must not be
                // null.
                var center = configMgr.GetCenterAgentNo();
                Utility.Each<PARTS_TRANSFER>(items, item =>
                {
                    if (item.OWNER.Equals(center.AgentNo))
                    {
                        item.TRANSFER_KIND = Parts_Transfer_Kind.Transfer.ToInt().Value;
                    }
                    else if (item.AGENT_NO.Equals(center.AgentNo))
                    {
                        item.TRANSFER_KIND = Parts_Transfer_Kind.Return.ToInt().Value;
                    }
                    else item.TRANSFER_KIND = Parts_Transfer_Kind.Change.ToInt().Value;
                    this.obuDB.PARTS_TRANSFER.Add(item);
                    // Saved per item so the transfer's ID exists before transfer builds stock rows
                    // that carry it as TransferID.
                    obuDB.SaveChanges();
                    this.transfer(item);
                });
                obuDB.SaveChanges();
                ts.Complete();
            }
           
            return true;
        }
        #endregion
        #region 元器件库存
        /// <summary>
        /// Adds two PARTS_STOCK rows built by createPARTS_STOCK, both linked to the transfer by
        /// TransferID. Nothing is saved here; Reversal and Transfer save afterwards.
        /// </summary>
        private bool transfer(PARTS_TRANSFER t)
        {
            PARTS_STOCK outer = createPARTS_STOCK(t);
            outer.OWNER = t.AGENT_NO;
            outer.PARTS_COUNT = t.PARTS_COUNT;

            PARTS_STOCK inner = createPARTS_STOCK(t);
            outer.OWNER = t.OWNER;
            outer.PARTS_COUNT = -t.PARTS_COUNT;
            this.obuDB.PARTS_STOCK.Add(outer);
            this.obuDB.PARTS_STOCK.Add(inner);

            return true;
        }
        /// <summary>
        /// Copies the transfer's part, spec, supplier, dates and count into a Normal stock row
        /// owned by AGENT_NO. TransferID takes t.ID, so the transfer must already be saved.
        /// </summary>
        private PARTS_STOCK createPARTS_STOCK(PARTS_TRANSFER t)
        {
            return new PARTS_STOCK()
            {
                CREATED_BY = t.CREATED_BY,
                CREATED_DATE = t.CREATED_DATE,
                OWNER = t.AGENT_NO,
                PARTS_COUNT = t.PARTS_COUNT,
                PARTS_ID = t.PARTS_ID,
                PARTS_SPEC_ID = t.PARTS_SPEC_ID,
                RECORD_DATE = t.RECORD_DATE,
                SPEC_NAME = t.SPEC_NAME,
                status = DictTypeStatus.Normal.ToInt().Value,
                SUPPLIER_ID = t.SUPPLIER_ID,
                SUPPLIER_NAME = t.SUPPLIER_NAME,
                TransferID = t.ID
            };
        }

        #endregion
        #region 元器件 查询
        /// <summary>
        /// Clause text from GetSearhReversalSql goes after "where". Empty lists every row of the
        /// view.
        /// </summary>
        public IEnumerable<View_Parts_Transfer> GetPartsTransfers(string sqlWhere)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_Parts_Transfer] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_Parts_Transfer>(sql);
        }

        /// <summary>
        /// The s-prefixed agent arguments filter the owner side (OwnerTypeNo, OwnerNo). The others
        /// filter the receiving agent side. SpecName is compared against PARTS_SPEC_ID, so it must
        /// hold the spec ID.
        /// </summary>
        public string GetSearhReversalSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
          string Supplier, string SpecName, string sAgentType, string sAgent, string AgentType, string Agent, string PartType, string TransferKind
        )
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_DATE]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_DATE]<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(Supplier))
            {
                sqlWhere.Add(string.Format(" [SUPPLIER_ID]='{0}' ", EscapeSql(Supplier)));
            }
            if (!Utility.IsNullOrEmpty(SpecName))
            {
                sqlWhere.Add(string.Format(" [PARTS_SPEC_ID]='{0}' ", EscapeSql(SpecName)));
            }
            if (!Utility.IsNullOrEmpty(AgentType))
            {
                sqlWhere.Add(string.Format(" [AgentTypeNo]='{0}' ", EscapeSql(AgentType)));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" [AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }

            if (!Utility.IsNullOrEmpty(sAgentType))
            {
                sqlWhere.Add(string.Format(" [OwnerTypeNo]='{0}' ", EscapeSql(sAgentType)));
            }
            if (!Utility.IsNullOrEmpty(sAgent))
            {
                sqlWhere.Add(string.Format(" [OwnerNo]='{0}' ", EscapeSql(sAgent)));
            }
            if (!Utility.IsNullOrEmpty(PartType))
            {
                sqlWhere.Add(string.Format(" [PARTS_ID]='{0}' ", EscapeSql(PartType)));
            }
            if (!Utility.IsNullOrEmpty(TransferKind))
            {
                sqlWhere.Add(string.Format(" [TRANSFER_KIND]='{0}' ", EscapeSql(TransferKind)));
            }

            return Utility.ConcatToString(sqlWhere, " and ");

        }

        /// <summary>
        /// Turns a stock-type option into a clause over TRANSFERID, IN_STOCK_ID and STATUS. Option
        /// "3" matches the negated rows added by StockCallBack. Any other value returns the empty
        /// string.
        /// </summary>
        public string GetStrWhereByInStockBy(string value)
        {
            string strsql = "";
            switch (value)
            {
                case "1":
                    //主要是查询还没入库和没冲正的入库单
                    strsql = " TRANSFERID IS NULL AND IN_STOCK_ID IS NULL AND STATUS=0";
                    break;
                case "2":
                    //查询入库单冲正
                    strsql = " TRANSFERID IS NULL AND IN_STOCK_ID IS NULL AND STATUS=" + DictTypeStatus.Deleted.ToInt().Value;
                    break;
                case "3":
                    //查询入库冲正单
                    strsql = " TRANSFERID IS NULL AND IN_STOCK_ID>0 ";
                    break;
                default:
                    strsql = "";
                    break;
            }
            return strsql;
        }

        /// <summary>
        /// Clause for stock-in queries, passed to GetPartsStockIn. The Stock_type fragment comes
        /// from GetStrWhereByInStockBy.
        /// </summary>
        public string GetSearhPartsStockInSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string Supplier, string SpecName, string PartType, string Stock_type)
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_DATE]>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" [RECORD_DATE]<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(Supplier))
            {
                sqlWhere.Add(string.Format(" [SUPPLIER_ID]='{0}' ", EscapeSql(Supplier)));
            }
            if (!Utility.IsNullOrEmpty(SpecName))
            {
                sqlWhere.Add(string.Format(" [PARTS_SPEC_ID]='{0}' ", EscapeSql(SpecName)));
            }
            if (!Utility.IsNullOrEmpty(PartType))
            {
                sqlWhere.Add(string.Format(" [PARTS_ID]='{0}' ", EscapeSql(PartType)));
            }
            if (!Utility.IsNullOrEmpty(Stock_type))
            {
                string strWhere = GetStrWhereByInStockBy(Stock_type);
                sqlWhere.Add(string.Format(" {0} ", strWhere));
            }
            return Utility.ConcatToString(sqlWhere, " and ");
        }



        public IEnumerable<View_PartsStockDetails> GetPartsStockIn(string sqlWhere)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_PartsStockDetails] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_PartsStockDetails>(sql);
        }

        /// <summary>
        /// Same clause-and-parameters pattern over View_PARTS_SALE. GetSearhPartsSaleSql builds the
        /// matching clause.
        /// </summary>
        public IEnumerable<View_PARTS_SALE> GetPartsSale(string sqlWhere, params object[] parameters)
        {
            if (!Utility.IsNullOrEmpty(sqlWhere)) sqlWhere = sqlWhere.Trim();
            string sql = string.Format(@"SELECT * FROM [View_PARTS_SALE] {0} {1}",
                    Utility.IsNullOrEmpty(sqlWhere) ? "" : "where", sqlWhere);
            return this.obuDB.Database.SqlQuery<View_PARTS_SALE>(sql, parameters);
        }

        /// <summary>
        /// Clause for parts sales: a date range on REPORT_DATE and exact matches on IDs. The tag
        /// number uses LIKE, and the amount is compared as quoted text.
        /// </summary>
        public string GetSearhPartsSaleSql(DateTime? FromCreatedDate, DateTime? ToCreatedDate,
            string PartType, string Supplier, string SpecName, string AgentType, string Agent, string Operator, string ObuNo, string Amount)
        {
            List<string> sqlWhere = new List<string>();
            if (FromCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" REPORT_DATE>='{0}' ", FromCreatedDate.Value.ToString("yyyy-MM-dd")));
            }
            if (ToCreatedDate.HasValue)
            {
                sqlWhere.Add(string.Format(" REPORT_DATE<'{0}' ", ToCreatedDate.Value.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!Utility.IsNullOrEmpty(PartType))
            {
                sqlWhere.Add(string.Format(" [PARTS_ID]='{0}' ", EscapeSql(PartType)));
            }
            if (!Utility.IsNullOrEmpty(Supplier))
            {
                sqlWhere.Add(string.Format(" [SUPPLIER_ID]='{0}' ", EscapeSql(Supplier)));
            }
            if (!Utility.IsNullOrEmpty(SpecName))
            {
                sqlWhere.Add(string.Format(" [PARTS_SPEC_ID]='{0}' ", EscapeSql(SpecName)));
            }
            if (!Utility.IsNullOrEmpty(AgentType))
            {
                sqlWhere.Add(string.Format(" [AGENT_TYPE_NO]='{0}' ", EscapeSql(AgentType)));
            }
            if (!Utility.IsNullOrEmpty(Agent))
            {
                sqlWhere.Add(string.Format(" [AGENT_NO]='{0}' ", EscapeSql(Agent)));
            }
            if (!Utility.IsNullOrEmpty(ObuNo))
            {
                sqlWhere.Add(string.Format(" [OBU_NO] like '%{0}%' ", EscapeSql(ObuNo)));
            }
            if (!Utility.IsNullOrEmpty(Amount))
            {
                sqlWhere.Add(string.Format(" [AMOUNT]='{0}'", EscapeSql(Amount)));
            }
            if (!Utility.IsNullOrEmpty(Operator))
            {
                sqlWhere.Add(string.Format(" [CREATED_BY]='{0}'", EscapeSql(Operator)));
            }
            return Utility.ConcatToString(sqlWhere, " and ");

        }
        #endregion



        /// <summary>
        /// Uses a parameterised query and takes the newest registration first. When the tag has no
        /// row, it returns a filled-in entity with the given number, the current time, an empty
        /// previous number and a fixed user number, never null.
        /// </summary>
        public View_OBU_INFO_BY getObuInfoByObu(string obu_no)
        {
            string strSQL = @"SELECT * FROM  View_OBU_INFO_BY " +
            "WHERE OBU_NO=@OBUNO ORDER BY REGISTE_DATE DESC ";
            IEnumerable<View_OBU_INFO_BY> list = obuDB.Database.SqlQuery<View_OBU_INFO_BY>(strSQL, new SqlParameter("@OBUNO", obu_no ?? "")).ToList();
            View_OBU_INFO_BY entity = new View_OBU_INFO_BY();
            if (list != null && list.Count() > 0)
            {
                entity = list.FirstOrDefault();
            }
            else
            {
                entity.OBU_NO = obu_no;
                entity.REGISTE_DATE = DateTime.Now;
                entity.LAST_OBU_NO = "";
                entity.USER_NO = "00000000000000";
            }
            return entity;
        }

        #endregion



        /// <summary>
        /// Looks in the report database for a transformation whose target is this tag and whose
        /// status is not -1, then checks that the primary log of the first such row has RESULT 1
        /// and one of a fixed set of kinds. Only then is the origin number returned; otherwise
        /// null.
        /// </summary>
        public string GetBeaforOldNo(string obuNo)
        {
            string strSql = @"SELECT PRIMARY_OPLOG_ID,ORIGIN_NO FROM ISSUE_RPT.dbo.INTERMEDIATE_TRANSFORMATIONS WHERE TARGET_NO=@OBUNO AND TRANSFORMATION_STATUS !=-1";
            string strWhere = @"SELECT COUNT(1) FROM ISSUE_RPT.dbo.OPERATION_LOGS WHERE ID=@ID AND RESULT=1 AND OPERATION_KIND IN (189,190,191,195,196)";
            SqlParameter[] parameters = { 
            new SqlParameter("@OBUNO",System.Data.SqlDbType.VarChar,20)
            };
            parameters[0].Value = obuNo;
            DatabaseHelper dh = new DatabaseHelper();
            // The first query runs through DatabaseHelper and the check below runs through obuDB.
            // Only the first returned row is used.
            DataTable dt = dh.ExecuteSqlDataSet(strSql, parameters).Tables[0];
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                SqlParameter idpara = new SqlParameter("ID", System.Data.SqlDbType.BigInt);
                idpara.Value = Convert.ToInt64(dt.Rows[0]["PRIMARY_OPLOG_ID"]);
                if (obuDB.Database.SqlQuery<int>(strWhere, idpara).FirstOrDefault() > 0)
                {
                    return dt.Rows[0]["ORIGIN_NO"].ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the serial number of an active (STATUS 1) print log that contains this operation
        /// log, or null when there is none.
        /// </summary>
        public string IsAlreadySerial(long logId)
        {
            string strWhere = @"select SERIAL_NO FROM PRINT_LOG AS A INNER JOIN PRINT_DETAIL AS B ON A.ID=B.SERIAL_ID WHERE B.LOG_ID=@LOGID AND A.STATUS=1";
            SqlParameter para = new SqlParameter("@LOGID", System.Data.SqlDbType.BigInt);
            para.Value = logId;
            return obuDB.Database.SqlQuery<string>(strWhere, para).FirstOrDefault();
        }

        /// <summary>
        /// Calls the stored procedure with the order ID, remark, operator, agent and today's date
        /// as yyyyMMdd, and reads its output RESULT. -2 sets the message that the business log does
        /// not exist. Only a positive result returns true; DBNull or null returns false.
        /// </summary>
        public bool DeleteRepair(int repairOrderId, string remark, string operatorNo, string agentNo, ref string msg)
        {
            string proc = @"PROC_DELETEREPAIR";
            DatabaseHelper dh = new DatabaseHelper();
            SqlParameter[] paras ={
                new SqlParameter("@ID",System.Data.SqlDbType.Int),   
    	        new SqlParameter("@REMARK",System.Data.SqlDbType.NVarChar,500),
                new SqlParameter("@OPERATORNO",System.Data.SqlDbType.Char,6),
                new SqlParameter("@AGENTNO",System.Data.SqlDbType.VarChar,16),
                new SqlParameter("@NOW_DATE",System.Data.SqlDbType.VarChar,16),
                new SqlParameter("@RESULT",System.Data.SqlDbType.Int)                
            };
            paras[0].Value = repairOrderId;
            paras[1].Value = remark;
            paras[2].Value = operatorNo;
            paras[3].Value = agentNo;
            paras[4].Value = DateTime.Now.ToString("yyyyMMdd");
            paras[5].Direction = System.Data.ParameterDirection.Output;
            dh.ExecuteProc(proc, paras);
            msg = "";
            if (paras[5].Value != DBNull.Value && paras[5].Value != null && Convert.ToInt32(paras[5].Value) == -2)
            {
                msg = "业务日志不存在，无法删除！";
            }
            return paras[5].Value != DBNull.Value && paras[5].Value != null && Convert.ToInt32(paras[5].Value) > 0;
        }

        /// <summary>
        /// Starts from active serials that hold this order's logs of one fixed kind, then counts
        /// distinct fund rows on those serials that belong to other orders' logs of the same kind.
        /// More than one returns a message asking to resubmit the serial for the remaining orders;
        /// otherwise it returns empty.
        /// </summary>
        public string GetOtherRepair(int id)
        {
            string strWhere = @"SELECT COUNT(DISTINCT D.FUND_ID) FROM (
SELECT C.LOG_ID,A.ID,C.SERIAL_ID FROM REPAIR_ORDERS AS A 
INNER JOIN OPERATION_CARE_LOGS AS B ON A.ID=B.OPERATION_ID 
INNER JOIN PRINT_DETAIL AS C ON B.ID=C.LOG_ID 
INNER JOIN PRINT_LOG AS D ON C.SERIAL_ID = D.ID
WHERE B.OPERATION_KIND=3004 and A.ID=@ID AND D.STATUS=1) AS A
INNER JOIN PRINT_DETAIL AS B ON A.SERIAL_ID=B.SERIAL_ID
INNER JOIN OPERATION_CARE_LOGS AS C ON B.LOG_ID=C.ID
INNER JOIN FUND_DETAIL AS D ON B.SERIAL_ID=D.SERIAL_ID
WHERE C.OPERATION_KIND=3004 AND C.STATUS=1 AND C.OPERATION_ID<>@ID";
            SqlParameter paras = new SqlParameter("@ID", System.Data.SqlDbType.Int);
            paras.Value = id;
            int idCount = obuDB.Database.SqlQuery<int>(strWhere, paras).FirstOrDefault();
            if (Utility.ToInt(idCount) > 1)
                return " 请重新提交流水单受该影响中未删除的维修单的流水。";
            return "";
        }

        /// <summary>
        /// Same output-parameter handling as DeleteRepair, for a parts sale and its own stored
        /// procedure.
        /// </summary>
        public bool DeleteParts(int id, string remark, string operatorNo, string agentNo, ref string msg)
        {
            string proc = @"PROC_DELETEPARTS";
            DatabaseHelper dh = new DatabaseHelper();
            SqlParameter[] paras ={
                new SqlParameter("@ID",System.Data.SqlDbType.Int),   
    	        new SqlParameter("@REMARK",System.Data.SqlDbType.NVarChar,500),
                new SqlParameter("@OPERATORNO",System.Data.SqlDbType.Char,6),
                new SqlParameter("@AGENTNO",System.Data.SqlDbType.VarChar,16),
                new SqlParameter("@NOW_DATE",System.Data.SqlDbType.VarChar,16),
                new SqlParameter("@RESULT",System.Data.SqlDbType.Int)                
            };
            paras[0].Value = id;
            paras[1].Value = remark;
            paras[2].Value = operatorNo;
            paras[3].Value = agentNo;
            paras[4].Value = DateTime.Now.ToString("yyyyMMdd");
            paras[5].Direction = System.Data.ParameterDirection.Output;
            dh.ExecuteProc(proc, paras);
            msg = "";
            if (paras[5].Value != DBNull.Value && paras[5].Value != null && Convert.ToInt32(paras[5].Value) == -2)
            {
                msg = "业务日志不存在，无法删除！";
            }
            return paras[5].Value != DBNull.Value && paras[5].Value != null && Convert.ToInt32(paras[5].Value) > 0;
        }

        /// <summary>
        /// Parts-sale counterpart of GetOtherRepair, over the two sale log kinds. More than one
        /// fund row tied to other sales on the same active serials returns the resubmit message.
        /// </summary>
        public string GetOtherRarts(int id)
        {
            string strWhere = @"SELECT COUNT(DISTINCT D.FUND_ID) FROM (
SELECT C.LOG_ID,A.ID,C.SERIAL_ID FROM PARTS_SALE AS A 
INNER JOIN OPERATION_CARE_LOGS AS B ON A.ID=B.OPERATION_ID 
INNER JOIN PRINT_DETAIL AS C ON B.ID=C.LOG_ID 
INNER JOIN PRINT_LOG AS D ON C.SERIAL_ID = D.ID
WHERE B.OPERATION_KIND IN (3002,3003) and A.ID=@ID AND D.STATUS=1) AS A
INNER JOIN PRINT_DETAIL AS B ON A.SERIAL_ID=B.SERIAL_ID
INNER JOIN OPERATION_CARE_LOGS AS C ON B.LOG_ID=C.ID
INNER JOIN FUND_DETAIL AS D ON B.SERIAL_ID=D.SERIAL_ID
WHERE C.OPERATION_KIND IN (3002,3003) AND C.STATUS=1 AND C.OPERATION_ID<>@ID";
            SqlParameter paras = new SqlParameter("@ID", System.Data.SqlDbType.Int);
            paras.Value = id;
            int idCount = obuDB.Database.SqlQuery<int>(strWhere, paras).FirstOrDefault();
            if (Utility.ToInt(idCount) > 1)
                return " 请重新提交未受删除影响的剩余元器件销售的流水。";
            return "";
        }

        /// <summary>
        /// True when an active invoice holding this log's active serial also covers more than one
        /// active serial, so removing the log affects other serials on the same invoice.
        /// </summary>
        public bool GetOtherInvoice(long logId)
        {
            string strWhere = @"select COUNT(distinct a.SERIAL_ID) from INVOICE_DETAIL as a
    inner join ( select distinct d.INVOICE_ID from OPERATION_CARE_LOGS as a 
	inner join PRINT_DETAIL as c on c.LOG_ID=a.ID
	inner join PRINT_LOG AS E on c.SERIAL_ID = E.ID
	inner join INVOICE_DETAIL as d on d.SERIAL_ID=c.SERIAL_ID
	INNER JOIN INVOICE_INFO AS F ON D.INVOICE_ID = F.ID 
	where  e.STATUS=1 AND F.STATUS=1 and a.id=@LOG_ID) as b  on a.INVOICE_ID=b.INVOICE_ID 
	inner join PRINT_LOG as c on a.SERIAL_ID=c.ID 
	where c.STATUS=1";
            SqlParameter paras = new SqlParameter("@LOG_ID", System.Data.SqlDbType.BigInt);
            paras.Value = logId;
            return obuDB.Database.SqlQuery<int>(strWhere, paras).FirstOrDefault() > 1;
        }

        /// <summary>
        /// Returns the first log ID of a repair fee, deposit or service fee log for the repair
        /// order. A long default means 0 is returned when none exists.
        /// </summary>
        public long GetOperationIdByRepairId(long id)
        {
            return obuDB.OPERATION_CARE_LOGS.Where(o => o.OPERATION_ID == id && (o.OPERATION_KIND == (int)TransactionType.RepairObu || o.OPERATION_KIND == (int)TransactionType.CollectsDeposit || o.OPERATION_KIND == (int)TransactionType.RepairServiceFee)).Select(o => o.ID).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first spare tape or base sale log ID for the parts sale, and 0 when none
        /// exists.
        /// </summary>
        public long GetOpertionIdByPartsId(long id)
        {
            return obuDB.OPERATION_CARE_LOGS.Where(o => o.OPERATION_ID == id && (o.OPERATION_KIND == (int)TransactionType.IssueSpareTape || o.OPERATION_KIND == (int)TransactionType.IssueBase)).Select(o => o.ID).FirstOrDefault();
        }
    }
}
