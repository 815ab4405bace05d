namespace BlobStorage {
	// Base of the event sessions CloudFileClient puts between itself and an S3-style engine: the engine's
	// transfer, log and SSL events go on to the CloudFileClient; its bucket, object and prefix lists become
	// CloudFileClient's directory entries (names relative to the listed prefix).
	internal abstract class StorageSessionBase<TBucket, TObject, TPart>
		where TBucket : CredentialArgs
		where TObject : TransferArgs
		where TPart : ObjectArgs {
		private CloudFileClient client;
		private EngineBase<TBucket, TObject, TPart> engine;

		protected StorageSessionBase(CloudFileClient c) {
			client = c;
		}

		// The engine the session serves.
		public void a(EngineBase<TBucket, TObject, TPart> e) {
			engine = e;
		}

		public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
			client.OnDirListItem(bucketName, true, 0, creationDate, "");
		}

		public void FireMetadataList(string name, string value) {
		}

		public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
			string name = RelativeName(objectName);
			if(name.Length == 0) return;
			bool isDir = name.EndsWith("/");
			client.OnDirListItem(isDir ? name.Substring(0, name.Length - 1) : name, isDir, size, lastModified, "");
		}

		public void FirePrefixList(string bucketName, string prefix) {
			string name = RelativeName(prefix).TrimEnd('/');
			if(name.Length > 0) client.OnDirListItem(name, true, 0, "", "");
		}

		// The name below the prefix being listed.
		private string RelativeName(string name) {
			string prefix = engine != null ? engine.GetObjectPrefix() : "";
			return prefix.Length > 0 && name.StartsWith(prefix, System.StringComparison.Ordinal) ? name.Substring(prefix.Length) : name;
		}

		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName) {
		}

		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
		}

		public void FireHeader(string field, string value) {
		}

		public void FireEndTransfer(int direction) {
			client.FireEndTransfer(direction);
		}

		public void FireError(int errorCode, string description) {
			client.FireError(errorCode, description);
		}

		public void FireLog(int logLevel, string message, string logType) {
			client.FireLog(logLevel, message, logType);
		}

		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			client.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
		}

		public void FireStartTransfer(int direction) {
			client.FireStartTransfer(direction);
		}

		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			client.FireTransfer(direction, bytesTransferred, percentDone, text);
		}

		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			client.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}

		public void FireSSLStatus(string message) {
			client.FireSSLStatus(message);
		}
	}
}
