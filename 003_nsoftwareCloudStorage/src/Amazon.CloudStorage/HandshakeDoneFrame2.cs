/*
 * Builds a HANDSHAKE_DONE frame with no body: Encode writes only its type constant, and ToString
 * gives a fixed label.
 */
namespace BlobStorage {
    internal sealed class HandshakeDoneFrame2 : Frame2 {
        private const int HANDSHAKE_DONE = 30;

        public HandshakeDoneFrame2() {
            FrameType = HANDSHAKE_DONE;
        }

        public override void Encode(VarIntBuffer2 buff) {
            buff.iN(HANDSHAKE_DONE);
        }

        public override string ToString() {
            return "HANDSHAKE_DONE: ";
        }
    }
}
