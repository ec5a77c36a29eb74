/*
 * COM-visible adapter that passes JavaScript invocation requests to the wrapped browser unchanged.
 * One method makes the asynchronous call and the other makes the plain call, each with the same
 * name and arguments.
 */
using System.Runtime.InteropServices;

namespace Lanrora.Browsers
{
    [ComVisible(true)]
    public class CallsToJavascript : ICallsToJavascript
    {
        private IGalretiaWebBrowser _browser;

        public CallsToJavascript(IGalretiaWebBrowser browser) {
            _browser = browser;
        }

        public void invokeScriptAsync(string name, params object[] args) { 
            _browser.InvokeScriptAsync(name, args);
        }

        public void invokeScript(string name, params object[] args)
        {
            _browser.InvokeScript(name, args);
        }
    }
}
