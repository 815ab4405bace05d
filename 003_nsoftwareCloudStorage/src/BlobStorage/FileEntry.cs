using System;

namespace BlobStorage
{
	/// <summary>
	/// One file (or file version) of a bucket listing: ids, name, size, type, hashes and times; or a file or folder entry
	/// of a Dropbox listing, as FileSystemCore parses and caches it.
	/// </summary>
	class FileEntry
	{
		string action = "";
		string bucketId = "";
		string contentMd5 = "";
		string contentSha1 = "";
		string contentType = "";
		string fileId = "";
		string fileName = "";
		long contentLength;
		long lastModified;
		long uploadTimestamp;

		// Dropbox (FileSystemCore)
		private string id = "";
		private string name = "";
		private string path = "";
		private int entryType;
		private bool deleted;
		private int sharingAccess;
		private string sharedFolderId = "";
		private string parentSharedFolderId = "";
		private string clientModifiedTime = "";
		private string serverModifiedTime = "";
		private string exportAs = "";
		private string contentHash = "";
		private string revision = "";
		private long size;

		public string GetAction()
		{
			return action;
		}

		public void SetAction(string value)
		{
			action = value ?? "";
		}

		public string GetBucketId()
		{
			return bucketId;
		}

		public void SetBucketId(string value)
		{
			bucketId = value ?? "";
		}

		public void SetContentMd5(string value)
		{
			contentMd5 = value ?? "";
		}

		public string GetContentSha1()
		{
			return contentSha1;
		}

		public void SetContentSha1(string value)
		{
			contentSha1 = value ?? "";
		}

		public string GetContentType()
		{
			return contentType;
		}

		public void SetContentType(string value)
		{
			contentType = value ?? "";
		}

		public string GetFileId()
		{
			return fileId;
		}

		public void SetFileId(string value)
		{
			fileId = value ?? "";
		}

		public string GetFileName()
		{
			return fileName;
		}

		public void SetFileName(string value)
		{
			fileName = value ?? "";
		}

		public long GetContentLength()
		{
			return contentLength;
		}

		public void SetContentLength(long value)
		{
			contentLength = value;
		}

		public long GetLastModified()
		{
			return lastModified;
		}

		public void SetLastModified(long value)
		{
			lastModified = value;
		}

		public long GetUploadTimestamp()
		{
			return uploadTimestamp;
		}

		public void SetUploadTimestamp(long value)
		{
			uploadTimestamp = value;
		}

		// Cloudfiles (BucketFolder) calls these under short names: Mu() the action, Ml() the id, Mw() the name
		public string Mu()
		{
			return action;
		}

		public string Ml()
		{
			return fileId;
		}

		public string Mw()
		{
			return fileName;
		}

		// Dropbox (FileSystemCore)
		public string GetId()
		{
			return id;
		}

		public void SetId(string value)
		{
			id = value ?? "";
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value ?? "";
		}

		public string GetPath()
		{
			return path;
		}

		public void SetPath(string value)
		{
			path = value ?? "";
		}

		public int GetEntryType()
		{
			return entryType;
		}

		public void SetEntryType(int value)
		{
			entryType = value;
		}

		public bool IsDeleted()
		{
			return deleted;
		}

		public void SetDeleted(bool value)
		{
			deleted = value;
		}

		public int GetSharingAccess()
		{
			return sharingAccess;
		}

		public void SetSharingAccess(int value)
		{
			sharingAccess = value;
		}

		public void SetSharedFolderId(string value)
		{
			sharedFolderId = value ?? "";
		}

		public void SetParentSharedFolderId(string value)
		{
			parentSharedFolderId = value ?? "";
		}

		public void SetClientModifiedTime(string value)
		{
			clientModifiedTime = value ?? "";
		}

		public string GetModifiedTime()
		{
			return serverModifiedTime;
		}

		public void SetServerModifiedTime(string value)
		{
			serverModifiedTime = value ?? "";
		}

		public string GetExportAs()
		{
			return exportAs;
		}

		public void SetExportAs(string value)
		{
			exportAs = value ?? "";
		}

		public string GetContentHash()
		{
			return contentHash;
		}

		public void SetContentHash(string value)
		{
			contentHash = value ?? "";
		}

		public string GetRevision()
		{
			return revision;
		}

		public void SetRevision(string value)
		{
			revision = value ?? "";
		}

		public long GetSize()
		{
			return size;
		}

		public void SetSize(long value)
		{
			size = value;
		}

		public void CopyFrom(FileEntry other)
		{
			id = other.id;
			name = other.name;
			path = other.path;
			entryType = other.entryType;
			deleted = other.deleted;
			sharingAccess = other.sharingAccess;
			sharedFolderId = other.sharedFolderId;
			parentSharedFolderId = other.parentSharedFolderId;
			clientModifiedTime = other.clientModifiedTime;
			serverModifiedTime = other.serverModifiedTime;
			exportAs = other.exportAs;
			contentHash = other.contentHash;
			revision = other.revision;
			size = other.size;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
