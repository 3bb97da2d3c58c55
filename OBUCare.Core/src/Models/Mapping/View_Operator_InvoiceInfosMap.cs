/*
 * Maps the per-operator fee and invoice view, which has no single ID column, so EF identifies a
 * row by several columns together.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_Operator_InvoiceInfosMap : EntityTypeConfiguration<View_Operator_InvoiceInfos>
    {
        /// <summary>
        /// The composite key is AGENT_NO, OPERATOR_NAME, RECORD_TIME, FeeType and INVOICE_TYPE. Two
        /// view rows equal on all five become one entity in a context. If one operator and time had
        /// two rows of the same fee and invoice type, both would resolve to the instance built from
        /// the first row read.
        /// </summary>
        public View_Operator_InvoiceInfosMap()
        {
            // Primary Key
            this.HasKey(t => new { t.AGENT_NO, t.OPERATOR_NAME, t.RECORD_TIME, t.FeeType, t.INVOICE_TYPE });

            // Table & Column Mappings
            this.ToTable("View_Operator_InvoiceInfos");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.AGENT_NAME).HasColumnName("AGENT_NAME");
            this.Property(t => t.OPERATOR_NAME).HasColumnName("OPERATOR_NAME");
            this.Property(t => t.RECORD_TIME).HasColumnName("RECORD_TIME");
            this.Property(t => t.FeeType).HasColumnName("FeeType");
            this.Property(t => t.FUND_AMOUNT).HasColumnName("FUND_AMOUNT");
            this.Property(t => t.INVOICE_TYPE).HasColumnName("INVOICE_TYPE");
            // Each count column pairs with the amount after it: InvoiceCount with Amount, then the
            // Statetax, Localtax and Receipttax pairs.
            this.Property(t => t.InvoiceCount).HasColumnName("InvoiceCount");
            this.Property(t => t.Amount).HasColumnName("Amount");
            this.Property(t => t.StatetaxCount).HasColumnName("StatetaxCount");
            this.Property(t => t.StatetaxAmount).HasColumnName("StatetaxAmount");
            this.Property(t => t.LocaltaxCount).HasColumnName("LocaltaxCount");
            this.Property(t => t.LocaltaxAmount).HasColumnName("LocaltaxAmount");
            this.Property(t => t.ReceipttaxCount).HasColumnName("ReceipttaxCount");
            this.Property(t => t.ReceipttaxAmount).HasColumnName("ReceipttaxAmount");
        }
    }
}
