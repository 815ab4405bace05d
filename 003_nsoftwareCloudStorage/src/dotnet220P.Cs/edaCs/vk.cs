namespace BlobStorage
{
	/// <summary>
	/// An Ed25519 point of EdDsaAlgorithm: ScalarValue (EdwardsDsa's) under the name Zi.cs uses.
	/// </summary>
	internal sealed class vk : ScalarValue
	{
	}
}
