using System;
using System.Text;

namespace BlobStorage
{
	// The generic format of any Quic packet.
	internal class QuicPacket
	{
		// Returns a byte corresponding to the header of the packet.
		public int GetHeaderFlags()
		{
			return this.HeaderFlags;
		}

		// Returns the packet number of the packet.
		public long GetPacketNumber()
		{
			return PacketNumber;
		}

		public void SetPacketNumber(long pn)
		{
			PacketNumber = pn;
		}

		// Returns the number of Frames in the packet.
		public int GetFrameCount()
		{
			// Frames stays null until a frame is added or parsed; null counts as zero.
			return Frames == null ? 0 : Frames.Count;
		}

		// Returns the length of the packet.
		public int GetPayloadLength()
		{
			return PayloadLength;
		}

		// Return a vector will all the Frame in the packet.
		public ObjectList2 GetFrames()
		{
			return Frames;
		}

		// Returns whether the packet is a long packet.
		public bool IsLongHeader()
		{
			return (HeaderFlags & 128) == 128;
		}

		// Adds another Frame to the packet.
		public void AddFrame(Frame qF)
		{
			if (Frames == null)
				Frames = new ObjectList2();
			Frames.Add((object)qF);
		}

		// Returns which QuicCrypto instance was used to decrypt the packet.
		public virtual int GetPacketTypeCode()
		{
			return -1;
		}

		// Returns whether the packet contains any frames that must be acknowledged.
		public bool HasTerminalFrame()
		{
			for (int i = 0; Frames != null && i < Frames.Count; i++)
			{
				if (((Frame)Frames[i]).IsAckEliciting())
					return true;
			}
			return false;
		}

		// Returns whether the packet is an ack-eliciting packet.
		public virtual bool IsAckEliciting()
		{
			for (int i = 0; Frames != null && i < Frames.Count; i++)
			{
				Frame qFrame = (Frame)Frames[i];
				// ACK and CONNECTION_CLOSE frames do not make a packet ack-eliciting. An empty or
				// null list gives false.
				if (qFrame is AckFrame || qFrame is ConnectionCloseFrame)
					continue;
				else
					return true;
			}
			return false;
		}

		// Determines the packet type from the first byte of a packet in a buffer.
		public static int ReadHeaderType(VarIntBuffer qIn)
		{
			// Reads by absolute position and leaves the buffer position for ParseBody.
			int ip = ((PacketBuffer)qIn).GetPosition();
			int qByte = qIn.GetByteAt(ip) & 255;
			if ((qByte & 128) == 128)
			{
				int version = qIn.ReadIntAt(ip + 1);
				// Version 0 means version negotiation, whatever the type bits say.
				if (version == 0)
				{
					return 128;
				}
				else if ((qByte & 240) == 192)
				{
					return 192;
				}
				else if ((qByte & 240) == 208)
				{
					return 208;
				}
				else if ((qByte & 240) == 224)
				{
					return 224;
				}
				else if ((qByte & 240) == 240) // Section 17.2.5
				{
					return 240;
				}
			}
			else
				return 64;
			// Reached for long headers with the fixed bit clear, e.g. first byte 0x85. Any byte
			// with bit 7 clear gives 64, without checking the fixed bit.
			return -1;
		}

		// Parses a Quic packet from a buffer and creates a object to store it.
		public static QuicPacket ParsePacket(VarIntBuffer qIn, TlsHandler q)
		{
			int ip = ((PacketBuffer)qIn).GetPosition();
			int qByte = qIn.GetByteAt(ip) & 255;
			if ((qByte & 128) == 128)
			{
				int version = qIn.ReadIntAt(ip + 1);
				if (version == 0)
				{
					VersionNegotiationPacket qVnp = new VersionNegotiationPacket();
					qVnp.ParseBody(qIn, q);
					return qVnp;
				}
				if ((qByte & 240) == 192)
				{
					InitialPacket qInt = new InitialPacket();
					qInt.ParseBody(qIn, q);
					return qInt;
				}
				else if ((qByte & 240) == 208)
				{
					ZeroRttPacket qZero = new ZeroRttPacket();
					qZero.ParseBody(qIn, q);
					return qZero;
				}
				else if ((qByte & 240) == 224)
				{
					HandshakePacket qHS = new HandshakePacket();
					qHS.ParseBody(qIn, q);
					return qHS;
				}
				else if ((qByte & 240) == 240) // Section 17.2.5
				{
					RetryPacket qRetry = new RetryPacket();
					qRetry.ParseBody(qIn, q);
					return qRetry;
				}
			}
			else
			{
				ShortHeaderPacket qApp = new ShortHeaderPacket();
				qApp.ParseBody(qIn, q);
				return qApp;
			}
			// An unmatched long header returns null, so callers must check the result.
			return null;
		}

		// Parses the packet from a buffer.
		public virtual void ParseBody(VarIntBuffer q, TlsHandler rk)
		{
		}

		// Writes the packet to a buffer.
		public virtual void WriteBody(VarIntBuffer q, TlsHandler rk)
		{
		}

		// Read logic for Long Packets
		protected internal void ReadProtectedPayload(VarIntBuffer q, int ip, PacketKeys qK)
		{
			long rawLength = q.GetLength();
			// The length is checked before the int cast, so bad values fail early.
			if (rawLength < 0L || rawLength > q.GetRemaining())
				throw new MailProtocolException("Invalid packet length");
			int length = (int)rawLength;
			try
			{
				ReadAndDecrypt(q, ip, length, qK);
			}
			catch (Exception e)
			{
				throw new MailProtocolException("Failed to parse payload: " + MailProtocolException.DescribeError(e));
			}
		}
		protected internal void ReadPacketNumberAndPayload(VarIntBuffer q, int ip, PacketKeys qK)
		{
			PacketNumber = RemoveHeaderProtection(q, ip, qK);
		}
		protected internal void DecryptPayload(VarIntBuffer q, int ip, int length, PacketKeys qK)
		{
			// Decrypt payload
			int pnl = (HeaderFlags & 3) + 1;
			// The header from ip through the packet number is the associated data, so header
			// protection must already be removed.
			byte[] hp = q.CopyRange(ip, ((PacketBuffer)q).GetPosition() - ip);
			byte[] nonce = ComputeNonce(qK.Iv, PacketNumber);
			// length includes the packet number and the 16-byte tag. E.g. length 100 with a 2-byte
			// number leaves 82 bytes of ciphertext.
			byte[] enc = q.ReadBytes(length - pnl - 16);
			byte[] authTag = q.ReadBytes(16);
			byte[] dec = qK.SealPayloadWithTag(enc, hp, nonce, authTag);

			Frames = Frame.ParseFrames(dec);
		}
		protected internal void WriteEncryptedPayload(VarIntBuffer q, int ip, PacketKeys qK)
		{
			byte[] payload = SerializeFrames();
			// E.g. 50 payload bytes with a 1-byte packet number give a length of 67.
			int length = payload.Length + GetPacketNumberLength(PacketNumber, qK) + 16;
			q.WriteVarInt(length);
			try
			{
				WriteProtected(q, ip, payload, qK);
			}
			catch (Exception e)
			{
				throw new MailProtocolException(e);
			}
		}
		protected internal void WriteSealedPacket(VarIntBuffer q, int ip, PacketKeys qK)
		{
			byte[] payload = SerializeFrames();
			int length = payload.Length + GetEncodedPacketNumberLength() + 16;
			try
			{
				WriteProtected(q, ip, payload, qK);
			}
			catch (Exception e)
			{
				throw new MailProtocolException(e);
			}
		}

		protected internal void AppendFrameDescriptions(StringBuilder s)
		{
			if (Frames != null && Frames.Count > 0)
			{
				for (int i = 0; i < Frames.Count; i++)
				{
					Frame qFrame = (Frame)Frames[i];
					s.Append(" " + qFrame.ToString());
				}
			}
		}

		// Reads a Long Packet from a buffer.
		private void ReadAndDecrypt(VarIntBuffer q, int ip, int length, PacketKeys qK)
		{
			// Header protection is removed first because the flags it hides give the packet number
			// length.
			PacketNumber = RemoveHeaderProtection(q, ip, qK);

			// Decrypt payload
			int pnl = (HeaderFlags & 3) + 1;
			byte[] hp = q.CopyRange(ip, ((PacketBuffer)q).GetPosition() - ip);
			byte[] nonce = ComputeNonce(qK.Iv, PacketNumber);
			byte[] enc = q.ReadBytes(length - pnl - 16);
			byte[] authTag = q.ReadBytes(16);
			byte[] dec = qK.SealPayloadWithTag(enc, hp, nonce, authTag);

			Frames = Frame.ParseFrames(dec);
		}

		// Writes a Long Packet to a buffer.
		private void WriteProtected(VarIntBuffer q, int ip, byte[] dec, PacketKeys qK)
		{
			// Remember the packet number offset
			int pnOffSet = ((PacketBuffer)q).GetPosition();

			// Write packet number
			int pnl = this.GetPacketNumberLength(PacketNumber, qK);
			// Only the low pnl bytes are written; the receiver rebuilds the rest in
			// DecodePacketNumber.
			if (pnl == 1)
				q.WriteByteValue((int)(PacketNumber & 0xFF));
			else if (pnl == 2)
				q.WriteUInt16((int)(PacketNumber & 0xFFFF));
			else if (pnl == 3)
				q.WriteInt24((int)(PacketNumber & 0xFFFFFF));
			else if (pnl == 4)
				q.WriteUInt32(PacketNumber);

			// marshal flags
			int flagBits = HeaderFlags | ((byte)(pnl - 1));
			// The low two bits of HeaderFlags must be zero, since the length is ORed in. The byte
			// is rewritten before it is copied as associated data.
			q.SetByteAt(ip, (byte)(flagBits & 0xFF));

			// create nonce
			byte[] hp = q.CopyRange(ip, ((PacketBuffer)q).GetPosition() - ip);
			byte[] nonce = ComputeNonce(qK.Iv, PacketNumber);

			// Encrypt and marshal payload,
			byte[] enc = qK.SealPayload(dec, hp, nonce);
			// Header protection is applied after this write: its sample comes from the ciphertext,
			// and it masks bytes already sealed as associated data.
			q.WriteBytes(enc);

			// compute length
			ApplyHeaderProtection(q, ip, pnOffSet, qK);
		}

		private long RemoveHeaderProtection(VarIntBuffer q, int ip, PacketKeys qK)
		{
			// 1) Header protection
			int pnOffSet = ((PacketBuffer)q).GetPosition();
			// The sample starts 4 bytes past the packet number offset and needs 16 ciphertext
			// bytes there.
			byte[] sample = q.CopyRange(pnOffSet + 4, 16);
			byte[] mask = qK.ComputeHeaderMask(sample);
			// Long headers mask the low 4 flag bits; short headers mask 5, which includes the key
			// phase.
			if (IsLongHeader())
			{
				HeaderFlags ^= mask[0] & 15;
			}
			else
			{
				HeaderFlags ^= mask[0] & 31;
			}
			// The plain first byte is written back so the later associated-data copy sees unmasked
			// flags.
			q.SetByteAt(ip, (byte)(HeaderFlags & 0xFF));
			int pnl = HeaderFlags & 3;
			pnOffSet = ((PacketBuffer)q).GetPosition();
			for (int i = 0; i <= pnl; i++)
			{
				q.SetByteAt(pnOffSet + i, (byte)((q.GetByteAt(pnOffSet + i) ^ mask[1 + i]) & 0xFF));
			}

			// 2) Read PN
			long pn = 0L;
			if (pnl == 0)
				pn = q.ReadByte() & 0xFF;
			else if (pnl == 1)
				pn = q.ReadInt16() & 0xFFFF;
			else if (pnl == 2)
				pn = q.ReadInt24();
			else if (pnl == 3)
				pn = q.ReadInt32();

			// 3) Decipher actual PN and return PN
			return DecodePacketNumber(pn, pnl + 1, qK);
		}

		private void ApplyHeaderProtection(VarIntBuffer q, int ip, int pnOffSet, PacketKeys qK)
		{
			// 1) Get values
			int header = q.GetByteAt(ip);
			// The length must come from the plain first byte, before that byte is masked below.
			int pnl = header & 3;
			byte[] sample = q.CopyRange(pnOffSet + 4, 16);

			// 2) Apply mask
			byte[] mask = qK.ComputeHeaderMask(sample);
			if (IsLongHeader())
			{
				header ^= mask[0] & 15;
			}
			else
			{
				header ^= mask[0] & 31;
			}
			q.SetByteAt(ip, (byte)(header & 0xFF));
			for (int i = 0; i <= pnl; i++)
			{
				q.SetByteAt(pnOffSet + i, (byte)((q.GetByteAt(pnOffSet + i) ^ mask[1 + i]) & 0xFF));
			}
		}

		private int GetPacketNumberLength(long pn, PacketKeys qK)
		{
			// This is twice the distance from qK.PacketNumber, or pn+1 when that is negative. E.g.
			// 10 and 200 give 380, which needs 9 bits, so 2 bytes.
			long minPn = 2L * (qK.PacketNumber >= 0L ? pn - qK.PacketNumber : pn + 1L);
			int bitsRequired = 1;
			while (minPn > 1L)
			{
				minPn >>= 1;
				bitsRequired++;
			}

			return (bitsRequired + 7) / 8;
		}
		private long DecodePacketNumber(long pn, int pnl, PacketKeys qK)
		{
			int pnBits = pnl * 8;
			// E.g. a 1-byte field, qK.PacketNumber 510, received 2: the candidate 258 is at least
			// 128 below 511, so 514 is returned.
			long expected = qK.PacketNumber + 1L;
			long window = 1L << pnBits;
			long halfWindow = window / 2L;
			long mask = window - 1L;
			long tmp = (expected & ~mask) | pn;
			// 2^62 caps packet numbers, so the window is never added past it.
			if (tmp <= expected - halfWindow && tmp < (4611686018427387904L - window))
			{
				return tmp + window;
			}
			else if (tmp > expected + halfWindow)
			{
				return tmp - window;
			}
			else
				return tmp;
		}
		private byte[] ComputeNonce(byte[] iv, long pn)
		{
			byte[] nonce = new byte[iv.Length];
			// The IV needs at least 8 bytes, since the number fills the last 8 bytes.
			ByteSlicer.U(pn, nonce, nonce.Length - 8, 8);
			for (int i = 0; i < nonce.Length; i++)
				nonce[i] ^= iv[i];

			return nonce;
		}

		// Returns the number of bytes containing the packet number in a Short Packet
		private int GetEncodedPacketNumberLength()
		{
			// Based on the absolute number; above 32 bits it returns -1.
			if (PacketNumber <= 0xFF)
			{
				return 1;
			}
			else if (PacketNumber <= 0xFFFF)
			{
				return 2;
			}
			else if (PacketNumber <= 0xFFFFFF)
			{
				return 3;
			}
			else if (PacketNumber <= 0xFFFFFFFFL)
			{
				return 4;
			}
			else
				return -1;
		}
		private byte[] SerializeFrames()
		{
			VarIntBuffer q = new VarIntBuffer();
			// Frames must be non-null here. Each frame writes its own type byte.
			for (int i = 0; i < Frames.Count; i++)
			{
				Frame qF = (Frame)Frames[i];
				qF.WritePayload(q);
			}

			return q.ToArray();
		}

		protected internal int HeaderFlags = 128;
		protected internal long PacketNumber = 0L;
		protected internal ObjectList2 Frames = null;
		/// <summary>
		/// Stays -1 until the packet is parsed or written.
		/// </summary>
		protected internal int PayloadLength = -1;
	}
}
