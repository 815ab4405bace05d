using System;
using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Base of the async transport's body streams: a read-only, forward-only Stream unless the subclass
	/// says more, with the reads the transport adds (whole buffer, skip) and WriteByte taking an int.
	/// </summary>
	internal abstract class BodyStream : Stream
	{
		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		// --- a stream that is only written to (AsyncQueueWriter) has no Read of its own
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		public virtual void WriteByte(int value)
		{
			Write(new byte[] { (byte)value }, 0, 1);
		}

		// read into the whole buffer
		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual Task<int> ReadAsync(byte[] buffer)
		{
			return ReadAsync(buffer, 0, buffer.Length);
		}

		// read and drop count bytes; returns how many there were
		public virtual long Skip(long count)
		{
			byte[] buffer = new byte[(int)Math.Min(count, 65536)];
			long skipped = 0;
			while (skipped < count)
			{
				int read = Read(buffer, 0, (int)Math.Min(buffer.Length, count - skipped));
				if (read <= 0) break;
				skipped += read;
			}
			return skipped;
		}

		// --- the reads, writes, flush and close the XML readers/writers call ---
		public Task<int> a(byte[] buffer, int offset, int count)
		{
			return ReadAsync(buffer, offset, count);
		}

		public Task T(byte[] buffer, int offset, int count)
		{
			return WriteAsync(buffer, offset, count);
		}

		public Task P()
		{
			return FlushAsync();
		}

		public void qv()
		{
			Close();
		}

		// --- MimeReader: can the stream seek, the bytes left to read, a write ---
		public bool qR()
		{
			return CanSeek;
		}

		public void s(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		// --- the names the async transport (ProxyConnection, TransferClient, HttpClientSession) writes a
		// whole array by, the stream that holds the data and the length of the data
		public void Cs(byte[] data)
		{
			Write(data, 0, data.Length);
		}

		// the stream that holds the data (the wrapped one, where there is one)
		public virtual Stream t
		{
			get { return this; }
		}

		// the length of the data left to read (as Java's available(): MimeReader, HttpClientSession), 0 where it is not known
		public virtual int qN()
		{
			return Available();
		}

		// --- the names CompressingReadStream overrides: a whole-buffer read, its async form, the bytes
		// left to read and the close of the stream it wraps
		public virtual int ReadBytes(byte[] buffer)
		{
			return Read(buffer);
		}

		public virtual Task<int> ReadBytesAsync(byte[] buffer)
		{
			return ReadAsync(buffer);
		}

		public new virtual void Dispose()
		{
			base.Dispose();
		}

		public virtual int Available()
		{
			try
			{
				return (int)(Length - Position);
			}
			catch (NotSupportedException)
			{
				return 0;
			}
		}
	}
}
