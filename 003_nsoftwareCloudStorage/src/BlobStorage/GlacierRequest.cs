/*
 * Sends requests to the Amazon Glacier REST API through the inherited HTTP transfer engine. Each
 * public operation stores its inputs in fields, sets an action code and calls SendGlacierRequest.
 * That method clears earlier results for the action and builds the URL, headers and body. It then
 * signs the request with the region taken from the URL, sends it, and parses JSON or XML responses
 * into the job, vault, upload and part lists, firing one event per listed item. Multipart uploads
 * share state across calls: StartMultipartUpload resets the running size and part digests, each
 * UploadPart adds its tree-hash digest and size, and the completing call (action 15) sends the
 * combined tree hash and total size.
 */
namespace BlobStorage {
	using System;
	/// <summary>
	/// Fields hold both the inputs and the results of the most recent operation, so each call
	/// overwrites what the previous one left, except where ClearResults keeps paged lists.
	/// </summary>
	internal sealed class GlacierRequest : TransferEngine2 {
		/// <summary>
		/// Result lists, each filled by its parser and emptied by ClearResults; paged list
		/// operations keep them while AccumulatePages is on and the matching marker is non-empty.
		/// </summary>
		private ObjectList2 jobs = new ObjectList2();
		private ObjectList2 uploads = new ObjectList2();
		private ObjectList2 parts = new ObjectList2();
		private ObjectList2 vaults = new ObjectList2();
		private int jobCompletionFilter = 0;
		private int jobStatusFilter = 0;
		/// <summary>
		/// Operation code read by ClearResults, BuildUrl, BuildHeaders, BuildBody, GetHttpMethod
		/// and the response switch in SendGlacierRequest; for example 8 is a POST to
		/// /-/vaults/{vault}/archives and 19 a PUT of one part to /multipart-uploads/{id}.
		/// </summary>
		private int action = 0;
		/// <summary>
		/// 0 builds an archive-retrieval job body and 1 an inventory-retrieval body; any other
		/// value sends an empty body.
		/// </summary>
		private int jobType = 0;
		/// <summary>
		/// Zero-based part index; BuildBody multiplies it by the part size in bytes to get the
		/// Content-Range start.
		/// </summary>
		private int partNumber = 0;
		/// <summary>
		/// List limits; BuildUrl sends a limit parameter only for values from 1 to 999, so the
		/// default 1000, zero or a negative value sends none.
		/// </summary>
		private int maxVaultResults = 1000;
		private int maxJobResults = 1000;
		private int maxPartResults = 1000;
		private int maxUploadResults = 1000;
		/// <summary>
		/// 0 maps to JSON and 1 to CSV in GetInventoryFormat; any other value sends an empty
		/// Format.
		/// </summary>
		private int inventoryFormat = 0;
		/// <summary>
		/// Part size in MiB, not bytes: headers and Content-Range multiply it by 1048576, and
		/// ParsePartList divides the returned byte count back down.
		/// </summary>
		private int partSize = 1;
		/// <summary>
		/// Running total of bytes in the current multipart upload, sent as x-amz-archive-size when
		/// the upload completes.
		/// </summary>
		private long archiveSize = 0L;
		/// <summary>
		/// Chooses the scheme in UpdateUrl; SetUseHttps rebuilds the URL from it.
		/// </summary>
		private bool useHttps = true;
		private VaultNotificationSettings notificationConfig = new VaultNotificationSettings();
		private TextBuffer requestId = new TextBuffer();
		private ByteBuffer4 archiveData = new ByteBuffer4();
		private TextBuffer jobOutputText = new TextBuffer();
		private TextBuffer vaultMarker = new TextBuffer();
		/// <summary>
		/// Continuation markers: each is read from the Marker field of a list response and sent
		/// back as the marker query parameter on the next call, and a non-empty value means more
		/// pages remain.
		/// </summary>
		private TextBuffer jobMarker = new TextBuffer();
		private TextBuffer partMarker = new TextBuffer();
		private TextBuffer uploadMarker = new TextBuffer();
		private TextBuffer archiveId = new TextBuffer();
		private TextBuffer snsTopic = new TextBuffer();
		private TextBuffer vaultName = new TextBuffer();
		private TextBuffer archiveDescription = new TextBuffer();
		private TextBuffer treeHash = new TextBuffer();
		private TextBuffer uploadId = new TextBuffer();
		private TextBuffer jobId = new TextBuffer();
		private TextBuffer retrievalByteRange = new TextBuffer();
		private TextBuffer outputByteRange = new TextBuffer();
		private TextBuffer jobDescription = new TextBuffer();
		/// <summary>
		/// Hex SHA-256 of the request body, set by BuildBody for every action and handed to the
		/// signer.
		/// </summary>
		private TextBuffer payloadHash = new TextBuffer();
		private TextBuffer locationUri = new TextBuffer();
		/// <summary>
		/// Raw tree-hash digests of the parts in the order they were added, combined by
		/// ComputeUploadTreeHash when the upload completes.
		/// </summary>
		private StringList2 partHashes = new StringList2();
		private TextBuffer url = new TextBuffer();
		private GlacierRequestSigner signer;
		/// <summary>
		/// Custom header lines set through SetCustomHeaders and parsed by BuildHeaders on every
		/// request.
		/// </summary>
		private TextBuffer otherHeaders = new TextBuffer();
		private TextBuffer region = new TextBuffer();
		private TextBuffer accessKey = new TextBuffer();
		private TextBuffer secretKey = new TextBuffer();
		private ContentWriter xml;
		private JsonDocument json;
		/// <summary>
		/// Set by ExecuteRequest from the response Content-Type; decides whether ReadValue and
		/// GetArrayCount query json or xml.
		/// </summary>
		private bool isJson = false;
		/// <summary>
		/// Stays null when the first constructor argument does not implement IJobListEvents, and
		/// then the Fire methods do nothing.
		/// </summary>
		private IJobListEvents events = null;
		/// <summary>
		/// The second argument goes to both the base engine and the signer; ResetFields runs last
		/// because it calls Head and InitSigner, which need url and signer already created.
		/// </summary>
		public GlacierRequest(object z, object ab) : base(z, ab) {
			if(z is IJobListEvents) events = (IJobListEvents)z;
			signer = new GlacierRequestSigner(ab);
			xml = new ContentWriter(null, this);
			json = new JsonDocument(null, this);
			this.ResetFields();
		}
		private void ResetFields() {
			jobStatusFilter = 0;
			jobCompletionFilter = 0;
			action = 0;
			jobType = 0;
			partNumber = 0;
			maxVaultResults = 1000;
			maxJobResults = 1000;
			maxPartResults = 1000;
			maxUploadResults = 1000;
			inventoryFormat = 0;
			partSize = 1;
			archiveSize = 0L;
			useHttps = true;
			isJson = false;
			jobs.Clear();
			uploads.Clear();
			parts.Clear();
			this.vaults.Clear();
			notificationConfig.B();
			requestId.o();
			archiveData.e();
			jobOutputText.o();
			vaultMarker.o();
			jobMarker.o();
			partMarker.o();
			uploadMarker.o();
			archiveId.o();
			snsTopic.o();
			this.vaultName.o();
			archiveDescription.o();
			treeHash.o();
			this.uploadId.o();
			jobId.o();
			this.retrievalByteRange.o();
			outputByteRange.o();
			jobDescription.o();
			locationUri.o();
			otherHeaders.o();
			accessKey.o();
			secretKey.o();
			Head("us-east-1");
			this.SetBufferSize(64000);
			SetFollowRedirects(1);
			InitSigner();
		}
		public string GetAccessKey() {
			return accessKey.n();
		}
		public void SetAccessKey(string z) {
			accessKey.k(z);
			accessKey.x();
		}
		public byte[] GetArchiveData() {
			return archiveData.Q();
		}
		public void SetArchiveData(byte[] z) {
			archiveData.k(z);
		}
		public string GetUrl() {
			return url.n();
		}
		/// <summary>
		/// Stores the endpoint that BuildUrl starts from; a query string on it becomes query
		/// parameters of every request. Head and SetUseHttps call UpdateUrl, which replaces
		/// whatever was set here.
		/// </summary>
		public void SetUrl(string z) {
			url.k(z);
			url.Trim();
			if(url.EndsWith("/")) {
				url.Slice(0, url.e() - 1);
			}
		}
		/// <summary>
		/// Returns the text body of the last job-output response (non-octet-stream content) as
		/// bytes.
		/// </summary>
		public byte[] GetResponseState() {
			return ByteSlicer.ToBytes(jobOutputText.n());
		}
		public ObjectList2 GetJobs() {
			return jobs;
		}
		/// <summary>
		/// Returns the job list marker that HasJobs tests.
		/// </summary>
		public string RemoveExpiredCookies() {
			return jobMarker.n();
		}
		public void SetJobMarker(string z) {
			jobMarker.k(z);
		}
		public string GetUploadMarker() {
			return uploadMarker.n();
		}
		public void SetUploadMarker(string z) {
			uploadMarker.k(z);
		}
		/// <summary>
		/// Returns the multipart upload list filled by action 18.
		/// </summary>
		public ObjectList2 ResetAuthentication() {
			return uploads;
		}
		/// <summary>
		/// Returns the settings object itself, so changes made to it are used by the next
		/// SetVaultNotifications call.
		/// </summary>
		public VaultNotificationSettings ClientId() {
			return notificationConfig;
		}
		public void SetNotificationConfig(VaultNotificationSettings z) {
			notificationConfig = z;
		}
		/// <summary>
		/// Returns the custom header text stored by SetCustomHeaders.
		/// </summary>
		public string GetTotalBytes() {
			return otherHeaders.n();
		}
		public void SetCustomHeaders(string z) {
			otherHeaders.k(z);
		}
		public string GetPartMarker() {
			return partMarker.n();
		}
		/// <summary>
		/// Sets the part list marker that ListParts sends.
		/// </summary>
		public void Put(string z) {
			partMarker.k(z);
		}
		public ObjectList2 GetParts() {
			return parts;
		}
		/// <summary>
		/// Returns the normalized region that UpdateUrl puts into the host name.
		/// </summary>
		public string GetAuthorizationValue() {
			return region.n();
		}
		/// <summary>
		/// Lower-casing runs first, so "EU" also becomes eu-west-1, and an empty value falls back
		/// to us-east-1. UpdateUrl then calls SetUrl, which replaces any custom URL set earlier, so
		/// a custom URL has to be set after region and HTTPS.
		/// </summary>
		public void Head(string z) {
			region.k(z);
			region.ToLowerInPlace();
			if(region.e() == 0) {
				region.k("us-east-1");
			}
			else if(region.IsEqual("eu")) {
				region.k("eu-west-1");
			}
			UpdateUrl();
		}	
		public string GetSecretKey() {
			return secretKey.n();
		}
		public void SetSecretKey(string z) {
			secretKey.k(z);
			secretKey.x();
		}
		public bool IsHttps() {
			return useHttps;
		}
		public void SetUseHttps(bool z) {
			useHttps = z;
			UpdateUrl();
		}
		public ObjectList2 GetVaults() {
			return this.vaults;
		}
		public string GetVaultMarker() {
			return vaultMarker.n();
		}
		public void SetVaultMarker(string z) {
			vaultMarker.k(z);
		}
		/// <summary>
		/// Clears the base engine first, then restores this class's defaults, which rebuilds the
		/// URL and reloads the signer.
		/// </summary>
		public override void Reset() {
			base.Reset();
			this.ResetFields();
		}
		/// <summary>
		/// Entries checked only with IsFlag are read-only values. For the others, the current value
		/// is returned when IsFlag is true; otherwise GetValue is parsed (AsInt for numbers) and
		/// stored, and an empty string is returned. Unknown names go to the base class.
		/// </summary>
		protected internal override string HandleProperty(ConfigEntry z) {
			if(z.NameEquals("RequestId") && z.IsFlag()) {
				return requestId.n();
			}
			else if(z.NameEquals("LocationURI") && z.IsFlag()) {
				return locationUri.n();
			}
			else if(z.NameEquals("IsVaultPaged") && z.IsFlag()) {
				// The paged flags report whether the last list response left a marker, e.g. "True"
				// when vaultMarker is non-empty.
				return HasVaults() ? "True" : "False";
			}
			else if(z.NameEquals("IsJobPaged") && z.IsFlag()) {
				return HasJobs() ? "True" : "False";
			}
			else if(z.NameEquals("IsPartPaged") && z.IsFlag()) {
				return HasParts() ? "True" : "False";
			}
			else if(z.NameEquals("IsMultipartUploadPaged") && z.IsFlag()) {
				return HasUploads() ? "True" : "False";
			}
			else if(z.NameEquals("MaxListVaultResults")) {
				if(z.IsFlag()) return maxVaultResults.ToString() ?? "";
				else {
					maxVaultResults = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("MaxListJobResults")) {
				if(z.IsFlag()) return maxJobResults.ToString() ?? "";
				else {
					maxJobResults = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("MaxListPartResults")) {
				if(z.IsFlag()) return maxPartResults.ToString() ?? "";
				else {
					maxPartResults = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("MaxListMultipartUploadResults")) {
				if(z.IsFlag()) return maxUploadResults.ToString() ?? "";
				else {
					maxUploadResults = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("JobRetrievalByteRange")) {
				if(z.IsFlag()) return this.retrievalByteRange.n();
				else {
					this.retrievalByteRange.k(z.GetValue());
					return "";
				}
			}
			else if(z.NameEquals("JobOutputByteRange")) {
				if(z.IsFlag()) return outputByteRange.n();
				else {
					outputByteRange.k(z.GetValue());
					return "";
				}
			}
			else if(z.NameEquals("JobDescription")) {
				if(z.IsFlag()) return jobDescription.n();
				else {
					jobDescription.k(z.GetValue());
					return "";
				}
			}
			else if(z.NameEquals("JobInventoryFormat")) {
				if(z.IsFlag()) return inventoryFormat.ToString() ?? "";
				else {
					inventoryFormat = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("PartSize")) {
				if(z.IsFlag()) return partSize.ToString() ?? "";
				else {
					partSize = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("JobCompletionFilter")) {
				if(z.IsFlag()) return jobCompletionFilter.ToString() ?? "";
				else {
					jobCompletionFilter = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("JobStatusFilter")) {
				if(z.IsFlag()) return jobStatusFilter.ToString() ?? "";
				else {
					jobStatusFilter = z.AsInt();
					return "";
				}
			}
			else if(z.NameEquals("URL")) {
				if(z.IsFlag()) return this.GetUrl();
				else {
					SetUrl(z.GetValue());
					return "";
				}
			}
			else if(z.NameEquals("RawRequest") || z.NameEquals("FullRequest")) {
				// The request text is built from sentHeaderBytes plus transferLog, which only hold
				// data while the transfer log is on, so error 602 is raised when it is off.
				if(!HasTransferLog()) throw new MailProtocolException(602, "You must set TransferredRequest to On first.");
				if(z.IsFlag()) return ByteSlicer.ToText(sentHeaderBytes) + ByteSlicer.ToText(transferLog.ToArray());
				else return "";
			}
			else if(z.NameEquals("RawResponse") || z.NameEquals("FullResponse")) {
				// Rebuilt from the status line, the received headers and the body, with CRLF
				// separators.
				if(z.IsFlag()) return GetStatusLine() + "\r\n" + GetTransferredHeaders() + "\r\n" + ByteSlicer.BytesToString(GetResponseBody());
				else return "";
			}
			else if(z.NameEquals("LastCanonicalRequest") && z.IsFlag()) {
				// Both values are recorded by the signer during the last SignRequest.
				return signer.GetLastCanonicalRequest();
			}
			else if(z.NameEquals("LastStringToSign") && z.IsFlag()) {
				return signer.GetLastStringToSign();
			}
			else return base.HandleProperty(z);
		}
		/// <summary>
		/// Action 16: DELETE on /-/vaults/{vault}/multipart-uploads/{upload ID}.
		/// </summary>
		public void AbortMultipartUpload(string z, string ab) {
			action = 16;
			this.vaultName.k(z);
			this.uploadId.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 15 POSTs to the upload's path. CollectPartHashes must run before
		/// SendGlacierRequest, because BuildHeaders reads archiveSize and partHashes to send
		/// x-amz-archive-size and the combined tree hash. The archive ID is read from the
		/// x-amz-archive-id response header.
		/// </summary>
		public string SetCookie(string z, string ab) {
			string ac = "";
			action = 15;
			this.vaultName.k(z);
			this.uploadId.k(ab);
			ValidateVaultName(z);
			CollectPartHashes();
			SendGlacierRequest();
			ac = archiveId.n();
			return ac;
		}
		/// <summary>
		/// Action 10 POSTs a job. ab selects the body that BuildBody writes (0 archive retrieval, 1
		/// inventory retrieval), and ae is written as its SNSTopic. The description, byte range and
		/// inventory format come from HandleProperty settings, and the job ID from x-amz-job-id.
		/// </summary>
		public string InitiateJob(string z, int ab, string ac, string ae) {
			string ah = "";
			action = 10;
			jobType = ab;
			this.vaultName.k(z);
			archiveId.k(ac);
			snsTopic.k(ae);
			ValidateVaultName(z);
			SendGlacierRequest();
			ah = jobId.n();
			return ah;
		}
		/// <summary>
		/// Action 1 sends a PUT to /-/vaults/{vault} and stores the Location header in locationUri.
		/// </summary>
		public void InitiateDeleteVault(string z) {
			action = 1;
			this.vaultName.k(z);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 9: DELETE on /-/vaults/{vault}/archives/{archive ID}.
		/// </summary>
		public void RemoveArchive(string z, string ab) {
			action = 9;
			this.vaultName.k(z);
			archiveId.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 7: DELETE on the vault's notification-configuration path.
		/// </summary>
		public void DeleteVault(string z) {
			action = 7;
			this.vaultName.k(z);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 2: DELETE on /-/vaults/{vault}.
		/// </summary>
		public void DeleteArchive(string z) {
			action = 2;
			this.vaultName.k(z);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 11 GETs one job; ParseJob clears jobs first, so afterwards jobs holds just this
		/// job, and no event fires.
		/// </summary>
		public void DescribeJob(string z, string ab) {
			action = 11;
			this.vaultName.k(z);
			jobId.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 12 downloads job output. Download(true) is set before the request, and
		/// RestartTransfer runs in finally so the engine is reset even when the request throws.
		/// Octet-stream output goes to archiveData and other content to jobOutputText. The steps
		/// after the request handle the local-file and temp-file cases.
		/// </summary>
		public void RetrieveJobOutput(string z, string ab) {
			action = 12;
			this.vaultName.k(z);
			jobId.k(ab);
			ValidateVaultName(z);
			Download(true);
			archiveData.e();
			try {
				SendGlacierRequest();
			}
			finally {
				this.RestartTransfer();
			}
			TextBuffer ac = new TextBuffer();
			ac.k(GetHeaderValue("Content-Type"));
			// ae is true for text output and false for application/octet-stream archive bytes.
			bool ae = !ac.Contains("application/octet-stream");
			if(!ae) {
				treeHash.k(GetHeaderValue("x-amz-sha256-tree-hash"));
			}
			// With no temp file and no DownloadStream, the base.LocalFile branch makes sure the
			// file exists and empties the in-memory buffer that matches the content type.
			if(base.DownloadTempFile.e() == 0 && DownloadStream == null) {
				if(base.LocalFile.x() > 0) {
					EnsureLocalFileExists();
					if(ae) {
						jobOutputText.o();
					}
					else {
						archiveData.e();
					}
				}
			}
			// A temp download file is passed through TransformData with false into archiveData, so
			// both in-memory results are emptied first; the file is then deleted and its path
			// cleared so a later call does not reuse it.
			if(base.DownloadTempFile.e() > 0) {
				archiveData.e();
				jobOutputText.o();
				this.TransformData(base.DownloadTempFile.n(), false, archiveData, null);
				DeleteFileQuietly(base.DownloadTempFile.n());
				base.DownloadTempFile.o();
			}
		}	
		/// <summary>
		/// Action 6 GETs the configuration; ClearResults resets notificationConfig before the call,
		/// and ParseNotificationConfig fills it from the response.
		/// </summary>
		public void GetNotificationConfig(string z) {
			action = 6;
			this.vaultName.k(z);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 3 GETs one vault; ParseVault clears vaults first, so afterwards vaults holds this
		/// vault only.
		/// </summary>
		public void GetVaultDetails(string z) {
			action = 3;
			this.vaultName.k(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 13 lists jobs, with completed, marker, statuscode and limit query parameters
		/// taken from the filters; ParseJobList adds each job and fires FireJobList.
		/// </summary>
		public void GetJobOutput(string z) {
			action = 13;
			this.vaultName.k(z);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 18 lists the vault's multipart uploads, one page per call, following
		/// uploadMarker.
		/// </summary>
		public void GetMultipartUploadStatus(string z) {
			action = 18;
			this.vaultName.k(z);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 17 lists the parts of an upload; the parts it fills are what CollectPartHashes
		/// later uses for completion.
		/// </summary>
		public void ListParts(string z, string ab) {
			action = 17;
			this.vaultName.k(z);
			this.uploadId.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 4 needs no vault name; it lists vaults one page at a time using vaultMarker and
		/// MaxListVaultResults.
		/// </summary>
		public void ListVaults() {
			action = 4;
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 5 PUTs a JSON body built from notificationConfig; ValidateSnsTopic runs first, so
		/// a missing topic fails before any request is sent.
		/// </summary>
		public void SetVaultNotifications(string z) {
			action = 5;
			this.vaultName.k(z);
			ValidateVaultName(z);
			ValidateSnsTopic();
			SendGlacierRequest();
		}
		/// <summary>
		/// Action 14 starts a multipart upload. archiveSize and partHashes are reset here, before
		/// any part is sent. The x-amz-part-size header comes from the PartSize property, so it has
		/// to be set before this call. The upload ID is read from x-amz-multipart-upload-id.
		/// </summary>
		public string StartMultipartUpload(string z, string ab) {
			string ac = "";
			action = 14;
			archiveSize = 0L;
			partHashes.Clear();
			this.vaultName.k(z);
			archiveDescription.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
			ac = this.uploadId.n();
			return ac;
		}
		/// <summary>
		/// Action 8 sends the whole archive in one POST; BuildBody loads the data and adds its tree
		/// hash, and the archive ID is read from x-amz-archive-id.
		/// </summary>
		public string UploadArchive(string z, string ab) {
			string ac = "";
			action = 8;
			this.vaultName.k(z);
			archiveDescription.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
			ac = archiveId.n();
			return ac;
		}
		/// <summary>
		/// Action 19 uploads part ac of upload ab from the same sources a single upload uses.
		/// BuildBody adds this part's digest and size to the running totals, and the digests are
		/// later combined in the order of these calls.
		/// </summary>
		public void UploadPart(string z, string ab, int ac) {
			if(this.IsEncryptionRequired()) {
				throw new MailProtocolException(601, "Encryption is not supported for multipart uploads.");
			}
			action = 19;
			partNumber = ac;
			this.vaultName.k(z);
			this.uploadId.k(ab);
			ValidateVaultName(z);
			SendGlacierRequest();
		}
		/// <summary>
		/// Writes into the shared ScratchBuffer, so each result has to be used before the next
		/// call; BuildUrl does this with each Replace.
		/// </summary>
		private string EncodePathSegment(string z) {
			ScratchBuffer.o();
			GlacierRequestSigner.EncodePathSegment(z, ScratchBuffer);
			return ScratchBuffer.n();
		}
		/// <summary>
		/// Concatenates the raw part digests in order, reduces them as tree-hash leaves and writes
		/// hex into z. Example: three parts give 96 bytes, reduced to 64 and then 32.
		/// </summary>
		private void ComputeUploadTreeHash(TextBuffer z) {
			TextBuffer ab = new TextBuffer();
			for(int ac = 0; ac < partHashes.GetCount(); ac++) {
				ab.AppendPrefix(partHashes.GetItem(ac), partHashes.GetLength(ac));
			}
			this.CombineHashes(ab, z, true);
		}
		/// <summary>
		/// Computes the tree hash of z into ab. Each 1048576-byte chunk (the last may be shorter)
		/// is hashed with SHA-256, the 32-byte digests are concatenated, and CombineHashes reduces
		/// them; ac selects hex or raw output. Example: 2.5 MiB gives three leaf digests.
		/// </summary>
		private void ComputeTreeHash(TextBuffer z, TextBuffer ab, bool ac) {
			TextBuffer ae = new TextBuffer();
			TextBuffer ah = new TextBuffer();
			TextBuffer aj = new TextBuffer();
			int ak = 1048576;
			ae.SetLeft(z.n(), z.e());
			while(ae.e() > 0) {
				int an = ae.e() > ak ? ak : ae.e();
				aj.SetLeft(ae.n(), an);
				GlacierRequestSigner.Sha256Bytes(aj, ab);
				ah.AppendPrefix(ab.n(), ab.e());
				if(an == ae.e()) {
					ae.o();
				}
				else {
					ae.SliceFrom(an);
				}
			}
			this.CombineHashes(ah, ab, ac);
		}
		/// <summary>
		/// Reduces concatenated 32-byte digests level by level. Each adjacent 64-byte pair is
		/// hashed into one digest, and an odd last digest is carried up unchanged; the loop stops
		/// once a single digest remains. Example: h1h2h3 becomes H(h1h2)h3 and then H(H(h1h2)h3). A
		/// single leaf is returned as it is.
		/// </summary>
		private void CombineHashes(TextBuffer z, TextBuffer ab, bool ac) {
			TextBuffer ae = new TextBuffer();
			TextBuffer ah = new TextBuffer();
			TextBuffer aj = new TextBuffer();
			ab.o();
			ah.SetLeft(z.n(), z.e());
			while(ah.e() > 32) {
				ae.SetLeft(ah.n(), ah.e());
				ah.o();
				// ae is consumed 64 bytes at a time; the remainder shorter than 64 bytes (one
				// digest or none) is appended after the loop.
				while(!(ae.e() < 64)) {
					aj.SetLeft(ae.n(), 64);
					GlacierRequestSigner.Sha256Bytes(aj, ab);
					ah.AppendPrefix(ab.n(), ab.e());
					if(64 == ae.e()) {
						ae.o();
					}
					else {
						ae.SliceFrom(64);
					}
				}
				ah.AppendPrefix(ae.n(), ae.e());
			}
			if(ac) {
				GlacierRequestSigner.ToHex(ah, ab);
			}
			else {
				ab.SetLeft(ah.n(), ah.e());
			}
		}
		/// <summary>
		/// With no listed parts, the size and digests that UploadPart has accumulated since
		/// StartMultipartUpload are used as they are. Otherwise both are rebuilt from parts, for
		/// example after ListParts, by summing the sizes and decoding each hex tree hash back to
		/// raw bytes.
		/// </summary>
		private void CollectPartHashes() {
			if(parts.Count == 0) {
			}
			else {
				archiveSize = 0L;
				partHashes.Clear();
				for(int ab = 0; ab < parts.Count; ab++) {
					GlacierPartInfo ac = (GlacierPartInfo)parts[ab];
					TextBuffer ae = new TextBuffer();
					TextBuffer ah = new TextBuffer();
					archiveSize += ac.GetSize();
					ah.k(ac.GetTreeHash());
					GlacierRequestSigner.FromHex(ah, ae);
					partHashes.AddPrefix(ae.n(), ae.e());
				}
			}
		}
		/// <summary>
		/// The value from notificationConfig.c(), the same value BuildBody writes as SNSTopic, must
		/// start with arn:aws:sns after lower-casing; otherwise error 202 is raised.
		/// </summary>
		private void ValidateSnsTopic() {
			TextBuffer z = new TextBuffer();
			z.k(notificationConfig.c());
			z.ToLowerInPlace();
			if(!z.StartsWith("arn:aws:sns")) {
				throw new MailProtocolException(202, "A valid SNS Topic must be set before attempting this operation.");
			}
		}
		/// <summary>
		/// Accepts 1 to 255 characters from A-Z, a-z, 0-9, '.', '-' and '_'; anything else raises
		/// 202 naming the first bad character, e.g. "my vault" fails on the space.
		/// </summary>
		private void ValidateVaultName(string z) {
			if((object)z == null || this.GetLength(z) == 0) throw new MailProtocolException(202, "Vault name cannot be empty.");
			if(this.GetLength(z) > 255) throw new MailProtocolException(202, "Vault name is too long (must be <= 255).");
			TextBuffer ab = new TextBuffer();
			ab.k(z);
			for(int ah = 0; ah < ab.e(); ah++) {
				char aj = ab.CharAt(ah);
				bool ak = aj >= '0' && aj <= '9';
				bool an = aj >= 'a' && aj <= 'z' || aj >= 'A' && aj <= 'Z';
				if(!((aj == '.') || (aj == '-') || (aj == '_') || ak || an)) {
					TextBuffer aq = new TextBuffer();
					aq.x("Invalid character '");
					aq.J(aj);
					aq.x("' present in vault name.");
					throw new MailProtocolException(202, aq.n());
				}
			}
		}
		private void UpdateUrl() {
			TextBuffer z = new TextBuffer();
			z.k("http");
			if(useHttps) {
				z.J('s');
			}
			z.x("://glacier.");
			if(region.e() == 0) {
				region.k("us-east-1");
			}
			z.x(region.n());
			z.x(".amazonaws.com");
			SetUrl(z.n());
		}
		/// <summary>
		/// Maps JobCompletionFilter 1 to "true" and 2 to "false"; any other value gives an empty
		/// string, which BuildUrl passes to AddExtraHeaderIfValid.
		/// </summary>
		private string GetCompletedFilter() {
			if(jobCompletionFilter == 1) {
				return "true";
			}
			else if(jobCompletionFilter == 2) {
				return "false";
			}
			else {
				return "";
			}
		}
		private string GetInventoryFormat() {
			if(inventoryFormat == 0) return "JSON";
			else if(inventoryFormat == 1) return "CSV";
			else return "";
		}		
		/// <summary>
		/// Maps StatusCode text to 1, 2 or 3, the same values GetStatusFilter accepts; unknown text
		/// gives 0.
		/// </summary>
		private int ParseStatusCode(string z) {
			if(this.CompareOrdinal(z, "InProgress") == 0) return 1;
			else if(this.CompareOrdinal(z, "Succeeded") == 0) return 2;
			else if(this.CompareOrdinal(z, "Failed") == 0) return 3;
			else return 0;
		}
		private string GetStatusFilter() {
			if(jobStatusFilter == 1) {
				return "InProgress";
			}
			else if(jobStatusFilter == 2) {
				return "Succeeded";
			}
			else if(jobStatusFilter == 3) {
				return "Failed";
			}
			else {
				return "";
			}
		}
		/// <summary>
		/// InventoryRetrieval gives 1; ArchiveRetrieval and any other text give 0, the same values
		/// InitiateJob takes as the job type.
		/// </summary>
		private int ParseAction(string z) {
			if(this.CompareOrdinal(z, "ArchiveRetrieval") == 0) return 0;
			else if(this.CompareOrdinal(z, "InventoryRetrieval") == 0) return 1;
			else return 0;
		}
		/// <summary>
		/// Searches the lower-cased event text: archive only gives 1, inventory only gives 2, and
		/// both or neither give 0. FormatEvents writes 0 as both events, so a configuration read
		/// with no recognized events is sent back listing both.
		/// </summary>
		private int ParseEvents(string z) {
			TextBuffer ab = new TextBuffer();
			ab.k(z);
			ab.ToLowerInPlace();
			bool ac = ab.Contains("archiveretrievalcompleted");
			bool ae = ab.Contains("inventoryretrievalcompleted");
			if(ac && !ae) return 1;
			else if(!ac & ae) return 2;
			else if(ac & ae) return 0;
			else return 0;
		}
		private string FormatEvents(int z) {
			switch(z) {
				case 1: return "[\"ArchiveRetrievalCompleted\"]";
				case 2: return "[\"InventoryRetrievalCompleted\"]";
				case 0: break;
				default: break;
			}
			return "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
		}
		/// <summary>
		/// Length of an inclusive "start-end" range: "0-1048575" gives 1048575 - 0 + 1 = 1048576.
		/// Without a dash after position 0, start and end parse the same text, so the result is 1.
		/// </summary>
		private long GetRangeLength(string z) {
			TextBuffer ab = new TextBuffer();
			ab.k(z);
			int ac = ab.IndexOf("-");
			if(ac > 0) {
				ab.SliceFrom(ac + 1);
			}
			long ae = ab.ToLong();
			long ah = GetRangeStart(z);
			return ae - ah + 1L;
		}
		/// <summary>
		/// Start of a "start-end" range, e.g. "1048576-2097151" gives 1048576.
		/// </summary>
		private long GetRangeStart(string z) {
			TextBuffer ab = new TextBuffer();
			ab.k(z);
			int ac = ab.IndexOf("-");
			if(ac > 0) {
				ab.Slice(0, ac);
			}
			return ab.ToLong();
		}
		/// <summary>
		/// Runs before every signature, so keys changed through SetAccessKey and SetSecretKey apply
		/// to the next request; the service name passed is glacier.
		/// </summary>
		private void InitSigner() {
			signer.Reset();
			signer.SetCredentials(this.GetAccessKey(), this.GetSecretKey(), "glacier");
		}
		/// <summary>
		/// A non-empty marker means the last list response had more pages.
		/// </summary>
		public bool HasJobs() {
			return jobMarker.e() > 0;
		}
		public bool HasUploads() {
			return uploadMarker.e() > 0;
		}
		public bool HasParts() {
			return partMarker.e() > 0;
		}
		public bool HasVaults() {
			return vaultMarker.e() > 0;
		}
		/// <summary>
		/// Paths into the parsed response are one-based, so item ac is addressed as
		/// /json/JobList/[ac+1]/.
		/// </summary>
		private void ParseJobList() {
			TextBuffer z = new TextBuffer();
			this.ReadValue("/json/Marker", jobMarker);
			int ab = GetArrayCount("/json/JobList");
			for(int ac = 0; ac < ab; ac++) {
				z.k("/json/JobList/");
				z.x("[");
				z.AppendInt(ac + 1);
				z.x("]/");
				this.ParseJob(z.n(), false, true);
			}
		}
		/// <summary>
		/// z is the path prefix of one job. ab clears jobs first, for a single-job describe, and ac
		/// fires FireJobList, for list pages. The Action text becomes the job type through
		/// ParseAction, and Completed is true only for "true" in any case.
		/// </summary>
		private void ParseJob(string z, bool ab, bool ac) {
			if(ab) jobs.Clear();
			GlacierJobInfo ae = new GlacierJobInfo();
			TextBuffer ah = new TextBuffer();
			TextBuffer aj = new TextBuffer();
			TextBuffer ak = new TextBuffer();
			TextBuffer an = new TextBuffer();
			TextBuffer ao = new TextBuffer();
			TextBuffer aq = new TextBuffer();
			TextBuffer @as = new TextBuffer();
			TextBuffer aw = new TextBuffer();
			TextBuffer az = new TextBuffer();
			TextBuffer bc = new TextBuffer();
			TextBuffer be = new TextBuffer();
			TextBuffer bg = new TextBuffer();
			TextBuffer bj = new TextBuffer();
			TextBuffer bp = new TextBuffer();
			TextBuffer bq = new TextBuffer();
			TextBuffer bt = new TextBuffer();
			ReadField(z, "Action", ah);
			ReadField(z, "ArchiveId", aj);
			ReadField(z, "ArchiveSizeInBytes", ak);
			ReadField(z, "ArchiveSHA256TreeHash", an);
			ReadField(z, "Completed", ao);
			ReadField(z, "CompletionDate", aq);
			ReadField(z, "CreationDate", @as);
			ReadField(z, "InventorySizeInBytes", aw);
			ReadField(z, "JobDescription", az);
			ReadField(z, "JobId", bc);
			ReadField(z, "RetrievalByteRange", be);
			ReadField(z, "SHA256TreeHash", bg);
			ReadField(z, "SNSTopic", bj);
			ReadField(z, "StatusCode", bp);
			ReadField(z, "StatusMessage", bq);
			ReadField(z, "VaultARN", bt);
			ae.SetJobType(ParseAction(ah.n()));
			ae.SetArchiveId(aj.n());
			ae.SetArchiveSize(ak.ToLong());
			ae.SetArchiveTreeHash(an.n());
			ae.SetCompleted(ao.EqualsIgnoreCase("true"));
			ae.SetCompletionDate(aq.n());
			ae.SetCreationDate(@as.n());
			ae.SetInventorySize(aw.ToLong());
			ae.SetDescription(az.n());
			ae.SetJobId(bc.n());
			ae.SetTreeHash(bg.n());
			ae.SetSnsTopic(bj.n());
			ae.SetStatusCode(ParseStatusCode(bp.n()));
			ae.SetStatusMessage(bq.n());
			ae.SetVaultArn(bt.n());
			jobs.Add(ae);
			if(ac) this.FireJobList(ae.GetJobType(), ae.GetArchiveId(), ae.GetArchiveSize(), ae.GetArchiveTreeHash(), ae.IsCompleted(), ae.GetCompletionDate(), ae.GetCreationDate(), ae.GetDescription(), ae.GetJobId(), ae.GetSnsTopic(), ae.GetTreeHash(), ae.GetStatusCode(), ae.GetStatusMessage(), ae.GetVaultArn(), ae.GetInventorySize());
		}
		/// <summary>
		/// Reads items 1 to count under z into ab one at a time and rebuilds ab as a bracketed
		/// comma list, e.g. [ArchiveRetrievalCompleted,InventoryRetrievalCompleted]; the items have
		/// no quotes because ReadValue trims them.
		/// </summary>
		private void ReadArray(string z, TextBuffer ab) {
			StringList2 ac = new StringList2();
			TextBuffer ae = new TextBuffer();
			int ah = GetArrayCount(z);
			for(int ak = 1; ak <= ah; ak++) {
				ae.k(z);
				ae.J('['); ae.AppendInt(ak); ae.J(']'); ae.J('/');
				this.ReadValue(ae.n(), ab);
				ac.Add(ab.n());
			}
			TextBuffer aj = new TextBuffer();
			this.JoinValues(ac, ",", aj);
			ab.k("[");
			ab.x(aj.n());
			ab.x("]");
		}
		/// <summary>
		/// PartSizeInBytes is turned back into MiB, e.g. 8388608 / 1024 / 1024 = 8, the same unit
		/// as the PartSize property.
		/// </summary>
		private void ParseUploadList() {
			TextBuffer z = new TextBuffer();
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			TextBuffer ae = new TextBuffer();
			TextBuffer ah = new TextBuffer();
			TextBuffer aj = new TextBuffer();
			this.ReadValue("/json/Marker", uploadMarker);
			int ak = GetArrayCount("/json/UploadsList");
			for(int an = 0; an < ak; an++) {
				GlacierUploadInfo ao = new GlacierUploadInfo();
				aj.k("/json/UploadsList/");
				aj.x("[");
				aj.AppendInt(an + 1);
				aj.x("]/");
				ReadField(aj.n(), "ArchiveDescription", z);
				ReadField(aj.n(), "CreationDate", ab);
				ReadField(aj.n(), "MultipartUploadId", ac);
				ReadField(aj.n(), "PartSizeInBytes", ae);
				ReadField(aj.n(), "VaultARN", ah);
				ao.SetArchiveDescription(z.n());
				ao.SetCreationDate(ab.n());
				ao.SetUploadId(ac.n());
				ao.SetVaultArn(ah.n());
				ao.SetPartSize((int)(ae.ToLong()/1024L/1024L));
				uploads.Add(ao);
				FireMultipartUploadList(ao.GetArchiveDescription(), ao.GetCreationDate(), ao.GetUploadId(), ao.GetVaultArn(), ao.GetPartSize());
			}
		}
		/// <summary>
		/// The Events array is rebuilt as one text by ReadArray so that ParseEvents can search it.
		/// </summary>
		private void ParseNotificationConfig() {
			TextBuffer z = new TextBuffer();
			TextBuffer ab = new TextBuffer();
			this.ReadValue("/json/SNSTopic", ab);
			ReadArray("/json/Events", z);
			notificationConfig.W(ab.n());
			notificationConfig.G(ParseEvents(z.n()));
		}
		/// <summary>
		/// Upload-level fields are read once and copied into every part. partSize is overwritten
		/// with the returned size in MiB, so a later UploadPart uses that size for its
		/// Content-Range.
		/// </summary>
		private void ParsePartList() {
			TextBuffer z = new TextBuffer();
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			TextBuffer ae = new TextBuffer();
			TextBuffer ah = new TextBuffer();
			TextBuffer aj = new TextBuffer();
			TextBuffer ak = new TextBuffer();
			TextBuffer an = new TextBuffer();
			this.ReadValue("/json/ArchiveDescription", z);
			this.ReadValue("/json/CreationDate", ab);
			this.ReadValue("/json/MultipartUploadId", ac);
			this.ReadValue("/json/Marker", partMarker);
			this.ReadValue("/json/PartSizeInBytes", ae);
			this.ReadValue("/json/VaultARN", ak);
			partSize = ae.ToInt()/1024/1024;
			int ao = GetArrayCount("/json/Parts");
			for(int aq = 0; aq < ao; aq++) {
				GlacierPartInfo @as = new GlacierPartInfo();
				an.k("/json/Parts/");
				an.x("[");
				an.AppendInt(aq + 1);
				an.x("]/");
				ReadField(an.n(), "RangeInBytes", ah);
				ReadField(an.n(), "SHA256TreeHash", aj);
				@as.SetArchiveDescription(z.n());
				@as.SetCreationDate(ab.n());
				@as.SetUploadId(ac.n());
				// RangeInBytes "0-1048575" gives size 1048576 and start 0.
				@as.SetSize(this.GetRangeLength(ah.n()));
				@as.SetStartPosition(this.GetRangeStart(ah.n()));
				@as.SetVaultArn(ak.n());
				@as.SetTreeHash(aj.n());
				parts.Add(@as);
				FirePartList(@as.GetArchiveDescription(), @as.GetCreationDate(), @as.GetUploadId(), @as.GetStartPosition(), @as.GetSize(), @as.GetTreeHash(), @as.GetVaultArn());
			}
		}
		/// <summary>
		/// Each vault is addressed one-based as /json/VaultList/[n]/ and fires FireVaultList.
		/// </summary>
		private void ParseVaultList() {
			TextBuffer z = new TextBuffer();
			this.ReadValue("/json/Marker", vaultMarker);
			int ab = GetArrayCount("/json/VaultList");
			for(int ac = 0; ac < ab; ac++) {
				z.k("/json/VaultList/");
				z.x("[");
				z.AppendInt(ac + 1);
				z.x("]/");
				ParseVault(z.n(), false, true);
			}
		}
		/// <summary>
		/// ab clears the list for a single-vault describe; ac fires FireVaultList for list pages.
		/// </summary>
		private void ParseVault(string z, bool ab, bool ac) {
			if(ab) this.vaults.Clear();
			GlacierVaultInfo ae = new GlacierVaultInfo();
			TextBuffer ah = new TextBuffer();
			TextBuffer aj = new TextBuffer();
			TextBuffer ak = new TextBuffer();
			TextBuffer an = new TextBuffer();
			TextBuffer ao = new TextBuffer();
			TextBuffer aq = new TextBuffer();
			ReadField(z, "CreationDate", ah);
			ReadField(z, "LastInventoryDate", aj);
			ReadField(z, "NumberOfArchives", ak);
			ReadField(z, "SizeInBytes", an);
			ReadField(z, "VaultARN", ao);
			ReadField(z, "VaultName", aq);
			ae.SetCreationDate(ah.n());
			ae.SetLastInventoryDate(aj.n());
			ae.SetArchiveCount(ak.ToInt());
			ae.SetSize(an.ToLong());
			ae.SetVaultArn(ao.n());
			ae.SetVaultName(aq.n());
			this.vaults.Add(ae);
			if(ac) FireVaultList(ae.GetCreationDate(), ae.GetLastInventoryDate(), ae.GetVaultArn(), ae.GetVaultName(), ae.GetArchiveCount(), ae.GetSize());
		}
		/// <summary>
		/// Reads a whole source into z in 64 KiB blocks. An explicit path ab takes precedence;
		/// otherwise UploadStream is used, and the local file path is opened only when UploadStream
		/// is null. Readers opened here are closed in finally, while UploadStream is left open. Any
		/// failure while opening or reading is raised as error 2801.
		/// </summary>
		private int ReadSourceData(TextBuffer z, string ab) {
			IStreamAdapter ac = UploadStream;
			bool ae = false;
			try {
				if(this.GetLength(ab) > 0) {
					ac = new FileReader(ab);
					ae = true;
				}
				else if(ac == null && base.LocalFile.x() > 0) {
					ac = new FileReader(GetLocalFilePath());
					ae = true;
				}
				byte[] ah = new byte[65536];
				int aj = 0;
				while((aj = ac.ReadFully(ah)) > 0) {
					z.n(ah, aj);
				}
			}
			catch(System.Exception) {
				throw new MailProtocolException(2801, "Error encrypting object.");
			}
			finally {
				if(ae && ac != null) {
					try {
						ac.CloseAdapter();
					}
					catch(System.Exception) {
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// Rebuilds RequestHeaders for each request: the version header first, then the action's
		/// headers, then the custom header lines. For action 14 the part size is sent in bytes,
		/// e.g. PartSize 4 gives 4194304.
		/// </summary>
		private void BuildHeaders() {
			TextBuffer z = new TextBuffer();
			base.RequestHeaders.Clear();
			base.SetCookie("x-amz-glacier-version", "2012-06-01");
			if(action == 8) {
				base.SetCookie("x-amz-archive-description", archiveDescription.n());
			}
			else if(action == 12) {
				if(outputByteRange.e() > 0) {
					z.k("bytes=");
					z.x(outputByteRange.n());
					base.SetCookie("Range", z.n());
				}
			}
			else if(action == 14) {
				z.AppendLong(partSize * 1024L * 1024L);
				base.SetCookie("x-amz-archive-description", archiveDescription.n());
				base.SetCookie("x-amz-part-size", z.n());
			}
			else if(action == 19) {
				base.SetCookie("Content-Type", "application/octet-stream");
			}
			else if(action == 15) {
				// Completion sends the total size and the hex tree hash of all part digests, both
				// prepared by CollectPartHashes.
				TextBuffer aq = new TextBuffer();
				z.AppendLong(archiveSize);
				ComputeUploadTreeHash(aq);
				base.SetCookie("x-amz-sha256-tree-hash", aq.n());
				base.SetCookie("x-amz-archive-size", z.n());
			}
			// Custom headers are split on CRLF. A line with a colon starts a new header, and a
			// line without one is appended to the previous header's value after a space, so a
			// folded line continues that header; a colonless line before any header is dropped.
			LineReader2 ab = new LineReader2();
			HeaderLine ac = null;
			ab.J(otherHeaders.n(), "\r\n");
			ab.a(true);
			while(ab.a()) {
				z.k(ab.V());
				int @as = z.IndexOf(':');
				if(!(@as < 0)) {
					ac = new HeaderLine();
					ac.SetNameAt(z.n(), @as);
					z.SliceFrom(@as + 1);
					z.x();
					ac.SetValue(z.n());
					base.RequestHeaders.Add(ac);
				}
				else if(ac != null) {
					z.x();
					ac.AppendValue(" ");
					ac.AppendValue(z.n());
				}
			}
		}
		/// <summary>
		/// Each action code has a fixed verb; unknown codes fall back to GET.
		/// </summary>
		private void GetHttpMethod(TextBuffer z) {
			switch(action) {
				case 1: z.k("PUT"); break;
				case 2: z.k("DELETE"); break;
				case 3: z.k("GET"); break;
				case 4: z.k("GET"); break;
				case 5: z.k("PUT"); break;
				case 6: z.k("GET"); break;
				case 7: z.k("DELETE"); break;
				case 8: z.k("POST"); break;
				case 9: z.k("DELETE"); break;
				case 10: z.k("POST"); break;
				case 11: z.k("GET"); break;
				case 12: z.k("GET"); break;
				case 13: z.k("GET"); break;
				case 14: z.k("POST"); break;
				case 15: z.k("POST"); break;
				case 16: z.k("DELETE"); break;
				case 17: z.k("GET"); break;
				case 18: z.k("GET"); break;
				case 19: z.k("PUT"); break;
				default: z.k("GET"); break;
			}
		}
		/// <summary>
		/// Serializes RequestHeaders as "Name: value" lines for SetOtherHeaders; it runs after
		/// SignRequest, which reads the same list.
		/// </summary>
		private void ApplyHeaders() {
			TextBuffer z = new TextBuffer();
			TextPair ab = null;
			for(int ac = 0; ac < base.RequestHeaders.Count; ac++) {
				ab = (TextPair)base.RequestHeaders[ac];
				z.x(ab.GetName());
				z.x(": ");
				z.x(ab.GetValue());
				z.x("\r\n");
			}
			base.SetOtherHeaders(z.n());
		}
		/// <summary>
		/// Produces the request body and the headers that depend on it. Actions 5 and 10 send JSON
		/// text, and 8 and 19 load the upload data and add tree-hash headers; every other action
		/// sends an empty body. Every body, empty or not, is hashed into payloadHash for signing.
		/// </summary>
		private void BuildBody() {
			TextBuffer z = new TextBuffer();
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			switch(action) {
				case 5:
					z.x("{\r\n");
					z.x("\"SNSTopic\":\""); z.x(notificationConfig.c()); z.x("\",\r\n");
					z.x("\"Events\":"); z.x(FormatEvents(notificationConfig.I())); z.x("\r\n");
					z.x("}");
					break;
				case 8:
					LoadUploadData(z);
					// The hex tree hash of the whole archive goes into x-amz-sha256-tree-hash.
					this.ComputeTreeHash(z, ab, true);
					base.SetCookie("x-amz-sha256-tree-hash", ab.n());
					break;
				case 10:
					if(jobType == 0) {
						z.x("{\r\n");
						z.x("\"Type\":\"archive-retrieval\",\r\n");
						z.x("\"ArchiveId\":\""); z.x(archiveId.n()); z.x("\",\r\n");
						z.x("\"Description\":\""); z.x(jobDescription.n()); z.x("\",\r\n");
						if(this.retrievalByteRange.e() > 0) {
							z.x("\"RetrievalByteRange\":\""); z.x(this.retrievalByteRange.n()); z.x("\",\r\n");
						}
						z.x("\"SNSTopic\":\""); z.x(snsTopic.n()); z.x("\"\r\n");
						z.x("}");
					}
					else if(jobType == 1) {
						z.x("{\r\n");
						z.x("\"Type\":\"inventory-retrieval\",\r\n");
						z.x("\"Description\":\""); z.x(jobDescription.n()); z.x("\",\r\n");
						z.x("\"Format\":\""); z.x(GetInventoryFormat()); z.x("\",\r\n");
						z.x("\"SNSTopic\":\""); z.x(snsTopic.n()); z.x("\"\r\n");
						z.x("}");
					}
					break;
				case 19:
					LoadUploadData(z);
					long ae = partSize * 1024L * 1024L;
					long ah = partNumber * ae;
					long aj = z.e() + ah - 1L;
					archiveSize += z.e();
					this.ComputeTreeHash(z, ac, false);
					partHashes.AddPrefix(ac.n(), ac.e());
					GlacierRequestSigner.ToHex(ac, ab);
					base.SetCookie("x-amz-sha256-tree-hash", ab.n());
					ac.k("bytes ");
					ac.AppendLong(ah); ac.x("-"); ac.AppendLong(aj); ac.x("/*");
					base.SetCookie("Content-Range", ac.n());
					break;
				default:
					break;
			}
			SetPostData(ByteSlicer.ToBytes(z.n()));
			GlacierRequestSigner.Sha256Hex(z, payloadHash);
			// Only the two upload actions send the payload hash as a header, although every
			// signature uses it.
			if(action == 8 || action == 19) {
				base.SetCookie("x-amz-content-sha256", payloadHash.n());
			}
		}
		/// <summary>
		/// Builds the request URL in z. A query string on the configured URL is split on '&amp;'
		/// and '=' into ExtraHeaders pairs, which are appended again after the action path; a pair
		/// without a value gets an empty one. ExtraHeaders also goes to the signer, so it has to be
		/// complete before SignRequest.
		/// </summary>
		private void BuildUrl(TextBuffer z) {
			ExtraHeaders.Clear();
			z.k(this.GetUrl());
			int ab = z.IndexOf('?');
			if(ab > -1) {
				StringList2 ae = new StringList2();
				SplitValues(z.SubstringFrom(ab + 1), "&", ae);
				z.Slice(0, ab);
				TextBuffer ah = new TextBuffer();
				TextBuffer aj = new TextBuffer();
				for(int ak = 0; ak < ae.GetCount(); ak++) {
					ah.k(ae.GetItem(ak));
					int an = ah.IndexOf('=');
					if(an > 0 && an < ah.e() - 1) {
						aj.k(ah.SubstringFrom(an + 1));
					}
					else {
						aj.o();
					}
					ah.Slice(0, an);
					AddExtraHeader(ah.n(), aj.n());
				}
			}
			// Only the list actions add marker and limit parameters; placeholders in the chosen
			// path are filled after the switch.
			switch(action) {
				case 1: case 2: case 3: z.x("/-/vaults/[VAULTNAME]"); break;
				case 4: {
					z.x("/-/vaults");
					this.AddExtraHeaderIfValid("marker", vaultMarker.n());
					if(maxVaultResults > 0 && maxVaultResults < 1000) {
						this.AddExtraHeaderInt("limit", maxVaultResults);
					}
				} break;
				case 5: case 6: case 7: z.x("/-/vaults/[VAULTNAME]/notification-configuration"); break;
				case 8: z.x("/-/vaults/[VAULTNAME]/archives"); break;
				case 9: z.x("/-/vaults/[VAULTNAME]/archives/[ARCHIVEID]"); break;
				case 10: z.x("/-/vaults/[VAULTNAME]/jobs"); break;
				case 13: {
					z.x("/-/vaults/[VAULTNAME]/jobs");
					this.AddExtraHeaderIfValid("completed", GetCompletedFilter());
					this.AddExtraHeaderIfValid("marker", jobMarker.n());
					this.AddExtraHeaderIfValid("statuscode", GetStatusFilter());
					if(maxJobResults > 0 && maxJobResults < 1000) {
						this.AddExtraHeaderInt("limit", maxJobResults);
					}
				} break;
				case 11: z.x("/-/vaults/[VAULTNAME]/jobs/[JOBID]"); break;
				case 12: z.x("/-/vaults/[VAULTNAME]/jobs/[JOBID]/output"); break;
				case 14: z.x("/-/vaults/[VAULTNAME]/multipart-uploads"); break;
				case 18: {
					z.x("/-/vaults/[VAULTNAME]/multipart-uploads");
					this.AddExtraHeaderIfValid("marker", uploadMarker.n());
					if(maxUploadResults > 0 && maxUploadResults < 1000) {
						this.AddExtraHeaderInt("limit", maxUploadResults);
					}
				} break;
				case 15: case 16: case 19: z.x("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]"); break;
				case 17: {
					z.x("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
					this.AddExtraHeaderIfValid("marker", partMarker.n());
					if(maxPartResults > 0 && maxPartResults < 1000) {
						this.AddExtraHeaderInt("limit", maxPartResults);
					}
				} break;
				default:
					break;
			}
			// Each ID is path-encoded through EncodePathSegment before substitution.
			z.Replace("[VAULTNAME]", EncodePathSegment(this.vaultName.n()));
			z.Replace("[ARCHIVEID]", EncodePathSegment(archiveId.n()));
			z.Replace("[JOBID]", EncodePathSegment(jobId.n()));
			z.Replace("[MULUPLOADID]", EncodePathSegment(this.uploadId.n()));
			// Query pairs are appended with '?' before the first and '&' before each later one, in
			// insertion order.
			for(int bj = 0; bj < ExtraHeaders.Count; bj++) {
				TextPair bp = (TextPair)ExtraHeaders[bj];
				z.J(bj > 0 ? '&' : '?');
				z.Nw(bp.GetName());
				z.J('=');
				z.Nw(bp.GetValue());
			}
		}
		/// <summary>
		/// With encryption required, the data goes through TransformData into a temp file named by
		/// WriteLocalFileName, is read back, and the temp file is deleted. Otherwise the source is
		/// UploadStream, then the local file (error 611 when FileFormatDetector rejects it), then
		/// archiveData. Progress starts with the loaded byte count.
		/// </summary>
		private void LoadUploadData(TextBuffer z) {
			TextBuffer ab = new TextBuffer();
			if(this.IsEncryptionRequired()) {
				this.WriteLocalFileName(ab);
				this.TransformData(ab.n(), true, archiveData, UploadStream);
				ReadSourceData(z, ab.n());
				this.DeleteFileQuietly(ab.n());
			}
			else {
				if(UploadStream != null) {
					ReadSourceData(z, "");
				}
				else if(base.LocalFile.x() > 0) {
					if(!(new FileFormatDetector(GetLocalFilePath()).a())) {
						throw new MailProtocolException(611, "Cannot open file \"" + GetLocalFilePath() + "\" for reading.");
					}
					ReadSourceData(z, "");
				}
				else {
					z.n(archiveData.Q(), archiveData.J());
				}
			}
			this.BeginFragmentProgress((long)z.e());
		}
		/// <summary>
		/// Runs before each request to drop the previous results for this action. A list is kept
		/// only when AccumulatePages is on and its marker is set, so following markers appends each
		/// page; without a marker the list starts over.
		/// </summary>
		private void ClearResults() {
			switch(action) {
				case 1: locationUri.o(); break;
				case 4: {
					if(!AccumulatePages || vaultMarker.e() == 0) {
						this.vaults.Clear();
					}
				} break;
				// A single-vault describe always replaces the vault list.
				case 3: this.vaults.Clear(); break;
				case 6: case 7: notificationConfig.B(); break;
				case 8: 
					locationUri.o(); archiveId.o(); 
					break;
				case 10: locationUri.o(); jobId.o(); break;
				case 11: jobs.Clear(); break;
				case 13: {
					if(!AccumulatePages || jobMarker.e() == 0) {
						jobs.Clear();
					}
				} break;
				case 14: locationUri.o(); this.uploadId.o(); parts.Clear(); break;
				case 17: {
					if(!AccumulatePages || partMarker.e() == 0) {
						parts.Clear();
					}
				} break;
				case 18: {
					if(!AccumulatePages || uploadMarker.e() == 0) {
						uploads.Clear();
					}
				} break;
				case 15: locationUri.o(); archiveId.o(); break;
				default: break;
			}
			requestId.o();
		}
		private void ReadResponseText(TextBuffer z) {
			z.SetBytes(this.GetResponseBody());
		}
		private void ExtractRegion(string z, TextBuffer ab) {
			try {
				ab.k(z);
				ab.ToLowerInPlace();
				ab.Slice(ab.IndexOf("glacier.") + 8, ab.IndexOf(".amazonaws.com"));
			}
			catch(System.Exception) {
				ab.k(region.e() > 0 ? region.n() : "us-east-1");
			}
		}
		/// <summary>
		/// The signing region comes from the final URL rather than the region field, so a custom
		/// endpoint signs with the region in its own host name.
		/// </summary>
		private void SignRequest(string z, string ab) {
			TextBuffer ac = new TextBuffer();
			TextBuffer ae = new TextBuffer();
			ExtractRegion(ab, ac);
			InitSigner();
			signer.Sign(false, z, ac.n(), ab, ExtraHeaders, base.RequestHeaders, payloadHash.n(), ae);
			SetAuthorization(ae.n());
		}
		/// <summary>
		/// ClearResults runs first, then BuildUrl, BuildHeaders and BuildBody, because signing
		/// needs the final query parameters, headers and payload hash; ApplyHeaders and
		/// ExecuteRequest follow. EndProgress runs even on failure. After a response, the request
		/// ID is stored and the action selects which headers or body fields become results.
		/// </summary>
		private void SendGlacierRequest() {
			TextBuffer z = new TextBuffer();
			TextBuffer ab = new TextBuffer();
			TextBuffer ac = new TextBuffer();
			ClearResults();
			BuildUrl(ab);
			BuildHeaders();
			BuildBody();
			try {
				GetHttpMethod(ac);
				this.SignRequest(ac.n(), ab.n());
				ApplyHeaders();
				ExecuteRequest(ac, ab.n());
			}
			finally {
				EndProgress();
			}
			requestId.k(GetHeaderValue("x-amzn-RequestId"));
			switch(action) {
				case 1: locationUri.k(GetHeaderValue("Location")); break;
				case 3: ParseVault("/json/", true, false); break;
				case 4: ParseVaultList(); break;
				case 6: ParseNotificationConfig(); break;
				case 8: locationUri.k(GetHeaderValue("Location")); archiveId.k(GetHeaderValue("x-amz-archive-id")); break;
				case 10: locationUri.k(GetHeaderValue("Location")); jobId.k(GetHeaderValue("x-amz-job-id")); break;
				case 11: this.ParseJob("/json/", true, false); break;
				// Octet-stream output is read into archiveData here only when encryption is not
				// required; text output always goes to jobOutputText.
				case 12: {
					z.k(GetHeaderValue("Content-Type"));
					if(z.Contains("application/octet-stream")) {
						if(!this.IsEncryptionRequired()) {
							ReadResponseBody(archiveData);
							jobOutputText.o();
							treeHash.k(GetHeaderValue("x-amz-sha256-tree-hash"));
						}
					}
					else {
						this.ReadResponseText(jobOutputText);
						archiveData.e();
					}
				} break;
				case 13: ParseJobList(); break;
				case 14: locationUri.k(GetHeaderValue("Location")); this.uploadId.k(GetHeaderValue("x-amz-multipart-upload-id")); break;
				case 15: locationUri.k(GetHeaderValue("Location")); archiveId.k(GetHeaderValue("x-amz-archive-id")); break;
				case 17: ParsePartList(); break;
				case 18: ParseUploadList(); break;
				case 19: treeHash.k(GetHeaderValue("x-amz-sha256-tree-hash")); break;
				default: break;
			}
		}
		/// <summary>
		/// Resets both parsers and sends with the verb in z, then loads the body into the JSON or
		/// XML parser by Content-Type. On a MailProtocolException, the body is searched for code
		/// and message, so code X and message Y become error 600 "X:Y"; if neither is found, the
		/// original exception is rethrown.
		/// </summary>
		private void ExecuteRequest(TextBuffer z, string ab) {
			isJson = false;
			json.Reset();
			json.SetBuildDom(true);
			xml.Reset();
			xml.SetBuildDom(true);
			try {
				if(z.IsEqual("GET")) Get(ab);
				else if(z.IsEqual("POST")) Post(ab);
				else if(z.IsEqual("PUT")) base.Put(ab);
				else if(z.IsEqual("DELETE")) Delete(ab);
				else if(z.IsEqual("HEAD")) base.Head(ab);
			}
			catch(MailProtocolException an) {
				TextBuffer ao = new TextBuffer();
				TextBuffer aq = new TextBuffer();
				ao.SetBytes(GetResponseBody());
				if(ao.e() != 0) {
					isJson = this.IsJsonResponse();
					if(isJson) {
						json.SetInput(ao.n());
						TextBuffer az = new TextBuffer();
						this.ReadValue("/json/code", az);
						if(az.e() > 0) {
							aq.k(az.n());
							aq.J(':');
						}
						az.o();
						this.ReadValue("/json/message", az);
						aq.x(az.n());
					}	
					else if(this.IsXmlResponse()) {
						xml.Parse(ao.n());
						if(xml.HasXPath("/Code")) {
							xml.SetXPath("/Code");
							aq.k(xml.GetNodeText());
							aq.J(':');
						}
						if(xml.HasXPath("/Message")) {
							xml.SetXPath("/Message");
							aq.x(xml.GetNodeText());
						}
					}
				}	
				if(aq.e() == 0) {
					throw an;
				}
				throw new MailProtocolException(600, aq.n());
			}
			isJson = this.IsJsonResponse();
			if(isJson) {
				json.SetInput(ByteSlicer.BytesToString(GetResponseBody()));
			}
			else if(this.IsXmlResponse()) {
				xml.Parse(ByteSlicer.BytesToString(GetResponseBody()));
			}
		}
		/// <summary>
		/// True for any Content-Type containing "/json", e.g. application/json.
		/// </summary>
		private bool IsJsonResponse() {
			TextBuffer z = new TextBuffer();
			z.k(GetHeaderValue("Content-Type"));
			return z.Contains("/json");
		}
		private bool IsXmlResponse() {
			TextBuffer z = new TextBuffer();
			z.k(GetHeaderValue("Content-Type"));
			return z.Contains("/xml");
		}
		/// <summary>
		/// Joins prefix and field name, e.g. /json/VaultList/[1]/ plus VaultName.
		/// </summary>
		private void ReadField(string z, string ab, TextBuffer ac) {
			TextBuffer ae = new TextBuffer();
			ae.x(z);
			ae.x(ab);
			this.ReadValue(ae.n(), ac);
		}
		/// <summary>
		/// Always clears ab first, so a missing path yields empty text. JSON text "null" becomes
		/// empty and surrounding quotes are trimmed; XML yields the node text.
		/// </summary>
		private void ReadValue(string z, TextBuffer ab) {
			ab.o();
			if(isJson) {
				if(json.HasXPath(z)) {
					json.SetXPath(z);
					ab.k(json.GetXText());
					if(ab.IsEqual("null")) {
						ab.o();
					}
					ab.TrimChar('"');
				}
			}
			else if(xml.HasXPath(z)) {
				xml.SetXPath(z);
				ab.k(xml.GetNodeText());
			}
		}
		/// <summary>
		/// Moves the active parser's cursor to z and counts its children, which callers then
		/// address one-based.
		/// </summary>
		private int GetArrayCount(string z) {
			if(isJson) {
				json.SetXPath(z);
				return json.GetChildCount();
			}
			else {
				xml.SetXPath(z);
				return xml.GetChildCount();
			}
		}
		/// <summary>
		/// The base engine's raw send and response hooks are overridden with empty bodies here.
		/// </summary>
		protected internal override void SendRequestRaw(string z, int ab, byte[] ac, int ae, bool ah) {
		}
		protected internal override void OnResponseError(TextBuffer z) {
		}
		protected internal override void OnResponseReceived(TextBuffer z) {
		}
		/// <summary>
		/// Each Fire method forwards its arguments unchanged to events when one was supplied.
		/// </summary>
		public void FireJobList(int z, string ab, long ac, string ae, bool ah, string aj, string ak, string an, string ao, string aq, string @as, int aw, string az, string bc, long be) {
			if(events != null) {
			 	events.FireJobList(z, ab, ac, ae, ah, aj, ak, an, ao, aq, @as, aw, az, bc, be);
			}
		}
		public void FirePartList(string z, string ab, string ac, long ae, long ah, string aj, string ak) {
			if(events != null) {
			 	events.FirePartList(z, ab, ac, ae, ah, aj, ak);
			}
		}
		public void FireVaultList(string z, string ab, string ac, string ae, int ah, long aj) {
			if(events != null) {
			 	events.FireVaultList(z, ab, ac, ae, ah, aj);
			}
		}
		public void FireMultipartUploadList(string z, string ab, string ac, string ae, int ah) {
			if(events != null) {
			 	events.FireMultipartUploadList(z, ab, ac, ae, ah);
			}
		}
	}
}
