/*
 * Carries one 32-bit mode value as the payload of an Http2Frame2 marked with SetFlags(8); the
 * SetFlags in this class stores the mode rather than calling the base.
 */
namespace BlobStorage {
    internal sealed class ModeMessage : Http2Frame2 {
        private int mode = 0;

        public void SetFlags(int value) {
            mode = value;
        }

        public int GetMode() {
            return mode;
        }

        public override byte[] Serialize() {
            MessageBuffer buffer = new MessageBuffer();
            buffer.WriteInt32(mode);
            
            // The base prefix is required, since the local SetFlags would overwrite mode with 8.
            base.SetFlags(8);

            SetPayload(buffer.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] data) {
            base.Deserialize(data);

            MessageBuffer buffer = new MessageBuffer(Payload());
            mode = buffer.ReadInt32();

            return;
        }
    }
}
