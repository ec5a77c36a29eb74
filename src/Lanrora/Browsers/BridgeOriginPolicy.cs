/*
 * Decides whether a URI is trusted. An http or https URI is reduced to a normalized origin
 * (lowercased scheme and host plus an explicit port) and looked up in a set built from the
 * configured URLs and the built-in virtual host. A file URI is trusted only when its full path
 * lies under a registered local root. Blank, unparseable or non-http entries are dropped without
 * error when added, and both sets can still grow after construction through the public Add
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Lanrora.Browsers
{
    public class BridgeOriginPolicy
    {
        // Virtual host used by the offline workspace bundle to host its HTML shells.
        public const string WorkspaceVirtualHost = "workspace.obrotro";

        private readonly HashSet<string> _trustedOrigins = new HashSet<string>(StringComparer.Ordinal);

        // Normalized absolute root paths (each ending with a directory separator) used to allow
        // file://-hosted shells inside the offline workspace bundle download folder.
        private readonly List<string> _trustedLocalRoots = new List<string>();

        public BridgeOriginPolicy(IEnumerable<string> trustedUrls, IEnumerable<string>? trustedLocalRoots = null)
        {
            // The virtual host is always trusted, as https on port 443, whatever trustedUrls
            // holds.
            AddTrustedUrl($"{Uri.UriSchemeHttps}://{WorkspaceVirtualHost}");

            if (trustedUrls != null)
            {
                foreach (var url in trustedUrls)
                {
                    AddTrustedUrl(url);
                }
            }

            if (trustedLocalRoots != null)
            {
                foreach (var root in trustedLocalRoots)
                {
                    AddTrustedLocalRoot(root);
                }
            }
        }

        public void AddTrustedUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var origin))
                return;

            if (!IsHttpScheme(origin))
                return;

            _trustedOrigins.Add(NormalizeOrigin(origin));
        }

        public void AddTrustedLocalRoot(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                return;

            try
            {
                var full = Path.GetFullPath(directoryPath.Trim());
                // The trailing separator makes root "C:\ws" become "C:\ws\", so the prefix check
                // does not also match a sibling such as "C:\ws2\page.html".
                if (full.Length > 0 && full[^1] != Path.DirectorySeparatorChar)
                    full += Path.DirectorySeparatorChar;
                _trustedLocalRoots.Add(full);
            }
            catch (Exception)
            {
                // Ignore malformed paths.
            }
        }

        public bool IsTrusted(Uri? uri)
        {
            // Relative URIs are rejected because they have no scheme or host to compare.
            if (uri == null || !uri.IsAbsoluteUri)
                return false;

            if (uri.IsFile)
                return IsUnderTrustedLocalRoot(uri);

            if (!IsHttpScheme(uri))
                return false;

            return _trustedOrigins.Contains(NormalizeOrigin(uri));
        }

        public bool IsTrusted(string? uri)
        {
            // Null or unparseable strings give false instead of throwing.
            return Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri) && IsTrusted(parsedUri);
        }

        private bool IsUnderTrustedLocalRoot(Uri fileUri)
        {
            if (_trustedLocalRoots.Count == 0)
                return false;

            string fullPath;
            try
            {
                // The path is normalized (for example, ".." segments are resolved) before the
                // prefix comparison. A path that cannot be resolved counts as untrusted.
                fullPath = Path.GetFullPath(fileUri.LocalPath);
            }
            catch (Exception)
            {
                return false;
            }

            foreach (var root in _trustedLocalRoots)
            {
                // The comparison ignores case, as Windows paths do.
                if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static bool IsHttpScheme(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        private static string NormalizeOrigin(Uri uri)
        {
            var scheme = uri.Scheme.ToLowerInvariant();
            var host = uri.Host.ToLowerInvariant();
            var port = uri.IsDefaultPort ? DefaultPortFor(scheme) : uri.Port;
            return scheme + "://" + host + ":" + port.ToString(CultureInfo.InvariantCulture);
        }

        private static int DefaultPortFor(string scheme)
        {
            if (scheme == Uri.UriSchemeHttps) return 443;
            if (scheme == Uri.UriSchemeHttp) return 80;
            // Both callers check IsHttpScheme first, so only http and https reach this method.
            return -1;
        }
    }
}
