/*
 * Reads PARTS_TRANSFER rows widened with names. OwnerNo, Owner and OwnerTypeNo sit with the owner
 * side, AgentName and AgentTypeNo with AGENT_NO, alongside PARTS_NAME and OPERATOR_NAME.
 */
using System;

namespace OBUCare.Core.Models
{
    public class View_Parts_Transfer
    {
        public int ID { get; set; }
        public string OwnerNo { get; set; }
        public string Owner { get; set; }
        public string OwnerTypeNo { get; set; }
        public string AGENT_NO { get; set; }
        public string AgentName { get; set; }
        public string AgentTypeNo { get; set; }
        public int PARTS_ID { get; set; }
        public string PARTS_NAME { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SUPPLIER_NAME { get; set; }
        public int PARTS_SPEC_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public int PARTS_COUNT { get; set; }
        public DateTime RECORD_DATE { get; set; }
        public int TRANSFER_KIND { get; set; }
        public string CREATED_BY { get; set; }
        public string OPERATOR_NAME { get; set; }
        public DateTime CREATED_DATE { get; set; }
        /// <summary>
        /// STATUS is upper case here, unlike PARTS_TRANSFER.Status, because each property name must
        /// match its view column.
        /// </summary>
        public int STATUS { get; set; }
        public int? Reversal_ID { get; set; }
    }
}
