namespace OBUCare.Core.Models
{
    public class View_Invoice_Info
    {
        public long ID { get; set; }
    }
}
