/*
 * Builds Google Drive v3 request paths and query parameters to download, export, read metadata
 * for, re-parent and list files, then reads the JSON replies into the component's collections.
 * Each request method builds a path in a TextBuffer3, sets extra headers that act as query
 * parameters, and sends it through SendStringAsync or SendHeaderAsync with a numeric request code.
 * When downloadBuffer holds text, file requests go to that revision of the file rather than the
 * file itself. The listing methods walk indexed JSON paths such as /json/changes/[1], adding one
 * object per element and raising one event per element.
 */
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents
	{

		#region Methods

		/// <summary>
		/// Downloads file content with alt=media, starting the transfer at offset; the value
		/// returned by CloseAsync first is passed back to cD in finally, so it is handed back
		/// whether the send succeeds or throws.
		/// </summary>
		internal async Task WriteChunkAsync(string fileId, long offset)
		{
			TextBuffer3 path;
			TextBuffer3 headers;
			TextBuffer3 savedHeaders;

			path = new TextBuffer3();
			headers = new TextBuffer3();
			savedHeaders = new TextBuffer3();

			try
			{
				savedHeaders.Set(CloseAsync());
				path.Set("/drive/v3/files");
				path.AppendChar('/');
				path.AppendEscaped(fileId);

				SetExtraHeader("alt", "media");
				SetExtraHeader("supportsAllDrives", "true");

				ResumeOrCleanup(true);

				// A non-empty downloadBuffer switches the target to
				// /drive/v3/files/{fileId}/revisions/{revisionId}.
				if (downloadBuffer.GetLength() > 0)
				{
					path.Append("/revisions/");
					path.AppendEscaped(downloadBuffer.GetText());
				}

				// For a resumed transfer an open-ended range is added, e.g. StartByte 500 gives
				// "Range: bytes=500-"; a CRLF goes first when the existing text lacks one, so the
				// two header lines stay separate.
				if (StartByte > 0L)
				{
					headers.Set(CloseAsync());

					if (headers.GetLength() > 0 && !headers.EndsWith("\r\n"))
					{
						headers.Append("\r\n");
					}

					headers.Append("Range: bytes=");
					headers.n(StartByte);
					headers.Append("-\r\n");

					cD(headers.GetText());
				}

				StartTransferAt(true, offset);

				await SendStringAsync(path.GetText(), 1, "", false);
			}
			finally
			{
				cD(savedHeaders.GetText());
				ResetTransfer();
			}

			// Runs after the finally block, so the fragments are sent only when the request above
			// did not throw.
			await SendFragmentsAsync(fileBytes, true);
		}

		/// <summary>
		/// Makes two sends to the same /export path: the first, with code 3 and isLoggedIn set,
		/// gets the Content-Length used as the transfer start for the second, with code 1.
		/// </summary>
		internal async Task ExportFileAsync(string fileId, string exportMimeType)
		{
			TextBuffer3 path;

			ValidateOverwrite();

			path = new TextBuffer3();

			try
			{
				path.Set("/drive/v3/files");
				path.AppendChar('/');
				path.AppendEscaped(fileId);
				path.Append("/export");

				SetExtraHeader("mimeType", exportMimeType);
				SetExtraHeader("supportsAllDrives", "true");

				SetRequestHeader("Range", "bytes=0-");
				SetRequestHeader("Accept-Encoding", "identity");

				isLoggedIn = true;

				await SendStringAsync(path.GetText(), 3, "", false);

				isLoggedIn = false;

				// The size comes from the first reply's Content-Length header.
				StartTransferAt(false, ParseLong(GetHeaderValue("Content-Length")));

				await SendStringAsync(path.GetText(), 1, "", false);
			}
			finally
			{
				isLoggedIn = false;
				ResetTransfer();
			}

			// The body goes into fileBytes only when there is no local file state and no
			// DecryptionSource.
			if (LocalFileState.GetLength() == 0 && DecryptionSource == null)
			{
				ReadBodyInto(fileBytes);
			}
		}

		/// <summary>
		/// DebugLogging stays on for the whole permission request and is turned off in finally,
		/// even if ApplyPermissionAsync throws.
		/// </summary>
		internal async Task AddPermissionEntryAsync(string fileId, string query, ShareInfo parameters)
		{
			try
			{
				DebugLogging = true;

				ResetBuffers();

				await ApplyPermissionAsync(fileId, query, parameters);
			}
			finally
			{
				DebugLogging = false;
			}
		}

		/// <summary>
		/// Fetches metadata for a file or, when downloadBuffer is set, for one of its revisions;
		/// the same test picks the parser for the reply.
		/// </summary>
		internal async Task ApplyPermissionAsync(string fileId, string fields, ShareInfo parameters)
		{
			TextBuffer3 path;

			path = new TextBuffer3();
			path.Set("/drive/v3/files");
			path.AppendChar('/');
			path.AppendEscaped(fileId);

			SetExtraHeaderIfNotEmpty("fields", fields);

			if (downloadBuffer.GetLength() > 0)
			{
				path.Append("/revisions/");
				path.AppendEscaped(downloadBuffer.GetText());
			}
			else
			{
				// supportsAllDrives is sent only for the file path, not the revision path.
				SetExtraHeader("supportsAllDrives", "true");
			}

			await SendHeaderAsync(path.GetText(), 1, "");

			if (downloadBuffer.GetLength() > 0)
			{
				await ReadRevisionAsync("/json", parameters);
			}
			else
			{
				await LoadFileFieldsAsync("/json", parameters);
			}
		}

		/// <summary>
		/// isSubsequentPage picks which stored token is sent (searchQuery or fileTitle), which
		/// collection may be cleared, and where the next token is stored.
		/// </summary>
		internal async Task ListResourcesPageAsync(bool isSubsequentPage)
		{
			TextBuffer3 corpora;
			bool hasNextToken;

			// Scope 2 lists a single shared drive, whose Id is read from mimeType and sent as
			// driveId.
			if (listResourcesScope == 2 && mimeType.GetLength() == 0)
			{
				throw new MailException(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");
			}

			corpora = new TextBuffer3();

			SetExtraHeader("supportsAllDrives", "true");

			FormatScopeType(listResourcesScope, corpora);
			SetExtraHeader("corpora", corpora.GetText());

			WriteFieldSelection("files(copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink),nextPageToken,incompleteSearch");

			SetExtraHeaderIfNotEmpty("pageToken", isSubsequentPage ? searchQuery.GetText() : fileTitle.GetText());

			SetExtraHeaderIfInt(maxResults != -1, "pageSize", maxResults);

			SetExtraHeaderIf(listResourcesScope >= 2 || useDefaults, "includeItemsFromAllDrives", "true");
			SetExtraHeaderIf(listResourcesScope == 2, "driveId", mimeType.GetText());

			// Mode 1 excludes folders and mode 2 lists only folders; any other mode sends no q
			// filter.
			if (listResourcesMode == 1)
			{
				AddHeader(ExtraHeaders, "q", "mimeType != 'application/vnd.google-apps.folder'", true);
			}
			else if (listResourcesMode == 2)
			{
				AddHeader(ExtraHeaders, "q", "mimeType = 'application/vnd.google-apps.folder'", true);
			}

			await SendHeaderAsync("/drive/v3/files", 1, "");

			// Earlier results are kept only when AccumulatePages is set and a page token was sent;
			// otherwise the collection is cleared before loading.
			if (isSubsequentPage && (!AccumulatePages || searchQuery.GetLength() == 0))
			{
				folders.Clear();
			}
			else if (!isSubsequentPage && (!AccumulatePages || fileTitle.GetLength() == 0))
			{
				permissionEntries.Clear();
			}

			await LoadResourcesAsync(isSubsequentPage);

			// An absent nextPageToken stores an empty string, so no pageToken is sent on the next
			// call.
			if (isSubsequentPage)
			{
				hasNextToken = await ExtractHeader("/json/nextPageToken");
				SetEncryptionIv(hasNextToken ? ((ElementAccessor)this).FinishAsync() : "");
			}
			else
			{
				hasNextToken = await ExtractHeader("/json/nextPageToken");
				SetFileTitle(hasNextToken ? ((ElementAccessor)this).FinishAsync() : "");
			}

			// isCancelled is true only when incompleteSearch is present and GetLocalFileName also
			// returns true.
			isCancelled = await ExtractHeader("/json/incompleteSearch") && GetLocalFileName();
		}

		/// <summary>
		/// Moves a file between parents given comma-separated Id lists, and returns without any
		/// request when both lists split to nothing.
		/// </summary>
		internal async Task UpdateParentsAsync(string fileId, string removeParents, string addParents)
		{
			TextBuffer3 removeList;
			TextBuffer3 addList;
			TextBuffer3 path;

			removeList = new TextBuffer3();
			addList = new TextBuffer3();

			AppendSplitValues(removeParents, ",", removeList);
			AppendSplitValues(addParents, ",", addList);

			if (removeList.GetLength() == 0 && addList.GetLength() == 0) return;

			path = new TextBuffer3();
			path.Set("/drive/v3/files");
			path.AppendChar('/');
			path.AppendEscaped(fileId);

			SetExtraHeader("supportsAllDrives", "true");
			SetExtraHeader("fields", "id,parents");
			SetExtraHeaderIfNotEmpty("removeParents", removeList.GetText());
			SetExtraHeaderIfNotEmpty("addParents", addList.GetText());

			ConfigureBuilder();

			// The JSON body carries modifiedTime only when importBuffer has text; otherwise
			// Builder's output is sent unchanged with code 7.
			if (importBuffer.GetLength() > 0)
			{
				await Builder.WriteOpenBraceAsync();

				await AddPairAsync("modifiedTime", importBuffer.GetText(), 2);

				await Builder.WriteCloseBraceAsync();
			}

			await SendHeaderAsync(path.GetText(), 7, Builder.GetOutput());
		}

		/// <summary>
		/// Reads each element of /json/changes into a RetryState, adds it to files2 and raises the
		/// change event for it.
		/// </summary>
		internal async Task ListChangesAsync()
		{
			TextBuffer3 path;
			RetryState change;
			int count;

			path = new TextBuffer3();
			path.Set("/json/changes");

			((ElementAccessor)this).SetPath(path.GetText());

			count = GetTimeout();

			for (int i = 0; i < count; i++)
			{
				change = new RetryState();

				path.Set("/json/changes");
				path.Append("/[");
				// The JSON path indexes are 1-based, so element i is read as [i + 1].
				path.AppendInt(i + 1);
				path.AppendChar(']');

				await ResolveAsync(path.GetText(), change);

				files2.Add(change);

				FireChangeList(change.GetErrorTag(), change.GetErrorSummary(), change.IsRetryable(), change.GetUserMessage(), change.GetAttempts());

				change = null;
			}
		}

		/// <summary>
		/// Each field is copied only when its sub-path exists; a missing field leaves that member
		/// at its default.
		/// </summary>
		internal async Task ResolveAsync(string path, RetryState change)
		{
			if (await ExistsPathAsync(path, "/removed"))
			{
				change.SetRetryable(GetLocalFileName());
			}

			if (await ExistsPathAsync(path, "/fileId"))
			{
				change.SetErrorTag(((ElementAccessor)this).FinishAsync());
			}

			if (await ExistsPathAsync(path, "/driveId"))
			{
				change.SetErrorSummary(((ElementAccessor)this).FinishAsync());
			}

			if (await ExistsPathAsync(path, "/time"))
			{
				change.SetUserMessage(((ElementAccessor)this).FinishAsync());
			}

			if (await ExistsPathAsync(path, "/changeType"))
			{
				change.SetAttempts(IsDriveScope(((ElementAccessor)this).FinishAsync()));
			}
		}

		/// <summary>
		/// Reads each element of /json/permissions into a MediaInfo, adds it to sharedDrives and
		/// raises the permission event for it, using the count returned by GetTimeout.
		/// </summary>
		internal async Task ListPermissionsAsync()
		{
			TextBuffer3 path;
			MediaInfo permission;
			int count;

			path = new TextBuffer3();
			path.Set("/json/permissions");

			((ElementAccessor)this).SetPath(path.GetText());

			count = GetTimeout();

			for (int i = 0; i < count; i++)
			{
				permission = new MediaInfo();

				path.Set("/json/permissions");
				path.Append("/[");
				path.AppendInt(i + 1);
				path.AppendChar(']');

				await ReadAsync(path.GetText(), permission);

				sharedDrives.Add(permission);

				FirePermissionList(permission.GetCaption(), permission.GetHeight(), permission.GetDepth(), permission.GetSubtitle(), permission.GetTitle(), permission.IsComplete());

				permission = null;
			}
		}

		#endregion
	}
}
