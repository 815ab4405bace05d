// Stand-in for the VDDK wrapper library's DownloadDisks (IxlebexVDDK*.dll, which reads the VM's disks through
// VMware's VDDK): for each disk listed in the backup folder's disks.ibi it copies the changed areas listed in
// <key>.cha (records 1..Total, Start and Stop = length) from the disk file on the stand-in datastore into <key>.ibd.
using System;
using System.IO;

namespace ZenneTo
{
    partial class VMWVddk5
    {
        internal static bool DownloadDisks(string host, string user, string password, string backupPath, string vmMoref, string snapshotMoref, string vddkLibDir, string vddkConfigFile, string logFile, string sslThumbprint, int port)
        {
            try
            {
                IniFile disks = new IniFile(backupPath + "disks.ibi", false);
                int count = Int32.Parse(disks.IniReadValue("Disks", "Count"));
                byte[] buffer = new byte[1 << 20];
                for (int i = 1; i <= count; i++)
                {
                    string key = disks.IniReadValue(i.ToString("000"), "Key");
                    IniFile changes = new IniFile(backupPath + key + ".cha", false);
                    int records = Int32.Parse(changes.IniReadValue("Change", "Total"));
                    using (FileStream source = File.OpenRead(VimService.LocalPath(disks.IniReadValue(i.ToString("000"), "Path"))))
                    using (FileStream target = File.Create(backupPath + key + ".ibd"))
                    {
                        for (int r = 1; r <= records; r++)
                        {
                            long left = Int64.Parse(changes.IniReadValue(r.ToString(), "Stop"));
                            source.Position = Int64.Parse(changes.IniReadValue(r.ToString(), "Start"));
                            while (left > 0)
                            {
                                int n = source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                                if (n <= 0)
                                    throw new EndOfStreamException("Disk " + key + " is shorter than its changed areas");
                                target.Write(buffer, 0, n);
                                left -= n;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                GlobalVar.LogController.WriteLog("VDDK DownloadDisks: " + e.Message);
                return false;
            }
        }
    }
}
