using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// Base of the transport's stream adapters (a class, despite its name): a Stream the readers wrap.
	/// </summary>
	internal abstract class IStreamAdapter : Stream
	{
		// the adapter as a System.IO.Stream
		public Stream K
		{
			get { return this; }
		}

		// close
		public void Kd()
		{
			Close();
		}

		// read up to count bytes into buffer at offset; 0 at the end
		public int OY(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		// read as many bytes as fill buffer (fewer only at the end)
		public int KR(byte[] buffer)
		{
			int total = 0;
			int read;
			while (total < buffer.Length && (read = Read(buffer, total, buffer.Length - total)) > 0) total += read;
			return total;
		}

		// write all of data
		public void Ki(byte[] data)
		{
			if (data != null && data.Length > 0) Write(data, 0, data.Length);
		}

		// write count bytes of buffer from offset
		public void Ou(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		// finish what is pending (the last block of a transform) without closing
		public virtual void Kj()
		{
			Flush();
		}

		// move to position from the start; returns the new position
		public long KA(long position)
		{
			return Seek(position, SeekOrigin.Begin);
		}

		// whether the stream can seek
		public bool FO()
		{
			return CanSeek;
		}

		// --- Amazonglacier (the XML reader ContentWriter reads a file through these) ---

		// read one byte; -1 at the end
		public int Kz()
		{
			return ReadByte();
		}

		// bytes left to read (0 at the end, and when the length is unknown)
		public int Ft()
		{
			if (CanSeek) return (int)System.Math.Min(int.MaxValue, System.Math.Max(0L, Length - Position));
			return 0;
		}
	}
}
