/*
 * Maps SUM_PARTS_STOCK entities onto the SUM_PARTS_STOCK table for Entity Framework, keyed on ID.
 * The four text columns are required and length-capped, which EF checks during validation before
 * saving and uses when it generates the schema. The remaining columns only get their names mapped.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class SUM_PARTS_STOCKMap : EntityTypeConfiguration<SUM_PARTS_STOCK>
    {
        public SUM_PARTS_STOCKMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Properties
            this.Property(t => t.AGENT_NO)
                .IsRequired()
                .HasMaxLength(16);

            // AGENT_NAME has the same 16-character cap as AGENT_NO. A longer value, or a null,
            // fails validation on save.
            this.Property(t => t.AGENT_NAME)
                .IsRequired()
                .HasMaxLength(16);

            this.Property(t => t.PARTS_NAME)
                .IsRequired()
                .HasMaxLength(20);

            this.Property(t => t.SUPPLIER_NAME)
                .IsRequired()
                .HasMaxLength(20);

            // Table & Column Mappings
            this.ToTable("SUM_PARTS_STOCK");
            // Each column name equals its property name, so these calls only make the mapping
            // explicit.
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.SUM_DATE).HasColumnName("SUM_DATE");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.AGENT_NAME).HasColumnName("AGENT_NAME");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.PARTS_NAME).HasColumnName("PARTS_NAME");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_NAME).HasColumnName("SUPPLIER_NAME");
            // INSTOCK, OUTSTOCK, CURRENT_STOCK and TOTAL get no constraints here, so their types
            // and nullability come from the entity's properties.
            this.Property(t => t.INSTOCK).HasColumnName("INSTOCK");
            this.Property(t => t.OUTSTOCK).HasColumnName("OUTSTOCK");
            this.Property(t => t.CURRENT_STOCK).HasColumnName("CURRENT_STOCK");
            this.Property(t => t.TOTAL).HasColumnName("TOTAL");
        }
    }
}
