/*
 * Backs up every virtual machine listed on the command line from a VMware host, using changed
 * block tracking so that later runs fetch only the disk areas that changed. The method connects to
 * the host's web service and picks the VDDK DLL that matches the host version. It then loads that
 * DLL and checks that the destination can be written to. For each machine it works out the set and
 * backup number from the ini files of earlier runs and checks the first full backup. It then takes
 * a snapshot, writes the changed areas of each disk to a .cha file and calls DownloadDisks through
 * the loaded DLL. Afterwards it removes the snapshot and either records the backup or restores the
 * folder it had moved aside. All steps share GlobalVar.LogController for results,
 * CommandLine.Parameters for settings and AbortManager.ShouldAbortNow for cancellation, which is
 * checked between the main steps.
 */
using System;
using static ZenneTo.GlobalVar;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services.Protocols;

namespace ZenneTo
{
    internal partial class VMWVddk5
    {

        /// <summary>
        /// Runs one whole backup job and returns nothing: every outcome goes to
        /// GlobalVar.LogController as trace text (WriteLog), coded errors (WriteError, such as
        /// CONFAIL, VDLLNL or CBTNE) and per-machine results (WriteInfo "VM" with "OK" or "ER").
        /// Any exception that escapes the inner handlers reaches the outer catch and is logged as
        /// EXPERR instead of going to the caller.
        /// </summary>
        internal static void Backups()
        {
            // InitializeRun is called before anything is logged or connected in this method.
            InitializeRun();

            // Error text uses the rule that an empty string means success. This one variable is
            // filled in turn by the impersonation call, the write test, the renaming of old
            // folders, the quiesce script, the snapshot call and snapshot removal. It is cleared
            // again at the start of each machine.
            string network_error = "";

            string snapshotname = "";
            // Set to false at the start of each machine and made true only near the end, when no
            // step set ErrorInConnection and no abort was requested. Its value decides whether the
            // bklist.ibi records are written or the moved-aside folder is put back.
            bool IxlebexVDDKBackup;

            // These start at zero and are replaced by the host version that GlobalVar holds after
            // connecting; CheckVDDKDllVersion then takes them by ref and may change them before
            // the DLL is picked.
            Int32 majorV = 0;
            Int32 minorV = 0;
            Int32 releaseV = 0;

            GlobalVar.LogController.WriteLog("Starting connect and backup operation V5");
            try
            {
                String vimUrl = @"https://" + CommandLine.Parameters.Host + "/sdk";

                String host = CommandLine.Parameters.Host;
                String username = CommandLine.Parameters.Username;
                String password = CommandLine.Parameters.Password;

                GlobalVar.LogController.WriteLog("VMware URL is \"" + vimUrl + "\" and username \"" + username + "\"");
                GlobalVar.LogController.SetStatus("C", "");

                GlobalVar.LogController.WriteLog("Connecting to VMware's web service");
                // Connect fills connectionCookie and errConn through out parameters; only errConn
                // is examined afterwards.
                string connectionCookie;
                string errConn = "";
                var service = VmwareAccess.Connect(vimUrl, username, password, out connectionCookie, out errConn, false);

                // A non-empty errConn is the only failure test used here. On failure the method
                // logs CONFAIL and ends, and the Disconnect call further down is skipped because
                // it sits in the else branch.
                if (errConn != "")
                {
                    GlobalVar.LogController.WriteLog("Error during connecting to Host");
                    GlobalVar.LogController.WriteError("CONFAIL", errConn);
                }
                else
                {
                    GlobalVar.LogController.WriteLog("Connected!");
                    // The version parts are read from GlobalVar only after a successful connect.
                    majorV = GlobalVar.ESXiMajorVersion;
                    minorV = GlobalVar.ESXiMinorVersion;
                    releaseV = GlobalVar.ESXiReleaseVersion;

                    Utilities.CheckVDDKDllVersion(ref majorV, ref minorV, ref releaseV);
                    // The three parts are joined as text and then parsed, so 7, 0 and 3 become
                    // "703" and then 703. The number is only used in the log line below.
                    int VDDKver = Int32.Parse(majorV.ToString() + minorV.ToString() + releaseV.ToString());

                    // GetVDDKDllName returns the full path of the DLL for the chosen version. Its
                    // folder is needed separately so that the DLLs it depends on can be found in
                    // the same folder.
                    string DllPath = Utilities.GetVDDKDllName(majorV, minorV, releaseV);
                    string DllDirPath = Path.GetDirectoryName(DllPath);
                    GlobalVar.LogController.WriteLog("VDDK DLL will be loaded with " + VDDKver + " version in " + DllPath);
                    GlobalVar.LogController.WriteLog("Set directory for DLL : " + DllDirPath);
                    // The file's version resource is read here and reported as DllVersion in the
                    // Status section.
                    FileVersionInfo myFVI = FileVersionInfo.GetVersionInfo(DllPath);
                    GlobalVar.LogController.WriteInfo("Status", "DllVersion", myFVI.FileVersion);

                    GlobalVar.LogController.WriteLog("Set directory for DLL : " + DllDirPath);
                    // Setdll turns true only when SetDllDirectory returns without throwing. Its
                    // Boolean result is not examined, and loading the DLL is attempted only after
                    // this step.
                    bool Setdll = false;
                    try
                    {
                        // SetDllDirectory adds this folder to the Windows DLL search path, so that
                        // LoadLibrary of the VDDK DLL can resolve the other DLLs that sit beside
                        // it.
                        SetDllDirectory(DllDirPath);
                        Setdll = true;
                    }
                    catch (Exception eSetDLL)
                    {
                        GlobalVar.LogController.WriteLog("ERROR: SetDllDirectory (" + DllDirPath + ") : " + eSetDLL.Message);
                        GlobalVar.LogController.WriteError("VDLLNE", "ERROR: SetDllDirectory ");
                    }

                    if (Setdll)
                    {
                        // libPtr stays IntPtr.Zero when the file is missing, when LoadLibrary
                        // throws or when LoadLibrary returns null. Zero is the one test used below
                        // to decide whether any machine is backed up.
                        IntPtr libPtr = IntPtr.Zero;
                        if (File.Exists(DllPath))
                        {
                            GlobalVar.LogController.WriteLog("Dll (" + DllPath + ") Exist!");
                            try
                            {
                                // LoadLibrary returns a module handle or zero; a zero return does
                                // not throw, so that case is handled by the check further down and
                                // not by this catch.
                                libPtr = LoadLibrary(DllPath);
                            }
                            catch (Exception e)
                            {
                                libPtr = IntPtr.Zero;
                                GlobalVar.LogController.WriteLog("ERROR: LoadLibrary (" + DllPath + ") : " + e.Message);
                                GlobalVar.LogController.WriteError("VDLLNL", "ERROR: LoadLibrary (" + DllPath + ") : " + e.Message);
                            }
                        }
                        else
                        {
                            // A missing DLL is reported as VDLLNE and libPtr stays zero, so the
                            // block below skips all machines.
                            GlobalVar.LogController.WriteError("VDLLNE", DllPath + " not exist!");
                            GlobalVar.LogController.WriteLog("ERROR: " + DllPath + " not exist!");
                        }

                        if (libPtr == IntPtr.Zero)
                        {
                            // The Win32 error is reported only when the log result is not already
                            // Failure, for example when none of the WriteError calls above has
                            // run, so the same load failure is not reported twice.
                            if (GlobalVar.LogController._getResult != Log.ProgramResult.Failure)
                            {
                                // Marshal.GetLastWin32Error gives the error code saved by the last
                                // platform call made with SetLastError. Win32Exception turns that
                                // code into the system's message text.
                                string errvddk5 = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                                GlobalVar.LogController.WriteError("VDLLNL", Marshal.GetLastWin32Error() + " :" + errvddk5);
                                GlobalVar.LogController.WriteLog("ERROR: LoadLibrary (" + DllPath + " not loaded ) : " + Marshal.GetLastWin32Error() + " :" + errvddk5);
                            }
                        }
                        else
                        {
                            // The machine list comes straight from the command line. It is counted
                            // and listed in the log before any work starts, and the same list is
                            // walked by the backup loop below.
                            List<GlobalVar.VirtualMachineParameterInfo> virtualMachineList = CommandLine.Parameters.VirtualMachineParameterInfoList;
                            int vmCount = virtualMachineList.Count;

                            GlobalVar.LogController.WriteLog("There are " + vmCount.ToString() + " virtual machines to back up.");

                            int vmNumber = 1;
                            foreach (var listedMachine in virtualMachineList)
                            {
                                GlobalVar.LogController.WriteLog(vmNumber.ToString() + " : " + listedMachine.getName);
                                vmNumber++;
                            }


                            // This is a reference to the fixed ServiceInstance object, the root of
                            // the vSphere API. The ServiceContent it returns is passed to every
                            // GetDynamicProperty and GetDescendantMoRef call below and also gives
                            // the host version through about.version.
                            ManagedObjectReference serviceInstanceRef = new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" };
                            ServiceContent servContent = service.RetrieveServiceContent(serviceInstanceRef);

                            //******************************************************************************
                            //Start backups
                            //******************************************************************************
                            string destPath = CommandLine.Parameters.DestinationPath;
                            // A trailing separator is added when it is missing, so "D:\Backups"
                            // becomes "D:\Backups\" before the write test.
                            if (!destPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                destPath += Path.DirectorySeparatorChar;

                            // isUNCPath stays false throughout this method and is passed as is to
                            // each IniFile opened on the bklist.ibi and SetsList.ibi files.
                            bool isUNCPath = false;

                            // Sets up impersonation for the destination with the IMP and NET
                            // credentials. The returned object is disposed after the machine loop.
                            // The error text it returns is replaced by the write test on the next
                            // line, so only that test decides whether backups go ahead.
                            Impersonation userImpersonation = MyNetworkUtility.getNetworkImpersonationRights(destPath, CommandLine.Parameters.IMPUsername, CommandLine.Parameters.IMPPassword, CommandLine.Parameters.NETUsername, CommandLine.Parameters.NETPassword, out network_error);

                            // TryToWritePath returns an empty string when the destination can be
                            // written to. Any other text skips every machine and is reported as
                            // UNWRPATH.
                            network_error = Utilities.TryToWritePath(destPath);

                            if (network_error == "")
                            {
                                // The version string reported by the host is passed to
                                // Utilities.getESXIVersion before the first machine is processed.
                                Utilities.getESXIVersion(servContent.about.version);

                                // contaBackup only numbers the progress messages ("Backing up
                                // virtual machine 2/5"); it does not affect folder numbers.
                                int contaBackup = 1;
                                foreach (var machineInfo in virtualMachineList)
                                {

                                    GlobalVar.LogController.WriteLog("Backing up virtual machine " + contaBackup.ToString() + "/" + vmCount.ToString() + ": " + machineInfo.getName);
                                    contaBackup++;
                                    // The per-machine flags and the error text are reset here so
                                    // that a failure on one machine does not carry over to the
                                    // next.
                                    IxlebexVDDKBackup = false;
                                    bool ErrorInConnection = false;
                                    network_error = "";

                                    string pathOldBackup = "";
                                    int backup_number = 1;
                                    string backupPath = "";
                                    // With more than one backup set the folder layout is
                                    // dest\VM\SETnnn\nnn. With one set or none it is dest\VM\nnn.
                                    bool setSet = CommandLine.Parameters.BackupSets > 1;


                                    GlobalVar.LogController.WriteStatusInfo("VMName", machineInfo.getName);
                                    // The quiescing choice is reported in the status here and is
                                    // evaluated again by QuiescingRequire when disks.ibi is
                                    // written and when the snapshot is taken.
                                    if (Utilities.QuiescingRequire(machineInfo.quiesce))
                                    {
                                        GlobalVar.LogController.WriteStatusInfo("Quiescing", "Yes");
                                    }
                                    else
                                    {
                                        GlobalVar.LogController.WriteStatusInfo("Quiescing", "No");
                                    }



                                    //******************************************************************************
                                    //Mod 2.2.2.3 Call QueryChangedDiskAreas to get the range of change of each disk 
                                    //Create the backup folder.
                                    //******************************************************************************

                                    backupPath = CommandLine.Parameters.DestinationPath;
                                    if (!backupPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                        backupPath += Path.DirectorySeparatorChar;
                                    // With destination "D:\Backups\" and machine "web1" this gives
                                    // "D:\Backups\web1\". vmbackupPath keeps this machine-level
                                    // folder while backupPath is extended below.
                                    backupPath = backupPath + machineInfo.getName + Path.DirectorySeparatorChar;
                                    IniFile iniHelp;
                                    string vmbackupPath = backupPath;
                                    int set_number = 1;
                                    // Rotation across sets. Example: SetsList.ibi has LAST NUMBER
                                    // "002", BackupSets is 3, SET002\bklist.ibi has LAST NUMBER
                                    // "005" and BackupNumber is 5. The backup number becomes 6,
                                    // which is over 5, so it wraps to 1 and the set moves to 3.
                                    // Had the last set been 3, it would go back to set 1.
                                    if (setSet)
                                    {
                                        GlobalVar.LogController.WriteLog("Using UNICODE function ");
                                        IniFile iniSets = new IniFile(vmbackupPath + "SetsList.ibi", isUNCPath);
                                        // The code treats an empty value as "no set recorded yet",
                                        // in which case set 1 and backup 1 are used.
                                        string lastSet = iniSets.IniReadValue("LAST", "NUMBER");
                                        if (lastSet != "")
                                        {
                                            GlobalVar.LogController.WriteLog("Check last set of backup");
                                            if (Int32.TryParse(lastSet, out set_number))
                                            {
                                                // If the recorded set is larger than the current
                                                // BackupSets, for example because the setting was
                                                // lowered, the run starts again at set 1, backup 1.
                                                if (set_number <= CommandLine.Parameters.BackupSets)
                                                {


                                                    GlobalVar.LogController.WriteLog("Check last backup info from ");
                                                    // The "000" format pads to three digits, so set 2
                                                    // gives the folder "SET002".
                                                    string BackupHelpFile = backupPath + "SET" + set_number.ToString("000") + Path.DirectorySeparatorChar;
                                                    GlobalVar.LogController.WriteLog("Check last backup info from: " + BackupHelpFile + "bklist.ibi");
                                                    iniHelp = new IniFile(BackupHelpFile + "bklist.ibi", isUNCPath);
                                                    // The last backup number is read from the bklist.ibi
                                                    // of the last set itself, not from the machine
                                                    // folder.
                                                    if (Int32.TryParse(iniHelp.IniReadValue("LAST", "NUMBER"), out backup_number))
                                                    {
                                                        backup_number++;
                                                        if (backup_number > CommandLine.Parameters.BackupNumber)
                                                        {
                                                            backup_number = 1;
                                                            // The set advances only while a higher set still
                                                            // fits within BackupSets; otherwise rotation returns
                                                            // to the first set.
                                                            if (set_number + 1 <= CommandLine.Parameters.BackupSets)
                                                            {
                                                                set_number++;
                                                                GlobalVar.LogController.WriteLog("Change backup set: " + set_number.ToString());
                                                            }
                                                            else
                                                            {
                                                                set_number = 1;
                                                                GlobalVar.LogController.WriteLog("Restart from first backup set ");
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    GlobalVar.LogController.WriteLog("Restart from first backup set ");
                                                    set_number = 1;
                                                    backup_number = 1;
                                                }
                                            }
                                            else
                                            {
                                                GlobalVar.LogController.WriteLog("Restart from first backup set ");
                                            }


                                        }
                                        else
                                        {
                                            GlobalVar.LogController.WriteLog("Start from first backup set ");
                                        }
                                        // The set number chosen is reported as SetNumber in the
                                        // Status section with three digits.
                                        GlobalVar.LogController.WriteInfo("Status", "SetNumber", set_number.ToString("000"));

                                        // Backup number 1 means a set starts over. The existing
                                        // folder of that set is moved aside by RenamePathOldBackup
                                        // so that it can be deleted after a good run or restored
                                        // after a failed one.
                                        if (backup_number == 1)
                                        {
                                            GlobalVar.LogController.WriteLog("Checking if the previous set is to be backed up");
                                            // An empty return means nothing was renamed. Any error
                                            // is placed in network_error, which is tested before
                                            // the backup folder is created.
                                            pathOldBackup = Utilities.RenamePathOldBackup(vmbackupPath + "SET" + set_number.ToString("000"), out network_error, machineInfo.getName);
                                            if (pathOldBackup != "")
                                            {
                                                GlobalVar.LogController.WriteLog("Renamed previous backup set folder " + pathOldBackup);
                                            }
                                        }
                                        // From here on, backupPath points inside the chosen set
                                        // folder, for example "D:\Backups\web1\SET003\".
                                        backupPath = vmbackupPath + "SET" + set_number.ToString("000") + Path.DirectorySeparatorChar;
                                    }
                                    else
                                    {
                                        // Without sets, bklist.ibi lives in the machine folder.
                                        // Its LAST NUMBER and the application version of the last
                                        // backup decide the next number.
                                        iniHelp = new IniFile(backupPath + "bklist.ibi", isUNCPath);
                                        GlobalVar.LogController.WriteLog("Check last backup info");
                                        string HelpValue = iniHelp.IniReadValue("LAST", "NUMBER");
                                        string appVersionLastBackup = iniHelp.IniReadValue("BACKUP", "VERSION");


                                        // When no earlier version is recorded, the run starts at
                                        // backup 1. When a version exists but NUMBER is empty,
                                        // backup_number keeps its starting value of 1.
                                        if (appVersionLastBackup == "")
                                        {
                                            backup_number = 1;
                                        }
                                        else if (HelpValue != "")
                                        {
                                            string appVersions = appVersionLastBackup.Replace(".", "");
                                            int appVersionLast = 0;
                                            if (int.TryParse(appVersions, out appVersionLast))
                                            {
                                                GlobalVar.LogController.WriteLog("Last backup app version is " + appVersionLast.ToString());
                                                if (appVersionLast >= 2133)
                                                {
                                                    //Make another backup

                                                    try
                                                    {
                                                        // Convert.ToInt32("004") gives 4, so the next backup
                                                        // is 5. Going past BackupNumber wraps to 1, and
                                                        // non-numeric text throws, which the catch turns
                                                        // into 1.
                                                        backup_number = (Convert.ToInt32(HelpValue) + 1);
                                                        if (backup_number > CommandLine.Parameters.BackupNumber)
                                                        {
                                                            backup_number = 1;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        backup_number = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    GlobalVar.LogController.WriteLog("Last backup app version is " + appVersionLast.ToString() + " Backup need to restart from first ");
                                                    backup_number = 1;
                                                }
                                            }
                                        }
                                    }

                                    // Opens bklist.ibi in the final folder (the set folder or the
                                    // machine folder) so that the success records at the end are
                                    // written where the next run reads them.
                                    iniHelp = new IniFile(backupPath + "bklist.ibi", isUNCPath);

                                    // BackupNumber and BackupType are reported in the Status
                                    // section before the machine is contacted.
                                    GlobalVar.LogController.WriteInfo("Status", "BackupNumber", backup_number.ToString("000"));
                                    GlobalVar.LogController.WriteInfo("Status", "BackupType", "CBT " + CommandLine.Parameters.BackupType);



                                    //*****************************************************
                                    //Modded V2114 Check if first backup is complete and consistent
                                    //*****************************************************

                                    if (backup_number > 1)
                                    {
                                        // Incremental and differential backups depend on folder
                                        // 001. For each disk listed in 001\disks.ibi, the size of
                                        // its .ibd file must equal the TotalByte value in its .cha
                                        // file. Example: Count is 2 with keys 2000 and 2001,
                                        // 2001.cha says TotalByte 1048576 but 2001.ibd is 524288
                                        // bytes, so the check fails and the run restarts as backup
                                        // 1.
                                        GlobalVar.LogController.WriteLog("Checking first full backup data consistency of " + machineInfo.getName);
                                        bool IncompleteFirstBackup = false;
                                        // backupPath already ends with a separator here, so this
                                        // gives, for example, "D:\Backups\web1\001" or
                                        // "...\SET002\001".
                                        string FirstBackupPath = backupPath + "001";

                                        IniFile iniHelpFB = new IniFile(FirstBackupPath + "\\disks.ibi", isUNCPath);
                                        Int32 numberBackDisks = 0;
                                        // A Count that is missing or not numeric counts as a
                                        // damaged first backup.
                                        if (Int32.TryParse(iniHelpFB.IniReadValue("Disks", "Count"), out numberBackDisks))
                                        {
                                            for (int i = 1; i <= numberBackDisks; i++)
                                            {
                                                // Disk sections are named by their position with
                                                // three digits ("001", "002"), matching how
                                                // disks.ibi is written further down.
                                                string diskKey = iniHelpFB.IniReadValue(i.ToString("000"), "Key");
                                                if (diskKey != "")
                                                {
                                                    IniFile iniHelpFBC = new IniFile(FirstBackupPath + "\\" + diskKey + ".cha", isUNCPath);
                                                    Int64 diskChaSize = 0;
                                                    if (Int64.TryParse(iniHelpFBC.IniReadValue("Change", "TotalByte"), out diskChaSize))
                                                    {
                                                        // A missing .ibd file gives -1, so it never matches
                                                        // a TotalByte that was summed from extent lengths.
                                                        long fileibdSize = File.Exists(FirstBackupPath + "\\" + diskKey + ".ibd") ? new System.IO.FileInfo(FirstBackupPath + "\\" + diskKey + ".ibd").Length : -1;
                                                        if (fileibdSize != diskChaSize)
                                                        {
                                                            GlobalVar.LogController.WriteLog("The size of disk " + diskKey + " does not match! " + fileibdSize + "<>" + diskChaSize);
                                                            IncompleteFirstBackup = true;
                                                            break;

                                                        }
                                                    }
                                                    else
                                                    {
                                                        GlobalVar.LogController.WriteLog("Disk " + diskKey + " configuration file is corrupt!");
                                                        IncompleteFirstBackup = true;
                                                        break;

                                                    }
                                                }
                                                else
                                                {
                                                    GlobalVar.LogController.WriteLog("Disks configuration file is corrupt!");
                                                    IncompleteFirstBackup = true;
                                                    break;

                                                }
                                            }
                                        }
                                        else
                                        {
                                            GlobalVar.LogController.WriteLog("Virtual Machine " + machineInfo.getName + " backup configuration file is corrupt!");

                                            IncompleteFirstBackup = true;
                                        }

                                        if (IncompleteFirstBackup)
                                        {
                                            GlobalVar.LogController.WriteLog("The first full backup is corrupted, restart the full backup ..");


                                            // Only the number is reset. The folder 001 that
                                            // already exists is then handled by the same
                                            // move-aside logic as any folder that is reused.
                                            backup_number = 1;
                                        }
                                    }



                                    // Cleared for each machine so that snapshot removal at the end
                                    // acts only on a snapshot taken for this machine.
                                    snapshotname = "";
                                    // The number is added with three digits and no trailing
                                    // separator, so "...\web1\" with 3 gives "...\web1\003". Files
                                    // inside are later joined with "\\".
                                    backupPath = backupPath + backup_number.ToString("000");
                                    GlobalVar.LogController.WriteLog("Backing up virtual machine " + machineInfo.getName + " to " + backupPath);

                                    // Without sets, only the numbered folder being reused is moved
                                    // aside. With sets this was done for the whole set folder when
                                    // backup 1 was chosen.
                                    if (!setSet)
                                    {
                                        GlobalVar.LogController.WriteLog("Checking if the previous backup number is to be backed up");
                                        pathOldBackup = Utilities.RenamePathOldBackup(backupPath, out network_error, machineInfo.getName);
                                        if (pathOldBackup != "")
                                        {
                                            GlobalVar.LogController.WriteLog("Renamed previous backup folder " + pathOldBackup);
                                        }
                                    }

                                    // A failed rename skips the machine. The else branch marks it
                                    // failed without deleting or restoring anything, since
                                    // pathOldBackup is cleared there.
                                    if (network_error == "")
                                    {
                                        GlobalVar.LogController.WriteLog("Control Destination folder" + backupPath);
                                        if (!Directory.Exists(backupPath))
                                        {
                                            Directory.CreateDirectory(backupPath);
                                        }
                                        // The folder is checked again after CreateDirectory, and
                                        // CRFOLD is reported if it is still not there.
                                        if (!Directory.Exists(backupPath))
                                        {
                                            GlobalVar.LogController.WriteError("CRFOLD", "Destination folder" + backupPath + " doesn't exists and cannot be created!");
                                            GlobalVar.LogController.WriteLog("Destination folder" + backupPath + " doesn't exists and cannot be created!");
                                        }
                                        else
                                        {
                                            GlobalVar.LogController.WriteLog("Finding virtual machine");
                                            // The machine name goes into bklist.ibi before the
                                            // machine is looked up, so it is written even if a
                                            // later step fails.
                                            iniHelp.IniWriteValue("VMINFO", "Name", machineInfo.getName);
                                            // The machine is found by datacenter, datastore and
                                            // name. A null result leads to VMNTF and no snapshot
                                            // is taken.
                                            ManagedObjectReference vmRef = VmwareAccess.getVirtualMachineFormDataStore(service, machineInfo.getDataCenter, machineInfo.getDataStore, machineInfo.getName);

                                            if (vmRef != null)
                                            {
                                                GlobalVar.LogController.WriteLog("Control if virtual machine has snapshot");

                                                // The snapshot property is null when the machine has
                                                // no snapshots.
                                                var snapShot = (VirtualMachineSnapshotInfo)VmwareAccess.GetDynamicProperty(service, servContent, vmRef, "snapshot");

                                                if (snapShot != null)
                                                {
                                                    // When snapshots exist, RemoveIxlebexBackupSnapshots
                                                    // is called and returns the snapshot info that is
                                                    // left. The backup goes on only if that result is
                                                    // null; otherwise VMHASN is reported.
                                                    snapShot = VmwareAccess.RemoveIxlebexBackupSnapshots(service, servContent, vmRef, out network_error);
                                                }

                                                if (snapShot == null)
                                                {
                                                    GlobalVar.LogController.WriteLog("Control if virtual machine supporting changeTrackingBlock");
                                                    // Both conditions are needed for
                                                    // QueryChangedDiskAreas: the machine must support
                                                    // change tracking (else CBTNS) and have it enabled
                                                    // in its config (else CBTNE).
                                                    if (((VirtualMachineCapability)VmwareAccess.GetDynamicProperty(service, servContent, vmRef, "capability")).changeTrackingSupported)
                                                    {
                                                        GlobalVar.LogController.WriteLog("Control if virtual machine has changeTrackingBlock enabled");
                                                        // VConfigInfo is the live configuration read before
                                                        // the snapshot. It supplies the list of disks below,
                                                        // while changeIds are taken from the snapshot's own
                                                        // configuration.
                                                        var VConfigInfo = (VirtualMachineConfigInfo)VmwareAccess.GetDynamicProperty(service, servContent, vmRef, "config");
                                                        if (VConfigInfo.changeTrackingEnabled)
                                                        {
                                                            GlobalVar.LogController.WriteLog("Saving configuration of  Virtual Machine " + machineInfo.getName);
                                                            // The configuration, minus excluded disks, goes to
                                                            // configuration.ibi in the backup folder. If that
                                                            // returns false, no snapshot is taken and the
                                                            // machine ends up as "ER" because IxlebexVDDKBackup
                                                            // stays false.
                                                            if (SaveVMConfiguration(servContent, VConfigInfo, backupPath + "\\configuration.ibi", machineInfo.getExcludedDisks, false))
                                                            {

                                                                var VmSum = (VirtualMachineSummary)VmwareAccess.GetDynamicProperty(service, servContent, vmRef, "summary");


                                                                GlobalVar.LogController.WriteLog("Taking a SNAPSHOT now (configuration files)...");


                                                                // With quiescing and guest credentials, the order
                                                                // is: remove any leftover script, send the quiesce
                                                                // script, take the snapshot, then remove the script
                                                                // again. If sending the script fails, no snapshot is
                                                                // taken and that error is reported as CMDFTSN below.
                                                                if (Utilities.QuiescingRequire(machineInfo.quiesce) && machineInfo.getVmUsername != "")
                                                                {
                                                                    VmwareAccess.RemoveScriptQuiesce(service, vmRef, machineInfo.getVmUsername, machineInfo.getVmPassword);
                                                                    network_error = VmwareAccess.SendScriptQuiesce(service, vmRef, machineInfo.getVmUsername, machineInfo.getVmPassword);
                                                                    if (network_error == "")
                                                                    {
                                                                        snapshotname = VmwareAccess.TakeSnapshot(service, machineInfo.getName, vmRef, false, machineInfo.quiesce, out network_error);
                                                                        VmwareAccess.RemoveScriptQuiesce(service, vmRef, machineInfo.getVmUsername, machineInfo.getVmPassword);
                                                                    }

                                                                }
                                                                else
                                                                {
                                                                    // Without a guest username the snapshot is still
                                                                    // requested with the machine's quiesce setting, but
                                                                    // no script is sent.
                                                                    snapshotname = VmwareAccess.TakeSnapshot(service, machineInfo.getName, vmRef, false, machineInfo.quiesce, out network_error);
                                                                }





                                                                // Any error from the script or the snapshot ends the
                                                                // work for this machine. Cleanup below still runs if
                                                                // a snapshot name was returned.
                                                                if (network_error != "")
                                                                {
                                                                    GlobalVar.LogController.WriteLog("Snapshot error");
                                                                    GlobalVar.LogController.WriteError("CMDFTSN", network_error, machineInfo.getName);
                                                                }
                                                                else
                                                                {
                                                                    GlobalVar.LogController.WriteLog("Snapshot successfully taken " + snapshotname);

                                                                    // Storage information is refreshed after the
                                                                    // snapshot, before the snapshot and disk data are
                                                                    // read again.
                                                                    service.RefreshStorageInfo(vmRef);
                                                                    GlobalVar.LogController.WriteLog("Refresh virtual machine info ");

                                                                    // An abort here skips all disk work.
                                                                    // IxlebexVDDKBackup stays false, and the snapshot is
                                                                    // still removed below.
                                                                    if (!AbortManager.ShouldAbortNow)
                                                                    {
                                                                        GlobalVar.LogController.WriteLog("Finding datacenter ");
                                                                        ManagedObjectReference dcRef =
                                                                           VmwareAccess.GetDescendantMoRef(service, servContent, null, "Datacenter", machineInfo.getDataCenter);

                                                                        snapShot = null;
                                                                        VirtualMachineConfigInfo snapshotConfigInfo = null;
                                                                        GlobalVar.LogController.WriteLog("Finding SnasphotInfo ");
                                                                        // The snapshot property is read again so that
                                                                        // currentSnapshot refers to the snapshot just taken.
                                                                        // That reference is passed to QueryChangedDiskAreas
                                                                        // and to DownloadDisks.
                                                                        snapShot = (VirtualMachineSnapshotInfo)VmwareAccess.GetDynamicProperty(service, servContent, vmRef, "snapshot");
                                                                        if (snapShot == null)
                                                                        {
                                                                            GlobalVar.LogController.WriteLog("Warning virtualMachineSnapshotInfo is null ");
                                                                        }
                                                                        else
                                                                        {

                                                                            GlobalVar.LogController.WriteLog("Finding SnasphotConfigInfo ");
                                                                            if (snapShot.currentSnapshot != null)
                                                                            {
                                                                                snapshotConfigInfo = (VirtualMachineConfigInfo)VmwareAccess.GetDynamicProperty(service, servContent, snapShot.currentSnapshot, "config");
                                                                            }
                                                                            else
                                                                            {

                                                                                // Fallback when currentSnapshot is null: only the
                                                                                // root level of the snapshot tree is searched. The
                                                                                // first tree whose description contains snapshotname
                                                                                // (ignoring case) becomes currentSnapshot, and its
                                                                                // config is used.
                                                                                GlobalVar.LogController.WriteLog("Warning currentSnapshot is null, vm has " + snapShot.rootSnapshotList.Count().ToString() + " snapshots");
                                                                                foreach (VirtualMachineSnapshotTree snapshotTree in snapShot.rootSnapshotList)
                                                                                {
                                                                                    if (snapshotTree.description.IndexOf(snapshotname, StringComparison.OrdinalIgnoreCase) != -1)
                                                                                    {
                                                                                        GlobalVar.LogController.WriteLog("Found Ixlebex Backup snapshot info ");
                                                                                        snapShot.currentSnapshot = snapshotTree.snapshot;
                                                                                        snapshotConfigInfo = (VirtualMachineConfigInfo)VmwareAccess.GetDynamicProperty(service, servContent,
                                                                                      snapshotTree.snapshot, "config"); break;

                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        // snapshotConfigInfo holds the disk backings as they
                                                                        // are in the snapshot, with their changeIds. Without
                                                                        // it, every disk is skipped and the machine is
                                                                        // marked as failed with CBTNE.
                                                                        if (snapshotConfigInfo != null)
                                                                        {

                                                                            string ChangeID = "";
                                                                            string datastorename = "";
                                                                            string capacity = "";
                                                                            // disks.ibi gets [Disks] with VMName, Quiescing and
                                                                            // Count, plus one section per disk ("001", ...) with
                                                                            // Key, Name and Path. The consistency check at the
                                                                            // start reads these same keys.
                                                                            IniFile ini_help2 = new IniFile(backupPath + "\\disks.ibi", false);
                                                                            ini_help2.IniWriteValue("Disks", "VMName", machineInfo.getName);
                                                                            if (Utilities.QuiescingRequire(machineInfo.quiesce))
                                                                            {
                                                                                ini_help2.IniWriteValue("Disks", "Quiescing", "Yes");
                                                                            }
                                                                            else
                                                                            {
                                                                                ini_help2.IniWriteValue("Disks", "Quiescing", "No");
                                                                            }

                                                                            int helpDisksCount = 0;
                                                                            GlobalVar.LogController.WriteLog("Finding Disks to bakcup");
                                                                            // Disks are taken from the live configuration and
                                                                            // matched by key against the snapshot configuration
                                                                            // below.
                                                                            foreach (var device in VConfigInfo.hardware.device)
                                                                            {

                                                                                // An abort stops the preparation of further disks;
                                                                                // the ones already written stay in disks.ibi.
                                                                                if (AbortManager.ShouldAbortNow)
                                                                                {
                                                                                    GlobalVar.LogController.WriteAbortedByUser();
                                                                                    break;
                                                                                }
                                                                                else if (device is VirtualDisk)
                                                                                {
                                                                                    VirtualDisk virtualDisk = (VirtualDisk)device;
                                                                                    GlobalVar.LogController.WriteLog("Found " + virtualDisk.key.ToString() + " Disk (ID)");

                                                                                    // Excluded disks are matched by key as text, for
                                                                                    // example "2001". A match gets no disks.ibi entry
                                                                                    // and no .cha file.
                                                                                    var disk_excluded = machineInfo.getExcludedDisks.Find(x => x.getId.Equals(virtualDisk.key.ToString()));
                                                                                    if (disk_excluded == null)
                                                                                    {
                                                                                        // "*" is the changeId value that makes
                                                                                        // QueryChangedDiskAreas return every area in use,
                                                                                        // meaning a full backup. It is replaced by an
                                                                                        // earlier changeId only when one is found below.
                                                                                        datastorename = "*";
                                                                                        ChangeID = "";
                                                                                        var vdiskfileBacking = (VirtualDeviceFileBackingInfo)virtualDisk.backing;
                                                                                        string fileName = getDiskFileName(vdiskfileBacking);
                                                                                        capacity = virtualDisk.capacityInKB.ToString();



                                                                                        // The web service timeout is in milliseconds, so
                                                                                        // this allows 8 minutes per call for the long
                                                                                        // queries that follow.
                                                                                        service.Timeout = 480000;

                                                                                        // A backing file like "[ds1] web1/web1_1.vmdk" gives
                                                                                        // "web1_1.vmdk" and then "web1_1". The name is
                                                                                        // stored in disks.ibi and used in error messages.
                                                                                        string DiskName = fileName.Substring(fileName.LastIndexOf('/') + 1);
                                                                                        DiskName = DiskName.Substring(0, DiskName.LastIndexOf('.'));
                                                                                        helpDisksCount++;

                                                                                        // Count is rewritten after each disk, so it always
                                                                                        // equals the number of sections written so far.
                                                                                        ini_help2.IniWriteValue("Disks", "Count", helpDisksCount.ToString());
                                                                                        ini_help2.IniWriteValue(helpDisksCount.ToString("000"), "Key", virtualDisk.key.ToString());
                                                                                        ini_help2.IniWriteValue(helpDisksCount.ToString("000"), "Name", DiskName);
                                                                                        ini_help2.IniWriteValue(helpDisksCount.ToString("000"), "Path", vdiskfileBacking.fileName);

                                                                                        GlobalVar.LogController.WriteLog("Prepare change file for  " + DiskName + "(" + virtualDisk.key + ") disk (" + capacity + "KB)");

                                                                                        // The change file is named after the disk key, for
                                                                                        // example "2000.cha", and is created inside the
                                                                                        // backup folder.
                                                                                        string file = virtualDisk.key.ToString() + ".cha";
                                                                                        try
                                                                                        {
                                                                                            if (File.Exists(file)) { File.Delete(file); }
                                                                                            IniFile ini_file = new IniFile(backupPath + "\\" + file, false);

                                                                                            // The same disk is found in the snapshot config by
                                                                                            // key. Its changeId is read from whichever of the
                                                                                            // four handled backing types applies. Any other
                                                                                            // backing type leaves ChangeID empty, which is
                                                                                            // reported as CBTNE.
                                                                                            foreach (var device2 in snapshotConfigInfo.hardware.device)
                                                                                            {
                                                                                                if (device2 is VirtualDisk && device2.key == virtualDisk.key)
                                                                                                {
                                                                                                    // The datastore summary of the matched disk is
                                                                                                    // fetched only to log its file system type.
                                                                                                    var summary = (DatastoreSummary)VmwareAccess.GetDynamicProperty(service, servContent, (((device2 as VirtualDisk).backing as VirtualDeviceFileBackingInfo).datastore), "summary"); GlobalVar.LogController.WriteLog(virtualDisk.key.ToString() + " has datastore with file system volume type " + summary.type);
                                                                                                    if (device2 as VirtualDisk != null && (device2 as VirtualDisk).backing as VirtualDiskRawDiskMappingVer1BackingInfo != null)
                                                                                                    {
                                                                                                        ChangeID = ((device2 as VirtualDisk).backing as VirtualDiskRawDiskMappingVer1BackingInfo).changeId;
                                                                                                        break;
                                                                                                    }
                                                                                                    else if (device2 as VirtualDisk != null && (device2 as VirtualDisk).backing as VirtualDiskSeSparseBackingInfo != null)
                                                                                                    {
                                                                                                        ChangeID = ((device2 as VirtualDisk).backing as VirtualDiskSeSparseBackingInfo).changeId;
                                                                                                        break;
                                                                                                    }
                                                                                                    else if (device2 as VirtualDisk != null && (device2 as VirtualDisk).backing as VirtualDiskFlatVer2BackingInfo != null)
                                                                                                    {
                                                                                                        ChangeID = ((device2 as VirtualDisk).backing as VirtualDiskFlatVer2BackingInfo).changeId;
                                                                                                        break;
                                                                                                    }
                                                                                                    else if (device2 as VirtualDisk != null && (device2 as VirtualDisk).backing as VirtualDiskSparseVer2BackingInfo != null)
                                                                                                    {
                                                                                                        ChangeID = ((device2 as VirtualDisk).backing as VirtualDiskSparseVer2BackingInfo).changeId;
                                                                                                        break;
                                                                                                    }
                                                                                                }
                                                                                            }

                                                                                            // The snapshot's changeId is saved in the .cha file
                                                                                            // so that a later run can use it as its starting
                                                                                            // point.
                                                                                            if (ChangeID != "" && ChangeID != null)
                                                                                            {
                                                                                                ini_file.IniWriteValue("Change", "ChangeID", ChangeID);

                                                                                                //*************************************************
                                                                                                //Get helpChangeID from the last backup if there's any
                                                                                                //*************************************************
                                                                                                if (backup_number > 1 && CommandLine.Parameters.BackupType != "F")
                                                                                                {
                                                                                                    string helpbackupPath = "";

                                                                                                    if (CommandLine.Parameters.BackupType == "I")
                                                                                                    {
                                                                                                        // The trailing separator is removed and the last
                                                                                                        // three characters, the number, are replaced. So
                                                                                                        // "...\web1\004" becomes "...\web1\003" for "I" and
                                                                                                        // "...\web1\001" for "D".
                                                                                                        helpbackupPath = backupPath.TrimEnd('\\');
                                                                                                        helpbackupPath = helpbackupPath.Substring(0, helpbackupPath.Length - 3) + (backup_number - 1).ToString("000");
                                                                                                    }
                                                                                                    else if (CommandLine.Parameters.BackupType == "D")
                                                                                                    {
                                                                                                        helpbackupPath = backupPath.TrimEnd('\\');
                                                                                                        helpbackupPath = helpbackupPath.Substring(0, helpbackupPath.Length - 3) + "001";
                                                                                                    }


                                                                                                    // If the earlier .cha file is missing or has no
                                                                                                    // ChangeID, the query stays at "*" and the whole
                                                                                                    // in-use area of the disk is listed.
                                                                                                    if (File.Exists(helpbackupPath + "\\" + file))
                                                                                                    {
                                                                                                        IniFile ini_helpf = new IniFile(helpbackupPath + "\\" + file, false);

                                                                                                        var HelpChangeID = ini_helpf.IniReadValue("Change", "ChangeID");
                                                                                                        if (HelpChangeID != "")
                                                                                                        {
                                                                                                            datastorename = HelpChangeID;
                                                                                                        }
                                                                                                    }
                                                                                                }

                                                                                                // Each QueryChangedDiskAreas call covers
                                                                                                // diskInfo.length bytes from offsetStart. The offset
                                                                                                // moves forward by that length until it reaches the
                                                                                                // disk capacity or a call returns length 0. Example:
                                                                                                // for a 10 GiB disk, a first reply covering 4 GiB
                                                                                                // moves the offset to 4294967296 for the next call.
                                                                                                bool changeAreaFinished = false;
                                                                                                Int32 numberOfRecords = 0;
                                                                                                long disksBackupedSize = 0;
                                                                                                long offsetStart = 0;
                                                                                                long lendiskSize = virtualDisk.capacityInBytes;
                                                                                                GlobalVar.LogController.WriteLog("Try to do QueryChangedDiskAreas of the disk " + virtualDisk.key.ToString() + " (size " + lendiskSize.ToString() + ")  to obtain the modified sectors to download " );


                                                                                                do
                                                                                                {
                                                                                                    if (lendiskSize > offsetStart)
                                                                                                    {
                                                                                                        DiskChangeInfo diskInfo;
                                                                                                        try
                                                                                                        {
                                                                                                            GlobalVar.LogController.WriteLog("Calling QueryChangedDiskAreas from start offset: " + offsetStart.ToString());
                                                                                                            if (snapShot != null)
                                                                                                            {
                                                                                                                // The query compares the disk in this snapshot
                                                                                                                // against the changeId held in datastorename.
                                                                                                                diskInfo = service.QueryChangedDiskAreas(vmRef, snapShot.currentSnapshot, virtualDisk.key, offsetStart, datastorename);
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                diskInfo = service.QueryChangedDiskAreas(vmRef, null, virtualDisk.key, offsetStart, datastorename);
                                                                                                            }

                                                                                                            if (diskInfo.length > 0)
                                                                                                            {
                                                                                                                GlobalVar.LogController.WriteLog("QueryChangedDiskAreas returns length : " + diskInfo.length.ToString());
                                                                                                                offsetStart = offsetStart + diskInfo.length;
                                                                                                                GlobalVar.LogController.WriteLog("QueryChangedDiskAreas next offsett : " + offsetStart.ToString());

                                                                                                                if (diskInfo.changedArea != null)
                                                                                                                {
                                                                                                                    foreach (var extent in diskInfo.changedArea)
                                                                                                                    {
                                                                                                                        // Records are numbered from 1 in sections "1", "2",
                                                                                                                        // and so on. Start is the byte offset and Stop holds
                                                                                                                        // the extent's length, not its end. An extent at
                                                                                                                        // 65536 of length 131072 gives [1] Start=65536,
                                                                                                                        // Stop=131072.
                                                                                                                        numberOfRecords++;
                                                                                                                        ini_file.IniWriteValue(numberOfRecords.ToString(), "Start", extent.start.ToString());
                                                                                                                        ini_file.IniWriteValue(numberOfRecords.ToString(), "Stop", extent.length.ToString());
                                                                                                                        GlobalVar.LogController.SetLastWrite();
                                                                                                                        // The sum of extent lengths becomes TotalByte, which
                                                                                                                        // the next run compares with the size of the .ibd
                                                                                                                        // file.
                                                                                                                        disksBackupedSize += extent.length;
                                                                                                                    }

                                                                                                                    // An abort leaves the do-while loop through break;
                                                                                                                    // the totals collected so far are still written
                                                                                                                    // after the loop.
                                                                                                                    if (AbortManager.ShouldAbortNow)
                                                                                                                    {
                                                                                                                        GlobalVar.LogController.WriteAbortedByUser();
                                                                                                                        break;
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                GlobalVar.LogController.WriteLog("QueryChangedDiskAreas returns 0 records  ");
                                                                                                                changeAreaFinished = true;
                                                                                                            }
                                                                                                        }
                                                                                                        catch (Exception ex)
                                                                                                        {
                                                                                                            // A failed query marks the machine as failed and
                                                                                                            // leaves the loop. Total and TotalByte are still
                                                                                                            // written with what was collected so far.
                                                                                                            GlobalVar.LogController.WriteError("QRYCBT", "Error during querying CBT: " + ex.Message, machineInfo.getName + ":" + DiskName);
                                                                                                            GlobalVar.LogController.WriteLog("Error during querying CBT: " + ex.Message);
                                                                                                            diskInfo = null;
                                                                                                            ErrorInConnection = true;
                                                                                                            break;
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        GlobalVar.LogController.WriteLog("End of disk ");
                                                                                                        changeAreaFinished = true;
                                                                                                    }
                                                                                                } while (changeAreaFinished != true);
                                                                                                // Total and TotalByte are written after the loop
                                                                                                // however it ended. The download step and the next
                                                                                                // run's consistency check both depend on these keys.
                                                                                                ini_file.IniWriteValue("Change", "Total", numberOfRecords.ToString());
                                                                                                ini_file.IniWriteValue("Change", "TotalByte", disksBackupedSize.ToString());

                                                                                                // Zero changed bytes is not treated as an error; the
                                                                                                // download step still runs for this disk.
                                                                                                if (disksBackupedSize == 0)
                                                                                                {
                                                                                                    GlobalVar.LogController.WriteLog("There is no difference from previous backup!");
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // A disk without a changeId in the snapshot stops
                                                                                                // the whole machine, because ErrorInConnection
                                                                                                // blocks the download.
                                                                                                ErrorInConnection = true;
                                                                                                GlobalVar.LogController.WriteLog("ERROR: The selected disk (" + virtualDisk.key + ")  does not have enabled Change block tracking! ");
                                                                                                GlobalVar.LogController.WriteError("CBTNE", "The selected disk does not have the \"Changed Block Tracking\" (CBT) enabled", machineInfo.getName + ":" + DiskName);
                                                                                            }

                                                                                        }
                                                                                        catch (Exception exex)
                                                                                        {
                                                                                            ErrorInConnection = true;
                                                                                            GlobalVar.LogController.WriteLog("ERROR: " + exex.Message);
                                                                                            GlobalVar.LogController.WriteError("EXPERR", "ERROR: " + exex.Message);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        GlobalVar.LogController.WriteLog("Esclude disk " + virtualDisk.key + " from backup");
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // With no snapshot configuration, no .cha files are
                                                                            // produced, so the download is skipped and the
                                                                            // machine is marked as failed.
                                                                            ErrorInConnection = true;
                                                                            GlobalVar.LogController.WriteLog("ERROR: virtualMachineSnapshotConfigInfo is null ");
                                                                            GlobalVar.LogController.WriteError("CBTNE", "VirtualMachineSnapshotConfigInfo is null ", machineInfo.getName);
                                                                        }

                                                                        // DownloadDisks runs only when no disk step set
                                                                        // ErrorInConnection. It works from the .cha and
                                                                        // disks.ibi files just written into backupPath.
                                                                        if (!ErrorInConnection)
                                                                        {

                                                                            GlobalVar.LogController.WriteLog("Call DownloadDisk VDDKdll function.. ");

                                                                            // The handle can be zero here because it is released
                                                                            // after each machine's download. The same DLL path
                                                                            // is loaded again after a two-second pause.
                                                                            if (libPtr == IntPtr.Zero)
                                                                            {
                                                                                GlobalVar.LogController.WriteLog("Load library");
                                                                                Thread.Sleep(2000);
                                                                                libPtr = LoadLibrary(DllPath);
                                                                            }

                                                                            if (libPtr != IntPtr.Zero)
                                                                            {

                                                                                // The VM is passed as "moref=" plus its object id
                                                                                // (for example "moref=vm-42"), together with the
                                                                                // snapshot's object id, the backup folder with a
                                                                                // trailing "\\", the DLL path and config, the log
                                                                                // path, the SSL thumbprint and the port. A false
                                                                                // result counts as an error only when no abort was
                                                                                // requested.
                                                                                if (!DownloadDisks(host, username, password, backupPath + "\\",
                                                                                                    "moref=" + vmRef.Value, snapShot.currentSnapshot.Value,
                                                                                                    CommandLine.Parameters.VDDKDllPath, CommandLine.Parameters.VDDKDllConfigFile,
                                                                                                    GlobalVar.LogController._getPath, GlobalVar.sslThumbPrint, CommandLine.Parameters.VDDKPort))
                                                                                {
                                                                                    if (!AbortManager.ShouldAbortNow)
                                                                                    {
                                                                                        ErrorInConnection = true;
                                                                                        GlobalVar.LogController.WriteLog("ERROR during disks download ");
                                                                                        GlobalVar.LogController.WriteError("VDREDS", "Error during disks download  ");
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    GlobalVar.LogController.WriteLog("End DownloadDisks VDDKdll function");
                                                                                }

                                                                                // The DLL is released after each machine's download
                                                                                // and zeroed, which is why the next machine loads it
                                                                                // again above.
                                                                                FreeLibrary(libPtr);
                                                                                libPtr = IntPtr.Zero;
                                                                            }
                                                                            else
                                                                            {
                                                                                GlobalVar.LogController.WriteLog("ERROR loading IxlebexVDDK5 library ");
                                                                                GlobalVar.LogController.WriteError("VDLLNL", "ERROR loading IxlebexVDDK5 library  ");

                                                                            }
                                                                        }

                                                                        // With an abort pending, IxlebexVDDKBackup stays
                                                                        // false, so the machine is handled like a failure:
                                                                        // no records are written and any moved-aside folder
                                                                        // is restored.
                                                                        if (!AbortManager.ShouldAbortNow)
                                                                        {
                                                                            IxlebexVDDKBackup = !ErrorInConnection;
                                                                        }
                                                                    }
                                                                }

                                                                // The snapshot is removed whenever a name was
                                                                // returned, whether or not the disks were
                                                                // downloaded. ControlResumeConnection takes the
                                                                // service by ref and may replace it, so the machine
                                                                // is looked up again before
                                                                // RemoveSnapshotsByDescription.
                                                                if (snapshotname != "")
                                                                {
                                                                    VmwareAccess.ControlResumeConnection(ref service);
                                                                    vmRef = VmwareAccess.getVirtualMachineFormDataStore(service, machineInfo.getDataCenter, machineInfo.getDataStore, machineInfo.getName);
                                                                    if (vmRef != null) { VmwareAccess.RemoveSnapshotsByDescription(service, vmRef, snapshotname, out network_error); }
                                                                }

                                                                if (AbortManager.ShouldAbortNow)
                                                                {
                                                                    GlobalVar.LogController.WriteAbortedByUser();
                                                                }
                                                                // This is logged for every machine that reached the
                                                                // configuration save, whether it succeeded or not.
                                                                GlobalVar.LogController.WriteLog("Virtual machine backup finished (" + backupPath + ")");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            GlobalVar.LogController.WriteError("CBTNE", "Change Block tracking not enabled ", machineInfo.getName);
                                                            GlobalVar.LogController.WriteLog("Change Block tracking not enabled ");
                                                        }



                                                    }
                                                    else
                                                    {
                                                        GlobalVar.LogController.WriteError("CBTNS", "Change Block tracking not supported", machineInfo.getName);
                                                        GlobalVar.LogController.WriteLog("Change Block tracking not supported ");
                                                    }

                                                }
                                                else
                                                {
                                                    GlobalVar.LogController.WriteError("VMHASN", "The Virtual machine has snapshot(s)", machineInfo.getName);
                                                    GlobalVar.LogController.WriteLog("The Virtual machine has snapshot(s) ");
                                                }

                                            }
                                            else
                                            {
                                                GlobalVar.LogController.WriteError("VMNTF", "Virtual machine \"" + machineInfo.getName + "\" was not found, please check its name.", machineInfo.getName);
                                                GlobalVar.LogController.WriteLog("Virtual machine \"" + machineInfo.getName + "\" was not found, please check its name.");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        pathOldBackup = "";
                                        IxlebexVDDKBackup = false;
                                    }

                                    // On success bklist.ibi gains a LISTA entry stamped as
                                    // yyyyMMddHHmmss, and LAST NUMBER, TYPE and VERSION are
                                    // updated. VERSION is what the next run without sets compares
                                    // against 2133.
                                    if (IxlebexVDDKBackup)
                                    {
                                        iniHelp.IniWriteValue("LISTA", backup_number.ToString("000"), DateTime.Now.ToString("yyyyMMddHHmmss"));
                                        iniHelp.IniWriteValue("LAST", "NUMBER", backup_number.ToString("000"));

                                        iniHelp.IniWriteValue("BACKUP", "TYPE", CommandLine.Parameters.BackupType);
                                        iniHelp.IniWriteValue("BACKUP", "VERSION", Constants.ApplicationVersion);

                                        GlobalVar.LogController.WriteInfo("VM", machineInfo.getName, "OK");

                                        // SetsList.ibi is updated only after a good backup, so a
                                        // failed run leaves the set rotation where it was.
                                        if (setSet)
                                        {
                                            IniFile iniSetsList = new IniFile(vmbackupPath + "SetsList.ibi", isUNCPath);
                                            iniSetsList.IniWriteValue("LISTA", set_number.ToString("000"), DateTime.Now.ToString("yyyyMMddHHmmss"));
                                            iniSetsList.IniWriteValue("LAST", "NUMBER", set_number.ToString("000"));
                                        }

                                        // The folder moved aside at the start is deleted only now
                                        // that the new backup has been recorded.
                                        if (pathOldBackup != "")
                                        {
                                            GlobalVar.LogController.WriteLog("Deleting old backup folder " + pathOldBackup);
                                            Utilities.DeleteOldPathBackup(pathOldBackup);
                                        }

                                    }
                                    else
                                    {
                                        // On failure, if a folder was moved aside, the partly
                                        // written folder is deleted and the old one is renamed
                                        // back. Without a moved folder, the partial data stays in
                                        // place.
                                        if (pathOldBackup != "")
                                        {
                                            GlobalVar.LogController.WriteLog("Deleting backup folder " + backupPath);
                                            Utilities.DeleteOldPathBackup(backupPath);
                                            GlobalVar.LogController.WriteLog("Renaming old backup folder " + backupPath);
                                            Utilities.RestorePathOldBackup(pathOldBackup);
                                        }

                                        // The machine is reported as "ER" in the VM section; the
                                        // loop then moves on to the next machine unless an abort
                                        // was requested.
                                        GlobalVar.LogController.WriteInfo("VM", machineInfo.getName, "ER");
                                    }



                                    // An abort ends the loop after the current machine has been
                                    // cleaned up; the remaining machines are not started.
                                    if (AbortManager.ShouldAbortNow) // Abort Backup
                                    {
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                GlobalVar.LogController.WriteError("UNWRPATH", network_error);
                                GlobalVar.LogController.WriteLog(network_error);
                            }

                            // The impersonation is disposed once, after all machines or after a
                            // failed write test; any error while disposing is ignored.
                            try
                            {
                                if (userImpersonation != null)
                                {
                                    userImpersonation.Dispose();
                                }
                            }
                            catch
                            {

                            }

                            // Releases the DLL if it is still loaded, for example when no machine
                            // reached the download step.
                            if (libPtr != IntPtr.Zero)
                            {
                                FreeLibrary(libPtr);
                            }
                        }
                    }

                    // Disconnect runs whenever the connection succeeded, including when the DLL
                    // could not be loaded; an error while disconnecting is only logged.
                    try
                    {
                        VmwareAccess.Disconnect(service);
                        GlobalVar.LogController.WriteLog("Disconnected from VMware");
                    }
                    catch (Exception exd)
                    {
                        GlobalVar.LogController.WriteLog("Error during disconnection: " + exd.Message);
                    }
                }
            }

            catch (Exception ex)
            {
                // Any exception not handled deeper in the method ends the run here, logged as
                // EXPERR; no snapshot removal or disconnect is attempted from this handler.
                GlobalVar.LogController.WriteLog("ERROR: " + ex.Message);
                GlobalVar.LogController.WriteError("EXPERR", "ERROR: " + ex.Message);
            }
        }



    }
}
