/*
 * Drives a WebHDFS-style REST interface: each public operation validates its input, builds the
 * request URL with BuildOperationUrl (which also queues the op parameter), queues more parameters
 * through SetExtraHeader, and sends the request through the base class. The SendRequest override
 * passes the URL through PrepareRequestUrl, which merges any existing query string with the queued
 * parameters and writes them all back as one query string. Responses are read as JSON paths
 * through the base class. Uploads first ask the server for a data-node Location and then send the
 * body there, with redirectedRequest set so the parameters are not added again. Listing and status
 * calls fill the shared resources list, which OpenReadAsync later searches, and report each entry
 * to the owner through FireResourceList.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
namespace BlobStorage
{
	/// <summary>
	/// Holds per-client settings (auth selection, credentials, base URL, permission, delete mode,
	/// open length) that ResetDefaults restores, plus the listing cache and the content summary
	/// filled by the request methods.
	/// </summary>
	internal class HdfsClient : ElementAccessor, IResourceCountEvents, IBaseTransferEvents, ISslEvents
    
	{
	/// <summary>
	/// Accepted range is 0 to 5, enforced in SetRetryCount; ApplyAuthMechanism picks the base-class
	/// settings for it.
	/// </summary>
	private int authMechanism;
		
	/// <summary>
	/// -1 means no length parameter is sent by OpenStreamAsync; any value of 0 or more is sent as
	/// length.
	/// </summary>
	private long openLength;
		
	/// <summary>
	/// Sent as the recursive parameter of every DeleteAsync call; defaults to true.
	/// </summary>
	private bool recursiveDelete;
		
	/// <summary>
	/// Set only by WriteFileAsync just before the data-node request, and cleared by ResetSession2;
	/// while true, PrepareRequestUrl leaves the URL untouched.
	/// </summary>
	private bool redirectedRequest;
		
	private PlaybackCursor contentSummary = new PlaybackCursor();
		
	private ObjectList customHeaders = new ObjectList();
		
	/// <summary>
	/// TrackRecord entries from the last listing or status refresh; FindCachedResource matches them
	/// by Genre.
	/// </summary>
	private ObjectList resources = new ObjectList();
		
	private TextBuffer3 createPermission = new TextBuffer3();
		
	private TextBuffer3 delegationToken = new TextBuffer3();
		
	private TextBuffer3 password = new TextBuffer3();
		
	private TextBuffer3 baseUrl = new TextBuffer3();
		
	private TextBuffer3 userName = new TextBuffer3();
		
	private ByteBuffer3 transferData = new ByteBuffer3();
		
	/// <summary>
	/// Stays null unless the owner implements IResourceCountEvents, in which case FireResourceList
	/// forwards to it.
	/// </summary>
	private IResourceCountEvents events;
		
		public HdfsClient(object owner, object context) : base(owner, context)
        
		{
			events = null;
			if (owner is IResourceCountEvents) events = (IResourceCountEvents) owner;
			// Same defaults that RunSessionAsync restores after the base session run.
			ResetDefaults();
		}
		
		private void ResetDefaults()
        
		{
			redirectedRequest = false;
			authMechanism = 0;
			openLength = -1;
			recursiveDelete = true;
			// Matches the argument ApplyAuthMechanism passes for AuthMechanism 0 or 1, so the
			// default state agrees with authMechanism = 0.
			cG(3);
			createPermission.L();
			contentSummary.Reset();
			delegationToken.L();
			password.L();
			baseUrl.L();
			userName.L();
			transferData.Clear();
			customHeaders.Clear();
			resources.Clear();
		}
		
		public string ResetState3()
        
		{
			return delegationToken.T();
		}
		
		public void SetDelegationToken(string value)
        
		{
			// Stores the token and reapplies the auth settings only when delegationToken.o(value)
			// is false, so setting the same value again does no work.
			if (!(delegationToken.o(value)))
			{
				delegationToken.m(value);
				this.ApplyAuthMechanism();
			}
		}
		
		public override int GetRetryCount()
        
		{
			return authMechanism;
		}
		
		public void SetRetryCount(int value)
        
		{
			// Rejected values raise error 202 before any state changes.
			if (value < 0 || value > 5) throw new MailException(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");
			if (! (authMechanism == value))
			{
				authMechanism = value;
				this.ApplyAuthMechanism();
			}
		}
		
		public PlaybackCursor GetTimeout()
        
		{
			return contentSummary;
		}
		
		public string GetThreadCulture()
        
		{
			return password.T();
		}
		
		public void SetTlsExtensions(string value)
        
		{
			// Same change-only pattern as the delegation token: the password is stored and
			// ApplyAuthMechanism rerun only when o(value) is false.
			if (!(password.o(value)))
			{
				password.m(value);
				this.ApplyAuthMechanism();
			}
		}
		
		public ObjectList GetRecordFileName()
        
		{
			return customHeaders;
		}
		
		public long TryReceive()
        
		{
			return openLength;
		}
		
		public void SetOpenLength(long value)
        
		{
			// Not validated; any negative value leaves the length parameter out, because
			// OpenStreamAsync only sends it above -1.
			openLength = value;
		}
		
		public byte[] GetEncryptionAlgorithm()
        
		{
			return transferData.GetBytes();
		}
		
		public void FlushBytesAsync(byte[] value)
        
		{
			transferData.SetBytes(value);
		}
		
		public ObjectList FinishAsync()
        
		{
			return resources;
		}
		
		public string HasPendingData()
        
		{
			return baseUrl.T();
		}
		
		public void ExtractHeader(string value)
        
		{
			baseUrl.m(value);
			// BuildOperationUrl inserts its own '/' between baseUrl and the path when needed,
			// which is why the stored base URL is adjusted here when it is non-empty.
			if (baseUrl.H() > 0)
			{
				if (baseUrl.Ta("/"))
				{
					baseUrl.L(0, baseUrl.H() - 1);
				}
				if (!(baseUrl.Tn("")))
				{
					baseUrl.a("");
				}
			}
		}
		
		public string ConfigureBuilder()
        
		{
			return userName.T();
		}
		
		public void SetUserName(string value)
        
		{
			if (!(userName.o(value)))
			{
				userName.m(value);
				this.ApplyAuthMechanism();
			}
		}
		
		public override async Task RunSessionAsync()
        
		{
			await base.RunSessionAsync();
			// Runs after the base session completes, so every setting in this class returns to its
			// default once a session has run.
			ResetDefaults();
		}
		
		protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry)
        
		{
			// CreatePermission works both ways: a key-only entry returns the stored value, and a
			// key with a value stores it and returns an empty string.
			if (entry.MatchesKey("CreatePermission"))
			{
				if (entry.IsKeyOnly())
				{
					return createPermission.T();
				}
				else
				{
					createPermission.m(entry.RawValue());
					return "";
				}
			}
			else if (entry.MatchesKey("HomeDir") && entry.IsKeyOnly())
			{
				await FetchHomeDirectoryAsync(ScratchBuffer);
				return ScratchBuffer.T();
			}
			else if (entry.MatchesKey("RecursiveDelete"))
			{
				if (entry.IsKeyOnly())
				{
					// Returned as "True" or "False"; setting goes through entry.AsBool().
					return recursiveDelete?"True":"False";
				}
				else
				{
					recursiveDelete = entry.AsBool();
					return "";
				}
			}
			return await base.HandleOptionAsync(entry);
		}
		
		public async Task AddHeaderAsync(string headerName, string headerValue)
        
		{
			AddHeader(customHeaders, headerName, headerValue, false);
		}
		
		public async Task CreateEmptyFileAsync(string filePath)
        
		{
			ValidateNonEmpty(filePath, "FilePath must be specified when calling this method.", true);
			// Uses the APPEND branch of WriteFileAsync with writeFlag false, so the encryption
			// step there is skipped.
			await WriteFileAsync(filePath, true, false);
		}
		
		public async Task DeleteAsync(string deletePath)
        
		{
			ValidateNonEmpty(deletePath, "Path must be specified when calling this method.", true);
			TextBuffer3 url = new TextBuffer3();
			BuildOperationUrl("DELETE", deletePath, url);
			// BuildOperationUrl has already queued op, so the request carries both op=DELETE and
			// recursive.
			SetExtraHeader("recursive", recursiveDelete ? "true" : "false");
			await SendHeaderAsync(url.T(), 6, "");
		}
		
		public async Task OpenReadAsync(string openPath)
        
		{
			ValidateNonEmpty(openPath, "FilePath must be specified when calling this method.", true);
			TrackRecord status = new TrackRecord();
			await LoadFileStatusAsync(openPath, status);
			// Rank 1 is what ParseFileStatusAsync assigns when the type is DIRECTORY, so folders
			// are rejected with error 607 before any download request.
			if (status.GetRank() == 1) throw new MailException(607, "The specified resource is a folder and cannot be downloaded");
			await OpenStreamAsync(openPath);
		}
		
		public async Task RunHttpOperationAsync(string httpMethod, string runPath, string runOp)
        
		{
			TextBuffer3 url;
			TextBuffer3 body;
			int httpAction;
			RequireNonEmpty(runOp, "Op must be specified when calling this method.");
			httpAction = ParseHttpAction(httpMethod, 1);
			// ParseHttpAction's result must be one of these four action codes, the ones the error
			// message names; anything else raises error 202 before a URL is built.
			if (httpAction != 1 && httpAction != 2 && httpAction != 5 && httpAction != 6) throw new MailException(202, "HttpMethod must be GET, POST, PUT, or DELETE.");
			url = new TextBuffer3();
			BuildOperationUrl(runOp, runPath, url);
			await SendHeaderAsync(url.T(), httpAction, "");
			// A response body is read and passed to HandleSuccess only when the base class reports
			// pending data; otherwise the call ends after sending.
			if (base.HasPendingData() == true)
			{
				body = new TextBuffer3();
				ReadResponseBody(body);
				await HandleSuccess(body);
				body = null;
			}
		}
		
		public async Task SetDebugName(string statusPath)
        
		{
			TextBuffer3 url;
			url = new TextBuffer3();
			BuildOperationUrl("GETCONTENTSUMMARY", statusPath, url);
			await SendHeaderAsync(url.T(), 1, "");
			// The summary is reset only after the request returns, so a failed request leaves the
			// previous summary in place.
			contentSummary.Reset();
			await ReadContentSummaryAsync(contentSummary);
		}
		
		public async Task SetThreadUiCulture(string refreshPath)
        
		{
			TrackRecord status;
			// The cache is cleared before the request, so a failure leaves resources empty rather
			// than stale.
			resources.Clear();
			status = new TrackRecord();
			await FetchFileStatusAsync(refreshPath, status);
			resources.Add(status);
			// Raises the same event as a listing, with the fields passed in the getter order
			// shown, for the single refreshed entry.
			FireResourceList(status.GetArtist(), status.GetGenre(), status.GetRank(), status.GetFlags(), status.GetTimestamp(), status.GetDuration(), status.GetComment(), status.GetAlbum(), status.GetTitle(), status.GetKind());
		}
		
		public async Task ConcatFilesAsync(string targetPath, string sourcePaths)
        
		{
			TextBuffer3 target;
			StringList sources;
			TextBuffer3 url;
			int index;
			ValidateNonEmpty(targetPath, "TargetFilePath must be specified when calling this method", true);
			ValidateNonEmpty(sourcePaths, "SourceFilePaths must be specified when calling this method", true);
			target = new TextBuffer3();
			sources = new StringList();
			if (o("/", targetPath, 1) != 0)
			{
				target.W('/');
			}
			target.a(targetPath);
			SplitValues(sourcePaths, ",", sources, true, false, true);
			// Error 202 is raised when splitting leaves no entries, so a value made only of commas
			// fails here.
			if (sources.GetCount() == 0) throw new MailException(202, "Invalid SourceFilePaths value; must contain at least one non-empty path.");
			for (index = 0; index < sources.GetCount(); index++)
			{
				// Each source path that fails the leading-'/' check is rebuilt with a '/' in front
				// before the list is joined back with commas into the sources parameter.
				if (o("/", sources.GetString(index), 1) != 0)
				{
					ScratchBuffer.m("/");
					ScratchBuffer.a(sources.GetString(index));
					sources.InsertAt(index, ScratchBuffer.T());
				}
			}
			JoinValues(sources, ",", ScratchBuffer);
			url = new TextBuffer3();
			BuildOperationUrl("CONCAT", target.T(), url);
			SetExtraHeader("sources", ScratchBuffer.T());
			await SendHeaderAsync(url.T(), 2, "");
		}
		
		public async Task SetTargetPath(string listPath)
        
		{
			TextBuffer3 url;
			url = new TextBuffer3();
			BuildOperationUrl("LISTSTATUS", listPath, url);
			await SendHeaderAsync(url.T(), 1, "");
			// Cleared after the request returns and before parsing, so a failed request keeps the
			// old cache.
			resources.Clear();
			await ParseFileStatusesAsync(listPath);
		}
		
		public async Task<string> CreateDirectoryAsync(string dirPath)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(dirPath, "NewDirPath must be specified when calling this method.", true);
			// The normalized form is both sent and returned, so callers get the path as the server
			// saw it.
			NormalizePath(dirPath, ScratchBuffer);
			url = new TextBuffer3();
			BuildOperationUrl("MKDIRS", ScratchBuffer.T(), url);
			// The permission parameter is sent only when CreatePermission has a value; the same
			// setting also applies to CREATE uploads in RequestRedirectAsync.
			SetExtraHeaderIfNotEmpty("permission", createPermission.T());
			await SendHeaderAsync(url.T(), 5, "");
			// The server's JSON boolean must be true, or error 600 is raised.
			CheckBooleanResult();
			return ScratchBuffer.T();
		}
		
		public async Task RenameAsync(string renameFrom, string renameTo)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(renameFrom, "FromPath must be specified when calling this method.", true);
			ValidateNonEmpty(renameTo, "ToPath must be specified when calling this method.", true);
			url = new TextBuffer3();
			BuildOperationUrl("RENAME", renameFrom, url);
			SetExtraHeader("destination", renameTo);
			await SendHeaderAsync(url.T(), 5, "");
			CheckBooleanResult();
		}
		
		public async Task SetReplicationAsync(string replPath, int replication)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(replPath, "FilePath must be specified when calling this method.", true);
			if (replication < 0 || replication > 32767) throw new MailException(202, "Replication must be a value in the range 0-32767 (inclusive).");
			url = new TextBuffer3();
			BuildOperationUrl("SETREPLICATION", replPath, url);
			// Zero passes the range check but sends no replication parameter, leaving the choice
			// to the server.
			if (replication > 0)
			{
				SetExtraHeaderInt("replication", replication);
			}
			await SendHeaderAsync(url.T(), 5, "");
			CheckBooleanResult();
		}
		
		public async Task SetOwnerAsync(string ownerPath, string owner, string group)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(ownerPath, "Path must be specified when calling this method.", true);
			// When both o(owner) and o(group) are zero, no request is sent at all.
			if (o(owner) == 0 && o(group) == 0) return;
			url = new TextBuffer3();
			BuildOperationUrl("SETOWNER", ownerPath, url);
			SetExtraHeaderIfNotEmpty("owner", owner);
			SetExtraHeaderIfNotEmpty("group", group);
			await SendHeaderAsync(url.T(), 5, "");
			url = null;
		}
		
		public async Task SetPermissionAsync(string permPath, string permission)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(permPath, "Path must be specified when calling this method.", true);
			url = new TextBuffer3();
			BuildOperationUrl("SETPERMISSION", permPath, url);
			SetExtraHeaderIfNotEmpty("permission", permission);
			await SendHeaderAsync(url.T(), 5, "");
			url = null;
		}
		
		public async Task SetTimesAsync(string timesPath, long modTime, long accessTime)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(timesPath, "Path must be specified when calling this method.", true);
			// A negative time means leave that value unchanged; when both are negative, no request
			// is sent.
			if (modTime < 0 && accessTime < 0) return;
			url = new TextBuffer3();
			BuildOperationUrl("SETTIMES", timesPath, url);
			if (! (modTime < 0))
			{
				SetExtraHeaderLong("modificationtime", modTime);
			}
			if (! (accessTime < 0))
			{
				SetExtraHeaderLong("accesstime", accessTime);
			}
			await SendHeaderAsync(url.T(), 5, "");
			url = null;
		}
		
		public async Task<bool> TruncateAsync(string truncPath, long newSize)
        
		{
			TextBuffer3 url;
			ValidateNonEmpty(truncPath, "FilePath must be specified when calling this method.", true);
			if (newSize < 0) throw new MailException(202, "NewSize must be greater than or equal to 0.");
			url = new TextBuffer3();
			BuildOperationUrl("TRUNCATE", truncPath, url);
			SetExtraHeaderLong("newlength", newSize);
			await SendHeaderAsync(url.T(), 2, "");
			// Unlike CheckBooleanResult, a false result is returned to the caller instead of
			// raising an error.
			SetPath("/json/boolean");
			return base.GetLocalFileName();
		}
		
		public async Task<string> SetEncryptionIv(string newFilePath)
        
		{
			ValidateNonEmpty(newFilePath, "NewFilePath must be specified when calling this method.", true);
			NormalizePath(newFilePath, ScratchBuffer);
			// Takes the CREATE branch with writeFlag true, so the upload may be encrypted first.
			await WriteFileAsync(ScratchBuffer.T(), false, true);
			return ScratchBuffer.T();
		}
		
		/// <summary>
		/// Every operation builds its URL here, so every request carries the op parameter; the
		/// caller adds further parameters after this call, and PrepareRequestUrl later writes them
		/// into the query string.
		/// </summary>
		private void BuildOperationUrl(string op, string path, TextBuffer3 url)
        
		{
			TextBuffer3 encodedPath = new TextBuffer3();
			encodedPath.m(path);
			url.m(baseUrl.T());
			if (o("/", path, 1) != 0)
			{
				url.W('/');
			}
			url.TF(encodedPath.T());
			// Applied to the whole URL after the path is added, so encoded separators in the path
			// come back as '/'.
			url.k("%2F", "/");
			SetExtraHeader("op", op);
		}
		
		/// <summary>
		/// Builds a path with one leading '/' and, when longer than one character, drops a trailing
		/// '/'; the root "/" is left alone by the length check.
		/// </summary>
		private void NormalizePath(string path, TextBuffer3 result)
        
		{
			result.L();
			if (o("/", path, 1) != 0)
			{
				result.W('/');
			}
			result.a(path);
			if (result.H() > 1 && result.Ta("/"))
			{
				result.L(0, result.H() - 1);
			}
		}
		
		private async Task OpenStreamAsync(string streamPath)
        
		{
			TextBuffer3 url;
			try
			{
				url = new TextBuffer3();
				BuildOperationUrl("OPEN", streamPath, url);
				// Offset comes from StartByte and is sent only when above 0, so a fresh download
				// starts at the beginning.
				ResumeOrCleanup(true);
				if (StartByte > 0)
				{
					SetExtraHeaderLong("offset", StartByte);
				}
				if (openLength > -1)
				{
					SetExtraHeaderLong("length", openLength);
				}
				StartTransferDefault(true);
				cH(1);
				await SendStringAsync(url.T(), 1, "", false);
				url = null;
			}
			finally
			{
				// ResetTransfer runs even if sending fails; SendFragmentsAsync runs only after a
				// successful send.
				ResetTransfer();
			}
			await SendFragmentsAsync(transferData, true);
		}
		
		/// <summary>
		/// Linear search by Genre; the first match wins, so duplicate paths in the list return the
		/// earliest entry.
		/// </summary>
		private TrackRecord FindCachedResource(string path)
        
		{
			for (int index = 0; index < resources.Count; index++)
			{
				TrackRecord resource = (TrackRecord) resources[index];
				if (B(path, resource.GetGenre()) == 0) return resource;
			}
			return null;
		}
		
		/// <summary>
		/// Reuses a listed entry by copying it into loadStatus; only a cache miss costs a
		/// GETFILESTATUS request.
		/// </summary>
		private async Task LoadFileStatusAsync(string loadPath, TrackRecord loadStatus)
        
		{
			TrackRecord cached;
			cached = FindCachedResource(loadPath);
			if (cached != null)
			{
				loadStatus.CopyFrom(cached);
				return;
			}
			await FetchFileStatusAsync(loadPath, loadStatus);
		}
		
		private async Task FetchHomeDirectoryAsync(TextBuffer3 homeBuffer)
        
		{
			TextBuffer3 url;
			url = new TextBuffer3();
			BuildOperationUrl("GETHOMEDIRECTORY", "", url);
			await SendHeaderAsync(url.T(), 1, "");
			SetPath("/json/Path");
			// The path is read from /json/Path after SetPath, and the caller's buffer is
			// overwritten.
			homeBuffer.m(base.FinishAsync());
		}
		
		protected internal async Task FetchFileStatusAsync(string fileStatusPath, TrackRecord fileStatusTarget)
        
		{
			TextBuffer3 normalizedPath;
			TextBuffer3 url;
			normalizedPath = new TextBuffer3();
			url = new TextBuffer3();
			NormalizePath(fileStatusPath, normalizedPath);
			BuildOperationUrl("GETFILESTATUS", normalizedPath.T(), url);
			await SendHeaderAsync(url.T(), 1, "");
			await ParseFileStatusAsync("/json/FileStatus", fileStatusTarget);
			// Genre is set from the normalized path after parsing, so lookups in
			// FindCachedResource compare against this form.
			fileStatusTarget.SetGenre(normalizedPath.T());
			if (normalizedPath.H() > 1 && normalizedPath.Ty('/') > -1)
			{
				// Overrides any Artist value from pathSuffix, since a GETFILESTATUS response for a
				// single path gives no suffix to use.
				normalizedPath.U(normalizedPath.Ty('/') + 1);
				fileStatusTarget.SetArtist(normalizedPath.T());
			}
		}
		
		private async Task ReadContentSummaryAsync(PlaybackCursor summaryTarget)
        
		{
			int typeCount;
			int typeIndex;
			TextBuffer3 typeName;
			long typeQuota;
			long typeConsumed;
			// Each summary field is set only when its JSON path exists; absent fields keep the
			// values left by Reset.
			if (await base.ExtractHeader("/json/ContentSummary/directoryCount") == true)
			{
				summaryTarget.SetPosition(GetEcdheCurves());
			}
			if (await base.ExtractHeader("/json/ContentSummary/fileCount") == true)
			{
				summaryTarget.SetLength(GetEcdheCurves());
			}
			if (await base.ExtractHeader("/json/ContentSummary/quota") == true)
			{
				summaryTarget.SetAnchor(GetEcdheCurves());
			}
			if (await base.ExtractHeader("/json/ContentSummary/length") == true)
			{
				summaryTarget.SetStart(GetEcdheCurves());
			}
			if (await base.ExtractHeader("/json/ContentSummary/spaceQuota") == true)
			{
				summaryTarget.SetEnd(GetEcdheCurves());
			}
			if (await base.ExtractHeader("/json/ContentSummary/spaceConsumed") == true)
			{
				summaryTarget.SetOffset(GetEcdheCurves());
			}
			if (await base.ExtractHeader("/json/ContentSummary/typeQuota") == true)
			{
				typeCount = base.GetTimeout();
				// JSON array indexes here start at 1 and run up to the count from
				// base.GetTimeout(), inclusive.
				for (typeIndex = 1; typeIndex <= typeCount; typeIndex++)
				{
					typeName = new TextBuffer3();
					AppendIndex("/json/ContentSummary/typeQuota", typeIndex);
					typeName.m(base.FinishAsync());
					AppendIndexedPath("/json/ContentSummary/typeQuota", typeIndex, "/quota");
					typeQuota = GetEcdheCurves();
					AppendIndexedPath("/json/ContentSummary/typeQuota", typeIndex, "/consumed");
					typeConsumed = GetEcdheCurves();
					summaryTarget.Append(typeQuota, typeName.T(), typeConsumed);
					typeName = null;
				}
			}
		}
		
		private async Task ParseFileStatusesAsync(string listStatusPath)
        
		{
			TextBuffer3 parentPath;
			TextBuffer3 itemPath;
			int count;
			int index;
			TrackRecord resource;
			parentPath = new TextBuffer3();
			if (o("/", listStatusPath, 1) != 0)
			{
				parentPath.W('/');
			}
			parentPath.a(listStatusPath);
			// The parent path is made to end with '/' so AssignGenre can combine it with each
			// entry.
			if (!(parentPath.Ta("/")))
			{
				parentPath.W('/');
			}
			itemPath = new TextBuffer3();
			SetPath("/json/FileStatuses/FileStatus");
			count = base.GetTimeout();
			for (index = 1; index <= count; index++)
			{
				resource = new TrackRecord();
				// Entries are addressed as /json/FileStatuses/FileStatus/[1] through [count]; each
				// is cached and reported in the order read.
				itemPath.U("/json/FileStatuses/FileStatus/[%d]", new object[]{index});
				await ParseFileStatusAsync(itemPath.T(), resource);
				resource.AssignGenre(parentPath.T());
				resources.Add(resource);
				FireResourceList(resource.GetArtist(), resource.GetGenre(), resource.GetRank(), resource.GetFlags(), resource.GetTimestamp(), resource.GetDuration(), resource.GetComment(), resource.GetAlbum(), resource.GetTitle(), resource.GetKind());
				resource = null;
			}
		}
		
		/// <summary>
		/// Each field is copied only when its JSON path exists, so fields missing from the response
		/// keep whatever the target already held.
		/// </summary>
		private async Task ParseFileStatusAsync(string parsePath, TrackRecord parseTarget)
        
		{
			TextBuffer3 suffix;
			if (await ExistsPathAsync(parsePath, "/accessTime"))
			{
				parseTarget.SetTimestamp(GetEcdheCurves());
			}
			if (await ExistsPathAsync(parsePath, "/blockSize"))
			{
				parseTarget.SetSequence(GetEcdheCurves());
			}
			if (await ExistsPathAsync(parsePath, "/childrenNum"))
			{
				parseTarget.SetVersion(GetEcdheCurves());
			}
			if (await ExistsPathAsync(parsePath, "/group"))
			{
				parseTarget.SetTitle(base.FinishAsync());
			}
			if (await ExistsPathAsync(parsePath, "/modificationTime"))
			{
				parseTarget.SetFlags(GetEcdheCurves());
			}
			if (await ExistsPathAsync(parsePath, "/pathSuffix"))
			{
				suffix = new TextBuffer3();
				suffix.m(base.FinishAsync());
				parseTarget.SetArtist(suffix.T());
				suffix = null;
			}
			if (await ExistsPathAsync(parsePath, "/owner"))
			{
				parseTarget.SetAlbum(base.FinishAsync());
			}
			if (await ExistsPathAsync(parsePath, "/permission"))
			{
				parseTarget.SetComment(base.FinishAsync());
			}
			if (await ExistsPathAsync(parsePath, "/replication"))
			{
				parseTarget.SetKind(base.ConnectAsync());
			}
			if (await ExistsPathAsync(parsePath, "/length"))
			{
				parseTarget.SetDuration(GetEcdheCurves());
			}
			if (await ExistsPathAsync(parsePath, "/symlink"))
			{
				parseTarget.SetUrl(base.FinishAsync());
			}
			if (await ExistsPathAsync(parsePath, "/type"))
			{
				// Any type other than DIRECTORY or SYMLINK, such as FILE, gives rank 0.
				if (c("DIRECTORY", base.FinishAsync()) == 0)
				{
					parseTarget.SetRank(1);
				}
				else if (c("SYMLINK", base.FinishAsync()) == 0)
				{
					parseTarget.SetRank(2);
				}
				else
				{
					parseTarget.SetRank(0);
				}
			}
		}
		
		/// <summary>
		/// Sends the first step of a two-step upload or open with noredirect=true, so the server
		/// answers with JSON holding the data-node URL instead of a redirect. The name-node URL
		/// built into redirBuffer is then overwritten by /json/Location.
		/// </summary>
		protected internal async Task RequestRedirectAsync(string redirPath, string redirOp, TextBuffer3 redirBuffer)
        
		{
			int httpAction;
			bool found;
			httpAction = 2;
			// Default action code 2 covers APPEND; CREATE and OPEN pick their own codes.
			if (B(redirOp, "CREATE") == 0) httpAction = 5; else if (B(redirOp, "OPEN") == 0) httpAction = 1;
			BuildOperationUrl(redirOp, redirPath, redirBuffer);
			if (B(redirOp, "CREATE") == 0)
			{
				// The overwrite flag and CreatePermission apply only to CREATE; APPEND and OPEN
				// send neither.
				SetExtraHeader("overwrite", Overwrite ? "true" : "false");
				SetExtraHeaderIfNotEmpty("permission", createPermission.T());
			}
			SetExtraHeader("noredirect", "true");
			await SendHeaderAsync(redirBuffer.T(), httpAction, "");
			found = await ReadValueAsync("/json/Location", redirBuffer);
			// Error 600 is raised when the Location is missing or its buffer reports length 0.
			if (! found || redirBuffer.H() == 0) throw new MailException(600, "Server didn't redirect to a data node.");
		}
		
		private async Task WriteFileAsync(string writePath, bool append, bool writeFlag)
        
		{
			TextBuffer3 tempPath;
			bool encrypted;
			long length;
			TextBuffer3 dataNodeUrl;
			int httpAction;
			bool hasData;
			ValidateLocalFileReadable();
			tempPath = new TextBuffer3();
			encrypted = false;
			length = GetRemainingLength(transferData);
			// Encryption runs only for writeFlag callers with buffered bytes or an UploadStream,
			// and only when HasPendingData2 is true; the temp file's length then replaces the raw
			// length for progress.
			if (writeFlag && (length > 0 || UploadStream != null) && HasPendingData2())
			{
				ReadTempPath(tempPath);
				await EncryptFileAsync(tempPath.T(), true, transferData, UploadStream);
				encrypted = true;
				length = GetFileLength(tempPath.T());
			}
			try
			{
				// DebugLogging stays true across both requests so that SendRequest's finally block
				// skips ResetBuffers until the upload ends.
				DebugLogging = true;
				dataNodeUrl = new TextBuffer3();
				ResetBuffers();
				await RequestRedirectAsync(writePath, append?"APPEND":"CREATE", dataNodeUrl);
				hasData = await TryPrepareSourceAsync(tempPath.T());
				httpAction = append?2:5;
				// Set after the redirect request, so only the data-node request skips
				// PrepareRequestUrl's parameter handling.
				redirectedRequest = true;
				BeginProgressOnce(length);
				// Without prepared source data, only a bodyless request is sent to the data node.
				if (hasData)
				{
					await SendRequest(dataNodeUrl.T(), httpAction, transferData.GetBytes(), transferData.GetLength(), true);
				}
				else
				{
					await SendHeaderAsync(dataNodeUrl.T(), httpAction, "");
				}
				dataNodeUrl = null;
			}
			finally
			{
				DebugLogging = false;
				EndProgress();
				// The temp file is deleted in finally only when this call created it, even if the
				// upload failed.
				if (encrypted) DeleteLocalFile(tempPath.T());
				ResetSession2();
			}
		}
		
		private void CheckBooleanResult()
        
		{
			SetPath("/json/boolean");
			// Raises error 600 when the JSON boolean is false.
			if (!base.GetLocalFileName()) throw new MailException(600, "The operation failed for an unspecified reason (the server returned 'false')");
		}
		
		private void ApplyAuthMechanism()
        
		{
			// Modes 0 and 1 share one base setting; mode 1 differs only in that PrepareRequestUrl
			// adds user.name. Mode 5 passes the delegation token, and modes 2, 3 and 4 pass the
			// user name and password.
			if (authMechanism == 0 || authMechanism == 1)
			{
				cG(3);
			}
			else if (authMechanism == 5)
			{
				cG(6);
				base.bE(delegationToken.T());
			}
			else
			{
				if (authMechanism == 2)
				{
					cG(0);
				}
				else if (authMechanism == 3)
				{
					cG(4);
				}
				else if (authMechanism == 4)
				{
					cG(5);
				}
				else
				{
					throw new MailException(202, "Unknown AuthMechanism.");
				}
				base.cA(userName.T());
				base.co(password.T());
			}
		}
		
		private void AddCustomHeaders(bool skipExisting)
        
		{
			for (int index = 0; index < customHeaders.Count; index++)
			{
				ErrorBase header = (ErrorBase) customHeaders[index];
				// With skipExisting true, headers whose name is already queued are left out;
				// PrepareRequestUrl passes false, so every custom header is queued.
				if (skipExisting && ContainsHeader(ExtraHeaders, header.P())) continue;
				SetExtraHeader(header.P(), header.r());
			}
		}
		
		private void PrepareRequestUrl(string url, TextBuffer3 result)
        
		{
			result.m(url);
			result.y();
			// Data-node URLs from a Location response are used as returned, without user.name,
			// custom headers or parameter rewriting.
			if (redirectedRequest) return;
			if (authMechanism == 1 && userName.H() > 0)
			{
				SetExtraHeader("user.name", userName.T());
			}
			AddCustomHeaders(false);
			// Pairs in an existing query string are moved into the queued parameter list, so the
			// URL keeps only its part before '?' and every parameter is written back below.
			int queryStart = result.TE('?');
			if (queryStart > -1)
			{
				StringList pairs = new StringList();
				SplitInto(result.Th(queryStart + 1), "&", pairs);
				result.L(0, queryStart);
				TextBuffer3 name = new TextBuffer3();
				TextBuffer3 value = new TextBuffer3();
				for (int index = 0; index < pairs.GetCount(); index++)
				{
					name.m(pairs.GetString(index));
					int separator = name.TE('=');
					// A separator that is negative or not before the last index gives an empty
					// value, and the name is cut at the separator when it is positive; a separator
					// at 0 with text after it skips the pair. For separator 0 and H() 1, 0 < 0 is
					// false, so the pair is kept with an empty value.
					if (separator < 0 || !(separator < name.H() - 1))
					{
						value.L();
						if (separator > 0) name.L(0, separator);
					}
					else if (separator > 0)
					{
						value.m(name.Th(separator + 1));
						name.L(0, separator);
					}
					else
					{
						continue;
					}
					SetExtraHeader(name.T(), value.T());
				}
			}
			for (int index = 0; index < ExtraHeaders.Count; index++)
			{
				ErrorBase parameter = (ErrorBase) ExtraHeaders[index];
				// The first queued parameter starts the query with '?' and the rest follow with
				// '&'.
				result.W(index > 0 ? '&' : '?');
				result.TF(parameter.P());
				result.W('=');
				result.TF(parameter.r());
			}
		}
		
		protected internal override async Task SendRequest(string chunkPath, int httpAction, byte[] chunkData, int chunkCount, bool chunkFlag)
        
		{
			TextBuffer3 requestUrl;
			// A negative count means send the whole array.
			if (chunkCount < 0) chunkCount = chunkData.Length;
			requestUrl = new TextBuffer3();
			try
			{
				PrepareRequestUrl(chunkPath, requestUrl);
				// EncodeURL is set to FALSE or TRUE from the result of StringUtil.PI for the final
				// URL.
				await h(StringUtil.PI(requestUrl.T())?"EncodeURL=FALSE":"EncodeURL=TRUE");
				base.BF(requestUrl.T());
				U(chunkData, 0, chunkCount);
				await ExecuteRequestAsync(httpAction, chunkFlag);
			}
			finally
			{
				// ResetBuffers is skipped while WriteFileAsync holds DebugLogging true;
				// ResetSession2 always runs, clearing redirectedRequest.
				if (! DebugLogging) ResetBuffers();
				LogTransfer();
				ResetSession2();
			}
		}
		
		protected internal override void ResetSession2()
        
		{
			// Clearing here ensures that redirect mode lasts for one request only.
			redirectedRequest = false;
			cH(0);
			base.ResetSession2();
		}
		
		/// <summary>
		/// Always raises: the message is built from the RemoteException exception name plus its
		/// message when present, and any parse failure replaces it with a fixed text.
		/// </summary>
		protected internal override async Task HandleError(TextBuffer3 errorBody)
        
		{
			TextBuffer3 message;
			message = new TextBuffer3();
			base.GetSupportedGroups();
			try
			{
				Cursor.n(errorBody.T());
				await Cursor.No();
				Cursor.L("/json/RemoteException/exception");
				message.U("Server Error [%s]", new object[]{base.FinishAsync()});
				if (await base.ExtractHeader("/json/RemoteException/message") == true)
				{
					message.a(": ");
					message.a(base.FinishAsync());
				}
			}
			catch (System.Exception)
			{
				message.m("Unable to parse the response error from the received data.");
			}
			// Error 603 is used when message.Tn reports either security exception name; every
			// other error is 600.
			if (message.Tn("SecurityException") || message.Tn("AccessControlException")) throw new MailException(603, message.T());
			throw new MailException(600, message.T());
		}
		
		public void FireResourceList(string name, string path, int type, long size, long modifiedTime, long accessTime, string owner, string group, string permission, int replication)
        
		{
			// Without an owner that implements IResourceCountEvents, the event is dropped.
			if (events != null)
			{
				events.FireResourceList(name, path, type, size, modifiedTime, accessTime, owner, group, permission, replication);
			}
		}
	}
}
