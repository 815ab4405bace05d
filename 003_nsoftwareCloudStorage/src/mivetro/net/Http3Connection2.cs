/*
 * Runs an HTTP/3 client exchange over a QUIC relay object on behalf of an HttpClientSession.
 * OpenControlStreamsAsync resets state, connects, and opens three unidirectional streams: control
 * (SETTINGS and MAX_PUSH_ID frames), QPACK encoder and QPACK decoder. Requests go out through
 * RegisterRequestStream, SendHeadersAsync and SendBodyAsync. Incoming bytes arrive through
 * ReceiveStreamDataAsync, which classifies each stream on its first chunk, buffers the bytes and
 * parses frames; ProcessIncomingFrameAsync then turns those frames into session.tt callbacks with
 * event codes 0 to 3. The stream id fields and the three hashtables are shared by sending,
 * receiving and stream naming, and ResetState clears them before each connect.
 */
namespace BlobStorage
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Acts as the event sink for EventRelay2, which is built with this instance in
    /// InitializeConnection, so the relay calls back into the stream, SSL and close handlers below.
    /// </summary>
    sealed class Http3Connection2 : IChunkedUploader, ISslEvents
    {
        private HttpClientSession session = null;
        private EventRelay2 quic = null;
        private ControlStreamHandler handler = null;
        /// <summary>
        /// Each of the six stream id fields starts at -1, meaning not yet opened; GetStreamName and
        /// ReceiveStreamDataAsync compare incoming ids against them.
        /// </summary>
        private long ourControlStreamId = -1L;
        private long peerControlStreamId = -1L;
        private long ourEncoderStreamId = -1L;
        private long peerEncoderStreamId = -1L;
        private long ourDecoderStreamId = -1L;
        private long peerDecoderStreamId = -1L;
        /// <summary>
        /// Maps a peer push stream id to the push id read from its first bytes.
        /// </summary>
        private Hashtable pushStreams = new Hashtable();
        /// <summary>
        /// With this initial value GetMaxPushId is positive, so OpenControlStreamsAsync adds a
        /// MAX_PUSH_ID frame to the control stream.
        /// </summary>
        private long maxPushId = int.MaxValue;
        /// <summary>
        /// Local QPACK limits, sent in our SETTINGS frame and passed to handler.H(true, ...) once
        /// the control streams are open.
        /// </summary>
        private long maxTableCapacity = 1048576;
        private long blockedStreams = 10;
        private long peerSettingValue = -1L;
        /// <summary>
        /// Holds only the headers of the latest PUSH_PROMISE, because it is cleared before each
        /// decode.
        /// </summary>
        private ObjectList pushPromiseHeaders = new ObjectList();
        /// <summary>
        /// Accumulated unparsed bytes per stream id. An entry exists only after a stream's first
        /// chunk has been classified, so a missing entry tells ReceiveStreamDataAsync to read the
        /// stream type prefix.
        /// </summary>
        private Hashtable streamBuffers = new Hashtable();
        /// <summary>
        /// Request stream ids mapped to themselves; membership alone decides whether incoming data
        /// on that id is parsed as frames.
        /// </summary>
        private Hashtable requestStreams = new Hashtable();
        /// <summary>
        /// A single value shared by all streams. ReadContentLength sets it on every HEADERS frame,
        /// and -1 means no content-length header was seen.
        /// </summary>
        private long contentLength = -1L;
        /// <summary>
        /// Besides being exposed through IsPaused and SetPaused, this flag picks the value
        /// ResetState passes to quic.l: the session log level when paused, otherwise 0.
        /// </summary>
        private bool paused = false;

        /// <summary>
        /// The relay is created here through InitializeConnection, so quic is non-null for every
        /// other member.
        /// </summary>
        public Http3Connection2(HttpClientSession c)
        {
            this.session = c;
            InitializeConnection();
        }

        public long GetMaxPushId()
        {
            return maxPushId;
        }

        public bool IsPaused()
        {
            return paused;
        }

        public void SetPaused(bool c)
        {
            paused = c;
        }

        public string GetConnectionInfo()
        {
            return quic.iG();
        }

        public bool IsConnected()
        {
            return quic.IsConnected();
        }

        /// <summary>
        /// When c is false the method returns after the streams are opened, without awaiting
        /// WaitReadyAsync.
        /// </summary>
        public async Task ConnectAsync(bool c)
        {
            await OpenControlStreamsAsync();

            if (c)
            {
                await WaitReadyAsync();
            }
        }

        /// <summary>
        /// ResetState runs first so the handler and every stream id from an earlier connection are
        /// discarded before new streams are opened.
        /// </summary>
        public async Task OpenControlStreamsAsync()
        {
            ResetState();

            // The relay receives a ConnectionTimeout option whose value is the result of casting
            // the session to ProxyConnection and awaiting its ConnectAsync.
            await quic.h("ConnectionTimeout=" + ((ProxyConnection)session).ConnectAsync());

		    quic.bfz = ((ExpectClient)session).GetTimeout();
            // Host and port come from the session; the control, encoder and decoder streams below
            // are opened only after this call completes.
            await quic.CloseWithReasonAsync(session.GetRemoteHost(), session.GetRemotePort());

            //Control Stream
            ourControlStreamId = quic.OpenUniStreamId();
            // Despite its name, this list holds frames for SendFramesAsync and not header strings.
            ObjectList headers = new ObjectList();
                SettingsFrame ws = new SettingsFrame();
                ws.o(maxTableCapacity);
                ws.U(blockedStreams);
                headers.Add(ws);
                if (GetMaxPushId() > 0)
                {
                    MaxPushIdFrame goAway = new MaxPushIdFrame();
                        goAway.a(GetMaxPushId());
                    headers.Add(goAway);
            }
            // A closeDelta of 0 makes SendFramesAsync write a leading 0 before the frames, which
            // matches the control stream type 0x00 that ReceiveStreamDataAsync expects on peer
            // unidirectional streams.
            await this.SendFramesAsync(ourControlStreamId, headers, 0, false);

            //Encoder Stream
            ourEncoderStreamId = quic.OpenUniStreamId();
            // The encoder stream carries only its one type byte 0x2 for now; later QPACK
            // instructions are written to it by SendHeadersAsync.
            await quic.WriteStreamAsync(ourEncoderStreamId, new byte[] { 0x2 }, 0, 1);

            //Decoder Stream
            ourDecoderStreamId = quic.OpenUniStreamId();
            await quic.WriteStreamAsync(ourDecoderStreamId, new byte[] { 0x3 }, 0, 1);

            LogMessage(3, "Open Our Encoder Stream(id=" + ourEncoderStreamId + ")", "Info");
            LogMessage(3, "Open Our Decoder Stream(id=" + ourDecoderStreamId + ")", "Info");

            // Our table capacity and blocked stream limits are registered with the handler only
            // after all three local streams exist; the SETTINGS case of ProcessIncomingFrameAsync
            // passes the peer's values with false.
            handler.H(true, maxTableCapacity, blockedStreams);
        }

        public async Task WaitReadyAsync()
        {
            await quic.SendHandshakeDoneAsync();
        }

        public async Task DrainAsync()
        {
            await quic.Ov();
        }

        public async Task<string> ReadStringAsync(ConfigEntry2 c)
        {
            return await quic.QueryOptionAsync(c);
        }

        /// <summary>
        /// Returns a flat list of alternating names and values. The four pseudo headers come first:
        /// the method in upper case, scheme c, path g, and authority built from pC and pK joined by
        /// a colon.
        /// </summary>
        public async Task<ObjectList> GetResponseHeadersAsync(string c, string f, string g)
        {
            //Pseudo headers
            ObjectList headers = new ObjectList();
                headers.Add(":method");
                headers.Add(f.ToUpper(System.Globalization.CultureInfo.InvariantCulture));

                headers.Add(":scheme");
                headers.Add(c);

                headers.Add(":path");
                headers.Add(g);

                headers.Add(":authority");
                headers.Add(this.session.pC() + ":" + this.session.pK());

            // The session supplies the remaining headers as one CRLF-separated text block, which
            // is split into lines below.
            string raw = await this.session.U(f, false);
            string[] lines = StringUtil.Xn(raw, "\r\n");
            raw = null;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // Only the first colon splits a line, so "X-Test: a:b" gives name "X-Test" and
                // value "a:b". Lines with no colon, such as an empty line, are skipped.
                int idx = line.IndexOf(":", StringComparison.Ordinal);
                if (idx < 0)
                {
                    continue;
                }
                string name = StringUtil.XP(line, 0, idx).Trim();
                string value = StringUtil.XU(line, idx + 1).Trim();
                // Host and Connection lines are dropped, since :authority already carries the
                // host.
                if (StringUtil.Xd(name, "Host") || StringUtil.Xd(name, "Connection"))
                {
                    continue;
                }
                headers.Add(name);
                headers.Add(value);
                line = null;
                name = null;
                value = null;
            }
            return headers;
        }

        /// <summary>
        /// The new bidirectional id must be recorded before any response data arrives, or
        /// ReceiveStreamDataAsync logs that data as coming from an unknown stream and ignores it.
        /// </summary>
        public long RegisterRequestStream()
        {
            long requestStreamId = quic.OpenBidiStreamId();

            ThreadUtil.i(requestStreams, requestStreamId, requestStreamId);

            return requestStreamId;
        }

        public async Task SendHeadersAsync(long streamId, ObjectList headers, bool bm)
        {
            MessageBuffer Frame = new MessageBuffer();
            MessageBuffer FrameBytes = new MessageBuffer();

            // The handler fills two buffers: Frame receives the encoded field section for the
            // HEADERS frame, and FrameBytes receives instructions for our encoder stream.
            handler.a(headers, FrameBytes, Frame);
            if (FrameBytes.o() > 0)
            {
                // Encoder stream bytes are written before the HEADERS frame is sent, and only when
                // the handler produced some.
                await quic.WriteStreamAsync(ourEncoderStreamId, FrameBytes.e(), 0, FrameBytes.o());
            }

            //Headers Frame
            HeadersFrame headerFrame = new HeadersFrame();
            headerFrame.L(Frame.e());
            LogMessage(3, "==> stream id: " + streamId + ", frame: " + headerFrame, "Frame");
            VarIntBuffer2 hFrameBytes = new VarIntBuffer2();
            headerFrame.T(hFrameBytes);

            // bm is handed to SendStreamAsync together with the HEADERS frame bytes.
            await quic.SendStreamAsync(streamId, hFrameBytes.e(), 0, hFrameBytes.o(), bm);
        }

        /// <summary>
        /// Each read from the body becomes one DATA frame, and an empty DATA frame sent with true
        /// ends the stream. The bm flag here controls only whether the body is closed with qv in
        /// the finally block.
        /// </summary>
        public async Task SendBodyAsync(long streamId, BodyStream body, bool bm)
        {
            try
            {
                session.tv("Sending Body", "Info");

                int bytesRead = 0;
                byte[] buffer = null;
                // 1024 * 1024 * 5 = 5,242,880 bytes per read, so a 12 MB body leaves as frames of
                // 5,242,880, 5,242,880 and 1,514,240 bytes.
                buffer = new byte[1024 * 1024 * 5];

                while ((bytesRead = await body.a(buffer, 0, buffer.Length)) > 0)
                {
                    if (session.GetLogLevel() >= 3)
                    {
                        session.to(StringUtil.Pe(StringUtil.T(8, buffer, 0, bytesRead, true)), "RequestBody");
                    }
                    DataFrame wed = new DataFrame();
                        // A full read sends the buffer itself. A partial read is copied so the
                        // frame holds exactly bytesRead bytes. Each frame is encoded and awaited
                        // before the next read refills the buffer.
                        wed.S((bytesRead == buffer.Length) ? buffer : StringUtil.a(buffer, 0, bytesRead));
                    await SendFrameAsync(streamId, wed, -1, false);
                }
                await SendFrameAsync(streamId, new DataFrame(), -1, true);
                buffer = null;
            }
            catch (Exception ex)
            {
                // Any failure during reading or sending is rethrown as MailException code 151. The
                // finally block still runs, so the body is closed when bm is set.
                throw new MailException(ex, 151, "Failed to send body: " + MailException.DescribeError(ex));
            }
            finally
            {
                if (bm)
                {
                    try
                    {
                        // An IOException from closing the body is swallowed, so it cannot replace
                        // the exception from the try block.
                        body.qv();
                    }
                    catch (IOException)
                    {
                    }
                }

                session.tv("Finished sending body", "Info");
            }
        }

        public async Task CloseRequestStreamAsync(long streamId)
        {
            // Code 256 is also the one CloseWithErrorAsync does not report as an error. After the
            // id is removed from requestStreams, later data on it is logged as unknown and
            // ignored.
            await quic.ResetStreamAsync(streamId, 256);

            requestStreams.Remove(streamId);
        }

        public void InitializeConnection()
        {
            // The relay gets this object as its event sink. The options set here apply once, while
            // ResetState runs again on every OpenControlStreamsAsync.
            quic = new EventRelay2(this, session.z());

            TaskHelper.H(quic.h("KeepAlive=true"));
            quic.ForwardLog("h3");
            TaskHelper.H(quic.h("MaxCloseDelay=0"));

            this.ResetState();
        }

        public void Detach()
        {
            // Afterwards every member that reaches the session, including logging, would throw
            // NullReferenceException.
            this.session = null;
        }

        private void ResetState()
        {
            // A new handler drops all dynamic table state from a previous connection along with
            // the stream ids cleared below.
            handler = new ControlStreamHandler(this);

            quic.l(this.paused ? this.session.GetLogLevel() : 0);

            ourControlStreamId = -1L;
            peerControlStreamId = -1L;
            ourEncoderStreamId = -1L;
            peerEncoderStreamId = -1L;
            ourDecoderStreamId = -1L;
            peerDecoderStreamId = -1L;

            pushStreams.Clear();

            streamBuffers.Clear();

            requestStreams.Clear();

            contentLength = -1L;
        }

        /// <summary>
        /// All frames are encoded into one buffer and sent with a single SendStreamAsync call. A
        /// non-negative closeDelta is written before the first frame; -1 writes nothing. The log
        /// text is built during encoding and written only after the send completes.
        /// </summary>
        private async Task SendFramesAsync(long streamId, ObjectList frames, int closeDelta, bool bm)
        {
            VarIntBuffer2 framesBytes = new VarIntBuffer2();
            if (closeDelta >= 0)
            {
                framesBytes.iN(closeDelta);
            }

            StringBuilder log = new StringBuilder();
            for (int i = 0; i < frames.Count; i++)
            {
                Http3Frame frame = (Http3Frame)frames[i];
                frame.T(framesBytes);
                if (i > 0)
                {
                    log.Append("\r\n");
                }
                log.Append("Sending (StreamId:" + streamId + ", StreamName:" + GetStreamName(streamId) + ")\r\n==> " + frame);
            }

            await quic.SendStreamAsync(streamId, framesBytes.e(), 0, framesBytes.o(), bm);

            LogMessage(3, log.ToString(), "Info");
        }

        /// <summary>
        /// Single-frame form of SendFramesAsync with the same closeDelta rule; SendBodyAsync passes
        /// -1, so DATA frames get no prefix.
        /// </summary>
        private async Task SendFrameAsync(long streamId, Http3Frame frame, int closeDelta, bool bm)
        {
            VarIntBuffer2 heFrameBytes = new VarIntBuffer2();
            if (closeDelta >= 0)
            {
                heFrameBytes.iN(closeDelta);
            }
            frame.T(heFrameBytes);

            await quic.SendStreamAsync(streamId, heFrameBytes.e(), 0, heFrameBytes.o(), bm);

            LogMessage(3, "Sending (StreamId:" + streamId + ", StreamName:" + GetStreamName(streamId) + ")", "Info");
            LogMessage(3, "==> " + frame, "Frame");
        }

        private async Task ProcessIncomingFrameAsync(long streamId, Http3Frame frame)
        {
            LogMessage(3, "Receiving (StreamId:" + streamId + ", StreamName:" + GetStreamName(streamId) + ")", "Info");
            LogMessage(3, "<== " + frame, "Frame");

            // Frame type codes follow the cases below: 0 DATA, 1 HEADERS, 3 CANCEL_PUSH, 4
            // SETTINGS, 5 PUSH_PROMISE, 7 GOAWAY, 13 MAX_PUSH_ID. Cases 3, 7 and 13 and any other
            // type only produce the log lines above.
            switch ((int)frame.B())
            {
                case 1:
                    {
                        //Response    
                        ObjectList headers = new ObjectList();
                        VarIntBuffer2 decoderBytes = new VarIntBuffer2();
                        // Decoding can produce acknowledgement bytes, which are sent on our
                        // decoder stream before the headers reach the session.
                        handler.d(((HeadersFrame)frame).I(), headers, streamId, decoderBytes);
                            if (decoderBytes.o() > 0)
                            {
                                await quic.WriteStreamFrameAsync(ourDecoderStreamId, decoderBytes.e(), 0, decoderBytes.o(), false);
                            }
                        MoveStatusToFront(headers);


                        // The same list object is cleared and refilled for each name and value
                        // pair, so tt(0, ...) receives one two-item list per header, with :status
                        // first after MoveStatusToFront.
                        ObjectList abc = new ObjectList();
                        for (int i = 0; i < headers.Count; i = i + 2)
                        {
                            abc.Clear();
                            abc.Add(headers[i]);
                            abc.Add(headers[i + 1]);
                        
                            await session.tt(0, abc);
                        
                        }
                        ReadContentLength(headers);
                        // Event 1 follows the last header, and event 3 follows only when
                        // IsResponseComplete agrees. A response with no body can therefore finish
                        // on its HEADERS frame.
                        await session.tt(1, "");

                        if (IsResponseComplete(streamId))
                        {
                            await session.tt(3, "");
                        }
                    }
                    break;
                case 0:
                    {
                        //Data
                        await session.tt(2, ((DataFrame)frame).B());

                        if (IsResponseComplete(streamId))
                        {
                            await session.tt(3, "");
                        }
                    }
                    break;
                case 3:
                    {
                        //Cancel_Push                        
                    }
                    break;
                case 4:
                    {
                        //Settings
                        SettingsFrame ws = (SettingsFrame)frame;
                        // The peer's limits go to the handler with false, mirroring the
                        // handler.H(true, ...) call for our own limits in OpenControlStreamsAsync.
                        peerSettingValue = ws.a();
                        handler.H(false, ws.T(), ws.r());
                    }
                    break;
                case 5:
                    {
                        //Push_Promise
                        pushPromiseHeaders.Clear();

                        VarIntBuffer2 abc = new VarIntBuffer2();
                        handler.d(((PushPromiseFrame)frame).a(), pushPromiseHeaders, streamId, abc);
                            if (abc.o() > 0)
                            {
                                await quic.WriteStreamFrameAsync(ourDecoderStreamId, abc.e(), 0, abc.o(), false);
                            }
                    }
                    break;
                case 7:
                    {
                        //Goaway
                    }
                    break;
                case 13:
                    {
                        //Max_Push_Id
                    }
                    break;
                default:
                    //Ignore unknow frame
                    break;
            }
        }

        public void LogMessage(int c, string f, string g)
        {
            session.FireLog(c, f, g);
        }

        public void OnStreamEnded(long c)
        {
        }

        /// <summary>
        /// c is the stream id, f the data array, g the start offset and i the byte count. The first
        /// chunk of a server-initiated unidirectional stream (type 3) carries a type byte, read
        /// here from f[0], that decides the stream's role.
        /// </summary>
        public async Task ReceiveStreamDataAsync(long c, byte[] f, int g, int i)
        {
            VarIntBuffer2 buffer = (VarIntBuffer2)streamBuffers[c];
            if (buffer == null)
            {
                QuicStream2 stream = FindStream(c);

                if (stream.GetStreamType() == 3)
                {
                    //  Server Initiated Unidirectional Stream

                    //  Control Stream(0x00), Push Stream(0x01), QPACK Encoder Stream(0x02) and QPACK Decoder Stream(0x03).
                    byte streamType = f[0];
                    if (streamType == 0)
                    {
                        //Control Stream
                        LogMessage(3, "Peer Control Stream opened(id=" + c + ")", "Info");
                        peerControlStreamId = c;
                    }
                    else if (streamType == 1)
                    {
                        //Peer Push Stream
                        VarIntBuffer2 pDecoder = new VarIntBuffer2(StringUtil.a(f, 1, f.Length - 1));
                        // A push stream's type byte is followed by a variable-length push id,
                        // which is decoded from a copy of the bytes after f[0].
                        long pushId = pDecoder.ReadVarInt();

                        pushStreams.Add(c, pushId);

                        LogMessage(3, "Peer Push Stream opened(id=" + c + ", push id=" + pushId + ")", "Info");

                        // Offset and count move by pDecoder.U() for the push id. The shared g++
                        // and i-- below then skip the type byte.
                        g = g + pDecoder.U();
                        i = i - pDecoder.U();
                        pDecoder = null;
                    }
                    else if (streamType == 2)
                    {
                        //Peer Encoder Stream
                        LogMessage(3, "Peer Encoder Stream opened(id=" + c + ")", "Info");
                        peerEncoderStreamId = c;
                    }
                    else if (streamType == 3)
                    {
                        //Peer Decoder Stream
                        LogMessage(3, "Peer Decoder Stream opened(id=" + c + ")", "Info");
                        peerDecoderStreamId = c;
                    }
                    else
                    {
                        //Reserved to Grease, will lose this data here.
                        RaiseError(202, "Unknown Server Initiated Unidirectional Stream: " + c + ", ignore the data: " + StringUtil.PM(f));
                        // No buffer is stored for this stream, so its next chunk is classified
                        // again from its first byte.
                        return;
                    }

                    g++;
                    i--;
                }

                buffer = new VarIntBuffer2();
                streamBuffers.Add(c, buffer);
            }

            // Bytes are appended to the stream's buffer. If nothing is held after that, there is
            // nothing to parse.
            buffer.U(buffer.o());
            buffer.T(f, g, i);
            if (buffer.o() == 0)
            {
                return;
            }

            //Parse the frame
            try
            {
                ((MessageBuffer)buffer).P();

                // The peer encoder stream feeds our dynamic table, and any bytes the handler
                // produces in reply go out on our decoder stream.
                if (c == peerEncoderStreamId)
                {
                    //Encoder Stream State, Save Rcved Dynamic Table Data
                    VarIntBuffer2 headerBytes = new VarIntBuffer2();
                    handler.a(buffer, (MessageBuffer)headerBytes);
                    if (headerBytes.o() > 0)
                    {
                        await quic.WriteStreamFrameAsync(ourDecoderStreamId, headerBytes.e(), 0, headerBytes.o(), false);
                    }
                    headerBytes = null;
                }
                else if (c == peerDecoderStreamId)
                {
                    //Decoder Stream State, Save Rcved Dynamic Table Size
                    handler.I(buffer);
                }
                else if (c == peerControlStreamId || pushStreams.ContainsKey(c) || requestStreams.ContainsKey(c))
                {
                    // Parsing repeats while complete frames remain. A null frame means the rest is
                    // incomplete, and those bytes stay buffered for the next chunk.
                    while (true)
                    {
                        //Client and Server Stream States
                        Http3Frame frame = Http3Frame.e(buffer);
                        if (frame == null)
                        {
                            break;
                        }

                        await ProcessIncomingFrameAsync(c, frame);

                        if (buffer.c() <= 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    LogMessage(3, "Unknown stream(id=" + c + "), ignore the data", "Info");
                }
            }
            catch (System.Exception oc)
            {
                // Parse or callback failures are logged at level 1 and passed to session.V instead
                // of being thrown back to the relay.
                LogMessage(1, "Error: " + MailException.DescribeError(oc), "Info");
                session.V(oc);
            }
        }

        public void OnStreamClosed(long c)
        {
            // The name is looked up before the maps are cleaned, so a request or push stream is
            // still named correctly in this log line.
            this.LogMessage(3, GetStreamName(c) + " is close(id=" + c + ")", "Info");

            if (requestStreams.ContainsKey(c))
            {
                requestStreams.Remove(c);
            }

            if (streamBuffers.ContainsKey(c))
            {
                streamBuffers.Remove(c);
            }

            if (pushStreams.ContainsKey(c))
            {
                pushStreams.Remove(c);
            }
        }

        public void FireSSLStatus(string c)
        {
            this.session.BD(c);
        }

        public void FireSSLServerAuthentication(byte[] c, string f, string g, string i, bool[] p)
        {
            session.B(c, f, g, i, p);
        }

        public async Task CloseConnectionAsync(int c, string f)
        {
            await session.p(c, f);
        }

        public void FireConnectionStatus(string c, int f, string g)
        {
            this.session.C(c, f, g, "");
        }

        public async Task CloseWithErrorAsync(int c, string f)
        {
            // Code 256 and non-positive codes close without raising an error, but session.N is
            // called in every case.
            if (c > 0 && c != 256)
            {
                this.session.V(new MailException(c, f));
            }

            await session.N(c, f);
        }

        public void RaiseError(int c, string f)
        {
            session.FireError(c, f);
        }

        public void LogQuic(int c, string f, string g)
        {
            session.FireLog(c, "[QUIC]" + f, g);
        }

        public void OnStreamAborted(long c)
        {
        }

        /// <summary>
        /// Linear search through the list from quic.TakeQueuedFrames; returns null when no stream
        /// has id c.
        /// </summary>
        private QuicStream2 FindStream(long c)
        {
            ObjectList ds = quic.TakeQueuedFrames();
            for (int i = 0; i < ds.Count; i++)
            {
                QuicStream2 currst = (QuicStream2)ds[i];
                if (currst.GetStreamId() == c)
                {
                    return currst;
                }
            }
            return null;
        }

        /// <summary>
        /// Checked in order: the six fixed ids, then request streams, then push streams. Anything
        /// else is reported as unknown.
        /// </summary>
        private string GetStreamName(long c)
        {
            if (c == ourControlStreamId)
            {
                return "Our Control Stream";
            }
            else if (c == peerControlStreamId)
            {
                return "Peer Control Stream";
            }
            else if (c == ourEncoderStreamId)
            {
                return "Our Encoder Stream";
            }
            else if (c == peerEncoderStreamId)
            {
                return "Peer Encoder Stream";
            }
            else if (c == ourDecoderStreamId)
            {
                return "Our Decoder Stream";
            }
            else if (c == peerDecoderStreamId)
            {
                return "Peer Decoder Stream";
            }
            else if (requestStreams.ContainsKey(c))
            {
                return "Request/Response Stream";
            }
            else if (pushStreams.ContainsKey(c))
            {
                return "Push Stream";
            }        

            return "Unknown stream";
        }

        /// <summary>
        /// headers alternates names and values. For [a, 1, :status, 200] the index is 2, so the
        /// value at 3 is removed before the name at 2 to keep the index valid. The pair is then
        /// passed to T with positions 0 and 1. An index of 0 means :status is already first, and
        /// nothing changes.
        /// </summary>
        private void MoveStatusToFront(ObjectList headers)
        {
            // :status
		    int statusIdx = headers.IndexOf(":status");
		    if (statusIdx > 0)
            { 
                String  statusCode= (String)headers[statusIdx+1];
			    headers.RemoveAt(statusIdx+1);		           
			    headers.RemoveAt(statusIdx);
			    headers.T(":status", 0);
			    headers.T(statusCode, 1);
		   }
       }

        /// <summary>
        /// Scans only even positions, which hold names. The last content-length wins, and a
        /// response without one leaves the value at -1.
        /// </summary>
        private void ReadContentLength(ObjectList headers)
        {
            contentLength = -1L;
            for (int i = 0; i < headers.Count; i += 2)
            {
                string headerName = (string)headers[i];
                if (StringUtil.Xd(headerName, "content-length"))
                {
                    contentLength = StringUtil.Pc((string)headers[i + 1]);
                }
            }
        }

        /// <summary>
        /// A missing stream counts as complete, and unparsed buffered bytes mean not complete.
        /// Otherwise a received FIN is enough. Failing that, a positive contentLength completes
        /// once GetFragmentSize is at least that value: with contentLength 1000, a fragment size of
        /// 1000 returns true and 999 returns false.
        /// </summary>
        private bool IsResponseComplete(long streamId)
        {
            QuicStream2 stream = FindStream(streamId);
            if (stream == null)
            {
                return true;
            }

            VarIntBuffer2 buf = (VarIntBuffer2)streamBuffers[streamId];
            if (buf != null && buf.o() > 0)
            {
                return false;
            }

            if (stream.IsFinReceived())
            {
                return true;
            }

            if (contentLength > 0 && !(session.GetFragmentSize() < contentLength))
            {
                return true;
            }
            return false;
        }
    }
}
