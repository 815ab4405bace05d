namespace BlobStorage
{
	/// <summary>
	/// Base of the checksum calculators (Crc32).
	/// </summary>
	internal abstract class ChecksumBase
	{
	}
}
