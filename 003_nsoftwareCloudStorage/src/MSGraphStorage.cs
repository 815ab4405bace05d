/*
 * Configures a Microsoft Graph drive client: settings live in text buffers and flags that
 * ResetFields restores to defaults, and validating setters guard the few constrained options.
 * BuildUrl and its helpers turn the selected drive (drive, group, site, user or the signed-in
 * user) and item (ID, remote path or special folder) into a relative resource path.
 * BuildRequestUrl then adds the base URL and version and rebuilds the query string from
 * queryParams and any query already on the URL. Upload helpers read the session's expiry and next
 * expected byte, and write the matching Content-Range header. The OAuth connection is pointed at
 * the Microsoft identity platform's authorize and token endpoints, both when it is created and on
 * each reset.
 */
using System;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace BlobStorage
{
  partial class GraphDriveClient : ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents
  {
    /// <summary>
    /// Accepted range is 0 to 2, enforced by SetListDrivesScope.
    /// </summary>
    private int listDrivesScope;
    private bool extraFlag;
    /// <summary>
    /// -1 is the default and the only accepted value outside 1 to 1000.
    /// </summary>
    private int maxResults;
    private bool renameOnConflict;
    private OAuthConnection oauth;
    /// <summary>
    /// absoluteUrl skips the base URL and version prefix in BuildRequestUrl, and rawUrl stops it
    /// before any query handling; normalizeQuery only affects query parsing there.
    /// </summary>
    private bool normalizeQuery, monitorPending, absoluteUrl, rawUrl;
    private int lastStatus;
    /// <summary>
    /// Holds SessionState2 entries, added through AddListener.
    /// </summary>
    private ObjectList listeners = new ObjectList();
    /// <summary>
    /// Name/value entries that BuildRequestUrl copies into ExtraHeaders before the URL's own query
    /// pairs.
    /// </summary>
    private ObjectList queryParams = new ObjectList();
    /// <summary>
    /// Holds ClientConfig2 entries that FindItem scans in insertion order.
    /// </summary>
    private ObjectList items = new ObjectList();
    private TextBuffer3 contentKey = new TextBuffer3();
    private TextBuffer3 debugName = new TextBuffer3();
    private TextBuffer3 timeout = new TextBuffer3();
    private TextBuffer3 culture = new TextBuffer3();
    private TextBuffer3 recordFileName = new TextBuffer3();
    private TextBuffer3 messageText = new TextBuffer3();
    private TextBuffer3 extraText = new TextBuffer3();
    private TextBuffer3 linkScope = new TextBuffer3();
    private TextBuffer3 driveId = new TextBuffer3(), path = new TextBuffer3(), baseUrl = new TextBuffer3();
    private TextBuffer3 groupId = new TextBuffer3(), localFileName = new TextBuffer3(), itemPath = new TextBuffer3();
    private TextBuffer3 remoteId = new TextBuffer3(), remotePath = new TextBuffer3();
    private ByteBuffer3 contentBytes = new ByteBuffer3();
    private TextBuffer3 contentTypeName = new TextBuffer3(), etag = new TextBuffer3(), cTag = new TextBuffer3();
    private TextBuffer3 siteId = new TextBuffer3(), auxValue1 = new TextBuffer3(), auxValue2 = new TextBuffer3();
    private TextBuffer3 expirationDateTime = new TextBuffer3(), userId = new TextBuffer3(), specialFolder = new TextBuffer3();
    private IDriveListEvents driveListEvents = null;
    private TextBuffer3 conflictBehavior = new TextBuffer3();
    /// <summary>
    /// Keeps the owner as the drive-list event sink only when it implements IDriveListEvents;
    /// otherwise driveListEvents stays null.
    /// </summary>
    public GraphDriveClient(object owner, object context):base(owner,context)
    {
      if (owner is IDriveListEvents) driveListEvents = (IDriveListEvents) owner;
      // The connection must exist before ResetFields runs, because ResetFields calls SendTextAsync
      // on it again.
      oauth = new OAuthConnection(null, context, this);
      oauth.SendTextAsync(
        "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
        "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
      this.ResetFields();
    }

    private void ResetFields()
    {
      normalizeQuery = false;
      monitorPending = false;
      absoluteUrl = false;
      rawUrl = false;
      // -1 is the starting value, before any status has been recorded.
      lastStatus = -1;
      listDrivesScope = 0;
      extraFlag = false;
      maxResults = -1;
      renameOnConflict = false;
      cN("application/json");
      cH(1);
      // Initialize private fields
      debugName.L();
      conflictBehavior.L();
      timeout.L();
      culture.m("0.0");
      recordFileName.L();
      messageText.L();
      extraText.L();
      // The default scope is "anonymous", one of the two values SetLinkScope accepts.
      linkScope.m("anonymous");
      this.driveId.L();
      listeners.Clear();

      path.L();
      // The default Graph host; SetThreadCulture falls back to it when given an empty value.
      baseUrl.m("https://graph.microsoft.com");
      this.groupId.L();
      // ExtraHeaders also carries the query parameters that BuildRequestUrl writes into the URL,
      // so clearing it here drops any left over from earlier requests.
      ExtraHeaders.Clear();
      localFileName.L();
      itemPath.L();
      remoteId.L();
      remotePath.L();

      items.Clear();
      contentBytes.Clear();

      contentTypeName.L();
      etag.L();
      cTag.L();
      siteId.L();
      auxValue1.L();
      auxValue2.L();
      expirationDateTime.L();
      userId.L();
      specialFolder.L();

      contentKey.L();

      oauth.SendTextAsync(
        "https://login.microsoftonline.com/common/oauth2/v2.0/authorize",
        "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
    }

    public override void SetContentKey(string value)
    {
      contentKey.m(value);
      base.SetContentKey(value);
    }

    public override string GetContentKey()
    {
      return contentKey.T();
    }

    public string ResetState3()
    {
      return debugName.T();
    }

    public void SetDebugName(string value)
    {
      // Local file name and debug name exclude each other: when o reports a positive result for
      // both the new value and the current local file name, the local file name is reset before
      // the new value is stored.
      if (((Defaults)this).o(value) > 0 && ((Defaults)this).o(this.GetLocalFileName()) > 0)
      {
        this.ExtractHeader("");
      }

      debugName.m(value);
    }

    public string GetTimeout()
    {
      return timeout.T();
    }

    public string GetThreadCulture()
    {
      return culture.T();
    }

    public string GetRecordFileName()
    {
      return recordFileName.T();
    }

    public string TryReceive()
    {
      return linkScope.T();
    }

    public void SetLinkScope(string value)
    {
      // The value is staged in a temporary buffer and stored only after it passes the check, so a
      // rejected value leaves the previous scope in place.
      TextBuffer3 scope = new TextBuffer3();
      scope.m(value);
      scope.J();
      if (!scope.o("anonymous")
                && !scope.o("organization"))
        throw new MailException(202, "CreateLinkScope must be set to \"anonymous\" or \"organization\".");

      linkScope.m(scope.T());
    }

    public string GetEncryptionAlgorithm()
    {
      return this.driveId.T();
    }

    public void SetDriveId(string value)
    {
      this.driveId.m(value);
    }

    public virtual ObjectList GetListeners()
    {
      return listeners;
    }

    public string FinishAsync()
    {
      return path.T();
    }

    public void SetPath(string value)
    {
      path.m(value);
    }

    public string HasPendingData()
    {
      return baseUrl.T();
    }

    /// <summary>
    /// Despite its name, this setter writes the base URL, which BuildRequestUrl places in front of
    /// "/v1.0".
    /// </summary>
    public void SetThreadCulture(string value)
    {

      baseUrl.m(value);

      baseUrl.r();

      if (baseUrl.H() == 0)
      {
        baseUrl.m("https://graph.microsoft.com");
      }
      else if (baseUrl.Ta("/"))
      {
        baseUrl.L(0, baseUrl.H() - 1);
      }
    }

    public int ConfigureBuilder()
    {
      return listDrivesScope;
    }

    public void SetListDrivesScope(int value)
    {
      if (value < 0 || value > 2)
        throw new MailException(202, "ListDrivesScope must be set to 0, 1, or 2.");

      listDrivesScope = value;
    }

    public int GetSupportedGroups()
    {
      return maxResults;
    }

    public void SetMaxResults(int value)
    {
      // Examples: -1, 1 and 1000 are accepted; 0, -5 and 1001 throw error 202.
      if ((value != -1 && value < 1) || value > 1000)
        throw new MailException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");

      maxResults = value;
    }

    public string GetLocalFileName()
    {
      return localFileName.T();
    }

    /// <summary>
    /// The mirror of SetDebugName: a non-empty local file name resets the debug name when the debug
    /// name is already set.
    /// </summary>
    public void ExtractHeader(string value)
    {
      if (((Defaults)this).o(value) > 0 && ((Defaults)this).o(this.ResetState3()) > 0)
      {
        SetDebugName("");
      }

      localFileName.m(value);
    }

    public ObjectList ConnectAsync()
    {
      return queryParams;
    }

    public string GetEcdheCurves()
    {
      return Range.T();
    }

    public void SetFileName(string value)
    {
      Range.m(value);
    }

    public string GetUseCustomEventQueue()
    {
      return remoteId.T();
    }

    public void SetEncryptionKey(string value)
    {
      remoteId.m(value);
    }

    public string GetRemotePath()
    {
      return remotePath.T();
    }

    public void SetRemotePath(string value)
    {
      remotePath.m(value);
    }

    public bool GetStartByte()
    {
      return renameOnConflict;
    }

    public void SetRenameOnConflict(bool value)
    {
      renameOnConflict = value;
    }

    public byte[] ResetBuffers()
    {
      return contentBytes.GetBytes();
    }

    public void SetContentBytes(byte[] value)
    {
      contentBytes.SetBytes(value);
    }

    public string GetContentTypeName()
    {
      return contentTypeName.T();
    }

    public void SetContentTypeName(string value)
    {
      contentTypeName.m(value);
    }

    public virtual ObjectList GetItems()
    {
      return items;
    }

    public string GetEtag()
    {
      return etag.T();
    }

    public void SetEtag(string value)
    {
      etag.m(value);
    }

    public string GetCTag()
    {
      return cTag.T();
    }

    public void SetCTag(string value)
    {
      cTag.m(value);
    }

    public string GetSiteId()
    {
      return siteId.T();
    }

    public void SetSiteId(string value)
    {
      siteId.m(value);
    }

    public ProfileRequest EndProgress()
    {
      return oauth.GetRecordFileName();
    }

    protected internal virtual void AddListener(SessionState2 listener)
    {
      listeners.Add(listener);
    }

    protected internal virtual void ClearListeners()
    {
      listeners.Clear();
    }

    protected internal virtual void AddItem(ClientConfig2 item)
    {
      items.Add(item);
    }

    protected internal virtual void ClearItems()
    {
      items.Clear();
    }

    protected internal virtual int GetItemCount()
    {
      return items.Count;
    }

    protected internal virtual ClientConfig2 GetItem(int index)
    {
      return (ClientConfig2)(items[index]);
    }

    protected internal virtual void RaiseDriveList(string id, string name, string driveType, int quotaState, string ownerId, string ownerName)
    {
      FireDriveList(id, name, driveType, quotaState, ownerId, ownerName);
    }

    /// <summary>
    /// Appends a path in Graph's colon form: the first segment adds the opening ':' and later
    /// segments only add '/' joins. Backslashes become forward slashes, and exactly one '/' is kept
    /// at the join. Example: "/me/drive/root" plus "docs\a.txt" gives "/me/drive/root:/docs/a.txt".
    /// </summary>
    private void AppendPathSegment(string segment, TextBuffer3 url)
    {
      // An empty segment leaves the URL untouched, so no colon is added either.
      if (((Defaults)this).o(segment) == 0) return;

      TextBuffer3 part = new TextBuffer3();
      part.m(segment);
      part.r();

      part.k("\\\\", "/");
      part.k("\\", "/");

      if (!url.Tn(":"))
      {
        url.W(':');
      }

      // Both sides have a slash, so the segment's leading one is removed to avoid "//".
      if (url.Ta("/") && part.TT("/"))
      {
        part.U(1);
      }
      else if (!url.Ta("/") && !part.TT("/"))
      {
        url.W('/');
      }

      url.TF(part.T());
    }

    /// <summary>
    /// Drive selection follows a fixed priority: drive ID, then group ID, then site ID, then user
    /// ID, and otherwise the signed-in user's drive. Example: with both a group ID "g1" and a site
    /// ID set, the result is "/groups/g1/drive" and the site ID is ignored.
    /// </summary>
    private void BuildDriveRoot(TextBuffer3 url)
    {
      if (this.driveId.H() > 0)
      {
        url.m("/drives/");
        url.TF(this.driveId.T());
      }
      else if (this.groupId.H() > 0)
      {
        url.m("/groups/");
        url.TF(this.groupId.T());
        url.a("/drive");
      }
      else if (siteId.H() > 0)
      {
        url.m("/sites/");
        url.TF(siteId.T());
        url.a("/drive");
      }
      else
        if (userId.H()>0) {
          url.U("/users/%s/drive", userId.T());
        }
        else
        {
          url.m("/me/drive");
        }
    }

    /// <summary>
    /// Uses the selected remote ID and remote path, with itemPath as the relative path beneath an
    /// item ID or special folder.
    /// </summary>
    private void BuildItemUrl(string action, string subPath, TextBuffer3 url)
    {
      this.BuildUrl(action, GetUseCustomEventQueue(), this.GetRemotePath(), itemPath.T(), subPath, url);
    }

    private void BuildUrlFor(string action, string itemId, string itemRemotePath, TextBuffer3 url)
    {
      this.BuildUrl(action, itemId, itemRemotePath, "", "", url);
    }

    /// <summary>
    /// The item part follows its own priority: item ID, then remote path under root, then special
    /// folder, then plain root. The relative path is appended only after an item ID or special
    /// folder, while subPath is appended in every case. An action closes an open colon path before
    /// it is added, for example "/me/drive/root:/docs/a.txt" with action "content" becomes
    /// "/me/drive/root:/docs/a.txt:/content".
    /// </summary>
    private void BuildUrl(string action, string itemId, string itemRemotePath, string relativePath, string subPath, TextBuffer3 url)
    {
      BuildDriveRoot(url);

      if (((Defaults)this).o(itemId) > 0)
      {
        url.a("/items/");
        url.TF(itemId);
        AppendPathSegment(relativePath, url);
      }
      else if (((Defaults)this).o(itemRemotePath) > 0)
      {
        url.a("/root");
        AppendPathSegment(itemRemotePath, url);
      }
      else if (specialFolder.H() > 0)
      {
        url.G("/special/%s", specialFolder.T());
        AppendPathSegment(relativePath, url);
      }
      else
      {
        url.a("/root");
      }

      AppendPathSegment(subPath, url);
      if (((Defaults)this).o(action) > 0)
      {
        if (url.Tn(":"))
        {
          // A trailing slash is trimmed first so the closing colon sits directly after the last
          // path segment.
          if (url.Ta("/"))
          {
            url.L(0, url.H() - 1);
          }

          url.W(':');
        }

        if (!url.Ta("/"))
        {
          url.W('/');
        }

        url.a(action);
      }
    }

    /// <summary>
    /// The first literal for which B returns 0 picks the code: normal is 0, nearing 1, critical 2,
    /// and any other value, including empty, gives 3.
    /// </summary>
    private int ParseQuotaState(string state)
    {
      if (((Defaults)this).B(state, "normal") == 0) return 0;
      if (((Defaults)this).B(state, "nearing") == 0) return 1;
      if (((Defaults)this).B(state, "critical") == 0) return 2;
      return 3;
    }

    /// <summary>
    /// Personal maps to 0, business to 1, and anything else to 2.
    /// </summary>
    private int ParseDriveType(string driveType)
    {
      if (((Defaults)this).B(driveType, "personal") == 0) return 0;
      if (((Defaults)this).B(driveType, "business") == 0) return 1;
      return 2;
    }

    /// <summary>
    /// Returns the first item in list order that matches. The issuer is compared only when one is
    /// given, the thumbprint is compared for every item, and the result is null when nothing
    /// matches or the list is empty.
    /// </summary>
    private ClientConfig2 FindItem(string issuer, string thumbprint)
    {
      bool hasIssuer = ((Defaults)this).o(issuer) > 0;
      int count = GetItemCount();
      for (int index = 0; index < count; index++)
      {
        ClientConfig2 item = GetItem(index);
        if (hasIssuer && ((Defaults)this).B(issuer, item.GetIssuer()) == 0) return item;
        if (((Defaults)this).B(thumbprint, item.GetThumbprint()) == 0) return item;
      }

      return null;
    }

    private void ParseUploadSession()
    {
      TextBuffer3 range = new TextBuffer3();
      Cursor.L("/json/expirationDateTime");
      expirationDateTime.m(Cursor.L());

      // Only the first range in nextExpectedRanges is read, and its start byte becomes the resume
      // position.
      Cursor.L("/json/nextExpectedRanges/[1]");
      range.m(Cursor.L());
      int dash = range.TE('-');
      // Example: "327680-" splits at index 6, leaving "327680" as StartByte. A value with no '-',
      // or one starting with '-', throws error 600 instead.
      if (dash > 0)
      {
        range.L(0, dash);
        StartByte = range.x();
      }
      else
        throw new MailException(600, "Could not parse upload response.");
    }

    private void UpdateConflictBehavior()
    {
      // Rename takes precedence over Overwrite; with neither set, conflicts fail.
      conflictBehavior.m(renameOnConflict ? "rename" : Overwrite ? "replace" : "fail");
    }

    private void CheckResourceSelected()
    {
      // Either a remote ID or a remote path is enough; error 604 is raised only when both are
      // empty.
      if (remoteId.H() == 0 && remotePath.H() == 0)
        throw new MailException(604, "A resource must be selected using RemoteId or RemotePath before attempting this operation.");
    }

    /// <summary>
    /// Example: first 0, last 327679 and total 1048576 produce "Content-Range: bytes
    /// 0-327679/1048576" followed by CRLF.
    /// </summary>
    private void SetContentRangeHeader(long first, long last, long total)
    {
      TextBuffer3 header = new TextBuffer3();
      header.a("Content-Range: bytes ");
      header.n(first);
      header.W('-');
      header.n(last);
      header.W('/');
      header.n(total);
      header.a("\r\n");
      cD(header.T());
    }

    private void BuildRequestUrl(string resource, TextBuffer3 url)
    {
      // With absoluteUrl set, the resource is taken as a full URL and nothing is put before it.
      if (!absoluteUrl)
      {
        url.m(baseUrl.T());
        url.a("/v1.0");
      }

      url.a(resource);
      url.y();
      // A raw URL keeps its query exactly as given and skips both queryParams and ExtraHeaders.
      if (rawUrl) return;

      int queryStart;
      for (int index = 0; index < queryParams.Count; index++)
      {
        ErrorBase param = (ErrorBase)queryParams[index];
        SetExtraHeader(param.P(), param.r());
      }

      // Any query already on the URL is removed and its pairs are re-added through SetExtraHeader,
      // so the whole query is rebuilt from ExtraHeaders in the final loop.
      queryStart = url.TE('?');
      if (queryStart > -1)
      {
        StringList parts = new StringList();
        this.SplitInto(url.Th(queryStart + 1), "&", parts);
        url.L(0, queryStart);
        TextBuffer3 name = new TextBuffer3();
        TextBuffer3 value = new TextBuffer3();
        for (int part = 0; part < parts.GetCount(); part++)
        {
          name.m(parts.GetString(part));
          int equals = name.TE('=');
          // A pair with no '=' or with '=' as its last character gets an empty value, so "a="
          // becomes name "a" with an empty value. A pair starting with '=', such as "=x", is
          // skipped.
          if (equals < 0 || equals >= name.H() - 1)
          {
            value.L();
            if (equals > 0) name.L(0, equals);
          }
          else if (equals > 0)
          {
            value.m(name.Th(equals + 1));
            name.L(0, equals);
          }
          else
          {
            continue;
          }

          if (normalizeQuery)
          {
            name.TT();
            value.TT();
            if (StringUtil.gP(value.n()))
            {
              value.G(value.n());
            }
          }

          SetExtraHeader(name.T(), value.T());
        }
      }

      // The first entry opens the query with '?' and every later one is joined with '&'.
      for (int index = 0; index < ExtraHeaders.Count; index++)
      {
        ErrorBase header = (ErrorBase)ExtraHeaders[index];
        url.W(index > 0 ? '&' : '?');
        url.TF(header.P());
        url.W('=');
        url.TF(header.r());
      }
    }
  }
}
