/*
 * Drives virtual machine power operations, guest shutdown, quiesce-script placement and snapshot
 * creation and removal through a vSphere VimService proxy. Most operations branch on
 * GlobalVar.isVersion4. That path sends the request with the Begin/End asynchronous proxy pair and
 * reports success once the call returns. The other path starts a task, waits for it through
 * WaitForTask, and falls back to the Begin/End pair if that throws. Failures mostly come back
 * through an out or returned error string, and each step is written to GlobalVar.LogController,
 * usually after a SetStatus code that is also handed to WaitForTask. Snapshots get a description
 * with a fixed prefix that RemoveSnapshotsByDescription later matches to delete them, and
 * SendScriptQuiesce and RemoveScriptQuiesce copy into and delete from the guest a pair of
 * pre-freeze and post-thaw scripts.
 */
using System;
using static ZenneTo.GlobalVar;
using System.Web.Services;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.IO;

namespace ZenneTo
{
    static partial class VmwareAccess
    {
        /// <summary>
        /// Powers on the machine whose managed-object id is machineId, passing the host reference
        /// ha-host. It blocks in waitForValues until the task state becomes success or error,
        /// writes a marker line to standard output, and returns true only when that state equals
        /// success. Exceptions from the proxy calls are not caught here and reach the caller.
        /// </summary>
        internal static bool StartVirtualMachine(VimService vimService, int machineId)
        {
            // The numeric id becomes the Value of a VirtualMachine reference, so an id of 42 gives
            // a reference whose Value is "42"; nothing checks that such a machine exists before
            // the request is sent.
            var virtualMachine = new ManagedObjectReference() { type = "VirtualMachine", Value = machineId.ToString() };
            var hostSystem = new ManagedObjectReference() { type = "HostSystem", Value = "ha-host" };
            GlobalVar.LogController.WriteLog("Starting to power on virtual machine with id " + machineId.ToString());

            ManagedObjectReference task = vimService.PowerOnVM_Task(virtualMachine, hostSystem);
            GlobalVar.LogController.WriteLog("Power on request successfully sent");

            // waitForValues watches info.state, info.error and info.progress and is given success
            // and error as the state values that end the wait; the code then reads result[0] as
            // that final state.
            var result = waitForValues(vimService, task, new string[] { "info.state", "info.error", "info.progress" }, new string[] { "state" }, new object[][] { new object[] { TaskInfoState.success, TaskInfoState.error } });
            if (result[0].Equals(TaskInfoState.success))
            {
                // The marker lines on standard output let a process reading this program's output
                // see the outcome; the same comparison is repeated for the return value.
                Console.WriteLine("ESX_OP_ONOK");
            }
            else
            {
                Console.WriteLine("ESX_OP_ONER");
            }
            GlobalVar.LogController.WriteLog("Power on request completed");
            return result[0].Equals(TaskInfoState.success);
        }

        /// <summary>
        /// Power-off counterpart of the id-based StartVirtualMachine: no host argument is needed,
        /// and the completion log entry is written before the marker line rather than after it.
        /// </summary>
        internal static bool StopVirtualMachine(VimService vimService, int machineId)
        {
            var virtualMachine = new ManagedObjectReference() { type = "VirtualMachine", Value = machineId.ToString() };
            GlobalVar.LogController.WriteLog("Starting to power off virtual machine with id " + machineId.ToString());

            ManagedObjectReference task = vimService.PowerOffVM_Task(virtualMachine);
            GlobalVar.LogController.WriteLog("Power off request successfully sent");

            var result = waitForValues(vimService, task, new string[] { "info.state", "info.error", "info.progress" }, new string[] { "state" }, new object[][] { new object[] { TaskInfoState.success, TaskInfoState.error } });
            GlobalVar.LogController.WriteLog("Power off request completed");

            if (result[0].Equals(TaskInfoState.success))
            {
                Console.WriteLine("ESX_OP_OFOK");
                return true;
            }
            else
            {
                Console.WriteLine("ESX_OP_OFER");
                return false;
            }
        }

        /// <summary>
        /// Powers on every reference in VirtualMachines with one PowerOnMultiVM_Task call against
        /// DataCenterMoRef. It returns true on success and false with errRef set otherwise. On the
        /// 4.x path, and on the fallback, true only means EndPowerOnMultiVM_Task returned, which is
        /// when the request was accepted, not when the machines are running.
        /// </summary>
        internal static bool StartVirtualMachine(VimService vimService, ManagedObjectReference[] VirtualMachines, ManagedObjectReference DataCenterMoRef, out string errRef)
        {
            // The VMON code set here is the same code later passed to WaitForTask for this
            // operation.
            GlobalVar.LogController.SetStatus("VMON", "");
            errRef = "";

            // RetrieveServiceContent on the fixed ServiceInstance reference fetches the root
            // service content that WaitForTask needs; this call sits outside every try, so a
            // failure here propagates to the caller.
            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            GlobalVar.LogController.WriteLog("Starting to PowerOn virtual machine ");
            if (GlobalVar.isVersion4)
            {
                #region VirtualCenter 4.x

                try
                {
                    // End blocks until the SOAP reply arrives and returns the task reference,
                    // which is discarded here, so the task's final outcome is never read on this
                    // path.
                    IAsyncResult iar = vimService.BeginPowerOnMultiVM_Task(DataCenterMoRef, VirtualMachines, null, null, null);
                    vimService.EndPowerOnMultiVM_Task(iar);
                    GlobalVar.LogController.WriteLog("PowerOn request successfully sent");
                    return true;

                }
                catch (Exception exc)
                {
                    errRef = exc.Message;
                    GlobalVar.LogController.WriteLog("Exception during PowerOn the Virtual Machine (" + exc.Message + ") (4.x).");
                    return false;
                }
                #endregion
            }
            else
            {
                #region VirtualCenter >= 5
                try
                {
                    var task = vimService.PowerOnMultiVM_Task(DataCenterMoRef, VirtualMachines, null);
                    GlobalVar.LogController.WriteLog("PowerOn request successfully sent");

                    // Only VirtualMachines[0] is handed to WaitForTask; with an empty array the
                    // indexing throws, and the catch below handles that like any other failure.
                    string result = VmwareAccess.WaitForTask(vimService, serviceContent, task, VirtualMachines[0], "VMON");
                    // Any result other than the literal string success is treated as error text
                    // and returned unchanged through errRef.
                    if (result == "success")
                    {
                        GlobalVar.LogController.WriteLog("PowerOn request completed");
                        return true;
                    }
                    else
                    {
                        errRef = result;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from starting or awaiting the task, including one raised
                    // inside WaitForTask after the request was accepted, leads to a second
                    // power-on request through the Begin/End pair. That attempt reports true as
                    // soon as the call returns.
                    GlobalVar.LogController.WriteLog("Exception PowerOn VirtualMachine with progress (" + ex.Message + "). Now trying to poweroff VirtualMachine in a different way ...");

                    try
                    {
                        IAsyncResult iar = vimService.BeginPowerOnMultiVM_Task(DataCenterMoRef, VirtualMachines, null, null, null);
                        vimService.EndPowerOnMultiVM_Task(iar);
                        GlobalVar.LogController.WriteLog("PowerOn request successfully sent");
                        return true;
                    }
                    catch (Exception exc)
                    {
                        errRef = "Exception PowerOn VirtualMachine: " + exc.Message;
                        GlobalVar.LogController.WriteLog(errRef);
                        return false;
                    }

                }
                #endregion
            }
        }

        /// <summary>
        /// Single-machine form of the overload above. VirtualMachine is powered on with hostSystem
        /// as the host argument of PowerOnVM_Task. The same version split, task wait under status
        /// code VMON, and Begin/End fallback apply.
        /// </summary>
        internal static bool StartVirtualMachine(VimService vimService, ManagedObjectReference hostSystem, ManagedObjectReference VirtualMachine, out string errRef)
        {
            GlobalVar.LogController.SetStatus("VMON", "");
            errRef = "";

            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            GlobalVar.LogController.WriteLog("Starting to PowerOn virtual machine ");
            if (GlobalVar.isVersion4)
            {
                #region VirtualCenter 4.x
                try
                {
                    IAsyncResult iar = vimService.BeginPowerOnVM_Task(VirtualMachine, hostSystem, null, null);
                    vimService.EndPowerOnVM_Task(iar);
                    GlobalVar.LogController.WriteLog("PowerOn request successfully sent");
                    return true;
                }
                catch (Exception exc)
                {
                    errRef = exc.Message;
                    GlobalVar.LogController.WriteLog("Exception during PowerOn the Virtual Machine (" + exc.Message + ") (4.x).");
                    return false;
                }
                #endregion
            }
            else
            {
                #region VirtualCenter >= 5
                try
                {
                    // On this path the task reference is kept so its progress and final state can
                    // be followed by WaitForTask.
                    var task = vimService.PowerOnVM_Task(VirtualMachine, hostSystem);
                    GlobalVar.LogController.WriteLog("PowerOn request successfully sent");

                    string result = VmwareAccess.WaitForTask(vimService, serviceContent, task, VirtualMachine, "VMON");
                    if (result == "success")
                    {
                        GlobalVar.LogController.WriteLog("PowerOn request completed");
                        return true;
                    }
                    else
                    {
                        errRef = result;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    GlobalVar.LogController.WriteLog("Exception PowerOn VirtualMachine with progress (" + ex.Message + "). Now trying to poweroff VirtualMachine in a different way ...");

                    try
                    {
                        IAsyncResult iar = vimService.BeginPowerOnVM_Task(VirtualMachine, hostSystem, null, null);
                        vimService.EndPowerOnVM_Task(iar);
                        GlobalVar.LogController.WriteLog("PowerOn request successfully sent");
                        return true;
                    }
                    catch (Exception exc)
                    {
                        errRef = "Exception PowerOn VirtualMachine: " + exc.Message;
                        GlobalVar.LogController.WriteLog(errRef);
                        return false;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Asks the guest tools to shut the guest OS down, then polls the machine's runtime power
        /// state every three seconds until it reads poweredOff. It returns true only when
        /// poweredOff was seen. At the 60-poll limit it returns false with errRef set to "Command
        /// timeout". On an exception it returns the flag's value at that point, with errRef holding
        /// the message.
        /// </summary>
        internal static bool ShutdownGuest(VimService vimService, ServiceContent serviceContent, ManagedObjectReference VirtualMachine, out string errRef)
        {
            //Shutdown with tools 
            errRef = "";
            // Set to true once powerState reads poweredOff; it serves as the loop exit and as the
            // return value.
            bool isPowerOn = false;

            GlobalVar.LogController.SetStatus("VMOFF", "");

            try
            {
                GlobalVar.LogController.WriteLog("Try to do ShutdownGuest ");
                // ShutdownGuest only starts the guest shutdown and returns without waiting for it,
                // which is why the loop below polls.
                vimService.ShutdownGuest(VirtualMachine);

                int countwait = 0;
                while (isPowerOn == false)
                {
                    // The limit is checked before each sleep, so at most 60 polls run 3000 ms
                    // apart: 60 × 3 s = 180 s, the three minutes noted, plus the time each
                    // property read takes.
                    if (countwait >= 60) //Max wait: 3 minutes
                    {
                        errRef = "Command timeout";
                        GlobalVar.LogController.WriteLog("ShutdownGuest: Command timeout");
                        break;
                    }
                    Thread.Sleep(3000);
                    // The runtime property is cast to VirtualMachineRuntimeInfo; an exception from
                    // the read or the cast ends the wait through the outer catch.
                    isPowerOn = ((VirtualMachineRuntimeInfo)VmwareAccess.GetDynamicProperty(vimService, serviceContent, VirtualMachine, "runtime")).powerState == VirtualMachinePowerState.poweredOff;
                    countwait++;
                }

                if (isPowerOn == true)
                {
                    GlobalVar.LogController.WriteLog("ShutdownGuest: Command success");
                }
                return isPowerOn;
            }
            catch (Exception exc)
            {
                errRef = exc.Message;
                return isPowerOn;
            }
        }

        /// <summary>
        /// Powers off VirtualMachine with the same version split as StartVirtualMachine. On 4.x,
        /// the Begin/End call returns true once the request is accepted. Otherwise the task is
        /// awaited under status code VMOFF, and on an exception the request is sent again through
        /// Begin/End. This is a direct power off, unlike ShutdownGuest, which goes through the
        /// guest tools.
        /// </summary>
        internal static bool StopVirtualMachine(VimService vimService, ManagedObjectReference VirtualMachine, out string errRef)
        {
            errRef = "";
            GlobalVar.LogController.SetStatus("VMOFF", "");

            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            GlobalVar.LogController.WriteLog("Starting to PowerOff virtual machine ");
            if (GlobalVar.isVersion4)
            {
                #region VirtualCenter 4.x
                try
                {
                    IAsyncResult iar = vimService.BeginPowerOffVM_Task(VirtualMachine, null, null);
                    vimService.EndPowerOffVM_Task(iar);
                    GlobalVar.LogController.WriteLog("PowerOff request successfully sent");
                    return true;

                }
                catch (Exception exc)
                {
                    errRef = exc.Message;
                    GlobalVar.LogController.WriteLog("Exception PowerOff the Virtual Machine (" + exc.Message + ") (4.x).");
                    return false;
                }
                #endregion
            }
            else
            {
                #region VirtualCenter >= 5
                try
                {
                    var task = vimService.PowerOffVM_Task(VirtualMachine);
                    GlobalVar.LogController.WriteLog("PowerOff request successfully sent");

                    string result = VmwareAccess.WaitForTask(vimService, serviceContent, task, VirtualMachine, "VMOFF");
                    if (result == "success")
                    {
                        GlobalVar.LogController.WriteLog("PowerOff request completed");
                        return true;
                    }
                    else
                    {
                        errRef = result;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    GlobalVar.LogController.WriteLog("Exception PowerOff VirtualMachine with progress (" + ex.Message + "). Now trying to poweroff VirtualMachine in a different way ...");
                    try
                    {
                        // If this fallback returns normally, the method reports true without
                        // waiting for the task and without a completion log entry.
                        IAsyncResult iar = vimService.BeginPowerOffVM_Task(VirtualMachine, null, null);
                        vimService.EndPowerOffVM_Task(iar);

                        return true;
                    }
                    catch (Exception exc)
                    {
                        errRef = "Exception PowerOff VirtualMachine: " + exc.Message;
                        GlobalVar.LogController.WriteLog(errRef);
                        return false;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Deletes the pre-freeze and post-thaw scripts from fixed paths inside the guest, using
        /// the given guest credentials. Each delete has its own empty catch, so a failure on one
        /// script neither stops the other nor is reported. Only failures while fetching service
        /// content or the guest managers come back as the returned message; otherwise an empty
        /// string is returned.
        /// </summary>
        internal static string RemoveScriptQuiesce(VimService vimService, ManagedObjectReference virtualMachine, string vmUsername, string vmPassword)
        {
            string sError = "";
            try
            {
                GlobalVar.LogController.WriteLog("Removing scritp for quiesce snapshot ");
                var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
                var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

                // interactiveSession false requests a non-interactive guest session; the same
                // credential object is used for both deletes.
                NamePasswordAuthentication auth = new NamePasswordAuthentication() { username = vmUsername, password = vmPassword, interactiveSession = false };
                // These two paths must stay equal to the ones SendScriptQuiesce writes, or the
                // uploaded scripts stay in the guest.
                string preScriptLocation = "/usr/sbin/pre-freeze-script";
                string postScriptLocation = "/usr/sbin/post-thaw-script";
                ManagedObjectReference GOM = serviceContent.guestOperationsManager;
                ManagedObjectReference processManager = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, GOM, "processManager");
                // The guest file and process managers are properties of the guest operations
                // manager, so they are read by property path through GetDynamicProperty.
                ManagedObjectReference fileManager = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, GOM, "fileManager");
                try
                {
                    vimService.DeleteFileInGuest(fileManager, virtualMachine, auth, preScriptLocation);
                }
                catch
                {
                }

                try
                {
                    vimService.DeleteFileInGuest(fileManager, virtualMachine, auth, postScriptLocation);
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
            }
            return sError;
        }

        /// <summary>
        /// Copies the local pre-freeze and post-thaw scripts from the UnixScript folder beside the
        /// executable into the guest, and marks each one with chmod 755. The steps run in order:
        /// pre script upload, its chmod, post script upload, then its chmod. Each step runs only
        /// while sErr is still empty, so the first recorded failure skips the rest and its text is
        /// returned. An empty return means every step ran without a recorded error.
        /// </summary>
        internal static string SendScriptQuiesce(VimService vimService, ManagedObjectReference virtualMachine, string vmUsername, string vmPassword)
        {
            GlobalVar.LogController.WriteLog("Sending scritp to vm for quiesce snapshot ");

            string sErr = "";

            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            // This service-content fetch and the two property reads below are outside any try, so
            // their exceptions reach the caller instead of becoming sErr.
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            NamePasswordAuthentication auth = new NamePasswordAuthentication() { username = vmUsername, password = vmPassword, interactiveSession = false };


            ManagedObjectReference GOM = serviceContent.guestOperationsManager;
            ManagedObjectReference processManager = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, GOM, "processManager");
            ManagedObjectReference fileManager = (ManagedObjectReference)GetDynamicProperty(vimService, serviceContent, GOM, "fileManager");

            // One program spec serves both chmod calls; its path and arguments are overwritten
            // before each start, so the initial empty arguments are never sent.
            GuestProgramSpec newProc = new GuestProgramSpec() { programPath = "/usr/bin/chmod", arguments = "" };

            //Prepare Pre-Freeze Script 
            if (System.IO.File.Exists(Constants.directoryExe + "\\UnixScript\\pre-freeze-script") &&
                System.IO.File.Exists(Constants.directoryExe + "\\UnixScript\\post-thaw-script"))
            {
                // PRE Freeze
                string preScriptSource = Constants.directoryExe + "\\UnixScript\\pre-freeze-script";
                // The guest destination is fixed; RemoveScriptQuiesce deletes the same two paths.
                string preScriptLocation = "/usr/sbin/pre-freeze-script";

                System.IO.FileInfo preScriptInfo = new System.IO.FileInfo(preScriptSource);
                // The guest file attributes copy the local file's UTC access and modification
                // times onto the uploaded copy.
                GuestFileAttributes preScriptAttribs = new GuestPosixFileAttributes() { accessTime = preScriptInfo.LastAccessTimeUtc, modificationTime = preScriptInfo.LastWriteTimeUtc };

                GlobalVar.LogController.WriteLog("try to send  " + preScriptLocation);
                string preScriptUrl = "";
                try
                {
                    // InitiateFileTransferToGuest does not move any data. It returns a URL to
                    // which the file must then be sent with HTTP PUT, and the final true lets an
                    // existing guest file be overwritten. The size given must match the bytes
                    // uploaded, hence FileInfo.Length of the same source file.
                    preScriptUrl = vimService.InitiateFileTransferToGuest(fileManager, virtualMachine, auth, preScriptLocation, preScriptAttribs, preScriptInfo.Length, true);
                    // The returned URL can carry * in place of the host name; it is replaced with
                    // the host given on the command line so the client can reach it.
                    preScriptUrl = preScriptUrl.Replace("*", CommandLine.Parameters.Host);
                }
                catch (Exception exc)
                {
                    sErr = "EXCEPT InitiateFileTransferToGuest : " + exc.Message;
                    GlobalVar.LogController.WriteLog(sErr);
                }

                if (sErr == "")
                {
                    using (WebClient Client = new WebClient())
                    {
                        // The first cookie the proxy holds for its service URL is sent with the
                        // PUT, so the upload rides on the existing API session. This line is
                        // outside the inner try, so when no cookie is held the indexing throws and
                        // the exception leaves the method.
                        string cookieHeader = vimService.CookieContainer.GetCookies(new Uri(vimService.Url))[0].ToString();
                        Client.Credentials = new NetworkCredential(CommandLine.Parameters.Username, CommandLine.Parameters.Password);
                        Client.Headers.Add(HttpRequestHeader.Cookie, cookieHeader);
                        try 
	                    {	        
		                    GlobalVar.LogController.WriteLog("try to UploadFile to  " + preScriptUrl);
                            Client.UploadFile(preScriptUrl, "PUT", preScriptSource);
	                    }
	                    catch (WebException exc) 
	                    {
                            // When the server answered with an error status, the body of that
                            // response becomes the error text; without a response, as on a
                            // connection failure, only the exception message is used.
                            if (exc.Response != null)
                            {
                                sErr = "Err PUT " + preScriptUrl + " " + preScriptLocation + " : " + new StreamReader(exc.Response.GetResponseStream()).ReadToEnd();
                                GlobalVar.LogController.WriteLog(sErr);
                            }
                            else
                            {
                                sErr = "Err PUT " + preScriptUrl + " " + preScriptLocation + " : " + exc.Message;
                                GlobalVar.LogController.WriteLog(sErr);
                            }
	                    }
                        catch (Exception exc)
	                    {
                            sErr = "GenErr  PUT " + preScriptUrl + " " + preScriptLocation + " : " + exc.Message;
                            GlobalVar.LogController.WriteLog(sErr);
	                    }
                        Client.Dispose();
                    }
                }
                // chmod 755 makes the script readable and executable by everyone and writable by
                // its owner. StartProgramInGuest returns once the process has started, so a chmod
                // that fails inside the guest is not detected here; only an exception from the
                // call sets sErr.
                if (sErr == "") // Set chmod 
                {
                    newProc.programPath = "/usr/bin/chmod";
                    newProc.arguments = "755 " + preScriptLocation;
                    try
                    {
                        vimService.StartProgramInGuest(processManager, virtualMachine, auth, newProc);
                    }
                    catch
                    {
                        sErr = "Err set chmod to " + preScriptLocation;
                    }
                }

                //Post-Thaw 
                if (sErr == "")
                {
                    string postScriptSource = Constants.directoryExe + "\\UnixScript\\post-thaw-script";
                    string postScriptLocation = "/usr/sbin/post-thaw-script";

                    System.IO.FileInfo psInfo = new System.IO.FileInfo(postScriptSource);
                    GuestFileAttributes psAttribs = new GuestFileAttributes() { accessTime = psInfo.LastAccessTimeUtc, modificationTime = psInfo.LastWriteTimeUtc };
                    GlobalVar.LogController.WriteLog("try to send  " + postScriptLocation);
                    // Unlike the pre-freeze upload, this call and the URL rewrite have no try, so
                    // an exception here propagates to the caller rather than being stored in sErr.
                    string psUrl = vimService.InitiateFileTransferToGuest(fileManager, virtualMachine, auth, postScriptLocation, psAttribs, psInfo.Length, true);                    
                    psUrl = psUrl.Replace("*", CommandLine.Parameters.Host);

                    using (WebClient Client = new WebClient())
                    {
                        string cookieHeader = vimService.CookieContainer.GetCookies(new Uri(vimService.Url))[0].ToString();
                        Client.Credentials = new NetworkCredential(CommandLine.Parameters.Username, CommandLine.Parameters.Password);
                        Client.Headers.Add(HttpRequestHeader.Cookie, cookieHeader); 
                        
                        try
                        {

                            GlobalVar.LogController.WriteLog("try to UploadFile to  " + psUrl);
                            Client.UploadFile(psUrl, "PUT", postScriptSource);
                        }
                        catch (WebException exc)
                        {
                            if (exc.Response != null)
                            {
                                // Same error handling as the pre-freeze upload: the server's
                                // response body when there is one, otherwise the exception
                                // message.
                                sErr = "Err PUT " + psUrl + " " + postScriptLocation + " : " + new StreamReader(exc.Response.GetResponseStream()).ReadToEnd();
                                GlobalVar.LogController.WriteLog(sErr);

                            }
                            else
                            {
                                sErr = "Err PUT " + psUrl + " " + postScriptLocation + " : " + exc.Message;
                                GlobalVar.LogController.WriteLog(sErr);
                            }
                        }
                        catch (Exception exc)
                        {
                            sErr = "GenErr  PUT " + psUrl + " " + postScriptLocation + " : " + exc.Message;
                            GlobalVar.LogController.WriteLog(sErr);
                        }
                        Client.Dispose();
                    }


                    if (sErr == "")
                    {
                        newProc.arguments = "755 " + postScriptLocation;
                        newProc.programPath = "/usr/bin/chmod";
                        try
                        {
                            vimService.StartProgramInGuest(processManager, virtualMachine, auth, newProc);
                        }
                        catch
                        {
                            sErr = "Err set chmod to " + postScriptLocation;
                        }
                    }
                }
            }
            else
            {
                // Both files are required. The message lists each missing path, so with only the
                // post-thaw script missing it ends with a single " : " followed by that path.
                sErr = "Scritp file not found";
                if (!System.IO.File.Exists(Constants.directoryExe + "\\UnixScript\\pre-freeze-script"))
                {
                    sErr = sErr + " : " + Constants.directoryExe + "\\UnixScript\\pre-freeze-script";
                }
                if (!System.IO.File.Exists(Constants.directoryExe + "\\UnixScript\\post-thaw-script"))
                {
                    sErr = sErr + " : " + Constants.directoryExe + "\\UnixScript\\post-thaw-script";
                }
            }

            if (sErr != "")
            {
                GlobalVar.LogController.WriteLog("ERROR: Scripts was not sended");
            }
            else
            {
                GlobalVar.LogController.WriteLog("Scripts successfully sended");
            }

            return sErr;
        }

        /// <summary>
        /// Creates a snapshot with CreateSnapshotEx_Task, choosing a Windows VSS quiesce spec, a
        /// generic guest quiesce spec, or none, based on VmWindows and QuiesceInfo. The task is
        /// awaited under status code CS. It returns the snapshot description on success and an
        /// empty string on any failure, with refErr holding the reason. BackupType appears only in
        /// the log line.
        /// </summary>
        internal static string TakeSnapshotEx(VimService vimService, string virtualMachinename, ManagedObjectReference VirtualMachine, bool VmWindows, string BackupType, string QuiesceInfo, out string refErr, bool VssBootableSystemState = true, bool vssPartialFileSupport = true)
        {
            string snapshotRef = "";
            GlobalVar.LogController.SetStatus("CS", "");
            refErr = "";

            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            // The description is a fixed prefix plus the Utilities.HashMD5 result for the machine
            // name joined with a fixed suffix. RemoveSnapshotsByDescription is later given that
            // prefix, so changing it here would stop new snapshots from being matched for removal.
            string description = "Snapshot taken by Ixlebex Backup ("
                                    + Utilities.HashMD5(virtualMachinename + "Ixlebex Backup") + ")";
            // The description itself is what the method returns as the snapshot reference on
            // success, not the snapshot's managed object id.
            snapshotRef = description;
            // The name carries the local creation time down to the second, in
            // year-month-day-hour-minute-second order, so two snapshots of one machine started
            // within the same second get the same name.
            string snapshotName = "Ixlebex Backup Snapshot " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            // Utilities.QuiescingRequire decides from QuiesceInfo whether to quiesce;
            // Utilities.QuiescingType, used below, turns the same string into the VSS backup type.
            bool quiesce = Utilities.QuiescingRequire(QuiesceInfo);

            if (quiesce)
            {
                GlobalVar.LogController.WriteLog("Taking a snapshotEx(Quiescing " + Utilities.QuiescingType(QuiesceInfo) 
                                                    + ") of the virtual machine [" + BackupType + "] :" + virtualMachinename);
            }
            else
            {
                GlobalVar.LogController.WriteLog("Taking a snapshotEx of the virtual machine [" + BackupType + "] :" + virtualMachinename);
            }

            try
            {
                ManagedObjectReference task;
                if (VmWindows)
                {
                    if (quiesce)
                    {
                        // Each *Specified flag tells the generated proxy to send the value beside
                        // it; a value whose flag is false is left out of the request.
                        VirtualMachineWindowsQuiesceSpec vs = new VirtualMachineWindowsQuiesceSpec()
                        {
                            timeout = 15 ,
                            timeoutSpecified = true,
                            vssBackupContext = "ctx_auto",
                            vssBackupType = Utilities.QuiescingType(QuiesceInfo),
                            vssBackupTypeSpecified = true,
                            vssBootableSystemState = true,
                            vssBootableSystemStateSpecified = true,
                            vssPartialFileSupport = true,
                            vssPartialFileSupportSpecified = true    
                        };

                        // The fourth argument is memory, which is false on every branch, so the
                        // snapshot holds disk state only.
                        task = vimService.CreateSnapshotEx_Task(VirtualMachine, snapshotName, description, false, vs);

                    }
                    else
                    {
                        task = vimService.CreateSnapshotEx_Task(VirtualMachine, snapshotName, description, false, null);
                    }

                }
                else  // UNIX
                {

                    if (quiesce)
                    {
                        // For non-Windows guests only a timeout is set on the generic quiesce
                        // spec; the scripts SendScriptQuiesce places under /usr/sbin are the ones
                        // the guest tools run while quiescing.
                        VirtualMachineGuestQuiesceSpec vs = new VirtualMachineGuestQuiesceSpec(){timeout = 15 ,timeoutSpecified=true};
                        task = vimService.CreateSnapshotEx_Task(VirtualMachine, snapshotName, description, false, vs);
                    }
                    else
                    {
                        task = vimService.CreateSnapshotEx_Task(VirtualMachine, snapshotName, description, false, null);
                    }                    
                }
                GlobalVar.LogController.WriteLog("SnapshotEx created. Now reading result...");

                // WaitForTask returns either the literal success or error text. An empty error
                // text is replaced with a fixed message below, so refErr is never empty on
                // failure.
                string result = VmwareAccess.WaitForTask(vimService, serviceContent, task, VirtualMachine, "CS");

                if (result == "success")
                {
                    GlobalVar.LogController.WriteLog("SnapshotEx created successfully");
                }
                else
                {
                    GlobalVar.LogController.WriteLog("Error creating the SnapshotEx");

                    try
                    {
                        if (result != "")
                        {
                            refErr = result;
                            GlobalVar.LogController.WriteLog("Error details creating the SnapshotEx: " + result);
                        }
                        else
                        {
                            refErr = "Undefined error creating the SnapshotEx";
                            GlobalVar.LogController.WriteLog("Undefined error creating the SnapshotEx");
                        }
                    }
                    catch (Exception exc)
                    {
                        GlobalVar.LogController.WriteLog("Exception reading the SnapshotEx result: " + exc.Message);
                        refErr = exc.Message;
                    }
                    snapshotRef = "";
                }
            }
            catch (Exception exc)
            {
                // Any exception from building or starting the task, or from WaitForTask, ends here
                // with an empty reference, so callers can test the return value for emptiness.
                GlobalVar.LogController.WriteLog("Exception creating the SnapshotEx with progress (" + exc.Message + ").");
                snapshotRef = "";
                refErr = exc.Message;
            }
            return snapshotRef;
        }

        /// <summary>
        /// Creates a snapshot with CreateSnapshot_Task, using plain memory and quiesce flags
        /// instead of a quiesce spec. On success it returns the same prefix-plus-hash description
        /// as TakeSnapshotEx, and an empty string on failure. On 4.x, success only means the
        /// Begin/End call returned, so an error in the running task is not seen. Otherwise the task
        /// is awaited, and if that throws, the request is sent again through Begin/End without
        /// waiting.
        /// </summary>
        internal static string TakeSnapshot(VimService vimService, string virtualMachinename, ManagedObjectReference VirtualMachine, bool memory, string QuiesceInfo, out string refErr)
        {
            GlobalVar.LogController.SetStatus("CS", "");

            string snapshotRef = "";
            refErr = "";
            bool quiesce = Utilities.QuiescingRequire(QuiesceInfo);

            if (quiesce)
            {
                GlobalVar.LogController.WriteLog("Taking a snapshot(quiescing) of the virtual machine " + virtualMachinename);
            }
            else
            {
                GlobalVar.LogController.WriteLog("Taking a snapshot of the virtual machine " + virtualMachinename);
            }

            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            snapshotRef = "Snapshot taken by Ixlebex Backup (" + Utilities.HashMD5(virtualMachinename + "Ixlebex Backup") + ")";
            string snapshotName = "Ixlebex Backup Snapshot " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

            if (GlobalVar.isVersion4)
            {
                #region VirtualCenter 4.x
                try
                {
                    // snapshotRef is sent as the snapshot description, so the returned value and
                    // the stored description are the same string.
                    IAsyncResult iar = vimService.BeginCreateSnapshot_Task(VirtualMachine, snapshotName, snapshotRef, memory, quiesce, null, null);
                    vimService.EndCreateSnapshot_Task(iar);
                }
                catch (Exception exc)
                {
                    refErr = exc.Message;
                    snapshotRef = "";
                    GlobalVar.LogController.WriteLog("Exception creating the snapshot (" + exc.Message + "). Snapshot cannot be created (4.x).");
                }
                #endregion
            }
            else
            {  //VirtualCenter >= 5
                try
                {
                    ManagedObjectReference task = vimService.CreateSnapshot_Task(VirtualMachine, snapshotName, snapshotRef, memory, quiesce);


                    GlobalVar.LogController.WriteLog("Snapshot created. Now reading result...");

                    string result = VmwareAccess.WaitForTask(vimService, serviceContent, task, VirtualMachine, "CS");

                    if (result == "success")
                    {
                        GlobalVar.LogController.WriteLog("Snapshot created successfully");

                    }
                    else
                    {
                        GlobalVar.LogController.WriteLog("Error creating the snapshot");

                        try
                        {
                            if (result != "")
                            {
                                refErr = result;
                                GlobalVar.LogController.WriteLog("Error details creating the snapshot: " + result);
                            }
                            else
                            {
                                refErr = "Undefined error creating the snapshot";
                                GlobalVar.LogController.WriteLog("Undefined error creating the snapshot");
                            }
                        }
                        catch (Exception exc)
                        {
                            GlobalVar.LogController.WriteLog("Exception reading the snapshot result: " + exc.Message);
                            refErr = exc.Message;
                        }
                        snapshotRef = "";
                    }
                }
                catch (Exception exc)
                {
                    GlobalVar.LogController.WriteLog("Exception creating the snapshot with progress (" + exc.Message + "). Now trying to create the snasphot in a different way ...");
                    try
                    {
                        IAsyncResult iar = vimService.BeginCreateSnapshot_Task(VirtualMachine, snapshotName, snapshotRef, memory, quiesce, null, null);
                        vimService.EndCreateSnapshot_Task(iar);
                    }
                    catch (Exception exc2)
                    {
                        refErr = exc2.Message;
                        snapshotRef = "";
                        GlobalVar.LogController.WriteLog("Exception creating the snapshot (" + exc2.Message + "). Snapshot cannot be created.");
                    }
                }
            }
            return snapshotRef;
        }

        /// <summary>
        /// Walks a snapshot tree depth first, handling each node's children before the node itself,
        /// and removes every snapshot whose description contains partialdescription, ignoring case.
        /// Errors do not stop the walk. sErroRef keeps the last error seen, whether from a child
        /// call or from this level, and later successes do not clear it.
        /// </summary>
        internal static void RemoveSnapshotTree(VimService vimService, ManagedObjectReference VirtualMachine, string partialdescription, VirtualMachineSnapshotTree[] subSnapshotsTree, out string sErroRef)
        {
            sErroRef = "";

            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            // Fetched once per call, including each recursive call, for use by WaitForTask.
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            foreach (VirtualMachineSnapshotTree subSnapshot in subSnapshotsTree)
            {
                // childSnapshotList is null for a leaf, which ends the recursion on that branch.
                if (subSnapshot.childSnapshotList != null)
                {
                    string sSubErr;
                    RemoveSnapshotTree(vimService, VirtualMachine, partialdescription, subSnapshot.childSnapshotList, out sSubErr);
                    if (sSubErr != "")
                    {
                        sErroRef = sSubErr;
                    }
                }
                string sDescription = subSnapshot.description;
                string snapshotId = "";
                // A case-insensitive substring test: with partialdescription "abc", a description
                // "Xabc-1" matches, "ABC" matches, and "ab" does not.
                if (subSnapshot.description.IndexOf(partialdescription, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    try
                    {
                        snapshotId = subSnapshot.snapshot.Value;
                        // The DS status carries the managed object id of the snapshot being
                        // removed.
                        GlobalVar.LogController.SetStatus("DS", snapshotId);
                        GlobalVar.LogController.WriteLog("Removing snapshot " + snapshotId + " (" + sDescription + ") ");
                        if (GlobalVar.isVersion4)
                        {
                            #region VirtualCenter 4.x
                            GlobalVar.LogController.WriteLog("Waiting for removing snapshot task (V.4)");
                            // The arguments are removeChildren true, consolidate true, and false
                            // for the flag that says whether consolidate is sent, so consolidate
                            // is left out of this request. Because removeChildren is true, any
                            // child that did not match is deleted along with a matching parent.
                            IAsyncResult iar = vimService.BeginRemoveSnapshot_Task(subSnapshot.snapshot, true, true, false, null, null);
                            vimService.EndRemoveSnapshot_Task(iar);
                            #endregion
                        }
                        else
                        {
                            #region VirtualCenter >= 5
                            try
                            {
                                // Here the consolidate flag is marked as sent, asking the server
                                // to consolidate disks after the removal; the task is then awaited
                                // under status code DS.
                                var task = vimService.RemoveSnapshot_Task(subSnapshot.snapshot, true, true, true);
                                GlobalVar.LogController.WriteLog("Waiting for removing snapshot task ");

                                string result = VmwareAccess.WaitForTask(vimService, serviceContent, task, VirtualMachine,"DS");

                                if (result == "success")
                                {
                                    GlobalVar.LogController.WriteLog("Snapshot " + snapshotId + " (" + sDescription + ")  removed correctly");
                                }
                                else
                                {
                                    GlobalVar.LogController.WriteLog("Error removing the snapshot");

                                    try
                                    {
                                        if (result != "")
                                        {
                                            sErroRef = result;
                                            GlobalVar.LogController.WriteLog("Error details removing the snapshot: " + result);
                                            // Failures are written both to the log and as an error
                                            // record with code CNRSNAP.
                                            GlobalVar.LogController.WriteError("CNRSNAP", "Error details removing the snapshot: " + result, "");
                                        }
                                        else
                                        {
                                            sErroRef = "Undefined error removing the snapshot";
                                            GlobalVar.LogController.WriteError("CNRSNAP", "Error details removing the snapshot: " + result, "");
                                            GlobalVar.LogController.WriteLog("Error details removing the snapshot: " + result);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        sErroRef = exc.Message;
                                        GlobalVar.LogController.WriteError("CNRSNAP", "Error details removing the snapshot: " + sErroRef, "");
                                        GlobalVar.LogController.WriteLog("Error details removing the snapshot: " + result);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // After an exception from starting or awaiting the task, the
                                // removal is retried through Begin/End without consolidate. If the
                                // retry succeeds, sErroRef still holds the first exception's
                                // message.
                                sErroRef = exc.Message;
                                GlobalVar.LogController.WriteLog("Exception removing snapshot (with progress) " + snapshotId + " (" + sDescription + ")  :" + exc.Message);
                                try
                                {
                                    GlobalVar.LogController.WriteLog("Trying removing snapshot without progress (like V.4)");
                                    IAsyncResult iar = vimService.BeginRemoveSnapshot_Task(subSnapshot.snapshot, true, true, false, null, null);
                                    vimService.EndRemoveSnapshot_Task(iar);
                                    GlobalVar.LogController.WriteLog("Snapshot " + snapshotId + " (" + sDescription + ")  removed correctly");
                                }
                                catch (Exception exc2)
                                {
                                    sErroRef = "Exception removing snapshot  " + snapshotId + " (" + sDescription + ")  :" + exc2.Message;
                                    GlobalVar.LogController.WriteError("CNRSNAP", sErroRef, "");
                                    GlobalVar.LogController.WriteLog(sErroRef);
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception exc)
                    {
                        // This outer catch covers the 4.x call and any exception that escapes the
                        // inner handling, and records it under a different error code, 001CRS.
                        GlobalVar.LogController.WriteLog("Exception removing snapshot " + snapshotId + " (" + sDescription + ") " + exc.Message);
                        GlobalVar.LogController.WriteError("001CRS", "Error removing virtual machine snapshot " + snapshotId + " (" + sDescription + "): " + exc.Message, "");
                        sErroRef = exc.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the machine's root snapshot list and passes it to RemoveSnapshotTree, which
        /// removes every snapshot whose description contains partialdescription. The proxy timeout
        /// is raised for the removals and afterwards set to 60000 ms, which replaces whatever value
        /// it held before the call.
        /// </summary>
        internal static void RemoveSnapshotsByDescription(VimService vimService, ManagedObjectReference VirtualMachine, string partialdescription, out string sErroRef)
        {
            sErroRef = "";
            // 3600000 ms is one hour, so a single SOAP call during removal or consolidation may
            // run up to an hour before the proxy gives up.
            vimService.Timeout = 3600000;
            GlobalVar.LogController.WriteLog("Removing snapshot creating with description " + partialdescription);
           
            var serviceInstance = new ManagedObjectReference() { type = "ServiceInstance", Value = "ServiceInstance" };
            var serviceContent = vimService.RetrieveServiceContent(serviceInstance);

            VirtualMachineSnapshotTree[] subSnapshotsTree = (VirtualMachineSnapshotTree[])VmwareAccess.GetDynamicProperty(vimService, serviceContent, VirtualMachine, "snapshot.rootSnapshotList");
            // A machine without snapshots yields null here; nothing is removed and sErroRef stays
            // empty.
            if (subSnapshotsTree != null)
            {
                RemoveSnapshotTree(vimService, VirtualMachine, partialdescription, subSnapshotsTree, out sErroRef);
            }
            vimService.Timeout = 60000;
        }

        /// <summary>
        /// Removes every snapshot whose description contains the prefix that TakeSnapshot and
        /// TakeSnapshotEx write. It then has the server refresh the machine's storage information,
        /// reads the snapshot property again, and returns it so the caller sees what remains.
        /// Removal errors come back through sErroRef; the refresh and the re-read have no exception
        /// handling of their own.
        /// </summary>
        internal static VirtualMachineSnapshotInfo RemoveIxlebexBackupSnapshots(VimService vimService, ServiceContent serviceContent, ManagedObjectReference VirtualMachine, out string sErroRef)
        {
            sErroRef = "";
            GlobalVar.LogController.WriteLog("Remove Ixlebex Backup Snapshot");
            RemoveSnapshotsByDescription(vimService, VirtualMachine, "Snapshot taken by Ixlebex Backup", out sErroRef);

            // Refreshing storage information updates the machine's storage usage figures after the
            // removals and any consolidation.
            vimService.RefreshStorageInfo(VirtualMachine);
            return (VirtualMachineSnapshotInfo)VmwareAccess.GetDynamicProperty(vimService, serviceContent, VirtualMachine, "snapshot");
        }
    }
}
