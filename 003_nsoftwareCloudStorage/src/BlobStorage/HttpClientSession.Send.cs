/*
 * Builds HTTP request header text, sends it and reads the response body for a client session.
 * doSend starts a GET on the first read, then reads the body through a BoundedPipeStream; an empty
 * read ends the exchange and drops the stream. U writes the header text, and Bo encodes it to
 * bytes with bcj. doSendRequestTrailer calls U without a request line and turns its output into a
 * flat name/value list that starts with :method, :scheme, :path and :authority. Fields such as
 * fwb, Kl, fuc and localStream carry state between these calls.
 */
using System;
using System.Net;
using System.Text;
using BlobStorage;
using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class HttpClientSession : TransferClient {
		// doSend (async)
		internal virtual async Task<int> doSend(byte[] Data, int i, int R) {
			// An empty buffer or a zero count ends the exchange: the response is finished and the
			// connection is marked as not waiting. The finally block closes and clears localStream
			// even if those steps throw, so the next read sends a new request.
			if ((Data == null) || (Data.Length == 0) || (R == 0)) {
				try {
					await Rs(false);
					connection.SetResponsePending(false);
					await ConnectInternalAsync(false, false);
				} finally {
					try {
						localStream.Close();
					} catch (System.Exception) {
						//there is nothing to do
					}
					localStream = null;
				}

				return 0;
			}

			// On the first read of an idle session, fuc is set to 1, so U writes no body headers.
			// The GET header bytes are kept in fwb and sent, and the response fields are read once
			// before the body; setting LastInputTicks to 1 stops the loop.
			if (!IsConnected() && (localStream == null)) {
				string verb = "GET";
				fuc = 1;
				await BN(verb);
				await FinishAsync();
				fwb = await Bo(verb);
				await SendChunkAsync(fwb, 1);
				if (localStream == null) {
					Release();
					// A pipe stream is created only if sending left localStream null.
					localStream = new BoundedPipeStream(((Defaults) this).t, connection);
				}
				await tq(true, 0);
				while (IsConnected() && (LastInputTicks == 0)) {
					fvd = await ReadFieldAsync(0, GetTextEncoding());
					LastInputTicks = 1;
					await Rs(true);
				}
			}

			// Reads up to R bytes into Data at offset i.
			return ((BoundedPipeStream) localStream).Read(Data, i, R);
		}

		// BV (async)
		internal async Task<string> BV(string path) {
			string result;
			// The argument reaches U as the verb, and the request line is included.
			result = await U(path, true);
			return result;
		}

		// U (async)
		internal async Task<string> U(string verb, bool includeRequestLine) {
			Ka = verb;
			// Sets which port counts as the default: 80 when GetTlsVersion() is 3, otherwise 443.
			// For example, fvw 8080 always adds ":8080".
			bool useDefaultPort = (fvw == 80);
			if (GetTlsVersion() != 3) {
				useDefaultPort = (fvw == 443);
			}

			HeaderWriter writer = new HeaderWriter();
			if (includeRequestLine) {
				writer.pq(verb + " ");
				bool bypassed = ProxyCredential.MatchesBypassList(GetUserAgent(), fum, fvw, ful);
				if ((fwh.GetDomain().Length > 0) && (fwh.GetEffectiveMode(StringUtil.Xd(ful, Kt)) != 3) && !bypassed) {
					writer.pq(ful + "://" + fum);
					if (!useDefaultPort) {
						writer.pq(":" + fvw.ToString());
					}
				}

				if (fwo) {
					writer.pq(fuk);
				} else {
					writer.pq(fun);
				}

				// A non-empty fvg replaces fve here, but the version checks below test only fve.
				writer.pq(" HTTP/" + (StringUtil.IsNullOrEmpty(fvg) ? fve : fvg) + "\r\n");
			}

			// Host is left out when fwo is set, or when the first five characters of fvc match
			// "host:" through Xd.
			string prefix = (fvc.Length > 4) ? ByteSlicer.Slice(fvc, 0, 5) : "";
			bool hasHostHeader = StringUtil.Xd(prefix, "host:");
			if (!hasHostHeader && !fwo) {
				writer.pq("Host: " + fum);
				if (!useDefaultPort) {
					writer.pq(":" + fvw.ToString());
				}
				writer.pq("\r\n");
			}

			if (fuv.Length > 0) {
				writer.pq("Authorization: " + fuv + "\r\n");
			}
			if (fwh.GetFrameworkName().Length > 0) {
				writer.pq("Proxy-Authorization: " + fwh.GetFrameworkName() + "\r\n");
			}
			if (fuw.Length > 0) {
				writer.pq("Accept: " + fuw + "\r\n");
			}
			if (fuh && (fux.Length > 0)) {
				writer.pq("Accept-Encoding: " + fux + "\r\n");
			}
			if (fuy.Length > 0) {
				writer.pq("From: " + fuy + "\r\n");
			}
			if (fvf.Length > 0) {
				writer.pq("User-Agent: " + fvf + "\r\n");
			}
			if (fuz.Length > 0) {
				writer.pq("If-Modified-Since: " + fuz + "\r\n");
			}
			if (fva.Length > 0) {
				writer.pq("Referer: " + fva + "\r\n");
			}
			if (fvb.Length > 0) {
				writer.pq("Pragma: " + fvb + "\r\n");
			}

			if (fve.Equals("1.1") || fve.Equals("2.0")) {
				if (f.Length > 0) {
					writer.pq("Range: bytes=" + f + "\r\n");
				}
				if (!fug && !closed && (fwh.GetDomain().Length == 0)) {
					writer.pq("Connection: close\r\n");
				}
			} else if (fve.Equals("1.0")) {
				if (fug) {
					writer.pq("Connection: Keep-Alive\r\n");
				}
			}

			// Kl is a one-time cookie string: it takes priority over entries and is cleared after
			// use.
			if (Kl.Length > 0) {
				writer.pq("Cookie: ").pq(Kl).pq("\r\n");
				Kl = "";
			} else if (entries.Count > 0) {
				writer.pq("Cookie: ").pq(cs(0).ToString());
				int count = entries.Count;
				for (int index = 1; index < count; index++) {
					writer.pq("; ").pq(cs(index).ToString());
				}
				writer.pq("\r\n");
			}

			BG(writer);

			bool hasBody;
			// With no fvz, sourceStream or sourcePath, only fuc 2 or 5 still counts as having a
			// body.
			if (((fvz == null) || (fvz.Length == 0)) && (sourceStream == null) && ((sourcePath == null) || (sourcePath.Length <= 0))) {
				hasBody = (fuc == 2) || (fuc == 5);
			} else {
				hasBody = true;
			}

			if (hasBody && (fuc != 1) && (fuc != 3) && (fuc != 6)) {
				if (!H()) {
					writer.pq("Content-Length: 0\r\n");
				} else {
					if (z.Length > 0) {
						writer.pq("Content-Type: " + z + "\r\n");
					}

					if (n) {
						if (fwn.qu()) {
							writer.pq("Content-encoding: gzip\r\n");
						}
						writer.pq("Transfer-Encoding: chunked\r\n");
					} else if (fwn.qu()) {
						writer.pq("Content-encoding: gzip\r\n");
						int compressedLength = await GetCountAsync();
						writer.pq("Content-Length: " + compressedLength.ToString() + "\r\n");
					} else {
						writer.pq("Content-Length: " + (fvz.Length + GetUseMasterThread()).ToString() + "\r\n");
					}
				}
			}

			if (fvc.Length > 0) {
				writer.pq(fvc);
			}
			// This blank line ends the headers, so fvc must supply its own CRLFs.
			writer.pq("\r\n");
			return writer.I();
		}

		// doSendRequestTrailer (async)
		internal virtual async Task<ObjectList> doSendRequestTrailer(string P) {
			try
		{
				ObjectList tEv = new ObjectList();
				// Names sit at even indices and their values at the next odd index.
				tEv.Add(":method");
				tEv.Add(P.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
				tEv.Add(":scheme");
				tEv.Add(ful);
				tEv.Add(":path");
				if (fwo) {
					tEv.Add(fuk);
				} else {
					tEv.Add(fun);
				}

				tEv.Add(":authority");
				// Only port 80 is left out, whatever the scheme; fvw 443 gives "host:443".
				if (fvw == 80) {
					tEv.Add(fum);
				} else {
					tEv.Add(fum + ":" + fvw);
				}

				// This first U pass also clears Kl, so the second pass takes cookies from entries.
				fwb = await Bo(P);
				string s;
				s = await U(P, false);
				string[] x = StringUtil.SplitText(s, "\r\n");
				s = null;
				int i = 0;
				for ( ; i < x.Length; i++) {
					string t = x[i];
					int colonIdx = t.IndexOf(":", StringComparison.Ordinal);
					if (colonIdx >= 0) {
						String field = ByteSlicer.Slice(t, 0, colonIdx).Trim();
						String value = ByteSlicer.SubstringFrom(t, (colonIdx + 1)).Trim();
						if (!StringUtil.Xd(field, "Host")) {
							tEv.Add(field);
							tEv.Add(value);
						}

						t = null;
						field = null;
						value = null;
					}
				}

				String h = "";
				int j = 0;
				for ( ; j < tEv.Count; j += 2) {
					h += ((String) tEv[j]) + ": " + ((String) tEv[j + 1]) + "\r\n";
				}

				// This replaces the bytes that Bo stored in fwb.
				fwb = bcj.EncodeToBytes(h);
				return tEv;
			} finally {
			}
		}

		// Bo (async)
		internal async Task<byte[]> Bo(string url) {
			MimeHeaderCodec2 converter = bcj;
			string headers;
			headers = await BV(url);
			return converter.EncodeToBytes(headers);
		}

	}
}
