using System;

namespace BlobStorage {
    internal sealed partial class CongestionController2 {
        /// <summary>
        /// With 1200 bytes, the initial window is 10*1200 = 12000 bytes and the minimum window is
        /// 2*1200 = 2400 bytes.
        /// </summary>
        private int maxDatagramSize = 1200;	// 1200 Bytes
        private long bytesInFlight = 0;
        private long congestionWindow = 0;
        private long recoveryStartTime = 0;
        /// <summary>
        /// Starts at Int64.MaxValue, so every ack grows the window in slow start until the first
        /// congestion event halves it.
        /// </summary>
        private long slowStartThreshold = Int64.MaxValue;
        private long bytesAcked = 0;
        private RttEstimator2 rtt = null;
        private string state = "Slow Start";

        public CongestionController2(QuicConnection f) {
            hsr = f;
            rtt = hsr.GetFlowLimiter();
            congestionWindow = GetInitialWindow();			
        }

        /// <summary>
        /// Bytes allowed to be sent.
        /// </summary>
        public long GetAvailableWindow() {
            // Goes negative when bytesInFlight exceeds the window, for example after a congestion
            // event shrinks the window.
            return congestionWindow - bytesInFlight;
        }

        /// <summary>
        /// Bytes in flight as long as it is non-acking and has retransmittable frames.
        /// </summary>
        public void OnPacketSent(int v) {
            if (bytesInFlight == 0) {
                LogCongestionEvent("on congestion controller initialized");
            }
            bytesInFlight += v;
        }

        public void OnPacketsAcked(ObjectList pkts) {
            for (int i=0;i<pkts.Count;i++) {
                OnPacketAcked((PacketInfo)pkts[i]);
            }
        }

        /// <summary>
        /// AIMD linear increase.
        /// </summary>
        /// <param name="pkt"></param>
        public void OnPacketAcked(PacketInfo pkt) {
            if (!pkt.HasSpinBit) { // PDU carries no frames that induce bytes in flight
                return;
            }

            // Bytes in flight are released before any of the early returns below, so the count
            // stays right even when the window does not grow.
            bytesInFlight -= pkt.Version; // Remove from bytes in flight

            // While hsr.SupportsMigration() is true the window is not grown; only bytes in flight
            // are updated.
            if (hsr.SupportsMigration()) {
                return;
            }

            // pkt.Size is passed in the sent-time role. A packet sent at or before
            // recoveryStartTime does not grow the window.
            if (this.IsInRecovery(pkt.Size)) { // Packet sent prior to recovery period is acked
                return;
            }

            if (congestionWindow < this.slowStartThreshold) { // Slow Start state
                state = "Slow Start";
                congestionWindow += pkt.Version;
            } else { // Congestion Avoidance state
                state = "Congestion Avoidance";
                bytesAcked += pkt.Version; // Number of bytes ackd since CWND grown MSS last
                // Grows by one datagram per full window of acked bytes. With a window of 12000,
                // ten acks of 1200 bytes reach 12000, bytesAcked drops back to 0 and the window
                // becomes 13200.
                if (bytesAcked >= congestionWindow) {
                    bytesAcked -= congestionWindow;
                    congestionWindow += maxDatagramSize;
                }
            }

            LogCongestionEvent("On packet acked");
        }

        /// <summary>
        /// Congestion event induced by lost or ECN-CE.
        /// </summary>
        /// <param name="sentTime"></param>
        public void OnCongestionEvent(long sentTime) {			
            if (this.IsInRecovery(sentTime)) { // Packet sent prior to recovery period pkt lost or loss detected
                return;
            }
			
            state = "Recovery";

            // Later losses of packets sent before this time fail IsInRecovery's check and are
            // ignored, so one loss burst halves the window only once.
            recoveryStartTime = Clock.a(); // Records the beginning of a recovery period			

            // With a window of 12000, the threshold and the window both become 6000. With a window
            // of 3000, the threshold becomes 1500 but the window is floored at 2400.
            this.slowStartThreshold = congestionWindow / 2; // Reduced CWND by half

            congestionWindow = System.Math.Max(this.slowStartThreshold, GetMinimumWindow());

            hsr.ResetIdleState();

            LogCongestionEvent("on congestion event");
        }
		
        public void OnPacketsLost(ObjectList pkts) {
            // Handle congestion window.
            long lvst = 0;
            for (int i=0; i<pkts.Count; i++) {
                PacketInfo pkt = (PacketInfo)pkts[i];
                if (pkt.HasSpinBit) {					
                    bytesInFlight -= pkt.Version;
                    // lvst is the largest pkt.Size among lost packets with HasSpinBit. It stays 0
                    // when there are none, and then no congestion event is raised.
                    lvst = System.Math.Max(lvst, pkt.Size);
                }
            }

            if (lvst != 0) OnCongestionEvent(lvst);

            // Handles Persistent Congestion
            if (rtt.GetFirstSampleTime() == 0) {
                return;
            }
            ObjectList lvs = new ObjectList();
            for (int i=0; i<pkts.Count; i++) {
                PacketInfo pkt = (PacketInfo)pkts[i];
                if (pkt.Size > rtt.GetFirstSampleTime()) {
                    lvs.Add(pkt);						
                }
            }

            if (IsPersistentCongestion(lvs)) {
                congestionWindow = GetMinimumWindow();
				
                // Zero makes IsInRecovery false for any later positive sent time, so the next loss
                // starts a new recovery. slowStartThreshold is left as it was.
                recoveryStartTime = 0;  // Resets recovery state
				
                state = "Slow Start";

                LogCongestionEvent("on packet lost (Persistent congestion is detected)");
            }
        }

        public void OnPacketsDiscarded(ObjectList pkts) {
            for (int i=0;i<pkts.Count;i++) {
                PacketInfo pkt = (PacketInfo)pkts[i];
                if (pkt.HasSpinBit) {
                    bytesInFlight -= pkt.Version;
                }
            }

            // Skips congestion window update
        }

        private bool IsInRecovery(long sentTime) {
            return sentTime <= recoveryStartTime;
        }

        /// <summary>
        /// Walks backward from the last entry and needs strictly consecutive packet numbers, so the
        /// list must be ordered by ascending packet number. It sums the pkt.Size gaps and returns
        /// true once the sum exceeds the threshold. Any gap in numbering returns false.
        /// </summary>
        private bool IsPersistentCongestion(ObjectList pkts) {
            if (rtt.GetFirstSampleTime() == 0) return false;
            if (pkts.Count < 2) return false;
					
            long th = GetPersistentCongestionThreshold(); // Persistent congestion threshold
            long delta = 0;

            PacketInfo lvs = (PacketInfo)pkts[pkts.Count-1];
            for (int i=pkts.Count-2;i>=0; i--) {
                PacketInfo pkt = (PacketInfo)pkts[i];
                if (lvs.PacketNumber == (pkt.PacketNumber+1)) {
                    delta += lvs.Size-pkt.Size;
                    if (delta > th) return true;
                } else { // Out of order
                    return false;
                }
                lvs = pkt;
            }
            return false;
        }

        private int GetInitialWindow() {
            return 10*maxDatagramSize;
        }

        private int GetMinimumWindow() {
            return 2*maxDatagramSize;
        }

        private long GetPersistentCongestionThreshold() {
            // Three PTOs. With the default RTT values and a MaxAckDelay of 25: 333 + 664 + 25 =
            // 1022, times 3 gives 3066.
            return rtt.GetPtoDuration(hsr.GetPeerTransportParameters().MaxAckDelay)*3;
        }
		
        public void LogCongestionEvent(string msg) {
            if (hsr.ShouldLogCongestion()) {
                hsr.LogDebug("[CONGESTION CONTROL] "+msg+", "+ToString());
            }
        }
		
        public override string ToString() {
            return "State("+state+"), BytesInFlight("+bytesInFlight+"), CongestionWindow("+congestionWindow+"), SlowStartThresh("+slowStartThreshold+"), CongestionRecoveryStartTime("+recoveryStartTime+")";
        }
    }
}
