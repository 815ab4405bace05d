using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // The Schannel (SSPI) steps of a TLS channel over a record buffer of the caller: handshake tokens,
    // record encryption/decryption in place, alerts, context attributes and the SSL chain policy.
    // After DecryptData/GetSecurityContext, the pvBuffer of a DATA or EXTRA buffer holds its offset in the record buffer.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SSLSockFilter
    {
        private const int SECPKG_ATTR_STREAM_SIZES = 4;
        private const int SECPKG_ATTR_REMOTE_CERT_CONTEXT = 0x53;
        private const int SECPKG_ATTR_CONNECTION_INFO = 0x5a;
        private const int SECPKG_ATTR_SESSION_INFO = 0x5d;
        private const int SCHANNEL_SHUTDOWN = 1;
        private const int SCHANNEL_ALERT = 2;
        private const int TLS1_ALERT_WARNING = 1;
        private const int TLS1_ALERT_FATAL = 2;
        private const int CERT_CHAIN_POLICY_SSL = 4;
        private const int SECURITY_FLAG_IGNORE_CERT_CN_INVALID = 0x00001000;

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_CHAIN_POLICY_PARA
        {
            public int cbSize;
            public int dwFlags;
            public IntPtr pvExtraPolicyPara;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SSL_EXTRA_CERT_CHAIN_POLICY_PARA
        {
            public int cbSize;
            public uint dwAuthType;
            public int fdwChecks;
            public string pwszServerName;
        }

        // A client's first (or, after ApplyControlToken, closing) InitializeSecurityContext call;
        // alpn, when given, is a SEC_APPLICATION_PROTOCOLS block.
        public static int InitalizeSecurityContext(SecHandle credentials, string targetName, uint requestFlags, ref uint contextAttributes, ref ulong expiry, ref SecHandle context, byte[] alpn, uint alpnLength, ref SecBuffer output)
        {
            GCHandle pin = default(GCHandle);
            IntPtr inDesc = IntPtr.Zero;
            SecBuffer[] outBuffers = new SecBuffer[] { Buffer(0, SecurityBase.SECBUFFER_TOKEN, IntPtr.Zero) };
            IntPtr outDesc = SecurityBase.AllocDesc(outBuffers);
            try
            {
                if (alpn != null)
                {
                    pin = GCHandle.Alloc(alpn, GCHandleType.Pinned);
                    inDesc = SecurityBase.AllocDesc(new SecBuffer[] { Buffer((int)alpnLength, SecurityBase.SECBUFFER_APPLICATION_PROTOCOLS, pin.AddrOfPinnedObject()) });
                }
                SecHandle newContext = context != null ? context : new SecHandle();
                uint attributes;
                long expires;
                int status = SecurityBase.InitializeSecurityContext(credentials, context, targetName, requestFlags, 0, SecurityBase.SECURITY_NATIVE_DREP, inDesc, 0, newContext, outDesc, out attributes, out expires);
                SecurityBase.ReadDesc(outDesc, outBuffers);
                output = outBuffers[0];
                contextAttributes = attributes;
                expiry = (ulong)expires;
                if (status >= 0)
                {
                    context = newContext;
                }
                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(outDesc);
                if (inDesc != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(inDesc);
                }
                if (pin.IsAllocated)
                {
                    pin.Free();
                }
            }
        }

        // Feeds the handshake bytes data[offset..length) to InitializeSecurityContext (client) or
        // AcceptSecurityContext (server); inBuffers (2) get the TOKEN and the EXTRA/MISSING result.
        public static int GetSecurityContext(byte[] data, SecBuffer[] inBuffers, uint requestFlags, SecHandle credentials, bool isServer, int length, int offset, ref SecBuffer output, ref SecHandle context, ref uint contextAttributes, ref ulong expiry)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            int inputLength = length - offset;
            inBuffers[0] = Buffer(inputLength, SecurityBase.SECBUFFER_TOKEN, pin.AddrOfPinnedObject() + offset);
            inBuffers[1] = Buffer(0, SecurityBase.SECBUFFER_EMPTY, IntPtr.Zero);
            IntPtr inDesc = SecurityBase.AllocDesc(inBuffers);
            SecBuffer[] outBuffers = new SecBuffer[] { Buffer(0, SecurityBase.SECBUFFER_TOKEN, IntPtr.Zero) };
            IntPtr outDesc = SecurityBase.AllocDesc(outBuffers);
            try
            {
                SecHandle newContext = context != null ? context : new SecHandle();
                uint attributes;
                long expires;
                int status;
                if (isServer)
                {
                    status = SecurityBase.AcceptSecurityContext(credentials, context, inDesc, requestFlags, SecurityBase.SECURITY_NATIVE_DREP, newContext, outDesc, out attributes, out expires);
                }
                else
                {
                    status = SecurityBase.InitializeSecurityContext(credentials, context, null, requestFlags, 0, SecurityBase.SECURITY_NATIVE_DREP, inDesc, 0, newContext, outDesc, out attributes, out expires);
                }
                SecurityBase.ReadDesc(inDesc, inBuffers);
                SecurityBase.ReadDesc(outDesc, outBuffers);
                ToOffsets(inBuffers, pin.AddrOfPinnedObject(), data.Length, offset + inputLength);
                output = outBuffers[0];
                contextAttributes = attributes;
                expiry = (ulong)expires;
                if (status >= 0 || context != null)
                {
                    context = newContext;
                }
                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(outDesc);
                Marshal.FreeHGlobal(inDesc);
                pin.Free();
            }
        }

        // Moves the unprocessed EXTRA bytes to data[length..] and counts them in length.
        public static void SaveExtra(byte[] data, SecBuffer[] inBuffers, ref int length)
        {
            for (int i = 0; i < inBuffers.Length; i++)
            {
                if (inBuffers[i].BufferType == SecurityBase.SECBUFFER_EXTRA && inBuffers[i].cbBuffer > 0)
                {
                    Array.Copy(data, (int)inBuffers[i].pvBuffer, data, length, inBuffers[i].cbBuffer);
                    length += inBuffers[i].cbBuffer;
                }
            }
        }

        // Decrypts the records in data[offset..length) in place (DecryptMessage); buffers (4) get the result.
        public static int DecryptData(SecBuffer[] buffers, SecHandle context, byte[] data, int offset, int length)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            int inputLength = length - offset;
            buffers[0] = Buffer(inputLength, SecurityBase.SECBUFFER_DATA, pin.AddrOfPinnedObject() + offset);
            for (int i = 1; i < buffers.Length; i++)
            {
                buffers[i] = Buffer(0, SecurityBase.SECBUFFER_EMPTY, IntPtr.Zero);
            }
            IntPtr desc = SecurityBase.AllocDesc(buffers);
            try
            {
                uint qop;
                int status = SecurityBase.DecryptMessage(context, desc, 0, out qop);
                SecurityBase.ReadDesc(desc, buffers);
                ToOffsets(buffers, pin.AddrOfPinnedObject(), data.Length, offset + inputLength);
                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(desc);
                pin.Free();
            }
        }

        // Moves the decrypted bytes to data[decrypted..] (counted in decrypted) and the undecrypted
        // EXTRA bytes right after them; length becomes the end of the data kept.
        public static void LocateData(byte[] data, SecBuffer[] buffers, ref int decrypted, ref int length)
        {
            int extra = -1;
            for (int i = 0; i < buffers.Length; i++)
            {
                if (buffers[i].BufferType == SecurityBase.SECBUFFER_DATA && buffers[i].cbBuffer > 0)
                {
                    Array.Copy(data, (int)buffers[i].pvBuffer, data, decrypted, buffers[i].cbBuffer);
                    decrypted += buffers[i].cbBuffer;
                }
                else if (buffers[i].BufferType == SecurityBase.SECBUFFER_EXTRA && buffers[i].cbBuffer > 0)
                {
                    extra = i;
                }
            }
            length = decrypted;
            if (extra >= 0)
            {
                Array.Copy(data, (int)buffers[extra].pvBuffer, data, decrypted, buffers[extra].cbBuffer);
                length += buffers[extra].cbBuffer;
            }
        }

        // Encrypts buffer[headerSize..headerSize+length) into one record (EncryptMessage) and returns its size.
        public static int Encrypt(byte[] buffer, int headerSize, int trailerSize, int length, SecHandle context)
        {
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            IntPtr start = pin.AddrOfPinnedObject();
            SecBuffer[] buffers = new SecBuffer[] {
                Buffer(headerSize, SecurityBase.SECBUFFER_STREAM_HEADER, start),
                Buffer(length, SecurityBase.SECBUFFER_DATA, start + headerSize),
                Buffer(trailerSize, SecurityBase.SECBUFFER_STREAM_TRAILER, start + headerSize + length),
                Buffer(0, SecurityBase.SECBUFFER_EMPTY, IntPtr.Zero) };
            IntPtr desc = SecurityBase.AllocDesc(buffers);
            try
            {
                int status = SecurityBase.EncryptMessage(context, 0, desc, 0);
                if (status != 0)
                {
                    throw new NSSystemException(status);
                }
                SecurityBase.ReadDesc(desc, buffers);
                return buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer;
            }
            finally
            {
                Marshal.FreeHGlobal(desc);
                pin.Free();
            }
        }

        // Applies SCHANNEL_SHUTDOWN to the context; the next InitializeSecurityContext gives the close_notify.
        public static int ApplyControlToken(ref SecBuffer buffer, ref SecHandle context)
        {
            return ApplyToken(context, new int[] { SCHANNEL_SHUTDOWN }, ref buffer);
        }

        // Builds a TLS alert record (SCHANNEL_ALERT_TOKEN, then Initialize/AcceptSecurityContext) into output.
        public static int BuildAlertMessage(ref SecBuffer output, SecHandle credentials, SecHandle context, uint requestFlags, bool isServer, bool isFatal, uint alertCode)
        {
            int status = ApplyToken(context, new int[] { SCHANNEL_ALERT, isFatal ? TLS1_ALERT_FATAL : TLS1_ALERT_WARNING, (int)alertCode }, ref output);
            if (status < 0)
            {
                return status;
            }
            SecBuffer[] outBuffers = new SecBuffer[] { Buffer(0, SecurityBase.SECBUFFER_TOKEN, IntPtr.Zero) };
            IntPtr outDesc = SecurityBase.AllocDesc(outBuffers);
            IntPtr inDesc = IntPtr.Zero;
            try
            {
                uint attributes;
                long expires;
                if (isServer)
                {
                    inDesc = SecurityBase.AllocDesc(new SecBuffer[] { Buffer(0, SecurityBase.SECBUFFER_EMPTY, IntPtr.Zero) });
                    status = SecurityBase.AcceptSecurityContext(credentials, context, inDesc, requestFlags, SecurityBase.SECURITY_NATIVE_DREP, context, outDesc, out attributes, out expires);
                }
                else
                {
                    status = SecurityBase.InitializeSecurityContext(credentials, context, null, requestFlags, 0, SecurityBase.SECURITY_NATIVE_DREP, IntPtr.Zero, 0, context, outDesc, out attributes, out expires);
                }
                SecurityBase.ReadDesc(outDesc, outBuffers);
                output = outBuffers[0];
                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(outDesc);
                if (inDesc != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(inDesc);
                }
            }
        }

        private static int ApplyToken(SecHandle context, int[] token, ref SecBuffer buffer)
        {
            IntPtr p = Marshal.AllocHGlobal(token.Length * 4);
            try
            {
                Marshal.Copy(token, 0, p, token.Length);
                IntPtr desc = SecurityBase.AllocDesc(new SecBuffer[] { Buffer(token.Length * 4, SecurityBase.SECBUFFER_TOKEN, p) });
                try
                {
                    return SecurityBase.ApplyControlToken(context, desc);
                }
                finally
                {
                    Marshal.FreeHGlobal(desc);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(p);
                buffer = default(SecBuffer);
            }
        }

        // The peer's certificate context (free it with CertFreeCertificateContext).
        public static int QueryContextAttributes(SecHandle context, ref IntPtr certContext)
        {
            IntPtr p = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                int status = SecurityBase.QueryContextAttributes(context, SECPKG_ATTR_REMOTE_CERT_CONTEXT, p);
                if (status == 0)
                {
                    certContext = Marshal.ReadIntPtr(p);
                }
                return status;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        public static int QueryContextAttributes(SecHandle context, ref SecPkgContext_StreamSizes sizes)
        {
            return SecurityBase.QueryContextAttributes(context, SECPKG_ATTR_STREAM_SIZES, ref sizes);
        }

        public static int QueryContextAttributes(SecHandle context, ref SecPkgContext_ConnectionInfo info)
        {
            return SecurityBase.QueryContextAttributes(context, SECPKG_ATTR_CONNECTION_INFO, ref info);
        }

        public static int QueryContextAttributes(SecHandle context, ref SecPkgContext_SessionInfo info)
        {
            return SecurityBase.QueryContextAttributes(context, SECPKG_ATTR_SESSION_INFO, ref info);
        }

        public static int FreeContextBuffer(SecBuffer buffer)
        {
            return buffer.pvBuffer == IntPtr.Zero ? 0 : SecurityBase.FreeContextBuffer(buffer.pvBuffer);
        }

        public static IntPtr GetPVBuffer(SecBuffer buffer)
        {
            return buffer.pvBuffer;
        }

        // A copy of the bytes of a buffer allocated by the security package.
        public static byte[] GetBuffer(SecBuffer buffer)
        {
            byte[] bytes = new byte[buffer.pvBuffer == IntPtr.Zero ? 0 : buffer.cbBuffer];
            if (bytes.Length > 0)
            {
                Marshal.Copy(buffer.pvBuffer, bytes, 0, bytes.Length);
            }
            return bytes;
        }

        // The SSL chain policy (CertVerifyCertificateChainPolicy) for host; authType is AUTHTYPE_CLIENT (1) or
        // AUTHTYPE_SERVER (2), checks the SECURITY_FLAG_IGNORE_* flags, where the top bit (set by the callers once
        // they matched the host name themselves) stands for SECURITY_FLAG_IGNORE_CERT_CN_INVALID.
        public static bool VerifyCertificateChainPolicy(string host, IntPtr chainContext, uint authType, int checks, ref CERT_CHAIN_POLICY_STATUS status)
        {
            SSL_EXTRA_CERT_CHAIN_POLICY_PARA extra = new SSL_EXTRA_CERT_CHAIN_POLICY_PARA();
            extra.cbSize = Marshal.SizeOf(typeof(SSL_EXTRA_CERT_CHAIN_POLICY_PARA));
            extra.dwAuthType = authType;
            extra.fdwChecks = checks & 0x7FFFFFFF;
            if (checks < 0)
            {
                extra.fdwChecks |= SECURITY_FLAG_IGNORE_CERT_CN_INVALID;
            }
            extra.pwszServerName = string.IsNullOrEmpty(host) ? null : host;
            IntPtr p = Marshal.AllocHGlobal(extra.cbSize);
            Marshal.StructureToPtr(extra, p, false);
            try
            {
                CERT_CHAIN_POLICY_PARA para = new CERT_CHAIN_POLICY_PARA();
                para.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_POLICY_PARA));
                para.pvExtraPolicyPara = p;
                status.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_POLICY_STATUS));
                return CertVerifyCertificateChainPolicy(new IntPtr(CERT_CHAIN_POLICY_SSL), chainContext, ref para, ref status);
            }
            finally
            {
                Marshal.DestroyStructure(p, typeof(SSL_EXTRA_CERT_CHAIN_POLICY_PARA));
                Marshal.FreeHGlobal(p);
            }
        }

        private static SecBuffer Buffer(int size, int type, IntPtr p)
        {
            SecBuffer buffer = new SecBuffer();
            buffer.cbBuffer = size;
            buffer.BufferType = type;
            buffer.pvBuffer = p;
            return buffer;
        }

        // Turns the pointers into the pinned record buffer into offsets; EXTRA bytes are the last of the input.
        private static void ToOffsets(SecBuffer[] buffers, IntPtr start, int size, int inputEnd)
        {
            long first = start.ToInt64();
            for (int i = 0; i < buffers.Length; i++)
            {
                if (buffers[i].BufferType == SecurityBase.SECBUFFER_EXTRA)
                {
                    buffers[i].pvBuffer = new IntPtr(inputEnd - buffers[i].cbBuffer);
                }
                else if (buffers[i].pvBuffer.ToInt64() >= first && buffers[i].pvBuffer.ToInt64() <= first + size)
                {
                    buffers[i].pvBuffer = new IntPtr(buffers[i].pvBuffer.ToInt64() - first);
                }
            }
        }

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertVerifyCertificateChainPolicy(IntPtr pszPolicyOID, IntPtr pChainContext, ref CERT_CHAIN_POLICY_PARA pPolicyPara, ref CERT_CHAIN_POLICY_STATUS pPolicyStatus);
    }
}
