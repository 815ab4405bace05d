/*
 * Client for the Azure Blob Storage REST interface, covering containers, block, page and append
 * blobs, leases, snapshots, copies, access policies and shared access signatures. Each public
 * operation checks its arguments and builds a URL with BuildUrl. It passes header and query
 * values, then hands the URL and a method code to k. The sm override is the shared send path: it
 * merges query parameters, adds headers, sets the authorization value and clears per-request
 * state. Responses are parsed into the blobs, blocks, containers, pageRanges, prefixes and
 * metadata collections, and each entry is forwarded as an event to an owner that implements YdU.
 * Reset restores every option and runs on construction and in to().
 */
namespace cs220J
{
    using System;
    
    /// <summary>
    /// Most operations read their inputs from fields rather than parameters, so callers set values
    /// such as the container, lease id, IfMatch and snapshot before calling a method; these values
    /// stay in place between calls until changed or until Reset.
    /// </summary>
    internal class YEm : Xzz, YdU, YEK, XUY {
        /// <summary>
        /// Stays -1 until FT reads x-ms-blob-committed-block-count, and Fh reports it only as a
        /// read-only "AppendedBlockCount" value.
        /// </summary>
        private long appendedBlockCount = -1;
        
        /// <summary>
        /// When true, PutBlock records each id it sends as an uncommitted (type 1) entry in blocks,
        /// so a later O commit includes it without the caller adding it by hand.
        /// </summary>
        private bool autoAddBlocks = true;
        
        /// <summary>
        /// Decides whether block ids are transformed (bb when sent, Xf when parsed, V when written
        /// into the block list body) or used exactly as given; PutBlock, ParseBlocks and O must all
        /// see the same setting for ids to round-trip.
        /// </summary>
        private bool encodeBlockIds = true;
        
        private bool includeSnapshots = false;
        
        private bool includeSoftDeleted = false;
        
        private bool includeUncommittedBlobs = false;
        
        /// <summary>
        /// Holds the break period from the most recent lease call with action 4; every other lease
        /// action sets it back to -1.
        /// </summary>
        private int leaseBreakPeriod = -1;
        
        private bool listWithMetadata = false;
        
        /// <summary>
        /// -1 means no maxresults parameter; Gl and GT send it only when it is above 0, and
        /// SetMaxResults limits other values to 1..5000.
        /// </summary>
        private int maxResults = -1;
        
        private bool sendMetadata = false;
        
        private bool sendMetadataOnCopy = false;
        
        private bool sendMetadataOnPutBlockList = false;
        
        private bool sendMetadataOnSnapshot = false;
        
        /// <summary>
        /// Block-blob uploads larger than this many bytes go through UploadInBlocks, while smaller
        /// ones go out in one request; -1 turns the switch off.
        /// </summary>
        private long simpleUploadLimit = 268435456;
        
        /// <summary>
        /// When true, Gl keeps BlobPrefix names in prefixes and keeps them across pages; when
        /// false, prefixes are only raised as events and the list is cleared on each call.
        /// </summary>
        private bool storePrefixList = false;
        
        /// <summary>
        /// Chooses https or http in BuildUrl; W overrides it briefly so a copy source URL is always
        /// https.
        /// </summary>
        private bool useSSL = true;
        
        /// <summary>
        /// Filled by Gk from the container ACL response and written back as XML by FO, so edits
        /// between the two calls change the uploaded policies.
        /// </summary>
        private YtB accessPolicies = new YtB();
        
        /// <summary>
        /// Gl fills this list, and FT replaces it with one entry; Fh's indexed Blob* settings and
        /// FindBlob read from it.
        /// </summary>
        private YtB blobs = new YtB();
        
        /// <summary>
        /// Holds block ids with their list type (0, 1 or 2); ParseBlockList, X, PutBlock and
        /// ParseBlockListString write to it, and O serializes it as the block list body.
        /// </summary>
        private YtB blocks = new YtB();
        
        private YtB containers = new YtB();
        
        /// <summary>
        /// Metadata used both ways: AddMetadataHeaders sends it as x-ms-meta-* headers, and FT and
        /// Gh replace it with the metadata read from a response.
        /// </summary>
        private YtB metadata = new YtB();
        
        private YtB pageRanges = new YtB();
        
        /// <summary>
        /// Caller-added query parameters; AddQueryParams merges them into every request, and W also
        /// uses them for a shared access signature (an "si" entry relaxes its checks).
        /// </summary>
        private YtB queryParams = new YtB();
        
        private XOs accessKey = new XOs();
        
        private XOs account = new XOs();
        
        private XOs apiVersion = new XOs();
        
        private Xqq inputData = new Xqq();
        
        private XOs delimiter = new XOs();
        
        private XOs blobMarker = new XOs();
        
        /// <summary>
        /// Separator used by ParseBlockListString to split a block list string; it defaults to a
        /// comma.
        /// </summary>
        private XOs blockListSeparator = new XOs();
        
        private XOs container = new XOs();
        
        private XOs containerMarker = new XOs();
        
        private XOs copyId = new XOs();
        
        private XOs copyProgress = new XOs();
        
        private XOs copySourceUrl = new XOs();
        
        private XOs copyStatus = new XOs();
        
        private XOs copyStatusDesc = new XOs();
        
        private XOs endpoint = new XOs();
        
        private XOs ifMatch = new XOs();
        
        private XOs leaseId = new XOs();
        
        private XOs dateFormat = new XOs();
        
        private XOs prefix = new XOs();
        
        /// <summary>
        /// Prefix names from BlobPrefix entries, read by index through Fh's "Prefix" and counted by
        /// "PrefixCount".
        /// </summary>
        private XOK prefixes = new XOK();
        
        private XOs previousSnapshot = new XOs();
        
        private XOs sharedAccessSignature = new XOs();
        
        private XOs snapshot = new XOs();
        
        private XOs authorization = new XOs();
        
        /// <summary>
        /// Extra request headers as CRLF-separated "Name: value" lines; AddRequestHeaders parses
        /// them, and O clears them for the duration of its probe request.
        /// </summary>
        private XOs otherHeaders = new XOs();
        
        /// <summary>
        /// Signing helper given the account and key; it produces the request signature in
        /// SetAuthorization and the sig value in W, and its r() text is reported as
        /// LastStringToSign.
        /// </summary>
        private YXt signer;
        
        /// <summary>
        /// Alternative source of authorization: when its X() value is non-empty, SetAuthorization
        /// sends it in place of a computed signature. Fh also passes it any setting it claims.
        /// </summary>
        private YYz authorizer;
        
        /// <summary>
        /// The owner, only when it implements YdU; while null, every Fire* method does nothing.
        /// </summary>
        private YdU events = null;
        
        /// <summary>
        /// Name of the blob being uploaded in chunks; UploadInBlocks sets it so og knows where each
        /// block goes, and clears it in its finally.
        /// </summary>
        private XOs uploadBlob = new XOs();
        
        /// <summary>
        /// signer and authorizer are created before Reset runs, because Reset calls authorizer.f
        /// and would otherwise find no authorizer.
        /// </summary>
        public YEm(object owner, object runtime) : 
                base(owner, runtime) {
            if ((owner is YdU)) {
                this.events = ((YdU)(owner));
            }
            this.signer = new YXt(runtime);
            this.authorizer = new YYz(null, runtime, this);
            this.authorizer.f("", "", "");
            this.Reset();
        }
        
        /// <summary>
        /// Restores every option to the same values as the field initializers, including values no
        /// field initializer covers, such as base.y, qca, apiVersion, blockListSeparator and the
        /// endpoint suffix. It also clears the lease id, container, credentials and all result
        /// collections; events, signer and authorizer objects are kept.
        /// </summary>
        private void Reset() {
            this.appendedBlockCount = -1;
            this.autoAddBlocks = true;
            this.encodeBlockIds = true;
            base.y = 104857600;
            this.includeSnapshots = false;
            this.includeSoftDeleted = false;
            this.includeUncommittedBlobs = false;
            this.leaseBreakPeriod = -1;
            this.listWithMetadata = false;
            this.maxResults = -1;
            this.prefixes.W();
            this.qca = true;
            this.sendMetadata = false;
            this.sendMetadataOnCopy = false;
            this.sendMetadataOnPutBlockList = false;
            this.sendMetadataOnSnapshot = false;
            this.simpleUploadLimit = 268435456;
            this.storePrefixList = false;
            this.useSSL = true;
            this.accessKey.d();
            this.accessPolicies.Clear();
            this.account.d();
            // This default version string is sent as x-ms-version on every request and as the sv
            // parameter of shared access signatures.
            this.apiVersion.p("2019-12-12");
            this.blobs.Clear();
            this.inputData.O();
            this.delimiter.d();
            this.blobMarker.d();
            this.blocks.Clear();
            this.blockListSeparator.p(",");
            this.container.d();
            this.containers.Clear();
            this.containerMarker.d();
            this.copyId.d();
            this.copyProgress.d();
            this.copySourceUrl.d();
            this.copyStatus.d();
            this.copyStatusDesc.d();
            this.dateFormat.d();
            // The endpoint suffix follows account + ".blob" in BuildUrl, so the default yields
            // account.blob.core.windows.net.
            this.endpoint.p(".core.windows.net");
            this.ifMatch.d();
            this.leaseId.d();
            this.metadata.Clear();
            this.uploadBlob.d();
            this.prefix.d();
            this.previousSnapshot.d();
            this.pageRanges.Clear();
            this.queryParams.Clear();
            this.sharedAccessSignature.d();
            this.snapshot.d();
            this.authorization.d();
            this.otherHeaders.d();
            this.authorizer.f("", "", "");
        }
        
        public string V() {
            return this.accessKey.f();
        }
        
        public void M(string value) {
            this.accessKey.p(value);
        }
        
        public YtB f() {
            return this.accessPolicies;
        }
        
        public string d() {
            return this.account.f();
        }
        
        public void l(string value) {
            this.account.p(value);
        }
        
        public string j() {
            return this.apiVersion.f();
        }
        
        public void S(string value) {
            this.apiVersion.p(value);
        }
        
        public string O() {
            return this.authorization.f();
        }
        
        public void n(string value) {
            this.authorization.p(value);
        }
        
        public YtB Q() {
            return this.blobs;
        }
        
        public byte[] S() {
            return this.inputData.M();
        }
        
        public void b(byte[] value) {
            this.inputData.U(value);
        }
        
        public string U() {
            return this.delimiter.f();
        }
        
        public void U(string value) {
            this.delimiter.p(value);
        }
        
        public string k() {
            return this.blobMarker.f();
        }
        
        public void d(string value) {
            this.blobMarker.p(value);
        }
        
        public YtB l() {
            return this.blocks;
        }
        
        public string T() {
            return this.container.f();
        }
        
        /// <summary>
        /// Unlike the other setters, the stored container name is passed through d("/", "") and H()
        /// after assignment, so it can differ from the argument; BuildUrl adds the '/' separators
        /// around it itself.
        /// </summary>
        public void p(string value) {
            this.container.p(value);
            this.container.d("/", "");
            this.container.H();
        }
        
        public YtB p() {
            return this.containers;
        }
        
        public string M() {
            return this.containerMarker.f();
        }
        
        public void T(string value) {
            this.containerMarker.p(value);
        }
        
        public string GB() {
            return this.endpoint.f();
        }
        
        /// <summary>
        /// After p(), an empty value falls back to the default suffix so BuildUrl never builds a
        /// host without one. Otherwise a value ending in "/" loses that last character, so "x.net/"
        /// is stored as "x.net" and does not double the '/' BuildUrl appends.
        /// </summary>
        public void j(string value) {
            this.endpoint.p(value);
            this.endpoint.p();
            if ((this.endpoint.V() == 0)) {
                this.endpoint.p(".core.windows.net");
            }
            else {
                if (this.endpoint.bh("/")) {
                    this.endpoint.e(0, (this.endpoint.V() - 1));
                }
            }
        }
        
        public string GG() {
            return this.leaseId.f();
        }
        
        public void O(string value) {
            this.leaseId.p(value);
        }
        
        private int GetMaxResults() {
            return this.maxResults;
        }
        
        /// <summary>
        /// Accepts -1 (not sent) or 1..5000; for example 0 and 5001 both throw error 202, while 250
        /// is stored.
        /// </summary>
        private void SetMaxResults(int value) {
            if ((((value == -1) 
                        == false) 
                        && ((value < 1) || (value > 5000)))) {
                throw new XOr(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
            }
            this.maxResults = value;
        }
        
        public YtB Gf() {
            return this.metadata;
        }
        
        public string Gd() {
            return this.otherHeaders.f();
        }
        
        public void r(string value) {
            this.otherHeaders.p(value);
        }
        
        public YtB Gx() {
            return this.pageRanges;
        }
        
        public string GI() {
            return this.prefix.f();
        }
        
        public void X(string value) {
            this.prefix.p(value);
        }
        
        public YtB Gj() {
            return this.queryParams;
        }
        
        public string GO() {
            return this.R.f();
        }
        
        public void FM(string value) {
            this.R.p(value);
        }
        
        public string GC() {
            return this.sharedAccessSignature.f();
        }
        
        public long Gw() {
            return this.simpleUploadLimit;
        }
        
        /// <summary>
        /// Accepts -1 through 5368709120, the 5 GB cap V also enforces for single uploads; -2 or
        /// 5368709121 throw error 202 and leave the old limit in place.
        /// </summary>
        public void Fl(long value) {
            if ((((value < -1) 
                        || (value > 5368709120)) 
                        == false)) {
                this.simpleUploadLimit = value;
                return;
            }
            throw new XOr(202, "Invalid SimpleUploadLimit value.");
        }
        
        public string GQ() {
            return this.snapshot.f();
        }
        
        public void FS(string value) {
            this.snapshot.p(value);
        }
        
        public bool GA() {
            return this.storePrefixList;
        }
        
        public void Fn(bool value) {
            this.storePrefixList = value;
        }
        
        public bool GS() {
            return this.useSSL;
        }
        
        public void Fb(bool value) {
            this.useSSL = value;
        }
        
        /// <summary>
        /// Passes through the authorizer's V() result without caching it here.
        /// </summary>
        public Ypm GU() {
            return this.authorizer.V();
        }
        
        /// <summary>
        /// The base reset runs first, then this class's defaults, so options reset by both end with
        /// the values Reset sets.
        /// </summary>
        public override void to() {
            base.to();
            this.Reset();
        }
        
        /// <summary>
        /// String get/set access to named settings. config.d(name) picks the setting and config.U()
        /// marks a get, which returns the value; a set returns "". Names tested as d &amp;&amp; U
        /// are read-only: a set request on them matches nothing here and falls through to the
        /// authorizer or base.Fh. Setters route through the same validating methods used elsewhere,
        /// such as SetMaxResults and Fl.
        /// </summary>
        protected internal override string Fh(XOi config) {
            if (config.d("APIVersion")) {
                if (config.U()) {
                    return this.j();
                }
                this.S(config.f());
                return "";
            }
            if ((config.d("AppendedBlockCount") && config.U())) {
                return this.appendedBlockCount.ToString();
            }
            if (config.d("AutoAddBlocks")) {
                if (config.U()) {
                    return (this.autoAddBlocks ? "True" : "False");
                }
                this.autoAddBlocks = config.e();
                return "";
            }
            // Indexed per-blob values take the index from config.Q() and check it against the
            // current blobs list; for example, with 3 listed blobs, index 3 or -1 throws error
            // 605.
            if ((config.d("BlobAccessTier") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return ((YEF)(this.blobs[index])).Ny();
            }
            if ((config.d("BlobAccessTierChanged") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return ((YEF)(this.blobs[index])).NZ();
            }
            if ((config.d("BlobAccessTierInferred") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return (((YEF)(this.blobs[index])).Jq() ? "True" : "False");
            }
            if ((config.d("BlobArchiveStatus") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return ((YEF)(this.blobs[index])).Js();
            }
            // Unlike the read-only blob values, cache control and content language can be set per
            // listed blob. A set changes only the local entry; Fr later sends those entry values
            // to the service.
            if (config.d("BlobCacheControl")) {
                YEF blob;
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                blob = ((YEF)(this.blobs[index]));
                if (config.U()) {
                    return blob.Jo();
                }
                blob.d(config.f());
                return "";
            }
            if (config.d("BlobContentLanguage")) {
                YEF blob;
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                blob = ((YEF)(this.blobs[index]));
                if (config.U()) {
                    return blob.JF();
                }
                blob.j(config.f());
                return "";
            }
            if ((config.d("BlobRetentionDaysLeft") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return ((YEF)(this.blobs[index])).JR().ToString();
            }
            if ((config.d("BlobSoftDeleteTime") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.blobs.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return ((YEF)(this.blobs[index])).Jh();
            }
            if (config.d("BlockListStringSeparator")) {
                if (config.U()) {
                    return this.blockListSeparator.f();
                }
                this.blockListSeparator.p(config.f());
                return "";
            }
            if ((config.d("CopyId") && config.U())) {
                return this.copyId.f();
            }
            if ((config.d("CopyProgress") && config.U())) {
                return this.copyProgress.f();
            }
            if ((config.d("CopyStatus") && config.U())) {
                return this.copyStatus.f();
            }
            if (config.d("CopySourceURL")) {
                if (config.U()) {
                    return this.copySourceUrl.f();
                }
                this.copySourceUrl.p(config.f());
                return "";
            }
            if ((config.d("CopyStatusDesc") && config.U())) {
                return this.copyStatusDesc.f();
            }
            if (config.d("EncodeBlockIds")) {
                if (config.U()) {
                    return (this.encodeBlockIds ? "True" : "False");
                }
                this.encodeBlockIds = config.e();
                return "";
            }
            if (config.d("Endpoint")) {
                if (config.U()) {
                    return this.GB();
                }
                this.j(config.f());
                return "";
            }
            if (config.d("IfMatch")) {
                if (config.U()) {
                    return this.ifMatch.f();
                }
                this.ifMatch.p(config.f());
                return "";
            }
            if (config.d("IncludeSnapshots")) {
                if (config.U()) {
                    return (this.includeSnapshots ? "True" : "False");
                }
                this.includeSnapshots = config.e();
                return "";
            }
            if (config.d("IncludeSoftDeleted")) {
                if (config.U()) {
                    return (this.includeSoftDeleted ? "True" : "False");
                }
                this.includeSoftDeleted = config.e();
                return "";
            }
            if (config.d("IncludeUncommittedBlobs")) {
                if (config.U()) {
                    return (this.includeUncommittedBlobs ? "True" : "False");
                }
                this.includeUncommittedBlobs = config.e();
                return "";
            }
            // Exposes the signer's last string to sign, which helps compare a rejected signature
            // with what the service expected.
            if ((config.d("LastStringToSign") && config.U())) {
                return this.signer.r();
            }
            if ((config.d("LeaseBreakPeriod") && config.U())) {
                return this.leaseBreakPeriod.ToString();
            }
            if (config.d("ListWithMetadata")) {
                if (config.U()) {
                    return (this.listWithMetadata ? "True" : "False");
                }
                this.listWithMetadata = config.e();
                return "";
            }
            if (config.d("MaxResults")) {
                if (config.U()) {
                    return this.GetMaxResults().ToString();
                }
                this.SetMaxResults(config.n());
                return "";
            }
            if ((config.d("PageRangeCleared") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.pageRanges.Count))) {
                    throw new XOr(605, "Invalid index.");
                }
                return (((YXd)(this.pageRanges[index])).W() ? "True" : "False");
            }
            // Prefix entries are bounded by prefixes.b() rather than blobs.Count, since prefixes
            // are kept in their own list.
            if ((config.d("Prefix") && config.U())) {
                int index;
                index = config.Q();
                if (((index < 0) 
                            || (index >= this.prefixes.b()))) {
                    throw new XOr(605, "Invalid index.");
                }
                return this.prefixes.p(index);
            }
            if ((config.d("PrefixCount") && config.U())) {
                return this.prefixes.b().ToString();
            }
            if (config.d("PreviousSnapshot")) {
                if (config.U()) {
                    return this.previousSnapshot.f();
                }
                this.previousSnapshot.p(config.f());
                return "";
            }
            if (config.d("SendMetadata")) {
                if (config.U()) {
                    return (this.sendMetadata ? "True" : "False");
                }
                this.sendMetadata = config.e();
                return "";
            }
            if (config.d("SendMetadataOnCopy")) {
                if (config.U()) {
                    return (this.sendMetadataOnCopy ? "True" : "False");
                }
                this.sendMetadataOnCopy = config.e();
                return "";
            }
            if (config.d("SendMetadataOnPutBlockList")) {
                if (config.U()) {
                    return (this.sendMetadataOnPutBlockList ? "True" : "False");
                }
                this.sendMetadataOnPutBlockList = config.e();
                return "";
            }
            if (config.d("SendMetadataOnSnapshot")) {
                if (config.U()) {
                    return (this.sendMetadataOnSnapshot ? "True" : "False");
                }
                this.sendMetadataOnSnapshot = config.e();
                return "";
            }
            if (config.d("SharedAccessSignature")) {
                if (config.U()) {
                    return this.sharedAccessSignature.f();
                }
                this.sharedAccessSignature.p(config.f());
                return "";
            }
            // The value is read with config.T() and validated by Fl, so the text form obeys the
            // same -1..5368709120 range as the method.
            if (config.d("SimpleUploadLimit")) {
                if (config.U()) {
                    return this.Gw().ToString();
                }
                this.Fl(config.T());
                return "";
            }
            if (config.d("StorePrefixList")) {
                if (config.U()) {
                    return (this.GA() ? "True" : "False");
                }
                this.Fn(config.e());
                return "";
            }
            if (config.d("DateFormat")) {
                if (config.U()) {
                    return this.dateFormat.f();
                }
                this.dateFormat.p(config.f());
                return "";
            }
            // Only names not matched above reach the authorizer; when its X(config) claims a name,
            // its d(config) result is returned and the base class never sees that setting.
            if (((this.authorizer != null) 
                        && this.authorizer.X(config))) {
                return this.authorizer.d(config);
            }
            // A LogLevel set goes to the authorizer as well as to the base class, so both keep the
            // same level; the base result is returned.
            if (config.d("LogLevel")) {
                if (config.U()) {
                    return base.Fh(config);
                }
                this.authorizer.d(config);
                return base.Fh(config);
            }
            // Any remaining name, and any set of a read-only name above, is handled by the base
            // class.
            return base.Fh(config);
        }
        
        /// <summary>
        /// Stops a pending copy on destBlob by copy id; the copy id usually comes from W's return
        /// value or the CopyId setting. The container, destBlob and copy id are validated before
        /// any URL is built.
        /// </summary>
        public void f(string destBlob, string copyIdValue) {
            this.CheckContainer();
            this.M(destBlob, "DestBlob must be specified when calling this method.", true);
            this.WW(copyIdValue, "CopyId must be specified when calling this method.");
            XOs url;
            url = new XOs();
            this.BuildUrl(this.container.f(), destBlob, url);
            this.M("comp", "copy");
            this.M("copyid", copyIdValue);
            this.b("x-ms-copy-action", "abort");
            this.Q("x-ms-lease-id", this.leaseId.f());
            // Method code 5 is shared by the other operations that write to the service in this
            // class.
            this.k(url.f(), 5, "");
        }
        
        /// <summary>
        /// Only edits the local block list and sends no request; types 0, 1 and 2 become Committed,
        /// Uncommitted and Latest elements when O writes the list. A type such as 3 throws error
        /// 202 and adds nothing.
        /// </summary>
        public void X(string id, int blockListType) {
            YEq block;
            this.WW(id, "Id must be specified when calling this method.");
            if ((((blockListType < 0) 
                        || (blockListType > 2)) 
                        == false)) {
                block = new YEq();
                block.T(id);
                block.X(blockListType);
                this.blocks.Add(block);
                return;
            }
            throw new XOr(202, "BlockListType must be 0, 1, or 2.");
        }
        
        /// <summary>
        /// Adds a local metadata pair without sending it; the name may be given with or without the
        /// x-ms-meta- prefix, because AddMetadataHeaders adds the prefix only when it is missing.
        /// </summary>
        public void d(string name, string value) {
            YXp item;
            item = new YXp();
            item.e(name);
            item.r(value);
            this.metadata.Add(item);
        }
        
        /// <summary>
        /// Stored parameters are merged into every later request by sm and into shared access
        /// signatures by W until queryParams is cleared.
        /// </summary>
        public void V(string name, string value) {
            this.Q(this.queryParams, name, value, false);
        }
        
        /// <summary>
        /// Appends inputData to an existing append blob; UploadData is called without temp-file
        /// use, so the data goes out as currently held.
        /// </summary>
        public void FU(string appendBlob) {
            XOs url;
            this.CheckContainer();
            this.M(appendBlob, "AppendBlob must be specified when calling this method.", true);
            url = new XOs();
            this.BuildUrl(this.container.f(), appendBlob, url);
            this.M("comp", "appendblock");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.UploadData(url.f(), false);
        }
        
        /// <summary>
        /// Calls authorizer.f(true) and installs its X() value, whereas sm only calls
        /// authorizer.f(false) when the authorizer asks for it and no key or explicit authorization
        /// is set.
        /// </summary>
        public void GR() {
            this.authorizer.f(true);
            base.Aw(this.authorizer.X());
        }
        
        /// <summary>
        /// Clears pageCount 512-byte pages starting at byteOffset. The range end is byteOffset +
        /// pageCount*512 - 1; for example offset 1024 with 2 pages gives "bytes=1024-2047". An
        /// offset not divisible by 512, or a count below 1, throws error 202 before any URL is
        /// built.
        /// </summary>
        public void U(string pageBlob, long byteOffset, long pageCount) {
            XOs url;
            this.CheckContainer();
            this.M(pageBlob, "PageBlob must be specified when calling this method.", true);
            if ((((byteOffset >= 0) 
                        && ((byteOffset % 512) == 0)) 
                        == false)) {
                throw new XOr(202, "ByteOffset must be greater than or equal to 0, and a multiple of 512.");
            }
            if ((pageCount < 1)) {
                throw new XOr(202, "PageCount must be greater than or equal to 1.");
            }
            url = new XOs();
            long lastByte;
            // The -1 makes the end inclusive, matching the inclusive byte range format written
            // next.
            lastByte = ((byteOffset + (pageCount * 512)) - 1);
            this.BuildUrl(this.container.f(), pageBlob, url);
            this.M("comp", "page");
            this.b("x-ms-page-write", "clear");
            base.N.j("bytes=%lld-%lld", new object[] {
                        byteOffset,
                        lastByte});
            this.b("x-ms-range", base.N.f());
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.k(url.f(), 5, "");
        }
        
        /// <summary>
        /// Starts a server-side copy into destBlob and returns the copy id only while the copy
        /// status is pending, else "". Without CopySourceURL the source is srcBlob in the current
        /// container (plus the Snapshot value if set); with it, srcBlob is ignored and the
        /// destination container must come from Container or destContainer.
        /// </summary>
        public string W(string srcBlob, string destBlob, string destContainer) {
            XOs url;
            if ((this.copySourceUrl.V() == 0)) {
                this.CheckContainer();
                this.M(srcBlob, "SrcBlob must be specified when calling this method.", true);
            }
            else {
                // An empty Container is allowed here, because the copy source does not depend on
                // it; only the destination needs a container.
                if (((this.container.V() == 0) 
                            && (((XOh)this).X(destContainer) == 0))) {
                    throw new XOr(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
                }
            }
            this.M(destBlob, "DestBlob must be specified when calling this method.", true);
            url = new XOs();
            if ((this.copySourceUrl.V() > 0)) {
                this.b("x-ms-copy-source", this.copySourceUrl.f());
            }
            else {
                bool savedUseSSL;
                savedUseSSL = this.useSSL;
                // The source URL is always built with https; the finally restores the caller's
                // useSSL even when BuildUrl throws, for example when no account is set.
                this.useSSL = true;
                try {
                    this.BuildUrl(this.container.f(), srcBlob, url);
                }
                finally {
                    this.useSSL = savedUseSSL;
                }
                if ((this.snapshot.V() > 0)) {
                    // BuildUrl may already have added a shared access signature query, so the
                    // snapshot parameter joins with '&' in that case and with '?' otherwise.
                    url.b(((url.bi('?') == -1) ? "?snapshot=" : "&snapshot="));
                    url.bL(this.snapshot.f());
                }
                this.b("x-ms-copy-source", url.f());
            }
            // destContainer takes priority over Container for the destination; base.N is shared
            // scratch text, so its value is read immediately by BuildUrl.
            base.N.p(((((XOh)this).X(destContainer) > 0) 
                            ? destContainer
                            : this.container.f()));
            base.N.H();
            this.BuildUrl(base.N.f(), destBlob, url);
            this.Q("x-ms-lease-id", this.leaseId.f());
            if (this.sendMetadataOnCopy) {
                this.AddMetadataHeaders(this.metadata);
            }
            // When qbn is false, If-None-Match: * is sent in place of IfMatch; the same switch
            // appears in V.
            if (!this.qbn) {
                this.b("If-None-Match", "*");
            }
            else {
                this.Q("If-Match", this.ifMatch.f());
            }
            this.k(url.f(), 5, "");
            // The copy headers are read right after the request, so CopyId, CopyStatus and
            // CopyProgress reflect this call even when the copy has already finished.
            this.ReadCopyHeaders();
            return (this.copyStatus.bb("pending") ? this.copyId.f() : "");
        }
        
        /// <summary>
        /// Creates a blob of type 0, 1 or 2 (BlobTypeName maps these to BlockBlob, PageBlob and
        /// AppendBlob). Page blobs need a size that is a multiple of 512. Only block blobs carry
        /// data: small ones go out in one request, while ones above simpleUploadLimit are created
        /// empty and then filled through UploadInBlocks.
        /// </summary>
        public void V(string blob, int blobType, long pageBlobSize) {
            long size;
            XOs url;
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            if ((((blobType < 0) 
                        || (blobType > 2)) 
                        == false)) {
                if (((blobType == 1) 
                            && ((pageBlobSize < 0) 
                            || ((pageBlobSize % 512) != 0)))) {
                    throw new XOr(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
                }
                size = 0;
                if ((blobType == 0)) {
                    this.bo();
                    size = this.Jt(this.inputData);
                    // With the limit off (-1), nothing splits the data, so a single upload over
                    // 5368709120 bytes throws error 202 with the 5 GB message before any request
                    // is made.
                    if (((this.simpleUploadLimit == -1) 
                                && (size > 5368709120))) {
                        XOs message;
                        message = new XOs();
                        message.p("When performing a direct upload,  upload data size cannot be greater than ");
                        message.Q(5L);
                        message.b(" GB.");
                        throw new XOr(202, message.f());
                    }
                    // A non-zero qbq means bytes from an earlier chunked upload were already sent
                    // and not committed, so the call resumes that upload instead of starting a new
                    // single request.
                    if ((this.qbq > 0)) {
                        this.UploadInBlocks(blob, size);
                        return;
                    }
                }
                url = new XOs();
                this.BuildUrl(this.container.f(), blob, url);
                this.BlobTypeName(blobType, base.N);
                this.b("x-ms-blob-type", base.N.f());
                this.Q("x-ms-lease-id", this.leaseId.f());
                if ((blobType == 1)) {
                    // Page blobs are created with their full size in x-ms-blob-content-length and
                    // no body; pages are then written with l.
                    this.e("x-ms-blob-content-length", pageBlobSize);
                }
                if (this.sendMetadata) {
                    this.AddMetadataHeaders(this.metadata);
                }
                if (!this.qbn) {
                    this.b("If-None-Match", "*");
                }
                else {
                    this.Q("If-Match", this.ifMatch.f());
                }
                // For example, with a 268435456-byte limit, a 300000000-byte upload takes the
                // first branch: an empty request creates the blob with its headers, then the data
                // goes in blocks. With limit -1 the second branch always runs.
                if ((blobType == 0)) {
                    if (((size > this.simpleUploadLimit) 
                                && (this.simpleUploadLimit != -1))) {
                        this.k(url.f(), 5, "");
                        this.UploadInBlocks(blob, size);
                    }
                    else {
                        this.UploadData(url.f(), true);
                    }
                }
                else {
                    this.k(url.f(), 5, "");
                }
                return;
            }
            throw new XOr(202, "BlobType must be 0, 1, or 2.");
        }
        
        /// <summary>
        /// Creates the container named by Container; metadata goes with it only when sendMetadata
        /// is true.
        /// </summary>
        public void GN() {
            XOs url;
            this.CheckContainer();
            url = new XOs();
            this.BuildUrl(this.container.f(), "", url);
            this.M("restype", "container");
            if (this.sendMetadata) {
                this.AddMetadataHeaders(this.metadata);
            }
            this.k(url.f(), 5, "");
        }
        
        /// <summary>
        /// Returns the snapshot identifier JL yields for x-ms-snapshot after the request; metadata
        /// is sent only when sendMetadataOnSnapshot is true.
        /// </summary>
        public string Fd(string blob) {
            XOs url;
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.M("comp", "snapshot");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            if (this.sendMetadataOnSnapshot) {
                this.AddMetadataHeaders(this.metadata);
            }
            this.k(url.f(), 5, "");
            return this.JL("x-ms-snapshot");
        }
        
        /// <summary>
        /// deleteAction 0 sends no snapshot header, 1 sends "only" and 2 sends "include". When
        /// Snapshot is set, deleteAction is neither checked nor used, and the snapshot query
        /// parameter is sent instead.
        /// </summary>
        public void p(string blob, int deleteAction) {
            XOs url;
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            if (((this.snapshot.V() == 0) 
                        && ((deleteAction < 0) 
                        || (deleteAction > 2)))) {
                throw new XOr(202, "DeleteAction must be 0, 1, or 2.");
            }
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            if ((this.snapshot.V() > 0)) {
                this.M("snapshot", this.snapshot.f());
            }
            else {
                if ((deleteAction >= 1)) {
                    this.b("x-ms-delete-snapshots", ((deleteAction == 1) ? "only" : "include"));
                }
            }
            // Method code 6 is the same code GE uses for deleting the container.
            this.k(url.f(), 6, "");
        }
        
        public void GE() {
            XOs url;
            this.CheckContainer();
            url = new XOs();
            this.BuildUrl(this.container.f(), "", url);
            this.M("restype", "container");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.k(url.f(), 6, "");
        }
        
        /// <summary>
        /// Reads blob data into inputData. Jy and JC are switched on only for this request and bQ
        /// undoes them in the finally even if the request throws. The range text from JH is passed
        /// only through Q, alongside the other optional values.
        /// </summary>
        public void Fp(string blob) {
            XOs url;
            XOs range;
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            url = new XOs();
            range = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.p("snapshot", this.snapshot.f());
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.JH(range);
            this.Q("x-ms-range", range.f());
            try {
                this.Jy(true);
                this.JC(true);
                this.W(url.f(), 1, "", false);
            }
            finally {
                this.bQ();
            }
            this.c(this.inputData, true);
        }
        
        /// <summary>
        /// Fetches one blob's properties. The lease id is passed only when no snapshot is
        /// requested. The blobs and metadata collections are replaced with this single result, then
        /// one BlobList event and one MetadataList event per metadata item are raised.
        /// </summary>
        public void FT(string blob) {
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            this.Q("If-Match", this.ifMatch.f());
            // Headers are queued before calling O, because O builds the URL and makes the request
            // directly.
            if ((this.snapshot.V() == 0)) {
                this.Q("x-ms-lease-id", this.leaseId.f());
            }
            YEF info;
            info = new YEF();
            this.O(blob, this.snapshot.f(), info);
            this.ReadCopyHeaders();
            this.appendedBlockCount = this.G(this.JL("x-ms-blob-committed-block-count"));
            this.blobs.Clear();
            this.blobs.Add(info);
            this.metadata.Clear();
            this.ReadMetadataHeaders(this.metadata);
            this.FireBlobList(info.Ju(), info.JK(), info.JI(), info.Jv(), info.Jt(), info.Jm(), info.JA(), info.JB(), info.JN(), info.Jg(), info.JJ(), info.Jw());
            YXp item;
            int index;
            index = 0;
            for (; (index < this.metadata.Count); index = (index + 1)) {
                item = ((YXp)(this.metadata[index]));
                this.FireMetadataList(this.container.f(), info.Ju(), info.Jv(), item.f(), item.X());
            }
        }
        
        /// <summary>
        /// Returns the container's public access level as 0, 1 or 2, using the same codes FO
        /// accepts; the stored access policies are replaced by those in the response.
        /// </summary>
        public int Gk() {
            XOs url;
            this.CheckContainer();
            url = new XOs();
            this.BuildUrl(this.container.f(), "", url);
            this.M("restype", "container");
            this.M("comp", "acl");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.k(url.f(), 1, "");
            this.accessPolicies.Clear();
            this.ParseAccessPolicies();
            return this.ParsePublicAccess(this.JL("x-ms-blob-public-access"));
        }
        
        /// <summary>
        /// Replaces containers and metadata with this single container's values and raises one
        /// ContainerList event plus one MetadataList event per metadata item, with empty blob and
        /// snapshot fields.
        /// </summary>
        public void Gh() {
            XOs url;
            YEz info;
            this.CheckContainer();
            url = new XOs();
            this.BuildUrl(this.container.f(), "", url);
            this.M("restype", "container");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.k(url.f(), 3, "");
            info = new YEz();
            this.ParseContainerHeaders(this.container.f(), info);
            this.containers.Clear();
            this.metadata.Clear();
            this.containers.Add(info);
            this.ReadMetadataHeaders(this.metadata);
            this.FireContainerList(info.G(), info.i(), info.W(), info.p(), info.O());
            YXp item;
            int index;
            index = 0;
            for (; (index < this.metadata.Count); index = (index + 1)) {
                item = ((YXp)(this.metadata[index]));
                this.FireMetadataList(info.G(), "", "", item.f(), item.X());
            }
        }
        
        /// <summary>
        /// Builds a shared access signature URL locally and makes no request. It needs the account
        /// and key, and the permissions and expiry unless queryParams holds a non-empty "si" value.
        /// The signed resource is "c" for a container, "b" for a blob, or "bs" for a blob snapshot.
        /// </summary>
        public string W(string blob, string permissions, string startTime, string expiryTime) {
            this.CheckContainer();
            this.WW(this.account.f(), "The Account property must be set before calling this method.");
            this.WW(this.accessKey.f(), "The AccessKey property must be set before calling this method.");
            int identifierIndex;
            identifierIndex = this.f(this.queryParams, "si");
            if (((identifierIndex < 0) 
                        || (((XOh)this).X(((YEp)(this.queryParams[identifierIndex])).T()) == 0))) {
                this.WW(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
                this.WW(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
            }
            // base.N receives the signature and then the final URL, so it is cleared first and
            // read only after the finally has run.
            base.N.d();
            try {
                XOs resource;
                resource = new XOs();
                this.M("sv", this.apiVersion.f());
                this.p("sp", permissions);
                this.p("st", startTime);
                this.p("se", expiryTime);
                if ((((XOh)this).X(blob) > 0)) {
                    if ((this.snapshot.V() > 0)) {
                        this.M("snapshot", this.snapshot.f());
                        this.M("sr", "bs");
                    }
                    else {
                        this.M("sr", "b");
                    }
                }
                else {
                    this.M("sr", "c");
                }
                // The canonical resource is container or container/blob, without the account or
                // host, and it is what the signer signs.
                resource.p(this.container.f());
                if ((((XOh)this).X(blob) > 0)) {
                    resource.d('/');
                    resource.b(blob);
                }
                // skipExisting is true so parameters the caller added to queryParams do not
                // replace sv, sp, st, se or sr already set above.
                this.AddQueryParams(true);
                this.signer.i(this.account.f(), this.accessKey.f());
                this.signer.Q("blob", resource.f(), this.qbv, base.N);
                this.M("sig", base.N.f());
                // The resource builder is reused for the full URL after signing; BuildSignedUrl
                // then appends all collected parameters, including sig, to it.
                this.BuildUrl(this.container.f(), blob, resource);
                this.BuildSignedUrl(resource.f(), base.N);
            }
            finally {
                this.Nh();
            }
            return base.N.f();
        }
        
        public void i(string blob, string tier) {
            throw new XOr(601, "This method is not implemented; it is reserved for future use.");
        }
        
        /// <summary>
        /// Lease actions 0 to 4 are acquire, renew, change, release and break (see
        /// LeaseActionName). An empty blob targets the container lease. Actions 1 to 3 need LeaseId
        /// to be set, and action 2 needs newLeaseId. The stored lease id is then updated: acquire
        /// and renew store the returned id, change stores newLeaseId, release clears it, and break
        /// leaves it unchanged.
        /// </summary>
        public void b(string blob, int leaseAction, string newLeaseId, int duration) {
            XOs url;
            if ((((leaseAction < 0) 
                        || (leaseAction > 4)) 
                        == false)) {
                if ((((leaseAction >= 1) 
                            && (leaseAction <= 3)) 
                            && (this.leaseId.V() == 0))) {
                    throw new XOr(202, "The LeaseId property must be set before calling this method with a LeaseAction of 1, 2, or 3.");
                }
                if (((leaseAction == 2) 
                            && (((XOh)this).X(newLeaseId) == 0))) {
                    throw new XOr(202, "When LeaseAction is 2, NewLeaseId must be specified.");
                }
                // For example, acquiring with a duration of 10 throws, while 15, 60 or -1
                // (infinite) pass; the value is sent as x-ms-lease-duration.
                if ((((leaseAction == 0) 
                            && (duration != -1)) 
                            && ((duration < 15) 
                            || (duration > 60)))) {
                    throw new XOr(202, "When LeaseAction is 0, Duration must be -1 (infinite), or a number of seconds in the range 15 to 60.");
                }
                // A break period of 0 is accepted here, unlike acquire; -1 leaves the
                // x-ms-lease-break-period header out.
                if ((((leaseAction == 4) 
                            && (duration != -1)) 
                            && ((duration < 0) 
                            || (duration > 60)))) {
                    throw new XOr(202, "When LeaseAction is 4, Duration must be -1 (unspecified), or a number of seconds in the range 0 to 60.");
                }
                url = new XOs();
                this.BuildUrl(this.container.f(), blob, url);
                this.M("comp", "lease");
                this.LeaseActionName(leaseAction, base.N);
                this.b("x-ms-lease-action", base.N.f());
                // Container leases take restype=container and no If-Match; blob leases send
                // IfMatch.
                if ((((XOh)this).X(blob) == 0)) {
                    this.M("restype", "container");
                }
                else {
                    this.Q("If-Match", this.ifMatch.f());
                }
                if (((leaseAction >= 1) 
                            && (leaseAction <= 3))) {
                    this.b("x-ms-lease-id", this.leaseId.f());
                }
                if (((leaseAction == 0) 
                            || (leaseAction == 2))) {
                    this.Q("x-ms-proposed-lease-id", newLeaseId);
                }
                if ((leaseAction == 0)) {
                    this.r("x-ms-lease-duration", duration);
                }
                if (((leaseAction == 4) 
                            && (duration != -1))) {
                    this.r("x-ms-lease-break-period", duration);
                }
                this.k(url.f(), 5, "");
                if ((leaseAction <= 1)) {
                    this.leaseId.p(this.JL("x-ms-lease-id"));
                }
                else {
                    if ((leaseAction == 2)) {
                        this.leaseId.p(newLeaseId);
                    }
                    else {
                        if ((leaseAction == 3)) {
                            this.leaseId.d();
                        }
                    }
                }
                // The break result comes from x-ms-lease-time, passed through a(); every other
                // action resets the period to -1 so a stale value is not reported.
                this.leaseBreakPeriod = ((leaseAction == 4) 
                            ? this.a(this.JL("x-ms-lease-time"))
                            : -1);
                return;
            }
            throw new XOr(202, "LeaseAction must be 0, 1, 2, 3, or 4.");
        }
        
        /// <summary>
        /// Lists one page of blobs in the container, using the prefix, delimiter, maxResults and
        /// include options. Paging is driven by blobMarker: an empty marker starts from the
        /// beginning, and after the call the marker holds NextMarker, or is empty when there are no
        /// more pages.
        /// </summary>
        public void Gl() {
            XOs url;
            XOK include;
            this.CheckContainer();
            url = new XOs();
            this.BuildUrl(this.container.f(), "", url);
            this.M("restype", "container");
            this.M("comp", "list");
            this.p("marker", this.blobMarker.f());
            this.p("prefix", this.prefix.f());
            this.p("delimiter", this.delimiter.f());
            this.Q((this.maxResults > 0), "maxresults", this.maxResults);
            include = new XOK();
            if (this.includeSoftDeleted) {
                include.i("deleted");
            }
            if (this.listWithMetadata) {
                include.i("metadata");
            }
            if (this.includeSnapshots) {
                include.i("snapshots");
            }
            if (this.includeUncommittedBlobs) {
                include.i("uncommittedblobs");
            }
            // The enabled options are joined with commas, for example "deleted,metadata"; with
            // none enabled the include value is empty.
            this.S(include, ",", base.N);
            this.p("include", base.N.f());
            this.k(url.f(), 1, "");
            // The first page (empty marker) always clears blobs; on later pages qbj decides
            // whether results build up across calls or replace the previous page.
            if ((!this.qbj 
                        || (this.blobMarker.V() == 0))) {
                this.blobs.Clear();
            }
            if ((!this.storePrefixList 
                        || (this.blobMarker.V() == 0))) {
                this.prefixes.W();
            }
            this.ParseBlobList();
            // When the response has no NextMarker, the marker is cleared so a loop can stop when
            // blobMarker is empty again.
            if (!this.r("/EnumerationResults/NextMarker", this.blobMarker)) {
                this.blobMarker.d();
            }
        }
        
        /// <summary>
        /// Fetches the block list into blocks through ParseBlockList. Type 0, 1 and 2 become
        /// committed, uncommitted and all; with Snapshot set, the type is not checked and the
        /// snapshot parameter replaces it.
        /// </summary>
        public void k(string blockBlob, int blockListType) {
            XOs url;
            this.CheckContainer();
            this.M(blockBlob, "BlockBlob must be specified when calling this method.", true);
            if (((this.snapshot.V() == 0) 
                        && ((blockListType < 0) 
                        || (blockListType > 2)))) {
                throw new XOr(202, "BlockListType must be 0, 1, or 2.");
            }
            url = new XOs();
            this.BuildUrl(this.container.f(), blockBlob, url);
            this.M("comp", "blocklist");
            this.Q("x-ms-lease-id", this.leaseId.f());
            if ((this.snapshot.V() > 0)) {
                this.M("snapshot", this.snapshot.f());
            }
            else {
                this.BlockListTypeName(blockListType, true, base.N);
                this.M("blocklisttype", base.N.f());
            }
            this.k(url.f(), 1, "");
            this.ParseBlockList();
        }
        
        /// <summary>
        /// Account-level container listing: BuildUrl gets empty container and blob, so the URL ends
        /// at the account root. No container is required, and paging works like Gl but uses
        /// containerMarker.
        /// </summary>
        public void GT() {
            XOs url;
            url = new XOs();
            this.BuildUrl("", "", url);
            this.M("comp", "list");
            this.p("marker", this.containerMarker.f());
            this.p("prefix", this.prefix.f());
            this.Q((this.maxResults > 0), "maxresults", this.maxResults);
            this.j(this.listWithMetadata, "include", "metadata");
            this.k(url.f(), 1, "");
            if ((!this.qbj 
                        || (this.containerMarker.V() == 0))) {
                this.containers.Clear();
            }
            this.ParseContainerList();
            if (!this.r("/EnumerationResults/NextMarker", this.containerMarker)) {
                this.containerMarker.d();
            }
        }
        
        /// <summary>
        /// Fills pageRanges for the blob, optionally relative to previousSnapshot. A non-empty R
        /// value is sent with a "bytes=" prefix, so R should hold only "start-end", for example
        /// "0-1023".
        /// </summary>
        public void Fj(string pageBlob) {
            XOs url;
            this.CheckContainer();
            this.M(pageBlob, "PageBlob must be specified when calling this method.", true);
            url = new XOs();
            this.BuildUrl(this.container.f(), pageBlob, url);
            this.M("comp", "pagelist");
            this.p("snapshot", this.snapshot.f());
            this.p("prevsnapshot", this.previousSnapshot.f());
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            if ((this.R.V() > 0)) {
                base.N.p("bytes=");
                base.N.b(this.R.f());
                this.Q("x-ms-range", base.N.f());
            }
            this.k(url.f(), 1, "");
            this.ParsePageList();
        }
        
        /// <summary>
        /// Uploads inputData as one block and returns the id as sent (encoded when encodeBlockIds
        /// is on). With autoAddBlocks on, the unencoded id is also recorded as uncommitted.
        /// </summary>
        public string H(string blockBlob, string blockId) {
            this.CheckContainer();
            this.M(blockBlob, "BlockBlob must be specified when calling this method.", true);
            this.WW(blockId, "BlockId must be specified when calling this method.");
            this.PutBlock(blockBlob, blockId, base.N, ((Xqq)(null)));
            return base.N.f();
        }
        
        /// <summary>
        /// Commits a block list. A non-empty blockListString replaces blocks (see
        /// ParseBlockListString); otherwise the current blocks are sent. It first reads the blob's
        /// current properties, so that existing metadata, content headers and lease requirements
        /// are carried over. qbw is set for the whole call and cleared in the finally along with
        /// Nh.
        /// </summary>
        public void O(string blockBlob, string blockListString) {
            this.CheckContainer();
            this.M(blockBlob, "BlockBlob must be specified when calling this method.", true);
            try {
                YEq block;
                // bS() runs only when qbw was not already set; when UploadInBlocks calls this
                // method it has already set qbw and called bS.
                if (!this.qbw) {
                    this.qbw = true;
                    this.bS();
                }
                XOs savedHeaders;
                savedHeaders = new XOs();
                YEF existing;
                existing = new YEF();
                YtB existingMetadata;
                existingMetadata = new YtB();
                this.Q("If-Match", this.ifMatch.f());
                // otherHeaders are saved and cleared for the property read, so caller headers
                // meant for the commit are not sent with it; they are restored afterwards whether
                // or not the read failed.
                savedHeaders.bN(this.otherHeaders);
                this.otherHeaders.d();
                try {
                    this.O(blockBlob, "", existing);
                    this.ReadMetadataHeaders(existingMetadata);
                }
                catch (System.Exception ) {
                }
                this.otherHeaders.bN(savedHeaders);
                // The check runs only when the read found a blob; an existing page or append blob
                // throws error 604 instead of being overwritten.
                if (((((XOh)this).X(existing.Ju()) > 0) 
                            && (existing.JI() != 0))) {
                    throw new XOr(604, "The specified blob is not a block blob.");
                }
                this.ParseBlockListString(blockListString);
                XOs url;
                url = new XOs();
                this.BuildUrl(this.container.f(), blockBlob, url);
                this.M("comp", "blocklist");
                this.Q("If-Match", ((((XOh)this).X(existing.JN()) > 0) 
                                ? existing.JN()
                                : this.ifMatch.f()));
                // With sendMetadataOnPutBlockList off, the blob's existing metadata is sent back,
                // so committing does not wipe metadata set earlier.
                this.AddMetadataHeaders((this.sendMetadataOnPutBlockList ? this.metadata : existingMetadata));
                if (existing.JJ()) {
                    this.Q("x-ms-lease-id", this.leaseId.f());
                }
                // When the caller already supplied any x-ms-blob-* header in otherHeaders, none of
                // the existing content headers are copied, so the caller's headers are not mixed
                // with old values.
                if (!this.otherHeaders.bF("x-ms-blob-")) {
                    this.Q("x-ms-blob-cache-control", existing.Jo());
                    this.Q("x-ms-blob-content-disposition", existing.JP());
                    this.Q("x-ms-blob-content-encoding", existing.JE());
                    this.Q("x-ms-blob-content-language", existing.JF());
                    this.Q("x-ms-blob-content-md5", existing.JL());
                    this.Q("x-ms-blob-content-type", existing.Jm());
                }
                base.f();
                this.qcg.c("BlockList", "");
                XOs elementName;
                elementName = new XOs();
                int index;
                index = 0;
                // Each block becomes an element named by BlockListTypeName (forQuery false), for
                // example Uncommitted holding the block id; ids are transformed through V when
                // encodeBlockIds is on.
                for (; (index < this.blocks.Count); index = (index + 1)) {
                    block = ((YEq)(this.blocks[index]));
                    this.BlockListTypeName(block.W(), false, elementName);
                    if (this.encodeBlockIds) {
                        block.V(base.N);
                        base.H(elementName.f(), base.N.f());
                    }
                    else {
                        base.H(elementName.f(), block.S());
                    }
                }
                this.qcg.a();
                this.qcg.k();
                this.k(url.f(), 5, this.qcg.U());
            }
            finally {
                this.qbw = false;
                this.Nh();
            }
        }
        
        /// <summary>
        /// Writes inputData as pages starting at writeOffset. The range end is offset + size - 1;
        /// for example offset 512 with 1024 bytes gives "bytes=512-1535". The offset must be a
        /// non-negative multiple of 512; the data size is not checked here.
        /// </summary>
        public void l(string pageBlob, long writeOffset) {
            long size;
            XOs url;
            this.CheckContainer();
            this.M(pageBlob, "PageBlob must be specified when calling this method.", true);
            if ((((writeOffset >= 0) 
                        && ((writeOffset % 512) == 0)) 
                        == false)) {
                throw new XOr(202, "WriteOffset must be greater than or equal to 0, and a multiple of 512.");
            }
            this.bo();
            size = this.Jt(this.inputData);
            url = new XOs();
            this.BuildUrl(this.container.f(), pageBlob, url);
            this.M("comp", "page");
            this.b("x-ms-page-write", "update");
            base.N.j("bytes=%lld-%lld", new object[] {
                        writeOffset,
                        (writeOffset + (size - 1))});
            this.b("x-ms-range", base.N.f());
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.UploadData(url.f(), false);
        }
        
        /// <summary>
        /// Sends an arbitrary request to the account, the container, or a blob, with an optional
        /// body. httpMethod is converted to a code by a(), and only codes 1, 2, 3, 5 and 6 pass.
        /// The response body lands in inputData, and when b() holds, Ji and NF are also run on a
        /// response buffer.
        /// </summary>
        public void H(string httpMethod, string blob, string requestBody) {
            XOs url;
            // A blob name without a container would give a URL missing a path level, so it is
            // rejected with error 202.
            if (((this.container.V() == 0) 
                        && (((XOh)this).X(blob) > 0))) {
                throw new XOr(202, "The Container property must be set if Blob is non-empty.");
            }
            int method;
            method = this.a(httpMethod, 1);
            if ((((((method != 1) 
                        && (method != 3)) 
                        && (method != 2)) 
                        && (method != 5)) 
                        && (method != 6))) {
                throw new XOr(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
            }
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            if ((((XOh)this).X(blob) > 0)) {
                this.p("snapshot", this.snapshot.f());
            }
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.b(false, -1L, false);
            this.W(url.f(), method, requestBody, false);
            this.c(this.inputData, false);
            if (this.b()) {
                XOs response;
                response = new XOs();
                this.Ji(response);
                this.NF(response);
            }
        }
        
        /// <summary>
        /// Sets the container ACL: 0 sends no public access header, 1 sends "blob" and 2 sends
        /// "container". The body lists every entry of accessPolicies, so clearing that list and
        /// calling this method uploads an empty SignedIdentifiers element.
        /// </summary>
        public void FO(int publicAccess) {
            XOs url;
            this.CheckContainer();
            if ((((publicAccess < 0) 
                        || (publicAccess > 2)) 
                        == false)) {
                url = new XOs();
                this.BuildUrl(this.container.f(), "", url);
                this.M("restype", "container");
                this.M("comp", "acl");
                this.Q("x-ms-lease-id", this.leaseId.f());
                if ((publicAccess > 0)) {
                    this.b("x-ms-blob-public-access", ((publicAccess == 1) ? "blob" : "container"));
                }
                base.f();
                this.qcg.c("SignedIdentifiers", "");
                YEj policy;
                int index;
                index = 0;
                for (; (index < this.accessPolicies.Count); index = (index + 1)) {
                    policy = ((YEj)(this.accessPolicies[index]));
                    this.qcg.c("SignedIdentifier", "");
                    base.H("Id", policy.d());
                    this.qcg.c("AccessPolicy", "");
                    base.H("Start", policy.p());
                    base.H("Expiry", policy.X());
                    base.H("Permission", policy.V());
                    // Each c opening has a matching a, so these two close AccessPolicy and then
                    // SignedIdentifier; the last a below closes the root.
                    this.qcg.a();
                    this.qcg.a();
                }
                this.qcg.a();
                this.qcg.k();
                this.k(url.f(), 5, this.qcg.U());
                return;
            }
            throw new XOr(202, "PublicAccess must be 0, 1, or 2.");
        }
        
        /// <summary>
        /// Restores a soft-deleted blob; use IncludeSoftDeleted with Gl to find such blobs.
        /// </summary>
        public void Fi(string blob) {
            XOs url;
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.M("comp", "undelete");
            this.k(url.f(), 5, "");
        }
        
        /// <summary>
        /// Sends the six content properties from the blobs entry with this name and no snapshot, so
        /// Gl or FT must fill blobs first and edits go through Fh's per-blob settings. No match
        /// throws error 604 before any request.
        /// </summary>
        public void Fr(string blob) {
            XOs url;
            this.CheckContainer();
            this.M(blob, "Blob must be specified when calling this method.", true);
            YEF info;
            info = this.FindBlob(blob);
            if ((info == null)) {
                XOs message;
                message = new XOs();
                message.p("Could not find an item in the Blob");
                message.b("s collection property");
                message.b(" with the specified blob name.");
                throw new XOr(604, message.f());
            }
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.M("comp", "properties");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.Q("If-Match", this.ifMatch.f());
            this.Q("x-ms-blob-cache-control", info.Jo());
            this.Q("x-ms-blob-content-disposition", info.JP());
            this.Q("x-ms-blob-content-encoding", info.JE());
            this.Q("x-ms-blob-content-language", info.JF());
            this.Q("x-ms-blob-content-md5", info.JL());
            this.Q("x-ms-blob-content-type", info.Jm());
            this.k(url.f(), 5, "");
        }
        
        /// <summary>
        /// Sets metadata on the container when blob is empty and on the blob otherwise; metadata is
        /// always sent here, whatever sendMetadata says.
        /// </summary>
        public void FX(string blob) {
            XOs url;
            this.CheckContainer();
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.j((((XOh)this).X(blob) == 0), "restype", "container");
            this.M("comp", "metadata");
            this.Q("x-ms-lease-id", this.leaseId.f());
            this.AddMetadataHeaders(this.metadata);
            this.k(url.f(), 5, "");
        }
        
        /// <summary>
        /// Changes page blob properties: newSize -1 keeps the size, otherwise it must be a
        /// non-negative multiple of 512. Sequence actions 0 to 3 are none, increment, update and
        /// max; only 2 and 3 send newSequenceNum, which must then be at least 0.
        /// </summary>
        public void Y(string pageBlob, long newSize, int sequenceNumAction, long newSequenceNum) {
            XOs url;
            this.CheckContainer();
            this.M(pageBlob, "PageBlob must be specified when calling this method.", true);
            if (((newSize != -1) 
                        && ((newSize < 0) 
                        || ((newSize % 512) != 0)))) {
                throw new XOr(202, "NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");
            }
            if ((((sequenceNumAction < 0) 
                        || (sequenceNumAction > 3)) 
                        == false)) {
                if (((sequenceNumAction >= 2) 
                            && (newSequenceNum < 0))) {
                    throw new XOr(202, "When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");
                }
                url = new XOs();
                this.BuildUrl(this.container.f(), pageBlob, url);
                this.M("comp", "properties");
                this.Q("x-ms-lease-id", this.leaseId.f());
                this.Q("If-Match", this.ifMatch.f());
                if ((newSize != -1)) {
                    this.e("x-ms-blob-content-length", newSize);
                }
                if ((sequenceNumAction != 0)) {
                    this.SequenceNumActionName(sequenceNumAction, base.N);
                    this.b("x-ms-sequence-number-action", base.N.f());
                    if ((sequenceNumAction >= 2)) {
                        this.e("x-ms-blob-sequence-number", newSequenceNum);
                    }
                }
                this.k(url.f(), 5, "");
                return;
            }
            throw new XOr(202, "SequenceNumAction must be 0, 1, 2, or 3.");
        }
        
        /// <summary>
        /// For example, a name "color" is sent as x-ms-meta-color, while "x-ms-meta-color" is used
        /// unchanged; the same header-name text is reused for each item.
        /// </summary>
        private void AddMetadataHeaders(YtB items) {
            YXp item;
            XOs headerName;
            headerName = new XOs();
            int index;
            index = 0;
            for (; (index < items.Count); index = (index + 1)) {
                item = ((YXp)(items[index]));
                headerName.p(item.f());
                if (!headerName.bW("x-ms-meta-")) {
                    headerName.p("x-ms-meta-");
                    headerName.b(item.f());
                }
                this.b(headerName.f(), item.X());
            }
        }
        
        private void BuildUrl(string containerName, string blob, XOs url) {
            if ((this.account.V() == 0)) {
                throw new XOr(603, "Account must be set.");
            }
            url.p((this.useSSL ? "https://" : "http://"));
            url.b(this.account.f());
            url.b(".blob");
            url.b(this.endpoint.f());
            url.d('/');
            if ((((XOh)this).X(containerName) > 0)) {
                url.b(containerName);
                if ((((XOh)this).X(blob) > 0)) {
                    url.d('/');
                    YXt.k(blob, url);
                }
            }
            this.AppendSharedAccessSignature(url);
        }
        
        /// <summary>
        /// Converts text like "C:id1,U:id2,L:id3" into block entries of types 0, 1 and 2 using the
        /// current separator. An empty string returns without touching blocks; otherwise blocks is
        /// cleared and rebuilt. An item with a bad prefix, or one with nothing after the prefix,
        /// throws error 202.
        /// </summary>
        private void ParseBlockListString(string blockListString) {
            XOK items;
            if ((((XOh)this).X(blockListString) == 0)) {
                return;
            }
            items = new XOK();
            this.f(blockListString, this.blockListSeparator.f(), items, false, false, true);
            if ((items.b() == 0)) {
                throw new XOr(202, "Malformed block list string.");
            }
            this.blocks.Clear();
            int index;
            index = 0;
            for (; (index < items.b()); index = (index + 1)) {
                string item;
                item = items.p(index);
                int blockListType;
                if ((this.W("C:", item, 2) == 0)) {
                    blockListType = 0;
                }
                else {
                    if ((this.W("U:", item, 2) == 0)) {
                        blockListType = 1;
                    }
                    else {
                        if ((this.W("L:", item, 2) == 0)) {
                            blockListType = 2;
                        }
                        else {
                            throw new XOr(202, "Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");
                        }
                    }
                }
                // An item of exactly two characters, such as "C:", has a prefix but no id and is
                // rejected.
                if ((((XOh)this).X(item) <= 2)) {
                    throw new XOr(202, "Malformed block string; each item must include a block Id.");
                }
                this.X(XOV.oA(item, 2), blockListType);
            }
        }
        
        /// <summary>
        /// Returns the first entry with this name whose Jv() is empty, skipping snapshot entries,
        /// or null when none matches.
        /// </summary>
        private YEF FindBlob(string name) {
            int index;
            index = 0;
            for (; (index < this.blobs.Count); index = (index + 1)) {
                YEF blob;
                blob = ((YEF)(this.blobs[index]));
                if (((((XOh)this).X(blob.Jv()) == 0) 
                            && (this.e(name, blob.Ju()) == 0))) {
                    return blob;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Leaves the value unchanged when no DateFormat is set or the value is empty; otherwise
        /// Xsm parses it with sourceFormat and rewrites it in the target format.
        /// </summary>
        private string FormatDate(string value, string sourceFormat, XOs targetFormat) {
            Xsm formatter;
            if (((targetFormat.V() == 0) 
                        || (value.Length == 0))) {
                return value;
            }
            formatter = new Xsm(value, sourceFormat);
            return formatter.l(targetFormat.f());
        }
        
        /// <summary>
        /// HEAD-style property read (method code 3) for a blob or snapshot; callers pass headers
        /// such as If-Match or the lease id before calling, because the request goes out inside
        /// this method.
        /// </summary>
        protected internal void O(string blob, string snapshotValue, YEF info) {
            XOs url;
            url = new XOs();
            this.BuildUrl(this.container.f(), blob, url);
            this.p("snapshot", snapshotValue);
            this.k(url.f(), 3, "");
            this.ParseBlobHeaders(blob, snapshotValue, info);
        }
        
        /// <summary>
        /// Mirrors BlobTypeName: "AppendBlob" gives 2, "PageBlob" gives 1, and anything else,
        /// including an empty value, gives 0 (block blob).
        /// </summary>
        private int ParseBlobType(string value) {
            if ((this.e(value, "AppendBlob") == 0)) {
                return 2;
            }
            else {
                if ((this.e(value, "PageBlob") == 0)) {
                    return 1;
                }
                else {
                    return 0;
                }
            }
        }
        
        private void BlobTypeName(int blobType, XOs result) {
            switch (blobType) {
                case 2:
                    result.p("AppendBlob");
                    return;
                case 1:
                    result.p("PageBlob");
                    return;
                default:
                    result.p("BlockBlob");
                    return;
            }
        }
        
        /// <summary>
        /// Query values (committed, uncommitted, all) are used for reading block lists, and
        /// capitalized element names (Committed, Uncommitted, Latest) for the XML body; any value
        /// other than 1 or 2 maps to the committed form.
        /// </summary>
        private void BlockListTypeName(int blockListType, bool forQuery, XOs result) {
            switch (blockListType) {
                case 2:
                    result.p((forQuery ? "all" : "Latest"));
                    return;
                case 1:
                    result.p((forQuery ? "uncommitted" : "Uncommitted"));
                    return;
                default:
                    result.p((forQuery ? "committed" : "Committed"));
                    return;
            }
        }
        
        private void LeaseActionName(int leaseAction, XOs result) {
            switch (leaseAction) {
                case 4:
                    result.p("break");
                    return;
                case 3:
                    result.p("release");
                    return;
                case 2:
                    result.p("change");
                    return;
                case 1:
                    result.p("renew");
                    return;
                default:
                    result.p("acquire");
                    return;
            }
        }
        
        /// <summary>
        /// Lease states map to 1 to 4 (leased, expired, breaking, broken); any other text,
        /// including an empty header, gives 0.
        /// </summary>
        private int ParseLeaseState(string value) {
            if ((this.e(value, "broken") == 0)) {
                return 4;
            }
            else {
                if ((this.e(value, "breaking") == 0)) {
                    return 3;
                }
                else {
                    if ((this.e(value, "expired") == 0)) {
                        return 2;
                    }
                    else {
                        if ((this.e(value, "leased") == 0)) {
                            return 1;
                        }
                        else {
                            return 0;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Inverse of the codes FO accepts: "container" gives 2, "blob" gives 1, and an absent
        /// header gives 0.
        /// </summary>
        private int ParsePublicAccess(string value) {
            if ((this.e(value, "container") == 0)) {
                return 2;
            }
            else {
                if ((this.e(value, "blob") == 0)) {
                    return 1;
                }
                else {
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// Action 0 leaves the result empty; Y calls this only for non-zero actions, so no empty
        /// header is sent.
        /// </summary>
        private void SequenceNumActionName(int sequenceNumAction, XOs result) {
            switch (sequenceNumAction) {
                case 3:
                    result.p("max");
                    return;
                case 2:
                    result.p("update");
                    return;
                case 1:
                    result.p("increment");
                    return;
                default:
                    result.d();
                    return;
            }
        }
        
        /// <summary>
        /// Walks the SignedIdentifiers children with 1-based indexes; Id is read for every entry,
        /// while Expiry, Permission and Start are set only when present.
        /// </summary>
        private void ParseAccessPolicies() {
            if (this.V("/SignedIdentifiers")) {
                int count;
                int index;
                count = base.p();
                index = 1;
                for (; (index <= count); index = (index + 1)) {
                    YEj policy;
                    policy = new YEj();
                    this.M("/SignedIdentifiers", index, "/Id");
                    policy.M(this.H());
                    if (this.S("/SignedIdentifiers", index, "/AccessPolicy/Expiry")) {
                        policy.Q(this.H());
                    }
                    if (this.S("/SignedIdentifiers", index, "/AccessPolicy/Permission")) {
                        policy.U(this.H());
                    }
                    if (this.S("/SignedIdentifiers", index, "/AccessPolicy/Start")) {
                        policy.O(this.H());
                    }
                    this.accessPolicies.Add(policy);
                }
            }
        }
        
        /// <summary>
        /// Nx() resets the info object first, so values from a previous blob do not remain when a
        /// header is missing. The sequence number is read only for type 1 (page) blobs.
        /// </summary>
        private void ParseBlobHeaders(string blob, string snapshotValue, YEF info) {
            info.Nx();
            info.W(this.JL("x-ms-access-tier"));
            info.S(this.JL("x-ms-access-tier-change-time"));
            info.O((this.r("true", this.JL("x-ms-access-tier-inferred")) == 0));
            info.V(this.JL("x-ms-archive-status"));
            info.d(this.JL("Cache-Control"));
            info.e(this.container.f());
            info.i(this.JL("Content-Disposition"));
            info.n(this.JL("Content-Encoding"));
            info.j(this.JL("Content-Language"));
            info.k(this.G(this.JL("Content-Length")));
            info.Y(this.JL("Content-MD5"));
            info.z(this.JL("Content-Type"));
            info.ut(this.JL("x-ms-creation-time"));
            info.uu(this.JL("ETag"));
            info.um((this.r("locked", this.JL("x-ms-lease-status")) == 0));
            info.ux((this.r("infinite", this.JL("x-ms-lease-duration")) == 0));
            info.uC(this.ParseLeaseState(this.JL("x-ms-lease-state")));
            // Last-Modified arrives in the RFC 1123 form given as the source pattern and is
            // rewritten only when DateFormat is set.
            info.uR(this.FormatDate(this.JL("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", this.dateFormat));
            info.uS(blob);
            info.ug(snapshotValue);
            info.uV(this.ParseBlobType(this.JL("x-ms-blob-type")));
            if ((info.JI() == 1)) {
                info.uq(this.G(this.JL("x-ms-blob-sequence-number")));
            }
        }
        
        /// <summary>
        /// Walks the children of Blobs with 1-based indexes. Blob elements become YEF entries plus
        /// events, while BlobPrefix elements only produce prefix names. The entry's container comes
        /// from the ContainerName attribute, or from the Container value when the attribute is
        /// missing.
        /// </summary>
        private void ParseBlobList() {
            int index;
            XOs containerName;
            containerName = new XOs();
            if (!this.l("/EnumerationResults", "ContainerName", containerName)) {
                containerName.bN(this.container);
            }
            base.U("/EnumerationResults/Blobs");
            int count;
            count = base.p();
            XOs path;
            path = new XOs();
            index = 1;
            for (; (index <= count); index = (index + 1)) {
                this.n("/EnumerationResults/Blobs", index);
                // Every property is optional: each is copied only when a() finds it under this
                // blob's path, so missing ones keep the defaults of the new YEF.
                if ((this.e("Blob", this.W()) == 0)) {
                    YEF blob;
                    path.p(base.G());
                    blob = new YEF();
                    blob.e(containerName.f());
                    if (this.a(path.f(), "/Properties/AccessTier")) {
                        blob.W(this.H());
                    }
                    if (this.a(path.f(), "/Properties/AccessTierChangeTime")) {
                        blob.S(this.H());
                    }
                    if (this.a(path.f(), "/Properties/AccessTierInferred")) {
                        blob.O(base.l());
                    }
                    if (this.a(path.f(), "/Properties/ArchiveStatus")) {
                        blob.V(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Cache-Control")) {
                        blob.d(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Content-Disposition")) {
                        blob.i(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Content-Encoding")) {
                        blob.n(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Content-Language")) {
                        blob.j(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Content-Length")) {
                        blob.k(base.k());
                    }
                    if (this.a(path.f(), "/Properties/Content-MD5")) {
                        blob.Y(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Content-Type")) {
                        blob.z(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Creation-Time")) {
                        blob.ut(this.H());
                    }
                    if (this.a(path.f(), "/Properties/Etag")) {
                        blob.uu(this.H());
                    }
                    if (this.a(path.f(), "/Properties/LeaseStatus")) {
                        blob.um((this.e("locked", this.H()) == 0));
                    }
                    if (this.a(path.f(), "/Properties/LeaseDuration")) {
                        blob.ux((this.e("infinite", this.H()) == 0));
                    }
                    if (this.a(path.f(), "/Properties/LeaseState")) {
                        blob.uC(this.ParseLeaseState(this.H()));
                    }
                    if (this.a(path.f(), "/Properties/RemainingRetentionDays")) {
                        blob.uW(this.a());
                    }
                    if (this.a(path.f(), "/Properties/Last-Modified")) {
                        blob.uR(this.FormatDate(this.H(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", this.dateFormat));
                    }
                    if (this.a(path.f(), "/Name")) {
                        blob.uS(this.H());
                    }
                    if (this.a(path.f(), "/Properties/x-ms-blob-sequence-number")) {
                        blob.uq(base.k());
                    }
                    if (this.a(path.f(), "/Snapshot")) {
                        blob.ug(this.H());
                    }
                    if (this.a(path.f(), "/Deleted")) {
                        blob.uO(base.l());
                    }
                    if (this.a(path.f(), "/Properties/DeletedTime")) {
                        blob.uB(this.H());
                    }
                    if (this.a(path.f(), "/Properties/BlobType")) {
                        blob.uV(this.ParseBlobType(this.H()));
                    }
                    this.blobs.Add(blob);
                    this.FireBlobList(blob.Ju(), blob.JK(), blob.JI(), blob.Jv(), blob.Jt(), blob.Jm(), blob.JA(), blob.JB(), blob.JN(), blob.Jg(), blob.JJ(), blob.Jw());
                    // Metadata is only raised as events, not stored on the entry. Names reported
                    // as x-ms-invalid-name are skipped. path is repointed at the Metadata node
                    // here and reset at the start of the next iteration.
                    if ((this.listWithMetadata 
                                && this.a(path.f(), "/Metadata"))) {
                        if ((base.p() > 0)) {
                            path.p(base.G());
                            int metadataCount;
                            metadataCount = base.p();
                            int metadataIndex;
                            metadataIndex = 1;
                            while ((metadataIndex <= metadataCount)) {
                                this.n(path.f(), metadataIndex);
                                if ((this.e("x-ms-invalid-name", this.W()) != 0)) {
                                    this.FireMetadataList(blob.JK(), blob.Ju(), blob.Jv(), this.W(), this.H());
                                }
                                metadataIndex = (metadataIndex + 1);
                            }
                        }
                    }
                }
                else {
                    if ((this.e("BlobPrefix", this.W()) == 0)) {
                        this.M("/EnumerationResults/Blobs", index, "/Name");
                        if (this.storePrefixList) {
                            // The prefix event fires whether or not the prefix is stored.
                            this.prefixes.i(this.H());
                        }
                        this.FirePrefixList(this.H());
                    }
                }
            }
        }
        
        /// <summary>
        /// Blocks is rebuilt from scratch: committed blocks come first as type 0, followed by
        /// uncommitted ones as type 1.
        /// </summary>
        private void ParseBlockList() {
            this.blocks.Clear();
            this.ParseBlocks("/BlockList/CommittedBlocks", 0);
            this.ParseBlocks("/BlockList/UncommittedBlocks", 1);
        }
        
        private void ParseBlocks(string path, int blockListType) {
            if (this.V(path)) {
                int count;
                int index;
                count = base.p();
                index = 1;
                for (; (index <= count); index = (index + 1)) {
                    YEq block;
                    block = new YEq();
                    this.M(path, index, "/Name");
                    // Ids from the service pass through Xf when encodeBlockIds is on, so blocks
                    // hold the same form of id that PutBlock took as input.
                    if (this.encodeBlockIds) {
                        base.N.p(this.H());
                        base.N.Xf();
                        block.T(base.N.f());
                    }
                    else {
                        block.T(this.H());
                    }
                    this.M(path, index, "/Size");
                    block.H(this.a());
                    block.X(blockListType);
                    this.blocks.Add(block);
                    this.FireBlockList(block.S(), block.W(), block.n());
                }
            }
        }
        
        /// <summary>
        /// Container counterpart of ParseBlobHeaders, filled from Gh's response headers; U() resets
        /// the object before any value is written.
        /// </summary>
        private void ParseContainerHeaders(string name, YEz info) {
            info.U();
            info.i(this.JL("ETag"));
            info.W((this.r("true", this.JL("x-ms-has-immutability-policy")) == 0));
            info.Q((this.r("true", this.JL("x-ms-has-legal-hold")) == 0));
            info.U((this.r("locked", this.JL("x-ms-lease-status")) == 0));
            info.k((this.r("infinite", this.JL("x-ms-lease-duration")) == 0));
            info.e(this.ParseLeaseState(this.JL("x-ms-lease-state")));
            info.X(this.FormatDate(this.JL("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", this.dateFormat));
            info.b(name);
            info.l(this.ParsePublicAccess(this.JL("x-ms-blob-public-access")));
        }
        
        /// <summary>
        /// Does not clear containers, so GT decides whether a page replaces or extends the list;
        /// metadata handling matches ParseBlobList.
        /// </summary>
        private void ParseContainerList() {
            int count;
            XOs path;
            base.U("/EnumerationResults/Containers");
            count = base.p();
            path = new XOs();
            int index;
            index = 1;
            for (; (index <= count); index = (index + 1)) {
                YEz info;
                this.n("/EnumerationResults/Containers", index);
                path.p(base.G());
                info = new YEz();
                if (this.a(path.f(), "/Properties/Etag")) {
                    info.i(this.H());
                }
                if (this.a(path.f(), "/Properties/HasImmutabilityPolicy")) {
                    info.W(base.l());
                }
                if (this.a(path.f(), "/Properties/HasLegalHold")) {
                    info.Q(base.l());
                }
                if (this.a(path.f(), "/Properties/LeaseStatus")) {
                    info.U((this.e("locked", this.H()) == 0));
                }
                if (this.a(path.f(), "/Properties/LeaseDuration")) {
                    info.k((this.e("infinite", this.H()) == 0));
                }
                if (this.a(path.f(), "/Properties/LeaseState")) {
                    info.e(this.ParseLeaseState(this.H()));
                }
                if (this.a(path.f(), "/Properties/Last-Modified")) {
                    info.X(this.FormatDate(this.H(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", this.dateFormat));
                }
                if (this.a(path.f(), "/Name")) {
                    info.b(this.H());
                }
                if (this.a(path.f(), "/Properties/PublicAccess")) {
                    info.l(this.ParsePublicAccess(this.H()));
                }
                this.containers.Add(info);
                this.FireContainerList(info.G(), info.i(), info.W(), info.p(), info.O());
                if ((this.listWithMetadata 
                            && this.a(path.f(), "/Metadata"))) {
                    if ((base.p() > 0)) {
                        path.p(base.G());
                        int metadataCount;
                        metadataCount = base.p();
                        int metadataIndex;
                        metadataIndex = 1;
                        while ((metadataIndex <= metadataCount)) {
                            this.n(path.f(), metadataIndex);
                            if ((this.e("x-ms-invalid-name", this.W()) != 0)) {
                                this.FireMetadataList(info.G(), "", "", this.W(), this.H());
                            }
                            metadataIndex = (metadataIndex + 1);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Missing copy headers leave these values as whatever JL returns for an absent header, so
        /// each call overwrites the previous copy's values.
        /// </summary>
        private void ReadCopyHeaders() {
            this.copyId.p(this.JL("x-ms-copy-id"));
            this.copyProgress.p(this.JL("x-ms-copy-progress"));
            this.copyStatus.p(this.JL("x-ms-copy-status"));
            this.copyStatusDesc.p(this.JL("x-ms-copy-status-description"));
        }
        
        /// <summary>
        /// Collects every x-ms-meta-* response header into items, with the 10-character prefix
        /// removed; for example "x-ms-meta-color: blue" becomes name "color" with value "blue".
        /// Items are added without clearing, so callers clear the list first.
        /// </summary>
        private void ReadMetadataHeaders(YtB items) {
            int index;
            XOs headerName;
            YXp item;
            YtB headers;
            headerName = new XOs();
            headers = this.UA();
            index = 0;
            for (; (index < headers.Count); index = (index + 1)) {
                XCC header;
                header = ((XCC)(headers[index]));
                headerName.p(header.X());
                if (headerName.bW("x-ms-meta-")) {
                    headerName.bu(10);
                    item = new YXp();
                    item.e(headerName.f());
                    item.r(header.Y());
                    items.Add(item);
                }
            }
        }
        
        /// <summary>
        /// pageRanges is rebuilt; a ClearRange child is marked as cleared, any other child is not,
        /// and both take their Start and End.
        /// </summary>
        private void ParsePageList() {
            this.pageRanges.Clear();
            base.U("/PageList");
            int count;
            count = base.p();
            int index;
            index = 1;
            for (; (index <= count); index = (index + 1)) {
                YXd range;
                range = new YXd();
                this.n("/PageList", index);
                range.i((this.e("ClearRange", this.W()) == 0));
                this.M("/PageList", index, "/Start");
                range.W(base.k());
                this.M("/PageList", index, "/End");
                range.Q(base.k());
                this.pageRanges.Add(range);
            }
        }
        
        /// <summary>
        /// Uploads one block under blockId. An explicit data buffer goes through sm directly, and a
        /// null buffer uploads inputData through UploadData. encodedId receives the id as sent.
        /// With autoAddBlocks on, the unencoded id is recorded as type 1 so O can include it later.
        /// </summary>
        private void PutBlock(string blockBlob, string blockId, XOs encodedId, Xqq data) {
            XOs url;
            url = new XOs();
            this.BuildUrl(this.container.f(), blockBlob, url);
            this.M("comp", "block");
            encodedId.d();
            if (this.encodeBlockIds) {
                encodedId.bb(blockId, ((XOh)this).X(blockId));
            }
            else {
                encodedId.p(blockId);
            }
            this.M("blockid", encodedId.f());
            this.Q("x-ms-lease-id", this.leaseId.f());
            if ((data != null)) {
                this.sm(url.f(), 5, data.M(), data.f(), false);
            }
            else {
                this.UploadData(url.f(), false);
            }
            if (this.autoAddBlocks) {
                this.X(blockId, 1);
            }
        }
        
        /// <summary>
        /// Sends inputData to url with method code 5. When allowTempFile is set, the data is
        /// non-empty or qbu exists, and bW() agrees, the data is first written to a temp file and
        /// size is taken from that file. Jp then decides whether to send from memory through sm or
        /// through k with the size given to the signer. bF and temp-file removal run in the
        /// finally, even on failure.
        /// </summary>
        private void UploadData(string url, bool allowTempFile) {
            XOs tempFile;
            bool usedTempFile;
            long size;
            this.bo();
            tempFile = new XOs();
            usedTempFile = false;
            size = this.Jt(this.inputData);
            if ((allowTempFile 
                        && (((size > 0) 
                        || (this.qbu != null)) 
                        && this.bW()))) {
                this.JV(tempFile);
                this.i(tempFile.f(), true, this.inputData, this.qbu);
                usedTempFile = true;
                size = this.Js(tempFile.f());
            }
            bool sendFromMemory;
            sendFromMemory = this.Jp(tempFile.f());
            try {
                this.Jx(size);
                if (sendFromMemory) {
                    this.sm(url, 5, this.inputData.M(), this.inputData.f(), false);
                }
                else {
                    this.signer.c(size);
                    this.k(url, 5, "");
                }
            }
            finally {
                this.bF();
                if (usedTempFile) {
                    this.JF(tempFile.f());
                }
            }
        }
        
        /// <summary>
        /// Uploads size bytes as blocks and then commits them. qbq counts bytes already sent by og,
        /// so a rerun after a failure resumes instead of restarting; qbq is reset only after the
        /// commit succeeds. qbq == 0 means a fresh upload, so old entries in blocks are dropped
        /// first.
        /// </summary>
        private void UploadInBlocks(string blob, long size) {
            XOs tempFile;
            bool usedTempFile;
            bool savedSendMetadata;
            tempFile = new XOs();
            usedTempFile = false;
            savedSendMetadata = this.sendMetadataOnPutBlockList;
            try {
                this.qbw = true;
                this.bS();
                if ((this.qbq < size)) {
                    if ((this.qbq == 0)) {
                        this.blocks.Clear();
                    }
                    if ((((size > 0) 
                                || (this.qbu != null)) 
                                && this.bW())) {
                        this.JV(tempFile);
                        this.i(tempFile.f(), true, this.inputData, this.qbu);
                        usedTempFile = true;
                        size = this.Js(tempFile.f());
                    }
                    this.uploadBlob.p(blob);
                    // Chunks go to the blob named by uploadBlob; og below handles each chunk and
                    // advances qbq.
                    this.W(size, this.inputData, tempFile.f());
                }
                // The commit follows the create-time sendMetadata choice rather than
                // sendMetadataOnPutBlockList; the saved value is put back in the finally.
                this.sendMetadataOnPutBlockList = this.sendMetadata;
                this.O(blob, "");
                this.qbq = 0;
            }
            finally {
                this.sendMetadataOnPutBlockList = savedSendMetadata;
                this.qbw = false;
                this.uploadBlob.d();
                if (usedTempFile) {
                    this.JF(tempFile.f());
                }
                this.Nh();
            }
        }
        
        /// <summary>
        /// Shared precondition for all container-scoped operations: an empty Container throws error
        /// 604 before any URL or header work.
        /// </summary>
        private void CheckContainer() {
            if ((this.container.V() == 0)) {
                throw new XOr(604, "The Container property must be set before calling this method.");
            }
        }
        
        /// <summary>
        /// Per-chunk hook for block uploads. autoAddBlocks and encodeBlockIds are forced on so
        /// every chunk is recorded for the commit, whatever the caller chose, and are restored
        /// afterwards. qbq grows by data.f() only after PutBlock returns, so a failed block is not
        /// counted.
        /// </summary>
        protected internal override void og(Xqq data, long offset) {
            bool savedAutoAddBlocks;
            bool savedEncodeBlockIds;
            savedAutoAddBlocks = this.autoAddBlocks;
            savedEncodeBlockIds = this.encodeBlockIds;
            this.autoAddBlocks = (this.encodeBlockIds = true);
            try {
                XOs blockId;
                blockId = new XOs();
                this.Jk(blockId);
                this.PutBlock(this.uploadBlob.f(), blockId.f(), base.N, data);
                this.qbq = (this.qbq + data.f());
            }
            finally {
                this.autoAddBlocks = savedAutoAddBlocks;
                this.encodeBlockIds = savedEncodeBlockIds;
            }
        }
        
        /// <summary>
        /// With skipExisting, a parameter whose name G finds already in qbv is left out, so values
        /// set earlier in the request win.
        /// </summary>
        private void AddQueryParams(bool skipExisting) {
            int index;
            index = 0;
            for (; (index < this.queryParams.Count); index = (index + 1)) {
                YEp param;
                param = ((YEp)(this.queryParams[index]));
                if ((skipExisting 
                            && this.G(this.qbv, param.d()))) {
                    continue;
                }
                this.M(param.d(), param.T());
            }
        }
        
        /// <summary>
        /// A leading '?' and anything before it are dropped from the signature; for example
        /// "?sv=x&amp;sig=y" appended to ".../c" gives ".../c?sv=x&amp;sig=y", and to a URL that
        /// already has a query it joins with '&amp;'.
        /// </summary>
        private void AppendSharedAccessSignature(XOs url) {
            if ((((XOh)this).X(this.GC()) > 0)) {
                int position;
                XOs signature;
                signature = new XOs();
                signature.p(this.GC());
                position = signature.bi('?');
                if ((position > -1)) {
                    signature.bu((position + 1));
                }
                position = url.bi('?');
                if ((position == -1)) {
                    url.b("?");
                }
                else {
                    url.b("&");
                }
                url.b(signature.f());
            }
        }
        
        private void BuildSignedUrl(string url, XOs result) {
            result.p(url);
            result.i();
            int queryStart;
            queryStart = result.bi('?');
            if ((queryStart > -1)) {
                XOK pairs;
                pairs = new XOK();
                this.p(result.be((queryStart + 1)), "&", pairs);
                result.e(0, queryStart);
                XOs name;
                XOs value;
                name = new XOs();
                value = new XOs();
                int index;
                index = 0;
                for (; (index < pairs.b()); index = (index + 1)) {
                    name.p(pairs.p(index));
                    int separator;
                    separator = name.bi('=');
                    // A pair with no '=' or with '=' as its last character keeps the name with an
                    // empty value; a value is only decoded through XX when text follows the '='.
                    if (((separator < 0) 
                                || (separator >= (name.V() - 1)))) {
                        value.d();
                        if ((separator > 0)) {
                            name.e(0, separator);
                        }
                    }
                    else {
                        if ((separator > 0)) {
                            value.p(name.be((separator + 1)));
                            value.XX();
                            name.e(0, separator);
                        }
                        else {
                            continue;
                        }
                    }
                    this.M(name.f(), value.f());
                }
            }
            int paramIndex;
            paramIndex = 0;
            for (; (paramIndex < this.qbv.Count); paramIndex = (paramIndex + 1)) {
                YEp param;
                param = ((YEp)(this.qbv[paramIndex]));
                result.d(((paramIndex > 0) ? '&' : '?'));
                result.bL(param.d());
                result.d('=');
                result.bL(param.T());
            }
        }
        
        /// <summary>
        /// x-ms-version is added first, then one header for each otherHeaders line with a colon:
        /// the name is the text before the colon and the value the rest after p(). A line without a
        /// colon is joined to the previous header's value with a space, so "X-A: 1" followed by "
        /// more" gives "1 more". Such lines before the first header are dropped.
        /// </summary>
        private void AddRequestHeaders() {
            XOs line;
            line = new XOs();
            this.b("x-ms-version", this.apiVersion.f());
            Xqz reader;
            reader = new Xqz();
            XzY header;
            header = null;
            reader.i(this.otherHeaders.f(), "\r\n");
            reader.f(true);
            while (reader.H()) {
                line.p(reader.W());
                int colon;
                colon = line.bi(':');
                if ((colon >= 0)) {
                    header = new XzY();
                    header.i(line.f(), colon);
                    line.bx((colon + 1));
                    line.p();
                    header.M(line.f());
                    base.g.Add(header);
                }
                else {
                    if ((header != null)) {
                        line.p();
                        header.f(" ");
                        header.f(line.f());
                    }
                }
            }
        }
        
        /// <summary>
        /// An explicit authorization value wins. Next comes the authorizer's value when it has one.
        /// Otherwise the signer computes a value from the method name, the signed URL, the query
        /// parameters and the headers in g, so headers must be complete before this runs.
        /// </summary>
        private void SetAuthorization(int method, string url) {
            if ((this.authorization.V() == 0)) {
                if ((((XOh)this).X(this.authorizer.X()) > 0)) {
                    base.Aw(this.authorizer.X());
                    return;
                }
                XOs methodName;
                XOs value;
                methodName = new XOs();
                value = new XOs();
                this.W(method, methodName);
                this.signer.i(this.account.f(), this.accessKey.f());
                this.signer.T(methodName.f(), url, this.qbv, base.g, value);
                base.Aw(value.f());
                return;
            }
            base.Aw(this.authorization.f());
        }
        
        /// <summary>
        /// Flattens g into "Name: value\r\n" lines and hands the text to iM in one call.
        /// </summary>
        private void SetRequestHeaders() {
            XOs headers;
            YEp header;
            headers = new XOs();
            int index;
            index = 0;
            for (; (index < base.g.Count); index = (index + 1)) {
                header = ((YEp)(base.g[index]));
                headers.b(header.d());
                headers.b(": ");
                headers.b(header.T());
                headers.b("\r\n");
            }
            base.iM(headers.f());
        }
        
        /// <summary>
        /// Common send path for every request in this class. A negative ao means the whole array.
        /// The order matters: query parameters and headers must be in place before
        /// SetAuthorization, because the signature covers the final URL and the header list. The
        /// finally always runs bj() and Nh(), and runs bS() only outside a qbw block sequence.
        /// </summary>
        protected internal override void sm(string ac, int ae, byte[] ak, int ao, bool au) {
            if ((ao < 0)) {
                ao = ak.Length;
            }
            // The authorizer refreshes its value only when it reports both a() and H() and no
            // access key or explicit authorization is set, since either of those would override it
            // in SetAuthorization.
            if ((((this.authorizer.a() 
                        && this.authorizer.H()) 
                        && (this.authorization.V() == 0)) 
                        && (this.accessKey.V() == 0))) {
                this.authorizer.f(false);
                base.Aw(this.authorizer.X());
            }
            try {
                XOs signedUrl;
                signedUrl = new XOs();
                this.AddQueryParams(false);
                this.BuildSignedUrl(ac, signedUrl);
                this.AddRequestHeaders();
                // The body length is given to the signer only when there is a body; UploadData
                // does the same with the file size before calling k.
                if ((ao > 0)) {
                    this.signer.c(ao);
                }
                this.SetAuthorization(ae, signedUrl.f());
                this.SetRequestHeaders();
                base.pr(signedUrl.f());
                this.V(ak, 0, ao);
                this.U(ae, au);
            }
            finally {
                if (!this.qbw) {
                    this.bS();
                }
                this.bj();
                this.Nh();
            }
        }
        
        /// <summary>
        /// Clears the authorization value, the header text and the other per-request values set
        /// through Aw, pk, iM and AJ, so nothing carries into the next request.
        /// </summary>
        protected internal override void Nh() {
            base.Nh();
            base.Aw("");
            base.pk("");
            base.iM("");
            base.AJ("");
        }
        
        /// <summary>
        /// Checks the x-ms-error-code header; with none present this returns and the response is
        /// treated as a success. Otherwise the code and the text from pV(Mp()) form the message. An
        /// AuthenticationFailed message throws error 603, any other throws 600, and a message that
        /// failed to build throws nothing.
        /// </summary>
        protected internal override void NI() {
            string errorCode;
            errorCode = this.JL("x-ms-error-code");
            if ((((XOh)this).X(errorCode) <= 0)) {
                return;
            }
            XOs message;
            message = new XOs();
            try {
                message.j("Server Error [%s]: ", new object[] {
                            errorCode});
                message.b(this.pV(this.Mp()));
            }
            catch (System.Exception ) {
            }
            if ((message.V() > 0)) {
                if (message.bF("AuthenticationFailed")) {
                    throw new XOr(603, message.f());
                }
                throw new XOr(600, message.f());
            }
        }
        
        /// <summary>
        /// Builds an error from an XML error body. /Error/Code is required; Message, Reason,
        /// HeaderName and QueryParameterName are appended when present. For example, a body with
        /// code BlobNotFound and message M gives "Server Error [BlobNotFound]: M". It always
        /// throws: 603 for AuthenticationFailed, 600 otherwise, including when the body cannot be
        /// parsed.
        /// </summary>
        protected internal override void NP(XOs ac) {
            XOs message;
            message = new XOs();
            base.S();
            try {
                this.qch.W(ac.f());
                this.qch.b();
                base.U("/Error/Code");
                message.j("Server Error [%s]", new object[] {
                            this.H()});
                if (this.V("/Error/Message")) {
                    message.b(": ");
                    message.b(this.H());
                }
                if (this.V("/Error/Reason")) {
                    message.b(" (Reason: ");
                    message.b(this.H());
                    message.d(')');
                }
                if (this.V("/Error/HeaderName")) {
                    message.b(" (HeaderName: ");
                    message.b(this.H());
                    message.d(')');
                }
                if (this.V("/Error/QueryParameterName")) {
                    message.b(" (QueryParameterName: ");
                    message.b(this.H());
                    message.d(')');
                }
            }
            catch (System.Exception ) {
                message.p("Unable to parse the response error from the received data.");
            }
            if (message.bF("AuthenticationFailed")) {
                throw new XOr(603, message.f());
            }
            throw new XOr(600, message.f());
        }
        
        /// <summary>
        /// Each Fire* method forwards its arguments unchanged to the owner's handler and does
        /// nothing when the owner does not implement YdU.
        /// </summary>
        public void FireBlobList(string ac, string ae, int ak, string ao, long au, string bc, string bd, string be, string bf, bool bg, bool bl, int bp) {
            if ((this.events != null)) {
                this.events.FireBlobList(ac, ae, ak, ao, au, bc, bd, be, bf, bg, bl, bp);
            }
        }
        
        public void FireBlockList(string ac, int ae, int ak) {
            if ((this.events != null)) {
                this.events.FireBlockList(ac, ae, ak);
            }
        }
        
        public void FireContainerList(string ac, string ae, string ak, bool ao, int au) {
            if ((this.events != null)) {
                this.events.FireContainerList(ac, ae, ak, ao, au);
            }
        }
        
        public override void FireFragmentComplete(int ac, int ae, bool[] ak) {
            if ((this.events != null)) {
                this.events.FireFragmentComplete(ac, ae, ak);
            }
        }
        
        public void FireMetadataList(string ac, string ae, string ak, string ao, string au) {
            if ((this.events != null)) {
                this.events.FireMetadataList(ac, ae, ak, ao, au);
            }
        }
        
        public void FirePrefixList(string ac) {
            if ((this.events != null)) {
                this.events.FirePrefixList(ac);
            }
        }
    }
}
