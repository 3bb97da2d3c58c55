/*
 * Maps the View_OBU_INFO_BY view with OBU_NO as the key. Within one context, EF therefore returns
 * a single tracked entity per OBU number, even if the view yields several rows for it.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_OBU_INFO_BYMap : EntityTypeConfiguration<View_OBU_INFO_BY>
    {
        public View_OBU_INFO_BYMap()
        {
            // Primary Key
            this.HasKey(t => t.OBU_NO);

            // Table & Column Mappings
            this.ToTable("View_OBU_INFO_BY");
            this.Property(t => t.OBU_NO).HasColumnName("OBU_NO");
            this.Property(t => t.LAST_OBU_NO).HasColumnName("LAST_OBU_NO");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.REGISTE_DATE).HasColumnName("REGISTE_DATE");
        }
    }
}
