using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BlobStorage {
  // The XML parser of TextProcessor and the SOAP exchanges: reads the text given piece by piece,
  // fires the events of its owner, builds the document tree (XPathNode) and walks it by XPath.
  // Also holds the XML name character classes the writers check names with.
  internal sealed class XmlChars : Defaults {
    private TextProcessor events;

    // settings
    private bool buildDom = true;
    private bool ignoreBadAttributePrefixes = true;
    private bool ignoreBadElementPrefixes = true;
    private bool cacheContent = true;
    private bool resolveXPathOnSet = false;
    private bool preserveWhitespace = false;
    private bool allowLeadingDigit = false;
    private bool flushOnEol = false;
    private bool includeElementPrefix = true;
    private bool disableEvalEntityEvent = false;
    private bool fireAttributeEvent = false;
    private int stringProcessingOptions = 0;
    private bool htmlComments = false;
    private bool errorOnEmptyAttr = true;
    private bool checkPendingException = false;
    private bool validateLessThanSign = true;
    private bool allowReservedCharacters = false;
    private string extraSpaceChars = "";
    private string extraNameChars = "";
    private ObjectList customNamespaces = new ObjectList();

    // parser state
    private StringBuilder pending = new StringBuilder();
    private int offset = 0;
    private string rawText = "";
    private StringBuilder content = new StringBuilder();
    private ObjectList openNames = new ObjectList();
    private ObjectList scopes = new ObjectList();
    private bool rootSeen = false;
    private bool rootClosed = false;

    // document tree
    private XPathNode document;
    private XPathNode openNode;
    private XPathNode current;

    private const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

    public XmlChars(object owner, object context) : base(context) {
      events = owner as TextProcessor;
      Reset();
    }

    // --- character classes ---

    private bool IsSpace(char c) {
      return c == ' ' || c == '\t' || c == '\r' || c == '\n' || extraSpaceChars.IndexOf(c) >= 0;
    }

    private bool IsNameStart(char c) {
      return ContentWriter.IsNameStartChar(c) || (allowLeadingDigit && char.IsDigit(c)) || extraNameChars.IndexOf(c) >= 0;
    }

    private bool IsName(char c) {
      return ContentWriter.IsNameChar(c) || extraNameChars.IndexOf(c) >= 0;
    }

    // --- reset ---

    public async Task ResetAsync() {
      Reset();
    }

    public void Reset() {
      pending.Length = 0;
      offset = 0;
      rawText = "";
      content.Length = 0;
      openNames.Clear();
      scopes.Clear();
      rootSeen = false;
      rootClosed = false;
      ClearDocument();
    }

    // clear the document tree
    public void ClearDocument() {
      document = new XPathNode();
      for (int i = 0; i < customNamespaces.Count; i++) document.Attributes.Add(customNamespaces[i]);
      openNode = document;
      current = document;
    }

    // use the given node as the document
    public void SetDocument(XPathNode root) {
      document = root;
      openNode = root;
      current = root;
      XPathNode first = root.GetFirstChild();
      if (first != null) current = first;
    }

    public void SetBuildDom(bool value) {
      buildDom = value;
    }

    // --- parsing ---

    // parse a whole document
    public async Task ParseAsync(string text) {
      Reset();
      await ParsePartAsync(text);
      await EndParseAsync();
    }

    // parse the next piece of the input
    public async Task ParsePartAsync(string text) {
      if (text == null || text.Length == 0) return;
      pending.Append(text);
      ParsePending(false);
    }

    // end of input: parse what is left and check the document is complete
    public async Task EndParseAsync() {
      ParsePending(true);
      if (openNames.Count > 0) {
        throw new MailException(102, "Unexpected end of input: element \"" + (string)openNames[openNames.Count - 1] + "\" is not closed.");
      }
    }

    private void ParsePending(bool final) {
      string text = pending.ToString();
      int pos = 0;
      while (pos < text.Length) {
        int used;
        if (text[pos] == '<') {
          used = ParseMarkup(text, pos, final);
        }
        else {
          used = ParseText(text, pos, final);
        }
        if (used <= 0) break;
        pos += used;
        offset += used;
      }
      pending.Remove(0, pos);
      if (final && pending.Length > 0) {
        throw new MailException(102, "Unexpected end of input.");
      }
    }

    // character data up to the next '<'; returns the characters used or 0 if more input is needed
    private int ParseText(string text, int pos, bool final) {
      int end = text.IndexOf('<', pos);
      if (end < 0) {
        if (!final && !flushOnEol) return 0;
        if (!final) {
          int eol = text.LastIndexOf('\n');
          if (eol < pos) return 0;
          end = eol + 1;
        }
        else {
          end = text.Length;
        }
      }
      string raw = text.Substring(pos, end - pos);
      AddText(DecodeEntities(raw), raw, false);
      return end - pos;
    }

    private void AddText(string value, string raw, bool cdata) {
      bool blank = true;
      for (int i = 0; i < value.Length; i++) {
        if (!IsSpace(value[i])) { blank = false; break; }
      }
      if (openNames.Count == 0) {
        if (blank) return;
        throw new MailException(102, "Text is not allowed outside the root element.");
      }
      if (blank && !preserveWhitespace && !cdata) {
        if (events != null) events.RaiseNotice(value);
        return;
      }
      if (cacheContent) rawText = raw;
      if (buildDom) openNode.UserData += value;
      if (events != null) {
        if (cdata) events.RaiseCData(value);
        else events.RaiseProcessingMessage(value);
      }
    }

    private int ParseMarkup(string text, int pos, bool final) {
      if (StartsWith(text, pos, "<!--")) {
        int end = text.IndexOf("-->", pos + 4, StringComparison.Ordinal);
        if (end < 0) return NeedMore(final, "comment");
        string comment = text.Substring(pos + 4, end - pos - 4);
        if (!htmlComments && comment.IndexOf("--", StringComparison.Ordinal) >= 0) {
          throw new MailException(102, "\"--\" is not allowed inside a comment.");
        }
        if (events != null) events.RaiseComment(comment);
        return end + 3 - pos;
      }
      if (StartsWith(text, pos, "<![CDATA[")) {
        int end = text.IndexOf("]]>", pos + 9, StringComparison.Ordinal);
        if (end < 0) return NeedMore(final, "CDATA section");
        string data = text.Substring(pos + 9, end - pos - 9);
        AddText(data, data, true);
        return end + 3 - pos;
      }
      if (StartsWith(text, pos, "<!")) {
        int end = FindDeclarationEnd(text, pos + 2);
        if (end < 0) return NeedMore(final, "declaration");
        ParseDocType(text.Substring(pos + 2, end - pos - 2));
        return end + 1 - pos;
      }
      if (StartsWith(text, pos, "<?")) {
        int end = text.IndexOf("?>", pos + 2, StringComparison.Ordinal);
        if (end < 0) return NeedMore(final, "processing instruction");
        ParseProcessingInstruction(text.Substring(pos + 2, end - pos - 2));
        return end + 2 - pos;
      }
      int close = FindTagEnd(text, pos + 1);
      if (close < 0) return NeedMore(final, "tag");
      if (text[pos + 1] == '/') {
        ParseEndTag(text.Substring(pos + 2, close - pos - 2).Trim());
      }
      else {
        bool empty = text[close - 1] == '/';
        ParseStartTag(text.Substring(pos + 1, close - pos - 1 - (empty ? 1 : 0)));
        if (empty) ParseEndTag(null);
      }
      return close + 1 - pos;
    }

    private int NeedMore(bool final, string what) {
      if (final) throw new MailException(102, "Unexpected end of input inside a " + what + ".");
      return 0;
    }

    private static bool StartsWith(string text, int pos, string value) {
      return string.CompareOrdinal(text, pos, value, 0, value.Length) == 0 && text.Length - pos >= value.Length;
    }

    // the '>' ending a tag, skipping quoted attribute values
    private int FindTagEnd(string text, int pos) {
      char quote = '\0';
      for (int i = pos; i < text.Length; i++) {
        char c = text[i];
        if (quote != '\0') {
          if (c == quote) quote = '\0';
          else if (c == '<' && validateLessThanSign) throw new MailException(102, "\"<\" is not allowed in an attribute value.");
        }
        else if (c == '"' || c == '\'') quote = c;
        else if (c == '>') return i;
        else if (c == '<') throw new MailException(102, "\"<\" is not allowed inside a tag.");
      }
      return -1;
    }

    // the '>' ending a <!...> declaration, skipping an internal subset in brackets
    private static int FindDeclarationEnd(string text, int pos) {
      int depth = 0;
      char quote = '\0';
      for (int i = pos; i < text.Length; i++) {
        char c = text[i];
        if (quote != '\0') { if (c == quote) quote = '\0'; }
        else if (c == '"' || c == '\'') quote = c;
        else if (c == '[') depth++;
        else if (c == ']') depth--;
        else if (c == '>' && depth <= 0) return i;
      }
      return -1;
    }

    private void ParseDocType(string body) {
      if (!body.StartsWith("DOCTYPE", StringComparison.Ordinal)) {
        throw new MailException(102, "Unknown declaration \"<!" + body + ">\".");
      }
      string rest = body.Substring(7).Trim();
      bool subset = rest.IndexOf('[') >= 0;
      if (subset) rest = rest.Substring(0, rest.IndexOf('[')).Trim();
      string[] parts = SplitQuoted(rest);
      string name = parts.Length > 0 ? parts[0] : "";
      string publicId = "";
      string systemId = "";
      if (parts.Length > 2 && parts[1].Equals("PUBLIC")) {
        publicId = parts[2];
        if (parts.Length > 3) systemId = parts[3];
      }
      else if (parts.Length > 2 && parts[1].Equals("SYSTEM")) {
        systemId = parts[2];
      }
      if (events != null) events.RaiseDocType(name, publicId, systemId, subset);
    }

    private static string[] SplitQuoted(string text) {
      ObjectList parts = new ObjectList();
      int i = 0;
      while (i < text.Length) {
        char c = text[i];
        if (c == ' ' || c == '\t' || c == '\r' || c == '\n') { i++; continue; }
        if (c == '"' || c == '\'') {
          int end = text.IndexOf(c, i + 1);
          if (end < 0) end = text.Length;
          parts.Add(text.Substring(i + 1, end - i - 1));
          i = end + 1;
        }
        else {
          int end = i;
          while (end < text.Length && !char.IsWhiteSpace(text[end])) end++;
          parts.Add(text.Substring(i, end - i));
          i = end;
        }
      }
      string[] result = new string[parts.Count];
      parts.CopyTo(result);
      return result;
    }

    private void ParseProcessingInstruction(string body) {
      if (body.StartsWith("xml", StringComparison.Ordinal) && (body.Length == 3 || IsSpace(body[3]))) {
        ObjectList attributes = ParseAttributes(body.Substring(3));
        string version = "", encoding = "", standalone = "";
        for (int i = 0; i < attributes.Count; i += 2) {
          string name = (string)attributes[i];
          string value = (string)attributes[i + 1];
          if (name.Equals("version")) version = value;
          else if (name.Equals("encoding")) encoding = value;
          else if (name.Equals("standalone")) standalone = value;
        }
        if (events != null) events.RaiseXmlDeclaration(version, encoding, standalone, true);
        return;
      }
      if (events != null) events.RaiseProcessingInstruction(body);
    }

    // name/value pairs of a tag, values decoded
    private ObjectList ParseAttributes(string text) {
      ObjectList result = new ObjectList();
      int i = 0;
      while (i < text.Length) {
        while (i < text.Length && IsSpace(text[i])) i++;
        if (i >= text.Length) break;
        int start = i;
        if (!IsNameStart(text[i])) throw new MailException(102, "Invalid attribute name in \"" + text + "\".");
        while (i < text.Length && IsName(text[i])) i++;
        string name = text.Substring(start, i - start);
        while (i < text.Length && IsSpace(text[i])) i++;
        string value = "";
        if (i < text.Length && text[i] == '=') {
          i++;
          while (i < text.Length && IsSpace(text[i])) i++;
          if (i >= text.Length || (text[i] != '"' && text[i] != '\'')) {
            throw new MailException(102, "The value of attribute \"" + name + "\" is not quoted.");
          }
          char quote = text[i];
          int end = text.IndexOf(quote, i + 1);
          if (end < 0) throw new MailException(102, "Unterminated value of attribute \"" + name + "\".");
          value = DecodeEntities(text.Substring(i + 1, end - i - 1));
          i = end + 1;
        }
        else if (errorOnEmptyAttr) {
          throw new MailException(102, "Attribute \"" + name + "\" has no value.");
        }
        result.Add(name);
        result.Add(value);
      }
      return result;
    }

    private void ParseStartTag(string body) {
      if (rootClosed) throw new MailException(102, "Only one root element is allowed.");
      int i = 0;
      if (body.Length == 0 || !IsNameStart(body[0])) throw new MailException(102, "Invalid element name in \"<" + body + ">\".");
      while (i < body.Length && IsName(body[i])) i++;
      string rawName = body.Substring(0, i);
      ObjectList pairs = ParseAttributes(body.Substring(i));

      // namespace declarations of this element
      ObjectList mappings = new ObjectList();
      for (int k = 0; k < pairs.Count; k += 2) {
        string name = (string)pairs[k];
        string value = (string)pairs[k + 1];
        if (name.Equals("xmlns")) mappings.Add(new XmlAttribute(value, ""));
        else if (name.StartsWith("xmlns:", StringComparison.Ordinal)) mappings.Add(new XmlAttribute(value, name.Substring(6)));
      }
      scopes.Add(mappings);

      QualifiedName qname = Qualify(rawName, true);
      ObjectList attributes = new ObjectList();
      string[] eventAttributes = new string[pairs.Count / 2];
      for (int k = 0; k < pairs.Count; k += 2) {
        string name = (string)pairs[k];
        string value = (string)pairs[k + 1];
        eventAttributes[k / 2] = name;
        if (name.Equals("xmlns") || name.StartsWith("xmlns:", StringComparison.Ordinal)) continue;
        QualifiedName aname = Qualify(name, false);
        attributes.Add(new NamespaceDeclaration(aname.K, aname.H, aname.ivb, value));
        if (fireAttributeEvent && events != null) events.RaiseAttribute(name, value);
      }

      openNames.Add(rawName);
      rootSeen = true;
      if (buildDom) {
        XPathNode node = new XPathNode(openNode, qname, attributes, mappings, openNames.Count, offset);
        openNode.AppendChild(node);
        openNode = node;
        if (openNames.Count == 1) current = node;
      }
      if (events != null) events.RaiseElement(includeElementPrefix ? rawName : qname.H, eventAttributes);
    }

    private void ParseEndTag(string name) {
      if (openNames.Count == 0) throw new MailException(102, "End tag \"</" + name + ">\" without a start tag.");
      string open = (string)openNames[openNames.Count - 1];
      if (name != null && !name.Equals(open)) {
        throw new MailException(102, "End tag \"</" + name + ">\" does not match start tag \"<" + open + ">\".");
      }
      openNames.RemoveAt(openNames.Count - 1);
      ObjectList mappings = (ObjectList)scopes[scopes.Count - 1];
      scopes.RemoveAt(scopes.Count - 1);
      if (events != null) events.RaiseEndElement(open);
      if (buildDom && openNode.GetParent() != null) openNode = openNode.GetParent();
      if (openNames.Count == 0) rootClosed = true;
    }

    // resolve the prefix of a name against the declarations in scope
    private QualifiedName Qualify(string rawName, bool element) {
      string prefix = "";
      string local = rawName;
      int colon = rawName.IndexOf(':');
      if (colon > 0) {
        prefix = rawName.Substring(0, colon);
        local = rawName.Substring(colon + 1);
      }
      string uri;
      if (prefix.Equals("xml")) {
        uri = XmlNamespace;
      }
      else if (prefix.Length == 0 && !element) {
        uri = "";
      }
      else {
        uri = LookupPrefix(prefix);
        if (uri == null) {
          uri = "";
          if (prefix.Length > 0 && !(element ? ignoreBadElementPrefixes : ignoreBadAttributePrefixes)) {
            throw new MailException(102, "Namespace prefix \"" + prefix + "\" is not declared.");
          }
          if (prefix.Length > 0 && events != null) events.RaiseWarning(prefix, "Namespace prefix \"" + prefix + "\" is not declared.");
        }
      }
      return new QualifiedName(prefix, local, uri, rawName);
    }

    private string LookupPrefix(string prefix) {
      for (int i = scopes.Count - 1; i >= 0; i--) {
        ObjectList mappings = (ObjectList)scopes[i];
        for (int k = mappings.Count - 1; k >= 0; k--) {
          XmlAttribute mapping = (XmlAttribute)mappings[k];
          if (mapping.GetNewLine().Equals(prefix)) return mapping.GetValue();
        }
      }
      return null;
    }

    private string DecodeEntities(string text) {
      if (text.IndexOf('&') < 0) return text;
      StringBuilder result = new StringBuilder(text.Length);
      int i = 0;
      while (i < text.Length) {
        char c = text[i];
        int end = c == '&' ? text.IndexOf(';', i) : -1;
        if (end < 0) {
          if (c == '&' && !allowReservedCharacters) throw new MailException(102, "Unterminated entity reference.");
          result.Append(c);
          i++;
          continue;
        }
        string name = text.Substring(i + 1, end - i - 1);
        if (name.Equals("lt")) result.Append('<');
        else if (name.Equals("gt")) result.Append('>');
        else if (name.Equals("amp")) result.Append('&');
        else if (name.Equals("quot")) result.Append('"');
        else if (name.Equals("apos")) result.Append('\'');
        else if (name.StartsWith("#x", StringComparison.Ordinal)) result.Append(char.ConvertFromUtf32(Convert.ToInt32(name.Substring(2), 16)));
        else if (name.StartsWith("#", StringComparison.Ordinal)) result.Append(char.ConvertFromUtf32(int.Parse(name.Substring(1), System.Globalization.CultureInfo.InvariantCulture)));
        else {
          if (!disableEvalEntityEvent && events != null) events.RaiseEntity(name);
          result.Append('&').Append(name).Append(';');
        }
        i = end + 1;
      }
      return result.ToString();
    }

    // --- XPath ---

    private XPathNode Find(string path) {
      if (path == null) return null;
      XPathNode start = path.StartsWith("/", StringComparison.Ordinal) ? document : current;
      PathStep step = new PathStep(path, "/");
      if (!step.HasMoreTokens()) return document.GetFirstChild() ?? document;
      return start.Select(step, false);
    }

    public void SetXPath(string path) {
      XPathNode node = Find(path);
      if (node == null) throw new MailException(203, "XPath \"" + path + "\" not found.");
      current = node;
    }

    // has the document a node at this XPath
    public bool HasXPath(string path) {
      return Find(path) != null;
    }

    // move to the XPath if it exists
    public bool TrySetXPath(string path) {
      XPathNode node = Find(path);
      if (node == null) return false;
      current = node;
      return true;
    }

    // the XPath of the current node
    public string GetXPath() {
      string path = "";
      for (XPathNode node = current; node != null && node.GetParent() != null; node = node.GetParent()) {
        path = "/" + node.GetLocalName() + path;
      }
      return path.Length == 0 ? "/" : path;
    }

    public string GetXText() {
      return current.GetUserData();
    }

    // name of the current element
    public string GetElementName() {
      return current.GetLocalName();
    }

    // namespace URI of the current element
    public string GetNamespaceUri() {
      return CurrentName().ivb;
    }

    // prefix of the current element
    public string GetPrefix() {
      return CurrentName().K;
    }

    // name of the parent element
    public string GetParentName() {
      XPathNode parent = current.GetParent();
      return parent == null ? "" : parent.GetLocalName();
    }

    private QualifiedName CurrentName() {
      string raw = current.GetLocalName();
      string prefix = "";
      string local = raw;
      int colon = raw.IndexOf(':');
      if (colon > 0) {
        prefix = raw.Substring(0, colon);
        local = raw.Substring(colon + 1);
      }
      string uri = prefix.Equals("xml") ? XmlNamespace : NamespaceOf(current, prefix);
      return new QualifiedName(prefix, local, uri ?? "", raw);
    }

    private string NamespaceOf(XPathNode node, string prefix) {
      for (; node != null; node = node.GetParent()) {
        for (int i = node.Attributes.Count - 1; i >= 0; i--) {
          XmlAttribute mapping = (XmlAttribute)node.Attributes[i];
          if (mapping.GetNewLine().Equals(prefix)) return mapping.GetValue();
        }
      }
      for (int i = 0; i < customNamespaces.Count; i++) {
        XmlAttribute mapping = (XmlAttribute)customNamespaces[i];
        if (mapping.GetNewLine().Equals(prefix)) return mapping.GetValue();
      }
      return null;
    }

    // the namespaces in scope at the current element, its own first
    public ObjectList GetXNamespaces() {
      ObjectList result = new ObjectList();
      QualifiedName name = CurrentName();
      result.Add(new NamespaceDeclaration("xmlns", name.K, name.ivb, name.ivb));
      ObjectList seen = new ObjectList();
      seen.Add(name.K);
      for (XPathNode node = current; node != null; node = node.GetParent()) {
        for (int i = 0; i < node.Attributes.Count; i++) {
          XmlAttribute mapping = (XmlAttribute)node.Attributes[i];
          if (seen.Contains(mapping.GetNewLine())) continue;
          seen.Add(mapping.GetNewLine());
          result.Add(new NamespaceDeclaration("xmlns", mapping.GetNewLine(), mapping.GetValue(), mapping.GetValue()));
        }
      }
      return result;
    }

    // number of children of the current element
    public int GetChildCount() {
      return current.GetChildCount();
    }

    // children of the current element
    public ObjectList GetChildren() {
      return current.GetOsMajorVersion();
    }

    // value of an attribute of the current element
    public string GetAttribute(string name) {
      string prefix = "";
      string local = name;
      int colon = name.IndexOf(':');
      if (colon > 0) {
        prefix = name.Substring(0, colon);
        local = name.Substring(colon + 1);
      }
      for (int i = 0; i < current.Namespaces.Count; i++) {
        NamespaceDeclaration attribute = (NamespaceDeclaration)current.Namespaces[i];
        if (attribute.P().Equals(local) && (prefix.Length == 0 || attribute.B().Equals(prefix))) return attribute.c();
      }
      return "";
    }

    // remove the children of the current element, or the element itself
    public void RemoveCurrent(bool childrenOnly) {
      if (childrenOnly) {
        current.RemoveAllChildren();
        current.SetUserData("");
        return;
      }
      XPathNode parent = current.GetParent();
      if (parent == null) throw new MailException(203, "The document root cannot be removed.");
      parent.RemoveChild(current);
      current = parent;
    }

    // the current element and what it holds, as XML text
    public string GetXml() {
      StringBuilder result = new StringBuilder();
      WriteNode(current, result);
      return result.ToString();
    }

    private static void WriteNode(XPathNode node, StringBuilder result) {
      string name = node.GetLocalName();
      if (name.Length > 0) {
        result.Append('<').Append(name);
        for (int i = 0; i < node.Attributes.Count; i++) {
          XmlAttribute mapping = (XmlAttribute)node.Attributes[i];
          result.Append(mapping.GetNewLine().Length > 0 ? " xmlns:" + mapping.GetNewLine() : " xmlns");
          result.Append("=\"").Append(Escape(mapping.GetValue())).Append('"');
        }
        for (int i = 0; i < node.Namespaces.Count; i++) {
          NamespaceDeclaration attribute = (NamespaceDeclaration)node.Namespaces[i];
          result.Append(' ').Append(attribute.B().Length > 0 ? attribute.B() + ":" + attribute.P() : attribute.P());
          result.Append("=\"").Append(Escape(attribute.c())).Append('"');
        }
        result.Append('>');
      }
      result.Append(Escape(node.GetUserData()));
      for (XPathNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
        WriteNode(child, result);
      }
      if (name.Length > 0) result.Append("</").Append(name).Append('>');
    }

    private static string Escape(string text) {
      return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
    }

    // the undecoded text of the last character data read
    public string GetRawText() {
      return rawText;
    }

    // --- the document tree in a file ---

    // load a document tree saved by SaveAsync
    public async Task LoadAsync(string path) {
      await new XmlDocumentLoader().LoadFromFileAsync(this, path);
    }

    // save the document tree: signature 7 2, then each node as name, namespace URI, text,
    // attributes (count, then name, namespace URI, value each) and children (count, then each node)
    public async Task SaveAsync(string path) {
      try {
        using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write)) {
          file.WriteByte(0x7);
          file.WriteByte(0x2);
          SaveNode(file, document);
        }
      }
      catch (IOException ex) {
        throw new MailException(ex);
      }
    }

    private void SaveNode(Stream file, XPathNode node) {
      QualifiedName name = NameOf(node);
      SaveString(file, name.v);
      SaveString(file, name.ivb);
      SaveString(file, node.GetUserData());
      SaveInt(file, node.Namespaces.Count);
      for (int i = 0; i < node.Namespaces.Count; i++) {
        NamespaceDeclaration attribute = (NamespaceDeclaration)node.Namespaces[i];
        SaveString(file, attribute.B().Length > 0 ? attribute.B() + ":" + attribute.P() : attribute.P());
        SaveString(file, attribute.GetUri());
        SaveString(file, attribute.c());
      }
      SaveInt(file, node.GetChildCount());
      for (XPathNode child = node.GetFirstChild(); child != null; child = child.GetNextSibling()) {
        SaveNode(file, child);
      }
    }

    private QualifiedName NameOf(XPathNode node) {
      XPathNode saved = current;
      current = node;
      QualifiedName name = CurrentName();
      current = saved;
      return name;
    }

    private static void SaveString(Stream file, string value) {
      byte[] data = ByteSlicer.GetDefaultBytes(value);
      SaveInt(file, data.Length);
      file.Write(data, 0, data.Length);
    }

    private static void SaveInt(Stream file, int value) {
      byte[] data = StringUtil.ToBigEndianBytes(value, 4);
      file.Write(data, 0, 4);
    }

    // --- settings ---

    public async Task<string> h(ConfigEntry2 config) {
      if (config.MatchesKey("HTMLComments")) {
        if (config.IsKeyOnly()) return htmlComments.ToString();
        htmlComments = config.AsBool();
      }
      else if (config.MatchesKey("ErrorOnEmptyAttr")) {
        if (config.IsKeyOnly()) return errorOnEmptyAttr.ToString();
        errorOnEmptyAttr = config.AsBool();
      }
      else if (config.MatchesKey("CheckPendingException")) {
        if (config.IsKeyOnly()) return checkPendingException.ToString();
        checkPendingException = config.AsBool();
      }
      else if (config.MatchesKey("CurrentElementOffset")) {
        if (config.IsKeyOnly()) return current.Position.ToString();
      }
      else if (config.MatchesKey("ValidateLessThanSign")) {
        if (config.IsKeyOnly()) return validateLessThanSign.ToString();
        validateLessThanSign = config.AsBool();
      }
      else if (config.MatchesKey("AllowReservedCharacters")) {
        if (config.IsKeyOnly()) return allowReservedCharacters.ToString();
        allowReservedCharacters = config.AsBool();
      }
      else {
        return await HandleOptionAsync(config);
      }
      return "";
    }

    public bool GetIgnoreBadAttributePrefixes() { return ignoreBadAttributePrefixes; }
    public void SetIgnoreBadAttributePrefixes(bool value) { ignoreBadAttributePrefixes = value; }
    public bool GetIgnoreBadElementPrefixes() { return ignoreBadElementPrefixes; }
    public void SetIgnoreBadElementPrefixes(bool value) { ignoreBadElementPrefixes = value; }
    public bool GetCacheContent() { return cacheContent; }
    public void SetCacheContent(bool value) { cacheContent = value; }
    public bool GetResolveXPathOnSet() { return resolveXPathOnSet; }
    public void SetResolveXPathOnSet(bool value) { resolveXPathOnSet = value; }
    public bool GetPreserveWhitespace() { return preserveWhitespace; }
    public void SetPreserveWhitespace(bool value) { preserveWhitespace = value; }
    public bool GetAllowLeadingDigit() { return allowLeadingDigit; }
    public void SetAllowLeadingDigit(bool value) { allowLeadingDigit = value; }
    public bool GetFlushOnEol() { return flushOnEol; }
    public void SetFlushOnEol(bool value) { flushOnEol = value; }
    public string GetExtraSpaceChars() { return extraSpaceChars; }
    public void SetExtraSpaceChars(string value) { extraSpaceChars = value ?? ""; }
    public string GetExtraNameChars() { return extraNameChars; }
    public void SetExtraNameChars(string value) { extraNameChars = value ?? ""; }
    public int GetOffset() { return offset; }
    public bool GetIncludeElementPrefix() { return includeElementPrefix; }
    public void SetIncludeElementPrefix(bool value) { includeElementPrefix = value; }
    public bool GetDisableEvalEntityEvent() { return disableEvalEntityEvent; }
    public void SetDisableEvalEntityEvent(bool value) { disableEvalEntityEvent = value; }
    public bool GetFireAttributeEvent() { return fireAttributeEvent; }
    public void SetFireAttributeEvent(bool value) { fireAttributeEvent = value; }
    public int GetStringProcessingOptions() { return stringProcessingOptions; }
    public void SetStringProcessingOptions(int value) { stringProcessingOptions = value; }

    // a namespace the XPath may use: "prefix=uri" (an empty value clears them)
    public void AddNamespace(string value) {
      if (value == null || value.Length == 0) {
        customNamespaces.Clear();
        return;
      }
      int eq = value.IndexOf('=');
      if (eq < 0) throw new MailException(202, "CustomNamespace must be given as prefix=uri.");
      XmlAttribute mapping = new XmlAttribute(value.Substring(eq + 1), value.Substring(0, eq));
      customNamespaces.Add(mapping);
      document.Attributes.Add(mapping);
    }
  }
}
