/*
 * Uploads local files to a web service endpoint with HTTP PUT, and creates folders on a datastore
 * through the service's API. The constructor copies the first session cookie from the service's
 * cookie container onto a WebClient, so uploads reuse the logged-in session, and it wires the
 * client's async events to handlers in this class. UploadFile starts an asynchronous PUT and then
 * blocks, polling every 500 ms, until a completion handler clears the static _CurrentlyUploading
 * flag or the abort manager asks to cancel. While it waits it reports progress and keeps the
 * service session alive. Progress, byte counts and the file counter are static, so all instances
 * share them and only one upload at a time is tracked correctly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

using System.Threading;
using System.Web;
using System.Web.Services.Protocols;

namespace ZenneTo
{
    public class WebUploader
    {
        /// <summary>
        /// Set from the async event's Error by the completion handlers. UploadFile reads it after
        /// the polling loop to choose between logging statistics and reporting an error.
        /// </summary>
        internal Exception _LastUploadException;
        /// <summary>
        /// Polling flag. UploadFile sets it true before starting; the completion handlers or the
        /// abort branch clear it.
        /// </summary>
        internal static bool _CurrentlyUploading;
        /// <summary>
        /// Percentage from 0 to 100, computed in the progress handler and pushed to the log
        /// controller by the polling loop.
        /// </summary>
        internal static Int32 _progress = 0;
        /// <summary>
        /// Counts non-empty files uploaded since the last constructor call. It is used as a key
        /// suffix for statistics, e.g. "Size2" for the second file.
        /// </summary>
        internal static Int32 _nfile = 0;
        internal static Int64 _TotalByteToTransfer = 0;
        internal static Int64 _ByteTransfered = 0;
        /// <summary>
        /// Holds the UserState of the last progress event, so a repeated 100 percent event for the
        /// same file returns early.
        /// </summary>
        private string lastUploadedFileTo100Percent = "";

        public MyWebClient _client;
        VimService _service;


        /// <summary>
        /// Start time of the current upload, used to compute elapsed time for the statistics.
        /// </summary>
        internal static DateTime _inizio;


        public WebUploader(VimService service, string username, string password)
        {
            this._service = service;
            _nfile = 0;
            this._client = new MyWebClient();

            // Requires a logged-in service: indexing [0] throws if no cookie is stored for the
            // service URL, and the constructor then fails.
            string customDownloadCookie = service.CookieContainer.GetCookies(new Uri(this._service.Url))[0].ToString();
            this._client.Headers.Add(HttpRequestHeader.Cookie, customDownloadCookie);
            this._client.Credentials = new NetworkCredential(username, password);
            this._client.UploadProgressChanged += new UploadProgressChangedEventHandler(client_UploadProgressChanged);
            this._client.UploadFileCompleted += new UploadFileCompletedEventHandler(client_UploadFileCompleted);
            this._client.Headers.Add("user-agent", "VMware VI Client/4.0.0");
            // A null proxy makes requests go directly to the server instead of through the system
            // proxy settings.
            this._client.Proxy = null;
            this._client.OpenWriteCompleted += new OpenWriteCompletedEventHandler(client_OpenWriteCompleted);
              
        }

        /// <summary>
        /// Returns true only when MakeDirectory returns without throwing. Any failure returns
        /// false, with refError holding the message and, if there is one, the inner exception's
        /// message after " Details: ".
        /// </summary>
        public bool CreateDirectory(string Datacenter, string Datastore, string FolderName, ref string refError)
        {
            GlobalVar.LogController.WriteLog("Create directory " + FolderName + " to Datastore " + Datastore);
            bool returnbool = false;
            refError = "";
            try
            {
                 
                // Fixed ServiceInstance reference, used to fetch the service content that holds
                // the file manager.
                ManagedObjectReference serviceInstance = new ManagedObjectReference();
                serviceInstance.type = "ServiceInstance";
                serviceInstance.Value = "ServiceInstance";
               
                ServiceContent serviceContent = this._service.RetrieveServiceContent(serviceInstance);
                ManagedObjectReference fileManager = serviceContent.fileManager;
                // Looks up the datacenter by name among descendants; the result is passed to
                // MakeDirectory.
                ManagedObjectReference datacenter = VmwareAccess.GetDescendantMoRef(_service,serviceContent, null, "Datacenter", Datacenter);
                if (fileManager == null)
                {
                    refError = "Failed to create fileManager";
                }
                else
                {
                    try
                    {
                        string destinationPath = this._service.Url;

                        // For example, Datastore "ds1" and FolderName "vm01" give "[ds1]/vm01".
                        destinationPath = "[" + Datastore + "]/" + FolderName;
                        this._service.MakeDirectory(fileManager, destinationPath, datacenter, true, true);
                        returnbool = true;
                    }
                    catch (Exception exc2)
                    {
                        refError = exc2.Message;
                        if (exc2.InnerException != null)
                        {
                            refError = refError + " Details: " + exc2.InnerException.Message;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                refError = exc.Message;
                if (exc.InnerException != null)
                {
                    refError = refError + " Details: " + exc.InnerException.Message;
                }
            }

            return returnbool;
        }
        
        
        /// <summary>
        /// Blocks the calling thread until the upload ends. Returns the local file's length on
        /// success, or 0 on error or user abort; refError is set only when an error occurs.
        /// </summary>
        public long UploadFile(string url, string localFileName, string username, string password, ref string refError)
        {
            try
            {
                refError = "";
                GlobalVar.LogController.WriteLog("Starting to uploading a file" + localFileName + " into the the URL \"" + url + "\" ");
                GlobalVar.LogController.WriteLog("Uploading with username \"" + username + "\" and with password of " + password.Length.ToString()+ " characters");
                int p = 0;
                // The remote name is the part after the last slash, with the query removed and
                // URL-decoded. For example, ".../dir/disk%201.vmdk?dsName=x" gives "disk 1.vmdk".
                // If the only slash is at index 0, or there is none, the whole URL is used.
                p = url.LastIndexOf("/");
                string fileName = url;
                if (p > 0)
                {
                    fileName = url.Substring(p + 1);
                }


                String finalName = fileName.Split(new String[] { "?" }, StringSplitOptions.None)[0];
                finalName = HttpUtility.UrlDecode(finalName);
                
                GlobalVar.LogController.SetStatus("U", localFileName + "|" + finalName);
  
                WebUploader._progress = 0;
                GlobalVar.LogController.SetProgress(WebUploader._progress, "");
                 
                  _inizio = DateTime.Now;
     
                  Uri address = new Uri(url);
 
                 // Set before the async call, so a completion that fires at once clears the flag
                 // and is not overwritten afterwards.
                 WebUploader._CurrentlyUploading = true;

                 bool uploadAbortedFromUser = false;
              
                 // finalName is the UserState, which the progress and completion handlers receive.
                 _client.UploadFileAsync(address, "PUT", localFileName, finalName);
                 GlobalVar.LogController.WriteLog("Upload started :" + localFileName);
                 int iter = 0;
                 int keepAliveIter = 0;
                 while (WebUploader._CurrentlyUploading)
                 {
                     // On the pass where the counter reaches 61, after 61 half-second sleeps
                     // (about 30.5 s), the session is kept alive and the counter restarts.
                     if (keepAliveIter > 60)
                     {
                         VmwareAccess.KeepAlive(this._service);
                         keepAliveIter = 0;
                     }
                     

                     keepAliveIter++;
                     System.Threading.Thread.Sleep(500);
                     iter++;
                    
                     // Byte counts are written on every pass while the client is busy. Progress
                     // and the abort check happen only on every sixth pass, about every 3 s.
                     if (_client.IsBusy)
                     {
                        
                         GlobalVar.LogController.WriteInfo("Status", "TotalByteToTransfer", WebUploader._TotalByteToTransfer.ToString("0"));
                         GlobalVar.LogController.WriteInfo("Status", "ByteTransfered", WebUploader._ByteTransfered.ToString("0"));
                         if (iter % 6 == 0)
                         {

                         //scrivo nel Log
                             GlobalVar.LogController.SetProgress(WebUploader._progress, "");
                             
                         //controllo di uscire dal trasferimento
                             if (AbortManager.ShouldAbortNow)
                             {
                                 // Clearing the flag here ends the loop without waiting for the
                                 // completion handler; uploadAbortedFromUser then skips both the
                                 // success and the error branches.
                                 this._client.CancelAsync();
                                 WebUploader._CurrentlyUploading = false;
                                 uploadAbortedFromUser = true;
                             }
                         }
                     }

                }

                // The success path needs both no recorded exception and no user abort.
                if (this._LastUploadException == null && !uploadAbortedFromUser)
                {
                     
                    System.IO.FileInfo dstFileStat = new System.IO.FileInfo(localFileName);

                    // An empty file is not counted and gets no statistics; the method still
                    // returns its length, 0.
                    if (dstFileStat.Length > 0)
                    {
                        WebUploader._nfile++;
                        
                        TimeSpan ts = DateTime.Now - _inizio;
                        double ts_total_ms = ts.TotalMilliseconds;
                       
                        if (ts_total_ms > 0) 
                        {
                            // Statistics are written only when elapsed time rounds to at least one
                            // second. Convert.ToInt32 rounds to nearest, so 1.4 s gives 1 and 0.4
                            // s gives 0.
                            int ts_total_sec = Convert.ToInt32(ts_total_ms / 1000);
                            if (ts_total_sec > 0)
                            {
                                // Any exception while computing or logging statistics is ignored,
                                // so the file length is still returned.
                                try
                                {
                                    // Sizes use integer division. For example, 3,500,000 bytes
                                    // gives 3417 KB and 3 MB. Speeds divide longs before widening
                                    // to double, so 3 MB over 2 s gives 1.00.
                                    long bytesize = dstFileStat.Length;
                                    long kbsize = 0;
                                    if (bytesize > 1024)
                                    {
                                        kbsize = bytesize / 1024;
                                    }
                                    long mbsize = 0;
                                    if (kbsize > 1024)
                                    {
                                        mbsize = kbsize / 1024;
                                    }

                                    long bytexsec = bytesize / ts_total_sec;
                                    double kbxsec = 0;
                                    double mbxsec = 0;
                                    if (kbsize > 0) kbxsec = kbsize / ts_total_sec;
                                    if (mbsize > 0) mbxsec = mbsize / ts_total_sec;

                                    // For example, 3725 s gives 1 h, 2 m, 5 s.
                                    int diff_sec = ts_total_sec % 60;
                                    int diff_min = ((ts_total_sec / 60) % 60);
                                    int diff_hour = ((ts_total_sec / 60) / 60);
                                    String timediff = diff_hour.ToString() + " h," + diff_min.ToString() + " m, " + diff_sec.ToString() + " s";

                                    long gbsize = 0;
                                    if (mbsize > 1024)
                                    {
                                        gbsize = mbsize / 1024;
                                    }

                                    GlobalVar.LogController.WriteInfo("Statistics", "File" + WebUploader._nfile.ToString(), finalName);
                                    // The largest non-zero unit chooses the size label; GB and MB
                                    // sizes both report speed in MB/s.
                                    if (gbsize > 0)
                                    {
                                        GlobalVar.LogController.WriteInfo("Statistics", "Size" + WebUploader._nfile.ToString(), gbsize.ToString("0.00") + " GB");
                                        GlobalVar.LogController.WriteInfo("Statistics", "Speed" + WebUploader._nfile.ToString(), mbxsec.ToString("0.00") + " MB/s)");
                                    }
                                    else if (mbsize > 0)
                                    {
                                        GlobalVar.LogController.WriteInfo("Statistics", "Size" + WebUploader._nfile.ToString(), mbsize.ToString("0.00") + " MB");
                                        GlobalVar.LogController.WriteInfo("Statistics", "Speed" + WebUploader._nfile.ToString(), mbxsec.ToString("0.00") + " MB/s)");
                                    }
                                    else
                                    {
                                        if (kbsize > 0)
                                        {
                                            GlobalVar.LogController.WriteInfo("Statistics", "Size" + WebUploader._nfile.ToString(), kbsize.ToString("0.00") + " KB");
                                        }
                                        else
                                        {
                                            GlobalVar.LogController.WriteInfo("Statistics", "Size" + WebUploader._nfile.ToString(), bytesize.ToString("0") + " Byte");
                                        }
                                        GlobalVar.LogController.WriteInfo("Statistics", "Speed" + WebUploader._nfile.ToString(), kbxsec.ToString("0.00") + " KB/s)");
                                    }
                                    GlobalVar.LogController.WriteInfo("Statistics", "Time" + WebUploader._nfile.ToString(), timediff); 
                                }
                                catch
                                {

                                }
                            }
                        }
                    }

                    return dstFileStat.Length;

                }
                else if (this._LastUploadException != null)
                {
                    // Reached only when the async upload recorded an error. An abort with no
                    // exception returns 0 and leaves refError empty.
                    String errExc = Utilities.GetExceptionMessage(this._LastUploadException);
                    GlobalVar.LogController.WriteLog("There was an error uploading " + localFileName + ": " + errExc);
                    refError = errExc;
                }



                return 0;


  
            }
            catch (Exception ex)
            {
                // Catches synchronous failures before or after the wait, such as new Uri rejecting
                // the URL, and returns 0.
                string err = ex.Message;
                GlobalVar.LogController.WriteLog("Failed to upload file " + localFileName + ": " + ex.Message);
                if (ex.InnerException != null)
                {
                    err = err + " Details: " + ex.InnerException.Message;
                }
                refError = ex.Message;
                return 0;
                 
            }
        }



        /// <summary>
        /// Records the event's error and clears the polling flag, ending the wait in UploadFile,
        /// the same way as the upload completion handler.
        /// </summary>
        void client_OpenWriteCompleted(object sender, OpenWriteCompletedEventArgs e)
        {
            
            this._LastUploadException = e.Error;

            if (e.Cancelled)
            {
                String fileName = (String)e.UserState;
            }

            if (e.Error != null)
            {
                GlobalVar.LogController.SetProgress(WebUploader._progress, "");
            }

            WebUploader._CurrentlyUploading = false;

            
        }

        /// <summary>
        /// Runs on the client's event and updates the static counters that the polling loop reads.
        /// For example, 250 of 1000 bytes sent gives 25, with the multiplication done in long.
        /// </summary>
        private void client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {

            String fileName = (String)e.UserState;
            String finalName = fileName.Split(new String[] { "?" }, StringSplitOptions.None)[0];

            if (e.TotalBytesToSend > 0)
            {
                WebUploader._progress = Convert.ToInt32((e.BytesSent * 100) / e.TotalBytesToSend);
            }
 
            WebUploader._ByteTransfered = e.BytesSent;
            WebUploader._TotalByteToTransfer = e.TotalBytesToSend;
            // At 100 percent the value is pushed to the log controller right away, not on the
            // polling loop's schedule.
            if (e.ProgressPercentage == 100)
            {
               GlobalVar.LogController.SetProgress(100, "");
               if (fileName == this.lastUploadedFileTo100Percent)
               {
                   // don't repeat the answer
                   return;
               }
            }
            this.lastUploadedFileTo100Percent = fileName;
            return;
        }

        private void client_UploadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The error (null on success) is stored before the flag is cleared, so the loop sees
            // it as soon as it exits.
            this._LastUploadException = e.Error;

            if (e.Cancelled)
            {
                String fileName = (String)e.UserState;
            }

            WebUploader._CurrentlyUploading = false;
    

        }

    }
}
