using System;

namespace BlobStorage
{
	/// <summary>
	/// Compliance settings of a Wasabi object (the native behind WasabiObjectCompliance).
	/// </summary>
	internal class NativeObjectCompliance : ICloneable
	{
		private string retentionTime = "";
		private string conditionalHold = "";
		private string legalHold = "";
		private string hash = "";

		public NativeObjectCompliance()
		{
		}

		public NativeObjectCompliance(string retentionTime, string conditionalHold, string legalHold)
		{
			T(retentionTime);
			a(conditionalHold);
			I(legalHold);
		}

		// ConditionalHold
		public string CX() { return conditionalHold; }
		public void a(string value) { conditionalHold = value ?? ""; }

		// Hash (read from the server's answer)
		public string CE() { return hash; }

		// LegalHold
		public string Cw() { return legalHold; }
		public void I(string value) { legalHold = value ?? ""; }

		// RetentionTime
		public string CY() { return retentionTime; }
		public void T(string value) { retentionTime = value ?? ""; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
