/*
 * Turns vSphere type names into new empty device and backing objects, and retargets a virtual
 * machine's configuration to a chosen datastore and name. The two factory methods match a
 * type-name string exactly against a fixed list and return a fresh instance, or null when nothing
 * matches. ControlDatastoreAffinity reads the datastore name from the server, then rewrites the
 * spec's file locations and each disk's backing path under "[datastore] vmName/". It also records
 * every disk in the redisks.ibi INI file in the backup folder. The configSpec it receives is
 * changed in place.
 */
using System;

namespace ZenneTo
{
    partial class VMWVddk
    {
        /// <summary>
        /// Returns a new, default-constructed backing object whose class has exactly the name in
        /// backingType. The string match is case-sensitive. There is no default branch, so any
        /// unlisted name, or a null string, leaves t null and the caller gets null.
        /// </summary>
        internal static Object getBackingInfo(string backingType)
        {
            Object t = null;
            switch (backingType)
            {
                case "VirtualCdromAtapiBackingInfo":
                    t = new VirtualCdromAtapiBackingInfo(); break;
                case "VirtualCdromPassthroughBackingInfo":
                    t = new VirtualCdromPassthroughBackingInfo(); break;
                case "VirtualDiskRawDiskVer2BackingInfo":
                    t = new VirtualDiskRawDiskVer2BackingInfo(); break;
                case "VirtualDiskPartitionedRawDiskVer2BackingInfo":
                    t = new VirtualDiskPartitionedRawDiskVer2BackingInfo(); break;
                case "VirtualEthernetCardLegacyNetworkBackingInfo":
                    t = new VirtualEthernetCardLegacyNetworkBackingInfo(); break;
                case "VirtualEthernetCardNetworkBackingInfo":
                    t = new VirtualEthernetCardNetworkBackingInfo(); break;
                case "VirtualFloppyDeviceBackingInfo":
                    t = new VirtualFloppyDeviceBackingInfo(); break;
                case "VirtualParallelPortDeviceBackingInfo":
                    t = new VirtualParallelPortDeviceBackingInfo(); break;
                case "VirtualPCIPassthroughDeviceBackingInfo":
                    t = new VirtualPCIPassthroughDeviceBackingInfo(); break;
                case "VirtualPointingDeviceDeviceBackingInfo":
                    t = new VirtualPointingDeviceDeviceBackingInfo(); break;
                case "VirtualSCSIPassthroughDeviceBackingInfo":
                    t = new VirtualSCSIPassthroughDeviceBackingInfo(); break;
                case "VirtualSerialPortDeviceBackingInfo":
                    t = new VirtualSerialPortDeviceBackingInfo(); break;
                case "VirtualSoundCardDeviceBackingInfo":
                    t = new VirtualSoundCardDeviceBackingInfo(); break;
                case "VirtualUSBRemoteHostBackingInfo":
                    t = new VirtualUSBRemoteHostBackingInfo(); break;
                case "VirtualUSBUSBBackingInfo":
                    t = new VirtualUSBUSBBackingInfo(); break;
                case "VirtualCdromIsoBackingInfo":
                    t = new VirtualCdromIsoBackingInfo(); break;
                case "VirtualDiskFlatVer1BackingInfo":
                    t = new VirtualDiskFlatVer1BackingInfo(); break;
                case "VirtualDiskFlatVer2BackingInfo":
                    t = new VirtualDiskFlatVer2BackingInfo(); break;
                case "VirtualDiskRawDiskMappingVer1BackingInfo":
                    t = new VirtualDiskRawDiskMappingVer1BackingInfo(); break;
                case "VirtualDiskSeSparseBackingInfo":
                    t = new VirtualDiskSeSparseBackingInfo(); break;
                case "VirtualDiskSparseVer1BackingInfo":
                    t = new VirtualDiskSparseVer1BackingInfo(); break;
                case "VirtualDiskSparseVer2BackingInfo":
                    t = new VirtualDiskSparseVer2BackingInfo(); break;
                case "VirtualFloppyImageBackingInfo":
                    t = new VirtualFloppyImageBackingInfo(); break;
                case "VirtualParallelPortFileBackingInfo":
                    t = new VirtualParallelPortFileBackingInfo(); break;
                case "VirtualSerialPortFileBackingInfo":
                    t = new VirtualSerialPortFileBackingInfo(); break;
                case "VirtualDevicePipeBackingInfo":
                    t = new VirtualDevicePipeBackingInfo(); break;
                case "VirtualSerialPortPipeBackingInfo":
                    t = new VirtualSerialPortPipeBackingInfo(); break;
                case "VirtualCdromRemoteAtapiBackingInfo":
                    t = new VirtualCdromRemoteAtapiBackingInfo(); break;
                case "VirtualCdromRemotePassthroughBackingInfo":
                    t = new VirtualCdromRemotePassthroughBackingInfo(); break;
                case "VirtualFloppyRemoteDeviceBackingInfo":
                    t = new VirtualFloppyRemoteDeviceBackingInfo(); break;
                case "VirtualUSBRemoteClientBackingInfo":
                    t = new VirtualUSBRemoteClientBackingInfo(); break;
                case "VirtualDeviceURIBackingInfo":
                    t = new VirtualDeviceURIBackingInfo(); break;
                case "VirtualEthernetCardDistributedVirtualPortBackingInfo":
                    t = new VirtualEthernetCardDistributedVirtualPortBackingInfo(); break;
                case "VirtualEthernetCardOpaqueNetworkBackingInfo":
                    t = new VirtualEthernetCardOpaqueNetworkBackingInfo(); break;
                case "VirtualPCIPassthroughPluginBackingInfo":
                    t = new VirtualPCIPassthroughPluginBackingInfo(); break;
                case "VirtualPCIPassthroughVmiopBackingInfo":
                    t = new VirtualPCIPassthroughVmiopBackingInfo(); break;
                case "VirtualSerialPortThinPrintBackingInfo":
                    t = new VirtualSerialPortThinPrintBackingInfo(); break;
                case "VirtualSriovEthernetCardSriovBackingInfo":
                    t = new VirtualSriovEthernetCardSriovBackingInfo(); break;
                case "VirtualPCIPassthroughDynamicBackingInfo":
                    t = new VirtualPCIPassthroughDynamicBackingInfo(); break;
            }

            // t is still null here when no case matched, so callers must check before casting or
            // using the result.
            return t;
        }

        /// <summary>
        /// Get type Device
        /// </summary>
        /// <param name="tipo">Device type</param>
        internal static Object getDevice(string tipo)
        {
            Object t = null;

            // Same pattern as getBackingInfo, but for device classes such as controllers, NICs,
            // disks and sound cards. The name must be exact, and anything unlisted, including
            // null, falls to default and returns null.
            switch (tipo)
            {
                case "VirtualCdrom":
                    t = new VirtualCdrom(); break;
                case "VirtualFloppy":
                    t = new VirtualFloppy(); break;
                case "VirtualMachineVMIROM":
                    t = new VirtualMachineVMIROM(); break;
                case "VirtualParallelPort":
                    t = new VirtualParallelPort(); break;
                case "VirtualPCIPassthrough":
                    t = new VirtualPCIPassthrough(); break;
                case "VirtualSCSIPassthrough":
                    t = new VirtualSCSIPassthrough(); break;
                case "VirtualSerialPort":
                    t = new VirtualSerialPort(); break;
                case "VirtualEnsoniq1371":
                    t = new VirtualEnsoniq1371(); break;
                case "VirtualHdAudioCard":
                    t = new VirtualHdAudioCard(); break;
                case "VirtualSoundBlaster16":
                    t = new VirtualSoundBlaster16(); break;
                case "VirtualUSB":
                    t = new VirtualUSB(); break;
                case "VirtualDisk":
                    t = new VirtualDisk(); break;
                case "VirtualE1000":
                    t = new VirtualE1000(); break;
                case "VirtualE1000e":
                    t = new VirtualE1000e(); break;
                case "VirtualSriovEthernetCard":
                    t = new VirtualSriovEthernetCard(); break;
                case "VirtualPCNet32":
                    t = new VirtualPCNet32(); break;
                case "VirtualVmxnet":
                    t = new VirtualVmxnet(); break;
                case "VirtualVmxnet2":
                    t = new VirtualVmxnet2(); break;
                case "VirtualVmxnet3":
                    t = new VirtualVmxnet3(); break;
                case "VirtualVmxnet3Vrdma":
                    t = new VirtualVmxnet3Vrdma(); break;
                case "VirtualMachineVideoCard":
                    t = new VirtualMachineVideoCard(); break;
                case "VirtualNVMEController":
                    t = new VirtualNVMEController(); break;
                case "VirtualSATAController":
                    t = new VirtualSATAController(); break;
                case "VirtualAHCIController":
                    t = new VirtualAHCIController(); break;
                case "VirtualUSBXHCIController":
                    t = new VirtualUSBXHCIController(); break;
                case "ParaVirtualSCSIController":
                    t = new ParaVirtualSCSIController(); break;
                case "VirtualBusLogicController":
                    t = new VirtualBusLogicController(); break;
                case "VirtualLsiLogicController":
                    t = new VirtualLsiLogicController(); break;
                case "VirtualLsiLogicSASController":
                    t = new VirtualLsiLogicSASController(); break;
                case "VirtualUSBController":
                    t = new VirtualUSBController(); break;
                case "VirtualNVDIMMController":
                    t = new VirtualNVDIMMController(); break;
                default:
                    t = null; break;
            }

            return t;
        }

        /// <summary>
        /// Needs configSpec.files.vmPathName in the "[datastore] folder/file.vmx" form, a non-null
        /// deviceChange list, and a file-backed backing on every VirtualDisk in it. pathBackup is
        /// joined directly to the INI file name, so it must already end with a path separator.
        /// </summary>
        internal static void ControlDatastoreAffinity(string vmName, string pathBackup, ref VirtualMachineConfigSpec configSpec, VimService service, ServiceContent serviceContent,ManagedObjectReference dataCenterMoRef, ManagedObjectReference dataStoreMoRef, bool useunicode)
        {

            VirtualMachineFileInfo vmFilesConfig = configSpec.files;
            // Check Datastore Refrence

            DatastoreSummary dsSummary = (DatastoreSummary)VmwareAccess.GetDynamicProperty(service, serviceContent, dataStoreMoRef, "summary");

            string source_VmPathName = vmFilesConfig.vmPathName;
            // Reads the datastore name between the brackets. For "[ds1] myvm/myvm.vmx", '[' is at
            // index 0 and ']' at 4, so Substring(1, 3) gives "ds1". The length argument only lines
            // up because the bracket opens the string.
            string currentVMDatastore = source_VmPathName.Substring(source_VmPathName.IndexOf('[') + 1, source_VmPathName.IndexOf(']') - 1).Trim();
            // bn is the length of the folder segment between ']' and the first '/'. In the same
            // example, 10 - 4 - 1 = 5, so Substring(5, 5) gives " myvm", and Trim makes it "myvm".
            int bn = source_VmPathName.IndexOf('/') - source_VmPathName.IndexOf(']') - 1;
            string currentVMName = source_VmPathName.Substring(source_VmPathName.IndexOf(']') + 1, bn).Trim();

            // Paths are rewritten only when the target datastore or the VM name differs from what
            // the current .vmx path shows. Otherwise the file directories are left as they are.
            if (currentVMDatastore != dsSummary.name || vmName != currentVMName)
            {
                // Change VmPathName
                configSpec.name = vmName;
                configSpec.alternateGuestName = vmName;
                // Every relocated directory is the VM's folder on the target datastore. For
                // example, datastore "ds2" and vmName "newvm" give "[ds2] newvm/".
                string vmfilePath = "[" + dsSummary.name + "] " + vmName + "/";
                // An ftMetadataDirectory is moved only if one was set. An empty string is turned
                // into null so that no empty path is sent back.
                if (vmFilesConfig.ftMetadataDirectory != null && vmFilesConfig.ftMetadataDirectory != "")
                {
                    GlobalVar.LogController.WriteLog("ControllDatastoreAffinity Change ftMetadataDirectory :" + vmfilePath);
                    vmFilesConfig.ftMetadataDirectory = vmfilePath;
                }
                else
                    vmFilesConfig.ftMetadataDirectory = null;

                vmFilesConfig.logDirectory = vmfilePath;
                GlobalVar.LogController.WriteLog("ControllDatastoreAffinity Change logDirectory :" + vmfilePath);
                vmFilesConfig.snapshotDirectory = vmfilePath;
                GlobalVar.LogController.WriteLog("ControllDatastoreAffinity Change snapshotDirectory :" + vmfilePath);
                vmFilesConfig.suspendDirectory = vmfilePath;
                GlobalVar.LogController.WriteLog("ControllDatastoreAffinity Change suspendDirectory :" + vmfilePath);
                // The .vmx file keeps the name taken from the old path (currentVMName), while the
                // folder takes the new vmName. So "[ds1] myvm/myvm.vmx" becomes "[ds2]
                // newvm/myvm.vmx".
                vmFilesConfig.vmPathName = vmfilePath + currentVMName + ".vmx";
                
            }

            // Any earlier redisks.ibi is removed first, so the file holds only the entries written
            // in this call.
            if (System.IO.File.Exists(pathBackup + "redisks.ibi"))
            {
                System.IO.File.Delete(pathBackup + "redisks.ibi");
            }
            // Layout of the file: section "Disks" holds VMName, Count, and one entry per device
            // key that maps to a three-digit index. Each index section ("001", "002", …) holds
            // Key, Name and Path for one disk.
            IniFile iniFileDisks = new IniFile(pathBackup + "redisks.ibi", useunicode);
            iniFileDisks.IniWriteValue("Disks", "VMName", vmName);
            int i = 0;
            // Holds the disk file names already given out in this call. Two disks with the same
            // file name from different folders would clash in the single target folder, so later
            // ones get a suffix.
            System.Collections.Generic.List<string> diskNames = new System.Collections.Generic.List<string>();
            // Loop devices
            foreach (VirtualDeviceConfigSpec vmDevice in configSpec.deviceChange)
            {
                // Only VirtualDisk devices are handled. CD-ROMs, NICs, controllers and every other
                // device in deviceChange pass through unchanged.
                if (vmDevice.device as VirtualDisk != null)
                {
                    // Assumes the disk backing is file-based. A backing of another kind makes the
                    // as-cast null, and reading fileName then throws.
                    string sourcefileName = (vmDevice.device.backing as VirtualDeviceFileBackingInfo).fileName;
                    // Parsed the same way as the .vmx datastore above, so it depends on the file
                    // name starting with '['.
                    string sdiskDatastore = sourcefileName.Substring(sourcefileName.IndexOf('[') + 1, sourcefileName.IndexOf(']') - 1).Trim();

                    string sdiskFileName;
                    // The file name is taken after the last '/' when there is one. For a file at
                    // the datastore root, such as "[ds1] disk.vmdk", it is taken after ']'
                    // instead.
                    if (sourcefileName.LastIndexOf('/') > -1)
                        sdiskFileName = sourcefileName.Substring(sourcefileName.LastIndexOf('/') + 1).Trim();
                    else
                        sdiskFileName = sourcefileName.Substring(sourcefileName.IndexOf(']') + 1).Trim();

                    // Change fileName
                    string sdiskName = sdiskFileName.Substring(0, sdiskFileName.LastIndexOf('.')).Trim();
                    int diskNum = 1;
                    // Adds _1, _2, … to the base name until the result is unused. If "disk.vmdk"
                    // is already taken, the second disk becomes "disk_1.vmdk", and a third becomes
                    // "disk_2.vmdk" once "disk_1.vmdk" is in the list. A suffixed name always ends
                    // in ".vmdk", whatever the original extension was.
                    while (diskNames.Find(x => x.Equals(sdiskFileName)) != null)
                    {
                        sdiskFileName = sdiskName + "_" + diskNum.ToString("0") + ".vmdk";
                        diskNum++;
                    }
                    diskNames.Add(sdiskFileName);

                    i++;
                    // Count is rewritten on every disk, so after the loop it equals the number of
                    // VirtualDisk devices.
                    iniFileDisks.IniWriteValue("Disks", "Count", i.ToString());
                    // Maps the device key to its zero-padded index. For example, key 2000 as the
                    // first disk gives "2000=001", which links the device to section "001".
                    iniFileDisks.IniWriteValue("Disks", (vmDevice.device.key).ToString(), i.ToString("000"));
                    // The per-disk section records the name and path the disk will have after
                    // relocation, whether or not the backing is actually changed below.
                    iniFileDisks.IniWriteValue(i.ToString("000"), "Key", (vmDevice.device.key).ToString());
                    iniFileDisks.IniWriteValue(i.ToString("000"), "Name", (sdiskFileName).ToString());
                    iniFileDisks.IniWriteValue(i.ToString("000"), "Path", "[" + dsSummary.name + "] " + vmName + "/" + (sdiskFileName).ToString());

                    // The third test catches cases the first two miss. A disk already on the
                    // target datastore and under the same VM name may still need rewriting because
                    // it was renamed for a duplicate or sits in another folder.
                    if (sdiskDatastore != dsSummary.name || vmName != currentVMName || (vmDevice.device.backing as VirtualDeviceFileBackingInfo).fileName != "[" + dsSummary.name + "] " + vmName + "/" + sdiskFileName)
                    {
                        // Along with the new path, the backing's datastore reference is pointed at
                        // dataStoreMoRef, so that the name and the reference both name the target
                        // datastore.
                        GlobalVar.LogController.WriteLog("Change fileName :" + (vmDevice.device.backing as VirtualDeviceFileBackingInfo).fileName + " to [" + dsSummary.name + "] " + sdiskFileName);
                        (vmDevice.device.backing as VirtualDeviceFileBackingInfo).fileName = "[" + dsSummary.name + "] " + vmName + "/" + sdiskFileName;
                        (vmDevice.device.backing as VirtualDeviceFileBackingInfo).datastore = dataStoreMoRef;
                    }
                }
            }
            // Stores the edited file info back on the spec. Because configSpec is passed by ref,
            // the caller sees every change made above, including the disk backings changed in
            // deviceChange.
            configSpec.files = vmFilesConfig;
        }
    }
}
