using System;
using static ValviTia.WMIWin32Classes;

namespace DiskCloningClasses
{
    // Disk layout as IOCTL_DISK_GET_DRIVE_LAYOUT_EX gives it (PARTITION_INFORMATION_EX) and volume
    // extents as IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS gives them (DISK_EXTENT).
    public partial class NativeMethods
    {
        public class PartitionInformation
        {
            public uint PartitionNumber { get; set; }
            public long StartingOffset { get; set; }
            public long PartitionLength { get; set; }
            // the volume that starts at this partition, if any
            public Win32_Volume volume { get; set; }
        }

        public class PartitionInformationGPT : PartitionInformation
        {
            public Guid PartitionType { get; set; }
            public ulong Attributes { get; set; }
        }

        public class PartitionInformationMBR : PartitionInformation
        {
            public byte PartitionType { get; set; }
        }

        public class DiskExtent
        {
            public uint DiskNumber { get; set; }
            public long StartingOffset { get; set; }
            public long ExtentLength { get; set; }
        }
    }
}
