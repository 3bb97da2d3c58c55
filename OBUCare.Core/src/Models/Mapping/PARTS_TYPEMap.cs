/*
 * Maps PARTS_TYPE to its table keyed on ID. PRICE and SUPPLIER_PRICE sit side by side as separate
 * columns, and every column carries the name of its property.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class PARTS_TYPEMap : EntityTypeConfiguration<PARTS_TYPE>
    {
        public PARTS_TYPEMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("PARTS_TYPE");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.PARTS_NAME).HasColumnName("PARTS_NAME");
            this.Property(t => t.PRICE).HasColumnName("PRICE");
            this.Property(t => t.SUPPLIER_PRICE).HasColumnName("SUPPLIER_PRICE");
            this.Property(t => t.ALLOWED_ISSUE).HasColumnName("ALLOWED_ISSUE");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
        }
    }
}
