/*
 * Renames a remote item by checking that a source file is set, preparing a path buffer from the
 * new name, and then handing the rename to one of several service objects. The service is chosen
 * by the integer in RetryCount. Some cases split both paths into name and parent parts first.
 * Others reset their service before the call, and the rest pass both paths straight through.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
  /// <summary>
  ///   The CloudStorage component is a controller for cloud storage providers.
  /// </summary>
  internal sealed partial class PipelineRunner : ExpectClient,IDirectoryEvents,ISslEvents{
    /// <summary> 
    ///   This method renames a remote file or directory.
    /// </summary>
    /// <param name="NewPath">The new name.</param>
    /// <remarks>
    /// 	Renames the item on the current provider designated by the remote file.
    /// </remarks>
    private async Task RenameAsync(string NewPath) {
      // PathBuffer starts out holding NewPath's text. After L and B run on it, its text is what
      // every case passes as the first path, while NewPath itself is passed as the second.
      TextBuffer3 PathBuffer = new TextBuffer3();

      PathBuffer.m(NewPath);

      // If SourceFile.H() returns zero, error 604 is thrown before any buffer work or service call
      // happens.
      if (SourceFile.H() == 0)
        throw new MailException(604, "Please specify a remote file for rename.");

      PathBuffer.L();

      // B gets the source, the destination and PathBuffer. It has to run before the switch because
      // every case reads PathBuffer.T().
      B(this.SourceFile.T(),this.DestinationFile.T(),PathBuffer);

      {
        // A value of 5, or any value outside 0 to 14, matches no case, so the method returns
        // without calling any service.
        switch (RetryCount) {
          case 0:
          TextBuffer3 SourceBuffer = (new TextBuffer3());
          TextBuffer3 SourceParent = (new TextBuffer3());
          TextBuffer3 TargetBuffer = (new TextBuffer3());
          TextBuffer3 TargetParent = (new TextBuffer3());
          // Cases 0, 7 and 8 split both paths into a name and a parent, and pass each name buffer
          // through ih. The source name then goes to r, and the source parent plus the target name
          // and parent go to n.
          TransferEngine.SplitPathAndName(PathBuffer.T(),SourceBuffer,SourceParent,true);
          TransferEngine.SplitPathAndName(NewPath,TargetBuffer,TargetParent,true);
          ih(TargetBuffer);
          ih(SourceBuffer);
          MoveService.r(SourceBuffer.T());
          await MoveService.n(SourceParent.T(),TargetBuffer.T(),TargetParent.T());
          break;
          case 1:
          ((TransferEngine)ExportService).Release().I();
          // Cases 1 to 4 and case 10 call Release().I() on their service cast to TransferEngine
          // before renaming. If that service is not a TransferEngine, the cast throws
          // InvalidCastException.
          await ExportService.s(PathBuffer.T(),NewPath);
          break;
          case 2:
          ((TransferEngine)ListService).Release().I();
          await ListService.o(PathBuffer.T(),NewPath);
          break;
          case 3:
          ((TransferEngine)InfoService).Release().I();
          await InfoService.B(PathBuffer.T(),NewPath);
          break;
          case 4:
          ((TransferEngine)ConfigService).Release().I();
          await ConfigService.i(PathBuffer.T(),NewPath);
          break;
          // Cases 6, 9 and 11 to 14 pass both full paths to their service without any preparation.
          case 6:
          await AuthService.T(PathBuffer.T(),NewPath);
          break;
          case 7:
          TextBuffer3 AltSourceBuffer = (new TextBuffer3());
          TextBuffer3 AltSourceParent = (new TextBuffer3());
          TextBuffer3 AltTargetBuffer = (new TextBuffer3());
          TextBuffer3 AltTargetParent = (new TextBuffer3());
          TransferEngine.SplitPathAndName(PathBuffer.T(),AltSourceBuffer,AltSourceParent,true);
          TransferEngine.SplitPathAndName(NewPath,AltTargetBuffer,AltTargetParent,true);
          ih(AltSourceBuffer);
          ih(AltTargetBuffer);
          BackupService.r(AltSourceBuffer.T());
          await BackupService.n(AltSourceParent.T(),AltTargetBuffer.T(),AltTargetParent.T());
          break;
          case 8:
          TextBuffer3 OldSourceBuffer = (new TextBuffer3());
          TextBuffer3 OldSourceParent = (new TextBuffer3());
          TextBuffer3 OldTargetBuffer = (new TextBuffer3());
          TextBuffer3 OldTargetParent = (new TextBuffer3());
          TransferEngine.SplitPathAndName(PathBuffer.T(),OldSourceBuffer,OldSourceParent,true);
          TransferEngine.SplitPathAndName(NewPath,OldTargetBuffer,OldTargetParent,true);
          ih(OldTargetBuffer);
          ih(OldSourceBuffer);
          ArchiveService.r(OldSourceBuffer.T());
          await ArchiveService.n(OldSourceParent.T(),OldTargetBuffer.T(),OldTargetParent.T());
          break;
          case 9:
          await ExistsService.L(PathBuffer.T(),NewPath);
          break;
          case 10:
          ((TransferEngine)LogService).Release().I();
          // This call is not awaited, so the method does not wait for it to finish.
          LogService.R(PathBuffer.T(),NewPath);
          break;
          case 11:
          await DeleteService.n(PathBuffer.T(),NewPath);
          break;
          case 12:
          await CopyService.s(PathBuffer.T(),NewPath);
          break;
          case 13:
          await NotifyService.R(PathBuffer.T(),NewPath);
          break;
          case 14:
          await SessionService.i(PathBuffer.T(),NewPath);
          break;
        }
      }
    }
  }
}
