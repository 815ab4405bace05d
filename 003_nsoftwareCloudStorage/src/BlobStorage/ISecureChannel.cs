namespace BlobStorage
{
	/// <summary>
	/// Common type of the secure channels (the managed TLS connection, the platform one).
	/// </summary>
	internal interface ISecureChannel
	{
	}
}
