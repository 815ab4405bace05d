/*
 * Keeps a cache that maps slash-separated paths to ids and wraps operations of the
 * DriveFileService base so each public method first turns a path into an id. ResolveIdAsync looks
 * in the cache first, reloading the root entry when the cache is empty. On a miss it resolves the
 * parent recursively and pages through that parent's children with an "in parents" query, caching
 * each child it sees. After an operation the cache is updated: entries are removed, either one
 * path or recursively in OpenPathAsync, new children are added, or ImportEntry re-adds an entry
 * under its new subject.
 */
namespace BlobStorage {
using BlobStorage;
using System;
using System.IO;
using System.Threading.Tasks;
internal sealed class SyncSession : DriveFileService {
    private PipelineRunner pipeline;
    public Boolean isBusy;
    /// <summary>
    /// ids and paths are parallel lists: the id at index i belongs to the path at index i, so every
    /// add and remove changes both at the same index.
    /// </summary>
    private StringList ids = new StringList();
    private StringList paths = new StringList();
    /// <summary>
    /// runner may be null, and OnPrepared checks for that before using it.
    /// </summary>
    public SyncSession(Object first, Object second, PipelineRunner runner) : base(first, second) {
        pipeline = runner;
        isBusy = false;
    }
    protected internal override void OnPrepared(TextBuilder builder) {
        if (pipeline != null) pipeline.m(builder);
    }
    /// <summary>
    /// Clears both lists before adding the root, so the cache restarts with exactly one entry, "/"
    /// at index 0, whose id comes from the entry that AddPermissionEntryAsync filled for "root".
    /// </summary>
    private async Task LoadRootAsync() {
        this.ids.Clear();
        this.paths.Clear();
        ShareInfo root = new ShareInfo();
        await this.AddPermissionEntryAsync("root", "id", root);
        this.ids.AddText(root.GetLabel());
        this.paths.AddText("/");
    }
    /// <summary>
    /// A path that is already cached is ignored, so the first id seen for it is kept.
    /// </summary>
    private void AddMapping(String path, String id) {
        if (this.paths.IndexOf(path) < 0) {
            this.paths.AddText(path);
            this.ids.AddText(id);
        }
    }
    private void RemoveMapping(String path, Boolean recursive) {
        if (recursive) {
            TextBuffer3 current = new TextBuffer3();
            // After a removal the index steps back so the element that shifted into the freed slot
            // is not skipped, and GetCount is reread each pass because the list shrinks.
            for (Int32 index = 0; index < this.paths.GetCount(); index++) {
                current.m(this.paths.GetString(index));
                if (current.TT(path)) {
                    this.paths.RemoveAt(index);
                    this.ids.RemoveAt(index);
                    index--;
                }
            }
        }else {
            Int32 found = this.paths.IndexOf(path);
            if (found > -1) {
                this.paths.RemoveAt(found);
                this.ids.RemoveAt(found);
            }
        }
    }
    /// <summary>
    /// On a cache miss id is left untouched, so callers pass a fresh buffer.
    /// </summary>
    private void FindCachedId(String path, TextBuffer3 id) {
        // When this.o(path) is zero the lookup uses "/", which is the key LoadRootAsync stores for
        // the root.
        if (this.o(path) == 0) path = "/";
        Int32 index = this.paths.IndexOf(path);
        if (index > -1) {
            id.m(this.ids.GetString(index));
        }
    }
    /// <summary>
    /// Resolves from the top down by recursion, and each level caches the children it lists, so
    /// later lookups of siblings hit the cache without a query.
    /// </summary>
    private async Task ResolveIdAsync(String path, TextBuffer3 id, Boolean reload) {
        if (reload || this.paths.GetCount() == 0) await this.LoadRootAsync();
        this.FindCachedId(path, id);
        if (id.H() == 0) {
            TextBuffer3 parent = new TextBuffer3();
            TextBuffer3 name = new TextBuffer3();
            TextBuffer3 child = new TextBuffer3();
            TransferEngine.SplitPathAndName(path, parent, name, false);
            await this.ResolveIdAsync(parent.T(), id, false);
            // If the parent did not resolve, it returns without throwing and leaves the check of
            // id to the caller.
            if (id.H() <= 0) {
                return;
            }
            TextBuffer3 query = new TextBuffer3();
            this.GetPendingPermissions().Clear();
            // For a parent id X1 the query text is 'X1' in parents.
            query.W('\'');
            query.a(id.T());
            query.a("' in parents");
            await base.UploadFileAsync("q", query.T());
            Boolean found = false;
            // Pages with ValidateAsync while this.o(GetFileTitle()) is positive. The break leaves
            // only the foreach, so the remaining pages are still read and their children cached.
            do {
                await this.ValidateAsync();
                foreach (Object item in this.GetPermissionEntries()) {
                    ShareInfo entry = (ShareInfo) (item);
                    // child is rebuilt from the parent on every entry as parent, '/', subject.
                    child.m(parent.T());
                    child.W('/');
                    child.a(entry.GetSubject());
                    this.AddMapping(child.T(), entry.GetLabel());
                    if (child.o(path)) {
                        id.m(entry.GetLabel());
                        found = true;
                        break;
                    }
                }
            }while (this.o(this.GetFileTitle()) > 0);
            // A missing child raises MailException with code 604 and the path in the message.
            if (!found) {
                id.L();
                TextBuffer3 message = new TextBuffer3();
                message.m("File not found: ");
                message.a(path);
                throw new MailException(604, message.T());
            }
            query = null;
            parent = null;
            name = null;
            child = null;
        }
    }
    public async Task SetRegion(String path) {
        TextBuffer3 id = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            await this.DeleteFileAsync(id.T());
            this.RemoveMapping(path, false);
        }
    }
    public async Task SetPath(String path) {
        TextBuffer3 id = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            await this.CopyFileAsync(id.T(), "");
        }
    }
    /// <summary>
    /// Reports whether the path resolves. A MailException thrown for a missing child is swallowed
    /// and gives false, while other exceptions still propagate.
    /// </summary>
    public async Task<Boolean> SetDebugName(String path) {
        TextBuffer3 id = new TextBuffer3();
        try {
            await this.ResolveIdAsync(path, id, false);
        } catch (MailException) {
        }
        return id.H() > 0;
    }
    public async Task SetFolderId(String path) {
        TextBuffer3 id = new TextBuffer3();
        // isBusy is cleared in finally so a failed resolve does not leave it set. It covers only
        // resolution, not the listing that follows.
        this.isBusy = true;
        try {
            await this.ResolveIdAsync(path, id, false);
        } finally {
            this.isBusy = false;
        }
        if (id.H() > 0) {
            TextBuffer3 query = new TextBuffer3();
            this.GetPendingPermissions().Clear();
            query.W('\'');
            query.a(id.T());
            query.a("' in parents");
            await base.UploadFileAsync("q", query.T());
            // Pages the same way as ResolveIdAsync, but the listed entries are not cached here.
            do {
                await this.ValidateAsync();
            }while (this.o(this.GetFileTitle()) > 0);
        }
    }
    /// <summary>
    /// Has the same parameter types as the base UploadFileAsync, so it hides that method. The query
    /// calls therefore use base. to reach the base version instead of this one.
    /// </summary>
    public async Task UploadFileAsync(String path, String localFile) {
        TextBuffer3 id = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            ShareInfo entry = new ShareInfo();
            TextBuffer3 childPath = new TextBuffer3();
            String newId = await this.GetFileContentAsync(localFile, id.T());
            await this.AddPermissionEntryAsync(newId, "*", entry);
            childPath.m(path);
            childPath.W('/');
            childPath.a(entry.GetSubject());
            // The new entry is cached under path, '/', its subject, with its label as the id.
            this.AddMapping(childPath.T(), entry.GetLabel());
        }
    }
    public async Task OpenPathAsync(String path) {
        TextBuffer3 id = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            await this.DeleteFileAsync(id.T());
            // Removes recursively here, unlike SetRegion, so cached paths matched under this one
            // are dropped too.
            this.RemoveMapping(path, true);
        }
    }
    public async Task ImportEntry(String path, String newName) {
        TextBuffer3 id = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            ShareInfo entry = new ShareInfo();
            TextBuffer3 parent = new TextBuffer3();
            TextBuffer3 name = new TextBuffer3();
            // The fetched entry gets newName as its subject and becomes the only permission entry
            // before its label is passed to ListSharedDrivesAsync.
            await this.AddPermissionEntryAsync(id.T(), "*", entry);
            entry.SetSubject(newName);
            this.GetPermissionEntries().Clear();
            this.GetPermissionEntries().Add(entry);
            await this.ListSharedDrivesAsync(entry.GetLabel());
            this.RemoveMapping(path, false);
            // The new cache key keeps the old parent and swaps the last segment for the entry's
            // subject.
            TransferEngine.SplitPathAndName(path, parent, name, false);
            parent.W('/');
            parent.a(entry.GetSubject());
            this.AddMapping(parent.T(), entry.GetLabel());
            entry = null;
            parent = null;
            name = null;
        }
    }
    public async Task MapEntry(String path, String target) {
        TextBuffer3 id = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            ShareInfo source = new ShareInfo();
            ShareInfo created = new ShareInfo();
            TextBuffer3 childPath = new TextBuffer3();
            this.GetPermissionEntries().Clear();
            // The source entry, targeted at the resolved id, is the sole permission entry during
            // GetWebLinkAsync. The list is then cleared before the returned id is fetched.
            source.SetTarget(id.T());
            this.GetPermissionEntries().Add(source);
            String newId = await this.GetWebLinkAsync(target, "");
            this.GetPermissionEntries().Clear();
            await this.AddPermissionEntryAsync(newId, "*", created);
            childPath.m(path);
            childPath.W('/');
            childPath.a(created.GetSubject());
            this.AddMapping(childPath.T(), created.GetLabel());
            newId = null;
            source = null;
            created = null;
            childPath = null;
        }
    }
    public async Task SendHeadersAsync(String path, String destination) {
        TextBuffer3 id = new TextBuffer3();
        TextBuffer3 folderId = new TextBuffer3();
        await this.ResolveIdAsync(path, id, false);
        if (id.H() > 0) {
            TextBuffer3 folder = new TextBuffer3();
            TextBuffer3 name = new TextBuffer3();
            // destination is split into folder and name. Only the folder is resolved, and the
            // source id, the name and the folder id are then passed to DownloadFileAsync.
            TransferEngine.SplitPathAndName(destination, folder, name, false);
            folder.U("/%s", folder.T());
            await this.ResolveIdAsync(folder.T(), folderId, false);
            await this.DownloadFileAsync(id.T(), name.T(), folderId.T());
            folder = null;
            name = null;
        }
    }
}
}
