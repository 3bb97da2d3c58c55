/*
 * Maps DICT_TYPE_VALUE to its table, keyed on ID. Every row must have one DICT_TYPE through the
 * DICT_TYPE_ID foreign key, and no collection of values is declared on the DICT_TYPE side.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class DICT_TYPE_VALUEMap : EntityTypeConfiguration<DICT_TYPE_VALUE>
    {
        public DICT_TYPE_VALUEMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("DICT_TYPE_VALUE");
            // Column names equal the property names; they are spelled out so that a renamed
            // property keeps its column.
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.DICT_TYPE_ID).HasColumnName("DICT_TYPE_ID");
            this.Property(t => t.DICT_CODE).HasColumnName("DICT_CODE");
            this.Property(t => t.DICT_TITLE).HasColumnName("DICT_TITLE");
            this.Property(t => t.DICT_INDEX).HasColumnName("DICT_INDEX");
            this.Property(t => t.STATUS).HasColumnName("STATUS");

            // Relationships
            this.HasRequired(t => t.DICT_TYPE)
                .WithMany()
                .HasForeignKey(d => d.DICT_TYPE_ID);
        }
    }
}
