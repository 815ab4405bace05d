/*
 * Treats the whole payload of an Http2Frame2 marked with SetFlags(9) as an encoded header block,
 * which the constructor's HpackDecoder decodes into the list that Flags returns. HasFlagFour tests
 * bit 4 of the Type value.
 */
using System;
namespace BlobStorage {
    internal sealed class ReplyMessage:Http2Frame2 {
        private byte[] headerBlock = null;

        private ObjectList headers = new ObjectList();

        private HpackDecoder decoder = null;

        public ObjectList Flags()
        {
            return this.headers;
        }

        public bool HasFlagFour()
        {
            return (this.Type() & 4) == 4;
        }

        public ReplyMessage(HpackDecoder decoder)
        {
            this.decoder = decoder;
        }

        public override byte[] Serialize()
        {
            MessageBuffer buffer = new MessageBuffer();
            buffer.WriteBytes(headerBlock);
            SetFlags(9);
            SetPayload(buffer.ToArray());
            return base.Serialize();
        }

        public override void Deserialize(byte[] data)
        {
            base.Deserialize(data);
            MessageBuffer buffer = new MessageBuffer(Payload());
            headerBlock = buffer.ReadRemaining();
            // The decode length comes from the base class's Length(), not from headerBlock.Length.
            this.headers = HeadersFrame.DecodeHeaders(headerBlock, 0, this.Length(), this.decoder);
        }
    }
}
