/*
 * Uploads a drive item's content and updates its metadata through HTTP requests with shared client
 * state. ValidateAsync chooses among an empty-content request, a resumed or streamed transfer, and
 * a single ranged upload in UploadChunkAsync. UpdateItemAsync builds a JSON body with Builder and
 * sends it with extra headers. Every request goes through SendRequest or SendHeaderAsync. The
 * upload URL is read from etag, and StartByte tracks the resume offset.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class GraphDriveClient: ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents {
		public async Task ValidateAsync(ClientConfig2 item, bool allowEmpty) {
			// Resuming from a nonzero offset needs the stored upload URL in etag, so an empty etag
			// fails early with error 609.
			if (((TransferEngine)this).TransferActive && StartByte > 0 && etag.H() == 0) throw new MailException(609, "ResumeURL must be set before attempting to resume an upload.");
			ValidateLocalFileReadable();
			TextBuffer3 tempPath = new TextBuffer3();
			bool deleteTemp = false;
			long length = GetRemainingLength(contentBytes);
			// No upload happens when GetAttempts is nonzero, or when the content is empty and
			// allowEmpty is false.
			if (item.GetAttempts() != 0 || length == 0 && !allowEmpty) {
				return;
			}
			// Pending data is written to a temp file first, and the upload length then comes from
			// that file rather than from contentBytes.
			if ((length > 0 || UploadStream != null) && HasPendingData2()) {
				ReadTempPath(tempPath);

				await EncryptFileAsync(tempPath.T(), true, contentBytes, UploadStream);

				deleteTemp = true;
				length = GetFileLength(tempPath.T());
			}
			TextBuffer3 savedContentType = new TextBuffer3();
			TextBuffer3 savedHeaders = new TextBuffer3();
			int savedSetting = IE();
			try {
				savedContentType.m(pH());
				savedHeaders.m(pZ());
				((TransferEngine)this).ResetBuffers();
				// While DebugLogging is true, SendRequest skips ResetBuffers, so buffers set up
				// here survive the inner requests until the finally block.
				DebugLogging = true;
				// Empty content needs no ranged upload, only one request to the item's content URL
				// with the conflict behavior header.
				if (length == 0) {
					TextBuffer3 url = new TextBuffer3();
					BuildItemUrl("content", item.GetNonce(), url);
					SetConflictBehavior();
					SetExtraHeader("@microsoft.graph.conflictBehavior", conflictBehavior.T());
					cN("application/octet-stream");
					try {
						BeginProgressOnce(0);
						await SendHeaderAsync(url.T(), 5, "");
					} finally {
						((TransferEngine)this).EndProgress();
					}
				} else {
					// A resumed transfer calls ResolveConflictAsync before sending the remaining
					// bytes.
					if (((TransferEngine)this).TransferActive && StartByte > 0) {
						await ResolveConflictAsync(item, allowEmpty);
					}
					cN("application/octet-stream");
					if (((TransferEngine)this).TransferActive) {
						cH(0);

						await SendFileAsync(length, contentBytes, tempPath.T());
					} else {
						await UploadChunkAsync(length, tempPath.T());
					}
				}
			} finally {
				// Restoring content type, headers and the IE setting keeps this upload from
				// leaking its state into later requests.
				if (deleteTemp) DeleteLocalFile(tempPath.T());
				cN(savedContentType.T());
				cD(savedHeaders.T());
				cH(savedSetting);
				DebugLogging = false;
				ResetSession2();
			}
		}

		public async Task UpdateItemAsync(ClientConfig2 item) {
			TextBuffer3 url = new TextBuffer3();
			TextBuffer3 headers = new TextBuffer3();
			TextBuffer3 savedHeaders = new TextBuffer3();
			TextBuffer3 parentId;
			parentId = new TextBuffer3();
			savedHeaders.m(pZ());
			headers.m(pZ());
			// The If-Match line is appended after any existing headers, so they must end in CRLF
			// first.
			if (headers.H() > 0 && !headers.Ta("\r\n")) {
				headers.a("\r\n");
			}
			if (((Defaults)this).o(item.GetDomain()) > 0) {
				headers.G("If-Match: %s\r\n", item.GetDomain());
			}
			BuildRootUrl("", item.GetIssuer(), item.GetThumbprint(), url);
			SetConflictBehavior();
			((ElementAccessor)this).ConfigureBuilder();

			await Builder.Nv();

			await Builder.Og("@microsoft.graph.conflictBehavior", conflictBehavior.T(), 2);

			await Builder.Og("name", item.GetNonce(), 2);

			await AddPairAsync("description", item.GetPassword(), 2);

			parentId.m(item.GetSubject());

			await BuildUrlAsync(parentId);

			// A resolved parent id takes priority; otherwise the certificate value becomes a
			// root-relative path, e.g. "/docs" gives "/drive/root:/docs".
			if (parentId.H() > 0) {

				await Builder.y("parentReference");

				await Builder.Nv();

				await Builder.Og("id", parentId.T(), 2);

				await Builder.Nr();
			} else if (((Defaults)this).o(item.GetCertificate()) > 0) {
				parentId.m("/drive/root:");
				parentId.a(item.GetCertificate());

				await Builder.y("parentReference");

				await Builder.Nv();

				await Builder.Og("path", parentId.T(), 2);

				await Builder.Nr();
			}
			if (listId.H() > 0 || listItemId.H() > 0) {

				await Builder.y("fileSystemInfo");

				await Builder.Nv();

				await AddPairAsync("createdDateTime", listId.T(), 2);

				await AddPairAsync("lastModifiedDateTime", listItemId.T(), 2);

				await Builder.Nr();
			}

			await Builder.Nr();
			try {
				cD(headers.T());

				// The headers with If-Match apply only to this request and are swapped back in the
				// finally block.
				await SendHeaderAsync(url.T(), 7, Builder.o());
			} finally {
				cD(savedHeaders.T());
			}
			// Timestamps sent in fileSystemInfo are copied back to the item only when they were
			// set.
			if (listId.H() > 0) {
				item.SetKey(listId.T());
			}
			if (listItemId.H() > 0) {
				item.SetSecret(listItemId.T());
			}
		}

		public async Task UploadChunkAsync(long totalLength, string uploadUrl) {
			// The whole content goes as one range, e.g. totalLength 100 gives bytes 0 to 99 of
			// 100.
			SetContentRange(0, (totalLength - 1), totalLength);
			bool prepared = await TryPrepareSourceAsync(uploadUrl);
			// If the source was prepared but holds no bytes, nothing is sent.
			if (prepared && contentBytes.GetLength() == 0) return;
			try {
				BeginProgressOnce(totalLength);
				isPaused = isUploading = isCancelled = true;
				if (prepared) {
					await SendRequest(etag.T(), 5, contentBytes.GetBytes(), contentBytes.GetLength(), true);
				} else {
					await SendHeaderAsync(etag.T(), 5, "");
				}
			} finally {
				((TransferEngine)this).EndProgress();
			}
		}

		public async Task UploadFragmentAsync(ByteBuffer3 fragment, long totalLength) {
			isUploading = isCancelled = true;
			isPaused = isUploading;
			// The range starts at StartByte, e.g. StartByte 0 with a 320-byte fragment of 1000
			// gives 0 to 319 of 1000.
			SetContentRange(StartByte, StartByte + fragment.GetLength() - 1, totalLength);
			await SendRequest(etag.T(), 5, fragment.GetBytes(), fragment.GetLength(), true);
			StartByte = totalLength;
			TextBuffer3 status = new TextBuffer3();
			status.m(It());
			// Only a 202 status leads to parsing the upload response.
			if (status.Tn("202")) ParseUploadResponse();
		}

		public async Task SendRequest(string url, int method, byte[] data, int length, bool flag) {
			// A negative length means the whole array.
			if (length < 0) length = data.Length;
			// The OAuth value is refreshed and applied only when isPaused is false and contentType
			// is empty.
			if (oauth.P() && !isPaused && contentType.H() == 0) {
				if (oauth.f()) await oauth.a(false);
				ApplyValue(oauth.J());
			}
			TextBuffer3 query = new TextBuffer3();
			TextBuffer3 savedPath = new TextBuffer3();
			try {
				// While isPaused is set, the ReadPath value is cleared for this request and
				// restored in the finally block.
				if (isPaused) {
					savedPath.m(ReadPath());
					ApplyValue("");
				}
				BuildQuery(url, query);
				BF(query.T());
				U(data, 0, length);

				await ExecuteRequestAsync(method, flag);
			} finally {
				if (savedPath.H() > 0) {
					ApplyValue(savedPath.T());
				}
				if (!DebugLogging) ((TransferEngine)this).ResetBuffers();
				LogTransfer();
				ResetSession2();
			}
		}
	}
}
