/*
 * Checks which addresses BridgeOriginPolicy trusts. Web addresses are matched by scheme, host and
 * port against the trusted list. One fixed host is trusted over https even with an empty list.
 * Files are trusted only under a trusted folder, and null or relative input never is.
 */
using System;
using System.IO;
using Xunit;

namespace Lanrora.Browsers.Tests
{
    public class BridgeOriginPolicyTests
    {
        /// <summary>
        /// Host case and default ports are ignored: PORTAL matches portal, and http on port 80 or
        /// https on port 443 equals no port. A different scheme, a different port, a list entry
        /// without a scheme, and a non-http scheme such as ftp are all untrusted.
        /// </summary>
        [Theory]
        [InlineData("https://portal.example.com", "https://PORTAL.example.com:443/apps?x=1", true)]
        [InlineData("http://portal.example.com:80/", "http://portal.example.com/apps", true)]
        [InlineData("https://portal.example.com:8443", "https://portal.example.com:8443/", true)]
        [InlineData("https://portal.example.com", "http://portal.example.com/", false)]
        [InlineData("https://portal.example.com", "https://portal.example.com:8443/", false)]
        [InlineData("https://portal.example.com", "https://other.example.com/", false)]
        [InlineData("portal.example.com", "https://portal.example.com/", false)]
        [InlineData("ftp://portal.example.com", "ftp://portal.example.com/", false)]
        [InlineData("not a url", "https://portal.example.com/", false)]
        public void OriginsMatchBySchemeHostAndPort(string trustedUrl, string address, bool trusted)
        {
            var policy = new BridgeOriginPolicy(new[] { trustedUrl });

            Assert.Equal(trusted, policy.IsTrusted(address));
        }

        [Fact]
        public void WorkspaceHostOverHttpsIsTrustedWithAnEmptyList()
        {
            var policy = new BridgeOriginPolicy(new string[0]);

            Assert.True(policy.IsTrusted("https://workspace.obrotro/index.html"));
            Assert.False(policy.IsTrusted("http://workspace.obrotro/index.html"));
        }

        [Fact]
        public void FilesAreTrustedOnlyInsideATrustedFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), "bundle");
            // The second argument lists trusted folders for file addresses.
            var policy = new BridgeOriginPolicy(new string[0], new[] { root });

            Assert.True(policy.IsTrusted(new Uri(Path.Combine(root, "shell", "index.html"))));
            // root/../outside.html resolves to the temp folder itself, which is outside root. The
            // "-other" case shows that sharing a text prefix with root is not enough; the file
            // must lie inside the folder.
            Assert.False(policy.IsTrusted(new Uri(Path.Combine(root, "..", "outside.html"))));
            Assert.False(policy.IsTrusted(new Uri(root + "-other" + Path.DirectorySeparatorChar + "index.html")));
        }

        [Fact]
        public void NullAndRelativeAddressesAreNotTrusted()
        {
            var policy = new BridgeOriginPolicy(new[] { "https://portal.example.com" });

            Assert.False(policy.IsTrusted((string)null));
            Assert.False(policy.IsTrusted((Uri)null));
            Assert.False(policy.IsTrusted("apps/index.html"));
            Assert.False(policy.IsTrusted(new Uri("apps/index.html", UriKind.Relative)));
        }
    }
}
