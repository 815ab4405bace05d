using System;
using System.IO;
using System.Security.Cryptography;

namespace BlobStorage {
	/// <summary>
	/// The body stream a download is written to when it is encrypted: the ciphertext written to it is
	/// decrypted into the stream it wraps (TransferEngine's decrypted download).
	/// </summary>
	internal sealed class DecryptionStream : BodyStream {
		private BodyStream target;
		private ICryptoTransform decryptor;
		private byte[] pending = new byte[0];
		private bool finished = false;

		public DecryptionStream(BodyStream target, ICryptoTransform decryptor) {
			this.target = target;
			this.decryptor = decryptor;
		}

		public override bool CanRead { get { return false; } }
		public override bool CanWrite { get { return true; } }

		public override int Read(byte[] buffer, int offset, int count) {
			throw new NotSupportedException();
		}

		// the whole blocks written so far are decrypted; the last block waits for qi, which strips its padding
		public override void Write(byte[] buffer, int offset, int count) {
			byte[] data = new byte[pending.Length + count];
			Buffer.BlockCopy(pending, 0, data, 0, pending.Length);
			Buffer.BlockCopy(buffer, offset, data, pending.Length, count);
			int blockSize = decryptor.InputBlockSize;
			int whole = ((data.Length - 1) / blockSize) * blockSize;
			if (whole > 0) {
				byte[] output = new byte[whole + decryptor.OutputBlockSize];
				int written = decryptor.TransformBlock(data, 0, whole, output, 0);
				target.Write(output, 0, written);
			}
			pending = new byte[data.Length - whole];
			Buffer.BlockCopy(data, whole, pending, 0, pending.Length);
		}

		// decrypt and write the last block, leaving the wrapped stream open
		public void qi() {
			if (finished) return;
			finished = true;
			byte[] output = decryptor.TransformFinalBlock(pending, 0, pending.Length);
			target.Write(output, 0, output.Length);
			target.Flush();
		}

		public override void Close() {
			qi();
			target.Close();
			base.Close();
		}
	}
}
