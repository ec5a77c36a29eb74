using System;

namespace Shared
{
    public static class StringExtensions
    {
        /// <summary>
        /// False when either string is null.
        /// </summary>
        public static bool CustomStartsWith(this string value, string prefix, StringComparison comparison)
        {
            return value != null && prefix != null && value.StartsWith(prefix, comparison);
        }

        /// <summary>
        /// False when either string is null.
        /// </summary>
        public static bool CustomEndsWith(this string value, string suffix, StringComparison comparison)
        {
            return value != null && suffix != null && value.EndsWith(suffix, comparison);
        }
    }
}
