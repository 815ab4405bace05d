/*
 * Adds the blob-storage request steps to BlobListing: copying x-ms- response header values into
 * fields, gathering x-ms-meta- headers, reading a /PageList document into ctt, rebuilding a
 * request URI from its query string and igi, parsing a CRLF header block into igh, picking an
 * authorization value and turning an x-ms-error-code into a MailException. SendRequestAsync
 * handles named settings: with only a key it returns the stored value as text, with a value it
 * stores it and returns an empty string, and unknown names reach the base class. CopyBlobAsync and
 * AppendBlockAsync require a container first, and the Fire methods forward events to cuz.
 */
namespace BlobStorage
{
    using System;
    using System.Threading.Tasks;
    partial class BlobListing: RequestBase, IBlobEvents, ISslEvents, IBaseTransferEvents
    {
        /// <summary>
        /// Stores the values TE gives for the four x-ms-copy-* header names in cub, cuc, cud and
        /// cue. SendRequestAsync returns these fields unchanged for CopyId, CopyProgress,
        /// CopyStatus and CopyStatusDesc, so those settings reflect whatever this method last
        /// stored.
        /// </summary>
        private void ReadCopyHeaders()
        {
            cub .m  (TE            ("x-ms-copy-id"));
            cuc .m  (TE            ("x-ms-copy-progress"));
            cud .m  (TE            ("x-ms-copy-status"));
            cue .m  (TE            ("x-ms-copy-status-description"));
        }

        /// <summary>
        /// Appends to the caller's metadata list without clearing it first, so calling it twice
        /// with the same list collects the same headers twice. The one name buffer is refilled with
        /// m for each header instead of being created per pass.
        /// </summary>
        private void CollectMetadata(ObjectList metadata)
        {
            TextBuffer3 name  = new TextBuffer3       ();
            ObjectList headers  = IV            ();
            for (int i=0;i<headers.Count;i++)
            {
                NameValueEntry header = (NameValueEntry)headers[i];
                name.m  (header.GetName                   ());
                // Only headers whose name passes the TT test against "x-ms-meta-" become metadata
                // items, and all other headers in the IV list are ignored.
                if     (name.TT                  ("x-ms-meta-"))
                {
                    // The 10 passed to U matches the length of the ten-character prefix
                    // "x-ms-meta-".
                    name.U                   (10);
                    FileRangeList item  = new FileRangeList          ();
                    item.a                   (name.T());
                    item.P                   (header.GetValue());
                    metadata.Add                  (item);
                }
            }
        }

        private void ParsePageList()
        {
            // Clearing first keeps ranges from an earlier response out of the list that the
            // PageRangeCleared setting indexes.
            ctt.Clear           ();
            base.T              ("/PageList");
            // Indexes run from 1 to f() inclusive, so the paths built by y and S are 1-based,
            // while ctt itself is filled from index 0 in the same order. For example, with f()
            // giving 3, entries 1, 2 and 3 of the list land in ctt at 0, 1 and 2.
            for                 (int count=f(),index=1;index<=count; index++)
            {
                RangeEntry range  = new RangeEntry      ();
                y                   ("/PageList", index);
                // The flag given to range.T is true when B returns 0 for "ClearRange" and U().
                // PageRangeCleared later reports it through G as "True" or "False".
                range.T             (((Defaults)this).B("ClearRange", U() ) == 0);
                S                   ("/PageList", index, "/Start");
                range.n             (iP());
                S                   ("/PageList", index, "/End");
                range.L             (iP());
                ctt.Add             (range);
            }
        }

        private void EnsureContainer()
        {
            // CopyBlobAsync and AppendBlockAsync call this before anything else. ctz.T() is later
            // passed to BuildBlobUri as the container, so a zero-length ctz stops the call with
            // code 604 before any URI or header is built.
            if     ( ctz .H()           == 0)
            {
                throw new MailException(604, "The Container property must be set before calling this method.");
            }
        }

        /// <summary>
        /// Walks t in order and passes each entry's P() and r() pair to aH. With skipExisting false
        /// every entry is passed. With true, an entry is left out when aS(igi, name) is true for
        /// its name.
        /// </summary>
        private void AddQueryParameters(bool skipExisting)
        {
            int index   = 0;
            while       (index < t.Count)
            {
                ErrorBase parameter  = (ErrorBase)t[index];
                // The empty branch is what does the skipping. Only the else branch calls aH, so a
                // skipped entry has no other effect.
                if     (skipExisting && aS                   (igi,parameter.P()))
                {
                }
                else
                {
                    aH                  (parameter.P(), parameter .r());
                }
                index++;
            }
        }

        private void AppendSasToken(TextBuffer3 uri)
        {
            // Runs only when o gives a positive result for LocationMode(). Otherwise uri is left
            // exactly as it was.
            if (((Defaults)this).o(LocationMode()) > 0)
            {
                TextBuffer3 token = new TextBuffer3();
                token.m(LocationMode());
                int position = token.TE('?');
                // A '?' inside the token is cut off before it is attached, so a value written as
                // "?sv=..." and one written as "sv=..." give the same query text.
                if (position > -1)
                {
                    token.U(position + 1);
                }
                position = uri.TE('?');
                // The joiner depends on whether uri already has a query: '?' when TE finds none,
                // and '&' when one exists. This keeps a single '?' in the finished URI.
                if (position == -1)
                {
                    uri.a("?");
                }
                else
                {
                    uri.a("&");
                }
                uri.a(token.T());
            }
        }

        /// <summary>
        /// Splits any query string off url, hands each name/value pair to aH, truncates uri at the
        /// '?' and then writes every entry of igi back after the path. Entries are written in igi
        /// order as name=value through TF, with '?' before the first and '&amp;' before the rest.
        /// When url has no query and igi is empty, uri ends up as the y-processed url.
        /// </summary>
        private void BuildRequestUri(string url, TextBuffer3 uri)
        {
            uri.m(url);
            uri.y();
            int queryStart = uri.TE('?');
            if (queryStart > -1)
            {
                StringList pairs = new StringList();
                J(uri.Th(queryStart + 1), "&", pairs);
                // The query text has already been copied into pairs by this point, so truncating
                // here loses nothing that the loop below needs.
                uri.L(0, queryStart);
                TextBuffer3 name = new TextBuffer3();
                TextBuffer3 value = new TextBuffer3();
                for (int i = 0; i < pairs.GetCount(); i++)
                {
                    name.m(pairs.GetString(i));
                    int separator = name.TE('=');
                    // Covers a pair with no '=' and a pair whose '=' is its last character. In
                    // both cases the value is empty. A trailing '=' is also cut from the name, so
                    // "b" and "c=" both give an empty value under the names "b" and "c".
                    if (separator < 0 || separator >= name.H() - 1)
                    {
                        value.L();
                        if (separator > 0) name.L(0, separator);
                    }
                    else if (separator > 0)
                    {
                        value.m(name.Th(separator + 1));
                        value.TT();
                        name.L(0, separator);
                    }
                    else
                    {
                        // A pair beginning with '=' followed by more text, such as "=x", has no
                        // name. It is skipped and never reaches aH.
                        continue;
                    }
                    aH(name.T(), value.T());
                }
            }
            for (int i = 0; i < igi.Count; i++)
            {
                ErrorBase parameter = (ErrorBase)igi[i];
                uri.W(i > 0 ? '&' : '?');
                uri.TF(parameter.P());
                uri.W('=');
                uri.TF(parameter.r());
            }
        }

        private void ParseRequestHeaders()
        {
            TextBuffer3 line = new TextBuffer3();
            // The x-ms-version header is set from ctw before the custom header text in cuy is
            // parsed.
            J("x-ms-version", ctw.T());
            ValueSplitter reader = new ValueSplitter();
            ErrorDetail2 header = null;
            // cuy is read line by line on CRLF. A line containing ':' starts a new ErrorDetail2,
            // split at that colon, with the text after the colon as its value. The entry goes into
            // igh straight away and later lines can still extend it.
            reader.I(cuy.T(), "\r\n");
            reader.a(true);
            while (reader.P())
            {
                line.m(reader.T());
                int colon = line.TE(':');
                if (colon >= 0)
                {
                    header = new ErrorDetail2();
                    header.T(line.T(), colon);
                    line.TW(colon + 1);
                    line.r();
                    header.V(line.T());
                    igh.Add(header);
                }
                else if (header != null)
                {
                    line.r();
                    header.D(" ");
                    header.D(line.T());
                }
            }
        }

        /// <summary>
        /// Picks one value for bE, in order of priority: a non-empty cux is used as is; otherwise a
        /// token from cvb.GetAccessToken() when o gives a positive result for it; otherwise a
        /// signature computed here. In every case exactly one bE call is made.
        /// </summary>
        private void ApplyAuthorization(int operation, string resource)
        {
            if (cux .H() == 0)
            {
                if (((Defaults)this).o(cvb.GetAccessToken()) > 0)
                {
                    base.bE            (cvb.GetAccessToken());
                }
                else
                {
                    TextBuffer3 stringToSign = new TextBuffer3();
                    TextBuffer3 signature = new TextBuffer3();
                    // The signature is built from igi and igh as they stand at this moment. Query
                    // parameters and headers therefore need to be complete before this method
                    // runs, or the sent request will not match what was signed. cva.Cp() returns
                    // the last string to sign through the LastStringToSign setting.
                    H                       (operation, stringToSign);
                    cva.T                   (ctv.T(), ctu.T());
                    cva.i                   (stringToSign.T(), resource, igi, igh, signature);
                    base.bE                 (signature.T());
                }
            }
            else
            {
                base.bE                  (cux.T());
            }
        }

        /// <summary>
        /// Writes every header in igh in order as "name: value" followed by CRLF and passes the
        /// text to cD. An empty igh gives an empty string. ResetState2 later sets cD back to "".
        /// </summary>
        private void StoreHeaderText()
        {
            TextBuffer3 text = new TextBuffer3();
            ErrorBase header = null;
            for (int i = 0; i < igh.Count; i++)
            {
                header = (ErrorBase)igh[i];
                text.a(header.P());
                text.a(": ");
                text.a(header.r());
                text.a("\r\n");
            }
            base.cD(text.T());
        }

        protected internal override void ResetState2()
        {
            // The base reset runs first. The four values this class owns are then set to empty
            // strings, so stale values from an earlier request are not carried over.
            base.ResetState2();
            base.bE("");
            base.cN("");
            base.cD("");
            base.bX("");
        }

        protected internal override void ValidateServerError()
        {
            string errorCode = TE("x-ms-error-code");
            // A missing or empty x-ms-error-code is not treated as an error, and the method
            // returns without throwing.
            if (((Defaults)this).o(errorCode) <= 0)
            {
                return;
            }
            TextBuffer3 message = new TextBuffer3();
            // Any exception raised while composing the message is discarded. Whether anything is
            // thrown below depends only on whether some text made it into message.
            try
            {
                message.U("Server Error [%s]: ", new object[]{errorCode});
                message.a(Bl(It()));
            }
            catch (Exception)
            {
            }
            if (message.H() > 0)
            {
                // If "AuthenticationFailed" is found in the message text through Tn, code 603 is
                // raised. Every other error code raises 600, with the text "Server Error [code]: "
                // followed by the body text from Bl(It()).
                if (message.Tn("AuthenticationFailed"))
                {
                    throw new MailException(603, message.T());
                }
                throw new MailException(600, message.T());
            }
        }

        protected internal override async Task ExecuteAsync()
        {
            await base.ExecuteAsync();
            // ResetState runs only after the base execution completes. If the base call throws, it
            // is skipped and the state stays as that request left it.
            ResetState();
        }

        protected internal override async Task<string> SendRequestAsync(ConfigEntry2 setting)
        {
            // Each branch tests MatchesKey. IsKeyOnly() means a read: the current value comes back
            // as text, with booleans as "True" or "False". Otherwise RawValue, AsBool, AsInt or
            // AsLong is stored and "" is returned. Names combined with "&& IsKeyOnly()" can only
            // be read, so a value supplied for them falls through to later branches and, in the
            // end, to the base class.
            int tierIndex; int changedIndex; int inferredIndex; int archiveIndex;

            if (setting.MatchesKey("APIVersion"))
            {
                if ( setting                   .IsKeyOnly ())
                {
                    return  ApiVersion             ();
                }
                else
                {
                    ApiVersion                  ( setting.RawValue    ());
                    return "";
                }
            }
            else if (setting.MatchesKey("AppendedBlockCount") && setting.IsKeyOnly())
            {
                return lastKnownLength.ToString() ?? "";
            }
            else if (setting.MatchesKey("AutoAddBlocks"))
            {
                if (setting.IsKeyOnly())
                {
                    return retryEnabled ? "True" : "False";
                }
                else
                {
                    retryEnabled  = setting.AsBool             ();
                    return "";
                }
            }
            else if (setting.MatchesKey("BlobAccessTier") && setting.IsKeyOnly())
            {
                tierIndex = setting.ParsedIndex();
                // Every indexed blob setting uses the same range check against K. With three
                // entries, indexes 0 to 2 are accepted, while -1 or 3 throw code 605 before any
                // cast.
                if (tierIndex < 0 || tierIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((BlobEntry)K[tierIndex]) .J ();
            }
            else if (setting.MatchesKey("BlobAccessTierChanged") && setting.IsKeyOnly())
            {
                changedIndex = setting.ParsedIndex();
                if (changedIndex < 0 || changedIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((BlobEntry)K[changedIndex]) .G ();
            }
            else if (setting.MatchesKey("BlobAccessTierInferred") && setting.IsKeyOnly())
            {
                inferredIndex = setting.ParsedIndex();
                if (inferredIndex < 0 || inferredIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((BlobEntry)K[inferredIndex]) .e ()                  ? "True" : "False";
            }
            else if (setting.MatchesKey("BlobArchiveStatus") && setting.IsKeyOnly())
            {
                archiveIndex = setting.ParsedIndex();
                if (archiveIndex < 0 || archiveIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((BlobEntry)K[archiveIndex]) .x ();
            }
            else if (setting.MatchesKey("BlobCacheControl"))
            {
                int cacheIndex = setting.ParsedIndex();
                if (cacheIndex < 0 || cacheIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                BlobEntry cacheBlob = (BlobEntry)K[cacheIndex];
                // BlobCacheControl and BlobContentLanguage check the index before deciding between
                // read and write. A bad index therefore fails with 605 for both reads and writes.
                if (setting.IsKeyOnly())
                {
                    return cacheBlob.U();
                }
                else
                {
                    cacheBlob.r(setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("BlobContentLanguage"))
            {
                int languageIndex = setting.ParsedIndex();
                if (languageIndex < 0 || languageIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                BlobEntry languageBlob = (BlobEntry)K[languageIndex];
                if (setting.IsKeyOnly())
                {
                    return languageBlob.T();
                }
                else
                {
                    languageBlob.a(setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("BlobRetentionDaysLeft") && setting.IsKeyOnly())
            {
                int retentionIndex = setting.ParsedIndex();
                if (retentionIndex < 0 || retentionIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((BlobEntry)K[retentionIndex]) .iJ ().ToString() ?? "";
            }
            else if (setting.MatchesKey("BlobSoftDeleteTime") && setting.IsKeyOnly())
            {
                int deleteIndex = setting.ParsedIndex();
                if (deleteIndex < 0 || deleteIndex > (K.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((BlobEntry)K[deleteIndex]) .iv ();
            }
            else if (setting.MatchesKey("BlockListStringSeparator"))
            {
                if (setting.IsKeyOnly())
                {
                    return y .T();
                }
                else
                {
                    y  .m (setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("CopyId") && setting.IsKeyOnly())
            {
                return cub.T();
            }
            else if (setting.MatchesKey("CopyProgress") && setting.IsKeyOnly())
            {
                return cuc.T();
            }
            else if (setting.MatchesKey("CopyStatus") && setting.IsKeyOnly())
            {
                return cud.T();
            }
            else if (setting.MatchesKey("CopySourceURL"))
            {
                if (setting.IsKeyOnly())
                {
                    return v .T();
                }
                else
                {
                    v  .m (setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("CopyStatusDesc") && setting.IsKeyOnly())
            {
                return cue.T();
            }
            else if (setting.MatchesKey("EncodeBlockIds"))
            {
                if (setting.IsKeyOnly())
                {
                    return validateNames ? "True" : "False";
                }
                else
                {
                    validateNames = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("Endpoint"))
            {
                if (setting.IsKeyOnly())
                {
                    return EndpointSuffix();
                }
                else
                {
                    EndpointSuffix     ( setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("IfMatch"))
            {
                // The IfMatch value is kept in continuationToken. AppendBlockAsync sends the same
                // field as the If-Match header.
                if (setting.IsKeyOnly())
                {
                    return continuationToken.T();
                }
                else
                {
                    continuationToken .m(setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("IncludeSnapshots"))
            {
                if (setting.IsKeyOnly())
                {
                    return isMetadataLoaded ? "True" : "False";
                }
                else
                {
                    isMetadataLoaded = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("IncludeSoftDeleted"))
            {
                if (setting.IsKeyOnly())
                {
                    return isContainerSet ? "True" : "False";
                }
                else
                {
                    isContainerSet = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("IncludeUncommittedBlobs"))
            {
                if (setting.IsKeyOnly())
                {
                    return isSnapshotRequested ? "True" : "False";
                }
                else
                {
                    isSnapshotRequested = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("LastStringToSign") && setting.IsKeyOnly())
            {
                return cva.Cp ();
            }
            else if (setting.MatchesKey("LeaseBreakPeriod") && setting.IsKeyOnly())
            {
                // LeaseBreakPeriod can only be read, and its text comes from pendingOperation.
                return pendingOperation.ToString() ?? "";
            }
            else if (setting.MatchesKey("ListWithMetadata"))
            {
                if (setting.IsKeyOnly())
                {
                    return isSecondary ? "True" : "False";
                }
                else
                {
                    isSecondary = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("MaxResults"))
            {
                if (setting.IsKeyOnly())
                {
                    return MaxResults             ().ToString() ?? "";
                }
                else
                {
                    MaxResults  ( setting.AsInt ());
                    return "";
                }
            }
            else if (setting.MatchesKey("PageRangeCleared") && setting.IsKeyOnly())
            {
                int rangeIndex = setting.ParsedIndex();
                // PageRangeCleared is checked against ctt, the list ParsePageList rebuilds. An
                // index is only valid for the most recently parsed page list.
                if (rangeIndex < 0 || rangeIndex > (ctt.Count) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return ((RangeEntry)ctt[rangeIndex]) .G ()                  ? "True" : "False";
            }
            else if (setting.MatchesKey("Prefix") && setting.IsKeyOnly())
            {
                int prefixIndex = setting.ParsedIndex();
                // Prefix is checked against the tierName string list, and PrefixCount returns that
                // list's count. Valid indexes are 0 to PrefixCount minus 1.
                if (prefixIndex < 0 || prefixIndex > (tierName.GetCount()) - 1)
                {
                    throw new MailException(605, "Invalid index.");
                }
                return tierName.GetString(prefixIndex);
            }
            else if (setting.MatchesKey("PrefixCount") && setting.IsKeyOnly())
            {
                return tierName.GetCount().ToString() ?? "";
            }
            else if (setting.MatchesKey("PreviousSnapshot"))
            {
                if (setting.IsKeyOnly())
                {
                    return hostName .T();
                }
                else
                {
                    hostName .m(setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("SendMetadata"))
            {
                if (setting.IsKeyOnly())
                {
                    return cur ? "True" : "False";
                }
                else
                {
                    cur = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("SendMetadataOnCopy"))
            {
                if (setting.IsKeyOnly())
                {
                    return isAppend ? "True" : "False";
                }
                else
                {
                    isAppend = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("SendMetadataOnPutBlockList"))
            {
                if (setting.IsKeyOnly())
                {
                    return b  ? "True" : "False";
                }
                else
                {
                    b  = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("SendMetadataOnSnapshot"))
            {
                if (setting.IsKeyOnly())
                {
                    return isCopyPending ? "True" : "False";
                }
                else
                {
                    isCopyPending = setting.AsBool();
                    return "";
                }
            }
            else if (setting.MatchesKey("SharedAccessSignature"))
            {
                // SharedAccessSignature is stored in locationMode and read back from it.
                if (setting.IsKeyOnly())
                {
                    return locationMode .T();
                }
                else
                {
                    locationMode  .m (setting.RawValue());
                    return "";
                }
            }
            else if (setting.MatchesKey("SimpleUploadLimit"))
            {
                if (setting.IsKeyOnly())
                {
                    return SimpleUploadLimit             ().ToString() ?? "";
                }
                else
                {
                    SimpleUploadLimit  (setting.AsLong ());
                    return "";
                }
            }
            else if (setting.MatchesKey("StorePrefixList"))
            {
                if (setting.IsKeyOnly())
                {
                    return AllowOverwrite             () ? "True" : "False";
                }
                else
                {
                    AllowOverwrite ( setting.AsBool());
                    return "";
                }
            }
            else if (setting.MatchesKey("DateFormat"))
            {
                if (setting.IsKeyOnly())
                {
                    return lastModifiedText .T();
                }
                else
                {
                    lastModifiedText .m(setting.RawValue());
                    return "";
                }
            }
            else if       (cvb != null && cvb.IsOAuthSslOnly(setting))
            {
                return await cvb.GetOptionAsync(setting);
            }
            else if     (setting.MatchesKey("LogLevel"))
            {
                if (setting.IsKeyOnly())
                {
                    return await base.SendRequestAsync(setting);
                }
                else
                {
                    await cvb.GetOptionAsync(setting);
                    return await base.SendRequestAsync(setting);
                }
            }
            else
            {
                // Any name not matched above, including a value given for a read-only name, is
                // passed to the base class unchanged.
                return await base.SendRequestAsync(setting);
            }
        }

        /// <summary>
        /// Requires a container, then runs x on destBlob and am on copyId with the messages shown.
        /// It builds the blob URI and adds the comp=copy and copyid query parameters. It sets
        /// x-ms-copy-action to "abort" and x-ms-lease-id from marker, and finally calls L with the
        /// URI, 5 and an empty string.
        /// </summary>
        internal async Task CopyBlobAsync(string destBlob, string copyId)
        {
            EnsureContainer();
            x(destBlob, "DestBlob must be specified when calling this method.", true);
            am(copyId, "CopyId must be specified when calling this method.");
            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(ctz.T(), destBlob, uri);
            aH("comp", "copy");
            aH("copyid", copyId);
            J("x-ms-copy-action", "abort");
            Z("x-ms-lease-id", marker.T());
            await L(uri.T(), 5, "");
        }

        /// <summary>
        /// Nothing is sent here. After am is run on the id, the entry is only added to blockEntries
        /// for later use. Since the method has no await, it completes synchronously.
        /// </summary>
        internal async Task LeaseBlobAsync(string blockId, int blockListType)
        {
            am(blockId, "Id must be specified when calling this method.");
            // Only 0, 1 and 2 are accepted as block list types. Any other value, such as -1 or 3,
            // throws code 202 and leaves blockEntries unchanged.
            if (blockListType < 0 || blockListType > 2)
            {
                throw new MailException(202, "BlockListType must be 0, 1, or 2.");
            }
            BlockListEntry entry = new BlockListEntry();
            entry.n(blockId);
            entry.G(blockListType);
            blockEntries.Add(entry);
        }

        /// <summary>
        /// Appends a name/value item to itemMetadata without checking for an existing name, so
        /// adding the same name twice leaves two items. No request is sent, and the method
        /// completes synchronously.
        /// </summary>
        internal async Task SetMetadataAsync(string name, string value)
        {
            FileRangeList item = new FileRangeList();
            item.a(name);
            item.P(value);
            itemMetadata.Add(item);
        }

        /// <summary>
        /// Passes t, both names and false to r, and nothing else happens. With no await, the method
        /// completes synchronously.
        /// </summary>
        internal async Task PutBlockAsync(string sourceName, string targetName)
        {
            r(t, sourceName, targetName, false);
        }

        /// <summary>
        /// Requires a container, then runs x on the blob name. It builds the blob URI and adds
        /// comp=appendblock. It sets x-ms-lease-id from marker and If-Match from continuationToken,
        /// the field written by the IfMatch setting, before calling k with the URI and false.
        /// </summary>
        internal async Task AppendBlockAsync(string blobName)
        {
            EnsureContainer();
            x(blobName, "AppendBlob must be specified when calling this method.", true);
            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(ctz.T(), blobName, uri);
            aH("comp", "appendblock");
            Z("x-ms-lease-id", marker.T());
            Z("If-Match", continuationToken.T());
            await k(uri.T(), false);
        }

        /// <summary>
        /// This and each Fire method below pass their arguments to cuz unchanged when cuz is set.
        /// When cuz is null, the event is dropped without any error.
        /// </summary>
        public void FireBlobList(string name, string snapshot, int blobType, string contentType, long length, string lastModified, string etag, string leaseState, string accessTier, bool deleted, bool isLatest, int index)
        {
            if (cuz != null)
            {
                cuz.FireBlobList(name, snapshot, blobType, contentType, length, lastModified, etag, leaseState, accessTier, deleted, isLatest, index);
            }
        }

        public void FireBlockList(string id, int size, int blockType)
        {
            if (cuz != null)
            {
                cuz.FireBlockList(id, size, blockType);
            }
        }

        public void FireContainerList(string name, string lastModified, string etag, bool deleted, int index)
        {
            if (cuz != null)
            {
                cuz.FireContainerList(name, lastModified, etag, deleted, index);
            }
        }

        /// <summary>
        /// The interrupt array is passed on by reference, so any change cuz makes to its elements
        /// is visible to the caller after this returns.
        /// </summary>
        public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] interrupt)
        {
            if (cuz != null)
            {
                cuz.FireFragmentComplete(fragment, fragmentCount, interrupt);
            }
        }

        public void FireMetadataList(string level, string container, string blob, string name, string value)
        {
            if (cuz != null)
            {
                cuz.FireMetadataList(level, container, blob, name, value);
            }
        }

        public void FirePrefixList(string prefix)
        {
            if (cuz != null)
            {
                cuz.FirePrefixList(prefix);
            }
        }
    }
}
