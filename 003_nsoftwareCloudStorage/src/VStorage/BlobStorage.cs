/*
 * Drives the Amazon Glacier REST API on top of the inherited HTTP transfer engine. Each public
 * call stores its arguments in fields, sets a numeric operation code and runs
 * ExecuteOperationAsync. That routine clears the results the operation will replace, builds the
 * URL, headers and body, signs the request with RequestSigner, sends it by HTTP verb, and parses
 * the JSON or XML reply into the job, vault, part and upload lists or into header values such as
 * archive and job IDs. Multipart uploads share state across calls: initiation resets the running
 * size and part hashes, each part upload adds to them, and completion turns them into the archive
 * tree hash. Every request reads the same fields, so overlapping calls on one instance would
 * overwrite each other's settings.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage {
	internal sealed class GlacierClient : TransferEngine {
		private int jobCompletionFilter;
		private int jobStatusFilter;
		/// <summary>
		/// Request selector set by each public call and read by every build and parse step: 1
		/// create vault, 2 delete vault, 3 describe vault, 4 list vaults, 5/6/7 set/get/delete
		/// notifications, 8 upload archive, 9 delete archive, 10 initiate job, 11 describe job, 12
		/// job output, 13 list jobs, 14 initiate multipart, 15 complete, 16 abort, 17 list parts,
		/// 18 list uploads, 19 upload part.
		/// </summary>
		private int operation;
		/// <summary>
		/// 0 builds an archive-retrieval job body and 1 an inventory-retrieval body; any other
		/// value leaves the job body empty.
		/// </summary>
		private int jobType;
		/// <summary>
		/// Zero-based part index; BuildBodyAsync multiplies it by the part size to get the first
		/// byte of Content-Range.
		/// </summary>
		private int partNumber;
		/// <summary>
		/// Page limits for the four list calls; only values from 1 to 999 are sent as the limit
		/// parameter, so the default of 1000 sends none.
		/// </summary>
		private int maxVaultResults;
		private int maxJobResults;
		private int maxPartResults;
		private int maxUploadResults;
		/// <summary>
		/// 0 sends JSON and 1 sends CSV as the inventory Format; other values send an empty format.
		/// </summary>
		private int inventoryFormat;
		/// <summary>
		/// Part size in MiB, sent in bytes when a multipart upload starts and used to place each
		/// part; ParsePartList overwrites it with the size the service reports.
		/// </summary>
		private int partSizeMb;
		/// <summary>
		/// Running byte total of the uploaded parts, sent as x-amz-archive-size on completion.
		/// </summary>
		private long archiveSize;
		private bool useSsl;
		private RequestSigner signer;
		private XmlChars xmlParser;
		private ProcessingEngine jsonParser;
		/// <summary>
		/// Chooses the parser that ReadValue and GetArrayLength query; DispatchAsync sets it from
		/// the response Content-Type each time.
		/// </summary>
		private bool isJsonResponse;
		private ObjectList jobs = new ObjectList();
		private ObjectList multipartUploads = new ObjectList();
		private ObjectList parts = new ObjectList();
		private ObjectList vaults = new ObjectList();
		/// <summary>
		/// Its message holds the SNS topic ARN and its code the event selector that ParseEvents and
		/// FormatEvents translate.
		/// </summary>
		private ErrorDetail notificationConfig = new ErrorDetail();
		private TextBuffer3 requestId = new TextBuffer3();
		private ByteBuffer3 archiveData = new ByteBuffer3();
		private TextBuffer3 jobOutputText = new TextBuffer3();
		/// <summary>
		/// Paging markers: each is sent as the marker parameter on the next list call and refilled
		/// from the response Marker, so an empty marker means the last page was read.
		/// </summary>
		private TextBuffer3 vaultMarker = new TextBuffer3();
		private TextBuffer3 jobMarker = new TextBuffer3();
		private TextBuffer3 partMarker = new TextBuffer3();
		private TextBuffer3 uploadMarker = new TextBuffer3();
		private TextBuffer3 archiveId = new TextBuffer3();
		private TextBuffer3 snsTopic = new TextBuffer3();
		private TextBuffer3 vaultName = new TextBuffer3();
		private TextBuffer3 archiveDescription = new TextBuffer3();
		/// <summary>
		/// Tree hash the service reported for a job output or an uploaded part.
		/// </summary>
		private TextBuffer3 treeHash = new TextBuffer3();
		private TextBuffer3 uploadId = new TextBuffer3();
		private TextBuffer3 jobId = new TextBuffer3();
		private TextBuffer3 retrievalByteRange = new TextBuffer3();
		private TextBuffer3 outputByteRange = new TextBuffer3();
		private TextBuffer3 jobDescription = new TextBuffer3();
		/// <summary>
		/// Digest of the request body made in BuildBodyAsync and handed to the signer.
		/// </summary>
		private TextBuffer3 payloadHash = new TextBuffer3();
		private TextBuffer3 locationUri = new TextBuffer3();
		/// <summary>
		/// Binary tree hashes of the parts in the current multipart upload, in the order added;
		/// combined into the archive hash on completion.
		/// </summary>
		private StringList partHashes = new StringList();
		private TextBuffer3 url = new TextBuffer3();
		/// <summary>
		/// Extra request headers as CRLF-separated "Name: value" lines, parsed again by
		/// BuildHeaders on every request.
		/// </summary>
		private TextBuffer3 otherHeaders = new TextBuffer3();
		private TextBuffer3 region = new TextBuffer3();
		private TextBuffer3 accessKeyId = new TextBuffer3();
		private TextBuffer3 secretAccessKey = new TextBuffer3();
		/// <summary>
		/// Receives list events; it stays null when the owner does not implement IJobEvents, which
		/// makes every Raise method do nothing.
		/// </summary>
		private IJobEvents events = null;

		/// <summary>
		/// Takes the event sink from the owner when it implements IJobEvents, creates the signer
		/// and both reply parsers, then applies the defaults.
		/// </summary>
		public GlacierClient(object owner, object context) : base(owner, context) {
			if (owner is IJobEvents) events = (IJobEvents)owner;
			signer = new RequestSigner(context);
			xmlParser = new XmlChars(null, this);
			jsonParser = new ProcessingEngine(null, this);
			ResetFields();
		}

		/// <summary>
		/// Restores every setting and result to its default value. SetRegion near the end also
		/// rebuilds the base URL, and UpdateSigner runs last so the signer gets the credentials as
		/// they stand after the reset.
		/// </summary>
		private void ResetFields() {
			jobStatusFilter = 0;
			jobCompletionFilter = 0;
			operation = 0;
			jobType = 0;
			partNumber = 0;
			maxVaultResults = 1000;
			maxJobResults = 1000;
			maxPartResults = 1000;
			maxUploadResults = 1000;
			inventoryFormat = 0;
			partSizeMb = 1;
			archiveSize = 0L;
			this.useSsl = true;
			isJsonResponse = false;
			jobs.Clear();
			multipartUploads.Clear();
			parts.Clear();
			vaults.Clear();
			notificationConfig.Reset();
			requestId.L();
			archiveData.Clear();
			jobOutputText.L();
			vaultMarker.L();
			jobMarker.L();
			partMarker.L();
			uploadMarker.L();
			archiveId.L();
			snsTopic.L();
			vaultName.L();
			archiveDescription.L();
			treeHash.L();
			uploadId.L();
			this.jobId.L();
			retrievalByteRange.L();
			outputByteRange.L();
			jobDescription.L();
			this.locationUri.L();
			otherHeaders.L();
			accessKeyId.L();
			secretAccessKey.L();
			// Goes through UpdateUrl, so any custom URL set earlier is replaced here.
			this.SetRegion("us-east-1");
			dw(64000);
			cH(1);
			UpdateSigner();
		}

		/// <summary>
		/// Returns the access key ID that UpdateSigner gives to the signer.
		/// </summary>
		public string ResetState3() {
			return accessKeyId.T();
		}

		/// <summary>
		/// Stores the access key ID; it reaches the signer when UpdateSigner next runs, which
		/// happens before every signed request.
		/// </summary>
		public void SetAccountId(string value) {
			accessKeyId.m(value);
			accessKeyId.r();
		}

		/// <summary>
		/// Returns the archive bytes: the upload source when no stream or file is given, and the
		/// job output when that output is binary.
		/// </summary>
		public byte[] ClearOwner() {
			return archiveData.GetBytes();
		}

		public void SetRequestBody(byte[] value) {
			archiveData.SetBytes(value);
		}

		/// <summary>
		/// Returns the base URL that BuildUrl starts from.
		/// </summary>
		public string GetRecordFileName() {
			return url.T();
		}

		/// <summary>
		/// Stores the base URL; BuildUrl splits any query string in it into query parameters on
		/// each request.
		/// </summary>
		public void SetUrlPath(string value) {
			url.m(value);
			url.y();
			if (url.Ta("/")) {
				url.L(0, url.H() - 1);
			}
		}

		/// <summary>
		/// Returns the text job output, converted to bytes by StringUtil.Pd.
		/// </summary>
		public byte[] ConnectAsync() {
			return StringUtil.Pd(jobOutputText.T());
		}

		/// <summary>
		/// Returns the jobs list filled by DescribeJobAsync and ListJobsAsync.
		/// </summary>
		public ObjectList GetLocalFileName() {
			return jobs;
		}

		/// <summary>
		/// Returns the job paging marker that ListJobsAsync sends and refills.
		/// </summary>
		public string GetEncryptionAlgorithm() {
			return jobMarker.T();
		}

		public void ExtractHeader(string value) {
			jobMarker.m(value);
		}

		/// <summary>
		/// Returns the multipart-upload paging marker.
		/// </summary>
		public string GetSupportedGroups() {
			return uploadMarker.T();
		}

		public void SetUploadMarker(string value) {
			uploadMarker.m(value);
		}

		/// <summary>
		/// Returns the upload list filled by ListMultipartUploadsAsync.
		/// </summary>
		public ObjectList FinishAsync() {
			return multipartUploads;
		}

		public ErrorDetail GetNotificationConfig() {
			return notificationConfig;
		}

		/// <summary>
		/// Replaces the configuration object itself, so later parsing and ClearResults act on the
		/// caller's instance.
		/// </summary>
		public void SetNotificationConfig(ErrorDetail value) {
			notificationConfig = value;
		}

		public string GetRawResponseText() {
			return otherHeaders.T();
		}

		/// <summary>
		/// Stores the extra header lines that BuildHeaders parses.
		/// </summary>
		public void SetLocalFilePath(string value) {
			otherHeaders.m(value);
		}

		/// <summary>
		/// Returns the part paging marker used by ListPartsAsync.
		/// </summary>
		public string GetUseCustomEventQueue() {
			return partMarker.T();
		}

		public void SetSupportedGroups(string value) {
			partMarker.m(value);
		}

		/// <summary>
		/// Returns the part list from ListPartsAsync; CollectPartHashes also builds the completion
		/// hash from it.
		/// </summary>
		public ObjectList GetPartList() {
			return parts;
		}

		public string GetRegion() {
			return region.T();
		}

		/// <summary>
		/// Falls back to us-east-1 when the value is empty and maps a value that o matches against
		/// "eu" to eu-west-1. In every case the base URL is then rebuilt from the region and the
		/// SSL flag.
		/// </summary>
		public void SetRegion(string value) {
			region.m(value);
			region.J();
			if (region.H() == 0) {
				region.m("us-east-1");
			} else if (region.o("eu")) {
				region.m("eu-west-1");
			}
			UpdateUrl();
		}

		public string GetAccessKey() {
			return secretAccessKey.T();
		}

		/// <summary>
		/// Stores the secret key that UpdateSigner gives to the signer.
		/// </summary>
		public void SetEncryptionKey(string value) {
			secretAccessKey.m(value);
			secretAccessKey.r();
		}

		public bool IsUseSsl() {
			return this.useSsl;
		}

		/// <summary>
		/// Sets the SSL flag and rebuilds the base URL, switching its scheme between http and
		/// https.
		/// </summary>
		public void SetOverwrite(bool value) {
			this.useSsl = value;
			UpdateUrl();
		}

		public ObjectList GetVaultList() {
			return vaults;
		}

		public string GetVaultMarker() {
			return vaultMarker.T();
		}

		public void SetVaultMarker(string value) {
			vaultMarker.m(value);
		}

		/// <summary>
		/// After the base session finishes, every setting and result goes back to its default.
		/// </summary>
		public override async Task RunSessionAsync() {
			await base.RunSessionAsync();
			ResetFields();
		}

		/// <summary>
		/// Handles named configuration keys. A key on its own reads the current value; a key with a
		/// value stores it and falls through to return an empty string. Read-only keys such as
		/// RequestId and the Is...Paged flags only match in key-only form, so with a value they
		/// reach the base class, as do all unmatched keys.
		/// </summary>
		protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry) {
			if (entry.MatchesKey("RequestId") && entry.IsKeyOnly()) {
				return requestId.T();
			} else if (entry.MatchesKey("LocationURI") && entry.IsKeyOnly()) {
				return locationUri.T();
			} else if (entry.MatchesKey("IsVaultPaged") && entry.IsKeyOnly()) {
				return HasMoreVaults() ? "True" : "False";
			} else if (entry.MatchesKey("IsJobPaged") && entry.IsKeyOnly()) {
				return HasMoreJobs() ? "True" : "False";
			} else if (entry.MatchesKey("IsPartPaged") && entry.IsKeyOnly()) {
				return HasMorePaged() ? "True" : "False";
			} else if (entry.MatchesKey("IsMultipartUploadPaged") && entry.IsKeyOnly()) {
				return HasMoreUploads() ? "True" : "False";
			} else if (entry.MatchesKey("MaxListVaultResults")) {
				if (entry.IsKeyOnly()) {
					return maxVaultResults.ToString() ?? "";
				}
				maxVaultResults = entry.AsInt();
			} else if (entry.MatchesKey("MaxListJobResults")) {
				if (entry.IsKeyOnly()) {
					return maxJobResults.ToString() ?? "";
				}
				maxJobResults = entry.AsInt();
			} else if (entry.MatchesKey("MaxListPartResults")) {
				if (entry.IsKeyOnly()) {
					return maxPartResults.ToString() ?? "";
				}
				maxPartResults = entry.AsInt();
			} else if (entry.MatchesKey("MaxListMultipartUploadResults")) {
				if (entry.IsKeyOnly()) {
					return maxUploadResults.ToString() ?? "";
				}
				maxUploadResults = entry.AsInt();
			} else if (entry.MatchesKey("JobRetrievalByteRange")) {
				if (entry.IsKeyOnly()) {
					return retrievalByteRange.T();
				}
				retrievalByteRange.m(entry.RawValue());
			} else if (entry.MatchesKey("JobOutputByteRange")) {
				if (entry.IsKeyOnly()) {
					return outputByteRange.T();
				}
				outputByteRange.m(entry.RawValue());
			} else if (entry.MatchesKey("JobDescription")) {
				if (entry.IsKeyOnly()) {
					return jobDescription.T();
				}
				jobDescription.m(entry.RawValue());
			} else if (entry.MatchesKey("JobInventoryFormat")) {
				if (entry.IsKeyOnly()) {
					return inventoryFormat.ToString() ?? "";
				}
				inventoryFormat = entry.AsInt();
			} else if (entry.MatchesKey("PartSize")) {
				if (entry.IsKeyOnly()) {
					return partSizeMb.ToString() ?? "";
				}
				partSizeMb = entry.AsInt();
			} else if (entry.MatchesKey("JobCompletionFilter")) {
				if (entry.IsKeyOnly()) {
					return jobCompletionFilter.ToString() ?? "";
				}
				jobCompletionFilter = entry.AsInt();
			} else if (entry.MatchesKey("JobStatusFilter")) {
				if (entry.IsKeyOnly()) {
					return jobStatusFilter.ToString() ?? "";
				}
				jobStatusFilter = entry.AsInt();
			} else if (entry.MatchesKey("URL")) {
				if (entry.IsKeyOnly()) {
					return GetRecordFileName();
				}
				SetUrlPath(entry.RawValue());
			} else if (entry.MatchesKey("RawRequest") || entry.MatchesKey("FullRequest")) {
				// Raw request text is only available when GetUserAgent returns true; otherwise
				// error 602 is thrown.
				if (!GetUserAgent()) throw new MailException(602, "You must set TransferredRequest to On first.");
				if (entry.IsKeyOnly()) {
					return StringUtil.PW(fwb) + StringUtil.PW(fwc.I());
				}
			} else if (entry.MatchesKey("RawResponse") || entry.MatchesKey("FullResponse")) {
				if (entry.IsKeyOnly()) {
					return GetClientCertificate() + "\r\n" + GetLocalCertificate() + "\r\n" + StringUtil.Pe(IsAutomatic());
				}
			} else if (entry.MatchesKey("LastCanonicalRequest") && entry.IsKeyOnly()) {
				// Exposes what the signer built for the last request, for inspecting signature
				// mismatches.
				return signer.GetCanonicalRequest();
			} else if (entry.MatchesKey("LastStringToSign") && entry.IsKeyOnly()) {
				return signer.GetStringToSign();
			} else {
				string result = await base.HandleOptionAsync(entry);
				return result;
			}

			return "";
		}

		/// <summary>
		/// DELETE on the upload's URL; vaultName and uploadId fill the path placeholders.
		/// </summary>
		public async Task AbortMultipartUploadAsync(string vault, string upload) {
			operation = 16;
			vaultName.m(vault);
			uploadId.m(upload);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// Builds the archive size and tree hash from the listed parts, or from the hashes gathered
		/// by UploadPartAsync when no parts are listed. It then POSTs and returns the
		/// x-amz-archive-id header value.
		/// </summary>
		public async Task<string> CompleteMultipartUploadAsync(string vault, string upload) {
			string result = "";

			operation = 15;
			vaultName.m(vault);
			uploadId.m(upload);
			ValidateVaultName(vault);
			CollectPartHashes();
			await ExecuteOperationAsync();
			result = archiveId.T();
			return result;
		}

		/// <summary>
		/// retrievalType chooses the job body: 0 for archive retrieval, carrying the archive ID and
		/// any byte range, or 1 for inventory retrieval. Returns the x-amz-job-id header value.
		/// </summary>
		public async Task<string> InitiateJobAsync(string vault, int retrievalType, string archive, string topic) {
			string result = "";

			result = "";
			operation = 10;
			jobType = retrievalType;
			vaultName.m(vault);
			archiveId.m(archive);
			snsTopic.m(topic);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
			result = jobId.T();
			return result;
		}

		public async Task CreateVaultAsync(string vault) {
			operation = 1;
			vaultName.m(vault);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		public async Task DeleteArchiveAsync(string vault, string archive) {
			operation = 9;
			vaultName.m(vault);
			archiveId.m(archive);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		public async Task DeleteVaultNotificationsAsync(string vault) {
			operation = 7;
			vaultName.m(vault);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		public async Task DeleteVaultAsync(string vault) {
			operation = 2;
			vaultName.m(vault);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// The reply replaces the jobs list with this single job and raises no event.
		/// </summary>
		public async Task DescribeJobAsync(string vault, string job) {
			operation = 11;
			vaultName.m(vault);
			jobId.m(job);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// Downloads a job's output. The transfer is started before the request and reset in
		/// finally even when the request throws. Output with Content-Type application/octet-stream
		/// is binary and keeps its tree hash; any other type counts as text.
		/// </summary>
		public async Task GetJobOutputAsync(string vault, string job) {
			operation = 12;
			vaultName.m(vault);
			jobId.m(job);
			ValidateVaultName(vault);
			StartTransferDefault(true);
			archiveData.Clear();
			try {
				await ExecuteOperationAsync();
			} finally {
				ResetTransfer();
			}
			TextBuffer3 contentType = new TextBuffer3();
			contentType.m(GetHeaderValue("Content-Type"));
			bool isText = !contentType.Tn("application/octet-stream");
			if (!isText) {
				treeHash.m(GetHeaderValue("x-amz-sha256-tree-hash"));
			}
			// With no temp file and no DecryptionSource, when LocalFileState.r() is positive
			// CreateLocalFileIfMissing runs and the in-memory copy of whichever form arrived is
			// cleared.
			if (DownloadTempFile.H() == 0 && DecryptionSource == null) {
				if (LocalFileState.r() > 0) {
					CreateLocalFileIfMissing();
					if (isText) jobOutputText.L();
					else archiveData.Clear();
				}
			}

			// A temp download file is passed through EncryptFileAsync with false into archiveData,
			// then deleted and its path cleared, so the text output ends up empty.
			if (DownloadTempFile.H() > 0) {
				archiveData.Clear();
				jobOutputText.L();
				await EncryptFileAsync(DownloadTempFile.T(), false, archiveData, null);
				DeleteLocalFile(DownloadTempFile.T());
				DownloadTempFile.L();
			}
		}

		public async Task GetVaultNotificationsAsync(string vault) {
			operation = 6;
			vaultName.m(vault);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// The reply replaces the vault list with this single vault and raises no event.
		/// </summary>
		public async Task DescribeVaultAsync(string vault) {
			operation = 3;
			vaultName.m(vault);
			await ExecuteOperationAsync();
		}

		public async Task ListJobsAsync(string vault) {
			operation = 13;
			vaultName.m(vault);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		public async Task ListMultipartUploadsAsync(string vault) {
			operation = 18;
			vaultName.m(vault);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		public async Task ListPartsAsync(string vault, string upload) {
			operation = 17;
			vaultName.m(vault);
			uploadId.m(upload);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// Needs no vault name; pages by vaultMarker.
		/// </summary>
		public async Task ListVaultsAsync() {
			operation = 4;
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// ValidateSnsTopic must accept the topic in notificationConfig before the PUT; the body
		/// carries that topic and the event list built from its code.
		/// </summary>
		public async Task SetVaultNotificationsAsync(string vault) {
			operation = 5;
			vaultName.m(vault);
			ValidateVaultName(vault);
			ValidateSnsTopic();
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// Resets archiveSize and partHashes so the parts that follow start a fresh hash list;
		/// returns the new upload ID from the x-amz-multipart-upload-id header.
		/// </summary>
		public async Task<string> InitiateMultipartUploadAsync(string vault, string description) {
			string result = "";
			operation = 14;
			archiveSize = 0L;
			partHashes.Clear();
			vaultName.m(vault);
			archiveDescription.m(description);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
			result = uploadId.T();
			return result;
		}

		/// <summary>
		/// Sends the whole archive in one POST with its tree hash and returns the x-amz-archive-id
		/// header value.
		/// </summary>
		public async Task<string> UploadArchiveAsync(string vault, string description) {
			string result = "";
			operation = 8;
			vaultName.m(vault);
			archiveDescription.m(description);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
			result = archiveId.T();
			return result;
		}

		/// <summary>
		/// Error 601 when HasPendingData2 is true. part is zero-based, so part 0 starts at byte 0.
		/// </summary>
		public async Task UploadPartAsync(string vault, string upload, int part) {
			if (HasPendingData2()) {
				throw new MailException(601, "Encryption is not supported for multipart uploads.");
			}

			operation = 19;
			partNumber = part;
			vaultName.m(vault);
			uploadId.m(upload);
			ValidateVaultName(vault);
			await ExecuteOperationAsync();
		}

		/// <summary>
		/// Encodes through RequestSigner.UrlEncode into the inherited ScratchBuffer; used for each
		/// path placeholder.
		/// </summary>
		private string UrlEncodePath(string value) {
			ScratchBuffer.L();
			RequestSigner.UrlEncode(value, ScratchBuffer);
			return ScratchBuffer.T();
		}

		/// <summary>
		/// Joins the binary part hashes in list order and reduces them to one hex tree hash.
		/// </summary>
		private void ComputeArchiveTreeHash(TextBuffer3 output) {
			TextBuffer3 hashes = new TextBuffer3();

			for (int i = 0; i < partHashes.GetCount(); i++) {
				hashes.B(partHashes.GetString(i), partHashes.GetLengthAt(i));
			}
			CombineTreeHashes(hashes, output, true);
		}

		/// <summary>
		/// Splits data into 1 MiB (1048576-byte) chunks, hashes each with RequestSigner.Sha256Hash
		/// and combines the chunk digests into a tree hash; toHex selects hex text or raw bytes. A
		/// 2.5 MiB body gives chunks of 1048576, 1048576 and 524288 bytes. An empty body yields no
		/// chunk digests, so the combining step starts from an empty buffer.
		/// </summary>
		private void ComputeTreeHash(TextBuffer3 data, TextBuffer3 output, bool toHex) {
			TextBuffer3 remaining = new TextBuffer3();
			TextBuffer3 chunkHashes = new TextBuffer3();
			TextBuffer3 chunk = new TextBuffer3();
			int chunkSize = 1048576;

			remaining.e(data.T(), data.H());
			while (remaining.H() > 0) {
				// Only the last chunk can be shorter than 1 MiB.
				int length = remaining.H() > chunkSize ? chunkSize : remaining.H();
				chunk.e(remaining.T(), length);
				RequestSigner.Sha256Hash(chunk, output);
				chunkHashes.B(output.T(), output.H());
				if (length == remaining.H()) {
					remaining.L();
				} else {
					remaining.U(length);
				}
			}

			CombineTreeHashes(chunkHashes, output, toHex);
		}

		/// <summary>
		/// Treats the input as a run of 32-byte digests. Each pass hashes adjacent 64-byte pairs
		/// into one digest and carries an odd last digest up unchanged, until a single digest
		/// remains. With five digests, pass one gives three (two pairs plus the carried fifth),
		/// pass two gives two, and pass three gives one.
		/// </summary>
		private void CombineTreeHashes(TextBuffer3 hashes, TextBuffer3 output, bool toHex) {
			TextBuffer3 level = new TextBuffer3();
			TextBuffer3 current = new TextBuffer3();
			TextBuffer3 pair = new TextBuffer3();

			// output also serves as scratch for each pair's digest before the final result is
			// written into it.
			output.L();
			current.e(hashes.T(), hashes.H());
			while (current.H() > 32) {
				level.e(current.T(), current.H());
				current.L();
				while (level.H() >= 64) {
					pair.e(level.T(), 64);
					RequestSigner.Sha256Hash(pair, output);
					current.B(output.T(), output.H());
					if (64 == level.H()) {
						level.L();
					} else {
						level.U(64);
					}
				}
				// A leftover odd digest joins the next level without being hashed.
				current.B(level.T(), level.H());
			}

			// Hex for request headers; raw bytes for the per-part hashes stored in partHashes.
			if (toHex) {
				RequestSigner.EncodeToAscii(current, output);
			} else {
				output.e(current.T(), current.H());
			}
		}

		/// <summary>
		/// When parts is non-empty (filled by ListPartsAsync), the size and hash list are rebuilt
		/// from it, and each part's hash is converted with RequestSigner.EncodeToLatin1 before it
		/// is added. Otherwise the values gathered by UploadPartAsync since initiation are kept.
		/// </summary>
		private void CollectPartHashes() {
			if (parts.Count == 0) return;
			archiveSize = 0L;
			partHashes.Clear();
			for (int i = 0; i < parts.Count; i++) {
				WideRecord part = (WideRecord)parts[i];
				TextBuffer3 hash = new TextBuffer3();
				TextBuffer3 hex = new TextBuffer3();

				archiveSize = archiveSize + part.GetLength();
				hex.m(part.GetFourth());
				RequestSigner.EncodeToLatin1(hex, hash);
				partHashes.AddPrefix(hash.T(), hash.H());
			}
		}

		/// <summary>
		/// The topic comes from the notificationConfig message; error 202 is thrown unless TT
		/// matches it against arn:aws:sns.
		/// </summary>
		private void ValidateSnsTopic() {
			TextBuffer3 topic = new TextBuffer3();

			topic.m(notificationConfig.GetMessage());
			topic.J();
			if (!topic.TT("arn:aws:sns")) {
				throw new MailException(202, "A valid SNS Topic must be set before attempting this operation.");
			}
		}

		/// <summary>
		/// Rejects null, empty and over-255 names, then allows only ASCII letters, digits, '.', '-'
		/// and '_'. For example "my-vault_1" passes, while "my vault" fails at the space with an
		/// error that names the character.
		/// </summary>
		private void ValidateVaultName(string name) {
			if (name == null || ((Defaults)this).o(name) == 0) throw new MailException(202, "Vault name cannot be empty.");
			if (((Defaults)this).o(name) > 255) throw new MailException(202, "Vault name is too long (must be <= 255).");
			TextBuffer3 text = new TextBuffer3();

			text.m(name);
			for (int i = 0; i < text.H(); i++) {
				char ch = text.Tl(i);
				bool isDigit = ch >= '0' && ch <= '9';
				bool isLetter = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
				bool invalid = ch switch {
					'.' => false,
					'-' => false,
					'_' => false,
					_ => !isDigit && !isLetter
				};

				if (invalid) {
					TextBuffer3 message = new TextBuffer3();
					message.a("Invalid character '");
					message.W(ch);
					message.a("' present in vault name.");
					throw new MailException(202, message.T());
				}
			}
		}

		private void UpdateUrl() {
			TextBuffer3 text = new TextBuffer3();

			text.m("http");
			if (this.useSsl) {
				text.W('s');
			}
			text.a("://glacier.");
			if (region.H() == 0) {
				region.m("us-east-1");
			}
			text.a(region.T());
			text.a(".amazonaws.com");
			SetUrlPath(text.T());
		}

		/// <summary>
		/// 1 gives "true" and 2 gives "false"; any other value gives an empty string, which
		/// SetExtraHeaderIfNotEmpty leaves out of the query.
		/// </summary>
		private string GetCompletionFilterText() {
			if (jobCompletionFilter == 1) {
				return "true";
			} else if (jobCompletionFilter == 2) {
				return "false";
			} else {
				return "";
			}
		}

		private string GetInventoryFormatText() {
			if (inventoryFormat == 0) return "JSON";
			else if (inventoryFormat == 1) return "CSV";
			else return "";
		}

		/// <summary>
		/// Maps InProgress, Succeeded and Failed to 1, 2 and 3 and anything else to 0, the same
		/// numbering GetStatusFilterText uses.
		/// </summary>
		private int ParseStatusCode(string value) {
			if (((Defaults)this).B(value, "InProgress") == 0) return 1;
			else if (((Defaults)this).B(value, "Succeeded") == 0) return 2;
			else if (((Defaults)this).B(value, "Failed") == 0) return 3;
			else return 0;
		}

		private string GetStatusFilterText() {
			if (jobStatusFilter == 1) {
				return "InProgress";
			} else if (jobStatusFilter == 2) {
				return "Succeeded";
			} else if (jobStatusFilter == 3) {
				return "Failed";
			} else {
				return "";
			}
		}

		/// <summary>
		/// ArchiveRetrieval gives 0 and InventoryRetrieval gives 1; any other text also gives 0.
		/// </summary>
		private int ParseAction(string value) {
			if (((Defaults)this).B(value, "ArchiveRetrieval") == 0) return 0;
			else if (((Defaults)this).B(value, "InventoryRetrieval") == 0) return 1;
			else return 0;
		}

		/// <summary>
		/// Tests the event list text for each event name: archive only gives 1, inventory only
		/// gives 2, and both or neither give 0. FormatEvents writes 0 and any unknown value as both
		/// events.
		/// </summary>
		private int ParseEvents(string value) {
			TextBuffer3 text = new TextBuffer3();
			bool archiveCompleted = false;
			bool inventoryCompleted = false;

			text.m(value);
			text.J();
			archiveCompleted = text.Tn("archiveretrievalcompleted");
			inventoryCompleted = text.Tn("inventoryretrievalcompleted");
			if (archiveCompleted && !inventoryCompleted) return 1;
			else if (!archiveCompleted & inventoryCompleted) return 2;
			else if (archiveCompleted & inventoryCompleted) return 0;
			else return 0;
		}

		private string FormatEvents(int value) {
			switch (value) {
				case 1:
					return "[\"ArchiveRetrievalCompleted\"]";
				case 2:
					return "[\"InventoryRetrievalCompleted\"]";
				case 0:
					return "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
				default:
					return "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
			}
		}

		/// <summary>
		/// Length of an inclusive "start-end" byte range; for "0-1048575" it is 1048575 - 0 + 1 =
		/// 1048576.
		/// </summary>
		private long GetRangeLength(string range) {
			TextBuffer3 text = new TextBuffer3();

			text.m(range);
			int dash = text.Tr("-");
			if (dash > 0) {
				text.U(dash + 1);
			}
			long end = text.x();
			long start = GetRangeStart(range);
			return (end - start + 1L);
		}

		/// <summary>
		/// Start of a "start-end" range, taken from the text before the dash.
		/// </summary>
		private long GetRangeStart(string range) {
			TextBuffer3 text = new TextBuffer3();

			text.m(range);
			int dash = text.Tr("-");
			if (dash > 0) {
				text.L(0, dash);
			}
			return text.x();
		}

		/// <summary>
		/// Resets the signer and loads the current access key ID, secret key and the service name
		/// "glacier"; it runs before every signature, so credential changes apply to the next
		/// request.
		/// </summary>
		private void UpdateSigner() {
			signer.ResetState();
			signer.SetCredentials(ResetState3(), GetAccessKey(), "glacier");
		}

		/// <summary>
		/// True while the last list reply carried a marker, meaning calling the list method again
		/// fetches another page.
		/// </summary>
		public bool HasMoreJobs() {
			return jobMarker.H() > 0;
		}

		public bool HasMoreUploads() {
			return uploadMarker.H() > 0;
		}

		public bool HasMorePaged() {
			return partMarker.H() > 0;
		}

		public bool HasMoreVaults() {
			return vaultMarker.H() > 0;
		}

		/// <summary>
		/// Stores the reply marker, then parses each JobList element; array paths are 1-based,
		/// hence i + 1, and each job raises a list event.
		/// </summary>
		private void ParseJobList() {
			TextBuffer3 path = new TextBuffer3();

			ReadValue("/json/Marker", jobMarker);
			int count = GetArrayLength("/json/JobList");
			for (int i = 0; i < count; i++) {
				path.m("/json/JobList/");
				path.a("[");
				path.r(i + 1);
				path.a("]/");
				ParseJob(path.T(), false, true);
			}
		}

		/// <summary>
		/// Reads one job's fields under prefix into a FileRecord whose slots are reused for other
		/// meanings, for example ArchiveId into Title and JobId into Query. clear empties the list
		/// first, for a single describe; raiseEvent fires the list event with the fields in the
		/// event's own argument order.
		/// </summary>
		private void ParseJob(string prefix, bool clear, bool raiseEvent) {
			if (clear) jobs.Clear();
			FileRecord job = new FileRecord();
			TextBuffer3 action = new TextBuffer3();
			TextBuffer3 archiveIdText = new TextBuffer3();
			TextBuffer3 archiveSizeText = new TextBuffer3();
			TextBuffer3 archiveHash = new TextBuffer3();
			TextBuffer3 completed = new TextBuffer3();
			TextBuffer3 completionDate = new TextBuffer3();
			TextBuffer3 creationDate = new TextBuffer3();
			TextBuffer3 inventorySize = new TextBuffer3();
			TextBuffer3 description = new TextBuffer3();
			TextBuffer3 jobIdText = new TextBuffer3();
			TextBuffer3 byteRange = new TextBuffer3();
			TextBuffer3 hash = new TextBuffer3();
			TextBuffer3 topic = new TextBuffer3();
			TextBuffer3 statusCode = new TextBuffer3();
			TextBuffer3 statusMessage = new TextBuffer3();
			TextBuffer3 vaultArn = new TextBuffer3();

			ReadField(prefix, "Action", action);
			ReadField(prefix, "ArchiveId", archiveIdText);
			ReadField(prefix, "ArchiveSizeInBytes", archiveSizeText);
			ReadField(prefix, "ArchiveSHA256TreeHash", archiveHash);
			ReadField(prefix, "Completed", completed);
			ReadField(prefix, "CompletionDate", completionDate);
			ReadField(prefix, "CreationDate", creationDate);
			ReadField(prefix, "InventorySizeInBytes", inventorySize);
			ReadField(prefix, "JobDescription", description);
			ReadField(prefix, "JobId", jobIdText);
			ReadField(prefix, "RetrievalByteRange", byteRange);
			ReadField(prefix, "SHA256TreeHash", hash);
			ReadField(prefix, "SNSTopic", topic);
			ReadField(prefix, "StatusCode", statusCode);
			ReadField(prefix, "StatusMessage", statusMessage);
			ReadField(prefix, "VaultARN", vaultArn);
			job.SetIndex(ParseAction(action.T()));
			job.SetTitle(archiveIdText.T());
			job.SetModifiedTicks(archiveSizeText.x());
			job.SetDescription(archiveHash.T());
			job.SetArchived(completed.Z("true"));
			job.SetLocation(completionDate.T());
			job.SetHost(creationDate.T());
			job.SetSizeBytes(inventorySize.x());
			job.SetPath(description.T());
			job.SetQuery(jobIdText.T());
			job.SetScheme(hash.T());
			job.SetFragment(topic.T());
			job.SetRank(ParseStatusCode(statusCode.T()));
			job.SetAuthority(statusMessage.T());
			job.SetUserInfo(vaultArn.T());
			jobs.Add(job);
			if (raiseEvent) RaiseJobListEvent(job.GetIndex(), job.GetTitle(), job.GetModifiedTicks(), job.GetDescription(), job.IsArchived(), job.GetLocation(), job.GetHost(), job.GetPath(), job.GetQuery(), job.GetFragment(), job.GetScheme(), job.GetRank(), job.GetAuthority(), job.GetUserInfo(), job.GetSizeBytes());
		}

		/// <summary>
		/// Reads each element of the array at prefix and joins them as "[a,b]"; output holds each
		/// element in turn and then receives the joined text.
		/// </summary>
		private void ReadArray(string prefix, TextBuffer3 output) {
			StringList items = new StringList();
			TextBuffer3 path = new TextBuffer3();
			int count = GetArrayLength(prefix);
			for (int i = 1; i <= count; i++) {
				path.m(prefix);
				path.W('[');
				path.r(i);
				path.W(']');
				path.W('/');
				ReadValue(path.T(), output);
				items.AddText(output.T());
			}

			TextBuffer3 joined = new TextBuffer3();
			JoinValues(items, ",", joined);
			output.m("[");
			output.a(joined.T());
			output.a("]");
		}

		/// <summary>
		/// Parses each UploadsList element into an AuthToken whose slots hold the description,
		/// date, upload ID and vault ARN, and raises one event per upload.
		/// </summary>
		private void ParseUploadList() {
			TextBuffer3 description = new TextBuffer3();
			TextBuffer3 creationDate = new TextBuffer3();
			TextBuffer3 upload = new TextBuffer3();
			TextBuffer3 partSize = new TextBuffer3();
			TextBuffer3 vaultArn = new TextBuffer3();
			TextBuffer3 path = new TextBuffer3();

			ReadValue("/json/Marker", uploadMarker);
			int count = GetArrayLength("/json/UploadsList");
			for (int i = 0; i < count; i++) {
				AuthToken item = new AuthToken();

				path.m("/json/UploadsList/");
				path.a("[");
				path.r(i + 1);
				path.a("]/");
				ReadField(path.T(), "ArchiveDescription", description);
				ReadField(path.T(), "CreationDate", creationDate);
				ReadField(path.T(), "MultipartUploadId", upload);
				ReadField(path.T(), "PartSizeInBytes", partSize);
				ReadField(path.T(), "VaultARN", vaultArn);
				item.SetAccessToken(description.T());
				item.SetRefreshToken(creationDate.T());
				item.SetScope(upload.T());
				item.SetTokenType(vaultArn.T());
				// Bytes to MiB, for example 4194304 / 1024 / 1024 = 4, stored in the ExpiresIn
				// slot.
				item.SetExpiresIn((int)(partSize.x() / 1024L / 1024L));
				multipartUploads.Add(item);
				RaiseMultipartUploadListEvent(item.GetAccessToken(), item.GetRefreshToken(), item.GetScope(), item.GetTokenType(), item.GetExpiresIn());
			}
		}

		/// <summary>
		/// Reads the topic and the Events array; ParseEvents turns the array text into the numeric
		/// selector.
		/// </summary>
		private void ParseNotificationConfig() {
			TextBuffer3 eventList = new TextBuffer3();
			TextBuffer3 topic = new TextBuffer3();

			ReadValue("/json/SNSTopic", topic);
			ReadArray("/json/Events", eventList);
			notificationConfig.SetMessage(topic.T());
			notificationConfig.SetCode(ParseEvents(eventList.T()));
		}

		/// <summary>
		/// Fields for the whole upload are read once and copied into every part; each part's
		/// RangeInBytes supplies its offset and length.
		/// </summary>
		private void ParsePartList() {
			TextBuffer3 description = new TextBuffer3();
			TextBuffer3 creationDate = new TextBuffer3();
			TextBuffer3 upload = new TextBuffer3();
			TextBuffer3 partSize = new TextBuffer3();
			TextBuffer3 range = new TextBuffer3();
			TextBuffer3 hash = new TextBuffer3();
			TextBuffer3 vaultArn = new TextBuffer3();
			TextBuffer3 path = new TextBuffer3();

			ReadValue("/json/ArchiveDescription", description);
			ReadValue("/json/CreationDate", creationDate);
			ReadValue("/json/MultipartUploadId", upload);
			ReadValue("/json/Marker", partMarker);
			ReadValue("/json/PartSizeInBytes", partSize);
			ReadValue("/json/VaultARN", vaultArn);
			// Overwrites the configured part size with the reported byte size divided by 1048576,
			// for example 8388608 gives 8.
			partSizeMb = partSize.a() / 1024 / 1024;
			int count = GetArrayLength("/json/Parts");
			for (int i = 0; i < count; i++) {
				WideRecord part = new WideRecord();

				path.m("/json/Parts/");
				path.a("[");
				path.r(i + 1);
				path.a("]/");
				ReadField(path.T(), "RangeInBytes", range);
				ReadField(path.T(), "SHA256TreeHash", hash);
				part.SetFirst(description.T());
				part.SetSecond(creationDate.T());
				part.SetThird(upload.T());
				part.SetLength(GetRangeLength(range.T()));
				part.SetOffset(GetRangeStart(range.T()));
				part.SetFifth(vaultArn.T());
				part.SetFourth(hash.T());
				parts.Add(part);
				this.RaisePartListEvent(part.GetFirst(), part.GetSecond(), part.GetThird(), part.GetOffset(), part.GetLength(), part.GetFourth(), part.GetFifth());
			}
		}

		/// <summary>
		/// Stores the vault marker, then parses each VaultList element with a 1-based index.
		/// </summary>
		private void ParseVaultList() {
			TextBuffer3 path = new TextBuffer3();
			ReadValue("/json/Marker", vaultMarker);
			int count = GetArrayLength("/json/VaultList");
			for (int i = 0; i < count; i++) {
				path.m("/json/VaultList/");
				path.a("[");
				path.r(i + 1);
				path.a("]/");
				ParseVault(path.T(), false, true);
			}
		}

		/// <summary>
		/// Reads one vault into a CompactRecord: ARN and name in the first two slots, dates in the
		/// third and fourth, archive count as Index and size as Stamp.
		/// </summary>
		private void ParseVault(string prefix, bool clear, bool raiseEvent) {
			if (clear) vaults.Clear();
			CompactRecord vault = new CompactRecord();
			TextBuffer3 creationDate = new TextBuffer3();
			TextBuffer3 inventoryDate = new TextBuffer3();
			TextBuffer3 archiveCount = new TextBuffer3();
			TextBuffer3 sizeText = new TextBuffer3();
			TextBuffer3 vaultArn = new TextBuffer3();
			TextBuffer3 name = new TextBuffer3();

			ReadField(prefix, "CreationDate", creationDate);
			ReadField(prefix, "LastInventoryDate", inventoryDate);
			ReadField(prefix, "NumberOfArchives", archiveCount);
			ReadField(prefix, "SizeInBytes", sizeText);
			ReadField(prefix, "VaultARN", vaultArn);
			ReadField(prefix, "VaultName", name);
			vault.SetThird(creationDate.T());
			vault.SetFourth(inventoryDate.T());
			vault.SetIndex(archiveCount.a());
			vault.SetStamp(sizeText.x());
			vault.SetFirst(vaultArn.T());
			vault.SetSecond(name.T());
			vaults.Add(vault);
			if (raiseEvent) RaiseVaultListEvent(vault.GetThird(), vault.GetFourth(), vault.GetFirst(), vault.GetSecond(), vault.GetIndex(), vault.GetStamp());
		}

		/// <summary>
		/// Appends all bytes from a source into body. An explicit path opens a file stream;
		/// otherwise UploadStream is used, or the local file when there is no stream and
		/// LocalFileState.r() is positive. Always returns 0.
		/// </summary>
		private async Task<int> ReadSourceAsync(TextBuffer3 body, string path) {
			BodyStream stream = UploadStream;
			bool ownsStream = false;

			try {
				if (((Defaults)this).o(path) > 0) {
					stream = new FileReadStream(path);
					ownsStream = true;
				} else if (stream == null && LocalFileState.r() > 0) {
					stream = new FileReadStream(((TransferEngine)this).GetLocalFileName());
					ownsStream = true;
				}
				// Reads in 64 KiB blocks until the stream returns 0 bytes.
				byte[] buffer = new byte[65536];
				int read = 0;
				while ((read = await stream.CA(buffer)) > 0) {
					body.J(buffer, read);
				}
				buffer = null;
			} catch (Exception) {
				throw new MailException(2801, "Error encrypting object.");
			} finally {
				// Only streams opened here are closed; UploadStream is left open, and errors while
				// closing are ignored.
				if (ownsStream && stream != null) {
					try {
						stream.qv();
					} catch (Exception) {
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Clears RequestHeaders, then adds the API version header and the headers for the current
		/// operation. BuildBodyAsync adds tree-hash and content headers afterwards, so it must run
		/// after this method or those headers would be wiped.
		/// </summary>
		private void BuildHeaders() {
			TextBuffer3 value = new TextBuffer3();

			RequestHeaders.Clear();
			this.SetRequestHeader("x-amz-glacier-version", "2012-06-01");
			if (operation == 8) {
				this.SetRequestHeader("x-amz-archive-description", archiveDescription.T());
			} else if (operation == 12) {
				if (outputByteRange.H() > 0) {
					value.m("bytes=");
					value.a(outputByteRange.T());
					SetRequestHeader("Range", value.T());
				}
			} else if (operation == 14) {
				// The long cast comes before the multiply, so large MiB values cannot overflow
				// int.
				value.n((long)partSizeMb * 1024 * 1024);
				SetRequestHeader("x-amz-archive-description", archiveDescription.T());
				SetRequestHeader("x-amz-part-size", value.T());
			} else if (operation == 19) {
				SetRequestHeader("Content-Type", "application/octet-stream");
			} else if (operation == 15) {
				TextBuffer3 hash = new TextBuffer3();

				// Size and tree hash come from the archiveSize and partHashes that
				// CollectPartHashes or the part uploads left.
				value.n(archiveSize);
				ComputeArchiveTreeHash(hash);
				SetRequestHeader("x-amz-sha256-tree-hash", hash.T());
				SetRequestHeader("x-amz-archive-size", value.T());
			}

			// Each line with a colon starts a new header; a line without one is appended to the
			// previous header after a space, and such lines are dropped when no header has started
			// yet.
			ValueSplitter lines = new ValueSplitter();
			ErrorDetail2 header = null;
			lines.I(otherHeaders.T(), "\r\n");
			lines.a(true);
			while (lines.P()) {
				value.m(lines.T());
				int colon = value.TE(':');
				if (colon >= 0) {
					header = new ErrorDetail2();
					header.T(value.T(), colon);
					value.TW(colon + 1);
					value.r();
					header.V(value.T());
					RequestHeaders.Add(header);
				} else if (header != null) {
					value.r();
					header.D(" ");
					header.D(value.T());
				}
			}
		}

		/// <summary>
		/// Chooses the HTTP verb for each operation code; unknown codes use GET.
		/// </summary>
		private void GetHttpMethod(TextBuffer3 method) {
			switch (operation) {
				case 1:
					method.m("PUT"); break;
				case 2:
					method.m("DELETE"); break;
				case 3:
					method.m("GET"); break;
				case 4:
					method.m("GET"); break;
				case 5:
					method.m("PUT"); break;
				case 6:
					method.m("GET"); break;
				case 7:
					method.m("DELETE"); break;
				case 8:
					method.m("POST"); break;
				case 9:
					method.m("DELETE"); break;
				case 10:
					method.m("POST"); break;
				case 11:
					method.m("GET"); break;
				case 12:
					method.m("GET"); break;
				case 13:
					method.m("GET"); break;
				case 14:
					method.m("POST"); break;
				case 15:
					method.m("POST"); break;
				case 16:
					method.m("DELETE"); break;
				case 17:
					method.m("GET"); break;
				case 18:
					method.m("GET"); break;
				case 19:
					method.m("PUT"); break;
				default:
					method.m("GET"); break;
			}
		}

		/// <summary>
		/// Flattens RequestHeaders into "Name: value\r\n" text handed to cD; it runs after signing,
		/// so headers added during signing are included.
		/// </summary>
		private void ApplyHeaders() {
			TextBuffer3 text = new TextBuffer3();
			ErrorBase header = null;
			for (int i = 0; i < RequestHeaders.Count; i++) {
				header = (ErrorBase)RequestHeaders[i];
				text.a(header.P());
				text.a(": ");
				text.a(header.r());
				text.a("\r\n");
			}
			cD(text.T());
		}

		/// <summary>
		/// Builds the request body: JSON for job initiation and notification settings, and the raw
		/// data for archive and part uploads. The body is hashed into payloadHash for signing even
		/// when empty, and x-amz-content-sha256 is sent only for archive and part uploads.
		/// </summary>
		private async Task BuildBodyAsync() {
			TextBuffer3 body = new TextBuffer3();
			TextBuffer3 hash = new TextBuffer3();
			TextBuffer3 work = new TextBuffer3();

			switch (operation) {
				case 10:
					if (jobType == 0) {
						body.a("{\r\n");
						body.a("\"Type\":\"archive-retrieval\",\r\n");
						body.a("\"ArchiveId\":\"");
						body.a(archiveId.T());
						body.a("\",\r\n\"Description\":\"");
						body.a(jobDescription.T());
						body.a("\",\r\n");
						if (retrievalByteRange.H() > 0) {
							body.a("\"RetrievalByteRange\":\"");
							body.a(retrievalByteRange.T());
							body.a("\",\r\n");
						}
						body.a("\"SNSTopic\":\"");
						body.a(snsTopic.T());
						body.a("\"\r\n}");
					} else if (jobType == 1) {
						body.a("{\r\n");
						body.a("\"Type\":\"inventory-retrieval\",\r\n");
						body.a("\"Description\":\"");
						body.a(jobDescription.T());
						body.a("\",\r\n\"Format\":\"");
						body.a(GetInventoryFormatText());
						body.a("\",\r\n\"SNSTopic\":\"");
						body.a(snsTopic.T());
						body.a("\"\r\n}");
					}
					break;
				case 19: {
					await PrepareBodyAsync(body);
					long partSize = (long)partSizeMb * 1024 * 1024;
					long start = partNumber * partSize;
					long end = body.H() + start - 1L;
					archiveSize = archiveSize + body.H();
					ComputeTreeHash(body, work, false);
					partHashes.AddPrefix(work.T(), work.H());
					RequestSigner.EncodeToAscii(work, hash);
					SetRequestHeader("x-amz-sha256-tree-hash", hash.T());
					work.m("bytes ");
					work.n(start);
					work.a("-");
					work.n(end);
					work.a("/*");
					SetRequestHeader("Content-Range", work.T());
					break;
				}
				case 5:
					body.a("{\r\n");
					body.a("\"SNSTopic\":\"");
					body.a(notificationConfig.GetMessage());
					body.a("\",\r\n\"Events\":");
					body.a(FormatEvents(notificationConfig.GetCode()));
					body.a("\r\n}");
					break;
				case 8:
					await PrepareBodyAsync(body);
					ComputeTreeHash(body, hash, true);
					SetRequestHeader("x-amz-sha256-tree-hash", hash.T());
					break;
			}

			BZ(StringUtil.Pd(body.T()));
			RequestSigner.Sha256HexDigest(body, payloadHash);
			if (operation == 8 || operation == 19) {
				SetRequestHeader("x-amz-content-sha256", payloadHash.T());
			}
		}

		/// <summary>
		/// Starts from the base URL, moves any query string it has into ExtraHeaders, appends the
		/// path for the operation with placeholders, and adds paging and filter parameters.
		/// Placeholders are then replaced with encoded values, and the parameters are appended with
		/// "?" first and "&amp;" after. For example, listing jobs with completion filter 1 and
		/// limit 50 ends in "/jobs?completed=true&amp;limit=50".
		/// </summary>
		private void BuildUrl(TextBuffer3 target) {
			ExtraHeaders.Clear();
			target.m(GetRecordFileName());
			int query = target.TE('?');
			if (query > -1) {
				StringList pairs = new StringList();
				SplitInto(target.Th(query + 1), "&", pairs);
				target.L(0, query);
				TextBuffer3 name = new TextBuffer3();
				TextBuffer3 value = new TextBuffer3();
				for (int i = 0; i < pairs.GetCount(); i++) {
					name.m(pairs.GetString(i));
					int separator = name.TE('=');
					// A pair with nothing after "=", or with no "=", gets an empty value.
					if (separator > 0 && separator < name.H() - 1) {
						value.m(name.Th(separator + 1));
					} else {
						value.L();
					}
					name.L(0, separator);
					SetExtraHeader(name.T(), value.T());
				}
			}

			switch (operation) {
				case 1:
				case 2:
				case 3:
					target.a("/-/vaults/[VAULTNAME]");
					break;
				case 4:
					target.a("/-/vaults");
					SetExtraHeaderIfNotEmpty("marker", vaultMarker.T());
					if (maxVaultResults > 0 && maxVaultResults < 1000) SetExtraHeaderInt("limit", maxVaultResults);
					break;
				case 5:
				case 6:
				case 7:
					target.a("/-/vaults/[VAULTNAME]/notification-configuration");
					break;
				case 8:
					target.a("/-/vaults/[VAULTNAME]/archives");
					break;
				case 9:
					target.a("/-/vaults/[VAULTNAME]/archives/[ARCHIVEID]");
					break;
				case 10:
					target.a("/-/vaults/[VAULTNAME]/jobs");
					break;
				case 13:
					target.a("/-/vaults/[VAULTNAME]/jobs");
					SetExtraHeaderIfNotEmpty("completed", GetCompletionFilterText());
					SetExtraHeaderIfNotEmpty("marker", jobMarker.T());
					SetExtraHeaderIfNotEmpty("statuscode", GetStatusFilterText());
					if (maxJobResults > 0 && maxJobResults < 1000) SetExtraHeaderInt("limit", maxJobResults);
					break;
				case 11:
					target.a("/-/vaults/[VAULTNAME]/jobs/[JOBID]");
					break;
				case 12:
					target.a("/-/vaults/[VAULTNAME]/jobs/[JOBID]/output");
					break;
				case 14:
					target.a("/-/vaults/[VAULTNAME]/multipart-uploads");
					break;
				case 18:
					target.a("/-/vaults/[VAULTNAME]/multipart-uploads");
					SetExtraHeaderIfNotEmpty("marker", uploadMarker.T());
					if (maxUploadResults > 0 && maxUploadResults < 1000) SetExtraHeaderInt("limit", maxUploadResults);
					break;
				case 15:
				case 16:
				case 19:
					target.a("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
					break;
				case 17:
					target.a("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
					SetExtraHeaderIfNotEmpty("marker", partMarker.T());
					if (maxPartResults > 0 && maxPartResults < 1000) SetExtraHeaderInt("limit", maxPartResults);
					break;
			}

			target.k("[VAULTNAME]", UrlEncodePath(vaultName.T()));
			target.k("[ARCHIVEID]", UrlEncodePath(archiveId.T()));
			target.k("[JOBID]", UrlEncodePath(this.jobId.T()));
			target.k("[MULUPLOADID]", UrlEncodePath(uploadId.T()));
			for (int i = 0; i < ExtraHeaders.Count; i++) {
				ErrorBase pair = (ErrorBase)ExtraHeaders[i];
				target.W(i > 0 ? '&' : '?');
				target.TF(pair.P());
				target.W('=');
				target.TF(pair.r());
			}
		}

		/// <summary>
		/// Picks the body source in this order: pending data, encrypted through a temp file that is
		/// read back and deleted; UploadStream; the local file, with error 611 when it cannot be
		/// opened; otherwise the bytes in archiveData. The whole body is held in memory.
		/// </summary>
		private async Task PrepareBodyAsync(TextBuffer3 body) {
			TextBuffer3 tempPath = new TextBuffer3();
			if (HasPendingData2()) {
				ReadTempPath(tempPath);
				await EncryptFileAsync(tempPath.T(), true, archiveData, UploadStream);
				await ReadSourceAsync(body, tempPath.T());
				DeleteLocalFile(tempPath.T());
			} else if (UploadStream != null) {
				await ReadSourceAsync(body, "");
			} else if (LocalFileState.r() > 0) {
				if (!new FileInfoHelper(((TransferEngine)this).GetLocalFileName()).e()) {
					throw new MailException(611, "Cannot open file \"" + ((TransferEngine)this).GetLocalFileName() + "\" for reading.");
				}
				await ReadSourceAsync(body, "");
			} else {
				body.Q(archiveData.GetBytes());
			}
			// Starts progress reporting with the total body length.
			BeginProgressOnce((long)body.H());
		}

		/// <summary>
		/// Clears the results the operation will replace. Paged lists are kept only when
		/// AccumulatePages is set and a marker is present, so fetching the next page appends to the
		/// earlier ones.
		/// </summary>
		private void ClearResults() {
			switch (operation) {
				case 1:
					locationUri.L();
					break;
				case 4:
					if (!AccumulatePages || vaultMarker.H() == 0) {
						vaults.Clear();
					}
					break;
				case 3:
					vaults.Clear();
					break;
				case 6:
				case 7:
					notificationConfig.Reset();
					break;
				case 8:
					locationUri.L();
					archiveId.L();
					break;
				case 10:
					locationUri.L();
					this.jobId.L();
					break;
				case 11:
					jobs.Clear();
					break;
				case 13:
					if (!AccumulatePages || jobMarker.H() == 0) {
						jobs.Clear();
					}
					break;
				case 14:
					locationUri.L();
					uploadId.L();
					parts.Clear();
					break;
				case 17:
					if (!AccumulatePages || partMarker.H() == 0) {
						parts.Clear();
					}
					break;
				case 18:
					if (!AccumulatePages || uploadMarker.H() == 0) {
						multipartUploads.Clear();
					}
					break;
				case 15:
					locationUri.L();
					archiveId.L();
					break;
			}
			// Cleared on every request so a failed call does not show the previous request ID.
			requestId.L();
		}

		private void ReadResponseText(TextBuffer3 text) {
			text.Q(IsAutomatic());
		}

		/// <summary>
		/// Takes the text between "glacier." (8 characters, hence + 8) and ".amazonaws.com" as the
		/// signing region. For a URL whose host is glacier.eu-west-1.amazonaws.com this gives
		/// eu-west-1; if the extraction throws, the current region or us-east-1 is used.
		/// </summary>
		private void ExtractRegion(string target, TextBuffer3 output) {
			try {
				output.m(target);
				output.J();
				output.L(output.Tr("glacier.") + 8, output.Tr(".amazonaws.com"));
			} catch (Exception) {
				output.m(region.H() > 0 ? region.T() : "us-east-1");
			}
		}

		/// <summary>
		/// The region comes from the target URL rather than the region field, so a custom URL's
		/// host decides the signing region; the signed result is passed to bE.
		/// </summary>
		private void AuthorizeRequest(string method, string target) {
			TextBuffer3 regionName = new TextBuffer3();
			TextBuffer3 authorization = new TextBuffer3();

			ExtractRegion(target, regionName);
			UpdateSigner();
			signer.SignRequest(false, method, regionName.T(), target, ExtraHeaders, RequestHeaders, payloadHash.T(), authorization);
			bE(authorization.T());
		}

		/// <summary>
		/// The order matters: results are cleared before BuildUrl reads the markers, headers are
		/// built before the body adds to them, and signing needs both the body hash and the
		/// headers. EndProgress runs even when sending throws, and replies are parsed only after a
		/// successful send.
		/// </summary>
		private async Task ExecuteOperationAsync() {
			TextBuffer3 contentType = new TextBuffer3();
			TextBuffer3 target = new TextBuffer3();
			TextBuffer3 method = new TextBuffer3();

			ClearResults();
			BuildUrl(target);
			BuildHeaders();
			await BuildBodyAsync();
			try {
				GetHttpMethod(method);
				AuthorizeRequest(method.T(), target.T());
				ApplyHeaders();
				await DispatchAsync(method, target.T());
			} finally {
				EndProgress();
			}

			requestId.m(GetHeaderValue("x-amzn-RequestId"));
			switch (operation) {
				case 1:
					locationUri.m(GetHeaderValue("Location"));
					break;
				case 2:
					break;
				case 3:
					ParseVault("/json/", true, false);
					break;
				case 4:
					ParseVaultList();
					break;
				case 5:
					break;
				case 6:
					ParseNotificationConfig();
					break;
				case 7:
					break;
				case 8:
					locationUri.m(GetHeaderValue("Location"));
					archiveId.m(GetHeaderValue("x-amz-archive-id"));
					break;
				case 9:
					break;
				case 10:
					locationUri.m(GetHeaderValue("Location"));
					this.jobId.m(GetHeaderValue("x-amz-job-id"));
					break;
				case 11:
					ParseJob("/json/", true, false);
					break;
				case 12:
					contentType.m(GetHeaderValue("Content-Type"));
					// Binary output is read into archiveData only when HasPendingData2 is false;
					// other content types are read as text into jobOutputText.
					if (contentType.Tn("application/octet-stream")) {
						if (!HasPendingData2()) {
							ReadBodyInto(archiveData);
							jobOutputText.L();
							treeHash.m(GetHeaderValue("x-amz-sha256-tree-hash"));
						}
					} else {
						ReadResponseText(jobOutputText);
						archiveData.Clear();
					}
					break;
				case 13:
					ParseJobList();
					break;
				case 14:
					locationUri.m(GetHeaderValue("Location"));
					uploadId.m(GetHeaderValue("x-amz-multipart-upload-id"));
					break;
				case 15:
					locationUri.m(GetHeaderValue("Location"));
					archiveId.m(GetHeaderValue("x-amz-archive-id"));
					break;
				case 16:
					break;
				case 17:
					ParsePartList();
					break;
				case 18:
					ParseUploadList();
					break;
				case 19:
					treeHash.m(GetHeaderValue("x-amz-sha256-tree-hash"));
					break;
			}
		}

		/// <summary>
		/// Resets both parsers, then sends the request through the base-class call for its verb.
		/// </summary>
		private async Task DispatchAsync(TextBuffer3 method, string target) {
			isJsonResponse = false;
			jsonParser.r();
			jsonParser.a(true);
			xmlParser.KK();
			xmlParser.Pv(true);

			int t = 0;
			MailException failure = null;
			try {
				if (method.o("GET")) {
					await V(target);
				} else if (method.o("POST")) {
					await G(target);
				} else if (method.o("PUT")) {
					await ((HttpClientSession)this).SetUploadMarker(target);
				} else if (method.o("DELETE")) {
					await SetDebugName(target);
				} else if (method.o("HEAD")) {
					await ((HttpClientSession)this).o(target);
				}
			} catch (MailException qq) {
				failure = qq;
				t = 1;
			}
			// On a MailException, builds a "code:message" text from a JSON or XML error body and
			// throws it as error 600.
			if (t == 1) {
				TextBuffer3 body = new TextBuffer3();
				TextBuffer3 message = new TextBuffer3();

				body.Q(IsAutomatic());
				if (body.H() > 0) {
					isJsonResponse = IsJsonResponse();
					if (isJsonResponse) {
						await jsonParser.pC(body.T());
						TextBuffer3 v = new TextBuffer3();
						ReadValue("/json/code", v);
						if (v.H() > 0) {
							message.m(v.T());
							message.W(':');
						}
						v.L();
						ReadValue("/json/message", v);
						message.a(v.T());
						v = null;
					} else if (IsXmlResponse()) {
						await xmlParser.Pn(body.T());
						if (xmlParser.PX("/Code")) {
							xmlParser.PB("/Code");
							message.m(xmlParser.Kl());
							message.W(':');
						}
						if (xmlParser.PX("/Message")) {
							xmlParser.PB("/Message");
							message.a(xmlParser.Kl());
						}
					}
				}
				// With no readable error text, the original exception is thrown again.
				if (message.H() == 0) throw failure;
				throw new MailException(600, message.T());
			} else {
				isJsonResponse = IsJsonResponse();
				if (isJsonResponse) {
					await jsonParser.pC(StringUtil.Pe(IsAutomatic()));
				} else if (IsXmlResponse()) {
					await xmlParser.Pn(StringUtil.Pe(IsAutomatic()));
				}
			}
		}

		/// <summary>
		/// True when the Content-Type passes Tn for "/json", for example application/json.
		/// </summary>
		private bool IsJsonResponse() {
			TextBuffer3 contentType = new TextBuffer3();
			contentType.m(this.GetHeaderValue("Content-Type"));
			return contentType.Tn("/json");
		}

		private bool IsXmlResponse() {
			TextBuffer3 contentType = new TextBuffer3();
			contentType.m(this.GetHeaderValue("Content-Type"));
			return contentType.Tn("/xml");
		}

		/// <summary>
		/// Joins prefix and field name into one path, for example "/json/" + "JobId".
		/// </summary>
		private void ReadField(string prefix, string name, TextBuffer3 output) {
			TextBuffer3 path = new TextBuffer3();
			path.a(prefix);
			path.a(name);
			ReadValue(path.T(), output);
		}

		/// <summary>
		/// Reads the value at path from whichever parser matches the last reply's Content-Type:
		/// JSON through pE and pg, XML through PX and PB.
		/// </summary>
		private void ReadValue(string path, TextBuffer3 output) {
			output.L();
			if (isJsonResponse) {
				if (jsonParser.pE(path)) {
					jsonParser.pg(path);
					output.m(jsonParser.pM());
					if (output.o("null")) {
						output.L();
					}
					output.Tm('"');
				}
			} else if (xmlParser.PX(path)) {
				xmlParser.PB(path);
				output.m(xmlParser.Kl());
			}
		}

		/// <summary>
		/// Counts the elements at path with the parser chosen by the last reply's Content-Type; the
		/// callers' loops then build 1-based index paths.
		/// </summary>
		private int GetArrayLength(string path) {
			if (isJsonResponse) {
				jsonParser.pg(path);
				return jsonParser.pD();
			} else {
				xmlParser.PB(path);
				return xmlParser.KM();
			}
		}

		protected internal override async Task SendRequest(string path, int number, byte[] data, int offset, bool isLast) {
		}

		protected internal override async Task HandleError(TextBuffer3 text) {
		}

		protected internal override async Task HandleSuccess(TextBuffer3 buffer) {
		}

		/// <summary>
		/// Forwards to the event sink when one was found in the constructor; the other Raise
		/// methods follow the same rule.
		/// </summary>
		public void RaiseJobListEvent(int action, string archiveId, long archiveSize, string archiveHash, bool completed, string completionDate, string creationDate, string description, string jobId, string snsTopic, string hash, int status, string statusMessage, string vaultArn, long inventorySize) {
			if (events != null) {
				events.FireJobList(action, archiveId, archiveSize, archiveHash, completed, completionDate, creationDate, description, jobId, snsTopic, hash, status, statusMessage, vaultArn, inventorySize);
			}
		}

		public void RaisePartListEvent(string description, string creationDate, string uploadId, long offset, long length, string hash, string vaultArn) {
			if (events != null) {
				events.FirePartList(description, creationDate, uploadId, offset, length, hash, vaultArn);
			}
		}

		public void RaiseVaultListEvent(string creationDate, string lastInventoryDate, string vaultArn, string vaultName, int archiveCount, long size) {
			if (events != null) {
				events.FireVaultList(creationDate, lastInventoryDate, vaultArn, vaultName, archiveCount, size);
			}
		}

		public void RaiseMultipartUploadListEvent(string description, string creationDate, string uploadId, string vaultArn, int partSize) {
			if (events != null) {
				events.FireMultipartUploadList(description, creationDate, uploadId, vaultArn, partSize);
			}
		}
	}
}
