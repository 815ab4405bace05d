/*
 * Builds XML text from a sequence of calls (start and end element, attributes, text, raw text,
 * comments, CDATA, declaration) and writes the encoded bytes to a file path, to a supplied stream,
 * or into an in-memory buffer when neither is set. Every public write goes through ChangeState,
 * which opens the output lazily, closes a pending start tag when needed, rejects calls made out of
 * order, and records the call's code in lastState. The elements field holds an AttributeSet per
 * element written, each carrying prefix-to-namespace mappings that WriteStartTagEnd emits as xmlns
 * attributes just before a start tag is closed. CloseAsync calls GetTimeout in a loop and then
 * closes the output, while Reset discards state without writing end tags.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BlobStorage;

namespace BlobStorage {
 internal sealed class AsyncXmlWriter : ExpectClient {
  /// <summary>
  /// Set only when the owner implements IErrorEvents; otherwise it stays null and FireError drops
  /// every error.
  /// </summary>
  private IErrorEvents errorEvents;
private String outputFile = "";
 private String indentChars = "\t";
private String newLineChars = "\r\n";
 private BodyStream stream = null;
/// <summary>
/// The destination actually written to, chosen in ChangeState; while it is null, WriteBytes appends
/// to buffer instead.
/// </summary>
private BodyStream output = null;
 private bool closeStream = true;
 /// <summary>
 /// Copied from closeStream when a caller stream is opened, and set to true for files, so
 /// CloseOutput knows whether to close it.
 /// </summary>
 private bool needClose = true; // Need to close
 private ByteBuffer2 buffer = new ByteBuffer2();
 private ElementStack elements = new ElementStack();
 /// <summary>
 /// Codes passed to ChangeState: 0 nothing yet, 1 start element, 2 end element, 3 attribute, 4
 /// text, 5 comment, 6 CDATA, 7 declaration, 8 raw.
 /// </summary>
 private int lastState = 0;
private int depth = 0;
 private char quoteChar = '\"';
 /// <summary>
 /// Stays false until the first bytes go out, so WriteIndent never begins the document with a line
 /// break.
 /// </summary>
 private bool wroteOutput = false;
  public AsyncXmlWriter(Object owner, Object settings) : base(settings) {
   if (owner is IErrorEvents) {
    errorEvents = (IErrorEvents) owner;
   }
   SetCodecCharset("utf-8");
  }

  public void SetOutputFile(String value) { // Setter for path.
  outputFile = (value != null) ? value : "";
  // A non-empty path clears stream so ChangeState opens the file; SetStream does the reverse by
  // clearing the path.
  if (outputFile.Length > 0) { // Clear stream, so path will be used.
    this.stream = null;
  }
}
public String GetThreadCulture() { // Getter for indentChars
  return indentChars;
}
public void IndentString(String value) { // Setter for indentChars
  indentChars = (value != null) ? value : "";
}
public String NewLineString() { // Getter for newLineChars
  return newLineChars;
}
public void NewLineString(String value) { // Setter for newLineChars
  newLineChars = (value != null) ? value : "";
}
public bool GetSynchronizeEvents() { // Getter for closeStream
  return closeStream;
}
public void SetUseCustomEventQueue(bool value) { // Setter for closeStream
  closeStream = value;
}
public char QuoteChar() { // Getter for quoteChar
  return quoteChar;
}
public void QuoteChar(char value) { // Setter for quoteChar
  quoteChar = value;
}

public byte[] GetBufferedBytes() { // Getter for MessageBytes
  return buffer.ToArray();
}

/// <summary>
/// With only a key, the current value comes back as a string; with a value, it is stored and an
/// empty string is returned. Keys other than these two go to the base class.
/// </summary>
protected internal override async Task<string> HandleOptionAsync(ConfigEntry2 entry) {
 if (entry.MatchesKey("CloseStream")) {
  if (entry.IsKeyOnly()) {
   return GetSynchronizeEvents().ToString();
  } else {
   SetUseCustomEventQueue(entry.AsBool());
   return "";
  }
 } else if (entry.MatchesKey("QuoteChar")) {
  if (entry.IsKeyOnly()) {
   return QuoteChar().ToString();
  } else {
   // Only the first character of the value is kept, so "'" switches attribute quoting to single
   // quotes.
   QuoteChar(entry.RawValue()[0]);
   return "";
  }
 } else {
  return await base.HandleOptionAsync(entry); // Passes it to ExpectClient.

 }
}

/// <summary>
/// Close errors are ignored here, and no end tags are written for elements still open.
/// </summary>
public void Reset() { // ResetWriter
  try {
   CloseOutput();
  } catch (MailException) { // Ignore.

  }
  buffer.Reset();
  elements.D();
  lastState = 0;
  depth = 0;
  wroteOutput = false;
}

/// <summary>
/// The first error from ending elements or from closing is kept and rethrown only after both steps
/// have run, so the output is closed even if ending an element failed.
/// </summary>
public async Task CloseAsync() { // EndDocument
  MailException error = null;
  try {
   while (elements.r() > 0) {
    await GetTimeout();
   }
  } catch (MailException ex) {
   error = ex;
  }
  try {
   CloseOutput();
  } catch (MailException ex) {
   if (error == null) {
    error = ex;
   }
  }
  elements.D();
  lastState = 0;
  depth = 0;
  if (error != null) {
   throw error;
  }
}

/// <summary>
/// A non-null stream clears the path so ChangeState uses it, but an output that is already open
/// stays in use until CloseOutput clears it.
/// </summary>
public async Task SetStream(BodyStream value) {
 stream = value;
 if (stream != null) {
  outputFile = "";
 }
}

/// <summary>
/// Flushes the stream field, not output, and wraps IOException in MailException.
/// </summary>
public async Task ResetState3() { // Flush
 if (stream != null) {
  try {
   await stream.P();
  } catch (IOException ex) {
   throw new MailException((Exception) ex);
  }
 }
}

 public async Task WriteStartAttributeAsync(String name, String namespaceUri) { // StartElement
  String[] localName;
  String[] prefix;
  localName = new String[1];
  prefix = new String[1];
  SplitName(name, prefix, localName);
  // ChangeState runs before the new element is added, so a parent start tag still open is closed
  // with the parent's own mappings.
  await ChangeState(1);
  AttributeSet element = new AttributeSet(prefix[0], localName[0], namespaceUri);
  // The new element gets an empty-prefix, empty-namespace mapping that is already marked default,
  // so it is never written as xmlns.
  if (elements.a()) {
   element.AddChild("", "").SetDefault(true);
  }
  elements.I(element);
  // A mismatch is allowed here, so rebinding a prefix in a child adds a new mapping declared on
  // this element instead of throwing.
  if (FindMapping(prefix[0], namespaceUri, true) == null) {
   element.AddChild(prefix[0], namespaceUri);
  }
  await WriteUnescaped("<" + name);
 }

 /// <summary>
 /// ChangeState(2) must come first because it reads the current element's name and mappings to
 /// write the end tag.
 /// </summary>
 public async Task GetTimeout() { // EndElement
  await ChangeState(2);
  elements.I();
 }

/// <summary>
/// Writes a whole element with text, e.g. ("a", "", "x&amp;y") gives
/// &lt;a&gt;x&amp;amp;y&lt;/a&gt;.
/// </summary>
public async Task WriteAttributeAsync(String name, String namespaceUri, String value) {
  await WriteStartAttributeAsync(name, namespaceUri);
  await WriteAttributeTextAsync(value);
  await GetTimeout();
}

public async Task WriteQualifiedAttributeAsync(String name, String namespaceUri, String value) {
  String[] localName;
  String[] prefix;
  localName = new String[1];
  prefix = new String[1];
  SplitName(name, prefix, localName);
  await ChangeState(3);
  // Only the prefix is compared, so any "xml:" attribute is written as given, with no namespace
  // bookkeeping.
  if (IsXmlPrefix(prefix[0], localName[0])) { // Special "xml" prefix check.
   await WriteUnescaped(" " + name + "=");
   await WriteQuoted(value);
  } else if (IsNamespaceDeclaration(prefix, localName)) { // Special "xmlns" name check.
   if (FindMapping(localName[0], value, true) == null) {
    // Add the mapping.

    ((AttributeSet) elements.V()).AddChild(localName[0], value);
   }
  } else {
   await WriteUnescaped(" " + name + "=");
   await WriteQuoted(value);
   // A conflicting prefix already mapped on the current element makes FindMapping throw 401.
   if ((!IsEmpty(prefix[0])) || (!IsEmpty(namespaceUri))) {
    // An unprefixed attribute in a namespace takes the current element's Scope as its prefix.
    if (IsEmpty(prefix[0])) {
     // Use the default namespace by writing an xmlns attribute.

     prefix[0] = ((AttributeSet) elements.V()).Scope; // Prefix can be empty
    }
    if (FindMapping(prefix[0], namespaceUri, false) == null) {
     ((AttributeSet) elements.V()).AddChild(prefix[0], namespaceUri);
    }
   }
  }
}

/// <summary>
/// Null or empty text writes nothing and leaves lastState unchanged.
/// </summary>
public async Task WriteAttributeTextAsync(String value) {
  if (value != null && value.Length > 0) {
   await ChangeState(4);
   await WriteText(value, true);
  }
}

/// <summary>
/// Written without escaping, and allowed outside any element because ChangeState(8) checks current
/// for null.
/// </summary>
public async Task WriteRawAsync(String value) {
  if (value != null && value.Length > 0) {
   await ChangeState(8);
   await WriteText(value, false);
  }
}

/// <summary>
/// The comment body is escaped, so "a&lt;b" is written as "a&amp;lt;b".
/// </summary>
public async Task WriteCommentAsync(String text) {
  if (text != null && text.Length > 0) {
   await ChangeState(5);
   await WriteUnescaped("<!-- ");
   await WriteText(text, true);
   await WriteUnescaped(" -->");
  }
}

public async Task WriteCDataAsync(String text) {
  if (text != null && text.Length > 0) {
   await ChangeState(6);
   await WriteText("<![CDATA[" + text + "]]>", false);
  }
}

/// <summary>
/// Allowed only before anything else or after an end element; the encoding value comes from
/// bcj.H().
/// </summary>
public async Task WriteXmlDeclarationAsync(String version, bool hasEncoding, bool hasStandalone) {
  await ChangeState(7);
  await WriteUnescaped("<?xml version=");
  await WriteQuoted(version);
  if (hasEncoding) {
   await WriteUnescaped(" encoding=");
   await WriteQuoted(bcj.H());
  }
  if (hasStandalone) {
   await WriteUnescaped(" standalone=");
   await WriteQuoted("yes");
  }
  await WriteUnescaped("?>");
}

 private bool IsEmpty(String value) {
  return (value == null) || (value.Length == 0);
 }

 /// <summary>
 /// Results go out through one-element arrays. "p:item" gives "p" and "item"; a leading colon
 /// leaves valid false, so the name is rejected with 402.
 /// </summary>
 private void SplitName(String name, String[] prefix, String[] localName) {
  prefix[0] = "";
  localName[0] = name;
  bool valid = false;
  int colon = name.IndexOf(':');
  if (colon > 0) {
   prefix[0] = ByteSlicer.Slice(name, 0, colon);
   localName[0] = ByteSlicer.SubstringFrom(name, colon + 1);
   valid = IsValidName(prefix[0]);
   valid = valid && IsValidName(localName[0]);
  } else if (colon < 0) {
   valid = IsValidName(localName[0]);
  }
  if (!valid) {
   throw new MailException(402, ("Invalid XML name: \"" + name) + "\".");
  }
 }

 /// <summary>
 /// The first character must pass IsNameStartChar and every later one IsNameChar; an empty name
 /// fails.
 /// </summary>
 private bool IsValidName(String name) {
  if (name.Length == 0) return false;

  if (!ContentWriter.IsNameStartChar(name[0])) {
   return false;
  }

  for (int index = 1; index < name.Length; ++index) {
   if (ContentWriter.IsNameChar(name[index])) continue;

   return false;
  }
  return true;
 }

 private bool IsNamespaceDeclaration(String[] prefix, String[] localName) {
  if (prefix[0].Equals("xmlns")) {
   return true;
  } else if ((prefix[0].Length == 0) && localName[0].Equals("xmlns")) {
   localName[0] = ""; // May not be exactly "xmlns" (could have ':').

   return true;
  }
  return false;
 }

 private bool IsXmlPrefix(String prefix, String localName) {
  return prefix.Equals("xml");
 }

 /// <summary>
 /// The file path wins over a caller stream; with neither set, output stays null and bytes collect
 /// in buffer.
 /// </summary>
 private async Task ChangeState(int state) {
  if (output == null) {
   if (outputFile.Length > 0) {
    try {
     output = (BodyStream)(Stream)new StreamAdapter(new FileSink(outputFile));
     needClose = true;
     wroteOutput = false;
    } catch (IOException) {
     throw new MailException(306, "Cannot open file \"" + outputFile + "\".");
    }
   } else if (this.stream != null) {
    output = stream;
    needClose = closeStream;
    wroteOutput = false;
   }
  }
  AttributeSet current = elements.a() ? null : (AttributeSet) elements.V();
  switch (state) {
   case 1:
    // A start tag left open by a start element or attribute gets ">" before the child is written.
    if (lastState == 1 || lastState == 3) {
     await WriteStartTagEnd(false); // Don't close empty element.
    }
    await WriteIndent();
    ++depth;
    break;
   case 2:
    if (elements.a()) {
     throw new MailException(401, "No elements are currently open.");
    }
    // With no content since the start tag, the element self-closes, e.g. a start and end of "a"
    // gives "<a />".
    if (lastState == 1 || lastState == 3) {
     await WriteStartTagEnd(true); // Close empty element.
     --depth;
    } else {
     // Depth drops before the indent so the end tag lines up with its start tag.
     --depth;
     await WriteIndent();
     await WriteUnescaped("</" + current.QualifiedName() + ">");
    }
    break;
   case 3:
    if (lastState != 1 && lastState != 3) {
     throw new MailException(401, "Attributes cannot be written at this time.");
    }
    break;
   case 4:
    if (elements.a()) {
     throw new MailException(401, "Can't write content text here.");
    }
    if (lastState == 1 || lastState == 3) {
     await WriteStartTagEnd(false); // Close start tag.
    }
    // Marks the element as holding text so WriteIndent adds no line breaks inside it, keeping
    // mixed content unchanged.
    current.IsEnabled = true;
    break;
   case 5:
    if (lastState == 1 || lastState == 3) {
     await WriteStartTagEnd(false); // Close start tag.
    }
    await WriteIndent();
    break;
   case 6:
    if (lastState == 1 || lastState == 3) {
     await WriteStartTagEnd(false); // Close start tag.
    }
    current.IsEnabled = true;
    break;
   case 7:
    if (lastState != 0 && lastState != 2) {
     throw new MailException(401, "Cannot write an XML declaration at this time.");
    }
    break;
   case 8:
    if (lastState == 1 || lastState == 3) {
     await WriteStartTagEnd(false); // Close start tag.
    }
    if (current != null) {
     current.IsEnabled = true;
    }
    break;
  }
  lastState = state;
 }

 /// <summary>
 /// Each mapping not yet marked default is written as xmlns or xmlns:name and then marked, so it is
 /// declared once.
 /// </summary>
 private async Task WriteStartTagEnd(bool isEmpty) {
  AttributeSet current = (AttributeSet) elements.V();
  for (int index = 0; index < current.Children.Count; ++index) {
   XmlAttribute mapping = (XmlAttribute) current.Children[index];
   if (mapping.IsDefault()) {
    continue;
   }
   mapping.SetDefault(true);
   await WriteUnescaped(" xmlns");
   if (mapping.GetNewLine().Length > 0) {
    await WriteUnescaped(":" + mapping.GetNewLine());
   }
   await WriteUnescaped("=");
   await WriteQuoted(mapping.GetValue());
  }
  await WriteUnescaped(isEmpty ? " />" : ">");
}

/// <summary>
/// Index 0 is checked as the current element. A matching mapping is returned; a conflicting one
/// throws 401 only at index 0 with allowMismatch false, otherwise null is returned.
/// </summary>
private XmlAttribute FindMapping(String prefix, String namespaceUri, bool allowMismatch) {
  // See if the namespace already mapped somewhere in the tree.

  for (int index = 0; index < elements.r(); ++index) {
   AttributeSet element = (AttributeSet) elements.V(index);
   XmlAttribute mapping = element.FindChild(prefix);
   if (mapping != null) { // Prefix already mapped.

    if (mapping.IsMatch(namespaceUri)) { // Mapped to same namespace URI.
     return mapping;
    } else {
     if ((index == 0) && (allowMismatch == false)) { // Also check in the current element
      // before throwing an exception.

      String message = ((("The prefix \"" + prefix) + "\" cannot be mapped to namespace \"") + namespaceUri) + "\" because it has already been mapped to \"" + mapping.GetValue() + "\".";
      throw new MailException(401, message);
     }
     return null;
    }
   }
  }

  // Prefix isn't yet mapped to any namespace URI.

  return null;
 }

 /// <summary>
 /// Writes the newline and then depth copies of indentChars, e.g. depth 2 with a tab gives
 /// "\r\n\t\t".
 /// </summary>
 private async Task WriteIndent() {
  if (!wroteOutput) {
   return;
  }
  if (!elements.a()) {
   AttributeSet current = (AttributeSet) elements.V();
   if (current.IsEnabled) {
    return;
   }
  }
  if (newLineChars.Length > 0) {
   await WriteUnescaped(newLineChars);
  }
  if (indentChars.Length > 0) {
   for (int index = 0; index < depth; ++index) {
    await WriteUnescaped(indentChars);
   }
  }
 }

 /// <summary>
 /// The value is escaped first, so a quote character inside it becomes &amp;quot; or &amp;apos;.
 /// </summary>
 private async Task WriteQuoted(String value) {
  await WriteUnescaped(quoteChar.ToString() + EscapeText(value) + quoteChar.ToString());
 }

 private async Task WriteUnescaped(String text) {
  await WriteText(text, false);
 }

 private async Task WriteText(String value, bool escape) {
  if (value != null && value.Length > 0) {
   String text = escape ? EscapeText(value) : value;
   await WriteBytes(bcj.e(text));
  }
 }

 /// <summary>
 /// wroteOutput is set even when bytes go to buffer, so later indentation still applies.
 /// </summary>
 private async Task WriteBytes(byte[] data) {
  wroteOutput = true;
  if (output != null) {
   try {
    await output.T(data, 0, data.Length);
   } catch (IOException ex) {
    throw new MailException((Exception) ex);
   }
  } else {
   buffer.Append(data);
  }
 }

 /// <summary>
 /// Stream and output are cleared even when closing fails, so a caller stream must be set again
 /// before further writes.
 /// </summary>
 private void CloseOutput() {
  MailException error = null;
  if (needClose && output != null) {
   try {
    output.qv();
   } catch (IOException ex) {
    error = new MailException((Exception) ex);
   }
  }
  stream = output = null;
  wroteOutput = false;
  if (error != null) {
   throw error;
  }
 }

/// <summary>
/// "&amp;" is replaced first so the entities added after it are not escaped twice.
/// </summary>
private String EscapeText(String value) {
 value = value.Replace("&", "&amp;");
 value = value.Replace("<", "&lt;");
 value = value.Replace(">", "&gt;");
 value = value.Replace("\"", "&quot;");
 value = value.Replace("'", "&apos;");
 return value;
}

/// <summary>
/// Errors are forwarded only when the owner implements IErrorEvents.
/// </summary>
public override void FireError(int code, string description) {
 if (errorEvents != null) {
  errorEvents.FireError(code, description);
 }
}
}
}
