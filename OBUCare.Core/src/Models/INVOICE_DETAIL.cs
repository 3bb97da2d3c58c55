/*
 * Entity row of three long values: its ID, an invoice ID and a serial ID.
 */
namespace OBUCare.Core.Models
{
    public class INVOICE_DETAIL
    {
        public long ID { get; set; }
        public long INVOICE_ID { get; set; }
        public long SERIAL_ID { get; set; }
    }
}
