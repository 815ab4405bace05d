/*
 * Runs sender-side loss detection over three packet number spaces, indexed 0, 1 and 2, each an Xmp
 * holding that space's unacknowledged packets. X() records outgoing packets and U() applies an
 * incoming ACK frame, while the RTT, loss and acknowledgement work itself happens inside Xmp. b()
 * re-arms the single deadline K to the earliest time-threshold loss time or, if there is none, to
 * a probe timeout. W() handles an expired K: it either declares losses or asks the connection ppy
 * to send probes, raising the count m that doubles the next timeout.
 */
using System.Linq;

namespace cs220J {
    internal sealed partial class Xmd {
        private Xmp[] spaces = null;
        public long q = 0;
        public long s = 0;
        public long o = 0;
        /// <summary>
        /// RTT state shared with every Xmp, which feed samples into it; U(0L) gives the base probe
        /// period that PtoTime scales.
        /// </summary>
        internal Xmh ppz = null;
        /// <summary>
        /// Probe timeout count: it rises on each W() that does not find a time-threshold loss, and
        /// drops back to 0 when a useful ACK arrives while ppy.Mg() holds or when a space is
        /// discarded.
        /// </summary>
        internal int m = 0;
        /// <summary>
        /// Loss detection deadline on the Ytd.U() clock, where 0 means the timer is off.
        /// </summary>
        internal long K = 0;
        public Xmd(Xjm connection) {
            spaces = new Xmp[3];
            for (int i = 0; i < 3; i++) {
                spaces[i] = new Xmp(this);
            }
            ppy = connection;
            ppz = ppy.My();
        }
        public void X(XFK packet) {
            // Packets whose n() is false or whose space index is negative are never tracked, so
            // they cannot be declared lost or give an RTT sample.
            if (!packet.n() || packet.Nt() < 0) return;
            spaces[packet.Nt()].U(packet);
            if (packet.V()) {
                b();
            }
        }

        /// <summary>
        /// update send manager from ack frame
        /// </summary>
        /// <param name="space"></param>
        /// <param name="frame"></param>
        /// <param name="receiveTime"></param>
        public void U(int space, Xmj frame, long receiveTime) {
            var acked = spaces[space].U(frame, receiveTime);
            // A duplicate or stale ACK that acknowledges nothing leaves both the loss state and
            // the timer untouched.
            if (!acked) return;

            //update loss detection states
            ppy.Mc().X(space, true, spaces[space].ppv);
            // Once ppy.Mg() holds, a useful ACK ends the probe backoff, so the next PTO starts
            // again from the base period.
            if (ppy.Mg()) {
                m = 0;
            }

            b();
        }

        public XmY Y(int space) {
            return spaces[space].i();
        }

        public void b() {
            //set time threshold
            long[] lossTime = EarliestLossTime();
            // A nonzero time means some packet is waiting only on the time threshold, and that
            // deadline takes priority over any PTO.
            long time = lossTime[0];
            if (time != 0) {
                K = time;
                if (ppy.X()) l("Update the LossDetectionTimer to " + K + "(Time Threshold Loss Detection)");
                return;
            }

            // set PTO
            if (!j() && ppy.Mg()) {
                K = 0;
                return;
            }

            long[] pto = PtoTime();
            K = pto[0];
            if (ppy.X()) l("Update the LossDetectionTimer to " + K + "(PTO count(" + m + "))");
        }
        public void W() {
            //time threshold detected
            long[] lossTime = EarliestLossTime();
            // Time-threshold loss is handled first, and this path returns without raising the PTO
            // count m.
            var time = lossTime[0];
            var space = (int)lossTime[1];
            if (time != 0) {
                YtB lost = spaces[space].W();
                if (lost.Count == 0) throw new XOr("BUG: lossPackets.size() == 0");
                ppy.JF(lost);
                if (ppy.X()) l("Packets lost detected, Reason: Time threshold exceed.");
                b();
                return;
            }

            //PTO detected
            if (!j()) {
                if (ppy.Mg()) {
                    throw new XOr("BUG: peerCompletedAddressValidation");
                }
                if (HandshakeReady()) {
                    ppy.RR(1, false);
                } else {
                    ppy.RR(0, false);
                }
            } else {
                if (ppy.X()) l("PTO timeout, Try to send one/two more packets");
                // The probe goes to whichever space has the earliest PTO deadline.
                long[] pto = PtoTime();
                ppy.RR((int)pto[1], true);
            }

            // Each PTO expiry doubles the next timeout: with a base of 100, moving m from 1 to 2
            // moves the timeout from 200 to 400.
            m++;
            b();
        }

        public YtB p(int space) {
            if (space == 2) throw new XOr("BUG: discard APP Packet Number Space");
            Xmp spaceState = spaces[space];
            // Hands back the still-unacknowledged packets and restarts the space with an empty
            // queue and cleared times, so those packets are never declared lost and no longer
            // drive a PTO.
            YtB unacked = spaceState.q.d();
            spaceState.q = new XFz();
            spaceState.ppw = 0;
            spaceState.E = 0;
            m = 0;
            b();
            return unacked;
        }

        /// <summary>
        /// Picks the smallest nonzero loss time E across the spaces, treating 0 as unset, with ties
        /// keeping the lower space. E values {0, 500, 400} give {400, 2}, and all zeros give {0,
        /// 2}.
        /// </summary>
        private long[] EarliestLossTime() {
            int space = 0;
            long time = spaces[0].E;
            var handshakeSpace = spaces[1];
            if (time == 0 || (handshakeSpace.E != 0 && handshakeSpace.E < time)) {
                space = 1;
                time = handshakeSpace.E;
            }
            var appSpace = spaces[2];
            if (time == 0 || (appSpace.E != 0 && appSpace.E < time)) {
                space = 2;
                time = appSpace.E;
            }
            long[] result = { time, space };
            return result;
        }

        private long[] PtoTime() {
            var initialSpace = spaces[0];
            var handshakeSpace = spaces[1];
            var appSpace = spaces[2];

            // The base period is scaled by 2 to the power m, so U(0L) = 100 with m = 2 gives 400.
            long pto = ppz.U(0L) * (1 << m);
            // With nothing outstanding, the probe is timed from now rather than from the last send
            // time.
            if (!j()) {
                if (ppy.Mg()) {
                    throw new XOr("BUG: peerCompletedAddressValidation");
                }
                if (HandshakeReady()) {
                    long[] handshakeTimeout = { Ytd.U() + pto, 1 };
                    return handshakeTimeout;
                }
                long[] initialTimeout = { Ytd.U() + pto, 0 };
                return initialTimeout;
            }
            // Each space holding packets offers its last ack-eliciting send time ppw plus pto, and
            // the earliest positive deadline wins, with ties keeping the lower space. If no space
            // qualifies the result is {0, 0}.
            long time = 0;
            int space = 0;
            // https://tools.ietf.org/html/draft-ietf-quic-recovery-17#section-6.2.1
            // To avoid sending an ACK-only packet, endpoints MUST NOT set the
            // timer for any packet number space if no ack-eliciting packets have been sent
            // in that packet number space
            if (initialSpace.Q()) {
                long RE = initialSpace.ppw + pto;
                if (time == 0 || (RE > 0 && RE < time)) {
                    time = RE;
                    space = 0;
                }
            }
            if (handshakeSpace.Q()) {
                long RE = handshakeSpace.ppw + pto;
                if (time == 0 || (RE > 0 && RE < time)) {
                    time = RE;
                    space = 1;
                }
            }
            // The application space counts only once ppy.Mf() holds, and its deadline also adds
            // ppy.Me().E scaled by the same power of two.
            if (ppy.Mf() && appSpace.Q()) {
                // For the purposes of loss recovery, the handshake is
                //    considered confirmed when a Handshake packet is received, an acknowledgement for an Initial packet is received, or immediately by a client
                //    -- https://tools.ietf.org/html/draft-ietf-quic-recovery-15#section-6.2.1
                var RE = appSpace.ppw + pto + (ppy.Me().E * (1 << m));
                if (time == 0 || (RE > 0 && RE < time)) {
                    time = RE;
                    space = 2;
                }
            }
            long[] result = { time, space };
            return result;
        }
        private bool HandshakeReady() {
            // Decides whether a probe sent with nothing outstanding goes to space 1 or to space 0.
            return ppy.Mc().l() != null || ppy.Mc().O() != null;
        }
        /// <summary>
        /// True, if at least one ack-eliciting packet has not been acknowledged
        /// </summary>
        /// <returns></returns>
        public bool j() {
            // Any tracked packet counts, and since X() only tracks packets whose n() is true, this
            // reflects ack-eliciting packets recorded through X().
            return spaces[0].Q() || spaces[1].Q() || spaces[2].Q();
        }

        /// <summary>
        /// remove the sent packets that carry frames of the given stream
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        public YtB d(long streamId) {
            // Only the application space is searched.
            return spaces[2].V(streamId);
        }

        public void l(string message) {
            ppy.p("[Send Manager] " + message);
        }
    }
}
