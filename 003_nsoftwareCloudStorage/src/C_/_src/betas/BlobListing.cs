/*
 * Builds and sends blob storage REST requests and, for signing, produces a shared access signature
 * without sending anything. Each method checks its arguments and shared properties, stages query
 * parameters with SetExtraHeader and request headers with SetRequestHeader, builds the target URI
 * with BuildBlobUri, then sends through SendHeaderAsync or SendContentAsync and reads the response
 * back into instance state. ScratchBuffer is reused by every method as a temporary output. marker
 * carries the current lease id between calls, and containerName and copySource carry the paging
 * markers for blob and container listings.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
	partial class BlobListing : RequestBase, IBlobEvents, IBaseTransferEvents, ISslEvents
	{
		/// <summary>
		/// Computes the signature locally and returns the query text left in ScratchBuffer, so no
		/// request is sent.
		/// </summary>
		public async Task<string> SignAsync(string blob, string permissions, string startTime, string expiryTime)
		{
			EnsureContainerSet();
			RequireNonEmpty(accountName2.GetValue(), "The Account property must be set before calling this method.");
			RequireNonEmpty(accountName.GetValue(), "The AccessKey property must be set before calling this method.");
			// A non-empty "si" entry among the extra headers lifts the requirement for permissions
			// and expiry time, which are otherwise mandatory.
			int index = FindHeaderIndex(extraHeaders, "si");
			if (index < 0 || TextLength(((ErrorBase)extraHeaders[index]).GetValue()) == 0)
			{
				RequireNonEmpty(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
				RequireNonEmpty(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
			}
			ScratchBuffer.Clear();
			try
			{
				TextBuffer3 resource = null;
				SetExtraHeader("sv", apiVersion.GetValue());
				SetExtraHeaderIfNotEmpty("sp", permissions);
				SetExtraHeaderIfNotEmpty("st", startTime);
				SetExtraHeaderIfNotEmpty("se", expiryTime);
				// The "sr" value follows from the inputs: "bs" for a named blob when copyId2 holds
				// a snapshot, "b" for a named blob without one, and "c" when blob is empty.
				if (TextLength(blob) > 0)
				{
					if (copyId2.GetLength() > 0)
					{
						SetExtraHeader("snapshot", copyId2.GetValue());
						SetExtraHeader("sr", "bs");
					}
					else
					{
						SetExtraHeader("sr", "b");
					}
				}
				else
				{
					SetExtraHeader("sr", "c");
				}
				// The signed resource is blobPath, plus "/" and the blob name when one is given;
				// for example "docs" and "a.txt" give "docs/a.txt".
				resource = new TextBuffer3();
				resource.SetValue(blobPath.GetValue());
				if (TextLength(blob) > 0)
				{
					resource.AppendChar('/');
					resource.Append(blob);
				}
				ApplyHeaders(true);
				pathEncoder.Configure(accountName2.GetValue(), accountName.GetValue());
				pathEncoder.Sign("blob", resource.GetValue(), ExtraHeaders, ScratchBuffer);
				// "sig" is added only after signing, so it is not part of the input that Sign
				// hashes.
				SetExtraHeader("sig", ScratchBuffer.GetValue());
				// resource is reused here for the full URI, and ScratchBuffer is filled from it to
				// become the return value.
				BuildBlobUri(blobPath.GetValue(), blob, resource);
				ParseQueryString(resource.GetValue(), ScratchBuffer);
			}
			finally
			{
				// Runs in finally, so it happens whether signing succeeds or throws.
				ResetState2();
			}
			return ScratchBuffer.GetValue();
		}

		public async Task CommitBlockListAsync(string container, string identifier)
		{
			throw new MailException(601, "This method is not implemented; it is reserved for future use.");
		}

		/// <summary>
		/// Performs the lease call selected by leaseAction (0 to 4) on the blob, or on the
		/// container when blob is empty.
		/// </summary>
		public async Task ReadRangeAsync(string blob, int leaseAction, string proposedLeaseId, int duration)
		{
			if (leaseAction < 0 || leaseAction > 4) throw new MailException(202, "LeaseAction must be 0, 1, 2, 3, or 4.");
			if (leaseAction >= 1 && leaseAction <= 3 && marker.GetLength() == 0) throw new MailException(202, "The LeaseId property must be set before calling this method with a LeaseAction of 1, 2, or 3.");
			if (leaseAction == 2 && TextLength(proposedLeaseId) == 0) throw new MailException(202, "When LeaseAction is 2, NewLeaseId must be specified.");
			// For action 0, -1 or 15 to 60 is accepted: 30 passes and 10 throws. Action 4 also
			// accepts 0.
			if (leaseAction == 0 && duration != -1 && (duration < 15 || duration > 60)) throw new MailException(202, "When LeaseAction is 0, Duration must be -1 (infinite), or a number of seconds in the range 15 to 60.");
			if (leaseAction == 4 && duration != -1 && (duration < 0 || duration > 60)) throw new MailException(202, "When LeaseAction is 4, Duration must be -1 (unspecified), or a number of seconds in the range 0 to 60.");
			TextBuffer3 resource = new TextBuffer3();
			BuildBlobUri(blobPath.GetValue(), blob, resource);
			SetExtraHeader("comp", "lease");
			WriteLeaseAction(leaseAction, ScratchBuffer);
			SetRequestHeader("x-ms-lease-action", ScratchBuffer.GetValue());
			if (TextLength(blob) == 0)
			{
				SetExtraHeader("restype", "container");
			}
			else
			{
				SetRequestHeaderIfNotEmpty("If-Match", continuationToken.GetValue());
			}
			if (leaseAction >= 1 && leaseAction <= 3)
			{
				SetRequestHeader("x-ms-lease-id", marker.GetValue());
			}
			if (leaseAction == 0 || leaseAction == 2)
			{
				SetRequestHeaderIfNotEmpty("x-ms-proposed-lease-id", proposedLeaseId);
			}
			if (leaseAction == 0)
			{
				SetRequestHeaderInt("x-ms-lease-duration", duration);
			}
			if (leaseAction == 4 && duration != -1)
			{
				SetRequestHeaderInt("x-ms-lease-break-period", duration);
			}
			await SendHeaderAsync(resource.GetValue(), 5, "");
			// marker tracks the lease after the call: actions 0 and 1 take the returned
			// x-ms-lease-id, 2 takes the proposed id, 3 clears it, and 4 leaves it as it was.
			if (leaseAction <= 1)
			{
				marker.SetValue(GetHeaderValue("x-ms-lease-id"));
			}
			else if (leaseAction == 2)
			{
				marker.SetValue(proposedLeaseId);
			}
			else if (leaseAction == 3)
			{
				marker.Clear();
			}
			// Only action 4 stores the returned x-ms-lease-time; every other action sets -1.
			pendingOperation = (leaseAction == 4) ? ToLong(GetHeaderValue("x-ms-lease-time")) : -1;
		}

		/// <summary>
		/// Fetches one page of blobs. containerName is the marker sent with the request and is
		/// replaced by the NextMarker from the response.
		/// </summary>
		public async Task ListBlobsPageAsync()
		{
			EnsureContainerSet();
			TextBuffer3 resource = new TextBuffer3();
			BuildBlobUri(blobPath.GetValue(), "", resource);
			SetExtraHeader("restype", "container");
			SetExtraHeader("comp", "list");
			SetExtraHeaderIfNotEmpty("marker", containerName.GetValue());
			SetExtraHeaderIfNotEmpty("prefix", blobName.GetValue());
			SetExtraHeaderIfNotEmpty("delimiter", blobName2.GetValue());
			SetExtraHeaderIfInt((maxResults > 0), "maxresults", maxResults);
			// Four flags add include values in a fixed order. isSecondary and isMetadataLoaded
			// alone give "metadata,snapshots", and no flags give an empty value, so the parameter
			// is left out.
			var includes = new StringList();
			if (isContainerSet)
			{
				includes.AddText("deleted");
			}
			if (isSecondary)
			{
				includes.AddText("metadata");
			}
			if (isMetadataLoaded)
			{
				includes.AddText("snapshots");
			}
			if (isSnapshotRequested)
			{
				includes.AddText("uncommittedblobs");
			}
			JoinValues(includes, ",", ScratchBuffer);
			SetExtraHeaderIfNotEmpty("include", ScratchBuffer.GetValue());
			await SendHeaderAsync(resource.GetValue(), 1, "");
			// The first page, sent without a marker, always clears blobs. Later pages keep earlier
			// results only when AccumulatePages is set.
			if (!AccumulatePages || containerName.GetLength() == 0)
			{
				blobs.Clear();
			}
			if (!allowOverwrite || containerName.GetLength() == 0) tierName.Clear();
			await RefreshAsync();
			// With no NextMarker in the response the marker is cleared, so an empty containerName
			// after the call means the last page was read.
			bool hasNextMarker = await TryReadXPathAsync("/EnumerationResults/NextMarker", containerName);
			if (!hasNextMarker)
			{
				containerName.Clear();
			}
		}

		/// <summary>
		/// Uses the same paging pattern at account level, with copySource as the marker and
		/// pageRanges as the result list.
		/// </summary>
		public async Task ListContainersPageAsync()
		{
			TextBuffer3 resource = new TextBuffer3();
			BuildBlobUri("", "", resource);
			SetExtraHeader("comp", "list");
			SetExtraHeaderIfNotEmpty("marker", copySource.GetValue());
			SetExtraHeaderIfNotEmpty("prefix", blobName.GetValue());
			SetExtraHeaderIfInt((maxResults > 0), "maxresults", maxResults);
			SetExtraHeaderIf(isSecondary, "include", "metadata");
			await SendHeaderAsync(resource.GetValue(), 1, "");
			if (!AccumulatePages || copySource.GetLength() == 0)
			{
				pageRanges.Clear();
			}
			await FinishAsync();
			bool hasNextMarker = await TryReadXPathAsync("/EnumerationResults/NextMarker", copySource);
			if (!hasNextMarker)
			{
				copySource.Clear();
			}
		}

		public async Task GetBlockListAsync(string blob, int blockListType)
		{
			EnsureContainerSet();
			ValidateNonEmpty(blob, "BlockBlob must be specified when calling this method.", true);
			// blockListType is checked only when no snapshot is set, because with a snapshot it is
			// not sent at all.
			if (copyId2.GetLength() == 0 && (blockListType < 0 || blockListType > 2)) throw new MailException(202, "BlockListType must be 0, 1, or 2.");
			var resource = new TextBuffer3();
			BuildBlobUri(blobPath.GetValue(), blob, resource);
			SetExtraHeader("comp", "blocklist");
			SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.GetValue());
			if (copyId2.GetLength() > 0)
			{
				SetExtraHeader("snapshot", copyId2.GetValue());
			}
			else
			{
				WriteListFilter(blockListType, true, ScratchBuffer);
				SetExtraHeader("blocklisttype", ScratchBuffer.GetValue());
			}
			await SendHeaderAsync(resource.GetValue(), 1, "");
			await CommitAsync();
		}

		public async Task<string> ReadStringAsync(string blob, string blockId)
		{
			EnsureContainerSet();
			ValidateNonEmpty(blob, "BlockBlob must be specified when calling this method.", true);
			RequireNonEmpty(blockId, "BlockId must be specified when calling this method.");
			// GetBlockAsync writes its text result into ScratchBuffer, which is returned as is.
			await GetBlockAsync(blob, blockId, ScratchBuffer, (ByteBuffer3)null);
			return ScratchBuffer.GetValue();
		}

		/// <summary>
		/// Commits a block list. It first fetches the existing blob's properties and metadata so
		/// that they can be carried onto the committed blob.
		/// </summary>
		public async Task CopyFromAsync(string blob, string blockList)
		{
			EnsureContainerSet();
			ValidateNonEmpty(blob, "BlockBlob must be specified when calling this method.", true);
			try
			{
				// DebugLogging is forced on for the call and set to false in finally, so it ends
				// off even if it was on before.
				if (!DebugLogging)
				{
					DebugLogging = true;
					ResetBuffers();
				}
				TextBuffer3 savedHeaders = new TextBuffer3();
				BlobEntry properties = new BlobEntry();
				ObjectList metadata = new ObjectList();
				SetRequestHeaderIfNotEmpty("If-Match", continuationToken.GetValue());
				// The caller's prefix content is set aside while the properties are fetched and
				// then restored for the commit request.
				savedHeaders.CopyFrom(prefix);
				prefix.Clear();
				// A failed properties fetch is ignored, so a blob that does not exist yet is
				// committed with empty properties and metadata.
				try
				{
					await ProcessAsync(blob, "", properties);
					CollectMetadata(metadata);
				}
				catch (Exception)
				{
				}
				prefix.CopyFrom(savedHeaders);
				// Commit is refused only when a blob type was returned and its code is non-zero.
				if (TextLength(properties.GetBlobType()) > 0 && properties.GetBlobTypeCode() != 0)
				{
					throw new MailException(604, "The specified blob is not a block blob.");
				}
				ParseBlockList(blockList);
				var request = new TextBuffer3();
				BuildBlobUri(blobPath.GetValue(), blob, request);
				SetExtraHeader("comp", "blocklist");
				// The ETag just fetched takes precedence over continuationToken for If-Match.
				SetRequestHeaderIfNotEmpty("If-Match", (TextLength(properties.GetETag()) > 0) ? properties.GetETag() : continuationToken.GetValue());
				// When isTierSet is true, itemMetadata is written instead of the metadata that was
				// fetched.
				WriteMetadataHeaders(isTierSet ? itemMetadata : metadata);
				if (properties.IsLeased())
				{
					SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.GetValue());
				}
				// The existing content properties are re-sent only when the caller staged no
				// x-ms-blob- header of their own.
				if (!prefix.Contains("x-ms-blob-"))
				{
					SetRequestHeaderIfNotEmpty("x-ms-blob-cache-control", properties.GetCacheControl());
					SetRequestHeaderIfNotEmpty("x-ms-blob-content-disposition", properties.GetContentDisposition());
					SetRequestHeaderIfNotEmpty("x-ms-blob-content-encoding", properties.GetContentEncoding());
					SetRequestHeaderIfNotEmpty("x-ms-blob-content-language", properties.GetContentLanguage());
					SetRequestHeaderIfNotEmpty("x-ms-blob-content-md5", properties.GetContentMd5());
					SetRequestHeaderIfNotEmpty("x-ms-blob-content-type", properties.GetContentType());
				}
				BeginRequestBody();
				await requestWriter.WriteStartElementAsync("BlockList", "");
				var elementName = new TextBuffer3();
				int i = 0;
				// Each entry becomes an element named from its block type. The id is written
				// encoded when validateNames is set, and raw otherwise.
				while (i < blockEntries.Count)
				{
					BlockListEntry entry = (BlockListEntry)blockEntries[i];
					WriteListFilter(entry.GetBlockType(), false, elementName);
					if (validateNames)
					{
						entry.GetEncodedId(ScratchBuffer);
						await WriteElementAsync(elementName.GetValue(), ScratchBuffer.GetValue());
					}
					else
					{
						await WriteElementAsync(elementName.GetValue(), entry.GetId());
					}
					i++;
				}
				await requestWriter.WriteEndElementAsync();
				await requestWriter.FlushAsync();
				await SendHeaderAsync(request.GetValue(), 5, requestWriter.GetContent());
			}
			finally
			{
				DebugLogging = false;
				ResetState2();
			}
		}

		/// <summary>
		/// Writes the remaining bytes of contentData into a page blob, starting at writeOffset.
		/// </summary>
		public async Task SetLengthAsync(string blob, long writeOffset)
		{
			EnsureContainerSet();
			ValidateNonEmpty(blob, "PageBlob must be specified when calling this method.", true);
			// The offset must be page aligned: 1024 passes and 1000 throws.
			if (writeOffset < 0 || writeOffset % 512L != 0L) throw new MailException(202, "WriteOffset must be greater than or equal to 0, and a multiple of 512.");
			ValidateLocalFileReadable();
			long length = GetRemainingLength(contentData);
			var resource = new TextBuffer3();
			BuildBlobUri(blobPath.GetValue(), blob, resource);
			SetExtraHeader("comp", "page");
			SetRequestHeader("x-ms-page-write", "update");
			// The range is inclusive, so offset 512 with length 1024 gives "bytes=512-1535".
			ScratchBuffer.Format("bytes=%lld-%lld", new object[] { writeOffset, writeOffset + length - 1 });
			SetRequestHeader("x-ms-range", ScratchBuffer.GetValue());
			SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.GetValue());
			SetRequestHeaderIfNotEmpty("If-Match", continuationToken.GetValue());
			await SendContentAsync(resource.GetValue(), false);
		}

		public async Task GetPageRangesAsync(string blob)
		{
			EnsureContainerSet();
			ValidateNonEmpty(blob, "PageBlob must be specified when calling this method.", true);
			var resource = new TextBuffer3();
			BuildBlobUri(blobPath.GetValue(), blob, resource);
			SetExtraHeader("comp", "pagelist");
			// copyId2 and hostName supply the snapshot and prevsnapshot parameters, and each is
			// sent only when non-empty.
			SetExtraHeaderIfNotEmpty("snapshot", copyId2.GetValue());
			SetExtraHeaderIfNotEmpty("prevsnapshot", hostName.GetValue());
			SetRequestHeaderIfNotEmpty("x-ms-lease-id", marker.GetValue());
			SetRequestHeaderIfNotEmpty("If-Match", continuationToken.GetValue());
			// A Range value such as "0-511" is sent as "bytes=0-511". With no Range the header is
			// left out.
			if (((TransferEngine)this).Range.GetLength() > 0)
			{
				ScratchBuffer.SetValue("bytes=");
				ScratchBuffer.Append(((TransferEngine)this).Range.GetValue());
				SetRequestHeaderIfNotEmpty("x-ms-range", ScratchBuffer.GetValue());
			}
			await SendHeaderAsync(resource.GetValue(), 1, "");
			ReadPageRanges();
		}
	}
}
