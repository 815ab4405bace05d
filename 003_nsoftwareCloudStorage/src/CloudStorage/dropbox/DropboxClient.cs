/*
 * Parses Dropbox API JSON responses into shared-link and file-metadata objects, and uploads a file
 * in a single request or by finishing an upload session. ListSharedLinksAsync walks the indexed
 * entries under /json/links and fills an UploadOptions for each through ParseSharedLinkAsync. It
 * stores each one in eej and raises an event for it. ParseFileMetadataAsync copies each field only
 * when its JSON path exists. UploadAsync may first write the content to a temporary file, and it
 * saves connection settings that its finally block restores.
 */
using System;
using System.Security.Cryptography;
namespace BlobStorage {
 partial class DropboxClient : ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents {
  public async System.Threading.Tasks.Task ListSharedLinksAsync() {
   TextBuffer3 buffer = new TextBuffer3();
   UploadOptions link;
   int count;
   int index;
   SetPath("/json/links");
   // GetTimeout's result is used as the number of entries, and indices are 1-based: a count of 3
   // reads [1], [2] and [3], while 0 or less reads nothing.
   count = GetTimeout();
   index = 1;
   while (index <= count) {
    link = new UploadOptions();
    buffer.U("/json/links/[%d]", new object[] { index });
    await ParseSharedLinkAsync(buffer.T(), link);
    eej.Add(link);
    // The event is raised after the link has been added to eej, so handlers find it already
    // stored.
    FireSharedLinkList(link.GetBoundary(), link.GetFooter(), link.GetBody(), link.GetContentType(), link.GetRetryCount(), link.GetBatchSize(), link.GetHeader());
    link = null;
    index++;
   }
  }

  public async System.Threading.Tasks.Task ParseSharedLinkAsync(string path, UploadOptions link) {
   // An entry without /.tag fails with error 600 before any field of the link is set.
   if (!(await ExistsPathAsync(path, "/.tag"))) {
    throw (new MailException(600, "Cannot parse shared link."));
   }
   // This field holds 0 or 1, chosen by B's result for "file" and the tag value, rather than a
   // count of retries.
   link.SetRetryCount(((Defaults)this).B("file", FinishAsync()) == 0 ? 0 : 1);
   if (await ExistsPathAsync(path, "/link_permissions/can_revoke"))
   {
    link.SetEnabled(GetLocalFileName());
   }

   if (await ExistsPathAsync(path, "/expires"))
   {
    link.SetHeader(FinishAsync());
   }

   if (await ExistsPathAsync(path, "/id"))
   {
    link.SetBody(FinishAsync());
   }

   if (await ExistsPathAsync(path, "/name"))
   {
    link.SetFooter(FinishAsync());
   }

   if (await ExistsPathAsync(path, "/path_lower"))
   {
    link.SetContentType(FinishAsync());
   }

   if (await ExistsPathAsync(path, "/url"))
   {
    link.SetBoundary(FinishAsync());
   }

   if (await ExistsPathAsync(path, "/link_permissions/resolved_visibility/.tag"))
   {
    link.SetBatchSize(oS(FinishAsync()));
   }
  }

  public async System.Threading.Tasks.Task ParseFileMetadataAsync(string path, FileMetadata entry) {
   TextBuffer3 buffer = new TextBuffer3();
   bool isFile = true;
   bool traverseOnly = false;
   bool noAccess = false;
   bool sharedFolder = false;
   if (await ExistsPathAsync(path, "/.tag")) {
    buffer.m(FinishAsync());
    // Any tag other than "folder" counts as a file, including "deleted".
    entry.SetActive(buffer.o("deleted"));
    isFile = !buffer.o("folder");
   }
   // Set to 0 for files and 1 for folders.
   entry.SetRevisionCount(isFile ? 0 : 1);
   if (await ExistsPathAsync(path, "/name"))
   {
    entry.SetOwner(FinishAsync());
   }

   if (await ExistsPathAsync(path, "/path_lower"))
   {
    entry.SetEtag(FinishAsync());
   }

   // A deleted entry keeps only its name and lowercase path; its id, sharing and file fields are
   // skipped.
   if (entry.IsActive()) {
    return;
   }

   if (await ExistsPathAsync(path, "/id"))
   {
    entry.SetMimeType(FinishAsync());
   }
   // The status starts at 0 and the first match wins: 2 for traverse-only, 3 for no-access, then 1
   // for read-only. The first two are checked only for folders, and all three also need
   // GetLocalFileName to be true.
   entry.SetStatusCode(0);

   if (await ExistsPathAsync(path, "/sharing_info")) {
    traverseOnly = !isFile;
    if (traverseOnly)
    {
     traverseOnly = await ExistsPathAsync(path, "/sharing_info/traverse_only");
    }

    if (traverseOnly && GetLocalFileName())
    {
     entry.SetStatusCode(2);
    } else {
     noAccess = !isFile;
     if (noAccess)
     {
      noAccess = await ExistsPathAsync(path, "/sharing_info/no_access");
     }
     if (noAccess && GetLocalFileName()) {
      entry.SetStatusCode(3);
     } else {
      if (await ExistsPathAsync(path, "/sharing_info/read_only") && GetLocalFileName()) {
       entry.SetStatusCode(1);
      }
     }
    }

    // shared_folder_id is read only for folders, but parent_shared_folder_id is read for files and
    // folders alike.
    sharedFolder = !isFile;
    if (sharedFolder)
    {
     sharedFolder = await ExistsPathAsync(path, "/sharing_info/shared_folder_id");
    }
    if (sharedFolder)
    {
     entry.SetSharedUrl(FinishAsync());
    }

    if (await ExistsPathAsync(path, "/sharing_info/parent_shared_folder_id"))
    {
     entry.SetLink(FinishAsync());
    }
   }

   if (isFile) {
    if (await ExistsPathAsync(path, "/client_modified"))
    {
     entry.SetName(Y(FinishAsync(), "yyyy-MM-ddTHH:mm:ssZ", eeq.T()));
    }

    if (await ExistsPathAsync(path, "/export_info/export_as"))
    {
     entry.SetPath(FinishAsync());
    }

    if (await ExistsPathAsync(path, "/content_hash"))
    {
     entry.SetHash(FinishAsync());
    }

    if (await ExistsPathAsync(path, "/server_modified"))
    {
     entry.SetThumbnail(Y(FinishAsync(), "yyyy-MM-ddTHH:mm:ssZ", eeq.T()));
    }

    if (await ExistsPathAsync(path, "/rev"))
    {
     // "rev:" is 4 characters, so the tag is set only when the revision is non-empty: "a1c" gives
     // "rev:a1c", length 7.
     buffer.m("rev:");
     buffer.a(FinishAsync());
     if (buffer.H() > 4) {
      entry.SetRevisionTag(buffer.T());
     }
    }

    if (await ExistsPathAsync(path, "/size"))
    {
     entry.SetSize(GetEcdheCurves());
    }
   }
  }

  public async System.Threading.Tasks.Task ReplaceParentPathAsync(TextBuffer3 input) {
   TextBuffer3 parent;
   FileMetadata metadata;
   // The input is left unchanged unless lY accepts its text.
   if (!lY(input.T())) {
    return;
   }
   parent = new TextBuffer3();
   metadata = new FileMetadata();
   parent.m(input.T());
   // The text is cut at the position of '/' that TE returns; o then fills metadata for that text,
   // and k receives the text with the metadata's Etag.
   parent.L(0, parent.TE('/'));
   await o(parent.T(), metadata);
   input.k(parent.T(), metadata.GetEtag());
  }

  public async System.Threading.Tasks.Task UploadAsync(string name, string destination) {
   TextBuffer3 sessionBuffer;
   TextBuffer3 contentTypeBuffer;
   TextBuffer3 headers;
   TextBuffer3 argument;
   bool started = false;
   long offset = 0;
   int savedFlags = 0;
   // Resuming needs a session id, and this is checked before the local file is validated.
   if (TransferActive && StartByte > 0 && efh.H() == 0) {
    throw (new MailException(609, "UploadSessionId must be set before attempting to resume an upload."));
   }
   ValidateLocalFileReadable();
   sessionBuffer = new TextBuffer3();
   started = false;
   offset = GetRemainingLength(eey);
   // When started is true, the finally block deletes the temporary file, and the offset becomes
   // that file's length.
   if ((offset > 0 || UploadStream != null) && HasPendingData2()) {
    ReadTempPath(sessionBuffer);
    await EncryptFileAsync(sessionBuffer.T(), true, eey, UploadStream);
    started = true;
    offset = GetFileLength(sessionBuffer.T());
   }
   contentTypeBuffer = new TextBuffer3();
   headers = new TextBuffer3();
   // The settings are saved before they change, so the finally block can restore them even if a
   // send throws.
   savedFlags = GetSslProvider();
   try {
    contentTypeBuffer.m(IsConnectPending());
    headers.m(CloseAsync());
    ResetBuffers();
    cN("application/octet-stream");
    DebugLogging = true;
    argument = new TextBuffer3();
    // A positive offset with an active transfer sends the data and then calls
    // upload_session/finish, clearing efh afterwards; otherwise pI sends a single request.
    if (offset > 0 && TransferActive) {
     cH(0);
     await SendFileAsync(offset, eey, sessionBuffer.T());
     await J(name, destination, offset, argument);
     SetExtraHeader("arg", argument.T());
     await SendHeaderAsync("https://content.dropboxapi.com/2/files/upload_session/finish", 2, "");
     efh.L();
    } else {
     await J(name, destination, offset, argument);
     SetExtraHeader("arg", argument.T());
     await pI(offset, sessionBuffer.T());
    }
    argument = null;
   } finally {
    // The temporary file is deleted only when this call created it.
    if (started) {
     DeleteLocalFile(sessionBuffer.T());
    }
    cN(contentTypeBuffer.T());
    cD(headers.T());
    cH(savedFlags);
    DebugLogging = false;
    ResetSession2();
   }
  }

 }
}
