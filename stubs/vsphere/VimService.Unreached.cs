// Stand-in for the vSphere vim25 web service proxy (VimService): the calls that ZenneTo's code makes but that none of
// its jobs (inventory, datastores, backup, restore, register) reaches on the stand-in host; they throw NotImplementedException.
using System;
using System.Web.Services.Protocols;

namespace ZenneTo
{
    public partial class VimService : SoapHttpClientProtocol
    {
        public dynamic BeginCloneVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndCloneVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic CloneVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic CopyDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic SearchDatastoreSubFolders_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic AnswerVM(params object[] a) { throw new NotImplementedException(); }
        public dynamic CancelTask(params object[] a) { throw new NotImplementedException(); }
        public dynamic UnregisterVM(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginPowerOnMultiVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndPowerOnMultiVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginPowerOnVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndPowerOnVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic ShutdownGuest(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginPowerOffVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndPowerOffVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic PowerOffVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic DeleteFileInGuest(params object[] a) { throw new NotImplementedException(); }
        public dynamic InitiateFileTransferToGuest(params object[] a) { throw new NotImplementedException(); }
        public dynamic StartProgramInGuest(params object[] a) { throw new NotImplementedException(); }
        public dynamic CreateSnapshotEx_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginCreateSnapshot_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndCreateSnapshot_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginRemoveSnapshot_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndRemoveSnapshot_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic PowerOnMultiVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic CreateVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginCreateVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndCreateVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginReconfigVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndReconfigVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic ReconfigVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginRegisterVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndRegisterVM_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginRebootGuest(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndRebootGuest(params object[] a) { throw new NotImplementedException(); }
        public dynamic QueryHostConnectionInfo(params object[] a) { throw new NotImplementedException(); }
        public dynamic CreateFilter(params object[] a) { throw new NotImplementedException(); }
        public dynamic WaitForUpdates(params object[] a) { throw new NotImplementedException(); }
        public dynamic DestroyPropertyFilter(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginMoveDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndMoveDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginDeleteDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndDeleteDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic DeleteDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic BeginShrinkVirtualDisk_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic EndShrinkVirtualDisk_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic ShrinkVirtualDisk_Task(params object[] a) { throw new NotImplementedException(); }
        public dynamic MoveDatastoreFile_Task(params object[] a) { throw new NotImplementedException(); }
    }
}
