using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public
{
    // SSPI and certificate status codes (winerror.h).
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SecurityStatusLib
    {
        public const int SEC_E_OK = 0;
        public const int SEC_I_CONTINUE_NEEDED = 0x00090312;
        public const int SEC_I_INCOMPLETE_CREDENTIALS = 0x00090320;
        public const int SEC_E_INCOMPLETE_MESSAGE = unchecked((int)0x80090318);
        public const int CERT_E_CN_NO_MATCH = unchecked((int)0x800B010F);
    }
}
