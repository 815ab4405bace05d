/*
 * Builds, signs and sends requests to an account's file service endpoint for share, directory and
 * file operations, and turns the responses into lists and events. Each public operation validates
 * its arguments, builds the target URL with BuildUrl, adds query parameters through AddExtraHeader
 * and request headers through SetCookie, then sends. The SendRequestRaw override merges query
 * parameters into the URL, adds the raw headers, signs the request with the shared key and
 * performs it. Listing and property calls fill the entries and shares lists and raise events on
 * the owner when it implements IShareListEvents. Uploads go through UploadFile, which creates the
 * file when starting at byte 0 and then writes each fragment with WriteRange from OnFragmentData.
 */
using System;

namespace BlobStorage
{
    internal class FileStorageRequest : BlobStorage.RequestBase, BlobStorage.IShareListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents
    {
        /// <summary>
        /// MetadataEntry items; AddMetadataHeaders sends them as x-ms-meta- headers and
        /// ReadMetadataHeaders replaces them from response headers.
        /// </summary>
        private ObjectList2 metadata = new ObjectList2();
        /// <summary>
        /// TextPair items added by AddQueryParam; they are merged into the query string of each
        /// request and of every SAS URL.
        /// </summary>
        private ObjectList2 queryParams = new ObjectList2();
        /// <summary>
        /// ByteRange items filled by GetRangeList, which clears the list at the start of each call.
        /// </summary>
        private ObjectList2 ranges = new ObjectList2();
        /// <summary>
        /// FileResourceInfo items from ListDirectories, or the single item left by a properties
        /// call.
        /// </summary>
        private ObjectList2 entries = new ObjectList2();
        /// <summary>
        /// ShareInfo2 items from ListShares, or the single item left by GetShareStats.
        /// </summary>
        private ObjectList2 shares = new ObjectList2();

        /// <summary>
        /// CreateShare sends this as x-ms-share-quota only when it is greater than 0.
        /// </summary>
        private int createShareQuota;
        private TextBuffer accessKey = new TextBuffer();
        private bool deleteShareSnapshots;
        private TextBuffer accountName = new TextBuffer();
        private TextBuffer copyId = new TextBuffer();
        private TextBuffer copyProgress = new TextBuffer();
        private TextBuffer copyStatus = new TextBuffer();
        private TextBuffer copyStatusDescription = new TextBuffer();
        private TextBuffer endpoint = new TextBuffer();
        /// <summary>
        /// -1 means no maxresults query parameter is sent; SetMaxResults allows only -1 or 1
        /// through 5000.
        /// </summary>
        private int maxResults = -1;
        private TextBuffer prefix = new TextBuffer();
        private bool sendMetadata = false;
        /// <summary>
        /// Bytes to upload; it is also the buffer handed to ProcessRequestData after a download.
        /// </summary>
        private ByteBuffer4 content = new ByteBuffer4();
        /// <summary>
        /// Continuation marker for ListDirectories; empty means the listing starts from its first
        /// page.
        /// </summary>
        private TextBuffer marker = new TextBuffer();
        private bool sendMetadataOnCopy = false;
        private bool useHttps = true;
        private TextBuffer shareName = new TextBuffer();
        private TextBuffer sharedAccessSignature = new TextBuffer();
        /// <summary>
        /// Continuation marker for ListShares, kept apart from the directory marker so the two
        /// listings page independently.
        /// </summary>
        private TextBuffer shareMarker = new TextBuffer();
        /// <summary>
        /// CRLF-separated header lines that AddRawHeaders adds to each request.
        /// </summary>
        private TextBuffer rawHeaders = new TextBuffer();

        /// <summary>
        /// Set only when the owner implements IShareListEvents; while it is null every Fire method
        /// does nothing.
        /// </summary>
        private IShareListEvents events = null;
        /// <summary>
        /// URL of the file being uploaded; UploadFile sets it before the fragmented transfer so
        /// OnFragmentData can address each range write.
        /// </summary>
        private TextBuffer uploadUrl = new TextBuffer();
        private SharedKeySigner signer;

        /*
         * Public Constructors
        */
        public FileStorageRequest(object owner, object context) : base(owner, context)
        {
            if (owner is IShareListEvents) events = (IShareListEvents)owner;
            // The signer has to exist before InitializeState runs, because InitializeState calls
            // signer.B().
            signer = new SharedKeySigner(context);
            InitializeState();
        }

        /*
         * Private Methods
        */
        private void InitializeState()
        {
            createShareQuota = 0;
            deleteShareSnapshots = false;
            FragmentSize = 4194304;
            maxResults = -1;
            sendMetadata = false;
            sendMetadataOnCopy = false;
            useHttps = true;
            accessKey.o();
            accountName.o();
            signer.B();
            copyId.o();
            copyProgress.o();
            copyStatus.o();
            copyStatusDescription.o();
            endpoint.k(".core.windows.net");
            metadata.Clear();
            prefix.o();
            queryParams.Clear();
            ranges.Clear();
            entries.Clear();
            content.e();
            marker.o();
            shareName.o();
            sharedAccessSignature.o();
            shares.Clear();
            shareMarker.o();
            uploadUrl.o();
            rawHeaders.o();
        }

        /*
         * Public Methods
        */
        public string GetAccessKey()
        {
            return accessKey.n();
        }

        public void SetAccessKey(string value)
        {
            accessKey.k(value);
        }

        public string GetAccountName()
        {
            return accountName.n();
        }

        public void SetAccountName(string value)
        {
            accountName.k(value);
        }

        public string GetEndpoint()
        {
            return endpoint.n();
        }

        public void SetEndpoint(string value)
        {
            endpoint.k(value);
            endpoint.x();
            // An empty value restores the default suffix, so the host never ends at ".file".
            if (endpoint.e() == 0)
            {
                endpoint.k(".core.windows.net");
            }
            else if (endpoint.EndsWith("/"))
            {
                // The trailing slash is dropped because BuildUrl adds its own '/' after the
                // endpoint; ".core.windows.net/" becomes ".core.windows.net".
                endpoint.Slice(0, endpoint.e() - 1);
            }
        }

        private int GetMaxResults()
        {
            return maxResults;
        }

        private void SetMaxResults(int value)
        {
            // Accepts -1 or 1 through 5000: 0 and -5 fail the first test, 5001 fails the second,
            // while -1, 1 and 5000 pass.
            if (!(value == -1 || value >= 1) || value > 5000) throw new MailProtocolException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
            maxResults = value;
        }

        public ObjectList2 GetMetadata()
        {
            // The list itself is returned, not a copy, so entries a caller adds are sent by the
            // next call that sends metadata.
            return metadata;
        }

        public string GetRawHeaders()
        {
            return rawHeaders.n();
        }

        public void SetRawHeaders(string value)
        {
            rawHeaders.k(value);
        }

        public string GetPrefix()
        {
            return prefix.n();
        }

        public void SetPrefix(string value)
        {
            prefix.k(value);
        }

        public ObjectList2 GetQueryParams()
        {
            // The live list is returned; entries added here reach every later request URL and SAS
            // URL.
            return queryParams;
        }

        public override string GetRange()
        {
            return Range.n();
        }

        public override void SetRange(string value)
        {
            Range.k(value);
        }

        public ObjectList2 GetRanges()
        {
            return ranges;
        }

        public byte[] GetContent()
        {
            return content.Q();
        }

        public void SetContent(byte[] value)
        {
            content.k(value);
        }

        public string GetMarker()
        {
            return marker.n();
        }

        public void SetMarker(string value)
        {
            marker.k(value);
        }

        public ObjectList2 GetEntries()
        {
            return entries;
        }

        public string GetShareName()
        {
            return shareName.n();
        }

        public void SetShareName(string value)
        {
            shareName.k(value);
            // Slashes are removed and the name is lowercased, so "/Docs/" is stored as "docs".
            shareName.Replace("/", "");
            shareName.ToLowerInPlace();
        }

        public string GetSharedAccessSignature()
        {
            return sharedAccessSignature.n();
        }

        public string GetShareMarker()
        {
            return shareMarker.n();
        }

        public void SetShareMarker(string value)
        {
            shareMarker.k(value);
        }

        public ObjectList2 GetShares()
        {
            return shares;
        }

        public bool IsHttps()
        {
            return useHttps;
        }

        public void SetHttps(bool value)
        {
            useHttps = value;
        }

        /*
         * Public Member Overrides
         */
        public override void Reset()
        {
            // The base state is cleared first, then this class's defaults, including the endpoint
            // and the signer, are restored.
            base.Reset();
            InitializeState();
        }

         /// <summary>
         /// A read (IsFlag true) returns the current value as text; a write stores the value and
         /// returns an empty string. Read-only names such as CopyStatus match only on reads, so a
         /// write to them, like any unrecognised name, falls through to base.HandleProperty.
         /// </summary>
         protected internal override string HandleProperty(ConfigEntry entry)
         {
            if(entry.NameEquals("APIVersion") && entry.IsFlag())
            {
                return "2018-03-28";
            }
            else if (entry.NameEquals("CopyId") && entry.IsFlag())
            {
                return copyId.n();
            }
            else if (entry.NameEquals("CopyProgress") && entry.IsFlag())
            {
                return copyProgress.n();
            }
            else if (entry.NameEquals("CopyStatus") && entry.IsFlag())
            {
                return copyStatus.n();
            }
            else if (entry.NameEquals("CopyStatusDesc") && entry.IsFlag())
            {
                return copyStatusDescription.n();
            }
            else if (entry.NameEquals("CreateShareQuota"))
            {
                if (entry.IsFlag()) return createShareQuota.ToString();
                else createShareQuota = entry.AsInt();
            }
            else if (entry.NameEquals("DeleteShareSnapshots"))
            {
                if (entry.IsFlag()) return deleteShareSnapshots ? "True" : "False";
                else deleteShareSnapshots = entry.AsBool();
            }
            else if (entry.NameEquals("Endpoint"))
            {
                if(entry.IsFlag()) return GetEndpoint();
                SetEndpoint(entry.GetValue());
            }
            else if (entry.NameEquals("FragmentSize") && !entry.IsFlag())
            {
                // A write to FragmentSize is accepted and ignored here; a read of it falls through
                // to the base class.
                return "";
            }
            else if (entry.NameEquals("LastStringToSign") && entry.IsFlag())
            {
                return signer.c();
            }
            else if (entry.NameEquals("MaxResults"))
            {
                if (entry.IsFlag()) return GetMaxResults().ToString();
                // Writes go through SetMaxResults, which throws before the field changes when the
                // value is out of range.
                SetMaxResults(entry.AsInt());
            }
            else if (entry.NameEquals("SendMetadata"))
            {
                if (entry.IsFlag()) return sendMetadata ? "True" : "False";
                else sendMetadata = entry.AsBool();
            }
            else if (entry.NameEquals("SendMetadataOnCopy"))
            {
                if (entry.IsFlag()) return sendMetadataOnCopy ? "True" : "False";
                else sendMetadataOnCopy = entry.AsBool();
            }
            else if (entry.NameEquals("SharedAccessSignature"))
            {
                if (entry.IsFlag()) return sharedAccessSignature.n();
                // The stored value may be a bare query string or a full URL;
                // AppendSharedAccessSignature keeps only what follows its first '?'.
                sharedAccessSignature.k(entry.GetValue());
            }
            else return base.HandleProperty(entry);
            return "";
         }

        /*
         * Public Methods
        */
        public void AbortCopy(string filePath, string id)
        {
            CheckShareSet();
            CheckValue(filePath, "DestFilePath must be specified when calling this method.", true);
            CheckValuePresent(id, "CopyId must be specified when calling this method.");
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            // comp and copyid go into ExtraHeaders, which BuildRequestUrl writes out as the query
            // string, while x-ms-copy-action is set as a request header.
            AddExtraHeader("comp", "copy");
            AddExtraHeader("copyid", id);
            SetCookie("x-ms-copy-action", "abort");
            SendRequestText(url.n(), 5, "");
        }

        public void AddMetadata(string name, string value)
        {
            MetadataEntry entry = new MetadataEntry();
            entry.SetName(name);
            entry.SetValue(value);
            // No check is made for an existing entry with the same name.
            metadata.Add(entry);
        }

        public void AddQueryParam(string name, string value)
        {
            AddHeaderEntry(queryParams, name, value, false);
        }

        public void ClearRange(string filePath, long first, long last)
        {
            CheckShareSet();
            CheckValue(filePath, "DestFilePath must be specified when calling this method.", true);
            if (first < 0L) throw new MailProtocolException(202, "First must be greater than or equal to 0.");
            if (last < 0L) throw new MailProtocolException(202, "Last must be greater than or equal to 0.");
            if (last < first) throw new MailProtocolException(202, "Last must be greater than or equal to First.");
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            AddExtraHeader("comp", "range");
            SetCookie("x-ms-write", "clear");
            // The range is inclusive at both ends: first 0 and last 511 give "bytes=0-511", which
            // covers 512 bytes.
            ScratchBuffer.Format("bytes=%lld-%lld", first, last);
            SetCookie("x-ms-range", ScratchBuffer.n());
            SendRequestText(url.n(), 5, "");
        }

        public string CopyFile(string fromPath, string toPath, string destShare)
        {
            CheckShareSet();
            CheckValue(fromPath, "FromFilePath must be specified when calling this method.", true);
            CheckValue(toPath, "ToFilePath must be specified when calling this method.", true);
            TextBuffer share = new TextBuffer();
            // An empty destShare copies within the current share; a supplied name is lowercased
            // but, unlike SetShareName, keeps any slashes.
            share.k(GetLength(destShare) > 0 ? destShare : shareName.n());
            share.ToLowerInPlace();
            TextBuffer url = new TextBuffer();
            this.BuildUrl(share.n(), toPath, url);
            // The source URL, including any shared access signature that BuildUrl appends, is
            // built into ScratchBuffer and sent as x-ms-copy-source.
            this.BuildUrl(shareName.n(), fromPath, ScratchBuffer);
            SetCookie("x-ms-copy-source", ScratchBuffer.n());
            // Metadata goes with a copy only when SendMetadataOnCopy is set.
            if (sendMetadataOnCopy)
            {
                AddMetadataHeaders();
            }
            SendRequestText(url.n(), 5, "");
            ReadCopyStatus();
            // A copy still reported as pending returns its id, which AbortCopy needs; any other
            // status returns an empty string.
            return copyStatus.IsEqual("pending") ? copyId.n() : "";
        }

        public string CreateFile(string newPath, long fileLength)
        {
            CheckShareSet();
            CheckValue(newPath, "NewFilePath must be specified when calling this method.", true);
            if (fileLength < 0L) throw new MailProtocolException(202, "FileLength must be greater than or equal to 0.");
            // The normalized path (e.g. "dir/a.txt" becomes "/dir/a.txt") is both used in the URL
            // and returned.
            NormalizePath(newPath, ScratchBuffer);
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), ScratchBuffer.n(), url);
            SetCookie("x-ms-type", "file");
            // Only the size is sent; no content travels with this request, and UploadFile follows
            // it with range writes.
            AddRequestHeaderLong("x-ms-content-length", fileLength);
            if (sendMetadata)
            {
                AddMetadataHeaders();
            }
            SendRequestText(url.n(), 5, "");
            return ScratchBuffer.n();
        }

        public string CreateDirectory(string newPath)
        {
            CheckShareSet();
            CheckValue(newPath, "NewFolderPath must be specified when calling this method.", true);
            // Normalized the same way as in CreateFile, and the normalized path is what the method
            // returns.
            NormalizePath(newPath, ScratchBuffer);
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), ScratchBuffer.n(), url);
            AddExtraHeader("restype", "directory");
            if (sendMetadata)
            {
                AddMetadataHeaders();
            }
            SendRequestText(url.n(), 5, "");
            return ScratchBuffer.n();
        }

        public void CreateShare()
        {
            CheckShareSet();
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), "", url);
            AddExtraHeader("restype", "share");
            if (createShareQuota > 0)
            {
                // Without a positive CreateShareQuota the header is left out entirely.
                AddRequestHeaderInt("x-ms-share-quota", createShareQuota);
            }
            if (sendMetadata)
            {
                AddMetadataHeaders();
            }
            SendRequestText(url.n(), 5, "");
        }

        public void DeleteFile(string filePath)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            SendRequestText(url.n(), 6, "");
        }

        public void DeleteDirectory(string filePath)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            // restype=directory is what separates this from DeleteFile; the URL and method code
            // are the same.
            AddExtraHeader("restype", "directory");
            SendRequestText(url.n(), 6, "");
        }

        public void DeleteShare()
        {
            CheckShareSet();
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), "", url);
            AddExtraHeader("restype", "share");
            if (deleteShareSnapshots)
            {
                // Sent only when DeleteShareSnapshots is set.
                SetCookie("x-ms-delete-snapshots", "include");
            }
            SendRequestText(url.n(), 6, "");
        }

        public void DownloadFile(string filePath)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);

            try
            {
                ResumeDownloadIfNeeded(true);
                // When StartByte is positive after ResumeDownloadIfNeeded and no explicit Range
                // was given, an open-ended range asks for the rest, e.g. StartByte 1000 gives
                // "bytes=1000-".
                if (Range.e() == 0 && StartByte > 0L)
                {
                    TextBuffer range = new TextBuffer();
                    range.k("bytes=");
                    range.AppendLong(StartByte);
                    range.J('-');
                    SetCookie("x-ms-range", range.n());
                }
                Download(true);
                SendRequestBytes(url.n(), 1, "", false);
            }
            finally
            {
                // RestartTransfer runs even when the request throws, whereas ProcessRequestData
                // below runs only after a successful send.
                RestartTransfer();
            }

            ProcessRequestData(content, true);
        }

        public void GetFileProperties(string filePath)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            // Kind 0 marks a file, which also makes GetResourceProperties read the copy status
            // headers.
            GetResourceProperties(filePath, 0);
        }

        public void GetDirectoryProperties(string filePath)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            // Kind 1 adds restype=directory and skips the copy status.
            GetResourceProperties(filePath, 1);
        }

        /// <summary>
        /// Builds a signed URL without sending anything: the SAS parameters are collected in
        /// ExtraHeaders and signed, then written with the resource URL into ScratchBuffer, which is
        /// returned.
        /// </summary>
        public string CreateSasUrl(string path, string permissions, string startTime, string expiryTime)
        {
            CheckShareSet();
            CheckValuePresent(accountName.n(), "The Account property must be set before calling this method.");
            CheckValuePresent(accessKey.n(), "The AccessKey property must be set before calling this method.");
            int index = IndexOfHeader(queryParams, "si");
            // A non-empty "si" query parameter lifts the requirement for permissions and expiry
            // time.
            if (index < 0 || GetLength(((TextPair)queryParams[index]).GetValue()) == 0)
            {
                CheckValuePresent(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
                CheckValuePresent(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
            }
            TextBuffer resourcePath = new TextBuffer();
            NormalizePath(path, resourcePath);
            // A path of "/" (which NormalizePath also makes from an empty path) means the whole
            // share.
            if (resourcePath.IsEqual("/"))
            {
                resourcePath.o();
            }
            ScratchBuffer.o();

            try
            {
                TextBuffer resource = new TextBuffer();
                AddExtraHeader("sv", "2018-03-28");
                AddExtraHeaderIfValid("sp", permissions);
                AddExtraHeaderIfValid("st", startTime);
                AddExtraHeaderIfValid("se", expiryTime);
                // sr is "s" for the share and "f" for a file; share "docs" with path "a/b.txt"
                // signs the resource "docs/a/b.txt" with sr=f.
                AddExtraHeader("sr", resourcePath.e() > 0 ? "f" : "s");
                resource.k(shareName.n());
                if (resourcePath.e() > 0)
                {
                    resource.x(resourcePath.n());
                }
                // User query parameters are added only when their name is not yet present, so they
                // cannot replace sv, sp, st, se or sr.
                AddQueryParams(true);
                signer.bO(accountName.n(), accessKey.n());
                signer.a("file", resource.n(), ExtraHeaders, ScratchBuffer);
                // sig is added only after the signer has read ExtraHeaders, so it is not part of
                // what was signed.
                AddExtraHeader("sig", ScratchBuffer.n());
                // The resource buffer is reused for the URL; BuildRequestUrl then adds queryParams
                // again and writes every ExtraHeaders entry as the query string.
                this.BuildUrl(shareName.n(), resourcePath.n(), resource);
                BuildRequestUrl(resource.n(), ScratchBuffer);
            }
            finally
            {
                // CompleteTransfer resets the per-request authorization, content type, headers and
                // range even though nothing was sent.
                CompleteTransfer();
            }
            return ScratchBuffer.n();
        }

        public void GetRangeList(string filePath)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            AddExtraHeader("comp", "rangelist");
            SendRequestText(url.n(), 1, "");
            SetXPath("/Ranges");
            ranges.Clear();
            // Children of /Ranges are read by 1-based index, each Start and End pair becoming one
            // ByteRange; with no children the list stays empty.
            int count = base.GetXChildCount();
            if (count > 0)
            {
                for (int index = 1; index <= count; index++)
                {
                    ByteRange range = new ByteRange();
                    SetXPath("/Ranges", index, "/Start");
                    range.SetStart(GetXLong());
                    SetXPath("/Ranges", index, "/End");
                    range.SetEnd(GetXLong());
                    ranges.Add(range);
                }
            }
        }

        public void GetShareStats()
        {
            CheckShareSet();
            ShareInfo2 share = new ShareInfo2();
            
            try
            {
                // Logging stays enabled across both requests so SendRequestRaw keeps the log of
                // the first one instead of clearing it.
                LogEnabled = true;
                ClearLogBuffers();
                TextBuffer url = new TextBuffer();
                this.BuildUrl(shareName.n(), "", url);
                AddExtraHeader("restype", "share");
                // The first request reads the share's headers: ETag, last-modified, quota and
                // metadata.
                SendRequestText(url.n(), 3, "");
                this.FillShareInfo(shareName.n(), share);
                ReadMetadataHeaders();
                // The second request asks for comp=stats and stores the ShareUsage value from the
                // XML body as the share's StatsType.
                AddExtraHeader("restype", "share");
                AddExtraHeader("comp", "stats");
                SendRequestText(url.n(), 1, "");
                SetXPath("/ShareStats/ShareUsage");
                share.SetStatsType(GetXInt());
                // shares ends up holding only this share.
                shares.Clear();
                shares.Add(share);
            }
            finally
            {
                LogEnabled = false;
            }

            // The event fires only after both requests succeeded, and after logging has been
            // switched off.
            FireShareList(share.GetShareName(), share.GetShareLastModified(), share.GetShareEtag(), share.GetQuota());
        }

        public void ListDirectories(string path)
        {
            CheckShareSet();
            TextBuffer directory = new TextBuffer();
            TextBuffer url = new TextBuffer();
            
            // The directory gets a leading '/', and an empty path becomes "/", the share root.
            this.NormalizePath(path, directory);
            this.BuildUrl(shareName.n(), directory.n(), url);
            AddExtraHeader("restype", "directory");
            AddExtraHeader("comp", "list");
            AddExtraHeaderIfValid("marker", marker.n());
            AddExtraHeaderIfValid("prefix", prefix.n());
            if (maxResults > 0)
            {
                // The parameter is sent only for a positive MaxResults, so the default -1 leaves
                // the page size to the service.
                AddExtraHeaderInt("maxresults", maxResults);
            }
            SendRequestText(url.n(), 1, "");
            // Earlier entries are kept only when AccumulatePages is set and this call continues
            // from a marker; a call with an empty marker always starts a fresh list.
            if (!AccumulatePages || marker.e() == 0)
            {
                entries.Clear();
            }
            ParseEntries(shareName.n(), directory.n());
            // The response's NextMarker becomes the marker for the next call; when the element is
            // missing the marker is cleared, so the next call starts over from the first page.
            if (!TryGetXText("/EnumerationResults/NextMarker", marker))
            {
                marker.o();
            }
        }

        public void ListShares()
        {
            TextBuffer url = new TextBuffer();

            // Empty share and path give the account root URL, which is why no share has to be set
            // for this call.
            this.BuildUrl("", "", url);
            AddExtraHeader("comp", "list");
            AddExtraHeaderIfValid("marker", shareMarker.n());
            AddExtraHeaderIfValid("prefix", prefix.n());
            if (maxResults > 0)
            {
                AddExtraHeaderInt("maxresults", maxResults);
            }
            SendRequestText(url.n(), 1, "");
            // Paging follows the same rules as ListDirectories, using shareMarker instead of
            // marker.
            if (!AccumulatePages || shareMarker.e() == 0)
            {
                shares.Clear();
            }
            ParseShares();
            if (!TryGetXText("/EnumerationResults/NextMarker", shareMarker))
            {
                shareMarker.o();
            }
        }

        public void WriteFromOffset(string filePath, long offset)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            if (offset < 0L) throw new MailProtocolException(202, "WriteOffset must be greater than or equal to 0.");
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            // Null data makes WriteRange take its length from content and send through
            // TryTransferFile rather than a fragment buffer.
            this.WriteRange(url.n(), offset, null);
        }

        public void ResizeFile(string filePath, long newSize)
        {
            CheckShareSet();
            CheckValue(filePath, "FilePath must be specified when calling this method.", true);
            if (newSize < 0L) throw new MailProtocolException(202, "NewSize must be greater than or equal to 0.");
            TextBuffer url = new TextBuffer();
            this.BuildUrl(shareName.n(), filePath, url);
            AddExtraHeader("comp", "properties");
            // comp=properties with x-ms-content-length sets the new size; no data is sent.
            AddRequestHeaderLong("x-ms-content-length", newSize);
            SendRequestText(url.n(), 5, "");
        }

        public void SetShareQuota(int quota)
        {
            CheckShareSet();
            if (quota < 1) throw new MailProtocolException(202, "Quota must be greater than or equal to 1.");
            TextBuffer url = new TextBuffer();
            
            BuildUrl(shareName.n(), "", url);
            AddExtraHeader("restype", "share");
            AddExtraHeader("comp", "properties");
            AddRequestHeaderInt("x-ms-share-quota", quota);
            SendRequestText(url.n(), 5, "");
        }

        public void SetMetadata(string path, int resourceType)
        {
            CheckShareSet();
            // 0 targets a file, 1 a directory (restype=directory) and 2 the share itself
            // (restype=share), the same kinds the properties calls use.
            if (resourceType < 0 || resourceType > 2) throw new MailProtocolException(202, "ResourceType must be 0, 1, or 2.");
            TextBuffer url;
            // Files and directories need a path; for the share the path is ignored and the share
            // URL is used.
            if (resourceType < 2 && (path == null || GetLength(path) == 0))
            {
                TextBuffer message = new TextBuffer();
                message.Format("Path must be specified when calling this method with a ResourceType of %d.", resourceType);
                throw new MailProtocolException(604, message.n());
            }
            url = new TextBuffer();
            BuildUrl(shareName.n(), resourceType < 2 ? path : "", url);
            // Every entry in metadata is sent, including entries that an earlier properties call
            // read back into the list.
            AddMetadataHeaders();
            AddExtraHeader("comp", "metadata");
            if (resourceType == 1)
            {
                AddExtraHeader("restype", "directory");
            }
            else if (resourceType == 2)
            {
                AddExtraHeader("restype", "share");
            }
            SendRequestText(url.n(), 5, "");
        }

        /// <summary>
        /// Uploads the current content or upload source to newPath through UploadFile and returns
        /// the normalized path.
        /// </summary>
        public string RenameFile(string newPath)
        {
            CheckShareSet();
            CheckValue(newPath, "NewFilePath must be specified when calling this method.", true);
            TextBuffer path = new TextBuffer();
            NormalizePath(newPath, path);
            UploadFile(path.n());
            ScratchBuffer.CopyFrom(path);
            return ScratchBuffer.n();
        }

        /*
         * Private Methods
        */
        private void AddMetadataHeaders()
        {
            MetadataEntry entry;
            TextBuffer name = new TextBuffer();
           
            for (int index = 0; index < metadata.Count; index++)
            {
                entry = (MetadataEntry)metadata[index];
                name.k(entry.GetName());
                // Names already carrying the prefix are sent as given; "author" becomes
                // "x-ms-meta-author".
                if (!name.StartsWith("x-ms-meta-"))
                {
                    name.k("x-ms-meta-");
                    name.x(entry.GetName());
                }
                SetCookie(name.n(), entry.GetValue());
            }
        }

        private void BuildUrl(string share, string path, TextBuffer url)
        {
            url.k(useHttps ? "https://" : "http://");
            url.x(accountName.n());
            url.x(".file");
            url.x(endpoint.n());
            url.J('/');
            // With no share the URL stops at the account root and the path argument is ignored.
            if (GetLength(share) > 0)
            {
                url.x(share);
                if (GetLength(path) > 0)
                {
                    // A '/' is inserted only when the path lacks one, so "a.txt" and "/a.txt" both
                    // follow the share with a single slash.
                    if (ComparePrefix("/", path, 1) != 0)
                    {
                        url.J('/');
                    }
                    SharedKeySigner.bq(path, url);
                    // A trailing slash is dropped, so directory URLs end without one.
                    if (url.EndsWith("/"))
                    {
                        url.Slice(0, url.e() - 1);
                    }
                }
            }
            AppendSharedAccessSignature(url);
        }

        private void NormalizePath(string path, TextBuffer result)
        {
            // Examples: "dir/sub/" becomes "/dir/sub", "a.txt" becomes "/a.txt", and "" or "/"
            // becomes "/", which is kept because only results longer than one character lose a
            // trailing slash.
            result.o();
            if (ComparePrefix("/", path, 1) != 0)
            {
                result.J('/');
            }
            result.x(path);
            if (result.e() > 1 && result.EndsWith("/"))
            {
                result.Slice(0, result.e() - 1);
            }
        }

        /// <summary>
        /// Shared by the file and directory property calls: one request with method code 3, after
        /// which the response headers fill a FileResourceInfo, the metadata list and, for files
        /// only, the copy status.
        /// </summary>
        private void GetResourceProperties(string path, int resourceType)
        {
           
            TextBuffer url = new TextBuffer();
            
            this.NormalizePath(path, ScratchBuffer);
            this.BuildUrl(shareName.n(), ScratchBuffer.n(), url);
            if (resourceType == 1)
            {
                AddExtraHeader("restype", "directory");
            }
            FileResourceInfo info = new FileResourceInfo();
            SendRequestText(url.n(), 3, "");
            FillResourceInfo(shareName.n(), ScratchBuffer.n(), resourceType, info);
            ReadMetadataHeaders();
            if (resourceType == 0)
            {
                ReadCopyStatus();
            }
            // entries is replaced by this single item before the event fires.
            entries.Clear();
            entries.Add(info);
            FireResourceList(info.GetName(), info.GetPath(), info.GetCopySource(), info.GetKind(), info.GetLastModified(), info.GetContentLength(), info.GetContentMd5());
        }

        /// <summary>
        /// CopyFile reads copyStatus right after this to choose its return value, and
        /// HandleProperty exposes all four fields.
        /// </summary>
        private void ReadCopyStatus()
        {
            copyId.k(GetHeaderValue("x-ms-copy-id"));
            copyProgress.k(GetHeaderValue("x-ms-copy-progress"));
            copyStatus.k(GetHeaderValue("x-ms-copy-status"));
            copyStatusDescription.k(GetHeaderValue("x-ms-copy-status-description"));
        }

        private void ReadMetadataHeaders()
        {
            // Existing metadata is discarded first, so the list mirrors only the last response.
            metadata.Clear();
           
            TextBuffer name = new TextBuffer();
            ObjectList2 headers = GetResponseHeaders();
            for (int index = 0; index < headers.Count; index++)
            {
                HeaderEntry header = (HeaderEntry)headers[index];
                name.k(header.I());
                if (name.StartsWith("x-ms-meta-"))
                {
                    // Drops the 10-character "x-ms-meta-" prefix, so header x-ms-meta-author is
                    // stored as author, a name AddMetadataHeaders prefixes again on send.
                    name.SliceFrom(10);
                    AddMetadata(name.n(), header.V());
                }
            }
        }

        private void FillResourceInfo(string share, string path, int resourceType, FileResourceInfo info)
        {
            TextBuffer value = new TextBuffer();

            info.SetETag(GetHeaderValue("Content-MD5"));
            info.SetContentType(GetHeaderValue("Content-Type"));
            info.SetContentMd5(GetHeaderValue("ETag"));
            info.SetLastModified(GetHeaderValue("Last-Modified"));
            value.k(path);
            // The name is the text after the last '/': "/dir/a.txt" gives "a.txt".
            value.SliceFrom(value.LastIndexOf('/') + 1);
            info.SetName(value.n());
            info.SetPath(path);
            info.SetCopySource(share);
            value.k(GetHeaderValue("Content-Length"));
            // A missing or empty Content-Length leaves the length at 0 instead of parsing an empty
            // value.
            info.SetContentLength(value.e() > 0 ? value.ToLong() : 0L);
            info.SetKind(resourceType);
        }

        private void ParseEntries(string share, string parentPath)
        {
            SetXPath("/EnumerationResults/Entries");
            int count = base.GetXChildCount();
            int resourceType;
            TextBuffer path = new TextBuffer();
            for (int index = 1; index <= count; index++)
            {
                SelectChild("/EnumerationResults/Entries", index);
                // An element named File is kind 0; every other element is kind 1.
                resourceType = CompareOrdinal("File", base.GetXElement()) == 0 ? 0 : 1;
                path.k(parentPath);
                // Parent "/" with name "a.txt" gives "/a.txt"; parent "/dir" gives "/dir/a.txt".
                if (!path.EndsWith("/")) path.J('/');
                SetXPath("/EnumerationResults/Entries", index, "/Name");
                path.x(GetXText());
                FileResourceInfo info = new FileResourceInfo();
                info.SetName(GetXText());
                info.SetPath(path.n());
                info.SetCopySource(share);
                info.SetKind(resourceType);
                // Only files read a Content-Length; directories keep length 0.
                if (resourceType == 0)
                {
                    SetXPath("/EnumerationResults/Entries", index, "/Properties/Content-Length");
                    info.SetContentLength(GetXLong());
                }
                entries.Add(info);
                FireResourceList(info.GetName(), info.GetPath(), info.GetCopySource(), info.GetKind(), info.GetLastModified(), info.GetContentLength(), info.GetContentMd5());
            }
        }

        private void FillShareInfo(string share, ShareInfo2 info)
        {
            TextBuffer quota = new TextBuffer();
            info.SetShareEtag(GetHeaderValue("ETag"));
            info.SetShareLastModified(GetHeaderValue("Last-Modified"));
            info.SetShareName(share);
            quota.k(GetHeaderValue("x-ms-share-quota"));
            info.SetQuota(quota.ToInt());
        }

        private void ParseShares()
        {
      
            SetXPath("/EnumerationResults/Shares");
            // Share children are read by 1-based index; Etag, Last-Modified and Quota come from
            // each child's Properties element, Name from the child itself, and an event fires as
            // each share is added.
            for (int count = base.GetXChildCount(), index = 1; index <= count; index++)
            {
                ShareInfo2 share = new ShareInfo2();
                SetXPath("/EnumerationResults/Shares", index, "/Properties/Etag");
                share.SetShareEtag(GetXText());
                SetXPath("/EnumerationResults/Shares", index, "/Properties/Last-Modified");
                share.SetShareLastModified(GetXText());
                SetXPath("/EnumerationResults/Shares", index, "/Name");
                share.SetShareName(GetXText());
                SetXPath("/EnumerationResults/Shares", index, "/Properties/Quota");
                share.SetQuota(GetXInt());
                shares.Add(share);
                FireShareList(share.GetShareName(), share.GetShareLastModified(), share.GetShareEtag(), share.GetQuota());
            }
        }

        /// <summary>
        /// Writes one range starting at offset: given data is a fragment passed in by
        /// OnFragmentData, while null means the whole content, as WriteFromOffset uses it.
        /// </summary>
        private void WriteRange(string url, long offset, ByteBuffer4 data)
        {
            TextBuffer range = new TextBuffer();

            long length = data != null ? data.J() : GetContentLength(content);
            long last = length;
            // The last byte is inclusive: offset 100 with 50 bytes gives "bytes=100-149"; with 0
            // bytes last is not decremented, giving "bytes=100-100".
            if (last > 0L) last--;
            last += offset;
            AddExtraHeader("comp", "range");
            SetCookie("x-ms-write", "update");
            range.k("bytes=");
            range.AppendLong(offset);
            range.J('-');
            range.AppendLong(last);
            SetCookie("x-ms-range", range.n());
            try
            {
                // Progress is tracked for this range, and EndProgress runs even when the send
                // throws.
                BeginFragmentProgress(length);
                if (data != null)
                {
                    SendRequestRaw(url, 5, data.Q(), data.J(), false);
                }
                else
                {
                    // When TryTransferFile succeeds the content bytes are sent raw; otherwise
                    // signer.a is called with the length and the request is sent as text.
                    bool transferred = TryTransferFile("");
                    if (transferred)
                    {
                        SendRequestRaw(url, 5, content.Q(), content.J(), false);
                    }
                    else
                    {
                        signer.a(length);
                        SendRequestText(url, 5, "");
                    }
                }
            }
            finally
            {
                EndProgress();
            }
        }

        private void UploadFile(string path)
        {
            ValidateLocalFileReadable();
            TextBuffer tempFile = new TextBuffer();
            bool transformed = false;
            long length = GetContentLength(content);
            // When encryption is required and there is data, the data is rewritten into a
            // temporary file, and the create and the transfer then use that file's length instead
            // of the content's.
            if ((length > 0L || UploadStream != null) && IsEncryptionRequired())
            {
                WriteLocalFileName(tempFile);
                TransformData(tempFile.n(), true, content, UploadStream);
                transformed = true;
                length = GetFileLength(tempFile.n());
            }
            try
            {
                LogEnabled = true;
                ClearLogBuffers();
                // Only a transfer starting at byte 0 creates the file; with StartByte above 0 the
                // range writes go into the existing file.
                if (StartByte == 0L)
                {
                    CreateFile(path, length);
                }
                // uploadUrl has to be set before the fragmented transfer, because OnFragmentData
                // reads it for every range write.
                this.BuildUrl(shareName.n(), path, uploadUrl);
                RunFragmentedTransfer(length, content, tempFile.n());
            }
            finally
            {
                LogEnabled = false;
                // The temporary file is deleted only when one was made, even if the transfer
                // fails.
                if (transformed) DeleteFileQuietly(tempFile.n());
                CompleteTransfer();
            }
        }

        private void CheckShareSet()
        {
            // Called first by every public operation that addresses a share; ListShares works at
            // account level and does not call it.
            if (shareName.e() == 0) throw new MailProtocolException(604, "Share must be set before calling this method.");
        }

        protected internal override void OnFragmentData(ByteBuffer4 data, long position)
        {
            // Each fragment is written at StartByte, which then moves past it: a first fragment of
            // 1000 bytes goes to "bytes=0-999" and leaves StartByte at 1000, which is also what
            // lets a later UploadFile skip CreateFile.
            this.WriteRange(uploadUrl.n(), StartByte, data);
            StartByte += data.J();
        }

        private void AppendSharedAccessSignature(TextBuffer url)
        {
            if (GetLength(GetSharedAccessSignature()) > 0)
            {
                TextBuffer signature = new TextBuffer();
                signature.k(GetSharedAccessSignature());
                // Everything up to and including a '?' is dropped, so a value saved with its
                // leading '?' or as a full URL gives the same result.
                int index = signature.IndexOf('?');
                if (index > -1)
                {
                    signature.SliceFrom(index + 1);
                }
                // The signature joins with '?' when the URL has no query yet, otherwise with '&'.
                index = url.IndexOf('?');
                if (index == -1)
                {
                    url.x("?");
                }
                else
                {
                    url.x("&");
                }
                url.x(signature.n());
            }
        }

        private void AddQueryParams(bool skipExisting)
        {
            int index = 0;
            while (index < queryParams.Count)
            {
                TextPair param = (TextPair)queryParams[index];
                // With skipExisting, a name already in ExtraHeaders keeps its current value and
                // the query param is skipped; without it every param is added.
                if (skipExisting && ContainsHeader(ExtraHeaders, param.GetName()))
                {
                }
                else AddExtraHeader(param.GetName(), param.GetValue());
                index++;
            }
        }

        /// <summary>
        /// Rebuilds the URL so that its query string holds every ExtraHeaders entry: first the
        /// queryParams entries, then any pairs already in the URL (such as an appended shared
        /// access signature), each value URL-decoded before being written back through Nw.
        /// </summary>
        private void BuildRequestUrl(string url, TextBuffer result)
        {
            result.k(url);
            result.Trim();
            int queryStart;
            // collect the query parameters
            for (int paramIndex = 0; paramIndex < queryParams.Count; paramIndex++)
            {
                TextPair param = (TextPair)queryParams[paramIndex];
                AddExtraHeader(param.GetName(), param.GetValue());
            }
            queryStart = result.IndexOf('?');
            if (queryStart > -1)
            {
                StringList2 parts = new StringList2();
                SplitValues(result.SubstringFrom(queryStart + 1), "&", parts);
                result.Slice(0, queryStart);
                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();
                int part = 0;
                while (part < parts.GetCount())
                {
                    name.k(parts.GetItem(part));
                    int separator = name.IndexOf('=');
                    bool add = true;
                    // "flag" and "flag=" both give the name flag with an empty value, "a=1" gives
                    // name a and value 1, and a part starting with '=', such as "=x", is dropped.
                    if (separator < 0 || !(separator < name.e() - 1))
                    {
                        value.o();
                        if (separator > 0) name.Slice(0, separator);
                    }
                    else if (separator > 0)
                    {
                        value.k(name.SubstringFrom(separator + 1));
                        value.UrlDecode();
                        name.Slice(0, separator);
                    }
                    else add = false;
                    if (add) AddExtraHeader(name.n(), value.n());
                    part++;
                }
            }
            // append the query parameters
            for (int headerIndex = 0; headerIndex < ExtraHeaders.Count; headerIndex++)
            {
                TextPair header = (TextPair)ExtraHeaders[headerIndex];
                // '?' goes before the first pair and '&' before the rest; the original query was
                // removed above.
                result.J(headerIndex > 0 ? '&' : '?');
                result.Nw(header.GetName());
                result.J('=');
                result.Nw(header.GetValue());
            }
        }

        private void AddRawHeaders()
        {
            TextBuffer line = new TextBuffer();
             /*
             * The Server requires the x-ms-version header.
             */
            SetCookie("x-ms-version", "2018-03-28");
            LineReader2 reader = new LineReader2();
            HeaderLine header = null;
            reader.J(rawHeaders.n(), "\r\n");
            reader.a(true);
            while (reader.a())
            {
                line.k(reader.V());
                int separator = line.IndexOf(':');
                // A line with ':' starts a new header named by the text before the colon; a line
                // without one is appended to the previous header after a space, and such a line
                // before any header is ignored.
                if (separator >= 0)
                {
                    header = new HeaderLine();
                    header.SetNameAt(line.n(), separator);
                    line.SliceFrom(separator + 1);
                    line.x();
                    header.SetValue(line.n());
                    base.RequestHeaders.Add(header);
                }
                else if (header != null)
                {
                    line.x();
                    header.AppendValue(" ");
                    header.AppendValue(line.n());
                }
            }
        }

        private void SignRequest(int method, string url)
        {
            TextBuffer action = new TextBuffer();
            TextBuffer authorization = new TextBuffer();
            // The signer gets the action text, the final URL, the query entries and the request
            // headers, so this has to run after all of them are in place.
            this.WriteHttpAction(method, action);
            signer.bO(accountName.n(), accessKey.n());
            signer.a(action.n(), url, ExtraHeaders, base.RequestHeaders, authorization);
            base.SetAuthorization(authorization.n());
        }

        /// <summary>
        /// Joins every request header as "Name: value" with CRLF endings into one block for
        /// SetOtherHeaders.
        /// </summary>
        private void ApplyRequestHeaders()
        {
            TextBuffer headers = new TextBuffer();
            
            TextPair header = null;
            for (int index = 0; index < base.RequestHeaders.Count; index++)
            {
                header = (TextPair)base.RequestHeaders[index];
                headers.x(header.GetName());
                headers.x(": ");
                headers.x(header.GetValue());
                headers.x("\r\n");
            }
            base.SetOtherHeaders(headers.n());
        }

        protected internal override void SendRequestRaw(string url, int method, byte[] data, int length, bool flag)
        {
            // A negative length means the whole array is sent.
            if (length < 0) length = data.Length;
            try
            {
                TextBuffer requestUrl = new TextBuffer();
                // Order matters: the query and the headers must be complete before SignRequest,
                // and the URL that was signed is the one passed to SetUrl.
                AddQueryParams(false);
                BuildRequestUrl(url, requestUrl);
                AddRawHeaders();
                if (length > 0)
                {
                    signer.a(length);
                }
                SignRequest(method, requestUrl.n());
                ApplyRequestHeaders();
                SetUrl(requestUrl.n());
                AppendPostData(data, 0, length);
                PerformRequest(method, flag);
            }
            finally
            {
                // Log buffers survive only while LogEnabled is set, as in the multi-request
                // operations; CompleteTransfer clears per-request state whether or not the send
                // succeeded.
                if (!LogEnabled) ClearLogBuffers();
                LogTransferDetails();
                CompleteTransfer();
            }
        }

        protected internal override void CompleteTransfer()
        {
            base.CompleteTransfer();
            // Clears authorization, content type, other headers and range so the next request does
            // not inherit them.
            SetAuthorization("");
            SetContentType("");
            SetOtherHeaders("");
            base.SetRange("");
        }

        protected internal override void OnHeadResponse()
        {
            string errorCode = GetHeaderValue("x-ms-error-code");
            // Without an x-ms-error-code header the response is accepted.
            if (GetLength(errorCode) <= 0) return;
            TextBuffer message = new TextBuffer();
            try
            {
                // The message combines the code with the status line's description, e.g. "Server
                // Error [Code]: description".
                message.Format("Server Error [%s]: ", errorCode);
                message.x(ParseStatusDescription(GetStatusLine()));
            }
            catch (System.Exception)
            {
            }
            // If building the message failed before anything was written, the response is
            // accepted; a partly built message still throws.
            if (message.e() == 0) return;
            // A message containing AuthenticationFailed throws with code 603, any other message
            // with 600.
            if (message.Contains("AuthenticationFailed"))
            {
                throw new MailProtocolException(603, message.n());
            }
            else
            {
                throw new MailProtocolException(600, message.n());
            }
        }
        protected internal override void OnResponseError(TextBuffer response)
        {
            TextBuffer message = new TextBuffer();
            ResetParser();
            try
            {
                // Parses the XML error body; Code is required, and Message, Reason and HeaderName
                // are appended when present, e.g. "Server Error [Code]: text (Reason: r)".
                ResponseParser.r(response.n());
                ResponseParser.k();
                SetXPath("/Error/Code");
                message.Format("Server Error [%s]", GetXText());
                if (HasXPath("/Error/Message"))
                {
                    message.x(": ");
                    message.x(GetXText());
                }
                if (HasXPath("/Error/Reason"))
                {
                    message.x(" (Reason: ");
                    message.x(GetXText());
                    message.J(')');
                }
                if (HasXPath("/Error/HeaderName"))
                {
                    message.x(" (HeaderName: ");
                    message.x(GetXText());
                    message.J(')');
                }
            }
            catch (System.Exception)
            {
                // Any parse failure replaces the message with a fixed one, so this method always
                // throws.
                message.k("Unable to parse the response error from the received data.");
            }
            if (message.Contains("AuthenticationFailed"))
            {
                throw new MailProtocolException(603, message.n());
            }
            else
            {
                throw new MailProtocolException(600, message.n());
            }
        }

        /* 
         * Events
         */
        public override void  FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
         {
			// Fragment events reach the owner only through events, so they are dropped when the
			// owner does not implement IShareListEvents.
			if (events != null) {
				events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
			}
         }

        public void  FireResourceList(string name, string path, string share, int resourceType, string lastModified, long size, string eTag)
         {
			// Called for each listed entry and for each properties result.
			if (events != null) {
				events.FireResourceList(name, path, share, resourceType, lastModified, size, eTag);
			}
         }

        public void  FireShareList(string name, string lastModified, string eTag, int quota)
         {
			// Called for each listed share and once by GetShareStats.
			if (events != null) {
				events.FireShareList(name, lastModified, eTag, quota);
			}
         }

    }
}
