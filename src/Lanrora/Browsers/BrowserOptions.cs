/*
 * Holds the settings for one browser given to the factory: cookies and extra headers, an ICA
 * download callback, resource-filter and system-browser flags, an origin policy and URL
 * interception data.
 */
using System.Collections.Generic;

namespace Lanrora.Browsers
{
    public class BrowserOptions
    {
        /// <summary>
        /// This is a struct, so editing a copy of interceptUrl does not change the options until
        /// the whole struct is assigned back.
        /// </summary>
        public struct InterceptURL
        {
            public string PostLogoutRedirectUri;
            public string StoreUrl;
            public bool CancelRequest;
            public System.EventHandler<System.EventArgs> NavigationStarting { get; set; }
        }

        public Dictionary<string, string> CookiesForAllUrls;
        public Dictionary<string, string> additionalHeaders;
        public IcaFileDownloadCallback icaFileDownloadCallback;
        public bool allowWebResourceFilter = false;
        public bool openInSystemBrowser = false;  // chromium feature: if set to true, this launches PWA in microsoft edge in system browser 
        public BridgeOriginPolicy bridgeOriginPolicy;
        public InterceptURL interceptUrl;
    }
}
