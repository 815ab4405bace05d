/*
 * Uploads one item to a remote store, checking inputs first and then picking one of several
 * service objects by the value of Owner.RetryCount. Go needs a remote name and either a local file
 * name or an upload stream, joins SourceFile and DestinationFile into one path, and hands the
 * stream to the chosen service with the start byte reset to 0. The cases differ in how an existing
 * item is handled: some probe with GetItemAsync or ExistsAsync and throw 608, some delete or
 * update first, and others pass OverwriteExisting to the service's own UploadAsync. A RetryCount
 * value with no case does nothing and returns without error.
 */
using System;
using System.Threading.Tasks;
namespace BlobStorage
{
  sealed partial class PipelineRunner : ExpectClient, IDirectoryEvents, ISslEvents
  {
    sealed partial class StubStateMachine
    {
    /// <summary>
    /// Runs the whole upload; all state is read from Owner, and failures surface as MailException
    /// codes 604, 611 or 608, or as whatever the service calls throw.
    /// </summary>
    async Task Go()
    {
      TextBuffer3 path = new TextBuffer3();
      if (Owner.SourceFile.GetLength() == 0)
        throw new MailException(604, "Please specify a remote file for upload.");
      // A local file is not required when UploadStream is set, so either source of data passes
      // this check.
      if (Owner.LocalFileName.GetSize() == 0 &&(Owner.UploadStream==null))
        throw new MailException(611, "Please specify a local file for upload.");
      // CombinePath writes the joined remote path into path, which every case below uses directly
      // or splits into folder and name.
      Owner.CombinePath(Owner.SourceFile.GetText(), Owner.DestinationFile.GetText(), path);
      // Unlisted values, such as 5, match no case, so nothing is uploaded and no exception is
      // raised.
      switch (Owner.RetryCount)
      {
        case 0:
          {
            TextBuffer3 folder = new TextBuffer3(), name = new TextBuffer3();
            // Cases 0, 8 and 7 split with true and use the folder through SetFolder; cases 1, 3
            // and 4 split with false and pass folder and name to UploadAsync.
            TransferEngine.SplitPathAndName(path.GetText(), folder, name, true);
            // PrepareFolder runs before SetFolder so the folder text the service receives is the
            // one PrepareFolder may have changed.
            Owner.PrepareFolder(folder);
            ((TransferEngine)(Owner.MoveService)).SetStartByte(0);
            Owner.MoveService.SetFolder(folder.GetText());
            if (!Owner.OverwriteExisting)
            {
              bool exists = false;
              // Existence is inferred: if GetItemAsync returns, the item exists; a MailException
              // is taken as "not found" and swallowed, while any other exception type still
              // propagates.
              try
              {
                await Owner.MoveService.GetItemAsync(name.GetText()); exists = true;
              }
              catch (MailException)
              {
              }
              if (exists) 
                throw new MailException(608, "Item with the same name already exists.");
            }
            // The stream is set only after the existence check, so a 608 failure leaves the
            // service's stream untouched.
            await Owner.MoveService.SetUploadStreamAsync(Owner.UploadStream);
            await Owner.MoveService.UploadAsync(name.GetText());
          }
          break;
        case 6:
          // No existence check here and OverwriteExisting is not consulted; the service gets the
          // full path.
          await Owner.AuthService.SetUploadStreamAsync(Owner.UploadStream); Owner.AuthService.SetStartByte(0);
          await Owner.AuthService.UploadAsync(path.GetText());
          break;
        case 11:
          await Owner.DeleteService.SetUploadStreamAsync(Owner.UploadStream); Owner.DeleteService.SetStartByte(0);
          await Owner.DeleteService.UploadAsync(path.GetText());
          break;
        case 12:
          await Owner.CopyService.SetUploadStreamAsync(Owner.UploadStream); ((TransferEngine)(Owner.CopyService)).SetStartByte(0);
          // OverwriteExisting is handed to the service, so the clash decision is left to
          // CopyService rather than made here.
          await Owner.CopyService.UploadAsync(path.GetText(), Owner.OverwriteExisting);
          break;
        case 1:
          {
            TextBuffer3 folder = new TextBuffer3(), name = new TextBuffer3();
            bool update = false;
            // With an existing item: overwrite plus UpdateExisting updates it in place, overwrite
            // alone deletes it before a fresh upload, and no overwrite throws 608.
            if ((await Owner.ExportService.ExistsAsync(path.GetText())))
            {
              if (Owner.OverwriteExisting )
              {
                if (Owner.UpdateExisting)
                  update = true;
                else
                  await Owner.ExportService.DeleteAsync(path.GetText());
              }
              else
              {
                throw new MailException(608, "Item with the same name already exists.");
              }
            }
            await Owner.ExportService.SetUploadStreamAsync(Owner.UploadStream); ((TransferEngine)(Owner.ExportService)).SetStartByte(0);
            // Update takes the full path, while a new upload takes folder and name separately.
            if (update)
              await Owner.ExportService.UpdateAsync(path.GetText());
            else
            {
              TransferEngine.SplitPathAndName(path.GetText(), folder, name, false);
              await Owner.ExportService.UploadAsync(folder.GetText(), name.GetText());
            }
          }
          break;
        case 8:
          {
            TextBuffer3 folder = new TextBuffer3(), name = new TextBuffer3();
            // Same sequence as case 0, using ArchiveService.
            TransferEngine.SplitPathAndName(path.GetText(), folder, name, true);
            Owner.PrepareFolder(folder);
            ((TransferEngine)(Owner.ArchiveService)).SetStartByte(0);
            Owner.ArchiveService.SetFolder(folder.GetText());
            if (!Owner.OverwriteExisting )
            {
              bool exists = false;
              try
              {
                await Owner.ArchiveService.GetItemAsync(name.GetText()); exists = true;
              }
              catch (MailException)
              {
              }
              if (exists) 
                throw new MailException(608, "Item with the same name already exists.");
            }
            await Owner.ArchiveService.SetUploadStreamAsync(Owner.UploadStream);
            await Owner.ArchiveService.UploadAsync(name.GetText());
          }
          break;
        case 2:
          {
            // clash starts as the negation of OverwriteExisting, so ExistsAsync is only called
            // when overwriting is off; with overwrite on, no remote check is made.
            bool clash = !Owner.OverwriteExisting ;
            if (clash)
            {
              clash = await Owner.ListService.ExistsAsync(path.GetText());
            }
            if (clash)
              throw new MailException(608, "Item with the same name already exists.");
            await Owner.ListService.SetUploadStreamAsync(Owner.UploadStream);
            Owner.ListService.SetStartByte(0);
            await Owner.ListService.UploadAsync(path.GetText());
          }
          break;
        case 3:
          {
            TextBuffer3 folder = new TextBuffer3(), name = new TextBuffer3();
            // Like case 1 but with no update option: an existing item is always deleted when
            // overwriting is allowed.
            if ((await Owner.InfoService.ExistsAsync(path.GetText())))
            {
              if (Owner.OverwriteExisting )
              {
               await Owner.InfoService.DeleteAsync(path.GetText());
              }
              else
                throw new MailException(608, "Item with the same name already exists.");
            }
            await Owner.InfoService.SetUploadStreamAsync(Owner.UploadStream); Owner.InfoService.SetStartByte(0);
            TransferEngine.SplitPathAndName(path.GetText(), folder, name, false);
            await Owner.InfoService.UploadAsync(folder.GetText(), name.GetText());
          }
          break;
        case 9:
          {
            await Owner.ExistsService.SetUploadStreamAsync(Owner.UploadStream); ((TransferEngine)(Owner.ExistsService)).SetStartByte(0);
            // As in case 12, the overwrite decision is passed to the service.
            await Owner.ExistsService.UploadAsync(path.GetText(), Owner.OverwriteExisting );
          }
          break;
        case 10:
          {
            // Same check as case 2: an existing path throws 608 only when OverwriteExisting is
            // false.
            bool clash = !Owner.OverwriteExisting;
            if (clash)
            {
              clash = await Owner.LogService.ExistsAsync(path.GetText());
            }
            if (clash)
              throw new MailException(608, "Item with the same name already exists.");
            await Owner.LogService.SetUploadStreamAsync(Owner.UploadStream);
            Owner.LogService.SetStartByte(0);
            await Owner.LogService.UploadAsync(path.GetText());
          }
          break;
        case 13:
          await Owner.NotifyService.SetUploadStreamAsync(Owner.UploadStream);
          ((TransferEngine)(Owner.NotifyService)).SetStartByte(0);
          // NotifyService, like SessionService below, receives the full path and the overwrite
          // flag.
          await Owner.NotifyService.UploadAsync(path.GetText(), Owner.OverwriteExisting );
          break;
        case 14:
          await Owner.SessionService.SetUploadStreamAsync(Owner.UploadStream);
          ((TransferEngine)(Owner.SessionService)).SetStartByte(0);
          await Owner.SessionService.UploadAsync(path.GetText(), Owner.OverwriteExisting );
          break;
        case 4:
          {
            TextBuffer3 folder = new TextBuffer3(), name = new TextBuffer3();
            // Same clash check as case 2, but the upload then uses the split folder and name.
            bool clash = !Owner.OverwriteExisting;
            if (clash)
            {
              clash = await Owner.ConfigService.ExistsAsync(path.GetText());
            }
            if (clash)
              throw new MailException(608, "Item with the same name already exists.");
            await Owner.ConfigService.SetUploadStreamAsync(Owner.UploadStream); Owner.ConfigService.SetStartByte(0);
            TransferEngine.SplitPathAndName(path.GetText(), folder, name, false);
            await Owner.ConfigService.UploadAsync(folder.GetText(), name.GetText());
          }
          break;
        case 7:
          {
            TextBuffer3 folder = new TextBuffer3(), name = new TextBuffer3();
            // Same probe-then-upload sequence as cases 0 and 8, using BackupService.
            TransferEngine.SplitPathAndName(path.GetText(), folder, name, true);
            Owner.PrepareFolder(folder);
            ((TransferEngine)(Owner.BackupService)).SetStartByte(0);
            Owner.BackupService.SetFolder(folder.GetText());
            if (!Owner.OverwriteExisting)
            {
              bool exists = false;
              try
              {
                // GetItemAsync returning normally marks the item as existing; only a MailException
                // is treated as absence.
                await Owner.BackupService.GetItemAsync(name.GetText()); exists = true;
              }
              catch (MailException)
              {
              }
              if (exists) 
                throw new MailException(608, "Item with the same name already exists.");
            }
            await Owner.BackupService.SetUploadStreamAsync(Owner.UploadStream);
            await Owner.BackupService.UploadAsync(name.GetText());
          }
          break;
      }
    }
    }
  }
}
