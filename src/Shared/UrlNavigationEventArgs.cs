/*
 * Carries the data for a navigation's start and finish. The abstract base holds the time, address
 * and navigation id; the two subclasses add nothing but their type, so a handler tells start from
 * finish by type and pairs the two by NavigationId.
 */
using System;

namespace Shared
{
    /// <summary>
    /// A navigation as the browsers report it through EventManager.
    /// </summary>
    public abstract class UrlNavigationEventArgs : EventArgs
    {
        protected UrlNavigationEventArgs(DateTime time, string url, ulong navigationId)
        {
            Time = time;
            Url = url;
            NavigationId = navigationId;
        }

        public DateTime Time { get; }
        public string Url { get; }
        public ulong NavigationId { get; }
    }

    public class UrlNavigationStartedEventArgs : UrlNavigationEventArgs
    {
        public UrlNavigationStartedEventArgs(DateTime time, string url, ulong navigationId) : base(time, url, navigationId)
        {
        }
    }

    public class UrlNavigationFinishedEventArgs : UrlNavigationEventArgs
    {
        public UrlNavigationFinishedEventArgs(DateTime time, string url, ulong navigationId) : base(time, url, navigationId)
        {
        }
    }
}
