/*
 * Writes a virtual machine's configuration, together with version details of the host API it came
 * from, into an INI file that can be read back key by key. SaveVMConfiguration first deletes any
 * old file and derives one integer host version. That integer decides which version-dependent
 * fields are written. The method then emits fixed sections, optional sections flagged by present
 * keys, and indexed lists with count keys. Last comes one numbered section per hardware device,
 * holding its type, controller, backing and exclusion data. On any exception, or on the first
 * device or backing that fails validation, it logs and returns false; a validation failure also
 * stops the device loop.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using static ZenneTo.GlobalVar;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Configuration;
using System.IO;

namespace ZenneTo
{
    partial class VMWVddk
    {
        #region SaveVMConfiguration
        /// <summary>
        /// Builds the file at ConfigFile from serviceContent.about and virtualMachineConfigInfo.
        /// The result starts true and can be set to false in three places: the final catch, an
        /// invalid device and an invalid backing. The last two also leave the device loop at once,
        /// so devices after the failing one are never written. excludedDisks is used only to flag
        /// devices whose key matches an entry. use_unicode is used only as a constructor argument
        /// for IniFile.
        /// </summary>
        internal static bool SaveVMConfiguration(ServiceContent serviceContent, VirtualMachineConfigInfo virtualMachineConfigInfo, string ConfigFile, List<VirtualMachineParameterInfoDiskExcluded> excludedDisks, bool use_unicode)
        {
            // Only failure paths change this flag, and none of them sets it back to true, so a
            // single failure decides the return value.
            bool result = true;
            // Delete old config file if exist
            if (File.Exists(ConfigFile))
            {
                // With the old file removed, the keys in the file come only from this call and are
                // not mixed with keys left by an earlier save. The deletion runs before the try,
                // so an exception from File.Exists or File.Delete reaches the caller instead of
                // becoming a false result.
                File.Delete(ConfigFile);
            }

            // One catch covers everything from here to the end of the device loop. An exception at
            // any step, such as dereferencing a nested object that is null, ends the save at that
            // point with result false.
            try
            {
                // The device array is read before any key is written and before the hardware null
                // check further down. A null hardware object therefore throws here, and the method
                // returns false through the catch before any IniWriteValue call.
                VirtualDevice[] Devices = virtualMachineConfigInfo.hardware.device;
                // Every write in the method goes through this one IniFile object. Each call names
                // a section, a key and a string value, so every non-string field below passes
                // through ToString first, and string fields are passed as they are.
                IniFile VMConfigurationIniFile = new IniFile(ConfigFile, use_unicode);
                // Utilities.getESXIVersion reduces the version string to one integer. Every
                // version gate in the method compares against this value, using thresholds 400,
                // 410, 500, 510, 550, 600, 650, 670, 702 and 800. When the value is below a gate's
                // floor, the field behind it leaves no key in the file at all rather than an empty
                // one.
                int esxi_version = Utilities.getESXIVersion(serviceContent.about.version);

                // The about fields are written as the raw strings received from the service, with
                // no conversion or null guard.
                VMConfigurationIniFile.IniWriteValue("serviceContent", "about.apiType", serviceContent.about.apiType);
                VMConfigurationIniFile.IniWriteValue("serviceContent", "about.apiVersion", serviceContent.about.apiVersion);
                VMConfigurationIniFile.IniWriteValue("serviceContent", "about.build", serviceContent.about.build);
                VMConfigurationIniFile.IniWriteValue("serviceContent", "about.osType", serviceContent.about.osType);
                VMConfigurationIniFile.IniWriteValue("serviceContent", "about.localeBuild", serviceContent.about.localeBuild);
                VMConfigurationIniFile.IniWriteValue("serviceContent", "about.localeVersion", serviceContent.about.localeVersion);
                // Stores the integer that every gate below tests. The file therefore records which
                // thresholds decided the presence or absence of the gated keys.
                VMConfigurationIniFile.IniWriteValue("serviceContent", "Version", esxi_version.ToString());

                // Top-level scalar settings go into the virtualMachineConfigInfo section, one key
                // per field, each key named after its field. Boolean fields pass through ToString,
                // which gives True or False.
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "alternateGuestName", virtualMachineConfigInfo.alternateGuestName);
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "annotation", virtualMachineConfigInfo.annotation);
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "changeTrackingEnabled", virtualMachineConfigInfo.changeTrackingEnabled.ToString());
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "changeVersion", virtualMachineConfigInfo.changeVersion);
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "cpuHotAddEnabled", virtualMachineConfigInfo.cpuHotAddEnabled.ToString());
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "cpuHotRemoveEnabled", virtualMachineConfigInfo.cpuHotRemoveEnabled.ToString());
                // Each gated field has its own if block, even where adjacent blocks test the same
                // threshold, as here and in the next block. For a version value below 500, both
                // firmware and guestAutoLockEnabled are left out.
                if (esxi_version >= 500)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "firmware", virtualMachineConfigInfo.firmware);
                }
                if (esxi_version >= 500)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "guestAutoLockEnabled", virtualMachineConfigInfo.guestAutoLockEnabled.ToString());
                }
                // guestFullName, guestId, instanceUuid, locationId and name are passed straight
                // through as strings. Only some string fields further down, such as
                // npivWorldWideNameType, swapPlacement and uuid, are written behind a null check.
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "guestFullName", virtualMachineConfigInfo.guestFullName);
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "guestId", virtualMachineConfigInfo.guestId);
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "hotPlugMemoryIncrementSize", virtualMachineConfigInfo.hotPlugMemoryIncrementSize.ToString());
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "hotPlugMemoryLimit", virtualMachineConfigInfo.hotPlugMemoryLimit.ToString());
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "instanceUuid", virtualMachineConfigInfo.instanceUuid);
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "locationId", virtualMachineConfigInfo.locationId);
                // maxMksConnections needs a version value of at least 500. memoryHotAddEnabled
                // just below it is written for every version value.
                if (esxi_version >= 500)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "maxMksConnections", virtualMachineConfigInfo.maxMksConnections.ToString());
                }
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "memoryHotAddEnabled", virtualMachineConfigInfo.memoryHotAddEnabled.ToString());
                if (esxi_version >= 500)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "memoryReservationLockedToMax", virtualMachineConfigInfo.memoryReservationLockedToMax.ToString());
                }
                // The gates climb in steps here: messageBusTunnelEnabled needs at least 600 and
                // migrateEncryption at least 650. For example, a version value of 600 writes the
                // first key and skips the second.
                if (esxi_version >= 600)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "messageBusTunnelEnabled", virtualMachineConfigInfo.messageBusTunnelEnabled.ToString());
                }
                if (esxi_version >= 650)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "migrateEncryption", virtualMachineConfigInfo.migrateEncryption);
                }
                // modified is written only when it is not null. Its text is whatever ToString
                // gives, with no explicit format. createDate further down uses a fixed pattern
                // instead.
                if (virtualMachineConfigInfo.modified != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "modified", virtualMachineConfigInfo.modified.ToString());
                }
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "name", virtualMachineConfigInfo.name);
                // nestedHVEnabled needs at least 510, the same floor that vPMCEnabled uses further
                // down.
                if (esxi_version >= 510)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "nestedHVEnabled", virtualMachineConfigInfo.nestedHVEnabled.ToString());
                }
                // The two desired WWN fields are each written as a single ToString value. The node
                // and port WWN arrays below are instead expanded element by element.
                if (virtualMachineConfigInfo.npivDesiredNodeWwns != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivDesiredNodeWwns", virtualMachineConfigInfo.npivDesiredNodeWwns.ToString());
                }
                if (virtualMachineConfigInfo.npivDesiredPortWwns != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivDesiredPortWwns", virtualMachineConfigInfo.npivDesiredPortWwns.ToString());
                }
                if (virtualMachineConfigInfo.npivNodeWorldWideName != null)
                {
                    // An array becomes a count key plus one key per element, suffixed with the
                    // element's zero-based index. For example, two node names give
                    // npivNodeWorldWideName.count=2, then npivNodeWorldWideName.0 and
                    // npivNodeWorldWideName.1, each holding that element's ToString.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", virtualMachineConfigInfo.npivNodeWorldWideName.Count().ToString());
                    for (int x = 0; x < virtualMachineConfigInfo.npivNodeWorldWideName.Count(); x++)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName." + x.ToString(), virtualMachineConfigInfo.npivNodeWorldWideName[x].ToString());
                    }
                }
                else
                {
                    // A null array still gets a count of 0, so npivNodeWorldWideName.count is
                    // always in the file. Most optional data in this method is omitted outright
                    // when null.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", "0");
                }
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivOnNonRdmDisks", virtualMachineConfigInfo.npivOnNonRdmDisks.ToString());
                // Port world wide names use the same count-plus-index layout as the node names,
                // including the explicit count of 0 when the array is null.
                if (virtualMachineConfigInfo.npivPortWorldWideName != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", virtualMachineConfigInfo.npivPortWorldWideName.Count().ToString());
                    for (int x = 0; x < virtualMachineConfigInfo.npivPortWorldWideName.Count(); x++)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName." + x.ToString(), virtualMachineConfigInfo.npivPortWorldWideName[x].ToString());
                    }
                }
                else
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", "0");
                }
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivTemporaryDisabled", virtualMachineConfigInfo.npivTemporaryDisabled.ToString());
                // These three string fields are guarded against null. When one is null, its key is
                // simply absent from the section.
                if (virtualMachineConfigInfo.npivWorldWideNameType != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "npivWorldWideNameType", virtualMachineConfigInfo.npivWorldWideNameType);
                }
                if (virtualMachineConfigInfo.swapPlacement != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "swapPlacement", virtualMachineConfigInfo.swapPlacement);
                }
                // swapStorageObjectId needs at least 600. vmStorageObjectId further down uses the
                // same floor.
                if (esxi_version >= 600)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "swapStorageObjectId", virtualMachineConfigInfo.swapStorageObjectId);
                }
                // template, vAssertsEnabled and version are written for every version value; only
                // the boolean fields among them pass through ToString.
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "template", virtualMachineConfigInfo.template.ToString());
                if (virtualMachineConfigInfo.uuid != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "uuid", virtualMachineConfigInfo.uuid);
                }
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "vAssertsEnabled", virtualMachineConfigInfo.vAssertsEnabled.ToString());
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "version", virtualMachineConfigInfo.version);
                // vFlashCacheReservation needs at least 550.
                if (esxi_version >= 550)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "vFlashCacheReservation", virtualMachineConfigInfo.vFlashCacheReservation.ToString());
                }
                if (esxi_version >= 600)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "vmStorageObjectId", virtualMachineConfigInfo.vmStorageObjectId);
                }
                // Both conditions must hold: a version value below 600 or a null checksum leaves
                // the key out. When it is written, the text is the checksum's ToString with no
                // further encoding applied.
                if (esxi_version >= 600 && virtualMachineConfigInfo.vmxConfigChecksum != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "vmxConfigChecksum", virtualMachineConfigInfo.vmxConfigChecksum.ToString());
                }
                if (esxi_version >= 510)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "vPMCEnabled", virtualMachineConfigInfo.vPMCEnabled.ToString());
                }
                // createDate needs at least 670, and the null test sits inside that gate.
                if (esxi_version >= 670)
                {
                    if (virtualMachineConfigInfo.createDate != null)
                    {
                        // The pattern yyyyMMddHHmm produces twelve digits with no separators: four
                        // for the year, then two each for month, day, hour and minute. Seconds are
                        // dropped, so the stored value has minute precision.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo", "createDate", virtualMachineConfigInfo.createDate.ToString("yyyyMMddHHmm"));
                    }
                }

                // A nested object gets its own section named after its property path, and the
                // present key records that the object existed. When the object is null the whole
                // section is skipped. A reader therefore detects null from the missing section,
                // not from a False value.
                if (virtualMachineConfigInfo.bootOptions != null)
                {

                    // Presence flags are literal strings, written in this method in two casings,
                    // True and TRUE. Neither comes from bool.ToString.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "present", "True");

                    // bootDelay is written whenever bootOptions exists. bootRetryDelay and
                    // bootRetryEnabled each need at least 410 and sit in separate blocks with the
                    // same test.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootDelay", virtualMachineConfigInfo.bootOptions.bootDelay.ToString());
                    if (esxi_version >= 410)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryDelay", virtualMachineConfigInfo.bootOptions.bootRetryDelay.ToString());
                    }
                    if (esxi_version >= 410)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryEnabled", virtualMachineConfigInfo.bootOptions.bootRetryEnabled.ToString());
                    }
                    // efiSecureBootEnabled needs at least 650. networkBootProtocol below needs at
                    // least 600, while enterBIOSSetup between them is written for every version
                    // value.
                    if (esxi_version >= 650)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "efiSecureBootEnabled", virtualMachineConfigInfo.bootOptions.efiSecureBootEnabled.ToString());
                    }
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "enterBIOSSetup", virtualMachineConfigInfo.bootOptions.enterBIOSSetup.ToString());

                    if (esxi_version >= 600)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "networkBootProtocol", virtualMachineConfigInfo.bootOptions.networkBootProtocol);
                    }

                    // The boot order is written only when the version value is at least 500 and
                    // the list is not null. Its keys stay in the bootOptions section as
                    // bootOrder.N.Type and, for some entries, bootOrder.N.deviceKey.
                    if (esxi_version >= 500)
                    {
                        if (virtualMachineConfigInfo.bootOptions.bootOrder != null)
                        {
                            // A single index runs across all the type tests and advances once per
                            // entry, so entry numbers match positions in bootOrder. An entry that
                            // matches none of the four types writes no keys but still uses up its
                            // number. Example: with entries CD-ROM, unknown, disk, the disk is
                            // stored as bootOrder.2.
                            int index = 0;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.present", "TRUE");
                            // The count is the full list length, including any entries that end up
                            // writing no keys.
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.count", virtualMachineConfigInfo.bootOptions.bootOrder.Count().ToString());

                            foreach (VirtualMachineBootOptionsBootableDevice bootOrder_device in virtualMachineConfigInfo.bootOptions.bootOrder)
                            {


                                // The four type tests are independent if statements rather than an
                                // else chain. CD-ROM and floppy entries store only their Type;
                                // disk and ethernet entries also store a deviceKey.
                                if (bootOrder_device is VirtualMachineBootOptionsBootableCdromDevice)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + index.ToString() + ".Type", "VirtualMachineBootOptionsBootableCdromDevice");
                                }
                                if (bootOrder_device is VirtualMachineBootOptionsBootableDiskDevice)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + index.ToString() + ".Type", "VirtualMachineBootOptionsBootableDiskDevice");
                                    // The as cast cannot yield null here, because the enclosing is
                                    // test has already succeeded for the same object.
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + index.ToString() + ".deviceKey", ((bootOrder_device as VirtualMachineBootOptionsBootableDiskDevice)).deviceKey.ToString());
                                }
                                if (bootOrder_device is VirtualMachineBootOptionsBootableEthernetDevice)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + index.ToString() + ".Type", "VirtualMachineBootOptionsBootableEthernetDevice");
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + index.ToString() + ".deviceKey", ((bootOrder_device as VirtualMachineBootOptionsBootableEthernetDevice)).deviceKey.ToString());
                                }
                                if (bootOrder_device is VirtualMachineBootOptionsBootableFloppyDevice)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + index.ToString() + ".Type", "VirtualMachineBootOptionsBootableFloppyDevice");
                                }


                                index++;
                            }
                        }
                    }
                }
                // consolePreferences stores three boolean behaviours as True or False strings
                // after its present flag.
                if (virtualMachineConfigInfo.consolePreferences != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "present", "True");

                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "closeOnPowerOffOrSuspend", virtualMachineConfigInfo.consolePreferences.closeOnPowerOffOrSuspend.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "enterFullScreenOnPowerOn", virtualMachineConfigInfo.consolePreferences.enterFullScreenOnPowerOn.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "powerOnWhenOpened", virtualMachineConfigInfo.consolePreferences.powerOnWhenOpened.ToString());
                }
                // present is written whenever the affinity object exists. affinitySet.count is
                // written only when the set itself is non-null, so the section can hold present
                // with no count key.
                if (virtualMachineConfigInfo.cpuAffinity != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "present", "True");
                    VirtualMachineAffinityInfo cpuAffinity = virtualMachineConfigInfo.cpuAffinity;
                    if (cpuAffinity.affinitySet != null)
                    {
                        // Example: an affinity set of three entries gives affinitySet.count=3 and
                        // keys affinitySet.0 to affinitySet.2, each holding that element's
                        // ToString.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet.count", cpuAffinity.affinitySet.Count().ToString());
                        for (int x = 0; x < cpuAffinity.affinitySet.Count(); x++)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet." + x.ToString(), cpuAffinity.affinitySet[x].ToString());
                        }
                    }

                }
                // An allocation section stores expandableReservation, limit, overheadLimit and
                // reservation through ToString. It then holds a nested shares block whose keys are
                // prefixed shares. inside the same section, rather than in a separate section.
                if (virtualMachineConfigInfo.cpuAllocation != null)
                {

                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "present", "True");

                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "expandableReservation", virtualMachineConfigInfo.cpuAllocation.expandableReservation.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "limit", virtualMachineConfigInfo.cpuAllocation.limit.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "overheadLimit", virtualMachineConfigInfo.cpuAllocation.overheadLimit.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "reservation", virtualMachineConfigInfo.cpuAllocation.reservation.ToString());
                    if (virtualMachineConfigInfo.cpuAllocation.shares != null)
                    {
                        // shares.present is written only when the shares object exists.
                        // shares.shares and shares.level are then converted with ToString like the
                        // other numeric fields.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.shares", virtualMachineConfigInfo.cpuAllocation.shares.shares.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.level", virtualMachineConfigInfo.cpuAllocation.shares.level.ToString());
                    }


                }

                // Each CPUID mask entry gets its own section, named after the parent plus a
                // zero-based index, such as virtualMachineConfigInfo.cpuFeatureMask.0. The parent
                // section holds only present and count.
                if (virtualMachineConfigInfo.cpuFeatureMask != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "present", "TRUE");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "count", virtualMachineConfigInfo.cpuFeatureMask.Count().ToString());
                    int index = 0;
                    foreach (HostCpuIdInfo cpuidInfo in virtualMachineConfigInfo.cpuFeatureMask)
                    {
                        // The four register fields are strings written as received, while level
                        // goes through ToString, and vendor is again a plain string.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + index.ToString(), "eax", cpuidInfo.eax);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + index.ToString(), "ebx", cpuidInfo.ebx);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + index.ToString(), "ecx", cpuidInfo.ecx);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + index.ToString(), "edx", cpuidInfo.edx);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + index.ToString(), "level", cpuidInfo.level.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + index.ToString(), "vendor", cpuidInfo.vendor);
                        index++;
                    }
                }
                // Datastore URL pairs use the same one-section-per-entry scheme as the CPUID
                // masks. Each numbered section holds the pair's name and url.
                if (virtualMachineConfigInfo.datastoreUrl != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.datastoreUrl", "present", "TRUE");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.datastoreUrl", "count", virtualMachineConfigInfo.datastoreUrl.Count().ToString());
                    int index = 0;
                    foreach (VirtualMachineConfigInfoDatastoreUrlPair datastoreUrl in virtualMachineConfigInfo.datastoreUrl)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.datastoreUrl." + index.ToString(), "name", datastoreUrl.name);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.datastoreUrl." + index.ToString(), "url", datastoreUrl.url);
                        index = index + 1;
                    }
                }
                // The default power operation settings go into a section named
                // virtualMachineDefaultPowerOpInfo, not after the defaultPowerOps property, so the
                // section name does not follow the property path. All seven values are strings
                // written as received.
                if (virtualMachineConfigInfo.defaultPowerOps != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "present", "TRUE");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "powerOffType", virtualMachineConfigInfo.defaultPowerOps.powerOffType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "suspendType", virtualMachineConfigInfo.defaultPowerOps.suspendType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "resetType", virtualMachineConfigInfo.defaultPowerOps.resetType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultPowerOffType", virtualMachineConfigInfo.defaultPowerOps.defaultPowerOffType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultSuspendType", virtualMachineConfigInfo.defaultPowerOps.defaultSuspendType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultResetType", virtualMachineConfigInfo.defaultPowerOps.defaultResetType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "standbyAction", virtualMachineConfigInfo.defaultPowerOps.standbyAction);
                }
                // extraConfig entries each get a numbered section that always holds the entry's
                // key. The value key is added only when the value is not null.
                if (virtualMachineConfigInfo.extraConfig != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.extraConfig", "present", "TRUE");
                    // The count key in this section is spelled Count, with a capital C.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.extraConfig", "Count", virtualMachineConfigInfo.extraConfig.Count().ToString());
                    int index = 0;
                    foreach (OptionValue extraConfig in virtualMachineConfigInfo.extraConfig)
                    {
                        // The key is written before the value check, so an entry with a null value
                        // still occupies its index and appears in the count.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.extraConfig." + index.ToString(), "key", extraConfig.key);
                        // A null value leaves the numbered section with only its key line. Any
                        // reader of the file has to handle an entry that has no value key.
                        if (extraConfig.value != null)
                        {
                            // An entry whose key contains ctkEnabled, matched as an ordinal,
                            // case-sensitive substring, is saved with value FALSE whatever the
                            // machine actually had. Example: a key ending in .ctkEnabled with
                            // value TRUE is stored as FALSE, and so is a key that is exactly
                            // ctkEnabled. The changeTrackingEnabled field written earlier is left
                            // as it was.
                            if (extraConfig.key.Contains("ctkEnabled"))
                            {
                                 VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.extraConfig." + index.ToString(), "value", "FALSE");
                            }
                            else
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.extraConfig." + index.ToString(), "value", extraConfig.value.ToString());
                            }
                                
                        }

                        index = index + 1;
                    }
                }
                // The files section records four directory paths and vmPathName. Only
                // ftMetadataDirectory is gated, at 600.
                if (virtualMachineConfigInfo.files != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.files", "present", "TRUE");
                    if (esxi_version >= 600)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.files", "ftMetadataDirectory", virtualMachineConfigInfo.files.ftMetadataDirectory);
                    }
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.files", "logDirectory", virtualMachineConfigInfo.files.logDirectory);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.files", "snapshotDirectory", virtualMachineConfigInfo.files.snapshotDirectory);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.files", "suspendDirectory", virtualMachineConfigInfo.files.suspendDirectory);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.files", "vmPathName", virtualMachineConfigInfo.files.vmPathName);
                }
                // Flags go into a section named virtualMachineFlagInfo. cbrcCacheEnabled needs at
                // least 650, faultToleranceType at least 600, and vbsEnabled and vvtdEnabled at
                // least 670; the remaining flags are written for every version value.
                if (virtualMachineConfigInfo.flags != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "present", "TRUE");
                    if (esxi_version >= 650)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "cbrcCacheEnabled", virtualMachineConfigInfo.flags.cbrcCacheEnabled.ToString());
                    }
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "disableAcceleration", virtualMachineConfigInfo.flags.disableAcceleration.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "diskUuidEnabled", virtualMachineConfigInfo.flags.diskUuidEnabled.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "enableLogging", virtualMachineConfigInfo.flags.enableLogging.ToString());
                    if (esxi_version >= 600)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "faultToleranceType", virtualMachineConfigInfo.flags.faultToleranceType);
                    }
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "htSharing", virtualMachineConfigInfo.flags.htSharing);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "monitorType", virtualMachineConfigInfo.flags.monitorType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "recordReplayEnabled", virtualMachineConfigInfo.flags.recordReplayEnabled.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "runWithDebugInfo", virtualMachineConfigInfo.flags.runWithDebugInfo.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotDisabled", virtualMachineConfigInfo.flags.snapshotDisabled.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotLocked", virtualMachineConfigInfo.flags.snapshotLocked.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotPowerOffBehavior", virtualMachineConfigInfo.flags.snapshotPowerOffBehavior);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "useToe", virtualMachineConfigInfo.flags.useToe.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualExecUsage", virtualMachineConfigInfo.flags.virtualExecUsage);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualMmuUsage", virtualMachineConfigInfo.flags.virtualMmuUsage);
                    // Both of these flags share one 670 gate, so for any version value they are
                    // either both present or both absent.
                    if (esxi_version >= 670)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "vbsEnabled", virtualMachineConfigInfo.flags.vbsEnabled.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "vvtdEnabled", virtualMachineConfigInfo.flags.vvtdEnabled.ToString());
                    }
                    
                }
                // The version gate and the null check are joined in one condition. Below 600 the
                // fork configuration is not read at all, whatever it holds.
                if (esxi_version >= 600 && virtualMachineConfigInfo.forkConfigInfo != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "present", "TRUE");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "childForkGroupId", virtualMachineConfigInfo.forkConfigInfo.childForkGroupId);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "childType", virtualMachineConfigInfo.forkConfigInfo.childType);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "parentEnabled", virtualMachineConfigInfo.forkConfigInfo.parentEnabled.ToString());
                    if (esxi_version >= 650)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "parentForkGroupId", virtualMachineConfigInfo.forkConfigInfo.parentForkGroupId);
                    }
                    

                }
                // ftInfo writes two optional string arrays, each with its own present and count
                // keys, then role, then orphaned from 600. Because the arrays hold strings, their
                // elements are written directly without ToString.
                if (virtualMachineConfigInfo.ftInfo != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "present", "True");
                    if (virtualMachineConfigInfo.ftInfo.configPaths != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.present", "TRUE");
                        // Example: two config paths give configPaths.count=2, configPaths.0 and
                        // configPaths.1, all inside the ftInfo section.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.count", virtualMachineConfigInfo.ftInfo.configPaths.Count().ToString());
                        for (int x = 0; x < virtualMachineConfigInfo.ftInfo.configPaths.Count(); x++)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths." + x.ToString(), virtualMachineConfigInfo.ftInfo.configPaths[x]);
                        }
                    }
                    if (virtualMachineConfigInfo.ftInfo.instanceUuids != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.count", virtualMachineConfigInfo.ftInfo.instanceUuids.Count().ToString());
                        for (int x = 0; x < virtualMachineConfigInfo.ftInfo.instanceUuids.Count(); x++)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids." + x.ToString(), virtualMachineConfigInfo.ftInfo.instanceUuids[x]);
                        }
                    }
                    // role is written through ToString whether or not either array was present.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "role", virtualMachineConfigInfo.ftInfo.role.ToString());
                    if (esxi_version >= 600)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.ftInfo", "orphaned", virtualMachineConfigInfo.ftInfo.orphaned.ToString());
                    }
                }
                // For several sections the version gate wraps the null check. On lower version
                // values the property is therefore never read, not merely left unwritten.
                if (esxi_version >= 650)
                {
                    if (virtualMachineConfigInfo.guestIntegrityInfo != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.guestIntegrityInfo", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.guestIntegrityInfo", "enabled", virtualMachineConfigInfo.guestIntegrityInfo.enabled.ToString());
                    }
                }
                // This section holds only memory size, CPU layout and two chipset flags. The
                // device array read at the top is written separately, after every other section,
                // into numbered device sections.
                if (virtualMachineConfigInfo.hardware != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware", "present", "True");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware", "memoryMB", virtualMachineConfigInfo.hardware.memoryMB.ToString());
                    // numCPU, numCoresPerSocket, virtualICH7MPresent and virtualSMCPresent each
                    // sit behind their own 500 gate. Below 500, this section holds only present
                    // and memoryMB.
                    if (esxi_version >= 500)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware", "numCPU", virtualMachineConfigInfo.hardware.numCPU.ToString());
                    }
                    if (esxi_version >= 500)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware", "numCoresPerSocket", virtualMachineConfigInfo.hardware.numCoresPerSocket.ToString());
                    }
                    if (esxi_version >= 500)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualICH7MPresent", virtualMachineConfigInfo.hardware.virtualICH7MPresent.ToString());
                    }
                    if (esxi_version >= 500)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualSMCPresent", virtualMachineConfigInfo.hardware.virtualSMCPresent.ToString());
                    }
                }
                // initialOverhead needs at least 500 and stores two reservation values through
                // ToString.
                if (esxi_version >= 500)
                {
                    if (virtualMachineConfigInfo.initialOverhead != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.initialOverhead", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.initialOverhead", "initialMemoryReservation", virtualMachineConfigInfo.initialOverhead.initialMemoryReservation.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.initialOverhead", "initialSwapReservation", virtualMachineConfigInfo.initialOverhead.initialSwapReservation.ToString());
                    }
                }
                // The encryption key reference needs at least 650. It is stored as two flat keys
                // in its own section: the key identifier and the provider's id.
                if (esxi_version >= 650)
                {
                    if (virtualMachineConfigInfo.keyId != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.keyId", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.keyId", "keyId", virtualMachineConfigInfo.keyId.keyId);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.keyId", "providerId.id", virtualMachineConfigInfo.keyId.providerId.id);
                    }
                }
                // latencySensitivity needs at least 510. Its level and sensitivity are both
                // converted with ToString.
                if (esxi_version >= 510)
                {
                    if (virtualMachineConfigInfo.latencySensitivity != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "level", virtualMachineConfigInfo.latencySensitivity.level.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "sensitivity", virtualMachineConfigInfo.latencySensitivity.sensitivity.ToString());
                    }
                }
                // managedBy needs at least 500 and stores the extension key and type as received.
                if (esxi_version >= 500)
                {
                    if (virtualMachineConfigInfo.managedBy != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.managedBy", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.managedBy", "extensionKey", virtualMachineConfigInfo.managedBy.extensionKey);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.managedBy", "type", virtualMachineConfigInfo.managedBy.type);
                    }
                }
                // This gate is an upper bound: memoryAffinity is written only when the version
                // value is below 600. From 600 on, the section is omitted even when the object is
                // present. Inside the gate it follows the same present-then-count layout as
                // cpuAffinity.
                if (esxi_version < 600)
                {
                    if (virtualMachineConfigInfo.memoryAffinity != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "present", "True");
                        VirtualMachineAffinityInfo memoryAffinity = virtualMachineConfigInfo.memoryAffinity;
                        if (memoryAffinity.affinitySet != null)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet.count", memoryAffinity.affinitySet.Count().ToString());
                            for (int x = 0; x < memoryAffinity.affinitySet.Count(); x++)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet." + x.ToString(), memoryAffinity.affinitySet[x].ToString());
                            }
                        }
                    }
                }
                // memoryAllocation uses the same keys as cpuAllocation, including the shares
                // sub-keys, so one reader routine can handle both sections.
                if (virtualMachineConfigInfo.memoryAllocation != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "present", "True");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "expandableReservation", virtualMachineConfigInfo.memoryAllocation.expandableReservation.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "limit", virtualMachineConfigInfo.memoryAllocation.limit.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "overheadLimit", virtualMachineConfigInfo.memoryAllocation.overheadLimit.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "reservation", virtualMachineConfigInfo.memoryAllocation.reservation.ToString());
                    if (virtualMachineConfigInfo.memoryAllocation.shares != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.shares", virtualMachineConfigInfo.memoryAllocation.shares.shares.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.memoryAllocation", "shares.level", virtualMachineConfigInfo.memoryAllocation.shares.level.ToString());
                    }
                }
                // networkShaper is another upper-bounded section, written only when the version
                // value is below 550.
                if (esxi_version < 550)
                {
                    if (virtualMachineConfigInfo.networkShaper != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.networkShaper", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.networkShaper", "averageBps", virtualMachineConfigInfo.networkShaper.averageBps.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.networkShaper", "burstSize", virtualMachineConfigInfo.networkShaper.burstSize.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.networkShaper", "enabled", virtualMachineConfigInfo.networkShaper.enabled.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.networkShaper", "peakBps", virtualMachineConfigInfo.networkShaper.peakBps.ToString());
                    }
                }
                // Replication settings need at least 600 and a non-null repConfig. Replicated
                // disks go into the same section as disk.count followed by
                // disk.N.diskReplicationId and disk.N.key pairs.
                if (esxi_version >= 600)
                {
                    if (virtualMachineConfigInfo.repConfig != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "destination", virtualMachineConfigInfo.repConfig.destination);
                        int index = 0;
                        // Example: two replicated disks give disk.count=2, then
                        // disk.0.diskReplicationId, disk.0.key, disk.1.diskReplicationId and
                        // disk.1.key.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk.count", virtualMachineConfigInfo.repConfig.disk.Count().ToString());
                        foreach (ReplicationInfoDiskSettings disk in virtualMachineConfigInfo.repConfig.disk)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + index.ToString() + ".diskReplicationId", disk.diskReplicationId);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + index.ToString() + ".key", disk.key.ToString());
                            index++;
                        }
                        // After the disk list come the scalar replication settings, with numeric
                        // and boolean values converted through ToString.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "generation", virtualMachineConfigInfo.repConfig.generation.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "netCompressionEnabled", virtualMachineConfigInfo.repConfig.netCompressionEnabled.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "oppUpdatesEnabled", virtualMachineConfigInfo.repConfig.oppUpdatesEnabled.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "paused", virtualMachineConfigInfo.repConfig.paused.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "port", virtualMachineConfigInfo.repConfig.port.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "quiesceGuestEnabled", virtualMachineConfigInfo.repConfig.quiesceGuestEnabled.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "rpo", virtualMachineConfigInfo.repConfig.rpo.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "vmReplicationId", virtualMachineConfigInfo.repConfig.vmReplicationId);
                        // The encryption-related replication fields need at least 670, nested
                        // inside the 600 block, so they appear only when both gates pass.
                        if (esxi_version >= 670)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "encryptionDestination", virtualMachineConfigInfo.repConfig.encryptionDestination);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "encryptionPort", virtualMachineConfigInfo.repConfig.encryptionPort.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "netEncryptionEnabled", virtualMachineConfigInfo.repConfig.netEncryptionEnabled.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.repConfig", "remoteCertificateThumbprint", virtualMachineConfigInfo.repConfig.remoteCertificateThumbprint);
                        }
                    }
                }
                // This gate uses strictly greater than 510. A version value of exactly 510 skips
                // the section, while 511 and above write it; most other floors in the method use
                // greater than or equal.
                if (esxi_version > 510)
                {
                    if (virtualMachineConfigInfo.scheduledHardwareUpgradeInfo != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "present", "True");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "scheduledHardwareUpgradeStatus", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.scheduledHardwareUpgradeStatus);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "upgradePolicy", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.upgradePolicy);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "versionKey", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.versionKey);
                    }
                }
                // tools stores the script-on-event flags, customization and time sync settings,
                // and the upgrade policy and version. It is written whenever the object exists,
                // with a few keys gated inside.
                if (virtualMachineConfigInfo.tools != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "present", "True");
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "afterPowerOn", virtualMachineConfigInfo.tools.afterPowerOn.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "afterResume", virtualMachineConfigInfo.tools.afterResume.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestReboot", virtualMachineConfigInfo.tools.beforeGuestReboot.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestShutdown", virtualMachineConfigInfo.tools.beforeGuestShutdown.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestStandby", virtualMachineConfigInfo.tools.beforeGuestStandby.ToString());
                    // customizationKeyId needs at least 650 and a non-null object. It is stored as
                    // flat keys prefixed customizationKeyId. in the tools section.
                    if (esxi_version >= 650)
                    {
                        if (virtualMachineConfigInfo.tools.customizationKeyId != null)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.present", "True");
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.keyId", virtualMachineConfigInfo.tools.customizationKeyId.keyId);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.providerId.id", virtualMachineConfigInfo.tools.customizationKeyId.providerId.id);
                        }
                    }
                    // pendingCustomization is a string written as received. syncTimeWithHost and
                    // toolsVersion pass through ToString.
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "pendingCustomization", virtualMachineConfigInfo.tools.pendingCustomization);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "syncTimeWithHost", virtualMachineConfigInfo.tools.syncTimeWithHost.ToString());
                    if (esxi_version >= 650)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "toolsInstallType", virtualMachineConfigInfo.tools.toolsInstallType);
                    }
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy", virtualMachineConfigInfo.tools.toolsUpgradePolicy);
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.tools", "toolsVersion", virtualMachineConfigInfo.tools.toolsVersion.ToString());
                }
                // vAppConfig keeps several lists in one section, each with its own present flag,
                // count key and indexed keys. The key naming differs between lists, as noted at
                // each one.
                if (virtualMachineConfigInfo.vAppConfig != null)
                {
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "present", "True");
                    // EULA texts are keyed eula.0, eula.1 and so on, with the dot before the
                    // index.
                    if (virtualMachineConfigInfo.vAppConfig.eula != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.count", virtualMachineConfigInfo.vAppConfig.eula.Count().ToString());
                        int index = 0;
                        foreach (string value in virtualMachineConfigInfo.vAppConfig.eula)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula." + index.ToString(), value);
                            index++;
                        }
                    }
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootRequired", virtualMachineConfigInfo.vAppConfig.installBootRequired.ToString());
                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootStopDelay", virtualMachineConfigInfo.vAppConfig.installBootStopDelay.ToString());
                    // ipAssignment stores its allocation policy and protocol, then two nested
                    // string lists. The list keys carry the full dotted prefix, such as
                    // ipAssignment.supportedAllocationScheme.0.
                    if (virtualMachineConfigInfo.vAppConfig.ipAssignment != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipAllocationPolicy", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipAllocationPolicy);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipProtocol", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipProtocol);
                        // Each nested list has its own present flag, so one list can appear while
                        // the other is absent.
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme != null)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.present", "TRUE");
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme.Count().ToString());
                            int index = 0;
                            foreach (string value in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme." + index.ToString(), value);
                                index++;
                            }
                        }
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol != null)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.present", "TRUE");
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol.Count().ToString());
                            int index = 0;
                            foreach (string value in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol." + index.ToString(), value);
                                index++;
                            }
                        }
                    }
                    // The count uses a dotted key, ovfEnvironmentTransport.count.
                    if (virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.count", virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport.Count().ToString());
                        int index = 0;
                        foreach (string value in virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport)
                        {
                            // The index is appended with no dot, so the first transport is stored
                            // as ovfEnvironmentTransport0.
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport" + index.ToString(), value);
                            index++;
                        }
                    }
                    // Each OVF section contributes five keys made of ovfSection, the index with no
                    // dot, and a field suffix. Example: the first entry writes
                    // ovfSection0.atEnvelopeLevel through ovfSection0.type.
                    if (virtualMachineConfigInfo.vAppConfig.ovfSection != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.count", virtualMachineConfigInfo.vAppConfig.ovfSection.Count().ToString());
                        int index = 0;
                        foreach (VAppOvfSectionInfo ovfSection in virtualMachineConfigInfo.vAppConfig.ovfSection)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + index.ToString() + ".atEnvelopeLevel", ovfSection.atEnvelopeLevel.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + index.ToString() + ".contents", ovfSection.contents);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + index.ToString() + ".key", ovfSection.key.ToString());
                            // The field is reached through the verbatim identifier @namespace,
                            // because namespace is a C# keyword.
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + index.ToString() + ".namespace", ovfSection.@namespace);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + index.ToString() + ".type", ovfSection.type);
                            index++;
                        }
                    }
                    // Products use the same undotted scheme as OVF sections: product0.appUrl
                    // through product0.version for the first entry, ten keys per product. Only key
                    // goes through ToString.
                    if (virtualMachineConfigInfo.vAppConfig.product != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.count", virtualMachineConfigInfo.vAppConfig.product.Count().ToString());
                        int index = 0;
                        foreach (VAppProductInfo Product in virtualMachineConfigInfo.vAppConfig.product)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".appUrl", Product.appUrl);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".classId", Product.classId);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".fullVersion", Product.fullVersion);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".instanceId", Product.instanceId);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".key", Product.key.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".name", Product.name);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".productUrl", Product.productUrl);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".vendor", Product.vendor);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".vendorUrl", Product.vendorUrl);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + index.ToString() + ".version", Product.version);
                            index++;
                        }

                    }

                    // Properties write twelve keys each, such as property0.id and property0.value,
                    // all in the vAppConfig section. key and userConfigurable pass through
                    // ToString, and the rest are strings written as received.
                    if (virtualMachineConfigInfo.vAppConfig.property != null)
                    {
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.present", "TRUE");
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.count", virtualMachineConfigInfo.vAppConfig.property.Count().ToString());
                        int index = 0;
                        foreach (VAppPropertyInfo Property in virtualMachineConfigInfo.vAppConfig.property)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".category", Property.category);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".classId", Property.classId);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".defaultValue", Property.defaultValue);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".description", Property.description);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".id", Property.id);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".instanceId", Property.instanceId);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".key", Property.key.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".label", Property.label);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".type", Property.type);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".typeReference", Property.typeReference);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".userConfigurable", Property.userConfigurable.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + index.ToString() + ".value", Property.value);
                            index++;
                        }

                    }
                }
                // This count is the length of the whole device array, taken before any validation.
                // Sections are numbered from 1 and created only for devices processed before the
                // loop ends. Example: with four devices where the third fails validation, count is
                // 4 but only sections Device.1 and Device.2 exist.
                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device", "count", Devices.Count().ToString());
                // Device numbering starts at 1, unlike the zero-based indexes of every other list
                // in the file. The counter advances only after a device's section has been fully
                // written.
                int device_counter = 1;
                foreach (var device in Devices)
                {

                    // LogController.SetLastWrite is called once per device, before that device is
                    // validated.
                    LogController.SetLastWrite();

                    // isValidDevice decides whether this device is saved. A device that fails the
                    // check takes the else branch at the end, which logs, clears the result and
                    // leaves the loop, so no later device is written either.
                    if (isValidDevice(device))
                    {
                        // SpecificType and Type both start as the device object's ToString. Sound
                        // cards and ethernet cards write Type a second time further down with a
                        // family name, while SpecificType keeps the first value.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "SpecificType", device.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "Type", device.ToString());

                        // deviceGroupInfo is read only from 800, inside a try with an empty catch.
                        // If reading it throws, these two keys are left out and the rest of the
                        // device is still written.
                        if (esxi_version >= 800)
                        {
                            try
                            {
                                if (device.deviceGroupInfo != null)
                                {

                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "deviceGroupInfo.groupInstanceKey", device.deviceGroupInfo.groupInstanceKey.ToString());
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "deviceGroupInfo.sequenceId", device.deviceGroupInfo.sequenceId.ToString());
                                }
                            }
                            catch
                            {

                            }
                        }
                        // The connectable key is written for every saved device. It holds True
                        // followed by four connectable.* sub-keys when the object exists, and
                        // False on its own otherwise.
                        if (device.connectable != null)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "connectable", "True");
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "connectable.connected", device.connectable.connected.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "connectable.allowGuestControl", device.connectable.allowGuestControl.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "connectable.status", device.connectable.status);
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "connectable.startConnected", device.connectable.startConnected.ToString());
                        }
                        else
                        {
                            // No connectable.* sub-keys follow a False value, so a reader should
                            // check this key before looking for them.
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "connectable", "False");
                        }

                        // controllerKey, the deviceInfo label and summary, key and unitNumber are
                        // written for every saved device, whatever its type.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "controllerKey", device.controllerKey.ToString());
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "deviceInfo.label", device.deviceInfo.label);
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "deviceInfo.summary", device.deviceInfo.summary);

                        // The device key in string form is also the value compared with each
                        // excludedDisks entry in the next step.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "key", device.key.ToString());

                        // List.Find returns the first entry whose getId equals the device key's
                        // string form, or null when none matches. Example: a device with key 2000
                        // is flagged when some entry's getId is the string 2000. Devices with no
                        // match get no excluded key at all, not a False value.
                        if (excludedDisks.Find(x => x.getId.Equals(device.key.ToString())) != null)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "excluded", "True");
                        }

                        // Slot information needs at least 510 and is written only for PCI bus slot
                        // objects; other slot types and a null slot leave no slotInfo keys.
                        if (esxi_version >= 510)
                        {
                            if (device.slotInfo != null && device.slotInfo is VirtualDevicePciBusSlotInfo)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "slotInfo.present", "True");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "slotInfo.pciSlotNumber", ((VirtualDevicePciBusSlotInfo)(device.slotInfo)).pciSlotNumber.ToString());
                                // A USB controller slot adds its EHCI slot number on top of the
                                // PCI slot number written just above.
                                if (device.slotInfo is VirtualUSBControllerPciBusSlotInfo)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "slotInfo.ehciPciSlotNumber", ((VirtualUSBControllerPciBusSlotInfo)(device.slotInfo)).ehciPciSlotNumber.ToString());
                                }
                            }
                        }

                        // unitNumber is converted with ToString, so an unset value is written in
                        // whatever form ToString gives for it.
                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "unitNumber", device.unitNumber.ToString());
                        // Keyboards, pointing devices, VMCI devices and CD-ROMs are always flagged
                        // excluded, whatever excludedDisks holds. If such a device was already
                        // flagged by the excludedDisks match, the same key is written again with
                        // the same value.
                        if (device is VirtualKeyboard || device is VirtualPointingDevice
                               || device is VirtualMachineVMCIDevice || device is VirtualCdrom)
                        {

                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "excluded", "True");

                        }

                        // The type-specific blocks that follow are independent if statements. A
                        // device whose class passes several of the tests collects the keys of
                        // every block it matches, for example both the VirtualController keys and
                        // the VirtualSCSIController keys.
                        if (device is VirtualSerialPort)
                        {
                            VirtualSerialPort serialPort = (VirtualSerialPort)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSerialPort.yieldOnPoll", serialPort.yieldOnPoll.ToString());
                        }

                        // Sound cards write the Type key a second time with the value
                        // VirtualSoundCard. The concrete model goes under VirtualSoundCard.type; a
                        // model that matches none of the three tests gets no VirtualSoundCard.type
                        // key.
                        if (device is VirtualSoundCard)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "Type", "VirtualSoundCard");
                            if (device is VirtualEnsoniq1371)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSoundCard.type", "VirtualEnsoniq1371");

                            }

                            if (device is VirtualHdAudioCard)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSoundCard.type", "VirtualHdAudioCard");
                            }

                            if (device is VirtualSoundBlaster16)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSoundCard.type", "VirtualSoundBlaster16");
                            }
                        }

                        // USB devices always store connected. family, product, speed and vendor
                        // need at least 410, and family and speed are written as count-plus-index
                        // lists only when non-null.
                        if (device is VirtualUSB)
                        {
                            VirtualUSB usb = (VirtualUSB)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.connected", usb.connected.ToString());
                            if (esxi_version >= 410)
                            {
                                // Example: a device listing two families writes
                                // VirtualUSB.family.present=TRUE, VirtualUSB.family.count=2,
                                // VirtualUSB.family.0 and VirtualUSB.family.1.
                                if (usb.family != null)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.family.present", "TRUE");
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.family.count", usb.family.Count().ToString());
                                    int familyCount = 0;
                                    foreach (string f in usb.family)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.family." + familyCount.ToString(), f);
                                        familyCount += 1;
                                    }
                                }
                                // product and vendor are written through ToString inside the 410
                                // gate, outside the null checks that guard the two lists.
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.product", usb.product.ToString());
                                if (usb.speed != null)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.speed.present", "TRUE");
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.speed.count", usb.speed.Count().ToString());
                                    int speedCount = 0;
                                    foreach (string s in usb.speed)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.speed." + speedCount.ToString(), s);
                                        speedCount += 1;
                                    }
                                }
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSB.vendor", usb.vendor.ToString());
                            }
                        }

                        // A disk stores capacityInKB for every version value but capacityInBytes
                        // only from 550, so below 550 a reader has only the KB figure. Example: a
                        // 16 GiB disk gives capacityInKB 16777216 and, from 550, capacityInBytes
                        // 17179869184.
                        if (device is VirtualDisk)
                        {
                            var disk = (VirtualDisk)device;
                            if (esxi_version >= 550)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.capacityInBytes", disk.capacityInBytes.ToString());
                            }
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.capacityInKB", disk.capacityInKB.ToString());
                            if (esxi_version >= 550)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.diskObjectId", disk.diskObjectId);
                            }
                            // The IO filter list needs at least 600 and a non-null array. It is
                            // written as VirtualDisk.iofilter.N keys with a present flag and a
                            // count.
                            if (esxi_version >= 600 && (disk.iofilter != null))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.iofilter.present", "TRUE");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.iofilter.count", disk.iofilter.Count().ToString());
                                int ioCount = 0;
                                foreach (string io in disk.iofilter)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.iofilter." + ioCount.ToString(), io);
                                    ioCount += 1;
                                }
                            }

                            // Disk share settings are chosen by version range: below 410 the
                            // shares object, from 410 up to but not including 650 the
                            // storageIOAllocation object, and from 650 neither. Example: a version
                            // value of 600 writes storageIOAllocation with its reservation, since
                            // 600 is at least 550. A value of 670 writes no share or IO allocation
                            // keys at all.
                            if (esxi_version < 410 && (disk.shares != null))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.shares.present", "True");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.shares.shares", disk.shares.shares.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.shares.level", disk.shares.level.ToString());
                            }
                            // Inside this range, reservation needs at least 550, while limit and
                            // the optional shares sub-block are written whenever the allocation
                            // object exists.
                            if (esxi_version < 650 && esxi_version >= 410 && (disk.storageIOAllocation != null))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.storageIOAllocation.present", "TRUE");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.storageIOAllocation.limit", disk.storageIOAllocation.limit.ToString());
                                if (esxi_version >= 550)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.storageIOAllocation.reservation", disk.storageIOAllocation.reservation.ToString());
                                }
                                if (disk.storageIOAllocation.shares != null)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.storageIOAllocation.shares.present", "TRUE");
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.storageIOAllocation.shares.shares", disk.storageIOAllocation.shares.shares.ToString());
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.storageIOAllocation.shares.level", disk.storageIOAllocation.shares.level.ToString());
                                }
                            }
                            // vDiskId needs at least 650 and a non-null object. Only its id is
                            // stored.
                            if (esxi_version >= 650 && (disk.vDiskId != null))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vDiskId.id", disk.vDiskId.id);
                            }
                            // vFlash cache configuration needs at least 550 and a non-null object.
                            // It writes a present flag and five values.
                            if (esxi_version >= 550 && (disk.vFlashCacheConfigInfo != null))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.present", "TRUE");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.blockSizeInKB", disk.vFlashCacheConfigInfo.blockSizeInKB.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheConsistencyType", disk.vFlashCacheConfigInfo.cacheConsistencyType);
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheMode", disk.vFlashCacheConfigInfo.cacheMode);
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.reservationInMB", disk.vFlashCacheConfigInfo.reservationInMB.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.vFlashCacheConfigInfo.vFlashModule", disk.vFlashCacheConfigInfo.vFlashModule);
                            }
                            // nativeUnmanagedLinkedClone needs at least 670 and is converted with
                            // ToString.
                            if (esxi_version >= 670)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDisk.nativeUnmanagedLinkedClone", disk.nativeUnmanagedLinkedClone.ToString());
                            }
                        }

                        // Ethernet cards write the Type key a second time with the value
                        // VirtualEthernetCard. The concrete model then goes under
                        // virtualEthernetCard.type, or under VirtualVmxnet.type for the Vmxnet2
                        // and Vmxnet3 models.
                        if (device is VirtualEthernetCard)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "Type", "VirtualEthernetCard");

                            VirtualEthernetCard vEthernetCard = (VirtualEthernetCard)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.addressType", vEthernetCard.addressType);

                            // externalId, resourceAllocation and uptCompatibilityEnabled each need
                            // at least 600. addressType, macAddress and wakeOnLanEnabled are
                            // written for every version value.
                            if (esxi_version >= 600)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.externalId", vEthernetCard.externalId);
                            }

                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.macAddress", vEthernetCard.macAddress);
                            // Network resource allocation stores limit and reservation, then a
                            // nested share block. Its keys use the singular name share, not
                            // shares.
                            if (esxi_version >= 600 && (vEthernetCard.resourceAllocation != null))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.resourceAllocation.present", "TRUE");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.resourceAllocation.limit", vEthernetCard.resourceAllocation.limit.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.resourceAllocation.reservation", vEthernetCard.resourceAllocation.reservation.ToString());
                                if (vEthernetCard.resourceAllocation.share != null)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.resourceAllocation.share.present", "TRUE");
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.resourceAllocation.share.level", vEthernetCard.resourceAllocation.share.level.ToString());
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.resourceAllocation.share.shares", vEthernetCard.resourceAllocation.share.shares.ToString());
                                }
                            }
                            if (esxi_version >= 600)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.uptCompatibilityEnabled", vEthernetCard.uptCompatibilityEnabled.ToString());
                            }
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.wakeOnLanEnabled", vEthernetCard.wakeOnLanEnabled.ToString());

                            // The model tests are independent ifs, so a card that passes more than
                            // one test writes the model key more than once. The value from the
                            // last matching test is the one written last.
                            if (device is VirtualE1000)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.type", "VirtualE1000");
                            }
                            if (device is VirtualE1000e)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.type", "VirtualE1000e");
                            }
                            // SR-IOV cards store their card-level backing here under
                            // VirtualSriovEthernetCard.* keys. The generic backing handling below
                            // has its own SR-IOV branch, which writes backing.* keys when
                            // device.backing is of that type.
                            if (device is VirtualSriovEthernetCard)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.type", "VirtualSriovEthernetCard");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.allowGuestOSMtuChange",
                                    ((VirtualSriovEthernetCard)device).allowGuestOSMtuChange.ToString());
                                // Physical and virtual function backings each get their own
                                // present flag and six keys. Either can be absent while the other
                                // is written.
                                if (((VirtualSriovEthernetCard)device).sriovBacking != null)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.present", "TRUE");
                                    if (((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking != null)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.present", "TRUE");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceId",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking.deviceId);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceName",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking.deviceName);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.id",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking.id);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.systemId",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking.systemId);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.useAutoDetect",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking.useAutoDetect.ToString());
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.vendorId",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.physicalFunctionBacking.vendorId.ToString());
                                    }
                                    if (((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking != null)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.present", "TRUE");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceId",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking.deviceId);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceName",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking.deviceName);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.id",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking.id);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.systemId",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking.systemId);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.useAutoDetect",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking.useAutoDetect.ToString());
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.vendorId",
                                            ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionBacking.vendorId.ToString());
                                    }
                                    // virtualFunctionIndex is written whenever sriovBacking
                                    // exists, even when both function backings are null.
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionIndex", ((VirtualSriovEthernetCard)device).sriovBacking.virtualFunctionIndex.ToString());
                                }
                                // The DVX backing is read only from 800, inside a try with an
                                // empty catch. An exception at any point, such as a null
                                // configParams list, stops the DVX keys where it happened and
                                // leaves the rest of the device unaffected.
                                if (esxi_version >= 800)
                                {
                                    try
                                    {
                                        if (((VirtualSriovEthernetCard)device).dvxBackingInfo != null)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.dvxBackingInfo.present", "TRUE");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.dvxBackingInfo.deviceClass", ((VirtualSriovEthernetCard)device).dvxBackingInfo.deviceClass);
                                            // configParams.count holds the number of parameters,
                                            // and the parameters themselves use undotted keys,
                                            // configParams0, configParams1 and so on.
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.dvxBackingInfo.configParams.count", ((VirtualSriovEthernetCard)device).dvxBackingInfo.configParams.Count().ToString());
                                            for (int v = 0; v < ((VirtualSriovEthernetCard)device).dvxBackingInfo.configParams.Count(); v++)
                                            {
                                                // Each parameter is stored as one string: its key, a
                                                // colon, then the value's ToString. Because of the
                                                // ?. operator, a null value leaves just the key and
                                                // the colon instead of throwing.
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSriovEthernetCard.dvxBackingInfo.configParams" + v.ToString(), ((VirtualSriovEthernetCard)device).dvxBackingInfo.configParams[v].key + ":" + ((VirtualSriovEthernetCard)device).dvxBackingInfo.configParams[v].value?.ToString());
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            // PCNet32 and plain Vmxnet store their model under
                            // virtualEthernetCard.type, the same key the E1000 and SR-IOV blocks
                            // use.
                            if (device is VirtualPCNet32)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.type", "VirtualPCNet32");
                            }

                            if (device is VirtualVmxnet)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualEthernetCard.type", "VirtualVmxnet");
                            }

                            // Vmxnet2 stores its model under VirtualVmxnet.type, not under
                            // virtualEthernetCard.type.
                            if (device is VirtualVmxnet2)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualVmxnet.type", "VirtualVmxnet2");
                            }

                            // Inside the Vmxnet3 block, the Vrdma test comes first, so a Vrdma
                            // card stores VirtualVmxnet3Vrdma and any other card that passes the
                            // Vmxnet3 test stores VirtualVmxnet3.
                            if (device is VirtualVmxnet3)
                            {
                                if (device is VirtualVmxnet3Vrdma)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualVmxnet.type", "VirtualVmxnet3Vrdma");
                                }
                                else
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualVmxnet.type", "VirtualVmxnet3");
                                }


                                if (esxi_version >= 800)
                                {
                                    try
                                    {
                                        // For a card that is not VirtualVmxnet3Vrdma, the as cast
                                        // yields null and reading uptv2Enabled throws. The empty
                                        // catch then discards the exception, so the uptv2Enabled
                                        // key is written only for Vrdma cards.
                                        if ((device as VirtualVmxnet3Vrdma).uptv2Enabled)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualVmxnet3Vrdma.uptv2Enabled", "TRUE");
                                        }
                                        else
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualVmxnet3Vrdma.uptv2Enabled", "FALSE");
                                        }
                                    }
                                    catch
                                    {

                                    }

                                }
                            }
                        }

                        // Video cards store 3D support, display count, auto-detect and video RAM
                        // for every version value. graphicsMemorySizeInKB needs at least 600, and
                        // use3dRenderer needs at least 510.
                        if (device is VirtualMachineVideoCard)
                        {
                            VirtualMachineVideoCard videoCard = (VirtualMachineVideoCard)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualMachineVideoCard.enable3DSupport", videoCard.enable3DSupport.ToString());
                            if (esxi_version >= 600)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualMachineVideoCard.graphicsMemorySizeInKB", videoCard.graphicsMemorySizeInKB.ToString());
                            }
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualMachineVideoCard.numDisplays", videoCard.numDisplays.ToString());
                            if (esxi_version >= 510)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualMachineVideoCard.use3dRenderer", videoCard.use3dRenderer);
                            }
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualMachineVideoCard.useAutoDetect", videoCard.useAutoDetect.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualMachineVideoCard.videoRamSizeInKB", videoCard.videoRamSizeInKB.ToString());
                        }

                        // Controllers write a lower-case type key with the value
                        // VirtualController, separate from the Type key written at the start. They
                        // then store their bus number and the keys of the devices attached to
                        // them.
                        if (device is VirtualController)
                        {
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "type", "VirtualController");

                            var controller = (VirtualController)device;

                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "busNumber", controller.busNumber.ToString());

                            // Attached devices become device.Count, with a capital C, then
                            // device.0, device.1 and so on. Example: a controller holding two
                            // devices writes device.Count=2 and two indexed keys.
                            if (controller.device != null)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "device.present", "True");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "device.Count", controller.device.Count().ToString());
                                int x = 0;
                                foreach (int value in controller.device)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "device." + x.ToString(), value.ToString());
                                    x++;
                                }
                            }

                            // IDE, PCI, PS/2 and SIO controllers are always flagged excluded,
                            // whatever excludedDisks holds.
                            if ((device is VirtualIDEController) || (device is VirtualPCIController) || (device is VirtualPS2Controller) || (device is VirtualSIOController))
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "excluded", "True");
                            }

                            // The controller's kind goes under VirtualController.Type. The values
                            // are written with the exact casing shown, including lower-case
                            // initials on some of them, such as virtualUSBXHCIController.
                            if (device is VirtualNVMEController)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualNVMEController");
                            }

                            if (device is VirtualSATAController)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualSATAController");

                                // AHCI controllers also pass the SATA test, so they get
                                // VirtualController.Type=VirtualSATAController plus a
                                // VirtualSATAController.Type sub-key.
                                if (device is VirtualAHCIController)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualSATAController.Type", "virtualAHCIController");
                                }
                            }

                            // The xHCI controller stores its kind and whether it auto-connects
                            // devices.
                            if (device is VirtualUSBXHCIController)
                            {
                                VirtualUSBXHCIController controller1 = (VirtualUSBXHCIController)device;
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "virtualUSBXHCIController");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualUSBXHCIController.autoConnectDevices", controller1.autoConnectDevices.ToString());
                            }

                            // SCSI controllers store hot add/remove, the controller's own unit
                            // number and the bus-sharing mode, then the model under
                            // virtualSCSIController.type. A model that matches none of the four
                            // tests gets no model key.
                            if (device is VirtualSCSIController)
                            {
                                VirtualSCSIController controller1 = (VirtualSCSIController)device;
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualSCSIController");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.hotAddRemove", controller1.hotAddRemove.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.scsiCtlrUnitNumber", controller1.scsiCtlrUnitNumber.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.sharedBus", controller1.sharedBus.ToString());

                                if (device is ParaVirtualSCSIController)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.type", "ParaVirtualSCSIController");
                                }

                                if (device is VirtualBusLogicController)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.type", "VirtualBusLogicController");
                                }

                                if (device is VirtualLsiLogicController)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.type", "VirtualLsiLogicController");
                                }

                                if (device is VirtualLsiLogicSASController)
                                {
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "virtualSCSIController.type", "VirtualLsiLogicSASController");
                                }
                            }

                            // USB controllers store auto-connect and EHCI state under keys
                            // prefixed VirtualUSBController, with an upper-case V, while the xHCI
                            // block above uses a lower-case prefix.
                            if (device is VirtualUSBController)
                            {
                                VirtualUSBController controller1 = (VirtualUSBController)device;
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "virtualUSBController");
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSBController.autoConnectDevices", controller1.autoConnectDevices.ToString());
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualUSBController.ehciEnabled", controller1.ehciEnabled.ToString());
                            }
                            if (device is VirtualNVDIMMController)
                            {
                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualNVDIMMController");
                            }
                        }

                        // NVDIMM, TPM and watchdog devices are tested outside the
                        // VirtualController block, but they use the same VirtualController.Type
                        // key for their kind name.
                        if (device is VirtualNVDIMM)
                        {
                            VirtualNVDIMM vDev = (VirtualNVDIMM)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualNVDIMM");
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualNVDIMM.capacityInMB", vDev.capacityInMB.ToString());
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualNVDIMM.configuredCapacityInMB", vDev.configuredCapacityInMB.ToString());
                        }

                        if (device is VirtualTPM)
                        {
                            VirtualTPM vDev = (VirtualTPM)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualTPM");
                            // Each certificate byte array becomes one Base64 string, and the
                            // strings are joined with commas. Example: two certificates of three
                            // bytes each give two four-character Base64 strings separated by one
                            // comma. A null array writes an empty value, so the key is always
                            // present for a TPM.
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualTPM.endorsementKeyCertificate", vDev.endorsementKeyCertificate == null ? "" : String.Join(",", Array.ConvertAll((byte[][])vDev.endorsementKeyCertificate, Convert.ToBase64String)));
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualTPM.endorsementKeyCertificateSigningRequest", vDev.endorsementKeyCertificateSigningRequest == null ? "" : String.Join(",", Array.ConvertAll((byte[][])vDev.endorsementKeyCertificateSigningRequest, Convert.ToBase64String)));

                        }
                        if (device is VirtualWDT)
                        {
                            VirtualWDT vDev = (VirtualWDT)device;
                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualController.Type", "VirtualWDT");
                            // running and runOnBoot are compared with == true, so only a true
                            // value writes TRUE and anything else writes FALSE.
                            if (vDev.running == true) { VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualWDT.running", "TRUE"); } else { VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualWDT.running", "FALSE"); }
                            if (vDev.runOnBoot == true) { VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualWDT.runOnBoot", "TRUE"); } else { VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualWDT.runOnBoot", "FALSE"); }
                        }
                        {
                            // This bare block gives backingInfo a scope for one device. A null
                            // backing writes no backing keys, and the counter still advances at
                            // the end of the block.
                            VirtualDeviceBackingInfo backingInfo = device.backing;
                            if (backingInfo != null)
                            {
                                // isValidBackingInfo decides whether the backing is saved. A
                                // failing backing takes the else branch, which logs, clears the
                                // result and leaves the device loop before the counter advances.
                                // The device's section is then left with every key except its
                                // backing.
                                if (isValidBackingInfo(backingInfo))
                                {
                                    // specificbacking keeps the backing's ToString, and the
                                    // bakingType key names the broad backing family. The family
                                    // tests that follow are independent ifs. Within each family, a
                                    // second key prefixed with the family name stores the concrete
                                    // subclass.
                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "specificbacking", backingInfo.ToString());
                                    // Device backings store deviceName and useAutoDetect for every
                                    // subclass, then the subclass name and any subclass-specific
                                    // fields.
                                    if (backingInfo is VirtualDeviceDeviceBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualDeviceDeviceBackingInfo");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deviceName", ((VirtualDeviceDeviceBackingInfo)(backingInfo)).deviceName);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)(backingInfo)).useAutoDetect.ToString());

                                        // For the ATAPI CD-ROM backing only the subclass name is
                                        // added. The passthrough variant below also stores its
                                        // exclusive flag.
                                        if (backingInfo is VirtualCdromAtapiBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromAtapiBackingInfo");
                                        }

                                        if (backingInfo is VirtualCdromPassthroughBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromPassthroughBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.exclusive", ((VirtualCdromPassthroughBackingInfo)(backingInfo)).exclusive.ToString());
                                        }

                                        // Raw disk version 2 backings store changeId and
                                        // descriptorFileName. sharing needs at least 600, and uuid
                                        // is written only when non-null.
                                        if (backingInfo is VirtualDiskRawDiskVer2BackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskRawDiskVer2BackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.changeId", ((VirtualDiskRawDiskVer2BackingInfo)(backingInfo)).changeId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.descriptorFileName", ((VirtualDiskRawDiskVer2BackingInfo)(backingInfo)).descriptorFileName);
                                            if (esxi_version >= 600)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.sharing", ((VirtualDiskRawDiskVer2BackingInfo)(backingInfo)).sharing);
                                            }

                                            if (((VirtualDiskRawDiskVer2BackingInfo)(backingInfo)).uuid != null)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.uuid", ((VirtualDiskRawDiskVer2BackingInfo)(backingInfo)).uuid);
                                            }

                                            // This block is reached only for backings that also
                                            // passed the raw disk version 2 test.
                                            // VirtualDeviceDeviceBackingInfo.bakingType is
                                            // therefore written twice: first as
                                            // VirtualDiskRawDiskVer2BackingInfo, then as
                                            // VirtualDiskPartitionedRawDiskVer2BackingInfo.
                                            if (backingInfo is VirtualDiskPartitionedRawDiskVer2BackingInfo)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskPartitionedRawDiskVer2BackingInfo");
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.partition.count", ((VirtualDiskPartitionedRawDiskVer2BackingInfo)(backingInfo)).partition.Count().ToString());
                                                int Indice = 0;
                                                foreach (int partition in ((VirtualDiskPartitionedRawDiskVer2BackingInfo)(backingInfo)).partition)
                                                {

                                                    // Example: partitions 1 and 3 give
                                                    // backing.partition.count=2, backing.partition.0=1
                                                    // and backing.partition.1=3.
                                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.partition." + Indice.ToString(), partition.ToString());
                                                    Indice += 1;
                                                }
                                            }
                                        }

                                        if (backingInfo is VirtualEthernetCardLegacyNetworkBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardLegacyNetworkBackingInfo");
                                        }

                                        if (backingInfo is VirtualEthernetCardNetworkBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardNetworkBackingInfo");

                                            // inPassthroughMode is written only when the version
                                            // value is below 400, an upper bound like the one on
                                            // memoryAffinity.
                                            if (esxi_version < 400)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.inPassthroughMode", ((VirtualEthernetCardNetworkBackingInfo)(backingInfo)).inPassthroughMode.ToString());
                                            }

                                            // When a network reference exists, its managed object
                                            // type and Value are stored as two keys. Without one,
                                            // the backing stores only its family and subclass
                                            // names.
                                            if (((VirtualEthernetCardNetworkBackingInfo)(backingInfo)).network != null)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.network.type", ((VirtualEthernetCardNetworkBackingInfo)(backingInfo)).network.type);
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.network.Value", ((VirtualEthernetCardNetworkBackingInfo)(backingInfo)).network.Value);
                                            }
                                        }

                                        if (backingInfo is VirtualFloppyDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualFloppyDeviceBackingInfo");
                                        }

                                        if (backingInfo is VirtualParallelPortDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualParallelPortDeviceBackingInfo");
                                        }

                                        if (backingInfo is VirtualPCIPassthroughDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPCIPassthroughDeviceBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deviceId", ((VirtualPCIPassthroughDeviceBackingInfo)(backingInfo)).deviceId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.id", ((VirtualPCIPassthroughDeviceBackingInfo)(backingInfo)).id);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.systemId", ((VirtualPCIPassthroughDeviceBackingInfo)(backingInfo)).systemId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.vendorId", ((VirtualPCIPassthroughDeviceBackingInfo)(backingInfo)).vendorId.ToString());
                                        }

                                        if (backingInfo is VirtualPointingDeviceDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPointingDeviceDeviceBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.hostPointingDevice", ((VirtualPointingDeviceDeviceBackingInfo)(backingInfo)).hostPointingDevice);
                                        }

                                        if (backingInfo is VirtualSCSIPassthroughDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSCSIPassthroughDeviceBackingInfo");
                                        }

                                        if (backingInfo is VirtualSerialPortDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSerialPortDeviceBackingInfo");
                                        }

                                        if (backingInfo is VirtualSoundCardDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSoundCardDeviceBackingInfo");
                                        }

                                        if (backingInfo is VirtualUSBRemoteHostBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBRemoteHostBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.hostname", ((VirtualUSBRemoteHostBackingInfo)(backingInfo)).hostname);
                                        }

                                        if (backingInfo is VirtualUSBUSBBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBUSBBackingInfo");
                                        }
                                    }

                                    // File backings store fileName for every version value.
                                    // backingObjectId needs at least 550, and the datastore
                                    // reference's Value is written only when the reference is
                                    // non-null.
                                    if (backingInfo is VirtualDeviceFileBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualDeviceFileBackingInfo");

                                        // backingObjectId is a string written as received once the
                                        // 550 gate passes.
                                        if (esxi_version >= 550)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.backingObjectId", ((VirtualDeviceFileBackingInfo)(backingInfo)).backingObjectId);
                                        }

                                        // Only the datastore reference's Value is kept, not its
                                        // type.
                                        if (((VirtualDeviceFileBackingInfo)(backingInfo)).datastore != null)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.datastore", ((VirtualDeviceFileBackingInfo)(backingInfo)).datastore.Value);
                                        }

                                        // The fileName comes from the base file backing, so every
                                        // file-backed subclass below shares this key.
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.fileName", ((VirtualDeviceFileBackingInfo)(backingInfo)).fileName);

                                        if (backingInfo is VirtualCdromIsoBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualCdromIsoBackingInfo");
                                        }

                                        // Flat version 1 disk backings store contentId, diskMode,
                                        // split and writeThrough, with no version gates.
                                        if (backingInfo is VirtualDiskFlatVer1BackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer1BackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.contentId", ((VirtualDiskFlatVer1BackingInfo)(backingInfo)).contentId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.diskMode", ((VirtualDiskFlatVer1BackingInfo)(backingInfo)).diskMode);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.split", ((VirtualDiskFlatVer1BackingInfo)(backingInfo)).split.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.writeThrough", ((VirtualDiskFlatVer1BackingInfo)(backingInfo)).writeThrough.ToString());
                                        }

                                        // Flat version 2 disk backings carry the most gated
                                        // fields. Example: a version value of 600 writes
                                        // deltaDiskFormat, deltaDiskFormatVariant, deltaGrainSize,
                                        // digestEnabled and sharing but no keyId. A value of 500
                                        // writes only deltaDiskFormat and digestEnabled among the
                                        // gated ones.
                                        if (backingInfo is VirtualDiskFlatVer2BackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer2BackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.contentId", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).contentId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.changeId", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).changeId);
                                            if (esxi_version >= 500)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deltaDiskFormat", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).deltaDiskFormat);
                                            }
                                            if (esxi_version >= 600)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deltaDiskFormatVariant", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).deltaDiskFormatVariant);
                                            }
                                            if (esxi_version >= 510)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deltaGrainSize", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).deltaGrainSize.ToString());
                                            }
                                            if (esxi_version >= 500)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.digestEnabled", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).digestEnabled.ToString());
                                            }
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.diskMode", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).diskMode);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.eagerlyScrub", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).eagerlyScrub.ToString());
                                            // The disk encryption key needs at least 650 and a
                                            // non-null keyId. It is stored as a present flag plus
                                            // the key identifier and the provider id.
                                            if (esxi_version >= 650)
                                            {
                                                if (((VirtualDiskFlatVer2BackingInfo)(backingInfo)).keyId != null)
                                                {
                                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.present", "True");
                                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.keyId", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).keyId.keyId);
                                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.providerId.id", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).keyId.providerId.id);
                                                }

                                            }
                                            if (esxi_version >= 600)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.sharing", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).sharing);
                                            }
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.split", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).split.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.thinProvisioned", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).thinProvisioned.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.writeThrough", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).writeThrough.ToString());
                                            if (((VirtualDiskFlatVer2BackingInfo)(backingInfo)).uuid != null)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.uuid", ((VirtualDiskFlatVer2BackingInfo)(backingInfo)).uuid);
                                            }
                                        }

                                        // Raw disk mapping version 1 backings store the change,
                                        // compatibility, content, device, mode and LUN
                                        // identifiers. sharing needs at least 600, and uuid is
                                        // written only when non-null.
                                        if (backingInfo is VirtualDiskRawDiskMappingVer1BackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskRawDiskMappingVer1BackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.changeId", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).changeId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.compatibilityMode", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).compatibilityMode);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.contentId", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).contentId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deviceName", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).deviceName);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.diskMode", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).diskMode);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.lunUuid", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).lunUuid);
                                            if (esxi_version >= 600)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.sharing", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).sharing);
                                            }
                                            if (((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).uuid != null)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.uuid", ((VirtualDiskRawDiskMappingVer1BackingInfo)(backingInfo)).uuid);
                                            }
                                        }

                                        // SE sparse backings write their identifiers, format,
                                        // digest, mode and grain size for every version value.
                                        // Only keyId is gated, at 650, and uuid is written only
                                        // when non-null.
                                        if (backingInfo is VirtualDiskSeSparseBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSeSparseBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.contentId", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).contentId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.changeId", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).changeId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deltaDiskFormat", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).deltaDiskFormat);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.digestEnabled", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).digestEnabled.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.diskMode", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).diskMode);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.grainSize", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).grainSize.ToString());
                                            // The version test and the null test are joined in one
                                            // condition here, with the same effect as the nested
                                            // form used for flat version 2 disks.
                                            if ((esxi_version >= 650) && (((VirtualDiskSeSparseBackingInfo)(backingInfo)).keyId != null))
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.present", "True");
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.keyId", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).keyId.keyId);
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.providerId.id", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).keyId.providerId.id);
                                            }
                                            if (((VirtualDiskSeSparseBackingInfo)(backingInfo)).uuid != null)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.uuid", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).uuid);
                                            }

                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.writeThrough", ((VirtualDiskSeSparseBackingInfo)(backingInfo)).writeThrough.ToString());
                                        }

                                        // Sparse version 1 backings store contentId, diskMode,
                                        // spaceUsedInKB, split and writeThrough, with no version
                                        // gates.
                                        if (backingInfo is VirtualDiskSparseVer1BackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingTypee", "VirtualDiskSparseVer1BackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.contentId", ((VirtualDiskSparseVer1BackingInfo)(backingInfo)).contentId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.diskMode", ((VirtualDiskSparseVer1BackingInfo)(backingInfo)).diskMode);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.spaceUsedInKB", ((VirtualDiskSparseVer1BackingInfo)(backingInfo)).spaceUsedInKB.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.split", ((VirtualDiskSparseVer1BackingInfo)(backingInfo)).split.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.writeThrough", ((VirtualDiskSparseVer1BackingInfo)(backingInfo)).writeThrough.ToString());
                                        }

                                        // Sparse version 2 backings store changeId, contentId,
                                        // diskMode, spaceUsedInKB, split and writeThrough for
                                        // every version value. keyId is added from 650 when
                                        // present, and uuid when non-null.
                                        if (backingInfo is VirtualDiskSparseVer2BackingInfo)
                                        {

                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSparseVer2BackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.changeId", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).changeId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.contentId", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).contentId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.diskMode", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).diskMode);
                                            if ((esxi_version >= 650) && (((VirtualDiskSparseVer2BackingInfo)(backingInfo)).keyId != null))
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.present", "True");
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.keyId", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).keyId.keyId);
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.keyId.providerId.id", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).keyId.providerId.id);
                                            }
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.spaceUsedInKB", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).spaceUsedInKB.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.split", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).split.ToString());
                                            if (((VirtualDiskSparseVer2BackingInfo)(backingInfo)).uuid != null)
                                            {
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.uuid", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).uuid);
                                            }
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.writeThrough", ((VirtualDiskSparseVer2BackingInfo)(backingInfo)).writeThrough.ToString());
                                        }

                                        if (backingInfo is VirtualFloppyImageBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualFloppyImageBackingInfo");
                                        }

                                        if (backingInfo is VirtualParallelPortFileBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualParallelPortFileBackingInfo");
                                        }

                                        if (backingInfo is VirtualSerialPortFileBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualSerialPortFileBackingInfo");
                                        }
                                    }

                                    // Pipe backings store the pipe name. The serial port pipe
                                    // subclass adds its endpoint role and noRxLoss flag.
                                    if (backingInfo is VirtualDevicePipeBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualDevicePipeBackingInfo");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.pipeName", ((VirtualDevicePipeBackingInfo)(backingInfo)).pipeName);
                                        if (backingInfo is VirtualSerialPortPipeBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDevicePipeBackingInfo.bakingType", "VirtualSerialPortPipeBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.endpoint", ((VirtualSerialPortPipeBackingInfo)(backingInfo)).endpoint);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.noRxLoss", ((VirtualSerialPortPipeBackingInfo)(backingInfo)).noRxLoss.ToString());
                                        }
                                    }

                                    // Remote device backings store deviceName and useAutoDetect,
                                    // like local device backings, then the subclass name. The
                                    // passthrough CD-ROM variant adds exclusive, and the USB
                                    // client variant adds hostname.
                                    if (backingInfo is VirtualDeviceRemoteDeviceBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualDeviceRemoteDeviceBackingInfo");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.deviceName", ((VirtualDeviceRemoteDeviceBackingInfo)(backingInfo)).deviceName);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.useAutoDetect", ((VirtualDeviceRemoteDeviceBackingInfo)(backingInfo)).useAutoDetect.ToString());
                                        if (backingInfo is VirtualCdromRemoteAtapiBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemoteAtapiBackingInfo");
                                        }

                                        if (backingInfo is VirtualCdromRemotePassthroughBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemotePassthroughBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.exclusive", ((VirtualCdromRemotePassthroughBackingInfo)(backingInfo)).exclusive.ToString());
                                        }

                                        if (backingInfo is VirtualFloppyRemoteDeviceBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualFloppyRemoteDeviceBackingInfo");
                                        }

                                        if (backingInfo is VirtualUSBRemoteClientBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualUSBRemoteClientBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.hostname", ((VirtualUSBRemoteClientBackingInfo)(backingInfo)).hostname);
                                        }
                                    }

                                    // URI backings store direction, proxy URI and service URI as
                                    // received. Only the serial port subclass name is added on
                                    // top.
                                    if (backingInfo is VirtualDeviceURIBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualDeviceURIBackingInfo");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.direction", ((VirtualDeviceURIBackingInfo)(backingInfo)).direction);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.proxyURI", ((VirtualDeviceURIBackingInfo)(backingInfo)).proxyURI);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.serviceURI", ((VirtualDeviceURIBackingInfo)(backingInfo)).serviceURI);
                                        if (backingInfo is VirtualSerialPortURIBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualDeviceURIBackingInfo.bakingType", "VirtualSerialPortURIBackingInfo");
                                        }
                                    }

                                    // Distributed virtual port backings store the port's
                                    // connection cookie, portgroup key, port key and switch UUID
                                    // when the port object exists. Without one, only the family
                                    // name is written.
                                    if (backingInfo is VirtualEthernetCardDistributedVirtualPortBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualEthernetCardDistributedVirtualPortBackingInfo");
                                        if (((VirtualEthernetCardDistributedVirtualPortBackingInfo)(backingInfo)).port != null)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.port.present", "True");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.port.connectionCookie", ((VirtualEthernetCardDistributedVirtualPortBackingInfo)(backingInfo)).port.connectionCookie.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.port.portgroupKey", ((VirtualEthernetCardDistributedVirtualPortBackingInfo)(backingInfo)).port.portgroupKey);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.port.portKey", ((VirtualEthernetCardDistributedVirtualPortBackingInfo)(backingInfo)).port.portKey);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.port.switchUuid", ((VirtualEthernetCardDistributedVirtualPortBackingInfo)(backingInfo)).port.switchUuid);
                                        }
                                    }

                                    // Opaque network backings store the network id and type as
                                    // received.
                                    if (backingInfo is VirtualEthernetCardOpaqueNetworkBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualEthernetCardOpaqueNetworkBackingInfo");
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.opaqueNetworkId", ((VirtualEthernetCardOpaqueNetworkBackingInfo)(backingInfo)).opaqueNetworkId);
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.opaqueNetworkType", ((VirtualEthernetCardOpaqueNetworkBackingInfo)(backingInfo)).opaqueNetworkType);
                                    }
                                    // Plugin passthrough backings store only the family name
                                    // unless they are the Vmiop subclass. That subclass adds the
                                    // vgpu profile and, at higher version values, migration
                                    // details.
                                    if (backingInfo is VirtualPCIPassthroughPluginBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualPCIPassthroughPluginBackingInfo");
                                        if (backingInfo is VirtualPCIPassthroughVmiopBackingInfo)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "VirtualPCIPassthroughPluginBackingInfo.bakingType", "VirtualPCIPassthroughVmiopBackingInfo");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.vgpu", ((VirtualPCIPassthroughVmiopBackingInfo)(backingInfo)).vgpu);
                                            // migrateSupported needs at least 702 and is read
                                            // inside a try with an empty catch. When it is null,
                                            // no key is written; otherwise it is written as TRUE
                                            // or FALSE.
                                            if (esxi_version >= 702)
                                            {
                                                try
                                                {
                                                    if (((VirtualPCIPassthroughVmiopBackingInfo)(backingInfo)).migrateSupported != null)
                                                    {
                                                        if (((VirtualPCIPassthroughVmiopBackingInfo)(backingInfo)).migrateSupported == true)
                                                        {
                                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.migrateSupported", "TRUE");
                                                        }
                                                        else
                                                        {
                                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.migrateSupported", "FALSE");
                                                        }
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                            // From 800, vgpuMigrateDataSizeMB and
                                            // enhancedMigrateCapability are each read in their own
                                            // try. A failure on one does not stop the other, and a
                                            // null enhancedMigrateCapability writes no key.
                                            if (esxi_version >= 800)
                                            {
                                                try
                                                {
                                                    VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.vgpuMigrateDataSizeMB", ((VirtualPCIPassthroughVmiopBackingInfo)(backingInfo)).vgpuMigrateDataSizeMB.ToString());
                                                }
                                                catch (Exception)
                                                {
                                                }
                                                try
                                                {
                                                    if (((VirtualPCIPassthroughVmiopBackingInfo)(backingInfo)).enhancedMigrateCapability != null)
                                                    {
                                                        if (((VirtualPCIPassthroughVmiopBackingInfo)(backingInfo)).enhancedMigrateCapability == true)
                                                        {
                                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.enhancedMigrateCapability", "TRUE");
                                                        }
                                                        else
                                                        {
                                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.enhancedMigrateCapability", "FALSE");
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                        }
                                    }

                                    // Thin print backings store only their family name.
                                    if (backingInfo is VirtualSerialPortThinPrintBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualSerialPortThinPrintBackingInfo");
                                    }

                                    // SR-IOV backings store the physical and virtual function
                                    // backings, each with a present flag and six keys, followed by
                                    // virtualFunctionIndex, which is written even when both
                                    // function backings are null.
                                    if (backingInfo is VirtualSriovEthernetCardSriovBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualSriovEthernetCardSriovBackingInfo");
                                        if (((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking != null)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.present", "True");
                                            // deviceName and useAutoDetect are read through an
                                            // explicit cast of the function backing to
                                            // VirtualDeviceDeviceBackingInfo. deviceId, id,
                                            // systemId and vendorId are read from the backing as
                                            // declared.
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking).deviceName);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.deviceId", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking.deviceId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.id", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking.id);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.systemId", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking.systemId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking).useAutoDetect.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.physicalFunctionBacking.vendorId", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).physicalFunctionBacking.vendorId.ToString());
                                        }
                                        if (((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking != null)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.present", "True");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking).deviceName);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.deviceId", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking.deviceId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.id", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking.id);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.systemId", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking.systemId);
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.useAutoDetect", ((VirtualDeviceDeviceBackingInfo)((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking).useAutoDetect.ToString());
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionBacking.vendorId", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionBacking.vendorId.ToString());
                                        }
                                        // virtualFunctionIndex is converted with ToString and
                                        // written whether or not either function backing was
                                        // present.
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.virtualFunctionIndex", ((VirtualSriovEthernetCardSriovBackingInfo)(backingInfo)).virtualFunctionIndex.ToString());
                                    }
                                    // Dynamic passthrough backings store an assigned id, a custom
                                    // label and the list of allowed devices, each only when
                                    // present.
                                    if (backingInfo is VirtualPCIPassthroughDynamicBackingInfo)
                                    {
                                        VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "bakingType", "VirtualPCIPassthroughDynamicBackingInfo");
                                        // Both null and empty strings are skipped, so an empty
                                        // assignedId leaves no key instead of an empty value.
                                        // customLabel below follows the same rule.
                                        if (((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).assignedId != null && ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).assignedId != "")
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.assignedId", ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).assignedId);
                                        }
                                        if (((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).customLabel != null && ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).customLabel != "")
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.customLabel", ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).customLabel);
                                        }
                                        // Allowed devices are flattened into five parallel key
                                        // series ending in the index. Example: two allowed devices
                                        // write backing.allowedDevice.deviceId.0 and
                                        // backing.allowedDevice.deviceId.1, and likewise for
                                        // revisionId, subDeviceId, subVendorId and vendorId.
                                        if (((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice != null)
                                        {
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.present", "True");
                                            VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.count", ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice.Count().ToString());
                                            for (int y = 0; y < ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice.Count(); y++)
                                            {
                                                // All five numeric identifiers pass through
                                                // ToString, so each value is stored in the number's
                                                // default decimal text form.
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.deviceId." + y.ToString(), ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice[y].deviceId.ToString());
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.revisionId." + y.ToString(), ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice[y].revisionId.ToString());
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.subDeviceId." + y.ToString(), ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice[y].subDeviceId.ToString());
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.subVendorId." + y.ToString(), ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice[y].subVendorId.ToString());
                                                VMConfigurationIniFile.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + device_counter.ToString(), "backing.allowedDevice.vendorId." + y.ToString(), ((VirtualPCIPassthroughDynamicBackingInfo)(backingInfo)).allowedDevice[y].vendorId.ToString());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // The invalid backing is reported twice, to the general log
                                    // and as an error tagged SVMCONF, each message including the
                                    // backing's ToString.
                                    LogController.WriteLog("Error saving Virtual Machine configuration: Invalid BakingInfo " + backingInfo.ToString());
                                    LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid BakingInfo " + backingInfo.ToString());
                                    result = false;
                                    // This break exits the foreach over Devices, not just the
                                    // backing block. No later device is saved, and the counter is
                                    // not advanced for this one.
                                    break;
                                }
                            }
                            // The counter advances only after a device's section, including any
                            // backing keys, is complete. Each saved device therefore gets the next
                            // number with no gaps.
                            device_counter++;
                        }
                    }
                    else
                    {
                        // An invalid device is reported the same way as an invalid backing, with
                        // the device's ToString in both messages.
                        LogController.WriteLog("Error saving Virtual Machine configuration: Invalid Device " + device.ToString());
                        LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid Device " + device.ToString());
                        result = false;
                        // Leaving the loop here means devices after the invalid one get no
                        // section. The count key written before the loop still reflects the full
                        // array.
                        break;
                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception from the writes or from a null nested object lands here. It is
                // logged with its message only, and the method returns false rather than
                // rethrowing.
                LogController.WriteLog("Error saving Virtual Machine configuration:" + ex.Message);
                LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration:" + ex.Message);
                result = false;
            }
            // True only when no exception occurred and every device and backing passed validation.
            // A false value gives no indication of which section or device stopped the save.
            return result;

        }
        #endregion
    }
}
