/*
 * Records an outgoing message's phone number, user name, body and type. REPAIR_ORDER_ID is
 * nullable, so a message need not belong to a repair order; Message_Type and CREATED_DATE may also
 * be null.
 */
using System;

namespace OBUCare.Core.Models
{
    public class SENT_OUT_MESSAGE
    {
        public long ID { get; set; }
        public long? REPAIR_ORDER_ID { get; set; }
        public string TEL_NO { get; set; }
        public string USER_NAME { get; set; }
        public string Message_body { get; set; }
        public int? Message_Type { get; set; }
        public string CREATED_BY { get; set; }
        public DateTime? CREATED_DATE { get; set; }
    }
}
