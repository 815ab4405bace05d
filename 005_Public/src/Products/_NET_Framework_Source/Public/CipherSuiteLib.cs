using System.ComponentModel;
namespace nsoftware.Sys.Internal.Public
{
    // Schannel protocol bits (schannel.h) and CryptoAPI algorithm ids (wincrypt.h).
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CipherSuiteLib
    {
        public const uint SP_PROT_PCT1_SERVER = 0x00000001;
        public const uint SP_PROT_PCT1_CLIENT = 0x00000002;
        public const uint SP_PROT_SSL2_SERVER = 0x00000004;
        public const uint SP_PROT_SSL2_CLIENT = 0x00000008;
        public const uint SP_PROT_SSL3_SERVER = 0x00000010;
        public const uint SP_PROT_SSL3_CLIENT = 0x00000020;
        public const uint SP_PROT_TLS1_0_SERVER = 0x00000040;
        public const uint SP_PROT_TLS1_0_CLIENT = 0x00000080;
        public const uint SP_PROT_TLS1_1_SERVER = 0x00000100;
        public const uint SP_PROT_TLS1_1_CLIENT = 0x00000200;
        public const uint SP_PROT_TLS1_2_SERVER = 0x00000400;
        public const uint SP_PROT_TLS1_2_CLIENT = 0x00000800;
        public const uint SP_PROT_TLS1_3_SERVER = 0x00001000;
        public const uint SP_PROT_TLS1_3_CLIENT = 0x00002000;

        public const uint CALG_DES = 0x6601;
        public const uint CALG_RC2 = 0x6602;
        public const uint CALG_3DES = 0x6603;
        public const uint CALG_SKIPJACK = 0x660A;
        public const uint CALG_AES_128 = 0x660E;
        public const uint CALG_AES_192 = 0x660F;
        public const uint CALG_AES_256 = 0x6610;
        public const uint CALG_AES = 0x6611;
        public const uint CALG_RC4 = 0x6801;
        public const uint CALG_MD5 = 0x8003;
        public const uint CALG_SHA1 = 0x8004;
        public const uint CALG_SHA_256 = 0x800C;
        public const uint CALG_SHA_384 = 0x800D;
        public const uint CALG_SHA_512 = 0x800E;
        public const uint CALG_RSA_SIGN = 0x2400;
        public const uint CALG_RSA_KEYX = 0xA400;
        public const uint CALG_DH_EPHEM = 0xAA02;
        public const uint CALG_KEA_KEYX = 0xAA04;
        public const uint CALG_ECDH_EPHEM = 0xAE06;
    }
}
