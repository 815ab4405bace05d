namespace BlobStorage
{
	/// <summary>
	/// Base of the secure channels (the managed TLS connection, the platform one).
	/// </summary>
	internal abstract class ISecureChannel
	{
	}
}
