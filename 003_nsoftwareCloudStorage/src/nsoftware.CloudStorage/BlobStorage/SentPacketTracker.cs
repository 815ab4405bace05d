namespace BlobStorage {
    using System;

    using System.Text;

    /// <summary>
    /// This tracks sent ack-eliciting packets of one packet number space, ordered by packet number.
    /// It detects acknowledgment and loss for them.
    /// </summary>
    internal sealed class SentPacketTracker {
        /// <summary> Time threshold for loss detection: 9/8 RTT </summary>
        /// <remarks>
        ///     RFC 9002: 6.1.2.  
        ///     Time Threshold
        /// </remarks>
        public static double TimeThresholdFactor = 1.125;

        /// <summary> The Sent Packets </summary>
        internal OrderedNodeList SentPackets = new OrderedNodeList();

        /// <summary> The Largest Acked Packet number </summary>
        internal long LargestAckedPacketNum = -1;

        /// <summary> The Largest Sent Packet number </summary>
        internal long LargestSentPacketNum = -1;

        /// <summary> The Loss Detection Timer </summary>
        internal long EarliestLossTime = 0;

        /// <summary> The Time of last ack-eliciting packet sent </summary>
        internal long LastAckElicitingSendTime = 0;

        /// <summary> The parent object </summary>
        private RecoveryManager manager = null;

        /// <summary> The cached list for tracking acknowledged packets. </summary>
        private ObjectList ackedPackets = new ObjectList();

        /// <summary> The cached list for tracking lost packets. </summary>
        private ObjectList lostPackets = new ObjectList();

        /// <summary>
        ///	Initialize the instance.
        /// </summary>
        /// <param name="c">the parent object we attached to</param>
        public SentPacketTracker(RecoveryManager c) {
            manager = c;
        }

        /// <summary>
        /// Track packet if it contains retransmittable data
        ///
        /// RFC 9002: A.5.  On Sending a Packet
        /// </summary>
        /// <param name="c">recently sent packet</param>
        public void OnPacketSent(QuicPacket2 c) {
            long d = c.GetPacketNumber();
            PacketInfo e = new PacketInfo(c, Clock.Now());
            // Packets are inserted by packet number, which the ACK walk and loss detection both
            // depend on.
            this.SentPackets.InsertOrdered(d, e);
            if (d > LargestSentPacketNum) LargestSentPacketNum = d;
            if (e.HasSpinBit) {
                if (e.IsRetransmittable) {
                    LastAckElicitingSendTime = e.Size;
                }

                manager.Connection.OnPacketAcked(e);
            }
        }

        /// <summary>
        /// Process an Acknowledgment frame.
        /// </summary>
        /// <param name="c">the Acknowledgment frame</param>
        /// <param name="d">Time the frame arrived</param>
        /// <returns>true if any sent packet was acknowledged</returns>
        public bool OnAckReceived(AckFrame2 c, long d) {
            long e = c.GetLargestAcked();
            // LargestAckedPacketNum only grows, and a reordered older ACK does not lower it.
            if (e > LargestAckedPacketNum) {
                LargestAckedPacketNum = e;
            }

            ObjectList f = this.TakeAckedPackets(c);
            if (f.Count == 0) return false;
            // The acked list is built in ascending order, so the last entry is the highest packet
            // number acknowledged by this frame.
            PacketInfo g = (PacketInfo)f[f.Count - 1];
            // An RTT sample is taken only when this frame newly acknowledges its own largest
            // packet number and at least one acknowledged packet was ack-eliciting.
            if (g.PacketNumber == c.GetLargestAcked() && ContainsRetransmittable(f)) {
                // largest packet is in the list and ack-eliciting, generate rtt sample
                int p = 0;
                // Ack delay is subtracted only for short-header packets, and it is capped at the
                // peer's MaxAckDelay. For all other packets, p stays 0.
                if (g.IsShortHeader()) {
                    long s = AckFrame2.FromEncodedDelay(c.AckDelay, manager.Connection.GetInitialMaxStreams());
                    p = (int)System.Math.Min(s, (long)manager.Connection.GetPeerTransportParameters().MaxAckDelay);
                }

                // The sample is the arrival time minus the value stored for the largest
                // acknowledged packet.
                manager.RttInfo.OnRttSample((int)(d - g.Size), p);
                if (manager.Connection.ShouldLogRtt()) manager.Connection.LogDebug(manager.RttInfo.ToString());
            }

            // Loss detection runs after the acked packets have been removed, so it works only on
            // packets still outstanding.
            ObjectList i = DetectLostPackets();
            if (i.Count > 0) {
                manager.Connection.RetransmitLostPackets(i);
            }

            manager.Connection.ProcessAckFrames(f);
            this.LogPackets("On receive ACK", f, i);
            return f.Count > 0;
        }

        /// <summary>
        /// Take the first retransmittable packet from the sent packets.
        /// </summary>
        /// <returns>the packet, or null if none</returns>
        public PacketInfo TakeRetransmittablePacket() {
            DoublyLinkedList2.ListNode c = this.SentPackets.GetHead();
            while (c != null) {
                PacketInfo d = (PacketInfo)c.value;
                // Packets are scanned in packet-number order, and only the first retransmittable
                // one is removed.
                if (!d.IsRetransmittable) {
                    c = c.next;
                    continue;
                }

                this.SentPackets.RemoveNode(c);
                return d;
            }

            return null;
        }

        /// <summary>
        /// Get the list of acked outgoing packets from an AckFrame.
        /// </summary>
        /// <param name="c">the received Ack frame which contains the Ack ranges</param>
        /// <returns>a list of acknowledged packets</returns>
        public ObjectList TakeAckedPackets(AckFrame2 c) {
            // The returned list is a shared field that is cleared on the next call. Callers must
            // finish using it before calling this method again.
            this.ackedPackets.Clear();
            DoublyLinkedList2.ListNode d = this.SentPackets.GetHead();
            if (d == null) return ackedPackets;
            PacketInfo e = (PacketInfo)d.value;
            // Ack ranges are stored highest first, so starting at the last pair walks them from
            // the lowest range upward. That matches the ascending order of SentPackets and lets a
            // single forward pass over the list serve every range.
            int f = c.AckRanges.Length - 2;
            while (d != null && !(f < 0)) {
                long i = c.AckRanges[f];
                long j = c.AckRanges[f + 1];
                // Case one: the current packet lies inside range [i, j].
                if (e.PacketNumber <= j && !(e.PacketNumber < i)) {
                    DoublyLinkedList2.ListNode m = d;
                    DoublyLinkedList2.ListNode p = d;
                    // Collect the run of consecutive sent packets up to j. m marks its first node
                    // and p its last, so the run is handed on in a single call. Since the ranges
                    // do not overlap, the next range can start no lower than the node d now points
                    // to.
                    while (d != null && !(e.PacketNumber > j)) {
                        this.ackedPackets.Add(e);
                        p = d;
                        d = d.next;
                        if (d != null) e = (PacketInfo)d.value;
                    }

                    this.SentPackets.ReplaceNode(m, p);
                    f -= 2;
                } else if (e.PacketNumber > j) {
                    f -= 2;
                } else {
                    // Case three: the packet is below the range, so it has not been acknowledged.
                    // Skip those nodes and leave them in SentPackets.
                    while (d != null && e.PacketNumber < i) {
                        d = d.next;
                        if (d != null) e = (PacketInfo)d.value;
                    }
                }
            }

            return this.ackedPackets;
        }

        /// <summary>
        /// Collected the lost packets.
        /// </summary>
        /// <returns>a list of lost packets</returns>
        public ObjectList DetectLostPackets() {
            // EarliestLossTime is rebuilt on every pass, and 0 means no packet is pending a
            // time-threshold loss. The returned list is a shared field, as in TakeAckedPackets.
            this.lostPackets.Clear();
            EarliestLossTime = 0;
            // The time threshold is 9/8 of the larger of latest and smoothed RTT. For example,
            // latest 80 and smoothed 100 give 112. The floor of 1 keeps a zero RTT from producing
            // a zero window.
            long c = (long)(TimeThresholdFactor * System.Math.Max(manager.RttInfo.GetLatestRtt(), manager.RttInfo.GetSmoothedRtt()));
            c = System.Math.Max(c, (long)1);
            // Packets whose stored send value is at or before d have exceeded the time threshold.
            long d = Clock.Now() - c;
            DoublyLinkedList2.ListNode e = this.SentPackets.GetHead();
            PacketInfo g;
            while (e != null) {
                // The walk advances e before removing f, so removing the current node does not
                // break it.
                DoublyLinkedList2.ListNode f = e;
                g = (PacketInfo)f.value;
                e = e.next;
                // SentPackets is ordered by packet number. Nothing above the largest acknowledged
                // number can be declared lost yet. While no ACK has arrived, LargestAckedPacketNum
                // is -1 and the loop stops at the first packet.
                if (g.PacketNumber > LargestAckedPacketNum) {
                    // sent packets are sorted by packet number, no need to go further
                    break;
                }

                // The packet threshold is 3. With largest acknowledged 10, packets 7 and below are
                // lost by count even when they are still inside the time window.
                if (g.Size <= d || LargestAckedPacketNum >= g.PacketNumber + 3) {
                    this.SentPackets.RemoveNode(f);
                    this.lostPackets.Add(g);
                    if (g.Size <= d) {
                        if (manager.Connection.ShouldLogLossDetection()) manager.LogRecovery("Packet lost detected: PktNum(" + g.PacketNumber.ToString() + "), Reason: Time threshold exceed. SendTime(" + g.Size.ToString() + "), LossTime(" + d.ToString() + ")");
                    } else {
                        if (manager.Connection.ShouldLogLossDetection()) manager.LogRecovery("Packet lost detected: PktNum(" + g.PacketNumber.ToString() + "), Reason: Packet threshold exceed. CurrentAckedPacketNum(" + LargestAckedPacketNum.ToString() + ")");
                    }
                } else {
                    // not lost, but might become lost later
                    // for SetLossDetectionTimer
                    if (EarliestLossTime == 0) {
                        // The packet becomes lost one threshold after its send value. The minimum
                        // over all survivors is the time the loss timer waits for.
                        EarliestLossTime = g.Size + c;
                    } else {
                        EarliestLossTime = System.Math.Min(EarliestLossTime, g.Size + c);
                    }
                }
            }

            return this.lostPackets;
        }

        public bool HasSentPackets() {
            return this.SentPackets.GetHead() != null;
        }

        /// <summary>
        /// Take the sent packets that carry data of a stream.
        /// </summary>
        /// <param name="c">the stream id</param>
        /// <returns>a list of removed packets</returns>
        public ObjectList TakeStreamPackets(long c) {
            ObjectList d = new ObjectList();
            DoublyLinkedList2.ListNode e = this.SentPackets.GetHead();
            while (e != null) {
                DoublyLinkedList2.ListNode f = e;
                // The walk advances e before any removal, so removing f does not stop it.
                e = e.next;
                PacketInfo g = (PacketInfo)f.value;
                ObjectList i = g.GetHeader().GetFrames();
                for (int j = 0; j < i.Count; j++) {
                    Frame2 k = (Frame2)i[j];
                    if (k is StreamFrame2) {
                        StreamFrame2 p = (StreamFrame2)k;
                        if (p.StreamId == c) {
                            d.Add(g);
                            this.SentPackets.RemoveNode(f);
                            // The break stops after the first matching frame, so a packet is added
                            // and removed only once.
                            break;
                        }
                    }
                }
            }

            return d;
        }

        private bool ContainsRetransmittable(ObjectList c) {
            for (int d = 0; d < c.Count; d++) {
                PacketInfo e = (PacketInfo)c[d];
                if (e.IsRetransmittable) return true;
            }

            return false;
        }

        private void LogPackets(string c, ObjectList d, ObjectList e) {
            if (!manager.Connection.ShouldLogLossDetection()) return;
            string f = c;
            f += ", Acked Packets: [" + this.FormatPacketNumbers(d) + "]";
            f += ", Loss Packets: [" + this.FormatPacketNumbers(e) + "]";
            f += ", UnAcked Packets: [" + this.FormatPacketNumbers(this.SentPackets.ToList()) + "]";
            manager.LogRecovery(f);
        }

        private string FormatPacketNumbers(ObjectList c) {
            // Null and empty lists both print EMPTY.
            if (c == null || c.Count == 0) return "EMPTY";
            string d = "";
            for (int f = 0; f < c.Count; f++) {
                PacketInfo g = (PacketInfo)c[f];
                if (f > 0) d += ",";
                d += g.PacketNumber.ToString();
            }

            return d;
        }
    }

    internal sealed partial class RecoveryManager {
        /// <summary>
        /// Sent Packet Ack Tracking
        /// </summary>
        private SentPacketTracker[] trackers;

        public long HandshakeStartTime;

        public long LastActivityTime;

        public long LastRetransmitTime;

        internal RttEstimator2 RttInfo;

        internal int PtoCount;

        internal long LossDetectionTime;

        /// <summary>
        /// Initialize the Send Manager.
        /// </summary>
        /// <param name="d">the connection</param>
        public RecoveryManager(QuicConnection d) {
            trackers = new SentPacketTracker[3];
            HandshakeStartTime = 0;
            LastActivityTime = 0;
            LastRetransmitTime = 0;
            this.Connection = null;
            RttInfo = null;
            PtoCount = 0;
            this.LossDetectionTime = 0;
            this.Connection = d;
            RttInfo = this.Connection.GetFlowLimiter();
            trackers[0] = new SentPacketTracker(this);
            trackers[1] = new SentPacketTracker(this);
            trackers[2] = new SentPacketTracker(this);
        }

        /// <summary>
        /// Track packet if it contains retransmittable data
        ///
        /// RFC 9002: A.5.  On Sending a Packet
        /// </summary>
        /// <param name="d">recently sent packet</param>
        public void OnPacketSent(QuicPacket2 d) {
            // Only ack-eliciting packets with a valid space are tracked. Because of this,
            // HasSentPackets doubles as "ack-eliciting data in flight".
            if (!d.HasAckElicitingFrame() || d.GetSpaceId() < 0) return;
            trackers[d.GetSpaceId()].OnPacketSent(d);
            // The timer is re-armed only for packets carrying frames other than ACK or
            // CONNECTION_CLOSE.
            if (d.HasNonAckOrCloseFrames()) {
                // Start or restart the ProbeTimeOut timer
                this.SetLossDetectionTimer();
            }
        }

        /// <summary>
        /// Process an Ack frame.
        /// The function will be called when Send Manager received a packet with Ack frame.
        ///
        /// RFC 9002: A.7.  On Receiving an Acknowledgment
        /// </summary>
        /// <param name="d">the Packet Number Space index</param>
        /// <param name="e">the Acknowledgment frame</param>
        /// <param name="f">time when the ack frame was received</param>
        public void OnAckReceived(int d, AckFrame2 e, long f) {
            bool i = trackers[d].OnAckReceived(e, f);
            // When nothing new was acknowledged, the TLS session, PtoCount and the timer are all
            // left unchanged.
            if (!i) return;
            // The TLS session is given the largest acknowledged number of sent packets, with true
            // marking the sending side.
            this.Connection.GetTlsSession().UpdatePacketNumber(d, true, trackers[d].LargestAckedPacketNum);
            if (this.Connection.IsReadyToSend()) {
                // https://ietf.org/archive/id/draft-ietf-quic-transport-34.html#section-8.1
                // a server could consider a client address validated if it has received
                // an acknowledgment for a packet that it sent
                PtoCount = 0;
            }

            // The timer is re-armed after every acknowledgment that removed packets.
            this.SetLossDetectionTimer();
        }

        /// <summary>
        /// Retrieve the first retransmittable packet from the unacknowledged packets list.
        /// </summary>
        /// <param name="d">the Packet Number Space index</param>
        /// <returns>an unacknowledged packet, null if none</returns>
        public PacketInfo DequeueRetransmittable(int d) {
            return trackers[d].TakeRetransmittablePacket();
        }

        /// <summary>
        /// Set Loss Detection Timer
        /// https://www.rfc-editor.org/rfc/rfc9002.html#name-setting-the-loss-detection-
        /// Get called after a packet got ack'ed, sent packets are discarded or set timeout.
        ///
        /// RFC 9002: A.8.  Setting the Loss Detection Timer
        /// </summary>
        public void SetLossDetectionTimer() {
            long[] d = GetEarliestLossTime();
            long e = d[0];
            // A pending time-threshold loss takes priority over PTO.
            if (e != 0) {
                this.LossDetectionTime = e;
                if (this.Connection.ShouldLogLossDetection()) this.LogRecovery("Update the LossDetectionTimer to " + this.LossDetectionTime.ToString() + "(Time Threshold Loss Detection)");
            }
            else if (!HasAckElicitingInFlight() && this.Connection.IsReadyToSend()) {
                // To avoid a deadlock if a client does not send ACK frames that the server can acknowledge during the handshake (e.g.,
                // if the client runs out of congestion window), data packets in the Application Data packet number space are not
                // considered to indicate handshake confirmation, as specified in [QUIC-TRANSPORT].
                // If no additional ack-eliciting packets arrive during this period
                // the client's loss detection mechanisms will not be activated and PTO will not be armed.
                this.LossDetectionTime = 0;
            }
            else {
                // This is reached only with something in flight or before IsReadyToSend, which
                // keeps GetPtoTimeAndSpace out of its throwing branch.
                long[] f = GetPtoTimeAndSpace();
                this.LossDetectionTime = f[0];
                if (this.Connection.ShouldLogLossDetection()) this.LogRecovery("Update the LossDetectionTimer to " + this.LossDetectionTime.ToString() + "(PTO count(" + PtoCount.ToString() + "))");
            }
        }

        /// <summary>
        /// The function will be called when Probe timeout.
        /// Detect Lost packets if the Loss Time is not null.
        ///
        /// RFC 9002: A.9.  On Timeout
        /// </summary>
        public void OnLossDetectionTimeout() {
            long[] d = GetEarliestLossTime();
            long e = d[0];
            int f = (int)d[1];
            // A nonzero loss time means that space's tracker must now report losses. An empty
            // result throws.
            if (e != 0) {
                ObjectList j = trackers[f].DetectLostPackets();
                if (j.Count == 0) throw new MailException("BUG: lossPackets.size() == 0");
                this.Connection.RetransmitLostPackets(j);
                if (this.Connection.ShouldLogLossDetection()) this.LogRecovery("Packets lost detected, Reason: Time threshold exceed.");
                this.SetLossDetectionTimer();
                return;
            }

            if (!HasAckElicitingInFlight()) {
                // The else-if branch in SetLossDetectionTimer disarms the timer in this state, so
                // reaching it here throws.
                if (this.Connection.IsReadyToSend()) throw new MailException("BUG: peerCompletedAddressValidation");
                if (this.HasHandshakeKeys()) {
                    // Send an anti-deadlock Handshake packet.
                    this.Connection.SetPtoCount(1, false);
                }
                else {
                    // Send an anti-deadlock Initial packet.
                    this.Connection.SetPtoCount(0, false);
                }
            }
            else {
                if (this.Connection.ShouldLogLossDetection()) this.LogRecovery("PTO timeout, Try to send one/two more packets");
                // https://www.rfc-editor.org/rfc/rfc9002.html#name-probe-timeout
                // When ack-eliciting packets in multiple packet number spaces are in flight,
                // the timer MUST be set to the earlier value of the Initial and Handshake packet
                // number spaces
                long[] v = GetPtoTimeAndSpace();
                this.Connection.SetPtoCount((int)v[1], true);
            }

            // Every PTO firing doubles the next PTO duration until an acknowledgment or a discard
            // resets PtoCount.
            PtoCount++;
            this.SetLossDetectionTimer();
        }

        /// <summary>
        /// Discard unacked packets in specified packet number space.
        /// </summary>
        /// <param name="d">Packet Number Space Index</param>
        /// <returns>the packets that has not been acked</returns>
        public ObjectList DiscardPacketSpace(int d) {
            // The application space must never be discarded, and asking for it throws.
            if (d == 2) throw new MailException("BUG: discard APP Packet Number Space");
            SentPacketTracker e = trackers[d];
            // The outstanding packets are returned to the caller, and the tracker starts over with
            // an empty list.
            ObjectList f = e.SentPackets.ToList();
            e.SentPackets = new OrderedNodeList();
            e.LastAckElicitingSendTime = 0;
            e.EarliestLossTime = 0;
            // Discarding a space resets the PTO backoff and re-arms the timer from the remaining
            // spaces.
            PtoCount = 0;
            this.SetLossDetectionTimer();
            return f;
        }

        /// <summary>
        /// Earliest Loss Time
        /// </summary>
        /// <returns>LossTime and Packet Number Space index</returns>
        private long[] GetEarliestLossTime() {
            // An EarliestLossTime of 0 means the space has none. The smallest nonzero value wins,
            // and ties go to the lower space.
            int d = 0;
            long e = trackers[0].EarliestLossTime;
            SentPacketTracker f = trackers[1];
            if (e == 0 || (f.EarliestLossTime != 0 && f.EarliestLossTime < e)) {
                d = 1;
                e = f.EarliestLossTime;
            }

            SentPacketTracker i = trackers[2];
            if (e == 0 || (i.EarliestLossTime != 0 && i.EarliestLossTime < e)) {
                d = 2;
                e = i.EarliestLossTime;
            }

            // When every space reports 0, the result is {0, 2}. Callers use the index only when
            // the time is nonzero.
            return new long[] { e, d };
        }

        /// <summary>
        /// Earliest PTO expiration time over the packet number spaces.
        /// </summary>
        /// <returns>PTO expiration time and Packet Number Space index</returns>
        private long[] GetPtoTimeAndSpace() {
            // The trackers are indexed by packet number space. Space 0 is used for Initial, 1 for
            // Handshake and 2 for application data.
            SentPacketTracker d = trackers[0];
            SentPacketTracker e = trackers[1];
            SentPacketTracker f = trackers[2];
            // PTO backs off exponentially with PtoCount. For example, a PTO duration of 300 with
            // PtoCount 2 gives 300 * 4 = 1200.
            long i = RttInfo.GetPtoDuration(0) * (1 << PtoCount);
            // With nothing in flight, the timer is armed from now. Callers must not reach this
            // branch once IsReadyToSend is true, or it throws.
            if (!HasAckElicitingInFlight()) {
                if (this.Connection.IsReadyToSend()) {
                    throw new MailException("BUG: peerCompletedAddressValidation");
                }
                else if (this.HasHandshakeKeys()) {
                    // Arm PTO from now when there are no packets in flight.
                    return new long[] { Clock.Now() + i, 1 };
                }
                else {
                    return new long[] { Clock.Now() + i, 0 };
                }
            }

            // j == 0 means no candidate yet. A later space replaces the current candidate only
            // with a positive, earlier time, so ties keep the lower space.
            long j = 0;
            int k = 0;
            if (d.HasSentPackets()) {
                long v = d.LastAckElicitingSendTime + i;
                if (j == 0 || (v > 0 && v < j)) {
                    j = v;
                    k = 0;
                }
            }

            if (e.HasSentPackets()) {
                long z = e.LastAckElicitingSendTime + i;
                if (j == 0 || (z > 0 && z < j)) {
                    j = z;
                    k = 1;
                }
            }

            // The application space is considered only while closing. It also adds the peer's
            // MaxAckDelay, scaled by the same backoff. If no space qualifies, {0, 0} is returned.
            if (this.Connection.IsClosing() && f.HasSentPackets()) {
                long ac = f.LastAckElicitingSendTime + i + this.Connection.GetPeerTransportParameters().MaxAckDelay * (1 << PtoCount);
                if (j == 0 || (ac > 0 && ac < j)) {
                    j = ac;
                    k = 2;
                }
            }

            return new long[] { j, k };
        }

        private bool HasHandshakeKeys() {
            return this.Connection.GetTlsSession().GetHandshakeReadKey() != null || this.Connection.GetTlsSession().GetHandshakeWriteKey() != null;
        }

        public bool HasAckElicitingInFlight() {
            return this.trackers[0].HasSentPackets() || this.trackers[1].HasSentPackets() || this.trackers[2].HasSentPackets();
        }

        public ObjectList TakeAppStreamPackets(long d) {
            return this.trackers[2].TakeStreamPackets(d);
        }

        public void LogRecovery(string d) {
            this.Connection.LogDebug("[Send Manager] " + d);
        }
    }

    /// <summary>
    /// This is the receive-side state of one packet number space. It records which packet numbers
    /// arrived and decides when to send an ACK frame.
    /// </summary>
    internal sealed class AckTracker {
        /// <summary>
        /// Indicates if an ACK frame needs to be sent.
        /// RFC 9000: 13.2.1/13.2.2  Sending ACK Frames.
        /// </summary>
        internal bool AckElicitingReceived;

        /// <summary>
        /// Indicates if an ACK frame is queued to be sent immediately.
        /// RFC 9000: 13.2.1/13.2.2  Sending ACK Frames.
        /// </summary>
        internal bool AckQueued;

        /// <summary>
        /// Counts the number of received ack-eliciting.
        /// </summary>
        internal int UnackedPacketCount;

        /// <summary>
        /// The time when the ack alarm fires.
        /// </summary>
        internal long AckAlarmTime;

        /// <summary>
        /// Acked packet numbers.
        /// RFC 9000: 13.2.3 Managing Ack Ranges.
        /// </summary>
        internal RangeSet AckRanges = new RangeSet();

        /// <summary>
        /// received largest number.
        /// RFC 9000: 13.2.3 Managing Ack Ranges.
        /// </summary>
        internal long LargestReceivedPacketNum;

        /// <summary>
        /// the time when the largest packet number was received.
        /// used to calculate ack delay when sending Ack frames
        /// </summary>
        internal long LargestReceivedTime;

        /// <summary>
        /// the last packet number accepted by this packet number space.
        /// used to discard received Packets.
        /// </summary>
        internal long MinAcceptedPacketNum;

        /// <summary>
        /// The default ack delay exponent.
        /// </summary>
        internal int AckDelayExponent = 3;

        /// <summary>
        /// The max delay for delayed ack
        /// </summary>
        internal long AckDelay = 0;

        /// <summary>
        /// The ack frame we recently sent. We need this for checking ack frame to be returned to us.
        /// </summary>
        internal AckFrame2 LastSentAckFrame = null;

        /// <summary>
        /// The receive manager we attached to.
        /// </summary>
        private AckManager manager = null;

        /// <summary>
        /// Initialize the Packet Number space with a Receive Manager.
        /// </summary>
        /// <param name="c">the receive manager who owns this</param>
        public AckTracker(AckManager c) {
            this.manager = c;
        }

        /// <summary>
        /// Called when recognized an packet.
        /// </summary>
        /// <param name="c">recognized packet</param>
        public void OnPacketReceived(QuicPacket2 c) {
            long d = c.GetPacketNumber();
            // Packets below MinAcceptedPacketNum are neither tracked nor acknowledged.
            if (d < MinAcceptedPacketNum) return;
            // This is evaluated against the last sent ACK frame, before the packet is added to
            // AckRanges.
            bool f = WasReportedMissing(d);
            // The >= means that a repeated largest number also refreshes LargestReceivedTime,
            // which the ack delay is measured from.
            if (d >= LargestReceivedPacketNum) {
                // https://www.rfc-editor.org/rfc/rfc9000.html#section-19.3
                // Packets can arrive out of order and the receiver uses ACK frames to inform the peer which packets were received and
                // which were considered lost.
                // An endpoint measures the delays intentionally introduced
                // between the time the packet with the largest packet number is received and the time an acknowledgment is sent. The
                // endpoint encodes this acknowledgment delay in the ACK Delay field of an ACK frame.
                // This allows the receiver of the ACK
                // to adjust for any intentional delays, which is important for getting a better estimate of the path RTT
                LargestReceivedPacketNum = d;
                LargestReceivedTime = Clock.Now();
            }

            bool g = AckRanges.AddPacketNumber(d); // Add a packet number value for tracking. Used when generate AckFrame
            bool j = c.HasAckElicitingFrame();
            // AckElicitingReceived is set only when AddPacketNumber returns true for an
            // ack-eliciting packet. QueueAck still runs for every ack-eliciting packet.
            if (g && j) {
                AckElicitingReceived = true;
            }

            if (j) {
                this.QueueAck(LargestReceivedTime, f);
            }
        }

        public void LogAckedPackets(long[] c) {
            // The subtraction runs even when logging is off. Ranges the peer has seen acknowledged
            // stop being tracked, so it must stay outside the logging check.
            ObjectList d = AckRanges.SubtractRanges(c);
            if (this.manager.Connection.ShouldLogReceivedPackets()) {
                StringBuilder g = new StringBuilder();
                g.Append("Acked Packets: ");
                for (int j = 0; j < d.Count; j += 2) {
                    g.Append("[" + d[j]?.ToString() + ", " + d[j + 1]?.ToString() + "]");
                }

                this.LogState(g.ToString());
            }
        }

        /// <summary>
        /// Before any ACK has been sent, every ack-eliciting packet queues one immediately. After
        /// that, an ACK is queued immediately on the second unacknowledged ack-eliciting packet, on
        /// a packet earlier reported missing, or on a fresh gap. Otherwise the alarm is armed.
        /// </summary>
        private void QueueAck(long c, bool d) {
            // https://ietf.org/archive/id/draft-ietf-quic-transport-34.html#name-generating-acknowledgements
            if (this.LastSentAckFrame == null) {
                if (!AckQueued) {
                    this.manager.LogReceiveManager("Queueing ACK because the first packet should be acknowledged.");
                }

                AckQueued = true;
            }
            else {
                // Once an ACK is queued, further packets change nothing until GenerateAck resets
                // the state.
                if (AckQueued) return;
                UnackedPacketCount++;
                if (d) {
                    AckQueued = true;
                }

                if (UnackedPacketCount >= 2) {
                    this.manager.LogReceiveManager("Queueing ACK because we have " + UnackedPacketCount.ToString() + " received after the last ACK");
                    AckQueued = true;
                }
                else if (AckAlarmTime == 0) {
                    // The alarm is armed only once, from the receive time of the first waiting
                    // packet. Later packets do not push it back.
                    AckAlarmTime = c + AckDelay;
                    this.manager.LogReceiveManager("Set ACK Alarm to " + AckAlarmTime.ToString());
                }

                if (this.HasNewMissingPackets()) {
                    AckQueued = true;
                }

                // A queued ACK is sent without waiting, so the alarm is cleared so that it does
                // not fire again.
                if (AckQueued) {
                    AckAlarmTime = 0;
                }
            }
        }

        /// <summary>
        /// Generate an acknowledgment frame
        /// </summary>
        /// <param name="c">true if for sending ack frame if the ack alarm timer should be checked</param>
        /// <returns>the acknowledgment frame</returns>
        public AckFrame2 GenerateAck(bool c) {
            // No ACK frame is built until an ack-eliciting packet has been recorded since the last
            // ACK.
            if (!AckElicitingReceived) return null;
            long d = Clock.Now();
            // When c is true, an ACK goes out only if one is queued or the alarm has expired. When
            // c is false, an ACK is built regardless.
            if (c) {
                if (!AckQueued && (AckAlarmTime == 0 || AckAlarmTime > d)) {
                    return null;
                }

                if (!AckQueued && AckAlarmTime != 0) {
                    this.manager.LogReceiveManager("Sending ACK because the ACK timer expired");
                }
            }

            AckFrame2 f = new AckFrame2();
            // The delay from receipt of the largest packet is encoded with AckDelayExponent. For
            // example, 5 with exponent 3 becomes 5 * 1000 / 8 = 625.
            f.AckDelay = (int)AckFrame2.ToEncodedDelay(d - LargestReceivedTime, AckDelayExponent);
            // The encoded delay is passed in only so that the frame size can be estimated.
            f.AckRanges = this.BuildAckRanges(f.AckDelay);
            // This frame becomes the reference for WasReportedMissing and HasNewMissingPackets,
            // and all queue state starts over.
            LastSentAckFrame = f;
            AckAlarmTime = 0;
            AckQueued = false;
            AckElicitingReceived = false;
            UnackedPacketCount = 0;
            return f;
        }

        /// <summary>
        /// Check if a packet number was reported missing in the last sent Ack frame.
        /// </summary>
        /// <param name="c">the packet number</param>
        private bool WasReportedMissing(long c) {
            if (this.LastSentAckFrame == null || c < MinAcceptedPacketNum) return false;
            // A number counts as reported missing only if it was below the largest number in the
            // last sent ACK and not covered by any of its ranges.
            return c < this.LastSentAckFrame.GetLargestAcked() && !(this.LastSentAckFrame.ContainsPacket(c));
        }

        /// <summary>
        /// This is true when the newest range starts past the last reported largest plus one and
        /// holds a single packet. For example, last largest 10 and newest range [13, 13] means 11
        /// and 12 are missing.
        /// </summary>
        private bool HasNewMissingPackets() {
            if (this.LastSentAckFrame == null) return false;
            RangeNode c = AckRanges.GetLastRange();
            return c != null && c.Start > this.LastSentAckFrame.GetLargestAcked() + 1 && c.GetLength() == 1;
        }

        private long[] BuildAckRanges(long c) {
            if (AckRanges.IsEmpty()) return new long[0];
            ObjectList d = AckRanges.GetRanges();
            long[] f = new long[d.Count * 2];
            int g = 0;
            // GetRanges is read from the end so that the newest range comes first, which is the
            // order AckFrame2 expects.
            for (int q = d.Count - 1; q >= 0; q--) {
                // newest range first
                RangeNode s = (RangeNode)d[q];
                f[g++] = s.Start;
                f[g++] = s.End;
            }

            int j = AckFrame2.CountFittingRanges(f, c);
            if (j * 2 == f.Length) return f; // all ranges are committed to the Ack frame
            // When not all ranges fit, the oldest ranges are dropped. They are also subtracted
            // from AckRanges, so they are never reported again. m[1] is the end of the newest
            // dropped range.
            long[] k = new long[j * 2];
            long[] m = new long[f.Length - (2 * j)];
            System.Array.Copy(f, 0, k, 0, j * 2);
            System.Array.Copy(f, j * 2, m, 0, f.Length - (j * 2));

            // discard old ack tracking range to keep a reasonable Ack Frame size
            AckRanges.SubtractRanges(m);
            // these ack packet number ranges are gone from the ack frame.
            this.manager.LogReceiveManager("The number of Ack ranges are too large, drop the Ack ranges below " + m[1].ToString());
            return k;
        }

        private void LogState(string c) {
            if (!this.manager.Connection.ShouldLogReceivedPackets()) return;
            StringBuilder d = new StringBuilder();
            if (c.Length > 0) d.Append(c + ", ");
            d.Append("LargestPacketNum: " + LargestReceivedPacketNum.ToString() + ", ");
            d.Append("LargestPacketRecvTime: " + LargestReceivedTime.ToString() + ", ");
            d.Append("Packet Num Ranges: ");
            ObjectList f = AckRanges.GetRanges();
            for (int k = 0; k < f.Count; k++) {
                RangeNode m = (RangeNode)f[k];
                d.Append("[" + m.Start.ToString() + ", " + m.End.ToString() + "]");
            }

            d.Append(",");
            this.manager.LogReceiveManager(d.ToString());
        }
    }

    internal sealed partial class AckManager {
        /// <summary>
        /// Received Packet Ack Tracking
        /// </summary>
        private AckTracker[] trackers;

        /// <summary>
        /// Initialize the Receive Manager.
        /// </summary>
        /// <param name="c">the connection</param>
        public AckManager(QuicConnection c) {
            trackers = new AckTracker[3];
            Connection = null;
            Connection = c;
            trackers[0] = new AckTracker(this);
            trackers[1] = new AckTracker(this);
            trackers[2] = new AckTracker(this);
        }

        /// <summary>
        /// Called when recognized an packet.
        /// </summary>
        /// <param name="c">recognized packet</param>
        public void OnPacketReceived(QuicPacket2 c) {
            // Packets with a negative space id are not tracked.
            if (c.GetSpaceId() < 0) return;
            trackers[c.GetSpaceId()].OnPacketReceived(c);
            // The TLS session is given the largest received number, with false marking the
            // receiving side.
            Connection.GetTlsSession().UpdatePacketNumber(c.GetSpaceId(), false, trackers[c.GetSpaceId()].LargestReceivedPacketNum);
        }

        /// <summary>
        /// Generate an acknowledgment frame
        /// </summary>
        /// <param name="c">the Packet Number Space index</param>
        /// <param name="d">true if for sending ack frame</param>
        /// <returns>the acknowledgment frame</returns>
        public AckFrame2 GenerateAck(int c, bool d) {
            AckFrame2 e = trackers[c].GenerateAck(d);
            return e;
        }

        /// <summary>
        /// Get the earliest ack alarmed
        /// </summary>
        /// <returns>the earliest ack alarm</returns>
        public long GetNextAckTime() {
            // An AckAlarmTime of 0 means no alarm. The smallest positive alarm across the three
            // spaces is returned, or 0 when none is set.
            long c = trackers[0].AckAlarmTime;
            long d = trackers[1].AckAlarmTime;
            long e = trackers[2].AckAlarmTime;
            long f = long.MaxValue;
            if (c > 0 && c < f) f = c;
            if (d > 0 && d < f) f = d;
            if (e > 0 && e < f) f = e;
            return f == long.MaxValue ? 0 : f;
        }

        /// <summary>
        /// Record the ack for the generated Ack frame got received by the peer.
        /// </summary>
        /// <param name="c">the Packet Number Space index</param>
        /// <param name="d">the received Ack frame which contains the Ack ranges</param>
        public void LogAckedRanges(int c, AckFrame2 d) {
            trackers[c].LogAckedPackets(d.AckRanges);
        }

        public void LogReceiveManager(string c) {
            Connection.LogDebug("[Receive Manager] " + c);
        }
    }

    internal sealed class VarIntBuffer2 : MessageBuffer {
        public VarIntBuffer2() {
        }

        public VarIntBuffer2(byte[] f) : base(f) {
        }

        /// <summary>
        /// Calculate Var-Length Integer Fields
        /// </summary>
        /// <param name="f">value to be encoded or decoded.</param>
        /// <returns>size of the bytes the value will have after an specified encode</returns>
        public static int GetVarIntLength(long f) {
            // Negative values cannot be encoded and throw.
            if (f < 0) throw new MailException(-1, "Failed to write variable length integer: " + f.ToString());
            // RFC 9000 17.1. Packet Formats
            if (f <= 63) return 1;
            if (f <= 16383) return 2;
            if (f <= 1073741823) return 4;
            if (f <= 4611686018427387903L) return 8;
            // Values above 4611686018427387903 (2^62 - 1) need more than 8 bytes. For those, -1 is
            // returned instead of throwing.
            return -1;
        }

        /// <summary>
        /// Write Variable-Length Integer Encoding
        /// </summary>
        /// <param name="f">variable length integer</param>
        public void WriteVarInt(long f) {
            if (f >= 0 && f <= 63) {
                // RFC: 17.1.  Packet Formats
                this.PutByte((byte)f);
            } else if (f >= 0 && f <= 16383) {
                // The top two bits hold the length: 01 for 2 bytes, 10 for 4 and 11 for 8. For
                // example, 300 (0x12C) is written as 0x41 0x2C.
                this.WriteByte((int)f >> 8 | 0x40);
                this.WriteByte((int)f & 0xFF);
            } else if (f >= 0 && f <= 1073741823) {
                this.WriteByte((int)(f >> 24 & 0xFF) | 0x80);
                this.WriteByte((int)(f >> 16 & 0xFF));
                this.WriteByte((int)(f >> 8 & 0xFF));
                this.WriteByte((int)(f & 0xFF));
            } else if (f >= 0 && f <= 4611686018427387903L) {
                this.WriteByte((int)(f >> 56 & 0xFF) | 0xC0);
                this.WriteByte((int)(f >> 48 & 0xFF));
                this.WriteByte((int)(f >> 40 & 0xFF));
                this.WriteByte((int)(f >> 32 & 0xFF));
                this.WriteByte((int)(f >> 24 & 0xFF));
                this.WriteByte((int)(f >> 16 & 0xFF));
                this.WriteByte((int)(f >> 8 & 0xFF));
                this.WriteByte((int)(f & 0xFF));
            } else {
                throw new MailException(-1, "Failed to write variable length integer.");
            }
        }

        /// <summary>
        /// For Length Fields (Using Var-Length Integer Encoding)
        /// </summary>
        /// <param name="f">length</param>
        public void WriteSizedVarInt(long f) {
            // The length prefix equals the number of bytes WriteVarInt will use for f, which is
            // what ReadSizedVarInt checks. For example, 300 is written as 0x02 0x41 0x2C.
            int g = 8;
            if (f >= 0 && f <= 63) g = 1;
            else if (f >= 0 && f <= 16383) g = 2;
            else if (f >= 0 && f <= 1073741823) g = 4;
            else if (f >= 0 && f <= 4611686018427387903L) g = 8;
            else throw new MailException(-1, "Invalid variable length integer.");
            this.WriteVarInt(g);
            this.WriteVarInt(f);
        }

        /// <summary>
        /// Read variable length integer and byte length info
        /// </summary>
        /// <param name="f">returned byte length</param>
        /// <returns>the value of the variable length integer</returns>
        public long ReadVarIntWithLength(int[] f) {
            long g = this.ReadByte() & 0xFF;
            // The top two bits select 1, 2, 4 or 8 bytes, and the remaining six bits form the top
            // of the value.
            int i = 1 << (int)((g & 0xC0) >> 6);
            g &= 0x3F;
            if (f != null && f.Length != 0) f[0] = i;
            // The first byte has already been consumed, so the 4-byte and 8-byte forms read 3 and
            // 7 more bytes.
            if (i == 1) return g;
            else if (i == 2) return (g << 8) | (this.ReadByte() & 0xFF);
            else if (i == 4) return (g << 24) | (this.ReadUInt24());
            else if (i == 8) return (g << 56) | (this.ReadUInt(7));
            else throw new MailException(-1, "Failed to decode variable length integer.");
        }

        /// <summary>
        /// Read variable length integer.
        /// </summary>
        /// <returns>the value of the variable length integer</returns>
        public long ReadVarInt() {
            return this.ReadVarIntWithLength(null);
        }

        /// <summary>
        /// Read length before variable length integer
        /// </summary>
        /// <returns>the value of the variable length integer</returns>
        public long ReadSizedVarInt() {
            int f = (int)ReadVarInt();
            int[] g = new int[1];
            long i = ReadVarIntWithLength(g);
            // Input whose prefix disagrees with the actual encoded length is rejected.
            if (f != g[0]) throw new MailException(-1, "Failed to decode length and variable length integer.");
            return i;
        }

        /// <summary>
        /// Write a variable length integer followed by a sized variable length integer.
        /// </summary>
        /// <param name="f">the first value</param>
        /// <param name="g">the sized value</param>
        public void WriteVarIntPair(long f, long g) {
            WriteVarInt(f);
            this.WriteSizedVarInt(g);
        }

        /// <summary>
        /// Write bytes prefixed with their length.
        /// </summary>
        /// <param name="f">the bytes</param>
        public void WriteLengthPrefixedBytes(byte[] f) {
            // length first
            this.WriteVarInt(f.Length);
            // An empty array writes only the length 0.
            if (f.Length != 0) {
                this.WriteBytes(f);
            }
        }

        public override void Reset() {
            position = 0;
            count = 0;
        }
    }

    internal class Frame2 {
        /// <summary>
        /// Frame Type.
        /// </summary>
        protected internal int FrameType = -1;

        /// <summary>
        /// Frame Type.
        /// </summary>
        /// <returns>type of this frame</returns>
        public int GetFrameType() {
            return FrameType;
        }

        /// <summary>
        /// Ask if this frame is ack-eliciting.
        /// </summary>
        /// <returns>true if ack-eliciting</returns>
        public virtual bool IsAckEliciting() {
            // Every frame counts as ack-eliciting unless it overrides this method. Here only
            // PADDING and ACK do so.
            return true;
        }

        /// <summary>
        /// Parse a frame from bytes.
        /// </summary>
        /// <param name="c">bytes in packet</param>
        public virtual void Decode(VarIntBuffer2 c) {
        }

        /// <summary>
        /// Serialize a frame to bytes.
        /// </summary>
        /// <param name="c">bytes in packet</param>
        public virtual void Encode(VarIntBuffer2 c) {
        }

        /// <summary>
        /// Datagram size of this frame.
        /// </summary>
        /// <returns>the size of this frame in bytes</returns>
        public virtual int GetEncodedSize() {
            // The size is found by encoding into a scratch buffer, so this costs a full encode.
            VarIntBuffer2 c = new VarIntBuffer2();
            this.Encode(c);
            return c.GetLength();
        }

        /// <summary>
        /// Select type of Message Frame
        /// </summary>
        /// <param name="c">the type manifested as a number</param>
        /// <returns>the frame</returns>
        public static Frame2 CreateFrame(int c) {
            Frame2 d = null;
            // Type RFC: 12.4  Frames and Frame Types.
            switch (c) {
            case 0: d = new PaddingFrame2 (); break;
            // PADDING (i)
            case 1: d = new PingFrame2(); break;
            // PING (i))
            case 2:
            case 3: d = new AckFrame2(); break;
            // ACK (i)
            case 4: d = new ResetStreamFrame2(); break;
            // RESET_STREAM (i)
            case 5: d = new StopSendingFrame2(); break;
            // STOP_SENDING (i)
            case 6: d = new CryptoFrame2(); break;
                // CRYPTO (i)
            case 7: d = new NewTokenFrame2(); break;
            // NEW_TOKEN (i)
            case 8:
            // Types 0x08 to 0x0f are all STREAM. The low three bits are flags read by HasOffset,
            // HasLength and IsFinished.
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15: d = new StreamFrame2(); break;
            // STREAM (i)
            case 16: d = new MaxDataFrame2(); break;
            // MAX_DATA (i)
            case 17: d = new MaxStreamDataFrame2(); break;
            // MAX_STREAM_DATA (i)
            case 18:
            case 19: d = new MaxStreamsFrame2(); break;
            // MAX_STREAMS (i)
            case 20: d = new DataBlockedFrame2(); break;
            // DATA_BLOCKED (i)
            case 21: d = new StreamDataBlockedFrame2(); break;
            // STREAM_DATA_BLOCKED (i)
            case 22:
            case 23: d = new StreamsBlockedFrame2(); break;
            // STREAMS_BLOCKED (i)
            case 24: d = new NewConnectionIdFrame2(); break;
            // NEW_CONNECTION_ID (i)
            case 25: d = new RetireConnectionIdFrame2(); break;
            // RETIRE_CONN_ID (i)
            case 26: d = new PathChallengeFrame2(); break;
            // PATH_CHALLENGE (i)
            case 27: d = new PathResponseFrame2(); break;
            // PATH_RESPONSE (i)
            case 29: d = new ConnectionCloseFrame2(29); break;
            // CONNECTION_CLOSE (i)]
            case 28: d = new ConnectionCloseFrame2(28); break;
            // CONNECTION_CLOSE (i)]
            case 30: d = new HandshakeDoneFrame2(); break;
            // HANDSHAKE DONE (i)
            default: d = new Frame2(); break; // unknown;
            }

            // FrameType is set after construction, so variant type values such as 0x03, 0x13, 0x17
            // and the STREAM flag bits survive for Decode and Encode.
            d.FrameType = c;
            return d;
        }

        /// <summary>
        /// Translate bytes into a list of Frames.
        /// </summary>
        /// <param name="c">frames in bytes</param>
        /// <returns>list of frames</returns>
        public static ObjectList ParseFrames(byte[] c) {
            ObjectList d = new ObjectList();
            VarIntBuffer2 f = new VarIntBuffer2(c);
            while (f.GetRemaining() > 0) {
                // The type is read as a single byte. All types handled by CreateFrame are below
                // 64, so their varint form is one byte.
                int g = f.ReadByte();
                Frame2 i = Frame2.CreateFrame(g);
                // Decode starts after the type byte. A type without a matching class decodes as a
                // base Frame2, which reads nothing.
                i.Decode(f);
                d.Add(i);
            }

            return d;
        }
    }

    internal sealed class PaddingFrame2 : Frame2 {
        /// <summary>
        /// A row of Padding
        /// </summary>
        /// <remarks>
        /// RFC 9000: 19.1  PADDING Frames
        /// </remarks>
        public int PaddingLength;

        public PaddingFrame2() {
            PaddingLength = 1;
            FrameType = 0x00;
        }

        public PaddingFrame2(int c) {
            PaddingLength = c; FrameType = 0x00;
        }

        public override bool IsAckEliciting() {
            return false;
        }

        /// <summary>
        /// The type byte, itself a zero, was already consumed. Only the zero bytes after it are
        /// counted.
        /// </summary>
        public override void Decode(VarIntBuffer2 c) {
            // code == 0
            int d = c.GetPosition();
            int f = d;
            // ignore all valid paddings
            while (f < c.GetLength() && c.GetByteAt(f) == 0) f++;
            c.SetPosition(f);
            this.PaddingLength = f - d;
        }

        public override void Encode(VarIntBuffer2 c) {
            // PaddingLength zero bytes are written, with no separate type byte.
            byte[] d = new byte[this.PaddingLength];
            for (int f = 0; f < d.Length; f++) d[f] = 0;
            c.WriteBytes(d);
        }

        public override string ToString() {
            return "PADDING: (" + PaddingLength.ToString() + ")";
        }
    }

    internal sealed class PingFrame2 : Frame2 {
        /// <summary>
        /// Extra row of PING (i)
        /// </summary>
        public PingFrame2() {
            FrameType = 0x01;
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x01);
        }

        public override string ToString() {
            return "PING:";
        }
    }

    internal sealed class AckFrame2 : Frame2 {
        /// <summary>
        /// ACK Frame (i)
        /// </summary>
        public int AckDelay;
        public long[] AckRanges;

        public AckFrame2() {
            base.FrameType = 0x02;
        }

        public override bool IsAckEliciting() {
            return false;
        }

        public override void Decode(VarIntBuffer2 d) {
            // AckRanges != null && AckRanges.Length % 2 = 0
            // [0; 1] is the highest range
            long f = d.ReadVarInt();
            AckDelay = (int)d.ReadVarInt();
            int g = (int)d.ReadVarInt();
            int i = (int)d.ReadVarInt();
            AckRanges = new long[2 + g * 2];
            // The first range is [largest - firstRange, largest]. For example, largest 100 with
            // first range 5 gives [95, 100].
            long j = f - i;
            AckRanges[0] = j;
            AckRanges[1] = f;
            for (int k = 1; k <= g; k++) {
                int m = (int)d.ReadVarInt();
                int p = (int)d.ReadVarInt();
                // Each gap is counted as the number of missing packets minus one, hence the - 2.
                // Continuing the example, gap 3 and range 2 give f = 95 - 3 - 2 = 90 and j = 88,
                // so the next range is [88, 90].
                f = j - m - 2;
                j = f - p;
                AckRanges[k * 2] = j;
                AckRanges[k * 2 + 1] = f;
            }

            // Type 0x03 carries three trailing ECN counts. They are read so the buffer stays
            // aligned and are then discarded.
            if (FrameType == 0x03) {
                // ECN counts: ECT0, ECT1, ECN-CE
                d.ReadVarInt();
                d.ReadVarInt();
                d.ReadVarInt();
            }
        }

        public override void Encode(VarIntBuffer2 d) {
            // Encoding (RFC 9000 Chapter 19.3)
            d.WriteByte(0x02);
            // Only type 0x02 is written, so no ECN counts are sent. AckRanges[1] must hold the
            // largest acknowledged number.
            d.WriteVarInt(AckRanges[1]);
            d.WriteVarInt(AckDelay);
            d.WriteVarInt(AckRanges.Length / 2 - 1);
            d.WriteVarInt((int)(AckRanges[1] - AckRanges[0]));
            for (int f = 2; f < AckRanges.Length; f += 2) {
                // This is the inverse of Decode. With [95, 100] followed by [88, 90], gap = 95 -
                // 90 - 2 = 3 and length = 90 - 88 = 2.
                long g = AckRanges[f - 2] - AckRanges[f + 1] - 2;
                long i = AckRanges[f + 1] - AckRanges[f];
                d.WriteVarInt(g);
                d.WriteVarInt(i);
            }

        }

        public override string ToString() {
            string d = "";
            if (AckRanges.Length != 0) {
                for (int g = 0; g < AckRanges.Length; g += 2) {
                    d += "[" + AckRanges[g].ToString() + "," + AckRanges[g + 1].ToString() + "] ";
                }
            }

            return "ACK: (AckDelay: " + AckDelay.ToString() + ", AckRangeCount:" + (AckRanges.Length / 2).ToString() + ", AckRanges:" + d + ")";
        }

        /// <summary>
        /// Max Ack Ranges given by number of packet.
        /// </summary>
        /// <remarks>
        /// RFC 9000: 13.2.3 Managing Ack Ranges.
        /// </remarks>
        /// <param name="d">the acked ranges to commit in ack frame</param>
        /// <param name="f">the ack delay</param>
        /// <returns>the number of ranges that fit in the ack frame</returns>
        public static int CountFittingRanges(long[] d, long f) {
            // Build the largest Ack Frame
            int g = 1 + VarIntBuffer2.GetVarIntLength(d[1]) + VarIntBuffer2.GetVarIntLength(f) + 8 + VarIntBuffer2.GetVarIntLength((int)(d[1] - d[0]));
            // i counts the ranges that fit, starting with the first range, which is always
            // included. The range whose gap and length bring the total to 1200 or more is not
            // counted, so the result is never below 1.
            int i = 1;
            for (int j = 2; j < d.Length; j += 2) {
                long k = d[j - 2] - d[j + 1] - 2;
                long m = d[j + 1] - d[j];
                g += VarIntBuffer2.GetVarIntLength(k);
                g += VarIntBuffer2.GetVarIntLength(m);
                if (g >= 1200) {
                    break;
                }

                i++;
            }

            return i;
        }

        /// <summary>
        /// Largest Acknowledged
        /// </summary>
        /// <returns>largest acknowledged</returns>
        public long GetLargestAcked() {
            return AckRanges[1]; // RFC 9000: 19.3.  ACK Frames
        }

        /// <summary>
        /// Encode Ack Delay
        /// </summary>
        /// <param name="d">raw ack delay value</param>
        /// <param name="f">the ack delay exponent</param>
        /// <returns>the encoded value</returns>
        public static long ToEncodedDelay(long d, int f) {
            // Integer division truncates. For example, an input of 1 with exponent 3 gives 1000 /
            // 8 = 125.
            return (d * 1000) / (1 << f); // RFC 9000: 19.3.  ACK Frames
        }

        /// <summary>
        /// Decode Ack Delay
        /// </summary>
        /// <param name="d">encoded ack delay value</param>
        /// <param name="f">the ack delay exponent</param>
        /// <returns>the decoded value</returns>
        public static long FromEncodedDelay(long d, int f) {
            // This is the inverse of ToEncodedDelay. For example, 625 with exponent 3 gives 625 *
            // 8 / 1000 = 5.
            return (d * (1 << f)) / 1000;
        }

        /// <summary>
        /// Determine if a packet number has been acknowledged.
        /// </summary>
        /// <param name="d">the packet number</param>
        /// <returns>true if the packet is acknowledged</returns>
        public bool ContainsPacket(long d) {
            // Ranges are ordered highest first. Once d is above the end of the current range, no
            // later and lower range can contain it.
            for (int f = 0; f < AckRanges.Length; f += 2) {
                long g = AckRanges[f];
                long i = AckRanges[f + 1];
                if (d >= g && d <= i) return true;
                // ranges are sorted by numerical value
                if (d > i) return false;
            }

            return false;
        }
    }

    internal sealed class ResetStreamFrame2 : Frame2 {
        /// <summary>
        /// A Reset Stream Frame
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.4 RESET_STREAM Frames.
        /// </remarks>
        public long StreamId;

        public long AppErrorCode;

        public long FinalSize;

        public ResetStreamFrame2() {
            FrameType = 0x04;
        }

        public ResetStreamFrame2(long c, long d, long f) {
            FrameType = 0x04;
            this.StreamId = c;
            this.AppErrorCode = d;
            this.FinalSize = f;
        }

        public override void Decode(VarIntBuffer2 c) {
            // code == 0x04
            this.StreamId = c.ReadVarInt(); // id
            this.AppErrorCode = c.ReadVarInt(); // error code
            this.FinalSize = c.ReadVarInt(); // final size
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x04);
            c.WriteVarInt(this.StreamId);
            c.WriteVarInt(this.AppErrorCode);
            c.WriteVarInt(this.FinalSize);
        }

        public override string ToString() {
            return "RESET_STREAM: (StreamId: " + this.StreamId.ToString() + ", AppErrorCode: " + this.AppErrorCode.ToString() + ", FinalSize: " + FinalSize.ToString() + ")";
        }
    }

    internal sealed class StopSendingFrame2 : Frame2 {
        /// <summary>
        /// ForceStopStream Packet.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.5 STOP_SENDING Frames.
        /// </remarks>
        public long StreamId;
        public long AppErrorCode;

        public StopSendingFrame2() {
            FrameType = 0x05;
        }

        public StopSendingFrame2(long c, long d) {
            FrameType = 0x05;
            this.StreamId = c;
            this.AppErrorCode = d;
        }

        public override void Decode(VarIntBuffer2 c) {
            this.StreamId = c.ReadVarInt(); // StreamId
            this.AppErrorCode = c.ReadVarInt(); // AppErrorCode
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x05);
            c.WriteVarInt(this.StreamId);
            c.WriteVarInt(this.AppErrorCode);
        }

        public override string ToString() {
            return "STOP_SENDING: (StreamId: " + this.StreamId.ToString() + ", AppErrorCode: " + AppErrorCode.ToString() + ")";
        }
    }

    internal sealed class CryptoFrame2 : Frame2 {
        /// <summary>
        /// TLS handshake and cryptographic setup (i)
        /// </summary>
        public long Offset;
        public byte[] Data;

        public CryptoFrame2() {
            FrameType = 0x06;
        }

        public CryptoFrame2(long c, byte[] d) {
            FrameType = 0x06;
            Offset = c;
            this.Data = d;
        }

        public override void Decode(VarIntBuffer2 c) {
            Offset = c.ReadVarInt();
            long d = c.ReadVarInt();
            // The length is narrowed to int before reading.
            this.Data = c.ReadBytes((int)d);
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x06);
            c.WriteVarInt(Offset);
            c.WriteLengthPrefixedBytes(this.Data);
        }

        public override string ToString() {
            return "CRYPTO: (Offset: " + Offset.ToString() + ", Length: " + Data.Length.ToString() + ")";
        }
    }

    internal sealed class NewTokenFrame2 : Frame2 {
        /// <summary>
        /// Retransmission Token (i)
        /// </summary>
        public byte[] Token;

        public NewTokenFrame2() {
            base.FrameType = 0x07;
        }

        public override void Decode(VarIntBuffer2 c) {
            int d = (int)c.ReadVarInt(); // length
            Token = c.ReadBytes(d);
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x07);
            c.WriteLengthPrefixedBytes(Token);
        }

        public override string ToString() {
            return "NEW_TOKEN: (TokenLen: " + Token.Length.ToString() + ", Token: " + TokenUtil.ToHex(Token) +")";
        }
    }

    internal sealed class StreamFrame2 : Frame2 {
        public long StreamId;
        public long Offset;
        public int DataLength;
        public byte[] Data;

        public StreamFrame2() {
            base.FrameType = 0x08;
        }

        public StreamFrame2(long c, long d, int f, byte[] g, bool i) {
            this.StreamId = c;
            base.FrameType = 0x08;
            // A negative offset or length means the field is omitted, and only non-negative values
            // set the OFF (0x04) and LEN (0x02) bits.
            if (d >= 0) base.FrameType |= 0x04;
            if (f >= 0) base.FrameType |= 0x02;
            if (i) base.FrameType |= 0x01;
            this.Offset = d;
            DataLength = f;
            this.Data = g;
        }

        public bool HasOffset() {
            return (base.FrameType & 0x04) > 0;
        }

        public bool HasLength() {
            return (base.FrameType & 0x02) > 0;
        }

        public bool IsFinished() {
            return (base.FrameType & 0x01) > 0;
        }

        public void SetFinished(bool c) {
            if (c) {
                base.FrameType |= 0x01;
            }
            else {
                // unchecked lets the inverted mask be applied as an int, which clears only the FIN
                // bit.
                base.FrameType &= unchecked(~0x01);
            }
        }

        public override void Decode(VarIntBuffer2 c) {
            StreamId = c.ReadVarInt();
            // A missing offset is read as 0.
            Offset = HasOffset() ? c.ReadVarInt() : 0;
            // Without the LEN bit, DataLength is -1 and the data runs to the end of the buffer.
            DataLength = HasLength() ? (int)c.ReadVarInt() : -1;
            if (DataLength >= 0) this.Data = c.ReadBytes(DataLength);
            else this.Data = c.ReadRemainingBytes();
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(base.FrameType);
            c.WriteVarInt(this.StreamId);
            // Encode follows the same sign rule as the constructor, so it matches the flag bits
            // only when they were set that way.
            if (Offset >= 0) c.WriteVarInt(this.Offset);
            if (DataLength >= 0) c.WriteVarInt(DataLength);
            c.WriteBytes(this.Data);
        }

        public override string ToString() {
            return "STREAM: (StreamID: " + this.StreamId.ToString() + (StreamId + Offset >= 0 ? ", Offset: " + this.Offset.ToString() : "") + ", Length: " + this.Data.Length.ToString() + (this.IsFinished() ? ", Finished" : "") + ")";
        }
    }

    internal sealed class MaxDataFrame2 : Frame2 {
        /// <summary>
        /// An announcement of MaximumData allowed by the remote party over a whole connection, application only.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.9  MAX_DATA Frames.
        /// </remarks>
        public long MaxData;

        public MaxDataFrame2() {
            FrameType = 0x10;
        }

        public MaxDataFrame2(long c) {
            FrameType = 0x10;
            this.MaxData = c;
        }

        public override void Decode(VarIntBuffer2 c) {
            // Type == 16
            MaxData = c.ReadVarInt();
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x10);
            c.WriteVarInt(this.MaxData);
        }

        public override string ToString() {
            return "MAX_DATA: (MaxData: " + this.MaxData.ToString() + ")";
        }
    }

    internal sealed class MaxStreamDataFrame2 : Frame2 {
        /// <summary>
        /// An announcement of the maximum data allowed by the remote party on a single stream.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.10  MAX_STREAM_DATA Frames.
        /// </remarks>
        public long StreamId;
        public long MaxStreamData;

        public MaxStreamDataFrame2() {
            FrameType = 0x11;
        }

        public MaxStreamDataFrame2(long c, long d) {
            FrameType = 0x11;
            this.StreamId = c;
            this.MaxStreamData = d;
        }

        public override void Decode(VarIntBuffer2 c) {
            this.StreamId = c.ReadVarInt();
            this.MaxStreamData = c.ReadVarInt();
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x11);
            c.WriteVarInt(this.StreamId);
            c.WriteVarInt(this.MaxStreamData);
        }

        public override string ToString() {
            return "MAX_STREAM_DATA: (StreamID: " + StreamId.ToString() + ", MaxStreamData: " + this.MaxStreamData.ToString() + ")";
        }
    }

    internal sealed class MaxStreamsFrame2 : Frame2 {
        /// <summary>
        /// An announcement of MaximumStreams allowed by the remote party over a whole connection, bidirection and unidirection.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.11  MAXSTREAMS Frames.
        /// </remarks>
        public long MaxStreams;

        public MaxStreamsFrame2() {
            base.FrameType = 0x12;
        }

        public override void Decode(VarIntBuffer2 c) {
            MaxStreams = c.ReadVarInt();

        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(base.FrameType);
            c.WriteVarInt(this.MaxStreams);
        }

        public override string ToString() {
            return "MAX_STREAMS: (MaxStreams: " + MaxStreams.ToString() + ")";
        }
    }

    internal sealed class DataBlockedFrame2 : Frame2 {
        /// <summary>
        /// A notification that sending is blocked by connection-level flow control.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.12  DATA_BLOCKED Frames.
        /// </remarks>
        public long MaximumData;

        public DataBlockedFrame2() {
            FrameType = 0x14;
        }

        public DataBlockedFrame2(long c) {
            FrameType = 0x14;
            this.MaximumData = c;
        }

        public override void Decode(VarIntBuffer2 c) {
            this.MaximumData = c.ReadVarInt();
        }

        public override void Encode(VarIntBuffer2 c) {
            // ID = 0x14
            c.WriteByte(0x14);
            c.WriteVarInt(this.MaximumData);
        }

        public override string ToString() {
            return "DATA_BLOCKED: (Maximum Data: " + this.MaximumData.ToString() + ")";
        }
    }

    internal sealed class StreamDataBlockedFrame2 : Frame2 {
        /// <summary>
        /// A notification that sending is blocked by stream-level flow control.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.13  STREAM_DATA_BLOCKED Frames.
        /// </remarks>
        public long StreamId;
        public long MaxStreamData;

        public StreamDataBlockedFrame2() {
            FrameType = 0x15;
        }

        public StreamDataBlockedFrame2(long c, long d) {
            FrameType = 0x15;
            this.StreamId = c;
            this.MaxStreamData = d;
        }

        public override void Decode(VarIntBuffer2 c) {
            this.StreamId = c.ReadVarInt();
            this.MaxStreamData = c.ReadVarInt();
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x15);
            c.WriteVarInt(this.StreamId);
            c.WriteVarInt(this.MaxStreamData);
        }

        public override string ToString() {
            return "STREAM_DATA_BLOCKED: (StreamID: " + StreamId.ToString() + ", MaxStreamData: " + this.MaxStreamData.ToString() + ")";
        }
    }

    internal sealed class StreamsBlockedFrame2 : Frame2 {
        /// <summary>
        /// A notification that opening streams is blocked by the stream limit.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.14  STREAMS_BLOCKED Frames.
        /// </remarks>
        public long MaxStreams;

        public StreamsBlockedFrame2() {
            base.FrameType = 0x16;
        }

        public override void Decode(VarIntBuffer2 c) {
            MaxStreams = c.ReadVarInt();
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(base.FrameType);
            c.WriteVarInt(this.MaxStreams);
        }

        public override string ToString() {
            // Type 0x16 is the bidirectional form, and any other type reports false.
            return "STREAMS_BLOCKED: (MaxStreams: " + MaxStreams.ToString() + ", Bidirectional: " + (base.FrameType == 0x16 ).ToString() + ")";
        }
    }

    internal sealed class NewConnectionIdFrame2 : Frame2 {
        /// <summary>
        /// An announcement of connection IDs that can be used to route inbound packets back to the sender, application only.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.15  NEW_CONNECTION_ID Frames.
        /// </remarks>
        public long SequenceNumber;
        public long RetirePriorTo;
        public byte[] ConnectionId;
        public byte[] StatelessResetToken;

        public NewConnectionIdFrame2() {
            base.FrameType = 0x18;
        }

        public override void Decode(VarIntBuffer2 c) {
            SequenceNumber = c.ReadVarInt();
            RetirePriorTo = c.ReadVarInt();
            // The connection ID length is a single byte, not a varint.
            int d = c.ReadByte() & 0xFF;
            ConnectionId = c.ReadBytes(d);
            // The stateless reset token is always 16 bytes.
            StatelessResetToken = c.ReadBytes(16);
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x18);
            c.WriteVarInt(SequenceNumber);
            c.WriteVarInt(RetirePriorTo);
            c.WriteByte(ConnectionId.Length);
            c.WriteBytes(ConnectionId);
            c.WriteBytes(StatelessResetToken);
        }

        public override string ToString() {
            return "NEW_CONN_ID: (SeqNum: " + SequenceNumber.ToString() + ", RetirePriorTo: " + RetirePriorTo.ToString() + ", ConnId: " + TokenUtil.ToHex(this.ConnectionId) +")";
        }
    }

    internal sealed class RetireConnectionIdFrame2 : Frame2 {
        /// <summary>
        /// A message of packet number to be retired.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.16 RETIRE_CONNECTION_ID Frames.
        /// </remarks>
        public long SequenceNumber;

        public RetireConnectionIdFrame2() {
            FrameType = 0x19;
        }

        public override void Decode(VarIntBuffer2 c) {
            SequenceNumber = c.ReadVarInt();
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x19);
            c.WriteVarInt(SequenceNumber);
        }

        public override string ToString() {
            return "RETIRE_CONN_ID: (PkNum: " + SequenceNumber.ToString() + ")";
        }
    }

    internal sealed class PathChallengeFrame2 : Frame2 {
        /// <summary>
        /// Data sent to check reachability of the peer on a path.
        /// </summary>
        /// <remarks>
        ///     RFC 9000 19.17  PATH_CHALLENGE Frames.
        ///     RFC 9000 19.18  PATH_RESPONSE Frames.
        /// </remarks>
        public byte[] Data;

        public PathChallengeFrame2() {
            FrameType = 0x1a;
        }

        public override void Decode(VarIntBuffer2 c) {
            // The data is always 8 bytes.
            this.Data = c.ReadBytes(8);
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x1a);
            c.WriteBytes(this.Data);
        }

        public override string ToString() {
            return "PATH_CHALLENGE: (Data: " + TokenUtil.ToHex(this.Data) +")";
        }
    }

    internal sealed class PathResponseFrame2 : Frame2 {
        public byte[] Data;

        public PathResponseFrame2() {
            base.FrameType = 0x1b;
        }

        public override void Decode(VarIntBuffer2 c) {
            this.Data = c.ReadBytes(8);
        }

        public override void Encode(VarIntBuffer2 c) {
            c.WriteByte(0x1b);
            c.WriteBytes(this.Data);
        }

        public override string ToString() {
            return "PATH_RESPONSE: (Data: " + TokenUtil.ToHex(this.Data) +")";
        }
    }
}
