using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // macOS frameworks: CoreFoundation, Security (trust evaluation) and CFNetwork (system proxy settings).
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CFLib
    {
        private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
        private const string Security = "/System/Library/Frameworks/Security.framework/Security";
        private const string CFNetwork = "/System/Library/Frameworks/CFNetwork.framework/CFNetwork";
        private const int kCFNumberSInt32Type = 3;
        private const int errSecParam = -50;

        [StructLayout(LayoutKind.Sequential)]
        private struct CFRange
        {
            public IntPtr location;
            public IntPtr length;
        }

        // Whether CoreFoundation can be called here (false off macOS).
        public static bool IsCFAvailable()
        {
            try
            {
                CFAbsoluteTimeGetCurrent();
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }

        // SecTrustEvaluate of the chain (leaf first) under the basic X.509 policy: the SecTrustResultType
        // (1 proceed, 4 unspecified are trusted), or the OSStatus of a failed call.
        public static int ClientTrustEvaluate(byte[][] certDERs)
        {
            IntPtr[] certs = new IntPtr[certDERs.Length];
            IntPtr array = IntPtr.Zero;
            IntPtr policy = IntPtr.Zero;
            IntPtr trust = IntPtr.Zero;
            try
            {
                for (int i = 0; i < certDERs.Length; i++)
                {
                    IntPtr data = CFDataCreate(IntPtr.Zero, certDERs[i], new IntPtr(certDERs[i].Length));
                    certs[i] = SecCertificateCreateWithData(IntPtr.Zero, data);
                    CFRelease(data);
                    if (certs[i] == IntPtr.Zero)
                    {
                        return errSecParam;
                    }
                }
                array = CFArrayCreate(IntPtr.Zero, certs, new IntPtr(certs.Length), IntPtr.Zero);
                policy = SecPolicyCreateBasicX509();
                int status = SecTrustCreateWithCertificates(array, policy, out trust);
                if (status != 0)
                {
                    return status;
                }
                int result;
                status = SecTrustEvaluate(trust, out result);
                return status != 0 ? status : result;
            }
            finally
            {
                Release(trust);
                Release(policy);
                Release(array);
                for (int i = 0; i < certs.Length; i++)
                {
                    Release(certs[i]);
                }
            }
        }

        // The enabled system proxy for the scheme of url (https, socks, else http); host and port stay as they are otherwise.
        public static void GetMacProxy(string url, ref string host, ref int port)
        {
            string kind = "HTTP";
            if (url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                kind = "HTTPS";
            }
            else if (url.StartsWith("socks:", StringComparison.OrdinalIgnoreCase))
            {
                kind = "SOCKS";
            }
            IntPtr settings = CFNetworkCopySystemProxySettings();
            if (settings == IntPtr.Zero)
            {
                return;
            }
            try
            {
                if (GetNumber(settings, kind + "Enable") != 1)
                {
                    return;
                }
                string proxyHost = GetString(settings, kind + "Proxy");
                int proxyPort = GetNumber(settings, kind + "Port");
                if (!string.IsNullOrEmpty(proxyHost) && proxyPort >= 0)
                {
                    host = proxyHost;
                    port = proxyPort;
                }
            }
            finally
            {
                CFRelease(settings);
            }
        }

        private static IntPtr GetValue(IntPtr dictionary, string key)
        {
            IntPtr cfKey = CFStringCreateWithCharacters(IntPtr.Zero, key, new IntPtr(key.Length));
            try
            {
                return CFDictionaryGetValue(dictionary, cfKey);
            }
            finally
            {
                CFRelease(cfKey);
            }
        }

        private static int GetNumber(IntPtr dictionary, string key)
        {
            IntPtr number = GetValue(dictionary, key);
            int value;
            if (number == IntPtr.Zero || !CFNumberGetValue(number, kCFNumberSInt32Type, out value))
            {
                return -1;
            }
            return value;
        }

        private static string GetString(IntPtr dictionary, string key)
        {
            IntPtr text = GetValue(dictionary, key);
            if (text == IntPtr.Zero)
            {
                return null;
            }
            int length = CFStringGetLength(text).ToInt32();
            char[] chars = new char[length];
            CFRange range = new CFRange();
            range.length = new IntPtr(length);
            CFStringGetCharacters(text, range, chars);
            return new string(chars);
        }

        private static void Release(IntPtr cf)
        {
            if (cf != IntPtr.Zero)
            {
                CFRelease(cf);
            }
        }

        [DllImport(CoreFoundation)]
        private static extern double CFAbsoluteTimeGetCurrent();

        [DllImport(CoreFoundation)]
        private static extern void CFRelease(IntPtr cf);

        [DllImport(CoreFoundation)]
        private static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, IntPtr length);

        [DllImport(CoreFoundation)]
        private static extern IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, IntPtr numValues, IntPtr callBacks);

        [DllImport(CoreFoundation, CharSet = CharSet.Unicode)]
        private static extern IntPtr CFStringCreateWithCharacters(IntPtr allocator, string chars, IntPtr numChars);

        [DllImport(CoreFoundation)]
        private static extern IntPtr CFStringGetLength(IntPtr theString);

        [DllImport(CoreFoundation, CharSet = CharSet.Unicode)]
        private static extern void CFStringGetCharacters(IntPtr theString, CFRange range, [Out] char[] buffer);

        [DllImport(CoreFoundation)]
        private static extern IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key);

        [DllImport(CoreFoundation)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CFNumberGetValue(IntPtr number, int theType, out int valuePtr);

        [DllImport(Security)]
        private static extern IntPtr SecCertificateCreateWithData(IntPtr allocator, IntPtr data);

        [DllImport(Security)]
        private static extern IntPtr SecPolicyCreateBasicX509();

        [DllImport(Security)]
        private static extern int SecTrustCreateWithCertificates(IntPtr certificates, IntPtr policies, out IntPtr trust);

        [DllImport(Security)]
        private static extern int SecTrustEvaluate(IntPtr trust, out int result);

        [DllImport(CFNetwork)]
        private static extern IntPtr CFNetworkCopySystemProxySettings();
    }
}
