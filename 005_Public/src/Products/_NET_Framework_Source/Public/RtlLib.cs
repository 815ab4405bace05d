using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // The true Windows version, from ntdll's RtlGetVersion (not subject to the manifest-based version lie).
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class RtlLib
    {
        private const byte VER_NT_WORKSTATION = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEXW
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        // major << 16 | minor
        public static int GetWin32NTVersion()
        {
            OSVERSIONINFOEXW info = GetVersion();
            return info.dwMajorVersion << 16 | info.dwMinorVersion;
        }

        // { major, minor, build }
        public static int[] GetWin32NTVersionEx()
        {
            OSVERSIONINFOEXW info = GetVersion();
            return new int[] { info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber };
        }

        public static bool IsServerOS()
        {
            return GetVersion().wProductType != VER_NT_WORKSTATION;
        }

        private static OSVERSIONINFOEXW GetVersion()
        {
            OSVERSIONINFOEXW info = new OSVERSIONINFOEXW();
            info.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEXW));
            int status = RtlGetVersion(ref info);
            if (status != 0)
            {
                throw new NSSystemException(status);
            }
            return info;
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEXW lpVersionInformation);
    }
}
