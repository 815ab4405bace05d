namespace BlobStorage
{
	/// <summary>
	/// An Ed448 point of EdDsaAlgorithm's verification: ProjectivePoint (EdwardsDsa's) under the name EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class Ed448VerifyPoint : ProjectivePoint
	{
	}
}
