/*
 * Moves handshake bytes in both directions: outgoing data goes through cdl, and any bytes it does
 * not accept are kept in ccc and sent ahead of later data. Incoming bytes are split into messages,
 * each with a 4-byte header whose last 3 bytes give the body length, and passed to
 * ReadHandshakeMessage. An incomplete tail is carried over in cbq or serverRandomBuffer. Alert
 * records are handled as well. When cdl is null, writes report every byte as sent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed partial class ClientHandshake : IAsyncStreamReader
	{
		internal async Task WriteBufferAsync(MessageBuffer input, int count)
		{
			if (this.cdl != null)
			{
				int written = 0;
				int offset = input.GetPosition();
				byte[] array = input.GetRawBuffer();
				if (this.ccc != null)
				{
					written = await this.WriteOutputAsync(this.ccc, 0, this.ccc.Length);
					// Data is still pending, so the new bytes are queued after it without sending,
					// which keeps the output in order.
					if (written < this.ccc.Length)
					{
						MessageBuffer combined = new MessageBuffer(this.ccc.Length - written + count);
						combined.WriteRange(this.ccc, written, this.ccc.Length - written);
						combined.WriteRange(array, offset, count);
						this.ccc = combined.GetRawBuffer();
						return;
					}
				}
				written = await this.WriteOutputAsync(array, offset, count);
				// A partial write keeps the unsent tail, which is flushed on a later call.
				if (written < count)
				{
					this.ccc = StringUtil.SubArray(array, offset + written, count - written);
				}
				else
				{
					this.ccc = null;
				}
				array = null;
			}

		}

		internal async Task<int> WriteOutputAsync(byte[] data, int offset, int count)
		{

			int x;
			if (this.cdl != null)
			{
				x = await this.cdl.WriteAndFlushAsync(data, offset, count);
			}
			else
			{
				x = count;
			}
			return x;

		}

		internal async Task FlushPendingAsync()
		{
			if (!(this.cdl == null || this.ccc == null))
			{
				await this.WriteOutputAsync(this.ccc, 0, this.ccc.Length);
			}

		}

		private async Task DrainRecordsAsync(MessageBuffer buffer, int remaining)
		{
			while (remaining > 0)
			{
				int recordLength = buffer.GetPosition();
				int fragmentLength = buffer.ReadUInt24At(recordLength + 1);
				// The size is the body length plus the 4-byte header. For example, a length of 10
				// gives 14 bytes. If 20 bytes remain, a 14-byte chunk is read and 6 bytes are
				// left. If only 10 remain, the partial message is saved.
				int recordSize = fragmentLength + 4;
				bool flag = recordSize == remaining;
				if (flag)
				{
					await this.ReadHandshakeMessage(buffer);
					this.serverRandomBuffer = null;
					remaining -= recordSize;
				}
				else
				{
					bool flag2 = recordSize < remaining;
					if (flag2)
					{
						MessageBuffer chunk = new MessageBuffer(buffer.ReadBytes(recordSize));
						await this.ReadHandshakeMessage(chunk);
						this.serverRandomBuffer = null;
						remaining -= recordSize;
						chunk = null;
					}
					else
					{
						this.serverRandomBuffer = buffer.CopyFromOffset(recordLength);
						remaining = 0;
					}
				}
			}
		}

		private async Task ProcessHandshakeDataAsync(byte[] data)
		{
			MessageBuffer H = null;

			int num = (this.cbq != null ? this.cbq.Length : 0);
			H = new MessageBuffer(num + data.Length);
			if (num > 0)
			{
				H.WriteBytes(this.cbq);
			}
			H.WriteBytes(data);
			H.ResetPosition();
			// At least 5 bytes are needed before a header is read, so a lone 4-byte header waits
			// for more data.
			while (H.GetRemaining() > 4)
			{
				int recordLength = StringUtil.ReadBigEndianInt(H.CopyRange(H.GetPosition() + 1, 3), 0, 3);
				bool flag = H.GetRemaining() < recordLength + 4;
				if (flag)
				{
					break;
				}
				MessageBuffer chunk = new MessageBuffer(H.ReadBytes(recordLength + 4));
				await this.ReadHandshakeMessage(chunk);
				chunk = null;
			}
			// The unconsumed bytes are prepended on the next call.
			this.cbq = H.ReadBytes(H.GetRemaining());
		}

		internal async Task HandleAlertAsync(MessageBuffer input)
		{
			byte b = input.ReadByte();
			byte b2 = input.ReadByte();
			string alertText = HostNameMatcher.AlertName(b2, this.ccr);
			// The second byte is the alert description and the first is its level.
			bool flag = this.ccr && b2 == 1;
			if (flag)
			{
				this.TJ(input);
			}
			bool flag2 = b2 == 0;
			if (flag2)
			{
				await this.FlushPendingAsync();
				this.Ty("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
				// B runs only when stage 20 has not yet been reached, and its MailException is
				// ignored so the close still completes.
				bool flag3 = this.handshakeStage != 20;
				if (flag3)
				{
					try
					{
						await this.B();
					}
					catch (MailException)
					{
					}
				}
				this.handshakeStage = 20;
			}
			else
			{
				bool flag5 = b == 2;
				// Level 2 raises error 286. Any other level is only logged.
				if (flag5)
				{
					await this.TP(new MailException(286, "Received fatal alert: " + alertText));
				}
				else
				{
					this.Ty("Warning Alert: " + alertText);
				}
			}
		}

	}
}
