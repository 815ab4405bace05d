/*
 * Restores a virtual machine to a VMware host, or registers one already on a datastore, using
 * settings from GlobalVar.CommandLine. RestoreVirtualMachine connects to the host's /sdk endpoint
 * and checks that the datacenter and datastore exist. It then checks that no VM or top-level
 * datastore folder has the machine's name, and creates that folder. Next it builds the upload list
 * from a local folder, rewriting the .vmx into a "_res" copy, and uploads each file with up to
 * three attempts. Last it registers the uploaded .vmx and can power the machine on. RegisterVM
 * performs only the register-and-start step. Both reset the abort state first, report through
 * GlobalVar.LogController with short error codes, catch exceptions as EXPERR, and return true only
 * once registration succeeds.
 */
using System;
using static ZenneTo.GlobalVar;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace ZenneTo
{
    class VmwareRestore
    {
        /// <summary>
        /// Both entry points call this before any other work, so the AbortManager.ShouldAbortNow
        /// checks later in the run start from a reset abort file.
        /// </summary>
        internal static void InitializeRun()
        {
            AbortManager.ResetAbortFile();
        }


        /// <summary>
        /// Registers the .vmx at CommandLine.Parameters.VmxPath and, if requested, powers the
        /// machine on. It returns true once registration succeeds, even when power-on then fails,
        /// because that failure only produces a warning.
        /// </summary>
        internal static Boolean RegisterVM()
        {
            Boolean bUploadCompleted = false;
            // This runs outside the try block. An empty machine list throws
            // ArgumentOutOfRangeException to the caller instead of being logged, and only the
            // first entry is ever used.
            GlobalVar.VirtualMachineParameterInfo _machine = CommandLine.Parameters.VirtualMachineParameterInfoList[0];
            try
            {
                InitializeRun();
                GlobalVar.LogController.WriteLog("Starting connect and register virtual machine operation");
                string err = "";
                string url = "https://" + CommandLine.Parameters.Host + "/sdk";
                string username = CommandLine.Parameters.Username;
                string password = CommandLine.Parameters.Password;
                GlobalVar.LogController.WriteLog("VMware URL is \"" + url + "\" and username \"" + username + "\"");
                GlobalVar.LogController.SetStatus("C", "");
                GlobalVar.LogController.WriteLog("Connecting to VMware's web service");
                string sslInfo;
                // Connect reports failure through a non-empty err rather than by throwing. Every
                // later step therefore runs only in the branch where err is still empty.
                VimService service = VmwareAccess.Connect(url, username, password, out sslInfo, out err,false);
                if (err != "")
                {
                    GlobalVar.LogController.WriteLog("Error during connecting to Host");
                    GlobalVar.LogController.WriteError("CONFAIL", err, "");
                }
                else
                {

                    // RegisterVM signals success by its return value and writes the reason for
                    // failure into err. That text is logged only in the else branch.
                    if (VmwareAccess.RegisterVM(service, _machine, out err, CommandLine.Parameters.VmxPath))
                    {
                        GlobalVar.LogController.WriteLog("VM was successfully registered in to inventory");
                        bUploadCompleted = true;
                        //Starting VM
                        if (_machine.getStartAfter)
                        {
                            ManagedObjectReference _virtualMachineRef;
                            ManagedObjectReference _hostRef;

                            // service is passed by ref, so this call can hand back a different
                            // service object. Every VMware call after it must use the updated
                            // variable.
                            VmwareAccess.ControlResumeConnection(ref service);
                            // The ServiceInstance reference yields the ServiceContent that
                            // GetDescendantMoRef needs as a starting point for its search.
                            ManagedObjectReference rootRef = new ManagedObjectReference();
                            rootRef.type = "ServiceInstance";
                            rootRef.Value = "ServiceInstance";
                            ServiceContent si = service.RetrieveServiceContent(rootRef);
                            ManagedObjectReference datacenterRef = VmwareAccess.GetDescendantMoRef(service, si, null, "Datacenter", _machine.getDataCenter);
                            // The machine is looked up by datacenter, datastore and name. Its host
                            // is taken from the datastore, and both references are then passed to
                            // StartVirtualMachine.
                            _virtualMachineRef = VmwareAccess.getVirtualMachineFormDataStore(service, _machine.getDataCenter, _machine.getDataStore, _machine.getName);
                            _hostRef = VmwareAccess.GetHostFromDataStore(service, _machine.getDataCenter, _machine.getDataStore);
                            VmwareAccess.StartVirtualMachine(service, _hostRef, _virtualMachineRef, out err);
                            // A power-on failure is logged as a warning and the registration
                            // result stays true.
                            if (err != "")
                            {
                                GlobalVar.LogController.WriteLog("Virtual Machine didn't be power on");
                                GlobalVar.LogController.WriteWarning("Cannot start the Virtual Machine " + _machine.getName + " :" + err);
                            }
                            bUploadCompleted = true;

                        }

                    }
                    else
                    {
                        GlobalVar.LogController.WriteError("CMDFRGVM", "Virtual Machine didn't be registered into inventory", "");
                        GlobalVar.LogController.WriteLog("Virtual Machine didn't be registered into inventory :" + err);


                    }
                }
            }
            catch (Exception ex)
            {
                // Joins the inner exception's message when one exists; for example "X" with inner
                // "Y" becomes "X Details: Y".
                String msg = ex.Message;
                if (ex.InnerException != null)
                {
                    msg += " Details: " + ex.InnerException.Message;
                }
                GlobalVar.LogController.WriteError("EXPERR", msg, "");
            }
            return bUploadCompleted;
        }
        /// <summary>
        /// Full restore of exactly one machine. Any other list size logs PARNTVAL and returns false
        /// without connecting. Each check that fails logs its own code: CONFAIL, DCNFO, DSNFO,
        /// VMEXIST, FOEXIST, CRDSFD, NREADFOLD or UPLERR. Registration is attempted only when the
        /// folder creation, file collection, .vmx rewrite and all uploads succeed and no abort was
        /// requested.
        /// </summary>
        internal static Boolean RestoreVirtualMachine()
        {
            Boolean bUploadCompleted = false;
            GlobalVar.VirtualMachineParameterInfo _machine;
            List<GlobalVar.VirtualMachineParameterInfo> _machineList = CommandLine.Parameters.VirtualMachineParameterInfoList;

            // This is kept outside the try block so the impersonation object obtained before the
            // upload can be disposed after it.
            Impersonation impersonationRights = null;

            if (_machineList.Count != 1)
            {
                GlobalVar.LogController.WriteLog("ERROR: Parameters not valid");
                GlobalVar.LogController.WriteError("PARNTVAL", "Parameters not valid", "");
            }
            else
            {
                _machine = _machineList[0];

                try
                {

                    // Counts only files whose upload was confirmed. The count numbers the File1,
                    // File2 entries written through WriteInfo.
                    int uploadedFiles = 0;

                    InitializeRun();

                    // Set by any failure or abort after the datastore folder exists: a subfolder
                    // that cannot be created, a missing .vmx, a failed upload, or a user abort.
                    // Once set, the register and power-on step is skipped.
                    bool bRedoCopy = false;

                    GlobalVar.LogController.WriteLog("Starting connect and restore virtual machine operation");
                    string err = "";
                    // Remains empty unless a .vmx is found among the files to upload. It then
                    // takes the form "[datastore] name/file.vmx".
                    string vmxPath = ""; // remote path
                    string url = "https://" + CommandLine.Parameters.Host + "/sdk";
                    string username = CommandLine.Parameters.Username;
                    string password = CommandLine.Parameters.Password;
                    GlobalVar.LogController.WriteLog("VMware URL is \"" + url + "\" and username \"" + username + "\"");
                    GlobalVar.LogController.SetStatus("C", "");
                    GlobalVar.LogController.WriteLog("Connecting to VMware's web service");
                    string sslInfo;


                    // Ensures a trailing separator; on Windows, for example, "D:\backup" becomes
                    // "D:\backup\".
                    string localpath = CommandLine.Parameters.SourcePath;
                    if (!localpath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        localpath = localpath + Path.DirectorySeparatorChar.ToString();
                    }


                    // Try to connect to VMware
                    VimService service = VmwareAccess.Connect(url, username, password, out sslInfo, out err, false);
                    if (err != "")
                    {
                        GlobalVar.LogController.WriteLog("Error during connecting to Host");
                        GlobalVar.LogController.WriteError("CONFAIL", err, "");
                    }
                    else
                    {

                        GlobalVar.LogController.WriteLog("Connected!");

                        ManagedObjectReference rootRef = new ManagedObjectReference();
                        rootRef.type = "ServiceInstance";
                        rootRef.Value = "ServiceInstance";
                        ServiceContent si = service.RetrieveServiceContent(rootRef);


                        // Parameters control
                        //    check if datacenter exist

                        GlobalVar.LogController.WriteLog("Control if datacenter exist : " + _machine.getDataCenter);
                        // A null result means no datacenter of that name was found, and the run
                        // ends with DCNFO.
                        ManagedObjectReference datacenterRef = VmwareAccess.GetDescendantMoRef(service, si, null, "Datacenter", _machine.getDataCenter);
                        if (datacenterRef != null)
                        {

                            //    check if datastore exist

                            GlobalVar.LogController.WriteLog("Control if datastore exist : " + _machine.getDataStore);
                            // The datastore is searched only within the datacenter just found;
                            // null ends the run with DSNFO.
                            ManagedObjectReference datastoreRef = VmwareAccess.GetDatastoreFromDataCenter(service, si, datacenterRef, _machine.getDataStore, out err);
                            if (datastoreRef != null)
                            {
                                DatastoreInfo dsInfo = (DatastoreInfo)VmwareAccess.GetDynamicProperty(service, si, datastoreRef, "info");


                                //    check if VM name already exist

                                GlobalVar.LogController.WriteLog("Control if the VirtualMachine " + _machine.getName + " is in the DataCenter " + _machine.getDataCenter);
                                // Any VM already in the datacenter under this name ends the run
                                // with VMEXIST, before anything is written to the datastore.
                                ManagedObjectReference vmRef = VmwareAccess.getVirtualMachineFormDataStore(service, _machine.getDataCenter, "", _machine.getName);
                                // The uploader is stored globally and reused for creating folders
                                // and for every upload in this run.
                                GlobalVar.webUploader = new WebUploader(service, username, password);
                                if (vmRef == null)
                                {
                                    // Gets directories in the datastore
                                    HostDatastoreBrowserSearchResults folders = VmwareAccess.getDatastoreFolders(service, si, _machine.getDataStore, datastoreRef, out err);
                                    // A top-level datastore entry whose path equals the machine
                                    // name exactly, using case-sensitive string equality, sets
                                    // err. That stops the loop and produces FOEXIST instead of
                                    // reusing the folder.
                                    if (folders != null && folders.file != null)
                                    {
                                        foreach (var folder in folders.file)
                                        {
                                            if (folder.path == _machine.getName)
                                            {
                                                err = "Directory " + _machine.getName + " is already exists!";
                                                break;
                                            }
                                        }
                                    }
                                    if (err == "")
                                    {
                                        GlobalVar.LogController.WriteStatusInfo("VMName", _machine.getName);

                                        GlobalVar.LogController.WriteLog("Try tro create directory into datastore " + _machine.getDataStore);

                                        // Creates the machine's folder at the datastore root. On
                                        // false, err holds the reason, which is logged as CRDSFD.
                                        if (GlobalVar.webUploader.CreateDirectory(_machine.getDataCenter, _machine.getDataStore, _machine.getName, ref err))
                                        {
                                            GlobalVar.LogController.WriteLog("Control access to the source path files");
                                            // Obtains impersonation so the source path can be
                                            // accessed with the configured credentials. The object
                                            // is disposed after the upload phase.
                                            impersonationRights = MyNetworkUtility.getNetworkImpersonationRights(localpath, CommandLine.Parameters.IMPUsername, CommandLine.Parameters.IMPPassword, CommandLine.Parameters.NETUsername, CommandLine.Parameters.NETPassword, out err);
                                            // Find files to copy into directory
                                            err = Utilities.TryToWritePath(localpath);
                                            // Only the result of TryToWritePath decides whether
                                            // the upload proceeds; a non-empty result logs
                                            // NREADFOLD.
                                            if (err == "")
                                            {
                                                String completeURL = service.Url;
                                                completeURL = completeURL.Substring(0, completeURL.LastIndexOf("sdk") - 1);

                                                String fileTargetPath = "";
                                                String completeTargetFileURL = "";
                                                String fullpath = "";
                                                // Each file is tagged as config for the .vmx, disco
                                                // for a .vmdk, or gen for anything else. The later
                                                // .vmx rewrite and the vmxPath depend on these tags.
                                                FileToUpload.tipofile curTipo = FileToUpload.tipofile.gen;
                                                List<FileToUpload> lFilesToSend = new List<FileToUpload>();
                                                String[] directories;
                                                // Only files directly in the source folder are
                                                // listed here, while subfolders are handled below.
                                                // Extensions are compared upper-cased, so ".log",
                                                // ".bki" and ".vmx_res" are skipped in any letter
                                                // case. Skipping .vmx_res keeps a rewritten copy
                                                // left by an earlier run from being uploaded as its
                                                // own file.
                                                foreach (String strEle in Directory.GetFiles(localpath))
                                                {
                                                    String fileName = Path.GetFileName(strEle);
                                                    String fileExtension = Path.GetExtension(strEle);
                                                    if (fileExtension.ToUpper() != ".LOG" && fileExtension.ToUpper() != ".BKI" && fileExtension.ToUpper() != ".VMX_RES")
                                                    {

                                                        fullpath = strEle;
                                                        curTipo = FileToUpload.tipofile.gen;
                                                        // VMX file contains a reference to namecapability which we mustn't use
                                                        if (fileExtension.ToUpper() == ".VMX")
                                                        {
                                                            // Copies the .vmx line by line into a file named
                                                            // with "_res" appended. Only a line whose key is
                                                            // exactly displayName is replaced, so the restored
                                                            // machine shows the requested name; every other line
                                                            // is copied unchanged.
                                                            StreamReader sr = new StreamReader(strEle);
                                                            StreamWriter sw = new StreamWriter(strEle + "_res");
                                                            String linea = "";
                                                            while ((linea = sr.ReadLine()) != null)
                                                            {
                                                                if (linea.IndexOf('=') >= 0)
                                                                {
                                                                    // The key is the trimmed text before the first '=';
                                                                    // for example, `displayName = "old"` gives the key
                                                                    // "displayName".
                                                                    String strKey = linea.Substring(0, linea.IndexOf('=')).Trim();
                                                                    String strValue = linea.Substring(linea.IndexOf('=') + 1).Trim();
                                                                    if (strKey == "displayName")
                                                                    {
                                                                        sw.WriteLine("displayName = \"" + _machine.getName + "\"");
                                                                    }
                                                                    else
                                                                    {
                                                                        sw.WriteLine(linea);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sw.WriteLine(linea);
                                                                }
                                                            }

                                                            if (sw != null)
                                                            {
                                                                sw.Flush();
                                                                sw.Close();
                                                            }
                                                            sr.Close();
                                                            // The rewritten copy becomes the upload source,
                                                            // while fileName still holds the original .vmx name.
                                                            // The datastore therefore receives the copy under
                                                            // the original name.
                                                            fullpath = strEle + "_res";
                                                            curTipo = FileToUpload.tipofile.config;
                                                        }
                                                        // Disk files are tagged so the .vmx path rewrite
                                                        // below can find them.
                                                        if (fileExtension.ToUpper() == ".VMDK")
                                                        {
                                                            curTipo = FileToUpload.tipofile.disco;

                                                        }

                                                        // Top-level files go to "/name/file". With name
                                                        // "vm1" and file "vm1.vmx", the URL is base +
                                                        // "/folder" + the encoded "/vm1/vm1.vmx" +
                                                        // "?dcPath=...&dsName=...".
                                                        fileTargetPath = "/" + _machine.getName + "/" + fileName;
                                                        completeTargetFileURL = completeURL + "/folder" + Utilities.UrlEncode(fileTargetPath, false) + "?dcPath=" + Utilities.UrlEncode(_machine.getDataCenter, false) + "&dsName=" + Utilities.UrlEncode(_machine.getDataStore, true);

                                                        // The size comes from the file actually uploaded,
                                                        // the _res copy for a .vmx, because the upload check
                                                        // compares against this length.
                                                        System.IO.FileInfo FileInf = new System.IO.FileInfo(fullpath);

                                                        // Top-level files get an empty fourth argument, so
                                                        // the .vmx rewrite below leaves the paths of their
                                                        // disks untouched.
                                                        FileToUpload _ftu = new FileToUpload(fileName, fullpath, completeTargetFileURL, "", curTipo, FileInf.Length);
                                                        lFilesToSend.Add(_ftu);

                                                    }
                                                }
                                                // Only one level of subfolders is copied. Each
                                                // subfolder becomes "name/sub" on the datastore, and
                                                // its own subfolders are not visited.
                                                directories = Directory.GetDirectories(localpath);
                                                if (directories.Length > 0)
                                                {
                                                    foreach (String strEle in directories)
                                                    {
                                                        // Stops before the next subfolder once any earlier
                                                        // step has set err.
                                                        if (err != "")
                                                        {
                                                            break;
                                                        }

                                                        String folderpath = _machine.getName + "/" + Path.GetFileName(strEle);

                                                        // When a datastore subfolder cannot be created, the
                                                        // run logs CRDSFD, marks bRedoCopy and stops
                                                        // collecting. The upload and registration are then
                                                        // skipped.
                                                        if (!GlobalVar.webUploader.CreateDirectory(_machine.getDataCenter, _machine.getDataStore, folderpath, ref err))
                                                        {
                                                            err = "Cannot create folder " + folderpath + " in datastore " + _machine.getDataStore;
                                                            bRedoCopy = true;
                                                            GlobalVar.LogController.WriteError("CRDSFD", err, "");
                                                            GlobalVar.LogController.WriteLog(err);
                                                            break;
                                                        }
                                                        foreach (String file2 in Directory.GetFiles(strEle))
                                                        {
                                                            fullpath = file2;
                                                            String fileName = Path.GetFileName(file2);
                                                            String fileExtension = Path.GetExtension(file2);
                                                            curTipo = FileToUpload.tipofile.gen;
                                                            // In subfolders only .log files are skipped, unlike
                                                            // the top level, which also skips .bki and .vmx_res.
                                                            if (fileExtension.ToUpper() != ".LOG")
                                                            {
                                                                if (fileExtension.ToUpper() == ".VMDK")
                                                                {
                                                                    curTipo = FileToUpload.tipofile.disco;
                                                                }
                                                                // The target URL is built as "/folder/" plus the
                                                                // encoded path without a leading slash; for example,
                                                                // "vm1/disks/a.vmdk".
                                                                fileTargetPath = folderpath + "/" + fileName;
                                                                completeTargetFileURL = completeURL + "/folder/" + Utilities.UrlEncode(fileTargetPath, false) + "?dcPath=" + Utilities.UrlEncode(_machine.getDataCenter, false) + "&dsName=" + Utilities.UrlEncode(_machine.getDataStore, true);
                                                                // The path relative to the machine folder, for
                                                                // example "disks/a.vmdk", becomes the file's
                                                                // _datastorePath. The .vmx rewrite writes it in
                                                                // place of the original disk path.
                                                                String split_filename = Path.GetFileName(strEle) + "/" + fileName;
                                                                System.IO.FileInfo FileInf = new System.IO.FileInfo(fullpath);
                                                                FileToUpload _ftu = new FileToUpload(fileName, fullpath, completeTargetFileURL, split_filename, curTipo, FileInf.Length);
                                                                lFilesToSend.Add(_ftu);
                                                            }
                                                        }
                                                    }

                                                }
                                                if (err == "")
                                                {
                                                    // Takes the first file tagged config. Without one,
                                                    // err is set and bRedoCopy is marked, so nothing is
                                                    // uploaded or registered.
                                                    FileToUpload FileConfig = lFilesToSend.Find(x => x._tipo == FileToUpload.tipofile.config);
                                                    if (FileConfig != null)
                                                    {
                                                        // For example, datastore "ds1", machine "vm1" and
                                                        // file "vm1.vmx" give "[ds1] vm1/vm1.vmx". This path
                                                        // is later handed to RegisterVM.
                                                        vmxPath = "[" + _machine.getDataStore + "] " + _machine.getName + "/" + FileConfig._name;
                                                        // sostituisci i path dei vmdk con i nomi nuovi
                                                        String[] lineVmxReg = File.ReadAllLines(FileConfig._source);
                                                        foreach (FileToUpload _file in lFilesToSend)
                                                        {
                                                            // Only disks that came from a subfolder have a
                                                            // non-empty _datastorePath, so only their references
                                                            // in the .vmx are rewritten.
                                                            if (_file._tipo == FileToUpload.tipofile.disco && _file._datastorePath != "")
                                                            {
                                                                for (int lineNum = 0; lineNum < lineVmxReg.Count(); lineNum++)
                                                                {
                                                                    if (lineVmxReg[lineNum].IndexOf('=') < 0)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    String strKey = lineVmxReg[lineNum].Substring(0, lineVmxReg[lineNum].IndexOf('=')).Trim();
                                                                    String strValue = lineVmxReg[lineNum].Substring(lineVmxReg[lineNum].IndexOf('=') + 1).Trim();
                                                                    // Reduces the value to the text between its first
                                                                    // and last double quote; for example,
                                                                    // "\"/a/b/disk.vmdk\"" becomes "/a/b/disk.vmdk".
                                                                    strValue = strValue.Substring(strValue.IndexOf('"') + 1);
                                                                    strValue = strValue.Substring(0, strValue.LastIndexOf('"'));
                                                                    // A line matches when its value has a '.' and a '/'
                                                                    // past the first character, ends in .vmdk in any
                                                                    // case, and has this disk's exact file name after
                                                                    // the last '/'. For example, `scsi0:0.fileName =
                                                                    // "/old/dir/a.vmdk"` becomes `scsi0:0.fileName =
                                                                    // "disks/a.vmdk"`. Only the first matching line per
                                                                    // disk is changed.
                                                                    if (strValue.LastIndexOf('.') > 0 && strValue.LastIndexOf('/') > 0 && strValue.Substring(strValue.LastIndexOf('.')).ToUpper() == ".VMDK" && strValue.Substring(strValue.LastIndexOf('/') + 1) == _file._name)
                                                                    {
                                                                        //replace
                                                                        lineVmxReg[lineNum] = strKey + " = \"" + _file._datastorePath + "\"";
                                                                        break;
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        // Overwrites the _res copy in place. Its size can
                                                        // change here, after _size was recorded for the
                                                        // upload list.
                                                        File.WriteAllLines(FileConfig._source, lineVmxReg);
                                                    }
                                                    else
                                                    {
                                                        // This sets bRedoCopy, so no upload or registration
                                                        // follows.
                                                        err = "Configration file missing!";
                                                        bRedoCopy = true;
                                                    }
                                                }
                                                if (err == "")
                                                {


                                                    int iCount = 1;
                                                    Boolean bUploaded;
                                                    Int64 fileLength = 0;
                                                    foreach (FileToUpload _file in lFilesToSend)
                                                    {
                                                        iCount = 1;
                                                        bUploaded = false;
                                                        // Each file gets up to three attempts. A try counts
                                                        // as successful only when err is empty and the
                                                        // length UploadFile returns equals the local size.
                                                        while (!bUploaded)
                                                        {
                                                            GlobalVar.LogController.WriteLog("Try to upload file " + _file._source + " to " + _file._destinationURL + " : attempt " + iCount.ToString());
                                                            fileLength = GlobalVar.webUploader.UploadFile(_file._destinationURL, _file._source, username, password, ref err);

                                                            if (_file._size == fileLength && err == "")
                                                            {
                                                                bUploaded = true;
                                                                break;
                                                            }
                                                            if (err != "")
                                                            {
                                                                GlobalVar.LogController.WriteLog("There was an error uploading " + _file._source + " to " + _machine.getName + ": " + err);
                                                            }
                                                            else
                                                            {
                                                                GlobalVar.LogController.WriteLog("There was an error uploading " + _file._source + " to " + _machine.getName + ": " + _file._size.ToString() + "<>" + fileLength.ToString());
                                                            }
                                                            iCount++;
                                                            // iCount starts at 1 and goes up after each failure:
                                                            // 1, 2 and 3 fail, it reaches 4, and the loop stops.
                                                            // That makes exactly three attempts.
                                                            if (iCount > 3)
                                                            {
                                                                break;
                                                            }
                                                            //check Abortion
                                                            if (AbortManager.ShouldAbortNow)
                                                            {
                                                                // An abort request seen between attempts ends the
                                                                // retries for this file and blocks registration.
                                                                bRedoCopy = true;
                                                                break; //from inside while loop
                                                            }
                                                        }

                                                        // On success the running count and a "source|size"
                                                        // record are written through WriteInfo.
                                                        if (bUploaded)
                                                        {
                                                            GlobalVar.LogController.WriteLog("File " + _file._source + " uploaded total size is " + _file._size.ToString() + " bytes");
                                                            uploadedFiles++;
                                                            GlobalVar.LogController.WriteInfo("UploadedFiles", "Count", uploadedFiles.ToString());
                                                            GlobalVar.LogController.WriteInfo("UploadedFiles", "File" + uploadedFiles.ToString(), _file._source + "|" + _file._size.ToString());
                                                        }
                                                        else
                                                        {
                                                            if (err != "")
                                                            {
                                                                GlobalVar.LogController.WriteError("UPLERR", "There was an error uploading " + _file._source + " to " + _machine.getName + ": " + err, "");
                                                                GlobalVar.LogController.WriteLog("There was an error uploading " + _file._source + " to " + _machine.getName + ": " + err);
                                                            }
                                                            else
                                                            {
                                                                GlobalVar.LogController.WriteError("UPLERR", "There was an error uploading " + _file._source + " to " + _machine.getName + ": " + _file._size.ToString() + "<>" + fileLength.ToString(), "");
                                                                GlobalVar.LogController.WriteLog("There was an error uploading " + _file._source + " to " + _machine.getName + ": " + _file._size.ToString() + "<>" + fileLength.ToString());
                                                            }
                                                            // One failed file does not stop the loop. The
                                                            // remaining files are still tried, but registration
                                                            // is blocked.
                                                            bRedoCopy = true;
                                                        }
                                                        //check Abortion
                                                        if (AbortManager.ShouldAbortNow)
                                                        {
                                                            // An abort requested after a file stops uploading
                                                            // the rest of the list.
                                                            bRedoCopy = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // restore impersonation
                                                try
                                                {
                                                    // The impersonation is released once uploads end,
                                                    // whatever their outcome. Any exception from Dispose
                                                    // is ignored so it cannot hide the upload result.
                                                    if (impersonationRights != null)
                                                    {
                                                        impersonationRights.Dispose();
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                // Registration runs only after every step since the
                                                // datastore folder was created has succeeded and no
                                                // abort was requested.
                                                if (!bRedoCopy)
                                                {
                                                    VmwareAccess.ControlResumeConnection(ref service);
                                                    GlobalVar.LogController.WriteLog("Try to register VM to inventory ");
                                                    // Registers the uploaded .vmx, found through
                                                    // vmxPath, into the inventory. bUploadCompleted
                                                    // becomes true only on this success.
                                                    if (VmwareAccess.RegisterVM(service, _machine, out err, vmxPath))
                                                    {
                                                        GlobalVar.LogController.WriteLog("VM was successfully registered in to inventory");
                                                        bUploadCompleted = true;
                                                        //Starting VM
                                                        if (_machine.getStartAfter)
                                                        {
                                                            VmwareAccess.ControlResumeConnection(ref service);
                                                            VmwareAccess.GetDescendantMoRef(service, si, null, "Datacenter", _machine.getDataCenter);
                                                            // The host comes from the datastore and the machine
                                                            // is found by name, then both references are passed
                                                            // to StartVirtualMachine.
                                                            ManagedObjectReference _hostRef = VmwareAccess.GetHostFromDataStore(service, _machine.getDataCenter, _machine.getDataStore);
                                                            ManagedObjectReference _virtualMachineRef = VmwareAccess.getVirtualMachineFormDataStore(service, _machine.getDataCenter, _machine.getDataStore, _machine.getName);
                                                            VmwareAccess.StartVirtualMachine(service, _hostRef, _virtualMachineRef, out err);
                                                            // A power-on failure is only a warning, so the
                                                            // method still returns true after a successful
                                                            // registration.
                                                            if (err != "")
                                                            {
                                                                GlobalVar.LogController.WriteLog("Virtual Machine didn't be power on");
                                                                GlobalVar.LogController.WriteWarning("Cannot start the Virtual Machine " + _machine.getName + " :" + err);
                                                            }

                                                        }
                                                    }
                                                    else
                                                    {
                                                        GlobalVar.LogController.WriteError("CMDFRGVM", "Virtual Machine didn't be registered into inventory", "");
                                                        GlobalVar.LogController.WriteLog("Virtual Machine didn't be registered into inventory :" + err);


                                                    }
                                                }
                                            }
                                            else
                                            {
                                                GlobalVar.LogController.WriteLog("Cannot access to the source folder");
                                                GlobalVar.LogController.WriteError("NREADFOLD", "Cannot access to the source folder", "");
                                            }
                                        }
                                        else
                                        {
                                            GlobalVar.LogController.WriteError("CRDSFD", err, "");
                                            GlobalVar.LogController.WriteLog("Cannot create datastore folder: " + err);
                                        }
                                    }
                                    else
                                    {
                                        GlobalVar.LogController.WriteError("FOEXIST", err, "");
                                        GlobalVar.LogController.WriteLog(err);
                                    }
                                }
                                else
                                {
                                    err = "Virtual machine is already in the inventory";
                                    GlobalVar.LogController.WriteError("VMEXIST", err, "");
                                    GlobalVar.LogController.WriteLog(err);
                                }
                            }
                            else
                            {
                                err = "ERROR: DataStore not found";
                                GlobalVar.LogController.WriteError("DSNFO", err, "");
                                GlobalVar.LogController.WriteLog(err);
                            }
                        }
                        else
                        {
                            err = "ERROR: Datacenter not found";
                            GlobalVar.LogController.WriteError("DCNFO", err, "");
                            GlobalVar.LogController.WriteLog(err);
                        }

                        // Reports a user abort while still connected, before the disconnect below.
                        if (AbortManager.ShouldAbortNow)
                        {
                            GlobalVar.LogController.WriteAbortedByUser();
                        }


                        // Runs after every outcome of the checks on the connected path, as long as
                        // no exception escaped them.
                        VmwareAccess.Disconnect(service);
                        GlobalVar.LogController.WriteLog("Disconnected from VMware");
                    }
                }
                catch (Exception ex)
                {
                    // The message is built the same way as in RegisterVM: the outer message, then
                    // " Details: " and the inner message when one exists.
                    String msg = ex.Message;
                    if (ex.InnerException != null)
                    {
                        msg += " Details: " + ex.InnerException.Message;
                    }
                    GlobalVar.LogController.WriteError("EXPERR", msg, "");
                }
            }


            // Also covers the invalid-parameter and exception paths, which never reach the check
            // inside the connected branch.
            if (AbortManager.ShouldAbortNow)
            {
                GlobalVar.LogController.WriteAbortedByUser();
            }

            // True only when the uploaded machine was registered into the inventory.
            return bUploadCompleted;
        }
    }
}
