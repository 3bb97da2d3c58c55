/*
 * Exposes only a long ID, so EF reads and writes no other column for this entity.
 */
namespace OBUCare.Core.Models
{
    public class RECEIVED_MESSAGE
    {
        public long ID { get; set; }
    }
}
