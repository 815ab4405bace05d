/*
 * Maps JSON responses from the storage API onto resource objects and drives the JSON requests
 * around resumable uploads. HandleWebhookAsync reads one item's fields under a caller-given JSON
 * path and copies each field that exists into a ResourceItem. ParseIdAsync pulls an id from a
 * response. GetUploadedPartsAsync pages through the session's parts listing and merges every page
 * into one comma-joined buffer. All of them share the base accessor's cursor: a successful path
 * check is followed by base.FinishAsync() to take the value found there.
 */
using System;
using BlobStorage;
using System.Threading.Tasks;

namespace BlobStorage
{
    internal partial class BoxApiClient : ElementAccessor, IMetadataEvents, IBaseTransferEvents, ISslEvents {

        /// <summary>
        /// Title is the JSON path of the item, and every lookup below is Title plus a field suffix.
        /// The type is read first because the file/folder choice feeds the id handling further
        /// down. Several fields are skipped whenever GetUseCustomEventQueue() returns true.
        /// </summary>
        internal async Task HandleWebhookAsync(string Title, ResourceItem Resource) {
            TextBuffer3 metadataReader = new TextBuffer3();
            base.AppendPath(Title, "/type");
            metadataReader.m(base.FinishAsync());
            // isDirty is set when the type text matches "file_version". It later sends "/id" to CR
            // instead of through BuildFolderPath.
            bool isDirty = metadataReader.o("file_version");

            // "file" and "file_version" both pass 0 to Ci and "folder" passes 1. Any other type,
            // or a missing one, ends in error 600 before any field is copied.
            if (isDirty || metadataReader.TT("file")) {
                Resource.Ci(0);
            }
            else if (metadataReader.o("folder")) {
                Resource.Ci(1);
            }
            else {
                throw new MailException(600, "Couldn't parse resource; unsupported type.");
            }

            // The timestamp, etag, expiry, purge, shared-link and trash fields are all skipped
            // when GetUseCustomEventQueue() is true. The login, description, sha1, id, name, size
            // and tag fields are read either way.
            if (await ExistsPathAsync(Title, "/content_created_at") && !GetUseCustomEventQueue()) {
                Resource.bi(base.FinishAsync());
            }
            if (await ExistsPathAsync(Title, "/content_modified_at") && !GetUseCustomEventQueue()) {
                Resource.bR(base.FinishAsync());
            }
            bool hasCreatedByLogin = await ExistsPathAsync(Title, "/created_by/login");
            if (hasCreatedByLogin) {
                Resource.bA(base.FinishAsync());
            }
            bool hasCreatedAt = await ExistsPathAsync(Title, "/created_at");
            if (hasCreatedAt && !GetUseCustomEventQueue()) {
                Resource.bs(base.FinishAsync());
            }
            var hasDescription = await ExistsPathAsync(Title, "/description");
            if (hasDescription) {
                Resource.bj(base.FinishAsync());
            }
            bool hasETag = await ExistsPathAsync(Title, "/etag");
            if (hasETag && !GetUseCustomEventQueue()) {
                Resource.bd(base.FinishAsync());
            }
            bool hasExpiresAt = await ExistsPathAsync(Title, "/expires_at");
            if (hasExpiresAt && !GetUseCustomEventQueue()) {
                Resource.bz(base.FinishAsync());
            }
            bool hasSha1 = await ExistsPathAsync(Title, "/sha1");
            if (hasSha1) {
                Resource.Ct(base.FinishAsync());
            }

            // For items that are not file versions, the id goes through BuildFolderPath. Its flag
            // comes from comparing qF() with 0, using the value that Ci set above.
            bool hasId = await ExistsPathAsync(Title, "/id");
            if (hasId) {
                if (isDirty) {
                    Resource.CR(base.FinishAsync());
                }
                else {
                    // Example: for a "folder" item, Ci(1) ran above, so the flag is qF() == 0.
                    Resource.CO((BuildFolderPath(base.FinishAsync(), Resource.qF() == 0)));
                }
            }
            bool hasModifiedByLogin = await ExistsPathAsync(Title, "/modified_by/login");
            if (hasModifiedByLogin) {
                Resource.Cg(base.FinishAsync());
            }
            bool hasModifiedAt = await ExistsPathAsync(Title, "/modified_at");
            if (hasModifiedAt) {
                Resource.Cb(base.FinishAsync());
            }
            bool hasName = await ExistsPathAsync(Title, "/name");
            if (hasName) {
                Resource.CC(base.FinishAsync());
            }
            bool hasOwnedByLogin = await ExistsPathAsync(Title, "/owned_by/login");
            if (hasOwnedByLogin) {
                Resource.Cq(base.FinishAsync());
            }
            bool hasParentId = await ExistsPathAsync(Title, "/parent/id");
            if (hasParentId) {
                Resource.Cp((BuildFolderPath(base.FinishAsync(), false)));
            }
            bool hasPurgedAt = await ExistsPathAsync(Title, "/purged_at");
            if (hasPurgedAt && !GetUseCustomEventQueue()) {
                Resource.CK(base.FinishAsync());
            }

            // The sub-fields below are looked up only when "/shared_link" itself exists and the
            // custom event queue is off.
            bool hasSharedLink = await ExistsPathAsync(Title, "/shared_link");
            if (
                hasSharedLink &&
                !GetUseCustomEventQueue()
                ) {
                if (await ExistsPathAsync(Title, "/shared_link/url")) {
                    Resource.CF(base.FinishAsync());
                }
                if (await ExistsPathAsync(Title, "/shared_link/effective_access")) {
                    Resource.CN((GetCollaborationScope(base.FinishAsync())));
                }
                if (await ExistsPathAsync(Title, "/shared_link/permissions/can_download")) {
                    Resource.Cv((GetLocalFileName()));
                }
                bool hasDownloadUrl = await ExistsPathAsync(Title, "/shared_link/download_url");
                if (hasDownloadUrl && !GetUseCustomEventQueue()) {
                    Resource.Ch(base.FinishAsync());
                }
                bool hasUnsharedAt = await ExistsPathAsync(Title, "/shared_link/unshared_at");
                if (hasUnsharedAt && !GetUseCustomEventQueue()) {
                    Resource.CM(base.FinishAsync());
                }
                bool isPasswordEnabled = await ExistsPathAsync(Title, "/shared_link/is_password_enabled");
                if (isPasswordEnabled) {
                    Resource.Cl((GetLocalFileName()));
                }
            }

            bool hasSize = await ExistsPathAsync(Title, "/size");
            if (hasSize) {
                Resource.Cu(base.GetEcdheCurves());
            }
            bool hasSyncState = await ExistsPathAsync(Title, "/sync_state");
            if (hasSyncState) {
                Resource.CY((GetSyncState(base.FinishAsync())));
            }
            bool hasTags = await ExistsPathAsync(Title, "/tags");
            if (hasTags) {
                // The tag children are gathered into a list, then joined with "," into
                // metadataReader, which is reused after its earlier type check.
                StringList tagList = new StringList();
                WriteChildren(tagList);
                JoinValues(tagList, ",", metadataReader);
                Resource.CX(metadataReader.T());
            }
            bool hasItemStatus = await ExistsPathAsync(Title, "/item_status");
            if (hasItemStatus) {
                Resource.Cw((((Defaults)this).B("active", base.FinishAsync()) != 0));
            }
            bool hasTrashedAt = await ExistsPathAsync(Title, "/trashed_at");
            if (hasTrashedAt && !GetUseCustomEventQueue()) {
                Resource.CE(base.FinishAsync());
            }

            // This runs after the "/id" branch. When both fields exist on a file_version item, its
            // value replaces the one CR received from "/id".
            bool hasFileVersionId = await ExistsPathAsync(Title, "/file_version/id");
            if (hasFileVersionId) {
                Resource.CR(base.FinishAsync());
            }
        }

        /// <summary>
        /// The top-level "/json/id" is tried first. After that comes the id of the entry indexed
        /// [1] under "/json/entries". Both results go through BuildFolderPath with the same
        /// includeType flag.
        /// </summary>
        private async Task<string> ParseIdAsync(bool includeType) {
            var hasJsonId = await base.ExtractHeader("/json/id");
            if (hasJsonId) {
                return BuildFolderPath(base.FinishAsync(), includeType);
            }
            var hasEntryId = await ExistsPathAsync("/json/entries", "/[1]/id");
            if (hasEntryId) {
                return BuildFolderPath(base.FinishAsync(), includeType);
            }

            // When neither path exists, error 600 is thrown instead of returning an empty id.
            throw new MailException(600, "Cannot parse resource Id from response.");
        }

        /// <summary>
        /// The JSON content type is set before the request is sent, and the session status is read
        /// only after SendHeaderAsync completes.
        /// </summary>
        private async Task SendJsonAsync(string url, string body) {
            headersSent = true;
            cN("application/json");
            await SendHeaderAsync(url, 2, body);
            ReadSessionStatus();
        }

        /// <summary>
        /// Appends the text of every page of the parts listing to allPartsJson, separated by
        /// commas. sessionStatus must already hold the resume URL, or RequireNonEmpty rejects the
        /// call.
        /// </summary>
        private async Task GetUploadedPartsAsync(TextBuffer3 allPartsJson) {
            RequireNonEmpty(sessionStatus.T(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
            TextBuffer3 commitWriter = new TextBuffer3();

            commitWriter.m(sessionStatus.T());
            commitWriter.a("/parts");

            // The content type is cleared before the requests, so none is set on them.
            cN("");
            allPartsJson.L();

            TextBuffer3 partsWriter = new TextBuffer3();

            do {
                // headersSent is set again on each pass because every page is a separate request.
                headersSent = true;

                // On the first pass partsWriter is still empty, so no offset header is sent.
                if (partsWriter.H() > 0)
                {
                    SetExtraHeader("offset", partsWriter.T());
                }

                await SendHeaderAsync(commitWriter.T(), 1, "");
                Cursor.r(true);

                // If "/json/entries" cannot be read, the loop stops with error 600 and the pages
                // merged so far stay in allPartsJson.
                bool committed = await ReadValueAsync("/json/entries", partsWriter);
                if (!committed) throw new MailException(600, "Failed to commit resumable upload.");

                // The bounds passed to L come from the positions of '[' and ']' in the entries
                // text.
                partsWriter.L(partsWriter.TE('[') + 1, partsWriter.Ty(']'));
                partsWriter.r();

                // A comma goes in only between pages, so the merged text has no leading separator.
                if (allPartsJson.H() > 0)
                {
                    allPartsJson.W(',');
                }
                allPartsJson.a(partsWriter.T());
                // AppendResourcePath refills partsWriter. While H() stays above zero the loop
                // continues, and that same content becomes the next request's offset header.
                await AppendResourcePath(partsWriter);
            } while (partsWriter.H() > 0);
        }
    }
}
