/*
 * Maps the View_Parts_Transfer entity onto the view of the same name with EF6 fluent
 * configuration. It declares a wide composite key, string requirements and lengths, and a
 * same-name column for each property. The owner and the agent each carry a number, a name and a
 * two-character type code, and both sets are configured alike.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_Parts_TransferMap : EntityTypeConfiguration<View_Parts_Transfer>
    {
        /// <summary>
        /// The key spans fourteen properties, so EF identifies a row only by all of them together.
        /// Rows that differ in any one field, for example only in STATUS, are distinct entities,
        /// while rows equal in all fourteen collapse into one tracked entity. Key values cannot be
        /// null for EF.
        /// </summary>
        public View_Parts_TransferMap()
        {
            // Primary Key
            this.HasKey(t => new { t.ID, t.OwnerNo, t.AGENT_NO, t.PARTS_ID, t.SUPPLIER_ID, t.SUPPLIER_NAME, t.PARTS_SPEC_ID, t.SPEC_NAME, t.PARTS_COUNT, t.RECORD_DATE, t.TRANSFER_KIND, t.CREATED_BY, t.CREATED_DATE, t.STATUS });

            // Properties
            this.Property(t => t.ID)
                .IsRequired();

            // OwnerNo and AGENT_NO are both required, up to 16 characters, and part of the key.
            this.Property(t => t.OwnerNo)
                .IsRequired()
                .HasMaxLength(16);

            this.Property(t => t.Owner)
                .HasMaxLength(50);

            // OwnerTypeNo and AgentTypeNo are both fixed-width two-character codes.
            this.Property(t => t.OwnerTypeNo)
                .IsFixedLength()
                .HasMaxLength(2);

            this.Property(t => t.AGENT_NO)
                .IsRequired()
                .HasMaxLength(16);

            this.Property(t => t.AgentName)
                .HasMaxLength(50);

            this.Property(t => t.AgentTypeNo)
                .IsFixedLength()
                .HasMaxLength(2);

            this.Property(t => t.PARTS_NAME)
                .HasMaxLength(50);

            this.Property(t => t.SUPPLIER_NAME)
                .IsRequired()
                .HasMaxLength(50);

            this.Property(t => t.SPEC_NAME)
                .IsRequired()
                .HasMaxLength(50);

            // CREATED_BY is a required six-character fixed-width value. OPERATOR_NAME gets no
            // length facet in this class.
            this.Property(t => t.CREATED_BY)
                .IsRequired()
                .IsFixedLength()
                .HasMaxLength(6);

            // Table & Column Mappings
            this.ToTable("View_Parts_Transfer");
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.OwnerNo).HasColumnName("OwnerNo");
            this.Property(t => t.Owner).HasColumnName("Owner");
            this.Property(t => t.OwnerTypeNo).HasColumnName("OwnerTypeNo");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.AgentName).HasColumnName("AgentName");
            this.Property(t => t.AgentTypeNo).HasColumnName("AgentTypeNo");
            this.Property(t => t.PARTS_ID).HasColumnName("PARTS_ID");
            this.Property(t => t.PARTS_NAME).HasColumnName("PARTS_NAME");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SUPPLIER_NAME).HasColumnName("SUPPLIER_NAME");
            this.Property(t => t.PARTS_SPEC_ID).HasColumnName("PARTS_SPEC_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.PARTS_COUNT).HasColumnName("PARTS_COUNT");
            this.Property(t => t.RECORD_DATE).HasColumnName("RECORD_DATE");
            this.Property(t => t.TRANSFER_KIND).HasColumnName("TRANSFER_KIND");
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.OPERATOR_NAME).HasColumnName("OPERATOR_NAME");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            // Reversal_ID is bound only by column name and is outside the key, so its nullability
            // follows its CLR type.
            this.Property(t => t.Reversal_ID).HasColumnName("Reversal_ID");
        }
    }
}
