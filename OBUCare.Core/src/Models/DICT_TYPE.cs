/*
 * Property holder with no behaviour; DICT_TYPE_VALUEMap makes each DICT_TYPE_VALUE require one of
 * these through DICT_TYPE_ID.
 */
namespace OBUCare.Core.Models
{
    public class DICT_TYPE
    {
        public int ID { get; set; }
        public string TYPE_NAME { get; set; }
        public bool IS_EDITED { get; set; }
        public string TYPE_CODE { get; set; }
        public int DICT_INDEX { get; set; }
        public string REMARK { get; set; }
    }
}
