/*
 * Implements IBrowserEnvironment with empty method bodies, so calling any of its four methods has
 * no effect, and nothing in this class raises any of its three events.
 */
using System;
using System.Windows;
using Dazzle.Logger;
using static Browsers.ServerMessageHandler;

namespace Browsers
{
    class CEFBrowserEnvironment : IBrowserEnvironment
    {
        public event EventHandler onBrowserRestartRequested;
        public event EventHandler onBrowserProcessExited;
        public event EventHandler<InitializationError> onBrowserInitializationFailed;

        public void Initialize()
        {

        }

        public void Dispose()
        {
            
        }

        public void BrowserCrashed()
        {
        }

        /// <summary>
        /// The msg argument is accepted but not read.
        /// </summary>
        public void BrowserInitializationFailed(string msg)
        {
        }
    }
}
