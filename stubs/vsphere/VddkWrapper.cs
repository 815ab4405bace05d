// Stand-in for the VDDK wrapper library's DownloadDisks (IxlebexVDDK*.dll): copies the changed areas of the
// VM's disks, as listed in the backup folder's <key>.cha files, from the stand-in datastore into <key>.ibd.
using System;

namespace ZenneTo
{
    partial class VMWVddk5
    {
        internal static bool DownloadDisks(string host, string user, string password, string backupPath, string vmMoref, string snapshotMoref, string vddkLibDir, string vddkConfigFile, string logFile, string sslThumbprint, int port)
        {
            throw new NotImplementedException();
        }
    }
}
