/*
 * Judges navigations inside a popup window, on top of CefSharp's default request handler.
 * about:blank always proceeds. The first POST or popup-allowed URL shows the window and latches
 * popupAllowed, so every later navigation in that popup proceeds too. Any other navigation closes
 * the window, cancels the navigation and tries to open the URL externally.
 */
using CefSharp;
using CefSharp.Handler;
using CefSharp.Wpf;
using Dazzle.Logger;
using System;
using System.Windows;

namespace Lanrora.Browsers
{
    internal class PopupRequestHandler : RequestHandler
    {
        /// <summary>
        /// Per-popup latch, since each popup gets its own handler instance; once true it is never
        /// reset.
        /// </summary>
        private bool popupAllowed = false;
        protected override void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
        {
            switch (status)
            {
                case CefTerminationStatus.AbnormalTermination:
                    Tracer.Handlers.Error("CefBrowser crashed");
                    break;

                case CefTerminationStatus.OutOfMemory:
                    Tracer.Handlers.Error("CefBrowser Out of Memory");
                    break;

                case CefTerminationStatus.ProcessWasKilled:
                default:
                    Tracer.Handlers.Trace($"Browser terminated with status '{status}'"); break;
            }
        }

        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            // ignoring "about:blank" request
            if (request.Url == "about:blank")
            {
                return false;
            }

            var cwb = (ChromiumWebBrowser)chromiumWebBrowser;


            //a hotfix to open the first popup window
            if (popupAllowed || request.Method == "POST" || UrlHelper.IsUrlAllowedForPopUp(request.Url))
            {
                popupAllowed = true;
                cwb.Dispatcher.Invoke(() =>
                {
                    var win = Window.GetWindow(cwb);
                    win.Show();
                });
                return false;
            }
            else
            {
                //Other webapps which are not intended to open in Popup
                cwb.Dispatcher.Invoke(() =>
                {
                    var win = Window.GetWindow(cwb); ;
                    win.Close();
                });

                // The result only affects logging; returning true cancels the navigation either
                // way.
                if (!UrlHelper.OpenUrlUsingProcessStart(request.Url))
                {
                    Tracer.Handlers.Trace("PopupRequestHandler::OnBeforeBrowse:Blocking URL from opening as it is either invalid or unsafe.");
                }
                return true;
            }
        }
    }
}
