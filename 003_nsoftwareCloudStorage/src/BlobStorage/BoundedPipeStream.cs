/*
 * Passes bytes from a writer to a reader through a list of copied chunks, with bufferedBytes
 * counting what Write has added and Read has not yet taken. Every step runs under the shared
 * syncRoot. The first Read starts PumpLoop on a new thread, and Close sets the flag that ends that
 * loop.
 */
namespace BlobStorage {
	using System.Runtime.CompilerServices;
	using System.Threading;

	sealed class BoundedPipeStream : BodyStream {
		private ObjectList chunks = new ObjectList();
		private long bufferedBytes = 0;
		private object syncRoot = null;
		private bool closed = false;
		private ISocketTransport transport = null;
		private bool pumpStarted = false;

		public BoundedPipeStream(object syncRoot, ISocketTransport transport) {
			this.syncRoot = syncRoot;
			this.transport = transport;
		}

		public override void WriteByte(int value) {
			Write(new byte[]{(byte)(value & 255)}, 0, 1);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			lock (syncRoot) {
				chunks.Add(StringUtil.SubArray(buffer, offset, count));
				bufferedBytes += count;
				// Only Read lowers bufferedBytes, so a writer that pushes the total past 8388608
				// bytes stays in this loop until a reader drains it.
				while (bufferedBytes > 8388608) {
					ThreadUtil.WaitOrDelay(syncRoot, 20);
				}
			}
		}

		public override int Read(byte[] buffer, int offset, int count) {
			int read = 0;
			if (pumpStarted == false) {
				pumpStarted = true;
				new Thread(new ThreadStart(PumpLoop)).Start();
			}
			lock (syncRoot) {
				while (read < count && (closed == false || chunks.a() > 0)) {
					if (chunks.a() > 0) {
						byte[] data = (byte[])chunks.r(0);
						int length = count - read;
						// A chunk larger than the space left fills the rest of buffer, and its
						// unread tail, from index length onward, goes back to the list at position
						// 0.
						if (data.Length <= length) {
							chunks.m(0);
							Clock.Ot(data, 0, buffer, offset, data.Length);
							read += data.Length;
							offset += data.Length;
						} else {
							Clock.Ot(data, 0, buffer, offset, length);
							read += length;
							offset += length;
							chunks.L(StringUtil.SubArray(data, length, data.Length - length), 0);
						}
					} else {
						ThreadUtil.WaitOrDelay(syncRoot, 20);
						transport.ReadAvailable();
					}
				}
				bufferedBytes -= read;
			}
			return read;
		}

		public override void Close() {
			lock (syncRoot) {
				closed = true;
			}
		}

		private void PumpLoop() {
			while (closed == false) {
				lock (syncRoot) {
					// The transport is asked for data only while below the same 8388608-byte limit
					// that Write enforces.
					if (bufferedBytes < 8388608) {
						transport.ReadAvailable();
					}
					ThreadUtil.WaitOrDelay(syncRoot, 20);
				}
			}
		}
	}
}
