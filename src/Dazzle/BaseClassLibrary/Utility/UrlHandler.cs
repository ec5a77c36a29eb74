using System;

namespace Dazzle.BaseClassLibrary.Utility
{
    public static class UrlHandler
    {
        /// <summary>
        /// The address without its query and fragment, which carry codes and tokens. Input that is
        /// no absolute address comes back as it is.
        /// </summary>
        public static string GetUrlForLogs(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return url;

            return uri.GetLeftPart(UriPartial.Path);
        }
    }
}
