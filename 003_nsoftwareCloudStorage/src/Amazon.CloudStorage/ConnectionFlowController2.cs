using System;

namespace BlobStorage {
    /// <summary>
    /// Connection-level flow control.
    /// Exchanging the maximum amount of data the peer may send.
    /// </summary>
    internal partial class ConnectionFlowController2 {
        protected internal long BytesSent3 = 0;
        protected internal long SendWindow3 = 0;
        protected internal long BlockedOffset3 = 0;
        protected internal long BytesRead3 = 0;
        protected internal long ReservedWindow = 0;
        protected internal long ReceiveWindow3 = 0;
        protected internal long ReceiveWindowSize3 = 0;
        protected internal long MaxReceiveWindowSize = 0;
        protected internal long LastWindowUpdateTime = 0;
        protected internal long LastWindowUpdateOffset = 0;
        protected internal RttEstimator2 RttStats = null;

        public ConnectionFlowController2(QuicConnection f) {
            BytesSent3 = 0;
            SendWindow3 = 0;
            BlockedOffset3 = 0;
            BytesRead3 = 0;
            ReservedWindow = 0;
            ReceiveWindow3 = 0;
            ReceiveWindowSize3 = 0;
            MaxReceiveWindowSize = 0;
            LastWindowUpdateTime = 0;
            LastWindowUpdateOffset = 0;
            hsp = null;
            RttStats = null;

            hsp = f;
            RttStats = hsp.GetFlowLimiter();
        }

        /// <summary>
        /// Returns the offset at which sending was last blocked
        /// </summary>
        public long GetBlockedOffset() {
            return BlockedOffset3;
        }

        /// <summary>
        /// Determines if need to send a blocked frame to peer
        /// </summary>
        /// <returns>Returns true if need to send a blocked frame to peer</returns>
        public bool MarkBlocked() {
            // Reports blocking at most once per limit. Say SendWindow3 is 1000 and it is fully
            // used: the first call returns true and sets BlockedOffset3 to 1000; later calls
            // return false until the limit rises.
            if (GetAvailableWindow() != 0 || SendWindow3 == BlockedOffset3) {
                return false;
            }
            BlockedOffset3 = SendWindow3;
            return true;
        }

        public virtual long GetAvailableWindow() {
            // Clamped so that overshooting the limit reports 0, not a negative value.
            if (BytesSent3 > SendWindow3) return 0;
            return SendWindow3 - BytesSent3;
        }

        /// <summary>
        /// Updates the current send-side connection-level flow control limit
        /// if the offset is larger than the largest received offset.
        /// </summary>
        /// <param name="offset"></param>
        public void UpdateSendWindow(long offset) {
            // Limits only grow; an equal or smaller offset from a reordered update is ignored.
            if (offset > SendWindow3) {
                SendWindow3 = offset;
                LogFlowControl("On update send window");
            }
        }

        /// <summary>
        /// Updates the largest sent offset.
        /// </summary>
        /// <param name="byteSent"></param>
        public virtual void AddBytesSent(long byteSent) {
            BytesSent3 += byteSent;
        }

        /// <summary>
        /// Update the largest received offset.
        /// </summary>
        /// <param name="byteRead"></param>
        public virtual void AddBytesRead(long byteRead) {
            // The first read sets the time and offset baseline for auto-tuning.
            if (BytesRead3 == 0) {
                MarkWindowUpdate(Clock.a());
            }
            BytesRead3 += byteRead;
        }

        /// <summary>
        /// Returns the new receive window to advertise to the peer, or 0 when no update is due.
        /// </summary>
        /// <returns></returns>
        public virtual long GetReceiveWindowUpdate() {
            if (!ShouldSendWindowUpdate()) return 0;
            AutoTuneReceiveWindow();
            ReceiveWindow3 = BytesRead3 + ReceiveWindowSize3;
            return ReceiveWindow3;
        }

        protected internal virtual bool ShouldSendWindowUpdate() {
            long diff = ReceiveWindow3 - BytesRead3;
            // Due when the remaining credit is at most a quarter of the window size. With a size
            // of 1000, a window of 1000 and 750 read, the diff is 250, so the new window is 1750.
            // When everything is 0, the diff is 0 and an update is always due.
            return diff <= ReceiveWindowSize3 * 0.25;
        }

        protected internal void AutoTuneReceiveWindow() {
            long bytesRead = BytesRead3-LastWindowUpdateOffset;
            // Tunes only when more than half the window has been read since the last update.
            if (bytesRead<=ReceiveWindowSize3/2){ // not a fast read
                return;
            }
            int rtt = RttStats.GetSmoothedRtt(); // smoothed rtt
            if (rtt == 0) return; // no rtt measurement available

            float fraction = (float)bytesRead/ReceiveWindowSize3;
            long now = Clock.a();
            // With a size of 1000, 800 read and an rtt of 100, the fraction is 0.8 and the limit
            // is 320. If less than 320 has elapsed, the size doubles to 2000, capped at
            // MaxReceiveWindowSize.
            if (now-LastWindowUpdateTime<4*fraction*rtt) { // window is being filled fast
                ReceiveWindowSize3 = Math.Min(2*ReceiveWindowSize3, MaxReceiveWindowSize);
            }
            // The baseline moves even when the size did not double.
            MarkWindowUpdate(now);
        }

        protected internal void MarkWindowUpdate(long time) {
            LastWindowUpdateTime = time;
            LastWindowUpdateOffset = BytesRead3;
        }

        public void LogFlowControl(string msg) {
            if (hsp.ShouldLogFlowControl()) {
                hsp.LogDebug("[FLOW CONTROL] "+msg+", "+ToString());
            }
        }
        
        public override string ToString() {
            return "BytesSent("+BytesSent3+"), SendWindow("+SendWindow3+"), BlockedOffset("+BlockedOffset3+"), BytesRead("+BytesRead3+"), ReceiveWindow("+ReceiveWindow3+"), ReceiveWindowSize("+ReceiveWindowSize3+")";
        }
    }
}
