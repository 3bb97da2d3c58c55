using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// A tag with the tag it replaced and its registration date.
    /// </summary>
    public class View_OBU_INFO_BY
    {
        public string OBU_NO { get; set; }
        public string LAST_OBU_NO { get; set; }
        public string USER_NO { get; set; }
        public DateTime? REGISTE_DATE { get; set; }
    }
}
