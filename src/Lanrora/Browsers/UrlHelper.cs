/*
 * Classifies urls against fixed allow lists and acts on the result. ValidateUrlScheme maps a url
 * to a SchemeReturnValues category, the IsUrlAllowedFor helpers turn a category into yes or no,
 * and OpenUrlUsingProcessStart hands plain web and mail urls to the shell. EPA urls take a
 * separate path through ProcessEPARequest. It either launches the installed EPA client with the
 * window handle and config host, or downloads the installer over https from the config host and
 * runs it. All state is held in static lists set up when the type is initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Browsers.Resources;
using Dazzle;
using Dazzle.CustomMessageBox;
using Dazzle.Logger;
using Microsoft.Win32;
using Shared;

namespace Lanrora.Browsers
{
    public class UrlHelper
    {
        private static string EPAExeName = "nsepa_setup.exe";
        private static string EPACustomUrl = "citrixng";
        private static string EPADevicePostureUrl = "citrixdeviceposture";
        /// <summary>
        /// Path.Combine adds no separator because the first part ends in '/', so this is
        /// "/epa/scripts/win/nsepa_setup.exe", the path suffix a download url must end with.
        /// </summary>
        private static string EPADownloadUrl = Path.Combine("/epa/scripts/win/", EPAExeName);

        static List<string> WhitelistedSchemesForSystemBrowser = new List<string>
        {
            "mailto"
        };

        static List<string> WhitelistedSchemesForNavigation = new List<string>
        {
            "ctxwinamloauth" // Used for deep linking.
        };

        static List<string> WhitelistedDomainsForPopup = new List<string>
        {
            "login.microsoftonline.com", //AAD Signin
            "sf-cv.sharefile.com" //ShareFile OAuth Login
        };

        /// <summary>
        /// Allowed roots for file urls; the deny log in ValidateUrlScheme reads entries 0 and 1, so
        /// the list must keep at least two.
        /// </summary>
        static List<string> WhitelistedFilePath = new List<string>
        {
            Config.SelfServiceAppDataFolder, Config.AnthemInstallDirectory
        };

        static List<string> WhitelistedForEPA = new List<string>
        {
            EPACustomUrl,
            EPADevicePostureUrl,
            EPADownloadUrl
        };

        public enum SchemeReturnValues
        {
            SCHEME_HTTP,
            SCHEME_ABOUT,
            SCHEME_WHITELISTED_SYSTEMBROWSER,
            SCHEME_WHITELISTED_NAVIGATION,
            SCHEME_WHITELISTEDFILE,
            SCHEME_WHITELISTED_EPA,
            SCHEME_DENIED
        };

        private static bool IsSchemeWhitelistedForSystemBrowser(string uriScheme)
        {
            return WhitelistedSchemesForSystemBrowser.Contains(uriScheme);
        }

        private static bool IsSchemeWhitelistedForNavigation(string uriScheme)
        {
            return WhitelistedSchemesForNavigation.Contains(uriScheme);
        }

        private static bool IsWhitelistedForEPA(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri parsedUri))
                return false;

            // Accepts url with scheme citrixng or citrixdeviceposture
            if (parsedUri.Scheme == EPACustomUrl || parsedUri.Scheme == EPADevicePostureUrl)
                return true;
            // Accepts url ending with nsepa_setup.exe
            if (parsedUri.Scheme == "https" || parsedUri.Scheme == "http")
            {
                // Unescaping first lets percent-encoded characters in the path compare as the
                // plain characters they encode.
                var value = Uri.UnescapeDataString(parsedUri.AbsolutePath);
                if (value.EndsWith(EPADownloadUrl, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
                

            return false;
        }

        // The downloaded installer is started at once, so it is taken only over https from the host
        // that the EPA plugin is allowed to answer, the config url's host.
        private static bool IsEPADownloadFromConfigHost(string url, string configUrl)
        {
            // Gives false before the EPA path check runs for an unparsable url, a non-https url,
            // an unparsable config url, or a host that differs from the config host ignoring case.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri parsedUri) && parsedUri.Scheme == Uri.UriSchemeHttps
                && Uri.TryCreate(configUrl, UriKind.Absolute, out Uri configUri) && parsedUri.Host.Equals(configUri.Host, StringComparison.OrdinalIgnoreCase)
                && IsWhitelistedForEPA(url);
        }

        public static bool IsUrlAllowedForPopUp(string url)
        {
            // Trim dereferences url, so it must not be null. Only an https url whose host exactly
            // equals a listed domain passes, so subdomains and http are refused.
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri parsedUri))
                return false;
            bool allow = false;
            foreach (string domain in WhitelistedDomainsForPopup)
            {
                if ((parsedUri.Scheme == "https") && parsedUri.Host.Equals(domain))
                {
                    allow = true;
                    break;
                }
            }
            return allow;
        }

        public static bool IsUrlAllowedForSystemBrowser(SchemeReturnValues sv)
        {
            // Only plain web urls and the system-browser schemes may go to the system browser; the
            // EPA, about, file and denied categories may not.
            return (sv == SchemeReturnValues.SCHEME_WHITELISTED_SYSTEMBROWSER || sv == SchemeReturnValues.SCHEME_HTTP);
        }

        public static bool IsUrlAllowedForNavigation(SchemeReturnValues sv)
        {
            // Lists the categories the embedded browser may load itself; EPA, system-browser-only
            // and DENIED are excluded.
            return (sv == SchemeReturnValues.SCHEME_HTTP || sv == SchemeReturnValues.SCHEME_WHITELISTEDFILE || sv == SchemeReturnValues.SCHEME_WHITELISTED_NAVIGATION || sv == SchemeReturnValues.SCHEME_ABOUT);
        }

        public static SchemeReturnValues ValidateUrlScheme(string url)
        {
            if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri parsedUri))
            {
                if(IsWhitelistedForEPA(url))
                    return SchemeReturnValues.SCHEME_WHITELISTED_EPA;
                if (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps)
                    return SchemeReturnValues.SCHEME_HTTP;
                if (parsedUri.Scheme == "about")
                    return SchemeReturnValues.SCHEME_ABOUT;
                // The file path is unescaped, its slashes are turned to backslashes, and it is
                // compared with each root plus a trailing backslash. So root C:\Data admits
                // C:\Data\a.html but not C:\DataOld\a.html.
                if (parsedUri.IsFile && WhitelistedFilePath.Any(wfp => Uri.UnescapeDataString(parsedUri.AbsolutePath).Replace("/", @"\").CustomStartsWith(wfp + (wfp.CustomEndsWith(@"\", StringComparison.Ordinal) ? string.Empty : @"\"), StringComparison.OrdinalIgnoreCase)))
                    return SchemeReturnValues.SCHEME_WHITELISTEDFILE;
                if (IsSchemeWhitelistedForNavigation(parsedUri.Scheme))
                    return SchemeReturnValues.SCHEME_WHITELISTED_NAVIGATION;
                if (IsSchemeWhitelistedForSystemBrowser(parsedUri.Scheme))
                    return SchemeReturnValues.SCHEME_WHITELISTED_SYSTEMBROWSER;

            }

            // Reached for unparsable urls and for parsed urls that no rule accepted.
            Tracer.Web.Trace("ValidateUrlScheme:Blocking URL from opening as it is either invalid or unsafe.");
            Tracer.Web.Trace("WhitelistedFilePaths : " + WhitelistedFilePath[0] + " , " + WhitelistedFilePath[1]);
            Tracer.Web.Trace("Url Given : " + url);
            return SchemeReturnValues.SCHEME_DENIED;
        }

        public static bool OpenUrlUsingProcessStart(string url)
        {
            switch (ValidateUrlScheme(url))
            {
                // Accepts the same two categories as IsUrlAllowedForSystemBrowser. An EPA
                // installer url is categorised as EPA, so it returns false here without starting
                // anything.
                case var n when (n == SchemeReturnValues.SCHEME_WHITELISTED_SYSTEMBROWSER || n == SchemeReturnValues.SCHEME_HTTP):
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    return true;
                default:
                    return false;
            }
        }

        public static void ProcessEPARequest(string url, IntPtr sspHandle, string configUrl)
        {
            // The custom-scheme test is an ordinal prefix match on the raw string. Any other url
            // is downloaded only if IsEPADownloadFromConfigHost accepts it, and anything else is
            // dropped without a log.
            if(url.CustomStartsWith(EPACustomUrl, StringComparison.Ordinal) || url.CustomStartsWith(EPADevicePostureUrl, StringComparison.Ordinal))
			{
                LaunchEPAPlugin(sspHandle, configUrl, url);
            }
            else if (IsEPADownloadFromConfigHost(url, configUrl))
            {
               // DownloadEPAPlugin is async void, so this call returns at its first await, and
               // errors after that point are only logged inside it.
               DownloadEPAPlugin(url);
            }
            return;
        }

        #region EPA Related Methods
        /// <summary>
        /// Checks if the obrotro EPA client is installed by checking if the "citrixdeviceposture" or "citrixng" URL protocol is registered in Windows registry.
        /// The EPA client installation registers this protocol, making it a reliable detection method.
        /// Note: We use protocol-level registry key (HKEY_CLASSES_ROOT\citrixng) because it persists across browsers
        /// and doesn't require knowledge of all possible HKCU\Software keys or app installation paths.
        /// </summary>
        /// <returns>True if EPA client is installed (protocol exists), false otherwise</returns>
        private static bool IsEPAClientInstalled()
        {
            try
            {
                // Primary check: citrixdeviceposture URL protocol in HKEY_CLASSES_ROOT (most reliable)
                using (RegistryKey devicePostureKey = Registry.ClassesRoot.OpenSubKey(EPADevicePostureUrl))
                {
                    if (devicePostureKey != null)
                    return true;
                }

                // Fallback: citrixng URL protocol in HKEY_CLASSES_ROOT
                using (RegistryKey customUrlKey = Registry.ClassesRoot.OpenSubKey(EPACustomUrl))
                {
                    if (customUrlKey != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Handlers.Error($"Exception occurred while checking EPA client installation: {ex}");
            }
            
            return false;
        }

        private static void LaunchEPAPlugin(IntPtr sspHandle, string configUrl, string url)
        {
            Tracer.Handlers.Trace("Launch EPA Plugin.");
            try
            {
                bool isEpaInstalled = IsEPAClientInstalled();
                Tracer.Handlers.Trace($"EPA client installed (citrixng protocol exists): {isEpaInstalled}");

                if (isEpaInstalled)
                {
                    string procParams = url;
                    if (!string.IsNullOrWhiteSpace(configUrl) && !sspHandle.Equals(IntPtr.Zero))
                    {
                        // A config url that is not absolute makes new Uri throw here; the catch
                        // below logs it and nothing is started.
                        procParams += $" -cwa -window {sspHandle} -allows {new Uri(configUrl).Host}";
                    }
                    
                    Process.Start(new ProcessStartInfo(procParams) { UseShellExecute = true });
                    Tracer.Handlers.Trace("citrixng process started with param: " + procParams);
                }
                else
                {
                    Tracer.Handlers.Trace("EPA client not installed - citrixng URL protocol not found in registry");
                }
            }
            catch (Exception ex)
            {
                Tracer.Handlers.Error($"Exception occurred while launching the EPA Plugin: {ex}");
            }
            return;
        }
        
        private static async void DownloadEPAPlugin(string url)
        {
            Tracer.Handlers.Trace("Download EPA Plugin.");

            using (WebClient wc = new())
            {
                try
                {
                    // The installer always goes to the same file name in the temp folder, so a
                    // later download writes over an earlier one.
                    string epaDownloadPath = Path.Combine(Path.GetTempPath(), EPAExeName);

                    MessageBoxProvider.Show(BrowserResource.EPADownloadMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                    await wc.DownloadFileTaskAsync(url, epaDownloadPath);

                    // The file runs as soon as the download completes; a failed download throws
                    // into the catch below, so nothing is run.
                    Process.Start(new ProcessStartInfo(epaDownloadPath) { UseShellExecute = true });
                    Tracer.Handlers.Trace(epaDownloadPath + " was downloaded and citrixng triggered");
                }
                catch (Exception ex)
                {
                    Tracer.Handlers.Error($"Exception occurred while downloading the EPA Plugin: {ex}");
                }
            }

            return;
        }
        #endregion
    }
}
