namespace BlobStorage
{
	/// <summary>
	/// An Ed448 point of EdDsaAlgorithm's verification in the form it is added in: RadixPoint (EdwardsDsa's) under the name EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class Ed448AddendPoint : RadixPoint
	{
	}
}
