using System;

namespace OBUCare.Core.Models
{
    /// <summary>
    /// Row of the hand-over bill view. ConfirmShowTime and DeleteVisable are display flags set by
    /// the list page ("inline"/"none"); being read-only they are no columns.
    /// </summary>
    public class View_TRANSFER_BILL_Info
    {
        public long ID { get; set; }
        public string TRANSFER_BILL_NO { get; set; }
        public int? TRANSFER_TYPE { get; set; }
        public string TRANSFER_TYPE_Title { get; set; }
        public int STATUS { get; set; }
        public DateTime CREATED_DATE { get; set; }
        private string confirmShowTime;
        public string ConfirmShowTime { get { return this.confirmShowTime; } }
        public void setConfirmShowTime(string v)
        {
            this.confirmShowTime = v;
        }
        private string deleteVisable;
        public string DeleteVisable { get { return this.deleteVisable; } }
        public void setDeleteVisable(string v)
        {
            this.deleteVisable = v;
        }
    }
}
