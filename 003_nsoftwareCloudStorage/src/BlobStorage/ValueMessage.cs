/*
 * Carries one 32-bit integer as the payload of an Http2Frame2 marked with SetFlags(3); SetValue
 * stores it and Length returns it.
 */
namespace BlobStorage {
    internal sealed class ValueMessage : Http2Frame2 {
        private int value = 0;

        public void SetValue(int newValue)
        {
            value = newValue;
        }

        public int Length()
        {
            return value;
        }

        public override byte[] Serialize() {
            MessageBuffer buffer = new MessageBuffer();
            buffer.WriteInt32(value);
            
            SetFlags(3);
            SetPayload(buffer.ToArray());

            return base.Serialize();
        }

        public override void Deserialize(byte[] data) {
            base.Deserialize(data);

            MessageBuffer buffer = new MessageBuffer(Payload());
            // Only the first four payload bytes are read, and any extra bytes are ignored.
            value = buffer.ReadInt32();

            return;
        }


    }
}
