/*
 * Maps RECEIVED_MESSAGE keyed on ID and names only that column; any other properties map to
 * same-named columns by EF convention.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class RECEIVED_MESSAGEMap : EntityTypeConfiguration<RECEIVED_MESSAGE>
    {
        public RECEIVED_MESSAGEMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("RECEIVED_MESSAGE");
            this.Property(t => t.ID).HasColumnName("ID");
        }
    }
}
