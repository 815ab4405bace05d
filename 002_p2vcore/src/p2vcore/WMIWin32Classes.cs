using DiskCloningClasses;
using System.Management;


namespace ValviTia
{
    /// <summary>
    /// Named values for the numeric codes WMI reports for disk devices.
    /// </summary>
    public class Win32_ConstantsAndEnums
    {
    //https://social.technet.microsoft.com/Forums/Lync/en-US/c259b840-b118-48c4-9f14-523c3acd4c30/getting-the-physical-volume-names-via-wmi-powershell?forum=winserverpowershell

        /// <summary>
        /// The following numbers correspond to the various capabilities of Disk Devices. A
        /// disk device can have multiple capabilities. The property which holds this value
        /// is called "Capabilities"
        /// </summary>
        public enum Capabilitity
        {
            /// <summary>
            /// Used to indicate that the device's capabilities are unknown.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Used to indicate that the device uses a type of access not covered by the other enumerated values
            /// </summary>
            Other = 1,
            /// <summary>
            /// Used to indicate that the device only supports sequential access
            /// </summary>
            SequentialAccess = 2,
            /// <summary>
            /// Used to indicate that the device supports random device access.
            /// </summary>
            RandomAccess = 3,
            /// <summary>
            /// Used to indicate that the device can be written to.
            /// </summary>
            SupportsWriting = 4,
            /// <summary>
            /// Used to indicate that the device can encrypt data before storing the data.
            /// </summary>
            Encryption = 5,
            /// <summary>
            /// Used to indicate that the device can compress data before storing the data.
            /// </summary>
            Compression = 6,
            /// <summary>
            /// Used to indicate that the device supports removable media.
            /// </summary>
            SupportsRemoveableMedia = 7,
            /// <summary>
            /// Used to indicate that the cleaning of the device is manually performed.
            /// </summary>
            ManualCleaning = 8,
            /// <summary>
            /// Used to indicate that the device periodically cleans itself automatically.
            /// </summary>
            AutomaticCleaning = 9,
            /// <summary>
            /// Used to indicate that the device can automatically notify the client of
            /// impending device failures.
            /// </summary>
            SMARTNotification = 10,
            /// <summary>
            /// Used to indicate that the device is capable of writing on both sides of the media
            /// (e.g standard diskettes)
            /// </summary>
            SupportsDualSidedMedia = 11
        }
    }
}

namespace ValviTia
{
    using System;
    using System.Collections.Generic;

    // Rows of the WMI classes read by the disk inventory, filled from the WMI objects (root\CIMV2)
    public class WMIWin32Classes
    {
        /// <summary>
        /// One Win32_DiskDrive instance. Properties WMI does not report stay null rather than 0, so
        /// callers can tell unknown from zero.
        /// </summary>
        public class Win32_DiskDrive
        {
            public uint? Index { get; set; }
            public string Caption { get; set; }
            public IEnumerable<string> CapabilityDescriptions { get; set; }
            public string Status { get; set; }
            public ulong? Size { get; set; }
            public uint? BytesPerSector { get; set; }
            public string Description { get; set; }
            public string FirmwareRevision { get; set; }
            public string InterfaceType { get; set; }
            public string PNPDeviceID { get; set; }
            public string MediaType { get; set; }
            public string Model { get; set; }
            public uint? Partitions { get; set; }
            public uint? SCSIBus { get; set; }
            public string SerialNumber { get; set; }
            public uint? SectorsPerTrack { get; set; }
            // from the drive layout, not from WMI
            public bool IsGPT { get; set; }
            // the volumes with an extent on this disk
            public List<Win32_Volume> volumes { get; set; } = new List<Win32_Volume>();

            public Win32_DiskDrive(ManagementBaseObject mo)
            {
                // Index matches Win32_DiskPartition.DiskIndex and the N of \\.\PhysicalDriveN.
                Index = ToUInt32(mo["Index"]);
                Caption = (string)mo["Caption"];
                // 'as' yields null when the property is absent, so CapabilityDescriptions may be
                // null.
                CapabilityDescriptions = mo["CapabilityDescriptions"] as string[];
                Status = (string)mo["Status"];
                Size = ToUInt64(mo["Size"]);
                BytesPerSector = ToUInt32(mo["BytesPerSector"]);
                Description = (string)mo["Description"];
                FirmwareRevision = (string)mo["FirmwareRevision"];
                InterfaceType = (string)mo["InterfaceType"];
                PNPDeviceID = (string)mo["PNPDeviceID"];
                MediaType = (string)mo["MediaType"];
                Model = (string)mo["Model"];
                Partitions = ToUInt32(mo["Partitions"]);
                SCSIBus = ToUInt32(mo["SCSIBus"]);
                SerialNumber = (string)mo["SerialNumber"];
                SectorsPerTrack = ToUInt32(mo["SectorsPerTrack"]);
            }
        }

        /// <summary>
        /// One Win32_DiskPartition instance; DiskIndex links it to Win32_DiskDrive.Index.
        /// </summary>
        public class Win32_DiskPartition
        {
            public uint? DiskIndex { get; set; }
            public uint? Index { get; set; }
            /// <summary>
            /// Text such as "GPT: Basic Data"; WriteInfo strips its spaces.
            /// </summary>
            public string Type { get; set; }
            public ulong? Size { get; set; }
            public ulong? BlockSize { get; set; }
            public ulong? NumberOfBlocks { get; set; }
            /// <summary>
            /// Byte offset from the start of the disk.
            /// </summary>
            public ulong? StartingOffset { get; set; }
            public bool? PrimaryPartition { get; set; }
            public bool? Bootable { get; set; }
            public bool? BootPartition { get; set; }
            // the volume that starts at this partition, if any
            public Win32_Volume volume { get; set; }

            public Win32_DiskPartition(ManagementBaseObject mo)
            {
                DiskIndex = ToUInt32(mo["DiskIndex"]);
                Index = ToUInt32(mo["Index"]);
                Type = (string)mo["Type"];
                Size = ToUInt64(mo["Size"]);
                BlockSize = ToUInt64(mo["BlockSize"]);
                NumberOfBlocks = ToUInt64(mo["NumberOfBlocks"]);
                StartingOffset = ToUInt64(mo["StartingOffset"]);
                PrimaryPartition = ToBoolean(mo["PrimaryPartition"]);
                Bootable = ToBoolean(mo["Bootable"]);
                BootPartition = ToBoolean(mo["BootPartition"]);
            }
        }

        /// <summary>
        /// One Win32_Volume instance.
        /// </summary>
        public class Win32_Volume
        {
            /// <summary>
            /// Has the form \\?\Volume{guid}\. WriteInfo finds the matching LDM volume by searching
            /// this text for its GUID.
            /// </summary>
            public string DeviceID { get; set; }
            public string FileSystem { get; set; }
            public uint? DriveType { get; set; }
            public ulong? FreeSpace { get; set; }
            public ulong? Capacity { get; set; }
            public string Label { get; set; }
            public ulong? BlockSize { get; set; }
            /// <summary>
            /// Includes the colon, e.g. "C:"; null for volumes without a letter.
            /// </summary>
            public string DriveLetter { get; set; }
            // the volume holding the running Windows (its drive is Win32_OperatingSystem.SystemDrive)
            public bool IsWinVolume { get; set; }
            // more than one extent
            public bool IsSpanned { get; set; }
            /// <summary>
            /// A volume can have extents on several disks. WriteInfo keeps only those whose
            /// DiskNumber is the disk being written.
            /// </summary>
            public List<NativeMethods.DiskExtent> VolumeExtents { get; set; } = new List<NativeMethods.DiskExtent>();
            // first extent on the disk being written
            public ulong? StartingOffset { get; set; }
            /// <summary>
            /// Length of that same first extent, set together with StartingOffset.
            /// </summary>
            public long? ExtentSize { get; set; }

            public Win32_Volume(ManagementBaseObject mo)
            {
                DeviceID = (string)mo["DeviceID"];
                FileSystem = (string)mo["FileSystem"];
                DriveType = ToUInt32(mo["DriveType"]);
                FreeSpace = ToUInt64(mo["FreeSpace"]);
                Capacity = ToUInt64(mo["Capacity"]);
                Label = (string)mo["Label"];
                BlockSize = ToUInt64(mo["BlockSize"]);
                DriveLetter = (string)mo["DriveLetter"];
            }
        }

        /// <summary>
        /// Maps a missing WMI value to null. Convert throws OverflowException for negative or
        /// out-of-range values and FormatException for non-numeric strings.
        /// </summary>
        static uint? ToUInt32(object value)
        {
            return value == null ? (uint?)null : Convert.ToUInt32(value);
        }

        static ulong? ToUInt64(object value)
        {
            return value == null ? (ulong?)null : Convert.ToUInt64(value);
        }

        /// <summary>
        /// For strings, Convert.ToBoolean accepts only "True" or "False", in any case.
        /// </summary>
        static bool? ToBoolean(object value)
        {
            return value == null ? (bool?)null : Convert.ToBoolean(value);
        }
    }
}
