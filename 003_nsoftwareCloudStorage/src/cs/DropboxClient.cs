/*
 * Builds Dropbox API request bodies for file operations and either sends them or hands them back.
 * Each builder method calls ConfigureBuilder, writes named fields through SendHeadersAsync,
 * AddBoolAsync and related helpers, then reads the text with Builder.o(). CommitUploadAsync only
 * appends its text to the caller's chunkBuilder, while copy, move and metadata requests post to
 * fixed api.dropboxapi.com URLs.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class DropboxClient : ElementAccessor, ISharedLinkEvents, IBaseTransferEvents, ISslEvents
	{
		internal async Task CommitUploadAsync(string SourcePath, string TargetPath, long Offset, TextBuffer3 chunkBuilder)
		{
			((ElementAccessor)this).ConfigureBuilder();
			await Builder.Nv();
			// The session cursor section is written only for a resumed upload: a positive Offset
			// while a transfer is active.
			if (Offset > 0L && ((TransferEngine)this).TransferActive)
			{
				if (efh.H() == 0)
				{
					// Fails with code 508 when efh.H() returns zero.
					throw new MailException(508, "UploadSessionId must be set before attempting to commit a resumable upload.");
				}
				await Builder.y("cursor");
				await Builder.Nv();
				await SendHeadersAsync("session_id", efh.T());
				await AddLongAsync("offset", Offset);
				await Builder.Nr();
				await Builder.y("commit");
				await Builder.Nv();
			}
			await SendHeadersAsync("path", SourcePath);
			// When B returns zero, mode is written as a nested tag plus the IgnoreRange value;
			// otherwise TargetPath is sent as a plain mode string.
			if (((Defaults)this).B(TargetPath, "update") == 0)
			{
				await Builder.y("mode");
				await Builder.Nv();
				await SendHeadersAsync(".tag", TargetPath);
				await SendHeadersAsync("update", IgnoreRange.T());
				await Builder.Nr();
			}
			else
			{
				await SendHeadersAsync("mode", TargetPath);
			}
			await AddBoolAsync("autorename", eex);
			await AddPairAsync("client_modified", Y(efg.T(), eeq.T(), "yyyy-MM-ddTHH:mm:ssZ"), 2);
			await AddBoolAsync("mute", eeu);
			await Builder.Nr();
			// Repeats the earlier condition so the extra Builder.Nv calls made for the cursor stay
			// paired.
			if (Offset > 0L && ((TransferEngine)this).TransferActive)
			{
				await Builder.Nr();
			}
			chunkBuilder.m(Builder.o());
		}

		internal async Task CopyMoveAsync(string fromPath, string toPath, bool isCopy)
		{
			((ElementAccessor)this).ConfigureBuilder();
			await Builder.Nv();
			await SendHeadersAsync("from_path", fromPath);
			await SendHeadersAsync("to_path", toPath);
			await AddBoolAsync("autorename", eex);
			// A copy sends allow_shared_folder from eek, while a move sends
			// allow_ownership_transfer from c.
			await AddBoolAsync(isCopy ? "allow_shared_folder" : "allow_ownership_transfer", isCopy ? eek : c);
			await Builder.Nr();
			await SendHeaderAsync(isCopy ? "https://api.dropboxapi.com/2/files/copy_v2" : "https://api.dropboxapi.com/2/files/move_v2", 2, Builder.o());
		}

		internal async Task DownloadAsync(string path, bool overwrite)
		{
			TextBuffer3 headers = new TextBuffer3();
			TextBuffer3 body = new TextBuffer3();
			try
			{
				ResumeOrCleanup(overwrite);
				body.m(pZ());
				// For example, StartByte 1024 appends "Range: bytes=1024-", adding a CRLF first if
				// the existing headers lack one.
				if (StartByte > 0L)
				{
					headers.m(pZ());
					if (headers.H() > 0 && !headers.Ta("\r\n"))
					{
						headers.a("\r\n");
					}
					headers.a("Range: bytes=");
					headers.n(StartByte);
					headers.a("-\r\n");
					cD(headers.T());
				}
				efk = true;
				StartTransferDefault(overwrite);
				await SendStringAsync(path, 2, "", false);
			}
			finally
			{
				// Restores the value saved from pZ() before the Range change, even if sending
				// throws.
				cD(body.T());
				((TransferEngine)this).ResetTransfer();
			}
			await SendFragmentsAsync(eey, overwrite);
		}

		internal async Task LoadEntryAsync(string path, FileMetadata cache)
		{
			// A result from oV is copied into cache, and only a miss goes to o.
			FileMetadata entry = oV(path);
			if (entry != null)
			{
				cache.CopyFrom(entry);
			}
			else
			{
				await o(path, cache);
			}
		}

		internal async Task GetMetadataAsync(string path, FileMetadata limit)
		{
			((ElementAccessor)this).ConfigureBuilder();
			await Builder.Nv();
			await SendHeadersAsync("path", path);
			await AddBoolAsync("include_deleted", eer);
			await Builder.Nr();
			//endpoint documentation at https://www.dropbox.com/developers/documentation/http/documentation#files-get_metadata
			await SendHeaderAsync("https://api.dropboxapi.com/2/files/get_metadata", 2, Builder.o());
			await Z("/json", limit);
		}
	}
}
