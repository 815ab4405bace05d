/*
 * Combines an XML parser (ContentWriter, held in reader) and an XML writer (XmlWriterCore) behind
 * one object. Process feeds the parser from a file, a stream, or text set by SetTag. Parser
 * results come back through the Notify methods and FireError, which forward them to the handler
 * when one was supplied. Each write method first runs EnsureWriterStarted, which gives the writer
 * its target and closing rule and writes the XML declaration once per document. FinishWriting ends
 * that document, so the next write starts another. ApplyConfig routes named options to the parser,
 * the writer, or this object's own fields.
 */
namespace BlobStorage
{
    internal sealed class OutputWriter : ProviderBase, IOptionHost, IErrorSink
    {
        private ContentWriter reader;
        private XmlWriterCore writer;
        private bool overwrite;
        private WriterSettings settings = new WriterSettings();
        // temporary variables which hold the new inputs and 
        // options until read can be called
        private string inputText = "";
        private System.Text.StringBuilder textBuffer = new System.Text.StringBuilder();
        private string inputFile = "";
        private string outputFile = "";
        private bool closeInput = false;
        // for read from file
        private IStreamAdapter inputStream = null;
        private IStreamAdapter outputStream = null;
        private bool closeInputStreamAfterProcess = true;
        private bool closeOutputStream = true;
        /// <summary>
        /// True from the first write call until FinishWriting or Reset; guards the one-time setup
        /// in EnsureWriterStarted.
        /// </summary>
        private bool writerStarted = false;
        /// <summary>
        /// Controlled by IncludeXMLDeclaration; when false no declaration is written even though
        /// settings holds a version.
        /// </summary>
        private bool includeXmlDeclaration = true;
        /// <summary>
        /// Set only when the constructor's first argument implements IRemoteFileOperations; while
        /// null, every parser event and error is dropped.
        /// </summary>
        private IRemoteFileOperations handler = null;
        /// <summary>
        /// The writer gets this object as its error sink, so its errors reach the handler through
        /// FireError; errors from the initial Reset are swallowed so construction completes.
        /// </summary>
        public OutputWriter(object g, object i) : base(i)
        {
            if (g is IRemoteFileOperations)
            {
                handler = (IRemoteFileOperations)g;
            }
            this.reader = new ContentWriter(this, i);
            writer = new XmlWriterCore(this, i);
            try
            {
                Reset();
            }
            catch (MailProtocolException)
            {
            }
        }
        public override void DisposeCore(bool g)
        {

            this.reader.DisposeCore(g);
            writer.DisposeCore(g);
            base.DisposeCore(g);
        }
        public void SetValidation(bool g)
        {
            this.reader.SetValidation(g);
        }
        public void SetTag(string g)
        {
            inputText = g;
        }
        /// <summary>
        /// Decodes the writer's in-memory buffer, which holds the document only when no output file
        /// or output stream was in use.
        /// </summary>
        public string GetOutputText()
        {
            return ByteSlicer.ToText(writer.GetBytes());
        }
        public int GetPosition()
        {
            return this.reader.GetPosition();
        }
        public ObjectList2 GetPrefixes()
        {
            return this.reader.GetPrefixes();
        }
        public string GetCurrentText()
        {
            return this.reader.GetCurrentText();
        }
        public string GetValue()
        {
            return this.reader.GetValue();
        }
        public string GetNamespacePath()
        {
            return this.reader.GetNamespacePath();
        }
        public void SetEncodingName(string g)
        {
            this.reader.SetEncodingName(g);
        }
        public string GetXmlPath()
        {
            return this.reader.GetXmlPath();
        }
        public string GetEscapedText()
        {
            return this.reader.GetEscapedText();
        }
        /// <summary>
        /// Clears pending input and output names, restores declaration defaults and flags, resets
        /// the parser, and then resets the writer, which closes any open target without ending its
        /// elements.
        /// </summary>
        public void Reset()
        {
            // Reset
            inputText = "";
            textBuffer = new System.Text.StringBuilder();
            inputFile = "";
            outputFile = "";
            this.settings.Reset();
            overwrite = false;
            closeInput = false;
            writerStarted = false;
            includeXmlDeclaration = true;
            this.reader.Reset();
            // reset the write info
            writer.Reset();
        }
        // ------------------------------ read methods ------------------------------
        public void Process()
        {
            // A file name takes precedence over inputStream: it is opened here and always closed
            // afterwards, while a caller's stream is closed only if CloseInputStreamAfterProcess
            // is true. With neither, inputText is parsed in one call and the parser is not reset
            // first.
            if (inputStream != null || GetLength(inputFile) > 0)
            {
                try
                {
                    this.reader.Reset();  // treat read as if we are starting a new xml doc
                    if (GetLength(inputFile) > 0)
                    {
                        inputStream = new FileReader(inputFile);
                        closeInput = true;
                    }
                    else
                    {
                        closeInput = closeInputStreamAfterProcess;
                    }
                    System.IO.TextReader i = PlatformUtil.CreateStreamReader(inputStream, State.GetCharset());
                    // Reads decoded characters in chunks of 128 * 1024 = 131072 and parses each as
                    // it arrives, so a large file is never held whole and Parse receives the text
                    // split at arbitrary points.
                    char[] s = new char[128 * 1024];
                    int u = 0;
                    while ((u = i.Read(s, 0, s.Length)) > 0)
                    {
                        string z = new string(s, 0, u);
                        this.reader.Parse(z);
                    }
                }
                catch (System.IO.IOException ab)
                {
                    // For stream input the quoted file name is empty.
                    throw new MailProtocolException(305, "Can't read file \"" + inputFile + "\": " + MailProtocolException.DescribeError(ab));
                }
                finally
                {
                    // Close errors are ignored, and the field is cleared so a later Process cannot
                    // reuse a closed stream.
                    if (closeInput && inputStream != null)
                    {
                        try
                        {
                            inputStream.Close();
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        inputStream = null;
                    }
                }
            }
            else
            {
                this.reader.Parse(inputText);
            }
        }
        // ----------------------------- write methods ------------------------------
        public void FinishWriting()
        {
            // perform a graceful close of the doc
            // this includes appending all unclosed elements onto the doc
            writer.FinishWriting();
            // Clearing the flag makes the next write run EnsureWriterStarted again and write a
            // fresh declaration.
            writerStarted = false;
        }
        public void WriteStartElement(string g, string i)
        {
            // Every write method starts with this call so the declaration precedes the first
            // element.
            this.EnsureWriterStarted();
            writer.StartElement(g, i);
        }
        public void WriteEndElement()
        {
            // WriteEnd, closes last open tag
            this.EnsureWriterStarted();
            writer.EndElement();
        }
        public void WriteElementWithText(string g, string i, string s)
        {
            // Write, start tag, set content, end tag
            this.EnsureWriterStarted();
            writer.WriteElement(g, i, s);
        }
        public bool HasXPath(string g)
        {
            // HasXPath
            return this.reader.HasXPath(g);
        }
        public bool HasFeature(string g)
        {
            return this.reader.HasFeature(g);
        }
        public string EscapeText(string g)
        {
            return this.reader.EscapeText(g);
        }
        /// <summary>
        /// A flag entry is a query that returns the current value as text; any other entry sets it
        /// and returns "". The names in the first test go to the parser unchanged, the rest are
        /// matched one by one here, and unknown names fall through to ProviderBase.
        /// </summary>
        protected internal override string ApplyConfig(ConfigEntry g)
        {
            if (g.NameEquals("HTMLComments") || g.NameEquals("ErrorOnEmptyAttr") || g.NameEquals("CheckPendingException") || g.NameEquals("CurrentElementOffset") || g.NameEquals("ValidateLessThanSign") || g.NameEquals("AllowReservedCharacters"))
            {
                return this.reader.ApplyConfig(g);
            }
            else
            {
                if (g.NameEquals("IgnoreBadAttributePrefixes"))
                {
                    if (g.IsFlag()) return this.reader.GetIgnoreBadAttributePrefixes().ToString() ?? "";
                    this.reader.SetIgnoreBadAttributePrefixes(g.AsBool());
                }
                else if (g.NameEquals("IgnoreBadElementPrefixes"))
                {
                    if (g.IsFlag())
                    {
                        return this.reader.GetIgnoreBadElementPrefixes().ToString() ?? "";
                    }
                    this.reader.SetIgnoreBadElementPrefixes(g.AsBool());
                }
                else if (g.NameEquals("CacheContent"))
                {
                    if (g.IsFlag())
                    {
                        return this.reader.GetCacheContent().ToString() ?? "";
                    }
                    this.reader.SetCacheContent(g.AsBool());
                }
                else if (g.NameEquals("ResolveXPathOnSet"))
                {
                    if (g.IsFlag())
                    {
                        return this.reader.GetResolveXPathOnSet().ToString() ?? "";
                    }
                    this.reader.SetResolveXPathOnSet(g.AsBool());
                }
                else if (g.NameEquals("CustomNamespace"))
                {
                    // Can only be set: it sets the parser's charset, and a query returns "".
                    if (g.IsFlag()) return "";
                    this.reader.SetCharset(g.GetValue());
                }
                else if (g.NameEquals("PreserveWhitespace"))
                {
                    if (g.IsFlag())
                    {
                        return this.reader.GetPreserveWhitespace().ToString() ?? "";
                    }
                    this.reader.SetPreserveWhitespace(g.AsBool());
                }
                else if (g.NameEquals("HasXPath") && !g.IsFlag())
                {
                    return this.reader.HasXPath(g.GetValue()).ToString() ?? "";
                }
                else if (g.NameEquals("AllowLeadingDigit"))
                {
                    if (g.IsFlag()) return this.reader.GetAllowLeadingDigit().ToString() ?? "";
                    this.reader.SetAllowLeadingDigit(g.AsBool());
                }
                else if (g.NameEquals("FlushOnEOL"))
                {
                    if (g.IsFlag()) return this.reader.GetFlushOnEol().ToString() ?? "";
                    this.reader.SetFlushOnEol(g.AsBool());
                }
                else if (g.NameEquals("XContents") && g.IsFlag())
                {
                    return this.reader.GetXContents();
                }
                else if (g.NameEquals("CloseInputStreamAfterProcess"))
                {
                    if (g.IsFlag()) return closeInputStreamAfterProcess.ToString() ?? "";
                    closeInputStreamAfterProcess = g.AsBool();
                }
                else if (g.NameEquals("CloseStream") || g.NameEquals("CloseOutputStreamAfterProcess"))
                {
                    // Stored here and handed to the writer only in EnsureWriterStarted, so a
                    // change applies from the next document.
                    if (g.IsFlag()) return closeOutputStream.ToString() ?? "";
                    closeOutputStream = g.AsBool();
                }
                else if (g.NameEquals("QuoteChar"))
                {
                    // QuoteChar, EOL and Indent go to the writer at once and affect the next
                    // output it writes.
                    if (g.IsFlag()) return writer.GetQuoteChar().ToString() ?? "";
                    writer.SetQuoteChar(g.GetValue()[0]);
                }
                else if (g.NameEquals("EOL"))
                {
                    if (g.IsFlag()) return writer.GetNewLine() ?? "";
                    writer.SetNewLine(g.GetValue());
                }
                else if (g.NameEquals("IncludeXMLDeclaration"))
                {
                    if (g.IsFlag()) return includeXmlDeclaration.ToString() ?? "";
                    includeXmlDeclaration = g.AsBool();
                }
                else if (g.NameEquals("Indent"))
                {
                    if (g.IsFlag()) return writer.GetIndentString() ?? "";
                    writer.SetIndentString(g.GetValue());
                }
                else if (g.NameEquals("ExtraSpaceChars"))
                {
                    if (g.IsFlag()) return this.reader.GetExtraSpaceChars() ?? "";
                    this.reader.SetExtraSpaceChars(g.GetValue());
                }
                else if (g.NameEquals("ExtraNameChars"))
                {
                    if (g.IsFlag()) return this.reader.GetExtraNameChars() ?? "";
                    this.reader.SetExtraNameChars(g.GetValue());
                }
                else if (g.NameEquals("Offset"))
                {
                    // Read-only: a non-flag entry changes nothing and returns "".
                    if (g.IsFlag()) return this.reader.GetOffset().ToString() ?? "";
                }
                else if (g.NameEquals("IncludeElementPrefix"))
                {
                    if (g.IsFlag()) return this.reader.GetIncludeElementPrefix().ToString() ?? "";
                    this.reader.SetIncludeElementPrefix(g.AsBool());
                }
                else if (g.NameEquals("DisableEvalEntityEvent"))
                {
                    if (g.IsFlag()) return this.reader.GetDisableEvalEntityEvent().ToString() ?? "";
                    this.reader.SetDisableEvalEntityEvent(g.AsBool());
                }
                else if (g.NameEquals("FireAttributeEvent"))
                {
                    if (g.IsFlag()) return this.reader.GetFireAttributeEvent().ToString() ?? "";
                    this.reader.SetFireAttributeEvent(g.AsBool());
                }
                else if (g.NameEquals("StringProcessingOptions"))
                {
                    if (g.IsFlag()) return this.reader.GetStringProcessingOptions().ToString() ?? "";
                    this.reader.SetStringProcessingOptions(g.AsInt());
                }
                else if (g.NameEquals("RawText") && g.IsFlag())
                {
                    return this.reader.GetRawText();
                }
                else return base.ApplyConfig(g);   // ProviderBase handles common options
                   
                return "";
            }
        }

        /// <summary>
        /// Runs once per document. With an output file and Overwrite false, an existing file stops
        /// the write with error 304 before anything is opened. SetOutputStream is called after
        /// SetOutputFile, so a non-null stream wins when both are set. With the default settings
        /// the declaration reads &lt;?xml version="1.0" encoding="…" standalone="yes"?&gt;, the
        /// encoding text being the writer's charset name.
        /// </summary>
        private void EnsureWriterStarted()
        {
            if (!writerStarted)
            {
                if (GetLength(outputFile) > 0)
                {
                    FileFormatDetector s = new FileFormatDetector(outputFile);
                    if (!overwrite && s.Exists())
                    {
                        throw new MailProtocolException(304, "OutputFile already exists and Overwrite is False.");
                    }
                }
                writer.SetOutputFile(outputFile);
                writer.SetOutputStream(outputStream);
                writer.SetCloseStream(closeOutputStream);
                if (!this.settings.IsVersionEmpty() && includeXmlDeclaration)
                {
                    writer.WriteXmlDeclaration(this.settings.GetVersion(), !ByteSlicer.IsNullOrEmpty(this.settings.GetEncoding()), this.settings.IsStandalone());
                }
                writerStarted = true;
            }
        }
        // callbacks
        public void NotifyComment(string g)
        {
            // Each callback below forwards its arguments unchanged to the handler and does nothing
            // when none was supplied.
            if (handler != null)
            {
                handler.FireComment(g);
            }
        }
        public void NotifyEntityReference(string g, string i)
        {
            if (handler != null)
            {
                handler.FireEntityReference(g, i);
            }
        }
        public void NotifyText(string g)
        {
            if (handler != null)
            {
                handler.FireText(g);
            }
        }
        public void NotifyCData(string g)
        {
            if (handler != null)
            {
                handler.FireCData(g);
            }
        }
        public void NotifyDocumentType(string g, string[] i)
        {
            if (handler != null)
            {
                handler.FireDocumentType(g, i);
            }
        }
        public void NotifyStartAttribute(string g, string i, string s, bool u)
        {
            if (handler != null)
            {
                handler.FireStartAttribute(g, i, s, u);
            }
        }
        public void NotifyAttributeValue(string g, string i, string s, bool u)
        {
            if (handler != null)
            {
                handler.FireAttributeValue(g, i, s, u);
            }
        }
        public void NotifyWhitespace(string g)
        {
            if (handler != null)
            {
                handler.FireWhitespace(g);
            }
        }
        public void NotifyReferenceEnd(string g)
        {
            if (handler != null)
            {
                handler.FireReferenceEnd(g);
            }
        }
        public void NotifyProcessingInstruction(string g, string i)
        {
            if (handler != null)
            {
                handler.FireProcessingInstruction(g, i);
            }
        }
        public void NotifyDeclaration(string g)
        {
            if (handler != null)
            {
                handler.FireDeclaration(g);
            }
        }
        public override void FireError(int g, string i)
        {
            // Errors raised by the writer arrive here too, because the writer was given this
            // object as its error sink.
            if (handler != null)
            {
                handler.FireError(g, i);
            }
        }
        public void NotifyXmlDeclaration(string g)
        {
            if (handler != null)
            {
                handler.FireXmlDeclaration(g);
            }
        }
    }
}
