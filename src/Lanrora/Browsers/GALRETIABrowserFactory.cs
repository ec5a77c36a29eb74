/*
 * Chooses browser and environment implementations from the Edge-enabled setting read through
 * GALRETIABrowserInstance. Edge types are returned when the setting is on, and IE types otherwise.
 */
namespace Lanrora.Browsers
{    
    public class GALRETIABrowserFactory : ICTXBrowserFactory
    {      

        public IGalretiaWebBrowser GetBrowser(global::Browsers.IBrowserEnvironment environment, string name, BrowserOptions options = null)
        {
            global::Browsers.GALRETIABrowserInstance browserInstance = new global::Browsers.GALRETIABrowserInstance();
            // The setting is read again on every call, so a browser and an environment obtained at
            // different times can disagree if the setting changes in between.
            if (browserInstance.GetWebViewType().Equals(global::Browsers.WebviewType.Edge))
            {
                    // options may be null, its default, and is passed through to EdgeBrowser as
                    // is.
                    return new EdgeBrowser(options,environment,name);
            }
            return new IEBrowser();
        }

        public global::Browsers.IBrowserEnvironment GetBrowserEnvironment()
        {
            {
                global::Browsers.GALRETIABrowserInstance browserInstance = new global::Browsers.GALRETIABrowserInstance();
                if (browserInstance.GetWebViewType().Equals(global::Browsers.WebviewType.Edge))
                {
                    return new global::Browsers.EdgeBrowserEnvironment();
                }
                else if (browserInstance.GetWebViewType().Equals(global::Browsers.WebviewType.IE))
                {
                    return new global::Browsers.IEBrowserEnvironment();
                }
                // GetWebViewType returns only Edge or IE, so one of the branches above always
                // returns first.
                return null;
            }
        }
    }
}
