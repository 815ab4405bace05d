using System;

namespace BlobStorage {
//*******************************************************************************
//* Usage: represents the charset profile used by the Mime classes.
//*******************************************************************************
sealed class MimeHeaderCodec2 : StringUtil {
	// private members
	private static ObjectList defaultCharsets; // array of allowed charsets for non-Japanese codepage version
	static MimeHeaderCodec2() {
		defaultCharsets = new ObjectList();
		defaultCharsets.Add("");
		defaultCharsets.Add("US-ASCII");
	}

	private int mode;
	private string decodingCharset; // charset for decoding the mail header, if empty then default charset for the running system is used
	private string encodingCharset; // charset for encoding mail header (to be used by mail sending functions), if empty then default charset for the running system is used
	private ObjectList allowedCharsets = new ObjectList(); // array of allowed charsets for running system

	// Constructs the profile; depending on the construction parameter it
	// sets profile parameters to the mode for the given running system.
	public MimeHeaderCodec2(bool useSystemMode) {
		if (useSystemMode) {
			if (ByteSlicer.DefaultEncoding().CodePage == 932) SetMode(1); else SetMode(0);
		}
	}

	// Constructs the profile with all parameters set for
	// the given running system.
	public MimeHeaderCodec2() :this(true) {
	}

	// Sets mode for the word conversion. Mode can be: 0 - for non-Japanese versions,
	// 1 - Japanese (932 code page) version, otherwise the non-Japanese mode is set.
	internal void SetMode(int value) {
		mode = !(value >= 0 && value <= 1) ? 0 : value;
		allowedCharsets = new ObjectList();
		switch (mode) {
			case 0:
				encodingCharset = decodingCharset = null;
				allowedCharsets.Add("");
				allowedCharsets.Add("US-ASCII");
				break;
			case 1:
				encodingCharset = "ISO-2022-JP";
				decodingCharset = "";
				allowedCharsets.Add("");
				allowedCharsets.Add("US-ASCII");
				allowedCharsets.Add("ISO-2022-JP");
				break;
		}
	}

	// Returns mode value that was set by the SetMode method
	internal int GetMode() {
		return mode;
	}

	// Returns encoding charset(s) of the profile
	internal string GetFullCharset() {
		string result = (object)decodingCharset == null ? "" : decodingCharset;
		if ((object)encodingCharset != null && encodingCharset.Length > 0 && !result.Equals(encodingCharset)) {
			if (result.Length > 0) result += "/";
			result += encodingCharset;
		}
		return result;
	}

	// Sets encoding charset(s) to the profile
	internal void ParseCharset(string value) {
		if ((object)value == null) value = "";
		int separator = value.IndexOf("/", System.StringComparison.Ordinal);
		decodingCharset = separator == -1 ? value : value.Substring(0, separator);
		encodingCharset = separator == -1 ? value : value.Substring(separator + 1);
	}

	// Returns current charset that is used to decoding mail headers
	internal string GetDecodingCharset() {
		return (object)decodingCharset == null ? "" : decodingCharset;
	}

	// Sets encoding charset that will be used to decoding mail headers
	internal void SetDecodingCharset(string value) {
		decodingCharset = value;
	}

	// Sets encoding charset that will be used to encoding headers fields and other
	// text data that could contain characters of different charsets.
	internal void SetEncodingCharset(string value) {
		encodingCharset = (object)value == null ? "" : value;
	}

	// Returns encoding charset that will be used to encoding mail headers
	internal string GetEncodingCharset() {
		return (object)encodingCharset == null ? "" : encodingCharset;
	}
	// Internal functions

	// Returns UTF-8 for characters outside of the 7-bit range, otherwise an empty charset.
	private static string GetCharsetFor(char ch) {
		return (ch & 0xFF80) != 0 ? "UTF-8" : "";
	}

	// Encodes mail header field value using base64 encoded words if necessary.
	internal string EncodeHeader(string name, string value, int wrap) {
		return EncodeHeaderWords(name, value, wrap, (object)encodingCharset == null ? "" : encodingCharset);
	}

	// Wraps line means that if the line length will be exceeded the allowed size,
	// the line wrapped by the CRLF+TAB to keep the RFC compatibility.
	//  @param buffer the byte buffer that contains the line that should be wrapped.
	//  @param data bytes which are the subject for wrapping.
	//  @param position current length of the line.
	//  @param wrap limit value of line length, if exceed the line will be wrapped.
	private static int AppendWrapped(ByteBuffer2 buffer, byte[] data, int position, int wrap) {
		buffer.Append(data);
		position += data.Length;
		if (position > wrap) {
			int breakAt = System.Math.Max(buffer.FindLast(RuntimeInfo.SpaceBytes), buffer.FindLast(RuntimeInfo.TabBytes));
			byte[] tail;
			for (int i = breakAt - 1; i > 0; i--) {
				byte current = buffer.GetByte(i);
				if (current == '\n' || current == '\r') return position;
				if (current != '\t' && current != ' ') break;
			}
			tail = buffer.GetTail(breakAt);
			buffer.TruncateAt(breakAt).Append(RuntimeInfo.CrLfBytes).Append(tail);
			position = tail.Length;
		}
		return position;
	}

	// Encodes given string using base64 encoded words and adds it to the
	// buffer parameter.
	//  @param buffer the bytes buffer for storing result
	//  @param text string to encode
	//  @param charset encoding charset
	//  @param previousCharset charset of the preceding fragment
	//  @param wrap value that used as a wrap limit (encoded text will not exceed it)
	private static void AppendEncoded(ByteBuffer2 buffer, string text, string charset, string previousCharset, int wrap) {
		int lineStart = buffer.FindLast(RuntimeInfo.CrLfBytes) + 2;
		if (lineStart == 1) lineStart = 0;
		int position = buffer.GetLength() - lineStart;
		if (charset.Equals("") || charset.Equals("US-ASCII")) {

			// Fast method for non-encoded strings, break them by allowed lengths CRLF+TAB.
			HeaderWriter word = new HeaderWriter();
			for (int i = 0; i < text.Length; i++) {
				char ch = text[i];
				if (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n') {
					position = AppendWrapped(buffer, StringUtil.Pd(word.I()), position, wrap);
					word = new HeaderWriter(ch.ToString() ?? "");
				} else word.pq(ch);
			}
			AppendWrapped(buffer, StringUtil.Pd(word.I()), position, wrap);
		} else {

			// Slow conversion of the encoded string.
			ByteBuffer2 encoded = new ByteBuffer2();
			CryptoStream encoder = new CryptoStream(null, new object());
			encoder.Q(1);
			encoder.Xj(false);
			int index = 0;
			// Strip space if any and put it to the destination buffer.
			if (previousCharset.Equals("")) {
				char first = text[index];
				if (first == ' ' || first == '\t') {
					index++;
					position = AppendWrapped(buffer, new byte[] {(byte) first}, position, wrap);
				}
			} else encoded.SetAll(RuntimeInfo.SpaceBytes);

			byte[] prefix, suffix;
			prefix = StringUtil.Pd("=?" + charset + "?B?");
			suffix = StringUtil.Pd("?=");
			int markupLength = prefix.Length + suffix.Length;

			// Piece of the string will be encoded on as least for 16 bytes plus charset length and
			// some headers bytes (converted result must be lower or equal to the wrap value).
			wrap = (wrap - 4 - markupLength) * 3 / 4;
			while (index < text.Length) {
				try {
					int available = wrap - position;
					if (available < 16) {
						int breakAt = System.Math.Max(buffer.FindLast(RuntimeInfo.SpaceBytes), buffer.FindLast(RuntimeInfo.TabBytes));
						available = wrap - (buffer.GetLength() - breakAt);
					}
					if (available < 16) available = wrap - 1;
					int end = index + available * 3 / 4 / 2;
					if (end > text.Length)
						end = text.Length;
					else end -= 2;

					encoder.n(ByteSlicer.GetCharsetBytes(ByteSlicer.Slice(text, index, end), charset));
					encoder.XE(2);
					byte[] chunk = encoder.r();
					encoded.AppendRange(prefix, 0, prefix.Length);
					encoded.AppendRange(chunk, 0, chunk.Length);
					encoded.AppendRange(suffix, 0, suffix.Length);
					if (end < text.Length) encoded.AppendRange(RuntimeInfo.CrLfBytes, 0, RuntimeInfo.CrLfBytes.Length);
					position = AppendWrapped(buffer, encoded.ToArray(), position, wrap);
					index = end;
					encoded.SetAll(RuntimeInfo.SpaceBytes);
				} catch (System.Exception) { break; }
			}
		}
	}

	// Encodes header value using UTF-8 encoding or its 7-bit equivalent.
	//  @param name the header field name that precedes the value
	//  @param value the raw value of the header field
	//  @param wrap size of each header field limit that should be wrapped (CRLF+TAB)
	//  @param defaultCharset charset that should be used by default
	//  @return the encoded header field.

	public static string EncodeHeaderWords(string name, string value, int wrap, string defaultCharset) {
		ByteBuffer2 buffer = new ByteBuffer2();
		buffer.AppendText(name);
		string pending = "";
		string word = "";
		string currentCharset = "";
		string charset = "";
		string previousCharset = "";
		for (int i = 0; i < value.Length; i++) {
			char ch = value[i];
			if (ch == '\r' || ch == '\n') ch = ' ';
			if (ch == ' ' || ch == '\t') {
				pending = pending + word;
				word = ch.ToString() ?? "";
				currentCharset = "";
			} else if (ch == '"') {
				if (!word.ToString().EndsWith("\\", System.StringComparison.Ordinal)) {
					pending = pending + word;
					if (pending.Length > 0) AppendEncoded(buffer, pending, charset, previousCharset, wrap);
					pending = "";
					AppendEncoded(buffer, "\"", "", charset, wrap);
					currentCharset = charset = previousCharset = word = "";
				} else word += ch;
			} else {
				string needed = GetCharsetFor(ch);
				if (!needed.Equals(currentCharset)) {
					if (needed.Equals(charset)) {
						currentCharset = needed;
					} else if (!charset.Equals(defaultCharset) && defaultCharset.Length > 0) {
						if (pending.Length > 0) AppendEncoded(buffer, pending, charset, previousCharset, wrap);
						pending = ""; previousCharset = charset; currentCharset = charset = defaultCharset;
					} else if (!needed.Equals("") && defaultCharset.Length == 0) {
						if (pending.Length > 0) AppendEncoded(buffer, pending, charset, previousCharset, wrap);
						pending = ""; previousCharset = charset; currentCharset = charset = needed;
					}
				}
				word += ch;
			}
		}
		pending = pending + word;
		AppendEncoded(buffer, pending, charset, previousCharset, wrap);
		return ByteSlicer.GetDefaultString(buffer.ToArray());
		// job done.
	}

	// Replaces all encoded entry with their plain-text equivalents
	//  @param encodedHeader - encoded string containing encoded entries.
	//  @return the plain string received by the decoding procedure.
	internal string DecodeHeader(string encodedHeader) {
		return DecodeEncodedWords(encodedHeader);
	}

	// Replaces all encoded entry with their plain-text equivalents
	//  @param encodedHeader - encoded string containing encoded entries.
	//  @return the plain string received by the decoding procedure.
	public static string DecodeEncodedWords(string encodedHeader) {
		string result = "";
		int begin, end, dataStart;
		int position = 0;
		CryptoStream decoder = new CryptoStream(null, new object());
		for (;;) {
			begin = encodedHeader.IndexOf("=?", position, System.StringComparison.Ordinal);
			if (begin == -1) break;
			begin += 2;
			int close = encodedHeader.IndexOf("?=", begin, System.StringComparison.Ordinal);
			if (close == -1) break;
			string plain = ByteSlicer.Slice(encodedHeader, position, begin - 2);
			result += result.Length > 0 ? plain.Trim() : plain;
			end = encodedHeader.IndexOf("?", begin, System.StringComparison.Ordinal);
			if (end == -1) break;
			string charset = ByteSlicer.Slice(encodedHeader, begin, end);
			end += 1;
			dataStart = encodedHeader.IndexOf("?", end, System.StringComparison.Ordinal);
			if (dataStart == -1) break;
			string encoding = ByteSlicer.Slice(encodedHeader, end, dataStart);
			dataStart += 1;
			position = encodedHeader.IndexOf("?=", dataStart, System.StringComparison.Ordinal);
			if (position == -1) {
				position = begin - 2;
				break;
			}
			string data = ByteSlicer.Slice(encodedHeader, dataStart, position);
			try {
				int method = StringUtil.Xd(encoding, "b") ? 1 : 2;
				if (method == 2) data = data.Replace('_', ' ');
				decoder.U(StringUtil.Pd(data));
				decoder.Q(method);
				decoder.XE(1);
				result += StringUtil.GetCharsetString(decoder.P(), charset);
			} catch (System.Exception) {}
			position += 2;
			if (encodedHeader.IndexOf(" ", position, System.StringComparison.Ordinal) == position) position++;
		}
		result += ByteSlicer.SubstringFrom(encodedHeader, position);
		string decoded = "";
		// All valid Japanese characters preceded by ESC code,
		// so if we restored the mail header we must recognize the Japanese sequences
		// and convert them using corresponded charset family.
		// Replace all valid sequences with their unicode equivalents.
		end = 0;
		for (;;) {
			begin = result.IndexOf("\u001B$@", end, System.StringComparison.Ordinal);
			if (begin == -1) begin = result.IndexOf("\u001B$B", end, System.StringComparison.Ordinal);
			if (begin == -1) break;
			int stop = result.IndexOf("\u001B(B", begin, System.StringComparison.Ordinal);
			if (stop == -1) stop = result.IndexOf("\u001B(J", begin, System.StringComparison.Ordinal);
			if (stop == -1) break;
			decoded += ByteSlicer.Slice(result, end, begin);
			end = stop + 3;
			try {
				decoded += StringUtil.GetCharsetString(StringUtil.Pd(ByteSlicer.Slice(result, begin, end)), "ISO-2022-JP");
			} catch (System.Exception) {}
		}
		if (end >= 0 && end < result.Length) decoded += ByteSlicer.SubstringFrom(result, end);
		return decoded.Trim();
		// restoring process is done.
	}

	// Converts byte array to the string representation using the decoding charset.
	//  If the charset is not set, then default charset will be used.
	//  @return result of conversion.

	internal string DecodeRange(byte[] data, int offset, int length) {
		return (object)decodingCharset != null && decodingCharset.Length > 0 ? ByteSlicer.GetCharsetString(data, offset, length, decodingCharset) : ByteSlicer.GetDefaultString(data, offset, length);
	}

	// Converts byte array to the string representation using the decoding charset.
	internal string DecodeBytes(byte[] data) {
		return (object)decodingCharset != null && decodingCharset.Length > 0 ? StringUtil.GetCharsetString(data, decodingCharset) : ByteSlicer.GetDefaultString(data);
	}

	// Converts string to the bytes array representation using the encoding charset.
	//  If the charset is not set, then default charset will be used.
	//  @return result of conversion.

	internal byte[] EncodeToBytes(string text) {
		return (object)encodingCharset != null && encodingCharset.Length > 0 ? ByteSlicer.GetCharsetBytes(text, encodingCharset) : ByteSlicer.GetDefaultBytes(text);
	}

	// --- the names the async XML/JSON/MIME engines (AsyncXmlWriter, TextProcessor, StreamProcessor,
	// MimeReader) call: the charset, text to bytes and back, header encoding and decoding ---
	internal void SetCharset(string value) { ParseCharset(value); }
	internal string GetReadEncoding() { return GetDecodingCharset(); }
	internal string GetWriteEncoding() { return GetEncodingCharset(); }
	internal string H() { return GetEncodingCharset(); }
	internal string k() { return GetDecodingCharset(); }
	internal string G() { return GetDecodingCharset(); }
	internal byte[] e(string text) { return EncodeToBytes(text); }
	internal string V(byte[] data) { return DecodeBytes(data); }
	internal string V(string name, string value, int wrap) { return EncodeHeader(name, value, wrap); }
	internal string a(string encodedHeader) { return DecodeHeader(encodedHeader); }

	// --- a range of bytes as text of the charset (TransferEngine's response body)
	internal string k(byte[] data, int offset, int length) {
		return DecodeRange(data, offset, length);
	}
}
}
