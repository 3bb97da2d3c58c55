namespace OBUCare.Core.Models
{
    /// <summary>
    /// Parts on hand per owner, part, model and supplier. The view has no real ID (the parts page
    /// numbers the rows after loading), so the key is the four identifying columns.
    /// </summary>
    public class View_PartsStock
    {
        public int ID { get; set; }
        public string Owner { get; set; }
        public int PARTS_ID { get; set; }
        public int SUPPLIER_ID { get; set; }
        public string SUPPLIER_NAME { get; set; }
        public int PARTS_SPEC_ID { get; set; }
        public string SPEC_NAME { get; set; }
        public string PARTS_NAME { get; set; }
        public int PARTS_COUNT { get; set; }
    }
}
