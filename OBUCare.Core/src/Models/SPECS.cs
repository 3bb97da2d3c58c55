/*
 * Holds a spec's int ID and its SPEC_NAME text.
 */
namespace OBUCare.Core.Models
{
    public class SPECS
    {
        public int ID { get; set; }
        public string SPEC_NAME { get; set; }
    }
}
