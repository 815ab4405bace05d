namespace BlobStorage
{
	/// <summary>
	/// The constants and name rules of the TLS client and its certificate checks: the chain status codes
	/// (0 OK, CERT_E_EXPIRED, CERT_E_UNTRUSTEDROOT) and the server name rules, as HostNameMatcher has them.
	/// </summary>
	internal static class ProtocolConstants
	{
		// chain status: OK, not within its validity period, untrusted root
		public static readonly uint t = HostNameMatcher.Ok;
		public static readonly uint p = HostNameMatcher.NotTimeValid;
		public static readonly uint imb = HostNameMatcher.Untrusted;

		// the server name matches the certificate's subject (its common name)
		public static bool S(string subject, string hostName)
		{
			return HostNameMatcher.MatchesSubject(subject, hostName);
		}

		// the server name matches one of the certificate's alternative names
		public static bool f(string altNames, string hostName)
		{
			return HostNameMatcher.MatchesAltNames(altNames, hostName);
		}
	
		// ---- async TLS engine: TlsContext, CipherSuite
		// the Finished labels of SSL 3.0 (sender CLNT / SRVR) and TLS, and the TLS 1.3 CertificateVerify contexts
		// (RFC 8446 section 4.4.3), as TlsContext picks them (its IsServer is set for the client's side)
		public static readonly byte[] T = new byte[] { 0x43, 0x4C, 0x4E, 0x54 };
		public static readonly byte[] L = new byte[] { 0x53, 0x52, 0x56, 0x52 };
		public static readonly byte[] s = System.Text.Encoding.ASCII.GetBytes("client finished");
		public static readonly byte[] R = System.Text.Encoding.ASCII.GetBytes("server finished");
		public static readonly byte[] F = System.Text.Encoding.ASCII.GetBytes("TLS 1.3, client CertificateVerify");
		public static readonly byte[] Q = System.Text.Encoding.ASCII.GetBytes("TLS 1.3, server CertificateVerify");

		// the hash of a signature scheme
		public static string r(int scheme)
		{
			return HostNameMatcher.SchemeHashName(scheme);
		}

		// first followed by second
		public static byte[] a(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			System.Array.Copy(first, 0, result, 0, first.Length);
			System.Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		// the labels of the TLS 1.2 PRF and the TLS 1.3 key schedule (as HostNameMatcher holds them for TlsConnection)
		public static readonly byte[] P = HostNameMatcher.MasterSecretLabel;
		public static readonly byte[] g = HostNameMatcher.ExtendedMasterSecretLabel;
		public static readonly byte[] j = HostNameMatcher.KeyExpansionLabel;
		public static readonly byte[] ilz = HostNameMatcher.ClientWriteKeyLabel;
		public static readonly byte[] M = HostNameMatcher.ServerWriteKeyLabel;
		public static readonly byte[] ima = HostNameMatcher.IvBlockLabel;
		public static readonly byte[] Pg = HostNameMatcher.Tls13LabelPrefix;
		public static readonly byte[] imf = HostNameMatcher.DerivedLabel;
		public static readonly byte[] imd = HostNameMatcher.ClientHandshakeTrafficLabel;
		public static readonly byte[] X = HostNameMatcher.ServerHandshakeTrafficLabel;
		public static readonly byte[] PP = HostNameMatcher.ResumptionMasterLabel;
		public static readonly byte[] Pn = HostNameMatcher.ResumptionBinderLabel;
		public static readonly byte[] v = HostNameMatcher.FinishedLabel;
		public static readonly byte[] Z = HostNameMatcher.ResumptionLabel;
		public static readonly byte[] HelloRetryRandom = HostNameMatcher.HelloRetryRandom;
		public static readonly byte[] Tls12DowngradeSentinel = HostNameMatcher.Tls12DowngradeSentinel;
		public static readonly byte[] Tls11DowngradeSentinel = HostNameMatcher.Tls11DowngradeSentinel;

		// group name -> id, id -> name
		public static int D(string groupName)
		{
			return HostNameMatcher.GroupId(groupName);
		}

		public static string k(int groupId)
		{
			return HostNameMatcher.GroupName(groupId);
		}

		// signature scheme name -> id, id -> name
		public static int o(string schemeName)
		{
			return HostNameMatcher.SchemeId(schemeName);
		}

		public static string G(int scheme)
		{
			return HostNameMatcher.SchemeName(scheme);
		}

		// an alert's description
		public static string H(int alert, bool tls13)
		{
			return HostNameMatcher.AlertName(alert, tls13);
		}

		// first, second and third one after the other
		public static byte[] OC(byte[] first, byte[] second, byte[] third)
		{
			return HostNameMatcher.Concat(first, second, third);
		}
	}
}
