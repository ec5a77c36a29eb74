/*
 * Exception for a certificate failure on a browser request, keeping the request URI and
 * certificate error status as strings. EdgeBrowserEnvironment.HandleBrowserError sends it to an
 * SSL error event and does not try a restart.
 */
using System;

namespace Browsers.Exceptions
{
    public class BrowserCertificateException : Exception
    {
        public string RequestUri { get; }

        public string CertificateErrorStatus { get; }

        public BrowserCertificateException(string message, string requestUri, string errorStatus)
            : base(message)
        {
            RequestUri = requestUri;
            CertificateErrorStatus = errorStatus;
        }

        public BrowserCertificateException(string message, string requestUri, string errorStatus, Exception innerException)
            : base(message, innerException)
        {
            RequestUri = requestUri;
            CertificateErrorStatus = errorStatus;
        }
    }
}
