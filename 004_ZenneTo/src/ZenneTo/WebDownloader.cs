/*
 * Downloads one URL at a time to a local file by starting an asynchronous WebClient transfer and
 * then blocking the caller in a polling loop until the completion event fires. The two event
 * handlers and DownloadFile communicate only through static fields, so progress, the running flag
 * and the last error are shared by every instance. While polling, DownloadFile keeps the
 * VimService session in use, logs progress about every three seconds once enough bytes have been
 * counted, and cancels when AbortManager asks. The result is the downloaded size, 0, or -999 for
 * two specific inner error codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;

using System.Threading;
using System.Web;
using System.Web.Services.Protocols;

namespace ZenneTo
{
    public class WebDownloader
    {
        public MyWebClient _client;
        VimService _service;
        public List<string> _DownloadedDestinationFiles;

        /// <summary>
        /// Set by the completion handler from e.Error; DownloadFile treats null as a transfer that
        /// finished without error.
        /// </summary>
        internal static Exception _LastDownloadException;
        /// <summary>
        /// Raised by DownloadFile before each transfer and cleared by the completion handler; the
        /// polling loop runs while it is true.
        /// </summary>
        internal static bool _CurrentlyDownloading;
        internal static Int32 _progress = 0;
        /// <summary>
        /// Count of nonempty files completed since the last WebDownloader was constructed, passed
        /// to the statistics writer.
        /// </summary>
        internal static Int32 _nfile = 0;
 
        /// <summary>
        /// Byte counter since the last progress log line; DownloadFile zeroes it before each
        /// transfer and after each log.
        /// </summary>
        internal static Int64 _WriteLogControl = 0;
        internal static Int64 _TotalByteToTransfer = 0;
        internal static Int64 _ByteTransfered = 0;
        /// <summary>
        /// Start time of the current transfer, used to compute elapsed milliseconds for the
        /// statistics.
        /// </summary>
        internal static DateTime _inizio;

        public WebDownloader(VimService service, string username, string password)
        {
            this._service = service;

            _nfile = 0;
            this._client = new MyWebClient();
             
            // Reuses the service's session cookie so the download uses the same login; indexing
            // [0] requires at least one cookie for the service URL.
            string customDownloadCookie = service.CookieContainer.GetCookies(new Uri(this._service.Url))[0].ToString();
            this._client.Headers.Add(HttpRequestHeader.Cookie, customDownloadCookie);
            this._client.Credentials = new NetworkCredential(username,password);
            this._client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(_client_DownloadProgressChanged);
            this._client.DownloadFileCompleted += new AsyncCompletedEventHandler(_client_DownloadFileCompleted);
            this._client.Headers.Add("user-agent", "VMware VI Client/4.0.0");
            // A null Proxy makes the client connect directly instead of through the system proxy.
            this._client.Proxy = null;

            this._DownloadedDestinationFiles = new List<string>();

        }

        /// <summary>
        /// Recreates the list only if it is null; otherwise clears it in place so existing
        /// references to it stay valid.
        /// </summary>
        public void ClearListOfDownloadedFiles()
        {
            if (this._DownloadedDestinationFiles == null)
            {
                this._DownloadedDestinationFiles = new List<string>();
            }
            else
            {
                this._DownloadedDestinationFiles.Clear();
            }
        }
         
        private static string _lastDownloadedFileTo100Percent = "";
        /// <summary>
        /// Copies the latest progress into static fields for the polling loop to read.
        /// e.BytesReceived is the running total for the file, and that total is added to
        /// _WriteLogControl on each event.
        /// </summary>
        private static void _client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            String fileName = (String)e.UserState;
            String finalName = HttpUtility.UrlDecode(fileName.Split(new String[] { "?" }, StringSplitOptions.None)[0]);

            _progress = e.ProgressPercentage;

            _TotalByteToTransfer = e.TotalBytesToReceive;
            _ByteTransfered = e.BytesReceived;

            _WriteLogControl += e.BytesReceived;

            // At 100% the log progress is set on every such event; a repeated 100% event for the
            // same name returns early, and any other event records the name so the next repeat is
            // detected.
            if (e.ProgressPercentage == 100)
            {
                GlobalVar.LogController.SetProgress(100, "");

                if (fileName == WebDownloader._lastDownloadedFileTo100Percent)
                {
                    // don't repeat the answer
                    return;
                }
            }
            
            WebDownloader._lastDownloadedFileTo100Percent = fileName;
            return;
             
        }

        /// <summary>
        /// Runs when the transfer ends, by success, error or cancellation, and releases the polling
        /// loop in DownloadFile by clearing the running flag.
        /// </summary>
        void _client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            GlobalVar.LogController.WriteLog("Download file completed.");

            WebDownloader._CurrentlyDownloading = false;
            // This becomes the shared last error that DownloadFile inspects once its loop ends.
            WebDownloader._LastDownloadException = e.Error;

             
            if (e.Cancelled)
            {
                String fileName = (String)e.UserState;
            }
         
        }

        /// <summary>
        /// Blocks until the transfer ends. Returns the destination file's length on success, 0 on
        /// user abort, on transfer error or on any exception thrown here (errors also fill
        /// refError), and -999 when the error's inner exception has one of the two HResult values
        /// checked below.
        /// </summary>
        public long DownloadFile(string url, string destinationFile, string username, string password,Int64 numByteToDownload, ref string refError)
        {
            try
            {
                refError = "";
                GlobalVar.LogController.WriteLog("Starting to download a file from the URL \"" + url + "\" into destination file \"" + destinationFile + "\"");
                GlobalVar.LogController.WriteLog("Downloading with username \"" + username + "\" and with password of " + password.Length.ToString() + " characters");

                int p = 0;
               // Takes the text after the last slash; a slash at index 0 or none leaves the whole
               // URL. Example: .../folder/disk%201.vmdk?dcPath=x gives disk%201.vmdk?dcPath=x,
               // which the query split and URL decoding below turn into disk 1.vmdk.
               p= url.LastIndexOf("/");
               string fileName = url;
               if (p > 0)
               {
                   fileName = url.Substring(p + 1);
               }

               //controllo c'È il file e lo elimino
               if (File.Exists(destinationFile)) File.Delete(destinationFile);


          
               // Raised before the async call starts: if it were set afterwards, a quick
               // completion event could clear it first and the loop below would never end.
               WebDownloader._CurrentlyDownloading = true;

                String finalName = fileName.Split(new String[] { "?" }, StringSplitOptions.None)[0];
                finalName= HttpUtility.UrlDecode(finalName);

                GlobalVar.LogController.SetStatus("D", finalName + "|" + destinationFile);

                 _inizio = DateTime.Now;
                GlobalVar.LogController.WriteInfo("Status", "TotalByteToTransfer", numByteToDownload.ToString("0") );
                WebDownloader._WriteLogControl = 0;
                 
                // The raw file name goes in as user state so the progress handler can tell
                // transfers apart.
                _client.DownloadFileAsync(new Uri(url), destinationFile, fileName);

                GlobalVar.LogController.WriteLog("Download started.");
                int numIter = 0;
                int keepAliveIter = 0;
                bool downloadAbortedFromUser = false;
                // Each pass sleeps 500 ms. The keep-alive counter fires when it exceeds 60, first
                // on the 62nd pass (about 31 s) and then every 61 passes.
                while (WebDownloader._CurrentlyDownloading)
                {
                    if (keepAliveIter > 60)
                    {
                        VmwareAccess.KeepAlive(this._service);
                        keepAliveIter = 0;
                    }
                    keepAliveIter++;

                    System.Threading.Thread.Sleep(500);
                    numIter++;

                    // Every sixth pass, about every 3 s, progress is logged once the counter has
                    // reached 4 * 1024 * 1024 = 4,194,304, and the abort flag is checked.
                    if (numIter % 6 == 0)
                    {

                        if (WebDownloader._WriteLogControl >= (4 * 1024 * 1024))
                        {
                            WebDownloader._WriteLogControl = 0;

                            GlobalVar.LogController.WriteInfo("Status", "ByteTransfered", WebDownloader._ByteTransfered.ToString("0"));
                            GlobalVar.LogController.SetProgress(WebDownloader._progress, "");

                        }
                        //controllo di uscire dal trasferimento
                        if (AbortManager.ShouldAbortNow)
                        {
                            // CancelAsync still raises the completion event, which clears the
                            // running flag and ends the loop; the local flag makes the result 0
                            // instead of a size.
                            this._client.CancelAsync();
                            downloadAbortedFromUser = true;
                        }
                    }
                }
            
                //Guardo se finito con successo
                if (WebDownloader._LastDownloadException == null && !downloadAbortedFromUser)
                {
                    // Success needs no transfer error and no user abort; an empty file returns 0
                    // here but is neither counted nor timed.
                    Int64 destinationFileLength = 0;
                    GlobalVar.LogController.WriteLog("Reading destination file size.. ");
                    System.IO.FileInfo dstFileStat = new System.IO.FileInfo(destinationFile);
                    destinationFileLength = dstFileStat.Length;

                    GlobalVar.LogController.WriteLog("Destination file size: " + destinationFileLength.ToString());

                    //scrivo lo stato correttamente
                    if (destinationFileLength > 0)
                    {
                        WebDownloader._nfile++;
 
                        TimeSpan ts = DateTime.Now - _inizio;
                        double ts_total_ms = ts.TotalMilliseconds;

                        // Statistics are written only when time has elapsed, so the writer never
                        // gets a zero duration.
                        if (ts_total_ms > 0)
                        {
                            Utilities.writeDownloadCopyFileStat(ts_total_ms, finalName, destinationFileLength, _nfile);
                        }
                    }

                    return destinationFileLength;
                }
                else
                {
                    //There is something wrong   
                    if (WebDownloader._LastDownloadException != null)
                    {
                        String errExc = Utilities.GetExceptionMessage(WebDownloader._LastDownloadException);
                        GlobalVar.LogController.WriteLog("Failed to download file " + destinationFile + ": " + errExc);

                        refError = errExc;
                        if (WebDownloader._LastDownloadException.InnerException != null)
                        {
                            // Either of these two inner-exception HResult values yields -999
                            // instead of 0; every other error returns 0.
                            if (WebDownloader._LastDownloadException.InnerException.HResult == -2147024857
                                || WebDownloader._LastDownloadException.InnerException.HResult == -2147024784
                                )
                            {
                                return -999;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions raised in this method, for example when deleting the old file or
                // reading the size, end in 0 with the message in refError.
                GlobalVar.LogController.WriteLog("Failed(EX) to download file " + destinationFile + ": " + ex.Message);
                refError = ex.Message;
                return 0;
            }

        }

    }
}
