namespace OBUCare.Core.Models
{
    /// <summary>
    /// One dictionary entry; DICT_CODE holds the matching enum value as text.
    /// </summary>
    public class DICT_TYPE_VALUE
    {
        public int ID { get; set; }
        public int DICT_TYPE_ID { get; set; }
        public string DICT_CODE { get; set; }
        public string DICT_TITLE { get; set; }
        public int DICT_INDEX { get; set; }
        public int STATUS { get; set; }
        public virtual DICT_TYPE DICT_TYPE { get; set; }
    }
}
