/*
 * Factory contract that hands out the browser environment and builds a named IGalretiaWebBrowser
 * for a given environment, with options defaulting to null.
 */
using System.Windows.Interop;
using Dazzle.Logger;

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
