/*
 * Maps INVOICE_INFO keyed on ID and names only that column; its other properties map to same-named
 * columns by EF convention.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class INVOICE_INFOMap : EntityTypeConfiguration<INVOICE_INFO>
    {
        public INVOICE_INFOMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("INVOICE_INFO");
            this.Property(t => t.ID).HasColumnName("ID");
        }
    }
}
