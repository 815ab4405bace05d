/*
 * Carries out remote drive operations: creating sharing links, deleting and downloading the
 * selected item, listing drives, items and children, and polling copy or upload progress. Most
 * methods build a request path in a TextBuffer3 and send it through SendHeaderAsync with a numeric
 * request code. The response is then read back by JSON path, either into fields or into event
 * arguments. Item operations first call CheckResourceSelected, and drive listing follows page
 * links through itemPath.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
internal partial class GraphDriveClient : ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents {

  /// <summary>
  /// Sends a JSON body of type ("view" when view is true, otherwise "edit") and scope to the item's
  /// createLink path with code 2, then returns the value found at /json/link/webUrl.
  /// </summary>
  public async Task<String> CreateLinkAsync(Boolean view) {
    CheckResourceSelected();
    TextBuffer3 url = new TextBuffer3();
    BuildItemUrl("createLink", "", url);
    ((ElementAccessor)this).ConfigureBuilder();
    await Builder.StartObjectAsync();
    await Builder.AddFieldAsync("type", view ? "view" : "edit", 2);
    await Builder.AddFieldAsync("scope", linkScope.ToText(), 2);
    // The object must be closed before Builder.ToText() is taken as the request body.
    await Builder.EndObjectAsync();
    await SendHeaderAsync(url.ToText(), 2, Builder.ToText());
    ((ElementAccessor)this).SetPath("/json/link/webUrl");
    return ((ElementAccessor)this).FinishAsync();
  }



  /// <summary>
  /// Uses request code 6 with an empty body on the selected item's path.
  /// </summary>
  public async Task DeleteResourceAsync() {
    CheckResourceSelected();
    TextBuffer3 url = new TextBuffer3();
    BuildItemUrl("", "", url);
    await SendHeaderAsync(url.ToText(), 6, "");
  }



  public async Task DownloadFileAsync() {
    CheckResourceSelected();
    ClientConfig2 resource = new ClientConfig2();
    await SendRequestAsync(GetUseCustomEventQueue(), GetRemotePath(), fileName.ToText(), resource);
    // A nonzero GetAttempts on the fetched item is treated as a folder, so error 607 is thrown
    // before WaitQuotaAsync runs.
    if (resource.GetAttempts() != 0) {
      throw new MailException(607, "The currently selected resource is a folder and cannot be downloaded.");
    }
    await WaitQuotaAsync(resource.GetExpiry());
  }



  public async Task ListLatestAsync() {
    SetDebugName("latest");
    await ListDrivesAsync();
  }



  public async Task GetDriveInfoAsync() {
    TextBuffer3 url = new TextBuffer3();
    SessionState2 drive = new SessionState2();
    AppendDriveBase(url);
    await SendHeaderAsync(url.ToText(), 1, "");
    // Parses the drive from /json, then leaves it as the only listener before the event is raised.
    await HandleEventAsync("/json", drive);
    ClearListeners();
    AddListener(drive);
    RaiseDriveList(drive.GetHeaders(), drive.GetUrl(), drive.GetBody(), drive.GetRetries(), drive.GetHttpMethod(), drive.GetContentType());
  }



  public async Task ListFilesAsync() {
    CheckResourceSelected();
    ClientConfig2 resource = new ClientConfig2();
    await SendRequestAsync(GetUseCustomEventQueue(), GetRemotePath(), fileName.ToText(), resource);
    // Clears the list first so it ends up holding only this item.
    ClearItems();
    AddItem(resource);
    FireResourceList(resource.GetIssuer(), resource.GetNonce(), resource.GetThumbprint(), resource.GetPassword(), resource.GetAttempts(), resource.GetUsername(), resource.GetSignature(), resource.GetExpiry(), resource.GetDomain(), resource.IsEnabled());
  }



  public async Task ListResourcesAsync() {
    await RetryAsync(0, "");
  }



  public async Task ListDrivesAsync() {
    TextBuffer3 url = new TextBuffer3();
    // A nonempty itemPath is sent as-is, skipping scope and $top. Otherwise scope 1 with groupId
    // "g" gives "/groups/" + encoded "g" + "/drives", and scope 2 with no siteId gives
    // "/sites/root/drives".
    if (itemPath.GetLength() > 0) {
      isCancelled = isClosed = true;
      url.SetText(itemPath.ToText());
    } else {
      switch (listDrivesScope) {
      case 1:
        if (groupId.GetLength() > 0) {
          url.SetText("/groups/");
          url.AppendEncoded(groupId.ToText());
          url.Append("/drives");
        } else {
          url.SetText("/drives");
        }
        break;
      case 2:
        if (siteId.GetLength() > 0) {
          url.SetText("/sites/");
          url.AppendEncoded(siteId.ToText());
          url.Append("/drives");
        } else {
          url.SetText("/sites/root/drives");
        }
        break;
      default:
        if (userId.GetLength() > 0) {
          url.AppendFormat("/users/%s/drives", new object[]{userId.ToText()});
        } else {
          url.SetText("/me/drives");
        }
        break;
      }
      if (maxResults > 0)
        SetExtraHeaderInt("$top", maxResults);
    }
    await SendHeaderAsync(url.ToText(), 1, "");
    // Earlier listeners are kept only when AccumulatePages is set and this call follows a page
    // link.
    if (!AccumulatePages || itemPath.GetLength() == 0)
      ClearListeners();
    await CancelUploadAsync();
    // SetPath receives the nextLink, or empty text when there is none, so repeated calls page
    // through the drives until it is empty.
    Boolean hasNextLink = await ((ElementAccessor)this).ExtractHeader("/json/@odata.nextLink");
    SetPath(hasNextLink ? ((ElementAccessor)this).FinishAsync() : "");
  }



  public async Task ListSharedAsync() {
    await RetryAsync(paged ? 3 : 1, "");
  }



  public async Task ConfigFolderAsync(String parentId) {
    CheckResourceSelected();
    // parentId must be nonempty.
    ValidateNonEmpty(parentId, "ParentId must be specified when calling this method.", true);
    await DownloadAsync(parentId, "", false);
  }



  public async Task QueryTransferStatusAsync() {
    RequireNonEmpty(pathPrefix.ToText(), "CopyStatusURL must be set before calling this method.");
    isPaused = isCancelled = isUploading = true;
    await SendHeaderAsync(pathPrefix.ToText(), 1, "");

    // Percent is read from percentageComplete, then from percentComplete, and defaults to "0.0".
    // Any resourceId forces status "completed", which sets the percent to "100.0". For example, a
    // response with only a resourceId yields "completed" and "100.0".
    Boolean found = await ReadValueAsync("/json/percentageComplete", clientVersion);
    Boolean missing = !found;
    if (missing) {
      Boolean foundAlternate = await ReadValueAsync("/json/percentComplete", clientVersion);
      missing = !foundAlternate;
    }
    if (missing) {
      clientVersion.SetText("0.0");
    }
    Boolean hasStatus = await ReadValueAsync("/json/status", sessionId);
    if (!hasStatus) {
      sessionId.Clear();
    }
    Boolean hasResourceId = await ReadValueAsync("/json/resourceId", tenantId);
    if (!hasResourceId) {
      tenantId.Clear();
    }
    if (tenantId.GetLength() > 0) {
      sessionId.SetText("completed");
    }
    if (sessionId.Matches("completed")) {
      clientVersion.SetText("100.0");
    }
  }



  public async Task ResumeAsyncTransferAsync() {
    // etag holds the resume path and must be nonempty.
    RequireNonEmpty(etag.ToText(), "ResumeURL must be set before calling this method.");
    isPaused = isCancelled = isUploading = true;
    await SendHeaderAsync(etag.ToText(), 1, "");
    ParseUploadResponse();
  }



  public async Task ListChildrenAsync(String parentId) {
    // Mode 2 passes parentId through to RetryAsync.
    await RetryAsync(2, parentId);
  }



}
}
