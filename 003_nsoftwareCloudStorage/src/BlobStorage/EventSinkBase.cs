/*
 * Holds request, filter, item and listing values, and connects each storage backend to a
 * CloudFileClient: the event sinks forward transfer, error, log, progress and SSL callbacks to the
 * client, and turn each backend's listing callbacks into OnDirListItem calls. Each sink is built
 * with the client and then linked to its backend object by SetOwner. Its IsSuppressed override
 * asks that object's IsTransferring, so transfer start, end and data events pass only while a
 * transfer runs. The folder classes use TransferEngine2.SplitPath to split a path into a top-level
 * part (container, share or bucket) and a remainder, select or resolve that top level, then call
 * their base client. Their public suppressed flag is raised around internal lookups so the
 * matching sink drops the listing callbacks those lookups cause.
 */
using System;

namespace BlobStorage {
  /// <summary>
  /// Plain holder of request values: numbers sit in ordinary fields, and each string lives in its
  /// own TextBuffer, where getters return the buffer's n() result and setters hand the value to
  /// k().
  /// </summary>
  internal sealed class RequestState : ICloneable {
    //Fields
    private long size = 0;
    private int count = 0;
    private int level = 0;
    private long position = 0;
    private long timestamp = 0;
    private TextBuffer name = new TextBuffer();
    private TextBuffer id = new TextBuffer();
    private TextBuffer key = new TextBuffer();
    private TextBuffer location = new TextBuffer();
    private TextBuffer owner = new TextBuffer();
    private TextBuffer tag = new TextBuffer();
    private TextBuffer label = new TextBuffer();
    private TextBuffer kind = new TextBuffer();
    private TextBuffer note = new TextBuffer();

    //Constructors
    public RequestState() {
        // Calling Reset from the constructor gives a new instance the same state as a reset one,
        // so an instance can be reused instead of rebuilt.
        Reset();
    }

    /// <summary>
    /// Sets the five numbers to zero and calls o on each of the nine buffers; a field added to the
    /// class must also be added here, or its value survives a reset.
    /// </summary>
    public void Reset() {
      size = 0;
      count = 0;
      level = 0;
      position = 0;
      timestamp = 0;
      name.o();
      id.o();
      key.o();
      this.location.o();
      owner.o();
      tag.o();
      label.o();
      kind.o();
      this.note.o();
    }

    public string GetName() {
      return name.n();
    }

    public void SetName(string value) {
      name.k(value);
    }

    public string GetId() {
      return id.n();
    }

    public void SetId(string value) {
      id.k(value);
    }

    public string GetKey() {
      return key.n();
    }

    public void SetKey(string value) {
      key.k(value);
    }

    public string GetLocation() {
      return this.location.n();
    }

    public void SetLocation(string value) {
      this.location.k(value);
    }

    public string GetOwner() {
      return owner.n();
    }

    public void SetOwner(string value) {
      owner.k(value);
    }

    public long GetSize() {
      return size;
    }

    public void SetSize(long value) {
      size = value;
    }

    public string GetTag() {
      return tag.n();
    }

    public void SetTag(string value) {
      tag.k(value);
    }

    public string GetLabel() {
      return label.n();
    }

    public void SetLabel(string value) {
      label.k(value);
    }

    public string GetKind() {
      return kind.n();
    }

    public void SetKind(string value) {
      kind.k(value);
    }

    public int GetCount() {
      return count;
    }

    public void SetCount(int value) {
      count = value;
    }

    public int GetLevel() {
      return level;
    }

    public void SetLevel(int value) {
      level = value;
    }

    public string GetNote() {
      return this.note.n();
    }

    public void SetNote(string value) {
      this.note.k(value);
    }

    public long GetPosition() {
      return position;
    }

    public void SetPosition(long value) {
      position = value;
    }

    public long GetTimestamp() {
      return timestamp;
    }

    public void SetTimestamp(long value) {
      timestamp = value;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone gets its own copies of the numbers but
    /// refers to the same TextBuffer objects, so changes made to a buffer through either object
    /// show through both.
    /// </summary>
    public object Clone() {
      return MemberwiseClone();
    }
  }

  /// <summary>
  /// Listing criteria: two numeric limits and six string buffers. Of these, only the suffix, path
  /// and name filters are read by Matches.
  /// </summary>
  internal sealed class ListFilter : ICloneable {
    //Fields
		private int maxItems = 0;
    private int skip = 0;
    private TextBuffer pathFilter = new TextBuffer();
    private TextBuffer nameFilter = new TextBuffer();
    private TextBuffer prefix = new TextBuffer();
    private TextBuffer suffix = new TextBuffer();
    private TextBuffer extension = new TextBuffer();
    private TextBuffer contentType = new TextBuffer();

    //Constructors
    public ListFilter() {
      // Same pattern as RequestState: constructing and resetting give the same starting state.
      Reset();
    }

    /// <summary>
    /// Zeroes maxItems and skip and calls o on all six buffers; keep this list in step with the
    /// field list.
    /// </summary>
    public void Reset() {
			maxItems = 0;
      skip = 0;
      pathFilter.o();
      this.nameFilter.o();
      prefix.o();
      suffix.o();
      extension.o();
      contentType.o();
    }

    /// <summary>
    /// All three tests must pass. A filter whose buffer reports e() == 0 is skipped and so accepts
    /// any value; for example, with only the name filter set the result depends only on
    /// nameFilter.IsEqual(nameValue). Prefix, extension, content type, maxItems and skip play no
    /// part here.
    /// </summary>
    internal bool Matches(string suffixValue, string pathValue, string nameValue) {
      return ((suffix.e() == 0 || suffix.IsEqual(suffixValue))
          && (pathFilter.e() == 0 || pathFilter.IsEqual(pathValue))
          && (this.nameFilter.e() == 0 || this.nameFilter.IsEqual(nameValue)));
    }

    public string GetPathFilter() {
      return pathFilter.n();
    }

    public void SetPathFilter(string value) {
      pathFilter.k(value);
    }

    public string GetNameFilter() {
      return this.nameFilter.n();
    }

    public void SetNameFilter(string value) {
      this.nameFilter.k(value);
    }

    public int GetMaxItems() {
      return maxItems;
    }

    public void SetMaxItems(int value) {
      maxItems = value;
    }

    public string GetPrefix() {
      return prefix.n();
    }

    public void SetPrefix(string value) {
      prefix.k(value);
    }

    public string GetSuffix() {
      return suffix.n();
    }

    public void SetSuffix(string value) {
      suffix.k(value);
    }

    public string GetExtension() {
      return extension.n();
    }

    public void SetExtension(string value) {
      extension.k(value);
    }

    public string GetContentType() {
      return contentType.n();
    }

    public void SetContentType(string value) {
      contentType.k(value);
    }

    public int GetSkip() {
      return skip;
    }

    public void SetSkip(int value) {
      skip = value;
    }

    /// <summary>
    /// Shallow copy, as in RequestState: the clone shares the six TextBuffer objects with the
    /// original.
    /// </summary>
    public object Clone() {
      return MemberwiseClone();
    }
  }

  /// <summary>
  /// Metadata record with seven scalar fields and twenty buffers. It can be duplicated in two ways:
  /// Clone shares the buffers, while CopyFrom copies each value into the receiver's own buffers.
  /// </summary>
  internal sealed class ItemMetadata : ICloneable {
    //Fields
    private int depth = 0;
    private bool recursive;
    private bool locked;
    private long length = 0;
    private int attempts;
    private bool readOnly;
    private int priority;
    private TextBuffer path = new TextBuffer();
    private TextBuffer parentPath = new TextBuffer();
    private TextBuffer prefix = new TextBuffer();
    private TextBuffer source = new TextBuffer();
    private TextBuffer target = new TextBuffer();
    private TextBuffer destination = new TextBuffer();
    private TextBuffer alias = new TextBuffer();
    private TextBuffer bucket = new TextBuffer();
    private TextBuffer container = new TextBuffer();
    private TextBuffer folder = new TextBuffer();
    private TextBuffer region = new TextBuffer();
    private TextBuffer endpoint = new TextBuffer();
    private TextBuffer ownerName = new TextBuffer();
    private TextBuffer groupName = new TextBuffer();
    private TextBuffer mode = new TextBuffer();
    private TextBuffer version = new TextBuffer();
    private TextBuffer checksum = new TextBuffer();
    private TextBuffer etag = new TextBuffer();
    private TextBuffer comment = new TextBuffer();
    private TextBuffer description = new TextBuffer();
    private TextBuffer notes = new TextBuffer();

    //Constructors
    public ItemMetadata() {
      // Reset is called here so that a new record and a reset record start out the same.
      Reset();
    }

    /// <summary>
    /// Clears the seven scalars to zero or false and calls o on each of the twenty buffers;
    /// CopyFrom and this method must both list any new field.
    /// </summary>
    public void Reset() {
			depth = 0;
      recursive = false;
      locked = false;
      length = 0;
      attempts = 0;
      readOnly = false;
      priority = 0;
      path.o();
      parentPath.o();
      prefix.o();
      source.o();
      target.o();
      destination.o();
      alias.o();
      bucket.o();
      container.o();
      folder.o();
      region.o();
      endpoint.o();
      ownerName.o();
      this.groupName.o();
      mode.o();
      this.version.o();
      checksum.o();
      etag.o();
      comment.o();
      this.description.o();
      this.notes.o();
    }

    public string GetPath() {
      return path.n();
    }

    public void SetPath(string value) {
      path.k(value);
    }

    public string GetParentPath() {
      return parentPath.n();
    }

    public void SetParentPath(string value) {
      parentPath.k(value);
    }

    public string GetPrefix() {
      return prefix.n();
    }

    public void SetPrefix(string value) {
      prefix.k(value);
    }

    public string GetSource() {
      return source.n();
    }

    public void SetSource(string value) {
      source.k(value);
    }

    public string GetTarget() {
      return target.n();
    }

    public void SetTarget(string value) {
      target.k(value);
    }

    public string GetDestination() {
      return destination.n();
    }

    public void SetDestination(string value) {
      destination.k(value);
    }

    public string GetAlias() {
      return alias.n();
    }

    public void SetAlias(string value) {
      alias.k(value);
    }

    public string GetBucket() {
      return bucket.n();
    }

    public void SetBucket(string value) {
      bucket.k(value);
    }

    public string GetContainer() {
      return container.n();
    }

    public void SetContainer(string value) {
      container.k(value);
    }

    public string GetFolder() {
      return folder.n();
    }

    public void SetFolder(string value) {
      folder.k(value);
    }

    public string GetRegion() {
      return region.n();
    }

    public void SetRegion(string value) {
      region.k(value);
    }

    public string GetEndpoint() {
      return endpoint.n();
    }

    public void SetEndpoint(string value) {
      endpoint.k(value);
    }

    public string GetOwnerName() {
      return ownerName.n();
    }

    public void SetOwnerName(string value) {
      ownerName.k(value);
    }

    public string GetGroup() {
      return this.groupName.n();
    }

    public void SetGroup(string value) {
      this.groupName.k(value);
    }

    public string GetMode() {
      return mode.n();
    }

    public void SetMode(string value) {
      mode.k(value);
    }

    public string GetVersion() {
      return this.version.n();
    }

    public void SetVersion(string value) {
      this.version.k(value);
    }

    public int GetDepth() {
      return depth;
    }

    public void SetDepth(int value) {
      depth = value;
    }

    public bool IsRecursive() {
      return recursive;
    }

    public void SetRecursive(bool value) {
      recursive = value;
    }

    public string GetChecksum() {
      return checksum.n();
    }

    public void SetChecksum(string value) {
      checksum.k(value);
    }

    public string GetEtag() {
      return etag.n();
    }

    public void SetEtag(string value) {
      etag.k(value);
    }

    public bool IsLocked() {
      return locked;
    }

    public void SetLocked(bool value) {
      locked = value;
    }

    public long GetLength() {
      return length;
    }

    public void SetLength(long value) {
      length = value;
    }

    public int GetAttempts() {
      return attempts;
    }

    public void SetAttempts(int value) {
      attempts = value;
    }

    public string GetComment() {
      return comment.n();
    }

    public void SetComment(string value) {
      comment.k(value);
    }

    public bool IsReadOnly() {
      return readOnly;
    }

    public void SetReadOnly(bool value) {
      readOnly = value;
    }

    public string GetDescription() {
      return this.description.n();
    }

    public void SetDescription(string value) {
      this.description.k(value);
    }

    public int GetPriority() {
      return priority;
    }

    public void SetPriority(int value) {
      priority = value;
    }

    public string GetNotes() {
      return this.notes.n();
    }

    public void SetNotes(string value) {
      this.notes.k(value);
    }

    /// <summary>
    /// Shallow copy: the clone holds the same TextBuffer instances as this record, so for
    /// independent string values use CopyFrom on a separate instance.
    /// </summary>
    public object Clone() {
      return MemberwiseClone();
    }

    /// <summary>
    /// Copies value by value through the getters and setters, so the receiver keeps its own
    /// TextBuffer objects and later edits to `other` don't reach it. Every field is carried over,
    /// the scalars as well as the strings.
    /// </summary>
    public void CopyFrom(ItemMetadata other) {
      this.SetPath(other.GetPath());
      this.SetParentPath(other.GetParentPath());
      this.SetPrefix(other.GetPrefix());
      this.SetSource(other.GetSource());
      SetTarget(other.GetTarget());
      SetDestination(other.GetDestination());
      this.SetAlias(other.GetAlias());
      SetBucket(other.GetBucket());
      SetContainer(other.GetContainer());
      SetFolder(other.GetFolder());
      SetRegion(other.GetRegion());
      this.SetEndpoint(other.GetEndpoint());
      this.SetOwnerName(other.GetOwnerName());
      this.SetGroup(other.GetGroup());
      SetMode(other.GetMode());
      this.SetVersion(other.GetVersion());
      this.SetDepth(other.GetDepth());
      this.SetRecursive(other.IsRecursive());
      this.SetChecksum(other.GetChecksum());
      this.SetEtag(other.GetEtag());
      this.SetLocked(other.IsLocked());
      this.SetLength(other.GetLength());
      this.SetAttempts(other.GetAttempts());
      this.SetComment(other.GetComment());
      this.SetReadOnly(other.IsReadOnly());
      this.SetDescription(other.GetDescription());
      this.SetPriority(other.GetPriority());
      this.SetNotes(other.GetNotes());
    }
  }

  /// <summary>
  /// Listing row with no setters: its values come only from the five-argument constructor, and
  /// later reads go through n() on the three buffers.
  /// </summary>
  internal sealed class ListItem : ICloneable {
    //Fields
    private long size = (0);
    private bool isFolder = (false);
    private TextBuffer name = new TextBuffer();
    private TextBuffer displayName = new TextBuffer();
    private TextBuffer modified = new TextBuffer();

    //Constructors
    public ListItem()
    {
        // Repeats the field initializers; the three buffers stay as freshly constructed.
        isFolder = false;
        size = 0;
    }

    /// <summary>
    /// Each string is handed to k() on its own buffer, so the row doesn't keep a reference to the
    /// caller's TextBuffer objects, only the strings passed in.
    /// </summary>
    public ListItem(string name, string displayName, bool isFolder, long size, string modified) {
      this.name.k(name);
      this.displayName.k(displayName);
      this.isFolder = isFolder;
      this.size = size;
      this.modified.k(modified);
    }

    public string GetName() {
      return name.n();
    }

    public string GetDisplayName() {
      return displayName.n();
    }

    public long GetSize() {
      return size;
    }

    public bool IsFolder() {
      return isFolder;
    }

    public string GetModified() {
      return modified.n();
    }

    public object Clone() {
      return MemberwiseClone();
    }
  }

  /// <summary>
  /// Base for every sink below. It holds the client that receives events, and each Fire method
  /// checks that `owner` is not null before calling it.
  /// </summary>
  internal abstract class EventSinkBase {
    /// <summary>
    /// Null is allowed: every forwarding method then does nothing.
    /// </summary>
    protected internal CloudFileClient owner;

    public EventSinkBase(CloudFileClient client) {
      owner = client;
    }

    /// <summary>
    /// The base never suppresses; each subclass overrides this to suppress when its linked backend
    /// object reports that it isn't transferring.
    /// </summary>
    protected internal virtual bool IsSuppressed() {
      return false;
    }

    /// <summary>
    /// Only start, end and data events consult IsSuppressed. Error, log, progress and SSL events
    /// below go to the owner whenever an owner is set, even outside a transfer.
    /// </summary>
    public void FireEndTransfer(int direction) {
      if (owner != null && !IsSuppressed())
          owner.OnEndTransfer(direction);
    }

    /// <summary>
    /// Errors are forwarded without the suppression check, so they reach the client during listings
    /// and lookups as well.
    /// </summary>
    public void FireError(int errorCode, string description) {
      if (owner != null)
          owner.OnError(errorCode, description);
    }

#pragma warning disable 1591
    /// <summary>
    /// Accepted and ignored: the interrupt array is never written, so the caller sees whatever it
    /// put there.
    /// </summary>
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
    }
#pragma warning restore 1591

#pragma warning disable 1591
    /// <summary>
    /// Header callbacks are accepted and dropped.
    /// </summary>
    public void FireHeader(string field, string value) {
    }
#pragma warning restore 1591

    public void FireLog(int logLevel, string message, string logType) {
      if (owner != null)
          owner.OnLog(logLevel, message, logType);
    }

    /// <summary>
    /// Progress is not gated by IsSuppressed, unlike FireTransfer.
    /// </summary>
    public void FireProgress(int direction, long bytesTransferred, long percentDone, int retrying) {
      if (owner != null)
          owner.OnProgress(direction, bytesTransferred, percentDone, retrying);
    }

    /// <summary>
    /// `accept` is an array, so any element the owner's handler writes is visible to the caller
    /// after this returns; that is how a decision on the server certificate gets back.
    /// </summary>
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (owner != null)
          owner.OnSslServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    public void FireSSLStatus(string message) {
      if (owner != null)
          owner.OnSslStatus(message);
    }

    public void FireStartTransfer(int direction) {
      if (owner != null && !IsSuppressed())
          owner.OnStartTransfer(direction);
    }

    /// <summary>
    /// Raw transfer data goes out only while the linked backend is transferring.
    /// </summary>
    public void FireTransfer(int direction, long bytesTransferred, int textLength, byte[] text) {
      if (owner != null && !IsSuppressed())
          owner.OnTransfer(direction, bytesTransferred, textLength, text);
    }
	}

  /// <summary>
  /// Sink for the blob backend. It reshapes blob and prefix entries into names relative to the
  /// directory being listed.
  /// </summary>
  internal sealed class AzureBlobEventSink : EventSinkBase, IBlobListEvents, IBaseTransferEvents, ISslEvents {
    //Fields
    private AzureBlobFolder folder = null;

    //Constructors
    public AzureBlobEventSink(CloudFileClient client) : base(client) {
    }

    /// <summary>
    /// Links the folder whose state drives suppression. FireBlobList and FirePrefixList read
    /// folder.suppressed and folder.GetPrefix, so the link must be in place before any listing
    /// runs.
    /// </summary>
    public void SetOwner(AzureBlobFolder value) {
      folder = value;
    }

    //Methods
    protected internal override bool IsSuppressed() {
      // With no folder linked nothing is suppressed; with one linked, transfer events pass only
      // while folder.IsTransferring() is true.
      return (folder != null && !folder.IsTransferring());
    }

    /// <summary>
    /// Turns one blob entry into an OnDirListItem call. It is skipped while folder.suppressed is
    /// set, as during BlobExists and the listing inside RemoveDirectory.
    /// </summary>
    public void FireBlobList(string name, string snapshot, int blobType, string contentType, long contentLength, string contentEncoding, string etag, string lastModified, string leaseState, bool deleted, bool isPrefix, int index) {
      if (base.owner != null && !folder.suppressed) {
        // The prefix is rebuilt on each call from folder.GetPrefix(), which
        // AzureBlobFolder.ListDirectory sets to the slash-ended directory name.
        TextBuffer prefix = new TextBuffer();
        prefix.k(folder.GetPrefix());
        // MakeDirectory creates a blob under the same slash-ended name that ListDirectory uses as
        // the prefix, so this drops the listed directory's own entry rather than showing the
        // directory inside itself.
        if (prefix.IsEqual(name))
          return;
        // A trailing '/' marks a folder; Slice is called with 0 and Length - 1 to drop that last
        // character before the name is reported.
        bool isFolder = name.EndsWith("/", StringComparison.Ordinal);
        if (isFolder)
          name = ByteSlicer.Slice(name, 0, name.Length - 1);
        // The prefix is cut from the front only when one is set and the name starts with it
        // (ordinal comparison). For prefix "docs/", the entry "docs/sub/" is reported as the
        // folder "sub".
        if (prefix.e() > 0 && name.StartsWith(prefix.n(), StringComparison.Ordinal))
          name = ByteSlicer.SubstringFrom(name, prefix.e());
        // The fifth argument is always empty for blobs; size and modified come straight from the
        // entry.
        base.owner.OnDirListItem(name, isFolder, contentLength, lastModified, "");
      }
    }

#pragma warning disable 1591
    public void FireBlockList(string blockId, int blockSize, int blockType) {
    }
#pragma warning restore 1591

    /// <summary>
    /// Containers are always reported as folders of size 0. Unlike blob entries they don't consult
    /// folder.suppressed.
    /// </summary>
    public void FireContainerList(string name, string modified, string etag, bool hasMetadata, int publicAccess) {
      if (base.owner != null)
        base.owner.OnDirListItem(name, true, 0, modified, "");
    }

#pragma warning disable 1591
    public void FireMetadataList(string containerName, string blobName, string snapshot, string name, string value) {
    }
#pragma warning restore 1591

    /// <summary>
    /// Same steps as FireBlobList, applied to delimiter-grouped prefixes. Size is 0 and the time is
    /// empty because a prefix entry carries neither.
    /// </summary>
    public void FirePrefixList(string name) {
      if (base.owner != null && !folder.suppressed) {
        TextBuffer prefix = new TextBuffer();
        prefix.k(folder.GetPrefix());
        if (prefix.IsEqual(name))
          return;
        bool isFolder = name.EndsWith("/", StringComparison.Ordinal);
        if (isFolder)
          name = ByteSlicer.Slice(name, 0, name.Length - 1);
        if (prefix.e() > 0 && name.StartsWith(prefix.n(), StringComparison.Ordinal))
          name = ByteSlicer.SubstringFrom(name, prefix.e());
        base.owner.OnDirListItem(name, isFolder, 0, "", "");
      }
    }
  }

  /// <summary>
  /// Sink for the file-share backend. Share and resource entries are forwarded unless the linked
  /// AzureFileFolder has suppressed set.
  /// </summary>
  internal sealed class ShareEventSink : EventSinkBase, IShareListEvents, IBaseTransferEvents, ISslEvents {
    //Fields
    private AzureFileFolder folder = null;

    //Constructors
    public ShareEventSink(CloudFileClient client) : base(client) {
    }

    //Methods
    public void SetOwner(AzureFileFolder value) {
      // Must be set before listing, since both list callbacks read folder.suppressed.
      folder = value;
    }

    protected internal override bool IsSuppressed() {
      // Same rule as the other sinks: no folder means no suppression.
      return (this.folder != null && !this.folder.IsTransferring());
    }

    /// <summary>
    /// `resourceType == 1` fills the argument that FireBlobList fills with its isFolder flag. The
    /// time goes out as an empty string.
    /// </summary>
    public void FireResourceList(string name, string path, string modified, int resourceType, string etag, long size, string fileId) {
      if (this.owner != null && !this.folder.suppressed)
        this.owner.OnDirListItem(name, resourceType == 1, size, "", "");
    }

    /// <summary>
    /// Shares are always reported as folders with size 0.
    /// </summary>
    public void FireShareList(string name, string modified, string etag, int quota) {
      if (this.owner != null && !this.folder.suppressed)
        this.owner.OnDirListItem(name, true, 0, "", "");
    }
  }

  /// <summary>
  /// Sink for the bucket backend. Bucket and file entries are made relative to the name prefix set
  /// by BucketFolder.ListDirectory.
  /// </summary>
  internal sealed class BucketEventSink : EventSinkBase, IFileListEvents, IBaseTransferEvents, ISslEvents {
    //Fields
    private BucketFolder folder = null;

    //Constructors
    public BucketEventSink(CloudFileClient client) : base(client) {
    }

    /// <summary>
    /// Must be set before listing: FireBucketList and FireFileList read folder.suppressed, and
    /// FireFileList also calls GetNamePrefix and FormatTimestamp.
    /// </summary>
    public void SetOwner(BucketFolder value) {
      folder = value;
    }

    protected internal override bool IsSuppressed() {
      // Transfer events pass only while the linked BucketFolder is transferring.
      return (folder != null && !folder.IsTransferring());
    }

#pragma warning disable 1591
    public void FireAppKeyList(string keyId, string keyName, string capabilities, string bucketId, string namePrefix, long expiration) {
    }
#pragma warning restore 1591

    /// <summary>
    /// Buckets are always folders. They are skipped while suppressed is set, so the ListBuckets
    /// call that ResolveBucketId makes inside ListDirectory doesn't show up in the listing.
    /// </summary>
    public void FireBucketList(string bucketId, string bucketName, string bucketType, long revision) {
      if (this.owner != null && !this.folder.suppressed)
        this.owner.OnDirListItem(bucketName, true, 0, "", "");
    }

    /// <summary>
    /// Reshapes one file entry in the same way as FireBlobList, but takes the folder flag from the
    /// action text.
    /// </summary>
    public void FireFileList(string fileId, string fileName, string bucketId, long contentLength, string contentType, long uploadTimestamp, long lastModified, string contentSha1, string action) {
      if (this.owner != null && !this.folder.suppressed) {
        TextBuffer prefix = new TextBuffer();
        prefix.k(folder.GetNamePrefix());
        // Drops the entry equal to the name prefix, which is the slash-ended name that HasPath
        // uploads for a directory.
        if (prefix.IsEqual(fileName))
          return;
        // An entry counts as a folder only when the action is "folder"; the trailing '/' is
        // removed only for such entries.
        bool isFolder = action.Equals("folder");
        if (isFolder && fileName.EndsWith("/", StringComparison.Ordinal))
          fileName = ByteSlicer.Slice(fileName, 0, fileName.Length - 1);
        // Relative name: a set prefix is cut from the front when the name starts with it.
        if (prefix.e() > 0 && fileName.StartsWith(prefix.n(), StringComparison.Ordinal))
          fileName = ByteSlicer.SubstringFrom(fileName, prefix.e());
        // The time shown is uploadTimestamp formatted by BucketFolder.FormatTimestamp, so a zero
        // timestamp takes that method's early-return path.
        base.owner.OnDirListItem(fileName, isFolder, contentLength, this.folder.FormatTimestamp(uploadTimestamp), "");
      }
    }

#pragma warning disable 1591
    public void FireMetadataList(string fileId, string fileName, string name, string value) {
    }
#pragma warning restore 1591

#pragma warning disable 1591
    public void FirePartList(int partNumber, string fileId, long contentLength, long uploadTimestamp, string contentSha1) {
    }
#pragma warning restore 1591
  }

  /// <summary>
  /// Sink whose suppression and listing gates both come from the linked LocalCacheFileSystem.
  /// </summary>
  internal sealed class FileEventSink : EventSinkBase, IMetadataListEvents, IBaseTransferEvents, ISslEvents {
    //Fields
    private LocalCacheFileSystem cache = null;

    //Constructors
    public FileEventSink(CloudFileClient client) : base(client) {
    }

    public void SetOwner(LocalCacheFileSystem value) {
      // IsSuppressed and FireResourceList read `cache`; FireResourceList calls it without checking
      // for null, so link it before listing.
      cache = value;
    }

    protected internal override bool IsSuppressed() {
      // Transfer events pass only while the cache reports IsTransferring.
      return (cache != null && !cache.IsTransferring());
    }

#pragma warning disable 1591
    public void FireMetadataList(string resourceId, string templateKey, int scope, string name, string value, string valueType) {
    }
#pragma warning restore 1591

    public void FireResourceList(string resourceId, string name, string parentId, int resourceType, string created, string modified, long size, string hash, string etag, string ownerId, bool locked, string description) {
      // Entries are dropped while cache.IsRefreshing is true, instead of a suppressed field as in
      // the folder-based sinks.
      if (this.owner != null && !cache.IsRefreshing)
        this.owner.OnDirListItem(name, resourceType == 1, size, modified, "");
    }
  }

  /// <summary>
  /// Sink for the shared-link backend. Every resource entry is forwarded whenever an owner is set.
  /// </summary>
  internal sealed class SharedLinkEventSink : EventSinkBase, ISharedLinkListEvents, IBaseTransferEvents, ISslEvents {
    //Fields
    private ForwardingFileSystem fileSystem = null;

    //Constructors
    public SharedLinkEventSink(CloudFileClient client) : base(client) {
    }

    public void SetOwner(ForwardingFileSystem value) {
      fileSystem = value;
    }

    protected internal override bool IsSuppressed() {
      // Suppression follows fileSystem.IsTransferring when a file system is linked.
      return (fileSystem != null && !fileSystem.IsTransferring());
    }

    /// <summary>
    /// No suppression flag is checked, so every resource callback becomes a directory item;
    /// `resourceType == 1` gives the folder flag.
    /// </summary>
    public void FireResourceList(string resourceId, string name, string path, int resourceType, string modified, long size, int revision, string hash, string parentPath, bool shared) {
      if (this.owner != null)
        this.owner.OnDirListItem(name, resourceType == 1, size, modified, "");
    }

#pragma warning disable 1591
    public void FireSharedLinkList(string linkId, string name, string path, string url, int visibility, int accessLevel, string expires) {
    }
#pragma warning restore 1591
  }

  /// <summary>
  /// Sink for the drive backend. It is the only sink here that fills the fifth OnDirListItem
  /// argument, with a normalized file name.
  /// </summary>
  internal sealed class PermissionEventSink : EventSinkBase, IChangeListEvents, IBaseTransferEvents, ISslEvents {
    //Fields
    private DriveFileSystem drive = null;

    //Constructors
    public PermissionEventSink(CloudFileClient client) : base(client) {
    }

    public void SetOwner(DriveFileSystem value) {
      drive = value;
    }

    protected internal override bool IsSuppressed() {
      // Transfer events pass only while drive.IsTransferring() is true.
      return (drive != null && !drive.IsTransferring());
    }

#pragma warning disable 1591
    public void FireChangeList(string changeId, string resourceId, bool removed, string changeTime, int changeType) {
    }
#pragma warning restore 1591

#pragma warning disable 1591
    public void FirePermissionList(string permissionId, int role, int permissionType, string emailAddress, string domain, bool inherited) {
    }
#pragma warning restore 1591

    /// <summary>
    /// Entries are dropped while drive.IsQuerying is true.
    /// </summary>
    public void FireResourceList(string resourceId, string name, string mimeType, string description, int resourceType, string created, string parents, string modified, long size, bool starred) {
      if (this.owner != null && !drive.IsQuerying) {
        // The key is indexed by the last position in GetResourceList(): with three entries the key
        // is "NormalizedFileName[2]". This looks up the value for the list's last entry at the
        // moment of the callback.
        string normalizedName = drive.ApplyConfig("NormalizedFileName[" + (drive.GetResourceList().Count - 1) + "]");
        this.owner.OnDirListItem(name, resourceType == 1, size, modified, normalizedName);
      }
    }

#pragma warning disable 1591
    public void FireSharedDriveList(string driveId, string name, string created, bool hidden, int capabilities, int restrictions) {
    }
#pragma warning restore 1591
  }

  /// <summary>
  /// Sink for a file system that reports modification times as numbers, which it formats before
  /// forwarding.
  /// </summary>
  internal sealed class ObjectEventSink : EventSinkBase, IResourceCountEventsV2, IBaseTransferEvents, ISslEvents {
    //Fields
    private HadoopFileSystem fileSystem = null;

    //Constructors
    public ObjectEventSink(CloudFileClient client) : base(client) {
    }

    public void SetOwner(HadoopFileSystem value) {
      fileSystem = value;
    }

    //Methods
    protected internal override bool IsSuppressed() {
      // Transfer events pass only while the linked file system is transferring.
      return (this.fileSystem != null && !this.fileSystem.IsTransferring());
    }

    public void FireResourceList(string name, string path, int resourceType, long modificationTime, long accessTime, long size, string ownerName, string groupName, string permission, int replication) {
      // Not gated by any suppression flag. modificationTime goes through
      // fileSystem.FormatTimestamp, so the file system must be linked before listing.
      if (base.owner != null)
        base.owner.OnDirListItem(name, resourceType == 1, size, this.fileSystem.FormatTimestamp(modificationTime), "");
    }
  }

  /// <summary>
  /// Sink for the remote drive backend. Resource entries are forwarded whenever an owner is set.
  /// </summary>
  internal sealed class DriveEventSink : EventSinkBase, IDriveListEventsV2, IBaseTransferEvents, ISslEvents {
    //Fields
    private RemoteFileSystem fileSystem = null;

    //Constructors
    public DriveEventSink(CloudFileClient client) : base(client) {
    }

    public void SetOwner(RemoteFileSystem value) {
      fileSystem = value;
    }

    protected internal override bool IsSuppressed() {
      // No linked file system means no suppression.
      return (fileSystem != null && !fileSystem.IsTransferring());
    }

#pragma warning disable 1591
    public void FireDriveList(string driveId, string name, string description, int driveType, string ownerName, string quota) {
    }
#pragma warning restore 1591

    public void FireResourceList(string resourceId, string name, string parentId, string parentPath, int resourceType, string created, string modified, long size, string etag, bool deleted) {
      // `resourceType == 1` gives the folder flag, and modified passes through unchanged.
      if (this.owner != null)
        this.owner.OnDirListItem(name, resourceType == 1, size, modified, "");
    }
  }

  /// <summary>
  /// Path-based operations over the blob client. The first path segment is the container and the
  /// rest is the blob name.
  /// </summary>
  internal sealed class AzureBlobFolder : BlobStorageClient {
    //Fields
    public bool suppressed;
    //Constructors
    public AzureBlobFolder(object param1, object param2) : base(param1, param2) {
      suppressed = false;
    }

    //Methods
    private bool BlobExists(string blobName) {
      // Existence test: a MailProtocolException from GetBlobProperties is read as "not there".
      // Suppression stays on during the probe so its callbacks aren't reported.
      bool exists = false;
      suppressed = true;
      try {
        GetBlobProperties(blobName);
        exists = true;
      } catch (MailProtocolException) {
      }
      suppressed = false;
      return exists;
    }

    /// <summary>
    /// Every operation except ListDirectory goes through here. An empty container part becomes
    /// error 604; otherwise it becomes the active container name.
    /// </summary>
    private void SelectContainer(TextBuffer container) {
      if (container.e() == 0) {
        throw new MailProtocolException(604, "RemotePath must be specified.");
      }
      SetContainerName(container.n());
    }

    /// <summary>
    /// Requires a container and a blob part (604 otherwise) and calls DeleteBlob on the blob part
    /// with 0.
    /// </summary>
    public void UploadFolder(string path) {
      TextBuffer container = new TextBuffer();
      TextBuffer blob = new TextBuffer();
      TransferEngine2.SplitPath(path, container, blob, true);
      SelectContainer(container);
      if (blob.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      base.DeleteBlob(blob.n(), 0);
    }

    /// <summary>
    /// Requires a container and a blob part, then calls DownloadBlob for that blob.
    /// </summary>
    public void SetContainerMarker(string path) {
      TextBuffer container = new TextBuffer();
      TextBuffer blob = new TextBuffer();
      TransferEngine2.SplitPath(path, container, blob, true);
      SelectContainer(container);
      if (blob.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      DownloadBlob(blob.n());
    }

    /// <summary>
    /// Lists containers when the path has no container part; otherwise lists blobs in that
    /// container, under the remainder when one is given.
    /// </summary>
    public void ListDirectory(string path, bool recursive) {
      TextBuffer container = new TextBuffer();
      TextBuffer blob = new TextBuffer();
      TransferEngine2.SplitPath(path, container, blob, true);
      // Containers come in pages; the loop repeats while GetLength(GetContainerMarker()) is
      // positive and stops once no marker is left.
      if (container.e() == 0) {
        do {
          ListContainers();
        } while (GetLength(GetContainerMarker()) > 0);
      } else {
        // Sets the name directly instead of through SelectContainer, since the container part is
        // known to be non-empty here.
        SetContainerName(container.n());
        if (!recursive) {
          // The '/' delimiter is set only for non-recursive listings; a recursive listing gets
          // every blob under the prefix at any depth, with no prefix grouping.
          SetDelimiter("/");
        }
        if (blob.e() > 0) {
          // x("/") runs only when the remainder doesn't already end in '/', so the prefix passed
          // on ends in exactly one slash in both cases.
          if (!blob.EndsWith("/")) {
            blob.x("/");
          }
          SetPrefix(blob.n());
          // SetStorePrefixList(true) is turned on only when a prefix is used, and turned off again
          // in the finally block.
          SetStorePrefixList(true);
        }
        try {
          do {
            // Blob pages repeat while GetMarker() still has length. FireBlobList reads the prefix
            // during each page, so the prefix must stay set until the loop ends.
            ListBlobs();
          } while (GetLength(GetMarker()) > 0);
        }
        finally {
            // Restores delimiter, prefix and the store-prefix flag even when a page throws, so
            // later calls on the same client don't inherit this listing's settings.
            SetDelimiter("");
            SetPrefix("");
            SetStorePrefixList(false);
        }
      }
    }

    /// <summary>
    /// A bare container path creates the container. A deeper path creates a blob whose name ends in
    /// '/', which is the entry that FireBlobList later skips as the directory itself.
    /// </summary>
    public void MakeDirectory(string path) {
      TextBuffer container = new TextBuffer();
      TextBuffer blob = new TextBuffer();
      TransferEngine2.SplitPath(path, container, blob, true);
      SelectContainer(container);
      if (blob.e() == 0) {
        CreateContainer();
      } else {
        if (!blob.EndsWith("/")) {
          blob.x("/");
        }
        CreateBlob(blob.n(), 0, -1);
      }
    }

    /// <summary>
    /// A bare container path deletes the whole container. A deeper path lists every blob under the
    /// slash-ended directory name and deletes each one.
    /// </summary>
    public void RemoveDirectory(string path) {
      TextBuffer container = new TextBuffer();
      TextBuffer blob = new TextBuffer();
      TransferEngine2.SplitPath(path, container, blob, true);
      SelectContainer(container);
      if (blob.e() == 0) {
        DeleteContainer();
      }
      else {
        if (!blob.EndsWith("/")) {
          blob.x("/");
        }
        // Suppression keeps the entries gathered for deletion out of the client's directory
        // listing; the finally block lowers it and clears the prefix even if a page fails.
        suppressed = true;
        try {
          // No delimiter is set here, so the listing covers every depth under the directory.
          SetPrefix(blob.n());
          do {
            ListBlobs();
          } while (GetLength(GetMarker()) > 0);
        }
        finally {
            suppressed = false;
            SetPrefix("");
        }
        string itemName = null;
        // GetBlobItems() holds the gathered entries. Each one except the directory's own blob is
        // deleted inside the loop; that blob is deleted last, after everything under it.
        for (int i = 0; i < GetBlobItems().Count; i++) {
          itemName = ((SessionState)GetBlobItems()[i]).GetToken();
          if (!blob.IsEqual(itemName)) {
            base.DeleteBlob(itemName, 0);
          }
        }
        base.DeleteBlob(blob.n(), 0);
      }
    }

    /// <summary>
    /// Requires a blob name, since nothing is uploaded at the account root (error 604).
    /// </summary>
    public void UploadFile(string path) {
      TextBuffer container = new TextBuffer();
      TextBuffer blob = new TextBuffer();
      TransferEngine2.SplitPath(path, container, blob, true);
      SelectContainer(container);
      if (blob.e() == 0) {
        throw new MailProtocolException(604, "Cannot upload files to the root of an AzureBlob account.");
      }
      // The existence probe runs only when Overwrite is false; with Overwrite true, CreateBlob
      // goes ahead without a lookup.
      if (!Overwrite && BlobExists(blob.n())) {
        throw new MailProtocolException(608, "Item with the same name already exists.");
      }
      CreateBlob(blob.n(), 0, -1);
    }

    /// <summary>
    /// Copies a blob: both paths need a container and a blob part, or error 604 is raised.
    /// </summary>
    public void AddQueryParameter(string source, string destination) {
      TextBuffer sourceContainer = new TextBuffer();
      TextBuffer sourceBlob = new TextBuffer();
      TextBuffer destContainer = new TextBuffer();
      TextBuffer destBlob = new TextBuffer();
      TransferEngine2.SplitPath(source, sourceContainer, sourceBlob, true);
      TransferEngine2.SplitPath(destination, destContainer, destBlob, true);
      // The destination is selected first only to reject an empty container. The source is
      // selected last, so it is the active container when CopyBlob runs, and the destination
      // container name is passed explicitly.
      SelectContainer(destContainer);
      SelectContainer(sourceContainer);
      if (sourceBlob.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      if (destBlob.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      CopyBlob(sourceBlob.n(), destBlob.n(), destContainer.n());
    }
  }

  /// <summary>
  /// Path-based operations over the file-share client. The first path segment is the share and the
  /// rest is the file or directory path.
  /// </summary>
  internal sealed class AzureFileFolder : FileStorageRequest {
    //Fields
    public bool suppressed;
    //Constructors
    public AzureFileFolder(object param1, object param2) : base(param1, param2) {
      suppressed = false;
    }

    //Methods
    private bool FileExists(string fileName) {
      // Same probe as BlobExists: a MailProtocolException from GetFileProperties means the file is
      // absent, and listing events are suppressed while it runs.
      bool exists = false;
      suppressed = true;
      try {
        GetFileProperties(fileName);
        exists = true;
      } catch (MailProtocolException) {
      }
      suppressed = false;
      return exists;
    }

    /// <summary>
    /// An empty share part becomes error 604; otherwise it becomes the active share.
    /// </summary>
    private void SelectShare(TextBuffer share) {
      if (share.e() == 0) {
        throw new MailProtocolException(604, "RemotePath must be specified.");
      }
      SetShareName(share.n());
    }

    /// <summary>
    /// Needs a share and a file part, then deletes that file.
    /// </summary>
    public void DeleteFile2(string path) {
      TextBuffer share = new TextBuffer();
      TextBuffer file = new TextBuffer();
      TransferEngine2.SplitPath(path, share, file, true);
      SelectShare(share);
      if (file.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      DeleteFile(file.n());
    }

    /// <summary>
    /// Needs a share and a file part, then calls DownloadFile for that file.
    /// </summary>
    public void SetShareMarker(string path) {
      TextBuffer share = new TextBuffer();
      TextBuffer file = new TextBuffer();
      TransferEngine2.SplitPath(path, share, file, true);
      SelectShare(share);
      if (file.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      DownloadFile(file.n());
    }

    /// <summary>
    /// With no share part, lists shares page by page; otherwise lists the remainder inside the
    /// share, repeating while GetMarker() has length. No delimiter or recursion option applies
    /// here.
    /// </summary>
    public void ListDirectory(string path) {
      TextBuffer share = new TextBuffer();
      TextBuffer file = new TextBuffer();
      TransferEngine2.SplitPath(path, share, file, true);
      if (share.e() == 0) {
        do {
          ListShares();
        } while (GetLength(GetShareMarker()) > 0);
      } else {
        SetShareName(share.n());
        do {
          ListDirectories(file.n());
        } while (GetLength(GetMarker()) > 0);
      }
    }

    /// <summary>
    /// A share-only path creates the share; otherwise CreateDirectory gets the remainder as given.
    /// </summary>
    public void MakeDirectory(string path) {
      TextBuffer share = new TextBuffer();
      TextBuffer file = new TextBuffer();
      TransferEngine2.SplitPath(path, share, file, true);
      SelectShare(share);
      if (file.e() == 0) {
        CreateShare();
      }
      else {
        CreateDirectory(file.n());
      }
    }

    /// <summary>
    /// A share-only path deletes the share; otherwise DeleteDirectory is called directly, without
    /// first listing and deleting the contents as the blob version does.
    /// </summary>
    public void RemoveDirectory(string path) {
      TextBuffer share = new TextBuffer();
      TextBuffer file = new TextBuffer();
      TransferEngine2.SplitPath(path, share, file, true);
      SelectShare(share);
      if (file.e() == 0) {
        DeleteShare();
      }
      else {
        DeleteDirectory(file.n());
      }
    }

    /// <summary>
    /// Needs a file part (604 at the share root). An existing file is deleted first when Overwrite
    /// is true and rejected with 608 when it is false; RenameFile then runs with the file name.
    /// </summary>
    public void UploadFile(string path) {
      TextBuffer share = new TextBuffer();
      TextBuffer file = new TextBuffer();
      TransferEngine2.SplitPath(path, share, file, true);
      SelectShare(share);
      if (file.e() == 0) {
        throw new MailProtocolException(604, "Cannot upload files to the root of an AzureFile account.");
      }
      // FileExists raises suppression for its probe, so the lookup doesn't emit directory items.
      if (FileExists(file.n())) {
        if (Overwrite) {
          DeleteFile(file.n());
        } else {
          throw new MailProtocolException(608, "Item with the same name already exists.");
        }
      }
      RenameFile(file.n());
    }

    /// <summary>
    /// Same order as AddQueryParameter: the destination share is only validated, and the source
    /// share stays active for CopyFile, which gets the destination share name explicitly.
    /// </summary>
    public void CopyItem(string source, string destination) {
      TextBuffer sourceShare = new TextBuffer();
      TextBuffer sourceFile = new TextBuffer();
      TextBuffer destShare = new TextBuffer();
      TextBuffer destFile = new TextBuffer();
      TransferEngine2.SplitPath(source, sourceShare, sourceFile, true);
      TransferEngine2.SplitPath(destination, destShare, destFile, true);
      SelectShare(destShare);
      SelectShare(sourceShare);
      if (sourceFile.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      if (destFile.e() == 0) {
        throw new MailProtocolException(604, "Invalid file name.");
      }
      CopyFile(sourceFile.n(), destFile.n(), destShare.n());
    }
  }

  /// <summary>
  /// Path-based operations over the bucket client. The service works with bucket ids, so bucket
  /// names from paths are turned into ids through a name-to-id cache.
  /// </summary>
  internal sealed class BucketFolder : StorageClient {
    //Fields
    public bool suppressed;
    /// <summary>
    /// Scratch buffer shared by every TrimSlashes call.
    /// </summary>
    private TextBuffer pathBuffer = new TextBuffer();
    private DateFormatter2 dateFormatter = new DateFormatter2();
    /// <summary>
    /// Reused by each FormatTimestamp call.
    /// </summary>
    private TextBuffer timestampBuffer = new TextBuffer();
    /// <summary>
    /// bucketIds and bucketNames are parallel lists, where index i of each describes one cached
    /// bucket. CacheBucket and RemoveCachedBucket always change both at the same index to keep them
    /// aligned.
    /// </summary>
    private StringList2 bucketIds = new StringList2();
    private StringList2 bucketNames = new StringList2();
    //Constructors
    public BucketFolder(object param1, object param2) : base(param1, param2) {
      suppressed = false;
    }

    //Methods
    public string FormatTimestamp(long millis) {
      timestampBuffer.o();
      if (millis == 0) {
        return timestampBuffer.n();
      }
      try {
        dateFormatter.SetFromUnixMillis(millis);
        dateFormatter.Format(timestampBuffer, "yyyy-MM-ddTHH:mm:ss.xxx\'Z\'");
      }
      catch (Exception) {
        timestampBuffer.SetNumber(millis);
      }
      return timestampBuffer.n();
    }

    /// <summary>
    /// Drops at most one leading and one trailing '/': "/b/x/" becomes "b/x", while "//b" keeps one
    /// leading slash.
    /// </summary>
    private string TrimSlashes(string path) {
      pathBuffer.k(path);
      if (pathBuffer.StartsWith("/")) {
        pathBuffer.SliceFrom(1);
      }
      if (pathBuffer.EndsWith("/")) {
        pathBuffer.Slice(0, pathBuffer.e() - 1);
      }
      return pathBuffer.n();
    }

    private void CacheBucket(string bucketName, string bucketId) {
      // Empty names and "/" are never cached.
      if (GetLength(bucketName) == 0 || CompareOrdinal("/", bucketName) == 0) {
        return;
      }
      bucketName = TrimSlashes(bucketName);
      // The first id stored for a name wins; a later call with the same name and a different id is
      // ignored.
      if (bucketNames.FindIndex(bucketName) < 0) {
        bucketNames.Add(bucketName);
        bucketIds.Add(bucketId);
      }
    }

    /// <summary>
    /// Looks up by id, so callers pass the resolved id, as Head does. An unknown id leaves both
    /// lists unchanged.
    /// </summary>
    private void RemoveCachedBucket(string bucketId) {
      int index = bucketIds.FindIndex(bucketId);
      if (index > -1) {
        bucketNames.TryRemoveAt(index);
        bucketIds.TryRemoveAt(index);
      }
    }

    private bool TryGetCachedBucketId(string bucketName, TextBuffer bucketId) {
      // Empty names and "/" always miss; other names are trimmed the same way as when they were
      // cached, so "/b" and "b" find the same entry.
      if (GetLength(bucketName) == 0 || CompareOrdinal("/", bucketName) == 0) {
        return false;
      }
      bucketName = TrimSlashes(bucketName);
      int index = bucketNames.FindIndex(bucketName);
      if (index > -1) {
        bucketId.k(bucketIds.GetItem(index));
        return true;
      }
      return false;
    }

    /// <summary>
    /// Writes the id for the bucket named in bucketName into bucketId. The cache is tried first, so
    /// ListBuckets runs only on a miss.
    /// </summary>
    private void ResolveBucketId(string bucketName, TextBuffer bucketId) {
      TextBuffer name = new TextBuffer();
      name.k(TrimSlashes(bucketName));
      if (!TryGetCachedBucketId(name.n(), bucketId)) {
        TextBuffer bucket = new TextBuffer();
        TextBuffer rest = new TextBuffer();
        // On a miss, only the first path segment is compared with the listed bucket names.
        TransferEngine2.SplitPath(name.n(), bucket, rest, true);
        ListBuckets();
        bool found = false;
        // Every bucket seen up to and including the match is cached, and the loop stops there, so
        // buckets listed after the match are not cached.
        for (int i = 0; i < GetBuckets().Count; i++) {
          BucketInfo info = (BucketInfo)GetBuckets()[i];
          CacheBucket(info.a(), info.T());
          if (bucket.IsEqual(info.a())) {
            bucketId.k(info.T());
            found = true;
            break;
          }
        }
        if (!found) {
          // Calls o on the output buffer before error 604, whose message names the bucket segment
          // that wasn't found.
          bucketId.o();
          TextBuffer message = new TextBuffer();
          message.k("Bucket not found: ");
          message.x(bucket.n());
          throw new MailProtocolException(604, message.n());
        }
      }
    }

    /// <summary>
    /// Resolves the bucket, then calls DeleteFileVersion with the id and the remainder.
    /// </summary>
    public void CreateFolder(string path) {
      TextBuffer bucket = new TextBuffer();
      TextBuffer file = new TextBuffer();
      path = TrimSlashes(path);
      TransferEngine2.SplitPath(path, bucket, file, true);
      // The same buffer serves as input and output, so after this call `bucket` holds what
      // ResolveBucketId wrote, and later calls pass that.
      ResolveBucketId(bucket.n(), bucket);
      DeleteFileVersion(bucket.n(), file.n());
    }

    /// <summary>
    /// Passes the bucket name and remainder to WriteString without resolving the name to an id.
    /// </summary>
    public void SetApplicationKeyId(string path) {
      TextBuffer bucket = new TextBuffer();
      TextBuffer file = new TextBuffer();
      path = TrimSlashes(path);
      TransferEngine2.SplitPath(path, bucket, file, true);
      WriteString(bucket.n(), file.n());
    }

    /// <summary>
    /// With no bucket part, ListBuckets runs once, with no paging loop. Otherwise files in the
    /// resolved bucket are listed, under the slash-ended remainder when one is given.
    /// </summary>
    public void ListDirectory(string path, bool recursive) {
      TextBuffer bucket = new TextBuffer();
      TextBuffer file = new TextBuffer();
      path = TrimSlashes(path);
      TransferEngine2.SplitPath(path, bucket, file, true);
      if (bucket.e() == 0) {
        ListBuckets();
      } else {
        try {
          // Suppression covers name resolution, so a ListBuckets run there doesn't show buckets in
          // a file listing. The finally lowers it even when the bucket is not found.
          suppressed = true;
          ResolveBucketId(bucket.n(), bucket);
        } finally {
            suppressed = false;
        }
        if (!recursive) {
          // This calls the base class's HasPath, not the method of the same name below; "/" is set
          // only for non-recursive listings and reset to "" in the finally.
          base.HasPath("/");
        }
        if (file.e() > 0) {
          if (!file.EndsWith("/")) {
            file.x("/");
          }
          SetNamePrefix(file.n());
        }
        try {
          do {
            // Pages repeat while GetFileNameCursor() has length. The finally clears the cursor as
            // well as the prefix, so the next listing starts from the first page.
            ListFileNames(bucket.n());
          } while (GetLength(GetFileNameCursor()) > 0);
        }
        finally {
            base.HasPath("");
            SetNamePrefix("");
            SetFileNameCursor("");
        }
      }
    }

    /// <summary>
    /// A bucket-only path creates the bucket and caches the returned id, so later calls skip
    /// ListBuckets. A deeper path uploads a slash-ended name into the resolved bucket.
    /// </summary>
    public void HasPath(string path) {
      TextBuffer bucket = new TextBuffer();
      TextBuffer file = new TextBuffer();
      path = TrimSlashes(path);
      TransferEngine2.SplitPath(path, bucket, file, true);
      if (file.e() == 0) {
        string bucketId = CreateBucket(bucket.n(), "");
        CacheBucket(bucket.n(), bucketId);
      } else {
        if (!file.EndsWith("/")) {
          file.x("/");
        }
        ResolveBucketId(bucket.n(), bucket);
        UploadFile(bucket.n(), file.n());
      }
    }

    /// <summary>
    /// A bucket-only path empties and then deletes the whole bucket; a deeper path calls
    /// DeleteFileVersion for the slash-ended remainder.
    /// </summary>
    public void Head(string path) {
      TextBuffer bucket = new TextBuffer();
      TextBuffer file = new TextBuffer();
      path = TrimSlashes(path);
      TransferEngine2.SplitPath(path, bucket, file, true);
      ResolveBucketId(bucket.n(), bucket);
      if (file.e() == 0) {
        // All versions are gathered, page by page, before any deletion, because the bucket is
        // deleted afterwards.
        do {
          ListFileVersions(bucket.n());
        } while (GetLength(GetFileVersionCursor()) > 0);
        FileEntry version = null;
        // Entries are walked from last to first: those whose Mu() equals "start" go to
        // CancelLargeFile and the rest to DeleteFile, each with Ml().
        for (int i = ConfigureSecondary().Count - 1; i >= 0; i--) {
          version = (FileEntry)ConfigureSecondary()[i];
          if (CompareOrdinal("start", version.Mu()) == 0) {
            CancelLargeFile(version.Ml());
          }
          else {
            DeleteFile(version.Ml());
          }
        }
        DeleteBucket(bucket.n());
        // `bucket` holds the id by now, which is what RemoveCachedBucket looks up in bucketIds.
        RemoveCachedBucket(bucket.n());
      }
      else {
        if (!file.EndsWith("/")) {
          file.x("/");
        }
        DeleteFileVersion(bucket.n(), file.n());
      }
    }

    /// <summary>
    /// Existence is checked with the bucket name before resolution and only when overwrite is false
    /// (608 if found); the upload itself uses the resolved id.
    /// </summary>
    public void UploadFile(string path, bool overwrite) {
      TextBuffer bucket = new TextBuffer();
      TextBuffer file = new TextBuffer();
      path = TrimSlashes(path);
      TransferEngine2.SplitPath(path, bucket, file, true);
      if (!overwrite && VerifyFileExists(bucket.n(), file.n())) {
        throw new MailProtocolException(608, "Item with the same name already exists.");
      }
      ResolveBucketId(bucket.n(), bucket);
      UploadFile(bucket.n(), file.n());
    }

    /// <summary>
    /// Only the source path goes through TrimSlashes; the destination is split as given.
    /// </summary>
    public void CopyItem(string source, string destination) {
      TextBuffer sourceBucket = new TextBuffer();
      TextBuffer sourceFile = new TextBuffer();
      TextBuffer destBucket = new TextBuffer();
      TextBuffer destFile = new TextBuffer();
      source = TrimSlashes(source);
      TransferEngine2.SplitPath(source, sourceBucket, sourceFile, true);
      TransferEngine2.SplitPath(destination, destBucket, destFile, true);
      // Both names are resolved to ids in place, the destination first. Either one being unknown
      // raises 604 before any listing.
      ResolveBucketId(destBucket.n(), destBucket);
      ResolveBucketId(sourceBucket.n(), sourceBucket);
      do {
        // Lists every file name in the source bucket, repeating while the cursor has length, so
        // the scan below sees all pages.
        ListFileNames(sourceBucket.n());
      } while (GetLength(GetFileNameCursor()) > 0);
      FileEntry version = null;
      // Scans from the last entry and stops at the first whose Mw() equals the source name, then
      // puts that entry's Ml() in place of the name. With no match, the name itself goes to
      // CopyFile.
      for (int i = ConfigureSecondary().Count - 1; i >= 0; i--) {
        version = (FileEntry)ConfigureSecondary()[i];
        if (CompareOrdinal(sourceFile.n(), version.Mw()) == 0) {
          sourceFile.k(version.Ml());
          break;
        }
      }
      CopyFile(sourceFile.n(), destBucket.n(), destFile.n());
    }
  }
}
