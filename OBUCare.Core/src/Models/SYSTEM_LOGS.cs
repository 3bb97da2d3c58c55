/*
 * Exposes only a long ID, so EF maps no other column for this entity.
 */
namespace OBUCare.Core.Models
{
    public class SYSTEM_LOGS
    {
        public long ID { get; set; }
    }
}
