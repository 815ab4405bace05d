namespace BlobStorage
{
	/// <summary>
	/// Marker interface of the engines' provider interfaces (no members).
	/// </summary>
	internal interface CertificateResult
	{
	}
}
