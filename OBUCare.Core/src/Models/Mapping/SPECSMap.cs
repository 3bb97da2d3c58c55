/*
 * Maps SPECS to the SPECS table, with ID as the key and SPEC_NAME as its only other configured
 * column.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class SPECSMap : EntityTypeConfiguration<SPECS>
    {
        public SPECSMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("SPECS");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
        }
    }
}
