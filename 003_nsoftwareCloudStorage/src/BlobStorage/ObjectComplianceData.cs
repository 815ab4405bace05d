namespace BlobStorage {
	// The compliance settings of a Wasabi object (RetentionTime, ConditionalHold, LegalHold, SHA256), as
	// S3ComplianceBase reads and writes them.
	internal sealed class ObjectComplianceData {
		private string retentionTime;
		private string conditionalHold;
		private string legalHold;
		private string sha256;

		public ObjectComplianceData() {
			Reset();
		}

		public void Reset() {
			retentionTime = "";
			conditionalHold = "";
			legalHold = "";
			sha256 = "";
		}

		public string GetRetentionTime() {
			return retentionTime;
		}

		public void SetRetentionTime(string str) {
			retentionTime = str;
		}

		public string GetConditionalHold() {
			return conditionalHold;
		}

		public void SetConditionalHold(string str) {
			conditionalHold = str;
		}

		public string GetLegalHold() {
			return legalHold;
		}

		public void SetLegalHold(string str) {
			legalHold = str;
		}

		public void SetSha256(string str) {
			sha256 = str;
		}

		public string GetSha256() {
			return sha256;
		}
	}
}
