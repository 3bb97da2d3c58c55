using System.Collections.Generic;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// One payment; FUND_FROM is a FundType dictionary code.
    /// </summary>
    public class FUND_INFO
    {
        public long ID { get; set; }
        public int FUND_FROM { get; set; }
        public decimal AMOUNT { get; set; }
        public string REMARK { get; set; }
        public virtual ICollection<FUND_DETAIL> FUND_DETAIL { get; set; }
    }
}
