using System;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// A cookie as the desktop browsers share it, whatever engine holds it.
    /// </summary>
    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public DateTime Expires { get; set; }
        public bool IsHttpOnly { get; set; }
        public bool IsSecure { get; set; }
        public bool IsSession { get; set; }
        public CookieSameSite SameSite { get; set; }
    }

    /// <summary>
    /// SameSite kind of a cookie, with Unspecified for cookies that set none.
    /// </summary>
    public class CookieSameSite
    {
        public enum Kind
        {
            Unspecified,
            None,
            Lax,
            Strict
        }

        public CookieSameSite(Kind kind)
        {
            SameSiteKind = kind;
        }

        public Kind SameSiteKind { get; }
    }
}
