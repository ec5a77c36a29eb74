/*
 * Controls popups opened from a browser. URLs with a denied scheme are dropped, whitelisted
 * non-web schemes go to the system through process start, and everything else opens in a new
 * ChromiumWebBrowser hosted in an owned WPF Window. That window stays hidden until CEF reports the
 * popup created and is closed when CEF closes the popup; the window's Closed handler then disposes
 * the browser. The same instance becomes the popup's lifespan handler, so nested popups follow
 * these rules too.
 */
using CefSharp;
using CefSharp.Wpf;
using Lanrora.Browsers.Handlers;
using Dazzle.Logger;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

namespace Lanrora.Browsers
{
    /// <summary>
    /// Implement <see cref="ILifeSpanHandler"/> to handle events related to browser life span.
    /// </summary>
    public class LifespanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// BeforePopup implementation.
        /// Blocks or hands off URLs by their scheme, otherwise opens the popup in a new window.
        /// </summary>
        bool ILifeSpanHandler.OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl,
            string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture,
            IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // The out parameter needs a value on the early-return paths; returning true with it
            // null cancels the popup.
            newBrowser = null;
            var scheme = UrlHelper.ValidateUrlScheme(targetUrl);
            if (scheme == UrlHelper.SchemeReturnValues.SCHEME_DENIED)
            {
                Tracer.Handlers.Trace("Preventing the URL from being opened as it doesn't contain a whitelisted scheme");
                return true;
            }
            if (scheme == UrlHelper.SchemeReturnValues.SCHEME_WHITELISTED_SYSTEMBROWSER)
            {
                Tracer.Handlers.Trace("URL does not correspond a HTTP/HTTP request but has a whitelisted scheme - allowing it to be opened");
                UrlHelper.OpenUrlUsingProcessStart(targetUrl);
                return true;
            }
            var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
            ChromiumWebBrowser chromiumBrowser = null;

            // An int.MinValue coordinate or size becomes NaN, which leaves that value to WPF's
            // defaults; e.g. X=100, Y=int.MinValue, Width=400, Height=int.MinValue gives Left 100,
            // Top NaN, Width 400, Height NaN.
            var windowX = windowInfo.X == int.MinValue ? double.NaN : windowInfo.X;
            var windowY = windowInfo.Y == int.MinValue ? double.NaN : windowInfo.Y;
            var windowWidth = windowInfo.Width == int.MinValue ? double.NaN : windowInfo.Width;
            var windowHeight = windowInfo.Height == int.MinValue ? double.NaN : windowInfo.Height;

            // WPF objects are created on the opener's dispatcher, and Invoke blocks, so
            // chromiumBrowser is set before it is returned below.
            chromiumWebBrowser.Dispatcher.Invoke(() =>
            {
                var parentWindow = Window.GetWindow(chromiumWebBrowser);

                chromiumBrowser = new ChromiumWebBrowser();
                chromiumBrowser.SetAsPopup();

                chromiumBrowser.LifeSpanHandler = this;
                chromiumBrowser.MenuHandler = new MenuHandler();
                chromiumBrowser.KeyboardHandler = new KeyboardHandler();
                // A PopupRequestHandler replaces the main handler, so navigation in the popup is
                // judged by its rules and gets no configured headers or cookies.
                chromiumBrowser.RequestHandler = new PopupRequestHandler();

                var window = new Window
                {
                    Left = windowX,
                    Top = windowY,
                    Width = windowWidth,
                    Height = windowHeight,
                    Content = chromiumBrowser,
                    Owner = parentWindow,
                    Title = targetFrameName
                };
                // Lets the modeless window receive keyboard input when it runs under a Windows
                // Forms message loop.
                ElementHost.EnableModelessKeyboardInterop(window);

                // EnsureHandle creates the native handle without showing the window, giving CEF a
                // parent handle while the window stays hidden.
                var handle = new WindowInteropHelper(window).EnsureHandle();

                //Set as windowless (Alloy handle)
                windowInfo.SetAsWindowless(handle);
                // Disposing the hosted browser on close releases the native popup; clearing
                // Content means later checks against this window find no browser.
                window.Closed += (o, e) =>
                {
                    Window thisWindow = o as Window;
                    if (thisWindow != null)
                    {
                        if (thisWindow.Content is IWebBrowser)
                        {
                            ((IWebBrowser)thisWindow.Content).Dispose();
                            thisWindow.Content = null;
                        }
                    }
                };
            });
            newBrowser = chromiumBrowser;
            // False lets CEF create the popup inside newBrowser rather than in a window of its
            // own.
            return false;
        }

        void ILifeSpanHandler.OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
            // Only a popup that is the direct Content of its window is shown, so a browser nested
            // inside other layout is left alone.
            if (!browser.IsDisposed && browser.IsPopup)
            {
                var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
                chromiumWebBrowser.Dispatcher.Invoke(() =>
                {
                    var window = Window.GetWindow(chromiumWebBrowser);
                    if (window != null && window.Content == browserControl)
                    {
                        window.Show();  // Window.Show should called in UI thread
                    }
                });
            }
        }

        bool ILifeSpanHandler.DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // Returning false lets CEF continue its default close sequence.
            return false;
        }

        void ILifeSpanHandler.OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
            if (!browser.IsDisposed && browser.IsPopup)
            {
                var chromiumWebBrowser = (ChromiumWebBrowser)browserControl;
                chromiumWebBrowser.Dispatcher.Invoke(() =>
                {
                    var window = Window.GetWindow(chromiumWebBrowser);
                    // Closing the host window runs its Closed handler, which disposes the browser.
                    if (window != null && window.Content == browserControl)
                    {
                        window.Close();  // Window.Close should called in UI thread
                    }
                });
            }
        }
    }
}
