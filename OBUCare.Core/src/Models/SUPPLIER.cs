/*
 * Holds a supplier's int ID with its NAME and SHORTNAME texts.
 */
namespace OBUCare.Core.Models
{
    public class SUPPLIER
    {
        public int ID { get; set; }
        public string NAME { get; set; }
        public string SHORTNAME { get; set; }
    }
}
