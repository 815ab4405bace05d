using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	// DriveFileService's members that its pieces call and none of them holds: its settings, the request URL, the
	// readers of the Drive API's JSON answers (files, revisions, permissions, shared drives), the export formats
	// of Google documents and the resumable upload's session and range.
	internal partial class DriveFileService
	{
		// the CancellationToken of the component's method running
		internal System.Threading.CancellationToken cancellation = System.Threading.CancellationToken.None;

		internal void I(System.Threading.CancellationToken token)
		{
			cancellation = token;
		}

		protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry)
		{
			if (entry.MatchesKey("URL") || entry.MatchesKey("HostName"))
			{
				if (entry.IsKeyOnly()) return apiBaseUrl.T();
				apiBaseUrl.m(entry.RawValue());
				return "";
			}
			if (entry.MatchesKey("ListResourcesMode"))
			{
				if (entry.IsKeyOnly()) return HasPendingData().ToString();
				SetInputCount(entry.AsInt());
				return "";
			}
			if (entry.MatchesKey("MaxResults"))
			{
				if (entry.IsKeyOnly()) return GetMaxResults().ToString();
				SetMaxResults(entry.AsInt());
				return "";
			}
			TextBuffer3 exportFormat = entry.MatchesKey("DocsExportFormat") ? documentType : entry.MatchesKey("DrawingsExportFormat") ? imageType : entry.MatchesKey("SheetsExportFormat") ? spreadsheetType : entry.MatchesKey("SlidesExportFormat") ? presentationType : null;
			if (exportFormat != null)
			{
				if (entry.IsKeyOnly()) return exportFormat.T();
				exportFormat.m(entry.RawValue());
				return "";
			}
			if (entry.MatchesKey("IncludeItemsFromAllDrives"))
			{
				if (entry.IsKeyOnly()) return useDefaults ? "True" : "False";
				useDefaults = entry.AsBool();
				return "";
			}
			if (entry.MatchesKey("RevisionId"))
			{
				if (entry.IsKeyOnly()) return downloadBuffer.T();
				downloadBuffer.m(entry.RawValue());
				return "";
			}
			if (entry.MatchesKey("RequestedFields"))
			{
				if (entry.IsKeyOnly()) return fieldSelection.T();
				fieldSelection.m(entry.RawValue());
				return "";
			}
			if (oauthClient != null && oauthClient.IsOAuthSslOnly(entry)) return await oauthClient.GetOptionAsync(entry);
			if (oauthClient != null && entry.MatchesKey("LogLevel") && !entry.IsKeyOnly()) await oauthClient.GetOptionAsync(entry);
			return await base.HandleOptionAsync(entry);
		}

		// The end of a request: an upload session's absolute URL is used no longer; kept between the two requests
		// of an export (isLoggedIn)
		protected internal override void ResetSession2()
		{
			if (!isLoggedIn)
			{
				isAuthorized = false;
				base.ResetSession2();
			}
		}

		// The URL of a request: the API's base URL (not for an upload session's own URL) and path, the "q"
		// parameters joined with "and", the QueryParams, the path's own query and the other parameters.
		private void BuildRequestUrl(string path, TextBuffer3 url)
		{
			if (!isAuthorized)
			{
				url.m(apiBaseUrl.T());
				if (url.Ta("/")) url.m(url.T().Substring(0, url.H() - 1));
			}
			else
			{
				url.L();
			}
			url.a(path);

			TextBuffer3 query = new TextBuffer3();
			for (int i = ExtraHeaders.Count - 1; i >= 0; i--)
			{
				ErrorBase param = (ErrorBase)ExtraHeaders[i];
				if (Defaults.B(param.P(), "q") != 0) continue;
				if (query.H() > 0) query.a(" and ");
				query.W('(');
				query.a(param.r());
				query.W(')');
				ExtraHeaders.RemoveAt(i);
			}
			int queryIndex = -1;
			if (query.H() > 0)
			{
				queryIndex = ExtraHeaders.Count;
				AddHeader(ExtraHeaders, "q", query.T(), true);
			}
			for (int j = 0; j < pendingPermissions.Count; j++)
			{
				TextPair param = (TextPair)pendingPermissions[j];
				if (Defaults.B(param.GetName(), "q") == 0)
				{
					if (queryIndex >= 0)
					{
						if (Defaults.o(param.GetValue()) > 0)
						{
							ErrorBase existing = (ErrorBase)ExtraHeaders[queryIndex];
							existing.V("(" + existing.r() + ") and (" + param.GetValue() + ")");
						}
						continue;
					}
					queryIndex = ExtraHeaders.Count;
				}
				AddHeader(ExtraHeaders, param.GetName(), param.GetValue(), true);
			}

			int queryStart = url.TE('?');
			if (queryStart > -1)
			{
				string[] pairs = url.Th(queryStart + 1).Split('&');
				url.m(url.T().Substring(0, queryStart));
				foreach (string pair in pairs)
				{
					int separator = pair.IndexOf('=');
					if (separator == 0 || pair.Length == 0) continue;
					if (separator < 0) AddHeader(ExtraHeaders, pair, "", true);
					else AddHeader(ExtraHeaders, pair.Substring(0, separator), pair.Substring(separator + 1), true);
				}
			}

			for (int k = 0; k < ExtraHeaders.Count; k++)
			{
				ErrorBase param = (ErrorBase)ExtraHeaders[k];
				url.W(k > 0 ? '&' : '?');
				url.TF(param.P());
				url.W('=');
				url.TF(param.r());
			}
		}

		// The files of a files.list answer, into Children (the next page of a folder's children) or Resources.
		internal async Task LoadResourcesAsync(bool isSubsequentPage)
		{
			TextBuffer3 path = new TextBuffer3();
			path.m("/json/files");
			((ElementAccessor)this).SetPath(path.T());
			int count = GetTimeout();
			for (int i = 0; i < count; i++)
			{
				ShareInfo resource = new ShareInfo();
				path.m("/json/files");
				path.a("/[");
				path.AppendInt(i + 1);
				path.W(']');
				await LoadFileFieldsAsync(path.T(), resource);
				if (isSubsequentPage) folders.Add(resource); else permissionEntries.Add(resource);
				FireResourceList(resource.GetLabel(), resource.GetSubject(), resource.GetCategory(), resource.GetNote(), resource.GetPriority(), resource.GetLocale(), resource.GetDescription(), resource.GetTitleText(), resource.GetQuota(), resource.IsHidden());
			}
		}

		// The revisions of a revisions.list answer, into Resources.
		internal async Task ReadRevisionsAsync()
		{
			TextBuffer3 path = new TextBuffer3();
			path.m("/json/revisions");
			((ElementAccessor)this).SetPath(path.T());
			int count = GetTimeout();
			for (int i = 0; i < count; i++)
			{
				ShareInfo revision = new ShareInfo();
				path.m("/json/revisions");
				path.a("/[");
				path.AppendInt(i + 1);
				path.W(']');
				await ReadRevisionAsync(path.T(), revision);
				permissionEntries.Add(revision);
				FireResourceList(revision.GetLabel(), revision.GetSubject(), revision.GetCategory(), revision.GetNote(), revision.GetPriority(), revision.GetLocale(), revision.GetDescription(), revision.GetTitleText(), revision.GetQuota(), revision.IsHidden());
			}
		}

		internal async Task ReadRevisionAsync(string path, ShareInfo revision)
		{
			revision.SetPriority(2);
			if (await ExistsPathAsync(path, "/id")) revision.SetLabel(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/mimeType")) revision.SetKeyword(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/modifiedTime")) revision.SetTitleText(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/originalFilename")) revision.SetSubject(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/md5Checksum")) revision.SetAlias(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/size")) revision.SetQuota(GetEcdheCurves());
		}

		// A permission: id, role, type, email address, domain and whether the file can be discovered.
		internal async Task ReadAsync(string path, MediaInfo permission)
		{
			permission.SetWidth(0);
			if (await ExistsPathAsync(path, "/allowFileDiscovery")) permission.SetComplete(GetLocalFileName());
			if (await ExistsPathAsync(path, "/domain")) permission.SetTitle(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/emailAddress")) permission.SetSubtitle(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/id")) permission.SetCaption(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/role")) permission.SetHeight(ParseRole(((ElementAccessor)this).FinishAsync()));
			if (await ExistsPathAsync(path, "/type")) permission.SetDepth(ParseGranteeType(((ElementAccessor)this).FinishAsync()));
		}

		// A shared drive: id, name, created time, hidden, its capabilities and restrictions as flags.
		internal async Task LoadSharedDriveAsync(string path, LinkInfo drive)
		{
			if (await ExistsPathAsync(path, "/capabilities"))
			{
				string[] names = { "canAddChildren", "canChangeCopyRequiresWriterPermissionRestriction", "canChangeDomainUsersOnlyRestriction", "canChangeDriveBackground", "canChangeDriveMembersOnlyRestriction", "canComment", "canCopy", "canDeleteChildren", "canDeleteDrive", "canDownload", "canEdit", "canListChildren", "canManageMembers", "canReadRevisions", "canRename", "canRenameDrive", "canShare", "canTrashChildren" };
				int capabilities = 0;
				for (int i = 0; i < names.Length; i++)
				{
					if (await ExistsPathAsync(path, "/capabilities/" + names[i]) && GetLocalFileName()) capabilities |= 1 << i;
				}
				drive.SetLimit(capabilities);
			}
			if (await ExistsPathAsync(path, "/createdTime")) drive.SetPrefix(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/hidden")) drive.SetVerified(GetLocalFileName());
			if (await ExistsPathAsync(path, "/id")) drive.SetSuffix(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/name")) drive.SetNickname(((ElementAccessor)this).FinishAsync());
			if (await ExistsPathAsync(path, "/restrictions"))
			{
				string[] names = { "adminManagedRestrictions", "copyRequiresWriterPermission", "domainUsersOnly", "driveMembersOnly" };
				int restrictions = 0;
				for (int i = 0; i < names.Length; i++)
				{
					if (await ExistsPathAsync(path, "/restrictions/" + names[i]) && GetLocalFileName()) restrictions |= 1 << i;
				}
				drive.SetOffset(restrictions);
			}
		}

		// The export MIME type and file extension of a Google document's MIME type (empty for other files), from
		// the Docs/Drawings/Sheets/Slides export formats ("ext" or "ext,mimeType").
		private void pa(TextBuffer3 mimeType, TextBuffer3 extension)
		{
			TextBuffer3 format = new TextBuffer3();
			string[][] types;
			if (mimeType.o("application/vnd.google-apps.document"))
			{
				format.Ts(documentType);
				types = new string[][] { new[] { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }, new[] { "epub", "application/epub+zip" }, new[] { "htm", "text/html" }, new[] { "html", "text/html" }, new[] { "odt", "application/vnd.oasis.opendocument.text" }, new[] { "pdf", "application/pdf" }, new[] { "rtf", "application/rtf" }, new[] { "txt", "text/plain" }, new[] { "zip", "application/zip" } };
				ExportFormat(format, mimeType, types, "DocsExportFormat");
			}
			else if (mimeType.o("application/vnd.google-apps.drawing"))
			{
				format.Ts(imageType);
				types = new string[][] { new[] { "jpg", "image/jpeg" }, new[] { "jpeg", "image/jpeg" }, new[] { "pdf", "application/pdf" }, new[] { "png", "image/png" }, new[] { "svg", "image/svg+xml" } };
				ExportFormat(format, mimeType, types, "DrawingsExportFormat");
			}
			else if (mimeType.o("application/vnd.google-apps.form"))
			{
				mimeType.m("application/zip");
				format.m("zip");
			}
			else if (mimeType.o("application/vnd.google-apps.script"))
			{
				mimeType.m("application/vnd.google-apps.script+json");
				format.m("json");
			}
			else if (mimeType.o("application/vnd.google-apps.spreadsheet"))
			{
				format.Ts(spreadsheetType);
				types = new string[][] { new[] { "csv", "text/csv" }, new[] { "ods", "application/vnd.oasis.opendocument.spreadsheet" }, new[] { "pdf", "application/pdf" }, new[] { "tsv", "text/tab-separated-values" }, new[] { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }, new[] { "zip", "application/zip" } };
				ExportFormat(format, mimeType, types, "SheetsExportFormat");
			}
			else if (mimeType.o("application/vnd.google-apps.presentation"))
			{
				format.Ts(presentationType);
				types = new string[][] { new[] { "odp", "application/vnd.oasis.opendocument.presentation" }, new[] { "pdf", "application/pdf" }, new[] { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" }, new[] { "txt", "text/plain" } };
				ExportFormat(format, mimeType, types, "SlidesExportFormat");
			}
			else
			{
				mimeType.L();
				extension.L();
			}
			if (format.H() > 0)
			{
				extension.m(".");
				extension.a(format.T());
			}
		}

		private static void ExportFormat(TextBuffer3 format, TextBuffer3 mimeType, string[][] types, string setting)
		{
			if (format.TE('.') == 0) format.m(format.Th(1));
			int comma = format.TE(',');
			if (comma != -1)
			{
				mimeType.m(format.Th(comma + 1));
				format.m(format.T().Substring(0, comma));
				return;
			}
			foreach (string[] type in types)
			{
				if (Defaults.c(format.T(), type[0]) == 0)
				{
					mimeType.m(type[1]);
					return;
				}
			}
			throw new MailException(202, "Invalid value set for " + setting + " setting.");
		}

		// A resumable upload's session: its URL (the Location of the answer) is kept as ResumeURL.
		private async Task CreateUploadSessionAsync(long length, string mimeType, string resourceId)
		{
			TextBuffer3 path = new TextBuffer3();
			TextBuffer3 headers = new TextBuffer3();
			TextBuffer3 savedHeaders = new TextBuffer3();
			savedHeaders.m(CloseAsync());
			headers.m(CloseAsync());
			if (headers.H() > 0 && !headers.Ta("\r\n")) headers.a("\r\n");
			if (TransferActive)
			{
				headers.a("X-Upload-Content-Length: ");
				headers.n(length);
				headers.a("\r\n");
			}
			if (Defaults.o(mimeType) != 0)
			{
				headers.a("X-Upload-Content-Type: ");
				headers.a(mimeType);
				headers.a("\r\n");
			}
			path.m("/upload/drive/v3/files");
			if (Defaults.o(resourceId) > 0)
			{
				path.W('/');
				path.TF(resourceId);
			}
			SetExtraHeader("supportsAllDrives", "true");
			SetExtraHeader("uploadType", "resumable");
			cD(headers.T());
			try
			{
				await SendStringAsync(path.T(), Defaults.o(resourceId) == 0 ? 2 : 7, Builder.GetOutput(), false);
			}
			finally
			{
				cD(savedHeaders.T());
			}
			fileId.m(GetHeaderValue("Location"));
			if (fileId.H() == 0) throw new MailException(600, "Failed to create upload session.");
		}

		// The Content-Length and Content-Range of an upload's piece.
		private void SetContentRangeHeaders(long length, long first, long last, long total)
		{
			TextBuffer3 headers = new TextBuffer3();
			headers.m("Content-Length: ");
			headers.n(length);
			headers.a("\r\nContent-Range: bytes ");
			headers.n(first);
			headers.W('-');
			headers.n(last);
			headers.W('/');
			headers.n(total);
			headers.a("\r\n");
			cD(headers.T());
		}

		// After a resumable upload's piece failed: a 308 answer's Range tells where to go on (0), else 600.
		private int CheckUploadRange()
		{
			if (fvd.IndexOf("308", StringComparison.Ordinal) > 0)
			{
				TextBuffer3 range = new TextBuffer3();
				range.m(GetHeaderValue("Range"));
				int index = range.TE('-');
				if (range.H() > 0 && index > 0)
				{
					range.m(range.Th(index + 1));
					StartByte = range.x() + 1L;
					return 0;
				}
			}
			return 600;
		}

		private static long ParseLong(string text)
		{
			long value;
			return long.TryParse(text, out value) ? value : 0L;
		}
	}
}
