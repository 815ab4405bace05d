/*
 * Reads a MIME message from a file, a byte buffer or a seekable stream and splits it into parts,
 * and builds a MIME message from its parts into a file, a buffer or a stream. Each public read or
 * save call goes through RunAction or RunActionAsync to ExecuteAction, which parses with
 * ParseStream or builds with InternallyBuildMime. Parsing records only offsets and lengths for
 * each part. DecodePart later reopens the source named by lastAction and decodes one part's body
 * on demand. The rootPart, the parts list, the shared coder and the headerBytes scratch field are
 * state used by all these methods, so a read or save action is expected to finish before a part is
 * decoded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
  internal sealed class MimeReader : ExpectClient
  {
    /// <summary>
    /// Action codes kept in currentAction and lastAction. Only the values handled by the switches
    /// in ExecuteAction have any effect.
    /// </summary>
    private const int ActionNone = 0;
    private const int ActionReadFile = 1;
    private const int ActionReadMemory = 2;
    private const int ActionSaveFile = 3;
    private const int ActionSaveBuffer = 4;
    private const int ActionClearParts = 5;
    private const int ActionReadStream = 6;
    private const int ActionWriteStream = 7;

    /// <summary>
    /// A single static generator shared by every instance, used only to make up a boundary when the
    /// root part has none.
    /// </summary>
    private static Random random = new Random();

    /// <summary>
    /// The coder's N (source) and gzl (sink) fields are set at the start of each decode or body
    /// write and set back to null in its finally block, so only one such operation can use it at a
    /// time.
    /// </summary>
    private CryptoStream coder = null;
    /// <summary>
    /// currentAction is ActionNone except while ExecuteAction runs, which lets a second action be
    /// refused as busy. lastAction keeps the last action run, and DecodePart uses it to pick the
    /// source to reopen.
    /// </summary>
    private int currentAction = ActionNone;
    private int lastAction = ActionNone;
    private string boundaryPrefix = "boundary";
    /// <summary>
    /// -1 means no limit, both in the parse loop and in SetMaxParts.
    /// </summary>
    private int maxParts = 100;
    private bool dontQuoteBoundary = false;
    private bool includeHeaders = false;
    private bool allowBlankLine = false;
    /// <summary>
    /// Header text that ParsePartHeaders parses next. ParseStream refills it for each part before
    /// it parses that part's headers.
    /// </summary>
    private byte[] headerBytes = Defaults.bbw;
    /// <summary>
    /// Copy of rootPart.gza taken at the start of a read action, because ClearParts replaces
    /// rootPart. It is either a file name or raw message bytes, depending on lastAction.
    /// </summary>
    private byte[] savedData = Defaults.bbw;
    /// <summary>
    /// totalLength and progress are used only while building, to share the 0 to 100 progress range
    /// among parts by their size.
    /// </summary>
    private long totalLength = 0;
    private int progress = 0;
    private bool dontFoldHeaders = false;
    private bool ignoreInvalidQPEncoding = false;
    private bool leadingLineBreak = true;
    private string tempFilePath = "";
    private ObjectList parts = new ObjectList();
    private MimePart rootPart = null;
    private BodyStream inputStream = null;
    private BodyStream outputStream = null;
    private IStreamHandler handler = null;
    private bool requireVersionHeader = false;
    private bool autoJapaneseCharset = false;
    private bool allowMissingBoundary = false;
    private bool sanitizeFilename = false;
    private string alternateCharsetNames = "";

    /// <summary>
    /// The handler is set only when msgFlags implements IStreamHandler. Otherwise it stays null and
    /// NotifyData and NotifyProgress do nothing.
    /// </summary>
    public MimeReader(object msgFlags, object config) : base(config)
    {
      if (msgFlags is IStreamHandler)
        handler = (IStreamHandler)msgFlags;
      Reset();
    }

    private void Reset()
    {
      // Reset brings every option back to its default, drops all parts, and creates a new root
      // part so that rootPart is never null after construction.
      coder = new CryptoStream(null, new object());
      currentAction = ActionNone;
      lastAction = ActionNone;
      boundaryPrefix = "boundary";
      maxParts = 100;
      dontQuoteBoundary = false;
      includeHeaders = false;
      allowBlankLine = false;
      headerBytes = Defaults.bbw;
      savedData = Defaults.bbw;
      totalLength = 0L;
      progress = 0;
      dontFoldHeaders = false;
      ignoreInvalidQPEncoding = false;
      leadingLineBreak = true;
      tempFilePath = "";
      parts = new ObjectList();
      inputStream = null;
      outputStream = null;
      requireVersionHeader = false;
      autoJapaneseCharset = false;
      allowMissingBoundary = false;
      sanitizeFilename = false;
      rootPart = CreatePart();
    }

    public async Task ResetAsync()
    {
      Reset();
    }

    public void SetDontFoldHeaders(bool value)
    {
      dontFoldHeaders = value;
    }

    public bool GetDontFoldHeaders()
    {
      return dontFoldHeaders;
    }

    public bool GetThreadUiCulture()
    {
      // Returns the AutoJapaneseCharset flag. The AutoJapaneseCharset option in HandleOptionAsync
      // reads it through this method.
      return autoJapaneseCharset;
    }

    public void SetAutoJapaneseCharset(bool value)
    {
      autoJapaneseCharset = value;
    }

    public bool GetTimeout()
    {
      // Returns the AllowMissingBoundary flag. ParseStream calls this method to decide whether a
      // part without a closing boundary is accepted.
      return allowMissingBoundary;
    }

    public void SetAllowMissingBoundary(bool value)
    {
      allowMissingBoundary = value;
    }

    public bool GetRecordFileName()
    {
      // Returns the SanitizeFilename flag. The SanitizeFilename option reads it through this
      // method.
      return sanitizeFilename;
    }

    public void SetSanitizeFilename(bool value)
    {
      sanitizeFilename = value;
    }

    protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry)
    {
      // Each option works the same way. A key with no value returns the current setting as text,
      // and a key with a value stores it and falls through to the final return of "". The option
      // names are matched through entry.MatchesKey.
      if (entry.MatchesKey("TempFilePath"))
      {
        if (entry.IsKeyOnly())
          return GetTempFilePath();
        else
          SetTempFilePath(entry.RawValue());
      }
      else if (entry.MatchesKey("MaxParts"))
      {
        if (entry.IsKeyOnly())
          return GetMaxParts().ToString() ?? "";
        else
          SetMaxParts(entry.AsInt());
      }
      else if (entry.MatchesKey("IncludeHeaders"))
      {
        if (entry.IsKeyOnly())
          return includeHeaders.ToString() ?? "";
        else
          includeHeaders = entry.AsBool();
      }
      else if (entry.MatchesKey("RequireVersionHeader"))
      {
        if (entry.IsKeyOnly())
          return requireVersionHeader.ToString() ?? "";
        else
          requireVersionHeader = entry.AsBool();
      }
      else if (entry.MatchesKey("DontFoldHeaders"))
      {
        if (entry.IsKeyOnly())
          return GetDontFoldHeaders().ToString() ?? "";
        else
          SetDontFoldHeaders(entry.AsBool());
      }
      else if (entry.MatchesKey("FoldHeaders"))
      {
        // FoldHeaders is the inverse view of DontFoldHeaders: reading it returns the negated flag,
        // and setting it stores the negation.
        if (entry.IsKeyOnly())
          return (!GetDontFoldHeaders()).ToString() ?? "";
        else
          SetDontFoldHeaders(!(entry.AsBool()));
      }
      else if (entry.MatchesKey("DontQuoteBoundary"))
      {
        if (entry.IsKeyOnly())
          return GetDontQuoteBoundary().ToString() ?? "";
        else
          SetDontQuoteBoundary(entry.AsBool());
      }
      else if (entry.MatchesKey("AllowBlankLineBeforeHeaders"))
      {
        if (entry.IsKeyOnly())
          return GetAllowBlankLine().ToString() ?? "";
        else
          SetAllowBlankLine(entry.AsBool());
      }
      else if (entry.MatchesKey("IgnoreInvalidQPEncoding"))
      {
        if (entry.IsKeyOnly())
          return ignoreInvalidQPEncoding.ToString() ?? "";
        else
          ignoreInvalidQPEncoding = entry.AsBool();
      }
      else if (entry.MatchesKey("AutoJapaneseCharset"))
      {
        if (entry.IsKeyOnly())
          return GetThreadUiCulture().ToString() ?? "";
        else
          SetAutoJapaneseCharset(entry.AsBool());
      }
      else if (entry.MatchesKey("AllowMissingBoundary"))
      {
        if (entry.IsKeyOnly())
          return GetTimeout().ToString() ?? "";
        else
          SetAllowMissingBoundary(entry.AsBool());
      }
      else if (entry.MatchesKey("SanitizeFilename"))
      {
        if (entry.IsKeyOnly())
          return GetRecordFileName().ToString() ?? "";
        else
          SetSanitizeFilename(entry.AsBool());
      }
      else if (entry.MatchesKey("AlternateCharsetNames"))
      {
        // Expected in the form "name:alternate;name2:alternate2". ParsePartHeaders looks up each
        // part's qE() value in it.
        if (entry.IsKeyOnly())
          return alternateCharsetNames;
        else
          alternateCharsetNames = entry.Value();
      }
      else if (entry.MatchesKey("BodyOffset") && entry.IsKeyOnly())
        return ((null == rootPart) ? "" : rootPart.K.ToString() ?? "");
      else if (entry.MatchesKey("PartsOffset") && entry.IsKeyOnly())
      {
        // GetPart throws MailException 202 for an index out of range, so the null checks here only
        // cover a null list entry.
        MimePart offsetPart = GetPart(entry.ParsedIndex());
        return ((null == offsetPart) ? "" : offsetPart.gzf.ToString() ?? "");
      }
      else if (entry.MatchesKey("PartsLength") && entry.IsKeyOnly())
      {
        MimePart lengthPart = GetPart(entry.ParsedIndex());
        return ((null == lengthPart) ? "" : lengthPart.gzg.ToString() ?? "");
      }
      else
        return await base.HandleOptionAsync(entry);

      return "";
    }

    public void SetMaxParts(int value)
    {
      // With value -1 the list is left alone. Otherwise, when more parts are held than the new
      // limit allows, parts.T is called with the limit.
      maxParts = value;
      if (((parts.Count > value) && (value != -1)))
        parts.T(value);
    }

    public int GetMaxParts()
    {
      return maxParts;
    }

    public void ClearParts()
    {
      parts.Clear();
      // A new root part is created rather than emptied, which drops the root's boundary, headers
      // and gza along with the children.
      rootPart = CreatePart();
    }

    public async Task<byte[]> GetPartBytesAsync(int index)
    {
      return await GetPart(index).tv();
    }

    public async Task<string> GetPartTextAsync(int index)
    {
      return await GetPartBodyAsync(index);
    }

    public async Task WritePartDataAsync(int index, BodyStream output)
    {
      await GetPart(index).Xw(output);
    }

    public async Task Release()
    {
      // Release runs the read-from-file action, which takes the file name from the root part's
      // gza.
      await RunActionAsync(ActionReadFile);
    }

    public async Task ReadFromMemoryAsync()
    {
      await RunActionAsync(ActionReadMemory);
    }

    public async Task SetInputStreamAsync(BodyStream input)
    {
      try
      {
        // qR() must return true for the stream to be accepted. Both a false result and an
        // IOException while checking become MailException 290, and inputStream is left unchanged.
        if (!input.qR())
          throw new MailException(290, "InputStream must have seeking enabled.");
      }
      catch (IOException ex)
      {
        throw new MailException(ex, 290, "InputStream must have seeking enabled.");
      }
      inputStream = input;
      // The stream is stored before the action runs because ExecuteAction reads it from the
      // inputStream field.
      await RunActionAsync(ActionReadStream);
    }

    public async Task SaveToFileAsync()
    {
      await RunActionAsync(ActionSaveFile);
    }

    public async Task SaveToBufferAsync()
    {
      await RunActionAsync(ActionSaveBuffer);
    }

    public async Task SetOutputStreamAsync(BodyStream output)
    {
      outputStream = output;
      await RunActionAsync(ActionWriteStream);
    }

    public async Task ClearPartsAsync()
    {
      await RunActionAsync(ActionClearParts);
    }

    public void ClearPartsAction()
    {
      RunAction(ActionClearParts);
    }

    public void SetTempFilePath(string value)
    {
      tempFilePath = StringUtil.EmptyIfNull(value);
    }

    public string GetTempFilePath()
    {
      return tempFilePath;
    }

    public string GetBoundary()
    {
      return rootPart.U();
    }

    public void SetBoundary(string value)
    {
      rootPart.n(value);
    }

    public byte[] GetOutputBytes()
    {
      // Only after a file or memory read does the root need decoding. After any other action gza
      // is returned as it stands, for example the bytes built by SaveToBuffer.
      if (((lastAction != ActionReadMemory) && (lastAction != ActionReadFile)))
        return rootPart.gza;
      try
      {
        // Decodes the whole root part into gza. A MailException while decoding gives Defaults.bbw
        // instead of an exception.
        DecodePart(rootPart, false);
        return rootPart.gza;
      }
      catch (MailException)
      {
        return Defaults.bbw;
      }
    }

    public string GetContentType()
    {
      return rootPart.tq();
    }

    public bool GetDontQuoteBoundary()
    {
      return dontQuoteBoundary;
    }

    public void SetDontQuoteBoundary(bool value)
    {
      dontQuoteBoundary = value;
    }

    public bool GetAllowBlankLine()
    {
      return allowBlankLine;
    }

    public void SetAllowBlankLine(bool value)
    {
      allowBlankLine = value;
    }

    public ObjectList GetParts()
    {
      return parts;
    }

    public MimePart GetPart(int index)
    {
      // Valid indexes are 0 to parts.Count - 1. Negative or too large values throw MailException
      // 202.
      if (((index < 0) || (index >= parts.Count)))
        throw new MailException(202, "MIMEPart index was outside the bounds of the array.");
      return (MimePart)parts[index];
    }

    /// <summary>
    /// Decodes one part's body by reopening the source of the last read action and reading the
    /// range given by part.K and part.gze. The result goes to a temporary file when writeToTempFile
    /// is set, and into part.gza otherwise.
    /// </summary>
    public void DecodePart(MimePart part, bool writeToTempFile)
    {
      BodyStream inFile = null;
      int initialPosition = 0;
      try
      {
        bool shouldClose = true;
        FileInfoHelper tempFile;
        // If lastAction is not one of the three read actions, inFile stays null and the
        // PartDecoder gets a null source.
        switch (lastAction)
        {
          case ActionReadFile:
            try
            {
              // savedData holds the file name here, because ExecuteAction copied rootPart.gza into
              // it. The name is decoded with bcj.G() when that is not empty, and with the default
              // encoding otherwise.
              string s;
              if ((bcj.G().Length > 0))
                s = StringUtil.GetCharsetString(savedData, bcj.G());
              else
                s = ByteSlicer.GetDefaultString(savedData);

              inFile = new StreamWrapper(new FileReadStream(s));
            }
            catch (IOException)
            {
              // An IOException while opening the file becomes MailException 303.
              throw new MailException(303, "Could not open file \"" + ByteSlicer.GetDefaultString(rootPart.gza) + "\".");
            }
            break;
          case ActionReadMemory:
            inFile = new ByteArrayContent(savedData);
            break;
          case ActionReadStream:
            // The caller's stream is reused rather than reopened. Its qN() value is recorded first
            // so the finally block can move it by the difference afterwards, and shouldClose is
            // false so the decoder does not close it.
            inFile = inputStream;
            try
            {
              initialPosition = inputStream.qN();
            }
            catch (IOException)
            {
            }
            shouldClose = false;
            break;
        }
        coder.N = new PartDecoder(inFile, part.K, part.gze, shouldClose);
        tempFile = null;
        if (writeToTempFile)
        {
          try
          {
            // The temporary file is made from tempFilePath. An IOException here becomes
            // MailException 306 before any decoding starts.
            tempFile = FileInfoHelper.n(tempFilePath);
            coder.gzl = new StreamAdapter(new FileSink(tempFile));
          }
          catch (IOException)
          {
            throw new MailException(306, "Could not create temporary file.");
          }
        }
        else
          coder.gzl = new ByteCollector();

        try
        {
          // part.r() picks how the body is decoded. Values 1, 2 and 5 call coder methods, and
          // value 5 calls two of them in order. Any other value copies bytes unchanged in chunks
          // of 65536.
          switch (part.r())
          {
            case 1:
              coder.Xf(ignoreInvalidQPEncoding);
              break;
            case 2:
              coder.QM();
              break;
            case 5:
              coder.QC();
              coder.Cx();
              break;
            default:
              {
                int cnt;
                byte[] b = new byte[65536];
                // Read returns 0 at the end of the range, which ends the copy loop.
                while ((cnt = coder.N.Read(b)) > 0)
                  coder.gzl.s(b, 0, cnt);
              }
              break;
          }
        }
        catch (IOException)
        {
          // Any IOException from reading or writing the body becomes MailException 304.
          throw new MailException(304, "Could not write to file.");
        }

        if (writeToTempFile)
          part.XE(tempFile.T());
        else
          part.gza = ((ByteCollector)coder.gzl).o();
      }
      finally
      {
        // For the stream action, the caller's stream is not flushed here, because it is not owned
        // by this method.
        if (((null != coder.N) && (ActionReadStream != lastAction)))
        {
          try
          {
            coder.N.Flush();
          }
          catch (IOException)
          {
          }
        }
        if ((null != coder.gzl))
        {
          try
          {
            coder.gzl.Flush();
          }
          catch (IOException)
          {
          }
        }
        // Skip is called with the change in inputStream.qN() since decoding started. Errors are
        // ignored so that cleanup always completes.
        if ((ActionReadStream == lastAction))
        {
          if ((null != inputStream))
          {
            try
            {
              inputStream.Skip((long)(inputStream.qN() - initialPosition));
            }
            catch (IOException)
            {
            }
          }
        }
        // Clearing both coder fields releases the source and sink and leaves the coder ready for
        // the next decode or body write.
        coder.N = null;
        coder.gzl = null;
      }
    }

    /// <summary>
    /// Async twin of DecodePart. It has the same source choice, error codes, cleanup and result
    /// handling, but awaits the coder and the stream operations.
    /// </summary>
    public async Task DecodePartAsync(MimePart part, bool writeToTempFile)
    {
      BodyStream inFile = null;
      int initialPosition = 0;
      try
      {
        bool shouldClose = true;
        FileInfoHelper tempFile;
        switch (lastAction)
        {
          case ActionReadFile:
            try
            {
              string s;
              if ((bcj.G().Length > 0))
                s = StringUtil.GetCharsetString(savedData, bcj.G());
              else
                s = ByteSlicer.GetDefaultString(savedData);

              inFile = new StreamWrapper(new FileReadStream(s));
            }
            catch (IOException)
            {
              throw new MailException(303, "Could not open file \"" + ByteSlicer.GetDefaultString(rootPart.gza) + "\".");
            }
            break;
          case ActionReadMemory:
            inFile = new ByteArrayContent(savedData);
            break;
          case ActionReadStream:
            inFile = inputStream;
            try
            {
              initialPosition = inputStream.qN();
            }
            catch (IOException)
            {
            }
            shouldClose = false;
            break;
        }
        coder.N = new PartDecoder(inFile, part.K, part.gze, shouldClose);
        tempFile = null;
        if (writeToTempFile)
        {
          try
          {
            tempFile = FileInfoHelper.n(tempFilePath);
            coder.gzl = new StreamAdapter(new FileSink(tempFile));
          }
          catch (IOException)
          {
            throw new MailException(306, "Could not create temporary file.");
          }
        }
        else
          coder.gzl = new ByteCollector();

        try
        {
          switch (part.r())
          {
            case 1:
              await coder.XQ(ignoreInvalidQPEncoding);
              break;
            case 2:
              await coder.QA();
              break;
            case 5:
              await coder.Qb();
              await coder.CP();
              break;
            default:
              {
                int cnt;
                byte[] b = new byte[65536];
                // ReadAsync returning 0 ends the copy, as in the synchronous version.
                while ((cnt = await coder.N.ReadAsync(b)) > 0)
                  await coder.gzl.T(b, 0, cnt);
              }
              break;
          }
        }
        catch (IOException)
        {
          throw new MailException(304, "Could not write to file.");
        }

        if (writeToTempFile)
          part.XE(tempFile.T());
        else
          part.gza = ((ByteCollector)coder.gzl).o();
      }
      finally
      {
        if (((null != coder.N) && (ActionReadStream != lastAction)))
        {
          try
          {
            coder.N.Flush();
          }
          catch (IOException)
          {
          }
        }
        if ((null != coder.gzl))
        {
          try
          {
            coder.gzl.Flush();
          }
          catch (IOException)
          {
          }
        }
        if ((ActionReadStream == lastAction))
        {
          if ((null != inputStream))
          {
            try
            {
              inputStream.Skip((long)(inputStream.qN() - initialPosition));
            }
            catch (IOException)
            {
            }
          }
        }
        coder.N = null;
        coder.gzl = null;
      }
    }

    /// <summary>
    /// Returns the awaited result of td() on the part. GetPartTextAsync gives the same value.
    /// </summary>
    public async Task<string> GetPartBodyAsync(int index)
    {
      return await GetPart(index).td();
    }

    public int GetPartLength(int index)
    {
      return GetPart(index).th();
    }

    /// <summary>
    /// Parses the message in input, len bytes long, into rootPart and the parts list. Offsets are
    /// positions in the stream and are kept on each part as K, gzf, gze and gzg, and no body bytes
    /// are copied. The delimited reader switches between the header terminator and the boundary as
    /// it moves through the message.
    /// </summary>
    internal void ParseStream(BodyStream input, long len)
    {
      // Reports progress from 0 to 100 through this instance while the input is read.
      ProgressStream progressStream = new ProgressStream(input, len, 0, 100, this, ((Defaults)this).t);
      DelimitedStream inStream = new DelimitedStream(progressStream, Defaults.HeaderTerminator);

      // When the read action preset no header text, the root headers are taken from the stream
      // itself: everything up to Defaults.HeaderTerminator, with Defaults.CrLfBytes appended.
      if ((headerBytes.Length == 0))
      {
        ByteBuffer2 tbs = new ByteBuffer2();
        tbs.SetAll(inStream.ReadAllBytes());
        tbs.Append(Defaults.CrLfBytes);
        headerBytes = tbs.ToArray();
      }

      ParsePartHeaders(rootPart);

      // Parenthesised comments are removed before the check. For example "1.0 (generated)" becomes
      // "1.0" and passes. If no MIME-Version header is present, version stays "" and MailException
      // 281 is thrown.
      if (requireVersionHeader)
      {
        ObjectList mimeHeaders = rootPart.tt();
        string version = "";
        for (int x = 0; x < mimeHeaders.Count; x++)
        {
          NameValueEntry curHdr = (NameValueEntry)mimeHeaders[x];
          if (curHdr.Matches("MIME-Version"))
          {
            version = curHdr.GetValue();
            version = RegexPattern.ReplacePattern(version, @"(\([^\)]*\))", "").Trim();
            break;
          }
        }
        if (!version.Equals("1.0"))
          throw new MailException(281, "Unknown MIME Version.");
      }

      // The root's body and part offsets both start right after its headers. BodyOffset reports K.
      rootPart.K = inStream.GetPosition();
      rootPart.gzf = inStream.GetPosition();
      // Without a boundary the message is a single part. The root covers everything from its
      // offset to len, for example 500 - 120 = 380, and is the only entry in the list.
      if ((GetBoundary().Length == 0))
      {
        rootPart.gze = len - rootPart.K;
        rootPart.gzg = len - rootPart.gzf;
        parts.Add(rootPart);
      }
      else
      {
        inStream.SetWholeWord(true);
        inStream.SetDelimiter(ByteSlicer.GetDefaultBytes("--" + GetBoundary()));
        // Skips the preamble up to the first "--" + boundary delimiter. The root's gze is the
        // preamble length, which is the position minus K minus the delimiter length.
        inStream.ReadString(bcj);
        rootPart.gze = inStream.GetPosition() - rootPart.K - (GetBoundary().Length + 2);

        string boundaryLine = "--" + GetBoundary();
        // boundaryLength is the delimiter plus two more bytes. With boundary "abc", boundaryLine
        // is "--abc" (5 bytes) and boundaryLength is 7.
        int boundaryLength = boundaryLine.Length + 2;

        // Reads one child part on each pass until maxParts is reached. The loop never stops on the
        // count when maxParts is -1.
        while ((maxParts == -1) || (parts.Count < maxParts))
        {
          inStream.SetWholeWord(false);
          inStream.SetDelimiter(Defaults.HeaderTerminator);
          long lbPos = inStream.GetPosition();
          byte[] sb = inStream.ReadAllBytes();
          // With AllowBlankLineBeforeHeaders, an empty header block is read past once. The next
          // block gets Defaults.CrLfBytes put in front unless it starts with "--" or already
          // starts with them.
          if ((sb.Length == 0 && GetAllowBlankLine()))
          {
            sb = inStream.ReadAllBytes();
            if ((sb.Length > 0 && !ByteBuffer2.StartsWith(sb, ByteSlicer.GetDefaultBytes("--"))))
            {
              if (!ByteBuffer2.StartsWith(sb, Defaults.CrLfBytes))
              {
                ByteBuffer2 tb = new ByteBuffer2(Defaults.CrLfBytes);
                tb.Append(sb);
                sb = tb.ToArray();
              }
            }
          }

          // A block starting with "--" is the tail of the closing delimiter ("--boundary--"), so
          // the list is complete.
          if (ByteBuffer2.StartsWith(sb, ByteSlicer.GetDefaultBytes("--")))
            break;
          MimePart curPart = CreateChildPart();
          // The leading CRLF bytes left after the delimiter are removed from the header text, and
          // lbPos moves past them so the part offset points at the first header byte. A block
          // without them is treated as having no headers.
          if (ByteBuffer2.StartsWith(sb, Defaults.CrLfBytes))
          {
            ByteBuffer2 tbs = new ByteBuffer2();
            tbs.Assign(sb, 2, sb.Length - 2);
            tbs.Append(Defaults.CrLfBytes);
            lbPos += 2L;
            headerBytes = tbs.ToArray();
          }
          else
            headerBytes = Defaults.bbw;

          ParsePartHeaders(curPart);

          // gzf is where the part's headers start (PartsOffset), and K is where its body starts,
          // just after the header terminator.
          curPart.gzf = lbPos;
          curPart.K = inStream.GetPosition();
          inStream.SetWholeWord(true);
          inStream.SetDelimiter(StringUtil.Pd(boundaryLine));
          // Looks ahead for the next "--" + boundary.
          if (!inStream.IsDelimiter())
          {
            // When no delimiter is found and the AllowMissingBoundary flag is set, the part runs
            // to the current position with nothing subtracted. It is kept as the last part.
            if (GetTimeout())
            {
              curPart.gze = inStream.GetPosition() - curPart.K;
              curPart.gzg = inStream.GetPosition() - curPart.gzf;
              AddPart(curPart);
              break;
            }
            throw new MailException(282, "No MIME-boundary found.");
          }
          // The delimiter and its two extra bytes are not counted as body. For example, with K =
          // 50, gzf = 10, position 120 and boundaryLength 7, gze = 63 and gzg = 103.
          curPart.gze = inStream.GetPosition() - curPart.K - boundaryLength;
          curPart.gzg = inStream.GetPosition() - curPart.gzf - boundaryLength;
          AddPart(curPart);
        }
      }

      try
      {
        // Calls Skip with the negated count of bytes the delimited reader fetched, which moves the
        // input back by that many bytes. An IOException becomes a MailException.
        input.Skip(-inStream.GetBytesFetched());
      }
      catch (IOException ioe)
      {
        throw new MailException(ioe);
      }
    }

    /// <summary>
    /// Async twin of ParseStream. It runs the same steps and offset arithmetic, with the stream
    /// reads, delimiter changes and lookahead awaited.
    /// </summary>
    internal async Task ParseStreamAsync(BodyStream input, long len)
    {
      ProgressStream progressStream = new ProgressStream(input, len, 0, 100, this, ((Defaults)this).t);
      DelimitedStream inStream = new DelimitedStream(progressStream, Defaults.HeaderTerminator);

      if ((headerBytes.Length == 0))
      {
        ByteBuffer2 tbs = new ByteBuffer2();
        tbs.SetAll(await inStream.ReadAllBytesAsync());
        tbs.Append(Defaults.CrLfBytes);
        headerBytes = tbs.ToArray();
      }

      ParsePartHeaders(rootPart);

      if (requireVersionHeader)
      {
        ObjectList mimeHeaders = rootPart.tt();
        string version = "";
        for (int x = 0; x < mimeHeaders.Count; x++)
        {
          NameValueEntry curHdr = (NameValueEntry)mimeHeaders[x];
          if (curHdr.Matches("MIME-Version"))
          {
            version = curHdr.GetValue();
            version = RegexPattern.ReplacePattern(version, @"(\([^\)]*\))", "").Trim();
            break;
          }
        }
        if (!version.Equals("1.0"))
          throw new MailException(281, "Unknown MIME Version.");
      }

      rootPart.K = inStream.GetPosition();
      rootPart.gzf = inStream.GetPosition();
      if ((GetBoundary().Length == 0))
      {
        rootPart.gze = len - rootPart.K;
        rootPart.gzg = len - rootPart.gzf;
        parts.Add(rootPart);
      }
      else
      {
        inStream.SetWholeWord(true);
        await inStream.SetDelimiterAsync(ByteSlicer.GetDefaultBytes("--" + GetBoundary()));
        await inStream.ReadStringAsync(bcj);
        rootPart.gze = inStream.GetPosition() - rootPart.K - (GetBoundary().Length + 2);

        string boundaryLine = "--" + GetBoundary();
        int boundaryLength = boundaryLine.Length + 2;

        while ((maxParts == -1) || (parts.Count < maxParts))
        {
          inStream.SetWholeWord(false);
          await inStream.SetDelimiterAsync(Defaults.HeaderTerminator);
          long lbPos = inStream.GetPosition();
          byte[] sb = await inStream.ReadAllBytesAsync();
          if ((sb.Length == 0 && GetAllowBlankLine()))
          {
            sb = await inStream.ReadAllBytesAsync();
            if ((sb.Length > 0 && !ByteBuffer2.StartsWith(sb, ByteSlicer.GetDefaultBytes("--"))))
            {
              if (!ByteBuffer2.StartsWith(sb, Defaults.CrLfBytes))
              {
                ByteBuffer2 tb = new ByteBuffer2(Defaults.CrLfBytes);
                tb.Append(sb);
                sb = tb.ToArray();
              }
            }
          }

          if (ByteBuffer2.StartsWith(sb, ByteSlicer.GetDefaultBytes("--")))
            break;
          MimePart curPart = CreateChildPart();
          if (ByteBuffer2.StartsWith(sb, Defaults.CrLfBytes))
          {
            ByteBuffer2 tbs = new ByteBuffer2();
            tbs.Assign(sb, 2, sb.Length - 2);
            tbs.Append(Defaults.CrLfBytes);
            lbPos += 2L;
            headerBytes = tbs.ToArray();
          }
          else
            headerBytes = Defaults.bbw;

          ParsePartHeaders(curPart);

          curPart.gzf = lbPos;
          curPart.K = inStream.GetPosition();
          inStream.SetWholeWord(true);
          await inStream.SetDelimiterAsync(StringUtil.Pd(boundaryLine));
          if (!await inStream.IsDelimiterAsync())
          {
            if (GetTimeout())
            {
              curPart.gze = inStream.GetPosition() - curPart.K;
              curPart.gzg = inStream.GetPosition() - curPart.gzf;
              AddPart(curPart);
              break;
            }
            throw new MailException(282, "No MIME-boundary found.");
          }
          curPart.gze = inStream.GetPosition() - curPart.K - boundaryLength;
          curPart.gzg = inStream.GetPosition() - curPart.gzf - boundaryLength;
          AddPart(curPart);
        }
      }

      try
      {
        input.Skip(-inStream.GetBytesFetched());
      }
      catch (IOException ioe)
      {
        throw new MailException(ioe);
      }
    }

    protected internal MimePart CreatePart()
    {
      return new MimePart(false, this);
    }

    protected internal MimePart CreateChildPart()
    {
      return new MimePart(false, this);
    }

    /// <summary>
    /// Builds the header block for one part as text. Each header ends with "\r\n", but the blank
    /// line that separates headers from body is not included. For the root part, it first fills in
    /// a missing boundary, content type and MIME-Version.
    /// </summary>
    private string InternallyWriteMimeHeaders(MimePart toMimePart)
    {
      // A generated boundary is boundaryPrefix followed by the lower-case hex form of a random
      // int.
      if ((toMimePart == rootPart))
        if (((GetBoundary().Length == 0)))
          SetBoundary(boundaryPrefix + ByteSlicer.GetDefaultString(StringUtil.ToLowerHexBytes(1, ByteSlicer.IntToBytes(random.Next()))));

      // When y() returns "" on the root, H is called with "multipart/mixed".
      if (((toMimePart == rootPart) && toMimePart.y().Equals("")))
        toMimePart.H("multipart/mixed");

      HeaderWriter resultString = new HeaderWriter();
      ObjectList headers = toMimePart.tt();
      if ((toMimePart == rootPart))
      {
        ObjectList mimeHeaders = toMimePart.tt();
        // The MIME-Version: 1.0 entry goes in at index 0, so it is written first.
        if ((!HeaderParser2.a(mimeHeaders, "MIME-Version")))
          mimeHeaders.T(new NameValueEntry("MIME-Version", "1.0"), 0);
      }

      for (int i = 0; i < headers.Count; i++)
      {
        NameValueEntry header = (NameValueEntry)headers[i];
        string key = header.GetName() + ": ";
        // The width argument to bcj.V is 70 unless DontFoldHeaders is set. In that case
        // Int32.MaxValue is passed, so no line is long enough to fold.
        if (!dontFoldHeaders)
          resultString.pq(bcj.V(key, header.GetValue(), 70));
        else
          resultString.pq(bcj.V(key, header.GetValue(), Int32.MaxValue));
        resultString.pq("\r\n");
      }
      return resultString.I();
    }

    /// <summary>
    /// Parses the text in headerBytes into name and value entries and attaches them to the part.
    /// Each entry is also reported to the handler. headerBytes must already hold this part's header
    /// block.
    /// </summary>
    private void ParsePartHeaders(MimePart thisMimePart)
    {
      string tbsVal = bcj.V(this.headerBytes);
      ObjectList tbsHeaders = new ObjectList();
      HeaderParser2.T(tbsHeaders, tbsVal);
      for (int x = 0; x < tbsHeaders.Count; x++)
      {
        NameValueEntry head = (NameValueEntry)tbsHeaders[x];
        // Each value is passed through bcj.a before it is reported or stored.
        head.SetValue(bcj.a(head.GetValue()));
      }

      // The index reported to the handler is parts.Count before this part is added, so the first
      // child is 0, the next is 1, and so on. The root is reported as -1.
      int cntH = parts.Count;
      if ((thisMimePart == rootPart))
        cntH = -1;
      for (int x = 0; x < tbsHeaders.Count; x++)
      {
        NameValueEntry head = (NameValueEntry)tbsHeaders[x];
        NotifyData(cntH, head.GetName(), ByteSlicer.GetDefaultBytes(head.GetValue()));
      }

      thisMimePart.T(tbsHeaders, true, (thisMimePart == rootPart));
      string typestr = thisMimePart.qE();
      // The containment test on the whole lower-cased string is a quick pre-check. The loop below
      // then matches whole "name:" entries at their start.
      if (alternateCharsetNames.Length > 0 && typestr.Length > 0 && alternateCharsetNames.ToLower(CultureInfo.InvariantCulture).Contains(typestr.ToLower(CultureInfo.InvariantCulture) + ":"))
      {
        string[] appendHeader = StringUtil.SplitAt(alternateCharsetNames, ";", true);
        for (int i = 0; i < appendHeader.Length; i++)
        {
          if (appendHeader[i].ToLower(CultureInfo.InvariantCulture).StartsWith(typestr.ToLower(CultureInfo.InvariantCulture) + ":", StringComparison.Ordinal))
          {
            // XG gets the text after "name:". For example, with "abc:def;ghi:jkl" and a qE() value
            // of "ABC", the first entry matches and XG receives "def".
            thisMimePart.XG(ByteSlicer.SubstringFrom(appendHeader[i], (typestr.Length + 1)));
          }
        }
      }
    }

    private void InternallyWriteMimePartBody(BodyStream output, int index)
    {
      InternallyWriteMimePartBody(output, GetPart(index));
    }

    private async Task WritePartBodyAsync(BodyStream output, int index)
    {
      await WritePartBodyAsync(output, GetPart(index));
    }

    /// <summary>
    /// Writes one part's body to output, encoded according to r(). It also moves the shared
    /// progress counter forward by the part's share of totalLength.
    /// </summary>
    private void InternallyWriteMimePartBody(BodyStream output, MimePart thisMimePart)
    {
      try
      {
        BodyStream inFile;
        // The body source is checked in order: first the stream from tF(), then the file named by
        // tj(), and last the bytes in gza. A file that cannot be opened gives MailException 4.
        if (thisMimePart.tF() != null)
          inFile = thisMimePart.tF();
        else if (!StringUtil.IsNullOrEmpty(thisMimePart.tj()))
        {
          try
          {
            inFile = new StreamWrapper(new FileReadStream(thisMimePart.tj()));
          }
          catch (IOException)
          {
            throw new MailException(4, "Could not open file \"" + thisMimePart.tj() + "\" for read.");
          }
        }
        else
          inFile = new ByteArrayContent(thisMimePart.gza);
        int theLength = thisMimePart.th();
        // Because totalLength starts at 1, the division never divides by zero. For parts of 300
        // and 700 bytes, totalLength is 1001 and the shares are 29 and 69. Progress therefore goes
        // 0, 29, 98.
        int partPercentDone = (int)((long)theLength * 100 / totalLength);
        coder.N = new ProgressStream(inFile, theLength, progress, progress + partPercentDone, this, ((Defaults)this).t);
        coder.gzl = output;
        progress += partPercentDone;
        try
        {
          // Value 1 calls CL and value 2 calls Qd. Any other value copies bytes unchanged in
          // chunks of 20000.
          switch (thisMimePart.r())
          {
            case 1:
              coder.CL();
              break;
            case 2:
              coder.Qd();
              break;
            default:
              {
                int cnt;
                byte[] b = new byte[20000];
                while ((cnt = coder.N.Read(b)) > 0)
                  coder.gzl.s(b, 0, cnt);
              }
              break;
          }
        }
        catch (IOException)
        {
          throw new MailException(304, "Could not write to file.");
        }
      }
      finally
      {
        // The output belongs to the caller and is not flushed here. ExecuteAction flushes it after
        // the whole message is written.
        if ((null != coder.N))
        {
          try
          {
            coder.N.Flush();
          }
          catch (IOException)
          {
          }
        }
        coder.N = null;
        coder.gzl = null;
      }
    }

    /// <summary>
    /// Async twin of the body writer. Its file-name source comes from awaited td() calls.
    /// </summary>
    private async Task WritePartBodyAsync(BodyStream output, MimePart thisMimePart)
    {
      try
      {
        BodyStream inFile;
        if (thisMimePart.tF() != null)
          inFile = thisMimePart.tF();
        else if (!StringUtil.IsNullOrEmpty(await thisMimePart.td()))
        {
          try
          {
            inFile = new StreamWrapper(new FileReadStream(await thisMimePart.td()));
          }
          catch (IOException)
          {
            throw new MailException(4, "Could not open file \"" + await thisMimePart.td() + "\" for read.");
          }
        }
        else
          inFile = new ByteArrayContent(thisMimePart.gza);
        int theLength = thisMimePart.th();
        int partPercentDone = (int)((long)theLength * 100 / totalLength);
        coder.N = new ProgressStream(inFile, theLength, progress, progress + partPercentDone, this, ((Defaults)this).t);
        coder.gzl = output;
        progress += partPercentDone;
        try
        {
          switch (thisMimePart.r())
          {
            case 1:
              await coder.Ck();
              break;
            case 2:
              await coder.Qx();
              break;
            default:
              {
                int cnt;
                byte[] b = new byte[20000];
                while ((cnt = await coder.N.ReadAsync(b)) > 0)
                  await coder.gzl.T(b, 0, cnt);
              }
              break;
          }
        }
        catch (IOException)
        {
          throw new MailException(304, "Could not write to file.");
        }
      }
      finally
      {
        if ((null != coder.N))
        {
          try
          {
            coder.N.Flush();
          }
          catch (IOException)
          {
          }
        }
        coder.N = null;
        coder.gzl = null;
      }
    }

    private static void CurPartLocal(BodyStream output, byte[] b)
    {
      CurPartLocal(output, b, 0, b.Length);
    }

    private static async Task CurPartLocalAsync(BodyStream output, byte[] b)
    {
      await CurPartLocalAsync(output, b, 0, b.Length);
    }

    /// <summary>
    /// Any exception from the write, not only an IOException, is wrapped as MailException 304 with
    /// the original as its cause.
    /// </summary>
    private static void CurPartLocal(BodyStream output, byte[] b, int s, int len)
    {
      try
      {
        output.s(b, s, len);
      }
      catch (System.Exception cre)
      {
        throw new MailException(cre, 304, "Could not write to file.");
      }
    }

    private static async Task CurPartLocalAsync(BodyStream output, byte[] b, int s, int len)
    {
      try
      {
        await output.T(b, s, len);
      }
      catch (System.Exception cre)
      {
        throw new MailException(cre, 304, "Could not write to file.");
      }
    }

    /// <summary>
    /// Writes the whole message. The layout is: root headers if IncludeHeaders is set, then, when
    /// there are parts, an optional CRLF and "--boundary", then for each part CRLF, headers, CRLF,
    /// body, CRLF and "--boundary", and finally "--\r\n". With boundary "b" and one part this gives
    /// "\r\n--b\r\n&lt;headers&gt;\r\n&lt;body&gt;\r\n--b--\r\n".
    /// </summary>
    private void InternallyBuildMime(BodyStream output)
    {
      // The root headers are built even when they are not written, because this step is what makes
      // up a boundary when none is set. lbbnd below needs it.
      string headers = InternallyWriteMimeHeaders(rootPart);
      if (includeHeaders)
        CurPartLocal(output, StringUtil.Pd(headers));
      if (parts.Count > 0)
      {
        if (leadingLineBreak)
          CurPartLocal(output, Defaults.CrLfBytes);
        byte[] lbbnd = StringUtil.Pd("--" + GetBoundary());
        CurPartLocal(output, lbbnd);
        progress = 0;
        // Sums every part's length, starting from 1. The result is the denominator the body writer
        // uses for the progress share.
        totalLength = 1L;
        for (int x = 0; x < parts.Count; x++)
          totalLength += GetPartLength(x);
        for (int x = 0; x < parts.Count; x++)
        {
          MimePart curPart = GetPart(x);
          CurPartLocal(output, Defaults.CrLfBytes);
          CurPartLocal(output, StringUtil.Pd(InternallyWriteMimeHeaders(curPart)));
          CurPartLocal(output, Defaults.CrLfBytes);
          InternallyWriteMimePartBody(output, x);
          CurPartLocal(output, Defaults.CrLfBytes);
          CurPartLocal(output, lbbnd);
        }
        // Follows the last delimiter directly, so it becomes the closing "--boundary--".
        CurPartLocal(output, StringUtil.Pd("--\r\n"));
      }
    }

    /// <summary>
    /// Async twin of InternallyBuildMime with the same output layout.
    /// </summary>
    private async Task InternallyBuildMimeAsync(BodyStream output)
    {
      string headers = InternallyWriteMimeHeaders(rootPart);
      if (includeHeaders)
        await CurPartLocalAsync(output, StringUtil.Pd(headers));
      if (parts.Count > 0)
      {
        if (leadingLineBreak)
          await CurPartLocalAsync(output, Defaults.CrLfBytes);
        byte[] lbbnd = StringUtil.Pd("--" + GetBoundary());
        await CurPartLocalAsync(output, lbbnd);
        progress = 0;
        totalLength = 1L;
        for (int x = 0; x < parts.Count; x++)
          totalLength += GetPartLength(x);
        for (int x = 0; x < parts.Count; x++)
        {
          MimePart curPart = GetPart(x);
          await CurPartLocalAsync(output, Defaults.CrLfBytes);
          await CurPartLocalAsync(output, StringUtil.Pd(InternallyWriteMimeHeaders(curPart)));
          await CurPartLocalAsync(output, Defaults.CrLfBytes);
          await WritePartBodyAsync(output, x);
          await CurPartLocalAsync(output, Defaults.CrLfBytes);
          await CurPartLocalAsync(output, lbbnd);
        }
        await CurPartLocalAsync(output, StringUtil.Pd("--\r\n"));
      }
    }

    public void RunAction(int action)
    {
      ExecuteAction(action);
    }

    public async Task RunActionAsync(int action)
    {
      await ExecuteActionAsync(action);
    }

    /// <summary>
    /// Runs one action and refuses to start if another is in progress. Read actions preset
    /// headerBytes from the root's content type, copy rootPart.gza into savedData, clear the parts
    /// and parse. Save actions build the message into a file, a buffer or the caller's stream.
    /// </summary>
    private void ExecuteAction(int ths)
    {
      if ((currentAction != ActionNone))
        throw new MailException(284, "Busy performing current action.");

      currentAction = ths;
      BodyStream tempInternalFile = null;
      BodyStream outFile = null;
      try
      {
        try
        {
          switch (ths)
          {
            case ActionReadFile:
              // For ReadFile, gza holds a file name. The content type is turned into bytes before
              // ClearParts replaces the root, because the new root would not have it. ParseStream
              // then uses those bytes as the root headers.
              savedData = rootPart.gza;
              string filePath;
              if ((bcj.G().Length > 0))
              {
                headerBytes = ByteSlicer.GetCharsetBytes(GetContentType(), bcj.G());
                filePath = StringUtil.GetCharsetString(savedData, bcj.G());
              }
              else
              {
                headerBytes = ByteSlicer.GetDefaultBytes(GetContentType());
                filePath = ByteSlicer.GetDefaultString(savedData);
              }

              tempInternalFile = new StreamWrapper(new FileReadStream(filePath));
              ClearParts();
              // The new root gets gza back, so GetOutputBytes and DecodePart can still find the
              // source after parsing.
              rootPart.gza = savedData;

              // The length passed to the parser is U() of a FileInfoHelper for the same path.
              ParseStream(tempInternalFile, new FileInfoHelper(filePath).U());
              break;
            case ActionReadMemory:
              savedData = rootPart.gza;
              if ((bcj.G().Length > 0))
                headerBytes = ByteSlicer.GetCharsetBytes(GetContentType(), bcj.G());
              else
                headerBytes = ByteSlicer.GetDefaultBytes(GetContentType());

              tempInternalFile = new ByteArrayContent(rootPart.gza);
              ClearParts();
              rootPart.gza = savedData;

              ParseStream(tempInternalFile, savedData.Length);
              break;
            case ActionReadStream:
              savedData = rootPart.gza;
              if ((bcj.G().Length > 0))
                headerBytes = ByteSlicer.GetCharsetBytes(GetContentType(), bcj.G());
              else
                headerBytes = ByteSlicer.GetDefaultBytes(GetContentType());

              tempInternalFile = inputStream;
              ClearParts();
              rootPart.gza = savedData;

              // The parse length is the stream's qN() value. The stream is never flushed in the
              // finally block, because it belongs to the caller.
              ParseStream(tempInternalFile, tempInternalFile.qN());
              break;
            case ActionSaveFile:
              // The root's gza is taken as the name of the output file.
              outFile = new StreamAdapter(new FileSink(ByteSlicer.GetDefaultString(rootPart.gza)));
              InternallyBuildMime(outFile);
              break;
            case ActionSaveBuffer:
              outFile = new ByteCollector();
              InternallyBuildMime(outFile);
              // After building into memory, gza holds the finished message, which GetOutputBytes
              // then returns as it stands.
              rootPart.gza = ((ByteCollector)outFile).o();
              break;
            case ActionWriteStream:
              outFile = outputStream;
              InternallyBuildMime(outFile);
              break;
            case ActionClearParts:
              ClearParts();
              break;
          }
        }
        catch (IOException)
        {
          throw new MailException(303, "Could not open file.");
        }
      }
      finally
      {
        if (((null != tempInternalFile) && (ths != ActionReadStream)))
        {
          try
          {
            tempInternalFile.Flush();
          }
          catch (IOException)
          {
          }
        }
        if ((null != outFile))
        {
          try
          {
            outFile.Flush();
          }
          catch (IOException)
          {
          }
        }
        tempInternalFile = null;
        outFile = null;
        // Both lines run even when the action fails, so lastAction records a failed read too and
        // the instance is never left busy.
        lastAction = ths;
        currentAction = ActionNone;
      }
    }

    /// <summary>
    /// Async twin of ExecuteAction with the same busy check, ordering, error mapping and cleanup.
    /// </summary>
    private async Task ExecuteActionAsync(int ths)
    {
      if ((currentAction != ActionNone))
        throw new MailException(284, "Busy performing current action.");

      currentAction = ths;
      BodyStream tempInternalFile = null;
      BodyStream outFile = null;
      try
      {
        try
        {
          switch (ths)
          {
            case ActionReadFile:
              savedData = rootPart.gza;
              string filePath;
              if ((bcj.G().Length > 0))
              {
                headerBytes = ByteSlicer.GetCharsetBytes(GetContentType(), bcj.G());
                filePath = StringUtil.GetCharsetString(savedData, bcj.G());
              }
              else
              {
                headerBytes = ByteSlicer.GetDefaultBytes(GetContentType());
                filePath = ByteSlicer.GetDefaultString(savedData);
              }

              tempInternalFile = new StreamWrapper(new FileReadStream(filePath));
              ClearParts();
              rootPart.gza = savedData;

              await ParseStreamAsync(tempInternalFile, new FileInfoHelper(filePath).U());
              break;
            case ActionReadMemory:
              savedData = rootPart.gza;
              if ((bcj.G().Length > 0))
                headerBytes = ByteSlicer.GetCharsetBytes(GetContentType(), bcj.G());
              else
                headerBytes = ByteSlicer.GetDefaultBytes(GetContentType());

              tempInternalFile = new ByteArrayContent(rootPart.gza);
              ClearParts();
              rootPart.gza = savedData;

              await ParseStreamAsync(tempInternalFile, (long)savedData.Length);
              break;
            case ActionReadStream:
              savedData = rootPart.gza;
              if ((bcj.G().Length > 0))
                headerBytes = ByteSlicer.GetCharsetBytes(GetContentType(), bcj.G());
              else
                headerBytes = ByteSlicer.GetDefaultBytes(GetContentType());

              tempInternalFile = inputStream;
              ClearParts();
              rootPart.gza = savedData;

              await ParseStreamAsync(tempInternalFile, (long)tempInternalFile.qN());
              break;
            case ActionSaveFile:
              outFile = new StreamAdapter(new FileSink(ByteSlicer.GetDefaultString(rootPart.gza)));
              await InternallyBuildMimeAsync(outFile);
              break;
            case ActionSaveBuffer:
              outFile = new ByteCollector();
              await InternallyBuildMimeAsync(outFile);
              rootPart.gza = ((ByteCollector)outFile).o();
              break;
            case ActionWriteStream:
              outFile = outputStream;
              await InternallyBuildMimeAsync(outFile);
              break;
            case ActionClearParts:
              ClearParts();
              break;
          }
        }
        catch (IOException)
        {
          throw new MailException(303, "Could not open file.");
        }
      }
      finally
      {
        if (((null != tempInternalFile) && (ths != ActionReadStream)))
        {
          try
          {
            tempInternalFile.Flush();
          }
          catch (IOException)
          {
          }
        }
        if ((null != outFile))
        {
          try
          {
            outFile.Flush();
          }
          catch (IOException)
          {
          }
        }
        tempInternalFile = null;
        outFile = null;
        lastAction = ths;
        currentAction = ActionNone;
      }
    }

    /// <summary>
    /// Passes each parsed header to the handler. Index -1 stands for the root part.
    /// </summary>
    public void NotifyData(int index, string name, byte[] value)
    {
      if (handler != null)
        handler.Handle(index, name, value);
    }

    /// <summary>
    /// Forwards a progress value to the handler's Begin method. Nothing happens when there is no
    /// handler.
    /// </summary>
    public void NotifyProgress(int value)
    {
      if (handler != null)
        handler.Begin(value);
    }

    /// <summary>
    /// Adds the part without checking maxParts. ParseStream checks the limit in its loop condition
    /// before each part.
    /// </summary>
    public void AddPart(MimePart value)
    {
      parts.Add(value);
    }
  }
}
