using DiskCloningClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using static ValviTia.WMIWin32Classes;

namespace ValviTia
{
    // Collects the disks (WMI), their layout (drive layout, LDM database) and writes them with WriteInfo
    public class DiskScanner
    {
        const string scope = "\\\\.\\root\\CIMV2";
        static readonly Guid LdmMetadata = new Guid("5808C8AA-7E8F-42E0-85D2-E1E90434CFB3");
        static readonly Guid LdmData = new Guid("AF9B60A0-1431-4F62-BC68-3311714A69AD");

        internal static void Scan()
        {
            string systemDrive = Query("Win32_OperatingSystem").Select(o => (string)o["SystemDrive"]).FirstOrDefault();
            var volumes = Query("Win32_Volume").Select(o => new Win32_Volume(o)).ToList();
            foreach (var v in volumes)
            {
                v.VolumeExtents = NativeMethods.GetVolumeDiskExtents(v.DeviceID);
                v.IsSpanned = v.VolumeExtents.Count > 1;
                v.IsWinVolume = v.DriveLetter != null && string.Equals(v.DriveLetter, systemDrive, StringComparison.OrdinalIgnoreCase);
            }
            var partitions = Query("Win32_DiskPartition").Select(o => new Win32_DiskPartition(o)).ToList();

            foreach (var disk in Query("Win32_DiskDrive").Select(o => new Win32_DiskDrive(o)))
            {
                uint index = disk.Index.Value;
                Utilities.log("Lettura del disco " + index + ": " + disk.Caption);
                disk.volumes = volumes.Where(v => v.VolumeExtents.Any(e => e.DiskNumber == index)).ToList();

                List<NativeMethods.PartitionInformation> layout;
                bool isGpt;
                string diskGuid;
                try
                {
                    layout = NativeMethods.GetDriveLayout(index, out isGpt, out diskGuid);
                }
                catch (Exception ex)
                {
                    // without the drive layout (e.g. no administrator rights) the WMI partitions are written
                    Utilities.log("Layout del disco " + index + " non disponibile, uso le partizioni WMI: " + ex.Message);
                    var wmiPartitions = partitions.Where(p => p.DiskIndex == index).ToList();
                    disk.IsGPT = wmiPartitions.Any(p => p.Type != null && p.Type.StartsWith("GPT"));
                    WriteInfo.WriteDiskInfo(disk, index, "", false);
                    foreach (var p in wmiPartitions)
                    {
                        p.volume = VolumeAt(disk.volumes, index, (long?)p.StartingOffset);
                        WriteInfo.WritePartitionInfo(p, index);
                    }
                    continue;
                }

                disk.IsGPT = isGpt;
                bool isDynamic = layout.Any(IsLdm);
                WriteInfo.WriteDiskInfo(disk, index, diskGuid, isDynamic);
                foreach (var p in layout)
                    p.volume = VolumeAt(disk.volumes, index, p.StartingOffset);

                if (isGpt)
                {
                    var gpt = layout.Cast<NativeMethods.PartitionInformationGPT>().ToList();
                    if (isDynamic)
                        WriteInfo.WriteGptDynamicPartitionInfo(disk, gpt.Where(IsLdm).ToList(), gpt.Where(p => !IsLdm(p)).ToList(), index, new DynamicDisk.GptDynamicDisk(index));
                    else
                        foreach (var p in gpt)
                            WriteInfo.WritePartitionInfo(p, index);
                }
                else
                {
                    // unused entries of the MBR tables have type 0
                    var mbr = layout.Cast<NativeMethods.PartitionInformationMBR>().Where(p => p.PartitionType != 0).ToList();
                    if (isDynamic)
                        WriteInfo.WriteMbrDynamicPartitionInfo(disk, mbr.Where(IsLdm).ToList(), index, new DynamicDisk.BiosDynamicDisk(index));
                    else
                    {
                        foreach (var p in mbr.Where(p => !IsExtended(p)))
                            WriteInfo.WritePartitionInfo(p, index);
                        WriteInfo.WriteMbrExtendedPartitionInfo(mbr.Where(IsExtended).ToList(), index);
                    }
                }
            }
        }

        static List<ManagementBaseObject> Query(string wmiClass)
        {
            var result = new List<ManagementBaseObject>();
            foreach (ManagementBaseObject o in new ManagementObjectSearcher(scope, "SELECT * FROM " + wmiClass).Get())
                result.Add(o);
            return result;
        }

        // the volume whose extent on the disk starts at offset
        static Win32_Volume VolumeAt(List<Win32_Volume> volumes, uint disk, long? offset)
        {
            return volumes.FirstOrDefault(v => v.VolumeExtents.Any(e => e.DiskNumber == disk && e.StartingOffset == offset));
        }

        static bool IsLdm(NativeMethods.PartitionInformation p)
        {
            var gpt = p as NativeMethods.PartitionInformationGPT;
            if (gpt != null)
                return gpt.PartitionType == LdmMetadata || gpt.PartitionType == LdmData;
            return ((NativeMethods.PartitionInformationMBR)p).PartitionType == 0x42;
        }

        static bool IsExtended(NativeMethods.PartitionInformationMBR p)
        {
            return p.PartitionType == 0x05 || p.PartitionType == 0x0F;
        }
    }
}
