using System;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Quic
{
	// The QUIC files in the build: variable-length integers (RFC 9000 16), frames written then parsed back, and the RTT estimate (RFC 9002).
	public class QuicFrameTests
	{
		private static string Hex(byte[] data)
		{
			return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
		}

		[Theory]
		[InlineData(37L, "25")]
		[InlineData(15293L, "7bbd")]
		[InlineData(494878333L, "9d7f3e7d")]
		[InlineData(151288809941952652L, "c2197c5eff14e88c")]
		public void VarIntMatchesRfc9000SamplesBothWays(long value, string hex)
		{
			VarIntBuffer w = new VarIntBuffer();
			w.WriteVarInt(value);
			Assert.Equal(hex, Hex(w.ToArray()));
			Assert.Equal(hex.Length / 2, VarIntBuffer.VarIntLength(value));
			Assert.Equal(value, new VarIntBuffer(w.ToArray()).GetLength());
		}

		[Fact]
		public void StreamAndAckFramesRoundTripThroughParseFrames()
		{
			VarIntBuffer w = new VarIntBuffer();
			byte[] data = new byte[] { 1, 2, 3, 4, 5 };
			new StreamFrame(4, 1000, data.Length, data, true).WritePayload(w);
			AckFrame ack = new AckFrame();
			ack.AckDelay = 25;
			ack.AckRanges = new long[] { 90, 100, 70, 80 };
			ack.WritePayload(w);

			ObjectList2 frames = Frame.ParseFrames(w.ToArray());
			Assert.Equal(2, frames.Count);
			StreamFrame s = Assert.IsType<StreamFrame>(frames[0]);
			Assert.Equal(4L, s.StreamId);
			Assert.Equal(1000L, s.Offset);
			Assert.True(s.IsFinished());
			Assert.Equal(data, s.Data);
			AckFrame a = Assert.IsType<AckFrame>(frames[1]);
			Assert.Equal(25, a.AckDelay);
			Assert.Equal(new long[] { 90, 100, 70, 80 }, a.AckRanges);
		}

		[Fact]
		public void BareFinStreamFrameLeavesTheNextFrame()
		{
			// STREAM with length and FIN bits: stream 4, length 0; then PING
			ObjectList2 frames = Frame.ParseFrames(new byte[] { 0x0b, 0x04, 0x00, 0x01 });
			Assert.Equal(2, frames.Count);
			StreamFrame s = Assert.IsType<StreamFrame>(frames[0]);
			Assert.True(s.IsFinished());
			Assert.Empty(s.Data);
			Assert.IsType<PingFrame>(frames[1]);
		}

		[Fact]
		public void EcnAckLeavesTheNextFrame()
		{
			// ACK_ECN: largest 5, delay 0, no more ranges, first range 0, ECT0 1, ECT1 2, ECN-CE 3; then PING
			ObjectList2 frames = Frame.ParseFrames(new byte[] { 0x03, 0x05, 0x00, 0x00, 0x00, 0x01, 0x02, 0x03, 0x01 });
			Assert.Equal(2, frames.Count);
			Assert.Equal(new long[] { 5, 5 }, Assert.IsType<AckFrame>(frames[0]).AckRanges);
			Assert.IsType<PingFrame>(frames[1]);
		}

		[Fact]
		public void StreamsBlockedFrameRoundTrips()
		{
			StreamsBlockedFrame f = new StreamsBlockedFrame();
			f.FrameType = 0x17;
			f.MaxStreams = 100;
			VarIntBuffer w = new VarIntBuffer();
			f.WritePayload(w);
			Assert.Equal("174064", Hex(w.ToArray()));
			ObjectList2 frames = Frame.ParseFrames(w.ToArray());
			Assert.Equal(1, frames.Count);
			Assert.Equal(100L, Assert.IsType<StreamsBlockedFrame>(frames[0]).MaxStreams);
		}

		[Fact]
		public void Http3SettingsFrameReadsEverySetting()
		{
			// HTTP/3 SETTINGS (RFC 9114 7.2.4), 5 bytes: QPACK_MAX_TABLE_CAPACITY (1) = 4096, QPACK_BLOCKED_STREAMS (7) = 16
			SettingsFrame s = Assert.IsType<SettingsFrame>(Http3Frame.TryReadFrame(new VarIntBuffer(new byte[] { 0x04, 0x05, 0x01, 0x50, 0x00, 0x07, 0x10 })));
			Assert.Equal(4096L, s.GetQpackMaxTableCapacity());
			Assert.Equal(16L, s.GetQpackMaxBlockedStreams());
		}

		[Fact]
		public void StreamFrameLongerThanThePacketIsRefused()
		{
			// STREAM with offset and length bits: stream 0, offset 0, length 10, but only 2 bytes follow
			byte[] bytes = new byte[] { 0x0e, 0x00, 0x00, 0x0a, 0x01, 0x02 };
			Assert.Throws<MailProtocolException>(() => Frame.ParseFrames(bytes));
		}

		[Fact]
		public void RttVarianceUsesTheSmoothedRttBeforeTheSample()
		{
			// RFC 9002 5.3: rttvar takes |smoothed_rtt - sample| with the smoothed RTT before this sample
			RttEstimator2 rtt = new RttEstimator2();
			rtt.OnRttSample(100, 0);
			rtt.OnRttSample(200, 0);
			Assert.Equal(62, rtt.GetRttVariance());
			Assert.Equal(112, rtt.GetSmoothedRtt());
			Assert.Equal(112 + 4 * 62 + 25, rtt.GetPtoDuration(25));
		}
	}
}
