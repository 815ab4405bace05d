/*
 * Parses multipart MIME content from a file, a byte array or a caller's stream, and builds
 * multipart output from a list of parts. Run is the single entry point: codes 1, 2 and 6 parse,
 * codes 3, 4 and 7 encode, and code 5 clears the parts. The parse keeps only byte offsets and
 * headers per part. Later calls to b reopen the input recorded in lastAction to decode one part's
 * body. Encoding writes each part's headers and body between boundary lines, and XzO wraps each
 * source to report progress to the owning YEC through MU.
 */
namespace cs220J {

	internal sealed class Xzl : XCB {
		private XCn codec=null;
		/// <summary>
		/// Non-zero while Run is executing; Run sets it under the omw lock and clears it in its
		/// finally block, so a second concurrent call fails with error 284.
		/// </summary>
		private int busyAction=0;
		/// <summary>
		/// Code of the most recent Run, set even when that run failed; b and z use it to decide how
		/// to reopen the parsed input (1 file, 2 bytes, 6 caller's stream).
		/// </summary>
		private int lastAction=0;
		private string boundaryPrefix="boundary";
		/// <summary>
		/// Upper bound on parts collected by a parse; -1 disables the limit in both the parse loop
		/// and f.
		/// </summary>
		private int maxParts=100;
		private bool dontQuoteBoundary=false;
		private bool includeHeaders=false;
		private bool allowBlankLine=false;
		/// <summary>
		/// Header bytes to be parsed next; Run fills it for the top message, and the parse loop
		/// replaces it for each part.
		/// </summary>
		private byte[] headerData=XOh.v;
		/// <summary>
		/// Copy of message.u taken before the message is replaced, so the file name or data
		/// survives n() and can be reopened by b.
		/// </summary>
		private byte[] sourceData=XOh.v;
		/// <summary>
		/// Sum of part sizes plus one, set by Encode before parts are written; EncodePart divides
		/// by it, and the extra one keeps the divisor above zero.
		/// </summary>
		private long totalSize=0;
		private int progress=0;
		private bool dontFoldHeaders=false;
		private bool ignoreInvalidQP=false;
		private bool leadingNewline=true;
		private string tempFilePath="";
		private YtB parts=new YtB();
		private XzK message=null;
		private YtF inputStream=null;
		private YtF outputStream=null;
		private YEC owner=null;
		private bool requireVersionHeader=false;
		private bool autoJapaneseCharset=false;
		private bool allowMissingBoundary=false;
		private bool sanitizeFilename=false;
		private string alternateCharsetNames="";

		public Xzl(object owner, object syncRoot) : base(syncRoot) {
			if (owner is YEC) {
				this.owner=(YEC) owner;
			}
			// Reset builds the initial message through hs(), so message is non-null as soon as
			// construction finishes.
			this.Reset();
		}

		private void Reset() {
			this.codec=new XCn(null, new object());
			this.busyAction=0;
			this.lastAction=0;
			this.boundaryPrefix="boundary";
			this.maxParts=100;
			this.dontQuoteBoundary=false;
			this.includeHeaders=false;
			this.allowBlankLine=false;
			this.headerData=XOh.v;
			this.sourceData=XOh.v;
			this.totalSize=0;
			this.progress=0;
			this.dontFoldHeaders=false;
			this.ignoreInvalidQP=false;
			this.leadingNewline=true;
			this.tempFilePath="";
			this.parts = new YtB();
			this.inputStream=null;
			this.outputStream=null;
			this.requireVersionHeader=false;
			this.autoJapaneseCharset=false;
			this.allowMissingBoundary = false;
			this.sanitizeFilename = false;
			this.message=this.hs();
		}

		public void Q(bool value) {
			this.dontFoldHeaders=value;
		}
		public bool O() {
			return this.dontFoldHeaders;
		}

		public bool Q() {
			return this.autoJapaneseCharset;
		}
		public void M(bool value) {
			this.autoJapaneseCharset=value;
		}

		public bool b() {
			return this.allowMissingBoundary;
		}
		public void U(bool value) {
			this.allowMissingBoundary=value;
		}

		public bool T() {
			return this.sanitizeFilename;
		}
		public void O(bool value) {
			this.sanitizeFilename = value;
		}

		/// <summary>
		/// Each named setting returns its current value as a string in the first branch and
		/// otherwise assigns from the setting object; after an assignment the method returns an
		/// empty string, and unknown names go to the base class.
		/// </summary>
		protected internal override string Fh(XOi setting) {
			if (setting.d("TempFilePath")) {
				if (setting.U()) {
					return this.a();
				}
				this.c(setting.f());
			} else if (setting.d("MaxParts")) {
				if (setting.U()) {
					return this.c().ToString() ?? "";
				}
				this.f(setting.n());
			} else if (setting.d("IncludeHeaders")) {
				if (setting.U()) {
					return this.includeHeaders.ToString() ?? "";
				}
				this.includeHeaders=setting.e();
			} else if (setting.d("RequireVersionHeader")) {
				if (setting.U()) {
					return this.requireVersionHeader.ToString() ?? "";
				}
				this.requireVersionHeader=setting.e();
			} else if (setting.d("DontFoldHeaders")) {
				if (setting.U()) {
					return this.O().ToString() ?? "";
				}
				this.Q(setting.e());
			} else if (setting.d("FoldHeaders")) {
				if (setting.U()) {
					return (!this.O()).ToString() ?? "";
				}
				this.Q(!setting.e());
			} else if (setting.d("DontQuoteBoundary")) {
				if (setting.U()) {
					return this.hh().ToString() ?? "";
				}
				this.n(setting.e());
			} else if (setting.d("AllowBlankLineBeforeHeaders")) {
				if (setting.U()) {
					return this.hd().ToString() ?? "";
				}
				this.T(setting.e());
			} else if (setting.d("IgnoreInvalidQPEncoding")) {
				if (setting.U()) {
					return this.ignoreInvalidQP.ToString() ?? "";
				}
				this.ignoreInvalidQP=setting.e();
			} else if (setting.d("AutoJapaneseCharset")) {
				if (setting.U()) {
					return this.Q().ToString() ?? "";
				}
				this.M(setting.e());
			} else if (setting.d("AllowMissingBoundary")) {
				if (setting.U()) {
					return this.b().ToString() ?? "";
				}
				this.U(setting.e());
			} else if (setting.d("SanitizeFilename")) {
				if (setting.U()) {
					return this.T().ToString() ?? "";
				}
				this.O(setting.e());
			} else if (setting.d("AlternateCharsetNames")) {
				if (setting.U()) {
					return this.alternateCharsetNames;
				}
				this.alternateCharsetNames=setting.c();
			} else {
				// BodyOffset, PartsOffset and PartsLength only have a read branch; a write with
				// these names falls through to the base class.
				if (setting.d("BodyOffset") && setting.U()) {
					if (this.message==null) {
						return "";
					}
					return this.message.pxm.ToString() ?? "";
				}
				if (setting.d("PartsOffset") && setting.U()) {
					XzK part=this.W(setting.Q());
					if (part==null) {
						return "";
					}
					return part.B.ToString() ?? "";
				}
				if (setting.d("PartsLength") && setting.U()) {
					XzK part=this.W(setting.Q());
					if (part==null) {
						return "";
					}
					return part.pxo.ToString() ?? "";
				}
				return base.Fh(setting);
			}
			return "";
		}

		public void f(int count) {
			this.maxParts=count;
			// Lowering the limit below the number of parts already held passes the new limit to
			// parts.c; a value of -1 never triggers this.
			if (this.parts.Count>count && count != -1) {
				this.parts.c(count);
			}
		}
		public int c() {
			return this.maxParts;
		}

		public void n() {
			this.parts.Clear();
			// A fresh message replaces the old one, dropping its headers, boundary and data; Run
			// puts message.u back straight afterwards for this reason.
			this.message=this.hs();
		}

		public void W() {
			this.MQ(3);
		}

		public void l() {
			this.MQ(4);
		}

		public void j() {
			this.MQ(5);
		}

		public void c(string path) {
			this.tempFilePath=XOV.W(path);
		}
		public string a() {
			return this.tempFilePath;
		}

		public string p() {
			return this.message.T();
		}
		public void e(string boundary) {
			this.message.W(boundary);
		}

		public byte[] z() {
			// After a parse from a file or bytes, the top message's body is decoded into memory
			// first; any XOr from decoding yields an empty array instead of an exception.
			if ((this.lastAction == 2) || (this.lastAction == 1)) {
				try {
					this.b(this.message, false);
					return this.message.u;
				} catch (XOr) {
					return XOh.v;
				}
			}
			return this.message.u;
		}

		public string hK() {
			return this.message.RT();
		}

		public bool hh() {
			return this.dontQuoteBoundary;
		}
		public void n(bool value) {
			this.dontQuoteBoundary=value;
		}

		public bool hd() {
			return this.allowBlankLine;
		}
		public void T(bool value) {
			this.allowBlankLine=value;
		}

		public YtB hR() {
			return this.parts;
		}

		public XzK W(int index) {
			// Valid indexes run from 0 to Count-1; anything else, including any index on an empty
			// list, throws XOr 202.
			if (index<0 || index>= this.parts.Count) {
				throw new XOr(202, "MIMEPart index was outside the bounds of the array.");
			}
			return (XzK) this.parts[index];
		}

		/// <summary>
		/// Decodes one part's body by reopening the input of the last parse and reading from
		/// part.pxm for part.pxn bytes. The result goes either to a temporary file under
		/// tempFilePath, whose name is then given to part.JW, or to memory stored in part.u. For
		/// lastAction 1 the file name is rebuilt from sourceData, using the charset from f.T() when
		/// one is set.
		/// </summary>
		public void b(XzK part, bool toFile) {
			YtF source=null;
			int savedPosition=0;
			try {
				bool ownsStream=true;
				Ytg tempFile=null;
				switch (this.lastAction) {
					case 1:
						try {
							string fileName;
							if (((XOh) this).f.T().Length>0) {
								fileName=XOV.ow(this.sourceData, ((XOh) this).f.T());
							} else {
								fileName=XOV.JQ(this.sourceData);
							}
							source=new Yth(new YgE(fileName));
						} catch (System.IO.IOException) {
							throw new XOr(303, "Could not open file \""+XOV.JQ(this.message.u)+"\".");
						}
						break;
					case 2:
						source=new Ytz(this.sourceData);
						break;
					// The caller's stream is used in place, so it is marked as not owned and is
					// not closed in the finally block; its tw() value is kept for the adjustment
					// made there.
					case 6:
						source=this.inputStream;
						try {
							savedPosition=this.inputStream.tw();
						} catch (System.IO.IOException) {
						}
						ownsStream=false;
						break;
				}
				this.codec.g=new Xzs(source, part.pxm, part.pxn, ownsStream);
				if (toFile) {
					try {
						tempFile=Ytg.r(this.tempFilePath);
						this.codec.orp=new Yti(new YgX(tempFile));
					} catch (System.IO.IOException) {
						throw new XOr(306, "Could not create temporary file.");
					}
				} else {
					this.codec.orp=new Ytq();
				}
				try {
					// Cases 1, 2 and 5 use the codec's decoders, and case 1 passes the
					// IgnoreInvalidQPEncoding setting. Any other value copies the bytes unchanged
					// in 64 KiB chunks until tL returns zero or less.
					switch (part.RR()) {
						case 1:
							this.codec.XV(this.ignoreInvalidQP);
							break;
						case 2:
							this.codec.iQ();
							break;
						case 5:
							this.codec.z();
							this.codec.@is();
							break;
						default:
							int read;
							byte[] buffer=new byte[65536];
							while ((read=this.codec.g.tL(buffer))>0) {
								this.codec.orp.sA(buffer, 0, read);
							}
							break;
					}
				} catch (System.IO.IOException) {
					throw new XOr(304, "Could not write to file.");
				}
				if (toFile) {
					part.JW(tempFile.b());
				} else {
					part.u=((Ytq) this.codec.orp).G();
				}
			} finally {
				// Cleanup runs whether decoding succeeds or fails; close errors are swallowed so
				// they do not hide the original exception, and codec.g and codec.orp are cleared
				// for the next call.
				if (this.codec.g!=null && this.lastAction!=6) {
					try {
						this.codec.g.tJ();
					} catch (System.IO.IOException) {
					}
				}
				if (this.codec.orp!=null) {
					try {
						this.codec.orp.tJ();
					} catch (System.IO.IOException) {
					}
				}
				if (this.lastAction==6 && this.inputStream!=null) {
					try {
						this.inputStream.tm(this.inputStream.tw()-savedPosition);
					} catch (System.IO.IOException) {
					}
				}
				this.codec.g=null;
				this.codec.orp=null;
			}
		}

		public int b(int index) {
			return this.W(index).Rg();
		}

		/// <summary>
		/// Core parser. The source is wrapped in XzO so reading reports 0 to 100 percent. For each
		/// part it records the header start (B), the body start (pxm), the body length (pxn) and
		/// the whole-part length (pxo), all taken from reader.l() positions.
		/// </summary>
		internal void W(YtF source, long length) {
			XzO counter=new XzO(source, length, 0, 100, this, this.omw);
			XzC reader=new XzC(counter, XOh.R);
			// When Run supplied no header text, the header bytes are taken from reader.n()
			// followed by XOh.D.
			if (this.headerData.Length==0) {
				XOq buffer=new XOq();
				buffer.Q(reader.n());
				buffer.X(XOh.D);
				this.headerData=buffer.Q();
			}
			this.ParseHeaders(this.message);
			// Comments in parentheses are stripped before the comparison, so "1.0 (generated)"
			// passes as "1.0". A missing MIME-Version header leaves version empty and throws 281,
			// just like any other value.
			if (this.requireVersionHeader) {
				YtB headers=this.message.Rd();
				string version="";
				for (int i=0; i<headers.Count; i++) {
					XCC header=(XCC) headers[i];
					if (header.b("MIME-Version")) {
						version=header.Y();
						version=XOm.b(version, "(\\([^\\)]*\\))", "").Trim();
						break;
					}
				}
				if (!version.Equals("1.0")) {
					throw new XOr(281, "Unknown MIME Version.");
				}
			}
			this.message.pxm=reader.l();
			this.message.B=reader.l();
			// With no boundary the message is a single part covering everything after the headers;
			// for example, length 500 and pxm 120 give pxn 380.
			if (this.p().Length==0) {
				this.message.pxn=length-this.message.pxm;
				this.message.pxo=length-this.message.B;
				this.parts.Add(this.message);
			} else {
				reader.Q(true);
				reader.M(XOV.JR("--"+this.p()));
				reader.O(((XOh) this).f);
				// The preamble length excludes the first delimiter, "--" plus the boundary. For
				// boundary "abc", pxm 100 and reader.l() at 160, pxn is 160 - 100 - 5 = 55.
				this.message.pxn=reader.l()-this.message.pxm-(this.p().Length+2);
				string delimiter="--"+this.p();
				// The delimiter length plus 2 is subtracted from each part's lengths; for boundary
				// "abc" that is 5 + 2 = 7.
				int delimiterLength=delimiter.Length+2;
				while (this.maxParts==-1 || this.parts.Count<this.maxParts) {
					reader.Q(false);
					reader.M(XOh.R);
					long partStart=reader.l();
					byte[] line=reader.n();
					// With AllowBlankLineBeforeHeaders, one blank line is skipped. The next line
					// is prefixed with XOh.D, unless it starts with "--" or XOh.D, so the header
					// check below treats it as the first header line.
					if (line.Length==0 && this.hd()) {
						line=reader.n();
						if (line.Length != 0 && !XOq.S(line, XOV.JR("--")) && !XOq.S(line, XOh.D)) {
							XOq prefixed=new XOq(XOh.D);
							prefixed.X(line);
							line=prefixed.Q();
						}
					}
					// A line starting with "--" follows the closing delimiter, so parsing stops.
					if (XOq.S(line, XOV.JR("--"))) {
						break;
					}
					XzK part=this.hg();
					// The two leading bytes are dropped and partStart is moved by 2 to match; the
					// remaining text plus XOh.D becomes this part's header data. Other lines give
					// the part empty header data.
					if (XOq.S(line, XOh.D)) {
						XOq rest=new XOq();
						rest.U(line, 2, line.Length-2);
						rest.X(XOh.D);
						partStart=partStart+2;
						this.headerData=rest.Q();
					} else {
						this.headerData=XOh.v;
					}
					this.ParseHeaders(part);
					part.B=partStart;
					part.pxm=reader.l();
					reader.Q(true);
					reader.M(XOV.Ji(delimiter));

					// When no further delimiter is found, AllowMissingBoundary keeps everything up
					// to the reader's position as the final part; without it the parse fails with
					// 282.
					if (!reader.T()) {
						if (this.b()) {
							part.pxn=reader.l()-part.pxm;
							part.pxo=reader.l()-part.B;
							this.MA(part);
							break;
						}
						throw new XOr(282, "No MIME-boundary found.");
					}
					part.pxn=reader.l()-part.pxm-delimiterLength;
					part.pxo=reader.l()-part.B-delimiterLength;
					this.MA(part);
				}
			}
			// The negated reader.j() is passed to source.tm, and an IOException there is rethrown
			// wrapped in XOr.
			try {
				source.tm(-reader.j());
			} catch (System.IO.IOException ex) {
				throw new XOr(ex);
			}
		}

		protected internal XzK hs() {
			return new XzK(false, this);
		}

		protected internal XzK hg() {
			return new XzK(false, this);
		}

		/// <summary>
		/// For the top message a missing boundary is generated from boundaryPrefix and Xzl.random,
		/// the content type defaults to multipart/mixed, and MIME-Version 1.0 is inserted at the
		/// front when absent. Every header line ends in "\r\n", and values are folded at width 70
		/// unless DontFoldHeaders is set.
		/// </summary>
		private string BuildHeaders(XzK part) {
			if (part==this.message) {
				if (this.p().Length==0) {
					this.e(this.boundaryPrefix+XOV.Jx(XOV.sy(1,XOV.JM(Xzl.random.Next()))));
				}
			}
			if (part==this.message && part.S().Equals("")) {
				part.i("multipart/mixed");
			}
			Ytm text=new Ytm();
			YtB headers=part.Rd();
			if (part==this.message) {
				YtB topHeaders=part.Rd();
				if (!XCz.W(topHeaders, "MIME-Version")) {
					topHeaders.M(new XCC("MIME-Version", "1.0"), 0);
				}
			}
			for (int i=0; i<headers.Count; i++) {
				XCC header = (XCC) headers[i];
				string name=header.X()+": ";
				if (!this.dontFoldHeaders) {
					text.NA(((XOh) this).f.d(name, header.Y(), 70));
				} else {
					text.NA(((XOh) this).f.d(name, header.Y(), int.MaxValue));
				}
				text.NA("\r\n");
			}
			return text.i();
		}

		private void ParseHeaders(XzK part) {
			string text=((XOh) this).f.f(this.headerData);
			YtB headers=new YtB();
			XCz.b(headers, text);
			for (int i=0; i<headers.Count; i++) {
				XCC header=(XCC) headers[i];
				header.W(((XOh) this).f.T(header.Y()));
			}
			// The owner is told about each header with an index: -1 for the top message, otherwise
			// parts.Count-1 taken at this point.
			int index=this.parts.Count-1;
			if (part==this.message) {
				index= -1;
			}
			for (int i=0; i<headers.Count; i++) {
				XCC header=(XCC) headers[i];
				this.T(index, header.X(), XOV.JR(header.Y()));
			}
			part.U(headers, true, part == this.message);
			string charset=part.FD();
			// AlternateCharsetNames holds entries like "foo:bar" separated by ";". When the part's
			// charset matches an entry prefix case-insensitively, that entry and the offset just
			// past the colon (4 for "foo") go to XOV.oA, and the result is passed to part.Js.
			if (this.alternateCharsetNames.Length > 0 && charset.Length > 0 && this.alternateCharsetNames.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(charset.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ":"))
			{
				string[] names = XOV.l(this.alternateCharsetNames, ";", true);
				for(int i=0; i < names.Length; i++)
                {
                    if (names[i].ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(charset.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ":", System.StringComparison.Ordinal))
                    {
						part.Js(XOV.oA(names[i], charset.Length+1));
					}
                }
			}
		}

		private void WritePart(YtF target, int index) {
			this.EncodePart(target, this.W(index));
		}

		/// <summary>
		/// The body comes from the part's stream (Ri) if set, else from the file named by RP, else
		/// from the bytes in part.u. Only the source is closed here; the target belongs to Run.
		/// </summary>
		private void EncodePart(YtF target, XzK part) {
			try {
				YtF source;
				if (part.Ri() != null) {
					source=part.Ri();
				} else if (!XOV.JZ(part.RP())) {
					try {
						source=new Yth(new YgE(part.RP()));
					} catch (System.IO.IOException) {
						throw new XOr(4, "Could not open file \""+part.RP()+"\" for read.");
					}
				} else {
					source=new Ytz(part.u);
				}
				int size=part.Rg();
				// Each part's share of the 0–100 range is its size times 100 over totalSize,
				// computed in long to avoid overflow. With sizes 300 and 700, totalSize is 1001,
				// so the shares are 29 and 69.
				int share=(int) (size*100L/this.totalSize);
				this.codec.g=new XzO(source, size, this.progress, this.progress+share, this, this.omw);
				this.codec.orp=target;
				this.progress=this.progress+share;
				try {
					switch (part.RR()) {
						case 1:
							this.codec.iJ();
							break;
						case 2:
							this.codec.iW();
							break;
						default:
							int read;
							byte[] buffer=new byte[20000];
							while ((read=this.codec.g.tL(buffer))>0) {
								this.codec.orp.sA(buffer, 0, read);
							}
							break;
					}
				} catch (System.IO.IOException) {
					throw new XOr(304, "Could not write to file.");
				}
			} finally {
				if (this.codec.g!=null) {
					try {
						this.codec.g.tJ();
					} catch (System.IO.IOException) {
					}
				}
				this.codec.g=null;
				this.codec.orp=null;
			}
		}

		/// <summary>
		/// Any exception from the target is rethrown as XOr 304, so callers see one error type for
		/// write failures.
		/// </summary>
		private static void Write(YtF target, byte[] data) {
			Xzl.Write(target, data, 0, data.Length);
		}

		private static void Write(YtF target, byte[] data, int offset, int count) {
			try {
				target.sA(data, offset, count);
			} catch (System.Exception ex) {
				throw new XOr(ex, 304, "Could not write to file.");
			}
		}

		/// <summary>
		/// The output layout is: optional top headers, XOh.D when leadingNewline is set, then
		/// "--boundary". Each part adds XOh.D, its headers, XOh.D, its body, XOh.D and
		/// "--boundary", and a final "--\r\n" closes the last delimiter. BuildHeaders runs even
		/// when the headers are not written, because it sets the boundary that p() returns.
		/// </summary>
		private void Encode(YtF target) {
			string headers=this.BuildHeaders(this.message);
			if (this.includeHeaders) {
				Xzl.Write(target, XOV.Ji(headers));
			}
			// With no parts only the headers (when enabled) are written.
			if (this.parts.Count>0) {
				if (this.leadingNewline) {
					Xzl.Write(target, XOh.D);
				}
				byte[] boundary=XOV.Ji("--"+this.p());
				Xzl.Write(target, boundary);
				this.progress=0;
				this.totalSize=1;
				for (int i=0; i<this.parts.Count; i++) {
					this.totalSize=this.totalSize+this.b(i);
				}
				for (int i=0; i<this.parts.Count; i++) {
					XzK part=this.W(i);
					Xzl.Write(target, XOh.D);
					Xzl.Write(target, XOV.Ji(this.BuildHeaders(part)));
					Xzl.Write(target, XOh.D);
					this.WritePart(target, i);
					Xzl.Write(target, XOh.D);
					Xzl.Write(target, boundary);
				}
				Xzl.Write(target, XOV.Ji("--\r\n"));
			}
		}

		public void MQ(int action) {
			this.Run(action);
		}

		/// <summary>
		/// Only the busy check and claim take the lock; the action itself runs outside it. The
		/// finally block closes the streams opened here, records lastAction and clears busyAction,
		/// even when the action throws.
		/// </summary>
		private void Run(int action) {
			lock (this.omw) {
				if (this.busyAction!=0) {
					throw new XOr(284, "Busy performing current action.");
				}
				this.busyAction=action;
			}
			YtF input=null;
			YtF output=null;
			try {
				switch (action) {
					case 1:
						// For parse actions, message.u holds the input: a file name for code 1, or
						// the raw bytes for code 2. The caller's header text from hK() becomes
						// headerData before n() replaces the message.
						this.sourceData=this.message.u;
						string fileName;
						if (((XOh) this).f.T().Length>0) {
							this.headerData=XOV.oB(this.hK(), ((XOh) this).f.T());
							fileName=XOV.ow(this.sourceData, ((XOh) this).f.T());
						} else {
							this.headerData=XOV.JR(this.hK());
							fileName=XOV.JQ(this.sourceData);
						}
						input=new Yth(new YgE(fileName));
						this.n();
						this.message.u=this.sourceData;
						this.W(input, new Ytg(fileName).U());
						break;
					case 2:
						this.sourceData=this.message.u;
						if (((XOh) this).f.T().Length>0) {
							this.headerData=XOV.oB(this.hK(), ((XOh) this).f.T());
						} else {
							this.headerData=XOV.JR(this.hK());
						}
						input=new Ytz(this.message.u);
						this.n();
						this.message.u=this.sourceData;
						this.W(input, this.sourceData.Length);
						break;
					case 6:
						this.sourceData=this.message.u;
						if (((XOh) this).f.T().Length>0) {
							this.headerData=XOV.oB(this.hK(), ((XOh) this).f.T());
						} else {
							this.headerData=XOV.JR(this.hK());
						}
						input=this.inputStream;
						this.n();
						this.message.u=this.sourceData;
						this.W(input, input.tw());
						break;
					case 3:
						// The output file name is taken from message.u.
						output=new Yti(new YgX(XOV.JQ(this.message.u)));
						this.Encode(output);
						break;
					case 4:
						output=new Ytq();
						this.Encode(output);
						this.message.u=((Ytq) output).G();
						break;
					case 7:
						output=this.outputStream;
						this.Encode(output);
						break;
					case 5:
						this.n();
						break;
				}
			} catch (System.IO.IOException) {
				throw new XOr(303, "Could not open file.");
			} finally {
				// The caller's input stream (code 6) is left open; output streams are closed in
				// every case, including the caller's outputStream for code 7.
				if (input!=null && action!=6) {
					try {
						input.tJ();
					} catch (System.IO.IOException) {
					}
				}
				if (output!=null) {
					try {
						output.tJ();
					} catch (System.IO.IOException) {
					}
				}
				input=null;
				output=null;
				this.lastAction=action;
				this.busyAction=0;
			}
		}

		public void T(int index, string name, byte[] value) {
			if (this.owner != null) {
				this.owner.v(index, name, value);
			}
		}

		public void MU(int percent) {
			if (this.owner != null) {
				this.owner.f(percent);
			}
		}

		public void MA(XzK part) {
			this.parts.Add(part);
		}

		private static System.Random random=new System.Random();
	}

	/// <summary>
	/// Pass-through stream that counts the bytes read and reports progress to the owning Xzl,
	/// scaled into the range from startPercent to endPercent.
	/// </summary>
	internal sealed class XzO : YtF {
		private YtF inner;
		private long length;
		private int startPercent;
		private int endPercent;
		private long step;
		private object syncRoot;
		private Xzl owner;
		private long position=0;
		private long lastReported=0;

		internal XzO(YtF stream, long length, int startPercent, int endPercent, Xzl owner, object syncRoot) {
			this.inner=stream;
			this.length=length;
			this.startPercent=startPercent;
			this.endPercent=endPercent;
			this.owner=owner;
			this.syncRoot=syncRoot;
			// step is the number of bytes per percent point, and an empty range falls back to
			// 1000000. For example, length 5000 over 0–100 gives step 50.
			this.step=(endPercent>startPercent)?this.length/(endPercent-startPercent):1000000;
		}

		private void Advance(int count) {
			this.position=this.position+count;
			// A report is made only after more than step bytes since the last one. The percentage
			// is startPercent plus position times the range over length; for example, 29 + 350 ×
			// 69 / 700 = 63. A zero length never reports.
			if (this.position-this.lastReported>this.step) {
				lock (this.syncRoot) {
					if (this.length!=0) this.owner.MU(this.startPercent+(int) (this.position*(this.endPercent-this.startPercent)/this.length));
					this.lastReported=this.position;
				}
			}
		}
		public override int tC() {
			int value=this.inner.tC();
			this.Advance(1);
			return value;
		}
		public override int tL(byte[] buffer) {
			int read=this.inner.tL(buffer);
			this.Advance(read);
			return read;
		}
		public override int sN(byte[] buffer, int offset, int count) {
			int read=this.inner.sN(buffer, offset, count);
			this.Advance(read);
			return read;
		}
		/// <summary>
		/// Skips move the counter without triggering a report.
		/// </summary>
		public override long tm(long count) {
			long skipped=this.inner.tm(count);
			this.position=this.position+count;
			return skipped;
		}
		public override void tJ() {
			this.inner.tJ();
		}
	}
}
