/*
 * Maps OPERATION_CARE_LOGS to its table keyed on ID, pairing each property with the column of the
 * same name. No relationships are declared, so POS_ID, OPERATION_ID and the number fields are
 * plain columns.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class OPERATION_CARE_LOGSMap : EntityTypeConfiguration<OPERATION_CARE_LOGS>
    {
        public OPERATION_CARE_LOGSMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("OPERATION_CARE_LOGS");
            // The explicit names pin each column, so renaming a property does not change the
            // column it reads.
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.OPERATION_KIND).HasColumnName("OPERATION_KIND");
            this.Property(t => t.POS_ID).HasColumnName("POS_ID");
            this.Property(t => t.OPERATOR_NO).HasColumnName("OPERATOR_NO");
            this.Property(t => t.OPERATION_ID).HasColumnName("OPERATION_ID");
            this.Property(t => t.OBU_NO).HasColumnName("OBU_NO");
            this.Property(t => t.AMOUNT).HasColumnName("AMOUNT");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.RECORD_TIME).HasColumnName("RECORD_TIME");
            this.Property(t => t.CLIENT_IP).HasColumnName("CLIENT_IP");
            this.Property(t => t.REMARK).HasColumnName("REMARK");
        }
    }
}
