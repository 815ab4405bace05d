using System;

namespace BlobStorage
{
    class StorageClient : JsonNodeBase, IFileListEvents, IBaseTransferEvents, ISslEvents
	{
		/// <summary>
		/// Filled by ParseAuthorizationResponse; its account id goes out with key, bucket and
		/// listing calls, and its allowed bucket and name prefix narrow ListBuckets and the file
		/// listings.
		/// </summary>
		B2AccountInfo account = new B2AccountInfo();
		/// <summary>
		/// Results of ListKeys; cleared on each call unless AccumulatePages is set while paging
		/// with appKeyCursor.
		/// </summary>
		ObjectList2 appKeys = new ObjectList2();
		ObjectList2 buckets = new ObjectList2();
		/// <summary>
		/// Extended or replaced by ListFilesCore, and replaced by GetFileInfo with a single entry.
		/// </summary>
		ObjectList2 files = new ObjectList2();
		/// <summary>
		/// Used both ways: pairs added through AppendPath are sent as fileInfo or bucketInfo and as
		/// X-Bz-Info- headers, while GetFileInfo and RefreshBucket overwrite it with metadata read
		/// back from the server.
		/// </summary>
		ObjectList2 metadata = new ObjectList2();
		/// <summary>
		/// Results of ListParts, paged with partNumberCursor.
		/// </summary>
		ObjectList2 parts = new ObjectList2();
		/// <summary>
		/// Filled by SendRequest; BuildRequestUrl turns each pair into a query parameter of the
		/// next request.
		/// </summary>
		ObjectList2 customParams = new ObjectList2();
		TextBuffer apiUrl = new TextBuffer();
		/// <summary>
		/// Next applicationKeyId for ListKeys paging; empty means start at the first key, or that
		/// the last page was reached.
		/// </summary>
		TextBuffer appKeyCursor = new TextBuffer();
		TextBuffer applicationKey = new TextBuffer();
		TextBuffer applicationKeyId = new TextBuffer();
		TextBuffer clientModifiedTime = new TextBuffer();
		TextBuffer contentType = new TextBuffer();
		TextBuffer delimiter = new TextBuffer();
		TextBuffer downloadAuthToken = new TextBuffer();
		TextBuffer downloadUrl = new TextBuffer();
		/// <summary>
		/// Upload source bytes; also the buffer handed to ProcessRequestData for downloads and
		/// CallApi responses, and passed to ComputeFileHash.
		/// </summary>
		ByteBuffer4 requestBody = new ByteBuffer4();
		/// <summary>
		/// Shared cursor: the next file name for name listings or the next file id for unfinished
		/// large file listings; lastListKind tells which listing it belongs to.
		/// </summary>
		TextBuffer fileNameCursor = new TextBuffer();
		TextBuffer ifRevision = new TextBuffer();
		TextBuffer partNumberCursor = new TextBuffer();
		TextBuffer namePrefix = new TextBuffer();
		/// <summary>
		/// Raw header text with CRLF-separated lines, turned into RequestHeaders by
		/// ParseResponseHeaders before each request.
		/// </summary>
		TextBuffer customHeaders = new TextBuffer();
		/// <summary>
		/// Version-listing cursor holding the next file name and, when the server gave one, the
		/// next file id joined by the &lt;#[|]#&gt; separator.
		/// </summary>
		TextBuffer fileVersionCursor = new TextBuffer();
		/// <summary>
		/// Part upload token and URL, cached between fragments and saved in the resumable state;
		/// OnResponseError empties both when a part upload's token is rejected.
		/// </summary>
		TextBuffer uploadPartAuthToken = new TextBuffer();
		/// <summary>
		/// Non-empty while a large upload is in progress or being resumed; UploadLargeFile clears
		/// it after finishing.
		/// </summary>
		TextBuffer largeFileId = new TextBuffer();
		TextBuffer uploadPartUrl = new TextBuffer();
		bool listWithMetadata;
		int maxAppKeyResults;
		int maxPartResults;
		int maxResults;
		bool sendMetadataOnCopy;
		/// <summary>
		/// -1 turns off the switch to large file uploads; otherwise UploadFile sends content longer
		/// than this many bytes as a large file. Authorization fills it with twice the recommended
		/// part size while FragmentSize is unset.
		/// </summary>
		protected internal long simpleUploadLimit;
		/// <summary>
		/// Part number for the next fragment; 0 means no large upload in progress, 1 right after a
		/// new large file starts.
		/// </summary>
		int nextPartNumber;
		/// <summary>
		/// Picks the token for the current request and how auth errors are reported: 0 uses
		/// authToken, -1 marks authorization, 1 the configured download token, 2 an upload URL
		/// token, 3 the cached part token. CompleteTransfer sets it back to 0.
		/// </summary>
		int tokenKind;
		/// <summary>
		/// Set when a non-empty key or key id is replaced by a different value, so the next
		/// authorization recomputes FragmentSize and simpleUploadLimit from the server's
		/// recommended part size.
		/// </summary>
		bool credentialsChanged;
		/// <summary>
		/// True only during the single retry in OnFragmentData; it changes what CompleteTransfer
		/// resets.
		/// </summary>
		bool retryingPart;
		/// <summary>
		/// Kind of the previous file listing (0 names, 1 unfinished large files, 2 versions, -1
		/// none); a cursor continues only a listing of the same kind.
		/// </summary>
		int lastListKind;
		IFileListEvents listEvents = null;
		/// <summary>
		/// Account token from authorization; empty means EnsureAuthorized must authorize first, and
		/// OnResponseError empties it when the server rejects it.
		/// </summary>
		TextBuffer authToken = new TextBuffer();

		public StorageClient(object owner, object context) : base(owner, context)
		{
			// List and fragment events reach the owner only when it implements IFileListEvents;
			// otherwise the Fire methods do nothing.
			if (owner is IFileListEvents) listEvents = (IFileListEvents)owner;
			Initialize();
		}

		/// <summary>
		/// Returns each field to its unconfigured value, for both the constructor and Reset. The -1
		/// values mean unset: FragmentSize and simpleUploadLimit are then taken from the next
		/// authorization, and the Max limits are left out of requests.
		/// </summary>
		void Initialize()
		{
			credentialsChanged = false;
			tokenKind = 0;
			base.FragmentSize = -1;
			lastListKind = -1;
			listWithMetadata = false;
			maxAppKeyResults = -1;
			maxPartResults = -1;
			maxResults = -1;
			nextPartNumber = 0;
			
			IgnoreRange = true;
			sendMetadataOnCopy = false;
			simpleUploadLimit = -1L;
			retryingPart = false;
			
			account.Reset();
			apiUrl.Clear();
			appKeyCursor.Clear();
			appKeys.Clear();
			applicationKey.Clear();
			applicationKeyId.Clear();
			authToken.Clear();
			uploadPartAuthToken.Clear();
			largeFileId.Clear();
			uploadPartUrl.Clear();
			buckets.Clear();
			clientModifiedTime.Clear();
			contentType.Clear();
			delimiter.Clear();
			downloadAuthToken.Clear();
			downloadUrl.Clear();
			requestBody.Clear();
			fileNameCursor.Clear();
			files.Clear();
			ifRevision.Clear();
			metadata.Clear();
			partNumberCursor.Clear();
			parts.Clear();
			namePrefix.Clear();
			customParams.Clear();
			customHeaders.Clear();
			fileVersionCursor.Clear();
		}

		/// <summary>
		/// Returns the account record filled by the last authorization; nothing is reset here.
		/// </summary>
		public B2AccountInfo ResetAuthentication()
		{
			return account;
		}

		/// <summary>
		/// Exposes the ListKeys cursor so a caller can save and resume key paging.
		/// </summary>
		public string GetResponseState()
		{
			return appKeyCursor.GetString();
		}

		/// <summary>
		/// Sets the ListKeys cursor; this public one-argument method is separate from
		/// base.SetAuthorizationValue, which the other methods call through base to select a
		/// response node before GetText or GetTotalBytes.
		/// </summary>
		public void SetAuthorizationValue(string value)
		{
			appKeyCursor.Assign(value);
		}

		public ObjectList2 GetChildren()
		{
			return appKeys;
		}

		public string GetBodyMode()
		{
			return applicationKey.GetString();
		}

		/// <summary>
		/// Stores the application key; replacing a non-empty key with a different one marks
		/// credentialsChanged, while the first assignment or the same value again does not.
		/// </summary>
		public void WriteEmpty(string value)
		{
			if (applicationKey.GetLength() > 0 && !applicationKey.EqualsText(value)) credentialsChanged = true;
			applicationKey.Assign(value);
		}

		public string GetXPath()
		{
			return applicationKeyId.GetString();
		}

		/// <summary>
		/// Same change tracking as the application key setter, applied to the key id.
		/// </summary>
		public void SetApplicationKeyId(string value)
		{
			if (applicationKeyId.GetLength() > 0 && !applicationKeyId.EqualsText(value)) credentialsChanged = true;
			applicationKeyId.Assign(value);
		}

		public ObjectList2 GetBuckets()
		{
			return buckets;
		}

		public string GetContentType2()
		{
			return contentType.GetString();
		}

		/// <summary>
		/// Sets the content type used by uploads, StartLargeFile and replacing copies; where it is
		/// empty they send b2/x-auto.
		/// </summary>
		public void PathExists(string value)
		{
			contentType.Assign(value);
		}

		public string RemoveExpiredCookies()
		{
			return delimiter.GetString();
		}

		/// <summary>
		/// Sets the delimiter sent with name and version listings.
		/// </summary>
		public void HasPath(string value)
		{
			delimiter.Assign(value);
		}

		public byte[] GetRequestBody()
		{
			return requestBody.GetBytes();
		}

		public void SetRequestBody(byte[] value)
		{
			requestBody.SetBytes(value);
		}

		public string GetFileNameCursor()
		{
			return fileNameCursor.GetString();
		}

		public void SetFileNameCursor(string value)
		{
			fileNameCursor.Assign(value);
		}

		public ObjectList2 ConfigureSecondary()
		{
			return files;
		}

		public override int GetFragmentSize()
		{
			return base.FragmentSize;
		}

		public override void SetFragmentSize(int value)
		{
			// Accepts 5242880 (5 MiB) up to int.MaxValue; the unset value -1 can only come from
			// Initialize.
			if (value < 5242880 || value > 2147483647) throw new MailProtocolException(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
			base.FragmentSize = value;
		}
		
		int GetMaxAppKeyResults()
		{
			return maxAppKeyResults;
		}

		void SetMaxAppKeyResults(int value)
		{
			// -1 leaves maxKeyCount out of ListKeys; otherwise 1 to 10000, so 0 and 10001 are
			// rejected.
			if ((value != -1 && value < 1) || value > 10000) throw new MailProtocolException(202, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
			maxAppKeyResults = value;
		}
		
		int GetMaxPartResults()
		{
			return maxPartResults;
		}

		void SetMaxPartResults(int value)
		{
			// -1 leaves maxPartCount out of ListParts; otherwise 1 to 1000.
			if ((value != -1 && value < 1) || value > 1000) throw new MailProtocolException(202, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
			maxPartResults = value;
		}

		int GetMaxResults()
		{
			return maxResults;
		}

		void SetMaxResults(int value)
		{
			// -1 leaves maxFileCount out of name and version listings; otherwise 1 to 10000.
			if ((value != -1 && value < 1) || value > 10000) throw new MailProtocolException(202, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
			maxResults = value;
		}

		public ObjectList2 GetFileInfoEntries()
		{
			return metadata;
		}

		public string GetResponseHeaders2()
		{
			return customHeaders.GetString();
		}

		/// <summary>
		/// Replaces the whole raw header block; ParseResponseHeaders reads it before each request.
		/// </summary>
		public void Put(string value)
		{
			customHeaders.Assign(value);
		}

		public string GetPartNumberCursor()
		{
			return partNumberCursor.GetString();
		}

		public void SetPartNumberCursor(string value)
		{
			partNumberCursor.Assign(value);
		}

		public ObjectList2 GetParts()
		{
			return parts;
		}

		public string GetNamePrefix()
		{
			return namePrefix.GetString();
		}

		public void SetNamePrefix(string value)
		{
			namePrefix.Assign(value);
		}

		public ObjectList2 GetCustomHeaders()
		{
			return customParams;
		}

		/// <summary>
		/// The Range text is also sent as the range field of CopyFile and CopyPart.
		/// </summary>
		public string GetRange2()
		{
			return Range.GetString();
		}

		public void SetRange2(string value)
		{
			Range.Assign(value);
		}
		
		/// <summary>
		/// Serializes the in-progress large upload as id&lt;#[|]#&gt;nextPart, plus
		/// &lt;#[|]#&gt;url&lt;#[|]#&gt;token when both are cached; returns empty when no upload is
		/// in progress. Example: file X after two uploaded parts gives X&lt;#[|]#&gt;3.
		/// </summary>
		public string GetResumableUploadState()
		{
			if (nextPartNumber <= 0 || largeFileId.GetLength() == 0) return "";
			
			ScratchBuffer.AssignFrom(largeFileId);
			ScratchBuffer.Append("<#[|]#>");
			ScratchBuffer.AppendInt(nextPartNumber);
			
			if (uploadPartUrl.GetLength() > 0 && uploadPartAuthToken.GetLength() > 0)
			{
				ScratchBuffer.Append("<#[|]#>");
				ScratchBuffer.Append(uploadPartUrl.GetString());
				ScratchBuffer.Append("<#[|]#>");
				ScratchBuffer.Append(uploadPartAuthToken.GetString());
			}
			
			return ScratchBuffer.GetString();
		}

		/// <summary>
		/// Accepts only the 2- or 4-field form produced by GetResumableUploadState, with a part
		/// number above 0. With 2 fields the cached part URL and token keep their current values,
		/// and UploadLargeFile fetches new ones only when they are empty.
		/// </summary>
		public void SetResumableUploadState(string state)
		{
			StringList2 values = new StringList2();
			SplitValues(state, "<#[|]#>", values);

			if (values.GetCount() != 2 && !(values.GetCount() == 4)) throw new MailProtocolException(202, "Invalid ResumableUploadState value.");
			largeFileId.Assign(values.GetItem(0));
			nextPartNumber = values.GetInt(1);
			if (!(nextPartNumber > 0)) throw new MailProtocolException(202, "Invalid ResumableUploadState value.");
			
			if (values.GetCount() == 4)
			{
				uploadPartUrl.Assign(values.GetItem(2));
				uploadPartAuthToken.Assign(values.GetItem(3));
			}
		}

		public long GetSimpleUploadLimit()
		{
			return simpleUploadLimit;
		}

		public void SetSimpleUploadLimit(long value)
		{
			// -1 turns off large-file switching; 0 and above are limits in bytes, so 0 sends every
			// non-empty upload as a large file.
			if (value < -1L) throw new MailProtocolException(202, "Invalid SimpleUploadLimit value.");
			simpleUploadLimit = value;
		}

		public string GetFileVersionCursor()
		{
			return fileVersionCursor.GetString();
		}

		public void SetFileVersionCursor(string value)
		{
			fileVersionCursor.Assign(value);
		}

		/// <summary>
		/// Resets the base state first, then this class's fields, including credentials and any
		/// resumable upload.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			Initialize();
		}

		/// <summary>
		/// Reads or writes one named setting: for a flag entry the current value is returned,
		/// otherwise the value is stored and an empty string returned. Validated settings go
		/// through their setters and throw on bad input; unknown names go to the base class.
		/// </summary>
		protected internal override string HandleProperty(ConfigEntry entry)
		{
			if (entry.NameEquals("APIURL") || entry.NameEquals("URL"))
			{
				if (entry.IsFlag()) return apiUrl.GetString();
				apiUrl.Assign(entry.GetValue());
			}
			else
			{
				// APIVersion can only be read; a write matches no branch below and reaches the
				// base class.
				if (entry.NameEquals("APIVersion") && entry.IsFlag())
				{
					return "v2";
				}
				if (entry.NameEquals("ClientModifiedTime"))
				{
					if (entry.IsFlag()) return clientModifiedTime.GetString();
					clientModifiedTime.Assign(entry.GetValue());
				}
				else if (entry.NameEquals("DownloadAuthToken"))
				{
					if (entry.IsFlag()) return downloadAuthToken.GetString();
					downloadAuthToken.Assign(entry.GetValue());
				}
				else if (entry.NameEquals("DownloadURL"))
				{
					if (entry.IsFlag()) return downloadUrl.GetString();
					downloadUrl.Assign(entry.GetValue());
				}
				else if (entry.NameEquals("FragmentSize"))
				{
					if (entry.IsFlag()) return GetFragmentSize().ToString() ?? "";
					this.SetFragmentSize(entry.AsInt());
				}
				else if (entry.NameEquals("IfRevision"))
				{
					if (entry.IsFlag()) return ifRevision.GetString();
					ifRevision.Assign(entry.GetValue());
				}
				else if (entry.NameEquals("ListWithMetadata"))
				{
					if (entry.IsFlag()) return listWithMetadata ? "True" : "False";
					listWithMetadata = entry.AsBool();
				}
				else if (entry.NameEquals("MaxAppKeyResults"))
				{
					if (entry.IsFlag()) return GetMaxAppKeyResults().ToString() ?? "";
					SetMaxAppKeyResults(entry.AsInt());
				}
				else if (entry.NameEquals("MaxPartResults"))
				{
					if (entry.IsFlag()) return GetMaxPartResults().ToString() ?? "";
					SetMaxPartResults(entry.AsInt());
				}
				else if (entry.NameEquals("MaxResults"))
				{
					if (entry.IsFlag()) return GetMaxResults().ToString() ?? "";
					SetMaxResults(entry.AsInt());
				}
				else if (entry.NameEquals("ResumableUploadState"))
				{
					if (entry.IsFlag()) return GetResumableUploadState();
					// Uses the same validation as the public setter, so a malformed state throws
					// here.
					SetResumableUploadState(entry.GetValue());
				}
				else if (entry.NameEquals("SendMetadataOnCopy"))
				{
					if (entry.IsFlag()) return sendMetadataOnCopy ? "True" : "False";
					sendMetadataOnCopy = entry.AsBool();
				}
				else if (entry.NameEquals("SimpleUploadLimit"))
				{
					if (entry.IsFlag()) return GetSimpleUploadLimit().ToString() ?? "";
					this.SetSimpleUploadLimit(entry.AsLong());
				}
				else
				{
					return base.HandleProperty(entry);
				}
			}
			return "";
		}
		
		public void CancelLargeFile(string multipartFileId)
		{
			EnsureAuthorized();
			CheckValue(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_cancel_large_file", url);
			AddExtraHeader("fileId", multipartFileId);
			SendRequestText(url.GetString(), 1, "");
		}

		/// <summary>
		/// Adds one metadata pair without checking for duplicates, so a repeated name is written
		/// again in the JSON object or headers.
		/// </summary>
		public void AppendPath(string name, string value)
		{
			this.CheckValuePresent(name, "Name must be specified when calling this method.");
			MetadataItem item = new MetadataItem();
			item.SetName(name);
			item.SetValue(value);
			metadata.Add(item);
		}

		/// <summary>
		/// Queues a custom query parameter through AddHeaderEntry; BuildRequestUrl appends these to
		/// the request URL.
		/// </summary>
		public void SendRequest(string name, string value)
		{
			AddHeaderEntry(customParams, name, value, false);
		}

		/// <summary>
		/// Authenticates with the key id and key as username and password, then fills apiUrl,
		/// downloadUrl, authToken and the account record. tokenKind -1 keeps SendRequestRaw from
		/// attaching an old authToken, and a rejected token here leaves authToken unchanged.
		/// </summary>
		public void Authorize2()
		{
			this.CheckValuePresent(applicationKeyId.GetString(), "The ApplicationKeyId property must be set before calling this method.");
			this.CheckValuePresent(applicationKey.GetString(), "The ApplicationKey property must be set before calling this method.");

			SetAuthScheme(0);
			base.SetUsername(applicationKeyId.GetString());
			base.SetPassword(applicationKey.GetString());
			tokenKind = -1;

			SendRequestText("https://api.backblazeb2.com/b2api/v2/b2_authorize_account", 1, "");
			ParseAuthorizationResponse();
		}

		/// <summary>
		/// Finishing needs the SHA-1 of every uploaded part, so the parts are first listed in pages
		/// of 1000 without events and then posted as partSha1Array.
		/// </summary>
		public void FinishLargeFile(string multipartFileId)
		{
			EnsureAuthorized();
			CheckValue(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

			try
			{
				// LogEnabled keeps SendRequestRaw from clearing log buffers between the requests
				// of this operation; the finally block turns it off and completes the transfer.
				LogEnabled = true;
				ClearLogBuffers();

				ObjectList2 allParts = new ObjectList2();

				// ScratchBuffer serves as the part-number cursor: empty on the first call, so
				// ListPartsCore clears allParts, then holding nextPartNumber until the last page
				// leaves it empty. Example: 2500 parts take pages of 1000, 1000 and 500.
				ScratchBuffer.Clear();
				do
				{
					ListPartsCore(multipartFileId, 1000, false, allParts, ScratchBuffer);
				}
				while (ScratchBuffer.GetLength() > 0);

				TextBuffer url = new TextBuffer();
				BuildApiUrl("b2_finish_large_file", url);
				ConfigurePrimary();
				base.primaryWriter.StartObject();
				base.WriteString("fileId", multipartFileId);
				base.primaryWriter.WriteName("partSha1Array");
				base.primaryWriter.StartArray();

				PartEntry part = null;
				for (int index = 0; index < allParts.Count; index++)
				{
					part = (PartEntry)allParts[index];
					// Hashes are written in the order the parts were listed.
					base.primaryWriter.WriteValue(part.GetContentSha1(), 2);
				}
				base.primaryWriter.EndArray();
				base.primaryWriter.EndObject();
				SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());
			}
			finally
			{
				LogEnabled = false;
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Server-side copy that returns the new file id. Metadata is replaced only when
		/// SendMetadataOnCopy is on and there is a content type, modification time or metadata to
		/// send; otherwise the directive is COPY.
		/// </summary>
		public string CopyFile(string srcFileId, string destBucketId, string destFileName)
		{
			EnsureAuthorized();
			CheckValue(srcFileId, "SrcFileId must be specified when calling this method.", true);
			CheckValue(destFileName, "DestFileName must be specified when calling this method.", true);
			
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_copy_file", url);
			ConfigurePrimary();
			base.primaryWriter.StartObject();
			base.WriteString("sourceFileId", srcFileId);
			base.WriteStringWithType("destinationBucketId", destBucketId, 2);
			base.WriteString("fileName", destFileName);
			base.WriteStringWithType("range", Range.GetString(), 2);
			// Example: SendMetadataOnCopy true with only ClientModifiedTime set gives REPLACE,
			// contentType b2/x-auto and a fileInfo holding src_last_modified_millis.
			if (sendMetadataOnCopy && (!(contentType.GetLength() <= 0 && clientModifiedTime.GetLength() <= 0) || metadata.Count > 0))
			{
				base.WriteString("metadataDirective", "REPLACE");
				base.WriteString("contentType", contentType.GetLength() > 0 ? contentType.GetString() : "b2/x-auto");
				this.WriteMetadataObject("fileInfo", false);
			}
			else
			{
				base.WriteString("metadataDirective", "COPY");
			}
			base.primaryWriter.EndObject();
			SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());

			// Selects fileId in the response parsed by SendRequestText and returns its text.
			base.SetAuthorizationValue("/json/fileId");
			return GetText();
		}

		/// <summary>
		/// Copies from a source file into the given part number of an unfinished large file,
		/// sending the Range value as range.
		/// </summary>
		public void CopyPart(string srcFileId, string multipartFileId, int partNumber)
		{
			EnsureAuthorized();
			CheckValue(srcFileId, "SrcFileId must be specified when calling this method.", true);
			CheckValue(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();

			BuildApiUrl("b2_copy_part", url);
			ConfigurePrimary();
			base.primaryWriter.StartObject();
			base.WriteString("sourceFileId", srcFileId);
			base.WriteString("largeFileId", multipartFileId);
			this.WriteInt("partNumber", partNumber);
			base.WriteStringWithType("range", Range.GetString(), 2);
			base.primaryWriter.EndObject();
			SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());
		}

		/// <summary>
		/// Creates an application key and returns its id and secret separated by a newline.
		/// capabilities is a comma-separated list sent as a JSON array, a duration of 0 or less
		/// leaves out the expiry, and a prefix needs a bucket id.
		/// </summary>
		public string CreateKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validDuration)
		{
			EnsureAuthorized();
			this.CheckValuePresent(keyName, "KeyName must be specified when calling this method.");
			this.CheckValuePresent(capabilities, "Capabilities cannot be empty.");
			if (GetLength(allowedBucketId) == 0 && GetLength(allowedPrefix) > 0) throw new MailProtocolException(202, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");

			TextBuffer url = new TextBuffer();
			StringList2 capabilityList = new StringList2();
			BuildApiUrl("b2_create_key", url);
			SplitValues(capabilities, ",", capabilityList);
			ConfigurePrimary();
			base.primaryWriter.StartObject();
			base.WriteString("accountId", account.GetAccountId());
			this.WriteArray("capabilities", capabilityList, 2);
			base.WriteString("keyName", keyName);
			if (validDuration > 0L)
			{
				WriteLong("validDurationInSeconds", validDuration);
			}
			base.WriteStringWithType("bucketId", allowedBucketId, 2);
			base.WriteStringWithType("namePrefix", allowedPrefix, 2);
			base.primaryWriter.EndObject();
			SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());

			base.SetAuthorizationValue("/json/applicationKeyId");
			// Example result: the new key id, a newline, then the key itself.
			ScratchBuffer.Assign(GetText());
			ScratchBuffer.AppendChar('\n');

			base.SetAuthorizationValue("/json/applicationKey");
			ScratchBuffer.Append(GetText());

			return ScratchBuffer.GetString();
		}

		/// <summary>
		/// Creates a bucket, with bucketType defaulting to allPrivate, and returns its bucketId;
		/// metadata, if any, goes out as bucketInfo.
		/// </summary>
		public string CreateBucket(string bucketName, string bucketType)
		{
			EnsureAuthorized();
			CheckValue(bucketName, "BucketName must be specified when calling this method.", true);
			if (GetLength(bucketType) == 0) bucketType = "allPrivate";

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_create_bucket", url);

			ConfigurePrimary();
			base.primaryWriter.StartObject();
			base.WriteString("accountId", account.GetAccountId());
			base.WriteString("bucketName", bucketName);
			base.WriteString("bucketType", bucketType);
			this.WriteMetadataObject("bucketInfo", false);
			base.primaryWriter.EndObject();
			SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());

			base.SetAuthorizationValue("/json/bucketId");
			return GetText();
		}

		public void DeleteKey(string keyId)
		{
			EnsureAuthorized();
			CheckValue(keyId, "KeyId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_delete_key", url);
			AddExtraHeader("applicationKeyId", keyId);
			SendRequestText(url.GetString(), 1, "");
		}

		public void DeleteBucket(string bucketId)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_delete_bucket", url);
			AddExtraHeader("accountId", account.GetAccountId());
			AddExtraHeader("bucketId", bucketId);
			SendRequestText(url.GetString(), 1, "");
		}

		/// <summary>
		/// Deletes every version of one exact file name. The prefix listing can also return other
		/// names (a.txt matches a.txt.bak), so CollectFileVersionIds keeps only exact matches, and
		/// the deletes run from the last id collected back to the first.
		/// </summary>
		public void DeleteFileVersion(string bucketId, string fileName)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);
			CheckValue(fileName, "FileName must be specified when calling this method.", true);

			try
			{
				LogEnabled = true;
				ClearLogBuffers();

				StringList2 fileIds = new StringList2();
				TextBuffer url = new TextBuffer();

				CollectFileVersionIds(bucketId, fileName, fileIds);
				
				BuildApiUrl("b2_delete_file_version", url);
				for (int index = fileIds.GetCount() - 1; !(index < 0); index--)
				{
					AddExtraHeader("fileName", fileName);
					AddExtraHeader("fileId", fileIds.GetItem(index));
					SendRequestText(url.GetString(), 1, "");
				}
			}
			finally
			{
				LogEnabled = false;
				CompleteTransfer();
			}
		}

		/// <summary>
		/// The delete call needs both name and id, so the name is first read with b2_get_file_info;
		/// both requests share one log session.
		/// </summary>
		public void DeleteFile(string fileId)
		{
			EnsureAuthorized();
			CheckValue(fileId, "FileId must be specified when calling this method.", true);

			try
			{
				LogEnabled = true;
				ClearLogBuffers();

				FileEntry entry = new FileEntry();

				TextBuffer url = new TextBuffer();

				FetchFileInfo(fileId, entry);

				BuildApiUrl("b2_delete_file_version", url);
				AddExtraHeader("fileName", entry.GetFileName());
				AddExtraHeader("fileId", fileId);
				SendRequestText(url.GetString(), 1, "");
			}
			finally
			{
				LogEnabled = false;
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Downloads by bucket and file name from downloadUrl/file/bucket/name. Without an account
		/// token: DownloadURL and DownloadAuthToken together download with that token and no
		/// authorization, a token without a URL throws, and a URL without a token needs credentials
		/// and authorizes, which also replaces downloadUrl with the server's.
		/// </summary>
		public void WriteString(string bucketName, string fileName)
		{
			if (authToken.GetLength() == 0)
			{
				if (downloadAuthToken.GetLength() > 0 && downloadUrl.GetLength() == 0) throw new MailProtocolException(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
				if (downloadAuthToken.GetLength() == 0 && downloadUrl.GetLength() > 0)
				{
					// Throws only when both credential fields are empty; if one is set, Authorize2
					// reports the missing one.
					if (applicationKeyId.GetLength() == 0 && applicationKey.GetLength() == 0) throw new MailProtocolException(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
					Authorize2();
				}
				if (downloadAuthToken.GetLength() == 0 && downloadUrl.GetLength() == 0)
				{
					Authorize2();
				}
			}
			else if (downloadUrl.GetLength() == 0) throw new MailProtocolException(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
			CheckValue(bucketName, "BucketName must be specified when calling this method.", true);
			CheckValue(fileName, "FileName must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			url.Assign(downloadUrl.GetString());
			url.Append("/file/");
			url.AppendUrlEncoded(bucketName);
			url.AppendChar('/');
			url.AppendUrlEncoded(fileName);

			// tokenKind 1 makes a rejected download token raise 701 instead of clearing authToken.
			if (downloadAuthToken.GetLength() > 0) tokenKind = 1;
			this.StartDownload(url.GetString(), downloadAuthToken.GetLength() > 0 ? downloadAuthToken.GetString() : authToken.GetString());
		}

		/// <summary>
		/// Uses the account token and the API URL, with fileId as a query parameter.
		/// </summary>
		public void DownloadFileById(string fileId)
		{
			EnsureAuthorized();
			CheckValue(fileId, "FileId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_download_file_by_id", url);
			AddExtraHeader("fileId", fileId);
			this.StartDownload(url.GetString(), authToken.GetString());
		}

		/// <summary>
		/// Re-reads one bucket through a filtered b2_list_buckets. Afterwards buckets holds just
		/// that bucket and metadata its bucketInfo, with list and metadata events fired.
		/// </summary>
		public void RefreshBucket(string bucketId)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_buckets", url);
			AddExtraHeader("accountId", account.GetAccountId());
			AddExtraHeader("bucketId", bucketId);
			SendRequestText(url.GetString(), 1, "");
			base.SetAuthorizationValue("/json/buckets");
			// An empty buckets array means the id was not found.
			if (base.GetTotalBytes() == 0) throw new MailProtocolException(600, "Server Error [not_found]: Bucket not found.");

			metadata.Clear();
			buckets.Clear();
			ParseBuckets(true, true);
		}

		/// <summary>
		/// Returns a token limited to a bucket and name prefix; validity runs from 1 second to
		/// 604800 seconds (7 days).
		/// </summary>
		public string GetDownloadAuthorization(string allowedBucketId, string allowedPrefix, int validityDuration)
		{
			EnsureAuthorized();
			this.CheckValuePresent(allowedBucketId, "AllowedBucketId must be specified when calling this method.");
			this.CheckValuePresent(allowedPrefix, "AllowedPrefix must be specified when calling this method.");
			if (validityDuration < 1 || validityDuration > 604800)
			{
				throw new MailProtocolException(202, "ValidityDuration must be a value in the range 1 to 604800, inclusive");
			}

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_get_download_authorization", url);
			AddExtraHeader("bucketId", allowedBucketId);
			AddExtraHeader("fileNamePrefix", allowedPrefix);
			AddExtraHeaderInt("validDurationInSeconds", validityDuration);
			SendRequestText(url.GetString(), 1, "");
			base.SetAuthorizationValue("/json/authorizationToken");
			return GetText();
		}

		/// <summary>
		/// Leaves files with this one entry and metadata with its fileInfo pairs, and fires
		/// FileList and MetadataList for it.
		/// </summary>
		public void GetFileInfo(string fileId)
		{
			EnsureAuthorized();
			CheckValue(fileId, "FileId must be specified when calling this method.", true);

			FileEntry entry = new FileEntry();

			FetchFileInfo(fileId, entry);

			files.Clear();
			files.Add(entry);

			metadata.Clear();
			FireFileList(entry.GetFileId(), entry.GetFileName(), entry.GetBucketId(), entry.GetContentLength(), entry.GetContentType(), entry.GetUploadTimestamp(), entry.GetLastModified(), entry.GetContentSha1(), entry.GetAction());
			// Reads from the b2_get_file_info response still held after FetchFileInfo.
			this.ParseMetadata("/json/fileInfo", entry.GetBucketId(), entry.GetFileId(), metadata);
		}

		public string HideFile(string bucketId, string fileName)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);
			CheckValue(fileName, "FileName must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_hide_file", url);
			AddExtraHeader("bucketId", bucketId);
			AddExtraHeader("fileName", fileName);
			SendRequestText(url.GetString(), 1, "");
			base.SetAuthorizationValue("/json/fileId");
			return GetText();
		}

		/// <summary>
		/// Fetches one page of keys. A non-empty appKeyCursor continues from that key; appKeys is
		/// cleared unless AccumulatePages is on and a cursor was given, and afterwards the cursor
		/// holds the next key id or is empty after the last page.
		/// </summary>
		public void ListKeys()
		{
			EnsureAuthorized();

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_keys", url);
			AddExtraHeader("accountId", account.GetAccountId());
			this.AddExtraHeaderIf((!(maxAppKeyResults == -1)), "maxKeyCount", maxAppKeyResults);
			AddExtraHeaderIfValid("startApplicationKeyId", appKeyCursor.GetString());
			SendRequestText(url.GetString(), 1, "");

			if (!AccumulatePages || appKeyCursor.GetLength() == 0)
			{
				appKeys.Clear();
			}
			ParseKeys();
			if (!this.TryReadValue("/json/nextApplicationKeyId", true, appKeyCursor))
			{
				appKeyCursor.Clear();
			}
		}

		/// <summary>
		/// A key restricted to one bucket lists only that bucket; ListWithMetadata decides whether
		/// bucketInfo is reported through events, and metadata is not filled.
		/// </summary>
		public void ListBuckets()
		{
			EnsureAuthorized();

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_buckets", url);
			AddExtraHeader("accountId", account.GetAccountId());
			AddExtraHeaderIfValid("bucketId", account.GetAllowedBucketId());
			SendRequestText(url.GetString(), 1, "");

			buckets.Clear();
			ParseBuckets(listWithMetadata, false);
		}

		/// <summary>
		/// Listing kind 0: one page of current file names.
		/// </summary>
		public void ListFileNames(string bucketId)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);

			ListFilesCore(0, bucketId);
		}

		/// <summary>
		/// Listing kind 2: one page of all file versions.
		/// </summary>
		public void ListFileVersions(string bucketId)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);

			ListFilesCore(2, bucketId);
		}

		/// <summary>
		/// Listing kind 1: one page of large files started but not finished.
		/// </summary>
		public void ListUnfinishedLargeFiles(string bucketId)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);

			ListFilesCore(1, bucketId);
		}

		/// <summary>
		/// Fires PartList events and fills parts, paging with partNumberCursor and MaxPartResults.
		/// </summary>
		public void ListParts(string multipartFileId)
		{
			EnsureAuthorized();
			CheckValue(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

			ListPartsCore(multipartFileId, maxPartResults, true, parts, partNumberCursor);
		}

		/// <summary>
		/// Sends any operation name under the API URL with the caller's body; it does not call
		/// EnsureAuthorized. Response data goes into requestBody through ProcessRequestData, and
		/// when GetResponseState reports a response its text is passed to OnResponseReceived.
		/// </summary>
		public void CallApi(string httpMethod, string operation, string body)
		{
			int method = ParseHttpMethod(httpMethod, 1);
			if (!(method == 1 || method == 3 || method == 2)) throw new MailProtocolException(202, "HttpMethod must be GET, HEAD, or POST.");
			this.CheckValuePresent(operation, "Operation must be specified when calling this method.");

			TextBuffer url = new TextBuffer();
			BuildApiUrl(operation, url);

			BeginTransferCore(false, -1L, false);
			this.SendRequestBytes(url.GetString(), method, body, false);
			ProcessRequestData(requestBody, false);

			if (base.GetResponseState())
			{
				TextBuffer response = new TextBuffer();
				GetResponseText(response);
				this.OnResponseReceived(response);
			}
		}

		/// <summary>
		/// Returns the id of the new large file; content type defaults to b2/x-auto, and fileInfo
		/// carries metadata and ClientModifiedTime.
		/// </summary>
		public string StartLargeFile(string bucketId, string fileName)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);
			CheckValue(fileName, "FileName must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_start_large_file", url);
			ConfigurePrimary();
			base.primaryWriter.StartObject();
			base.WriteString("bucketId", bucketId);
			base.WriteString("fileName", fileName);
			base.WriteString("contentType", contentType.GetLength() > 0 ? contentType.GetString() : "b2/x-auto");
			this.WriteMetadataObject("fileInfo", false);
			base.primaryWriter.EndObject();
			SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());

			base.SetAuthorizationValue("/json/fileId");
			return GetText();
		}

		/// <summary>
		/// Does nothing when neither a new type nor bucket info is requested. With
		/// updateBucketInfo, bucketInfo is always written, so an empty metadata list goes out as an
		/// empty object; IfRevision, when set, is sent as ifRevisionIs.
		/// </summary>
		public void UpdateBucket(string bucketId, string bucketType, bool updateBucketInfo)
		{
			if (GetLength(bucketType) == 0 && !updateBucketInfo) return;
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);

			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_update_bucket", url);

			ConfigurePrimary();
			base.primaryWriter.StartObject();
			base.WriteString("accountId", account.GetAccountId());
			base.WriteString("bucketId", bucketId);
			base.WriteStringWithType("bucketType", bucketType, 2);

			if (updateBucketInfo)
			{
				this.WriteMetadataObject("bucketInfo", true);
			}
			if (ifRevision.GetLength() > 0)
			{
				WriteLong("ifRevisionIs", ifRevision.ToLong());
			}
			base.primaryWriter.EndObject();
			SendRequestText(url.GetString(), 2, base.primaryWriter.GetJson());
		}

		/// <summary>
		/// Uploads requestBody or the configured source in one request and returns the new file id,
		/// unless simpleUploadLimit is not -1 and the content is longer. Example: a limit of
		/// 200000000 sends a 300000000-byte file through UploadLargeFile and uploads 150000000
		/// bytes directly.
		/// </summary>
		public string UploadFile(string bucketId, string fileName)
		{
			EnsureAuthorized();
			CheckValue(bucketId, "BucketId must be specified when calling this method.", true);
			CheckValue(fileName, "FileName must be specified when calling this method.", true);

			if (!(simpleUploadLimit == -1L))
			{
				ValidateLocalFileReadable();
				long length = GetContentLength(requestBody);
				if (length > simpleUploadLimit)
				{
					return this.UploadLargeFile(bucketId, fileName, length);
				}
			}

			try
			{
				LogEnabled = true;
				ClearLogBuffers();

				TextBuffer uploadUrl = new TextBuffer();
				TextBuffer uploadToken = new TextBuffer();
				TextBuffer encoded = new TextBuffer();

				this.GetUploadUrl(bucketId, false, uploadUrl, uploadToken);
				encoded.AppendUrlEncoded(fileName);
				// The file name and each metadata value are URL-encoded into X-Bz- headers, added
				// through SetCookie.
				this.SetCookie("X-Bz-File-Name", encoded.GetString());
				base.SetContentType(contentType.GetLength() > 0 ? contentType.GetString() : "b2/x-auto");
				this.AddHeaderIfNotEmpty("X-Bz-Info-src_last_modified_millis", clientModifiedTime.GetString());

				MetadataItem item = null;
				for (int index = 0; index < metadata.Count; index++)
				{
					item = (MetadataItem)metadata[index];
					ScratchBuffer.Assign("X-Bz-Info-");
					ScratchBuffer.Append(item.GetName());
					encoded.Clear();
					encoded.AppendUrlEncoded(item.GetValue());
					this.SetCookie(ScratchBuffer.GetString(), encoded.GetString());
				}

				// tokenKind 2 makes a rejected upload URL token raise 702.
				tokenKind = 2;
				UploadContent(uploadUrl.GetString(), uploadToken.GetString(), true);
			}
			finally
			{
				LogEnabled = false;
				CompleteTransfer();
			}

			// Read after the finally block, from the upload response.
			base.SetAuthorizationValue("/json/fileId");
			return GetText();
		}

		/// <summary>
		/// Uploads requestBody as one part of an existing large file, fetching a part URL and token
		/// for this call only; no transform is applied.
		/// </summary>
		public void UploadPart(string multipartFileId, int partNumber)
		{
			EnsureAuthorized();
			CheckValue(multipartFileId, "MultipartFileId must be specified when calling this method.", true);

			try
			{
				LogEnabled = true;
				ClearLogBuffers();

				TextBuffer uploadUrl = new TextBuffer();
				TextBuffer uploadToken = new TextBuffer();
				this.GetUploadUrl(multipartFileId, true, uploadUrl, uploadToken);
				AddRequestHeaderInt("X-Bz-Part-Number", partNumber);
				tokenKind = 2;
				UploadContent(uploadUrl.GetString(), uploadToken.GetString(), false);
			}
			finally
			{
				LogEnabled = false;
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Writes name: {…} from metadata; for fileInfo it writes ClientModifiedTime first as
		/// src_last_modified_millis. Unless always is true, nothing is written when the object
		/// would be empty. Example: bucketInfo with no metadata and always false writes nothing.
		/// </summary>
		void WriteMetadataObject(string name, bool always)
		{
			bool includeModified = (this.CompareOrdinal("fileInfo", name) == 0 && clientModifiedTime.GetLength() > 0);
			if (!always && metadata.Count == 0 && !includeModified) return;
			base.primaryWriter.WriteName(name);
			base.primaryWriter.StartObject();
			if (includeModified)
			{
				base.WriteString("src_last_modified_millis", clientModifiedTime.GetString());
			}
			MetadataItem item = null;
			for (int index = 0; index < metadata.Count; index++)
			{
				item = (MetadataItem)metadata[index];
				base.WriteString(item.GetName(), item.GetValue());
			}
			base.primaryWriter.EndObject();
		}

		/// <summary>
		/// Authorizes only without an account token; OnResponseError empties it on a rejected
		/// token, so the next call authorizes again.
		/// </summary>
		void EnsureAuthorized()
		{
			if (authToken.GetLength() == 0) Authorize2();
		}

		/// <summary>
		/// Example: apiUrl X and b2_list_buckets give X/b2api/v2/b2_list_buckets.
		/// </summary>
		void BuildApiUrl(string operation, TextBuffer url)
		{
			url.Assign(apiUrl.GetString());
			url.Append("/b2api/");
			url.Append("v2");
			url.AppendChar('/');
			url.Append(operation);
		}

		/// <summary>
		/// Shared download path: adds a Range header when one is built, sends the request with the
		/// given token, calls RestartTransfer whether or not sending succeeded, then hands the data
		/// to ProcessRequestData with requestBody.
		/// </summary>
		void StartDownload(string url, string token)
		{
			BuildRangeHeader(ScratchBuffer);
			this.AddHeaderIfNotEmpty("Range", ScratchBuffer.GetString());

			try
			{
				ResumeDownloadIfNeeded(true);
				Download(true);
				base.SetAuthorization(token);
				this.SendRequestBytes(url, 1, "", false);
			}
			finally
			{
				this.RestartTransfer();
			}

			ProcessRequestData(requestBody, true);
		}

		/// <summary>
		/// Probes a file by name against downloadUrl with method code 3; any MailProtocolException,
		/// including auth or server errors, gives false.
		/// </summary>
		protected internal bool VerifyFileExists(string bucketName, string fileName)
		{
			TextBuffer url = new TextBuffer();
			url.Assign(downloadUrl.GetString());
			url.Append("/file/");
			url.AppendUrlEncoded(bucketName);
			url.AppendChar('/');
			url.AppendUrlEncoded(fileName);

			try
			{
				SendRequestText(url.GetString(), 3, "");
				return true;
			}
			catch (MailProtocolException)
			{
			}
			return false;
		}

		void ComputeSha1(string fileName, ByteBuffer4 data, TextBuffer hash)
		{
			ComputeFileHash("sha1", fileName, data, requestBody, false, false, hash);
		}

		/// <summary>
		/// Leaves the file info response parsed, so callers can read more paths from it afterwards.
		/// </summary>
		void FetchFileInfo(string fileId, FileEntry entry)
		{
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_get_file_info", url);
			AddExtraHeader("fileId", fileId);
			SendRequestText(url.GetString(), 1, "");
			ParseFileEntry("/json", entry);
		}

		/// <summary>
		/// Common paging for the three listing kinds. A cursor is used only when the previous
		/// listing had the same kind, results replace files unless AccumulatePages is on and the
		/// call continues the same kind, and the kind's cursor is refreshed from the response or
		/// cleared when the listing is complete.
		/// </summary>
		void ListFilesCore(int kind, string bucketId)
		{
			TextBuffer url = new TextBuffer();

			bool continuing = (lastListKind == kind && ((kind == 2 && fileVersionCursor.GetLength() > 0) || fileNameCursor.GetLength() > 0));
			// A key restricted to a name prefix forces that prefix when none is set, and the value
			// stays in namePrefix.
			if (GetLength(account.GetAllowedNamePrefix()) > 0 && namePrefix.GetLength() == 0)
			{
				namePrefix.Assign(account.GetAllowedNamePrefix());
			}
			AddExtraHeader("bucketId", bucketId);
			// The unfinished large file listing takes namePrefix; the others take prefix.
			AddExtraHeaderIfValid((kind == 1 ? "namePrefix" : "prefix"), namePrefix.GetString());

			switch (kind)
			{
			case 0:
				BuildApiUrl("b2_list_file_names", url);
				AddExtraHeaderIfValid("delimiter", delimiter.GetString());
				this.AddExtraHeaderIf((!(maxResults == -1)), "maxFileCount", maxResults);
				if (continuing)
				{
					AddExtraHeader("startFileName", fileNameCursor.GetString());
				}
				break;

			case 1:
				BuildApiUrl("b2_list_unfinished_large_files", url);
				if (continuing)
				{
					AddExtraHeader("startFileId", fileNameCursor.GetString());
				}
				break;

			case 2:
				BuildApiUrl("b2_list_file_versions", url);
				AddExtraHeaderIfValid("delimiter", delimiter.GetString());
				this.AddExtraHeaderIf((!(maxResults == -1)), "maxFileCount", maxResults);
				if (continuing)
				{
					StringList2 cursorParts = new StringList2();
					// The cursor holds name or name<#[|]#>id; startFileId is sent only when both
					// parts are present.
					SplitValues(fileVersionCursor.GetString(), "<#[|]#>", cursorParts);
					AddExtraHeader("startFileName", cursorParts.GetItem(0));
					AddExtraHeaderStringIf((cursorParts.GetCount() == 2), "startFileId", cursorParts.GetItem(1));
				}
				break;
			}
			SendRequestText(url.GetString(), 1, "");

			// Example: two ListFileNames calls with AccumulatePages on; the first has no cursor
			// and clears, the second continues and appends.
			if (!(AccumulatePages && lastListKind == kind) || !continuing)
			{
				files.Clear();
			}
			ParseFiles();

			switch (kind)
			{
			case 0:
				if (!this.TryReadValue("/json/nextFileName", true, fileNameCursor))
				{
					fileNameCursor.Clear();
				}
				break;

			case 1:
				if (!this.TryReadValue("/json/nextFileId", true, fileNameCursor))
				{
					fileNameCursor.Clear();
				}
				break;

			case 2:
				if (this.TryReadValue("/json/nextFileName", true, fileVersionCursor))
				{
					// The next file id is added only when present and not null, giving the
					// two-field cursor read above.
					if (base.HasPath("/json/nextFileId") && !IsNullLiteral())
					{
						fileVersionCursor.Append("<#[|]#>");
						fileVersionCursor.Append(GetText());
					}
				}
				else
				{
					fileVersionCursor.Clear();
				}
				break;
			}
			lastListKind = kind;
		}

		/// <summary>
		/// Pages through all versions under the file name used as a prefix, 10000 per page,
		/// collecting ids whose name matches exactly; paging stops once neither nextFileName nor
		/// nextFileId is returned.
		/// </summary>
		void CollectFileVersionIds(string bucketId, string fileName, StringList2 fileIds)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer nextFileName = new TextBuffer();
			TextBuffer nextFileId = new TextBuffer();

			BuildApiUrl("b2_list_file_versions", url);
			bool more;
			do
			{
				AddExtraHeader("bucketId", bucketId);
				AddExtraHeaderInt("maxFileCount", 10000);
				AddExtraHeader("prefix", fileName);
				AddExtraHeaderIfValid("startFileName", nextFileName.GetString());
				AddExtraHeaderIfValid("startFileId", nextFileId.GetString());
				SendRequestText(url.GetString(), 1, "");

				base.SetAuthorizationValue("/json/files");
				int count = base.GetTotalBytes();
				// Response array positions count from 1.
				int index = 1;
				while (!(index > count))
				{
					AppendIndexed("/json/files", index, "/fileName");
					if (this.CompareOrdinal(fileName, GetText()) == 0)
					{
						AppendIndexed("/json/files", index, "/fileId");
						fileIds.Add(GetText());
					}
					index++;
				}
				if (!this.TryReadValue("/json/nextFileName", true, nextFileName))
				{
					nextFileName.Clear();
				}
				if (!this.TryReadValue("/json/nextFileId", true, nextFileId))
				{
					nextFileId.Clear();
				}
				more = (nextFileName.GetLength() > 0 || nextFileId.GetLength() > 0);
			}
			while (more);
		}

		/// <summary>
		/// Reads one page of b2_list_parts into target, with cursor as the starting part number.
		/// target is cleared on the first page, and on every page when events fire without
		/// AccumulatePages; afterwards cursor holds nextPartNumber or is empty.
		/// </summary>
		void ListPartsCore(string multipartFileId, int maxCount, bool fireEvents, ObjectList2 target, TextBuffer cursor)
		{
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_parts", url);
			AddExtraHeader("fileId", multipartFileId);
			this.AddExtraHeaderIf((cursor.GetLength() > 0), "startPartNumber", cursor.ToInt());
			this.AddExtraHeaderIf((!(maxCount == -1)), "maxPartCount", maxCount);
			SendRequestText(url.GetString(), 1, "");

			if (!(!fireEvents || AccumulatePages) || cursor.GetLength() == 0)
			{
				target.Clear();
			}
			ParseParts(fireEvents, target);
			if (!this.TryReadValue("/json/nextPartNumber", true, cursor))
			{
				cursor.Clear();
			}
		}

		/// <summary>
		/// apiUrl and downloadUrl are required and their absence throws 600; the other fields are
		/// optional, and null allowed values are skipped.
		/// </summary>
		void ParseAuthorizationResponse()
		{
			if (!TryReadString("/json/apiUrl", apiUrl) || !TryReadString("/json/downloadUrl", downloadUrl)) throw new MailProtocolException(600, "The server's response did not include the required information.");
			if (base.HasPath("/json/accountId"))
			{
				account.SetAccountId(GetText());
			}
			if (base.HasPath("/json/allowed/bucketId") && !IsNullLiteral())
			{
				account.SetAllowedBucketId(GetText());
			}
			if (base.HasPath("/json/allowed/bucketName") && !IsNullLiteral())
			{
				account.SetAllowedBucketName(GetText());
			}
			if (base.HasPath("/json/allowed/namePrefix") && !IsNullLiteral())
			{
				account.SetAllowedNamePrefix(GetText());
			}
			if (base.HasPath("/json/authorizationToken"))
			{
				account.SetAuthorizationToken(GetText());
				// Kept both in the account record and in authToken, which EnsureAuthorized checks.
				authToken.Assign(GetText());
			}
			if (base.HasPath("/json/allowed/capabilities"))
			{
				StringList2 values = new StringList2();
				this.CopyChildrenTo(values);
				this.JoinValues(values, ",", ScratchBuffer);
				account.SetCapabilities(ScratchBuffer.GetString());
			}
			if (base.HasPath("/json/absoluteMinimumPartSize"))
			{
				account.SetAbsoluteMinimumPartSize(ReadLong());
			}
			if (base.HasPath("/json/recommendedPartSize"))
			{
				long partSize = ReadLong();
				account.SetRecommendedPartSize(partSize);
				// Part-size defaults apply only while FragmentSize is unset or credentials
				// changed, so a caller's size survives re-authorization. Example: 100000000 gives
				// FragmentSize 100000000 and limit 200000000; 3000000000 clamps FragmentSize to
				// 2147483647 while the limit becomes 6000000000.
				if (base.FragmentSize == -1 || credentialsChanged)
				{
					base.FragmentSize = partSize > 2147483647L ? 2147483647 : (int)partSize;
					simpleUploadLimit = 2L*partSize;
					credentialsChanged = false;
				}
			}
		}

		/// <summary>
		/// Builds an AppKeyEntry from the fields present in each keys element and fires AppKeyList;
		/// it appends to appKeys and leaves clearing to ListKeys.
		/// </summary>
		void ParseKeys()
		{
			StringList2 values = new StringList2();
			base.SetAuthorizationValue("/json/keys");
			TextBuffer path = new TextBuffer();

			for (int count = base.GetTotalBytes(), index = 1; !(index > count); index++)
			{
				this.AppendIndex("/json/keys", index);
				// Each field lookup below is made relative to this saved element path.
				path.Assign(base.GetXPath());

				AppKeyEntry key = new AppKeyEntry();
				if (HasPathWithSuffix(path.GetString(), "/bucketId"))
				{
					key.SetBucketId(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/namePrefix"))
				{
					key.SetNamePrefix(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/capabilities"))
				{
					this.CopyChildrenTo(values);
					this.JoinValues(values, ",", ScratchBuffer);
					key.SetCapabilities(ScratchBuffer.GetString());
				}
				if (HasPathWithSuffix(path.GetString(), "/expirationTimestamp"))
				{
					key.SetExpirationTimestamp(ReadLong());
				}
				if (HasPathWithSuffix(path.GetString(), "/applicationKeyId"))
				{
					key.SetKeyId(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/keyName"))
				{
					key.SetKeyName(GetText());
				}

				appKeys.Add(key);
				FireAppKeyList(key.GetKeyId(), key.GetKeyName(), key.GetBucketId(), key.GetNamePrefix(), key.GetCapabilities(), key.GetExpirationTimestamp());
			}
		}

		/// <summary>
		/// withInfo reports bucketInfo through MetadataList events, and collectMetadata also stores
		/// it in metadata; buckets is appended to, so callers clear it first.
		/// </summary>
		void ParseBuckets(bool withInfo, bool collectMetadata)
		{
			base.SetAuthorizationValue("/json/buckets");
			TextBuffer path = new TextBuffer();
			for (int count = base.GetTotalBytes(), index = 1; !(index > count); index++)
			{
				this.AppendIndex("/json/buckets", index);
				path.Assign(base.GetXPath());

				BucketInfo bucket = new BucketInfo();

				if (HasPathWithSuffix(path.GetString(), "/bucketId"))
				{
					bucket.SetBucketId(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/bucketType"))
				{
					bucket.SetBucketType(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/bucketName"))
				{
					bucket.SetBucketName(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/revision"))
				{
					bucket.SetRevision(ReadLong());
				}
				buckets.Add(bucket);
				FireBucketList(bucket.GetBucketId(), bucket.GetBucketName(), bucket.GetBucketType(), bucket.GetRevision());

				// Only a non-empty bucketInfo is read.
				if (withInfo && HasPathWithSuffix(path.GetString(), "/bucketInfo") && base.GetTotalBytes() > 0)
				{
					path.Assign(base.GetXPath());
					this.ParseMetadata(path.GetString(), bucket.GetBucketId(), "", collectMetadata ? metadata : null);
				}
			}
		}

		/// <summary>
		/// Appends an entry per element of files and fires FileList; with ListWithMetadata,
		/// fileInfo pairs are reported through MetadataList events only.
		/// </summary>
		void ParseFiles()
		{
			base.SetAuthorizationValue("/json/files");
			TextBuffer path = new TextBuffer();
			for (int count = base.GetTotalBytes(), index = 1; !(index > count); index++)
			{
				this.AppendIndex("/json/files", index);
				path.Assign(base.GetXPath());

				FileEntry entry = new FileEntry();
				ParseFileEntry(path.GetString(), entry);
				files.Add(entry);
				FireFileList(entry.GetFileId(), entry.GetFileName(), entry.GetBucketId(), entry.GetContentLength(), entry.GetContentType(), entry.GetUploadTimestamp(), entry.GetLastModified(), entry.GetContentSha1(), entry.GetAction());

				if (listWithMetadata && HasPathWithSuffix(path.GetString(), "/fileInfo") && base.GetTotalBytes() > 0)
				{
					path.Assign(base.GetXPath());
					this.ParseMetadata(path.GetString(), entry.GetBucketId(), entry.GetFileId(), null);
				}
			}
		}

		/// <summary>
		/// Fills entry from the fields under path, leaving absent ones at their defaults. Null
		/// values are skipped for content type, id, MD5 and modification time, and a contentSha1 of
		/// none, in any letter case, is not stored.
		/// </summary>
		void ParseFileEntry(string path, FileEntry entry)
		{
			if (HasPathWithSuffix(path, "/bucketId"))
			{
				entry.SetBucketId(GetText());
			}
			if (HasPathWithSuffix(path, "/contentType") && !IsNullLiteral())
			{
				entry.SetContentType(GetText());
			}
			if (HasPathWithSuffix(path, "/uploadTimestamp"))
			{
				entry.SetUploadTimestamp(ReadLong());
			}
			if (HasPathWithSuffix(path, "/fileId") && !IsNullLiteral())
			{
				entry.SetFileId(GetText());
			}
			if (HasPathWithSuffix(path, "/action"))
			{
				entry.SetAction(GetText());
			}
			if (HasPathWithSuffix(path, "/contentMd5") && !IsNullLiteral()) {
			    entry.SetContentMd5(GetText());
			}
			// Uploads here set src_last_modified_millis from ClientModifiedTime.
			if (HasPathWithSuffix(path, "/fileInfo/src_last_modified_millis") && !IsNullLiteral())
			{
				entry.SetLastModified(ReadLong());
			}
			if (HasPathWithSuffix(path, "/fileName"))
			{
				entry.SetFileName(GetText());
			}
			if (HasPathWithSuffix(path, "/contentSha1") && !IsNullLiteral() && CompareIgnoreCase("none", GetText()) != 0)
			{
				entry.SetContentSha1(GetText());
			}
			if (HasPathWithSuffix(path, "/contentLength"))
			{
				entry.SetContentLength(ReadLong());
			}
		}

		/// <summary>
		/// Walks the children under path. Each name and value goes to target when one is given, and
		/// MetadataList fires when ownerId is non-empty; fileId is empty for bucket metadata.
		/// </summary>
		void ParseMetadata(string path, string ownerId, string fileId, ObjectList2 target)
		{
			bool fireEvents = GetLength(ownerId) > 0;
			base.SetAuthorizationValue(path);
			for (int count = base.GetTotalBytes(), index = 1; !(index > count); index++)
			{
				this.AppendIndex(path, index);

				if (target != null)
				{
					MetadataItem item = new MetadataItem();
					item.SetName(ResetState());
					item.SetValue(GetText());
					target.Add(item);
				}
				if (fireEvents)
				{
					FireMetadataList(ownerId, fileId, ResetState(), GetText());
				}
			}
		}

		/// <summary>
		/// Builds a PartEntry per element of parts, appending to target, and fires PartList only
		/// when asked.
		/// </summary>
		void ParseParts(bool fireEvents, ObjectList2 target)
		{
			base.SetAuthorizationValue("/json/parts");
			TextBuffer path = new TextBuffer();
			for (int count = base.GetTotalBytes(), index = 1; !(index > count); index++)
			{
				this.AppendIndex("/json/parts", index);
				path.Assign(base.GetXPath());

				PartEntry part = new PartEntry();
				if (HasPathWithSuffix(path.GetString(), "/uploadTimestamp"))
				{
					part.SetUploadTimestamp(ReadLong());
				}
				if (HasPathWithSuffix(path.GetString(), "/contentMd5") && !IsNullLiteral())
				{
					part.SetContentMd5(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/partNumber"))
				{
					part.SetPartNumber(ReadInt());
				}
				if (HasPathWithSuffix(path.GetString(), "/contentSha1"))
				{
					part.SetContentSha1(GetText());
				}
				if (HasPathWithSuffix(path.GetString(), "/contentLength"))
				{
					part.SetContentLength(ReadLong());
				}

				target.Add(part);
				if (fireEvents)
				{
					// The part's file id is read only for the event; PartEntry does not keep it.
					FirePartList(part.GetPartNumber(), HasPathWithSuffix(path.GetString(), "/fileId") ? GetText() : "", part.GetContentLength(), part.GetUploadTimestamp(), part.GetContentSha1());
				}
			}
		}

		/// <summary>
		/// Gets an upload URL for a bucket, or a part upload URL for a large file id, and returns
		/// URL and token. url first holds the API address and is then overwritten with the returned
		/// upload URL.
		/// </summary>
		void GetUploadUrl(string id, bool forPart, TextBuffer url, TextBuffer token)
		{
			BuildApiUrl(forPart ? "b2_get_upload_part_url" : "b2_get_upload_url", url);
			AddExtraHeader(forPart ? "fileId" : "bucketId", id);
			SendRequestText(url.GetString(), 1, "");

			base.SetAuthorizationValue("/json/uploadUrl");
			url.Assign(GetText());
			base.SetAuthorizationValue("/json/authorizationToken");
			token.Assign(GetText());
		}

		/// <summary>
		/// Starts a new large file unless largeFileId is set from a resumable state, sends the
		/// remaining bytes in fragments, finishes the file and returns its id. Parts go out through
		/// OnFragmentData, driven by RunFragmentedTransfer from StartByte. On success all resume
		/// state is cleared; on failure it is kept for GetResumableUploadState.
		/// </summary>
		string UploadLargeFile(string bucketId, string fileName, long length)
		{
			TextBuffer tempFile = new TextBuffer();
			bool tempCreated = false;

			try
			{
				LogEnabled = true;
				ClearLogBuffers();

				bool resuming = largeFileId.GetLength() > 0;
				if (!resuming)
				{
					largeFileId.Assign(this.StartLargeFile(bucketId, fileName));
					nextPartNumber = 1;
				}
				// Skipped when StartByte already reaches the length, so a resumed upload whose
				// parts were all sent is only finished.
				if (StartByte < length)
				{
					// When encryption is required, the data is first transformed into a temp file
					// and that file's length replaces the original.
					if ((length > 0L || UploadStream != null) && this.IsEncryptionRequired())
					{
						WriteLocalFileName(tempFile);
						this.TransformData(tempFile.GetString(), true, requestBody, UploadStream);
						tempCreated = true;
						length = GetFileLength(tempFile.GetString());
					}
					if (uploadPartUrl.GetLength() == 0 || uploadPartAuthToken.GetLength() == 0)
					{
						this.GetUploadUrl(largeFileId.GetString(), true, uploadPartUrl, uploadPartAuthToken);
					}
					RunFragmentedTransfer(length, requestBody, tempFile.GetString());
				}

				this.FinishLargeFile(largeFileId.GetString());
				// The id is copied out before the fields are cleared.
				ScratchBuffer.Assign(largeFileId.GetString());
				StartByte = 0L;
				nextPartNumber = 0;
				uploadPartUrl.Clear();
				uploadPartAuthToken.Clear();
				largeFileId.Clear();

				return ScratchBuffer.GetString();
			}
			finally
			{
				LogEnabled = false;
				if (tempCreated) DeleteFileQuietly(tempFile.GetString());
				CompleteTransfer();
			}
		}
		
		/// <summary>
		/// Single-request upload of requestBody, the upload stream, or a transformed temp file. The
		/// SHA-1 header is computed after any transform, over the bytes actually sent, and the temp
		/// file is deleted whether or not the upload succeeds.
		/// </summary>
		void UploadContent(string url, string token, bool allowTransform)
		{
			ValidateLocalFileReadable();

			TextBuffer tempFile = new TextBuffer();
			bool tempCreated = false;

			long length = GetContentLength(requestBody);
			if (allowTransform && (length > 0L || UploadStream != null) && this.IsEncryptionRequired())
			{
				WriteLocalFileName(tempFile);
				this.TransformData(tempFile.GetString(), true, requestBody, UploadStream);
				tempCreated = true;
				length = GetFileLength(tempFile.GetString());
			}

			try
			{
				BeginFragmentProgress(length);
				this.ComputeSha1(tempFile.GetString(), null, ScratchBuffer);
				this.SetCookie("X-Bz-Content-Sha1", ScratchBuffer.GetString());

				base.SetAuthorization(token);
				// When TryTransferFile returns true the bytes in requestBody are posted; otherwise
				// an empty text body is passed.
				bool sendBody = TryTransferFile(tempFile.GetString());
				if (sendBody)
				{
					SendRequestRaw(url, 2, requestBody.GetBytes(), requestBody.GetLength(), true);
				}
				else
				{
					SendRequestText(url, 2, "");
				}
			}
			finally
			{
				this.EndProgress();
				if (tempCreated) DeleteFileQuietly(tempFile.GetString());
			}
		}

		/// <summary>
		/// Called per fragment of a large upload. On error 702, from a rejected part or upload
		/// token or a busy server, it fetches a new part URL and token and retries the same
		/// fragment once; other errors and a second failure propagate. UploadFragment advances the
		/// part number only on success, so the retry reuses it.
		/// </summary>
		protected internal override void OnFragmentData(ByteBuffer4 data, long offset)
		{
			TextBuffer hash = new TextBuffer();

			try
			{
				this.ComputeSha1("", data, hash);
				UploadFragment(data, hash.GetString());
			}
			catch (MailProtocolException ex)
			{
				if (ex.GetErrorCode() == 702)
				{
					// With retryingPart set, CompleteTransfer clears only RequestHeaders and
					// customParams instead of calling the base version.
					retryingPart = true;
					CompleteTransfer();
					this.GetUploadUrl(largeFileId.GetString(), true, uploadPartUrl, uploadPartAuthToken);
					UploadFragment(data, hash.GetString());
				}
				else throw;
			}
			finally
			{
				retryingPart = false;
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Sends one part with the cached part URL and token. StartByte and nextPartNumber advance
		/// only after the request returns, so a saved resumable state counts only sent parts.
		/// Example: from 0, after parts 1 and 2 of 100 bytes each, StartByte is 200 and
		/// nextPartNumber 3.
		/// </summary>
		void UploadFragment(ByteBuffer4 data, string hash)
		{
			tokenKind = 3;
			base.SetAuthorization(uploadPartAuthToken.GetString());
			AddRequestHeaderInt("X-Bz-Part-Number", nextPartNumber);
			this.SetCookie("X-Bz-Content-Sha1", hash);
			SendRequestRaw(uploadPartUrl.GetString(), 2, data.GetBytes(), data.GetLength(), true);
			StartByte += data.GetLength();
			nextPartNumber++;
		}

		/// <summary>
		/// Builds the final URL: custom params, then any query already in url, are moved into
		/// ExtraHeaders, and every ExtraHeaders pair is then appended URL-encoded as ?a=1&amp;b=2.
		/// </summary>
		void BuildRequestUrl(string url, TextBuffer target)
		{
			target.Assign(url);
			target.Normalize();

			for (int paramIndex = 0; paramIndex < customParams.Count; paramIndex++)
			{
				TextPair param = (TextPair)customParams[paramIndex];
				AddExtraHeader(param.GetName(), param.GetValue());
			}

			int queryStart = target.IndexOf('?');
			if (queryStart > -1)
			{
				StringList2 pairs = new StringList2();
				SplitValues(target.Substring(queryStart + 1), "&", pairs);
				target.Slice(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				
				int pairIndex = 0;
				while (pairIndex < pairs.GetCount())
				{
					name.Assign(pairs.GetItem(pairIndex));
					int equals = name.IndexOf('=');
					bool add = true;
					// Example: a=b gives name a and value b; a and a= give name a with an empty
					// value; =b has no name and is dropped.
					if (equals < 0 || !(equals < name.GetLength() - 1))
					{
						value.Clear();
						if (equals > 0) name.Slice(0, equals);
					}
					else if (equals > 0)
					{
						value.Assign(name.Substring(equals + 1));
						name.Slice(0, equals);
					}
					else add = false;
					if (add) AddExtraHeader(name.GetString(), value.GetString());
					pairIndex++;
				}
			}

			for (int headerIndex = 0; headerIndex < ExtraHeaders.Count; headerIndex++)
			{
				TextPair header = (TextPair)ExtraHeaders[headerIndex];
				target.AppendChar(headerIndex > 0 ? '&' : '?');
				target.AppendUrlEncoded(header.GetName());
				target.AppendChar('=');
				target.AppendUrlEncoded(header.GetValue());
			}
		}

		protected internal void ParseResponseHeaders()
		{
			TextBuffer line = new TextBuffer();
			LineReader2 reader = new LineReader2();
			HeaderLine header = null;

			reader.SetText(customHeaders.GetString(), "\r\n");
			reader.SetSkipEmpty(true);

			while (reader.MoveNext())
			{
				line.Assign(reader.GetLine());

				int colon = line.IndexOf(':');
				if (!(colon < 0))
				{
					header = new HeaderLine();
					header.SetNameAt(line.GetString(), colon);
					line.RemoveStart(colon + 1);
					line.TrimText();
					header.SetValue(line.GetString());
					this.RequestHeaders.Add(header);
				}
				else if (header != null)
				{
					line.TrimText();
					header.AppendValue(" ");
					header.AppendValue(line.GetString());
				}
			}
		}

		/// <summary>
		/// Serializes RequestHeaders back into Name: value lines ending in CRLF for
		/// SetOtherHeaders.
		/// </summary>
		void ApplyCustomHeaders()
		{
			TextBuffer headers = new TextBuffer();

			TextPair header = null;
			for (int index = 0; index < this.RequestHeaders.Count; index++)
			{
				header = (TextPair)this.RequestHeaders[index];
				headers.Append(header.GetName());
				headers.Append(": ");
				headers.Append(header.GetValue());
				headers.Append("\r\n");
			}

			base.SetOtherHeaders(headers.GetString());
		}

		/// <summary>
		/// Final step of each request sent through this override: attaches authToken when tokenKind
		/// is 0, builds the URL, turns the header text into headers, posts length bytes of data and
		/// performs the request. A negative length means the whole array.
		/// </summary>
		protected internal override void SendRequestRaw(string url, int method, byte[] data, int length, bool flag)
		{
			if (length < 0) length = data.Length;
			TextBuffer fullUrl = new TextBuffer();

			try
			{
				if (tokenKind == 0)
				{
					SetAuthorization(authToken.GetString());
				}

				BuildRequestUrl(url, fullUrl);
				ParseResponseHeaders();
				ApplyCustomHeaders();
				SetUrl(fullUrl.GetString());

				this.AppendPostData(data, 0, length);
				PerformRequest(method, flag);
			}
			finally
			{
				// Log buffers survive only while a multi-request operation has LogEnabled set;
				// transfer state is reset after every request, successful or not.
				if (!LogEnabled) ClearLogBuffers();
				this.LogTransferDetails();
				CompleteTransfer();
			}
		}

		/// <summary>
		/// Resets per-request state: tokenKind returns to 0 and the credentials, authorization,
		/// content type, other headers and range are emptied. During a part retry the base reset is
		/// replaced by clearing only RequestHeaders and customParams.
		/// </summary>
		protected internal override void CompleteTransfer()
		{
			tokenKind = 0;
			if (retryingPart)
			{
				this.RequestHeaders.Clear();
				customParams.Clear();
			}
			else base.CompleteTransfer();
			base.SetUsername("");
			base.SetPassword("");
			base.SetAuthorization("");
			base.SetContentType("");
			base.SetOtherHeaders("");
			base.SetRange("");
		}

		/// <summary>
		/// Turns an error body into Server Error [code]: message, or a fixed text when it cannot be
		/// parsed, and throws a MailProtocolException coded from that text. Token errors come
		/// first: tokenKind 0 clears authToken (700), 1 gives 701, 2 gives 702, 3 clears the part
		/// URL and token (702), and -1 gives 700 with nothing cleared.
		/// </summary>
		protected internal override void OnResponseError(TextBuffer response)
		{
			TextBuffer message = new TextBuffer();

			base.ConfigureSecondary();
			try
			{
				base.secondaryWriter.SetInput(response.GetString());
				base.secondaryWriter.Parse();
				base.secondaryWriter.SetPath("/json/code");
				message.Format("Server Error [%s]", new object[]{GetText()});
				if (base.HasPath("/json/message") && !IsNullLiteral())
				{
					message.AppendFormat(": %s", new object[]{GetText()});
				}
			}
			catch (Exception)
			{
				message.Assign("Unable to parse the response error from the received data.");
			}

			if (message.Contains("bad_auth_token") || message.Contains("expired_auth_token"))
			{
				int errorCode = 700;
				switch (tokenKind)
				{
				case 0:
					authToken.Clear();
					break;

				case 1:
					errorCode = 701;
					break;

				case 3:
					uploadPartAuthToken.Clear();
					uploadPartUrl.Clear();
					errorCode = 702;
					break;

				case 2:
					errorCode = 702;
					break;
				}
				throw new MailProtocolException(errorCode, message.GetString());
			}
			// Example: code service_unavailable with a message containing busy gives 702, which
			// OnFragmentData retries once.
			if (message.Contains("service_unavailable") && message.Contains("busy"))
			{
				throw new MailProtocolException(702, message.GetString());
			}
			// Remaining texts containing unauthorized or unsupported give 603; anything else gives
			// 600.
			if (message.Contains("unauthorized") || message.Contains("unsupported"))
			{
				throw new MailProtocolException(603, message.GetString());
			}
			throw new MailProtocolException(600, message.GetString());
		}


		/// <summary>
		/// Arguments are forwarded with capabilities third, ahead of bucket id and prefix.
		/// </summary>
		public void FireAppKeyList(string keyId, string keyName, string bucketId, string prefix, string capabilities, long expirationTimestamp)
		{
			if (listEvents != null)
			{
				listEvents.FireAppKeyList(keyId, keyName, capabilities, bucketId, prefix, expirationTimestamp);
			}
		}

		public void FireBucketList(string bucketId, string bucketName, string bucketType, long revision)
		{
			if (listEvents != null)
			{
				listEvents.FireBucketList(bucketId, bucketName, bucketType, revision);
			}
		}

		public void FireFileList(string fileId, string fileName, string bucketId, long size, string mimeType, long uploadTimestamp, long lastModified, string contentSha1, string action)
		{
			if (listEvents != null)
			{
				listEvents.FireFileList(fileId, fileName, bucketId, size, mimeType, uploadTimestamp, lastModified, contentSha1, action);
			}
		}

		/// <summary>
		/// interrupt is an array, so a value the handler writes into it is seen by the caller.
		/// </summary>
		public override void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			if (listEvents != null)
			{
				listEvents.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
			}
		}

		public void FireMetadataList(string ownerId, string fileId, string name, string value)
		{
			if (listEvents != null)
			{
				listEvents.FireMetadataList(ownerId, fileId, name, value);
			}
		}

		public void FirePartList(int partNumber, string fileId, long size, long uploadTimestamp, string contentSha1)
		{
			if (listEvents != null)
			{
				listEvents.FirePartList(partNumber, fileId, size, uploadTimestamp, contentSha1);
			}
		}
	}
}
