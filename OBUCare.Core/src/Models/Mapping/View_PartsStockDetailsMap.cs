/*
 * Keys the View_PartsStockDetails view on ID and names only ID and CREATED_DATE. PARTS_NAME,
 * PARTS_COUNT and the other properties bind by convention to same-named columns.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_PartsStockDetailsMap : EntityTypeConfiguration<View_PartsStockDetails>
    {
        public View_PartsStockDetailsMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("View_PartsStockDetails");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
        }
    }
}
