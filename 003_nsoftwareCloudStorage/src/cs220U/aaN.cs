/*
 * Works against the B2 cloud storage v2 HTTP API. It authorizes with an application key ID and
 * key, keeps the returned API URL, download URL and token, and runs bucket, file, key, listing,
 * copy, download and upload operations. Most public operations call EnsureAuthorized, build their
 * endpoint with BuildApiUrl and issue one or more requests. The overridden ce builds the query
 * string and extra headers for the requests it sends. JSON results are parsed into the buckets,
 * files, parts, appKeys and metadata lists and forwarded to the owner's listener, and AB turns
 * error bodies into GFF codes that drive reauthorization or a single part retry. When
 * SimpleUploadLimit is set, uploads above it take a resumable large-file path whose progress can
 * be exported and restored.
 */
namespace cs220U {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    /// <summary>
    /// Holds all per-session state: credentials, the tokens and URLs from authorization, listing
    /// markers, pending metadata and resumable upload progress. init restores every field to its
    /// default, both at construction and from iO.
    /// </summary>
    class aaN : akM, apj, GzL, GRq {
        bool listWithMetadata;
        int maxAppKeyResults;
        int maxPartResults;
        int maxResults;
        bool sendMetadataOnCopy;
        /// <summary>
        /// SimpleUploadLimit. -1 turns off the automatic switch to large-file upload in f.
        /// Otherwise uploads whose size exceeds it go through UploadLarge. It is set to twice the
        /// recommended part size on first authorization.
        /// </summary>
        protected internal long quu;
        /// <summary>
        /// Next part number for a resumable large upload. 0 means no upload is in progress;
        /// UploadLarge starts it at 1 and UploadPart increments it only after a part is sent.
        /// </summary>
        int uploadPartNumber;
        /// <summary>
        /// Records which token the current request uses, so AB can react to an auth error
        /// correctly: -1 during authorization, 0 for the main authToken (applied by ce), 1 for a
        /// DownloadAuthToken download, 2 for an upload URL token and 3 for a large-file part token.
        /// Aq sets it back to 0 after each request.
        /// </summary>
        int authKind;
        /// <summary>
        /// Set when the key or key ID is replaced by a different non-empty value. The next
        /// authorization then recomputes FragmentSize and SimpleUploadLimit from the server's
        /// recommended part size, even if they were already set.
        /// </summary>
        bool credentialsChanged;
        /// <summary>
        /// True only while Oy retries a failed part. It makes Aq clear just the headers and query
        /// parameters, not the full base state, which the retry still needs.
        /// </summary>
        bool retryingPart;
        /// <summary>
        /// Listing operation type of the previous ListFiles call (0 names, 1 unfinished large
        /// files, 2 versions), or -1. A marker only continues a listing when the same type is
        /// requested again.
        /// </summary>
        int lastListType;
        /// <summary>
        /// Owner cast to apj. It is null when the owner does not implement the interface, and then
        /// every Fire* method does nothing.
        /// </summary>
        apj listener = null;
        aGL account = new aGL();
        aet appKeys = new aet();
        aet buckets = new aet();
        aet files = new aet();
        aet metadata = new aet();
        aet parts = new aet();
        aet queryParams = new aet();
        GFk apiUrl = new GFk();
        GFk appKeyMarker = new GFk();
        GFk applicationKey = new GFk();
        GFk applicationKeyId = new GFk();
        GFk clientModifiedTime = new GFk();
        GFk contentType = new GFk();
        GFk delimiter = new GFk();
        GFk downloadAuthToken = new GFk();
        GFk downloadUrl = new GFk();
        Gzw fileData = new Gzw();
        GFk fileMarker = new GFk();
        GFk ifRevision = new GFk();
        GFk partMarker = new GFk();
        GFk prefix = new GFk();
        GFk otherHeaders = new GFk();
        GFk versionMarker = new GFk();
        GFk uploadPartAuthToken = new GFk();
        GFk resumeFileId = new GFk();
        GFk uploadPartUrl = new GFk();
        GFk authToken = new GFk();
        /// <summary>
        /// Stores the owner as the event listener before init resets all other state.
        /// </summary>
        public aaN(Object owner, Object context) : base(owner, context) {
            this.listener = owner as apj;
            init();
        }
        void init() {
            this.credentialsChanged = false;
            this.authKind = 0;
            // qih is the FragmentSize; -1 means not yet chosen, so ParseAuthorization fills it
            // from the recommended part size.
            this.qih = -1;
            this.lastListType = -1;
            this.listWithMetadata = false;
            this.maxAppKeyResults = -1;
            this.maxPartResults = -1;
            this.maxResults = -1;
            this.uploadPartNumber = 0;
            this.qiu = true;
            this.sendMetadataOnCopy = false;
            // -1 keeps automatic large-file uploads off until authorization or the
            // SimpleUploadLimit setting supplies a limit.
            this.quu = -1;
            this.retryingPart = false;
            this.account.p();
            this.apiUrl.E();
            this.appKeyMarker.E();
            this.appKeys.Clear();
            this.applicationKey.E();
            this.applicationKeyId.E();
            this.authToken.E();
            this.uploadPartAuthToken.E();
            this.resumeFileId.E();
            this.uploadPartUrl.E();
            this.buckets.Clear();
            this.clientModifiedTime.E();
            this.contentType.E();
            this.delimiter.E();
            this.downloadAuthToken.E();
            this.downloadUrl.E();
            this.fileData.v();
            this.fileMarker.E();
            this.files.Clear();
            this.ifRevision.E();
            this.metadata.Clear();
            this.partMarker.E();
            this.parts.Clear();
            this.prefix.E();
            this.queryParams.Clear();
            this.otherHeaders.E();
            this.versionMarker.E();
        }
        // Properties
        public aGL I() {
            return this.account;
        }

        public String b() {
            return this.appKeyMarker.M();
        }

        public void C(String value) {
            this.appKeyMarker.f(value);
        }

        public aet r() {
            return this.appKeys;
        }

        public String D() {
            return this.applicationKey.M();
        }

        public void v(String value) {
            // Flags a credential change only when a non-empty key is replaced by a different
            // value. Setting the first key, or setting the same value again, leaves the flag
            // alone.
            if ((this.applicationKey.I() > 0) && (this.applicationKey.Z(value) == false)) this.credentialsChanged = true;
            this.applicationKey.f(value);
        }

        public String C() {
            return this.applicationKeyId.M();
        }

        public void S(String value) {
            // Same change detection as the key setter: only a non-empty ID replaced by a different
            // value triggers recomputation of part sizes on the next authorization.
            if ((this.applicationKeyId.I() > 0) && (this.applicationKeyId.Z(value) == false)) this.credentialsChanged = true;
            this.applicationKeyId.f(value);
        }

        public aet M() {
            return this.buckets;
        }

        public String u() {
            return this.contentType.M();
        }

        public void a(String value) {
            this.contentType.f(value);
        }

        public String Q() {
            return this.delimiter.M();
        }

        public void N(String value) {
            this.delimiter.f(value);
        }

        public byte[] p() {
            return this.fileData.l();
        }

        public void f(byte[] value) {
            this.fileData.N(value);
        }

        public String v() {
            return this.fileMarker.M();
        }

        public void b(String value) {
            this.fileMarker.f(value);
        }

        public aet E() {
            return this.files;
        }

        public override int AJ() {
            return this.qih;
        }

        public override void Ac(int value) {
            // Accepts 5 MiB (5242880) up to int.MaxValue. Values below 5242880, such as 1048576,
            // are rejected with error 202.
            if ((value >= 5242880) && (value <= 2147483647)) this.qih = value;
            else throw new GFF(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
        }

        int GetMaxAppKeyResults() {
            return this.maxAppKeyResults;
        }

        void SetMaxAppKeyResults(int value) {
            // -1 means "let the server choose". Anything else must be 1 to 10000. For example, 0
            // fails the first test and 10001 fails the second.
            if (!((value == -1) || (value >= 1)) || (value > 10000)) throw new GFF(202, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
            this.maxAppKeyResults = value;
        }

        int GetMaxPartResults() {
            return this.maxPartResults;
        }

        void SetMaxPartResults(int value) {
            // Same rule as MaxAppKeyResults, but the upper bound is 1000 parts per listing page.
            if (!((value == -1) || (value >= 1)) || (value > 1000)) throw new GFF(202, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
            this.maxPartResults = value;
        }

        int GetMaxResults() {
            return this.maxResults;
        }

        void SetMaxResults(int value) {
            // -1 or 1 to 10000, used as maxFileCount by the file listings.
            if (!((value == -1) || (value >= 1)) || (value > 10000)) throw new GFF(202, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
            this.maxResults = value;
        }

        public aet ff() {
            return this.metadata;
        }

        public String fI() {
            return this.otherHeaders.M();
        }

        public void j(String value) {
            this.otherHeaders.f(value);
        }

        public String fw() {
            return this.partMarker.M();
        }

        public void t(String value) {
            this.partMarker.f(value);
        }

        public aet fJ() {
            return this.parts;
        }

        public String fn() {
            return this.prefix.M();
        }

        public void K(String value) {
            this.prefix.f(value);
        }

        public aet fT() {
            return this.queryParams;
        }

        public String fb() {
            return this.qik.M();
        }

        public void Ch(String value) {
            this.qik.f(value);
        }

        public String fr() {
            // Returns an empty string when no large upload is in progress (part number not
            // positive, or no large file ID yet). Otherwise it returns fileId, separator, part
            // number, for example "id1<#[|]#>3". The upload URL and part token are appended only
            // when both are known.
            if ((this.uploadPartNumber <= 0) || (this.resumeFileId.I() == 0)) return "";
            else {
                // base.r serves as a scratch buffer shared with other methods, so the returned
                // string is built and read before any further call reuses it.
                base.r.wI(this.resumeFileId);
                base.r.M("<#[|]#>");
                base.r.Y(this.uploadPartNumber);
                if ((this.uploadPartUrl.I() > 0) && (this.uploadPartAuthToken.I() > 0)) {
                    base.r.M("<#[|]#>");
                    base.r.M(this.uploadPartUrl.M());
                    base.r.M("<#[|]#>");
                    base.r.M(this.uploadPartAuthToken.M());
                }
                return base.r.M();
            }
        }

        public void CC(String value) {
            var state = new GFN();
            f(value, "<#[|]#>", state);
            // Accepts only the two shapes fr produces: 2 fields (file ID and part number) or 4
            // fields (adding upload URL and token).
            if ((state.M() != 2) && (state.M() != 4)) throw new GFF(202, "Invalid ResumableUploadState value.");
            this.resumeFileId.f(state.E(0));
            this.uploadPartNumber = state.b(1);
            // A part number of 0 or below would mean "nothing in progress", which cannot be
            // restored. It is rejected after the file ID has already been stored.
            if (!(this.uploadPartNumber > 0)) throw new GFF(202, "Invalid ResumableUploadState value.");
            if (state.M() == 4) {
                this.uploadPartUrl.f(state.E(2));
                this.uploadPartAuthToken.f(state.E(3));
            }
        }

        public long fL() {
            return this.quu;
        }

        public void Cv(long value) {
            // -1 disables the large-file switch, and 0 or more is a byte limit. For example, -2 is
            // rejected.
            if (value < -1) throw new GFF(202, "Invalid SimpleUploadLimit value.");
            this.quu = value;
        }

        public String fD() {
            return this.versionMarker.M();
        }

        public void CS(string value) {
            this.versionMarker.f(value);
        }

        // Methods
        public override void iO() {
            // Resets the base state first, then this class's fields, so values recomputed in init
            // are not overwritten by the base reset.
            base.iO();
            init();
        }

        protected internal override String Xd(GFB config) {
            // Each setting branch returns the current value when config.S() holds and otherwise
            // stores the supplied value. Names not matched here fall through to base.Xd. "URL" is
            // accepted as an alias of "APIURL".
            if (config.E("APIURL") || config.E("URL")) {
                if (config.S()) return this.apiUrl.M();
                else this.apiUrl.f(config.N());
            }
            else if (config.E("APIVersion") && config.S()) {
                return ("v2");
            }
            else if (config.E("ClientModifiedTime")) {
                if (config.S()) return this.clientModifiedTime.M();
                else this.clientModifiedTime.f(config.N());
            }
            else if (config.E("DownloadAuthToken")) {
                if (config.S()) return this.downloadAuthToken.M();
                else this.downloadAuthToken.f(config.N());
            }
            else if (config.E("DownloadURL")) {
                if (config.S()) return this.downloadUrl.M();
                else this.downloadUrl.f(config.N());
            }
            else if (config.E("FragmentSize")) {
                // Setting FragmentSize goes through Ac, so the 5242880..2147483647 range check
                // applies to config values too.
                if (config.S()) return this.AJ().ToString();
                else this.Ac(config.l());
            }
            else if (config.E("IfRevision")) {
                if (config.S()) return this.ifRevision.M();
                else this.ifRevision.f(config.N());
            }
            else if (config.E("ListWithMetadata")) {
                if (config.S()) return this.listWithMetadata ? "True" : "False";
                else this.listWithMetadata = config.b();
            }
            else if (config.E("MaxAppKeyResults")) {
                if (config.S()) return this.GetMaxAppKeyResults().ToString();
                else this.SetMaxAppKeyResults(config.l());
            }
            else if (config.E("MaxPartResults")) {
                if (config.S()) return this.GetMaxPartResults().ToString();
                else this.SetMaxPartResults(config.l());
            }
            else if (config.E("MaxResults")) {
                if (config.S()) return this.GetMaxResults().ToString();
                else this.SetMaxResults(config.l());
            }
            else if (config.E("ResumableUploadState")) {
                // Reads and writes the resumable upload state in the separator-joined format
                // handled by fr and CC.
                if (config.S()) return this.fr();
                else this.CC(config.N());
            }
            else if (config.E("SendMetadataOnCopy")) {
                if (config.S()) return this.sendMetadataOnCopy ? "True" : "False";
                else this.sendMetadataOnCopy = config.b();
            }
            else if (config.E("SimpleUploadLimit")) {
                if (config.S()) return this.fL().ToString();
                else this.Cv(config.W());
            }
            else {
                return base.Xd(config);
            }
            // Reached after a value has been stored; setters return an empty string.
            return "";
        }

        /*
        b2-api operations
        */

        public void Ce(string multipartfileid) {
            this.EnsureAuthorized();
            this.AX(multipartfileid, "MultipartFileId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_cancel_large_file", url);
            this.As("fileId", multipartfileid);
            this.E(url.M(), 1, "");
        }

        /// <summary>
        /// Appends a name/value pair to the metadata that is sent with the next upload, copy,
        /// start-large-file or bucket create/update. Entries are not de-duplicated, so adding the
        /// same name twice keeps both.
        /// </summary>
        public void M(string name, string value) {
            this.Au(name, "Name must be specified when calling this method.");
            var entry = new aaa();
            entry.C(name);
            entry.v(value);
            this.metadata.Add(entry);
        }

        public void K(string name, string value) {
            this.Y(this.queryParams, name, value, false);
        }

        /// <summary>
        /// Authorizes with the application key ID and key and stores the resulting API URL,
        /// download URL, account data and token. Both credentials must be non-empty.
        /// </summary>
        public void fC() {
            this.Au(this.applicationKeyId.M(), "The ApplicationKeyId property must be set before calling this method.");
            this.Au(this.applicationKey.M(), "The ApplicationKey property must be set before calling this method.");
            this.wS(0);
            base.wp(this.applicationKeyId.M());
            base.wF(this.applicationKey.M());
            // -1 makes AB's auth-error switch take the default branch, so a rejected key surfaces
            // as code 700 without clearing any stored token.
            this.authKind = -1;
            this.E("https://api.backblazeb2.com/b2api/v2/b2_authorize_account", 1, "");
            // ParseAuthorization throws if the response lacks apiUrl or downloadUrl, so the later
            // operations never run with an empty base URL.
            this.ParseAuthorization();
        }

        /// <summary>
        /// Finishes a large file by listing every uploaded part and sending b2_finish_large_file
        /// with their hashes in listing order.
        /// </summary>
        public void Ca(string multipartfileid) {
            this.EnsureAuthorized();
            this.AX(multipartfileid, "MultipartFileId must be specified when calling this method.", true);
            try {
                // qis stays true across the several requests below, so ce skips its per-request
                // wv() call. This method calls wv() once itself and Aq() once in finally.
                this.qis = true;
                this.wv();
                var allParts = new aet();
                // base.r is the part-number marker for the loop. It starts empty so the first page
                // starts at the beginning and clears allParts, and the loop ends when a page
                // reports no nextPartNumber.
                base.r.E();
                do {
                    this.ListParts(multipartfileid, 1000, false, allParts, base.r);
                } while (base.r.I() > 0);
                var url = new GFk();
                this.BuildApiUrl("b2_finish_large_file", url);
                base.b();
                this.qyb.UU();
                base.M("fileId", multipartfileid);
                this.qyb.D("partSha1Array");
                this.qyb.UJ();
                aak part = null;
                // Writes one entry per collected part into partSha1Array, in the same order the
                // listing returned them.
                for (var i = 0; i < allParts.Count; ++i) {
                    part = (aak)allParts[i];
                    this.qyb.N(part.u(), 2);
                }
                this.qyb.Ub();
                this.qyb.Uw();
                this.E(url.M(), 2, this.qyb.p());
            }
            finally {
                this.qis = false;
                this.Aq();
            }
        }

        /// <summary>
        /// Copies a file server-side with b2_copy_file and returns the new fileId. An empty
        /// destbucketid or Range (qik) value is passed to OV, which handles the omitted-value case.
        /// </summary>
        public String M(string srcfileid, string destbucketid, string destfilename) {
            this.EnsureAuthorized();
            this.AX(srcfileid, "SrcFileId must be specified when calling this method.", true);
            this.AX(destfilename, "DestFileName must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_copy_file", url);
            base.b();
            this.qyb.UU();
            base.M("sourceFileId", srcfileid);
            this.OV("destinationBucketId", destbucketid, 2);
            base.M("fileName", destfilename);
            this.OV("range", this.qik.M(), 2);
            // Replacement metadata is sent only when SendMetadataOnCopy is on and there is
            // something to send: a content type, a modified time or metadata entries. Otherwise
            // the source file's metadata is kept with COPY.
            if ((this.sendMetadataOnCopy) && ((this.contentType.I() > 0) || (this.clientModifiedTime.I() > 0) || (this.metadata.Count > 0))) {
                base.M("metadataDirective", "REPLACE");
                // "b2/x-auto" asks the service to detect the content type when none is set.
                base.M("contentType", ((this.contentType.I() > 0) ? this.contentType.M() : "b2/x-auto"));
                this.WriteMetadata("fileInfo", false);
            }
            else {
                base.M("metadataDirective", "COPY");
            }
            this.qyb.Uw();
            this.E(url.M(), 2, this.qyb.p());
            base.b("/json/fileId");
            return base.C();
        }

        /// <summary>
        /// Copies a source file, or the byte range in qik, into a numbered part of an unfinished
        /// large file through b2_copy_part.
        /// </summary>
        public void K(string srcfileid, string multipartfileid, int partnumber) {
            this.EnsureAuthorized();
            this.AX(srcfileid, "SrcFileId must be specified when calling this method.", true);
            this.AX(multipartfileid, "MultipartFileId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_copy_part", url);
            base.b();
            this.qyb.UU();
            base.M("sourceFileId", srcfileid);
            base.M("largeFileId", multipartfileid);
            this.E("partNumber", partnumber);
            this.OV("range", this.qik.M(), 2);
            this.qyb.Uw();
            this.E(url.M(), 2, this.qyb.p());
        }

        /// <summary>
        /// Creates an application key and returns "applicationKeyId\napplicationKey", a
        /// newline-joined pair the caller must split. capabilities is a comma-separated list that
        /// is turned into a JSON array.
        /// </summary>
        public String E(string keyname, string capabilities, string bucketid, string keynameprefix, long keyvaliddurationseconds) {
            this.EnsureAuthorized();
            this.Au(keyname, "KeyName must be specified when calling this method.");
            this.Au(capabilities, "Capabilities cannot be empty.");
            // A name prefix restriction is only valid together with a bucket restriction, so a
            // prefix without a bucket ID fails before any request is made.
            if ((this.E(bucketid) == 0) && (this.E(keynameprefix) > 0)) throw new GFF(202, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
            var url = new GFk();
            var capabilityList = new GFN();
            this.BuildApiUrl("b2_create_key", url);
            this.f(capabilities, ",", capabilityList);
            base.b();
            this.qyb.UU();
            base.M("accountId", this.account.M());
            this.OO("capabilities", capabilityList, 2);
            base.M("keyName", keyname);
            // Durations of 0 or below leave validDurationInSeconds out of the request.
            if (keyvaliddurationseconds > 0) {
                I("validDurationInSeconds", keyvaliddurationseconds);
            }
            this.OV("bucketId", bucketid, 2);
            this.OV("namePrefix", keynameprefix, 2);
            this.qyb.Uw();
            this.E(url.M(), 2, this.qyb.p());
            base.b("/json/applicationKeyId");
            base.r.f(base.C());
            base.r.N('\n');
            base.b("/json/applicationKey");
            base.r.M(base.C());
            return base.r.M();
        }

        public String E(string bucketname, string buckettype) {
            this.EnsureAuthorized();
            this.AX(bucketname, "BucketName must be specified when calling this method.", true);
            // An empty bucket type falls back to "allPrivate".
            if (this.E(buckettype) == 0) buckettype = "allPrivate";
            var url = new GFk();
            this.BuildApiUrl("b2_create_bucket", url);
            base.b();
            this.qyb.UU();
            base.M("accountId", this.account.M());
            base.M("bucketName", bucketname);
            base.M("bucketType", buckettype);
            // addmeta false means bucketInfo is written only when metadata entries exist;
            // clientModifiedTime never goes into bucketInfo.
            this.WriteMetadata("bucketInfo", false);
            this.qyb.Uw();
            this.E(url.M(), 2, this.qyb.p());
            base.b("/json/bucketId");
            return base.C();
        }

        /// <summary>
        /// Deletes an application key by its ID through b2_delete_key.
        /// </summary>
        public void CN(string keyid) {
            this.EnsureAuthorized();
            this.AX(keyid, "KeyId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_delete_key", url);
            this.As("applicationKeyId", keyid);
            this.E(url.M(), 1, "");
        }

        /// <summary>
        /// Deletes a bucket through b2_delete_bucket; the request carries the account ID from the
        /// last authorization.
        /// </summary>
        public void Cf(string bucketid) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_delete_bucket", url);
            this.As("accountId", this.account.M());
            this.As("bucketId", bucketid);
            this.E(url.M(), 1, "");
        }

        /// <summary>
        /// Deletes every version of a file name. It first collects all matching file IDs across
        /// listing pages, then issues one b2_delete_file_version per ID.
        /// </summary>
        public void I(string bucketid, string filename) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.AX(filename, "FileName must be specified when calling this method.", true);
            try {
                this.qis = true;
                this.wv();
                var fileIds = new GFN();
                var url = new GFk();
                this.CollectFileIds(bucketid, filename, fileIds);
                this.BuildApiUrl("b2_delete_file_version", url);
                // IDs are deleted from the last collected to the first. An empty result sends no
                // delete request at all.
                for (var i = fileIds.M() - 1; i >= 0; --i) {
                    this.As("fileName", filename);
                    this.As("fileId", fileIds.E(i));
                    this.E(url.M(), 1, "");
                }
            }
            finally {
                this.qis = false;
                this.Aq();
            }
        }

        /// <summary>
        /// b2_delete_file_version needs both the name and the ID, so the file's name is looked up
        /// with b2_get_file_info before the delete.
        /// </summary>
        public void Cy(string fileid) {
            this.EnsureAuthorized();
            this.AX(fileid, "FileId must be specified when calling this method.", true);
            try {
                this.qis = true;
                this.wv();
                var fileVersion = new aaG();
                var url = new GFk();
                this.GetFileInfo(fileid, fileVersion);
                this.BuildApiUrl("b2_delete_file_version", url);
                this.As("fileName", fileVersion.f());
                this.As("fileId", fileid);
                this.E(url.M(), 1, "");
            }
            finally {
                this.qis = false;
                this.Aq();
            }
        }

        /// <summary>
        /// Downloads by bucket and file name from the download URL. It accepts either a stored
        /// DownloadAuthToken with DownloadURL, or the main token from authorization.
        /// </summary>
        public void u(string bucketname, string filename) {
            // Without a main token: a DownloadAuthToken without DownloadURL is an error; a
            // DownloadURL without token needs credentials to authorize; neither set authorizes
            // normally. When both are set, no authorization happens and the download token is
            // used.
            if (this.authToken.I() == 0) {
                if ((this.downloadAuthToken.I() > 0) && (this.downloadUrl.I() == 0)) throw new GFF(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
                else if ((this.downloadAuthToken.I() == 0) && (this.downloadUrl.I() > 0)) {
                    if ((this.applicationKeyId.I() == 0) && (this.applicationKey.I() == 0)) throw new GFF(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
                    this.fC();
                }
                else if ((this.downloadAuthToken.I() == 0) && (this.downloadUrl.I() == 0)) {
                    this.fC();
                }
            }
            else if (this.downloadUrl.I() == 0) throw new GFF(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
            this.AX(bucketname, "BucketName must be specified when calling this method.", true);
            this.AX(filename, "FileName must be specified when calling this method.", true);
            var url = new GFk();
            // Builds downloadUrl + "/file/" + bucket + "/" + name. For example, bucket "b" and
            // file "x.txt" give ".../file/b/x.txt".
            url.f(this.downloadUrl.M());
            url.M("/file/");
            url.wA(bucketname);
            url.N('/');
            url.wA(filename);
            // authKind 1 makes an expired or bad download token surface from AB as 701 without
            // clearing the main token.
            if (this.downloadAuthToken.I() > 0) this.authKind = 1;
            this.Download(url.M(), ((this.downloadAuthToken.I() > 0) ? this.downloadAuthToken.M() : this.authToken.M()));
        }

        /// <summary>
        /// Downloads by file ID through b2_download_file_by_id on the API URL using the main
        /// authorization token.
        /// </summary>
        public void Cb(string fileid) {
            this.EnsureAuthorized();
            this.AX(fileid, "FileId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_download_file_by_id", url);
            this.As("fileId", fileid);
            this.Download(url.M(), this.authToken.M());
        }

        /// <summary>
        /// Fetches one bucket with b2_list_buckets filtered by bucketId. An empty buckets array is
        /// reported as a not_found error (600).
        /// </summary>
        public void CU(string bucketid) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_list_buckets", url);
            this.As("accountId", this.account.M());
            this.As("bucketId", bucketid);
            this.E(url.M(), 1, "");
            base.b("/json/buckets");
            if (this.G() == 0) throw new GFF(600, "Server Error [not_found]: Bucket not found.");
            // Both lists are replaced: buckets gets the single bucket, and metadata receives its
            // bucketInfo entries, which are also fired as events.
            this.metadata.Clear();
            this.buckets.Clear();
            this.ParseBuckets(true, true);
        }

        /// <summary>
        /// Asks for a download authorization token limited to one bucket and name prefix and
        /// returns it. The validity must be from 1 second to 604800 seconds (7 days); for example,
        /// 0 or 604801 fail before any request.
        /// </summary>
        public String E(string bucketid, string validprefix, int keyvaliddurationseconds) {
            this.EnsureAuthorized();
            this.Au(bucketid, "AllowedBucketId must be specified when calling this method.");
            this.Au(validprefix, "AllowedPrefix must be specified when calling this method.");
            if ((keyvaliddurationseconds < 1) || (keyvaliddurationseconds > 604800)) throw new GFF(202, "ValidityDuration must be a value in the range 1 to 604800, inclusive");
            var url = new GFk();
            this.BuildApiUrl("b2_get_download_authorization", url);
            this.As("bucketId", bucketid);
            this.As("fileNamePrefix", validprefix);
            this.AK("validDurationInSeconds", keyvaliddurationseconds);
            this.E(url.M(), 1, "");
            base.b("/json/authorizationToken");
            return base.C();
        }

        /// <summary>
        /// Fetches one file version's info and replaces files with just that entry. metadata is
        /// refilled from its fileInfo, and events fire for the file and for each metadata pair.
        /// </summary>
        public void Cl(string fileid) {
            this.EnsureAuthorized();
            this.AX(fileid, "FileId must be specified when calling this method.", true);
            var fileVersion = new aaG();
            this.GetFileInfo(fileid, fileVersion);
            this.files.Clear();
            this.files.Add(fileVersion);
            this.metadata.Clear();
            this.FireFileList(fileVersion.o(), fileVersion.f(), fileVersion.l(), fileVersion.Z(), fileVersion.Y(), fileVersion.v(), fileVersion.I(), fileVersion.C(), fileVersion.G());
            this.ParseMetadata("/json/fileInfo", fileVersion.l(), fileVersion.o(), this.metadata);
        }

        /// <summary>
        /// Hides a file name with b2_hide_file and returns the fileId of the hide marker the
        /// service creates.
        /// </summary>
        public String Q(string bucketid, string filename) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.AX(filename, "FileName must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_hide_file", url);
            this.As("bucketId", bucketid);
            this.As("fileName", filename);
            this.E(url.M(), 1, "");
            base.b("/json/fileId");
            return base.C();
        }

        /// <summary>
        /// Lists application keys one page at a time. appKeyMarker holds the next start ID between
        /// calls, and maxKeyCount is sent only when MaxAppKeyResults is not -1.
        /// </summary>
        public void fM() {
            this.EnsureAuthorized();
            var url = new GFk();
            this.BuildApiUrl("b2_list_keys", url);
            this.As("accountId", this.account.M());
            this.u((this.maxAppKeyResults != -1), "maxKeyCount", this.maxAppKeyResults);
            this.AE("startApplicationKeyId", this.appKeyMarker.M());
            this.E(url.M(), 1, "");
            // Keys accumulate across pages only when base.T is set and a continuation marker
            // exists. Otherwise the list is cleared before this page is added.
            if (!base.T || this.appKeyMarker.I() == 0) {
                this.appKeys.Clear();
            }
            this.ParseKeys();
            // A missing nextApplicationKeyId clears the marker, so the next call starts again from
            // the first key.
            if (!this.OX("/json/nextApplicationKeyId", true, this.appKeyMarker)) {
                this.appKeyMarker.E();
            }
        }

        /// <summary>
        /// Lists buckets for the account, passing account.H() as bucketId when it is non-empty.
        /// Bucket metadata is parsed only when ListWithMetadata is on, and it is reported by events
        /// but never stored in metadata.
        /// </summary>
        public void fg() {
            this.EnsureAuthorized();
            var url = new GFk();
            this.BuildApiUrl("b2_list_buckets", url);
            this.As("accountId", this.account.M());
            this.AE("bucketId", this.account.H());
            this.E(url.M(), 1, "");
            this.buckets.Clear();
            this.ParseBuckets(this.listWithMetadata, false);
        }

        /// <summary>
        /// Lists file names (type 0) in the bucket, continuing from fileMarker if the previous
        /// listing was also of names.
        /// </summary>
        public void CW(string bucketid) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.ListFiles(0, bucketid);
        }

        /// <summary>
        /// Lists all file versions (type 2), continuing from versionMarker if the previous listing
        /// was also of versions.
        /// </summary>
        public void Cg(string bucketid) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.ListFiles(2, bucketid);
        }

        /// <summary>
        /// Lists unfinished large files (type 1), continuing from fileMarker if the previous
        /// listing was of the same type.
        /// </summary>
        public void CO(string bucketid) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.ListFiles(1, bucketid);
        }

        /// <summary>
        /// Lists one page of a large file's parts into parts. partMarker carries the next part
        /// number between calls, and a FirePartList event fires for each part.
        /// </summary>
        public void Cd(string multipartfileid) {
            this.EnsureAuthorized();
            this.AX(multipartfileid, "MultipartFileId must be specified when calling this method.", true);
            this.ListParts(multipartfileid, this.maxPartResults, true, this.parts, this.partMarker);
        }

        /// <summary>
        /// Sends an arbitrary B2 API operation with the given method and JSON body and leaves the
        /// response body in fileData. Only the three method codes named in the error are accepted,
        /// and no authorization is triggered here.
        /// </summary>
        public void I(string method, string operation, string jsonbody) {
            var httpMethod = this.M(method, 1);
            if ((httpMethod != 1) && (httpMethod != 3) && (httpMethod != 2)) throw new GFF(202, "HttpMethod must be GET, HEAD, or POST.");
            this.Au(operation, "Operation must be specified when calling this method.");
            var url = new GFk();
            this.BuildApiUrl(operation, url);
            this.M(false, -1, false);
            this.l(url.M(), httpMethod, jsonbody, false);
            this.v(this.fileData, false);
            // When this.t() holds, the response is treated as an error and passed to AV.
            if (this.t()) {
                var response = new GFk();
                this.ss(response);
                this.AV(response);
            }
        }

        /// <summary>
        /// Starts a large file and returns its fileId, which later part uploads and the final
        /// b2_finish_large_file refer to. Content type and fileInfo (including clientModifiedTime)
        /// are set here, at start, for the whole file.
        /// </summary>
        public String v(string bucketid, string filename) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.AX(filename, "FileName must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_start_large_file", url);
            base.b();
            this.qyb.UU();
            base.M("bucketId", bucketid);
            base.M("fileName", filename);
            base.M("contentType", (this.contentType.I() > 0) ? this.contentType.M() : "b2/x-auto");
            this.WriteMetadata("fileInfo", false);
            this.qyb.Uw();
            this.E(url.M(), 2, this.qyb.p());
            base.b("/json/fileId");
            return base.C();
        }

        /// <summary>
        /// Updates a bucket's type and/or bucketInfo. When the type is empty and haveinfo is false,
        /// there is nothing to change, so the method returns before authorizing or sending
        /// anything.
        /// </summary>
        public void u(string bucketid, string buckettype, bool haveinfo) {
            if ((this.E(buckettype) == 0) && (!haveinfo)) return;
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            var url = new GFk();
            this.BuildApiUrl("b2_update_bucket", url);
            base.b();
            this.qyb.UU();
            base.M("accountId", this.account.M());
            base.M("bucketId", bucketid);
            this.OV("bucketType", buckettype, 2);
            if (haveinfo) {
                // addmeta true writes bucketInfo even when metadata is empty, so an empty object
                // is still sent when haveinfo was requested.
                this.WriteMetadata("bucketInfo", true);
            }
            // When IfRevision is set, it is sent as ifRevisionIs as a number.
            if (this.ifRevision.I() > 0) {
                I("ifRevisionIs", this.ifRevision.AX());
            }
            this.qyb.Uw();
            this.E(url.M(), 2, this.qyb.p());
        }

        /// <summary>
        /// Uploads fileData as a new file and returns its fileId. Content type, modified time and
        /// metadata are sent as X-Bz-* headers.
        /// </summary>
        public string f(string bucketid, string filename) {
            this.EnsureAuthorized();
            this.AX(bucketid, "BucketId must be specified when calling this method.", true);
            this.AX(filename, "FileName must be specified when calling this method.", true);
            // With SimpleUploadLimit set, the size computed from fileData decides the path. For
            // example, with the limit at 200000000 a 300000000-byte source goes to UploadLarge; a
            // 1000-byte one continues below.
            if (this.quu != -1) {
                this.wM();
                var size = this.PY(this.fileData);
                if (size > this.quu) {
                    return this.UploadLarge(bucketid, filename, size);
                }
            }
            try {
                this.qis = true;
                this.wv();
                var uploadUrl = new GFk();
                var uploadToken = new GFk();
                var encoded = new GFk();
                this.GetUploadUrl(bucketid, false, uploadUrl, uploadToken);
                // File name and metadata values are run through wA before being placed in the
                // X-Bz-File-Name and X-Bz-Info-* headers.
                encoded.wA(filename);
                this.AX("X-Bz-File-Name", encoded.M());
                base.Ux((this.contentType.I() > 0) ? this.contentType.M() : "b2/x-auto");
                base.AM("X-Bz-Info-src_last_modified_millis", this.clientModifiedTime.M());

                aaa entry = null;
                for (int i = 0; i < this.metadata.Count; ++i) {
                    entry = (aaa)this.metadata[i];
                    base.r.f("X-Bz-Info-");
                    base.r.M(entry.M());
                    encoded.E();
                    encoded.wA(entry.K());
                    this.AX(base.r.M(), encoded.M());
                }
                // authKind 2 makes an auth error on the upload surface as 702 from AB.
                this.authKind = 2;
                this.UploadData(uploadUrl.M(), uploadToken.M(), true);
            }
            finally {
                this.qis = false;
                this.Aq();
            }
            // The fileId is read from the upload response after finally has run, so it comes from
            // the last parsed response.
            base.b("/json/fileId");
            return base.C();
        }

        /// <summary>
        /// Uploads fileData as one explicitly numbered part of an unfinished large file. It gets a
        /// fresh part URL for each call, and uploadPartNumber is left unchanged.
        /// </summary>
        public void H(string multipartfileid, int partnumber) {
            this.EnsureAuthorized();
            this.AX(multipartfileid, "MultipartFileId must be specified when calling this method.", true);
            try {
                this.qis = true;
                this.wv();
                var uploadUrl = new GFk();
                var uploadToken = new GFk();
                this.GetUploadUrl(multipartfileid, true, uploadUrl, uploadToken);
                this.AA("X-Bz-Part-Number", partnumber);
                this.authKind = 2;
                // doupload false skips the temp-file step in UploadData, so the part is sent as
                // held in fileData.
                this.UploadData(uploadUrl.M(), uploadToken.M(), false);
            }
            finally {
                this.qis = false;
                this.Aq();
            }
        }

        /// <summary>
        /// Writes a named JSON object of metadata pairs. clientModifiedTime is added as
        /// src_last_modified_millis only for the "fileInfo" object.
        /// </summary>
        void WriteMetadata(string name, bool addmeta) {
            var addModifiedTime = (this.W("fileInfo", name) == 0) && (this.clientModifiedTime.I() > 0);
            // With no metadata, no modified time and addmeta false, nothing is written at all, not
            // even an empty object.
            if (!addmeta && this.metadata.Count == 0 && !addModifiedTime) return;
            this.qyb.D(name);
            this.qyb.UU();
            if (addModifiedTime) {
                base.M("src_last_modified_millis", this.clientModifiedTime.M());
            }

            aaa entry = null;
            for (int i = 0; i < this.metadata.Count; ++i) {
                entry = (aaa)this.metadata[i];
                base.M(entry.M(), entry.K());
            }
            this.qyb.Uw();
        }

        void EnsureAuthorized() {
            // Authorizes lazily: only when no main token is held. AB clears the token on a bad or
            // expired token error on a main-token request, so the next operation authorizes again.
            if (this.authToken.I() == 0) this.fC();
        }

        void BuildApiUrl(string operation, GFk url) {
            url.f(this.apiUrl.M());
            url.M("/b2api/");
            url.M("v2");
            url.N('/');
            url.M(operation);
        }

        void Download(string url, string authtoken) {
            // The Range header value is produced by PG into base.r and sent with the request.
            this.PG(base.r);
            base.AM("Range", base.r.M());
            try {
                this.PK(true);
                this.PN(true);
                base.wq(authtoken);
                this.l(url, 1, "", false);
            }
            finally {
                this.wE();
            }
            this.v(this.fileData, true);
        }

        /// <summary>
        /// Sends a request for the object at downloadUrl/file/name/value and reports success as
        /// true. A GFF from the request becomes false instead of propagating.
        /// </summary>
        new protected internal bool AM(string name, string value) {
            var url = new GFk();
            url.f(this.downloadUrl.M());
            url.M("/file/");
            url.wA(name);
            url.N('/');
            url.wA(value);

            try {
                E(url.M(), 3, "");
                return true;
            }
            catch (GFF) {
                return false;
            }
        }

        /// <summary>
        /// Produces the SHA-1 for X-Bz-Content-Sha1, from currentdata when given, otherwise from
        /// fileData or the file named by haveid, into hash.
        /// </summary>
        void ComputeSha1(string haveid, Gzw currentdata, GFk hash) {
            this.E("sha1", haveid, currentdata, this.fileData, false, false, hash);
        }

        /// <summary>
        /// Fetches one file version's details with b2_get_file_info and fills fileversion from the
        /// top-level JSON object.
        /// </summary>
        void GetFileInfo(string fileid, aaG fileversion) {
            var url = new GFk();
            this.BuildApiUrl("b2_get_file_info", url);
            this.As("fileId", fileid);
            this.E(url.M(), 1, "");
            this.ParseFile("/json", fileversion);
        }

        void ListFiles(int operationtype, string bucketid) {
            var url = new GFk();
            // A call continues the previous listing only when it is of the same type and a marker
            // is present. Otherwise it starts over from the first entry.
            var continuing = (this.lastListType == operationtype) && (((operationtype == 2) && (this.versionMarker.I() > 0)) || (this.fileMarker.I() > 0));
            // If the authorization carried a name prefix (account.t()) and no Prefix is set, the
            // listing is limited to it.
            if ((this.E(this.account.t()) > 0) && (this.prefix.I() == 0)) {
                this.prefix.f(this.account.t());
            }
            this.As("bucketId", bucketid);
            // The unfinished-large-files operation names the parameter namePrefix; the other two
            // use prefix.
            this.AE((operationtype == 1) ? "namePrefix" : "prefix", this.prefix.M());
            switch (operationtype) {
                case 0:
                    this.BuildApiUrl("b2_list_file_names", url);
                    this.AE("delimiter", this.delimiter.M());
                    this.u((this.maxResults != -1), "maxFileCount", this.maxResults);
                    if (continuing) {
                        this.As("startFileName", this.fileMarker.M());
                    }
                    break;
                case 1:
                    this.BuildApiUrl("b2_list_unfinished_large_files", url);
                    if (continuing) {
                        this.As("startFileId", this.fileMarker.M());
                    }
                    break;
                case 2:
                    this.BuildApiUrl("b2_list_file_versions", url);
                    this.AE("delimiter", this.delimiter.M());
                    this.u((this.maxResults != -1), "maxFileCount", this.maxResults);
                    if (continuing) {
                        var marker = new GFN();
                        // The version marker holds "fileName<sep>fileId", for example
                        // "a.txt<#[|]#>id9". The ID is sent only when both parts are present.
                        this.f(this.versionMarker.M(), "<#[|]#>", marker);
                        this.As("startFileName", marker.E(0));
                        this.Q(marker.M() == 2, "startFileId", marker.E(1));
                    }
                    break;
                default:
                    break;
            }
            this.E(url.M(), 1, "");
            // Results accumulate across calls only when base.T is set and this call continues the
            // same listing type. Otherwise the list holds just this page.
            if ((!base.T || this.lastListType != operationtype) || !continuing) {
                this.files.Clear();
            }
            this.ParseFiles();
            switch (operationtype) {
                case 0:
                    if (!this.OX("/json/nextFileName", true, this.fileMarker)) {
                        this.fileMarker.E();
                    }
                    break;
                case 1:
                    if (!this.OX("/json/nextFileId", true, this.fileMarker)) {
                        this.fileMarker.E();
                    }
                    break;
                case 2:
                    // For versions, the marker becomes nextFileName, plus the separator and
                    // nextFileId when the response has a non-null ID. No nextFileName clears the
                    // marker, ending the listing.
                    if (this.OX("/json/nextFileName", true, this.versionMarker)) {
                        if (this.M("/json/nextFileId") && !this.W()) {
                            this.versionMarker.M("<#[|]#>");
                            this.versionMarker.M(base.C());
                        }
                    }
                    else {
                        this.versionMarker.E();
                    }
                    break;
                default:
                    break;
            }
            // Recorded last, so a failed request leaves the previous type in place and a retry can
            // still continue.
            this.lastListType = operationtype;
        }

        /// <summary>
        /// Gathers the IDs of every version of one exact file name. It pages through
        /// b2_list_file_versions with the name as prefix, 10000 entries per page, until neither
        /// next marker is returned.
        /// </summary>
        void CollectFileIds(string bucketid, string filematchprefix, GFN fileids) {
            var url = new GFk();
            var nextFileName = new GFk();
            var nextFileId = new GFk();
            this.BuildApiUrl("b2_list_file_versions", url);
            bool more;
            do {
                this.As("bucketId", bucketid);
                this.AK("maxFileCount", 10000);
                this.As("prefix", filematchprefix);
                this.AE("startFileName", nextFileName.M());
                this.AE("startFileId", nextFileId.M());
                this.E(url.M(), 1, "");
                base.b("/json/files");
                var count = this.G();
                for (var i = 1; i <= count; ++i) {
                    this.Og("/json/files", i, "/fileName");
                    // The prefix query also returns longer names (such as "a.txt.bak" for
                    // "a.txt"), so entries for which W reports a difference from the requested
                    // name are skipped.
                    if (this.W(filematchprefix, base.C()) != 0) {
                        continue;
                    }
                    this.Og("/json/files", i, "/fileId");
                    fileids.t(base.C());
                }
                if (!this.OX("/json/nextFileName", true, nextFileName)) {
                    nextFileName.E();
                }
                if (!this.OX("/json/nextFileId", true, nextFileId)) {
                    nextFileId.E();
                }
                // Paging continues while either marker is non-empty; both come back empty on the
                // last page.
                more = (nextFileName.I() > 0) || (nextFileId.I() > 0);
            } while (more);
        }

        void ListParts(string multipartfileid, int maxresults, bool returnparts, aet outputparts, GFk nextpartnumber) {
            var url = new GFk();
            this.BuildApiUrl("b2_list_parts", url);
            this.As("fileId", multipartfileid);
            // startPartNumber is sent only when the marker holds a part number from an earlier
            // page.
            this.u(nextpartnumber.I() > 0, "startPartNumber", nextpartnumber.H());
            this.u((maxresults != -1), "maxPartCount", maxresults);
            this.E(url.M(), 1, "");
            // The output list is cleared on a first page (empty marker). For the public Cd listing
            // it is also cleared whenever base.T is not set, so each call then returns only its
            // own page.
            if ((returnparts && !base.T) || nextpartnumber.I() == 0) {
                outputparts.Clear();
            }
            this.ParseParts(returnparts, outputparts);
            // No nextPartNumber clears the marker. Callers that loop, such as Ca, use this as
            // their stop condition.
            if (!this.OX("/json/nextPartNumber", true, nextpartnumber)) {
                nextpartnumber.E();
            }
        }

        /// <summary>
        /// Reads the authorization response into the account object and the stored URLs and token.
        /// apiUrl and downloadUrl are required, and every other field is optional.
        /// </summary>
        void ParseAuthorization() {
            if (!this.v("/json/apiUrl", this.apiUrl) || !this.v("/json/downloadUrl", this.downloadUrl)) throw new GFF(600, "The server's response did not include the required information.");
            if (this.M("/json/accountId")) {
                this.account.N(base.C());
            }
            // The allowed bucket ID, bucket name and name prefix are copied only when present and
            // not JSON null, which is how unrestricted keys report them.
            if (this.M("/json/allowed/bucketId") && !this.W()) {
                this.account.E(base.C());
            }
            if (this.M("/json/allowed/bucketName") && !this.W()) {
                this.account.W(base.C());
            }
            if (this.M("/json/allowed/namePrefix") && !this.W()) {
                this.account.x(base.C());
            }
            if (this.M("/json/authorizationToken")) {
                this.account.l(base.C());
                this.authToken.f(base.C());
            }
            if (this.M("/json/allowed/capabilities")) {
                var capabilityList = new GFN();
                this.S(capabilityList);
                // The capability array is joined with commas into one string.
                this.v(capabilityList, ",", base.r);
                this.account.H(base.r.M());
            }
            if (this.M("/json/absoluteMinimumPartSize")) {
                this.account.K(base.p());
            }
            if (this.M("/json/recommendedPartSize")) {
                var partSize = base.p();
                this.account.j(partSize);
                // The fragment size and simple upload limit come from the recommended part size
                // only when FragmentSize is unset or the credentials changed. For example, a
                // recommended 100000000 gives FragmentSize 100000000 and SimpleUploadLimit
                // 200000000. Sizes above int.MaxValue are clamped for FragmentSize only.
                if ((this.qih == -1) || (this.credentialsChanged)) {
                    this.qih = ((partSize > 2147483647L) ? 2147483647 : ((int)partSize));
                    this.quu = 2 * partSize;
                    this.credentialsChanged = false;
                }
            }
        }

        /// <summary>
        /// Appends one entry per key in the response to appKeys and fires FireAppKeyList for each.
        /// The caller decides whether appKeys was cleared first.
        /// </summary>
        void ParseKeys() {
            var capabilityList = new GFN();
            base.b("/json/keys");
            var path = new GFk();
            var count = this.G();
            for (var i = 1; i <= count; ++i) {
                this.Q("/json/keys", i);
                path.f(base.D());
                var key = new aGz();
                if (base.f(path.M(), "/bucketId")) {
                    key.D(base.C());
                }
                if (base.f(path.M(), "/namePrefix")) {
                    key.b(base.C());
                }
                if (base.f(path.M(), "/capabilities")) {
                    this.S(capabilityList);
                    this.v(capabilityList, ",", base.r);
                    key.o(base.r.M());
                }
                if (base.f(path.M(), "/expirationTimestamp")) {
                    key.Q(base.p());
                }
                if (base.f(path.M(), "/applicationKeyId")) {
                    key.W(base.C());
                }
                if (base.f(path.M(), "/keyName")) {
                    key.v(base.C());
                }
                this.appKeys.Add(key);
                this.FireAppKeyList(key.I(), key.t(), key.b(), key.K(), key.Y(), key.D());
            }
        }

        /// <summary>
        /// Appends each returned bucket and fires FireBucketList for it. bucketInfo pairs are
        /// parsed only when includemetadata is set and the object is non-empty, and they are stored
        /// in metadata only when addmetadatafromrawformat is set.
        /// </summary>
        void ParseBuckets(bool includemetadata, bool addmetadatafromrawformat) {
            base.b("/json/buckets");
            var path = new GFk();
            var count = this.G();
            for (var i = 1; i <= count; ++i) {
                this.Q("/json/buckets", i);
                path.f(base.D());
                var bucket = new aat();
                if (base.f(path.M(), "/bucketId")) {
                    bucket.C(base.C());
                }
                if (base.f(path.M(), "/bucketType")) {
                    bucket.v(base.C());
                }
                if (base.f(path.M(), "/bucketName")) {
                    bucket.S(base.C());
                }
                if (base.f(path.M(), "/revision")) {
                    bucket.a(base.p());
                }
                this.buckets.Add(bucket);
                this.FireBucketList(bucket.t(), bucket.b(), bucket.W(), bucket.Q());
                if ((includemetadata) && (base.f(path.M(), "/bucketInfo")) && (this.G() > 0)) {
                    // Each bucket's own bucketInfo path is read here, so metadata pairs are tied
                    // to the right bucket.
                    path.f(base.D());
                    this.ParseMetadata(path.M(), bucket.t(), "", addmetadatafromrawformat ? this.metadata : null);
                }
            }
        }

        /// <summary>
        /// Appends each returned file version to files and fires FireFileList. With
        /// ListWithMetadata on, its fileInfo pairs are fired as metadata events but not stored.
        /// </summary>
        void ParseFiles() {
            base.b("/json/files");
            var path = new GFk();
            var count = this.G();
            for (var i = 1; i <= count; ++i) {
                this.Q("/json/files", i);
                path.f(base.D());
                var fileVersion = new aaG();
                this.ParseFile(path.M(), fileVersion);
                this.files.Add(fileVersion);
                this.FireFileList(fileVersion.o(), fileVersion.f(), fileVersion.l(), fileVersion.Z(), fileVersion.Y(), fileVersion.v(), fileVersion.I(), fileVersion.C(), fileVersion.G());
                if ((this.listWithMetadata) && (base.f(path.M(), "/fileInfo")) && (this.G() > 0)) {
                    path.f(base.D());
                    this.ParseMetadata(path.M(), fileVersion.l(), fileVersion.o(), null);
                }
            }
        }

        /// <summary>
        /// Fills a file version from the JSON object at singlefileprefix. Fields that are absent,
        /// or JSON null where checked, keep their default values.
        /// </summary>
        void ParseFile(string singlefileprefix, aaG fileversion) {
            if (base.f(singlefileprefix, "/bucketId")) {
                fileversion.M(base.C());
            }
            if (base.f(singlefileprefix, "/contentType") && !this.W()) {
                fileversion.K(base.C());
            }
            if (base.f(singlefileprefix, "/uploadTimestamp")) {
                fileversion.E(base.p());
            }
            if (base.f(singlefileprefix, "/fileId") && !this.W()) {
                fileversion.I(base.C());
            }
            if (base.f(singlefileprefix, "/action")) {
                fileversion.u(base.C());
            }
            if (base.f(singlefileprefix, "/contentMd5") && !this.W()) {
                fileversion.Q(base.C());
            }
            // The modified time comes from fileInfo's src_last_modified_millis, the same key that
            // uploads and WriteMetadata send.
            if (base.f(singlefileprefix, "/fileInfo/src_last_modified_millis") && !this.W()) {
                fileversion.v(base.p());
            }
            if (base.f(singlefileprefix, "/fileName")) {
                fileversion.f(base.C());
            }
            // A contentSha1 of "none", which the service gives when it has no whole-file hash, is
            // not stored.
            if (base.f(singlefileprefix, "/contentSha1") && (!this.W()) && ((((GFe)this).S("none", base.C())) != 0)) {
                fileversion.H(base.C());
            }
            if (base.f(singlefileprefix, "/contentLength")) {
                fileversion.AA(base.p());
            }
        }

        /// <summary>
        /// Walks the name/value pairs of one JSON object. Each pair is added to fileversionmetadata
        /// when a list is given, and fired as FireMetadataList only when E(bucketid) is positive.
        /// </summary>
        void ParseMetadata(string singlefileprefix, string bucketid, string responsefilename, aet fileversionmetadata) {
            var fireEvents = this.E(bucketid) > 0;
            base.b(singlefileprefix);
            var count = this.G();
            for (var i = 1; i <= count; ++i) {
                this.Q(singlefileprefix, i);
                if (fileversionmetadata != null) {
                    var entry = new aaa();
                    entry.C(this.N());
                    entry.v(base.C());
                    fileversionmetadata.Add(entry);
                }
                if (fireEvents) {
                    this.FireMetadataList(bucketid, responsefilename, this.N(), base.C());
                }
            }
        }

        /// <summary>
        /// Appends each part in the response to outputparts. FirePartList fires only for the public
        /// listing, not when Ca collects hashes.
        /// </summary>
        void ParseParts(bool firepartlist, aet outputparts) {
            base.b("/json/parts");
            var path = new GFk();
            var count = this.G();
            for (var i = 1; i <= count; ++i) {
                this.Q("/json/parts", i);
                path.f(base.D());
                var part = new aak();
                if (base.f(path.M(), "/uploadTimestamp")) {
                    part.j(base.p());
                }
                if (base.f(path.M(), "/contentMd5") && !this.W()) {
                    part.M(base.C());
                }
                if (base.f(path.M(), "/partNumber")) {
                    part.v(base.f());
                }
                if (base.f(path.M(), "/contentSha1")) {
                    part.r(base.C());
                }
                if (base.f(path.M(), "/contentLength")) {
                    part.j(base.p());
                }
                outputparts.Add(part);
                if (firepartlist) {
                    this.FirePartList(part.I(), part.E(), part.Q(), part.K(), part.u());
                }
            }
        }

        /// <summary>
        /// Gets an upload URL and its own token. Whole-file uploads ask per bucket, part uploads
        /// per large file ID, and both are stored into the caller's buffers.
        /// </summary>
        void GetUploadUrl(string identifier, bool isforpart, GFk uploadurl, GFk uploadauthtoken) {
            this.BuildApiUrl((isforpart ? "b2_get_upload_part_url" : "b2_get_upload_url"), uploadurl);
            this.As((isforpart ? "fileId" : "bucketId"), identifier);
            this.E(uploadurl.M(), 1, "");
            base.b("/json/uploadUrl");
            uploadurl.f(base.C());
            base.b("/json/authorizationToken");
            uploadauthtoken.f(base.C());
        }

        /// <summary>
        /// Uploads a source larger than SimpleUploadLimit as a large file and returns its ID. It
        /// resumes from resumeFileId, uploadPartNumber and qim when a state was restored, otherwise
        /// starts a new large file at part 1.
        /// </summary>
        string UploadLarge(string bucketid, string filename, long autoswitchoversize) {
            var tempFile = new GFk();
            var haveTempFile = false;
            try {
                this.qis = true;
                this.wv();
                var haveFileId = (this.resumeFileId.I() > 0);
                if (!haveFileId) {
                    this.resumeFileId.f(this.v(bucketid, filename));
                    this.uploadPartNumber = 1;
                }
                // qim counts bytes already sent. When it has reached the total (for example after
                // a restored state covering every part), only the finish step runs.
                if (this.qim < autoswitchoversize) {
                    if ((autoswitchoversize > 0) || (base.P != null)) {
                        if (this.Av()) {
                            this.Pj(tempFile);
                            this.N(tempFile.M(), true, this.fileData, base.P);
                            haveTempFile = true;
                            autoswitchoversize = this.Pu(tempFile.M());
                        }
                    }
                    // Reuses a part URL and token restored from state or kept from earlier
                    // fragments; a new pair is requested only when one of them is missing.
                    if ((this.uploadPartUrl.I() == 0) || (this.uploadPartAuthToken.I() == 0)) {
                        this.GetUploadUrl(this.resumeFileId.M(), true, this.uploadPartUrl, this.uploadPartAuthToken);
                    }
                    this.K(autoswitchoversize, this.fileData, tempFile.M());
                }
                // Finishing happens only after all parts are sent. The resume fields are cleared
                // only on success, so after a failure fr can still export the state for a later
                // retry.
                this.Ca(this.resumeFileId.M());
                // The file ID is copied into base.r before resumeFileId is cleared, because it is
                // the return value.
                base.r.f(this.resumeFileId.M());
                this.qim = 0;
                this.uploadPartNumber = 0;
                this.uploadPartUrl.E();
                this.uploadPartAuthToken.E();
                this.resumeFileId.E();
                return base.r.M();
            }
            finally {
                this.qis = false;
                // A temp file created for the source is removed whether the upload succeeds or
                // fails.
                if (haveTempFile) this.PQ(tempFile.M());
                this.Aq();
            }
        }

        /// <summary>
        /// Sends a whole-file upload or one part. The SHA-1 header is computed first, then the body
        /// is sent from memory or from the source.
        /// </summary>
        void UploadData(string getuploaddataurl, string uploadauthtoken, bool doupload) {
            this.wM();
            var tempFile = new GFk();
            var haveTempFile = false;
            var size = this.PY(this.fileData);

            if (doupload) {
                // For full uploads, when Av() holds and there is data or a base.P source, the
                // content is first copied to a temp file. size is then taken from that file.
                if (((size > 0) || (base.P != null)) && this.Av()) {
                    this.Pj(tempFile);
                    this.N(tempFile.M(), true, this.fileData, base.P);
                    haveTempFile = true;
                    size = this.Pu(tempFile.M());
                }
            }

            try {
                this.PZ(size);
                this.ComputeSha1(tempFile.M(), null, base.r);
                this.AX("X-Bz-Content-Sha1", base.r.M());
                base.wq(uploadauthtoken);
                // Po decides whether the body is posted from fileData's bytes or through the plain
                // request with an empty body.
                var inMemory = this.Po(tempFile.M());
                if (inMemory) {
                    this.ce(getuploaddataurl, 2, this.fileData.l(), this.fileData.o(), true);
                }
                else {
                    this.E(getuploaddataurl, 2, "");
                }
            }
            finally {
                this.wu();
                if (haveTempFile) this.PQ(tempFile.M());
            }
            
        }

        /// <summary>
        /// Uploads one fragment as the next part with its own SHA-1. On a 702 error (an expired
        /// part token or a busy service), it fetches a new part URL and token and retries the same
        /// part once. A second failure propagates.
        /// </summary>
        protected internal override void Oy(Gzw data, long offset) {
            var hash = new GFk();
            try {
                try {
                    this.ComputeSha1("", data, hash);
                    this.UploadPart(data, hash.M());
                }
                catch (GFF ex) {
                    if (702 == ex.C()) {
                        // retryingPart makes Aq keep the base request state while clearing only
                        // headers and query parameters before the retry.
                        this.retryingPart = true;
                        this.Aq();
                        this.GetUploadUrl(this.resumeFileId.M(), true, this.uploadPartUrl, this.uploadPartAuthToken);
                        // The part number was not incremented by the failed attempt, so the retry
                        // reuses the same number and hash.
                        this.UploadPart(data, hash.M());
                    }
                    else
                        throw;
                }
            }
            finally {
                this.retryingPart = false;
                this.Aq();
            }
        }

        /// <summary>
        /// Sends one part with the part token, the current part number and its SHA-1. Only after a
        /// successful send does it add the fragment length to qim and advance the part number.
        /// </summary>
        void UploadPart(Gzw data, string haveid) {
            // authKind 3 makes AB clear the part URL and token and raise 702 on an auth error,
            // which is what Oy's retry expects.
            this.authKind = 3;
            base.wq(this.uploadPartAuthToken.M());
            this.AA("X-Bz-Part-Number", this.uploadPartNumber);
            this.AX("X-Bz-Content-Sha1", haveid);
            this.ce(this.uploadPartUrl.M(), 2, data.l(), data.o(), true);
            this.qim += data.o();
            this.uploadPartNumber++;
        }

        /// <summary>
        /// Builds the final request URL: queryParams are passed to As, then any query already in
        /// url is split into pairs and passed to As, and finally every qir entry is appended as
        /// ?name=value&amp;....
        /// </summary>
        void BuildRequestUrl(string url, GFk requesturl) {
            requesturl.f(url);
            requesturl.Q();

            for (int i = 0; i < queryParams.Count; i++) {
                Gzo param = (Gzo)queryParams[i];
                As(param.b(), param.p());
            }
            var qMark = requesturl.wY('?');
            if (qMark > -1) {
                var pairs = new GFN();
                // The existing query string is removed from requesturl and re-added through the
                // loop below, so it is emitted once together with the other parameters.
                f(requesturl.wE(qMark + 1), "&", pairs);
                requesturl.E(0, qMark);
                var name = new GFk(); var value = new GFk(); var i = 0;
                while (i < pairs.M()) {
                    name.f(pairs.E(i));
                    var eq = name.wY('=');
                    // "a=b" gives a/b, "a=" and "a" give a with an empty value, and "=x" (empty
                    // name with a value) is skipped.
                    if ((eq >= 0) && ((eq < name.I() - 1))) {
                        if (eq == 0) {
                            i += 1;
                            continue;
                        }
                        value.f(name.wE(eq + 1));
                        name.E(0, eq);
                    }
                    else {
                        value.E();
                        if (eq > 0) name.E(0, eq);
                    }
                    this.As(name.M(), value.M());
                    i += 1;
                }
            }

            for (int i = 0; i < qir.Count; ++i) {
                var currentParam = (Gzo)qir[i];

                requesturl.N((i > 0) ? '&' : '?');
                requesturl.wA(currentParam.b());
                requesturl.N('=');
                requesturl.wA(currentParam.p());
            }
        }

        /// <summary>
        /// Parses OtherHeaders, split on CRLF, into qiq. "Name: value" starts a header. A line
        /// without a colon is appended to the previous header's value after a space, and such a
        /// line is ignored when no header has been seen yet.
        /// </summary>
        new protected internal void fQ() {
            var line = new GFk();
            var reader = new Gzx();
            var header = default(Gzy);
            reader.E(this.otherHeaders.M(), "\r\n");
            reader.C(true);
            while (reader.a()) {
                line.f(reader.v());
                var colon = line.wY(':');
                if (colon >= 0) {
                    header = new Gzy();
                    header.r(line.M(), colon);
                    // The value starts after the colon and is trimmed by u(). For example, "X-A:
                    // 1" gives value "1".
                    line.wg(colon + 1);
                    line.u();
                    header.t(line.M());
                    base.qiq.Add(header);
                    
                }
                else if (header != null) {
                    line.u();
                    header.Q(" ");
                    header.Q(line.M());
                }
            }
        }

        /// <summary>
        /// Joins every header in qiq as "name: value\r\n" and passes the whole block to base.wM in
        /// one call.
        /// </summary>
        void ApplyOtherHeaders() {
            var headers = new GFk();
            var header = default(Gzo);
            for (int i = 0; i < base.qiq.Count; i++) {
                header = (Gzo)base.qiq[i];
                headers.M(header.b());
                headers.M(": ");
                headers.M(header.p());
                headers.M("\r\n");
            }
            base.wM(headers.M());
        }

        /// <summary>
        /// Issues one request: it sets the main token when authKind is 0, builds the URL and
        /// headers, then sends postdata. A negative postdatalen means the whole array.
        /// </summary>
        protected internal override void ce(string url, int xmlmethod, byte[] postdata, int postdatalen, bool doupload) {
            if (postdatalen < 0) postdatalen = postdata.Length;
            var requestUrl = new GFk();
            try {
                // Only main-token requests set the token here. The other auth kinds set their own
                // token through wq before calling.
                if (this.authKind == 0) {
                    this.wq(this.authToken.M());
                }
                BuildRequestUrl(url, requestUrl);
                this.fQ();
                this.ApplyOtherHeaders();
                Ut(requestUrl.M());
                W(postdata, 0, postdatalen);
                H(xmlmethod, doupload);
            }
            finally {
                // When qis is set, an outer operation is running several requests and calls wv()
                // itself, so the per-request call is skipped.
                if (!this.qis) this.wv();
                this.wQ();
                this.Aq();
            }
        }

        /// <summary>
        /// Clears per-request state after each request. authKind goes back to 0, and credentials,
        /// token, content type and headers are blanked so they do not carry into the next request.
        /// </summary>
        protected internal override void Aq() {
            this.authKind = 0;
            if (this.retryingPart) {
                // During a part retry only headers and query parameters are cleared and base.Aq is
                // skipped, so the retry in Oy still has the base request state.
                base.qiq.Clear(); this.queryParams.Clear();
                
            }
            else base.Aq();
            base.wp("");
            base.wF("");
            base.wq("");
            base.Ux("");
            base.wM("");
            base.ws("");
        }

        /// <summary>
        /// Turns an error body into a GFF. The message is "Server Error [code]: message", or a
        /// fixed text when the body cannot be parsed, and the exception code depends on the error
        /// and on authKind.
        /// </summary>
        protected internal override void AB(GFk xmlresponse) {
            var message = new GFk();
            base.I();
            try {
                this.qyc.E(xmlresponse.M());
                this.qyc.Un();
                this.qyc.G("/json/code");
                message.I("Server Error [%s]", new object[] {
                    base.C()
                });
                if (this.M("/json/message") && !this.W()) {
                    message.Y(": %s", new object[] {
                        base.C()
                    });
                }
            }
            catch (System.Exception) {
                message.f("Unable to parse the response error from the received data.");
            }
            // Token errors become 700 for the main token, which is also cleared so the next call
            // reauthorizes. They become 701 for a DownloadAuthToken and 702 for upload tokens; for
            // part tokens the stored part URL and token are cleared first.
            if (message.wh("bad_auth_token") || message.wh("expired_auth_token")) {
                var code = 700;
                switch (this.authKind) {
                    case 0:
                        this.authToken.E();
                        break;
                    case 1:
                        code = 701;
                        break;
                    case 3:
                        this.uploadPartAuthToken.E();
                        this.uploadPartUrl.E();
                        code = 702;
                        break;
                    case 2:
                        code = 702;
                        break;
                    default:
                        break;
                }
                throw new GFF(code, message.M());
            }
            // A busy service_unavailable response also maps to 702, so Oy retries the part with a
            // fresh upload URL.
            if (message.wh("service_unavailable") && message.wh("busy")) {
                throw new GFF(702, message.M());
            }
            // Permission or unsupported-operation errors use 603; everything else is a generic
            // 600.
            if (message.wh("unauthorized") || message.wh("unsupported")) {
                throw new GFF(603, message.M());
            }
            throw new GFF(600, message.M());
        }

        /// <summary>
        /// Each Fire* method forwards to the listener and is skipped when the owner does not
        /// implement apj.
        /// </summary>
        public void FireAppKeyList(string keyid, string googleserviceid, string capabilities, string validprefix, string expirationtimestamp, long validdurationinseconds) {
            if (this.listener != null) {
                this.listener.FireAppKeyList(keyid, googleserviceid, capabilities, validprefix, expirationtimestamp, validdurationinseconds);
            }
        }

        public void FireBucketList(string bucketid, string buckettype, string bucketname, long revision) {
            if (this.listener != null) {
                this.listener.FireBucketList(bucketid, buckettype, bucketname, revision);
            }
        }

        public void FireFileList(string fileid, string filename, string action, long size, string date, long uploadtimestamp, long totalbytecount, string multipartparts, string filehash) {
            if (this.listener != null) {
                this.listener.FireFileList(fileid, filename, action, size, date, uploadtimestamp, totalbytecount, multipartparts, filehash);
            }
        }

        /// <summary>
        /// Overrides the base fragment event so fragment progress also reaches the owner's
        /// listener.
        /// </summary>
        public override void FireFragmentComplete(int fragmentnumber, int percentdone, bool[] chunks) {
            if (this.listener != null) {
                this.listener.FireFragmentComplete(fragmentnumber, percentdone, chunks);
            }
        }

        public void FireMetadataList(string bucketid, string filename, string metadatakey, string metadatavalue) {
            if (this.listener != null) {
                this.listener.FireMetadataList(bucketid, filename, metadatakey, metadatavalue);
            }
        }

        /// <summary>
        /// Called only from ParseParts for the public part listing, one call per part.
        /// </summary>
        public void FirePartList(int partnumber, string sha1, long uploadtimestamp, long contentlength, string contentmd5) {
            if (this.listener != null) {
                this.listener.FirePartList(partnumber, sha1, uploadtimestamp, contentlength, contentmd5);
            }
        }
    }
}
