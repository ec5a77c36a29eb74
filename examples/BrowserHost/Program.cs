using System;
using System.Windows;
using Browsers;
using Dazzle.CustomMessageBox;
using Lanrora.Browsers;

namespace BrowserHost
{
    /// <summary>
    /// A host program's part: one window that shows the browser the factory chooses, and opens the
    /// address given on the command line.
    /// </summary>
    public static class Program
    {
        private const string DefaultAddress = "https://example.com/";

        private static readonly GALRETIABrowserFactory Factory = new GALRETIABrowserFactory();
        private static Window _window;
        private static string _address;
        private static IBrowserEnvironment _environment;
        private static IGalretiaWebBrowser _browser;

        [STAThread]
        public static void Main(string[] args)
        {
            _address = args.Length > 0 ? args[0] : DefaultAddress;
            var application = new Application();
            _window = new Window { Width = 1024, Height = 768 };
            // Gives the AAD SSO popups their owner.
            _window.Loaded += EdgeBrowser.OnMainWindowLoaded;
            // The environment reports its errors on the synchronization context that is current
            // when it is initialized, so it starts once the application runs.
            application.Startup += (sender, e) => StartBrowser();
            application.Run(_window);
        }

        private static void StartBrowser()
        {
            _environment = Factory.GetBrowserEnvironment();
            _environment.OnBrowserError += (sender, e) => MessageBoxProvider.Show(e.Error.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            _environment.OnBrowserRestartRequested += (sender, e) => RestartBrowser();
            _environment.Initialize();

            var options = new BrowserOptions { bridgeOriginPolicy = new BridgeOriginPolicy(new[] { _address }) };
            _browser = Factory.GetBrowser(_environment, "Main", options);
            _window.Content = _browser.GetUIElement;
            _browser.LoadURL(_address);
        }

        private static void RestartBrowser()
        {
            _browser.CloseBrowser();
            _environment.Dispose();
            StartBrowser();
        }
    }
}
