using System;
using System.Threading.Tasks;

namespace BlobStorage
{
    internal partial class BlobListing : RequestBase, IBlobEvents, IBaseTransferEvents, ISslEvents
    {
        /// <summary>
        /// Sends a request with the specified HTTP method to the container or Blob and handles the response.
        /// </summary>
        public async Task WriteAsync(
            string httpMethod,
            string blobName,
            string requestBody
            )
        {
            // The check follows its message: naming a Blob without a Container is rejected before
            // any request is built.
            if (blobPath.H() == 0 && ((Defaults)this).o(blobName) > 0) throw new MailException(202, "The Container property must be set if Blob is non-empty.");

            int method = ParseHttpAction(httpMethod, 1);
            // Only the codes 1, 2, 3, 5 and 6 are accepted; 4, 0 and anything above 6 are
            // rejected.
            if (method != 1 && method != 3 && method != 2 && method != 5 && method != 6) throw new MailException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");

            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), blobName, uri);
            // The snapshot query parameter is added only when a Blob is named, so container-level
            // requests never carry it.
            if (((Defaults)this).o(blobName) > 0) SetExtraHeaderIfNotEmpty("snapshot", copyId2.T());

            SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.T());
            SetRequestHeaderIfNotEmpty("If-Match", continuationToken.T());

            // The transfer is started before the request is sent, and the fragments are sent only
            // after the request string.
            StartTransfer(false, -1L, false);
            await SendStringAsync(uri.T(), method, requestBody, false);
            await SendFragmentsAsync(ctx, false);

            if (((RequestBase)this).G()) {
                TextBuffer3 response = new TextBuffer3();
                ReadResponseBody(response);
                await HandleSuccess(response);
            }
        }

        /// <summary>
        /// This operation undeletes the Blob or snapshot.
        /// </summary>
        public async Task UndeleteBlobAsync(
            string blobName
            )
        {
            EnsureContainerSet();

            ValidateNonEmpty(blobName, "Blob must be specified when calling this method.", true);

            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), blobName, uri);
            //  Query Parameter is an Operation type.
            SetExtraHeader("comp", "undelete");

            //  There are no method-specific request headers for this operation.

            await SendHeaderAsync(uri.T(), 5, "");
        }

        /// <summary>
        /// This operation sets the ACL and Signed Identifiers for the specified container.
        /// </summary>
        public async Task SetContainerAclAsync(
            int publicAccess
            )
        {
            EnsureContainerSet();

            // 0 sends no public-access header, 1 sends "blob" and 2 sends "container".
            if (publicAccess < 0 || publicAccess > 2) throw new MailException(202, "PublicAccess must be 0, 1, or 2.");

            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), "", uri);
            //  Query Parameter is an Operation type.
            SetExtraHeader("restype", "container");
            //  Query Parameter is an Operation type.
            SetExtraHeader("comp", "acl");

            SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.T());
            if (publicAccess > 0) SetRequestHeader("x-ms-blob-public-access", (publicAccess == 1) ? "blob" : "container");

            ((RequestBase)this).D();

            // Each SignedIdentifier holds an AccessPolicy, and both sit inside the
            // SignedIdentifiers wrapper. With an empty collection, only the wrapper is written.
            await iit.B("SignedIdentifiers", "");
            for (int i = 0; i < requestHeaders.Count; i = i + 1) {
                EndpointInfo identifier = (EndpointInfo)requestHeaders[i];

                await iit.B("SignedIdentifier", "");
                // Id maps to Source, Start to Description, Expiry to Label and Permission to
                // Target. ParseSignedIdentifiersAsync uses the same mapping, so the two must be
                // kept in step.
                await a("Id", identifier.GetSource());

                await iit.B("AccessPolicy", "");
                await a("Start", identifier.GetDescription());
                await a("Expiry", identifier.GetLabel());
                await a("Permission", identifier.GetTarget());
                await iit.pE();

                await iit.pE();
            }
            await iit.pE();
            await iit.pw();

            await SendHeaderAsync(uri.T(), 5, iit.pp());

            //  There are no method-specific response headers for this operation.
        }

        /// <summary>
        /// This operation sets the properties at the system-level for the Blob.
        /// </summary>
        public async Task SetBlobPropertiesAsync(
            string blobName
            )
        {
            EnsureContainerSet();

            ValidateNonEmpty(blobName, "Blob must be specified when calling this method.", true);

            // The Blob's properties come from the matching collection entry, so the method fails
            // with 604 if no entry has this name.
            BlobEntry entry = FindBlob(blobName);
            if (entry == null) {
                TextBuffer3 message = new TextBuffer3();
                message.m("Could not find an item in the Blob");
                message.a("s collection property");
                message.a(" with the specified blob name.");
                throw new MailException(604, message.T());
            }

            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), blobName, uri);
            //  Query Parameter is an Operation type.
            SetExtraHeader("comp", "properties");

            SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.T());
            SetRequestHeaderIfNotEmpty("If-Match", continuationToken.T());
            // Each property header is sent only when the entry holds a value. An empty value
            // leaves the header out of the request.
            SetRequestHeaderIfNotEmpty("x-ms-blob-cache-control", entry.U());
            SetRequestHeaderIfNotEmpty("x-ms-blob-content-disposition", entry.a());
            SetRequestHeaderIfNotEmpty("x-ms-blob-content-encoding", entry.L());
            SetRequestHeaderIfNotEmpty("x-ms-blob-content-language", entry.T());
            SetRequestHeaderIfNotEmpty("x-ms-blob-content-md5", entry.iN());
            SetRequestHeaderIfNotEmpty("x-ms-blob-content-type", entry.ii());

            await SendHeaderAsync(uri.T(), 5, "");
            //  There are no method-specific response headers for this operation.
        }

        /// <summary>
        /// This operation sets user-defined metadata for the specified Blob, or for the container when no Blob is given.
        /// </summary>
        public async Task SetBlobMetadataAsync(
            string blobName
            )
        {
            EnsureContainerSet();

            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), blobName, uri);

            //  Required for fetching Container metadata.
            SetExtraHeaderIf(((Defaults)this).o(blobName) == 0, "restype", "container");
            //  Query Parameter is an Operation type.
            SetExtraHeader("comp", "metadata");

            SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.T());

            WriteMetadataHeaders(itemMetadata);

            await SendHeaderAsync(uri.T(), 5, "");
            //  There are no method-specific response headers for this operation.
        }

        /// <summary>
        /// This operation sets the size and sequence number of the specified page Blob.
        /// </summary>
        public async Task ReadPageRangesAsync(
            string blobName,
            long newSize,
            int sequenceAction,
            long newSequenceNumber
            )
        {
            EnsureContainerSet();

            ValidateNonEmpty(blobName, "PageBlob must be specified when calling this method.", true);

            // -1 leaves the size unchanged. Other sizes must be 0 or a multiple of 512: 1024
            // passes, while 1000 and -512 are rejected.
            if (newSize != -1L && (newSize < 0L || newSize % 512L != 0L)) throw new MailException(202, "NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");
            if (sequenceAction < 0 || sequenceAction > 3) throw new MailException(202, "SequenceNumAction must be 0, 1, 2, or 3.");
            // Actions 2 and 3 carry a sequence number, so it must be non-negative. Action 1 sends
            // no number, and action 0 sends no sequence headers at all.
            if (sequenceAction >= 2 && newSequenceNumber < 0L) throw new MailException(202, "When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");

            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), blobName, uri);
            //  Query Parameter is an Operation type.
            SetExtraHeader("comp", "properties");

            SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.T());
            SetRequestHeaderIfNotEmpty("If-Match", continuationToken.T());
            if (newSize != -1L) SetRequestHeaderLong("x-ms-blob-content-length", newSize);
            if (sequenceAction != 0) {
                // ScratchBuffer is shared, so its text is read straight away into the header.
                WriteSequenceAction(sequenceAction, ScratchBuffer);
                SetRequestHeader("x-ms-sequence-number-action", ScratchBuffer.T());
                if (sequenceAction >= 2) SetRequestHeaderLong("x-ms-blob-sequence-number", newSequenceNumber);
            }

            await SendHeaderAsync(uri.T(), 5, "");
        }

        /// <summary>
        /// This operation returns metadata about a Blob or snapshot.
        /// </summary>
        public async Task ProcessAsync(
            string blobName,
            string snapshot,
            BlobEntry properties
            )
        {
            TextBuffer3 uri = new TextBuffer3();
            BuildBlobUri(blobPath.T(), blobName, uri);
            SetExtraHeaderIfNotEmpty("snapshot", snapshot);

            await SendHeaderAsync(uri.T(), 3, "");

            // The properties are applied only after the response to the metadata request has been
            // awaited.
            ApplyBlobProperties(blobName, snapshot, properties);
        }

        /// <summary>
        /// Reads the Signed Identifiers from the response into the identifier collection.
        /// </summary>
        private async Task ParseSignedIdentifiersAsync(
            )
        {
            if (await L("/SignedIdentifiers")) {
                int count = f();
                // Indices are 1-based and run up to and including count.
                for (int index = 1; index <= count; index = index + 1) {
                    EndpointInfo identifier = new EndpointInfo();
                    // Id is read for every identifier. Expiry, Permission and Start are optional,
                    // and a missing element leaves that field unset.
                    S("/SignedIdentifiers", index, "/Id");
                    identifier.SetSource(Q());

                    if (await n("/SignedIdentifiers", index, "/AccessPolicy/Expiry")) identifier.SetLabel(Q());
                    if (await n("/SignedIdentifiers", index, "/AccessPolicy/Permission")) identifier.SetTarget(Q());
                    if (await n("/SignedIdentifiers", index, "/AccessPolicy/Start")) identifier.SetDescription(Q());

                    // Parsed identifiers are appended to whatever the collection already holds.
                    requestHeaders.Add(identifier);
                }
            }
        }
    }
}
