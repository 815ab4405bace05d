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

		// ---- SchannelSession, SSLPipeline.cs: the CRL and OCSP parts of the revocation check mode
		// (flags 1 CRL, 2 CRL required, 4 OCSP, 8 OCSP required): 0 none, 1 checked, 2 required
		public int CrlCheck
		{
			get { return (this.revocationChecks & 2) != 0 ? 2 : (this.revocationChecks & 1); }
		}

		public int OcspCheck
		{
			get { return (this.revocationChecks & 8) != 0 ? 2 : (this.revocationChecks & 4) >> 2; }
		}
	}
}
