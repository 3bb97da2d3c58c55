/*
 * Pairs a repair order price record with a parts type record in one view model. Both are plain
 * get/set properties with no validation or defaults, so either can be null.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

using OBUCare.Core.Common;
using OBUCare.Core.Models;
using OBUCare.Core;
using OBUCare.Web.Infrastructure;

namespace OBUCare.Web.Models
{
    public class RepairFeeModel
    {
        private REPAIR_ORDER_PRICE repairPrice;

        public REPAIR_ORDER_PRICE RepairPrice
        {
            get { return repairPrice; }
            set { repairPrice = value; }
        }

        private PARTS_TYPE partsType;

        public PARTS_TYPE PartsType
        {
            get { return partsType; }
            set { partsType = value; }
        }
    }
}
