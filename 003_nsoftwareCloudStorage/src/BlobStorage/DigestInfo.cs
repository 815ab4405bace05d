namespace BlobStorage
{
	/// <summary>
	/// DigestInfo ::= SEQUENCE { digestAlgorithm AlgorithmIdentifier, digest OCTET STRING } (a PKCS#12 MAC).
	/// </summary>
	internal sealed class DigestInfo : Asn1Value
	{
		public AlgorithmId DigestAlgorithm = new AlgorithmId();
		public OctetString Digest = new OctetString();

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.DigestAlgorithm.ToDer(), this.Digest.ToDer());
		}
	}
}
