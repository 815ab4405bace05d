/*
 * Keeps the send and receive state of one stream on a connection. Writers call WriteData to queue
 * bytes within the flow-control and buffer limits. The sender calls BuildStreamFrame to cut STREAM
 * frames, each kept in unackedFrames until OnAcknowledged drops it or OnLost moves it to
 * retransmitFrames for the next build. Incoming STREAM frames pass through ReceiveStreamFrame into
 * a reassembler that returns in-order data. Stop, reset and abort calls set flags that
 * CheckWritable, BuildStreamFrame and GetPendingControlFrames consult.
 */
using System;
using System.Collections;

namespace BlobStorage
{
	// This class tracks all data about QUIC STREAMS.
	internal sealed class QuicStream : ConfigBase
	{
		// Constructor
		public QuicStream(QuicConnection2 q, long streamID)
		{
			streamId = 0L;
			streamType = 0;
			resetSent = false;
			bytesWritten = 0;
			hasWritten = false;
			writeBlocked = false;

			sendBuffer = new ByteChunkBuffer();

			retransmitFrames = new ObjectList2();

			unackedFrames = new Hashtable();

			bufferedBytes = 0;

			sendOffset = 0L;

			stopSending = false;

			finishRequested = false;

			reassembler = new SegmentedBuffer(); //Stream Reassembler;
			resetReceived = false;
			finReceived = false;
			errorCode = 0L;

			flowController = null;

			connection = null;

			// The low two bits of the id give the stream type. For example, id 6 gives 6 & 3 = 2.
			// The write checks treat types 2 and 3 as one-way.
			streamType = (int)(streamID & 0x3L);
			streamId = streamID;
			connection = q;
			
			TransportParameters2 tP = q.GetTlsSession().GetTransportParameters();
			long mFlowControlData = tP.InitialMaxStreamDataUni;
			// Types 0 and 1 take a bidirectional limit: the remote one when the type is 0 on a
			// client or 1 on a server, otherwise the local one. Types 2 and 3 keep the
			// unidirectional limit.
			if (streamType == 0 || streamType == 1) mFlowControlData = ((streamType == 0 && q.IsClient()) || (streamType == 1 && !q.IsClient())) ? tP.InitialMaxStreamDataBidiRemote : tP.InitialMaxStreamDataBidiLocal;
			flowController = new StreamFlowController(q, streamId, q.GetInitialWindowSize(), q.x(), mFlowControlData);
		}

		// Constructor for a stream without a connection.
		public QuicStream()
		{
			streamId = 0L;
			streamType = 0;
			resetSent = false;
			bytesWritten = 0;
			hasWritten = false;
			writeBlocked = false;

			sendBuffer = new ByteChunkBuffer();

			retransmitFrames = new ObjectList2();

			unackedFrames = new Hashtable();

			bufferedBytes = 0;

			sendOffset = 0L;

			stopSending = false;

			finishRequested = false;

			reassembler = new SegmentedBuffer();
			resetReceived = false;
			finReceived = false;
			errorCode = 0L;

			// This constructor leaves flowController and connection null, so methods that read
			// them need a stream built with the other constructor.
			flowController = null;

			connection = null;
		}

		// Adds data to the stream's send buffer.
		public int WriteData(byte[] iBuf, int idx, int len, bool F)
		{
			// 1) check stream-type and if this stream is closed
			CheckWritable();

			// 2) write at most flow control value into buffer
			bytesWritten = (int)System.Math.Min(len, GetSendableBytes());
			// Only the part that fits within GetSendableBytes is queued. For example, writing 5000
			// bytes with 2000 sendable queues 2000 bytes and then throws.
			if (bytesWritten > 0)
			{
				sendBuffer.Write(iBuf, idx, bytesWritten);
			}
			// Counts bytes queued but not yet acknowledged. OnAcknowledged lowers it and
			// OnStopSending clears it.
			bufferedBytes += bytesWritten;

			// 3) Tell caller if it's flow-control-blocked
			if (bytesWritten < len)
			{
				// A partial write keeps the bytes that fit, then throws code 135. The count stays
				// readable through GetBytesWritten. writeBlocked is set only when the connection's
				// J() returns 0. When set, the next acknowledgment calls OnStreamOpened.
				writeBlocked = (((ITimeoutSettings)connection).J() == 0);
				throw new MailProtocolException(135, "Operation would block.");
			}

			// 4) return successfully
			hasWritten = true;
			// The finish request is recorded only on a write that fully succeeds. BuildStreamFrame
			// uses it to set FIN on the frame that ends the data.
			finishRequested = F;
			return bytesWritten;
		}

		// Adds data received from a STREAM frame to the Reassambler. Returns all the in-order data it has.
		public byte[] ReceiveStreamFrame(StreamFrame qF)
		{
			hasWritten = true;
			// Once any frame carries FIN, the flag stays set.
			finReceived = finReceived || qF.IsFinished();
			long off = qF.HasOffset() ? qF.Offset : 0L;
			// Insert results -1 and 1 are logged as duplicated and out of order. Result 0 is not
			// logged.
			int check = reassembler.Insert(off, qF.Data);
			switch (check)
			{
				case -1:
					connection.LogDebug("Duplicated Stream Frame received: stream id: " + qF.StreamId.ToString() + ", offset: " + off.ToString() + ", expected offset: " + reassembler.GetOffset().ToString());
					break;
				case 0:
					break;
				case 1:
					connection.LogDebug("Out of order Stream Frame received: stream id: " + qF.StreamId.ToString() + ", offset: " + off.ToString() + ", expected offset: " + reassembler.GetOffset().ToString());
					break;
			}
			// The reassembler's result is returned after every insert, duplicates included.
			return reassembler.GetResult();
		}

		public void OnStopSending(StopSendingFrame qSStopSendingF)
		{
			// The peer asked to stop, so queued data, pending retransmissions and unacknowledged
			// frames are all dropped. From here on, CheckWritable rejects writes.
			sendBuffer = new ByteChunkBuffer();
			retransmitFrames.Clear();
			unackedFrames.Clear();
			bufferedBytes = 0;
			stopSending = true;
		}

		public void OnResetStream(ResetStreamFrame qRSF)
		{
			reassembler.Reset();
			resetReceived = true;
		}

		public void AbortWrite(long err)
		{
			// Marks both directions as done and records the code. From now on BuildStreamFrame
			// returns null, and GetPendingControlFrames sends a reset when the code is nonzero.
			resetReceived = true;
			stopSending = true;
			resetSent = true;
			errorCode = err;
		}

		// Generate a STREAM frame for this stream.
		public StreamFrame BuildStreamFrame(int maxSize)
		{
			// Returns no frame once a reset was sent, or when nothing is queued or waiting for
			// retransmission.
			if (IsResetSent() || !HasDataToSend()) return null;

			if (maxSize > flowController.GetSendAllowance()) maxSize = (int)flowController.GetSendAllowance();

			//1) check for a retransmit
			StreamFrame q = null;

			if (retransmitFrames.Count > 0)
			{
				// The first lost frame that fits is resent whole, with its original offset. Lost
				// frames larger than maxSize keep waiting.
				for (int j = 0; j < retransmitFrames.Count; j++)
				{
					StreamFrame qF = (StreamFrame)retransmitFrames[j];
					if (maxSize >= qF.Data.Length)
					{
						retransmitFrames.RemoveAt(j);
						q = qF;
						break;
					}
				}
			}

			// 2) create a new stream-frame
			if (q == null && sendBuffer.hR() > 0)
			{
				// New data starts at sendOffset, which then advances by the bytes taken. For
				// example, offset 1000 with 300 bytes read gives a frame at 1000 and a next offset
				// of 1300.
				byte[] dBuf = sendBuffer.Read(maxSize);

				q = new StreamFrame(streamId, sendOffset, dBuf.Length, dBuf, false);

				sendOffset += dBuf.Length;
			}

			// 3) save unacked stream frame
			if (q != null)
			{
				// Both resent and new frames count against the flow controller and are stored in
				// unackedFrames keyed by offset.
				flowController.AddBytesSent(q.Data.Length);
				PlatformUtil.SetDictionaryValue(unackedFrames, q.Offset, q);
			}

			// C) Finally, set the FIN flag in the frame if we have all of the data.
			if (q != null && finishRequested && sendBuffer.hR() == 0 && q.Offset + q.Data.Length == sendOffset)
				q.SetFinished(true);

			// FIN was set above only if a finish was requested, the send buffer is empty and this
			// frame ends at sendOffset.
			return q;
		}

		public bool HasDataToSend()
		{
			return ((sendBuffer.hR() > 0) || (retransmitFrames.Count > 0));
		}

		public int GetBufferedBytes()
		{
			// Counts data still waiting to go out: the send buffer plus every queued
			// retransmission. Frames sent but not yet acknowledged are not included.
			int i = sendBuffer.hR();

			if (retransmitFrames.Count > 0)
			{
				for (int j = 0; j < retransmitFrames.Count; j++)
				{
					StreamFrame qF = (StreamFrame)retransmitFrames[j];
					i += qF.Data.Length;
				}
			}

			return i;
		}

		// Returns frames for closing the stream.
		public ObjectList2 GetPendingControlFrames()
		{
			ObjectList2 q = new ObjectList2();
			// Once a finish was requested, no closing frame is made here. Otherwise the sending
			// side ends with an empty FIN frame at sendOffset when errorCode is 0, or with a reset
			// carrying the code.
			if (CanCloseSendSide())
			{
				if (errorCode == 0L)
				{
					q.Add(new StreamFrame(streamId, sendOffset, 0, ProviderBase.EmptyBytes, true));
				}
				else
				{
					q.Add(new ResetStreamFrame(streamId, errorCode, sendOffset));
				}
			}
			if (HasReceiveSide())
			{
				// Any stream that can receive also asks the peer to stop sending, with the same
				// error code.
				q.Add(new StopSendingFrame(streamId, errorCode));
			}
			return q;
		}

		public void OnAcknowledged(StreamFrame qF)
		{
			// Frames are found by offset, the key BuildStreamFrame used when storing them.
			unackedFrames.Remove(qF.Offset);
			bufferedBytes -= qF.Data.Length;
			if (writeBlocked)
			{
				writeBlocked = false;
				// An acknowledgment frees buffer space, so a writer blocked earlier is told
				// through OnStreamOpened, and the flag is cleared.
				connection.OnStreamOpened(streamId);
			}
		}

		public void OnLost(StreamFrame qF)
		{
			unackedFrames.Remove(qF.Offset);
			retransmitFrames.Add(qF);

			// The lost bytes are given back to the flow controller, since the frame is counted
			// again when it is rebuilt.
			flowController.AddBytesSent(-1 * qF.Data.Length);
		}

		public StreamFlowController GetFlowController()
		{
			return flowController;
		}

		private bool CanCloseSendSide()
		{
			// Types 0 and 1 send both ways. Type 2 sends only from a client and type 3 only from a
			// server.
			if (finishRequested) return false;
			if (streamType == 0 || streamType == 1)
				return true;
			else if (streamType == 2)
				return connection.IsClient();
			else if (streamType == 3)
				return !connection.IsClient();
			else
				return false;
		}
		private bool HasReceiveSide()
		{
			if (streamType == 0 || streamType == 1)
				return true;
			else if (streamType == 2)
				return !connection.IsClient();
			else if (streamType == 3)
				return connection.IsClient();
			else
				return false;
		}

		private void CheckWritable()
		{
			// Writes after a sent reset or a stop request fail with code 1003, as do writes
			// against the stream's direction.
			if (resetSent)
				throw new MailProtocolException(1003, "Cannot write to a closed stream");
			if (stopSending)
				throw new MailProtocolException(1003, "Cannot write to a stop sending stream");
			switch (streamType)
			{
				case 0:
					break;
				case 1:
					break;
				case 2:
					if (!connection.IsClient())
						throw new MailProtocolException(1003, "Server cannot write to a Client-Initiated Unidirectional Stream");
					break;
				case 3:
					if (connection.IsClient())
						throw new MailProtocolException(1003, "Client cannot write to a Server-Initiated Unidirectional Stream");
					break;
			}
		}

		public long GetSendableBytes()
		{
			// For example, 5000 stream allowance, 3000 connection window, 1000 still queued and
			// nothing unacknowledged give min(5000, 3000) - 1000 = 2000.
			long streamSpace = flowController.GetSendAllowance();

			int usedSpace = GetBufferedBytes();
			// Queued but unacknowledged data is capped at 1048576 bytes per stream.
			int bufferSpace = 1048576 - bufferedBytes;
			long connSpace = connection.GetAvailableSendWindow();

			long retVal = System.Math.Min(streamSpace, connSpace);
			retVal -= usedSpace;
			retVal = System.Math.Min(retVal, bufferSpace);

			// The result is never negative.
			return System.Math.Max(retVal, 0L);
		}

		public long GetStreamId()
		{
			return streamId;
		}

		public int GetStreamType()
		{
			return streamType;
		}

		public int GetBytesWritten()
		{
			return bytesWritten;
		}

		public bool IsResetSent()
		{
			return resetSent;
		}

		public bool HasSendCredit()
		{
			// No credit while the connection has sending turned off, whatever the windows allow.
			if (!connection.IsSendEnabled()) return false;
			return GetSendableBytes() > 0L;
		}

		public bool HasWritten2()
		{
			return hasWritten;
		}
		public bool HasUnackedData()
		{
			return bufferedBytes > 0;
		}
		public bool IsFinReceived()
		{
			return finReceived;
		}

		private long streamId = 0L;
		private int streamType = 0;
		private bool resetSent = false;
		private int bytesWritten = 0;
		private bool hasWritten = false;
		private bool writeBlocked = false;
		private ByteChunkBuffer sendBuffer = null;
		private ObjectList2 retransmitFrames = null;
		private Hashtable unackedFrames = null;
		private int bufferedBytes = 0;
		private long sendOffset = 0L;
		private bool stopSending = false;
		private bool finishRequested = false;
		private SegmentedBuffer reassembler = null;
		private bool resetReceived = false;
		private bool finReceived = false;
		private long errorCode = 0L;
		private StreamFlowController flowController = null;
		private QuicConnection2 connection = null;
	}
}
