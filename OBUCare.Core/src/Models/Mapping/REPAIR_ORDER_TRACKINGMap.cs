/*
 * Maps REPAIR_ORDER_TRACKING to its table keyed on ID, with REPAIR_ORDER_ID as a plain column and
 * no relationship declared.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class REPAIR_ORDER_TRACKINGMap : EntityTypeConfiguration<REPAIR_ORDER_TRACKING>
    {
        public REPAIR_ORDER_TRACKINGMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("REPAIR_ORDER_TRACKING");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.REPAIR_ORDER_ID).HasColumnName("REPAIR_ORDER_ID");
            // REPAIR_ORDER_Status and Operator_NO are mixed case in the table, so these strings
            // must keep that exact spelling.
            this.Property(t => t.REPAIR_ORDER_Status).HasColumnName("REPAIR_ORDER_Status");
            this.Property(t => t.Operator_NO).HasColumnName("Operator_NO");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.REMARK).HasColumnName("REMARK");
        }
    }
}
