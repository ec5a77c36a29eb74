/*
 * Tests the static UrlHelper checks brought in with using static. They cover how ValidateUrlScheme
 * sorts addresses, which addresses may open pop-ups, when an installer request is refused, and
 * that a denied scheme is not opened.
 */
using Xunit;
using static Lanrora.Browsers.UrlHelper;

namespace Lanrora.Browsers.Tests
{
    public class UrlHelperTests
    {
        /// <summary>
        /// Plain https maps to SCHEME_HTTP, but an installer path on an https host is classed as
        /// EPA instead. Unknown schemes and unparsable text are both denied.
        /// </summary>
        [Theory]
        [InlineData("https://portal.example.com/apps", SchemeReturnValues.SCHEME_HTTP)]
        [InlineData("about:blank", SchemeReturnValues.SCHEME_ABOUT)]
        [InlineData("citrixng://launch", SchemeReturnValues.SCHEME_WHITELISTED_EPA)]
        [InlineData("https://gateway.example.com/epa/scripts/win/nsepa_setup.exe", SchemeReturnValues.SCHEME_WHITELISTED_EPA)]
        [InlineData("ctxwinamloauth://callback", SchemeReturnValues.SCHEME_WHITELISTED_NAVIGATION)]
        [InlineData("mailto:help@example.com", SchemeReturnValues.SCHEME_WHITELISTED_SYSTEMBROWSER)]
        [InlineData("ftp://files.example.com/report", SchemeReturnValues.SCHEME_DENIED)]
        [InlineData("not a url", SchemeReturnValues.SCHEME_DENIED)]
        public void ValidateUrlSchemeSortsAddresses(string url, SchemeReturnValues expected)
        {
            Assert.Equal(expected, ValidateUrlScheme(url));
        }

        /// <summary>
        /// Pop-ups need https and an exact host match. The same host over http is refused, and so
        /// is a longer host that merely starts with a listed one.
        /// </summary>
        [Theory]
        [InlineData("https://login.microsoftonline.com/common/oauth2/authorize", true)]
        [InlineData("http://login.microsoftonline.com/common", false)]
        [InlineData("https://login.microsoftonline.com.example.com/", false)]
        public void OnlyHttpsOnListedHostsMayOpenPopUps(string url, bool allowed)
        {
            Assert.Equal(allowed, IsUrlAllowedForPopUp(url));
        }

        // The download step shows a WPF message box first, which fails on a machine without WPF:
        // an installer that is refused returns quietly, one that is fetched throws.
        [Theory]
        [InlineData("http://gateway.example.com/epa/scripts/win/nsepa_setup.exe")]
        [InlineData("https://other.example.net/epa/scripts/win/nsepa_setup.exe")]
        public void EpaInstallerIsFetchedOnlyOverHttpsFromTheConfigHost(string url)
        {
            // Record.Exception returning null shows the call returned quietly, meaning the
            // installer was refused. It is refused here for being over http, or on a host other
            // than the one in the config address.
            Assert.Null(Record.Exception(() => ProcessEPARequest(url, System.IntPtr.Zero, "https://gateway.example.com/cgi/config.xml")));
        }

        [Fact]
        public void DeniedSchemeIsNotOpened()
        {
            // The call returns false rather than starting a process.
            Assert.False(OpenUrlUsingProcessStart("javascript:alert(1)"));
        }
    }
}
