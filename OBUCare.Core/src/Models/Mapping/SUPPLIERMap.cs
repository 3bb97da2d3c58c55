/*
 * Maps the SUPPLIER class to the SUPPLIERS table, whose plural name differs from the class, keyed
 * on ID with NAME and SHORTNAME columns.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class SUPPLIERMap : EntityTypeConfiguration<SUPPLIER>
    {
        public SUPPLIERMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("SUPPLIERS");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.NAME).HasColumnName("NAME");
            this.Property(t => t.SHORTNAME).HasColumnName("SHORTNAME");
        }
    }
}
