/*
 * Receive-side state for one packet number space: it records which packet numbers arrived in the
 * range set R and decides when to acknowledge them. For each ack-eliciting packet, i() either
 * queues an immediate ACK through pqa or arms a delayed ACK alarm pqb. Q() turns that state into
 * an Xmj frame and resets it. W() removes ranges once the peer has acknowledged a frame that
 * carried them, so later frames stop repeating them.
 */
using System.Linq;
using System.Text;

namespace cs220J {
    internal sealed class Xmt {
        internal XmE R = new XmE();
        /// <summary>
        /// Delay added to a receive time to get the ACK alarm time.
        /// </summary>
        internal long C = 0;
        internal int l = 3;
        /// <summary>
        /// Largest received packet number; J holds its receive time.
        /// </summary>
        internal long L = 0;
        internal long J = 0;
        /// <summary>
        /// Packets numbered below m are dropped without being recorded and never count as missing.
        /// </summary>
        internal long m = 0;
        /// <summary>
        /// Set when a new ack-eliciting packet has arrived since the last frame was built; Q()
        /// returns null until it is set.
        /// </summary>
        internal bool u = false;
        internal bool pqa = false;
        /// <summary>
        /// Ack-eliciting packets counted since the last frame; the second one queues an ACK.
        /// </summary>
        internal int T = 0;
        internal long pqb = 0;
        /// <summary>
        /// The last frame built, used to spot packets that fill gaps it reported.
        /// </summary>
        internal Xmj pqc = null;
        private Xmg manager = null;
        public Xmt(Xmg owner) {
            manager = owner;
        }

        public void i(XFK packet) {
            var number = packet.i();
            if (number < m) return; //discard reordered packet
            // This must run before R.c() records the number, because the check is made against the
            // previous frame.
            var wasMissing = WasMissing(number);
            // A duplicate of the largest number also refreshes J.
            if (number >= L) {
                L = number;
                J = Ytd.U();
            }
            var isNew = R.c(number);
            var aE = packet.n();
            if (isNew && aE) {
                u = true;
            }
            // Ack-eliciting duplicates still reach the ACK policy even though they do not set u.
            if (aE) {
                OnAckElicitingReceived(J, wasMissing);
            }
        }

        public void W(long[] ranges) {
            var removed = R.W(ranges);
            if (manager.y.p()) {
                StringBuilder s = new StringBuilder();
                s.Append("Acked Packets: ");
                for (int i = 0; i < removed.Count; i += 2) {
                    s.Append("[" + removed[i] + ", " + removed[i + 1] + "]");
                }
                LogState(s.ToString());
            }
        }

        private void OnAckElicitingReceived(long receiveTime, bool wasMissing) {
            // When no frame has been sent yet, the first ack-eliciting packet is acknowledged at
            // once, and the log line is written only when the flag first flips.
            if (pqc == null) {
                if (!pqa) manager.W("Queueing ACK because the first packet should be acknowledged.");
                pqa = true;
                return;
            }
            if (pqa) return;

            // Example: after a frame is sent, the first packet sets the alarm to its receive time
            // plus C, and the second makes T equal 2, queues an ACK and clears the alarm.
            T++;
            // https://tools.ietf.org/html/draft-ietf-quic-transport-25#section-13.2.1
            //					ACK-eliciting packets MUST be acknowledged at least once within the maximum delay
            // https://tools.ietf.org/html/draft-ietf-quic-recovery-17#section-6.2
            //					packet should be acknowledged at least once after receiving at least two ack-eliciting packets
            if (wasMissing) {
                pqa = true;
            }
            if (T >= 2) {
                manager.W("Queueing ACK because we have " + T + " received after the last ACK");
                pqa = true;
            } else if (pqb == 0) { //if this is the first ack-eliciting packet after last ack, then set the ACK alarm
                pqb = receiveTime + C;
                manager.W("Set ACK Alarm to " + pqb);
            }

            if (ReceivedPacketAfterGap()) {
                pqa = true;
            }

            if (pqa) {
                pqb = 0;
            }
        }

        /// <summary>
        /// check whether any ack should be sent
        /// </summary>
        /// <returns></returns>
        public Xmj Q(bool checkTimer) {
            if (!u) return null;
            var now = Ytd.U();
            if (checkTimer) {
                // For a timer call, a frame is built only if an ACK is queued or the alarm has
                // passed; without checkTimer, any pending news is acknowledged now.
                if (!pqa && (pqb == 0 || pqb > now)) {
                    return null;
                }
                if (!pqa && pqb != 0) {
                    manager.W("Sending ACK because the ACK timer expired");
                }
            }
            Xmj frame = new Xmj();
            // frame.u is Xmj.M applied to the time since the largest packet arrived and to l, and
            // the same value bounds the range list below.
            frame.u = (int)Xmj.M(now - J, l);
            frame.Q = BuildRanges(frame.u);
            pqc = frame;
            pqb = 0;
            pqa = false;
            u = false;
            T = 0;
            return frame;
        }


        private bool WasMissing(long number) {
            if (pqc == null || number < m) return false;
            // True only for a number below the last frame's largest number that the frame did not
            // cover, meaning a packet that fills a gap already reported.
            return number < pqc.b() && !pqc.M(number);
        }

        private bool ReceivedPacketAfterGap() {
            if (pqc == null) return false;
            XmX highest = R.W();
            // Example: with the last frame's largest at 10, a highest range starting at 12 whose
            // W() is 1 queues an ACK at once.
            return highest != null && highest.a > pqc.b() + 1 && highest.W() == 1;
        }

        private long[] BuildRanges(long limit) {
            if (R.a()) {
                return new long[0];
            }

            // Ranges are listed highest first, so [1,3] and [5,8] become {5,8,1,3}. Xmj.U gives
            // how many pairs to keep, and any lower pairs beyond that are removed from R and never
            // reported again.
            YtB ranges = R.l();
            long[] numbers = new long[ranges.Count * 2];
            int pos = 0;
            for (int j = ranges.Count - 1; j >= 0; j--) {
                XmX range = (XmX)ranges[j];
                numbers[pos++] = range.a;
                numbers[pos++] = range.ppu;
            }
            int count = Xmj.U(numbers, limit);
            if (count * 2 == numbers.Length) {
                return numbers;
            }
            long[] kept = new long[count * 2];
            long[] dropped = new long[numbers.Length - 2 * count];
            Ytd.U(numbers, 0, kept, 0, count * 2);
            Ytd.U(numbers, count * 2, dropped, 0, numbers.Length - count * 2);
            R.W(dropped);
            manager.W("The number of Ack ranges are too large, drop the Ack ranges below " + dropped[1]);

            return kept;
        }

        private void LogState(string prefix) {
            if(!manager.y.p()) return;

            StringBuilder s = new StringBuilder();
            if (prefix.Length > 0) s.Append(prefix + ", ");
            s.Append("LargestPacketNum: " + L + ", ");
            s.Append("LargestPacketRecvTime: " + J + ", ");
            s.Append("Packet Num Ranges: ");
            YtB ranges = R.l();
            for (int i = 0; i < ranges.Count; i++) {
                XmX range = (XmX)ranges[i];
                s.Append("[" + range.a + ", " + range.ppu + "]");
            }
            s.Append(",");
            manager.W(s.ToString());
        }
    }
}
