/*
 * Describes an OBU with OBU_NO and LAST_OBU_NO, the user, the vehicle plate and class, spec and
 * supplier, and a nullable REGISTE_DATE.
 */
using System;

namespace OBUCare.Core.Models
{
    public class View_OBU_Info
    {
        public string SPEC_NAME { get; set; }
        public string SUPPLIER { get; set; }
        public string SUPPLIER_ShortName { get; set; }
        public int? SUPPLIERS_ID { get; set; }
        public int? SPEC_ID { get; set; }
        public string VEHICLE_PLATE_NO { get; set; }
        public string OBU_NO { get; set; }
        public string LAST_OBU_NO { get; set; }
        public string USER_NO { get; set; }
        /// <summary>
        /// VEHICLE_CLASS is a non-nullable short here, so every row read into this type needs a
        /// value in that column.
        /// </summary>
        public short VEHICLE_CLASS { get; set; }
        public string VEHICLE_CLASS_NAME { get; set; }
        public string USER_NAME { get; set; }
        public DateTime? REGISTE_DATE { get; set; }
    }
}
