/*
 * Looks up reference data through two Entity Framework contexts, OBU_CAREContext and
 * ISSUE_RPTContext, and holds constants for dictionary type codes and for row and column positions
 * in a batch repair Excel sheet. Dictionary values, suppliers, parts specs and parts types come
 * from obuDB; agents and operators are passed through to issDB. Both contexts are created with the
 * instance and shared by every call until Dispose releases them. Several methods return queries
 * that only run when enumerated, so callers must consume them before disposing the instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using OBUCare.Core.DataAccess;
using OBUCare.Core.Models;
using OBUCare.Core.Common;
namespace OBUCare.Core.BL
{
    /// <summary>
    /// Each instance owns one context of each kind; a DbContext is not thread-safe, so an instance
    /// should not be shared across threads.
    /// </summary>
    public class ConfigMgr : IDisposable
    {
        /// <summary>
        /// The tbl* strings are used as DICT_TYPE.TYPE_CODE values: GetTypeValue&lt;T&gt; passes
        /// its tblName argument straight through as the type code.
        /// </summary>
        public const string tblRepairOrderStatus = "RepairOrderStatus";
        public const string tblTransferBillStatus = "TransferBillStatus";
        public const string tblTransferBillType = "TransferBillType";
        public const string tblRepairType = "RepairType";
        public const string tblFundType = "FundType";
        /// <summary>
        /// 全民付支票标记, 页面需用到，请勿更改
        /// </summary>
        public const string tblFundType_Check = "1";
        /// <summary>
        /// POS机标记, 页面需用到，请勿更改
        /// </summary>
        public const string tblFundType_Pos = "3";
        public const string tblFaultType = "FaultType";
        public const string tblFaultType_Other = "6";
        public const string tblTransactionType = "TransactionType";
        public const string tblAdjustType = "AdjustType";
        public const string tblInvoiceType = "InvoiceType";
        public const string tblDisposeType = "DisposeType";
        public const string tblConfirmRepaired = "ConfirmRepaired";
        /// <summary>
        /// 序号
        /// </summary>
        public const int SerialNoIndex = 0;
        /// <summary>
        /// 故障类型的起始列
        /// </summary>
        public const int startFaultIndex = 3;
        /// <summary>
        /// 故障类型的结束列
        /// </summary>
        public const int endFaultIndex = 17;
        /// <summary>
        /// 故障类型的行
        /// </summary>
        public const int faultNameRowIndex = 3;
        /// <summary>
        /// 产品处理代码
        /// </summary>
        public const int DISPOSE_TYPEIndex = 19;
        /// <summary>
        /// 是否维修
        /// </summary>
        public const int IsRepaired = 20;
        /// <summary>
        /// 备注
        /// </summary>
        public const int reMarkIndex = 21;
        /// <summary>
        /// 受理编号
        /// </summary>
        public const int repairNoIndex = 1;
        /// <summary>
        /// 车载机编号
        /// </summary>
        public const int OBUIndex = 2;
        /// <summary>
        /// 批量维修登记Excel数据起始行
        /// </summary>
        public const int startRowIndex = 4;
        /// <summary>
        /// 价格标识－无效
        /// </summary>
        public const string PriceFlag_Invalid = "0";
        /// <summary>
        /// 其他配件的索引
        /// </summary>
        public const int OtherPartIndex = 17;
        /// <summary>
        /// 其他配件的名字
        /// </summary>
        public const string OtherPartName = "其它";
        /// <summary>
        /// 其他配件的价格
        /// </summary>
        public readonly static decimal OtherPartCost = 20;
        public const string RepairGroupNo = "11010001";
        public const int PartSpareTapeID = 16;
        /// <summary>
        /// 批量维修登记配件索引
        /// </summary>
        public const int PartBaseID = 17;
        /// <summary>
        /// 一口价维修: PRICE is the customer's fee, SUPPLIER_PRICE the supplier's
        /// </summary>
        public const int PartOneRepairID = 18;
        public const string Parts_Supplier = "Supplier";
        public const string Parts_SpecName = "SpecName";
        public const string Parts_RecordDate = "RecordDate";
        public const string Parts_Amount = "Amount";
        /// <summary>
        /// 是否费用在维修中心
        /// </summary>
        public const string Parts_ObjectInfo = "objectInfo";
        /// <summary>
        /// Both contexts are created when the instance is constructed and live until Dispose; every
        /// query method below goes through one of them.
        /// </summary>
        OBU_CAREContext obuDB = new OBU_CAREContext();
        ISSUE_RPTContext issDB = new ISSUE_RPTContext();
        /// <summary>
        /// 供应商索引
        /// </summary>
        public readonly static KeyValuePair<int, int> SupplierIndex = new KeyValuePair<int, int>(1, 1);
        /// <summary>
        /// 部件发出时间索引
        /// </summary>
        public readonly static KeyValuePair<int, int> ReturnDateIndex = new KeyValuePair<int, int>(1, IsRepaired);
        public AgentInfo GetCenterAgentNo()
        {
            // Passed straight through to issDB.
            return issDB.GetCenterAgentNo();
        }

        /// <summary>
        /// 获取类型值
        /// </summary>
        /// <param name="typeCode"></param>
        /// <param name="valueCode"></param>
        /// <returns></returns>
        public DICT_TYPE_VALUE GetTypeValue(string typeCode, string valueCode)
        {
            // Include loads each value's DICT_TYPE in the same query. Unlike GetTypeValues, this
            // does not filter on STATUS, so a value that is not Normal is still returned. If
            // several rows match, FirstOrDefault picks one with no defined order; if none match it
            // returns null.
            var value = obuDB.DICT_TYPE_VALUE.Include("DICT_TYPE").Where(v => v.DICT_TYPE.TYPE_CODE == typeCode && v.DICT_CODE == valueCode);
            return value.FirstOrDefault();
        }

        public DICT_TYPE_VALUE GetTypeValue(int id)
        {
            // Find looks up the primary key, checking entities the context already tracks before
            // querying; it returns null when the id does not exist.
            return obuDB.DICT_TYPE_VALUE.Find(id);
        }

        /// <summary>
        /// 获取类型值列表
        /// </summary>
        /// <param name="typeCode"></param>
        /// <returns></returns>
        public IEnumerable<DICT_TYPE_VALUE> GetTypeValues(string typeCode)
        {
            // An unknown typeCode yields null rather than an empty list, so callers must
            // null-check. A known type with no Normal values yields an empty list.
            var type = obuDB.DICT_TYPE.FirstOrDefault(t => t.TYPE_CODE.Equals(typeCode));
            if (type == null) return null;
            var values = obuDB.DICT_TYPE_VALUE.Where(v => v.DICT_TYPE_ID == type.ID && v.STATUS == (int)DictTypeStatus.Normal);
            // ToList runs the query now, so the returned list can still be used after this
            // instance is disposed.
            return values.ToList();
        }

        public DICT_TYPE_VALUE GetTypeValue<T>(T enumValue, string tblName) where T : struct
        {
            // The enum is converted to its numeric value and then to text through Utility, and
            // that text is matched against DICT_CODE under the type code tblName, for example one
            // of the tbl* constants.
            var valueCode = Utility.ToText(Utility.ToInt(enumValue));
            return GetTypeValue(tblName, valueCode);
        }

        /// <summary>
        /// 加载数据源
        /// </summary>
        /// <returns>数据源列表</returns>
        public IEnumerable<SUPPLIER> GetSuppliers()
        {
            // Returns the DbSet itself, with no filter. Enumerating it loads every supplier, and
            // that must happen before Dispose.
            return obuDB.SUPPLIERS;
        }

        /// <summary>
        /// 按ID获取供应商
        /// </summary>
        /// <param name="id">供应商ID</param>
        /// <returns>供应商</returns>
        public SUPPLIER GetSupplier(int id)
        {
            return obuDB.SUPPLIERS.Find(id);
        }

        /// <summary>
        /// 获取中心列表
        /// </summary>
        /// <param name="agentNo">中心编号</param>
        /// <returns>中心列表</returns>
        public IList<AgentInfo> GetAgents(string agentNo)
        {
            return issDB.GetAgents(agentNo);
        }
        /// <summary>
        /// 获取中心类型列表
        /// </summary>
        /// <param name="agentNo">中心编号</param>
        /// <returns>中心类型列表</returns>
        public IList<ValueText> GetAgentTypes(string agentNo)
        {
            return issDB.GetAgentTypes(agentNo);
        }
        /// <summary>
        /// 加载操作员的数据源
        /// </summary>
        
        /// <returns>数据源列表</returns>
        public IEnumerable<OPERATOR> GetOPERATORS()
        {
            return issDB.GetOPERATORS();
        }

        /// <summary>
        /// 加载指定中心操作员的数据源
        /// </summary>
        /// <param name="AgentNo">中心编号</param>
        /// <returns>数据源列表</returns>
        public IEnumerable<OPERATOR> GetOPERATORSByAgentNo(string AgentNo)
        {
            return issDB.GetOPERATORSByAgentNo(AgentNo);
        }

        /// <summary>
        /// 获取配件型号
        /// </summary>
        /// <returns>配件型号列表</returns>
        public IEnumerable<PARTS_SPECS> GetPartsSpecs()
        {
            // Deferred query restricted to specs whose STATUS is Normal; the query runs only when
            // the result is enumerated.
            var specs = obuDB.PARTS_SPECS.Where(s=>s.STATUS==(int)DictTypeStatus.Normal);
            return specs;
        }
        /// <summary>
        /// 获取配件型号
        /// </summary>
        /// <param name="supplierID">供应商ID</param>
        /// <returns>配件型号列表</returns>
        public IEnumerable<PARTS_SPECS> GetPartsSpecs(int supplierID)
        {
            var specs = obuDB.PARTS_SPECS.Where(s => s.STATUS == (int)DictTypeStatus.Normal && s.SUPPLIER_ID == supplierID);
            return specs;
        }
        /// <summary>
        /// 获取配件型号
        /// </summary>
        /// <param name="supplierID">供应商ID</param>
        /// <param name="partsType"></param>
        /// <returns>配件型号列表</returns>
        public IEnumerable<PARTS_SPECS> GetPartsSpecs(int supplierID, int partsType)
        {
            // A spec is returned only when it is Normal and matches both the supplier and the
            // parts type.
            var specs = obuDB.PARTS_SPECS.Where(s => s.STATUS == (int)DictTypeStatus.Normal
                && s.SUPPLIER_ID == supplierID
                && s.PARTS_ID == partsType);
            return specs;
        }

        /// <summary>
        /// 按ID获取配件型号
        /// </summary>
        /// <param name="id">配件型号ID</param>
        /// <returns>配件型号</returns>
        public PARTS_SPECS GetPartsSpec(int id)
        {
            // This lookup has no status filter, so a spec that is not Normal is still found by id.
            return obuDB.PARTS_SPECS.Find(id);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // After both contexts are disposed, any deferred sequence already returned by this
            // instance can no longer be enumerated.
            obuDB.Dispose();
            issDB.Dispose();
        }

        /// <summary>
        /// 获取配件类型
        /// </summary>
        /// <returns>配件类型列表</returns>
        public IEnumerable<PARTS_TYPE> GetPartsType()
        {
            // Returns every parts type, with no status filter, as a deferred DbSet.
            return obuDB.PARTS_TYPE;
        }


        public SUPPLIER GetSupplierByName(string name)
        {
            var db = obuDB.SUPPLIERS;
            // The exact full NAME is tried first. A second query on SHORTNAME runs only if no full
            // name matches. If neither matches, the method returns null.
            var supplier = db.Where(s => s.NAME.Equals(name)).FirstOrDefault();
            if (supplier == null)
            {
                supplier = db.Where(s => s.SHORTNAME.Equals(name)).FirstOrDefault();
            }
            return supplier;
        }
    }
}
