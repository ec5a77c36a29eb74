using System;
using System.Globalization;

namespace Dazzle.Logger
{
    public enum TraceKind
    {
        Info,
        Error
    }

    /// <summary>
    /// One trace channel. Each line goes to System.Diagnostics.Trace with time, kind and channel.
    /// </summary>
    public class Tracer
    {
        public static readonly Tracer Browsers = new Tracer("Browsers");
        public static readonly Tracer Web = new Tracer("Web");
        public static readonly Tracer Handlers = new Tracer("Handlers");

        private readonly string _channel;

        private Tracer(string channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// A message passed alone is written as it is, since URLs and scripts hold braces.
        /// </summary>
        public void Trace(string message)
        {
            Trace(TraceKind.Info, message);
        }

        public void Trace(string format, params object[] args)
        {
            Trace(TraceKind.Info, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Trace(TraceKind kind, string message)
        {
            System.Diagnostics.Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{kind}] [{_channel}] {message}");
        }

        public void Error(string message)
        {
            Trace(TraceKind.Error, message);
        }
    }
}
