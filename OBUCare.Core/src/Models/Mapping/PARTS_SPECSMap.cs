/*
 * Maps PARTS_SPECS to its table keyed on ID. PARTS_ID and SUPPLIER_ID are plain columns with no
 * relationship declared, and every column shares its property's name.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class PARTS_SPECSMap : EntityTypeConfiguration<PARTS_SPECS>
    {
        public PARTS_SPECSMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("PARTS_SPECS");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
        }
    }
}
