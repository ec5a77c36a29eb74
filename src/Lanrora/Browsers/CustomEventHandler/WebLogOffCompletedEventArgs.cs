/*
 * Event data that carries one URL string, set when constructed and changeable afterward through
 * its public setter.
 */
using System;

namespace Lanrora.Browsers.CustomEventHandler
{
    public class WebLogOffCompletedEventArgs : EventArgs
    {
        public string Url { get; set; }

        public WebLogOffCompletedEventArgs(string url)
        {
            Url = url;
        }
    }
}
