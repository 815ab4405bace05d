using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Base of the async socket connection of ProxyConnection (TcpClientConnection): the receive buffer the socket
	/// fills, the delivery of its data to the owner (whole, by end-of-line or by fixed-size records), the TLS
	/// transform the data passes through, the send side's state and the close handshake.
	/// </summary>
	internal abstract class BufferedSocketChannel : Defaults, IUploadSession
	{
		// the connection that owns this channel and receives its data and events
		protected internal ProxyConnection owner;

		// the connected socket (null when closed), and one given to use by the next connect
		protected internal Socket socket;
		protected internal Socket replacementSocket;

		// received data not yet delivered: receiveBuffer[readPosition..writePosition); scanPosition is where
		// the end-of-line search goes on from
		protected internal byte[] receiveBuffer = new byte[65536];
		protected internal byte[] overflowBuffer = new byte[65536];
		protected internal byte[] callerBuffer;
		protected internal int readPosition;
		protected internal int scanPosition;
		protected internal int writePosition;

		// 0 closed, 1 connected, 2 closing
		protected internal int closeState;

		// whether to go on reading from the socket, whether the socket can be written to
		protected internal bool dataReceived;
		protected internal bool canWrite;
		protected internal bool suppressErrors;
		protected internal bool autoFlush;
		protected internal bool isBlocking = true;
		protected internal bool isHalted;
		protected internal bool pendingHalt;
		protected internal bool isBusy;
		protected internal bool sendLockTaken;

		protected internal MailException lastError;
		protected internal TaskCompletionSource<int> disposeSignal;
		protected internal SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
		protected internal IAsyncStreamReader activeTransform;
		protected internal Thread workerThread;

		// what the last send wrote, and the bandwidth window
		protected internal int bytesWritten;
		protected internal long rateStamp;
		protected internal long bytesInWindow;
		private long maxTransferRate;

		// delivery: end-of-line bytes, fixed record length, single-line mode, reading while a response is due
		private byte[] eol = new byte[0];
		private int recordLength;
		private bool singleLine;
		private bool responsePending;

		// options: share the local port, reconnect on failure, ignore reset errors, use the thread pool,
		// shut TLS down gracefully, flush on delivery, use a reserved local port
		private bool shareLocalPort;
		private bool reconnectOnFail;
		private bool autoRead;
		private bool flagged;
		private bool preserveState = true;
		private bool needsFlush;
		private bool closeRequested;

		private readonly object waiter = new object();

		// counts the data that came in (FlushAsync goes on while it changes)
		private int arrivals;

		// counts the closes: what a connection received is not delivered once it is closed
		private int closes;

		protected BufferedSocketChannel(ProxyConnection owner, Socket socket, object syncRoot) : base(syncRoot)
		{
			this.owner = owner;
			this.replacementSocket = socket;
		}

		protected abstract Task OnOpenAsync();

		protected abstract Task OnDetachAsync();

		public abstract Task OnReadyAsync();

		public abstract Task WriteBytesAsync(byte[] buffer, int offset, int length, int timeout, bool block);

		// whether the socket is open
		public bool IsClosed()
		{
			return socket != null && closeState == 1;
		}

		public bool IsSuspended()
		{
			return shareLocalPort;
		}

		public void SetSuspended(bool value)
		{
			shareLocalPort = value;
		}

		public bool IsCloseRequested()
		{
			return closeRequested;
		}

		public bool IsReconnectOnFail()
		{
			return reconnectOnFail;
		}

		public void SetReconnectOnFail(bool value)
		{
			reconnectOnFail = value;
		}

		public bool IsAutoRead()
		{
			return autoRead;
		}

		public void SetAutoRead(bool value)
		{
			autoRead = value;
		}

		public bool IsFlagged()
		{
			return flagged;
		}

		public void SetFlagged(bool value)
		{
			flagged = value;
		}

		public bool IsPreserveState()
		{
			return preserveState;
		}

		public void SetPreserveState(bool value)
		{
			preserveState = value;
		}

		public void SetNeedsFlush(bool value)
		{
			needsFlush = value;
			if (value && socket != null)
			{
				TaskHelper.a(FlushAsync());
			}
		}

		public long GetMaxTransferRate()
		{
			return maxTransferRate;
		}

		public void SetMaxTransferRate(long value)
		{
			maxTransferRate = value;
		}

		public void ReplaceSocket(Socket value)
		{
			if (socket != null)
			{
				throw new MailException(211, "Action impossible in control's present state.");
			}
			replacementSocket = value;
		}

		// the socket in use (the owner compares it to see whether a connect has ended)
		public object GetSocket()
		{
			return socket;
		}

		// end-of-line bytes data is delivered by (empty: as it comes)
		public byte[] GetEol()
		{
			return eol;
		}

		public void SetEol(byte[] value)
		{
			eol = value ?? new byte[0];
			scanPosition = readPosition;
		}

		// fixed record length data is delivered by (0: none)
		public void SetRecordLength(int value)
		{
			recordLength = value;
		}

		// single-line mode: deliver one line at a time and wait to be asked for the next
		public bool IsSingleLine()
		{
			return singleLine;
		}

		public void SetSingleLine(bool value)
		{
			singleLine = value;
		}

		// a response is due: keep reading while the owner waits for it
		public void SetResponsePending(bool value)
		{
			responsePending = value;
		}

		// start or stop reading from the socket
		public async Task SetReceivingAsync(bool value)
		{
			isHalted = !value;
			if (!value || socket == null)
			{
				return;
			}
			await FlushAsync();
			if (pendingHalt)
			{
				// the peer closed while data waited to be read: close once it is all delivered
				if (!HasUnreadData())
				{
					pendingHalt = false;
					await RunSessionAsync(false, false);
				}
				return;
			}
			await OnReadyAsync();
		}

		// connect (connect true) or close the socket; wait: the owner waits for the outcome itself
		public async Task RunSessionAsync(bool connect, bool wait)
		{
			if (connect)
			{
				lastError = null;
				try
				{
					await OnOpenAsync();
				}
				finally
				{
					// the connect going on in the background finishes once the open has returned
					if (sendLockTaken)
					{
						sendLockTaken = false;
						sendLock.Release();
					}
				}
				return;
			}
			if (socket == null && closeState == 0)
			{
				return;
			}
			lock (waiter)
			{
				closes++;
				closeState = 2;
			}
			if (activeTransform != null && preserveState)
			{
				try
				{
					await activeTransform.ShutdownAsync();
				}
				catch (Exception)
				{
				}
			}
			activeTransform = null;
			await OnDetachAsync();
			await NotifyDisconnectAsync(lastError);
		}

		// send all of the data
		public async Task SendAllAsync(byte[] buffer, int offset, int length)
		{
			await SendAllAsync(buffer, offset, length, 0);
		}

		public async Task SendAllAsync(byte[] buffer, int offset, int length, int timeout)
		{
			if (activeTransform != null)
			{
				await activeTransform.EncryptAndSendAsync(buffer, offset, length, 0);
			}
			else
			{
				await WriteBytesAsync(buffer, offset, length, timeout, true);
			}
		}

		// put a TLS session on the connection and run its handshake
		public async Task AttachTransformAsync(IAsyncStreamReader session)
		{
			activeTransform = session;
			await session.OpenAsync(this);
		}

		public async Task ReleaseTransformAsync()
		{
			IAsyncStreamReader transform = activeTransform;
			activeTransform = null;
			if (transform != null)
			{
				await transform.ShutdownAsync();
			}
		}

		public async Task CloseTransformAsync()
		{
			activeTransform = null;
			await OnDetachAsync();
		}

		// read what the socket has into the connection's buffers
		public void ReadAvailable()
		{
			TaskHelper.a(OnReadyAsync());
		}

		protected int GetFreeSpace()
		{
			lock (waiter)
			{
				// no delivery may start while the data moves
				if (readPosition > 0 && !isBusy)
				{
					Array.Copy(receiveBuffer, readPosition, receiveBuffer, 0, writePosition - readPosition);
					writePosition -= readPosition;
					scanPosition = Math.Max(0, scanPosition - readPosition);
					readPosition = 0;
				}
			}
			if (writePosition == receiveBuffer.Length && eol.Length > 0)
			{
				// a line longer than the buffer: grow it
				byte[] larger = new byte[receiveBuffer.Length * 2];
				Array.Copy(receiveBuffer, larger, writePosition);
				receiveBuffer = larger;
			}
			return receiveBuffer.Length - writePosition;
		}

		protected int WrapIndex(int index, int count)
		{
			return index + count;
		}

		protected bool HasUnreadData()
		{
			return writePosition > readPosition;
		}

		// whether a whole line (or record, or any data without either) waits to be delivered
		protected bool HasWholeLine()
		{
			if (eol.Length > 0)
			{
				int maxLine = owner.GetMaxLineLength();
				return IndexOf(receiveBuffer, readPosition, writePosition, eol) >= 0 || (maxLine > 0 && writePosition - readPosition >= maxLine);
			}
			return writePosition - readPosition >= Math.Max(recordLength, 1);
		}

		// the socket has delivered data (or ended)
		protected void OnSocketCompleted(object sender, SocketAsyncEventArgs args)
		{
			TaskHelper.a(ReceiveCompletedAsync(args));
		}

		private async Task ReceiveCompletedAsync(SocketAsyncEventArgs args)
		{
			int seen;
			lock (waiter)
			{
				// a receive of a socket that is closed, or closing, is not the connection's any more
				if (args.UserToken != socket || closeState == 2)
				{
					return;
				}
				seen = closes;
			}
			int count = args.BytesTransferred;
			if (args.SocketError != SocketError.Success || count == 0)
			{
				if (args.SocketError != SocketError.Success && !(autoRead && args.SocketError == SocketError.ConnectionReset))
				{
					lastError = new MailException((int)args.SocketError, "Connection error: " + args.SocketError.ToString());
				}
				await FlushAsync();
				bool deferred;
				while (true)
				{
					lock (waiter)
					{
						// the data that came before the end is delivered first: its delivery may still run, or the
						// owner has just asked for its next line and its delivery is about to start
						if (!isBusy && (isHalted || !HasWholeLine()))
						{
							deferred = pendingHalt = isHalted && HasUnreadData();
							break;
						}
					}
					await Task.Delay(1);
				}
				if (deferred || seen != closes)
				{
					return;
				}
				try
				{
					await RunSessionAsync(false, false);
				}
				catch (Exception)
				{
				}
				return;
			}
			owner.RecordData(0, args.Buffer, args.Offset, count);
			owner.RefreshTimer(count);
			if (args.Buffer == receiveBuffer && activeTransform == null)
			{
				lock (waiter)
				{
					if (seen != closes)
					{
						return;
					}
					writePosition = WrapIndex(writePosition, count);
					Interlocked.Increment(ref arrivals);
				}
			}
			else if (activeTransform != null)
			{
				// TLS records: the session takes them and hands the plaintext back (WriteAndFlushAsync)
				await activeTransform.SendPlainAsync(args.Buffer, args.Offset, count);
			}
			if (seen != closes)
			{
				return;
			}
			if (socket != null)
			{
				// the next receive is posted before the data is delivered: the owner may wait, while it takes
				// the data, for more (a TLS handshake begun once a proxy's CONNECT reply is read)
				dataReceived = true;
				await OnReadyAsync();
			}
			await FlushAsync();
		}

		// deliver the buffered data to the owner: by line, by record or as it is
		private bool flushAgain = false;

		public async Task FlushAsync()
		{
			lock (waiter)
			{
				if (isBusy)
				{
					// the delivery running goes on once the call that asked for this one returns
					flushAgain = true;
					return;
				}
				isBusy = true;
			}
			while (true)
			{
				int seen = arrivals;
				lock (waiter) flushAgain = false;
				try
				{
					await DeliverAsync();
				}
				catch (Exception)
				{
					lock (waiter) isBusy = false;
					throw;
				}
				lock (waiter)
				{
					// data that came while the delivery ran is delivered too
					if ((seen == arrivals && !flushAgain) || isHalted)
					{
						isBusy = false;
						break;
					}
				}
			}
			TriggerWaiter();
			if (dataReceived && !isHalted && socket != null)
			{
				// the next receive found no free space while the delivery ran: post it now that the buffer can be compacted
				await OnReadyAsync();
			}
		}

		private async Task DeliverAsync()
		{
			int seen = closes;
			while (!isHalted && writePosition > readPosition && seen == closes)
			{
				byte[] data;
				bool endOfLine = false;
				if (eol.Length > 0)
				{
					int found = IndexOf(receiveBuffer, scanPosition, writePosition, eol);
					int maxLine = owner.GetMaxLineLength();
					if (found < 0)
					{
						if (maxLine <= 0 || writePosition - readPosition < maxLine)
						{
							scanPosition = Math.Max(readPosition, writePosition - eol.Length + 1);
							break;
						}
						// a line longer than MaxLineLength comes in parts
						data = StringUtil.SubArray(receiveBuffer, readPosition, maxLine);
						readPosition += maxLine;
					}
					else
					{
						data = StringUtil.SubArray(receiveBuffer, readPosition, found - readPosition);
						readPosition = found + eol.Length;
						endOfLine = true;
					}
					scanPosition = readPosition;
				}
				else if (recordLength > 0)
				{
					if (writePosition - readPosition < recordLength)
					{
						break;
					}
					data = StringUtil.SubArray(receiveBuffer, readPosition, recordLength);
					readPosition += recordLength;
					scanPosition = readPosition;
				}
				else
				{
					data = StringUtil.SubArray(receiveBuffer, readPosition, writePosition - readPosition);
					// data may come in meanwhile: only what was taken is read
					readPosition += data.Length;
					scanPosition = readPosition;
				}
				await owner.ReceiveDataAsync(data, endOfLine);
				if (singleLine && endOfLine)
				{
					isHalted = true;
				}
			}
		}

		private static int IndexOf(byte[] buffer, int start, int end, byte[] pattern)
		{
			for (int i = Math.Max(start, 0); i <= end - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && buffer[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}

		// wait until a pending delivery or close has moved on
		protected async Task FlushPendingAsync(int milliseconds)
		{
			await ThreadUtil.WaitOrDelay(waiter, milliseconds);
		}

		protected void TriggerWaiter()
		{
			ThreadUtil.PulseAll(waiter);
			ThreadUtil.PulseAll(owner.t);
		}

		protected void ReportError(MailException error)
		{
			if (!suppressErrors && lastError == null)
			{
				lastError = error;
			}
		}

		protected async Task ReportErrorAsync(MailException error)
		{
			// the owner makes the error pending itself once it has read its state: set before, the connect
			// waiting on it could end (and reset that state) first, and the Connected event would be lost
			await owner.ConnectionEndedAsync(error);
		}

		// the connection is up: tell the owner
		protected async Task InitializeAsync()
		{
			await owner.ConnectionOpenedAsync();
		}

		protected async Task NotifyDisconnectAsync(MailException error)
		{
			if (closeState == 0 && socket == null && error == null && !HasUnreadData())
			{
				closeState = 0;
			}
			readPosition = scanPosition = writePosition = 0;
			closeState = 0;
			await owner.ConnectionEndedAsync(error);
			TriggerWaiter();
		}

		protected void NotifyOwnerIdle()
		{
			TriggerWaiter();
		}

		protected void NotifyOwnerAsync()
		{
			TaskHelper.a(owner.ReadyToSendAsync());
		}

		// data sent: the owner counts it for its transfer events
		protected async Task SendToOwnerAsync(int count, byte[] data)
		{
			await owner.ReportChunkAsync(count, data);
		}

		// keep the send rate under MaxTransferRate (bytes per second)
		protected async Task MonitorBandwidthAsync()
		{
			if (maxTransferRate <= 0)
			{
				return;
			}
			long elapsed = Clock.a() - rateStamp;
			if (elapsed >= 1000)
			{
				bytesInWindow = 0;
				rateStamp = Clock.a();
				return;
			}
			if (bytesInWindow >= maxTransferRate)
			{
				await Task.Delay((int)(1000 - elapsed));
				bytesInWindow = 0;
				rateStamp = Clock.a();
			}
		}

		// IUploadSession: the TLS session hands up the plaintext it decrypted (all of it is taken), sends its
		// records, reports plaintext it sent out of band, and ends the connection
		public async Task<int> WriteAndFlushAsync(byte[] buffer, int offset, int count)
		{
			if (count > 0)
			{
				if (GetFreeSpace() < count)
				{
					byte[] larger = new byte[writePosition + count];
					Array.Copy(receiveBuffer, larger, writePosition);
					receiveBuffer = larger;
				}
				Array.Copy(buffer, offset, receiveBuffer, writePosition, count);
				writePosition += count;
				Interlocked.Increment(ref arrivals);
			}
			return count;
		}

		public async Task WriteFrameAsync(byte[] buffer, int offset, int count, int frameType, int plainCount)
		{
			await WriteBytesAsync(buffer, offset, count, 1, true);
		}

		public void ForwardBytes(byte[] data)
		{
			if (data != null && data.Length > 0)
			{
				TaskHelper.a(SendToOwnerAsync(data.Length, data));
			}
		}

		public void HandleError(MailException error)
		{
			ReportError(error);
		}

		public async Task FinishAsync()
		{
			await FlushAsync();
		}

		public void Shutdown(bool graceful)
		{
			preserveState = graceful;
			TaskHelper.a(RunSessionAsync(false, false));
		}

		public async Task WaitOwnerQueueAsync()
		{
			while (isBusy)
			{
				await FlushPendingAsync(10);
			}
		}

		// TcpNoDelay, applied to the socket when it is open
		private bool noDelay;

		public bool GetTcpNoDelay()
		{
			return noDelay;
		}

		public void SetTcpNoDelay(bool value)
		{
			noDelay = value;
			if (socket != null)
			{
				socket.NoDelay = value;
			}
		}

		// what the TLS session negotiated (SSLNegotiated* settings); null without TLS
		public System.Collections.Hashtable GetProperties()
		{
			return activeTransform == null ? null : activeTransform.GetConnectionInfo();
		}
	}
}
