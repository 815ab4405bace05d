namespace BlobStorage
{
	/// <summary>
	/// An elliptic-curve key of IVaultStore's signatures; no code in the build reads its members yet.
	/// </summary>
	internal sealed class EcPublicParams
	{
	}
}
