using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // SECPKG_ATTR_CONNECTION_INFO
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    public struct SecPkgContext_ConnectionInfo
    {
        public uint dwProtocol;
        public uint aiCipher;
        public uint dwCipherStrength;
        public uint aiHash;
        public uint dwHashStrength;
        public uint aiExch;
        public uint dwExchStrength;
    }
}
