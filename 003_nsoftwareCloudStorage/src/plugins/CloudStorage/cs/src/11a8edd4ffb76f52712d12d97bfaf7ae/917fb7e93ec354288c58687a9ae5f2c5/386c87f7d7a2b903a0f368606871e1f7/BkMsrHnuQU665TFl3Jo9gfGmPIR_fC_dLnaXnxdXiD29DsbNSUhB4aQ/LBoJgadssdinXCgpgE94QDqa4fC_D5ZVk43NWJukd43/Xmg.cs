/*
 * Receiver-side counterpart to Xmd: it routes each received packet to one of three Xmt states by
 * its space index and reports that space's largest received number to y.Mc(). It builds ACK frames
 * on request and prunes the recorded ranges once one of its own ACK frames is acknowledged.
 */
namespace cs220J {
    internal sealed partial class Xmg {
        private Xmt[] spaces = null;
        public Xmg(Xjm connection) {
            spaces = new Xmt[3];
            for (int i = 0; i < 3; i++) {
                spaces[i] = new Xmt(this);
            }
            y = connection;
        }
        public void b(XFK packet) {
            if (packet.Nt() < 0) return;
            spaces[packet.Nt()].i(packet);
            y.Mc().X(packet.Nt(), false, spaces[packet.Nt()].L);
        }

        public Xmj f(int space, bool checkTimer) {
            var frame = spaces[space].Q(checkTimer);
            return frame;
        }

        public long U() {
            //find the earliest ACK alarm
            long initialAlarm = spaces[0].pqb;
            long handshakeAlarm = spaces[1].pqb;
            long appAlarm = spaces[2].pqb;
            // Returns the smallest positive ACK alarm across the spaces, or 0 if none is set; for
            // example, alarms {0, 700, 650} give 650.
            long t = long.MaxValue;
            if (initialAlarm > 0 && initialAlarm < t) t = initialAlarm;
            if (handshakeAlarm > 0 && handshakeAlarm < t) t = handshakeAlarm;
            if (appAlarm > 0 && appAlarm < t) t = appAlarm;
            return t == long.MaxValue ? 0 : t;
        }

        public void X(int space, Xmj frame) {
            spaces[space].W(frame.Q);
        }

        public void W(string message) {
            y.p("[Receive Manager] " + message);
        }
    }
}
