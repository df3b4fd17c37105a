using System;

namespace Autodesk.SmartMonkey.Utility
{
    public class CommonUtilities
    {
        public static string EncodeQueryString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Percent-encodes all but the unreserved characters of RFC 3986.
            return Uri.EscapeDataString(value);
        }
    }
}
