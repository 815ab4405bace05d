/*
 * Handles gzip and deflate content coding. Initialize picks the format and, based on
 * decompressing, creates either a DeflateDecoder or a StoredDeflateEncoder. Decode then strips a
 * gzip or zlib header, buffering a partial header across calls, and runs the remaining bytes
 * through that coder into output. Output is truncated at the start of each call, so it holds only
 * the latest result. CompressAsync is a separate path that gzips a byte array plus a stream,
 * either lazily or fully in memory.
 */
namespace BlobStorage {
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	internal sealed class ContentEncoder {
		/// <summary>
		/// Drops the coders, any pending headers and the encoding name. It keeps chunk, the
		/// decompressing choice and keepOpen; output is kept and reset for reuse.
		/// </summary>
		public void Reset() {
			deflateEncoder = null;
			deflateDecoder = null;
			gzipHeader = null;
			if (output != null) {
				output.Reset();
			}
			encoding = null;
			lastResult = null;
			zlibHeader = null;
		}

		public bool IsDecompressing() {
			return decompressing;
		}

		public void SetDecompressing(bool value) {
			decompressing = value;
		}

		public string CurrentEncoding() {
			return encoding;
		}

		/// <summary>
		/// Names other than "gzip" and "deflate" leave every field unchanged. SetDecompressing must
		/// come before this call, because it decides which coder is created.
		/// </summary>
		public void Initialize(string name) {
			if (name.Equals("gzip") || name.Equals("deflate")) {
				gzipHeader = name.Equals("gzip") ? new ByteBuffer2() : null;
				zlibHeader = name.Equals("deflate") ? new ByteBuffer2() : null;
				if (chunk == null) {
					chunk = new byte[65536];
				}
				if (output == null) {
					output = new ByteBuffer2(65536);
				} else {
					output.Reset();
				}
				if (decompressing) {
					deflateDecoder = new DeflateDecoder();
				} else {
					deflateEncoder = new StoredDeflateEncoder();
				}
				encoding = name;
			}
		}

		/// <summary>
		/// Returns false while the header is still incomplete; the bytes are kept in the header
		/// buffer and the next call resumes from them. True means output holds this call's result.
		/// </summary>
		public bool Decode(byte[] data, int offset, int count) {
			int read;
			if (gzipHeader != null) {
				gzipHeader.AppendRange(data, offset, offset + count);
				int pos = 0;
				byte[] header = gzipHeader.ToArray();
				if (pos + 3 > header.Length) {
					return false;
				}
				// Checks the gzip magic bytes 31 and 139 and compression method 8 (deflate).
				if (header[pos++] != unchecked((byte)31) || header[pos++] != unchecked((byte)139) || header[pos++] != unchecked((byte)8)) {
					throw new MailException(102, "The GZIP header is invalid.");
				}
				if (pos + 7 > header.Length) {
					return false;
				}
				int flags = header[pos++];
				// The top three flag bits are reserved and must be zero.
				if ((flags & unchecked((int)0xE0)) != 0) {
					throw new MailException(102, "The GZIP header is invalid.");
				}
				// Skips the four-byte modification time, then the extra-flags byte and the OS
				// byte.
				pos += 4;
				pos++;
				pos++;
				if ((flags & 4) != 0) {
					if (pos + 2 > header.Length) {
						return false;
					}
					int value = header[pos++];
					int low = (byte)(value & unchecked((int)0xFF));
					value = header[pos++];
					int high = (byte)(value & unchecked((int)0xFF));
					// The extra field length is little-endian: bytes 0x10, 0x01 give 16 + 256 =
					// 272 bytes to skip.
					int extraLength = low + (high << 8);
					if (pos + extraLength > header.Length) {
						return false;
					}
					for (int i = 0; i < extraLength; i++) {
						pos++;
					}
				}
				// Flag 8 means a zero-terminated file name follows; parsing waits for more data
				// until at least one byte follows its terminator.
				if ((flags & 8) != 0) {
					while (pos < header.Length && header[pos++] != 0) {
					}
					if (!(pos < header.Length)) {
						return false;
					}
				}
				if ((flags & 16) != 0) {
					while (pos < header.Length && header[pos++] != 0) {
					}
					if (!(pos < header.Length)) {
						return false;
					}
				}
				// Flag 2 adds a two-byte header CRC, which is skipped without checking.
				if ((flags & 2) != 0) {
					if (pos + 2 > header.Length) {
						return false;
					}
					pos++;
					pos++;
				}
				// Whatever follows the header is the start of the deflate data. Clearing both
				// header buffers makes later calls go straight to the coder.
				data = StringUtil.SubArray(header, pos, header.Length - pos);
				count = data.Length;
				offset = 0;
				gzipHeader = null;
				zlibHeader = null;
			}
			if (zlibHeader != null) {
				zlibHeader.AppendRange(data, offset, offset + count);
				if (zlibHeader.GetLength() < 2) {
					return false;
				}
				int cmf = zlibHeader.GetByte(0) & unchecked((int)0xFF);
				int flg = zlibHeader.GetByte(1) & unchecked((int)0xFF);
				// 0x78 with one of these FLG values is a standard zlib header and is stripped. Any
				// other start is taken as raw deflate data and passed through whole.
				if (cmf == unchecked((int)0x78) && (flg == unchecked((int)0x01) || flg == unchecked((int)0x5E) || flg == unchecked((int)0x9C) || flg == unchecked((int)0xDA))) {
					data = zlibHeader.GetTail(2);
				} else {
					data = zlibHeader.ToArray();
				}
				count = data.Length;
				offset = 0;
				zlibHeader = null;
			}
			read = 0;
			// Drops the previous call's output so output holds only this call's result.
			output.Truncate();
			if (decompressing) {
				deflateDecoder.Write(data, offset, count);
				// Reads in 64 KB chunks until the coder reports nothing available, so one input
				// can produce several chunks.
				do {
					read = deflateDecoder.Read(chunk, 0, chunk.Length);
					output.AppendRange(chunk, 0, read);
				} while (deflateDecoder.Available() > 0);
			} else {
				deflateEncoder.Write(data, offset, count);
				do {
					read = deflateEncoder.Read(chunk, 0, chunk.Length);
					output.AppendRange(chunk, 0, read);
				} while (deflateEncoder.Available() > 0);
			}
			return true;
		}

		public byte[] TakeOutput() {
			return output.GetBuffer();
		}

		public int OutputAvailable() {
			return output.GetLength();
		}

		public byte[] GetOutput() {
			return output.ToArray();
		}

		public bool KeepOpen() {
			return this.keepOpen;
		}

		public void SetKeepOpen(bool value) {
			this.keepOpen = value;
		}

		public BodyStream LastResult() {
			return lastResult;
		}

		/// <summary>
		/// With streaming set, returns a CompressingReadStream that compresses as it is read.
		/// Otherwise it gzips data and then all of source into memory and returns the whole result
		/// as ByteArrayContent. Either way the result is also kept for LastResult.
		/// </summary>
		public async Task<BodyStream> CompressAsync(byte[] data, BodyStream source, bool streaming) {
			lastResult = null;
			if (streaming) {
				lastResult = new CompressingReadStream(data, source);
				return lastResult;
			}
			ByteCollector collector = new ByteCollector();
			System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream((System.IO.Stream)(BodyStream)collector, System.IO.Compression.CompressionMode.Compress);
			if (data != null && data.Length > 0) {
				await gzip.WriteAsync(data, 0, data.Length);
			}
			if (source != null) {
				int count;
				byte[] buffer = new byte[4096];
				while ((count = await source.a(buffer, 0, buffer.Length)) > 0) {
					await gzip.WriteAsync(buffer, 0, count);
				}
			}
			// Close flushes the gzip trailer before the collected bytes are taken.
			gzip.Close();
			lastResult = new ByteArrayContent(collector.o());
			return lastResult;
		}

		private bool decompressing = true;
		private StoredDeflateEncoder deflateEncoder = null;
		private DeflateDecoder deflateDecoder = null;
		private ByteBuffer2 gzipHeader = null;
		private ByteBuffer2 output = null;
		private byte[] chunk = null;
		private string encoding = null;
		private BodyStream lastResult = null;
		private bool keepOpen = false;
		private ByteBuffer2 zlibHeader = null;
	}
}
