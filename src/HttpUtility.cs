using System;

namespace Belvizo
{
    /// <summary>
    /// Form-style URL encoding for request values (UTF-8, space as '+'), and its reverse for the
    /// values the server sends back.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string str)
        {
            if (str == null)
            {
                return null;
            }
            return Uri.EscapeDataString(str).Replace("%20", "+");
        }

        public static string UrlDecode(string str)
        {
            if (str == null)
            {
                return null;
            }
            return Uri.UnescapeDataString(str.Replace('+', ' '));
        }
    }
}
