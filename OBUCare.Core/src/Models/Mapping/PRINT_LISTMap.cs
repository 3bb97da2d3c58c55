/*
 * Entity Framework configuration for PRINT_LIST, keyed on ID, with each property mapped to a
 * same-named column. Operator, agent and user numbers are required with length caps, and remark is
 * optional.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class PRINT_LISTMap : EntityTypeConfiguration<PRINT_LIST>
    {
        public PRINT_LISTMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Properties
            this.Property(t => t.OPERATOR_NO)
                .IsRequired()
                .HasMaxLength(6);

            // The caps of 6, 12 and 14 characters bound what validation accepts on save and the
            // column sizes a generated schema would use.
            this.Property(t => t.AGENT_NO)
                .IsRequired()
                .HasMaxLength(12);

            this.Property(t => t.USER_NO)
                .IsRequired()
                .HasMaxLength(14);

            this.Property(t => t.REMARK)
                .HasMaxLength(500);

            // Table & Column Mappings
            this.ToTable("PRINT_LIST");
            this.Property(t => t.ID).HasColumnName("ID");
            // SERIAL_ID and PRINT_TIME have no facets set, so they follow conventions.
            this.Property(t => t.SERIAL_ID).HasColumnName("SERIAL_ID");
            this.Property(t => t.PRINT_TIME).HasColumnName("PRINT_TIME");
            this.Property(t => t.OPERATOR_NO).HasColumnName("OPERATOR_NO");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.REMARK).HasColumnName("REMARK");
        }
    }
}
