/*
 * Parses XML-style input through an XmlChars instance and writes output through an AsyncXmlWriter,
 * passing parser and writer events back to an owner that implements IDirectoryOperations. Input
 * comes either from a file or stream, read in chunks and fed to the parser part by part, or from
 * the in-memory content string. Every write method first calls PrepareOutputAsync, which
 * configures the writer once and writes the declaration. That setup holds until
 * ClearOutputFlagAsync closes the writer. Options travel as ConfigEntry2 objects: a key-only entry
 * reads a setting back as a string, an entry with a value changes it, and unknown keys go to the
 * base class.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage {
  internal sealed class TextProcessor : Defaults, IFileOperations, IErrorEvents {
    /// <summary>
    /// Holds the parser and document state that reading, the node accessors and most options share.
    /// </summary>
    private XmlChars xml;
    /// <summary>
    /// Receives every write; its target, stream and declaration are set in PrepareOutputAsync, not
    /// when it is built.
    /// </summary>
    private AsyncXmlWriter streamWriter;

    /// <summary>
    /// Checked only when an output file name passes the length check in PrepareOutputAsync; Reset
    /// puts it back to false.
    /// </summary>
    private bool overwrite;
    /// <summary>
    /// The declaration is written only if its version is not empty and includeXmlDeclaration is
    /// true.
    /// </summary>
    private XmlDeclaration xmlDeclaration = new XmlDeclaration();
    /// <summary>
    /// Parsed only when neither an input stream is set nor inputFile passes the length check.
    /// </summary>
    private string content = "";
    private StringBuilder buffer = new StringBuilder();
    private string inputFile = "";
    private string outputFile = "";
    /// <summary>
    /// Decides, for each read, whether the finally block closes and drops inputStream. It is true
    /// for a file opened here; otherwise it copies closeInputStreamAfterProcess.
    /// </summary>
    private bool closeInputStream = false;
    /// <summary>
    /// Set through SetInputSourceAsync, or replaced by a FileReadStream when inputFile is given.
    /// Neither Reset method touches the two stream references.
    /// </summary>
    private BodyStream inputStream = null;
    private BodyStream outputStream = null;
    /// <summary>
    /// These two flags are set only through options and survive both Reset methods.
    /// </summary>
    private bool closeInputStreamAfterProcess = true;
    private bool closeOutputStreamAfterProcess = true;
    /// <summary>
    /// Guards PrepareOutputAsync so the writer is set up and the declaration written once until
    /// ClearOutputFlagAsync.
    /// </summary>
    private bool outputPrepared = false;
    private bool includeXmlDeclaration = true;

    /// <summary>
    /// Stays null when the owner does not implement IDirectoryOperations; every Raise method then
    /// drops its event.
    /// </summary>
    private IDirectoryOperations callbacks = null;

    /// <summary>
    /// The helpers must exist before Reset runs, because Reset resets both. A MailException from
    /// Reset is swallowed so construction still succeeds.
    /// </summary>
    public TextProcessor(object owner, object innerInstance) : base(innerInstance) {
      if (owner is IDirectoryOperations) {
        this.callbacks = (IDirectoryOperations)owner;
      }

      xml = new XmlChars(this, innerInstance);
      streamWriter = new AsyncXmlWriter(this, innerInstance);

      try {
        Reset();
      }
      catch (MailException) {
      }
    }

    /// <summary>
    /// Passes the disposed state to both helpers before the base class records it.
    /// </summary>
    public override void SetDisposed(bool value) {
      xml.SetDisposed(value);
      streamWriter.SetDisposed(value);
      base.SetDisposed(value);
    }

    public void SetDeferredOutput(bool value) {
      xml.SetBuildDom(value);
    }

    public void SetContent(string value) {
      content = value;
    }

    /// <summary>
    /// Converts the writer's buffered bytes to a string with ByteSlicer.GetDefaultString.
    /// </summary>
    public string GetPreserveWhitespace() {
      return ByteSlicer.GetDefaultString(streamWriter.GetBufferedBytes());
    }

    public int GetCount() {
      return xml.GetChildCount();
    }

    public ObjectList GetIncludeElementPrefix() {
      return xml.GetChildren();
    }

    /// <summary>
    /// Returns the current element name from xml; the two accessors below return its namespace URI
    /// and prefix.
    /// </summary>
    public string GetDisableEvalEntityEvent() {
      return xml.GetElementName();
    }

    public string GetFireAttributeEvent() {
      return xml.GetNamespaceUri();
    }

    public string GetStringProcessingOptions() {
      return xml.GetPrefix();
    }

    /// <summary>
    /// Sets xml's XPath, which GetIgnoreBadAttributePrefixes reads back.
    /// </summary>
    public void SetIncludeElementPrefix(string value) {
      xml.SetXPath(value);
    }

    public string GetResolveXPathOnSet() {
      return xml.GetParentName();
    }

    public string GetIgnoreBadAttributePrefixes() {
      return xml.GetXPath();
    }

    /// <summary>
    /// Same steps as Reset, but awaits the parser's asynchronous reset; streams and
    /// close-after-process flags are kept.
    /// </summary>
    public async Task ResetAsync() {
      content = "";
      buffer = new StringBuilder();
      inputFile = "";
      outputFile = "";
      xmlDeclaration.Reset();
      overwrite = false;
      closeInputStream = false;
      outputPrepared = false;
      includeXmlDeclaration = true;
      await xml.ResetAsync();
      streamWriter.Reset();
    }

    public void Reset() {
      content = "";
      buffer = new StringBuilder();
      inputFile = "";
      outputFile = "";
      xmlDeclaration.Reset();
      overwrite = false;
      closeInputStream = false;
      outputPrepared = false;
      includeXmlDeclaration = true;
      xml.Reset();
      streamWriter.Reset();
    }

    /// <summary>
    /// A named input file takes precedence over a caller-set stream, and only the file or stream
    /// branch resets xml before parsing. Each read passes at most 131072 chars to ParsePartAsync,
    /// so a 300000-char input needs at least three parts, for example 131072, 131072 and 37856.
    /// </summary>
    public async Task ReadInputAsync() {
      if (inputStream != null || o(inputFile) > 0) {
        try {
          await xml.ResetAsync();
          if (o(inputFile) > 0) {
            inputStream = new FileReadStream(inputFile);
            closeInputStream = true;
          }
          else {
            // A stream supplied by the caller is closed afterwards only if
            // closeInputStreamAfterProcess is true.
            closeInputStream = closeInputStreamAfterProcess;
          }
          TextReader bufferedReader = ThreadUtil.CreateReader(inputStream, bcj.k());
          char[] chars = new char[131072];
          int count;
          while ((count = await bufferedReader.ReadAsync(chars, 0, chars.Length)) > 0) {
            string text = new string(chars, 0, count);
            await xml.ParsePartAsync(text);
          }
        }
        catch (IOException ex) {
          // Wraps read failures as MailException 305 with the file name; I/O errors that occur
          // while closing are ignored below.
          throw new MailException(305, "Can't read file \"" + inputFile + "\": " + MailException.DescribeError(ex));
        }
        finally {
          // Once the stream is closed and cleared, a later read with no file and no new stream
          // falls back to parsing content.
          if (closeInputStream && inputStream != null) {
            try {
              inputStream.qv();
            }
            catch (IOException) {
            }
            inputStream = null;
          }
        }
      }
      else {
        await xml.ParsePartAsync(content);
      }
    }

    /// <summary>
    /// Clearing the flag makes the next write set up the writer again, including the declaration.
    /// </summary>
    public async Task ClearOutputFlagAsync() {
      await streamWriter.CloseAsync();
      outputPrepared = false;
    }

    /// <summary>
    /// This and the write methods below all call PrepareOutputAsync first, so the first of them,
    /// whichever it is, opens the output.
    /// </summary>
    public async Task WriteToFileAsync(string source, string target) {
      await PrepareOutputAsync();
      await streamWriter.WriteStartAttributeAsync(source, target);
    }

    public async Task FlushAsync() {
      await PrepareOutputAsync();
      await streamWriter.GetTimeout();
    }

    public async Task LoadWithOptionsAsync(string source, string destination, string option) {
      await PrepareOutputAsync();
      await streamWriter.WriteQualifiedAttributeAsync(source, destination, option);
    }

    public async Task ParseTextAsync(string text) {
      await PrepareOutputAsync();
      await streamWriter.WriteCDataAsync(text);
    }

    public async Task RenderAsync(string name) {
      await PrepareOutputAsync();
      await streamWriter.WriteCommentAsync(name);
    }

    public async Task ProcessAsync(string source, string target, string option) {
      await PrepareOutputAsync();
      await streamWriter.WriteAttributeAsync(source, target, option);
    }

    public async Task TransformAsync(string text) {
      await PrepareOutputAsync();
      await streamWriter.WriteRawAsync(text);
    }

    public async Task ParseAsync(string text) {
      await PrepareOutputAsync();
      await streamWriter.WriteAttributeTextAsync(text);
    }

    public async Task ValidateAsync(string name) {
      throw new MailException(702, "Not yet implemented.");
    }

    /// <summary>
    /// Calls RemoveCurrent with true; DisableAsync passes false.
    /// </summary>
    public async Task EnableAsync() {
      xml.RemoveCurrent(true);
    }

    public async Task DisableAsync() {
      xml.RemoveCurrent(false);
    }

    public async Task SaveStubAsync(string name) {
      throw new MailException(702, "Not yet implemented.");
    }

    public async Task LoadFragmentAsync(string path) {
      await xml.LoadAsync(path);
    }

    public async Task SaveAsync(string path) {
      await xml.SaveAsync(path);
    }

    /// <summary>
    /// Used at the next ReadInputAsync, unless inputFile is also set.
    /// </summary>
    public async Task SetInputSourceAsync(BodyStream source) {
      inputStream = source;
    }

    /// <summary>
    /// Takes effect at the next output setup; once output is prepared, it has no effect until
    /// ClearOutputFlagAsync.
    /// </summary>
    public async Task SetOutputTargetAsync(BodyStream target) {
      outputStream = target;
    }

    /// <summary>
    /// These queries run synchronously on xml; only the signature is asynchronous.
    /// </summary>
    public async Task<bool> TryLoadAsync(string text) {
      return xml.HasXPath(text);
    }

    public async Task<bool> TryEvaluateAsync(string text) {
      return xml.TrySetXPath(text);
    }

    public async Task<string> ResolveStringAsync(string text) {
      return xml.GetAttribute(text);
    }

    public async Task PrepareAsync() {
      await xml.EndParseAsync();
    }

    /// <summary>
    /// For each key, a key-only entry returns the current value as text and an entry with a value
    /// changes the setting and returns an empty string. These six keys are handed whole to xml.h,
    /// which handles both query and change.
    /// </summary>
    protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 config) {
      if (config.MatchesKey("HTMLComments")
          || config.MatchesKey("ErrorOnEmptyAttr")
          || config.MatchesKey("CheckPendingException")
          || config.MatchesKey("CurrentElementOffset")
          || config.MatchesKey("ValidateLessThanSign")
          || config.MatchesKey("AllowReservedCharacters")) {
        return await xml.h(config);
      }
      if (config.MatchesKey("IgnoreBadAttributePrefixes")) {
        if (config.IsKeyOnly()) {
          return xml.GetIgnoreBadAttributePrefixes().ToString() ?? "";
        }

        xml.SetIgnoreBadAttributePrefixes(config.AsBool());
      }
      else if (config.MatchesKey("IgnoreBadElementPrefixes")) {
        if (config.IsKeyOnly()) {
          return xml.GetIgnoreBadElementPrefixes().ToString() ?? "";
        }

        xml.SetIgnoreBadElementPrefixes(config.AsBool());
      }
      else if (config.MatchesKey("CacheContent")) {
        if (config.IsKeyOnly()) {
          return xml.GetCacheContent().ToString() ?? "";
        }

        xml.SetCacheContent(config.AsBool());
      }
      else if (config.MatchesKey("ResolveXPathOnSet")) {
        if (config.IsKeyOnly()) {
          return xml.GetResolveXPathOnSet().ToString() ?? "";
        }

        xml.SetResolveXPathOnSet(config.AsBool());
      }
      else if (config.MatchesKey("CustomNamespace")) {
        // Adding namespaces is write-only: a key-only query returns an empty string.
        if (config.IsKeyOnly()) {
          return "";
        }

        xml.AddNamespace(config.RawValue());
      }
      else if (config.MatchesKey("PreserveWhitespace")) {
        if (config.IsKeyOnly()) {
          return xml.GetPreserveWhitespace().ToString() ?? "";
        }

        xml.SetPreserveWhitespace(config.AsBool());
      }
      else if (config.MatchesKey("HasXPath") && !config.IsKeyOnly()) {
        return xml.HasXPath(config.RawValue()).ToString() ?? "";
      }
      else if (config.MatchesKey("AllowLeadingDigit")) {
        if (config.IsKeyOnly()) {
          return xml.GetAllowLeadingDigit().ToString() ?? "";
        }

        xml.SetAllowLeadingDigit(config.AsBool());
      }
      else if (config.MatchesKey("FlushOnEOL")) {
        if (config.IsKeyOnly()) {
          return xml.GetFlushOnEol().ToString() ?? "";
        }

        xml.SetFlushOnEol(config.AsBool());
      }
      else if (config.MatchesKey("XContents") && config.IsKeyOnly()) {
        return xml.GetXml();
      }
      else if (config.MatchesKey("CloseInputStreamAfterProcess")) {
        if (config.IsKeyOnly()) {
          return closeInputStreamAfterProcess.ToString() ?? "";
        }

        closeInputStreamAfterProcess = config.AsBool();
      }
      else if (config.MatchesKey("CloseStream") || config.MatchesKey("CloseOutputStreamAfterProcess")) {
        if (config.IsKeyOnly()) {
          return closeOutputStreamAfterProcess.ToString() ?? "";
        }

        closeOutputStreamAfterProcess = config.AsBool();
      }
      else if (config.MatchesKey("QuoteChar")) {
        if (config.IsKeyOnly()) {
          return streamWriter.QuoteChar().ToString() ?? "";
        }

        // Only the first character of the value is used, so "'x" sets the quote to an apostrophe.
        streamWriter.QuoteChar(config.RawValue()[0]);
      }
      else if (config.MatchesKey("EOL")) {
        if (config.IsKeyOnly()) {
          return streamWriter.NewLineString() ?? "";
        }

        streamWriter.NewLineString(config.RawValue());
      }
      else if (config.MatchesKey("IncludeXMLDeclaration")) {
        if (config.IsKeyOnly()) {
          return includeXmlDeclaration.ToString() ?? "";
        }

        includeXmlDeclaration = config.AsBool();
      }
      else if (config.MatchesKey("Indent")) {
        if (config.IsKeyOnly()) {
          // Reading Indent returns GetThreadCulture from the writer, while setting it calls
          // IndentString.
          return streamWriter.GetThreadCulture() ?? "";
        }

        streamWriter.IndentString(config.RawValue());
      }
      else if (config.MatchesKey("ExtraSpaceChars")) {
        if (config.IsKeyOnly()) {
          return xml.GetExtraSpaceChars() ?? "";
        }

        xml.SetExtraSpaceChars(config.RawValue());
      }
      else if (config.MatchesKey("ExtraNameChars")) {
        if (config.IsKeyOnly()) {
          return xml.GetExtraNameChars() ?? "";
        }

        xml.SetExtraNameChars(config.RawValue());
      }
      else if (config.MatchesKey("Offset")) {
        if (config.IsKeyOnly()) {
          return xml.GetOffset().ToString() ?? "";
        }
      }
      else if (config.MatchesKey("IncludeElementPrefix")) {
        if (config.IsKeyOnly()) {
          return xml.GetIncludeElementPrefix().ToString() ?? "";
        }

        xml.SetIncludeElementPrefix(config.AsBool());
      }
      else if (config.MatchesKey("DisableEvalEntityEvent")) {
        if (config.IsKeyOnly()) {
          return xml.GetDisableEvalEntityEvent().ToString() ?? "";
        }

        xml.SetDisableEvalEntityEvent(config.AsBool());
      }
      else if (config.MatchesKey("FireAttributeEvent")) {
        if (config.IsKeyOnly()) {
          return xml.GetFireAttributeEvent().ToString() ?? "";
        }

        xml.SetFireAttributeEvent(config.AsBool());
      }
      else if (config.MatchesKey("StringProcessingOptions")) {
        if (config.IsKeyOnly()) {
          return xml.GetStringProcessingOptions().ToString() ?? "";
        }

        // This option is parsed as an integer, unlike the boolean flags around it.
        xml.SetStringProcessingOptions(config.AsInt());
      }
      else if (config.MatchesKey("RawText") && config.IsKeyOnly()) {
        return xml.GetRawText();
      }
      else {
        // Reached by unknown keys, a key-only HasXPath, and XContents or RawText given with a
        // value.
        return await base.HandleOptionAsync(config);
      }

      return "";
    }

    /// <summary>
    /// The flag is set only at the end, so if the overwrite check throws, the next write tries the
    /// whole setup again.
    /// </summary>
    private async Task PrepareOutputAsync() {
      if (outputPrepared) {
        return;
      }
      if (o(outputFile) > 0) {
        FileInfoHelper file = new FileInfoHelper(outputFile);
        // Error 304 is raised when the output file name passes the length check, overwrite is
        // false and file.e() returns true.
        if (!overwrite && file.e()) {
          throw new MailException(304, "OutputFile already exists and Overwrite is False.");
        }
        file = null;
      }
      // The writer receives both the file name and the stream reference; this method does not
      // choose between them.
      streamWriter.SetOutputFile(outputFile);
      await streamWriter.SetStream(outputStream);
      streamWriter.SetUseCustomEventQueue(closeOutputStreamAfterProcess);
      if (!xmlDeclaration.HasEmptyVersion() && includeXmlDeclaration) {
        // The writer is told only whether an encoding was set, not what it is.
        await streamWriter.WriteXmlDeclarationAsync(xmlDeclaration.GetVersion(), !StringUtil.IsNullOrEmpty(xmlDeclaration.GetEncoding()), xmlDeclaration.GetStandalone());
      }
      outputPrepared = true;
    }

    /// <summary>
    /// This and the Raise methods below pass events from the helpers to the owner when it
    /// implements IDirectoryOperations.
    /// </summary>
    public void RaiseComment(string text) {
      if (callbacks != null) {
        callbacks.RaiseComment(text);
      }
    }

    public void RaiseAttribute(string name, string value) {
      if (callbacks != null) {
        callbacks.RaiseAttribute(name, value);
      }
    }

    public void RaiseProcessingInstruction(string text) {
      if (callbacks != null) {
        callbacks.RaiseProcessingInstruction(text);
      }
    }

    public void RaiseEntity(string name) {
      if (callbacks != null) {
        callbacks.RaiseEntity(name);
      }
    }

    public void RaiseElement(string name, string[] attributes) {
      if (callbacks != null) {
        callbacks.RaiseElement(name, attributes);
      }
    }

    public void RaiseXmlDeclaration(string version, string encoding, string standalone, bool flag) {
      if (callbacks != null) {
        callbacks.RaiseXmlDeclaration(version, encoding, standalone, flag);
      }
    }

    public void RaiseDocType(string name, string publicId, string systemId, bool flag) {
      if (callbacks != null) {
        callbacks.RaiseDocType(name, publicId, systemId, flag);
      }
    }

    public void RaiseCData(string text) {
      if (callbacks != null) {
        callbacks.RaiseCData(text);
      }
    }

    public void RaiseNotice(string text) {
      if (callbacks != null) {
        callbacks.RaiseNotice(text);
      }
    }

    public void RaiseWarning(string name, string text) {
      if (callbacks != null) {
        callbacks.RaiseWarning(name, text);
      }
    }

    public void RaiseEndElement(string name) {
      if (callbacks != null) {
        callbacks.RaiseEndElement(name);
      }
    }

    /// <summary>
    /// Errors from the base class reach the owner through RaiseError.
    /// </summary>
    public override void FireError(int code, string description) {
      if (callbacks != null) {
        callbacks.RaiseError(code, description);
      }
    }

    /// <summary>
    /// Processing messages reach the owner as RaiseCharacters calls.
    /// </summary>
    public void RaiseProcessingMessage(string message) {
      if (callbacks != null) {
        callbacks.RaiseCharacters(message);
      }
    }
  }
}
