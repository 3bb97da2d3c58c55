/*
 * Maps the View_RepariOrders view, keyed on ID. Its rows carry a repair order's fields together
 * with user, supplier, agent and vehicle-class names and status title texts. The resulting
 * entities are also the source of the AutoMapper map to TransferBillDetailViewModel set up at
 * application start.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class View_RepariOrdersMap : EntityTypeConfiguration<View_RepariOrders>
    {
        public View_RepariOrdersMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("View_RepariOrders");
            // ID alone is the key, so each repair order appears as one entity per context.
            this.Property(t => t.ID).HasColumnName("ID");
            this.Property(t => t.REPAIR_ORDER_NO).HasColumnName("REPAIR_ORDER_NO");
            this.Property(t => t.OBU_NO).HasColumnName("OBU_NO");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.USER_NAME).HasColumnName("USER_NAME");
            this.Property(t => t.OWNER_NAME).HasColumnName("OWNER_NAME");
            // SUPPLIER is text and SUPPLIERS_ID is its int? id, with an S unlike
            // REPAIR_ORDERS.SUPPLIER_ID. Both names must match the view's columns as spelt.
            this.Property(t => t.SUPPLIER).HasColumnName("SUPPLIER");
            this.Property(t => t.SUPPLIERS_ID).HasColumnName("SUPPLIERS_ID");
            this.Property(t => t.SUPPLIER_ShortName).HasColumnName("SUPPLIER_ShortName");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.REGISTER_DATE).HasColumnName("REGISTER_DATE");
            this.Property(t => t.REPORT_DATE).HasColumnName("REPORT_DATE");
            this.Property(t => t.MOBILE_TEL_NO).HasColumnName("MOBILE_TEL_NO");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.AGENT_NAME).HasColumnName("AGENT_NAME");
            this.Property(t => t.REPAIR_TYPE).HasColumnName("REPAIR_TYPE");
            // STATUS and CONFIRM_REPAIRED are int codes, each read alongside its text column,
            // StatusTitle and CONFIRM_REPAIRED_Title.
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            this.Property(t => t.StatusTitle).HasColumnName("StatusTitle");
            this.Property(t => t.CONFIRM_REPAIRED).HasColumnName("CONFIRM_REPAIRED");
            this.Property(t => t.CONFIRM_REPAIRED_Title).HasColumnName("CONFIRM_REPAIRED_Title");
            this.Property(t => t.DISPOSE_TYPE).HasColumnName("DISPOSE_TYPE");
            this.Property(t => t.SPARE_OBU_NO).HasColumnName("SPARE_OBU_NO");
            this.Property(t => t.VEHICLE_CLASS).HasColumnName("VEHICLE_CLASS");
            this.Property(t => t.VEHICLE_CLASS_NAME).HasColumnName("VEHICLE_CLASS_NAME");
            this.Property(t => t.VEHICLE_PLATE_NO).HasColumnName("VEHICLE_PLATE_NO");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            // Properties not listed here still bind by convention to same-named columns. These
            // include REPORTER, TEL_NO, MAX_PRICE, SPARE_OBU_PRICE, REPAIR_TYPE_Title and
            // REPAIRED_COMMENT.
            this.Property(t => t.MODIFY_DATE).HasColumnName("MODIFY_DATE");
        }
    }
}
