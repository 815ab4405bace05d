/*
 * Parses JSON responses from a B2-style storage API into client state. It covers listings of file
 * versions, parts, application keys, buckets and files, plus the authorization reply. Each method
 * works on a response already loaded by an earlier send, or sends one itself through
 * SendHeaderAsync. A path is selected with SetPath, AppendIndex or AppendIndexedPath, and its
 * value is read back through FinishAsync or GetEcdheCurves. Parsed items are stored in shared
 * lists (appKeys, buckets, files) and reported through the Fire* events. Paging cursors are kept
 * in TextBuffer3 objects and cleared when the server returns no next value.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {
		/// <summary>
		/// Collects into fileIds every version id whose stored name matches fileName, following the
		/// server's paging cursors until both are empty.
		/// </summary>
		public async Task ListFileVersionIdsAsync(string bucketId, string fileName, StringList fileIds) {
			TextBuffer3 requestUrl = new TextBuffer3();
			TextBuffer3 startFileName = new TextBuffer3();
			TextBuffer3 startFileId = new TextBuffer3();
			BuildApiUrl("b2_list_file_versions", requestUrl);
			// The request fields are set inside the loop, so each page request carries the bucket,
			// prefix and current cursors. Empty cursors are left out by SetExtraHeaderIfNotEmpty.
			do {
				SetExtraHeader("bucketId", bucketId);
				SetExtraHeaderInt("maxFileCount", 10000);
				SetExtraHeader("prefix", fileName);
				SetExtraHeaderIfNotEmpty("startFileName", startFileName.GetText());
				SetExtraHeaderIfNotEmpty("startFileId", startFileId.GetText());
				await SendHeaderAsync(requestUrl.GetText(), 1, "");
				SetPath("/json/files");
				// The value from GetTimeout after SetPath is used as the number of entries,
				// indexed from 1.
				int fileCount = GetTimeout();
				for (int index = 1; index <= fileCount; ++index) {
					AppendIndexedPath("/json/files", index, "/fileName");
					// The prefix filter can also return longer names. Entries for which Defaults.c
					// returns nonzero are skipped, so their ids are not added.
					if (Defaults.c(fileName, FinishAsync()) != 0) {
						continue;
					}
					
					AppendIndexedPath("/json/files", index, "/fileId");
					fileIds.AddText(FinishAsync());
				}
				
				
				// ReadNodeAsync writes the next cursor into the buffer. When the node is absent
				// the buffer is cleared, and if both cursors end up empty the loop stops.
				bool hasMoreNames = await ReadNodeAsync("/json/nextFileName", true, startFileName);
				if (!hasMoreNames) {
					startFileName.Clear();
				}
				
				
				bool hasMoreIds = await ReadNodeAsync("/json/nextFileId", true, startFileId);
				if (!hasMoreIds) {
					startFileId.Clear();
				}
				
			} while (startFileName.Length() > 0 || startFileId.Length() > 0);
		}
		
		/// <summary>
		/// Fetches one page of upload parts. The caller's nextPartNumber serves as the input cursor
		/// and is overwritten with the next cursor.
		/// </summary>
		public async Task ListPartsAsync(string fileId, int maxPartCount, bool restart, ObjectList parts, TextBuffer3 nextPartNumber) {
			TextBuffer3 requestUrl = new TextBuffer3();
			BuildApiUrl("b2_list_parts", requestUrl);
			SetExtraHeader("fileId", fileId);
			// For example, nextPartNumber "11" sends startPartNumber 11. When it is empty, no
			// start is sent. A maxPartCount of -1 leaves the limit out.
			SetExtraHeaderIfInt(nextPartNumber.Length() > 0, "startPartNumber", nextPartNumber.ToInt());
			SetExtraHeaderIfInt(!(maxPartCount == -1), "maxPartCount", maxPartCount);
			await SendHeaderAsync(requestUrl.GetText(), 1, "");
			// By precedence this reads as (restart && !AccumulatePages) || no cursor. So a first
			// call without a cursor always starts from an empty list.
			if (restart && !AccumulatePages || nextPartNumber.Length() == 0) {
				parts.Clear();
			}
			
			await ReadParts(parts, restart);
			bool hasMore = await ReadNodeAsync("/json/nextPartNumber", true, nextPartNumber);
			if (!hasMore) {
				nextPartNumber.Clear();
			}
		}
		
		/// <summary>
		/// Reads the authorization reply into the API and download URLs and the credentials. Only
		/// apiUrl and downloadUrl are mandatory.
		/// </summary>
		public async Task ParseAuthorizationAsync() {
			// apiUrl is read before downloadUrl is checked, so a missing downloadUrl still leaves
			// apiUrl set when the exception is thrown.
			bool missing = !await ReadValueAsync("/json/apiUrl", apiUrl);
			if (missing) {
				throw new MailException(600, "The server's response did not include the required information.");
			}
			
			
			missing = !await ReadValueAsync("/json/downloadUrl", downloadUrl);
			if (missing) {
				throw new MailException(600, "The server's response did not include the required information.");
			}
			
			
			bool hasAccountId = await ExtractHeader("/json/accountId");
			if (hasAccountId) {
				credentials.SetAccountId(FinishAsync());
			}
			
			
			bool hasBucketId = await ExtractHeader("/json/allowed/bucketId");
			// The bucket, name and prefix restrictions are stored only when
			// GetUseCustomEventQueue() is false.
			if (hasBucketId && !GetUseCustomEventQueue()) {
				credentials.SetAllowedBucketId(FinishAsync());
			}
			
			
			bool hasBucketName = await ExtractHeader("/json/allowed/bucketName");
			if (hasBucketName && !GetUseCustomEventQueue()) {
				credentials.SetAllowedBucketName(FinishAsync());
			}
			
			
			bool hasNamePrefix = await ExtractHeader("/json/allowed/namePrefix");
			if (hasNamePrefix && !GetUseCustomEventQueue()) {
				credentials.SetAllowedNamePrefix(FinishAsync());
			}
			
			
			bool hasAuthToken = await ExtractHeader("/json/authorizationToken");
			if (hasAuthToken) {
				credentials.SetAuthorizationToken(FinishAsync());
				// The token text is also copied into requestBody.
				requestBody.SetText(FinishAsync());
			}
			
			
			bool hasCapabilities = await ExtractHeader("/json/allowed/capabilities");
			if (hasCapabilities) {
				StringList capabilities = new StringList();
				WriteChildren(capabilities);
				// The capability array is flattened into a single comma-separated string, for
				// example "listFiles,readFiles".
				JoinValues(capabilities, ",", ScratchBuffer);
				credentials.SetCapabilities(ScratchBuffer.GetText());
			}
			
			
			bool hasMinPartSize = await ExtractHeader("/json/absoluteMinimumPartSize");
			if (hasMinPartSize) {
				credentials.SetAbsoluteMinimumPartSize(GetEcdheCurves());
			}
			
			
			bool hasRecommendedSize = await ExtractHeader("/json/recommendedPartSize");
			if (hasRecommendedSize) {
				Int64 size = GetEcdheCurves();
				credentials.SetRecommendedPartSize(size);
				// The recommended size is applied only if FragmentSize is still -1 or isAuthorized
				// is set. Clearing the flag stops later replies from overriding a chosen
				// FragmentSize. For example, 100,000,000 gives FragmentSize 100,000,000 and
				// LargeFileThreshold 200,000,000. A value of 3,000,000,000 clamps FragmentSize to
				// int.MaxValue, while the threshold becomes 6,000,000,000.
				if (FragmentSize == -1 || isAuthorized) {
					FragmentSize = size > 2147483647 ? int.MaxValue : (int)size;
					LargeFileThreshold = 2 * size;
					isAuthorized = false;
				}
				
			}
			
		}
		
		/// <summary>
		/// Builds an AppKeyEntry from each /json/keys element, adds it to appKeys and raises
		/// FireAppKeyList. Fields missing from the JSON keep the entry's defaults.
		/// </summary>
		public async Task ParseKeysAsync() {
			StringList capabilities = new StringList();
			SetPath("/json/keys");
			TextBuffer3 keyJson = new TextBuffer3();
			int count = GetTimeout();
			for (int index = 1; index <= count; ++index) {
				AppendIndex("/json/keys", index);
				// The element's JSON is copied out, so each field check below runs against that
				// element alone.
				keyJson.SetText(TryReceive());
				AppKeyEntry appKey = new AppKeyEntry();
				bool hasBucketId = await ExistsPathAsync(keyJson.GetText(), "/bucketId");
				if (hasBucketId) {
					appKey.SetBucketId(FinishAsync());
				}
				
				bool hasNamePrefix = await ExistsPathAsync(keyJson.GetText(), "/namePrefix");
				if (hasNamePrefix) {
					appKey.SetNamePrefix(FinishAsync());
				}
				
				bool hasCapabilities = await ExistsPathAsync(keyJson.GetText(), "/capabilities");
				if (hasCapabilities) {
					WriteChildren(capabilities);
					JoinValues(capabilities, ",", ScratchBuffer);
					appKey.SetCapabilities(ScratchBuffer.GetText());
				}
				
				bool hasExpiration = await ExistsPathAsync(keyJson.GetText(), "/expirationTimestamp");
				if (hasExpiration) {
					appKey.SetExpirationTimestamp(GetEcdheCurves());
				}
				
				bool hasKeyId = await ExistsPathAsync(keyJson.GetText(), "/applicationKeyId");
				if (hasKeyId) {
					appKey.SetKeyId(FinishAsync());
				}
				
				bool hasKeyName = await ExistsPathAsync(keyJson.GetText(), "/keyName");
				if (hasKeyName) {
					appKey.SetKeyName(FinishAsync());
				}
				
				appKeys.Add(appKey);
				FireAppKeyList(appKey.GetKeyId(), appKey.GetKeyName(), appKey.GetCapabilities(), appKey.GetBucketId(), appKey.GetNamePrefix(), appKey.GetExpirationTimestamp());
				appKey = null;
			}
			
		}
		
		/// <summary>
		/// Adds a BucketInfo for each /json/buckets element and raises FireBucketList. The event
		/// fires before any bucketInfo entries are applied.
		/// </summary>
		public async Task ParseBucketsAsync(bool showInfo, bool includeDetails) {
			SetPath("/json/buckets");
			TextBuffer3 bucketJson = new TextBuffer3();
			int count = GetTimeout();
			for (int index = 1; index <= count; ++index) {
				AppendIndex("/json/buckets", index);
				bucketJson.SetText(TryReceive());
				BucketInfo bucket = new BucketInfo();
				bool hasBucketId = await ExistsPathAsync(bucketJson.GetText(), "/bucketId");
				if (hasBucketId) {
					bucket.SetBucketId(FinishAsync());
				}
				
				bool hasBucketType = await ExistsPathAsync(bucketJson.GetText(), "/bucketType");
				if (hasBucketType) {
					bucket.SetBucketType(FinishAsync());
				}
				
				bool hasBucketName = await ExistsPathAsync(bucketJson.GetText(), "/bucketName");
				if (hasBucketName) {
					bucket.SetBucketName(FinishAsync());
				}
				
				bool hasRevision = await ExistsPathAsync(bucketJson.GetText(), "/revision");
				if (hasRevision) {
					bucket.SetRevision(GetEcdheCurves());
				}
				
				buckets.Add(bucket);
				FireBucketList(bucket.GetBucketId(), bucket.GetBucketName(), bucket.GetBucketType(), bucket.GetRevision());
				bool wantsInfo = showInfo;
				bool needsInfo = wantsInfo;
				// Bucket info is read only when showInfo is set, the element has /bucketInfo, and
				// that node has children. Metadata is gathered into metadataList only when
				// includeDetails is true.
				if (needsInfo) {
					bool hasInfo = await ExistsPathAsync(bucketJson.GetText(), "/bucketInfo");
					needsInfo = hasInfo;
				}
				
				if (needsInfo && GetTimeout() > 0) {
					bucketJson.SetText(TryReceive());
					ApplyInfoEntries(bucketJson.GetText(), bucket.GetBucketId(), "", includeDetails ? metadataList : null);
				}
				
				bucket = null;
			}
			
		}
		
		/// <summary>
		/// Fills a FileEntry for each /json/files element through ReadFileInfo, appends it to files
		/// and raises FireFileList.
		/// </summary>
		public async Task ParseFilesAsync() {
			SetPath("/json/files");
			TextBuffer3 fileJson = new TextBuffer3();
			int count = GetTimeout();
			for (int index = 1; index <= count; ++index) {
				AppendIndex("/json/files", index);
				fileJson.SetText(TryReceive());
				FileEntry file = new FileEntry();
				await ReadFileInfo(fileJson.GetText(), file);
				files.Add(file);
				FireFileList(file.GetFileId(), file.GetFileName(), file.GetBucketId(), file.GetContentLength(), file.GetContentType(), file.GetUploadTimestamp(), file.GetLastModified(), file.GetContentSha1(), file.GetAction());
				bool hasInfo = listFileInfo;
				bool needsInfo = hasInfo;
				// The listFileInfo field decides whether a non-empty /fileInfo node is passed to
				// ApplyInfoEntries, keyed by the file's bucket and name, with no metadata list.
				if (needsInfo) {
					bool infoFound = await ExistsPathAsync(fileJson.GetText(), "/fileInfo");
					needsInfo = infoFound;
				}
				
				if (needsInfo && GetTimeout() > 0) {
					fileJson.SetText(TryReceive());
					ApplyInfoEntries(fileJson.GetText(), file.GetBucketId(), file.GetFileName(), null);
				}
				
				file = null;
			}
			
		}
		
	}
}
