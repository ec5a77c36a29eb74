/*
 * Contract for a browser runtime host: callers initialize and dispose it, hand it errors, query
 * process ids, and subscribe to restart, exit and error events.
 */
using System;
using System.Collections.Generic;

namespace Browsers
{
    public interface IBrowserEnvironment
    {
        void Initialize();

        void Dispose();

        void HandleBrowserError(Exception exception);

        List<int> GetProcessInfos();

        event EventHandler<BrowserRestartRequestedEventArgs> OnBrowserRestartRequested;
        event EventHandler OnBrowserProcessExited;
        event EventHandler<BrowserErrorEventArgs> OnBrowserError;
    }
}
