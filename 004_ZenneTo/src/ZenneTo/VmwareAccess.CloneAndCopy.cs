/*
 * Runs three vSphere operations, a datastore folder search, a virtual machine clone and a
 * datastore file copy, by starting a server-side task and handing it to WaitForTask, whose string
 * result counts as success only when it equals "success". Each method picks its call style from
 * GlobalVar.isVersion4: the Begin/End asynchronous pair for 4.x, or otherwise the synchronous call
 * with the Begin/End pair as a fallback when it throws. Failures come back through an out string
 * and a null or false return, not as exceptions. The folder search reads its output from the
 * task's "info" property once the wait is over.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.NetworkInformation;
using ZenneTo;
using System.Security.Cryptography;

namespace ZenneTo
{
    static partial class VmwareAccess
    {
        #region Custom functions

     

        
        #region get SubFolders
        /// <summary>
        /// Return object containing datastore details search results given a datastore
        /// </summary>
        /// <param name="service">VMWare Service Generic Web REference</param>
        /// <param name="sic">VMWare ServiceContext</param>
        /// <param name="DataStorePath">Path del datastore</param>
        /// <param name="dataStoreMoRef">__ATTENZIONE: devono essere già stati presi tramite la getSubObject</param>
        /// <param name="refErr">Fill with error description in case of problems</param>
        /// <returns>Object containing datastore details search results</returns>        
        internal static HostDatastoreBrowserSearchResults[] getDatastoreSubFolders(VimService service, ServiceContent sic, string DataStorePath, ManagedObjectReference dataStoreMoRef, out string refErr)
        {
            // The out parameter is assigned before anything can throw, so it is set on every
            // return path.
            refErr = "";
            // Stays null unless the task info carries a result, so callers get null both on error
            // and when the task produced nothing.
            HostDatastoreBrowserSearchResults[] results = null;

            try
            {
                // The datastore's "browser" property is the HostDatastoreBrowser object that the
                // search runs on. A bad datastore reference makes this fetch or cast throw, which
                // the outer catch reports.
                ManagedObjectReference browserMoRef = (ManagedObjectReference)GetDynamicProperty(service, sic, dataStoreMoRef, "browser");

                //Get the different informations of files/folders in the datastore
                //Get File type
                HostDatastoreBrowserSearchSpec searchSpec = new HostDatastoreBrowserSearchSpec();
                // Requests file type, size and owner details for each entry found.
                searchSpec.details = new FileQueryFlags();
                searchSpec.details.fileType = true;
                searchSpec.details.fileSize = true;
                searchSpec.details.fileOwner = true;
                // The ...Specified flag makes the serializer send the optional fileOwner element;
                // without it the true value is not sent.
                searchSpec.details.fileOwnerSpecified = true;
                //Ordina le cartelle per prime
                searchSpec.sortFoldersFirst = true;
                // Same pattern as fileOwnerSpecified: without this flag the folders-first sort is
                // not requested.
                searchSpec.sortFoldersFirstSpecified = true;
                GlobalVar.LogController.WriteLog("Finding datastore folders  " + DataStorePath);
                // vSphere datastore paths take the form "[datastore] folder". A bare name such as
                // "ds1" becomes "[ds1]", which searches from the datastore root, while "ds1/vms"
                // would become "[ds1/vms]". An ordinal check keeps culture rules out of the
                // comparison.
                if (!DataStorePath.StartsWith("[", StringComparison.Ordinal))
                {
                    DataStorePath = "[" + DataStorePath + "]";
                }

                // Declared dynamic so it can hold the task reference from either call style before
                // being cast to ManagedObjectReference below.
                dynamic beginSearchDatastoreSubFolderstask = null;
                System.IAsyncResult iar;

                // A global flag, set elsewhere, selects the 4.x call path for every operation in
                // this class.
                if (GlobalVar.isVersion4 == true)
                {
                    // I am using VMWAre 4.x
                    try
                    {

                        // Begin with no callback or state, then End straight away, blocks until
                        // the server replies with a task reference; the search itself still runs
                        // on the server until WaitForTask sees it finish.
                        iar = service.BeginSearchDatastoreSubFolders_Task(browserMoRef, DataStorePath, searchSpec, null, null);
                        beginSearchDatastoreSubFolderstask = service.EndSearchDatastoreSubFolders_Task(iar);
                        // "DSLSFO" is the status code this search uses with WaitForTask.
                        string sTask_result = WaitForTask(service, sic, beginSearchDatastoreSubFolderstask, null, "DSLSFO");
                        // Any text other than exactly "success" is passed back as the error
                        // description.
                        if (sTask_result != "success")
                        {
                            refErr = sTask_result;
                        }

                        GlobalVar.LogController.WriteLog("Operation to find datastore path done successfully");
                    }
                    catch (System.Exception exc1)
                    {
                        // The exception is logged and not rethrown. If it came from WaitForTask,
                        // the task reference is already set and its info is still read below.
                        refErr = "Exception during finding datastore folders";
                        GlobalVar.LogController.WriteLog("Exception during finding datastore folders (" + exc1.Message + ") (4.x).");
                    }
                }
                else
                {
                    // I am using VMWAre 6.x or 5.x
                    try
                    {
                        // The synchronous call returns the task reference once the server has
                        // accepted the search.
                        beginSearchDatastoreSubFolderstask = service.SearchDatastoreSubFolders_Task(browserMoRef, DataStorePath, searchSpec);
                        string sTask_result = WaitForTask(service, sic, beginSearchDatastoreSubFolderstask, null, "DSLSFO");
                        if (sTask_result == "success")
                        {
                            GlobalVar.LogController.WriteLog("Operation to find datastore path done successfully");
                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error during finding datastore folders");
                            try
                            {
                                // An empty wait result is replaced by a generic message, so refErr
                                // is never empty on this failure path.
                                if (sTask_result !="")
                                {
                                    refErr = sTask_result;
                                    GlobalVar.LogController.WriteLog("Error details during finding datastore folders: " + sTask_result);
                                }
                                else
                                {
                                    refErr = "Undefined error during finding datastore folders";
                                    GlobalVar.LogController.WriteLog(refErr);
                                }
                            }
                            catch (System.Exception exc1)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the register during finding datastore folders: " + exc1.Message);
                                refErr = "Exception reading the register during finding datastore folders ";
                            }
                        }
                    }
                    catch (System.Exception exc1)
                    {
                        // Any exception from the synchronous call or its wait falls back to the
                        // Begin/End pair with the same arguments. If the first failure came from
                        // WaitForTask, a second search task is started alongside the first.
                        GlobalVar.LogController.WriteLog("Exception during finding datastore folders with progress (" + exc1.Message + "). Now trying to Register VirtualMachine in a different way ...");
                        try
                        {
                            iar = service.BeginSearchDatastoreSubFolders_Task(browserMoRef, DataStorePath, searchSpec, null, null);
                            beginSearchDatastoreSubFolderstask = service.EndSearchDatastoreSubFolders_Task(iar);
                            string sTask_result = WaitForTask(service, sic, beginSearchDatastoreSubFolderstask, null, "DSLSFO");
                            if (sTask_result != "success")
                            {
                                refErr = sTask_result;
                            }

                            GlobalVar.LogController.WriteLog("Operation to find datastore path done successfully");
                        }
                        catch (System.Exception exc2)
                        {
                            refErr = "Exception reading the register during finding datastore folders ";
                            GlobalVar.LogController.WriteLog("Exception reading the register during finding datastore folders: " + exc2.Message + " (4.x).");
                        }
                    }
                }

                // Null only when no call returned a task reference. After a failed or excepting
                // wait, the info is still read and a null result simply leaves results null.
                if (beginSearchDatastoreSubFolderstask != null)
                {
                    // TaskInfo.result holds the task output once it completes. For a subfolder
                    // search that is one HostDatastoreBrowserSearchResults per folder searched,
                    // hence the array cast.
                    TaskInfo Mytask = (TaskInfo)GetDynamicProperty(service, sic, (beginSearchDatastoreSubFolderstask as ManagedObjectReference), "info");

                    if (Mytask.result != null)
                    {
                        results = (HostDatastoreBrowserSearchResults[])Mytask.result;
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Covers the browser lookup, the path handling and the result read. results stays
                // null here unless the failure came after it was assigned.
                refErr = "Exception during finding datastore folders . ";
                GlobalVar.LogController.WriteLog("Exception  during finding datastore folders :" + exc.Message + ". ");
            }

            return results;
        }
        #endregion

        #region cloneVM
        /// <summary>
        /// Clone Virtual Machine
        /// </summary>
        /// <param name="service">Generich service creaet by Service Reference</param>
        /// <param name="refError">Return error description if exception occurs</param>
        internal static bool cloneVM(VimService service, ServiceContent serviceContent, ManagedObjectReference VirtualMachine, VirtualMachineCloneSpec CloneSpec, ManagedObjectReference folderToClone, string TargetVMName, out string refError)
        {
            // Resets the "CLVM" status, the same code later passed to WaitForTask, with an empty
            // detail before the clone starts.
            GlobalVar.LogController.SetStatus("CLVM", "");
            refError = "";
            dynamic CloneVM_Task = null;
            string sResult = "";


            // Same version switch as the folder search; every branch returns, so nothing follows
            // the if/else.
            if (GlobalVar.isVersion4 == true)
            {
                try
                {
                    // Asks the server to clone VirtualMachine into folderToClone under
                    // TargetVMName using CloneSpec; End blocks only until the task reference comes
                    // back.
                    System.IAsyncResult iar = service.BeginCloneVM_Task(VirtualMachine, folderToClone, TargetVMName, CloneSpec, null, null);
                    CloneVM_Task = service.EndCloneVM_Task(iar);
                    // Blocks until the clone task ends; a clone can take much longer than the task
                    // creation above.
                    sResult = WaitForTask(service, serviceContent, CloneVM_Task, null, "CLVM");
                    if (sResult != "success")
                    {
                        refError = sResult;
                        GlobalVar.LogController.WriteLog("Error details Clone the Virtual Machine: " + sResult);
                        // refError carries whatever WaitForTask returned, which on this path may
                        // be empty.
                        return false;
                    }

                    GlobalVar.LogController.WriteLog("Clone Virtual Machine done successfully");

                    return true;
                }
                catch (System.Exception ex)
                {
                    // Only the exception message is kept; the exception is not rethrown, so
                    // callers must check the bool.
                    refError = ex.Message;
                    GlobalVar.LogController.WriteLog("Exception Clone the Virtual Machine (" + ex.Message + ") (4.x).");


                    return false;
                }

            }
            else
            {

                try
                {
                    // Synchronous form of the same clone request, returning the task reference.
                    CloneVM_Task = service.CloneVM_Task(VirtualMachine, folderToClone, TargetVMName, CloneSpec);

                    sResult = WaitForTask(service, serviceContent, CloneVM_Task, null, "CLVM");
                    if (sResult == "success")
                    {
                        GlobalVar.LogController.WriteLog("Clone Virtual Machine done successfully");
                        return true;
                    }
                    else
                    {
                        GlobalVar.LogController.WriteLog("Error Clone the Virtual Machine");

                        try
                        {
                            // An empty result gets a generic description so the caller always has
                            // some text on this failure path.
                            if (sResult != "")
                            {
                                refError = sResult;
                                GlobalVar.LogController.WriteLog("Error details Clone the Virtual Machine: " + sResult);
                            }
                            else
                            {
                                refError = "Undefined error Clone the Virtual Machine";
                                GlobalVar.LogController.WriteLog(refError);
                            }
                        }
                        catch (System.Exception exc1)
                        {
                            GlobalVar.LogController.WriteLog("Exception reading the Clone Virtual machine result: " + exc1.Message);
                            refError = exc1.Message;
                        }
                        return false;
                    }

                }
                catch (System.Exception exc1)
                {
                    // The fallback repeats the request with the Begin/End pair. If the first
                    // failure came from WaitForTask, a clone task with the same target name was
                    // already started.
                    GlobalVar.LogController.WriteLog("Exception Clone VirtualMachine with progress (" + exc1.Message + "). Now trying to Clone VirtualMachine in a different way ...");
                    try
                    {
                        System.IAsyncResult iar = service.BeginCloneVM_Task(VirtualMachine, folderToClone, TargetVMName, CloneSpec, null, null);
                        CloneVM_Task = service.EndCloneVM_Task(iar);
                        sResult = WaitForTask(service, serviceContent, CloneVM_Task, null, "CLVM");
                        if (sResult != "success")
                        {
                            refError = sResult;
                            GlobalVar.LogController.WriteLog("Error details Clone the Virtual Machine: " + sResult);
                            return false;
                        }

                        GlobalVar.LogController.WriteLog("Clone Virtual Machine done successfully");

                        return true;
                    }
                    catch (System.Exception ex)
                    {
                        // The exception message becomes the error text, as in the 4.x branch.
                        refError = ex.Message;
                        GlobalVar.LogController.WriteLog("Exception Clone the Virtual Machine (" + ex.Message + ") (4.x).");


                        return false;
                    }
                }
            }
        }
        #endregion

        #region Copy File

        /// <summary>
        /// Copy a file from a folder to another
        /// </summary>
        /// <param name="refError">Return error description if something is wrong.</param>
        internal static bool CopyFileFromDStoDS(VimService service, ManagedObjectReference sourceDatacenter, ManagedObjectReference targetDatacenter, string sourceFile, string destinationfile, out string refError)
        {
            // bRes starts false, so every caught failure returns false unless a branch set it to
            // true first.
            refError = "";
            // The status detail joins both paths with "|" for the "CPDSF" copy operation.
            GlobalVar.LogController.SetStatus("CPDSF", sourceFile + "|" + destinationfile);
            bool bRes = false;
            try
            {
                //Service Instance var
                ManagedObjectReference siRef = new ManagedObjectReference();
                // The root managed object of the vSphere API has both type and value
                // "ServiceInstance".
                siRef.type = "ServiceInstance";
                siRef.Value = "ServiceInstance";

                // Unlike the other two methods, this one fetches ServiceContent itself, which
                // costs one extra server call per copy.
                ServiceContent sic = service.RetrieveServiceContent(siRef);

                // The FileManager object carries out datastore file operations such as this copy.
                ManagedObjectReference fileManager = sic.fileManager;

                dynamic beginCopyDatastoreFile_Task = null;

                string sTask_result = "";

                // Datacenters are compared by reference Value. When they match, the target is
                // passed as null, which vSphere reads as the source datacenter. A null datacenter
                // argument throws here and ends in the outer catch.
                if (sourceDatacenter.Value == targetDatacenter.Value)
                {
                    // to fix an error
                    targetDatacenter = null;
                }

                if (GlobalVar.isVersion4 == true)
                {
                    // I am using VMWAre 4.x
                    try
                    {
                        // The two true arguments set the force flag and its Specified flag, so an
                        // existing destination file is overwritten.
                        beginCopyDatastoreFile_Task = service.BeginCopyDatastoreFile_Task(fileManager, sourceFile, sourceDatacenter, destinationfile, targetDatacenter, true, true, null, null);

                        // End receives the IAsyncResult held in the dynamic variable, and the same
                        // variable then holds the returned task reference.
                        beginCopyDatastoreFile_Task = service.EndCopyDatastoreFile_Task(beginCopyDatastoreFile_Task);
                        sTask_result = WaitForTask(service, sic, beginCopyDatastoreFile_Task, null, "CPDSF");
                        if (sTask_result != "success")
                        {
                            refError = sTask_result;
                            GlobalVar.LogController.WriteLog("Error details copy file to datastore: " + sTask_result);
                            // The early return skips the bRes assignment; refError is already set
                            // for the caller.
                            return false;
                        }

                        GlobalVar.LogController.WriteLog("Copy file to datastore done successfully ");
                        bRes = true;

                    }
                    catch (System.Exception exc)
                    {
                        refError = exc.Message;
                        GlobalVar.LogController.WriteLog("Exception Copy file to datastore (" + exc.Message + ") (4.x).");
                        bRes = false;
                    }

                }
                else
                {
                    // I am using VMWAre 6.x or 5.x
                    try
                    {
                        // Synchronous copy with the same force arguments, returning the task
                        // reference.
                        beginCopyDatastoreFile_Task = service.CopyDatastoreFile_Task(fileManager, sourceFile, sourceDatacenter, destinationfile,
                                            targetDatacenter, true, true);
                        sTask_result = WaitForTask(service, sic, beginCopyDatastoreFile_Task, null, "CPDSF");

                        if (sTask_result == "success")
                        {
                            GlobalVar.LogController.WriteLog("Copy file to datastore done successfully");
                            bRes = true;
                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error Copy file to datastore");
                            try
                            {
                                // An empty wait result is mapped to a generic message so refError
                                // is not left empty.
                                if (sTask_result != "")
                                {
                                    refError = sTask_result;
                                    GlobalVar.LogController.WriteLog("Error details copy file to datastore: " + sTask_result);
                                }
                                else
                                {
                                    refError = "Undefined errorCopy file to datastore";
                                    GlobalVar.LogController.WriteLog(refError);
                                }
                            }
                            catch (System.Exception exc1)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the Copy file to datastore result: " + exc1.Message);
                                refError = exc1.Message;
                            }
                            bRes = false;
                        }
                    }
                    catch (System.Exception exc)
                    {
                        // Falls back to the Begin/End pair with identical arguments. A failure
                        // inside WaitForTask means a first copy task already exists when the
                        // second starts.
                        GlobalVar.LogController.WriteLog("Exception Copy file to datastore with progress (" + exc.Message + "). Now trying to Copy file to datastore in a different way ...");
                        try
                        {
                            System.IAsyncResult iar = service.BeginCopyDatastoreFile_Task(fileManager, sourceFile, sourceDatacenter, destinationfile, targetDatacenter, true, true, null, null);
                            beginCopyDatastoreFile_Task = service.EndCopyDatastoreFile_Task(iar);
                            sTask_result = WaitForTask(service, sic, beginCopyDatastoreFile_Task, null, "CPDSF");
                            if (sTask_result != "success")
                            {
                                refError = sTask_result;
                                GlobalVar.LogController.WriteLog("Error details copy file to datastore: " + sTask_result);
                                return false;
                            }

                            GlobalVar.LogController.WriteLog(" Copy file to datastore done successfully");
                            bRes = true;
                        }
                        catch (System.Exception ex)
                        {
                            refError = ex.Message;
                            GlobalVar.LogController.WriteLog("Exception Copy file to datastore (" + ex.Message + ") (4.x).");
                            bRes = false;
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Reached only from code outside the inner try blocks, such as fetching
                // ServiceContent. An inner exception's message is appended, giving "outer Details:
                // inner". This catch writes no log line.
                refError = exc.Message;
                if (exc.InnerException != null)
                {
                    refError = refError + " Details: " + exc.InnerException.Message;
                }
            }

            // True only when a branch saw "success" from WaitForTask; every other path leaves bRes
            // false.
            return bRes;
        }
        #endregion
        #endregion
    }
}
