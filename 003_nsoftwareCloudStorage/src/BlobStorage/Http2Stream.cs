// One request/response stream of an HTTP/2 connection (RFC 7540 section 5): it sends the request's
// HEADERS and DATA frames, reads the frames the connection receives (answering SETTINGS and PING, keeping
// the flow-control windows) and hands the response's headers (event 1), body pieces (event 2) and end
// (event 3) to the connection's owner.
namespace BlobStorage {
using System;
internal sealed class Http2Stream {
  // the header list of the request, encoded by the HEADERS frame
  public ObjectList2 N = new ObjectList2();

  private Http2Connection connection = null;

  private int streamId = 0;

  private ByteBuffer2 received = new ByteBuffer2();

  private ObjectList2 pendingHeaders = null;

  private bool pendingEnd = false;

  private bool ended = false;

  private int resetCode = -1;

  private int peerMaxFrameSize = 16384;

  public Http2Stream(Http2Connection owner) {
    connection = owner;
  }

  public Http2Connection G() {
    return connection;
  }

  public void P(int id) {
    streamId = id;
  }

  // sends the request's HEADERS frame
  public void P(ObjectList2 headers, bool endStream) {
    N = headers;
    Http2HeadersFrame frame = new Http2HeadersFrame(this);
    frame.SetStreamId(streamId);
    frame.MarkEndHeaders();
    if (endStream)
      frame.MarkEndStream();
    connection.SendFrame(frame.ToBytes());
    connection.LogHttp2("Send HTTP/2 Frame type is HeadersFrame(1).", "HTTP2");
  }

  // sends request body bytes in DATA frames of at most the peer's frame size, within the send window
  public void n(byte[] data, int offset, int count, bool endStream) {
    do {
      int size = Math.Min(count, peerMaxFrameSize);
      while (size > 0 && connection.WindowLimit < size)
        connection.Flush();
      Http2DataFrame frame = new Http2DataFrame();
      frame.SetStreamId(streamId);
      frame.SetData(data, offset, size);
      if (endStream && size == count)
        frame.MarkEndStream();
      connection.SendFrame(frame.ToBytes());
      connection.WindowLimit -= size;
      offset += size;
      count -= size;
    } while (count > 0);
  }

  // the stream's time ran out: it is cancelled
  public void Q() {
    Http2RstStreamFrame reset = new Http2RstStreamFrame();
    reset.SetStreamId(streamId);
    reset.SetErrorCode(8);
    connection.SendFrame(reset.ToBytes());
    ended = true;
    throw new MailException(201, "Timeout.");
  }

  // the end of the exchange: the response must have ended and not been reset
  public void k() {
    if (resetCode >= 0)
      throw new MailException(151, "HTTP/2 stream " + streamId.ToString() + " was reset by the server (error code " + resetCode.ToString() + ").");
    if (!ended)
      throw new MailException(165, "Connection was closed before the HTTP/2 response ended.");
  }

  // bytes received on the connection: every whole frame is read
  public void V(byte[] data, int count, bool endStream) {
    received.AppendOrAssignRange(data, 0, count);
    while (received.GetLength() >= 9) {
      byte[] head = received.GetRange(0, 9);
      int length = ((head[0] & 255) << 16) | ((head[1] & 255) << 8) | (head[2] & 255);
      if (received.GetLength() < 9 + length)
        return;
      byte[] frame = received.GetRange(0, 9 + length);
      received.RemoveRange(0, 9 + length);
      OnFrame(head[3] & 255, frame);
    }
  }

  private void OnFrame(int type, byte[] bytes) {
    switch (type) {
      case 0: {
        Http2DataFrame frame = new Http2DataFrame();
        frame.FromBytes(bytes);
        connection.LogHttp2("Receive HTTP/2 Frame type is DataFrame(0).", "HTTP2");
        int length = frame.GetPayloadLength();
        if (length > 0) {
          SendWindowUpdate(0, length);
          if (!frame.IsEndStream())
            SendWindowUpdate(frame.GetStreamId(), length);
        }
        if (frame.GetStreamId() != streamId)
          return;
        if (frame.GetData().Length > 0)
          connection.LogEvent(2, frame.GetData());
        if (frame.IsEndStream())
          End();
        break;
      }
      case 1: {
        Http2HeadersFrame frame = new Http2HeadersFrame(this);
        frame.FromBytes(bytes);
        connection.LogHttp2("Receive HTTP/2 Frame type is HeadersFrame(1).", "HTTP2");
        if (frame.GetStreamId() != streamId)
          return;
        pendingHeaders = frame.GetHeaders();
        pendingEnd = frame.GetPayload();
        if (frame.IsEndHeaders())
          HeadersDone();
        break;
      }
      case 9: {
        Http2ContinuationFrame frame = new Http2ContinuationFrame(this);
        frame.FromBytes(bytes);
        if (((Http2Frame)frame).GetStreamId() != streamId || pendingHeaders == null)
          return;
        pendingHeaders.AddRange(frame.GetStreamId());
        if (frame.IsEndHeaders())
          HeadersDone();
        break;
      }
      case 3: {
        Http2RstStreamFrame frame = new Http2RstStreamFrame();
        frame.FromBytes(bytes);
        connection.LogInfo("HTTP/2 RstStreamFrame received. Error code: " + frame.GetErrorCode().ToString() + ".", "Info");
        if (frame.GetStreamId() != streamId)
          return;
        resetCode = frame.GetErrorCode();
        connection.LogEvent(3, null);
        break;
      }
      case 4: {
        Http2SettingsFrame frame = new Http2SettingsFrame();
        frame.FromBytes(bytes);
        connection.LogHttp2("Receive HTTP/2 Frame type is SettingsFrame(4).", "HTTP2");
        if (frame.IsAck())
          return;
        if (frame.GetMaxFrameSize() != -1)
          peerMaxFrameSize = frame.GetMaxFrameSize();
        if (frame.GetInitialWindowSize() != -1)
          connection.WindowLimit = frame.GetInitialWindowSize();
        if (frame.GetHeaderTableSize() != -1)
          connection.GetInboundTable().H(Math.Min(frame.GetHeaderTableSize(), 4096));
        Http2SettingsFrame ack = new Http2SettingsFrame();
        ack.GetPayloadLength();
        connection.SendFrame(ack.ToBytes());
        break;
      }
      case 5: {
        Http2PushPromiseFrame frame = new Http2PushPromiseFrame(this);
        frame.FromBytes(bytes);
        break;
      }
      case 6: {
        Http2PingFrame frame = new Http2PingFrame();
        frame.FromBytes(bytes);
        if (frame.GetPayloadLength())
          return;
        Http2PingFrame answer = new Http2PingFrame();
        answer.SetOpaqueData(frame.GetOpaqueData());
        answer.MarkAck();
        connection.SendFrame(answer.ToBytes());
        break;
      }
      case 7: {
        Http2GoAwayFrame frame = new Http2GoAwayFrame();
        frame.FromBytes(bytes);
        connection.LogInfo("HTTP/2 GoAwayFrame received. Last stream: " + frame.GetLastStreamId().ToString() + ", error code: " + frame.GetErrorCode().ToString() + ".", "Info");
        if (!ended && frame.GetLastStreamId() < streamId) {
          resetCode = frame.GetErrorCode();
          connection.LogEvent(3, null);
        }
        break;
      }
      case 8: {
        Http2WindowUpdateFrame frame = new Http2WindowUpdateFrame();
        frame.FromBytes(bytes);
        if (((Http2Frame)frame).GetStreamId() == 0)
          connection.WindowLimit += frame.GetStreamId();
        break;
      }
      default:
        break;
    }
  }

  private void HeadersDone() {
    ObjectList2 headers = pendingHeaders;
    pendingHeaders = null;
    connection.LogEvent(1, headers);
    if (pendingEnd)
      End();
  }

  private void End() {
    ended = true;
    connection.LogEvent(3, null);
  }

  private void SendWindowUpdate(int id, int increment) {
    Http2WindowUpdateFrame update = new Http2WindowUpdateFrame();
    update.SetStreamId(id);
    update.SetWindowSizeIncrement(increment);
    connection.SendFrame(update.ToBytes());
  }
}
}
