namespace OBUCare.Core.Models
{
    /// <summary>
    /// Link row between a transaction serial (PRINT_LOG) and one log row.
    /// </summary>
    public class PRINT_DETAIL
    {
        public long ID { get; set; }
        public long LOG_ID { get; set; }
        public long SERIAL_ID { get; set; }
    }
}
