/*
 * Hosts a WPF WebView2 control as an IGalretiaWebBrowser. The constructor wires the navigation
 * events and waits for the shared environment to be ready; the handler that Initialize attaches to
 * the control's Loaded event then configures settings, handlers and the user agent, and raises
 * EdgeBrowserReadyEvent. Most public calls run on the control's dispatcher and, until the view is
 * ready, queue themselves on that event instead of running. Static counters shared by every
 * instance let a failure during any view's setup be reported to the environment once, after no
 * setup is still in flight. Navigation handling catches custom-scheme and redirect URIs for
 * sign-in, forwards EPA-scheme URLs, adds cookies and headers, and takes away the exposed script
 * object when the top-level view heads to an HTTP(S) origin the bridge policy does not trust.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Browsers;
using Browsers.Exceptions;
using Dazzle;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Utility;
using Lanrora.Browsers.CustomEventHandler;
using Lanrora.Browsers;
using Dazzle.Logger;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Shared;
using SHDocVw;
using SentryCrashReportingHelper;


namespace Lanrora.Browsers;

public class EdgeBrowser : IGalretiaWebBrowser
{
    /// <summary>
    /// The one control this instance wraps. It is created in the constructor and disposed only by
    /// CloseBrowser.
    /// </summary>
    WebView2 edgeWebView;
    /// <summary>
    /// Assigned by Initialize. NewWindowRequested reuses it so that popups are initialized against
    /// the same environment as this view.
    /// </summary>
    CoreWebView2Environment webView2Environment;
    static bool isTestInstance;
    IBrowserEnvironment _browserEnvironment;
    string _browserFriendlyName;
    /// <summary>
    /// Holds a single handler, which SetAADOAuthHandler replaces rather than combines.
    /// HandleAADSSOEvent invokes it whenever a redirect pattern matches.
    /// </summary>
    event EventHandler aadOauthCodeEventHandler;
    /// <summary>
    /// Serves as a queue of deferred actions such as visibility, focus, navigation and bridge
    /// setup. It is raised at most once per instance, because the setup guard blocks a second run
    /// after ready or disposal.
    /// </summary>
    event EventHandler EdgeBrowserReadyEvent;
    /// <summary>
    /// Becomes true only after a successful setup, and goes back to false when CloseBrowser
    /// disposes the control.
    /// </summary>
    private bool IsEdgeBrowserReady { get; set; }
    bool isEdgeBrowserDisposed;

    /// <summary>
    /// May be null. Most paths test it with ?., and a null value sends NewWindowRequested down the
    /// popup sign-in branch instead.
    /// </summary>
    public BrowserOptions browserOptions;

    /// <summary>
    /// Static, so every instance's popups share whichever window OnMainWindowLoaded saw last.
    /// </summary>
    static Window MainWindow;

    /// <summary>
    /// These named HResults are matched in the setup catch filter and in the out-of-memory
    /// classification inside CoreWebView2_ProcessFailed.
    /// </summary>
    const int WindowsStationShuttingDownHResult = unchecked((int)0x800704F0);
    const int OutOfMemoryHResult = unchecked((int)0xE0000018);
    const int InvalidImageHashHResult = unchecked((int)0xC0000428);

    /// <summary>
    /// Shared by all instances. It counts the views whose Loaded handler has entered setup and not
    /// yet left it. While it is above zero, process failures are stored as setup failures rather
    /// than reported straight away.
    /// </summary>
    static int InitInProgressCount = 0;
    /// <summary>
    /// Once set by any instance, this blocks setup in every instance through the guard in the
    /// Loaded handler. It stays set until RecreateOnFailureDuringInit clears it.
    /// </summary>
    static bool FailureDuringInit = false;
    /// <summary>
    /// Holds the exception that RecreateOnFailureDuringInit hands to the environment. Each later
    /// failure overwrites it, so only the most recent one is reported.
    /// </summary>
    static Exception LastInitErrorException = null;

    /// <summary>
    /// The bridge fields record the object and name given to AddHostObjectToScript. The top-level
    /// navigation check uses them, and _bridgeCurrentlyExposed keeps removal from running twice.
    /// </summary>
    private object _bridgeHostObject;
    private string _bridgeBindingName;
    private bool _bridgeCurrentlyExposed;
    private BridgeOriginPolicy _bridgeOriginPolicy;

    /// <summary>
    /// A policy set through SetBridgeOriginPolicy takes precedence over the one in the options.
    /// When both are null, the untrusted-origin check in OnNavigationStarting is off.
    /// </summary>
    private BridgeOriginPolicy EffectiveBridgePolicy => _bridgeOriginPolicy ?? browserOptions?.bridgeOriginPolicy;

    public EdgeBrowser(BrowserOptions options, IBrowserEnvironment environment, string name)
    {
        browserOptions = options;
        _browserEnvironment = environment;
        _browserFriendlyName = name;

        // The handlers are attached before any setup starts, so that the first
        // InitializationCompleted and navigation events are caught.
        edgeWebView = new WebView2();
        edgeWebView.CoreWebView2InitializationCompleted += OnInitializationCompleted;
        edgeWebView.NavigationStarting += OnNavigationStarting;
        edgeWebView.NavigationCompleted += OnNavigationCompleted;

        // The view is set up on its Loaded event, with the environment the factory made, so it
        // waits for that environment to be initialized.
        var edgeEnvironment = (EdgeBrowserEnvironment)environment;
        if (edgeEnvironment.IsInitialized)
        {
            // Initialize contains no await outside its lambda, so it completes synchronously. The
            // discarded task is therefore already finished.
            _ = Initialize(edgeEnvironment.webView2Environment);
        }
        else
        {
            // Runs when the environment finishes initializing, with Initialize attaching the
            // Loaded handler only at that point.
            edgeEnvironment.OnInitialized += (sender, args) =>
            {
                _ = Initialize(edgeEnvironment.webView2Environment);
                // A view loaded before the environment was ready gets no further Loaded event.
                if (edgeWebView.IsLoaded)
                {
                    // Re-raising LoadedEvent runs every Loaded handler, which includes the one
                    // Initialize just added and any added through LoadedEvent().
                    edgeWebView.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
                }
            };
        }
    }

    /// <summary>
    /// The sender must be a DependencyObject that sits inside a Window, or the cast fails.
    /// </summary>
    public static void OnMainWindowLoaded(object sender, EventArgs args)
    {
        MainWindow = Window.GetWindow((DependencyObject)sender);
    }
   
    /// <summary>
    /// SSP handle used to route EPA requests to SSP (then to Receiver).
    /// </summary>
    public nint SspHandle { get; set; }

    /// <summary>
    /// Config.xml url to which Receiver posts the EPA response.
    /// </summary>
    public string ConfigUrl { get; set; }


    private async Task Initialize(CoreWebView2Environment environment)
    {
        webView2Environment = environment;

        // Loaded can fire more than once for the same control, so each run of this handler passes
        // through the guard below.
        edgeWebView.Loaded += async (sender, args) =>
        {
            // isShuttingDown skips the recreate step in finally, and isInitializing marks a run
            // that incremented the shared counter.
            bool isShuttingDown = false;
            bool isInitializing = false;
            try
            {
                // Setup is skipped when the view is already ready, when it has been disposed, or
                // when any view has a pending setup failure.
                if (!IsEdgeBrowserReady && !isEdgeBrowserDisposed && !FailureDuringInit)
                {
                    InitInProgressCount++;
                    isInitializing = true;

                    Tracer.Browsers.Trace($"Invoked EnsureCoreWebView2Async for {_browserFriendlyName}");
                    SentryCrashReporting.AddBreadCrumb($"Invoked EnsureCoreWebView2Async for {_browserFriendlyName}");

                    // ConfigureAwait(true) resumes on the UI thread, because the CoreWebView2
                    // members used below must be called from that thread.
                    await edgeWebView.EnsureCoreWebView2Async(webView2Environment).ConfigureAwait(true);

                    edgeWebView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;

                    // Serves the folder WebModules/workspace under the install directory at the
                    // policy's workspace virtual host name, so pages there load from local files.
                    string assemblyPath = Path.Combine(Config.AnthemInstallDirectory, "WebModules", "workspace");
                    edgeWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                        BridgeOriginPolicy.WorkspaceVirtualHost,
                        assemblyPath,
                        CoreWebView2HostResourceAccessKind.Allow);


                    edgeWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;

                    edgeWebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = true;
                    edgeWebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                    edgeWebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                    edgeWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    // With the built-in dialogs turned off, WebView2 raises ScriptDialogOpening
                    // instead of showing them, and the handler below answers every dialog.
                    edgeWebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;

                    // Every dialog kind is accepted without showing anything. A confirm therefore
                    // returns true and a beforeunload lets the page leave.
                    edgeWebView.CoreWebView2.ScriptDialogOpening += (s, x) =>
                    {
                        switch (x.Kind)
                        {
                            case CoreWebView2ScriptDialogKind.Beforeunload:
                                x.Accept();
                                Tracer.Browsers.Trace($"Beforeunload dialog dismissed in {_browserFriendlyName}  {x.Message}");
                                break;
                            case CoreWebView2ScriptDialogKind.Alert:
                                x.Accept();
                                Tracer.Browsers.Trace($"Alert dialog dismissed in {_browserFriendlyName}  {x.Message}");
                                break;
                            case CoreWebView2ScriptDialogKind.Confirm:
                                x.Accept();
                                Tracer.Browsers.Trace($"Confirm dialog auto-accepted in {_browserFriendlyName}  {x.Message}");
                                break;
                            case CoreWebView2ScriptDialogKind.Prompt:
                                // Setting ResultText before Accept makes the page's prompt() call
                                // return an empty string.
                                x.ResultText = "";
                                x.Accept();
                                Tracer.Browsers.Trace($"Prompt dialog dismissed in {_browserFriendlyName}  {x.Message}");
                                break;
                            default:
                                x.Accept();
                                Tracer.Browsers.Trace($"Generic dialog dismissed in {_browserFriendlyName}  {x.Message}");
                                break;
                        }
                    };

                    // WebResourceRequested fires only for requests that match a filter.
                    // CoreWebView2_WebResourceRequested therefore runs only when the options allow
                    // it, and only for URIs containing "Resources".
                    if (CanAddResourceFilter())
                    {
                        edgeWebView.CoreWebView2.AddWebResourceRequestedFilter("*Resources*", CoreWebView2WebResourceContext.All);
                    }

                    CoreWebView2Settings settings = edgeWebView.CoreWebView2.Settings;
                    string currentUserAgent = settings.UserAgent;
                    // The result takes the form "<default agent> CWA/<Version>
                    // CWAWEBVIEW/<Version> <detailed win version>". The CWAWEBVIEW token is added
                    // only when unified authentication is enabled.
                    settings.UserAgent = currentUserAgent +
                                         $" CWA/{Config.Version}{(Config.IsUnifiedAuthenticationEnabled ? $" CWAWEBVIEW/{Config.Version}" : "")} {Config.detailedWinVersion}";

                    if (!string.IsNullOrEmpty(Config.CustomUserAgent))
                    {
                        // The custom token is appended after the agent string built above, so it
                        // always comes last.
                        edgeWebView.CoreWebView2.Settings.UserAgent += " UserAgent/" + Config.CustomUserAgent;
                    }

                    edgeWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                    edgeWebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                    edgeWebView.CoreWebView2.FrameCreated += OnFrameCreation;
                    edgeWebView.CoreWebView2.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
                    // If registering this handler throws NotImplementedException, the error is
                    // logged and setup continues without client certificate handling.
                    try
                    {
                        edgeWebView.CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
                    }
                    catch (NotImplementedException)
                    {
                        Tracer.Browsers.Error("Client certificate request registering failed");
                    }

                    // The flag is set before the event is raised, so deferred actions that check
                    // readiness, such as Refresh, take their direct path.
                    IsEdgeBrowserReady = true;
                    // Runs every queued action in the order it was subscribed.
                    EdgeBrowserReadyEvent?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (COMException e) when (e.HResult == WindowsStationShuttingDownHResult)
            {
                // do nothing; Environment/Controller is being invalidated because user is logging off
                // webview must be disposed since Environment creation is never being called
                isShuttingDown = true;
                // This exception leaves FailureDuringInit untouched, so other views are not
                // blocked and nothing is reported for recreation.
                SentryCrashReporting.AddBreadCrumb($"Ignoring exception while initializing {_browserFriendlyName}: (HResult: {e.HResult}) {e}", "SelfService", SentryCrashReporting.BreadcrumbLevel.Warning);
                Tracer.Browsers.Error($"Ignoring exception while initializing {_browserFriendlyName}: (HResult: {e.HResult}) {e}");
            }
            catch (Exception e)
            {
                // Any other exception marks a shared setup failure. That blocks setup in all views
                // and is reported once no setup is still in flight.
                FailureDuringInit = true;
                // The wrapped exception keeps only the original type name and HResult.
                LastInitErrorException = new global::Browsers.Exceptions.BrowserInitializationException($"{e.GetType()}: {e.HResult}");
                string message = $"Exception while initializing {_browserFriendlyName}: (HResult: {e.HResult}) {e}";
                SentryCrashReporting.AddBreadCrumb(message, "SelfService", SentryCrashReporting.BreadcrumbLevel.Warning);
                Tracer.Browsers.Error(message);
            }
            finally
            {
                // Only a load that the guard counted in is counted out, so a later Loaded event
                // (the view hidden and shown again) leaves the count as it is.
                if (isInitializing)
                {
                    InitInProgressCount--;
                }

                if (!isShuttingDown)
                {
                    // Runs after every Loaded event, including ones where the guard skipped setup.
                    // It acts only when the counter is zero and a failure is pending.
                    RecreateOnFailureDuringInit();
                }

            }
        };
    }

    public EventHandler GetAADOAuthHandler()
    {
        return aadOauthCodeEventHandler;
    }

    public void SetAADOAuthHandler(EventHandler handler)
    {
        // Replaces any earlier handler, since there is only ever one.
        aadOauthCodeEventHandler = handler;
    }

    private void OnFrameCreation(object sender, CoreWebView2FrameCreatedEventArgs e)
    {
        // Each new frame gets its own handler, so iframe navigations are also checked for the
        // sign-in redirect.
        e.Frame.NavigationStarting += OnFrameNavigationStarting;
    }

    private void OnFrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // The method name is used only in the trace written by HandleAADSSOEvent.
        string methodName = MethodBase.GetCurrentMethod().Name;
        CheckForAADSSOAuthResponse(e.Uri, methodName);
    }

    /// <summary>
    /// There are three outcomes. With options set and openInSystemBrowser on, the URL opens
    /// externally. With options set otherwise, WebView2's default window opens. With options null
    /// and AAD SSO enabled, the request is hosted in a PopUpWindow; if that setting is off too, the
    /// default window opens.
    /// </summary>
    async void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Leaving Handled false lets WebView2 open its default window whenever neither branch
        // below takes over.
        e.Handled = false;

        if (browserOptions is not null)
        {
            if (browserOptions.openInSystemBrowser)
            {
                e.Handled = true;
                UrlHelper.OpenUrlUsingProcessStart(e.Uri);
            }
        }
        else if (Config.AADSSOEnabled)
        {
            var popupWindow = new PopUpWindow();
            popupWindow.Owner = MainWindow;
            popupWindow.Show();

            // The deferral is taken before the await, so WebView2 waits for NewWindow to be set
            // instead of going ahead once this async void handler returns. It is completed at the
            // end.
            CoreWebView2Deferral deferral = e.GetDeferral();
            e.Handled = true;

            await popupWindow.edgeWebView.EnsureCoreWebView2Async(webView2Environment).ConfigureAwait(true);
            e.NewWindow = popupWindow.edgeWebView.CoreWebView2;
            // Popup navigations pass through OnNavigationStarting, so the custom-scheme, EPA and
            // redirect checks apply there too. The bridge check does not, because it requires the
            // sender to be this view's control.
            popupWindow.edgeWebView.NavigationStarting += OnNavigationStarting;
            // When script in the popup calls window.close(), the WPF popup window closes.
            popupWindow.edgeWebView.CoreWebView2.WindowCloseRequested += (popUp_sender, popUp_e) => CoreWebView2_WindowCloseRequested(popUp_sender, popUp_e, popupWindow);
            // Closes the popup if the parent view's process fails. Each popup adds its own handler
            // and takes it off again when it closes, so closed popups are not kept alive.
            EventHandler<CoreWebView2ProcessFailedEventArgs> closePopUpOnProcessFailed = (popUp_sender, popUp_e) => CoreWebView2_WindowCloseRequested(popUp_sender, popUp_e, popupWindow);
            edgeWebView.CoreWebView2.ProcessFailed += closePopUpOnProcessFailed;
            popupWindow.Closed += (popUp_sender, popUp_e) =>
            {
                if (!isEdgeBrowserDisposed)
                {
                    // A popup closed after CloseBrowser does not touch the disposed control's
                    // CoreWebView2.
                    edgeWebView.CoreWebView2.ProcessFailed -= closePopUpOnProcessFailed;
                }
            };

            deferral.Complete();
        }
    }

    private void CoreWebView2_WindowCloseRequested(object sender, object e, PopUpWindow popupWindow)
    {
        // Both sender and event args are ignored, and a null popup is skipped.
        popupWindow?.Close();
    }

    /// <summary>
    /// This also decides whether setup registers the "*Resources*" request filter.
    /// </summary>
    public bool CanAddResourceFilter() => browserOptions is not null && browserOptions.allowWebResourceFilter;

    public bool ShouldUseRemoteDebuggingPort() => !string.IsNullOrEmpty(Config.RemoteDebuggingPort);

    public bool ShouldAllowSSOForEdgeWebview() => Config.AllowSSOForEdgeWebview;

    public static void SetTestPremise()
    {
        // Static, so it affects every instance.
        isTestInstance = true;
    }

    void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        // The URL is read from the sender control's Source, not from the event args.
        string uri = (sender as WebView2).Source.ToString();
        if (RecordNavigationUrls)
        {
            Shared.EventManager.SendEvent("UrlNavigationFinished", this, new UrlNavigationFinishedEventArgs(DateTime.Now, uri, e.NavigationId));
            Tracer.Browsers.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: UrlNavigationFinished event fired");
        }

        if (!e.IsSuccess)
        {
            Tracer.Browsers.Error($"Navigation failed for source Url {UrlHandler.GetUrlForLogs(uri)} in webview {_browserFriendlyName} with error: {e.WebErrorStatus}");
            SentryCrashReporting.AddBreadCrumb($"Navigation failed in webview {_browserFriendlyName} with error: {e.WebErrorStatus}", "SelfService", SentryCrashReporting.BreadcrumbLevel.Debug);
        }
        else
        {
            Tracer.Browsers.Trace($"Navigation completed for Url : {UrlHandler.GetUrlForLogs(uri)} having navigation ID {e.NavigationId}");
        }

        // The not-loading state is raised after every completion, whether it succeeded or failed.
        if (LoadingStateChanged != null)
        {
            var args = new GalretiaLoadingStateChangedEventArgs(false);
            LoadingStateChanged?.Invoke(this, args);
        }
    }

    void CoreWebView2_ServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
    {
        Tracer.Browsers.Trace($"SSL Error Detected: {e.ErrorStatus}");

        // Block the navigation
        e.Action = CoreWebView2ServerCertificateErrorAction.Cancel;

        var ex = new BrowserCertificateException($"SSL Certificate Error: {e.ErrorStatus}", e.RequestUri, e.ErrorStatus.ToString());
        _browserEnvironment.HandleBrowserError(ex);
    }

    async void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        // The extra headers are set on every request that passes the resource filter.
        if (browserOptions?.additionalHeaders != null)
        {
            Tracer.Browsers.Trace("Adding additional headers from Browser options...");

            foreach (var entry in browserOptions.additionalHeaders)
            {
                e.Request.Headers.SetHeader(entry.Key, entry.Value);
            }
        }

        // Only document requests whose URI contains ".ica" anywhere are intercepted.
        if (e.ResourceContext == CoreWebView2WebResourceContext.Document && e.Request.Uri.Contains(".ica"))
        {
            if (browserOptions?.icaFileDownloadCallback != null)
            {
                // The empty 404 response is assigned before the await below, so WebView2 uses it
                // and never downloads the file itself. The fetch then runs separately from the
                // request.
                var webviewResponse = edgeWebView.CoreWebView2.Environment.CreateWebResourceResponse(null, 404, "Not found", string.Empty);
                e.Response = webviewResponse;

                try
                {
                    Tracer.Browsers.Trace($"Attempting to intercept ICA file...");
                    var headers = new Dictionary<string, string>();
                    // The original request headers are copied for the fetch, except User-Agent and
                    // Keep-Alive.
                    foreach (var header in e.Request.Headers)
                    {
                        if (!header.Key.Equals("User-Agent") && !header.Key.Equals("Keep-Alive"))
                        {
                            headers.Add(header.Key, header.Value);
                        }
                    }
                    var fetchParams = new Dazzle.BaseClassLibrary.Net.FetchParams
                    {
                        Url = e.Request.Uri,
                        Method = "GET",
                        Body = "",
                        Headers = headers,
                        Id = Guid.NewGuid().ToString()
                    };
                    var response = await Dazzle.BaseClassLibrary.Net.HTTPFetch.Fetch(fetchParams);
                    response.TryGetValue("body", out object body);
                    // The fetch result must hold a Base64 "body" entry. A missing body or text
                    // that is not Base64 throws into the catch below, and the callback is then not
                    // called.
                    string stringifiedIcaFile = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body.ToString()));

                    // The callback receives the decoded file text and the original request URI.
                    browserOptions.icaFileDownloadCallback(stringifiedIcaFile, e.Request.Uri);
                }
                catch (Exception ex)
                {
                    Tracer.Browsers.Trace(TraceKind.Error, $"Error launching session using ICA file: {ex}");
                }
            }
        }
    }

    private void OnInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // When setup fails, the exception's type, message and HResult are added to the log text.
        var message = $"{_browserFriendlyName} Webview2 initialization completed event fired with status: {e.IsSuccess}" +  
                      $"{(e.IsSuccess ? "" : $" and exception: {e.InitializationException.GetType()}: {e.InitializationException.Message}, HResult: {e.InitializationException.HResult}")}";
        Tracer.Browsers.Trace(message);
        SentryCrashReporting.AddBreadCrumb(message, "SelfService", SentryCrashReporting.BreadcrumbLevel.Debug);
    }

    /// <summary>
    /// The checks run in this order: bridge origin, navigation recording, cookies, custom sign-in
    /// scheme, EPA scheme, then the redirect check. The early returns stop the later checks from
    /// running.
    /// </summary>
    void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        Tracer.Browsers.Trace($"Navigation Started for{(e.IsRedirected ? " redirected" : "")} Url : {UrlHandler.GetUrlForLogs(e.Uri)} having navigation ID {e.NavigationId} and browser friendly name: {_browserFriendlyName}");

        // The check applies only to the top-level view, only while a policy and a bridge object
        // both exist, and only to absolute http or https URIs. Because _bridgeHostObject stays set
        // after removal, later untrusted navigations keep being cancelled.
        if (sender == edgeWebView && EffectiveBridgePolicy is not null && _bridgeHostObject is not null
            && IsHttpUri(e.Uri)
            && !IsBridgeOriginTrusted(e.Uri))
        {
            Tracer.Browsers.Error($"Blocking unexpected top-level navigation to an untrusted origin and removing bridge '{_bridgeBindingName}' in {_browserFriendlyName}: {UrlHandler.GetUrlForLogs(e.Uri)}");
            RemoveBridgeHostObject();
            e.Cancel = true;
            return;
        }

        if (RecordNavigationUrls)
        {
            Shared.EventManager.SendEvent("UrlNavigationStarted", this, new UrlNavigationStartedEventArgs(DateTime.Now, e.Uri, e.NavigationId));
            Tracer.Browsers.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: UrlNavigationStarted event fired");
        }

        if (browserOptions?.CookiesForAllUrls != null)
        {
            Tracer.Browsers.Trace("Adding cookies from Browser options...");
            
            Uri uri = new Uri(e.Uri);
            foreach (var entry in browserOptions.CookiesForAllUrls)
            {
                var webCookie = edgeWebView.CoreWebView2.CookieManager.CreateCookie(entry.Key, entry.Value, uri.Host,
                       uri.AbsolutePath);
                edgeWebView.CoreWebView2.CookieManager.AddOrUpdateCookie(webCookie);
            }
        }

        // This is an ordinal prefix match on the custom scheme.
        if (e.Uri.StartsWith("ctxwinamloauth://", StringComparison.Ordinal))
        {
            Tracer.Browsers.Trace("Inside handling ctxwinamloauth");

            if (browserOptions?.interceptUrl.PostLogoutRedirectUri != null 
                && e.Uri.StartsWith(browserOptions.interceptUrl.PostLogoutRedirectUri, StringComparison.Ordinal))
            {
                Tracer.Browsers.Trace("Inside handling WebLogOff Url");

                // In the logoff branch, the options decide whether to cancel. The options'
                // callback is called with null args, and the OIDC event is not raised.
                e.Cancel = browserOptions.interceptUrl.CancelRequest; 
                browserOptions.interceptUrl.NavigationStarting?.Invoke(this, null); 
                return;
            }

            // Any other URI with this scheme is passed whole to the OIDC event and always
            // cancelled, so the view never tries to load it.
            var eventArgs = new OidcAuthCompletedEventArgs(e.Uri.ToString(), false);
            OnOIDCAuthCompleteEvent?.Invoke(this, eventArgs);
            e.Cancel = true;
            return;
        }

        UrlHelper.SchemeReturnValues returnValue = UrlHelper.ValidateUrlScheme(e.Uri);
        Tracer.Browsers.Trace($"Url scheme: {returnValue}");

        if (returnValue == UrlHelper.SchemeReturnValues.SCHEME_WHITELISTED_EPA)
        {
            Tracer.Browsers.Trace($"SSP handle: {SspHandle}, config url: {ConfigUrl}.");
            UrlHelper.ProcessEPARequest(e.Uri, SspHandle, ConfigUrl);
            // The EPA request is forwarded with SspHandle and ConfigUrl, and the navigation is
            // cancelled. There is no return, so the redirect check below still runs.
            e.Cancel = true;
        }

        string methodName = MethodBase.GetCurrentMethod().Name;
        CheckForAADSSOAuthResponse(e.Uri, methodName);
    }

    private void CheckForAADSSOAuthResponse(string uri, string fnName)
    {
        var possiblePatternsInAADSSOURI = new string[]
        {
            $@"{Config.redirectUri}#code=",
            $@"{Config.redirectUri}#error="
        };
        var matchesFromUri = possiblePatternsInAADSSOURI.Where(p => uri.Contains(p));
        foreach (var pattern in matchesFromUri)
        {
            HandleAADSSOEvent(uri, pattern, fnName);
        }
    }

    void HandleAADSSOEvent(string uri, string pattern, string functionName) {
        // This is an ordinal search. The match is known to exist because the caller filtered on
        // Contains.
        int start = uri.IndexOf(pattern, StringComparison.Ordinal);

        // Removing the prefix from the absolute uri and extracting only the code/error content.
        string aadssoAuthContent = uri.Substring(start);

        var e = new AADSSOAuthCodeEventArgs(DateTime.Now, aadssoAuthContent);
        // Raised directly, with this instance as the sender.
        aadOauthCodeEventHandler.Invoke(this, e);
        Tracer.Browsers.Trace($"In {functionName}, AzureAD auth code/error received.");
    }

    void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
    {
        // Only these four failure kinds are handled; any other kind is ignored.
        if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited || e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited || e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive || e.ProcessFailedKind == CoreWebView2ProcessFailedKind.FrameRenderProcessExited)
        {
            // The description and frame information are added only when they are present.
            var message = $"CoreWebView2 process failed in {_browserFriendlyName} with ProcessFailedKind: {e.ProcessFailedKind}, Reason: {e.Reason}, Exit code: {e.ExitCode}" +
                          $"{(string.IsNullOrEmpty(e.ProcessDescription) ? "" : ", Description: " + e.ProcessDescription)}" +
                          $"{(e.FrameInfosForFailedProcess?.Count > 0 ? ", Frames information for the failed process: " + string.Join(", ", e.FrameInfosForFailedProcess) : "")}";

            Tracer.Browsers.Error(message);

            SentryCrashReporting.AddBreadCrumb(message, "SelfService", SentryCrashReporting.BreadcrumbLevel.Warning);

            // The second argument marks memory-related failures. It is true when the reason is
            // OutOfMemory or the exit code equals one of the two named HResults.
            var ex = new BrowserProcessFailedException($"ProcessFailedKind: {e.ProcessFailedKind}, Reason: {e.Reason}, Exit Code :{e.ExitCode}",
                                                       e.Reason == CoreWebView2ProcessFailedReason.OutOfMemory || e.ExitCode == OutOfMemoryHResult || e.ExitCode == InvalidImageHashHResult);

            // While any view in the process is still in setup, the failure is stored for
            // RecreateOnFailureDuringInit instead of being reported now.
            if (InitInProgressCount > 0)
            {
                FailureDuringInit = true;
                LastInitErrorException = ex;
            }
            else
            {
                _browserEnvironment.HandleBrowserError(ex);
            }
        }
    }
    void CoreWebView2_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
    {
        Tracer.Browsers.Trace("Inside CoreWebView2_ClientCertificateRequested event handler");
        // The not-loading state is raised before the certificate choice is made.
        if (LoadingStateChanged != null)
        {
            var args = new GalretiaLoadingStateChangedEventArgs(false);
            LoadingStateChanged?.Invoke(this, args);
        }

        // Leaving Handled false lets WebView2 show its own certificate selection dialog.
        e.Handled = false;

        var cList = e.MutuallyTrustedCertificates;
        // When exactly one certificate is mutually trusted and the config suppresses the prompt,
        // that certificate is chosen without asking the user.
        if (cList != null && cList.Count() == 1 && Config.SuppressCertSelectionPrompt)
        {
            Tracer.Browsers.Trace("CertificateList count is 1,hence selecting it  without showing certificate prompt");
            e.SelectedCertificate = cList.FirstOrDefault();
            e.Handled = true;
        }
    }

    public UIElement GetUIElement
    {
        get { return edgeWebView; }
    }

    public Visibility _Visibility
    {
        get
        {
            return this.edgeWebView.Visibility;
        }

        // The setter runs synchronously on the UI thread. Before the view is ready, each call
        // queues its own handler, so the last value set wins once the event fires. The trace below
        // is written either way.
        set
        {
            this.edgeWebView?.Dispatcher.Invoke(
            new Action(
                delegate
                {
                    if (IsEdgeBrowserReady)
                    {
                        this.edgeWebView.Visibility = value;
                    }
                    else
                    {
                        this.EdgeBrowserReadyEvent += delegate (object sender1, EventArgs e1)
                        {
                            this.edgeWebView.Visibility = value;
                        };
                    }
                }
            ));

            Tracer.Browsers.Trace($" Visibility as {value} for Browser friendly name : {_browserFriendlyName} ");
        }

    }

    public string Address
    {
        // Returns null until the control has a source.
        get
        {
            if (this.edgeWebView.Source == null)
            {
                return null;
            }
            else
            {
                return this.edgeWebView.Source.ToString();
            }
        }
        set
        {
            // new Uri throws if the value is not an absolute URI.
            this.edgeWebView.Source = new Uri(value);
        }
    }

    public IENativeMethods.ICustomDoc Document
    {
        // Always returns null.
        get { return null; }
    }

    public event EventHandler<GalretiaLoadingStateChangedEventArgs> LoadingStateChanged;

    public event System.EventHandler<Lanrora.Browsers.CustomEventHandler.OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

    public void CloseBrowser()
    {
        Tracer.Browsers.Trace($"Closing {_browserFriendlyName}");
        SentryCrashReporting.AddBreadCrumb($"Closing {_browserFriendlyName}", "SelfService");

        // WebView Dispose functionality.
        // Try - Catch arround WV object deleteion.
        try
        {
            // The call runs synchronously on the UI thread. The flags change only if the control
            // is loaded, so closing an unloaded view leaves its state unchanged.
            this.edgeWebView?.Dispatcher.Invoke(new Action(() =>
            {
                // cannot verify that Dispose has been called or not.
                // so the condition to be checked whether IsLoaded property set.
                if (edgeWebView.IsLoaded)
                {
                    this.edgeWebView.Dispose();
                    isEdgeBrowserDisposed = true;
                    IsEdgeBrowserReady = false;
                }
            }));
        }
        catch (Exception)
        {
            // Any exception, including one from the dispatcher, is logged and swallowed.
            Tracer.Browsers.Trace("Exception Occur while deleting the object.");
        }

  
    }

    public void Focus()
    {
        Tracer.Browsers.Trace($" Focus called on browser friendly name : {_browserFriendlyName}");
        // Before the view is ready, the focus request is deferred until the ready event.
        this.edgeWebView?.Dispatcher.Invoke(new Action(() =>
        {
            if (IsEdgeBrowserReady)
            {
                this.edgeWebView.Focus();
            }
            else
            {
                this.EdgeBrowserReadyEvent += delegate (object sender1, EventArgs e1)
                {
                    this.edgeWebView.Focus();
                };
            }
        }
        ));
    }

    public object GetJavaScriptObjectRepository()
    {
        // Always returns null.
        return null;
    }

    public double Height()
    {
        return this.edgeWebView.ActualHeight;
    }

    public void InvokeScript(string name, params object[] args)
    {
        Tracer.Browsers.Trace("EdgeInvokeScriptAsync begins : " + name);
        try
        {
            // The call is skipped, not queued, when the view is not ready or is disposed. The
            // script is started without awaiting it, so its result and any script error are not
            // observed.
            this.edgeWebView?.Dispatcher.Invoke(new Action(() =>
            {
                if (!(IsEdgeBrowserReady && !isEdgeBrowserDisposed))
                {
                    Tracer.Browsers.Trace($"Returning from {_browserFriendlyName} EdgeInvokeScript: {name}. " +
                                          $"IsEdgeBrowserReady: {IsEdgeBrowserReady}, isEdgeBrowserDisposed: {isEdgeBrowserDisposed}.");
                    return;
                }
                edgeWebView?.ExecuteScriptAsync(BuildJavacriptFunction(name, args));
            }
            ));
        }
        catch (Exception e)
        {
            Tracer.Browsers.Trace("EdgeInvokeScriptAsync Exception " + e.Message);
        }

        Tracer.Browsers.Trace("EdgeInvokeScriptAsync ends : " + name);
    }

    public void InvokeScriptAsync(string name, params object[] args)
    {
        Tracer.Browsers.Trace("EdgeInvokeScriptAsync begins : " + name);
        try
        {
            // Dispatcher.Invoke returns once the lambda reaches its first await, so this method
            // does not wait for the script to finish. Errors raised while the script runs are
            // caught by the inner catch.
            this.edgeWebView?.Dispatcher.Invoke(new Func<Task>(async () =>
            {
                try
                {
                    if (!(IsEdgeBrowserReady && !isEdgeBrowserDisposed))
                    {
                        Tracer.Browsers.Trace($"Returning from {_browserFriendlyName} EdgeInvokeScriptAsync: {name}. " +
                                              $"IsEdgeBrowserReady: {IsEdgeBrowserReady}, isEdgeBrowserDisposed: {isEdgeBrowserDisposed}.");
                        return;
                    }
                    await edgeWebView?.ExecuteScriptAsync(BuildJavacriptFunction(name, args));
                }
                catch (Exception stex)
                {
                    Tracer.Browsers.Error("EdgeInvokeScriptAsync Exception in " + _browserFriendlyName + " : " + stex.Message);
                }
            }));
        }
        catch (Exception e)
        {
            Tracer.Browsers.Trace("EdgeInvokeScriptAsync Exception : " + e.Message);
        }

        Tracer.Browsers.Trace("EdgeInvokeScriptAsync ends : " + name);
    }

    /// <summary>
    /// With name "f" and args 1.5, true, null and "a'b", the result is f(1.5, true, null, 'a\'b');.
    /// With no args it is f();. The args array must not be null.
    /// </summary>
    public string BuildJavacriptFunction(string methodName, object[] args)
    {
        var result = new StringBuilder();
        result.Append(methodName);
        result.Append("(");
        if (args.Length > 0)
        {
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg is null)
                {
                    result.Append("null");
                }
                else if (IsNumeric(arg))
                {
                    // Invariant culture keeps the decimal point, so 1.5 is written as "1.5" and
                    // never "1,5".
                    result.Append(Convert.ToString(args[i], CultureInfo.InvariantCulture));
                }
                else if (arg is bool)
                {
                    // bool.ToString() yields "True" or "False", and lowering it gives the
                    // JavaScript literals true and false.
                    result.Append(args[i].ToString().ToLowerInvariant());
                }
                else
                {
                    // Escape line feeds and other special characters while executing the JS function.
                    result.Append("'");
                    result.Append(EncodeScriptParam(arg.ToString()));
                    result.Append("'");
                }
                result.Append(", ");
            }

            // Remove last comma and space
            result.Remove(result.Length - 2, 2);
        }
        result.Append(");");
        return result.ToString();
    }

    /// <summary>
    /// Backslashes are doubled first, so the escapes added next are not escaped again. For example,
    /// a\'b becomes a\\'b and then a\\\'b.
    /// </summary>
    private Func<string, string> EncodeScriptParam { get; set; } = str => str
        .Replace(@"\", @"\\") // Escape backslashes first, before adding new backslashes for escaping other characters
        .Replace("\'", "\\'")
        .Replace("\t", "\\t")
        .Replace("\r", "\\r")
        .Replace("\n", "\\n");

    /// <summary>
    /// char and enum values are not on this list, so they go out as quoted strings of their
    /// ToString() text.
    /// </summary>
    private bool IsNumeric(object value)
    {
        return value is sbyte
               || value is byte
               || value is short
               || value is ushort
               || value is int
               || value is uint
               || value is long
               || value is ulong
               || value is float
               || value is double
               || value is decimal;
    }

    public void LoadedEvent(RoutedEventHandler eventHandler)
    {
        // Handlers added here also run when the constructor re-raises LoadedEvent.
        this.edgeWebView.Loaded += eventHandler;
    }


    public void LoadURL(string url)
    {
        // Runs on the UI thread. Each call made before the view is ready queues its own
        // navigation, and they run in order at ready time.
        this.edgeWebView.Dispatcher.Invoke(new Action(() =>
        {
            if (IsEdgeBrowserReady)
            {
                LoadURLAsync(url);
            }
            else
            {
                this.EdgeBrowserReadyEvent += delegate (object sender1, EventArgs e1) { LoadURLAsync(url); };
            }
        }
        ));
    }

    public void LoadURLAsync(string url)
    {
        // The method is synchronous and requires an initialized CoreWebView2. LoadURL only calls
        // it once the view is ready.
        string headerValue = string.Empty;
        //For the time being adding check to add headers for NL UX and Inline exp only.
        if (browserOptions?.additionalHeaders != null &&
           (browserOptions.additionalHeaders.TryGetValue("Obrotro-TransactionId", out headerValue) == true) &&
           !string.IsNullOrWhiteSpace(headerValue))
        {
            // When the options carry a non-blank transaction header value, the navigation uses a
            // custom GET request whose header text has the form "Name:value".
            var webResourceRequest = this.edgeWebView.CoreWebView2.Environment.CreateWebResourceRequest(url, "GET", null, @"Obrotro-TransactionId:" + headerValue);
            this.edgeWebView.CoreWebView2.NavigateWithWebResourceRequest(webResourceRequest);
        }
        else
        {
            this.edgeWebView.CoreWebView2.Navigate(url);
        }
    }

    public void Refresh()
    {
        try
        {
            // Reload is attempted only after setup, and any exception it throws is logged.
            if (this.IsEdgeBrowserReady)
            {
                edgeWebView.Reload();
            }
            else
            {
                Tracer.Browsers.Trace("Refresh in " + _browserFriendlyName + " failed as WebView2 is not initialized, or disposed.");
            }
        }
        catch (Exception e)
        {
            Tracer.Browsers.Trace($"Refresh in {_browserFriendlyName} failed: {e}");
        }
    }

    public void UpdateWindowPos()
    {
        this.edgeWebView?.Dispatcher.Invoke(
            new Action(
                delegate
                {
                    try
                    {
                        // The window position is updated only when the view is ready and visible.
                        if (IsEdgeBrowserReady && _Visibility == Visibility.Visible)
                            edgeWebView.UpdateWindowPos();
                    }
                    catch (Exception ex)
                    {
                        Tracer.Browsers.Error("UpdateWindowPos exception in " + _browserFriendlyName + ": " + ex.Message);
                    }
                }
            ));
    }
    public void SetBridgeOriginPolicy(BridgeOriginPolicy policy)
    {
        // Passing null falls back to the policy from the options.
        _bridgeOriginPolicy = policy;
    }

    public void SetJavaScriptObjectRepository(object jsObjRepo, string bindingparam = "external", bool needsAsyncBinding = false)
    {
        // A null object is ignored. Before the view is ready, the registration is deferred until
        // the ready event.
        if (jsObjRepo != null)
        {
            //Webview2 requires dynamic dispatch of Javascript call onto the UI thread, hence scipt host has to be of windows forms type.
            if (this.IsEdgeBrowserReady)
            {
                SetJavaScriptObjectRepositoryAsync(jsObjRepo, bindingparam, false);
            }
            else
            {
                this.EdgeBrowserReadyEvent += delegate (object sender1, EventArgs e1) { SetJavaScriptObjectRepositoryAsync(jsObjRepo, bindingparam, false); };
            }
        }

    }

    private async Task SetJavaScriptObjectRepositoryAsync(object jsObjRepo, string bindingparam, bool needsAsyncBinding = false)
    {
        // The object and name are stored before registration so the navigation check can act on
        // them.
        _bridgeHostObject = jsObjRepo;
        _bridgeBindingName = bindingparam;
        this.edgeWebView.CoreWebView2.AddHostObjectToScript(bindingparam, jsObjRepo);
        _bridgeCurrentlyExposed = true;
        // For the name "external", the script assigns window.external =
        // chrome.webview.hostObjects.sync.external and ignores missing members. It runs on each
        // new document, not on the one already loaded.
        string scriptHost = $@"if (chrome && chrome.webview && chrome.webview.hostObjects) {{
            chrome.webview.hostObjects.options.ignoreMemberNotFoundError = true;
            window.{bindingparam} = chrome.webview.hostObjects.sync.{bindingparam};
            }}";
        Tracer.Browsers.Trace($"Edge : Registering Scripthost {bindingparam} object for Javascript Binding");

        try
        {
            await this.edgeWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(scriptHost);
        }
        catch (Exception ex)
        {
            // If the script cannot be added, the failure is logged and the host object stays
            // registered.
            Tracer.Browsers.Error($"Failed to add script to execute on document created for {bindingparam}: {ex}");
        }
    }

    private bool IsBridgeOriginTrusted(string uri)
    {
        var policy = EffectiveBridgePolicy;
        // Returns false when there is no policy.
        if (policy is not null && policy.IsTrusted(uri))
        {
            return true;
        }
        return false;
    }

    private static bool IsHttpUri(string uri)
    {
        // Only absolute http or https URIs count, so "about:blank" or a relative path returns
        // false and skips the bridge check.
        return Uri.TryCreate(uri, UriKind.Absolute, out var u)
            && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
    }

    private void RemoveBridgeHostObject()
    {
        // The flag stops a second removal attempt. If the removal throws, the flag stays true, so
        // the next untrusted navigation tries again.
        if (!_bridgeCurrentlyExposed)
        {
            return;
        }
        try
        {
            this.edgeWebView.CoreWebView2.RemoveHostObjectFromScript(_bridgeBindingName);
            _bridgeCurrentlyExposed = false;
            Tracer.Browsers.Trace($"Bridge '{_bridgeBindingName}' removed for untrusted origin in {_browserFriendlyName}");
        }
        catch (Exception ex)
        {
            Tracer.Browsers.Error($"RemoveHostObjectFromScript('{_bridgeBindingName}') failed in {_browserFriendlyName}: {ex.Message}");
        }
    }

    public double Width()
    {
        return this.edgeWebView.ActualWidth;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    public void Navigated(NavigatedEventHandler eventHandler)
    {
    }

    public bool RecordNavigationUrls { get; set; }
    public event System.EventHandler<Lanrora.Browsers.CustomEventHandler.GalretiaDocumentTitleChangedEventArgs> OnTitleChangedEvent;

    public void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler)
    {
        // Each call adds another DocumentTitleChanged subscription, so calling it twice raises
        // OnTitleChangedEvent twice per title change.
        if (IsEdgeBrowserReady)
        {
            edgeWebView.CoreWebView2.DocumentTitleChanged += (s, e) =>
            {
                TitleChanged();
            };
        }
        else
        {
            this.EdgeBrowserReadyEvent += delegate (object sender1, EventArgs e1)
            {
                edgeWebView.CoreWebView2.DocumentTitleChanged += (s, e) =>
                {
                    TitleChanged();
                };
            };
        }
    }


    void TitleChanged()
    {
        if (OnTitleChangedEvent != null)
        {
            Lanrora.Browsers.CustomEventHandler.GalretiaDocumentTitleChangedEventArgs args = new Lanrora.Browsers.CustomEventHandler.GalretiaDocumentTitleChangedEventArgs(edgeWebView.CoreWebView2.DocumentTitle);
            // Raised with a null sender and the current document title.
            OnTitleChangedEvent(null, args);
        }
    }


    public WebBrowser GetActiveXHandle()
    {
        // Always returns null.
        return null;
    }

    public void GoBack()
    {
        // Checking ready first keeps CoreWebView2 from being read while it is still null.
        if (IsEdgeBrowserReady && this.edgeWebView.CoreWebView2.CanGoBack)
        {
            this.edgeWebView.CoreWebView2.GoBack();
        }
    }

    public void GoForward()
    {
        if (IsEdgeBrowserReady && this.edgeWebView.CoreWebView2.CanGoForward)
        {
            this.edgeWebView.CoreWebView2.GoForward();
        }
    }

    public void DeleteCookies()
    {
        // Runs synchronously on the UI thread and requires an initialized CoreWebView2.
        this.edgeWebView.Dispatcher.Invoke(new Action(() =>
        {
            this.edgeWebView.CoreWebView2.CookieManager.DeleteAllCookies();
        }
       ));
    }

    public void DeleteCookiesWithName(string name, string url)
    {
        this.edgeWebView.Dispatcher.Invoke(new Action(() =>
        {
            // Deletes the cookies with this name that match the given URL.
            this.edgeWebView.CoreWebView2.CookieManager.DeleteCookies(name, url);
        }
       ));
    }

    /// <summary>
    ///This util method will create Webview cookie from baseclassLibrary cookie (which we support for desktop browsers)
    /// </summary>
    private CoreWebView2Cookie GetWebViewCookie(Dazzle.BaseClassLibrary.Net.Cookie cookie)
    {
        // The domain and path are copied as given, and the remaining fields are set below.
        var webviewCookie = this.edgeWebView.CoreWebView2.CookieManager.CreateCookie(cookie.Name, cookie.Value, cookie.Domain, cookie.Path);
        if (cookie.IsSession)
        {
            // For webview, setting expiry date as minimum value will create session cookie
            webviewCookie.Expires = DateTime.MinValue;
        }
        else
        {
            webviewCookie.Expires = cookie.Expires;
        }
        webviewCookie.IsHttpOnly = cookie.IsHttpOnly;
        webviewCookie.IsSecure = cookie.IsSecure;
        // The generic Unspecified kind has no WebView2 equivalent and maps to None.
        webviewCookie.SameSite = GenericSameSiteKindToWebView2SameSiteKind(cookie.SameSite.SameSiteKind);
        return webviewCookie;
    }

    /// <summary>
    /// This util function will map Webview2 SameSiteKind to SameSiteKind (custom type added to supporting adding Unspecified and None)
    /// which we support for desktop browsers
    /// </summary>
    /// <returns></returns>
    private CookieSameSite WebView2SameSiteKindToGenericSameSiteKind(CoreWebView2CookieSameSiteKind sameSite)
    {
        // Any value outside the three cases below keeps the Unspecified default.
        CookieSameSite.Kind kind = CookieSameSite.Kind.Unspecified;
        switch (sameSite)
        {
            case CoreWebView2CookieSameSiteKind.None:
                kind = CookieSameSite.Kind.None;
                break;
            case CoreWebView2CookieSameSiteKind.Lax:
                kind = CookieSameSite.Kind.Lax;
                break;
            case CoreWebView2CookieSameSiteKind.Strict:
                kind = CookieSameSite.Kind.Strict;
                break;
        }
        return new CookieSameSite(kind);
    }
    /// <summary>
    /// This util function will map the generic SameSiteKind to the SameSiteKind used by Webview2
    /// </summary>
    /// <returns></returns>
    private CoreWebView2CookieSameSiteKind GenericSameSiteKindToWebView2SameSiteKind(CookieSameSite.Kind genericKind)
    {
        // None is the default, so the generic Unspecified kind and any other unmatched value map
        // to it.
        CoreWebView2CookieSameSiteKind kind = CoreWebView2CookieSameSiteKind.None;
        switch (genericKind)
        {
            case CookieSameSite.Kind.None:
                kind = CoreWebView2CookieSameSiteKind.None;
                break;
            case CookieSameSite.Kind.Lax:
                kind = CoreWebView2CookieSameSiteKind.Lax;
                break;
            case CookieSameSite.Kind.Strict:
                kind = CoreWebView2CookieSameSiteKind.Strict;
                break;
        }
        return kind;
    }
    /// <summary>
    /// Returns the cookies for a given uri.
    /// </summary>
    /// <param name="uri">Uri</param>
    /// <returns>List of cookies available for the given uri</returns>
    public List<Dazzle.BaseClassLibrary.Net.Cookie> GetCookies(string uri)
    {
        // The async lambda runs on the UI thread, and Result blocks the caller until the cookie
        // list is mapped field by field into the library cookie type.
        return this.edgeWebView.Dispatcher.Invoke(async () =>
        {
            return (await this.edgeWebView.CoreWebView2.CookieManager.GetCookiesAsync(uri)).Select(x =>
            new Dazzle.BaseClassLibrary.Net.Cookie
            {
                Domain = x.Domain,
                Expires = x.Expires,
                IsHttpOnly = x.IsHttpOnly,
                IsSecure = x.IsSecure,
                IsSession = x.IsSession,
                Name = x.Name,
                Path = x.Path,
                SameSite = this.WebView2SameSiteKindToGenericSameSiteKind(x.SameSite),
                Value = x.Value,
            }).ToList();
        }).Result;
    }
    /// <summary>
    /// Adds or updates cookies
    /// </summary>
    /// <param name="cookies">List of cookies which needs to be updated to the this WebBrowser</param>
    public void SetCookies(List<Dazzle.BaseClassLibrary.Net.Cookie> cookies)
    {
        // Each cookie takes its own synchronous dispatcher call. A null list throws before any
        // cookie is set.
        cookies.ForEach(cookie =>
        {
            this.edgeWebView.Dispatcher.Invoke(new Action(() =>
            {
                var webviewCookie = GetWebViewCookie(cookie);
                this.edgeWebView.CoreWebView2.CookieManager.AddOrUpdateCookie(webviewCookie);
            }
            ));
        });
    }

    public bool IsCurrentUriAboutBlankOrNull()
    {
        // True when there is no address or when the trimmed address equals Config.AboutBlankURI,
        // ignoring case.
        return Address == null || Address.Trim().Equals(Config.AboutBlankURI, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This method recreates all WebView2 if failure occurred while initializing
    /// </summary>
    private void RecreateOnFailureDuringInit()
    {
        // Acts only when no view anywhere is in setup and a failure is pending. The flag is
        // cleared before reporting, so a burst of failures produces one report carrying the last
        // stored exception, and later Loaded events may try setup again.
        if (InitInProgressCount == 0 && FailureDuringInit)
        {
            FailureDuringInit = false;
            Tracer.Browsers.Trace("Recreating webviews");
            SentryCrashReporting.AddBreadCrumb("Recreating webviews", "SelfService");
            _browserEnvironment.HandleBrowserError(LastInitErrorException);
        }
    }
}
