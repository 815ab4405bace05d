// Stand-in for the vSphere vim25 web service (the VimService proxy and the ESXi host behind it).
// It keeps a small inventory described by the text file that the environment variable
// ZENNETO_VSPHERE_INVENTORY names, one item a line:
//   user NAME / password PASS / version 6.7.0 / datacenter NAME / host NAME IP
//   datastore NAME FOLDER          (the datastore is a local folder, served over HTTP by DatastoreServer)
//   vm NAME DATASTORE VMXPATH      (VMXPATH relative to the datastore folder)
//   disk VMNAME KEY VMDKPATH       (a flat disk file, relative to the datastore folder)
//   memory VMNAME RESERVATION      (the VM's memory reservation in MB, its memoryAllocation)
// Registering a VM appends its "vm" and "disk" lines to the file. Snapshots, tasks and the changed areas
// (block hashes kept in the folder FILE.cbt beside the inventory) are the host's own state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;

namespace ZenneTo
{
    [System.Web.Services.WebServiceBinding(Name = "VimBinding", Namespace = "urn:vim25")]
    public partial class VimService : SoapHttpClientProtocol
    {
        class MO
        {
            public ManagedObjectReference Ref;
            public ManagedObjectReference Parent;
            public Dictionary<string, object> Props = new Dictionary<string, object>();
        }

        static Dictionary<string, MO> objects;
        static string inventoryFile;
        static string user, password, version = "6.7.0";
        static int taskCounter;
        bool loggedIn;

        static ManagedObjectReference Ref(string type, string value)
        {
            return new ManagedObjectReference { type = type, Value = value };
        }

        static MO Get(ManagedObjectReference r)
        {
            MO mo;
            if (r == null || !objects.TryGetValue(r.Value, out mo))
                throw new SoapException("The object has already been deleted or has not been completely created", SoapException.ClientFaultCode);
            return mo;
        }

        static MO Add(string type, string value, ManagedObjectReference parent)
        {
            MO mo = new MO { Ref = Ref(type, value), Parent = parent };
            objects[value] = mo;
            return mo;
        }

        static ManagedObjectReference[] OfType(string type)
        {
            return objects.Values.Where(o => o.Ref.type == type).Select(o => o.Ref).ToArray();
        }

        static void Load()
        {
            if (objects != null && inventoryFile == Environment.GetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY"))
                return;
            inventoryFile = Environment.GetEnvironmentVariable("ZENNETO_VSPHERE_INVENTORY");
            if (String.IsNullOrEmpty(inventoryFile) || !File.Exists(inventoryFile))
                throw new WebException("No host: set ZENNETO_VSPHERE_INVENTORY to the stand-in's inventory file", WebExceptionStatus.ConnectFailure);
            objects = new Dictionary<string, MO>();
            Add("ServiceInstance", "ServiceInstance", null);
            Add("PropertyCollector", "propertyCollector", null);
            Add("ViewManager", "ViewManager", null);
            Add("FileManager", "FileManager", null);
            Add("SessionManager", "SessionManager", null);
            Add("Folder", "group-d1", null).Props["name"] = "Datacenters";
            foreach (string line in File.ReadAllLines(inventoryFile))
                Apply(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        static void Apply(string[] w)
        {
            if (w.Length < 2 || w[0].StartsWith("#"))
                return;
            switch (w[0])
            {
                case "user": user = w[1]; break;
                case "password": password = w[1]; break;
                case "version": version = w[1]; break;
                case "datacenter":
                    MO dc = Add("Datacenter", "ha-datacenter", Ref("Folder", "group-d1"));
                    MO hf = Add("Folder", "group-h4", dc.Ref);
                    MO vf = Add("Folder", "group-v3", dc.Ref);
                    dc.Props["name"] = w[1];
                    dc.Props["hostFolder"] = hf.Ref;
                    dc.Props["vmFolder"] = vf.Ref;
                    hf.Props["name"] = "host";
                    vf.Props["name"] = "vm";
                    break;
                case "host":
                    MO cr = Add("ComputeResource", "ha-compute-res", Ref("Folder", "group-h4"));
                    MO h = Add("HostSystem", "ha-host", cr.Ref);
                    Add("ResourcePool", "ha-root-pool", cr.Ref).Props["name"] = "Resources";
                    HostNetworkInfo network = new HostNetworkInfo
                    {
                        vnic = new HostVirtualNic[] { new HostVirtualNic { spec = new HostVirtualNicSpec { ip = new HostIpConfig { ipAddress = w[2] } } } }
                    };
                    Add("HostNetworkSystem", "networkSystem", h.Ref).Props["networkInfo"] = network;
                    AboutInfo product = About();
                    cr.Props["name"] = w[1];
                    cr.Props["host"] = new ManagedObjectReference[] { h.Ref };
                    cr.Props["resourcePool"] = Ref("ResourcePool", "ha-root-pool");
                    cr.Props["summary"] = new ComputeResourceSummary { numHosts = 1, totalCpu = 8000, numCpuCores = 4, numCpuThreads = 8, totalMemory = 16384, overallStatus = ManagedEntityStatus.green };
                    h.Props["name"] = w[1];
                    h.Props["configManager"] = new HostConfigManager { networkSystem = Ref("HostNetworkSystem", "networkSystem") };
                    h.Props["config"] = new HostConfigInfo { product = product, network = network, service = new HostServiceInfo { service = new HostService[] { new HostService { key = "TSM-SSH", running = false } } } };
                    h.Props["summary"] = new HostListSummary
                    {
                        hardware = new HostHardwareSummary { cpuModel = "Stand-in CPU", cpuMhz = 2000, memorySize = 17179869184L, vendor = "Stand-in" },
                        overallStatus = ManagedEntityStatus.green,
                        runtime = new HostRuntimeInfo { powerState = "poweredOn", connectionState = "connected" },
                        config = new HostConfigSummary { name = w[1], product = product }
                    };
                    SetList(Ref("Folder", "group-h4"), "childEntity", cr.Ref);
                    break;
                case "datastore":
                    MO ds = Add("Datastore", "datastore-" + w[1], Ref("Folder", "group-s5"));
                    ds.Props["name"] = w[1];
                    ds.Props["folder"] = w[2];
                    ds.Props["browser"] = Ref("HostDatastoreBrowser", "datastoreBrowser-" + w[1]);
                    ds.Props["vm"] = new ManagedObjectReference[0];
                    DriveInfo drive = new DriveInfo(Path.GetFullPath(w[2]));
                    ds.Props["summary"] = new DatastoreSummary { accessible = true, name = w[1], type = "VMFS", capacity = drive.TotalSize, freeSpace = drive.AvailableFreeSpace, datastore = ds.Ref, url = "ds:///vmfs/volumes/" + w[1] + "/" };
                    ds.Props["info"] = new DatastoreInfo { name = w[1], freeSpace = drive.AvailableFreeSpace, url = "ds:///vmfs/volumes/" + w[1] + "/" };
                    ds.Props["host"] = new DatastoreHostMount[] { new DatastoreHostMount { key = Ref("HostSystem", "ha-host"), mountInfo = new HostMountInfo { accessible = true } } };
                    foreach (string owner in new string[] { "ha-datacenter", "ha-compute-res", "ha-host" })
                        SetList(Ref("X", owner), "datastore", ds.Ref);
                    break;
                case "vm":
                    MO vm = Add("VirtualMachine", "vm-" + w[1], Ref("Folder", "group-v3"));
                    vm.Props["name"] = w[1];
                    vm.Props["datastoreName"] = w[2];
                    vm.Props["vmx"] = w[3];
                    vm.Props["powerState"] = "poweredOff";
                    vm.Props["disks"] = new List<string[]>();
                    SetList(Ref("Datastore", "datastore-" + w[2]), "vm", vm.Ref);
                    SetList(Ref("Folder", "group-v3"), "childEntity", vm.Ref);
                    break;
                case "power":
                    objects["vm-" + w[1]].Props["powerState"] = w[2];
                    break;
                case "disk":
                    ((List<string[]>)objects["vm-" + w[1]].Props["disks"]).Add(new string[] { w[2], w[3] });
                    break;
                case "memory":
                    objects["vm-" + w[1]].Props["memoryAllocation"] = new ResourceAllocationInfo { reservation = Int64.Parse(w[2]), reservationSpecified = true, limit = -1, limitSpecified = true };
                    break;
            }
        }

        static void SetList(ManagedObjectReference owner, string name, ManagedObjectReference item)
        {
            MO mo = objects[owner.Value];
            object old;
            mo.Props.TryGetValue(name, out old);
            List<ManagedObjectReference> l = old == null ? new List<ManagedObjectReference>() : ((ManagedObjectReference[])old).ToList();
            l.Add(item);
            mo.Props[name] = l.ToArray();
        }

        static AboutInfo About()
        {
            return new AboutInfo
            {
                fullName = "VMware ESXi " + version + " build-0 (stand-in)", version = version, build = "0", name = "VMware ESXi",
                apiType = "HostAgent", apiVersion = version, osType = "vmnix-x86", productLineId = "embeddedEsx", vendor = "VMware, Inc.",
                licenseProductName = "VMware ESX Server", licenseProductVersion = version.Split('.')[0] + ".0", localeBuild = "000", localeVersion = "INTL"
            };
        }

        // The datastore folder on this machine, and the path of a file given as "[datastore] relative/path".
        internal static string DatastoreFolder(string name)
        {
            Load();
            MO ds;
            if (!objects.TryGetValue("datastore-" + name, out ds))
                throw new SoapException("Datastore " + name + " not found", SoapException.ClientFaultCode);
            return (string)ds.Props["folder"];
        }

        internal static string LocalPath(string dsPath)
        {
            string ds = dsPath.Substring(1, dsPath.IndexOf(']') - 1);
            return Path.Combine(DatastoreFolder(ds), dsPath.Substring(dsPath.IndexOf(']') + 1).Trim().TrimStart('/'));
        }

        // ---------------------------------------------------------------- properties of a VM, made from its files
        static object VmProperty(MO vm, string name)
        {
            string ds = (string)vm.Props["datastoreName"];
            List<VirtualDevice> devices = new List<VirtualDevice>();
            long totalKB = 0;
            foreach (string[] d in (List<string[]>)vm.Props["disks"])
            {
                long size = new System.IO.FileInfo(LocalPath("[" + ds + "] " + d[1])).Length;
                totalKB += size / 1024;
                devices.Add(new VirtualDisk
                {
                    key = Int32.Parse(d[0]), controllerKey = 1000, unitNumber = devices.Count, capacityInKB = size / 1024, capacityInBytes = size,
                    deviceInfo = new Description { label = "Hard disk " + (devices.Count + 1), summary = (size / 1024).ToString("N0") + " KB" },
                    backing = new VirtualDiskFlatVer2BackingInfo { fileName = "[" + ds + "] " + d[1], datastore = Ref("Datastore", "datastore-" + ds), diskMode = "persistent", thinProvisioned = false, changeId = ChangeId(vm, d) }
                });
            }
            switch (name)
            {
                case "name": return vm.Props["name"];
                case "config":
                    return new VirtualMachineConfigInfo
                    {
                        name = (string)vm.Props["name"], guestFullName = "Other Linux (64-bit)", guestId = "otherLinux64Guest", version = "vmx-13",
                        uuid = "564d" + vm.Ref.Value.GetHashCode().ToString("x8"), instanceUuid = "5200" + vm.Ref.Value.GetHashCode().ToString("x8"),
                        changeTrackingEnabled = true, annotation = "", firmware = "bios", template = false, vmxConfigChecksum = new byte[0],
                        files = new VirtualMachineFileInfo { vmPathName = "[" + ds + "] " + vm.Props["vmx"] },
                        hardware = new VirtualHardware { numCPU = 1, numCoresPerSocket = 1, memoryMB = 512, device = devices.ToArray() },
                        memoryAllocation = vm.Props.ContainsKey("memoryAllocation") ? (ResourceAllocationInfo)vm.Props["memoryAllocation"] : null
                    };
                case "datastore": return new ManagedObjectReference[] { Ref("Datastore", "datastore-" + ds) };
                case "layoutEx":
                    return new VirtualMachineFileLayoutEx { snapshot = vm.Props.ContainsKey("snapshot") ? new VirtualMachineFileLayoutExSnapshotLayout[1] : null, file = new VirtualMachineFileLayoutExFileInfo[0] };
                case "layoutEx.file": return new VirtualMachineFileLayoutExFileInfo[0];
                case "summary":
                    return new VirtualMachineSummary
                    {
                        config = new VirtualMachineConfigSummary { name = (string)vm.Props["name"], guestFullName = "Other Linux (64-bit)", numVirtualDisks = devices.Count, vmPathName = "[" + ds + "] " + vm.Props["vmx"] },
                        runtime = new VirtualMachineRuntimeInfo { powerState = vm.Props["powerState"] },
                        guest = new VirtualMachineGuestSummary { ipAddress = "" }
                    };
                case "runtime": return new VirtualMachineRuntimeInfo { powerState = vm.Props["powerState"] };
                case "capability": return new VirtualMachineCapability { changeTrackingSupported = true };
                case "guest": return new GuestInfo { toolsVersion = "0" };
                case "resourcePool": return Ref("ResourcePool", "ha-root-pool");
                case "snapshot": return vm.Props.ContainsKey("snapshot") ? vm.Props["snapshot"] : null;
                case "parent": return vm.Parent;
            }
            return null;
        }

        // ---------------------------------------------------------------- changed block tracking
        const int Block = 65536;

        static string CbtFolder
        {
            get { string d = inventoryFile + ".cbt"; Directory.CreateDirectory(d); return d; }
        }

        static string[] BlockHashes(string file)
        {
            List<string> hashes = new List<string>();
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            using (FileStream fs = File.OpenRead(file))
            {
                byte[] buf = new byte[Block];
                int n;
                while ((n = fs.Read(buf, 0, Block)) > 0)
                    hashes.Add(BitConverter.ToString(md5.ComputeHash(buf, 0, n)).Replace("-", ""));
            }
            return hashes.ToArray();
        }

        // The change id of a disk as it is now; the block hashes it stands for are kept to answer QueryChangedDiskAreas later.
        static string ChangeId(MO vm, string[] disk)
        {
            string[] hashes = BlockHashes(LocalPath("[" + vm.Props["datastoreName"] + "] " + disk[1]));
            string id;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                id = "52 " + BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(String.Join("", hashes)))).Replace("-", " ").ToLower().Substring(0, 23) + "/" + hashes.Length;
            File.WriteAllLines(Path.Combine(CbtFolder, vm.Props["name"] + "-" + disk[0] + "-" + id.Replace(" ", "").Replace("/", "_")), hashes);
            return id;
        }

        public DiskChangeInfo QueryChangedDiskAreas(ManagedObjectReference _this, ManagedObjectReference snapshot, int deviceKey, long startOffset, string changeId)
        {
            MO vm = Get(_this);
            string[] disk = ((List<string[]>)vm.Props["disks"]).First(d => Int32.Parse(d[0]) == deviceKey);
            string file = LocalPath("[" + vm.Props["datastoreName"] + "] " + disk[1]);
            long size = new System.IO.FileInfo(file).Length;
            string[] now = BlockHashes(file), before = null;
            if (changeId != "*")
            {
                string saved = Path.Combine(CbtFolder, vm.Props["name"] + "-" + disk[0] + "-" + changeId.Replace(" ", "").Replace("/", "_"));
                if (!File.Exists(saved))
                    throw new SoapException("Error caused by file " + disk[1] + ": unknown change id " + changeId, SoapException.ServerFaultCode);
                before = File.ReadAllLines(saved);
            }
            List<DiskChangeExtent> areas = new List<DiskChangeExtent>();
            for (int b = (int)(startOffset / Block); b < now.Length; b++)
            {
                if (before != null && b < before.Length && before[b] == now[b])
                    continue;
                long start = (long)b * Block, length = Math.Min(Block, size - start);
                DiskChangeExtent last = areas.LastOrDefault();
                if (last != null && last.start + last.length == start)
                    last.length += length;
                else
                    areas.Add(new DiskChangeExtent { start = start, length = length });
            }
            return new DiskChangeInfo { startOffset = startOffset, length = size - startOffset, changedArea = areas.ToArray() };
        }

        // ---------------------------------------------------------------- datastore files and VM registration
        static void Remember(string line)
        {
            File.AppendAllText(inventoryFile, line + "\n");
            Apply(line.Split(' '));
        }

        public void MakeDirectory(ManagedObjectReference _this, string name, ManagedObjectReference datacenter, bool createParentDirectories, bool createParentDirectoriesSpecified)
        {
            string dir = LocalPath(name);
            if (Directory.Exists(dir))
                throw new SoapException("Cannot complete the operation because the file or folder " + name + " already exists", SoapException.ClientFaultCode);
            if (!createParentDirectories && !Directory.Exists(Path.GetDirectoryName(dir)))
                throw new SoapException("File " + name + " was not found", SoapException.ClientFaultCode);
            Directory.CreateDirectory(dir);
        }

        public ManagedObjectReference SearchDatastore_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec)
        {
            MO task = null;
            HostDatastoreBrowserSearchResults result = new HostDatastoreBrowserSearchResults { folderPath = datastorePath };
            ManagedObjectReference t = Task(datastorePath, delegate
            {
                string dir = LocalPath(datastorePath);
                List<FileInfo> files = new List<FileInfo>();
                foreach (string d in Directory.GetDirectories(dir))
                    files.Add(new FolderFileInfo { path = Path.GetFileName(d) });
                foreach (string f in Directory.GetFiles(dir))
                    files.Add(new FileInfo { path = Path.GetFileName(f), fileSize = new System.IO.FileInfo(f).Length });
                result.file = files.ToArray();
            });
            task = objects[t.Value];
            ((TaskInfo)task.Props["info"]).result = result;
            return t;
        }

        // The form 4.x hosts are called in: the search task is started by Begin, End gives it.
        public IAsyncResult BeginSearchDatastore_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, AsyncCallback callback, object asyncState)
        {
            return System.Threading.Tasks.Task.FromResult(SearchDatastore_Task(_this, datastorePath, searchSpec));
        }

        public ManagedObjectReference EndSearchDatastore_Task(IAsyncResult asyncResult)
        {
            return ((System.Threading.Tasks.Task<ManagedObjectReference>)asyncResult).Result;
        }

        // The 4.x form of the search of a folder and of every folder below it, a result each (the only form the stand-in answers).
        public IAsyncResult BeginSearchDatastoreSubFolders_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, AsyncCallback callback, object asyncState)
        {
            List<HostDatastoreBrowserSearchResults> results = new List<HostDatastoreBrowserSearchResults>();
            ManagedObjectReference t = Task(datastorePath, delegate
            {
                string root = LocalPath(datastorePath);
                foreach (string dir in new string[] { root }.Concat(Directory.GetDirectories(root, "*", SearchOption.AllDirectories)))
                {
                    string path = dir == root ? datastorePath : datastorePath.TrimEnd('/') + (datastorePath.EndsWith("]") ? " " : "/") + dir.Substring(root.Length).TrimStart('/');
                    results.Add((HostDatastoreBrowserSearchResults)((TaskInfo)objects[SearchDatastore_Task(_this, path, searchSpec).Value].Props["info"]).result);
                }
            });
            ((TaskInfo)objects[t.Value].Props["info"]).result = results.ToArray();
            return System.Threading.Tasks.Task.FromResult(t);
        }

        public ManagedObjectReference EndSearchDatastoreSubFolders_Task(IAsyncResult asyncResult)
        {
            return ((System.Threading.Tasks.Task<ManagedObjectReference>)asyncResult).Result;
        }

        // The 4.x form of the copy of a datastore file (the only form the stand-in answers).
        public IAsyncResult BeginCopyDatastoreFile_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destinationName, ManagedObjectReference destinationDatacenter, bool force, bool forceSpecified, AsyncCallback callback, object asyncState)
        {
            return System.Threading.Tasks.Task.FromResult(Task(destinationName, delegate { File.Copy(LocalPath(sourceName), LocalPath(destinationName), force); }));
        }

        public ManagedObjectReference EndCopyDatastoreFile_Task(IAsyncResult asyncResult)
        {
            return ((System.Threading.Tasks.Task<ManagedObjectReference>)asyncResult).Result;
        }

        // Registers the .vmx: the VM's disks are the files its "scsiX:Y.fileName" / "ideX:Y.fileName" lines name, in its folder.
        public ManagedObjectReference RegisterVM_Task(ManagedObjectReference _this, string path, string name, bool asTemplate, ManagedObjectReference pool, ManagedObjectReference host)
        {
            return Task(name, delegate
            {
                string ds = path.Substring(1, path.IndexOf(']') - 1);
                string vmx = path.Substring(path.IndexOf(']') + 1).Trim().TrimStart('/');
                if (objects.ContainsKey("vm-" + name))
                    throw new InvalidOperationException("The specified key, name, or identifier '" + name + "' already exists.");
                string[] lines = File.ReadAllLines(LocalPath(path));
                Remember("vm " + name + " " + ds + " " + vmx);
                int key = 2000;
                foreach (string line in lines)
                {
                    string[] kv = line.Split(new char[] { '=' }, 2);
                    if (kv.Length == 2 && System.Text.RegularExpressions.Regex.IsMatch(kv[0].Trim(), @"^(scsi|ide|sata|nvme)\d+:\d+\.fileName$"))
                    {
                        string disk = kv[1].Trim().Trim('"');
                        if (disk.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase))
                            Remember("disk " + name + " " + (key++) + " " + (disk.StartsWith("[") ? disk.Substring(disk.IndexOf(']') + 1).Trim() : Path.GetDirectoryName(vmx) + "/" + disk));
                    }
                }
            });
        }

        public ManagedObjectReference PowerOnVM_Task(ManagedObjectReference _this, ManagedObjectReference host)
        {
            MO vm = Get(_this);
            return Task((string)vm.Props["name"], delegate
            {
                if ((string)vm.Props["powerState"] == "poweredOn")
                    throw new InvalidOperationException("The attempted operation cannot be performed in the current state (Powered on).");
                Remember("power " + vm.Props["name"] + " poweredOn");
            });
        }

        public void RefreshStorageInfo(ManagedObjectReference _this)
        {
            Get(_this);
        }

        // ---------------------------------------------------------------- tasks and snapshots (tasks finish at once)
        static ManagedObjectReference Task(string entity, Action work)
        {
            MO task = Add("Task", "task-" + (++taskCounter), null);
            TaskInfo info = new TaskInfo { key = task.Ref.Value, task = task.Ref, entityName = entity, progress = 100, state = TaskInfoState.success };
            try
            {
                work();
            }
            catch (Exception e)
            {
                info.state = TaskInfoState.error;
                info.error = new LocalizedMethodFault { fault = "SystemError", localizedMessage = e.Message };
            }
            task.Props["info"] = info;
            return task.Ref;
        }

        public ManagedObjectReference CreateSnapshot_Task(ManagedObjectReference _this, string name, string description, bool memory, bool quiesce)
        {
            MO vm = Get(_this);
            return Task((string)vm.Props["name"], delegate
            {
                if (vm.Props.ContainsKey("snapshot"))
                    throw new InvalidOperationException("The stand-in keeps one snapshot a VM");
                MO snap = Add("VirtualMachineSnapshot", "snapshot-" + (++taskCounter), null);
                snap.Props["config"] = VmProperty(vm, "config");
                snap.Props["vm"] = vm.Ref;
                vm.Props["snapshot"] = new VirtualMachineSnapshotInfo
                {
                    currentSnapshot = snap.Ref,
                    rootSnapshotList = new VirtualMachineSnapshotTree[] { new VirtualMachineSnapshotTree { snapshot = snap.Ref, vm = vm.Ref, name = name, description = description, id = taskCounter, createTime = DateTime.Now } }
                };
            });
        }

        public ManagedObjectReference RemoveSnapshot_Task(ManagedObjectReference _this, bool removeChildren, bool consolidate, bool consolidateSpecified)
        {
            MO snap = Get(_this);
            MO vm = Get((ManagedObjectReference)snap.Props["vm"]);
            return Task((string)vm.Props["name"], delegate
            {
                vm.Props.Remove("snapshot");
                objects.Remove(snap.Ref.Value);
            });
        }

        static object Property(MO mo, string path)
        {
            string[] parts = path.Split('.');
            object v;
            if (mo.Ref.type == "VirtualMachine")
            {
                v = VmProperty(mo, path);
                if (v != null || path == "snapshot")
                    return v;
                v = VmProperty(mo, parts[0]);
            }
            else if (path == "parent")
                return mo.Parent;
            else if (mo.Ref.type == "SessionManager" && path == "currentSession")
                return new UserSession { userName = user };
            else if (!mo.Props.TryGetValue(parts[0], out v) && !mo.Props.TryGetValue(path, out v))
                return null;
            else if (mo.Props.ContainsKey(path))
                return mo.Props[path];
            for (int i = 1; i < parts.Length && v != null; i++)
            {
                System.Reflection.FieldInfo f = v.GetType().GetField(parts[i]);
                v = f == null ? null : f.GetValue(v);
            }
            return v;
        }

        static bool IsA(string type, string wanted)
        {
            return type == wanted || wanted == "ManagedEntity" || (wanted == "ComputeResource" && type == "ClusterComputeResource");
        }

        // ---------------------------------------------------------------- the vim25 calls
        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this)
        {
            Load();
            return new ServiceContent
            {
                about = About(), rootFolder = Ref("Folder", "group-d1"), propertyCollector = Ref("PropertyCollector", "propertyCollector"),
                viewManager = Ref("ViewManager", "ViewManager"), fileManager = Ref("FileManager", "FileManager"), sessionManager = Ref("SessionManager", "SessionManager")
            };
        }

        public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale)
        {
            if (userName != user || password != VimService.password)
                throw new SoapException("Cannot complete login due to an incorrect user name or password.", SoapException.ClientFaultCode);
            loggedIn = true;
            Uri u = new Uri(Url);
            CookieContainer.Add(u, new Cookie("vmware_soap_session", "\"" + Guid.NewGuid().ToString() + "\"", "/", u.Host));
            return new UserSession { userName = userName };
        }

        public void Logout(ManagedObjectReference _this)
        {
            loggedIn = false;
        }

        public ManagedObjectReference CreateContainerView(ManagedObjectReference _this, ManagedObjectReference container, string[] type, bool recursive)
        {
            return Ref("ContainerView", "session[" + String.Join(",", type) + "]");
        }

        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet)
        {
            if (!loggedIn)
                throw new SoapException("The session is not authenticated.", SoapException.ClientFaultCode);
            List<ObjectContent> result = new List<ObjectContent>();
            foreach (PropertyFilterSpec spec in specSet)
            {
                // Objects reached: a container view or a folder traversal reaches every object, else the object itself.
                List<MO> reached = new List<MO>();
                foreach (ObjectSpec os in spec.objectSet)
                {
                    bool all = os.obj.type == "ContainerView" || (os.selectSet != null && os.selectSet.Length > 0);
                    if (all)
                        reached.AddRange(objects.Values.Where(o => o.Ref.Value != os.obj.Value || !os.skip));
                    else if (!os.skip)
                        reached.Add(Get(os.obj));
                }
                foreach (MO mo in reached.Distinct())
                {
                    foreach (PropertySpec ps in spec.propSet.Where(p => IsA(mo.Ref.type, p.type)))
                    {
                        string[] paths = ps.all || ps.pathSet == null ? mo.Props.Keys.ToArray() : ps.pathSet;
                        DynamicProperty[] props = paths.Select(p => new DynamicProperty { name = p, val = Property(mo, p) }).Where(p => p.val != null).ToArray();
                        result.Add(new ObjectContent { obj = mo.Ref, propSet = props.Length > 0 ? props : null });
                    }
                }
            }
            return result.ToArray();
        }

        public RetrieveResult RetrievePropertiesEx(ManagedObjectReference _this, PropertyFilterSpec[] specSet, RetrieveOptions options)
        {
            return new RetrieveResult { objects = RetrieveProperties(_this, specSet) };
        }

        public RetrieveResult ContinueRetrievePropertiesEx(ManagedObjectReference _this, string token)
        {
            return null;
        }
    }
}
