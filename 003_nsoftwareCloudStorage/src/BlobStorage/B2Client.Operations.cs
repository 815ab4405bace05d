using System;
using System.Threading.Tasks;
using System.Text;
#pragma warning disable 1591

namespace BlobStorage {
  internal partial class B2Client : ElementAccessor, IFileListEventsV2, IBaseTransferEvents, ISslEvents {
    /// <summary>Removes the specified API key from the account.</summary>
    /// <param name="keyId">The ID of the key to delete.</param>
    public async global::System.Threading.Tasks.Task DeleteKeyAsync(string keyId) {
      await EnsureAuthorizedAsync();
      ValidateNonEmpty(keyId, "KeyId must be specified when calling this method.", true);

      TextBuffer3 reqData = new TextBuffer3();
      BuildApiUrl("b2_delete_key", reqData);

      SetExtraHeader("applicationKeyId", keyId);
      await SendHeaderAsync(reqData.GetText(), 1, "");
    }

    /// <summary>Permanently deletes the specified bucket.</summary>
    /// <param name="bucketId">The ID of the bucket.</param>
    public async global::System.Threading.Tasks.Task DeleteBucketAsync(string bucketId) {
      await EnsureAuthorizedAsync();
      ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);

      TextBuffer3 reqData = new TextBuffer3();
      BuildApiUrl("b2_delete_bucket", reqData);

      SetExtraHeader("accountId", this.credentials.GetAccountId());
      SetExtraHeader("bucketId", bucketId);

      await SendHeaderAsync(reqData.GetText(), 1, "");
    }

    /// <summary>Deletes all the specified file versions.</summary>
    /// <param name="bucketId">The ID of the bucket to which the file versions belong.</param>
    /// <param name="fileName">The name of the file.</param>
    public async global::System.Threading.Tasks.Task DeleteAllFileVersionsAsync(string bucketId, string fileName) {
      await EnsureAuthorizedAsync();
      ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
      ValidateNonEmpty(fileName, "FileName must be specified when calling this method.", true);

      try {
        DebugLogging = true;
        ResetBuffers();

        StringList fileVersions = new StringList();
        TextBuffer3 reqData = new TextBuffer3();

        await this.ListFileVersionIdsAsync(bucketId, fileName, fileVersions);
        BuildApiUrl("b2_delete_file_version", reqData);

        for (int i = fileVersions.GetCount() - 1; i >= 0; --i) {
          SetExtraHeader("fileName", fileName);
          SetExtraHeader("fileId", fileVersions.GetString(i));

          await this.SendHeaderAsync(reqData.GetText(), 1, "");
        }
      }
      finally {
        DebugLogging = false;
        ResetSession2();
      }
    }

    /// <summary>Deletes a specific file version.</summary>
    /// <param name="fileId">The ID of the file version.</param>
    public async global::System.Threading.Tasks.Task DeleteFileVersionAsync(string fileId) {
      await EnsureAuthorizedAsync();
      ValidateNonEmpty(fileId, "FileId must be specified when calling this method.", true);

      try {
        DebugLogging = true;
        ResetBuffers();

        FileEntry fileInfo = new FileEntry();
        TextBuffer3 reqData = new TextBuffer3();

        await this.FetchFileInfoAsync(fileId, fileInfo);
        BuildApiUrl("b2_delete_file_version", reqData);

        SetExtraHeader("fileName", fileInfo.GetFileName());
        SetExtraHeader("fileId", fileId);
        await SendHeaderAsync(reqData.GetText(), 1, "");
      }
      finally {
        DebugLogging = false;
        ResetSession2();
      }
    }

    /// <summary>Downloads a file by its bucket name and file name.</summary>
    /// <param name="bucketName">The name of the bucket containing the file.</param>
    /// <param name="fileName">The name of the file to be downloaded.</param>
    public async global::System.Threading.Tasks.Task DownloadFileByNameAsync(string bucketName, string fileName) {
      if (this.requestBody.GetLength() == 0) {
        if (this.downloadAuthToken.GetLength() > 0 && this.downloadUrl.GetLength() == 0) throw new MailException(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
        if (this.downloadAuthToken.GetLength() == 0 && this.downloadUrl.GetLength() > 0) {
          if (this.applicationKeyId.GetLength() == 0 && this.applicationKey.GetLength() == 0) throw new MailException(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
          await AuthorizeAsync();
        }
        if (this.downloadAuthToken.GetLength() == 0 && this.downloadUrl.GetLength() == 0) await AuthorizeAsync();
      }
      else if (this.downloadUrl.GetLength() == 0) throw new MailException(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");

      ValidateNonEmpty(bucketName, "BucketName must be specified when calling this method.", true);
      ValidateNonEmpty(fileName, "FileName must be specified when calling this method.", true);

      TextBuffer3 constructedURL = new TextBuffer3();

      constructedURL.Assign(this.downloadUrl.GetText());
      constructedURL.Append("/file/");
      constructedURL.AppendUrlEncoded(bucketName);
      constructedURL.AppendChar('/');
      constructedURL.AppendUrlEncoded(fileName);

      if (this.downloadAuthToken.GetLength() > 0) this.authStage = 1;
      await DownloadAsync(constructedURL.GetText(), this.downloadAuthToken.GetLength() > 0 ? this.downloadAuthToken.GetText() : this.requestBody.GetText());
    }

    /// <summary>Downloads a file by its ID.</summary>
    /// <param name="fileId">The ID of the file to be downloaded.</param>
    public async Task DownloadFileByIdAsync(string fileId) {
      await EnsureAuthorizedAsync();

      ValidateNonEmpty(fileId, "FileId must be specified when calling this method.", true);

      TextBuffer3 reqData = new TextBuffer3();

      this.BuildApiUrl("b2_download_file_by_id", reqData);
      this.SetExtraHeader("fileId", fileId);

      await this.DownloadAsync(reqData.GetText(), this.requestBody.GetText());
    }

    /// <summary>Retrieves information about a specific bucket.</summary>
    /// <param name="bucketId">The ID of the bucket.</param>
    public async Task GetBucketAsync(string bucketId) {
      await EnsureAuthorizedAsync();

      ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);

      TextBuffer3 reqData = new TextBuffer3();
      
      BuildApiUrl("b2_list_buckets", reqData);

      SetExtraHeader("accountId", this.credentials.GetAccountId());
      SetExtraHeader("bucketId", bucketId);

      await SendHeaderAsync(reqData.GetText(), 1, "");

      SetPath("/json/buckets");

      if (this.GetTimeout() == 0) throw new MailException(600, "Server Error [not_found]: Bucket not found.");

      this.metadataList.Clear();
      this.buckets.Clear();

      await this.ParseBucketsAsync(true, true);
    }

    /// <summary>Generates an authorization token that can be passed to download_file_by_name to grant limited access to files in this bucket.</summary>
    /// <param name="allowedBucketId">The ID of the bucket.</param>
    public async Task<string> GetDownloadAuthorizationAsync(string allowedBucketId, string allowedPrefix, int validDurationInSeconds) {
      await EnsureAuthorizedAsync();
      RequireNonEmpty(allowedBucketId, "AllowedBucketId must be specified when calling this method.");
      RequireNonEmpty(allowedPrefix, "AllowedPrefix must be specified when calling this method.");
      if (validDurationInSeconds < 1 || validDurationInSeconds > 604800) throw new MailException(202, "ValidityDuration must be a value in the range 1 to 604800, inclusive");

      TextBuffer3 reqData = new TextBuffer3();

      BuildApiUrl("b2_get_download_authorization", reqData);

      SetExtraHeader("bucketId", allowedBucketId);
      SetExtraHeader("fileNamePrefix", allowedPrefix);
      SetExtraHeaderInt("validDurationInSeconds", validDurationInSeconds);

      await SendHeaderAsync(reqData.GetText(), 1, "");

      SetPath("/json/authorizationToken");

      return ((ElementAccessor)this).FinishAsync();
    }

    /// <summary>Retrieves the metadata associated with a file.</summary>
    /// <param name="fileId">ID of the file whose information will be retrieved.</param>
    public async Task GetFileInfoAsync(string fileId) {
      await EnsureAuthorizedAsync();

      ValidateNonEmpty(fileId, "FileId must be specified when calling this method.", true);

      FileEntry fileInfo = new FileEntry();

      await this.FetchFileInfoAsync(fileId, fileInfo);

      files.Clear();
      files.Add(fileInfo);

      metadataList.Clear();

      this.FireFileList(
        fileInfo.GetFileId(),
        fileInfo.GetFileName(),
        fileInfo.GetBucketId(),
        fileInfo.GetContentLength(),
        fileInfo.GetContentType(),
        fileInfo.GetUploadTimestamp(),
        fileInfo.GetLastModified(),
        fileInfo.GetContentSha1(),
        fileInfo.GetAction());

      this.ApplyInfoEntries("/json/fileInfo", fileInfo.GetBucketId(), fileInfo.GetFileId(), this.metadataList);
    }

    /// <summary>Hides a file.</summary>
    /// <param name="bucketId">The ID of the bucket containing the file to be hidden.</param>
    /// <param name="fileName">The name of the file to be hidden.</param>
    /// <returns>The ID of the file.</returns>
    public async Task<string> HideFileAsync(string bucketId, string fileName) {
      await EnsureAuthorizedAsync();

      ValidateNonEmpty(bucketId, "BucketId must be specified when calling this method.", true);
      ValidateNonEmpty(fileName, "FileName must be specified when calling this method.", true);

      TextBuffer3 reqData = new TextBuffer3();

      BuildApiUrl("b2_hide_file", reqData);

      SetExtraHeader("bucketId", bucketId);
      SetExtraHeader("fileName", fileName);

      await SendHeaderAsync(reqData.GetText(), 1, "");

      SetPath("/json/fileId");

      return ((ElementAccessor)this).FinishAsync();
    }
  }
}
