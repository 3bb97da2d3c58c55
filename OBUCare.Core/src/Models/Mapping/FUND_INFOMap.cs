/*
 * Maps FUND_INFO to the FUND_INFO table keyed on ID, naming each column after its property, with
 * no relationships declared.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class FUND_INFOMap : EntityTypeConfiguration<FUND_INFO>
    {
        public FUND_INFOMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("FUND_INFO");
            this.Property(t => t.ID).HasColumnName("ID");
            // Any FUND_INFO property not listed here still maps by convention to a column of the
            // same name.
            this.Property(t => t.FUND_FROM).HasColumnName("FUND_FROM");
            this.Property(t => t.AMOUNT).HasColumnName("AMOUNT");
            this.Property(t => t.REMARK).HasColumnName("REMARK");
        }
    }
}
