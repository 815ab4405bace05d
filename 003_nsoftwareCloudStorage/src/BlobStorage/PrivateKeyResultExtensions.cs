namespace BlobStorage
{
	/// <summary>
	/// A certificate's private key (PrivateKeyResult, as CertificateHandle.GetPrivateKey gives it) as the
	/// signing code takes it: the SigningKey (OCSP request signing, OcspClient.cs).
	/// </summary>
	internal static class PrivateKeyResultExtensions
	{
		public static SigningKey ToSigningKey(this PrivateKeyResult key)
		{
			SigningKey signingKey = key as SigningKey;
			if (signingKey == null)
			{
				throw new MailProtocolException(282, "The certificate's private key cannot sign here.");
			}
			return signingKey;
		}

		// ---- OcspRequestor.cs's request signing: the key as a key pair
		public static AsymmetricKeyPair ToKeyPair(this PrivateKeyResult key)
		{
			return AsymmetricKeyPair.FromKey(key.ToSigningKey());
		}
	}
}
