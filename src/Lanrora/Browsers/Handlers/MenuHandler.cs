using CefSharp;
using System.Windows;

namespace Lanrora.Browsers.Handlers
{
    /// <summary>
    /// Implement <see cref="IContextMenuHandler"/> to handle context menu events.
    /// Clear all existing context menu entries from browser.
    /// </summary>
    internal class MenuHandler : IContextMenuHandler
    {
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        /// <summary>
        /// Returning false from these callbacks keeps CEF's default behaviour. The model emptied in
        /// OnBeforeContextMenu leaves that default with nothing to show.
        /// </summary>
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {

        }

        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            model.Clear();//We just want to clear any to show nothing on left right default mouse action
        }
    }
}
