using System;
using static ZenneTo.GlobalVar;
using System.Net;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace ZenneTo
{
    internal static partial class VmwareAccess
    {
        #region static
        // ***************************************************************************************
        //                                          Static
        // ***************************************************************************************
        public static int counter_folders = 0;
        // ***************************************************************************************
        #endregion
        // *************************************************************
        //                           Connect
        // Logon to the specified server and return the service.  If an error occurs 
        // it is returned via the error argument
        // *************************************************************
        internal static VimService Connect(String url, String username, String password, out String fullversion, out String error, bool isTargetHost = false)
        {
            error = "";
            fullversion = "";

            VimService vimService = new VimService();

            vimService.Url = url;
            vimService.Timeout = 60000; //client timeout
            vimService.CookieContainer = new CookieContainer();
            vimService.UserAgent = "VMware VI Client/4.0.0";

            ManagedObjectReference SvcRef = new ManagedObjectReference();
            SvcRef.type = "ServiceInstance";
            SvcRef.Value = "ServiceInstance";
            try
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // Get references to the ServiceContent contrainer and its members
                ServiceContent SvcContent = vimService.RetrieveServiceContent(SvcRef);

                // Store the full version information. This is returned via the method so that it can be logged
                fullversion = SvcContent.about.fullName.ToString();

                // Get the ESX version
                string version = SvcContent.about.version;

                // Split version to Major.Minor.Release
                string[] ver = version.Split(new char[] { '.' });

                if (isTargetHost)
                {
                    GlobalVar.ESXiVersionNumberTarget = int.Parse(version.Replace(".", string.Empty));
                    GlobalVar.ESXiMajorVersionTarget = int.Parse(ver[0]);
                    GlobalVar.ESXiMinorVersionTarget = int.Parse(ver[1]);
                    GlobalVar.ESXiReleaseVersionTarget = int.Parse(ver[2]);

                    GlobalVar.LogController.WriteStatusInfo("TargetHostVersion", fullversion);
                    GlobalVar.LogController.WriteStatusInfo("TargetLicenseProductName", SvcContent.about.licenseProductName);
                    GlobalVar.LogController.WriteStatusInfo("TargetLicenseProductVersion", SvcContent.about.licenseProductVersion);

                    GlobalVar.LogController.WriteStatusInfo("TargetHostVersionNumber", GlobalVar.ESXiVersionNumberTarget.ToString());
                }
                else
                {
                    GlobalVar.isVersion4 = fullversion.Contains("ESXi 4.");
                    GlobalVar.isVCenter = fullversion.Contains("vCenter");
                    GlobalVar.ESXiVersionNumber = int.Parse(version.Replace(".", string.Empty));
                    GlobalVar.ESXiMajorVersion = int.Parse(ver[0]);
                    GlobalVar.ESXiMinorVersion = int.Parse(ver[1]);
                    GlobalVar.ESXiReleaseVersion = int.Parse(ver[2]);

                    GlobalVar.LogController.WriteStatusInfo("HostVersion", fullversion);
                    GlobalVar.LogController.WriteStatusInfo("LicenseProductName", SvcContent.about.licenseProductName);
                    GlobalVar.LogController.WriteStatusInfo("LicenseProductVersion", SvcContent.about.licenseProductVersion);

                    GlobalVar.LogController.WriteStatusInfo("HostVersionNumber", GlobalVar.ESXiVersionNumber.ToString());
                }

                GlobalVar.LogController.WriteStatusInfo("PcOSVersion", Utilities.GetOsVer());

                if (SvcContent.sessionManager != null)
                {
                    vimService.Login(SvcContent.sessionManager, username, password, null);
                    Uri serviceUrl = new Uri(url);
                    GlobalVar.LogController.WriteLog("Get ServicePoint from " + serviceUrl);
                    System.Net.ServicePoint service = System.Net.ServicePointManager.FindServicePoint(serviceUrl);

                    if (service == null)
                    {
                        GlobalVar.LogController.WriteLog("Service Point is null");
                    }
                    else if (service.Certificate != null)
                    {
                        X509Certificate2 cert = new X509Certificate2(service.Certificate);
                        
                        if (isTargetHost)
                        {
                            GlobalVar.sslThumbPrintTarget = "";
                            for (int x = 0; x < cert.Thumbprint.Length; x++)
                            {
                                GlobalVar.sslThumbPrintTarget += cert.Thumbprint[x].ToString();
                                if (x % 2 != 0 && x + 1 < cert.Thumbprint.Length)
                                    GlobalVar.sslThumbPrintTarget += ":";
                            }
                            GlobalVar.LogController.WriteLog("Connection certificate thumbprint target : " + GlobalVar.sslThumbPrintTarget);

                        }
                        else
                        {
                            GlobalVar.sslThumbPrint = "";
                            for (int x = 0; x < cert.Thumbprint.Length; x++)
                            {
                                GlobalVar.sslThumbPrint += cert.Thumbprint[x].ToString();
                                if (x % 2 != 0 && x + 1 < cert.Thumbprint.Length)
                                    GlobalVar.sslThumbPrint += ":";
                            }
                            GlobalVar.LogController.WriteLog("Connection certificate thumbprint : " + GlobalVar.sslThumbPrint);

                        }

                    }
                    else
                    {
                        GlobalVar.LogController.WriteLog("Connection certificate not present! ");
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                if (e.InnerException != null)
                    error += " Details: " + e.InnerException.Message;
            }

            // Return the service
            return vimService;
        }

        internal static String KeepAlive(VimService vimService)
        {
            try
            {
                ManagedObjectReference hostmor = new ManagedObjectReference();
                hostmor.type = "HostSystem";
                hostmor.Value = "ha-host";
                vimService.QueryHostConnectionInfo(hostmor);
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        //
        // Given a disk name something like "[datastore1] MyVirtualMachine/MySystem001.vmdk",
        // or "[datastore1] MySystem002.vmdk", retrieve the folder and datastore names from it
        //
        private static void GetFolderAndDatastoreFromDiskName(string diskName, ref string folder, ref string datastore)
        {
            GlobalVar.LogController.WriteLog("Finding folder and datastore names from disk name \"" + diskName + "\"");

            folder = "";
            datastore = "";

            //
            // Assume there are no leading or trailing whitespaces
            //
            if (diskName[0] != '[')
            {
                //
                // This is not valid format but nothing much to do
                //
                return;
            }

            int endOfDatastoreNameBracket = diskName.IndexOf("]");

            if (endOfDatastoreNameBracket <= 1)
            {
                //
                // This is not valid format but nothing much to do
                //
                return;
            }

            //
            // Set datastore name
            //
            datastore = diskName.Substring(1, endOfDatastoreNameBracket - 1);

            //
            // See if there is folder
            //
            int indexOfSlash = diskName.IndexOf("/");
            if (indexOfSlash != -1)
            {
                folder = diskName.Substring(endOfDatastoreNameBracket + 2, indexOfSlash - endOfDatastoreNameBracket - 2);
            }
            else
            {
                folder = string.Empty;
            }
        }

        //
        // Given a disk name something like "[datastore1] MyVirtualMachine/MySystem001.vmdk",
        // or "[datastore1] MySystem002.vmdk", retrieve the filename portion
        //
        internal static string GetFilenameFromFullDiskName(string diskName)
        {
            string filename = diskName;
            if (!IsSimpleVmPath(filename))
            {
                int lastSlashPosition = filename.LastIndexOf("/");
                if (lastSlashPosition > 0)
                {
                    filename = filename.Substring(lastSlashPosition + 1);
                }
            }
            return filename;
        }

        //
        // Use the HTML interface to retrieve file details for a virtual machine and all its disks
        //
        // The full disk name given as a parameter includes datastore and possibly a folder
        // e.g. "[datastore1] MyVirtualMachine/MySystem001.vmdk" or "[datastore1] MySystem002.vmdk"
        // 
        internal static List<String> GetVirtualMachineFilesAndSizeFromHtml(string fullDiskName)
        {
            GlobalVar.LogController.WriteLog("Retrieving disk sizes for " + fullDiskName + " disk name(s)");

            List<String> result = new List<String>();

            String datastore = "";
            String folder = "";

            GetFolderAndDatastoreFromDiskName(fullDiskName, ref folder, ref datastore);

            bool startedIgnoringCertificateErrors = StartIgnoringCertificateErrors();
            try
            {
                string serviceUrlFormat = "https://{0}/folder/{1}?dcPath=ha-datacenter&dsName={2}";
                string hostname = CommandLine.Parameters.Host;
                string serviceUrl = String.Format(serviceUrlFormat, hostname, folder, datastore);

                GlobalVar.LogController.WriteLog("Folder browse url is \"" + serviceUrl + "\"");

                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    string username = CommandLine.Parameters.Username;
                    string password = CommandLine.Parameters.Password;
                    System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(username, password);
                    client.Credentials = credentials;

                    GlobalVar.LogController.WriteLog("Downloading data now");
                    string fileListing = client.DownloadString(serviceUrl);
                    GlobalVar.LogController.WriteLog("Got " + fileListing.Length.ToString() + " bytes");
                }
            }
            finally
            {
                if (startedIgnoringCertificateErrors)
                {
                    StopIgnoringCertificateErrors();
                }
            }

            return result;
        }

        //
        // Find the file listing lines for a datastore/folder combination
        // from previously downloaded data from the server
        //
        private static string[] GetHtmlFileListingLines(List<DatastoreAndFolderListing> fileListings, string datastore, string folder)
        {
            if (fileListings == null)
            {
                return null;
            }

            foreach (DatastoreAndFolderListing item in fileListings)
            {
                if (item.Datastore == datastore && item.Folder == folder)
                {
                    string fileListing = item.FileListing;
                    if (string.IsNullOrEmpty(fileListing))
                    {
                        return null;
                    }
                    string[] result = fileListing.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    return result;
                }
            }

            return null;
        }

        //
        // Given full list of disk names, see which of them have datastore/folder combinations
        // that have not yet been downloaded and if there are some, then download them too 
        // and fill the fileListings parameter with the updated listings
        //
        private static List<DatastoreAndFolderListing> GetDatastoreAndFolderListings(List<string> diskNames)
        {
            List<DatastoreAndFolderListing> fileListings = new List<DatastoreAndFolderListing>();

            bool startedIgnoringCertificateErrors = StartIgnoringCertificateErrors();

            try
            {
                //
                // Go through all virtual machine disks and
                // see if we have to update the list of virtual directory file listings
                //
                foreach (string diskName in diskNames)
                {
                    String datastore = "";
                    String folder = "";

                    GetFolderAndDatastoreFromDiskName(diskName, ref folder, ref datastore);

                    if (!Utilities.NameIsValid(datastore))
                    {
                        GlobalVar.LogController.WriteLog("Datastore name contains invalid characters \"" + datastore + "\"");
                        GlobalVar.LogController.WriteError("INCHDS", "Datastore name contains invalid characters \"" + datastore + "\"", "");
                    }

                    if (!Utilities.NameIsValid(folder))
                    {
                        GlobalVar.LogController.WriteLog("Virtual machine folder name contains invalid characters \"" + folder + "\"");
                        GlobalVar.LogController.WriteError("INCHFD", "Virtual machine folder name contains invalid characters \"" + folder + "\"", "");
                    }

                    //
                    // See if the datastore/folder combination has already been
                    // retrieved from the server or if we need to retrieve it now
                    //
                    if (GetHtmlFileListingLines(fileListings, datastore, folder) != null)
                    {
                        GlobalVar.LogController.WriteLog("File listing for datastore/folder \"" + datastore + "/" + folder + "\" already downloaded");
                        continue;
                    }

                    //
                    // Download the data now
                    //
                    string serviceUrlFormat = "https://{0}/folder/{1}?dcPath=ha-datacenter&dsName={2}";
                    string hostname = CommandLine.Parameters.Host;
                    string serviceUrl = String.Format(serviceUrlFormat, hostname, folder, datastore);

                    GlobalVar.LogController.WriteLog("Folder browse url is \"" + serviceUrl + "\"");

                    using (System.Net.WebClient client = new System.Net.WebClient())
                    {
                        string username = CommandLine.Parameters.Username;
                        string password = CommandLine.Parameters.Password;
                        System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(username, password);
                        client.Credentials = credentials;
                        GlobalVar.LogController.WriteLog("Downloading data now");
                        string fileListing = client.DownloadString(serviceUrl);
                        GlobalVar.LogController.WriteLog("Got " + fileListing.Length.ToString() + " bytes");

                        DatastoreAndFolderListing data = new DatastoreAndFolderListing();
                        data.Datastore = datastore;
                        data.Folder = folder;
                        data.FileListing = fileListing;
                        fileListings.Add(data);
                    }
                }
            }
            finally
            {
                if (startedIgnoringCertificateErrors)
                {
                    StopIgnoringCertificateErrors();
                }
            }

            return fileListings;
        }

        private static bool StartIgnoringCertificateErrors()
        {
            GlobalVar.LogController.WriteLog("Starting to check SSL certificate errors");
            if (System.Net.ServicePointManager.ServerCertificateValidationCallback == null)
            {
                GlobalVar.LogController.WriteLog("Setting new callback function now");

                //
                // The callback accepts only a certificate without errors (trusted chain, host name);
                // the client gets an exception for any other. There is no need to do this every time 
                // the function is called.
                //
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                new System.Net.Security.RemoteCertificateValidationCallback(
                    delegate (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    });

                return true;
            }
            else
            {
                GlobalVar.LogController.WriteLog("Callback function already set, doing nothing");
                return false;
            }
        }

        private static void StopIgnoringCertificateErrors()
        {
            GlobalVar.LogController.WriteLog("Stopping checking SSL certificate errors");
            if (System.Net.ServicePointManager.ServerCertificateValidationCallback == null)
            {
                GlobalVar.LogController.WriteLog("No callback function was set, doing nothing");
            }
            else
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                GlobalVar.LogController.WriteLog("Callback function removed");
            }
        }

        // *************************************************************
        //                      GetVirtualMachineObjectsFromHost
        // Retrieve the complete list of virtual machines on the host, returning the information
        // as an array of ObjectContent containers.  
        // *************************************************************
        private static ObjectContent[] GetVirtualMachineObjectsFromHost(VimService vimService)
        {
            GlobalVar.LogController.WriteLog("Getting virtual machines from host \"" + vimService.Url + "\"");
            // Reference to the host PropertyCollector
            ManagedObjectReference PropCollectorRef = new ManagedObjectReference();
            PropCollectorRef.type = "PropertyCollector";
            PropCollectorRef.Value = "ha-property-collector";    // This is a constant

            PropertyFilterSpec FilterSpec = new PropertyFilterSpec();
            FilterSpec.propSet = new PropertySpec[1];
            FilterSpec.propSet[0] = new PropertySpec();
            FilterSpec.propSet[0].all = false;        // We only want to retrieve the name property
            FilterSpec.propSet[0].allSpecified = FilterSpec.propSet[0].all;
            FilterSpec.propSet[0].type = "VirtualMachine";
            FilterSpec.propSet[0].pathSet = new string[] { "name" };

            // FOLDER container that we want to search for the virtual machines 
            ManagedObjectReference FolderRef = new ManagedObjectReference();
            FolderRef.type = "Folder";
            FolderRef.Value = "ha-folder-root";            // This is a constant

            FilterSpec.objectSet = new ObjectSpec[1];
            FilterSpec.objectSet[0] = new ObjectSpec();
            FilterSpec.objectSet[0].obj = FolderRef;
            FilterSpec.objectSet[0].skip = false;
            FilterSpec.objectSet[0].selectSet = BuildSelectionObjectsForSearch();

            // Retrieve the properties from the Folder and underlying entities
            ObjectContent[] objContents = vimService.RetrieveProperties(PropCollectorRef, new PropertyFilterSpec[] { FilterSpec });
            GlobalVar.LogController.WriteLog("Received properties from host");
            return objContents;
        }

        // *************************************************************
        //                    BuildSelectionObjectsForSearch
        // Build the list of SelectionSpec objects.  We are going to recurse from the ROOT 
        // Folder down through the tree of virtual machines, hosts, resource pools, etc.
        // *************************************************************
        private static SelectionSpec[] BuildSelectionObjectsForSearch()
        {
            GlobalVar.LogController.WriteLog("Building selection objects for search");

            // 
            // One of 8 selection objects that we need (seen below)
            //
            TraversalSpec SelectionSpecResPoolToVM = new TraversalSpec();
            SelectionSpecResPoolToVM.name = "rpToVm";
            SelectionSpecResPoolToVM.type = "ResourcePool";
            SelectionSpecResPoolToVM.path = "vm";
            SelectionSpecResPoolToVM.skip = false;
            SelectionSpecResPoolToVM.skipSpecified = true;

            //
            // One of 8 selection objects that we need (seen below)
            //
            TraversalSpec SelectionSpecResPoolToResPool = new TraversalSpec();
            SelectionSpecResPoolToResPool.name = "rpToRp";
            SelectionSpecResPoolToResPool.type = "ResourcePool";  // Recurse into ResourcePools
            SelectionSpecResPoolToResPool.path = "resourcePool";
            SelectionSpecResPoolToResPool.skip = false;
            SelectionSpecResPoolToResPool.skipSpecified = true;
            SelectionSpecResPoolToResPool.selectSet = new SelectionSpec[]{
                  new SelectionSpec(), new SelectionSpec()};
            // Link the source selection spec to the destination selection spec
            // This equates to a recursion thorugh the Resource Pool tree
            SelectionSpecResPoolToResPool.selectSet[0].name = SelectionSpecResPoolToResPool.name;
            SelectionSpecResPoolToResPool.selectSet[1].name = SelectionSpecResPoolToVM.name;

            //
            // One of 8 selection objects that we need (seen below)
            //
            TraversalSpec SelectionSpecCrToRp = new TraversalSpec();
            SelectionSpecCrToRp.name = "crToRp";
            SelectionSpecCrToRp.type = "ComputeResource"; // if this is a standalone host
            SelectionSpecCrToRp.path = "resourcePool";
            SelectionSpecCrToRp.skip = false;
            SelectionSpecCrToRp.skipSpecified = true;
            SelectionSpecCrToRp.selectSet = new SelectionSpec[]{
                  new SelectionSpec(), new SelectionSpec()};
            // Link the source selection spec to the destination selection spec 
            // This code equates to a recursion thorugh the Resource Pool tree
            SelectionSpecCrToRp.selectSet[0].name = SelectionSpecResPoolToResPool.name;    // ResourcePool link
            SelectionSpecCrToRp.selectSet[1].name = SelectionSpecResPoolToVM.name;         // VM link

            //
            // One of 8 selection objects that we need (seen below)
            //
            TraversalSpec SelectionSpecCrToH = new TraversalSpec();
            SelectionSpecCrToH.name = "crToH";
            SelectionSpecCrToH.type = "ComputeResource";
            SelectionSpecCrToH.path = "host";
            SelectionSpecCrToH.skip = false;
            SelectionSpecCrToH.skipSpecified = true;

            //
            // One of 8 selection objects that we need (seen below)
            //
            TraversalSpec SelectionSpecDcToHf = new TraversalSpec();
            SelectionSpecDcToHf.name = "dcToHf";
            SelectionSpecDcToHf.type = "Datacenter";
            SelectionSpecDcToHf.path = "hostFolder";
            SelectionSpecDcToHf.skip = false;
            SelectionSpecDcToHf.selectSet = new SelectionSpec[] { new SelectionSpec() };
            SelectionSpecDcToHf.selectSet[0].name = "visitFolders"; // recurse back into visitFolders

            //
            // One of 8 selection objects that we need (seen below)
            //
            TraversalSpec SelectionSpecDcToVmf = new TraversalSpec();
            SelectionSpecDcToVmf.name = "dcToVmf";
            SelectionSpecDcToVmf.type = "Datacenter";
            SelectionSpecDcToVmf.path = "vmFolder";
            SelectionSpecDcToVmf.skip = false;
            SelectionSpecDcToVmf.skipSpecified = true;
            SelectionSpecDcToVmf.selectSet = new SelectionSpec[] { new SelectionSpec() };
            SelectionSpecDcToVmf.selectSet[0].name = "visitFolders"; // recurse back into visitFolders

            //
            // One of 8 selection objects that we need (seen below) 
            //
            TraversalSpec SelectionSpecHToVm = new TraversalSpec();
            SelectionSpecHToVm.name = "HToVm";
            SelectionSpecHToVm.type = "HostSystem";
            SelectionSpecHToVm.path = "vm";
            SelectionSpecHToVm.skip = false;
            SelectionSpecHToVm.skipSpecified = true;
            SelectionSpecHToVm.selectSet = new SelectionSpec[] { new SelectionSpec() };
            SelectionSpecHToVm.selectSet[0].name = "visitFolders"; // recurse back into visitFolders

            //
            // One of 8 selection objects that we need (seen below)
            // Convenience traversal spec to allow for any type on any path
            //
            TraversalSpec SelectionSpecVisitFolders = new TraversalSpec();
            SelectionSpecVisitFolders.name = "visitFolders";
            SelectionSpecVisitFolders.type = "Folder";          // Recurse thorugh folders
            SelectionSpecVisitFolders.path = "childEntity";     // this is cool- it will walk through
            SelectionSpecVisitFolders.skip = false;             // anything with the below SelectionSpecs
            SelectionSpecVisitFolders.skipSpecified = true;

            // Configure the hierarchy of used selection sets.  Essentially, this is a 
            // recursion, as when one type is encountered in the hierarchy, the selection
            // sets (linked by name) are conveniently followed.
            SelectionSpecVisitFolders.selectSet = new SelectionSpec[] { new SelectionSpec(), new SelectionSpec(),
                                                                      new SelectionSpec(), new SelectionSpec(),
                                                                      new SelectionSpec(), new SelectionSpec(),
                                                                      new SelectionSpec() };

            SelectionSpecVisitFolders.selectSet[0].name = SelectionSpecVisitFolders.name;
            SelectionSpecVisitFolders.selectSet[1].name = SelectionSpecDcToHf.name;
            SelectionSpecVisitFolders.selectSet[2].name = SelectionSpecDcToVmf.name;
            SelectionSpecVisitFolders.selectSet[3].name = SelectionSpecCrToH.name;
            SelectionSpecVisitFolders.selectSet[4].name = SelectionSpecCrToRp.name;
            SelectionSpecVisitFolders.selectSet[5].name = SelectionSpecHToVm.name;
            SelectionSpecVisitFolders.selectSet[6].name = SelectionSpecResPoolToVM.name;

            return new SelectionSpec[] { SelectionSpecVisitFolders, SelectionSpecDcToVmf,
                                         SelectionSpecDcToHf, SelectionSpecCrToH, SelectionSpecCrToRp,
                                         SelectionSpecResPoolToResPool, SelectionSpecHToVm,
                                         SelectionSpecResPoolToVM};
        }

        // *************************************************************
        //                  GetVirtualMachineInformation
        // Retrieve the properties of the given virtual machine on the host
        // *************************************************************
        internal static ObjectContent[] GetVirtualMachineInformation(VimService vimService, int machineId)
        {
            // create VM managed reference
            ManagedObjectReference VMManagedObjectReference = new ManagedObjectReference();
            VMManagedObjectReference.type = "VirtualMachine";
            VMManagedObjectReference.Value = machineId.ToString();

            PropertyFilterSpec FilterSpec = new PropertyFilterSpec();
            FilterSpec.propSet = new PropertySpec[1];
            FilterSpec.propSet[0] = new PropertySpec();
            FilterSpec.propSet[0].all = true;
            FilterSpec.propSet[0].allSpecified = FilterSpec.propSet[0].all;
            FilterSpec.propSet[0].type = VMManagedObjectReference.type;
            FilterSpec.propSet[0].pathSet = new string[] { "snapshot" };
            FilterSpec.objectSet = new ObjectSpec[1];
            FilterSpec.objectSet[0] = new ObjectSpec();
            FilterSpec.objectSet[0].obj = VMManagedObjectReference;
            FilterSpec.objectSet[0].skip = false;

            // Reference to the host PropertyCollector
            ManagedObjectReference serviceInstanceReference = new ManagedObjectReference();
            serviceInstanceReference.type = "PropertyCollector";
            serviceInstanceReference.Value = "ha-property-collector";        // This is a constant that idenfies the ESX host

            // Retrieve the properties from the VM container 
            ObjectContent[] objContents = vimService.RetrieveProperties(serviceInstanceReference, new PropertyFilterSpec[] { FilterSpec });
            return objContents;
        }

        // *************************************************************
        //                            Disconnect
        // Disconnect from vCenter/ESX host 
        // *************************************************************
        internal static void Disconnect(VimService vimService)
        {
            //Create objects 
            ManagedObjectReference svcRef = new ManagedObjectReference();
            svcRef.type = "ServiceInstance";
            svcRef.Value = "ServiceInstance";
            //Get Service Content object from vCenter or ESX host.
            ServiceContent svcContent = vimService.RetrieveServiceContent(svcRef);

            //Get current user session 
            UserSession currentSession = (UserSession)GetDynamicProperty(vimService, svcContent, svcContent.sessionManager, "currentSession");

            GlobalVar.LogController.WriteLog("Try to disconnect from service");

            if (currentSession != null)
            {
                //Disconnect from vCenter or ESX host.
                vimService.Logout(svcContent.sessionManager);
            }
            else
            {
                GlobalVar.LogController.WriteLog("Could not disconnect from service, session is null");
            }
        }

        internal static void ControlResumeConnection(ref VimService service)
        {

            GlobalVar.LogController.WriteLog("Control the session state ");

            //Create objects 
            ManagedObjectReference svcRef = new ManagedObjectReference();
            svcRef.type = "ServiceInstance";
            svcRef.Value = "ServiceInstance";

            UserSession currentSession = null;

            try
            {
                GlobalVar.LogController.WriteLog("Try to retrieve the ServiceContent ");

                //Get Service Content object from vCenter or ESX host.
                ServiceContent svcContent = service.RetrieveServiceContent(svcRef);

                if (svcContent != null)
                {
                    GlobalVar.LogController.WriteLog("Controll the current session..");
                    try
                    {
                        //Get current user session 
                        GlobalVar.LogController.WriteLog("Session avaliable!");
                        currentSession = (UserSession)GetDynamicProperty(service, svcContent, svcContent.sessionManager, "currentSession");

                    }
                    catch (Exception e)
                    {
                        GlobalVar.LogController.WriteLog("Session unavaliable: " + e.Message);
                        currentSession = null;
                    }
                }


            }
            catch (Exception exC)
            {
                GlobalVar.LogController.WriteLog("ServiceContent unavaliable: " + exC.Message);

                currentSession = null;
            }

            if (currentSession == null)
            {
                GlobalVar.LogController.WriteLog("Reconnect to the host " +CommandLine.Parameters.Host);
                //Reconnect to the host
                string url = "https://" + CommandLine.Parameters.Host + "/sdk";
                string username = CommandLine.Parameters.Username;
                string password = CommandLine.Parameters.Password;
                string fullversion;
                String error = "";
                service = Connect(url, username, password, out fullversion, out error,false);
                if (error != "")
                {
                    GlobalVar.LogController.WriteLog("Error during reconnecting to Host");
                    GlobalVar.LogController.WriteError("CONFAIL", error, "");
                }
            }
        }

        //
        //  Take a snapshot
        //

        internal static void TakeSnapshot(VimService vimService, int machineId, bool memory, string QuiesceInfo)
        {
            GlobalVar.LogController.WriteLog("Taking a snapshot of the virtual machine id " + machineId.ToString());

            String descriptionField = "Snapshot taken by Ixlebex Backup ("+ Utilities.HashMD5(machineId.ToString() + "Ixlebex Backup")+")";

            ManagedObjectReference VMManagedObjectReference = new ManagedObjectReference();
            VMManagedObjectReference.type = "VirtualMachine";
            VMManagedObjectReference.Value = machineId.ToString();
            bool quiesceSpec = Utilities.QuiescingRequire(QuiesceInfo);
            string snapshotName = "Ixlebex Backup Snapshot " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

            
            if (GlobalVar.isVersion4)
            {
                try
                {
                    System.IAsyncResult req = vimService.BeginCreateSnapshot_Task(VMManagedObjectReference, snapshotName, descriptionField, memory, quiesceSpec, null, null);
                    vimService.EndCreateSnapshot_Task(req);
                }
                catch (Exception e)
                {
                    GlobalVar.LogController.WriteLog("Exception creating the snapshot (" + e.Message + "). Snapshot cannot be created (4.x).");
                }
            }
            else
            {
                try
                {

                    ManagedObjectReference bmor = vimService.CreateSnapshot_Task(VMManagedObjectReference, snapshotName, descriptionField, memory, quiesceSpec);

                    // Wait for task to complete.
                    Object[] result = waitForValues(vimService, bmor, new string[] { "info.state", "info.error", "info.progress" }, new string[] { "state" }, new Object[][] { new object[] { TaskInfoState.success, TaskInfoState.error } });
                    GlobalVar.LogController.WriteLog("Snapshot created. Now reading result ...");
                    // Get updated results.

                    if (result[0].Equals(TaskInfoState.success))
                    {

                        GlobalVar.LogController.WriteLog("Snapshot created successfully");
                        Console.WriteLine("ESX_OP_SSOK");
                    }
                    else
                    {
                        Console.WriteLine("ESX_OP_SSER");
                        GlobalVar.LogController.WriteLog("Error creating the snapshot");
                        try
                        {
                            if (result[1] != null)
                            {
                                GlobalVar.LogController.WriteLog("Error details creating the snapshot: " + result[1].ToString());
                            }
                            else
                            {
                                GlobalVar.LogController.WriteLog("Undefined error creating the snapshot");
                            }
                        }
                        catch (Exception e)
                        {
                            GlobalVar.LogController.WriteLog("Exception reading the snapshot result: " + e.Message);
                        }
                    }

                }
                catch (Exception e)
                {
                    GlobalVar.LogController.WriteLog("Exception creating the snapshot with progress (" + e.Message + "). Now trying to create the snasphot in a different way ...");
                    try
                    {
                        System.IAsyncResult req = vimService.BeginCreateSnapshot_Task(VMManagedObjectReference, snapshotName, descriptionField, memory, quiesceSpec, null, null);
                        vimService.EndCreateSnapshot_Task(req);
                    }
                    catch (Exception ee)
                    {
                        GlobalVar.LogController.WriteLog("Exception creating the snapshot (" + ee.Message + "). Snapshot cannot be created.");
                    }
                }
            }
        }

        // *************************************************************
        //                              WaitForValues
        // Wait until a task has completed
        // *************************************************************
        public static Object[] waitForValues(VimService vimService, ManagedObjectReference objmor,
                                 string[] filterProps, string[] endWaitProps,
                                 Object[][] expectedVals)
        {
            // Version string is initially empty
            // used to know what has changed 
            string version = "";
            Object[] endVals = new Object[endWaitProps.Length];
            Object[] filterVals = new Object[filterProps.Length];

            // Stores object spec as part of PropertyFilterSpec
            PropertyFilterSpec spec = new PropertyFilterSpec();
            spec.objectSet = new ObjectSpec[1];
            spec.objectSet[0] = new ObjectSpec();
            spec.objectSet[0].obj = objmor;
            spec.propSet = new PropertySpec[1];
            spec.propSet[0] = new PropertySpec();
            spec.propSet[0].pathSet = filterProps;
            spec.propSet[0].type = objmor.type;
            // Add the object and property specification to
            // the property filter specification
            // No Selection Set
            spec.objectSet[0].selectSet = null;
            // We are not skipping this object
            spec.objectSet[0].skip = false;
            // Reference to the host PropertyCollector

            ManagedObjectReference serviceInstanceReference = new ManagedObjectReference();
            serviceInstanceReference.type = "PropertyCollector";
            serviceInstanceReference.Value = "ha-property-collector";    // This is a constant

            // Create a filter with the spec that we built previously
            // Return the managed reference for this filter
            ManagedObjectReference filterSpecRef = vimService.CreateFilter(serviceInstanceReference, spec, true);

            // Let's create a Boolean variable to see if the monitored task has finished
            bool monitoredTaskFinished = false;

            // create update set
            UpdateSet update = null;
            PropertyFilterUpdate[] fu = null;
            ObjectUpdate[] ou = null;
            ObjectUpdate oUpdate = null;
            PropertyChange[] pc = null;
            PropertyChange pValue = null;
            int iLoopKeepAlive = 0;

            // Keep reading values with WaitForUpdates
            // until we identify that our task has finished
            while (!monitoredTaskFinished)
            {
                try
                {
                    if (iLoopKeepAlive > 30)
                    {
                        string ret = KeepAlive(vimService);
                        if (ret != "")
                            GlobalVar.LogController.WriteLog("Error sending keepalive message: " + ret);
                        iLoopKeepAlive = 0;
                    }
                    iLoopKeepAlive++;
                }
                catch (Exception e)
                {
                    GlobalVar.LogController.WriteLog("Exception sending keepalive message: " + e.Message);
                }
                try
                {
                    // Wait for the next updates of the filtered properties
                    update = vimService.WaitForUpdates(serviceInstanceReference, version);
                    try
                    {
                        string perc = "";
                        if (update.filterSet[0].objectSet.Length == 2 || update.filterSet[0].objectSet.Length == 3)
                        {
                            perc = update.filterSet[0].objectSet[0].changeSet[1].val.ToString();
                        }
                        else if (update.filterSet[0].objectSet.Length == 1)
                        {
                            perc = update.filterSet[0].objectSet[0].changeSet[0].val.ToString();
                        }

                        Console.WriteLine("ESX_OP_PERC|SNAPSHOT|" + perc);
                    }
                    catch (Exception e)
                    {
                        GlobalVar.LogController.WriteLog("Exception writing current snapshot progress: " + e.Message);
                    }

                    // Use the given version string, so that only updates returned
                    // with the result of a version change will be returned
                    version = update.version;
                    if (update != null)
                    {
                        if (update.filterSet != null)
                        {
                            // Loop through the filter set
                            foreach (PropertyFilterUpdate filterSetData in update.filterSet)
                            {
                                // Get object set
                                ou = filterSetData.objectSet;
                                oUpdate = null;
                                pc = null;
                                for (int i = 0; i < ou.Length; i++)
                                {
                                    oUpdate = ou[i];

                                    // depending on the object update kind
                                    if (oUpdate.kind == ObjectUpdateKind.modify ||
                                        oUpdate.kind == ObjectUpdateKind.enter ||
                                        oUpdate.kind == ObjectUpdateKind.leave)
                                    {
                                        // Get each change in the change set
                                        foreach (PropertyChange pc1 in oUpdate.changeSet)
                                        {
                                            // set property change as variable
                                            pValue = pc1;
                                            // update  values
                                            updateValues(endWaitProps, endVals, pValue);
                                            updateValues(filterProps, filterVals, pValue);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    GlobalVar.LogController.WriteLog("Exception waiting for status update (1): " + e.Message);
                    break;
                }
                try
                {

                    // Check exit condition.
                    // Ok so since we're looking for a task
                    // We're looking for a change in the 
                    // task values, therefore endWaitProps is 
                    // set to task property info.state and expectedVals
                    // is the value we are looking for.
                    for (int chgi = 0; chgi < endVals.Length && !monitoredTaskFinished; chgi++)
                    {
                        for (int vali = 0; vali < expectedVals[chgi].Length &&
                          !monitoredTaskFinished; vali++)
                        {
                            // Ok here we go through expected values
                            // if one of our EndWaitProps (in this case task) 
                            // is equal to the expectedVal then we should finish
                            monitoredTaskFinished = expectedVals[chgi][vali].Equals
                               (endVals[chgi]) | monitoredTaskFinished;
                        }
                    }
                }
                catch (Exception e)
                {
                    GlobalVar.LogController.WriteLog("Exception waiting for status update (2): " + e.Message);
                }
            }
            // Destroy the filter when we are done. 
            try
            {
                vimService.DestroyPropertyFilter(filterSpecRef);
            }
            catch (Exception e)
            {
                GlobalVar.LogController.WriteLog("Exception destroying property filter: " + e.Message);
            }
            return filterVals;
        }

        //
        // For wait for updates, aside
        //
        public static void updateValues(string[] props, Object[] vals, PropertyChange propchg)
        {
            for (int findi = 0; findi < props.Length; findi++)
            {
                if (propchg.name.LastIndexOf(props[findi]) >= 0)
                {

                    if (propchg.op == PropertyChangeOp.remove)
                        vals[findi] = "";
                    else
                        vals[findi] = propchg.val;
                }
            }
        }


        //
        // Given a string of format "[datastore-name] folder/file.name", parse it and
        // return the different parts
        //
        /**********************************************************************
		* Snippet: Parse a datastore string
		***********************************************************************/
        internal static void ParseDatastoreString(string serviceUrl, string vmFile, List<string> otherPaths,
            out string datacenter, out string datastore, out string filename, out string fileUrl)
        {
            GlobalVar.LogController.WriteLog("Parsing data store string \"" + vmFile + "\"");

            datacenter = "";
            datastore = "";
            filename = "";
            fileUrl = "";

            // If the vmfile is a simplevmpath then we can find the folder name
            // in one of the other provided paths
            if (VmwareAccess.IsSimpleVmPath(vmFile))
            {
                foreach (string otherPath in otherPaths)
                {
                    if (!VmwareAccess.IsSimpleVmPath(otherPath))
                    {
                        string datacenterDummy;
                        string datastoreDummy;
                        string filenameDummy;
                        string fileUrlDummy;
                        VmwareAccess.ParseDatastoreString(serviceUrl, otherPath, otherPaths, out datacenterDummy, out datastoreDummy, out filenameDummy, out fileUrlDummy);

                        string vmfileFormat = "[{0}] {1}/{2}";
                        string folder = GetFolderFromVmFileUrl(fileUrlDummy);
                        vmFile = String.Format(vmfileFormat, datastoreDummy, folder, vmFile);
                        break;
                    }
                }
            }

            int endOfDatastoreNameBracket = vmFile.IndexOf("]");
            datastore = vmFile.Substring(1, endOfDatastoreNameBracket - 1);
            // Assume all vm are in ha-datacenter
            datacenter = "ha-datacenter";

            // Everything after the datastore name is the path of the file
            string folderName = vmFile.Substring(endOfDatastoreNameBracket + 2);

            // Filename is in the last field after the last slash of the original file specification:
            // No matter if there are slashes in folder name or not
            int indexOfLastSlash = vmFile.LastIndexOf("/");
            filename = vmFile.Substring(indexOfLastSlash + 1);

            // Retrieve the service url without its last part (/sdk)
            indexOfLastSlash = serviceUrl.LastIndexOf("/");
            string serviceUrlWithoutSdk = serviceUrl.Substring(0, indexOfLastSlash);

            // Compose the complete filename url 
            string fileUrlFormat = "{0}/folder/{1}?dcPath={2}&dsName={3}";
            fileUrl = String.Format(fileUrlFormat, serviceUrlWithoutSdk, folderName, datacenter, datastore);
        }

        //
        // Does the disk file specification use just "simple" disk file name 
        // or does it have the datastore and path included
        //
        // Simple name: (filename.vmdk)
        // Not simple: ([datastore1] Virtual machine/virtual-disk-file.vmdk)
        // 
        internal static bool IsSimpleVmPath(string vmPath)
        {
            bool result = true;
            if (vmPath.Contains("[") && vmPath.Contains("/"))
            {
                result = false;
            }
            return result;
        }

        //
        // Check if the filename is for a disk file (VMDK)
        // but not if it is for a flat data file (ends with -flat.vmdk)
        // 
        internal static bool IsVirtualMachineDiskFileButNotFlatFile(string filename)
        {
            string lowerFilename = filename.ToLower();
            string lowerVmdk = ".vmdk".ToLower();

            return (lowerFilename.EndsWith(lowerVmdk) && !lowerFilename.EndsWith("-flat" + lowerVmdk));
        }

        //
        // Given url of format https://192.168.1.3:443/folder/file.txt get the folder part
        private static string GetFolderFromVmFileUrl(string fileUrl)
        {
            int startIndex = fileUrl.IndexOf("/folder/") + "/folder/".Length;
            int endIndex = fileUrl.LastIndexOf("/") - startIndex;

            return fileUrl.Substring(startIndex, endIndex);
        }

        // *************************************************************
        //                     GetObjectProperties
        // Retrieve the properties of the given object
        // *************************************************************
        internal static ObjectContent[] GetObjectProperties(VimService vimService, ServiceContent Sec, ManagedObjectReference collector, ManagedObjectReference mobj, string[] properties) 
        {
            ObjectContent[] ret = null;
            if (mobj == null) 
            {
                return ret;
            }
            
            ManagedObjectReference pColl = collector;
            if (pColl == null) 
            {
                pColl = Sec.propertyCollector;
            }
            // Create Property Spec
            PropertySpec propspec = new PropertySpec();
            propspec.all = (properties == null || properties.Length == 0);
            propspec.allSpecified = propspec.all;
            propspec.type = mobj.type;
            propspec.pathSet = properties;
            // Now create Object Spec
            ObjectSpec objspec = new ObjectSpec();
            objspec.obj = mobj;
            objspec.skip = false;
            // Create PropertyFilterSpec using the PropertySpec and ObjectPec created above.
            PropertyFilterSpec[] propfilterspec = new PropertyFilterSpec[1];
            propfilterspec[0] = new PropertyFilterSpec();
            propfilterspec[0].propSet = new PropertySpec[1];
            propfilterspec[0].propSet[0] = propspec;
            propfilterspec[0].objectSet = new ObjectSpec[1];
            propfilterspec[0].objectSet[0] = objspec;
            return retrievePropertiesEx(vimService, pColl, propfilterspec);
        }
                    
        // *************************************************************
        //                          RebootVirtualMachine
        // *************************************************************
        internal static bool RebootVirtualMachine(VimService vimService, int machineId)
        {
            ManagedObjectReference VMManagedObjectReference = new ManagedObjectReference();
            VMManagedObjectReference.type = "VirtualMachine";
            VMManagedObjectReference.Value = machineId.ToString();

            try
            {
                GlobalVar.LogController.WriteLog("Starting to reboot virtual machine with id " + machineId.ToString());
                System.IAsyncResult req = vimService.BeginRebootGuest(VMManagedObjectReference, null, null);
                GlobalVar.LogController.WriteLog("Reboot request successfully sent");
                vimService.EndRebootGuest(req);
                GlobalVar.LogController.WriteLog("Reboot operation completed");
            }
            catch (Exception e)
            {
                GlobalVar.LogController.WriteLog("Exception: " + e.Message);
                string msg = e.Message.ToLower();
                if (msg.Contains("powered off"))
                {
                    GlobalVar.LogController.WriteLog("Virtual machine is powered of, trying to power it on");
                    return StartVirtualMachine(vimService, machineId);
                }
                else if (msg.Contains("vmware tools"))
                {
                    string error = "Virtual machine does not have VMware Tools installed, cannot reboot";

                    GlobalVar.LogController.WriteLog(error);
                    GlobalVar.LogController.WriteWarning(error);
                    return false;
                }
                else
                    throw;
            }

            GlobalVar.LogController.WriteLog("Reboot request completed");
            return true;
        }
    }
}
