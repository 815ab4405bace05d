using System;
namespace BlobStorage {
	// A drive item (file or folder) as OneDriveClient reads it from Microsoft Graph.
	internal class DriveItem {
		private string id = "";
		private string name = "";
		private string path = "";
		private string parentPath = "";
		private string parentId = "";
		private string driveId = "";
		private string description = "";
		private int resourceType;
		private int childCount;
		private string createdTime = "";
		private string modifiedTime = "";
		private string clientCreatedTime = "";
		private string clientModifiedTime = "";
		private long size;
		private string eTag = "";
		private bool deleted;
		private string mimeType = "";
		private string webUrl = "";
		private string crc32Hash = "";
		private string sha1Hash = "";
		private string quickXorHash = "";
		private int hashLevel = 2;

		public string GetId() {
			return id;
		}

		public string GetName() {
			return name;
		}

		public string GetPath() {
			return path;
		}

		public string GetParentPath() {
			return parentPath;
		}

		public string GetParentId() {
			return parentId;
		}

		public string GetDescription() {
			return description;
		}

		public int GetResourceType() {
			return resourceType;
		}

		public string GetCreatedTime() {
			return createdTime;
		}

		public string GetModifiedTime() {
			return modifiedTime;
		}

		public string GetClientCreatedTime() {
			return clientCreatedTime;
		}

		public string GetClientModifiedTime() {
			return clientModifiedTime;
		}

		public long GetSize() {
			return size;
		}

		public string GetETag() {
			return eTag;
		}

		public bool IsDeleted() {
			return deleted;
		}

		// The hash of the selected level: 2 quickXorHash, 1 sha1Hash, 0 crc32Hash.
		public string GetHash() {
			return hashLevel == 2 ? quickXorHash : hashLevel == 1 ? sha1Hash : crc32Hash;
		}

		public void SetId(string z) {
			id = z;
		}

		public void SetName(string z) {
			name = z;
		}

		public void SetPath(string z) {
			path = z;
		}

		public void SetParentPath(string z) {
			parentPath = z;
		}

		public void SetParentId(string z) {
			parentId = z;
		}

		public void SetDriveId(string z) {
			driveId = z;
		}

		public void SetDescription(string z) {
			description = z;
		}

		public void SetResourceType(int z) {
			resourceType = z;
		}

		public void SetChildCount(int z) {
			childCount = z;
		}

		public void SetCreatedTime(string z) {
			createdTime = z;
		}

		public void SetModifiedTime(string z) {
			modifiedTime = z;
		}

		public void SetClientCreatedTime(string z) {
			clientCreatedTime = z;
		}

		public void SetClientModifiedTime(string z) {
			clientModifiedTime = z;
		}

		public void SetSize(long z) {
			size = z;
		}

		public void SetETag(string z) {
			eTag = z;
		}

		public void SetDeleted(bool z) {
			deleted = z;
		}

		public void SetMimeType(string z) {
			mimeType = z;
		}

		public void SetWebUrl(string z) {
			webUrl = z;
		}

		public void SetCrc32Hash(string z) {
			crc32Hash = z;
		}

		public void SetSha1Hash(string z) {
			sha1Hash = z;
		}

		public void SetQuickXorHash(string z) {
			quickXorHash = z;
		}

		public void SetHashLevel(int z) {
			hashLevel = z;
		}

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
