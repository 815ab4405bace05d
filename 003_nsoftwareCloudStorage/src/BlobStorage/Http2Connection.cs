/*
 * Implements the client side of an HTTP/2 connection, along with its frame types, HPACK header
 * coding, gzip and deflate body decoding, a gzip stream that compresses on demand, and a cookie
 * record. Http2Connection keeps the settings, the two HPACK tables, the flow-control counters and
 * one current stream, and it sends frames and log messages through its owning HttpClientSession.
 * Each frame class builds its own payload in ToBytes and then calls Http2Frame.ToBytes to put the
 * nine-byte header in front. FromBytes works the other way, parsing the header first and then the
 * type-specific fields. PUSH_PROMISE and CONTINUATION frames reuse the HPACK encoder and decoder
 * in Http2HeadersFrame. ContentDecoder needs SetEncoding before DecodeChunk, which strips gzip or
 * zlib headers across calls and inflates each chunk into a reused output buffer.
 */
namespace BlobStorage {
using System;
/// <summary>
/// Holds the per-connection state for one owning session: the settings it advertises or has
/// received, the two HPACK tables, the connection window counters and a single current stream. Only
/// one stream is kept at a time, and each OpenStream call replaces it.
/// </summary>
internal sealed class Http2Connection {
  public HpackTable GetInboundTable() {
    return inboundTable;
  }

  public HpackTable GetOutboundTable() {
    return outboundTable;
  }

  public int GetPendingBytes() {
    return client.GetLogLevel();
  }

  public int GetHeaderTableSize() {
    return headerTableSize;
  }

  public int GetPushEnabled() {
    return pushEnabled;
  }

  public int GetInitialWindowSize() {
    return initialWindowSize;
  }

  public int GetDefaultWindowSize() {
    return defaultWindowSize;
  }

  public int GetMaxFrameSize() {
    return maxFrameSize;
  }

  public string GetLabel() {
    return label;
  }

  public int GetTimeoutSeconds() {
    return timeoutSeconds;
  }

  public void SetHeaderTableSize(int value) {
    headerTableSize = value;
  }

  public void SetPushEnabled(int value) {
    pushEnabled = value;
  }

  public void SetMaxConcurrentStreams(int value) {
    maxConcurrentStreams = value;
  }

  public void SetInitialWindowSize(int value) {
    initialWindowSize = value;
  }

  public void SetDefaultWindowSize(int value) {
    defaultWindowSize = value;
  }

  public void SetMaxFrameSize(int value) {
    maxFrameSize = value;
  }

  public void SetMaxHeaderListSize(int value) {
    maxHeaderListSize = value;
  }

  public void SetLabel(string value) {
    label = value;
  }

  public void SetTimeoutSeconds(int value) {
    timeoutSeconds = value;
  }

  public bool IsStarted() {
    return started;
  }

  /// <summary>
  /// Set by the constructor and cleared by Detach. The send, flush, polling and logging methods all
  /// go through it, so they need it to be set.
  /// </summary>
  private HttpClientSession client = null;

  /// <summary>
  /// Reset resets both tables, so header compression state starts over whenever the connection is
  /// reset.
  /// </summary>
  private HpackTable inboundTable = new HpackTable();

  private HpackTable outboundTable = new HpackTable();

  private Http2Stream stream = null;

  private bool started = false;

  /// <summary>
  /// Client-opened streams get odd IDs 1, 3, 5 and so on, because OpenStream adds 2 after each use
  /// and Reset returns the counter to 1.
  /// </summary>
  private int nextStreamId = 1;

  /// <summary>
  /// Starts at 4096. DecodeHeaders calls SetHeaderTableSize when a dynamic table size update
  /// arrives, and uses GetHeaderTableSize to size the table after an incremental-indexing literal.
  /// </summary>
  private int headerTableSize = 4096;

  private int pushEnabled = 0;

  private int maxConcurrentStreams = 100;

  /// <summary>
  /// Sent as the initial window size setting and also as the connection WINDOW_UPDATE increment in
  /// SendPreface. Reset does not restore it, so a value set before a reset carries over.
  /// </summary>
  private int initialWindowSize = 2097152;

  private int defaultWindowSize = 65535;

  private int maxFrameSize = 16384;

  private int maxHeaderListSize = 32768;

  /// <summary>
  /// Starts at 65535 and grows by initialWindowSize in SendPreface. With the default this gives
  /// 65535 + 2097152 = 2162687.
  /// </summary>
  public int ConnectionWindow = 65535;

  public int WindowLimit = 65535;

  private string label = "";

  /// <summary>
  /// A value of 0 or less disables the deadline: CheckTimeout returns at once and the send methods
  /// leave deadline untouched.
  /// </summary>
  private int timeoutSeconds = 0;

  /// <summary>
  /// Recomputed on every send when timeoutSeconds is positive, as timeoutSeconds * 1000 added to
  /// the value of Clock2.J(). For 30 seconds that adds 30000.
  /// </summary>
  private long deadline = 0;

  /// <summary>
  /// Reset runs here so that a new connection starts in the same state a reset leaves behind.
  /// </summary>
  internal Http2Connection(HttpClientSession owner) {
    client = owner;
    Reset();
  }

  public void Detach() {
    client = null;
  }

  /// <summary>
  /// Restores the header table size, push, concurrency, default window and header list size
  /// settings to their defaults, empties both tables, and drops the current stream.
  /// initialWindowSize, maxFrameSize, WindowLimit, label, timeoutSeconds and deadline keep their
  /// values.
  /// </summary>
  public void Reset() {
    stream = null;
    inboundTable.B();
    outboundTable.B();
    headerTableSize = 4096;
    pushEnabled = 0;
    maxConcurrentStreams = 100;
    defaultWindowSize = 65535;
    maxHeaderListSize = 32768;
    started = false;
    nextStreamId = 1;
    ConnectionWindow = 65535;
  }

  /// <summary>
  /// Sends the fixed client connection preface string first, then a SETTINGS frame, then a
  /// connection-level WINDOW_UPDATE raising the window by initialWindowSize. The SETTINGS frame
  /// carries only max concurrent streams and initial window size, because the other settings stay
  /// -1 and are omitted.
  /// </summary>
  public void SendPreface() {
    client.y("PRI * HTTP/2.0\x0d\x0a\x0d\x0aSM\x0d\x0a\x0d\x0a");
    Http2SettingsFrame settings = new Http2SettingsFrame();
    settings.SetMaxConcurrentStreams(maxConcurrentStreams);
    settings.SetInitialWindowSize(initialWindowSize);
    SendFrame(settings.ToBytes());
    // The cast calls the base GetFrameType, because Http2SettingsFrame hides that name with a
    // method of its own. Through the cast the log shows frame type 4.
    LogHttp2("Send HTTP/2 Frame type is SettingsFrame(" + ((Http2Frame)settings).GetFrameType().ToString() + ").", "HTTP2");
    Http2WindowUpdateFrame windowUpdate = new Http2WindowUpdateFrame();
    windowUpdate.SetWindowSizeIncrement(initialWindowSize);
    SendFrame(windowUpdate.ToBytes());
    LogHttp2("Send HTTP/2 Frame type is WindowUpdateFrame(" + windowUpdate.GetFrameType().ToString() + ").", "HTTP2");
    // Adds the increment just sent, so ConnectionWindow tracks the window the WINDOW_UPDATE
    // granted.
    ConnectionWindow += initialWindowSize;
    // Set only after the preface and both frames have gone out, so IsStarted reports true from
    // this point on.
    started = true;
  }

  /// <summary>
  /// Creates a new current stream and hands it the next odd ID and then the headers. The counter
  /// then advances by 2, so the first call uses 1 and the second uses 3.
  /// </summary>
  public void OpenStream(ObjectList2 headers, bool endStream) {
    stream = new Http2Stream(this);
    stream.P(nextStreamId);
    stream.P(headers, endStream);
    nextStreamId += 2;
  }

  /// <summary>
  /// Forwards the data only when the current stream's G() is non-null.
  /// </summary>
  public void WriteData(byte[] data, int offset, int count, bool endStream) {
    if (stream.G() != null)
      stream.n(data, offset, count, endStream);
  }

  /// <summary>
  /// Does nothing unless a positive timeout is set. Once Clock2.J() has passed the deadline set by
  /// the last send, it calls Q() on the current stream.
  /// </summary>
  public void CheckTimeout() {
    if (!(timeoutSeconds > 0))
      return;
    if (Clock2.J() > deadline)
      stream.Q();
  }

  public void FinishStream() {
    if (stream.G() != null)
      stream.k();
  }

  public void ResetState() {
    Reset();
  }

  public void Flush() {
    client.Poll();
  }

  /// <summary>
  /// Refreshes the deadline first. Unlike WriteData and FinishStream it also checks stream for
  /// null, so before any OpenStream it only updates the deadline.
  /// </summary>
  public void SendData(byte[] data, int count, bool endStream) {
    if (timeoutSeconds > 0)
      deadline = Clock2.J() + timeoutSeconds * 1000;
    if (stream != null && stream.G() != null)
      stream.V(data, count, endStream);
  }

  /// <summary>
  /// Frames go out through SendBytes with kind 1. The deadline is refreshed here and again inside
  /// SendBytes, which gives the same value.
  /// </summary>
  public void SendFrame(byte[] frame) {
    if (timeoutSeconds > 0)
      deadline = Clock2.J() + timeoutSeconds * 1000;
    SendBytes(frame, 0, frame.Length, 1);
  }
  public void SendBytes(byte[] data, int offset, int count, int kind) {
    if (timeoutSeconds > 0)
      deadline = Clock2.J() + timeoutSeconds * 1000;
    client.T(data, offset, count, kind);
  }

  public void LogEvent(int eventId, object eventData) {
    client.OnHttp2Event(eventId, eventData);
  }

  public void LogInfo(string message, string category) {
    client.Log(message, category);
  }

  public void LogHttp2(string message, string category) {
    client.LogTrace(message, category);
  }
}
}
namespace BlobStorage {
using System;
/// <summary>
/// Decodes gzip or deflate response bodies chunk by chunk, and separately gzip-encodes outgoing
/// bodies. SetEncoding picks the decompressor: DeflateDecodeBuffer in buffered mode, which is the
/// default, or InflateDecoder otherwise.
/// </summary>
internal sealed class ContentDecoder {
  /// <summary>
  /// Drops the decompressors and the header buffers but keeps the chunk array and the output buffer
  /// object for reuse. After Reset, DecodeChunk needs another SetEncoding call first.
  /// </summary>
  public void Reset() {
    inflater = null;
    deflateBuffer = null;
    gzipHeader = null;
    if (output != null)
      output.ResetBuffer();
    encoding = null;
    resultStream = null;
    zlibHeader = null;
  }

  public bool IsBufferedMode() {
    return bufferedMode;
  }

  public void SetBufferedMode(bool value) {
    bufferedMode = value;
  }

  public string GetEncoding() {
    return encoding;
  }

  /// <summary>
  /// Any value other than exactly gzip or deflate is ignored, and the state stays as it was. Each
  /// accepted call starts a fresh decompressor and header state, while reusing the 64 KiB chunk
  /// array and the output buffer.
  /// </summary>
  public void SetEncoding(string value) {
    if (value.Equals("gzip") || value.Equals("deflate")) {
      // Exactly one header buffer is created: gzip waits for its full header, and deflate waits
      // for two bytes to check for a zlib header.
      gzipHeader = (value.Equals("gzip")) ? new ByteBuffer() : null;
      zlibHeader = (value.Equals("deflate")) ? new ByteBuffer() : null;
      if (chunk == null)
        chunk = new byte[65536];
      if (output == null) {
        output = new ByteBuffer(65536);
      }
      else {
        output.ResetBuffer();
      }
      if (bufferedMode) {
        deflateBuffer = new DeflateDecodeBuffer();
      }
      else {
        inflater = new InflateDecoder();
      }
      encoding = value;
    }
  }

  /// <summary>
  /// Returns false while the input seen so far is too short to finish the gzip or zlib header.
  /// Those bytes stay buffered and the next call appends to them. Returns true once data has
  /// reached the decompressor, with this chunk's output, possibly empty, in the output buffer.
  /// </summary>
  public bool DecodeChunk(byte[] data, int offset, int count) {
    int read;
    if (gzipHeader != null) {
      // The whole buffered header is parsed again from position 0 on every call. A header split
      // across chunks is therefore handled by waiting for more bytes.
      gzipHeader.AppendRange(data, offset, offset + count);
      int pos = 0;
      byte[] header = gzipHeader.ToArray();
      if (pos + 3 > header.Length) {
        return false;
      }
      // The first three bytes must be the gzip magic 31, 139 followed by compression method 8.
      if (!(header[pos++] == 31 && header[pos++] == 139 && header[pos++] == 8)) {
        throw new MailProtocolException(102, "The GZIP header is invalid.");
      }
      // The fixed part is 10 bytes: these 3, a flag byte, four time bytes, an extra-flags byte and
      // an OS byte. The code skips everything after the flag byte.
      if (pos + 7 > header.Length) {
        return false;
      }
      int flags = header[pos++];
      // A header with any flag bit in mask 208 is rejected.
      if ((flags & 208) != 0) {
        throw new MailProtocolException(102, "The GZIP header is invalid.");
      }
      pos += 4;
      pos++;
      pos++;
      // FEXTRA is a two-byte little-endian length followed by that many bytes to skip. For
      // example, bytes 6 and 1 give 6 + (1 << 8) = 262.
      if ((flags & 4) != 0) {
        if (pos + 2 > header.Length) {
          return false;
        }
        int value = header[pos++];
        int low = ((byte)(value & 255));
        value = header[pos++];
        int high = ((byte)(value & 255));
        int extraLength = low + (high << 8);
        if (pos + extraLength > header.Length) {
          return false;
        }
        for (int index = 0; index < extraLength; index++) {
          pos++;
        }
      }
      // FNAME is a zero-terminated string that gets skipped. The parse waits for more input unless
      // at least one byte follows the terminator.
      if ((flags & 8) != 0) {
        while (pos < header.Length && header[pos++] != 0) {
        }
        if (!(pos < header.Length)) {
          return false;
        }
      }
      // FCOMMENT is skipped the same way as FNAME.
      if ((flags & 16) != 0) {
        while (pos < header.Length && header[pos++] != 0) {
        }
        if (!(pos < header.Length)) {
          return false;
        }
      }
      // FHCRC is a two-byte header CRC, which is skipped without being checked.
      if ((flags & 2) != 0) {
        if (pos + 2 > header.Length) {
          return false;
        }
        pos++;
        pos++;
      }
      // Everything after the header is the start of the deflate data and becomes the input. Both
      // header buffers are cleared, so later calls go straight to inflation.
      data = ByteSlicer.T(header, pos, header.Length - pos);
      count = data.Length;
      offset = 0;
      gzipHeader = null;
      zlibHeader = null;
    }
    // For deflate, the first two bytes decide the format. An accepted zlib header pair is
    // stripped. Any other pair is kept and all buffered bytes are treated as raw deflate, which is
    // what DeflateStream reads.
    if (zlibHeader != null) {
      zlibHeader.AppendRange(data, offset, offset + count);
      if (zlibHeader.GetLength() < 2)
        return false;
      int cmf = zlibHeader.GetByteAt(0) & 255;
      int flg = zlibHeader.GetByteAt(1) & 255;
      if (cmf == 120 && (flg == 1 || flg == 94 || flg == 156 || flg == 218)) {
        data = zlibHeader.CopyFrom(2);
      }
      else {
        data = zlibHeader.ToArray();
      }
      count = data.Length;
      offset = 0;
      zlibHeader = null;
    }
    read = 0;
    // Output is cleared on every call, so callers must take GetOutputBytes with GetOutputLength,
    // or GetOutputBuffer, before the next DecodeChunk.
    output.Clear();
    if (bufferedMode) {
      deflateBuffer.WriteInput(data, offset, count);
      // Keeps reading 64 KiB pieces until a read returns nothing, because GetAvailable reports 0
      // only after ReadDecoded returns 0. A chunk inflating to 150000 bytes could be read as
      // 65536, 65536 and 18928, then one final empty read.
      do {
        read = deflateBuffer.ReadDecoded(chunk, 0, chunk.Length);
        output.AppendRange(chunk, 0, read);
      } while (deflateBuffer.GetAvailable() > 0);
    }
    else {
      inflater.B(data, offset, count);
      do {
        read = inflater.n(chunk, 0, chunk.Length);
        output.AppendRange(chunk, 0, read);
      } while (inflater.J() > 0);
    }
    return true;
  }

  public byte[] GetOutputBytes() {
    return output.GetBuffer();
  }

  public int GetOutputLength() {
    return output.GetLength();
  }

  public byte[] GetOutputBuffer() {
    return output.ToArray();
  }

  public bool IsComplete() {
    return complete;
  }

  public void SetComplete(bool value) {
    complete = value;
  }

  public IStreamAdapter GetResultStream() {
    return resultStream;
  }

  /// <summary>
  /// With streaming set, compression happens lazily as the returned GzipEncodingStream is read.
  /// Otherwise the prefix and all of input are compressed now into memory and served from a
  /// ByteArrayStream. Either way the result is kept for GetResultStream.
  /// </summary>
  public IStreamAdapter EncodeStream(byte[] prefix, IStreamAdapter input, bool streaming) {
    resultStream = null;
    if (streaming) {
      resultStream = new GzipEncodingStream(prefix, input);
      return resultStream;
    }
    else {
      MemoryOutputStream target = new MemoryOutputStream();
      System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream((System.IO.Stream)(IStreamAdapter)target, System.IO.Compression.CompressionMode.Compress);
      // The prefix is compressed ahead of the input, so both end up in one gzip stream.
      if (prefix != null && prefix.Length != 0)
        gzip.Write(prefix, 0, prefix.Length);
      if (input != null) {
        int read = 0;
        byte[] block = new byte[4096];
        while ((read = input.ReadBlock(block, 0, block.Length)) > 0)
          gzip.Write(block, 0, read);
      }
      // Close writes the remaining compressed data and the gzip trailer into target, and it must
      // come before target's bytes are taken.
      gzip.Close();
      resultStream = new ByteArrayStream(target.V());
      return resultStream;
    }
  }

  /// <summary>
  /// Defaults to true, so the DeflateStream-based decoder is used unless SetBufferedMode(false) is
  /// called before SetEncoding.
  /// </summary>
  private bool bufferedMode = true;

  private InflateDecoder inflater = null;

  private DeflateDecodeBuffer deflateBuffer = null;

  private ByteBuffer gzipHeader = null;

  private ByteBuffer output = null;

  private byte[] chunk = null;

  private string encoding = null;

  private IStreamAdapter resultStream = null;

  private bool complete = false;

  private ByteBuffer zlibHeader = null;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// Compresses a source stream into gzip on demand. Compressed bytes are produced only when a reader
/// runs out, and are handed out from a pending array with a read position.
/// </summary>
internal sealed class GzipEncodingStream : IStreamAdapter {
  private IStreamAdapter source = null;

  private bool finished = false;

  private MemoryOutputStream output = new MemoryOutputStream();

  /// <summary>
  /// Available() is pendingLength - pendingPosition. pendingLength is set to pending.Length
  /// whenever pending is replaced.
  /// </summary>
  private byte[] pending = ProviderBase.EmptyBytes;

  private int pendingLength = 0;

  private int pendingPosition = 0;

  private System.IO.Compression.GZipStream gzip = null;

  /// <summary>
  /// The prefix is written into the compressor before any source bytes, so it leads the compressed
  /// output.
  /// </summary>
  public GzipEncodingStream(byte[] prefix, IStreamAdapter input) {
    source = input;
    try {
      gzip = new System.IO.Compression.GZipStream((System.IO.Stream)(IStreamAdapter)output, System.IO.Compression.CompressionMode.Compress);
      if (prefix != null && prefix.Length != 0) {
        gzip.Write(prefix, 0, prefix.Length);
      }
    }
    catch (System.Exception) {
    }
  }

  /// <summary>
  /// Returns the next byte as a value from 0 to 255, or -1 when Fill can supply nothing more.
  /// </summary>
  public override int ReadNextByte() {
    if (Available() == 0) {
      this.Fill();
      if (Available() == 0) {
        return -1;
      }
    }
    return pending[pendingPosition++];
  }

  public override int ReadFully(byte[] buffer) {
    return ReadBlock(buffer, 0, buffer.Length);
  }

  /// <summary>
  /// Copies until count bytes have been delivered or the stream ends. Fill only comes back empty
  /// after the source is exhausted, so a short result means the end was reached, and 0 means
  /// nothing was left.
  /// </summary>
  public override int ReadBlock(byte[] buffer, int offset, int count) {
    int total = 0;
    while (total < count) {
      if (Available() == 0) {
        this.Fill();
      }
      if (Available() == 0) {
        break;
      }
      // With 10 bytes wanted and 4 pending, the first pass takes 4. Fill then runs and the next
      // pass takes up to the remaining 6.
      int size = System.Math.Min(count - total, Available());
      Clock2.T(pending, pendingPosition, buffer, offset + total, size);
      total += size;
      pendingPosition += size;
    }
    return total;
  }

  public override int BytesLeft() {
    // Adds the pending compressed bytes to the source's remaining uncompressed count, and floors
    // the result at 0.
    int remaining = Available() + source.BytesLeft();
    return (remaining > 0) ? remaining : 0;
  }

  public override void CloseAdapter() {
    source.CloseAdapter();
    source = null;
  }

  /// <summary>
  /// Feeds 4096-byte source blocks into the GZipStream until compressed bytes appear, because
  /// GZipStream may hold input back over several writes. When the source returns 0 or less, Close
  /// writes the rest and the trailer, finished is set, and later calls return at once.
  /// </summary>
  private void Fill() {
    if (finished)
      return;
    while (Available() == 0) {
      byte[] block = new byte[4096];
      int read = source.ReadBlock(block, 0, block.Length);
      if (read > 0) {
        gzip.Write(block, 0, read);
        // Only when this check on output passes is pending replaced from output, with the read
        // position restarting at 0.
        if (output.I() > 0L) {
          pending = output.V();
          pendingPosition = 0;
          pendingLength = pending.Length;
          output.r();
        }
      }
      else {
        gzip.Close();
        finished = true;
        pending = output.V();
        pendingPosition = 0;
        pendingLength = pending.Length;
        return;
      }
    }
  }

  private int Available() {
    return pendingLength - pendingPosition;
  }
}
}
namespace BlobStorage {
using System;
/// <summary>
/// Feeds input that arrives in pieces to a DeflateStream reading from a MemoryStream it shares with
/// WriteInput. Calls alternate: one WriteInput, then ReadDecoded until it returns 0, as
/// ContentDecoder does.
/// </summary>
internal sealed class DeflateDecodeBuffer {
  private System.IO.MemoryStream input = new System.IO.MemoryStream();

  private System.IO.Compression.DeflateStream inflater = null;

  private int lastCount = 0;

  public DeflateDecodeBuffer() {
    inflater = new System.IO.Compression.DeflateStream(input, System.IO.Compression.CompressionMode.Decompress);
  }

  /// <summary>
  /// Writes at the current position and then seeks back by count, so the bytes just written are the
  /// next ones the DeflateStream reads. lastCount becomes count, so GetAvailable is nonzero until a
  /// read comes back empty.
  /// </summary>
  public void WriteInput(byte[] buffer, int offset, int count) {
    input.Write(buffer, offset, count);
    input.Seek(-count, System.IO.SeekOrigin.Current);
    lastCount = count;
  }

  public int ReadDecoded(byte[] buffer, int offset, int count) {
    lastCount = inflater.Read(buffer, offset, count);
    return lastCount;
  }

  /// <summary>
  /// Returns 0 only after the last ReadDecoded returned 0, or after WriteInput got 0 bytes.
  /// Otherwise it returns the whole stream length rather than the unread count, so it works only as
  /// a keep-reading flag.
  /// </summary>
  public int GetAvailable() {
    if (lastCount == 0)
      return 0;
    else
      return (int)input.Length;
  }
}
}
namespace BlobStorage {
using System;
/// <summary>
/// Wraps a bool in a reference type, so every holder of the same instance sees one value.
/// </summary>
internal sealed class FlagHolder {
  public bool IsSet = false;
}
}
namespace BlobStorage {
using System;
internal sealed class CookieEntry : ConfigBase {
  /// <summary>
  /// Returns null when the parsed parameter list is empty. Otherwise it builds an entry from the
  /// first item and from the expires, domain, path and secure lookups. sessionCookie is false
  /// whatever those lookups return.
  /// </summary>
  public static CookieEntry Parse(string text) {
    ObjectList2 parameters = HeaderParameter.I(text);
    if (parameters.Count > 0) {
      HeaderParameter first = (HeaderParameter)parameters[0];
      string cookieName = first.a();
      string cookieValue = first.H();
      string cookieExpires = HeaderParameter.n(parameters, "expires");
      string cookieDomain = HeaderParameter.n(parameters, "domain");
      string cookiePath = HeaderParameter.n(parameters, "path");
      bool cookieSecure = HeaderParameter.e(parameters, "secure");
      return new CookieEntry(cookieName, cookieValue, cookieExpires, cookieDomain, cookiePath, cookieSecure, false);
    }
    else
      return null;
  }

  /// <summary>
  /// The constructors without attributes use empty strings, not secure, and mark the entry as a
  /// session cookie.
  /// </summary>
  public CookieEntry() : this("", "", "", "", "", false, true) {
  }

  public CookieEntry(string cookieName, string cookieValue) : this(cookieName, cookieValue, "", "", "", false, true) {
  }

  public CookieEntry(string cookieName, string cookieValue, string cookieExpires, string cookieDomain, string cookiePath, bool cookieSecure, bool sessionCookie) {
    name = cookieName;
    value = cookieValue;
    expires = cookieExpires;
    domain = cookieDomain;
    path = cookiePath;
    secure = cookieSecure;
    session = sessionCookie;
  }

  public string GetName() {
    return name;
  }

  public string GetValue() {
    return value;
  }

  public string GetExpires() {
    return expires;
  }

  public string GetDomain() {
    return domain;
  }

  public string GetPath() {
    return path;
  }

  public bool IsSecure() {
    return secure;
  }

  public void SetName(string cookieName) {
    name = cookieName;
  }

  public void SetValue(string cookieValue) {
    value = cookieValue;
  }

  public bool IsSessionCookie() {
    return session;
  }

  /// <summary>
  /// A string argument matches on name alone. Another CookieEntry matches when name, domain and
  /// path all agree, so cookies that differ only in value, expiry or secure compare equal.
  /// </summary>
  public override bool Equals(object other) {
    if (other is string) {
      return name.Equals(other);
    }
    else if (other is CookieEntry) {
      CookieEntry cookie = (CookieEntry)other;
      return name.Equals(cookie.name) && domain.Equals(cookie.domain) && path.Equals(cookie.path);
    }
    else {
      return base.Equals(other);
    }
  }

  public override int GetHashCode() {
    return base.GetHashCode();
  }

  public override string ToString() {
    return name + "=" + value;
  }

  /// <summary>
  /// MemberwiseClone copies every field, and all the fields are strings and bools.
  /// </summary>
  public override object Clone() {
    return MemberwiseClone();
  }

  private string domain;
  private string expires;
  private string name;
  private string path;
  private bool secure;
  private string value;
  private bool session;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// Base HTTP/2 frame: a 9-byte header holding a 24-bit payload length, an 8-bit type, 8-bit flags
/// and a 32-bit stream ID, followed by the payload. Subclasses build their payload, set the type
/// and payload, then call base ToBytes.
/// </summary>
internal class Http2Frame {
  public int GetPayloadLength() {
    return payloadLength;
  }

  public int GetFrameType() {
    return frameType;
  }

  public int GetFlags() {
    return flags;
  }

  public int GetStreamId() {
    return streamId;
  }

  public byte[] GetPayload() {
    return payload;
  }

  public void SetFrameType(int value) {
    frameType = value;
  }

  public void SetFlags(int value) {
    flags = value;
  }

  public void SetStreamId(int value) {
    streamId = value;
  }

  public void SetPayload(byte[] value) {
    payload = value;
  }

  /// <summary>
  /// The length is written as 0 and then patched once the payload is in place, and a null payload
  /// gives length 0. A 12-byte payload produces a 21-byte frame.
  /// </summary>
  public virtual byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteInt24(0);
    writer.WriteByte((byte)frameType);
    writer.WriteByte((byte)flags);
    writer.WriteInt32(streamId);
    if (payload != null)
      writer.WriteBytes(payload);
    writer.WriteInt24At(0, (payload == null) ? 0 : payload.Length);
    return writer.ToArray();
  }

  /// <summary>
  /// Reads exactly the advertised payload length after the header, and any further bytes in data
  /// are not read.
  /// </summary>
  public virtual void FromBytes(byte[] data) {
    PacketBuffer reader = new PacketBuffer(data);
    payloadLength = reader.ReadInt24();
    frameType = (reader.ReadByte() & 255);
    flags = (reader.ReadByte() & 255);
    streamId = reader.ReadInt32();
    payload = reader.ReadBytes(payloadLength);
  }

  private int payloadLength = 0;
  private int frameType = 0;
  private int flags = 0;
  private int streamId = 0;
  private byte[] payload = null;
}
}
namespace BlobStorage {
using System;
internal sealed class Http2DataFrame : Http2Frame {
  /// <summary>
  /// data always becomes a new array of length count, so count 0 gives an empty array. The Clock2.T
  /// call runs only when count is positive.
  /// </summary>
  public void SetData(byte[] buffer, int offset, int count) {
    data = new byte[count];
    if (count > 0) {
      Clock2.T(buffer, offset, data, 0, count);
    }
  }

  public int GetPadLength() {
    return padLength;
  }

  public byte[] GetData() {
    return data;
  }

  public bool IsEndStream() {
    // END_STREAM is flag bit 1.
    return (GetFlags() & 1) == 1;
  }

  public void MarkEndStream() {
    SetFlags(GetFlags() | 1);
  }

  /// <summary>
  /// With padding, the payload is the pad-length byte, the data, then padLength zero bytes, and
  /// flag 8 (PADDED) is set. For example, 10 data bytes with padLength 5 give a 16-byte payload.
  /// </summary>
  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    if (padLength > 0) {
      writer.WriteByte((byte)padLength);
      SetFlags(GetFlags() | 8);
    }
    writer.WriteBytes(data);
    if (padLength > 0)
      writer.WriteBytes(new byte[padLength]);
    SetFrameType(0);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  /// <summary>
  /// When PADDED is set, the data length is the payload length minus the pad-length byte and the
  /// padding, for example 20 - 1 - 5 = 14.
  /// </summary>
  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    int dataLength = GetPayloadLength();
    if ((GetFlags() & 8) == 8) {
      padLength = (reader.ReadByte() & 255);
      dataLength = dataLength - 1 - padLength;
      if (!(GetPadLength() < GetPayloadLength())) {
        throw new MailProtocolException(1, "PROTOCOL_ERROR: Receive Data Frame with PadLength " + GetPadLength().ToString() + " more than dataLen " + dataLength.ToString() + ".");
      }
    }
    data = reader.ReadBytes(dataLength);
  }

  private int padLength = 0;
  private byte[] data = null;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// HEADERS frame. It also holds the static HPACK integer and header-block coders that PUSH_PROMISE
/// and CONTINUATION frames reuse.
/// </summary>
internal sealed class Http2HeadersFrame : Http2Frame {
  public void SetEndStream(bool value) {
    huffman = value;
  }

  public ObjectList2 GetHeaders() {
    return headers;
  }

  /// <summary>
  /// Hides the byte[] GetPayload with a bool END_STREAM check, which is why FromBytes calls
  /// base.GetPayload() to get the bytes.
  /// </summary>
  public new bool GetPayload() {
    return (GetFlags() & 1) == 1;
  }

  public bool IsEndHeaders() {
    return (GetFlags() & 4) == 4;
  }

  /// <summary>
  /// PRIORITY is flag bit 32. When it is set, a 4-byte dependency and a 1-byte weight come before
  /// the header block.
  /// </summary>
  public bool HasPriority() {
    return (GetFlags() & 32) == 32;
  }

  public void MarkEndStream() {
    SetFlags(GetFlags() | 1);
  }

  public void MarkEndHeaders() {
    SetFlags(GetFlags() | 4);
  }

  private bool huffman = true;

  private int padLength = 0;

  private int weight = 0;

  private int streamDependency = 0;

  private ObjectList2 headers = new ObjectList2();

  private Http2Stream stream = null;

  public Http2HeadersFrame(Http2Stream owner) {
    stream = owner;
  }

  /// <summary>
  /// Returns true for the listed connection-specific names, compared without case, and for te with
  /// any value other than trailers. For example, (Connection, close) and (te, gzip) give true,
  /// while (te, trailers) gives false.
  /// </summary>
  public static bool IsConnectionHeader(string name, string value) {
    for (int index = 0; index < connectionHeaders.Length; index++) {
      if (ByteSlicer.EqualsIgnoreCase(name, connectionHeaders[index])) {
        return true;
      }
      if (ByteSlicer.EqualsIgnoreCase(name, "te") && !ByteSlicer.EqualsIgnoreCase(value, "trailers")) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The payload order is: optional pad length, the priority fields when flag 32 was already set,
  /// the HPACK block, then the padding.
  /// </summary>
  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    if (padLength > 0) {
      writer.WriteByteValue(padLength);
      SetFlags(GetFlags() | 8);
    }
    if (HasPriority()) {
      writer.WriteInt32(streamDependency);
      writer.WriteByteValue(weight);
    }
    // The header block comes from EncodeHeaders. Its last argument, a comma-separated list of
    // names kept out of the dynamic table, comes from GetLabel.
    writer.WriteBytes(EncodeHeaders(huffman, stream.N, stream.G().GetInboundTable(), stream.G().GetLabel()));
    if (padLength > 0) {
      writer.WriteBytes(new byte[padLength]);
    }
    SetFrameType(1);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  /// <summary>
  /// The header block is everything after the pad-length and priority fields, and padLength is
  /// trimmed from its end before decoding.
  /// </summary>
  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(base.GetPayload());
    if ((GetFlags() & 8) == 8) {
      padLength = (reader.ReadByte() & 255);
      if (!(padLength < GetPayloadLength())) {
        throw new MailProtocolException(1, "PROTOCOL_ERROR: Received HeadersFrame has padLength greater than dataLength");
      }
    }
    if (HasPriority()) {
      streamDependency = reader.ReadInt32();
      weight = (reader.ReadByte() & 255);
    }
    byte[] block = reader.ReadRemainingBytes();
    headers = DecodeHeaders(block, 0, block.Length - padLength, stream);
  }

  /// <summary>
  /// HPACK integer: small values fit in the prefix, larger ones fill the prefix and then write
  /// 7-bit groups, low group first, with the top bit as a continuation mark. For 1337 with a 5-bit
  /// prefix: 31, then 1306 % 128 = 26 + 128 = 154, then 10. A value equal to the mask, such as 127
  /// with 7 bits, gives 127 and then 0.
  /// </summary>
  public static byte[] EncodeInteger(int value, int prefixBits) {
    ByteBuffer4 result = new ByteBuffer4();
    int mask = (1 << prefixBits) - 1;
    if (value < mask) {
      result.r((byte)(value & 255));
    }
    else {
      result.r((byte)(mask & 255));
      value -= mask;
      while (!(value < 128)) {
        result.r((byte)((value % 128) + 128 & 255));
        value /= 128;
      }
      result.r((byte)(value & 255));
    }
    return result.Q();
  }

  /// <summary>
  /// Masks the caller's flag bits out of the first byte, then adds 7-bit groups until a byte
  /// without the top bit. Bytes 31, 154, 10 with a 5-bit prefix give 31 + 26 + 10 * 128 = 1337.
  /// </summary>
  public static int DecodeInteger(PacketBuffer reader, int prefixBits) {
    int mask = (1 << prefixBits) - 1;
    int value = reader.ReadByte() & 255 & mask;
    if (value < mask)
      return value;
    int shift = 0;
    int next;
    do {
      next = reader.ReadByte() & 255;
      value += ((next & 127) * (1 << shift));
      shift += 7;
    } while ((next & 128) == 128);
    return value;
  }

  /// <summary>
  /// Picks one representation per header: fully indexed, indexed name with a literal value, or
  /// literal name and value. Names in the unindexed list use the 4-bit form and never enter the
  /// table.
  /// </summary>
  public static byte[] EncodeHeaders(bool useHuffman, ObjectList2 headerList, HpackTable table, string unindexedNames) {
    // Splits the comma-separated name list, or uses an empty list when the string is empty.
    string[] unindexed = ((unindexedNames.Length > 0)) ? ByteSlicer.SplitAt(unindexedNames, ",", true) : new string[0];
    PacketBuffer writer = new PacketBuffer();
    for (int index = 0; index < headerList.Count; index++) {
      bool neverIndexed = false;
      // Names are lower-cased with the invariant culture before lookup and encoding, and values
      // are sent as given.
      string name = ((HeaderEntry)headerList[index]).a().ToLower(System.Globalization.CultureInfo.InvariantCulture);
      string value = ((HeaderEntry)headerList[index]).T();
      for (int item = 0; item < unindexed.Length; item++) {
        if (ByteSlicer.EqualsIgnoreCase(name, unindexed[item])) {
          neverIndexed = true;
          break;
        }
      }
      // A full name and value match is sent as one byte sequence: the index with a 7-bit prefix
      // and the top bit set. Index 2 gives 0x82.
      int tableIndex = table.S(new HeaderEntry(name, value));
      if (tableIndex != -1) {
        byte[] indexed = EncodeInteger(tableIndex, 7);
        indexed[0] |= 128;
        writer.WriteBytes(indexed);
      }
      else {
        // A name-only match writes the name index, then the value as a literal. Unindexed names
        // use a 4-bit prefix with the top nibble cleared, and all others use a 6-bit prefix with
        // 0x40 set.
        tableIndex = table.f(name);
        if (tableIndex != -1) {
          byte[] nameIndex = null;
          if (neverIndexed) {
            nameIndex = EncodeInteger(tableIndex, 4);
            nameIndex[0] &= 15;
          }
          else {
            nameIndex = EncodeInteger(tableIndex, 6);
            nameIndex[0] |= 64;
          }
          writer.WriteBytes(nameIndex);
        }
        else {
          // With no name match, a single 0x00 or 0x40 byte is followed by the name as a literal
          // string.
          if (neverIndexed)
            writer.WriteByte(0x00);
          else
            writer.WriteByte(0x40);
          // For Huffman strings, the top bit of the 7-bit length is set and the length counts
          // encoded bytes. Plain strings write name.Length without that bit.
          if (useHuffman) {
            byte[] encodedName = HuffmanCoder.r(name);
            int encodedNameLength = encodedName.Length;
            byte[] nameLength = EncodeInteger(encodedNameLength, 7);
            nameLength[0] |= 128;
            writer.WriteBytes(nameLength);
            writer.WriteRange(encodedName, 0, encodedNameLength);
          }
          else {
            byte[] nameLength = EncodeInteger(name.Length, 7);
            writer.WriteBytes(nameLength);
            writer.WriteBytes(ByteSlicer.ToUtf8Bytes(name));
          }
        }
        if (useHuffman) {
          byte[] encodedValue = HuffmanCoder.r(value);
          int encodedValueLength = encodedValue.Length;
          byte[] valueLength = EncodeInteger(encodedValueLength, 7);
          valueLength[0] |= 128;
          writer.WriteBytes(valueLength);
          writer.WriteRange(encodedValue, 0, encodedValueLength);
        }
        else {
          byte[] valueLength = EncodeInteger(value.Length, 7);
          writer.WriteBytes(valueLength);
          writer.WriteBytes(ByteSlicer.ToUtf8Bytes(value));
        }
        // Only 0x40 forms reach this update, since the peer adds those pairs to its own dynamic
        // table. The encoder's table has to follow the same changes for its indexes to stay in
        // step.
        if (!neverIndexed) {
          table.a(name, value);
          table.H(4096);
        }
      }
    }
    return writer.ToArray();
  }

  /// <summary>
  /// Peeks at the first byte without consuming it to get the Huffman bit. DecodeInteger then
  /// consumes the length with that bit masked off.
  /// </summary>
  private static string ReadString(PacketBuffer reader) {
    int first = reader.GetByteAt(reader.GetPosition());
    bool huffmanEncoded = ((first & 128) == 128);
    int length = DecodeInteger(reader, 7);
    if (huffmanEncoded) {
      return HuffmanCoder.a(reader.ReadBytes(length));
    }
    else {
      return ByteSlicer.BytesToString(reader.ReadBytes(length));
    }
  }

  /// <summary>
  /// Walks the block one field at a time, telling the representations apart by the high bits of the
  /// first byte. Every pass adds one HeaderEntry, except for table size updates.
  /// </summary>
  public static ObjectList2 DecodeHeaders(byte[] block, int offset, int length, Http2Stream owner) {
    HpackTable table = owner.G().GetOutboundTable();
    ObjectList2 result = new ObjectList2();
    PacketBuffer reader = new PacketBuffer(block);
    while (reader.GetPosition() + offset < length) {
      int tableIndex = 0;
      string name = "";
      string value = "";
      int first = reader.GetByteAt(reader.GetPosition());
      // The pattern 1xxxxxxx is an indexed field, so both name and value come from the table
      // entry.
      if ((first & 128) == 128) {
        tableIndex = DecodeInteger(reader, 7);
        name = table.a(tableIndex).a();
        value = table.a(tableIndex).T();
      }
      else if ((first & 64) == 64) {
        if (!(first == 64)) {
          tableIndex = DecodeInteger(reader, 6);
          name = table.a(tableIndex).a();
        }
        else {
          reader.ReadByte();
          name = ReadString(reader);
        }
        value = ReadString(reader);
        table.a(name, value);
        table.H(owner.G().GetHeaderTableSize());
      }
      else if ((first & 240) == 16) {
        if (!(first == 16)) {
          tableIndex = DecodeInteger(reader, 4);
          name = table.a(tableIndex).a();
        }
        else {
          reader.ReadByte();
          name = ReadString(reader);
        }
        value = ReadString(reader);
      }
      else if ((first & 15) == first) {
        if (first != 0) {
          tableIndex = DecodeInteger(reader, 4);
          name = table.a(tableIndex).a();
        }
        else {
          reader.ReadByte();
          name = ReadString(reader);
        }
        value = ReadString(reader);
      }
      else if ((first & 32) == 32) {
        int tableSize = DecodeInteger(reader, 5);
        owner.G().SetHeaderTableSize(tableSize);
        table.H(tableSize);
        owner.G().LogInfo("HTTP/2 Headers frame received. SETTINGS_HEADER_TABLE_SIZE : " + tableSize.ToString() + ".", "Info");
        continue;
      }
      result.Add(new HeaderEntry(name, value));
    }
    return result;
  }

  /// <summary>
  /// Connection-specific header names checked by IsConnectionHeader.
  /// </summary>
  private static string[] connectionHeaders = new string[] { "connection", "keep-alive", "proxy-connection", "transfer-encoding", "upgrade" };
}
}
namespace BlobStorage {
using System;
/// <summary>
/// PRIORITY payload: a 4-byte stream dependency and a 1-byte weight, 5 bytes in all.
/// </summary>
internal sealed class Http2PriorityFrame : Http2Frame {
  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteInt32(streamDependency);
    writer.WriteByte((byte)weight);
    SetFrameType(2);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    streamDependency = reader.ReadInt32();
    weight = (reader.ReadByte() & 255);
  }

  private int streamDependency = 0;
  private int weight = 0;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// RST_STREAM payload is just the 4-byte error code.
/// </summary>
internal sealed class Http2RstStreamFrame : Http2Frame {
  public void SetErrorCode(int value) {
    errorCode = value;
  }

  public int GetErrorCode() {
    return errorCode;
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteInt32(errorCode);
    SetFrameType(3);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    errorCode = reader.ReadInt32();
  }

  private int errorCode = 0;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// SETTINGS frame in which -1 marks a setting as absent. ToBytes writes each present setting as a
/// 2-byte ID and a 4-byte value, so the preface's two settings make a 12-byte payload.
/// </summary>
internal sealed class Http2SettingsFrame : Http2Frame {
  public int GetHeaderTableSize() {
    return headerTableSize;
  }

  public new int GetFrameType() {
    return enablePush;
  }

  public int GetMaxConcurrentStreams() {
    return maxConcurrentStreams;
  }

  public int GetInitialWindowSize() {
    return initialWindowSize;
  }

  public int GetMaxFrameSize() {
    return maxFrameSize;
  }

  public int GetMaxHeaderListSize() {
    return maxHeaderListSize;
  }

  public void SetMaxConcurrentStreams(int value) {
    maxConcurrentStreams = value;
  }

  public void SetInitialWindowSize(int value) {
    initialWindowSize = value;
  }

  /// <summary>
  /// ACK is flag bit 1.
  /// </summary>
  public bool IsAck() {
    return (GetFlags() & 1) == 1;
  }

  public new void GetPayloadLength() {
    SetFlags(GetFlags() | 1);
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    if (!(headerTableSize == -1)) {
      writer.WriteUInt16(1);
      writer.WriteInt32(headerTableSize);
    }
    if (!(enablePush == -1)) {
      writer.WriteUInt16(2);
      writer.WriteInt32(enablePush);
    }
    if (!(maxConcurrentStreams == -1)) {
      writer.WriteUInt16(3);
      writer.WriteInt32(maxConcurrentStreams);
    }
    if (!(initialWindowSize == -1)) {
      writer.WriteUInt16(4);
      writer.WriteInt32(initialWindowSize);
    }
    if (!(maxFrameSize == -1)) {
      writer.WriteUInt16(5);
      writer.WriteInt32(maxFrameSize);
    }
    if (!(maxHeaderListSize == -1)) {
      writer.WriteUInt16(6);
      writer.WriteInt32(maxHeaderListSize);
    }
    SetFrameType(4);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  /// <summary>
  /// Reads 6-byte entries until the payload is used up. An unknown ID still consumes its 4-byte
  /// value, so later entries stay aligned, and a repeated ID keeps its last value.
  /// </summary>
  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    while (reader.GetRemaining() > 0) {
      int setting = reader.ReadInt16();
      switch (setting) {
        case 1: {
          headerTableSize = reader.ReadInt32();
          break;
        }
        case 2: {
          enablePush = reader.ReadInt32();
          break;
        }
        case 3: {
          maxConcurrentStreams = reader.ReadInt32();
          break;
        }
        case 4: {
          initialWindowSize = reader.ReadInt32();
          break;
        }
        case 5: {
          maxFrameSize = reader.ReadInt32();
          break;
        }
        case 6: {
          maxHeaderListSize = reader.ReadInt32();
          break;
        }
        default: {
          reader.ReadInt32();
          break;
        }
      }
    }
  }

  private int headerTableSize = -1;

  private int enablePush = -1;

  private int maxConcurrentStreams = -1;

  private int initialWindowSize = -1;

  private int maxFrameSize = -1;

  private int maxHeaderListSize = -1;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// PUSH_PROMISE: an optional pad length, a 4-byte promised stream ID, then a header block decoded
/// with the same HPACK decoder as HEADERS.
/// </summary>
internal sealed class Http2PushPromiseFrame : Http2Frame {
  public ObjectList2 GetPromisedHeaders() {
    return headers;
  }

  public bool IsEndHeaders() {
    return (GetFlags() & 4) == 4;
  }

  private int padLength = 0;

  private int promisedStreamId = 0;

  private byte[] headerBlock = null;

  private ObjectList2 headers = new ObjectList2();

  private Http2Stream stream = null;

  public Http2PushPromiseFrame(Http2Stream owner) {
    stream = owner;
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    if (padLength > 0) {
      writer.WriteByteValue(padLength);
      SetFlags(GetFlags() | 8);
    }
    writer.WriteInt32(promisedStreamId);
    writer.WriteBytes(headerBlock);
    if (padLength > 0) {
      writer.WriteBytes(new byte[padLength]);
    }
    SetFrameType(5);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  /// <summary>
  /// The header block size is the payload length minus the pad-length byte, the padding and the
  /// 4-byte promised ID. A 30-byte payload with padding 5 gives 30 - 1 - 5 - 4 = 20.
  /// </summary>
  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    int length = GetPayloadLength();
    if ((GetFlags() & 8) == 8) {
      padLength = (reader.ReadByte() & 255);
      length = length - 1 - padLength;
    }
    promisedStreamId = reader.ReadInt32();
    headerBlock = reader.ReadBytes(length - 4);
    headers = Http2HeadersFrame.DecodeHeaders(headerBlock, 0, headerBlock.Length - padLength, stream);
  }
}
}
namespace BlobStorage {
using System;
/// <summary>
/// PING: the whole payload is opaque data, and MarkAck sets flag 1.
/// </summary>
internal sealed class Http2PingFrame : Http2Frame {
  public void SetOpaqueData(byte[] value) {
    opaqueData = value;
  }

  public byte[] GetOpaqueData() {
    return opaqueData;
  }

  public new bool GetPayloadLength() {
    return (GetFlags() & 1) == 1;
  }

  public void MarkAck() {
    SetFlags(GetFlags() | 1);
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteBytes(opaqueData);
    SetFrameType(6);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    opaqueData = reader.ReadRemainingBytes();
  }

  private byte[] opaqueData = null;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// GOAWAY: the last stream ID and the error code, then optional debug data, which is read only when
/// bytes remain after those 8.
/// </summary>
internal sealed class Http2GoAwayFrame : Http2Frame {
  public int GetLastStreamId() {
    return lastStreamId;
  }

  public int GetErrorCode() {
    return errorCode;
  }

  public byte[] GetDebugData() {
    return debugData;
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteInt32(lastStreamId);
    writer.WriteInt32(errorCode);
    if (debugData != null)
      writer.WriteBytes(debugData);
    SetFrameType(7);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    lastStreamId = reader.ReadInt32();
    errorCode = reader.ReadInt32();
    if (reader.GetRemaining() > 0)
      debugData = reader.ReadRemainingBytes();
  }

  private int lastStreamId = 0;
  private int errorCode = 0;
  private byte[] debugData = null;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// WINDOW_UPDATE payload is the 4-byte increment. SendPreface sends it with the default stream ID
/// 0, so it applies to the whole connection.
/// </summary>
internal sealed class Http2WindowUpdateFrame : Http2Frame {
  public void SetWindowSizeIncrement(int value) {
    windowSizeIncrement = value;
  }

  public new int GetStreamId() {
    return windowSizeIncrement;
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteInt32(windowSizeIncrement);
    SetFrameType(8);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    windowSizeIncrement = reader.ReadInt32();
  }

  private int windowSizeIncrement = 0;
}
}
namespace BlobStorage {
using System;
/// <summary>
/// CONTINUATION: the entire payload is header block data, decoded with the shared HPACK decoder up
/// to the payload length.
/// </summary>
internal sealed class Http2ContinuationFrame : Http2Frame {
  public new ObjectList2 GetStreamId() {
    return headers;
  }

  public bool IsEndHeaders() {
    return (GetFlags() & 4) == 4;
  }

  private byte[] headerBlock = null;

  private ObjectList2 headers = new ObjectList2();

  private Http2Stream stream = null;

  public Http2ContinuationFrame(Http2Stream owner) {
    stream = owner;
  }

  public override byte[] ToBytes() {
    PacketBuffer writer = new PacketBuffer();
    writer.WriteBytes(headerBlock);
    SetFrameType(9);
    SetPayload(writer.ToArray());
    return base.ToBytes();
  }

  public override void FromBytes(byte[] frame) {
    base.FromBytes(frame);
    PacketBuffer reader = new PacketBuffer(GetPayload());
    headerBlock = reader.ReadRemainingBytes();
    headers = Http2HeadersFrame.DecodeHeaders(headerBlock, 0, GetPayloadLength(), stream);
  }
}
}
