/*
 * Reads the vSphere inventory through the VimService SOAP proxy and turns it into property maps
 * and the program's own datacenter, host, datastore and virtual machine records.
 * queryContainerView builds a container view over the root folder for one managed object type,
 * plus a property filter that walks that view. getEntitiesInContainerByType flattens the returned
 * ObjectContent into a property name to value map for each object reference. retrieveAllProperties
 * pages through RetrievePropertiesEx results using continuation tokens. The two inventory builders
 * fetch several per-type property maps up front through getEntitiesByType, join them by comparing
 * reference Value strings, and append the results to the shared lists in GlobalVar, logging as
 * they go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZenneTo
{
    internal static partial class VmwareAccess
    {
        // A utility method to find and return all the objects of a given type
        internal static ObjectContent[] queryContainerView(VimService service,
            string morefType, string[] morefProperties)
        {
            // The ServiceContent is fetched anew from the fixed ServiceInstance reference on each
            // call, so the caller only needs the service proxy. Its viewManager, rootFolder and
            // propertyCollector feed the steps below.
            ManagedObjectReference ServicesInstancesMoRef = new ManagedObjectReference();
            ServicesInstancesMoRef.type = "ServiceInstance";
            ServicesInstancesMoRef.Value = "ServiceInstance";
            // The container view is created next with recursive set to true, so it holds matching
            // objects at any depth under the root folder, not just the root folder's direct
            // children.
            ServiceContent sic =  service.RetrieveServiceContent(ServicesInstancesMoRef);

            //create container view
            ManagedObjectReference containerView = service.CreateContainerView(sic.viewManager,
                sic.rootFolder, new string[] {morefType}, true);

            #region Create Property Spec
            PropertySpec ps = new PropertySpec();
            // A null or empty property list turns on all, so every property of each object is
            // returned. Otherwise only the paths in morefProperties are fetched. With null input,
            // pathSet is null as well.
            ps.all = (morefProperties == null || morefProperties.Length ==0);
            // allSpecified mirrors all, so the all flag is only serialized into the request when
            // it is true.
            ps.allSpecified = ps.all;
            ps.type = morefType;
            ps.pathSet = morefProperties;

            // Now create Object Spec
            ObjectSpec objectSpec = new ObjectSpec();
            // The filter starts from the container view object, and the traversal below steps from
            // it into the objects the view lists.
            objectSpec.obj = containerView;

            // Create container resource view path
            TraversalSpec tSpec = new TraversalSpec();
            // The traversal follows the ContainerView's view property, which holds the references
            // of the matched objects. skip set to false makes each of those objects a candidate
            // for the property spec.
            tSpec.name = "view";
            tSpec.path = "view";
            tSpec.skip = false;
            tSpec.type = "ContainerView";

            objectSpec.selectSet = new SelectionSpec[] {tSpec};

            // Create PropertyFilterSpec using the PropertySpec and ObjectPec
            // created above.
            PropertyFilterSpec[] propertyFilterSpec = new PropertyFilterSpec[]
                {new PropertyFilterSpec()};
            // One filter holds one property spec and one object spec, so properties are collected
            // only for objects whose type equals morefType.
            propertyFilterSpec[0].propSet = new PropertySpec[] {ps};
            propertyFilterSpec[0].objectSet = new ObjectSpec[] {objectSpec};
            #endregion

            // Paging and result collection are handed to retrievePropertiesEx with null options,
            // using the collector from the ServiceContent fetched above.
            return retrievePropertiesEx(service, sic.propertyCollector,
                   propertyFilterSpec, null);
        }

        // A utility method that takes object type(s) and moref properties as parameter
        // and returns dictionary of properties
            /// <param name="morefType">host, virtualproductInfo, datastore etc., Can be any managed object types in VI model</param>
            /// <param name="morefProperies">Any VI managed object properties like RuntimeInfo, Hardware, Network etc., Null would return all managed object properties</param>
            /// <returns>Dictionary of properties by managed object reference</returns>
        internal static Dictionary<ManagedObjectReference, Dictionary<string,object>>
            getEntitiesInContainerByType(VimService service, string morefType, string[] morefProperties)
        {
            // Keys are the ManagedObjectReference instances returned by the collector. Later
            // lookups in this file match entries by comparing Key.Value strings rather than
            // indexing by key.
            Dictionary<ManagedObjectReference, Dictionary<string, object>> propertiesByEntity = new
                Dictionary<ManagedObjectReference, Dictionary<string,object>>();

            foreach (ObjectContent oc in queryContainerView(service,
                morefType, morefProperties))
            {
                // Each object's DynamicProperty list becomes a name to value map. For a requested
                // path such as summary.hardware, the key is that dotted path, which is how the
                // inventory builders read values back.
                Dictionary<string, object> properties = new Dictionary<string,object>();
                foreach (DynamicProperty dp in oc.propSet)
                {
                    // Dictionary.Add throws ArgumentException on a repeated property name, which
                    // ends the whole call.
                    properties.Add(dp.name, dp.val);
                }

                // Add likewise throws if an equal object reference is already a key.
                propertiesByEntity.Add(oc.obj, properties);
            }

            return propertiesByEntity;
        }

        /// <summary>
        /// let's collect all properties from retrieve with property filter
        /// specification. LocalObjects are stored first, and followed by the
        /// ObjectContent as returned by the retrieve
        /// </summary>
        /// <param name="pfSpec">PropertyFilterSpec</param>
        /// <returns>List of ObjectContent</returns>
        private static List<ObjectContent> retrieveAllProperties(VimService service, ServiceContent sic, PropertyFilterSpec pfSpec)
        {
            List<ObjectContent> retval = new List<ObjectContent>();

            // A default RetrieveOptions leaves maxObjects unset, so the server chooses the size of
            // each page.
            RetrieveOptions ro = new RetrieveOptions();
            RetrieveResult rslts = service.RetrievePropertiesEx(sic.propertyCollector,
                new PropertyFilterSpec[] {pfSpec}, ro);

            // The first page may be null or empty. Only non-empty object arrays are appended, so
            // retval keeps the server's order across pages.
            if (rslts != null && rslts.objects != null &&
                     rslts.objects.Length != 0)
            {
                retval.AddRange(rslts.objects);
            }

            // A non-null token means the collector still holds further pages for this request.
            String token = null;
            if (rslts != null && rslts.token != null)
            {
                token = rslts.token;
            }

            // Each round asks ContinueRetrievePropertiesEx for the next page. token is cleared
            // first, so a null result or a missing token ends the loop. Example: if the pages
            // carry tokens t1, t2 and then none, two continuation calls are made and three pages
            // are gathered.
            while (token != null && token.Length != 0)
            {
                rslts = service.ContinueRetrievePropertiesEx(sic.propertyCollector, token);
                token = null;
                if (rslts != null)
                {
                    token = rslts.token;
                    if (rslts.objects != null && rslts.objects.Length != 0)
                    {
                        retval.AddRange(rslts.objects);
                    }
                }
            }
            // The list is new and never null; it is empty when nothing matched.
            return retval;
        }

        /// <summary>
        /// Collects the hosts that can reach a datastore of the given datacenter. Each datastore
        /// reporting positive free space is inspected, and each of its host mounts marked
        /// accessible contributes its host reference once.
        /// </summary>
        public static ManagedObjectReference[] getHostsFromDC(VimService service, ServiceContent sic, ManagedObjectReference dcMoRef)
        {
            List<ManagedObjectReference> retval = new List<ManagedObjectReference>();

            ManagedObjectReference vmFolder = (ManagedObjectReference)GetDynamicProperty(service, sic, dcMoRef, "vmFolder");

            // Get DataStores
            ManagedObjectReference[] stores = (ManagedObjectReference[])GetDynamicProperty(service, sic, dcMoRef, "datastore");
            // With no datastore property on the datacenter, the result is an empty array.
            if(stores != null)
            {
                ManagedObjectReference foundStore = null;
                foreach (ManagedObjectReference store in stores)
                {
                        DatastoreSummary sum = (DatastoreSummary)GetDynamicProperty(service, sic, store, "summary");
                        DatastoreInfo info = (DatastoreInfo)GetDynamicProperty(service, sic, store, "info");
                        // Datastores with missing info, or with freeSpace of zero or less, are
                        // skipped entirely, so their hosts are not listed through them.
                        if (info != null && info.freeSpace > 0)
                        {
                            foundStore = store;
                            DatastoreHostMount[] hosts = (DatastoreHostMount[])GetDynamicProperty(service, sic, foundStore, "host");
                            ManagedObjectReference targetHostSystemMoref = null;
                            foreach (DatastoreHostMount host in hosts)
                            {
                                if (host.mountInfo.accessible == true)
                                {
                                    targetHostSystemMoref = host.key;
                                    // Duplicates are detected by the reference's Value string. A
                                    // host mounting three qualifying datastores therefore appears
                                    // once, at the position where it was first met.
                                    if (retval.Find(x => x.Value == targetHostSystemMoref.Value) == null)
                                        retval.Add(targetHostSystemMoref);
                                }
                            }
                        }
                    }
            }

            return retval.ToArray();
        }

        /// <summary>
        /// Linear search over getHostsFromDC's result that fetches each host's name with a separate
        /// call. The first exact, case-sensitive match wins, and null is returned when no host
        /// matches.
        /// </summary>
        public static ManagedObjectReference GetDCHostMoRefFromName(VimService service, ServiceContent sic, ManagedObjectReference dcMoRef, string name)
        {
            ManagedObjectReference foundRef = null;
            ManagedObjectReference[] hosts = getHostsFromDC(service, sic, dcMoRef);
            foreach (ManagedObjectReference item in hosts)
            {
                string HostName = GetDynamicProperty(service, sic, item, "name").ToString();
                if (HostName == name)
                {
                    foundRef = item;
                    GlobalVar.LogController.WriteLog("GetDCHostMoRefFromName Find Host : " + HostName);
                    break;
                }
                else
                {
                    // Every non-matching host is logged, so the log shows each candidate checked
                    // before the match.
                    GlobalVar.LogController.WriteLog("GetDCHostMoRefFromName Find different Host : " + HostName);
                }
            }
            return foundRef;
        }

        // Arguments:
        // One of the root properties supported by ServiceContent data object.
        // Like vimServiceContent, serviceContent, and so on..
        // Return Value:
        // ObjectContent[] containing the Datastore and its properties for datacenter managed
        // entities. Each ObjectContent would represent Datacenter entity and its
        // properties.
        private static ObjectContent[] getDatacenters(VimService service, ServiceContent sic)
        {
            #region Building Generic property specification
            // Only Datacenter objects met during the folder walk yield properties. For each, name,
            // datastore, vmFolder and hostFolder are requested.
            PropertySpec pSpec = new PropertySpec();
            pSpec.type = "Datacenter";
            pSpec.pathSet = new string[] {"name", "datastore", "vmFolder", "hostFolder"};
            SelectionSpec sSpec = new SelectionSpec();
            // The selection spec named folder2childEntity is placed in the traversal spec's own
            // selectSet. The traversal therefore repeats at each Folder it reaches through
            // childEntity, descending nested folders to any depth.
            sSpec.name = "folder2childEntity";
            TraversalSpec tSpec = new TraversalSpec();
            tSpec.type = "Folder";
            tSpec.path = "childEntity";
            // The traversal takes the selection spec's name so that this recursive reference
            // resolves back to the traversal itself.
            tSpec.name = sSpec.name;
            tSpec.selectSet = new SelectionSpec[] { sSpec };
            ObjectSpec oSpec = new ObjectSpec();
            oSpec.obj = sic.rootFolder;
            // skip set to true leaves the root folder out of the result while still starting the
            // walk there.
            oSpec.skip = true;
            oSpec.selectSet = new SelectionSpec[] {tSpec};
            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[]  {pSpec};
            pfSpec.objectSet = new ObjectSpec[] {oSpec};
            #endregion

           // Returns every page rather than just the first, because retrieveAllProperties follows
           // continuation tokens.
           return retrieveAllProperties(service, sic, pfSpec).ToArray();
        }

        private static void printObjectContent(ObjectContent[] ocs, string title)
        {
            if (ocs != null)
            {
                for (int i = 0; i < ocs.Length; i++)
                {
                    DynamicProperty[] dps = ocs[i].propSet;
                    if (dps != null)
                    {
                        for (int j = 0; j < dps.Length; j++)
                        {
                            DynamicProperty dp = dps[j];
                        }
                    }
                }
            }
        }
        #region Working Example for FullTraversal
        // Return Value:
        // Inventory details (parent and name) of the managed entities
        // in the inventory tree.
        internal static ObjectContent[] getInventory(VimService service, ServiceContent sic)
        {
            // One row naming the ManagedEntity type together with the parent and name properties
            // to collect for it.
            string[][] typeinfo = new string[][] {
                    new string[] {"ManagedEntity", "parent", "name"}
                };
            // Argument order here is sic then service, the reverse of the other helpers in this
            // file.
            return GetContentsRecursively(sic, service, null, null,
                                                typeinfo, true);
        }
        #endregion

        // Arguments:
        // HostSystem object value.
        // Return Value:
        // hostIp info for the given Host managed entity
        internal static HostIpConfig[] getHostIp(VimService service, ServiceContent serviceContent, ManagedObjectReference hostMoref)
        {
            // Addresses come from the host's network system. configManager gives its reference,
            // and its networkInfo lists console virtual NICs, added first, then the ordinary
            // virtual NICs. Example: one console NIC and two vnics give three entries in that
            // order.
            List<HostIpConfig> hostIpList = new List<HostIpConfig>();

            var manager = (HostConfigManager)GetDynamicProperty(service, serviceContent, hostMoref, "configManager");
            // Without a configManager value the result is an empty array.
            if (manager != null)
            {
                HostNetworkInfo netInfo = (HostNetworkInfo) GetDynamicProperty(service, serviceContent, manager.networkSystem, "networkInfo");

                // Either NIC list may be absent, in which case it adds nothing.
                if (netInfo.consoleVnic != null)
                {
                    for (int i = 0; i < netInfo.consoleVnic.Count(); i++)
                    {
                        hostIpList.Add(netInfo.consoleVnic[i].spec.ip);
                    }
                }

                if (netInfo.vnic != null)
                {
                    for (int i = 0; i < netInfo.vnic.Count(); i++)
                    {
                        hostIpList.Add(netInfo.vnic[i].spec.ip);
                    }
                }
            }

            return hostIpList.ToArray();
        }
        #region Working Example for Container View Objects Use
        // An example on retrieving properties on all Host entities
        // in a container by registering container view.
        // Arguments:
        // VimService
        // Return Value:
        // On Success:
        // true
        // On Failure:
        // false
        internal static bool getDataStoresFromService(VimService service)
        {
            // Starts true and turns false only when an exception reaches the outer catch. Results
            // already added to GlobalVar before a failure remain there.
            bool success = true;
            try
            {
                ManagedObjectReference ServiceInstancesMoRef = new ManagedObjectReference();
                ServiceInstancesMoRef.type = "ServiceInstance";
                ServiceInstancesMoRef.Value = "ServiceInstance";
                // ServiceContent is fetched here because the later networkInfo lookups need it.
                ServiceContent SIC = service.RetrieveServiceContent(ServiceInstancesMoRef);

                GlobalVar.LogController.WriteLog("Listing datastores");

                // Host properties include dotted paths. These same strings are the keys read back
                // from the host map further down.
                List<string> myProps = new List<string>();
                myProps.Add("name");
                myProps.Add("config");
                myProps.Add("datastore");
                myProps.Add("configManager.networkSystem");
                myProps.Add("config.product.productLineId");
                myProps.Add("summary.hardware");
                myProps.Add("summary.overallStatus");
                myProps.Add("summary.runtime");
                myProps.Add("summary.config");

                //properties to retrieve for host systems in containerview
                Dictionary<ManagedObjectReference, Dictionary<string, object>> 
                    container_instancesListToProp = getEntitiesByType(service, "HostSystem", myProps.ToArray());

                //datacenter info
                myProps.Clear();
                // Datacenters need only their name, for matching against existing records, and
                // their datastore list, for the join with hosts.
                myProps.Add("name");
                myProps.Add("datastore");
                Dictionary<ManagedObjectReference, Dictionary<string, object>> 
                    container_DataCenterListToProp = getEntitiesByType(service, "Datacenter", myProps.ToArray());

                //datastore info
                myProps.Clear();
                // Datastore name, summary and info are what each MyDataStoreInfo is built from.
                // browser is fetched but not read here.
                myProps.Add("name");
                myProps.Add("summary");
                myProps.Add("info");
                myProps.Add("browser");
                Dictionary<ManagedObjectReference, Dictionary<string, object>> container_DatastoresListToProp = 
                    getEntitiesByType(service, "Datastore", myProps.ToArray());



                // Joins the three maps. A datacenter is paired with each host whose datastore list
                // shares a datastore reference with it, compared by Value string.
                foreach (KeyValuePair<ManagedObjectReference, Dictionary<string, object>> item in container_DataCenterListToProp)
                {
                    Dictionary<string, object> dataCenterValues = item.Value;
                    // A datacenter whose name is already in GlobalVar._DataCenterInfos is skipped
                    // entirely, so repeated calls do not add it or its hosts again.
                    MyDataCenterInfo DcI = GlobalVar._DataCenterInfos.Find(x => x._name.Equals(dataCenterValues["name"]));
                    if (DcI == null)
                    {
                        // A datacenter without a datastore entry is still recorded, but receives
                        // no hosts.
                        var Managed_refs = dataCenterValues.ContainsKey("datastore") ? (ManagedObjectReference[])dataCenterValues["datastore"] : null;
                        DcI = new MyDataCenterInfo(dataCenterValues["name"].ToString());

                        GlobalVar.LogController.WriteLog("Find DataCenter: " + dataCenterValues["name"]);
                        // The record is added to the shared list before hosts are attached, so it
                        // stays there even if a later step throws.
                        GlobalVar._DataCenterInfos.Add(DcI);

                        if (Managed_refs != null)
                        {
                            foreach (KeyValuePair<ManagedObjectReference, Dictionary<string, object>> container_instance in container_instancesListToProp)
                            {
                                #region Start to analyze HOST Values
                                Dictionary<string, object> host_values = container_instance.Value;

                                // Hosts without a datastore property contribute nothing to any
                                // datacenter.
                                ManagedObjectReference[] datastores_MR = host_values.ContainsKey("datastore") ? (ManagedObjectReference[])host_values["datastore"] : null;

                                if (datastores_MR != null)
                                {
                                    GlobalVar.LogController.WriteLog("Find Host: " + host_values["name"] + " with " + datastores_MR.Count() + " datastores");


                                    foreach (ManagedObjectReference host_store in datastores_MR)
                                    {
                                        // The nested loops run once per pair of host datastore and
                                        // datacenter datastore. addHost is therefore called once
                                        // for each datastore the host shares with the datacenter,
                                        // each time with a new MyHostInfo.
                                        foreach (ManagedObjectReference datacenter_store in Managed_refs)
                                        {
                                            if (host_store.Value == datacenter_store.Value)
                                            {
                                                #region host infos
                                                // These indexer reads need the keys requested above
                                                // to be present in the host map. A missing key
                                                // throws KeyNotFoundException and ends the whole
                                                // scan through the outer catch.
                                                var hostHardware = (HostHardwareSummary)host_values["summary.hardware"];
                                                var hostStatus = (ManagedEntityStatus)host_values["summary.overallStatus"];
                                                var hostRuntime = (HostRuntimeInfo)host_values["summary.runtime"];
                                                var hostConfigSummary = (HostConfigSummary)host_values["summary.config"];
                                                var networkSystem = (ManagedObjectReference)host_values["configManager.networkSystem"];
                                                var hostConfigInfo = (HostConfigInfo)host_values["config"];
                                                List<HostIpConfig> consoleVnic = new List<HostIpConfig>();
                                                HostIpConfig[] hostIPs;
                                                // Console NIC addresses are listed before ordinary
                                                // vnic addresses, as in getHostIp. The list named
                                                // consoleVnic collects both kinds, and a host with
                                                // no networkSystem gets an empty address array.
                                                if (networkSystem != null)
                                                {
                                                    HostNetworkInfo netInfo = (HostNetworkInfo)GetDynamicProperty(service, SIC, networkSystem, "networkInfo");

                                                    if (netInfo.consoleVnic != null)
                                                    {
                                                        for (int i = 0; i < netInfo.consoleVnic.Count(); i++)
                                                        {
                                                            consoleVnic.Add(netInfo.consoleVnic[i].spec.ip);
                                                        }
                                                    }

                                                    if (netInfo.vnic != null)
                                                    {
                                                        for (int i = 0; i < netInfo.vnic.Count(); i++)
                                                        {
                                                            consoleVnic.Add(netInfo.vnic[i].spec.ip);
                                                        }
                                                    }
                                                }
                                                hostIPs = consoleVnic.ToArray();
                                                // The value addHost returns is the record that
                                                // receives the datastore entries below.
                                                var mhi = DcI.addHost(new MyHostInfo(host_values["name"].ToString(), hostIPs, hostHardware, hostStatus, hostRuntime, hostConfigSummary, hostConfigInfo));
                                                #endregion

                                                #region infos sui datastore
                                                // Scans the whole datastore map for the datastore
                                                // currently matched, by Value string, and attaches
                                                // its name, summary and info to that host record.
                                                foreach (KeyValuePair<ManagedObjectReference, Dictionary<string, object>> container_store in container_DatastoresListToProp)
                                                {
                                                    #region Start to analyze datastore Values
                                                    ManagedObjectReference datastore_MR = container_store.Key;
                                                    Dictionary<string, object> datastore_values = container_store.Value;

                                                    if (datastore_MR.Value == datacenter_store.Value)
                                                    {
                                                        // The as casts give null instead of throwing when a
                                                        // value is not of the expected type. A missing key
                                                        // still throws.
                                                        mhi.addDataStore(new MyDataStoreInfo(datastore_values["name"].ToString(), datastore_values["summary"] as DatastoreSummary, datastore_values["info"] as DatastoreInfo));
                                                    }
                                                    #endregion
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message and one level of inner exception message are logged, under
                // EXPERR.
                success = false;
                String details = ex.Message;
                if (ex.InnerException != null)
                {
                    details += " Details: " + ex.InnerException.Message;
                }
                GlobalVar.LogController.WriteError("EXPERR", details, "");
            }
            return success;
        }

        /// <summary>
        /// Builds a tree of datacenters, compute resources, datastores, hosts and virtual machines
        /// in GlobalVar._Datacenters from five property maps fetched up front. Objects are joined
        /// by reference Value strings, with few extra calls per object. get_datastore_folders adds
        /// a folder walk for each accessible datastore.
        /// </summary>
        internal static bool getFullInventoryFromService2(VimService service, bool get_datastore_folders = false)
        {
            bool success = true;
            // Receives the out path from each GetDatastoreFolderTree call.
            String path = "";
            try
            {
                // Holds the Values of virtual machines already placed during this call. It keeps
                // each VM under a single datastore even when several datastores or compute
                // resources list it.
                List<string> Virtualmachines = new List<string>();
                // Counts the VMs added; it is reported as the VMFound status after each addition.
                int numItems = 0;

                ManagedObjectReference ServiceInstancesMoRef = new ManagedObjectReference();
                ServiceInstancesMoRef.type = "ServiceInstance";
                ServiceInstancesMoRef.Value = "ServiceInstance";
                ServiceContent SIC = service.RetrieveServiceContent(ServiceInstancesMoRef);

                GlobalVar.LogController.WriteLog("Listing Full Inventory tree");

                // Collect the required Properties from DataCenter, computeResource,
                // Datastore and VirtualMachine
                GlobalVar.LogController.WriteLog("Get all DataCenter ");
                // Datacenters need their name and hostFolder, the folder whose children are the
                // compute resources.
                List<string> myProps = new List<string>();
                myProps.Add("name");
                myProps.Add("hostFolder");

                //properties to retrieve for datacenters in containerview
                Dictionary<ManagedObjectReference, Dictionary<string, object>> container_DataCenterListToProp = 
                    getEntitiesByType(service, "Datacenter", myProps.ToArray());
                GlobalVar.LogController.WriteLog("Found " + container_DataCenterListToProp.Count() + " Datacenters ");

                GlobalVar.LogController.WriteLog("Get all ComputeResource ");
                myProps.Clear();
                myProps.Add("name");
                myProps.Add("host");
                myProps.Add("datastore");
                myProps.Add("summary");

                //properties to retrieve for computerResource in containerview
                Dictionary<ManagedObjectReference, Dictionary<string, object>> container_ComputeResourceListToProp = 
                    getEntitiesByType(service, "ComputeResource", myProps.ToArray());
                GlobalVar.LogController.WriteLog("Found " + container_ComputeResourceListToProp.Count() + " ComputeResources ");

                GlobalVar.LogController.WriteLog("Get all Datastore ");
                myProps.Clear();
                myProps.Add("name");
                myProps.Add("summary");
                myProps.Add("info");
                myProps.Add("vm");

                //properties to retrieve for datastore in containerview
                Dictionary<ManagedObjectReference, Dictionary<string, object>> container_DatastoreListToProp = 
                    getEntitiesByType(service, "Datastore", myProps.ToArray());
                GlobalVar.LogController.WriteLog("Found " + container_DatastoreListToProp.Count() + " Datastores ");

                GlobalVar.LogController.WriteLog("Get all HostSystem ");
                myProps.Clear();
                myProps.Add("name");
                myProps.Add("config");
                myProps.Add("summary");

                //properties to retrieve for host systems in containerview
                Dictionary<ManagedObjectReference,Dictionary<string,object>> container_HostsListToProp = 
                    getEntitiesByType(service, "HostSystem", myProps.ToArray());
                GlobalVar.LogController.WriteLog("Found " + container_HostsListToProp.Count() + " HostSystems ");

                GlobalVar.LogController.WriteLog("Get all VirtualMachine ");
                myProps.Clear();
                // No VM name is requested; virtual machines are identified by their reference
                // Value.
                myProps.Add("config");
                myProps.Add("datastore");
                myProps.Add("layoutEx");
                myProps.Add("summary");
                myProps.Add("capability");
                //properties to retrieve for virtualmachines in containerview
                Dictionary<ManagedObjectReference, Dictionary<string, object>> container_VMListToProp = 
                    getEntitiesByType(service, "VirtualMachine", myProps.ToArray());
                GlobalVar.LogController.WriteLog("Found " + container_VMListToProp.Count() + " VirtualMachines ");

                // Walk datacenter by datacenter generating the structure
                foreach (KeyValuePair<ManagedObjectReference, Dictionary<string, object>> dataCenterPair in container_DataCenterListToProp)
                {
                    // Called once per datacenter before its subtree is read. service is passed by
                    // reference, so later calls use whatever proxy this call leaves in the
                    // variable.
                    ControlResumeConnection(ref service);

                    Dictionary<string, object> dataCenterValues = dataCenterPair.Value;
                    MyDatacenter Datacenter = new MyDatacenter(dataCenterValues["name"].ToString());

                    // The datacenter is added to the shared list before its compute resources. On
                    // a failure it stays in the list with whatever was attached so far.
                    GlobalVar._Datacenters.Add(Datacenter);
                   
                    ManagedObjectReference dataCenterHostFolder = (ManagedObjectReference)dataCenterValues["hostFolder"];
                    // Only direct children of the host folder are read. A child of any other type,
                    // such as a nested folder, is logged and passed over.
                    ManagedObjectReference[] childEntity_hostfolder = (ManagedObjectReference[])GetDynamicProperty(service, SIC, dataCenterHostFolder, "childEntity");

                    #region Cicle per recuperare la lista dei ComputeResource by DataCenter
                    for (int childIndex = 0; childIndex < childEntity_hostfolder.Length; childIndex++)
                    {
                        #region queryt child folder
                        ManagedObjectReference ChildFolder = childEntity_hostfolder[childIndex];

                        GlobalVar.LogController.WriteLog("Found childFolder type: " + ChildFolder.type);
                        if ( ChildFolder.type == "ComputeResource" || ChildFolder.type == "ClusterComputeResource")
                        {
                            // FirstOrDefault over the dictionary returns a default KeyValuePair
                            // with a null Key when nothing matches. The next check uses that null
                            // Key to skip unknown children.
                            var items = container_ComputeResourceListToProp.FirstOrDefault(t => t.Key.Value.Equals(ChildFolder.Value));
                            if (items.Key != null)
                            {
                                string computeResouceName = items.Value["name"].ToString();
                                GlobalVar.LogController.WriteLog("Found ComputeResource : " + computeResouceName);
                                // host, datastore and summary are read with the indexer, so a
                                // compute resource lacking any of them throws and ends the scan.
                                ManagedObjectReference[] ComputeHosts = (ManagedObjectReference[])items.Value["host"];
                                ManagedObjectReference[] ComputeDatastores = (ManagedObjectReference[])items.Value["datastore"];
                                ComputeResourceSummary sum = (ComputeResourceSummary)items.Value["summary"];
                                MyComputerResource Computer = new MyComputerResource(computeResouceName, sum);

                                #region Cicle per string per recuperare la lista dei Datastores by ComputeResource
                                // For each compute resource, datastores are handled before hosts.
                                foreach (ManagedObjectReference datastore in ComputeDatastores)
                                {
                                    var datastores_list = container_DatastoreListToProp.FirstOrDefault(t => t.Key.Value.Equals(datastore.Value));

                                    if (datastores_list.Key != null)
                                    {
                                        string DatastoreName = datastores_list.Value["name"].ToString();
                                        DatastoreSummary DS_sum = (DatastoreSummary)datastores_list.Value["summary"];
                                        DatastoreInfo DS_info = (DatastoreInfo)datastores_list.Value["info"];
                                        ManagedObjectReference[] VMs = (ManagedObjectReference[])datastores_list.Value["vm"];

                                        GlobalVar.LogController.WriteLog("Found Dastastore : " + DatastoreName + " : " + DS_info.url);
                                        MyDataStoreInfo DatastoreI = new MyDataStoreInfo(DatastoreName, DS_sum, DS_info);

                                        GlobalVar.LogController.WriteLog("Search datastore folders");
                                        GlobalVar.DsFolder folder = null;
                                        // The folder tree is read only when requested and when the
                                        // datastore summary reports the datastore accessible.
                                        // Otherwise folder stays null and is stored as null.
                                        if (get_datastore_folders == true && DS_sum.accessible == true)
                                            GetDatastoreFolderTree(service, DatastoreName, "", dataCenterValues["name"].ToString(), ref folder, out path);
                                        DatastoreI._dataStoreFolders = folder;

                                        // Cicle per recuperare le virtualmachine di uno specificato Datastore
                                        if (VMs != null)
                                        {
                                            GlobalVar.LogController.WriteLog("Found : " + VMs.Count() + " virtual machines ");
                                            foreach (ManagedObjectReference vm in VMs)
                                            {
                                                GlobalVar.LogController.WriteLog("Trying to find Vm <" + vm.Value + "> infos");

                                                // A VM listed on the datastore but missing from the
                                                // VM map is skipped without a log line.
                                                var virtualmachine = container_VMListToProp.FirstOrDefault(t => t.Key.Value.Equals(vm.Value));
                                                if (virtualmachine.Key != null)
                                                {
                                                    // The first datastore that claims a VM keeps it.
                                                    // Later datastores log it as already found.
                                                    var foundVm = Virtualmachines.FirstOrDefault(x => x == vm.Value);
                                                    if (foundVm == null)
                                                    {
                                                        // Errors for a single VM are caught and logged, so
                                                        // the scan continues with the next VM.
                                                        try
                                                        {
                                                            VirtualMachineSummary VM_sum = (VirtualMachineSummary)virtualmachine.Value["summary"];
                                                            if (VM_sum != null)
                                                            {
                                                                string VM_path = VM_sum.config.vmPathName;

                                                                // The datastore name is the text between the
                                                                // brackets at the start of vmPathName. Example: for
                                                                // "[ds1] vm1/vm1.vmx", IndexOf('[') is 0 and
                                                                // IndexOf(']') is 4, so Substring(1, 3) gives "ds1".
                                                                string principaldatastore = VM_path.Substring(VM_path.IndexOf('[') + 1, VM_path.IndexOf(']') - 1).Trim();
                                                                // An empty name falls back to checking whether the
                                                                // path contains the datastore URL. If it does, the
                                                                // current datastore is taken as the VM's datastore.
                                                                if (principaldatastore == "")
                                                                {
                                                                    GlobalVar.LogController.WriteLog("Control if principalPath contains Dastastore url ");
                                                                    if(VM_path.Contains(DS_info.url) == true)
                                                                    {
                                                                        principaldatastore = DatastoreName;
                                                                        GlobalVar.LogController.WriteLog("VM datastore founded ");
                                                                    }
                                                                }
                                                            
                                                                GlobalVar.LogController.WriteLog("Found VM : " + vm.Value + " principaldatastore:" + principaldatastore + " <" + VM_path +"> ");
                                                                // A VM is attached only to the datastore named in
                                                                // its configuration path, not to every datastore it
                                                                // uses.
                                                                if (principaldatastore == DatastoreName)
                                                                {
                                                                    GlobalVar.LogController.WriteLog("Adding VM  : " + vm.Value + " to datastore ");
                                                                    try
                                                                    { 
                                                                        var VM_config = (VirtualMachineConfigInfo)virtualmachine.Value["config"];
                                                                        var VM_fileInfo = (VirtualMachineFileLayoutEx)virtualmachine.Value["layoutEx"];
                                                                        var VM_summary = (VirtualMachineSummary)virtualmachine.Value["summary"];
                                                                        var VM_capability = (VirtualMachineCapability)virtualmachine.Value["capability"];
                                                                        // Guest information is fetched with a separate call
                                                                        // per VM, because it is not among the properties
                                                                        // requested for the VM map.
                                                                        GuestInfo VM_gInfo = (GuestInfo)GetDynamicProperty(service, SIC, vm, "guest");

                                                                        // layoutEx lists snapshot files when any exist, so a
                                                                        // non-null snapshot array marks the VM as having
                                                                        // snapshots.
                                                                        bool VM_existSnapShot = VM_fileInfo.snapshot != null;
                                                                        // Without config, the VM is neither added nor
                                                                        // recorded in Virtualmachines, so another datastore
                                                                        // listing it can try again.
                                                                        if(VM_config != null)
                                                                        {
                                                                            var VM = new MyVirtualMachineInfo(vm.Value, VM_config, VM_fileInfo.file, VM_summary, VM_capability, VM_gInfo, VM_existSnapShot);
                                                                            DatastoreI.addVirtualMachineInfo(VM);
                                                                            Virtualmachines.Add(vm.Value);
                                                                            numItems++;
                                                                            GlobalVar.LogController.WriteStatusInfo("VMFound", numItems.ToString());
                                                                        }
                                                                    }
                                                                    catch(Exception ex) { GlobalVar.LogController.WriteLog("VM excluded : " + vm.Value + " :" + ex.Message); }
                                                                }
                                                                else
                                                                {
                                                                    GlobalVar.LogController.WriteLog("VM  : " + vm.Value + " not added to datastore ");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                GlobalVar.LogController.WriteLog("Error <" + vm.Value + "> : summary not found");
                                                            }
                                                        }catch(Exception ex) { GlobalVar.LogController.WriteLog("Error <" + vm.Value + "> : summary not found: " + ex.Message); }
                                                        
                                                    }
                                                    else
                                                    {
                                                        GlobalVar.LogController.WriteLog("virtual machine already found < " + vm.Value + " >");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                            GlobalVar.LogController.WriteLog("Found 0 virtual machines ");

                                        // The datastore is attached to the compute resource
                                        // whether or not any VM was placed on it.
                                        Computer.addDataStore(DatastoreI);
                                    }
                                }
                                #endregion

                                #region Cicle per string per recuperare la lista degli Host by ComputeResource
                                // Hosts of the compute resource are matched in the host map by
                                // Value. Unmatched hosts are skipped after the log line.
                                foreach (ManagedObjectReference hostSystem in ComputeHosts)
                                {
                                    GlobalVar.LogController.WriteLog("Trying to find host " + hostSystem.Value);
                                    var HostList = container_HostsListToProp.FirstOrDefault(t => t.Key.Value.Equals(hostSystem.Value));
                                    if (HostList.Key != null)
                                    {
                                        string hostSystemName = HostList.Value["name"].ToString();
                                        HostConfigInfo host_configInfo = null;

                                        try
                                        {
                                            // A missing config entry, or a value of another type,
                                            // lands in the catch and leaves config null. The host
                                            // is still recorded, but without addresses.
                                            host_configInfo = (HostConfigInfo)HostList.Value["config"];
                                        }
                                        catch (Exception)
                                        {
                                            host_configInfo = null;
                                        }

                                        List<HostIpConfig> consoleVnic = new List<HostIpConfig>();
                                        HostIpConfig[] hostIPs;
                                        // Addresses come from the network section already inside
                                        // the host config, so no extra call is made per host here,
                                        // unlike getDataStoresFromService.
                                        if (host_configInfo != null)
                                        {
                                            HostNetworkInfo netInfo = host_configInfo.network;
                                            if (netInfo.consoleVnic != null)
                                            {
                                                for (int i = 0; i < netInfo.consoleVnic.Count(); i++)
                                                {
                                                    consoleVnic.Add(netInfo.consoleVnic[i].spec.ip);
                                                }
                                            }

                                            if (netInfo.vnic != null)
                                            {
                                                for (int i = 0; i < netInfo.vnic.Count(); i++)
                                                {
                                                    consoleVnic.Add(netInfo.vnic[i].spec.ip);
                                                }
                                            }
                                        }

                                        hostIPs = consoleVnic.ToArray();
                                        // Hardware, status, runtime and config summaries all come
                                        // from this one summary object.
                                        var hostListSummary = (HostListSummary)HostList.Value["summary"];   

                                        var host = new MyHostInfo(hostSystemName, hostIPs, hostListSummary.hardware, hostListSummary.overallStatus, hostListSummary.runtime, hostListSummary.config, host_configInfo);
                                        Computer.addHost(host);
                                    }
                                }
                                #endregion

                                // The compute resource is attached only after its datastores and
                                // hosts are filled.
                                Datacenter.addComputerResource(Computer);
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught per VM or per host config ends the whole walk. Entries
                // already in GlobalVar._Datacenters stay.
                success = false;
                String details = ex.Message;
                if (ex.InnerException != null)
                {
                    details += " Details: " + ex.InnerException.Message;
                }
                GlobalVar.LogController.WriteError("EXPERR", details, "");
            }
            return success;
        }
        #endregion
    }
}
