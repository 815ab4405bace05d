using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // Client-side SSPI authentication (NTLM, Negotiate, Kerberos) through secur32.dll.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SystemNTLM
    {
        private const uint ISC_REQ_ALLOCATE_MEMORY = 0x00000100;
        private const int SEC_WINNT_AUTH_IDENTITY_UNICODE = 2;
        private const int SEC_I_COMPLETE_NEEDED = 0x00090313;
        private const int SEC_I_COMPLETE_AND_CONTINUE = 0x00090314;
        private const int SECPKG_ATTR_NAMES = 1;
        private const int SECPKG_CRED_ATTR_NAMES = 1;
        private const int SECPKG_ATTR_ENDPOINT_BINDINGS = 26;

        [StructLayout(LayoutKind.Sequential)]
        private struct SEC_WINNT_AUTH_IDENTITY
        {
            public IntPtr User;
            public int UserLength;
            public IntPtr Domain;
            public int DomainLength;
            public IntPtr Password;
            public int PasswordLength;
            public int Flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SecPkgContext_Bindings
        {
            public int BindingsLength;
            public IntPtr Bindings;
        }

        // The next token of the exchange. The first call acquires the credentials of package (the logged-on
        // user's, or user/domain/password); inputToken is the server's last token (null at first).
        // With useBindings, the endpoint channel bindings of the TLS context bindingContext go with it.
        public static byte[] GetAuthenticationToken(string package, string user, string password, string domain, string target, byte[] inputToken, bool useCurrentUser, ref SecHandle credentials, ref SecHandle context, ref SecHandle bindingContext, bool useBindings, int flags)
        {
            if (credentials == null)
            {
                credentials = AcquireCredentials(package, user, password, domain, useCurrentUser);
            }

            SecPkgContext_Bindings bindings = new SecPkgContext_Bindings();
            if (useBindings && bindingContext != null)
            {
                SecurityBase.QueryContextAttributes(bindingContext, SECPKG_ATTR_ENDPOINT_BINDINGS, ref bindings);
            }

            GCHandle pin = default(GCHandle);
            int inputs = (inputToken != null ? 1 : 0) + (bindings.Bindings != IntPtr.Zero ? 1 : 0);
            SecBuffer[] inBuffers = new SecBuffer[inputs];
            int n = 0;
            if (inputToken != null)
            {
                pin = GCHandle.Alloc(inputToken, GCHandleType.Pinned);
                inBuffers[n].cbBuffer = inputToken.Length;
                inBuffers[n].BufferType = SecurityBase.SECBUFFER_TOKEN;
                inBuffers[n].pvBuffer = pin.AddrOfPinnedObject();
                n++;
            }
            if (bindings.Bindings != IntPtr.Zero)
            {
                inBuffers[n].cbBuffer = bindings.BindingsLength;
                inBuffers[n].BufferType = SecurityBase.SECBUFFER_CHANNEL_BINDINGS;
                inBuffers[n].pvBuffer = bindings.Bindings;
            }
            IntPtr inDesc = inputs > 0 ? SecurityBase.AllocDesc(inBuffers) : IntPtr.Zero;
            SecBuffer[] outBuffers = new SecBuffer[1];
            outBuffers[0].BufferType = SecurityBase.SECBUFFER_TOKEN;
            IntPtr outDesc = SecurityBase.AllocDesc(outBuffers);
            try
            {
                SecHandle newContext = context != null ? context : new SecHandle();
                uint attributes;
                long expiry;
                int status = SecurityBase.InitializeSecurityContext(credentials, context, target, (uint)flags | ISC_REQ_ALLOCATE_MEMORY, 0, SecurityBase.SECURITY_NATIVE_DREP, inDesc, 0, newContext, outDesc, out attributes, out expiry);
                if (status == SEC_I_COMPLETE_NEEDED || status == SEC_I_COMPLETE_AND_CONTINUE)
                {
                    status = SecurityBase.CompleteAuthToken(newContext, outDesc);
                }
                SecurityBase.ReadDesc(outDesc, outBuffers);
                byte[] token = SSLSockFilter.GetBuffer(outBuffers[0]);
                SSLSockFilter.FreeContextBuffer(outBuffers[0]);
                if (status < 0)
                {
                    throw new NSSystemException(status);
                }
                context = newContext;
                return token;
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
                if (bindings.Bindings != IntPtr.Zero)
                {
                    SecurityBase.FreeContextBuffer(bindings.Bindings);
                }
            }
        }

        private static SecHandle AcquireCredentials(string package, string user, string password, string domain, bool useCurrentUser)
        {
            SEC_WINNT_AUTH_IDENTITY identity = new SEC_WINNT_AUTH_IDENTITY();
            IntPtr authData = IntPtr.Zero;
            try
            {
                if (!useCurrentUser)
                {
                    identity.User = Marshal.StringToHGlobalUni(user ?? "");
                    identity.UserLength = (user ?? "").Length;
                    identity.Domain = Marshal.StringToHGlobalUni(domain ?? "");
                    identity.DomainLength = (domain ?? "").Length;
                    identity.Password = Marshal.StringToHGlobalUni(password ?? "");
                    identity.PasswordLength = (password ?? "").Length;
                    identity.Flags = SEC_WINNT_AUTH_IDENTITY_UNICODE;
                    authData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SEC_WINNT_AUTH_IDENTITY)));
                    Marshal.StructureToPtr(identity, authData, false);
                }
                SecHandle credentials = new SecHandle();
                long expiry;
                int status = SecurityBase.AcquireCredentialsHandle(null, package, SecurityBase.SECPKG_CRED_OUTBOUND, IntPtr.Zero, authData, IntPtr.Zero, IntPtr.Zero, credentials, out expiry);
                if (status != 0)
                {
                    throw new NSSystemException(status);
                }
                return credentials;
            }
            finally
            {
                if (authData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(authData);
                }
                if (!useCurrentUser)
                {
                    Marshal.FreeHGlobal(identity.User);
                    Marshal.FreeHGlobal(identity.Domain);
                    Marshal.Copy(new byte[identity.PasswordLength * 2], 0, identity.Password, identity.PasswordLength * 2);
                    Marshal.FreeHGlobal(identity.Password);
                }
            }
        }

        // Unseals a message (DecryptMessage over a STREAM buffer); done is false while the message is incomplete.
        public static byte[] DecryptMessage(SecHandle context, byte[] data, int length, ref bool done)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            SecBuffer[] buffers = new SecBuffer[2];
            buffers[0].cbBuffer = length;
            buffers[0].BufferType = SecurityBase.SECBUFFER_STREAM;
            buffers[0].pvBuffer = pin.AddrOfPinnedObject();
            buffers[1].BufferType = SecurityBase.SECBUFFER_DATA;
            IntPtr desc = SecurityBase.AllocDesc(buffers);
            try
            {
                uint qop;
                int status = SecurityBase.DecryptMessage(context, desc, 0, out qop);
                if (status == SecurityStatusLib.SEC_E_INCOMPLETE_MESSAGE)
                {
                    done = false;
                    return null;
                }
                if (status != 0)
                {
                    throw new NSSystemException(status);
                }
                SecurityBase.ReadDesc(desc, buffers);
                done = true;
                return SSLSockFilter.GetBuffer(buffers[1]);
            }
            finally
            {
                Marshal.FreeHGlobal(desc);
                pin.Free();
            }
        }

        // The user name of the context (SECPKG_ATTR_NAMES), or "" when it cannot be read.
        public static string QueryContextAttrNames(SecHandle context)
        {
            if (context == null)
            {
                return "";
            }
            IntPtr p = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                if (SecurityBase.QueryContextAttributes(context, SECPKG_ATTR_NAMES, p) != 0)
                {
                    return "";
                }
                return ReadName(Marshal.ReadIntPtr(p));
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        // The user name of the credentials (SECPKG_CRED_ATTR_NAMES), or "" when it cannot be read.
        public static string QueryCredentialsAttrNames(SecHandle credentials)
        {
            if (credentials == null)
            {
                return "";
            }
            IntPtr p = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                if (SecurityBase.QueryCredentialsAttributes(credentials, SECPKG_CRED_ATTR_NAMES, p) != 0)
                {
                    return "";
                }
                return ReadName(Marshal.ReadIntPtr(p));
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        private static string ReadName(IntPtr name)
        {
            if (name == IntPtr.Zero)
            {
                return "";
            }
            string value = Marshal.PtrToStringUni(name);
            SecurityBase.FreeContextBuffer(name);
            return value;
        }

        // Deletes the context and frees the credentials, if any.
        public static void FreeHandles(ref SecHandle credentials, ref SecHandle context)
        {
            if (context != null)
            {
                SecurityBase.DeleteSecurityContext(context);
                context = null;
            }
            if (credentials != null)
            {
                SecurityBase.FreeCredentialsHandle(credentials);
                credentials = null;
            }
        }
    }
}
