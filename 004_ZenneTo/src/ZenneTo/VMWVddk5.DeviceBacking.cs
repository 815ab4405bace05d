/*
 * Turns vSphere type names into new device and backing-info objects, and rewrites a virtual
 * machine's configuration spec so that its files and disks point at one target datastore and
 * folder. The two factory methods each map an exact, case-sensitive type name to a newly
 * constructed instance. Each returns null for any name it does not list, so callers must check the
 * result. ControlDatastoreAffinity reads the target datastore's summary and compares it with the
 * datastore and folder parsed from the spec's current paths. When they differ, it redirects the
 * directories, the .vmx path and the disk backings. It also records every disk in a redisks.ibi
 * INI file under the backup path, giving each disk a three-digit index that serves as its own
 * section name.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Web.Services.Protocols;
namespace ZenneTo
{
    partial class VMWVddk5
    {

        /// <summary>
        /// Returns a new backing-info object whose class name matches backingType exactly. The
        /// result is typed dynamic, so the caller can set type-specific properties without casting.
        /// </summary>
        internal static dynamic getBackingInfo(string backingType)
        {
            // The switch has no default branch, so this stays null when backingType matches no
            // case, and an unknown or null name yields null instead of an exception.
            dynamic data = null;

            switch (backingType)
            {
                case "VirtualCdromAtapiBackingInfo":
                    data = new VirtualCdromAtapiBackingInfo();
                    break;
                case "VirtualCdromPassthroughBackingInfo":
                    data = new VirtualCdromPassthroughBackingInfo();
                    break;
                case "VirtualDiskRawDiskVer2BackingInfo":
                    data = new VirtualDiskRawDiskVer2BackingInfo();
                    break;
                case "VirtualDiskPartitionedRawDiskVer2BackingInfo":
                    data = new VirtualDiskPartitionedRawDiskVer2BackingInfo();
                    break;
                case "VirtualEthernetCardLegacyNetworkBackingInfo":
                    data = new VirtualEthernetCardLegacyNetworkBackingInfo();
                    break;
                case "VirtualEthernetCardNetworkBackingInfo":
                    data = new VirtualEthernetCardNetworkBackingInfo();
                    break;
                case "VirtualFloppyDeviceBackingInfo":
                    data = new VirtualFloppyDeviceBackingInfo();
                    break;
                case "VirtualParallelPortDeviceBackingInfo":
                    data = new VirtualParallelPortDeviceBackingInfo();
                    break;
                case "VirtualPCIPassthroughDeviceBackingInfo":
                    data = new VirtualPCIPassthroughDeviceBackingInfo();
                    break;
                case "VirtualPointingDeviceDeviceBackingInfo":
                    data = new VirtualPointingDeviceDeviceBackingInfo();
                    break;
                case "VirtualSCSIPassthroughDeviceBackingInfo":
                    data = new VirtualSCSIPassthroughDeviceBackingInfo();
                    break;
                case "VirtualSerialPortDeviceBackingInfo":
                    data = new VirtualSerialPortDeviceBackingInfo();
                    break;
                case "VirtualSoundCardDeviceBackingInfo":
                    data = new VirtualSoundCardDeviceBackingInfo();
                    break;
                case "VirtualUSBRemoteHostBackingInfo":
                    data = new VirtualUSBRemoteHostBackingInfo();
                    break;
                case "VirtualUSBUSBBackingInfo":
                    data = new VirtualUSBUSBBackingInfo();
                    break;
                case "VirtualCdromIsoBackingInfo":
                    data = new VirtualCdromIsoBackingInfo();
                    break;
                case "VirtualDiskFlatVer1BackingInfo":
                    data = new VirtualDiskFlatVer1BackingInfo();
                    break;
                case "VirtualDiskFlatVer2BackingInfo":
                    data = new VirtualDiskFlatVer2BackingInfo();
                    break;
                case "VirtualDiskRawDiskMappingVer1BackingInfo":
                    data = new VirtualDiskRawDiskMappingVer1BackingInfo();
                    break;
                case "VirtualDiskSeSparseBackingInfo":
                    data = new VirtualDiskSeSparseBackingInfo();
                    break;
                case "VirtualDiskSparseVer1BackingInfo":
                    data = new VirtualDiskSparseVer1BackingInfo();
                    break;
                case "VirtualDiskSparseVer2BackingInfo":
                    data = new VirtualDiskSparseVer2BackingInfo();
                    break;
                case "VirtualFloppyImageBackingInfo":
                    data = new VirtualFloppyImageBackingInfo();
                    break;
                case "VirtualParallelPortFileBackingInfo":
                    data = new VirtualParallelPortFileBackingInfo();
                    break;
                case "VirtualSerialPortFileBackingInfo":
                    data = new VirtualSerialPortFileBackingInfo();
                    break;
                case "VirtualDevicePipeBackingInfo":
                    data = new VirtualDevicePipeBackingInfo();
                    break;
                case "VirtualSerialPortPipeBackingInfo":
                    data = new VirtualSerialPortPipeBackingInfo();
                    break;
                case "VirtualCdromRemoteAtapiBackingInfo":
                    data = new VirtualCdromRemoteAtapiBackingInfo();
                    break;
                case "VirtualCdromRemotePassthroughBackingInfo":
                    data = new VirtualCdromRemotePassthroughBackingInfo();
                    break;
                case "VirtualFloppyRemoteDeviceBackingInfo":
                    data = new VirtualFloppyRemoteDeviceBackingInfo();
                    break;
                case "VirtualUSBRemoteClientBackingInfo":
                    data = new VirtualUSBRemoteClientBackingInfo();
                    break;
                case "VirtualDeviceURIBackingInfo":
                    data = new VirtualDeviceURIBackingInfo();
                    break;
                case "VirtualEthernetCardDistributedVirtualPortBackingInfo":
                    data = new VirtualEthernetCardDistributedVirtualPortBackingInfo();
                    break;
                case "VirtualEthernetCardOpaqueNetworkBackingInfo":
                    data = new VirtualEthernetCardOpaqueNetworkBackingInfo();
                    break;
                case "VirtualPCIPassthroughPluginBackingInfo":
                    data = new VirtualPCIPassthroughPluginBackingInfo();
                    break;
                case "VirtualPCIPassthroughVmiopBackingInfo":
                    data = new VirtualPCIPassthroughVmiopBackingInfo();
                    break;
                case "VirtualSerialPortThinPrintBackingInfo":
                    data = new VirtualSerialPortThinPrintBackingInfo();
                    break;
                case "VirtualSriovEthernetCardSriovBackingInfo":
                    data = new VirtualSriovEthernetCardSriovBackingInfo();
                    break;
            }
            return data;
        }

        /// <summary>
        /// Device counterpart of getBackingInfo: builds a freshly constructed device of the named
        /// type for the caller to configure, with the same exact-name matching rule.
        /// </summary>
        internal static dynamic getDevice(string tipo)
        {
            dynamic data = null;

            switch (tipo)
            {
                case "VirtualCdrom":
                    data = new VirtualCdrom();
                    break;
                case "VirtualFloppy":
                    data = new VirtualFloppy();
                    break;
                case "VirtualMachineVMIROM":
                    data = new VirtualMachineVMIROM();
                    break;
                case "VirtualParallelPort":
                    data = new VirtualParallelPort();
                    break;
                case "VirtualPCIPassthrough":
                    data = new VirtualPCIPassthrough();
                    break;
                case "VirtualSCSIPassthrough":
                    data = new VirtualSCSIPassthrough();
                    break;
                case "VirtualSerialPort":
                    data = new VirtualSerialPort();
                    break;
                case "VirtualEnsoniq1371":
                    data = new VirtualEnsoniq1371();
                    break;
                case "VirtualHdAudioCard":
                    data = new VirtualHdAudioCard();
                    break;
                case "VirtualSoundBlaster16":
                    data = new VirtualSoundBlaster16();
                    break;
                case "VirtualUSB":
                    data = new VirtualUSB();
                    break;
                case "VirtualDisk":
                    data = new VirtualDisk();
                    break;
                case "VirtualE1000":
                    data = new VirtualE1000();
                    break;
                case "VirtualE1000e":
                    data = new VirtualE1000e();
                    break;
                case "VirtualSriovEthernetCard":
                    data = new VirtualSriovEthernetCard();
                    break;
                case "VirtualPCNet32":
                    data = new VirtualPCNet32();
                    break;
                case "VirtualVmxnet":
                    data = new VirtualVmxnet();
                    break;
                case "VirtualVmxnet2":
                    data = new VirtualVmxnet2();
                    break;
                case "VirtualVmxnet3":
                    data = new VirtualVmxnet3();
                    break;
                case "VirtualVmxnet3Vrdma":
                    data = new VirtualVmxnet3Vrdma();
                    break;
                case "VirtualMachineVideoCard":
                    data = new VirtualMachineVideoCard();
                    break;
                case "VirtualNVMEController":
                    data = new VirtualNVMEController();
                    break;
                case "VirtualSATAController":
                    data = new VirtualSATAController();
                    break;
                case "VirtualAHCIController":
                    data = new VirtualAHCIController();
                    break;
                case "VirtualUSBXHCIController":
                    data = new VirtualUSBXHCIController();
                    break;
                case "ParaVirtualSCSIController":
                    data = new ParaVirtualSCSIController();
                    break;
                case "VirtualBusLogicController":
                    data = new VirtualBusLogicController();
                    break;
                case "VirtualLsiLogicController":
                    data = new VirtualLsiLogicController();
                    break;
                case "VirtualLsiLogicSASController":
                    data = new VirtualLsiLogicSASController();
                    break;
                case "VirtualUSBController":
                    data = new VirtualUSBController();
                    break;
                // Unlisted names, including null, return null, and callers must handle that before
                // using the dynamic result.
                default:
                    data = null;
                    break;
            }
            return data;
        }
        /// <summary>
        /// Mutates configSpec in place. It expects configSpec.files and configSpec.deviceChange to
        /// be set, and every path in the form "[datastore] folder/file". The datastore name comes
        /// from dataStoreMoRef's summary, and every rewritten path has the form "[that name]
        /// vmName/file". Disk entries are processed in deviceChange order, which fixes their INI
        /// indexes.
        /// </summary>
        internal static void ControlDatastoreAffinity(string vmName, string pathBackup, ref VirtualMachineConfigSpec configSpec, VimService service, ServiceContent serviceContent, ManagedObjectReference dataCenterMoRef, ManagedObjectReference dataStoreMoRef)
        {

           
            //controll VMX and logs
            VirtualMachineFileInfo vFiles = configSpec.files;

            // The summary's name is the datastore name that every rewritten path below is built
            // from.
            DatastoreSummary target = (DatastoreSummary)VmwareAccess.GetDynamicProperty(service, serviceContent, dataStoreMoRef, "summary");

            string tempFN = vFiles.vmPathName;


            // Worked example for "[ds1] vm/vm.vmx": '[' at index 0 and ']' at index 4 give
            // Substring(1, 3) = "ds1". The length formula only fits when '[' is the first
            // character.
            string datastoreName = tempFN.Substring(tempFN.IndexOf('[') + 1, tempFN.IndexOf(']') - 1).Trim();

            // This is the folder length between ']' and the first '/'. For the same path, 8 - 4 -
            // 1 = 3, so the next line takes " vm" and trims it to "vm". A path with no '/' gives a
            // negative length, and Substring then throws.
            int nameLength = tempFN.IndexOf('/') - tempFN.IndexOf(']') - 1;

            string vmName_ = tempFN.Substring(tempFN.IndexOf(']') + 1, nameLength).Trim();

           

            // Directories are redirected only when the datastore or the folder name differs from
            // the target. When both already match, the spec's file paths are left as they are.
            if (datastoreName != target.name || vmName != vmName_)
            {
                //name = nombre de la VM dentro del viCenter
                configSpec.name = vmName;
                configSpec.alternateGuestName = vmName;

                // For target "ds2" and vmName "web01", this gives "[ds2] web01/", the folder that
                // every VM file below is moved into.
                string newBasePath = "[" + target.name + "] " + vmName + "/";

                // An existing ftMetadataDirectory moves with the rest. An empty string is turned
                // into null, so no empty path stays in the spec.
                if (vFiles.ftMetadataDirectory != null && vFiles.ftMetadataDirectory != "")
                {
                    GlobalVar.LogController.WriteLog("Change ftMetadataDirectory :" + newBasePath);
                    vFiles.ftMetadataDirectory = newBasePath;
                }
                else
                {
                    vFiles.ftMetadataDirectory = null;
                }
                vFiles.logDirectory = newBasePath;
                GlobalVar.LogController.WriteLog("Change logDirectory :" + newBasePath);
                vFiles.snapshotDirectory = newBasePath;
                GlobalVar.LogController.WriteLog("Change snapshotDirectory :" + newBasePath);
                vFiles.suspendDirectory = newBasePath;
                GlobalVar.LogController.WriteLog("Change suspendDirectory :" + newBasePath);
                // The .vmx file keeps the name parsed from the old path. With the old folder "vm",
                // the result is "[ds2] web01/vm.vmx".
                vFiles.vmPathName = newBasePath + vmName_ + ".vmx";
            }

            // pathBackup is joined by plain concatenation, so it needs a trailing separator for
            // the file to land inside that folder.
            IniFile myIni = new IniFile(pathBackup + "redisks.ibi", false);
                myIni.IniWriteValue("Disks", "VMName", vmName);

                // DiskCount numbers disks from 1 in the order they appear in deviceChange.
                // diskNames holds the file names already used, so duplicates can be renamed.
                int DiskCount = 0;
                List<string> diskNames = new List<string>();
            
            //controll DISK
            foreach (VirtualDeviceConfigSpec vDisk in configSpec.deviceChange)
            {
                // Only VirtualDisk entries are touched, and other device changes pass through
                // unchanged. The backing must be file-based, otherwise the as-cast gives null and
                // reading fileName throws.
                if (vDisk.device is VirtualDisk)
                {
                    string tempfile = (vDisk.device.backing as VirtualDeviceFileBackingInfo).fileName;
                    string diskFileName;
                    // Parsed the same way as the .vmx path, so it also assumes the name starts
                    // with '['.
                    string datastoreName_ = tempfile.Substring(tempfile.IndexOf('[') + 1, tempfile.IndexOf(']') - 1).Trim();
                    // Keeps only the file name. That is the part after the last '/', or after ']'
                    // for a disk at the datastore root such as "[ds1] disk.vmdk".
                    if (tempfile.LastIndexOf('/') > -1)
                    {
                        diskFileName = tempfile.Substring(tempfile.LastIndexOf('/') + 1).Trim();
                    }
                    else
                    {
                        diskFileName = tempfile.Substring(tempfile.IndexOf(']') + 1).Trim();
                    }

                    //controll to the same Name AND the correct path
                    string test = diskFileName.Substring(0, diskFileName.LastIndexOf('.')).Trim();
                    // The base name used for suffixes drops the extension, so the file name must
                    // contain a '.'. The suffix counter restarts at 1 for each disk.
                    int testCount = 1;
                    // Renames while the name is already taken, with case-sensitive matching. A
                    // second "data.vmdk" becomes "data_1.vmdk", and a third becomes "data_2.vmdk".
                    // Renamed files always end in .vmdk.
                    while (diskNames.Find(delegate (string x) { return x.Equals(diskFileName); }) != null)
                    {
                        diskFileName = test + "_" + testCount.ToString("0") + ".vmdk";
                        testCount++;
                    }
                    // Recording the final name makes every later disk avoid it as well.
                    diskNames.Add(diskFileName);
                    DiskCount++;
                  


                    // Count is rewritten for every disk, so after the loop it holds the total
                    // number of disks.
                    myIni.IniWriteValue("Disks", "Count", DiskCount.ToString());
                    // Maps the device key to the disk's three-digit index. The first disk gets
                    // "001", and section "001" then holds that disk's key, file name and target
                    // path.
                    myIni.IniWriteValue("Disks", vDisk.device.key.ToString(), DiskCount.ToString("000"));

                    myIni.IniWriteValue(DiskCount.ToString("000"), "Key", vDisk.device.key.ToString());
                    myIni.IniWriteValue(DiskCount.ToString("000"), "Name", diskFileName);
                    // The recorded Path is always the target location, even for a disk whose
                    // backing is left unchanged below.
                    myIni.IniWriteValue(DiskCount.ToString("000"), "Path", "[" + target.name + "] " + vmName + "/" + diskFileName);
                   

                    // The third test also catches disks that are already in the right datastore
                    // and folder but whose name was changed by the duplicate check, or whose path
                    // differs in spacing or subfolder.
                    if (datastoreName_ != target.name || vmName != vmName_ || tempfile != "[" + target.name + "] " + vmName + "/" + diskFileName)
                    {

                    // The backing's fileName and datastore reference are both pointed at the
                    // target, so the path and the datastore object agree.
                    GlobalVar.LogController.WriteLog("Change fileName :" + (vDisk.device.backing as VirtualDeviceFileBackingInfo).fileName + " to ["+target.name+"] " + diskFileName);
                    (vDisk.device.backing as VirtualDeviceFileBackingInfo).fileName = "[" + target.name + "] " + vmName + "/" + diskFileName;
                    (vDisk.device.backing as VirtualDeviceFileBackingInfo).datastore = dataStoreMoRef;
                    }
                }
            }

            // Stores the updated file info back on the spec, which the caller holds by ref.
            configSpec.files = vFiles;
        }


    }
}
