/*
 * Exposes a private key's two primes, their exponents, the coefficient and the public exponent as
 * BigNumber values, under two sets of accessor names.
 */
namespace BlobStorage
{
	internal interface IItemAccessor : IItemProvider, PrivateKeyResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPrime1();
		BigNumber GetPrime2();
		BigNumber GetExponent1();
		BigNumber GetExponent2();
		BigNumber GetCoefficient();
		BigNumber GetPublicExponent();
		// as CertificateBuilder calls them
		BigNumber GetP();
		BigNumber GetQ();
		BigNumber GetDP();
		BigNumber GetDQ();
		BigNumber GetInverseQ();
	}
}
