using System.ComponentModel;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// One contract line; each DisplayName is the caption grids and exports show, so editing one
    /// changes that output. START_NO and END_NO are strings, so comparing them orders by text: "9"
    /// sorts after "10" unless both are the same length.
    /// </summary>
    public class View_Contract_Details
    {

        /// <summary>
        /// 编号
        /// </summary>
        [DisplayName("编号")]
        public int ID { get; set; }

        /// <summary>
        /// 起始号
        /// </summary>
        [DisplayName("起始号")]
        public string START_NO { get; set; }

        /// <summary>
        /// 终止号
        /// </summary>
        [DisplayName("终止号")]
        public string END_NO { get; set; }

        /// <summary>
        /// 产品型号
        /// </summary>
        [DisplayName("型号名称")]
        public string SPEC_NAME { get; set; }

        /// <summary>
        /// 硬件版本
        /// </summary>
        [DisplayName("硬件版本")]
        public string HARD_VERSION { get; set; }

        /// <summary>
        /// 软件版本
        /// </summary>
        [DisplayName("软件版本")]
        public string SOFT_VERSION { get; set; }

        /// <summary>
        /// 密钥版本
        /// </summary>
        [DisplayName("密钥版本")]
        public string KEY_VERSION { get; set; }

        /// <summary>
        /// 厂商编号
        /// </summary>
        [DisplayName("厂商编号")]
        public int SUPPLIER_ID { get; set; }

        /// <summary>
        /// 厂商名称
        /// </summary>
        [DisplayName("厂商")]
        public string SUPPLIER_Name { get; set; }

    }
}
