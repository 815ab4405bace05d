using System;

namespace BlobStorage
{
		/// <summary>
		/// Encodes and decodes MIME header values (RFC 2047 encoded-words) with charset handling.
		/// </summary>
		internal sealed class MimeHeaderCodec : ByteSlicer
    {
        private const int MAX_CODEPAGE = 2;
        private static ObjectList2 defaultCharsets = new ObjectList2();

        static MimeHeaderCodec()
        {
            defaultCharsets.Add("");
            defaultCharsets.Add("US-ASCII");
        }

        
        private int mode = 0;
        private string decodeCharset = null;
        private string encodeCharset = null;

        private ObjectList2 charsets = new ObjectList2();

		/// <summary>
		/// Default constructor derives the mode from the current locale.
		/// </summary>
		public MimeHeaderCodec() : this(true)
		{
		}

		/// <summary>
		/// Constructor allowing character encoding to be specified.
		/// </summary>
		/// <param name="setFromLocale">Set the code page from the current locale.</param>
		public MimeHeaderCodec(bool setFromLocale)
		{
			if (setFromLocale)
			{
				if(ByteSlicer.DefaultEncoding().CodePage == 932) //Japanese
					SetMode(1);
				else
					SetMode(0);
			}
		}

		/// <summary>
		/// Set the mode.
		/// </summary>
		/// <param name="codePage">The mode.</param>
		internal void SetMode(int codePage)
		{
			this.mode = (codePage >= 0 && codePage < MAX_CODEPAGE) ? codePage : 0;

            charsets = new ObjectList2();

			switch(mode)
			{
				case 0:
                    encodeCharset = decodeCharset = null;
					charsets.Add("");
					charsets.Add("US-ASCII");
					break;
				case 1:
					encodeCharset = "ISO-2022-JP";
					decodeCharset = "";
					charsets.Add("");
					charsets.Add("US-ASCII");
					charsets.Add("ISO-2022-JP");
					break;
			}
		}

        internal int GetMode()
        {
            return mode;
        }

        internal string GetCombinedCharset() 
		{
			string ret = (decodeCharset == null) ? "" : decodeCharset;
            if ((encodeCharset != null) && (encodeCharset.Length > 0) && !(ret.Equals(encodeCharset)))
            {
                if (ret.Length > 0)
                    ret += "/";

                ret += encodeCharset;
            }
            return ret;
		}

        internal void SetCharsetSpec(string charset)
        {
            if (charset == null)
            {
                charset = "";
            }

            int p = charset.IndexOf("/", StringComparison.Ordinal);
            if (p == -1)
            {
                this.decodeCharset = charset;
                this.encodeCharset = charset;
            }
            else
            {
                this.decodeCharset = charset.Substring(0, p);
                this.encodeCharset = charset.Substring(p + 1);
            }
        }
        
        internal string GetDecodeCharset()
		{
			return (decodeCharset == null) ? "" : decodeCharset;
		}

        internal void SetDecodeCharset(string charset)
        {
            this.decodeCharset = charset;
        }

        internal void SetEncodeCharset(string charset)
        {
            encodeCharset = (charset == null) ? "" : charset;
        }

        internal string GetEncodeCharset()
		{
			return (encodeCharset == null) ? "" : encodeCharset;
        }

        private static string guessIfUnicode(char c) 
		{
			return ((c & 65408)!=0) ? "UTF-8" : "";
		}

        internal string EncodeHeader(string c, string d, int e)
        {
            return EncodeHeaderWords(c, d, e, (encodeCharset == null) ? "" : encodeCharset);
		}

        private static int textKnockback(ByteBuffer c, byte[] d, int e, int f)
        {
            c.AppendBytes(d);
            e += d.Length;

            if(e > f)
            {
                int Break = Math.Max(c.LastIndexOfInBuffer(EnvironmentInfo.SpaceByte), c.LastIndexOfInBuffer(EnvironmentInfo.TabByte));

                for(int i = Break-1; i > 0; i--)
                {
                    byte b = c.GetByteAt(i);

                    if(b == '\n' || b == '\r')
                        return e;

                    if(!(b == '\t' || b == ' '))
                        break;
                }

                byte[] over = c.CopyFrom(Break);
                c.RemoveFrom(Break).AppendBytes(EnvironmentInfo.CrLfBytes).AppendBytes(over);

                e = over.Length;
            }

            return e;
        }

        private static void doFolding(ByteBuffer c, string d, string e, string f, int g) 
		{
			int j = c.LastIndexOfInBuffer(EnvironmentInfo.CrLfBytes) + 2;
			if(j == 1)
				j = 0;

			int k = c.GetLength() - j;
	
			if(e.Equals("") || e.Equals("US-ASCII"))
			{
				CharBuilder l = new CharBuilder();
				for(int i = 0; i < d.Length; i++) 
				{
					char t = d[i];
					if(t == ' ' || t == '\t' || t == '\r' || t == '\n') 
                    {
						k = textKnockback(c, ByteSlicer.ToBytes(l.r()), k, g);
						l = new CharBuilder(t.ToString());
					}
					else
						l.hs(t);
				}
				textKnockback(c, ByteSlicer.ToBytes(l.r()), k, g);
			}
			else
			{
				ByteBuffer o = new ByteBuffer();

				/*
				* Leading spaces shall be encoded, as per
				* RFC 2047, section 5, and then folded.
				*/

				Base64Coder eb = new Base64Coder(null, new object());
				eb.SetMode(1);
				eb.SetFolding(false);

				int m = 0;
				
				if(f.Equals("")) {
					// No pre-encoding applied - Look for leading spaces
					
					char t = d[m];

					if(t == ' ' || t == '\t')
					{
						m++;
						
						k = textKnockback(c, new byte[]{(byte)t}, k, g);
					}
				}
				else {
					o.SetAllBytes(EnvironmentInfo.SpaceByte);
				}

				byte[] bla = ByteSlicer.ToBytes("=?" + e + "?B?");
				byte[] ble = ByteSlicer.ToBytes("?=");
				int meta = bla.Length + ble.Length;

				g = (g - 4 - meta) * 3 / 4;

				while(m < d.Length) 
				{
					try {
						int mm;
						int c2 = g - k;
					
						if(c2 < 16)
						{
							int N = Math.Max(c.LastIndexOfInBuffer(EnvironmentInfo.SpaceByte), c.LastIndexOfInBuffer(EnvironmentInfo.TabByte));
							c2 = g - (c.GetLength() - N);
						}

						if(c2 < 16)
							c2 = g - 1;

						mm = m + c2 * 3 / 4 / 2;

						if(mm > d.Length)
							mm = d.Length;
						else
							mm -= 2;

						eb.SetInput(ByteSlicer.GetCharsetBytes(ByteSlicer.Slice(d, m, mm), e));
						eb.Run(2);
						
						byte[] bs = eb.GetOutput();

						o.AppendRange(bla, 0, bla.Length);
						o.AppendRange(bs, 0, bs.Length);
						o.AppendRange(ble, 0, ble.Length);

						if(mm < d.Length)
							o.AppendRange(EnvironmentInfo.CrLfBytes, 0, EnvironmentInfo.CrLfBytes.Length);

						k = textKnockback(c, o.ToArray(), k, g);

						m = mm;
						o.SetAllBytes(EnvironmentInfo.SpaceByte);
					}
					catch(Exception) { break; }
				}
			}
		}

        public static string EncodeHeaderWords(string c, string d, int e, string f) 
		{
			ByteBuffer g = new ByteBuffer();

			g.AppendText(c);

			string j = "";
			string k = "";
			string m = "";
			string q = "";
			string r = "";

            for (int i = 0; i < d.Length; i++)
			{
				char p = d[i];
				if(p == '\r' || p == '\n')
					p = ' ';

				if(p == ' ' || p == '\t')
				{
					j += k;
					k = p.ToString();
					m = "";
				}
				else if(p == '"')
				{
					if(!(k.ToString()).EndsWith("\\", StringComparison.Ordinal))
					{
						j += k;
						if(j.Length > 0)
							doFolding(g, j.ToString(), q, r, e);

						j = "";
						doFolding(g, "\"", "", q, e);
						r = q = m = k = "";
					}
					else
					{
						k += p.ToString();
					}
				}
				else
				{
					string n = guessIfUnicode(p);
					
					if(!n.Equals(m))
					{
						if(n.Equals(q))
						{
							m = n;
						}
						else if(!q.Equals(f) && f.Length>0)
						{
							if(j.Length > 0)
								doFolding(g, j.ToString(), q, r, e);

							j = "";
							r = q;
							m = q = f;
						}
						else if(!n.Equals("") && f.Length == 0)
						{
							if(j.Length > 0)
								doFolding(g, j.ToString(), q, r, e);

							j = "";
							r = q;
							m = q = n;
						}
					}
					k += p.ToString();
				}
			}

			j += k;
			doFolding(g, j.ToString(), q, r, e);

			return ByteSlicer.ToText(g.ToArray());
        }

        internal string DecodeHeader(string c) 
		{
			return DecodeHeaderWords(c);
		}

		/// <summary>
		/// Decodes a MIME textual header value. Encoded sections that cannot be decoded
		/// are skipped; the result is trimmed.
		/// </summary>
		/// <param name="h">The MIME encoded textual Header Value to decode.</param>
		/// <returns>The header value with all sections decoded.</returns>
        public static string DecodeHeaderWords(string h)
        {
            string s = "";
            int d = 0;
            int p = 0;
            int q = 0;

            Base64Coder t = new Base64Coder(null, new object());

            while (true)
            {
                p = h.IndexOf("=?", d, StringComparison.Ordinal);
                if (p == -1)
                {
                    break;
                }

                p += 2;
                q = h.IndexOf("?=", p, StringComparison.Ordinal);
                if (q == -1)
                {
                    break;
                }

                // Append any unencoded text preceding the next encoded section
                string prepreamble = (ByteSlicer.Slice(h, d, p - 2));
                s += s.Length > 0 ? prepreamble.Trim() : prepreamble;
                
                // Read out the charset tag and then jump past its delimiter
                int cse = h.IndexOf("?", p, StringComparison.Ordinal);
                if (cse == -1)
                {
                    break;
                }
                string charset = ByteSlicer.Slice(h, p, cse);
                cse++;

                // Read out the encoding method tag and then jump past its delimiter
                int m = h.IndexOf("?", cse, StringComparison.Ordinal);
                if (m == -1)
                {
                    break;
                }
                string t8 = ByteSlicer.Slice(h, cse, m);
                m++;

                // Read out the encoded string and then jump past its delimiter
                d = h.IndexOf("?=", m, StringComparison.Ordinal);
                if (d == -1)
                {
                    d = p - 2; // For purposes of reading the rest of the string
                    break;
                }
                string x = ByteSlicer.Slice(h, m, d);

                try
                {
                    int mode = ByteSlicer.EqualsIgnoreCase(t8, "b") ? 1 : 2;
                    if (mode == 2)
                    {
                        x = x.Replace('_', ' ');
                    }

                    t.SetInput(ByteSlicer.ToBytes(x));
                    t.SetMode(mode);
                    t.Run(1);

                    s += ByteSlicer.GetCharsetString(t.GetOutput(), charset);
                }
                catch (Exception)
                {
                    // Decoding error - the preceding text has already been appended.
                }

                // Jump to subsequent text following the ?= delimiter
                d += 2;

                // This next bit is intended to resolve incorrectly folded encoded strings,
                // where the subsequent text begins with a space.
                if (h.IndexOf(" ", d, StringComparison.Ordinal) == d)
                    d++;
            }

            // Append any unencoded text following the last encoded section
            s += ByteSlicer.SubstringFrom(h, d);

            string ret = "";
            int kBegin = 0;
            int kEnd = 0;
            int last = 0;

            //Now for locating and decoding any Japanese text contained within escape sequences
            while (true)
            {
                kEnd = s.IndexOf("\x1B$@", last, StringComparison.Ordinal);
                if (kEnd == -1)
                    kEnd = s.IndexOf("\x1B$B", last, StringComparison.Ordinal);

                if (kEnd == -1)
                {
                    break;
                }

                kBegin = s.IndexOf("\x1B(B", kEnd, StringComparison.Ordinal);
                if (kBegin == -1)
                    kBegin = s.IndexOf("\x1B(J", kEnd, StringComparison.Ordinal);

                if (kBegin == -1)
                    break;

                kBegin += 3;

                ret += ByteSlicer.Slice(s, last, kEnd);

                try
                {
                    ret += ByteSlicer.GetCharsetString(ByteSlicer.ToBytes(ByteSlicer.Slice(s, kEnd, kBegin)), "ISO-2022-JP");
                }
                catch (Exception)
                {
                }

                last = kBegin;
            }

            if (last >= 0 && last < s.Length)
            {
                ret += ByteSlicer.SubstringFrom(s, last);
            }

            return ret.Trim();
        }

        internal string DecodeBytes(byte[] b, int o, int l) 
		{
			return ((decodeCharset!=null) && (decodeCharset.Length > 0)) ?	ByteSlicer.GetCharsetString(b, o, l, decodeCharset) : 
													ByteSlicer.GetDefaultString(b, o, l);
		}

        internal string DecodeBytesToString(byte[] b) 
		{
			return ((decodeCharset!=null) && (decodeCharset.Length > 0)) ?	ByteSlicer.GetCharsetString(b, decodeCharset) :
													ByteSlicer.GetDefaultString(b);
		}

        internal byte[] EncodeString(string s) 
		{
            return ((encodeCharset != null) && (encodeCharset.Length > 0)) ?	ByteSlicer.GetCharsetBytes(s, encodeCharset) :
													ByteSlicer.GetDefaultBytes(s);
		}

        // transport (MIME: MimeMessage): the charset, header encoding and decoding under the names it calls
        internal string Q()
        {
            return GetDecodeCharset();
        }

        internal string x(string name, string value, int wrap)
        {
            return EncodeHeader(name, value, wrap);
        }

        internal string KX(byte[] b)
        {
            return DecodeBytesToString(b);
        }

        internal string Ku(string c)
        {
            return DecodeHeader(c);
        }

        // --- XmlWriterCore reads the charset and encodes text under these names ---
        internal string GetCharsetName() { return GetEncodeCharset(); }
        internal byte[] Encode(string s) { return EncodeString(s); }
	}

/// <summary>
/// Exception carrying a numeric error code.
/// </summary>
internal class MailProtocolException : System.Exception
{
	/// <summary>
	/// The code behind the error.
	/// </summary>
	private int errorCode = 0;
	/// <summary>
	/// Describes an exception as a message.
	/// </summary>
	/// <param name="ioException"></param>
	/// <returns></returns>
    public static string DescribeError(System.Exception ioException)
    {
        if (ioException is System.TypeInitializationException)
            return ioException.Message + "\r\n" + ioException.InnerException.Message;
        else
            return ioException.Message;
    }

    public static int ErrorCodeOf(System.Exception ioException)
    {
        return ResolveErrorCode(ioException);
    }

	private static int ResolveErrorCode(System.Exception c)
	{
		if(c is MailProtocolException) 
		{
			return ((MailProtocolException)c).GetErrorCode();
		}
		else if(c is System.Net.Sockets.SocketException) 
		{
			return ((System.Net.Sockets.SocketException)c).ErrorCode;
		} 
		else 
                return 700;
	}

	private static string ResolveMessage(System.Exception c)
	{
		if(c is MailProtocolException) 
		{
			return ((MailProtocolException)c).GetErrorText();
		}
		else 
			return "System error: " + DescribeError(c);
	}

    public MailProtocolException(System.Exception c, int d, string e)
        : base(e, c)
    {
        errorCode = d;
    }

	/// <summary>
	/// Constructs an exception with the specified message and error code.
	/// </summary>
	/// <param name="message">A string that describes the error.</param>
	/// <param name="nativeResult">The error code.</param>
	public MailProtocolException(int nativeResult, string message) : this(null, nativeResult, message)
	{
	}

	/// <summary>
	/// Constructs an exception for the specified error string with error code 0.
	/// </summary>
	/// <param name="message">A string specifying the error that occurred.</param>
	public MailProtocolException(string message) : this(0, message) 
	{
	}

	public MailProtocolException(System.Exception c, string d) : this(c, ResolveErrorCode(c), d)
	{
	}

	public MailProtocolException(System.Exception c) : this(c, ResolveMessage(c))
	{
	}

	/// <summary>The error code of this exception.</summary>
	/// <returns>The code behind this error.</returns>
	public virtual int GetErrorCode()
	{
        return this.errorCode;
	}

	/// <summary>The message.</summary>
	/// <returns>The message.</returns>
	public virtual string GetErrorText()
	{
		return this.Message;
	}
}

    /// <summary>
    /// Provides helper methods for threading, networking and collections.
    /// </summary>
    internal sealed class PlatformUtil
    {
        public static long GetTimestampMillis()
        {
            // There are 10,000 ticks in 1 msecond.
            return (System.DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
        }

        public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            System.Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }

        public static System.Threading.Thread GetCurrentThread()
        {
            return System.Threading.Thread.CurrentThread;
        }

        public static void PulseAllWaiters(object monitorObject)
        {
            System.Threading.Monitor.PulseAll(monitorObject);
        }

        public static void WaitOnMonitor(object monitorObject, int waitTime)
        {
            System.Threading.Monitor.Wait(monitorObject, waitTime);
        }

        public static string GetHostName()
        {
            return System.Net.Dns.GetHostName();
        }

        /// <summary>
        /// Return true if the IP address is IPv6 address.
        /// </summary>
        /// <param name="addr"></param>
        /// <returns></returns>
        public static bool IsIPv6Address(System.Net.IPAddress addr)
        {
            if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Resolves a host name to an address of the preferred IP version.
        /// </summary>
        public static System.Net.IPAddress ResolveHostAddress(string hostNameOrAddress, bool preferIPv6)
        {
            System.Net.IPAddress[] hostInfo = null;
            try
            {
                hostInfo = System.Net.Dns.GetHostAddresses(hostNameOrAddress);
            }
            catch (System.Exception e)
            {
                throw new MailProtocolException(e);
            }

            for (int i = 0; i < hostInfo.Length; i++)
            {
                if (preferIPv6 && IsIPv6Address(hostInfo[i]))
                {
                    return hostInfo[i];
                }

                if (!preferIPv6 && !IsIPv6Address(hostInfo[i]))
                {
                    return hostInfo[i];
                }
            }

            throw new MailProtocolException(0, "Could not detect an IPv" + (preferIPv6 ? "6" : "4") + " address for hostname \"" + hostNameOrAddress + "\".");
        }

        public static string ResolveHostAddressText(string hostNameOrAddress, bool preferIPv6)
        {
            return ResolveHostAddress(hostNameOrAddress, preferIPv6).ToString();
        }

        public static string[] GetHostAddressStrings(string hostNameOrAddress)
        {
            string[] ipAddresses = new string[] { "" };

            try
            {
                System.Net.IPAddress[] hostInfo = null;
                hostInfo = System.Net.Dns.GetHostAddresses(hostNameOrAddress);

                if (hostInfo.Length > 0)
                    ipAddresses = new string[hostInfo.Length];

                for (int i = 0; i < hostInfo.Length; i++)
                {
                    ipAddresses[i] = hostInfo[i].ToString();
                }
            }
            catch (System.Exception)
            {
                ipAddresses = new string[] { "" };
            }

            return ipAddresses;
        }

        public static object GetDictionaryValue(System.Collections.IDictionary hashtable, object key)
        {
            lock (hashtable.SyncRoot)
            {
                return hashtable[key];
            }
        }

        public static void SetDictionaryValue(System.Collections.IDictionary hashtable, object key, object value)
        {
            lock (hashtable.SyncRoot)
            {
                hashtable[key] = value;
            }
        }

        public static bool DictionaryContainsKey(System.Collections.IDictionary hashtable, object key)
        {
            lock (hashtable.SyncRoot)
            {
                return hashtable.Contains(key);
            }
        }

        public static System.Collections.IEnumerator GetDictionaryKeyEnumerator(System.Collections.IDictionary hashtable)
        {
            if (hashtable is System.Collections.Hashtable)
            {
                hashtable = (System.Collections.IDictionary)((System.Collections.Hashtable)hashtable).Clone();
            }

            return GetCollectionEnumerator(hashtable.Keys);
        }

        public static System.Collections.IEnumerator GetCollectionEnumerator(System.Collections.ICollection collection)
        {
            return collection.GetEnumerator();
        }

        public static int GetDictionaryCount(System.Collections.IDictionary hashtable)
        {
            return hashtable.Count;
        }

        public static int GetLocalPort(System.Net.Sockets.Socket sock)
        {
            if (sock == null)
            {
                return 0;
            }

            if (sock.LocalEndPoint == null)
            {
                return 0;
            }

            return ((System.Net.IPEndPoint)sock.LocalEndPoint).Port;
        }

        public static string GetLocalAddress(System.Net.Sockets.Socket sock)
        {
            if (sock == null)
            {
                return "";
            }

            if (sock.LocalEndPoint == null)
            {
                return "";
            }

            return ((System.Net.IPEndPoint)sock.LocalEndPoint).Address.ToString();
        }

        public static string GetRemoteAddress(System.Net.Sockets.Socket sock)
        {
            if (sock == null || sock.RemoteEndPoint == null)
            {
                return "";
            }

            return ((System.Net.IPEndPoint)sock.RemoteEndPoint).Address.ToString();
        }

        public static int GetRemotePort(System.Net.Sockets.Socket sock)
        {
            if (sock == null || sock.RemoteEndPoint == null)
            {
                return 0;
            }

            return ((System.Net.IPEndPoint)sock.RemoteEndPoint).Port;
        }

        /// <summary>
        /// Get reader with user defined encoding.
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="enc"></param>
        /// <returns></returns>
        public static System.IO.TextReader CreateStreamReader(IStreamAdapter inputStream, string enc)
        {
            try
            {
                return new System.IO.StreamReader(inputStream, System.Text.Encoding.GetEncoding(enc));
            }
            catch
            {
                return new System.IO.StreamReader(inputStream);
            }
        }
    }

	/// <summary>
	/// Provides a regular-expression function similar to java.util.regex.
	/// </summary>
    internal sealed class RegexMatcher
    {
        public RegexMatcher(string z) : this(z, 0)
        {
        }

        private System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.None;
        private string regexPattern = "";

		/// <summary>
		/// create a pattern
		/// </summary>
		/// <param name="pattern">regular expression pattern</param>
		/// <param name="flags">DOTALL = 1, MULTILINE = 2, CASE_INSENSITIVE = 4, none = 0</param>
        public RegexMatcher(string pattern, int flags)
        {
            options = System.Text.RegularExpressions.RegexOptions.None;
            if ((flags & 1) == 1)
            {
                options |= System.Text.RegularExpressions.RegexOptions.Singleline;
            }
            else if ((flags & 2) == 2)
            {
                options |= System.Text.RegularExpressions.RegexOptions.Multiline;
            }

            if ((flags & 4) == 4)
            {
                options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            }

            options |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;

            regexPattern = pattern;
        }

		/// <summary>
		/// create a matcher
		/// </summary>
		/// <param name="input">target string</param>
		/// <returns>matcher with a pattern and its target</returns>
        public RegexReplacer Matches(string input)
        {
            return new RegexReplacer(input, System.Text.RegularExpressions.Regex.Matches(input, regexPattern, options));
        }

		/// <summary>
		/// replace all matching parts of a target string with a substitute
		/// </summary>
		/// <param name="input">target string</param>
		/// <param name="regex">pattern</param>
		/// <param name="replacement">substitute</param>
		/// <returns>replaced string</returns>
		public static string ReplaceAllMatches(string input, string regex, string replacement)
		{
            RegexMatcher pattern = new RegexMatcher(regex, 0);
            RegexReplacer matcher = pattern.Matches(input);

			if(matcher.HasMatches() == false)
			{
				return input;
			}

			return matcher.Replace(replacement);
		}
    }

	internal sealed class RegexReplacer
	{
        private System.Text.RegularExpressions.MatchCollection matches = null;
		private int matchIndex = 0;
        private System.Text.RegularExpressions.Match currentMatch = null;
		private int matchStart = 0;
		private int matchEnd = 0;
		private int previousEnd = 0;
		private bool hasMatches = false;
        private string input = "";

		/// <summary>
		/// create a matcher from regular expression match results
		/// </summary>
		/// <param name="input">target string</param>
		/// <param name="mc">regular expression match results</param>
        public RegexReplacer(string input, System.Text.RegularExpressions.MatchCollection mc)
		{
			this.input = input;
			matches = mc;
			Reset();
		}

		/// <summary>
		/// examine whether matching part is found
		/// </summary>
		/// <returns>true or false</returns>
		public bool HasMatches()
		{
			return hasMatches;
		}

		/// <summary>
		/// if next matching part is found, get it ready to extract a group or substitute
		/// </summary>
		/// <returns>true or false</returns>
		public bool MoveNext()
		{
			bool ret = false;

			if(matches != null)
			{
				ret = (matchIndex < matches.Count);
				if(ret)
				{
					currentMatch = matches[matchIndex++];
					this.previousEnd = matchEnd;
					matchStart = currentMatch.Index;
					matchEnd = matchStart + currentMatch.Length;
				}
				else
				{
					currentMatch = null;
				}
			}

			return ret;
		}

		/// <summary>
		/// extract a group from the target string which matched a pattern
		/// </summary>
		/// <param name="n">number of a group</param>
		/// <returns>a part of target string</returns>
        public string GetGroupValue(int n)
        {
            return currentMatch.Groups[n].Value;
        }
        
        public void Reset()
        {
            matchIndex = 0;
            currentMatch = null;

            matchStart = 0;
            matchEnd = 0;

            previousEnd = 0;

            hasMatches = MoveNext();
        }
		
		/// <summary>
		/// get a part of target string preceding a mached part
		/// </summary>
		/// <returns>head part</returns>
		public string GetPrecedingText()
		{
			return ByteSlicer.Slice(input, this.previousEnd, matchStart);
		}

		/// <summary>
		/// append the substitute for the matched part
		/// </summary>
		/// <param name="sb">field to substitute</param>
		/// <param name="replacement">substitute</param>
		public void AppendReplacement(CharBuilder sb, string replacement)
		{
			sb.hs(currentMatch.Result(replacement));
		}
		
		/// <summary>
		/// get a part of target string following matched part
		/// </summary>
		/// <returns>tail part</returns>
		public string GetRemainingText()
        {
            return ByteSlicer.SubstringFrom(input, matchEnd);
        }
        
		/// <summary>
		/// refresh output by appending a preceding head part, substitute replacement for the matched part and following tail part
		/// </summary>
		/// <param name="sb">output string</param>
		/// <param name="replacement">substitute</param>
        public void AppendAllReplacements(CharBuilder sb, string replacement)
		{
			Reset();
			do
			{
				sb.hs(this.GetPrecedingText());
				AppendReplacement(sb, replacement);
			} while(MoveNext());
			sb.hs(GetRemainingText());
			Reset();
		}

		/// <summary>
		/// refresh output by appending a preceding head part, substitute replacement for the matched part and following tail part
		/// </summary>
		/// <param name="replacement">substitute</param>
		public string Replace(string replacement)
		{
			CharBuilder sb = new CharBuilder();
			this.AppendAllReplacements(sb, replacement);
			return sb.r();
		}
	}

internal sealed class ByteBuffer
{
    /* An internal data buffer */
    private byte[] t;

    /* The number of chars stored in the buffer */
    private int ppf;

    /* The initial buffer size */
    private int O;

    /// <summary>
    /// Constructs a new Buffer, with a default capacity of 256.
    /// </summary>
    internal ByteBuffer() : this(256)
    {
    }

    ///<summary>
    ///Constructs a new Buffer with the specified data.
    ///</summary>
    ///<param name='b'>Array of characters to initialize with.</param>
    internal ByteBuffer(byte[] b) : this(b, 0, b.Length)
    {
    }

    ///<summary>
    ///Constructs a new Buffer with the specified data.
    ///</summary>
    ///<param name='b'>Array of characters to initialize with.</param>
    ///<param name='offset'>Offset of the data.</param>
    ///<param name='length'>Valid length of the buffer.</param>
    internal ByteBuffer(byte[] b, int offset, int length) : this(256)
    {
        SetBytes(b, offset, length);
    }

    private string encodingName = ByteSlicer.DefaultEncoding().WebName;

    private bool collectAfterGrow = false;

	/// <summary>
	/// Constructs a new Buffer of the given size.
	/// </summary>
	/// <param name="n">The new initial buffer size.</param>
    internal ByteBuffer(int n)
    {
        t = new byte[n];
        O = n;
    }

    ///<summary>
    ///Sets the source string encoding, e.g. "UTF-8","US-ASCII","windows-1252" etc.
    ///</summary>
    ///<param name='charset'>Charset string.</param>
    public ByteBuffer SetEncodingName(string charset)
    {
        encodingName = charset;

        return this;
    }

    /// <summary>
    /// Clears the buffer contents.
    /// </summary>
    public void ResetBuffer()
    {
        ppf = 0;

        if (!(t.Length == O))
            t = new byte[O];
    }

    public void Clear()
    {
        ppf = 0;
    }
	/// <summary>
	/// Accepts a new initial buffer size, and resets the buffer.
	/// </summary>
	/// <param name="n">The new buffer size.</param>
	public void SetCapacity(int n)
	{
		this.O = n;
		this.ResetBuffer();
	}

    public ByteBuffer SetBytes(byte[] b, int offset, int length)
    {
        if (t.Length > length)
        {
            Clock2.T(b, offset, t, 0, length);
        }
        else
        {
            t = ByteSlicer.T(b, offset, length);
        }

        ppf = length;	

        return this;
    }

    ///<summary>
    ///Replaces the contents with the specified values.
    ///</summary>
    ///<param name='b'>Bytes to use.</param>
    ///<param name='n'>Number of bytes to use.</param>
    public ByteBuffer SetBytesCount(byte[] b, int n)
    {
        return SetBytes(b, 0, n);
    }

    ///<summary>
    ///Replaces the contents with the specified values.
    ///</summary>
    ///<param name='b'>Bytes to use.</param>
    public ByteBuffer SetAllBytes(byte[] b) 
    {
        return SetBytesCount(b, b.Length);
    }

    ///<summary>
    ///Replaces the contents with the specified string.
    ///</summary>
    ///<param name='str'>String to use.</param>
    public ByteBuffer SetText(string str)
    {
        return SetAllBytes(ByteSlicer.GetCharsetBytes(str, encodingName));
    }

	/// <summary>
	/// Sets the specified values if buffer is empty, else appends them.
	/// </summary>
	/// <param name="b">Bytes to use.</param>
	public ByteBuffer SetOrAppendBytes(byte[] b)
	{
		return (ppf == 0) ? SetAllBytes(b) : AppendBytes(b);
	}

    /// <summary>
    /// Sets the specified values if buffer is empty, else appends them.
    /// </summary>
    /// <param name="b">Bytes to use.</param>
    /// <param name="offset">Data begins at this offset.</param>
    /// <param name="length">Number of bytes to use.</param>
    public ByteBuffer SetOrAppendRange(byte[] b, int offset, int length)
    {
        return (ppf == 0) ? SetBytes(b, offset, length) : AppendRange(b, offset, offset + length);
    }

	/// <summary>
	/// Appends the specified string.
	/// </summary>
	/// <param name="str">The string to append.</param>
    public ByteBuffer AppendText(string str)
	{
		return AppendBytes(ByteSlicer.GetCharsetBytes(str, encodingName));
	}

	/// <summary>
	/// Appends the specified bytes to the buffer.
	/// </summary>
	/// <param name="b">The bytes to append.</param>
    public ByteBuffer AppendBytes(byte[] b)
    {
        return AppendRange(b, 0, b.Length);
    }

	/// <summary>
	/// Appends the specified bytes to the buffer.
	/// </summary>
	/// <param name="b">The bytes to append.</param>
	/// <param name="offset">The offset of the bytes.</param>
	/// <param name="end">The exclusive end index of the bytes.</param>
	public ByteBuffer AppendRange(byte[] b, int offset, int end)
	{
		if(b != null)
		{
			int len = end - offset;

            EnsureCapacity(len);

            Clock2.T(b, offset, t, ppf, len);
			
			ppf += len;
		}

		return this;
	}

	/// <summary>
	/// Appends the specified the network order bytes of the integer to the buffer.
	/// </summary>
	/// <param name="i">The integer to append.</param>
    public ByteBuffer AppendIntegerBytes(int i)
    {
        return AppendBytes(ByteSlicer.ToMinimalBytes(i));
    }

	/// <summary>
	/// Appends the specified byte to the buffer.
	/// </summary>
	/// <param name="n">The byte to append.</param>
	/// <returns>The buffer reference.</returns>
    public ByteBuffer AppendByte(byte n)
    {
        EnsureCapacity(1);
        t[ppf++] = n;
        return this;
    }

	/// <summary>
	/// Deletes (removes) bytes in the buffer.
	/// </summary>
	/// <param name="start">The starting point.</param>
	/// <param name="end">The ending boundary.</param>
	/// <returns>The buffer reference.</returns>
    public ByteBuffer RemoveRange(int start, int end)
    {
        if (0 <= start && start < end && end <= ppf)
        {
            Clock2.T(t, end, t, start, ppf - end);
            ppf -= end - start;
        }
        return this;
    }

	/// <summary>
	/// Deletes (removes) bytes that go from start to the end of the buffer.
	/// </summary>
	/// <param name="start">The starting point.</param>
	/// <returns>The buffer reference.</returns>
    public ByteBuffer RemoveFrom(int start)
    {
        return RemoveRange(start, ppf);
    }

	/// <summary>
	/// Ensures size of buffer allows to append the specified number of bytes.
	/// </summary>
	/// <param name="n">The number of bytes to add capacity to the buffer for.</param>
    private void EnsureCapacity(int n)
    {
        int temp = ppf + n; 

        if (t.Length < temp)
        {
            // Grow by a quarter beyond the required size.
            byte[] b = new byte[temp + (temp/4)];
            Clock2.T(t, 0, b, 0, ppf);
            t = b;

            if(collectAfterGrow)
                System.GC.Collect();
        }
    }

	/// <summary>
	/// Check whether the second array of bytes is a prefix of the first one.
	/// </summary>
	/// <param name="b1">The first byte array.</param>
	/// <param name="b2">The second byte array.</param>
	/// <returns>A boolean value, True if the second array is a prefix of the
	/// first one, False otherwise.</returns>
    public static bool StartsWithBytes(byte[] b1, byte[] b2)
    {
        if (b1.Length < b2.Length) return false;

        for (int i = 0; i < b2.Length; i++)
            if (!(b1[i] == b2[i])) return false;
        
        return true;
    }

	/// <summary>
	/// Check whether the second array of bytes is a suffix of the first one.
	/// </summary>
	/// <param name="b1">The first byte array.</param>
	/// <param name="b2">The second byte array.</param>
	/// <returns>A boolean value, True if the second array is a suffix of the
	/// first one, False otherwise.</returns>
    public static bool EndsWithBytes(byte[] b1, byte[] b2)
    {
        if (b1.Length < b2.Length) return false;

        for (int i = 1; i <= b2.Length; i++)
        {
            if (!(b1[b1.Length - i] == b2[b2.Length - i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Finds where the searched bytes occur in the given array.
    /// </summary>
    /// <param name="search">The array of bytes to search for.</param>
    /// <param name="start">The position of search start in the array.</param>
    /// <param name="limit">The position of search end in the array.</param>
    /// <returns>The position of the first occurrance if the searched bytes are found.
    /// If not, the return value is -1.</returns>
    public static int IndexOfBytesInRange(byte[] x, byte[] search, int start, int limit)
    {
        int limit2 = limit - search.Length + 1;

        if ((search.Length == 0) || (limit2 < 0))
            return -1;

        byte s = search[0];
        for (int o = start; o < limit2; o++)
        {
            if (x[o] == s)
            {
                int j;
                for (j = 1; j < search.Length; j++)
                    if (!(x[o + j] == search[j]))
                        break;
                
                if (j == search.Length)
                    return o;
            }
        }

        return -1;
    }

    /// <summary>
    /// Finds where the searched bytes occur in the given array.
    /// </summary>
    /// <param name="b1">The byte array.</param>
    /// <param name="b2">The array of bytes to search for.</param>
    /// <returns>The position of the first occurrance if the searched bytes are found.
    /// If not, the return value is -1.</returns>
    public static int IndexOfBytes(byte[] x, byte[] search)
    {
        return IndexOfBytesInRange(x, search, 0, x.Length);
    }

    public int IndexOfFrom(byte[] arr, int start)
    {
        return IndexOfBytesInRange(t, arr, start, ppf);
    }

    public int IndexOfInBuffer(byte[] arr)
    {
        return IndexOfBytesInRange(t, arr, 0, ppf);
    }

    /// <summary>
    /// Searches in this Buffer for a given array of bytes, returning it's
    /// position or -1 if none is found.  The search is stopped at the
    /// specified index, to speed up searching.
    /// </summary>
    /// <param name="search">The array of bytes to search for</param>
    /// <param name="index">The index of the array at which to stop
    /// searching.</param>
    /// <returns>The position of the first occurrance if the searched bytes are
    /// found.  If not, the return value is -1.</returns>
    public static int LastIndexOfBytesInRange(byte[] x, byte[] search, int idx, int limit)
    {
        idx -= search.Length - 1;
        if (idx < 0)
        {
            /* Given array hasn't got enough bytes to add to index */
            return -1;
        }

        byte s = search[0];
        for (int o = idx; o > limit; o--)
        {
            if (x[o] == s)
            {
                int j;
                for (j = 1; j < search.Length; j++)
                    if (!(x[o + j] == search[j]))
                        break;
                
                if (j == search.Length)
                    return o;
            }
        }
        
        return -1;
    }

    /// <summary>
    /// Searches in this Buffer for a given array of bytes, returning it's
    /// position or -1 if none is found.
    /// </summary>
    /// <param name="search">The array of bytes to search for.</param>
    /// <returns>The position of the first occurrance if the searched bytes are
    /// found.  If not, the return value is -1.</returns>
    public static int LastIndexOfBytes(byte[] x, byte[] search)
    {
        return LastIndexOfBytesInRange(x, search, x.Length - 1, -1);
    }

    public int LastIndexOfInBuffer(byte[] search)
    {
        return LastIndexOfBytesInRange(t, search, ppf - 1, -1);
    }

    /// <summary>
    /// Returns the byte at a specified position in this buffer.
    /// </summary>
    /// <param name="i">The position from which to retrieve the byte.</param>
    public byte GetByteAt(int i)
    {
        return t[i];
    }

    /// <summary>
    /// Returns a copy of the contents between the start of this buffer and the
    /// valid length.
    /// </summary>
    public byte[] ToArray()
    {
        byte[] b = new byte[ppf];
        Clock2.T(t, 0, b, 0, ppf);
        return b;
    }

    /// <summary>
    /// Returns a copy of the contents between the two given integers.
    /// </summary>
    /// <param name="start">The inclusive start.</param>
    /// <param name="end">The exclusive end.</param>
    public byte[] CopySegment(int start, int end)
    {
        byte[] b = new byte[end - start];
        Clock2.T(t, start, b, 0, end - start);
        return b;
    }

	/// <summary>
	/// Get the remaining readable contents from a specific position.
	/// </summary>
	/// <param name="start">The position to read from.</param>
	/// <returns>A copy of the readable contents of the buffer from the provided
	/// start position.</returns>
	public byte[] CopyFrom(int start)
	{
		return CopySegment(start, ppf);
	}

    /// <summary>
    /// Returns the valid length of the buffer much like buffer.length does.
    /// </summary>
    public int GetLength()
    {
        return ppf;
    }

	/// <summary>
	/// Returns a reference to the buffer's internal byte array.
	/// </summary>
	/// <returns>The internal buffer.</returns>
    public byte[] GetBuffer()
    {
        return t;
    }

	/// <summary>
	/// Checks whether two byte arrays are equal.
	/// </summary>
	/// <param name="a">The first byte array.</param>
	/// <param name="b">The second byte array.</param>
	/// <returns>A boolean flag describing whether or not the content of the two
	/// arrays is equal.</returns>
    public static bool BytesEqual(byte[] a, byte[] b)
    {
        if (!(a != null && b != null) || !(a.Length == b.Length))
            return false;

        for (int i = 0; i < a.Length; i++)
        {
            if (!(a[i] == b[i])) return false;
        }

        return true;
    }

    /// <summary>
    /// Compare parts of two arrays.
    /// </summary>
    /// <param name="a">The first byte array.</param>
    /// <param name="aStart">The position to begin comparison at in the first array.</param>
    /// <param name="b">The second byte array.</param>
    /// <param name="bStart">The position to begin comparison at in the second array.</param>
    /// <param name="length">The number of positions from the start of the arrays to compare untill.</param>
    /// <returns>A boolean flag describing whether or not the arrays from position
    /// to length are equal.</returns>
    public static bool RangeEquals(byte[] a, int aStart, byte[] b, int bStart, int dataLength)
    {
        // Arrays cannot be null.
        if (a == null || b == null)
            return false;

        if (aStart < 0)
            aStart = 0;

        if (bStart < 0)
            bStart = 0;

        // Arrays store enough data to be compared with this setup.
        if (a.Length - aStart < dataLength || b.Length - bStart < dataLength)
            return false;

        for (int i = 0; i < dataLength; i++)
        {
            if (!(a[aStart + i] == b[bStart + i]))
            {
                return false;
            }
        }

        return true;
    }

	/// <summary>
	/// Converts the buffer into a string, using the platform's default character
	/// encoding.
	/// </summary>
	/// <returns>A string created from the bytes of the buffer.</returns>
    public string ToDefaultString()
    {
        return ByteSlicer.GetDefaultString(t, 0, ppf);
    }

    /// <summary>
    /// Converts the buffer into a string, with the buffer's charset.
    /// </summary>
    /// <returns>The string.</returns>
    public string ToEncodedString()
    {
        return ByteSlicer.GetCharsetString(t, 0, ppf, encodingName);
    }
}

internal class PacketBuffer
{
    protected internal byte[] buffer = ProviderBase.EmptyBytes;
    protected internal int dataLength = 0;
    protected internal IntegerCodec integerCodec = null;
    protected internal int position = 0;
    protected internal bool growGenerously = false;

    internal PacketBuffer() 
    {
        integerCodec = CreateIntegerCodec();
    }

    internal PacketBuffer(byte[] a, int s, int l) 
        : this() 
    {
        AssignRange(a, s, l);
    }

    internal PacketBuffer(byte[] a) 
        : this(a, 0, a.Length) 
    {
    }

    internal PacketBuffer(int size) 
        : this(new byte[size])
    {
        this.dataLength = 0;
    }

    protected internal virtual IntegerCodec CreateIntegerCodec()
    {
        return new BigEndianCodec();
    }

    public void RemoveRange(int offset, int length)
    {
        if (offset + length > buffer.Length)
            throw new MailProtocolException("");

        byte[] tData = new byte[buffer.Length - length];

        if (offset > 0)
            Clock2.T(buffer, 0, tData, 0, offset);

        Clock2.T(buffer, offset + length, tData, offset, tData.Length - offset);

        buffer = tData;
        position = buffer.Length;
        dataLength = buffer.Length;
    }

    public void SetBuffer(byte[] a)
    {
        buffer = a;
        dataLength = a.Length;
    }

    public void AssignRange(byte[] a, int s, int l)
    {
        if (s == 0 && l == a.Length)
        {
            SetBuffer(a);
        }
        else
        {
            SetBuffer(ByteSlicer.T(a, s, l));
        }
    }

    public void SetByteAt(int o, byte b)
    {
        buffer[o] = (byte)b;
    }

    public byte GetByteAt(int o) 
    {
        return buffer[o];
    }

    public void WriteShortAt(int o, long n) 
	{ 
		integerCodec.WriteInteger(n, buffer, o, 2);
	}

    public int ReadShortAt(int o)
	{
		return (short)integerCodec.ReadInteger(buffer, o, 2);
	}

	public void WriteIntAt(int o, long n) 
	{ 
		integerCodec.WriteInteger(n, buffer, o, 4);
	}

	public int ReadIntAt(int o)
	{
		return (int)integerCodec.ReadInteger(buffer, o, 4);
	}

	public void WriteInt24At(int o, int n) 
	{ 
		integerCodec.WriteInteger(n, buffer, o, 3); 
	}

	public int ReadInt24At(int o)
	{
		return (int)integerCodec.ReadInteger(buffer, o, 3);
	}

	public byte[] CopyRange(int o, int len)
	{
		return ByteSlicer.T(buffer, o, len);
	}

    public virtual int GetLength() 
	{ 
		return dataLength;
	}
    
	public virtual void CopyTo(int o, int len, byte[] data, int data_off)
    {
        len = System.Math.Min(dataLength - o, len);

        len = System.Math.Min(data.Length - data_off, len);

        Clock2.T(buffer, o, data, data_off, len);
    }

    public int GetPosition() 
	{ 
		return position; 
	}

    public void SetPosition(int p)
	{
		position = p;
	}

	public void AdvancePosition(int n)
	{
		position += n;
	}

	public virtual void ClearBuffer()
    {
		buffer = ProviderBase.EmptyBytes;
		this.position = this.dataLength = 0;
	}

	/* Start reading position at the beginning of the buffer. */
	public void ResetPosition()
	{
		position = 0;
	}

    public int GetRemaining()
	{
		return GetLength() - GetPosition();
	}

    public virtual byte[] ToArray()
	{
		if (dataLength == buffer.Length)
		{
			return buffer;
		}
		else
		{
			return ByteSlicer.T(buffer, 0, dataLength);
		}
	}

	/// <summary>
	/// Returns underlying array that backs this buffer. Data
	/// also be some trailing bytes after buffer length.
	/// </summary>
	/// <returns>internal buffer array.</returns>
    public byte[] GetRawBuffer()
	{
		return buffer;
	}

    public byte[] CopyFromOffset(int o) 
	{ 
		return ByteSlicer.T(buffer, o, dataLength - o); 
	}

    protected internal void EnsureWritableCapacity(int n)
    {
		int max = this.position + n - buffer.Length;

		if (max > 0)
		{
			if(growGenerously)
			{
				byte[] b = new byte[buffer.Length + max + (buffer.Length + max) / 2];
				Clock2.T(buffer, 0, b, 0, position);
				buffer = b;
			}
			else
			{
				byte[] b = new byte[buffer.Length + max];
				Clock2.T(buffer, 0, b, 0, position);
				buffer = b;
			}
		}
	}

    public void WriteBytes(byte[] b)
	{
		WriteRange(b, 0, b.Length);
	}

    public void WriteRange(byte[] ba, int offset, int length)
    {
        EnsureWritableCapacity(length);
        Clock2.T(ba, offset, buffer, position, length);
        position += length;
        dataLength += length;
    }

	public void WriteCString(string s) 
	{
		byte[] str = ByteSlicer.GetDefaultBytes(s);
		int idx = 0;

		while(idx < str.Length && str[idx] != 0)
			idx++;

		WriteRange(str, 0, idx);

		if(idx == str.Length)
			WriteByteValue(0);
	}

	public void WriteByteValue(int b)
	{
		WriteByte((byte)b);
	}

	public void WriteByte(byte b)
    {
		EnsureWritableCapacity(1);
        buffer[position++] = b;
        this.dataLength++;
    }

	public void WriteUInt16(int u)
	{  
		WriteNumber(u, 2);
	}

	public void WriteInt16(short s)
	{  
		WriteNumber(s, 2);
	}

	public void WriteInt24(int n)
	{  
		WriteNumber(n, 3);
	}

	public void WriteInt32(int i)
	{
		WriteNumber(i, 4);
	}

    public void WriteInt64(long i)
	{
        WriteNumber(i, 8);
	}

	public void WriteUInt32(long n)
	{
		WriteNumber(n, 4);
	}

    private void WriteNumber(long d, int l)//for 2/3/4/8 bytes
    {
        EnsureWritableCapacity(l);
        integerCodec.WriteInteger(d, buffer, position, l);
        position += l;
        dataLength += l;
    }

    /* Writes the string bytes with a 4 byte length prefix. */
    public void WriteLengthPrefixedString(string s)
    {
        this.WriteLengthPrefixedBytes(ByteSlicer.GetDefaultBytes(s));
    }

    public virtual void WriteLengthPrefixedBytes(byte[] bytestr)
    {
        WriteLengthPrefixedRange(bytestr, 0, bytestr.Length);
    }

    public void WriteLengthPrefixedRange(byte[] bytestr, int offset, int len)
    {
        EnsureWritableCapacity(len + 4);
        WriteInt32(len);
        WriteRange(bytestr, offset, len);
    }

	/** appends length filler bytes to packet buffer */
	public void WriteZeros(int length)
	{
		EnsureWritableCapacity(length);
		HashHelper.Clear(buffer, position, length);
		position += length;
		dataLength += length;
	}

	/** Writes a length-prefixed byte string.
	 * If the first byte is below 128 the data is stored as is;
	 * otherwise a 0x00 byte is written in front of it and counted in the length.
	 */ 
    public void WriteCountedBytes(byte[] ba, int off, int len)
	{
		if((ba[off]&255)<128)
		{
			WriteLengthPrefixedRange(ba, off, len);
		}
		else
		{
			EnsureWritableCapacity(len+1);
			WriteInt32(len + 1);
			/* write the leading zero byte */
			WriteByteValue(0);
			/* write the rest of the data */
			WriteRange(ba, off, len);
		}
	}


	protected internal void EnsureReadable(int bytes)
	{
		if(position + bytes > dataLength)
		{
            throw new MailProtocolException(0, "Packet too short.");
		}
	}

	public int ReadBytesInto(byte[] bi, int offset, int length)
	{
		length = System.Math.Min(dataLength - position, length);
		Clock2.T(buffer, position, bi, offset, length);

		position += length;
		return length;
	}

	public byte[] ReadBytes(int n)
	{
		EnsureReadable(n);
		byte[] ret = new byte[n];
		ReadBytesInto(ret, 0, n);
		return ret;
	}

    public byte[] ReadRemainingBytes() 
	{ 
		return ReadBytes(dataLength - position); 
	}

    public string ReadCString()
	{
        int idx;

        for (idx = position; idx < dataLength && buffer[idx] != 0; idx++)
		;

        string s;
        if (idx <= dataLength)
        {
            s = ByteSlicer.GetDefaultString(buffer, position, idx - position);
            position = idx + 1;
        }
        else
        {
            string err = "Could not find null terminator for string.";
            throw new MailProtocolException(0, err);
        }

        return s;
    }

	public byte ReadByte()
	{
		EnsureReadable(1);
		return buffer[position++];
	}

	/** reads the integer quantity off the buffer
	 * Be carefull this function requires 1,2,3,4 bytes max.
	 */
	public long ReadIntegerBytes(int n)
	{
		EnsureReadable(n);
		long ret = integerCodec.ReadInteger(buffer, position, n);
		position += n;
		return ret;
	}

	public short ReadInt16()
	{
		return (short)ReadIntegerBytes(2);
	}

	public int ReadUInt16()
	{
		return (int)(ReadIntegerBytes(2) & 0xffff);
	}

	public int ReadInt24()
	{
		return (int)ReadIntegerBytes(3);
	}

    public int ReadInt32()
	{
		return (int)ReadIntegerBytes(4);
	}

    public long ReadInt64()
    {
        return ReadIntegerBytes(8);
    }

    public string ReadLengthPrefixedString()
	{
		return ByteSlicer.GetDefaultString(ReadLengthPrefixedBytes());
	}

    public virtual byte[] ReadLengthPrefixedBytes()
	{
		return ReadBytes(ReadInt32());
	} 

    public virtual byte[] ReadBitmaskBytes()
    {
        return ReadBytes((int)((ReadInt32() + 7) / 8));
    }

}

internal sealed class LittleEndianPacketBuffer : PacketBuffer
{
    internal LittleEndianPacketBuffer() 
    {
    }

    internal LittleEndianPacketBuffer(byte[] a, int s, int l)
        : this() 
    {
        AssignRange(a, s, l);
    }

    internal LittleEndianPacketBuffer(byte[] a) 
        : this(a, 0, a.Length) 
    {
    }

    protected internal override IntegerCodec CreateIntegerCodec()
    {
        return new LittleEndianCodec();
    }
}

internal abstract class IntegerCodec
{
	public abstract void WriteInteger(long p, byte[] b, int offset, int length);
	public abstract long ReadInteger(byte[] b, int offset, int length);

}

internal sealed class BigEndianCodec : IntegerCodec
{
	public override void WriteInteger(long p, byte[] b, int offset, int length)
	{
		ByteSlicer.WriteBigEndian(p, b, offset, length);
	}

	public override long ReadInteger(byte[] b, int offset, int length)
	{
		return ByteSlicer.ReadBigEndian(b, offset, length);
	}
}

internal sealed class LittleEndianCodec : IntegerCodec
{
	public override void WriteInteger(long p, byte[] b, int offset, int length)
	{
		ByteSlicer.WriteLittleEndian(p, b, offset, length);
	}

	public override long ReadInteger(byte[] b, int offset, int length)
	{
		return ByteSlicer.ReadLittleEndian(b, offset, length);
	}
}

}
