// HttpClientSession's own state and the request/response steps that none of its pieces holds: the
// request settings its pieces read (URL parts, headers to send, credentials), the URL parser, the log
// levels, the response parser the connection hands received data to (status line, headers, a body sized
// by Content-Length, chunked or read to the close), the cookies and authentication challenges it reads
// from the headers, and the platform client's callbacks.
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		// the URL's parts (scheme, host, port, path), the location a redirect names, the status line, the
		// challenges of a 401/407, the Authorization header, the user and password, the other headers sent
		internal string ful = "http", fum = "", fun = "/", fuk = "", fut = "", fvd = "", fvm = "", fvn = "", fuv = "", X = "", fuu = "";
		internal string fve = "1.1", fvg = "1.1", Ks = "", Ka = "GET", Kt = "", Ke = "", Kh = "", Kl = "", fvo = "NTLM", j = "", f = "", z = "";
		internal string fuw = "", fux = "gzip, deflate", fuy = "", fvf = "", fuz = "", fva = "", fvb = "", fvc = "";
		internal string userName = "";
		internal byte[] fvz = new byte[0], fwb;
		// q: fire the transfer events of an empty body too; n: send the body chunked; fug: keep the
		// connection alive; fvh: send through the platform's HttpWebRequest; TT: fall back to HTTP/1.1
		internal bool q, n, fug = true, Tp, TT = true, fvh, fvi, fvp, fuh, closed, fwo, Tn, Tb, u = true, x, fwr;
		// O: the response part being read (0 status line, 1 headers, 2 body, 3 done); b: where the body
		// goes (1 events, 2 the target file); g: the body's framing (1 Content-Length, 2 chunk size, 3 chunk
		// data, 4 trailer, 0 to the close); fus: redirects followed (0 none); fuc: the request kind running
		internal int O, b, g, fus = 1, fuc, fvw = 80, bcp, fvl, fwp = 20, fwq, headerLimit = -1, entryLimit = -1;
		internal long fud, fue, fuf, fwa;
		internal ObjectList2 Headers = new ObjectList2();
		internal ObjectList entries = new ObjectList();
		internal Encoding textEncoder = Encoding.UTF8;
		internal ProxyCredential fwh = new ProxyCredential();
		internal ByteCollector fwe = new ByteCollector(), fwf = new ByteCollector(), fwc = null;
		internal RequestCompression fwn = new RequestCompression();
		internal DigestAuthenticator fvs = new DigestAuthenticator();
		internal CredentialPair fws = new CredentialPair(null, new object());
		internal Http2Connection fvu;
		internal Http3Stream fvv = new Http3Stream();
		internal IHttpSessionEvents listener;
		private readonly ByteBuffer2 pendingBody = new ByteBuffer2();

		internal HttpClientSession(object attributes, object sInst) : base(attributes, sInst)
		{
			listener = attributes as IHttpSessionEvents;
			fvu = new Http2Connection(this);
		}

		// the log level
		internal int M
		{
			get { return GetLogLevel(); }
		}

		// the HTTP version of the exchange
		internal new string GetServerCertificate()
		{
			return StringUtil.IsNullOrEmpty(fvg) ? fve : fvg;
		}

		// the request URI the Digest answer is for
		internal new string GetTlsOptions()
		{
			return fwo ? fuk : fun;
		}

		// where a download resumes: the first byte of the Range asked for
		internal new long GetUseCustomEventQueue()
		{
			long start = 0;
			if (f.Length > 0) long.TryParse(f.Split('-')[0], out start);
			return start;
		}

		internal void cm(string message)
		{
			if (M >= 1) FireLog(1, message, "Info");
		}

		internal void tv(string message, string logType)
		{
			if (M >= 2) FireLog(2, message, logType);
		}

		internal void to(string message, string logType)
		{
			if (M >= 3) FireLog(3, message, logType);
		}

		// the Authorization header of a log line with its credentials hidden
		internal string Ci(string text)
		{
			return System.Text.RegularExpressions.Regex.Replace(text ?? "", "((?:Proxy-)?Authorization: *\\S+ )[^\\r\\n]*", "$1****");
		}

		// the status code and the reason phrase of a status line
		internal string BY(string statusLine)
		{
			string[] parts = statusLine.Split(new char[] { ' ' }, 3);
			if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal)) throw new MailException(163, "Invalid status line: " + statusLine);
			return parts[1];
		}

		internal string Bl(string statusLine)
		{
			string[] parts = statusLine.Split(new char[] { ' ' }, 3);
			return parts.Length > 2 ? parts[2] : "";
		}

		// the parts of a URL (made absolute against the current one): scheme, host, path, user, password, port
		internal new void t(string url, string[] scheme, string[] host, string[] path, string[] userName, string[] pass, int[] port, bool relative)
		{
			if (relative && url.StartsWith("/", StringComparison.Ordinal) && !url.StartsWith("//", StringComparison.Ordinal))
			{
				url = ful + "://" + fum + ":" + fvw.ToString() + url;
			}
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) throw new MailException(151, "Invalid URL: " + url);
			scheme[0] = uri.Scheme.ToLower(CultureInfo.InvariantCulture);
			host[0] = uri.Host;
			path[0] = uri.PathAndQuery;
			port[0] = uri.Port;
			if (relative && !uri.Host.Equals(fum, StringComparison.OrdinalIgnoreCase)) userName[0] = pass[0] = "";
			string[] info = uri.UserInfo.Split(new char[] { ':' }, 2);
			userName[0] = info[0].Length > 0 ? Uri.UnescapeDataString(info[0]) : userName[0];
			pass[0] = info.Length > 1 ? Uri.UnescapeDataString(info[1]) : pass[0];
		}

		// the URL of the next request
		internal void tj(string url, bool relative)
		{
			string[] scheme = { ful }, host = { fum }, path = { fun }, userName = { X }, pass = { fuu };
			int[] port = { fvw };
			t(url, scheme, host, path, userName, pass, port, relative);
			if (!scheme[0].Equals(ful) || !host[0].Equals(fum) || port[0] != fvw)
			{
				closed = true;
			}
			ful = scheme[0]; fum = host[0]; fun = path[0]; X = userName[0]; fuu = pass[0]; fvw = port[0];
		}

		// the connection's remote end and security for the URL
		internal void Bp(string verb)
		{
			if (closed && IsConnected())
			{
				TaskHelper.a(ConnectInternalAsync(false, false));
			}
			closed = false;
			SetRemoteHost(fum);
			SetRemotePort(fvw);
			SetVersionEnabled(ful.Equals("https"));
			cm("Connecting to " + fum + ":" + fvw.ToString() + ". Sending Request: " + verb + " " + fun + " (HTTP " + fve + ")");
		}

		internal async Task BN(string verb)
		{
			Bp(verb);
			await BuildAuthorizationHeaderAsync(false);
		}

		// the HTTP version asked for: 1.0, 1.1, 2.0 or 3.0
		internal void cl(string version)
		{
			if (!version.Equals("1.0") && !version.Equals("1.1") && !version.Equals("2.0") && !version.Equals("3.0"))
			{
				throw new MailException(161, "Unsupported HTTP version: " + version);
			}
		}

		// a connection to the remote end, secured or not
		internal async Task ConnectAsync(bool secure)
		{
			SetVersionEnabled(secure);
			await FinishAsync();
		}

		internal Task Bq(int connectionIndex)
		{
			return FinishAsync();
		}

		internal string pV()
		{
			return GetRemoteAddress();
		}

		// whether the request carries a body
		internal bool H()
		{
			return fvz.Length > 0 || sourceStream != null || (sourcePath != null && sourcePath.Length > 0);
		}

		// the gzip-compressed body of a request (PostData, then the upload stream or the attached file), compressed once
		// per request so that its length (Content-Length) and the bytes sent agree
		internal async Task<BodyStream> pp()
		{
			if (fwn.body.LastResult() == null)
			{
				BodyStream source = sourceStream;
				if (source == null && sourcePath != null && sourcePath.Length > 0) source = new StreamWrapper(new FileReadStream(sourcePath));
				await fwn.body.CompressAsync(fvz, source, false);
				if (source != sourceStream) source.Dispose();
			}
			return fwn.body.LastResult();
		}

		// the headers the caller adds (fvc holds the raw header lines and is written as it is)
		internal void BG(HeaderWriter writer)
		{
		}

		internal RequestEntry cs(int index)
		{
			return (RequestEntry)entries[index];
		}

		// the index of the cookie of the same name, domain and path, if any
		internal int D(RequestEntry entry)
		{
			for (int index = 0; index < entries.Count; index++)
			{
				RequestEntry known = cs(index);
				if (known.T().Equals(entry.T()) && known.B().Equals(entry.B()) && known.P().Equals(entry.P())) return index;
			}
			return -1;
		}

		// the start of a response: the received byte count and the framing reset
		internal Task tq(bool reset, long received)
		{
			if (reset)
			{
				fue = received;
				fuf = 0;
				g = 0;
				fud = 0;
				pendingBody.Reset();
				fwf.B();
				RT(Defaults.CrLfBytes);
			}
			return Task.FromResult(0);
		}

		// whether a 401/407 is answered with credentials: the challenge's scheme and the next request
		internal bool Bs(bool[] reconnect)
		{
			string status = "";
			try { status = BY(fvd); } catch (Exception) { }
			if (status.Equals("401") && fvm.Length > 0 && fvl < 2 && (X.Length > 0 || fuu.Length > 0 || GetRetryCount() >= 4))
			{
				string scheme = fvm.ToLower(CultureInfo.InvariantCulture);
				if (scheme.StartsWith("digest", StringComparison.Ordinal)) { SetRetryCount(1); fvs.SetChallenge(fvm); }
				else if (scheme.StartsWith("basic", StringComparison.Ordinal)) SetRetryCount(0);
				else if (scheme.StartsWith("ntlm", StringComparison.Ordinal) || scheme.StartsWith("negotiate", StringComparison.Ordinal))
				{
					int space = fvm.IndexOf(' ');
					j = space > 0 ? fvm.Substring(space + 1).Trim() : "";
				}
				else return false;
				TaskHelper.a(BuildAuthorizationHeaderAsync(false));
				reconnect[0] = reconnect[0] || !fug;
				return fuv.Length > 0;
			}
			return false;
		}

		// an NTLM or Negotiate token (base64) for the server's last token
		internal string R(string scheme, string userName, string pass, string target, string challenge)
		{
			TlsSession session = new TlsSession(false, false, false);
			session.SetSpnego(scheme.Equals("Negotiate"));
			byte[] input = StringUtil.IsNullOrEmpty(challenge) ? Defaults.EmptyBytes : Convert.FromBase64String(challenge);
			string domain = "";
			int slash = userName.IndexOf('\\');
			if (slash > 0) { domain = userName.Substring(0, slash); userName = userName.Substring(slash + 1); }
			return Convert.ToBase64String(session.GetAuthToken(scheme, userName, domain, pass, target, input, null) ?? Defaults.EmptyBytes);
		}

		// a response header: kept, passed to the events, and read for the framing, redirect, cookies and challenges
		internal void tM(string name, string value)
		{
			AddHeader(name, value);
			string key = name.ToLower(CultureInfo.InvariantCulture);
			if (key.Equals("content-length"))
			{
				long.TryParse(value.Trim(), out fud);
				if (g == 0) g = 1;
			}
			else if (key.Equals("transfer-encoding") && value.ToLower(CultureInfo.InvariantCulture).Contains("chunked"))
			{
				g = 2;
			}
			else if (key.Equals("location"))
			{
				fut = value.Trim();
			}
			else if (key.Equals("www-authenticate"))
			{
				if (fvm.Length == 0 || value.StartsWith(fvo, StringComparison.OrdinalIgnoreCase)) fvm = value.Trim();
			}
			else if (key.Equals("proxy-authenticate"))
			{
				fvn = value.Trim();
			}
			else if (key.Equals("set-cookie"))
			{
				string[] parts = value.Split(';');
				int equals = parts[0].IndexOf('=');
				if (equals <= 0) return;
				string expires = "", domain = fum, path = "/";
				bool secure = false;
				for (int index = 1; index < parts.Length; index++)
				{
					string[] attribute = parts[index].Split(new char[] { '=' }, 2);
					string attributeName = attribute[0].Trim().ToLower(CultureInfo.InvariantCulture);
					string attributeValue = attribute.Length > 1 ? attribute[1].Trim() : "";
					if (attributeName.Equals("expires")) expires = attributeValue;
					else if (attributeName.Equals("domain")) domain = attributeValue;
					else if (attributeName.Equals("path")) path = attributeValue;
					else if (attributeName.Equals("secure")) secure = true;
				}
				AddEntry(new RequestEntry(parts[0].Substring(0, equals).Trim(), parts[0].Substring(equals + 1).Trim(), expires, domain, path, secure));
			}
		}

		// the data the connection received while a response is read: the header lines, then the body
		// (the status line comes here too, after ReadFieldAsync took it: it is passed over)
		public override async Task UploadDataAsync(byte[] data, bool complete)
		{
			// an HTTP/2 exchange: the frames go to the connection's stream
			if (fvg.Equals("2.0") && fvu.IsStarted())
			{
				fvu.SendData(data, data.Length, false);
				return;
			}
			if (O == 0)
			{
				return;
			}
			if (O == 1)
			{
				pendingBody.AppendOrAssign(data);
				if (!complete) return;
				string line = ByteSlicer.GetDefaultString(pendingBody.ToArray(), 0, pendingBody.GetLength());
				pendingBody.Reset();
				if (line.Length > 0)
				{
					fwe.m(ByteSlicer.GetCharsetBytes(line + "\r\n", bcj.k()));
					int colon = line.IndexOf(':');
					if (line[0] == ' ' || line[0] == '\t') AddHeader("", line.Trim());
					else if (colon > 0) tM(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
					return;
				}
				await Rs(false);
				string status = BY(fvd);
				if (status.StartsWith("1", StringComparison.Ordinal))
				{
					O = 0;
					return;
				}
				if (fuc == 3 || status.Equals("204") || status.Equals("304") || (g == 1 && fud == 0))
				{
					O = 3;
					return;
				}
				chunks[1].K = g == 1 ? fud : 0;
				if (localStream == null) GetRecordFileName();
				b = GetTimeout() && status.StartsWith("2", StringComparison.Ordinal) ? 2 : 1;
				if (b == 2 && localStream == null) OpenForWrite(GetUseCustomEventQueue());
				O = 2;
				FireStartTransfer(1);
				RT(Defaults.bbw);
				await Rs(true);
				return;
			}
			if (O != 2)
			{
				await base.UploadDataAsync(data, complete);
				return;
			}
			pendingBody.AppendOrAssign(data);
			while (O == 2 && pendingBody.GetLength() > 0)
			{
				byte[] held = pendingBody.ToArray();
				if (g == 2 || g == 4)
				{
					int end = IndexOfLineEnd(held);
					if (end < 0) return;
					string line = ByteSlicer.GetDefaultString(held, 0, end);
					pendingBody.RemoveRange(0, end + 2);
					if (g == 4)
					{
						if (line.Length == 0) O = 3;
						continue;
					}
					int extension = line.IndexOf(';');
					fud = long.Parse((extension >= 0 ? line.Substring(0, extension) : line).Trim(), NumberStyles.HexNumber);
					g = fud == 0 ? 4 : 3;
					continue;
				}
				int count = held.Length;
				if (g == 1 || g == 3) count = (int)Math.Min(count, fud);
				if (g == 3 && count == fud && held.Length < fud + 2) return;
				await DeliverBodyAsync(held, count);
				pendingBody.RemoveRange(0, g == 3 && count == fud ? count + 2 : count);
				if (g == 1 || g == 3) fud -= count;
				if (g == 1 && fud == 0) O = 3;
				if (g == 3 && fud == 0) g = 2;
			}
			if (O == 3)
			{
				await Rs(false);
				RT(Defaults.CrLfBytes);
			}
		}

		private static int IndexOfLineEnd(byte[] data)
		{
			for (int index = 0; index + 1 < data.Length; index++)
			{
				if (data[index] == 13 && data[index + 1] == 10) return index;
			}
			return -1;
		}

		// a piece of the body: to the events (and the body kept), or to the target file
		private async Task DeliverBodyAsync(byte[] data, int count)
		{
			fuf += count;
			fue += count;
			if (b == 1)
			{
				fwf.OF(data, 0, count);
				OnBlockReceived(1, fue, StringUtil.SubArray(data, 0, count));
			}
			else if (b == 2)
			{
				await WriteSegmentAsync(data, 0, count, Defaults.bbw);
				OnBlockReceived(1, fue, Defaults.bbw);
			}
		}

		// the body of the last response
		internal byte[] IsAutomatic()
		{
			return fwf.o();
		}

		// the finish of a response read to its end: the connection closes if it is not kept alive, and a
		// status of 300 or more is the request's error (redirects and challenges are answered from it)
		internal void o()
		{
			if (!fug) closed = true;
			int status = 0;
			if (fvd.Length > 0 && int.TryParse(BY(fvd), out status) && status >= 300)
			{
				V(new MailException(151, "HTTP protocol error. " + fvd));
			}
		}

		// the platform client (HttpWebRequest): the request's settings, its callbacks and the exchange's
		// start and end
		internal void Br(HttpWebRequest request)
		{
			if (fvf.Length > 0) request.UserAgent = fvf;
		}

		internal void Bt(IAsyncResult result)
		{
			EncodingOptions state = (EncodingOptions)result.AsyncState;
			state.enabled = true;
			ThreadUtil.PulseAll(((Defaults)this).t);
		}

		internal void Bw(HttpWebRequest request)
		{
			if (heldError != null)
			{
				request.Abort();
			}
		}

		internal Task dF(MailException error)
		{
			if (error != null) V(error);
			return Task.FromResult(0);
		}

		internal Task dh(MailException error)
		{
			if (error != null) V(error);
			else o();
			return Task.FromResult(0);
		}
	}

	// whether the request body is sent gzip-compressed (qu), the compressed body, and its reset after a request (qF)
	internal sealed class RequestCompression
	{
		internal bool enabled = false;
		internal ContentEncoder body = new ContentEncoder();

		public bool qu()
		{
			return enabled;
		}

		public void qF()
		{
			body.Reset();
		}
	}
}
