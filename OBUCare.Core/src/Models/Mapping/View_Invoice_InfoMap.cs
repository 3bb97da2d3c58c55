/*
 * Keys the View_Invoice_Info view on ID. Every other View_Invoice_Info property, such as
 * INCOICE_TIME, binds by EF convention to a column of the same name.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_Invoice_InfoMap : EntityTypeConfiguration<View_Invoice_Info>
    {
        public View_Invoice_InfoMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("View_Invoice_Info");
            this.Property(t => t.ID).HasColumnName("ID");
        }
    }
}
