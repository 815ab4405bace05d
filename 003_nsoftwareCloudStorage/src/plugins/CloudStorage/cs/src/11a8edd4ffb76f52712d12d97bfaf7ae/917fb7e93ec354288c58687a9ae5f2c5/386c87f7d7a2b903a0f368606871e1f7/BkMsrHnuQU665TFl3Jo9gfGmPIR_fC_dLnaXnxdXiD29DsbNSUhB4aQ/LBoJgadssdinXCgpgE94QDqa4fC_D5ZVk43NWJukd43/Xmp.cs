/*
 * Holds one packet number space's sent but unacknowledged packets as XmY entries in q, walked in
 * ascending packet number order. U(XFK) records a send, while U(Xmj, long) matches an ACK frame
 * against q, takes an RTT sample, declares losses, and passes the acknowledged and lost packets to
 * owner.ppy. E is the earliest time a still-pending packet will cross the time threshold, which
 * Xmd reads when arming its timer, and ppw is the send time of the last ack-eliciting packet,
 * which is used for probe timeouts.
 */
using System;
using System.Linq;

namespace cs220J {
    internal sealed class Xmp {
        internal XFz q = new XFz();
        /// <summary>
        /// Largest packet number the peer has acknowledged in this space, -1 before any ACK.
        /// </summary>
        internal long ppv = -1;
        /// <summary>
        /// Largest packet number sent in this space.
        /// </summary>
        internal long J = -1;
        internal long E = 0;
        internal long ppw = 0;
        private Xmd owner = null;
        private YtB ackedPackets = new YtB();
        private YtB lostPackets = new YtB();

        public Xmp(Xmd manager) {
            owner = manager;
        }

        public void U(XFK packet) {
            long number = packet.i();
            XmY sent = new XmY(packet, Ytd.U());
            q.M(number, sent);
            if (number > J) J = number;
            // Only packets with J set are reported through ppy.JW, and ppw additionally requires
            // the ack-eliciting flag U.
            if (sent.J) {
                if (sent.U) {
                    ppw = sent.G;
                }
                owner.ppy.JW(sent);
            }
        }

        /// <summary>
        /// parse ack frame
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="receiveTime"></param>
        public bool U(Xmj frame, long receiveTime) {
            // ppv only grows, so a reordered older ACK cannot pull the packet-count loss threshold
            // back.
            if (frame.b() > ppv) {
                ppv = frame.b();
            }

            YtB acked = W(frame);
            if (acked.Count == 0) return false;

            // acked is in ascending order, so its last entry is the highest newly acknowledged
            // packet.
            XmY largest = (XmY)acked[acked.Count - 1];
            // An RTT sample is taken only when the frame's largest number was newly acknowledged
            // here and at least one acked packet is ack-eliciting. For example, a packet sent at
            // 1000 with its ACK received at 1080 gives a sample of 80.
            if (largest.B == frame.b() && HasAckEliciting(acked)) {
                var ackDelay = 0;
                if (largest.V()) {
                    var delay = Xmj.p(frame.u, owner.ppy.U());
                    // The peer's reported delay is capped at ppy.Me().E.
                    ackDelay = (int)Math.Min(delay, owner.ppy.Me().E);
                }
                owner.ppz.U((int)(receiveTime - largest.G), ackDelay);
                if (owner.ppy.d()) {
                    owner.ppy.p(owner.ppz.ToString());
                }
            }

            // detect packet loss

            YtB lost = W();
            if (lost.Count > 0) {
                // Packet(s) was lost
                owner.ppy.JF(lost);
            }

            owner.ppy.JN(acked);

            Log("On receive ACK", acked, lost);

            return acked.Count > 0;
        }

        public XmY i() {
            // Removes and returns the lowest-numbered tracked packet with U set, or returns null
            // if there is none.
            var node = q.G();
            while (node != null) {
                var sent = (XmY)node.B;
                if (sent.U) {
                    q.M(node);
                    return sent;
                }
                node = node.R;
            }
            return null;
        }

        /// <summary>
        /// get acked packets
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public YtB W(Xmj frame) {
            // ackedPackets is reused, so anyone keeping the returned list will see it cleared by
            // the next call.
            ackedPackets.Clear();

            var zone = q.G();
            if (zone == null) return ackedPackets;
            var packet = (XmY)zone.B;

            // frame.Q holds low/high pairs with the highest pair first, so reading from the last
            // pair walks the ranges upward in step with q. Example: tracked packets 3, 4, 5 and 7
            // with Q = {7,7,3,4} acknowledge 3 and 4, skip 5, and then acknowledge 7.
            int index = frame.Q.Length - 2;
            while (zone != null && index >= 0) {
                long low = frame.Q[index];
                long high = frame.Q[index + 1];
                // The current packet is in the pair, so it and every following packet up to high
                // are taken, and that run is unlinked from q in one call.
                if (packet.B <= high && packet.B >= low) {
                    XFq.rIo first = zone;
                    XFq.rIo last = zone;
                    while (zone != null && packet.B <= high) {
                        ackedPackets.Add(packet);
                        last = zone;
                        zone = zone.R;
                        if (zone != null) {
                            packet = (XmY)zone.B;
                        }
                    }
                    q.l(first, last);
                    index -= 2;
                } else if (packet.B > high) {
                    index -= 2;
                } else {
                    // The packet is below the pair and stays unacknowledged, so skip forward to
                    // the first packet at or above low.
                    while (zone != null && packet.B < low) {
                        zone = zone.R;
                        if (zone != null) {
                            packet = (XmY)zone.B;
                        }
                    }
                }
            }

            return ackedPackets;
        }

        /// <summary>
        /// get lost packets
        /// </summary>
        /// <returns></returns>
        public YtB W()
        {
            // lostPackets is reused between calls like ackedPackets, and E is recomputed from
            // scratch on every run.
            lostPackets.Clear();
            E = 0;

            // The threshold is 1.125 times the larger of the two RTT values, truncated and at
            // least 1. For example, 80 gives 90, so at now = 1000 anything sent at or before 910
            // is lost.
            long pto = (long)(Xmp.o * Math.Max(owner.ppz.S(), owner.ppz.M()));
            pto = Math.Max(pto, 1);
            var LossDelay = Ytd.U() - pto;

            XFq.rIo zone = q.G();
            while (zone != null) {
                XFq.rIo currentZone = zone;
                XmY packet = (XmY)currentZone.B;
                zone = zone.R;

                // Packets above the largest acknowledged number are not judged here, and because q
                // is ascending the walk stops at the first one.
                if (packet.B > ppv) break;

                // Mark packet as lost, or set time when it should be marked
                if (packet.G <= LossDelay ||  // TIME_THRESHOLD
                ppv >= packet.B + 3  // PACKET_THRESHOLD: N initially set to 3 per spec
                ) {
                    // Packet-count example: with ppv at 10, packet 7 is lost because 10 >= 7 + 3,
                    // while packet 8 is not.
                    q.M(currentZone);
                    lostPackets.Add(packet);
                    if (packet.G <= LossDelay) {
                        if (owner.ppy.X()) owner.l("Packet lost detected: PktNum(" + packet.B + "), Reason: Time threshold exceed. "
                            + "SendTime(" + packet.G + "), LossTime(" + LossDelay + ")");
                    } else {
                        if (owner.ppy.X()) owner.l("Packet lost detected: PktNum(" + packet.B + "), Reason: Packet threshold exceed. "
                            + "CurrentAckedPacketNum(" + ppv + ")");
                    }
                    continue;
                }
                // A packet that is not lost yet pulls E to the earliest moment any remaining
                // packet would cross the threshold; for example, a packet sent at 950 with a
                // threshold of 90 gives 1040.
                if (E == 0) {
                    E = packet.G + pto;
                } else {
                    E = Math.Min(E, packet.G + pto);
                }
            }

            return lostPackets;
        }

        /// <summary>
        /// Any tracked packet counts, whatever its flags.
        /// </summary>
        public bool Q() {
            return q.G() != null;
        }
        /// <summary>
        /// remove and return the sent packets that carry frames of the given stream
        /// </summary>
        /// <param name="streamId"></param>
        /// <returns></returns>
        public YtB V(long streamId) {
            // Removes every tracked packet carrying at least one XFE frame whose U equals
            // streamId; these packets are returned and never reported as lost or acknowledged.
            YtB removed = new YtB();
            var zone = q.G();
            while (zone != null) {
                XFq.rIo current = zone;
                zone = zone.R;
                var sent = (XmY)current.B;
                YtB frames = sent.T().d();
                for (int i = 0; i < frames.Count; i++) {
                    XmV frame = (XmV)frames[i];
                    if (frame is XFE) {
                        XFE streamFrame = (XFE)frame;
                        if (streamFrame.U == streamId) {
                            removed.Add(sent);
                            q.M(current);
                            break;
                        }
                    }
                }
            }

            return removed;
        }

        private bool HasAckEliciting(YtB packets) {
            for (int i = 0; i < packets.Count; i++) {
                XmY sent = (XmY)packets[i];
                if (sent.U) return true;
            }
            return false;
        }

        private void Log(string title, YtB acked, YtB lost) {
            if (!owner.ppy.X()) return;
            string message = title;
            message += ", Acked Packets: [" + Join(acked) + "]";
            message += ", Loss Packets: [" + Join(lost) + "]";
            message += ", UnAcked Packets: [" + Join(q.d()) + "]";
            owner.l(message);
        }

        private string Join(YtB packets) {
            // A null or empty list prints as EMPTY.
            if (packets == null || packets.Count == 0) return "EMPTY";
            string text = "";
            for (int i = 0; i < packets.Count; i++) {
                XmY sent = (XmY)packets[i];
                if (i > 0) text += ",";
                text += sent.B;
            }
            return text;
        }

        /// <summary>
        /// Multiplier for the time threshold in W(); because it is static, changing it affects
        /// every space of every connection.
        /// </summary>
        public static double o = 1.125; // TIME_THRESHOLD = 9 / 8
    }
}
