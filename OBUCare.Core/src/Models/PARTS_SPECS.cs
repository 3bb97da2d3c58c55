/*
 * Links a SPEC_NAME to a part and a supplier by their ids, with an int STATUS.
 */
namespace OBUCare.Core.Models
{
    public class PARTS_SPECS
    {
        public int ID { get; set; }
        public int PARTS_ID { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public int STATUS { get; set; }
    }
}
