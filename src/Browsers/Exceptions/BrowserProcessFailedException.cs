using System;

namespace Browsers.Exceptions
{
    /// <summary>
    /// Represents the exception that failure to launch Edge Browser process
    /// </summary>
    internal class BrowserProcessFailedException : Exception
    {
        /// <summary>
        /// Leaves IsSystemError false, so the error is reported as not caused by the system.
        /// </summary>
        public BrowserProcessFailedException()
        {

        }

        public BrowserProcessFailedException(string message, bool isSystemError) : base(message)
        {
            IsSystemError = isSystemError;
        }

        /// <summary>
        /// True when process launch failed due to the system error.
        /// Usual causes to this are lack of access right to the executable, 
        /// memory allocation issue, antivirus interfereing with process execution etc.
        /// Currently, accuracy of this property is limited to Edge Chromium browser only
        /// </summary>
        public bool IsSystemError { get; }
    }
}
