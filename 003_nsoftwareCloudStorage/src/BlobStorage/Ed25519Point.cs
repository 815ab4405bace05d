namespace BlobStorage
{
	/// <summary>
	/// An Ed25519 point of EdDsaAlgorithm: ScalarValue (EdwardsDsa's) under the name EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class Ed25519Point : ScalarValue
	{
	}
}
