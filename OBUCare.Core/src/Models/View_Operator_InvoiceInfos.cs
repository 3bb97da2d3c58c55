/*
 * Every number here is nullable: FUND_AMOUNT, and a count with an amount for invoices overall and
 * for Statetax, Localtax and Receipttax. LINQ's Sum over int? or decimal? skips nulls, so a row
 * with a null count adds nothing instead of failing.
 */
using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// Fees and invoices per day, agent, operator and fee type.
    /// </summary>
    public class View_Operator_InvoiceInfos
    {
        public string AGENT_NO { get; set; }
        public string AGENT_NAME { get; set; }
        public string OPERATOR_NAME { get; set; }
        public DateTime? RECORD_TIME { get; set; }
        public string FeeType { get; set; }
        public decimal? FUND_AMOUNT { get; set; }
        public string INVOICE_TYPE { get; set; }
        public int? InvoiceCount { get; set; }
        public decimal? Amount { get; set; }
        public int? StatetaxCount { get; set; }
        public decimal? StatetaxAmount { get; set; }
        public int? LocaltaxCount { get; set; }
        public decimal? LocaltaxAmount { get; set; }
        public int? ReceipttaxCount { get; set; }
        public decimal? ReceipttaxAmount { get; set; }
    }
}
