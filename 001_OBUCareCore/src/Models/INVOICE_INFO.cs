namespace OBUCare.Core.Models
{
    public class INVOICE_INFO
    {
        public long ID { get; set; }
    }
}
