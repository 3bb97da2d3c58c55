/*
 * Records an AMOUNT adjustment of a given ADJUST_TYPE against one repair order, with a comment and
 * audit fields.
 */
using System;

namespace OBUCare.Core.Models
{
    public class REPAIR_ORDER_ADJUST
    {
        public long ID { get; set; }
        public long REPAIR_ORDER_ID { get; set; }
        public int ADJUST_TYPE { get; set; }
        public decimal AMOUNT { get; set; }
        public string COMMENT { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string MODIFY_BY { get; set; }
        public DateTime MODIFY_DATE { get; set; }
        /// <summary>
        /// Because it is virtual, this navigation can be lazy-loaded by an EF proxy on first
        /// access, but only while its context is still open.
        /// </summary>
        public virtual REPAIR_ORDERS REPAIR_ORDERS { get; set; }
    }
}
