/*
 * Keeps the options and parsed response state for a REST client of the Box API: range-checked
 * integer options, text and byte buffers for file name, content, session status and locale, and
 * lists of metadata items, headers and webhook listeners. The constructor builds the token store
 * and an OAuth connection, gives it the authorize and token endpoints, and then calls ResetState2,
 * which restores every option to its default and gives the endpoints again. Small helpers convert
 * between option integers and the service's strings, and build resource URLs from ids carrying an
 * "f:" or "d:" prefix. The reader methods move the base class's path cursor through a JSON
 * response and copy values into fields, FileItem objects or the base transfer offsets.
 */
namespace BlobStorage {
using System;
internal partial class BoxApiClient : ElementAccessor, IMetadataEvents, IBaseTransferEvents, ISslEvents {
    private int createLinkAccess = 0;
    private bool allowDownloads = true;
    private int downloadType = 0;
    private bool isLocked = false;
    private int lastIndex = -1;
    private int maxSearchResults = -1;
    private int thumbnailFormat = 0;
    private int thumbnailSize = 0;
    private HeaderCollection headers2 = new HeaderCollection();
    private ObjectList metadataItems = new ObjectList();
    private ObjectList headers = new ObjectList();
    private ObjectList listeners = new ObjectList();
    private TextBuffer3 urlBuilder = new TextBuffer3();
    private TextBuffer3 pendingPath = new TextBuffer3();
    private TextBuffer3 pendingQuery = new TextBuffer3();
    private TextBuffer3 userFields = new TextBuffer3();
    private TextBuffer3 itemFields = new TextBuffer3();
    private TextBuffer3 searchQuery = new TextBuffer3();
    private ByteBuffer3 fileContent = new ByteBuffer3();
    private TextBuffer3 fileName = new TextBuffer3();
    private TextBuffer3 sessionStatus = new TextBuffer3();
    private TextBuffer3 sessionId = new TextBuffer3();
    private TextBuffer3 locale = new TextBuffer3();
    private MimeReader tokenStore = null;
    private OAuthConnection oauthClient = null;
    private bool isStarted = false;
    private IMetadataEvents listener = null;
    private bool headersSent = false;
    private int pendingIndex = -1;
    private TextBuffer3 userEndpoint = new TextBuffer3();
    private TextBuffer3 itemsEndpoint = new TextBuffer3();
    private TextBuffer3 sessionExpiresAt = new TextBuffer3();
    private TextBuffer3 fieldsBuffer = new TextBuffer3();
    private bool isClosed = false;
    private TextBuffer3 customHeader = new TextBuffer3();
    private TextBuffer3 extraItemFields = new TextBuffer3();
    public BoxApiClient(Object ab,Object ac) : base(ab,ac) {
        // The listener stays null unless the first constructor argument implements
        // IMetadataEvents.
        if (ab is IMetadataEvents) listener = (IMetadataEvents) ab;
        tokenStore = new MimeReader(ab,ac);
        oauthClient = new OAuthConnection(null,ac,this);
        oauthClient.SendTextAsync("https://app.box.com/api/oauth2/authorize","https://api.box.com/oauth2/token","");
        // ResetState2 must run after oauthClient is assigned, because it calls
        // oauthClient.SendTextAsync; calling it earlier would dereference null.
        this.ResetState2();
    }
    private void ResetState2() {
        createLinkAccess = 0;
        allowDownloads = true;
        downloadType = 0;
        // FragmentSize starts at -1 after a reset and is set from a response by ReadSessionStatus.
        FragmentSize = -1;
        isLocked = false;
        isStarted = false;
        headersSent = false;
        pendingIndex = -1;
        lastIndex = -1;
        maxSearchResults = -1;
        isClosed = false;
        thumbnailFormat = 0;
        thumbnailSize = 0;
        cN("application/json");
        cH(1);
        headers2.B();
        pendingPath.L();
        pendingQuery.L();
        // The default field lists are reassigned on every reset, so changes made to userFields or
        // itemFields do not survive ResetState2.
        userFields.m("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
        itemFields.m("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");
        metadataItems.Clear();
        searchQuery.L();
        tokenStore.ClearPartsAction();
        headers.Clear();
        listeners.Clear();
        fileContent.Clear();
        fileName.L();
        sessionStatus.L();
        sessionId.L();
        locale.L();
        extraItemFields.L();
        userEndpoint.L();
        itemsEndpoint.L();
        sessionExpiresAt.L();
        fieldsBuffer.L();
        customHeader.L();
        urlBuilder.L();
        oauthClient.SendTextAsync("https://app.box.com/api/oauth2/authorize","https://api.box.com/oauth2/token","");
    }
    public HeaderCollection GetAbsoluteTimeout() {
        return headers2;
    }
    public override void SetAuthorization(String ab) {
        // The value is kept in urlBuilder as well as passed to the base class, and
        // GetAuthorization returns this kept copy.
        urlBuilder.m(ab);
        base.SetAuthorization(ab);
    }
    public override String GetAuthorization() {
        return urlBuilder.T();
    }
    public int GetEcdheCurves() {
        return createLinkAccess;
    }
    public void SetCreateLinkAccess(int ab) {
        // The accepted values 0 to 2 match AppendLinkAccess, where 1 gives "company", 2 gives
        // "collaborators" and 0 falls through to "open".
        if (ab < 0 || ab > 2) throw new MailException(202,"CreateLinkAccess must be set to 0, 1, or 2.");
        createLinkAccess = ab;
    }
    public int GetDownloadType() {
        return downloadType;
    }
    public void SetDownloadType(int ab) {
        if (ab < 0 || ab > 1) throw new MailException(202,"DownloadType must be set to 0 or 1.");
        downloadType = ab;
    }
    public int GetTargetPath() {
        return lastIndex;
    }
    public void SetMaxResults(int ab) {
        // Accepts -1 or 1 to 1000: 0 fails the first test, 1001 fails the second. The value is
        // stored in lastIndex, which GetTargetPath returns.
        if (!(ab == -1 || ab >= 1) || ab > 1000) throw new MailException(202,"Valid values for MaxResults are -1 or 1-1000 (inclusive).");
        lastIndex = ab;
    }
    public int ResetState3() {
        return maxSearchResults;
    }
    public void SetMaxSearchResults(int ab) {
        // Same rule as SetMaxResults with a cap of 200. The value is stored in maxSearchResults,
        // which ResetState3 returns.
        if (!(ab == -1 || ab >= 1) || ab > 200) throw new MailException(202,"Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
        maxSearchResults = ab;
    }
    public ObjectList ClearOwner() {
        return metadataItems;
    }
    public ObjectList FinishAsync() {
        return headers;
    }
    public byte[] GetThreadCulture() {
        return fileContent.GetBytes();
    }
    public void SendBytesAsync2(byte[] ab) {
        fileContent.SetBytes(ab);
    }
    public String ConnectAsync() {
        return fileName.T();
    }
    public void ExtractHeader(String ab) {
        fileName.m(ab);
    }
    public ObjectList GetListeners() {
        return listeners;
    }
    public String Release() {
        return sessionStatus.T();
    }
    public void SetSessionStatus(String ab) {
        sessionStatus.m(ab);
    }
    public String GetLocale() {
        return locale.T();
    }
    public void SetPath(String ab) {
        locale.m(ab);
    }
    public int GetThumbnailFormat() {
        return thumbnailFormat;
    }
    public void SetThumbnailFormat(int ab) {
        // 0 and 1 are the only values AppendThumbnailFormat tells apart: 1 gives "png" and 0 gives
        // "jpg".
        if (ab < 0 || ab > 1) throw new MailException(202,"ThumbnailFormat must be set to 0 or 1");
        thumbnailFormat = ab;
    }
    public int GetThumbnailSize() {
        return thumbnailSize;
    }
    public void SetRetryCount(int ab) {
        // Stores the thumbnail size index. AppendThumbnailSize turns it into pixels, so 0 becomes
        // "32" and 3 becomes "128".
        if (ab < 0 || ab > 6) throw new MailException(202,"ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
        thumbnailSize = ab;
    }
    public String GetCustomHeader() {
        return customHeader.T();
    }
    public void SetSupportedGroups(String ab) {
        customHeader.m(ab);
    }
    public ProfileRequest GetOAuthClient() {
        return oauthClient.GetRecordFileName();
    }
    private void BuildResourceUrl(String ab,String ac,TextBuffer3 ae) {
        // The prefix chooses the files or folders collection. A '/', the id taken through
        // StripResourcePrefix, and the suffix ab follow in that order. Any other id throws 604.
        if (IsFileId(ac)) ae.m("https://api.box.com/2.0/files");
        else if (IsFolderId(ac)) ae.m("https://api.box.com/2.0/folders");
        else throw new MailException(604,"Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
        ae.W('/');
        ae.a(StripResourcePrefix(ac));
        ae.a(ab);
    }
    private void ValidateParameter(String ab,String ac,bool ae,bool ag,bool ah) {
        bool al;
        // A value passes in three cases: ah is set and this.o(ac) is 0; ae is set and ac is a file
        // id; ag is set and ac is a folder id.
        if (!ah || this.o(ac) != 0) if (!ae || !IsFileId(ac)) {
            al = ag && IsFolderId(ac);
        } else {
            al = true;
        }
        else {
            al = true;
        }
        if (al) return;
        // Anything else throws 604, with a message naming both the rejected value and the
        // parameter name ab.
        TextBuffer3 aj = new TextBuffer3();
        aj.U("Invalid value \"%s\" provided for the '%s' parameter.",new Object[]{ac,ab});
        throw new MailException(604,aj.T());
    }
    private ResourceItem FindWebhook(String ab) {
        // When this.o(ab) is 0, the method returns null without scanning.
        if (this.o(ab) == 0) return null;
        // A linear scan that returns the first listener whose CX() matches ab through B. Each
        // element is cast to ResourceItem, so any other element type throws InvalidCastException.
        for (int ae = 0; ae < listeners.Count; ae++) {
            ResourceItem ag = (ResourceItem) listeners[ae];
            if (this.B(ab,ag.CX()) == 0) return ag;
        }
        return null;
    }
    private int GetCollaboratorRole(String ab) {
        // GetCollaboratorRole and the other Get* string decoders below return 0 for any unmatched
        // string, so unknown text reads as the lowest value.
        if (this.B(ab,"admin") == 0) return 2;
        if (this.B(ab,"coadmin") == 0) return 1;
        return 0;
    }
    private int GetDeleteRestriction(String ab) {
        if (this.B(ab,"cannot_delete_edit_upload") == 0) return 3;
        if (this.B(ab,"cannot_delete_edit") == 0) return 2;
        if (this.B(ab,"inactive") == 0) return 1;
        return 0;
    }
    private int GetCollaborationScope(String ab) {
        if (this.B(ab,"collaborators") == 0) return 2;
        if (this.B(ab,"company") == 0) return 1;
        return 0;
    }
    private void AppendLinkAccess(int ab,TextBuffer3 ac) {
        switch (ab) {
        case 1:
            ac.m("company");
            break;
        case 2:
            ac.m("collaborators");
            break;
        default:
            ac.m("open");
            break;
        }
    }
    private FileItem FindMetadataTemplate(int ab,String ac,String ae,String ag,bool ah) {
        // An index outside metadataItems gives null instead of an exception.
        if (ab < 0 || ab >= metadataItems.Count) return null;
        FileItem aj = (FileItem) (metadataItems[ab]);
        // With ah false, only items whose Cv() is exactly 1 qualify; with ah true, any positive
        // Cv() does. In both cases n(ac,ae,ag) must also hold.
        return (ah && aj.Cv() > 0 || aj.Cv() == 1) && aj.n(ac,ae,ag) ? aj : null;
    }
    private void AppendPatchOperation(int ab,TextBuffer3 ac) {
        // Codes 1 to 6 give the JSON Patch operation names. Any other code takes the default
        // branch and writes no name.
        switch (ab) {
        case 1:
            ac.m("add");
            break;
        case 2:
            ac.m("replace");
            break;
        case 3:
            ac.m("copy");
            break;
        case 4:
            ac.m("move");
            break;
        case 5:
            ac.m("remove");
            break;
        case 6:
            ac.m("test");
            break;
        default:
            ac.L();
            break;
        }
    }
    private int GetSyncState(String ab) {
        // The more specific names are tested before "synced".
        if (this.B(ab,"partially_synced") == 0) return 3;
        if (this.B(ab,"not_synced") == 0) return 2;
        if (this.B(ab,"synced") == 0) return 1;
        return 0;
    }
    private void AppendSyncState(int ab,TextBuffer3 ac) {
        // Only 1 and 2 have strings here. Any other value, including the 3 that GetSyncState
        // returns for "partially_synced", takes the default branch.
        switch (ab) {
        case 1:
            ac.m("synced");
            break;
        case 2:
            ac.m("not_synced");
            break;
        default:
            ac.L();
            break;
        }
    }
    private void AppendThumbnailFormat(int ab,TextBuffer3 ac) {
        if (ab == 1) ac.m("png"); else ac.m("jpg");
    }
    private void AppendThumbnailSize(int ab,TextBuffer3 ac) {
        switch (ab) {
        case 1:
            ac.m("64");
            break;
        case 2:
            ac.m("94");
            break;
        case 3:
            ac.m("128");
            break;
        case 4:
            ac.m("160");
            break;
        case 5:
            ac.m("256");
            break;
        case 6:
            ac.m("320");
            break;
        default:
            ac.m("32");
            break;
        }
    }
    private void AppendSha1Hash(ByteBuffer3 ab,String ac,bool ae,bool ag,TextBuffer3 ah) {
        // Delegates to ComputeHashInto with the "sha1" algorithm name and the current fileContent
        // buffer.
        ComputeHashInto("sha1",ac,ab,fileContent,ae,ag,ah);
    }
    private bool IsFolderId(String ab) {
        return this.o(ab) > 2 && this.o("d:",ab,2) == 0;
    }
    private bool IsFileId(String ab) {
        return this.o(ab) > 2 && this.o("f:",ab,2) == 0;
    }
    private String EscapeJsonPointer(String ab) {
        // EscapeJsonPointer, StripResourcePrefix and BuildFolderPath all use the shared
        // ScratchBuffer and return its text as a new string. Callers therefore keep their own
        // result, but these helpers must not run at the same time on one instance.
        ScratchBuffer.m(ab);
        ScratchBuffer.k("~","~0");
        ScratchBuffer.k("/","~1");
        return ScratchBuffer.T();
    }
    private string StripResourcePrefix(String ab) {
        ScratchBuffer.m(ab);
        if (ScratchBuffer.Tl(1) == ':')
            ScratchBuffer.U(2);
        return ScratchBuffer.T();
    }
    private void ReadMetadataEntries() {
        TextBuffer3 ab = new TextBuffer3();
        base.SetPath("/json/entries");
        // The upper bound is read from GetTimeout() once before the loop, and indexing starts at
        // 1, so the first entry path is "/json/entries/[1]".
        for (int ac = GetTimeout(), ae = 1; ae <= ac; ae++) {
            ab.U("/json/entries/[%d]",new Object[]{ae});
            ReadMetadataEntry(ab.T());
        }
    }
    private void ReadMetadataEntry(String ab) {
        TextBuffer3 ac = new TextBuffer3();
        TextBuffer3 ae = new TextBuffer3();
        TextBuffer3 ag = new TextBuffer3();
        // Parent, scope and template are read once per entry and then copied into every FileItem
        // built from that entry's child nodes.
        base.AppendPath(ab,"/$parent");
        ac.m(base.FinishAsync());
        ac.k("file_","f:");
        ac.k("folder_","d:");
        base.AppendPath(ab,"/$scope");
        ae.m(base.FinishAsync());
        base.AppendPath(ab,"/$template");
        ag.m(base.FinishAsync());
        base.SetPath(ab);
        // Every child passing the "$" test becomes its own FileItem. Each one is added to
        // metadataItems and passed to FireMetadataList as soon as it is filled.
        for (XmlTreeNode ah = Cursor.I().U(); ah != null; ah = ah.o()) {
            if (this.o("$",ah.r(),1) != 0) {
                FileItem ak = new FileItem();
                ak.G(ac.T());
                ak.L(ae.T());
                ak.e(ag.T());
                ak.a(ah.r());
                this.ReadMetadataFields(ah,ak);
                metadataItems.Add(ak);
                FireMetadataList(ak.Ch(),ak.Cu(),ak.CY(),ak.CF(),ak.CN(),ak.CM());
            }
        }
    }
    private void ReadMetadataFields(XmlTreeNode ab,FileItem ac) {
        // Node kinds 2 and 4 store the node's pp() value, and 3 does the same after D(1). Kind 1
        // joins its children with commas, 5 stores nothing, and any other kind throws 600.
        switch (ab.V()) {
        case 2:
        case 4:
            break;
        case 5:
            return;
        case 3:
            ac.D(1);
            break;
        case 1:
            ac.D(2);
            TextBuffer3 ah = new TextBuffer3();
            // For kind 1, child values are joined with a comma written only after the first value,
            // so children "a" and "b" give "a,b".
            for (XmlTreeNode aj = ab.U(); aj != null; aj = aj.o()) {
                if (this.o(aj.pp()) > 0) {
                    if (ah.H() > 0) {
                        ah.W(',');
                    }
                    ah.a(aj.pp());
                }
            }
            ac.n(ah.T());
            return;
        default:
            throw new MailException(600,"Could not parse metadata item type.");
        }
        ac.n(ab.pp());
    }
    private void ReadSessionStatus() {
        // Each SetPath comes before the read that depends on it, so the order of these pairs must
        // be kept.
        base.SetPath("/json/session_endpoints/status");
        sessionStatus.m(base.FinishAsync());
        base.SetPath("/json/session_expires_at");
        sessionExpiresAt.m(base.FinishAsync());
        base.SetPath("/json/part_size");
        // FragmentSize holds the part size reported by the service.
        FragmentSize = base.ConnectAsync();
        base.SetPath("/json/num_parts_processed");
        // The resume offset is the part size times the number of processed parts: with a part size
        // of 8388608 and 3 parts, StartByte becomes 25165824.
        StartByte = FragmentSize * base.GetEcdheCurves();
    }
    private string BuildFolderPath(String ab,bool ac) {
        // ac picks the prefix, "f:" when true and "d:" when false, which is the form IsFileId and
        // IsFolderId test.
        ScratchBuffer.m(ac ? "f:" : "d:");
        ScratchBuffer.a(ab);
        return ScratchBuffer.T();
    }
}
}
