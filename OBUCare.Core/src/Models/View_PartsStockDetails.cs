/*
 * Lists stock rows with part, supplier, spec and operator names in place of ids, keyed on ID by
 * its map. Each row has a count, record date, STATUS and creation date.
 */
using System;

namespace OBUCare.Core.Models
{
    public class View_PartsStockDetails
    {
        public int ID { get; set; }
        public string PARTS_NAME { get; set; }
        public string SUPPLIER_NAME { get; set; }
        public string SPEC_NAME { get; set; }
        public int PARTS_COUNT { get; set; }
        public DateTime RECORD_DATE { get; set; }
        public int STATUS { get; set; }
        public string OPERATOR_NAME { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }
}
