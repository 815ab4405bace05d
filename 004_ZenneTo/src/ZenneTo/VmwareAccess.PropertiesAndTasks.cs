/*
 * Builds an in-memory inventory of vSphere datacenters, hosts or compute resources, datastores and
 * virtual machines, and provides helpers for reading properties and waiting on tasks. Two builders
 * fetch every object of each type in bulk through getEntitiesByType and then join them by
 * comparing ManagedObjectReference.Value strings in nested loops. A third builder walks the tree
 * instead, making one GetDynamicProperty round trip per property. Results are appended to shared
 * GlobalVar lists, and each entry point first obtains ServiceContent from the fixed
 * "ServiceInstance" reference because GetDynamicProperty needs it. WaitForTask polls a task until
 * it ends, reporting progress, answering VM questions through AnswerQuestion and cancelling when
 * AbortManager requests it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ZenneTo
{
    internal static partial class VmwareAccess
    {
        /// <summary>
        /// Builds a Datacenter → ComputeResource → (Datastore → VM, Host) tree into
        /// GlobalVar._Datacenters. All five entity types are fetched once up front, and each child
        /// is then found by a linear scan over the matching dictionary, so the work grows with the
        /// product of the counts. Any exception ends the build and makes the method return false;
        /// objects already added to the global list stay there.
        /// </summary>
        internal static Boolean getFullInventoryFromService1(VimService service)
        {
            bool result = true;
            try
            {
                // The ServiceInstance reference with this fixed type and value is the root that
                // RetrieveServiceContent answers from; the returned content is needed by every
                // GetDynamicProperty call below.
                ManagedObjectReference SIC = new ManagedObjectReference();
                SIC.type = "ServiceInstance";
                SIC.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SIC);
                GlobalVar.LogController.WriteLog("Listing Full Inventory tree");
                
                GlobalVar.LogController.WriteLog("Get all DataCenter ");
                // One list is reused for every request; each getEntitiesByType call receives its
                // own ToArray copy, so clearing and refilling the list afterwards does not affect
                // the paths already passed.
                List<string> pathSet = new List<string>();
                pathSet.Add("name"); 
                pathSet.Add("hostFolder");
                // Each result maps an object reference to a dictionary keyed by the requested path
                // strings. The lookups below use exactly these strings, so renaming a path here
                // means renaming the matching index expressions too.
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> dataCenterObjectContent = VmwareAccess.getEntitiesByType( service, "Datacenter", pathSet.ToArray());
                
                GlobalVar.LogController.WriteLog("Get all ComputeResource ");
                pathSet.Clear();
                pathSet.Add("name");
                pathSet.Add("host");
                pathSet.Add("datastore");
                pathSet.Add("summary");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> computeResourceObjectContent = VmwareAccess.getEntitiesByType( service, "ComputeResource", pathSet.ToArray());
                
                GlobalVar.LogController.WriteLog("Get all Datastore ");
                pathSet.Clear();
                pathSet.Add("name");
                pathSet.Add("summary");
                pathSet.Add("info");
                pathSet.Add("vm");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> dataStoreObjectContent = VmwareAccess.getEntitiesByType(service, "Datastore", pathSet.ToArray());

                GlobalVar.LogController.WriteLog("Get all HostSystem ");
                pathSet.Clear();
                pathSet.Add("name");
                pathSet.Add("config");
                pathSet.Add("summary");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> hostSystemObjectContent = VmwareAccess.getEntitiesByType(service, "HostSystem", pathSet.ToArray());

                // "name" is not requested for VMs; the VM name is carried inside the config
                // property instead.
                GlobalVar.LogController.WriteLog("Get all VirtualMachine ");
                pathSet.Clear();
                pathSet.Add("config");
                pathSet.Add("layoutEx");
                pathSet.Add("summary");
                pathSet.Add("capability");
                pathSet.Add("guest");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> virtualMachineObjectContent = VmwareAccess.getEntitiesByType(service, "VirtualMachine", pathSet.ToArray());

                // Each datacenter creates a new MyDatacenter and appends it with no duplicate
                // check, so calling this method twice lists every datacenter twice.
                foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> mor_datacenter in dataCenterObjectContent)
                {
                    var key = mor_datacenter.Key;
                    Dictionary<String, Object> dataCenterSingle = mor_datacenter.Value;
                    MyDatacenter newDatacenter = new MyDatacenter(dataCenterSingle["name"].ToString());
                    GlobalVar._Datacenters.Add(newDatacenter);
                    ManagedObjectReference dataCenterHostFolder = (ManagedObjectReference)dataCenterSingle["hostFolder"];
                    // Children of the datacenter's host folder are read with a separate round trip
                    // per datacenter. Only children whose type string is exactly "ComputeResource"
                    // are handled; a plain string comparison is used rather than typeIsA, so any
                    // other type is skipped.
                    ManagedObjectReference[] childEntity = (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service,serviceContent, dataCenterHostFolder, "childEntity");
                    
                    foreach (ManagedObjectReference childMor in childEntity)
                    {
                        if (childMor.type == "ComputeResource")
                        {
                            foreach (KeyValuePair<ManagedObjectReference,Dictionary<String, Object>> mor_computeResource in computeResourceObjectContent)
                            {                                
                                // The join compares only the Value strings and ignores the type;
                                // the break at the end of this block stops the scan at the first
                                // match.
                                if (mor_computeResource.Key.Value == childMor.Value)
                                {
                                    string computeResourceName = mor_computeResource.Value["name"].ToString();
                                    ManagedObjectReference[] computeResouceHost = (ManagedObjectReference[])mor_computeResource.Value["host"];
                                    ManagedObjectReference[] computeResouceDatastore = (ManagedObjectReference[])mor_computeResource.Value["datastore"];
                                    ComputeResourceSummary computeResourceSummary = (ComputeResourceSummary)mor_computeResource.Value["summary"];
                                    MyComputerResource newComputer = new MyComputerResource(computeResourceName, computeResourceSummary);
                                    // A datastore reference that has no entry in the bulk
                                    // Datastore result is skipped, because no branch of the inner
                                    // loop matches it.
                                    foreach (ManagedObjectReference ds in computeResouceDatastore)
                                    {
                                        foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> mor_datastore in dataStoreObjectContent)
                                        {
                                            if (mor_datastore.Key.Value == ds.Value)
                                            {
                                                string datastoreName = mor_datastore.Value["name"].ToString();
                                                DatastoreSummary datastoreSummary = (DatastoreSummary)mor_datastore.Value["summary"];
                                                DatastoreInfo datastorInfo = (DatastoreInfo)mor_datastore.Value["info"];
                                                ManagedObjectReference[] virtualMachineMorefs = (ManagedObjectReference[])mor_datastore.Value["vm"];
                                                MyDataStoreInfo newDataStore = new MyDataStoreInfo(datastoreName, datastoreSummary, datastorInfo);

                                                // The "vm" property can be null for a datastore with
                                                // no VMs; substituting an empty array lets the loop
                                                // run zero times instead of throwing.
                                                foreach(ManagedObjectReference vm in virtualMachineMorefs ?? new ManagedObjectReference[0])
                                                {
                                                    foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> mor_vm in virtualMachineObjectContent)
                                                    {
                                                        if (mor_vm.Key.Value == vm.Value)
                                                        {
                                                            VirtualMachineConfigInfo virtualMachineConfigInfo = (VirtualMachineConfigInfo)mor_vm.Value["config"];
                                                            VirtualMachineFileLayoutEx virtualMachineFileLayoutEx = (VirtualMachineFileLayoutEx)mor_vm.Value["layoutEx"];
                                                            VirtualMachineSummary virtualMachineSummary = (VirtualMachineSummary)mor_vm.Value["summary"];
                                                            VirtualMachineCapability virtualMachineCapability = (VirtualMachineCapability)mor_vm.Value["capability"];
                                                            GuestInfo guestInfo = (GuestInfo)mor_vm.Value["guest"];                                                            
                                                            // layoutEx must be present here; a null layoutEx
                                                            // raises an exception that ends the whole build in
                                                            // the catch below.
                                                            bool isSnapshot = (virtualMachineFileLayoutEx.snapshot != null);
                                                            // A VM without config is not added; the break leaves
                                                            // the search loop and moves on to the next VM
                                                            // reference of the datastore.
                                                            if (virtualMachineConfigInfo == null)
                                                                break;
                                                            // The reference's Value string becomes the VM's
                                                            // identifier, and only the file list of layoutEx is
                                                            // kept.
                                                            MyVirtualMachineInfo newVirtualMachine = new MyVirtualMachineInfo(vm.Value, 
                                                                                                      virtualMachineConfigInfo, virtualMachineFileLayoutEx.file, 
                                                                                                      virtualMachineSummary, virtualMachineCapability, guestInfo, isSnapshot);
                                                            newDataStore.addVirtualMachineInfo(newVirtualMachine);
                                                            break;
                                                        }
                                                    }
                                                }
                                                // The datastore is attached to the compute resource
                                                // even when none of its VMs matched.
                                                newComputer.addDataStore(newDataStore);                                           
                                                break;
                                            }
                                        }
                                    }
                                    foreach (ManagedObjectReference mor_host in computeResouceHost)
                                    {
                                        foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> hostSystemObject in hostSystemObjectContent)
                                        {
                                            if (hostSystemObject.Key.Value == mor_host.Value)
                                            {
                                                string hostSystemName = hostSystemObject.Value["name"].ToString();
                                                HostConfigInfo hostSystemConfiguration = (HostConfigInfo)hostSystemObject.Value["config"];

                                                List<HostIpConfig> hostIpConfigList = new List<HostIpConfig>();
                                                // With no host config the host receives an empty IP
                                                // array. Console vNIC addresses come first and vNIC
                                                // addresses after them, which fixes the order of the
                                                // array.
                                                if (hostSystemConfiguration != null)
                                                {
                                                    HostNetworkInfo network = hostSystemConfiguration.network;
                                                    if (network.consoleVnic != null)
                                                    {
                                                        for (int i = 0; i < network.consoleVnic.Count(); i++)
                                                        {
                                                            hostIpConfigList.Add(network.consoleVnic[i].spec.ip);
                                                        }
                                                    }
                                                    if (network.vnic != null)
                                                    {
                                                        for (int i = 0; i < network.vnic.Count(); i++)
                                                        {
                                                            hostIpConfigList.Add(network.vnic[i].spec.ip);
                                                        }
                                                    }                                                    
                                                }
                                                HostIpConfig[] hostIpConfig = hostIpConfigList.ToArray();
                                                HostListSummary hostSummary = (HostListSummary)hostSystemObject.Value["summary"];
                                                // The list summary is split into its hardware,
                                                // status, runtime and config parts for the
                                                // constructor, alongside the full config.
                                                MyHostInfo newHostInfo = new MyHostInfo(hostSystemName, hostIpConfig, hostSummary.hardware, hostSummary.overallStatus, hostSummary.runtime, hostSummary.config, hostSystemConfiguration);
                                                newComputer.addHost(newHostInfo);
                                                break;
                                            }
                                        }
                                    }
                                    // The compute resource is added only after its datastores and
                                    // hosts are filled; the break ends the scan once the matching
                                    // entry has been handled.
                                    newDatacenter.addComputerResource(newComputer);
                                    break;
                                }
                            }
                        }
                    }                    
                }
            }
            catch(Exception exc)
            {
                // Exceptions are reported through the return value and the error log only; the
                // inner message is appended when present.
                result = false;
                string msg = exc.Message;
                if (exc.InnerException != null)
                    msg += (" Details: " + exc.InnerException.Message);
                GlobalVar.LogController.WriteError("EXPERR", msg, "");
            }
            return result;
        }
        /// <summary>
        /// Builds a Datacenter → Host → Datastore → VM tree into GlobalVar._DataCenterInfos. A host
        /// is linked to a datacenter when they share a datastore reference, not by folder
        /// containment. Datacenters whose name is already in the list are skipped entirely, so a
        /// second call adds nothing to them.
        /// </summary>
        internal static Boolean getFullInventoryFromService( VimService service)
        {
            bool result = true;
            try
            {
                ManagedObjectReference SIC = new ManagedObjectReference();
                SIC.type = "ServiceInstance";
                SIC.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SIC);
                GlobalVar.LogController.WriteLog("Listing Full Inventory tree ");
                List<string> pathSet = new List<string>();
                pathSet.Add("name");
                pathSet.Add("config");
                pathSet.Add("datastore");
                // Dotted paths request nested properties, and the returned dictionary is keyed by
                // the same dotted strings, which the lookups such as "summary.hardware" below rely
                // on.
                pathSet.Add("configManager.networkSystem");
                pathSet.Add("config.product.productLineId");
                pathSet.Add("summary.hardware");
                pathSet.Add("summary.overallStatus");
                pathSet.Add("summary.runtime");
                pathSet.Add("summary.config");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> hostSystemObjectContent = VmwareAccess.getEntitiesByType( service, "HostSystem", pathSet.ToArray());
                pathSet.Clear();
                pathSet.Add("name");
                pathSet.Add("datastore");
                Dictionary<ManagedObjectReference, Dictionary<string, object>> dataCenterObjectContent = VmwareAccess.getEntitiesByType(service, "Datacenter", pathSet.ToArray());
                pathSet.Clear();
                pathSet.Add("name");
                pathSet.Add("summary");
                pathSet.Add("info");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> dataStoreObjectContent = VmwareAccess.getEntitiesByType( service, "Datastore", pathSet.ToArray());
                pathSet.Clear();
                pathSet.Add("datastore");
                pathSet.Add("config");
                // Only the file list of layoutEx is requested, and "snapshot" is read directly to
                // decide whether the VM has snapshots.
                pathSet.Add("layoutEx.file");
                pathSet.Add("summary");
                pathSet.Add("capability");
                pathSet.Add("snapshot");
                pathSet.Add("guest");
                Dictionary<ManagedObjectReference, Dictionary<String, Object>> virtualMachineObjectContent = VmwareAccess.getEntitiesByType( service, "VirtualMachine", pathSet.ToArray());

                foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> dataCenterObject in dataCenterObjectContent)
                {
                    var dataCenterMoref = dataCenterObject.Key;
                    var dataCenterValues = dataCenterObject.Value;
                    // The lookup compares the stored name with the raw property value through
                    // Equals, so it matches only when that value is a string equal to the name.
                    MyDataCenterInfo myDataCenter = GlobalVar._DataCenterInfos.Find(x => x._name.Equals(dataCenterValues["name"]));
                    if (myDataCenter != null)
                        continue;
                    // The ContainsKey guard turns a missing property into null. A datacenter
                    // without a datastore list is still registered, but it gets no hosts because
                    // of the continue below.
                    ManagedObjectReference[] dataCenterDatastoreMorefs = (ManagedObjectReference[])(dataCenterValues.ContainsKey("datastore") ? dataCenterValues["datastore"] : null);
                    myDataCenter = new MyDataCenterInfo(dataCenterValues["name"].ToString());
                    GlobalVar._DataCenterInfos.Add(myDataCenter);
                    GlobalVar.LogController.WriteLog("Find DataCenter <" + dataCenterValues["name"] + ">");
                    if (dataCenterDatastoreMorefs == null)
                        continue;
                    // Every host is tested against every datacenter. For example, a host with
                    // datastores [ds-1, ds-2] and a datacenter with [ds-2, ds-3] share only ds-2,
                    // so addHost runs once and ds-2 is attached to the host it returns.
                    foreach (KeyValuePair<ManagedObjectReference,Dictionary<String, Object>> hostSystemObject in hostSystemObjectContent)
                    {
                        var hostSystemMoref = hostSystemObject.Key;
                        var hostSystemValues = hostSystemObject.Value;
                        ManagedObjectReference[] hostSystemDatastoreMorefs = (ManagedObjectReference[])(hostSystemValues.ContainsKey("datastore") ? hostSystemValues["datastore"] : null);
                        if (hostSystemDatastoreMorefs == null)
                            continue;

                        // The outer variable walks the host's datastore list and the inner one the
                        // datacenter's, the reverse of what their names suggest. After the Value
                        // check both refer to the same datastore, so either one can be used for
                        // the lookup at the Datastore stage.
                        foreach (ManagedObjectReference dataCenterDatastoreMoref in hostSystemDatastoreMorefs)
                        {
                            foreach(ManagedObjectReference hostSystemDatastoreMoref in dataCenterDatastoreMorefs)
                            {
                                if (dataCenterDatastoreMoref.Value != hostSystemDatastoreMoref.Value)
                                    continue;
                                // These are unboxing casts from object; ManagedEntityStatus is an
                                // enum, so a null value there throws.
                                HostHardwareSummary hostHardware = (HostHardwareSummary)hostSystemValues["summary.hardware"];
                                ManagedEntityStatus hostOverallStatus = (ManagedEntityStatus)hostSystemValues["summary.overallStatus"];
                                HostRuntimeInfo hostRuntime = (HostRuntimeInfo)hostSystemValues["summary.runtime"];
                                HostConfigSummary hostConfigSummary = (HostConfigSummary)hostSystemValues["summary.config"];
                                HostConfigInfo hostConfigInfo = (HostConfigInfo)hostSystemValues["config"];
                                ManagedObjectReference networkSystemMoref = (ManagedObjectReference)hostSystemValues["configManager.networkSystem"];
                                List<HostIpConfig> hostIpConfigList = new List<HostIpConfig>();
                                if (networkSystemMoref != null)
                                {
                                    // Network info is fetched through the host's network system
                                    // reference, with one extra round trip for each matching
                                    // host-datastore pair.
                                    HostNetworkInfo hostNetworkInfo = (HostNetworkInfo)VmwareAccess.GetDynamicProperty(service,serviceContent, networkSystemMoref, "networkInfo");
                                    if (hostNetworkInfo.consoleVnic != null)
                                    {
                                        for (int i = 0; i < hostNetworkInfo.consoleVnic.Count(); i++)
                                        {
                                            hostIpConfigList.Add(hostNetworkInfo.consoleVnic[i].spec.ip);
                                        }
                                    }
                                    if (hostNetworkInfo.vnic != null)
                                    {
                                        for (int i = 0; i < hostNetworkInfo.vnic.Count(); i++)
                                        {
                                            hostIpConfigList.Add(hostNetworkInfo.vnic[i].spec.ip);
                                        }
                                    }
                                }
                                HostIpConfig[] hostIpConfig = hostIpConfigList.ToArray();
                                // addHost returns the MyHostInfo that the datastores below are
                                // attached to, and it is called once for each datastore the host
                                // shares with this datacenter.
                                MyHostInfo myHostInfo = myDataCenter.addHost(new MyHostInfo(hostSystemValues["name"].ToString(), hostIpConfig, hostHardware, hostOverallStatus, hostRuntime, hostConfigSummary, hostConfigInfo));
                                GlobalVar.LogController.WriteLog("Host <" + hostSystemValues["name"] + "> addedd to the DataCenter <" + dataCenterValues["name"] + ">");

                                foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> dataStoreObject in dataStoreObjectContent)
                                {
                                    var dataStoreMoref = dataStoreObject.Key;
                                    var dataStoreValues = dataStoreObject.Value;

                                    // Only the Datastore entry whose reference equals the shared
                                    // datastore is used.
                                    if (dataStoreMoref.Value != dataCenterDatastoreMoref.Value)
                                        continue;
                                    MyDataStoreInfo myDataStore = myHostInfo.addDataStore(new MyDataStoreInfo(dataStoreValues["name"].ToString(), dataStoreValues["summary"] as DatastoreSummary, dataStoreValues["info"] as DatastoreInfo));
                                    GlobalVar.LogController.WriteLog("Dastore <" + dataStoreValues["name"] + "> addedd to the Host <" + hostSystemValues["name"] + ">");

                                    // VMs are assigned to the datastore by the bracketed datastore
                                    // name at the start of vmPathName, not by their datastore
                                    // reference list.
                                    foreach (KeyValuePair<ManagedObjectReference, Dictionary<String, Object>> virtualMachineObject in virtualMachineObjectContent)
                                    {
                                        var virtualMachineMoref = virtualMachineObject.Key;
                                        var virtualMachineValues = virtualMachineObject.Value;

                                        ManagedObjectReference[] virtualMachineDatastoreMorefs = (ManagedObjectReference[])virtualMachineObject.Value["datastore"];
                                        String path = (virtualMachineValues["summary"] as VirtualMachineSummary).config.vmPathName;
                                        // Substring(start, length) takes its start just after '['
                                        // and its length as the index of ']' minus one. For "[ds1]
                                        // vm/vm.vmx", '[' is at 0 and ']' is at 4, giving "ds1";
                                        // the length equals the name's length only when '[' is at
                                        // index 0.
                                        if (path.Substring(path.IndexOf('[') + 1, path.IndexOf(']') - 1) != dataStoreValues["name"].ToString())
                                            continue;
                                        bool isSnapshot = false;
                                        // A present snapshot property marks the VM as having
                                        // snapshots; currentSnapshot is read only for the log
                                        // line.
                                        VirtualMachineSnapshotInfo virtualMachineSnapshotInfo = (virtualMachineValues.ContainsKey("snapshot") ? (VirtualMachineSnapshotInfo)virtualMachineValues["snapshot"] : null);
                                        if (virtualMachineSnapshotInfo != null)
                                        {
                                            GlobalVar.LogController.WriteLog("Find Snapshot <" + virtualMachineSnapshotInfo.currentSnapshot.Value + ">");
                                            isSnapshot = true;
                                        }
                                        
                                        myDataStore.addVirtualMachineInfo(new MyVirtualMachineInfo(virtualMachineMoref.Value,
                                                 (VirtualMachineConfigInfo)virtualMachineValues["config"],
                                                 (VirtualMachineFileLayoutExFileInfo[])virtualMachineValues["layoutEx.file"],
                                                 (VirtualMachineSummary)virtualMachineValues["summary"],
                                                 (VirtualMachineCapability)virtualMachineValues["capability"],
                                                 (GuestInfo)virtualMachineValues["guest"],
                                                  isSnapshot));
                                        GlobalVar.LogController.WriteLog("Virtual Machine <" + virtualMachineMoref.Value + "> addedd to the Datastore <" + dataStoreValues["name"] + ">");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // Exceptions are reported only through the false return and the error log;
                // partially built entries remain in the global list.
                result = false;
                string msg = exc.Message;
                if (exc.InnerException != null)
                    msg += (" Details: " + exc.InnerException.Message);
                GlobalVar.LogController.WriteError("EXPERR", msg, "");
            }
            return result;
        }
        /// <summary>
        /// Walks the inventory one property at a time and returns "Success", or the exception
        /// message when the walk fails. Each host costs five GetDynamicProperty calls plus
        /// getHostIp and a datastore fetch, each datastore three more, and each VM six more.
        /// Existing datacenters are reused by name, but hosts are still added to them again on
        /// every call.
        /// </summary>
        internal static String getInventoryFromService(VimService service)
        {
            string result = "";
            try
            {
                ManagedObjectReference SIC = new ManagedObjectReference();
                SIC.type = "ServiceInstance";
                SIC.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SIC);
                GlobalVar.LogController.WriteLog("Listing Inventory tree ");
                // Only entries of the "name" property in each datacenter's propSet are acted on;
                // all other properties are ignored.
                foreach (ObjectContent dataCenterContent in getDatacenters(service, serviceContent))
                {
                    DynamicProperty[] dy = dataCenterContent.propSet;
                    if (dy != null)
                    {
                        ManagedObjectReference myDataCenterMoRef = null;
                        for (int i = 0; i < dy.Length; i++)
                        {
                            DynamicProperty y = dy[i];
                            
                            if (y.name == "name")
                            {
                                // The datacenter entry is reused when its name is already listed;
                                // otherwise it is created and appended first, so even a datacenter
                                // whose reference cannot be resolved below appears in the list.
                                MyDataCenterInfo myDataCenter = GlobalVar._DataCenterInfos.Find(x => x._name.Equals(y.val));
                                if (myDataCenter == null)
                                {
                                    myDataCenter = new MyDataCenterInfo(y.val.ToString());
                                    GlobalVar._DataCenterInfos.Add(myDataCenter);
                                }
                                // The datacenter reference is looked up again by type and name.
                                // When it cannot be resolved, the datacenter stays in the list
                                // with no hosts.
                                myDataCenterMoRef = GetDescendantMoRef(service,serviceContent, null, "Datacenter", y.val.ToString());
                                if (myDataCenterMoRef != null)
                                {
                                    GlobalVar.LogController.WriteLog("Find DataCenter : " + y.val.ToString());
                                    // Hosts getting
                                    ManagedObjectReference[] x_hostMo = getHostsFromDC(service, serviceContent, myDataCenterMoRef);
                                    // Hosts come from getHostsFromDC for this datacenter
                                    // reference.
                                    foreach (ManagedObjectReference hostMo in x_hostMo)
                                    {
                                        // The host name comes from summary.config.name and is
                                        // passed through ToString when the host is built, so it
                                        // must not be null.
                                        object hostName = VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "summary.config.name");
                                        GlobalVar.LogController.WriteLog("Find Host : " + hostName);
                                        HostHardwareSummary hostHardware = (HostHardwareSummary)VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "summary.hardware");
                                        ManagedEntityStatus hostOverallStatus = (ManagedEntityStatus)VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "summary.overallStatus");
                                        HostRuntimeInfo hostRuntime = (HostRuntimeInfo)VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "summary.runtime");
                                        HostConfigSummary hostConfigSummary = (HostConfigSummary)VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "summary.config");
                                        HostConfigInfo hostConfigInfo = (HostConfigInfo)VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "config");
                                        HostIpConfig[] hostIpConfig = getHostIp(service, serviceContent, hostMo);
                                        MyHostInfo myHostInfo = new MyHostInfo(hostName.ToString(),hostIpConfig, hostHardware, hostOverallStatus, hostRuntime, hostConfigSummary, hostConfigInfo);
                                        myDataCenter.addHost(myHostInfo);
                                        // Each host gets a fresh MyDataStoreInfo for every
                                        // datastore it sees, so a datastore shared by several
                                        // hosts appears once under each of them.
                                        ManagedObjectReference[] dataStoreMoffRef = (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service,serviceContent, hostMo, "datastore");
                                        foreach (ManagedObjectReference dataStoreMoRef in dataStoreMoffRef)
                                        {
                                            DatastoreSummary dataStoreSummary = (DatastoreSummary)VmwareAccess.GetDynamicProperty(service,serviceContent, dataStoreMoRef, "summary");
                                            DatastoreInfo dataStoreInfo = (DatastoreInfo)VmwareAccess.GetDynamicProperty(service, serviceContent, dataStoreMoRef, "info");
                                            GlobalVar.LogController.WriteLog("Find Datastore : " + dataStoreSummary.name);
                                            MyDataStoreInfo dataStoreInfo_newest = new MyDataStoreInfo(dataStoreSummary.name,dataStoreSummary, dataStoreInfo);
                                            myHostInfo.addDataStore(dataStoreInfo_newest);
                                            ManagedObjectReference[] virtualMachineMoRefs = (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service,serviceContent, dataStoreMoRef, "vm");
                                            // A datastore with no VMs can return null for "vm";
                                            // the empty-array fallback skips the loop in that
                                            // case.
                                            foreach (ManagedObjectReference virtualMachineMoRef in virtualMachineMoRefs ?? new ManagedObjectReference[0])
                                            {
                                                bool isSnapshot = false;
                                                VirtualMachineConfigInfo vm_Config = (VirtualMachineConfigInfo)VmwareAccess.GetDynamicProperty(service,serviceContent, virtualMachineMoRef, "config");
                                                VirtualMachineFileLayoutExFileInfo[] vm_File = (VirtualMachineFileLayoutExFileInfo[])VmwareAccess.GetDynamicProperty(service,serviceContent, virtualMachineMoRef, "layoutEx.file");
                                                VirtualMachineSummary vm_Summary = (VirtualMachineSummary)VmwareAccess.GetDynamicProperty(service,serviceContent, virtualMachineMoRef, "summary");
                                                VirtualMachineCapability vm_Capability = (VirtualMachineCapability)VmwareAccess.GetDynamicProperty(service,serviceContent, virtualMachineMoRef, "capability");
                                                GuestInfo guestInfo = (GuestInfo)VmwareAccess.GetDynamicProperty(service,serviceContent, virtualMachineMoRef, "guest");
                                                // The VM name is read from config, and the reference
                                                // Value is logged beside it to tell apart VMs with
                                                // the same name.
                                                GlobalVar.LogController.WriteLog("Find VM : " + vm_Config.name + "[" + virtualMachineMoRef.Value + "]");
                                                VirtualMachineSnapshotInfo vm_Snapshot = (VirtualMachineSnapshotInfo)VmwareAccess.GetDynamicProperty(service,serviceContent, virtualMachineMoRef, "snapshot");
                                                if (vm_Snapshot != null)
                                                    GlobalVar.LogController.WriteLog("Find Snapshot : " + vm_Snapshot.currentSnapshot.Value);
                                                isSnapshot = vm_Snapshot != null;
                                                MyVirtualMachineInfo virtualMachineInfo = new MyVirtualMachineInfo(virtualMachineMoRef.Value, vm_Config, vm_File, vm_Summary, vm_Capability, guestInfo, isSnapshot);
                                                dataStoreInfo_newest.addVirtualMachineInfo(virtualMachineInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // "Success" is set only after the whole walk finishes; any exception replaces the
                // result with the message text.
                result = "Success";
            }
            catch (Exception exc)
            {
                result = exc.Message;
                if (exc.InnerException != null)
                    result +=(" Details: " + exc.InnerException.Message);
                GlobalVar.LogController.WriteError("EXPERR", result,"");
            }
            return result;
        }
        /// <summary>
        /// Returns the reference of the VM whose config name equals virtualMachineName inside the
        /// named datacenter, optionally limited to one named datastore. It returns null when
        /// nothing matches or when an exception occurs; the error text is only logged.
        /// </summary>
        internal static ManagedObjectReference getVirtualMachineFormDataStore(VimService service, string datacenter, string datastore, string virtualMachineName)
        {
            ManagedObjectReference result = null;
            string lastStatus = "";
            try
            {
                ManagedObjectReference SIC = new ManagedObjectReference();
                SIC.type = "ServiceInstance";
                SIC.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SIC);
                GlobalVar.LogController.WriteLog("Get virtual machine from datacenter:\"" + datacenter + "\" - datastore: \"" + datastore + "\" ");
                
                foreach (ObjectContent x in VmwareAccess.getDatacenters(service, serviceContent))
                {
                    DynamicProperty[] dy = x.propSet;
                    if (dy != null)
                    {
                        ManagedObjectReference myDataCenterMoRef = null;
                        for (int i = 0; i < dy.Length; i++)
                        {
                            DynamicProperty y = dy[i];
                            // Only the "name" entry whose value equals the requested datacenter is
                            // processed; every other property entry is skipped.
                            if (y.name != "name" || y.val.ToString() != datacenter)
                                continue;
                            myDataCenterMoRef = VmwareAccess.GetDescendantMoRef(service, serviceContent, null, "Datacenter", y.val.ToString());
                            // When the reference cannot be resolved, the break leaves this
                            // datacenter's property loop and the search moves on to the next
                            // datacenter content.
                            if (myDataCenterMoRef == null)
                                break;
                            GlobalVar.LogController.WriteLog("Find DataCenter : " + y.val.ToString());
                            // Datastore affected getting
                            ManagedObjectReference[] x_datastoreMoref = (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service, serviceContent, myDataCenterMoRef, "datastore");
                            // The datacenter's datastore list is read in one call and its length
                            // is logged before the scan.
                            GlobalVar.LogController.WriteLog("Find " + x_datastoreMoref.Count().ToString() + " DataStores ");
                            foreach (ManagedObjectReference dataStoreMo in x_datastoreMoref)
                            {
                                DatastoreSummary datastoreSummary = (DatastoreSummary)VmwareAccess.GetDynamicProperty(service, serviceContent, dataStoreMo, "summary");
                                // With a datastore name given, only the datastore with that exact
                                // name is searched. After it is found, the breaks below end the
                                // datastore loop whether or not the VM was there.
                                if (datastore != "")
                                {
                                    if (datastoreSummary.name != datastore)
                                        continue;
                                    GlobalVar.LogController.WriteLog("Find DataStore : " + datastoreSummary.name);
                                    ManagedObjectReference[] virtualMachineMorefs = (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service, serviceContent, dataStoreMo, "vm");
                                    if (virtualMachineMorefs != null)
                                    {
                                        GlobalVar.LogController.WriteLog("Find " + virtualMachineMorefs.Count().ToString() + " virtual machines");
                                        foreach (ManagedObjectReference virtualMachineMore in virtualMachineMorefs)
                                        {
                                            VirtualMachineConfigInfo virtualMachineConfigInfo = (VirtualMachineConfigInfo)VmwareAccess.GetDynamicProperty(service, serviceContent, virtualMachineMore, "config");
                                            // VMs without config are logged and skipped rather
                                            // than compared.
                                            if (virtualMachineConfigInfo != null)
                                            {
                                                if (virtualMachineConfigInfo.name == virtualMachineName)
                                                {
                                                    result = virtualMachineMore;
                                                    GlobalVar.LogController.WriteLog("Find VM : " + virtualMachineConfigInfo.name);
                                                    // This break leaves only the VM loop; the break that
                                                    // follows then ends the datastore loop.
                                                    break;
                                                }
                                                else
                                                    GlobalVar.LogController.WriteLog("Find different VM : " + virtualMachineConfigInfo.name);
                                            }
                                            else
                                                GlobalVar.LogController.WriteLog("VirtualMachineConfigInfoMoref is null : " + virtualMachineMore);
                                        }
                                        break;
                                    }
                                    GlobalVar.LogController.WriteLog("virtualMachineMorefs is null : " + dataStoreMo);
                                    // A named datastore that has no VM list also ends the search,
                                    // with result still null.
                                    break;
                                }
                                // With an empty datastore name every datastore is searched. The
                                // break inside leaves only the VM loop, so a later datastore
                                // holding a VM of the same name overwrites result, and the last
                                // match in datastore order wins.
                                GlobalVar.LogController.WriteLog("Find DataStore : " + datastoreSummary.name);
                                foreach (ManagedObjectReference virtualMachineMoRef in (ManagedObjectReference[])VmwareAccess.GetDynamicProperty(service, serviceContent, dataStoreMo, "vm") ?? new ManagedObjectReference[0])
                                {
                                    VirtualMachineConfigInfo virtualMachineConfigInfo = (VirtualMachineConfigInfo)VmwareAccess.GetDynamicProperty(service, serviceContent, virtualMachineMoRef, "config");
                                    if (virtualMachineConfigInfo.name == virtualMachineName)
                                    {
                                        result = virtualMachineMoRef;
                                        GlobalVar.LogController.WriteLog("Find VM : " + virtualMachineConfigInfo.name);
                                        break;
                                    }
                                }
                            }
                            // Once the requested datacenter has been processed, its remaining
                            // property entries are not examined.
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The error text is only logged; callers see just a null result.
                lastStatus = exc.Message;
                if (exc.InnerException != null)
                    lastStatus += (" Details: " + exc.InnerException.Message);
                GlobalVar.LogController.WriteError("EXPERR", lastStatus, "");
            }
            return result;
        }

        /// <summary>
        /// Overload that leaves maxObjects unset.
        /// </summary>
        internal static ObjectContent[] retrievePropertiesEx(VimService service, ManagedObjectReference propertyCollector, PropertyFilterSpec[] specs)
        {
            return retrievePropertiesEx(service, propertyCollector, specs, null);
        }
        /// <summary>
        /// Retrieves properties across all result pages and returns them as one flat array. When
        /// maxObjects is null, maxObjectsSpecified is false, so the XML serializer leaves the field
        /// out of the request and the server chooses the page size.
        /// </summary>
        internal static ObjectContent[] retrievePropertiesEx(VimService service, ManagedObjectReference propertyCollector, PropertyFilterSpec[] specs, int? maxObjects)
        {
            List<ObjectContent> result = new List<ObjectContent>();
            RetrieveResult results = null;
            try
            {
                results = service.RetrievePropertiesEx(propertyCollector, specs, new RetrieveOptions()
                {
                    maxObjects = maxObjects.GetValueOrDefault(),
                    maxObjectsSpecified = maxObjects.HasValue,
                });
            }
            catch (Exception ex)
            {
                // A failed first call is only logged, and the method then returns an empty array.
                GlobalVar.LogController.WriteLog("Failed retrievePropertiesEx " + ex.Message);
            }

            if (results != null)
            {
                string token = results.token;
                // A token that is neither null nor empty means more pages remain; each
                // ContinueRetrievePropertiesEx call appends one page and updates the token.
                // Exceptions thrown by these continuation calls are not caught here and reach the
                // caller.
                result.AddRange(results.objects.AsEnumerable<ObjectContent>());
                while (token != null && !string.Empty.Equals(token))
                {
                    results = service.ContinueRetrievePropertiesEx(propertyCollector, token);
                    if (results != null)
                    {
                        token = results.token;
                        result.AddRange(results.objects.AsEnumerable<ObjectContent>());
                    }
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// Returns true when foundType equals searchType exactly. For the three base names
        /// "ManagedEntity", "ComputeResource" and "HistoryCollector", it also returns true when
        /// foundType appears in meTree, crTree or hcTree respectively. Any other searchType matches
        /// only itself.
        /// </summary>
        internal static Boolean typeIsA(String searchType, String foundType)
        {
            if (searchType.Equals(foundType)) return true;
            if (searchType.Equals("ManagedEntity"))
            {
                for (int i = 0; i < meTree.Length; i++)
                {
                    if (meTree[i].Equals(foundType))
                    {
                        return true;
                    }
                }
            }
            else if (searchType.Equals("ComputeResource"))
            {
                for (int i = 0; i < crTree.Length; i++)
                {
                    if (crTree[i].Equals(foundType))
                    {
                        return true;
                    }
                }
            }
            else if (searchType.Equals("HistoryCollector"))
            {
                for (int i = 0; i < hcTree.Length; i++)
                {
                    if (hcTree[i].Equals(foundType))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// An enum value the serializer does not recognise arrives as raw XmlNode[]; the first text
        /// node's value is returned as the string. First() throws when there is no text node.
        /// </summary>
        internal static String getValueOfUnrecognizedEnumInstance(XmlNode[] rawXMLNode)
        {
            return rawXMLNode.Where(p => p is XmlText).Select(p => p.Value).First();
        }
        /// <summary>
        /// props and vals are parallel arrays, and every slot whose prop occurs anywhere in the
        /// change name is updated. For example, a change named "summary.runtime" updates both a
        /// "runtime" slot and a "summary.runtime" slot. A remove operation stores an empty string.
        /// </summary>
        internal static void UpdateValues(String[] props, Object[] vals, PropertyChange propchg)
        {
            for (int findi = 0; findi < props.Length; findi++)
            {
                if (propchg.name.LastIndexOf(props[findi]) >= 0)
                {
                    if (propchg.op == PropertyChangeOp.remove)
                    {
                        vals[findi] = "";
                    }
                    else
                    {
                        Object val = propchg.val;
                        // Unrecognised enum values are turned into their text before being stored,
                        // so callers receive a string instead of XML nodes.
                        if (propchg.val is XmlNode[])
                        {
                            val = getValueOfUnrecognizedEnumInstance((XmlNode[])propchg.val);
                        }
                        vals[findi] = val;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a progress value by position in an update set. With two or three object updates it
        /// takes the second change of the first update; with one update it takes the first change.
        /// Any other count yields an empty string, and any exception yields "0".
        /// </summary>
        internal static String getprogress(ObjectUpdate[] objectSet)
        {
            string res = "0";
            try
            {
                string value = "";
                if ( objectSet.Length == 2 || objectSet.Length == 3)
                {
                    value = objectSet[0].changeSet[1].val.ToString();
                }
                else if ( objectSet.Length == 1)
                {
                    value = objectSet[0].changeSet[0].val.ToString();
                }
                res = value;
            }
            catch
            {

            }
            return res;
        }
        /// <summary>
        /// Repeatedly reads the VM's runtime and answers a pending question with choice key "2"
        /// until no question remains or the runtime is null. Each pass costs one round trip, and
        /// any exception silently ends the loop.
        /// </summary>
        internal static void AnswerQuestion( VimService service, ServiceContent sic, ManagedObjectReference virtualMachine)
        {
            var exit = false;
            if (virtualMachine != null)
            {
                try
                {
                    while (!exit)
                    {
                        VirtualMachineRuntimeInfo vr = (VirtualMachineRuntimeInfo)VmwareAccess.GetDynamicProperty(service,sic, virtualMachine, "runtime");
                        if (vr != null)
                        {
                            VirtualMachineQuestionInfo quest = vr.question;
                            if (quest != null)
                            {
                                GlobalVar.LogController.WriteLog("Try Answer question ");
                                service.AnswerVM(virtualMachine, quest.id, "2");
                                GlobalVar.LogController.WriteLog("Answer question completed");
                            }
                            else
                            {
                                exit = true;
                            }
                        }
                        else
                        {
                            exit = true;
                        }
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Polls the task's "info" until its state is success or error, and returns "success" or
        /// the fault text. Each pass fetches info once and, when a VM is given, also runs
        /// AnswerQuestion, so pending VM questions are answered between polls.
        /// </summary>
        internal static String WaitForTask( VimService service, ServiceContent sic, ManagedObjectReference taskmor, ManagedObjectReference virtualMachine, String OP = "")
        {
            bool exists = false;
            int old_progress = 0;
            TaskInfo tinfo;
            string retVal = "";
            DateTime oldtime = DateTime.Now;
            while (!exists)
            {
                tinfo = (TaskInfo)VmwareAccess.GetDynamicProperty( service ,sic, taskmor, "info");
                switch (tinfo.state)
                {
                    case TaskInfoState.success:
                        retVal = "success";
                        exists = true;
                        break;
                    case TaskInfoState.error:
                        LocalizedMethodFault fault = tinfo.error;
                        // The fault object is concatenated through its ToString, followed by the
                        // localized message.
                        retVal = fault.fault + " Details: " + fault.localizedMessage;
                        exists = true;
                        break;
                    default:
                        try
                        {
                            // Progress is reported only when OP is non-empty, and only when the
                            // value has changed since the last report.
                            if (OP != "")
                            {
                                if (old_progress != tinfo.progress)
                                {
                                    old_progress = tinfo.progress;
                                    GlobalVar.LogController.SetProgress(old_progress);
                                }
                            }
                            // oldtime resets each time SetLastWrite fires, and the check needs a
                            // seconds component above 3, so under frequent polling it fires
                            // roughly every 4 seconds.
                            TimeSpan ts = DateTime.Now.Subtract(oldtime);
                            if (ts.Seconds > 3)
                            {
                                oldtime = DateTime.Now;
                                GlobalVar.LogController.SetLastWrite();
                            }

                        }
                        catch
                        {
                        }
                        if (virtualMachine != null)
                        {
                            AnswerQuestion(service, sic, virtualMachine);
                        }
                        break;
                }
                // Cancellation is requested only while the task is unfinished, cancelable and not
                // yet cancelled. The loop keeps polling afterwards until the task reports success
                // or error, which is how a cancelled task ends the wait.
                if (AbortManager.ShouldAbortNow && !exists && tinfo.cancelable && !tinfo.cancelled)
                    service.CancelTask(taskmor);
            }
            return retVal;
        }
        /// <summary>
        /// Reads a single reference-valued property of objMor, using "childEntity" when
        /// propertyName is null. Returns null for a null object or an empty result. The value is
        /// cast to one ManagedObjectReference, so an array-valued property throws
        /// InvalidCastException.
        /// </summary>
        internal static ManagedObjectReference GetMoRefProp(VimService vimservice, ServiceContent sic, ManagedObjectReference objMor,
                                                        String propertyName)
        {
            if (objMor == null)
                return null;
            if (propertyName == null)
                propertyName = "childEntity";

            ObjectContent[] oContArr = VmwareAccess.GetObjectProperties(vimservice, sic, null, objMor, new String[] { propertyName });
            ManagedObjectReference retMoref = null;
            if (oContArr.Length > 0 && oContArr[0].propSet.Length > 0)
            {
                retMoref = (ManagedObjectReference)oContArr[0].propSet[0].val;
            }
            else
                return null;

            return retMoref;
        }
        /// <summary>
        /// Returns the first property value of the first returned object, or null when the content
        /// or its propSet is null. Indexing [0] throws when either array is empty, and callers cast
        /// the returned object to the type they expect.
        /// </summary>
        internal static Object GetDynamicProperty(VimService vimservice, ServiceContent sic, ManagedObjectReference mor,
                                                  String propertyName)
        {
            ObjectContent[] objContent = VmwareAccess.GetObjectProperties(vimservice, sic, null,
                                            mor, new String[] { propertyName });
            Object dynamicProp = null;

            if (objContent != null)
            {
                DynamicProperty[] dynamicProperty = objContent[0].propSet;
                if (dynamicProperty != null)
                {
                    Object dynamicPropertyVal = dynamicProperty[0].val;
                    String PropertyType = dynamicPropertyVal.GetType().FullName;
                    dynamicProp = dynamicPropertyVal;
                }
            }
            return dynamicProp;
        }
    }
}
