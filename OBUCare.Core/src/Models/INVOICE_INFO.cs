/*
 * Property holder with no behaviour; INVOICE_INFOMap keys it on ID and maps the rest by
 * convention.
 */
namespace OBUCare.Core.Models
{
    public class INVOICE_INFO
    {
        public long ID { get; set; }
        public int? INVOICE_TYPE { get; set; }
        public string INVOICE_NO { get; set; }
        public decimal? AMOUNT { get; set; }
        public string CREATED_BY { get; set; }
    }
}
