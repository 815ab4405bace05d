using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // Certificate chains (CertGetCertificateChain) and the walk over a CERT_CHAIN_CONTEXT:
    // a chain position is a pointer into the context's rgpChain array, an element position a pointer
    // into a simple chain's rgpElement array; GetNext* step to the next pointer of the array.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CertMgrLib
    {
        // Offsets shared by CERT_CHAIN_CONTEXT and CERT_SIMPLE_CHAIN: cbSize, TrustStatus, count, array.
        private const int TrustStatusOffset = 4;
        private const int CountOffset = 12;
        private const int ArrayOffset = 16;

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_ENHKEY_USAGE
        {
            public int cUsageIdentifier;
            public IntPtr rgpszUsageIdentifier;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_USAGE_MATCH
        {
            public int dwType;
            public CERT_ENHKEY_USAGE Usage;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_CHAIN_PARA
        {
            public int cbSize;
            public CERT_USAGE_MATCH RequestedUsage;
        }

        public static IntPtr GetChainContext(IntPtr certContext)
        {
            return GetChainContext(certContext, 0);
        }

        // Builds the chain of the certificate, with its own store as additional store; flags are CERT_CHAIN_* flags.
        public static IntPtr GetChainContext(IntPtr certContext, int chainFlags)
        {
            CERT_CHAIN_PARA para = new CERT_CHAIN_PARA();
            para.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_PARA));
            IntPtr chain;
            if (!CertGetCertificateChain(IntPtr.Zero, certContext, IntPtr.Zero, CertLib.GetCertStore(certContext), ref para, chainFlags, IntPtr.Zero, out chain))
            {
                throw new NSSystemException(Marshal.GetLastWin32Error());
            }
            return chain;
        }

        public static CERT_TRUST_STATUS GetTrustStatus(IntPtr chainContext)
        {
            CERT_TRUST_STATUS status = new CERT_TRUST_STATUS();
            status.dwErrorStatus = Marshal.ReadInt32(chainContext, TrustStatusOffset);
            status.dwInfoStatus = Marshal.ReadInt32(chainContext, TrustStatusOffset + 4);
            return status;
        }

        public static int GetChainCount(IntPtr chainContext)
        {
            return Marshal.ReadInt32(chainContext, CountOffset);
        }

        public static IntPtr GetChain(IntPtr chainContext)
        {
            return Marshal.ReadIntPtr(chainContext, ArrayOffset);
        }

        public static IntPtr GetNextChain(IntPtr chain)
        {
            return chain + IntPtr.Size;
        }

        public static int GetChainElemCount(IntPtr chain)
        {
            return Marshal.ReadInt32(Marshal.ReadIntPtr(chain), CountOffset);
        }

        public static IntPtr GetChainElem(IntPtr chain)
        {
            return Marshal.ReadIntPtr(Marshal.ReadIntPtr(chain), ArrayOffset);
        }

        public static IntPtr GetNextChainElem(IntPtr element)
        {
            return element + IntPtr.Size;
        }

        // pCertContext of the CERT_CHAIN_ELEMENT (after its cbSize).
        public static IntPtr GetCertContext(IntPtr element)
        {
            return Marshal.ReadIntPtr(Marshal.ReadIntPtr(element), IntPtr.Size);
        }

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertGetCertificateChain(IntPtr hChainEngine, IntPtr pCertContext, IntPtr pTime, IntPtr hAdditionalStore, ref CERT_CHAIN_PARA pChainPara, int dwFlags, IntPtr pvReserved, out IntPtr ppChainContext);
    }
}
