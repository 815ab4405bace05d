namespace BlobStorage
{
	/// <summary>
	/// The certificate structure under the certificate helper's names (a the TBSCertificate, K the
	/// signature algorithm, N the signature, f decode, c encode).
	/// </summary>
	internal sealed class SignedCertificate : CertificateStructure
	{
		public TbsCertificate a { get { return this.TBSCertificate; } }
		public AlgorithmId K { get { return this.signatureAlgorithm; } }
		public new BitString N { get { return this.signature; } }
		public void f(byte[] data) { this.Decode(data); }
		public byte[] c() { return this.Encode(); }
	}
}
