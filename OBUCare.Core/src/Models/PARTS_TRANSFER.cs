/*
 * Holds a PARTS_TRANSFER row tied to an OWNER and an AGENT_NO. It records a counted part, spec and
 * supplier, a TRANSFER_KIND code, a Status, a Remark and audit fields.
 */
using System;

namespace OBUCare.Core.Models
{
    public class PARTS_TRANSFER
    {
        public int ID { get; set; }
        public string OWNER { get; set; }
        public string AGENT_NO { get; set; }
        public int PARTS_ID { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SUPPLIER_NAME { get; set; }
        public int PARTS_SPEC_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public int PARTS_COUNT { get; set; }
        public DateTime RECORD_DATE { get; set; }
        public int TRANSFER_KIND { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Reversal_ID is a nullable int; View_Parts_Transfer reads it under the same name.
        /// </summary>
        public int? Reversal_ID { get; set; }
        public string Remark { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }
}
