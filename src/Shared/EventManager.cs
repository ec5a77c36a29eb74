/*
 * Keeps one multicast delegate per event name, adds subscribers to it, and invokes it when an
 * event of that name is sent.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Named events from the browser layer to the host program.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<string, EventHandler> Handlers = new Dictionary<string, EventHandler>();
        private static readonly object HandlersLock = new object();

        public static void Subscribe(string name, EventHandler handler)
        {
            lock (HandlersLock)
            {
                Handlers.TryGetValue(name, out EventHandler existing);
                // For a new name, existing is null, and null + handler is just handler.
                // Subscribing the same handler twice makes it run twice.
                Handlers[name] = existing + handler;
            }
        }

        public static void SendEvent(string name, object sender, EventArgs args)
        {
            EventHandler handler;
            lock (HandlersLock)
            {
                // The delegate is read under the lock but invoked outside it, so a handler can
                // subscribe without deadlock. An unknown name does nothing.
                Handlers.TryGetValue(name, out handler);
            }
            handler?.Invoke(sender, args);
        }
    }
}
