/*
 * Maps the TRANSFER_BILL_DETAIL table under its own ID key. Each row pairs a bill, through
 * TRANSAFER_BILL_ID (spelt as the column is), with a repair order through REPAIR_ORDER_ID, and
 * carries a REMARK.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class TRANSFER_BILL_DETAILMap : EntityTypeConfiguration<TRANSFER_BILL_DETAIL>
    {
        public TRANSFER_BILL_DETAILMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("TRANSFER_BILL_DETAIL");
            this.Property(t => t.ID).HasColumnName("ID");
            // TRANSAFER_BILL_ID and REMARK correspond to the same-named
            // TransferBillDetailViewModel members, which the AutoMapper map deliberately leaves
            // unset.
            this.Property(t => t.TRANSAFER_BILL_ID).HasColumnName("TRANSAFER_BILL_ID");
            this.Property(t => t.REPAIR_ORDER_ID).HasColumnName("REPAIR_ORDER_ID");
            this.Property(t => t.REMARK).HasColumnName("REMARK");
        }
    }
}
