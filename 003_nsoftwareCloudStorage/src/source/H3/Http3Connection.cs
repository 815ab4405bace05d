/*
 * Runs an HTTP/3 client connection over a QUIC transport (Transport, an EventRelay) for an
 * HttpComponent: it turns requests into HTTP/3 frames and turns received frames into events on
 * that component. OpenControlStreams resets state, connects, and opens the client's three
 * unidirectional streams: control (carrying SETTINGS), QPACK encoder and QPACK decoder. Each
 * request then goes through BuildRequestHeaders, OpenStream, SendHeaders and optionally SendBody.
 * The transport calls back into OnStreamData, which tags new server streams by their first byte,
 * collects bytes per stream in StreamBufs, and routes them to the QpackCodec or to frame parsing
 * and ProcessFrame. The stream id fields, the three Hashtables, ContentLength and the codec are
 * shared by all streams and are rebuilt by ResetStates on each connect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BlobStorage
{
    internal sealed class Http3Connection : QuicConnectionBase, ISslEvents
    {
        /// <summary>
        /// Receives every log, SSL, status and HTTP event this connection produces; Detach sets it
        /// to null.
        /// </summary>
        private HttpComponent Dispatcher = null;
        /// <summary>
        /// Replaced with a new instance in every ResetStates call, so dynamic table contents and
        /// QPACK limits never carry over from one connection to the next.
        /// </summary>
        private QpackCodec QpackCoder = null;
        /// <summary>
        /// These six ids stay -1 until the matching stream is opened by us or announced by the
        /// peer's first stream byte; StreamName and OnStreamData compare incoming ids against them.
        /// </summary>
        private long ControlStreamId = -1;
        private long PeerControlStreamId = -1;
        private long EncoderStreamId = -1;
        private long PeerEncoderStreamId = -1;
        private long DecoderStreamId = -1;
        private long PeerDecoderStreamId = -1;
        /// <summary>
        /// Maps a peer push stream id to the push id value computed in OnStreamData; membership
        /// also makes OnStreamData parse frames on that stream.
        /// </summary>
        private Hashtable PeerPushStreams = new Hashtable();
        private long MaxHeaderListSize = 2147483647;
        /// <summary>
        /// Sent to the peer in SETTINGS and handed to the codec as the local limit; the codec
        /// divides it by 32, so 1048576 gives 32768 entries.
        /// </summary>
        private long LocalQPackMaxTableCapacity = 1048576;
        private long LocalQPackMaxBlockedStreams = 10;
        private long PeerMaxFieldSectionSize = -1;
        /// <summary>
        /// Overwritten by each received PUSH_PROMISE; the decoded fields are kept here and are not
        /// passed to the Dispatcher.
        /// </summary>
        private ObjectList2 PushPromiseFields = new ObjectList2();
        /// <summary>
        /// Per-stream receive buffer, keyed by stream id; a stream that has no entry yet has its
        /// next chunk treated as the first one, which is where the stream type byte is read.
        /// </summary>
        private Hashtable StreamBufs = new Hashtable();
        /// <summary>
        /// Used as a set: key and value are both the stream id of a request opened by OpenStream.
        /// </summary>
        private Hashtable RequestStreams = new Hashtable();
        /// <summary>
        /// Taken from the most recent HEADERS frame on any stream, and -1 when that section had no
        /// content-length; IsEndOfStream compares received byte counts against it.
        /// </summary>
        private long ContentLength = -1;
        /// <summary>
        /// Inside this class it is read by ResetStates to choose the transport's log level.
        /// </summary>
        private bool DynamicTableEnabled = false;

        public Http3Connection(HttpComponent argDispatcher)
        {
            Dispatcher = argDispatcher;

            // Must run after Dispatcher is assigned, because InitializeTransport reads its sync
            // root and ResetStates reads its log level.
            InitializeTransport();
        }

        public long GetMaxHeaderListSize()
        {
            return MaxHeaderListSize;
        }

        public bool IsDynamicTableEnabled()
        {
            return DynamicTableEnabled;
        }

        public void SetDynamicTableEnabled(bool value)
        {
            DynamicTableEnabled = value;
        }

        public string GetTransportInfo()
        {
            return Transport.GetInfo();
        }

        public bool IsConnected()
        {
            return Transport.Connected();
        }

        public void SetConnected(bool argConnect)
        {
            // True performs the full connect and stream setup; false only disconnects the
            // transport.
            if (argConnect)
                OpenControlStreams();
            else
                CloseTransport();
        }

        public void OpenControlStreams()
        {
            // Clears ids, buffers and the codec from any earlier connection before the new one
            // starts.
            ResetStates();

            // The timeout and allowed QUIC version are set on the transport before ConnectTo is
            // called.
            Transport.ApplyConfig("ConnectionTimeout=" + ((ISslCertificateSettings)Dispatcher).Timeout().ToString());
            Transport.AllowedQuicVersion = ((ITimeoutSettings)Dispatcher).TargetQuicVersion();
            
            Transport.ConnectTo(Dispatcher.ConnectingHost(), Dispatcher.ConnectingPort());

            // The control stream must be the first stream opened; SendFrames below gets prefix
            // byte 0, so the stream type byte is written ahead of SETTINGS.
            ControlStreamId = Transport.OpenUnidirectionalStream();

            ObjectList2 frames = new ObjectList2();
            SettingsFrame settings = new SettingsFrame();
            settings.SetQpackMaxTableCapacity(LocalQPackMaxTableCapacity);
            settings.SetQpackMaxBlockedStreams(LocalQPackMaxBlockedStreams);
            frames.Add(settings);

            // With the default MaxHeaderListSize of 2147483647 this condition holds, so a
            // MAX_PUSH_ID frame with that value follows SETTINGS on the control stream.
            if (GetMaxHeaderListSize() > 0)
            {
                MaxPushIdFrame frm = new MaxPushIdFrame();
                frm.SetMaxPushId(GetMaxHeaderListSize());
                frames.Add(frm);
            }

            SendFrames(ControlStreamId, frames, 0, false);

            EncoderStreamId = Transport.OpenUnidirectionalStream();
            // Each QPACK stream starts with a single type byte, 0x02 for encoder and 0x03 for
            // decoder; these are the same values OnStreamData recognizes on the peer's streams.
            Transport.SendStreamData(EncoderStreamId, new byte[] { 0x02 }, 0, 1);

            DecoderStreamId = Transport.OpenUnidirectionalStream();
            Transport.SendStreamData(DecoderStreamId, new byte[] { 0x03 }, 0, 1);

            Log(3, "Open Our Encoder Stream(id=" + EncoderStreamId.ToString() + ")", "Info");
            Log(3, "Open Our Decoder Stream(id=" + DecoderStreamId.ToString() + ")", "Info");

            // The codec uses these local limits to validate Required Insert Count in DecodeHeaders
            // and the capacity in ProcessEncoderStream.
            QpackCoder.SetLimits(true, LocalQPackMaxTableCapacity, LocalQPackMaxBlockedStreams);
        }

        public void CloseTransport()
        {
            Transport.Disconnect();
        }

        public void FlushTransport()
        {
            Transport.Poll();
        }

        public string ApplyTransportSetting(ConfigEntry argSetting)
        {
            return Transport.HandleRequest(argSetting);
        }

        // It's used to generate request-header's field section
        public ObjectList2 BuildRequestHeaders(string argScheme, string argMethod, string argPath)
        {
           // Produces a flat list of alternating names and values, with the four pseudo-headers
           // first, followed by the headers the Dispatcher would send over HTTP/1.1.
           ObjectList2 request_headers = new ObjectList2();

            request_headers.Add(":method");
            request_headers.Add(argMethod.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
            request_headers.Add(":scheme");
            request_headers.Add(argScheme);
            request_headers.Add(":path");
            request_headers.Add(argPath);
            request_headers.Add(":authority");
            request_headers.Add(Dispatcher.GetHost() + ":" + Dispatcher.GetPort().ToString());

            // Each line of the HTTP/1.1-style request is split at its first colon; a line with no
            // colon is skipped. For example, "Content-Type: text/plain" yields "Content-Type" and
            // "text/plain".
            string[] headers = ByteSlicer.Split(Dispatcher.BuildRequest(argMethod, false), "\r\n");
            for (int i = 0; i < headers.Length; ++i)
            {
                string hdr = headers[i];
                // Splitting at the first colon keeps values that contain colons whole: "Date: Mon,
                // 10:00:00" gives the value "Mon, 10:00:00".
                int pos = hdr.IndexOf(":", StringComparison.Ordinal);
                if (pos < 0)
                    continue;

                string name = ByteSlicer.Substring(hdr, 0, pos).Trim();
                string value = ByteSlicer.SubstringFrom(hdr, pos + 1).Trim();
                // Host is dropped because :authority already carries host and port; Connection is
                // also dropped.
                if (ByteSlicer.EqualsIgnoreCase(name, "Host") || ByteSlicer.EqualsIgnoreCase(name, "Connection"))
                    continue;

                request_headers.Add(name);
                request_headers.Add(value);
            }

            return request_headers;
        }

        public long OpenStream()
        {
            // Registering the id is what lets OnStreamData accept the response bytes for this
            // stream and lets StreamName label it.
            long stream_id = Transport.OpenBidirectionalStream();
            PlatformUtil.SetDictionaryValue(RequestStreams, stream_id, stream_id);
            return stream_id;
        }

        public void SendHeaders(long argStreamId, ObjectList2 argFields, bool argIsLastFrame)
        {
            PacketBuffer fsec_inst = new PacketBuffer();
            PacketBuffer fsec = new PacketBuffer();
            // QPACK encoding can emit encoder-stream instructions besides the field section; those
            // are sent on our encoder stream before the HEADERS frame is queued.
            QpackCoder.EncodeHeaders(argFields, fsec_inst, fsec);

            if (fsec_inst.GetLength() > 0)
            {
                Transport.SendStreamData(EncoderStreamId, fsec_inst.ToArray(), 0, fsec_inst.GetLength());
            }

            HeadersFrame hdr_frm = new HeadersFrame();
            hdr_frm.SetFieldSection(fsec.ToArray());

            Log(3, "==> stream id: " + argStreamId.ToString() + ", frame: " + hdr_frm.ToString(), "Frame");

            VarIntBuffer buf = new VarIntBuffer();
            hdr_frm.WriteTo(buf);

            // With argIsLastFrame set, the stream's send side is finished right after the headers,
            // which is the case for a request without a body.
            Transport.QueueStreamData(argStreamId, buf.ToArray(), 0, ((PacketBuffer)buf).GetLength(), argIsLastFrame);
        }

        public void SendBody(long argStreamId, IStreamAdapter argStream, bool argCloseStream)
        {
            try
            {
                this.Dispatcher.LogTrace("Sending Body", "Info");

                int bytes_read = 0;
                byte[] buffer = null;
                // The body is read in chunks of up to 5 MiB, and each chunk becomes one DATA
                // frame.
                buffer = new byte[5 * 1024 * 1024];

                while ((bytes_read = argStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (this.Dispatcher.GetLogLevel() >= 3)
                        this.Dispatcher.LogDebug(ByteSlicer.BytesToString(ByteSlicer.FormatDump(8, buffer, 0, bytes_read, true)), "RequestBody");

                    DataFrame body_frm = new DataFrame();
                    // A full buffer is passed as is; a short read is copied into an array of
                    // exactly bytes_read bytes.
                    body_frm.SetData(bytes_read == buffer.Length ? buffer : ByteSlicer.SubArray(buffer, 0, bytes_read));

                    // Prefix -1 means no stream type byte, since request streams are
                    // bidirectional.
                    SendFrame(argStreamId, body_frm, -1, false);
                }
                // An empty DATA frame sent with the finish flag ends the request stream, so every
                // body, even an empty one, ends with this frame.
                SendFrame(argStreamId, new DataFrame(), -1, true);
            }
            catch (Exception ex)
            {
                // Any failure while reading or sending is rethrown as MailProtocolException code
                // 151. The finally block still runs, and an IOException from closing the source
                // stream is swallowed there.
                string err_msg = "Failed to send body: " + MailProtocolException.DescribeError(ex);
                throw new MailProtocolException(ex, 151, err_msg);
            }
            finally
            {
                if (argCloseStream)
                {
                    try
                    {
                        argStream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                this.Dispatcher.LogTrace("Finished sending body", "Info");
            }
        }

        public void ResetStream(long argStreamId)
        {
            // Closes the stream with error code 0x100 and forgets it, so later data for that id
            // falls into the unknown-stream branch of OnStreamData.
            Transport.CloseStreamWithError(argStreamId, 0x100);
            RequestStreams.Remove(argStreamId);
        }

        public void InitializeTransport()
        {
            // This object is registered as the event sink, so the transport calls OnStreamData,
            // OnStreamClosed, OnTransportClosed and the other callbacks; the Dispatcher's sync
            // root is passed along with it.
            Transport = new EventRelay(this, Dispatcher.GetSyncRoot());

            Transport.ApplyConfig("KeepAlive=true");
            Transport.SetServerName("h3");
            Transport.ApplyConfig("MaxCloseDelay=0");

            ResetStates();
        }

        public void Detach()
        {
            Dispatcher = null;
        }

        private void ResetStates()
        {
            QpackCoder = new QpackCodec(this);

            // The transport logs at the Dispatcher's level only when DynamicTableEnabled is true;
            // otherwise its level is 0.
            Transport.SetLogLevel(DynamicTableEnabled ? Dispatcher.GetLogLevel() : 0);

            ControlStreamId = -1;
            PeerControlStreamId = -1;
            EncoderStreamId = -1;
            PeerEncoderStreamId = -1;
            DecoderStreamId = -1;
            PeerDecoderStreamId = -1;
            PeerPushStreams.Clear();
            StreamBufs.Clear();
            RequestStreams.Clear();
            ContentLength = -1;
        }

        /// <summary>
        /// Serializes all frames into one buffer and queues them in a single transport call,
        /// writing one combined log entry. A non-negative argFrmPayload is first written as a
        /// single leading byte, for use as a stream type.
        /// </summary>
        private void SendFrames(long argStreamId, ObjectList2 argFrames, int argFrmPayload, bool argIsLastFrame)
        {
            VarIntBuffer buf = new VarIntBuffer();

            if (argFrmPayload >= 0)
                buf.WriteByteValue(argFrmPayload);

            StringBuilder log = new StringBuilder();
            for (int i = 0; i < argFrames.Count; ++i)
            {
                Http3Frame frm = (Http3Frame)argFrames[i];
                frm.WriteTo(buf);

                if (i > 0)
                    log.Append("\r\n");
                log.Append("Sending (StreamId:" + argStreamId.ToString() + ", StreamName:" + StreamName(argStreamId) + ")\r\n==> " + frm.ToString());
            }

            Transport.QueueStreamData(argStreamId, buf.ToArray(), 0, ((PacketBuffer)buf).GetLength(), argIsLastFrame);

            Log(3, log.ToString(), "Info");
        }

        /// <summary>
        /// Does the same as SendFrames for a single frame, but logs the stream and the frame as two
        /// entries.
        /// </summary>
        private void SendFrame(long argStreamId, Http3Frame argFrame, int argFrmPayload, bool argIsLastFrame)
        {
            VarIntBuffer buf = new VarIntBuffer();

            if (argFrmPayload >= 0)
                buf.WriteByteValue(argFrmPayload);

            argFrame.WriteTo(buf);

            Transport.QueueStreamData(argStreamId, buf.ToArray(), 0, ((PacketBuffer)buf).GetLength(), argIsLastFrame);

            Log(3, "Sending (StreamId:" + argStreamId.ToString() + ", StreamName:" + StreamName(argStreamId) + ")", "Info");
            Log(3, "==> " + argFrame.ToString(), "Frame");
        }

        private void ProcessFrame(long argStreamId, Http3Frame argFrame)
        {
            Log(3, "Receiving (StreamId:" + argStreamId.ToString() + ", StreamName:" + StreamName(argStreamId) + ")", "Info");
            Log(3, "<== " + argFrame.ToString(), "Frame");

            // Frame types 0 (DATA), 1 (HEADERS), 4 (SETTINGS) and 5 (PUSH_PROMISE) are acted on;
            // every other type is accepted and ignored.
            switch (argFrame.FrameType())
            {
                case 0:
                    // Body bytes go out as Dispatcher event 2, and event 3 follows once
                    // IsEndOfStream says nothing more is expected.
                    Dispatcher.OnHttp2Event(2, ((DataFrame)argFrame).GetData());
                    if (IsEndOfStream(argStreamId))
                    {
                        Dispatcher.OnHttp2Event(3, "");
                    }
                    break;
                case 1:
                    {
                        ObjectList2 field_sec = new ObjectList2();
                        VarIntBuffer decoder_instr = new VarIntBuffer();
                        // Decoding can require a Section Acknowledgement, which is written into
                        // decoder_instr and sent on our decoder stream before the headers are
                        // reported.
                        QpackCoder.DecodeHeaders(((HeadersFrame)argFrame).GetFieldSection(), field_sec, argStreamId, (PacketBuffer)decoder_instr);
                        if (((PacketBuffer)decoder_instr).GetLength() > 0)
                        {
                            Transport.SendStreamDataSynchronously(DecoderStreamId, decoder_instr.ToArray(), 0, ((PacketBuffer)decoder_instr).GetLength(), false);
                        }

                        // The Dispatcher receives :status as the first header even when the peer
                        // encoded it later in the section.
                        MoveStatusToFront(field_sec);

                        // One list instance is cleared and refilled for each name/value pair, and
                        // each pair is reported as event 0; event 1 then marks the end of the
                        // header section.
                        ObjectList2 header = new ObjectList2();
                        for (int i = 0; i < field_sec.Count; i += 2)
                        {
                            header.Clear();
                            header.Add(field_sec[i]);
                            header.Add(field_sec[i + 1]);
                            Dispatcher.OnHttp2Event(0, header);
                        }

                        // Content-length has to be captured before the end-of-stream check, which
                        // depends on it.
                        ReadContentLength(field_sec);
                        Dispatcher.OnHttp2Event(1, "");

                        if (IsEndOfStream(argStreamId))
                        {
                            Dispatcher.OnHttp2Event(3, "");
                        }
                        break;
                    }
                case 3:
                    {
                        break;
                    }
                case 4:
                    {
                        SettingsFrame settings = (SettingsFrame)argFrame;

                        // The peer's QPACK limits are stored on the codec's peer side, where
                        // EncodeHeaders uses the peer table capacity when writing a non-zero
                        // section prefix.
                        PeerMaxFieldSectionSize = settings.GetMaxFieldSectionSize();
                        QpackCoder.SetLimits(false, settings.GetQpackMaxTableCapacity(), settings.GetQpackMaxBlockedStreams());
                    }
                    break;
                case 5:
                    {
                        PushPromiseFields.Clear();
                        VarIntBuffer decoder_instr = new VarIntBuffer();
                        QpackCoder.DecodeHeaders(((PushPromiseFrame)argFrame).FrameType(), PushPromiseFields, argStreamId, (PacketBuffer)decoder_instr);
                        if (((PacketBuffer)decoder_instr).GetLength() > 0)
                        {
                            Transport.SendStreamDataSynchronously(DecoderStreamId, decoder_instr.ToArray(), 0, ((PacketBuffer)decoder_instr).GetLength(), false);
                        }
                        break;
                    }
                case 7:
                    {
                        break;
                    }
                case 13:
                    break;
                case 2:
                    {
                        break;
                    }
                case 6:
                    {
                        break;
                    }
                default:
                    break;
            }
        }

        // Find stream instance by Id
        private QuicStream FindOutgoingStream(long argStreamId)
        {
            // Scans every stream the transport currently holds and returns null when the id is not
            // found; IsEndOfStream treats null as an ended stream.
            ObjectList2 s_seq = Transport.GetStreams();
            for (int i = 0; i < s_seq.Count; ++i)
            {
                QuicStream stream = (QuicStream)s_seq[i];
                if (stream.GetStreamId() == argStreamId)
                    return stream;
            }

            return null;
        }

        private string StreamName(long argStreamId)
        {
            // Builds the stream label used only in log lines; our own and peer stream ids are
            // checked before the request and push tables.
            if (argStreamId == ControlStreamId)
                return "Our Control Stream";
            else if (argStreamId == PeerControlStreamId)
                return "Peer Control Stream";
            else if (argStreamId == EncoderStreamId)
                return "Our Encoder Stream";
            else if (argStreamId == PeerEncoderStreamId)
                return "Peer Encoder Stream";
            else if (argStreamId == DecoderStreamId)
                return "Our Decoder Stream";
            else if (argStreamId == PeerDecoderStreamId)
                return "Peer Decoder Stream";
            else if (RequestStreams.ContainsKey(argStreamId))
                return "Request/Response Stream";
            else if (PeerPushStreams.ContainsKey(argStreamId))
                return "Push Stream";
            else
                return "Unknown stream";
        }

        private void MoveStatusToFront(ObjectList2 argFieldSec)
        {
            // Moves the pair so it starts at index 0. For example, [a, 1, :status, 200] becomes
            // [:status, 200, a, 1]. A list where :status is already first or missing is left as
            // is.
            int pos = argFieldSec.IndexOf(":status");
            if (pos > 0)
            {
                string value = (string)argFieldSec[pos + 1];
                // The value at pos+1 is removed before the name so that pos still points at the
                // name.
                argFieldSec.RemoveAt(pos + 1);
                argFieldSec.RemoveAt(pos);

                argFieldSec.InsertAt(":status", 0);
                argFieldSec.InsertAt(value, 1);
            }
        }

        private void ReadContentLength(ObjectList2 argFieldSec)
        {
            // Resets to -1 for each header section; names are matched without regard to case, and
            // if content-length appears more than once the last one wins.
            ContentLength = -1;
            for (int i = 0; i < argFieldSec.Count; i += 2)
            {
                string name = (string)argFieldSec[i];
                if (ByteSlicer.EqualsIgnoreCase(name, "content-length"))
                {
                    ContentLength = ByteSlicer.ToLong((string)argFieldSec[i + 1]);
                }
            }
        }

        private bool IsEndOfStream(long argStreamId)
        {
            // The checks run in order: an unknown stream counts as ended, unparsed bytes in the
            // stream's buffer mean not ended, then FIN, then byte count. For example, with
            // ContentLength 1000 and 1000 bytes received, it returns true even before FIN arrives.
            QuicStream stream = FindOutgoingStream(argStreamId);
            if (stream == null)
                return true;

            VarIntBuffer buf = (VarIntBuffer)PlatformUtil.GetDictionaryValue(StreamBufs, argStreamId);
            if (buf != null && ((PacketBuffer)buf).GetLength() > 0)
                return false;

            if (stream.IsFinReceived())
                return true;

            if (ContentLength > 0 && Dispatcher.GetBytesReceived() >= ContentLength)
                return true;

            return false;
        }

        public void Log(int argLogLevel, string argLogMessage, string argLogType)
        {
            Dispatcher.FireLog(argLogLevel, argLogMessage, argLogType);
        }

        public void OnStreamReset(long argStreamId)
        {
        }

        public void OnStreamData(long argStreamId, byte[] argData, int argDataOffset, int argLength)
        {
            try
            {
                // No buffer yet means this is the first chunk on this stream. For a stream of
                // transport type 3, described in the code as server-initiated unidirectional, the
                // first byte names the HTTP/3 stream type.
                VarIntBuffer buf = (VarIntBuffer)PlatformUtil.GetDictionaryValue(StreamBufs, argStreamId);
                if (buf == null)
                {
                    QuicStream stream = FindOutgoingStream(argStreamId);
                    if (stream.GetStreamType() == 3)  //  unidirectionally initiated by the server
                    {
                        byte stream_type = argData[0];
                        switch (stream_type)
                        {
                            case 0x00:
                                Log(3, "Peer Control Stream opened(id=" + argStreamId.ToString() + ")", "Info");
                                PeerControlStreamId = argStreamId;
                                break;
                            case 0x01:
                                {
                                    VarIntBuffer buff = new VarIntBuffer(ByteSlicer.SubArray(argData, 1, argData.Length - 1));
                                    long push_id = buff.GetLength();
                                    PlatformUtil.SetDictionaryValue(PeerPushStreams, argStreamId, push_id);
                                    Log(3, "Peer Push Stream opened(id=" + argStreamId.ToString() + ", push id=" + push_id.ToString() + ")", "Info");
                                    argDataOffset += ((PacketBuffer)buff).GetPosition();
                                    argLength -= ((PacketBuffer)buff).GetPosition();
                                    break;
                                }
                            case 0x02:
                                Log(3, "Peer Encoder Stream opened(id=" + argStreamId.ToString() + ")", "Info");
                                PeerEncoderStreamId = argStreamId;
                                break;
                            case 0x03:
                                Log(3, "Peer Decoder Stream opened(id=" + argStreamId.ToString() + ")", "Info");
                                PeerDecoderStreamId = argStreamId;
                                break;
                            default:
                                // An unknown type byte is reported as fatal error 202 and the
                                // method returns without creating a buffer, so the next chunk on
                                // that stream is again handled as a first chunk.
                                OnFatalError(202, "Unknown Server Initiated Unidirectional Stream: " + argStreamId.ToString() + ", ignore the data: " + ByteSlicer.ToHex(argData));
                                return;
                        }
                        // Skips the type byte so that it is not appended to the stream buffer.
                        ++argDataOffset;
                        --argLength;
                    }

                    // Every stream that gets this far receives a buffer, including bidirectional
                    // request streams, which skip the type-byte step above.
                    buf = new VarIntBuffer();
                    PlatformUtil.SetDictionaryValue(StreamBufs, argStreamId, buf);
                }

                // Appends the chunk after any bytes kept from earlier calls, then rewinds to the
                // start so that parsing sees all of them together.
                buf.SetPosition(((PacketBuffer)buf).GetLength());
                buf.WriteRange(argData, argDataOffset, argLength);
                if (((PacketBuffer)buf).GetLength() == 0)
                    return;
                buf.ResetPosition();

                if (argStreamId == PeerEncoderStreamId)  // Encoder instruction sent by peer server
                {
                    VarIntBuffer decoder_instr = new VarIntBuffer();
                    // Peer encoder instructions change the decoder's dynamic table, and any
                    // resulting Insert Count Increment is sent back on our decoder stream.
                    QpackCoder.ProcessEncoderStream(buf, (PacketBuffer)decoder_instr);
                    if (((PacketBuffer)decoder_instr).GetLength() > 0)
                    {
                        Transport.SendStreamDataSynchronously(DecoderStreamId, decoder_instr.ToArray(), 0, ((PacketBuffer)decoder_instr).GetLength(), false);
                    }
                }
                else if (argStreamId == PeerDecoderStreamId) // Decoder instruction sent by peer server
                {
                    QpackCoder.ProcessDecoderStream(buf);
                }
                else if (argStreamId == PeerControlStreamId || PeerPushStreams.ContainsKey(argStreamId) || RequestStreams.ContainsKey(argStreamId))
                {
                    // Parses frames until the buffer is consumed or TryReadFrame returns null.
                    while (buf.GetRemaining() > 0)
                    {
                        Http3Frame frm = Http3Frame.TryReadFrame(buf);
                        if (frm == null)
                            break;

                        ProcessFrame(argStreamId, frm);
                    }
                }
                else
                {
                    Log(3, "Unknown stream(id=" + argStreamId.ToString() + "), ignore the data", "Info");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not passed back to the transport; they are logged at level 1 and
                // recorded on the Dispatcher with SetError.
                Log(1, "Error: " + MailProtocolException.DescribeError(ex), "Info");
                ((ProviderBase)Dispatcher).SetError(ex);
            }
        }

        public void OnStreamClosed(long argStreamId)
        {
            // Removes the id from the request, buffer and push tables; the control and QPACK
            // stream id fields are left unchanged.
            Log(3, StreamName(argStreamId) + " is close(id=" + argStreamId.ToString() + ")", "Info");

            if (RequestStreams.ContainsKey(argStreamId))
            {
                RequestStreams.Remove(argStreamId);
            }

            if (StreamBufs.ContainsKey(argStreamId))
                StreamBufs.Remove(argStreamId);

            if (PeerPushStreams.ContainsKey(argStreamId))
                PeerPushStreams.Remove(argStreamId);
        }

        public void FireSSLStatus(string argMessage)
        {
            Dispatcher.FireSslStatus(argMessage);
        }

        public void FireSSLServerAuthentication(byte[] argCert, string argCertEncoded, string argCertSubject, string argCertIssuer, bool[] argAccept)
        {
            Dispatcher.FireSslAuthentication(argCert, argCertEncoded, argCertSubject, argCertIssuer, argAccept);
        }

        public void OnTransportError(int argErrorCode, string argDescription)
        {
            Dispatcher.FireWarning(argErrorCode, argDescription);
        }

        public void OnTransportMessage(string argSrc, int argStatusCode, string argDescription)
        {
            Dispatcher.FireProxyResponse(argSrc, argStatusCode, argDescription, "");
        }

        public void OnTransportClosed(int argStatusCode, string argDescription)
        {
            // A positive status code other than 256 is recorded as an error; 256, zero and
            // negative codes are only reported as status.
            if (argStatusCode > 0 && argStatusCode != 256)
            {
                ((ProviderBase)Dispatcher).SetError(new MailProtocolException(argStatusCode, argDescription));
            }

            Dispatcher.FireStatus(argStatusCode, argDescription);
        }

        public void OnFatalError(int argErrorCode, string argDescription)
        {
            Dispatcher.FireError(argErrorCode, argDescription);
        }

        public void OnTransportLog(int argLogLevel, string argLogMessage, string argLogType)
        {
            // Transport log lines are forwarded with a "[QUIC]" prefix so they can be told apart
            // from HTTP/3 log lines.
            Dispatcher.FireLog(argLogLevel, "[QUIC]" + argLogMessage, argLogType);
        }

        public void OnStreamFinished(long argStreamId)
        {
        }
    }
}
