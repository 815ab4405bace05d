namespace BlobStorage
{
	/// <summary>
	/// Base of a component that keeps the outcome of its TLS handshake.
	/// </summary>
	internal abstract class ISslCertificateSettings
	{
		// the handshake ended; error is null where it succeeded
		public abstract void vt(MailProtocolException error);
	}
}
