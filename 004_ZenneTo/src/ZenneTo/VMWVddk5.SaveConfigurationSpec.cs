/*
 * Writes a virtual machine configuration spec, plus the host's about information, into an INI file
 * as flat section/key/value text. SaveVMConfigurationSpec is the only method here. It deletes any
 * old file, turns the host version string into one integer, and then walks the spec from top to
 * bottom. Scalar fields become keys, and optional sub-objects are written only when non-null, each
 * marked by a present key. Arrays become a count key plus indexed keys, and every device gets a
 * numbered section holding its properties and its backing. The integer version decides which
 * fields are read at all, and errors inside the write phase are logged through
 * GlobalVar.LogController and reported as a false return.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Security;

namespace ZenneTo
{
    partial class VMWVddk5
    {
        /// <summary>
        /// Returns true when every part of the spec was written, and false when a device or its
        /// backing fails a validity check or when any exception is raised inside the try block.
        /// From serviceContent only the about block is read. Despite its name,
        /// virtualMachineConfigInfo is a VirtualMachineConfigSpec, and all keys below, including
        /// the hardware ones, come from that spec. ConfigFile is the path of the INI file to build;
        /// anything already at that path is removed first.
        /// </summary>
        internal static bool SaveVMConfigurationSpec(ServiceContent serviceContent, VirtualMachineConfigSpec virtualMachineConfigInfo, string ConfigFile)
        {
            // Success starts true and only ever moves to false. Three paths set it: an invalid
            // device, an invalid backing, or an exception caught at the end. Nothing sets it back
            // to true, so one failure decides the result.
            bool Success = true;
            // The existing file is removed so each call builds the INI from nothing, and no key
            // left over from an earlier save can mix with the new values. This check and the
            // delete run outside the try block, so an I/O error here reaches the caller as an
            // exception instead of a false return.
            if (File.Exists(ConfigFile))
            {
                // delete config file
                File.Delete(ConfigFile);
            }

            try
            {
                // Every value below goes through Ini.IniWriteValue(section, key, value). Sections
                // group related fields, and keys inside a section are flat strings that often
                // carry dotted or indexed suffixes. The second constructor argument is passed as
                // false and is used only here.
                IniFile Ini = new IniFile(ConfigFile, false);
                // The host version string is reduced once to an integer that gates field access
                // throughout the method. Going by the inline comments, 500 pairs with 5.0, 510
                // with 5.1 and 650 with 6.5. For example, a host mapped to 600 passes the >= 500,
                // >= 510 and >= 600 checks, fails >= 650, and also fails the < 550 check used for
                // the network shaper.
                int version = Utilities.getESXIVersion(serviceContent.about.version);

                // The about fields are copied as plain strings into the serviceContent section,
                // with no conversion or gating, so they describe the host the spec was read from.
                Ini.IniWriteValue("serviceContent", "about.apiType", serviceContent.about.apiType);
                Ini.IniWriteValue("serviceContent", "about.apiVersion", serviceContent.about.apiVersion);
                Ini.IniWriteValue("serviceContent", "about.build", serviceContent.about.build);
                Ini.IniWriteValue("serviceContent", "about.osType", serviceContent.about.osType);
                Ini.IniWriteValue("serviceContent", "about.localeBuild", serviceContent.about.localeBuild);
                Ini.IniWriteValue("serviceContent", "about.localeVersion", serviceContent.about.localeVersion);
                // The derived integer is stored next to the raw about fields. The file therefore
                // records the exact gate value that decided which keys were written in this save.
                Ini.IniWriteValue("serviceContent", "Version", version.ToString());
                
                // Top-level scalar fields of the spec go into the virtualMachineConfigInfo
                // section, one key per field named as the field is. Booleans pass through
                // ToString(), which gives the text True or False.
                Ini.IniWriteValue("virtualMachineConfigInfo", "alternateGuestName", virtualMachineConfigInfo.alternateGuestName);
                Ini.IniWriteValue("virtualMachineConfigInfo", "annotation", virtualMachineConfigInfo.annotation);
                Ini.IniWriteValue("virtualMachineConfigInfo", "changeTrackingEnabled", virtualMachineConfigInfo.changeTrackingEnabled.ToString());
                Ini.IniWriteValue("virtualMachineConfigInfo", "changeVersion", virtualMachineConfigInfo.changeVersion);
                Ini.IniWriteValue("virtualMachineConfigInfo", "cpuHotAddEnabled", virtualMachineConfigInfo.cpuHotAddEnabled.ToString());
                Ini.IniWriteValue("virtualMachineConfigInfo", "cpuHotRemoveEnabled", virtualMachineConfigInfo.cpuHotRemoveEnabled.ToString());
                // A gated field is written only when the host number reaches the threshold. On an
                // older host the key is missing from the file altogether rather than written
                // empty, so a reader must treat an absent key as not available for that host.
                if (version >= 500)  // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "firmware", virtualMachineConfigInfo.firmware);
                }
                // This is the same 5.0 threshold as the firmware check just above, applied to a
                // separate field. Each gated field carries its own if-statement.
                if (version >= 500)  // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "guestAutoLockEnabled", virtualMachineConfigInfo.guestAutoLockEnabled.ToString());
                }
                Ini.IniWriteValue("virtualMachineConfigInfo", "guestId", virtualMachineConfigInfo.guestId);
                Ini.IniWriteValue("virtualMachineConfigInfo", "instanceUuid", virtualMachineConfigInfo.instanceUuid);
                Ini.IniWriteValue("virtualMachineConfigInfo", "locationId", virtualMachineConfigInfo.locationId);
                if (version >= 500)   // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "maxMksConnections", virtualMachineConfigInfo.maxMksConnections.ToString());
                }
                Ini.IniWriteValue("virtualMachineConfigInfo", "memoryHotAddEnabled", virtualMachineConfigInfo.memoryHotAddEnabled.ToString());
                if (version >= 500)   // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "memoryReservationLockedToMax", virtualMachineConfigInfo.memoryReservationLockedToMax.ToString());
                }
                // Thresholds differ from field to field. With a host number of 600,
                // messageBusTunnelEnabled is written here, but migrateEncryption just below needs
                // 650 and is skipped.
                if (version >= 600)   // ESXi 6.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "messageBusTunnelEnabled", virtualMachineConfigInfo.messageBusTunnelEnabled.ToString());
                }
                if (version >= 650)   // ESXi 6.5+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "migrateEncryption", virtualMachineConfigInfo.migrateEncryption);
                }
                Ini.IniWriteValue("virtualMachineConfigInfo", "name", virtualMachineConfigInfo.name);
                // nestedHVEnabled needs at least 510, so a host mapped to 500 gets no key for it,
                // while a host mapped to 510 or higher does.
                if (version >= 510)   // ESXi 5.1+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "nestedHVEnabled", virtualMachineConfigInfo.nestedHVEnabled.ToString());
                }
                Ini.IniWriteValue("virtualMachineConfigInfo", "npivDesiredNodeWwns", virtualMachineConfigInfo.npivDesiredNodeWwns.ToString());                
                Ini.IniWriteValue("virtualMachineConfigInfo", "npivDesiredPortWwns", virtualMachineConfigInfo.npivDesiredPortWwns.ToString());                
                // Arrays are saved as a count key followed by one key per element, with the
                // element index appended after a dot. For example, two node names give
                // npivNodeWorldWideName.count=2, npivNodeWorldWideName.0 and
                // npivNodeWorldWideName.1. A null array is written as a count of 0 with no element
                // keys, the same as an empty one.
                if (virtualMachineConfigInfo.npivNodeWorldWideName != null)
                {
                    // Count() here is the LINQ extension, which is why System.Linq is imported.
                    // The loop bound calls it again on every pass, and the count written and the
                    // number of element keys match.
                    Ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", virtualMachineConfigInfo.npivNodeWorldWideName.Count().ToString());
                    for (int Counter = 0; Counter < virtualMachineConfigInfo.npivNodeWorldWideName.Count(); Counter++)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName." + Counter.ToString(), virtualMachineConfigInfo.npivNodeWorldWideName[Counter].ToString());
                    }
                }
                else
                {
                    // Writing an explicit 0 for a null array means the count key is always present
                    // for this field, unlike the optional string keys further down, which are
                    // simply left out when null.
                    Ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", "0");
                }
                Ini.IniWriteValue("virtualMachineConfigInfo", "npivOnNonRdmDisks", virtualMachineConfigInfo.npivOnNonRdmDisks.ToString());                
                // The port names use the same count-plus-index scheme as the node names above,
                // including the explicit 0 count when the array is null.
                if (virtualMachineConfigInfo.npivPortWorldWideName != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", virtualMachineConfigInfo.npivPortWorldWideName.Count().ToString());
                    for (int Counter = 0; Counter < virtualMachineConfigInfo.npivPortWorldWideName.Count(); Counter++)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName." + Counter.ToString(), virtualMachineConfigInfo.npivPortWorldWideName[Counter].ToString());
                    }
                }
                else
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", "0");
                }
                Ini.IniWriteValue("virtualMachineConfigInfo", "npivTemporaryDisabled", virtualMachineConfigInfo.npivTemporaryDisabled.ToString());                
                // These three string fields are written only when non-null. A missing
                // npivWorldWideNameType, swapPlacement or uuid key therefore means the spec held
                // null for it.
                if (virtualMachineConfigInfo.npivWorldWideNameType != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "npivWorldWideNameType", virtualMachineConfigInfo.npivWorldWideNameType);                
                }
                if (virtualMachineConfigInfo.swapPlacement != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "swapPlacement", virtualMachineConfigInfo.swapPlacement);
                }
                if (virtualMachineConfigInfo.uuid != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "uuid", virtualMachineConfigInfo.uuid);                
                }
                // vAssertsEnabled and version are written with no gate and no null check. The
                // spec's version string here is separate from the host's integer under
                // serviceContent/Version.
                Ini.IniWriteValue("virtualMachineConfigInfo", "vAssertsEnabled", virtualMachineConfigInfo.vAssertsEnabled.ToString());
                Ini.IniWriteValue("virtualMachineConfigInfo", "version", virtualMachineConfigInfo.version);
                // vPMCEnabled uses the same 5.1 threshold as nestedHVEnabled, so on a given host
                // the two keys are either both present or both absent.
                if (version >= 510)   // ESXi 5.1+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo", "vPMCEnabled", virtualMachineConfigInfo.vPMCEnabled.ToString());
                }

                // Each optional sub-object gets its own section named after the spec path and
                // starts with a present key. When the object is null the whole section is left
                // out, so a missing present key means the object was null.
                if (virtualMachineConfigInfo.bootOptions != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootDelay", virtualMachineConfigInfo.bootOptions.bootDelay.ToString());
                    // The two boot retry fields share the 4.1 threshold but sit in separate
                    // if-blocks, so both appear or neither does for a given host.
                    if (version >= 410)  // ESXi 4.1+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryDelay", virtualMachineConfigInfo.bootOptions.bootRetryDelay.ToString());
                    }
                    if (version >= 410)  // ESXi 4.1+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryEnabled", virtualMachineConfigInfo.bootOptions.bootRetryEnabled.ToString());
                    }
                    // efiSecureBootEnabled needs 650 while networkBootProtocol below needs 600, so
                    // a host mapped to 600 gets only the protocol key from these two.
                    if (version >= 650)  // ESXi 6.5+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "efiSecureBootEnabled", virtualMachineConfigInfo.bootOptions.efiSecureBootEnabled.ToString());
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "enterBIOSSetup", virtualMachineConfigInfo.bootOptions.enterBIOSSetup.ToString());                    
                    if (version >= 600)  // ESXi 6.0+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "networkBootProtocol", virtualMachineConfigInfo.bootOptions.networkBootProtocol);
                    }
                    // The boot order is written only when both the 5.0 threshold is met and the
                    // array is non-null. Its keys live in the bootOptions section with a bootOrder
                    // prefix, so they sit beside the plain boot options rather than in their own
                    // section.
                    if ((version >= 500) && (virtualMachineConfigInfo.bootOptions.bootOrder != null))   // ESXi 5.0+
                    {
                        // Index is shared by all device kinds, so the positions in the file follow
                        // the order of the array. For example, a disk with key 2000 followed by a
                        // CD-ROM gives bootOrder.0.Type for the disk with
                        // bootOrder.0.deviceKey=2000, then bootOrder.1.Type for the CD-ROM.
                        int Index =0;
                        Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.count", virtualMachineConfigInfo.bootOptions.bootOrder.Count().ToString());
                        // The four type tests are independent ifs, not an else-chain. An entry
                        // matching none of them still takes up an index, but no Type key is
                        // written for it.
                        foreach (VirtualMachineBootOptionsBootableDevice device in virtualMachineConfigInfo.bootOptions.bootOrder)
                        {
                            // CD-ROM and floppy entries record only their type. Only disk and
                            // ethernet entries carry a deviceKey, because those are the only two
                            // kinds whose key is read here.
                            if (device is VirtualMachineBootOptionsBootableCdromDevice)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + Index.ToString() + ".Type", "VirtualMachineBootOptionsBootableCdromDevice");
                            }
                            if (device is VirtualMachineBootOptionsBootableDiskDevice)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + Index.ToString() + ".Type", "VirtualMachineBootOptionsBootableDiskDevice");
                                // The as-cast cannot yield null here because the enclosing is-test
                                // has already matched this same type.
                                Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + Index.ToString() + ".deviceKey", (device as VirtualMachineBootOptionsBootableDiskDevice).deviceKey.ToString());
                            }
                            if (device is VirtualMachineBootOptionsBootableEthernetDevice)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + Index.ToString() + ".Type", "VirtualMachineBootOptionsBootableEthernetDevice");
                                Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + Index.ToString() + ".deviceKey", (device as VirtualMachineBootOptionsBootableEthernetDevice).deviceKey.ToString());
                            }
                            if (device is VirtualMachineBootOptionsBootableFloppyDevice)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + Index.ToString() + ".Type", "VirtualMachineBootOptionsBootableFloppyDevice");
                            }
                            Index++;
                        }
                    }

                }
                // consolePreferences holds three boolean keys, written only when the object
                // exists.
                if (virtualMachineConfigInfo.consolePreferences != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "closeOnPowerOffOrSuspend", virtualMachineConfigInfo.consolePreferences.closeOnPowerOffOrSuspend.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "enterFullScreenOnPowerOn", virtualMachineConfigInfo.consolePreferences.enterFullScreenOnPowerOn.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "powerOnWhenOpened", virtualMachineConfigInfo.consolePreferences.powerOnWhenOpened.ToString());
                }
                // The present key is written as soon as cpuAffinity is non-null, even when its
                // affinitySet is null. In that case the section has present=True and no count key,
                // which differs from the npiv arrays that always get a count.
                if (virtualMachineConfigInfo.cpuAffinity != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "present", "True");
                    VirtualMachineAffinityInfo cpuAffinity = virtualMachineConfigInfo.cpuAffinity;
                    // affinitySet entries are written as affinitySet.0, affinitySet.1 and so on,
                    // after a count key. Each element goes through ToString().
                    if (cpuAffinity.affinitySet != null)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet.count", cpuAffinity.affinitySet.Count().ToString());
                        for (int Counter = 0; Counter < cpuAffinity.affinitySet.Count(); Counter++)
                        {

                            Ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet." + Counter.ToString(), cpuAffinity.affinitySet[Counter].ToString());
                        }
                    }
                }
                // Allocation blocks write expandableReservation, limit, overheadLimit and
                // reservation unconditionally once the block exists. The nested shares object is
                // kept in the same section under a shares.* prefix, with its own shares.present
                // flag.
                if (virtualMachineConfigInfo.cpuAllocation != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "expandableReservation", virtualMachineConfigInfo.cpuAllocation.expandableReservation.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "limit", virtualMachineConfigInfo.cpuAllocation.limit.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "overheadLimit", virtualMachineConfigInfo.cpuAllocation.overheadLimit.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "reservation", virtualMachineConfigInfo.cpuAllocation.reservation.ToString());
                    if (virtualMachineConfigInfo.cpuAllocation.shares != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.shares", virtualMachineConfigInfo.cpuAllocation.shares.shares.ToString());
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.level", virtualMachineConfigInfo.cpuAllocation.shares.level.ToString());
                    }
                }
                // Each CPUID mask entry gets its own section, with the index appended after a dot,
                // while the count stays in the parent section. For example, two entries give
                // count=2 in virtualMachineConfigInfo.cpuFeatureMask and registers in the sections
                // cpuFeatureMask.0 and cpuFeatureMask.1.
                if (virtualMachineConfigInfo.cpuFeatureMask != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "present", "TRUE");
                    Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "count", virtualMachineConfigInfo.cpuFeatureMask.Count().ToString());                    
                    // Counter starts at 0 for this array, like every other indexed list in the
                    // method except the device sections, which start at 1.
                    int Counter = 0;
                    foreach (VirtualMachineCpuIdInfoSpec CPUInfo in virtualMachineConfigInfo.cpuFeatureMask)
                    {
                        // The four registers are copied as strings exactly as the info object
                        // holds them. Only level needs ToString() to become text.
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + Counter.ToString(), "eax", CPUInfo.info.eax);
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + Counter.ToString(), "ebx", CPUInfo.info.ebx);
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + Counter.ToString(), "ecx", CPUInfo.info.ecx);
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + Counter.ToString(), "edx", CPUInfo.info.edx);
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + Counter.ToString(), "level", CPUInfo.info.level.ToString());
                        Ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + Counter.ToString(), "vendor", CPUInfo.info.vendor);
                        Counter++;
                    }
                }
                // Each extraConfig option gets its own numbered section holding key and value. The
                // count key here is spelled Count with a capital C, unlike the lowercase count
                // used elsewhere.
                if (virtualMachineConfigInfo.extraConfig != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.extraConfig", "present", "TRUE");
                    Ini.IniWriteValue("virtualMachineConfigInfo.extraConfig", "Count", virtualMachineConfigInfo.extraConfig.Count().ToString());                    
                    int Counter = 0;
                    foreach (OptionValue OV in virtualMachineConfigInfo.extraConfig)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.extraConfig." + Counter.ToString(), "key", OV.key);
                        // The key is always written, but the value only when non-null, and then
                        // through ToString(). An entry without a value key therefore stands for an
                        // option whose value was null.
                        if (OV.value != null)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.extraConfig." + Counter.ToString(), "value", OV.value.ToString());
                        }
                        Counter++;
                    }
                }
                // The files block holds directory and path strings for the machine. Only
                // ftMetadataDirectory is gated, at 6.0.
                if (virtualMachineConfigInfo.files != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.files", "present", "TRUE");   
                    if (version >= 600)  // ESXi 6.0+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.files", "ftMetadataDirectory", virtualMachineConfigInfo.files.ftMetadataDirectory);
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.files", "logDirectory", virtualMachineConfigInfo.files.logDirectory);
                    Ini.IniWriteValue("virtualMachineConfigInfo.files", "snapshotDirectory", virtualMachineConfigInfo.files.snapshotDirectory);
                    Ini.IniWriteValue("virtualMachineConfigInfo.files", "suspendDirectory", virtualMachineConfigInfo.files.suspendDirectory);
                    Ini.IniWriteValue("virtualMachineConfigInfo.files", "vmPathName", virtualMachineConfigInfo.files.vmPathName);
                }
                // The flags object is written to a section named virtualMachineFlagInfo, not
                // flags. A reader must look it up by that section name.
                if (virtualMachineConfigInfo.flags != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "present", "TRUE");
                    // cbrcCacheEnabled needs 650 and faultToleranceType below needs 600. The
                    // remaining flags are written for every host version once the flags object
                    // exists.
                    if (version >= 650)  // ESXi 6.5+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "cbrcCacheEnabled", virtualMachineConfigInfo.flags.cbrcCacheEnabled.ToString());                       
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "disableAcceleration", virtualMachineConfigInfo.flags.disableAcceleration.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "diskUuidEnabled", virtualMachineConfigInfo.flags.diskUuidEnabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "enableLogging", virtualMachineConfigInfo.flags.enableLogging.ToString());
                    if (version >= 600)  // ESXi 6.0+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "faultToleranceType", virtualMachineConfigInfo.flags.faultToleranceType);
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "htSharing", virtualMachineConfigInfo.flags.htSharing);
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "monitorType", virtualMachineConfigInfo.flags.monitorType);
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "recordReplayEnabled", virtualMachineConfigInfo.flags.recordReplayEnabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "runWithDebugInfo", virtualMachineConfigInfo.flags.runWithDebugInfo.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotDisabled", virtualMachineConfigInfo.flags.snapshotDisabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotLocked", virtualMachineConfigInfo.flags.snapshotLocked.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotPowerOffBehavior", virtualMachineConfigInfo.flags.snapshotPowerOffBehavior);
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "useToe", virtualMachineConfigInfo.flags.useToe.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualExecUsage", virtualMachineConfigInfo.flags.virtualExecUsage);
                    Ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualMmuUsage", virtualMachineConfigInfo.flags.virtualMmuUsage);
                }
                // ftInfo holds two optional string arrays, each with its own present and count
                // keys, then role with no gate and orphaned at 6.0.
                if (virtualMachineConfigInfo.ftInfo != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "present", "True");
                    if (virtualMachineConfigInfo.ftInfo.configPaths != null)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.count", virtualMachineConfigInfo.ftInfo.configPaths.Count().ToString());
                        // The config paths are stored as configPaths.0, configPaths.1 and so on in
                        // the ftInfo section itself. Only the flag and count keys carry the
                        // .present and .count suffixes.
                        for (int Counter = 0; Counter < virtualMachineConfigInfo.ftInfo.configPaths.Count(); Counter++)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths." + Counter.ToString(), virtualMachineConfigInfo.ftInfo.configPaths[Counter]);
                        }
                    }
                    if (virtualMachineConfigInfo.ftInfo.instanceUuids != null)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.count", virtualMachineConfigInfo.ftInfo.instanceUuids.Count().ToString());
                        for (int Counter = 0; Counter < virtualMachineConfigInfo.ftInfo.instanceUuids.Count(); Counter++)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids." + Counter.ToString(), virtualMachineConfigInfo.ftInfo.instanceUuids[Counter]);
                        }
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "role", virtualMachineConfigInfo.ftInfo.role.ToString());
                    if (version >= 600)  // ESXi 6.0+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "orphaned", virtualMachineConfigInfo.ftInfo.orphaned.ToString());
                    }
                }
                // The hardware section is always written, with present=True even though there is
                // no null test. Its values come straight from top-level spec fields such as
                // memoryMB and numCPUs, not from a nested hardware object.
                Ini.IniWriteValue("virtualMachineConfigInfo.hardware", "present", "True");
                Ini.IniWriteValue("virtualMachineConfigInfo.hardware", "memoryMB", virtualMachineConfigInfo.memoryMB.ToString());
                if (version >= 500)   // ESXi 5.0+
                {
                    // The key is numCPU, without the s, while the source field is numCPUs. A
                    // reader has to use the key name as written here.
                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware", "numCPU", virtualMachineConfigInfo.numCPUs.ToString());
                }
                // The four 5.0-gated hardware keys each have their own if-block with the same
                // threshold, so on a given host all four appear together or none do.
                if (version >= 500)   // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware", "numCoresPerSocket", virtualMachineConfigInfo.numCoresPerSocket.ToString());
                }
                if (version >= 500)   // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualICH7MPresent", virtualMachineConfigInfo.virtualICH7MPresent.ToString());
                }
                if (version >= 500)   // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualSMCPresent", virtualMachineConfigInfo.virtualSMCPresent.ToString());
                }
                // latencySensitivity is written only when both the 5.1 threshold is met and the
                // object is non-null. level and sensitivity go through ToString().
                if ((version >= 510) && (virtualMachineConfigInfo.latencySensitivity != null))   // ESXi 5.1+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "level", virtualMachineConfigInfo.latencySensitivity.level.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "sensitivity", virtualMachineConfigInfo.latencySensitivity.sensitivity.ToString());
                }
                // managedBy records the extensionKey and type strings when the host is at least
                // 500 and the object exists.
                if ((version >= 500) && (virtualMachineConfigInfo.managedBy != null))   // ESXi 5.0+
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "extensionKey", virtualMachineConfigInfo.managedBy.extensionKey);
                    Ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "type", virtualMachineConfigInfo.managedBy.type);
                }
                // This gate is inverted: memoryAffinity is written only when the host number is
                // below 600. On a host mapped to 600 or higher the section is skipped even when
                // the spec carries an affinity object.
                if ((version < 600) && (virtualMachineConfigInfo.memoryAffinity != null))   // ESXi 6.0+ is deprecated
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "present", "True");
                    // From here on, memoryAffinity follows the same present, count and index
                    // layout as cpuAffinity above, including present=True with no count when
                    // affinitySet is null.
                    VirtualMachineAffinityInfo memoryAffinity = virtualMachineConfigInfo.memoryAffinity;
                    if (memoryAffinity.affinitySet != null)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet.count", memoryAffinity.affinitySet.Count().ToString());
                        for (int Counter = 0; Counter < memoryAffinity.affinitySet.Count(); Counter++)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet." + Counter.ToString(), memoryAffinity.affinitySet[Counter].ToString());
                        }
                    }
                }
                // memoryAllocation uses the same layout as cpuAllocation, with the same keys and
                // the nested shares.* keys guarded by shares.present.
                if (virtualMachineConfigInfo.memoryAllocation != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "expandableReservation", virtualMachineConfigInfo.memoryAllocation.expandableReservation.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "limit", virtualMachineConfigInfo.memoryAllocation.limit.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "overheadLimit", virtualMachineConfigInfo.memoryAllocation.overheadLimit.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "reservation", virtualMachineConfigInfo.memoryAllocation.reservation.ToString());
                    if (virtualMachineConfigInfo.memoryAllocation.shares != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.shares", virtualMachineConfigInfo.memoryAllocation.shares.shares.ToString());
                        Ini.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.level", virtualMachineConfigInfo.memoryAllocation.shares.level.ToString());
                    }
                }
                // networkShaper is written only for host numbers below 550. For example, 510
                // writes it when present, while 550 and above never do.
                if ((version < 550) && (virtualMachineConfigInfo.networkShaper != null))  // ESXi 5.5+ is deprecated
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "averageBps", virtualMachineConfigInfo.networkShaper.averageBps.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "burstSize", virtualMachineConfigInfo.networkShaper.burstSize.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "enabled", virtualMachineConfigInfo.networkShaper.enabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "peakBps", virtualMachineConfigInfo.networkShaper.peakBps.ToString());
                }
                // repConfig is written at 600 and above. Its disk array has no null test of its
                // own, so a null disk makes Count() throw, and the catch at the end turns the
                // whole save into a false result.
                if ((version >= 600) && virtualMachineConfigInfo.repConfig != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "destination", virtualMachineConfigInfo.repConfig.destination);
                    // Each replicated disk stores diskReplicationId and key under disk.N-prefixed
                    // keys in the repConfig section, numbered from 0 in array order.
                    int Counter = 0; 
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk.count", virtualMachineConfigInfo.repConfig.disk.Count().ToString());
                    foreach (ReplicationInfoDiskSettings Disk in virtualMachineConfigInfo.repConfig.disk)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + Counter.ToString() + ".diskReplicationId", Disk.diskReplicationId);
                        Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + Counter.ToString() + ".key", Disk.key.ToString());
                        Counter++;
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "generation", virtualMachineConfigInfo.repConfig.generation.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "netCompressionEnabled", virtualMachineConfigInfo.repConfig.netCompressionEnabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "oppUpdatesEnabled", virtualMachineConfigInfo.repConfig.oppUpdatesEnabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "paused", virtualMachineConfigInfo.repConfig.paused.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "port", virtualMachineConfigInfo.repConfig.port.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "quiesceGuestEnabled", virtualMachineConfigInfo.repConfig.quiesceGuestEnabled.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "rpo", virtualMachineConfigInfo.repConfig.rpo.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "vmReplicationId", virtualMachineConfigInfo.repConfig.vmReplicationId);
                }
                // This test uses a strict greater-than, unlike the >= used elsewhere. A host
                // mapped to exactly 510 skips the section, while 550 writes it when the object is
                // present.
                if ((version > 510) && virtualMachineConfigInfo.scheduledHardwareUpgradeInfo != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "present", "True");                    
                    Ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "scheduledHardwareUpgradeStatus", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.scheduledHardwareUpgradeStatus);
                    Ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "upgradePolicy", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.upgradePolicy);
                    Ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "versionKey", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.versionKey);
                }
                // The tools block writes its script and sync flags through ToString() for every
                // host version. Only customizationKeyId and toolsInstallType are gated, both at
                // 650.
                if (virtualMachineConfigInfo.tools != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "present", "True");
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "afterPowerOn", virtualMachineConfigInfo.tools.afterPowerOn.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "afterResume", virtualMachineConfigInfo.tools.afterResume.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestReboot", virtualMachineConfigInfo.tools.beforeGuestReboot.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestShutdown", virtualMachineConfigInfo.tools.beforeGuestShutdown.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestStandby", virtualMachineConfigInfo.tools.beforeGuestStandby.ToString());
                    // The customization key is written only at 650 and above, and only when
                    // non-null. Once inside, providerId is read without a null test.
                    if ((version >= 650) && (virtualMachineConfigInfo.tools.customizationKeyId != null))   // ESXi 6.5+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.present", "True");
                        Ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.keyId", virtualMachineConfigInfo.tools.customizationKeyId.keyId);
                        Ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.providerId.id", virtualMachineConfigInfo.tools.customizationKeyId.providerId.id);
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "pendingCustomization", virtualMachineConfigInfo.tools.pendingCustomization);
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "syncTimeWithHost", virtualMachineConfigInfo.tools.syncTimeWithHost.ToString());
                    if (version >= 650)   // ESXi 6.5+
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsInstallType", virtualMachineConfigInfo.tools.toolsInstallType);
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy", virtualMachineConfigInfo.tools.toolsUpgradePolicy);
                    Ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsVersion", virtualMachineConfigInfo.tools.toolsVersion.ToString());
                }
                // vAppConfig gathers several optional arrays. eula, the supported schemes and
                // supported protocols use name.N keys, while ovfEnvironmentTransport, ovfSection,
                // product and property append the index with no dot.
                if (virtualMachineConfigInfo.vAppConfig != null)
                {
                    Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "present", "True");
                    if (virtualMachineConfigInfo.vAppConfig.eula != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.count", virtualMachineConfigInfo.vAppConfig.eula.Count().ToString());
                        // Count is a separate local in each block, restarting at 0, so every
                        // array's indexes start fresh.
                        int Count = 0;
                        foreach (string Eula in virtualMachineConfigInfo.vAppConfig.eula)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula." + Count.ToString(), Eula);               
                            Count++;                            
                        }
                    }
                    Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootRequired", virtualMachineConfigInfo.vAppConfig.installBootRequired.ToString());
                    Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootStopDelay", virtualMachineConfigInfo.vAppConfig.installBootStopDelay.ToString());
                    // ipAssignment writes its two policy strings, then two optional string arrays.
                    // Each array has its own present and count keys under an ipAssignment prefix.
                    if (virtualMachineConfigInfo.vAppConfig.ipAssignment != null)
                    {
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipAllocationPolicy", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipAllocationPolicy);
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipProtocol", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipProtocol);
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme != null)
                        {                            
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.present", "TRUE");
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme.Count().ToString());
                            int Count = 0;
                            foreach (string Value in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme." + Count.ToString(), Value);               
                                Count++;
                            } 
                        }
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol != null)
                        {                            
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.present", "TRUE");
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol.Count().ToString());
                            int Count = 0;
                            foreach (string Value in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol." + Count.ToString(), Value);               
                                Count++;
                            } 
                        }
                    }
                    // Transport entries are keyed with the index appended directly, so two entries
                    // give ovfEnvironmentTransport0 and ovfEnvironmentTransport1, next to the
                    // dotted count and present keys.
                    if (virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.count",  virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport.Count().ToString());
                        int Count =0;
                        foreach (string Value in virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport" + Count.ToString(), Value);
                            Count++;
                        }
                    }
                    // Each OVF section entry writes five fields read from Section.info, under keys
                    // such as ovfSection0.contents. The namespace field needs the @ prefix because
                    // namespace is a C# keyword.
                    if (virtualMachineConfigInfo.vAppConfig.ovfSection != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.count",  virtualMachineConfigInfo.vAppConfig.ovfSection.Count().ToString());
                        int Count =0;
                        foreach (VAppOvfSectionSpec Section in virtualMachineConfigInfo.vAppConfig.ovfSection)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + Count.ToString() + ".atEnvelopeLevel", Section.info.atEnvelopeLevel.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + Count.ToString() + ".contents", Section.info.contents);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + Count.ToString() + ".key", Section.info.key.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + Count.ToString() + ".namespace", Section.info.@namespace);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + Count.ToString() + ".type", Section.info.type);
                            Count++;
                        }
                    }
                    // Each product entry stores ten string fields from Product.info, with only key
                    // converted through ToString(). For example, the first product's vendor lands
                    // under product0.vendor.
                    if (virtualMachineConfigInfo.vAppConfig.product != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.count", virtualMachineConfigInfo.vAppConfig.product.Count().ToString());
                        int Count =0;
                        foreach (VAppProductSpec Product in virtualMachineConfigInfo.vAppConfig.product)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".appUrl", Product.info.appUrl);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".classId", Product.info.classId);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".fullVersion", Product.info.fullVersion);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".instanceId", Product.info.instanceId);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".key", Product.info.key.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".name", Product.info.name);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".productUrl", Product.info.productUrl);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".vendor", Product.info.vendor);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".vendorUrl", Product.info.vendorUrl);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + Count.ToString() + ".version", Product.info.version);
                            Count++;
                        }
                    }
                    // Property entries follow the same pattern as products, with twelve fields
                    // under keys such as property0.id and property0.value, all read from
                    // Property.info.
                    if (virtualMachineConfigInfo.vAppConfig.property != null)
                    {                        
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.present", "TRUE");
                        Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.count", virtualMachineConfigInfo.vAppConfig.property.Count().ToString());
                        int Count =0;
                        foreach (VAppPropertySpec Property in virtualMachineConfigInfo.vAppConfig.property)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".category", Property.info.category);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".classId", Property.info.classId);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".defaultValue", Property.info.defaultValue);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".description", Property.info.description);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".id", Property.info.id);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".instanceId", Property.info.instanceId);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".key", Property.info.key.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".label", Property.info.label);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".type", Property.info.type);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".typeReference", Property.info.typeReference);
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".userConfigurable", Property.info.userConfigurable.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + Count.ToString() + ".value", Property.info.value);
                            Count++;
                        }
                    }
                }
                // The device count is the full length of deviceChange, written before any device
                // is checked. deviceChange itself has no null test, so a null list makes Count()
                // throw and the save ends in the catch.
                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device", "count", virtualMachineConfigInfo.deviceChange.Count().ToString());

                // Device sections are numbered from 1, unlike every other index here. For example,
                // three valid devices give count=3 and the sections hardware.Device.1,
                // hardware.Device.2 and hardware.Device.3.
                int DevCounter = 1;
                // Each entry in deviceChange is a VirtualDeviceConfigSpec. Only its device member
                // is read; the rest of the change spec is not saved.
                foreach (VirtualDeviceConfigSpec vdi in virtualMachineConfigInfo.deviceChange)
                {
                    VirtualDevice dev = vdi.device;
                    // isValidDevice decides whether this device is saved at all. When it fails,
                    // the else branch logs, clears Success and breaks out of the loop, so no
                    // device after it is written.
                    if (isValidDevice(dev))
                    {
                        // SpecificType and Type both start as the device object's ToString() text.
                        // Type is written again further down for sound cards and ethernet cards
                        // with the family name, while SpecificType keeps the first text.
                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "SpecificType", dev.ToString());
                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "Type", dev.ToString());
                        // When connectable is null only connectable=False is written. Otherwise
                        // connectable=True is followed by the four connection fields, so a reader
                        // can test this key before looking for the connectable.* keys.
                        if (dev.connectable!=null)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "connectable", "True");
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "connectable.connected", dev.connectable.connected.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "connectable.allowGuestControl", dev.connectable.allowGuestControl.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "connectable.status", dev.connectable.status);
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "connectable.startConnected", dev.connectable.startConnected.ToString());                            
                        }
                        else
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "connectable", "False");
                        }
                        // controllerKey, key and unitNumber go through ToString(). The two
                        // deviceInfo strings are read without a null test on deviceInfo, so a
                        // device lacking it raises an exception that the outer catch handles.
                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "controllerKey", dev.controllerKey.ToString());
                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "deviceInfo.label", dev.deviceInfo.label);
                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "deviceInfo.summary", dev.deviceInfo.summary);
                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "key", dev.key.ToString());
                        // Slot numbers are recorded only at 510 and above, and only for PCI bus
                        // slot info. Other slot info kinds get no slotInfo keys at all.
                        if ((version >= 510) && (dev.slotInfo != null) && (dev.slotInfo is VirtualDevicePciBusSlotInfo))   // ESXi 5.1+
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "slotInfo.present", "True");
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "slotInfo.pciSlotNumber", ((VirtualDevicePciBusSlotInfo)(dev.slotInfo)).pciSlotNumber.ToString());
                            // A USB controller's slot info is a PCI slot info with an extra EHCI
                            // slot number. It is handled inside the PCI branch so both numbers are
                            // saved for it.
                            if (dev.slotInfo is VirtualUSBControllerPciBusSlotInfo)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "slotInfo.ehciPciSlotNumber", ((VirtualUSBControllerPciBusSlotInfo)(dev.slotInfo)).ehciPciSlotNumber.ToString());
                            }                            
                        }

                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "unitNumber", dev.unitNumber.ToString());
                        // Keyboards, pointing devices and VMCI devices still get their full
                        // section, plus an excluded=True key. The same key is set further down for
                        // four controller kinds.
                        if ((dev is VirtualKeyboard) || (dev is VirtualPointingDevice) || (dev is VirtualMachineVMCIDevice))
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "excluded", "True");
                        }
                        // A serial port adds only yieldOnPoll on top of the common keys. Its
                        // backing is handled later with the other backings.
                        if (dev is VirtualSerialPort)
                        {
                            VirtualSerialPort VSP = (VirtualSerialPort)dev;
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSerialPort.yieldOnPoll", VSP.yieldOnPoll.ToString());                                                       
                        }
                        // A sound card rewrites Type to the family name VirtualSoundCard, and
                        // VirtualSoundCard.type then records which of the three known models it
                        // is.
                        if (dev is VirtualSoundCard)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "Type", "VirtualSoundCard");
                            if (dev is VirtualEnsoniq1371)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSoundCard.type", "VirtualEnsoniq1371");
                            }
                            if (dev is VirtualHdAudioCard)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSoundCard.type", "VirtualHdAudioCard");
                            }
                            if (dev is VirtualSoundBlaster16)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSoundCard.type", "VirtualSoundBlaster16");
                            }

                        }
                        // USB devices always record connected. The family, product, speed and
                        // vendor keys follow only on hosts at 410 and above.
                        if (dev is VirtualUSB)
                        {
                            VirtualUSB VU = (VirtualUSB)dev;                            
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.connected", VU.connected.ToString());
                            if (version >= 410)  // ESXi 4.1     
                            {
                                // family and speed are optional string arrays, each stored with
                                // its own present and count keys plus one indexed key per entry
                                // under the VirtualUSB prefix.
                                if (VU.family != null)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.family.present", "TRUE");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.family.count", VU.family.Count().ToString());
                                    int Count = 0;
                                    foreach (string Family in VU.family)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.family." + Count.ToString(), Family);
                                        Count++;
                                    }
                                }
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.product", VU.product.ToString());
                                if (VU.speed != null)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.speed.present", "TRUE");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.speed.count", VU.speed.Count().ToString());
                                    int Count = 0;
                                    foreach (string Speed in VU.speed)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.speed." + Count.ToString(), Speed);
                                        Count++;
                                    }

                                }
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSB.vendor", VU.vendor.ToString());
                            }
                        }
                        // Virtual disks write a mix of gated and ungated fields. capacityInKB is
                        // written for every host, while capacityInBytes and diskObjectId need 550.
                        if (dev is VirtualDisk)
                        {
                            VirtualDisk VD = (VirtualDisk)dev;
                            if (version >= 550)  // ESXi 5.5+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.capacityInBytes", VD.capacityInBytes.ToString());
                            }
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.capacityInKB", VD.capacityInKB.ToString());
                            if (version >= 550)  // ESXi 5.5+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.diskObjectId", VD.diskObjectId);
                            }
                            // The I/O filter list is written only at 600 and above and only when
                            // non-null. It uses the same present, count and index layout as the
                            // other string arrays.
                            if (version >= 600 && (VD.iofilter != null))  // ESXi 6.0+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.iofilter.present", "TRUE");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.iofilter.count", VD.iofilter.Count().ToString());
                                int Count = 0;
                                foreach (string Filter in VD.iofilter)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.iofilter." + Count.ToString(), Filter);
                                    Count++;
                                }
                            }
                            // Per-disk shares are written only below 410. Above that, the
                            // storageIOAllocation block below carries shares instead, so these two
                            // disk blocks never both apply on one host.
                            if ((version < 410) && (VD.shares != null))  // ESXi 4.1+ is deprecated
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.shares.present", "True");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.shares.shares", VD.shares.shares.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.shares.level", VD.shares.level.ToString());                                
                            }
                            // storageIOAllocation is written only when the host number is in the
                            // range from 410 up to, but not including, 650. For example, 600
                            // writes it, while 650 and 400 do not.
                            if ((version < 650) && (version >= 410) && (VD.storageIOAllocation != null))  // ESXi 4.1+ and 6.5 is deprecated
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.storageIOAllocation.present", "TRUE");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.storageIOAllocation.limit", VD.storageIOAllocation.limit.ToString());
                                // Inside that range the reservation key needs 550 on top, so a
                                // host mapped to 510 writes limit and shares but not reservation.
                                if (version >= 550)  // ESXi 5.5+
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.storageIOAllocation.reservation", VD.storageIOAllocation.reservation.ToString());
                                }
                                if (VD.storageIOAllocation.shares != null)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.storageIOAllocation.shares.present", "TRUE");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.storageIOAllocation.shares.shares", VD.storageIOAllocation.shares.shares.ToString());
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.storageIOAllocation.shares.level", VD.storageIOAllocation.shares.level.ToString());
                                }
                            }
                            // vDiskId is written as just its id string, at 650 and above, when
                            // present. Unlike other optional objects it has no present key, so an
                            // absent id key is the only marker.
                            if ((version >= 650) && (VD.vDiskId != null))   // ESXi 6.5+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vDiskId.id", VD.vDiskId.id);
                            }
                            // The flash cache block needs 550 and a non-null object. It stores
                            // block size and reservation numbers plus three strings, under the
                            // vFlashCacheConfigInfo prefix.
                            if ((version >= 550) && (VD.vFlashCacheConfigInfo != null))   // ESXi 5.5+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.present", "TRUE");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.blockSizeInKB", VD.vFlashCacheConfigInfo.blockSizeInKB.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheConsistencyType", VD.vFlashCacheConfigInfo.cacheConsistencyType);
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheMode", VD.vFlashCacheConfigInfo.cacheMode);
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.reservationInMB", VD.vFlashCacheConfigInfo.reservationInMB.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.vFlashModule", VD.vFlashCacheConfigInfo.vFlashModule);
                            }
                        }
                        // Ethernet cards rewrite Type to VirtualEthernetCard and then store the
                        // common card fields under a virtualEthernetCard prefix. externalId and
                        // uptCompatibilityEnabled need 600.
                        if (dev is VirtualEthernetCard)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "Type", "VirtualEthernetCard");
                            VirtualEthernetCard VEC = (VirtualEthernetCard)dev;
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.addressType", VEC.addressType);
                            if (version >= 600)  // ESXi 6.0+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.externalId", VEC.externalId);
                            }
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.macAddress", VEC.macAddress);
                            // The resource allocation block needs 600 and a non-null object. Its
                            // share object is named share here, not shares, and the key names
                            // follow that spelling.
                            if ((version >= 600) && (VEC.resourceAllocation != null))  // ESXi 6.0+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.resourceAllocation.present", "TRUE");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.resourceAllocation.limit", VEC.resourceAllocation.limit.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.resourceAllocation.reservation", VEC.resourceAllocation.reservation.ToString());
                                if (VEC.resourceAllocation.share != null)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.resourceAllocation.share.present", "TRUE");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.resourceAllocation.share.level", VEC.resourceAllocation.share.level.ToString());
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.resourceAllocation.share.shares", VEC.resourceAllocation.share.shares.ToString());
                                }
                            }
                            if (version >= 600)  // ESXi 6.0+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.uptCompatibilityEnabled", VEC.uptCompatibilityEnabled.ToString());
                            }
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.wakeOnLanEnabled", VEC.wakeOnLanEnabled.ToString());

                            // The model is recorded in virtualEthernetCard.type by independent
                            // is-tests. For models matched by more than one test, each matching
                            // test writes the same key in order.
                            if (dev is VirtualE1000)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.type", "VirtualE1000");
                            }
                            if (dev is VirtualE1000e)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.type", "VirtualE1000e");
                            }
                            // An SR-IOV card adds allowGuestOSMtuChange and, when present, its
                            // backing object with physical and virtual function details under a
                            // VirtualSriovEthernetCard.sriovBacking prefix. The same data can
                            // appear again under backing.* when the device's backing is of the
                            // SR-IOV backing type.
                            if (dev is VirtualSriovEthernetCard)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.type", "VirtualSriovEthernetCard");                                
                                VirtualSriovEthernetCard VSEC = (VirtualSriovEthernetCard)dev;
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.allowGuestOSMtuChange", VSEC.allowGuestOSMtuChange.ToString());
                                if (VSEC.sriovBacking != null)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.present", "TRUE");
                                    if (VSEC.sriovBacking.physicalFunctionBacking != null)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.present", "TRUE");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceId", VSEC.sriovBacking.physicalFunctionBacking.deviceId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceName", VSEC.sriovBacking.physicalFunctionBacking.deviceName);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.id", VSEC.sriovBacking.physicalFunctionBacking.id);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.systemId", VSEC.sriovBacking.physicalFunctionBacking.systemId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.useAutoDetect", VSEC.sriovBacking.physicalFunctionBacking.useAutoDetect.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.vendorId", VSEC.sriovBacking.physicalFunctionBacking.vendorId.ToString());
                                    }
                                    if (VSEC.sriovBacking.virtualFunctionBacking != null)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.present", "TRUE");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceId", VSEC.sriovBacking.virtualFunctionBacking.deviceId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceName", VSEC.sriovBacking.virtualFunctionBacking.deviceName);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.id", VSEC.sriovBacking.virtualFunctionBacking.id);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.systemId", VSEC.sriovBacking.virtualFunctionBacking.systemId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.useAutoDetect", VSEC.sriovBacking.virtualFunctionBacking.useAutoDetect.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.vendorId", VSEC.sriovBacking.virtualFunctionBacking.vendorId.ToString());
                                    }
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionIndex", VSEC.sriovBacking.virtualFunctionIndex.ToString());
                                }
                            }
                            if (dev is VirtualPCNet32)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.type", "VirtualPCNet32");
                            }
                            // Vmxnet cards write the family name VirtualVmxnet to
                            // virtualEthernetCard.type, then VirtualVmxnet.type holds the
                            // generation.
                            if (dev is VirtualVmxnet)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualEthernetCard.type", "VirtualVmxnet");
                                if (dev is VirtualVmxnet2)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualVmxnet.type", "VirtualVmxnet2");
                                }
                                if (dev is VirtualVmxnet3)
                                {
                                    // The Vrdma test comes first, with an else, so a Vrdma card
                                    // records VirtualVmxnet3Vrdma and a plain Vmxnet3 card records
                                    // VirtualVmxnet3, without both being written.
                                    if (dev is VirtualVmxnet3Vrdma)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualVmxnet.type", "VirtualVmxnet3Vrdma");
                                    }
                                    else
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualVmxnet.type", "VirtualVmxnet3");
                                    }
                                }
                            }
                        }

                        // Video cards store 3D, display count, auto-detect and video RAM for every
                        // host. graphicsMemorySizeInKB needs 600 and use3dRenderer needs 510.
                        if (dev is VirtualMachineVideoCard)
                        {
                            VirtualMachineVideoCard VMVC = (VirtualMachineVideoCard)dev;
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualMachineVideoCard.enable3DSupport", VMVC.enable3DSupport.ToString());
                            if (version >= 600)  // ESXi 6.0+
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualMachineVideoCard.graphicsMemorySizeInKB", VMVC.graphicsMemorySizeInKB.ToString());
                            }
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualMachineVideoCard.numDisplays", VMVC.numDisplays.ToString());
                            if (version >= 510)  // ESXi 5.1                                
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualMachineVideoCard.use3dRenderer", VMVC.use3dRenderer);
                            }
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualMachineVideoCard.useAutoDetect", VMVC.useAutoDetect.ToString());
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualMachineVideoCard.videoRamSizeInKB", VMVC.videoRamSizeInKB.ToString());

                        }

                        // Controllers write a lowercase type key with the value VirtualController,
                        // plus busNumber. Their device array holds the integer keys of attached
                        // devices, stored as device.Count and device.N.
                        if (dev is VirtualController)
                        {
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "type", "VirtualController");
                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "busNumber", (dev as VirtualController).busNumber.ToString());
                            if ((dev as VirtualController).device != null)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "device.present", "True");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "device.Count", (dev as VirtualController).device.Count().ToString());
                                int Counter = 0;
                                foreach (int V in (dev as VirtualController).device)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "device." + Counter.ToString(), V.ToString());
                                    Counter++;
                                }
                            }

                            // These four controller kinds are flagged excluded=True like the
                            // keyboard and pointing devices above, but their keys are still
                            // written in full.
                            if ((dev is VirtualIDEController) || (dev is VirtualPCIController) || (dev is VirtualPS2Controller) || (dev is VirtualSIOController))
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "excluded", "True");
                            }

                            if (dev is VirtualNVMEController)
                            {
                                VirtualNVMEController VNC = (VirtualNVMEController)dev;
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualController.Type", "VirtualNVMEController");
                            }
                            // SATA controllers record VirtualController.Type. When the controller
                            // is also AHCI, VirtualSATAController.Type names that model.
                            if (dev is VirtualSATAController)
                            {
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualController.Type", "VirtualSATAController");
                                if (dev is VirtualAHCIController)
                                {
                                    VirtualAHCIController VSC = (VirtualAHCIController)dev;
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualSATAController.Type", "virtualAHCIController");
                                }
                            }
                            // XHCI and plain USB controllers both store autoConnectDevices, each
                            // under its own key prefix. The plain USB controller also records
                            // ehciEnabled.
                            if (dev is VirtualUSBXHCIController)
                            {
                                VirtualUSBXHCIController VSC = (VirtualUSBXHCIController)dev;
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualController.Type", "virtualUSBXHCIController");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualUSBXHCIController.autoConnectDevices", VSC.autoConnectDevices.ToString());
                            }
                            // SCSI controllers store hotAddRemove, the controller's own unit
                            // number and sharedBus. virtualSCSIController.type then names the
                            // model through four independent is-tests.
                            if (dev is VirtualSCSIController)
                            {
                                VirtualSCSIController VSC = (VirtualSCSIController)dev;
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualController.Type", "VirtualSCSIController");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.hotAddRemove", VSC.hotAddRemove.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.scsiCtlrUnitNumber", VSC.scsiCtlrUnitNumber.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.sharedBus", VSC.sharedBus.ToString());                                
                                if (dev is ParaVirtualSCSIController)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.type", "ParaVirtualSCSIController");
                                }
                                if (dev is VirtualBusLogicController)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.type", "VirtualBusLogicController");
                                }

                                if (dev is VirtualLsiLogicController)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.type", "VirtualLsiLogicController");
                                }

                                if (dev is VirtualLsiLogicSASController)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "virtualSCSIController.type", "VirtualLsiLogicSASController");
                                }

                            }
                            if (dev is VirtualUSBController)
                            {
                                VirtualUSBController VSC = (VirtualUSBController)dev;
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualController.Type", "virtualUSBController");
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSBController.autoConnectDevices", VSC.autoConnectDevices.ToString());
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualUSBController.ehciEnabled", VSC.ehciEnabled.ToString());
                            }
                        }

                        // A device with a null backing gets no backing keys but is still counted
                        // and numbered. Only a non-null backing that fails the validity check
                        // stops the save.
                        VirtualDeviceBackingInfo vdbi = dev.backing;
                        if (vdbi != null)
                        {
                            // isValidBackingInfo gates the backing in the same way isValidDevice
                            // gates the device. A failure logs, clears Success and breaks the
                            // device loop, and the device's own keys written above stay in its
                            // section.
                            if (isValidBackingInfo(vdbi))
                            {
                                // specificbacking keeps the backing's ToString() text. bakingType
                                // names the broad backing family, and a family-prefixed bakingType
                                // key then names the concrete backing class.
                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "specificbacking", vdbi.ToString());
                                // Host-device backings store deviceName and useAutoDetect, then a
                                // concrete type under VirtualDeviceDeviceBackingInfo.bakingType,
                                // along with any fields that only that subtype has.
                                if (vdbi is VirtualDeviceDeviceBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualDeviceDeviceBackingInfo");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deviceName", (vdbi as VirtualDeviceDeviceBackingInfo).deviceName);
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.useAutoDetect", (vdbi as VirtualDeviceDeviceBackingInfo).useAutoDetect.ToString());
                                    if (vdbi is VirtualCdromAtapiBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromAtapiBackingInfo");
                                    }
                                    if (vdbi is VirtualCdromPassthroughBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromPassthroughBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.exclusive", (vdbi as VirtualCdromPassthroughBackingInfo).exclusive.ToString());
                                    }
                                    // Raw disk ver2 backings store changeId, descriptorFileName,
                                    // sharing at 600 and above, and uuid when non-null. The
                                    // partitioned variant runs after these and also saves its
                                    // partition list.
                                    if (vdbi is VirtualDiskRawDiskVer2BackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskRawDiskVer2BackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.changeId", (vdbi as VirtualDiskRawDiskVer2BackingInfo).changeId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.descriptorFileName", (vdbi as VirtualDiskRawDiskVer2BackingInfo).descriptorFileName);
                                        if (version >= 600)  // ESXi 6.0+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.sharing", (vdbi as VirtualDiskRawDiskVer2BackingInfo).sharing);
                                        }
                                        if ((vdbi as VirtualDiskRawDiskVer2BackingInfo).uuid != null)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.uuid", (vdbi as VirtualDiskRawDiskVer2BackingInfo).uuid);
                                        }
                                        // The partitioned variant writes its class name to the
                                        // same bakingType key as the parent branch just did, and
                                        // then writes its partitions. The partition array has no
                                        // null test, so a null list ends the save in the catch.
                                        if (vdbi is VirtualDiskPartitionedRawDiskVer2BackingInfo)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskPartitionedRawDiskVer2BackingInfo");
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.partition.count", (vdbi as VirtualDiskPartitionedRawDiskVer2BackingInfo).partition.Count().ToString());
                                            int Counter = 0;
                                            foreach (int Partition in (vdbi as VirtualDiskPartitionedRawDiskVer2BackingInfo).partition)
                                            {
                                                Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.partition." + Counter.ToString(), Partition.ToString());
                                                Counter++;
                                            }
                                        }
                                    }
                                    if (vdbi is VirtualEthernetCardLegacyNetworkBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardLegacyNetworkBackingInfo");
                                    }
                                    // Network backings record the network reference as type and
                                    // Value when one exists. inPassthroughMode is written only
                                    // when the host number is below 400.
                                    if (vdbi is VirtualEthernetCardNetworkBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardNetworkBackingInfo");
                                        if (version < 400)  // vSphere 4.0 is deprecated
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.inPassthroughMode", (vdbi as VirtualEthernetCardNetworkBackingInfo).inPassthroughMode.ToString());
                                        }
                                        if ((vdbi as VirtualEthernetCardNetworkBackingInfo).network != null)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.network.type", (vdbi as VirtualEthernetCardNetworkBackingInfo).network.type);
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.network.Value", (vdbi as VirtualEthernetCardNetworkBackingInfo).network.Value);
                                        }
                                    }
                                    if (vdbi is VirtualFloppyDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualFloppyDeviceBackingInfo");
                                    }
                                    if (vdbi is VirtualParallelPortDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualParallelPortDeviceBackingInfo");
                                    }
                                    // PCI passthrough backings store deviceId, id and systemId as
                                    // strings, with vendorId converted through ToString().
                                    if (vdbi is VirtualPCIPassthroughDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPCIPassthroughDeviceBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deviceId", (vdbi as VirtualPCIPassthroughDeviceBackingInfo).deviceId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.id", (vdbi as VirtualPCIPassthroughDeviceBackingInfo).id);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.systemId", (vdbi as VirtualPCIPassthroughDeviceBackingInfo).systemId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.vendorId", (vdbi as VirtualPCIPassthroughDeviceBackingInfo).vendorId.ToString());
                                    }
                                    // Pointing-device backings record which host pointing device
                                    // is used, and USB remote host backings record the hostname.
                                    // The other device-backing subtypes here store only their
                                    // class name.
                                    if (vdbi is VirtualPointingDeviceDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPointingDeviceDeviceBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.hostPointingDevice", (vdbi as VirtualPointingDeviceDeviceBackingInfo).hostPointingDevice);
                                    }
                                    if (vdbi is VirtualSCSIPassthroughDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSCSIPassthroughDeviceBackingInfo");
                                    }
                                    if (vdbi is VirtualSerialPortDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSerialPortDeviceBackingInfo");
                                    }
                                    if (vdbi is VirtualSoundCardDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSoundCardDeviceBackingInfo");
                                    }
                                    if (vdbi is VirtualUSBRemoteHostBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBRemoteHostBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.hostname", (vdbi as VirtualUSBRemoteHostBackingInfo).hostname);
                                    }
                                    if (vdbi is VirtualUSBUSBBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBUSBBackingInfo");
                                    }
                                }
                                // File backings record fileName for every host and backingObjectId
                                // at 550 and above. For the datastore only its Value string is
                                // kept, and only when a datastore reference exists.
                                if (vdbi is VirtualDeviceFileBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualDeviceFileBackingInfo");
                                    if (version >= 550)   // ESXi 5.5+
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.backingObjectId", (vdbi as VirtualDeviceFileBackingInfo).backingObjectId);
                                    }
                                    if ((vdbi as VirtualDeviceFileBackingInfo).datastore != null)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.datastore", (vdbi as VirtualDeviceFileBackingInfo).datastore.Value);
                                    }
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.fileName", (vdbi as VirtualDeviceFileBackingInfo).fileName);
                                    if (vdbi is VirtualCdromIsoBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualCdromIsoBackingInfo");
                                    }
                                    // Flat ver1 disks store contentId, diskMode, split and
                                    // writeThrough. Flat ver2 below stores a larger set, with
                                    // several keys gated by version.
                                    if (vdbi is VirtualDiskFlatVer1BackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer1BackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.contentId", (vdbi as VirtualDiskFlatVer1BackingInfo).contentId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.diskMode", (vdbi as VirtualDiskFlatVer1BackingInfo).diskMode);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.split", (vdbi as VirtualDiskFlatVer1BackingInfo).split.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.writeThrough", (vdbi as VirtualDiskFlatVer1BackingInfo).writeThrough.ToString());
                                    }
                                    // Flat ver2 disks spread their keys over several thresholds.
                                    // For example, a host mapped to 550 gets deltaDiskFormat,
                                    // deltaGrainSize and digestEnabled, but not
                                    // deltaDiskFormatVariant or sharing, which need 600.
                                    if (vdbi is VirtualDiskFlatVer2BackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer2BackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.contentId", (vdbi as VirtualDiskFlatVer2BackingInfo).contentId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.changeId", (vdbi as VirtualDiskFlatVer2BackingInfo).changeId);
                                        if (version >= 500)  // ESXi 5.0+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deltaDiskFormat", (vdbi as VirtualDiskFlatVer2BackingInfo).deltaDiskFormat);
                                        }
                                        if (version >= 600)  // ESXi 6.0+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deltaDiskFormatVariant", (vdbi as VirtualDiskFlatVer2BackingInfo).deltaDiskFormatVariant);
                                        }
                                        if (version >= 510)  // ESXi 5.1+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deltaGrainSize", (vdbi as VirtualDiskFlatVer2BackingInfo).deltaGrainSize.ToString());
                                        }
                                        if (version >= 500)  // ESXi 5.0+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.digestEnabled", (vdbi as VirtualDiskFlatVer2BackingInfo).digestEnabled.ToString());
                                        }
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.diskMode", (vdbi as VirtualDiskFlatVer2BackingInfo).diskMode);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.eagerlyScrub", (vdbi as VirtualDiskFlatVer2BackingInfo).eagerlyScrub.ToString());
                                        // An encryption key reference is written as
                                        // backing.keyId.* only at 650 and above and only when
                                        // present. The same layout is reused by the SeSparse and
                                        // Sparse ver2 backings.
                                        if ((version >= 650) && ((vdbi as VirtualDiskFlatVer2BackingInfo).keyId != null))  // ESXi 6.5+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.present", "True");
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.keyId", (vdbi as VirtualDiskFlatVer2BackingInfo).keyId.keyId);
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.providerId.id", (vdbi as VirtualDiskFlatVer2BackingInfo).keyId.providerId.id);
                                        }
                                        if (version >= 600)  // ESXi 6.0+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.sharing", (vdbi as VirtualDiskFlatVer2BackingInfo).sharing);
                                        }
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.split", (vdbi as VirtualDiskFlatVer2BackingInfo).split.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.thinProvisioned", (vdbi as VirtualDiskFlatVer2BackingInfo).thinProvisioned.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.writeThrough", (vdbi as VirtualDiskFlatVer2BackingInfo).writeThrough.ToString());
                                        if ((vdbi as VirtualDiskFlatVer2BackingInfo).uuid != null)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.uuid", (vdbi as VirtualDiskFlatVer2BackingInfo).uuid);
                                        }
                                    }

                                    // Raw disk mapping backings store changeId, compatibilityMode,
                                    // contentId, deviceName, diskMode and lunUuid for every host,
                                    // sharing at 600 and above, and uuid when non-null.
                                    if (vdbi is VirtualDiskRawDiskMappingVer1BackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskRawDiskMappingVer1BackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.changeId", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).changeId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.compatibilityMode", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).compatibilityMode);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.contentId", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).contentId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deviceName", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).deviceName);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.diskMode", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).diskMode);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.lunUuid", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).lunUuid);
                                        if (version >= 600)  // ESXi 6.0+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.sharing", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).sharing);
                                        }

                                        if ((vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).uuid != null)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.uuid", (vdbi as VirtualDiskRawDiskMappingVer1BackingInfo).uuid);
                                        }
                                    }
                                    // SeSparse backings store their delta format, digest flag and
                                    // grain size with no version gate. Only keyId is gated, at
                                    // 650.
                                    if (vdbi is VirtualDiskSeSparseBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSeSparseBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.contentId", (vdbi as VirtualDiskSeSparseBackingInfo).contentId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.changeId", (vdbi as VirtualDiskSeSparseBackingInfo).changeId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deltaDiskFormat", (vdbi as VirtualDiskSeSparseBackingInfo).deltaDiskFormat);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.digestEnabled", (vdbi as VirtualDiskSeSparseBackingInfo).digestEnabled.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.diskMode", (vdbi as VirtualDiskSeSparseBackingInfo).diskMode);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.grainSize", (vdbi as VirtualDiskSeSparseBackingInfo).grainSize.ToString());
                                        if ((version >= 650) && ((vdbi as VirtualDiskSeSparseBackingInfo).keyId != null))  // ESXi 6.5+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.present", "True");
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.keyId", (vdbi as VirtualDiskSeSparseBackingInfo).keyId.keyId);
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.providerId.id", (vdbi as VirtualDiskSeSparseBackingInfo).keyId.providerId.id);
                                        }
                                        if ((vdbi as VirtualDiskSeSparseBackingInfo).uuid != null)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.uuid", (vdbi as VirtualDiskSeSparseBackingInfo).uuid);
                                        }
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.writeThrough", (vdbi as VirtualDiskSeSparseBackingInfo).writeThrough.ToString());
                                    }
                                    // Sparse ver1 backings store contentId, diskMode,
                                    // spaceUsedInKB, split and writeThrough, with no version gate
                                    // on any of them.
                                    if (vdbi is VirtualDiskSparseVer1BackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingTypee", "VirtualDiskSparseVer1BackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.contentId", (vdbi as VirtualDiskSparseVer1BackingInfo).contentId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.diskMode", (vdbi as VirtualDiskSparseVer1BackingInfo).diskMode);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.spaceUsedInKB", (vdbi as VirtualDiskSparseVer1BackingInfo).spaceUsedInKB.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.split", (vdbi as VirtualDiskSparseVer1BackingInfo).split.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.writeThrough", (vdbi as VirtualDiskSparseVer1BackingInfo).writeThrough.ToString());
                                    }
                                    // Sparse ver2 backings store changeId, contentId and diskMode
                                    // first, then keyId at 650 and above, then spaceUsedInKB,
                                    // split, uuid when non-null, and writeThrough.
                                    if (vdbi is VirtualDiskSparseVer2BackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSparseVer2BackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.changeId", (vdbi as VirtualDiskSparseVer2BackingInfo).changeId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.contentId", (vdbi as VirtualDiskSparseVer2BackingInfo).contentId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.diskMode", (vdbi as VirtualDiskSparseVer2BackingInfo).diskMode);
                                        if ((version >= 650) && ((vdbi as VirtualDiskSparseVer2BackingInfo).keyId != null))  // ESXi 6.5+
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.present", "True");
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.keyId", (vdbi as VirtualDiskSparseVer2BackingInfo).keyId.keyId);
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.keyId.providerId.id", (vdbi as VirtualDiskSparseVer2BackingInfo).keyId.providerId.id);
                                        }
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.spaceUsedInKB", (vdbi as VirtualDiskSparseVer2BackingInfo).spaceUsedInKB.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.split", (vdbi as VirtualDiskSparseVer2BackingInfo).split.ToString());
                                        if ((vdbi as VirtualDiskSparseVer2BackingInfo).uuid != null)
                                        {
                                            Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.uuid", (vdbi as VirtualDiskSparseVer2BackingInfo).uuid);
                                        }
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.writeThrough", (vdbi as VirtualDiskSparseVer2BackingInfo).writeThrough.ToString());
                                    }
                                    if (vdbi is VirtualFloppyImageBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualFloppyImageBackingInfo");
                                    }
                                    if (vdbi is VirtualParallelPortFileBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualParallelPortFileBackingInfo");
                                    }
                                    if (vdbi is VirtualSerialPortFileBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualSerialPortFileBackingInfo");
                                    }
                                }

                                // Pipe backings record pipeName. The serial-port variant adds the
                                // endpoint string and the noRxLoss flag.
                                if (vdbi is VirtualDevicePipeBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualDevicePipeBackingInfo");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.pipeName", (vdbi as VirtualDevicePipeBackingInfo).pipeName);
                                    if (vdbi is VirtualSerialPortPipeBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDevicePipeBackingInfo.bakingType", "VirtualSerialPortPipeBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.endpoint", (vdbi as VirtualSerialPortPipeBackingInfo).endpoint);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.noRxLoss", (vdbi as VirtualSerialPortPipeBackingInfo).noRxLoss.ToString());
                                    }
                                }

                                // Remote device backings store deviceName and useAutoDetect like
                                // host-device backings, then name their subtype under
                                // VirtualDeviceRemoteDeviceBackingInfo.bakingType.
                                if (vdbi is VirtualDeviceRemoteDeviceBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualDeviceRemoteDeviceBackingInfo");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.deviceName", (vdbi as VirtualDeviceRemoteDeviceBackingInfo).deviceName);
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.useAutoDetect", (vdbi as VirtualDeviceRemoteDeviceBackingInfo).useAutoDetect.ToString());
                                    if (vdbi is VirtualCdromRemoteAtapiBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemoteAtapiBackingInfo");
                                    }
                                    if (vdbi is VirtualCdromRemotePassthroughBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemotePassthroughBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.exclusive", (vdbi as VirtualCdromRemotePassthroughBackingInfo).exclusive.ToString());
                                    }
                                    if (vdbi is VirtualFloppyRemoteDeviceBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualFloppyRemoteDeviceBackingInfo");
                                    }
                                    if (vdbi is VirtualUSBRemoteClientBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualUSBRemoteClientBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.hostname", (vdbi as VirtualUSBRemoteClientBackingInfo).hostname);
                                    }
                                }

                                // URI backings record direction, proxyURI and serviceURI. Only the
                                // serial-port URI subtype is named further.
                                if (vdbi is VirtualDeviceURIBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualDeviceURIBackingInfo");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.direction", (vdbi as VirtualDeviceURIBackingInfo).direction);
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.proxyURI", (vdbi as VirtualDeviceURIBackingInfo).proxyURI);
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.serviceURI", (vdbi as VirtualDeviceURIBackingInfo).serviceURI);
                                    if (vdbi is VirtualSerialPortURIBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualDeviceURIBackingInfo.bakingType", "VirtualSerialPortURIBackingInfo");
                                    }

                                }

                                // Distributed port backings store the port connection fields under
                                // backing.port.* when a port object exists. connectionCookie is
                                // the only one converted through ToString().
                                if (vdbi is VirtualEthernetCardDistributedVirtualPortBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualEthernetCardDistributedVirtualPortBackingInfo");
                                    if ((vdbi as VirtualEthernetCardDistributedVirtualPortBackingInfo).port != null)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.port.present", "True");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.port.connectionCookie", (vdbi as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.connectionCookie.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.port.portgroupKey", (vdbi as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.portgroupKey);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.port.portKey", (vdbi as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.portKey);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.port.switchUuid", (vdbi as VirtualEthernetCardDistributedVirtualPortBackingInfo).port.switchUuid);
                                    }

                                }
                                // Opaque network backings record only the network id and type
                                // strings.
                                if (vdbi is VirtualEthernetCardOpaqueNetworkBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualEthernetCardOpaqueNetworkBackingInfo");
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.opaqueNetworkId", (vdbi as VirtualEthernetCardOpaqueNetworkBackingInfo).opaqueNetworkId);
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.opaqueNetworkType", (vdbi as VirtualEthernetCardOpaqueNetworkBackingInfo).opaqueNetworkType);
                                }

                                // Plugin passthrough backings name their family. The vmiop subtype
                                // also stores its vgpu string.
                                if (vdbi is VirtualPCIPassthroughPluginBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualPCIPassthroughPluginBackingInfo");
                                    if (vdbi is VirtualPCIPassthroughVmiopBackingInfo)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "VirtualPCIPassthroughPluginBackingInfo.bakingType", "VirtualPCIPassthroughVmiopBackingInfo");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.vgpu", (vdbi as VirtualPCIPassthroughVmiopBackingInfo).vgpu);
                                    }
                                }
                                if (vdbi is VirtualSerialPortThinPrintBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualSerialPortThinPrintBackingInfo");
                                }


                                // SR-IOV backings store physical and virtual function details
                                // under backing.physicalFunctionBacking.* and
                                // backing.virtualFunctionBacking.*, each guarded by its own
                                // present key, followed by virtualFunctionIndex.
                                if (vdbi is VirtualSriovEthernetCardSriovBackingInfo)
                                {
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "bakingType", "VirtualSriovEthernetCardSriovBackingInfo");
                                    if ((vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking != null)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.present", "True");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.deviceName", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.deviceName);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.deviceId", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.deviceId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.id", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.id);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.systemId", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.systemId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.useAutoDetect", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.useAutoDetect.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.physicalFunctionBacking.vendorId", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).physicalFunctionBacking.vendorId.ToString());
                                    }

                                    if ((vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking != null)
                                    {
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.present", "True");
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.deviceName", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.deviceName);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.deviceId", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.deviceId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.id", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.id);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.systemId", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.systemId);
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.useAutoDetect", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.useAutoDetect.ToString());
                                        Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionBacking.vendorId", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionBacking.vendorId.ToString());
                                    }
                                    Ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + DevCounter.ToString(), "backing.virtualFunctionIndex", (vdbi as VirtualSriovEthernetCardSriovBackingInfo).virtualFunctionIndex.ToString());
                                }
                            }
                            else
                            {
                                // The failure is recorded twice, once as a log line and once as an
                                // error with the code SVMCONF. Both include the backing's
                                // ToString() text so the rejected type can be seen.
                                GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration: Invalid BakingInfo " + vdbi.ToString());
                                GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid BakingInfo " + vdbi.ToString(), "");
                                Success = false;
                                // This break leaves the foreach over deviceChange, not just the
                                // backing branch, so later devices are not written and the method
                                // returns false.
                                break;
                            }
                        }
                        // DevCounter moves on only after a device and its backing are fully
                        // written. Both failure paths break out first, so the saved sections stay
                        // numbered without gaps.
                        DevCounter++;
                    }
                    else
                    {
                        // An invalid device is logged in the same two ways as an invalid backing,
                        // with its ToString() text, and ends the device loop.
                        GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration: Invalid Device " + dev.ToString());
                        GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid Device " + dev.ToString(), "");
                        Success = false;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception raised after the file was deleted lands here, such as a null
                // nested object read without a test or Count() on a null array. Only exc.Message
                // is logged, and the method then returns false.
                GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration:" + exc.Message);
                GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration:" + exc.Message, "");
                Success = false;
            }
            // The caller learns only whether the whole save succeeded. The specific failure is
            // recorded in the log, not in the return value.
            return Success;
        }
    }
}
