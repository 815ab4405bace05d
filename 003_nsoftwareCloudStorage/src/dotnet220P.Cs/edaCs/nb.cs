namespace BlobStorage
{
	/// <summary>
	/// The two halves of an ECDSA signature of EdDsaAlgorithm: SignatureBlob (EdwardsDsa's) under the names
	/// Zi.cs uses.
	/// </summary>
	internal sealed class nb : SignatureBlob
	{
		// r
		public byte[] q
		{
			get { return t; }
			set { t = value; }
		}

		// s
		public byte[] N
		{
			get { return p; }
			set { p = value; }
		}
	}
}
