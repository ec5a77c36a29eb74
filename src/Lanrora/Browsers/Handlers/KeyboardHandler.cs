/*
 * Replaces the raw key-down of Enter with a synthesized Char event for the same key, sent straight
 * to the browser host, and leaves every other key to Chromium's default handling; the pre-key hook
 * never intercepts anything.
 */
using CefSharp;
using Dazzle.Logger;

namespace Lanrora.Browsers.Handlers
{
    /// <summary>
    /// Implement <see cref="IKeyboardHandler"/> to handle keyboard events.
    /// </summary>
    internal class KeyboardHandler : IKeyboardHandler
    {
        private const int VK_RETURN = 0x0D;

        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode,
            CefEventFlags modifiers, bool isSystemKey)
        {
            if (windowsKeyCode == VK_RETURN && type == KeyType.RawKeyDown)
            {
                // Create the Key Event
                KeyEvent keyEvent = new KeyEvent
                {
                    WindowsKeyCode = VK_RETURN,
                    FocusOnEditableField = true,
                    IsSystemKey = false,
                    Type = KeyEventType.Char
                };
                //send this key event to browser
                Tracer.Handlers.Trace("OnKeyEvent : Sending the Key Event Enter");
                chromiumWebBrowser.GetBrowser().GetHost().SendKeyEvent(keyEvent);
                // Returning true marks this raw key-down as handled, so Chromium does not process
                // it itself and the page gets the synthesized Char event instead.
                return true;
            }
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            return false;
        }
    }
}
