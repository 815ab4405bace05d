using System;
using System.Text;
using System.Threading.Tasks;
namespace BlobStorage
{
    // The JSON reader of StreamProcessor: parses the text given piece by piece, fires the owner's events,
    // builds the document (XmlTreeNode, root named "json") and walks it by XPath ("/json/items/[2]/name").
    internal sealed class ProcessingEngine
    {
        private StreamProcessor owner;
        private object settings;
        // settings
        private bool buildDom = true;
        private bool cacheContent = true;
        private bool decodeStrings = true;
        private bool ignoreExtraChars = false;
        private bool fireEventsOnBrackets = false;
        private bool xpathZeroBased = false;
        private bool trackNameStackIndexes = false;
        private bool fireEndElementBeforeStackUpdate = false;
        private bool fireEventsForXml = false;
        private bool showXText = false;
        private int stringProcessingOptions = 0;
        private int xpathNotation = 0;
        private int inputFormat = 0;
        private string recordStartDelimiter = "" ;
        private string recordEndDelimiter = "" ;
        // input state
        private StringBuilder pending = new StringBuilder();
        private int scanPos = 0;
        private int scanDepth = 0;
        private bool scanInString = false;
        private bool scanEscape = false;
        private int length = 0;
        private string pendingPath = "" ;
        private NameStack names = new NameStack();
        private string elementXPath = "" ;
        // document
        private XmlTreeNode root;
        private XmlTreeNode current;
        private bool disposed = false;
        public ProcessingEngine(StreamProcessor owner, object settings)
        {
            this.owner = owner;
            this.settings = settings;
            Reset();
        }
        public XmlTreeNode CurrentNode
        {
            get { return current; }
        }
        public void Reset()
        {
            pending.Length = 0;
            scanPos = 0;
            scanDepth = 0;
            scanInString = false;
            scanEscape = false;
            length = 0;
            pendingPath = "" ;
            names.Clear();
            elementXPath = "" ;
            root = null;
            current = null;
        }
        public void Dispose()
        {
            disposed = true;
            Reset();
        }
        // --- settings ---
        public bool IsBuildDomEnabled() { return buildDom; }
        public void SetStreamingEnabled(bool value) { buildDom = value; }
        public bool GetCacheContent() { return cacheContent; }
        public void SetCacheContent(bool value) { cacheContent = value; }
        public bool GetDecodeStrings() { return decodeStrings; }
        public void SetDecodeStrings(bool value) { decodeStrings = value; }
        public bool GetIgnoreExtraChars() { return ignoreExtraChars; }
        public void SetIgnoreExtraChars(bool value) { ignoreExtraChars = value; }
        public bool GetFireEventsOnBrackets() { return fireEventsOnBrackets; }
        public void SetFireEventsOnBrackets(bool value) { fireEventsOnBrackets = value; }
        public bool GetXPathZeroBased() { return xpathZeroBased; }
        public void SetXPathZeroBased(bool value) { xpathZeroBased = value; }
        public bool GetTrackNameStackIndexes() { return trackNameStackIndexes; }
        public void SetTrackNameStackIndexes(bool value) { trackNameStackIndexes = value; }
        public bool GetFireEndElementBeforeStackUpdate() { return fireEndElementBeforeStackUpdate; }
        public void SetFireEndElementBeforeStackUpdate(bool value) { fireEndElementBeforeStackUpdate = value; }
        public bool GetFireEventsForXml() { return fireEventsForXml; }
        public void SetFireEventsForXml(bool value) { fireEventsForXml = value; }
        public bool GetShowXText() { return showXText; }
        public void SetShowXText(bool value) { showXText = value; }
        public int GetBufferLength() { return stringProcessingOptions; }
        public void SetMaxDepth(int value) { stringProcessingOptions = value; }
        public int GetXPathNotation() { return xpathNotation; }
        public void SetXPathNotation(int value) { xpathNotation = value; }
        public int GetInputFormat() { return inputFormat; }
        public void SetInputFormat(int value) { inputFormat = value; }
        public string GetRecordStartDelimiter() { return recordStartDelimiter; }
        public void SetRecordStartDelimiter(string value) { recordStartDelimiter = value ?? "" ; }
        public string GetRecordEndDelimiter() { return recordEndDelimiter; }
        public void SetRecordEndDelimiter(string value) { recordEndDelimiter = value ?? "" ; }
        // the text written before the first token
        public string GetHeader() { return "" ; }
        public string GetPrettyHeader() { return "" ; }
        // the number of characters read
        public int GetLength() { return length; }
        // the path of the element being read
        public string GetElementXPath() { return elementXPath; }
        public NameStack GetNames() { return names; }
        // --- input ---
        public async Task ParseTextAsync(string text)
        {
            Reset();
            char[] chars = (text ?? "").ToCharArray();
            await WriteCharsAsync(chars, 0, chars.Length);
            FinishInput();
        }
        public async Task WriteCharsAsync(char[] buffer, int offset, int count)
        {
            if (disposed) throw new MailException(10232, "The parser has been disposed.");
            pending.Append(buffer, offset, count);
            length += count;
            ScanPending();
        }
        // end of input: a document left (a single value) is read now
        public void FinishInput()
        {
            string text = pending.ToString();
            if (text.Trim().Length > 0) {
                if (scanDepth > 0 || scanInString) throw new MailException(101, "Unexpected end of JSON input.");
                ParseDocument(text);
            }
            pending.Length = 0;
            scanPos = 0;
            if (owner != null) owner.RaiseCloseEvent();
        }
        // find complete top-level objects/arrays in the input and read each
        private void ScanPending()
        {
            while (scanPos < pending.Length) {
                char c = pending[scanPos];
                scanPos++;
                if (scanInString) {
                    if (scanEscape) scanEscape = false;
                    else if (c == '\\') scanEscape = true;
                    else if (c == '"') scanInString = false;
                    continue;
                }
                if (c == '"') scanInString = true;
                else if (c == '{' || c == '[') scanDepth++;
                else if (c == '}' || c == ']') {
                    scanDepth--;
                    if (scanDepth == 0) {
                        string text = pending.ToString(0, scanPos);
                        pending.Remove(0, scanPos);
                        scanPos = 0;
                        ParseDocument(text);
                    }
                    else if (scanDepth < 0) {
                        throw new MailException(101, "Unexpected \"" + c + "\" in JSON input.");
                    }
                }
            }
        }
        private void ParseDocument(string text)
        {
            if (inputFormat == 0 && root != null) {
                if (text.Trim().Length == 0) return;
                if (ignoreExtraChars) return;
                throw new MailException(101, "Extra characters after the JSON document.");
            }
            JsonText reader = new JsonText(text);
            reader.SkipSpace();
            if (reader.AtEnd()) return;
            names.Clear();
            XmlTreeNode node = ReadValue(reader, null, "json", 1);
            reader.SkipSpace();
            if (!reader.AtEnd() && !ignoreExtraChars) throw new MailException(101, "Extra characters after the JSON document.");
            if (buildDom && inputFormat == 0) {
                root = node;
                current = root;
                if (pendingPath.Length > 0) SetPendingError(pendingPath);
            }
        }
        private XmlTreeNode ReadValue(JsonText reader, XmlTreeNode parent, string name, int index)
        {
            names.Push(name, index);
            elementXPath = PathOfStack();
            if (owner != null) owner.RaiseNameEvent(name);
            XmlTreeNode node;
            char c = reader.Peek();
            if (c == '{') {
                reader.Next();
                node = new XmlTreeNode(this, parent, name, 0, "");
                if (fireEventsOnBrackets && owner != null) owner.RaiseTextEvent("{");
                reader.SkipSpace();
                if (reader.Peek() == '}') reader.Next();
                else {
                    while (true) {
                        reader.SkipSpace();
                        if (reader.Peek() != '"') throw new MailException(101, "A property name was expected at position " + reader.Position + ".");
                        string key = DecodeString(reader.ReadString());
                        reader.SkipSpace();
                        reader.Expect(':');
                        reader.SkipSpace();
                        int same = 1;
                        for (int i = 0; i < node.Children.Count; i++) {
                            if (((XmlTreeNode)node.Children[i]).Name.Equals(key)) same++;
                        }
                        node.Children.Add(ReadValue(reader, node, key, same));
                        reader.SkipSpace();
                        char sep = reader.Next();
                        if (sep == '}') break;
                        if (sep != ',') throw new MailException(101, "\",\" or \"}\" was expected at position " + reader.Position + ".");
                    }
                }
                if (fireEventsOnBrackets && owner != null) owner.RaiseTextEvent("}");
            }
            else if (c == '[') {
                reader.Next();
                node = new XmlTreeNode(this, parent, name, 1, "");
                if (fireEventsOnBrackets && owner != null) owner.RaiseTextEvent("[");
                reader.SkipSpace();
                if (reader.Peek() == ']') reader.Next();
                else {
                    while (true) {
                        reader.SkipSpace();
                        node.Children.Add(ReadValue(reader, node, "", node.Children.Count + 1));
                        reader.SkipSpace();
                        char sep = reader.Next();
                        if (sep == ']') break;
                        if (sep != ',') throw new MailException(101, "\",\" or \"]\" was expected at position " + reader.Position + ".");
                    }
                }
                if (fireEventsOnBrackets && owner != null) owner.RaiseTextEvent("]");
            }
            else if (c == '"') {
                string raw = reader.ReadString();
                node = new XmlTreeNode(this, parent, name, 2, raw);
                if (owner != null) owner.RaiseTextEvent(decodeStrings ? DecodeString(raw) : raw);
            }
            else {
                string word = reader.ReadWord();
                int type;
                if (word.Equals("true") || word.Equals("false")) type = 4;
                else if (word.Equals("null")) type = 5;
                else if (IsNumber(word)) type = 3;
                else throw new MailException(101, "Invalid JSON value \"" + word + "\" at position " + reader.Position + ".");
                node = new XmlTreeNode(this, parent, name, type, word);
                if (owner != null) owner.RaiseTextEvent(word);
            }
            if (fireEndElementBeforeStackUpdate) {
                if (owner != null) owner.RaiseEndEvent();
                names.Pop();
            }
            else {
                names.Pop();
                if (owner != null) owner.RaiseEndEvent();
            }
            return node;
        }
        private string PathOfStack()
        {
            StringBuilder path = new StringBuilder();
            for (int i = 0; i < names.GetCount(); i++) {
                string name = names.GetName(i);
                path.Append('/');
                if (name.Length > 0) path.Append(name);
                if (name.Length == 0 || (trackNameStackIndexes && i > 0)) path.Append('[').Append(names.GetIndex(i)).Append(']');
            }
            return path.ToString();
        }
        private static bool IsNumber(string word)
        {
            double value;
            if (word.Length == 0) return false;
            if (!(char.IsDigit(word[0]) || word[0] == '-')) return false;
            return double.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
        // the text between the quotes of a JSON string, escapes decoded
        private static string DecodeString(string raw)
        {
            if (raw.IndexOf('\\') < 0) return raw;
            StringBuilder result = new StringBuilder(raw.Length);
            for (int i = 0; i < raw.Length; i++) {
                char c = raw[i];
                if (c != '\\' || i + 1 >= raw.Length) {
                    result.Append(c);
                    continue;
                }
                char e = raw[++i];
                switch (e) {
                case 'b': result.Append('\b'); break;
                case 'f': result.Append('\f'); break;
                case 'n': result.Append('\n'); break;
                case 'r': result.Append('\r'); break;
                case 't': result.Append('\t'); break;
                case 'u':
                    if (i + 4 >= raw.Length) throw new MailException(101, "Invalid \\u escape in JSON string.");
                    result.Append((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16));
                    i += 4;
                    break;
                default: result.Append(e); break;
                }
            }
            return result.ToString();
        }
        // --- the document ---
        // XText: the value of a string, number, bool or null; the JSON of an object/array when ShowXText is set
        internal string TextOf(XmlTreeNode node)
        {
            switch (node.Type) {
            case 2:
                return decodeStrings ? DecodeString(node.Value) : node.Value;
            case 0:
            case 1:
                return showXText ? Serialize(node) : "" ;
            default:
                return node.Value;
            }
        }
        private static string Serialize(XmlTreeNode node)
        {
            StringBuilder text = new StringBuilder();
            Serialize(node, text);
            return text.ToString();
        }
        private static void Serialize(XmlTreeNode node, StringBuilder text)
        {
            switch (node.Type) {
            case 0:
                text.Append('{');
                for (int i = 0; i < node.Children.Count; i++) {
                    XmlTreeNode child = (XmlTreeNode)node.Children[i];
                    if (i > 0) text.Append(',');
                    text.Append('"').Append(EscapeString(child.Name, false, false)).Append("\":");
                    Serialize(child, text);
                }
                text.Append('}');
                break;
            case 1:
                text.Append('[');
                for (int i = 0; i < node.Children.Count; i++) {
                    if (i > 0) text.Append(',');
                    Serialize((XmlTreeNode)node.Children[i], text);
                }
                text.Append(']');
                break;
            case 2:
                text.Append('"').Append(node.Value).Append('"');
                break;
            default:
                text.Append(node.Value);
                break;
            }
        }
        private XmlTreeNode Current()
        {
            if (current == null) throw new MailException(203, "No JSON document has been parsed.");
            return current;
        }
        public string GetErrorMessage() { return TextOf(Current()); }
        public string GetTimeout() { return Current().Name; }
        public ObjectList GetEvents() { return Current().Children; }
        public int GetIndentLevel() { return Current().Children.Count; }
        public string ResetState3() { return Serialize(Current()); }
        // XParent: the name of the parent of the current element
        public string GetRecordFileName()
        {
            XmlTreeNode parent = Current().Parent;
            return parent == null ? "" : parent.Name;
        }
        // XPath of the current element
        public string GetLastToken()
        {
            if (current == null) return pendingPath;
            string path = "" ;
            for (XmlTreeNode node = current; node != null; node = node.Parent) {
                string step;
                if (node.Parent == null) step = node.Name;
                else if (node.Parent.Type == 1) step = "[" + (node.Parent.Children.IndexOf(node) + (xpathZeroBased ? 0 : 1)) + "]";
                else step = node.Name;
                path = "/" + step + path;
            }
            return path;
        }
        // set XPath: the path must exist once a document is read
        public void SetPendingError(string path)
        {
            if (root == null) {
                pendingPath = path ?? "" ;
                return;
            }
            XmlTreeNode node = Find(path);
            if (node == null) throw new MailException(203, "XPath \"" + path + "\" not found.");
            current = node;
            pendingPath = "" ;
        }
        // HasXPath
        public bool CheckError(string path)
        {
            return root != null && Find(path) != null;
        }
        // TryXPath
        public bool IsMatch(string path)
        {
            XmlTreeNode node = root == null ? null : Find(path);
            if (node == null) return false;
            current = node;
            return true;
        }
        private XmlTreeNode Find(string path)
        {
            if (path == null) return null;
            XmlTreeNode node;
            string[] steps = path.Split('/');
            int first = 0;
            if (path.StartsWith("/", StringComparison.Ordinal)) {
                if (steps.Length < 2 || !(steps[1].Equals(root.Name) || steps[1].Equals("*"))) return null;
                node = root;
                first = 2;
            }
            else {
                node = Current();
            }
            for (int i = first; i < steps.Length && node != null; i++) {
                if (steps[i].Length == 0) continue;
                node = Step(node, steps[i].Trim());
            }
            return node;
        }
        private XmlTreeNode Step(XmlTreeNode node, string step)
        {
            if (step.Equals(".")) return node;
            if (step.Equals("..")) return node.Parent;
            string name = step;
            string modifier = "" ;
            int open = step.IndexOf('[');
            if (open >= 0) {
                int close = step.IndexOf(']', open);
                if (close < 0) return null;
                modifier = step.Substring(open + 1, close - open - 1).Trim();
                name = step.Substring(0, open).Trim();
            }
            ObjectList matches = new ObjectList();
            for (int i = 0; i < node.Children.Count; i++) {
                XmlTreeNode child = (XmlTreeNode)node.Children[i];
                if (name.Length == 0 || name.Equals("*") || child.Name.Equals(name)) matches.Add(child);
            }
            if (matches.Count == 0) return null;
            if (modifier.Length == 0) return (XmlTreeNode)matches[0];
            int index;
            if (modifier.StartsWith("last()", StringComparison.Ordinal)) {
                index = matches.Count - 1;
                string rest = modifier.Substring(6).Trim();
                if (rest.StartsWith("-", StringComparison.Ordinal)) {
                    int back;
                    if (!int.TryParse(rest.Substring(1).Trim(), out back)) return null;
                    index -= back;
                }
            }
            else {
                if (!int.TryParse(modifier, out index)) return null;
                if (!xpathZeroBased) index--;
            }
            if (index < 0 || index >= matches.Count) return null;
            return (XmlTreeNode)matches[index];
        }
        // --- editing the document ---
        // Remove: take the current element out, its parent becomes current
        public void StartRecording()
        {
            XmlTreeNode node = Current();
            if (node.Parent == null) throw new MailException(203, "The root element cannot be removed.");
            node.Parent.Children.Remove(node);
            current = node.Parent;
        }
        // SetName
        public void SetRootName(string name)
        {
            XmlTreeNode node = Current();
            if (node.Parent != null && node.Parent.Type == 1) throw new MailException(203, "Array elements have no name.");
            node.Name = name ?? "" ;
        }
        // SetValue: the value and its type (0 object, 1 array, 2 string, 3 number, 4 bool, 5 null, 6 raw JSON)
        public void WriteValue(string value, int type)
        {
            XmlTreeNode node = Current();
            XmlTreeNode made = MakeNode(node.Parent, node.Name, value, type);
            node.Type = made.Type;
            node.Value = made.Value;
            node.Children = made.Children;
            for (int i = 0; i < node.Children.Count; i++) ((XmlTreeNode)node.Children[i]).Parent = node;
        }
        // InsertValue: a value into the current array
        public void WriteRange(string value, int type, int position)
        {
            Insert("", value, type, position);
        }
        // InsertProperty: a name/value into the current object
        public void WriteSegment(string name, string value, int type, int position)
        {
            Insert(name, value, type, position);
        }
        // position: 0 before the current element, 1 after it, 2 first child, 3 last child
        private void Insert(string name, string value, int type, int position)
        {
            XmlTreeNode node = Current();
            XmlTreeNode container = position == 0 || position == 1 ? node.Parent : node;
            if (container == null) throw new MailException(203, "Cannot insert beside the root element.");
            if (container.Type != 0 && container.Type != 1) throw new MailException(203, "Values can only be inserted into an object or an array.");
            XmlTreeNode made = MakeNode(container, container.Type == 1 ? "" : name, value, type);
            int at;
            switch (position) {
            case 0: at = container.Children.IndexOf(node); break;
            case 1: at = container.Children.IndexOf(node) + 1; break;
            case 2: at = 0; break;
            default: at = container.Children.Count; break;
            }
            container.Children.Insert(at, made);
        }
        private XmlTreeNode MakeNode(XmlTreeNode parent, string name, string value, int type)
        {
            value = value ?? "" ;
            switch (type) {
            case 0:
                return new XmlTreeNode(this, parent, name, 0, "");
            case 1:
                return new XmlTreeNode(this, parent, name, 1, "");
            case 2:
                return new XmlTreeNode(this, parent, name, 2, EscapeString(value, false, false));
            case 3:
                return new XmlTreeNode(this, parent, name, 3, QuoteString(value));
            case 4:
                value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
                if (!value.Equals("true") && !value.Equals("false")) throw new MailException(10232, "Bool values must be either 'true' or 'false'.");
                return new XmlTreeNode(this, parent, name, 4, value);
            case 5:
                return new XmlTreeNode(this, parent, name, 5, "null");
            default:
                JsonText reader = new JsonText(value);
                reader.SkipSpace();
                return ReadValue(reader, parent, name, 1);
            }
        }
        // --- writing ---
        // the JSON escapes of a string (without quotes)
        public static string EscapeString(string text, bool escape8Bit, bool escapeSlashes)
        {
            StringBuilder result = new StringBuilder(text.Length + 8);
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                switch (c) {
                case '"': result.Append("\\\""); break;
                case '\\': result.Append("\\\\"); break;
                case '\b': result.Append("\\b"); break;
                case '\f': result.Append("\\f"); break;
                case '\n': result.Append("\\n"); break;
                case '\r': result.Append("\\r"); break;
                case '\t': result.Append("\\t"); break;
                case '/':
                    result.Append(escapeSlashes ? "\\/" : "/");
                    break;
                default:
                    if (c < 0x20 || (escape8Bit && c > 0x7e)) result.Append("\\u").Append(((int)c).ToString("x4"));
                    else result.Append(c);
                    break;
                }
            }
            return result.ToString();
        }
        // a number as JSON writes it
        public static string QuoteString(string text)
        {
            string value = (text ?? "").Trim();
            if (!IsNumber(value)) throw new MailException(10232, "Invalid number: \"" + text + "\".");
            return value;
        }
    }
}
