/*
 * Data-only row of contract details: a start and end number, model name, hardware, software and
 * key versions, and supplier id and name, each labeled through a System.ComponentModel DisplayName
 * attribute.
 */
using System.ComponentModel;
namespace OBUCare.Core.Models
{
    public class View_Contract_Details_ALL
    {
        [DisplayName("编号")]
        public int ID { get; set; }
        [DisplayName("起始号")]
        public string START_NO { get; set; }
        [DisplayName("终止号")]
        public string END_NO { get; set; }
        [DisplayName("型号名称")]
        public string SPEC_NAME { get; set; }
        [DisplayName("硬件版本")]
        public string HARD_VERSION { get; set; }
        [DisplayName("软件版本")]
        public string SOFT_VERSION { get; set; }

        [DisplayName("密钥版本")]
        public string KEY_VERSION { get; set; }
        /// <summary>
        /// A plain int, so an instance whose supplier is never set reads 0 here rather than null.
        /// </summary>
        [DisplayName("厂商编号")]
        public int SUPPLIER_ID { get; set; }

        [DisplayName("厂商")]
        public string SUPPLIER_Name { get; set; }


    }
}
