using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace BlobStorage {
//*******************************************************************************
//* Usage: exception that carries an error code.
//*******************************************************************************
class MailException : MailProtocolException {
	// Returns the message of the exception, including the inner message of type initialization errors.
	public static string DescribeError(Exception error) {
		if (error is TypeInitializationException) return error.Message + "\r\n" + error.InnerException.Message; else return error.Message;
	}

	// Returns the error code of the exception.
	public static int GetErrorCode(Exception error) {
		return ResolveErrorCode(error);
	}

	private static int ResolveErrorCode(Exception error) {
		if (error is MailException) {
			return ((MailException)error).GetCode();
		} else if (error is SocketException) {
			return ((SocketException)error).ErrorCode;
		} else return 700;
	}

	private static string ResolveMessage(Exception error) {
		if (error is MailException) {
			return ((MailException)error).GetMessage();
		} else return "System error: " + DescribeError(error);
	}

	private int code = 0;

	public MailException(Exception inner, int errorCode, string message) : base(inner, errorCode, message) {
		code = errorCode;
	}

	public MailException(int errorCode, string message) : this((Exception)null, errorCode, message) {
	}

	public MailException(string message) : this(0, message) {
	}

	public MailException(Exception inner, string message) : this(inner, ResolveErrorCode(inner), message) {
	}

	public MailException(Exception inner) : this(inner, ResolveMessage(inner)) {
	}

	public virtual int GetCode() {
		return code;
	}

	public virtual string GetMessage() {
		return Message;
	}
}
sealed class RegexPattern {
	private const int SINGLELINE = 1;
	private const int MULTILINE = 2;
	private const int CASE_INSENSITIVE = 4;

	// Private member
	private RegexOptions options = RegexOptions.None;
	private string pattern = "";

	// Constructs the pattern object with selected pattern and no options.
	//  @param pattern regular expr.
	public RegexPattern(string pattern):this(pattern, 0) {
	}

	// Constructs the pattern object with selected pattern and compiler
	// options. Options is the combination of bitwise options constants.
	//  @param pattern regular expr.
	//  @param flags any combination of the values defined in the class
	public RegexPattern(string pattern, int flags) {
		options = RegexOptions.None;
		// Any of these flags - depending on the given option only one of them will be set.
		if ((flags & SINGLELINE)==SINGLELINE) {
		  options |= RegexOptions.Singleline;
		} else if ((flags & MULTILINE)==MULTILINE) {
		  options |= RegexOptions.Multiline;
		}
		// Only case-insensitive flag needed.
		if ((flags & CASE_INSENSITIVE)==CASE_INSENSITIVE) {
		  options |= RegexOptions.IgnoreCase;
		}
		// Invariant culture flag needed for this flag to operate correctly in the dot-net
		options |= RegexOptions.CultureInvariant;
		this.pattern = pattern;
	}

	// Returns the matching interface for processing 
	// the given string.
	//  @param target string for processing.
	//  @return pattern matching processor interface.
	public MatchCursor Match(string target) {
		return new MatchCursor(target, System.Text.RegularExpressions.Regex.Matches(target, pattern, options));
	}

	// Processing method for the string, this will find all occurrences of the
	// certain text and replace them with the given string.
	//  @param source text that should be proceed.
	//  @param pattern values that used as a search pattern (regular expression).
	//  @param replacement text that will replace every occurrence of the matching text.
	//  @return result of replacement.
	public static string ReplacePattern(string source, string pattern, string replacement) {
		RegexPattern matcher = new RegexPattern(pattern, 0);
		MatchCursor cursor = matcher.Match(source);
		if (!cursor.HasMatches()) return source;
		return cursor.Replace(replacement);
	}
}
sealed class MatchCursor {
	// Pattern matching interface
	// Constructs the matching interface
	private MatchCollection matches = null;
	private int nextIndex = 0;
	private Match current = null;
	private int matchStart = 0;
	private int matchEnd = 0;
	private int previousEnd = 0;
	private bool hasMatches = false;
	private string text = "";

	public MatchCursor(string text, MatchCollection matches) {
		this.text = text;
		this.matches = matches;
		Reset();
	}

	// Returns true if there is result found in the text
	public bool HasMatches() {
		return hasMatches;
	}

	// Gets next match of the pattern in the text
	public bool MoveNext() {
		bool found = false;
		if (matches != null) {
			found = nextIndex<matches.Count;
			if (found) {
				current=matches[nextIndex++];
				previousEnd = matchEnd;
				matchStart = current.Index;
				matchEnd = matchStart + current.Length;
			} else {
				current = null;
			}
		}
		return found;
	}

	// Gets the strings matching the expression.
	public string GetGroup(int index) {
		return current.Groups[index].Value;
	}

	// Initializes the matching interface
	public void Reset() {
		nextIndex = 0;
		current = null;
		matchStart = 0;
		matchEnd = 0;
		previousEnd = 0;
		hasMatches = MoveNext();
	}

	// Gets the string up to the last match.
	public string GetPrefix() {
		return ByteSlicer.Slice(text, previousEnd, matchStart);
	}

	// Appends this matching result to specified string buffer.
	public void AppendReplacement(HeaderWriter builder, string replacement) {
		builder.pq(current.Result(replacement));
	}

	// Gets the string for the rest of the text.
	public string GetSuffix() {
		return ByteSlicer.SubstringFrom(text, matchEnd);
	}

	// Appends this matching result to specified string buffer at once.
	public void ReplaceAll(HeaderWriter builder, string replacement) {
		// Rewind to initial state before appending.
		Reset();
		do {
			builder.pq(GetPrefix());
			AppendReplacement(builder, replacement);
		} while (MoveNext());
		builder.pq(GetSuffix());
		// Rewind to initial state after appending.
		Reset();
	}
	// Replaces the substring of this sequence that best matches the given
	// constraints and replace matches with the given string.
	public string Replace(string replacement) {
		HeaderWriter builder = new HeaderWriter(); // Form the search result to the buffer object
		ReplaceAll(builder, replacement);
		return builder.I();
	}
}
//*******************************************************************************
//* Usage: cloneable base class
//*******************************************************************************
abstract class CloneableBase : RuntimeInfo,System.ICloneable {
	// Creates and returns a copy of this object.  The precise meaning
	// of "copy" may depend on the class of the object.
	public virtual object Clone() {
		return MemberwiseClone();
	}

	// Indicates whether some other object is "equal to" this one.  
	public override bool Equals(object other) {
		return base.Equals(other);
	}

	// Returns a hash code value for the object.
	public override int GetHashCode() {
		return base.GetHashCode();
	}

	// Returns a string representation of the object.
	public virtual string GetLabel() {
		return null;
	}

	public virtual void CopyFrom(CloneableBase source) {
	}
}
//*******************************************************************************
//* Usage: ByteBuffer class represents variable length byte buffer
//* The class is used for avoiding concatenation based on creating new string or byte array objects
//
// The implementation is simple byte array that rewrite itself every time when the size is
// exceeded the limit. Performance is much better than conventional byte array concatenation and
// it has the same performance as the StringBuffer has, but conversion from Buffer to byte array
// and to String is much faster, it doesn't require new array creation.
//*******************************************************************************
	sealed class ByteBuffer2 {
		// Instance methods:
		// Internal fields
		private byte[] data;
		private int length;
		private int defaultSize;
		/** Constructs the Buffer object. */
		internal ByteBuffer2() :this(256) {
		}

		/** Constructs the Buffer object and appends source array to it. */
		internal ByteBuffer2(byte[] source):this(source, 0, source.Length) {
		}

		/** Constructs the Buffer object and appends source array to it. */
		internal ByteBuffer2(byte[] source, int offset, int count):this(256) {
			Assign(source, offset, count);
		}

	private string charset = ByteSlicer.DefaultEncoding().WebName;
	private bool collectOnGrow = false;
	// Internal constructor
		internal ByteBuffer2(int size) {
			data = new byte[size];
			defaultSize = size;
		}

		/** Sets convertion charset of buffer */
		public ByteBuffer2 SetCharset(string value) {
			charset = value;
			return this;
		}

		/** Clears the byte array and sets its length to 0. */
		public void Reset() {
			length = 0;
			if (data.Length!=defaultSize) data = new byte[defaultSize];
		}

		/** Resets the byte array to 0.*/
		public void Truncate() {
			length = 0;
		}

		/** Sets buffer byte array size*/
		public void SetDefaultSize(int size) {
			defaultSize = size;
			Reset();
		}

		/** Clears the byte array and puts bytes from passed array with passed offset and length. */
		public ByteBuffer2 Assign(byte[] source, int offset, int count) {
			if (data.Length > count) {
				System.Array.Copy(source, offset, data, 0, count);
			} else {
				data = StringUtil.SubArray(source, offset, count);
			}
			length = count;
			return this;
		}

		/** Clears the byte array and puts bytes from passed array with passed length. */
		public ByteBuffer2 SetBytes(byte[] source, int count) {
			return Assign(source, 0, count);
		}

		/** Clears the byte array and puts bytes from passed array */
		public ByteBuffer2 SetAll(byte[] source) {
			return this.SetBytes(source, source.Length);
		}

		/** Clears the byte array and puts bytes from passed string then converted to byte array using default encoding set up in the charset property */
		public ByteBuffer2 SetText(string text) {
			return SetAll(ByteSlicer.GetCharsetBytes(text, charset));
		}

		/** Appends bytes from passed array to this byte array */
		public ByteBuffer2 AppendOrAssign(byte[] source) {
			return length == 0 ? SetAll(source) : this.Append(source);
		}

		/** Appends bytes from passed array with offset and length to this byte array */
		public ByteBuffer2 AppendOrAssignRange(byte[] source, int offset, int count) {
			return length == 0 ? Assign(source, offset, count) : AppendRange(source, offset, offset + count);
		}

		/** Appends bytes from passed string to this byte array */
		public ByteBuffer2 AppendText(string text) {
			return this.Append(ByteSlicer.GetCharsetBytes(text, charset));
		}

		/** Appends bytes from passed array to this byte array */
		public ByteBuffer2 Append(byte[] source) {
			return AppendRange(source, 0, source.Length);
		}

		/** Appends bytes from passed array between start and end offsets to this byte array */
		public ByteBuffer2 AppendRange(byte[] source, int start, int end) {
			if (source!=null) {
				int count = end-start;
				EnsureCapacity(count);
				System.Array.Copy(source, start, data, length, count);
				length += count;
			}
			return this;
		}

		/** Appends bytes from passed integer number to this byte array */
		public ByteBuffer2 AppendInt32(int value) {
			return this.Append(ByteSlicer.ToMinimalBytes(value));
		}

		/** Appends 1 byte to this byte array */
		public ByteBuffer2 AppendByte(byte value) {
			EnsureCapacity(1);
			data[length++] = value;
			return this;
		}

		/** Removes bytes from offset to offset from byte array */
		public ByteBuffer2 RemoveRange(int start, int end) {
			if (0<=start && start<end && end<=length) {
				System.Array.Copy(data, end, data, start, length-end);
				length -= end-start;
			}
			return this;
		}

		/** Removes bytes from offset to end of array */
		public ByteBuffer2 TruncateAt(int start) {
			return this.RemoveRange(start, length);
		}

		// Internal methods:
		// Checks array and expands it if no free space
		private void EnsureCapacity(int extra) {
			int required = length+extra;
			if (data.Length < required) {
				byte[] expanded = new byte[required+(required/4)];
				System.Array.Copy(data, 0, expanded, 0, length);
				data = expanded;
				if (collectOnGrow) System.GC.Collect();
			}
		}

		// Internal services:
		/** Returns true if specified byte array begins with pattern byte array */
		public static bool StartsWith(byte[] source, byte[] pattern) {
			if (source.Length < pattern.Length) return false;
			for (int i = 0; i < pattern.Length; i++) if (source[i] != pattern[i]) return false;
			return true;
		}

		/** Returns true if specified byte array ends with pattern byte array */
		public static bool EndsWith(byte[] source, byte[] pattern) {
			if (source.Length < pattern.Length) return false;
			for (int i = 1; i <= pattern.Length; i++) if (source[source.Length-i] != pattern[pattern.Length-i]) return false;
			return true;
		}

		/** Returns the numbers of first occurrence of pattern byte array in the specified array from specified position to pointed position, returns -1 if not found */
		public static int IndexOfAt(byte[] source, byte[] pattern, int start, int end) {
			int limit=end-pattern.Length+1;
			if (pattern.Length==0 || limit<0) return -1;
			byte first = pattern[0];
			for (int i = start; i < limit; i++)
				if (source[i] == first) {
					int j = 1;
					for (; j < pattern.Length; j++) if (source[i+j] != pattern[j]) break;
					if (j == pattern.Length) return i;
				}
			return -1;
		}

		/** Returns the numbers of first occurrence of pattern byte array in the specified array */
		public static int IndexOf(byte[] source, byte[] pattern) {
			return IndexOfAt(source, pattern, 0, source.Length);
		}

		/** Returns the numbers of first occurrence of pattern byte array in this byte array from specified position */
		public int IndexOfFrom(byte[] pattern, int start) {
			return IndexOfAt(data, pattern, start, length);		
		}

		/** Returns the numbers of first occurrence of pattern byte array in this byte array */
		public int FindFirst(byte[] pattern) {
			return IndexOfAt(data, pattern, 0, length);		
		}

		/** Returns the numbers of first occurrence of pattern byte array in the specified array from specified position in backward direction, returns -1 if not found. */
		public static int LastIndexOfAt(byte[] source, byte[] pattern, int start, int stop) {
			start -= pattern.Length-1;
			if (start < 0) return -1;
			byte first = pattern[0];
			for (int i = start; i > stop; i--)
				if (source[i] == first) {
					int j = 1;
					for (; j < pattern.Length; j++) if (source[i+j] != pattern[j]) break;
					if (j == pattern.Length) return i;
				}
			return -1;
		}

		/** Returns the numbers of first occurrence of pattern byte array in the specified array in backward direction */
		public static int LastIndexOf(byte[] source, byte[] pattern) {
			return LastIndexOfAt(source, pattern, source.Length-1, -1);		
		}

		/** Returns the numbers of first occurrence of pattern byte array in the byte array in backward direction */
		public int FindLast(byte[] pattern) {
			return LastIndexOfAt(data, pattern, length-1, -1);		
		}

		/** Returns byte on the specified offset */
		public byte GetByte(int index) {
			return data[index];
		}

		/** Returns array of bytes in this buffer */
		public byte[] ToArray() {
			byte[] result = new byte[length];
			System.Array.Copy(data, 0, result, 0, length);
			return result;
		}

		/** Returns array of bytes between the specified start and end offsets */
		public byte[] GetRange(int start, int end) {
			byte[] result = new byte[end-start];
			System.Array.Copy(data, start, result, 0, end-start);
			return result;
		}

		/** Returns array of bytes since the specified offset to the end of buffer */
		public byte[] GetTail(int start) {
			return GetRange(start, length);		
		}

		/** Returns length of bytes in the buffer */
		public int GetLength() {
			return length;
		}

		/** Returns internal buffer as array of bytes */
		public byte[] GetBuffer() {
			return data;
		}
		/** Compares specified array of bytes with this */
		public static bool ContentEquals(byte[] first, byte[] second) {
			if (first == null || second == null || first.Length != second.Length) return false;
			for (int i = 0; i < first.Length; i++) {
				if (first[i] != second[i]) return false;
			}
			return true;
		}

		public static bool RangeEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count) {
			if (first is null || second is null) return false;
			if (firstOffset < 0) firstOffset = 0;
			if (secondOffset < 0) secondOffset = 0;
			if (first.Length-firstOffset < count || second.Length-secondOffset < count) return false;
			for (int i = 0; i < count; i++) {
				if (first[firstOffset+i] != second[secondOffset+i]) return false;
			}
			return true;
		}

		// Convertion services:
		/** Converts buffer contents to string using default charset*/
		public string GetText() {
			return ByteSlicer.GetDefaultString(data, 0, length);
		}

		/** Converts buffer contents to string using specified charset*/
		public string GetTextWithCharset() {
			return ByteSlicer.GetCharsetString(data, 0, length, charset);
		}
	}
}
