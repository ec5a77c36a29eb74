/*
 * Lists the two webview kinds, Edge and IE, that callers can choose between.
 */
namespace Browsers
{
    public enum WebviewType
    {
        Edge,
        IE
    }
}
