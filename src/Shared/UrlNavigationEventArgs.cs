using System;

namespace Shared
{
    public class UrlNavigationStartedEventArgs : EventArgs
    {
        public UrlNavigationStartedEventArgs(DateTime time, string url, ulong navigationId)
        {
            Time = time;
            Url = url;
            NavigationId = navigationId;
        }

        public DateTime Time { get; }
        public string Url { get; }
        public ulong NavigationId { get; }
    }

    public class UrlNavigationFinishedEventArgs : EventArgs
    {
        public UrlNavigationFinishedEventArgs(DateTime time, string url, ulong navigationId)
        {
            Time = time;
            Url = url;
            NavigationId = navigationId;
        }

        public DateTime Time { get; }
        public string Url { get; }
        public ulong NavigationId { get; }
    }
}
