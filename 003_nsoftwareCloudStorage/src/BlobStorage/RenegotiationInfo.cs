namespace BlobStorage {
	// The TLS verification options a connection carries (SSLCheckCRL, SSLCheckOCSP, SSLExcludedCACerts,
	// UseExtendedMasterSecret, RequireSessionReuse configuration settings of ProxyConnection).
	internal sealed class RenegotiationInfo {
		public string ExcludedCACerts = "";
		public int CheckCrl = 0;
		public int CheckOcsp = 0;
		public bool UseExtendedMasterSecret = false;
		public bool RequireSessionReuse = false;

		public RenegotiationInfo() {
		}

		// revocation flags for the chain check: 1 CRL, 2 CRL required, 4 OCSP, 8 OCSP required
		public int T() {
			int flags = 0;
			if (CheckCrl == 1) flags |= 1;
			else if (CheckCrl == 2) flags |= 2;
			if (CheckOcsp == 1) flags |= 4;
			else if (CheckOcsp == 2) flags |= 8;
			return flags;
		}

		// ---- the names ClientHandshake reads them by
		public bool t { get { return UseExtendedMasterSecret; } }
		public bool O { get { return RequireSessionReuse; } }
		public string M { get { return ExcludedCACerts; } }
		public int q { get { return CheckCrl; } }
		public int N { get { return CheckOcsp; } }
	}
}
