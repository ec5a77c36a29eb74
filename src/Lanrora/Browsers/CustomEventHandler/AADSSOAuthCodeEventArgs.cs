using System;

namespace Lanrora.Browsers.CustomEventHandler
{
    /// <summary>
    /// Event data for an AAD sign-in answer; Content is the code or error part of the address.
    /// </summary>
    public class AADSSOAuthCodeEventArgs : EventArgs
    {
        public DateTime Time { get; }
        public string Content { get; }

        public AADSSOAuthCodeEventArgs(DateTime time, string content)
        {
            Time = time;
            Content = content;
        }
    }
}
