// Stand-in for the COM interop assembly of the legacy engine's ActiveX control (SHDocVw), which
// no package registry serves. It declares only the interface the library names, under the IID
// of IWebBrowser2, so casting the control's ActiveX instance to it still works on Windows.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface WebBrowser
    {
    }
}
