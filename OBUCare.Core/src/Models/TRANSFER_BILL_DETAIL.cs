namespace OBUCare.Core.Models
{
    /// <summary>
    /// One repair order on a hand-over bill; TRANSAFER_BILL_ID is spelt as the column is.
    /// </summary>
    public class TRANSFER_BILL_DETAIL
    {
        public long ID { get; set; }
        public long TRANSAFER_BILL_ID { get; set; }
        public long REPAIR_ORDER_ID { get; set; }
        public string REMARK { get; set; }
    }
}
