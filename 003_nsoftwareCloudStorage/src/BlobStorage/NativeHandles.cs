using System;
using Microsoft.Win32.SafeHandles;

namespace BlobStorage
{
    // Native handles the sockets hold on Windows: closing one.
    internal static class NativeHandles
    {
        // close the handle and clear it
        public static void j(ref IntPtr handle)
        {
            if (handle == IntPtr.Zero) return;
            new SafeFileHandle(handle, true).Dispose();
            handle = IntPtr.Zero;
        }
    }
}
