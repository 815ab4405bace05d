/*
 * Builds and sends requests for a cloud storage client: creating or updating a resource from a
 * ResourceItem, setting or removing a shared link, uploading a file as multipart form data, and
 * uploading one chunk of a chunked upload. The first two methods write a body through Builder and
 * send it with SendHeaderAsync using the argument 5 and Builder.o() as the body. The upload
 * methods send raw bytes or a staged local file instead. Every method sets headersSent before
 * sending and passes extra header lines to cD. UploadChunkAsync moves StartByte forward after each
 * chunk, so chunks must be sent in file order.
 */
using System;
using System.Threading.Tasks;
namespace BlobStorage
{
    internal partial class BoxApiClient : ElementAccessor, IMetadataEvents, IBaseTransferEvents, ISslEvents
    {
        /// <summary>
        /// With hasName true only the name is written. Otherwise the body gets the name,
        /// description and comma-split tags, plus a sync_state entry when qF() returns 1; a parent
        /// entry is added in both cases when the item has one.
        /// </summary>
        internal async Task CreateResourceAsync(ResourceItem item, bool hasName)
        {
            TextBuffer3 parentHeaders = new TextBuffer3();
            ConfigureBuilder();
            await Builder.Nv();
            parentHeaders.m(StripResourcePrefix(item.CA()));
            // The parent entry is written only when the parent path left after StripResourcePrefix
            // is non-empty; each Builder.Nv here is matched by a Builder.Nr.
            if (parentHeaders.H() > 0)
            {
                await Builder.y("parent");
                await Builder.Nv();
                await SendHeadersAsync("id", parentHeaders.T());
                await Builder.Nr();
            }
            if (hasName)
            {
                await AddPairAsync("name", item.Ci(), 2);
            }
            else
            {
                StringList tagList = new StringList();
                await SendHeadersAsync("name", item.Ci());
                await SendHeadersAsync("description", item.CM());
                SplitInto(item.qq(), ",", tagList);
                await AppendNodesAsync("tags", tagList, 2);
                if (item.qF() == 1)
                {
                    // parentHeaders is reused for the sync_state value only after the parent id
                    // has already been written from it.
                    AppendSyncState(item.qC(), parentHeaders);
                    await AddPairAsync("sync_state", parentHeaders.T(), 2);
                }
            }
            await Builder.Nr();
            TextBuffer3 formBuilder = new TextBuffer3();
            TextBuffer3 ifMatchHeaders = new TextBuffer3();
            TextBuffer3 extraHeaders = new TextBuffer3();
            x("", item.CX(), formBuilder);
            // The value from pZ() is saved before the If-Match line goes to cD, and the finally
            // block hands it back to cD even if sending throws.
            extraHeaders.m(pZ());
            // If-Match is added only when item.Cl() has a non-zero length.
            if (((Defaults)this).o(item.Cl()) > 0)
            {
                ifMatchHeaders.U("If-Match: %s\r\n", new object[] { item.Cl() });
            }
            try
            {
                headersSent = true;
                cD(ifMatchHeaders.T());
                SetExtraHeader("fields", w.T());
                await SendHeaderAsync(formBuilder.T(), 5, Builder.o());
            }
            finally
            {
                cD(extraHeaders.T());
                // ResetSession2 runs whether or not the request succeeded.
                ResetSession2();
            }
        }

        /// <summary>
        /// isShared true takes the short branch, writing only OpenPathAsync("shared_link") without
        /// access, expiry, password or permissions.
        /// </summary>
        internal async Task SetSharedLinkAsync(string link, bool isShared)
        {
            ConfigureBuilder();
            await Builder.Nv();
            if (isShared)
            {
                await OpenPathAsync("shared_link");
            }
            else
            {
                TextBuffer3 accessBuilder = new TextBuffer3();
                c(createLinkAccess, accessBuilder);
                await Builder.y("shared_link");
                await Builder.Nv();
                await SendHeadersAsync("access", accessBuilder.T());
                await AddPairAsync("unshared_at", djv.T(), 2);
                // A password of the literal text "null" goes through OpenPathAsync, any other
                // non-empty value is sent as is, and an empty one is left out.
                if (p.o("null"))
                {
                    await OpenPathAsync("password");
                }
                else if (p.H() > 0)
                {
                    await SendHeadersAsync("password", p.T());
                }
                // The permissions entry with can_download is skipped when createLinkAccess is 2.
                if (createLinkAccess != 2)
                {
                    await Builder.y("permissions");
                    await Builder.Nv();
                    await AddBoolAsync("can_download", allowDownloads);
                    await Builder.Nr();
                }
                await Builder.Nr();
            }
            await Builder.Nr();
            TextBuffer3 linkBuilder = new TextBuffer3();
            x("", link, linkBuilder);
            SetExtraHeader("fields", "shared_link");
            headersSent = true;
            await SendHeaderAsync(linkBuilder.T(), 5, Builder.o());
        }

        /// <summary>
        /// Parts are queued on tokenStore.Ti() in order: the attributes JSON part, only when
        /// attributes is non-empty, then the file part.
        /// </summary>
        internal async Task MultipartUploadAsync(string path, string fileName, string ifMatch, TextBuffer3 attributes, string source)
        {
            TextBuffer3 headerBuilder = new TextBuffer3();
            if (isLocked)
            {
                TextBuffer3 contentMd5Builder = new TextBuffer3();
                AppendSha1Hash(null, source, false, false, contentMd5Builder);
                headerBuilder.U("Content-MD5: %s\r\n", new object[] { contentMd5Builder.T() });
            }
            if (((Defaults)this).o(ifMatch) > 0)
            {
                headerBuilder.G("If-Match: %s\r\n", new object[] { ifMatch });
            }
            // Tp runs before any part is added to tokenStore.Ti().
            await tokenStore.Tp();
            if (attributes.H() > 0)
            {
                MimePart attributesPart = new MimePart();
                attributesPart.k(4);
                attributesPart.Xt("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n");
                attributesPart.Xl(attributes.n());
                tokenStore.Ti().Add((object)attributesPart);
            }
            MimePart filePart = new MimePart();
            // Content comes from the first of these that is set: source, UploadStream, the local
            // file, then fileContent; if none is set, the file part gets no content.
            if (((Defaults)this).o(source) > 0)
            {
                filePart.XE(source);
            }
            else if (UploadStream != null)
            {
                filePart.Xj(UploadStream);
            }
            else if (LocalFileState.r() > 0)
            {
                filePart.XE(((TransferEngine)this).GetLocalFileName());
            }
            else if (fileContent.GetLength() > 0)
            {
                filePart.gza = fileContent.GetBytes();
            }
            TextBuffer3 filePartHeaders = new TextBuffer3();
            filePartHeaders.U("Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n", new object[] { fileName });
            filePart.k(4);
            filePart.Xt(filePartHeaders.T());
            tokenStore.Ti().Add((object)filePart);
            bool hasPending = false;
            try
            {
                // When dkq names a file, the multipart body goes through that file, progress is
                // sized from its length, and the file is deleted in finally; otherwise Tq yields
                // the body in memory and it is sent as bytes.
                if (dkq.H() > 0)
                {
                    hasPending = true;
                    tokenStore.x(dkq.T());
                    await tokenStore.Tb();
                    ((TransferClient)this).SetTlsExtensions(dkq.T());
                }
                else
                {
                    await tokenStore.TT();
                }
                TextBuffer3 boundaryBuilder = new TextBuffer3();
                // The boundary is read only after Tb or TT has run, and it is passed to cN as the
                // multipart content type.
                boundaryBuilder.U("multipart/form-data; boundary=\"%s\"", new object[] { tokenStore.TL() });
                cN(boundaryBuilder.T());
                cD(headerBuilder.T());
                headersSent = true;
                if (hasPending)
                {
                    BeginProgressOnce(GetFileLength(dkq.T()));
                    await SendHeaderAsync(path, 2, "");
                }
                else
                {
                    byte[] buffer = tokenStore.Tq();
                    BeginProgressOnce((long)buffer.Length);
                    await SendRequest(path, 2, buffer, buffer.Length, true);
                }
            }
            finally
            {
                if (hasPending)
                {
                    DeleteLocalFile(dkq.T());
                }
            }
        }

        /// <summary>
        /// The Content-Range line is built from StartByte and the chunk length. For example,
        /// StartByte 0, a 1000-byte chunk and totalSize 5000 give "bytes 0-999/5000", and StartByte
        /// then becomes 1000.
        /// </summary>
        internal async Task UploadChunkAsync(ByteBuffer3 chunk, long totalSize)
        {
            headersSent = true;
            TextBuffer3 digestBuilder = new TextBuffer3();
            TextBuffer3 rangeBuilder = new TextBuffer3();
            // The hash of the chunk bytes becomes the Digest header value after "sha=".
            AppendSha1Hash(chunk, "", false, true, digestBuilder);
            rangeBuilder.U("Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n", new object[] { (object)StartByte, (object)(StartByte + chunk.GetLength() - 1L), (object)totalSize, digestBuilder.T() });
            cD(rangeBuilder.T());
            cN("application/octet-stream");
            // The chunk is sent to the address held in sessionStatus.
            await SendRequest(sessionStatus.T(), 5, chunk.GetBytes(), chunk.GetLength(), true);
            // StartByte moves forward only after SendRequest returns, so a failed send leaves it
            // unchanged and a retry sends the same range.
            StartByte = StartByte + chunk.GetLength();
        }
    }
}
