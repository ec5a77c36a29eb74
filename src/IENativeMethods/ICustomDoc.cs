using System.Runtime.InteropServices;

namespace IENativeMethods
{
    /// <summary>
    /// The legacy engine's document as seen by its host (ICustomDoc of mshtmhst.h).
    /// </summary>
    [ComImport]
    [Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomDoc
    {
    }
}
