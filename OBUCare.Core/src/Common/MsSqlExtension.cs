/*
 * Rebuilds a SqlHierarchyId from its serialized bytes, returning SqlHierarchyId.Null for a null or
 * empty array without reading anything.
 */
using System.IO;
using Microsoft.SqlServer.Types;

namespace OBUCare.Core.Common
{
    public static class MsSqlExtension
    {
        public static SqlHierarchyId ToSqlHierarchyId(this byte[] hid_byte)
        {
            SqlHierarchyId hid = SqlHierarchyId.Null;
            if (hid_byte != null && hid_byte.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(hid_byte))
                {
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        // Read fills hid from the binary form in the stream; both wrappers are
                        // disposed afterward.
                        hid.Read(reader);
                    }
                }
            }

            return hid;
        }
    }
}
