/*
 * Acts as a client for a blob storage REST service, keeping connection settings (account, access
 * key, endpoint, container, lease, snapshot, headers) and result collections in fields that
 * persist between calls until Reset or iO restores defaults. Each public operation checks its
 * arguments, builds a URL with BuildUrl, registers query parameters and headers, and hands off to
 * the base-class request machinery, which routes back into the ce override to merge query
 * parameters, add headers, sign and send. Responses are read from headers (ReadBlobProperties,
 * ReadCopyStatus, ReadMetadataHeaders) or XML (ParseBlobList, ParseBlockLists, ParsePageRanges and
 * others). The parsers fill the collections and raise Fire* events on the owner when it implements
 * ape. Large block uploads go through UploadInBlocks, where the Oy callback puts each chunk as a
 * block and K(blob, "") commits them.
 */
using System;
namespace cs220U {
    /// <summary>
    /// Implements ape itself so that the Fire* methods at the end can forward events to an owner
    /// that also implements ape.
    /// </summary>
    internal class aGR : ats, ape, GzL, GRq {
        /// <summary>
        /// Stays -1 after Reset; PG(string) sets it from the x-ms-blob-committed-block-count
        /// header, and the config entry "AppendedBlockCount" can only read it.
        /// </summary>
        private long appendedBlockCount;
        /// <summary>
        /// When true, PutBlockInternal adds each block it puts to blocks as type 1 (Uncommitted),
        /// so a later K(blob, "") commits it without the caller listing IDs; Oy forces it on for
        /// each staged chunk.
        /// </summary>
        private bool autoAddBlocks;
        /// <summary>
        /// Controls whether block IDs go through encodedId.Z in PutBlockInternal, block.M in the K
        /// block list body, and the base.r.AA step in ParseBlockListSection, or are passed through
        /// as given.
        /// </summary>
        private bool encodeBlockIds;
        private bool includeSnapshots;
        private bool includeSoftDeleted;
        private bool includeUncommittedBlobs;
        /// <summary>
        /// Set only by M(...) after a lease break (action 4) from the x-ms-lease-time header; any
        /// other lease action resets it to -1.
        /// </summary>
        private int leaseBreakPeriod;
        private bool listWithMetadata;
        /// <summary>
        /// -1 means no maxresults query parameter is sent by Sh or ST; SetMaxResults keeps it at -1
        /// or within 1 to 5000.
        /// </summary>
        private int maxResults;
        private bool sendMetadata;
        private bool sendMetadataOnCopy;
        private bool sendMetadataOnPutBlockList;
        private bool sendMetadataOnSnapshot;
        /// <summary>
        /// Block blob uploads from S() with more data than this are split into blocks; -1 turns
        /// splitting off. Reset sets it to 268435456 (256 * 1024 * 1024).
        /// </summary>
        private long simpleUploadLimit;
        /// <summary>
        /// When true, BlobPrefix names from Sh are kept in prefixList, and they build up across
        /// pages because Sh only clears the list on a first page.
        /// </summary>
        private bool storePrefixList;
        private bool useSsl;
        /// <summary>
        /// Produces the shared key signature in SetAuthorization and the SAS signature in p(); the
        /// "LastStringToSign" entry reads its K() result.
        /// </summary>
        private aGo signer;
        /// <summary>
        /// Gives SetAuthorization an authorization value when none is set explicitly, and gets
        /// first claim on config entries that Xd does not handle itself.
        /// </summary>
        private akw authProvider;
        /// <summary>
        /// Result collections filled from responses; each operation that fills one clears it first,
        /// except blobs and containers during paged continuations in Sh and ST.
        /// </summary>
        private aet accessPolicies = new aet();
        private aet blobs = new aet();
        private aet blocks = new aet();
        private aet containers = new aet();
        private aet metadata = new aet();
        private aet pageRanges = new aet();
        private aet queryParams = new aet();
        private GFk accessKey = new GFk();
        private GFk account = new GFk();
        private GFk apiVersion = new GFk();
        private Gzw blobData = new Gzw();
        private GFk blobDelimiter = new GFk();
        private GFk blobMarker = new GFk();
        private GFk blockListSeparator = new GFk();
        private GFk container = new GFk();
        private GFk containerMarker = new GFk();
        private GFk copyId = new GFk();
        private GFk copyProgress = new GFk();
        private GFk copySourceUrl = new GFk();
        private GFk copyStatus = new GFk();
        private GFk copyStatusDesc = new GFk();
        /// <summary>
        /// Goes between "&lt;account&gt;.blob" and the path in every URL BuildUrl produces; the K
        /// setter keeps it non-empty and free of a trailing '/'.
        /// </summary>
        private GFk endpoint = new GFk();
        private GFk ifMatch = new GFk();
        private GFk leaseId = new GFk();
        private GFk dateFormat = new GFk();
        private GFk prefix = new GFk();
        private GFN prefixList = new GFN();
        private GFk previousSnapshot = new GFk();
        /// <summary>
        /// Settable only through the "SharedAccessSignature" config entry;
        /// AppendSharedAccessSignature adds it to every URL BuildUrl builds, including copy source
        /// URLs.
        /// </summary>
        private GFk sharedAccessSignature = new GFk();
        private GFk snapshot = new GFk();
        private GFk authorization = new GFk();
        private GFk otherHeaders = new GFk();
        /// <summary>
        /// Stays null unless the owner implements ape; when null, every Fire* method does nothing.
        /// </summary>
        private ape listener = null;

        /// <summary>
        /// Holds the target blob name only while UploadInBlocks runs, so that each Oy callback
        /// knows which blob its block belongs to; the finally block there empties it again.
        /// </summary>
        private GFk uploadBlobName = new GFk();

        /// <summary>
        /// listener, signer and authProvider have to exist before Reset runs, because Reset calls
        /// authProvider.E; the constructor then resets the provider credentials once more through
        /// Reset.
        /// </summary>
        public aGR(object owner, object config) : base(owner, config) {
            if (owner is ape) listener = (ape)owner;
            signer = new aGo(config);
            authProvider = new akw(null, config, this);
            authProvider.E("", "", "");
            Reset();
        }

        public string a() {
            return accessKey.M();
        }

        public void E(string value) {
            accessKey.f(value);
        }

        public aet f() {
            return accessPolicies;
        }

        public string C() {
            return account.M();
        }

        public void t(string value) {
            account.f(value);
        }

        public string W() {
            return apiVersion.M();
        }

        public void W(string value) {
            apiVersion.f(value);
        }

        public string j() {
            return authorization.M();
        }

        public void b(string value) {
            authorization.f(value);
        }

        public aet o() {
            return blobs;
        }

        public byte[] D() {
            return blobData.l();
        }

        public void Q(byte[] value) {
            blobData.N(value);
        }

        public string b() {
            return blobDelimiter.M();
        }

        public void j(string value) {
            blobDelimiter.f(value);
        }

        public string I() {
            return blobMarker.M();
        }

        public void u(string value) {
            blobMarker.f(value);
        }

        public aet r() {
            return blocks;
        }

        public string l() {
            return container.M();
        }

        /// <summary>
        /// Besides storing the name, the setter applies container.N("/", "") and container.f() to
        /// it, so the stored value can differ from what was passed in.
        /// </summary>
        public void Y(string value) {
            container.f(value);
            container.N("/", "");
            container.f();
        }

        public aet Z() {
            return containers;
        }

        public string Sg() {
            return containerMarker.M();
        }

        public void G(string value) {
            containerMarker.f(value);
        }

        public string SS() {
            return endpoint.M();
        }

        /// <summary>
        /// The stored value goes through endpoint.u() first. An empty result falls back to the
        /// default suffix so BuildUrl still yields a host, and a trailing '/' is cut off because
        /// BuildUrl adds its own '/' after the endpoint.
        /// </summary>
        public void K(string value) {
            endpoint.f(value);
            endpoint.u();
            if (endpoint.I() == 0) {
                endpoint.f(".core.windows.net");
            } else if (endpoint.ww("/")) {
                endpoint.E(0, endpoint.I() - 1);
            }
        }

        public string SX() {
            return leaseId.M();
        }

        public void N(string value) {
            leaseId.f(value);
        }

        /// <summary>
        /// Private pair used by the "MaxResults" config entry, so the range check applies whenever
        /// the value is set through Xd.
        /// </summary>
        private int GetMaxResults() {
            return maxResults;
        }

        /// <summary>
        /// Accepts -1 or 1..5000; for example 0, -2 and 5001 throw error 202, while 1 and 5000 are
        /// stored.
        /// </summary>
        private void SetMaxResults(int value) {
            if (!(value == -1 || value >= 1) || value > 5000) throw new GFF(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
            maxResults = value;
        }

        public aet Sf() {
            return metadata;
        }

        public string SC() {
            return otherHeaders.M();
        }

        public void H(string value) {
            otherHeaders.f(value);
        }

        public aet Sn() {
            return pageRanges;
        }

        public string SW() {
            return prefix.M();
        }

        public void Z(string value) {
            prefix.f(value);
        }

        public aet Sm() {
            return queryParams;
        }

        /// <summary>
        /// Reads and writes qik, which PK sends as "bytes=" plus this value in x-ms-range when it
        /// is non-empty.
        /// </summary>
        public string Se() {
            return qik.M();
        }

        public void PE(string value) {
            qik.f(value);
        }

        public string Sj() {
            return sharedAccessSignature.M();
        }

        public long SP() {
            return simpleUploadLimit;
        }

        /// <summary>
        /// Accepts -1 through 5368709120 (5 * 1024^3), the same bound S() enforces on a direct
        /// upload when splitting is off; -2 or anything larger throws 202.
        /// </summary>
        public void Pt(long value) {
            if (value < -1L || value > 5368709120L) throw new GFF(202, "Invalid SimpleUploadLimit value.");
            simpleUploadLimit = value;
        }

        public string Sy() {
            return snapshot.M();
        }

        public void PW(string value) {
            snapshot.f(value);
        }

        public bool So() {
            return storePrefixList;
        }

        public void Pb(bool value) {
            storePrefixList = value;
        }

        public bool SU() {
            return useSsl;
        }

        public void PQ(bool value) {
            useSsl = value;
        }

        public aNR SD() {
            return authProvider.H();
        }

        /// <summary>
        /// The base reset runs first so that the local defaults in Reset are the ones left in
        /// place.
        /// </summary>
        public override void iO() {
            base.iO();
            Reset();
        }

        /// <summary>
        /// Restores every setting and collection this class owns to its default, so one instance
        /// can be reused for an unrelated account or container. Markers, lease ID, snapshot and the
        /// authorization override are all emptied, so a paged listing starts over afterwards.
        /// </summary>
        private void Reset() {
            appendedBlockCount = -1L;
            autoAddBlocks = true;
            encodeBlockIds = true;
            // qih and qiu are not declared in this class; Reset sets them alongside its own
            // fields.
            qih = 104857600;
            includeSnapshots = false;
            includeSoftDeleted = false;
            includeUncommittedBlobs = false;
            leaseBreakPeriod = -1;
            listWithMetadata = false;
            maxResults = -1;
            prefixList.K();
            qiu = true;
            sendMetadata = false;
            sendMetadataOnCopy = false;
            sendMetadataOnPutBlockList = false;
            sendMetadataOnSnapshot = false;
            // Default split threshold of 256 * 1024 * 1024 bytes; S() only sends larger block
            // blobs in blocks.
            simpleUploadLimit = 268435456L;
            storePrefixList = false;
            useSsl = true;
            accessKey.E();
            accessPolicies.Clear();
            account.E();
            apiVersion.f("2019-12-12");
            blobs.Clear();
            blobData.v();
            blobDelimiter.E();
            blobMarker.E();
            blocks.Clear();
            blockListSeparator.f(",");
            container.E();
            containers.Clear();
            containerMarker.E();
            copyId.E();
            copyProgress.E();
            copySourceUrl.E();
            copyStatus.E();
            copyStatusDesc.E();
            dateFormat.E();
            // The default endpoint suffix, also used by K when it is handed an empty value.
            endpoint.f(".core.windows.net");
            ifMatch.E();
            leaseId.E();
            metadata.Clear();
            uploadBlobName.E();
            prefix.E();
            previousSnapshot.E();
            pageRanges.Clear();
            queryParams.Clear();
            sharedAccessSignature.E();
            snapshot.E();
            authorization.E();
            otherHeaders.E();
            // Empties the auth provider's three credential values, as the constructor does.
            authProvider.E("", "", "");
        }

        /// <summary>
        /// Handles named config entries. When entry.S() is true the current value is returned,
        /// otherwise the value from entry is stored and "" is returned. Read-only names match only
        /// when entry.S() is true, so a set on them falls through to authProvider and base.Xd.
        /// Indexed names take their index from entry.C() and throw 605 when it is outside the
        /// collection.
        /// </summary>
        protected internal override string Xd(GFB entry) {
            if (entry.E("APIVersion")) {
                if (entry.S()) return this.W();
                W(entry.N());
            } else {
                if (entry.E("AppendedBlockCount") && entry.S()) {
                    return appendedBlockCount.ToString() ?? "";
                }

                if (entry.E("AutoAddBlocks")) {
                    if (entry.S()) return autoAddBlocks ? "True" : "False";
                    autoAddBlocks = entry.b();
                } else {
                    if (entry.E("BlobAccessTier") && entry.S()) {
                        int index = entry.C();
                        // The index has to satisfy 0 <= index < blobs.Count; with three listed
                        // blobs, index 3 or -1 throws 605.
                        if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                        return ((aGd)blobs[index]).AF();
                    }

                    if (entry.E("BlobAccessTierChanged") && entry.S()) {
                        int index = entry.C();
                        if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                        return ((aGd)blobs[index]).Az();
                    }

                    if (entry.E("BlobAccessTierInferred") && entry.S()) {
                        int index = entry.C();
                        if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                        return ((aGd)blobs[index]).sT() ? "True" : "False";
                    }

                    if (entry.E("BlobArchiveStatus") && entry.S()) {
                        int index = entry.C();
                        if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                        return ((aGd)blobs[index]).sc();
                    }

                    // Unlike the read-only blob entries, this one also allows setting. The change
                    // goes into the stored blob entry, and PH later sends the content headers from
                    // that entry.
                    if (entry.E("BlobCacheControl")) {
                        int index = entry.C();
                        if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                        aGd blob = (aGd)blobs[index];
                        if (entry.S()) return blob.sO();
                        blob.AA(entry.N());
                    } else if (entry.E("BlobContentLanguage")) {
                        int index = entry.C();
                        if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                        aGd blob = (aGd)blobs[index];
                        if (entry.S()) return blob.sX();
                        blob.Am(entry.N());
                    } else {
                        if (entry.E("BlobRetentionDaysLeft") && entry.S()) {
                            int index = entry.C();
                            if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                            return ((aGd)blobs[index]).sm().ToString() ?? "";
                        }

                        if (entry.E("BlobSoftDeleteTime") && entry.S()) {
                            int index = entry.C();
                            if (index < 0 || !(index < blobs.Count)) throw new GFF(605, "Invalid index.");
                            return ((aGd)blobs[index]).sd();
                        }

                        // The separator ParseBlockListString uses to split a block list string;
                        // Reset sets it to ",".
                        if (entry.E("BlockListStringSeparator")) {
                            if (entry.S()) return blockListSeparator.M();
                            blockListSeparator.f(entry.N());
                        } else {
                            if (entry.E("CopyId") && entry.S()) {
                                return copyId.M();
                            }

                            if (entry.E("CopyProgress") && entry.S()) {
                                return copyProgress.M();
                            }

                            if (entry.E("CopyStatus") && entry.S()) {
                                return copyStatus.M();
                            }

                            if (entry.E("CopySourceURL")) {
                                if (entry.S()) return copySourceUrl.M();
                                copySourceUrl.f(entry.N());
                            } else {
                                if (entry.E("CopyStatusDesc") && entry.S()) {
                                    return copyStatusDesc.M();
                                }

                                if (entry.E("EncodeBlockIds")) {
                                    if (entry.S()) return encodeBlockIds ? "True" : "False";
                                    encodeBlockIds = entry.b();
                                } else if (entry.E("Endpoint")) {
                                    if (entry.S()) return SS();
                                    K(entry.N());
                                } else if (entry.E("IfMatch")) {
                                    if (entry.S()) return ifMatch.M();
                                    ifMatch.f(entry.N());
                                } else if (entry.E("IncludeSnapshots")) {
                                    if (entry.S()) return includeSnapshots ? "True" : "False";
                                    includeSnapshots = entry.b();
                                } else if (entry.E("IncludeSoftDeleted")) {
                                    if (entry.S()) return includeSoftDeleted ? "True" : "False";
                                    includeSoftDeleted = entry.b();
                                } else if (entry.E("IncludeUncommittedBlobs")) {
                                    if (entry.S()) return includeUncommittedBlobs ? "True" : "False";
                                    includeUncommittedBlobs = entry.b();
                                } else {
                                    // Returns the last string the signer built, so a caller can
                                    // compare signing input when the service rejects a signature.
                                    if (entry.E("LastStringToSign") && entry.S()) {
                                        return signer.K();
                                    }

                                    if (entry.E("LeaseBreakPeriod") && entry.S()) {
                                        return leaseBreakPeriod.ToString() ?? "";
                                    }

                                    if (entry.E("ListWithMetadata")) {
                                        if (entry.S()) return listWithMetadata ? "True" : "False";
                                        listWithMetadata = entry.b();
                                    } else if (entry.E("MaxResults")) {
                                        // Setting goes through SetMaxResults, so an out-of-range
                                        // value throws 202 here as it would through the setter.
                                        if (entry.S()) return GetMaxResults().ToString() ?? "";
                                        SetMaxResults(entry.l());
                                    } else {
                                        if (entry.E("PageRangeCleared") && entry.S()) {
                                            int index = entry.C();
                                            if (index < 0 || !(index < pageRanges.Count)) throw new GFF(605, "Invalid index.");
                                            return ((aGs)pageRanges[index]).AF() ? "True" : "False";
                                        }

                                        // The index is checked against prefixList.M() rather than
                                        // a collection Count, because prefixes live in a GFN list.
                                        if (entry.E("Prefix") && entry.S()) {
                                            int index = entry.C();
                                            if (index < 0 || !(index < prefixList.M())) throw new GFF(605, "Invalid index.");
                                            return prefixList.E(index);
                                        }

                                        if (entry.E("PrefixCount") && entry.S()) {
                                            return prefixList.M().ToString() ?? "";
                                        }

                                        if (entry.E("PreviousSnapshot")) {
                                            if (entry.S()) return previousSnapshot.M();
                                            previousSnapshot.f(entry.N());
                                        } else if (entry.E("SendMetadata")) {
                                            if (entry.S()) return sendMetadata ? "True" : "False";
                                            sendMetadata = entry.b();
                                        } else if (entry.E("SendMetadataOnCopy")) {
                                            if (entry.S()) return sendMetadataOnCopy ? "True" : "False";
                                            sendMetadataOnCopy = entry.b();
                                        } else if (entry.E("SendMetadataOnPutBlockList")) {
                                            if (entry.S()) return sendMetadataOnPutBlockList ? "True" : "False";
                                            sendMetadataOnPutBlockList = entry.b();
                                        } else if (entry.E("SendMetadataOnSnapshot")) {
                                            if (entry.S()) return sendMetadataOnSnapshot ? "True" : "False";
                                            sendMetadataOnSnapshot = entry.b();
                                        } else if (entry.E("SharedAccessSignature")) {
                                            if (entry.S()) return sharedAccessSignature.M();
                                            sharedAccessSignature.f(entry.N());
                                        } else if (entry.E("SimpleUploadLimit")) {
                                            // Setting goes through Pt, so the -1..5368709120 range
                                            // check applies here as well.
                                            if (entry.S()) return SP().ToString() ?? "";
                                            Pt(entry.W());
                                        } else if (entry.E("StorePrefixList")) {
                                            if (entry.S()) return So() ? "True" : "False";
                                            Pb(entry.b());
                                        } else if (entry.E("DateFormat")) {
                                            if (entry.S()) return dateFormat.M();
                                            dateFormat.f(entry.N());
                                        } else {
                                            // Names not matched above go to authProvider first;
                                            // when it claims the entry, its answer is returned and
                                            // base.Xd is never reached.
                                            if (authProvider != null && authProvider.t(entry)) {
                                                return authProvider.u(entry);
                                            }

                                            // A LogLevel set is handed to authProvider as well as
                                            // to the base class so both log at the same level; a
                                            // query only asks the base class.
                                            if (entry.E("LogLevel")) {
                                                if (entry.S()) return base.Xd(entry);
                                                authProvider.u(entry);
                                                return base.Xd(entry);
                                            }

                                            return base.Xd(entry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached after a successful set; a set returns "" rather than the new value.
            return "";
        }

        /// <summary>
        /// Aborts a pending copy using the ID v() returned. Destination blob and copy ID are
        /// required, and the lease ID goes along for a leased destination.
        /// </summary>
        public void E(string destBlob, string abortCopyId) {
            CheckContainer();
            AX(destBlob, "DestBlob must be specified when calling this method.", true);
            Au(abortCopyId, "CopyId must be specified when calling this method.");
            GFk url = new GFk();
            BuildUrl(container.M(), destBlob, url);
            As("comp", "copy");
            As("copyid", abortCopyId);
            AX("x-ms-copy-action", "abort");
            AM("x-ms-lease-id", leaseId.M());
            E(url.M(), 5, "");
        }

        /// <summary>
        /// Only adds a local entry and makes no request. 0, 1 and 2 become Committed, Uncommitted
        /// and Latest when K writes the block list body, and anything else throws 202.
        /// </summary>
        public void G(string id, int blockListType) {
            Au(id, "Id must be specified when calling this method.");
            if (blockListType < 0 || blockListType > 2) throw new GFF(202, "BlockListType must be 0, 1, or 2.");
            aGM block = new aGM();
            block.K(id);
            block.I(blockListType);
            blocks.Add(block);
        }

        /// <summary>
        /// Adds a local metadata item; AddMetadataHeaders adds the "x-ms-meta-" prefix when the
        /// name does not already have it.
        /// </summary>
        public void C(string name, string value) {
            aGy item = new aGy();
            item.H(name);
            item.W(value);
            metadata.Add(item);
        }

        public void u(string name, string value) {
            Y(queryParams, name, value, false);
        }

        /// <summary>
        /// Sends blobData as one append block. UploadData gets allowStaging false, so the data is
        /// never staged first, and If-Match ties the append to the caller's ETag when one is set.
        /// </summary>
        public void Pj(string appendBlob) {
            CheckContainer();
            AX(appendBlob, "AppendBlob must be specified when calling this method.", true);
            GFk url = new GFk();
            BuildUrl(container.M(), appendBlob, url);
            As("comp", "appendblock");
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            UploadData(url.M(), false);
        }

        /// <summary>
        /// ce later checks authProvider.b() and authProvider.p(), and when no authorization or
        /// access key is set it turns the flag off and re-applies authProvider.S().
        /// </summary>
        public void Sb() {
            authProvider.p(true);
            base.wq(authProvider.S());
        }

        /// <summary>
        /// Clears a page range in place. The end is inclusive: byteOffset 1024 with pageCount 2
        /// gives rangeEnd 1024 + 2 * 512 - 1 = 2047, sent as "bytes=1024-2047". A byteOffset of 100
        /// or a pageCount of 0 throws 202 before any request.
        /// </summary>
        public void C(string pageBlob, long byteOffset, long pageCount) {
            CheckContainer();
            AX(pageBlob, "PageBlob must be specified when calling this method.", true);
            if (byteOffset < 0L || byteOffset % 512L != 0L) throw new GFF(202, "ByteOffset must be greater than or equal to 0, and a multiple of 512.");
            if (pageCount < 1L) throw new GFF(202, "PageCount must be greater than or equal to 1.");
            GFk url = new GFk();
            // Computed in long, so large offsets and counts do not overflow the int range.
            long rangeEnd = byteOffset + pageCount * 512L - 1L;
            BuildUrl(container.M(), pageBlob, url);
            As("comp", "page");
            AX("x-ms-page-write", "clear");
            base.r.I("bytes=%lld-%lld", new object[] { byteOffset, rangeEnd });
            AX("x-ms-range", base.r.M());
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            E(url.M(), 5, "");
        }

        /// <summary>
        /// Starts a server-side copy. With CopySourceURL set, that URL is the source and no source
        /// container is required. Otherwise the source is srcBlob in Container, and an https URL is
        /// built for it. The return value is the copy ID while the copy is still pending, and ""
        /// when the service reports any other status.
        /// </summary>
        public string v(string srcBlob, string destBlob, string destContainer) {
            if (copySourceUrl.I() == 0) {
                CheckContainer();
                AX(srcBlob, "SrcBlob must be specified when calling this method.", true);
            } else if (container.I() == 0 && ((GFe)this).E(destContainer) == 0) throw new GFF(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
            AX(destBlob, "DestBlob must be specified when calling this method.", true);
            GFk url = new GFk();
            if (copySourceUrl.I() > 0) {
                AX("x-ms-copy-source", copySourceUrl.M());
            } else {
                // The source URL always uses https; useSsl is restored in finally so a failing
                // BuildUrl cannot leave it switched on.
                bool savedUseSsl = useSsl;
                useSsl = true;
                try {
                    BuildUrl(container.M(), srcBlob, url);
                } finally {
                    useSsl = savedUseSsl;
                }

                // BuildUrl may already have added a SAS query, so the snapshot is joined with '&'
                // in that case and '?' otherwise.
                if (snapshot.I() > 0) {
                    url.M(url.wY('?') == -1 ? "?snapshot=" : "&snapshot=");
                    url.wA(snapshot.M());
                }

                AX("x-ms-copy-source", url.M());
            }

            // A non-empty destContainer wins over Container, so one call can copy between
            // containers.
            base.r.f(((GFe)this).E(destContainer) > 0 ? destContainer : container.M());
            base.r.f();
            BuildUrl(base.r.M(), destBlob, url);
            AM("x-ms-lease-id", leaseId.M());
            if (sendMetadataOnCopy) {
                AddMetadataHeaders(metadata);
            }

            // When base.O is false, "If-None-Match: *" makes the copy fail if the destination
            // already exists; otherwise the caller's IfMatch value is sent.
            if (!base.O) {
                AX("If-None-Match", "*");
            } else {
                AM("If-Match", ifMatch.M());
            }

            E(url.M(), 5, "");
            // Copy ID, progress, status and description come from the response headers so the
            // caller can track an asynchronous copy.
            ReadCopyStatus();
            return copyStatus.Z("pending") ? copyId.M() : "";
        }

        /// <summary>
        /// Creates a blob of type 0 (block), 1 (page) or 2 (append). A page blob needs a size that
        /// is at least 0 and a multiple of 512; 1000 throws and 1024 passes. Block blobs carry
        /// blobData as their content; the other types are created empty.
        /// </summary>
        public void S(string blob, int blobType, long pageBlobSize) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            if (blobType < 0 || blobType > 2) throw new GFF(202, "BlobType must be 0, 1, or 2.");
            if (blobType == 1 && (pageBlobSize < 0L || pageBlobSize % 512L != 0L)) throw new GFF(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
            long dataSize = 0L;
            GFk url;
            if (blobType == 0) {
                this.wM();
                dataSize = PY(blobData);
                // With splitting off (limit -1) the whole payload must fit in one request, so
                // anything over 5 GB is refused before any network call.
                if (simpleUploadLimit == -1L && dataSize > 5368709120L) {
                    GFk message = new GFk();
                    message.f("When performing a direct upload,  upload data size cannot be greater than ");
                    message.D(5L);
                    message.M(" GB.");
                    throw new GFF(202, message.M());
                }

                // A positive qim means a block upload was already under way (Oy advances it,
                // UploadInBlocks resets it to 0), so the upload resumes in blocks instead of
                // starting over.
                if (qim > 0L) {
                    UploadInBlocks(blob, dataSize);
                    return;
                }
            }

            url = new GFk();
            BuildUrl(container.M(), blob, url);
            // Type names come from GetBlobTypeName: 1 gives PageBlob, 2 gives AppendBlob and any
            // other value gives BlockBlob.
            GetBlobTypeName(blobType, base.r);
            AX("x-ms-blob-type", base.r.M());
            AM("x-ms-lease-id", leaseId.M());
            if (blobType == 1) {
                Aw("x-ms-blob-content-length", pageBlobSize);
            }

            if (sendMetadata) {
                AddMetadataHeaders(metadata);
            }

            if (!base.O) {
                AX("If-None-Match", "*");
            } else {
                AM("If-Match", ifMatch.M());
            }

            if (blobType == 0) {
                // With the default limit of 256 MiB, a 300 MiB payload creates the blob empty
                // first and then uploads blocks. A 10 MiB payload, or any size when the limit is
                // -1, goes up in one request, and UploadData may stage it first.
                if (dataSize > simpleUploadLimit && !(simpleUploadLimit == -1L)) {
                    E(url.M(), 5, "");
                    UploadInBlocks(blob, dataSize);
                } else {
                    UploadData(url.M(), true);
                }
            } else {
                E(url.M(), 5, "");
            }
        }

        /// <summary>
        /// Creates the container named by Container, optionally with the metadata collection as
        /// x-ms-meta- headers.
        /// </summary>
        public void SV() {
            CheckContainer();
            GFk url = new GFk();
            BuildUrl(container.M(), "", url);
            As("restype", "container");
            if (sendMetadata) {
                AddMetadataHeaders(metadata);
            }

            E(url.M(), 5, "");
        }

        /// <summary>
        /// Snapshots the blob and returns the snapshot ID from the x-ms-snapshot response header.
        /// The metadata collection goes along only when SendMetadataOnSnapshot is on.
        /// </summary>
        public string Pu(string blob) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            As("comp", "snapshot");
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            if (sendMetadataOnSnapshot) {
                AddMetadataHeaders(metadata);
            }

            E(url.M(), 5, "");
            return this.st("x-ms-snapshot");
        }

        /// <summary>
        /// When Snapshot is set, only that snapshot is deleted and deleteAction is neither checked
        /// nor used. Otherwise 0 deletes a blob without snapshots, 1 deletes only its snapshots
        /// ("only"), and 2 deletes the blob together with them ("include").
        /// </summary>
        public void l(string blob, int deleteAction) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            if (snapshot.I() == 0 && (deleteAction < 0 || deleteAction > 2)) throw new GFF(202, "DeleteAction must be 0, 1, or 2.");
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            if (snapshot.I() > 0) {
                As("snapshot", snapshot.M());
            } else if (!(deleteAction < 1)) {
                AX("x-ms-delete-snapshots", deleteAction == 1 ? "only" : "include");
            }

            E(url.M(), 6, "");
        }

        /// <summary>
        /// Deletes the container; the lease ID and IfMatch go along so a leased or changed
        /// container is rejected by the service rather than deleted.
        /// </summary>
        public void Sk() {
            CheckContainer();
            GFk url = new GFk();
            BuildUrl(container.M(), "", url);
            As("restype", "container");
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            E(url.M(), 6, "");
        }

        /// <summary>
        /// Downloads a blob, or the range the PG overload puts into range, into blobData. wE() runs
        /// in finally so it happens even when the request fails, and only then is the body read
        /// into blobData.
        /// </summary>
        public void PY(string blob) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            GFk url = new GFk();
            GFk range = new GFk();
            BuildUrl(container.M(), blob, url);
            AE("snapshot", snapshot.M());
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            PG(range);
            AM("x-ms-range", range.M());
            try {
                PK(true);
                base.PN(true);
                l(url.M(), 1, "", false);
            } finally {
                wE();
            }

            v(blobData, true);
        }

        /// <summary>
        /// Fetches properties for one blob or one snapshot. The lease ID is sent only for the base
        /// blob. Afterwards blobs and metadata each hold exactly this blob's data, and events fire
        /// once for the blob and once per metadata item.
        /// </summary>
        public void PG(string blob) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            AM("If-Match", ifMatch.M());
            if (snapshot.I() == 0) {
                AM("x-ms-lease-id", leaseId.M());
            }

            aGd props = new aGd();
            b(blob, snapshot.M(), props);
            ReadCopyStatus();
            // For an append blob this header carries the committed block count; other blob types
            // leave it unset in the response.
            appendedBlockCount = ((GFe)this).N(this.st("x-ms-blob-committed-block-count"));
            blobs.Clear();
            blobs.Add(props);
            metadata.Clear();
            ReadMetadataHeaders(metadata);
            FireBlobList(props.sk(), props.sB(), props.sU(), props.sL(), props.si(), props.se(), props.sw(), props.sn(), props.sA(), props.sR(), props.ss(), props.sq());
            aGy item = null;
            for (int i = 0; i < metadata.Count; i++) {
                item = (aGy) metadata[i];
                FireMetadataList(container.M(), props.sk(), props.sL(), item.D(), item.H());
            }
        }

        /// <summary>
        /// Reads the container ACL. accessPolicies is replaced with the stored policies from the
        /// response body, and the public access level is returned as 0 (none), 1 (blob) or 2
        /// (container).
        /// </summary>
        public int SI() {
            CheckContainer();
            GFk url = new GFk();
            BuildUrl(container.M(), "", url);
            As("restype", "container");
            As("comp", "acl");
            AM("x-ms-lease-id", leaseId.M());
            E(url.M(), 1, "");
            accessPolicies.Clear();
            ParseAccessPolicies();
            return ParsePublicAccess(this.st("x-ms-blob-public-access"));
        }

        /// <summary>
        /// Reads container properties from the response headers. containers and metadata are each
        /// replaced with this container's values before the events fire.
        /// </summary>
        public void Sr() {
            CheckContainer();
            GFk url = new GFk();
            BuildUrl(container.M(), "", url);
            As("restype", "container");
            AM("x-ms-lease-id", leaseId.M());
            E(url.M(), 3, "");
            aGw props = new aGw();
            ReadContainerProperties(container.M(), props);
            containers.Clear();
            metadata.Clear();
            containers.Add(props);
            ReadMetadataHeaders(metadata);
            FireContainerList(props.W(), props.l(), props.v(), props.N(), props.b());
            aGy item = null;
            for (int i = 0; i < metadata.Count; i++) {
                item = (aGy) metadata[i];
                FireMetadataList(props.W(), "", "", item.D(), item.H());
            }
        }

        /// <summary>
        /// Builds a SAS URL locally and makes no request. Account and AccessKey are required.
        /// Permissions and expiry may be left empty only when queryParams has a non-empty "si"
        /// entry naming a stored policy. sr is "bs" for a blob snapshot, "b" for a blob and "c" for
        /// the container.
        /// </summary>
        public string p(string blob, string permissions, string startTime, string expiryTime) {
            CheckContainer();
            Au(account.M(), "The Account property must be set before calling this method.");
            Au(accessKey.M(), "The AccessKey property must be set before calling this method.");
            int siIndex = AI(queryParams, "si");
            if (siIndex < 0 || ((GFe)this).E(((Gzo)queryParams[siIndex]).p()) == 0) {
                Au(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
                Au(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
            }

            // base.r is reused as scratch for the signature and then the final URL, so it is
            // cleared first; Aq in finally drops the parameters gathered here so they do not leak
            // into the next request.
            base.r.E();
            try {
                GFk resource = new GFk();
                As("sv", apiVersion.M());
                AE("sp", permissions);
                AE("st", startTime);
                AE("se", expiryTime);
                if (((GFe)this).E(blob) > 0) {
                    if (snapshot.I() > 0) {
                        As("snapshot", snapshot.M());
                        As("sr", "bs");
                    } else {
                        As("sr", "b");
                    }
                } else {
                    As("sr", "c");
                }

                // The signed resource is "<container>" or "<container>/<blob>"; for container "c"
                // and blob "x.txt" it is "c/x.txt".
                resource.f(container.M());
                if (((GFe)this).E(blob) > 0) {
                    resource.N('/');
                    resource.M(blob);
                }

                // Passing true skips user query parameters whose names are already present, so sv,
                // sp, st, se, sr and snapshot computed above cannot be overridden before signing.
                AddQueryParams(true);
                signer.M(account.M(), accessKey.M());
                signer.t("blob", resource.M(), qir, base.r);
                As("sig", base.r.M());
                // resource is reused to hold the full blob URL, and BuildRequestUrl merges its
                // query with every gathered parameter, sig included.
                BuildUrl(container.M(), blob, resource);
                BuildRequestUrl(resource.M(), base.r);
            } finally {
                Aq();
            }

            return base.r.M();
        }

        /// <summary>
        /// Reserved; every call throws 601.
        /// </summary>
        public void N(string blob, string value) {
            throw new GFF(601, "This method is not implemented; it is reserved for future use.");
        }

        /// <summary>
        /// Lease actions are 0 acquire, 1 renew, 2 change, 3 release and 4 break. Actions 1 to 3
        /// need LeaseId already set, and 2 also needs newLeaseId. An acquire duration must be -1 or
        /// 15 to 60 seconds; a break period must be -1 or 0 to 60. An empty blob name puts the
        /// lease on the container itself.
        /// </summary>
        public void M(string blob, int leaseAction, string newLeaseId, int duration) {
            if (leaseAction < 0 || leaseAction > 4) throw new GFF(202, "LeaseAction must be 0, 1, 2, 3, or 4.");
            if (leaseAction >= 1 && leaseAction <= 3 && leaseId.I() == 0) throw new GFF(202, "The LeaseId property must be set before calling this method with a LeaseAction of 1, 2, or 3.");
            if (leaseAction == 2 && ((GFe)this).E(newLeaseId) == 0) throw new GFF(202, "When LeaseAction is 2, NewLeaseId must be specified.");
            if (leaseAction == 0 && duration != -1 && (duration < 15 || duration > 60)) throw new GFF(202, "When LeaseAction is 0, Duration must be -1 (infinite), or a number of seconds in the range 15 to 60.");
            if (leaseAction == 4 && duration != -1 && (duration < 0 || duration > 60)) throw new GFF(202, "When LeaseAction is 4, Duration must be -1 (unspecified), or a number of seconds in the range 0 to 60.");
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            As("comp", "lease");
            GetLeaseActionName(leaseAction, base.r);
            AX("x-ms-lease-action", base.r.M());
            if (((GFe)this).E(blob) == 0) {
                As("restype", "container");
            } else {
                AM("If-Match", ifMatch.M());
            }

            // Only renew, change and release send the current lease ID; acquire and break work
            // without it.
            if (leaseAction >= 1 && !(leaseAction > 3)) {
                AX("x-ms-lease-id", leaseId.M());
            }

            if (leaseAction == 0 || leaseAction == 2) {
                AM("x-ms-proposed-lease-id", newLeaseId);
            }

            // For acquire the duration is always sent, -1 included, which the validation message
            // describes as infinite.
            if (leaseAction == 0) {
                AA("x-ms-lease-duration", duration);
            }

            if (leaseAction == 4 && !(duration == -1)) {
                AA("x-ms-lease-break-period", duration);
            }

            E(url.M(), 5, "");
            // Acquire and renew store the lease ID the service returns, change stores newLeaseId,
            // release clears LeaseId, and break leaves it as it was.
            if (!(leaseAction > 1)) {
                leaseId.f(this.st("x-ms-lease-id"));
            } else if (leaseAction == 2) {
                leaseId.f(newLeaseId);
            } else if (leaseAction == 3) {
                leaseId.E();
            }

            leaseBreakPeriod = leaseAction == 4 ? p(this.st("x-ms-lease-time")) : -1;
        }

        /// <summary>
        /// Lists one page of blobs. Call it again while BlobMarker is non-empty to get the
        /// remaining pages. include is a comma-joined list: soft-delete and metadata on gives
        /// "deleted,metadata".
        /// </summary>
        public void Sh() {
            CheckContainer();
            GFk url = new GFk();
            BuildUrl(container.M(), "", url);
            As("restype", "container");
            As("comp", "list");
            AE("marker", blobMarker.M());
            AE("prefix", prefix.M());
            AE("delimiter", blobDelimiter.M());
            this.u((maxResults > 0), "maxresults", maxResults);
            GFN include = new GFN();
            if (includeSoftDeleted) {
                include.t("deleted");
            }

            if (listWithMetadata) {
                include.t("metadata");
            }

            if (includeSnapshots) {
                include.t("snapshots");
            }

            if (includeUncommittedBlobs) {
                include.t("uncommittedblobs");
            }

            v(include, ",", base.r);
            AE("include", base.r.M());
            E(url.M(), 1, "");
            // Blobs from earlier pages are kept only when base.T is true and this call continued
            // from a marker; otherwise the collection starts empty.
            if (!base.T || blobMarker.I() == 0) {
                blobs.Clear();
            }

            if (!storePrefixList || blobMarker.I() == 0) prefixList.K();
            ParseBlobList();
            // NextMarker from the body becomes the marker for the next call; when it is absent,
            // BlobMarker is emptied, which signals the last page.
            if (!x("/EnumerationResults/NextMarker", blobMarker)) {
                blobMarker.E();
            }
        }

        /// <summary>
        /// Reads the block list. With Snapshot set, the snapshot's list is read and blockListType
        /// is neither checked nor sent; otherwise 0, 1 and 2 become committed, uncommitted and all.
        /// </summary>
        public void Q(string blockBlob, int blockListType) {
            CheckContainer();
            AX(blockBlob, "BlockBlob must be specified when calling this method.", true);
            if (snapshot.I() == 0 && (blockListType < 0 || blockListType > 2)) throw new GFF(202, "BlockListType must be 0, 1, or 2.");
            GFk url = new GFk();
            BuildUrl(container.M(), blockBlob, url);
            As("comp", "blocklist");
            AM("x-ms-lease-id", leaseId.M());
            if (snapshot.I() > 0) {
                As("snapshot", snapshot.M());
            } else {
                GetBlockListTypeName(blockListType, true, base.r);
                As("blocklisttype", base.r.M());
            }

            E(url.M(), 1, "");
            ParseBlockLists();
        }

        /// <summary>
        /// Lists one page of containers for the account, so no Container is needed. Paging works
        /// the same way as Sh, through ContainerMarker.
        /// </summary>
        public void ST() {
            GFk url = new GFk();
            BuildUrl("", "", url);
            As("comp", "list");
            AE("marker", containerMarker.M());
            AE("prefix", prefix.M());
            this.u((maxResults > 0), "maxresults", maxResults);
            Q(listWithMetadata, "include", "metadata");
            E(url.M(), 1, "");
            if (!base.T || containerMarker.I() == 0) {
                containers.Clear();
            }

            ParseContainerList();
            if (!x("/EnumerationResults/NextMarker", containerMarker)) {
                containerMarker.E();
            }
        }

        /// <summary>
        /// Reads the page ranges of a page blob. Setting PreviousSnapshot asks for the ranges that
        /// differ from that snapshot, and the range set through PE limits the ranges returned.
        /// </summary>
        public void PK(string pageBlob) {
            CheckContainer();
            AX(pageBlob, "PageBlob must be specified when calling this method.", true);
            GFk url = new GFk();
            BuildUrl(container.M(), pageBlob, url);
            As("comp", "pagelist");
            AE("snapshot", snapshot.M());
            AE("prevsnapshot", previousSnapshot.M());
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            if (qik.I() > 0) {
                base.r.f("bytes=");
                base.r.M(qik.M());
                AM("x-ms-range", base.r.M());
            }

            E(url.M(), 1, "");
            ParsePageRanges();
        }

        /// <summary>
        /// Puts blobData as one uncommitted block and returns the ID that was sent, which is the
        /// encoded form when EncodeBlockIds is on.
        /// </summary>
        public string b(string blockBlob, string blockId) {
            CheckContainer();
            AX(blockBlob, "BlockBlob must be specified when calling this method.", true);
            Au(blockId, "BlockId must be specified when calling this method.");
            PutBlockInternal(blockBlob, blockId, base.r, (Gzw)null);
            return base.r.M();
        }

        /// <summary>
        /// Commits a block list. blockListString, when non-empty, replaces blocks; for example
        /// "C:a,U:b" commits a as committed and b as uncommitted. The blob's current properties are
        /// read first so its ETag, lease, content headers and metadata carry over to the commit.
        /// </summary>
        public void K(string blockBlob, string blockListString) {
            CheckContainer();
            AX(blockBlob, "BlockBlob must be specified when calling this method.", true);
            try {
                // When called on its own, this method sets qis and calls wv() itself; under
                // UploadInBlocks qis is already set and that step is skipped.
                if (!qis) {
                    qis = true;
                    wv();
                }

                GFk savedHeaders = new GFk();
                aGd props = new aGd();
                aet existingMetadata = new aet();
                AM("If-Match", ifMatch.M());
                // OtherHeaders is set aside during the property read so custom upload headers are
                // not sent with it, and restored just after.
                savedHeaders.wI(otherHeaders);
                otherHeaders.E();
                GFk url;
                aGM block;
                GFk typeName;
                try {
                    b(blockBlob, "", props);
                    ReadMetadataHeaders(existingMetadata);
                } catch (System.Exception) {
                }

                otherHeaders.wI(savedHeaders);
                // A blob that exists and is not a block blob (blob type other than 0) cannot take
                // a block list, so the commit is refused before sending.
                if (((GFe)this).E(props.sk()) > 0 && props.sU() != 0) {
                    throw new GFF(604, "The specified blob is not a block blob.");
                }

                ParseBlockListString(blockListString);
                url = new GFk();
                BuildUrl(container.M(), blockBlob, url);
                As("comp", "blocklist");
                // The ETag just read is preferred, so the commit fails on the service if the blob
                // changed after the read; only when none was read does IfMatch apply.
                AM("If-Match", ((GFe)this).E(props.sA()) > 0 ? props.sA() : ifMatch.M());
                // Without SendMetadataOnPutBlockList, the metadata read from the existing blob is
                // sent back, so committing does not drop it.
                AddMetadataHeaders(sendMetadataOnPutBlockList ? metadata : existingMetadata);
                if (props.ss()) {
                    AM("x-ms-lease-id", leaseId.M());
                }

                // Content headers are copied from the existing blob only when OtherHeaders has no
                // "x-ms-blob-" entry, so caller-supplied values are not duplicated.
                if (!otherHeaders.wh("x-ms-blob-")) {
                    AM("x-ms-blob-cache-control", props.sO());
                    AM("x-ms-blob-content-disposition", props.sV());
                    AM("x-ms-blob-content-encoding", props.sg());
                    AM("x-ms-blob-content-language", props.sX());
                    AM("x-ms-blob-content-md5", props.sP());
                    AM("x-ms-blob-content-type", props.se());
                }

                AM();
                h.b("BlockList", "");
                typeName = new GFk();
                // Each block becomes an element named Committed, Uncommitted or Latest from its
                // type; IDs are encoded here, which is why PutBlockInternal stores the raw ID.
                for (int i = 0; i < blocks.Count; i++) {
                    block = (aGM)blocks[i];
                    GetBlockListTypeName(block.v(), false, typeName);
                    if (encodeBlockIds) {
                        block.M(base.r);
                        base.N(typeName.M(), base.r.M());
                    } else {
                        base.N(typeName.M(), block.l());
                    }
                }

                h.sP();
                h.si();
                E(url.M(), 5, h.Ah());
            } finally {
                qis = false;
                Aq();
            }
        }

        /// <summary>
        /// Writes blobData at writeOffset. The range end comes from the data size: 1000 bytes at
        /// offset 512 give "bytes=512-1511". The offset must be at least 0 and a multiple of 512.
        /// </summary>
        public void W(string pageBlob, long writeOffset) {
            CheckContainer();
            AX(pageBlob, "PageBlob must be specified when calling this method.", true);
            if (writeOffset < 0L || writeOffset % 512L != 0L) throw new GFF(202, "WriteOffset must be greater than or equal to 0, and a multiple of 512.");
            this.wM();
            long dataSize = PY(blobData);
            GFk url = new GFk();
            BuildUrl(container.M(), pageBlob, url);
            As("comp", "page");
            AX("x-ms-page-write", "update");
            base.r.I("bytes=%lld-%lld", new object[] { writeOffset, writeOffset + dataSize - 1L });
            AX("x-ms-range", base.r.M());
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            UploadData(url.M(), false);
        }

        /// <summary>
        /// Sends a request built by the caller. The method name has to map to one of the five codes
        /// accepted below, a blob needs Container, and the snapshot goes along only for a blob. The
        /// response body lands in blobData.
        /// </summary>
        public void a(string httpMethod, string blob, string body) {
            if (container.I() == 0 && ((GFe)this).E(blob) > 0) throw new GFF(202, "The Container property must be set if Blob is non-empty.");
            int method = M(httpMethod, 1);
            if (method != 1 && method != 3 && method != 2 && method != 5 && !(method == 6)) throw new GFF(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            if (((GFe)this).E(blob) > 0) {
                AE("snapshot", snapshot.M());
            }

            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            M(false, -1L, false);
            l(url.M(), method, body, false);
            v(blobData, false);
            if (H()) {
                GFk response = new GFk();
                this.ss(response);
                AV(response);
            }
        }

        /// <summary>
        /// Replaces the container ACL. publicAccess 0 sends no access header, 1 sends "blob" and 2
        /// sends "container". The body lists every entry of accessPolicies with its Id, Start,
        /// Expiry and Permission, so an empty collection sends an empty SignedIdentifiers list.
        /// </summary>
        public void PN(int publicAccess) {
            CheckContainer();
            if (publicAccess < 0 || publicAccess > 2) throw new GFF(202, "PublicAccess must be 0, 1, or 2.");
            GFk url = new GFk();
            BuildUrl(container.M(), "", url);
            As("restype", "container");
            As("comp", "acl");
            AM("x-ms-lease-id", leaseId.M());
            if (publicAccess > 0) {
                AX("x-ms-blob-public-access", publicAccess == 1 ? "blob" : "container");
            }

            AM();
            h.b("SignedIdentifiers", "");
            aGu policy;
            int i = 0;
            for (; i < accessPolicies.Count; i++) {
                policy = (aGu)accessPolicies[i];
                h.b("SignedIdentifier", "");
                base.N("Id", policy.S());
                h.b("AccessPolicy", "");
                base.N("Start", policy.M());
                base.N("Expiry", policy.p());
                base.N("Permission", policy.H());
                h.sP();
                h.sP();
            }

            h.sP();
            h.si();
            E(url.M(), 5, h.Ah());
        }

        /// <summary>
        /// Restores a soft-deleted blob; the blob has to have been deleted while soft delete was in
        /// effect for the service to accept this.
        /// </summary>
        public void Po(string blob) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            As("comp", "undelete");
            E(url.M(), 5, "");
        }

        /// <summary>
        /// Sends the content headers held in the matching entry of blobs, so the blob must first be
        /// loaded by Sh or PG and then edited, for example through the "BlobCacheControl" entry.
        /// Without a matching entry it throws 604 and sends nothing.
        /// </summary>
        public void PH(string blob) {
            CheckContainer();
            AX(blob, "Blob must be specified when calling this method.", true);
            aGd props = FindBlob(blob);
            GFk url;
            if (props == null) {
                GFk message = new GFk();
                message.f("Could not find an item in the Blob");
                message.M("s collection property");
                message.M(" with the specified blob name.");
                throw new GFF(604, message.M());
            }

            url = new GFk();
            BuildUrl(container.M(), blob, url);
            As("comp", "properties");
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            AM("x-ms-blob-cache-control", props.sO());
            AM("x-ms-blob-content-disposition", props.sV());
            AM("x-ms-blob-content-encoding", props.sg());
            AM("x-ms-blob-content-language", props.sX());
            AM("x-ms-blob-content-md5", props.sP());
            AM("x-ms-blob-content-type", props.se());
            E(url.M(), 5, "");
        }

        /// <summary>
        /// Replaces metadata on the blob, or on the container when blob is empty (the
        /// restype=container parameter is added only then), with the whole metadata collection.
        /// </summary>
        public void PZ(string blob) {
            CheckContainer();
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            Q(((GFe)this).E(blob) == 0, "restype", "container");
            As("comp", "metadata");
            AM("x-ms-lease-id", leaseId.M());
            AddMetadataHeaders(metadata);
            E(url.M(), 5, "");
        }

        /// <summary>
        /// Changes a page blob's size and/or sequence number. newSize -1 leaves the size alone;
        /// otherwise it must be a multiple of 512. sequenceNumAction is 0 none, 1 increment, 2
        /// update or 3 max, and the last two need newSequenceNum of 0 or more.
        /// </summary>
        public void H(string pageBlob, long newSize, int sequenceNumAction, long newSequenceNum) {
            CheckContainer();
            AX(pageBlob, "PageBlob must be specified when calling this method.", true);
            if (newSize != -1L && (newSize < 0L || newSize % 512L != 0L)) throw new GFF(202, "NewSize must be -1, or a value that is greater than or equal to 0 and a multiple of 512.");
            if (sequenceNumAction < 0 || sequenceNumAction > 3) throw new GFF(202, "SequenceNumAction must be 0, 1, 2, or 3.");
            if (sequenceNumAction >= 2 && newSequenceNum < 0L) throw new GFF(202, "When SequenceNumAction is 2 or 3, NewSequenceNum must be a value in the range 0 to 2^63 - 1.");
            GFk url = new GFk();
            BuildUrl(container.M(), pageBlob, url);
            As("comp", "properties");
            AM("x-ms-lease-id", leaseId.M());
            AM("If-Match", ifMatch.M());
            if (!(newSize == -1L)) {
                Aw("x-ms-blob-content-length", newSize);
            }

            if (sequenceNumAction != 0) {
                GetSequenceNumActionName(sequenceNumAction, base.r);
                AX("x-ms-sequence-number-action", base.r.M());
                // Increment lets the service compute the new number, so only update and max send
                // x-ms-blob-sequence-number.
                if (!(sequenceNumAction < 2)) {
                    Aw("x-ms-blob-sequence-number", newSequenceNum);
                }
            }

            E(url.M(), 5, "");
        }

        /// <summary>
        /// Turns each metadata item into a header. "author" is sent as "x-ms-meta-author", and a
        /// name that already starts with "x-ms-meta-" is sent as it is.
        /// </summary>
        private void AddMetadataHeaders(aet items) {
            aGy item;
            GFk name = new GFk();
            for (int i = 0; i < items.Count; i++) {
                item = (aGy)items[i];
                name.f(item.D());
                if (!name.wL("x-ms-meta-")) {
                    name.f("x-ms-meta-");
                    name.M(item.D());
                }

                AX(name.M(), item.H());
            }
        }

        private void BuildUrl(string containerName, string blob, GFk url) {
            if (account.I() == 0) throw new GFF(603, "Account must be set.");
            url.f(useSsl ? "https://" : "http://");
            url.M(account.M());
            url.M(".blob");
            url.M(endpoint.M());
            url.N('/');
            if (((GFe)this).E(containerName) > 0) {
                url.M(containerName);
                if (((GFe)this).E(blob) > 0) {
                    url.N('/');
                    aGo.u(blob, url);
                }
            }

            // The SAS is appended to every URL, so every request, copy sources included, carries
            // it.
            AppendSharedAccessSignature(url);
        }

        /// <summary>
        /// Parses strings such as "C:a,U:b,L:c" with the BlockListStringSeparator into blocks of
        /// types 0, 1 and 2. An empty string returns at once and leaves blocks as they are. Any
        /// other string must yield at least one item, and blocks is cleared only after the split
        /// succeeds.
        /// </summary>
        private void ParseBlockListString(string value) {
            if (((GFe)this).E(value) == 0) return;
            GFN items = new GFN();
            h(value, blockListSeparator.M(), items, false, false, true);
            if (items.M() == 0) throw new GFF(202, "Malformed block list string.");
            blocks.Clear();
            for (int i = 0; i < items.M(); i++) {
                string item = items.E(i);
                int type;
                if (M("C:", item, 2) == 0) type = 0; else if (M("U:", item, 2) == 0) type = 1; else if (M("L:", item, 2) == 0) type = 2; else throw new GFF(202, "Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");
                // A bare prefix such as "U:" has no ID and is refused; only longer items are
                // added.
                if (!(((GFe)this).E(item) > 2)) throw new GFF(202, "Malformed block string; each item must include a block Id.");
                this.G(GFh.Nv(item, 2), type);
            }
        }

        /// <summary>
        /// Returns the first entry with the given name and an empty snapshot ID, so property
        /// updates never pick a snapshot entry; null when there is none.
        /// </summary>
        private aGd FindBlob(string name) {
            for (int i = 0; i < blobs.Count; i++) {
                aGd blob = (aGd)blobs[i];
                if (((GFe)this).E(blob.sL()) == 0 && ((GFe)this).W(name, blob.sk()) == 0) return blob;
            }

            return null;
        }

        /// <summary>
        /// Leaves the value as it is when no DateFormat is set or the value is empty; otherwise it
        /// is parsed with sourceFormat and rewritten in the requested format.
        /// </summary>
        private string FormatDate(string value, string sourceFormat, GFk format) {
            if (format.I() == 0 || value.Length == 0) return value; else {
                Guu parser = new Guu(value, sourceFormat);
                return parser.D(format.M());
            }
        }

        /// <summary>
        /// Sends a request with method code 3 for the blob or snapshot and fills props from the
        /// response headers; K and PG both depend on it.
        /// </summary>
        protected internal void b(string blob, string snapshotId, aGd props) {
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            AE("snapshot", snapshotId);
            E(url.M(), 3, "");
            ReadBlobProperties(blob, snapshotId, props);
        }

        /// <summary>
        /// "AppendBlob" maps to 2 and "PageBlob" to 1; anything else, including a missing header,
        /// counts as 0.
        /// </summary>
        private int ParseBlobType(string value) {
            if (((GFe)this).W(value, "AppendBlob") == 0) {
                return 2;
            } else if (((GFe)this).W(value, "PageBlob") == 0) {
                return 1;
            } else return 0;
        }

        private void GetBlobTypeName(int blobType, GFk result) {
            switch (blobType) {
                case 2:
                    result.f("AppendBlob");
                    break;
                case 1:
                    result.f("PageBlob");
                    break;
                default:
                    result.f("BlockBlob");
                    break;
            }
        }

        /// <summary>
        /// Query values use lowercase words ("committed", "all"), while block list body elements
        /// use Committed, Uncommitted and Latest; type 2 means "all" in a query but Latest in a
        /// body.
        /// </summary>
        private void GetBlockListTypeName(int blockListType, bool forQuery, GFk result) {
            switch (blockListType) {
                case 2:
                    result.f(forQuery ? "all" : "Latest");
                    break;
                case 1:
                    result.f(forQuery ? "uncommitted" : "Uncommitted");
                    break;
                default:
                    result.f(forQuery ? "committed" : "Committed");
                    break;
            }
        }

        private void GetLeaseActionName(int leaseAction, GFk result) {
            switch (leaseAction) {
                case 4:
                    result.f("break");
                    break;
                case 3:
                    result.f("release");
                    break;
                case 2:
                    result.f("change");
                    break;
                case 1:
                    result.f("renew");
                    break;
                default:
                    result.f("acquire");
                    break;
            }
        }

        /// <summary>
        /// Maps "broken" to 4, "breaking" to 3, "expired" to 2 and "leased" to 1; any other state,
        /// or an empty one, gives 0.
        /// </summary>
        private int ParseLeaseState(string value) {
            if (((GFe)this).W(value, "broken") == 0) return 4; else if (((GFe)this).W(value, "breaking") == 0) return 3; else if (((GFe)this).W(value, "expired") == 0) return 2; else if (((GFe)this).W(value, "leased") == 0) return 1; else return 0;
        }

        /// <summary>
        /// "container" gives 2 and "blob" gives 1; a missing header gives 0, meaning no public
        /// access.
        /// </summary>
        private int ParsePublicAccess(string value) {
            if (((GFe)this).W(value, "container") == 0) return 2; else if (((GFe)this).W(value, "blob") == 0) return 1; else return 0;
        }

        /// <summary>
        /// Action 0 gives an empty name, but H only calls this method for non-zero actions.
        /// </summary>
        private void GetSequenceNumActionName(int sequenceNumAction, GFk result) {
            switch (sequenceNumAction) {
                case 3:
                    result.f("max");
                    break;
                case 2:
                    result.f("update");
                    break;
                case 1:
                    result.f("increment");
                    break;
                default:
                    result.E();
                    break;
            }
        }

        /// <summary>
        /// Signed identifiers are addressed by 1-based index. Id is read for every entry, and
        /// Expiry, Permission and Start only when the response has them.
        /// </summary>
        private void ParseAccessPolicies() {
            if (base.E("/SignedIdentifiers")) {
                for (int count = this.E(), i = 1; !(i > count); i++) {
                    aGu policy = new aGu();
                    b("/SignedIdentifiers", i, "/Id");
                    policy.G(base.f());
                    if (S("/SignedIdentifiers", i, "/AccessPolicy/Expiry")) {
                        policy.t(base.f());
                    }

                    if (S("/SignedIdentifiers", i, "/AccessPolicy/Permission")) {
                        policy.a(base.f());
                    }

                    if (S("/SignedIdentifiers", i, "/AccessPolicy/Start")) {
                        policy.N(base.f());
                    }

                    accessPolicies.Add(policy);
                }
            }
        }

        /// <summary>
        /// props is reset first so values from an earlier blob cannot survive in fields the
        /// response leaves out. Boolean fields are true only when the header matches the expected
        /// word, such as "locked" or "infinite".
        /// </summary>
        private void ReadBlobProperties(string name, string snapshotId, aGd props) {
            props.Ah();
            props.Ai(this.st("x-ms-access-tier"));
            props.AP(this.st("x-ms-access-tier-change-time"));
            props.Ae(((GFe)this).S("true", this.st("x-ms-access-tier-inferred")) == 0);
            props.Aw(this.st("x-ms-archive-status"));
            props.AA(this.st("Cache-Control"));
            props.As(container.M());
            props.AJ(this.st("Content-Disposition"));
            props.Aq(this.st("Content-Encoding"));
            props.Am(this.st("Content-Language"));
            props.An(((GFe)this).N(this.st("Content-Length")));
            props.Ak(this.st("Content-MD5"));
            props.Ay(this.st("Content-Type"));
            props.AL(this.st("x-ms-creation-time"));
            props.AR(this.st("ETag"));
            props.Ad(((GFe)this).S("locked", this.st("x-ms-lease-status")) == 0);
            props.AU(((GFe)this).S("infinite", this.st("x-ms-lease-duration")) == 0);
            props.Ah(ParseLeaseState(this.st("x-ms-lease-state")));
            props.Az(FormatDate(this.st("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
            props.sT(name);
            props.sO(snapshotId);
            props.sg(ParseBlobType(this.st("x-ms-blob-type")));
            // Only page blobs carry a sequence number, so the header is not read for other types.
            if (props.sU() == 1) {
                props.sc(((GFe)this).N(this.st("x-ms-blob-sequence-number")));
            }
        }

        /// <summary>
        /// Walks the children of Blobs by 1-based index. Blob children become entries and fire
        /// events, and BlobPrefix children, which appear when a delimiter is set, become prefixes.
        /// The container name comes from the response when present, otherwise from Container.
        /// </summary>
        private void ParseBlobList() {
            GFk containerName = new GFk();
            if (!p("/EnumerationResults", "ContainerName", containerName)) {
                containerName.wI(container);
            }

            M("/EnumerationResults/Blobs");
            int count = this.E();
            GFk path = new GFk();
            for (int i = 1; !(i > count); i++) {
                E("/EnumerationResults/Blobs", i);
                if (((GFe)this).W("Blob", base.I()) == 0) {
                    path.f(Q());
                    aGd blob = new aGd();
                    blob.As(containerName.M());
                    if (l(path.M(), "/Properties/AccessTier")) {
                        blob.Ai(base.f());
                    }

                    if (l(path.M(), "/Properties/AccessTierChangeTime")) {
                        blob.AP(base.f());
                    }

                    if (l(path.M(), "/Properties/AccessTierInferred")) {
                        blob.Ae(AE());
                    }

                    if (l(path.M(), "/Properties/ArchiveStatus")) {
                        blob.Aw(base.f());
                    }

                    if (l(path.M(), "/Properties/Cache-Control")) {
                        blob.AA(base.f());
                    }

                    if (l(path.M(), "/Properties/Content-Disposition")) {
                        blob.AJ(base.f());
                    }

                    if (l(path.M(), "/Properties/Content-Encoding")) {
                        blob.Aq(base.f());
                    }

                    if (l(path.M(), "/Properties/Content-Language")) {
                        blob.Am(base.f());
                    }

                    if (l(path.M(), "/Properties/Content-Length")) {
                        blob.An(Au());
                    }

                    if (l(path.M(), "/Properties/Content-MD5")) {
                        blob.Ak(base.f());
                    }

                    if (l(path.M(), "/Properties/Content-Type")) {
                        blob.Ay(base.f());
                    }

                    if (l(path.M(), "/Properties/Creation-Time")) {
                        blob.AL(base.f());
                    }

                    if (l(path.M(), "/Properties/Etag")) {
                        blob.AR(base.f());
                    }

                    if (l(path.M(), "/Properties/LeaseStatus")) {
                        blob.Ad(((GFe)this).W("locked", base.f()) == 0);
                    }

                    if (l(path.M(), "/Properties/LeaseDuration")) {
                        blob.AU(((GFe)this).W("infinite", base.f()) == 0);
                    }

                    if (l(path.M(), "/Properties/LeaseState")) {
                        blob.Ah(ParseLeaseState(base.f()));
                    }

                    if (l(path.M(), "/Properties/RemainingRetentionDays")) {
                        blob.AF(AI());
                    }

                    if (l(path.M(), "/Properties/Last-Modified")) {
                        blob.Az(FormatDate(base.f(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
                    }

                    if (l(path.M(), "/Name")) {
                        blob.sT(base.f());
                    }

                    if (l(path.M(), "/Properties/x-ms-blob-sequence-number")) {
                        blob.sc(Au());
                    }

                    if (l(path.M(), "/Snapshot")) {
                        blob.sO(base.f());
                    }

                    if (l(path.M(), "/Deleted")) {
                        blob.sB(AE());
                    }

                    if (l(path.M(), "/Properties/DeletedTime")) {
                        blob.sV(base.f());
                    }

                    if (l(path.M(), "/Properties/BlobType")) {
                        blob.sg(ParseBlobType(base.f()));
                    }

                    blobs.Add(blob);
                    FireBlobList(blob.sk(), blob.sB(), blob.sU(), blob.sL(), blob.si(), blob.se(), blob.sw(), blob.sn(), blob.sA(), blob.sR(), blob.ss(), blob.sq());
                    // Metadata children are read only when ListWithMetadata is on. Children named
                    // "x-ms-invalid-name" are skipped rather than reported.
                    if (listWithMetadata && l(path.M(), "/Metadata") && this.E() > 0) {
                        path.f(Q());
                        int metadataCount = this.E();
                        int j = 1;
                        while (!(j > metadataCount)) {
                            E(path.M(), j);
                            if (((GFe)this).W("x-ms-invalid-name", base.I()) != 0) {
                                FireMetadataList(blob.sB(), blob.sk(), blob.sL(), base.I(), base.f());
                            }
                            j++;
                        }
                    }
                } else if (((GFe)this).W("BlobPrefix", base.I()) == 0) {
                    b("/EnumerationResults/Blobs", i, "/Name");
                    if (storePrefixList) {
                        prefixList.t(base.f());
                    }

                    FirePrefixList(base.f());
                }
            }
        }

        /// <summary>
        /// Committed blocks come first with type 0, then uncommitted ones with type 1, so block
        /// order matches the response sections.
        /// </summary>
        private void ParseBlockLists() {
            blocks.Clear();
            ParseBlockListSection("/BlockList/CommittedBlocks", 0);
            ParseBlockListSection("/BlockList/UncommittedBlocks", 1);
        }

        private void ParseBlockListSection(string path, int blockListType) {
            if (base.E(path)) {
                for (int count = this.E(), i = 1; !(i > count); i++) {
                    aGM block = new aGM();
                    b(path, i, "/Name");
                    // IDs were encoded when put, so with encoding on the name is passed through
                    // base.r.AA() before it is stored.
                    if (encodeBlockIds) {
                        base.r.f(base.f());
                        base.r.AA();
                        block.K(base.r.M());
                    } else {
                        block.K(base.f());
                    }

                    b(path, i, "/Size");
                    block.E(AI());
                    block.I(blockListType);
                    blocks.Add(block);
                    FireBlockList(block.l(), block.v(), block.Y());
                }
            }
        }

        /// <summary>
        /// props is reset before filling, as in ReadBlobProperties. Only the header values that
        /// match the expected words, such as "true" or "locked", count as true.
        /// </summary>
        private void ReadContainerProperties(string name, aGw props) {
            props.C();
            props.t(this.st("ETag"));
            props.G(((GFe)this).S("true", this.st("x-ms-has-immutability-policy")) == 0);
            props.a(((GFe)this).S("true", this.st("x-ms-has-legal-hold")) == 0);
            props.N(((GFe)this).S("locked", this.st("x-ms-lease-status")) == 0);
            props.p(((GFe)this).S("infinite", this.st("x-ms-lease-duration")) == 0);
            props.j(ParseLeaseState(this.st("x-ms-lease-state")));
            props.C(FormatDate(this.st("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
            props.u(name);
            props.M(ParsePublicAccess(this.st("x-ms-blob-public-access")));
        }

        /// <summary>
        /// Mirrors ParseBlobList for containers: 1-based children, optional properties, one event
        /// per container and per metadata item when ListWithMetadata is on.
        /// </summary>
        private void ParseContainerList() {
            M("/EnumerationResults/Containers");
            int count = this.E();
            GFk path = new GFk();
            for (int i = 1; !(i > count); i++) {
                E("/EnumerationResults/Containers", i);
                path.f(Q());
                aGw item = new aGw();
                if (l(path.M(), "/Properties/Etag")) {
                    item.t(base.f());
                }

                if (l(path.M(), "/Properties/HasImmutabilityPolicy")) {
                    item.G(AE());
                }

                if (l(path.M(), "/Properties/HasLegalHold")) {
                    item.a(AE());
                }

                if (l(path.M(), "/Properties/LeaseStatus")) {
                    item.N(((GFe)this).W("locked", base.f()) == 0);
                }

                if (l(path.M(), "/Properties/LeaseDuration")) {
                    item.p(((GFe)this).W("infinite", base.f()) == 0);
                }

                if (l(path.M(), "/Properties/LeaseState")) {
                    item.j(ParseLeaseState(base.f()));
                }

                if (l(path.M(), "/Properties/Last-Modified")) {
                    item.C(FormatDate(base.f(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
                }

                if (l(path.M(), "/Name")) {
                    item.u(base.f());
                }

                if (l(path.M(), "/Properties/PublicAccess")) {
                    item.M(ParsePublicAccess(base.f()));
                }

                containers.Add(item);
                FireContainerList(item.W(), item.l(), item.v(), item.N(), item.b());
                if (listWithMetadata && l(path.M(), "/Metadata") && this.E() > 0) {
                    path.f(Q());
                    int metadataCount = this.E();
                    int j = 1;
                    while (!(j > metadataCount)) {
                        E(path.M(), j);
                        if (((GFe)this).W("x-ms-invalid-name", base.I()) != 0) {
                            FireMetadataList(item.W(), "", "", base.I(), base.f());
                        }
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites all four copy fields from the latest response; a response without copy
        /// headers leaves them empty.
        /// </summary>
        private void ReadCopyStatus() {
            copyId.f(this.st("x-ms-copy-id"));
            copyProgress.f(this.st("x-ms-copy-progress"));
            copyStatus.f(this.st("x-ms-copy-status"));
            copyStatusDesc.f(this.st("x-ms-copy-status-description"));
        }

        /// <summary>
        /// Only headers starting with "x-ms-meta-" are taken, and the 10 characters of that prefix
        /// are cut: "x-ms-meta-author" becomes the name "author".
        /// </summary>
        private void ReadMetadataHeaders(aet items) {
            GFk name = new GFk();
            aet headers = JV();
            for (int i = 0; i < headers.Count; i++) {
                GCa header = (GCa)headers[i];
                name.f(header.b());
                if (name.wL("x-ms-meta-")) {
                    name.o(10);
                    aGy item = new aGy();
                    item.H(name.M());
                    item.W(header.p());
                    items.Add(item);
                }
            }
        }

        /// <summary>
        /// Each child is one range; a child named ClearRange is marked cleared, and any other child
        /// counts as a filled range. Start and End come from the child.
        /// </summary>
        private void ParsePageRanges() {
            pageRanges.Clear();
            M("/PageList");
            for (int count = this.E(), i = 1; !(i > count); i++) {
                aGs range = new aGs();
                E("/PageList", i);
                range.E(((GFe)this).W("ClearRange", base.I()) == 0);
                b("/PageList", i, "/Start");
                range.G(Au());
                b("/PageList", i, "/End");
                range.C(Au());
                pageRanges.Add(range);
            }
        }

        /// <summary>
        /// With data given, as from Oy, the chunk is sent directly through ce. Without it, blobData
        /// goes through UploadData with staging off. encodedId receives the ID that was sent, while
        /// the raw ID is what gets added to blocks.
        /// </summary>
        private void PutBlockInternal(string blob, string blockId, GFk encodedId, Gzw data) {
            GFk url = new GFk();
            BuildUrl(container.M(), blob, url);
            As("comp", "block");
            encodedId.E();
            if (encodeBlockIds) {
                encodedId.Z(blockId, ((GFe)this).E(blockId));
            } else {
                encodedId.f(blockId);
            }

            As("blockid", encodedId.M());
            AM("x-ms-lease-id", leaseId.M());
            if (data != null) {
                ce(url.M(), 5, data.l(), data.o(), false);
            } else {
                UploadData(url.M(), false);
            }

            if (autoAddBlocks) {
                this.G(blockId, 1);
            }
        }

        /// <summary>
        /// When allowStaging is on and Av() agrees, the data is first staged to a path Pj supplies,
        /// and the size is re-read from there. base.Po then chooses between a buffered send of
        /// blobData and sending with only the size given to the signer. The staged copy is removed
        /// in finally even when sending fails.
        /// </summary>
        private void UploadData(string url, bool allowStaging) {
            this.wM();
            GFk stagingPath = new GFk();
            bool staged = false;
            long dataSize = PY(blobData);
            if (allowStaging && (dataSize > 0L || base.P != null) && Av()) {
                Pj(stagingPath);
                N(stagingPath.M(), true, blobData, base.P);
                staged = true;
                dataSize = base.Pu(stagingPath.M());
            }

            bool sendBuffered = base.Po(stagingPath.M());
            try {
                PZ(dataSize);
                if (sendBuffered) {
                    ce(url, 5, blobData.l(), blobData.o(), false);
                } else {
                    signer.N(dataSize);
                    E(url, 5, "");
                }
            } finally {
                this.wu();
                if (staged) PQ(stagingPath.M());
            }
        }

        /// <summary>
        /// Runs a whole block upload and then commits it. qis stays set throughout so nested
        /// requests skip their wv() step. When qim is 0 the old block list is cleared first; a
        /// positive qim keeps the blocks already uploaded and carries on from there.
        /// </summary>
        private void UploadInBlocks(string blob, long dataSize) {
            GFk stagingPath = new GFk();
            bool staged = false;
            bool savedSendMetadataOnPutBlockList = sendMetadataOnPutBlockList;
            try {
                qis = true;
                wv();
                if (qim < dataSize) {
                    if (qim == 0L) {
                        blocks.Clear();
                    }

                    if ((dataSize > 0L || base.P != null) && Av()) {
                        Pj(stagingPath);
                        N(stagingPath.M(), true, blobData, base.P);
                        staged = true;
                        dataSize = base.Pu(stagingPath.M());
                    }

                    // Oy reads this name for every chunk, so it has to be set before K(dataSize,
                    // ...) starts handing out chunks.
                    uploadBlobName.f(blob);
                    K(dataSize, blobData, stagingPath.M());
                }

                // The commit uses the SendMetadata setting from S() for its metadata; the caller's
                // SendMetadataOnPutBlockList is restored in finally.
                sendMetadataOnPutBlockList = sendMetadata;
                // An empty block list string keeps blocks as filled by the chunk uploads, so
                // exactly those blocks get committed.
                K(blob, "");
                qim = 0L;
            } finally {
                sendMetadataOnPutBlockList = savedSendMetadataOnPutBlockList;
                qis = false;
                uploadBlobName.E();
                if (staged) PQ(stagingPath.M());
                Aq();
            }
        }

        /// <summary>
        /// Most operations need a container name, and this check throws 604 before any URL is
        /// built.
        /// </summary>
        private void CheckContainer() {
            if (container.I() == 0) throw new GFF(604, "The Container property must be set before calling this method.");
        }

        /// <summary>
        /// Called once for each chunk of a block upload. Auto-add and encoding are forced on so
        /// each chunk is recorded as an uncommitted block with an encoded ID, and both are restored
        /// even if the put fails. qim grows by the chunk length; with 4 MiB chunks it reads 8 MiB
        /// after two.
        /// </summary>
        protected internal override void Oy(Gzw data, long offset) {
            bool savedAutoAddBlocks = autoAddBlocks;
            bool savedEncodeBlockIds = encodeBlockIds;
            autoAddBlocks = encodeBlockIds = true;
            try {
                GFk blockId = new GFk();
                sW(blockId);
                PutBlockInternal(uploadBlobName.M(), blockId.M(), base.r, data);
                qim += data.o();
            } finally {
                autoAddBlocks = savedAutoAddBlocks;
                encodeBlockIds = savedEncodeBlockIds;
            }
        }

        /// <summary>
        /// With skipExisting true, parameters whose names are already in qir are skipped. p() uses
        /// this so computed SAS fields win; ce passes false, so every user parameter is added.
        /// </summary>
        private void AddQueryParams(bool skipExisting) {
            int i = 0;
            while (i < queryParams.Count) {
                Gzo param = (Gzo)queryParams[i];
                if (!(skipExisting && An(qir, param.b()))) {
                    As(param.b(), param.p());
                }
                i++;
            }
        }

        /// <summary>
        /// Accepts the SAS with or without a leading '?'; the part up to and including the first
        /// '?' is cut. It is joined with '&amp;' when the URL already has a query and with '?'
        /// otherwise.
        /// </summary>
        private void AppendSharedAccessSignature(GFk url) {
            if (((GFe)this).E(Sj()) > 0) {
                GFk sas = new GFk();
                sas.f(Sj());
                int pos = sas.wY('?');
                if (pos > -1) {
                    sas.o(pos + 1);
                }

                pos = url.wY('?');
                if (pos == -1) {
                    url.M("?");
                } else {
                    url.M("&");
                }

                url.M(sas.M());
            }
        }

        /// <summary>
        /// Splits an existing query into pairs and re-adds each one through As, then writes every
        /// gathered parameter after '?' and '&amp;'. "flag" and "a=" are kept with empty values,
        /// while a pair such as "=x", with no name, is dropped. Values with content go through
        /// value.Aw() before they are added.
        /// </summary>
        private void BuildRequestUrl(string url, GFk result) {
            result.f(url);
            result.Q();
            int queryPos = result.wY('?');
            if (queryPos > -1) {
                GFN pairs = new GFN();
                f(result.wE(queryPos + 1), "&", pairs);
                result.E(0, queryPos);
                GFk name = new GFk();
                GFk value = new GFk();
                int i = 0;
                while (i < pairs.M()) {
                    name.f(pairs.E(i));
                    int eq = name.wY('=');
                    if (eq < 0 || !(eq < name.I() - 1)) {
                        value.E();
                        if (eq > 0) name.E(0, eq);
                        As(name.M(), value.M());
                    } else if (eq > 0) {
                        value.f(name.wE(eq + 1));
                        value.Aw();
                        name.E(0, eq);
                        As(name.M(), value.M());
                    }
                    i++;
                }
            }

            for (int j = 0; j < qir.Count; j++) {
                Gzo param = (Gzo)qir[j];
                result.N(j > 0 ? '&' : '?');
                result.wA(param.b());
                result.N('=');
                result.wA(param.p());
            }
        }

        /// <summary>
        /// x-ms-version is always added first. OtherHeaders is read line by line on CRLF: "Name:
        /// value" starts a header, a line without a colon continues the previous header after a
        /// space, and such a line before any header is ignored.
        /// </summary>
        private void AddRequestHeaders() {
            GFk line = new GFk();
            AX("x-ms-version", apiVersion.M());
            Gzx reader = new Gzx();
            Gzy header = null;
            reader.E(otherHeaders.M(), "\r\n");
            reader.C(true);
            while (reader.a()) {
                line.f(reader.v());
                int colon = line.wY(':');
                if (!(colon < 0)) {
                    header = new Gzy();
                    header.r(line.M(), colon);
                    line.wg(colon + 1);
                    line.u();
                    header.t(line.M());
                    qiq.Add(header);
                } else if (header != null) {
                    line.u();
                    header.Q(" ");
                    header.Q(line.M());
                }
            }
        }

        /// <summary>
        /// An explicit Authorization value wins. Without one, a non-empty value from authProvider
        /// is used. Only when both are empty is a signature computed from account, key, method,
        /// URL, query parameters and headers.
        /// </summary>
        private void SetAuthorization(int method, string url) {
            if (authorization.I() == 0) {
                if (((GFe)this).E(authProvider.S()) > 0) {
                    base.wq(authProvider.S());
                } else {
                    GFk methodName = new GFk();
                    GFk signature = new GFk();
                    K(method, methodName);
                    signer.M(account.M(), accessKey.M());
                    signer.M(methodName.M(), url, qir, qiq, signature);
                    base.wq(signature.M());
                }
            } else {
                base.wq(authorization.M());
            }
        }

        /// <summary>
        /// Joins the headers as "Name: value" lines, each ended by CRLF, in the order they were
        /// added.
        /// </summary>
        private void SetRequestHeaderString() {
            GFk headers = new GFk();
            Gzo header = null;
            for (int i = 0; i < qiq.Count; i++) {
                header = (Gzo)qiq[i];
                headers.M(header.b());
                headers.M(": ");
                headers.M(header.p());
                headers.M("\r\n");
            }

            base.wM(headers.M());
        }

        /// <summary>
        /// Every request passes through here. A negative length means the whole array. Query
        /// parameters are merged before the URL is built, and headers are added before signing
        /// because the signature covers them. The finally block skips wv() while qis is set, so a
        /// block upload runs it once in UploadInBlocks and K rather than per request.
        /// </summary>
        protected internal override void ce(string url, int method, byte[] data, int length, bool flag) {
            if (length < 0) length = data.Length;
            // A pending provider token is used only once, and only when neither Authorization nor
            // AccessKey would take over signing.
            if (authProvider.b() && authProvider.p() && authorization.I() == 0 && accessKey.I() == 0) {
                authProvider.p(false);
                base.wq(authProvider.S());
            }

            try {
                GFk requestUrl = new GFk();
                AddQueryParams(false);
                BuildRequestUrl(url, requestUrl);
                AddRequestHeaders();
                if (length > 0) {
                    signer.N(length);
                }

                SetAuthorization(method, requestUrl.M());
                SetRequestHeaderString();
                base.Ut(requestUrl.M());
                W(data, 0, length);
                H(method, flag);
            } finally {
                if (!qis) wv();
                wQ();
                Aq();
            }
        }

        /// <summary>
        /// After the base cleanup, four more request strings are cleared, including the
        /// authorization and header string set in ce, so none of them carry over to the next
        /// request.
        /// </summary>
        protected internal override void Aq() {
            base.Aq();
            base.wq("");
            base.Ux("");
            base.wM("");
            base.ws("");
        }

        /// <summary>
        /// Raises an error only when the response has x-ms-error-code, such as "Server Error
        /// [BlobNotFound]: " plus the body. AuthenticationFailed gives 603 and anything else 600. A
        /// failure while formatting is swallowed, and an empty message means no throw.
        /// </summary>
        protected internal override void Am() {
            string errorCode = this.st("x-ms-error-code");
            if (!(((GFe)this).E(errorCode) > 0)) return;
            GFk message = new GFk();
            try {
                message.I("Server Error [%s]: ", new object[] { errorCode });
                message.M(UH(this.sz()));
            } catch (System.Exception) {
            }

            if (message.I() > 0) {
                if (message.wh("AuthenticationFailed")) {
                    throw new GFF(603, message.M());
                }

                throw new GFF(600, message.M());
            }
        }

        /// <summary>
        /// Builds a message from the XML error body: "Server Error [code]", then the message,
        /// reason, header name and query parameter name when present. A body that cannot be parsed
        /// gives a fixed text instead. It always throws, 603 for AuthenticationFailed and 600
        /// otherwise.
        /// </summary>
        protected internal override void AB(GFk response) {
            GFk message = new GFk();
            AK();
            try {
                base.C.C(response.M());
                base.C.sX();
                M("/Error/Code");
                message.I("Server Error [%s]", new object[] { base.f() });
                if (base.E("/Error/Message")) {
                    message.M(": ");
                    message.M(base.f());
                }

                if (base.E("/Error/Reason")) {
                    message.M(" (Reason: ");
                    message.M(base.f());
                    message.N(')');
                }

                if (base.E("/Error/HeaderName")) {
                    message.M(" (HeaderName: ");
                    message.M(base.f());
                    message.N(')');
                }

                if (base.E("/Error/QueryParameterName")) {
                    message.M(" (QueryParameterName: ");
                    message.M(base.f());
                    message.N(')');
                }
            } catch (System.Exception) {
                message.f("Unable to parse the response error from the received data.");
            }

            if (message.wh("AuthenticationFailed")) {
                throw new GFF(603, message.M());
            }

            throw new GFF(600, message.M());
        }

        /// <summary>
        /// Each Fire* method passes its arguments to the listener unchanged and does nothing when
        /// no listener was set up.
        /// </summary>
        public void FireBlobList(string name, string containerName, int blobType, string snapshotId, long contentLength, string contentType, string creationTime, string lastModified, string etag, bool deleted, bool leased, int leaseState) {
            if (listener != null) {
                listener.FireBlobList(name, containerName, blobType, snapshotId, contentLength, contentType, creationTime, lastModified, etag, deleted, leased, leaseState);
            }
        }

        public void FireBlockList(string id, int blockListType, int size) {
            if (listener != null) {
                listener.FireBlockList(id, blockListType, size);
            }
        }

        public void FireContainerList(string name, string etag, string lastModified, bool leased, int publicAccess) {
            if (listener != null) {
                listener.FireContainerList(name, etag, lastModified, leased, publicAccess);
            }
        }

        /// <summary>
        /// The cancel array goes to the listener as the same object, so a value the listener stores
        /// in it is what the caller sees after the call.
        /// </summary>
        public override void FireFragmentComplete(int fragment, int fragmentCount, bool[] cancel) {
            if (listener != null) {
                listener.FireFragmentComplete(fragment, fragmentCount, cancel);
            }
        }

        public void FireMetadataList(string containerName, string blobName, string snapshotId, string name, string value) {
            if (listener != null) {
                listener.FireMetadataList(containerName, blobName, snapshotId, name, value);
            }
        }

        public void FirePrefixList(string value) {
            if (listener != null) {
                listener.FirePrefixList(value);
            }
        }
    }
}
