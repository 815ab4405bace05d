/*
 * Builds a VirtualMachineConfigSpec for the VIM web-service types from an INI file that describes
 * one virtual machine. It first reads a version number from the serviceContent section and uses it
 * throughout to decide which members to read. It then fills top-level settings, then nested
 * objects whose sections are switched on by a present key. Last, a two-pass walk over numbered
 * hardware devices produces the deviceChange array. Device and backing objects come from the
 * getDevice and getBackingInfo helpers of the same partial class, and any failure is logged
 * through GlobalVar.LogController and turns the whole result into null.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ZenneTo
{
    partial class VMWVddk5
    {
        /// <summary>
        /// Returns the filled spec, or null when the file cannot be read, a device or backing type
        /// is not recognised, or any exception is thrown along the way, so every caller must test
        /// for null before using the result. FileConfig and use_unicode go straight to the IniFile
        /// constructor. datastoreMoRef is written into every file-backed device so that their file
        /// names resolve against that datastore. Nothing is cached between calls: each call opens
        /// the file again and builds a fresh spec.
        /// </summary>
        internal static VirtualMachineConfigSpec ReadVMConfiguration(String FileConfig,
                                                    VimService service,
                                                    ServiceContent sic,
                                                    ManagedObjectReference dataCenterMoRef,
                                                    ManagedObjectReference datastoreMoRef,
                                                    bool use_unicode)
        {
            // The spec is created before the try so that the success path can return this same
            // instance once it has been filled step by step. The catch path never returns it. A
            // partly built spec therefore never reaches a caller.
            VirtualMachineConfigSpec spec = new VirtualMachineConfigSpec();

            // One try covers everything from opening the file to storing the last device. A
            // FormatException from Convert, an InvalidCastException from one of the casts further
            // down, or any other exception thrown below therefore ends up in the catch at the
            // bottom. That catch logs the message and returns null in place of a half-filled spec.
            try
            {
                // Every value comes from this reader. IniReadValue is called again for each test
                // and each read rather than keeping the strings in locals, so the check on a key
                // and the read that follows it always name the same section and key. When you add
                // a member, copy both strings exactly, or the guard will test one key and the
                // assignment will read another.
                IniFile iniConf = new IniFile(FileConfig, use_unicode);
                // This number gates dozens of members below. Each version >= N test enables a
                // member only from threshold N up, and the few version < N tests drop a member
                // from N on. Convert.ToInt32 throws on text that is not an integer, which falls
                // into the catch and yields null. Example: Version=600 passes the 410, 500, 510
                // and 550 tests, fails every 650 test, and skips the memoryAffinity block because
                // that block requires less than 600.
                int version = Convert.ToInt32(iniConf.IniReadValue("serviceContent", "Version"));

                // Plain string members such as alternateGuestName and annotation are copied
                // exactly as the reader returns them, with no check. Whatever the key yields is
                // placed on the spec, so these members are never left null by this code.
                spec.alternateGuestName = iniConf.IniReadValue("virtualMachineConfigInfo", "alternateGuestName");
                spec.annotation = iniConf.IniReadValue("virtualMachineConfigInfo", "annotation");
                // All booleans in this method use one rule: the text is upper-cased and compared
                // with TRUE. Example: 'true' or 'True' give true, while 'yes', '1' or a missing
                // key give false. No boolean read in this method can fail or throw.
                spec.changeTrackingEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "changeTrackingEnabled").ToUpper() == "TRUE";
                // The Specified flag is set without any condition. Under XmlSerializer's Specified
                // convention a value-type member is serialized only when its Specified partner is
                // true, so changeTrackingEnabled is always sent, as false when the key is absent
                // or unrecognised.
                spec.changeTrackingEnabledSpecified = true;
                // changeVersion is copied as read, like the other plain strings, with no check for
                // an empty value.
                spec.changeVersion = iniConf.IniReadValue("virtualMachineConfigInfo", "changeVersion");
                spec.cpuHotAddEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "cpuHotAddEnabled").ToUpper() == "TRUE";
                spec.cpuHotAddEnabledSpecified = true;
                spec.cpuHotRemoveEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "cpuHotRemoveEnabled").ToUpper() == "TRUE";
                spec.cpuHotRemoveEnabledSpecified = true;

                // firmware is read only from threshold 500 and only when the text is non-empty, so
                // otherwise the member stays null and is left out of the request. Most optional
                // strings below follow this read, check, read again pattern.
                if (version >= 500)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo", "firmware") != "")
                        spec.firmware = iniConf.IniReadValue("virtualMachineConfigInfo", "firmware");

                if (version >= 500)
                {
                    // guestAutoLockEnabled follows the boolean rule but only from threshold 500.
                    // Below that neither the value nor its Specified flag is touched, so the
                    // member is not serialized at all.
                    spec.guestAutoLockEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "guestAutoLockEnabled").ToUpper() == "TRUE";
                    spec.guestAutoLockEnabledSpecified = true;
                }

                // guestId, instanceUuid and locationId are copied without checks. They are set at
                // every version.
                spec.guestId = iniConf.IniReadValue("virtualMachineConfigInfo", "guestId");
                spec.instanceUuid = iniConf.IniReadValue("virtualMachineConfigInfo", "instanceUuid");
                spec.locationId = iniConf.IniReadValue("virtualMachineConfigInfo", "locationId");

                // maxMksConnections needs threshold 500, a non-empty value and a successful Int32
                // parse. If any of the three fails, both the value and its Specified flag stay
                // untouched, so the member is left out rather than sent as 0.
                if (version >= 500)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo", "maxMksConnections") != "")
                    {
                        int tmpValue = 0;
                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "maxMksConnections"), out tmpValue))
                        {
                            spec.maxMksConnections = tmpValue;
                            spec.maxMksConnectionsSpecified = true;
                        }
                    }

                // memoryHotAddEnabled is read at every version, and its Specified flag is set
                // unconditionally, as with the other booleans.
                spec.memoryHotAddEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "memoryHotAddEnabled").ToUpper() == "TRUE";
                spec.memoryHotAddEnabledSpecified = true;

                // memoryReservationLockedToMax is set with its Specified flag from threshold 500.
                // messageBusTunnelEnabled, just below, waits for threshold 600.
                if (version >= 500)
                {
                    spec.memoryReservationLockedToMax = iniConf.IniReadValue("virtualMachineConfigInfo", "memoryReservationLockedToMax").ToUpper() == "TRUE";
                    spec.memoryReservationLockedToMaxSpecified = true;
                }

                if (version >= 600)
                {
                    spec.messageBusTunnelEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "messageBusTunnelEnabled").ToUpper() == "TRUE";
                    spec.messageBusTunnelEnabledSpecified = true;
                }

                // migrateEncryption is copied only from threshold 650 and only when non-empty.
                if (version >= 650)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo", "migrateEncryption") != "")
                        spec.migrateEncryption = iniConf.IniReadValue("virtualMachineConfigInfo", "migrateEncryption");

                 spec.name = iniConf.IniReadValue("virtualMachineConfigInfo", "name");

                // nestedHVEnabled is read from threshold 510. vPMCEnabled further down uses the
                // same threshold.
                if (version >= 510)
                {
                    spec.nestedHVEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "nestedHVEnabled").ToUpper() == "TRUE";
                    spec.nestedHVEnabledSpecified = true;
                }
                // npivDesiredNodeWwns is a 16-bit field. Example: '8' sets it and its Specified
                // flag, while '40000' is beyond the Int16 range, so TryParse returns false and the
                // member stays unspecified. The port counterpart below follows the same rule.
                if (iniConf.IniReadValue("virtualMachineConfigInfo", "npivDesiredNodeWwns") != "")
                {
                    short tmpValue = 0;
                    if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "npivDesiredNodeWwns"), out tmpValue))
                    {
                        spec.npivDesiredNodeWwns = tmpValue;
                        spec.npivDesiredNodeWwnsSpecified = true;
                    }
                }
                if (iniConf.IniReadValue("virtualMachineConfigInfo", "npivDesiredPortWwns") != "")
                {
                    short tmpValue = 0;
                    if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "npivDesiredPortWwns"), out tmpValue))
                    {
                        spec.npivDesiredPortWwns = tmpValue;
                        spec.npivDesiredPortWwnsSpecified = true;
                    }
                }

                // ii is one scratch counter shared by every list in this method. Each list sets it
                // back to 0 before parsing its own count, so a failed parse cannot leave an
                // earlier section's count in place. tmpIntValue is reused the same way for each
                // 64-bit element.
                Int32 ii = 0;
                Int64 tmpIntValue = 0L;
                // Lists are stored as a .count key plus one key per element, .0 up to .count-1. If
                // the count is missing, empty or not a number, ii stays 0, the block below is
                // skipped and the array member stays null.
                if (iniConf.IniReadValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count") != "")
                    Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "npivNodeWorldWideName.count"), out ii);

                // Only a positive count builds an array. A negative count such as -3 parses
                // successfully but fails this test, which avoids allocating an array with a
                // negative size.
                if (ii > 0)
                {
                    Int64[] value = new Int64[ii];
                    for (int i = 0; i < ii; i++)
                    {
                        tmpIntValue = 0;
                        // Each element is parsed on its own. An element that fails to parse is
                        // stored as 0 rather than skipped, so the array length always equals the
                        // declared count. Example: count=2, .0=12, .1=x gives [12, 0].
                        Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "npivNodeWorldWideName." + i.ToString()), out tmpIntValue);
                        value[i] = tmpIntValue;
                    }
                    spec.npivNodeWorldWideName = value;
                }

                spec.npivOnNonRdmDisks = iniConf.IniReadValue("virtualMachineConfigInfo", "npivOnNonRdmDisks").ToUpper() == "TRUE";

                ii = 0;
                // Unlike the node list above, the port count is parsed without first checking for
                // empty text. TryParse fails on such text and sets ii to 0, so the outcome is the
                // same: no array is built.
                Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "npivPortWorldWideName.count"), out ii);

                if (ii > 0)
                {
                    Int64[] value = new Int64[ii];
                    for (int i = 0; i < ii; i++)
                    {
                        tmpIntValue = 0;
                        // Port world-wide names use the same per-element rule as the node names,
                        // so an unparsable entry is stored as 0.
                        Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo", "npivPortWorldWideName." + i.ToString()), out tmpIntValue);
                        value[i] = tmpIntValue;
                    }
                    spec.npivPortWorldWideName = value;
                }

                // npivTemporaryDisabled follows the boolean rule, and its Specified flag is always
                // set.
                spec.npivTemporaryDisabled = iniConf.IniReadValue("virtualMachineConfigInfo", "npivTemporaryDisabled").ToUpper() == "TRUE";
                spec.npivTemporaryDisabledSpecified = true;


                // npivWorldWideNameType is copied only when non-empty.
                if (iniConf.IniReadValue("virtualMachineConfigInfo", "npivWorldWideNameType") != "")
                    spec.npivWorldWideNameType = iniConf.IniReadValue("virtualMachineConfigInfo", "npivWorldWideNameType");

                // swapPlacement is copied unchecked. uuid below is set only when non-empty, so
                // otherwise it stays null.
                spec.swapPlacement = iniConf.IniReadValue("virtualMachineConfigInfo", "swapPlacement");
                if (iniConf.IniReadValue("virtualMachineConfigInfo", "uuid") != "")
                    spec.uuid = iniConf.IniReadValue("virtualMachineConfigInfo", "uuid");

                spec.vAssertsEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "vAssertsEnabled").ToUpper() == "TRUE";
                spec.vAssertsEnabledSpecified = true;

                // The per-machine hardware version string under virtualMachineConfigInfo is
                // different from the serviceContent Version parsed at the top, which drives the
                // thresholds. It is copied only when non-empty.
                if (iniConf.IniReadValue("virtualMachineConfigInfo", "version") != "")
                        spec.version = iniConf.IniReadValue("virtualMachineConfigInfo", "version");

                if (version >= 510)
                {
                    spec.vPMCEnabled = iniConf.IniReadValue("virtualMachineConfigInfo", "vPMCEnabled").ToUpper() == "TRUE";
                    spec.vPMCEnabledSpecified = true;
                }

                // "virtualMachineConfigInfo.bootOptions"
                if (iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "present").ToUpper() == "TRUE")
                {
                    // bootOptions exists only when its section's present key is TRUE; otherwise
                    // spec.bootOptions stays null. Inside the block, bootDelay needs both
                    // non-empty text and a successful Int64 parse before it and its Specified flag
                    // are set.
                    VirtualMachineBootOptions bootOptions = new VirtualMachineBootOptions();

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootDelay") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootDelay"), out tmpValue))
                        {
                            bootOptions.bootDelay = tmpValue;
                            bootOptions.bootDelaySpecified = true;
                        }
                    }

                    // The retry delay and the retry flag below need threshold 410, so at lower
                    // versions neither is serialized.
                    if (version >= 410)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootRetryDelay") != "")
                        {
                            Int64 tmpValue = 0L;
                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootRetryDelay"), out tmpValue))
                            {
                                bootOptions.bootRetryDelay = tmpValue;
                                bootOptions.bootRetryDelaySpecified = true;
                            }
                        }

                    if (version >= 410)
                    {
                        bootOptions.bootRetryEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootRetryEnabled").ToUpper() == "TRUE";
                        bootOptions.bootRetryEnabledSpecified = true;
                    }

                    // efiSecureBootEnabled is read only from threshold 650. enterBIOSSetup, just
                    // after it, is read at every version.
                    if (version >= 650)
                    {
                        bootOptions.efiSecureBootEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "efiSecureBootEnabled").ToUpper() == "TRUE";
                        bootOptions.efiSecureBootEnabledSpecified = true;
                    }

                    bootOptions.enterBIOSSetup = iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "enterBIOSSetup").ToUpper() == "TRUE";
                    bootOptions.enterBIOSSetupSpecified = true;

                    // networkBootProtocol needs threshold 600 and non-empty text.
                    if (version >= 600)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "networkBootProtocol") != "")
                            bootOptions.networkBootProtocol = iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "networkBootProtocol");
                     
                    // The boot order needs threshold 500 and bootOrder.present. Entries live under
                    // keys bootOrder.N.Type, with N starting at 0 and the count in
                    // bootOrder.count. A count of 0 or an unparsable count leaves bootOrder null.
                    if (version >= 500)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootOrder.present").ToUpper() =="TRUE")
                        {
                            String bo = iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootOrder.count");
                            Int32 nobo = 0;
                            Int32.TryParse(bo, out nobo);

                            if (nobo > 0)
                            {
                                VirtualMachineBootOptionsBootableDevice[] value = new VirtualMachineBootOptionsBootableDevice[nobo];
                                for (int i = 0; i < nobo; i++)
                                {
                                    // The Type text must exactly equal one of the four class names
                                    // in the switch, and the comparison is case-sensitive.
                                    String bType = iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i.ToString() + ".Type");
                                    // tmpBo stays null for an unrecognised Type. That slot of the
                                    // array is then left null while later entries still fill their
                                    // own slots. Example: count=3 with types Disk, Foo and Floppy
                                    // gives [Disk, null, Floppy].
                                    object tmpBo = null;
                                    switch(bType)
                                    {
                                        case ("VirtualMachineBootOptionsBootableCdromDevice"):
                                            tmpBo = new VirtualMachineBootOptionsBootableCdromDevice();
                                            break;

                                        case ("VirtualMachineBootOptionsBootableDiskDevice"):
                                            tmpBo = new VirtualMachineBootOptionsBootableDiskDevice();
                                            // Disk and Ethernet entries also read
                                            // bootOrder.N.deviceKey. If that value does not parse,
                                            // deviceKey is assigned as 0.
                                            Int32 tmpInt = 0;
                                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i.ToString() + ".deviceKey"), out tmpInt);
                                            (tmpBo as VirtualMachineBootOptionsBootableDiskDevice).deviceKey = tmpInt;
                                            break;

                                        case ("VirtualMachineBootOptionsBootableEthernetDevice"):
                                            tmpBo = new VirtualMachineBootOptionsBootableEthernetDevice();
                                            // tmpInt was declared in the Disk case. C# scopes a
                                            // variable declared in one switch section to the whole
                                            // switch block, so the Ethernet case can use the name.
                                            // Definite assignment does not carry across cases,
                                            // though, so it must be assigned here before being
                                            // passed as the out argument.
                                            tmpInt = 0;
                                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.bootOptions", "bootOrder." + i.ToString() + ".deviceKey"), out tmpInt);
                                            (tmpBo as VirtualMachineBootOptionsBootableEthernetDevice).deviceKey = tmpInt;

                                            break;

                                        case ("VirtualMachineBootOptionsBootableFloppyDevice"):
                                            tmpBo = new VirtualMachineBootOptionsBootableFloppyDevice();
                                            break;
                                    }

                                    // The cast is safe at this point because each case above
                                    // creates a subclass of
                                    // VirtualMachineBootOptionsBootableDevice. The null check
                                    // leaves unknown entries as null slots.
                                    if (tmpBo != null)
                                        value[i] = (VirtualMachineBootOptionsBootableDevice)tmpBo;
                                }
                                bootOptions.bootOrder = value;
                            }
                        }

                    // bootOptions is attached whenever its section is present, even if none of its
                    // optional members could be filled.
                    spec.bootOptions = bootOptions;
                    
                }

                // Console preferences are three booleans, each with an unconditional Specified
                // flag. A present section therefore always sends all three, with false for any key
                // that is missing.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.consolePreferences", "present").ToUpper() == "TRUE")
                {
                    VirtualMachineConsolePreferences cp = new VirtualMachineConsolePreferences();
                    cp.closeOnPowerOffOrSuspend = iniConf.IniReadValue("virtualMachineConfigInfo.consolePreferences", "closeOnPowerOffOrSuspend").ToUpper() == "TRUE";
                    cp.closeOnPowerOffOrSuspendSpecified = true;
                    cp.enterFullScreenOnPowerOn = iniConf.IniReadValue("virtualMachineConfigInfo.consolePreferences", "enterFullScreenOnPowerOn").ToUpper() == "TRUE";
                    cp.enterFullScreenOnPowerOnSpecified = true;
                    cp.powerOnWhenOpened = iniConf.IniReadValue("virtualMachineConfigInfo.consolePreferences", "powerOnWhenOpened").ToUpper() == "TRUE";
                    cp.powerOnWhenOpenedSpecified = true;

                    spec.consolePreferences = cp;
                }

                // cpuAffinity is attached only when the affinity list has at least one element. A
                // present section with a zero or unparsable count leaves spec.cpuAffinity null,
                // and a CPU number that fails to parse is stored as 0.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuAffinity", "present").ToUpper() == "TRUE")
                {
                    VirtualMachineAffinityInfo cpuAffInfo = new VirtualMachineAffinityInfo();
                    ii = 0;
                    Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet.count"), out ii);
                    if (ii > 0)
                    {
                        Int32[] value = new Int32[ii];
                        for (int i = 0; i < ii; i++)
                        {
                            Int32 tmpValue = 0;
                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuAffinity", "affinitySet." + i.ToString()), out tmpValue);
                            value[i] = tmpValue;
                        }
                        cpuAffInfo.affinitySet = value;
                        spec.cpuAffinity = cpuAffInfo;
                    }
                }

                // In the CPU allocation, expandableReservation is always specified. limit,
                // overheadLimit and reservation each need non-empty text that parses as Int64
                // before they and their Specified flags are set.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "present").ToUpper() == "TRUE")
                {
                    ResourceAllocationInfo cpuAlloc = new ResourceAllocationInfo();
                    cpuAlloc.expandableReservation = iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "expandableReservation").ToUpper() == "TRUE";
                    cpuAlloc.expandableReservationSpecified = true;

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "limit") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "limit"), out tmpValue))
                        {
                            cpuAlloc.limit = tmpValue;
                            cpuAlloc.limitSpecified = true;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "overheadLimit") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "overheadLimit"), out tmpValue))
                        {
                            cpuAlloc.overheadLimit = tmpValue;
                            cpuAlloc.overheadLimitSpecified = true;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "reservation") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "reservation"), out tmpValue))
                        {
                            cpuAlloc.reservation = tmpValue;
                            cpuAlloc.reservationSpecified = true;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "shares.present").ToUpper() == "TRUE")
                    {
                        // shares is created only when shares.present is TRUE. shares.shares is
                        // assigned even when parsing fails, in which case it is 0.
                        cpuAlloc.shares = new SharesInfo();

                        Int32 tmpValue = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "shares.shares"), out tmpValue);
                        cpuAlloc.shares.shares = tmpValue;

                        // The level text is compared case-sensitively with the name of each
                        // SharesLevel member. At most one comparison can match. When none matches,
                        // level keeps the default value of the enum.
                        if (SharesLevel.custom.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "shares.level"))
                            cpuAlloc.shares.level = SharesLevel.custom;
                        if (SharesLevel.high.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "shares.level"))
                            cpuAlloc.shares.level = SharesLevel.high;
                        if (SharesLevel.low.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "shares.level"))
                            cpuAlloc.shares.level = SharesLevel.low;
                        if (SharesLevel.normal.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.cpuAllocation", "shares.level"))
                            cpuAlloc.shares.level = SharesLevel.normal;
                    }

                    spec.cpuAllocation = cpuAlloc;
                }

                // Feature masks use one section per entry,
                // virtualMachineConfigInfo.cpuFeatureMask.N with N starting at 0. The count is in
                // the parent section. This differs from the key-suffix lists used elsewhere.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask", "present").ToUpper() == "TRUE")
                {
                    ii = 0;
                    Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask", "count"), out ii);

                    if (ii > 0)
                    {
                        VirtualMachineCpuIdInfoSpec[] spec1 = new VirtualMachineCpuIdInfoSpec[ii];
                        for (int i = 0; i < ii; i++)
                        {
                            VirtualMachineCpuIdInfoSpec spec2 = new VirtualMachineCpuIdInfoSpec();

                            spec2.info = new HostCpuIdInfo();

                            // Each of the four register strings is copied only when non-empty, so
                            // otherwise the member is left null. The text is passed through
                            // unchanged, with no check of its format.
                            if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "eax") != "")
                                spec2.info.eax = iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "eax");

                            if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "ebx") != "")
                                spec2.info.ebx = iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "ebx");

                            if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "ecx") != "")
                                spec2.info.ecx = iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "ecx");

                            if (iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "edx") != "")
                                spec2.info.edx = iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "edx");

                            // level is set only when the text is non-empty and parses as Int32. It
                            // has no Specified flag here, so a failed parse just leaves the
                            // default.
                            String tmpValue = iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "level");
                            if (tmpValue != "")
                            {
                                Int32 tmpValue2 = 0;
                                if (Int32.TryParse(tmpValue, out tmpValue2))
                                    spec2.info.level = tmpValue2;
                            }

                            spec2.info.vendor = iniConf.IniReadValue("virtualMachineConfigInfo.cpuFeatureMask." + i.ToString(), "vendor");

                            // Every mask entry is marked ArrayUpdateOperation.add, so each one is
                            // submitted as a new element of the feature mask array.
                            spec2.operation = ArrayUpdateOperation.add;
                            spec1[i] = spec2;
                        }
                        // The mask array is attached only when the count is positive.
                        spec.cpuFeatureMask = spec1;
                    }
                }

                // Each of the seven power operation strings is set only when non-empty. The texts
                // are not checked against any list here and go to the server exactly as read.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "present").ToUpper() == "TRUE")
                {
                    VirtualMachineDefaultPowerOpInfo dp = new VirtualMachineDefaultPowerOpInfo();

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "powerOffType") != "")
                        dp.powerOffType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "powerOffType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "suspendType") != "")
                        dp.suspendType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "suspendType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "resetType") != "")
                        dp.resetType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "resetType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultPowerOffType") != "")
                        dp.defaultPowerOffType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultPowerOffType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultSuspendType") != "")
                        dp.defaultSuspendType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultSuspendType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultResetType") != "")
                        dp.defaultResetType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "defaultResetType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "standbyAction") != "")
                        dp.standbyAction = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineDefaultPowerOpInfo", "standbyAction");

                    spec.powerOpInfo = dp;
                }

                // The count key here is spelled Count with a capital C. Each key/value pair sits
                // in its own section, extraConfig.N with N starting at 0. Both strings are copied
                // without checks, so an entry with an empty key is still added.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.extraConfig", "present").ToUpper() == "TRUE")
                {
                    ii = 0;
                    Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.extraConfig", "Count"), out ii);

                    if (ii > 0)
                    {
                        OptionValue[] value = new OptionValue[ii];
                        for (int i = 0; i < ii; i++)
                        {
                            OptionValue tmpEc = new OptionValue();

                            tmpEc.key = iniConf.IniReadValue("virtualMachineConfigInfo.extraConfig." + i.ToString(), "key");
                            tmpEc.value = iniConf.IniReadValue("virtualMachineConfigInfo.extraConfig." + i.ToString(), "value");

                            value[i] = tmpEc;
                        }
                        spec.extraConfig = value;
                    }
                }


                // In the files section, ftMetadataDirectory needs threshold 600. The log, snapshot
                // and suspend directories and vmPathName are each set only when non-empty.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.files", "present").ToUpper() == "TRUE")
                {
                    VirtualMachineFileInfo file = new VirtualMachineFileInfo();

                    if (version >= 600)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.files", "ftMetadataDirectory") != "")
                            file.ftMetadataDirectory = iniConf.IniReadValue("virtualMachineConfigInfo.files", "ftMetadataDirectory");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.files", "logDirectory") != "")
                        file.logDirectory = iniConf.IniReadValue("virtualMachineConfigInfo.files", "logDirectory");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.files", "snapshotDirectory") != "")
                        file.snapshotDirectory = iniConf.IniReadValue("virtualMachineConfigInfo.files", "snapshotDirectory");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.files", "suspendDirectory") != "")
                        file.suspendDirectory = iniConf.IniReadValue("virtualMachineConfigInfo.files", "suspendDirectory");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.files", "vmPathName") != "")
                        file.vmPathName = iniConf.IniReadValue("virtualMachineConfigInfo.files", "vmPathName");

                    spec.files = file;
                }

                // In the flags block, every boolean gets its Specified flag. cbrcCacheEnabled
                // needs threshold 650. The string members are set only when non-empty, and
                // faultToleranceType also needs threshold 600.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "present").ToUpper() == "TRUE")
                {
                    VirtualMachineFlagInfo flag = new VirtualMachineFlagInfo();

                    if (version >= 650)
                    {
                        flag.cbrcCacheEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "cbrcCacheEnabled").ToUpper() == "TRUE";
                        flag.cbrcCacheEnabledSpecified = true;
                    }

                    flag.disableAcceleration = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "disableAcceleration").ToUpper() == "TRUE";
                    flag.disableAccelerationSpecified = true;

                    flag.diskUuidEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "diskUuidEnabled").ToUpper() == "TRUE";
                    flag.diskUuidEnabledSpecified = true;

                    flag.enableLogging = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "enableLogging").ToUpper() == "TRUE";
                    flag.enableLoggingSpecified = true;

                    if (version >= 600)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "faultToleranceType") != "")
                            flag.faultToleranceType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "faultToleranceType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "htSharing") != "")
                            flag.htSharing = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "htSharing");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "monitorType") != "")
                            flag.monitorType = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "monitorType");

                    flag.recordReplayEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "recordReplayEnabled").ToUpper() == "TRUE";
                    flag.recordReplayEnabledSpecified = true;

                    flag.runWithDebugInfo = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "runWithDebugInfo").ToUpper() == "TRUE";
                    flag.runWithDebugInfoSpecified = true;

                    flag.snapshotDisabled = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotDisabled").ToUpper() == "TRUE";
                    flag.snapshotDisabledSpecified = true;

                    flag.snapshotLocked = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotLocked").ToUpper() == "TRUE";
                    flag.snapshotLockedSpecified = true;
   
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotPowerOffBehavior") != "")
                        flag.snapshotPowerOffBehavior = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "snapshotPowerOffBehavior");

                    flag.useToe = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "useToe").ToUpper() == "TRUE";
                    flag.useToeSpecified = true;

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualExecUsage") != "")
                        flag.virtualExecUsage = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualExecUsage");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualMmuUsage") != "")
                        flag.virtualMmuUsage = iniConf.IniReadValue("virtualMachineConfigInfo.virtualMachineFlagInfo", "virtualMmuUsage");

                    spec.flags = flag;
                }

                // The fault tolerance info holds two optional string lists, each switched on by
                // its own present key and sized by its own count. Their elements are copied
                // without checks.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "present").ToUpper() == "TRUE")
                {
                    FaultToleranceConfigInfo ftci = new FaultToleranceConfigInfo();

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "configPaths.present").ToUpper() == "TRUE")
                    {
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "configPaths.count"), out ii);
                        if (ii > 0)
                        {
                            String[] value = new String[ii];
                            for (int i = 0; i < ii; i++)
                                value[i] = iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "configPaths." + i.ToString());
                            ftci.configPaths =  value;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.present").ToUpper() == "TRUE")
                    {
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "instanceUuids.count"), out ii);
                        if (ii > 0)
                        {
                            String[] value = new String[ii];
                            for (int i = 0; i < ii; i++)
                                value[i] = iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "instanceUuids." + i.ToString());
                            ftci.instanceUuids = value;
                        }
                    }
                    
                    Int32 tmpValue = 0;
                    // role is set only when it parses as Int32. orphaned needs threshold 600 and
                    // then always gets its Specified flag.
                    if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "role"), out tmpValue))
                        ftci.role = tmpValue;

                    if (version >= 600)
                    {
                        ftci.orphaned = iniConf.IniReadValue("virtualMachineConfigInfo.ftInfo", "orphaned").ToUpper() == "TRUE";
                        ftci.orphanedSpecified = true;
                    }
                    
                    spec.ftInfo = ftci;
                }

                // Values in the hardware section are written to members of the top-level spec, not
                // to a nested object. memoryMB is parsed without checking for empty text first,
                // and TryParse rejects empty or non-numeric text, in which case memoryMB stays
                // unspecified.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "present").ToUpper() == "TRUE")
                {
                    Int64 tmpValue = 0L;
                    if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "memoryMB"), out tmpValue))
                    {
                        spec.memoryMB = tmpValue;
                        spec.memoryMBSpecified = true;
                    }

                    // numCPUs, numCoresPerSocket and the two chipset flags below need threshold
                    // 500. The counts are also skipped when they are empty or do not parse.
                    if (version >= 500)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "numCPU") != "")
                        {
                            Int32 tmpNum = 0;
                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "numCPU"), out tmpNum))
                            {
                                spec.numCPUs = tmpNum;
                                spec.numCPUsSpecified = true;
                            }
                        }

                    if (version >= 500)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "numCoresPerSocket") != "")
                        {
                            Int32 tmpNum = 0;
                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "numCoresPerSocket"), out tmpNum))
                            {
                                spec.numCoresPerSocket = tmpNum;
                                spec.numCoresPerSocketSpecified = true;
                            }
                        }

                    if (version >= 500)
                    {
                        spec.virtualICH7MPresent = iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "virtualICH7MPresent").ToUpper() == "TRUE";
                        spec.virtualICH7MPresentSpecified = true;
                    }

                    if (version >= 500)
                    {
                        spec.virtualSMCPresent = iniConf.IniReadValue("virtualMachineConfigInfo.hardware", "virtualSMCPresent").ToUpper() == "TRUE";
                        spec.virtualSMCPresentSpecified = true;
                    }
                }

                // Latency sensitivity needs threshold 510 and its present key. level is matched
                // case-sensitively against five literal strings, and unmatched text leaves the
                // enum default.
                if (version >= 510)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "present").ToUpper() == "TRUE")
                    {
                        LatencySensitivity ls = new LatencySensitivity();
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "level") == "custom")
                            ls.level = LatencySensitivitySensitivityLevel.custom;

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "level") == "high")
                            ls.level = LatencySensitivitySensitivityLevel.high;

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "level") == "low")
                            ls.level = LatencySensitivitySensitivityLevel.low;

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "level") == "medium")
                            ls.level = LatencySensitivitySensitivityLevel.medium;

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "level") == "normal")
                            ls.level = LatencySensitivitySensitivityLevel.normal;

                        // sensitivity and its Specified flag are set only for non-empty text that
                        // parses as Int32.
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "sensitivity") != "")
                        {
                            Int32 tmpValue = 0;
                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.latencySensitivity", "sensitivity"), out tmpValue))
                            {
                                ls.sensitivity = tmpValue;
                                ls.sensitivitySpecified = true;
                            }
                        }

                        spec.latencySensitivity = ls;
                    }

                // managedBy needs threshold 500. Its two strings are copied without checks.
                if (version >= 500)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.managedBy", "present").ToUpper() == "TRUE")
                    {
                        ManagedByInfo mb = new ManagedByInfo();

                        mb.extensionKey = iniConf.IniReadValue("virtualMachineConfigInfo.managedBy", "extensionKey");
                        mb.type = iniConf.IniReadValue("virtualMachineConfigInfo.managedBy", "type");

                        spec.managedBy = mb;
                    }

                // This block uses an upper bound: memory affinity is read only while the version
                // is below 600. Example: 550 reads it and 600 skips it. As with CPU affinity, the
                // object is attached only when the count is positive.
                if (version < 600)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAffinity", "present").ToUpper() == "TRUE")
                    {
                        VirtualMachineAffinityInfo memAffInfo = new VirtualMachineAffinityInfo();
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet.count"), out ii);
                        if (ii > 0)
                        {
                            Int32[] value = new Int32[ii];
                            for (int i = 0; i < ii; i++)
                            {
                                Int32 tmpValue = 0;
                                Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAffinity", "affinitySet." + i.ToString()), out tmpValue);
                                value[i] = tmpValue;
                            }
                            memAffInfo.affinitySet = value;
                            spec.memoryAffinity = memAffInfo;
                        }
                    }

                // The memory allocation mirrors the CPU allocation block but reads its own
                // section. Here shares.shares is assigned only when it parses.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "present").ToUpper() == "TRUE")
                {
                    ResourceAllocationInfo memAlloc = new ResourceAllocationInfo();
                    memAlloc.expandableReservation = iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "expandableReservation").ToUpper() == "TRUE";
                    memAlloc.expandableReservationSpecified = true;

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "limit") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "limit"), out tmpValue))
                        {
                            memAlloc.limit = tmpValue;
                            memAlloc.limitSpecified = true;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "overheadLimit") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "overheadLimit"), out tmpValue))
                        {
                            memAlloc.overheadLimit = tmpValue;
                            memAlloc.overheadLimitSpecified = true;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "reservation") != "")
                    {
                        Int64 tmpValue = 0L;
                        if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "reservation"), out tmpValue))
                        {
                            memAlloc.reservation = tmpValue;
                            memAlloc.reservationSpecified = true;
                        }
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "shares.present").ToUpper() == "TRUE")
                    {
                        memAlloc.shares = new SharesInfo();

                        Int32 tmpValue = 0;
                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "shares.shares"), out tmpValue))
                            memAlloc.shares.shares = tmpValue;

                        if (SharesLevel.custom.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "shares.level"))
                            memAlloc.shares.level = SharesLevel.custom;
                        if (SharesLevel.high.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "shares.level"))
                            memAlloc.shares.level = SharesLevel.high;
                        if (SharesLevel.low.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "shares.level"))
                            memAlloc.shares.level = SharesLevel.low;
                        if (SharesLevel.normal.ToString() == iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "shares.level"))
                            memAlloc.shares.level = SharesLevel.normal;
                    }

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "reservation") != "")
                    {
                        Int32 tmpValue = 0;
                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.memoryAllocation", "reservation"), out tmpValue))
                        {
                            memAlloc.reservation = tmpValue;
                            memAlloc.reservationSpecified = true;
                        }
                    }

                    spec.memoryAllocation = memAlloc;
                }

                // The network shaper is read only below threshold 550. averageBps, burstSize and
                // peakBps each need non-empty text that parses as Int64, while enabled is always
                // specified.
                if (version < 550)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "present").ToUpper() == "TRUE")
                    {
                        VirtualMachineNetworkShaperInfo netSpe = new VirtualMachineNetworkShaperInfo();

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "averageBps") != "")
                        {
                            Int64 tmpValue = 0L;
                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "averageBps"), out tmpValue))
                            {
                                netSpe.averageBps = tmpValue;
                                netSpe.averageBpsSpecified = true;
                            }
                        }

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "burstSize") != "")
                        {
                            Int64 tmpValue = 0L;
                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "burstSize"), out tmpValue))
                            {
                                netSpe.burstSize = tmpValue;
                                netSpe.burstSizeSpecified = true;
                            }
                        }

                        netSpe.enabled = iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "enabled").ToUpper() == "TRUE";
                        netSpe.enabledSpecified = true;

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "peakBps") != "")
                        {
                            Int64 tmpValue = 0L;
                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.networkShaper", "peakBps"), out tmpValue))
                            {
                                netSpe.peakBps = tmpValue;
                                netSpe.peakBpsSpecified = true;
                            }
                        }

                        spec.networkShaper = netSpe;
                    }

                // Replication settings need threshold 600 and their present key. destination is
                // copied without a check.
                if (version >= 600)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "present").ToUpper() == "TRUE")
                    {
                        ReplicationConfigSpec repSpec = new ReplicationConfigSpec();

                        repSpec.destination = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "destination");

                        ii = 0;
                        // Replication disks use keys disk.N.diskReplicationId and disk.N.key with
                        // N starting at 0. A key that does not parse is stored as 0.
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "disk.count"), out ii);
                        
                        if (ii > 0)
                        {
                            ReplicationInfoDiskSettings[] tmpValue = new ReplicationInfoDiskSettings[ii];
                            for (int i = 0; i < ii; i++)
                            {
                                ReplicationInfoDiskSettings tmpDisk = new ReplicationInfoDiskSettings();
                                tmpDisk.diskReplicationId = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "disk." + i.ToString() + ".diskReplicationId");

                                Int32 tmpKey = 0;
                                Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "disk." + i.ToString() + ".key"), out tmpKey);
                                
                                tmpDisk.key = tmpKey;
                                tmpValue[i] = tmpDisk;
                            }
                            repSpec.disk = tmpValue;
                        }

                        // generation is written whenever its text is non-empty, even when parsing
                        // fails, in which case it is 0.
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "generation") != "")
                        {
                            Int64 tmpInt = 0L;
                            Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "generation"), out tmpInt);

                            repSpec.generation = tmpInt;
                        }
                        // Only netCompressionEnabled gets a Specified flag here.
                        // oppUpdatesEnabled, paused and quiesceGuestEnabled are assigned without
                        // one.
                        repSpec.netCompressionEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "netCompressionEnabled").ToUpper() == "TRUE";
                        repSpec.netCompressionEnabledSpecified = true;

                        repSpec.oppUpdatesEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "oppUpdatesEnabled").ToUpper() == "TRUE";

                        repSpec.paused = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "paused").ToUpper() == "TRUE";
                        
                        // port and rpo are set only when they parse. vmReplicationId is set only
                        // when non-empty.
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "port") != "")
                        {
                            Int32 tmpInt = 0;
                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "port"), out tmpInt))
                            {
                                repSpec.port = tmpInt;
                            }
                        }

                        repSpec.quiesceGuestEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "quiesceGuestEnabled").ToUpper() == "TRUE";

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "rpo") != "")
                        {
                            Int64 tmpInt = 0L;
                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "rpo"), out tmpInt))
                            {
                                repSpec.rpo = tmpInt;
                            }
                        }
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "vmReplicationId") != "")
                            repSpec.vmReplicationId = iniConf.IniReadValue("virtualMachineConfigInfo.repConfig", "vmReplicationId");

                        spec.repConfig = repSpec;
                    }

                // Scheduled hardware upgrade info needs threshold 510. The status and policy
                // strings are copied without checks, and versionKey is copied only when non-empty.
                if (version >= 510)
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "present").ToUpper() == "TRUE")
                    {
                        ScheduledHardwareUpgradeInfo shu = new ScheduledHardwareUpgradeInfo();

                        shu.scheduledHardwareUpgradeStatus = iniConf.IniReadValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "scheduledHardwareUpgradeStatus");
                        shu.upgradePolicy = iniConf.IniReadValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "upgradePolicy");

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "versionKey") != "")
                            shu.versionKey = iniConf.IniReadValue("virtualMachineConfigInfo.scheduledHardwareUpgradeInfo", "versionKey");

                        spec.scheduledHardwareUpgradeInfo = shu;
                    }

                // In the tools block, all five power-event booleans are always specified, so a
                // present section sends false for any missing key.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.tools", "present").ToUpper() == "TRUE")
                {
                    ToolsConfigInfo toolInfo = new ToolsConfigInfo();

                    toolInfo.afterPowerOn = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "afterPowerOn").ToUpper() == "TRUE";
                    toolInfo.afterPowerOnSpecified = true;

                    toolInfo.afterResume = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "afterResume").ToUpper() == "TRUE";
                    toolInfo.afterResumeSpecified = true;

                    toolInfo.beforeGuestReboot = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "beforeGuestReboot").ToUpper() == "TRUE";
                    toolInfo.beforeGuestRebootSpecified = true;

                    toolInfo.beforeGuestShutdown = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "beforeGuestShutdown").ToUpper() == "TRUE";
                    toolInfo.beforeGuestShutdownSpecified = true;

                    toolInfo.beforeGuestStandby = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "beforeGuestStandby").ToUpper() == "TRUE";
                    toolInfo.beforeGuestStandbySpecified = true;

                    // The customization key needs threshold 650 and a non-empty keyId.
                    if (version >= 650)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.tools", "customizationKeyId.keyId") != "")
                        {
                            CryptoKeyId cry = new CryptoKeyId();
                            cry.keyId = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "customizationKeyId.keyId");
                            KeyProviderId kpi = new KeyProviderId();
                            // The provider object is linked before its id is filled in. Because it
                            // is a reference, the id assigned on the next line is visible through
                            // cry.providerId.
                            cry.providerId = kpi;
                            kpi.id = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "customizationKeyId.providerId.id");

                            toolInfo.customizationKeyId = cry;
                        }

                    // pendingCustomization and toolsUpgradePolicy are copied unchecked.
                    // syncTimeWithHost follows the boolean rule.
                    toolInfo.pendingCustomization = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "pendingCustomization");
                    toolInfo.toolsUpgradePolicy = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy");
                    toolInfo.syncTimeWithHost = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "syncTimeWithHost").ToUpper() == "TRUE";
                    toolInfo.syncTimeWithHostSpecified = true;

                    // toolsInstallType needs threshold 650 and non-empty text.
                    if (version >= 650)
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsInstallType") != "")
                            toolInfo.toolsInstallType = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsInstallType");

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy") != "")
                        toolInfo.toolsUpgradePolicy = iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsUpgradePolicy");

                    // toolsVersion and its Specified flag are set only for non-empty text that
                    // parses as Int32.
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsVersion") != "")
                    {
                        Int32 tmpInt = 0;
                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.tools", "toolsVersion"), out tmpInt))
                        {
                            toolInfo.toolsVersion = tmpInt;
                            toolInfo.toolsVersionSpecified = true;
                        }
                     }
                     
                    spec.tools = toolInfo;
                }

                // The vApp configuration is built only when its present key is TRUE. Each of its
                // lists is guarded by its own present key and count.
                if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "present").ToUpper() == "TRUE")
                {
                    VmConfigSpec vCspec = new VmConfigSpec();

                    // eula entries are copied verbatim. With a count of 0, the eula member stays
                    // null even when eula.present is TRUE.
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "eula.present").ToUpper() == "TRUE")
                    {
                        Int32 nEula = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "eula.count"), out nEula);
                        if (nEula > 0)
                        {
                            String[] value = new String[nEula];
                            for (int i = 0; i < nEula; i++)
                                value[i] = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "eula." + i.ToString());

                            vCspec.eula = value;
                        }
                    }

                    // installBootRequired is always specified. installBootStopDelay needs
                    // non-empty text that parses as Int32.
                    vCspec.installBootRequired = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "installBootRequired").ToUpper() == "TRUE";
                    vCspec.installBootRequiredSpecified = true; 

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "installBootStopDelay") != "")
                    {
                        Int32 tmpInt = 0;
                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "installBootStopDelay"), out tmpInt))
                        {
                            vCspec.installBootStopDelay = tmpInt;
                            vCspec.installBootStopDelaySpecified = true;
                        }
                    }   

                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.present").ToUpper() == "TRUE")
                    {
                        VAppIPAssignmentInfo ipAssign = new VAppIPAssignmentInfo();

                        // ipAssign is attached to vCspec before its fields are filled. Being a
                        // reference, the later assignments show through vCspec.ipAssignment.
                        vCspec.ipAssignment = ipAssign;


                        ipAssign.ipAllocationPolicy = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipAllocationPolicy");

                        ipAssign.ipProtocol = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.ipProtocol");

                        // The supported allocation schemes and the supported protocols are two
                        // separate string lists, each with its own present key and count.
                        if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.present").ToUpper() == "TRUE")
                        {
                            ii = 0;
                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme.count"), out ii);
                            if (ii > 0)
                            {
                                String[] value = new String[ii];
                                for (int i = 0; i < ii; i++)
                                    value[i] = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedAllocationScheme." + i.ToString());
                                ipAssign.supportedAllocationScheme = value;
                            }
                        }

                        if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.present").ToUpper() == "TRUE")
                        {
                            ii = 0;
                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol.count"), out ii);
                            if (ii > 0)
                            {
                                String[] value = new String[ii];
                                for (int i = 0; i < ii; i++)
                                    value[i] = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ipAssignment.supportedIpProtocol." + i.ToString());
                                ipAssign.supportedIpProtocol = value;
                            }
                        }
                    }

                    // The OVF environment transports form a plain string list under
                    // ovfEnvironmentTransport.N.
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.present").ToUpper() == "TRUE")
                    {
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport.count"), out ii);
                        if (ii > 0)
                        {
                            String[] value = new String[ii];
                            for (int i = 0; i < ii; i++)
                                value[i] = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfEnvironmentTransport." + i.ToString());
                            vCspec.ovfEnvironmentTransport = value;
                        }
                    }

                    // The count key is ovfSection.count, but the per-entry keys join the name and
                    // the index without a dot. Example: entry 0 reads ovfSection0.atEnvelopeLevel,
                    // ovfSection0.contents and ovfSection0.key.
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.present").ToUpper() == "TRUE")
                    {
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection.count"), out ii);
                        if (ii > 0)
                        {
                            VAppOvfSectionSpec[] ovfSectionSpec = new VAppOvfSectionSpec[ii];

                            for (int i = 0; i < ii; i++)
                            {
                                VAppOvfSectionSpec ovfSectionSpec2 = new VAppOvfSectionSpec();
                                ovfSectionSpec2.info = new VAppOvfSectionInfo();

                                // atEnvelopeLevel is always specified. key and its Specified flag
                                // are set only when the key parses.
                                ovfSectionSpec2.info.atEnvelopeLevel = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i.ToString() + ".atEnvelopeLevel").ToUpper() =="TRUE";
                                ovfSectionSpec2.info.atEnvelopeLevelSpecified = true;
                            
                                ovfSectionSpec2.info.contents = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i.ToString() + ".contents");

                                Int32 tmpInt = 0;
                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i.ToString() + ".key"), out tmpInt))
                                {
                                    ovfSectionSpec2.info.key = tmpInt;
                                    ovfSectionSpec2.info.keySpecified = true;
                                }

                                ovfSectionSpec2.info.@namespace = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i.ToString() + ".namespace");
                                ovfSectionSpec2.info.type = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "ovfSection" + i.ToString() + ".type");

                                // Each section is submitted with ArrayUpdateOperation.add. The
                                // product and property entries below are submitted the same way.
                                ovfSectionSpec2.operation = ArrayUpdateOperation.add;

                                ovfSectionSpec[i] = ovfSectionSpec2;
                            }
                            vCspec.ovfSection = ovfSectionSpec;
                        }
                    }


                    // Products use the same key form without a dot, so entry 2 reads product2.name
                    // and so on. key is set only when it parses, and all other members are copied
                    // unchecked.
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product.present").ToUpper() == "TRUE")
                    {
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product.count"), out ii);
                        if (ii > 0)
                        {
                            VAppProductSpec[] productSpec = new VAppProductSpec[ii];

                            for (int i = 0; i < ii; i++)
                            {
                                VAppProductSpec   productSpec2 = new VAppProductSpec();
                                productSpec2.info = new VAppProductInfo();

                                productSpec2.info.appUrl = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".appUrl");
                                productSpec2.info.classId = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".classId");
                                productSpec2.info.fullVersion = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".fullVersion");
                                productSpec2.info.instanceId = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".instanceId");

                                Int32 tmpInt = 0;
                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".key"), out tmpInt))
                                    productSpec2.info.key = tmpInt;

                                productSpec2.info.name = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".name");
                                productSpec2.info.productUrl = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".productUrl");
                                productSpec2.info.vendor = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".vendor");
                                productSpec2.info.vendorUrl = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".vendorUrl");
                                productSpec2.info.version = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "product" + i.ToString() + ".version");

                                productSpec2.operation = ArrayUpdateOperation.add;

                                productSpec[i] = productSpec2;
                            }

                            vCspec.product = productSpec;
                        }
                    }

                    // Properties use the key form property0.id, property0.value and so on.
                    // userConfigurable is always specified, and key is set only when it parses.
                    if (iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property.present").ToUpper() == "TRUE")
                    {
                        ii = 0;
                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property.count"), out ii);
                        if (ii > 0)
                        {
                            VAppPropertySpec[] propSpec = new VAppPropertySpec[ii];

                            for (int i = 0; i < ii; i++)
                            {
                                VAppPropertySpec propSpec2 = new VAppPropertySpec();
                                propSpec2.info = new VAppPropertyInfo();

                                propSpec2.info.category = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".category");
                                propSpec2.info.classId = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".classId");
                                propSpec2.info.defaultValue = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".defaultValue");
                                propSpec2.info.description = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".description");
                                propSpec2.info.id = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".id");
                                propSpec2.info.instanceId = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".instanceId");

                                Int32 tmpInt = 0;
                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".key"), out tmpInt))
                                    propSpec2.info.key = tmpInt;

                                propSpec2.info.label = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".label");
                                propSpec2.info.type = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".type");
                                propSpec2.info.typeReference = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".typeReference");

                                propSpec2.info.userConfigurable = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".userConfigurable").ToUpper() == "TRUE";
                                propSpec2.info.userConfigurableSpecified = true;

                                propSpec2.info.value = iniConf.IniReadValue("virtualMachineConfigInfo.vAppConfig", "property" + i.ToString() + ".value");

                                propSpec2.operation = ArrayUpdateOperation.add;

                                propSpec[i] = propSpec2;
                            }

                            vCspec.property = propSpec;
                        }
                    }

                    spec.vAppConfig = vCspec;
                }

                
                // Devices are numbered from 1 to count in sections named
                // virtualMachineConfigInfo.hardware.Device.N, unlike every list above, which
                // starts at 0. nDeviceValued will hold how many devices the second pass can store.
                // A missing or unparsable count leaves nDevice at 0, and no device is added.
                Int32 nDevice = 0, nDeviceValued=0;
                Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device", "count"), out nDevice);

                #region contatore delle device valorizzate
                // The first pass only sizes the deviceChange array. It counts the entries that are
                // not marked excluded and whose SpecificType does not yield a VirtualCdrom. The
                // second pass must apply the same two tests, or countVds would run past the end of
                // the array. Example: four devices, with Device.2 excluded and Device.3 a CD-ROM,
                // give nDeviceValued = 2.
                for (int i = 1; i <= nDevice; i++)
                {
                    String excluded = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "excluded");

                    // A SpecificType that getDevice does not recognise also passes this test and
                    // is counted. The second pass then abandons the whole spec when it reaches
                    // that device, so the extra slot never matters.
                    if (excluded.ToUpper() != "TRUE")
                        if (getDevice(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "SpecificType")) as VirtualCdrom == null)
                            nDeviceValued++;

                }
                #endregion

                // The array holds exactly the devices counted above. Each one is stored at index
                // countVds, in file order.
                VirtualDeviceConfigSpec[] vds = new VirtualDeviceConfigSpec[nDeviceValued];

                // countVds is the next free slot. It rises only when a device has been fully built
                // and stored.
                Int32 countVds = 0;
                for (int i = 1; i<=nDevice; i++)
                {
                    string excluded = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "excluded");
                    // Excluded devices are skipped here without any log line.
                    if (excluded.ToUpper() != "TRUE")
                    {
                        string SpecType = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "type");
                        string SpecificType = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "SpecificType");
                        // type is read into SpecType, but it is SpecificType that decides which
                        // device object getDevice returns to be filled and stored.
                        object device = getDevice(SpecificType);

                        // A CD-ROM fails this test and falls to the else branch at the end, which
                        // only logs it. It never takes an array slot, which matches the first
                        // pass.
                        if (device as VirtualCdrom == null)
                        {
                            if (device != null)
                            {
                                vds[countVds] = new VirtualDeviceConfigSpec();

                                // Every stored device is marked as an add operation, with
                                // operationSpecified set so that the operation is serialized.
                                vds[countVds].operation = VirtualDeviceConfigSpecOperation.add;
                                vds[countVds].operationSpecified = true;
                                
                                string connectable = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "connectable");
                                // The connect info is built only when the connectable key is TRUE.
                                // Its three booleans follow the boolean rule, and status is copied
                                // as read.
                                if (connectable.ToUpper() == "TRUE")
                                {
                                    VirtualDeviceConnectInfo conn = new VirtualDeviceConnectInfo();

                                    conn.allowGuestControl = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "connectable.allowGuestControl").ToUpper() == "TRUE";
                                    conn.connected = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "connectable.connected").ToUpper() == "TRUE";
                                    conn.startConnected = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "connectable.startConnected").ToUpper() == "TRUE";
                                    conn.status = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "connectable.status");

                                    ((VirtualDevice)device).connectable = conn;
                                }
                                
                                Int32 controllerKey = 0;
                                // controllerKey and its Specified flag are set only when the value
                                // parses. The unitNumber below follows the same rule.
                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "controllerKey"), out controllerKey))
                                {
                                    ((VirtualDevice)device).controllerKey = controllerKey;
                                    ((VirtualDevice)device).controllerKeySpecified = true;
                                }

                                // The label is always copied. The summary comes from
                                // deviceInfo.summary unless the device is a CD-ROM.
                                Description desc = new Description();
                                desc.label = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "deviceInfo.label");

                                if (device as VirtualCdrom != null)
                                    desc.summary = "";
                                else
                                    desc.summary = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "deviceInfo.summary");

                                ((VirtualDevice)device).deviceInfo = desc;

                                Int32 tmpKey = 0;
                                // key has no Specified flag here. If the value does not parse, the
                                // device keeps the key it already had.
                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "key"), out tmpKey))
                                    ((VirtualDevice)device).key = tmpKey;


                                // Slot info needs threshold 510 and slotInfo.present. A non-empty
                                // ehciPciSlotNumber selects the USB controller PCI slot type;
                                // otherwise a non-empty pciSlotNumber selects the plain PCI slot
                                // type; with neither, slotInfo stays unset.
                                if (version >= 510)
                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "slotInfo.present").ToUpper() == "TRUE")
                                    {
                                        object tmpVdsi = null;

                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "slotInfo.ehciPciSlotNumber") != "")
                                        {
                                            tmpVdsi = new VirtualUSBControllerPciBusSlotInfo();

                                            Int32 tmpInt = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "slotInfo.ehciPciSlotNumber"), out tmpInt))
                                            {
                                                ((VirtualUSBControllerPciBusSlotInfo)tmpVdsi).ehciPciSlotNumber = tmpInt;
                                                ((VirtualUSBControllerPciBusSlotInfo)tmpVdsi).ehciPciSlotNumberSpecified = true;
                                            }

                                            tmpInt = 0;
                                            // The USB slot object is used through its PCI slot
                                            // base type to set pciSlotNumber, so both numbers can
                                            // be filled on one object.
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "slotInfo.pciSlotNumber"), out tmpInt))
                                            {
                                                ((VirtualDevicePciBusSlotInfo)(VirtualUSBControllerPciBusSlotInfo)tmpVdsi).pciSlotNumber = tmpInt;
                                            }
                                        }
                                        else if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "slotInfo.pciSlotNumber") != "")
                                        {
                                            tmpVdsi = new VirtualDevicePciBusSlotInfo();

                                            Int32 tmpInt = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "slotInfo.pciSlotNumber"), out tmpInt))
                                            {
                                                ((VirtualDevicePciBusSlotInfo)tmpVdsi).pciSlotNumber = tmpInt;
                                            }
                                        }

                                        // The cast to VirtualDeviceBusSlotInfo works because both
                                        // slot types built above derive from it.
                                        if (tmpVdsi != null)
                                            ((VirtualDevice)device).slotInfo = (VirtualDeviceBusSlotInfo)tmpVdsi;
                                    }

                                Int32 unitNumber = 0;
                                // unitNumber and its Specified flag are set only when the value
                                // parses.
                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "unitNumber"), out unitNumber))
                                {
                                    ((VirtualDevice)device).unitNumber = unitNumber;
                                    ((VirtualDevice)device).unitNumberSpecified = true;
                                }

                                // Serial ports get one extra flag, yieldOnPoll, which follows the
                                // boolean rule.
                                if (device as VirtualSerialPort != null)
                                    ((VirtualSerialPort)device).yieldOnPoll = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSerialPort.yieldOnPoll").ToUpper() == "TRUE";

                                // connected is read for any VirtualUSB device. The family and
                                // speed lists and the product and vendor numbers need threshold
                                // 410.
                                if (device as VirtualUSB != null)
                                {
                                    ((VirtualUSB)device).connected = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.connected").ToUpper() == "TRUE";

                                    if (version >= 410)
                                    {
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.family.present").ToUpper() == "TRUE")
                                        {
                                            Int32 usbCount = 0;
                                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.family.count"), out usbCount);
                                            if (usbCount > 0)
                                            {
                                                String[] f = new String[usbCount];
                                                for (int ff = 0; ff < usbCount; ff++)
                                                     f[ff] = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.family." + ff.ToString());

                                                ((VirtualUSB)device).family = f;
                                            }
                                        }

                                        Int32 prod = 0;
                                        // prod is reused for vendor after being reset to 0. Each
                                        // number gets its Specified flag only when it parses.
                                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.product"), out prod))
                                        {
                                            ((VirtualUSB)device).product = prod;
                                            ((VirtualUSB)device).productSpecified = true;
                                        }

                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.speed.present").ToUpper() == "TRUE")
                                        {
                                            Int32 usbCount = 0;
                                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.speed.count"), out usbCount);
                                            if (usbCount > 0)
                                            {
                                                String[] f = new String[usbCount];
                                                for (int ff = 0; ff < usbCount; ff++)
                                                    f[ff] = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.speed." + ff.ToString());

                                                ((VirtualUSB)device).speed = f;
                                            }
                                        }

                                        prod = 0;
                                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSB.vendor"), out prod))
                                        {
                                            ((VirtualUSB)device).vendor = prod;
                                            ((VirtualUSB)device).vendorSpecified = true;
                                        }

                                    }
                                 }                           

 

                                // Every stored virtual disk is marked with a create file
                                // operation, so its disk file is created as part of applying the
                                // spec.
                                if (device as VirtualDisk != null)
                                {
                                    vds[countVds].fileOperation = VirtualDeviceConfigSpecFileOperation.create;
                                    vds[countVds].fileOperationSpecified = true;

                                    Int64 tmpInt64 = 0L;
                                    // capacityInKB is written unconditionally, so missing or
                                    // non-numeric text gives 0. From threshold 550,
                                    // capacityInBytes can be given as well, and it is specified
                                    // only when it parses.
                                    Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualDisk.capacityInKB"), out tmpInt64);
                                    ((VirtualDisk)device).capacityInKB = tmpInt64;

                                    if (version >= 550)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualDisk.capacityInBytes") != "")
                                        {
                                            tmpInt64 = 0L;
                                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualDisk.capacityInBytes"), out tmpInt64))
                                            {
                                                ((VirtualDisk)device).capacityInBytes = tmpInt64;
                                                ((VirtualDisk)device).capacityInBytesSpecified = true;
                                            }
                                        }


                                    // diskObjectId needs threshold 550 and non-empty text.
                                    if (version >= 550)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualDisk.diskObjectId") != "")
                                            ((VirtualDisk)device).diskObjectId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualDisk.diskObjectId");

                                    // The I/O filter list needs threshold 600. Its count key is
                                    // VirtualDisk.iofilter.count, and its elements are
                                    // VirtualDisk.iofilter.N.
                                    if (version >= 600)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.iofilter.present").ToUpper() == "TRUE")
                                        {
                                            Int32 iof = 0;
                                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.iofilter.count"), out iof);
                                            if (iof > 0)
                                            {
                                                String[] f = new String[iof];
                                                for (int ff = 0; ff < iof; ff++)
                                                    f[ff] = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.iofilter." + ff.ToString());

                                                ((VirtualDisk)device).iofilter = f;
                                            }
                                        }
                                        
                                    
                                    // Per-disk shares are read only below threshold 410. Their
                                    // level is matched against four literal strings, and shares is
                                    // set only when it parses.
                                    if (version < 410)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.shares.present").ToUpper() == "TRUE")
                                        {
                                            SharesInfo sh = new SharesInfo();

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.shares.level") == "custom")
                                                sh.level = SharesLevel.custom;

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.shares.level") == "high")
                                                sh.level = SharesLevel.high;

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.shares.level") == "low")
                                                sh.level = SharesLevel.low;

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.shares.level") == "normal")
                                                sh.level = SharesLevel.normal;

                                            Int32 tmpInt = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.shares.shares"), out tmpInt))
                                                sh.shares = tmpInt;

                                            ((VirtualDisk)device).shares = sh;
                                        }

                                    // The two nested ifs form a range: storage I/O allocation is
                                    // read only while the version is at least 410 and below 650.
                                    // Example: 600 enters the block, while 400 and 650 do not.
                                    if (version < 650)
                                        if (version >= 410)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.present").ToUpper() == "TRUE")
                                        {
                                            StorageIOAllocationInfo sioa = new StorageIOAllocationInfo();

                                            // limit is parsed as Int64 while reservation below is
                                            // parsed as Int32, and reservation also needs
                                            // threshold 550. Each is specified only when it
                                            // parses.
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.limit") != "")
                                            {
                                                Int64 tmpInt = 0;
                                                if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.limit"), out tmpInt))
                                                {
                                                    sioa.limit = tmpInt;
                                                    sioa.limitSpecified = true;
                                                }
                                             }

                                            if (version >= 550)
                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.reservation") != "")
                                                {
                                                    Int32 tmpInt = 0;
                                                    if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.reservation"), out tmpInt))
                                                    {
                                                        sioa.reservation = tmpInt;
                                                        sioa.reservationSpecified = true;
                                                    }
                                                }

                                            // The I/O shares use the same literal level matching
                                            // as the other share blocks, and are attached only
                                            // when their present key is TRUE.
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.shares.present").ToUpper() == "TRUE")
                                            {
                                                SharesInfo sio = new SharesInfo();

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.shares.level") == "custom")
                                                    sio.level = SharesLevel.custom;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.shares.level") == "high")
                                                    sio.level = SharesLevel.high;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.shares.level") == "low")
                                                    sio.level = SharesLevel.low;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.shares.level") == "normal")
                                                    sio.level = SharesLevel.normal;


                                                Int32 tmpInt = 0;
                                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.storageIOAllocation.shares.shares"), out tmpInt))
                                                    sio.shares = tmpInt;

                                                sioa.shares = sio;
                                            }

                                            ((VirtualDisk)device).storageIOAllocation = sioa;
                                        }

                                    
                                    // vDiskId needs threshold 650 and is attached only when its id
                                    // text is non-empty.
                                    if (version >= 650)
                                    {
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vDiskId.id") != "")
                                        {
                                            ID id = new ID();
                                            id.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vDiskId.id");

                                            ((VirtualDisk)device).vDiskId = id;
                                        }
                                    }

                                    // The flash cache settings need threshold 550 and their
                                    // present key. blockSizeInKB and reservationInMB are specified
                                    // only when they parse as Int64.
                                    if (version >= 550)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.present").ToUpper() == "TRUE")
                                        {
                                            VirtualDiskVFlashCacheConfigInfo vfc = new VirtualDiskVFlashCacheConfigInfo();

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.blockSizeInKB") != "")
                                            {
                                                Int64 tmpInt = 0;
                                                if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.blockSizeInKB"), out tmpInt))
                                                {
                                                    vfc.blockSizeInKB = tmpInt;
                                                    vfc.blockSizeInKBSpecified = true;
                                                }
                                            }

                                            // cacheMode is read only inside the
                                            // cacheConsistencyType check. It is therefore set only
                                            // when cacheConsistencyType is non-empty, and then
                                            // with no check of its own.
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheConsistencyType") != "")
                                            {
                                                vfc.cacheConsistencyType = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheConsistencyType");
                                                vfc.cacheMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.cacheMode");
                                            }

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.reservationInMB") != "")
                                            {
                                                Int64 tmpInt = 0;
                                                if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.reservationInMB"), out tmpInt))
                                                {
                                                    vfc.reservationInMB = tmpInt;
                                                    vfc.reservationInMBSpecified = true;
                                                }
                                            }

                                            // vFlashModule is copied only when non-empty, and the
                                            // cache info object is attached whether or not any of
                                            // its members were filled.
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.vFlashModule") != "")
                                                vfc.vFlashModule = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualDisk.vFlashCacheConfigInfo.vFlashModule");

                                            ((VirtualDisk)device).vFlashCacheConfigInfo = vfc;
                                        }

                                }


                                // Ethernet cards take addressType and macAddress only when
                                // non-empty. externalId, the resource allocation and
                                // uptCompatibilityEnabled need threshold 600.
                                if (device as VirtualEthernetCard != null)
                                {
                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.addressType") != "")
                                        ((VirtualEthernetCard)device).addressType = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.addressType");

                                    if (version >= 600)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.externalId") != "")
                                            ((VirtualEthernetCard)device).externalId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.externalId");

                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.macAddress") != "")
                                        ((VirtualEthernetCard)device).macAddress = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.macAddress");
 
                                    // In the card's resource allocation, limit parses as Int32 and
                                    // reservation as Int64. Each is specified only on a successful
                                    // parse, and the share is built only when share.present is
                                    // TRUE.
                                    if (version >= 600)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.present").ToUpper() == "TRUE")
                                        {
                                            VirtualEthernetCardResourceAllocation vecra = new VirtualEthernetCardResourceAllocation();

                                            Int32 tmpLimit = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.limit"), out tmpLimit))
                                            {
                                                vecra.limit = tmpLimit;
                                                vecra.limitSpecified = true;
                                            }

                                            Int64 tmpReservation = 0L;
                                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.reservation"), out tmpReservation))
                                            {
                                                vecra.reservation = tmpReservation;
                                                vecra.reservationSpecified = true;
                                            }

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.share.present").ToUpper() == "TRUE")
                                            {
                                                SharesInfo tmpShare = new SharesInfo();

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.share.level") == "custom")
                                                    tmpShare.level = SharesLevel.custom;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.share.level") == "high")
                                                    tmpShare.level = SharesLevel.high;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.share.level") == "low")
                                                    tmpShare.level = SharesLevel.low;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.share.level") == "normal")
                                                    tmpShare.level = SharesLevel.normal;

                                                Int32 shareShare = 0;
                                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.resourceAllocation.share.shares"), out shareShare))
                                                    tmpShare.shares = shareShare;

                                                vecra.share = tmpShare;
                                            }

                                            ((VirtualEthernetCard)device).resourceAllocation = vecra;
                                        }

                                    // wakeOnLanEnabled, just below, is read at every version,
                                    // while uptCompatibilityEnabled needs threshold 600.
                                    if (version >= 600)
                                        ((VirtualEthernetCard)device).uptCompatibilityEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.uptCompatibilityEnabled").ToUpper() == "TRUE";

                                    ((VirtualEthernetCard)device).wakeOnLanEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualEthernetCard.wakeOnLanEnabled").ToUpper() == "TRUE";

                                    // An SR-IOV card fills its own sriovBacking property from keys
                                    // prefixed VirtualSriovEthernetCard.sriovBacking. This is
                                    // separate from the generic backing path further down, which
                                    // reads backing.* keys when the backing object itself is an
                                    // SR-IOV backing.
                                    if (device as VirtualSriovEthernetCard != null)
                                    {
                                        ((VirtualSriovEthernetCard)device).allowGuestOSMtuChange = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.allowGuestOSMtuChange").ToUpper() == "TRUE";
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.present").ToUpper() == "TRUE")
                                        {
                                            VirtualSriovEthernetCardSriovBackingInfo vsec = new VirtualSriovEthernetCardSriovBackingInfo();
                                            
 
                                            // The physical function and virtual function backings
                                            // are each built only when their own present key is
                                            // TRUE. Both read the same set of members.
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.present").ToUpper() == "TRUE")
                                            {
                                                VirtualPCIPassthroughDeviceBackingInfo pfb = new VirtualPCIPassthroughDeviceBackingInfo();

                                                pfb.deviceId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceId");

                                                pfb.deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.deviceName");

                                                pfb.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.id");

                                                pfb.systemId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.systemId");

                                                pfb.useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.useAutoDetect").ToUpper() == "TRUE";
                                                pfb.useAutoDetectSpecified = true;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.vendorId") != "")
                                                {
                                                    Int16 tmpInt = 0;
                                                    // vendorId is a 16-bit field, so text outside -32768
                                                    // to 32767 fails to parse and leaves vendorId
                                                    // unchanged.
                                                    if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.physicalFunctionBacking.vendorId"), out tmpInt))
                                                        pfb.vendorId = tmpInt;
                                                }

                                                vsec.physicalFunctionBacking = pfb;
                                            }

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.present").ToUpper() == "TRUE")
                                            {
                                                VirtualPCIPassthroughDeviceBackingInfo vfb = new VirtualPCIPassthroughDeviceBackingInfo();

                                                vfb.deviceId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceId");

                                                vfb.deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.deviceName");

                                                vfb.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.id");

                                                vfb.systemId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.systemId");

                                                vfb.useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.useAutoDetect").ToUpper() == "TRUE";
                                                vfb.useAutoDetectSpecified = true;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.vendorId") != "")
                                                {
                                                    Int16 tmpInt = 0;
                                                    if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionBacking.vendorId"), out tmpInt))
                                                        vfb.vendorId = tmpInt;
                                                }

                                                vsec.virtualFunctionBacking = vfb;
                                            }

                                            // virtualFunctionIndex and its Specified flag are set
                                            // only when the index parses.
                                            Int32 tmpIndex = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualSriovEthernetCard.sriovBacking.virtualFunctionIndex"), out tmpIndex))
                                            {
                                                vsec.virtualFunctionIndex = tmpIndex;
                                                vsec.virtualFunctionIndexSpecified = true;
                                            }

                                            ((VirtualSriovEthernetCard)device).sriovBacking = vsec;
                                        }

                                    }

                                }

                                // Video cards always send enable3DSupport and useAutoDetect.
                                // graphicsMemorySizeInKB needs threshold 600, non-empty text and a
                                // successful parse.
                                if (device as VirtualMachineVideoCard != null)
                                {
                                    ((VirtualMachineVideoCard)device).enable3DSupport = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.enable3DSupport").ToUpper() == "TRUE";
                                    ((VirtualMachineVideoCard)device).enable3DSupportSpecified = true;

                                    if (version >= 600)
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.graphicsMemorySizeInKB") != "")
                                        {
                                            Int64 tmpInt = 0;
                                            if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.graphicsMemorySizeInKB"), out tmpInt))
                                            {
                                                ((VirtualMachineVideoCard)device).graphicsMemorySizeInKB = tmpInt;
                                                ((VirtualMachineVideoCard)device).graphicsMemorySizeInKBSpecified = true;
                                            }
                                        }

                                    // numDisplays is specified only when it parses. use3dRenderer,
                                    // just below, is a string copied unchecked from threshold 510.
                                    Int32 tmpInt2 = 0;
                                    if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.numDisplays"), out tmpInt2))
                                    {
                                        ((VirtualMachineVideoCard)device).numDisplays = tmpInt2;
                                        ((VirtualMachineVideoCard)device).numDisplaysSpecified = true;
                                    }

                                    if (version >= 510)
                                        ((VirtualMachineVideoCard)device).use3dRenderer = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.use3dRenderer");

                                    ((VirtualMachineVideoCard)device).useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.useAutoDetect").ToUpper() == "TRUE";
                                    ((VirtualMachineVideoCard)device).useAutoDetectSpecified = true;

                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.videoRamSizeInKB") != "")
                                    {
                                        Int64 tmpInt = 0;
                                        // Here the Specified flag depends only on the text being
                                        // non-empty. Example: '12x' fails to parse and is sent as
                                        // 0 with videoRamSizeInKBSpecified true.
                                        Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualMachineVideoCard.videoRamSizeInKB"), out tmpInt);
                                        ((VirtualMachineVideoCard)device).videoRamSizeInKB = tmpInt;
                                        ((VirtualMachineVideoCard)device).videoRamSizeInKBSpecified = true;
                                    }

                                }

                                // Controllers set busNumber only when it parses, with no Specified
                                // flag.
                                if (device as VirtualController != null)
                                {
                                    Int32 tmpInt = 0;
                                    if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "busNumber"), out tmpInt))
                                        ((VirtualController)device).busNumber = tmpInt;

                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualController.device.present").ToUpper() == "TRUE")
                                    {
                                        ii = 0;
                                        // The count key is VirtualController.device.Count, while
                                        // the element keys are device.0, device.1 and so on,
                                        // without the VirtualController prefix. An element that
                                        // fails to parse is stored as 0.
                                        Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualController.device.Count"), out ii);
                                        if (ii > 0)
                                        {
                                            Int32[] value = new Int32[ii];
                                            for (int j = 0; j < ii; j++)
                                            {
                                                tmpInt = 0;
                                                Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "device." + j.ToString()), out tmpInt);
                                                value[j] = tmpInt;
                                            }

                                            ((VirtualController)device).device = value;
                                        }
                                    }

                                    tmpInt = 0;

                                    string controllerType = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualController.type");
                                    // XHCI USB controllers send autoConnectDevices with its
                                    // Specified flag set.
                                    if (device as VirtualUSBXHCIController != null)
                                    {
                                        ((VirtualUSBXHCIController)device).autoConnectDevices = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSBXHCIController.autoConnectDevices").ToUpper() == "TRUE";
                                        ((VirtualUSBXHCIController)device).autoConnectDevicesSpecified = true;
                                    }

                                    // SCSI controllers always send hotAddRemove.
                                    // scsiCtlrUnitNumber is specified only when it is non-empty
                                    // and parses.
                                    if (device as VirtualSCSIController != null)
                                    {
                                        ((VirtualSCSIController)device).hotAddRemove = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualSCSIController.hotAddRemove").ToUpper() == "TRUE";
                                        ((VirtualSCSIController)device).hotAddRemoveSpecified = true;

                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualSCSIController.scsiCtlrUnitNumber") != "")
                                        {
                                            Int32 tmpCht = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualSCSIController.scsiCtlrUnitNumber"), out tmpCht))
                                            {
                                                ((VirtualSCSIController)device).scsiCtlrUnitNumber = tmpCht;
                                                ((VirtualSCSIController)device).scsiCtlrUnitNumberSpecified = true;
                                            }
                                        }

                                        // sharedBus starts as noSharing, and only the exact texts
                                        // physicalSharing or virtualSharing change it. Any other
                                        // value, including a missing key, sends noSharing.
                                        VirtualSCSISharing tmpVss = VirtualSCSISharing.noSharing;
                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualSCSIController.sharedBus") == "noSharing")
                                            tmpVss = VirtualSCSISharing.noSharing;

                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualSCSIController.sharedBus") == "physicalSharing")
                                            tmpVss = VirtualSCSISharing.physicalSharing;

                                        if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "virtualSCSIController.sharedBus") == "virtualSharing")
                                            tmpVss = VirtualSCSISharing.virtualSharing;

                                        (device as VirtualSCSIController).sharedBus= tmpVss;

                                    }


                                    // Plain USB controllers always send autoConnectDevices and
                                    // ehciEnabled with their Specified flags set.
                                    if (device as VirtualUSBController != null)
                                    {
                                        ((VirtualUSBController)device).autoConnectDevices = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSBController.autoConnectDevices").ToUpper() == "TRUE";
                                        ((VirtualUSBController)device).autoConnectDevicesSpecified = true;

                                        ((VirtualUSBController)device).ehciEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "VirtualUSBController.ehciEnabled").ToUpper() == "TRUE";
                                        ((VirtualUSBController)device).ehciEnabledSpecified = true;
                                    }
                                }

                                // specificbacking names the backing class. When it is empty this
                                // step assigns no backing, and the device is stored as getDevice
                                // built it.
                                string specificBacking = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "specificbacking");

                                if (specificBacking != "")
                                {
                                    object backInfo = getBackingInfo(specificBacking);
                                    
                                    // A null here means getBackingInfo did not recognise the name,
                                    // which leads to the error branch that abandons the whole
                                    // spec.
                                    if (backInfo != null)
                                    {
                                        // The type checks below are separate ifs rather than
                                        // else-ifs. A backing object passes through every block
                                        // whose type it is or derives from, and a subclass block
                                        // adds its own members on top of those set by the
                                        // base-type block.
                                        if (backInfo as VirtualDeviceDeviceBackingInfo != null)
                                        {
                                            ((VirtualDeviceDeviceBackingInfo)backInfo).deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deviceName");
                                            ((VirtualDeviceDeviceBackingInfo)backInfo).useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.useAutoDetect").ToUpper() == "TRUE";
                                            ((VirtualDeviceDeviceBackingInfo)backInfo).useAutoDetectSpecified = true;
                                            
                                            // exclusive applies only to CD-ROM passthrough
                                            // backings. It is read with the boolean rule and has
                                            // no Specified flag.
                                            if (backInfo as VirtualCdromPassthroughBackingInfo != null)
                                                ((VirtualCdromPassthroughBackingInfo)backInfo).exclusive = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.exclusive").ToUpper() == "TRUE";

                                            // Version-2 raw disk backings copy changeId,
                                            // descriptorFileName and uuid without checks, and
                                            // sharing from threshold 600.
                                            if (backInfo as VirtualDiskRawDiskVer2BackingInfo != null)
                                            {
                                                ((VirtualDiskRawDiskVer2BackingInfo)backInfo).changeId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.changeId");
                                                ((VirtualDiskRawDiskVer2BackingInfo)backInfo).descriptorFileName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.descriptorFileName");

                                                if (version >= 600)
                                                    ((VirtualDiskRawDiskVer2BackingInfo)backInfo).sharing = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.sharing");

                                                ((VirtualDiskRawDiskVer2BackingInfo)backInfo).uuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.uuid");

                                                // The partitioned subclass also reads a partition
                                                // number list, where an entry that fails to parse is
                                                // stored as 0.
                                                if (backInfo as VirtualDiskPartitionedRawDiskVer2BackingInfo != null)
                                                {
                                                    Int32 numPar = 0;
                                                    Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.partition.count"), out numPar);
                                                    if (numPar > 0)
                                                    {
                                                        Int32[] tmpPar = new Int32[numPar];
                                                        for (int j = 0; j < numPar; j++)
                                                        {
                                                            Int32 tmpPar1 = 0;
                                                            Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.partition." + j.ToString()), out tmpPar1);
                                                            tmpPar[j] = tmpPar1;
                                                        }
                                                        ((VirtualDiskPartitionedRawDiskVer2BackingInfo)backInfo).partition = tmpPar;
                                                    }

                                                }
                                            }

                                            // inPassthroughMode is read only below threshold 400,
                                            // and only for network backings that also passed the
                                            // device backing check above.
                                            if ((backInfo as VirtualEthernetCardNetworkBackingInfo != null) && (version < 400))
                                                ((VirtualEthernetCardNetworkBackingInfo)backInfo).inPassthroughMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.inPassthroughMode").ToUpper() == "TRUE";

                                            // PCI passthrough backings copy their identifiers as
                                            // text. vendorId is set only when it fits the Int16
                                            // range.
                                            if (backInfo as VirtualPCIPassthroughDeviceBackingInfo != null)
                                            {
                                                ((VirtualPCIPassthroughDeviceBackingInfo)backInfo).deviceId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deviceId");
                                                ((VirtualPCIPassthroughDeviceBackingInfo)backInfo).id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.id");
                                                ((VirtualPCIPassthroughDeviceBackingInfo)backInfo).systemId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.systemId");

                                                Int16 tmpInt = 0;
                                                if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.vendorId"), out tmpInt))
                                                    ((VirtualPCIPassthroughDeviceBackingInfo)backInfo).vendorId = tmpInt;
                                            }

                                            // The pointing-device and remote-host USB backings
                                            // each take one extra string, copied unchecked.
                                            if (backInfo as VirtualPointingDeviceDeviceBackingInfo != null)
                                                ((VirtualPointingDeviceDeviceBackingInfo)backInfo).hostPointingDevice = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.hostPointingDevice");

                                            if (backInfo as VirtualUSBRemoteHostBackingInfo != null)
                                                ((VirtualUSBRemoteHostBackingInfo)backInfo).hostname = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.hostname");


                                        }

                                        // For every file-backed device, fileName comes from the
                                        // INI, and datastore is set to the datastoreMoRef
                                        // argument, whatever the INI says. All such files
                                        // therefore resolve against that one datastore.
                                        if (backInfo as VirtualDeviceFileBackingInfo != null)
                                        {
                                            // backingObjectId needs threshold 550 and non-empty
                                            // text.
                                            if (version >= 550)
                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.backingObjectId") != "")
                                                    ((VirtualDeviceFileBackingInfo)backInfo).backingObjectId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.backingObjectId");

                                            ((VirtualDeviceFileBackingInfo)backInfo).fileName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.fileName");
                                            ((VirtualDeviceFileBackingInfo)backInfo).datastore = datastoreMoRef;

                                            // For an ISO backing, both values just set are cleared
                                            // again, so the CD image is sent with neither file
                                            // name nor datastore.
                                            if (backInfo as VirtualCdromIsoBackingInfo != null)
                                            {
                                                ((VirtualDeviceFileBackingInfo)backInfo).fileName = null;
                                                ((VirtualDeviceFileBackingInfo)backInfo).datastore = null;
                                            }

                                            // Every disk backing below clears parent, so no parent
                                            // disk chain is sent with the spec.
                                            if (backInfo as VirtualDiskFlatVer1BackingInfo != null)
                                            {
                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).parent = null;

                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).contentId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId");

                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).diskMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.diskMode");
                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).split = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.split").ToUpper() == "TRUE";
                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).splitSpecified = true;

                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).writeThrough = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.writeThrough").ToUpper() == "TRUE";
                                                ((VirtualDiskFlatVer1BackingInfo)backInfo).writeThroughSpecified = true;
                                            }

                                            // Flat version-2 disks copy contentId and uuid only
                                            // when non-empty. deltaDiskFormat and digestEnabled
                                            // need threshold 500, deltaGrainSize needs 510, and
                                            // deltaDiskFormatVariant and sharing need 600. The
                                            // remaining booleans are always specified.
                                            if (backInfo as VirtualDiskFlatVer2BackingInfo != null)
                                            {
                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).parent = null;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId") != "")
                                                    ((VirtualDiskFlatVer2BackingInfo)backInfo).contentId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId");

                                                if (version >= 500)
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaDiskFormat") != "")
                                                        ((VirtualDiskFlatVer2BackingInfo)backInfo).deltaDiskFormat = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaDiskFormat");

                                                if (version >= 600)
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaDiskFormatVariant") != "")
                                                        ((VirtualDiskFlatVer2BackingInfo)backInfo).deltaDiskFormatVariant = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaDiskFormatVariant");

                                                // deltaGrainSize and its Specified flag are set only
                                                // when the text is non-empty and parses as Int32.
                                                if (version >= 510)
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaGrainSize") != "")
                                                    {
                                                        Int32 tmpInt = 0;
                                                        if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaGrainSize"), out tmpInt))
                                                        {
                                                            ((VirtualDiskFlatVer2BackingInfo)backInfo).deltaGrainSize = tmpInt;
                                                            ((VirtualDiskFlatVer2BackingInfo)backInfo).deltaGrainSizeSpecified = true;
                                                        }
                                                    }

                                                if (version >= 500)
                                                {
                                                    ((VirtualDiskFlatVer2BackingInfo)backInfo).digestEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.digestEnabled").ToUpper() == "TRUE";
                                                    ((VirtualDiskFlatVer2BackingInfo)backInfo).digestEnabledSpecified = true;
                                                }

                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).diskMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.diskMode");
                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).eagerlyScrub = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.eagerlyScrub").ToUpper() == "TRUE";
                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).eagerlyScrubSpecified = true;

                                                // The encryption key needs threshold 650 and
                                                // backing.keyId.present. The key id and the provider
                                                // id are copied without checks.
                                                if (version >= 650)
                                                {
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.present").ToUpper() == "TRUE")
                                                    {
                                                        CryptoKeyId vmwCry = new CryptoKeyId();
                                                        vmwCry.keyId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.keyId");
                                                        KeyProviderId vmwKpi = new KeyProviderId();
                                                        vmwKpi.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.providerId.id");

                                                        vmwCry.providerId = vmwKpi;
                                                        ((VirtualDiskFlatVer2BackingInfo)backInfo).keyId = vmwCry;
                                                    }
                                                }

                                                if (version >= 600)
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.sharing") != "")
                                                        ((VirtualDiskFlatVer2BackingInfo)backInfo).sharing = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.sharing");

                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).split = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.split").ToUpper() == "TRUE";
                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).splitSpecified = true;

                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).thinProvisioned = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.thinProvisioned").ToUpper() == "TRUE";
                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).thinProvisionedSpecified = true;

                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).writeThrough = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.writeThrough").ToUpper() == "TRUE";
                                                ((VirtualDiskFlatVer2BackingInfo)backInfo).writeThroughSpecified = true;

                                                if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.uuid") != "")
                                                    ((VirtualDiskFlatVer2BackingInfo)backInfo).uuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.uuid");

                                            }

                                            // Raw disk mapping backings copy all their strings
                                            // unchecked. Only sharing depends on the version,
                                            // needing threshold 600.
                                            if (backInfo as VirtualDiskRawDiskMappingVer1BackingInfo != null)
                                            {
                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).parent = null;
                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).compatibilityMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.compatibilityMode");
                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).contentId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId");
                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deviceName");
                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).diskMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.diskMode");
                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).lunUuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.lunUuid");

                                                if (version >= 600)
                                                    ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).sharing = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.sharing");

                                                ((VirtualDiskRawDiskMappingVer1BackingInfo)backInfo).uuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.uuid");
                                            }

                                            // Space-efficient sparse backings copy their strings
                                            // unchecked and always specify digestEnabled and
                                            // writeThrough. grainSize is specified only when it
                                            // parses, and the key needs threshold 650.
                                            if (backInfo as VirtualDiskSeSparseBackingInfo != null)
                                            {
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).parent = null;
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).contentId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId");
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).deltaDiskFormat = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deltaDiskFormat");
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).digestEnabled = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.digestEnabled").ToUpper() == "TRUE";
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).digestEnabledSpecified = true;
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).diskMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.diskMode");

                                                Int32 tmpInt = 0;
                                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.grainSize"), out tmpInt))
                                                {
                                                    ((VirtualDiskSeSparseBackingInfo)backInfo).grainSize = tmpInt;
                                                    ((VirtualDiskSeSparseBackingInfo)backInfo).grainSizeSpecified = true;
                                                }

                                                if (version >= 650)
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.present").ToUpper() == "TRUE")
                                                    {
                                                        CryptoKeyId vmwCry = new CryptoKeyId();
                                                        vmwCry.keyId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.keyId");
                                                        KeyProviderId vmwKpi = new KeyProviderId();
                                                        vmwKpi.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.providerId.id");

                                                        vmwCry.providerId = vmwKpi;
                                                        ((VirtualDiskSeSparseBackingInfo)backInfo).keyId = vmwCry;
                                                    }

                                                ((VirtualDiskSeSparseBackingInfo)backInfo).uuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.uuid");
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).writeThrough = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.writeThrough").ToUpper() == "TRUE";
                                                ((VirtualDiskSeSparseBackingInfo)backInfo).writeThroughSpecified = true;
                                            }

                                            // Version-1 sparse backings set spaceUsedInKB only
                                            // when it parses. split and writeThrough are always
                                            // specified.
                                            if (backInfo as VirtualDiskSparseVer1BackingInfo != null)
                                            {
                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).parent = null;
                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).contentId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId");
                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).diskMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.diskMode");
                                                
                                                Int64 tmpInt = 0;
                                                if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.spaceUsedInKB"), out tmpInt))
                                                {
                                                    ((VirtualDiskSparseVer1BackingInfo)backInfo).spaceUsedInKB = tmpInt;
                                                    ((VirtualDiskSparseVer1BackingInfo)backInfo).spaceUsedInKBSpecified = true;
                                                }

                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).split = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.split").ToUpper() == "TRUE";
                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).splitSpecified = true;

                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).writeThrough = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.writeThrough").ToUpper() == "TRUE";
                                                ((VirtualDiskSparseVer1BackingInfo)backInfo).writeThroughSpecified = true;
                                            }

                                            // Version-2 sparse backings match version 1, plus an
                                            // optional encryption key from threshold 650 and a
                                            // uuid copied unchecked.
                                            if (backInfo as VirtualDiskSparseVer2BackingInfo != null)
                                            {
                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).parent = null;
                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).contentId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.contentId");
                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).diskMode = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.diskMode");
                                                
                                                if (version >= 650)
                                                    if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.present").ToUpper() == "TRUE")
                                                    {
                                                        CryptoKeyId vmwCry = new CryptoKeyId();
                                                        vmwCry.keyId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.keyId");
                                                        KeyProviderId vmwKpi = new KeyProviderId();
                                                        vmwKpi.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.keyId.providerId.id");

                                                        vmwCry.providerId = vmwKpi;
                                                        ((VirtualDiskSparseVer2BackingInfo)backInfo).keyId = vmwCry;
                                                    }

                                                Int64 tmpInt = 0;
                                                if (Int64.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.spaceUsedInKB"), out tmpInt))
                                                {
                                                    ((VirtualDiskSparseVer2BackingInfo)backInfo).spaceUsedInKB = tmpInt;
                                                    ((VirtualDiskSparseVer2BackingInfo)backInfo).spaceUsedInKBSpecified = true;
                                                }

                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).split = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.split").ToUpper() == "TRUE";
                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).splitSpecified = true;


                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).uuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.uuid");
                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).writeThrough = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.writeThrough").ToUpper() == "TRUE";
                                                ((VirtualDiskSparseVer2BackingInfo)backInfo).writeThroughSpecified = true;
                                            }
                                        }

                                        // Pipe backings take pipeName. Serial-port pipes also take
                                        // endpoint and noRxLoss, and noRxLoss has no Specified
                                        // flag.
                                        if (backInfo as VirtualDevicePipeBackingInfo != null)
                                        {
                                            (backInfo as VirtualDevicePipeBackingInfo).pipeName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.pipeName");

                                            if (backInfo as VirtualSerialPortPipeBackingInfo != null)
                                            {
                                                ((VirtualSerialPortPipeBackingInfo)backInfo).endpoint = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.endpoint");
                                                ((VirtualSerialPortPipeBackingInfo)backInfo).noRxLoss = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.noRxLoss").ToUpper() == "TRUE";
                                            }
                                        }

                                        // Remote device backings always specify useAutoDetect. The
                                        // CD-ROM and USB subclasses each add one member.
                                        if (backInfo as VirtualDeviceRemoteDeviceBackingInfo != null)
                                        {
                                            ((VirtualDeviceRemoteDeviceBackingInfo)backInfo).deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.deviceName");
                                            ((VirtualDeviceRemoteDeviceBackingInfo)backInfo).useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.useAutoDetect").ToUpper() == "TRUE";
                                            ((VirtualDeviceRemoteDeviceBackingInfo)backInfo).useAutoDetectSpecified = true;


                                            if (backInfo as VirtualCdromRemotePassthroughBackingInfo != null)
                                                ((VirtualCdromRemotePassthroughBackingInfo)backInfo).exclusive = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.exclusive").ToUpper() == "TRUE";

                                            if (backInfo as VirtualUSBRemoteClientBackingInfo != null)
                                                ((VirtualUSBRemoteClientBackingInfo)backInfo).hostname = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.hostname");

                                        }

                                        // URI backings copy direction, proxyURI and serviceURI
                                        // without checks.
                                        if (backInfo as VirtualDeviceURIBackingInfo != null)
                                        {
                                            ((VirtualDeviceURIBackingInfo)backInfo).direction = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.direction");
                                            ((VirtualDeviceURIBackingInfo)backInfo).proxyURI = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.proxyURI");
                                            ((VirtualDeviceURIBackingInfo)backInfo).serviceURI = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.serviceURI");
                                        }

                                        // A distributed port connection is attached only when
                                        // backing.port.present is TRUE. connectionCookie is
                                        // specified only when it parses, and the three key strings
                                        // are copied unchecked.
                                        if (backInfo as VirtualEthernetCardDistributedVirtualPortBackingInfo != null)
                                        {
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.port.present").ToUpper() == "TRUE")
                                            {
                                                DistributedVirtualSwitchPortConnection tmpDist = new DistributedVirtualSwitchPortConnection();
     
                                                Int32 tmpInt = 0;
                                                if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.port.connectionCookie"), out tmpInt))
                                                {
                                                    tmpDist.connectionCookie = tmpInt;
                                                    tmpDist.connectionCookieSpecified = true;
                                                }
                                                tmpDist.portgroupKey = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.port.portgroupKey");
                                                tmpDist.portKey  = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.port.portKey");
                                                tmpDist.switchUuid = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.port.switchUuid");

                                                ((VirtualEthernetCardDistributedVirtualPortBackingInfo)backInfo).port = tmpDist;
                                            }
                                        }

                                        // Opaque network backings copy their id and type strings
                                        // without checks.
                                        if (backInfo as VirtualEthernetCardOpaqueNetworkBackingInfo != null)
                                        {
                                            ((VirtualEthernetCardOpaqueNetworkBackingInfo)backInfo).opaqueNetworkId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.opaqueNetworkId");
                                            ((VirtualEthernetCardOpaqueNetworkBackingInfo)backInfo).opaqueNetworkType = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.opaqueNetworkType");
                                        }

                                        if ((backInfo as VirtualPCIPassthroughPluginBackingInfo != null) && (backInfo as VirtualPCIPassthroughVmiopBackingInfo != null))
                                            ((VirtualPCIPassthroughVmiopBackingInfo)backInfo).vgpu = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.vgpu");

                                        // When the backing object is an SR-IOV backing, the same
                                        // members as in the card-level block are filled, but from
                                        // backing.* keys.
                                        if (backInfo as VirtualSriovEthernetCardSriovBackingInfo != null)
                                        {
                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.present").ToUpper() == "TRUE")
                                            {
                                                VirtualPCIPassthroughDeviceBackingInfo tmpMod = new VirtualPCIPassthroughDeviceBackingInfo();

                                                tmpMod.deviceId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.deviceId");
                                                tmpMod.deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.deviceName");
                                                tmpMod.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.id");
                                                tmpMod.systemId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.systemId");
                                                tmpMod.useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.useAutoDetect").ToUpper() == "TRUE";
                                                tmpMod.useAutoDetectSpecified = true ;

                                                Int16 tmpInt = 0;
                                                if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.physicalFunctionBacking.vendorId"), out tmpInt))
                                                    tmpMod.vendorId = tmpInt;

                                                ((VirtualSriovEthernetCardSriovBackingInfo)backInfo).physicalFunctionBacking = tmpMod;
                                            }

                                            if (iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.present").ToUpper() == "TRUE")
                                            {
                                                VirtualPCIPassthroughDeviceBackingInfo tmpMod = new VirtualPCIPassthroughDeviceBackingInfo();

                                                tmpMod.deviceId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.deviceId");
                                                tmpMod.deviceName = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.deviceName");
                                                tmpMod.id = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.id");
                                                tmpMod.systemId = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.systemId");
                                                tmpMod.useAutoDetect = iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.useAutoDetect").ToUpper() == "TRUE";
                                                tmpMod.useAutoDetectSpecified = true;

                                                Int16 tmpInt = 0;
                                                if (Int16.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionBacking.vendorId"), out tmpInt))
                                                    tmpMod.vendorId = tmpInt;

                                                ((VirtualSriovEthernetCardSriovBackingInfo)backInfo).virtualFunctionBacking = tmpMod;
                                            }

                                            // virtualFunctionIndex is specified only when it
                                            // parses.
                                            Int32 tmpIndex = 0;
                                            if (Int32.TryParse(iniConf.IniReadValue("virtualMachineConfigInfo.hardware.Device." + i.ToString(), "backing.virtualFunctionIndex"), out tmpIndex))
                                            {
                                                ((VirtualSriovEthernetCardSriovBackingInfo)backInfo).virtualFunctionIndex = tmpIndex;
                                                ((VirtualSriovEthernetCardSriovBackingInfo)backInfo).virtualFunctionIndexSpecified = true;
                                            }
                                        }

                                        // device is known to be non-null here. If it is not a
                                        // VirtualDevice, the member access on the next line
                                        // throws, and the catch returns null.
                                        VirtualDevice tmpDev = (device as VirtualDevice);
                                        // The cast throws InvalidCastException if getBackingInfo
                                        // returned an object that is not a
                                        // VirtualDeviceBackingInfo, and the catch turns that into
                                        // a null result.
                                        tmpDev.backing = (VirtualDeviceBackingInfo) backInfo;
                                    }
                                    else
                                    {
                                        // An unrecognised backing name abandons the whole read.
                                        // The message is written both as a log line and as an
                                        // error tagged RVMCONF, and null is returned, discarding
                                        // every device already stored.
                                        GlobalVar.LogController.WriteLog("Error reading Virtual Machine configuration: Device " + SpecificType + " unknow BakingInfo (" + specificBacking + ")");
                                        GlobalVar.LogController.WriteError("RVMCONF", "Error reading Virtual Machine configuration: Device " + SpecificType + " unknow BakingInfo (" + specificBacking + ")", "");

                                        return null;
                                    }
                                }

                                // The filled device goes into the spec entry created for it at the
                                // top of this iteration.
                                vds[countVds].device = (VirtualDevice) device;
                                

                                // countVds rises only after a device is fully stored. In the end
                                // it equals nDeviceValued, because every counted device is either
                                // stored or ends the method.
                                countVds++;

                            }
                            else
                            {
                                // A SpecificType that getDevice does not recognise is logged in
                                // the same two ways and also abandons the spec.
                                GlobalVar.LogController.WriteLog("Error reading Virtual Machine configuration: Device " + SpecificType + " unknow");
                                GlobalVar.LogController.WriteError("RVMCONF","Error reading Virtual Machine configuration: Device " + SpecificType + " unknow", "");

                                return null;
                            }
                        }
                        else
                        {
                            // Only CD-ROM devices reach this branch. They are logged and left out
                            // of deviceChange, matching the first pass, which did not count them.
                            GlobalVar.LogController.WriteLog("Escluded device" + SpecificType);
                        }
                    }
                }

                // deviceChange gets the array even when it has no elements, for example when every
                // device was excluded or was a CD-ROM.
                if (spec != null)
                    spec.deviceChange = vds;

            }
            catch (System.Exception e)
            {
                // Any exception thrown in the try is logged with its message, in the same two ways
                // as the other errors. The caller sees only the null result and not the exception.
                GlobalVar.LogController.WriteLog("Error reading Virtual Machine configuration:" + e.Message);
                GlobalVar.LogController.WriteError("RVMCONF", "Error reading Virtual Machine configuration:" + e.Message, "");
                return null;
            }
            
            // Reached only when every section and every device was read without abandoning the
            // spec.
            return spec;
        }
    }
}
