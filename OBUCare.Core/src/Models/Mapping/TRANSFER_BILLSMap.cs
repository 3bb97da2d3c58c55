/*
 * Maps TRANSFER_BILLS to its table keyed on ID, pairing each property with a same-named column.
 * TRANSFER_FROM and TRANSFER_TO are mapped only as values, with no relationships declared here.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class TRANSFER_BILLSMap : EntityTypeConfiguration<TRANSFER_BILLS>
    {
        public TRANSFER_BILLSMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("TRANSFER_BILLS");
            this.Property(t => t.ID).HasColumnName("ID");
            // TRANSFER_BILL_NO is a column apart from the ID key, and this map does not make it
            // unique.
            this.Property(t => t.TRANSFER_BILL_NO).HasColumnName("TRANSFER_BILL_NO");
            this.Property(t => t.TRANSFER_TYPE).HasColumnName("TRANSFER_TYPE");
            this.Property(t => t.TRANSFER_FROM).HasColumnName("TRANSFER_FROM");
            this.Property(t => t.TRANSFER_TO).HasColumnName("TRANSFER_TO");
            this.Property(t => t.TRANSFER_DATE).HasColumnName("TRANSFER_DATE");
            this.Property(t => t.SEND_DATE).HasColumnName("SEND_DATE");
            this.Property(t => t.CONFIRM_DATE).HasColumnName("CONFIRM_DATE");
            this.Property(t => t.OPERATOR_NO).HasColumnName("OPERATOR_NO");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            // DeleteRemark is the only mixed-case name here, so its string must keep that spelling
            // to match the column.
            this.Property(t => t.DeleteRemark).HasColumnName("DeleteRemark");
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.MODIFY_BY).HasColumnName("MODIFY_BY");
            this.Property(t => t.MODIFY_DATE).HasColumnName("MODIFY_DATE");
        }
    }
}
