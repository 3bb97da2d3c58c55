/*
 * Configures Entity Framework for the View_Contract_Details view. ID is the key, six string
 * columns are required and length-capped, and nine properties get explicit column names.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    /// <summary>
    /// Same shape as View_Contract_Details_ALLMap, over the View_Contract_Details view.
    /// </summary>
    public class View_Contract_DetailsMap : EntityTypeConfiguration<View_Contract_Details>
    {
        public View_Contract_DetailsMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Properties
            this.Property(t => t.START_NO)
                .IsRequired()
                .HasMaxLength(20);

            // Required plus a length cap means EF validation at SaveChanges rejects a null or
            // over-long value. For example, a 21-character END_NO fails against the cap of 20, and
            // the same rule holds for START_NO above.
            this.Property(t => t.END_NO)
                .IsRequired()
                .HasMaxLength(20);

            // The spec name and the three version columns allow 50 characters, against 20 for the
            // two range numbers.
            this.Property(t => t.SPEC_NAME)
                .IsRequired()
                .HasMaxLength(50);

            this.Property(t => t.HARD_VERSION)
                .IsRequired()
                .HasMaxLength(50);

            this.Property(t => t.SOFT_VERSION)
                .IsRequired()
                .HasMaxLength(50);

            this.Property(t => t.KEY_VERSION)
                .IsRequired()
                .HasMaxLength(50);

            // Table & Column Mappings
            this.ToTable("View_Contract_Details");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.START_NO).HasColumnName("START_NO");
            this.Property(t => t.END_NO).HasColumnName("END_NO");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.HARD_VERSION).HasColumnName("HARD_VERSION");
            this.Property(t => t.SOFT_VERSION).HasColumnName("SOFT_VERSION");
            this.Property(t => t.KEY_VERSION).HasColumnName("KEY_VERSION");
            // SUPPLIER_ID and SUPPLIER_Name get only a column name, with no required or length
            // rule.
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_Name).HasColumnName("SUPPLIER_Name");
        }
    }
}
