/*
 * Maps REPAIR_TYPE to its table keyed on ID: a TITLE and a STATUS plus the created and modified
 * audit columns, each under its property's name, with no relationships.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class REPAIR_TYPEMap : EntityTypeConfiguration<REPAIR_TYPE>
    {
        public REPAIR_TYPEMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("REPAIR_TYPE");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.TITLE).HasColumnName("TITLE");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            // The audit columns are ordinary values here, and nothing in this map sets them.
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.MODIFY_BY).HasColumnName("MODIFY_BY");
            this.Property(t => t.MODIFY_DATE).HasColumnName("MODIFY_DATE");
        }
    }
}
