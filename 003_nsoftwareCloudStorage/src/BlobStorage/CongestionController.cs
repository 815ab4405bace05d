/*
 * Tracks bytes in flight and a congestion window in the NewReno style for one connection, driven
 * by send, ack, loss and discard notifications. OnPacketSent adds packet sizes. OnPacketAcked,
 * OnPacketsLost and OnPacketsDiscarded subtract the sizes of ack-eliciting packets. Acks grow the
 * window by the acked bytes in slow start, or by one mss per window's worth of acked bytes in
 * congestion avoidance. Losses go through OnCongestionEvent, which halves the window once per
 * recovery period. A run of consecutively numbered losses spanning more than three probe timeouts
 * drops the window to its minimum.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// NewReno congestion controller
  /// </summary>
  internal sealed class CongestionController   
  {
    // default values
    private int mss = 1200;

    /// <summary> Bytes sent - acked
    /// </summary>
    private long bytesInFlight;

    /// <summary>
    /// Current cwnd in bytes
    /// </summary>
    private long cwnd;

    /// <summary>
    /// The time when we entered recovery, if recovering.
    /// </summary>
    private long recoveryStartTime;

    /// <summary>
    /// Slow start threshold in bytes. When cwnd is below this value, the
    /// connection is in slow start state, otherwise it is in congestion
    /// avoidance state.
    /// </summary>
    private long ssthresh;

    /// <summary>
    /// Keeps track of current cwnd increment for congestion avoidance
    /// </summary>
    private long cwndIncrement;

    /// <summary>
    /// The connection supplies the RTT estimator, the peer's MaxAckDelay, the migration state and
    /// the logging switches used below.
    /// </summary>
    private QuicConnection2 connection;
    private RttEstimator rtt;

    /// <summary> Name of the current state
    /// </summary>
    private string state;

    public CongestionController(QuicConnection2 conn) 
    {
      mss = 1200;
      bytesInFlight = 0;
      cwnd = 0;
      recoveryStartTime = 0;
      this.ssthresh = long.MaxValue;
      this.cwndIncrement = 0;
      connection = null;
      this.rtt = null;
      this.state = "Slow Start";

      this.connection = conn;
      this.rtt = this.connection.GetRttEstimator();
      // The initial window is 10*mss, which is 12000 bytes.
      this.cwnd = this.bytesInFlightLimit();
    }

    public void OnPacketSent(int bytes) 
    {
      // This logs only when nothing was in flight: the first send, or a send after every earlier
      // packet was acked, lost or discarded.
      if (bytesInFlight == 0)
      {
        LogCongestionEvent("on congestion controller initialized");
      }
      bytesInFlight += bytes;
    }

    public long GetAvailableWindow() 
    {
      // The result can be negative after OnCongestionEvent shrinks cwnd below the bytes already in
      // flight.
      return cwnd - bytesInFlight;
    }

    public void OnPacketsAcked(ObjectList2 acked_packets)
    {
      for (int i = 0; i < acked_packets.Count; i++)
      {
        OnPacketAcked((SentPacketInfo)acked_packets[i]);
      }
    }

    public void OnPacketAcked(SentPacketInfo pkt) 
    {
      if (!pkt.IsAckEliciting)
        return;
      // The bytes are subtracted before the migration and recovery checks, so bytes in flight
      // stays right even when the window is left unchanged.
      bytesInFlight -= pkt.PacketSize;
      if (connection.IsMigrationPending())
        return;
      // While recoveryStartTime is still 0, any packet sent at a positive time passes this check.
      if (this.pktInRecover(pkt.SentTime)) // packet sent before we entered recovery, no change
        return;
      if (this.cwnd < this.ssthresh)
      {
        this.state = "Slow Start";
        cwnd += pkt.PacketSize;
      }
      else
      {
        this.state = "Congestion Avoidance";
        cwndIncrement += pkt.PacketSize;

        // Example: with cwnd 12000 and an increment reaching 12500, cwnd becomes 13200 and the
        // increment drops by 13200-1200=12000 to 500. The remainder carries over, so about one mss
        // is added per window of acked bytes.
        if (this.cwndIncrement >= this.cwnd)
        {
          cwnd += this.mss;
          this.cwndIncrement -= this.cwnd - this.mss;
        }
      }

      LogCongestionEvent("On packet acked");
    }

    public void OnCongestionEvent(long sentTime) 
    {
      // Losses of packets sent at or before the start of recovery are ignored, so one loss episode
      // reduces the window only once.
      if (pktInRecover(sentTime))
        return;
      this.state = "Recovery";
      recoveryStartTime = Clock2.J();
      // Example: cwnd 12000 gives ssthresh 6000 and cwnd 6000. cwnd 3000 gives ssthresh 1500, but
      // cwnd is raised to the 2400 minimum. Because cwnd is no longer below ssthresh, later acks
      // follow congestion avoidance.
      this.ssthresh = this.cwnd / 2;
      this.cwnd = Math.Max(this.ssthresh, minimumWindow());
      connection.NotifySenderIdle();

      LogCongestionEvent("on congestion event");
    }

    public void OnPacketsLost(ObjectList2 lost_packets) 
    {
      // Only ack-eliciting losses count. The newest SentTime among them is passed on, and if none
      // were ack-eliciting the value stays 0 and no congestion event is raised.
      long largest_lost_packet_sentTime = 0;
      for (int i = 0; i < lost_packets.Count; i++)
      {
        SentPacketInfo packet = (SentPacketInfo)lost_packets[i];
        if (packet.IsAckEliciting)
        {
          bytesInFlight -= packet.PacketSize;
          largest_lost_packet_sentTime = Math.Max(largest_lost_packet_sentTime, packet.SentTime);
        }
      }
      if (largest_lost_packet_sentTime != 0)
      {
        this.OnCongestionEvent(largest_lost_packet_sentTime);
      }        
      
      // check for persistent congestion among packets sent after the first RTT sample
      if (rtt.GetFirstSampleTime() == 0)
        return;

      ObjectList2 lost_packets_before_rtt_spurt = new ObjectList2();
      for (int i = 0; i < lost_packets.Count; i++)
      {        
        SentPacketInfo packet = (SentPacketInfo)lost_packets[i];          
        // Only packets sent after the first sample time are kept. They stay in input order, which
        // IsPersistentCongestion treats as sorted by packet number.
        if (packet.SentTime > rtt.GetFirstSampleTime())
        {
          lost_packets_before_rtt_spurt.Add(packet);
        }
      }
      if (IsPersistentCongestion(lost_packets_before_rtt_spurt))              
      {
        // The window drops to 2*mss (2400 bytes). ssthresh keeps its halved value, so growth
        // resumes in slow start. Clearing recoveryStartTime lets acks of any packet sent at a
        // positive time grow the window again.
        cwnd = minimumWindow();
        recoveryStartTime = 0;
        state = "Slow Start";
        LogCongestionEvent("on packet lost (Persistent congestion is detected)");   
      }
    }

    /// <summary>
    /// Discarded packets leave bytes in flight without any window change or congestion event.
    /// </summary>
    public void OnPacketsDiscarded(ObjectList2 lost_packets)
    {
      for (int i = 0; i < lost_packets.Count; i++)
      {
        SentPacketInfo packet = (SentPacketInfo)lost_packets[i];
        if (packet.IsAckEliciting)
        {
          bytesInFlight -= packet.PacketSize;
        }
      }
    }

    private Boolean pktInRecover(long sentTime) 
    {
      return sentTime <= recoveryStartTime;
    }

    private Boolean IsPersistentCongestion(ObjectList2 sorted_lost_packets_before_rtt_spurt)
    {
      if (rtt.GetFirstSampleTime() == 0) return false;           
      if (sorted_lost_packets_before_rtt_spurt.Count < 2) return false;

      // The walk goes backwards from the last lost packet. Each step needs the previous entry's
      // packet number to be exactly one lower, and adds the difference in sent times. Any hole in
      // the numbering returns false. Example: numbers 5, 6, 7 sent at 100, 400 and 900 with a
      // period of 700 add 500 and then 300; 800 is over 700, so the result is true.
      long congestion_period = this.persistentCongestionDuration();
      long timein = 0;
      SentPacketInfo last_lost_pkt = (SentPacketInfo)(sorted_lost_packets_before_rtt_spurt[sorted_lost_packets_before_rtt_spurt.Count - 1]);
      for (int i = sorted_lost_packets_before_rtt_spurt.Count - 2; i >= 0; i--)
      {
        SentPacketInfo packet = (SentPacketInfo)(sorted_lost_packets_before_rtt_spurt[i]);
        if (last_lost_pkt.PacketNumber == packet.PacketNumber + 1) 
        {
          timein += last_lost_pkt.SentTime - packet.SentTime;
          if (timein > congestion_period) 
            return true;
        }
        else
        {
          return false;
        }
        last_lost_pkt = packet;
      }
      return false;
    }

    private int minimumWindow() 
    {
      return 2 * mss;
    }

    private int bytesInFlightLimit() 
    {
      return 10 * mss;    // DEFAULT_INITIAL_WINDOW_PACKETS = 10
    }

    private long persistentCongestionDuration() 
    {
      // Before any RTT sample this is 3*(333+664+MaxAckDelay).
      return rtt.GetProbeTimeout(this.connection.GetPeerTransportParameters().MaxAckDelay) * 3;
    }

    public void LogCongestionEvent(string text) 
    {
      // The state string is built only when congestion logging is switched on.
      if (connection.ShouldLogCongestionControl()) 
      {
        connection.LogDebug("[CONGESTION CONTROL] " + text + ", " + ToString());
      }
    }

    public override String ToString() 
    {
      return "State(" + state + "), BytesInFlight(" + bytesInFlight + "), CongestionWindow(" + cwnd + "), SlowStartThresh(" + ssthresh + "), CongestionRecoveryStartTime(" + recoveryStartTime + ")";
    }
  }
}
