/*
 * Records one FAULT_TYPE code with a remark against a repair order; AutoMapper copies it into
 * RepairOrderFaultViewModel.
 */
namespace OBUCare.Core.Models
{
    public class REPAIR_ORDER_FAULT
    {
        public long ID { get; set; }
        public long REPAIR_ORDER_ID { get; set; }
        public int FAULT_TYPE { get; set; }
        public string REMARK { get; set; }
    }
}
