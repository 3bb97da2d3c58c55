/*
 * Maps PARTS_TRANSFER to its table keyed on ID, with each property named after its column. The id
 * columns, Reversal_ID included, are mapped only as values; no relationship to another transfer or
 * to a part is declared here.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class PARTS_TRANSFERMap : EntityTypeConfiguration<PARTS_TRANSFER>
    {
        public PARTS_TRANSFERMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("PARTS_TRANSFER");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.OWNER).HasColumnName("OWNER");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_NAME).HasColumnName("SUPPLIER_NAME");
            this.Property(t => t.PARTS_SPEC_ID).HasColumnName("PARTS_SPEC_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.PARTS_COUNT).HasColumnName("PARTS_COUNT");
            this.Property(t => t.RECORD_DATE).HasColumnName("RECORD_DATE");
            this.Property(t => t.TRANSFER_KIND).HasColumnName("TRANSFER_KIND");
            // Status, Reversal_ID and Remark are mixed case in both the table and the class, so
            // these strings must keep that spelling.
            this.Property(t => t.Status).HasColumnName("Status");
            this.Property(t => t.Reversal_ID).HasColumnName("Reversal_ID");
            this.Property(t => t.Remark).HasColumnName("Remark");
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
        }
    }
}
