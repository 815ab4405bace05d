/*
 * Gzip-compresses a source stream lazily, as it is read. The constructor feeds any leading data
 * into a GZipStream that writes into collector. Reads are served from buffer, and when buffer is
 * drained, Fill or FillAsync pull 4096-byte blocks from source through the compressor until
 * compressed bytes appear. At the end of source the GZipStream is closed so its trailer is
 * emitted, and finished stops further filling.
 */
namespace BlobStorage {
	using System;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	/// <summary>
	/// Reads the source stream and returns its content gzip-compressed.
	/// </summary>
	internal sealed class CompressingReadStream : BodyStream {
		private BodyStream source = null;
		private bool finished = false;
		private ByteCollector collector = new ByteCollector();
		/// <summary>
		/// bufferLength starts at 0, so the first read always triggers Fill, whatever this array
		/// holds.
		/// </summary>
		private byte[] buffer = Defaults.bbw;
		private int bufferLength = 0;
		// Index into buffer of next byte available to read out
		private int position = 0;
		private System.IO.Compression.GZipStream gzip = null;

		public CompressingReadStream(byte[] data, BodyStream source) {
			this.source = source;
			try {
				gzip = new System.IO.Compression.GZipStream((System.IO.Stream)(BodyStream)collector, System.IO.Compression.CompressionMode.Compress);
				if (data != null && data.Length > 0) {
					gzip.Write(data, 0, data.Length);
				}
			} catch (Exception) {
			}
		}

		public override int ReadByte() {
			if (Remaining() == 0) {
				// Returns -1 only once Fill has nothing more to produce.
				Fill();
				if (Remaining() == 0) {
					return -1;
				}
			}
			return buffer[position++];
		}

		public override int ReadBytes(byte[] target) {
			return Read(target, 0, target.Length);
		}

		public override async Task<int> ReadBytesAsync(byte[] target) {
			return await a(target, 0, target.Length);
		}

		public override int Read(byte[] target, int offset, int count) {
			int total = 0;
			// Keeps filling until count bytes are copied or the compressed stream ends, so a short
			// result means end of data.
			while (total < count) {
				if (Remaining() == 0) {
					Fill();
				}
				if (Remaining() == 0) {
					break;
				}
				int length = Math.Min(count - total, Remaining());
				Array.Copy(buffer, position, target, offset + total, length);
				total += length;
				position += length;
			}
			return total;
		}

		public override async Task<int> ReadAsync(byte[] target, int offset, int count, System.Threading.CancellationToken cancellationToken) {
			int total;
			for (total = 0; total < count; ) {
				if (Remaining() == 0) {
					await FillAsync();
				}
				if (Remaining() == 0) {
					break;
				}
				int length = Math.Min(count - total, Remaining());
				Array.Copy(buffer, position, target, offset + total, length);
				total += length;
				position += length;
			}
			return total;
		}

		public override int Available() {
			int total = Remaining() + source.Available();
			// Clamped so that a negative figure from source never yields a result below zero.
			return total > 0 ? total : 0;
		}

		public override void Dispose() {
			source.Dispose();
			source = null;
		}

		private void Fill() {
			if (finished) {
				return;
			}
			// GZipStream may hold input without emitting anything, so one 4096-byte block can
			// leave Remaining at 0; the loop reads more until output appears or the source ends.
			while (Remaining() == 0) {
				byte[] chunk = new byte[4096];
				int length = source.Read(chunk, 0, chunk.Length);
				if (length > 0) {
					gzip.Write(chunk, 0, length);
					if (collector.P() > 0) {
						// buffer, position and bufferLength are replaced together so Remaining()
						// reflects the new block.
						buffer = collector.o();
						position = 0;
						bufferLength = buffer.Length;
						collector.B();
					}
				} else {
					// Closing the GZipStream flushes the rest of the compressed data and the gzip
					// trailer into collector; for a small input this may be the only output.
					gzip.Close();
					buffer = collector.o();
					position = 0;
					bufferLength = buffer.Length;
					collector.B();
					// Later Fill calls return at once, so reads report end of data once buffer is
					// drained.
					finished = true;
					return;
				}
			}
		}

		private async Task FillAsync() {
			if (finished) {
				return;
			}
			while (Remaining() == 0) {
				byte[] chunk = new byte[4096];
				// Same loop as Fill, but it awaits both the source and the compressor.
				int length = await source.a(chunk, 0, chunk.Length);
				if (length > 0) {
					await gzip.WriteAsync(chunk, 0, length);
					if (collector.P() > 0) {
						buffer = collector.o();
						position = 0;
						bufferLength = buffer.Length;
						collector.B();
					}
				} else {
					gzip.Close();
					buffer = collector.o();
					position = 0;
					bufferLength = buffer.Length;
					collector.B();
					finished = true;
					return;
				}
			}
		}

		private int Remaining() {
			return bufferLength - position;
		}
	}
}
