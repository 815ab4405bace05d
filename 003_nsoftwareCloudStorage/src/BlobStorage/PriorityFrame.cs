/*
 * Serializes and parses an HTTP/2 PRIORITY frame payload: a four-byte stream dependency followed
 * by a one-byte weight.
 */
namespace BlobStorage {
	sealed class PriorityFrame : Http2Frame2 {
		private int streamDependency = 0;
		private int weight = 0;

		public override byte[] Serialize() {
			MessageBuffer buffer = new MessageBuffer();
			buffer.WriteInt32(streamDependency);
			buffer.ii((byte)weight);
			// Puts 2, the code for PRIORITY, into the frame-type byte.
			SetFlags(2);
			SetPayload(buffer.ToArray());
			return base.Serialize();
		}

		public override void Deserialize(byte[] data) {
			base.Deserialize(data);
			MessageBuffer buffer = new MessageBuffer(Payload());
			streamDependency = buffer.ReadInt32();
			weight = buffer.ReadByte() & 255;
		}
	}
}
