/*
 * Reads and writes configuration options for the runner and forwards interrupts. A few options
 * live directly in the runner's fields, and CopyFile with a value starts a copy. Any other option
 * goes to one service chosen by RetryCount. That service is created on first use, kept in a
 * property and linked to the runner through a helper object. InterruptSessionAsync uses the same
 * RetryCount choice but never creates a service, and the last two methods each run one numbered
 * action.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	sealed partial class PipelineRunner : ExpectClient, IDirectoryEvents, ISslEvents
	{
		/// <summary>
		/// Options are tested in order and the first match wins. A key-only request returns the
		/// current value as text, and a request with a value stores it and returns an empty string.
		/// </summary>
		internal override async Task<string> HandleOptionAsync(ConfigEntry2 request) {
			if (request.MatchesKey("AllowTransferEventOnly")) {
				if (request.IsKeyOnly())
					return allowTransferEventOnly.ToString() ?? "";
				allowTransferEventOnly = request.AsBool();
				return "";
			}
			else if (request.MatchesKey("DateFormat")) {
				if (request.IsKeyOnly())
					return dateFormat.GetPattern();
				// The raw value is handed to the date format unparsed, so any check on the pattern
				// happens inside SetPattern.
				dateFormat.SetPattern(request.RawValue());
				return "";
			}
			else if (request.MatchesKey("EncryptionIV")) {
				if (request.IsKeyOnly())
					return GetEncryptionIv();
				SetEncryptionIv(request.RawValue());
				return "";
			}
			else if (request.MatchesKey("EncryptionKey")) {
				if (request.IsKeyOnly())
					return GetEncryptionKey();
				SetEncryptionKey(request.RawValue());
				return "";
			}
			else if (request.MatchesKey("IgnoreFileMaskCasing")) {
				if (request.IsKeyOnly())
					return ignoreFileMaskCasing.ToString() ?? "";
				ignoreFileMaskCasing = request.AsBool();
				return "";
			}
			else if (request.MatchesKey("NewVersionOnOverwrite")) {
				if (request.IsKeyOnly())
					return newVersionOnOverwrite ? "True" : "False";
				newVersionOnOverwrite = request.AsBool();
				return "";
			}
			else if (request.MatchesKey("NormalizedFileName") && request.IsKeyOnly()) {
				// Any RetryCount other than 3 throws error 601, even when the index would be
				// valid.
				if (RetryCount != 3)
					throw new MailException(601, "NormalizedFileName can only be used with the GoogleDrive provider.");
				int index = request.ParsedIndex();
				// An index outside the list returns an empty string rather than throwing. For
				// example, with Files.Count of 2, index 2 or index -1 both give "".
				if (index >= 0 && index < Files.Count) {
					// Every entry reached here must be a FileNameSource, or the cast throws
					// InvalidCastException.
					return ((FileNameSource)Files[index]).GetNormalizedName();
				}
				else {
					return "";
				}
			}
			else if (request.MatchesKey("RecursiveDirList")) {
				if (request.IsKeyOnly())
					return recursiveDirList.ToString() ?? "";
				recursiveDirList = request.AsBool();
				return "";
			}
			// CopyFile needs a value. A key-only CopyFile request is not handled here and falls
			// through to the dispatch.
			if (request.MatchesKey("CopyFile") && !request.IsKeyOnly()) {
				await CopyFileAsync(request.RawValue());
				return "";
			}

			// Each case builds its service at most once and reuses it while the property stays
			// non-null. The service is constructed around its helper, and then helper.Attach links
			// the helper back to it. A new case therefore needs its own property, helper and
			// Attach call in this same order.
			switch (RetryCount) {
			case 0:
				if (MoveService == null) {
					CacheHelper cacheHelper = new CacheHelper(this);
					MoveService = new ParameterHandler(cacheHelper, Connection);
					cacheHelper.Attach(MoveService);
				}
				return await MoveService.HandleOptionAsync(request);
			case 6:
				if (AuthService == null) {
					FooterWriter footerWriter = new FooterWriter(this);
					AuthService = new CloudFileClient2(footerWriter, Connection);
					footerWriter.Attach(AuthService);
				}
				return await AuthService.HandleOptionAsync(request);
			case 11:
				if (DeleteService == null) {
					ListHelper listHelper = new ListHelper(this);
					DeleteService = new ChartBuilder(listHelper, Connection);
					listHelper.Attach(DeleteService);
				}
				return await DeleteService.HandleOptionAsync(request);
			case 12:
				if (CopyService == null) {
					ImageWriter imageWriter = new ImageWriter(this);
					CopyService = new RemoteFileClient(imageWriter, Connection);
					imageWriter.Attach(CopyService);
				}
				return await CopyService.HandleOptionAsync(request);
			case 1:
				if (ExportService == null) {
					ChunkHelper chunkHelper = new ChunkHelper(this);
					ExportService = new ChunkHandler(chunkHelper, Connection);
					chunkHelper.Attach(ExportService);
				}
				return await ExportService.HandleOptionAsync(request);
			case 8:
				if (ArchiveService == null) {
					QueueDispatcher queueDispatcher = new QueueDispatcher(this);
					ArchiveService = new BodyBuilder(queueDispatcher, Connection);
					queueDispatcher.Attach(ArchiveService);
				}
				return await ArchiveService.HandleOptionAsync(request);
			case 2:
				if (ListService == null) {
					SectionWriter sectionWriter = new SectionWriter(this);
					// This service and several below also take the runner itself as a third
					// constructor argument. The others get only the helper and Connection.
					ListService = new AppendixBuilder(sectionWriter, Connection, this);
					sectionWriter.Attach(ListService);
				}
				return await ListService.HandleOptionAsync(request);
			case 3:
				if (InfoService == null) {
					DirectoryHelper directoryHelper = new DirectoryHelper(this);
					InfoService = new SyncSession(directoryHelper, Connection, this);
					directoryHelper.Attach(InfoService);
				}
				return await InfoService.HandleOptionAsync(request);
			case 9:
				if (ExistsService == null) {
					ParagraphWriter paragraphWriter = new ParagraphWriter(this);
					ExistsService = new ParagraphBuilder(paragraphWriter, Connection, this);
					paragraphWriter.Attach(ExistsService);
				}
				return await ExistsService.HandleOptionAsync(request);
			case 10:
				if (LogService == null) {
					LinkWriter linkWriter = new LinkWriter(this);
					LogService = new HadoopDfsFileSystem(linkWriter, Connection, this);
					linkWriter.Attach(LogService);
				}
				return await LogService.HandleOptionAsync(request);
			case 13:
				if (NotifyService == null) {
					ColumnWriter columnWriter = new ColumnWriter(this);
					NotifyService = new ColumnBuilder(columnWriter, Connection, this);
					columnWriter.Attach(NotifyService);
				}
				return await NotifyService.HandleOptionAsync(request);
			case 14:
				if (SessionService == null) {
					ConfigHelper configHelper = new ConfigHelper(this);
					SessionService = new ConfigHandler(configHelper, Connection, this);
					configHelper.Attach(SessionService);
				}
				return await SessionService.HandleOptionAsync(request);
			case 4:
				if (ConfigService == null) {
					MarginWriter marginWriter = new MarginWriter(this);
					ConfigService = new MarginBuilder(marginWriter, Connection, this);
					marginWriter.Attach(ConfigService);
				}
				return await ConfigService.HandleOptionAsync(request);
			case 7:
				if (BackupService == null) {
					PageWriter pageWriter = new PageWriter(this);
					BackupService = new PageBuilder(pageWriter, Connection);
					pageWriter.Attach(BackupService);
				}
				return await BackupService.HandleOptionAsync(request);
			}
			// A RetryCount value with no case, such as 5, passes the option to the base class
			// unchanged.
			return await base.HandleOptionAsync(request);
		}

		/// <summary>
		/// Only a service that already exists for the current RetryCount is interrupted. An unused
		/// service is not created just to be interrupted, and an unmatched RetryCount does nothing,
		/// with no call to the base class.
		/// </summary>
		internal override async Task InterruptSessionAsync() {
			switch (RetryCount) {
			case 0:
				if (MoveService != null)
					await MoveService.InterruptSessionAsync();
				break;
			case 6:
				if (AuthService != null)
					await AuthService.InterruptSessionAsync();
				break;
			case 11:
				if (DeleteService != null)
					await DeleteService.InterruptSessionAsync();
				break;
			case 12:
				if (CopyService != null)
					await CopyService.InterruptSessionAsync();
				break;
			case 1:
				if (ExportService != null)
					await ExportService.InterruptSessionAsync();
				break;
			case 8:
				if (ArchiveService != null)
					await ArchiveService.InterruptSessionAsync();
				break;
			case 2:
				if (ListService != null)
					await ListService.InterruptSessionAsync();
				break;
			case 3:
				if (InfoService != null)
					await InfoService.InterruptSessionAsync();
				break;
			case 9:
				if (ExistsService != null)
					await ExistsService.InterruptSessionAsync();
				break;
			case 10:
				if (LogService != null)
					await LogService.InterruptSessionAsync();
				break;
			case 13:
				if (NotifyService != null)
					await NotifyService.InterruptSessionAsync();
				break;
			case 14:
				if (SessionService != null)
					await SessionService.InterruptSessionAsync();
				break;
			case 4:
				if (ConfigService != null)
					await ConfigService.InterruptSessionAsync();
				break;
			case 7:
				if (BackupService != null)
					await BackupService.InterruptSessionAsync();
				break;
			}
		}

		internal async Task PingProviderAsync(string providerName) {
			// Runs action 6, passing the provider name as its argument.
			await RunActionAsync(6, providerName);
		}

		internal async Task StartProviderAsync() {
			// Runs action 4 with an empty argument.
			await RunActionAsync(4, "");
		}
	}
}
