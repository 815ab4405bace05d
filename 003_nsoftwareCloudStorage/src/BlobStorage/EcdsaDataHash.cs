namespace BlobStorage
{
	/// <summary>
	/// The hash EdDsaAlgorithm's ECDSA SignData / VerifyData take of the data: HashDigest (EdwardsDsa's) under the name EdDsaAlgorithm.cs uses.
	/// </summary>
	internal sealed class EcdsaDataHash : HashDigest
	{
	}
}
