/*
 * Maps the View_TRANSFER_BILL_Info view keyed on ID. It exposes a transfer bill's number, STATUS,
 * creation date and TRANSFER_TYPE with its TRANSFER_TYPE_Title text. Any property not listed binds
 * by convention to a same-named column.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_TRANSFER_BILL_InfoMap : EntityTypeConfiguration<View_TRANSFER_BILL_Info>
    {
        public View_TRANSFER_BILL_InfoMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("View_TRANSFER_BILL_Info");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.TRANSFER_BILL_NO).HasColumnName("TRANSFER_BILL_NO");
            this.Property(t => t.TRANSFER_TYPE).HasColumnName("TRANSFER_TYPE");
            this.Property(t => t.TRANSFER_TYPE_Title).HasColumnName("TRANSFER_TYPE_Title");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
        }
    }
}
