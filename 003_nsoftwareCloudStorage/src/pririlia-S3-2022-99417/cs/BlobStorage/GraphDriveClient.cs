/*
 * Sends drive and site requests over HTTP and reads values back from the parsed JSON response.
 * Each method assembles a URL path or JSON body in TextBuffer3 buffers and passes it to shared
 * send helpers. Results are then read by setting a JSON path and fetching its value. Several
 * methods save the text returned by CloseAsync, hand modified header lines to cD for one request,
 * and hand the saved text back in a finally block, so the change lasts only for that request.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using nsoftware.CloudStorage;
using BlobStorage;
namespace BlobStorage {
internal partial class GraphDriveClient : ElementAccessor, IDriveListEvents, IBaseTransferEvents, ISslEvents {
	public async Task SendCustomRequest(string ItemName, string ConflictBehavior, string NewName)
	{
		// ParseHttpAction turns the text into a numeric method code. Only codes 1, 2, 3, 5, 6 and
		// 7 pass the check below; 4 and any other value throw.
		int HttpMethod = ParseHttpAction(ItemName, 1);
		if (HttpMethod != 1 && HttpMethod != 3 && HttpMethod != 2 && HttpMethod != 5 && HttpMethod != 7 && HttpMethod != 6) throw new MailException(202, "HttpMethod must be GET, HEAD, POST, PUT, PATCH, or DELETE.");
		if (((Defaults)this).o(ConflictBehavior) == 0) throw new MailException(202, "RequestPath must not be empty.");
		TextBuffer3 metadataRequest = new TextBuffer3();
		// The length is compared first so the prefix comparison never runs past the end of a short
		// path. A path that starts with the base URL is used whole.
		if (((Defaults)this).o(ConflictBehavior) >= graphBaseUrl.H() && ((Defaults)this).x(graphBaseUrl.T(), ConflictBehavior, graphBaseUrl.H()) == 0) {
			metadataRequest.m(ConflictBehavior);
			isCancelled = isUploading = true;
		}
		else {
			// Indexing [0] cannot fail here because an empty path was rejected above. For example,
			// "me/drive" becomes "/me/drive", while "/me/drive" is kept as is.
			if (ConflictBehavior[0] != '/') metadataRequest.W('/');
			metadataRequest.a(ConflictBehavior);
		}
		StartTransfer(false, -1L, false);
		await SendStringAsync(metadataRequest.T(), HttpMethod, NewName, false);
		await SendFragmentsAsync(contentBytes, false);
		// A response body is read and handed to HandleSuccess only when data is still pending
		// after the fragments are sent.
		if (((ElementAccessor)this).HasPendingData()) {
			TextBuffer3 bodyRequest = new TextBuffer3();
			ReadResponseBody(bodyRequest);
			await HandleSuccess(bodyRequest);
		}
	}
	public async Task DeleteFile()
	{
		CheckResourceSelected();
		// The item is looked up by remote id and remote path together, and null means no match.
		ClientConfig2 resolvedItem = FindItem(remoteId.T(), remotePath.T());
		if (resolvedItem == null) {
			TextBuffer3 errorBuilder = new TextBuffer3();
			errorBuilder.m("Could not find an item in the Resource");
			errorBuilder.a("s collection property");
			// The message names "id" when a remote id is set and "path" otherwise.
			errorBuilder.G(" with the specified resource %s.", new object[] { remoteId.H() > 0 ? "id" : "path" });
			throw new MailException(604, errorBuilder.T());
		}
		await DeleteItemAsync(resolvedItem);
		// Only when the resolved item reports zero attempts is a new object filled from "/json"
		// and validated.
		if (resolvedItem.GetAttempts() == 0) {
			ClientConfig2 requestBody = new ClientConfig2();
			await ApplyItemAsync("/json", requestBody);
			await ValidateAsync(requestBody, false);
		}
	}
	public async Task<string> MakeRoot(string fileName)
	{
		RequireNonEmpty(fileName, "FileName must be specified when calling this method.");
		ClientConfig2 body = new ClientConfig2();
		body.SetNonce(fileName);
		await ValidateAsync(body, true);
		((ElementAccessor)this).SetPath("/json/id");
		// Returns the value found at "/json/id" after validation.
		return ((ElementAccessor)this).FinishAsync();
	}
	private async Task CopyMove(string parentItemId, string itemName, bool isAsync)
	{
		TextBuffer3 urlBuilder = new TextBuffer3();
		TextBuffer3 asyncHeaders = new TextBuffer3();
		TextBuffer3 savedHeaders = new TextBuffer3();
		// The current header text is saved so the finally block below can hand it back to cD even
		// if the send throws.
		savedHeaders.m(CloseAsync());
		{
			bool b0002 = isAsync;
			if (b0002) {
				asyncHeaders.m(CloseAsync());
				{
					// A CRLF is added only when the text is non-empty and lacks one, so the Prefer
					// line does not join the previous header.
					bool b0003 = asyncHeaders.H() > 0 && !asyncHeaders.Ta("\r\n");
					if (b0003) asyncHeaders.a("\r\n");
				};
				asyncHeaders.a("Prefer: respond-async\r\n");
			};
		};
		BuildItemUrl(isAsync ? "copy" : "", "", urlBuilder);
		SetConflictBehavior();
		((ElementAccessor)this).ConfigureBuilder();
		await Builder.Nv();
		await Builder.Og("@microsoft.graph.conflictBehavior", conflictBehavior.T(), 2);
		{
			bool b0004 = isAsync;
			if (b0004) await AddPairAsync("name", itemName, 2);
		};
		if (((Defaults)this).o(parentItemId) > 0) {
			TextBuffer3 previousState = new TextBuffer3();
			TextBuffer3 parentBuilder = new TextBuffer3();
			parentBuilder.m(parentItemId);
			await Builder.y("parentReference");
			await Builder.Nv();
			{
				// For async calls with a change token, driveId is swapped to that token while the
				// parent URL is built and restored in the finally block.
				bool driveidSwap = isAsync && changeToken.H() > 0;
				if (driveidSwap) {
					await Builder.Og("driveId", changeToken.T(), 2);
					previousState.m(driveId.T());
					driveId.m(changeToken.T());
				};
			};
			try {
				await BuildUrlAsync(parentBuilder);
			}
			finally {
				{
					bool driveidSwap = isAsync && changeToken.H() > 0;
					if (driveidSwap) driveId.m(previousState.T());
				};
			};
			await Builder.Og("id", parentBuilder.T(), 2);
			await Builder.Nr();
		}
		await Builder.Nr();
		try {
			cD(asyncHeaders.T());
			// Async requests use method code 2, and the others use 7.
			await SendHeaderAsync(urlBuilder.T(), isAsync ? 2 : 7, Builder.o());
		}
		finally {
			cD(savedHeaders.T());
		}
		{
			bool b0005 = isAsync;
			if (b0005) {
				// An async request must return a Location header, and an empty value throws error
				// 600.
				pathPrefix.m(GetHeaderValue("Location"));
				{
					bool b0006 = pathPrefix.H() == 0;
					if (b0006) throw new MailException(600, "Server did not return copy status monitor URL.");
				};
			};
		};
	}
	public async Task DownloadFile(long rangeOffset)
	{
		TextBuffer3 contentBuilder = new TextBuffer3();
		TextBuffer3 headerBuilder = new TextBuffer3();
		TextBuffer3 rangeHeaderBuilder = new TextBuffer3();
		TextBuffer3 rangeInfo = new TextBuffer3();
		rangeHeaderBuilder.m(CloseAsync());
		try {
			BuildItemUrl("content", "", contentBuilder);
			ResumeOrCleanup(true);
			// A Range header is added only when resuming past byte 0 or when an explicit range is
			// set.
			if (StartByte > 0L || ((TransferEngine)this).Range.H() > 0) {
				headerBuilder.m(CloseAsync());
				rangeHeaderBuilder.m(CloseAsync());
				if (headerBuilder.H() > 0 && !headerBuilder.Ta("\r\n")) headerBuilder.a("\r\n");
				BuildRangeHeader(rangeInfo);
				headerBuilder.a("Range: ");
				headerBuilder.T(rangeInfo.n());
				headerBuilder.a("\r\n");
				cD(headerBuilder.T());
			}
			StartTransferAt(true, rangeOffset);
			await SendStringAsync(contentBuilder.T(), 1, "", false);
		}
		finally {
			// The saved header text is handed back and the transfer is reset even if the request
			// fails.
			cD(rangeHeaderBuilder.T());
			((TransferEngine)this).ResetTransfer();
		}
		await SendFragmentsAsync(contentBytes, true);
	}
	public async Task GetItemProperty(string itemName, string parentPath, string conflictBehavior, ClientConfig2 requestBody)
	{
		TextBuffer3 urlBuilder = new TextBuffer3();
		BuildUrl("", itemName, parentPath, conflictBehavior, "", urlBuilder);
		await SendHeaderAsync(urlBuilder.T(), 1, "");
		await ApplyItemAsync("/json", requestBody);
	}
	public async Task QuerySite(TextBuffer3 resultBuilder)
	{
		TextBuffer3 pathBuilder = new TextBuffer3();
		StringList idList = new StringList();
		pathBuilder.m("/sites");
		{
			bool b0010 = siteId.H() > 0;
			// With a site id the path becomes "/sites/{id}/sites"; without one, a search parameter
			// is set instead.
			if (b0010) pathBuilder.G("/%s/sites", new object[] { siteId.T() });
			else SetExtraHeader("search", "");
		};
		SetExtraHeader("$select", "id");
		await SendHeaderAsync(pathBuilder.T(), 1, "");
		((ElementAccessor)this).SetPath("/json/value");
		int itemCount = ((ElementAccessor)this).GetTimeout();
		while (itemCount > 0) {
			// JSON array indices run from 1 to itemCount inclusive.
			for (int index = 1; !(index > itemCount); index++) {
				AppendIndexedPath("/json/value", index, "/id");
				idList.AddText(((ElementAccessor)this).FinishAsync());
			}
			// When a next link exists it overwrites pathBuilder, and that link is the next page
			// requested. Without one, itemCount becomes 0 and the loop ends.
			bool hasNextPage = await ReadValueAsync("/json/@odata.nextLink", pathBuilder);
			if (hasNextPage) {
				isCancelled = isClosed = true;
				await SendHeaderAsync(pathBuilder.T(), 1, "");
				((ElementAccessor)this).SetPath("/json/value");
				itemCount = ((ElementAccessor)this).GetTimeout();
			}
			else itemCount = 0;
		}
		// The ids are joined with ";", so ids "a" and "b" give "a;b".
		JoinValues(idList, ";", resultBuilder);
	}
}
}
