/*
 * Packs two 32-bit integers and an optional trailing byte array into the payload of an Http2Frame2
 * marked with SetFlags(7), and reads them back in the same order; the three getters return these
 * fields.
 */
using System;
namespace BlobStorage {
    internal sealed class RangeMessage:Http2Frame2 {

        private int lastStreamId = 0;
        private int errorCode = 0;
        private byte[] debugData = null;

        public int Length()
        {
            return lastStreamId;
        }

        public int Flags()
        {
            return errorCode;
        }

        public byte[] Type()
        {
            return this.debugData;
        }

        public override byte[] Serialize()
        {
            MessageBuffer buffer = new MessageBuffer();
            buffer.WriteInt32(lastStreamId);
            buffer.WriteInt32(errorCode);
            // A null debugData writes nothing, so the payload is then exactly 8 bytes.
            if (this.debugData != null)
                buffer.WriteBytes(this.debugData);
            SetFlags(7);
            SetPayload(buffer.ToArray());
            return base.Serialize();
        }//Serialize()

        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            MessageBuffer buffer = new MessageBuffer(Payload());
            lastStreamId = buffer.ReadInt32();
            errorCode = buffer.ReadInt32();
            // Trailing bytes are optional; when none are left, debugData keeps its prior value.
            if (buffer.Available() > 0)
                this.debugData = buffer.ReadRemaining();
        }//Deserialize()
    }//RangeMessage
}
