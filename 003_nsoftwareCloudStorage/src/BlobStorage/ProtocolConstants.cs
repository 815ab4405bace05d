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
	}
}
