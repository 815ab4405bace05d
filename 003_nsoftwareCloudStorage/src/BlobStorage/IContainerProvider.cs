/*
 * Extends IRequestFactory, PrivateKeyResult and IKeyMaterial, and adds GetX, which returns a
 * BigNumber.
 */
namespace BlobStorage
{
	internal interface IContainerProvider : IRequestFactory, PrivateKeyResult, IKeyMaterial
	{
		BigNumber GetX();
	}
}
