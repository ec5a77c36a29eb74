/*
 * Holds static, process-wide settings with their defaults. A value set here is seen by every later
 * reader, which is why a test that flips EdgeChromiumEnabled puts it back in a finally block.
 */
using System;
using System.IO;

namespace Dazzle
{
    public enum PreferredEdgeRunTime
    {
        FolderSetByPolicy,
        EdgeBetaChannel,
        EdgeDevChannel,
        EdgeCanaryChannel
    }

    /// <summary>
    /// Settings the host program sets before it creates browser environments and browsers.
    /// </summary>
    public static class Config
    {
        public static bool EdgeChromiumEnabled { get; set; } = true;
        public static string RemoteDebuggingPort { get; set; } = null;
        public static bool ProxyEnabled { get; set; } = true;
        public static bool AllowSSOForEdgeWebview { get; set; } = false;
        public static bool IsUnifiedAuthenticationEnabled { get; set; } = false;
        public static bool AADSSOEnabled { get; set; } = false;
        public static bool SuppressCertSelectionPrompt { get; set; } = false;
        /// <summary>
        /// Resolved once, when the class is first used, as the user's local application data folder
        /// joined with "SelfService".
        /// </summary>
        public static string SelfServiceAppDataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelfService");
        public static string PWACacheDirectoryName { get; set; } = "PWACache";
        public static PreferredEdgeRunTime edgeRunTime { get; set; } = PreferredEdgeRunTime.FolderSetByPolicy;
        public static string AnthemInstallDirectory { get; set; } = AppContext.BaseDirectory;
        /// <summary>
        /// This is the version of the assembly that holds Config, not of the entry program. It is
        /// null when the assembly name carries no version.
        /// </summary>
        public static string Version { get; set; } = typeof(Config).Assembly.GetName().Version?.ToString();
        /// <summary>
        /// The OS version string is captured once, at first use, and is not refreshed.
        /// </summary>
        public static string detailedWinVersion { get; set; } = Environment.OSVersion.VersionString;
        public static string CustomUserAgent { get; set; } = null;
        public static string redirectUri { get; set; } = null;
        public static string AboutBlankURI { get; set; } = "about:blank";
    }
}
