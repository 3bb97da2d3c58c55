/*
 * Holds a repair type's int ID and TITLE text, with an int STATUS and creation and modification
 * audit fields.
 */
using System;

namespace OBUCare.Core.Models
{
    public class REPAIR_TYPE
    {
        public int ID { get; set; }
        public string TITLE { get; set; }
        public int STATUS { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string MODIFY_BY { get; set; }
        public DateTime MODIFY_DATE { get; set; }
    }
}
