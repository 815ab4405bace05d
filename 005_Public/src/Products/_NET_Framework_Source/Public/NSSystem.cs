using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class NSSystem
    {
        // The error code left by the last Windows call of this library (all declared with SetLastError).
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        public static string FormatLastError()
        {
            return FormatMessage(GetLastError());
        }

        // The system's text for a Win32 error or SSPI/crypto status code, with the code in hex.
        public static string FormatMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message + " (0x" + errorCode.ToString("X8") + ")";
        }
    }
}
