namespace BlobStorage {
	// The fields of S3ComplianceBase (the Wasabi component's engine).
	internal sealed partial class S3ComplianceBase {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private IWasabiEvents events;
		private BucketComplianceData bucketCompliance;
		private ObjectComplianceData objectCompliance;
		private bool overwriteOnRename;
	}
}
