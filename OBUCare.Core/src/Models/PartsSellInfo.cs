/*
 * Plain data model for one part sale record that pairs each numeric ID property with a text
 * property and gives most properties DisplayName captions.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace OBUCare.Core.Models
{
    public class PartsSellInfo
    {
        public int ID { get; set; }

        [DisplayName("标签号")]
        public string Obu_No { get; set; }

        [DisplayName("发行日期")]
        public string IssueDate { get; set; }

        /// <summary>
        /// PartTypeID, SupplierID and SpecID carry no DisplayName, so only the text properties
        /// beside them get captions.
        /// </summary>
        public int PartTypeID { get; set; }

        [DisplayName("元器件")]
        public string PartType { get; set; }

        public int SupplierID { get; set; }

        [DisplayName("厂商")]
        public string Supplier { get; set; }

        public int SpecID { get; set; }

        [DisplayName("型号")]
        public string Spec { get; set; }

        [DisplayName("价格")]
        public decimal Price { get; set; }

        [DisplayName("备注")]
        public string Comments { get; set; }
    }
}
