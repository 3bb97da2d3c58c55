/*
 * Maps FUND_DETAIL entities onto the FUND_DETAIL table for Entity Framework, keyed on ID.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class FUND_DETAILMap : EntityTypeConfiguration<FUND_DETAIL>
    {
        public FUND_DETAILMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("FUND_DETAIL");
            this.Property(t => t.ID).HasColumnName("ID");
            // FUND_ID is also the required foreign key set below, so every detail must belong to
            // one FUND_INFO, which lists its details in its FUND_DETAIL collection.
            this.Property(t => t.FUND_ID).HasColumnName("FUND_ID");
            this.Property(t => t.SERIAL_ID).HasColumnName("SERIAL_ID");

            // Relationships
            this.HasRequired(t => t.FUND_INFO)
                .WithMany(t => t.FUND_DETAIL)
                .HasForeignKey(d => d.FUND_ID);

        }
    }
}
