using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public
{
    // Context requirement flags of InitializeSecurityContext / AcceptSecurityContext (sspi.h).
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class AcquireCredentialsLib
    {
        public const uint ASC_REQ_MUTUAL_AUTH = 0x00000002;
        public const uint ISC_REQ_REPLAY_DETECT = 0x00000004;
        public const uint ISC_REQ_SEQUENCE_DETECT = 0x00000008;
        public const uint ISC_REQ_CONFIDENTIALITY = 0x00000010;
        public const uint ISC_REQ_ALLOCATE_MEMORY = 0x00000100;
        public const uint ISC_REQ_EXTENDED_ERROR = 0x00004000;
        public const uint ISC_REQ_STREAM = 0x00008000;
    }
}
