using System;

namespace Browsers
{
    public class BrowserErrorEventArgs : EventArgs
    {
        public BrowserErrorEventArgs(bool isInitializationError, bool isSystemError, Exception ex, bool isSSLError = false)
        {
            IsInitializationError = isInitializationError;
            IsSystemError = isSystemError;
            Error = ex;
            IsSSLError = isSSLError;
        }
        public bool IsInitializationError { get; }

        /// <summary>
        /// If true, edge browser crash is caused by system issue.
        /// This can be used to skip the option which involves restarting WebUI thread.
        /// </summary>
        public bool IsSystemError { get; }
        public Exception Error { get; }
        /// <summary>
        /// True only for certificate errors raised through HandleCertificateError.
        /// </summary>
        public bool IsSSLError { get; }
    }
}
