using System;
using System.IO;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// A write-through stream adapter: the ciphertext written to it is decrypted into the target stream.
	/// </summary>
	internal sealed class DecryptStream : IStreamAdapter
	{
		private IStreamAdapter target;
		private System.Security.Cryptography.CryptoStream crypto;
		private bool finished = false;

		public DecryptStream(IStreamAdapter target, ICryptoTransform decryptor)
		{
			this.target = target;
			crypto = new System.Security.Cryptography.CryptoStream(new NonClosingStream(target.AsStream), decryptor, CryptoStreamMode.Write);
		}

		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		public override int Write(byte[] buffer, int offset, int count)
		{
			crypto.Write(buffer, offset, count);
			return count;
		}

		// decrypt and write the last block, leaving the target open
		public override void FlushFinal()
		{
			if (finished) return;
			finished = true;
			crypto.FlushFinalBlock();
			target.Flush();
		}

		public override void Close()
		{
			FlushFinal();
			target.Close();
		}

		// keeps CryptoStream from closing the target
		private sealed class NonClosingStream : Stream
		{
			private Stream inner;
			public NonClosingStream(Stream inner) { this.inner = inner; }
			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { inner.Flush(); }
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
		}
	}
}
