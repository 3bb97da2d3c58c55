/*
 * Maps PRINT_DETAIL to its table keyed on ID; LOG_ID and SERIAL_ID are plain columns with no
 * relationship declared here.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class PRINT_DETAILMap : EntityTypeConfiguration<PRINT_DETAIL>
    {
        public PRINT_DETAILMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("PRINT_DETAIL");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.LOG_ID).HasColumnName("LOG_ID");
            this.Property(t => t.SERIAL_ID).HasColumnName("SERIAL_ID");
        }
    }
}
