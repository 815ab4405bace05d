// Stand-in for the vSphere vim25 web-service data types that ZenneTo uses: only the types and members its code uses,
// written from the callers (their names, and their types where the callers show them; "dynamic" where the callers
// only pass a value on). The host behind them is the VimService stand-in (VimService.cs).
using System;

namespace ZenneTo
{
    public enum ArrayUpdateOperation { add }
    public enum LatencySensitivitySensitivityLevel { custom, high, low, medium, normal }
    public enum ManagedEntityStatus { gray, green, red, yellow }
    public enum ObjectUpdateKind { enter, leave, modify }
    public enum PropertyChangeOp { remove }
    public enum SharesLevel { custom, high, low, normal }
    public enum TaskInfoState { error, queued, running, success }
    public enum VirtualDeviceConfigSpecFileOperation { create }
    public enum VirtualDeviceConfigSpecOperation { add }
    public enum VirtualMachinePowerState { poweredOff }
    public enum VirtualSCSISharing { noSharing, physicalSharing, virtualSharing }
    public class AboutInfo
    {
        public string fullName;
        public string version;
        public string licenseProductName;
        public string licenseProductVersion;
        public string apiVersion;
        public string apiType;
        public string productLineId;
        public string osType;
        public string vendor;
        public string build;
        public string name;
        public dynamic localeBuild;
        public dynamic localeVersion;
    }
    public class ComputeResourceSummary
    {
        public int numHosts;
        public int totalCpu;
        public int numCpuCores;
        public int numCpuThreads;
        public int totalMemory;
        public dynamic overallStatus;
    }
    public class CryptoKeyId
    {
        public string keyId;
        public dynamic providerId;
    }
    public class DatastoreHostMount
    {
        public dynamic mountInfo;
        public dynamic key;
    }
    public class DatastoreInfo
    {
        public long freeSpace;
        public dynamic url;
        public string name;
    }
    public class DatastoreSummary
    {
        public bool accessible;
        public string name;
        public string type;
        public long capacity;
        public long freeSpace;
        public ManagedObjectReference datastore;
        public string url;
    }
    public class Description
    {
        public dynamic label;
        public string summary;
    }
    public class DiskChangeExtent
    {
        public long start;
        public long length;
    }
    public class DiskChangeInfo
    {
        public long length;
        public DiskChangeExtent[] changedArea;
        public long startOffset;
    }
    public class DistributedVirtualSwitchPortConnection
    {
        public dynamic connectionCookie;
        public bool connectionCookieSpecified;
        public dynamic portgroupKey;
        public dynamic portKey;
        public dynamic switchUuid;
    }
    public class DynamicProperty
    {
        public string name;
        public object val;
    }
    public class FaultToleranceConfigInfo
    {
        public dynamic configPaths;
        public dynamic instanceUuids;
        public dynamic role;
        public bool orphaned;
        public bool orphanedSpecified;
    }
    public class FileInfo
    {
        public string path;
        public long fileSize;
    }
    public class FileQueryFlags
    {
        public bool fileType;
        public bool fileOwner;
        public bool fileOwnerSpecified;
        public bool fileSize;
    }
    public class FolderFileInfo : FileInfo
    {
    }
    public class GuestFileAttributes
    {
        public dynamic modificationTime;
        public dynamic accessTime;
    }
    public class GuestInfo
    {
        public string toolsVersion;
    }
    public class GuestPosixFileAttributes : GuestFileAttributes
    {
    }
    public class GuestProgramSpec
    {
        public dynamic programPath;
        public dynamic arguments;
    }
    public class HostConfigInfo
    {
        public HostNetworkInfo network;
        public dynamic service;
        public AboutInfo product;
    }
    public class HostConfigManager
    {
        public dynamic networkSystem;
    }
    public class HostConfigSummary
    {
        public AboutInfo product;
        public string name;
    }
    public class HostCpuIdInfo
    {
        public dynamic eax;
        public dynamic ebx;
        public dynamic ecx;
        public dynamic edx;
        public int level;
        public dynamic vendor;
    }
    public class HostDatastoreBrowserSearchResults
    {
        public FileInfo[] file;
        public string folderPath;
    }
    public class HostDatastoreBrowserSearchSpec
    {
        public FileQueryFlags details;
        public bool sortFoldersFirst;
        public bool sortFoldersFirstSpecified;
    }
    public class HostHardwareSummary
    {
        public dynamic cpuModel;
        public long cpuMhz;
        public long memorySize;
        public dynamic vendor;
    }
    public class HostIpConfig
    {
        public dynamic ipAddress;
    }
    public class HostListSummary
    {
        public dynamic hardware;
        public dynamic overallStatus;
        public dynamic runtime;
        public HostConfigSummary config;
    }
    public class HostMountInfo
    {
        public bool accessible;
    }
    public class HostNetworkInfo
    {
        public HostVirtualNic[] consoleVnic;
        public HostVirtualNic[] vnic;
    }
    public class HostRuntimeInfo
    {
        public dynamic powerState;
        public dynamic connectionState;
    }
    public class HostService
    {
        public dynamic key;
        public bool running;
    }
    public class HostServiceInfo
    {
        public HostService[] service;
    }
    public class HostVirtualNic
    {
        public HostVirtualNicSpec spec;
    }
    public class HostVirtualNicSpec
    {
        public HostIpConfig ip;
    }
    public class ID
    {
        public string id;
    }
    public class KeyProviderId
    {
        public string id;
    }
    public class LatencySensitivity
    {
        public LatencySensitivitySensitivityLevel level;
        public dynamic sensitivity;
        public bool sensitivitySpecified;
    }
    public class LocalizedMethodFault
    {
        public object fault;
        public string localizedMessage;
    }
    public class ManagedByInfo
    {
        public string extensionKey;
        public string type;
    }
    public class ManagedObjectReference
    {
        public string type;
        public string Value;
    }
    public class NamePasswordAuthentication
    {
        public dynamic password;
        public dynamic interactiveSession;
        public dynamic username;
    }
    public class ObjectContent
    {
        public DynamicProperty[] propSet;
        public ManagedObjectReference obj;
    }
    public class ObjectSpec
    {
        public ManagedObjectReference obj;
        public bool skip;
        public SelectionSpec[] selectSet;
    }
    public class ObjectUpdate
    {
        public dynamic changeSet;
        public dynamic kind;
    }
    public class OptionValue
    {
        public dynamic key;
        public dynamic value;
    }
    public class ParaVirtualSCSIController
    {
    }
    public class PropertyChange
    {
        public string name;
        public dynamic op;
        public dynamic val;
    }
    public class PropertyFilterSpec
    {
        public PropertySpec[] propSet;
        public ObjectSpec[] objectSet;
    }
    public class PropertyFilterUpdate
    {
        public dynamic objectSet;
    }
    public class PropertySpec
    {
        public string type;
        public string[] pathSet;
        public bool all;
        public bool allSpecified;
    }
    public class ReplicationConfigSpec
    {
        public string destination;
        public dynamic disk;
        public dynamic generation;
        public bool netCompressionEnabled;
        public bool netCompressionEnabledSpecified;
        public bool oppUpdatesEnabled;
        public bool paused;
        public dynamic port;
        public bool quiesceGuestEnabled;
        public dynamic rpo;
        public string vmReplicationId;
    }
    public class ReplicationInfoDiskSettings
    {
        public dynamic diskReplicationId;
        public dynamic key;
    }
    public class ResourceAllocationInfo
    {
        public bool expandableReservation;
        public bool expandableReservationSpecified;
        public long limit;
        public bool limitSpecified;
        public long overheadLimit;
        public bool overheadLimitSpecified;
        public long reservation;
        public bool reservationSpecified;
        public dynamic shares;
    }
    public class RetrieveOptions
    {
        public dynamic maxObjects;
        public bool maxObjectsSpecified;
    }
    public class RetrieveResult
    {
        public string token;
        public ObjectContent[] objects;
    }
    public class ScheduledHardwareUpgradeInfo
    {
        public string scheduledHardwareUpgradeStatus;
        public string upgradePolicy;
        public string versionKey;
    }
    public class SelectionSpec
    {
        public string name;
    }
    public class ServiceContent
    {
        public ManagedObjectReference fileManager;
        public ManagedObjectReference virtualDiskManager;
        public ManagedObjectReference propertyCollector;
        public ManagedObjectReference viewManager;
        public ManagedObjectReference rootFolder;
        public AboutInfo about;
        public ManagedObjectReference sessionManager;
        public ManagedObjectReference guestOperationsManager;
    }
    public class SharesInfo
    {
        public SharesLevel level;
        public dynamic shares;
    }
    public class StorageIOAllocationInfo
    {
        public long limit;
        public bool limitSpecified;
        public long reservation;
        public bool reservationSpecified;
        public dynamic shares;
    }
    public class TaskInfo
    {
        public object result;
        public TaskInfoState state;
        public LocalizedMethodFault error;
        public int progress;
        public bool cancelable;
        public bool cancelled;
        public string key;
        public ManagedObjectReference task;
        public string entityName;
    }
    public class ToolsConfigInfo
    {
        public bool afterPowerOn;
        public bool afterPowerOnSpecified;
        public bool afterResume;
        public bool afterResumeSpecified;
        public bool beforeGuestReboot;
        public bool beforeGuestRebootSpecified;
        public bool beforeGuestShutdown;
        public bool beforeGuestShutdownSpecified;
        public bool beforeGuestStandby;
        public bool beforeGuestStandbySpecified;
        public CryptoKeyId customizationKeyId;
        public string pendingCustomization;
        public string toolsUpgradePolicy;
        public bool syncTimeWithHost;
        public bool syncTimeWithHostSpecified;
        public string toolsInstallType;
        public int toolsVersion;
        public bool toolsVersionSpecified;
    }
    public class TraversalSpec : SelectionSpec
    {
        public string type;
        public string path;
        public dynamic selectSet;
        public bool skip;
        public bool skipSpecified;
    }
    public class UpdateSet
    {
        public dynamic filterSet;
        public string version;
    }
    public class UserSession
    {
        public string userName;
    }
    public class VAppIPAssignmentInfo
    {
        public string ipAllocationPolicy;
        public string ipProtocol;
        public dynamic supportedAllocationScheme;
        public dynamic supportedIpProtocol;
    }
    public class VAppOvfSectionInfo
    {
        public bool atEnvelopeLevel;
        public dynamic contents;
        public dynamic key;
        public dynamic @namespace;
        public string type;
    }
    public class VAppOvfSectionSpec
    {
        public dynamic info;
        public dynamic operation;
    }
    public class VAppProductInfo
    {
        public dynamic appUrl;
        public dynamic classId;
        public dynamic fullVersion;
        public dynamic instanceId;
        public dynamic key;
        public string name;
        public dynamic productUrl;
        public dynamic vendor;
        public dynamic vendorUrl;
        public string version;
    }
    public class VAppProductSpec
    {
        public dynamic info;
        public dynamic operation;
    }
    public class VAppPropertyInfo
    {
        public dynamic category;
        public dynamic classId;
        public dynamic defaultValue;
        public dynamic description;
        public string id;
        public dynamic instanceId;
        public dynamic key;
        public dynamic label;
        public string type;
        public dynamic typeReference;
        public bool userConfigurable;
        public dynamic value;
    }
    public class VAppPropertySpec
    {
        public dynamic info;
        public dynamic operation;
    }
    public class VirtualAHCIController : VirtualDevice
    {
    }
    public class VirtualBusLogicController
    {
    }
    public class VirtualCdrom
    {
    }
    public class VirtualCdromAtapiBackingInfo
    {
    }
    public class VirtualCdromIsoBackingInfo
    {
    }
    public class VirtualCdromPassthroughBackingInfo : VirtualDeviceBackingInfo
    {
        public bool exclusive;
    }
    public class VirtualCdromRemoteAtapiBackingInfo
    {
    }
    public class VirtualCdromRemotePassthroughBackingInfo : VirtualDeviceBackingInfo
    {
        public bool exclusive;
    }
    public class VirtualController : VirtualDevice
    {
        public int busNumber;
        public int[] device;
    }
    public class VirtualDevice
    {
        public VirtualDeviceConnectInfo connectable;
        public int controllerKey;
        public Description deviceInfo;
        public dynamic key;
        public dynamic slotInfo;
        public int unitNumber;
        public dynamic backing;
        public dynamic deviceGroupInfo;
        public bool controllerKeySpecified;
        public bool unitNumberSpecified;
    }
    public class VirtualDeviceBackingInfo
    {
    }
    public class VirtualDeviceBusSlotInfo
    {
    }
    public class VirtualDeviceConfigSpec
    {
        public VirtualDevice device;
        public dynamic operation;
        public bool operationSpecified;
        public dynamic fileOperation;
        public bool fileOperationSpecified;
    }
    public class VirtualDeviceConnectInfo
    {
        public bool allowGuestControl;
        public bool connected;
        public bool startConnected;
        public dynamic status;
    }
    public class VirtualDeviceDeviceBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic deviceName;
        public bool useAutoDetect;
        public bool useAutoDetectSpecified;
    }
    public class VirtualDeviceFileBackingInfo : VirtualDeviceBackingInfo
    {
        public string fileName;
        public dynamic backingObjectId;
        public ManagedObjectReference datastore;
    }
    public class VirtualDevicePciBusSlotInfo : VirtualUSBControllerPciBusSlotInfo
    {
        public int pciSlotNumber;
    }
    public class VirtualDevicePipeBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic pipeName;
    }
    public class VirtualDeviceRemoteDeviceBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic deviceName;
        public bool useAutoDetect;
        public bool useAutoDetectSpecified;
    }
    public class VirtualDeviceURIBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic direction;
        public dynamic proxyURI;
        public dynamic serviceURI;
    }
    public class VirtualDisk : VirtualDevice
    {
        public long capacityInBytes;
        public long capacityInKB;
        public dynamic diskObjectId;
        public dynamic iofilter;
        public dynamic shares;
        public dynamic storageIOAllocation;
        public dynamic vDiskId;
        public dynamic vFlashCacheConfigInfo;
        public dynamic nativeUnmanagedLinkedClone;
        public bool capacityInBytesSpecified;
    }
    public class VirtualDiskFlatVer1BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic parent;
        public dynamic contentId;
        public dynamic diskMode;
        public bool split;
        public bool splitSpecified;
        public bool writeThrough;
        public bool writeThroughSpecified;
    }
    public class VirtualDiskFlatVer2BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic parent;
        public dynamic contentId;
        public dynamic deltaDiskFormat;
        public dynamic deltaDiskFormatVariant;
        public long deltaGrainSize;
        public bool deltaGrainSizeSpecified;
        public bool digestEnabled;
        public bool digestEnabledSpecified;
        public dynamic diskMode;
        public bool eagerlyScrub;
        public bool eagerlyScrubSpecified;
        public dynamic keyId;
        public dynamic sharing;
        public bool split;
        public bool splitSpecified;
        public bool thinProvisioned;
        public bool thinProvisionedSpecified;
        public bool writeThrough;
        public bool writeThroughSpecified;
        public string uuid;
        public dynamic changeId;
    }
    public class VirtualDiskPartitionedRawDiskVer2BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic partition;
    }
    public class VirtualDiskRawDiskMappingVer1BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic parent;
        public dynamic compatibilityMode;
        public dynamic contentId;
        public dynamic deviceName;
        public dynamic diskMode;
        public dynamic lunUuid;
        public dynamic sharing;
        public string uuid;
        public dynamic changeId;
    }
    public class VirtualDiskRawDiskVer2BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic changeId;
        public dynamic descriptorFileName;
        public dynamic sharing;
        public string uuid;
    }
    public class VirtualDiskSeSparseBackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic parent;
        public dynamic contentId;
        public dynamic deltaDiskFormat;
        public bool digestEnabled;
        public bool digestEnabledSpecified;
        public dynamic diskMode;
        public long grainSize;
        public bool grainSizeSpecified;
        public dynamic keyId;
        public string uuid;
        public bool writeThrough;
        public bool writeThroughSpecified;
        public dynamic changeId;
    }
    public class VirtualDiskSparseVer1BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic parent;
        public dynamic contentId;
        public dynamic diskMode;
        public long spaceUsedInKB;
        public bool spaceUsedInKBSpecified;
        public bool split;
        public bool splitSpecified;
        public bool writeThrough;
        public bool writeThroughSpecified;
    }
    public class VirtualDiskSparseVer2BackingInfo : VirtualDeviceFileBackingInfo
    {
        public dynamic parent;
        public dynamic contentId;
        public dynamic diskMode;
        public dynamic keyId;
        public long spaceUsedInKB;
        public bool spaceUsedInKBSpecified;
        public bool split;
        public bool splitSpecified;
        public string uuid;
        public bool writeThrough;
        public bool writeThroughSpecified;
        public dynamic changeId;
    }
    public class VirtualDiskVFlashCacheConfigInfo
    {
        public long blockSizeInKB;
        public bool blockSizeInKBSpecified;
        public dynamic cacheConsistencyType;
        public dynamic cacheMode;
        public long reservationInMB;
        public bool reservationInMBSpecified;
        public dynamic vFlashModule;
    }
    public class VirtualE1000
    {
    }
    public class VirtualE1000e
    {
    }
    public class VirtualEnsoniq1371
    {
    }
    public class VirtualEthernetCard : VirtualDevice
    {
        public dynamic addressType;
        public dynamic externalId;
        public dynamic macAddress;
        public dynamic resourceAllocation;
        public bool uptCompatibilityEnabled;
        public bool wakeOnLanEnabled;
    }
    public class VirtualEthernetCardDistributedVirtualPortBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic port;
    }
    public class VirtualEthernetCardLegacyNetworkBackingInfo
    {
    }
    public class VirtualEthernetCardNetworkBackingInfo : VirtualDeviceBackingInfo
    {
        public bool inPassthroughMode;
        public ManagedObjectReference network;
    }
    public class VirtualEthernetCardOpaqueNetworkBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic opaqueNetworkId;
        public dynamic opaqueNetworkType;
    }
    public class VirtualEthernetCardResourceAllocation
    {
        public long limit;
        public bool limitSpecified;
        public long reservation;
        public bool reservationSpecified;
        public dynamic share;
    }
    public class VirtualFloppy
    {
    }
    public class VirtualFloppyDeviceBackingInfo
    {
    }
    public class VirtualFloppyImageBackingInfo
    {
    }
    public class VirtualFloppyRemoteDeviceBackingInfo
    {
    }
    public class VirtualHardware
    {
        public VirtualDevice[] device;
        public long memoryMB;
        public int numCPU;
        public int numCoresPerSocket;
        public bool virtualICH7MPresent;
        public bool virtualSMCPresent;
    }
    public class VirtualHdAudioCard
    {
    }
    public class VirtualIDEController
    {
    }
    public class VirtualKeyboard
    {
    }
    public class VirtualLsiLogicController
    {
    }
    public class VirtualLsiLogicSASController
    {
    }
    public class VirtualMachineAffinityInfo
    {
        public dynamic affinitySet;
    }
    public class VirtualMachineBootOptions
    {
        public long bootDelay;
        public bool bootDelaySpecified;
        public long bootRetryDelay;
        public bool bootRetryDelaySpecified;
        public bool bootRetryEnabled;
        public bool bootRetryEnabledSpecified;
        public bool efiSecureBootEnabled;
        public bool efiSecureBootEnabledSpecified;
        public bool enterBIOSSetup;
        public bool enterBIOSSetupSpecified;
        public string networkBootProtocol;
        public dynamic bootOrder;
    }
    public class VirtualMachineBootOptionsBootableCdromDevice
    {
    }
    public class VirtualMachineBootOptionsBootableDevice
    {
    }
    public class VirtualMachineBootOptionsBootableDiskDevice : VirtualMachineBootOptionsBootableDevice
    {
        public int deviceKey;
    }
    public class VirtualMachineBootOptionsBootableEthernetDevice : VirtualMachineBootOptionsBootableDevice
    {
        public int deviceKey;
    }
    public class VirtualMachineBootOptionsBootableFloppyDevice
    {
    }
    public class VirtualMachineCapability
    {
        public bool changeTrackingSupported;
    }
    public class VirtualMachineCloneSpec
    {
    }
    public class VirtualMachineConfigInfo
    {
        public string name;
        public bool npivOnNonRdmDisks;
        public long[] npivPortWorldWideName;
        public bool npivTemporaryDisabled;
        public string npivWorldWideNameType;
        public string swapPlacement;
        public dynamic swapStorageObjectId;
        public bool template;
        public string uuid;
        public bool vAssertsEnabled;
        public string version;
        public long vFlashCacheReservation;
        public dynamic vmStorageObjectId;
        public byte[] vmxConfigChecksum;
        public bool vPMCEnabled;
        public dynamic createDate;
        public VirtualMachineBootOptions bootOptions;
        public VirtualMachineConsolePreferences consolePreferences;
        public dynamic cpuAffinity;
        public ResourceAllocationInfo cpuAllocation;
        public VirtualHardware hardware;
        public HostCpuIdInfo[] cpuFeatureMask;
        public VirtualMachineConfigInfoDatastoreUrlPair[] datastoreUrl;
        public VirtualMachineDefaultPowerOpInfo defaultPowerOps;
        public OptionValue[] extraConfig;
        public VirtualMachineFileInfo files;
        public dynamic flags;
        public dynamic forkConfigInfo;
        public string alternateGuestName;
        public FaultToleranceConfigInfo ftInfo;
        public string annotation;
        public bool changeTrackingEnabled;
        public string changeVersion;
        public dynamic guestIntegrityInfo;
        public bool cpuHotAddEnabled;
        public bool cpuHotRemoveEnabled;
        public dynamic initialOverhead;
        public dynamic keyId;
        public LatencySensitivity latencySensitivity;
        public string firmware;
        public ManagedByInfo managedBy;
        public dynamic memoryAffinity;
        public ResourceAllocationInfo memoryAllocation;
        public bool guestAutoLockEnabled;
        public VirtualMachineNetworkShaperInfo networkShaper;
        public dynamic repConfig;
        public dynamic guestFullName;
        public string guestId;
        public long hotPlugMemoryIncrementSize;
        public ScheduledHardwareUpgradeInfo scheduledHardwareUpgradeInfo;
        public long hotPlugMemoryLimit;
        public ToolsConfigInfo tools;
        public string instanceUuid;
        public string locationId;
        public dynamic vAppConfig;
        public int maxMksConnections;
        public bool memoryHotAddEnabled;
        public bool memoryReservationLockedToMax;
        public bool messageBusTunnelEnabled;
        public string migrateEncryption;
        public DateTime modified;
        public bool nestedHVEnabled;
        public short npivDesiredNodeWwns;
        public short npivDesiredPortWwns;
        public long[] npivNodeWorldWideName;
    }
    public class VirtualMachineConfigInfoDatastoreUrlPair
    {
        public string name;
        public dynamic url;
    }
    public class VirtualMachineConfigSpec
    {
        public VirtualMachineFileInfo files;
        public string name;
        public string alternateGuestName;
        public VirtualDeviceConfigSpec[] deviceChange;
        public string npivWorldWideNameType;
        public string swapPlacement;
        public string uuid;
        public bool vAssertsEnabled;
        public string version;
        public bool vPMCEnabled;
        public VirtualMachineBootOptions bootOptions;
        public VirtualMachineConsolePreferences consolePreferences;
        public dynamic cpuAffinity;
        public ResourceAllocationInfo cpuAllocation;
        public VirtualMachineCpuIdInfoSpec[] cpuFeatureMask;
        public OptionValue[] extraConfig;
        public dynamic flags;
        public FaultToleranceConfigInfo ftInfo;
        public long memoryMB;
        public dynamic numCPUs;
        public int numCoresPerSocket;
        public bool virtualICH7MPresent;
        public bool virtualSMCPresent;
        public LatencySensitivity latencySensitivity;
        public ManagedByInfo managedBy;
        public dynamic memoryAffinity;
        public string annotation;
        public ResourceAllocationInfo memoryAllocation;
        public bool changeTrackingEnabled;
        public string changeVersion;
        public VirtualMachineNetworkShaperInfo networkShaper;
        public bool cpuHotAddEnabled;
        public dynamic repConfig;
        public bool cpuHotRemoveEnabled;
        public ScheduledHardwareUpgradeInfo scheduledHardwareUpgradeInfo;
        public ToolsConfigInfo tools;
        public string firmware;
        public VmConfigSpec vAppConfig;
        public bool guestAutoLockEnabled;
        public string guestId;
        public string instanceUuid;
        public string locationId;
        public dynamic maxMksConnections;
        public bool memoryHotAddEnabled;
        public bool memoryReservationLockedToMax;
        public bool messageBusTunnelEnabled;
        public string migrateEncryption;
        public bool nestedHVEnabled;
        public dynamic npivDesiredNodeWwns;
        public dynamic npivDesiredPortWwns;
        public dynamic npivNodeWorldWideName;
        public bool npivOnNonRdmDisks;
        public dynamic npivPortWorldWideName;
        public bool npivTemporaryDisabled;
        public dynamic createDate;
        public bool npivDesiredPortWwnsSpecified;
        public bool npivTemporaryDisabledSpecified;
        public bool vAssertsEnabledSpecified;
        public bool vPMCEnabledSpecified;
        public bool changeTrackingEnabledSpecified;
        public bool cpuHotAddEnabledSpecified;
        public bool cpuHotRemoveEnabledSpecified;
        public dynamic powerOpInfo;
        public bool guestAutoLockEnabledSpecified;
        public bool maxMksConnectionsSpecified;
        public bool memoryMBSpecified;
        public bool numCPUsSpecified;
        public bool numCoresPerSocketSpecified;
        public bool virtualICH7MPresentSpecified;
        public bool virtualSMCPresentSpecified;
        public bool memoryHotAddEnabledSpecified;
        public bool memoryReservationLockedToMaxSpecified;
        public bool messageBusTunnelEnabledSpecified;
        public bool nestedHVEnabledSpecified;
        public bool npivDesiredNodeWwnsSpecified;
    }
    public class VirtualMachineConfigSummary
    {
        public string guestFullName;
        public int numVirtualDisks;
        public string name;
        public string vmPathName;
    }
    public class VirtualMachineConsolePreferences
    {
        public bool closeOnPowerOffOrSuspend;
        public bool closeOnPowerOffOrSuspendSpecified;
        public bool enterFullScreenOnPowerOn;
        public bool enterFullScreenOnPowerOnSpecified;
        public bool powerOnWhenOpened;
        public bool powerOnWhenOpenedSpecified;
    }
    public class VirtualMachineCpuIdInfoSpec
    {
        public dynamic info;
        public dynamic operation;
    }
    public class VirtualMachineDefaultPowerOpInfo
    {
        public string powerOffType;
        public string suspendType;
        public string resetType;
        public string defaultPowerOffType;
        public string defaultSuspendType;
        public string defaultResetType;
        public string standbyAction;
    }
    public class VirtualMachineFileInfo
    {
        public string vmPathName;
        public string ftMetadataDirectory;
        public string logDirectory;
        public string snapshotDirectory;
        public string suspendDirectory;
    }
    public class VirtualMachineFileLayoutEx
    {
        public VirtualMachineFileLayoutExSnapshotLayout[] snapshot;
        public dynamic file;
    }
    public class VirtualMachineFileLayoutExFileInfo
    {
    }
    public class VirtualMachineFileLayoutExSnapshotLayout
    {
        public int dataKey;
    }
    public class VirtualMachineFlagInfo
    {
        public bool cbrcCacheEnabled;
        public bool cbrcCacheEnabledSpecified;
        public bool disableAcceleration;
        public bool disableAccelerationSpecified;
        public bool diskUuidEnabled;
        public bool diskUuidEnabledSpecified;
        public bool enableLogging;
        public bool enableLoggingSpecified;
        public string faultToleranceType;
        public string htSharing;
        public string monitorType;
        public bool recordReplayEnabled;
        public bool recordReplayEnabledSpecified;
        public bool runWithDebugInfo;
        public bool runWithDebugInfoSpecified;
        public bool snapshotDisabled;
        public bool snapshotDisabledSpecified;
        public bool snapshotLocked;
        public bool snapshotLockedSpecified;
        public string snapshotPowerOffBehavior;
        public bool useToe;
        public bool useToeSpecified;
        public string virtualExecUsage;
        public string virtualMmuUsage;
    }
    public class VirtualMachineGuestQuiesceSpec
    {
        public bool timeoutSpecified;
        public dynamic timeout;
    }
    public class VirtualMachineGuestSummary
    {
        public string ipAddress;
    }
    public class VirtualMachineNetworkShaperInfo
    {
        public dynamic averageBps;
        public bool averageBpsSpecified;
        public long burstSize;
        public bool burstSizeSpecified;
        public bool enabled;
        public bool enabledSpecified;
        public dynamic peakBps;
        public bool peakBpsSpecified;
    }
    public class VirtualMachineQuestionInfo
    {
        public string id;
    }
    public class VirtualMachineRuntimeInfo
    {
        public dynamic question;
        public dynamic powerState;
    }
    public class VirtualMachineSnapshotInfo
    {
        public ManagedObjectReference currentSnapshot;
        public VirtualMachineSnapshotTree[] rootSnapshotList;
    }
    public class VirtualMachineSnapshotTree
    {
        public VirtualMachineSnapshotTree[] childSnapshotList;
        public int id;
        public ManagedObjectReference vm;
        public string description;
        public ManagedObjectReference snapshot;
        public string name;
        public DateTime createTime;
    }
    public class VirtualMachineSummary
    {
        public VirtualMachineConfigSummary config;
        public dynamic runtime;
        public dynamic guest;
    }
    public class VirtualMachineVMCIDevice
    {
    }
    public class VirtualMachineVMIROM
    {
    }
    public class VirtualMachineVideoCard : VirtualDevice
    {
        public bool enable3DSupport;
        public long graphicsMemorySizeInKB;
        public dynamic numDisplays;
        public dynamic use3dRenderer;
        public bool useAutoDetect;
        public long videoRamSizeInKB;
        public bool enable3DSupportSpecified;
        public bool graphicsMemorySizeInKBSpecified;
        public bool numDisplaysSpecified;
        public bool useAutoDetectSpecified;
        public bool videoRamSizeInKBSpecified;
    }
    public class VirtualMachineWindowsQuiesceSpec : VirtualMachineGuestQuiesceSpec
    {
        public dynamic vssBackupContext;
        public dynamic vssBackupType;
        public bool vssBackupTypeSpecified;
        public dynamic vssBootableSystemState;
        public bool vssBootableSystemStateSpecified;
        public dynamic vssPartialFileSupport;
        public bool vssPartialFileSupportSpecified;
    }
    public class VirtualNVDIMM : VirtualDevice
    {
        public long capacityInMB;
        public long configuredCapacityInMB;
    }
    public class VirtualNVDIMMController
    {
    }
    public class VirtualNVMEController : VirtualDevice
    {
    }
    public class VirtualPCIController
    {
    }
    public class VirtualPCIPassthrough
    {
    }
    public class VirtualPCIPassthroughDeviceBackingInfo : VirtualDeviceBackingInfo
    {
        public string deviceId;
        public dynamic deviceName;
        public string id;
        public dynamic systemId;
        public bool useAutoDetect;
        public bool useAutoDetectSpecified;
        public short vendorId;
    }
    public class VirtualPCIPassthroughDynamicBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic assignedId;
        public dynamic customLabel;
        public dynamic allowedDevice;
    }
    public class VirtualPCIPassthroughPluginBackingInfo
    {
    }
    public class VirtualPCIPassthroughVmiopBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic vgpu;
        public dynamic migrateSupported;
        public long vgpuMigrateDataSizeMB;
        public dynamic enhancedMigrateCapability;
    }
    public class VirtualPCNet32
    {
    }
    public class VirtualPS2Controller
    {
    }
    public class VirtualParallelPort
    {
    }
    public class VirtualParallelPortDeviceBackingInfo
    {
    }
    public class VirtualParallelPortFileBackingInfo
    {
    }
    public class VirtualPointingDevice
    {
    }
    public class VirtualPointingDeviceDeviceBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic hostPointingDevice;
    }
    public class VirtualSATAController
    {
    }
    public class VirtualSCSIController : VirtualDevice
    {
        public bool hotAddRemove;
        public int scsiCtlrUnitNumber;
        public dynamic sharedBus;
        public bool hotAddRemoveSpecified;
        public bool scsiCtlrUnitNumberSpecified;
    }
    public class VirtualSCSIPassthrough
    {
    }
    public class VirtualSCSIPassthroughDeviceBackingInfo
    {
    }
    public class VirtualSIOController
    {
    }
    public class VirtualSerialPort : VirtualDevice
    {
        public bool yieldOnPoll;
    }
    public class VirtualSerialPortDeviceBackingInfo
    {
    }
    public class VirtualSerialPortFileBackingInfo
    {
    }
    public class VirtualSerialPortPipeBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic endpoint;
        public bool noRxLoss;
    }
    public class VirtualSerialPortThinPrintBackingInfo
    {
    }
    public class VirtualSerialPortURIBackingInfo
    {
    }
    public class VirtualSoundBlaster16
    {
    }
    public class VirtualSoundCard
    {
    }
    public class VirtualSoundCardDeviceBackingInfo
    {
    }
    public class VirtualSriovEthernetCard : VirtualDevice
    {
        public bool allowGuestOSMtuChange;
        public dynamic sriovBacking;
        public dynamic dvxBackingInfo;
    }
    public class VirtualSriovEthernetCardSriovBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic physicalFunctionBacking;
        public dynamic virtualFunctionBacking;
        public int virtualFunctionIndex;
        public bool virtualFunctionIndexSpecified;
    }
    public class VirtualTPM : VirtualDevice
    {
        public dynamic endorsementKeyCertificate;
        public dynamic endorsementKeyCertificateSigningRequest;
    }
    public class VirtualUSB : VirtualDevice
    {
        public bool connected;
        public dynamic family;
        public int product;
        public dynamic speed;
        public dynamic vendor;
        public bool productSpecified;
        public bool vendorSpecified;
    }
    public class VirtualUSBController : VirtualDevice
    {
        public bool autoConnectDevices;
        public bool ehciEnabled;
        public bool autoConnectDevicesSpecified;
        public bool ehciEnabledSpecified;
    }
    public class VirtualUSBControllerPciBusSlotInfo
    {
        public int ehciPciSlotNumber;
        public bool ehciPciSlotNumberSpecified;
    }
    public class VirtualUSBRemoteClientBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic hostname;
    }
    public class VirtualUSBRemoteHostBackingInfo : VirtualDeviceBackingInfo
    {
        public dynamic hostname;
    }
    public class VirtualUSBUSBBackingInfo
    {
    }
    public class VirtualUSBXHCIController : VirtualDevice
    {
        public bool autoConnectDevices;
        public bool autoConnectDevicesSpecified;
    }
    public class VirtualVmxnet
    {
    }
    public class VirtualVmxnet2
    {
    }
    public class VirtualVmxnet3 : VirtualDevice
    {
        public dynamic uptv2Enabled;
    }
    public class VirtualVmxnet3Vrdma : VirtualDevice
    {
        public dynamic uptv2Enabled;
    }
    public class VirtualWDT : VirtualDevice
    {
        public bool running;
        public dynamic runOnBoot;
    }
    public class VmConfigSpec
    {
        public dynamic ovfSection;
        public VAppProductSpec[] product;
        public dynamic property;
        public dynamic eula;
        public bool installBootRequired;
        public bool installBootRequiredSpecified;
        public long installBootStopDelay;
        public bool installBootStopDelaySpecified;
        public VAppIPAssignmentInfo ipAssignment;
        public dynamic ovfEnvironmentTransport;
    }
}
