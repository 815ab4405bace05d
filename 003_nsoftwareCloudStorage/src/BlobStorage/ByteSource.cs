namespace BlobStorage
{
	/// <summary>
	/// Source of bytes a sliding window reads from: c() bytes available, a() reads them.
	/// </summary>
	internal abstract class ByteSource
	{
		// number of bytes available
		public abstract int c();

		// read up to length bytes into buffer at offset; returns the count read
		public abstract int a(byte[] buffer, int offset, int length);
	}
}
