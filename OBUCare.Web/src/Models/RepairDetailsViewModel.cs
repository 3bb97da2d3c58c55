/*
 * View model that bundles tracking entries, received OBU information, a fault remark and an
 * optional back date for one repair's details.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using OBUCare.Core.Models;

using OBUCare.Core.Common;
namespace OBUCare.Web.Models
{
    public class RepairDetailsViewModel
    {
       private  IList<REPAIR_ORDER_TRACKING> orderTracking;
       private  UserReceiveObuInfo obuInfo;
       private string repairFaultRemark;
       /// <summary>
       /// Nullable, so null means no back date was set.
       /// </summary>
       private DateTime? backDate;
       /// <summary>
       /// The list reference is stored as given, not copied, so holders of the same list see each
       /// other's changes.
       /// </summary>
       public  IList<REPAIR_ORDER_TRACKING> OrderTracking{
            get {
                return orderTracking;
            }
            set {
              orderTracking =value;
            }
        }
        public UserReceiveObuInfo ObuInfo{
            get{return obuInfo;}
            set{obuInfo=value;}
        }
        public string RepairFaultRemark{
            get{return repairFaultRemark;}
            set{repairFaultRemark=value;}
        }
        public DateTime? BackDate {
            get {
                return backDate;
            }
            set {
             backDate=value;
            }
        }
    }
   
}
