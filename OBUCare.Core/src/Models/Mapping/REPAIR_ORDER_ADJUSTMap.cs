/*
 * Maps REPAIR_ORDER_ADJUST to its table keyed on ID. Every adjustment must have one REPAIR_ORDERS
 * row through REPAIR_ORDER_ID, and no collection of adjustments is declared on the order side.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class REPAIR_ORDER_ADJUSTMap : EntityTypeConfiguration<REPAIR_ORDER_ADJUST>
    {
        public REPAIR_ORDER_ADJUSTMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("REPAIR_ORDER_ADJUST");
            this.Property(t => t.ID).HasColumnName("ID");
            // This column also serves as the foreign key for the required REPAIR_ORDERS
            // relationship configured at the end of this constructor.
            this.Property(t => t.REPAIR_ORDER_ID).HasColumnName("REPAIR_ORDER_ID");
            this.Property(t => t.ADJUST_TYPE).HasColumnName("ADJUST_TYPE");
            this.Property(t => t.AMOUNT).HasColumnName("AMOUNT");
            this.Property(t => t.COMMENT).HasColumnName("COMMENT");
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.MODIFY_BY).HasColumnName("MODIFY_BY");
            this.Property(t => t.MODIFY_DATE).HasColumnName("MODIFY_DATE");

            // Relationships
            this.HasRequired(t => t.REPAIR_ORDERS)
                .WithMany()
                .HasForeignKey(d => d.REPAIR_ORDER_ID);
        }
    }
}
