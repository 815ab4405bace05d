/*
 * Holds the nine-byte HTTP/2 frame header fields plus the payload and converts them to and from
 * bytes. Subclasses fill the payload in Serialize and parse it after Deserialize. Serialize writes
 * the value from SetFlags into the fourth byte, where HTTP/2 puts the frame type, and the value
 * from SetType into the fifth byte, the flag byte.
 */
namespace BlobStorage {
	using System;

	class Http2Frame2 {
		private int length = 0;
		private int flags = 0;
		private int type = 0;
		private int streamId = 0;
		private byte[] payload = null;

		public int Length() {
			return length;
		}

		public int Flags() {
			return flags;
		}

		public int Type() {
			return type;
		}

		public int StreamId() {
			return streamId;
		}

		public byte[] Payload() {
			return payload;
		}

		public void SetFlags(int value) {
			flags = value;
		}

		public void SetType(int value) {
			type = value;
		}

		public void SetStreamId(int value) {
			streamId = value;
		}

		public void SetPayload(byte[] value) {
			payload = value;
		}

		public virtual byte[] Serialize() {
			MessageBuffer buffer = new MessageBuffer();
			// The length is written as 0 first and patched once the payload size is known.
			buffer.WriteInt24(0);
			buffer.ii((byte)flags);
			buffer.ii((byte)type);
			buffer.WriteInt32(streamId);
			if (payload != null) {
				buffer.WriteBytes(payload);
			}
			buffer.WriteInt24At(0, payload == null ? 0 : payload.Length);
			return buffer.ToArray();
		}

		public virtual void Deserialize(byte[] data) {
			MessageBuffer buffer = new MessageBuffer(data);
			length = buffer.ReadUInt24();
			flags = buffer.ReadByte() & 255;
			type = buffer.ReadByte() & 255;
			streamId = buffer.ReadInt32();
			// Reads exactly as many payload bytes after the header as the 24-bit length gives.
			payload = buffer.ReadBytes((int)length);
		}
	}
}
