/*
 * Two report row models whose DisplayName attributes give the column headings.
 * RepairDailyViewModel holds one row of money amounts for a date, hall and operator, and derives
 * its total from them. PartSaleCollect holds counts and charges for backing tape and bases per
 * hall, maker and model. Neither type has logic beyond that derived total.
 */
using AutoMapper;
using AutoMapper.Mappers;
using OBUCare.Core;
using OBUCare.Core.Interface;
using OBUCare.Core.Utility;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Security;

namespace OBUCare.Web.Models
{
    /// <summary>
    /// All amounts are decimal, and the headings mark them as yuan.
    /// </summary>
    public class RepairDailyViewModel
    {
        //操作日期  所属营业厅  操作员  维修费用  一口价维修费用   背胶销售   底座销售    收取押金   服务费    退还押金     交易总金额

        [DisplayName( "操作日期" )]
        public DateTime RECORD_DATE { get; set; }
        [DisplayName( "所属营业厅" )]
        public string AGENT_NAME { get; set; }
        [DisplayName( "操作员" )]
        public string OPERATOR_NAME { get; set; }
        [DisplayName( "维修费用(元)" )]
        public decimal RepairObu { get; set; }
        [DisplayName( "一口价维修费用(元)" )]
        public decimal OneRepair { get; set; }
        [DisplayName( "背胶销售(元)" )]
        public decimal IssueSpareTape { get; set; }
        [DisplayName( "底座销售(元)" )]
        public decimal IssueBase { get; set; }
        [DisplayName( "收取押金(元)" )]
        public decimal CollectsDeposit { get; set; }
        [DisplayName( "服务费(元)" )]
        public decimal RepairServiceFee { get; set; }
        [DisplayName( "退还押金(元)" )]
        public decimal ReturnDeposit { get; set; }
        /// <summary>
        /// Read-only and recomputed from the seven amount properties on every read, so it can't
        /// drift from them; for example, amounts of 50, 30 and 20 with the rest zero give 100.
        /// </summary>
        [DisplayName( "交易总金额(元)" )]
        public decimal SUM_PRICE
        {
            get
            {
                return ( OneRepair + RepairObu + IssueSpareTape + IssueBase + CollectsDeposit + RepairServiceFee + ReturnDeposit );
            }
        }
    }

    public class PartSaleCollect
    {
        [DisplayName( "营业厅" )]
        public string AGENT_NAME { get; set; }
        [DisplayName( "厂商" )]
        public string SHORTNAME { get; set; }
        [DisplayName( "型号" )]
        public string SPEC_NAME { get; set; }
        [DisplayName( "背胶使用数量" )]
        public int BJ_SALE_COUNT { get; set; }
        [DisplayName( "背胶收费(元)" )]
        public decimal BJ_SALE { get; set; }
        [DisplayName( "底座使用数量" )]
        public int DZ_SALE_COUNT { get; set; }
        [DisplayName( "底座收费(元)" )]
        public decimal DZ_SALE { get; set; }
        /// <summary>
        /// Free items are kept only as counts, with no matching charge property.
        /// </summary>
        [DisplayName( "背胶免费" )]
        public int BJ_FREE { get; set; }
        [DisplayName( "底座免费" )]
        public int DZ_FREE { get; set; }
    }
}
