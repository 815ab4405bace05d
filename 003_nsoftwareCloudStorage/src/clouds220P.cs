/*
 * Copies fields of a Microsoft Graph drive item's JSON into a ClientConfig2, starts upload
 * sessions, and swaps the "root" alias for a real item id. ApplyItemAsync fills the item's Nonce,
 * Domain and Thumbprint, which ResolveConflictAsync then reads to choose the URL and the If-Match
 * header. The members share this object's request headers, JSON Builder and parsed response.
 * Upload session results are kept in the expiration and etag fields.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
    internal partial class GraphDriveClient : ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents {

        internal async Task ApplyItemAsync(string itemId, ClientConfig2 item) {
            TextBuffer3 pathBuffer = new TextBuffer3();
            // Each value is read with FinishAsync right after the ExistsPathAsync check that found
            // its path, so fields missing from the JSON leave the item's setters uncalled.
            if (await this.ExistsPathAsync(itemId, "/folder/childCount"))
                item.SetRevision(((ElementAccessor)this).ConnectAsync());
            if (await this.ExistsPathAsync(itemId, "/fileSystemInfo/createdDateTime"))
                item.SetKey(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/fileSystemInfo/lastModifiedDateTime"))
                item.SetSecret(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/file/hashes/crc32Hash"))
                item.SetToken(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/createdDateTime"))
                item.SetUsername(((ElementAccessor)this).FinishAsync());
            // Unlike the other fields, this one is always set: true only when the "/deleted" path
            // exists.
            item.SetEnabled(await this.ExistsPathAsync(itemId, "/deleted"));
            if (await this.ExistsPathAsync(itemId, "/description"))
                item.SetPassword(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/parentReference/driveId"))
                item.SetSalt(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/eTag"))
                item.SetDomain(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/id"))
                item.SetIssuer(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/file/mimeType"))
                item.SetAudience(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/lastModifiedDateTime"))
                item.SetSignature(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/name"))
                item.SetNonce(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/parentReference/id"))
                item.SetSubject(((ElementAccessor)this).FinishAsync());
            // Thumbprint is cleared first so it stays empty unless a parent path is found and
            // yields text.
            item.SetThumbprint("");
            if (await this.ExistsPathAsync(itemId, "/parentReference/path")) {
                pathBuffer.m(((ElementAccessor)this).FinishAsync());
                // Certificate takes the text after the ':' position that TE returns, dropping the
                // prefix in front of it.
                item.SetCertificate(pathBuffer.Th(pathBuffer.TE(':') + 1));
                if (pathBuffer.H() > 0) {
                    // Joins certificate and nonce with a slash, so "/root" and "a.txt" give
                    // "/root/a.txt".
                    pathBuffer.U("%s/%s", new object[] { item.GetCertificate(), item.GetNonce() });
                    item.SetThumbprint(pathBuffer.T());
                }
            }
            if (await this.ExistsPathAsync(itemId, "/file/hashes/quickXorHash"))
                item.SetHashText(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/file/hashes/sha1Hash"))
                item.SetSha256Text(((ElementAccessor)this).FinishAsync());
            if (await this.ExistsPathAsync(itemId, "/size"))
                item.SetExpiry(((ElementAccessor)this).GetEcdheCurves());
            // Attempts is 0 when the item has a "/file" element and 1 otherwise.
            item.SetAttempts(await this.ExistsPathAsync(itemId, "/file") ? 0 : 1);
            if (await this.ExistsPathAsync(itemId, "/webUrl"))
                item.SetEncoding(((ElementAccessor)this).FinishAsync());
            // Tries hash algorithm index 2, then 1, then 0, keeping the first whose hash value has
            // a positive o() result; if none does, the index is left at 0.
            for (int index = 2; index >= 0; index--) {
                item.SetHashAlgorithmIndex(index);
                if (((Defaults)this).o(item.GetHashValue()) > 0)
                    break;
            }
        }

        internal async Task ResolveConflictAsync(ClientConfig2 item, bool isNamedUpload) {
            TextBuffer3 url = new TextBuffer3();
            TextBuffer3 headers = new TextBuffer3();
            TextBuffer3 savedHeaders = new TextBuffer3();
            savedHeaders.m(this.pZ());
            headers.m(this.pZ());
            // The extra header line appended below needs the existing headers to end in CRLF.
            if (headers.H() > 0 && !headers.Ta("\r\n"))
                headers.a("\r\n");
            // If-Match is sent only on the thumbprint-path upload, and only when the item has a
            // Domain value.
            if (!isNamedUpload && ((Defaults)this).o(item.GetDomain()) > 0)
                headers.G("If-Match: %s\r\n", new object[] { item.GetDomain() });
            if (isNamedUpload)
                this.BuildItemUrl("createUploadSession", item.GetNonce(), url);
            else
                this.BuildRootUrl("createUploadSession", "", item.GetThumbprint(), url);
            this.SetConflictBehavior();
            ((ElementAccessor)this).ConfigureBuilder();
            await this.Builder.Nv();
            // Nv and Nr calls are paired; the body nests the conflict behaviour and optional
            // fields inside an "item" object.
            await this.Builder.y("item");
            await this.Builder.Nv();
            // Named uploads use the configured conflictBehavior; the other path always sends
            // "replace".
            await this.Builder.Og("@microsoft.graph.conflictBehavior", isNamedUpload ? this.conflictBehavior.T() : "replace", 2);
            if (isNamedUpload) {
                await this.Builder.Og("name", item.GetNonce(), 2);
                // fileSystemInfo is written only when listId or listItemId has text.
                if (this.listId.H() > 0 || this.listItemId.H() > 0) {
                    await this.Builder.y("fileSystemInfo");
                    await this.Builder.Nv();
                    await this.AddPairAsync("createdDateTime", this.listId.T(), 2);
                    await this.AddPairAsync("lastModifiedDateTime", this.listItemId.T(), 2);
                    await this.Builder.Nr();
                }
            }
            // These two Nr calls close the "item" object and the outer object.
            await this.Builder.Nr();
            await this.Builder.Nr();
            // The finally puts back the headers saved earlier, so the If-Match line is never left
            // on later requests, even if sending throws.
            try {
                this.cD(headers.T());
                await this.SendHeaderAsync(url.T(), 2, this.Builder.o());
            } finally {
                this.cD(savedHeaders.T());
            }
            // The || stops early, so uploadUrl is read only if expirationDateTime was found; a
            // miss on either throws error 600.
            if (!(await this.ReadValueAsync("/json/expirationDateTime", this.expiration)) || !(await this.ReadValueAsync("/json/uploadUrl", this.etag)))
                throw new MailException(600, "Failed to create upload session.");
        }

        internal async Task ResolveRootIdAsync(TextBuffer3 id) {
            // Any id other than "root" is left untouched.
            if (!id.Z("root"))
                return;
            TextBuffer3 path = new TextBuffer3();
            this.AppendDriveBase(path);
            path.a("/root");
            // Asks the root request for just the id field, which then replaces "root" in the
            // caller's buffer.
            this.SetExtraHeader("$select", "id");
            await this.SendHeaderAsync(path.T(), 1, "");
            ((ElementAccessor)this).SetPath("/json/id");
            id.m(((ElementAccessor)this).FinishAsync());
        }
    }
}
