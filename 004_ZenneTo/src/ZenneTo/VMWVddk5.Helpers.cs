using System;
using System.Runtime.InteropServices;

namespace ZenneTo
{
    partial class VMWVddk5
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool SetDllDirectory(string path);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr h);

        internal static void InitializeRun()
        {
            AbortManager.ResetAbortFile();
        }

        internal static bool isValidDevice(VirtualDevice d)
        {
            return d != null;
        }

        internal static bool isValidBackingInfo(VirtualDeviceBackingInfo b)
        {
            return b != null;
        }

        // "[datastore] folder/disk.vmdk" -> "disk.vmdk"
        internal static string getDiskFileName(VirtualDeviceFileBackingInfo b)
        {
            return b.fileName.Substring(b.fileName.LastIndexOf('/') + 1);
        }
    }
}
