/*
 * Drives vSphere virtual machine operations through a VimService proxy: creating a VM from a
 * config spec, reconfiguring one, registering an existing .vmx file, listing entities of a type
 * and searching a datastore's folders. Each operation builds a reference to the ServiceInstance
 * root, fetches its ServiceContent and passes it to the shared helpers (GetDynamicProperty,
 * WaitForTask and the inventory lookups) that read properties and follow tasks. When
 * GlobalVar.isVersion4 is set, the task is started through the Begin/End pair and then awaited.
 * Otherwise the synchronous task call is tried first, and the Begin/End pair is used as a fallback
 * when it throws. The three VM operations set a status code at entry, hand the same code to
 * WaitForTask, return a Boolean and put the failure text in refErr.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneTo
{
    internal static partial class VmwareAccess
    {
        #region Create VM methods
        /// <summary>
        /// Finds a resource pool for the new VM, first through the host named in vmpi.getHost and
        /// otherwise through a compute resource that sees dataStoreMoRef, then creates the VM in
        /// the datacenter's vmFolder. Exceptions inside the try become false plus refErr. The
        /// service content is fetched before the try, so a failure there reaches the caller.
        /// </summary>
        internal static Boolean CreateVM(VimService vimService, ManagedObjectReference dataCenterMoRef, ManagedObjectReference dataStoreMoRef, VirtualMachineConfigSpec spec, GlobalVar.VirtualMachineParameterInfo vmpi, out string refErr)
        {
            // The same status code is passed to WaitForTask for the create task below.
            GlobalVar.LogController.SetStatus("CRMV", "");
            
            // An out parameter must be assigned on every path; starting empty means the success
            // paths return an empty refErr.
            refErr = "";

            // ServiceInstance is the root managed object of the vSphere API;
            // RetrieveServiceContent on it returns the ServiceContent that the property helpers
            // below need.
            ManagedObjectReference rootRef = new ManagedObjectReference();
            rootRef.type = "ServiceInstance";
            rootRef.Value = "ServiceInstance";

            ServiceContent serviceContent = vimService.RetrieveServiceContent(rootRef);

            try
            {
                //prima si crea con progress, se non va a buon fine si prova con begin
                ManagedObjectReference vmFolderMoRef = GetMoRefProp(vimService, serviceContent, dataCenterMoRef, "vmFolder");
                // resourcePoolMoRef doubles as the found flag: it stays null until one of the two
                // lookups below sets it, and only the first lookup sets hostMoRef.
                ManagedObjectReference resourcePoolMoRef = null;
                ManagedObjectReference hostFolderMoRef;
                ManagedObjectReference hostMoRef = null;
                ManagedObjectReference[] arrVm;


                //1 getting Host Moref
                foreach (ManagedObjectReference eaHost in getHostsFromDC(vimService, serviceContent, dataCenterMoRef))
                {
                    // If the helper returns null for a host's name, ToString throws and the outer
                    // catch reports it.
                    string nwork = GetDynamicProperty(vimService, serviceContent, eaHost, "name").ToString();
                    // This is an exact, case-sensitive match against the requested host name; the
                    // break below makes the first matching host win.
                    if (nwork == vmpi.getHost)
                    {
                        hostMoRef = eaHost;
                        // A host's parent is its compute resource (a standalone ComputeResource or
                        // a ClusterComputeResource), and that parent's resourcePool property gives
                        // the root pool the VM is placed in.
                        ManagedObjectReference mWork = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, hostMoRef, "parent");
                        resourcePoolMoRef = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, mWork, "resourcePool");

                        GlobalVar.LogController.WriteLog("CreateVM - Find Host : " + nwork);
                        break;
                    }
                    else
                    {
                        GlobalVar.LogController.WriteLog("CreateVM - Find different Host : " + nwork);
                    }

                }

                // Fallback when no host name matched: scan the direct children of the datacenter's
                // hostFolder for compute resources attached to the target datastore. Child folders
                // are not descended into. hostMoRef stays null on this path, so the create call
                // receives no explicit host.
                if (resourcePoolMoRef == null)
                {

                    GlobalVar.LogController.WriteLog("CreateVM - host not found, try with old procedure");

                    hostFolderMoRef = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, dataCenterMoRef, "hostFolder");
                    arrVm = (ManagedObjectReference[])GetDynamicProperty(vimService, serviceContent, hostFolderMoRef, "childEntity");
                    //base 1
                    foreach (ManagedObjectReference eaPIB in arrVm)
                    {
                        GlobalVar.LogController.WriteLog("CreateVM - Found childFolder type: " + eaPIB.type);
                        if (eaPIB.type == "ComputeResource" || eaPIB.type == "ClusterComputeResource")
                        {
                            // These are the datastores the compute resource can reach; the match
                            // below compares MoRef Value only, not type.
                            ManagedObjectReference[] mm = (ManagedObjectReference[])GetDynamicProperty(vimService, serviceContent, eaPIB, "datastore");

                            //A post installation has a null datastore
                            if (mm != null)
                            {

                                //base 2
                                foreach (ManagedObjectReference mmEl in mm)
                                {
                                    //se è il datastore presco lo prendo per il resource pool
                                    if (dataStoreMoRef.Value == mmEl.Value)
                                    {
                                        GlobalVar.LogController.WriteLog("CreateVM - Find pool ");
                                        // The break leaves only the datastore loop, and the outer
                                        // loop keeps going, so the later of several matching
                                        // compute resources supplies the pool. Example: children
                                        // [clusterA, clusterB] that both mount ds1 leave
                                        // clusterB's pool in resourcePoolMoRef.
                                        resourcePoolMoRef = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, eaPIB, "resourcePool");
                                        break;
                                    }
                                }
                            }
                        }//fine base 2
                    }//fine base 1
                }

                // Without a pool the VM cannot be placed, so the else branch returns false with a
                // fixed message.
                if (resourcePoolMoRef != null)
                {
                    // Version-4 path: BeginCreateVM_Task with no callback, followed at once by
                    // EndCreateVM_Task, blocks until the SOAP call returns the task reference.
                    // WaitForTask then follows that task to completion.
                    if (GlobalVar.isVersion4)
                    {
                        try
                        {
                            IAsyncResult ia = vimService.BeginCreateVM_Task(vmFolderMoRef, spec, resourcePoolMoRef, hostMoRef, null, null);

                            string result = WaitForTask(vimService, serviceContent, vimService.EndCreateVM_Task(ia), null, "CRMV");
                            // WaitForTask reports the outcome as text. Any value other than
                            // "success", including an empty string, is passed back unchanged as
                            // refErr.
                            if (result != "success")
                            {
                                refErr = result;
                                GlobalVar.LogController.WriteLog("CreateVM - Error details creating the Virtual Machine: " + result);
                                return false;
                            }
                            GlobalVar.LogController.WriteLog("CreateVM - Creating Virtual Machine done successfully");
                            return true;
                        }
                        catch (System.Exception se)
                        {
                            refErr = se.Message;
                            GlobalVar.LogController.WriteLog("CreateVM - Exception Creating the Virtual Machine (" + se.Message + ") (4.x).");
                            return false;
                        }
                    }

                    else
                    {
                        // Other versions: the synchronous CreateVM_Task is tried first. Any
                        // exception thrown by it or by the result handling falls to the outer
                        // catch below, which retries through the Begin/End pair.
                        try
                        {
                            // Create the Virtual Machine
                            ManagedObjectReference mor_createvm_Task = vimService.CreateVM_Task(vmFolderMoRef, spec, resourcePoolMoRef, hostMoRef);

                            GlobalVar.LogController.WriteLog("CreateVM - Creating Virtual Machine. Now reading result...");
                            // Blocks until the task ends; the returned text is "success" or an
                            // error description, and an empty text gets a generic message below.
                            string result = WaitForTask(vimService, serviceContent, mor_createvm_Task, null, "CRMV");


                            if (result == "success")
                            {
                                GlobalVar.LogController.WriteLog("CreateVM - Creating Virtual Machine done successfully");

                                return true;
                            }
                            else
                            {
                                GlobalVar.LogController.WriteLog("CreateVM - Error creating the Virtual Machine");
                                try
                                {
                                    // An empty result carries no detail, so a generic message is
                                    // substituted to keep refErr non-empty on failure.
                                    if (result != "")
                                    {
                                        refErr = result;
                                        GlobalVar.LogController.WriteLog("CreateVM - Error details creating the Virtual Machine: " + result);
                                        return false;
                                    }
                                    else
                                    {
                                        refErr = "Undefined error creating the Virtual Machine";
                                        GlobalVar.LogController.WriteLog("CreateVM - Undefined error creating the Virtual Machine");
                                        return false;
                                    }

                                }
                                catch (System.Exception se)
                                {
                                    GlobalVar.LogController.WriteLog("CreateVM -  Exception reading the creating result: " + se.Message);
                                    refErr = se.Message;
                                    return false;
                                }
                            }
                        }
                        catch (System.Exception oddEx)
                        {
                            // This retry goes through the asynchronous pair but does not call
                            // WaitForTask, so true here means the create task was accepted, not
                            // that it completed successfully.
                            GlobalVar.LogController.WriteLog("Exception Creating VirtualMachine with progress (" + oddEx.Message + "). Now trying to Creating VirtualMachine in a different way ...");

                            try
                            {
                                IAsyncResult ia = vimService.BeginCreateVM_Task(vmFolderMoRef, spec, resourcePoolMoRef, hostMoRef, null, null);

                                vimService.EndCreateVM_Task(ia);
                                GlobalVar.LogController.WriteLog("CreateVM - Creating Virtual Machine done successfully");
                                return true;
                            }
                            catch (System.Exception ex2)
                            {
                                refErr = ex2.Message;
                                GlobalVar.LogController.WriteLog("CreateVM - Exception Creating Virtual Machine (" + ex2.Message + ") (4.x).");
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // Reached when neither the host-name match nor any datastore match produced a
                    // pool.
                    refErr = "ResourcePool not foud! ";
                    GlobalVar.LogController.WriteLog("CreateVM - " + refErr);
                    return false;
                }
            }//fine chiamata con progress
            catch (System.Exception es)
            {
                // Catches failures from the lookups above (property reads, host enumeration,
                // casts) and turns them into false plus a message that wraps the exception text.
                refErr = "Exception creating the virtual machine with progress (" + es.Message + "). ";
                GlobalVar.LogController.WriteLog("CreateVM - " + refErr);
                return false;
            }
        }
        #endregion

        #region Reconfigure VM methods
        /// <summary>
        /// Applies spec to an existing VM through a reconfigure task, following the same
        /// version-dependent pattern as CreateVM: Begin/End plus WaitForTask on version 4,
        /// otherwise the synchronous task with an asynchronous fallback. A null VirtualMachineMoRef
        /// returns false with a message. As in CreateVM, the service content is fetched before the
        /// try.
        /// </summary>
        internal static Boolean ReconfigureVM(VimService vimService, ManagedObjectReference VirtualMachineMoRef, VirtualMachineConfigSpec spec, out string refErr)
        {
            GlobalVar.LogController.SetStatus("CFMV", "");

            refErr = "";

            ManagedObjectReference rootRef = new ManagedObjectReference();
            rootRef.type = "ServiceInstance";
            rootRef.Value = "ServiceInstance";

            ServiceContent serviceContent = vimService.RetrieveServiceContent(rootRef);

            try
            {
                if (VirtualMachineMoRef != null)
                {
                    // The Begin/End pair blocks until the reconfigure task reference is returned,
                    // and WaitForTask then follows it. Any text other than "success" becomes
                    // refErr.
                    if (GlobalVar.isVersion4)
                    {
                        try
                        {
                            GlobalVar.LogController.WriteLog("Reconfiguring Virtual Machine V.4 ");
                            IAsyncResult ia = vimService.BeginReconfigVM_Task (VirtualMachineMoRef, spec, null, null);

                            string result = WaitForTask(vimService, serviceContent, vimService.EndReconfigVM_Task(ia), null, "CFMV");
                            if (result != "success")
                            {
                                refErr = result;
                                GlobalVar.LogController.WriteLog("Error details reconfiguring the Virtual Machine: " + result);
                                return false;
                            }
                            GlobalVar.LogController.WriteLog("Reconfiguring Virtual Machine done successfully");
                            return true;
                        }
                        catch (System.Exception se)
                        {
                            refErr = se.Message;
                            GlobalVar.LogController.WriteLog("Exception Reconfiguring the Virtual Machine (" + se.Message + ") (4.x).");
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Synchronous attempt; any exception here or in WaitForTask leads to
                            // the Begin/End retry in the catch below.
                            ManagedObjectReference mor_reconfigvm_Task = vimService.ReconfigVM_Task(VirtualMachineMoRef, spec);

                            GlobalVar.LogController.WriteLog("Reconfiguring Virtual Machine. Now reading result...");
                            string result = WaitForTask(vimService, serviceContent, mor_reconfigvm_Task, null, "CRMV");


                            if (result == "success")
                            {
                                GlobalVar.LogController.WriteLog("Reconfiguring Virtual Machine done successfully");

                                return true;
                            }
                            else
                            {
                                GlobalVar.LogController.WriteLog("Error reconfiguring the Virtual Machine");
                                try
                                {
                                    // An empty result text carries no detail, so a generic message
                                    // replaces it and refErr is never left empty on this failure
                                    // path.
                                    if (result != "")
                                    {
                                        refErr = result;
                                        GlobalVar.LogController.WriteLog("Error details reconfiguring the Virtual Machine: " + result);
                                        return false;
                                    }
                                    else
                                    {
                                        refErr = "Undefined error reconfiguring the Virtual Machine";
                                        GlobalVar.LogController.WriteLog("Undefined error reconfiguring the Virtual Machine");
                                        return false;
                                    }

                                }
                                catch (System.Exception se)
                                {
                                    GlobalVar.LogController.WriteLog("Exception reading the reconfiguring result: " + se.Message);
                                    refErr = se.Message;
                                    return false;
                                }
                            }
                        }
                        catch (System.Exception oddEx)
                        {
                            GlobalVar.LogController.WriteLog("Exception reconfiguring VirtualMachine with progress (" + oddEx.Message + "). Now trying to Creating VirtualMachine in a different way ...");

                            try
                            {
                                // The retry returns true as soon as EndReconfigVM_Task yields the
                                // task reference; the reconfigure outcome itself is not awaited on
                                // this path.
                                IAsyncResult ia = vimService.BeginReconfigVM_Task(VirtualMachineMoRef, spec, null, null);

                                vimService.EndReconfigVM_Task(ia);
                                GlobalVar.LogController.WriteLog("Reconfiguring Virtual Machine done successfully");
                                return true;
                            }
                            catch (System.Exception ex2)
                            {
                                refErr = ex2.Message;
                                GlobalVar.LogController.WriteLog("Exception reconfiguring Virtual Machine (" + ex2.Message + ") (4.x).");
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    refErr = "Virtual Machine not fouded! ";
                    GlobalVar.LogController.WriteLog(refErr);
                    return false;
                }
            }
            catch (System.Exception ie)
            {
                // This outer guard handles anything thrown outside the inner try blocks and
                // returns false with the wrapped exception text.
                refErr = "Exception reconfiguring the virtual machine with progress (" + ie.Message + "). ";
                GlobalVar.LogController.WriteLog(refErr);
                return false;
            }
        }
        #endregion

        #region Register methods
        /// <summary>
        /// Registers an existing .vmx file as a VM in the datacenter's vmFolder and places it in
        /// the resource pool of the compute resource that holds the datastore's host. Unlike
        /// CreateVM and ReconfigureVM, the whole body, including the service content fetch, sits
        /// inside the try, so every exception becomes false plus refErr.
        /// </summary>
        internal static Boolean RegisterVM(VimService vimService, GlobalVar.VirtualMachineParameterInfo vmpi, out string refErr, string vmxPath = "")
        {
            refErr = "";
            try
            {
                GlobalVar.LogController.SetStatus("REMV", "");

                // Default datastore path when the caller passes none. Example: datastore "ds1" and
                // name "web01" give "[ds1] web01/web01.vmx".
                if (vmxPath == "")
                {
                    vmxPath = "[" + vmpi.getDataStore + "] " + vmpi.getName + "/" + vmpi.getName + ".vmx";
                }

                ManagedObjectReference rootRef = new ManagedObjectReference();
                rootRef.type = "ServiceInstance";
                rootRef.Value = "ServiceInstance";

                string result = "";
                ServiceContent serviceContent = vimService.RetrieveServiceContent(rootRef);

                // The datacenter is looked up by name starting from the inventory root (null
                // starting point). Its vmFolder becomes the registration folder, and
                // GetHostFromDataStore supplies the host that will run the VM.
                ManagedObjectReference dcmor = GetDescendantMoRef(vimService, serviceContent, null, "Datacenter", vmpi.getDataCenter);

                ManagedObjectReference dsmor = GetDatastoreFromDataCenter(vimService, serviceContent, dcmor, vmpi.getDataStore, out result);
                ManagedObjectReference vmFolder = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, dcmor, "vmFolder");
                ManagedObjectReference hmor = GetHostFromDataStore(vimService, vmpi.getDataCenter, vmpi.getDataStore);


                //Find Compute for resource pool***
                List<string> properties = new List<string>();
                properties.Add("name");
                properties.Add("host");

                // All compute resources, each with its name and its member host list; keys of type
                // ClusterComputeResource are told apart below.
                Dictionary<ManagedObjectReference, Dictionary<string, object>> ciList = getEntitiesByType(vimService, "ComputeResource", properties.ToArray());
                ManagedObjectReference host = null;
                // A single compute resource is taken as it is, without checking that it contains
                // hmor.
                if (ciList.Count == 1)
                {
                    host = ciList.First().Key;
                }
                else {
                    //Find computer on which host is
                    string mHost = (string)GetDynamicProperty(vimService, serviceContent, hmor, "summary.config.name");
                    // Otherwise the code matches by the host's configured name. A cluster matches
                    // when any member host has that name, and a standalone compute resource
                    // matches when its own name equals it. The inner break leaves only the member
                    // loop and the outer loop has no break, so later matches overwrite earlier
                    // ones.
                    foreach (KeyValuePair<ManagedObjectReference, Dictionary<string, object>> hostEntry in ciList)
                    {
                        if (hostEntry.Key.type.ToString() == "ClusterComputeResource")
                        {
                            foreach (ManagedObjectReference hostmo in ((ManagedObjectReference[])hostEntry.Value["host"]))
                            {
                                if (mHost == (string)GetDynamicProperty(vimService, serviceContent, hostmo, "summary.config.name"))
                                {
                                    host = hostEntry.Key;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (hostEntry.Value["name"].ToString() == mHost)
                            {
                                host = hostEntry.Key;
                            }
                        }
                    }
                }
                // This reads the root resource pool of the chosen compute resource; if nothing
                // matched, host is still null when this property is read.
                ManagedObjectReference rpMoRef = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, host, "resourcePool");


                if (GlobalVar.isVersion4)
                {
                    try
                    {
                        // The arguments follow RegisterVM_Task: folder, datastore path, VM name,
                        // asTemplate false (register a VM, not a template), pool and host.
                        IAsyncResult ia = vimService.BeginRegisterVM_Task(vmFolder, vmxPath, vmpi.getName, false, rpMoRef, hmor, null, null);

                        result = WaitForTask(vimService, serviceContent, vimService.EndRegisterVM_Task(ia), null, "REMV");
                        if (result != "success")
                        {
                            refErr = result;
                            GlobalVar.LogController.WriteLog("Error details Register the Virtual Machine: " + result);
                            return false;
                        }
                        GlobalVar.LogController.WriteLog("Register Virtual Machine done successfully");
                        return true;
                    }
                    catch (System.Exception se)
                    {
                        refErr = se.Message;
                        GlobalVar.LogController.WriteLog("Exception Register the Virtual Machine (" + se.Message + ") (4.x).");
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        // Synchronous attempt; exceptions from it or from WaitForTask fall to the
                        // Begin/End retry in the catch below.
                        ManagedObjectReference mor_createvm_Task = vimService.RegisterVM_Task(vmFolder, vmxPath, vmpi.getName, false, rpMoRef, hmor);


                        result = WaitForTask(vimService, serviceContent, mor_createvm_Task, null, "REMV");


                        if (result == "success")
                        {
                            GlobalVar.LogController.WriteLog("Register Virtual Machine done successfully");

                            return true;
                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error Register the Virtual Machine");
                            try
                            {
                                if (result != "")
                                {
                                    refErr = result;
                                    GlobalVar.LogController.WriteLog("Error details Register the Virtual Machine: " + result);
                                }
                                else
                                {
                                    refErr = "Undefined error Register the Virtual Machine";
                                    GlobalVar.LogController.WriteLog(refErr);
                                }
                            }
                            catch (System.Exception se)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the register Virtual machine result: " + se.Message);
                                refErr = se.Message;
                            }
                            // Both the detailed and the generic message paths end here with false;
                            // only the success branch above returns true.
                            return false;
                        }
                    }
                    catch (System.Exception oddEx)
                    {
                        GlobalVar.LogController.WriteLog("Exception Register VirtualMachine with progress (" + oddEx.Message + "). Now trying to Register VirtualMachine in a different way ...");

                        try
                        {
                            // As in the other fallbacks, true is returned once the task reference
                            // comes back, without waiting for the registration to finish.
                            IAsyncResult ia = vimService.BeginRegisterVM_Task(vmFolder, vmxPath, vmpi.getName, false, rpMoRef, hmor, null, null);

                            vimService.EndRegisterVM_Task(ia);
                            GlobalVar.LogController.WriteLog("Register Virtual Machine done successfully");
                            return true;
                        }
                        catch (System.Exception ex2)
                        {
                            refErr = ex2.Message;
                            GlobalVar.LogController.WriteLog("Exception Register the Virtual Machine (" + ex2.Message + ") (4.x).");
                            return false;
                        }
                    }
                }
            }
            catch (System.Exception es)
            {
                refErr = "Exception Register the virtual machine with progress (" + es.Message + "). ";
                GlobalVar.LogController.WriteLog(refErr);
                return false;
            }
        }
        #endregion

        #region Gets entities method
        /// <summary>
        /// Passes straight through to getEntitiesInContainerByType. The result maps each entity's
        /// MoRef to a dictionary from requested property name to value, as RegisterVM reads through
        /// ciList.First().Key and hostEntry.Value["host"].
        /// </summary>
        internal static Dictionary<ManagedObjectReference, Dictionary<string, object>> getEntitiesByType(VimService service, string morefType, string[] morefProperties)
        {

            return getEntitiesInContainerByType(service, morefType, morefProperties);
        }
        #endregion

        #region Datastore folder methods
        /// <summary>
        /// Searches the path in DataStorePath through the datastore's browser and returns the
        /// task's HostDatastoreBrowserSearchResults. It returns null when the search could not run
        /// or the task set no result. refErr carries the failure text, and it can be set while
        /// results are still read, because the TaskInfo is fetched whenever a task reference
        /// exists.
        /// </summary>
        internal static HostDatastoreBrowserSearchResults getDatastoreFolders(VimService service, ServiceContent sic, string DataStorePath, ManagedObjectReference dataStoreMoRef, out string refErr)
        {
 	        refErr = "";
            HostDatastoreBrowserSearchResults hdsbsr = null;

            try
            {
                // The datastore's browser object performs the search; its MoRef is the target of
                // SearchDatastore_Task.
                ManagedObjectReference mr = (ManagedObjectReference)GetDynamicProperty(service, sic, dataStoreMoRef, "browser");
                //generating search specs
                HostDatastoreBrowserSearchSpec hdsbss = new HostDatastoreBrowserSearchSpec();
                // Requests type, size and owner details for each file. fileOwner is an optional
                // field in the proxy, so fileOwnerSpecified must be set or XmlSerializer leaves it
                // out of the request.
                hdsbss.details = new FileQueryFlags();
                hdsbss.details.fileType = true;
                hdsbss.details.fileSize = true;
                hdsbss.details.fileOwner = true;
                hdsbss.details.fileOwnerSpecified = true;

                GlobalVar.LogController.WriteLog("Finding datastore folders  " + DataStorePath);
                //checking DataStore Path
                if (DataStorePath.Substring(0, 1) != "[")
                {
                    DataStorePath = "[" + DataStorePath + "]";
                }

                // Holds the search task reference. It stays null only if every attempt to start
                // the task threw, and it decides below whether results are read.
                object myResult = null;


                if (GlobalVar.isVersion4)
                {
                    try
                    {
                        // Begin/End blocks until the task reference returns, and WaitForTask then
                        // waits for completion. A text other than "success" goes to refErr, and
                        // execution still continues to the task-info read.
                        IAsyncResult ia = service.BeginSearchDatastore_Task(mr, DataStorePath, hdsbss, null, null);

                        myResult = service.EndSearchDatastore_Task(ia);
                        string result = WaitForTask(service, sic, myResult as ManagedObjectReference, null, "DSLSFO");
                        if (result != "success")
                        {
                            refErr = result;
                        }
                        GlobalVar.LogController.WriteLog("Operation to find datastore path done successfully");
                    }
                    catch (System.Exception se)
                    {
                        refErr = "Exception during finding datastore folders";
                        GlobalVar.LogController.WriteLog("Exception during finding datastore folders (" + se.Message + ") (4.x).");
                    }
                }
                else
                {

                    try
                    {
                        // Synchronous attempt; its exceptions, or those from WaitForTask, lead to
                        // the asynchronous retry below.
                        myResult = service.SearchDatastore_Task(mr, DataStorePath, hdsbss);

                        string result = WaitForTask(service, sic, myResult as ManagedObjectReference, null, "DSLSFO");
                        if (result == "success")
                        {
                            GlobalVar.LogController.WriteLog("Operation to find datastore path done successfully");

                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error during finding datastore folders");
                            try
                            {
                                if (result != "")
                                {
                                    refErr = result;
                                    GlobalVar.LogController.WriteLog("Error details during finding datastore folders: " + result);
                                }
                                else
                                {
                                    refErr = "Undefined error during finding datastore folders";
                                    GlobalVar.LogController.WriteLog(refErr);
                                }
                            }
                            catch (System.Exception se)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the register during finding datastore folders: " + se.Message);
                                refErr = "Exception reading the register during finding datastore folders ";
                            }
                        }

                    }
                    catch (System.Exception oddEx)
                    {
                        GlobalVar.LogController.WriteLog("Exception during finding datastore folders with progress (" + oddEx.Message + "). Now trying to Register VirtualMachine in a different way ...");

                        try
                        {
                            // This fallback goes through Begin/End. Unlike the VM operations, the
                            // task is awaited with WaitForTask before the results are read.
                            IAsyncResult ia = service.BeginSearchDatastore_Task (mr, DataStorePath, hdsbss, null, null);

                            myResult = service.EndSearchDatastore_Task(ia);
                            string result = WaitForTask(service, sic, myResult as ManagedObjectReference, null, "DSLSFO");
                            if (result != "success")
                            {
                                refErr = result;
                            }
                            GlobalVar.LogController.WriteLog("Operation to find datastore path done successfully");
                        }
                        catch (System.Exception ex2)
                        {
                            refErr = "Exception reading the register during finding datastore folders ";
                            GlobalVar.LogController.WriteLog("Exception reading the register during finding datastore folders: " + ex2.Message + " (4.x).");
                        }
                    }
                }


                // Results come from the task's info property, not from WaitForTask. When the task
                // set no result, hdsbsr stays null.
                if (myResult != null)
                {
                    //getting results 
                    TaskInfo ti = (TaskInfo)GetDynamicProperty(service, sic, myResult as ManagedObjectReference, "info");
                    if (ti.result != null)
                    {
                        // For SearchDatastore_Task the task result is a single
                        // HostDatastoreBrowserSearchResults for the searched path, holding the
                        // matched files with the details requested above.
                        hdsbsr = (HostDatastoreBrowserSearchResults)ti.result;
                    }
                }


            }
            catch (System.Exception se)
            {
                // Catches failures from the browser lookup, the path check or the result cast. The
                // method then returns null with a fixed message, and the exception text goes only
                // to the log.
                refErr = "Exception during finding datastore folders . ";
                GlobalVar.LogController.WriteLog("Exception  during finding datastore folders :" + se.Message + ". ");
                
            }

            return hdsbsr;

        }
        #endregion
    }
}
