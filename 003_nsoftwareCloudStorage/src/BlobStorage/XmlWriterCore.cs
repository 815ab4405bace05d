/*
 * Writes XML element by element to an output file, a caller's stream, or, when neither is set, an
 * in-memory byte buffer that GetBytes returns. Every write first passes through ChangeState, which
 * opens the target lazily, closes a pending start tag, writes newlines and indentation, and checks
 * the call against the previous one recorded in lastState. Open elements sit on a stack of
 * OpenElement entries. Their namespace declarations are written when the start tag closes, so a
 * prefix already bound on an ancestor is not declared again. Text is escaped and encoded before it
 * reaches the target. FinishWriting ends all open elements and closes the target; Reset closes it
 * without ending them.
 */
using System;

namespace BlobStorage
{
    internal sealed class XmlWriterCore : ITimeoutSettings
    {
        /// <summary>
        /// Codes kept in lastState; ChangeState also receives codes 4 to 8, which have no named
        /// constant here and are stored the same way.
        /// </summary>
        private const int STARTDOC = 0;
        private const int STARTELE = 1;
        private const int ENDELE = 2;
        private const int ATTR = 3;
        /// <summary>
        /// Set only when the constructor's first argument implements IErrorSink; FireError drops
        /// errors otherwise.
        /// </summary>
        private IErrorSink errorSink;
        private string outputFile = "";
        // string for indenting, probably spaces or tabs
        private string indent = "\t";
        // string for the EOL, \n or \r\n
        private string newLine = "\r\n";
        // ToStream fields
        // used if the user calls ToStream
        private IStreamAdapter targetStream = null;
        /// <summary>
        /// The target actually written to; null until ChangeState opens the file or adopts
        /// targetStream, and while null, WriteBytes appends to buffer instead.
        /// </summary>
        private IStreamAdapter output = null;
        private bool closeStream = true;
        /// <summary>
        /// Decides whether CloseOutput closes output: always true for a file opened here, copied
        /// from closeStream for a caller's stream.
        /// </summary>
        private bool closeOutput = true;
        private ByteBuffer buffer = new ByteBuffer();
        // element context stack
        private ElementStack elements = new ElementStack();
        /// <summary>
        /// Code passed to the most recent ChangeState call; 0 after construction, Reset and
        /// FinishWriting.
        /// </summary>
        private int lastState = 0;
        /// <summary>
        /// Number of indent strings written before a new line; grows after a start tag's indent and
        /// shrinks when an element ends.
        /// </summary>
        private int depth = 0;
        // quote character for attribute values
        private char quoteChar = '"';
        // data has been written
        private bool dataWritten = false;
        public XmlWriterCore(object g, object s) : base(s)
        {
            if (g is IErrorSink)
            {
                errorSink = (IErrorSink)g;
            }
            ((ProviderBase)this).SetCharset("utf-8");
        }
        /// <summary>
        /// A non-empty file name clears the target stream, and a non-null stream clears the file
        /// name, so whichever is set last wins; null is stored as "". Neither changes an output
        /// that ChangeState has already opened.
        /// </summary>
        public void SetOutputFile(string g)
        {
            outputFile = (object)g != null ? g : "";
            if (outputFile.Length > 0)
            {
                this.targetStream = null;
            }
        }
        // Indent property
        public string GetIndentString()
        {
            return indent;
        }
        public void SetIndentString(string g)
        {
            indent = (object)g != null ? g : "";
        }
        // EOL property
        public string GetNewLine()
        {
            return newLine;
        }
        public void SetNewLine(string g)
        {
            newLine = (object)g != null ? g : "";
        }
        // CloseOutputStreamAfterProcess property
        public bool IsCloseStreamEnabled()
        {
            return closeStream;
        }
        public void SetCloseStream(bool g)
        {
            closeStream = g;
        }
        // QuoteChar property
        public char GetQuoteChar()
        {
            return quoteChar;
        }
        public void SetQuoteChar(char g)
        {
            quoteChar = g;
        }
        // the CharArray holder
        public byte[] GetBytes()
        {
            return buffer.ToArray();
        }
        /// <summary>
        /// For CloseStream and QuoteChar, a flag entry returns the current value as text and any
        /// other entry sets it, QuoteChar taking the first character of the value; the result after
        /// a set is "". Other names go to the base class.
        /// </summary>
        protected internal override string GetProperty(ConfigEntry g)
        {
            if (g.NameEquals("CloseStream"))
            {
                if (g.IsFlag()) return IsCloseStreamEnabled().ToString() ?? "";
                SetCloseStream(g.AsBool());
            }
            else if (g.NameEquals("QuoteChar"))
            {
                if (g.IsFlag()) return this.GetQuoteChar().ToString() ?? "";
                this.SetQuoteChar(g.GetValue()[0]);
            }
            else return base.GetProperty(g);
            return "";
        }
        /// <summary>
        /// Failures while closing the previous target are swallowed so the reset always completes;
        /// open elements are dropped without end tags and the in-memory buffer is emptied.
        /// </summary>
        public void Reset()
        {
            // reset all instance variables to new values
            try
            {
                CloseOutput();  // close and write previous to file or output stream
            }
            catch (MailProtocolException)
            {
            }
            buffer.ResetBuffer();
            elements.Clear();
            lastState = 0;
            depth = 0;
            dataWritten = false;
        }
        /// <summary>
        /// Ends every open element, then closes the target, and rethrows only after the state is
        /// reset; the first exception wins, so a failure in EndElement is reported even if the
        /// close fails as well. The buffer is not cleared, so GetBytes still returns the document
        /// afterwards.
        /// </summary>
        public void FinishWriting()
        {
            // performs a graceful close to the doc
            MailProtocolException g = null;
            try
            {
                while (elements.GetCount() > 0)
                {
                    EndElement();
                }
            }
            catch (MailProtocolException u)
            {
                g = u;
            }
            try
            {
                CloseOutput();  // close the target
            }
            catch (MailProtocolException u)
            {
                g = g != null ? g : u;
            }
            elements.Clear();
            lastState = 0;
            depth = 0;
            if (g != null)
            {
                throw g;
            }
        }
        public void SetOutputStream(IStreamAdapter g)
        {
            // sets the target stream
            this.targetStream = g;
            if (this.targetStream != null)
            {
                outputFile = "";
            }
        }
        /// <summary>
        /// Splits and validates the name, lets ChangeState close the parent's start tag and indent,
        /// then pushes the element and writes "&lt;name", leaving the tag open for declarations.
        /// The root gets an empty-prefix declaration already marked default, which CloseStartTag
        /// never writes. FindDeclaration runs after the push, so the element's own entries are
        /// searched too. Example: root "a:x" in namespace "ns1" finds no "a" entry and later gets
        /// xmlns:a="ns1"; a child "a:y" in "ns1" finds the parent's matching entry and adds
        /// nothing.
        /// </summary>
        public void StartElement(string g, string s)
        {
            // creates a new element, binding prefix if needed for this element only
            string[] u = new string[1];
            string[] w = new string[1];
            SplitName(g, w, u);
            ChangeState(1);
            OpenElement z = new OpenElement(w[0], u[0], s);
            if (elements.IsEmpty())
            {
                z.AddAttribute("", "").SetDefault(true);
            }
            elements.Push(z);
            if (FindDeclaration(w[0], s, true) == null)
            {
                z.AddAttribute(w[0], s);
            }
            WriteRaw("<" + g);
        }
        /// <summary>
        /// ChangeState runs before Pop so the closing element is still on top, which it needs for
        /// the end tag's name and its ContentStarted flag.
        /// </summary>
        public void EndElement()
        {
            // close the last element started
            ChangeState(2);
            elements.Pop();
        }
        /// <summary>
        /// Null or empty text leaves the start tag open, so EndElement closes it with " /&gt;"
        /// instead of writing a separate end tag.
        /// </summary>
        public void WriteElement(string g, string s, string u)
        {
            // start element, write the contents, close element
            this.StartElement(g, s);
            this.WriteContentText(u);
            EndElement();
        }
        /// <summary>
        /// Null or empty text writes nothing and leaves the state unchanged. Otherwise the text is
        /// escaped, and ContentStarted being set keeps WriteIndent from putting newlines around it.
        /// </summary>
        public void WriteContentText(string g)
        {
            // if available write the content to the currently open element
            if ((object)g != null && g.Length > 0)
            {
                ChangeState(4);
                this.WriteText(g, true);
            }
        }
        /// <summary>
        /// Allowed only before anything else or right after an element ended. The encoding text is
        /// the writer's own charset name; s only decides whether it appears, and u adds
        /// standalone="yes".
        /// </summary>
        public void WriteXmlDeclaration(string g, bool s, bool u)
        {
            // include a declaration with version info
            ChangeState(7);
            WriteRaw("<?xml version=");
            WriteQuoted(g);
            if (s)
            {
                WriteRaw(" encoding=");
                WriteQuoted(State.GetCharsetName());
            }
            if (u)
            {
                WriteRaw(" standalone=");
                WriteQuoted("yes");
            }
            WriteRaw("?>");
        }
        /// <summary>
        /// Splits at the first colon and returns prefix and local name through the one-element
        /// arrays: "a:b" gives "a" and "b", and a name without a colon gives an empty prefix. A
        /// leading colon as in ":b" leaves the flag false and throws error 402, as does any part
        /// that fails IsValidName.
        /// </summary>
        private void SplitName(string g, string[] s, string[] u)
        {
            s[0] = "";
            u[0] = g;
            bool w = false;
            int z = g.IndexOf(':');
            if (z > 0)
            {
                s[0] = ByteSlicer.Substring(g, 0, z);
                u[0] = ByteSlicer.Substring(g, z + 1);
                w = IsValidName(s[0]);
                w = w && IsValidName(u[0]);
            }
            else if (z < 0)
            {
                w = IsValidName(u[0]);
            }
            if (!w)
            {
                throw new MailProtocolException(402, "Invalid XML name: \"" + g + "\".");
            }
        }
        /// <summary>
        /// An empty string fails; otherwise the first character must pass IsNameStartChar and each
        /// later one IsNameChar, both from ContentWriter.
        /// </summary>
        private bool IsValidName(string g)
        {
            //  [4]  	 NameChar 	  ::=   	 Letter | Digit | '.' | '-' | '_' | ':' | CombiningChar | Extender 
            //	[5]  	 Name 	  ::=   	 (Letter | '_' | ':') (NameChar)*
            if (g.Length == 0) return false;
            else if (!ContentWriter.IsNameStartChar(g[0]))
            {
                return false;
            }
            int w = 1;
            while (w < g.Length)
            {
                if (ContentWriter.IsNameChar(g[w]))
                {
                }
                else return false;
                w++;
            }
            return true;
        }
        /// <summary>
        /// Opens output on first use: a file name is tried first, then targetStream, and with
        /// neither the output stays null so bytes go to buffer. Each code then writes or checks
        /// what must come before the new item, and the code is finally stored in lastState for the
        /// next call.
        /// </summary>
        private void ChangeState(int g)
        {
            // start, end, content,...
            OpenElement s;
            if (output == null)
            {
                if (outputFile.Length > 0)
                {
                    try
                    {
                        // A file opened here is always closed by CloseOutput, whatever closeStream
                        // says.
                        output = new BufferingStream((System.IO.Stream)new FileBackedStream(outputFile));
                        closeOutput = true;
                        dataWritten = false;
                    }
                    catch (System.IO.IOException)
                    {
                        string aa = "Cannot open file \"" + outputFile + "\".";
                        throw new MailProtocolException(306, aa);
                    }
                }
                else if (this.targetStream != null)
                {
                    output = this.targetStream;
                    closeOutput = closeStream;
                    dataWritten = false;
                }
            }
            // The current open element, or null when the stack is empty; for code 1 this is the
            // new element's parent, since StartElement pushes afterwards.
            s = elements.IsEmpty() ? null : (OpenElement)elements.Peek();
            switch (g)
            {
                case 1:
                    if (lastState == STARTELE || lastState == ATTR)
                    {
                        CloseStartTag(false);  // false = there is content to be had
                    }
                    // The indent is written before depth grows, so the root gets none and its
                    // child gets one indent string.
                    WriteIndent();
                    depth++;
                    break;
                case 2:
                    if (elements.IsEmpty())
                    {
                        throw new MailProtocolException(401, "No elements are currently open.");
                    }
                    // A still-open start tag means nothing was written inside, so the element
                    // self-closes and no end tag follows.
                    if (lastState == STARTELE || lastState == ATTR)
                    {
                        CloseStartTag(true);
                        depth--;
                    }
                    else
                    {
                        // Depth drops first so the end tag lines up with its start tag; if the
                        // element had text, WriteIndent writes nothing and "<a>text</a>" stays on
                        // one line.
                        depth--;
                        WriteIndent();
                        WriteRaw("</" + s.QualifiedName() + ">");
                    }
                    break;
                case 4:
                    if (elements.IsEmpty())
                    {
                        throw new MailProtocolException(401, "Can't write content text here.");
                    }
                    if (lastState == STARTELE || lastState == ATTR)
                    {
                        CloseStartTag(false);
                    }
                    s.ContentStarted = true;
                    break;
                case 3:
                    if (lastState != STARTELE && !(lastState == ATTR))
                    {
                        throw new MailProtocolException(401, "Attributes cannot be written at this time.");
                    }
                    break;
                case 5:
                    if (lastState == STARTELE || lastState == ATTR)
                    {
                        CloseStartTag(false);
                    }
                    WriteIndent();
                    break;
                case 6:
                    if (lastState == STARTELE || lastState == ATTR)
                    {
                        CloseStartTag(false);
                    }
                    s.ContentStarted = true;
                    break;
                case 7:
                    // Only at the very start (0) or right after an element ended (2).
                    if (lastState != STARTDOC && !(lastState == ENDELE))
                    {
                        throw new MailProtocolException(401, "Cannot write an XML declaration at this time.");
                    }
                    break;
                case 8:
                    if (lastState == STARTELE || lastState == ATTR)
                    {
                        CloseStartTag(false);
                    }
                    if (s != null)
                    {
                        s.ContentStarted = true;
                    }
                    break;
            }
            lastState = g;
        }
        /// <summary>
        /// Writes each declaration not yet marked default as xmlns or xmlns:prefix with its quoted
        /// value, then marks it so it is written only once. g true ends the tag with " /&gt;",
        /// false with "&gt;".
        /// </summary>
        private void CloseStartTag(bool g)
        {
            OpenElement s = (OpenElement)elements.Peek();
            for (int u = 0; u < s.Attributes.Count; u++)
            {
                NamespaceDeclaration2 w = (NamespaceDeclaration2)s.Attributes[u];
                // only write {prefix}:{n}={v} if it was not output in a parent element
                if (!w.IsDefault())
                {
                    w.SetDefault(true);
                    WriteRaw(" xmlns");
                    if (w.GetPrefix().Length > 0)
                    {
                        WriteRaw(":" + w.GetPrefix());
                    }
                    WriteRaw("=");
                    WriteQuoted(w.GetValue());
                }
            }
            WriteRaw(g ? " />" : ">");
        }
        /// <summary>
        /// Walks the stack by index and stops at the first element that declares prefix g. It
        /// returns that declaration when the value matches s, otherwise null so the caller adds a
        /// new binding. The exception is raised only when the match is at index 0 and u is false;
        /// StartElement passes true.
        /// </summary>
        private NamespaceDeclaration2 FindDeclaration(string g, string s, bool u)
        {
            for (int w = 0; w < elements.GetCount(); w++)
            {
                OpenElement z = (OpenElement)elements.GetAt(w);
                NamespaceDeclaration2 aa = z.FindAttribute(g);
                if (aa != null)
                {
                    if (aa.MatchesValue(s))
                    {
                        return aa;
                    }
                    if (w == 0 && !u)
                    {
                        string ae = "The prefix \"" + g + "\" cannot be mapped to namespace \"" + s + "\" because it has already been mapped to \"" + aa.GetValue() + "\".";
                        throw new MailProtocolException(401, ae);
                    }
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Writes nothing before the first byte of output or when the current element already has
        /// text; otherwise writes newLine and then indent once per level. With the defaults at
        /// depth 2 this is "\r\n\t\t".
        /// </summary>
        private void WriteIndent()
        {
            // write a new line if there is a current element there
            if (!dataWritten) return;
            if (!elements.IsEmpty())
            {
                OpenElement u = (OpenElement)elements.Peek();
                if (u.ContentStarted)
                {
                    return;  // this element has had content before
                }
            }
            if (newLine.Length > 0)
            {
                WriteRaw(newLine);
            }
            if (indent.Length > 0)
            {
                for (int ab = 0; ab < depth; ab++)
                {
                    WriteRaw(indent);
                }
            }
        }
        /// <summary>
        /// Escape replaces both quote characters, so the value cannot end the attribute early
        /// whichever quoteChar is set.
        /// </summary>
        private void WriteQuoted(string g)
        {
            // escape attribute data / content
            WriteRaw(quoteChar.ToString() + Escape(g) + quoteChar.ToString());
        }
        private void WriteRaw(string g)
        {
            // don't escape
            this.WriteText(g, false);
        }
        /// <summary>
        /// Escaping is used for content text; WriteRaw passes false for the tags and syntax this
        /// class builds itself.
        /// </summary>
        private void WriteText(string g, bool s)
        {
            // this method writes the given string to the target
            if ((object)g != null && g.Length > 0)
            {
                // escape if requested
                string w = s ? Escape(g) : g;
                // convert to byte[] with correct encoding and write
                WriteBytes(State.Encode(w));
            }
        }
        /// <summary>
        /// Marks data as written even when only buffering; I/O failures on the target are rethrown
        /// as MailProtocolException.
        /// </summary>
        private void WriteBytes(byte[] g)
        {
            dataWritten = true;
            if (output != null)
            {
                try
                {
                    output.Write(g, 0, g.Length);
                }
                catch (System.IO.IOException u)
                {
                    throw new MailProtocolException(u);
                }
            }
            else
            {
                buffer.AppendBytes(g);
            }
        }
        /// <summary>
        /// The output is closed only when closeOutput allows, but output and targetStream are
        /// cleared in every case. A later document therefore needs a new stream, while a stored
        /// output file name is reopened by the next ChangeState.
        /// </summary>
        private void CloseOutput()
        {
            MailProtocolException g = null;
            if (closeOutput && output != null)
            {
                try
                {
                    output.Close();
                }
                catch (System.IO.IOException u)
                {
                    g = new MailProtocolException(u);
                }
            }
            // reset the fields.
            this.targetStream = output = null;
            dataWritten = false;
            if (g != null)
            {
                throw g;
            }
        }
        /// <summary>
        /// "&amp;" is replaced first; done later, it would turn the "&amp;" of an already produced
        /// "&amp;lt;" into "&amp;amp;lt;".
        /// </summary>
        private string Escape(string g)
        {
            // escape all non-char data (e.g. quotes in attribute values)
            g = g.Replace("&", "&amp;");
            g = g.Replace("<", "&lt;");
            g = g.Replace(">", "&gt;");
            g = g.Replace("\"", "&quot;");
            g = g.Replace("'", "&apos;");
            return g;
        }
        public override void FireError(int g, string s)
        {
            if (errorSink != null)
            {
                errorSink.FireError(g, s);
            }
        }
    }
}
