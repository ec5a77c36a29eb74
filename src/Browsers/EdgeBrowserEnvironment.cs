using System.IO;
using Microsoft.Web.WebView2.Core;
using System;
using Dazzle;
using Dazzle.Logger;
using System.Linq;
using System.Collections.Generic;
using Browsers.Exceptions;
using Microsoft.Win32;
using System.Threading.Tasks;
using SentryCrashReportingHelper;

namespace Browsers
{
    internal class EdgeBrowserEnvironment : IBrowserEnvironment
    {
        /// <summary>
        /// Application Guid of Edge Dev browser, which is fixed and always same for Edge Dev.
        /// </summary>
        private const string Microsoft_Edge_Dev = "{0D50BFEC-CD6A-4F9A-964C-C7416E3ACB10}";
        /// <summary>
        /// Application Guid of Edge browser, which is fixed and always same for Edge Beta.
        /// </summary>
        private const string Microsoft_Edge_Beta = "{2CD8A007-E189-409D-A2C8-9AF4EF3C72AA}";
        /// <summary>
        /// Application Guid of Edge browser, which is fixed and always same for Edge Canary.
        /// </summary>
        private const string Microsoft_Edge_Canary = "{65C35B14-6C1D-4122-AC46-7148CC9D6497}";
        /// <summary>
        /// Application Guid of Edge browser, which is fixed and always same for Edge Stable.
        /// </summary>
        private const string Microsoft_Edge_Stable = "{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        /// <summary>
        /// Registry key path of browser execution folder policy
        /// https://learn.microsoft.com/en-us/deployedge/microsoft-edge-policies#browserexecutablefolder
        /// </summary>
        private const string WebviewPolicyKeyPath = @"SOFTWARE\Policies\Microsoft\Edge\WebView2";
        /// <summary>
        /// Registry key value name of browser execution folder policy
        /// </summary>
        private const string BrowserExecutableFolderPolicyValueName = "BrowserExecutableFolder";
        private const string RuntimeLocationRegKeyName = "location";
        private const string RuntimeVersionRegKeyName = "pv";
        /// <summary>
        /// Static, so a resolved runtime folder is shared by every environment instance until a new
        /// browser version is announced.
        /// </summary>
        private static string? _browserExecutableFolder = null;
        /// <summary>
        /// Static restart counter shared across instances, used together with _restartWindowStart by
        /// AllowRestartWebUI.
        /// </summary>
        private static int _restartCount = 0;
        private bool isBrowserExceptionRaised = false;
        private bool browserProcessExited = false;
        public CoreWebView2Environment? webView2Environment { get; set; } = null;
        public event EventHandler<BrowserRestartRequestedEventArgs> OnBrowserRestartRequested;
        public event EventHandler OnBrowserProcessExited;
        public event EventHandler<BrowserErrorEventArgs> OnBrowserError;
        public bool IsInitialized { get; set; } = false;
        public event EventHandler OnInitialized;

        private DateTime _restartWindowStart = DateTime.Now;

        public EdgeBrowserEnvironment()
        {
        }

        public void Initialize()
        {
            // Faults are handled on the caller's synchronization context, so Initialize must be
            // called from the UI thread for the error events to be raised there.
            InitEnvironmentAsync().ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    // Unwraps the AggregateException to its first inner exception so the type
                    // check and the reported HResult refer to the real failure.
                    var exception = t.Exception?.InnerExceptions.FirstOrDefault() ?? t.Exception;

                    SentryCrashReporting.AddBreadCrumb($"Exception while initializing Edge webview environment: {exception}", "SelfService", SentryCrashReporting.BreadcrumbLevel.Error);
                    Tracer.Browsers.Error($"Exception while initializing Edge webview environment: {exception}");

                    // Runtime checks run only when WebView2 found no runtime, and they only log
                    // breadcrumbs before the error is reported.
                    if (exception is WebView2RuntimeNotFoundException)
                    {
                        VerifyRuntimeInstallation();
                    }

                    // report exception to the user
                    HandleBrowserError(new Exceptions.BrowserInitializationException($"{exception.GetType()}: {exception.HResult}"));
                }
                else
                {
                    Tracer.Browsers.Trace("Edge browser environment initialized successfully");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public async Task InitEnvironmentAsync()
        {
            // Flags are reset so a re-initialization can raise errors and track process exit
            // again.
            IsInitialized = false;
            isBrowserExceptionRaised = false;
            browserProcessExited = false;
                        
            var environmentOptions = new CoreWebView2EnvironmentOptions();
            string? args = null;
            if (!string.IsNullOrEmpty(Config.RemoteDebuggingPort))
            {
                args = "--remote-debugging-port=" + Config.RemoteDebuggingPort;
            }
            // When no debugging port is set, args is null here and concatenation yields "
            // --no-proxy-server" with a leading space.
            if (!Config.ProxyEnabled)
            {
                args += " --no-proxy-server";
            }
            if (!string.IsNullOrEmpty(args))
            {
                environmentOptions.AdditionalBrowserArguments = args;
            }

            environmentOptions.AllowSingleSignOnUsingOSPrimaryAccount = Config.AllowSSOForEdgeWebview;

            // A null browser folder lets WebView2 pick the installed runtime or the folder set by
            // policy; the user data folder sits under the app data folder.
            webView2Environment = await CoreWebView2Environment.CreateAsync(GetBrowserExecutableFolder()!, Path.Combine(Config.SelfServiceAppDataFolder! , Config.PWACacheDirectoryName), environmentOptions).ConfigureAwait(true);
            
            Tracer.Browsers.Trace("Invoked Browser version is : " + webView2Environment.BrowserVersionString);
            SentryCrashReporting.AddBreadCrumb("Edge browser version : " + webView2Environment.BrowserVersionString);

            // The cached runtime path is cleared so the restart resolves the folder again and can
            // pick up the new version.
            webView2Environment.NewBrowserVersionAvailable += (s, e) =>
            {
                Tracer.Browsers.Trace("NewBrowserVersionAvailable event fired");
                SentryCrashReporting.AddBreadCrumb("NewBrowserVersionAvailable event fired");
                //if event is triggered, set final path as null.
                _browserExecutableFolder = null;
                // Raise event to restart Browser.  
                OnBrowserRestartRequested?.Invoke(null, new BrowserRestartRequestedEventArgs(true));
            };
            try
            {
                webView2Environment.BrowserProcessExited += (s, e) =>
                {
                    browserProcessExited = true;
                    Tracer.Browsers.Trace($"BrowserProcessExited event fired object details {s.ToString()}, having exit kind {e.BrowserProcessExitKind.ToString()} and process Id as {e.BrowserProcessId.ToString()}");
                    SentryCrashReporting.AddBreadCrumb("BrowserProcessExited event fired, exit kind " + e.BrowserProcessExitKind.ToString());
                    // Raise event to restart Browser. 
                    OnBrowserProcessExited?.Invoke(null, null);
                };
            }
            catch (Exception ex)
            {
                Tracer.Browsers.Error("Edge BrowserProcessExited event subscription failed : " + ex.ToString());
                SentryCrashReporting.CaptureException(ex);
           }

            // Once initialisation success. Update flag and invoke event.
            IsInitialized = true;
            // Restarts the ten minute restart window from this successful initialization.
            _restartWindowStart = DateTime.Now;
            OnInitialized?.Invoke(null, null);
        }

        private string? GetBrowserExecutableFolder()
        {
            try
            {
                string guid = string.Empty;
                // A cached folder is returned even if the directory has since been removed.
                if (!string.IsNullOrEmpty(_browserExecutableFolder))
                {
                    //Final path is already evaluated, use it.
                    return _browserExecutableFolder;
                }
                if (Config.edgeRunTime == PreferredEdgeRunTime.FolderSetByPolicy)
                {
                    //Default flow
                    return null;
                }
                if (Config.edgeRunTime == PreferredEdgeRunTime.EdgeBetaChannel)
                {
                    //Beta channel of the Edge.
                    guid = Microsoft_Edge_Beta;
                }
                else if (Config.edgeRunTime == PreferredEdgeRunTime.EdgeDevChannel)
                {
                    //Dev channel of the Edge.
                    guid = Microsoft_Edge_Dev;
                }
                else if (Config.edgeRunTime == PreferredEdgeRunTime.EdgeCanaryChannel)
                {
                    //Canary channel of the Edge.
                    guid = Microsoft_Edge_Canary;
                }
                // Stable or any other preference leaves _browserExecutableFolder unset and falls through to
                // the policy based runtime.
                if (Config.edgeRunTime == PreferredEdgeRunTime.EdgeBetaChannel || Config.edgeRunTime == PreferredEdgeRunTime.EdgeDevChannel )
                {
                    //Beta/Dev channel of the Edge is installed at machine level.
                    _browserExecutableFolder = GetRuntimePath(guid, Registry.LocalMachine);
                }
                else if (Config.edgeRunTime == PreferredEdgeRunTime.EdgeCanaryChannel)
                {
                    //Canary channel of the Edge is installed at user level.
                    _browserExecutableFolder = GetRuntimePath(guid, Registry.CurrentUser);
                }

                // Folder from the registry is used only if it exists on disk; otherwise the cache
                // is cleared and WebView2 falls back to its default lookup.
                if (!string.IsNullOrEmpty(_browserExecutableFolder) && Directory.Exists(_browserExecutableFolder))
                {
                    //Final valid path is evaluated, return it.
                    Tracer.Browsers.Trace("browserExecutableFolder: " + _browserExecutableFolder);
                    SentryCrashReporting.AddBreadCrumb("browserExecutableFolder: " + _browserExecutableFolder);
                    return _browserExecutableFolder;
                }
                //It's the edge case where applying group policy with Edge Beta/Dev/Canary and runtime is not installed.
                //Hence fallback to policy based runtime instead of failing.
                _browserExecutableFolder = null;
                return null;
            }
            catch (Exception ex)
            {
                Tracer.Browsers.Error($"Failed to get browserExecutableFolder: {ex}");
                return null;
            }
        }

        public void Dispose()
        {
            IsInitialized = false;
        }

        public void HandleBrowserError(Exception exception)
        {
            // Only the first error per initialization is handled; later ones are dropped until
            // InitEnvironmentAsync clears the flag.
            if (isBrowserExceptionRaised)
                return; // error is already raised so skipping the duplicate error raise.

            isBrowserExceptionRaised = true;
            // Certificate errors never count against the restart limit and are always reported to
            // the user.
            if (exception is BrowserCertificateException)
            {
                HandleCertificateError(exception);
            }
            else if (AllowRestartWebUI())
            {   // Will verify using flag to track number of times restart has occurred within a boundary.
                // The restart waits for the browser process to exit only while WebView2 processes
                // still run and no exit has been seen yet.
                OnBrowserRestartRequested?.Invoke(null, new BrowserRestartRequestedEventArgs(webView2Environment?.GetProcessInfos().Count > 0 && browserProcessExited != true));
            }
            else
            {   //This trigger will get called in cases where it's Edge Initialisation Error or Edge Process Failed.
                // Reached once the restart limit is used up; the error becomes an initialization
                // or system error from the exception type.
                OnBrowserError?.Invoke(null,
                    new BrowserErrorEventArgs(exception is Exceptions.BrowserInitializationException, (exception as BrowserProcessFailedException)?.IsSystemError == true, exception));
            }
        }

        public void HandleCertificateError(Exception certException)
        {
            OnBrowserError?.Invoke(this,
                new BrowserErrorEventArgs(isInitializationError: false, isSystemError: false, ex: certException, isSSLError: true));
        }

        /// <summary>
        /// Allows up to three restarts within ten minutes of the last initialization; after ten
        /// minutes the counter is reset and a restart is allowed. Example: a fourth failure five
        /// minutes in is refused.
        /// </summary>
        private bool AllowRestartWebUI()
        {
            // Determine if we should prompt before restarting user
            bool allowRestart = false;
            var timeDiff = DateTime.Now - _restartWindowStart;
            if (timeDiff.TotalMinutes < 10 && _restartCount < 3)
            {
                // less than 10 mins and restart occur 3 or less then 3 => allow
                _restartCount++;
                allowRestart = true;
            }
            else if (timeDiff.TotalMinutes >= 10)
            {
                // greater than 10 mins and exit occur => allow 
                _restartCount = 0; // reset the counter.
                allowRestart = true;
            }
            // else not allow

            Tracer.Browsers.Trace($"Allow browser to Reload: {allowRestart}, Time span for browser process failed: {timeDiff.Minutes}, current counter value is: {_restartCount}");
            return allowRestart;
        }

        /// <summary>
        /// Will provide process Ids of all Edge binaries
        /// </summary>
        public List<int>? GetProcessInfos()
        {
            // Get all Edge browser process IDs rendering this UI
            var edgeProcessIds = this.webView2Environment?.GetProcessInfos();
            if (edgeProcessIds == null)
                return null;

            return edgeProcessIds.Select(x => x.ProcessId).ToList();
        }

        /// <summary>
        /// Builds the path from the EdgeUpdate client key as location plus version, for example
        /// location folder joined with "120.0.1"; returns an empty string if either value is
        /// missing.
        /// </summary>
        private string? GetRuntimePath(string guid, RegistryKey registryKey)
        {
            string detectedPath = string.Empty;
            // Verbatim string, so the doubled backslashes stay doubled in the key path passed to
            // the registry reader.
            var subKeyPath = $@"SOFTWARE\\Microsoft\\EdgeUpdate\\Clients\{guid}";
            var locationValue = ConfigUtils.ReadRegistryValue(registryKey, subKeyPath, RuntimeLocationRegKeyName);
            if(!string.IsNullOrEmpty(locationValue))
            {
                var pvValue = ConfigUtils.ReadRegistryValue(registryKey, subKeyPath, RuntimeVersionRegKeyName);
                if (!string.IsNullOrEmpty(pvValue))
                {
                    detectedPath = Path.Combine(locationValue, pvValue);
                }
            }
            return detectedPath;
        }

        private void VerifyRuntimeInstallation()
        {
            // in some cases, IsBrowserExecutableFolderPolicyConfigured and VerifyStableRuntimeInstalled logic doesn't work
            // IsSupportedEdgeChromiumVersion not included in GetBrowserExecutableFolder by default
            // so adding verification conditions in the exception handling. 
            if (string.IsNullOrEmpty(_browserExecutableFolder) && !IsBrowserExecutableFolderPolicyConfigured())
            {
                VerifyStableRuntimeInstalled();
            }
        }

        private bool IsBrowserExecutableFolderPolicyConfigured()
        {
            bool isPolicyEnabled = false;
            var details = string.Empty;
            try
            {
                // First check HKLM and then HKCU.
                var executableFolder = ConfigUtils.ReadRegistryValue(Registry.LocalMachine, WebviewPolicyKeyPath, BrowserExecutableFolderPolicyValueName);
                if(!string.IsNullOrEmpty(executableFolder))
                {
                    isPolicyEnabled = true;
                    details = $"Browser Executable Folder policy is defined in HKLM: {executableFolder}. Exists: {Directory.Exists(executableFolder)}";
                }
                else
                {
                    executableFolder = ConfigUtils.ReadRegistryValue(Registry.CurrentUser, WebviewPolicyKeyPath, BrowserExecutableFolderPolicyValueName);
                    if (!string.IsNullOrEmpty(executableFolder))
                    {
                        isPolicyEnabled = true;
                        details = $"Browser Executable Folder policy is defined in HKCU: {executableFolder}. Exists: {Directory.Exists(executableFolder)}";
                    }
                }
            }
            catch (Exception ex)
            {
                details = $"Exception occurred while reading Browser Executable Folder policy: {ex}";
            }

            if (!string.IsNullOrEmpty(details))
            {
                Tracer.Browsers.Trace(details);
                SentryCrashReporting.AddBreadCrumb(details);
            }            

            return isPolicyEnabled;
        }

        private void VerifyStableRuntimeInstalled()
        {
            bool isRuntimeInstalled = false;
            string details = string.Empty;

            try
            {
                var installedEdgeRuntimePath = GetRuntimePath(Microsoft_Edge_Stable, Registry.LocalMachine);
                // if the runtime path exists
                if (Directory.Exists(installedEdgeRuntimePath))
                {
                    isRuntimeInstalled = true;
                    details = $"Edge Runtime is installed at {installedEdgeRuntimePath}";
                }
                else
                {
                    // check in current user path as well
                    installedEdgeRuntimePath = GetRuntimePath(Microsoft_Edge_Stable, Registry.CurrentUser);
                    // if the runtime path exists
                    if (Directory.Exists(installedEdgeRuntimePath))
                    {
                        isRuntimeInstalled = true;
                        details = $"Edge Runtime is installed at {installedEdgeRuntimePath}";
                    }
                }
            }
            catch (Exception ex)
            {
                details = $"Exception occurred while reading runtime path: {ex}";
            }

            // Any earlier exception detail is replaced by this message whenever no runtime was
            // found.
            if (!isRuntimeInstalled)
            {
                details = "Edge runtime not found";
            }

            if (!string.IsNullOrEmpty(details))
            {
                Tracer.Browsers.Trace(details);
                SentryCrashReporting.AddBreadCrumb(details);
            }
        }
    }
}
