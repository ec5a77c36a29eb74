/*
 * Decides for the main browser which navigations go ahead, sets configured cookies on each
 * navigated URL, answers server and proxy authentication challenges, and logs renderer crashes.
 * Resource loads go to a fresh ResourceRequestHandler per request, which adds headers and captures
 * response bodies. Proxy challenges first try a stored credential once per handler, then consult
 * ProxyAuthManager. Its static proxyAuthState is shared by every handler and decides whether to
 * prompt, reuse stored credentials or give up.
 */
using CefSharp;
using CefSharp.Wpf;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.BaseClassLibrary.Utility.CredentialManagement;
using Dazzle.Logger;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Lanrora.Browsers.Handlers
{
    /// <summary>
    /// Implement <see cref="IRequestHandler"/> to handle request and response specific events.
    /// URL Blocking, Resource handler and authentication requests are handled.
    /// </summary>
    public class RequestHandler : CefSharp.Handler.RequestHandler
    {
        private const int CREDUI_MAX_USERNAME_LENGTH = 513;
        private const int CREDUI_MAX_DOMAIN_LENGTH = 256;
        private const int CREDUI_MAX_PASSWORD_LENGTH = 256;

        private ProxyAuthManager proxyAuthManager;
        /// <summary>
        /// Set on the first proxy challenge this handler sees, so the stored credential is tried
        /// automatically at most once; later challenges go through the prompt logic.
        /// </summary>
        private bool usedStoredCreds;
        /// <summary>
        /// Initialised here so the options constructor gets the default store; the other
        /// constructor replaces it before proxyAuthManager is built, so both objects share one
        /// store.
        /// </summary>
        private ICredentialManager credentialManager = new CredentialManager();
        private BrowserOptions options;

        public RequestHandler(BrowserOptions options)
        {
            proxyAuthManager = new ProxyAuthManager(credentialManager);
            this.options = options;
        }

        /// <summary>
        /// Leaves options null, so no cookies are set and resource handlers get no headers or
        /// download callback.
        /// </summary>
        public RequestHandler(ICredentialManager credMan)
        {
            credentialManager = credMan;
            proxyAuthManager = new ProxyAuthManager(credMan);
        }

        protected override void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser,
            CefTerminationStatus status)
        {
            // Only logs; ProcessWasKilled shares the default branch, which records the status
            // name.
            switch (status)
            {
                case CefTerminationStatus.AbnormalTermination:
                    Tracer.Handlers.Error("CefBrowser crashed");
                    break;

                case CefTerminationStatus.OutOfMemory:
                    Tracer.Handlers.Error("CefBrowser Out of Memory");
                    break;

                case CefTerminationStatus.ProcessWasKilled:
                default:
                    Tracer.Handlers.Trace($"Browser terminated with status '{status}'"); break;
            }
        }

        /// <summary>
        /// Returns true at once to tell CEF the challenge will be answered later through callback.
        /// The lookup, which may show a prompt, runs on the browser's dispatcher and ends with
        /// Continue, or with Cancel when no credential results.
        /// </summary>
        protected override bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl,
        bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            var Browser = (ChromiumWebBrowser)chromiumWebBrowser;

            Browser.Dispatcher.Invoke(async () =>
            {
                var proxyAuthCredential = await GetProxyAuthCredential(isProxy, host);
                if (proxyAuthCredential != null)
                    callback.Continue(proxyAuthCredential.UserName, proxyAuthCredential.Password);
                else
                    callback.Cancel();
                return;
            });
            return true;
        }


        /// <summary>
        /// For a proxy challenge: give up if the shared state is Cancelled. On this handler's first
        /// challenge, return the first stored entry for host when its user name and password are
        /// both non-blank. Otherwise prompt if ProxyAuthManager says so, or else return the first
        /// stored entry unless the state is Cancelled. Any exception is logged and yields null,
        /// which the caller turns into Cancel.
        /// </summary>
        public async Task<NetworkCredential> GetProxyAuthCredential(bool isProxy, string host)
        {
            try
            {
                Tracer.Web.Trace("RequestHandler : GetProxyAuthCredentials Enter!");
                if (isProxy == false)
                {
                    //For server authentications ask for credentials always
                    return credentialManager.GetCredentialsFromUser(global::Browsers.Resources.BrowserResource.EnterCredentials,
                                                                    global::Browsers.Resources.BrowserResource.Host, host);
                }
                if (ProxyAuthManager.proxyAuthState == ProxyAuthState.Cancelled)
                {
                    return null;
                }

                var creds = credentialManager.Find(host);
                if (!usedStoredCreds)
                {
                    Tracer.Web.Trace("Using stored creds to authenticate in RequestHandler");

                    usedStoredCreds = true;
                    // For example, a stored entry with a user name but a blank password is skipped
                    // here, and since the flag is already set, the prompt check decides the next
                    // step.
                    if (!string.IsNullOrWhiteSpace(creds.FirstOrDefault()?.UserName) && !string.IsNullOrWhiteSpace(creds.FirstOrDefault()?.Password))
                        return creds.FirstOrDefault();
                }


                if (await proxyAuthManager.IsProxyAuthPromptRequired())
                {
                    Tracer.Web.Trace("RequestHandler : GetProxyAuthCredentials(), asking credentials from user");
                    return proxyAuthManager.ProxyAuthenticationRequest(host);
                }
                else if (ProxyAuthManager.proxyAuthState != ProxyAuthState.Cancelled)
                {
                    //Using the credentials we got, in the first attempt
                    creds = credentialManager.Find(host);
                    // Null when nothing is stored for host, which cancels the challenge.
                    return creds.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("RequestHandler: GetProxyAuthCredentials returned error {0}", ex.Message);
            }
            return null;
        }

        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser,
                                   IFrame frame, IRequest request,
                                   bool userGesture, bool isRedirect)
        {
            // The name/value pairs are set for request.Url before every navigation this handler
            // sees, redirects included; the result of SetCookie is not checked.
            if (options?.CookiesForAllUrls != null)
            {
                var cookieManager = chromiumWebBrowser.GetCookieManager();
                foreach (var data in options.CookiesForAllUrls)
                    cookieManager.SetCookie(
                        request.Url,
                        new CefSharp.Cookie() { Name = data.Key, Value = data.Value }
                    );
            }

            var UrlToLog = UrlHandler.GetUrlForLogs(request.Url);
            Tracer.Handlers.Trace($"RequestHandler::OnBeforeBrowse::Request URL: '{UrlToLog}', Request Method: '{request.Method}', IsRedirect: '{isRedirect}'");
            // Returning true cancels the navigation in CEF: EPA-scheme URLs get whatever
            // ProcessEPARequest decides, allowed schemes continue, and every other scheme is
            // blocked.
            var scheme = UrlHelper.ValidateUrlScheme(request.Url);
            if (UrlHelper.IsUrlAllowedForEPA(scheme))
            {
                return UrlHelper.ProcessEPARequest(request.Url);
            }

            if (UrlHelper.IsUrlAllowedForNavigation(scheme))
            {
                return false;
            }

            //Blocking for unknown schemes.
            Tracer.Handlers.Trace("RequestHandler::OnBeforeBrowse:Blocking URL from opening as it is either invalid or unsafe.");
            return true;
        }

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser,
                IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            // A new handler per request gives each request its own MemoryStream, so bodies
            // captured from different responses never mix.
            return new ResourceRequestHandler(options);
        }
    }
}
