/*
 * Runs the client side of HTTP/3 on top of U. GsN opens the control stream and the QPACK encoder
 * and decoder streams, turns header lists and body data into HEADERS and DATA frames, and passes
 * received stream bytes back to its owner as header, body and completion events. Outgoing frames
 * are serialized by the Http3Frame subclasses. Incoming bytes pile up in a per-stream buffer until
 * Http3Frame.b can cut out a whole frame, which ProcessFrame then dispatches. QPackCodec keeps the
 * static and dynamic tables and encodes or decodes field sections and encoder instructions, and
 * GsN writes any instructions it produces onto the matching unidirectional stream. Reset, called
 * from l() and M(), recreates the codec and clears stream bookkeeping, so M() must run before
 * requests are opened with o() and sent with cF and cz.
 */
using System;
using System.IO;

namespace cs220U { 
	/// <exclude/>
	internal sealed partial class GsN : Gsk, GRq {
		private Gya owner = null;
		/// <summary>
		/// Replaced by a fresh codec on every Reset, so any settings given to it must be applied
		/// after Reset runs.
		/// </summary>
		private QPackCodec qpack = null;
		/// <summary>
		/// Maps a peer push stream id to the push id read from the first bytes of that stream.
		/// </summary>
		private System.Collections.Hashtable pushStreams = new System.Collections.Hashtable();
		/// <summary>
		/// Holds, per stream id, the bytes received but not yet consumed as a complete frame or
		/// instruction; created on the first data seen for a stream.
		/// </summary>
		private System.Collections.Hashtable streamBuffers = new System.Collections.Hashtable();
		/// <summary>
		/// Request streams opened by o(); ce drops data on any stream that is not here and is not a
		/// push or control stream.
		/// </summary>
		private System.Collections.Hashtable requestStreams = new System.Collections.Hashtable();
		/// <summary>
		/// Filled by the most recent PUSH_PROMISE frame and cleared before each one is decoded.
		/// </summary>
		private aet pushPromiseHeaders = new aet();
		/// <summary>
		/// Each stream id is -1 until that stream is opened or announced; -1 never matches a real
		/// id, so GetStreamName and ce skip it.
		/// </summary>
		private long ourControlStreamId = -1;
		private long peerControlStreamId = -1;
		private long ourEncoderStreamId = -1;
		private long peerEncoderStreamId = -1;
		private long ourDecoderStreamId = -1;
		private long peerDecoderStreamId = -1;
		/// <summary>
		/// Sent to the peer in a MAX_PUSH_ID frame from M() whenever it is above zero.
		/// </summary>
		private long maxPushId = 2147483647;
		/// <summary>
		/// Local QPACK limits, both announced in our SETTINGS frame and given to the codec as its
		/// decoder limits.
		/// </summary>
		private long qpackMaxTableCapacity = 1048576;
		private long qpackMaxBlockedStreams = 10;
		/// <summary>
		/// The peer's announced limit from its SETTINGS frame; -1 means none has been received.
		/// </summary>
		private long peerMaxFieldSectionSize = -1;
		/// <summary>
		/// Response content-length, -1 until a HEADERS frame carries one; IsResponseComplete uses
		/// it only when above zero.
		/// </summary>
		private long contentLength = -1;
		/// <summary>
		/// Read by Reset, so j(true) only affects QUIC logging for connections set up after the
		/// call.
		/// </summary>
		private bool quicLogEnabled = false;
		/// <summary>Constructor.</summary>
		public GsN(Gya owner) {
			this.owner = owner;
			// Creates U and runs Reset, so U exists before any other method touches it.
			l();
		}
		/// <summary>The maximum push ID announced to the peer.</summary>
		public long b() {
			return maxPushId;
		}
		/// <summary>Get whether QUIC-level logging is enabled. </summary>
		public bool p() {
			return quicLogEnabled;
		}
		/// <summary>Set whether QUIC-level logging is enabled. </summary>
		public void j(bool enabled) {
			quicLogEnabled = enabled;
		}
		/// <summary>Get the information about the negotiated cipher suite. </summary>
		public string S() {
			return U.Nm();
		}
		/// <summary>Get current QUIC connection state: true if the connection is open, false otherwise. </summary>
		public bool H() {
			return U.Ag();
		}
		/// <summary>Connect to or disconnect from the QUIC server.</summary>
		public void M(bool connect) {
			if (connect) M(); 
			else this.I();
		}
		/// <summary>Connect to QUIC server.</summary>
		public void M() {
			// Reset comes first because it builds a new QPackCodec; calling qpack.K before it
			// would configure the codec that is about to be thrown away.
			this.Reset();

			// Initialize QPack Encoder and Decoder
			qpack.K(true, qpackMaxTableCapacity, qpackMaxBlockedStreams);

			// Connect to QUIC server
			U.Xd("ConnectionTimeout=" + owner.iy().ToString());
			U.U = owner.l();
			U.l(owner.ew(), owner.es());

			// Create Control Stream and send our local Settings frame
			ourControlStreamId = U.AA();
			// SETTINGS and an optional MAX_PUSH_ID go out together in a single write on the
			// control stream.
			aet frames = new aet();
			Http3SettingsFrame settings = new Http3SettingsFrame();
			settings.K(qpackMaxTableCapacity);
			settings.C(qpackMaxBlockedStreams);
			frames.Add(settings);
			if (b() > 0) {
				Http3MaxPushIdFrame maxPushIdFrame = new Http3MaxPushIdFrame();
				maxPushIdFrame.E(b());
				frames.Add(maxPushIdFrame);
			}
			// Stream type 0 is written ahead of the frames, which marks this unidirectional stream
			// as the HTTP/3 control stream.
			this.SendFrames(ourControlStreamId, frames, 0, false);

			// Create Encoder Stream and send Stream Type
			ourEncoderStreamId = U.AA();
			// A lone stream-type byte of 0x02 opens the QPACK encoder stream; instructions are
			// written to it later by cF.
			U.M(ourEncoderStreamId, new byte[] { 0x02 }, 0, 1);

			// Create Decoder Stream and send Stream Type
			ourDecoderStreamId = U.AA();
			// A lone stream-type byte of 0x03 opens the QPACK decoder stream, used later for
			// acknowledgements and insert count increments.
			U.M(ourDecoderStreamId, new byte[] { 0x03 }, 0, 1);

			// Log
			OT(3, "Open Our Encoder Stream(id=" + ourEncoderStreamId + ")", "Info");
			OT(3, "Open Our Decoder Stream(id=" + ourDecoderStreamId + ")", "Info");
		}
		/// <summary>Close Quic connection with Quic server.</summary>
		public void I() {
			U.Ae();
		}
		/// <summary>Shutdown send or receive stream.</summary>
		public void G() {
			U.ic();
		}
		/// <summary>Pass a configuration setting to the QUIC connection.</summary>
		public string v(GFB setting) {
			return U.Xd(setting);
		}
		/// <summary>Generate HEADERS.</summary>
		public aet ch(string scheme, string method, string path) {
			// Builds a flat list of alternating name and value strings, with the four
			// pseudo-headers first and the owner's header lines after them.
			aet headers = new aet();
			headers.Add(":method");
			// The method is upper-cased with the invariant culture, so "get" becomes "GET"
			// whatever the current locale is.
			headers.Add(method.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
			headers.Add(":scheme");
			headers.Add(scheme);
			headers.Add(":path");
			headers.Add(path);
			headers.Add(":authority");
			// :authority is host and port joined by a colon, for example "example.com:443".
			headers.Add(owner.sg() + ":" + owner.sX().ToString());

			string[] lines = GFh.Nh(owner.a(method, false), "\r\n");
			for (int index = 0; index < lines.Length; index++) {
				string line = lines[index];
				int colon = line.IndexOf(":", System.StringComparison.Ordinal);
				// Lines without a colon, such as an empty trailing line, are skipped.
				if (colon < 0) continue;

				string name = GFh.t(line, 0, colon).Trim();
				string value = GFh.Nv(line, colon + 1).Trim();
				// Host is dropped because :authority already carries it, and Connection is dropped
				// because HTTP/3 does not allow connection-specific fields. Names keep their case
				// here; QPackCodec.M lowercases them.
				if (GFh.Ne(name, "Host")) continue;
				if (GFh.Ne(name, "Connection")) continue;

				headers.Add(name);
				headers.Add(value);
			}

			return headers;
		}
		/// <summary>Open new Quic stream for client-initiated bidirectional stream.</summary>
		public long o() {
			// Registers the new id in requestStreams so that response data arriving on it is
			// accepted by ce.
			long streamId = U.Aw();
			GFC.M(requestStreams, streamId, streamId);
			return streamId;
		}
		/// <summary>Send Headers.</summary>
		public void cF(long streamId, aet headers, bool endStream) {
			// Encodes the header list into a field section plus any encoder instructions that the
			// section depends on.
			GFw fieldSection = new GFw();
			GFw encoderInstructions = new GFw();
			qpack.M(headers, encoderInstructions, fieldSection);
			// Encoder instructions are written before the HEADERS frame, so dynamic-table inserts
			// go out ahead of the section that refers to them.
			if (encoderInstructions.M() > 0) {
				U.M(ourEncoderStreamId, encoderInstructions.u(), 0, encoderInstructions.M());
			}

			Http3HeadersFrame frame = new Http3HeadersFrame();
			frame.M(fieldSection.u());
			OT(3, "==> stream id: " + streamId + ", frame: " + frame.ToString(), "Frame");

			Got buffer = new Got();
			frame.M(buffer);
			// With endStream set, the HEADERS frame also ends the request stream; callers that
			// still have a body pass false and finish the stream through cz.
			U.M(streamId, buffer.u(), 0, buffer.M(), endStream);
		}
		/// <summary>Send Body.</summary>
		public void cz(long streamId, aed body, bool closeBody) {
			// Streams the body as DATA frames until body.cA returns 0 or less, then ends the
			// stream with an empty DATA frame.
			try {
				owner.SX("Sending Body", "Info");
				int count = 0;
				byte[] buffer = null;
				// Each read is capped at 5 MiB, so a 12 MiB body goes out as frames of 5, 5 and 2
				// MiB.
				buffer = new byte[5 * 1024 * 1024];
				while ((count = body.cA(buffer, 0, buffer.Length)) > 0) {
					// The body bytes are logged only when the owner's log level is 3 or higher.
					if (owner.XU() >= 3) owner.SS(GFh.Cd(GFh.v(8, buffer, 0, count, true)), "RequestBody");
					Http3DataFrame frame = new Http3DataFrame();
					// Only a partly filled read is copied down to its count of bytes; a full read
					// passes the buffer as it is.
					frame.N(count == buffer.Length ? buffer : GFh.C(buffer, 0, count));
					SendFrame(streamId, frame, -1, false);
				}
				// The empty DATA frame carries the end-of-stream flag, which tells the peer the
				// request body is complete.
				SendFrame(streamId, new Http3DataFrame(), -1, true);
			}
			catch (Exception ex) {
				string message = "Failed to send body: " + GFF.j(ex);
				// Any failure, including one from the body read, is wrapped in a GFF with code
				// 0x97.
				throw new GFF(ex, 0x97, message);
			}
			finally {
				// The body is closed even when sending failed; an IOException from closing is
				// ignored so it cannot hide the original error.
				if (closeBody) {
					try {
						body.@is();
					}
					catch (IOException) { }
				}
				owner.SX("Finished sending body", "Info");
			}
		}
		/// <summary>Close a request stream and release any resources associated with the stream.</summary>
		public void r(long streamId) {
			// Ends the stream with code 256 and stops tracking it, so later data on that id is
			// logged and dropped by ce.
			U.N(streamId, 256);
			requestStreams.Remove(streamId);
		}
		/// <summary>Create Client-Initialized QUIC connection.</summary>
		public void l() {
			// Sets up U with keep-alive, "h3" as the application protocol token and a zero close
			// delay, then clears all per-connection state.
			U = new Gok(this, ((GFe)owner).H());
			U.Xd("KeepAlive=true");
			U.N("h3");
			U.Xd("MaxCloseDelay=0");
			this.Reset();
		}
		/// <summary>Clears all the references and resources.</summary>
		public void t() {
			// After this call, any method that reaches owner throws a NullReferenceException.
			owner = null;
		}
		/// <summary>Initialize all QUIC stream and HTTP/3 Control Frame, QPack frame</summary>
		private void Reset() {
			// A new codec discards both dynamic tables and all peer QPACK settings from the
			// previous connection.
			qpack = new QPackCodec(this);
			// QUIC logging follows the owner's level only while quicLogEnabled is set; otherwise
			// the level passed is 0.
			U.Xh(quicLogEnabled ? owner.XU() : 0);
			ourControlStreamId = -1;
			peerControlStreamId = -1;
			ourEncoderStreamId = -1;
			peerEncoderStreamId = -1;
			ourDecoderStreamId = -1;
			peerDecoderStreamId = -1;
			pushStreams.Clear();	// push stream ids
			streamBuffers.Clear();	// incomplete stream data
			requestStreams.Clear();	// request stream ids
			contentLength = -1;		// response content length
		}
		/// <summary>send HTTP3 Frame.</summary>
		private void SendFrames(long streamId, aet frames, int streamType, bool endStream) {
			// Serializes every frame into one buffer so the whole list goes out in a single write,
			// with one combined log entry.
			Got buffer = new Got();
			// A negative streamType means no stream-type prefix; only the control stream setup in
			// M() passes 0.
			if (streamType >= 0) buffer.a(streamType);

			System.Text.StringBuilder log = new System.Text.StringBuilder();
			for (int index = 0; index < frames.Count; index++) {
				Http3Frame frame = (Http3Frame)frames[index];
				frame.M(buffer);
				if (index > 0) log.Append("\r\n");
				log.Append("Sending (StreamId:" + streamId + ", StreamName:" + this.GetStreamName(streamId) + ")\r\n==> " + frame.ToString());
			}
			U.M(streamId, buffer.u(), 0, buffer.M(), endStream);
			OT(3, log.ToString(), "Info");
		}
		/// <summary>send HTTP3 Frame.</summary>
		private void SendFrame(long streamId, Http3Frame frame, int streamType, bool endStream) {
			// Single-frame form of SendFrames; cz passes -1, so no stream-type byte is written.
			Got buffer = new Got();
			if (streamType >= 0) buffer.a(streamType); 

			frame.M(buffer);
			U.M(streamId, buffer.u(), 0, buffer.M(), endStream);
			OT(3, "Sending (StreamId:" + streamId + ", StreamName:" + this.GetStreamName(streamId) + ")", "Info");
			OT(3, "==> " + frame.ToString(), "Frame");
		}
		/// <summary>Process a frame received from a quic stream.</summary>
		private void ProcessFrame(long streamId, Http3Frame frame) {
			OT(3, "Receiving (StreamId:" + streamId + ", StreamName:" + this.GetStreamName(streamId) + ")", "Info");
			OT(3, "<== " + frame.ToString(), "Frame");
			// Frame types follow HTTP/3 numbering. CANCEL_PUSH, GOAWAY, MAX_PUSH_ID and the
			// reserved types are accepted but have no effect.
			switch (frame.N()) {
				case 0x00:	// Data
					// The DATA payload is handed to the owner as event 2, and event 3 follows once
					// IsResponseComplete reports the response as finished.
					owner.r(2, ((Http3DataFrame)frame).b());
					if (IsResponseComplete(streamId)) owner.r(3, "");
					break;
				case 0x01: {	// Headers
					aet headers = new aet();
					Got decoderInstructions = new Got();
					// Decoding can produce decoder instructions, such as a section
					// acknowledgement, which are sent on our decoder stream right away.
					qpack.cw(((Http3HeadersFrame)frame).AO(), headers, streamId, decoderInstructions);
					if (decoderInstructions.M() > 0) {
						U.K(ourDecoderStreamId, decoderInstructions.u(), 0, decoderInstructions.M(), false);
					}

					// Moves :status to the front so the owner sees the status line before any
					// other header.
					MoveStatusToFront(headers);

					// The same two-element list is cleared and refilled for each pair, so the
					// owner gets one event 0 per header.
					aet header = new aet();
					for (int index = 0; index < headers.Count; index += 2) {
						header.Clear(); 
						header.Add(headers[index]); 
						header.Add(headers[index + 1]); 
						owner.r(0, header);
					}
					// content-length has to be read before the completion check below, because
					// that check compares received bytes against it.
					ReadContentLength(headers);

					// Event 1 marks the end of the header block; a HEADERS frame on an already
					// finished stream also raises event 3.
					owner.r(1, "");
					if (IsResponseComplete(streamId)) owner.r(3, "");
					break;
				}
				case 0x03:// CANCEL_PUSH Frame
					break;
				case 0x04: {// SETTINGS Frame
					Http3SettingsFrame settings = (Http3SettingsFrame)frame;
					// The peer's QPACK settings become the codec's peer limits, which the encoder
					// uses when it computes the encoded insert count.
					peerMaxFieldSectionSize = settings.N();
					qpack.K(false, settings.l(), settings.Y());
					break;
				}
				case 0x05:// PUSH_PROMISE Frame
					// Earlier promise headers are cleared, so only the latest PUSH_PROMISE is
					// kept.
					pushPromiseHeaders.Clear();
					Got instructions = new Got();
					qpack.cw(((Http3PushPromiseFrame)frame).j(), pushPromiseHeaders, streamId, instructions);
					if (instructions.M() > 0) {
						U.K(ourDecoderStreamId, instructions.u(), 0, instructions.M(), false);
					}

					break;
				case 0x07:// GOAWAY Frame
					break;
				case 0x0d:// MAX_PUSH_ID Frame
					break;
				case 0x02:// reserved frame type
					break;
				case 0x06:// reserved frame type
					break;
			}
		}
		private GLR FindStream(long streamId) {
			// Searches U.AV() one by one for the entry whose An() equals the id; returns null when
			// there is none.
			aet streams = U.AV();
			for (int index = 0; index < streams.Count; index++) {
				GLR stream = (GLR)streams[index];
				if (stream.An() == streamId) return stream;
			}
			return null;
		}
		/// <summary>Get Stream Name from StreamId.</summary>
		private string GetStreamName(long streamId) {
			// The fixed stream ids are checked first, then request streams, then push streams; the
			// name is used only in log text.
			if (streamId == ourControlStreamId) return "Our Control Stream";
			else if (streamId == peerControlStreamId) return "Peer Control Stream";
			else if (streamId == ourEncoderStreamId) return "Our Encoder Stream";
			else if (streamId == peerEncoderStreamId) return "Peer Encoder Stream";
			else if (streamId == ourDecoderStreamId) return "Our Decoder Stream";
			else if (streamId == peerDecoderStreamId) return "Peer Decoder Stream";
			else if (requestStreams.ContainsKey(streamId)) return "Request/Response Stream";
			else if (pushStreams.ContainsKey(streamId)) return "Push Stream";
			else return "Unknown stream";
		}
		/// <summary>Move the ":status" pseudo-header and its value to the front of the header list. </summary>
		private void MoveStatusToFront(aet headers) {
			// index > 0 skips two cases: -1, when there is no :status, and 0, when it is already
			// first.
			int index = headers.IndexOf(":status");
			// The value is removed before the name so the index still points at the name. For [a,
			// 1, :status, 200], index is 2, giving [a, 1] and then [:status, 200, a, 1].
			if (index > 0) {
				string status = (string)headers[index + 1];
				headers.I(index + 1);
				headers.I(index);
				headers.t(":status", 0);
				headers.t(status, 1);
			}
		}
		/// <summary>get content length of response. </summary>
		private void ReadContentLength(aet headers) {
			// Every pair is checked, so when content-length appears more than once the last value
			// wins.
			for (int index = 0; index < headers.Count; index += 2) {
				string name = (string)headers[index];
				if (GFh.Ne(name, "content-length")) {
					contentLength = GFh.Cy((string)headers[index + 1]);
				}
			}
		}
		/// <summary>Determine if all response has been either transmitted or failed or canceled.</summary>
		private bool IsResponseComplete(long streamId) {
			// A stream that no longer appears in U's stream list counts as complete.
			GLR stream = FindStream(streamId);
			if (stream == null) return true;

			Got pending = (Got)streamBuffers[streamId];
			// Bytes still waiting in the stream buffer mean a frame is only partly received, so
			// the response is not finished yet.
			if (pending != null && pending.M() > 0) return false;
			if (stream.Ah()) return true;
			// A known length also ends the response early: with contentLength 1000, the response
			// is complete once owner.Ji() reaches 1000.
			if (contentLength > 0 && owner.Ji() >= contentLength) return true;
			return false;
		}
		//-------------------------------------------------------------------------------------------

		public void OT(int level, string message, string logType) { owner.FireLog(level, message, logType); }

		public void wk(long streamId) { }

		/// <summary>
		/// Handles bytes arriving on any stream. The first bytes of a stream classify it, then the
		/// data is appended to its buffer and routed to the QPACK codec or the frame parser.
		/// </summary>
		public void ce(long streamId, byte[] data, int offset, int length) {
			try {
				Got buffer = (Got)streamBuffers[streamId];
				// No buffer yet means this is the first data seen on the stream.
				if (buffer == null) {
					GLR stream = FindStream(streamId);
					// For streams whose Ak() is 0x003, the first byte is an HTTP/3 stream type,
					// which is recorded before any frames are parsed.
					if (stream.Ak() == 0x003) {
						byte streamType = data[0];
						if (streamType == 0x00) {	// Control Stream
							OT(3, "Peer Control Stream opened(id=" + streamId + ")", "Info");
							peerControlStreamId = streamId;
						} else if (streamType == 0x01) {	// Push Stream
							// On a push stream the push id comes right after the type byte. The
							// bytes it takes are skipped, and the type byte is skipped further
							// down.
							Got reader = new Got(GFh.C(data, 1, data.Length - 1));
							long pushId = reader.N();
							GFC.M(pushStreams, streamId, pushId);
							OT(3, "Peer Push Stream opened(id=" + streamId + ", push id=" + pushId + ")", "Info");
							offset += reader.K();
							length -= reader.K();
						} else if (streamType == 0x02) {	// Encoder Stream
							OT(3, "Peer Encoder Stream opened(id=" + streamId + ")", "Info");
							peerEncoderStreamId = streamId;
						} else if (streamType == 0x03) {	// Decoder Stream
							OT(3, "Peer Decoder Stream opened(id=" + streamId + ")", "Info");
							peerDecoderStreamId = streamId;
						} else {
							// Unknown types raise an error event and return before any buffer is
							// created, so the next data on this stream is classified again.
							OJ(0xCA, "Unknown Server Initiated Unidirectional Stream: " + streamId + ", ignore the data: " + GFh.Cb(data));
							return;
						}
						// Drops the stream-type byte from the range that gets buffered.
						offset++;	length--;// remove 1 byte for stream type from the data
					}
					buffer = new Got();
					// Request and bidirectional streams get a buffer straight away without any
					// type byte being consumed.
					GFC.M(streamBuffers, streamId, buffer);
				}

				// New bytes are added after any leftover bytes from earlier calls, so a frame
				// split across two packets is put back together here.
				buffer.C(buffer.M());
				buffer.cw(data, offset, length);
				if (buffer.M() == 0) return;
				buffer.E();

				// decode raw data to frame
				if (streamId == peerEncoderStreamId) {				// QPack Encoder
					Got instructions = new Got();
					qpack.Oq(buffer, instructions);
					if (instructions.M() > 0) {
						U.K(ourDecoderStreamId, instructions.u(), 0, instructions.M(), false);
					}
					return;
				} else if (streamId == peerDecoderStreamId) {		// QPack Decoder
					qpack.M(buffer);
					return;
				} else if (streamId != peerControlStreamId && !pushStreams.ContainsKey(streamId) && !requestStreams.ContainsKey(streamId)) {
					OT(3, "Unknown stream(id=" + streamId + "), ignore the data", "Info");
					return;
				}
				// Parses frames until the buffer is empty or Http3Frame.b returns null for a
				// partial frame, which stays buffered for the next call.
				while (buffer.I() > 0) {
					Http3Frame frame = Http3Frame.b(buffer);
					if (frame == null) break;
					ProcessFrame(streamId, frame);
				}
			}
			catch (Exception ex) {
				// Errors are logged at level 1 and reported to the owner through f, so they are
				// not rethrown to the caller.
				OT(1, "Error: " + GFF.j(ex), "Info");
				owner.f(ex);
			}
		}

		public void wy(long streamId) {
			OT(3, GetStreamName(streamId) + " is close(id=" + streamId + ")", "Info");
			// Forgets the closed stream in all three tables, which also drops any partial data
			// still buffered for it.
			if (requestStreams.ContainsKey(streamId)) requestStreams.Remove(streamId);
			if (streamBuffers.ContainsKey(streamId)) streamBuffers.Remove(streamId);
			if (pushStreams.ContainsKey(streamId)) pushStreams.Remove(streamId);
		}

		public void FireSSLStatus(string message) { owner.US(message); }
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { owner.C(certEncoded, certSubject, certIssuer, status, accept); }

		public void OA(int code, string message) { owner.cL(code, message); }
		public void cd(string name, int code, string message) { owner.cB(name, code, message, ""); }

		public void Os(int code, string message) {
			// Codes of 0 or below and code 256 are not reported as failures; owner.cU gets every
			// code either way.
			if (code > 0 && code != 256) {
				owner.f(new GFF(code, message));
			}
			owner.cU(code, message);
		}

		public void OJ(int code, string message) { owner.FireError(code, message); }
		/// <summary>
		/// QUIC-layer messages get a "[QUIC]" prefix, unlike messages logged through OT.
		/// </summary>
		public void cU(int level, string message, string logType) { owner.FireLog(level, "[QUIC]" + message, logType); }

		public void wn(long streamId) { }
	}

	/// <summary>HTTP/3 Frame</summary>
	internal class Http3Frame {
		public long N() {
			return frameType;
		}

		/// <summary>
		/// EncodePayload runs first so that subclasses which build their payload from fields
		/// refresh it; DATA and HEADERS frames keep what SetPayload stored.
		/// </summary>
		public void M(Got buffer) {
			EncodePayload();
			buffer.p(frameType);
			buffer.M(payload);
		}

		public void K(byte[] data) {
			payload = GFh.a(data);
			// DecodePayload runs only for a non-empty payload, so an empty SETTINGS frame keeps
			// its default values.
			if (payload.Length > 0) DecodePayload();
		}

		protected internal virtual void EncodePayload() {
		}

		protected internal virtual void DecodePayload() {
		}

		protected internal void SetPayload(byte[] data) {
			if (data == null) payload = GFe.X;
			payload = GFh.a(data);
		}

		public static Http3Frame b(Got buffer) {
			// Fewer than two bytes cannot hold both the type and the length, since each takes at
			// least one byte.
			if (buffer.M() < 2) return null;
			int type = -1, length = -1, start = buffer.K();
			Http3Frame frame = null;
			try {
				// If reading type or length throws, the header is incomplete; the position goes
				// back to start and null is returned so the caller waits for more data.
				type = (int)buffer.N();
				length = (int)buffer.N();
			}
			catch (Exception) {
				buffer.C(start);
				return null;
			}

			// A payload shorter than its stated length also rewinds and returns null, leaving the
			// whole frame in the buffer.
			if (buffer.I() < length) {
				buffer.C(start);
				return null;
			}
			switch (type) {
			case 0x00:
				frame = new Http3DataFrame();
				break;
			case 0x01:
				frame = new Http3HeadersFrame();
				break;
			case 0x03:
				frame = new Http3CancelPushFrame();
				break;
			case 0x04:
				frame = new Http3SettingsFrame();
				break;
			case 0x05:
				frame = new Http3PushPromiseFrame();
				break;
			case 0x07:
				frame = new Http3GoawayFrame();
				break;
			case 0x0d:
				frame = new Http3MaxPushIdFrame();
				break;
			// Unknown types, including reserved ones, have their payload skipped, and parsing
			// tries again on the next frame in the buffer.
			default:
				if (length > 0) buffer.dC(length);
				buffer.N(0, buffer.K());
				buffer.E();
				return b(buffer);
			}
			// After the payload is read, the same two calls as in the skip path drop the consumed
			// bytes before the frame is returned.
			frame.K(buffer.dC(length));
			buffer.N(0, buffer.K());
			buffer.E();
			return frame;
		}
		protected internal long frameType = 0;
		protected internal byte[] payload = GFe.X;
	}

	/// <summary>Data Frame</summary>
	internal sealed class Http3DataFrame : Http3Frame {
		public Http3DataFrame() : base() {
			this.frameType = 0x00;
		}

		public byte[] b() {
			return payload;
		}

		/// <summary>Set Request Body or Response Body</summary>
		public void N(byte[] data) {
			SetPayload(data);
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.Data] Length(" + payload.Length + "), Payload(" + GFh.Cb(payload) + ")");
			return text.ToString();
		}
	}

	/// <summary>Headers Frame</summary>
	internal sealed class Http3HeadersFrame : Http3Frame {
		public Http3HeadersFrame() : base() {
			this.frameType = 0x01;
		}

		public byte[] AO() {
			return payload;
		}

		/// <summary>Set Headers</summary>
		public void M(byte[] data) {
			SetPayload(data);
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.Headers] Length(" + payload.Length + "), EncodedFieldSection(" + GFh.Cb(payload) + ")");
			return text.ToString();
		}
	}

	/// <summary>CancelPush Frame</summary>
	internal sealed class Http3CancelPushFrame : Http3Frame {
		private long pushId = -1;

		public Http3CancelPushFrame() : base() {
			this.frameType = 0x03;
		}

		protected internal override void EncodePayload() {
			Got buffer = new Got();
			buffer.p(pushId);
			SetPayload(buffer.u());
		}

		protected internal override void DecodePayload() {
			Got buffer = new Got(payload);
			pushId = buffer.N();
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.CancelPush] Length(" + payload.Length + "), PushId(" + pushId + ")");
			return text.ToString();
		}
	}

	/// <summary>Settings Frame</summary>
	internal sealed class Http3SettingsFrame : Http3Frame {
		private long maxFieldSectionSize = -1;
		private long qpackMaxTableCapacity = 0;
		private long qpackBlockedStreams = 10;

		public Http3SettingsFrame() : base() {
			this.frameType = 0x04;
		}

		public long N() {
			return maxFieldSectionSize;
		}

		public long l() {
			return qpackMaxTableCapacity;
		}

		public void K(long capacity) {	// QPACK
			qpackMaxTableCapacity = capacity;
		}

		public long Y() {
			return qpackBlockedStreams;
		}

		public void C(long blockedStreams) {	// QPACK
			qpackBlockedStreams = blockedStreams;
		}

		/// <summary>
		/// Each setting is written as an identifier followed by its value, and only when it is set:
		/// maxFieldSectionSize at 0 or above, the other two above 0.
		/// </summary>
		protected internal override void EncodePayload() {
			Got buffer = new Got();
			if (maxFieldSectionSize >= 0) {
				buffer.p(0x06);
				buffer.p(maxFieldSectionSize);
			}
			if (qpackMaxTableCapacity > 0) {
				buffer.p(0x01);
				buffer.p(qpackMaxTableCapacity);
			}
			if (qpackBlockedStreams > 0) {
				buffer.p(0x07);
				buffer.p(qpackBlockedStreams);
			}
			SetPayload(buffer.u());
		}

		protected internal override void DecodePayload() {
			Got buffer = new Got(payload);
			// Reads identifier and value pairs until the payload runs out; settings missing from
			// the frame keep their defaults, so a peer that omits 0x07 is treated as allowing 10
			// blocked streams.
			while (buffer.I() > 0) {
				long identifier = buffer.N();
				if (identifier == 0x06) {
					maxFieldSectionSize = buffer.N();
				} else if (identifier == 0x01) {
					qpackMaxTableCapacity = buffer.N();
				} else if (identifier == 0x07) {
					qpackBlockedStreams = buffer.N();
				} else {
					// The value of an unknown identifier is still read, so the next identifier
					// lines up correctly.
					buffer.N();	// ignore unknown setting
				}
			}
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.Settings] Length(" + payload.Length + "), MaxFieldSectionSize(" + maxFieldSectionSize + "), ");
			text.Append("QPackMaxTableCapacity(" + qpackMaxTableCapacity + "), QPackMaxBlockedStreams(" + qpackBlockedStreams + ")");
			return text.ToString();
		}
	}

	/// <summary>PushPromise Frame</summary>
	internal sealed class Http3PushPromiseFrame : Http3Frame {
		private long pushId = -1;
		private byte[] encodedFieldSection = GFe.X;

		public Http3PushPromiseFrame() : base() {
			this.frameType = 0x05;
		}

		public byte[] j() {
			return encodedFieldSection;
		}

		protected internal override void EncodePayload() {
			Got buffer = new Got();
			buffer.p(pushId);
			buffer.M(encodedFieldSection);
			SetPayload(buffer.u());
		}

		protected internal override void DecodePayload() {
			Got buffer = new Got(payload);
			pushId = buffer.N();
			// Everything after the push id is the encoded field section.
			encodedFieldSection = buffer.dC(buffer.I());
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.PushPromiseFrame] Length(" + payload.Length + "), PushId(" + pushId + "), EncodedFieldSection(" + GFh.Cb(encodedFieldSection) + ")");
			return text.ToString();
		}
	}

	/// <summary>Goaway Frame</summary>
	internal sealed class Http3GoawayFrame : Http3Frame {
		private long id = -1;

		public Http3GoawayFrame() : base() {
			this.frameType = 0x07;
		}

		protected internal override void EncodePayload() {
			Got buffer = new Got();
			buffer.p(id);
			SetPayload(buffer.u());
		}

		protected internal override void DecodePayload() {
			Got buffer = new Got(payload);
			id = buffer.N();
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.Goaway] Length(" + payload.Length + "), PushId/StreamId(" + id + ")");
			return text.ToString();
		}
	}

	/// <summary>MaxPushId Frame</summary>
	internal sealed class Http3MaxPushIdFrame : Http3Frame {
		private long pushId = -1;

		public Http3MaxPushIdFrame() : base() {
			this.frameType = 0x0D;
		}

		public void E(long maxPushId) {
			pushId = maxPushId;
		}

		protected internal override void EncodePayload() {
			Got buffer = new Got();
			buffer.p(pushId);
			SetPayload(buffer.u());
		}

		protected internal override void DecodePayload() {
			Got buffer = new Got(payload);
			pushId = buffer.N();
		}

		public override string ToString() {
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Append("[Http3.MaxPushId] Length(" + payload.Length + "), PushId(" + pushId + ")");
			return text.ToString();
		}
	}

	/// <summary>QPack internal implementation.</summary>
	internal sealed class QPackCodec {
		private GsN connection = null;
		private bool useHuffman = false;
		private GsR staticTable = new GsR(false);
		private GsR encoderTable = new GsR(true);		// encoder dynamic table
		private GsR decoderTable = new GsR(true);		// decoder dynamic table
		private long maxTableCapacity = 0;
		private long maxBlockedStreams = 0;
		private long peerMaxTableCapacity = 0;
		private long peerMaxBlockedStreams = 0;

		public QPackCodec(GsN connection) {
			this.connection = connection;
		}

		public void M(aet headers, GFw encoderStream, GFw fieldSection) {	// encoding FieldSection
			GFw instructions = new GFw();
			GFw prefix = new GFw();
			GFw lines = new GFw();
			// Field lines are encoded relative to the encoder table's count taken at the start,
			// before this section adds any entries.
			long baseIndex = encoderTable.v();
			long requiredIndex = 0;
			for (int index = 0; index < headers.Count; index += 2) {
				// Names are lowercased because HTTP/3 requires lowercase field names; values are
				// kept exactly as given.
				string name = ((string)headers[index]).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				string value = (string)headers[index + 1];
				int staticIndex = -1, staticNameIndex = -1, dynamicIndex = -1, dynamicNameIndex = -1;
				// Lookups go in order: exact static match, then exact dynamic match, then a
				// name-only match in the static table and, failing that, in the dynamic table.
				staticIndex = staticTable.C(name, value);
				if (staticIndex >= 0) {	// exact match in the static table
					WriteIndexedLine(lines, true, staticIndex, -1);
					continue;
				}
				dynamicIndex = encoderTable.C(name, value);
				if (dynamicIndex < 0) {
					staticNameIndex = staticTable.wR(name);
					if (staticNameIndex < 0) dynamicNameIndex = encoderTable.wR(name);
					if (ShouldIndex(name, value) && encoderTable.v(name, value)) {	// default is Indexing existing dynamic entries, but not to add new dynamic entries.
						WriteInsertInstruction(instructions, staticNameIndex, dynamicNameIndex, name, value, useHuffman);
						dynamicIndex = encoderTable.S(name, value);
					}
				}
				// Without a full dynamic match, the line is a literal that reuses a dynamic name,
				// then a static name, and otherwise carries its own name.
				if (dynamicIndex < 0) {
					if (dynamicNameIndex >= 0) {
						WriteLiteralWithNameReference(lines, false, dynamicNameIndex, baseIndex, value, useHuffman);
						// requiredIndex tracks the largest dynamic index used; it decides whether
						// the prefix has to point into the dynamic table.
						if (dynamicNameIndex > requiredIndex) requiredIndex = dynamicNameIndex;
					} else if (staticNameIndex >= 0) {
						WriteLiteralWithNameReference(lines, true, staticNameIndex, -1, value, useHuffman);
					} else {
						WriteLiteralWithLiteralName(lines, name, value, useHuffman);
					}
				} else {
					if (dynamicIndex > requiredIndex) requiredIndex = dynamicIndex;
					WriteIndexedLine(lines, false, dynamicIndex, baseIndex);
				}
			}
			// A section that uses no dynamic entries gets a two-byte prefix of 0x00 0x00, meaning
			// required insert count 0 and delta base 0.
			if (requiredIndex == 0) {
				EncodeInteger(prefix, 0x00, 0, 8);
				EncodeInteger(prefix, 0x00, 0, 7);
			} else {
				// The encoded insert count uses the peer's entry limit, which is its table
				// capacity divided by the 32-byte per-entry size.
				long encodedInsertCount = requiredIndex / (2 * (peerMaxTableCapacity / 32)) + 1;
				EncodeInteger(prefix, 0x00, encodedInsertCount, 8);
				// The sign bit 0x80 is set only when the base lies below the required index; the
				// delta then counts down from there.
				if (baseIndex >= requiredIndex) {
					EncodeInteger(prefix, 0x00, baseIndex - requiredIndex, 7);
				} else {
					EncodeInteger(prefix, 0x80, requiredIndex - baseIndex - 1, 7);
				}
			}
			// Instructions go to the caller's encoder-stream buffer, and the field section is the
			// prefix followed by the field lines.
			encoderStream.p(instructions.u());
			fieldSection.p(prefix.u());
			fieldSection.p(lines.u());
		}

		public void cw(byte[] data, aet headers, long streamId, GFw decoderStream) {	// Decoding FieldSection
			GFw reader = new GFw(data);
			// The prefix is an 8-bit-prefix encoded insert count, then a sign bit and a 7-bit
			// delta base taken from the byte that follows.
			long requiredInsertCount = 0, baseIndex = 0, encodedInsertCount = DecodeInteger(reader, 8);
			byte sign = (byte)((reader.M(reader.K()) & 0x80) >> 7);
			long deltaBase = DecodeInteger(reader, 7);
			// 32 is the per-entry size QPACK charges, so a 1048576-byte capacity gives maxEntries
			// 32768 and fullRange 65536.
			long maxEntries = maxTableCapacity / 32;
			long fullRange = 2 * maxEntries;
			bool usesDynamicEntry;
			if (encodedInsertCount == 0) {
				requiredInsertCount = 0;
			} else {
				// Rebuilds the full required insert count from its wrapped form. With fullRange
				// 65536, encodedInsertCount 5 and decoderTable.B 10: maxValue 32778, maxWrapped 0,
				// and the result is 4.
				if (encodedInsertCount > fullRange) throw new GFF(0x200, "Failed to parse RequiredInsertCount");
				long maxValue = decoderTable.B + maxEntries;
				long maxWrapped = maxValue / fullRange * fullRange;
				requiredInsertCount = maxWrapped + encodedInsertCount - 1;
				// A result above maxValue falls back one full range; if it cannot go back that
				// far, the prefix is invalid.
				if (requiredInsertCount > maxValue) {
					if (requiredInsertCount <= fullRange) throw new GFF(0x200, "Failed to parse RequiredInsertCount");
					requiredInsertCount -= fullRange;
				}
				if (requiredInsertCount == 0) throw new GFF(0x200, "Failed to parse RequiredInsertCount");
			}
			// The sign bit picks the direction: with required count 4 and delta 2, the base is 6
			// for sign 0 and 1 for sign 1.
			if (sign == 0) {
				baseIndex = requiredInsertCount + deltaBase;
			} else {
				baseIndex = requiredInsertCount - deltaBase - 1;
			}
			usesDynamicEntry = false;
			while (reader.I() > 0) {
				string name = "", value = "";
				byte first = reader.M(reader.K());
				// The high bits of the first byte pick the form: 1T for indexed, 0001 for
				// post-base indexed, 01NT for a name reference, 0000 for a post-base name
				// reference, and 001 for a literal name.
				if ((first & 0x80) == 0x80) {	// Indexed Field Line
					bool isStatic = (first & 0x40) == 0x40;
					int index = ToTableIndex(DecodeInteger(reader, 6));
					Gyy entry = isStatic ? staticTable.wd(index) : decoderTable.wd(index);
					name = entry.M();
					value = entry.K();
					if (!isStatic) usesDynamicEntry = true;
				} else if ((first & 0xF0) == 0x10) {	// Post-Base Indexed Field Line
					// Post-base forms add the decoded offset to the base before the dynamic table
					// is looked up.
					int index = ToTableIndex(baseIndex + DecodeInteger(reader, 4));
					Gyy entry = decoderTable.wd(index);
					name = entry.M();
					value = entry.K();
					usesDynamicEntry = true;
				} else if ((first & 0xC0) == 0x40) {	// Literal Field Line With Name Reference
					bool isStatic = (first & 0x10) == 0x10;
					int index = ToTableIndex(DecodeInteger(reader, 4));
					name = isStatic ? staticTable.wd(index).M() : decoderTable.wd(index).M();
					value = DecodeString(reader, 7);
					if (!isStatic) usesDynamicEntry = true;
				} else if ((first & 0xF0) == 0x00) {	// Literal Field Line With Post-Base Name Reference
					int index = ToTableIndex(baseIndex + DecodeInteger(reader, 3));
					name = decoderTable.wd(index).M();
					value = DecodeString(reader, 7); usesDynamicEntry = true;
				} else if ((first & 0xE0) == 0x20) {	//Literal Field Line With Literal Name
					name = DecodeString(reader, 3);
					value = DecodeString(reader, 7);
				} else {
					// Any other bit pattern is rejected with code 0x202 instead of being skipped.
					throw new GFF(0x202, "Invalid field line representation: " + first);
				}
				headers.Add(name); headers.Add(value);
			}

			// A Section Acknowledgement, meaning flag 0x80 with the stream id in a 7-bit prefix,
			// is sent only when the section used the dynamic table with a nonzero required count.
			if (usesDynamicEntry && (requiredInsertCount > 0)) {
				EncodeInteger(decoderStream, 0x80, streamId, 7);
				connection.OT(3, "[Decoder Instruction]: Section Acknowledgement", "Info");
			}
		}

		public void K(bool local, long tableCapacity, long blockedStreams) {	// QPack settings
			// local gives the limits we announce and enforce when decoding; otherwise they are the
			// peer's limits, used when encoding.
			if (local) {
				maxTableCapacity = tableCapacity; maxBlockedStreams = blockedStreams;
			} else {
				peerMaxTableCapacity = tableCapacity; peerMaxBlockedStreams = blockedStreams;
			}
		}

		public void Oq(Got data, GFw decoderStream) {	// Process Encoder Instruction
			// Remembers the insert count before processing so the increment can be reported
			// afterwards.
			long insertCount = decoderTable.v();
			while (data.I() > 0) {
				byte first = ((GFw)data).M(data.K());
				// Patterns are 001 for Set Capacity, 1T for Insert With Name Reference, 01 for
				// Insert With Literal Name and 000 for Duplicate; each is checked in this order.
				if ((first & 0xE0) == 0x20) {
					long capacity = DecodeInteger(data, 5);
					// A capacity above the local maximum we announced is an error with code 0x201.
					if (capacity > maxTableCapacity) throw new GFF(0x201, "Dynamic Table Capacity(" + capacity + ") exceeds the Max Table Capacity(" + maxTableCapacity + ")");
					
					connection.OT(3, "[Encoder Instruction]: Set Dynamic Table Capacity: " + decoderTable.C() + " -> " + capacity, "Info");
					decoderTable.wL(capacity);
				} else if ((first & 0x80) == 0x80) {
					bool isStatic = (first & 0x40) == 0x40;
					int index = ToTableIndex(DecodeInteger(data, 6));
					string name = isStatic ? staticTable.wd(index).M() : decoderTable.wd(index).M();
					string value = DecodeString(data, 7);
					decoderTable.S(name, value);
					connection.OT(3, "[Encoder Instruction]: Insert With Name Reference: " + name + ":" + value, "Info");
				} else if ((first & 0xC0) == 0x40) {
					string name = DecodeString(data, 5);
					string value = DecodeString(data, 7);
					decoderTable.S(name, value);
					connection.OT(3, "[Encoder Instruction]: Insert With Literal Name: " + name + ":" + value, "Info");
				} else if ((first & 0xE0) == 0x00) {
					// Duplicate copies an existing decoder-table entry as a new insert.
					int index = ToTableIndex(DecodeInteger(data, 5));
					Gyy entry = decoderTable.wd(index);
					decoderTable.S(entry.M(), entry.K());
					connection.OT(3, "[Encoder Instruction]: Duplicate: " + entry.M() + ":" + entry.K(), "Info");
				} else {
					throw new GFF(0x201, "Unknown Encoder instruction: " + first);
				}
			}
			data.N(0, data.K());
			data.E();

			decoderStream.Xd();
			// Each insert raises the count, so three inserts in one call produce a single Insert
			// Count Increment of 3 with a 6-bit prefix and flag 0x00.
			if (decoderTable.v() > insertCount) {
				long increment = decoderTable.v() - insertCount;
				EncodeInteger(decoderStream, 0x00, increment, 6);
				connection.OT(3, "[Decoder Instruction]: Insert Count Increment: " + increment, "Info");
			}
		}

		public void M(Got data) { // Process Decoder Instruction
		}
		private bool ShouldIndex(string name, string value) {
			return false;
		}
		private void WriteInsertInstruction(GFw buffer, int staticNameIndex, int dynamicNameIndex, string name, string value, bool huffman) {	// Send InsertWithNameReference instruction
			// With a name index available, an Insert With Name Reference is written, with 0x40
			// marking a static name; otherwise the name is written as a literal with 0x40 set over
			// its 5-bit length prefix.
			if ((staticNameIndex >= 0) || (dynamicNameIndex >= 0)) {
				byte first = 0x80;
				if (staticNameIndex >= 0) first |= 0x40;
				EncodeInteger(buffer, first, staticNameIndex >= 0 ? staticNameIndex : dynamicNameIndex, 6);
				buffer.p(EncodeString(value, 7, huffman));
			} else { // Insert with literal name
				byte first = 0x40;
				byte[] encodedName = EncodeString(name, 5, huffman);
				encodedName[0] |= first;
				buffer.p(encodedName);
				buffer.p(EncodeString(value, 7, huffman));
			}
		}
		private void WriteIndexedLine(GFw buffer, bool isStatic, int index, long baseIndex) {	// Send indexed field line
			// Dynamic indexes at or above the base use the post-base form (0x10, 4-bit prefix)
			// with the offset from the base; all others use 0x80, with 0x40 added for static
			// entries.
			if (!isStatic && (index >= baseIndex)) {
				byte first = 0x10;
				EncodeInteger(buffer, first, index - baseIndex, 4);
			} else {
				byte first = 0x80;
				if (isStatic) first |= 0x40;
				EncodeInteger(buffer, first, index, 6);
			}
		}
		private void WriteLiteralWithNameReference(GFw buffer, bool isStatic, int index, long baseIndex, string value, bool huffman) {// Send Literal field line with post-base name reference
			// The same split applies to name references: post-base 0x08 with a 3-bit prefix,
			// otherwise 0x40 with 0x10 added for a static name.
			if (!isStatic && (index >= baseIndex)) {
				byte first = 0x08;
				EncodeInteger(buffer, first, index - baseIndex, 3);
			} else {
				byte first = 0x40;
				if (isStatic) first |= 0x10;
				EncodeInteger(buffer, first, index, 4);
			}
			buffer.p(EncodeString(value, 7, huffman));
		}
		private void WriteLiteralWithLiteralName(GFw buffer, string name, string value, bool huffman) {// Send Literal field line with literal name
			byte[] encodedName = EncodeString(name, 3, huffman);
			// 0x20 marks a literal field line with a literal name; the Huffman flag, if any, sits
			// just above the 3-bit length prefix.
			encodedName[0] |= 0x20;
			buffer.p(encodedName);
			buffer.p(EncodeString(value, 7, huffman));
		}
		private byte[] EncodeString(string text, int prefixBits, bool huffman) {
			GFw buffer = new GFw();
			if (huffman) {
				byte[] encoded = Gyz.S(text);
				// The Huffman flag is the bit just above the length prefix; with a 7-bit prefix,
				// that is 0x80.
				EncodeInteger(buffer, (1 << prefixBits), encoded.Length, prefixBits);
				buffer.cw(encoded, 0, encoded.Length);
			} else {
				EncodeInteger(buffer, 0x00, text.Length, prefixBits);
				buffer.p(GFh.Ci(text));
			}
			return buffer.u();
		}
		private string DecodeString(GFw buffer, int prefixBits) {
			byte first = buffer.M(buffer.K());
			bool huffman = (first & (1 << prefixBits)) != 0;
			long encodedLength = DecodeInteger(buffer, prefixBits);
			// The decoded length must fit in the bytes remaining, so a corrupt length raises code
			// 0x200 instead of reading past the end.
			if (encodedLength < 0 || encodedLength > buffer.I()) throw new GFF(0x200, "Invalid string length: " + encodedLength);
			int length = (int)encodedLength;
			byte[] bytes = buffer.dC(length);
			return huffman ? Gyz.H(bytes) : GFh.Cd(bytes);
		}
		private static void EncodeInteger(GFw buffer, int flags, long value, int prefixBits) {
			int start = buffer.K();
			int maxPrefix = (1 << prefixBits) - 1;
			// Values below the prefix maximum fit in the first byte. With a 5-bit prefix, 10 is a
			// single byte, while 1337 becomes 31, then 154 (26 plus the 0x80 continuation bit),
			// then 10.
			if (value < maxPrefix) {
				buffer.Z((byte)(value & 0xff));
			} else {
				buffer.Z((byte)(maxPrefix & 0xff));
				value -= maxPrefix;
				while (value >= 128) {
					buffer.Z((byte)((value % 128 + 128) & 0xff));
					value /= 128;
				}
				buffer.Z((byte)(value & 0xff));
			}
			// The flag bits are ORed into the byte at the start position last, so they never mix
			// with the integer's own bits.
			buffer.l(start, (byte)(buffer.M(start) | flags));
		}
		private static long DecodeInteger(GFw buffer, int prefixBits) { // decode int
			int maxPrefix = (1 << prefixBits) - 1;
			// Only the prefix bits of the first byte count, so flag bits above them are ignored;
			// reading 31, 154, 10 with a 5-bit prefix gives 31 + 26 + (10 << 7) = 1337.
			long value = buffer.H() & 0xff & maxPrefix;
			if (value < maxPrefix) return value;

			int shift = 0, next;
			do {
				// Both checks stop integers that do not fit in a long: too many continuation
				// bytes, or a sum that wraps negative.
				if (shift > 56) throw new GFF(0x200, "Integer value too large");
				next = buffer.H() & 0xff;
				value += ((long)(next & 0x7f)) << shift;
				if (value < 0) throw new GFF(0x200, "Integer value too large");
				shift += 7;
			} while ((next & 0x80) == 0x80);
			return value;
		}
		private static int ToTableIndex(long index) {
			// Table indexes must be between 0 and int.MaxValue; anything else raises code 0x200
			// before the table is read.
			if (index < 0 || index > int.MaxValue) throw new GFF(0x200, "Invalid table index: " + index);
			return (int)index;
		}
	}
}
