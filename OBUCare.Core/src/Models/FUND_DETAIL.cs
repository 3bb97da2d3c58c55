/*
 * Entity row pairing a fund ID with a serial ID, plus a virtual FUND_INFO navigation.
 */
namespace OBUCare.Core.Models
{
    public class FUND_DETAIL
    {
        public long ID { get; set; }
        public long FUND_ID { get; set; }
        public long SERIAL_ID { get; set; }
        public virtual FUND_INFO FUND_INFO { get; set; }
    }
}
