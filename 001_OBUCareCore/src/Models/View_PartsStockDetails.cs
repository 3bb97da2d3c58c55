using System;

namespace OBUCare.Core.Models
{
    public class View_PartsStockDetails
    {
        public int ID { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }
}
