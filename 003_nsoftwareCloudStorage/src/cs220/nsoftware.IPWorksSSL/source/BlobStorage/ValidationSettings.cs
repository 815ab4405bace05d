namespace BlobStorage
{
	/// <summary>
	/// Certificate and session checks of a TLS connection.
	/// </summary>
	internal sealed class ValidationSettings
	{
		public bool v = false;          // offer the extended master secret
		public bool u = false;          // require a resumed session
		public string r = "";           // thumbprints of roots left out of the chain
		private int revocationChecks = 0;

		public ValidationSettings()
		{
		}

		// revocation check mode (OCSP/CRL flags)
		public int I()
		{
			return this.revocationChecks;
		}
	}
}
