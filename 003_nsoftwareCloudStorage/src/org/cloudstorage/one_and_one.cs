/*
 * Builds and sends one listing request: folder listing for modes 0 and 1, revision listing for
 * mode 2, or search for mode 3. It then parses the reply and, for modes 0, 1 and 3, stores the
 * paging cursor. The cursor fields resourceMarker, startCursor, changeMarker and searchMarker
 * decide whether a call starts fresh or continues. lastListMode carries the mode from one call to
 * the next, so entries from consecutive pages of the same mode can be kept together.
 */
using System.Threading.Tasks;

namespace BlobStorage {
internal partial class DropboxClient : ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents
{
    internal async Task ListItemsAsync(int mode, string path, string query)
    {
        TextBuffer3 request = new TextBuffer3();
        TextBuffer3 optionsBuilder = new TextBuffer3();
        // continuing records whether this request resumes an earlier cursor, and later decides
        // whether resourceEntries is cleared.
        bool continuing = false;
        base.ConfigureBuilder();
        await Builder.StartObjectAsync();
        switch (mode)
        {
            case 0:
            case 1:
            {
                TextBuffer3 cursorBuilder = new TextBuffer3();
                // Mode 1 uses only changeMarker. Mode 0 prefers resourceMarker and falls back to
                // startCursor, which still sends a cursor request but leaves continuing false.
                if (mode == 1)
                {
                    continuing = changeMarker.GetLength() > 0;
                    cursorBuilder.Assign(changeMarker);
                }
                else
                {
                    continuing = resourceMarker.GetLength() > 0;
                    cursorBuilder.Assign(continuing ? resourceMarker : startCursor);
                }
                request.Set("https://api.dropboxapi.com/2/files/list_folder");
                // Any non-empty cursor switches to the /continue endpoint and sends only the
                // cursor, so the folder options below go out only on a fresh listing.
                if (cursorBuilder.GetLength() > 0)
                {
                    request.Append("/continue");
                    await SendHeadersAsync("cursor", cursorBuilder.GetText());
                }
                else
                {
                    await SendHeadersAsync("path", path);
                    await AddBoolAsync("recursive", Recursive);
                    await AddBoolAsync("include_deleted", IncludeDeleted);
                    await AddBoolAsync("include_mounted_folders", IncludeMountedFolders);
                    if (ListLimit > 0)
                    {
                        await AddIntAsync("limit", ListLimit);
                    }
                }
                break;
            }
            case 2:
            {
                // A non-zero RevisionMode is used as given. When it is 0, an id-style path selects
                // 2 and any other path selects 1.
                int revisionMode = RevisionMode != 0 ? RevisionMode : IsIdPath(path) ? 2 : 1;
                request.Set("https://api.dropboxapi.com/2/files/list_revisions");
                WriteRevisionMode(revisionMode, optionsBuilder);
                await SendHeadersAsync("path", path);
                await SendHeadersAsync("mode", optionsBuilder.GetText());
                if (RevisionLimit > 0)
                {
                    await AddIntAsync("limit", RevisionLimit);
                }
                break;
            }
            case 3:
            {
                if (searchMarker.GetLength() > 0)
                {
                    continuing = true;
                    request.Set("https://api.dropboxapi.com/2/files/search/continue_v2");
                    await SendHeadersAsync("cursor", searchMarker.GetText());
                }
                else
                {
                    StringList categoryFilter = new StringList();
                    request.Set("https://api.dropboxapi.com/2/files/search_v2");
                    await SendHeadersAsync("query", query);
                    // The search options form a nested object, which is closed before the outer
                    // object is closed after the switch.
                    await Builder.WriteNameAsync("options");
                    await Builder.StartObjectAsync();
                    await AddPairAsync("path", path, 2);
                    WriteFileStatus(SearchFileStatus, optionsBuilder);
                    await SendHeadersAsync("file_status", optionsBuilder.GetText());
                    await AddBoolAsync("filename_only", SearchFilenameOnly);
                    SplitInto(SearchFileCategories.GetText(), ",", categoryFilter);
                    await AppendSegmentsAsync("file_categories", categoryFilter, 2);
                    SplitInto(SearchFileExtensions.GetText(), ",", categoryFilter);
                    await AppendSegmentsAsync("file_extensions", categoryFilter, 2);
                    if (SearchMaxResults > 0)
                    {
                        await AddIntAsync("max_results", SearchMaxResults);
                    }
                    await Builder.EndObjectAsync();
                }
                break;
            }
        }
        await Builder.EndObjectAsync();
        await SendHeaderAsync(request.GetText(), 2, Builder.ToJson());
        // Existing entries are kept only when AccumulatePages is set, the previous call used the
        // same mode, and this call continues a cursor. For example, a continuing mode 3 call that
        // follows a mode 0 call clears them.
        if (!(AccumulatePages && lastListMode == mode) || !continuing)
        {
            resourceEntries.Clear();
        }
        await ParseListResponseAsync();
        // Revision listings store no cursor, so mode 2 skips this block.
        if (mode != 2)
        {
            bool hasMoreRaw = await base.ExtractHeader("/json/has_more");
            // The paging flag counts as true only when the has_more lookup succeeds and the second
            // base check also passes.
            bool hasMore = hasMoreRaw && base.GetLocalFileName();
            switch (mode)
            {
                case 0:
                {
                    bool cursorExists = hasMore && await base.ExtractHeader("/json/cursor");
                    // When more pages remain, mode 0 stores the cursor as resourceMarker and
                    // empties startCursor. When the listing is finished it does the reverse, so
                    // the next mode 0 call resumes from the final cursor.
                    SetResourceMarker(cursorExists ? base.FinishAsync() : "");
                    bool cursorNeeded = !hasMore && await base.ExtractHeader("/json/cursor");
                    SetStartCursor(cursorNeeded ? base.FinishAsync() : "");
                    break;
                }
                case 1:
                {
                    bool cursorPresent = hasMore && await base.ExtractHeader("/json/cursor");
                    // Modes 1 and 3 keep a cursor only while more pages remain, so a finished
                    // listing empties the marker and the next call starts fresh.
                    SetChangeMarker(cursorPresent ? base.FinishAsync() : "");
                    break;
                }
                case 3:
                {
                    bool cursorPresent = hasMore && await base.ExtractHeader("/json/cursor");
                    SetSearchMarker(cursorPresent ? base.FinishAsync() : "");
                    break;
                }
            }
        }
        // The mode is recorded last so the next call can tell whether it follows a call of the
        // same mode.
        lastListMode = mode;
    }
}
}
