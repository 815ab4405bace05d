using System;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Http2
{
	// The HTTP/2 frame files in the build, checked against the frame layout of RFC 7540 (4.1, 6.1, 6.3, 6.5).
	public class Http2FrameTests
	{
		private static byte[] Bytes(string hex)
		{
			byte[] b = new byte[hex.Length / 2];
			for (int i = 0; i < b.Length; i++)
				b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return b;
		}

		private static string Hex(byte[] data)
		{
			return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
		}

		[Fact]
		public void DataFrameHeaderIsWrittenPerRfc7540AndReadBack()
		{
			DataFrame2 frame = new DataFrame2();
			frame.SetStreamId(3);
			frame.SetData(new byte[] { 0, 0x68, 0x69, 0 }, 1, 2);
			frame.MarkEndStream();
			byte[] wire = frame.Serialize();
			// length 2, type DATA (0), flags END_STREAM, stream 3, payload "hi"
			Assert.Equal("000002000100000003" + "6869", Hex(wire));

			DataFrame2 back = new DataFrame2();
			back.Deserialize(wire);
			Assert.Equal(2, back.Length());
			Assert.Equal(3, back.StreamId());
			Assert.True(back.IsEndStream());
			Assert.Equal(new byte[] { 0x68, 0x69 }, back.Data());
		}

		[Fact]
		public void PaddedDataFrameDropsPadLengthAndPadding()
		{
			// length 8, DATA, flags PADDED|END_STREAM, stream 5, pad length 2, "hello", 2 bytes of padding
			DataFrame2 frame = new DataFrame2();
			frame.Deserialize(Bytes("000008000900000005" + "02" + "68656c6c6f" + "0000"));
			Assert.Equal(2, frame.PadLength());
			Assert.True(frame.IsEndStream());
			Assert.Equal("hello", System.Text.Encoding.ASCII.GetString(frame.Data()));
		}

		[Fact]
		public void PriorityAndSettingsFramesMatchTheirRfcLayouts()
		{
			// PRIORITY: length 5, type 2, stream 7, dependency on stream 1, weight 16
			byte[] priority = Bytes("000005020000000007" + "00000001" + "10");
			PriorityFrame p = new PriorityFrame();
			p.Deserialize(priority);
			Assert.Equal(Hex(priority), Hex(p.Serialize()));

			// SETTINGS: MAX_CONCURRENT_STREAMS (3) = 100, INITIAL_WINDOW_SIZE (4) = 65535, on stream 0
			StatusMessage s = new StatusMessage();
			s.SetThirdValue(100);
			s.SetFourthValue(65535);
			byte[] wire = s.Serialize();
			Assert.Equal("00000c040000000000" + "000300000064" + "00040000ffff", Hex(wire));

			StatusMessage back = new StatusMessage();
			back.Deserialize(Bytes("00000c040000000000" + "000100001000" + "000500004000"));
			Assert.Equal(4096, back.Type());
			Assert.Equal(16384, back.GetFifthValue());
			Assert.Equal(-1, back.GetThirdValue());
		}
	}
}
