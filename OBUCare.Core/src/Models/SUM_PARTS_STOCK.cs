/*
 * Holds one record of twelve values, each kept in a private field behind a public property. Every
 * getter returns its field and every setter overwrites it, with no checks or conversion. No member
 * calls another and none is derived from another, so whatever fills an instance decides every
 * value it carries.
 */
using System;

namespace OBUCare.Core.Models
{
    public class SUM_PARTS_STOCK
    {
        private long id;
        public long ID {
            get {
                return this.id;
            }
            set {
                this.id = value;
            }
        }
        /// <summary>
        /// If never set, this keeps DateTime's default, DateTime.MinValue, rather than the current
        /// time.
        /// </summary>
        private System.DateTime sumDate;
        public System.DateTime SUM_DATE {
            get {
                return this.sumDate;
            }
            set {
                this.sumDate = value;
            }
        }
        /// <summary>
        /// Unset string fields stay null rather than empty, so readers of the four name and number
        /// strings must allow for null.
        /// </summary>
        private string agentNo;
        public string AGENT_NO {
            get {
                return this.agentNo;
            }
            set {
                this.agentNo = value;
            }
        }
        private string agentName;
        public string AGENT_NAME {
            get {
                return this.agentName;
            }
            set {
                this.agentName = value;
            }
        }
        private int partsId;
        public int PARTS_ID {
            get {
                return this.partsId;
            }
            set {
                this.partsId = value;
            }
        }
        private string partsName;
        public string PARTS_NAME {
            get {
                return this.partsName;
            }
            set {
                this.partsName = value;
            }
        }
        private int supplierId;
        public int SUPPLIER_ID {
            get {
                return this.supplierId;
            }
            set {
                this.supplierId = value;
            }
        }
        private string supplierName;
        public string SUPPLIER_NAME {
            get {
                return this.supplierName;
            }
            set {
                this.supplierName = value;
            }
        }
        private int inStock;
        public int INSTOCK {
            get {
                return this.inStock;
            }
            set {
                this.inStock = value;
            }
        }
        private int outStock;
        public int OUTSTOCK {
            get {
                return this.outStock;
            }
            set {
                this.outStock = value;
            }
        }
        /// <summary>
        /// Nothing ties this to INSTOCK and OUTSTOCK: with INSTOCK 10 and OUTSTOCK 3, CURRENT_STOCK
        /// stays 0 until it is assigned, so any relation among the three is up to the code that
        /// sets them.
        /// </summary>
        private int currentStock;
        public int CURRENT_STOCK {
            get {
                return this.currentStock;
            }
            set {
                this.currentStock = value;
            }
        }
        /// <summary>
        /// Like the other counts, TOTAL starts at 0 and takes negative values as readily as
        /// positive ones.
        /// </summary>
        private int total;
        public int TOTAL {
            get {
                return this.total;
            }
            set {
                this.total = value;
            }
        }
    }
}
