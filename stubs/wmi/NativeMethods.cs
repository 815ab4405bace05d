// Stand-in for the disk calls of DiskCloningClasses.NativeMethods that Windows answers through
// CreateFile/DeviceIoControl/ReadFile on \\.\PhysicalDriveN and on volumes (IOCTL_DISK_GET_DRIVE_LAYOUT_EX,
// IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, the LDM database read off a dynamic disk): answers from the
// disk description (see DiskDescription.cs), blocks DriveLayout, VolumeDiskExtents and LdmDatabase:
//   [DriveLayout]        Disk=N, Style=MBR|GPT, Id=MBR signature or GPT disk GUID,
//                        Partition=number|offset|length|type (MBR: hex byte, GPT: type GUID)|GPT attributes
//   [VolumeDiskExtents]  Volume=DeviceID of the Win32_Volume, Extent=disk|offset|length
//   [LdmDatabase]        Disk=N, Volume=volume GUID|type (Simple, Spanned, Striped, Mirror, RAID5)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WmiStandIn;

namespace DiskCloningClasses
{
    public partial class NativeMethods
    {
        // IOCTL_DISK_GET_DRIVE_LAYOUT_EX: the partitions of the disk, its style and its id
        internal static List<PartitionInformation> GetDriveLayout(uint diskNumber, out bool isGpt, out string diskId)
        {
            var layout = DiskDescription.Blocks("DriveLayout").FirstOrDefault(b => b["Disk"] == diskNumber.ToString());
            if (layout == null)
                throw new IOException("IOCTL_DISK_GET_DRIVE_LAYOUT_EX failed on \\\\.\\PhysicalDrive" + diskNumber);
            isGpt = layout["Style"].Equals("GPT", StringComparison.OrdinalIgnoreCase);
            diskId = layout["Id"];
            var partitions = new List<PartitionInformation>();
            foreach (string entry in layout.All("Partition"))
            {
                string[] f = entry.Split('|');
                PartitionInformation p;
                if (isGpt)
                    p = new PartitionInformationGPT { PartitionType = new Guid(f[3]), Attributes = f.Length > 4 ? ulong.Parse(f[4]) : 0 };
                else
                    p = new PartitionInformationMBR { PartitionType = byte.Parse(f[3], NumberStyles.HexNumber) };
                p.PartitionNumber = uint.Parse(f[0]);
                p.StartingOffset = long.Parse(f[1]);
                p.PartitionLength = long.Parse(f[2]);
                partitions.Add(p);
            }
            return partitions;
        }

        // IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS: where the volume lies on the disks (none for a volume without extents)
        internal static List<DiskExtent> GetVolumeDiskExtents(string volumeDeviceId)
        {
            var block = DiskDescription.Blocks("VolumeDiskExtents").FirstOrDefault(b => b["Volume"] == volumeDeviceId);
            var extents = new List<DiskExtent>();
            foreach (string entry in block != null ? block.All("Extent") : new List<string>())
            {
                string[] f = entry.Split('|');
                extents.Add(new DiskExtent { DiskNumber = uint.Parse(f[0]), StartingOffset = long.Parse(f[1]), ExtentLength = long.Parse(f[2]) });
            }
            return extents;
        }

        // the volume records of the disk's LDM database; null when the disk has none
        internal static List<DynamicDisk.DynamicVolume> ReadLdmDatabase(uint diskNumber)
        {
            var block = DiskDescription.Blocks("LdmDatabase").FirstOrDefault(b => b["Disk"] == diskNumber.ToString());
            if (block == null)
                return null;
            return block.All("Volume")
                .Select(v => v.Split('|'))
                .Select(f => new DynamicDisk.DynamicVolume { guid = new Guid(f[0]), volumeType = f[1] })
                .ToList();
        }
    }
}
