using Dazzle;

namespace Browsers
{
    public class GALRETIABrowserInstance
    {
        /// <summary>
        /// Reads the setting on every call, so changing it affects only browsers and environments
        /// created afterwards.
        /// </summary>
        public WebviewType GetWebViewType()
        {
            // return the webview type set by the user from settings.
            return Config.EdgeChromiumEnabled ? WebviewType.Edge : WebviewType.IE;
        }
    }
}
