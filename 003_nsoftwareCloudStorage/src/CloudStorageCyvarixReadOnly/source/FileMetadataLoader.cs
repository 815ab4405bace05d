namespace BlobStorage {
    using System;
    using System.Threading.Tasks;
    using System.Security.Cryptography;

    using BlobStorage;

    internal sealed partial class FileMetadataLoader: ElementAccessor, IItemListEvents, IBaseTransferEvents, ISslEvents {
        /// <summary>
        /// FinishAsync takes no path, so each read depends on the ExistsPathAsync call just before
        /// it; keep every check and read together as a pair. A field whose path is absent is left
        /// unset on the writer.
        /// </summary>
        private async Task LoadItemFieldsAsync(string itemId, ItemFieldWriter fieldWriter) {
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "CreatorFirstName")) {
                fieldWriter.SetCreatorFirstName(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "CreatorLastName")) {
                fieldWriter.SetCreatorLastName(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "CreationDate")) {
                fieldWriter.SetCreationDate(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "ItemID")) {
                fieldWriter.SetItemId(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "DisplayName")) {
                fieldWriter.SetDisplayName(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "Path")) {
                fieldWriter.SetPath(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "ItemType")) {
                fieldWriter.SetItemType(ParseItemType(FinishAsync()));
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "Size")) {
                fieldWriter.SetSize(((ElementAccessor)this).GetEcdheCurves());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "ParentID")) {
                fieldWriter.SetParentId(FinishAsync());
            }
        }

        /// <summary>
        /// Same pattern as LoadItemFieldsAsync: each FinishAsync reads the field found by the check
        /// right before it, and missing fields stay unset.
        /// </summary>
        private async Task LoadContactFieldsAsync(string itemId, ContactFieldWriter writer) {
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "Id")) {
                writer.SetId(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "FirstName")) {
                writer.SetFirstName(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "LastName")) {
                writer.SetLastName(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "Company")) {
                writer.SetCompany(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "Email")) {
                writer.SetEmail(FinishAsync());
            }
            if (await ((ElementAccessor)this).ExistsPathAsync(itemId, "CreatedDate")) {
                writer.SetCreatedDate(FinishAsync());
            }
        }

        private async Task LoadFolderPageAsync(string folderPath) {
            // The page replaces what was collected before. The paths built below are 1-based, and
            // folderPath is used as a direct prefix, so it needs its trailing separator: "P/" with
            // index 0 gives "P/value/[1]/".
            RequestBuffer.Clear();
            TextBuffer3 urlBuilder = new TextBuffer3();
            TextBuffer3 countBuilder = new TextBuffer3();
            await ReadValueAsync(folderPath, "odata.count", countBuilder);
            // GetInt is called again on every pass, and a count of zero loads nothing.
            for (int index = 0; index < countBuilder.GetInt(); index++) {
                urlBuilder.SetText(folderPath);
                urlBuilder.Append("value/[");
                urlBuilder.AppendInt(index + 1);
                urlBuilder.Append("]/");
                await LoadItemAsync(urlBuilder.GetText());
            }
        }

        private async Task LoadFlaggedPageAsync(string folderPath) {
            // This clears the previous page before refilling. The paths are 1-based, as in
            // LoadFolderPageAsync.
            FlaggedItems.Clear();
            TextBuffer3 urlBuilder = new TextBuffer3();
            TextBuffer3 countBuilder = new TextBuffer3();
            await ReadValueAsync(folderPath, "odata.count", countBuilder);
            for (int index = 0; index < countBuilder.GetInt(); index++) {
                urlBuilder.SetText(folderPath);
                urlBuilder.Append("value/[");
                urlBuilder.AppendInt(index + 1);
                urlBuilder.Append("]/");
                await LoadEntryAsync(urlBuilder.GetText(), true);
            }
        }

        private async Task LoadSubfolderPageAsync(string folderPath) {
            Subfolders.Clear();
            TextBuffer3 urlBuilder = new TextBuffer3();
            TextBuffer3 countBuilder = new TextBuffer3();
            await ReadValueAsync(folderPath, "odata.count", countBuilder);
            for (int index = 0; index < countBuilder.GetInt(); index++) {
                urlBuilder.SetText(folderPath);
                urlBuilder.Append("value/[");
                urlBuilder.AppendInt(index + 1);
                urlBuilder.Append("]/");
                await LoadSubfolderAsync(urlBuilder.GetText());
            }
        }

        private async Task LoadListPageAsync(string folderPath) {
            ListEntries.Clear();
            TextBuffer3 urlBuilder = new TextBuffer3();
            TextBuffer3 countBuilder = new TextBuffer3();
            await ReadValueAsync(folderPath, "odata.count", countBuilder);
            for (int index = 0; index < countBuilder.GetInt(); index++) {
                urlBuilder.SetText(folderPath);
                urlBuilder.Append("value/[");
                urlBuilder.AppendInt(index + 1);
                urlBuilder.Append("]/");
                await LoadListEntryAsync(urlBuilder.GetText());
            }
        }

        private async Task ReadJsonResultsAsync() {
            RequestBuffer.Clear();
            TextBuffer3 urlBuilder = new TextBuffer3();
            // SetPath decides what the next accessor call reads, so totalCount has to be taken
            // before switching to PartialResults.
            SetPath("/json/Results");
            int totalCount = ((ElementAccessor)this).GetTimeout();
            SetPath("/json/PartialResults");
            // When the flag is set, the offset adds up across calls: an offset of 50 plus 25
            // results gives 75. Otherwise the offset restarts at 0.
            if (((ElementAccessor)this).GetLocalFileName()) {
                ResultOffset = ResultOffset + totalCount;
            } else {
                ResultOffset = 0;
            }
            for (int index = 0; index < totalCount; index++) {
                urlBuilder.SetText("/json/");
                urlBuilder.Append("Results/[");
                urlBuilder.AppendInt(index + 1);
                urlBuilder.Append("]/");
                await LoadResultAsync(urlBuilder.GetText());
            }
        }

        private async Task RunSyncAsync() {
            // This is captured before any state changes. An active transfer with StartByte > 0 is
            // a resume, so the existing temp file is reused, not written again.
            bool hasPendingChanges = ((TransferEngine)this).TransferActive && StartByte > 0L;
            RemainingLength = GetRemainingLength(PendingData);
            bool outputStarted = false;
            if (RemainingLength > 0L && HasPendingData2()) {
                if (!hasPendingChanges) {
                    ReadTempPath(TempPath);
                    await EncryptFileAsync(TempPath.GetText(), true, PendingData, UploadStream);
                }
                // This also covers the resume case, so the temp file is deleted at the end and
                // RemainingLength becomes the temp file's length, not the source's.
                outputStarted = true;
                RemainingLength = GetFileLength(TempPath.GetText());
            }
            ResetBuffers();
            DebugLogging = true;
            try {
                // Action 7 runs only at the start of a transfer, never on a resume.
                if (StartByte == 0L) {
                    await RunActionAsync(7);
                }
                if (((TransferEngine)this).TransferActive) {
                    // The fragment list is built only once; if FragmentSize already holds data, it
                    // is kept.
                    if (FragmentSize.GetLength() == 0) {
                        BuildFragmentList((ByteBuffer3)null, TempPath.GetText(), FragmentSize);
                    }
                    await SendFileAsync(RemainingLength, PendingData, TempPath.GetText());
                } else {
                    await RunActionAsync(8);
                }
            } finally {
                // DebugLogging is reset even when the send throws.
                if (!((TransferEngine)this).TransferActive) {
                    EndProgress();
                }
                DebugLogging = false;
            }
            // This cleanup runs only when the try block completes without an exception.
            if (outputStarted) {
                DeleteLocalFile(TempPath.GetText());
                TempPath.Clear();
            }
            ResetSession2();
            ResponseData.Clear();
            ResponseText.Clear();
            FragmentSize.Clear();
            SyncPending = false;
            RemainingLength = 0L;
        }
    }
}
