/*
 * Plain data holder for one operator's access to a module: module name, optional parent, index,
 * level, right value and URI, with no logic.
 */
namespace OBUCare.Core.Models
{
    using System;
    
    public class Operator_FunctionInfo
    {
        public string OPERATOR_NO { get; set; }
        public string MODULE_NAME { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no parent id.
        /// </summary>
        public Nullable<int> PARENT_ID { get; set; }
        public short MODULE_INDEX { get; set; }
        public short MODULE_LEVEL { get; set; }
        public short MODULE_RIGHT { get; set; }
        public string MODULE_URI { get; set; }
        public string URI_MESSAGE { get; set; }
        public int ID { get; set; }
    }
}
