namespace BlobStorage
{
	/// <summary>
	/// The constants of the TLS client: the Finished labels, the TLS 1.3 CertificateVerify contexts, the
	/// HelloRetryRequest random and the downgrade sentinels (the rest stands in HostNameMatcher).
	/// </summary>
	internal static class ProtocolConstants
	{
		// ---- async TLS engine: TlsContext, CipherSuite
		// the Finished labels of SSL 3.0 (sender CLNT / SRVR) and TLS, and the TLS 1.3 CertificateVerify contexts
		// (RFC 8446 section 4.4.3), as TlsContext picks them (its IsServer is set for the client's side)
		public static readonly byte[] Ssl3ClientSender = new byte[] { 0x43, 0x4C, 0x4E, 0x54 };
		public static readonly byte[] Ssl3ServerSender = new byte[] { 0x53, 0x52, 0x56, 0x52 };
		public static readonly byte[] ClientFinishedLabel = System.Text.Encoding.ASCII.GetBytes("client finished");
		public static readonly byte[] ServerFinishedLabel = System.Text.Encoding.ASCII.GetBytes("server finished");
		public static readonly byte[] ClientCertificateVerifyContext = System.Text.Encoding.ASCII.GetBytes("TLS 1.3, client CertificateVerify");
		public static readonly byte[] ServerCertificateVerifyContext = System.Text.Encoding.ASCII.GetBytes("TLS 1.3, server CertificateVerify");

		// first followed by second
		public static byte[] Concat(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			System.Array.Copy(first, 0, result, 0, first.Length);
			System.Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		// the HelloRetryRequest random and the downgrade sentinels (as HostNameMatcher holds them for TlsConnection)
		public static readonly byte[] HelloRetryRandom = HostNameMatcher.HelloRetryRandom;
		public static readonly byte[] Tls12DowngradeSentinel = HostNameMatcher.Tls12DowngradeSentinel;
		public static readonly byte[] Tls11DowngradeSentinel = HostNameMatcher.Tls11DowngradeSentinel;
	}
}
