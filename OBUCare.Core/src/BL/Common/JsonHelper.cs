/*
 * Turns JSON text into a T, creating a new JavaScriptSerializer on every call.
 */
using System.Web.Script.Serialization;

namespace OBUCare.Core.BL.Common
{
    public static class JsonHelper
    {
        public static T JsonDeserialize<T>(string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
