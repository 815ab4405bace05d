/*
 * Uploads files to the /drive/v3/files endpoint, moves files in and out of the trash, and sends
 * requests with errors mapped to exception codes. UploadFileAsync can first write the content
 * through EncryptFileAsync into a temporary file, and it saves several connection values. It then
 * updates the metadata and either sends a metadata-only request or uploads the content in
 * fragments. Fragments pass through OnFragmentAsync into SendRequest, which advances StartByte
 * after each successful send. The finally block restores the saved values and deletes the
 * temporary file.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{
internal partial class DriveFileService : ElementAccessor, IResourceListEvents, IBaseTransferEvents, ISslEvents
{
	public virtual async Task UploadFileAsync(string fileName, string folderId, ShareInfo source, Boolean isRevision)
	{
		// Resuming, which means TransferActive with StartByte above zero, requires fileId to be
		// non-empty, otherwise error 609 is thrown.
		if (TransferActive && StartByte > 0 && fileId.H() == 0)
		throw new MailException(609, "ResumeURL must be set before attempting to resume an upload.");
		ValidateLocalFileReadable();
		var tempPath = new TextBuffer3();
		var tempCreated = false;
		var length = GetRemainingLength(fileBytes);
		
		// When this branch runs, the upload reads the temporary file instead, and length is
		// recomputed from that file.
		if ((length > 0 || UploadStream != null) && HasPendingData2()) {
			ReadTempPath(tempPath);
			await EncryptFileAsync(tempPath.T(), true, fileBytes, UploadStream);
			tempCreated = true;
			length = GetFileLength(tempPath.T());
		}
		
		var savedParams = new TextBuffer3();
		var savedNotes = new TextBuffer3();
		var savedProvider = GetSslProvider();
		try {
			// Values saved here are restored in the finally block through cN, cD and cH.
			savedParams.m(IsConnectPending());
			savedNotes.m(CloseAsync());
			ResetBuffers();
			// While this is true, SendRequest skips ResetBuffers between calls.
			DebugLogging = true;
			if (isRevision)
			await UpdateMetadata(source.GetSubject(), (length > 0) ? source.GetKeyword() : "", source, true);
			else
			await UpdateMetadata(fileName, folderId, source, false);
			// Zero length means there is no content, so one request is sent to the files path, or
			// to files/{label} with an optional /revisions/ suffix for a revision, using method 7
			// for revisions and 2 otherwise.
			if (length ==  0) {
				var url = new TextBuffer3();
				url.m("/drive/v3/files");
				if (isRevision) {
					url.W('/');
					url.TF(source.GetLabel());
					if (downloadBuffer.H() > 0) {
						url.a("/revisions/");
						url.TF(downloadBuffer.T());
					}
				} else
				BeginProgressOnce(0); // Starting from the begining of the file.
				SetExtraHeader("supportsAllDrives", "true");
				await SendHeaderAsync(url.T(), isRevision ? 7 : 2, Builder.GetOutput());
			}
			else {
			// A resumed upload reuses the existing session instead of creating one.
			if (!(TransferActive && StartByte > 0))
			await CreateUploadSessionAsync(length, folderId, (isRevision) ? source.GetLabel() : "");
			cN(folderId);
			if (TransferActive) {
				cH(0);
				await SendFileAsync(length, fileBytes, tempPath.T());
			}
			else
			await ResumeUploadAsync(length, tempPath.T());
			}
		}
		finally {
			if (tempCreated)
			DeleteLocalFile(tempPath.T());
			cN(savedParams.T());
			cD(savedNotes.T());
			cH(savedProvider);
			DebugLogging = false;
			ResetSession2();
		}
	}
		
	/// <summary>
	/// Sends the JSON body {"trashed": value} with method 7 and asks for only the id and trashed
	/// fields in the response.
	/// </summary>
	public async Task SetTrashedAsync(string id, bool trashed)
	{
		var url = new TextBuffer3();
		
		url.m("/drive/v3/files");
		url.W('/');
		url.TF(id);
		SetExtraHeader("supportsAllDrives", "true");
		SetExtraHeader("fields", "id,trashed");
			
		ConfigureBuilder();
		await Builder.WriteOpenBraceAsync();
		await AddBoolAsync("trashed", trashed);
		await Builder.WriteCloseBraceAsync();

		await SendHeaderAsync(url.T(), 7, Builder.GetOutput());
	}

	public async Task ResumeUploadAsync(long position, string id)
	{
		// Uses the same argument order as OnFragmentAsync; position 1000 gives 1000, 0, 999, 1000.
		SetContentRangeHeaders(position, 0, position - 1, position);
		var hasRemote = await TryPrepareSourceAsync(id);
		// A prepared source with no bytes leaves nothing to send.
		if (hasRemote && fileBytes.GetLength() == 0)
		return;
		
		try {
			BeginProgressOnce(position);
			isAuthorized = true;
			if (hasRemote)
			await SendRequest(fileId.T(), 5, fileBytes.GetBytes(), fileBytes.GetLength(), true);
			else
			await SendHeaderAsync(fileId.T(), 5, "");
		}
		finally {
			// Runs even when sending throws, so progress is always ended.
			EndProgress();
		}
	}

	protected internal override async Task OnFragmentAsync(ByteBuffer3 chunk, long newOffset)
	{
		isAuthorized = true;
		// For StartByte 0, a 512-byte chunk and newOffset 512, this passes 512, 0, 511, 512.
		SetContentRangeHeaders(chunk.GetLength(), StartByte, StartByte + chunk.GetLength() - 1, newOffset);
		
		try {
			await SendRequest(fileId.T(), 5, chunk.GetBytes(), chunk.GetLength(), true);
		// This line runs only after a successful send, so a failure leaves StartByte at the
		// chunk's start.
		StartByte = newOffset;
		}
		catch (MailException) {
			isAuthorized = false;
			// The exception is swallowed when CheckUploadRange returns zero or less.
			if (CheckUploadRange() > 0)
			throw;
		}
	}
				
	protected internal override async Task SendRequest(string path, int httpMethod, byte[] data, int count, Boolean isLast)
	{
		// A negative count means the whole array is sent.
		if (count < 0)
		count = data.Length;
		// A configured OAuth client with no token fetches one first, and authorizes only if
		// automatic refresh is enabled.
		if (oauthClient.HasClientId() && accessToken.H() == 0) {
			if (oauthClient.IsAutomaticRefresh())
			await oauthClient.AuthorizeAsync(false);
			SetAccessToken(oauthClient.GetAccessToken());
		}
		var header = new TextBuffer3();
		
		try {
			BuildRequestUrl(path, header);
			tj(header.T(), false);
			SetPostData(data, 0, count);
				
			await ExecuteRequestAsync(httpMethod, isLast);
		}
		finally {
			if (DebugLogging == false) 
			ResetBuffers();
			LogTransfer();
			ResetSession2();
		}
	}

	protected internal override async Task HandleError(TextBuffer3 payload)
	{
		var message = new TextBuffer3();
		
		GetSupportedGroups();
		
		try {
			// The message is read from /json/error/message, and any parse failure is replaced by a
			// fixed message.
			Cursor.SetSourceText(payload.T());
			await Cursor.ReadInputAsync();
			Cursor.SetPendingError("/json/error/message");
			message.m(Cursor.GetErrorMessage());
		}
		catch (Exception) {
			message.m("Unable to parse the response error from the received data.");
		}
		
		// Credential messages raise 603, and every other message raises 600.
		if (message.Tn("Invalid Credentials") || message.Tn("Login Required"))
		throw new MailException(603, message.T());
		else
		throw new MailException(600, message.T());
	}
}
}
