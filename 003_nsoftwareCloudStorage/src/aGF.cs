/*
 * Sends requests to the Glacier REST API and turns the replies into fields, lists and events. Each
 * public operation records an operation code and its identifiers in fields, checks the vault name
 * and calls SendRequest. SendRequest clears old results, builds the URL, headers and body, signs
 * them with aGt, sends the request and parses the JSON or XML reply, and every stage branches on
 * currentOperation. Multipart uploads share state across calls: initiation resets archiveSize and
 * partTreeHashes, each part upload adds to them, and completion combines them into the archive
 * tree hash. List operations keep a marker per list, which the next call of the same list sends to
 * fetch the following page.
 */
using System;

namespace cs220U {
  internal sealed class aGF : Gzs {
    private int jobCompletionFilter;
    private int jobStatusFilter;
    /// <summary>
    /// Operation code from 1 to 19, set by each public request method before SendRequest.
    /// ClearResults, BuildUrl, BuildHeaders, BuildBody, GetHttpMethod and the reply switch all
    /// branch on it, so a new operation needs a case in each of them.
    /// </summary>
    private int currentOperation;
    private int jobType;
    /// <summary>
    /// Zero-based in effect: BuildBody multiplies it by the part size to get the Content-Range
    /// start, so part 0 starts at byte 0.
    /// </summary>
    private int partNumber;
    /// <summary>
    /// For this and the three limits below, only values from 1 to 999 add a limit query parameter.
    /// The default of 1000, and anything outside that range, sends none.
    /// </summary>
    private int maxListVaultResults;
    private int maxListJobResults;
    private int maxListPartResults;
    private int maxListMultipartUploadResults;
    private int jobInventoryFormat;
    /// <summary>
    /// Part size in MiB, not bytes. BuildHeaders and BuildBody multiply it by 1024 * 1024, and
    /// ParsePartList divides the reply's byte count back down into it.
    /// </summary>
    private int partSize;
    /// <summary>
    /// Running byte total for the multipart completion request. v() zeroes it, each part upload
    /// adds its body length, and PreparePartHashes may recompute it from a parts listing.
    /// </summary>
    private long archiveSize;
    private bool useSSL;
    private aGt signer;
    private GxC xmlParser;
    private Gxw jsonParser;
    /// <summary>
    /// Chooses which parser ReadValue and GetElementCount consult. PerformRequest sets it from the
    /// reply's Content-Type, both on success and while reading an error body.
    /// </summary>
    private bool isJsonResponse;
    private aet jobs = new aet();
    private aet multipartUploads = new aet();
    private aet parts = new aet();
    private aet vaults = new aet();
    private aNN vaultNotifications = new aNN();
    private GFk requestId = new GFk();
    private Gzw jobOutputData = new Gzw();
    private GFk jobOutputText = new GFk();
    private GFk vaultMarker = new GFk();
    private GFk jobMarker = new GFk();
    private GFk partMarker = new GFk();
    private GFk multipartUploadMarker = new GFk();
    private GFk archiveId = new GFk();
    private GFk jobSnsTopic = new GFk();
    private GFk vaultName = new GFk();
    private GFk archiveDescription = new GFk();
    private GFk responseTreeHash = new GFk();
    private GFk multipartUploadId = new GFk();
    private GFk jobId = new GFk();
    private GFk jobRetrievalByteRange = new GFk();
    private GFk jobOutputByteRange = new GFk();
    private GFk jobDescription = new GFk();
    /// <summary>
    /// Filled by BuildBody for every request, including those without a body, and read by
    /// SignRequest, so signing has to come after the body is built.
    /// </summary>
    private GFk payloadHash = new GFk();
    private GFk locationUri = new GFk();
    /// <summary>
    /// Raw per-part tree hashes in the order they were appended. ComputeArchiveTreeHash combines
    /// them in that order, so the same parts appended in another order give a different combined
    /// value.
    /// </summary>
    private GFN partTreeHashes = new GFN();
    private GFk url = new GFk();
    private GFk otherHeaders = new GFk();
    private GFk region = new GFk();
    private GFk accessKey = new GFk();
    private GFk secretKey = new GFk();
    /// <summary>
    /// Stays null unless the owner passed to the constructor is an apN. The four event methods at
    /// the end of the class drop their events in that case.
    /// </summary>
    private apN component = null;

    /// <summary>
    /// Both parsers receive this instance. Reset then sets the region, which also builds the
    /// default URL, and it initialises the signer with the keys as Reset leaves them.
    /// </summary>
    public aGF(object owner, object config) : base(owner, config) {
      if (owner is apN) component = (apN)owner;
      signer = new aGt(config);
      xmlParser = new GxC(null, this);
      jsonParser = new Gxw(null, this);
      this.Reset();
    }

    private void Reset() {
      jobStatusFilter = 0;
      jobCompletionFilter = 0;
      currentOperation = 0;
      jobType = 0;
      partNumber = 0;
      maxListVaultResults = 1000;
      maxListJobResults = 1000;
      maxListPartResults = 1000;
      this.maxListMultipartUploadResults = 1000;
      jobInventoryFormat = 0;
      partSize = 1;
      archiveSize = 0;
      // useSSL is assigned before f("us-east-1") because f rebuilds the URL from it.
      useSSL = true;
      isJsonResponse = false;
      jobs.Clear();
      multipartUploads.Clear();
      parts.Clear();
      vaults.Clear();
      vaultNotifications.W();
      requestId.E();
      jobOutputData.v();
      jobOutputText.E();
      vaultMarker.E();
      jobMarker.E();
      partMarker.E();
      multipartUploadMarker.E();
      archiveId.E();
      jobSnsTopic.E();
      vaultName.E();
      archiveDescription.E();
      responseTreeHash.E();
      multipartUploadId.E();
      jobId.E();
      jobRetrievalByteRange.E();
      jobOutputByteRange.E();
      jobDescription.E();
      locationUri.E();
      otherHeaders.E();
      accessKey.E();
      secretKey.E();
      // Setting the region rebuilds the URL, so a reset also replaces any custom URL with the
      // us-east-1 endpoint.
      f("us-east-1");
      Br(64000);
      wl(1);
      // Runs last so that the signer receives the keys as they were just reset.
      ResetSigner();
    }

    public string E() {
      return accessKey.M();
    }

    /// <summary>
    /// The key setters do not refresh the signer. ResetSigner reads both keys again before every
    /// signature, so a change takes effect on the next request.
    /// </summary>
    public void N(string value) {
      accessKey.f(value);
      accessKey.u();
    }

    public byte[] W() {
      return jobOutputData.l();
    }

    public void l(byte[] value) {
      jobOutputData.N(value);
    }

    public string x() {
      return url.M();
    }

    /// <summary>
    /// Called both by users of the class and by UpdateUrl. One trailing slash is removed so that
    /// BuildUrl can append paths that start with "/". Setting a URL here leaves the region field
    /// unchanged; the signing region is later taken from the URL text itself.
    /// </summary>
    public void Y(string value) {
      url.f(value);
      url.Q();
      if (url.ww("/")) {
        url.E(0, url.I() - 1);
      }
    }

    /// <summary>
    /// Gives the text form of the job output as bytes via GFh.CM. The text is filled only when the
    /// job-output reply is not application/octet-stream.
    /// </summary>
    public byte[] l() {
      return GFh.CM(jobOutputText.M());
    }

    public aet H() {
      return jobs;
    }

    public string K() {
      return jobMarker.M();
    }

    public void v(string value) {
      jobMarker.f(value);
    }

    public string j() {
      return multipartUploadMarker.M();
    }

    public void o(string value) {
      multipartUploadMarker.f(value);
    }

    public aet t() {
      return multipartUploads;
    }

    public aNN C() {
      return vaultNotifications;
    }

    /// <summary>
    /// Replaces the notification object. Ne reads its topic and event code when it builds the PUT
    /// body.
    /// </summary>
    public void C(aNN value) {
      vaultNotifications = value;
    }

    public string f() {
      return otherHeaders.M();
    }

    public void D(string value) {
      otherHeaders.f(value);
    }

    public string r() {
      return partMarker.M();
    }

    public void I(string value) {
      partMarker.f(value);
    }

    public aet p() {
      return parts;
    }

    public string o() {
      return region.M();
    }

    /// <summary>
    /// An empty input falls back to us-east-1, and a value that matches "eu" under Z becomes
    /// eu-west-1. In both cases UpdateUrl then overwrites any URL set earlier through Y.
    /// </summary>
    public void f(string value) {
      region.f(value);
      region.f();
      if (region.I() == 0) {
        region.f("us-east-1");
      }
      else if (region.Z("eu")) {
        region.f("eu-west-1");
      }
      UpdateUrl();
    }

    public string Z() {
      return secretKey.M();
    }

    public void G(string value) {
      secretKey.f(value);
      secretKey.u();
    }

    public bool EN() {
      return useSSL;
    }
    /// <summary>
    /// Changing the scheme rebuilds the URL from the current region, which discards a custom URL.
    /// </summary>
    public void Z(bool value) {
      useSSL = value;
      UpdateUrl();
    }

    public aet EE() {
      return vaults;
    }

    public string EW() {
      return vaultMarker.M();
    }

    public void NU(string value) {
      vaultMarker.f(value);
    }

    /// <summary>
    /// The base state is reset first, then this class's fields, ending with a fresh URL and signer.
    /// </summary>
    public override void iO() {
      base.iO();
      this.Reset();
    }

    /// <summary>
    /// Settings tested together with S() are read-only: when S() is false they fall through to
    /// base.Xd. The others return their current value when S() is true; otherwise they store
    /// setting.l() or setting.N() and return an empty string. Numbers are stored without range
    /// checks, and the limit rules apply only later, in BuildUrl.
    /// </summary>
    protected internal override string Xd(GFB setting) {
      if (setting.E("RequestId") && setting.S()) {
        return requestId.M();
      }
      else if (setting.E("LocationURI") && setting.S()) {
        return locationUri.M();
      }
      else if (setting.E("IsVaultPaged") && setting.S()) {
        return Ej() ? "True" : "False";
      }
      else if (setting.E("IsJobPaged") && setting.S()) {
        return EA() ? "True" : "False";
      }
      else if (setting.E("IsPartPaged") && setting.S()) {
        return EK() ? "True" : "False";
      }
      else if (setting.E("IsMultipartUploadPaged") && setting.S()) {
        return EV() ? "True" : "False";
      }
      else if (setting.E("MaxListVaultResults")) {
        if (setting.S()) return maxListVaultResults.ToString() ?? "";
        else {
          maxListVaultResults = setting.l();
          return "";
        }
      }
      else if (setting.E("MaxListJobResults")) {
        if (setting.S()) return maxListJobResults.ToString() ?? "";
        else {
          maxListJobResults = setting.l();
          return "";
        }
      }
      else if (setting.E("MaxListPartResults")) {
        if (setting.S()) return maxListPartResults.ToString() ?? "";
        else {
          maxListPartResults = setting.l();
          return "";
        }
      }
      else if (setting.E("MaxListMultipartUploadResults")) {
        if (setting.S()) return maxListMultipartUploadResults.ToString() ?? "";
        else {
          maxListMultipartUploadResults = setting.l();
          return "";
        }
      }
      else if (setting.E("JobRetrievalByteRange")) {
        if (setting.S()) return jobRetrievalByteRange.M();
        else {
          jobRetrievalByteRange.f(setting.N());
          return "";
        }
      }
      else if (setting.E("JobOutputByteRange")) {
        if (setting.S()) return jobOutputByteRange.M();
        else {
          jobOutputByteRange.f(setting.N());
          return "";
        }
      }
      else if (setting.E("JobDescription")) {
        if (setting.S()) return jobDescription.M();
        else {
          jobDescription.f(setting.N());
          return "";
        }
      }
      else if (setting.E("JobInventoryFormat")) {
        if (setting.S()) return jobInventoryFormat.ToString() ?? "";
        else {
          jobInventoryFormat = setting.l();
          return "";
        }
      }
      else if (setting.E("PartSize")) {
        if (setting.S()) return partSize.ToString() ?? "";
        else {
          partSize = setting.l();
          return "";
        }
      }
      else if (setting.E("JobCompletionFilter")) {
        if (setting.S()) return jobCompletionFilter.ToString() ?? "";
        else {
          jobCompletionFilter = setting.l();
          return "";
        }
      }
      else if (setting.E("JobStatusFilter")) {
        if (setting.S()) return jobStatusFilter.ToString() ?? "";
        else {
          jobStatusFilter = setting.l();
          return "";
        }
      }
      else if (setting.E("URL")) {
        if (setting.S()) return x();
        else {
          // Goes through Y, so the trailing-slash rule applies to values set here too.
          Y(setting.N());
          return "";
        }
      }
      else if (setting.E("RawRequest") || setting.E("FullRequest")) {
        // Both reading and writing these settings fail with 602 unless ss() is true.
        if (!this.ss()) throw new GFF(602, "You must set TransferredRequest to On first.");
        if (setting.S()) return GFh.CO(pyk) + GFh.CO(pyl.S());
        else return "";
      }
      else if (setting.E("RawResponse") || setting.E("FullResponse")) {
        // Joins sz(), JX() and the GFh.Cd form of Jg() with CRLF. Writing this setting has no
        // effect.
        if (setting.S()) return this.sz() + "\r\n" + JX() + "\r\n" + GFh.Cd(Jg());
        else return "";
      }
      else if (setting.E("LastCanonicalRequest") && setting.S()) {
        // Both values come from the signer's last signing pass, so they reflect the most recent
        // SendRequest.
        return signer.S();
      }
      else if (setting.E("LastStringToSign") && setting.S()) {
        return signer.a();
      }
      else return base.Xd(setting);
    }

    /// <summary>
    /// Operation 16: a DELETE on the multipart upload path.
    /// </summary>
    public void M(string vault, string uploadId) {
      currentOperation = 16;
      vaultName.f(vault);
      multipartUploadId.f(uploadId);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 15. PreparePartHashes runs before SendRequest because BuildHeaders sends the
    /// archive size and the combined tree hash that it sets up. The returned id is read from the
    /// x-amz-archive-id reply header.
    /// </summary>
    public string K(string vault, string uploadId) {
      string result = "";
      currentOperation = 15;
      vaultName.f(vault);
      multipartUploadId.f(uploadId);
      ValidateVaultName(vault);
      PreparePartHashes();
      SendRequest();
      result = archiveId.M();
      return result;
    }

    /// <summary>
    /// Operation 10: a POST to jobs. A type of 0 builds an archive-retrieval body and 1 an
    /// inventory-retrieval body; any other value sends an empty body. The job id comes from the
    /// x-amz-job-id reply header.
    /// </summary>
    public string N(string vault, int type, string archive, string topic) {
      string result = "";
      currentOperation = 10;
      jobType = type;
      vaultName.f(vault);
      archiveId.f(archive);
      jobSnsTopic.f(topic);
      ValidateVaultName(vault);
      SendRequest();
      result = jobId.M();
      return result;
    }

    /// <summary>
    /// Operation 1: a PUT on the vault path. The reply's Location header is stored in locationUri.
    /// </summary>
    public void NN(string vault) {
      currentOperation = 1;
      vaultName.f(vault);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 9: a DELETE on the archive path, with the archive id URL-encoded into the path.
    /// </summary>
    public void E(string vault, string archive) {
      currentOperation = 9;
      vaultName.f(vault);
      archiveId.f(archive);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 7: a DELETE on notification-configuration. ClearResults empties vaultNotifications
    /// before the request is sent.
    /// </summary>
    public void NP(string vault) {
      currentOperation = 7;
      vaultName.f(vault);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 2: a DELETE on the vault path. Nothing besides the request id is read from the
    /// reply.
    /// </summary>
    public void Nh(string vault) {
      currentOperation = 2;
      vaultName.f(vault);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 11: a GET on the job path. ParseJob clears jobs and stores the single job without
    /// firing an event.
    /// </summary>
    public void I(string vault, string job) {
      currentOperation = 11;
      vaultName.f(vault);
      jobId.f(job);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 12: a GET on the job output path, with a Range header when JobOutputByteRange is
    /// set. PN(true) is paired with wE() in a finally block, so wE() runs even if the request
    /// throws.
    /// </summary>
    public void u(string vault, string job) {
      currentOperation = 12;
      vaultName.f(vault);
      jobId.f(job);
      ValidateVaultName(vault);
      PN(true);
      jobOutputData.v();
      try {
        SendRequest();
      }
      finally {
        wE();
      }
      // Content-Type decides the form. application/octet-stream output also records the reply's
      // tree hash header; anything else is treated as text.
      GFk contentType = new GFk();
      contentType.f(st("Content-Type"));
      bool isText = !contentType.wh("application/octet-stream");
      if (!isText) {
        responseTreeHash.f(st("x-amz-sha256-tree-hash"));
      }
      // When qid is empty, qip is null and qii.b() is positive, AH() runs, and then the buffer of
      // the detected form (text or data) is cleared.
      if (qid.I() == 0 && qip == null) {
        if (qii.b() > 0) {
          AH();
          if (isText) {
            jobOutputText.E();
          }
          else {
            jobOutputData.v();
          }
        }
      }
      // A non-empty qid clears both buffers, passes qid and jobOutputData to N() and qid to PQ(),
      // and then empties qid, so the next call skips this branch unless qid is set again.
      if (qid.I() > 0) {
        jobOutputData.v();
        jobOutputText.E();
        N(qid.M(), false, jobOutputData, (aed)null);
        PQ(qid.M());
        qid.E();
      }
    }

    /// <summary>
    /// Operation 6: a GET on notification-configuration. The topic and the event code are parsed
    /// into vaultNotifications.
    /// </summary>
    public void Nl(string vault) {
      currentOperation = 6;
      vaultName.f(vault);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 3: a GET on the vault path. ParseVault reads the fields from the reply root.
    /// </summary>
    public void Ns(string vault) {
      currentOperation = 3;
      vaultName.f(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 13: a GET on jobs with completed, marker, statuscode and limit query parameters
    /// taken from the filter fields. With base.T true and a non-empty job marker, jobs keeps the
    /// earlier pages.
    /// </summary>
    public void NY(string vault) {
      currentOperation = 13;
      vaultName.f(vault);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 18: a GET that lists multipart uploads, paged by multipartUploadMarker.
    /// </summary>
    public void Nv(string vault) {
      currentOperation = 18;
      vaultName.f(vault);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 17: a GET on the multipart upload path, paged by partMarker. The parts it fills
    /// are what PreparePartHashes uses on completion.
    /// </summary>
    public void Q(string vault, string uploadId) {
      currentOperation = 17;
      vaultName.f(vault);
      multipartUploadId.f(uploadId);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Operation 4 lists vaults without a vault name, so no name check runs. The listing is paged
    /// by vaultMarker.
    /// </summary>
    public void Ed() {
      currentOperation = 4;
      SendRequest();
    }

    /// <summary>
    /// Operation 5: a PUT on notification-configuration. ValidateSnsTopic runs before anything is
    /// built, so a missing topic fails with 202 before SendRequest is reached.
    /// </summary>
    public void Ne(string vault) {
      currentOperation = 5;
      vaultName.f(vault);
      ValidateVaultName(vault);
      ValidateSnsTopic();
      SendRequest();
    }

    /// <summary>
    /// Operation 14. archiveSize and partTreeHashes are reset here, and ClearResults clears parts.
    /// The next completion therefore combines only the parts uploaded after this call, unless a
    /// part listing fills parts again.
    /// </summary>
    public string v(string vault, string description) {
      string result = "";
      currentOperation = 14;
      archiveSize = 0;
      partTreeHashes.K();
      vaultName.f(vault);
      archiveDescription.f(description);
      ValidateVaultName(vault);
      SendRequest();
      result = multipartUploadId.M();
      return result;
    }

    /// <summary>
    /// Operation 8. LoadUploadData chooses the payload source, and the returned id comes from the
    /// x-amz-archive-id reply header.
    /// </summary>
    public string f(string vault, string description) {
      string result = "";
      currentOperation = 8;
      vaultName.f(vault);
      archiveDescription.f(description);
      ValidateVaultName(vault);
      SendRequest();
      result = archiveId.M();
      return result;
    }

    /// <summary>
    /// Operation 19. When Av() is true the call is rejected with 601 before any field changes. part
    /// is multiplied by PartSize to place the Content-Range, so part numbers act as zero-based
    /// offsets.
    /// </summary>
    public void b(string vault, string uploadId, int part) {
      if (Av()) {
        throw new GFF(601, "Encryption is not supported for multipart uploads.");
      }
      currentOperation = 19;
      partNumber = part;
      vaultName.f(vault);
      multipartUploadId.f(uploadId);
      ValidateVaultName(vault);
      SendRequest();
    }

    /// <summary>
    /// Reuses the base.r buffer, emptying it before aGt.Bc writes into it.
    /// </summary>
    private string UrlEncode(string value) {
      base.r.E();
      aGt.Bc(value, base.r);
      return base.r.M();
    }

    /// <summary>
    /// Puts the stored part hashes into one buffer and combines them into a hex string. With no
    /// parts stored the buffer stays empty and the combining loop does not run.
    /// </summary>
    private void ComputeArchiveTreeHash(GFk result) {
      GFk hashes = new GFk();
      for (int index = 0; index < partTreeHashes.M(); index++) {
        hashes.M(partTreeHashes.E(index), partTreeHashes.Q(index));
      }
      CombineTreeHash(hashes, result, true);
    }

    /// <summary>
    /// Splits data into 1 MiB (1048576-byte) chunks, applies aGt.BX to each chunk and collects the
    /// digests, which CombineTreeHash then reduces. A 2.5 MiB body gives three chunks of 1048576,
    /// 1048576 and 524288 bytes. result serves as scratch for each chunk digest; CombineTreeHash
    /// empties it before writing the final value. An empty body produces no chunk digest.
    /// </summary>
    private void ComputeTreeHash(GFk data, GFk result, bool hexEncode) {
      GFk remaining = new GFk();
      GFk chunkHashes = new GFk();
      GFk chunk = new GFk();
      int chunkSize = 1048576;
      remaining.b(data.M(), data.I());
      while (remaining.I() > 0) {
        int length = remaining.I() > chunkSize ? chunkSize : remaining.I();
        chunk.b(remaining.M(), length);
        aGt.BX(chunk, result);
        chunkHashes.M(result.M(), result.I());
        // The last chunk empties the remainder; otherwise o(length) moves past the consumed bytes
        // so the loop advances.
        if (length == remaining.I()) {
          remaining.E();
        }
        else {
          remaining.o(length);
        }
      }
      CombineTreeHash(chunkHashes, result, hexEncode);
    }

    /// <summary>
    /// Treats the input as consecutive 32-byte digests. Each round hashes them in 64-byte pairs and
    /// carries an odd trailing digest up unchanged, until at most 32 bytes remain. With three
    /// digests, round one hashes the first pair and carries the third, leaving 64 bytes; round two
    /// hashes those 64 bytes down to 32. A single digest is returned as it is.
    /// </summary>
    private void CombineTreeHash(GFk hashes, GFk result, bool hexEncode) {
      GFk pending = new GFk();
      GFk level = new GFk();
      GFk pair = new GFk();
      result.E();
      level.b(hashes.M(), hashes.I());
      while (level.I() > 32) {
        pending.b(level.M(), level.I());
        level.E();
        while (!(pending.I() < 64)) {
          pair.b(pending.M(), 64);
          aGt.BX(pair, result);
          level.M(result.M(), result.I());
          if (64 == pending.I()) {
            pending.E();
          }
          else {
            pending.o(64);
          }
        }
        level.M(pending.M(), pending.I());
      }
      // With hexEncode false the raw bytes are kept, so part hashes can later be recombined in
      // ComputeArchiveTreeHash; true gives the header form.
      if (hexEncode) {
        aGt.BB(level, result);
      }
      else {
        result.b(level.M(), level.I());
      }
    }

    /// <summary>
    /// Acts only when a part listing has filled parts. It then replaces archiveSize and
    /// partTreeHashes with the sizes and hashes from that listing, in listing order, passing each
    /// hash string through aGt.BO. With an empty list, the values added by part uploads are kept.
    /// </summary>
    private void PreparePartHashes() {
      if (parts.Count == 0) {
        return;
      }
      archiveSize = 0;
      partTreeHashes.K();
      for (int index = 0; index < parts.Count; index++) {
        aNp part = (aNp)parts[index];
        GFk hash = new GFk();
        GFk hexHash = new GFk();
        archiveSize += part.Q();
        hexHash.f(part.o());
        aGt.BO(hexHash, hash);
        partTreeHashes.N(hash.M(), hash.I());
      }
    }

    /// <summary>
    /// The topic from vaultNotifications.S(), after topic.f(), has to pass wL against
    /// "arn:aws:sns"; otherwise 202 is thrown.
    /// </summary>
    private void ValidateSnsTopic() {
      GFk topic = new GFk();
      topic.f(vaultNotifications.S());
      topic.f();
      if (!topic.wL("arn:aws:sns")) {
        throw new GFF(202, "A valid SNS Topic must be set before attempting this operation.");
      }
    }

    /// <summary>
    /// Checks that the name is not null, that E(name) is between 1 and 255, and that each character
    /// is an ASCII letter, a digit, '.', '-' or '_'. "my-vault_01" passes; "my vault" fails at the
    /// space, and the message quotes that character.
    /// </summary>
    private void ValidateVaultName(string name) {
      if (name == null || E(name) == 0) throw new GFF(202, "Vault name cannot be empty.");
      if (E(name) > 255) throw new GFF(202, "Vault name is too long (must be <= 255).");
      GFk chars = new GFk();
      chars.f(name);
      for (int index = 0; index < chars.I(); index++) {
        char ch = chars.wN(index);
        bool isDigit = ch >= '0' && ch <= '9';
        bool isLetter = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
        if (ch != '.' && ch != '-' && ch != '_' && !isDigit && !isLetter) {
          GFk message = new GFk();
          message.M("Invalid character '");
          message.N(ch);
          message.M("' present in vault name.");
          throw new GFF(202, message.M());
        }
      }
    }

    private void UpdateUrl() {
      GFk address = new GFk();
      address.f("http");
      if (useSSL) {
        address.N('s');
      }
      address.M("://glacier.");
      if (region.I() == 0) {
        region.f("us-east-1");
      }
      address.M(region.M());
      address.M(".amazonaws.com");
      Y(address.M());
    }

    /// <summary>
    /// A JobCompletionFilter of 1 sends completed=true, 2 sends false, and any other value an empty
    /// string.
    /// </summary>
    private string GetCompletedFilterValue() {
      if (jobCompletionFilter == 1) {
        return "true";
      }
      else if (jobCompletionFilter == 2) {
        return "false";
      }
      else {
        return "";
      }
    }

    /// <summary>
    /// JobInventoryFormat 0 is JSON and 1 is CSV; any other value puts an empty Format in the
    /// inventory job body.
    /// </summary>
    private string GetInventoryFormatValue() {
      if (jobInventoryFormat == 0) return "JSON";
      else if (jobInventoryFormat == 1) return "CSV";
      else return "";
    }

    /// <summary>
    /// Maps a reply StatusCode to 1, 2 or 3, and anything unrecognised to 0; a W result of 0 counts
    /// as a match. These are the same codes GetStatusCodeFilterValue turns back into text.
    /// </summary>
    private int ParseStatusCode(string value) {
      if (W(value, "InProgress") == 0) return 1;
      else if (W(value, "Succeeded") == 0) return 2;
      else if (W(value, "Failed") == 0) return 3;
      else return 0;
    }

    private string GetStatusCodeFilterValue() {
      if (jobStatusFilter == 1) {
        return "InProgress";
      }
      else if (jobStatusFilter == 2) {
        return "Succeeded";
      }
      else if (jobStatusFilter == 3) {
        return "Failed";
      }
      else {
        return "";
      }
    }

    /// <summary>
    /// Unrecognised actions map to 0, the same code as ArchiveRetrieval.
    /// </summary>
    private int ParseJobAction(string value) {
      if (W(value, "ArchiveRetrieval") == 0) return 0;
      else if (W(value, "InventoryRetrieval") == 0) return 1;
      else return 0;
    }

    /// <summary>
    /// Returns 1 for archive events only, 2 for inventory only and 0 for both. An event list with
    /// neither also gives 0, which FormatNotificationEvents sends as both events.
    /// </summary>
    private int ParseNotificationEvents(string value) {
      GFk events = new GFk();
      events.f(value);
      events.f();
      bool hasArchive = events.wh("archiveretrievalcompleted");
      bool hasInventory = events.wh("inventoryretrievalcompleted");
      if (hasArchive && (!hasInventory)) return 1;
      else if ((!hasArchive) & hasInventory) return 2;
      else if (hasArchive & hasInventory) return 0;
      else return 0;
    }

    /// <summary>
    /// Builds the JSON array for the notification body; 0 and any unknown code list both events.
    /// </summary>
    private string FormatNotificationEvents(int events) {
      switch (events) {
        case 1: return "[\"ArchiveRetrievalCompleted\"]";
        case 2: return "[\"InventoryRetrievalCompleted\"]";
        case 0:
        default: return "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
      }
    }

    /// <summary>
    /// Inclusive length of an "a-b" range: for "0-1048575" the start is 0, the end 1048575 and the
    /// length 1048576. With no dash, or a dash at position 0, the whole text goes to AX.
    /// </summary>
    private long ParseRangeLength(string range) {
      GFk text = new GFk();
      text.f(range);
      int dash = text.wK("-");
      if (dash > 0) {
        text.o(dash + 1);
      }
      long end = text.AX();
      long start = this.ParseRangeStart(range);
      return end - start + 1;
    }

    /// <summary>
    /// Start of the range, taken from the text before the dash under the same dash rule.
    /// </summary>
    private long ParseRangeStart(string range) {
      GFk text = new GFk();
      text.f(range);
      int dash = text.wK("-");
      if (dash > 0) {
        text.E(0, dash);
      }
      return text.AX();
    }

    /// <summary>
    /// Called from Reset and before each signature, so the current keys and the "glacier" service
    /// name reach the signer.
    /// </summary>
    private void ResetSigner() {
      signer.C();
      signer.E(E(), Z(), "glacier");
    }

    /// <summary>
    /// These paging checks are true while the matching marker from the last reply is non-empty;
    /// calling the same list method again sends that marker.
    /// </summary>
    public bool EA() {
      return jobMarker.I() > 0;
    }

    public bool EV() {
      return multipartUploadMarker.I() > 0;
    }

    public bool EK() {
      return partMarker.I() > 0;
    }

    public bool Ej() {
      return vaultMarker.I() > 0;
    }

    /// <summary>
    /// Reads the next-page marker, then visits /json/JobList/[1]/ through [n]/ (1-based) and
    /// appends each job with an event. Whether jobs was cleared first was decided in ClearResults.
    /// </summary>
    private void ParseJobList() {
      GFk path = new GFk();
      ReadValue("/json/Marker", jobMarker);
      for (int count = GetElementCount("/json/JobList"), index = 0; index < count; index++) {
        path.f("/json/JobList/");
        path.M("[");
        path.Y(index + 1);
        path.M("]/");
        ParseJob(path.M(), false, true);
      }
    }

    /// <summary>
    /// clear is true for a single-job reply and false for list items; fireEvent raises the job-list
    /// event only for list items. Each field is read by child name under path, for example
    /// /json/JobList/[2]/JobId.
    /// </summary>
    private void ParseJob(string path, bool clear, bool fireEvent) {
      if (clear) jobs.Clear();
      aNa job = new aNa();
      GFk action = new GFk();
      GFk archiveIdValue = new GFk();
      GFk archiveSizeValue = new GFk();
      GFk archiveTreeHash = new GFk();
      GFk completed = new GFk();
      GFk completionDate = new GFk();
      GFk creationDate = new GFk();
      GFk inventorySize = new GFk();
      GFk description = new GFk();
      GFk jobIdValue = new GFk();
      GFk retrievalByteRange = new GFk();
      GFk treeHash = new GFk();
      GFk snsTopic = new GFk();
      GFk statusCode = new GFk();
      GFk statusMessage = new GFk();
      GFk vaultArn = new GFk();
      ReadChildValue(path, "Action", action);
      ReadChildValue(path, "ArchiveId", archiveIdValue);
      ReadChildValue(path, "ArchiveSizeInBytes", archiveSizeValue);
      ReadChildValue(path, "ArchiveSHA256TreeHash", archiveTreeHash);
      ReadChildValue(path, "Completed", completed);
      ReadChildValue(path, "CompletionDate", completionDate);
      ReadChildValue(path, "CreationDate", creationDate);
      ReadChildValue(path, "InventorySizeInBytes", inventorySize);
      ReadChildValue(path, "JobDescription", description);
      ReadChildValue(path, "JobId", jobIdValue);
      ReadChildValue(path, "RetrievalByteRange", retrievalByteRange);
      ReadChildValue(path, "SHA256TreeHash", treeHash);
      ReadChildValue(path, "SNSTopic", snsTopic);
      ReadChildValue(path, "StatusCode", statusCode);
      ReadChildValue(path, "StatusMessage", statusMessage);
      ReadChildValue(path, "VaultARN", vaultArn);
      job.NU(ParseJobAction(action.M()));
      job.N(archiveIdValue.M());
      job.Nh(archiveSizeValue.AX());
      job.l(archiveTreeHash.M());
      job.NN(completed.wM("true"));
      job.Y(completionDate.M());
      job.v(creationDate.M());
      job.NP(inventorySize.AX());
      job.o(description.M());
      job.C(jobIdValue.M());
      job.I(treeHash.M());
      job.D(snsTopic.M());
      job.Z(ParseStatusCode(statusCode.M()));
      job.f(statusMessage.M());
      job.G(vaultArn.M());
      jobs.Add(job);
      if (fireEvent) t(job.AI(), job.K(), job.Av(), job.E(), job.Au(), job.I(), job.u(), job.Q(), job.v(), job.f(), job.H(), job.AE(), job.AM(), job.AK(), job.AQ());
    }

    /// <summary>
    /// Reads /json/Events/[1]/, [2]/ and so on as strings, joins them with commas and wraps them in
    /// brackets. result is overwritten by each item read and then replaced with the joined form.
    /// </summary>
    private void ReadArray(string path, GFk result) {
      GFN items = new GFN();
      GFk itemPath = new GFk();
      int count = GetElementCount(path);
      for (int index = 1; index <= count; index++) {
        itemPath.f(path);
        itemPath.N('/');
        itemPath.N('[');
        itemPath.Y(index);
        itemPath.N(']');
        itemPath.N('/');
        ReadValue(itemPath.M(), result);
        items.t(result.M());
      }
      GFk joined = new GFk();
      v(items, ",", joined);
      result.f("[");
      result.M(joined.M());
      result.M("]");
    }

    /// <summary>
    /// The field buffers are reused for every upload in the list; ReadValue calls E() on each
    /// before the lookup.
    /// </summary>
    private void ParseMultipartUploadList() {
      GFk description = new GFk();
      GFk creationDate = new GFk();
      GFk uploadId = new GFk();
      GFk partSizeValue = new GFk();
      GFk vaultArn = new GFk();
      GFk path = new GFk();
      ReadValue("/json/Marker", multipartUploadMarker);
      for (int count = GetElementCount("/json/UploadsList"), index = 0; index < count; index++) {
        aNk upload = new aNk();
        path.f("/json/UploadsList/");
        path.M("[");
        path.Y(index + 1);
        path.M("]/");
        ReadChildValue(path.M(), "ArchiveDescription", description);
        ReadChildValue(path.M(), "CreationDate", creationDate);
        ReadChildValue(path.M(), "MultipartUploadId", uploadId);
        ReadChildValue(path.M(), "PartSizeInBytes", partSizeValue);
        ReadChildValue(path.M(), "VaultARN", vaultArn);
        upload.b(description.M());
        upload.p(creationDate.M());
        upload.S(uploadId.M());
        upload.H(vaultArn.M());
        // Bytes to whole MiB by integer division, so 4194304 becomes 4 and anything under 1 MiB
        // becomes 0.
        upload.M((int)(partSizeValue.AX() / 1024 / 1024));
        multipartUploads.Add(upload);
        M(upload.l(), upload.Y(), upload.v(), upload.o(), upload.C());
      }
    }

    /// <summary>
    /// Fills vaultNotifications with the SNSTopic and the event code from the Events array.
    /// </summary>
    private void ParseNotificationConfiguration() {
      GFk events = new GFk();
      GFk topic = new GFk();
      ReadValue("/json/SNSTopic", topic);
      ReadArray("/json/Events", events);
      vaultNotifications.p(topic.M());
      vaultNotifications.t(ParseNotificationEvents(events.M()));
    }

    /// <summary>
    /// Fields that belong to the whole upload are read once and copied to every part, while each
    /// part's RangeInBytes gives its own start and length.
    /// </summary>
    private void ParsePartList() {
      GFk description = new GFk();
      GFk creationDate = new GFk();
      GFk uploadId = new GFk();
      GFk partSizeValue = new GFk();
      GFk range = new GFk();
      GFk treeHash = new GFk();
      GFk vaultArn = new GFk();
      GFk path = new GFk();
      ReadValue("/json/ArchiveDescription", description);
      ReadValue("/json/CreationDate", creationDate);
      ReadValue("/json/MultipartUploadId", uploadId);
      ReadValue("/json/Marker", partMarker);
      ReadValue("/json/PartSizeInBytes", partSizeValue);
      ReadValue("/json/VaultARN", vaultArn);
      // Overwrites partSize from the listing, by integer division into MiB, so later part uploads
      // use the listed size.
      partSize = partSizeValue.H() / 1024 / 1024;
      for (int count = GetElementCount("/json/Parts"), index = 0; index < count; index++) {
        aNp part = new aNp();
        path.f("/json/Parts/");
        path.M("[");
        path.Y(index + 1);
        path.M("]/");
        ReadChildValue(path.M(), "RangeInBytes", range);
        ReadChildValue(path.M(), "SHA256TreeHash", treeHash);
        part.M(description.M());
        part.K(creationDate.M());
        part.E(uploadId.M());
        part.v(ParseRangeLength(range.M()));
        part.Q(ParseRangeStart(range.M()));
        part.u(vaultArn.M());
        part.I(treeHash.M());
        parts.Add(part);
        A(part.M(), part.v(), part.r(), part.I(), part.Q(), part.o(), part.C());
      }
    }

    /// <summary>
    /// Same shape as ParseJobList, applied to /json/VaultList and the vault marker.
    /// </summary>
    private void ParseVaultList() {
      GFk path = new GFk();
      ReadValue("/json/Marker", vaultMarker);
      for (int count = GetElementCount("/json/VaultList"), index = 0; index < count; index++) {
        path.f("/json/VaultList/");
        path.M("[");
        path.Y(index + 1);
        path.M("]/");
        ParseVault(path.M(), false, true);
      }
    }

    /// <summary>
    /// clear is true only for a single-vault reply read at /json/; list items pass false and raise
    /// the vault-list event.
    /// </summary>
    private void ParseVault(string path, bool clear, bool fireEvent) {
      if (clear) vaults.Clear();
      aNe vault = new aNe();
      GFk creationDate = new GFk();
      GFk lastInventoryDate = new GFk();
      GFk archiveCount = new GFk();
      GFk sizeInBytes = new GFk();
      GFk vaultArn = new GFk();
      GFk name = new GFk();
      ReadChildValue(path, "CreationDate", creationDate);
      ReadChildValue(path, "LastInventoryDate", lastInventoryDate);
      ReadChildValue(path, "NumberOfArchives", archiveCount);
      ReadChildValue(path, "SizeInBytes", sizeInBytes);
      ReadChildValue(path, "VaultARN", vaultArn);
      ReadChildValue(path, "VaultName", name);
      vault.H(creationDate.M());
      vault.o(lastInventoryDate.M());
      vault.C(archiveCount.H());
      vault.M(sizeInBytes.AX());
      vault.r(vaultArn.M());
      vault.Q(name.M());
      vaults.Add(vault);
      if (fireEvent) M(vault.a(), vault.N(), vault.v(), vault.S(), vault.f(), vault.b());
    }

    /// <summary>
    /// Reads from the file named by fileName when it is non-empty. Otherwise it reads from base.P,
    /// or from the file named by base.f() when base.P is null and qii.b() is positive. Data arrives
    /// in 64 KiB blocks until iP returns 0 or less, and any failure becomes GFF 2801. Only sources
    /// opened here are closed, with close errors ignored, so base.P stays open for its owner. The
    /// return value is always 0.
    /// </summary>
    private int ReadUploadData(GFk data, string fileName) {
      aed source = base.P;
      bool ownsSource = false;
      try {
        if (E(fileName) > 0) {
          source = new aex(fileName);
          ownsSource = true;
        }
        else if ((source == null) && (qii.b() > 0)) {
          source = new aex(base.f());
          ownsSource = true;
        }
        byte[] buffer = new byte[65536];
        int read = 0;
        while ((read = source.iP(buffer)) > 0) {
          data.K(buffer, read);
        }
      }
      catch (System.Exception) {
        throw new GFF(2801, "Error encrypting object.");
      }
      finally {
        if (ownsSource && source != null) {
          try {
            source.@is();
          }
          catch (System.Exception) {}
        }
      }
      return 0;
    }

    /// <summary>
    /// Rebuilds qiq from scratch for each request: the fixed API version header, the operation's
    /// own headers, then OtherHeaders. Headers that depend on the body, such as the tree hash, are
    /// added later by BuildBody.
    /// </summary>
    private void BuildHeaders() {
      GFk value = new GFk();
      qiq.Clear();
      AX("x-amz-glacier-version", "2012-06-01");
      if (currentOperation == 8) {
        AX("x-amz-archive-description", archiveDescription.M());
      }
      else if (currentOperation == 12) {
        if (jobOutputByteRange.I() > 0) {
          value.f("bytes=");
          value.M(jobOutputByteRange.M());
          AX("Range", value.M());
        }
      }
      else if (currentOperation == 14) {
        // 1024L makes the product a long, so large part sizes do not overflow int.
        value.t(partSize * 1024L * 1024L);
        AX("x-amz-archive-description", archiveDescription.M());
        AX("x-amz-part-size", value.M());
      }
      else if (currentOperation == 19) {
        AX("Content-Type", "application/octet-stream");
      }
      else if (currentOperation == 15) {
        // Completion sends the total archive size and the tree hash combined from all part hashes.
        GFk treeHash = new GFk();
        value.t(archiveSize);
        ComputeArchiveTreeHash(treeHash);
        AX("x-amz-sha256-tree-hash", treeHash.M());
        AX("x-amz-archive-size", value.M());
      }
      // OtherHeaders is split on CRLF. A line with a colon starts a header, with name and value
      // split at the first colon. A line without one is appended, after a space, to the previous
      // header's value, and is ignored when no header precedes it.
      Gzx tokenizer = new Gzx();
      Gzy header = null;
      tokenizer.E(otherHeaders.M(), "\r\n");
      tokenizer.C(true);
      while (tokenizer.a()) {
        value.f(tokenizer.v());
        int colon = value.wY(':');
        if (colon >= 0) {
          header = new Gzy();
          header.r(value.M(), colon);
          value.wg(colon + 1);
          value.u();
          header.t(value.M());
          qiq.Add(header);
        }
        else {
          if (header != null) {
            value.u();
            header.Q(" ");
            header.Q(value.M());
          }
        }
      }
    }

    /// <summary>
    /// PUT for 1, 5 and 19; DELETE for 2, 7, 9 and 16; POST for 8, 10, 14 and 15; GET for the rest
    /// and for unknown codes.
    /// </summary>
    private void GetHttpMethod(GFk method) {
      switch (currentOperation) {
        case 1: {
          method.f("PUT");
          break;
        }
        case 2: {
          method.f("DELETE");
          break;
        }
        case 3: {
          method.f("GET");
          break;
        }
        case 4: {
          method.f("GET");
          break;
        }
        case 5: {
          method.f("PUT");
          break;
        }
        case 6: {
          method.f("GET");
          break;
        }
        case 7: {
          method.f("DELETE");
          break;
        }
        case 8: {
          method.f("POST");
          break;
        }
        case 9: {
          method.f("DELETE");
          break;
        }
        case 10: {
          method.f("POST");
          break;
        }
        case 11: {
          method.f("GET");
          break;
        }
        case 12: {
          method.f("GET");
          break;
        }
        case 13: {
          method.f("GET");
          break;
        }
        case 14: {
          method.f("POST");
          break;
        }
        case 15: {
          method.f("POST");
          break;
        }
        case 16: {
          method.f("DELETE");
          break;
        }
        case 17: {
          method.f("GET");
          break;
        }
        case 18: {
          method.f("GET");
          break;
        }
        case 19: {
          method.f("PUT");
          break;
        }
        default: {
          method.f("GET");
          break;
        }
      }
    }

    /// <summary>
    /// Writes qiq out as "Name: value" lines ending in CRLF and hands the text to wM. It runs after
    /// signing.
    /// </summary>
    private void ApplyHeaders() {
      GFk headers = new GFk();
      Gzo header = null;
      for (int index = 0; index < qiq.Count; index++) {
        header = (Gzo)qiq[index];
        headers.M(header.b());
        headers.M(": ");
        headers.M(header.p());
        headers.M("\r\n");
      }
      wM(headers.M());
    }

    /// <summary>
    /// Only operations 5, 8, 10 and 19 build a body; the others send an empty one. The body is
    /// always hashed into payloadHash for the signer, but x-amz-content-sha256 is added only for
    /// operations 8 and 19.
    /// </summary>
    private void BuildBody() {
      GFk body = new GFk();
      GFk hash = new GFk();
      GFk partHash = new GFk();
      switch (currentOperation) {
        case 5: {
          body.M("{\r\n");
          body.M("\"SNSTopic\":\"");
          body.M(vaultNotifications.S());
          body.M("\",\r\n\"Events\":");
          body.M(FormatNotificationEvents(vaultNotifications.r()));
          body.M("\r\n}");
          break;
        }
        // The whole archive is held in body before its tree hash is computed.
        case 8: {
          LoadUploadData(body);
          ComputeTreeHash(body, hash, true);
          AX("x-amz-sha256-tree-hash", hash.M());
          break;
        }
        // RetrievalByteRange is included only when JobRetrievalByteRange is set. Type 1 sends the
        // inventory format instead of an archive id.
        case 10: {
          if (jobType == 0) {
            body.M("{\r\n");
            body.M("\"Type\":\"archive-retrieval\",\r\n");
            body.M("\"ArchiveId\":\"");
            body.M(archiveId.M());
            body.M("\",\r\n\"Description\":\"");
            body.M(jobDescription.M());
            body.M("\",\r\n");
            if (jobRetrievalByteRange.I() > 0) {
              body.M("\"RetrievalByteRange\":\"");
              body.M(jobRetrievalByteRange.M());
              body.M("\",\r\n");
            }
            body.M("\"SNSTopic\":\"");
            body.M(jobSnsTopic.M());
            body.M("\"\r\n}");
          }
          else if (jobType == 1) {
            body.M("{\r\n");
            body.M("\"Type\":\"inventory-retrieval\",\r\n");
            body.M("\"Description\":\"");
            body.M(jobDescription.M());
            body.M("\",\r\n\"Format\":\"");
            body.M(GetInventoryFormatValue());
            body.M("\",\r\n\"SNSTopic\":\"");
            body.M(jobSnsTopic.M());
            body.M("\"\r\n}");
          }
          break;
        }
        case 19: {
          LoadUploadData(body);
          long partSizeBytes = partSize * 1024L * 1024L;
          long rangeStart = partNumber * partSizeBytes;
          long rangeEnd = body.I() + rangeStart - 1;
          archiveSize += body.I();
          ComputeTreeHash(body, partHash, false);
          partTreeHashes.N(partHash.M(), partHash.I());
          aGt.BB(partHash, hash);
          AX("x-amz-sha256-tree-hash", hash.M());
          partHash.f("bytes ");
          partHash.t(rangeStart);
          partHash.M("-");
          partHash.t(rangeEnd);
          partHash.M("/*");
          AX("Content-Range", partHash.M());
          break;
        }
      }
      UC(GFh.CM(body.M()));
      aGt.BV(body, payloadHash);
      if (currentOperation == 8 || currentOperation == 19) {
        AX("x-amz-content-sha256", payloadHash.M());
      }
    }

    /// <summary>
    /// Starts from the configured URL and splits any query string on it into parameters via As. It
    /// then appends the operation's path, replaces the placeholders with URL-encoded values, and
    /// writes every parameter back as ?a=1&amp;b=2.
    /// </summary>
    private void BuildUrl(GFk address) {
      qir.Clear();
      address.f(x());
      int queryStart = address.wY('?');
      if (queryStart > -1) {
        GFN queryParams = new GFN();
        f(address.wE(queryStart + 1), "&", queryParams);
        address.E(0, queryStart);
        GFk name = new GFk();
        GFk value = new GFk();
        for (int index = 0; index < queryParams.M(); index++) {
          name.f(queryParams.E(index));
          int separator = name.wY('=');
          // A value is taken only when '=' is neither the first nor the last character: "a=1"
          // gives a and 1, while "a=" gives a with an empty value.
          if (separator > 0 && separator < (name.I() - 1)) {
            value.f(name.wE(separator + 1));
          }
          else {
            value.E();
          }
          name.E(0, separator);
          As(name.M(), value.M());
        }
      }
      switch (currentOperation) {
        case 1:
        case 2:
        case 3: {
          address.M("/-/vaults/[VAULTNAME]");
          break;
        }
        case 4: {
          address.M("/-/vaults");
          AE("marker", vaultMarker.M());
          if (maxListVaultResults > 0 && maxListVaultResults < 1000) {
            AK("limit", maxListVaultResults);
          }
          break;
        }
        case 5:
        case 6:
        case 7: {
          address.M("/-/vaults/[VAULTNAME]/notification-configuration");
          break;
        }
        case 8: {
          address.M("/-/vaults/[VAULTNAME]/archives");
          break;
        }
        case 9: {
          address.M("/-/vaults/[VAULTNAME]/archives/[ARCHIVEID]");
          break;
        }
        case 10: {
          address.M("/-/vaults/[VAULTNAME]/jobs");
          break;
        }
        case 13: {
          address.M("/-/vaults/[VAULTNAME]/jobs");
          AE("completed", GetCompletedFilterValue());
          AE("marker", jobMarker.M());
          AE("statuscode", GetStatusCodeFilterValue());
          if (maxListJobResults > 0 && maxListJobResults < 1000) {
            AK("limit", maxListJobResults);
          }
          break;
        }
        case 11: {
          address.M("/-/vaults/[VAULTNAME]/jobs/[JOBID]");
          break;
        }
        case 12: {
          address.M("/-/vaults/[VAULTNAME]/jobs/[JOBID]/output");
          break;
        }
        case 14: {
          address.M("/-/vaults/[VAULTNAME]/multipart-uploads");
          break;
        }
        case 18: {
          address.M("/-/vaults/[VAULTNAME]/multipart-uploads");
          AE("marker", multipartUploadMarker.M());
          if (maxListMultipartUploadResults > 0 && maxListMultipartUploadResults < 1000) {
            AK("limit", maxListMultipartUploadResults);
          }
          break;
        }
        case 15:
        case 16:
        case 19: {
          address.M("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
          break;
        }
        case 17: {
          address.M("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
          AE("marker", partMarker.M());
          if (maxListPartResults > 0 && maxListPartResults < 1000) {
            AK("limit", maxListPartResults);
          }
          break;
        }
      }
      // Every placeholder is replaced on every request; placeholders missing from the current path
      // are simply not found.
      address.N("[VAULTNAME]", UrlEncode(vaultName.M()));
      address.N("[ARCHIVEID]", UrlEncode(archiveId.M()));
      address.N("[JOBID]", UrlEncode(jobId.M()));
      address.N("[MULUPLOADID]", UrlEncode(multipartUploadId.M()));
      for (int index = 0; index < qir.Count; index++) {
        Gzo param = (Gzo)qir[index];
        address.N(index > 0 ? '&' : '?');
        address.wA(param.b());
        address.N('=');
        address.wA(param.p());
      }
    }

    /// <summary>
    /// When Av() is false the source order is base.P, then the file from base.f() when qii.b() is
    /// positive (611 if apL cannot open it), then the bytes set through l(byte[]). When Av() is
    /// true, base.P goes through N() into a temporary name from Pj, that file is read back, and PQ
    /// is called with the name. PZ receives the final length.
    /// </summary>
    private void LoadUploadData(GFk data) {
      GFk tempFile = new GFk();
      if (Av()) {
        Pj(tempFile);
        N(tempFile.M(), true, jobOutputData, base.P);
        ReadUploadData(data, tempFile.M());
        PQ(tempFile.M());
      }
      else {
        if (base.P != null) {
          ReadUploadData(data, "");
        }
        else if (qii.b() > 0) {
          if (!new apL(base.f()).a()) {
            throw new GFF(611, "Cannot open file \"" + base.f() + "\" for reading.");
          }
          ReadUploadData(data, "");
        }
        else {
          data.E(jobOutputData.l());
        }
      }
      PZ(data.I());
    }

    /// <summary>
    /// Runs before each request so that results from earlier calls do not survive. List operations
    /// keep their collection only when base.T is true and the marker is non-empty, which lets
    /// repeated page calls accumulate. The request id is always cleared.
    /// </summary>
    private void ClearResults() {
      switch (currentOperation) {
        case 1: {
          locationUri.E();
          break;
        }
        case 4: {
          if (!base.T || vaultMarker.I() == 0) {
            vaults.Clear();
          }
          break;
        }
        case 3: {
          vaults.Clear();
          break;
        }
        case 6:
        case 7: {
          vaultNotifications.W();
          break;
        }
        case 8: {
          locationUri.E();
          archiveId.E();
          break;
        }
        case 10: {
          locationUri.E();
          jobId.E();
          break;
        }
        case 11: {
          jobs.Clear();
          break;
        }
        case 13: {
          if (!base.T || jobMarker.I() == 0) {
            jobs.Clear();
          }
          break;
        }
        case 14: {
          locationUri.E();
          multipartUploadId.E();
          parts.Clear();
          break;
        }
        case 17: {
          if (!base.T || partMarker.I() == 0) {
            parts.Clear();
          }
          break;
        }
        case 18: {
          if (!base.T || multipartUploadMarker.I() == 0) {
            multipartUploads.Clear();
          }
          break;
        }
        case 15: {
          locationUri.E();
          archiveId.E();
          break;
        }
      }
      requestId.E();
    }

    private void ReadResponseText(GFk text) {
      text.E(Jg());
    }

    private void GetRegionFromUrl(string address, GFk result) {
      try {
        result.f(address);
        result.f();
        result.E(result.wK("glacier.") + 8, result.wK(".amazonaws.com"));
      }
      catch (System.Exception) {
        result.f((region.I() > 0) ? region.M() : "us-east-1");
      }
    }

    /// <summary>
    /// The signing region comes from the request URL rather than the region field, so a custom URL
    /// decides it. The result is handed to wq.
    /// </summary>
    private void SignRequest(string method, string address) {
      GFk regionValue = new GFk();
      GFk authorization = new GFk();
      GetRegionFromUrl(address, regionValue);
      ResetSigner();
      signer.X(false, method, regionValue.M(), address, qir, qiq, payloadHash.M(), authorization);
      wq(authorization.M());
    }

    /// <summary>
    /// Fixed order: ClearResults, BuildUrl, BuildHeaders, BuildBody, then the method, the
    /// signature, the header text and the call. BuildHeaders must come before BuildBody because it
    /// clears qiq and BuildBody adds to it, and signing needs all three. wu() runs even when the
    /// call fails. Afterwards the request id and the operation's reply headers or parsed body are
    /// stored.
    /// </summary>
    private void SendRequest() {
      GFk contentType = new GFk();
      GFk address = new GFk();
      GFk method = new GFk();
      ClearResults();
      BuildUrl(address);
      BuildHeaders();
      BuildBody();
      try {
        GetHttpMethod(method);
        SignRequest(method.M(), address.M());
        ApplyHeaders();
        PerformRequest(method, address.M());
      }
      finally {
        wu();
      }
      requestId.f(st("x-amzn-RequestId"));
      switch (currentOperation) {
        case 1: {
          locationUri.f(st("Location"));
          break;
        }
        case 2: {
          break;
        }
        case 3: {
          ParseVault("/json/", true, false);
          break;
        }
        case 4: {
          ParseVaultList();
          break;
        }
        case 5: {
          break;
        }
        case 6: {
          ParseNotificationConfiguration();
          break;
        }
        case 7: {
          break;
        }
        case 8: {
          locationUri.f(st("Location"));
          archiveId.f(st("x-amz-archive-id"));
          break;
        }
        case 9: {
          break;
        }
        case 10: {
          locationUri.f(st("Location"));
          jobId.f(st("x-amz-job-id"));
          break;
        }
        case 11: {
          ParseJob("/json/", true, false);
          break;
        }
        // Binary output is stored through sc only when Av() is false. Text output is read from the
        // raw reply, and the data buffer is emptied.
        case 12: {
          contentType.f(st("Content-Type"));
          if (contentType.wh("application/octet-stream")) {
            if (!Av()) {
              sc(jobOutputData);
              jobOutputText.E();
              responseTreeHash.f(st("x-amz-sha256-tree-hash"));
            }
          }
          else {
            ReadResponseText(jobOutputText);
            jobOutputData.v();
          }
          break;
        }
        case 13: {
          ParseJobList();
          break;
        }
        case 14: {
          locationUri.f(st("Location"));
          multipartUploadId.f(st("x-amz-multipart-upload-id"));
          break;
        }
        case 15: {
          locationUri.f(st("Location"));
          archiveId.f(st("x-amz-archive-id"));
          break;
        }
        case 16: {
          break;
        }
        case 17: {
          ParsePartList();
          break;
        }
        case 18: {
          ParseMultipartUploadList();
          break;
        }
        case 19: {
          responseTreeHash.f(st("x-amz-sha256-tree-hash"));
          break;
        }
      }
    }

    /// <summary>
    /// Resets both parsers, then dispatches by verb. On GFF the error body is parsed and thrown
    /// again as GFF 600 with "code:message", so {"code":"X","message":"Y"} gives "X:Y". With no
    /// usable message the original exception is thrown again. On success the body is loaded into
    /// the JSON or XML parser according to Content-Type.
    /// </summary>
    private void PerformRequest(GFk method, string address) {
      isJsonResponse = false;
      jsonParser.r();
      jsonParser.v(true);
      xmlParser.wy();
      xmlParser.JE(true);
      try {
        if (method.Z("GET")) H(address);
        else if (method.Z("POST")) base.I(address);
        else if (method.Z("PUT")) base.G(address);
        else if (method.Z("DELETE")) S(address);
        else if (method.Z("HEAD")) M(address);
      }
      catch (GFF ex) {
        GFk body = new GFk();
        GFk message = new GFk();
        body.E(Jg());
        if (body.I() != 0) {
          isJsonResponse = IsJsonContent();
          if (isJsonResponse) {
            jsonParser.Nv(body.M());
            GFk value = new GFk();
            ReadValue("/json/code", value);
            if (value.I() > 0) {
              message.f(value.M());
              message.N(':');
            }
            value.E();
            ReadValue("/json/message", value);
            message.M(value.M());
          }
          else if (IsXmlContent()) {
            xmlParser.JU(body.M());
            if (xmlParser.JF("/Code")) {
              xmlParser.Ji("/Code");
              message.f(xmlParser.wF());
              message.N(':');
            }
            if (xmlParser.JF("/Message")) {
              xmlParser.Ji("/Message");
              message.M(xmlParser.wF());
            }
          }
        }
        if (message.I() == 0) {
          throw ex;
        }
        throw new GFF(600, message.M());
      }
      isJsonResponse = IsJsonContent();
      if (isJsonResponse) {
        jsonParser.Nv(GFh.Cd(Jg()));
      }
      else if (IsXmlContent()) {
        xmlParser.JU(GFh.Cd(Jg()));
      }
    }

    /// <summary>
    /// Checks Content-Type with wh against "/json"; IsXmlContent below does the same with "/xml".
    /// </summary>
    private bool IsJsonContent() {
      GFk contentType = new GFk();
      contentType.f(st("Content-Type"));
      return contentType.wh("/json");
    }

    private bool IsXmlContent() {
      GFk contentType = new GFk();
      contentType.f(st("Content-Type"));
      return contentType.wh("/xml");
    }

    private void ReadChildValue(string path, string name, GFk result) {
      GFk fullPath = new GFk();
      fullPath.M(path);
      fullPath.M(name);
      ReadValue(fullPath.M(), result);
    }

    /// <summary>
    /// Looks up the path in whichever parser isJsonResponse selects. A missing path leaves result
    /// as result.E() set it, and a JSON null counts as empty.
    /// </summary>
    private void ReadValue(string path, GFk result) {
      result.E();
      if (isJsonResponse) {
        if (jsonParser.Nl(path)) {
          jsonParser.Ns(path);
          result.f(jsonParser.Jv());
          if (result.Z("null")) {
            result.E();
          }
          result.wV('"');
        }
      }
      else {
        if (xmlParser.JF(path)) {
          xmlParser.Ji(path);
          result.f(xmlParser.wF());
        }
      }
    }

    /// <summary>
    /// Gives the element count at path from the selected parser, so it only works after
    /// PerformRequest has loaded one.
    /// </summary>
    private int GetElementCount(string path) {
      if (isJsonResponse) {
        jsonParser.Ns(path);
        return jsonParser.JM();
      }
      else {
        xmlParser.Ji(path);
        return xmlParser.wh();
      }
    }

    /// <summary>
    /// This override and the two below do nothing, so these base calls have no effect here.
    /// </summary>
    protected internal override void ce(string name, int index, byte[] data, int length, bool last) { }

    protected internal override void AB(GFk value) { }

    protected internal override void AV(GFk value) { }

    /// <summary>
    /// Forwards to the owning component only; without an apN owner the event is dropped.
    /// </summary>
    public void t(int action, string archiveId, long archiveSize, string archiveTreeHash, bool completed, string completionDate, string creationDate, string description, string jobId, string treeHash, string snsTopic, int statusCode, string statusMessage, string vaultArn, long inventorySize) {
      if (component != null) {
        component.FireJobList(action, archiveId, archiveSize, archiveTreeHash, completed, completionDate, creationDate, description, jobId, treeHash, snsTopic, statusCode, statusMessage, vaultArn, inventorySize);
      }
    }

    /// <summary>
    /// Raised once per listed part, in listing order, after the part is added to parts.
    /// </summary>
    public void A(string description, string creationDate, string uploadId, long partLength, long partStart, string treeHash, string vaultArn) {
      if (component != null) {
        component.FirePartList(description, creationDate, uploadId, partLength, partStart, treeHash, vaultArn);
      }
    }

    /// <summary>
    /// Raised for each vault in a vault listing but not for a single-vault reply.
    /// </summary>
    public void M(string vaultArn, string name, string creationDate, string lastInventoryDate, int archiveCount, long size) {
      if (component != null) {
        component.FireVaultList(vaultArn, name, creationDate, lastInventoryDate, archiveCount, size);
      }
    }

    /// <summary>
    /// Raised for each listed multipart upload, with the part size already converted to MiB.
    /// </summary>
    public void M(string description, string creationDate, string uploadId, string vaultArn, int partSize) {
      if (component != null) {
        component.FireMultipartUploadList(description, creationDate, uploadId, vaultArn, partSize);
      }
    }
  }
}
