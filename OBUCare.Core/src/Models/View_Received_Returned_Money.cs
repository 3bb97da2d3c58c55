using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// Money received and returned per day, agent and operator; from_N is the amount of fund source N.
    /// </summary>
    public class View_Received_Returned_Money
    {
        public string AGENT_NO { get; set; }
        public string AGENT_NAME { get; set; }
        public string OPERATOR_NAME { get; set; }
        public DateTime? RECORD_TIME { get; set; }
        public decimal? from_0 { get; set; }
        public decimal? from_1 { get; set; }
        public decimal? from_2 { get; set; }
        public decimal? from_3 { get; set; }
        public decimal? from_4 { get; set; }
        public decimal? from_5 { get; set; }
        public decimal? from_10 { get; set; }
        public decimal? AmountAll { get; set; }
        public decimal? ReturnedAmount { get; set; }
        public decimal? ReturnToFinance { get; set; }
        public decimal? ReturnedAllAmount { get; set; }
    }
}
