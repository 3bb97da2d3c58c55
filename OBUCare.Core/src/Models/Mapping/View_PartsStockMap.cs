/*
 * Maps the View_PartsStock view keyed on Owner, PARTS_ID, PARTS_SPEC_ID and SUPPLIER_ID together,
 * so EF treats each such combination as one entity.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_PartsStockMap : EntityTypeConfiguration<View_PartsStock>
    {
        public View_PartsStockMap()
        {
            // Primary Key
            this.HasKey(t => new { t.Owner, t.PARTS_ID, t.PARTS_SPEC_ID, t.SUPPLIER_ID });

            // Table & Column Mappings
            this.ToTable("View_PartsStock");
            // ID is read as an ordinary column, not part of the key. Two rows with different IDs
            // but the same four key values therefore resolve to the same entity.
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.Owner).HasColumnName("Owner");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_NAME).HasColumnName("SUPPLIER_NAME");
            this.Property(t => t.PARTS_SPEC_ID).HasColumnName("PARTS_SPEC_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
        }
    }
}
