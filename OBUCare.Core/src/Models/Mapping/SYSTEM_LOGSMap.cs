/*
 * Maps SYSTEM_LOGS keyed on ID and names only that column; other properties map to same-named
 * columns by EF convention.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class SYSTEM_LOGSMap : EntityTypeConfiguration<SYSTEM_LOGS>
    {
        public SYSTEM_LOGSMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("SYSTEM_LOGS");
            this.Property(t => t.ID).HasColumnName("ID");
        }
    }
}
