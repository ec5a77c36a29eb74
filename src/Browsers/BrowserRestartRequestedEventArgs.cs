/*
 * Carries one flag with a browser restart request, telling the handler whether to wait for the
 * browser process to exit first.
 */
using System;

namespace Browsers
{
    public class BrowserRestartRequestedEventArgs : EventArgs
    {
        public BrowserRestartRequestedEventArgs(bool waitForBrowserProcessExit)
        {
            WaitForBrowserProcessExit = waitForBrowserProcessExit;
        }

        public bool WaitForBrowserProcessExit { get; }
    }
}
