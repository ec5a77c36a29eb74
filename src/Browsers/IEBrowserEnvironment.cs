using System;
using System.Collections.Generic;

namespace Browsers
{
    /// <summary>
    /// Environment for the legacy engine, which has no separate runtime to start, restart or watch,
    /// so every member is a no-op.
    /// </summary>
    internal class IEBrowserEnvironment : IBrowserEnvironment
    {
        public event EventHandler<BrowserRestartRequestedEventArgs> OnBrowserRestartRequested;
        public event EventHandler OnBrowserProcessExited;
        public event EventHandler<BrowserErrorEventArgs> OnBrowserError;

        public void Dispose()
        {
            // does nothing.
        }

        public void Initialize()
        {
            // does nothing.
        }

        public void HandleBrowserError(Exception exception)
        {
            // does nothing.
        }

        /// <summary>
        /// Right now this will return always as null as this will be useful once we will use Edge browser
        /// </summary>
        public List<int> GetProcessInfos()
        {
            // Callers must handle null, since the legacy engine exposes no process IDs.
            return null;
        }
    }
}
