/*
 * Splits a MIME body at a byte delimiter and models the headers and content of a single MIME part.
 * BoundaryScanStream buffers an IStreamAdapter and searches each loaded window for the delimiter.
 * A read that reaches the delimiter returns -2 and the end of input returns -1, so callers can
 * drain one part at a time with ReadText, ReadAllBytes or ReadUntilBoundary, and can switch
 * delimiters with ResetBoundary. LimitedStream seeks an input to an offset and hands out at most a
 * given number of bytes, or all of them when the length is -1. IOExceptions from the wrapped input
 * are held and rethrown by the next read. MimePart2 stores a part's Content-Type,
 * Content-Disposition, Content-ID and transfer-encoding values, infers type and encoding from file
 * extensions or byte content, and rebuilds headers from those fields. For a part created as not
 * loaded, it calls the owning MimeMessage's EncodePart once, when content is first requested.
 */
using System;
using System.Collections;
using System.Globalization;

namespace BlobStorage {
    /// <summary>
    /// Bytes from position up to dataEnd are loaded but unread. Bytes at or past refillThreshold
    /// are not handed out before a refill, so a delimiter cut off by the end of the loaded data is
    /// completed before any of it can be returned as content.
    /// </summary>
    internal sealed class BoundaryScanStream : IStreamAdapter {
        // Fields
        private IStreamAdapter input;
        /// <summary>
        /// Starts past the end of the 20000-byte buffer, so no position can match a boundary before
        /// the first scan. FindBoundary likewise uses dataEnd + 1 for "not found", a position reads
        /// never reach.
        /// </summary>
        private int boundaryIndex = 20001;
        /// <summary>
        /// First position at which a full delimiter no longer fits in the loaded data. Starting at
        /// 0 with position 0 makes the first ReadByte refill before it returns anything.
        /// </summary>
        private int refillThreshold = 0;
        private int position = 0;
        private bool hasMoreData = true;
        /// <summary>
        /// Holds an IOException caught during a refill; each later Read or ReadByte throws it
        /// instead of returning data.
        /// </summary>
        internal System.IO.IOException PendingError = null;
        /// <summary>
        /// Total bytes taken from input; GetPosition subtracts the unread buffered span from it.
        /// </summary>
        private int totalRead = 0;
        private byte[] buffer = new byte[20000];
        private int dataEnd = 0;
        private int bufferSize = 20000;
        private bool boundaryReached = false;
        /// <summary>
        /// When set, a delimiter match only counts if the byte after it is '-', CR, LF, space or
        /// tab; other matches are treated as ordinary content.
        /// </summary>
        private bool delimiterCheck = false;
        private byte[] delimiter;

        // Methods
        internal BoundaryScanStream(IStreamAdapter input, byte[] delimiter) {
            this.input = input;
            this.delimiter = delimiter;
        }

        /// <summary>
        /// Recomputes refillThreshold and boundaryIndex for the loaded data from position onward.
        /// Example: dataEnd 100 and a 10-byte delimiter give refillThreshold 91, because a
        /// delimiter starting at 91 would need byte 100, which is not loaded yet.
        /// </summary>
        private void FindBoundary() {
            this.refillThreshold = (this.dataEnd - this.delimiter.Length) + 1;
            int index = this.position;
            while (true) {
                index = ByteBuffer.IndexOfBytesInRange(this.buffer, this.delimiter, index, this.dataEnd);
                // With the check on, a match followed by any other byte is stepped over and the
                // search resumes after it. A match ending at the buffer's last byte is accepted,
                // since there is no following byte to test.
                if (((this.delimiterCheck && (index != -1)) && (this.buffer.Length > (index + this.delimiter.Length))) && !((((this.buffer[index + this.delimiter.Length] == 0x2d) || (this.buffer[index + this.delimiter.Length] == 13)) || (this.buffer[index + this.delimiter.Length] == 10)) || ((this.buffer[index + this.delimiter.Length] == 0x20) || (this.buffer[index + this.delimiter.Length] == 9)))) {
                    index += this.delimiter.Length;
                } else {
                    // A miss maps to dataEnd + 1 so that no read position equals it.
                    this.boundaryIndex = (index != -1) ? index : (this.dataEnd + 1);
                    return;
                }
            }
        }

        public void SetDelimiterCheck(bool value) {
            this.delimiterCheck = value;
        }

        /// <summary>
        /// Switches to a new delimiter mid-stream and clears the boundary flag. If fewer unread
        /// bytes remain than the new delimiter's length, it refills first so the scan can see a
        /// complete match.
        /// </summary>
        public void ResetBoundary(byte[] delimiter) {
            this.boundaryReached = false;
            this.delimiter = delimiter;
            if ((this.position + delimiter.Length) > this.dataEnd) {
                this.Refill();
            }
            this.FindBoundary();
        }

        /// <summary>
        /// Moves the unread bytes to the front of the buffer and fills the rest from input; a -1
        /// from input marks the end and counts as 0 bytes. boundaryIndex is left stale, so every
        /// caller runs FindBoundary afterwards.
        /// </summary>
        private void Refill() {
            int pending = this.dataEnd - this.position;
            Array.Copy(this.buffer, this.position, this.buffer, 0, pending);
            this.refillThreshold -= this.position;
            this.position = 0;
            try {
                int read = this.input.Read(this.buffer, pending, this.bufferSize - pending);
                this.hasMoreData = read != -1;
                if (!this.hasMoreData) {
                    read = 0;
                }
                this.dataEnd = pending + read;
                this.totalRead += read;
            } catch (System.IO.IOException exception) {
                this.PendingError = exception;
            }
        }

        /// <summary>
        /// Replaces the buffer with one of exactly size bytes, keeping the unread bytes at the
        /// front, and reads into the rest. The new size also becomes bufferSize for later refills.
        /// </summary>
        private void GrowAndRefill(int size) {
            int pending = this.dataEnd - this.position;
            byte[] sourceArray = this.buffer;
            Array.Copy(sourceArray, this.position, this.buffer = new byte[this.bufferSize = size], 0, pending);
            this.position = 0;
            try {
                int read = this.input.Read(this.buffer, pending, size - pending);
                this.hasMoreData = read != -1;
                if (!this.hasMoreData) {
                    read = 0;
                }
                this.dataEnd = pending + read;
                this.totalRead += read;
            } catch (System.IO.IOException exception) {
                this.PendingError = exception;
            }
        }

        /// <summary>
        /// Returns a byte 0-255, or -1 at end of input. It returns -2 once when the delimiter is
        /// reached: the delimiter bytes are consumed, boundaryReached is set and the next boundary
        /// is searched. After the input reports its end, the remaining buffered bytes come back
        /// without boundary checks.
        /// </summary>
        public override int ReadByte() {
            if (this.PendingError != null) {
                throw this.PendingError;
            }
            if (!this.hasMoreData) {
                return (this.position >= this.dataEnd) ? -1 : this.buffer[this.position++];
            }
            if (this.position == this.boundaryIndex) {
                this.position += this.delimiter.Length;
                this.FindBoundary();
                this.boundaryReached = true;
                return -2;
            }
            // At the threshold a delimiter could straddle the end of the loaded data, so the
            // buffer is refilled and rescanned before this byte is returned.
            if (this.position == this.refillThreshold) {
                this.Refill();
                this.FindBoundary();
                return this.ReadByte();
            }
            return this.buffer[this.position++];
        }

        /// <summary>
        /// Returns a positive count, -2 when sitting on a delimiter, or -1 when the input is
        /// exhausted and nothing is left. A read never crosses a boundary: it stops just before the
        /// delimiter, and the next call returns -2.
        /// </summary>
        public override int Read(byte[] destination, int off, int len) {
            if (this.PendingError != null) {
                throw this.PendingError;
            }
            if (!this.hasMoreData) {
                // After end of input the count is the smaller of len and the unread bytes; if none
                // are left the result is -1.
                int count = (len < (this.dataEnd - this.position)) ? len : (this.dataEnd - this.position);
                if (count == 0) {
                    return -1;
                }
                Array.Copy(this.buffer, this.position, destination, off, count);
                this.position += count;
                return count;
            }
            if (this.position == this.boundaryIndex) {
                this.position += this.delimiter.Length;
                this.FindBoundary();
                this.boundaryReached = true;
                return -2;
            }
            // The request would reach a boundary inside the loaded data, so only the bytes before
            // it are copied. Example: position 10, boundaryIndex 50 and len 100 copy 40 bytes and
            // leave position on the delimiter.
            if (((this.position + len) >= this.boundaryIndex) && (this.boundaryIndex < this.dataEnd)) {
                int toBoundary = this.boundaryIndex - this.position;
                Array.Copy(this.buffer, this.position, destination, off, toBoundary);
                this.position = this.boundaryIndex;
                return toBoundary;
            }
            // Bytes within one delimiter length of dataEnd are held back, so a partial delimiter
            // is never copied out as data.
            if ((this.position + len) <= (this.dataEnd - this.delimiter.Length)) {
                if ((this.position + len) <= this.refillThreshold) {
                    Array.Copy(this.buffer, this.position, destination, off, len);
                    this.position += len;
                    return len;
                }
                this.Refill();
                this.FindBoundary();
                return this.Read(destination, off, len);
            }
            // The request does not fit with a delimiter's worth of look-ahead, so the buffer grows
            // to len plus the delimiter length. Example: a 20000-byte read with a 40-byte
            // delimiter grows the buffer to 20040 bytes.
            this.GrowAndRefill(len + this.delimiter.Length);
            this.FindBoundary();
            return this.Read(destination, off, len);
        }

        /// <summary>
        /// Drains the current part until ReadFully returns a negative value, collects the bytes and
        /// decodes them with the given codec. IOExceptions are rethrown as MailProtocolException.
        /// </summary>
        public string ReadText(MimeHeaderCodec encoding) {
            // 0x4e20 is 20000, the same as the scanner's initial buffer size.
            byte[] chunk = new byte[0x4e20];
            ByteBuffer collected = new ByteBuffer();
            try {
                int count;
                while ((count = this.ReadFully(chunk)) >= 0) {
                    collected.AppendRange(chunk, 0, count);
                }
                return encoding.DecodeBytesToString(collected.ToArray());
            } catch (System.IO.IOException e) {
                throw new MailProtocolException(e);
            }
        }

        /// <summary>
        /// Runs the same drain loop as ReadText but returns the raw bytes of the part.
        /// </summary>
        public byte[] ReadAllBytes() {
            byte[] chunk = new byte[0x4e20];
            ByteBuffer collected = new ByteBuffer();
            try {
                int count;
                while ((count = this.ReadFully(chunk)) >= 0) {
                    collected.AppendRange(chunk, 0, count);
                }
                return collected.ToArray();
            } catch (System.IO.IOException e) {
                throw new MailProtocolException(e);
            }
        }

        /// <summary>
        /// Offset of the next unread byte, counted from where this scanner began reading input:
        /// bytes read minus bytes still buffered. Example: 5000 read, dataEnd 3000 and position
        /// 1000 give 3000.
        /// </summary>
        internal long GetPosition() {
            return (this.totalRead - (this.dataEnd - this.position));
        }

        internal long GetTotalRead() {
            return this.totalRead;
        }

        /// <summary>
        /// Skips the rest of the current part. Returns true when the drain stopped on -2 and false
        /// when it stopped on -1; an IOException becomes MailProtocolException with code 305.
        /// </summary>
        internal bool ReadUntilBoundary() {
            byte[] chunk = new byte[0x4e20];
            int count;
            try {
                while ((count = this.ReadFully(chunk)) >= 0) {
                    continue;
                }
            } catch (System.IO.IOException) {
                throw new MailProtocolException(305, "Could not read file.");
            }
            return (count == -2);
        }

        /// <summary>
        /// Closing the scanner closes the wrapped input too.
        /// </summary>
        public override void Close() {
            this.input.Close();
        }
    }


    /// <summary>
    /// Reads a window of an input: the constructor seeks to the start offset, and reads stop after
    /// the given length. A length of -1 means no limit.
    /// </summary>
    internal sealed class LimitedStream : IStreamAdapter {
        // Fields
        private IStreamAdapter input;
        private long remaining;
        private bool closeInput = true;
        private System.IO.IOException pendingError = null;

        // Methods
        internal LimitedStream(IStreamAdapter input, long position, long length, bool disposeInput) {
            // An IOException from Seek, or a seek landing elsewhere, is stored here and thrown by
            // the first read instead of escaping the constructor.
            this.input = input;
            try {
                if (input.Seek(position) != position) {
                    this.pendingError = new System.IO.IOException();
                }
            } catch (System.IO.IOException exception) {
                this.pendingError = exception;
            }
            this.remaining = length;
            this.closeInput = disposeInput;
        }

        public override int Read(byte[] destination, int off, int len) {
            // A request that runs past the end of destination is clipped to the space left. Bytes
            // are copied one at a time through ReadByte, so the limit and any stored error apply.
            // The count is 0, not -1, once the window or the input is exhausted.
            if ((off + len) > destination.Length) {
                len = destination.Length - off;
            }
            int count = 0;
            while (count < len) {
                int value = this.ReadByte();
                if (value == -1) {
                    break;
                }
                destination[off++] = (byte)value;
                count++;
            }
            return count;
        }

        public override int ReadByte() {
            if (this.pendingError != null) {
                throw this.pendingError;
            }
            // -1 is the unlimited marker, so remaining is never decremented in that case.
            if (this.remaining == -1L) {
                return this.input.ReadByte();
            }
            if (this.remaining > 0L) {
                this.remaining -= 1L;
                return this.input.ReadByte();
            }
            return -1;
        }

        public override void Close() {
            // The input is closed only when the constructor received disposeInput true.
            if (this.closeInput) {
                this.input.Close();
            }
        }
    }


    /// <summary>
    /// Represents one MIME part: the fields read from its headers, content held as text, bytes or a
    /// stream, and offsets into a source message. BuildHeaders generates header entries from these
    /// fields, but only when Headers is empty.
    /// </summary>
    internal sealed class MimePart2 : ConfigBase {
        // Fields
        private static string[] EncodingNames;
        private static char[] InvalidFileNameChars;
        /// <summary>
        /// Maps a lowercase file extension to a two-element array of content type and
        /// transfer-encoding name; ApplyFileName reads it.
        /// </summary>
        private static Hashtable ExtensionMimeTypes;
        protected internal string ContentTypeParams = "";
        protected internal string DispositionParams = "";
        protected internal string FileName = "";
        protected internal IStreamAdapter ContentStream = null;
        protected internal string Charset = "";
        protected internal IStreamAdapter DecodedStream = null;
        protected internal string ContentId = "";
        protected internal string Boundary = "";
        /// <summary>
        /// False marks a part whose body has not been loaded; the first GetContent or
        /// GetTextContent then calls the owning message's EncodePart.
        /// </summary>
        protected internal bool IsLoaded = true;
        private MimeMessage message = null;
        /// <summary>
        /// -1 marks an unset offset or length. EnsureLoaded sets ContentOffset to 0 and
        /// ContentLength to the loaded content size.
        /// </summary>
        public long ContentOffset = -1L;
        public long ContentLength = -1L;
        public long StartOffset = -1L;
        public long EndOffset = -1L;
        private bool keepFormat = false;
        public byte[] Content = EnvironmentInfo.EmptyBytes;
        protected internal ObjectList2 Headers = new ObjectList2();
        protected internal string ContentType = "";
        /// <summary>
        /// -1 means the transfer encoding matched no known name; TransferEncoding may still hold
        /// the raw text.
        /// </summary>
        public int EncodingIndex = -1;
        protected internal string TransferEncoding = "";
        protected internal string Name = "";
        protected internal string TextContent = "";
        protected internal string Disposition = "";
        /// <summary>
        /// BuildHeaders appends these after the headers it generates.
        /// </summary>
        protected internal ObjectList2 ExtraHeaders = new ObjectList2();


        static MimePart2() {
            EncodingNames = new string[] { "7bit", "quoted-printable", "base64", "8bit", "binary", "uuencode" };
            InvalidFileNameChars = new char[] { '\\', '/', '"', ':', '?', '*', '<', '>', '|' };
            ExtensionMimeTypes = new Hashtable();
            ExtensionMimeTypes.Add("avi", new string[] { "video/avi", EncodingNames[2] });
            ExtensionMimeTypes.Add("bmp", new string[] { "image/bmp", EncodingNames[1] });
            ExtensionMimeTypes.Add("com", new string[] { "application/octet-stream", EncodingNames[2] });
            ExtensionMimeTypes.Add("css", new string[] { "text/css", EncodingNames[1] });
            ExtensionMimeTypes.Add("doc", new string[] { "application/msword", EncodingNames[2] });
            ExtensionMimeTypes.Add("exe", new string[] { "application/octet-stream", EncodingNames[2] });
            ExtensionMimeTypes.Add("gif", new string[] { "image/gif", EncodingNames[1] });
            ExtensionMimeTypes.Add("gz", new string[] { "application/gzip", EncodingNames[2] });
            ExtensionMimeTypes.Add("htm", new string[] { "text/html", EncodingNames[1] });
            ExtensionMimeTypes.Add("html", new string[] { "text/html", EncodingNames[1] });
            ExtensionMimeTypes.Add("jpg", new string[] { "image/jpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("jpeg", new string[] { "image/jpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("mid", new string[] { "audio/midi", EncodingNames[2] });
            ExtensionMimeTypes.Add("midi", new string[] { "audio/midi", EncodingNames[2] });
            ExtensionMimeTypes.Add("mjpg", new string[] { "video/x-motion-jpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("mov", new string[] { "video/quicktime", EncodingNames[2] });
            ExtensionMimeTypes.Add("mp2", new string[] { "audio/mpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("mp3", new string[] { "audio/mpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("mpeg", new string[] { "video/mpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("mpg", new string[] { "video/mpeg", EncodingNames[2] });
            ExtensionMimeTypes.Add("pdf", new string[] { "application/pdf", EncodingNames[2] });
            ExtensionMimeTypes.Add("png", new string[] { "image/png", EncodingNames[2] });
            ExtensionMimeTypes.Add("ppt", new string[] { "application/mspowerpoint", EncodingNames[2] });
            ExtensionMimeTypes.Add("sgm", new string[] { "text/sgml", EncodingNames[1] });
            ExtensionMimeTypes.Add("sgml", new string[] { "text/sgml", EncodingNames[1] });
            ExtensionMimeTypes.Add("swf", new string[] { "application/x-shockwave-flash", EncodingNames[2] });
            ExtensionMimeTypes.Add("tar", new string[] { "application/x-tar", EncodingNames[2] });
            ExtensionMimeTypes.Add("tif", new string[] { "image/tiff", EncodingNames[2] });
            ExtensionMimeTypes.Add("tiff", new string[] { "image/tiff", EncodingNames[2] });
            ExtensionMimeTypes.Add("txt", new string[] { "text/plain", EncodingNames[1] });
            ExtensionMimeTypes.Add("wav", new string[] { "audio/wav", EncodingNames[2] });
            ExtensionMimeTypes.Add("wma", new string[] { "audio/x-ms-wma", EncodingNames[2] });
            ExtensionMimeTypes.Add("wmv", new string[] { "video/x-ms-wmv", EncodingNames[2] });
            ExtensionMimeTypes.Add("xml", new string[] { "text/xml", EncodingNames[1] });
            ExtensionMimeTypes.Add("zip", new string[] { "application/x-compressed", EncodingNames[2] });
        }

        public MimePart2() : this(true, (MimeMessage)null) {
        }

        /// <summary>
        /// With a message present, keepFormat starts from its GetAutoJapaneseCharset value and
        /// Charset from its Fb value.
        /// </summary>
        public MimePart2(bool loaded, MimeMessage message) {
            this.IsLoaded = loaded;
            this.message = message;
            if (message != null) {
                this.SetKeepFormat(message.GetAutoJapaneseCharset());
                this.Charset = message.Fb();
            }
        }

        public bool GetKeepFormat() {
            return this.keepFormat;
        }

        public void SetKeepFormat(bool value) {
            this.keepFormat = value;
        }

        public string GetBoundary() {
            return this.Boundary;
        }

        public void SetBoundary(string value) {
            this.Boundary = (value != null) ? value : "";
        }

        /// <summary>
        /// Splits at the first ';': the text before it becomes the disposition type and the rest
        /// goes to ParseDispositionParams. A ';' at index 0 is not treated as a separator, so the
        /// whole string becomes the disposition.
        /// </summary>
        public void ParseContentDisposition(string type) {
            int index = type.IndexOf(";", StringComparison.Ordinal);
            if (index > 0) {
                this.Disposition = ByteSlicer.Slice(type, 0, index);
                this.ParseDispositionParams(ByteSlicer.SubstringFrom(type, index + 1));
            }
            else {
                this.Disposition = type;
            }
        }

        public string GetDisposition() {
            return this.Disposition;
        }

        /// <summary>
        /// Clears DispositionParams but keeps the earlier FileName and Name when the new parameters
        /// lack them. Entries matched by a("filename") or a("name") go to those fields after
        /// unfolding, and the file name also passes through sanitizing. Every other entry is
        /// appended to DispositionParams, separated by '; '.
        /// </summary>
        public void ParseDispositionParams(string dispositionParameters) {
            this.DispositionParams = "";
            ObjectList2 hs = HeaderParameter.I(dispositionParameters);
            for (int i = 0; i < hs.Count; i++) {
                HeaderParameter parameter = (HeaderParameter)hs[i];
                if (parameter.a("filename")) {
                    this.FileName = HeaderParser.UnfoldLines(parameter.H());
                    this.FileName = this.ApplyFileNameSanitizing(this.FileName);
                }
                else if (parameter.a("name")) {
                    this.Name = HeaderParser.UnfoldLines(parameter.H());
                }
                else {
                    if (this.DispositionParams.Length > 0) {
                        this.DispositionParams = this.DispositionParams + "; ";
                    }
                    this.DispositionParams = this.DispositionParams + parameter;
                }
            }
        }

        /// <summary>
        /// Sanitizes only while a message is attached and its GetSanitizeFilename is true. Once
        /// EnsureLoaded detaches the message, names pass through unchanged.
        /// </summary>
        private string ApplyFileNameSanitizing(string value) {
            return ((this.message == null || !this.message.GetSanitizeFilename()) ? value : SanitizeFileName(value));
        }

        /// <summary>
        /// Replaces each control character (codes 0-31) and each of \ / " : ? * &lt; &gt; | with
        /// '_', keeping the length. Example: 'a:b?.txt' becomes 'a_b_.txt'.
        /// </summary>
        public static string SanitizeFileName(string filename) {
            CharBuilder builder = new CharBuilder(filename);
            for (int j = 0; j < builder.a(); j++) {
                char ch = builder.H(j);
                bool replace = false;
                if ((ch >= '\0') && (ch <= '\x001f')) {
                    replace = true;
                }
                if (!replace) {
                    for (int k = 0; k < InvalidFileNameChars.Length; k++) {
                        if (InvalidFileNameChars[k] == ch) {
                            replace = true;
                            break;
                        }
                    }
                }
                if (replace) {
                    builder.H(j, '_');
                }
            }
            return builder.r();
        }

        public string GetDispositionHeader() {
            return this.BuildDispositionParams();
        }

        public void SetContentId(string value) {
            this.ContentId = value;
        }

        public string GetContentId() {
            return this.ContentId;
        }

        /// <summary>
        /// Uses the same first-';' split as ParseContentDisposition; the parameters go to
        /// ParseContentTypeParams.
        /// </summary>
        public void ParseContentType(string type) {
            int index = type.IndexOf(";", StringComparison.Ordinal);
            if (index > 0) {
                this.ContentType = ByteSlicer.Slice(type, 0, index);
                this.ParseContentTypeParams(ByteSlicer.SubstringFrom(type, index+1));
            }
            else {
                this.ContentType = type;
            }
        }

        public string GetContentType() {
            return this.ContentType;
        }

        public string GetContentTypeHeader() {
            return this.BuildContentTypeParams();
        }

        /// <summary>
        /// Rebuilds ContentTypeParams and Charset from scratch. name and boundary go to their own
        /// fields, because BuildContentTypeParams writes them back itself. charset is both stored
        /// in Charset and kept in ContentTypeParams, which is the only place BuildContentTypeParams
        /// emits it from.
        /// </summary>
        public void ParseContentTypeParams(string contentTypeParameters) {
            this.ContentTypeParams = "";
            this.Charset = "";
            ObjectList2 hs = HeaderParameter.I(contentTypeParameters);
            for (int i = 0; i < hs.Count; i++) {
                HeaderParameter parameter = (HeaderParameter)hs[i];
                if (parameter.a("name")) {
                    this.Name = HeaderParser.UnfoldLines(parameter.H());
                }
                else if (parameter.a("boundary")) {
                    this.Boundary = parameter.H();
                    // CRLFs left in the boundary value by a folded header are removed.
                    if (Boundary.Contains("\r\n"))
                    {
                        Boundary = Boundary.Replace("\r\n", "");
                    }
                }
                else {
                    if (this.ContentTypeParams.Length > 0) {
                        this.ContentTypeParams = this.ContentTypeParams + "; ";
                    }
                    this.ContentTypeParams = this.ContentTypeParams + parameter;
                    if (parameter.a("charset")) {
                        this.Charset = parameter.H();
                    }
                }
            }
        }

        /// <summary>
        /// The index is stored even when it falls outside 0-5; in that case TransferEncoding
        /// becomes empty.
        /// </summary>
        public void SetEncodingIndex(int encodingIndex) {
            this.EncodingIndex = encodingIndex;
            this.TransferEncoding = (encodingIndex >= 0  && encodingIndex < EncodingNames.Length) ? EncodingNames[encodingIndex] : "";
        }

        public int GetEncodingIndex() {
            return this.EncodingIndex;
        }

        /// <summary>
        /// Keeps the given text as TransferEncoding and maps it case-insensitively to an index:
        /// 'x-uuencode' and 'x-uue' map to 5, a name in EncodingNames maps to its position, and
        /// anything else maps to -1. Example: 'BASE64' gives index 2.
        /// </summary>
        public void SetContentTransferEncoding(string encoding) {
            this.TransferEncoding = encoding;
            this.EncodingIndex = -1;
            if (ByteSlicer.EqualsIgnoreCase("x-uuencode", encoding) || ByteSlicer.EqualsIgnoreCase("x-uue", encoding)) {
                this.EncodingIndex = 5;
            }
            else {
                for (int i = 0; i < EncodingNames.Length; i++) {
                    if (ByteSlicer.EqualsIgnoreCase(EncodingNames[i], encoding)) {
                        this.EncodingIndex = i;
                        break;
                    }
                }
            }
        }

        public string GetContentTransferEncoding() {
            return this.TransferEncoding;
        }

        public void SetFileName(string value) {
            this.ApplyFileName(value);
        }

        /// <summary>
        /// Infers a content type only when none is set and the name contains a dot; the text after
        /// the last dot is lowercased and looked up. Example: 'Report.PDF' gives 'pdf', so
        /// ContentType becomes application/pdf with base64 (index 2). When the lookup returns null,
        /// the type becomes application/octet-stream and the encoding is left as it was.
        /// </summary>
        private void ApplyFileName(string value) {
            this.FileName = value;
            int dotIndex = value.LastIndexOf('.');
            if ((this.ContentType.Length == 0) && (dotIndex > -1)) {
                try {
                    string extension = ByteSlicer.SubstringFrom(value, dotIndex + 1).ToLower(CultureInfo.InvariantCulture);
                    object entry;
                    if ((entry = PlatformUtil.GetDictionaryValue(ExtensionMimeTypes, extension)) != null) {
                        this.ParseContentType(((string[])entry)[0]);
                        this.SetContentTransferEncoding(((string[])entry)[1]);
                    }
                    else {
                        this.ParseContentType("application/octet-stream");
                    }
                }
                catch (Exception) {
                }
            }
            // DispositionParams is cleared on every call, even when no type is inferred.
            this.DispositionParams = "";
        }

        public string GetFileName() {
            return this.FileName;
        }

        public void SetName(string value) {
            this.Name = value;
        }

        public void LoadHeaders(ObjectList2 h) {
            this.LoadHeaders(h, true);
        }

        public void LoadHeaders(ObjectList2 h, bool processStandardHeaders) {
            this.LoadHeaders(h, processStandardHeaders, false);
        }

        /// <summary>
        /// Replaces both header lists. With processStandardHeaders on, entries matched by e()
        /// against Content-Type, Content-ID, Content-Disposition and Content-Transfer-Encoding
        /// update the matching fields. Because keep starts true and is never cleared, every entry,
        /// MIME-Version included, goes to Headers in its original order.
        /// </summary>
        public void LoadHeaders(ObjectList2 h, bool processStandardHeaders, bool ignoreMimeVerionsHeader) {
            this.ExtraHeaders.Clear();
            this.Headers.Clear();
            for (int i = 0; i < h.Count; i++) {
                HeaderEntry header = (HeaderEntry)h[i];
                bool keep = true;
                if (header.e("Content-Type")) {
                    if (processStandardHeaders) {
                        this.ParseContentType(header.V());
                    }
                }
                else if (header.e("Content-ID")) {
                    if (processStandardHeaders) {
                        this.SetContentId(header.V());
                    }
                }
                else if (header.e("Content-Disposition")) {
                    if (processStandardHeaders) {
                        this.ParseContentDisposition(header.V());
                    }
                }
                else if (header.e("Content-Transfer-Encoding")) {
                    if (processStandardHeaders) {
                        this.SetContentTransferEncoding(header.V());
                    }
                }
                else if (!header.e("MIME-Version") | ignoreMimeVerionsHeader) {
                    keep = true;
                }
                if (keep) {
                    this.Headers.Add(header);
                }
                else {
                    this.ExtraHeaders.Add(header);
                }
            }
        }

        /// <summary>
        /// Fields are turned into headers only when the list is empty. After LoadHeaders the loaded
        /// entries come back as they were, even if fields changed later.
        /// </summary>
        public ObjectList2 GetHeaders() {
            if (this.Headers.Count == 0) {
                this.BuildHeaders();
            }
            return this.Headers;
        }

        /// <summary>
        /// Parses raw header text with HeaderParser.ParseHeaders and loads the result with
        /// standard-header processing on.
        /// </summary>
        public void ParseHeaders(string value) {
            ObjectList2 initialHeaders = new ObjectList2();
            HeaderParser.ParseHeaders(initialHeaders, value);
            this.LoadHeaders(initialHeaders);
        }

        /// <summary>
        /// Serializes the same list that GetHeaders returns, building it first if it is empty.
        /// </summary>
        public string GetHeaderBlock() {
            ObjectList2 h = this.GetHeaders();
            return HeaderParser.Serialize(h);
        }

        public void SetText(string value) {
            this.SetTextContent(value, false);
        }

        /// <summary>
        /// A null value only clears TextContent. Otherwise any byte content is dropped together
        /// with its type and encoding, so both are derived again. When forced, or when neither type
        /// nor encoding is set, the part becomes an attachment named by
        /// FileFormatDetector(value).r(). Base64 is set first, and ApplyFileName may then replace
        /// type and encoding from the extension; a name ending in '.txt' ends up as text/plain with
        /// quoted-printable.
        /// </summary>
        public void SetTextContent(string value, bool forceAttachment) {
            if (value == null) {
                this.TextContent = "";
            }
            else {
                this.TextContent = value;
                if (this.Content.Length > 0) {
                    this.Content = EnvironmentInfo.EmptyBytes;
                    this.TransferEncoding = "";
                    this.ContentType = "";
                }
                if (forceAttachment || ((this.TransferEncoding.Length == 0) && (this.ContentType.Length == 0))) {
                    string fileName = new FileFormatDetector(value).r();
                    this.SetEncodingIndex(2);
                    this.SetName(fileName);
                    this.ParseContentDisposition("attachment");
                    this.ApplyFileName(fileName);
                }
            }
        }

        public string GetTextContent() {
            // Loading runs with useText true before the text is returned.
            this.EnsureLoaded(true);
            return this.TextContent;
        }

        /// <summary>
        /// A null value becomes an empty array. Switching from text clears name, disposition, file
        /// name, type and encoding, but TextContent itself is kept. When no type or encoding is
        /// set, both are picked from the bytes. Any control byte other than CR, LF or tab gives
        /// application/octet-stream with base64. Otherwise the type is text/plain, with
        /// quoted-printable if a byte above '~' (0x7E) appears and base64 if none does.
        /// </summary>
        public void SetContent(byte[] value) {
            this.Content = (value != null) ? value : EnvironmentInfo.EmptyBytes;
            if (this.TextContent.Length != 0) {
                this.SetName("");
                this.ParseContentDisposition("");
                this.SetFileName("");
                this.TransferEncoding = "";
                this.ContentType = "";
            }
            if ((this.TransferEncoding.Length == 0) && (this.ContentType.Length == 0)) {
                bool hasHighChars = false;
                bool isBinary = false;
                // Scans from the last byte; the first disallowed control byte ends the scan and
                // overrides any high byte seen. Example: 'caf' followed by 0xE9 gives
                // quoted-printable text/plain, and an empty array gives base64 text/plain.
                for (int i = this.Content.Length - 1; i >= 0; i--) {
                    char ch = (char)this.Content[i];
                    if (((ch < ' ') && (ch != '\r') && (ch != '\n')) && (ch != '\t')) {
                        hasHighChars = false;
                        isBinary = true;
                        break;
                    }
                    if (ch > '~') {
                        hasHighChars = true;
                    }
                }
                this.SetEncodingIndex(hasHighChars ? 1 : 2);
                this.ParseContentType(isBinary ? "application/octet-stream" : "text/plain");
            }
            this.IsLoaded = true;
        }

        public byte[] GetContent() {
            EnsureLoaded(false);
            return this.Content;
        }

        /// <summary>
        /// Runs once per attached message. After EncodePart it marks the part loaded, falls back to
        /// the message's Fb charset if none is set, detaches the message, and sets ContentOffset to
        /// 0 and ContentLength to Content.Length. Detaching also ends message-driven behaviour such
        /// as filename sanitizing and unquoted boundaries.
        /// </summary>
        private void EnsureLoaded(bool useText) {
            if (!this.IsLoaded && (this.message != null)) {
                this.message.EncodePart(this, useText);
                this.IsLoaded = true;
                if (ByteSlicer.IsEmpty(this.Charset)) {
                    this.Charset = this.message.Fb();
                }
                this.message = null;
                this.ContentOffset = 0L;
                this.ContentLength = (long)this.Content.Length;
            }
        }

        /// <summary>
        /// Chooses by precedence. An unloaded part returns the stored ContentLength, which may be
        /// -1. Otherwise it uses the stream's BytesLeft (0 if that throws), then
        /// FileFormatDetector(TextContent).H() for text, then the byte-array length, then a
        /// positive ContentLength, and finally 0. Each value is cast to int.
        /// </summary>
        public int GetContentLength() {
            if (!this.IsLoaded) {
                return (int)this.ContentLength;
            }
            if (this.ContentStream != null) {
                try {
                    return this.ContentStream.BytesLeft();
                }
                catch (Exception) {
                    return 0;
                }
            }
            if (this.TextContent.Length != 0) {
                return (int)new FileFormatDetector(this.TextContent).H();
            }
            if ((this.Content != null) && (this.Content.Length > 0)) {
                return this.Content.Length;
            }
            if (this.ContentLength > 0) {
                return (int)this.ContentLength;
            }
            return 0;
        }

        public void SetContentStream(IStreamAdapter value) {
            this.ContentStream = value;
        }

        /// <summary>
        /// Writes the boundary first, quoted unless the message's GetDontQuoteBoundary is true,
        /// then the quoted name, then the stored parameters, joined by '; '. Example: boundary b1,
        /// name a.txt and stored 'charset=utf-8' give boundary="b1"; name="a.txt"; charset=utf-8.
        /// </summary>
        protected internal string BuildContentTypeParams() {
            CharBuilder builder = new CharBuilder();
            if (this.Boundary.Length > 0) {
                if ((this.message != null) && this.message.GetDontQuoteBoundary()) {
                    builder.hs("boundary=" + this.Boundary);
                }
                else {
                    builder.hs("boundary=\"" + this.Boundary + "\"");
                }
            }
            if (this.Name.Length > 0) {
                if (builder.a() > 0) {
                    builder.hs("; ");
                }
                builder.hs("name=\"" + this.Name + "\"");
            }
            if (this.ContentTypeParams.Length > 0) {
                if (builder.a() > 0) {
                    builder.hs("; ");
                }
                builder.hs(this.ContentTypeParams);
            }
            return builder.r();
        }

        /// <summary>
        /// Follows the same pattern: quoted name, then quoted filename, then the stored parameters.
        /// An empty result means nothing is appended after the disposition type.
        /// </summary>
        protected internal string BuildDispositionParams() {
            string name = this.Name;
            string fileName = this.FileName;
            CharBuilder builder = new CharBuilder();
            if (name.Length > 0) {
                builder.hs("name=\"" + name + "\"");
            }
            if (fileName.Length > 0) {
                if (builder.a() > 0) {
                    builder.hs("; ");
                }
                builder.hs("filename=\"" + fileName + "\"");
            }
            if (this.DispositionParams.Length > 0) {
                if (builder.a() > 0) {
                    builder.hs("; ");
                }
                builder.hs(this.DispositionParams);
            }
            return builder.r();
        }

        /// <summary>
        /// Emits Content-Id, Content-Disposition, Content-Type and Content-Transfer-Encoding in
        /// that order, skipping empty ones and adding parameters after '; ', then appends
        /// ExtraHeaders. Example: disposition 'attachment' with file name a.txt and no name yields
        /// 'attachment; filename="a.txt"'.
        /// </summary>
        protected internal void BuildHeaders() {
            this.Headers.Clear();
            string messageId = this.GetContentId();
            if (messageId.Length > 0) {
                this.Headers.Add(new HeaderEntry("Content-Id", messageId));
            }
            string type = this.GetDisposition();
            if (type.Length > 0) {
                string dispositionParams = this.GetDispositionHeader();
                if (dispositionParams.Length > 0) {
                    type = type + "; " + dispositionParams;
                }
                this.Headers.Add(new HeaderEntry("Content-Disposition", type));
            }
            string contentType = this.GetContentType();
            if (contentType.Length > 0) {
                string typeParams = this.GetContentTypeHeader();
                if (typeParams.Length > 0) {
                    contentType = contentType + "; " + typeParams;
                }
                this.Headers.Add(new HeaderEntry("Content-Type", contentType));
            }
            string encoding = this.GetContentTransferEncoding();
            if (encoding.Length > 0) {
                this.Headers.Add(new HeaderEntry("Content-Transfer-Encoding", encoding));
            }
            for (int i = 0; i < this.ExtraHeaders.Count; i++) {
                HeaderEntry item = (HeaderEntry)this.ExtraHeaders[i];
                this.Headers.Add(item);
            }
        }

        public IStreamAdapter GetContentStream() {
            return this.ContentStream;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the header lists, the Content array and the
        /// streams with this part.
        /// </summary>
        public override object Clone() {
            return base.MemberwiseClone();
        }

        /// <summary>
        /// With no charset and keepFormat on, this returns the loaded content converted by
        /// ByteSlicer.GetDefaultString instead of the charset. In every other case, including empty
        /// content, it returns Charset.
        /// </summary>
        public override string GetStringContent() {
            if (ByteSlicer.IsEmpty(this.Charset) && this.GetKeepFormat()) {
                byte[] buffer = this.GetContent();
                if ((buffer != null) && (buffer.Length > 0)) {
                    return ByteSlicer.GetDefaultString(buffer);
                }
            }
            return this.Charset;
        }

        public void SetCharset(string value) {
            this.Charset = value;
        }
    }
}
