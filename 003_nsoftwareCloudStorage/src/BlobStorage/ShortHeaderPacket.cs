/*
 * Builds and parses short-header packets protected with the application keys. WriteBody puts the
 * key phase into the flags, writes the flags and destination connection id, and seals the frames.
 * ParseBody removes header protection and tracks key updates from the phase bit. It then decrypts
 * with either the current or the previous server keys.
 */
using System;
using System.Text;

namespace BlobStorage
{
	// A Short Packet.
	internal sealed class ShortHeaderPacket : QuicPacket
	{
		public ShortHeaderPacket()
		{
			HeaderFlags = 64;
		}
		public override int GetPacketTypeCode()
		{
			return 2;
		}
		public void SetDestinationConnectionId(byte[] cID)
		{
			this.DestinationConnectionId = cID;
		}

		public override void WriteBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();

			// The handler's key phase goes into bit 2 of the flags. For example, phase 1 turns 64
			// into 68.
			HeaderFlags |= (rk.GetKeyPhase() << 2);

			q.WriteByteValue(HeaderFlags);
			q.WriteBytes(DestinationConnectionId);

			try
			{
				// A failure while deriving application keys is ignored here, and sealing goes
				// ahead with whatever GetClientAppKeys returns.
				rk.DeriveApplicationKeys();
			}
			catch (Exception e) { }

			WriteSealedPacket(q, ip, rk.GetClientAppKeys());
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}
		public override void ParseBody(VarIntBuffer q, TlsHandler rk)
		{
			int ip = ((PacketBuffer)q).GetPosition();

			this.HeaderFlags = q.ReadByte() & 0xFF;
			// Always reads exactly eight bytes as the destination connection id, since no length
			// for it is read.
			this.DestinationConnectionId = q.ReadBytes(8);

			try
			{
				rk.DeriveApplicationKeys();
			}
			catch (Exception e)
			{
				throw new MailProtocolException("Failed to compute app keys: " + MailProtocolException.DescribeError(e));
			}

			PacketKeys qK = rk.GetServerAppKeys();
			// Taken before the packet number is read, so it covers packet number, ciphertext and
			// tag. DecryptPayload subtracts the number length and the 16-byte tag from it.
			int payloadLength = q.GetRemaining();
			try
			{
				ReadPacketNumberAndPayload(q, ip, qK);
				// During a key update, packets numbered below the one that started the update are
				// opened with the previous keys. Once the deadline passes, updating ends.
				if (rk.IsKeyUpdating())
				{
					long now = Clock2.J();
					if (now >= rk.GetKeyUpdateDeadline())
					{
						rk.EndKeyUpdating();
					}
					else
					{
						qK = PacketNumber < rk.GetKeyUpdatePacketNumber() ? rk.GetPreviousKeys() : qK;
					}
				}
				else
				{
					// A phase bit that differs from the current phase starts a key update. The
					// keys are rotated, this packet number and the new phase are recorded, and the
					// new server keys are used.
					if (((HeaderFlags & 4) >> 2) != rk.GetKeyPhase())
					{
						rk.RotateKeys();
						rk.StartKeyUpdating(this.PacketNumber, (HeaderFlags & 4) >> 2);
						qK = rk.GetServerAppKeys();
					}
				}

				DecryptPayload(q, ip, payloadLength, qK);
			}
			catch (Exception e)
			{
				throw new MailProtocolException(e);
			}
			PayloadLength = ((PacketBuffer)q).GetPosition() - ip;
		}

		public override string ToString()
		{
			StringBuilder sS = new StringBuilder();
			sS.Append("[APP        ] ");

			sS.Append("PkNum(" + PacketNumber.ToString() + ") ");
			sS.Append("KeyPhaseBit(" + ((HeaderFlags & 4) >> 2).ToString() + ")");

			AppendFrameDescriptions(sS);
			return sS.ToString();
		}

		protected internal byte[] DestinationConnectionId = ProviderBase.EmptyBytes;
	}
}
