/*
 * Queues written bytes and sends them on a background thread using HTTP chunked transfer encoding.
 * Write copies each slice into the queue under syncRoot and starts SendLoop on its first call.
 * SendLoop takes one entry at a time and sends a hex size line, the bytes, then CRLF. Close only
 * sets a flag, and after that the loop sends the terminating zero-length chunk.
 */
namespace BlobStorage {
	using System.Runtime.CompilerServices;
	using System.Threading;

	sealed class AsyncQueueWriter : BodyStream {
		private object syncRoot;
		private ObjectList queue = new ObjectList();
		private long pendingBytes = 0;
		private bool closed = false;
		private ISocketTransport transport = null;
		private bool started = false;

		public AsyncQueueWriter(object syncRoot, ISocketTransport transport) {
			this.syncRoot = syncRoot;
			this.transport = transport;
		}

		public override int ReadByte() {
			return queue.a() <= 0 ? -1 : ((byte[])queue.r(0))[0];
		}

		/// <summary>
		/// Counts bytes that are queued but not yet handed to the transport; Write adds to it and
		/// SendLoop subtracts.
		/// </summary>
		public long PendingBytes() {
			return pendingBytes;
		}

		public override void Write(byte[] buffer, int offset, int count) {
			lock (syncRoot) {
				queue.Add(StringUtil.SubArray(buffer, offset, count));
				pendingBytes += count;
			}
			if (!started) {
				started = true;
				new Thread(new ThreadStart(SendLoop)).Start();
			}
		}

		public override void Close() {
			lock (syncRoot) {
				closed = true;
			}
		}

		private void SendLoop() {
			// Keeps running after Close has set closed until the queue test also fails.
			while (closed == false || queue.a() > 0) {
				lock (syncRoot) {
					if (queue.a() <= 0) {
						ThreadUtil.WaitOrDelay(syncRoot, 20);
						continue;
					}
					byte[] data = (byte[])queue.r(0);
					queue.m(0);
					pendingBytes -= data.Length;
					// Each chunk goes out as its length in hex plus CRLF (300 bytes gives the hex
					// of 300, 12C), then the bytes and a closing CRLF.
					byte[] sizeLine = StringUtil.Pd(ByteSlicer.ToHexString(data.Length) + "\r\n");
					transport.SendAllAsync(sizeLine, 0, sizeLine.Length, 1);
					transport.SendAllAsync(data, 0, data.Length, 2);
					transport.SendAllAsync(Defaults.CrLfBytes, 0, 2, 1);
				}
			}
			lock (syncRoot) {
				// A size of 0 followed by an empty line ends the chunked body.
				byte[] lastLine = StringUtil.Pd(ByteSlicer.ToHexString(0) + "\r\n");
				transport.SendAllAsync(lastLine, 0, lastLine.Length, 1);
				transport.SendAllAsync(Defaults.CrLfBytes, 0, 2, 1);
			}
		}
	}
}
