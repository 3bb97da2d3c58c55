/*
 * Describes a part type: its name, PRICE and SUPPLIER_PRICE as decimals, an ALLOWED_ISSUE flag and
 * an int STATUS.
 */
namespace OBUCare.Core.Models
{
    public class PARTS_TYPE
    {
        public int ID { get; set; }
        public string PARTS_NAME { get; set; }
        public decimal PRICE { get; set; }
        public decimal SUPPLIER_PRICE { get; set; }
        public bool ALLOWED_ISSUE { get; set; }
        public int STATUS { get; set; }
    }
}
