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
	
		// ---- p8hs (async TLS engine: TlsContext, CipherSuite)
		// the Finished labels of SSL 3.0 (sender CLNT / SRVR) and TLS
		public static readonly byte[] L = new byte[] { 0x43, 0x4C, 0x4E, 0x54 };
		public static readonly byte[] T = new byte[] { 0x53, 0x52, 0x56, 0x52 };
		public static readonly byte[] R = System.Text.Encoding.ASCII.GetBytes("client finished");
		public static readonly byte[] s = System.Text.Encoding.ASCII.GetBytes("server finished");

		// the TLS 1.3 CertificateVerify contexts (RFC 8446 section 4.4.3)
		public static readonly byte[] Q = System.Text.Encoding.ASCII.GetBytes("TLS 1.3, client CertificateVerify");
		public static readonly byte[] F = System.Text.Encoding.ASCII.GetBytes("TLS 1.3, server CertificateVerify");

		// the hash of a signature scheme
		public static string r(int scheme)
		{
			return TlsConnection.GetHashNameFromSignature(scheme);
		}

		// first followed by second
		public static byte[] a(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			System.Array.Copy(first, 0, result, 0, first.Length);
			System.Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}
}
}
