/*
 * Maps REPAIR_ORDERS to its table keyed on ID, pairing each property with a column of the same
 * name. No relationships are declared, so the supplier, spec and agent ids are plain columns.
 * REPAIR_ORDER_ADJUSTMap points at this entity through its own REPAIR_ORDER_ID.
 */
using System.Data.Entity.ModelConfiguration;

namespace OBUCare.Core.Models.Mapping
{
    public class REPAIR_ORDERSMap : EntityTypeConfiguration<REPAIR_ORDERS>
    {
        public REPAIR_ORDERSMap()
        {
            // Primary Key
            this.HasKey(t => t.ID);

            // Table & Column Mappings
            this.ToTable("REPAIR_ORDERS");
            this.Property(t => t.ID).HasColumnName("ID");
            // REPAIR_ORDER_NO is a separate column from the ID key, and nothing in this map makes
            // it unique.
            this.Property(t => t.REPAIR_ORDER_NO).HasColumnName("REPAIR_ORDER_NO");
            this.Property(t => t.OBU_NO).HasColumnName("OBU_NO");
            this.Property(t => t.USER_NO).HasColumnName("USER_NO");
            this.Property(t => t.OWNER_NAME).HasColumnName("OWNER_NAME");
            this.Property(t => t.VEHICLE_PLATE_NO).HasColumnName("VEHICLE_PLATE_NO");
            this.Property(t => t.VEHICLE_CLASS).HasColumnName("VEHICLE_CLASS");
            this.Property(t => t.REGISTER_DATE).HasColumnName("REGISTER_DATE");
            this.Property(t => t.REPORT_DATE).HasColumnName("REPORT_DATE");
            this.Property(t => t.REPORTER).HasColumnName("REPORTER");
            this.Property(t => t.TEL_NO).HasColumnName("TEL_NO");
            this.Property(t => t.MOBILE_TEL_NO).HasColumnName("MOBILE_TEL_NO");
            this.Property(t => t.MAX_PRICE).HasColumnName("MAX_PRICE");
            this.Property(t => t.AGENT_NO).HasColumnName("AGENT_NO");
            this.Property(t => t.CLIENT_IP).HasColumnName("CLIENT_IP");
            this.Property(t => t.FACE_STATUS).HasColumnName("FACE_STATUS");
            this.Property(t => t.REPAIR_TYPE).HasColumnName("REPAIR_TYPE");
            this.Property(t => t.REPAIRED_COMMENT).HasColumnName("REPAIRED_COMMENT");
            this.Property(t => t.SPARE_OBU_NO).HasColumnName("SPARE_OBU_NO");
            this.Property(t => t.SPARE_OBU_PRICE).HasColumnName("SPARE_OBU_PRICE");
            this.Property(t => t.SPARE_OBU_ISSUE_DATE).HasColumnName("SPARE_OBU_ISSUE_DATE");
            this.Property(t => t.STATUS).HasColumnName("STATUS");
            this.Property(t => t.CURRENT_HANDLER).HasColumnName("CURRENT_HANDLER");
            this.Property(t => t.CONFIRM_REPAIRED).HasColumnName("CONFIRM_REPAIRED");
            this.Property(t => t.DISPOSE_TYPE).HasColumnName("DISPOSE_TYPE");
            this.Property(t => t.IS_RETURNED_SPARE_OBU).HasColumnName("IS_RETURNED_SPARE_OBU");
            this.Property(t => t.RETURNED_COMMENT).HasColumnName("RETURNED_COMMENT");
            // The CREATED_ and MODIFY_ columns are ordinary values here, and this map does not
            // fill them in.
            this.Property(t => t.CREATED_BY).HasColumnName("CREATED_BY");
            this.Property(t => t.CREATED_DATE).HasColumnName("CREATED_DATE");
            this.Property(t => t.MODIFY_BY).HasColumnName("MODIFY_BY");
            this.Property(t => t.MODIFY_DATE).HasColumnName("MODIFY_DATE");
            // SUPPLIER and SPEC_NAME are stored beside SUPPLIER_ID and SPEC_ID as independent
            // columns; nothing in this map ties each pair together.
            this.Property(t => t.SUPPLIER).HasColumnName("SUPPLIER");
            this.Property(t => t.SUPPLIER_ID).HasColumnName("SUPPLIER_ID");
            this.Property(t => t.SPEC_NAME).HasColumnName("SPEC_NAME");
            this.Property(t => t.SPEC_ID).HasColumnName("SPEC_ID");
            // A property later added to REPAIR_ORDERS still maps by convention to a same-named
            // column, even without a line here.
            this.Property(t => t.ORDER_TYPE).HasColumnName("ORDER_TYPE");
        }
    }
}
