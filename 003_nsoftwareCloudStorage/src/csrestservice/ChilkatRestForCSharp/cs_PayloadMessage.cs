/*
 * Encodes and decodes a payload made of an optional pad-length byte, a 32-bit promised stream id,
 * a header block and zero padding, and marks the frame with SetFlags(5). Deserialize turns the
 * header block into a list through HeadersFrame.DecodeHeaders, using the HpackDecoder given to the
 * constructor. GetBody returns that list.
 */
using System;

namespace BlobStorage {
    internal sealed class PayloadMessage : Http2Frame2 {
        private int padLength = 0;
        private int promisedStreamId = 0;
        private byte[] headerBlock = null;
        private ObjectList headers = new ObjectList();
        private HpackDecoder decoder = null;

        public ObjectList GetBody() {
            return headers;
        }

        public bool Length() {
            return (this.Type() & 4) == 4;
        }

        public PayloadMessage(HpackDecoder decoder) {
            this.decoder = decoder;
        }

        public override byte[] Serialize() {
            MessageBuffer buffer = new MessageBuffer();

            // Padding is written only when padLength is positive, and bit 8 of the Type value
            // announces it to the reader.
            if (this.padLength > 0) {
                buffer.WriteByte(this.padLength);
                SetType(this.Type() | 8);
            }

            buffer.WriteInt32(promisedStreamId);
            buffer.WriteBytes(this.headerBlock);

            if (this.padLength > 0) {
                buffer.WriteBytes(new byte[this.padLength]);
            }

            SetFlags(5);
            SetPayload(buffer.ToArray());

            return base.Serialize();
        }

        public override void Deserialize(byte[] data) {
            base.Deserialize(data);

            MessageBuffer buffer = new MessageBuffer(Payload());

            int length = base.Length();

            // Example: a base length of 20 with pad length 5 leaves 20 - 1 - 5 = 14 bytes, of
            // which 4 are the stream id and 10 the header block.
            if ((this.Type() & 8) == 8) {
                this.padLength = buffer.ReadByte() & 255;
                length = length - 1 - this.padLength;
            }

            if (length < 4) {
                throw new ArgumentException("Pad length exceeds frame payload length.");
            }

            promisedStreamId = buffer.ReadInt32();
            this.headerBlock = buffer.ReadBytes(length - 4);

            headers = HeadersFrame.DecodeHeaders(this.headerBlock, 0, this.headerBlock.Length, decoder);
        }
    }
}
