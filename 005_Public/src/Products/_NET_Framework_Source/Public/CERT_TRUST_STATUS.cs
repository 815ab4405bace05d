using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // The TrustStatus of a certificate chain context.
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    public struct CERT_TRUST_STATUS
    {
        public int dwErrorStatus;
        public int dwInfoStatus;
    }
}
