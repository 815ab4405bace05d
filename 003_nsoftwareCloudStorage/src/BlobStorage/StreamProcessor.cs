/*
 * Parses input through a ProcessingEngine and writes JSON-style text through a nesting state
 * machine. On the read side, ReadInputAsync streams a file or a caller-supplied BodyStream into
 * the engine in chunks, or parses sourceText when neither is set, and reports a pending error
 * afterwards. On the write side, every brace, bracket, property and token call goes through
 * WriteDelimitedAsync, which checks the ScopeStack state, adds commas and indentation, and sends
 * text to the output stream or to the in-memory buffer. Output is flushed after the header and
 * again when the top-level value is complete. HandleOptionAsync reads and writes named settings,
 * mostly on the engine, and Reset clears per-run state between documents.
 */
using System;
using System.Threading.Tasks;
namespace BlobStorage
{
    internal sealed class StreamProcessor : ExpectClient, IAsyncFileOperations
    {
        private ProcessingEngine engine;
        private bool started;
        private ILogSink logSink;
        private string sourceText = "" ;
        /// <summary>
        /// Collects the written text when no output stream or output file is set; GetOutput returns
        /// its contents.
        /// </summary>
        private System.Text.StringBuilder output = new System.Text.StringBuilder();
        private string inputFile = "" ;
        private string outputFile = "" ;
        /// <summary>
        /// True when the current input stream should be closed after reading: always for a stream
        /// opened from inputFile, and otherwise set from closeInputAfterProcess.
        /// </summary>
        private bool closeInput = false;
        private bool closeOutput = false;
        private BodyStream inputStream = null;
        private BodyStream outputStream = null;
        /// <summary>
        /// Applies only to caller-supplied streams; streams this class opens from a file name are
        /// always closed.
        /// </summary>
        private bool closeInputAfterProcess = true;
        private bool closeOutputAfterProcess = true;
        private bool prettyPrint = false;
        /// <summary>
        /// When non-empty after a read, this value is passed to the engine's CheckError, and the
        /// engine's message is thrown if it matches.
        /// </summary>
        private string pendingError = "" ;
        private bool firstItem = true;
        private bool escape8BitAscii = true;
        private bool escapeForwardSlashes = true;
        /// <summary>
        /// Tracks nested objects and arrays, the writer state of the innermost scope, and how many
        /// items that scope holds; WriteDelimitedAsync and ValidateAction rely on its states 0 to
        /// 4.
        /// </summary>
        private ScopeStack scopes = new ScopeStack();
        /// <summary>
        /// If sink does not implement ILogSink, logSink stays null and every Raise and FireError
        /// call does nothing.
        /// </summary>
        public StreamProcessor(object sink, object owner) : base(owner)
        {
            if (sink is ILogSink) {
                logSink = (ILogSink)sink;
            }
            // The engine gets this instance and the Settings value read through the Defaults cast.
            engine = new ProcessingEngine(this, ((Defaults)this).Settings);
            Codec.SetCharset("UTF-8");
            // Any MailException from the first Reset is swallowed, so construction always
            // succeeds.
            try {
                Reset();
            }
            catch (MailException) {
            }
        }
        public bool IsBuildDomEnabled() {
            return engine.IsBuildDomEnabled();
        }
        public void SetStreamingEnabled(bool value) {
            engine.SetStreamingEnabled(value);
        }
        public void SetSourceText(string value) {
            sourceText = value;
        }
        public string GetOutput() {
            return output.ToString();
        }
        public ObjectList GetEvents() {
            return engine.GetEvents();
        }
        public int GetIndentLevel() {
            return engine.GetIndentLevel();
        }
        public string GetTimeout() {
            return engine.GetTimeout();
        }
        public XmlTreeNode GetUseMasterThread() {
            return engine.CurrentNode;
        }
        public string GetRecordFileName() {
            return engine.GetRecordFileName();
        }
        public string GetLastToken() {
            return engine.GetLastToken();
        }
        public void SetPendingError(string value) {
            engine.SetPendingError(value);
        }
        public string ResetState3() {
            return engine.ResetState3();
        }
        public string GetErrorMessage() {
            return engine.GetErrorMessage();
        }
        public int GetBufferLength() {
            return engine.GetBufferLength();
        }
        /// <summary>
        /// Returns the engine's ShowXText flag; HandleOptionAsync uses it to report the
        /// ShowXTextForComplexElement option.
        /// </summary>
        public bool StartTimer() {
            return engine.GetShowXText();
        }
        public void SetMaxDepth(int value) {
            engine.SetMaxDepth(value);
        }
        public void SetUseMasterThread(bool value) {
            engine.SetShowXText(value);
        }
        /// <summary>
        /// Clears the same fields as Reset and runs synchronously, because it contains no await.
        /// </summary>
        public async Task UpdateInputTimestamp()
        {
            {
                pendingError = "" ;
                sourceText = "" ;
                output = new System.Text.StringBuilder();
                this.inputFile = "" ;
                outputFile = "" ;
                started = false;
                firstItem = true;
                closeInput = false;
                closeOutput = false;
                engine.Reset();
                scopes.Clear();
            }
        }
        /// <summary>
        /// Clears buffers, file names, flags, the engine and the scope stack. Option fields such as
        /// prettyPrint, the escape flags, the close-after-process flags and the assigned input and
        /// output streams are left unchanged.
        /// </summary>
        public void Reset()
        {
            pendingError = "" ;
            sourceText = "" ;
            output = new System.Text.StringBuilder();
            this.inputFile = "" ;
            outputFile = "" ;
            started = false;
            firstItem = true;
            closeInput = false;
            closeOutput = false;
            engine.Reset();
            scopes.Clear();
        }
        public async Task ReadInputAsync()
        {
            {
                // Non-zero input formats cannot be combined with DOM building, so this check
                // throws before any input is read.
                if (engine.GetInputFormat() != 0 && IsBuildDomEnabled()) {
                    throw new MailException(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");
                }
                // A stream or a file name selects chunked reading; with neither set, the whole
                // sourceText string is parsed at once.
                if ((inputStream != null) || (TextLength(this.inputFile) > 0)) {
                    {
                        try {
                            engine.Reset();
                            // A non-empty file name takes priority over a stream set through
                            // SetReaderAsync. The opened stream replaces it and is always closed
                            // afterwards.
                            if (TextLength(this.inputFile) > 0) {
                                inputStream = new FileReadStream(this.inputFile);
                                closeInput = true;
                            }
                            else {
                                closeInput = closeInputAfterProcess;
                            }
                            System.IO.TextReader reader = ThreadUtil.CreateReader(inputStream, Codec.GetReadEncoding());
                            // Each read takes at most 131072 chars. For a 300000-char file whose
                            // reads fill the buffer, that means 131072, 131072 and 37856 chars,
                            // and a read of 0 ends the loop.
                            char[] chunk = new char[131072];
                            int count;
                            while ((count = await reader.ReadAsync(chunk, 0, chunk.Length)) > 0) {
                                await engine.WriteCharsAsync(chunk, 0, count);
                            }
                            reader = null;
                            chunk = null;
                        }
                        catch (System.IO.IOException ex) {
                            // When a caller stream is used, inputFile is empty, so the message
                            // shows an empty file name.
                            throw new MailException(305, "Can't read file \"" + this.inputFile + "\": " + MailException.DescribeError(ex));
                        }
                        finally {
                            // Runs even when reading fails. After closing, inputStream is set to
                            // null, so another read needs a new stream or file name.
                            if (closeInput && inputStream != null) {
                                try {
                                    inputStream.Close();
                                }
                                catch (System.IO.IOException) {
                                }
                                inputStream = null;
                            }
                        }
                    }
                }
                else {
                    await engine.ParseTextAsync(sourceText);
                }
                // The check runs only after all input has reached the engine.
                if (pendingError.Length > 0) {
                    if (engine.CheckError(pendingError)) {
                        engine.SetPendingError(pendingError);
                        throw new MailException(0, engine.GetErrorMessage());
                    }
                }
            }
        }
        /// <summary>
        /// FinishInput always runs first, before the state check. Flushing is allowed only when no
        /// write is in progress or the top-level value is complete (state 4). Unlike
        /// FlushOutputAsync, this flushes the stream without closing it.
        /// </summary>
        public async Task FlushAsync()
        {
            {
                engine.FinishInput();
                if (!scopes.IsIdle() && (scopes.CurrentState() != 4)) {
                    throw new MailException(10232, "Invalid Action: Flush operation is not permitted in the current state.");
                }
                if (outputStream != null) {
                    try {
                        await outputStream.FlushAsync();
                    }
                    catch (System.IO.IOException ex) {
                        throw new MailException(304, MailException.DescribeError(ex));
                    }
                }
            }
        }
        public async Task WriteCharsAsync(char[] buffer, int offset, int count)
        {
            await engine.WriteCharsAsync(buffer, offset, count);
        }
        public async Task WriteStartAsync()
        {
            {
                // Opening output before the header clears the buffer or opens the output file, so
                // the header starts a fresh document.
                OpenOutput();
                await WriteTextAsync(prettyPrint ? engine.GetPrettyHeader() : engine.GetHeader());
                await FlushOutputAsync();
            }
        }
        public async Task WriteOpenBraceAsync()
        {
            {
                // Kinds passed to WriteDelimitedAsync: 0 and 1 open and close an object, 2 and 3
                // an array, 4 is a property name, and 5 to 9 are values.
                await WriteDelimitedAsync("{", 0);
            }
        }
        public async Task WriteCloseBraceAsync()
        {
            {
                await WriteDelimitedAsync("}", 1);
            }
        }
        public async Task WriteOpenBracketAsync()
        {
            {
                await WriteDelimitedAsync("[", 2);
            }
        }
        public async Task WriteCloseBracketAsync()
        {
            {
                await WriteDelimitedAsync("]", 3);
            }
        }
        public async Task WritePropertyAsync(string name)
        {
            {
                await WriteDelimitedAsync(name, 4);
            }
        }
        public async Task WriteTokenAsync(string token, int type)
        {
            {
                // Maps the public token type to a value kind. Types 0, 1 and unknown types are
                // written raw (9), 2 as an escaped quoted string (5), 3 through QuoteString (6), 4
                // as a bool (7), and 5 as null (8). For example, type 4 with " True " becomes
                // "true" after lowercasing and trimming.
                int kind;
                switch (type) {
                case 0:
                    kind = 9;
                    break;
                case 1:
                    kind = 9;
                    break;
                case 2:
                    kind = 5;
                    break;
                case 3:
                    kind = 6;
                    break;
                case 4:
                    kind = 7;
                    token = token.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
                    break;
                case 5:
                    kind = 8;
                    break;
                default:
                    kind = 9;
                    break;
                }
                await WriteDelimitedAsync(token, kind);
            }
        }
        public async Task WritePairAsync(string name, string value, int type)
        {
            {
                // The property moves the scope into state 2, and the value that follows returns it
                // to state 1.
                await WritePropertyAsync(name);
                await WriteTokenAsync(value, type);
            }
        }
        public async Task WriteStringAsync(string value)
        {
            {
                // Type 6 is not listed in WriteTokenAsync's switch, so it takes the default branch
                // and the value is written unchanged as kind 9.
                await WriteTokenAsync(value, 6);
            }
        }
        public async Task StartRecording()
        {
            {
                // This method and the following engine pass-throughs are marked async but never
                // await, so they run synchronously.
                engine.StartRecording();
            }
        }
        public async Task SetRootNameAsync(string name)
        {
            {
                engine.SetRootName(name);
            }
        }
        public async Task WriteValueAsync(string name, int flag)
        {
            {
                engine.WriteValue(name, flag);
            }
        }
        public async Task WriteRangeAsync(string name, int start, int length)
        {
            {
                engine.WriteRange(name, start, length);
            }
        }
        public async Task WriteSegmentAsync(string text, string name, int start, int length)
        {
            {
                engine.WriteSegment(text, name, start, length);
            }
        }
        public async Task SetReaderAsync(BodyStream reader)
        {
            {
                // Used by the next ReadInputAsync unless a non-empty input file name overrides it.
                inputStream = reader;
            }
        }
        public async Task SetWriterAsync(BodyStream writer)
        {
            {
                // Used by OpenOutput and WriteTextAsync unless a non-empty output file name
                // overrides it.
                outputStream = writer;
            }
        }
        public async Task<bool> CheckErrorAsync(string path)
        {
            return engine.CheckError(path);
        }
        public async Task<bool> IsMatchAsync(string name)
        {
            return engine.IsMatch(name);
        }
        public async Task<int> LookupIndexAsync(int index)
        {
            return engine.GetNames().GetIndex(index);
        }
        public async Task<string> LookupNameAsync(int index)
        {
            return engine.GetNames().GetName(index);
        }
        public async Task<int> GetCountAsync()
        {
            return engine.GetNames().GetCount();
        }
        public async Task<int> GetLengthAsync()
        {
            return engine.GetLength();
        }
        /// <summary>
        /// Keys are tried in order. A key-only entry returns the current value as text, and an
        /// entry with a value stores it and returns "". Keys not matched here go to the inherited
        /// handler.
        /// </summary>
        protected internal async override Task<string> HandleOptionAsync(ConfigEntry2 entry)
        {
            string result;
            {
                if (entry.MatchesKey("CacheContent")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetCacheContent().ToString() ?? "";
                    }
                    else {
                        engine.SetCacheContent(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("ReturnRawString")) {
                    if (entry.IsKeyOnly()) {
                        // ReturnRawString is stored inverted. Setting it to true sets
                        // DecodeStrings to false, and a query reports the negation of
                        // DecodeStrings.
                        result = (!engine.GetDecodeStrings()).ToString() ?? "";
                    }
                    else {
                        engine.SetDecodeStrings(!entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("IgnoreExtraChars")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetIgnoreExtraChars().ToString() ?? "";
                    }
                    else {
                        engine.SetIgnoreExtraChars(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("FireEventsOnBrackets")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetFireEventsOnBrackets().ToString() ?? "";
                    }
                    else {
                        engine.SetFireEventsOnBrackets(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("XPathZeroBased")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetXPathZeroBased().ToString() ?? "";
                    }
                    else {
                        engine.SetXPathZeroBased(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("TrackNameStackIndexes")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetTrackNameStackIndexes().ToString() ?? "";
                    }
                    else {
                        engine.SetTrackNameStackIndexes(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("FireEndElementBeforeStackUpdate")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetFireEndElementBeforeStackUpdate().ToString() ?? "";
                    }
                    else {
                        engine.SetFireEndElementBeforeStackUpdate(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("StringProcessingOptions")) {
                    if (entry.IsKeyOnly()) {
                        result = GetBufferLength().ToString() ?? "";
                    }
                    else {
                        SetMaxDepth(entry.AsInt());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("XpathNotation")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetXPathNotation().ToString() ?? "";
                    }
                    else {
                        engine.SetXPathNotation(entry.AsInt());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("CloseInputStreamAfterProcess")) {
                    if (entry.IsKeyOnly()) {
                        // These close-after-process flags affect only streams supplied by the
                        // caller, read when ReadInputAsync or OpenOutput decides whether to close
                        // them.
                        result = closeInputAfterProcess.ToString() ?? "";
                    }
                    else {
                        closeInputAfterProcess = entry.AsBool();
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("CloseOutputStreamAfterProcess")) {
                    if (entry.IsKeyOnly()) {
                        result = closeOutputAfterProcess.ToString() ?? "";
                    }
                    else {
                        closeOutputAfterProcess = entry.AsBool();
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("Escape8BitASCII")) {
                    if (entry.IsKeyOnly()) {
                        result = escape8BitAscii.ToString() ?? "";
                    }
                    else {
                        escape8BitAscii = entry.AsBool();
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("ShowXTextForComplexElement")) {
                    if (entry.IsKeyOnly()) {
                        result = StartTimer().ToString() ?? "";
                    }
                    else {
                        engine.SetShowXText(entry.AsBool());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("RecordStartDelimiter")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetRecordStartDelimiter();
                    }
                    else {
                        engine.SetRecordStartDelimiter(entry.Value());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("RecordEndDelimiter")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetRecordEndDelimiter();
                    }
                    else {
                        engine.SetRecordEndDelimiter(entry.Value());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("InputFormat")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetInputFormat().ToString() ?? "";
                    }
                    else {
                        engine.SetInputFormat(entry.AsInt());
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("PrettyPrint")) {
                    if (entry.IsKeyOnly()) {
                        result = prettyPrint.ToString() ?? "";
                    }
                    else {
                        prettyPrint = entry.AsBool();
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("EscapeForwardSlashes")) {
                    if (entry.IsKeyOnly()) {
                        result = escapeForwardSlashes.ToString() ?? "";
                    }
                    else {
                        escapeForwardSlashes = entry.AsBool();
                        result = "" ;
                    }
                }
                else if (entry.MatchesKey("ElementXPath") && entry.IsKeyOnly()) {
                    result = engine.GetElementXPath();
                }
                else if (entry.MatchesKey("FireEventsForXML")) {
                    if (entry.IsKeyOnly()) {
                        result = engine.GetFireEventsForXml().ToString() ?? "";
                    }
                    else {
                        // Setting FireEventsForXML also sets FireEventsOnBrackets to the same
                        // value, while a query reports only FireEventsForXml.
                        engine.SetFireEventsOnBrackets(entry.AsBool());
                        engine.SetFireEventsForXml(entry.AsBool());
                        result = "" ;
                    }
                }
                else {
                    result = await BaseHandleOptionAsync(entry);
                }
            }
            return result;
        }
        public override void OnGuiChanged(bool value)
        {
            // The engine is disposed before the base class handles the change.
            if (engine != null) engine.Dispose();
            base.OnGuiChanged(value);
        }
        public override void FireError(int code, string description)
        {
            // Errors go to the log sink when there is one and are otherwise dropped.
            if (logSink != null) {
                logSink.OnError(code, description);
            }
        }
        /// <summary>
        /// Each Raise method forwards to the matching ILogSink callback and does nothing without a
        /// sink. The async variants call the sink synchronously.
        /// </summary>
        public void RaiseTextEvent(string text)
        {
            if (logSink != null) {
                logSink.OnText(text);
            }
        }
        public async Task RaiseTextEventAsync(string text)
        {
            {
                if (logSink != null) {
                    logSink.OnText(text);
                }
            }
        }
        public void RaiseNameEvent(string name)
        {
            if (logSink != null) {
                logSink.OnName(name);
            }
        }
        public async Task RaiseNameEventAsync(string name)
        {
            {
                if (logSink != null) {
                    logSink.OnName(name);
                }
            }
        }
        public void RaiseValueEvent(string value)
        {
            if (logSink != null) {
                logSink.OnValue(value);
            }
        }
        public void RaiseRawEvent(string text)
        {
            if (logSink != null) {
                logSink.OnRaw(text);
            }
        }
        public void RaiseWriteEvent(string text)
        {
            if (logSink != null) {
                logSink.OnWrite(text);
            }
        }
        public void RaiseEndEvent()
        {
            if (logSink != null) {
                logSink.OnEnd();
            }
        }
        public void RaiseCloseEvent()
        {
            if (logSink != null) {
                logSink.OnClose();
            }
        }
        public async Task RaiseCloseEventAsync()
        {
            {
                if (logSink != null) {
                    logSink.OnClose();
                }
            }
        }
        /// <summary>
        /// The single write path for structure and values. It validates the call against the
        /// current state, adds a comma if needed, updates the scope stack, formats the text, writes
        /// it, moves the state forward, and flushes once the document is complete.
        /// </summary>
        private async Task WriteDelimitedAsync(string text, int kind)
        {
            {
                // Kinds 5 through 9 are values; kinds 0 to 4 are structure or property names.
                bool isValue = kind >= 5 && !(kind > 9);
                // The state is captured before the scope stack changes, so the comma, indentation
                // and newline decisions use the state the call started in.
                int state = scopes.CurrentState();
                // Validation runs before any output, so a rejected call writes nothing.
                ValidateAction(state, kind);
                // State 0 means nothing has been written yet, so output is prepared, which clears
                // the buffer or opens the output file.
                if (state == 0) OpenOutput();
                // A comma is needed before a property in an object, or before a value or nested
                // container in an array, once the scope already holds an item. For example, the
                // second value in an array whose count is 1 is preceded by ",".
                if ((state == 1 && kind == 4 && scopes.ItemCount() > 0) || (state == 3 && (isValue || kind == 0 || kind == 2) && scopes.ItemCount() > 0)) {
                    {
                        await WriteTextAsync(",");
                    }
                }
                switch (kind){
                    case 0:
                        // A nested container counts as an item of its enclosing scope before it is
                        // pushed, so a sibling written after it gets a comma.
                        if (scopes.HasScope()) scopes.CountItem();
                        scopes.Push(0);
                        // A new object starts in state 1, where only properties or its closing
                        // brace are accepted.
                        scopes.SetState(1);
                        break;
                    case 1:
                        scopes.Pop();
                        break;
                    case 2:
                        if (scopes.HasScope()) scopes.CountItem();
                        scopes.Push(1);
                        break;
                    case 3:
                        scopes.Pop();
                        break;
                    case 4:
                        // Property names are escaped with the current escape flags, quoted, and
                        // followed by a colon.
                        text = "\"" + ProcessingEngine.EscapeString(text, escape8BitAscii, escapeForwardSlashes) + "\":";
                        break;
                    case 5:
                        text = "\"" + ProcessingEngine.EscapeString(text, escape8BitAscii, escapeForwardSlashes) + "\"";
                        break;
                    case 6:
                        text = ProcessingEngine.QuoteString(text);
                        break;
                    case 7:
                        if (!text.Equals("true") && !text.Equals("false")) throw new MailException(10232, "Bool values must be either 'true' or 'false'.");
                        break;
                    case 8:
                        // The passed text is ignored; a null token always writes the literal null.
                        text = "null";
                        break;
                    case 9:
                        break;
                }
                if (prettyPrint) {
                    // With pretty printing, each line is indented two spaces per scope depth.
                    // Opening kinds subtract one because their scope has already been pushed: a
                    // brace opened inside one object gives depth 2 and is indented 2 spaces.
                    if (state != 2) {
                        string indent = "" ;
                        int depth = scopes.Depth();
                        if (kind == 0 || kind == 2) {
                            depth = depth - 1;
                        }
                        for (int i = 0; i < depth; i++) {
                            indent += "  ";
                        }
                        text = indent + text;
                    }
                    else {
                        // A value that follows a property name stays on the same line, separated
                        // by one space, as in "a": 1.
                        text = " " + text;
                    }
                    // Every piece except the very first output and values after a property starts
                    // on a new line.
                    if (state != 0 && state != 2) text = "\r\n" + text;
                }
                await WriteTextAsync(text);
                // After a value or a closing brace or bracket, the writer moves to state 4 if no
                // scope is left, or back to state 1 if the enclosing object was waiting for a
                // property value.
                if ((isValue || kind == 1) || kind == 3) {
                    if (!scopes.HasScope()) {
                        scopes.SetState(4);
                    }
                    else if (scopes.CurrentState() == 2) {
                        scopes.SetState(1);
                    }
                }
                if (kind == 4) scopes.SetState(2);
                // Values are counted here; containers were counted when they were opened, and
                // closings are not counted.
                if (scopes.HasScope() & isValue) scopes.CountItem();
                // Once the top-level value is complete, the output is flushed, which also closes
                // the stream when closeOutput is set.
                if (scopes.CurrentState() == 4)
                    await FlushOutputAsync();
            }
        }
        private void ValidateAction(int state, int kind)
        {
            // Allowed kinds by state: state 0 accepts openings and values; state 1 accepts only
            // properties and the closing brace; state 2 accepts values and openings; state 3
            // rejects properties and the closing brace; state 4 rejects everything. Other state
            // values pass without a check.
            switch (state) {
            case 0:
                if (kind == 1 || kind == 3 || kind == 4) throw new MailException(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
                break;
            case 1:
                if (kind != 4 && kind != 1) throw new MailException(10232, "Invalid Action: Only properties may be written in the current state.");
                break;
            case 2:
                if (kind == 1 || kind == 3 || kind == 4) throw new MailException(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
                break;
            case 3:
                if (kind == 1 || kind == 4) throw new MailException(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
                break;
            case 4:
                throw new MailException(10232, "Invalid Action: Data cannot be written in the current state.");
            }
        }
        private async Task WriteTextAsync(string text)
        {
            {
                // The write event fires before the text is encoded, so listeners see the text even
                // when the stream write fails.
                RaiseWriteEvent(text);
                if (outputStream != null)
                {
                    try {
                        // Text is encoded with the codec's write encoding, which the constructor
                        // sets to UTF-8.
                        byte[] data = StringUtil.GetBytes(text, Codec.GetWriteEncoding());
                        await outputStream.WriteAsync(data, 0, data.Length);
                        data = null;
                    }
                    catch (System.IO.IOException ex) {
                        // For caller-supplied streams outputFile is empty, so the message shows an
                        // empty file name.
                        throw new MailException(305, "Cannot write file \"" + outputFile + "\": " + MailException.DescribeError(ex));
                    }
                }
                else {
                    output.Append(text);
                }
            }
        }
        private void OpenOutput()
        {
            // Without a stream or file, the buffer is emptied so GetOutput holds only the new
            // document.
            if (outputStream == null && (TextLength(outputFile) <= 0)) {
                output.Length = 0;
            }
            else {
                try {
                    // A non-empty output file name takes priority over a stream set through
                    // SetWriterAsync and is always closed after flushing.
                    if (TextLength(outputFile) > 0) {
                        outputStream = new FileSink(outputFile);
                        closeOutput = true;
                    }
                    else {
                        closeOutput = closeOutputAfterProcess;
                    }
                }
                catch (System.IO.IOException ex) {
                    throw new MailException(305, "Cannot write file \"" + outputFile + "\": " + MailException.DescribeError(ex));
                }
            }
        }
        /// <summary>
        /// Used after the header and when a document completes.
        /// </summary>
        private async Task FlushOutputAsync()
        {
            {
                if (outputStream != null)
                {
                    try {
                        await outputStream.FlushAsync();
                    }
                    catch (System.IO.IOException ex) {
                        throw new MailException(304, MailException.DescribeError(ex));
                    }
                    finally {
                        // Runs even when the flush fails. Closing sets outputStream to null, so
                        // later writes go to the buffer unless a stream or file name is set again.
                        if (closeOutput && outputStream != null) {
                            try {
                                outputStream.Close();
                            }
                            catch (System.IO.IOException) {
                            }
                            outputStream = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gives the overriding HandleOptionAsync a way to reach the inherited implementation for
        /// unmatched keys.
        /// </summary>
        private Task<string> BaseHandleOptionAsync(ConfigEntry2 entry) => base.HandleOptionAsync(entry);
    }
}
