/*
 * Exception whose message goes to the base Exception and is also kept in a private get-only
 * property.
 */
using System;

namespace Browsers
{
    public class BrowserInitializationException : Exception
    {
        /// <summary>
        /// Has no setter, so it can be assigned only in the constructor.
        /// </summary>
        string exceptionMsg { get; }

        public BrowserInitializationException(string msg) : base(msg)
        {
            this.exceptionMsg = msg;
        }
    }
}
