/*
 * Keeps round-trip statistics from the samples given to UpdateRtt: the minimum, the latest, a
 * smoothed mean (7/8 old plus 1/8 new) and a variation (3/4 old plus 1/4 new). Until a sample
 * exists the getters return 333 and 166. GetProbeTimeout adds a caller-supplied delay to these.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for RttEstimator.
  /// </summary>
  internal sealed class RttEstimator     
  {
    /// <summary> Latest RTT sample
    /// </summary>
    private int latestRTT;

    private int smoothedRTT = 0;
    private int rttVariation;

    private int minRTT = int.MaxValue;

    /// <summary> Time of the first RTT sample
    /// </summary>
    private long loss_detection_timer = 0L;

    public void UpdateRtt(int newLatestRTT, int ack_delay) 
    {
      // The Clock2.J() value at the first sample is kept once. CongestionController reads it
      // through GetFirstSampleTime.
      if (loss_detection_timer == 0L)  
      {
        loss_detection_timer = Clock2.J();
      }
      latestRTT = newLatestRTT;
      if (newLatestRTT < minRTT) minRTT = newLatestRTT; // minRTT does not consider peer ack_delay

      if (smoothedRTT == 0)
      {
        smoothedRTT = newLatestRTT;
        rttVariation = newLatestRTT / 2;
      }
      else
      {
        // The ack delay is subtracted only if the sample stays above minRTT. Example: with min 40
        // and delay 10, a latest of 60 becomes 50, while 45 stays 45.
        if (minRTT + ack_delay < latestRTT)
          newLatestRTT = latestRTT - ack_delay;
        smoothedRTT = (7 * smoothedRTT + newLatestRTT) / 8;
        int rttvar_sample = (int)(Math.Abs(smoothedRTT - newLatestRTT));
        this.rttVariation = (3 * this.rttVariation + rttvar_sample) / 4;
      }
    }

    public long GetProbeTimeout(long timein) 
    {
      // Example: smoothed 100, variance 20 and timein 25 give 100+80+25=205.
      return GetSmoothedRtt() + Math.Max(4 * GetRttVariance(), 1) + timein;
    }

    public int GetSmoothedRtt() 
    {
      if (smoothedRTT == 0) 
        return 333;

      return smoothedRTT;
    }

    public int GetRttVariance() 
    {
      if (rttVariation == 0) 
        return 166;

      return this.rttVariation;
    }

    public int GetLatestRtt() 
    {
      return latestRTT;
    }

    public long GetFirstSampleTime() 
    {
      return loss_detection_timer;
    }

    public override string ToString()
    {
      return "[RTT]: min_rtt(" + minRTT + "), smoothed_rtt(" + smoothedRTT + "), rttvar(" + rttVariation + "), latest_rtt(" + latestRTT + ")";
    }
  }
}
