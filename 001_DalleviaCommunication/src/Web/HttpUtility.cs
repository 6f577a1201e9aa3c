using System.Net;

namespace Dallevia.Web
{
    /// <summary>
    /// HTML and URL encoding, handed on to System.Net.WebUtility.
    /// </summary>
    public class HttpUtility
    {
        public static string HtmlDecode(string Html)
        {
            return WebUtility.HtmlDecode(Html);
        }

        public static string UrlEncode(string Url)
        {
            return WebUtility.UrlEncode(Url);
        }
    }
}
