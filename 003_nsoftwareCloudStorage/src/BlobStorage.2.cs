/*
 * Fetches Microsoft Graph collections and turns their JSON replies into client state and events.
 * Each loader builds or reuses a request URL, sends it with SendHeaderAsync, then reads the reply
 * by pointing SetPath at /json/value and visiting its elements by 1-based index.
 * LoadDriveItemsAsync hands item parsing to FlushAsync3 and then saves the reply's continuation
 * links so a later call in the same mode can resume from them. LoadDriveListAsync depends on
 * HandleEventAsync to copy each drive's fields, and LoadGroupMembershipAsync follows next links
 * itself until none remain.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
  internal partial class GraphDriveClient : ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents {

  /// <summary>
  /// Collects the ids of every group the selected user (or the signed-in user when userId is empty)
  /// belongs to, across all result pages, and writes them into output.
  /// </summary>
  async Task LoadGroupMembershipAsync(TextBuffer3 output) {
    TextBuffer3 path = new TextBuffer3();
    StringList groupIds = new StringList();
    if (userId.H() > 0) {
      path.U("/users/%s/memberOf", new object[]{userId.T()});
    }
    else {
      path.m("/me/memberOf");
    }
    // Only ids are asked for; group entries are told apart from other members by their
    // @odata.type.
    SetExtraHeader("$select", "id");
    await SendHeaderAsync(path.T(), 1, "");
    ((ElementAccessor)this).SetPath("/json/value");
    int count = ((ElementAccessor)this).GetTimeout();
    while (count > 0) {
      for (int i = 1; i <= count; i = i+1) {
        AppendIndexedPath("/json/value", i, "/@odata.type");
        // B yields 0 on a match here, so only entries typed as a group add their id and other
        // member types are skipped.
        if (((Defaults)this).B("#microsoft.graph.group", ((ElementAccessor)this).FinishAsync()) == 0) {
          AppendIndexedPath("/json/value", i, "/id");
          groupIds.AddText(((ElementAccessor)this).FinishAsync());
        }
      }
      // When a next link exists, path now holds it and is sent unchanged, so the loop runs once
      // per page.
      bool hasNextPage = await ReadValueAsync("/json/@odata.nextLink", path);
      if (hasNextPage) {
        // Both flags are set true whenever the request URL is a stored link rather than a built
        // path, as in LoadDriveItemsAsync.
        isCancelled = isClosed = true;
        await SendHeaderAsync(path.T(), 1, "");
        ((ElementAccessor)this).SetPath("/json/value");
        count = ((ElementAccessor)this).GetTimeout();
      }
      else {
        count = 0;
      }
    }
    // Ids are joined with semicolons, for example a and b become "a;b".
    JoinValues(groupIds, ";", output);
  } // LoadGroupMembershipAsync

  /// <summary>
  /// Loads one page of drive items: mode 0 is a delta query, 1 lists children, 2 runs a search and
  /// 3 lists items shared with the user. Each mode first reuses its saved continuation link and
  /// only builds a fresh URL when none is saved.
  /// </summary>
  async Task LoadDriveItemsAsync(int mode, string searchQuery) {
    TextBuffer3 url = new TextBuffer3();
    bool useLink = true;
    switch (mode) {
      case 0:
        // The literal "latest" is not a URL; it is sent as the token header with the delta
        // request.
        if (accountName.Z("latest")) {
          SetExtraHeader("token", "latest");
          accountName.L();
        }
        if (accountName.H() > 0) {
          url.m(accountName.T());
        }
        else if (parentPath.H() > 0) {
          url.m(parentPath.T());
        }
        else {
          BuildRootUrl("delta", "", "", url);
          useLink = false;
        }
        break;
      case 1:
        if (contentTypeName.H() > 0) {
          url.m(contentTypeName.T());
        }
        else {
          BuildItemUrl("children", "", url);
          useLink = false;
        }
        break;
      case 3:
        if (contentTypeName.H() > 0) {
          url.m(contentTypeName.T());
        }
        else {
          if (userId.H() > 0) {
            url.U("/users/%s/drive/sharedWithMe", new object[]{userId.T()});
          }
          else {
            url.m("/me/drive/sharedWithMe");
          }
          useLink = false;
        }
        break;
      case 2:
        if (cTag.H() > 0) {
          url.m(cTag.T());
        }
        else {
          BuildItemUrl("search", "", url);
          // The search text is placed inside (q='...') after the search segment.
          url.a("(q='");
          url.TF(searchQuery);
          url.a("')");
          useLink = false;
        }
        break;
    }
    // $top is added only to freshly built URLs, so a saved link is sent exactly as stored.
    if ((useLink == false) && (maxResults > 0)) SetExtraHeaderInt("$top", maxResults);
    isCancelled = isClosed = useLink;
    await SendHeaderAsync(url.T(), 1, "");
    // Items are kept only when accumulation is on, the previous call used the same mode and this
    // call follows a link; for example, AccumulatePages true, rangeIndex 1, mode 1 and a saved
    // link keeps the list, while any other combination clears it.
    if (!(AccumulatePages && rangeIndex == mode) || !useLink) ClearItems();
    await FlushAsync3();
    switch (mode) {
      case 0:
        // Delta mode saves both the next link and the delta link, or empty strings when the reply
        // lacks them.
        bool hasNextLink = await ((ElementAccessor)this).ExtractHeader("/json/@odata.nextLink");
        SetDebugName(hasNextLink ? ((ElementAccessor)this).FinishAsync() : "");
        bool hasDeltaLink = await ((ElementAccessor)this).ExtractHeader("/json/@odata.deltaLink");
        ExtractHeader(hasDeltaLink ? ((ElementAccessor)this).FinishAsync() : "");
        break;
      case 1:
      case 3:
        // Modes 1 and 3 save their next link through the same setter.
        bool hasChildrenLink = await ((ElementAccessor)this).ExtractHeader("/json/@odata.nextLink");
        SetContentTypeName(hasChildrenLink ? ((ElementAccessor)this).FinishAsync() : "");
        break;
      case 2:
        bool hasSearchLink = await ((ElementAccessor)this).ExtractHeader("/json/@odata.nextLink");
        SetCTag(hasSearchLink ? ((ElementAccessor)this).FinishAsync() : "");
        break;
    }
    // Recorded so the next call can tell whether it continues the same mode.
    rangeIndex = mode;
  } // LoadDriveItemsAsync

  /// <summary>
  /// Builds one drive record per element of /json/value, registers it and raises the drive-list
  /// event with its fields.
  /// </summary>
  async Task LoadDriveListAsync() {
    TextBuffer3 path = new TextBuffer3();
    ((ElementAccessor)this).SetPath("/json/value");
    int count = ((ElementAccessor)this).GetTimeout();
    for (int i = 1; i <= count; i = i+1) {
      SessionState2 drive = new SessionState2();
      path.U("/json/value/[%d]", new object[]{i});
      await HandleEventAsync(path.T(), drive);
      AddListener(drive);
      RaiseDriveList(drive.GetHeaders(), drive.GetUrl(), drive.GetBody(), drive.GetRetries(), drive.GetHttpMethod(), drive.GetContentType());
    } // for
  } // LoadDriveListAsync

  /// <summary>
  /// Copies each JSON field of one drive that is present into the matching SessionState2 setter;
  /// absent fields leave the record unchanged.
  /// </summary>
  async Task HandleEventAsync(string itemPath, SessionState2 drive) {
    if (await ExistsPathAsync(itemPath, "/quota/deleted")) drive.SetOffset(((ElementAccessor)this).GetEcdheCurves());
    if (await ExistsPathAsync(itemPath, "/description")) drive.SetBody(((ElementAccessor)this).FinishAsync());
    if (await ExistsPathAsync(itemPath, "/id")) drive.SetHeaders(((ElementAccessor)this).FinishAsync());
    if (await ExistsPathAsync(itemPath, "/name")) drive.SetUrl(((ElementAccessor)this).FinishAsync());
    if (await ExistsPathAsync(itemPath, "/owner/user/id")) drive.SetHttpMethod(((ElementAccessor)this).FinishAsync());
    if (await ExistsPathAsync(itemPath, "/owner/user/displayName")) drive.SetContentType(((ElementAccessor)this).FinishAsync());
    // Checked after the user owner, so a group owner overwrites user owner values if both appear.
    if (await ExistsPathAsync(itemPath, "/owner/group/id")) drive.SetHttpMethod(((ElementAccessor)this).FinishAsync());
    if (await ExistsPathAsync(itemPath, "/owner/group/displayName")) drive.SetContentType(((ElementAccessor)this).FinishAsync());
    if (await ExistsPathAsync(itemPath, "/quota/remaining")) drive.SetLength(((ElementAccessor)this).GetEcdheCurves());
    if (await ExistsPathAsync(itemPath, "/quota/state")) drive.SetFlags(GetAccessLevel(((ElementAccessor)this).FinishAsync()));
    if (await ExistsPathAsync(itemPath, "/quota/total")) drive.SetTimestamp(((ElementAccessor)this).GetEcdheCurves());
    if (await ExistsPathAsync(itemPath, "/driveType")) drive.SetRetries(GetAccountKind(((ElementAccessor)this).FinishAsync()));
    if (await ExistsPathAsync(itemPath, "/quota/used")) drive.SetElapsed(((ElementAccessor)this).GetEcdheCurves());
  } // HandleEventAsync

  /// <summary>
  /// Parses every element of /json/value into an item, adds it and raises the resource-list event
  /// for it.
  /// </summary>
  async Task FlushAsync3() {
    TextBuffer3 path = new TextBuffer3();
    ((ElementAccessor)this).SetPath("/json/value");
    int count = ((ElementAccessor)this).GetTimeout();
    for (int i = 1; i <= count; i = i+1) {
      ClientConfig2 item = new ClientConfig2();
      // When paged is set, each item's fields are read from its remoteItem child instead of the
      // element itself.
      path.U(paged ? "/json/value/[%d]/remoteItem" : "/json/value/[%d]", new object[]{i});
      await ApplyItemAsync(path.T(), item);
      AddItem(item);
      FireResourceList(item.GetIssuer(), item.GetNonce(), item.GetThumbprint(), item.GetPassword(), item.GetAttempts(), item.GetUsername(), item.GetSignature(), item.GetExpiry(), item.GetDomain(), item.IsEnabled());
    } // for
  } // FlushAsync3
  }
}
