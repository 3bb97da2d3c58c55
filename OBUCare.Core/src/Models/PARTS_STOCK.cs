/*
 * Holds parts stock rows per OWNER, with part, supplier and spec ids beside their names, a count,
 * a record date and audit fields.
 */
using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// One stock movement (PARTS_COUNT is negative for an outflow).
    /// </summary>
    public class PARTS_STOCK
    {
        public int ID { get; set; }
        public string OWNER { get; set; }
        public int PARTS_ID { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SUPPLIER_NAME { get; set; }
        public int PARTS_SPEC_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public int PARTS_COUNT { get; set; }
        public DateTime RECORD_DATE { get; set; }
        public int status { get; set; }
        /// <summary>
        /// TransferID and In_Stock_ID are both nullable ints, so a row may refer to either, both or
        /// neither.
        /// </summary>
        public int? TransferID { get; set; }
        public int? In_Stock_ID { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }
}
