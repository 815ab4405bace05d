/*
 * Snapshots one sent packet for loss tracking: the constructor copies the packet's number into B,
 * the given send time into G, its b() value into t, and its V() and n() flags into J and U, while
 * T() returns the packet itself.
 */
namespace cs220J {
    internal sealed class XmY {
        private XFK sentPacket = null;
        internal long B = 0;
        internal long G = 0;
        internal int t = 0;
        internal bool U = false;
        internal bool J = false;
        public XmY(XFK packet, long sendTime) {
            sentPacket = packet;
            B = packet.i();
            G = sendTime;
            t = packet.b();
            J = packet.V();
            U = packet.n();
        }
        public bool V() {
            // Xmp counts the ACK frame's reported delay toward an RTT sample only when this is
            // true for the largest acknowledged packet.
            return sentPacket is XFr;
        }
        public XFK T() {
            return sentPacket;
        }
    }
}
