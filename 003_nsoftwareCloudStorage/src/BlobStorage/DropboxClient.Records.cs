using System;
using System.Text;
using System.Threading.Tasks;
#pragma warning disable 1591

namespace BlobStorage
{
#if DROPBOX_ASYNC_ENGINE
	internal partial class DropboxClient : ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents
	{
		protected internal async System.Threading.Tasks.Task UploadFileAsync(long length, string id)
		{
			try
			{
				BeginProgressOnce(length);
				bool prepared = await TryPrepareSourceAsync(id);
				if (prepared)
				{
					await this.SendRequest("https://content.dropboxapi.com/2/files/upload", 2, UploadBuffer.GetBytes(), UploadBuffer.GetLength(), true);
				}
				else
				{
					await this.SendHeaderAsync("https://content.dropboxapi.com/2/files/upload", 2, "");
				}
			}
			finally
			{
				EndProgress();
			}
		}
		protected internal async System.Threading.Tasks.Task UploadSessionChunkAsync(ByteBuffer3 data, long offset)
		{
			bool isNewSession = (UploadSessionId.GetLength() == 0);
			if (!isNewSession)
			{
				TextBuffer3 argument = new TextBuffer3();
				argument.Format(
                    "{\"cursor\":{\"session_id\":\"%s\",\"offset\":%lld}}", 
                    UploadSessionId.GetText(), StartByte);
				SetExtraHeader("arg", argument.GetText());
				argument = null;
			}
			await this.SendRequest((isNewSession ? "https://content.dropboxapi.com/2/files/upload_session/start" : "https://content.dropboxapi.com/2/files/upload_session/append_v2"),
                2, data.GetBytes(), data.GetLength(), isNewSession);
			if (isNewSession)
			{
				if (!await ExtractHeader("/json/session_id"))
				{
					throw new MailException(600, "Failed to create upload session.");
				}
				else
				{
					UploadSessionId.SetText(FinishAsync());
				}
			}
			StartByte = StartByte + data.GetLength();
		}
		protected internal async override System.Threading.Tasks.Task SendRequest(string path, int method, byte[] data, int length, bool isFinal)
		{
			if (length < 0) length = data.Length;
			if ((OAuth.IsEnabled() && (!UseRefreshToken)) && (Scope.GetLength() == 0))
			{
				if (OAuth.IsExpired())
				{
					await OAuth.RefreshAsync(false);
				}
				ApplyPath(OAuth.GetAuthorizationHeader());
			}
			TextBuffer3 url = new TextBuffer3();
			TextBuffer3 savedAuthorization = new TextBuffer3();
			TextBuffer3 savedHeaders = new TextBuffer3();
			try
			{
				if (UseRefreshToken)
				{
					savedAuthorization.SetText(ReadCurrentValue());
					ApplyPath("");
				}
				if (HasOtherHeaders)
				{
					savedHeaders.SetText(GetOtherHeaders());
					SetOtherHeaders("");
				}
				BuildUrl(path, url);
				SetUrl(url.GetText());
				SetRequestBody(data, 0, length);
				await this.ExecuteRequestAsync(method, isFinal);
			}
			finally
			{
				if (savedAuthorization.GetLength() > 0)
				{
					ApplyPath(savedAuthorization.GetText());
				}
				if (savedHeaders.GetLength() > 0)
				{
					SetOtherHeaders(savedHeaders.GetText());
				}
				if (!DebugLogging) this.ResetBuffers();
				LogTransfer();
				ResetSession2();
			}
		}
		protected internal async System.Threading.Tasks.Task ParseErrorAsync(TextBuffer3 body)
		{
			TextBuffer3 message = new TextBuffer3();
			GetSupportedGroups();
			try
			{
				Cursor.SetInput(body.GetText());
				await Cursor.ParseAsync();
				Cursor.MoveTo("/json/error/.tag");
				message.Format("Server Error [%s]", FinishAsync());
				if (await ExtractHeader("/json/user_message"))
				{
					message.AppendFormat(": %s", FinishAsync());
				}
				else if (await ExtractHeader("/json/error_summary"))
				{
					message.AppendFormat(": %s", FinishAsync());
					message.Append('.');
				}
			}
			catch (Exception)
			{
				message.SetText("Unable to parse the response error from the received data.");
			}
			if (((message.Contains("invalid_access_token")) || (message.Contains("expired_access_token"))))
			{
				throw new MailException(603, message.GetText());
			}
			throw new MailException(600, message.GetText());
		}
	}
#endif

	internal sealed class FileUploadState : System.ICloneable
	{
		private long position;
		private long length;
		private long checksum;
		private int attempt;
		private long timestamp;
		private TextBuffer3 itemId = new TextBuffer3();
		private TextBuffer3 itemTag = new TextBuffer3();
		private TextBuffer3 cursor = new TextBuffer3();
		private TextBuffer3 accessKey = new TextBuffer3();
		private TextBuffer3 contentHash = new TextBuffer3();
		private TextBuffer3 token = new TextBuffer3();
		private TextBuffer3 revision = new TextBuffer3();
		private TextBuffer3 resourceUrl = new TextBuffer3();
		private TextBuffer3 displayLabel = new TextBuffer3();
		private TextBuffer3 rootPath = new TextBuffer3();
		private TextBuffer3 folderPath = new TextBuffer3();
		private TextBuffer3 displayTitle = new TextBuffer3();
		public FileUploadState()
		{
			Reset();
		}
		public void Reset()
		{
			position = 0;
			length = 0;
			checksum = 0;
			attempt = 0;
			timestamp = 0;
			itemId.Clear();
			itemTag.Clear();
			cursor.Clear();
			accessKey.Clear();
			contentHash.Clear();
			token.Clear();
			revision.Clear();
			resourceUrl.Clear();
			displayLabel.Clear();
			rootPath.Clear();
			folderPath.Clear();
			displayTitle.Clear();
		}
		public string GetItemId() { return itemId.GetText(); }
		public void SetItemId(string value) { itemId.SetText(value); }
		public string GetItemTag() { return itemTag.GetText(); }
		public void SetItemTag(string value) { itemTag.SetText(value); }
		public string GetCursor() { return cursor.GetText(); }
		public void SetCursor(string value) { cursor.SetText(value); }
		public string GetAccessKey() { return accessKey.GetText(); }
		public void SetAccessKey(string value) { accessKey.SetText(value); }
		public string GetContentHash() { return contentHash.GetText(); }
		public void SetContentHash(string value) { contentHash.SetText(value); }
		public string GetToken() { return token.GetText(); }
		public void SetToken(string value) { token.SetText(value); }
		public string GetRevision() { return revision.GetText(); }
		public void SetRevision(string value) { revision.SetText(value); }
		public string GetResourceUrl() { return resourceUrl.GetText(); }
		public void SetResourceUrl(string value) { resourceUrl.SetText(value); }
		public string GetDisplayLabel() { return displayLabel.GetText(); }
		public void SetDisplayLabel(string value) { displayLabel.SetText(value); }
		public string GetRootPath() { return rootPath.GetText(); }
		public void SetRootPath(string value) { rootPath.SetText(value); }
		public string GetFolderPath() { return folderPath.GetText(); }
		public void SetFolderPath(string value) { folderPath.SetText(value); }
		public string GetDisplayTitle() { return displayTitle.GetText(); }
		public void SetDisplayTitle(string value) { displayTitle.SetText(value); }
		public long GetPosition() { return position; }
		public void SetPosition(long value) { position = value; }
		public long GetLength() { return length; }
		public void SetLength(long value) { length = value; }
		public long GetChecksum() { return checksum; }
		public void SetChecksum(long value) { checksum = value; }
		public int GetAttempt() { return attempt; }
		public void SetAttempt(int value) { attempt = value; }
		public long GetTimestamp() { return timestamp; }
		public void SetTimestamp(long value) { timestamp = value; }
		public object Clone()
		{
			FileUploadState copy = new FileUploadState();
			copy.SetPosition(position);
			copy.SetLength(length);
			copy.SetChecksum(checksum);
			copy.SetAttempt(attempt);
			copy.SetTimestamp(timestamp);
			copy.SetItemId(GetItemId());
			copy.SetItemTag(GetItemTag());
			copy.SetCursor(GetCursor());
			copy.SetAccessKey(GetAccessKey());
			copy.SetContentHash(GetContentHash());
			copy.SetToken(GetToken());
			copy.SetRevision(GetRevision());
			copy.SetResourceUrl(GetResourceUrl());
			copy.SetDisplayLabel(GetDisplayLabel());
			copy.SetRootPath(GetRootPath());
			copy.SetFolderPath(GetFolderPath());
			copy.SetDisplayTitle(GetDisplayTitle());
			return copy;
		}
	}
	internal sealed class FileMetadata : System.ICloneable
	{
		private int statusCode;
		private bool active;
		private long size;
		private int revisionCount;
		private TextBuffer3 name = new TextBuffer3();
		private TextBuffer3 path = new TextBuffer3();
		private TextBuffer3 hash = new TextBuffer3();
		private TextBuffer3 mimeType = new TextBuffer3();
		private TextBuffer3 thumbnail = new TextBuffer3();
		private TextBuffer3 owner = new TextBuffer3();
		private TextBuffer3 link = new TextBuffer3();
		private TextBuffer3 etag = new TextBuffer3();
		private TextBuffer3 revisionTag = new TextBuffer3();
		private TextBuffer3 sharedUrl = new TextBuffer3();
		public FileMetadata()
		{
			Reset();
		}
		public void Reset()
		{
			statusCode = 0;
			active = false;
			size = 0;
			revisionCount = 0;
			name.Clear();
			path.Clear();
			hash.Clear();
			mimeType.Clear();
			thumbnail.Clear();
			owner.Clear();
			link.Clear();
			etag.Clear();
			revisionTag.Clear();
			sharedUrl.Clear();
		}
		public int GetStatusCode() { return statusCode; }
		public void SetStatusCode(int value) { statusCode = value; }
		public string GetName() { return name.GetText(); }
		public void SetName(string value) { name.SetText(value); }
		public bool IsActive() { return active; }
		public void SetActive(bool value) { active = value; }
		public string GetPath() { return path.GetText(); }
		public void SetPath(string value) { path.SetText(value); }
		public string GetHash() { return hash.GetText(); }
		public void SetHash(string value) { hash.SetText(value); }
		public string GetMimeType() { return mimeType.GetText(); }
		public void SetMimeType(string value) { mimeType.SetText(value); }
		public string GetThumbnail() { return thumbnail.GetText(); }
		public void SetThumbnail(string value) { thumbnail.SetText(value); }
		public string GetOwner() { return owner.GetText(); }
		public void SetOwner(string value) { owner.SetText(value); }
		public string GetLink() { return link.GetText(); }
		public void SetLink(string value) { link.SetText(value); }
		public string GetEtag() { return etag.GetText(); }
		public void SetEtag(string value) { etag.SetText(value); }
		public string GetRevisionTag() { return revisionTag.GetText(); }
		public void SetRevisionTag(string value) { revisionTag.SetText(value); }
		public string GetSharedUrl() { return sharedUrl.GetText(); }
		public void SetSharedUrl(string value) { sharedUrl.SetText(value); }
		public long GetSize() { return size; }
		public void SetSize(long value) { size = value; }
		public int GetRevisionCount() { return revisionCount; }
		public void SetRevisionCount(int value) { revisionCount = value; }
		public object Clone()
		{
			FileMetadata copy = new FileMetadata();
			copy.CopyFrom(this);
			return copy;
		}
		public void CopyFrom(FileMetadata other)
		{
			SetStatusCode(other.GetStatusCode());
			SetName(other.GetName());
			this.SetActive(other.IsActive());
			SetPath(other.GetPath());
			this.SetHash(other.GetHash());
			SetMimeType(other.GetMimeType());
			SetThumbnail(other.GetThumbnail());
			this.SetOwner(other.GetOwner());
			this.SetLink(other.GetLink());
			SetEtag(other.GetEtag());
			this.SetRevisionTag(other.GetRevisionTag());
			SetSharedUrl(other.GetSharedUrl());
			SetSize(other.GetSize());
			SetRevisionCount(other.GetRevisionCount());
		}
	}
	internal sealed class UploadOptions : System.ICloneable
	{
		private bool enabled;
		private int retryCount;
		private int batchSize;
		private TextBuffer3 header = new TextBuffer3();
		private TextBuffer3 body = new TextBuffer3();
		private TextBuffer3 footer = new TextBuffer3();
		private TextBuffer3 contentType = new TextBuffer3();
		private TextBuffer3 boundary = new TextBuffer3();
		public UploadOptions()
		{
			Reset();
		}
		public void Reset()
		{
			enabled = false;
			retryCount = 0;
			batchSize = 0;
			header.Clear();
			body.Clear();
			footer.Clear();
			contentType.Clear();
			boundary.Clear();
		}
		public bool IsEnabled() { return enabled; }
		public void SetEnabled(bool value) { enabled = value; }
		public string GetHeader() { return header.GetText(); }
		public void SetHeader(string value) { header.SetText(value); }
		public string GetBody() { return body.GetText(); }
		public void SetBody(string value) { body.SetText(value); }
		public string GetFooter() { return footer.GetText(); }
		public void SetFooter(string value) { footer.SetText(value); }
		public string GetContentType() { return contentType.GetText(); }
		public void SetContentType(string value) { contentType.SetText(value); }
		public int GetRetryCount() { return retryCount; }
		public void SetRetryCount(int value) { retryCount = value; }
		public string GetBoundary() { return boundary.GetText(); }
		public void SetBoundary(string value) { boundary.SetText(value); }
		public int GetBatchSize() { return batchSize; }
		public void SetBatchSize(int value) { batchSize = value; }
		public object Clone() { return this.MemberwiseClone(); }
	}
	internal sealed class TransferPosition : System.ICloneable
	{
		private bool closed;
		private long startOffset;
		private long endOffset;
		private long totalSize;
		private long chunkSize;
		private TextBuffer3 sessionId = new TextBuffer3();
		private TextBuffer3 transferId = new TextBuffer3();
		private TextBuffer3 location = new TextBuffer3();
		public TransferPosition()
		{
			Reset();
		}
		public void Reset()
		{
			closed = false;
			chunkSize = totalSize = endOffset = startOffset = -1;
			sessionId.Clear();
			transferId.Clear();
			location.Clear();
		}
		public bool IsClosed() { return closed; }
		public void SetClosed(bool value) { closed = value; }
		public long GetStartOffset() { return startOffset; }
		public void SetStartOffset(long value) { startOffset = value; }
		public string GetSessionId() { return sessionId.GetText(); }
		public void SetSessionId(string value) { sessionId.SetText(value); }
		public string GetTransferId() { return transferId.GetText(); }
		public void SetTransferId(string value) { transferId.SetText(value); }
		public string GetLocation() { return location.GetText(); }
		public void SetLocation(string value) { location.SetText(value); }
		public long GetEndOffset() { return endOffset; }
		public void SetEndOffset(long value) { endOffset = value; }
		public long GetTotalSize() { return totalSize; }
		public void SetTotalSize(long value) { totalSize = value; }
		public long GetChunkSize() { return chunkSize; }
		public void SetChunkSize(long value) { chunkSize = value; }
		public object Clone() { return this.MemberwiseClone(); }
	}
	internal sealed class RetryState : System.ICloneable
	{
		private bool retryable;
		private int attempts;
		private TextBuffer3 errorTag = new TextBuffer3();
		private TextBuffer3 errorSummary = new TextBuffer3();
		private TextBuffer3 userMessage = new TextBuffer3();
		public RetryState()
		{
			Reset();
		}
		public void Reset()
		{
			retryable = false;
			attempts = 0;
			errorTag.Clear();
			errorSummary.Clear();
			userMessage.Clear();
		}
		public bool IsRetryable() { return retryable; }
		public void SetRetryable(bool value) { retryable = value; }
		public string GetErrorTag() { return errorTag.GetText(); }
		public void SetErrorTag(string value) { errorTag.SetText(value); }
		public string GetErrorSummary() { return errorSummary.GetText(); }
		public void SetErrorSummary(string value) { errorSummary.SetText(value); }
		public string GetUserMessage() { return userMessage.GetText(); }
		public void SetUserMessage(string value) { userMessage.SetText(value); }
		public int GetAttempts() { return attempts; }
		public void SetAttempts(int value) { attempts = value; }
		public object Clone() { return this.MemberwiseClone(); }
	}
	internal sealed class MediaInfo : System.ICloneable
	{
		private bool complete;
		private int width;
		private int height;
		private int depth;
		private TextBuffer3 title = new TextBuffer3();
		private TextBuffer3 subtitle = new TextBuffer3();
		private TextBuffer3 caption = new TextBuffer3();
		public MediaInfo()
		{
			Reset();
		}
		public void Reset()
		{
			complete = false;
			width = 0;
			height = 0;
			depth = 0;
			title.Clear();
			subtitle.Clear();
			caption.Clear();
		}
		public bool IsComplete() { return complete; }
		public void SetComplete(bool value) { complete = value; }
		public string GetTitle() { return title.GetText(); }
		public void SetTitle(string value) { title.SetText(value); }
		public string GetSubtitle() { return subtitle.GetText(); }
		public void SetSubtitle(string value) { subtitle.SetText(value); }
		public string GetCaption() { return caption.GetText(); }
		public void SetCaption(string value) { caption.SetText(value); }
		public int GetWidth() { return width; }
		public void SetWidth(int value) { width = value; }
		public int GetHeight() { return height; }
		public void SetHeight(int value) { height = value; }
		public int GetDepth() { return depth; }
		public void SetDepth(int value) { depth = value; }
		public object Clone() { return this.MemberwiseClone(); }
	}
	internal sealed class ShareInfo : System.ICloneable
	{
		private bool isPublic;
		private long quota;
		private bool locked;
		private bool hidden;
		private int priority;
		private bool readOnly;
		private TextBuffer3 description = new TextBuffer3();
		private TextBuffer3 note = new TextBuffer3();
		private TextBuffer3 category = new TextBuffer3();
		private TextBuffer3 tag = new TextBuffer3();
		private TextBuffer3 label = new TextBuffer3();
		private TextBuffer3 alias = new TextBuffer3();
		private TextBuffer3 keyword = new TextBuffer3();
		private TextBuffer3 titleText = new TextBuffer3();
		private TextBuffer3 subject = new TextBuffer3();
		private TextBuffer3 comment = new TextBuffer3();
		private TextBuffer3 reference = new TextBuffer3();
		private TextBuffer3 source = new TextBuffer3();
		private TextBuffer3 target = new TextBuffer3();
		private TextBuffer3 ownerName = new TextBuffer3();
		private TextBuffer3 locale = new TextBuffer3();
		private TextBuffer3 region = new TextBuffer3();
		public ShareInfo()
		{
			Reset();
		}
		public void Reset()
		{
			isPublic = false;
			quota = 0;
			locked = false;
			hidden = false;
			priority = 0;
			this.readOnly = false;
			description.Clear();
			note.Clear();
			category.Clear();
			tag.Clear();
			label.Clear();
			alias.Clear();
			keyword.Clear();
			titleText.Clear();
			subject.Clear();
			this.comment.Clear();
			reference.Clear();
			source.Clear();
			target.Clear();
			ownerName.Clear();
			locale.Clear();
			region.Clear();
		}
		public bool IsPublic() { return isPublic; }
		public void SetPublic(bool value) { isPublic = value; }
		public string GetDescription() { return description.GetText(); }
		public void SetDescription(string value) { description.SetText(value); }
		public string GetNote() { return note.GetText(); }
		public void SetNote(string value) { note.SetText(value); }
		public string GetCategory() { return category.GetText(); }
		public void SetCategory(string value) { category.SetText(value); }
		public string GetTag() { return tag.GetText(); }
		public void SetTag(string value) { tag.SetText(value); }
		public string GetLabel() { return label.GetText(); }
		public void SetLabel(string value) { label.SetText(value); }
		public string GetAlias() { return alias.GetText(); }
		public void SetAlias(string value) { alias.SetText(value); }
		public string GetKeyword() { return keyword.GetText(); }
		public void SetKeyword(string value) { keyword.SetText(value); }
		public string GetTitleText() { return titleText.GetText(); }
		public void SetTitleText(string value) { titleText.SetText(value); }
		public string GetSubject() { return subject.GetText(); }
		public void SetSubject(string value) { subject.SetText(value); }
		public string GetComment() { return this.comment.GetText(); }
		public void SetComment(string value) { this.comment.SetText(value); }
		public string GetReference() { return reference.GetText(); }
		public void SetReference(string value) { reference.SetText(value); }
		public string GetSource() { return source.GetText(); }
		public void SetSource(string value) { source.SetText(value); }
		public string GetTarget() { return target.GetText(); }
		public void SetTarget(string value) { target.SetText(value); }
		public string GetOwnerName() { return ownerName.GetText(); }
		public void SetOwnerName(string value) { ownerName.SetText(value); }
		public long GetQuota() { return quota; }
		public void SetQuota(long value) { quota = value; }
		public bool IsLocked() { return locked; }
		public void SetLocked(bool value) { locked = value; }
		public string GetLocale() { return locale.GetText(); }
		public void SetLocale(string value) { locale.SetText(value); }
		public bool IsHidden() { return hidden; }
		public void SetHidden(bool value) { hidden = value; }
		public int GetPriority() { return priority; }
		public void SetPriority(int value) { priority = value; }
		public bool IsReadOnly() { return this.readOnly; }
		public void SetReadOnly(bool value) { this.readOnly = value; }
		public string GetRegion() { return region.GetText(); }
		public void SetRegion(string value) { region.SetText(value); }
		public object Clone()
		{
			ShareInfo copy = new ShareInfo();
			copy.SetPublic(isPublic);
			copy.SetQuota(quota);
			copy.SetLocked(locked);
			copy.SetHidden(hidden);
			copy.SetPriority(priority);
			copy.SetReadOnly(this.readOnly);
			copy.SetDescription(GetDescription());
			copy.SetNote(GetNote());
			copy.SetCategory(GetCategory());
			copy.SetTag(GetTag());
			copy.SetLabel(GetLabel());
			copy.SetAlias(GetAlias());
			copy.SetKeyword(GetKeyword());
			copy.SetTitleText(GetTitleText());
			copy.SetSubject(GetSubject());
			copy.SetComment(GetComment());
			copy.SetReference(GetReference());
			copy.SetSource(GetSource());
			copy.SetTarget(GetTarget());
			copy.SetOwnerName(GetOwnerName());
			copy.SetLocale(GetLocale());
			copy.SetRegion(GetRegion());
			return copy;
		}
	}
	internal sealed class LinkInfo : System.ICloneable
	{
		private int limit;
		private bool verified;
		private int offset;
		private TextBuffer3 prefix = new TextBuffer3();
		private TextBuffer3 suffix = new TextBuffer3();
		private TextBuffer3 nickname = new TextBuffer3();
		public LinkInfo()
		{
			this.Reset();
		}
		public void Reset()
		{
			this.limit = 0;
			verified = false;
			offset = 0;
			prefix.Clear();
			suffix.Clear();
			nickname.Clear();
		}
		public int GetLimit() { return this.limit; }
		public void SetLimit(int value) { this.limit = value; }
		public string GetPrefix() { return prefix.GetText(); }
		public void SetPrefix(string value) { prefix.SetText(value); }
		public bool IsVerified() { return verified; }
		public void SetVerified(bool value) { verified = value; }
		public string GetSuffix() { return suffix.GetText(); }
		public void SetSuffix(string value) { suffix.SetText(value); }
		public string GetNickname() { return nickname.GetText(); }
		public void SetNickname(string value) { nickname.SetText(value); }
		public int GetOffset() { return offset; }
		public void SetOffset(int value) { offset = value; }
		public object Clone() { return this.MemberwiseClone(); }
	}
	internal sealed class FileRecord : System.ICloneable
	{
		private int index;
		private int rank;
		private bool archived;
		private long sizeBytes;
		private long modifiedTicks;
		private TextBuffer3 title = new TextBuffer3();
		private TextBuffer3 description = new TextBuffer3();
		private TextBuffer3 location = new TextBuffer3();
		private TextBuffer3 host = new TextBuffer3();
		private TextBuffer3 path = new TextBuffer3();
		private TextBuffer3 query = new TextBuffer3();
		private TextBuffer3 fragment = new TextBuffer3();
		private TextBuffer3 scheme = new TextBuffer3();
		private TextBuffer3 authority = new TextBuffer3();
		private TextBuffer3 userInfo = new TextBuffer3();
		public FileRecord(int index,
            string title, long modifiedTicks, string description, bool archived, string location, string host, string path, string query, string fragment, string scheme, int rank, string authority, string userInfo, long sizeBytes)
		{
			this.title.SetText(title);
			this.description.SetText(description);
			this.location.SetText(location);
			this.host.SetText(host);
			this.path.SetText(path);
			this.query.SetText(query);
			this.fragment.SetText(fragment);
			this.scheme.SetText(scheme);
			this.authority.SetText(authority);
			this.userInfo.SetText(userInfo);
			this.rank = rank;
			this.index = index;
			this.archived = archived;
			this.sizeBytes = sizeBytes;
			this.modifiedTicks = modifiedTicks;
		}
		public FileRecord()
		{
			Reset();
		}
		public void Reset()
		{
			title.Clear();
			description.Clear();
			location.Clear();
			host.Clear();
			path.Clear();
			query.Clear();
			fragment.Clear();
			scheme.Clear();
			authority.Clear();
			userInfo.Clear();
			index = 0;
			rank = 0;
			archived = false;
			sizeBytes = 0;
			modifiedTicks = 0;
		}
		public string GetTitle() { return title.GetText(); }
		public string GetDescription() { return description.GetText(); }
		public string GetLocation() { return location.GetText(); }
		public string GetHost() { return host.GetText(); }
		public string GetPath() { return path.GetText(); }
		public string GetQuery() { return query.GetText(); }
		public string GetFragment() { return fragment.GetText(); }
		public string GetScheme() { return scheme.GetText(); }
		public string GetAuthority() { return authority.GetText(); }
		public string GetUserInfo() { return userInfo.GetText(); }
		public int GetRank() { return rank; }
		public int GetIndex() { return index; }
		public bool IsArchived() { return archived; }
		public long GetSizeBytes() { return sizeBytes; }
		public long GetModifiedTicks() { return modifiedTicks; }
		public void SetTitle(string value) { title.SetText(value); }
		public void SetDescription(string value) { description.SetText(value); }
		public void SetLocation(string value) { location.SetText(value); }
		public void SetHost(string value) { host.SetText(value); }
		public void SetPath(string value) { path.SetText(value); }
		public void SetQuery(string value) { query.SetText(value); }
		public void SetFragment(string value) { fragment.SetText(value); }
		public void SetScheme(string value) { scheme.SetText(value); }
		public void SetAuthority(string value) { authority.SetText(value); }
		public void SetUserInfo(string value) { userInfo.SetText(value); }
		public void SetRank(int value) { rank = value; }
		public void SetIndex(int value) { index = value; }
		public void SetArchived(bool value) { archived = value; }
		public void SetSizeBytes(long value) { sizeBytes = value; }
		public void SetModifiedTicks(long value) { modifiedTicks = value; }
		public object Clone()
		{
			return new FileRecord(index, title.GetText(), modifiedTicks, description.GetText(), archived, location.GetText(), host.GetText(), path.GetText(), query.GetText(), fragment.GetText(), scheme.GetText(), rank, authority.GetText(), userInfo.GetText(), sizeBytes);
		}
	}
	internal sealed class AuthToken : System.ICloneable
	{
		private int expiresIn;
		private TextBuffer3 accessToken = new TextBuffer3();
		private TextBuffer3 refreshToken = new TextBuffer3();
		private TextBuffer3 scope = new TextBuffer3();
		private TextBuffer3 tokenType = new TextBuffer3();
		public AuthToken(string accessToken,
            string refreshToken, string scope, string tokenType, int expiresIn)
		{
			this.accessToken.SetText(accessToken);
			this.refreshToken.SetText(refreshToken);
			this.scope.SetText(scope);
			this.tokenType.SetText(tokenType);
			this.expiresIn = expiresIn;
		}
		public AuthToken()
		{
			Reset();
		}
		public void Reset()
		{
			accessToken.Clear();
			refreshToken.Clear();
			scope.Clear();
			tokenType.Clear();
			expiresIn = 0;
		}
		public string GetAccessToken() { return accessToken.GetText(); }
		public string GetRefreshToken() { return refreshToken.GetText(); }
		public string GetScope() { return scope.GetText(); }
		public string GetTokenType() { return tokenType.GetText(); }
		public int GetExpiresIn() { return expiresIn; }
		public void SetAccessToken(string value) { accessToken.SetText(value); }
		public void SetRefreshToken(string value) { refreshToken.SetText(value); }
		public void SetScope(string value) { scope.SetText(value); }
		public void SetTokenType(string value) { this.tokenType.SetText(value); }
		public void SetExpiresIn(int value) { expiresIn = value; }
		public object Clone() { return new AuthToken(accessToken.GetText(), refreshToken.GetText(), scope.GetText(), tokenType.GetText(), expiresIn); }
	}
	internal sealed class ErrorDetail : System.ICloneable
	{
		private int code;
		private TextBuffer3 message = new TextBuffer3();
		public ErrorDetail(int code,
            string message)
		{
			this.message.SetText(message);
			this.code = code;
		}
		public ErrorDetail()
		{
			Reset();
		}
		public void Reset()
		{
			message.Clear();
			code = 0;
		}
		public string GetMessage() { return message.GetText(); }
		public int GetCode() { return code; }
		public void SetMessage(string value) { message.SetText(value); }
		public void SetCode(int value) { code = value; }
		public object Clone() { return new ErrorDetail(code, message.GetText()); }
	}
}
