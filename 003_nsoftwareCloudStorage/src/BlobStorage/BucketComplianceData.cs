namespace BlobStorage {
	// The compliance settings of a Wasabi bucket (Status, LockTime, IsLocked, RetentionDays, ConditionalHold,
	// DeleteAfterRetention), as S3ComplianceBase reads and writes them.
	internal sealed class BucketComplianceData {
		private string status;
		private string lockTime;
		private string isLocked;
		private int retentionDays;
		private string conditionalHold;
		private string deleteAfterRetention;

		public BucketComplianceData() {
			Reset();
		}

		public void Reset() {
			status = "";
			lockTime = "";
			isLocked = "";
			retentionDays = -1;
			conditionalHold = "";
			deleteAfterRetention = "";
		}

		public string GetStatus() {
			return status;
		}

		public void SetStatus(string str) {
			status = str;
		}

		public string GetLockTime() {
			return lockTime;
		}

		public void SetLockTime(string str) {
			lockTime = str;
		}

		public void SetIsLocked(string str) {
			isLocked = str;
		}

		public string GetIsLocked() {
			return isLocked;
		}

		public int GetRetentionDays() {
			return retentionDays;
		}

		public void SetRetentionDays(int num) {
			retentionDays = num;
		}

		public string GetConditionalHold() {
			return conditionalHold;
		}

		public void SetConditionalHold(string str) {
			conditionalHold = str;
		}

		public string GetDeleteAfterRetention() {
			return deleteAfterRetention;
		}

		public void SetDeleteAfterRetention(string str) {
			deleteAfterRetention = str;
		}
	}
}
