/*
 * Builds and parses the payload of an HTTP/2 DATA frame, including the optional pad-length byte
 * and padding, on top of the Http2Frame2 header.
 */
namespace BlobStorage {
	using System;

	sealed class DataFrame2 : Http2Frame2 {
		private int padLength = 0;
		private byte[] data = null;

		public void SetData(byte[] source, int offset, int count) {
			data = new byte[count];
			if (count > 0) {
				Array.Copy(source, offset, data, 0, count);
			}
		}

		public int PadLength() {
			return padLength;
		}

		public byte[] Data() {
			return data;
		}

		public bool IsEndStream() {
			// Bit 1 of the value kept by SetType is END_STREAM; Serialize writes that value into
			// the flag byte.
			return (Type() & 1) == 1;
		}

		public void MarkEndStream() {
			SetType(Type() | 1);
		}

		public override byte[] Serialize() {
			MessageBuffer buffer = new MessageBuffer();
			if (padLength > 0) {
				buffer.ii((byte)padLength);
				// Bit 8 marks the frame as padded, which tells the reader that the first payload
				// byte is the pad length.
				SetType(Type() | 8);
			}
			buffer.WriteBytes(data);
			if (padLength > 0) {
				buffer.WriteBytes(new byte[padLength]);
			}
			// Puts 0, the code for DATA, into the frame-type byte.
			SetFlags(0);
			SetPayload(buffer.ToArray());
			return base.Serialize();
		}

		public override void Deserialize(byte[] frame) {
			base.Deserialize(frame);
			MessageBuffer buffer = new MessageBuffer(Payload());
			int dataLength = Length();
			if ((Type() & 8) == 8) {
				padLength = buffer.ReadByte() & 255;
				// For example, a Length of 20 with pad 5 leaves 20 - 1 - 5 = 14 data bytes; the
				// padding after them is not read.
				dataLength = dataLength - 1 - padLength;
				if (!(PadLength() < Length())) {
					throw new MailException(1, "PROTOCOL_ERROR: Receive Data Frame with PadLength " + PadLength() + " more than dataLen " + dataLength + ".");
				}
			}
			data = buffer.ReadBytes((int)dataLength);
		}
	}
}
