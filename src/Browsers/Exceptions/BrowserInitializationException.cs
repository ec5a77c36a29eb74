using System;

namespace Browsers.Exceptions
{
    /// <summary>
    /// Exception that represents a Browser initialization error.
    /// This means that browser cannot be initialized 
    /// (and for Edge Chromium, that it is not installed)
    /// </summary>
    public class BrowserInitializationException : Exception
    {
        /// <summary>
        /// The message carries the failing exception type and HResult when raised from environment
        /// initialization.
        /// </summary>
        public BrowserInitializationException(string msg) : base(msg)
        {
        }
    }
}
