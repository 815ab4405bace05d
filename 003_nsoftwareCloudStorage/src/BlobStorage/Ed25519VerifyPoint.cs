namespace BlobStorage
{
	/// <summary>
	/// An Ed25519 point of EdDsaAlgorithm's verification: CurvePoint (EdwardsDsa's) under the name EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class Ed25519VerifyPoint : CurvePoint
	{
	}
}
