using System;

namespace BlobStorage
{
	/// <summary>
	/// A certificate found in a store, or the key facts of the current certificate that a new
	/// certificate is to share: its encoding, subject and key algorithm.
	/// </summary>
	internal sealed class CertMatch
	{
		private readonly byte[] encoded;
		private readonly string subject;
		private readonly string keyAlgorithm;

		public CertMatch(byte[] encoded, string subject, string keyAlgorithm)
		{
			this.encoded = encoded ?? new byte[0];
			this.subject = subject ?? "";
			this.keyAlgorithm = keyAlgorithm ?? "";
		}

		public byte[] GetEncoded() { return this.encoded; }
		public string GetSubject() { return this.subject; }
		public string GetKeyAlgorithm() { return this.keyAlgorithm; }
	}
}
