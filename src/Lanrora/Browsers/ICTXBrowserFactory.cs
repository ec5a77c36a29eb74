using System.Windows.Interop;
using Dazzle.Logger;
using Dazzle.Platform;

namespace Lanrora.Browsers
{
    /// <summary>
    /// Unified interface for Browser Factory.
    /// </summary>
    public interface ICTXBrowserFactory
    {
        IGalretiaWebBrowser GetBrowser(global::Browsers.IBrowserEnvironment environment, string name, BrowserOptions options = null);
        global::Browsers.IBrowserEnvironment GetBrowserEnvironment();
    }
}
