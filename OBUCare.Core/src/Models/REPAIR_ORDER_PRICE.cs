using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// One supplier quote line. The dispose type travels with the object only (set on import,
    /// read when the order is updated); it is no column, since the quotes are also read with SELECT *.
    /// </summary>
    public class REPAIR_ORDER_PRICE
    {
        public long ID { get; set; }
        public long REPAIR_ORDER_ID { get; set; }
        public string OBU_NO { get; set; }
        public string PRICE_FLAG { get; set; }
        public decimal PRICE { get; set; }
        public decimal SUPPLIER_PRICE { get; set; }
        public int SUPPLIER_ID { get; set; }
        public int FAULT_PARTS { get; set; }
        public DateTime BACK_DATE { get; set; }
        public string REMARK { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string MODIFY_BY { get; set; }
        public DateTime MODIFY_DATE { get; set; }
        private DisposeType disposeType;
        public DisposeType getDisposeType()
        {
            return this.disposeType;
        }
        public void setDisposeType(DisposeType t)
        {
            this.disposeType = t;
        }
    }
}
