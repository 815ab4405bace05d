using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A stream adapter over a byte array (read from the start, writable and growable).
	/// </summary>
	internal class ByteArrayStream : IStreamAdapter
	{
		protected MemoryStream memory = new MemoryStream();

		public ByteArrayStream(byte[] data)
		{
			if (data != null) memory.Write(data, 0, data.Length);
			memory.Position = 0;
			stream = memory;
		}
	}
}
