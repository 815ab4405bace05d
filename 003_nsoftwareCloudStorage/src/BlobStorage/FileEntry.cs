using System;

namespace BlobStorage
{
	// A file or folder entry of a listing, as the Dropbox engine (FileSystemCore) parses and caches it.
	internal class FileEntry
	{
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

	}
}
