/*
 * Writes one virtual machine's configuration, plus a few facts about the host API, into an INI
 * file that can be read back section by section. SaveVMConfiguration deletes any previous file,
 * opens an IniFile on the path and derives an integer host version. That number decides which
 * version-dependent fields get written. Scalars go under fixed sections, nested objects get their
 * own section or key prefix with a present key, and arrays become a count key plus indexed keys.
 * Devices come last as numbered sections, each accepted by isValidDevice and isValidBackingInfo; a
 * rejected device or backing, or an exception while writing, ends the save with false.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

using System.IO;
using System.Xml.Serialization;

using System.Security.Cryptography.X509Certificates;

namespace ZenneTo
{
    partial class VMWVddk5
    {
        /// <summary>
        /// Returns true when every device and backing passed validation and no exception escaped
        /// the writing, and false otherwise after logging. serviceContent supplies the host's about
        /// data and, through its version string, the gate number. virtualMachineConfigInfo is the
        /// source of every other value. ConfigFile is replaced, not merged. excludedDisks is
        /// searched once for each written device, by key. use_unicode is only handed to the IniFile
        /// constructor. A false result can leave a partly written file on disk, because sections
        /// are written as they are produced and nothing is rolled back.
        /// </summary>
        static internal  bool SaveVMConfiguration(ServiceContent serviceContent, VirtualMachineConfigInfo virtualMachineConfigInfo, string ConfigFile, List<GlobalVar.VirtualMachineParameterInfoDiskExcluded> excludedDisks, bool use_unicode)

        {
            // Starts as success. Only the invalid-device path, the invalid-backing path and the
            // catch block set it to false, and nothing sets it back to true afterwards.
            bool bRet = true;
            // Removing an old file first means that every section later read from ConfigFile comes
            // from this call, including the numbered device sections, whose number can shrink
            // between saves. The delete sits outside the try, so an IOException or
            // UnauthorizedAccessException from File.Delete reaches the caller instead of becoming
            // a false return.
            if (File.Exists(ConfigFile) == true)
            {
                File.Delete(ConfigFile);
            }
            // From here on, any exception thrown while reading the configuration model or writing
            // through IniFile is caught below, logged with its message and turned into a false
            // return.
            try
            {

                // The device array is captured before any section is written, and reading it
                // dereferences hardware. If that throws, control goes straight to the catch with
                // the old file already deleted and no IniFile yet created.
                VirtualDevice[] vDevices = virtualMachineConfigInfo.hardware.device;
                // All writes below go through this single IniFile instance on the freshly cleared
                // path. use_unicode is passed through unchanged and is not consulted anywhere else
                // in this method.
                IniFile ini = new IniFile(ConfigFile, use_unicode);
                // Turns the host's about.version string into the integer that every version test
                // below compares against thresholds between 400 and 650. Newer fields are left out
                // on hosts below their threshold rather than written empty, and a few older fields
                // are written only below a threshold. The exact set of keys in the file therefore
                // depends on this number.
                int version = Utilities.getESXIVersion(serviceContent.about.version);
                //Agregar Service Content
                ini.IniWriteValue("serviceContent", "about.apiType", serviceContent.about.apiType);
                ini.IniWriteValue("serviceContent", "about.apiVersion", serviceContent.about.apiVersion);
                ini.IniWriteValue("serviceContent", "about.build", serviceContent.about.build);
                ini.IniWriteValue("serviceContent", "about.osType", serviceContent.about.osType);
                ini.IniWriteValue("serviceContent", "about.localeBuild", serviceContent.about.localeBuild);
                ini.IniWriteValue("serviceContent", "about.localeVersion", serviceContent.about.localeVersion);
                // The derived gate number is saved next to the raw about strings it came from, so
                // the thresholds that shaped this file can be recovered from the file alone,
                // without parsing about.version again.
                ini.IniWriteValue("serviceContent", "Version", version.ToString());




                // Plain scalar members of the configuration go into one flat section. String
                // members are written as they are, and boolean and numeric members go through
                // ToString; for a bool member that stores the text True or False.
                ini.IniWriteValue("virtualMachineConfigInfo", "alternateGuestName", virtualMachineConfigInfo.alternateGuestName);
                ini.IniWriteValue("virtualMachineConfigInfo", "annotation", virtualMachineConfigInfo.annotation);
                ini.IniWriteValue("virtualMachineConfigInfo", "changeTrackingEnabled", virtualMachineConfigInfo.changeTrackingEnabled.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "changeVersion", virtualMachineConfigInfo.changeVersion);
                ini.IniWriteValue("virtualMachineConfigInfo", "cpuHotAddEnabled", virtualMachineConfigInfo.cpuHotAddEnabled.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "cpuHotRemoveEnabled", virtualMachineConfigInfo.cpuHotRemoveEnabled.ToString());

                // Every version-gated write follows the same rule: below the threshold the key is
                // simply absent. For members that also have a null check, a missing key can
                // therefore mean either an older host or an unset value.
                if (version >= 500)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "firmware", virtualMachineConfigInfo.firmware);
                }

                if (version >= 500)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "guestAutoLockEnabled", virtualMachineConfigInfo.guestAutoLockEnabled.ToString());
                }
                ini.IniWriteValue("virtualMachineConfigInfo", "guestFullName", virtualMachineConfigInfo.guestFullName);
                ini.IniWriteValue("virtualMachineConfigInfo", "guestId", virtualMachineConfigInfo.guestId);
                // The numeric settings are stored as their ToString text, so a reader has to parse
                // them back from strings, with no type information in the file.
                ini.IniWriteValue("virtualMachineConfigInfo", "hotPlugMemoryIncrementSize", virtualMachineConfigInfo.hotPlugMemoryIncrementSize.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "hotPlugMemoryLimit", virtualMachineConfigInfo.hotPlugMemoryLimit.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "instanceUuid", virtualMachineConfigInfo.instanceUuid);
                ini.IniWriteValue("virtualMachineConfigInfo", "locationId", virtualMachineConfigInfo.locationId);

                if (version >= 500)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "maxMksConnections", virtualMachineConfigInfo.maxMksConnections.ToString());
                }

                ini.IniWriteValue("virtualMachineConfigInfo", "memoryHotAddEnabled", virtualMachineConfigInfo.memoryHotAddEnabled.ToString());

                if (version >= 500)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "memoryReservationLockedToMax", virtualMachineConfigInfo.memoryReservationLockedToMax.ToString());
                }
                // The thresholds climb through 500, 510, 550, 600 and 650 across this section.
                // Each key depends only on its own test, so a single write can be moved or regated
                // without affecting its neighbours.
                if (version >= 600)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "messageBusTunnelEnabled", virtualMachineConfigInfo.messageBusTunnelEnabled.ToString());
                }
                if (version >= 650)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "migrateEncryption", virtualMachineConfigInfo.migrateEncryption);
                }
                // Written without a version gate or null check, like name just below, so both keys
                // appear for every host version.
                ini.IniWriteValue("virtualMachineConfigInfo", "modified", virtualMachineConfigInfo.modified.ToString());

                ini.IniWriteValue("virtualMachineConfigInfo", "name", virtualMachineConfigInfo.name);

                if (version >= 510)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "nestedHVEnabled", virtualMachineConfigInfo.nestedHVEnabled.ToString());
                }

                // These two desired-WWN values are scalars stored through ToString, in contrast to
                // the two world-wide-name arrays that follow, which are flattened element by
                // element.
                ini.IniWriteValue("virtualMachineConfigInfo", "npivDesiredNodeWwns", virtualMachineConfigInfo.npivDesiredNodeWwns.ToString());
                ini.IniWriteValue("virtualMachineConfigInfo", "npivDesiredPortWwns", virtualMachineConfigInfo.npivDesiredPortWwns.ToString());
                // Array members are flattened to a count key plus one key per element, numbered
                // from 0. Here a null array still writes count 0, so this count key is present in
                // both cases. For example, two node names give npivNodeWorldWideName.count=2,
                // npivNodeWorldWideName.0 and npivNodeWorldWideName.1.
                if (virtualMachineConfigInfo.npivNodeWorldWideName != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", virtualMachineConfigInfo.npivNodeWorldWideName.Count().ToString());
                    for (int count = 0; count < virtualMachineConfigInfo.npivNodeWorldWideName.Count(); count++)
                    {
                        // Each element is stored through its ToString, under the member name with
                        // a dot and the 0-based index appended.
                        ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName." + count.ToString(), virtualMachineConfigInfo.npivNodeWorldWideName[count].ToString());
                    }
                }
                else
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count", "0");
                }
                ini.IniWriteValue("virtualMachineConfigInfo", "npivOnNonRdmDisks", virtualMachineConfigInfo.npivOnNonRdmDisks.ToString());

                // The port-name array follows the same count-then-elements scheme and again writes
                // count 0 when the array is null, so node and port lists can be read back with
                // identical code.
                if (virtualMachineConfigInfo.npivPortWorldWideName != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", virtualMachineConfigInfo.npivPortWorldWideName.Count().ToString());
                    for (int count = 0; count < virtualMachineConfigInfo.npivPortWorldWideName.Count(); count++)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName." + count.ToString(), virtualMachineConfigInfo.npivPortWorldWideName[count].ToString());
                    }
                }
                else
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivPortWorldWideName.count", "0");
                }
                ini.IniWriteValue("virtualMachineConfigInfo", "npivTemporaryDisabled", virtualMachineConfigInfo.npivTemporaryDisabled.ToString());

                // Optional members here carry no present marker. When the member is null the key
                // is left out entirely, and a reader has to treat the missing key as unset.
                if (virtualMachineConfigInfo.npivWorldWideNameType != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "npivWorldWideNameType", virtualMachineConfigInfo.npivWorldWideNameType.ToString());
                }
                if (virtualMachineConfigInfo.swapPlacement != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "swapPlacement", virtualMachineConfigInfo.swapPlacement.ToString());
                }
                // The storage object ids are gated only by version, not by a null check, so on a
                // host at or above 600 the key is written with whatever the member holds.
                if (version >= 600)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "swapStorageObjectId", virtualMachineConfigInfo.swapStorageObjectId);
                }
                ini.IniWriteValue("virtualMachineConfigInfo", "template", virtualMachineConfigInfo.template.ToString());

                // uuid follows the null-means-absent rule of the optional members above, while
                // instanceUuid earlier is written without a test.
                if (virtualMachineConfigInfo.uuid != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "uuid", virtualMachineConfigInfo.uuid);
                }
                ini.IniWriteValue("virtualMachineConfigInfo", "vAssertsEnabled", virtualMachineConfigInfo.vAssertsEnabled.ToString());

                // This is the configuration's own version string, stored under lower-case version
                // in this section. It is separate from the integer gate number kept as Version in
                // the serviceContent section.
                ini.IniWriteValue("virtualMachineConfigInfo", "version", virtualMachineConfigInfo.version);

                if (version >= 550)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "vFlashCacheReservation", virtualMachineConfigInfo.vFlashCacheReservation.ToString());
                }
                if (version >= 600)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "vmStorageObjectId", virtualMachineConfigInfo.vmStorageObjectId);
                }


                // Two conditions nest here: the checksum needs a host at 600 or above and a
                // non-null value, and failing either leaves the key out.
                if (version >= 600)
                {
                    if (virtualMachineConfigInfo.vmxConfigChecksum != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo", "vmxConfigChecksum", virtualMachineConfigInfo.vmxConfigChecksum.ToString());
                    }
                }
                if (version >= 510)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo", "vPMCEnabled", virtualMachineConfigInfo.vPMCEnabled.ToString());
                }


                // From here, each nested object gets its own section named after its path, and
                // present=True is written first. That lets a reader tell a missing object from one
                // whose fields were all skipped by version gates.
                if (virtualMachineConfigInfo.bootOptions != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootDelay", virtualMachineConfigInfo.bootOptions.bootDelay.ToString());
                    // The two retry settings need 410. bootDelay and enterBIOSSetup are written
                    // whenever bootOptions exists, whatever the host version.
                    if (version >= 410)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryDelay", virtualMachineConfigInfo.bootOptions.bootRetryDelay.ToString());
                    }
                    if (version >= 410)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootRetryEnabled", virtualMachineConfigInfo.bootOptions.bootRetryEnabled.ToString());
                    }
                    // Secure boot needs 650 and the network boot protocol needs 600; on older
                    // hosts neither key appears, even when the boot options exist.
                    if (version >= 650)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "efiSecureBootEnabled", virtualMachineConfigInfo.bootOptions.efiSecureBootEnabled.ToString());
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "enterBIOSSetup", virtualMachineConfigInfo.bootOptions.enterBIOSSetup.ToString());
                    if (version >= 600)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "networkBootProtocol", virtualMachineConfigInfo.bootOptions.networkBootProtocol);
                    }
                    // The boot order is written only when the host is at 500 or above and the list
                    // exists. Otherwise no bootOrder keys appear at all, not even a count, so
                    // bootOrder.present is the key to test first.
                    if (version >= 500 && virtualMachineConfigInfo.bootOptions.bootOrder != null)
                    {
                        // One index is shared by all keys of a boot-order entry. Keys take the
                        // form bootOrder.<index>.Type and bootOrder.<index>.deviceKey inside the
                        // bootOptions section.
                        int bootOrderCount = 0;

                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder.count", virtualMachineConfigInfo.bootOptions.bootOrder.Count().ToString());

                        // Worked example: an order of a CD-ROM, then a disk whose deviceKey is 7,
                        // yields bootOrder.count=2,
                        // bootOrder.0.Type=VirtualMachineBootOptionsBootableCdromDevice,
                        // bootOrder.1.Type=VirtualMachineBootOptionsBootableDiskDevice and
                        // bootOrder.1.deviceKey=7.
                        foreach (VirtualMachineBootOptionsBootableDevice boa in virtualMachineConfigInfo.bootOptions.bootOrder)
                        {
                            // The type tests are separate ifs. Only disk and ethernet entries
                            // carry a deviceKey; CD-ROM and floppy entries are identified by type
                            // alone. An entry of any other class matches none of the tests and
                            // gets no keys, yet it still uses up its index.
                            if (boa is VirtualMachineBootOptionsBootableCdromDevice)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + bootOrderCount.ToString() + ".Type", "VirtualMachineBootOptionsBootableCdromDevice");
                            }
                            if (boa is VirtualMachineBootOptionsBootableDiskDevice)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + bootOrderCount.ToString() + ".Type", "VirtualMachineBootOptionsBootableDiskDevice");
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + bootOrderCount.ToString() + ".deviceKey", ((boa as VirtualMachineBootOptionsBootableDiskDevice).deviceKey).ToString());
                            }
                            if (boa is VirtualMachineBootOptionsBootableEthernetDevice)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + bootOrderCount.ToString() + ".Type", "VirtualMachineBootOptionsBootableEthernetDevice");
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + bootOrderCount.ToString() + ".deviceKey", ((boa as VirtualMachineBootOptionsBootableEthernetDevice).deviceKey).ToString());
                            }
                            if (boa is VirtualMachineBootOptionsBootableFloppyDevice)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + bootOrderCount.ToString() + ".Type", "VirtualMachineBootOptionsBootableFloppyDevice");
                            }
                            // Incremented for every element regardless of type, so indices stay
                            // aligned with positions in bootOrder and with the count written
                            // above.
                            bootOrderCount++;
                        }
                    }
                }
                // Console preferences are three booleans, stored through ToString in their own
                // section with no version gate.
                if (virtualMachineConfigInfo.consolePreferences != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "closeOnPowerOffOrSuspend", virtualMachineConfigInfo.consolePreferences.closeOnPowerOffOrSuspend.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "enterFullScreenOnPowerOn", virtualMachineConfigInfo.consolePreferences.enterFullScreenOnPowerOn.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.consolePreferences", "powerOnWhenOpened", virtualMachineConfigInfo.consolePreferences.powerOnWhenOpened.ToString());
                }
                // Unlike the NPIV arrays, a null affinitySet writes no count key here.
                // present=True with no affinitySet.count therefore means the affinity object
                // existed but its set was null.
                if (virtualMachineConfigInfo.cpuAffinity != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "present", "True");
                    VirtualMachineAffinityInfo cpuAffinity_ = virtualMachineConfigInfo.cpuAffinity;
                    if (cpuAffinity_.affinitySet != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet.count", cpuAffinity_.affinitySet.Count().ToString());
                        for (int count = 0; count < cpuAffinity_.affinitySet.Count(); count++)
                        {
                            // Each affinity entry is stored through ToString as
                            // affinitySet.<index>, numbered from 0, in the same section as the
                            // count.
                            ini.IniWriteValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet." + count.ToString(), cpuAffinity_.affinitySet[count].ToString());
                        }
                    }
                }
                // CPU allocation writes its four resource values as soon as the object exists. The
                // share setting is a nested object with its own shares.present flag inside the
                // same section.
                if (virtualMachineConfigInfo.cpuAllocation != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "expandableReservation", virtualMachineConfigInfo.cpuAllocation.expandableReservation.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "limit", virtualMachineConfigInfo.cpuAllocation.limit.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "overheadLimit", virtualMachineConfigInfo.cpuAllocation.overheadLimit.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "reservation", virtualMachineConfigInfo.cpuAllocation.reservation.ToString());

                    // shares.shares holds the share number and shares.level its level, both stored
                    // through ToString. When shares is null, neither these keys nor the flag
                    // appear.
                    if (virtualMachineConfigInfo.cpuAllocation.shares != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.shares", virtualMachineConfigInfo.cpuAllocation.shares.shares.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuAllocation", "shares.level", virtualMachineConfigInfo.cpuAllocation.shares.level.ToString());
                    }
                }
                // Each CPUID mask entry gets a section of its own, suffixed with its 0-based
                // index, while the count stays in the parent section. Two entries give count=2
                // plus sections virtualMachineConfigInfo.cpuFeatureMask.0 and
                // virtualMachineConfigInfo.cpuFeatureMask.1, each with eax, ebx, ecx, edx, level
                // and vendor.
                if (virtualMachineConfigInfo.cpuFeatureMask != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask", "count", virtualMachineConfigInfo.cpuFeatureMask.Count().ToString());
                    int indexValue = 0;
                    foreach (HostCpuIdInfo hostcpu in virtualMachineConfigInfo.cpuFeatureMask)
                    {
                        // The four register values are strings in the model and are written as
                        // they are; only level goes through ToString.
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + indexValue.ToString(), "eax", hostcpu.eax);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + indexValue.ToString(), "ebx", hostcpu.ebx);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + indexValue.ToString(), "ecx", hostcpu.ecx);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + indexValue.ToString(), "edx", hostcpu.edx);
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + indexValue.ToString(), "level", hostcpu.level.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.cpuFeatureMask." + indexValue.ToString(), "vendor", hostcpu.vendor);
                        indexValue++;
                    }
                }
                // Datastore name/url pairs use the same section-per-entry layout as the CPUID
                // masks, with name and url in each indexed section and the count in the parent.
                if (virtualMachineConfigInfo.datastoreUrl != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.datastoreUrl", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.datastoreUrl", "count", virtualMachineConfigInfo.datastoreUrl.Count().ToString());
                    int indexValue = 0;
                    foreach (VirtualMachineConfigInfoDatastoreUrlPair datastore in virtualMachineConfigInfo.datastoreUrl)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.datastoreUrl." + indexValue.ToString(), "name", datastore.name);
                        ini.IniWriteValue("virtualMachineConfigInfo.datastoreUrl." + indexValue.ToString(), "url", datastore.url);
                        indexValue++;
                    }
                }
                // The default power operations are stored under a section named
                // virtualMachineDefaultPowerOpInfo, not under the defaultPowerOps member name, so
                // lookups must use that section name. All seven values are strings written as they
                // are.
                if (virtualMachineConfigInfo.defaultPowerOps != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "powerOffType", virtualMachineConfigInfo.defaultPowerOps.powerOffType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "suspendType", virtualMachineConfigInfo.defaultPowerOps.suspendType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "resetType", virtualMachineConfigInfo.defaultPowerOps.resetType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultPowerOffType", virtualMachineConfigInfo.defaultPowerOps.defaultPowerOffType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultSuspendType", virtualMachineConfigInfo.defaultPowerOps.defaultSuspendType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultResetType", virtualMachineConfigInfo.defaultPowerOps.defaultResetType);
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "standbyAction", virtualMachineConfigInfo.defaultPowerOps.standbyAction);
                }
                // Advanced options again use numbered sections. The count key here is spelled
                // Count with a capital C, while the neighbouring lists use lower-case count.
                if (virtualMachineConfigInfo.extraConfig != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.extraConfig", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.extraConfig", "Count", virtualMachineConfigInfo.extraConfig.Count().ToString());
                    int indexValue = 0;
                    foreach (OptionValue option in virtualMachineConfigInfo.extraConfig)
                    {
                        // The key is written for every option, but the value only when it is
                        // non-null. An entry section with a key and no value therefore records an
                        // option whose value was null.
                        ini.IniWriteValue("virtualMachineConfigInfo.extraConfig." + indexValue.ToString(), "key", option.key);
                        if (option.value != null)
                        {
                            // value is an object, so its ToString decides the stored text. A
                            // string value is stored as is, and other types are stored as their
                            // ToString result.
                            ini.IniWriteValue("virtualMachineConfigInfo.extraConfig." + indexValue.ToString(), "value", (option.value).ToString());
                        }
                        indexValue++;
                    }
                }
                // The file locations are stored as reported. ftMetadataDirectory needs 600, and
                // the other four are written whenever files exists.
                if (virtualMachineConfigInfo.files != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "present", "TRUE");
                    if (version >= 600)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.files", "ftMetadataDirectory", virtualMachineConfigInfo.files.ftMetadataDirectory);
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "logDirectory", virtualMachineConfigInfo.files.logDirectory);
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "snapshotDirectory", virtualMachineConfigInfo.files.snapshotDirectory);
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "suspendDirectory", virtualMachineConfigInfo.files.suspendDirectory);
                    ini.IniWriteValue("virtualMachineConfigInfo.files", "vmPathName", virtualMachineConfigInfo.files.vmPathName);
                }
                // Flag booleans go through ToString and the remaining settings are strings. The
                // section is named virtualMachineFlagInfo rather than after the flags member.
                if (virtualMachineConfigInfo.flags != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "present", "TRUE");

                    // The CBRC flag needs 650 and faultToleranceType needs 600; every other flag
                    // in this section is written for any host version.
                    if (version >= 650)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "cbrcCacheEnabled", virtualMachineConfigInfo.flags.cbrcCacheEnabled.ToString());
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "disableAcceleration", virtualMachineConfigInfo.flags.disableAcceleration.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "diskUuidEnabled", virtualMachineConfigInfo.flags.diskUuidEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "enableLogging", virtualMachineConfigInfo.flags.enableLogging.ToString());
                    if (version >= 600)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "faultToleranceType", virtualMachineConfigInfo.flags.faultToleranceType);
                    }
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
                }

                // Fork configuration is skipped entirely below 600, even when the object is set.
                // parentForkGroupId inside it needs 650.
                if (version >= 600 && virtualMachineConfigInfo.forkConfigInfo != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "present", "TRUE");
                    ini.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "childForkGroupId", virtualMachineConfigInfo.forkConfigInfo.childForkGroupId);
                    ini.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "childType", virtualMachineConfigInfo.forkConfigInfo.childType);
                    ini.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "parentEnabled", virtualMachineConfigInfo.forkConfigInfo.parentEnabled.ToString());
                    if (version >= 650)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.forkConfigInfo", "parentForkGroupId", virtualMachineConfigInfo.forkConfigInfo.parentForkGroupId);
                    }
                }
                // Fault tolerance info combines two string arrays, each with its own present flag
                // and count, with role and, from 600, orphaned.
                if (virtualMachineConfigInfo.ftInfo != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "present", "True");

                    if (virtualMachineConfigInfo.ftInfo.configPaths != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths.count", virtualMachineConfigInfo.ftInfo.configPaths.Count().ToString());
                        for (int count = 0; count < virtualMachineConfigInfo.ftInfo.configPaths.Count(); count++)
                        {
                            // The config paths are strings stored as they are, under
                            // configPaths.<index> numbered from 0.
                            ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "configPaths." + count.ToString(), virtualMachineConfigInfo.ftInfo.configPaths[count]);
                        }
                    }
                    if (virtualMachineConfigInfo.ftInfo.instanceUuids != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.count", virtualMachineConfigInfo.ftInfo.instanceUuids.Count().ToString());
                        for (int count = 0; count < virtualMachineConfigInfo.ftInfo.instanceUuids.Count(); count++)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "instanceUuids." + count.ToString(), virtualMachineConfigInfo.ftInfo.instanceUuids[count]);
                        }
                    }
                    // role is written whenever ftInfo exists, whether or not either array was
                    // present.
                    ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "role", virtualMachineConfigInfo.ftInfo.role.ToString());
                    if (version >= 600)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.ftInfo", "orphaned", virtualMachineConfigInfo.ftInfo.orphaned.ToString());
                    }
                }
                // This block and several below combine a version floor and a null test in one
                // condition, so an older host and a missing object look the same in the file: no
                // section at all.
                if (version >= 650 && virtualMachineConfigInfo.guestIntegrityInfo != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.guestIntegrityInfo", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.guestIntegrityInfo", "enabled", virtualMachineConfigInfo.guestIntegrityInfo.enabled.ToString());
                }
                // Only the summary numbers of the hardware object are saved here. The device array
                // read at the start is written later as numbered Device sections, independently of
                // this present flag.
                if (virtualMachineConfigInfo.hardware != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.hardware", "present", "True");

                    ini.IniWriteValue("virtualMachineConfigInfo.hardware", "memoryMB", virtualMachineConfigInfo.hardware.memoryMB.ToString());
                    // numCPU, numCoresPerSocket and the two chipset flags each need 500. memoryMB
                    // is the one hardware value written for every host version.
                    if (version >= 500)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware", "numCPU", virtualMachineConfigInfo.hardware.numCPU.ToString());
                    }

                    if (version >= 500)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware", "numCoresPerSocket", virtualMachineConfigInfo.hardware.numCoresPerSocket.ToString());
                    }

                    if (version >= 500)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualICH7MPresent", virtualMachineConfigInfo.hardware.virtualICH7MPresent.ToString());
                    }

                    if (version >= 500)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware", "virtualSMCPresent", virtualMachineConfigInfo.hardware.virtualSMCPresent.ToString());
                    }
                }
                // The initial overhead reservations need 500 and are stored through ToString in
                // their own section.
                if (version >= 500 && virtualMachineConfigInfo.initialOverhead != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.initialOverhead", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.initialOverhead", "initialMemoryReservation", virtualMachineConfigInfo.initialOverhead.initialMemoryReservation.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.initialOverhead", "initialSwapReservation", virtualMachineConfigInfo.initialOverhead.initialSwapReservation.ToString());
                }
                // The encryption key reference needs 650. It is flattened into two keys, keyId and
                // providerId.id, in one section.
                if (version >= 650 && virtualMachineConfigInfo.keyId != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.keyId", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.keyId", "keyId", virtualMachineConfigInfo.keyId.keyId);
                    ini.IniWriteValue("virtualMachineConfigInfo.keyId", "providerId.id", virtualMachineConfigInfo.keyId.providerId.id);
                }
                // Latency sensitivity needs 510. Both level and sensitivity are stored through
                // ToString.
                if (version >= 510 && virtualMachineConfigInfo.latencySensitivity != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "level", virtualMachineConfigInfo.latencySensitivity.level.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.latencySensitivity", "sensitivity", virtualMachineConfigInfo.latencySensitivity.sensitivity.ToString());
                }
                // The managing extension needs 500. Its extensionKey and type are strings written
                // as they are.
                if (version >= 500 && virtualMachineConfigInfo.managedBy != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "extensionKey", virtualMachineConfigInfo.managedBy.extensionKey);
                    ini.IniWriteValue("virtualMachineConfigInfo.managedBy", "type", virtualMachineConfigInfo.managedBy.type);
                }
                // This block is gated from above: memory affinity is saved only for hosts below
                // 600. On newer hosts the section never appears, even when the object is set.
                if (version < 600 && virtualMachineConfigInfo.memoryAffinity != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "present", "True");
                    VirtualMachineAffinityInfo memoryAffinity_ = virtualMachineConfigInfo.memoryAffinity;
                    if (memoryAffinity_.affinitySet != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet.count", memoryAffinity_.affinitySet.Count().ToString());
                        for (int count = 0; count < memoryAffinity_.affinitySet.Count(); count++)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet." + count.ToString(), memoryAffinity_.affinitySet[count].ToString());
                        }
                    }
                }
                // Memory allocation uses the same keys and nested shares flag as CPU allocation,
                // so a reader can parse both sections with the same routine.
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
                // Another upper-bounded block: the network shaper is written only below 550, with
                // its average rate, burst size, enabled flag and peak rate.
                if (version < 550 && virtualMachineConfigInfo.networkShaper != null)
                {

                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "averageBps", virtualMachineConfigInfo.networkShaper.averageBps.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "burstSize", virtualMachineConfigInfo.networkShaper.burstSize.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "enabled", virtualMachineConfigInfo.networkShaper.enabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.networkShaper", "peakBps", virtualMachineConfigInfo.networkShaper.peakBps.ToString());
                }

                // Replication settings need 600. disk.count is followed by
                // disk.<n>.diskReplicationId and disk.<n>.key, numbered from 0, so two disks give
                // disk.0.* and disk.1.*.
                if (version >= 600 && virtualMachineConfigInfo.repConfig != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "destination", virtualMachineConfigInfo.repConfig.destination);
                    int countDisk = 0;
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk.count", virtualMachineConfigInfo.repConfig.disk.Count().ToString());

                    foreach (ReplicationInfoDiskSettings disk in virtualMachineConfigInfo.repConfig.disk)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + countDisk.ToString() + ".diskReplicationId", disk.diskReplicationId);
                        ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "disk." + countDisk.ToString() + ".key", disk.key.ToString());
                        countDisk++;
                    }

                    // The scalar replication settings follow the disk list. All go through
                    // ToString except destination and vmReplicationId, which are written as
                    // strings.
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "generation", virtualMachineConfigInfo.repConfig.generation.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "netCompressionEnabled", virtualMachineConfigInfo.repConfig.netCompressionEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "oppUpdatesEnabled", virtualMachineConfigInfo.repConfig.oppUpdatesEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "paused", virtualMachineConfigInfo.repConfig.paused.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "port", virtualMachineConfigInfo.repConfig.port.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "quiesceGuestEnabled", virtualMachineConfigInfo.repConfig.quiesceGuestEnabled.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "rpo", virtualMachineConfigInfo.repConfig.rpo.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.repConfig", "vmReplicationId", virtualMachineConfigInfo.repConfig.vmReplicationId);
                }

                // This test is strictly greater than 510, unlike the >= used elsewhere, so a host
                // whose gate number is exactly 510 does not get this section.
                if (version > 510 && virtualMachineConfigInfo.scheduledHardwareUpgradeInfo != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "present", "True");
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "scheduledHardwareUpgradeStatus", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.scheduledHardwareUpgradeStatus);
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "upgradePolicy", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.upgradePolicy);
                    ini.IniWriteValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "versionKey", virtualMachineConfigInfo.scheduledHardwareUpgradeInfo.versionKey);
                }

                // The five script flags for power events are written through ToString whenever
                // tools exists.
                if (virtualMachineConfigInfo.tools != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "present", "True");

                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "afterPowerOn", virtualMachineConfigInfo.tools.afterPowerOn.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "afterResume", virtualMachineConfigInfo.tools.afterResume.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestReboot", virtualMachineConfigInfo.tools.beforeGuestReboot.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestShutdown", virtualMachineConfigInfo.tools.beforeGuestShutdown.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "beforeGuestStandby", virtualMachineConfigInfo.tools.beforeGuestStandby.ToString());

                    // The customization key is stored inside the tools section with a
                    // customizationKeyId. prefix instead of a section of its own, and only from
                    // 650.
                    if (version >= 650 && virtualMachineConfigInfo.tools.customizationKeyId != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.present", "True");
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.keyId", virtualMachineConfigInfo.tools.customizationKeyId.keyId);
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "customizationKeyId.providerId.id", virtualMachineConfigInfo.tools.customizationKeyId.providerId.id);
                    }

                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "pendingCustomization", virtualMachineConfigInfo.tools.pendingCustomization);
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "syncTimeWithHost", virtualMachineConfigInfo.tools.syncTimeWithHost.ToString());

                    // toolsInstallType needs 650, while toolsUpgradePolicy and toolsVersion are
                    // written for every host version.
                    if (version >= 650)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsInstallType", virtualMachineConfigInfo.tools.toolsInstallType);
                    }
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy", virtualMachineConfigInfo.tools.toolsUpgradePolicy);
                    ini.IniWriteValue("virtualMachineConfigInfo.tools", "toolsVersion", virtualMachineConfigInfo.tools.toolsVersion.ToString());
                }
                // Unlike the sections above, all vApp lists stay in this one section and are told
                // apart by key prefixes such as eula., ipAssignment. and product.
                if (virtualMachineConfigInfo.vAppConfig != null)
                {
                    ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "present", "True");

                    // EULA strings are numbered eula.0, eula.1 and so on after a present flag and
                    // count; a null list writes none of these keys.
                    if (virtualMachineConfigInfo.vAppConfig.eula != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula.count", virtualMachineConfigInfo.vAppConfig.eula.Count().ToString());
                        int count = 0;
                        foreach (string value in virtualMachineConfigInfo.vAppConfig.eula)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "eula." + count.ToString(), value);
                            count++;
                        }
                    }

                    ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootRequired", virtualMachineConfigInfo.vAppConfig.installBootRequired.ToString());
                    ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "installBootStopDelay", virtualMachineConfigInfo.vAppConfig.installBootStopDelay.ToString());
                    // The IP assignment policy and protocol are strings. Its two string lists
                    // follow, each with its own present flag and count under the ipAssignment.
                    // prefix.
                    if (virtualMachineConfigInfo.vAppConfig.ipAssignment != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipAllocationPolicy", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipAllocationPolicy);
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipProtocol", virtualMachineConfigInfo.vAppConfig.ipAssignment.ipProtocol);
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.present", "TRUE");
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme.Count().ToString());
                            int count = 0;
                            foreach (string value in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedAllocationScheme)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme." + count.ToString(), value);
                                count++;
                            }
                        }
                        if (virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.present", "TRUE");
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.count", virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol.Count().ToString());
                            int count = 0;
                            foreach (string value in virtualMachineConfigInfo.vAppConfig.ipAssignment.supportedIpProtocol)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol." + count.ToString(), value);
                                count++;
                            }
                        }
                    }
                    // The element keys here join name and index with no dot, as
                    // ovfEnvironmentTransport0, ovfEnvironmentTransport1 and so on, while the
                    // count key is ovfEnvironmentTransport.count. A reader has to build both
                    // forms.
                    if (virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.count", virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport.Count().ToString());
                        int count = 0;
                        foreach (string value in virtualMachineConfigInfo.vAppConfig.ovfEnvironmentTransport)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport" + count.ToString(), value);
                            count++;
                        }
                    }
                    // OVF sections likewise join the name and index directly, then add a dot and
                    // the field, as in ovfSection0.key and ovfSection0.contents; the count stays
                    // at ovfSection.count.
                    if (virtualMachineConfigInfo.vAppConfig.ovfSection != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.count", virtualMachineConfigInfo.vAppConfig.ovfSection.Count().ToString());
                        int count = 0;
                        foreach (VAppOvfSectionInfo value in virtualMachineConfigInfo.vAppConfig.ovfSection)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + count.ToString() + ".atEnvelopeLevel", value.atEnvelopeLevel.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + count.ToString() + ".contents", value.contents);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + count.ToString() + ".key", value.key.ToString());
                            // @namespace is the C# escape for a member named with a keyword; the
                            // key stored in the file is plain namespace.
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + count.ToString() + ".namespace", value.@namespace);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + count.ToString() + ".type", value.type);
                            count++;
                        }
                    }
                    // Product entries use the same joined form, for example product0.name and
                    // product1.vendor, with ten string or ToString fields per entry.
                    if (virtualMachineConfigInfo.vAppConfig.product != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product.count", virtualMachineConfigInfo.vAppConfig.product.Count().ToString());
                        int count = 0;
                        foreach (VAppProductInfo value in virtualMachineConfigInfo.vAppConfig.product)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".appUrl", value.appUrl);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".classId", value.classId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".fullVersion", value.fullVersion);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".instanceId", value.instanceId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".key", value.key.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".name", value.name);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".productUrl", value.productUrl);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".vendor", value.vendor);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".vendorUrl", value.vendorUrl);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "product" + count.ToString() + ".version", value.version);
                            count++;
                        }
                    }
                    // Property entries follow the same pattern as products, with twelve fields
                    // each, including property<index>.value and userConfigurable stored through
                    // ToString.
                    if (virtualMachineConfigInfo.vAppConfig.property != null)
                    {
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.present", "TRUE");
                        ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property.count", virtualMachineConfigInfo.vAppConfig.property.Count().ToString());
                        int count = 0;
                        foreach (VAppPropertyInfo value in virtualMachineConfigInfo.vAppConfig.property)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".category", value.category);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".classId", value.classId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".defaultValue", value.defaultValue);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".description", value.description);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".id", value.id);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".instanceId", value.instanceId);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".key", value.key.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".label", value.label);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".type", value.type);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".typeReference", value.typeReference);
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".userConfigurable", value.userConfigurable.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.vAppConfig", "property" + count.ToString() + ".value", value.value);
                            count++;
                        }
                    }
                }
                // The device count is the full length of the device array, written before any
                // device is validated. Device sections are numbered from 1, so three accepted
                // devices give count=3 and sections Device.1 to Device.3. When the loop stops
                // early on a rejected entry, fewer sections than count exist.
                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device", "count", vDevices.Count().ToString());
                // Starts at 1, unlike the 0-based indices used for every other list in the file,
                // and advances only after a device and its backing have been fully written.
                int numberDevices = 1;

                foreach (VirtualDevice vd in vDevices)
                {
                    // isValidDevice decides whether this device can be saved at all. A rejected
                    // device is not skipped: the else branch logs it and breaks out of the loop,
                    // so later devices are never written.
                    if (isValidDevice(vd))
                    {


                        // SpecificType and Type both start as vd.ToString(), which with the
                        // default Object.ToString is the runtime type's full name. Some branches
                        // below overwrite Type with a family name such as VirtualEthernetCard,
                        // while SpecificType keeps the first value.
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "SpecificType", vd.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "Type", vd.ToString());
                        // connectable is recorded as True or False first, and the connection-state
                        // keys follow only in the True case, so connectable=False means the device
                        // had no connect info.
                        if (vd.connectable != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "connectable", "True");
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "connectable.connected", vd.connectable.connected.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "connectable.allowGuestControl", vd.connectable.allowGuestControl.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "connectable.status", vd.connectable.status);
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "connectable.startConnected", vd.connectable.startConnected.ToString());
                        }
                        else
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "connectable", "False");
                        }
                        // These common fields are written for every accepted device. deviceInfo is
                        // read without a null test, and unitNumber follows after the slot info.
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "controllerKey", vd.controllerKey.ToString());
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "deviceInfo.label", vd.deviceInfo.label);
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "deviceInfo.summary", vd.deviceInfo.summary);
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "key", vd.key.ToString());

                        // A device is marked excluded when some entry in excludedDisks has a getId
                        // equal to the text of the device key; for example, an entry whose getId
                        // is "12" marks the device whose key is 12. Find returns null when nothing
                        // matches, and then no excluded key is written for that rule.
                        if (excludedDisks.Find(x => x.getId.Equals(vd.key.ToString())) != null)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "excluded", "True");
                        }

                        // PCI slot info is saved only from 510, and only when the slot info is the
                        // PCI bus kind. ehciPciSlotNumber is added when that same object is the
                        // USB controller variant.
                        if (version >= 510 && vd.slotInfo != null && vd.slotInfo is VirtualDevicePciBusSlotInfo)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "slotInfo.present", "True");
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "slotInfo.pciSlotNumber", ((VirtualDevicePciBusSlotInfo)vd.slotInfo).pciSlotNumber.ToString());
                            if (vd.slotInfo is VirtualUSBControllerPciBusSlotInfo)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "slotInfo.ehciPciSlotNumber", ((VirtualUSBControllerPciBusSlotInfo)vd.slotInfo).ehciPciSlotNumber.ToString());
                            }
                        }
                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "unitNumber", vd.unitNumber.ToString());



                        // Keyboards, pointing devices, the VMCI device and CD-ROMs are marked
                        // excluded whenever they are written, in addition to any device named in
                        // excludedDisks. A device that meets both rules gets the same key written
                        // twice with the same value.
                        if (vd is VirtualKeyboard || vd is VirtualPointingDevice || vd is VirtualMachineVMCIDevice || vd is VirtualCdrom)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "excluded", "True");
                        }



                        // Serial ports add only yieldOnPoll here; their connection details come
                        // from the backing handled further down.
                        if (vd is VirtualSerialPort)
                        {

                            VirtualSerialPort VirtualSerialPort_ = (VirtualSerialPort)vd;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSerialPort.yieldOnPoll", VirtualSerialPort_.yieldOnPoll.ToString());
                        }
                        // For sound cards the family name replaces the generic Type, and the
                        // concrete model goes to VirtualSoundCard.type. The model tests are
                        // separate ifs, so a class that matches none of the three leaves that key
                        // unset.
                        if (vd is VirtualSoundCard)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "Type", "VirtualSoundCard");
                            if (vd is VirtualEnsoniq1371)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSoundCard.type", "VirtualEnsoniq1371");
                            }
                            if (vd is VirtualHdAudioCard)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSoundCard.type", "VirtualHdAudioCard");
                            }
                            if (vd is VirtualSoundBlaster16)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSoundCard.type", "VirtualSoundBlaster16");
                            }
                        }
                        // USB devices record connected on any host. The family and speed lists and
                        // the product and vendor values need 410, and each list is written with
                        // its own present flag and 0-based items.
                        if (vd is VirtualUSB)
                        {
                            VirtualUSB typedVd = (VirtualUSB)vd;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.connected", typedVd.connected.ToString());
                            if (version >= 410)
                            {
                                if (typedVd.family != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.family.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.family.count", typedVd.family.Count().ToString());
                                    int count = 0;
                                    foreach (string item in typedVd.family)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.family." + count.ToString(), item);
                                        count++;
                                    }
                                }
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.product", typedVd.product.ToString());
                                if (typedVd.speed != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.speed.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.speed.count", typedVd.speed.Count().ToString());
                                    int count = 0;
                                    foreach (string item in typedVd.speed)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.speed." + count.ToString(), item);
                                        count++;
                                    }
                                }
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSB.vendor", typedVd.vendor.ToString());
                            }
                        }
                        // For disks, capacityInKB is written for every host version.
                        // capacityInBytes and diskObjectId need 550, and the IO filter list needs
                        // 600 and a non-null list.
                        if (vd is VirtualDisk)
                        { //disk variables
                            VirtualDisk typedVd = (VirtualDisk)vd;

                            if (version >= 550)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.capacityInBytes", typedVd.capacityInBytes.ToString());
                            }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.capacityInKB", typedVd.capacityInKB.ToString());
                            if (version >= 550)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.diskObjectId", typedVd.diskObjectId);
                            }
                            if (version >= 600 && typedVd.iofilter != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.iofilter.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.iofilter.count", typedVd.iofilter.Count().ToString());
                                int count = 0;
                                foreach (string item in typedVd.iofilter)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.iofilter." + count.ToString(), item);
                                    count++;
                                }
                            }
                            // The disk share setting and the IO allocation are split by version:
                            // shares only below 410, storageIOAllocation from 410 up to but not
                            // including 650, and neither at 650 or above.
                            if (version < 410 && typedVd.shares != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.shares.present", "True");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.shares.shares", typedVd.shares.shares.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.shares.level", typedVd.shares.level.ToString());
                            }
                            if (version < 650 && version >= 410 && typedVd.storageIOAllocation != null)
                            {

                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.storageIOAllocation.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.storageIOAllocation.limit", typedVd.storageIOAllocation.limit.ToString());
                                // Within that window, the IO reservation needs a further 550, so a
                                // host between 410 and 549 stores the limit and shares but no
                                // reservation.
                                if (version >= 550)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.storageIOAllocation.reservation", typedVd.storageIOAllocation.reservation.ToString());
                                }

                                if (typedVd.storageIOAllocation.shares != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.storageIOAllocation.shares.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.storageIOAllocation.shares.shares", typedVd.storageIOAllocation.shares.shares.ToString());
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.storageIOAllocation.shares.level", typedVd.storageIOAllocation.shares.level.ToString());
                                }
                            }

                            // The disk id needs 650 and a non-null value. Only its id string is
                            // kept, with no present flag.
                            if (version >= 650 && typedVd.vDiskId != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vDiskId.id", typedVd.vDiskId.id);
                            }
                            // The flash cache settings need 550 and a non-null object, and are
                            // flattened under the VirtualDisk.vFlashCacheConfigInfo. prefix with a
                            // present flag.
                            if (version >= 550 && typedVd.vFlashCacheConfigInfo != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vFlashCacheConfigInfo.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vFlashCacheConfigInfo.blockSizeInKB", typedVd.vFlashCacheConfigInfo.blockSizeInKB.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheConsistencyType", typedVd.vFlashCacheConfigInfo.cacheConsistencyType);
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheMode", typedVd.vFlashCacheConfigInfo.cacheMode);
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vFlashCacheConfigInfo.reservationInMB", typedVd.vFlashCacheConfigInfo.reservationInMB.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDisk.vFlashCacheConfigInfo.vFlashModule", typedVd.vFlashCacheConfigInfo.vFlashModule);
                            }
                        }
                        // Ethernet cards replace Type with VirtualEthernetCard, keep the first
                        // value in SpecificType, and record the model in virtualEthernetCard.type
                        // through the subtype tests below.
                        if (vd is VirtualEthernetCard)
                        {
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "Type", "VirtualEthernetCard");
                            VirtualEthernetCard typedVd = (VirtualEthernetCard)vd;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.addressType", typedVd.addressType);
                            if (version >= 600)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.externalId", typedVd.externalId);
                            }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.macAddress", typedVd.macAddress);
                            // Network resource allocation needs 600. Its limit and reservation are
                            // always written with it, and the nested share has its own present
                            // flag.
                            if (version >= 600 && typedVd.resourceAllocation != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.resourceAllocation.present", "TRUE");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.resourceAllocation.limit", typedVd.resourceAllocation.limit.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.resourceAllocation.reservation", typedVd.resourceAllocation.reservation.ToString());
                                if (typedVd.resourceAllocation.share != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.resourceAllocation.share.present", "TRUE");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.resourceAllocation.share.level", typedVd.resourceAllocation.share.level.ToString());
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.resourceAllocation.share.shares", typedVd.resourceAllocation.share.shares.ToString());
                                }
                            }
                            if (version >= 600)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.uptCompatibilityEnabled", typedVd.uptCompatibilityEnabled.ToString());
                            }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.wakeOnLanEnabled", typedVd.wakeOnLanEnabled.ToString());


                            // The model tests are independent ifs; if a class matched more than
                            // one, the last write to virtualEthernetCard.type would stand.
                            if (vd is VirtualE1000)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.type", "VirtualE1000");
                            }
                            if (vd is VirtualE1000e)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.type", "VirtualE1000e");
                            }
                            if (vd is VirtualSriovEthernetCard)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.type", "VirtualSriovEthernetCard");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.allowGuestOSMtuChange", ((VirtualSriovEthernetCard)vd).allowGuestOSMtuChange.ToString());
                                // The SR-IOV card carries its own sriovBacking member, saved here
                                // under VirtualSriovEthernetCard.sriovBacking.* keys. The generic
                                // vd.backing, when it is a
                                // VirtualSriovEthernetCardSriovBackingInfo, is written separately
                                // under backing.* keys in the backing part below.
                                if (((VirtualSriovEthernetCard)vd).sriovBacking != null)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.present", "TRUE");
                                    if (((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.present", "TRUE");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceId", ((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceName", ((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking.deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.id", ((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.systemId", ((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.useAutoDetect", ((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking.useAutoDetect.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.vendorId", ((VirtualSriovEthernetCard)vd).sriovBacking.physicalFunctionBacking.vendorId.ToString());
                                    }
                                    if (((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.present", "TRUE");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceId", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceName", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking.deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.id", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.systemId", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.useAutoDetect", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking.useAutoDetect.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.vendorId", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionBacking.vendorId.ToString());
                                    }
                                    // The virtual function index is written whenever sriovBacking
                                    // exists, even if both function backings were null.
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionIndex", ((VirtualSriovEthernetCard)vd).sriovBacking.virtualFunctionIndex.ToString());
                                }
                            }
                            if (vd is VirtualPCNet32)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.type", "VirtualPCNet32");
                            }
                            // The Vmxnet family is recorded at two levels:
                            // virtualEthernetCard.type says VirtualVmxnet, and VirtualVmxnet.type
                            // names the generation.
                            if (vd is VirtualVmxnet)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualEthernetCard.type", "VirtualVmxnet");
                                if (vd is VirtualVmxnet2)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualVmxnet.type", "VirtualVmxnet2");
                                }
                                if (vd is VirtualVmxnet3)
                                {
                                    // Vrdma is tested inside the Vmxnet3 branch with an else, so
                                    // exactly one of VirtualVmxnet3Vrdma or VirtualVmxnet3 is
                                    // stored for any Vmxnet3 card.
                                    if (vd is VirtualVmxnet3Vrdma)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualVmxnet.type", "VirtualVmxnet3Vrdma");
                                    }
                                    else
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualVmxnet.type", "VirtualVmxnet3");
                                    }
                                }
                            }

                        }
                        // Video cards store 3D support, display count, auto-detect and video RAM
                        // for any host; graphics memory needs 600 and the 3D renderer needs 510.
                        if (vd is VirtualMachineVideoCard)
                        {
                            VirtualMachineVideoCard typedVd = (VirtualMachineVideoCard)vd;
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualMachineVideoCard.enable3DSupport", typedVd.enable3DSupport.ToString());
                            if (version >= 600)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualMachineVideoCard.graphicsMemorySizeInKB", typedVd.graphicsMemorySizeInKB.ToString());
                            }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualMachineVideoCard.numDisplays", typedVd.numDisplays.ToString());
                            if (version >= 510)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualMachineVideoCard.use3dRenderer", typedVd.use3dRenderer);
                            }
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualMachineVideoCard.useAutoDetect", typedVd.useAutoDetect.ToString());
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualMachineVideoCard.videoRamSizeInKB", typedVd.videoRamSizeInKB.ToString());
                        }
                        // Controllers add a key spelled type in lower case, next to the Type key
                        // written earlier, together with their bus number.
                        if (vd is VirtualController)
                        { //DISPOSITIVOS CONTROLADORES
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "type", "VirtualController");
                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "busNumber", ((VirtualController)vd).busNumber.ToString());

                            // The controller's attached device keys are stored as device.Count and
                            // device.<index> from 0. They are the keys of the devices on this
                            // controller, which appear as key values in other Device sections.
                            if (((VirtualController)vd).device != null)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "device.present", "True");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "device.Count", ((VirtualController)vd).device.Count().ToString());
                                int count = 0;
                                foreach (int dr in ((VirtualController)vd).device)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "device." + count.ToString(), dr.ToString());
                                    count++;
                                }
                            }
                            // IDE, PCI, PS/2 and SIO controllers are marked excluded in the same
                            // way as keyboards and CD-ROMs above.
                            if (vd is VirtualIDEController || vd is VirtualPCIController || vd is VirtualPS2Controller || vd is VirtualSIOController)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "excluded", "True");
                            }
                            if (vd is
                            VirtualNVMEController)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualController.Type", "VirtualNVMEController");
                            }
                            // For a SATA controller, VirtualController.Type is set, and
                            // VirtualSATAController.Type is added only when it is also an AHCI
                            // controller, since that test sits inside the SATA branch.
                            if (vd is VirtualSATAController)
                            {
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualController.Type", "VirtualSATAController");
                                if (vd is VirtualAHCIController)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualSATAController.Type", "virtualAHCIController");
                                }
                            }
                            // The xHCI controller records its type and its autoConnectDevices
                            // flag.
                            if (vd is VirtualUSBXHCIController)
                            {
                                VirtualUSBXHCIController VirtualUSBXHCIController_ = (VirtualUSBXHCIController)vd;
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualController.Type", "virtualUSBXHCIController");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualUSBXHCIController.autoConnectDevices", VirtualUSBXHCIController_.autoConnectDevices.ToString());
                            }
                            // SCSI controllers store hotAddRemove, the controller's own unit
                            // number and the bus sharing mode through ToString, then the concrete
                            // model in virtualSCSIController.type.
                            if (vd is VirtualSCSIController)
                            {
                                VirtualSCSIController VirtualSCSIController_ = (VirtualSCSIController)vd;
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualController.Type", "VirtualSCSIController");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.hotAddRemove", VirtualSCSIController_.hotAddRemove.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.scsiCtlrUnitNumber", (VirtualSCSIController_.scsiCtlrUnitNumber).ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.sharedBus", (VirtualSCSIController_.sharedBus).ToString());
                                // The model tests run in order with no else, so should a class
                                // match more than one, the write made last, in this order, is the
                                // one kept.
                                if (vd is ParaVirtualSCSIController)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.type", "ParaVirtualSCSIController");

                                }

                                if (vd is VirtualBusLogicController)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.type", "VirtualBusLogicController");

                                }
                                if (vd is VirtualLsiLogicController)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.type", "VirtualLsiLogicController");
                                }
                                if (vd is VirtualLsiLogicSASController)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "virtualSCSIController.type", "VirtualLsiLogicSASController");
                                }
                            }
                            // The USB controller stores autoConnectDevices and ehciEnabled next to
                            // its VirtualController.Type.
                            if (vd is VirtualUSBController)
                            {
                                VirtualUSBController VirtualUSBController_ = (VirtualUSBController)vd;
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualController.Type", "virtualUSBController");
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSBController.autoConnectDevices", VirtualUSBController_.autoConnectDevices.ToString());
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualUSBController.ehciEnabled", VirtualUSBController_.ehciEnabled.ToString());
                            }

                        }

                        // The backing is handled after all device-specific keys, in the same
                        // Device section. Its keys are prefixed backing., its family goes to
                        // bakingType, and the concrete variant goes to a family-specific key such
                        // as VirtualDeviceFileBackingInfo.bakingType.
                        VirtualDeviceBackingInfo vdbackinginfo = vd.backing;

                        // A device without a backing writes no backing keys and still counts as
                        // written.
                        if (vdbackinginfo != null)
                        {
                            // isValidBackingInfo plays the same role for backings as isValidDevice
                            // does for devices. A rejection logs, sets false and stops the whole
                            // loop, leaving this device's section with its device keys but no
                            // backing keys.
                            if (isValidBackingInfo(vdbackinginfo))
                            {
                                // specificbacking keeps the ToString of the backing object,
                                // alongside the family and variant keys written below.
                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "specificbacking", vdbackinginfo.ToString());

                                // This is the host-device family. deviceName and useAutoDetect are
                                // written for every member, and the nested tests add the concrete
                                // variant and its extra fields.
                                if (vdbackinginfo is VirtualDeviceDeviceBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualDeviceDeviceBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deviceName", (vdbackinginfo as VirtualDeviceDeviceBackingInfo).deviceName);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.useAutoDetect", (vdbackinginfo as VirtualDeviceDeviceBackingInfo).useAutoDetect.ToString());
                                    if (vdbackinginfo is VirtualCdromAtapiBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromAtapiBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualCdromPassthroughBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualCdromPassthroughBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.exclusive", (vdbackinginfo as VirtualCdromPassthroughBackingInfo).exclusive.ToString());
                                    }
                                    // The raw disk backing records its change id and descriptor
                                    // file. Sharing needs 600, and uuid is written only when
                                    // non-null.
                                    if (vdbackinginfo is VirtualDiskRawDiskVer2BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskRawDiskVer2BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.changeId", (vdbackinginfo as VirtualDiskRawDiskVer2BackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.descriptorFileName", (vdbackinginfo as VirtualDiskRawDiskVer2BackingInfo).descriptorFileName);

                                        if (version >= 600)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.sharing", (vdbackinginfo as VirtualDiskRawDiskVer2BackingInfo).sharing);

                                        }

                                        if ((vdbackinginfo as VirtualDiskRawDiskVer2BackingInfo).uuid != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.uuid", (vdbackinginfo as VirtualDiskRawDiskVer2BackingInfo).uuid);
                                        }

                                        // This branch is only reached for objects that are also
                                        // VirtualDiskRawDiskVer2BackingInfo. It overwrites the
                                        // variant key just set with the more specific name and
                                        // stores partitions as backing.partition.count plus
                                        // backing.partition.<index> from 0.
                                        if (vdbackinginfo is VirtualDiskPartitionedRawDiskVer2BackingInfo)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualDiskPartitionedRawDiskVer2BackingInfo");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.partition.count", (vdbackinginfo as VirtualDiskPartitionedRawDiskVer2BackingInfo).partition.Count().ToString());
                                            int count = 0;
                                            foreach (int item in (vdbackinginfo as VirtualDiskPartitionedRawDiskVer2BackingInfo).partition)
                                            {
                                                ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.partition." + count.ToString(), item.ToString());
                                                count++;
                                            }
                                        }
                                    }
                                    if (vdbackinginfo is VirtualEthernetCardLegacyNetworkBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardLegacyNetworkBackingInfo");
                                    }
                                    // Standard network backings record the variant here. The
                                    // passthrough flag has the lowest threshold in the method and
                                    // is written only below 400.
                                    if (vdbackinginfo is VirtualEthernetCardNetworkBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualEthernetCardNetworkBackingInfo");
                                        if (version < 400)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.inPassthroughMode", (vdbackinginfo as VirtualEthernetCardNetworkBackingInfo).inPassthroughMode.ToString());
                                        }
                                        // The network reference is stored as its type and Value
                                        // strings, so the network can be identified from the file.
                                        if ((vdbackinginfo as VirtualEthernetCardNetworkBackingInfo).network != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.network.type", (vdbackinginfo as VirtualEthernetCardNetworkBackingInfo).network.type);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.network.Value", (vdbackinginfo as VirtualEthernetCardNetworkBackingInfo).network.Value);
                                        }
                                    }
                                    if (vdbackinginfo is VirtualFloppyDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualFloppyDeviceBackingInfo");

                                    }
                                    if (vdbackinginfo is VirtualParallelPortDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualParallelPortDeviceBackingInfo");
                                    }
                                    // PCI passthrough backings record the device, id and system
                                    // ids as strings and vendorId through ToString.
                                    if (vdbackinginfo is VirtualPCIPassthroughDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPCIPassthroughDeviceBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deviceId", (vdbackinginfo as VirtualPCIPassthroughDeviceBackingInfo).deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.id", (vdbackinginfo as VirtualPCIPassthroughDeviceBackingInfo).id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.systemId", (vdbackinginfo as VirtualPCIPassthroughDeviceBackingInfo).systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.vendorId", (vdbackinginfo as VirtualPCIPassthroughDeviceBackingInfo).vendorId.ToString());
                                    }
                                    // Pointing-device backings store which host pointing device
                                    // they use; the other variants in this family record only
                                    // their type name.
                                    if (vdbackinginfo is VirtualPointingDeviceDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualPointingDeviceDeviceBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.hostPointingDevice", (vdbackinginfo as VirtualPointingDeviceDeviceBackingInfo).hostPointingDevice);
                                    }
                                    if (vdbackinginfo is VirtualSCSIPassthroughDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSCSIPassthroughDeviceBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualSerialPortDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSerialPortDeviceBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualSoundCardDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualSoundCardDeviceBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualUSBRemoteHostBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBRemoteHostBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.hostname", (vdbackinginfo as VirtualUSBRemoteHostBackingInfo).hostname);
                                    }
                                    if (vdbackinginfo is VirtualUSBUSBBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceDeviceBackingInfo.bakingType", "VirtualUSBUSBBackingInfo");
                                    }
                                }
                                // This is the file backing family: datastore reference and file
                                // name are shared by all variants. backingObjectId needs 550.
                                if (vdbackinginfo is VirtualDeviceFileBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualDeviceFileBackingInfo");
                                    if (version >= 550)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.backingObjectId", (vdbackinginfo as VirtualDeviceFileBackingInfo).backingObjectId);
                                    }
                                    // Only the datastore reference's Value string is kept, and
                                    // only when the reference is non-null.
                                    if ((vdbackinginfo as VirtualDeviceFileBackingInfo).datastore != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.datastore", (vdbackinginfo as VirtualDeviceFileBackingInfo).datastore.Value);
                                    }
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.fileName", (vdbackinginfo as VirtualDeviceFileBackingInfo).fileName);

                                    if (vdbackinginfo is VirtualCdromIsoBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualCdromIsoBackingInfo");
                                    }
                                    // The first flat disk format stores content id, disk mode,
                                    // split and write-through with no version gate.
                                    if (vdbackinginfo is VirtualDiskFlatVer1BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer1BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.contentId", (vdbackinginfo as VirtualDiskFlatVer1BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.diskMode", (vdbackinginfo as VirtualDiskFlatVer1BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.split", (vdbackinginfo as VirtualDiskFlatVer1BackingInfo).split.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.writeThrough", (vdbackinginfo as VirtualDiskFlatVer1BackingInfo).writeThrough.ToString());
                                    }
                                    // The second flat disk format has the most gates:
                                    // deltaDiskFormat and digestEnabled need 500, deltaGrainSize
                                    // 510, deltaDiskFormatVariant and sharing 600, and the key
                                    // reference 650 plus a non-null keyId.
                                    if (vdbackinginfo is VirtualDiskFlatVer2BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskFlatVer2BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.contentId", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.changeId", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).changeId);
                                        if (version >= 500)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deltaDiskFormat", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).deltaDiskFormat);
                                        }
                                        if (version >= 600)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deltaDiskFormatVariant", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).deltaDiskFormatVariant);
                                        }
                                        if (version >= 510)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deltaGrainSize", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).deltaGrainSize.ToString());
                                        }
                                        if (version >= 500)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.digestEnabled", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).digestEnabled.ToString());
                                        }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.diskMode", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.eagerlyScrub", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).eagerlyScrub.ToString());
                                        // The encrypted-disk key is flattened into
                                        // backing.keyId.present, backing.keyId.keyId and
                                        // backing.keyId.providerId.id, the same layout used by the
                                        // sparse variants below.
                                        if (version >= 650 && (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).keyId != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.present", "True");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.keyId", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).keyId.keyId);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.providerId.id", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).keyId.providerId.id);
                                        }
                                        if (version >= 600)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.sharing",
                                                (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).sharing);
                                        }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.split", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).split.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.thinProvisioned", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).thinProvisioned.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.writeThrough", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).writeThrough.ToString());
                                        // The uuid of a flat disk is written only when present,
                                        // following the null-means-absent rule.
                                        if ((vdbackinginfo as VirtualDiskFlatVer2BackingInfo).uuid != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.uuid", (vdbackinginfo as VirtualDiskFlatVer2BackingInfo).uuid);
                                        }
                                    }

                                    // Raw disk mappings store compatibility mode, device name and
                                    // LUN UUID alongside the usual change id, content id and disk
                                    // mode. Sharing needs 600.
                                    if (vdbackinginfo is VirtualDiskRawDiskMappingVer1BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskRawDiskMappingVer1BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.changeId", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.compatibilityMode", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).compatibilityMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.contentId", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deviceName", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.diskMode", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.lunUuid", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).lunUuid);
                                        if (version >= 600)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.sharing", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).sharing);
                                        }

                                        if ((vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).uuid != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.uuid", (vdbackinginfo as VirtualDiskRawDiskMappingVer1BackingInfo).uuid);
                                        }
                                    }
                                    // The space-efficient sparse format stores delta format,
                                    // digest flag, grain size and write-through, plus the key
                                    // reference from 650.
                                    if (vdbackinginfo is VirtualDiskSeSparseBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSeSparseBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.contentId", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.changeId", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deltaDiskFormat", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).deltaDiskFormat);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.digestEnabled", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).digestEnabled.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.diskMode", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.grainSize", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).grainSize.ToString());
                                        if (version >= 650 && (vdbackinginfo as VirtualDiskSeSparseBackingInfo).keyId != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.present", "True");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.keyId", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).keyId.keyId);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.providerId.id", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).keyId.providerId.id);
                                        }
                                        if ((vdbackinginfo as VirtualDiskSeSparseBackingInfo).uuid != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.uuid", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).uuid);
                                        }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.writeThrough", (vdbackinginfo as VirtualDiskSeSparseBackingInfo).writeThrough.ToString());
                                    }
                                    // The first sparse format stores content id, disk mode, used
                                    // space, split and write-through with no version gate.
                                    if (vdbackinginfo is VirtualDiskSparseVer1BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingTypee", "VirtualDiskSparseVer1BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.contentId", (vdbackinginfo as VirtualDiskSparseVer1BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.diskMode", (vdbackinginfo as VirtualDiskSparseVer1BackingInfo).diskMode);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.spaceUsedInKB", (vdbackinginfo as VirtualDiskSparseVer1BackingInfo).spaceUsedInKB.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.split", (vdbackinginfo as VirtualDiskSparseVer1BackingInfo).split.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.writeThrough", (vdbackinginfo as VirtualDiskSparseVer1BackingInfo).writeThrough.ToString());
                                    }
                                    // The second sparse format mirrors the first and adds change
                                    // id, the key reference from 650 and an optional uuid.
                                    if (vdbackinginfo is VirtualDiskSparseVer2BackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualDiskSparseVer2BackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.changeId", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).changeId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.contentId", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).contentId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.diskMode", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).diskMode);

                                        if ((version >= 650) && (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).keyId != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.present", "True");
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.keyId", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).keyId.keyId);
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.keyId.providerId.id", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).keyId.providerId.id);
                                        }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.spaceUsedInKB", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).spaceUsedInKB.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.split", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).split.ToString());
                                        if ((vdbackinginfo as VirtualDiskSparseVer2BackingInfo).uuid != null)
                                        {
                                            ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.uuid", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).uuid);
                                        }
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.writeThrough", (vdbackinginfo as VirtualDiskSparseVer2BackingInfo).writeThrough.ToString());
                                    }
                                    // Floppy image, parallel port file and serial port file
                                    // backings record only their variant name beyond the shared
                                    // file fields.
                                    if (vdbackinginfo is VirtualFloppyImageBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualFloppyImageBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualParallelPortFileBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualParallelPortFileBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualSerialPortFileBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceFileBackingInfo.bakingType", "VirtualSerialPortFileBackingInfo");
                                    }
                                }
                                // Pipe backings store the pipe name for any variant. The
                                // serial-port variant adds its endpoint and noRxLoss.
                                if (vdbackinginfo is VirtualDevicePipeBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualDevicePipeBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.pipeName", (vdbackinginfo as VirtualDevicePipeBackingInfo).pipeName);

                                    if (vdbackinginfo is VirtualSerialPortPipeBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDevicePipeBackingInfo.bakingType", "VirtualSerialPortPipeBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.endpoint", (vdbackinginfo as VirtualSerialPortPipeBackingInfo).endpoint);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.noRxLoss", (vdbackinginfo as VirtualSerialPortPipeBackingInfo).noRxLoss.ToString());
                                    }
                                }
                                // Remote device backings mirror the host-device family, with
                                // deviceName and useAutoDetect first and the variant after; the
                                // remote passthrough CD-ROM adds exclusive, and the USB client
                                // adds hostname.
                                if (vdbackinginfo is VirtualDeviceRemoteDeviceBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualDeviceRemoteDeviceBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.deviceName", (vdbackinginfo as VirtualDeviceRemoteDeviceBackingInfo).deviceName);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.useAutoDetect", (vdbackinginfo as VirtualDeviceRemoteDeviceBackingInfo).useAutoDetect.ToString());

                                    if (vdbackinginfo is VirtualCdromRemoteAtapiBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemoteAtapiBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualCdromRemotePassthroughBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualCdromRemotePassthroughBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.exclusive", (vdbackinginfo as VirtualCdromRemotePassthroughBackingInfo).exclusive.ToString());
                                    }
                                    if (vdbackinginfo is VirtualFloppyRemoteDeviceBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualFloppyRemoteDeviceBackingInfo");
                                    }
                                    if (vdbackinginfo is VirtualUSBRemoteClientBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceRemoteDeviceBackingInfo.bakingType", "VirtualUSBRemoteClientBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.hostname", (vdbackinginfo as VirtualUSBRemoteClientBackingInfo).hostname);
                                    }
                                }
                                // URI backings store direction, proxy URI and service URI; the
                                // serial-port variant is recorded in
                                // VirtualDeviceURIBackingInfo.bakingType.
                                if (vdbackinginfo is VirtualDeviceURIBackingInfo)
                                {
                                    var uriBackingInfo = (VirtualDeviceURIBackingInfo)vdbackinginfo;

                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualDeviceURIBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.direction", uriBackingInfo.direction);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.proxyURI", uriBackingInfo.proxyURI);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.serviceURI", uriBackingInfo.serviceURI);
                                    if (vdbackinginfo is VirtualSerialPortURIBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualDeviceURIBackingInfo.bakingType", "VirtualSerialPortURIBackingInfo");
                                    }
                                }
                                // Distributed-port backings store the port's connection cookie,
                                // portgroup key, port key and switch UUID under backing.port.,
                                // with a present flag.
                                if (vdbackinginfo is VirtualEthernetCardDistributedVirtualPortBackingInfo)
                                {
                                    var portBackingInfo = (VirtualEthernetCardDistributedVirtualPortBackingInfo)vdbackinginfo;

                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualEthernetCardDistributedVirtualPortBackingInfo");
                                    if (portBackingInfo.port != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.port.present", "True");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.port.connectionCookie", portBackingInfo.port.connectionCookie.ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.port.portgroupKey", portBackingInfo.port.portgroupKey);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.port.portKey", portBackingInfo.port.portKey);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.port.switchUuid", portBackingInfo.port.switchUuid);
                                    }
                                }
                                // Opaque network backings store only the network id and type.
                                if (vdbackinginfo is VirtualEthernetCardOpaqueNetworkBackingInfo)
                                {
                                    var opaqueNetworkBackingInfo = (VirtualEthernetCardOpaqueNetworkBackingInfo)vdbackinginfo;

                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualEthernetCardOpaqueNetworkBackingInfo");
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.opaqueNetworkId", opaqueNetworkBackingInfo.opaqueNetworkId);
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.opaqueNetworkType", opaqueNetworkBackingInfo.opaqueNetworkType);
                                }
                                // Plugin passthrough backings record their family, and the VMIOP
                                // variant adds its vgpu string.
                                if (vdbackinginfo is VirtualPCIPassthroughPluginBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualPCIPassthroughPluginBackingInfo");
                                    if (vdbackinginfo is VirtualPCIPassthroughVmiopBackingInfo)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "VirtualPCIPassthroughPluginBackingInfo.bakingType", "VirtualPCIPassthroughVmiopBackingInfo");
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.vgpu", ((VirtualPCIPassthroughVmiopBackingInfo)vdbackinginfo).vgpu);
                                    }
                                }
                                // Thin-print serial backings carry no fields beyond their family
                                // name.
                                if (vdbackinginfo is VirtualSerialPortThinPrintBackingInfo)
                                {
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualSerialPortThinPrintBackingInfo");
                                }
                                // SR-IOV backings reached through vd.backing are stored under
                                // backing.* keys. The physical and virtual function parts each
                                // have their own present flag, and virtualFunctionIndex follows
                                // whenever this backing exists.
                                if (vdbackinginfo is VirtualSriovEthernetCardSriovBackingInfo)
                                {
                                    var sriovBackingInfo = (VirtualSriovEthernetCardSriovBackingInfo)vdbackinginfo;

                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "bakingType", "VirtualSriovEthernetCardSriovBackingInfo");

                                    if (sriovBackingInfo.physicalFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.present", "True");

                                        // deviceName and useAutoDetect are read through an
                                        // explicit cast to VirtualDeviceDeviceBackingInfo; the
                                        // remaining fields are read from the function backing
                                        // directly.
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)sriovBackingInfo.physicalFunctionBacking).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.deviceId", sriovBackingInfo.physicalFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.id", sriovBackingInfo.physicalFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.systemId", sriovBackingInfo.physicalFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.useAutoDetect", (((VirtualDeviceDeviceBackingInfo)sriovBackingInfo.physicalFunctionBacking).useAutoDetect).ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.physicalFunctionBacking.vendorId", (sriovBackingInfo.physicalFunctionBacking.vendorId).ToString());
                                    }
                                    if (sriovBackingInfo.virtualFunctionBacking != null)
                                    {
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.present", "True");

                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.deviceName", ((VirtualDeviceDeviceBackingInfo)sriovBackingInfo.virtualFunctionBacking).deviceName);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.deviceId", sriovBackingInfo.virtualFunctionBacking.deviceId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.id", sriovBackingInfo.virtualFunctionBacking.id);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.systemId", sriovBackingInfo.virtualFunctionBacking.systemId);
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.useAutoDetect", (((VirtualDeviceDeviceBackingInfo)sriovBackingInfo.virtualFunctionBacking).useAutoDetect).ToString());
                                        ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionBacking.vendorId", (sriovBackingInfo.virtualFunctionBacking.vendorId).ToString());
                                    }
                                    ini.IniWriteValue("virtualMachineConfigInfo.hardware.Device." + numberDevices.ToString(), "backing.virtualFunctionIndex", (sriovBackingInfo.virtualFunctionIndex).ToString());
                                }
                            }
                            else
                            {
                                // Each failure is logged twice: once to the plain log and once as
                                // an error tagged SVMCONF, with the backing's ToString in both
                                // messages.
                                GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration: Invalid BakingInfo " + vdbackinginfo.ToString());
                                GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid BakingInfo " + vdbackinginfo.ToString(), "");
                                bRet = false;
                                // Leaves the device loop, not just this device. numberDevices is
                                // not advanced, and every device after this one is left out of the
                                // file.
                                break;
                            }

                        }
                        // Advanced only after all keys of a device, backing included, have been
                        // written, so section numbers stay contiguous from 1.
                        numberDevices++;
                    }
                    else
                    {
                        // Same double logging as for a rejected backing, here with the device's
                        // ToString.
                        GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration: Invalid Device " + vd.ToString());
                        GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration: Invalid Device " + vd.ToString(), "");
                        bRet = false;
                        // Ends the loop at the first rejected device. Sections already written for
                        // earlier devices stay in the file.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the model or the writer ends here. Only its message is
                // logged, under the same SVMCONF tag, and the result becomes false.
                GlobalVar.LogController.WriteLog("Error saving Virtual Machine configuration:" + ex.Message);
                GlobalVar.LogController.WriteError("SVMCONF", "Error saving Virtual Machine configuration:" + ex.Message, "");
                bRet = false;
            }
            // true only if no rejection and no caught exception occurred; an exception from the
            // initial delete never reaches this point.
            return bRet;
        }
    }
}
