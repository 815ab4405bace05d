/*
 * Downloads a remote file over SSH, with an SftpClient and an ScpClient built on one shared
 * ConnectionInfo. The SFTP client reads the file size and the SCP client moves the bytes. Connect
 * must succeed before DownloadFile. DownloadFile stores the size in _TotalByteToTransfer before
 * the transfer starts. The SCP progress handler divides by that size to report whole percentages
 * through GlobalVar.LogController. After the transfer, FileTransferStatistics logs the size, speed
 * and duration. Failures return 0 and put the exception message into the ref string.
 */
using System;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace ZenneTo
{
    public class sFTP
    {
        /// <summary>
        /// Set by DownloadFile before each transfer and used as the divisor for the percentage.
        /// </summary>
        private long _TotalByteToTransfer = 0;  //for the progressbar
        private long _ByteTransfered = 0;       //for the progressbar
        private string _password = "";
        /// <summary>
        /// Last reported percentage, so progress is sent only when the whole-number value changes.
        /// </summary>
        private int perc;

        public SftpClient _CFtp
        {
            get;
        }
                

        public ScpClient _SCP
        {
            get;
        }

        /// <summary>
        /// Keyboard-interactive servers send prompts. Any prompt whose text contains "Password:",
        /// in any case, gets the stored password, and other prompts get no response.
        /// </summary>
        private void HandleKeyEvent(Object sender, Renci.SshNet.Common.AuthenticationPromptEventArgs e)
        {
            foreach (var p in e.Prompts)
            {   
                if (p.Request.IndexOf("Password:", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    p.Response = _password;
                }
            }
        }

        public sFTP(string host, string username, string password, int port = 22)
        {
            _password = password;

            var kauthMethod = new KeyboardInteractiveAuthenticationMethod(username);
            var PauthMethod = new PasswordAuthenticationMethod(username, password);

            kauthMethod.AuthenticationPrompt += HandleKeyEvent;

            // Offers password authentication first and keyboard-interactive second, so servers
            // that accept only one of them still work.
            var connectionInfo = new ConnectionInfo(host, port, username, PauthMethod, kauthMethod);

            // Both clients share one ConnectionInfo, so they use the same host, port and
            // credentials.
            _CFtp = new Renci.SshNet.SftpClient(connectionInfo);
            _SCP = new Renci.SshNet.ScpClient(connectionInfo);
            _CFtp.HostKeyReceived += KnownHosts.Check;
            _SCP.HostKeyReceived += KnownHosts.Check;
            // Only the SCP client reports progress, because it is the one that performs the
            // download.
            _SCP.Downloading += _sCPDownloading;            
        }

        /// <summary>
        /// Each client connects only if it is not already connected, so repeated calls reuse open
        /// sessions. If the SFTP connect throws, the SCP connect is not attempted and the method
        /// returns false.
        /// </summary>
        public bool Connect()
        {
            bool ret = false;
            try
            {
                if (!_CFtp.IsConnected)
                    _CFtp.Connect();
                if (!_SCP.IsConnected)
                    _SCP.Connect();
                ret = true;
            }
            catch (Exception ex)
            {
                GlobalVar.LogController.WriteLog("Error during sFTP connection : " + ex.Message);
                ret = false;
            }
            return ret;
        }

        public void Disconnect()
        {
            if (_CFtp.IsConnected)
                _CFtp.Disconnect();
            if(_SCP.IsConnected)
                _SCP.Disconnect();
        }

        private void _sCPDownloading(object sender, ScpDownloadEventArgs e)
        {
            _ByteTransfered = e.Downloaded;
            // The division is done in long arithmetic. For example, with 2048 bytes in total, 600
            // bytes gives 60000/2048 = 29 and is reported, and 610 bytes also gives 29 and is
            // skipped.
            if (perc != Convert.ToInt32((_ByteTransfered * 100) / _TotalByteToTransfer))
            {
                perc = Convert.ToInt32((_ByteTransfered * 100) / _TotalByteToTransfer);
                GlobalVar.LogController.SetProgress(perc, "");
                GlobalVar.LogController.WriteInfo("Status", "ByteTransfered",_ByteTransfered.ToString("0"));
            }            
        }

        /// <summary>
        /// Builds per-download log entries keyed by the count from ReadInfo plus one. Sizes come
        /// from integer division by 1024 at each step, and speeds come from whole elapsed seconds.
        /// </summary>
        public void FileTransferStatistics(System.TimeSpan transferTime, long filesize, string sFileName)
        {
            int Count = GlobalVar.LogController.ReadInfo("DownloadedFiles", "Count", 0);
            Count++;

            double ts = transferTime.TotalMilliseconds;
            if (ts> 0)
            {
                // Convert.ToInt32 rounds to the nearest whole number, so a transfer under half a
                // second gives 0 and nothing is logged.
                int secondsElapsed = Convert.ToInt32(ts / 1000);
                if (secondsElapsed > 0)
                    try
                    {

                        long Byte = filesize;
                        
                        long KByte = 0;
                        // The thresholds are strict. Exactly 1024 bytes leaves KByte at 0 and is
                        // reported as "1024 Byte".
                        if (Byte > 1024)
                            KByte = Byte / 1024;

                        long MByte = 0;
                        if (KByte > 1024)
                            MByte = KByte / 1024;

                        // This is long division assigned to double, so the fraction is lost. For
                        // example, 5 MB in 2 seconds gives MByte 5 and MBPerS 2.
                        long BPerS = Byte / secondsElapsed;
                        double KBPerS = 0;
                        double MBPerS = 0;
                        if (KByte > 0)
                            KBPerS = KByte / secondsElapsed;
                        if (MByte > 0)
                            MBPerS = MByte / secondsElapsed;
                        

                        // For example, 3725 seconds gives 3725 % 60 = 5 s, (3725 / 60) % 60 = 2 m
                        // and 3725 / 3600 = 1 h.
                        int seconds = secondsElapsed % 60;
                        int minutes = (secondsElapsed / 60) % 60;
                        int hours = ((secondsElapsed / 60) / 60);

                        string time = String.Format(hours.ToString() + " h," + minutes.ToString() + " m, " + seconds.ToString() + " s");

                        long GByte = 0;
                        if (MByte > 1024)
                            GByte = MByte / 1024;
                        // The Count suffix gives each download its own File, Size, Speed and Time
                        // keys.
                        GlobalVar.LogController.WriteInfo("Statistics", "File" + Count.ToString(), sFileName);

                        // The unit is the largest one with a nonzero value. Gigabyte sizes are
                        // paired with an MB/s speed.
                        if (GByte > 0)
                        {
                            GlobalVar.LogController.WriteInfo("Statistics", "Size" + Count.ToString(), GByte.ToString("0.00") + " GB");
                            GlobalVar.LogController.WriteInfo("Statistics", "Speed" + Count.ToString(), MBPerS.ToString("0.00") + " MB/s)");
                        }
                        else if (MByte > 0)
                        {
                            GlobalVar.LogController.WriteInfo("Statistics", "Size" + Count.ToString(), MByte.ToString("0.00") + " MB");
                            GlobalVar.LogController.WriteInfo("Statistics", "Speed" + Count.ToString(), MBPerS.ToString("0.00") + " MB/s)");
                        }
                        else
                        {
                            if(KByte > 0)
                                GlobalVar.LogController.WriteInfo("Statistics", "Size" + Count.ToString(), KByte.ToString("0.00") + " KB");
                            else
                                GlobalVar.LogController.WriteInfo("Statistics", "Size" + Count.ToString(), Byte.ToString("0") + " Byte");
                            GlobalVar.LogController.WriteInfo("Statistics", "Speed" + Count.ToString(), KBPerS.ToString("0.00") + " KB/s)");
                        }
                        GlobalVar.LogController.WriteInfo("Statistics", "Time" + Count.ToString(), time);
                    }
                    catch
                    {
                    }
            }
        }

        /// <summary>
        /// Returns the remote size in bytes on success. It returns 0 when the client is not
        /// connected, with downloadError left empty, or on any exception, with downloadError set to
        /// its message.
        /// </summary>
        public long DownloadFile(string remotefile, string destinationFile, ref string downloadError)
        {
            downloadError = "";
            long retValue = 0;
            try
            {
                if (_CFtp.IsConnected)
                {
                    
                    /////////////////////////////////////////////////////////////////
                    //  pubblico lo stato dell'operazione                          //
                    /////////////////////////////////////////////////////////////////                
                    GlobalVar.LogController.SetStatus("D", remotefile + "|" + destinationFile);
                    ///////////////////////////////////////////////////////////////                              
                    var attr = _CFtp.GetAttributes(remotefile);
                    // Must be set before Download starts, because the progress handler divides by
                    // it.
                    _TotalByteToTransfer = attr.Size;
                    // FileMode.Create overwrites any existing destination file.
                    using (var stream = new FileStream(destinationFile, FileMode.Create))
                    {
                    //Download started
                    GlobalVar.LogController.WriteLog("Download started.");
                    //Store starting time of the download session
                    DateTime startTime = DateTime.Now;
                    GlobalVar.LogController.WriteInfo("Status", "TotalByteToTransfer", _TotalByteToTransfer.ToString("0"));
                    // Progress events fire from inside this call, as bytes arrive.
                    _SCP.Download(remotefile, stream);                    
                    //Calculate time elapsed for download session
                    TimeSpan totalElapsedTime = DateTime.Now - startTime;
                    // The elapsed time covers only the SCP transfer and is measured with the wall
                    // clock.
                    FileTransferStatistics(totalElapsedTime, _TotalByteToTransfer, destinationFile);                                
                    //Download finished
                    GlobalVar.LogController.WriteLog("Download finished.");                    
                    stream.Flush();
                    stream.Close();                                     
                    }
                    retValue = attr.Size;
                }
                else
                {
                    //vado ad errore
                    GlobalVar.LogController.WriteLog("Failed to sFtp download file " + remotefile + ": not connected to server");                    
                }
            }
            catch (Renci.SshNet.Common.SftpPermissionDeniedException e)
            {
                // The more specific SSH exception types are caught first. Each handler records the
                // message, logs it and returns 0 in the same way.
                downloadError = e.Message;
                GlobalVar.LogController.WriteLog("Failed to sFtp download file " + remotefile + " : " + e.Message);
                retValue = 0;
            }
            catch (Renci.SshNet.Common.SshConnectionException e)
            {
                downloadError = e.Message;
                GlobalVar.LogController.WriteLog("Failed to sFtp download file " + remotefile + " : " + e.Message);                
                retValue = 0;
            }
            catch (Renci.SshNet.Common.SshException e)
            {
                downloadError = e.Message;
                GlobalVar.LogController.WriteLog("Failed to sFtp download file " + remotefile + " : " + e.Message);                
                retValue = 0;
            }
            catch (Exception e)
            {
                downloadError = e.Message;
                retValue = 0;
                GlobalVar.LogController.WriteLog("Failed to sFtp download file " + remotefile + " : " + e.Message);                
            }

            return retValue;
        }

        private void SessionProgressBar(ulong uploaded)
        {
        }
    }
}
