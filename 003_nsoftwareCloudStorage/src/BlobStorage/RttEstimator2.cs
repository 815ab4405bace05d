/*
 * Keeps round-trip time statistics from integer samples and derives a probe timeout from them.
 * OnRttSample updates the minimum, latest, smoothed and variance values, and the getters return
 * fixed initial values until the smoothed and variance fields become nonzero.
 */
using System;

namespace BlobStorage {
    internal sealed class RttEstimator2 {
        private int minRtt = 0x7fffffff; // MaxInt32
        private int smoothedRtt = 0;
        private int rttVariance = 0;
        private int lastRtt = 0;
        private long firstSampleTime = 0;

        public void OnRttSample(int latestRtt, int ackDelay) {
            if (this.firstSampleTime == 0) this.firstSampleTime = Clock.a();
            this.lastRtt = latestRtt;
            
            if (latestRtt < this.minRtt) this.minRtt = latestRtt;
            // A zero smoothed value counts as no sample yet, so the first sample seeds it and half
            // of that sample seeds the variance.
            if (this.smoothedRtt == 0) { // First RTT update
                this.smoothedRtt = latestRtt;
                this.rttVariance = latestRtt/2;
            } else {
                // Adjusts for ack_delay conservatively
                if (this.minRtt + ackDelay < this.lastRtt) {
                    latestRtt = this.lastRtt - ackDelay;
                }
                int temp = Math.Abs(this.smoothedRtt - latestRtt);
                // Integer averages weighted 3/4 and 7/8: smoothed 100, variance 50 and sample 120
                // give variance 42 and smoothed 102.
                this.rttVariance = (3*this.rttVariance + temp)/4;
                this.smoothedRtt = (7*this.smoothedRtt + latestRtt)/8;
            }
        }

        /// <summary>
        /// Computes probe timeout (PTO).
        /// </summary>
        /// <param name="maxAckDelay">The peer's maximum ack delay.</param>
        public long GetPtoDuration(long maxAckDelay) {
            // Before any sample this is 333 + 664 + maxAckDelay.
            return GetSmoothedRtt() + Math.Max(4 * GetRttVariance(), 1) + maxAckDelay;
        }
		
        public int GetSmoothedRtt() {
            if (this.smoothedRtt==0) return 333; // Initial value, recommended by RFC9002
            return this.smoothedRtt;
        }

        public int GetRttVariance() {
            if (this.rttVariance == 0) return 166; // Initial value, recommended by RFC9002
            return this.rttVariance;
        }

        public int GetLatestRtt() {
            return this.lastRtt;
        }

        public long GetFirstSampleTime() {
            return this.firstSampleTime;
        }

        public override string ToString() {
            return "[RTT]: min_rtt("+this.minRtt+"), smoothed_rtt("+this.smoothedRtt+"), rttvar("+this.rttVariance+"), latest_rtt("+this.lastRtt+")";
        }
    }
}
