/*
 * Carries a PARTS_SALE row widened with the vehicle plate, the user, part, agent and operator
 * names, and the agent's type number. Its ids, dates, AMOUNT and STATUS are non-nullable, so each
 * row read must supply all of them.
 */
using System;

namespace OBUCare.Core.Models
{
    public class View_PARTS_SALE
    {
        public long ID { get; set; }
        public string OBU_NO { get; set; }
        public string VEHICLE_PLATE_NO { get; set; }
        public DateTime OBU_REGISTE_DATE { get; set; }
        public string USER_NO { get; set; }
        public string USER_NAME { get; set; }
        public int PARTS_ID { get; set; }
        public string PARTS_NAME { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SUPPLIER_NAME { get; set; }
        public int PARTS_SPEC_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public string AGENT_NO { get; set; }
        public string AGENT_NAME { get; set; }
        /// <summary>
        /// AGENT_TYPE_NO is text, as it is in View_Transaction_Serial_Info.
        /// </summary>
        public string AGENT_TYPE_NO { get; set; }
        public decimal AMOUNT { get; set; }
        public DateTime REPORT_DATE { get; set; }
        public int STATUS { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string Modify_by { get; set; }
        public string OPERATOR_NAME { get; set; }
        public DateTime Modify_date { get; set; }
        public string REMARK { get; set; }
    }
}
