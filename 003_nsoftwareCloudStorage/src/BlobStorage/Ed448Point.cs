namespace BlobStorage
{
	/// <summary>
	/// An Ed448 point of EdDsaAlgorithm: EdwardsPoint (EdwardsDsa's) under the name EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class Ed448Point : EdwardsPoint
	{
	}
}
