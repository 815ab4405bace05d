using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // SECPKG_ATTR_SESSION_INFO; dwFlags is SSL_SESSION_RECONNECT (1) for a resumed session.
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    public struct SecPkgContext_SessionInfo
    {
        public int dwFlags;
        public int cbSessionId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] rgbSessionId;
    }
}
