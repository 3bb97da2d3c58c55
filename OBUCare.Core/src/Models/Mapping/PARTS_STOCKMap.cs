/*
 * Maps PARTS_STOCK to its table keyed on ID, pairing every property with the column of the same
 * name. The id columns PARTS_ID, SUPPLIER_ID, PARTS_SPEC_ID, TransferID and In_Stock_ID have no
 * relationships declared here.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class PARTS_STOCKMap : EntityTypeConfiguration<PARTS_STOCK>
    {
        public PARTS_STOCKMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("PARTS_STOCK");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.OWNER).HasColumnName("OWNER");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_NAME).HasColumnName("SUPPLIER_NAME");
            this.Property(t => t.PARTS_SPEC_ID).HasColumnName("PARTS_SPEC_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.PARTS_COUNT).HasColumnName("PARTS_COUNT");
            this.Property(t => t.RECORD_DATE).HasColumnName("RECORD_DATE");
            // Lower-case status, like TransferID and In_Stock_ID, is written exactly as the column
            // is named, so these strings must not be brought into line with the upper-case ones.
            this.Property(t => t.status).HasColumnName("status");
            this.Property(t => t.TransferID).HasColumnName("TransferID");
            this.Property(t => t.In_Stock_ID).HasColumnName("In_Stock_ID");
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
        }
    }
}
