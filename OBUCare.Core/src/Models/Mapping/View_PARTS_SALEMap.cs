/*
 * Configures, through the Entity Framework 6 fluent API, how the View_PARTS_SALE entity binds to
 * the database object of the same name. It sets the key, which string columns are required, their
 * maximum lengths, which are fixed-width, and the column name of every property. The constructor
 * does all the work in one pass. EF applies it only once the class is added to the model builder's
 * configurations, before the model is built.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_PARTS_SALEMap : EntityTypeConfiguration<View_PARTS_SALE>
    {
        /// <summary>
        /// ID alone is the key, so EF tracks each row of the view by its ID. Two rows returned with
        /// the same ID would be materialized as a single entity.
        /// </summary>
        public View_PARTS_SALEMap()
        {
            // Primary Key
            this.HasKey(t => new { t.ID });

            // Properties
            this.Property(t => t.OBU_NO)
                .IsRequired()
                .HasMaxLength(16);

            this.Property(t => t.VEHICLE_PLATE_NO)
                .HasMaxLength(12);

            // Required strings fail EF validation when null, and each max length bounds what EF
            // accepts and declares in a generated schema. USER_NO, OBU_NO and AGENT_NO share the
            // same 16-character limit.
            this.Property(t => t.USER_NO)
                .IsRequired()
                .HasMaxLength(16);

            this.Property(t => t.USER_NAME)
                .HasMaxLength(120);

            this.Property(t => t.PARTS_NAME)
                .HasMaxLength(50);

            this.Property(t => t.SUPPLIER_NAME)
                .IsRequired()
                .HasMaxLength(50);

            this.Property(t => t.SPEC_NAME)
                .IsRequired()
                .HasMaxLength(50);

            this.Property(t => t.AGENT_NO)
                .IsRequired()
                .HasMaxLength(16);

            this.Property(t => t.AGENT_NAME)
                .HasMaxLength(50);

            // IsFixedLength declares a fixed-width column, such as char instead of varchar, so
            // AGENT_TYPE_NO is always a two-character code.
            this.Property(t => t.AGENT_TYPE_NO)
                .IsFixedLength()
                .HasMaxLength(2);

            // CREATED_BY and Modify_by are configured identically: required, fixed-width and six
            // characters long.
            this.Property(t => t.CREATED_BY)
                .IsRequired()
                .IsFixedLength()
                .HasMaxLength(6);

            this.Property(t => t.Modify_by)
                .IsRequired()
                .IsFixedLength()
                .HasMaxLength(6);

            this.Property(t => t.OPERATOR_NAME)
                .HasMaxLength(50);

            // REMARK is required even though the other descriptive names here are optional, so a
            // null remark fails validation.
            this.Property(t => t.REMARK)
                .IsRequired()
                .HasMaxLength(50);

            // Table & Column Mappings
            this.ToTable("View_PARTS_SALE");
            // Every property is bound to a column of the identical name, including those with no
            // facets above such as AMOUNT, STATUS and the date fields. Those unconfigured
            // properties take their type and nullability from EF conventions for their CLR types.
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.OBU_NO).HasColumnName("OBU_NO");
            this.Property(t => t.VEHICLE_PLATE_NO).HasColumnName("VEHICLE_PLATE_NO");
            this.Property(t => t.OBU_REGISTE_DATE).HasColumnName("OBU_REGISTE_DATE");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.USER_NAME).HasColumnName("USER_NAME");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.PARTS_NAME).HasColumnName("PARTS_NAME");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_NAME).HasColumnName("SUPPLIER_NAME");
            this.Property(t => t.PARTS_SPEC_ID).HasColumnName("PARTS_SPEC_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.AGENT_NAME).HasColumnName("AGENT_NAME");
            this.Property(t => t.AGENT_TYPE_NO).HasColumnName("AGENT_TYPE_NO");
            this.Property(t => t.AMOUNT).HasColumnName("AMOUNT");
            this.Property(t => t.REPORT_DATE).HasColumnName("REPORT_DATE");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.Modify_by).HasColumnName("Modify_by");
            this.Property(t => t.OPERATOR_NAME).HasColumnName("OPERATOR_NAME");
            this.Property(t => t.Modify_date).HasColumnName("Modify_date");
            this.Property(t => t.REMARK).HasColumnName("REMARK");
        }
    }
}
