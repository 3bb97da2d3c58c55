using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// Chinese name of an enum member. Nothing reads it: display texts come from DICT_TYPE_VALUE.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueNameAttribute : Attribute
    {
        public ValueNameAttribute(string name)
        {
        }
    }
}
