/*
 * Writes a virtual machine configuration spec and the server's about-information to a sectioned
 * key/value file through IniFile, so the settings can be read back later. SaveVMConfigurationSpec
 * deletes any old file, opens the writer and turns the server version string into an integer with
 * Utilities.getESXIVersion. It then walks the spec field by field, skipping null sub-objects and
 * any field whose gate on that integer is not met. Arrays become a count key plus keys indexed
 * from 0, while the devices in deviceChange become sections numbered from 1, each followed by its
 * backing. The method logs and returns false when isValidDevice or isValidBackingInfo rejects an
 * entry, or when an exception escapes the writes.
 */
using System;
using System.Linq;
using System.IO;


namespace ZenneTo {
    /// <summary> 
    /// VMware Virtual-VDDK Library
    /// </summary>
    /// <remarks>
    /// This class contains functions for reading and writing virtual machine configuration
    /// </remarks>
    partial class VMWVddk {


        /// <summary>
        /// Saves VM configuration to IniFile
        /// </summary>
        /// <param name="virtualMachineConfigInfo">Configuration</param> 
        /// <param name="ConfigFile">Output file</param>
        /// <param name="use_unicode">Use unicode format for text</param>        
        internal static bool SaveVMConfigurationSpec(ServiceContent serviceContent, VirtualMachineConfigSpec virtualMachineConfigInfo, string ConfigFile, bool use_unicode)
        {

            // Result flag that starts true and is cleared by each failure path below: a rejected
            // device, a rejected backing, or a caught exception. Nothing sets it back to true, so
            // one failure makes the whole call report false even though earlier keys are already
            // on disk.
            bool ret = true;
            // Removes any earlier output first, so keys from a previous save cannot mix with this
            // one; for example, a Device.5 section from a save of five devices cannot linger
            // beside a new four-device save. This runs before the try block, so an exception from
            // Exists or Delete, such as one for a locked file, reaches the caller instead of
            // producing a false return.
            if (System.IO.File.Exists(ConfigFile)) { System.IO.File.Delete(ConfigFile); }


            // Every write below sits inside this try, so the first exception from the writer or
            // from a null sub-object stops the save, is logged by the catch at the end, and leaves
            // whatever was already written in the file.
            try
            {


                // All keys go through this one writer; use_unicode is passed straight through, and
                // its effect on the text encoding is decided inside IniFile.
                IniFile ini = new IniFile(ConfigFile, use_unicode);


                // Parsed once from serviceContent.about.version into an integer and reused by
                // every version gate below. The gates compare it against thresholds such as 410,
                // 500, 510, 550, 600, 650, 670, 700 and 800, so a field is written only when the
                // integer is at or above its threshold, or below it for a few fields. For example,
                // when the integer is 600, firmware and messageBusTunnelEnabled are written, while
                // migrateEncryption, which needs 650, is skipped.
                int ESXIVersion = Utilities.getESXIVersion(serviceContent.about.version);

                // The server's about fields are written first, in their own section, so a later
                // reader knows which server and API level produced the file before it interprets
                // the VM keys.
                ini.IniWriteValue("serviceContent", "about.apiType", serviceContent.about.apiType);
                ini.IniWriteValue("serviceContent", "about.apiVersion", serviceContent.about.apiVersion);
                ini.IniWriteValue("serviceContent", "about.build", serviceContent.about.build);
                ini.IniWriteValue("serviceContent", "about.osType", serviceContent.about.osType);
                ini.IniWriteValue("serviceContent", "about.localeBuild", serviceContent.about.localeBuild);
                ini.IniWriteValue("serviceContent", "about.localeVersion", serviceContent.about.localeVersion);
                // Stores the parsed integer rather than the raw version text, so a reader can
                // apply the same thresholds used here to decide which keys it should expect to
                // find.
                ini.IniWriteValue("serviceContent", "Version", ESXIVersion.ToString());

                // Top-level scalar settings of the spec go into the virtualMachineConfigInfo
                // section. Booleans and numbers are stored through ToString, so a bool shows up as
                // True or False; strings are passed without a null check except where one is
                // shown.
                ini.IniWriteValue("virtualMachineConfigInfo", "alternateGuestName", virtualMachineConfigInfo.alternateGuestName);
                ini.IniWriteValue("virtualMachineConfigInfo", "annotation", virtualMachineConfigInfo.annotation);
                ini.IniWriteValue("virtualMachineConfigInfo", "changeTrackingEnabled", virtualMachineConfigInfo.changeTrackingEnabled.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "changeVersion", virtualMachineConfigInfo.changeVersion);
                ini.IniWriteValue("virtualMachineConfigInfo", "cpuHotAddEnabled", virtualMachineConfigInfo.cpuHotAddEnabled.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "cpuHotRemoveEnabled", virtualMachineConfigInfo.cpuHotRemoveEnabled.ToString());
                // Fields such as firmware and guestAutoLockEnabled are written only when the
                // version integer is 500 or more; on a lower version the key is absent from the
                // file rather than written empty.
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo", "firmware", virtualMachineConfigInfo.firmware); }
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo", "guestAutoLockEnabled", virtualMachineConfigInfo.guestAutoLockEnabled.ToString()); }
                ini.IniWriteValue("virtualMachineConfigInfo", "guestId", virtualMachineConfigInfo.guestId);
                ini.IniWriteValue("virtualMachineConfigInfo", "instanceUuid", virtualMachineConfigInfo.instanceUuid);
                ini.IniWriteValue("virtualMachineConfigInfo", "locationId", virtualMachineConfigInfo.locationId);
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo", "maxMksConnections", virtualMachineConfigInfo.maxMksConnections.ToString()); }
                ini.IniWriteValue("virtualMachineConfigInfo", "memoryHotAddEnabled", virtualMachineConfigInfo.memoryHotAddEnabled.ToString());
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo", "memoryReservationLockedToMax", virtualMachineConfigInfo.memoryReservationLockedToMax.ToString()); }
                // Each gate in this group is checked on its own: messageBusTunnelEnabled needs
                // 600, migrateEncryption on the next line needs 650, and nestedHVEnabled two lines
                // on needs 510. So the keys present depend only on the single integer from
                // getESXIVersion, not on each other.
                if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo", "messageBusTunnelEnabled", virtualMachineConfigInfo.messageBusTunnelEnabled.ToString()); }
                if (ESXIVersion >= 650) { ini.IniWriteValue("virtualMachineConfigInfo", "migrateEncryption", virtualMachineConfigInfo.migrateEncryption); }
                ini.IniWriteValue("virtualMachineConfigInfo", "name", virtualMachineConfigInfo.name);
                if (ESXIVersion >= 510) { ini.IniWriteValue("virtualMachineConfigInfo", "nestedHVEnabled", virtualMachineConfigInfo.nestedHVEnabled.ToString()); }
                // npivDesiredNodeWwns and npivDesiredPortWwns go through ToString without a null
                // check, so these two keys are present in every file that gets this far.
                ini.IniWriteValue("virtualMachineConfigInfo", "npivDesiredNodeWwns", virtualMachineConfigInfo.npivDesiredNodeWwns.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "npivDesiredPortWwns", virtualMachineConfigInfo.npivDesiredPortWwns.ToString());

                // Array fields follow one pattern: a count key, then one key per element named
                // with its zero-based index. For two node names the keys are
                // npivNodeWorldWideName.count=2, npivNodeWorldWideName.0 and
                // npivNodeWorldWideName.1. A null array here still writes a count of 0, so the
                // count key exists in either case.
                if (virtualMachineConfigInfo.npivNodeWorldWideName != null) {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", virtualMachineConfigInfo.npivNodeWorldWideName.Count().ToString());
                    // Count() is the LINQ extension from System.Linq and is evaluated on every
                    // loop test; on an array it reads the length without enumerating the elements.
                    for (int i = 0; i < virtualMachineConfigInfo.npivNodeWorldWideName.Count(); i++)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName." + i, virtualMachineConfigInfo.npivNodeWorldWideName[i].ToString());
                    }
                } else {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", "0");                
                }

                ini.IniWriteValue("virtualMachineConfigInfo", "npivOnNonRdmDisks", virtualMachineConfigInfo.npivOnNonRdmDisks.ToString());

                // Same count-and-index layout as the node names, again with a count of 0 written
                // when the array is null.
                if (virtualMachineConfigInfo.npivPortWorldWideName != null) {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", virtualMachineConfigInfo.npivPortWorldWideName.Count().ToString());
                    for (int i = 0; i < virtualMachineConfigInfo.npivPortWorldWideName.Count(); i++)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName." + i, virtualMachineConfigInfo.npivPortWorldWideName[i].ToString());
                    }
                } else {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", "0");              
                }

                ini.IniWriteValue("virtualMachineConfigInfo", "npivTemporaryDisabled", virtualMachineConfigInfo.npivTemporaryDisabled.ToString());
                // These three strings are written only when set, so unlike the npiv arrays, a null
                // leaves no key at all rather than an empty or zero value.
                if (virtualMachineConfigInfo.npivWorldWideNameType != null) { ini.IniWriteValue("virtualMachineConfigInfo", "npivWorldWideNameType", virtualMachineConfigInfo.npivWorldWideNameType); }
                if (virtualMachineConfigInfo.swapPlacement != null) { ini.IniWriteValue("virtualMachineConfigInfo", "swapPlacement", virtualMachineConfigInfo.swapPlacement); }
                if (virtualMachineConfigInfo.uuid != null) { ini.IniWriteValue("virtualMachineConfigInfo", "uuid", virtualMachineConfigInfo.uuid); }
                ini.IniWriteValue("virtualMachineConfigInfo", "vAssertsEnabled", virtualMachineConfigInfo.vAssertsEnabled.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "version", virtualMachineConfigInfo.version);
                if (ESXIVersion >= 510) { ini.IniWriteValue("virtualMachineConfigInfo", "vPMCEnabled", virtualMachineConfigInfo.vPMCEnabled.ToString()); }
                // createDate needs 670 or more and is formatted as twelve digits: four for the
                // year, then two each for month, day, hour on a 24-hour clock and minute. Seconds
                // and the time zone are not kept, so a value rebuilt from this key is truncated to
                // the minute.
                if (ESXIVersion >= 670) { ini.IniWriteValue("virtualMachineConfigInfo", "createDate", virtualMachineConfigInfo.createDate.ToString("yyyyMMddHHmm")); }


                // Optional sub-objects each get their own section holding a present key, so a
                // reader can tell a null object (no section at all) from one whose fields all hold
                // defaults. The same pattern repeats for consolePreferences, cpuAffinity,
                // cpuAllocation and the sections that follow.
                if (virtualMachineConfigInfo.bootOptions != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootDelay", virtualMachineConfigInfo.bootOptions.bootDelay.ToString());
                    // The two retry keys need version 410 or more, efiSecureBootEnabled needs 650
                    // and networkBootProtocol needs 600. bootDelay and enterBIOSSetup are written
                    // for any version once bootOptions is present.
                    if (ESXIVersion >= 410) { ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryDelay", virtualMachineConfigInfo.bootOptions.bootRetryDelay.ToString()); }
                    if (ESXIVersion >= 410) { ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryEnabled", virtualMachineConfigInfo.bootOptions.bootRetryEnabled.ToString()); }
                    if (ESXIVersion >= 650) { ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "efiSecureBootEnabled", virtualMachineConfigInfo.bootOptions.efiSecureBootEnabled.ToString()); }
                    ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "enterBIOSSetup", virtualMachineConfigInfo.bootOptions.enterBIOSSetup.ToString());
                    if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "networkBootProtocol", virtualMachineConfigInfo.bootOptions.networkBootProtocol); }

                    // Boot order needs both version 500 or more and a non-null array; otherwise
                    // neither bootOrder.present nor bootOrder.count is written, which is how a
                    // reader can tell that no order was saved.
                    if (ESXIVersion >= 500 && virtualMachineConfigInfo.bootOptions.bootOrder != null) {
                        // Index shared by the type checks below; it advances once per element
                        // whatever that element's type, so positions in the file match positions
                        // in the array.
                        int i = 0;
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.count", (virtualMachineConfigInfo.bootOptions.bootOrder.Count()).ToString());
                        // Each element is tested against four device kinds with separate if
                        // statements. CD-ROM and floppy entries store only their Type; disk and
                        // ethernet entries also store deviceKey. An element matching none of the
                        // four keeps its index but gets no keys. So with three elements of which
                        // the second is of another kind, the file holds count=3 with bootOrder.0
                        // and bootOrder.2 keys only.
                        foreach (VirtualMachineBootOptionsBootableDevice dev in virtualMachineConfigInfo.bootOptions.bootOrder)
                        {
                            if (dev is VirtualMachineBootOptionsBootableCdromDevice) { ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i + ".Type", "VirtualMachineBootOptionsBootableCdromDevice"); }
                            if (dev is VirtualMachineBootOptionsBootableDiskDevice) {
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i + ".Type", "VirtualMachineBootOptionsBootableDiskDevice");
                                // The as cast cannot yield null here, because the is test on the
                                // line before has already matched the same type.
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i + ".deviceKey", (dev as VirtualMachineBootOptionsBootableDiskDevice).deviceKey.ToString());
                            }
                            if (dev is VirtualMachineBootOptionsBootableEthernetDevice) {
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i + ".Type", "VirtualMachineBootOptionsBootableEthernetDevice");
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i + ".deviceKey", (dev as VirtualMachineBootOptionsBootableEthernetDevice).deviceKey.ToString());
                            }
                            if (dev is VirtualMachineBootOptionsBootableFloppyDevice) { ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i + ".Type", "VirtualMachineBootOptionsBootableFloppyDevice"); }
                            i++;
                        }
                    }
                }
                // Three console booleans, written only when the preferences object exists.
                if (virtualMachineConfigInfo.consolePreferences != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "closeOnPowerOffOrSuspend", virtualMachineConfigInfo.consolePreferences.closeOnPowerOffOrSuspend.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "enterFullScreenOnPowerOn", virtualMachineConfigInfo.consolePreferences.enterFullScreenOnPowerOn.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "powerOnWhenOpened", virtualMachineConfigInfo.consolePreferences.powerOnWhenOpened.ToString());
                }

                // For cpuAffinity, the present marker is written even when affinitySet is null. In
                // that case no count key follows, so a present marker without a count key means
                // the affinity object carried no set.
                if (virtualMachineConfigInfo.cpuAffinity != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "present", "True");
                    // Local alias of the affinity object. The name spec is declared again in other
                    // blocks, which C# allows because each declaration lives in its own block
                    // scope.
                    VirtualMachineAffinityInfo spec = virtualMachineConfigInfo.cpuAffinity;
                    if (spec.affinitySet != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet.count", spec.affinitySet.Count().ToString());
                        for (int i = 0; i < spec.affinitySet.Count(); i++)
                        {
                            // Each integer entry is written through ToString; a set holding 0 and
                            // 2 gives affinitySet.count=2, affinitySet.0=0 and affinitySet.1=2.
                            ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet." + i, spec.affinitySet[i].ToString());
                        }
                    }

                }
                // Allocation values are written through ToString. The shares block below appears
                // only when shares is non-null, and it records both the shares number and the
                // level through ToString.
                if (virtualMachineConfigInfo.cpuAllocation != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "expandableReservation", virtualMachineConfigInfo.cpuAllocation.expandableReservation.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "limit", virtualMachineConfigInfo.cpuAllocation.limit.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "overheadLimit", virtualMachineConfigInfo.cpuAllocation.overheadLimit.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "reservation", virtualMachineConfigInfo.cpuAllocation.reservation.ToString());

                    // shares.present marks the nested object, which lives in the same section
                    // under a dotted key prefix rather than in a section of its own.
                    if (virtualMachineConfigInfo.cpuAllocation.shares != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.shares", virtualMachineConfigInfo.cpuAllocation.shares.shares.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.level", virtualMachineConfigInfo.cpuAllocation.shares.level.ToString());
                    }

                }

                // Each feature mask entry is written to a numbered section such as
                // virtualMachineConfigInfo.cpuFeatureMask.0, while the parent section holds only
                // present and count. A reader has to combine count with the section suffix to find
                // every entry.
                if (virtualMachineConfigInfo.cpuFeatureMask != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "count", virtualMachineConfigInfo.cpuFeatureMask.Count().ToString());

                    // Zero-based suffix for the per-entry sections, increased after each entry, so
                    // it equals count once the loop ends.
                    int i = 0;
                    foreach (VirtualMachineCpuIdInfoSpec spec in virtualMachineConfigInfo.cpuFeatureMask)
                    {

                        // eax through edx are passed as they are, without ToString, while level is
                        // converted, so the register fields keep whatever text the spec holds.
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + i, "eax", spec.info.eax);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + i, "ebx", spec.info.ebx);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + i, "ecx", spec.info.ecx);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + i, "edx", spec.info.edx);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + i, "level", spec.info.level.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + i, "vendor", spec.info.vendor);

                        i++;
                    }
                }
                // extraConfig uses numbered sections like cpuFeatureMask. Its count key is spelled
                // Count with a capital C, so a lookup by that name has to match that spelling
                // unless IniFile ignores case.
                if (virtualMachineConfigInfo.extraConfig != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.extraConfig", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.extraConfig", "Count", virtualMachineConfigInfo.extraConfig.Count().ToString());
                    int i = 0;
                    foreach (OptionValue opt in virtualMachineConfigInfo.extraConfig)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.extraConfig." + i, "key", opt.key);
                        // A null value writes no value key, so the entry keeps only its key name.
                        // A non-null value of any type is stored as its ToString text and loses
                        // its original type.
                        if (opt.value != null) { ini.IniWriteValue("virtualMachineConfigInfo.extraConfig." + i, "value", opt.value.ToString()); }                       
                        i++;
                    }

                }
                // File locations of the VM: ftMetadataDirectory needs 600 or more, while the three
                // directories and vmPathName are written whenever files is set.
                if (virtualMachineConfigInfo.files != null)
                {

                    ini.IniWriteValue("virtualMachineConfigInfo.files", "present", "TRUE");
                    if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.files", "ftMetadataDirectory", virtualMachineConfigInfo.files.ftMetadataDirectory); }
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "logDirectory", virtualMachineConfigInfo.files.logDirectory);
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "snapshotDirectory", virtualMachineConfigInfo.files.snapshotDirectory);
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "suspendDirectory", virtualMachineConfigInfo.files.suspendDirectory);
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "vmPathName", virtualMachineConfigInfo.files.vmPathName);
                }
                // The flags object is saved under the section name
                // virtualMachineConfigInfo.virtualMachineFlagInfo, not under a name ending in
                // flags, so this is the section a reader must open to find these keys.
                if (virtualMachineConfigInfo.flags != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "present", "TRUE");
                    // Version gates inside flags: cbrcCacheEnabled needs 650, faultToleranceType
                    // 600, and vbsEnabled and vvtdEnabled 670. The remaining flags are written for
                    // any version.
                    if (ESXIVersion >= 650) { ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "cbrcCacheEnabled", virtualMachineConfigInfo.flags.cbrcCacheEnabled.ToString()); }
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "disableAcceleration", virtualMachineConfigInfo.flags.disableAcceleration.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "diskUuidEnabled", virtualMachineConfigInfo.flags.diskUuidEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "enableLogging", virtualMachineConfigInfo.flags.enableLogging.ToString());
                    if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "faultToleranceType", virtualMachineConfigInfo.flags.faultToleranceType); }
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "htSharing", virtualMachineConfigInfo.flags.htSharing);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "monitorType", virtualMachineConfigInfo.flags.monitorType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "recordReplayEnabled", virtualMachineConfigInfo.flags.recordReplayEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "runWithDebugInfo", virtualMachineConfigInfo.flags.runWithDebugInfo.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotDisabled", virtualMachineConfigInfo.flags.snapshotDisabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotLocked", virtualMachineConfigInfo.flags.snapshotLocked.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotPowerOffBehavior", virtualMachineConfigInfo.flags.snapshotPowerOffBehavior);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "useToe", virtualMachineConfigInfo.flags.useToe.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualExecUsage", virtualMachineConfigInfo.flags.virtualExecUsage);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualMmuUsage", virtualMachineConfigInfo.flags.virtualMmuUsage);
                    if (ESXIVersion >= 670) { ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "vbsEnabled", virtualMachineConfigInfo.flags.vbsEnabled.ToString()); }
                    if (ESXIVersion >= 670) { ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "vvtdEnabled", virtualMachineConfigInfo.flags.vvtdEnabled.ToString()); }
                }

                // ftInfo writes its two string arrays in the count-and-index layout and then role;
                // the orphaned flag is added only at 600 or more.
                if (virtualMachineConfigInfo.ftInfo != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "present", "True");
                    if (virtualMachineConfigInfo.ftInfo.configPaths != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.count", virtualMachineConfigInfo.ftInfo.configPaths.Count().ToString());
                        for (int i = 0; i < virtualMachineConfigInfo.ftInfo.configPaths.Count(); i++)
                        {
                            // Each path goes under configPaths.N, with N running from 0 to count
                            // minus 1, and the string is passed without conversion.
                            ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths." + i, virtualMachineConfigInfo.ftInfo.configPaths[i]);
                        }
                    }
                    if (virtualMachineConfigInfo.ftInfo.instanceUuids != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.count", virtualMachineConfigInfo.ftInfo.instanceUuids.Count().ToString());
                        for (int i = 0; i < virtualMachineConfigInfo.ftInfo.instanceUuids.Count(); i++)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids." + i, virtualMachineConfigInfo.ftInfo.instanceUuids[i]);
                        }
                    }
                    // role is written outside both array checks, so it is saved even when
                    // configPaths and instanceUuids are both null.
                    ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "role", virtualMachineConfigInfo.ftInfo.role.ToString());
                    if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "orphaned", virtualMachineConfigInfo.ftInfo.orphaned.ToString()); }


                }

                // The hardware section is written unconditionally with present=True, because its
                // values are plain fields of the spec itself rather than an optional sub-object.
                ini.IniWriteValue("virtualMachineConfigInfo.hardware", "present", "True");
                // memoryMB is written for every version, while the CPU counts and the two chipset
                // flags below are written only at 500 or more.
                ini.IniWriteValue("virtualMachineConfigInfo.hardware", "memoryMB", virtualMachineConfigInfo.memoryMB.ToString());
                // The key is numCPU, singular, while the field read is numCPUs; a reader has to
                // use the key name as written here.
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo.hardware", "numCPU", virtualMachineConfigInfo.numCPUs.ToString()); }
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo.hardware", "numCoresPerSocket", virtualMachineConfigInfo.numCoresPerSocket.ToString()); }
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualICH7MPresent", virtualMachineConfigInfo.virtualICH7MPresent.ToString()); }
                if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualSMCPresent", virtualMachineConfigInfo.virtualSMCPresent.ToString()); }
                // Latency sensitivity needs 510 or more and a non-null object; both level and
                // sensitivity go through ToString.
                if (ESXIVersion >= 510 && virtualMachineConfigInfo.latencySensitivity != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "level", virtualMachineConfigInfo.latencySensitivity.level.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "sensitivity", virtualMachineConfigInfo.latencySensitivity.sensitivity.ToString());
                }
                // managedBy needs 500 or more; extensionKey and type are strings stored as they
                // are.
                if (ESXIVersion >= 500 && virtualMachineConfigInfo.managedBy != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "extensionKey", virtualMachineConfigInfo.managedBy.extensionKey);
                    ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "type", virtualMachineConfigInfo.managedBy.type);
                }
                //Not valid at 6.0+                
                if (ESXIVersion < 600 && virtualMachineConfigInfo.memoryAffinity != null)
                {
                    // Memory affinity is saved only when the version integer is below 600. It
                    // mirrors the cpuAffinity layout, including a present marker without a count
                    // key when affinitySet is null.
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "present", "True");
                    VirtualMachineAffinityInfo spec = virtualMachineConfigInfo.memoryAffinity;
                    if (spec.affinitySet != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet.count", spec.affinitySet.Count().ToString());
                        for (int i = 0; i < spec.affinitySet.Count(); i++)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet." + i, spec.affinitySet[i].ToString());
                        }
                    }
                }
                // Memory allocation uses the same key names as cpuAllocation, in its own section,
                // with the same nested shares keys when shares is set.
                if (virtualMachineConfigInfo.memoryAllocation != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "expandableReservation", virtualMachineConfigInfo.memoryAllocation.expandableReservation.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "limit", virtualMachineConfigInfo.memoryAllocation.limit.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "overheadLimit", virtualMachineConfigInfo.memoryAllocation.overheadLimit.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "reservation", virtualMachineConfigInfo.memoryAllocation.reservation.ToString());
                    if (virtualMachineConfigInfo.memoryAllocation.shares != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.shares", virtualMachineConfigInfo.memoryAllocation.shares.shares.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.level", virtualMachineConfigInfo.memoryAllocation.shares.level.ToString());
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "reservation", virtualMachineConfigInfo.memoryAllocation.reservation.ToString());
                }
                //not valid at 5.5+
                if (ESXIVersion < 550 && virtualMachineConfigInfo.networkShaper != null) {
                    // The network shaper is saved only below 550, as four values converted with
                    // ToString.
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "averageBps", virtualMachineConfigInfo.networkShaper.averageBps.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "burstSize", virtualMachineConfigInfo.networkShaper.burstSize.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "enabled", virtualMachineConfigInfo.networkShaper.enabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "peakBps", virtualMachineConfigInfo.networkShaper.peakBps.ToString());
                }

                // Replication settings need 600 or more. Disks use dotted index keys inside the
                // repConfig section, such as disk.0.diskReplicationId and disk.0.key, rather than
                // numbered sections.
                if (ESXIVersion >= 600 && virtualMachineConfigInfo.repConfig != null) {
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "destination", virtualMachineConfigInfo.repConfig.destination);
                    // Index for the disk keys, starting at 0 and matching the count written next.
                    int i = 0;
                    // Count is taken on repConfig.disk without a null check. If that array were
                    // null, Enumerable.Count would throw ArgumentNullException, the outer catch
                    // would log it, and the call would return false with the file ending at this
                    // point.
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk.count", virtualMachineConfigInfo.repConfig.disk.Count().ToString() );
                    foreach (ReplicationInfoDiskSettings disk in virtualMachineConfigInfo.repConfig.disk)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + i + ".diskReplicationId", disk.diskReplicationId);
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + i + ".key", disk.key.ToString());
                        i++;
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "generation", virtualMachineConfigInfo.repConfig.generation.ToString());                    
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "netCompressionEnabled", virtualMachineConfigInfo.repConfig.netCompressionEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "oppUpdatesEnabled", virtualMachineConfigInfo.repConfig.oppUpdatesEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "paused", virtualMachineConfigInfo.repConfig.paused.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "port", virtualMachineConfigInfo.repConfig.port.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "quiesceGuestEnabled", virtualMachineConfigInfo.repConfig.quiesceGuestEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "rpo", virtualMachineConfigInfo.repConfig.rpo.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "vmReplicationId", virtualMachineConfigInfo.repConfig.vmReplicationId);
                    // The four encryption-related replication keys are added only at 670 or more,
                    // inside the repConfig block that already requires 600.
                    if (ESXIVersion >= 670) {
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "encryptionDestination", virtualMachineConfigInfo.repConfig.encryptionDestination);
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "encryptionPort", virtualMachineConfigInfo.repConfig.encryptionPort.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "netEncryptionEnabled", virtualMachineConfigInfo.repConfig.netEncryptionEnabled.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "remoteCertificateThumbprint", virtualMachineConfigInfo.repConfig.remoteCertificateThumbprint);
                    }
                }

                // This gate is strictly greater than 510, unlike the greater-or-equal gates
                // elsewhere, so a version integer of exactly 510 skips the upgrade information.
                if (ESXIVersion > 510 && virtualMachineConfigInfo.scheduledHardwareUpgradeInfo != null) {
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "scheduledHardwareUpgradeStatus", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.scheduledHardwareUpgradeStatus);
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "upgradePolicy", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.upgradePolicy);
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "versionKey", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.versionKey);
                }

                // Tools settings: the power and guest operation values are written for any
                // version, toolsInstallType needs 650, and the customization key block needs 650
                // plus a non-null customizationKeyId.
                if (virtualMachineConfigInfo.tools != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "afterPowerOn", virtualMachineConfigInfo.tools.afterPowerOn.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "afterResume", virtualMachineConfigInfo.tools.afterResume.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestReboot", virtualMachineConfigInfo.tools.beforeGuestReboot.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestShutdown", virtualMachineConfigInfo.tools.beforeGuestShutdown.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestStandby", virtualMachineConfigInfo.tools.beforeGuestStandby.ToString());
                    if (ESXIVersion >= 650 && virtualMachineConfigInfo.tools.customizationKeyId != null) {
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.present", "True");
                        // The nested providerId.id is flattened to a dotted key next to keyId. A
                        // null providerId would throw here and end the save through the outer
                        // catch.
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.keyId", virtualMachineConfigInfo.tools.customizationKeyId.keyId); 
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.providerId.id", virtualMachineConfigInfo.tools.customizationKeyId.providerId.id); 
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "pendingCustomization", virtualMachineConfigInfo.tools.pendingCustomization);
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "syncTimeWithHost", virtualMachineConfigInfo.tools.syncTimeWithHost.ToString());
                    if (ESXIVersion >= 650) { ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsInstallType", virtualMachineConfigInfo.tools.toolsInstallType); }
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy", virtualMachineConfigInfo.tools.toolsUpgradePolicy);
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsVersion", virtualMachineConfigInfo.tools.toolsVersion.ToString());
                }
                // The vApp configuration holds several optional arrays. Each one writes a present
                // key and a count only when it is non-null, so a missing present key means the
                // array was null.
                if (virtualMachineConfigInfo.vAppConfig != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "present", "True");
                    if (virtualMachineConfigInfo.vAppConfig.eula != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.count", virtualMachineConfigInfo.vAppConfig.eula.Count().ToString());
                        int i = 0;
                        // Each EULA text is written whole as one value, under eula.N with N
                        // counting from 0.
                        foreach (string eula in virtualMachineConfigInfo.vAppConfig.eula)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula." + i, eula);
                            i++;
                        }
                    }
                    // The two install-boot values are written regardless of which optional arrays
                    // are present.
                    ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootRequired", virtualMachineConfigInfo.vAppConfig.installBootRequired.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootStopDelay", virtualMachineConfigInfo.vAppConfig.installBootStopDelay.ToString());
                    // ipAssignment keeps its scalar policy and protocol plus two nested string
                    // arrays, all flattened into this section with the ipAssignment. prefix.
                    if (virtualMachineConfigInfo.vAppConfig.ipAssignment != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipAllocationPolicy", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipAllocationPolicy);
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipProtocol", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipProtocol);
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.present", "TRUE");
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme.Count().ToString());
                            int i = 0;
                            // Indexes from 0, so two schemes produce supportedAllocationScheme.0
                            // and supportedAllocationScheme.1 after count=2.
                            foreach (string ipas in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme." + i, ipas);
                                i++;
                            }
                        }
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.present", "TRUE");
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol.Count().ToString());
                            int i = 0;
                            foreach (string protocol in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol." + i, protocol);
                                i++;
                            }
                        }
                    }
                    // Transport names are written after their present and count keys. Each entry's
                    // key is the array name with the index appended directly, for example
                    // ovfEnvironmentTransport0.
                    if (virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.count", virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport.Count().ToString());
                        int i = 0;
                        foreach (string env in virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport" + i, env);
                            i++;
                        }
                    }
                    // OVF sections store five fields each under keys such as ovfSection0.contents,
                    // all in the single vAppConfig section; atEnvelopeLevel and key go through
                    // ToString.
                    if (virtualMachineConfigInfo.vAppConfig.ovfSection != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.count", virtualMachineConfigInfo.vAppConfig.ovfSection.Count().ToString());
                        int i = 0;
                        // Each element is a spec wrapper; every field written comes from its info
                        // member.
                        foreach (VAppOvfSectionSpec sec in virtualMachineConfigInfo.vAppConfig.ovfSection)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i + ".atEnvelopeLevel", sec.info.atEnvelopeLevel.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i + ".contents", sec.info.contents);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i + ".key", sec.info.key.ToString());
                            // @namespace is the C# escape for a member named with a keyword; the
                            // key written is plain namespace.
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i + ".namespace", sec.info.@namespace);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i + ".type", sec.info.type);
                            i++;
                        }
                    }
                    // Products store ten fields per entry with the product0. style prefix; key is
                    // the only one converted with ToString, and the rest are strings.
                    if (virtualMachineConfigInfo.vAppConfig.product != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.count", virtualMachineConfigInfo.vAppConfig.product.Count().ToString());
                        int i = 0;
                        foreach (VAppProductSpec prod in virtualMachineConfigInfo.vAppConfig.product)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".appUrl", prod.info.appUrl);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".classId", prod.info.classId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".fullVersion", prod.info.fullVersion);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".instanceId", prod.info.instanceId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".key", prod.info.key.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".name", prod.info.name);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".productUrl", prod.info.productUrl);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".vendor", prod.info.vendor);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".vendorUrl", prod.info.vendorUrl);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + i + ".version", prod.info.version);

                            i++;
                        }
                    }
                    // Properties store twelve fields each. key and userConfigurable go through
                    // ToString, and the others, including value and defaultValue, are stored as
                    // the raw strings.
                    if (virtualMachineConfigInfo.vAppConfig.property != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.count", virtualMachineConfigInfo.vAppConfig.property.Count().ToString());
                        int i = 0;
                        foreach (VAppPropertySpec prop in virtualMachineConfigInfo.vAppConfig.property)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".category", prop.info.category);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".classId", prop.info.classId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".defaultValue", prop.info.defaultValue);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".description", prop.info.description);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".id", prop.info.id);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".instanceId", prop.info.instanceId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".key", prop.info.key.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".label", prop.info.label);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".type", prop.info.type);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".typeReference", prop.info.typeReference);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".userConfigurable", prop.info.userConfigurable.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + i + ".value", prop.info.value);
                            i++;
                        }
                    }

                }

                // The device count is the length of deviceChange, taken before any device is
                // checked, so it counts every entry, including ones rejected later. deviceChange
                // itself is not null-checked; a null array throws here, and the catch turns that
                // into a false return.
                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device", "count", virtualMachineConfigInfo.deviceChange.Count().ToString());
                // Device sections are numbered from 1, unlike the arrays above, which start at 0.
                // With three devices the sections are Device.1, Device.2 and Device.3, while count
                // is 3.
                int Dcounter = 1;
                foreach (VirtualDeviceConfigSpec dspec in virtualMachineConfigInfo.deviceChange)
                {

                    // Only dspec.device is read from each change spec; every device key below
                    // comes from this object.
                    VirtualDevice dev = dspec.device;

                    // isValidDevice decides whether this device is saved at all. A false result
                    // takes the else branch at the end of the loop, which logs, sets the result to
                    // false and leaves the loop, so devices after it are not written.
                    if (isValidDevice(dev))
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "SpecificType", dev.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "SpecificType", dev.ToString());
                        // Type starts out as the device's ToString text. The sound card and
                        // ethernet card blocks write Type again with a family name, and
                        // controllers add a separate lowercase type key.
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "Type", dev.ToString());
                        // deviceGroupInfo is read only at 800 or more, inside an empty catch. An
                        // exception while reading it skips the two keys without changing the
                        // result or stopping this device.
                        if (ESXIVersion >= 800)
                        {
                            try
                            {
                                if (dev.deviceGroupInfo != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "deviceGroupInfo.groupInstanceKey", dev.deviceGroupInfo.groupInstanceKey.ToString()); 
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "deviceGroupInfo.sequenceId", dev.deviceGroupInfo.sequenceId.ToString()); 
                                }
                            }
                            catch { }
                        }
                        // connectable is written as True or False in either case, so the key is
                        // always present; the connection details follow only when the object
                        // exists.
                        if (dev.connectable != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "connectable", "True");
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "connectable.connected", dev.connectable.connected.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "connectable.allowGuestControl", dev.connectable.allowGuestControl.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "connectable.status", dev.connectable.status);
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "connectable.startConnected", dev.connectable.startConnected.ToString());
                        }
                        else
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "connectable", "False");
                        }
                        // controllerKey, deviceInfo and key are written for every device.
                        // deviceInfo is read without a null check, so a device lacking it throws
                        // and ends the save through the outer catch.
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "controllerKey", dev.controllerKey.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "deviceInfo.label", dev.deviceInfo.label);
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "deviceInfo.summary", dev.deviceInfo.summary);
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "key", dev.key.ToString());
                        // PCI slot information needs 510 or more and a non-null slotInfo of the
                        // PCI bus type. Other slot info kinds write nothing, not even the present
                        // key.
                        if (ESXIVersion >= 510 && dev.slotInfo != null)
                        {
                            if (dev.slotInfo is VirtualDevicePciBusSlotInfo)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "slotInfo.present", "True");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "slotInfo.pciSlotNumber", ((VirtualDevicePciBusSlotInfo)dev.slotInfo).pciSlotNumber.ToString());
                                // The USB controller slot type is tested inside the PCI slot
                                // block, so its extra ehciPciSlotNumber is written in addition to
                                // pciSlotNumber, not instead of it.
                                if (dev.slotInfo is VirtualUSBControllerPciBusSlotInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "slotInfo.ehciPciSlotNumber", ((VirtualUSBControllerPciBusSlotInfo)dev.slotInfo).ehciPciSlotNumber.ToString());
                                }
                            }
                        }

                        // unitNumber is written for every saved device, after any slot
                        // information.
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "unitNumber", dev.unitNumber.ToString());

                        // Keyboard, pointing device and VMCI device sections get excluded=True.
                        // The section is still fully written, and the flag is left for whoever
                        // reads the file.
                        if (dev is VirtualKeyboard || dev is VirtualPointingDevice || dev is VirtualMachineVMCIDevice)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "excluded", "True");
                        }
                        // Serial ports add only yieldOnPoll here; their backing is handled with
                        // the other backings below.
                        if (dev is VirtualSerialPort)
                        {
                            VirtualSerialPort spec = (VirtualSerialPort)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSerialPort.yieldOnPoll", spec.yieldOnPoll.ToString());

                        }

                        // Sound cards write Type again as VirtualSoundCard and record the concrete
                        // model name in VirtualSoundCard.type for the three models checked.
                        if (dev is VirtualSoundCard)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "Type", "VirtualSoundCard");
                            if (dev is VirtualEnsoniq1371) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSoundCard.type", "VirtualEnsoniq1371"); }
                            if (dev is VirtualHdAudioCard) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSoundCard.type", "VirtualHdAudioCard"); }
                            if (dev is VirtualSoundBlaster16) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSoundCard.type", "VirtualSoundBlaster16"); }
                        }
                        // USB devices always store connected. Family, product, speed and vendor
                        // are added only at 410 or more, with family and speed as count-and-index
                        // lists.
                        if (dev is VirtualUSB)
                        {

                            VirtualUSB spec = (VirtualUSB)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.connected", spec.connected.ToString());
                            if (ESXIVersion >= 410)
                            {
                                if (spec.family != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.family.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.family.count", spec.family.Count().ToString());
                                    int i = 0;
                                    foreach (string fam in spec.family)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.family." + i, fam);
                                        i++;
                                    }
                                }
                                // product and vendor are converted with ToString outside the null
                                // checks used for the two lists.
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.product", spec.product.ToString());
                                if (spec.speed != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.speed.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.speed.count", spec.speed.Count().ToString());
                                    int i = 0;
                                    foreach (string fam in spec.speed)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.speed." + i, fam);
                                        i++;
                                    }
                                }
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSB.vendor", spec.vendor.ToString());
                            }
                        }
                        // Disk capacity is stored twice: capacityInKB for every version and
                        // capacityInBytes at 550 or more. diskObjectId also needs 550.
                        if (dev is VirtualDisk)
                        {
                            VirtualDisk spec = (VirtualDisk)dev;
                            if (ESXIVersion >= 550) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.capacityInBytes", spec.capacityInBytes.ToString()); }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.capacityInKB", spec.capacityInKB.ToString());
                            if (ESXIVersion >= 550) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.diskObjectId", spec.diskObjectId); }
                            // I/O filters need 600 or more and a non-null list, and they are
                            // written as VirtualDisk.iofilter.N strings.
                            if (ESXIVersion >= 600 && spec.iofilter != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.iofilter.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.iofilter.count", spec.iofilter.Count().ToString());
                                int i = 0;
                                foreach (string filter in spec.iofilter)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.iofilter." + i, filter);
                                    i++;
                                }
                            }

                            // Disk shares and storage I/O allocation cover separate version
                            // ranges: shares only below 410, storageIOAllocation from 410 up to
                            // but not including 650, so at most one of them is written. At 600,
                            // for example, storageIOAllocation is written with its reservation,
                            // while at 650 neither appears.
                            if (ESXIVersion < 410 && spec.shares != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.shares.present", "True");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.shares.shares", spec.shares.shares.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.shares.level", spec.shares.level.ToString());
                            }

                            if (ESXIVersion < 650 && ESXIVersion >= 410 && spec.storageIOAllocation != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.storageIOAllocation.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.storageIOAllocation.limit", spec.storageIOAllocation.limit.ToString());
                                // Within storageIOAllocation, reservation is added only at 550 or
                                // more, while limit is written for every version in the range.
                                if (ESXIVersion >= 550) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.storageIOAllocation.reservation", spec.storageIOAllocation.reservation.ToString()); }
                                if (spec.storageIOAllocation.shares != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.storageIOAllocation.shares.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.storageIOAllocation.shares.shares", spec.storageIOAllocation.shares.shares.ToString());
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.storageIOAllocation.shares.level", spec.storageIOAllocation.shares.level.ToString());
                                }
                            }
                            // vDiskId needs 650 or more; its id member is written through
                            // ToString.
                            if (ESXIVersion >= 650 && spec.vDiskId != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vDiskId.id", spec.vDiskId.id.ToString()) ;
                            }
                            // Flash cache settings need 550 or more and a non-null object; five
                            // fields are flattened under the VirtualDisk.vFlashCacheConfigInfo.
                            // prefix.
                            if (ESXIVersion >= 550 && spec.vFlashCacheConfigInfo != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vFlashCacheConfigInfo.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vFlashCacheConfigInfo.blockSizeInKB", spec.vFlashCacheConfigInfo.blockSizeInKB.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vFlashCacheConfigInfo.cacheConsistencyType", spec.vFlashCacheConfigInfo.cacheConsistencyType);
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vFlashCacheConfigInfo.cacheMode", spec.vFlashCacheConfigInfo.cacheMode);
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vFlashCacheConfigInfo.reservationInMB", spec.vFlashCacheConfigInfo.reservationInMB.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.vFlashCacheConfigInfo.vFlashModule", spec.vFlashCacheConfigInfo.vFlashModule);
                            }
                            // nativeUnmanagedLinkedClone needs 670 or more.
                            if (ESXIVersion >= 670) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDisk.nativeUnmanagedLinkedClone", spec.nativeUnmanagedLinkedClone.ToString()); }
                        }

                        // Ethernet cards write Type again as VirtualEthernetCard and record their
                        // model in virtualEthernetCard.type. The common card fields come first,
                        // then one block per model.
                        if (dev is VirtualEthernetCard)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "Type", "VirtualEthernetCard");
                            VirtualEthernetCard spec = (VirtualEthernetCard)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.addressType", spec.addressType);
                            if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.externalId", spec.externalId); }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.macAddress", spec.macAddress);
                            // resourceAllocation needs 600 or more. Its share sub-object is
                            // written only when non-null and is named share, singular, unlike the
                            // shares objects elsewhere.
                            if (ESXIVersion >= 600 && spec.resourceAllocation != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.resourceAllocation.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.resourceAllocation.limit", spec.resourceAllocation.limit.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.resourceAllocation.reservation", spec.resourceAllocation.reservation.ToString());
                                if (spec.resourceAllocation.share != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.resourceAllocation.share.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.resourceAllocation.share.level", spec.resourceAllocation.share.level.ToString());
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.resourceAllocation.share.shares", spec.resourceAllocation.share.shares.ToString());
                                }
                            }
                            if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.uptCompatibilityEnabled", spec.uptCompatibilityEnabled.ToString()); }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.wakeOnLanEnabled", spec.wakeOnLanEnabled.ToString());

                            // The model checks use separate if statements, so an instance of a
                            // derived type also passes the check for its parent type. The nested
                            // Vmxnet checks below rely on that.
                            if (dev is VirtualE1000) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.type", "VirtualE1000"); }
                            if (dev is VirtualE1000e) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.type", "VirtualE1000e"); }
                            // SR-IOV cards store allowGuestOSMtuChange and, when sriovBacking
                            // exists, its physical and virtual function backings, flattened under
                            // the VirtualSriovEthernetCard.sriovBacking. prefix.
                            if (dev is VirtualSriovEthernetCard)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.type", "VirtualSriovEthernetCard");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.allowGuestOSMtuChange", (dev as VirtualSriovEthernetCard).allowGuestOSMtuChange.ToString());
                                if ((dev as VirtualSriovEthernetCard).sriovBacking != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.present", "TRUE");
                                    if ((dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.present", "TRUE");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceId", (dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking.deviceId);
                                        // deviceName and useAutoDetect are read through a cast to
                                        // VirtualDeviceDeviceBackingInfo, while deviceId, id,
                                        // systemId and vendorId are read from the typed backing
                                        // directly. The cast throws InvalidCastException if the
                                        // object is not of that type, and the outer catch turns
                                        // that into a false return.
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)(dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.id", (dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.systemId", (dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)(dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking).useAutoDetect.ToString()); 
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.vendorId", (dev as VirtualSriovEthernetCard).sriovBacking.physicalFunctionBacking.vendorId.ToString()); 
                                    }
                                    if ((dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.present", "TRUE");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceId", (dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)(dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.id", (dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.systemId", (dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)(dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking).useAutoDetect.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.vendorId", (dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionBacking.vendorId.ToString()); 
                                    }

                                    // virtualFunctionIndex is written whenever sriovBacking
                                    // exists, even when both function backings are null.
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.sriovBacking.virtualFunctionIndex", (dev as VirtualSriovEthernetCard).sriovBacking.virtualFunctionIndex.ToString());
                                }
                                // The DVX backing needs 800 or more and sits inside an empty
                                // catch, so any exception while reading it, such as one from a
                                // null configParams, skips the rest of these keys.
                                if (ESXIVersion >= 800)
                                {
                                    try
                                    {
                                        if ((dev as VirtualSriovEthernetCard).dvxBackingInfo != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.dvxBackingInfo.present", "TRUE");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.dvxBackingInfo.deviceClass", (dev as VirtualSriovEthernetCard).dvxBackingInfo.deviceClass.ToString());
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.dvxBackingInfo.configParams.count", (dev as VirtualSriovEthernetCard).dvxBackingInfo.configParams.Count().ToString());
                                            for (int i = 0; i < (dev as VirtualSriovEthernetCard).dvxBackingInfo.configParams.Count(); i++)
                                            {
                                                // Each config parameter is stored as its key and
                                                // value joined by a colon, so a parameter with key
                                                // mtu and value 9000 becomes the string mtu:9000.
                                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSriovEthernetCard.dvxBackingInfo.configParams" + i, (dev as VirtualSriovEthernetCard).dvxBackingInfo.configParams[i].key + ":" + (dev as VirtualSriovEthernetCard).dvxBackingInfo.configParams[i].value);
                                            }
                                        }
                                    }
                                    catch { }
                                }

                            }
                            // PCNet32 and Vmxnet cards get their own model names; Vmxnet models
                            // also store VirtualVmxnet.type.
                            if (dev is VirtualPCNet32) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.type", "VirtualPCNet32"); }
                            if (dev is VirtualVmxnet)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualEthernetCard.type", "VirtualVmxnet");
                                if (dev is VirtualVmxnet2) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualVmxnet.type", "VirtualVmxnet2"); }
                                // Vrdma is tested inside the Vmxnet3 block and checked first, so a
                                // Vrdma card records VirtualVmxnet3Vrdma and skips the plain
                                // Vmxnet3 branch.
                                if (dev is VirtualVmxnet3)
                                {
                                    if (dev is VirtualVmxnet3Vrdma) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualVmxnet.type", "VirtualVmxnet3Vrdma"); }
                                    else
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualVmxnet.type", "VirtualVmxnet3");
                                        
                                        // uptv2Enabled needs 800 or more and is written as
                                        // uppercase TRUE or FALSE rather than the True/False from
                                        // bool.ToString used elsewhere; an exception here is
                                        // swallowed.
                                        if (ESXIVersion >= 800)
                                        {
                                            try
                                            {
                                                if ((dev as VirtualVmxnet3).uptv2Enabled)
                                                {
                                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualVmxnet3Vrdma.uptv2Enabled", "TRUE"); 
                                                }
                                                else
                                                {
                                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualVmxnet3Vrdma.uptv2Enabled", "FALSE");
                                                }                                                

                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }

                        // Video card settings: graphicsMemorySizeInKB needs 600 or more and
                        // use3dRenderer needs 510, while the rest are written for any version.
                        if (dev is VirtualMachineVideoCard)
                        {
                            VirtualMachineVideoCard spec = (VirtualMachineVideoCard)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualMachineVideoCard.enable3DSupport", spec.enable3DSupport.ToString());
                            if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualMachineVideoCard.graphicsMemorySizeInKB", spec.graphicsMemorySizeInKB.ToString()); }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualMachineVideoCard.numDisplays", spec.numDisplays.ToString());
                            if (ESXIVersion >= 510) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualMachineVideoCard.use3dRenderer", spec.use3dRenderer); }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualMachineVideoCard.useAutoDetect", spec.useAutoDetect.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualMachineVideoCard.videoRamSizeInKB", spec.videoRamSizeInKB.ToString());

                        }

                        // Controllers record the lowercase key type=VirtualController and
                        // busNumber, then their integer device list in count-and-index form, then
                        // one block per controller kind.
                        if (dev is VirtualController)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "type", "VirtualController");
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "busNumber", (dev as VirtualController).busNumber.ToString());

                            if ((dev as VirtualController).device != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "device.present", "True");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "device.Count", (dev as VirtualController).device.Count().ToString());
                                int i = 0;
                                // Each attached entry is an integer written through ToString under
                                // device.N, with N counting from 0.
                                foreach(int dv in (dev as VirtualController).device)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "device." + i, dv.ToString());
                                    i++;
                                }
                            }
                            // IDE, PCI, PS/2 and SIO controllers are marked excluded like the
                            // keyboard and pointing devices, again without skipping any of their
                            // keys.
                            if (dev is VirtualIDEController || dev is VirtualPCIController || dev is VirtualPS2Controller || dev is VirtualSIOController)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "excluded", "True");
                            }
                            if (dev is VirtualNVMEController)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualNVMEController");
                            }
                            // SATA controllers record VirtualSATAController; the AHCI kind, tested
                            // inside this block, also gets VirtualSATAController.Type.
                            if (dev is VirtualSATAController)
                            {

                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualSATAController");
                                if (dev is VirtualAHCIController)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualSATAController.Type", "virtualAHCIController");
                                }
                            }
                            if (dev is VirtualUSBXHCIController)
                            {
                                VirtualUSBXHCIController spec = (VirtualUSBXHCIController)dev;
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "virtualUSBXHCIController");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualUSBXHCIController.autoConnectDevices", spec.autoConnectDevices.ToString());
                            }
                            // SCSI controllers store hotAddRemove, scsiCtlrUnitNumber and
                            // sharedBus, then the concrete adapter model in
                            // virtualSCSIController.type.
                            if (dev is VirtualSCSIController)
                            {

                                VirtualSCSIController spec = (VirtualSCSIController)dev;
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualSCSIController");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.hotAddRemove", spec.hotAddRemove.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.scsiCtlrUnitNumber", spec.scsiCtlrUnitNumber.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.sharedBus", spec.sharedBus.ToString());
                                if (dev is ParaVirtualSCSIController) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.type", "ParaVirtualSCSIController"); }
                                if (dev is VirtualBusLogicController) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.type", "VirtualBusLogicController"); }
                                if (dev is VirtualLsiLogicController) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.type", "VirtualLsiLogicController"); }
                                if (dev is VirtualLsiLogicSASController) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "virtualSCSIController.type", "VirtualLsiLogicSASController"); }
                            }
                            // USB controllers store autoConnectDevices and ehciEnabled under keys
                            // prefixed VirtualUSBController.
                            if (dev is VirtualUSBController)
                            {
                                VirtualUSBController spec = (VirtualUSBController)dev;
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "virtualUSBController");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSBController.autoConnectDevices", spec.autoConnectDevices.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualUSBController.ehciEnabled", spec.ehciEnabled.ToString());
                            }
                            if (dev is VirtualNVDIMMController) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualNVDIMMController"); }
                        }
                        // The NVDIMM, TPM and watchdog blocks sit outside the VirtualController
                        // block, but they still record their kind under the VirtualController.Type
                        // key.
                        if (dev is VirtualNVDIMM)
                        {
                            VirtualNVDIMM spec = (VirtualNVDIMM)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualNVDIMM");
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualNVDIMM.capacityInMB", spec.capacityInMB.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualNVDIMM.configuredCapacityInMB", spec.configuredCapacityInMB.ToString());
                        }
                        if (dev is VirtualTPM)
                        {
                            VirtualTPM spec = (VirtualTPM)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualTPM");
                            // Certificates are taken as an array of byte arrays, each base64
                            // encoded and joined with commas, a character base64 text never
                            // contains. Two certificates with bytes 01 and 02 03 give AQ==,AgM=; a
                            // null field writes an empty value, so the key is always present.
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualTPM.endorsementKeyCertificate", spec.endorsementKeyCertificate == null ? "" : String.Join(",", Array.ConvertAll((byte[][])spec.endorsementKeyCertificate, Convert.ToBase64String)));
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualTPM.endorsementKeyCertificateSigningRequest", spec.endorsementKeyCertificateSigningRequest == null ? "" : String.Join(",", Array.ConvertAll((byte[][])spec.endorsementKeyCertificateSigningRequest, Convert.ToBase64String)));
                        }
                        if (dev is VirtualWDT)
                        {
                            VirtualWDT spec = (VirtualWDT)dev;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualController.Type", "VirtualWDT");
                            // Watchdog state is written as uppercase TRUE or FALSE by explicit
                            // branches rather than ToString, for both running and runOnBoot.
                            if (spec.running)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualWDT.running", "TRUE");
                            }
                            else
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualWDT.running", "FALSE");
                            }
                            if (spec.runOnBoot)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualWDT.runOnBoot", "TRUE");
                            }
                            else
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualWDT.runOnBoot", "FALSE");
                            }
                        }

                        // The backing is handled after all device-specific keys. A null backing
                        // writes no backing keys, and the device still counts as saved.
                        VirtualDeviceBackingInfo bak = dev.backing;

                        if (bak != null)
                        {
                            // isValidBackingInfo decides whether the backing is saved. A false
                            // result goes to the else branch, which logs, sets the result to false
                            // and breaks out of the device loop, leaving this device's section
                            // without backing keys and Dcounter not advanced.
                            if (isValidBackingInfo(bak))
                            {
                                // specificbacking holds the backing's ToString text, and
                                // bakingType (spelled that way in every key) holds the base
                                // backing family. The concrete kind then goes into a key prefixed
                                // with the family name, such as
                                // VirtualDeviceDeviceBackingInfo.bakingType.
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "specificbacking", bak.ToString());
                                // Device-backed kinds share deviceName and useAutoDetect, written
                                // before the concrete kind checks.
                                if (bak is VirtualDeviceDeviceBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualDeviceDeviceBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deviceName", (bak as VirtualDeviceDeviceBackingInfo).deviceName);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.useAutoDetect", (bak as VirtualDeviceDeviceBackingInfo).useAutoDetect.ToString());

                                    if (bak is VirtualCdromAtapiBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromAtapiBackingInfo"); }
                                    if (bak is VirtualCdromPassthroughBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromPassthroughBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.exclusive", (bak as VirtualCdromPassthroughBackingInfo).exclusive.ToString());
                                    }
                                    // Raw disk version 2 writes changeId and descriptorFileName,
                                    // sharing at 600 or more, and uuid only when set. The
                                    // partitioned variant is tested inside this block, so it gets
                                    // these keys plus its partition list and writes its own kind
                                    // name to the same bakingType key.
                                    if (bak is VirtualDiskRawDiskVer2BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskRawDiskVer2BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.changeId", (bak as VirtualDiskRawDiskVer2BackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.descriptorFileName", (bak as VirtualDiskRawDiskVer2BackingInfo).descriptorFileName);
                                        if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.sharing", (bak as VirtualDiskRawDiskVer2BackingInfo).sharing); }
                                        if ((bak as VirtualDiskRawDiskVer2BackingInfo).uuid != null) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.uuid", (bak as VirtualDiskRawDiskVer2BackingInfo).uuid); }


                                        if (bak is VirtualDiskPartitionedRawDiskVer2BackingInfo)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskPartitionedRawDiskVer2BackingInfo");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.partition.count", (bak as VirtualDiskPartitionedRawDiskVer2BackingInfo).partition.Count().ToString());

                                            int i = 0;
                                            // Partitions are integers listed as
                                            // backing.partition.N from 0, after their count.
                                            foreach (int j in (bak as VirtualDiskPartitionedRawDiskVer2BackingInfo).partition)
                                            {
                                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.partition." + i, j.ToString());
                                                i++;
                                            }
                                        }


                                    }
                                    if (bak is VirtualEthernetCardLegacyNetworkBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardLegacyNetworkBackingInfo"); }
                                    // Network backings store inPassthroughMode only below 400, and
                                    // store the network reference as its type and Value strings
                                    // when a network is set.
                                    if (bak is VirtualEthernetCardNetworkBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardNetworkBackingInfo");
                                        if (ESXIVersion < 400) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.inPassthroughMode", (bak as VirtualEthernetCardNetworkBackingInfo).inPassthroughMode.ToString()); }
                                        if ((bak as VirtualEthernetCardNetworkBackingInfo).network != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.network.type", (bak as VirtualEthernetCardNetworkBackingInfo).network.type);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.network.Value", (bak as VirtualEthernetCardNetworkBackingInfo).network.Value);
                                        }
                                    }
                                    if (bak is VirtualFloppyDeviceBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualFloppyDeviceBackingInfo"); }
                                    if (bak is VirtualParallelPortDeviceBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualParallelPortDeviceBackingInfo"); }
                                    // PCI passthrough backings store four identifiers; only
                                    // vendorId needs ToString, and the others are strings.
                                    if (bak is VirtualPCIPassthroughDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPCIPassthroughDeviceBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deviceId", (bak as VirtualPCIPassthroughDeviceBackingInfo).deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.id", (bak as VirtualPCIPassthroughDeviceBackingInfo).id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.systemId", (bak as VirtualPCIPassthroughDeviceBackingInfo).systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.vendorId", (bak as VirtualPCIPassthroughDeviceBackingInfo).vendorId.ToString());

                                    }
                                    if (bak is VirtualPointingDeviceDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPointingDeviceDeviceBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.hostPointingDevice", (bak as VirtualPointingDeviceDeviceBackingInfo).hostPointingDevice);
                                    }
                                    if (bak is VirtualSCSIPassthroughDeviceBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSCSIPassthroughDeviceBackingInfo"); }
                                    if (bak is VirtualSerialPortDeviceBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSerialPortDeviceBackingInfo"); }
                                    if (bak is VirtualSoundCardDeviceBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSoundCardDeviceBackingInfo"); }
                                    if (bak is VirtualUSBRemoteHostBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBRemoteHostBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.hostname", (bak as VirtualUSBRemoteHostBackingInfo).hostname);
                                    }
                                    if (bak is VirtualUSBUSBBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBUSBBackingInfo"); }
                                }
                                // File-backed kinds share backingObjectId (550 or more), the
                                // datastore reference's Value when a datastore is set, and
                                // fileName.
                                if (bak is VirtualDeviceFileBackingInfo)
                                {

                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualDeviceFileBackingInfo");
                                    if (ESXIVersion >= 550) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.backingObjectId", (bak as VirtualDeviceFileBackingInfo).backingObjectId); }
                                    if ((bak as VirtualDeviceFileBackingInfo).datastore != null) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.datastore", (bak as VirtualDeviceFileBackingInfo).datastore.Value); }
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.fileName", (bak as VirtualDeviceFileBackingInfo).fileName);

                                    if (bak is VirtualCdromIsoBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualCdromIsoBackingInfo"); }
                                    // Flat version 1 disks store contentId, diskMode, split and
                                    // writeThrough.
                                    if (bak is VirtualDiskFlatVer1BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer1BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.contentId", (bak as VirtualDiskFlatVer1BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.diskMode", (bak as VirtualDiskFlatVer1BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.split", (bak as VirtualDiskFlatVer1BackingInfo).split.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.writeThrough", (bak as VirtualDiskFlatVer1BackingInfo).writeThrough.ToString());


                                    }
                                    // Flat version 2 disks carry the most keys. The delta disk
                                    // format needs 500, its variant 600, grain size 510,
                                    // digestEnabled 500, the encryption keyId block 650 when set,
                                    // and sharing 600. contentId, changeId, diskMode,
                                    // eagerlyScrub, split, thinProvisioned and writeThrough are
                                    // written for every version.
                                    if (bak is VirtualDiskFlatVer2BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer2BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.contentId", (bak as VirtualDiskFlatVer2BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.changeId", (bak as VirtualDiskFlatVer2BackingInfo).changeId);
                                        if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deltaDiskFormat", (bak as VirtualDiskFlatVer2BackingInfo).deltaDiskFormat); }
                                        if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deltaDiskFormatVariant", (bak as VirtualDiskFlatVer2BackingInfo).deltaDiskFormatVariant); }
                                        if (ESXIVersion >= 510) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deltaGrainSize", (bak as VirtualDiskFlatVer2BackingInfo).deltaGrainSize.ToString()); }
                                        if (ESXIVersion >= 500) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.digestEnabled", (bak as VirtualDiskFlatVer2BackingInfo).digestEnabled.ToString()); }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.diskMode", (bak as VirtualDiskFlatVer2BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.eagerlyScrub", (bak as VirtualDiskFlatVer2BackingInfo).eagerlyScrub.ToString());
                                        // The encryption key id is flattened to keyId.keyId and
                                        // keyId.providerId.id with its own present marker, in the
                                        // same form used for the tools customization key.
                                        if (ESXIVersion >= 650 && (bak as VirtualDiskFlatVer2BackingInfo).keyId != null) {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.present", "True");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.keyId", (bak as VirtualDiskFlatVer2BackingInfo).keyId.keyId);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.providerId.id", (bak as VirtualDiskFlatVer2BackingInfo).keyId.providerId.id);
                                        }
                                        if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.sharing", (bak as VirtualDiskFlatVer2BackingInfo).sharing); }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.split", (bak as VirtualDiskFlatVer2BackingInfo).split.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.thinProvisioned", (bak as VirtualDiskFlatVer2BackingInfo).thinProvisioned.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.writeThrough", (bak as VirtualDiskFlatVer2BackingInfo).writeThrough.ToString());
                                        if ((bak as VirtualDiskFlatVer2BackingInfo).uuid != null) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.uuid", (bak as VirtualDiskFlatVer2BackingInfo).uuid); }


                                    }
                                    // Raw disk mapping stores compatibilityMode, deviceName and
                                    // lunUuid alongside the shared disk keys; sharing needs 600 or
                                    // more.
                                    if (bak is VirtualDiskRawDiskMappingVer1BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskRawDiskMappingVer1BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.changeId", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.compatibilityMode", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).compatibilityMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.contentId", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deviceName", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.diskMode", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.lunUuid", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).lunUuid);
                                        if (ESXIVersion >= 600) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.sharing", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).sharing); }
                                        if ((bak as VirtualDiskRawDiskMappingVer1BackingInfo).uuid != null) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.uuid", (bak as VirtualDiskRawDiskMappingVer1BackingInfo).uuid); }

                                    }
                                    // SE sparse disks write deltaDiskFormat, digestEnabled and
                                    // grainSize without version gates; only the keyId block is
                                    // gated, at 650.
                                    if (bak is VirtualDiskSeSparseBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSeSparseBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.contentId", (bak as VirtualDiskSeSparseBackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.changeId", (bak as VirtualDiskSeSparseBackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deltaDiskFormat", (bak as VirtualDiskSeSparseBackingInfo).deltaDiskFormat);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.digestEnabled", (bak as VirtualDiskSeSparseBackingInfo).digestEnabled.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.diskMode", (bak as VirtualDiskSeSparseBackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.grainSize", (bak as VirtualDiskSeSparseBackingInfo).grainSize.ToString());
                                        if (ESXIVersion >= 650 && (bak as VirtualDiskSeSparseBackingInfo).keyId != null) {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.present", "True");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.keyId", (bak as VirtualDiskSeSparseBackingInfo).keyId.keyId);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.providerId.id", (bak as VirtualDiskSeSparseBackingInfo).keyId.providerId.id);                                            
                                        }
                                        if ((bak as VirtualDiskSeSparseBackingInfo).uuid != null) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.uuid", (bak as VirtualDiskSeSparseBackingInfo).uuid); }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.writeThrough", (bak as VirtualDiskSeSparseBackingInfo).writeThrough.ToString());
                                    }
                                    // Sparse version 1 disks record spaceUsedInKB next to the
                                    // usual mode, split and write-through keys.
                                    if (bak is VirtualDiskSparseVer1BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSparseVer1BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.contentId", (bak as VirtualDiskSparseVer1BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.diskMode", (bak as VirtualDiskSparseVer1BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.spaceUsedInKB", (bak as VirtualDiskSparseVer1BackingInfo).spaceUsedInKB.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.split", (bak as VirtualDiskSparseVer1BackingInfo).split.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.writeThrough", (bak as VirtualDiskSparseVer1BackingInfo).writeThrough.ToString());
                                    }
                                    // Sparse version 2 disks add the gated keyId block and a uuid
                                    // written only when set.
                                    if (bak is VirtualDiskSparseVer2BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSparseVer2BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.changeId", (bak as VirtualDiskSparseVer2BackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.contentId", (bak as VirtualDiskSparseVer2BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.diskMode", (bak as VirtualDiskSparseVer2BackingInfo).diskMode);
                                        if (ESXIVersion >= 650 && (bak as VirtualDiskSparseVer2BackingInfo).keyId != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.present", "True");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.keyId", (bak as VirtualDiskSparseVer2BackingInfo).keyId.keyId);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.keyId.providerId.id", (bak as VirtualDiskSparseVer2BackingInfo).keyId.providerId.id);
                                        }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.spaceUsedInKB", (bak as VirtualDiskSparseVer2BackingInfo).spaceUsedInKB.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.split", (bak as VirtualDiskSparseVer2BackingInfo).split.ToString());
                                        if ((bak as VirtualDiskSparseVer2BackingInfo).uuid != null) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.uuid", (bak as VirtualDiskSparseVer2BackingInfo).uuid); }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.writeThrough", (bak as VirtualDiskSparseVer2BackingInfo).writeThrough.ToString());


                                    }
                                    // Floppy image, parallel port file and serial port file
                                    // backings store only their kind name beyond the shared file
                                    // keys.
                                    if (bak is VirtualFloppyImageBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualFloppyImageBackingInfo"); }
                                    if (bak is VirtualParallelPortFileBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualParallelPortFileBackingInfo"); }
                                    if (bak is VirtualSerialPortFileBackingInfo) { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceFileBackingInfo.bakingType", "VirtualSerialPortFileBackingInfo"); }
                                }
                                // Pipe backings store pipeName; serial port pipes add endpoint and
                                // noRxLoss.
                                if (bak is VirtualDevicePipeBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualDevicePipeBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.pipeName", (bak as VirtualDevicePipeBackingInfo).pipeName);

                                    if (bak is VirtualSerialPortPipeBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDevicePipeBackingInfo.bakingType", "VirtualSerialPortPipeBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.endpoint", (bak as VirtualSerialPortPipeBackingInfo).endpoint);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.noRxLoss", (bak as VirtualSerialPortPipeBackingInfo).noRxLoss.ToString());

                                    }
                                }
                                // Remote device backings share deviceName and useAutoDetect, then
                                // record one of four concrete kinds. Remote passthrough CD-ROMs
                                // add exclusive, and remote USB clients add hostname.
                                if (bak is VirtualDeviceRemoteDeviceBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualDeviceRemoteDeviceBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.deviceName", (bak as VirtualDeviceRemoteDeviceBackingInfo).deviceName);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.useAutoDetect", (bak as VirtualDeviceRemoteDeviceBackingInfo).useAutoDetect.ToString());

                                    if (bak is VirtualCdromRemoteAtapiBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemoteAtapiBackingInfo");
                                    }
                                    if (bak is VirtualCdromRemotePassthroughBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemotePassthroughBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.exclusive", (bak as VirtualCdromRemotePassthroughBackingInfo).exclusive.ToString());
                                    }
                                    if (bak is VirtualFloppyRemoteDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualFloppyRemoteDeviceBackingInfo");
                                    }
                                    if (bak is VirtualUSBRemoteClientBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualUSBRemoteClientBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.hostname", (bak as VirtualUSBRemoteClientBackingInfo).hostname);
                                    }
                                }
                                // URI backings store direction, proxyURI and serviceURI; serial
                                // port URI backings add only their kind name.
                                if (bak is VirtualDeviceURIBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualDeviceURIBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.direction", (bak as VirtualDeviceURIBackingInfo).direction);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.proxyURI", (bak as VirtualDeviceURIBackingInfo).proxyURI);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.serviceURI", (bak as VirtualDeviceURIBackingInfo).serviceURI);
                                    if (bak is VirtualSerialPortURIBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualDeviceURIBackingInfo.bakingType", "VirtualSerialPortURIBackingInfo");
                                    }
                                }
                                // Distributed port backings write connectionCookie, portgroupKey,
                                // portKey and switchUuid under a port. prefix when the port object
                                // is set, and only the bakingType otherwise.
                                if (bak is VirtualEthernetCardDistributedVirtualPortBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualEthernetCardDistributedVirtualPortBackingInfo");
                                    if ((bak as VirtualEthernetCardDistributedVirtualPortBackingInfo).port != null) {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.port.present", "True");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.port.connectionCookie", (bak as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.connectionCookie.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.port.portgroupKey", (bak as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.portgroupKey);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.port.portKey", (bak as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.portKey);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.port.switchUuid", (bak as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.switchUuid);
                                    }
                                }
                                // Opaque network backings store the network id and type strings.
                                if (bak is VirtualEthernetCardOpaqueNetworkBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualEthernetCardOpaqueNetworkBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.opaqueNetworkId", (bak as VirtualEthernetCardOpaqueNetworkBackingInfo).opaqueNetworkId);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.opaqueNetworkType", (bak as VirtualEthernetCardOpaqueNetworkBackingInfo).opaqueNetworkType);
                                }

                                // Plugin backings record their family. The vGPU kind adds vgpu,
                                // followed by version-gated migration keys.
                                if (bak is VirtualPCIPassthroughPluginBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualPCIPassthroughPluginBackingInfo");

                                    if (bak is VirtualPCIPassthroughVmiopBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "VirtualPCIPassthroughPluginBackingInfo.bakingType", "VirtualPCIPassthroughVmiopBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.vgpu", (bak as VirtualPCIPassthroughVmiopBackingInfo).vgpu);
                                        // migrateSupported needs 700 or more and is written as
                                        // TRUE or FALSE inside an empty catch, so a failure here
                                        // is ignored.
                                        if (ESXIVersion >= 700) {
                                            try 
                                            {
                                                 if ((bak as VirtualPCIPassthroughVmiopBackingInfo).migrateSupported) {
                                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.migrateSupported", "TRUE");
                                            } else { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.migrateSupported", "FALSE"); }
                                            }
                                            catch { }
                                        }

                                        // At 800 or more, two more vGPU keys are tried, each in
                                        // its own empty catch, so a failure reading the data size
                                        // does not stop the capability flag from being written.
                                        if (ESXIVersion >= 800)
                                        {
                                            try
                                            {
                                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.vgpuMigrateDataSizeMB", (bak as VirtualPCIPassthroughVmiopBackingInfo).vgpuMigrateDataSizeMB.ToString());

                                            }
                                            catch { }

                                            try
                                            {
                                                if ((bak as VirtualPCIPassthroughVmiopBackingInfo).enhancedMigrateCapability)
                                                {
                                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.enhancedMigrateCapability", "TRUE");
                                                }
                                                else { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.enhancedMigrateCapability", "FALSE"); }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                // Thin print serial backings store only their family name.
                                if (bak is VirtualSerialPortThinPrintBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualSerialPortThinPrintBackingInfo");
                                }
                                // A standalone SR-IOV backing uses the same fields as the
                                // sriovBacking block of SR-IOV cards, here under the shorter
                                // backing. prefix.
                                if (bak is VirtualSriovEthernetCardSriovBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualSriovEthernetCardSriovBackingInfo");
                                    if ((bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.present", "True");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)(bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.deviceId", (bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.id", (bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.systemId", (bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)(bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking).useAutoDetect.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.physicalFunctionBacking.vendorId", (bak as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.vendorId.ToString());
                                    }
                                    if ((bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.present", "True");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)(bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.deviceId", (bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.id", (bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.systemId", (bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)(bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking).useAutoDetect.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionBacking.vendorId", (bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.vendorId.ToString());
                                    }
                                    // virtualFunctionIndex is written even when both function
                                    // backings are null.
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.virtualFunctionIndex", (bak as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionIndex.ToString());

                                }
                                // Dynamic PCI passthrough backings skip assignedId and customLabel
                                // when they are null or empty, so an unset label leaves no key.
                                if (bak is VirtualPCIPassthroughDynamicBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "bakingType", "VirtualPCIPassthroughDynamicBackingInfo");
                                    if ((bak as VirtualPCIPassthroughDynamicBackingInfo).assignedId != null && (bak as VirtualPCIPassthroughDynamicBackingInfo).assignedId != "") { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.assignedId", (bak as VirtualPCIPassthroughDynamicBackingInfo).assignedId); }
                                    if ((bak as VirtualPCIPassthroughDynamicBackingInfo).customLabel != null && (bak as VirtualPCIPassthroughDynamicBackingInfo).customLabel != "") { ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.customLabel", (bak as VirtualPCIPassthroughDynamicBackingInfo).customLabel); }
                                    if ((bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.present", "True");
                                        // allowedDevice entries are written as five parallel lists
                                        // with the index at the end of each key: entry 0 gives
                                        // backing.allowedDevice.deviceId.0,
                                        // backing.allowedDevice.revisionId.0, and so on for the
                                        // other three fields.
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.count", (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice.Count().ToString());
                                        for (int i = 0; i < (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice.Count(); i++)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.deviceId." + i, (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice[i].deviceId.ToString()); 
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.revisionId." + i, (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice[i].revisionId.ToString());
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.subDeviceId." + i, (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice[i].subDeviceId.ToString());
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.subVendorId." + i, (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice[i].subVendorId.ToString());
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + Dcounter, "backing.allowedDevice.vendorId." + i, (bak as VirtualPCIPassthroughDynamicBackingInfo).allowedDevice[i].vendorId.ToString());
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A rejected backing is logged to both the log and the error
                                // channel with the SVMCONF code and the backing's ToString text,
                                // before the save is abandoned.
                                GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration: Invalid BakingInfo " + bak.ToString());
                                GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid BakingInfo " + bak.ToString(), "");
                                ret = false;
                                // break leaves the foreach over devices, not just this if, so no
                                // further device sections are written. The counter is not
                                // advanced, and the method still reaches its return with false.
                                break;

                            }
                        }

                        // Advanced only for saved devices, so the section numbers run without
                        // gaps.
                        Dcounter = Dcounter + 1;
                    }
                    else
                    {
                        // A rejected device is logged the same way, with its ToString text;
                        // sections already written stay in the file.
                        GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration: Invalid Device " + dev.ToString());
                        GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid Device " + dev.ToString(), "");
                        ret = false;
                        break;
                    }
                }


            }
            catch (Exception to)
            {
                // An exception from any write above is logged by its message only, without the
                // stack trace, and the partial file is left on disk.
                GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration:" + to.Message);
                GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration:" + to.Message, "");
                ret = false;
            }


            // True only when every device and backing passed validation and no exception occurred.
            // A false value can still leave a file holding part of the configuration.
            return ret;
        }

    }
}
