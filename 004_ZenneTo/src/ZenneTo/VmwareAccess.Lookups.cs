/*
 * Looks up vSphere inventory objects and reads virtual machine disk and snapshot details through a
 * VimService connection. Most lookups first obtain the ServiceContent by calling
 * RetrieveServiceContent on a ServiceInstance reference built by hand. They then walk the
 * inventory: the property collector searches from the root folder or from a given object, and
 * GetDynamicProperty reads single properties on hosts, datastores and VMs. The disk helpers turn a
 * VM's device list into MyDiskInfo records, each holding the disk's own file followed by its
 * parent chain. VMHasIndependentDisks then scans those records or the raw devices for independent
 * disk modes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Renci.SshNet;
using ZenneTo;

namespace ZenneTo
{
    static partial class VmwareAccess
    {
        /// <summary>
        /// Each typeinfo row gives a managed object type name at index 0, followed by the property
        /// paths to fetch for it. Rows naming the same type are merged, and duplicate paths are
        /// dropped. For example, {"VirtualMachine","name"}, {"VirtualMachine","name","runtime"} and
        /// {"HostSystem"} yield two specs: VirtualMachine with pathSet {name, runtime} and
        /// all=false, and HostSystem with an empty pathSet and all=true.
        /// </summary>
        static internal PropertySpec[] BuildPropertySpecArray(String[][] typeinfo)
        {
            // Maps each type name to a Hashtable used as a set of its property paths. Only the
            // keys matter, and the values are placeholders.
            Hashtable _results = new Hashtable();

            for (int ti = 0; ti < typeinfo.Length; ti++)
            {
                // Reuses the set already made for this type, so repeated rows add to one spec
                // instead of creating another.
                Hashtable props = (Hashtable)_results[typeinfo[ti][0]];
                if (props == null)
                {
                    props = new Hashtable();
                    _results[typeinfo[ti][0]] = props;
                }
                bool first = false;
                for (int pi = 0; pi < typeinfo[ti].Length; pi++)
                {
                    String prop = typeinfo[ti][pi];
                    // The first element of the row is the type name, not a property, so the flag
                    // skips it once per row.
                    if (!first)
                    {
                        first = true;
                        continue;
                    }
                    if (!props.Contains(prop))
                    {
                        props[prop] = String.Empty;
                    }
                }
            }

            ArrayList _specarray = new ArrayList();
            // Hashtable enumeration order is unspecified, so neither the order of the specs nor
            // the order of the paths inside each pathSet follows the input order.
            foreach (String type in _results.Keys)
            {
                PropertySpec _spec = new PropertySpec();
                Hashtable props = (Hashtable)_results[type];
                _spec.type = type;
                // A type listed with no properties asks the collector for all of its properties.
                _spec.all = (props.Count == 0);
                _spec.pathSet = new String[props.Count];

                int index = 0;
                foreach (String prop in props.Keys)
                {
                    _spec.pathSet[index++] = prop;
                }

                _specarray.Add(_spec);
            }

            PropertySpec[] retSpecArray =
                   (PropertySpec[])_specarray.ToArray(typeof(PropertySpec));

            return retSpecArray;
        }
        /// <summary>
        /// Builds one PropertyFilterSpec that starts at root and passes it to retrievePropertiesEx,
        /// returning whatever that call returns. A null or empty typeinfo returns null without
        /// querying. A null collector or root falls back to the ServiceContent's property collector
        /// or root folder.
        /// </summary>
        internal static ObjectContent[] GetContentsRecursively(ServiceContent serviceContent, VimService vimService, ManagedObjectReference collector, ManagedObjectReference root, String[][] typeinfo, bool recurse)
        {
            if (typeinfo == null || typeinfo.Length == 0)
            {
                return null;
            }
            ManagedObjectReference usecoll = collector;
            if (usecoll == null)
                usecoll = serviceContent.propertyCollector;
            ManagedObjectReference useroot = root;
            if (useroot == null)
                useroot = serviceContent.rootFolder;

            SelectionSpec[] selectionSpecs = null;
            // Without recursion the selectSet stays null, so the filter covers only the root
            // object itself, not the objects beneath it.
            if (recurse)
            {
                selectionSpecs = BuildSelectionObjectsForSearch();
            }
            PropertySpec[] pSpecs = BuildPropertySpecArray(typeinfo);
            PropertyFilterSpec spec = new PropertyFilterSpec();
            spec.propSet = pSpecs;
            spec.objectSet = new ObjectSpec[] { new ObjectSpec() };
            spec.objectSet[0].obj = useroot;
            // skip=false keeps the starting object in the results as well as anything reached by
            // traversal.
            spec.objectSet[0].skip = false;
            spec.objectSet[0].selectSet = selectionSpecs;

            return retrievePropertiesEx(vimService, usecoll, new PropertyFilterSpec[] { spec });
        }

        /// <summary>
        /// Searches everything under root (the root folder when null) for an object whose "name"
        /// property equals name exactly, and returns the first such object. It returns null for an
        /// empty name, an empty result or no match.
        /// </summary>
        internal static ManagedObjectReference GetDescendantMoRef(VimService vimService, ServiceContent sic, ManagedObjectReference root, String type, String name)
        {
            if (name == null || name.Length == 0)
            {
                return null;
            }
            String[][] typeinfo = new String[][] { new String[] { type, "name" } };
            ObjectContent[] ocary =
                 GetContentsRecursively(sic, vimService, null, root, typeinfo, true);

            if (ocary == null || ocary.Length == 0)
            {
                return null;
            }
            ManagedObjectReference mor = null;
            DynamicProperty[] propary = null;
            String propval = null;
            bool found = false;
            // The loop stops at the first match, and mor keeps that object. When nothing matches,
            // mor holds the last object examined and is cleared afterwards.
            for (int oci = 0; oci < ocary.Length && !found; oci++)
            {
                ObjectContent oc = ocary[oci];
                mor = oc.obj;
                propary = oc.propSet;
                // A null type skips the type check, and typeIsA decides whether the returned
                // object's type counts as the requested one.
                if (type == null || (type != null && typeIsA(type, mor.type)))
                {

                    // Only the first returned property is read, since the spec requests just
                    // "name". An object with no properties leaves propval null and cannot match.
                    if (propary.Length > 0)
                    {
                        propval = (String)propary[0].val;
                    }
                    found = propval != null && name.Equals(propval);
                    // Reset so a value from this object cannot leak into the check of the next
                    // one.
                    propval = null;
                }
            }
            if (!found)
            {
                mor = null;
            }
            return mor;
        }

        /// <summary>
        /// Returns the first host in the named datacenter that has a datastore whose summary.name
        /// equals datastore, or null if there is none. The comparison is the C# string equality
        /// operator, so it is case-sensitive.
        /// </summary>
        public static ManagedObjectReference GetHostFromDataStore(VimService service, string datacenter, string datastore)
        {

            ManagedObjectReference hostmor = null;

            ManagedObjectReference mor = new ManagedObjectReference();
            mor.type = "ServiceInstance";
            mor.Value = "ServiceInstance";
            ServiceContent sic = service.RetrieveServiceContent(mor);
            // The datacenter is found by an exact-name search from the root folder. A null result
            // is passed on to getHostsFromDC unchanged.
            ManagedObjectReference root = VmwareAccess.GetDescendantMoRef(service, sic, null, "Datacenter", datacenter);

            ManagedObjectReference[] hostms = getHostsFromDC(service, sic, root);

            foreach (ManagedObjectReference h in hostms)
            {
                ManagedObjectReference[] ds = (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service, sic, h, "datastore");

                foreach (ManagedObjectReference d in ds)
                {
                    string dsname = (string)VmwareAccess.GetDynamicProperty(service, sic, d, "summary.name");

                    if (dsname == datastore)
                    {
                        hostmor = h;
                        break;
                    }
                }
                // Stops the outer host loop too, once the inner datastore loop has found a match.
                if (hostmor != null)
                    break;
            }

            return hostmor;
        }
        /// <summary>
        /// Appends parent.fileName, then follows .parent until it is null. Because parent is
        /// dynamic, any backing type with fileName and parent members works. For a chain delta2
        /// -&gt; delta1 -&gt; base, called with delta1 it appends delta1 then base.
        /// </summary>
        internal static void getAllDiskParent(dynamic parent, ref List<string> lista)
        {
            lista.Add(parent.fileName);
            if ((parent.parent != null))
                getAllDiskParent(parent.parent, ref lista);
        }
        /// <summary>
        /// Builds one MyDiskInfo for each VirtualDisk whose backing is file based. Its paths start
        /// with the disk's own file and continue through its parent disks up to the base. Disks
        /// with other backings produce no entry.
        /// </summary>
        internal static List<MyDiskInfo> getDisksInfo(VirtualMachineConfigInfo configinfo)
        {
            List<MyDiskInfo> listaDisks = new List<MyDiskInfo>();

            foreach (VirtualDevice device in configinfo.hardware.device)
            {
                if (device is VirtualDisk)
                {
                    MyDiskInfo info = null;
                    string key = ((VirtualDisk)device).key.ToString();
                    string diskMode = "";
                    string fileName = "";

                    if (device.backing is VirtualDeviceFileBackingInfo)
                    {
                        fileName = ((VirtualDeviceFileBackingInfo)device.backing).fileName;
                        
                        // Stays null for file backings not listed below, and then only the disk's
                        // own file is recorded.
                        dynamic parent = null;

                        // These checks are independent ifs rather than else-if, so if several
                        // matched, the last one would set diskMode and parent.
                        if (device.backing is VirtualDiskFlatVer1BackingInfo)
                        {
                            diskMode = ((VirtualDiskFlatVer1BackingInfo)device.backing).diskMode;
                            parent = ((VirtualDiskFlatVer1BackingInfo)device.backing).parent;
                        } 

                        if (device.backing is VirtualDiskFlatVer2BackingInfo)
                        {
                            diskMode = ((VirtualDiskFlatVer2BackingInfo)device.backing).diskMode;
                            parent = ((VirtualDiskFlatVer2BackingInfo)device.backing).parent;
                        }

                        if (device.backing is VirtualDiskRawDiskMappingVer1BackingInfo)
                        {
                            diskMode = ((VirtualDiskRawDiskMappingVer1BackingInfo)device.backing).diskMode;
                            parent = ((VirtualDiskRawDiskMappingVer1BackingInfo)device.backing).parent;
                        }

                        if (device.backing is VirtualDiskSeSparseBackingInfo)
                        {
                            diskMode = ((VirtualDiskSeSparseBackingInfo)device.backing).diskMode;
                            parent = ((VirtualDiskSeSparseBackingInfo)device.backing).parent;
                        }

                        if (device.backing is VirtualDiskSparseVer1BackingInfo)
                        {
                            diskMode = ((VirtualDiskSparseVer1BackingInfo)device.backing).diskMode;
                            parent = ((VirtualDiskSparseVer1BackingInfo)device.backing).parent;
                        }
                          
                        if (device.backing is VirtualDiskSparseVer2BackingInfo)
                        {
                            diskMode = ((VirtualDiskSparseVer2BackingInfo)device.backing).diskMode;
                            parent = ((VirtualDiskSparseVer2BackingInfo)device.backing).parent;
                        }
                        List<string> listDisk = new List<string>();
                        // The own file goes first, so the resulting paths run from the current
                        // disk down to its oldest parent.
                        listDisk.Add(fileName);
                        if (parent != null)
                            getAllDiskParent(parent, ref listDisk);

                        info = new MyDiskInfo(key, diskMode, 0);
                        foreach (string path in listDisk)
                            info.addPath(path);
                    }

                    if (info != null)
                        listaDisks.Add(info);
                }
            }
            return listaDisks;
        }
        /// <summary>
        /// Returns true if any disk's mode contains "independent", which covers modes such as
        /// independent_persistent and independent_nonpersistent, matched ordinally and
        /// case-sensitively. The loop does not stop at the first hit, so every independent disk
        /// gets logged.
        /// </summary>
        internal static Boolean VMHasIndependentDisks(List<MyDiskInfo> Disks)
        {
            bool hasIndependentDisk = false;

            foreach (MyDiskInfo _diskInfo in Disks)
            {
                if (_diskInfo._diskMode.IndexOf("independent", StringComparison.Ordinal) != -1 )
                {
                    // _paths[0] is the disk's own file when the list came from getDisksInfo, which
                    // always adds that path first.
                    GlobalVar.LogController.WriteLog("!!Virtual machine contains independent disk: <" + _diskInfo._key + "> " + _diskInfo._paths[0]);
                    hasIndependentDisk = true;
                }                
            }
            return hasIndependentDisk;
        }

        /// <summary>
        /// Works directly on the device list. Each independent disk's file name is appended to
        /// independentDisks, and the method returns true if at least one was found.
        /// </summary>
        internal static Boolean VMHasIndependentDisks(VirtualMachineConfigInfo configinfo, ref List < String >   independentDisks, List<string> esclusioni) 
        {
            bool HasSharedDisk = false;

            // Every device is checked, not only VirtualDisk. Any device whose backing is not one
            // of the types below keeps an empty diskMode and is never reported.
            foreach (VirtualDevice device in configinfo.hardware.device)
            {

                string diskMode = "";
                string fileName = "";

                {
                    // Unlike getDisksInfo, this chain has no SeSparse case, so disks with that
                    // backing are not inspected here.
                    if (device.backing is VirtualDiskFlatVer1BackingInfo)
                    {
                        diskMode = ((VirtualDiskFlatVer1BackingInfo)device.backing).diskMode;
                        fileName = ((VirtualDiskFlatVer1BackingInfo)device.backing).fileName;
                        object parent = ((VirtualDiskFlatVer1BackingInfo)device.backing).parent;
                    }
                    else if (device.backing is VirtualDiskFlatVer2BackingInfo)
                    {
                        diskMode = ((VirtualDiskFlatVer2BackingInfo)device.backing).diskMode;
                        fileName = ((VirtualDiskFlatVer2BackingInfo)device.backing).fileName;
                        object parent = ((VirtualDiskFlatVer2BackingInfo)device.backing).parent;
                    }
                    else if (device.backing is VirtualDiskRawDiskMappingVer1BackingInfo)
                    {
                        diskMode = ((VirtualDiskRawDiskMappingVer1BackingInfo)device.backing).diskMode;
                        fileName = ((VirtualDiskRawDiskMappingVer1BackingInfo)device.backing).fileName;
                        object parent = ((VirtualDiskRawDiskMappingVer1BackingInfo)device.backing).parent;
                    }
                    else if (device.backing is VirtualDiskSparseVer1BackingInfo)
                    {
                        diskMode = ((VirtualDiskSparseVer1BackingInfo)device.backing).diskMode;
                        fileName = ((VirtualDiskSparseVer1BackingInfo)device.backing).fileName;
                        object parent = ((VirtualDiskSparseVer1BackingInfo)device.backing).parent;
                    }
                    else if (device.backing is VirtualDiskSparseVer2BackingInfo)
                    {
                        diskMode = ((VirtualDiskSparseVer2BackingInfo)device.backing).diskMode;
                        fileName = ((VirtualDiskSparseVer2BackingInfo)device.backing).fileName;
                        object parent = ((VirtualDiskSparseVer2BackingInfo)device.backing).parent;
                    }

                        if (diskMode.IndexOf("independent", StringComparison.Ordinal) != -1)
                        {
                            GlobalVar.LogController.WriteLog("Virtual machine contains independent disk: " + fileName);
                            HasSharedDisk = true;
                            independentDisks.Add(fileName);
                        }

                }

            }
            return HasSharedDisk;
        }
        /// <summary>
        /// Walks the snapshot tree depth first and appends to lista. A node with children adds its
        /// id as six digits (7 becomes "000007") and then recurses into its children. A leaf first
        /// adds every layoutEx.snapshot dataKey of its VM, then its own id. A null array adds
        /// nothing.
        /// </summary>
        internal static void returnListSnapshotID(VimService service, VirtualMachineSnapshotTree[] virtualMachinesnapshottree, ref List<string> lista)
        {
            ManagedObjectReference mor = new ManagedObjectReference();
            mor.type = "ServiceInstance";
            mor.Value = "ServiceInstance";
            ServiceContent sic = service.RetrieveServiceContent(mor);
            if (virtualMachinesnapshottree != null)
            {
                foreach (VirtualMachineSnapshotTree s in virtualMachinesnapshottree)
                {
                    if (s.childSnapshotList != null)
                    {
                        lista.Add(s.id.ToString("000000"));
                        returnListSnapshotID(service, s.childSnapshotList, ref lista);
                    }
                    else
                    {
                        VirtualMachineFileLayoutExSnapshotLayout[] layoutEx;
                        // layoutEx.snapshot is read from the VM, not from this snapshot node, so
                        // each leaf adds the same VM-wide set of data keys again.
                        layoutEx = (VirtualMachineFileLayoutExSnapshotLayout[])VmwareAccess.GetDynamicProperty(service, sic, s.vm, "layoutEx.snapshot");
                        foreach (VirtualMachineFileLayoutExSnapshotLayout l in layoutEx)
                            lista.Add((l.dataKey).ToString());
                        lista.Add(s.id.ToString("000000"));
                    }
                }
            }
        }
        /// <summary>
        /// Reads the VM's snapshot.rootSnapshotList and flattens it into a list of IDs through
        /// returnListSnapshotID.
        /// </summary>
        internal static List<string> getSnapshotIDlist(VimService service, ManagedObjectReference vm)
        {
            List<string> IDlist = new List<string>();
            ManagedObjectReference mor = new ManagedObjectReference();
            mor.type = "ServiceInstance";
            mor.Value = "ServiceInstance";
            ServiceContent sic = service.RetrieveServiceContent(mor);
            VirtualMachineSnapshotTree[] rootSnapshotList;
            rootSnapshotList = (VirtualMachineSnapshotTree[])VmwareAccess.GetDynamicProperty(service, sic, vm, "snapshot.rootSnapshotList");
            returnListSnapshotID(service, rootSnapshotList, ref IDlist);
            return IDlist;
        }
        
        /// <summary>
        /// Returns the first datastore in the datacenter whose name matches datastoreName, ignoring
        /// case under the current culture, and that reports freeSpace above zero. referr explains a
        /// null result and is empty on success.
        /// </summary>
        internal static ManagedObjectReference GetDatastoreFromDataCenter(VimService service,
                                                ServiceContent serviceContent,
                                                ManagedObjectReference dataCenterMoRef,
                                                string datastoreName, out string referr)
        {
            
            referr = "Datastore not found";
            ManagedObjectReference[] datastoreMoRefs =
                (ManagedObjectReference[])GetDynamicProperty(service, serviceContent,
                                              dataCenterMoRef, "datastore");
            

            ManagedObjectReference datastoreMoRef = null;
            foreach (ManagedObjectReference d in datastoreMoRefs)
            {
                DatastoreSummary dsummary = (DatastoreSummary)GetDynamicProperty(service, serviceContent, d, "summary");
                // A matching name with no free space only updates the message and keeps scanning,
                // so a later datastore with the same name and free space can still be returned.
                if (dsummary.name.Equals(datastoreName, StringComparison.CurrentCultureIgnoreCase))
                {
                    DatastoreInfo info = (DatastoreInfo)GetDynamicProperty(service, serviceContent, d, "info");
                    if (info.freeSpace > 0)
                    {
                        datastoreMoRef = d;
                        referr = "";
                        break;
                    }
                    else
                    {
                        referr = "Not enough free space in datastore";
                    }
                }
            }

            return datastoreMoRef;
        }
        /// <summary>
        /// Sets the CRMV status, then asks the server to unregister the VM. Any exception is
        /// caught, its message is copied to refErr and logged, and false is returned. A successful
        /// call returns true with an empty refErr.
        /// </summary>
        internal static Boolean UnregisterVM(VimService vimService, ManagedObjectReference vm, out string refErr)
        {
            GlobalVar.LogController.SetStatus("CRMV", "");
            refErr = "";
            ManagedObjectReference mor = new ManagedObjectReference();
            mor.type = "ServiceInstance";
            mor.Value = "ServiceInstance";
            ServiceContent sic = vimService.RetrieveServiceContent(mor);
            try
            {
                vimService.UnregisterVM(vm);
                GlobalVar.LogController.WriteLog("Virtual Machine unregistered successfully");
                return true;
            }
            catch (Exception vmException)
            {
                refErr = vmException.Message;
                GlobalVar.LogController.WriteLog("Exception unregistering Virtual Machine (" + vmException.Message + ")");
                return false;
            }
        }
    }
}
