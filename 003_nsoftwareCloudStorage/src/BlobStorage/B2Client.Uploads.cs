/*
 * Reads Backblaze B2 file and part metadata out of JSON responses, fetches upload URLs, and
 * uploads files either in one request or as numbered parts of a multipart upload. Large uploads
 * share state across calls: dem holds the value returned by StartMultipartUpload, deo the next
 * part number, den and del the part upload URL and token, and StartByte the bytes sent.
 * b2_get_upload_url must fill den and del before UploadPart uses them. OnFragmentAsync sends each
 * part and retries once after error 702.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents
	{
		/// <summary>
		/// Each field is copied only when its path exists under filePath, and several string fields
		/// are also skipped while GetUseCustomEventQueue is true. The value reads take no path
		/// argument, so each one must follow its own ExistsPathAsync check.
		/// </summary>
		private async Task ReadFileInfo(string filePath, FileEntry fileInfo)
		{
			if (await ExistsPathAsync(filePath, "/bucketId")) {
				fileInfo.SetBucketId(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/contentType") && !((ElementAccessor)this).GetUseCustomEventQueue()) {
				fileInfo.SetContentType(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/uploadTimestamp")) {
				fileInfo.SetUploadTimestamp(GetEcdheCurves());
			}
			if (await ExistsPathAsync(filePath, "/fileId") && !((ElementAccessor)this).GetUseCustomEventQueue()) {
				fileInfo.SetFileId(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/action")) {
				fileInfo.SetAction(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/contentMd5") && !((ElementAccessor)this).GetUseCustomEventQueue()) {
				fileInfo.SetContentMd5(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/fileInfo/src_last_modified_millis") && !((ElementAccessor)this).GetUseCustomEventQueue()) {
				fileInfo.SetLastModified(GetEcdheCurves());
			}
			if (await ExistsPathAsync(filePath, "/fileName")) {
				fileInfo.SetFileName(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/contentSha1") && !((ElementAccessor)this).GetUseCustomEventQueue() && Defaults.c("none", ((ElementAccessor)this).FinishAsync()) != 0) {
				fileInfo.SetContentSha1(((ElementAccessor)this).FinishAsync());
			}
			if (await ExistsPathAsync(filePath, "/contentLength")) {
				fileInfo.SetContentLength(GetEcdheCurves());
			}
		}

		/// <summary>
		/// Builds one PartEntry per index from 1 to partCount and appends them in that order, so a
		/// count of zero or less adds nothing. FirePartList is raised for each part only when
		/// emitParts is true.
		/// </summary>
		private async Task ReadParts(ObjectList parts, bool emitParts)
		{
		 TextBuffer3 json = new TextBuffer3();
		 int partCount;

			SetPath("/json/parts");
			partCount = GetTimeout();
			for (int partIndex = 1; partIndex <= partCount; partIndex++) {
				// The base path is set again on each pass before the index is appended.
				SetPath("/json/parts");
				AppendIndex("/json/parts", partIndex);
				json.m(TryReceive());
				PartEntry currentPart = new PartEntry();
				if (await ExistsPathAsync(json.T(), "/uploadTimestamp")) {
					currentPart.SetUploadTimestamp(GetEcdheCurves());
				}
				if (await ExistsPathAsync(json.T(), "/contentMd5") && !((ElementAccessor)this).GetUseCustomEventQueue()) {
					currentPart.SetContentMd5(((ElementAccessor)this).FinishAsync());
				}
				if (await ExistsPathAsync(json.T(), "/partNumber")) {
					currentPart.SetPartNumber(((ElementAccessor)this).ConnectAsync());
				}
				if (await ExistsPathAsync(json.T(), "/contentSha1")) {
					currentPart.SetContentSha1(((ElementAccessor)this).FinishAsync());
				}
				if (await ExistsPathAsync(json.T(), "/contentLength")) {
					currentPart.SetContentLength(GetEcdheCurves());
				}
				parts.Add(currentPart);
				if (emitParts) {
					FirePartList(currentPart.GetPartNumber(), currentPart.GetContentMd5(), currentPart.GetContentLength(), currentPart.GetUploadTimestamp(), currentPart.GetContentSha1());
				}
			}
		}

		/// <summary>
		/// With isPart true, the endpoint is the part URL call and bucketId is sent as fileId;
		/// callers pass dem there. Both results are written into the caller's buffers.
		/// </summary>
		private async Task b2_get_upload_url(string bucketId, bool isPart, TextBuffer3 uploadUrl, TextBuffer3 uploadAuthorizationToken)
		{
			BuildApiUrl(isPart ? "b2_get_upload_part_url" : "b2_get_upload_url", uploadUrl);
			SetExtraHeader(isPart ? "fileId" : "bucketId", bucketId);
			await SendHeaderAsync(uploadUrl.T(), 1, "");
			SetPath("/json/uploadUrl");
			uploadUrl.m(((ElementAccessor)this).FinishAsync());
			SetPath("/json/authorizationToken");
			uploadAuthorizationToken.m(((ElementAccessor)this).FinishAsync());
		}

		private async Task<string> uploadLargeFile(string bucketId, string fileName, long bytesSent)
		{
		 TextBuffer3 tempJson = new TextBuffer3();
		 bool partStarted = false;

			try {
				DebugLogging = true;
				ResetBuffers();
				// A new multipart upload is started, with deo reset to 1, only when dem.H() is not
				// positive; otherwise the existing upload continues.
				if (!(dem.H() > 0)) {
					dem.m(await StartMultipartUpload(bucketId, fileName));
					deo = 1;
				}
				// Data is sent only when StartByte is below bytesSent. Pending data is first
				// staged in a temporary file, and bytesSent is replaced by that file's length.
				if (StartByte < bytesSent) {
					if ((bytesSent > 0L || UploadStream != null) && HasPendingData2()) {
						ReadTempPath(tempJson);
						await EncryptFileAsync(tempJson.T(), true, transport, UploadStream);
						partStarted = true;
						bytesSent = GetFileLength(tempJson.T());
					}
					// The part upload URL is fetched only when den or del is empty.
					if (den.H() == 0 || del.H() == 0) {
						await b2_get_upload_url(dem.T(), true, den, del);
					}
					await SendFileAsync(bytesSent, transport, tempJson.T());
				}
				await CompleteMultipartUploadAsync(dem.T());
				// The result is copied to ScratchBuffer before dem is cleared, because the return
				// value is read from ScratchBuffer.
				ScratchBuffer.m(dem.T());
				StartByte = 0L;
				deo = 0;
				den.L();
				del.L();
				dem.L();
				return ScratchBuffer.T();
			}
			finally {
				DebugLogging = false;
				if (partStarted)
				  DeleteLocalFile(tempJson.T());
				ResetSession2();
			}
		}

		private async Task UploadSmallFile(string fileName, string contentSha1, bool allowRetry)
		{
		 TextBuffer3 json;
		 bool started;
		 long size;

			ValidateLocalFileReadable();
			json = new TextBuffer3();
			started = false;
			size = GetRemainingLength(transport);
			// Pending data is staged in a temporary file only when allowRetry is true, and size
			// then comes from that file.
			if (allowRetry && (size > 0L || UploadStream != null) && HasPendingData2()) {
				ReadTempPath(json);
				await EncryptFileAsync(json.T(), true, transport, UploadStream);
				started = true;
				size = GetFileLength(json.T());
			}

			try {
				BeginProgressOnce(size);
				// The SHA-1 of the body is sent in X-Bz-Content-Sha1. The body comes from
				// transport when TryPrepareSourceAsync succeeds; otherwise only the header request
				// is sent.
				ComputeHashInto("sha1", json.T(), null, transport, false, false, ScratchBuffer);
				SetRequestHeader("X-Bz-Content-Sha1", ScratchBuffer.T());
				SetAccountName(contentSha1);
				if (await TryPrepareSourceAsync(json.T())) {
					await SendRequest(fileName, 2, transport.GetBytes(), transport.GetLength(), true);
				} else {
					await SendHeaderAsync(fileName, 2, "");
				}
			}
			finally {
			 EndProgress();
			 if (started) DeleteLocalFile(json.T());
			}
		}

		protected internal override async Task OnFragmentAsync(ByteBuffer3 options, long totalSize)
		{
			TextBuffer3 json = new TextBuffer3();
			try {
				try {
					// The hash is computed once and reused on retry. Only code 702 is retried: the
					// session is reset, a fresh part URL is fetched and the part is sent one more
					// time. Any other error, or a second failure, propagates.
					ComputeHashInto("sha1", "", options, transport, false, false, json);
					await UploadPart(options, json.T());
				}
				catch (MailException apiError) {
					if (apiError.GetCode() != 702)
						throw;
					clearOnReset = true;
					ResetSession2();
					await b2_get_upload_url(dem.T(), true, den, del);
					await UploadPart(options, json.T());
				}
			}
			finally {
				clearOnReset = false;
				ResetSession2();
			}
		}

		internal async Task UploadPart(ByteBuffer3 options, string sha1)
		{
			// StartByte and deo advance only after SendRequest returns, so a failed part keeps its
			// number for the retry. For example, after two 100-byte parts starting from StartByte
			// 0 and deo 1, StartByte is 200 and deo is 3.
			authStage = 3;
			SetAccountName(del.T());
			SetRequestHeaderInt("X-Bz-Part-Number", deo);
			SetRequestHeader("X-Bz-Content-Sha1", sha1);

			await SendRequest(den.T(), 2, options.GetBytes(), options.GetLength(), true);
			
			StartByte+=options.GetLength();
			deo++;
		}
	}
}
