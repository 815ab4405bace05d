using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// An in-memory stream adapter the output of a transform is collected in.
	/// </summary>
	internal sealed class MemoryOutputStream : ByteArrayStream
	{
		public MemoryOutputStream() : base(new byte[0])
		{
		}

		// the bytes written
		public byte[] V()
		{
			return memory.ToArray();
		}

		// HTTP/2 (Http2Connection.cs: GzipEncodingStream): the count of bytes written, and emptying it
		public long I()
		{
			return memory.Length;
		}

		public void r()
		{
			memory.SetLength(0);
		}
	}
}
