/*
 * Browses and checks datastore folders through the vSphere server's HTTP file-browsing endpoint,
 * and keeps process-wide lists of virtual machine names and basic VM details.
 * GetDatastoreFolderTree resets the shared counter_folders and starts GetDatastoreSubFolders,
 * which fetches one folder's listing page, has Utilities.getFoldersFromLinks fill the child
 * folders, then recurses into each child. Both HTTP methods reuse the SOAP session's first cookie
 * plus Basic credentials from CommandLine.Parameters. DatastoreDirectoryExist sends the same kind
 * of request and reports only whether it succeeded.
 */
using System;
using static ZenneTo.GlobalVar;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Web.Services.Protocols;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ZenneTo
{
    static partial class VmwareAccess
    {		

			#region General
        /// <summary>
        /// Upper bound on counter_folders across one tree walk; once reached, further folders are
        /// logged and left unexpanded.
        /// </summary>
        public static int max_counter_folder = 150;
        private static string[] meTree = new string[] { "ManagedEntity", "ComputeResource", "ClusterComputeResource", "Datacenter", "Folder", "HostSystem", "ResourcePool", "VirtualMachine" };
        private static string[] crTree = new string[] { "ComputeResource", "ClusterComputeResource" };
        private static string[] hcTree = new string[] { "HistoryCollector", "EventHistoryCollector", "TaskHistoryCollector" };
        #endregion

        #region "Private Datastore Methods"
        /// <summary>
        /// Fills dsFolder's child list, and recursively each child's, from the server's listing
        /// pages; refError ends up holding the error of the last failing call or child that
        /// reported one, or "" if none did.
        /// </summary>
        public static void GetDatastoreSubFolders(VimService service, string dataStoreName, string dataCenter, ref GlobalVar.DsFolder dsFolder, out string refError)
        {			
            refError = "";
            string url="";
            if (counter_folders < max_counter_folder)
            {
                try
                {
                    string tmp = dsFolder.getPath;
                    // Drops the "[datastore]" prefix, e.g. "[ds1] vm/disk/" becomes "vm/disk/"; a
                    // path with no ']' keeps its full text because IndexOf gives -1 and
                    // Substring(0) is used.
                    tmp = tmp.Substring(tmp.IndexOf(']') + 1).Trim();
                          
                    // For the datastore root the remainder is "", so the URL becomes
                    // ".../folder?dcPath=..." with no path part.
                    if (tmp != "")
                    {
                        tmp = "/" + tmp; 
                        // Continuing the example, "/vm/disk/" becomes "/vm/disk".
                        if (tmp.Last() == '/') // IF if PATH IS "2.2/", "mydir/" --> The webapp return empty list
                            tmp = tmp.Substring(0, tmp.Length - 1);                        
                    }

                        GlobalVar.LogController.WriteLog("Getting datastore " + dataStoreName + " folder " + tmp + "/ info (" + counter_folders.ToString() + ")");
                        string serverUrl = service.Url;
                        serverUrl = serverUrl.Substring(0, serverUrl.LastIndexOf("sdk") - 1);
                        url = serverUrl + "/folder" + Utilities.UrlEncode(tmp,false) + "?dcPath=" + Utilities.UrlEncode(dataCenter, false) + "&dsName=" + Utilities.UrlEncode(dataStoreName, true);
                        // Spaces still left after UrlEncode are escaped here so the request URI
                        // holds no literal spaces.
                        url = url.Replace(" ", "%20");
                        GlobalVar.LogController.WriteLog("URL Called: " + url);
                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                        request.Proxy = null;
                        // 1,200,000 ms, that is 20 minutes per listing request.
                        request.Timeout = 1200000;
                        // Takes the first cookie the SOAP session holds for its URL; with no
                        // cookie the indexer throws and the catch below records the error.
                        string cookieString = service.CookieContainer.GetCookies(new Uri(service.Url))[0].ToString();
                        request.Headers.Add(HttpRequestHeader.Cookie, cookieString);
                        request.Credentials = new NetworkCredential(CommandLine.Parameters.Username, CommandLine.Parameters.Password);
                        request.AllowWriteStreamBuffering = false;
                        string usernamePassword = CommandLine.Parameters.Username + ":" + CommandLine.Parameters.Password;
                        usernamePassword = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(usernamePassword));
                        // Setting the header directly makes the credentials go out with the first
                        // request rather than after a 401 challenge.
                        request.Headers["Authorization"] = "Basic " + usernamePassword;
                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                        string read = null;                            
                        string sourcePage = "";

                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            while ((read = sr.ReadLine()) != null)
                            {
                                // Lines are joined with no separator, so the page is parsed as one
                                // string without line breaks.
                                sourcePage = sourcePage + read;
                            }
                        }
                        // Unescapes ampersands so the link parser sees raw query strings.
                        sourcePage = sourcePage.Replace("&amp;", "&");
                        Utilities.getFoldersFromLinks(sourcePage, ref dsFolder);

                        if (dsFolder.getFolders.Count > 0)
                        {
                            for (int i = 0; i < dsFolder.getFolders.Count; i++)
                            {
                                // Counted before descending, so with max_counter_folder = 150 at
                                // most 150 child folders are expanded per walk, at any depth.
                                counter_folders++;
                                GlobalVar.DsFolder Temp = dsFolder.getFolders[i];
                                string childError;
                                GetDatastoreSubFolders(service, dataStoreName, dataCenter, ref Temp, out childError);
                                // A later child without error does not clear an earlier child's
                                // error.
                                if (childError != "")
                                    refError = childError;
                                // Stores the child, as filled by the recursive call, back at index
                                // i of the parent.
                                dsFolder.setFolder(i, Temp);

                            }
                        }
                }
                catch (Exception e)
                {
                    // Any failure, including an HTTP error status that GetResponse throws, leaves
                    // this folder's children as far as they were filled.
                    refError = "Error during get info from directory " + dsFolder.getPath + "("+url+"):" + e.Message;
                    GlobalVar.LogController.WriteLog("Error during get info from directory " + dsFolder.getPath + "(" + url+ ") :  " + e.Message);
                }
            }
            else
            {
                GlobalVar.LogController.WriteLog("Timeout reading folders ( " + max_counter_folder.ToString() + " ) ");
            }
            
        }

        /// <summary>
        /// Builds a new root folder whose path is "[dataStoreName] directoryName" and walks its
        /// whole subtree; any DsFolder passed in is replaced.
        /// </summary>
        public static void GetDatastoreFolderTree(VimService service, string dataStoreName, string directoryName, string dataCenter, ref GlobalVar.DsFolder DsFolder, out string refError)
        {
            refError = "";            
            
            string DS_FolderPath = "[" + dataStoreName +"] " +  directoryName;
            DsFolder = new GlobalVar.DsFolder(directoryName, DS_FolderPath);
            

            
            // Reset is needed because counter_folders is shared and keeps its value from any
            // earlier walk.
            counter_folders = 0;
            GetDatastoreSubFolders(service, dataStoreName, dataCenter, ref DsFolder, out refError);            
        }

        /// <summary>
        /// Returns true when the listing request for the directory completes, false when any step
        /// throws; the page itself is read but its content does not affect the result.
        /// </summary>
        public static bool DatastoreDirectoryExist(VimService service, string directoryName, string dataStoreName, string dataCenter)
        {
            bool result = false;
            try
            {
                GlobalVar.LogController.WriteLog("Control if directory exist!");
                string serverUrl = service.Url;
                serverUrl = serverUrl.Substring(0, serverUrl.LastIndexOf("sdk") - 1);
                // Unlike GetDatastoreSubFolders, the path is appended after "/folder/" as given,
                // without trimming a trailing slash.
                string url = serverUrl + "/folder/" + Utilities.UrlEncode(directoryName,false) + "?dcPath=" + Utilities.UrlEncode(dataCenter, false) + "&dsName=" + Utilities.UrlEncode(dataStoreName, true);
                GlobalVar.LogController.WriteLog(url);
                
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.Proxy = null;
                request.Timeout = 1200000;
                // Same session-cookie reuse as in GetDatastoreSubFolders; a missing cookie ends in
                // false.
                string cookieString = service.CookieContainer.GetCookies(new Uri(service.Url))[0].ToString();

                request.Headers.Add(HttpRequestHeader.Cookie, cookieString);
                request.Credentials = new NetworkCredential(CommandLine.Parameters.Username, CommandLine.Parameters.Password);
                request.AllowWriteStreamBuffering = false;
                string usernamePassword = CommandLine.Parameters.Username + ":" + CommandLine.Parameters.Password;
                // send the Authorization header with the web request before the call happens -- otherwise a 401 Unauthorized response is returned
                usernamePassword = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(usernamePassword));
                request.Headers["Authorization"] = "Basic " + usernamePassword;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                
                string read = null;
                string sourcePage = "";

                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    while ((read = sr.ReadLine()) != null)
                    {
                        sourcePage = sourcePage + read;
                    }
                }
                sourcePage = sourcePage.Replace("&amp;", "&");

                result = true;
            }
            catch (Exception e)
            {
                GlobalVar.LogController.WriteLog("Error during check if directory exist (" + directoryName + ") :  " + e.Message);
                result = false;                
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// Plain data holder for one VM; the list properties stay null until a caller assigns them.
    /// </summary>
    class VirtualMachineBasicInfo
    {
        public string Name{get;set;}
        public bool IsOn { get; set; }
        public bool HasIndependentDisks { get; set; }
        public List<string> DiskNames { get; set; }
        public List<long> DiskSizes { get; set; }
        public List<String> IndependentDisks { get; set; }
    }

    /// <summary>
    /// Process-wide registries of VM names and VM details, each list created on first use by its
    /// method.
    /// </summary>
    static class VirtualMachineInfo
    {
        internal static List<string> VirtualMachineNames;
        internal static List<VirtualMachineBasicInfo> VirtualMachineBasicInfos;

        
        internal static void AddVirtualMachine(string virtualMachine)
        {
            if (VirtualMachineNames == null)
                VirtualMachineNames = new List<string>();

            // Duplicate names are added again, not merged.
            VirtualMachineNames.Add(virtualMachine);
        }
        internal static void RemoveVirtualMachine(string virtualMachine)
        {
            if (VirtualMachineNames == null)
                VirtualMachineNames = new List<string>();

            // List.Remove drops only the first matching name and does nothing when the name is
            // absent.
            VirtualMachineNames.Remove(virtualMachine);
        }
        internal static void AddVirtualMachineBasicInfo(VirtualMachineBasicInfo vmInfo)
        {
            if (VirtualMachineBasicInfos == null)
                VirtualMachineBasicInfos = new List<VirtualMachineBasicInfo>();

            // Entries are appended with no check for an existing VM of the same name.
            VirtualMachineBasicInfos.Add(vmInfo);
        }
    }


}
