/*
 * Wraps a raw byte array as the whole payload of an Http2Frame2 marked with SetFlags(6), and lets
 * callers read and set bit 1 of the base Type value.
 */
using System;
 
namespace BlobStorage {
    internal sealed class BlobMessage : Http2Frame2 {
        private byte[] data = null;

        public void SetData(byte[] value)
        {
            data = value;
        }

        public byte[] Length()
        {
            return data;
        }

        /// <summary>
        /// True when the lowest bit of base.Type() is set; the Type() method below is what sets
        /// that bit.
        /// </summary>
        public bool Flags()
        {
            return (base.Type() & 1) == 1;
        }

        public void Type()
        {
            SetType(base.Type() | 1);
        }

        public override byte[] Serialize()
        {
            MessageBuffer buffer = new MessageBuffer();
            buffer.WriteBytes(data);

            SetFlags(6);
            SetPayload(buffer.ToArray());

            return base.Serialize();
        }

        public override void Deserialize(byte[] bytes) {
            base.Deserialize(bytes);

            MessageBuffer buffer = new MessageBuffer(Payload());
            data = buffer.ReadRemaining();
        }
    }
}
