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

		public string U() {
			return id;
		}

		public string Ta() {
			return name;
		}

		public string TE() {
			return path;
		}

		public string Tr() {
			return parentPath;
		}

		public string TT() {
			return parentId;
		}

		public string m() {
			return description;
		}

		public int Ts() {
			return resourceType;
		}

		public string k() {
			return createdTime;
		}

		public string Z() {
			return modifiedTime;
		}

		public string r() {
			return clientCreatedTime;
		}

		public string P() {
			return clientModifiedTime;
		}

		public long Tk() {
			return size;
		}

		public string G() {
			return eTag;
		}

		public bool n() {
			return deleted;
		}

		// The hash of the selected level: 2 quickXorHash, 1 sha1Hash, 0 crc32Hash.
		public string W() {
			return hashLevel == 2 ? quickXorHash : hashLevel == 1 ? sha1Hash : crc32Hash;
		}

		public void f(string z) {
			id = z;
		}

		public void KW(string z) {
			name = z;
		}

		public void Km(string z) {
			path = z;
		}

		public void Ko(string z) {
			parentPath = z;
		}

		public void KU(string z) {
			parentId = z;
		}

		public void n(string z) {
			driveId = z;
		}

		public void Q(string z) {
			description = z;
		}

		public void KB(int z) {
			resourceType = z;
		}

		public void e(int z) {
			childCount = z;
		}

		public void o(string z) {
			createdTime = z;
		}

		public void Ka(string z) {
			modifiedTime = z;
		}

		public void a(string z) {
			clientCreatedTime = z;
		}

		public void W(string z) {
			clientModifiedTime = z;
		}

		public void KP(long z) {
			size = z;
		}

		public void P(string z) {
			eTag = z;
		}

		public void m(bool z) {
			deleted = z;
		}

		public void Ke(string z) {
			mimeType = z;
		}

		public void Kf(string z) {
			webUrl = z;
		}

		public void U(string z) {
			crc32Hash = z;
		}

		public void Kn(string z) {
			sha1Hash = z;
		}

		public void KQ(string z) {
			quickXorHash = z;
		}

		public void B(int z) {
			hashLevel = z;
		}

		// Cloudfiles (CloudStorageCore's OneDrive file system): id and name by their readable names
		public string GetId() {
			return U();
		}

		public void SetName(string z) {
			KW(z);
		}

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
