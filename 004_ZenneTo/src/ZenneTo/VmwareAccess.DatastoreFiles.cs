/*
 * Runs vSphere datastore file operations (search, move, delete and virtual disk shrink) as static
 * helpers on VmwareAccess. Each helper fetches the ServiceInstance content, starts a server-side
 * task and reports the outcome through its return value plus refError text. Each method first
 * records a status key with GlobalVar.LogController.SetStatus and passes that same key to
 * WaitForTask. GlobalVar.isVersion4 chooses between the synchronous *_Task call polled by
 * WaitForTask and the Begin/End asynchronous pair. Move, delete and shrink also retry through
 * Begin/End when the synchronous path throws, and every caught exception is flattened into
 * refError with one inner message appended.
 */
using System;
using ZenneTo;
using System.Net.Sockets;
namespace ZenneTo
{
    internal static partial class VmwareAccess
    {
        // **********************************
        internal static HostDatastoreBrowserSearchResults searchDatastoreFiles(VimService service, ManagedObjectReference hostDatastoreBrowser, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec, out string refError)
        {
            // refError starts empty so callers can read an empty string as no error; only the
            // catch below fills it.
            refError = "";
            GlobalVar.LogController.SetStatus("DSSRFI", "");
            HostDatastoreBrowserSearchResults taskResult = null;

            // The ServiceInstance reference is built by hand with type and value both
            // "ServiceInstance" so RetrieveServiceContent can return the manager references. Here
            // it sits outside the try, so its exceptions reach the caller instead of refError.
            ManagedObjectReference SvcRef = new ManagedObjectReference();
            SvcRef.type = "ServiceInstance";
            SvcRef.Value = "ServiceInstance";
            ServiceContent serviceContent = service.RetrieveServiceContent(SvcRef);

            // Declared dynamic because the two branches assign the task reference from different
            // calls; it is later converted with as ManagedObjectReference, which yields null for
            // any other runtime type.
            dynamic result = null;
            try
            {
                if (!GlobalVar.isVersion4)
                {
                    result = service.SearchDatastore_Task(hostDatastoreBrowser, datastorePath, searchSpec);
                    // The WaitForTask string only decides whether the success line is logged; the
                    // task info below is read whatever comes back, so a search that did not return
                    // "success" still reaches the result lookup.
                    if (VmwareAccess.WaitForTask(service, serviceContent, result, null, "DSSRFI") == "success")
                    {
                        GlobalVar.LogController.WriteLog("Search file to datastore done successfully");
                    }
                }
                else
                {
                    // Under isVersion4 the Begin/End pair is used, and EndSearchDatastore_Task
                    // yields the task reference that the same WaitForTask call then polls under
                    // the DSSRFI key.
                    IAsyncResult iar = service.BeginSearchDatastore_Task(hostDatastoreBrowser, datastorePath, searchSpec, null, null);
                    result = service.EndSearchDatastore_Task(iar);
                    if (VmwareAccess.WaitForTask(service, serviceContent, result, null, "DSSRFI") == "success")
                    {
                        GlobalVar.LogController.WriteLog("Search file to datastore done successfully");
                    }
                }
                if (result != null)
                {
                    // The search results come from the task's info property fetched through
                    // GetDynamicProperty, not from WaitForTask. If tInfo.result is null the method
                    // returns null with refError still empty, so callers must check both the
                    // return value and refError.
                    TaskInfo tInfo = (TaskInfo)VmwareAccess.GetDynamicProperty(service, serviceContent, result as ManagedObjectReference, "info");
                    if (tInfo.result != null)
                        taskResult = (HostDatastoreBrowserSearchResults)tInfo.result;
                }
            }
            catch (Exception e)
            {
                // Flattens the exception into text. For example, message "A" wrapping an inner
                // exception with message "B" gives "A Details: B"; only one inner level is added.
                refError = e.Message;
                if (e.InnerException != null)
                {
                    refError += " Details: " + e.InnerException.Message;
                }
            }
            // Null either when a step threw (refError set) or when the task had no result object
            // (refError empty).
            return taskResult;
        }

        //  Move MoveFileFolder
        // **********************************
        internal static bool MoveFileFolder(VimService service, ManagedObjectReference sourceDatacenter, ManagedObjectReference targetDatacenter, string sourceFileFolder, string destinationFileFolder, out string refError)
        {
            refError = "";
            GlobalVar.LogController.SetStatus("MOVDSF", "");

            // Stays false unless a branch below finishes its call; every catch sets it back to
            // false explicitly.
            bool mdFileFolder = false;
            try
            {

                ManagedObjectReference SvcRef = new ManagedObjectReference();
                SvcRef.type = "ServiceInstance";
                SvcRef.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SvcRef);

                ManagedObjectReference fileManager = serviceContent.fileManager;
                dynamic result = null;
                string resultStr = "";

                //  Remove destination data center when source & destination are the same one
                if ((sourceDatacenter != null) && (targetDatacenter != null) && (sourceDatacenter.Value == targetDatacenter.Value))
                {
                    targetDatacenter = null;
                }

                // On this path the flag is set as soon as EndMoveDatastoreFile_Task returns
                // without throwing; unlike the other branch, WaitForTask is not called, so nothing
                // is polled under the MOVDSF key.
                if (GlobalVar.isVersion4)
                {
                    try
                    {
                        result = service.BeginMoveDatastoreFile_Task(fileManager, sourceFileFolder, sourceDatacenter, destinationFileFolder, targetDatacenter, true, true, null, null);
                        service.EndMoveDatastoreFile_Task(result);
                        GlobalVar.LogController.WriteLog("Move file/folder to datastore done successfully ");
                        mdFileFolder = true;
                    }
                    catch (Exception e)
                    {
                        refError = e.Message;
                        GlobalVar.LogController.WriteLog("Exception Move file/folder to datastore (" + e.Message + ") (4.x).");
                        mdFileFolder = false;
                    }
                }
                else
                {
                    //  Try to do the move with the progress percentage
                    try
                    {
                        result = service.MoveDatastoreFile_Task(fileManager, sourceFileFolder, sourceDatacenter, destinationFileFolder, targetDatacenter, true, true);

                        // WaitForTask returning "success" marks completion; any other string is
                        // treated as error text and copied into refError, and an empty string is
                        // replaced by a fixed undefined-error message.
                        resultStr = VmwareAccess.WaitForTask(service, serviceContent, result, null, "MOVDSF");
                        if (resultStr == "success")
                        {
                            GlobalVar.LogController.WriteLog("Move file/folder to datastore done successfully");
                            mdFileFolder = true;
                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error Move file/folder to datastore");
                            // This inner try keeps an exception raised while logging the failure
                            // from reaching the catch below, which would issue the move a second
                            // time through Begin/End after the task already ran.
                            try
                            {
                                if (resultStr != "")
                                {
                                    refError = resultStr;
                                    GlobalVar.LogController.WriteLog("Error details Move file/folder to datastore: " + resultStr);
                                }
                                else
                                {
                                    refError = "Undefined error Move file/folder to datastore";
                                    GlobalVar.LogController.WriteLog(refError);
                                }
                            }
                            catch (Exception e)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the Move file/folder to datastore result: " + e.Message);
                                refError = e.Message;
                            }
                            mdFileFolder = false;
                        }
                    }
                    catch (Exception e)
                    {
                        //  Try to do the move without the progress percentage
                        GlobalVar.LogController.WriteLog("Exception Move file/folder to datastore with progress (" + e.Message + "). Now trying to Copy file to datastore in a different way ...");
                        try
                        {
                            IAsyncResult asyncResult = service.BeginMoveDatastoreFile_Task(fileManager, sourceFileFolder, sourceDatacenter, destinationFileFolder, targetDatacenter, true, true, null, null);
                            service.EndMoveDatastoreFile_Task(asyncResult);
                            GlobalVar.LogController.WriteLog(" Move file/folder file to datastore done successfully");
                            mdFileFolder = true;
                        }
                        catch (Exception e2)
                        {
                            // The retry's exception message replaces nothing earlier, since the
                            // first attempt's exception was only logged and not stored.
                            refError = e2.Message;
                            GlobalVar.LogController.WriteLog("Exception Move file/folder file to datastore (" + e2.Message + ") (4.x).");
                            mdFileFolder = false;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner handlers, chiefly from
                // RetrieveServiceContent, and appends a non-null inner exception's message after "
                // Details: ".
                refError = e.Message;
                if (e.InnerException != null)
                {
                    refError += " Details: " + e.InnerException.Message;
                }
            }
            // True only when the polled task returned "success" or a Begin/End call completed
            // without throwing.
            return mdFileFolder;
        }

        /// <summary>
        /// Deletes a datastore file or folder through the fileManager, with the same isVersion4
        /// switch, WaitForTask polling and Begin/End fallback as MoveFileFolder. DatacenterMoRef is
        /// passed unchanged on every path, with no same-datacenter check.
        /// </summary>
        internal static bool DeleteDSFolderFile(VimService service, ManagedObjectReference DatacenterMoRef, string sourceFileFolder, out string refError)
        {
            refError = "";
            GlobalVar.LogController.SetStatus("DELDSF", "");

            // Stays false unless a delete call completes; each catch resets it to false.
            bool ddFileFolder = false;
            try
            {

                ManagedObjectReference SvcRef = new ManagedObjectReference();
                SvcRef.type = "ServiceInstance";
                SvcRef.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SvcRef);

                ManagedObjectReference fileManager = serviceContent.fileManager;
                dynamic result = null;
                string resultStr = "";

                if (GlobalVar.isVersion4)
                {
                    try
                    {
                        // The Begin result is handed straight to EndDeleteDatastoreFile_Task;
                        // success is set once End returns, without polling the task.
                        result = service.BeginDeleteDatastoreFile_Task(fileManager, sourceFileFolder, DatacenterMoRef, null, null);
                        service.EndDeleteDatastoreFile_Task(result);
                        GlobalVar.LogController.WriteLog("Delete file/folder to datastore done successfully ");
                        ddFileFolder = true;
                    }
                    catch (Exception e)
                    {
                        refError = e.Message;
                        GlobalVar.LogController.WriteLog("Exception Delete file/folder to datastore (" + e.Message + ") (4.x).");
                        ddFileFolder = false;
                    }
                }
                else
                {
                    //  Try to do the delete with the progress percentage
                    try
                    {
                        result = service.DeleteDatastoreFile_Task(fileManager, sourceFileFolder, DatacenterMoRef);

                        // A result other than "success" becomes refError as-is; an empty string
                        // becomes a fixed undefined-error message.
                        resultStr = VmwareAccess.WaitForTask(service, serviceContent, result, null, "DELDSF");
                        if (resultStr == "success")
                        {
                            GlobalVar.LogController.WriteLog("Delete file/folder to datastore done successfully");
                            ddFileFolder = true;
                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error Delete file/folder to datastore");
                            // Guards the error logging so a failure here does not fall into the
                            // catch below and start a second delete.
                            try
                            {
                                if (resultStr != "")
                                {
                                    refError = resultStr;
                                    GlobalVar.LogController.WriteLog("Error details Delete file/folder to datastore: " + resultStr);
                                }
                                else
                                {
                                    refError = "Undefined error Delete file/folder to datastore";
                                    GlobalVar.LogController.WriteLog(refError);
                                }
                            }
                            catch (Exception e)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the Delete file/folder to datastore result: " + e.Message);
                                refError = e.Message;
                            }
                            ddFileFolder = false;
                        }
                    }
                    catch (Exception e)
                    {
                        //  Try to do the delete without the progress percentage
                        GlobalVar.LogController.WriteLog("Exception Delete file/folder to datastore with progress (" + e.Message + "). Now trying to Copy file to datastore in a different way ...");
                        try
                        {
                            IAsyncResult asyncResult = service.BeginDeleteDatastoreFile_Task(fileManager, sourceFileFolder, DatacenterMoRef, null, null);
                            service.EndDeleteDatastoreFile_Task(asyncResult);
                            GlobalVar.LogController.WriteLog(" Delete file/folder file to datastore done successfully");
                            ddFileFolder = true;
                        }
                        catch (Exception e2)
                        {
                            refError = e2.Message;
                            GlobalVar.LogController.WriteLog("Exception Delete file/folder file to datastore (" + e2.Message + ") (4.x).");
                            ddFileFolder = false;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Covers exceptions not handled above, mainly from RetrieveServiceContent,
                // appending one inner message when present.
                refError = e.Message;
                if (e.InnerException != null)
                {
                    refError += " Details: " + e.InnerException.Message;
                }
            }
            return ddFileFolder;
        }
        /// <summary>
        /// Shrinks a virtual disk through the virtual disk manager, using the same version switch,
        /// polling and Begin/End fallback as DeleteDSFolderFile. Its status key DELDSF and all its
        /// log lines match those of DeleteDSFolderFile, so shrink outcomes appear in the log under
        /// delete wording.
        /// </summary>
        internal static bool ShrinkDisk(VimService service, ManagedObjectReference DatacenterMoRef, string sourceFileFolder, out string refError)
        {
            refError = "";
            GlobalVar.LogController.SetStatus("DELDSF", "");

            bool ddFileFolder = false;
            try
            {

                ManagedObjectReference SvcRef = new ManagedObjectReference();
                SvcRef.type = "ServiceInstance";
                SvcRef.Value = "ServiceInstance";
                ServiceContent serviceContent = service.RetrieveServiceContent(SvcRef);

                // The local keeps the name fileManager but holds
                // serviceContent.virtualDiskManager, the object that ShrinkVirtualDisk_Task is
                // called on.
                ManagedObjectReference fileManager = serviceContent.virtualDiskManager;
                dynamic result = null;
                string resultStr = "";

                if (GlobalVar.isVersion4)
                {
                    try
                    {
                        // The two false arguments are the same on all three shrink calls, so the
                        // isVersion4 path, the polled path and the fallback all request an
                        // identical shrink.
                        result = service.BeginShrinkVirtualDisk_Task(fileManager, sourceFileFolder, DatacenterMoRef, false, false, null, null);
                        service.EndShrinkVirtualDisk_Task(result);
                        GlobalVar.LogController.WriteLog("Delete file/folder to datastore done successfully ");
                        ddFileFolder = true;
                    }
                    catch (Exception e)
                    {
                        refError = e.Message;
                        GlobalVar.LogController.WriteLog("Exception Delete file/folder to datastore (" + e.Message + ") (4.x).");
                        ddFileFolder = false;
                    }
                }
                else
                {
                    //  Try to do the shrink with the progress percentage
                    try
                    {
                        result = service.ShrinkVirtualDisk_Task(fileManager, sourceFileFolder, DatacenterMoRef, false, false);

                        // Polls the shrink task under the DELDSF key; "success" sets the flag, and
                        // any other string is kept as error text.
                        resultStr = VmwareAccess.WaitForTask(service, serviceContent, result, null, "DELDSF");
                        if (resultStr == "success")
                        {
                            GlobalVar.LogController.WriteLog("Delete file/folder to datastore done successfully");
                            ddFileFolder = true;
                        }
                        else
                        {
                            GlobalVar.LogController.WriteLog("Error Delete file/folder to datastore");
                            // Keeps a logging failure from reaching the outer fallback catch,
                            // which would otherwise issue the shrink again.
                            try
                            {
                                if (resultStr != "")
                                {
                                    refError = resultStr;
                                    GlobalVar.LogController.WriteLog("Error details Delete file/folder to datastore: " + resultStr);
                                }
                                else
                                {
                                    refError = "Undefined error Delete file/folder to datastore";
                                    GlobalVar.LogController.WriteLog(refError);
                                }
                            }
                            catch (Exception e)
                            {
                                GlobalVar.LogController.WriteLog("Exception reading the Delete file/folder to datastore result: " + e.Message);
                                refError = e.Message;
                            }
                            ddFileFolder = false;
                        }
                    }
                    catch (Exception e)
                    {
                        //  Try to do the delete without the progress percentage
                        GlobalVar.LogController.WriteLog("Exception Delete file/folder to datastore with progress (" + e.Message + "). Now trying to Copy file to datastore in a different way ...");
                        try
                        {
                            IAsyncResult asyncResult = service.BeginShrinkVirtualDisk_Task(fileManager, sourceFileFolder, DatacenterMoRef, false, false, null, null);
                            service.EndShrinkVirtualDisk_Task(asyncResult);
                            GlobalVar.LogController.WriteLog(" Delete file/folder file to datastore done successfully");
                            ddFileFolder = true;
                        }
                        catch (Exception e2)
                        {
                            refError = e2.Message;
                            GlobalVar.LogController.WriteLog("Exception Delete file/folder file to datastore (" + e2.Message + ") (4.x).");
                            ddFileFolder = false;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner handlers, such as from
                // RetrieveServiceContent, and builds refError as message plus " Details: " and the
                // inner message.
                refError = e.Message;
                if (e.InnerException != null)
                {
                    refError += " Details: " + e.InnerException.Message;
                }
            }
            // True only when the polled task reported "success" or a Begin/End shrink call
            // completed without throwing.
            return ddFileFolder;
        }
    }
}
