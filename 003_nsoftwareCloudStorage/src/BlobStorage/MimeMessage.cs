/*
 * Parses and builds multipart MIME messages. PerformAction runs one numbered action at a time.
 * Actions 1, 2 and 6 parse a message from a file, from bytes or from a caller's stream; the parse
 * records each part's headers and byte offsets but does not decode the bodies. Actions 3, 4 and 7
 * write the main headers, boundaries and encoded part bodies to a file, to memory or to a caller's
 * stream, and action 5 clears the parts. lastAction records where the last parse read from, so
 * EncodePart can reopen that source later and decode one part's byte range. Header and progress
 * events go to the owner when it implements IMessageSink.
 */
using System;
using System.IO;

namespace BlobStorage
{
/* package-scope */
#pragma warning disable 1591 // disables the 'missing xml comments' warning
internal sealed class MimeMessage : ITimeoutSettings
{
	/// <summary>
	/// A single coder is shared by EncodePart and WritePartBody. Each one attaches its streams,
	/// runs one encode or decode, and resets both streams to null in finally, so the two calls must
	/// not overlap.
	/// </summary>
	private Base64Coder coder = null;
	/// <summary>
	/// Holds a nonzero value while PerformAction is running, and a second action is refused until
	/// it returns to 0.
	/// </summary>
	private int currentAction = 0;
	/// <summary>
	/// Holds the code of the last finished action. EncodePart and GetBodyBytes use it to tell
	/// whether parsed offsets point into a file, into sourceData or into inputStream.
	/// </summary>
	private int lastAction = 0;
	private string boundaryPrefix = "boundary";
	/// <summary>
	/// Limit on the parts ParseMessage collects; -1 means no limit.
	/// </summary>
	private int maxParts = 100;
	private bool dontQuoteBoundary = false;
	private bool includeHeaders = false;
	private bool allowBlankLineBeforeHeaders = false;
	/// <summary>
	/// Raw header block that ApplyHeaders parses. PerformAction fills it with the main part's
	/// header text before parsing, and ParseMessage refills it for each body part.
	/// </summary>
	private byte[] headerBytes = ProviderBase.EmptyBytes;
	/// <summary>
	/// Copy of the main part's content, taken before parsing. For action 1 it holds the file name,
	/// and for action 2 it holds the message bytes. EncodePart reopens it to decode a part.
	/// </summary>
	private byte[] sourceData = ProviderBase.EmptyBytes;
	/// <summary>
	/// Sum of all part lengths plus one, set by WriteMessageTo. WritePartBody divides by it to
	/// split 0–100 percent among the parts, and progressBase is the percent already handed out.
	/// </summary>
	private long totalLength = 0;
	private int progressBase = 0;
	private bool dontFoldHeaders = false;
	private bool ignoreInvalidQPEncoding = false;
	private bool leadingCrLf = true;
	private string tempFilePath = "";
	private ObjectList2 parts = new ObjectList2();
	private MimePart2 mainPart = null;
	private IStreamAdapter inputStream = null;
	private IStreamAdapter outputStream = null;
	private IMessageSink sink = null;
	private bool requireVersionHeader = false;
	private bool autoJapaneseCharset = false;
	private bool allowMissingBoundary = false;
	private bool sanitizeFilename = false;
	/// <summary>
	/// Semicolon-separated "from:to" charset pairs that ApplyHeaders applies to each parsed part.
	/// </summary>
	private string alternateCharsetNames = "";

	/// <summary>
	/// The owner becomes the event sink only when it implements IMessageSink; otherwise header and
	/// progress notifications are dropped.
	/// </summary>
	public MimeMessage(object owner, object config) : base(config)
	{
		if ( owner is IMessageSink )
		{
			sink = (IMessageSink)owner;
		}
		this.Initialize();
	}

	/// <summary>
	/// Puts the options back to their defaults, then builds a fresh main part with no boundary or
	/// headers.
	/// </summary>
	private void Initialize()
	{
		coder = new Base64Coder(null, new object());
		this.currentAction = 0;
		this.lastAction = 0;
		boundaryPrefix = "boundary";
		maxParts = 100;
		dontQuoteBoundary = false;
		includeHeaders = false;
		allowBlankLineBeforeHeaders = false;
		headerBytes = ProviderBase.EmptyBytes;
		sourceData = ProviderBase.EmptyBytes;
		totalLength = 0;
		progressBase = 0;
		dontFoldHeaders = false;
		ignoreInvalidQPEncoding = false;
		leadingCrLf = true;
		tempFilePath = "";
		parts = new ObjectList2();
		inputStream = null;
		outputStream = null;
		requireVersionHeader = false;
		autoJapaneseCharset = false;
		allowMissingBoundary = false;
		sanitizeFilename = false;
		mainPart = CreateMainPart();
	}

	public void SetDontFoldHeaders(bool value)
	{
		dontFoldHeaders = value;
	}

	public bool GetDontFoldHeaders()
	{
		return dontFoldHeaders;
	}

	public bool GetAutoJapaneseCharset()
	{
		return autoJapaneseCharset;
	}

	public void SetAutoJapaneseCharset(bool value)
	{
		autoJapaneseCharset = value;
	}

	public bool GetAllowMissingBoundary()
	{
		return allowMissingBoundary;
	}

	public void SetAllowMissingBoundary(bool value)
	{
		allowMissingBoundary = value;
	}

	public bool GetSanitizeFilename()
	{
		return sanitizeFilename;
	}

	public void SetSanitizeFilename(bool value)
	{
		sanitizeFilename = value;
	}

	/// <summary>
	/// Handles configuration entries. When IsFlag() is true the entry is a read and the current
	/// value is returned as text; otherwise the value is stored and the method returns "". Names
	/// not handled here go to the base class.
	/// </summary>
	protected internal override string GetProperty(ConfigEntry entry)
	{
		if ( entry.NameEquals("TempFilePath") )
		{
			if ( entry.IsFlag() )
			{
				return GetTempFilePath();
			}
			else
			{
				SetTempFilePath(entry.GetValue());
			}
		}
		else if ( entry.NameEquals("MaxParts") )
		{
			if ( entry.IsFlag() )
			{
				return GetMaxParts().ToString() ?? "";
			}
			else
			{
				SetMaxParts(entry.AsInt());
			}
		}
		else if ( entry.NameEquals("IncludeHeaders") )
		{
			if ( entry.IsFlag() )
			{
				return ( includeHeaders ).ToString() ?? "";
			}
			else
			{
				includeHeaders = entry.AsBool();
			}
		}
		else if ( entry.NameEquals("RequireVersionHeader") )
		{
			if ( entry.IsFlag() )
			{
				return ( requireVersionHeader ).ToString() ?? "";
			}
			else
			{
				requireVersionHeader = entry.AsBool();
			}
		}
		else if ( entry.NameEquals("DontFoldHeaders") )
		{
			if ( entry.IsFlag() )
			{
				return ( GetDontFoldHeaders() ).ToString() ?? "";
			}
			else
			{
				SetDontFoldHeaders(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("FoldHeaders") )
		{
			// FoldHeaders is the inverse view of DontFoldHeaders; both read and write the same
			// field.
			if ( entry.IsFlag() )
			{
				return ( ! GetDontFoldHeaders() ).ToString() ?? "";
			}
			else
			{
				SetDontFoldHeaders(! entry.AsBool());
			}
		}
		else if ( entry.NameEquals("DontQuoteBoundary") )
		{
			if ( entry.IsFlag() )
			{
				return ( GetDontQuoteBoundary() ).ToString() ?? "";
			}
			else
			{
				SetDontQuoteBoundary(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("AllowBlankLineBeforeHeaders") )
		{
			if ( entry.IsFlag() )
			{
				return ( GetAllowBlankLineBeforeHeaders() ).ToString() ?? "";
			}
			else
			{
				SetAllowBlankLineBeforeHeaders(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("IgnoreInvalidQPEncoding") )
		{
			if ( entry.IsFlag() )
			{
				return ( ignoreInvalidQPEncoding ).ToString() ?? "";
			}
			else
			{
				ignoreInvalidQPEncoding = entry.AsBool();
			}
		}
		else if ( entry.NameEquals("AutoJapaneseCharset") )
		{
			if ( entry.IsFlag() )
			{
				return ( GetAutoJapaneseCharset() ).ToString() ?? "";
			}
			else
			{
				SetAutoJapaneseCharset(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("AllowMissingBoundary") )
		{
			if ( entry.IsFlag() )
			{
				return ( GetAllowMissingBoundary() ).ToString() ?? "";
			}
			else
			{
				SetAllowMissingBoundary(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("SanitizeFilename") )
		{
			if ( entry.IsFlag() )
			{
				return ( GetSanitizeFilename() ).ToString() ?? "";
			}
			else
			{
				SetSanitizeFilename(entry.AsBool());
			}
		}
		else if ( entry.NameEquals("AlternateCharsetNames") )
		{
			if ( entry.IsFlag() )
			{
				return ( alternateCharsetNames ) ;
			}
			else
			{
				// The raw value is kept as written, because ApplyHeaders splits it on ";" itself.
				alternateCharsetNames = entry.GetRawValue();
			}
		}
		else if ( entry.NameEquals("BodyOffset") && entry.IsFlag() )
		{
			// BodyOffset, PartsOffset and PartsLength are read-only. A write to them does not
			// match these branches and goes to the base class.
			return ( mainPart == null)?"" : mainPart.ContentOffset.ToString() ?? "";
		}
		else if ( entry.NameEquals("PartsOffset") && entry.IsFlag() )
		{
			// The qualifier is the part index. GetPart throws a MailProtocolException (202) for an
			// index out of range.
			MimePart2 part = GetPart(entry.GetQualifierInt());
			return ( part == null)?"" : part.StartOffset.ToString() ?? "";
		}
		else if ( entry.NameEquals("PartsLength") && entry.IsFlag() )
		{
			MimePart2 part = GetPart(entry.GetQualifierInt());
			// EndOffset holds the part's length counted from StartOffset, header block included,
			// not an absolute position.
			return ( part == null)?"" : part.EndOffset.ToString() ?? "" ;
		}
		else
		{
			return base.GetProperty(entry);
		}
		return "";
	}


	public void SetMaxParts(int value)
	{
		maxParts = value;
		// With a limit of -1 the list is never cut. Otherwise parts beyond the new limit are
		// passed to n.
		if ( (parts.Count > value) && (value != -1) )
		{
			parts.n(value);
		}
	}

	public int GetMaxParts()
	{
		return maxParts;
	}

	public void ClearParts()
	{
		parts.Clear();
		// The new main part also drops the old boundary and headers, so the next parse or write
		// starts from scratch.
		mainPart = CreateMainPart();
	}

	public void WriteMessage()
	{
		RunAction(3);
	}

	public void WriteMessageToMemory()
	{
		RunAction(4);
	}

	public void ClearMessage()
	{
		RunAction(5);
	}

	public void SetTempFilePath(string path)
	{
		tempFilePath = path ?? "";
	}

	public string GetTempFilePath()
	{
		return tempFilePath;
	}

	public string GetBoundary()
	{
		return mainPart.GetBoundary();
	}

	public void SetBoundary(string boundary)
	{
		mainPart.SetBoundary(boundary);
	}

	/// <summary>
	/// Returns the decoded main body. After a parse from a file (1) or from bytes (2), the main
	/// part's byte range is decoded into memory first. After any other action Content is returned
	/// unchanged. A decoding failure yields an empty array rather than an exception.
	/// </summary>
	public byte[] GetBodyBytes()
	{
		if ( lastAction != 2 && lastAction != 1 )
		{
			return mainPart.Content;
		}
		try
		{
			EncodePart(mainPart, false);
			return mainPart.Content;
		}
		catch ( MailProtocolException )
		{
			return ProviderBase.EmptyBytes;
		}
	}

	public string GetMainContentType()
	{
		return mainPart.GetHeaderBlock();
	}

	public bool GetDontQuoteBoundary()
	{
		return dontQuoteBoundary;
	}

	public void SetDontQuoteBoundary(bool value)
	{
		dontQuoteBoundary = value;
	}

	public bool GetAllowBlankLineBeforeHeaders()
	{
		return allowBlankLineBeforeHeaders;
	}

	public void SetAllowBlankLineBeforeHeaders(bool value)
	{
		allowBlankLineBeforeHeaders = value;
	}

	public ObjectList2 GetParts()
	{
		return parts;
	}

	public MimePart2 GetPart(int index)
	{
		if ( index < 0 || index >= parts.Count )
		{
			throw new MailProtocolException(202, "MIMEPart index was outside the bounds of the array.");
		}
		return (MimePart2)parts[index];
	}

	/// <summary>
	/// Decodes one parsed part, using the content range recorded by ParseMessage. The input is
	/// reopened according to lastAction. The result goes either to a temporary file under
	/// tempFilePath, whose path is passed to SetText, or into part.Content.
	/// </summary>
	public void EncodePart(MimePart2 part, bool toFile)
	{
		IStreamAdapter source = null;
		int startPosition = 0;

		try
		{
			bool closeSource = true;
			switch ( lastAction )
			{
			case 1:
				try
				{
					string fileName;
					// When State.Q() is non-empty it is passed to the byte-to-string conversion of
					// the stored file name; otherwise the default conversion is used.
					if (State.Q().Length > 0)
					{
						fileName = ByteSlicer.GetCharsetString(sourceData, State.Q() );
					}
					else
					{
						fileName = ByteSlicer.GetDefaultString(sourceData);
					}
					source = (IStreamAdapter)(Stream)new BufferedStreamAdapter((IStreamAdapter)(new FileReader(fileName)));
				}
				catch ( System.IO.IOException )
				{
					throw new MailProtocolException(303, "Could not open file \"" + ByteSlicer.GetDefaultString(mainPart.Content) + "\".");
				}
				break;
			case 2:
				source = new ByteArrayStream(sourceData);
				break;
			case 6:
				source = inputStream;
				try
				{
					// Remembers how many bytes were left before decoding, so finally can move the
					// caller's stream back to where it was.
					startPosition = inputStream.BytesLeft();
				}
				catch ( System.IO.IOException ) {}
				// The caller owns inputStream, so the LimitedStream is told not to close it.
				closeSource = false;
				break;
			}
			// Confines reads to the part's body: ContentLength bytes starting at ContentOffset.
			coder.InputStream = new LimitedStream(source, part.ContentOffset, part.ContentLength, closeSource);
			FileFormatDetector tempFile = null;
			if ( toFile )
			{
				try
				{
					tempFile = FileFormatDetector.V(tempFilePath);
					coder.OutputStream = (IStreamAdapter)(Stream)new BufferingStream((IStreamAdapter)(new FileBackedStream(tempFile)));
				}
				catch ( System.IO.IOException )
				{
					throw new MailProtocolException(306, "Could not create temporary file.");
				}
			}
			else
			{
				coder.OutputStream = new MemoryOutputStream();
			}
			try
			{
				// Encoding index 1 decodes quoted-printable, 2 decodes base64 and 5 decodes
				// uuencoding. Any other index is copied as-is in 64 KiB chunks.
				switch ( part.GetEncodingIndex() )
				{
				case 1:
					coder.DecodeQuotedPrintable(ignoreInvalidQPEncoding);
					break;
				case 2:
					coder.DecodeBase64();
					break;
				case 5:
					coder.UseUuencoding();
					coder.DecodeUuencoded();
					break;
				default:
					int count;
					byte[] buffer = new byte[65536];

					while ( ( count = coder.InputStream.Read(buffer)) > 0 ) 
					{
						coder.OutputStream.Write(buffer, 0, count);
					}
					break;
				} // end of switch
			}
			catch ( IOException )
			{
				throw new MailProtocolException(304, "Could not write to file.");
			}
			if ( toFile )
			{
				part.SetText(tempFile.L());
			}
			else
			{

				part.Content = ((MemoryOutputStream)coder.OutputStream).V();
			}
		}
		finally
		{
			// Input is closed unless it came from inputStream (action 6). Output is always closed,
			// and both coder streams are reset so the shared coder is ready for the next call.
			if ( coder.InputStream != null && 6 != lastAction )
			{
				try
				{
					coder.InputStream.Close();
				}
				catch ( IOException ) {}
			}
			if ( coder.OutputStream != null )
			{
				try
				{
					coder.OutputStream.Close();
				}
				catch ( IOException ) {}
			}
			if ( 6 == lastAction )
			{
				if (inputStream != null)
				{
					try
					{
						// Seek is relative, as in ParseMessage. If 1000 bytes were left before and
						// 400 after, this seeks by -600, which undoes the read.
						inputStream.Seek(( inputStream.BytesLeft() - startPosition ));
					}
					catch (System.IO.IOException) {}

				}
			}
			coder.InputStream = null;
			coder.OutputStream = null;
		}
	}



	public int GetPartLength(int index)
	{
		return GetPart(index).GetContentLength();
	}

	internal void ParseMessage(IStreamAdapter source, long length)
	{
		// Reads the header block, then splits the body at boundary lines. It records offsets into
		// parts instead of copying content. Progress covers 0–100 percent of length, and the
		// scanner's first delimiter is the blank line (CRLF CRLF) that ends a header block.
		ProgressStream3 progress = new ProgressStream3(source, length, 0, 100, this, SyncRoot);
		BoundaryScanStream scanner = new BoundaryScanStream(progress, ProviderBase.CrLfCrLf);
		// When no header text was supplied, the headers are read from the stream up to the blank
		// line, and a CRLF is appended so the last header line is terminated.
		if (headerBytes.Length == 0)
		{
			ByteBuffer buffer = new ByteBuffer();
			buffer.SetAllBytes(scanner.ReadAllBytes());
			buffer.AppendBytes(ProviderBase.CrLf);
			headerBytes = buffer.ToArray();
		}
		ApplyHeaders(mainPart);
		if ( requireVersionHeader )
		{
			ObjectList2 headers = mainPart.GetHeaders();
			string version = "";
			for ( int i = 0 ; (i) < (headers.Count) ; i++ )
			{
				HeaderEntry header = (HeaderEntry)(headers[i]);
				if ( header.e("MIME-Version") )
				{
					version = header.V();
					// Parenthesised comments are removed before the comparison, so "1.0
					// (generated)" is accepted as "1.0".
					version = RegexMatcher.ReplaceAllMatches(version, "(\\([^\\)]*\\))", "").Trim();
					break;
				}
			}
			if ( !version.Equals("1.0") )
			{
				throw new MailProtocolException(281, "Unknown MIME Version.");
			}
		}
		mainPart.ContentOffset = scanner.GetPosition();
		mainPart.StartOffset = scanner.GetPosition();
		// With no boundary the message has a single part: the main part, running from the end of
		// its headers to length.
		if (GetBoundary().Length == 0)
		{
			mainPart.ContentLength = ( length - mainPart.ContentOffset );
			mainPart.EndOffset = ( length - mainPart.StartOffset );
			parts.Add(mainPart);
		}
		else
		{
			scanner.SetDelimiterCheck(true);
			scanner.ResetBoundary(ByteSlicer.GetDefaultBytes("--" + GetBoundary()));
			scanner.ReadText(this.State);
			// The scanner stops after "--" plus the boundary. Subtracting boundary length + 2
			// leaves the preamble, so with boundary "abc" and a 10-byte preamble the position is
			// ContentOffset + 15 and the length is 10.
			mainPart.ContentLength = ( scanner.GetPosition() - mainPart.ContentOffset - ( GetBoundary().Length + 2 ) );

			string boundaryLine = "--" + GetBoundary();

			// The extra 2 covers the CRLF that comes before each boundary line and belongs to the
			// delimiter, not to the body. With boundary "abc" this is 7.
			int boundaryLineLength = boundaryLine.Length + 2;
			while (maxParts == -1 || parts.Count < maxParts)
			{
				scanner.SetDelimiterCheck(false);
				scanner.ResetBoundary(ProviderBase.CrLfCrLf);
				long partStart = scanner.GetPosition();
				byte[] line = scanner.ReadAllBytes();
				// When a blank line comes right after the boundary, the next block is read instead
				// and given a leading CRLF, so it is parsed as headers below.
				if ( line.Length == 0 && GetAllowBlankLineBeforeHeaders() )
				{
					line = scanner.ReadAllBytes();
					if ( line.Length != 0 && ByteBuffer.StartsWithBytes(line, ByteSlicer.GetDefaultBytes("--")) == false )
					{
						if ( ByteBuffer.StartsWithBytes(line, ProviderBase.CrLf) == false )
						{
							ByteBuffer prefixed = new ByteBuffer(ProviderBase.CrLf);
							prefixed.AppendBytes(line);
							line = prefixed.ToArray();
						}
					}
				}
				// A block starting with "--" is the tail of the closing delimiter "--boundary--",
				// which ends the parts.
				if ( ByteBuffer.StartsWithBytes(line, ByteSlicer.GetDefaultBytes("--")) )
				{
					break;
				}
				MimePart2 part = CreatePart();
				// The CRLF left over from the boundary line is stripped. partStart moves past it
				// so StartOffset points at the first header byte. A block without that CRLF is
				// treated as a part with no headers.
				if ( ByteBuffer.StartsWithBytes(line, ProviderBase.CrLf) )
				{
					ByteBuffer trimmed = new ByteBuffer();
					trimmed.SetBytes(line, 2, ( line.Length - 2 ));
					trimmed.AppendBytes(ProviderBase.CrLf);
					partStart += 2;
					headerBytes = trimmed.ToArray();
				}
				else
				{
					headerBytes = ProviderBase.EmptyBytes;
				}
				ApplyHeaders(part);
				part.StartOffset = partStart;
				part.ContentOffset = scanner.GetPosition();
				scanner.SetDelimiterCheck(true);
				scanner.ResetBoundary(ByteSlicer.ToBytes(boundaryLine));
				// If the stream ends before the next boundary, the part runs to the end and
				// parsing stops when AllowMissingBoundary is set; otherwise error 282 is thrown.
				if ( ! scanner.ReadUntilBoundary() )
				{
					if ( GetAllowMissingBoundary() )
					{
						part.ContentLength = ( scanner.GetPosition() - part.ContentOffset );
						part.EndOffset = ( scanner.GetPosition() - part.StartOffset );
						AddPart(part);
						break;
					}
					else
					{
						throw new MailProtocolException(282, "No MIME-boundary found.");
					}
				}
				part.ContentLength = ( scanner.GetPosition() - part.ContentOffset - boundaryLineLength );
				part.EndOffset = ( scanner.GetPosition() - part.StartOffset - boundaryLineLength );
				AddPart(part);
			} // end of while
		}
		try
		{
			// Seeks back by everything the scanner read, so the source's position is restored;
			// action 6 relies on this because its stream is not closed.
			source.Seek(-scanner.GetTotalRead());
		}
		catch ( System.IO.IOException ex )
		{
			throw new MailProtocolException(ex);
		}
	}

	protected internal MimePart2 CreateMainPart()
	{
		return new MimePart2(false, this);
	}

	protected internal MimePart2 CreatePart()
	{
		return new MimePart2(false, this);
	}

	/// <summary>
	/// Builds the "Name: value" lines for a part, each ending in CRLF. For the main part it first
	/// creates a boundary if none is set, defaults the content type to multipart/mixed, and puts
	/// MIME-Version: 1.0 at the front when it is missing.
	/// </summary>
	private string BuildHeaderText(MimePart2 part)
	{
		if ( part == mainPart )
		{
			if ( GetBoundary().Length == 0 )
			{
				// The boundary is boundaryPrefix followed by the encoded bytes of a random int
				// from the shared random.
				SetBoundary(boundaryPrefix + ByteSlicer.ToText(ByteSlicer.EncodeBytes(1, ByteSlicer.IntToBytes(random.Next()))));
			}
		}

		if ( part == mainPart && part.GetContentType().Equals("") )
		{
			part.ParseContentType("multipart/mixed");
		}
		CharBuilder builder = new CharBuilder();
		ObjectList2 headers = part.GetHeaders();
		if ( part == mainPart )
		{
			ObjectList2 mainHeaders = part.GetHeaders();
			if ( !HeaderParser.ContainsHeader(mainHeaders, "MIME-Version") )
			{
				mainHeaders.D(new HeaderEntry("MIME-Version", "1.0"), 0);
			}
		}
		for ( int i = 0 ; (i) < (headers.Count) ; i++ )
		{
			HeaderEntry header = (HeaderEntry)(headers[i]);
			string prefix = header.I() + ": ";
			// Header values are passed to State.x with a width of 70, or with int.MaxValue when
			// folding is turned off.
			if ( !dontFoldHeaders )
			{
				builder.hs(State.x(prefix, header.V(), 70));
			}
			else
			{
				builder.hs(State.x(prefix, header.V(), int.MaxValue));
			}
			builder.hs("\r\n");
		}
		return builder.r();
	}

	private void ApplyHeaders(MimePart2 part)
	{
		string headerText = State.KX(headerBytes);
		ObjectList2 headers = new ObjectList2();
		HeaderParser.ParseHeaders(headers, headerText);
		for ( int i = 0 ; (i) < (headers.Count) ; i++ )
		{
			HeaderEntry header = (HeaderEntry)(headers[i]);
			header.Q( State.Ku(header.V()) );
		}
		int partIndex;
		// The sink gets the index the part will have once it is added, which is the current count;
		// the main part is reported as -1.
		partIndex = parts.Count;
		if ( part == mainPart )
		{
			partIndex = -1;
		}
		for ( int i = 0 ; (i) < (headers.Count) ; i++ )
		{
			HeaderEntry header = (HeaderEntry)(headers[i]);
			NotifyPartHeader(partIndex, header.I(), ByteSlicer.GetDefaultBytes(header.V()));
		}
		part.LoadHeaders(headers, true, part == mainPart);
		string charset = part.GetStringContent();
		// Looks for the part's GetStringContent value, lower-cased and followed by ":", in the
		// pair list. For the entry "x-sjis:shift_jis" and value "X-SJIS", the charset is set to
		// "shift_jis". The search does not stop at a match, so the last matching entry wins.
		if ( alternateCharsetNames.Length > 0 && charset.Length > 0 && alternateCharsetNames.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(charset.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ":") )
		{
			string[] names = ByteSlicer.SplitAt(alternateCharsetNames, ";" , true);
			for ( int i = 0 ; (i) < (names.Length) ; i++ )
			{
				if ( names[i].ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(charset.ToLower(System.Globalization.CultureInfo.InvariantCulture) + ":", System.StringComparison.Ordinal) )
				{
					part.SetCharset(ByteSlicer.SubstringFrom(names[i], (charset.Length + 1)));
				}
			}
		}
	}

	private void WritePart(IStreamAdapter output, int index)
	{
		WritePartBody(output, GetPart(index));
	}

	/// <summary>
	/// Encodes one part's content onto output. The source is chosen in this order: the part's
	/// content stream, then the file named by its text content, then its in-memory content.
	/// </summary>
	private void WritePartBody(IStreamAdapter output, MimePart2 part)
	{
		try
		{
			IStreamAdapter source;
			if ( part.GetContentStream() != null )
			{
				source = part.GetContentStream();
			}
			else if ( ! ByteSlicer.IsEmpty(part.GetTextContent()) ) 
			{
				try
				{
					source = (IStreamAdapter)(Stream)new BufferedStreamAdapter((IStreamAdapter)(new FileReader(part.GetTextContent() )));
				}
				catch (System.IO.IOException )
				{
					throw new MailProtocolException(4, "Could not open file \"" + part.GetTextContent() + "\" for read.");
				}
			}
			else
			{
				source = new ByteArrayStream(part.Content);
			}

			int length = part.GetContentLength();
			// The long cast stops length * 100 from overflowing. With parts of 300 and 700 bytes,
			// totalLength is 1001, the first part gets 29 percent (0–29) and the second gets 69
			// (29–98).
			int share = (int)(( (long)length * 100 ) / totalLength);
			coder.InputStream = new ProgressStream3(source, length, progressBase, progressBase + share, this, SyncRoot);
			coder.OutputStream = output;

			progressBase += share;
			try
			{
				switch ( part.GetEncodingIndex() )
				{
				case 1:
					coder.EncodeQuotedPrintable();
					break;
				case 2:
					coder.EncodeBase64();
					break;
				// Encoding indexes other than 1 and 2 write the content unencoded, in 20000-byte
				// chunks.
				default:
					int count;
					byte[] buffer = new byte[20000];
					while ( ( count = coder.InputStream.Read(buffer)) > 0 )
					{
						coder.OutputStream.Write(buffer, 0, count);
					}
					break;
				}
			}
			catch ( IOException )
			{
				throw new MailProtocolException(304, "Could not write to file.");
			}
		}
		finally
		{
			// Only the input is closed here. The output belongs to WriteMessageTo's caller and is
			// closed by PerformAction.
			if ( coder.InputStream != null )
			{
				try
				{
					coder.InputStream.Close();
				}
				catch ( IOException ) {}
			}
			coder.InputStream = null;
			coder.OutputStream = null;
		}
	}

	private static void WriteBytes(IStreamAdapter output, byte[] data)
	{
		WriteBytes(output, data, 0, data.Length);
	}

	/// <summary>
	/// Any write failure, of any exception type, is reported as error 304.
	/// </summary>
	private static void WriteBytes(IStreamAdapter output, byte[] data, int offset, int count)
	{
		try
		{
			output.Write(data, offset, count);
		}
		catch ( Exception ex )
		{
			throw new MailProtocolException(ex, 304, "Could not write to file.");
		}
	}

	  private void WriteMessageTo(IStreamAdapter output)
	  {
		// Called even when the headers are not written, because it also creates the boundary that
		// the body lines below need.
		string headerText = BuildHeaderText(mainPart);
		if ( includeHeaders )
		{
			WriteBytes(output, ByteSlicer.ToBytes(headerText));
		}
		if ( parts.Count > 0 )
		{
			if ( leadingCrLf )
			{
				WriteBytes(output, ProviderBase.CrLf);
			}
			// The layout is: an optional CRLF, "--boundary", then for each part CRLF, headers, a
			// blank line, body, CRLF and "--boundary". A final "--" CRLF turns the last boundary
			// into the closing delimiter.
			byte[] boundary = ByteSlicer.ToBytes("--" + GetBoundary());
			WriteBytes(output, boundary);
			progressBase = 0;
			// Starting at 1 keeps WritePartBody's division from being by zero when every part is
			// empty.
			totalLength = 1;
			for ( int i = 0 ; (i) < (parts.Count) ; i++ )
			{
				totalLength += GetPartLength(i);
			}
			for ( int i = 0 ; (i) < (parts.Count) ; i++ )
			{
				MimePart2 part =  GetPart(i);
				WriteBytes(output, ProviderBase.CrLf);
				WriteBytes(output, ByteSlicer.ToBytes(BuildHeaderText(part)));
				WriteBytes(output, ProviderBase.CrLf);
				WritePart(output, i);
				WriteBytes(output, ProviderBase.CrLf);

				WriteBytes(output, boundary);
			}
			WriteBytes(output, ByteSlicer.ToBytes("--\r\n"));
		}
	}

	public void RunAction(int action)
	{
		PerformAction(action);
	}

	private void PerformAction(int action)
	{
		// Only the busy check and the claim are made under SyncRoot. The action itself runs
		// outside the lock, and finally sets currentAction back to 0.
		lock ( SyncRoot )
		{
			if ( currentAction != 0 )
			{
				throw new MailProtocolException(284, "Busy performing current action.");
			}
			currentAction = action;
		}
		IStreamAdapter input = null;
		IStreamAdapter output = null;
		try
		{
			switch ( action )
			{
			case 1:
				// Content and header text are taken from the current main part before ClearParts
				// replaces it, then Content is put back on the new main part so EncodePart can
				// find its source.
				sourceData = mainPart.Content;
				string fileName;
				if (State.Q().Length > 0)
				{
					headerBytes = ByteSlicer.GetCharsetBytes(GetMainContentType(), State.Q());
					fileName = ByteSlicer.GetCharsetString(sourceData, State.Q());
				}
				else
				{
					headerBytes = ByteSlicer.GetDefaultBytes(GetMainContentType());
					fileName = ByteSlicer.GetDefaultString(sourceData);
				}
				// For action 1 the main part's content is a file name; the file length from
				// FileFormatDetector gives the progress total.
				input = (IStreamAdapter)(Stream)new BufferedStreamAdapter((IStreamAdapter)(new FileReader(fileName) ));
				ClearParts();
				mainPart.Content = sourceData;
				ParseMessage(input, new FileFormatDetector(fileName).H());
				break;
			case 2:
				sourceData = mainPart.Content;
				if (State.Q().Length > 0)
				{
					headerBytes = ByteSlicer.GetCharsetBytes(GetMainContentType(), State.Q());
				}
				else
				{
					headerBytes = ByteSlicer.GetDefaultBytes(GetMainContentType());
				}
				input = new ByteArrayStream(mainPart.Content);
				ClearParts();
				mainPart.Content = sourceData;
				ParseMessage(input, sourceData.Length);
				break;
			case 6:
				sourceData = mainPart.Content;
				if (State.Q().Length > 0)
				{
					headerBytes = ByteSlicer.GetCharsetBytes(GetMainContentType(), State.Q());
				}
				else
				{
					headerBytes = ByteSlicer.GetDefaultBytes(GetMainContentType());
				}
				input = inputStream;
				ClearParts();
				mainPart.Content = sourceData;
				// The stream's remaining bytes are the message length, and parsing starts at its
				// current position.
				ParseMessage(input, input.BytesLeft());
				break;
			case 3:
				// Action 3 writes to the file whose name is held in the main part's content.
				// Action 4 replaces that content with the written bytes.
				output = (IStreamAdapter)(Stream)new BufferingStream((IStreamAdapter)(new FileBackedStream(ByteSlicer.GetDefaultString(mainPart.Content))));
				WriteMessageTo(output);
				break;
			case 4:
				output = new MemoryOutputStream();
				WriteMessageTo(output);
				mainPart.Content = ((MemoryOutputStream)output).V();
				break;
			case 7:
				output = outputStream;
				WriteMessageTo(output);
				break;
			case 5:
				ClearParts();
				break;
			}
		}
		catch ( System.IO.IOException )
		{
			// Any I/O error from opening or reading is reported as error 303.
			throw new MailProtocolException(303, "Could not open file.");
		}
		finally
		{
			// A stream from action 6 belongs to the caller and is left open.
			if ( input != null && 6 != action )
			{
				try
				{
					input.Close();
				}
				catch ( IOException ) {}
			}
			if ( output != null )
			{
				try
				{
					output.Close();
				}
				catch ( IOException ) {}
			}
			input = null;
			output = null;
			// Runs even when the action failed, so lastAction reflects the attempted action.
			lastAction = action;
			currentAction = 0;
		}
	}

	public void NotifyPartHeader(int partIndex, string name, byte[] value)
	{
		if ( sink != null )
		{
			sink.Handle(partIndex, name, value);
		}
	}

	public void NotifyProgress(int percent)
	{
		if ( sink != null )
		{
				sink.Begin(percent);
		}
	}

	public void AddPart(MimePart2 part)
	{
		parts.Add(part);
	}

	/// <summary>
	/// One static generator is shared by all instances for boundary values.
	/// </summary>
	private static System.Random random = new System.Random();

	// transport (MIME: MimePart2): the charset new parts take
	public string Fb()
	{
		return State.GetEncodeCharset();
	}
}

/* package-scope */
internal sealed class ProgressStream3 : IStreamAdapter
{
	private IStreamAdapter inner;
	private long totalLength;
	private int startPercent;
	private int endPercent;
	private long reportInterval;
	private object syncRoot;

	private MimeMessage owner;

	private long position = 0;
	private long lastReported = 0;

	/// <summary>
	/// Wraps a stream and maps the bytes read or written to percents from start to end of the
	/// owner's progress, sending updates through owner.NotifyProgress under lockObject.
	/// </summary>
	internal ProgressStream3(IStreamAdapter source, long length, int start, int end, MimeMessage message, object lockObject)
	{
		inner = source;
		totalLength = length;
		startPercent = start;
		endPercent = end;
		owner = message;
		syncRoot = lockObject;
		// Bytes per percent step. For 10,000 bytes over 0–100, a report follows every 100 bytes or
		// so. An empty or reversed range uses a fixed 1,000,000 bytes.
		reportInterval = end > start ? totalLength / ( end - start ) : 1000000L;
	}

	private void ReportProgress(int count)
	{
		position += count;
		if ( position - lastReported > reportInterval )
		{
			lock ( syncRoot )
			{
				// Percent is start + position × range / total, so 5,000 of 10,000 bytes in a 20–60
				// range reports 40. A zero total skips the report.
				if (totalLength != 0) owner.NotifyProgress(startPercent + (int)((position * (endPercent - startPercent)) / totalLength));
				lastReported = position;
			}
		}
	}

	public override int ReadByte()
	{
		int value = inner.ReadByte();
		ReportProgress(1);
		return value;
	}

	public override int Read(byte[] buffer)
	{
		int count = inner.Read(buffer);
		ReportProgress(count);
		return count;
	}

	public override int Write(byte[] buffer, int offset, int length)
	{
		int count = inner.Write(buffer, offset, length);
		ReportProgress(count);
		return count;
	}

	public override long Seek(long offset)
	{
		long result = inner.Seek(offset);
		// A relative seek also moves the counted position, so seeking back lowers it.
		position += offset;
		return result;
	}

	public override void Close()
	{
		inner.Close();
	}
}
}
