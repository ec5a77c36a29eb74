/*
 * Wraps a CefSharp WPF ChromiumWebBrowser behind IGalretiaWebBrowser so callers can load pages,
 * bind .NET objects for JavaScript, run script functions and watch loading and title changes. The
 * constructor wires the context-menu, request, keyboard and popup handlers, which decide
 * navigation, headers, cookies and popups for this control. Most members marshal onto the
 * control's Dispatcher. Members that need a live native browser either defer until
 * IsBrowserInitializedChanged reports true or skip the action before that.
 */
using CefSharp;
using CefSharp.JavascriptBinding;
using CefSharp.Wpf;
using Dazzle.BaseClassLibrary.Net;
using Lanrora.Browsers.CustomEventHandler;
using Lanrora.Browsers.Handlers;
using Dazzle.Logger;
using System;
using System.Collections.Generic;
using System.Windows;
using IENativeMethods;
using System.Windows.Navigation;

namespace Lanrora.Browsers
{
    public class ChromeBrowser : IGalretiaWebBrowser
    {
        /// <summary>
        /// The single control every member acts on; it is created once in the constructor and
        /// handed out as the UIElement.
        /// </summary>
        private ChromiumWebBrowser browser;

        public ChromeBrowser(BrowserOptions options)
        {
            browser = new ChromiumWebBrowser();
            // A null options object counts as disabling the context menu, so Chromium's default
            // menu stays only when options is given with disableContextMenu false; the request
            // handler gets the same options, null included.
            if (options is null || options.disableContextMenu)
                browser.MenuHandler = new MenuHandler();
            browser.RequestHandler = new RequestHandler(options);
            browser.KeyboardHandler = new KeyboardHandler();
            // Intercepts popups, blocking some schemes, handing some to the system and opening the
            // rest in owned WPF windows.
            browser.LifeSpanHandler = new LifespanHandler();

            browser.LoadingStateChanged += OnLoadingStateChanged;
            // With no name converter, bound .NET member names reach JavaScript exactly as declared
            // instead of being camel-cased.
            browser.JavascriptObjectRepository.NameConverter = null;
            // Routes keyboard input through the IME-aware handler so composed text input reaches
            // the page.
            browser.WpfKeyboardHandler = new CefSharp.Wpf.Experimental.WpfImeKeyboardHandler(browser);
            RecordNavigationUrls = false;
        }

        public UIElement GetUIElement { get { return browser; } }

        public bool RecordNavigationUrls { get; set; }

        public void LoadURL(string url)
        {
            // Dispatches to the control's thread so this works from any caller thread; Invoke
            // blocks until the delegate has run.
            browser.Dispatcher.Invoke(delegate
            {
                if (browser.IsBrowserInitialized)
                {
                    Tracer.Browsers.Trace("CefBrowser: Loading the URL: {0}", url);
                    browser.Load(url);
                }
                else
                {
                    Tracer.Browsers.Trace("Browser not yet Initialized");
                    // Defers the load: the URL is captured in a handler that loads it once
                    // initialization reports true, and every call made in this state adds its own
                    // handler.
                    browser.IsBrowserInitializedChanged += (sender, e) => LoadOnBrowserInitialized(sender, e, url);
                }
            });
        }

        private void LoadOnBrowserInitialized(object sender, DependencyPropertyChangedEventArgs e, string url)
        {
            browser.Dispatcher.Invoke(delegate
            {
                // The change event also fires on a transition to false, so only a true new value
                // triggers the load.
                if ((bool)e.NewValue)
                {
                    Tracer.Browsers.Trace("Browser is now Initialized" + "\n CefBrowser: Loading the URL: {0}", url);
                    browser.Load(url);
                }
            });
        }

        public void Focus()
        {
            browser.Dispatcher.Invoke(delegate
            {
                if (browser.IsBrowserInitialized)
                    browser.Focus();
                else
                    browser.IsBrowserInitializedChanged += (sender, e) =>
                    {
                        Tracer.Browsers.Trace("Browser is now Initialized" + "\n Focusing the browser");
                        // Same deferral as LoadURL: focus is applied only when the initialized
                        // flag turns true, again through the dispatcher.
                        if ((bool)e.NewValue)
                        {
                            _ = browser.Dispatcher.Invoke(() => browser.Focus());
                        }
                    };
            });
        }

        public object GetJavaScriptObjectRepository()
        {
            return browser.JavascriptObjectRepository;
        }

        /// <summary>
        /// Registers jsObjRepo under the JavaScript name bindingParam ("external" by default) with
        /// default BindingOptions; needsAsyncBinding selects promise-based async binding. A null
        /// jsObjRepo instead removes every bound object.
        /// </summary>
        public void SetJavaScriptObjectRepository(object jsObjRepo, string bindingParam = "external", bool needsAsyncBinding = false)
        {
            try
            {
                var options = new BindingOptions();
                if (jsObjRepo != null)
                {
                    Tracer.Browsers.Trace("CefSharp : Registering Scripthost object for Javascript Binding : " + bindingParam);
                    browser.JavascriptObjectRepository.Register(bindingParam, jsObjRepo, needsAsyncBinding, options);
                }
                else
                {
                    Tracer.Browsers.Trace("UnRegister currently bound objects from the repository");
                    browser.JavascriptObjectRepository.UnRegisterAll();
                }
            }

            catch (Exception)
            {
                throw;
            }
        }

        public Visibility _Visibility
        {
            get
            {
                return browser.Visibility;
            }

            set
            {
                browser.Dispatcher.Invoke(delegate
                {
                    browser.Visibility = value;
                });
            }
        }

        public string Address { get => browser.Address; set => browser.Address = value; }
        public IENativeMethods.ICustomDoc Document { get => null; }

        public void DownloadHandlerEvent(IDownloadHandler downloadHandler)
        {
            browser.DownloadHandler = downloadHandler;
        }

        public double Width()
        {
            return browser.ActualWidth;
        }

        public double Height()
        {
            return browser.ActualHeight;
        }

        public void Refresh()
        {
            browser.Reload();
        }

        public void Navigated(NavigatedEventHandler navigatedEventHandler)
        {
            return;
        }

        public event EventHandler<GalretiaDocumentTitleChangedEventArgs> OnTitleChangedEvent;

        /// <summary>
        /// Each call adds another forwarding subscription; the handler gets the control as sender
        /// and the raw dependency-property args, whose NewValue holds the new title.
        /// </summary>
        public void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler)
        {
            browser.TitleChanged += (s, e) =>
            {
                eventHandler(s, e);
            };
        }


        /// <summary>
        /// Translates CefSharp's loading-state event into Galretia args carrying only IsLoading. No
        /// dispatcher hop happens, so subscribers run on whatever thread raised the control's
        /// event. It does nothing when there are no subscribers.
        /// </summary>
        public void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {

            if (LoadingStateChanged != null)
            {
                var eventArgs = new GalretiaLoadingStateChangedEventArgs(args.IsLoading);
                LoadingStateChanged(this, eventArgs);
            }
        }

        public event EventHandler<GalretiaLoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        /// <summary>
        /// EvaluateScriptAsync with args builds a call to the function called name, e.g. name "f"
        /// with args 1 and "x" runs f(1, "x"). The returned task is discarded, so this returns once
        /// evaluation has started, and script errors never reach the catch, which only sees
        /// dispatch failures.
        /// </summary>
        public void InvokeScript(string name, params object[] args)
        {

            Tracer.Web.Trace("CefInvokeScript begins : " + name);

            try
            {
                browser.Dispatcher.Invoke(delegate
                {
                    _ = browser.EvaluateScriptAsync(name, args);
                });
            }

            catch (Exception ex)
            {
                Tracer.Web.Trace("CefInvokeScript Exception " + ex.Message);
                throw;
            }

            Tracer.Web.Trace("CefInvokeScript ends : " + name);

        }

        /// <summary>
        /// The delegate awaits the evaluation, but nothing waits for the delegate's own task, so
        /// "ends" can be logged before the script has finished.
        /// </summary>
        public void InvokeScriptAsync(string name, params object[] args)
        {
            Tracer.Web.Trace("CefInvokeScriptAsync begins : " + name);
            try
            {
                browser.Dispatcher.Invoke(async delegate
                {
                    await browser.EvaluateScriptAsync(name, args);
                });
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("CefInvokeScriptAsync Exception : " + ex.Message);
                throw;
            }
            Tracer.Web.Trace("CefInvokeScriptAsync ends : " + name);
        }

        private System.Threading.Tasks.Task<JavascriptResponse> evaluateScript(string name, object[] args)
        {
            return browser.Dispatcher.Invoke(async () => await browser.EvaluateScriptAsync(name, args));
        }

        public void LoadedEvent(RoutedEventHandler eventHandler)
        {
            browser.Loaded += eventHandler;
        }

        public SHDocVw.WebBrowser GetActiveXHandle()
        {
            return null;
        }

        /// <summary>
        /// Closes the native browser with force set, so the page's beforeunload handlers cannot
        /// hold up the close; before initialization nothing happens.
        /// </summary>
        public void CloseBrowser()
        {
            browser.Dispatcher.Invoke(delegate
            {
                if (browser.IsBrowserInitialized)
                {
                    browser?.GetBrowser()?.CloseBrowser(true);
                }
            });
        }

        public void GoBack()
        {
            // Both checks make the call a no-op before initialization or at the end of history;
            // unlike most members these read the control on the calling thread.
            if (browser.IsBrowserInitialized && browser.CanGoBack)
                browser.Back();
        }

        public void GoForward()
        {
            if (browser.IsBrowserInitialized && browser.CanGoForward)
                browser.Forward();
        }

        public void DeleteCookies()
        {
            // Uses the global cookie manager, so every browser on the global request context loses
            // its cookies, not just this control.
            Cef.GetGlobalCookieManager().DeleteCookies();
        }

        public List<Dazzle.BaseClassLibrary.Net.Cookie> GetCookies(string uri)
        {
            return null;
        }

        public void SetCookies(List<Dazzle.BaseClassLibrary.Net.Cookie> cookies)
        {
        }
    }
}
