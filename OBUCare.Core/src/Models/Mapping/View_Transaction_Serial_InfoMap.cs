/*
 * Binds the View_Transaction_Serial_Info entity to the view of the same name through EF6 fluent
 * configuration. TLogID is the key, string columns get length and fixed-width facets, and each
 * property maps to a same-name column. The operator code and name appear twice, once under the
 * tLog prefix and once under SERIAL_log, and each pair is configured alike.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_Transaction_Serial_InfoMap : EntityTypeConfiguration<View_Transaction_Serial_Info>
    {
        /// <summary>
        /// Identity rests on TLogID alone, so EF materializes rows sharing a TLogID as one entity.
        /// </summary>
        public View_Transaction_Serial_InfoMap()
        {
            // Primary Key
            this.HasKey(t => t.TLogID);

            // Properties
            this.Property(t => t.SERIAL_NO)
                .HasMaxLength(100);

            // USER_NO allows 14 characters here. Apart from STATUS, no property in this class is
            // marked required.
            this.Property(t => t.USER_NO)
                .HasMaxLength(14);

            this.Property(t => t.USER_NAME)
                .HasMaxLength(120);

            this.Property(t => t.OPERATION_KIND_Title)
                .HasMaxLength(50);

            // tLogOperator and SERIAL_log_Operator are both six-character fixed-width codes.
            this.Property(t => t.tLogOperator)
                .IsFixedLength()
                .HasMaxLength(6);

            this.Property(t => t.tLogOperatorName)
                .HasMaxLength(50);

            this.Property(t => t.SERIAL_log_Operator)
                .IsFixedLength()
                .HasMaxLength(6);

            this.Property(t => t.SERIAL_log_OperatorName)
                .HasMaxLength(50);

            // AGENT_NO is declared fixed-width at 12 characters in this mapping, whereas the two
            // parts views declare AGENT_NO as variable-length with up to 16.
            this.Property(t => t.AGENT_NO)
                .IsFixedLength()
                .HasMaxLength(12);

            this.Property(t => t.AGENT_TYPE_NO)
                .IsFixedLength()
                .HasMaxLength(2);

            this.Property(t => t.AGENT_NAME)
                .HasMaxLength(50);

            // STATUS is marked required but has no length facet.
            this.Property(t => t.STATUS)
                .IsRequired();

            // Table & Column Mappings
            this.ToTable("View_Transaction_Serial_Info");
            // SERIAL_ID, OPERATION_KIND, AMOUNT, FUNDINFO, FUND_REMARK and RECORD_TIME get only a
            // column name, so their types and nullability come from EF conventions.
            this.Property(t => t.TLogID).HasColumnName("TLogID");
            this.Property(t => t.SERIAL_ID).HasColumnName("SERIAL_ID");
            this.Property(t => t.SERIAL_NO).HasColumnName("SERIAL_NO");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.USER_NAME).HasColumnName("USER_NAME");
            this.Property(t => t.OPERATION_KIND).HasColumnName("OPERATION_KIND");
            this.Property(t => t.OPERATION_KIND_Title).HasColumnName("OPERATION_KIND_Title");
            this.Property(t => t.AMOUNT).HasColumnName("AMOUNT");
            this.Property(t => t.FUNDINFO).HasColumnName("FUNDINFO");
            this.Property(t => t.FUND_REMARK).HasColumnName("FUND_REMARK");
            this.Property(t => t.RECORD_TIME).HasColumnName("RECORD_TIME");
            this.Property(t => t.tLogOperator).HasColumnName("tLogOperator");
            this.Property(t => t.tLogOperatorName).HasColumnName("tLogOperatorName");
            this.Property(t => t.SERIAL_log_Operator).HasColumnName("SERIAL_log_Operator");
            this.Property(t => t.SERIAL_log_OperatorName).HasColumnName("SERIAL_log_OperatorName");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.AGENT_TYPE_NO).HasColumnName("AGENT_TYPE_NO");
            this.Property(t => t.AGENT_NAME).HasColumnName("AGENT_NAME");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
        }
    }
}
