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
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return memory.Length; } }
		public override long Position { get { return memory.Position; } set { memory.Position = value; } }
		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { return memory.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { return memory.Seek(offset, origin); }
		public override void SetLength(long value) { memory.SetLength(value); }
		public override void Write(byte[] buffer, int offset, int count) { memory.Write(buffer, offset, count); }
	}
}
