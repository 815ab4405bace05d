namespace BlobStorage
{
	/// <summary>
	/// The version INTEGER of a certificate ([0] EXPLICIT Version in TBSCertificate).
	/// </summary>
	internal sealed class AlgorithmIdentifier : IntegerField
	{
	}
}
