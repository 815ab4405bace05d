using System;

namespace BlobStorage
{
	/// <summary>
	/// Compliance settings of a Wasabi bucket (the native behind WasabiBucketCompliance).
	/// </summary>
	internal class NativeBucketCompliance : ICloneable
	{
		private string status = "";
		private string lockTime = "";
		private int retentionDays = -1;
		private string conditionalHold = "";
		private string deleteAfterRetention = "";
		private string isLocked = "";

		public NativeBucketCompliance()
		{
		}

		public NativeBucketCompliance(string status, string lockTime, int retentionDays, string conditionalHold, string deleteAfterRetention)
		{
			a(status);
			P(lockTime);
			e(retentionDays);
			U(conditionalHold);
			y(deleteAfterRetention);
		}

		// ConditionalHold
		public string H() { return conditionalHold; }
		public void U(string value) { conditionalHold = value ?? ""; }

		// DeleteAfterRetention
		public string Q() { return deleteAfterRetention; }
		public void y(string value) { deleteAfterRetention = value ?? ""; }

		// IsLocked (read from the server's answer)
		public string a() { return isLocked; }

		// LockTime
		public string r() { return lockTime; }
		public void P(string value) { lockTime = value ?? ""; }

		// RetentionDays
		public int D() { return retentionDays; }
		public void e(int value) { retentionDays = value; }

		// Status
		public string V() { return status; }
		public void a(string value) { status = value ?? ""; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
