using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// Base of the transport's stream adapters (a class, despite its name). An adapter either wraps a
	/// System.IO.Stream (AsStream) or is written on its own virtual reads and writes; it converts to a Stream
	/// where one is needed, and a caller's Stream converts to an adapter over it.
	/// </summary>
	internal abstract class IStreamAdapter
	{
		// the wrapped stream, when the adapter wraps one
		protected Stream stream;
		private Stream view;

		// the adapter as a System.IO.Stream
		public Stream AsStream
		{
			get
			{
				if (stream != null) return stream;
				if (view == null) view = new StreamView(this);
				return view;
			}
		}

		public static implicit operator Stream(IStreamAdapter adapter)
		{
			return adapter == null ? null : adapter.AsStream;
		}

		public static explicit operator IStreamAdapter(Stream stream)
		{
			if (stream == null) return null;
			StreamView view = stream as StreamView;
			return view != null ? view.Adapter : new Wrapper(stream);
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			return stream.Read(buffer, offset, count);
		}

		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual int ReadByte()
		{
			byte[] one = new byte[1];
			return Read(one, 0, 1) == 1 ? one[0] : -1;
		}

		// write count bytes; returns how many were written
		public virtual int Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
			return count;
		}

		// move to position from the start; returns the new position
		public virtual long Seek(long position)
		{
			return stream.Seek(position, SeekOrigin.Begin);
		}

		public virtual void Flush()
		{
			if (stream != null) stream.Flush();
		}

		public virtual void Close()
		{
			if (stream != null) stream.Close();
		}

		// bytes left to read
		public virtual int BytesLeft()
		{
			Stream s = AsStream;
			return s.CanSeek ? (int)Math.Min(int.MaxValue, s.Length - s.Position) : 0;
		}

		// close
		public virtual void CloseAdapter()
		{
			Close();
		}

		// read up to count bytes into buffer at offset; 0 at the end
		public virtual int ReadBlock(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		// read as many bytes as fill buffer (fewer only at the end)
		public virtual int ReadFully(byte[] buffer)
		{
			int total = 0;
			int read;
			while (total < buffer.Length && (read = Read(buffer, total, buffer.Length - total)) > 0) total += read;
			return total;
		}

		// copy the rest of the adapter's data to destination
		public void CopyTo(Stream destination)
		{
			AsStream.CopyTo(destination);
		}

		// write all of data
		public void WriteAll(byte[] data)
		{
			if (data != null && data.Length > 0) Write(data, 0, data.Length);
		}

		// finish what is pending (the last block of a transform) without closing
		public virtual void FlushFinal()
		{
			Flush();
		}

		// whether the stream can seek
		public bool CanSeek()
		{
			return AsStream.CanSeek;
		}

		/// <summary>An adapter over a caller's stream.</summary>
		private sealed class Wrapper : IStreamAdapter
		{
			public Wrapper(Stream stream)
			{
				this.stream = stream;
			}
		}

		/// <summary>An adapter written on its own virtuals, seen as a Stream.</summary>
		private sealed class StreamView : Stream
		{
			public readonly IStreamAdapter Adapter;

			public StreamView(IStreamAdapter adapter)
			{
				Adapter = adapter;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { Adapter.Flush(); }
			public override int Read(byte[] buffer, int offset, int count) { return Adapter.Read(buffer, offset, count); }
			public override int ReadByte() { return Adapter.ReadByte(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { Adapter.Write(buffer, offset, count); }
			public override void Close() { Adapter.Close(); base.Close(); }
		}

		// --- Amazonglacier (the XML reader ContentWriter reads a file's first bytes with it) ---

		// read one byte; -1 at the end
		public virtual int ReadNextByte()
		{
			return ReadByte();
		}
	}
}
