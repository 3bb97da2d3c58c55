/*
 * Extends HttpRequest to choose a client IP: the connection address unless an X-Forwarded-For
 * header exists, then the last header entry outside the private and link-local ranges checked
 * below; any parse failure yields 0.0.0.0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace OBUCare.Web.Infrastructure
{
    public static class RequestHelper
    {
        public static string GetClientIpAddress(this HttpRequest request)
        {
            const string defaultIpAddress = "0.0.0.0";
            
            try
            {
                string ip = request.UserHostAddress;
                // Parsing only validates the connection address; a malformed value throws into the
                // catch.
                IPAddress address = IPAddress.Parse(ip);

                string forwardHeader = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                if (string.IsNullOrEmpty(forwardHeader))
                    return ip;

                string[] addresses = forwardHeader.Split(',').Select(item => item.Trim()).ToArray();
                List<string> filtered = addresses.Where(item => !IsPrivateIpAddress(item)).ToList();
                return filtered.Any() ? filtered.Last() : ip;
            }
            catch (System.Exception)
            {
                return defaultIpAddress;
            }
        }

        static bool IsPrivateIpAddress(string ipAddress)
        {
            IPAddress address = IPAddress.Parse(ipAddress);
            byte[] bytes = address.GetAddressBytes();
            if (bytes[0] == 10) return true;
            if (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31) return true;
            if (bytes[0] == 192 && bytes[1] == 168) return true;
            if (bytes[0] == 169 && bytes[1] == 254) return true;

            return false;
        }
    }
}
