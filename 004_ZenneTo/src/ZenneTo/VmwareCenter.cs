/*
 * Reads a VMware inventory over the web service and writes it out as section/key/value records
 * through GlobalVar.LogController. There are two entry points, getDatastores and getInventory, and
 * both follow the same sequence: reset the abort file, build the "/sdk" URL from the command-line
 * parameters, connect, have VmwareAccess fill a shared GlobalVar collection, print that
 * collection, then disconnect. getDatastores fills GlobalVar._DataCenterInfos and prints it with
 * writeHostInventoryTree as datacenter, host, datastore and VM. getInventory fills
 * GlobalVar._Datacenters and prints it with WriteComputeResourceInventoryTree as datacenter,
 * compute resource, then its hosts and datastores and their VMs. Section names are pipe-joined
 * paths, and item keys are numbered from 1.
 */
using System;
using static ZenneTo.GlobalVar;

namespace ZenneTo {
    /// <summary>
    /// Holds only static members and keeps no state of its own; all inventory data comes from
    /// GlobalVar fields that VmwareAccess fills before the print methods run.
    /// </summary>
    class VmwareCenter {

        /// <summary>
        /// Called first by both entry points, so an abort marker left by an earlier run is cleared
        /// before a new connection starts.
        /// </summary>
        internal static void InitializeRun() {
            AbortManager.ResetAbortFile();
        }

        /// <summary>
        /// Prints GlobalVar._Datacenters, so it only has data after
        /// VmwareAccess.getFullInventoryFromService2 has run. Each level's section is the parent
        /// section plus the item name. For datacenter "DC-A", compute resource "CL1", host "esx1"
        /// and datastore "ds1", the sections are "DC-A", "DC-A|CL1", "DC-A|CL1:esx1" and
        /// "DC-A|CL1|ds1". Counters start at 1 and advance after each item.
        /// </summary>
        internal static void WriteComputeResourceInventoryTree() {
            // A null list writes a single "Count" of "0" in the else branch. An empty list writes
            // "Count" "0" from its Count and no DC keys.
            if (GlobalVar._Datacenters != null) {
                GlobalVar.LogController.WriteInfo("DATACENTERS", "Count", GlobalVar._Datacenters.Count.ToString());
                // Numbers datacenters for the "DC<n>" keys in the "DataCenters" section. The count
                // line above uses the upper-case "DATACENTERS" section.
                int dc = 1;
                foreach (MyDatacenter _dc in GlobalVar._Datacenters) {
                    GlobalVar.LogController.WriteInfo("DataCenters", "DC" + dc.ToString(), _dc._name);
                    dc++;
                    // In this method "HostsCount" carries the number of compute resources in the
                    // datacenter, and the "HO<n>" keys in the datacenter section name those
                    // compute resources, not individual hosts.
                    GlobalVar.LogController.WriteInfo(_dc._name, "HostsCount", _dc._computerResource.Count.ToString());
                    int cmpr = 1;
                    foreach (MyComputerResource _cmpr in _dc._computerResource) {
                        GlobalVar.LogController.WriteInfo(_dc._name, "HO" + cmpr.ToString(), _cmpr._name);
                        // Cluster and capacity figures come from the compute resource's own
                        // summary, so they are printed once per resource, before its member hosts.
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "Cluster", _cmpr._cluster.ToString());
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "NumHosts", _cmpr._summary.numHosts.ToString());
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "TotalCpu", _cmpr._summary.totalCpu.ToString());
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "NumCpuCores", _cmpr._summary.numCpuCores.ToString());
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "NumCpuThreads", _cmpr._summary.numCpuThreads.ToString());
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "TotalMemory", _cmpr._summary.totalMemory.ToString());
                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "OverallStatus", _cmpr._summary.overallStatus.ToString());

                        // Restarts at 1 for each compute resource. "HO<n>" keys written in the
                        // "datacenter|resource" section name the member hosts, unlike the "HO<n>"
                        // keys in the datacenter section.
                        int cro = 1;
                        foreach (MyHostInfo crohost in _cmpr._hosts) {
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "HO" + cro.ToString(), crohost._name);
                            // Writes one "IP<n>" entry per element of _ip. The host section joins
                            // the resource and host names with a colon, so host paths look like
                            // "DC-A|CL1:esx1", while datastore paths use a pipe.
                            for (int i = 0; i < crohost._ip.Length; i++) {
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "IP" + (i + 1).ToString(), crohost._ip[i].ipAddress);
                            }
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "PowerState", crohost._runtimeInfo.powerState.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "ConnectionState", crohost._runtimeInfo.connectionState.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "OveralStatus", crohost._status.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "CPUModel", crohost._hardwareInfo.cpuModel.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "CPUMhz", crohost._hardwareInfo.cpuMhz.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "MemorySize", crohost._hardwareInfo.memorySize.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "HWVendor", crohost._hardwareInfo.vendor.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "OSType", crohost._configSummary.product.osType);
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "APIType", crohost._configSummary.product.apiType.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "APIVersion", crohost._configSummary.product.apiVersion.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "ProductFullName", crohost._configSummary.product.fullName.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "ProductVendor", crohost._configSummary.product.vendor.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "ProductLineId", crohost._configSummary.product.productLineId.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "ProductVersion", crohost._configSummary.product.version.ToString());
                            // When _configInfo is null the service check is skipped and no service
                            // line appears for that host.
                            if (crohost._configInfo != null) {
                                foreach (HostService serv in crohost._configInfo.service.service) {
                                    // Only the service whose key is "TSM-SSH" is reported. Its key
                                    // becomes part of the item name ("service:TSM-SSH"), and the
                                    // value is its running flag as text.
                                    if (serv.key == "TSM-SSH") {
                                        GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + ":" + crohost._name, "service:" + serv.key, serv.running.ToString());
                                    }
                                }
                            }
                            cro++;
                        }

                        // Datastores are listed per compute resource, after all of its hosts, so a
                        // datastore shared by several hosts appears once under the resource.
                        int dsc = 1;
                        foreach (MyDataStoreInfo dsh in _cmpr._Datastores) {
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name, "DS" + dsc.ToString(), dsh._name);
                            // Capacity and free space are printed as the raw numbers held in the
                            // datastore summary, with no unit conversion.
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name, "Capacity", dsh._dataStoreSummary.capacity.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name, "FreeSpace", dsh._dataStoreSummary.freeSpace.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name, "Type", dsh._dataStoreSummary.type.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name, "Accessible", dsh._dataStoreSummary.accessible.ToString());
                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name, "VMCount", dsh._virtualMachineInfo.Count.ToString());
                            // Hands the datastore's section path and its folder list to
                            // Utilities.PrintDatastoreTreeFolder, so whatever that writes sits
                            // under the same "datacenter|resource|datastore" prefix.
                            Utilities.PrintDatastoreTreeFolder(_dc._name + "|" + _cmpr._name + "|" + dsh._name, dsh._dataStoreFolders);
                            int dvmc = 1; //vm counter
                            foreach (MyVirtualMachineInfo dvm in dsh._virtualMachineInfo) {
                                // The VM's configured name both becomes the "VM<n>" value and
                                // extends the section path. Two VMs with the same name on one
                                // datastore would therefore share one section path.
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name, "VM" + dvmc.ToString(), dvm._virtualMachineConfigInfo.name.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "PowerState", dvm._summary.runtime.powerState.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "Version", dvm._virtualMachineConfigInfo.version);
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "DiskCount", dvm._summary.config.numVirtualDisks.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "Memory", dvm._virtualMachineConfigInfo.hardware.memoryMB.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "CPU", dvm._virtualMachineConfigInfo.hardware.numCPU.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "OS", dvm._summary.config.guestFullName);
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "MoRef", dvm._virtualMachineMoRef);
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "ChangeTrackingSupported", dvm._capability.changeTrackingSupported.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "ChangeTrackingEnabled", dvm._virtualMachineConfigInfo.changeTrackingEnabled.ToString());
                                GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "HasSnapshot", dvm._hasSnapshot.ToString());

                                // Reading the guest IP can throw, for example a
                                // NullReferenceException when the address is null. The empty catch
                                // then drops the "IpAddress" entry for that VM and carries on with
                                // the next field.
                                try {
                                    GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "IpAddress", dvm._summary.guest.ipAddress.ToString());
                                } catch { }
                                // Unlike the IP entry, a failure here is not silent: if reading
                                // the guest tools version throws, "ToolsVersion" is still written,
                                // with the value "None".
                                try {
                                    GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "ToolsVersion", dvm._guestinfo.toolsVersion);
                                } catch {
                                    GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "ToolsVersion", "None");
                                }
                                // Counts only disks that get written, so other devices in the
                                // hardware list, such as controllers or NICs, never use up a
                                // "DISK<n>" number.
                                int did = 1;
                                foreach (VirtualDevice devd in dvm._virtualMachineConfigInfo.hardware.device) {
                                    if (devd is VirtualDisk) {
                                        string mode = "";
                                        string file = "";
                                        // unitn holds the disk's device key as text and is the
                                        // first field of the DISK value.
                                        string unitn = ((VirtualDisk)devd).key.ToString();
                                        // capKB is the configured disk size. spkb stays 0 unless
                                        // one of the sparse backings below supplies a used-space
                                        // figure.
                                        long capKB = ((VirtualDisk)devd).capacityInKB;
                                        long spkb = 0;

                                        // The file name is taken for any file-backed disk. The
                                        // disk mode is filled only by the backing subtypes tested
                                        // below, so a file backing of another kind leaves mode as
                                        // "". A disk with no file backing keeps both file and mode
                                        // empty.
                                        if (devd.backing is VirtualDeviceFileBackingInfo) {
                                            file = ((VirtualDeviceFileBackingInfo)devd.backing).fileName;
                                            if (devd.backing is VirtualDiskFlatVer1BackingInfo) {
                                                mode = ((VirtualDiskFlatVer1BackingInfo)devd.backing).diskMode;
                                            }
                                            if (devd.backing is VirtualDiskFlatVer2BackingInfo) {
                                                mode = ((VirtualDiskFlatVer2BackingInfo)devd.backing).diskMode;
                                            }
                                            if (devd.backing is VirtualDiskRawDiskMappingVer1BackingInfo) {
                                                mode = ((VirtualDiskRawDiskMappingVer1BackingInfo)devd.backing).diskMode;
                                            }
                                            if (devd.backing is VirtualDiskSeSparseBackingInfo) {
                                                mode = ((VirtualDiskSeSparseBackingInfo)devd.backing).diskMode;
                                            }
                                            // Only the sparse backings, version 1 and version 2,
                                            // report space used, so flat, raw-mapping and SE
                                            // sparse disks always print 0 as the last field.
                                            if (devd.backing is VirtualDiskSparseVer1BackingInfo) {
                                                mode = ((VirtualDiskSparseVer1BackingInfo)devd.backing).diskMode;
                                                spkb = ((VirtualDiskSparseVer1BackingInfo)devd.backing).spaceUsedInKB;
                                            }
                                            if (devd.backing is VirtualDiskSparseVer2BackingInfo) {
                                                mode = ((VirtualDiskSparseVer2BackingInfo)devd.backing).diskMode;
                                                spkb = ((VirtualDiskSparseVer2BackingInfo)devd.backing).spaceUsedInKB;
                                            }
                                        }
                                        // Writes five pipe-joined fields: key, file, mode,
                                        // capacity in KB and used KB. A flat disk with key 2000
                                        // might print "2000|[ds1]
                                        // vm1/vm1.vmdk|persistent|41943040|0". The counter
                                        // advances only after a disk is written.
                                        if (unitn != "") {
                                            GlobalVar.LogController.WriteInfo(_dc._name + "|" + _cmpr._name + "|" + dsh._name + "|" + dvm._virtualMachineConfigInfo.name, "DISK" + did.ToString(), unitn + "|" + file + "|" + mode + "|" + capKB.ToString() + "|" + spkb.ToString());
                                            did++;
                                        }
                                    }
                                }
                                // Advances the VM number only after that VM's disks are printed,
                                // so each VM's DISK keys are complete before the next "VM<n>" key
                                // appears.
                                dvmc++;
                            }
                            dsc++;
                        }
                        cmpr++;
                    }
                }
            } else {
                // Keeps the "DATACENTERS"/"Count" key present even when no inventory was loaded,
                // so readers of the output always find a count.
                GlobalVar.LogController.WriteInfo("DATACENTERS", "Count", "0");
            }
        }

        /// <summary>
        /// Prints GlobalVar._DataCenterInfos, which VmwareAccess.getDataStoresFromService fills, as
        /// datacenter, host, datastore, VM. It uses index loops and writes i + 1 as the key number.
        /// Compared with WriteComputeResourceInventoryTree, it has no compute-resource level, host
        /// sections use "datacenter|host" with a pipe, and no folder tree or SSH service is
        /// printed. Each VM also lacks the Version, IpAddress and ToolsVersion entries.
        /// </summary>
        internal static void writeHostInventoryTree() {
            if (GlobalVar._DataCenterInfos != null) {
                GlobalVar.LogController.WriteInfo("DATACENTERS", "Count", GlobalVar._DataCenterInfos.Count.ToString());
                for (int dc = 0; dc < GlobalVar._DataCenterInfos.Count; dc++) {
                    GlobalVar.LogController.WriteInfo("DATACENTERS", "DC" + (dc + 1).ToString(), GlobalVar._DataCenterInfos[dc]._name);
                    // Here "HostsCount" and the "HO<n>" keys do refer to hosts, since hosts hang
                    // directly under the datacenter in this collection.
                    GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name, "HostsCount", GlobalVar._DataCenterInfos[dc]._hosts.Count.ToString());
                    for (int ho = 0; ho < GlobalVar._DataCenterInfos[dc]._hosts.Count; ho++) {
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name, "HO" + (ho + 1).ToString(), GlobalVar._DataCenterInfos[dc]._hosts[ho]._name);
                        // Same "IP<n>" numbering as the other printer, but written to the
                        // "datacenter|host" section.
                        for (int i = 0; i < GlobalVar._DataCenterInfos[dc]._hosts[ho]._ip.Length; i++) {
                            GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "IP" + (i + 1).ToString(), GlobalVar._DataCenterInfos[dc]._hosts[ho]._ip[i].ipAddress);
                        }
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "PowerState", GlobalVar._DataCenterInfos[dc]._hosts[ho]._runtimeInfo.powerState.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "ConnectionState", GlobalVar._DataCenterInfos[dc]._hosts[ho]._runtimeInfo.connectionState.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "OveralStatus", GlobalVar._DataCenterInfos[dc]._hosts[ho]._status.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "CPUModel", GlobalVar._DataCenterInfos[dc]._hosts[ho]._hardwareInfo.cpuModel.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "CPUMhz", GlobalVar._DataCenterInfos[dc]._hosts[ho]._hardwareInfo.cpuMhz.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "MemorySize", GlobalVar._DataCenterInfos[dc]._hosts[ho]._hardwareInfo.memorySize.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "HWVendor", GlobalVar._DataCenterInfos[dc]._hosts[ho]._hardwareInfo.vendor.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "OSType", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.osType);
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "APIType", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.apiType.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "APIVersion", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.apiVersion.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "ProductFullName", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.fullName.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "ProductVendor", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.vendor.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "ProductLineId", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.productLineId.ToString());
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "ProductVersion", GlobalVar._DataCenterInfos[dc]._hosts[ho]._configSummary.product.version.ToString());

                        // Datastores are listed per host. A datastore mounted on several hosts is
                        // printed once under each of them, with its VMs repeated.
                        GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "DataStoresCount", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores.Count.ToString());
                        for (int ds = 0; ds < GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores.Count; ds++) {
                            GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name, "DS" + (ds + 1).ToString(), GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name);
                            // Only capacity, free space and VM count are printed per datastore;
                            // type and accessibility are not.
                            GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name, "Capacity", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._dataStoreSummary.capacity.ToString());
                            GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name, "FreeSpace", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._dataStoreSummary.freeSpace.ToString());
                            GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name, "VMCount", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo.Count.ToString());
                            // VM entries go under "datacenter|host|datastore|vmname" and follow
                            // the same key names as the other printer for the fields both share.
                            for (int vm = 0; vm < GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo.Count; vm++) {
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name, "VM" + (vm + 1).ToString(), GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "PowerState", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._summary.runtime.powerState.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "DiskCount", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._summary.config.numVirtualDisks.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "Memory", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.hardware.memoryMB.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "CPU", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.hardware.numCPU.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "OS", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._summary.config.guestFullName);
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "MoRef", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineMoRef);
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "ChangeTrackingSupported", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._capability.changeTrackingSupported.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "ChangeTrackingEnabled", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.changeTrackingEnabled.ToString());
                                GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "HasSnapshot", GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._hasSnapshot.ToString());

                                // Starts at 0 and is incremented before each write, so the first
                                // disk is still "DISK1", matching the other printer's numbering.
                                int d = 0;
                                // Copies the device array reference into a short local so the loop
                                // can index it without repeating the long lookup chain.
                                VirtualDevice[] dd = GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.hardware.device;
                                for (int i = 0; i < dd.Length; i++) {
                                    if (dd[i] is VirtualDisk) {
                                        string mode = "";
                                        string file = "";
                                        string unitn = ((VirtualDisk)dd[i]).key.ToString();
                                        long capKB = ((VirtualDisk)dd[i]).capacityInKB;
                                        long spkb = 0;

                                        // Same backing decoding as in
                                        // WriteComputeResourceInventoryTree: file name for any
                                        // file backing, disk mode from the listed subtypes, and
                                        // used KB only from the two sparse versions.
                                        if (dd[i].backing is VirtualDeviceFileBackingInfo) {
                                            file = ((VirtualDeviceFileBackingInfo)dd[i].backing).fileName;
                                            if (dd[i].backing is VirtualDiskFlatVer1BackingInfo) {
                                                mode = ((VirtualDiskFlatVer1BackingInfo)dd[i].backing).diskMode;
                                            }
                                            if (dd[i].backing is VirtualDiskFlatVer2BackingInfo) {
                                                mode = ((VirtualDiskFlatVer2BackingInfo)dd[i].backing).diskMode;
                                            }
                                            if (dd[i].backing is VirtualDiskRawDiskMappingVer1BackingInfo) {
                                                mode = ((VirtualDiskRawDiskMappingVer1BackingInfo)dd[i].backing).diskMode;
                                            }
                                            if (dd[i].backing is VirtualDiskSeSparseBackingInfo) {
                                                mode = ((VirtualDiskSeSparseBackingInfo)dd[i].backing).diskMode;
                                            }
                                            if (dd[i].backing is VirtualDiskSparseVer1BackingInfo) {
                                                mode = ((VirtualDiskSparseVer1BackingInfo)dd[i].backing).diskMode;
                                                spkb = ((VirtualDiskSparseVer1BackingInfo)dd[i].backing).spaceUsedInKB;
                                            }
                                            if (dd[i].backing is VirtualDiskSparseVer2BackingInfo) {
                                                mode = ((VirtualDiskSparseVer2BackingInfo)dd[i].backing).diskMode;
                                                spkb = ((VirtualDiskSparseVer2BackingInfo)dd[i].backing).spaceUsedInKB;
                                            }
                                        }
                                        // The counter is bumped only when a disk line is written,
                                        // so DISK numbers stay consecutive even when other devices
                                        // sit between disks.
                                        if (unitn != "") {
                                            d++;
                                            GlobalVar.LogController.WriteInfo(GlobalVar._DataCenterInfos[dc]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._name + "|" + GlobalVar._DataCenterInfos[dc]._hosts[ho]._Datastores[ds]._virtualMachineInfo[vm]._virtualMachineConfigInfo.name, "DISK" + d.ToString()
                                                    , unitn + "|" + file + "|" + mode + "|" + capKB.ToString() + "|" + spkb.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } else {
                // Writes the same zero count as the other printer when _DataCenterInfos is null.
                GlobalVar.LogController.WriteInfo("DATACENTERS", "Count", "0");
            }
        }

        /// <summary>
        /// Entry point for the host/datastore listing. It connects, has
        /// VmwareAccess.getDataStoresFromService fill GlobalVar._DataCenterInfos, and prints it
        /// with writeHostInventoryTree. Results and failures are reported through LogController
        /// rather than returned.
        /// </summary>
        internal static void getDatastores() {
            try {
                // Must run before connecting so a leftover abort file does not affect this run.
                InitializeRun();

                GlobalVar.LogController.WriteLog("Starting connect and virtual machine list operation");

                string vUrl = "https://" + CommandLine.Parameters.Host + "/sdk";
                string vUsername = CommandLine.Parameters.Username;
                string vPassword = CommandLine.Parameters.Password;

                // Logs the URL and username; the password is not written.
                GlobalVar.LogController.WriteLog("VMware URL is \"" + vUrl + "\" and username \"" + vUsername + "\"");

                // Connect
                GlobalVar.LogController.SetStatus("C");
                // The status goes to "C" before connecting and to "L" before listing, so the last
                // status shows which phase a run reached.
                GlobalVar.LogController.WriteLog("Connecting to VMware's web service");

                string vKey;
                string error = "";
                // Connect reports failure through the error string rather than an exception; any
                // non-empty error counts as a failed connection.
                VimService VimService = VmwareAccess.Connect(vUrl, vUsername, vPassword, out vKey, out error);

                // On a failed connection nothing is listed and Disconnect is not called, since
                // this branch only logs and records "CONFAIL" with the error text.
                if (error != "") {
                    GlobalVar.LogController.WriteLog("Error during connecting to target Host");
                    GlobalVar.LogController.WriteError("CONFAIL", error);
                } else {
                    GlobalVar.LogController.WriteLog("Connected!");

                    // Retrieve virtual machine
                    GlobalVar.LogController.SetStatus("L");

                    // The listing call returns true or false. Only on true is the shared
                    // collection printed; on false a "CMDFLIS" error is recorded instead.
                    if (VmwareAccess.getDataStoresFromService(VimService)) {
                        writeHostInventoryTree();
                    } else {
                        GlobalVar.LogController.WriteError("CMDFLIS", "Error listing datastores ");
                    }
                    // Runs after printing or after the listing error, so the session is closed
                    // whether or not the listing succeeded.
                    VmwareAccess.Disconnect(VimService);
                    GlobalVar.LogController.WriteLog("Disconnected from VMware");
                }
            } catch (Exception Ex) {
                // Joins the exception message with one level of inner-exception message. "Login
                // failed" with inner "Timeout" becomes "Login failed Details: Timeout". The text
                // is recorded both as an "EXPERR" error and as a log line.
                string details = Ex.Message;
                if (Ex.InnerException != null) {
                    details = details + " Details: " + Ex.InnerException.Message;
                }
                GlobalVar.LogController.WriteError("EXPERR", details);
                GlobalVar.LogController.WriteLog("ERROR: " + details);
            }
        }

        /// <summary>
        /// Entry point for the full inventory. It follows the same steps as getDatastores but fills
        /// GlobalVar._Datacenters through getFullInventoryFromService2 and prints it with
        /// WriteComputeResourceInventoryTree.
        /// </summary>
        internal static void getInventory() {
            try {
                // Clears the abort file first, in the same position as in getDatastores.
                InitializeRun();

                GlobalVar.LogController.WriteLog("Starting connect and virtual machine list operation");

                // The URL is built the same way as in getDatastores, so both listings reach the
                // same endpoint for a given Host parameter.
                string vUrl = "https://" + CommandLine.Parameters.Host + "/sdk";
                string vUsername = CommandLine.Parameters.Username;
                string vPassword = CommandLine.Parameters.Password;

                GlobalVar.LogController.WriteLog("VMware URL is \"" + vUrl + "\" and username \"" + vUsername + "\"");

                // Connect
                GlobalVar.LogController.SetStatus("C");
                GlobalVar.LogController.WriteLog("Connecting to VMware's web service");

                string vKey;
                string error = "";
                // As in getDatastores, success is judged only by whether error comes back as an
                // empty string.
                VimService VimService = VmwareAccess.Connect(vUrl, vUsername, vPassword, out vKey, out error);

                if (error != "") {
                    GlobalVar.LogController.WriteLog("Error during connecting to target Host");
                    GlobalVar.LogController.WriteError("CONFAIL", error);
                } else {
                    GlobalVar.LogController.WriteLog("Connected!");

                    // Retrieve virtual machine
                    GlobalVar.LogController.SetStatus("L");

                    // Passes false as the second argument. Only a true result leads to printing;
                    // false records "CMDFLIS" with its own message.
                    if (VmwareAccess.getFullInventoryFromService2(VimService, false)) {
                        WriteComputeResourceInventoryTree();
                    } else {
                        GlobalVar.LogController.WriteError("CMDFLIS", "Error listing inventory");
                    }
                    // The session is closed after printing or after recording the listing error.
                    VmwareAccess.Disconnect(VimService);
                    GlobalVar.LogController.WriteLog("Disconnected from VMware");
                }
            } catch (Exception Ex) {
                // Formats and records failures the same way as getDatastores, so both entry points
                // produce "EXPERR" output of identical shape.
                string details = Ex.Message;
                if (Ex.InnerException != null) {
                    details = details + " Details: " + Ex.InnerException.Message;
                }
                GlobalVar.LogController.WriteError("EXPERR", details);
                GlobalVar.LogController.WriteLog("ERROR: " + details);
            }
        }
    }
}
