using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // SSPI SecBuffer. Once the array it pointed into is unpinned, SSLSockFilter keeps in pvBuffer
    // the offset of a DATA or EXTRA buffer into that array.
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    public struct SecBuffer
    {
        public int cbBuffer;
        public int BufferType;
        public IntPtr pvBuffer;
    }
}
