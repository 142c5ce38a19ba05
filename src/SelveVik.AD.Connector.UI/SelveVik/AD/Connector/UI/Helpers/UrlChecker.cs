using System;

namespace SelveVik.AD.Connector.UI.Helpers
{
    public static class UrlChecker
    {
        /// <summary>
        /// True for an absolute http or https URL.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
