/*
 * Holds one row of imported spreadsheet data for a repaired device: its index, return date,
 * supplier, repair number, tag number, up to twenty fault entries, a supplier decision and a
 * remark. The DisplayName attributes give each column's label, and the indexer reaches the
 * numbered fault fields by number.
 */
using OBUCare.Core.Common;
using System;
using System.ComponentModel;

namespace OBUCare.Web.Models
{
    public class ImportExcelDataViewModel
    {
        [DisplayName("序号")]
        public int Index { get; set; }
        [DisplayName("返回日期")]
        public DateTime? ReturnDate { get; set; }
        [DisplayName("厂商")]
        public string Supplier { get; set; }
        [DisplayName("维修单号")]
        public string RepairNo { get; set; }
        [DisplayName("标签号")]
        public string OBU_NO { get; set; }
        /// <summary>
        /// Gives numbered access to Fault1 through Fault20, so a caller can loop over fault slots
        /// instead of naming each property.
        /// </summary>
        public string this[int faultIndex]
        {
            // Builds the property name from "Fault" plus the index text, so index 3 reads Fault3.
            // Only 1 through 20 match a property declared here. The result is turned into text
            // with ToText.
            get { return Utility.GetValue(this,"Fault"+Utility.ToText(faultIndex)).ToText(); }
            set { Utility.SetValue(this, "Fault" + Utility.ToText(faultIndex), value); }
        }
        /// <summary>
        /// All twenty fault fields share one display label.
        /// </summary>
        [DisplayName("故障点")]
        public string Fault1 { get; set; }
        [DisplayName("故障点")]
        public string Fault2 { get; set; }
        [DisplayName("故障点")]
        public string Fault3 { get; set; }
        [DisplayName("故障点")]
        public string Fault4 { get; set; }
        [DisplayName("故障点")]
        public string Fault5 { get; set; }
        [DisplayName("故障点")]
        public string Fault6 { get; set; }
        [DisplayName("故障点")]
        public string Fault7 { get; set; }
        [DisplayName("故障点")]
        public string Fault8 { get; set; }
        [DisplayName("故障点")]
        public string Fault9 { get; set; }
        [DisplayName("故障点")]
        public string Fault10 { get; set; }
        [DisplayName("故障点")]
        public string Fault11 { get; set; }
        [DisplayName("故障点")]
        public string Fault12 { get; set; }
        [DisplayName("故障点")]
        public string Fault13 { get; set; }
        [DisplayName("故障点")]
        public string Fault14 { get; set; }
        [DisplayName("故障点")]
        public string Fault15 { get; set; }
        [DisplayName("故障点")]
        public string Fault16 { get; set; }
        [DisplayName("故障点")]
        public string Fault17 { get; set; }
        [DisplayName("故障点")]
        public string Fault18 { get; set; }
        [DisplayName("故障点")]
        public string Fault19 { get; set; }
        [DisplayName("故障点")]
        public string Fault20 { get; set; }
        [DisplayName("厂商处理意见")]
        public string DISPOSE_TYPE { get; set; }
        [DisplayName("备注")]
        public string remark { get; set; }
    }
}
