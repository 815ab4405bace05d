/*
 * Saves the disk inventory into the shared INI file varglobal.ini, using one section per disk
 * named "DISK_" plus the disk index. Each disk gets scalar keys for its properties and one key per
 * partition, volume or LDM partition. Each record joins its fields with '|' at fixed positions:
 * partition fields first, then volume fields, then optionally flags. The volume fields stay as
 * empty placeholders when a partition has no volume, so readers can split by position. For dynamic
 * disks, the methods first set each volume's StartingOffset and ExtentSize from its extents on the
 * current disk, changing the shared Win32_Volume objects, and then write the volumes in offset
 * order.
 */
using DiskCloningClasses;
using System.Collections.Generic;
using System.Linq;
using ValviTia.Utility;
using static ValviTia.WMIWin32Classes;

namespace ValviTia
{
    public class WriteInfo
    {
        /// <summary>
        /// Writes one key per property into the disk's section. A null diskIndex gives the section
        /// name "DISK_", and nullable values without a value are written as empty strings.
        /// </summary>
        internal static void WriteDiskInfo(WMIWin32Classes.Win32_DiskDrive disk, uint? diskIndex, string diskGuid, bool isDynamic)
        {
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Guid", diskGuid);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Caption", disk.Caption);
            // Capability descriptions are joined with '|', for example "Random Access|Supports
            // Writing". A null list gives an empty value.
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Capabilities", disk.CapabilityDescriptions != null ? string.Join("|", disk.CapabilityDescriptions) : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Status", disk.Status);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Size", disk.Size.HasValue ? disk.Size.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "BytesPerSector", disk.BytesPerSector.HasValue ? disk.BytesPerSector.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Description", disk.Description);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "FirmwareRevision", disk.FirmwareRevision);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "InterfaceType", disk.InterfaceType);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "PNPDeviceID", disk.PNPDeviceID);
            // The substring test on PNPDeviceID is case-sensitive.
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "IsVirtual", disk.PNPDeviceID.Contains("VIRTUAL_DISK") ? "Yes" : "No");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "MediaType", disk.MediaType);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Model", disk.Model);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "NofPartitions", disk.Partitions.HasValue ? disk.Partitions.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "SCSIBus", disk.SCSIBus.HasValue ? disk.SCSIBus.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "SerialNumber", disk.SerialNumber);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "SectorsPerTrack", disk.SectorsPerTrack.HasValue ? disk.SectorsPerTrack.ToString() : "");
            // IsGPT comes from the drive layout set by the caller; false is written as "MBR".
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Type", disk.IsGPT ? "GPT" : "MBR");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "IsDynamic", isDynamic ? "Yes" : "No");
        }

        /// <summary>
        /// Writes a WMI partition as 17 '|' fields: 8 partition fields (type, size, block size,
        /// block count, offset, primary, bootable, boot) followed by 9 volume fields. The bool?
        /// values print as "True", "False" or empty.
        /// </summary>
        internal static void WritePartitionInfo(WMIWin32Classes.Win32_DiskPartition partition, uint? diskIndex)
        {
            // Spaces are removed from the type, so "Installable File System" becomes
            // "InstallableFileSystem".
            string value = string.Join("|", new string[] {
                partition.Type.Replace(" ", ""),
                partition.Size.HasValue ? partition.Size.ToString() : "",
                partition.BlockSize.ToString(),
                partition.NumberOfBlocks.ToString(),
                partition.StartingOffset.ToString(),
                partition.PrimaryPartition.ToString(),
                partition.Bootable.ToString(),
                partition.BootPartition.ToString()
                 });
            // Joining nine null strings gives eight '|' characters, so a partition without a
            // volume still has nine empty volume fields.
            string value_volume = string.Join("|", new string[9]);

            if (partition.volume != null)
            {
                value_volume = string.Join("|", new string[] {
                        partition.volume.FileSystem,
                        partition.volume.DriveType.ToString(),
                        partition.volume.FreeSpace.ToString(),
                        partition.volume.Capacity.ToString(),
                        partition.volume.Label,
                        partition.volume.BlockSize.ToString(),
                        partition.volume.DriveLetter,
                        partition.volume.DeviceID,
                        partition.volume.IsWinVolume? "WIN" : ""});
            }

            // The volume block is joined after the partition block with one more '|', giving 8 + 9
            // fields.
            value = string.Join("|", new string[] { value, value_volume});


            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + partition.Index, value);

        }

        /// <summary>
        /// Writes a native partition as 14 fields: number, offset, length and type name, then 9
        /// volume fields, then GPT attributes. For MBR the last field is empty.
        /// </summary>
        internal static void WritePartitionInfo(DiskCloningClasses.NativeMethods.PartitionInformation partition, uint? diskIndex)
        {
            string part_flags = "";
            string value = "";

            // The exact runtime type is compared, so a type derived from either class matches
            // neither branch. In that case value stays empty and the record starts with one empty
            // field instead of four.
            if (partition.GetType() == typeof(DiskCloningClasses.NativeMethods.PartitionInformationGPT))
            {
                var gpt = (DiskCloningClasses.NativeMethods.PartitionInformationGPT)partition;
                value = string.Join("|", new string[] {
                    gpt.PartitionNumber.ToString(),
                    gpt.StartingOffset.ToString(),
                    gpt.PartitionLength.ToString(),
                    Utility.GptPartitionType.GetGptPartitionStyle(gpt.PartitionType)
                    });

                // The GPT attribute flags become the final field of the record.
                part_flags = gpt.Attributes.ToString();
            }
            else if (partition.GetType() == typeof(DiskCloningClasses.NativeMethods.PartitionInformationMBR))
            {
                var mbr = (DiskCloningClasses.NativeMethods.PartitionInformationMBR)partition;
                value = string.Join("|", new string[] {
                    mbr.PartitionNumber.ToString(),
                    mbr.StartingOffset.ToString(),
                    mbr.PartitionLength.ToString(),
                    ConvertMbrPartitionType(mbr.PartitionType)
                    });
            }


            string value_volume = string.Join("|", new string[9]);

            if (partition.volume != null)
            {
                value_volume = string.Join("|", new string[] {
                    partition.volume.FileSystem,
                    partition.volume.DriveType.ToString(),
                    partition.volume.FreeSpace.ToString(),
                    partition.volume.Capacity.ToString(),
                    partition.volume.Label,
                    partition.volume.BlockSize.ToString(),
                    partition.volume.DriveLetter,
                    partition.volume.DeviceID,
                    partition.volume.IsWinVolume ? "WIN" : ""
                });
            }

            value = string.Join("|", new string[] { value, value_volume, part_flags });


            // The key uses PartitionNumber, so two partitions with the same number write to the
            // same key.
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + partition.PartitionNumber, value);

        }

        /// <summary>
        /// Writes the logical partitions of an MBR extended partition as 13 fields each: 4
        /// partition fields and 9 volume fields, with no flags. An empty list writes nothing.
        /// </summary>
        internal static void WriteMbrExtendedPartitionInfo(List<DiskCloningClasses.NativeMethods.PartitionInformationMBR> extPartitions, uint? diskIndex)
        {
            if (extPartitions.Count() == 0)
                return;

            string value = "";
            int i = 0;

            foreach (var partition in extPartitions)
            {
                value = string.Join("|", new string[] {
                    partition.PartitionNumber.ToString(),
                    partition.StartingOffset.ToString(),
                    partition.PartitionLength.ToString(),
                    ConvertMbrPartitionType(partition.PartitionType)
                    });


                string value_volume = string.Join("|", new string[9]);

                if (partition.volume != null)
                {
                    value_volume = string.Join("|", new string[] {
                    partition.volume.FileSystem,
                    partition.volume.DriveType.ToString(),
                    partition.volume.FreeSpace.ToString(),
                    partition.volume.Capacity.ToString(),
                    partition.volume.Label,
                    partition.volume.BlockSize.ToString(),
                    partition.volume.DriveLetter,
                    partition.volume.DeviceID,
                    partition.volume.IsWinVolume ? "WIN" : ""
                });
                }

                value = string.Join("|", new string[] { value, value_volume });


                // Keys count from 0 in list order, not by PartitionNumber. For example, three
                // entries give ExtendedPartition_0, ExtendedPartition_1 and ExtendedPartition_2.
                varglobal.ini.IniWriteValue("DISK_" + diskIndex, "ExtendedPartition_" + i.ToString(), value);
                i++;
            }
        }

        /// <summary>
        /// For an MBR dynamic disk it writes the volumes found on the disk, numbered in offset
        /// order as Partition_1, Partition_2 and so on, then the raw LDM partitions as
        /// LDMPartition_0 and onward. If the disk has no volumes, the method returns before writing
        /// anything, including the LDM partitions.
        /// </summary>
        internal static void WriteMbrDynamicPartitionInfo(WMIWin32Classes.Win32_DiskDrive disk, List<DiskCloningClasses.NativeMethods.PartitionInformationMBR> ldmPartitions, uint? diskIndex, DynamicDisk.BiosDynamicDisk biosDynamicDisk)
        {
            if (disk.volumes.Count() == 0)
                return;

            string value = "";
            int i = 1;

            //use more reliable MS.VirtualDisk.QueryVolumeExtents otherwise is possible that in some cases startingOffset is not reliable

            //NATIVE API TO GET VOLUME EXTENTS FOR EACH VOLUME
            foreach (var v in disk.volumes)
            {
                // Only extents on this disk count. For example, a spanned volume with extents at 1
                // MiB on disk 0 and at 5 GiB on disk 1 gets StartingOffset 5 GiB when disk 1 is
                // written. A null diskIndex matches no extent.
                var filteredExtents = v.VolumeExtents.Where(ext => ext.DiskNumber == diskIndex).ToList();
                var orderedExtents = filteredExtents.OrderBy(ext => ext.StartingOffset).ToList();

                if (orderedExtents.Count > 0)
                {
                    v.StartingOffset = (ulong)orderedExtents.FirstOrDefault().StartingOffset;
                    v.ExtentSize = orderedExtents.FirstOrDefault().ExtentLength;
                }
                else
                {
                    // A volume with no extent here gets a null offset. ExtentSize is not reset and
                    // keeps any earlier value.
                    v.StartingOffset = null;
                }
            }

            // The default comparer puts null offsets before all others, so volumes with no extent
            // on this disk take the lowest numbers.
            foreach (WMIWin32Classes.Win32_Volume logicalVol in disk.volumes.OrderBy(v => v.StartingOffset))
            {

                DynamicDisk.DynamicVolume dynVol = null;

                if (biosDynamicDisk.isValid)
                {
                    // The LDM volume is matched when its GUID appears in the volume DeviceID,
                    // ignoring case, for example a DeviceID of the form \\?\Volume{guid}\.
                    dynVol = biosDynamicDisk.dynamicVolumes
                    .Where(v => logicalVol.DeviceID.ToUpper().Contains(v.guid.ToString().ToUpper()))
                    .FirstOrDefault();
                }

                // The record starts with the sequence number, the first-extent offset and two
                // empty fields, which matches the four-field partition layout of the other
                // methods.
                value = string.Join("|", new string[] {
            i.ToString(),
            logicalVol.StartingOffset.ToString(),
            "",
            ""
                 });
                string value_volume = string.Join("|", new string[9]);

                // il volume è sempre di tipo spanned segnalato da Windows, come per il GPT ora leggiamo dal database LDM del disco (biosDynamicDisk.dynamicVolumes)
                string vType = logicalVol.IsSpanned ? "Spanned" : "Simple";
                // Windows reports these volumes as spanned, so the type read from the LDM database
                // overrides the Spanned/Simple guess from IsSpanned whenever a match was found.
                if (dynVol != null)
                    vType = dynVol.volumeType;

                if (logicalVol != null)
                {
                    value_volume = string.Join("|", new string[] {
                logicalVol.FileSystem,
                logicalVol.DriveType.ToString(),
                logicalVol.FreeSpace.ToString(),
                logicalVol.Capacity.ToString(),
                logicalVol.Label,
                logicalVol.BlockSize.ToString(),
                logicalVol.DriveLetter,
                logicalVol.DeviceID,
                logicalVol.IsWinVolume? "WIN" : "",
                vType,
                logicalVol.ExtentSize.ToString()
             });
                }

                value = string.Join("|", new string[] { value, value_volume });


                // Each dynamic-volume record has 15 fields: 4 partition fields, the 9 usual volume
                // fields, the volume type and the first extent size on this disk.
                varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + i.ToString(), value);
                i++;
            }

            value = "";
            int j = 0;

            foreach (var mbr in ldmPartitions)
            {
                // LDM partitions are written as 4 fields only, with no volume block, and keyed
                // from 0 in list order.
                value = string.Join("|", new string[] {
                    mbr.PartitionNumber.ToString(),
                    mbr.StartingOffset.ToString(),
                    mbr.PartitionLength.ToString(),
                    ConvertMbrPartitionType(mbr.PartitionType)
                    });


                varglobal.ini.IniWriteValue("DISK_" + diskIndex, "LDMPartition_" + j.ToString(), value);
                j++;
            }
        }

        /// <summary>
        /// For a GPT dynamic disk it writes the standard partitions first, then the volumes and
        /// then the LDM partitions. Like the MBR version, it writes nothing when the disk has no
        /// volumes.
        /// </summary>
        internal static void WriteGptDynamicPartitionInfo(WMIWin32Classes.Win32_DiskDrive disk, List<DiskCloningClasses.NativeMethods.PartitionInformationGPT> ldmPartitions, List<DiskCloningClasses.NativeMethods.PartitionInformationGPT> standardPartitions, uint? diskIndex, DynamicDisk.GptDynamicDisk gptDynamicDisk)
        {
            if (disk.volumes.Count() == 0)
                return;

            string value = "";
            int i = 1;

            // print standard partitions of the dynamic disks
            foreach (var gpt in standardPartitions.OrderBy(p => p.StartingOffset))
            {
                // Standard partitions are written in offset order as Partition_1 to Partition_n,
                // with 13 fields each: 4 partition fields and 9 empty volume fields.
                value = string.Join("|", new string[] {
                    gpt.PartitionNumber.ToString(),
                    gpt.StartingOffset.ToString(),
                    gpt.PartitionLength.ToString(),
                    Utility.GptPartitionType.GetGptPartitionStyle(gpt.PartitionType)
                    });

                string value_volume = string.Join("|", new string[9]);

                value = string.Join("|", new string[] { value, value_volume });

                varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + i.ToString(), value);
                i++;
            }



            // prepare offset for each logical partition
            foreach (var v in disk.volumes)
            {
                var filteredExtents = v.VolumeExtents.Where(ext => ext.DiskNumber == diskIndex).ToList();
                var orderedExtents = filteredExtents.OrderBy(ext => ext.StartingOffset).ToList();

                if (orderedExtents.Count > 0)
                {
                    v.StartingOffset = (ulong)orderedExtents.FirstOrDefault().StartingOffset;
                    v.ExtentSize = orderedExtents.FirstOrDefault().ExtentLength;
                }
                else
                {
                    v.StartingOffset = null;
                }
            }

            // The counter i is not reset, so volume numbering continues after the standard
            // partitions. With two standard partitions, the first volume is written as Partition_3
            // and does not overwrite them.
            foreach (WMIWin32Classes.Win32_Volume logicalVol in disk.volumes.OrderBy(v => v.StartingOffset))
            {

                DynamicDisk.DynamicVolume dynVol = null;

                // If the LDM database was not read as valid, no match is attempted and the type
                // falls back to the IsSpanned guess.
                if (gptDynamicDisk.isValid)
                {
                    dynVol = gptDynamicDisk.dynamicVolumes
                    .Where(v => logicalVol.DeviceID.ToUpper().Contains(v.guid.ToString().ToUpper()))
                    .FirstOrDefault();
                }




                value = string.Join("|", new string[] {
                i.ToString(),
                logicalVol.StartingOffset.ToString(),
                "",
                ""
                 });
                string value_volume = string.Join("|", new string[9]);

                // il volume è sempre di tipo spanned segnalato da Windows anche per mirror o striped set nel caso di dinamici GPT
                // ora cerchiamo il volume corretto dal database LDM del disco (gptDynamicDisk.dynamicVolumes)
                string vType = logicalVol.IsSpanned ? "Spanned" : "Simple";
                if (dynVol != null)
                    vType = dynVol.volumeType;

                if (logicalVol != null)
                {
                    value_volume = string.Join("|", new string[] {
                    logicalVol.FileSystem,
                    logicalVol.DriveType.ToString(),
                    logicalVol.FreeSpace.ToString(),
                    logicalVol.Capacity.ToString(),
                    logicalVol.Label,
                    logicalVol.BlockSize.ToString(),
                    logicalVol.DriveLetter,
                    logicalVol.DeviceID,
                    logicalVol.IsWinVolume? "WIN" : "",
                    vType,
                    logicalVol.ExtentSize.ToString()
                 });
                }

                value = string.Join("|", new string[] { value, value_volume });


                varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + i.ToString(), value);
                i++;

            }

            value = "";
            int j = 0;

            foreach (var gpt in ldmPartitions)
            {
                // Each LDM partition is written with its own number, offset, length and GPT type
                // name, keyed LDMPartition_0 and onward.
                value = string.Join("|", new string[] {
                    gpt.PartitionNumber.ToString(),
                    gpt.StartingOffset.ToString(),
                    gpt.PartitionLength.ToString(),
                    Utility.GptPartitionType.GetGptPartitionStyle(gpt.PartitionType)
                    });


                varglobal.ini.IniWriteValue("DISK_" + diskIndex, "LDMPartition_" + j.ToString(), value);
                j++;
            }
        }

        /// <summary>
        /// Maps the MBR type byte to the short names used in the records: 0x07 is IFS, 0x05 and
        /// 0x0F are EXT, and 0x42 is LDM.
        /// </summary>
        static string ConvertMbrPartitionType(byte partitionType)
        {
            switch (partitionType)
            {
                case 0x07:
                    return "IFS"; // NTFS, exFAT, or HPFS
                case 0x05:
                case 0x0F:
                    return "EXT"; // Extended (MBR or LBA-mapped)
                case 0x42:
                    return "LDM"; // Logical Disk Manager (dynamic disk)
                default:
                    // Any other byte is written in decimal, so 0x0C becomes "12".
                    return partitionType.ToString(); // Fallback for other/unknown types
            }
        }
    }
}
