using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // The SSPI calls of secur32.dll, with the buffer-descriptor plumbing their callers share.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SecurityBase
    {
        internal const int SECPKG_CRED_INBOUND = 1;
        internal const int SECPKG_CRED_OUTBOUND = 2;
        internal const int SECURITY_NATIVE_DREP = 0x10;
        internal const int SECBUFFER_VERSION = 0;
        internal const int SECBUFFER_EMPTY = 0;
        internal const int SECBUFFER_DATA = 1;
        internal const int SECBUFFER_TOKEN = 2;
        internal const int SECBUFFER_EXTRA = 5;
        internal const int SECBUFFER_STREAM_TRAILER = 6;
        internal const int SECBUFFER_STREAM_HEADER = 7;
        internal const int SECBUFFER_STREAM = 10;
        internal const int SECBUFFER_CHANNEL_BINDINGS = 14;
        internal const int SECBUFFER_APPLICATION_PROTOCOLS = 18;

        public static void FreeCredentialsHandle(SecHandle handle)
        {
            int status = NativeFreeCredentialsHandle(handle);
            if (status != 0)
            {
                throw new NSSystemException(status);
            }
        }

        [DllImport("secur32.dll", EntryPoint = "FreeCredentialsHandle")]
        private static extern int NativeFreeCredentialsHandle([In] SecHandle phCredential);

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, EntryPoint = "AcquireCredentialsHandleW")]
        internal static extern int AcquireCredentialsHandle(string pszPrincipal, string pszPackage, int fCredentialUse, IntPtr pvLogonId, IntPtr pAuthData, IntPtr pGetKeyFn, IntPtr pvGetKeyArgument, [In, Out] SecHandle phCredential, out long ptsExpiry);

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, EntryPoint = "InitializeSecurityContextW")]
        internal static extern int InitializeSecurityContext(SecHandle phCredential, SecHandle phContext, string pszTargetName, uint fContextReq, int Reserved1, int TargetDataRep, IntPtr pInput, int Reserved2, [In, Out] SecHandle phNewContext, IntPtr pOutput, out uint pfContextAttr, out long ptsExpiry);

        [DllImport("secur32.dll")]
        internal static extern int AcceptSecurityContext(SecHandle phCredential, SecHandle phContext, IntPtr pInput, uint fContextReq, int TargetDataRep, [In, Out] SecHandle phNewContext, IntPtr pOutput, out uint pfContextAttr, out long ptsExpiry);

        [DllImport("secur32.dll")]
        internal static extern int DeleteSecurityContext([In] SecHandle phContext);

        [DllImport("secur32.dll")]
        internal static extern int ApplyControlToken([In] SecHandle phContext, IntPtr pInput);

        [DllImport("secur32.dll")]
        internal static extern int CompleteAuthToken([In] SecHandle phContext, IntPtr pToken);

        [DllImport("secur32.dll")]
        internal static extern int EncryptMessage([In] SecHandle phContext, uint fQOP, IntPtr pMessage, uint MessageSeqNo);

        [DllImport("secur32.dll")]
        internal static extern int DecryptMessage([In] SecHandle phContext, IntPtr pMessage, uint MessageSeqNo, out uint pfQOP);

        [DllImport("secur32.dll", EntryPoint = "QueryContextAttributesW")]
        internal static extern int QueryContextAttributes([In] SecHandle phContext, int ulAttribute, IntPtr pBuffer);

        [DllImport("secur32.dll", EntryPoint = "QueryCredentialsAttributesW")]
        internal static extern int QueryCredentialsAttributes([In] SecHandle phCredential, int ulAttribute, IntPtr pBuffer);

        [DllImport("secur32.dll")]
        internal static extern int FreeContextBuffer(IntPtr pvContextBuffer);

        // QueryContextAttributes into a structure of the attribute's layout.
        internal static int QueryContextAttributes<T>(SecHandle phContext, int ulAttribute, ref T value) where T : struct
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                int status = QueryContextAttributes(phContext, ulAttribute, p);
                if (status == 0)
                {
                    value = (T)Marshal.PtrToStructure(p, typeof(T));
                }
                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        // A SecBufferDesc followed by its buffers, in one native block (free with Marshal.FreeHGlobal).
        internal static IntPtr AllocDesc(SecBuffer[] buffers)
        {
            int bufferSize = Marshal.SizeOf(typeof(SecBuffer));
            int headerSize = 8 + IntPtr.Size;
            IntPtr desc = Marshal.AllocHGlobal(headerSize + bufferSize * buffers.Length);
            Marshal.WriteInt32(desc, 0, SECBUFFER_VERSION);
            Marshal.WriteInt32(desc, 4, buffers.Length);
            Marshal.WriteIntPtr(desc, 8, desc + headerSize);
            WriteDesc(desc, buffers);
            return desc;
        }

        internal static void WriteDesc(IntPtr desc, SecBuffer[] buffers)
        {
            int bufferSize = Marshal.SizeOf(typeof(SecBuffer));
            IntPtr first = Marshal.ReadIntPtr(desc, 8);
            for (int i = 0; i < buffers.Length; i++)
            {
                Marshal.StructureToPtr(buffers[i], first + i * bufferSize, false);
            }
        }

        internal static void ReadDesc(IntPtr desc, SecBuffer[] buffers)
        {
            int bufferSize = Marshal.SizeOf(typeof(SecBuffer));
            IntPtr first = Marshal.ReadIntPtr(desc, 8);
            for (int i = 0; i < buffers.Length; i++)
            {
                buffers[i] = (SecBuffer)Marshal.PtrToStructure(first + i * bufferSize, typeof(SecBuffer));
            }
        }
    }
}
