/*
 * Decompresses deflate data pushed in through Write: each chunk is appended to a MemoryStream that
 * a DeflateStream reads from on each Read.
 */
namespace BlobStorage {
	sealed class DeflateDecoder {
		public DeflateDecoder() {
			inflater = new System.IO.Compression.DeflateStream(input, System.IO.Compression.CompressionMode.Decompress);
		}

		public void Write(byte[] data, int offset, int count) {
			input.Write(data, offset, count);
			// Stepping back over the new bytes lets the inflater read them next.
			input.Seek(-count, System.IO.SeekOrigin.Current);
			lastCount = count;
		}

		public int Read(byte[] buffer, int offset, int count) {
			lastCount = inflater.Read(buffer, offset, count);
			return lastCount;
		}

		public int Available() {
			if (lastCount == 0) {
				return 0;
			}
			return (int)input.Length;
		}

		private System.IO.MemoryStream input = new System.IO.MemoryStream();
		private System.IO.Compression.DeflateStream inflater = null;
		private int lastCount = 0;
	}
}
