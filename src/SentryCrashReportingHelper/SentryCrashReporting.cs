/*
 * Passes breadcrumbs and exceptions on to the Sentry SDK, with callers using this class's own
 * BreadcrumbLevel enum. AddBreadCrumb translates the level through ToSentryLevel before it hands
 * the breadcrumb on. CaptureException passes the exception straight through.
 */
using System;
using Sentry;

namespace SentryCrashReportingHelper
{
    /// <summary>
    /// Hands breadcrumbs and exceptions on to the Sentry SDK, which the host program initialises.
    /// </summary>
    public static class SentryCrashReporting
    {
        public enum BreadcrumbLevel
        {
            Debug,
            Info,
            Warning,
            Error
        }

        public static void AddBreadCrumb(string message, string category = null, BreadcrumbLevel level = BreadcrumbLevel.Info)
        {
            SentrySdk.AddBreadcrumb(message, category, level: ToSentryLevel(level));
        }

        public static void CaptureException(Exception exception)
        {
            SentrySdk.CaptureException(exception);
        }

        private static Sentry.BreadcrumbLevel ToSentryLevel(BreadcrumbLevel level)
        {
            switch (level)
            {
                case BreadcrumbLevel.Debug:
                    return Sentry.BreadcrumbLevel.Debug;
                case BreadcrumbLevel.Warning:
                    return Sentry.BreadcrumbLevel.Warning;
                case BreadcrumbLevel.Error:
                    return Sentry.BreadcrumbLevel.Error;
                // Info, and any value outside the enum such as a cast integer, both map to
                // Sentry's Info level.
                default:
                    return Sentry.BreadcrumbLevel.Info;
            }
        }
    }
}
