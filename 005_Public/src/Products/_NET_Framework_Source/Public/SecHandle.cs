using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // SSPI credential or context handle (SecHandle / CredHandle / CtxtHandle), passed to secur32 by pointer.
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    public sealed class SecHandle
    {
        public IntPtr dwLower;
        public IntPtr dwUpper;
    }
}
