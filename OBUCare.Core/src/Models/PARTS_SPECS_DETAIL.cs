namespace OBUCare.Core.Models
{
    /// <summary>
    /// A range of tag numbers (numeric text) that carries one part model.
    /// </summary>
    public class PARTS_SPECS_DETAIL
    {
        public int ID { get; set; }
        public int PARTS_SPEC_ID { get; set; }
        public string START_NO { get; set; }
        public string END_NO { get; set; }
        public int STATUS { get; set; }
    }
}
