namespace BlobStorage
{
	/// <summary>
	/// The domain parameters of an elliptic-curve key (IClientProvider.GetDomainParameters); the callers
	/// use the type only.
	/// </summary>
	internal sealed class EcDomainParameters
	{
	}
}
