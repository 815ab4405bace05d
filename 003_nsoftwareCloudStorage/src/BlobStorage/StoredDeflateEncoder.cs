namespace BlobStorage {
	// the deflate encoder of ContentEncoder (DeflateDecoder's other direction): each write comes out at once
	// as deflate data (stored blocks, flushed to the byte, as a sync flush leaves them; the platform's
	// DeflateStream gives nothing out before it is closed), to be read out
	sealed class StoredDeflateEncoder {
		public void Write(byte[] data, int offset, int count) {
			do {
				int length = System.Math.Min(count, 65535);
				output.WriteByte(0);
				output.WriteByte((byte)(length & 0xFF));
				output.WriteByte((byte)(length >> 8));
				output.WriteByte((byte)(~length & 0xFF));
				output.WriteByte((byte)((~length >> 8) & 0xFF));
				output.Write(data, offset, length);
				offset += length;
				count -= length;
			} while (count > 0);
		}

		public int Read(byte[] buffer, int offset, int count) {
			int read = (int)System.Math.Min(count, output.Length - readPosition);
			System.Array.Copy(output.GetBuffer(), (int)readPosition, buffer, offset, read);
			readPosition += read;
			if (readPosition == output.Length) {
				output.SetLength(0);
				readPosition = 0;
			}
			return read;
		}

		public int Available() {
			return (int)(output.Length - readPosition);
		}

		private System.IO.MemoryStream output = new System.IO.MemoryStream();
		private long readPosition = 0;
	}
}
