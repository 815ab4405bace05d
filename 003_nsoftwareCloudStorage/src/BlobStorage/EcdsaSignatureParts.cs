namespace BlobStorage
{
	/// <summary>
	/// The two halves of an ECDSA signature of EdDsaAlgorithm: SignatureBlob (EdwardsDsa's) under the names
	/// EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class EcdsaSignatureParts : SignatureBlob
	{
		// r
		public byte[] R
		{
			get { return t; }
			set { t = value; }
		}

		// s
		public byte[] S
		{
			get { return p; }
			set { p = value; }
		}
	}
}
