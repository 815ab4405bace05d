/*
 * Parses XML and loosely formed HTML incrementally. ParseChunk or ParseFile appends text to a
 * StringBuilder, and Scan walks it one character at a time through a state machine held in
 * `state`, recording start and end offsets into that buffer rather than copying substrings. When a
 * construct completes, the Handle* methods turn those offsets into events for an optional
 * IXmlReaderHandler through the Fire* methods and, when BuildDOM is on, into an XPathNode2 tree
 * that FindNode and SelectXPath navigate. Validation adds balance and namespace checks through
 * openElements, nameStack and namespaceScope. State and offsets persist between chunks, so a
 * construct may span calls; Flush (Finish) must follow the last chunk to emit trailing text and
 * check the end state.
 */
using System.IO;
using System.Text;

namespace BlobStorage
{
  /// <summary>
  /// Relies on ProviderBase for the charset (SetCharset, GetCharset), for SetError, and for
  /// ThrowPendingErrors, which runs after every scanned chunk when CheckPendingException is on.
  /// </summary>
  internal sealed class ContentWriter : ProviderBase
  {
    /// <summary>
    /// Scanner states stored in `state`. Only their identity matters: Scan switches on them, and
    /// Finish accepts only ytlContent or ytlFinal as an end state. State 0, the initial value, is
    /// ytlContent.
    /// </summary>
    private const int ytlContent = 0;
    private const int ytlElementName = 1;
    private const int ytlTagStart = 2;
    private const int yagBeforeAttrName = 3;
    private const int yagAttrName = 4;
    private const int yagAfterAttrName = 5;
    private const int yagBeforeAttrValue = 6;
    private const int yagAttrValue = 7;
    private const int ytlFinal = 8;
    private const int yagAttrValueApos = 11;
    private const int yagAttrValueQ = 12;
    private const int ytlCloseTagStart = 13;
    private const int ytlContentEntity = 14;
    private const int yagAttrValueEntity = 15;
    private const int yagAttrValueAposEntity = 16;
    private const int yagAttrValueQEntity = 17;
    private const int ytlCloseTag = 18;
    private const int ytlPreCommentStart = 19;
    private const int ytlCommentStart = 20;
    private const int ytlProcInstrStart = 21;
    private const int ytlPreTagStart = 22;
    private const int ytlPreDeclStart = 23;
    private const int ytlCdataStart = 24;
    private const int ytlPreCdataStart = 25;
    private const int ytlDOCTYPEStringSingle = 26;
    private const int ytlDOCTYPEString = 27;
    private const int ytlDOCTYPESubset = 28;
    private const int ytlCloseTagName = 29;
    private const int ytlMinusComment = 30;
    private const int ytlMinusMinusComment = 31;

    /// <summary>
    /// Modes for FlushText. FlushContent sends the whole pending text as characters, FlushIgnorable
    /// sends it as ignorable whitespace, FlushBeforeMarkup splits off trailing whitespace as
    /// ignorable, and FlushLine sends text up to its trailing whitespace and keeps that whitespace
    /// pending.
    /// </summary>
    private const int FlushContent = 0;
    private const int FlushIgnorable = 1;
    private const int FlushBeforeMarkup = 2;
    private const int FlushLine = 3;

    /// <summary>
    /// Size, in chars, of each read ParseFile makes from the decoded file stream.
    /// </summary>
    private const int TEXT_DATA_OPTIMALIZED_LEN = 10000;

    /// <summary>
    /// Used only by HandleProcessingInstruction. Group 1 is the name, group 2 an optional opening
    /// quote, and group 3 the value; the lookbehinds let the value run to the matching quote, and
    /// `\2?` consumes the closing quote.
    /// </summary>
    private static RegexMatcher AttributePattern;
    /// <summary>
    /// Bit table indexed directly by char value. Bit 1 marks characters the scanner treats as
    /// whitespace, bit 2 name-start characters, and bit 4 characters allowed inside a name. Every
    /// instance reads this shared table until EnsureOwnCharClasses gives it a private copy.
    /// </summary>
    public static byte[] CharClasses;

    private XmlNamespaceScopes namespaceScope;
    private string extraNameChars;
    private string extraWhitespaceChars;
    /// <summary>
    /// FindNode caches its last path and result here; ParseChunk, ParseFile, Reset and
    /// HandleStartElement clear the path so that a stale result is not returned.
    /// </summary>
    private XPathNode2 cachedNode;
    private string cachedXPath;
    /// <summary>
    /// rawStart..rawEnd spans the raw markup of the construct being handled. Handlers move rawStart
    /// up to rawEnd once it is consumed, and CompactBuffer uses rawStart as the point before which
    /// the buffer may be discarded.
    /// </summary>
    private int rawStart;
    private int rawEnd;
    /// <summary>
    /// Number of chars CompactBuffer has removed from the front of the buffer. CurrentElementOffset
    /// adds it back to report an offset in the whole input.
    /// </summary>
    private int discardedCount;
    /// <summary>
    /// textStart..textEnd is the pending character data that FlushText will emit; the range is
    /// empty when textStart &gt;= textEnd.
    /// </summary>
    private int textStart;
    private int textEnd;
    /// <summary>
    /// tokenStart..tokenEnd is the current name, attribute value, comment body, declaration or
    /// instruction text, depending on the state.
    /// </summary>
    private int tokenStart;
    private int tokenEnd;
    /// <summary>
    /// entityStart..entityEnd is the entity name between '&amp;' and its terminator, excluding
    /// both.
    /// </summary>
    private int entityStart;
    private int entityEnd;
    /// <summary>
    /// Buffer index of the '&lt;' that opened the current tag. It becomes the element's start
    /// offset in the DOM and, for a close tag, where its inner XML ends.
    /// </summary>
    private int elementStart;

    static ContentWriter()
    {
      // Matches name=value pairs such as version="1.0", encoding='UTF-8' or standalone=yes.
      AttributePattern = new RegexMatcher("(\\w*)=(\"|\')?((?:(?<=\')[^\']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

      // 65536 entries cover every char value, so any char can index the table without a range
      // check.
      CharClasses = new byte[65536];
      // These five control and space codes get only the whitespace bit.
      CharClasses[32] |= 1;
      CharClasses[9] |= 1;
      CharClasses[10] |= 1;
      CharClasses[13] |= 1;
      CharClasses[12] |= 1;
      // 6 sets both the name-start bit (2) and the name bit (4).
      CharClasses[58] |= 6;
      CharClasses[95] |= 6;

      // Each following range of char codes gets both name bits, so any of them may start or
      // continue a name.
      int i = 65;
      while (!(i > 90))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 97;
      while (!(i > 122))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 192;
      while (!(i > 214))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 216;
      while (!(i > 246))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 248;
      while (!(i > 767))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 880;
      while (!(i > 893))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 895;
      while (!(i > 8191))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 8204;
      while (!(i > 8205))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 8304;
      while (!(i > 8591))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 11264;
      while (!(i > 12271))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 12289;
      while (!(i > 55295))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 63744;
      while (!(i > 64975))
      {
        CharClasses[i] |= 6;
        i++;
      }
      i = 65008;
      while (!(i > 65533))
      {
        CharClasses[i] |= 6;
        i++;
      }
      // These get only bit 4: they may continue a name but not start one. Digits 48–57 are among
      // them, which SetAllowLeadingDigit later promotes.
      CharClasses[45] |= 4;
      CharClasses[46] |= 4;
      CharClasses[183] |= 4;
      i = 48;
      while (!(i > 57))
      {
        CharClasses[i] |= 4;
        i++;
      }
      i = 768;
      while (!(i > 879))
      {
        CharClasses[i] |= 4;
        i++;
      }
      i = 8255;
      while (!(i > 8256))
      {
        CharClasses[i] |= 4;
        i++;
      }
    }

    /// <summary>
    /// Reads the shared static table, so per-instance extras from SetExtraNameChars or
    /// SetAllowLeadingDigit do not affect these two checks.
    /// </summary>
    internal static bool IsNameStartChar(char c)
    {
      return (CharClasses[c] & 2) != 0;
    }

    internal static bool IsNameChar(char c)
    {
      return (CharClasses[c] & 4) != 0;
    }

    /// <summary>
    /// Starts as a reference to the shared table; EnsureOwnCharClasses swaps in a copy before any
    /// change, so other instances keep the defaults.
    /// </summary>
    private byte[] charClasses = CharClasses;
    private int state = 0;
    private XmlNameCache nameTable = null;
    private string elementName = null;
    private string attributeName = null;
    /// <summary>
    /// Holds the input text; every offset field indexes into it, so removing text here requires the
    /// rebasing that CompactBuffer performs.
    /// </summary>
    protected internal System.Text.StringBuilder buffer = null;
    /// <summary>
    /// validate turns on balance and namespace checks and strict character rules (see IsLenient);
    /// buildDom makes the Handle* methods build an XPathNode2 tree. SetBuildDom(true) turns both
    /// on.
    /// </summary>
    private bool validate = false;
    private bool buildDom = false;
    /// <summary>
    /// When false, CompactBuffer discards consumed input before each new chunk, and GetElementXml
    /// and GetInnerXml return "".
    /// </summary>
    private bool cacheContent = true;
    private bool validateLessThan = true;
    private bool allowReservedCharacters = false;
    /// <summary>
    /// Set at the first '&lt;' of a chunk; under validate, Finish fails when it is still false,
    /// then clears it.
    /// </summary>
    private bool markupFound = false;
    private bool htmlComments = false;
    /// <summary>
    /// Names of the open elements in document order, kept only under validate; HandleEndElement
    /// compares each end tag against the last entry.
    /// </summary>
    protected internal ObjectList2 openElements = null;
    protected internal ObjectList2 namespaceDeclarations = null;
    private bool collectNamespaces = true;
    private string currentXPath = "";
    private bool resolveXPathOnSet = true;
    protected internal ObjectList2 attributes = null;
    protected internal XPathNode2 rootNode = null;
    protected internal XPathNode2 currentNode = null;
    /// <summary>
    /// Bit 1 ignores unknown attribute prefixes and bit 2 unknown element prefixes; the default of
    /// 3 ignores both.
    /// </summary>
    private int prefixFlags = 3;
    private bool splitTextAtLineBreaks = true;
    private bool inScript = false;
    private bool preserveWhitespace = false;
    private bool errorOnEmptyAttr = false;
    /// <summary>
    /// Index in buffer of the next char Scan will read; it always ends a call equal to the buffer
    /// length Scan was given.
    /// </summary>
    private int position = 0;
    /// <summary>
    /// Accumulates an attribute value across entity references; useValueBuilder tells
    /// GetAttributeValue and the value states to read from it rather than from the token range
    /// alone.
    /// </summary>
    private TextBuilder2 valueBuilder = new TextBuilder2();
    private bool useValueBuilder = false;
    private IXmlReaderHandler handler = null;
    private bool checkPendingErrors = true;
    private bool allowLeadingDigit = false;
    private bool treatEntityAsText = false;
    protected internal bool keepQualifiedNames = true;
    private bool disableEvalEntityEvent = false;
    private bool streamAttributes = false;
    private int stringProcessingOptions = 0;
    private string detectedEncoding = "";
    /// <summary>
    /// Under validate, holds the resolved name of each open element: pushed by ResolveElementName
    /// on a start tag and popped on the matching end tag. SetCharset also patches entries still on
    /// it.
    /// </summary>
    private System.Collections.Generic.Stack<NameTest> nameStack = new System.Collections.Generic.Stack<NameTest>();

    /// <summary>
    /// A handler that does not implement IXmlReaderHandler is ignored, and every Fire* call then
    /// does nothing.
    /// </summary>
    public ContentWriter(object handler, object owner) : base(owner)
    {
      if (handler is IXmlReaderHandler)
      {
        this.handler = (IXmlReaderHandler)handler;
      }

      this.Initialize();
    }

    /// <summary>
    /// Drops references to the parse state; the buffer and lists cannot be used afterwards.
    /// </summary>
    public override void DisposeCore(bool disposing)
    {
      this.openElements = null;
      this.namespaceScope = null;
      this.attributes = null;
      this.namespaceDeclarations = null;
      this.nameTable = null;
      this.rootNode = null;
      this.currentNode = null;
      this.buffer = null;
      base.DisposeCore(disposing);
    }

    /// <summary>
    /// For each known name, a flag entry (IsFlag) queries the setting and returns it as text
    /// ("True"/"False" for bools, digits for ints); any other entry sets it and returns "".
    /// HasXPath is answered only for a non-flag entry, XContents, RawText and CurrentElementOffset
    /// only for flag entries, and unknown names go to the base class.
    /// </summary>
    protected internal override string ApplyConfig(ConfigEntry config)
    {
      if (config.NameEquals("IgnoreBadAttributePrefixes"))
      {
        if (config.IsFlag())
        {
          return this.GetIgnoreBadAttributePrefixes() + "";
        }
        else
        {
          this.SetIgnoreBadAttributePrefixes(config.AsBool());
        }
      }
      else if (config.NameEquals("IgnoreBadElementPrefixes"))
      {
        if (config.IsFlag())
        {
          return this.GetIgnoreBadElementPrefixes() + "";
        }
        else
        {
          this.SetIgnoreBadElementPrefixes(config.AsBool());
        }
      }
      else if (config.NameEquals("CacheContent"))
      {
        if (config.IsFlag())
        {
          return this.GetCacheContent() + "";
        }
        else
        {
          this.SetCacheContent(config.AsBool());
        }
      }
      else if (config.NameEquals("DisableEvalEntityEvent"))
      {
        if (config.IsFlag())
        {
          return this.GetDisableEvalEntityEvent() + "";
        }
        else
        {
          this.SetDisableEvalEntityEvent(config.AsBool());
        }
      }
      else if (config.NameEquals("HTMLComments"))
      {
        if (config.IsFlag())
        {
          return this.htmlComments + "";
        }
        else
        {
          this.htmlComments = config.AsBool();
        }
      }
      else if (config.NameEquals("ResolveXPathOnSet"))
      {
        if (config.IsFlag())
        {
          return this.resolveXPathOnSet + "";
        }
        else
        {
          this.resolveXPathOnSet = config.AsBool();
        }
      }
      else if (config.NameEquals("CustomNamespace"))
      {
        // Set-only: the value, in "prefix:uri" form, goes to SetCharset, which declares that
        // namespace; a query returns "".
        if (config.IsFlag())
        {
          return "";
        }
        else
        {
          this.SetCharset(config.GetValue());
        }
      }
      else if (config.NameEquals("PreserveWhitespace"))
      {
        if (config.IsFlag())
        {
          return this.preserveWhitespace + "";
        }
        else
        {
          this.preserveWhitespace = config.AsBool();
        }
      }
      else if (config.NameEquals("ErrorOnEmptyAttr"))
      {
        if (config.IsFlag())
        {
          return this.errorOnEmptyAttr + "";
        }
        else
        {
          this.errorOnEmptyAttr = config.AsBool();
        }
      }
      else if (config.NameEquals("HasXPath") && !config.IsFlag())
      {
        return this.HasXPath(config.GetValue()) + "";
      }
      else if (config.NameEquals("CheckPendingException"))
      {
        if (config.IsFlag())
        {
          return this.checkPendingErrors + "";
        }
        else
        {
          this.checkPendingErrors = config.AsBool();
        }
      }
      else if (config.NameEquals("AllowLeadingDigit"))
      {
        if (config.IsFlag())
        {
          return this.GetAllowLeadingDigit() + "";
        }
        else
        {
          this.SetAllowLeadingDigit(config.AsBool());
        }
      }
      else if (config.NameEquals("XContents") && config.IsFlag())
      {
        return this.GetInnerXml();
      }
      else if (config.NameEquals("RawText") && config.IsFlag())
      {
        return this.GetRawText();
      }
      else if (config.NameEquals("StringProcessingOptions"))
      {
        if (config.IsFlag())
        {
          return this.GetStringProcessingOptions() + "";
        }
        else
        {
          this.SetStringProcessingOptions(config.AsInt());
        }
      }
      else if (config.NameEquals("CurrentElementOffset") && config.IsFlag())
      {
        // Without caching, elementStart is relative to the trimmed buffer, so the discarded count
        // is added: with 500 chars discarded and elementStart 20, 520 is returned.
        if (!this.cacheContent)
        {
          return (this.discardedCount + this.elementStart) + "";
        }
        return this.elementStart + "";
      }
      else if (config.NameEquals("ValidateLessThanSign"))
      {
        if (config.IsFlag())
        {
          return this.validateLessThan + "";
        }
        else
        {
          this.validateLessThan = config.AsBool();
        }
      }
      else if (config.NameEquals("AllowReservedCharacters"))
      {
        if (config.IsFlag())
        {
          return this.allowReservedCharacters ? "True" : "False";
        }
        else
        {
          this.allowReservedCharacters = config.AsBool();
        }
      }
      else if (config.NameEquals("TreatEntityAsText"))
      {
        if (config.IsFlag())
        {
          return this.GetTreatEntityAsText() + "";
        }
        else
        {
          this.SetTreatEntityAsText(config.AsBool());
        }
      }
      else
      {
        return base.ApplyConfig(config);
      }
      return "";
    }

    protected internal bool IsPreserveWhitespace()
    {
      return this.preserveWhitespace;
    }

    protected internal void SetPreserveWhitespace(bool b)
    {
      this.preserveWhitespace = b;
    }

    protected internal bool GetTreatEntityAsText()
    {
      return this.treatEntityAsText;
    }

    protected internal void SetTreatEntityAsText(bool b)
    {
      this.treatEntityAsText = b;
    }

    protected internal bool GetKeepQualifiedNames()
    {
      return this.keepQualifiedNames;
    }

    protected internal void SetKeepQualifiedNames(bool b)
    {
      this.keepQualifiedNames = b;
    }

    protected internal bool GetDisableEvalEntityEvent()
    {
      return this.disableEvalEntityEvent;
    }

    protected internal void SetDisableEvalEntityEvent(bool b)
    {
      this.disableEvalEntityEvent = b;
    }

    protected internal bool GetStreamAttributes()
    {
      return this.streamAttributes;
    }

    protected internal void SetStreamAttributes(bool b)
    {
      this.streamAttributes = b;
    }

    protected internal int GetStringProcessingOptions()
    {
      return this.stringProcessingOptions;
    }

    protected internal void SetStringProcessingOptions(int i)
    {
      this.stringProcessingOptions = i;
    }

    /// <summary>
    /// Splits at the first colon, so "a:urn:x:y" gives prefix "a" and URI "urn:x:y"; a value
    /// without a colon does nothing. While elements are open, the URI is only written into
    /// nameStack entries whose X equals the prefix and whose qct is still empty. Otherwise the
    /// declaration enters namespaceScope. It is also recorded in namespaceDeclarations when
    /// collectNamespaces is on.
    /// </summary>
    public new void SetCharset(string nsUri)
    {
      int index;
      index = nsUri.IndexOf(":", global::System.StringComparison.Ordinal);
      if (index > -1)
      {
        string nsUriPre = StringUtil.Slice(nsUri, 0, index);
        string nsUriName = ByteSlicer.SubstringFrom(nsUri, index + 1);
        NamespaceDeclaration2 declaration;
        declaration = new NamespaceDeclaration2(nsUriName, nsUriPre);
        if (this.collectNamespaces)
        {
          this.namespaceDeclarations.Add(declaration);
        }
        int stackSize;
        stackSize = this.nameStack.Count;
        if (stackSize > 0)
        {
          global::System.Collections.IEnumerator e = (global::System.Collections.IEnumerator)this.nameStack.GetEnumerator();
          while (e.MoveNext())
          {
            NameTest name = (NameTest)e.Current;
            if (name.X.Equals(nsUriPre) && name.qct.Equals(""))
            {
              name.qct = nsUriName;
            }
          }
        }
        else
        {
          this.namespaceScope.Declare(declaration);
        }
      }
    }

    public bool GetResolveXPathOnSet()
    {
      return this.resolveXPathOnSet;
    }

    public void SetResolveXPathOnSet(bool b)
    {
      this.resolveXPathOnSet = b;
    }

    /// <summary>
    /// -2 and -3 are masks with only bit 1 or only bit 2 clear, so each setter changes its own bit
    /// and leaves the other.
    /// </summary>
    public void SetIgnoreBadAttributePrefixes(bool b)
    {
      this.prefixFlags = b ? this.prefixFlags | 1 : this.prefixFlags & -2;
    }

    public bool GetIgnoreBadAttributePrefixes()
    {
      return (this.prefixFlags & 1) != 0;
    }

    public void SetIgnoreBadElementPrefixes(bool b)
    {
      this.prefixFlags = b ? this.prefixFlags | 2 : this.prefixFlags & -3;
    }

    public bool GetIgnoreBadElementPrefixes()
    {
      return (this.prefixFlags & 2) != 0;
    }

    /// <summary>
    /// These getters cut substrings from the buffer using the offsets the scanner recorded last;
    /// after CompactBuffer, ranges that started before the discarded part no longer refer to the
    /// same text.
    /// </summary>
    public string GetRawText()
    {
      return this.buffer.ToString(this.rawStart, this.rawEnd - this.rawStart);
    }

    public string GetTextSegment()
    {
      return this.buffer.ToString(this.textStart, this.textEnd - this.textStart);
    }

    public string GetToken()
    {
      return this.buffer.ToString(this.tokenStart, this.tokenEnd - this.tokenStart);
    }

    /// <summary>
    /// When entities occurred in the value, valueBuilder already holds everything up to the last
    /// entity, and the unread tail of the token is appended. With decoding on, a="x&amp;amp;y"
    /// leaves "x&amp;" in the builder, the tail "y" is added, and the result is "x&amp;y". A token
    /// range that ends at or before its start yields "".
    /// </summary>
    public string GetAttributeValue()
    {
      if (this.useValueBuilder)
      {
        if (this.tokenStart < this.tokenEnd)
        {
          this.valueBuilder.Append(this.buffer.ToString(this.tokenStart, this.tokenEnd - this.tokenStart));
        }
        return this.valueBuilder.GetText();
      }
      else
      {
        return this.tokenEnd <= this.tokenStart ? "" : this.buffer.ToString(this.tokenStart, this.tokenEnd - this.tokenStart);
      }
    }

    public string Slice(int from, int to)
    {
      return this.buffer.ToString(from, to - from);
    }

    /// <summary>
    /// The collections must exist before ResetState, which clears them rather than creating them.
    /// </summary>
    private void Initialize()
    {
      this.openElements = new ObjectList2();
      this.namespaceScope = new XmlNamespaceScopes();
      this.attributes = new ObjectList2();
      this.namespaceDeclarations = new ObjectList2();
      this.ResetState();
    }

    /// <summary>
    /// Puts every offset and the state back to zero and installs a fresh name cache and buffer. The
    /// cast calls ProviderBase's SetCharset, because this class hides that name with a
    /// namespace-declaring method.
    /// </summary>
    private void ResetState()
    {
      this.state = 0;
      this.inScript = false;
      this.elementName = "";
      this.attributeName = "";
      this.position = 0;
      this.elementStart = 0;
      this.rawStart = 0;
      this.rawEnd = 0;
      this.discardedCount = 0;
      this.textStart = 0;
      this.textEnd = 0;
      this.tokenStart = 0;
      this.tokenEnd = 0;
      this.entityStart = 0;
      this.entityEnd = 0;
      this.openElements.Clear();
      this.namespaceScope.Clear();
      this.rootNode = null;
      this.currentNode = null;
      this.attributes.Clear();
      this.namespaceDeclarations.Clear();
      this.nameTable = new XmlNameCache();
      this.buffer = new System.Text.StringBuilder();
      ((ProviderBase)this).SetCharset("utf-8");
    }

    /// <summary>
    /// Linear search over the current attribute list, matching the names exactly as AddAttribute
    /// stored them; the first match wins. When nothing matches, "" is returned, or error 107 is
    /// thrown when ErrorOnEmptyAttr is on.
    /// </summary>
    internal string FindAttribute(string attributeName)
    {
      for (int i = 0; i < this.attributes.Count; i++)
      {
        Attribute x = (Attribute)this.attributes[i];
        if (x.GetName().Equals(attributeName))
        {
          return x.GetValue();
        }
      }
      if (this.errorOnEmptyAttr)
      {
        throw new MailProtocolException(107, "Attribute does not exist.");
      }
      return "";
    }

    public string GetAttribute(string attributeName)
    {
      return this.FindAttribute(attributeName);
    }

    /// <summary>
    /// Finish(true) also requires a DOM node when BuildDOM is on.
    /// </summary>
    public void Flush()
    {
      this.Finish(true);
    }

    public void Parse(string rawText)
    {
      this.ParseChunk(rawText);
    }

    /// <summary>
    /// Looks at the first bytes for a byte-order mark or a 16-bit "&lt;?" pattern and sets
    /// detectedEncoding. After a UTF-8 or UTF-32 mark it returns at once, leaving the stream just
    /// past the mark. In every other case it reads on to the first '&gt;' byte, decodes those bytes
    /// and parses them here, because ParseFile's reader continues from where this method stopped.
    /// </summary>
    private void DetectEncoding(IStreamAdapter inputStream)
    {
      this.detectedEncoding = "";
      bool isUTF16;
      isUTF16 = false;
      ByteBuffer byteArrayBuffer;
      byteArrayBuffer = new ByteBuffer();
      int b0;
      int b1;
      int b2;
      b0 = inputStream.ReadNextByte() & 255;
      b1 = inputStream.ReadNextByte() & 255;
      b2 = inputStream.ReadNextByte() & 255;
      // Only three bytes are read before this test, so a UTF-8 mark is consumed exactly and
      // nothing after it.
      if ((b0 == 239) && (b1 == 187) && (b2 == 191))
      {
        this.detectedEncoding = "UTF-8";
      }
      else
      {
        int b3;
        b3 = inputStream.ReadNextByte() & 255;
        if (((b0 == 0) && (b1 == 0)) && ((b2 == 254) && (b3 == 255)))
        {
          this.detectedEncoding = "UTF-32BE";
        }
        else if ((((b0 == 255) && (b1 == 254)) && (b2 == 0)) && (b3 == 0))
        {
          this.detectedEncoding = "UTF-32LE";
        }
        else if ((b0 == 254) && (b1 == 255))
        {
          this.detectedEncoding = "UTF-16BE";
          isUTF16 = true;
        }
        else if ((b0 == 255) && (b1 == 254))
        {
          this.detectedEncoding = "UTF-16LE";
          isUTF16 = true;
        }
        // For a UTF-16 mark the two bytes after it are already content and are kept; the mark
        // itself is dropped.
        if (!(StringUtil.IsNullOrEmpty(this.detectedEncoding)))
        {
          if (!(isUTF16))
          {
            return;
          }
          byteArrayBuffer.AppendBytes(new byte[]{(byte)b2, (byte)b3});
        }
        else
        {
          // With no mark, the byte layout of "<?" tells 16-bit big- and little-endian apart:
          // 60,0,63,0 selects UTF-16LE. Anything else is taken as UTF-8, and all four bytes are
          // kept as content.
          if (((b0 == 0) && (b1 == 60)) && ((b2 == 0) && (b3 == 63)))
          {
            this.detectedEncoding = "UTF-16BE";
          }
          else if ((((b0 == 60) && (b1 == 0)) && (b2 == 63)) && (b3 == 0))
          {
            this.detectedEncoding = "UTF-16LE";
          }
          else
          {
            this.detectedEncoding = "UTF-8";
          }
          byteArrayBuffer.AppendBytes(new byte[]{(byte)b0, (byte)b1, (byte)b2, (byte)b3});
        }
        // Collects bytes up to and including the first 62 byte or the end of input.
        byte b = 0;
        do
        {
          b = (byte)(inputStream.ReadNextByte() & 255);
          byteArrayBuffer.AppendByte(b);
        }
        while (b != 62 && inputStream.BytesLeft() > 0);
        string s;
        s = StringUtil.GetStringOrUtf8(byteArrayBuffer.ToArray(), this.detectedEncoding);
        // If the decoded text does not yet end with '>', for example because a 16-bit character
        // was cut in half, more bytes are added one at a time and decoded again.
        while (!(s.EndsWith(">", global::System.StringComparison.Ordinal)) && (inputStream.BytesLeft() > 0))
        {
          byteArrayBuffer.AppendByte((byte)(inputStream.ReadNextByte() & 255));
          s = StringUtil.GetStringOrUtf8(byteArrayBuffer.ToArray(), this.detectedEncoding);
        }
        this.ParseChunk(s);
      }
    }

    /// <summary>
    /// DetectEncoding runs first and sets the charset, then a reader over the same stream decodes
    /// the rest in 10000-char chunks. Each chunk is appended (after compaction when caching is off)
    /// and scanned. The root is selected when a tree was built. Finish is not called here. An
    /// IOException becomes error 303. The reader is closed if it was created, otherwise the stream
    /// itself.
    /// </summary>
    public void ParseFile(string documentURL)
    {
      IStreamAdapter fileStream;
      System.IO.TextReader r;
      fileStream = null;
      r = null;
      this.cachedXPath = "";
      try
      {
        fileStream = new FileReader(documentURL);
        this.DetectEncoding(fileStream);
        ((ProviderBase)this).SetCharset(this.detectedEncoding);
        r = PlatformUtil.CreateStreamReader((IStreamAdapter)(global::System.IO.Stream)new BufferedStreamAdapter((global::System.IO.Stream)fileStream), this.GetCharset());
        char[] chunk;
        chunk = new char[TEXT_DATA_OPTIMALIZED_LEN];
        int charsGot;
        charsGot = 0;
        while ((charsGot = r.Read(chunk, 0, chunk.Length)) > 0)
        {
          if (this.cacheContent)
          {
            this.buffer.Append(chunk, 0, charsGot);
          }
          else
          {
            this.CompactBuffer();
            this.buffer.Append(chunk, 0, charsGot);
          }
          this.ParseTo(this.position + charsGot);
          if (this.checkPendingErrors)
          {
            this.ThrowPendingErrors();
          }
        }
        if (this.rootNode != null)
        {
          this.SetXPath("/");
        }
      }
      catch (System.IO.IOException x)
      {
        throw new MailProtocolException(x, 303, "Could not parse XML file: " + MailProtocolException.DescribeError(x));
      }
      finally
      {
        if (r != null)
        {
          try
          {
            r.Close();
          }
          catch (global::System.IO.IOException)
          {
          }
        }
        if (r == null && fileStream != null)
        {
          try
          {
            fileStream.CloseAdapter();
          }
          catch (global::System.Exception)
          {
          }
        }
      }
    }

    public void Clear()
    {
      this.Reset();
    }

    public bool XPathExists(string xpath)
    {
      return this.HasXPath(xpath);
    }

    /// <summary>
    /// Like SelectXPath, but returns false instead of throwing when no tree has been built.
    /// </summary>
    public bool SetXPathIfAvailable(string xpath)
    {
      if (((xpath == null) || (xpath.Equals(""))) || (xpath.Equals(".")))
      {
        return false;
      }
      else if (this.rootNode == null)
      {
        return false;
      }
      return this.SelectXPath(xpath);
    }

    public void SetCacheContent(bool b)
    {
      this.cacheContent = b;
    }

    public bool GetCacheContent()
    {
      return this.cacheContent;
    }

    public ObjectList2 GetAttributes()
    {
      return this.attributes;
    }

    internal void AddAttribute(string name, string uri, string prefix, string value)
    {
      this.attributes.Add(new Attribute(name, uri, prefix, value));
    }

    public ObjectList2 GetChildren()
    {
      if (this.currentNode == null)
      {
        return new ObjectList2();
      }
      else
      {
        return this.currentNode.GetChildren();
      }
    }

    public string GetExtraNameChars()
    {
      if (this.extraNameChars == null)
      {
        return "";
      }
      else
      {
        return this.extraNameChars;
      }
    }

    /// <summary>
    /// Adds both name bits (6) to each char given. Changes only add bits, so chars set earlier stay
    /// name chars; the stored string is just the last value passed. null or "" changes nothing.
    /// </summary>
    public void SetExtraNameChars(string nameChars)
    {
      if (nameChars == null || nameChars.Length == 0)
      {
        return;
      }
      this.EnsureOwnCharClasses();
      for (int i = 0; i < nameChars.Length; i++)
      {
        this.charClasses[nameChars[i]] |= 6;
      }
      this.extraNameChars = nameChars;
    }

    public string GetExtraWhitespaceChars()
    {
      if (this.extraWhitespaceChars == null)
      {
        return "";
      }
      else
      {
        return this.extraWhitespaceChars;
      }
    }

    /// <summary>
    /// Adds the whitespace bit to each char given, with the same additive behaviour as
    /// SetExtraNameChars.
    /// </summary>
    public void SetExtraWhitespaceChars(string whitespaceChars)
    {
      if (whitespaceChars == null || whitespaceChars.Length == 0)
      {
        return;
      }
      this.EnsureOwnCharClasses();
      for (int i = 0; i < whitespaceChars.Length; i++)
      {
        this.charClasses[whitespaceChars[i]] |= 1;
      }
      this.extraWhitespaceChars = whitespaceChars;
    }

    public bool GetAllowLeadingDigit()
    {
      return this.allowLeadingDigit;
    }

    /// <summary>
    /// True promotes the digits 48–57 to name-start chars in this instance's table. Passing false
    /// only records the flag; the table is left as it is.
    /// </summary>
    public void SetAllowLeadingDigit(bool b)
    {
      if (b)
      {
        this.EnsureOwnCharClasses();
        for (int p = 48; p < 58; p++)
        {
          this.charClasses[p] |= 2;
        }
      }
      this.allowLeadingDigit = b;
    }

    public bool GetSplitTextAtLineBreaks()
    {
      return this.splitTextAtLineBreaks;
    }

    public void SetSplitTextAtLineBreaks(bool b)
    {
      this.splitTextAtLineBreaks = b;
    }

    /// <summary>
    /// Building the tree needs validation and the full buffer, because nodes store buffer offsets;
    /// turning it off also turns caching off but leaves validate as it was.
    /// </summary>
    public void SetBuildDom(bool b)
    {
      this.buildDom = b;
      if (b)
      {
        this.validate = true;
        this.cacheContent = true;
      }
      else
      {
        this.cacheContent = false;
      }
    }

    public int GetPosition()
    {
      return this.position;
    }

    /// <summary>
    /// Appends the new text and scans only the newly added chars, from position (the end of the
    /// previous data) to the new end. The XPath cache is dropped because the tree may grow.
    /// </summary>
    public void ParseChunk(string tagContent)
    {
      this.cachedXPath = "";
      if (this.cacheContent)
      {
        this.buffer.Append(tagContent);
      }
      else
      {
        this.CompactBuffer();
        this.buffer.Append(tagContent);
      }
      int len;
      len = tagContent.Length;
      this.ParseTo(this.position + len);
    }

    /// <summary>
    /// A null array or negative start is ignored, and a length running past the array is clipped:
    /// with 10 chars, from 8 and length 5, only 2 chars are appended.
    /// </summary>
    public void ParseChunk(char[] chars, int bufferFrom, int bufferLength)
    {
      if (chars == null || bufferFrom < 0)
      {
        return;
      }
      this.cachedXPath = "";
      if (bufferFrom + bufferLength > chars.Length)
      {
        bufferLength = chars.Length - bufferFrom;
      }
      if (this.cacheContent)
      {
        this.buffer.Append(chars, bufferFrom, bufferLength);
      }
      else
      {
        this.CompactBuffer();
        this.buffer.Append(chars, bufferFrom, bufferLength);
      }
      this.cachedXPath = "";
      this.ParseTo(this.position + bufferLength);
    }

    /// <summary>
    /// Before everything is discarded, text after the last markup is sent as characters so the
    /// handler does not lose it. Then the state, XPath selection and pending error are cleared.
    /// </summary>
    public void Reset()
    {
      // An empty pending range while scanning plain text means the text since the last tag was
      // never closed off; textEnd is moved to position so it is included.
      if (this.textStart >= this.textEnd && (this.state == ytlFinal || this.state == ytlContent || this.state == ytlContentEntity))
      {
        this.textEnd = this.position;
      }
      this.FlushText(FlushContent);
      this.ResetState();
      this.currentXPath = "";
      this.cachedXPath = "";
      this.cachedNode = null;
      this.SetError(null);
      this.markupFound = false;
    }

    /// <summary>
    /// Emits trailing text, then checks in order: open elements under validate (206), a missing
    /// tree under BuildDOM when required (210), an end state inside a tag, entity, comment or
    /// similar (205), and under validate whether any markup was seen (205). Input ending in
    /// "&amp;amp" stays in ytlContentEntity and fails the state check.
    /// </summary>
    internal void Finish(bool requireDom)
    {
      this.rawEnd = this.position;
      if (this.textStart >= this.textEnd && (this.state == ytlFinal || this.state == ytlContent || this.state == ytlContentEntity))
      {
        this.textEnd = this.position;
      }
      this.FlushText(FlushBeforeMarkup);
      if (this.validate)
      {
        if (this.openElements.Count > 0)
        {
          throw new MailProtocolException(206, "Document contains unbalanced elements.");
        }
      }
      if (this.buildDom)
      {
        if (requireDom && this.currentNode == null)
        {
          throw new MailProtocolException(210, "DOM tree unavailable: no XML markup was found in input text.");
        }
      }
      if (this.state != ytlContent && this.state != ytlFinal)
      {
        throw new MailProtocolException(205, "Invalid end state for parser.");
      }
      if (this.validate && !(this.markupFound))
      {
        throw new MailProtocolException(205, "no XML markup was found in input text.");
      }
      this.markupFound = false;
    }

    /// <summary>
    /// Line..Index spans the whole element; HandleEndElement sets Index to the position just past
    /// the end tag.
    /// </summary>
    public string GetElementXml()
    {
      if (this.currentNode == null || !(this.cacheContent))
      {
        return "";
      }
      else
      {
        return this.GetRange(this.currentNode.Line, this.currentNode.Index);
      }
    }

    /// <summary>
    /// Column..Weight spans the content; HandleEndElement sets Weight to the '&lt;' of the closing
    /// tag, or to Column for an empty element, which yields "".
    /// </summary>
    public string GetInnerXml()
    {
      if (this.currentNode == null || !(this.cacheContent))
      {
        return "";
      }
      else
      {
        return this.GetRange(this.currentNode.Column, this.currentNode.Weight);
      }
    }

    public string GetRange(int from, int to)
    {
      return this.buffer.ToString(from, to - from);
    }

    public string GetNodeName()
    {
      if (this.currentNode == null)
      {
        return "";
      }
      else
      {
        return this.currentNode.NodeName();
      }
    }

    public string GetParentName()
    {
      if (this.currentNode == null || this.currentNode.GetParent() == null)
      {
        return "";
      }
      else
      {
        return this.currentNode.GetParent().NodeName();
      }
    }

    public int GetChildCount()
    {
      if (this.currentNode == null)
      {
        return 0;
      }
      else
      {
        return this.currentNode.ChildCount();
      }
    }

    public string GetNodeText()
    {
      if (this.currentNode == null)
      {
        return "";
      }
      else
      {
        return this.currentNode.Text.ToString();
      }
    }

    public string GetXPath()
    {
      return this.currentXPath;
    }

    /// <summary>
    /// Uses FindNode, which updates the path cache but never changes the current node.
    /// </summary>
    public bool HasXPath(string xpath)
    {
      if (((xpath == null) || (xpath.Equals(""))) || (xpath.Equals(".")))
      {
        return false;
      }
      else if (this.rootNode == null)
      {
        return false;
      }
      return this.FindNode(xpath) != null;
    }

    /// <summary>
    /// A cached result is reused only for absolute paths, since a relative path depends on the
    /// current node. A leading '/' is stripped and the search starts from the root; a relative path
    /// starts from the current node, or from the root if none is selected. When T() is false, the
    /// start node is returned as it is. A null result is cached too.
    /// </summary>
    public XPathNode2 FindNode(string tag)
    {
      if (tag.Equals(this.cachedXPath) && this.cachedXPath.StartsWith("/", global::System.StringComparison.Ordinal))
      {
        return this.cachedNode;
      }
      else
      {
        this.cachedXPath = tag;
        bool absolutePath;
        absolutePath = false;
        if (tag.StartsWith("/", global::System.StringComparison.Ordinal))
        {
          absolutePath = true;
          tag = ByteSlicer.SubstringFrom(tag, 1);
        }
        XPathNode2 currentTreeElement;
        currentTreeElement = null;
        if (absolutePath || this.currentNode == null)
        {
          currentTreeElement = this.rootNode;
        }
        else
        {
          currentTreeElement = this.currentNode;
        }
        LocationStep xpathTokenizer;
        xpathTokenizer = new LocationStep(tag, "/");
        if (xpathTokenizer.T() && (currentTreeElement != null))
        {
          currentTreeElement = currentTreeElement.SelectNode(xpathTokenizer, absolutePath);
        }
        this.cachedNode = currentTreeElement;
        return currentTreeElement;
      }
    }

    /// <summary>
    /// null, "" or "." is a no-op; an unknown path throws 207, and a missing tree throws 210 from
    /// SelectXPath.
    /// </summary>
    public void SetXPath(string xpath)
    {
      if (((xpath == null) || (xpath.Equals(""))) || (xpath.Equals(".")))
      {
        return;
      }
      if (!this.SelectXPath(xpath))
      {
        throw new MailProtocolException(207, "Invalid XPath.");
      }
    }

    /// <summary>
    /// On success, the attribute and namespace lists switch to those of the selected node, so
    /// GetAttribute and GetAttributes then read that node. With ResolveXPathOnSet, the stored path
    /// is the node's FullPath rather than the string given.
    /// </summary>
    public bool SelectXPath(string xpath)
    {
      if (((xpath == null) || (xpath.Equals(""))) || (xpath.Equals(".")))
      {
        return false;
      }
      if (this.rootNode == null)
      {
        throw new MailProtocolException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
      }
      XPathNode2 node;
      node = this.FindNode(xpath);
      if (node != null)
      {
        this.currentNode = node;
        this.attributes = this.currentNode.Attributes;
        this.namespaceDeclarations = this.currentNode.Namespaces;
        if (this.resolveXPathOnSet)
        {
          xpath = node.FullPath();
        }
        this.currentXPath = xpath;
      }
      return node != null;
    }

    /// <summary>
    /// Strict rules apply only when validating with reserved characters disallowed; the strict-only
    /// exceptions in Scan and ResolveEntity check this.
    /// </summary>
    private bool IsLenient()
    {
      return !this.validate || this.allowReservedCharacters;
    }

    /// <summary>
    /// The caller has already set textEnd past the entity, so moving textStart to it marks the
    /// entity text as consumed instead of leaving it for the next flush.
    /// </summary>
    private void FlushEntityText(string newData)
    {
      if (!(newData.Length > 0))
      {
        return;
      }
      this.FireCharacters(newData);
      if (this.buildDom && this.currentNode != null)
      {
        this.currentNode.Text += newData;
      }
      this.rawStart = this.rawEnd;
      this.textStart = this.textEnd;
    }

    /// <summary>
    /// With no pending text, textStart is moved up to position, except in ytlFinal without
    /// PreserveWhitespace, where it stays at the end of the tag. Otherwise the segment is emitted
    /// according to the mode and marked consumed.
    /// </summary>
    private void FlushText(int mode)
    {
      if (!(this.textStart < this.textEnd))
      {
        if (this.preserveWhitespace || !(this.state == ytlFinal))
        {
          this.textStart = this.position;
        }
      }
      else
      {
        string s;
        int i;
        switch (mode)
        {
          case FlushContent:
            s = this.GetTextSegment();
            this.FireCharacters(s);
            if (this.buildDom && this.currentNode != null)
            {
              this.currentNode.Text += s;
            }
            break;
          case FlushIgnorable:
            this.FireIgnorableWhitespace(this.GetTextSegment());
            break;
          // Text "abc  \n" before a tag fires "abc" as characters and "  \n" as ignorable
          // whitespace; with PreserveWhitespace all of it is characters.
          case FlushBeforeMarkup:
            i = this.textEnd;
            if (!this.preserveWhitespace)
            {
              while (i > this.textStart && ((this.charClasses[this.buffer[i - 1]] & 1) != 0))
              {
                i--;
              }
            }
            if (i > this.textStart)
            {
              s = this.buffer.ToString(this.textStart, i - this.textStart);
              this.FireCharacters(s);
              if (this.buildDom && this.currentNode != null)
              {
                this.currentNode.Text += s;
              }
            }
            if (i < this.textEnd)
            {
              this.FireIgnorableWhitespace(this.buffer.ToString(i, this.textEnd - i));
            }
            break;
          // "ab \n" fires "ab" and leaves textStart at the space, so trailing whitespace joins the
          // next segment. The early return skips the final step that would mark the whole range
          // consumed.
          case FlushLine:
            i = this.textEnd;
            while (i > this.textStart && ((this.charClasses[this.buffer[i - 1]] & 1) != 0))
            {
              i--;
            }
            if (i > this.textStart)
            {
              s = this.buffer.ToString(this.textStart, i - this.textStart);
              this.FireCharacters(s);
              this.rawStart = this.rawEnd;
              if (this.buildDom && this.currentNode != null)
              {
                this.currentNode.Text += s;
              }
            }
            this.textStart = i;
            return;
        }
        this.rawStart = this.rawEnd;
        this.textStart = this.textEnd;
      }
    }

    /// <summary>
    /// Decodes the five predefined names and numeric references (&amp;#65; decimal, &amp;#x41; hex)
    /// into xmlText. Unknown names append nothing, and a number that fails to parse is swallowed,
    /// so the caller sees an empty result and falls back to the raw text.
    /// </summary>
    private void DecodeEntity(System.Text.StringBuilder buffer, int parsedCharsFrom, int parsedCharsTo, TextBuilder2 xmlText)
    {
      int parsedLen;
      parsedLen = parsedCharsTo - parsedCharsFrom;
      if (parsedLen == 2 && buffer[parsedCharsFrom] == 'l' && buffer[parsedCharsFrom + 1] == 't')
      {
        xmlText.Append('<');
      }
      else if (parsedLen == 2 && buffer[parsedCharsFrom] == 'g' && buffer[parsedCharsFrom + 1] == 't')
      {
        xmlText.Append('>');
      }
      else if (parsedLen == 3 && buffer[parsedCharsFrom] == 'a' && buffer[parsedCharsFrom + 1] == 'm' && buffer[parsedCharsFrom + 2] == 'p')
      {
        xmlText.Append('&');
      }
      else if (parsedLen == 4 && buffer[parsedCharsFrom] == 'a' && buffer[parsedCharsFrom + 1] == 'p' && buffer[parsedCharsFrom + 2] == 'o' && buffer[parsedCharsFrom + 3] == 's')
      {
        xmlText.Append('\'');
      }
      else if (parsedLen == 4 && buffer[parsedCharsFrom] == 'q' && buffer[parsedCharsFrom + 1] == 'u' && buffer[parsedCharsFrom + 2] == 'o' && buffer[parsedCharsFrom + 3] == 't')
      {
        xmlText.Append('\"');
      }
      else if (parsedLen > 0 && buffer[parsedCharsFrom] == '#')
      {
        try
        {
          if (buffer[parsedCharsFrom + 1] == 'x')
          {
            xmlText.Append((char)ByteSlicer.ParseHex(buffer.ToString(parsedCharsFrom + 2, parsedCharsTo - (parsedCharsFrom + 2))));
          }
          else
          {
            xmlText.Append((char)int.Parse(buffer.ToString(parsedCharsFrom + 1, parsedCharsTo - (parsedCharsFrom + 1))));
          }
        }
        catch (global::System.Exception)
        {
        }
      }
    }

    /// <summary>
    /// Decoding happens only when building a tree or when StringProcessingOptions is 1; otherwise,
    /// or when decoding yields nothing, the raw form is rebuilt: "&amp;amp;" stays "&amp;amp;", and
    /// "&amp;amp " becomes "&amp;amp", because ';' is added back only when it was the terminator.
    /// An empty name is an error only in strict mode. Unless disabled, the handler may then replace
    /// the text.
    /// </summary>
    private string ResolveEntity(char c)
    {
      TextBuilder2 xmlText;
      xmlText = new TextBuilder2(16);
      if (this.buildDom || (this.stringProcessingOptions == 1))
      {
        this.DecodeEntity(this.buffer, this.entityStart, this.entityEnd, xmlText);
      }
      if (xmlText.GetLength() == 0)
      {
        string entityName;
        entityName = this.Slice(this.entityStart, this.entityEnd);
        if (!this.IsLenient() && StringUtil.IsNullOrEmpty(entityName))
        {
          // entityStart - 1 is the '&' that opened the empty reference.
          throw new MailProtocolException(204, "Unescaped character " + this.buffer[this.entityStart - 1] + " in the XML");
        }
        xmlText.Append('&');
        xmlText.Append(entityName);
        if (c == ';')
        {
          xmlText.Append(c);
        }
      }
      if (!(this.disableEvalEntityEvent))
      {
        string rawEntity;
        rawEntity = this.Slice(this.entityStart, this.entityEnd);
        this.FireEvalEntity(rawEntity, xmlText);
      }
      return xmlText.GetText();
    }

    /// <summary>
    /// Names are interned through the name cache so that repeated tags reuse one string. Under
    /// validate each start tag opens a namespace scope and an openElements entry, which
    /// HandleEndElement removes.
    /// </summary>
    private void ReadElementName()
    {
      this.elementName = this.nameTable.Intern(this.buffer, this.tokenStart, this.tokenEnd);
      this.tokenStart = this.position;
      this.attributeName = "";
      if (this.validate)
      {
        this.namespaceScope.PushScope();
        this.openElements.Add(this.elementName);
      }
    }

    private void ReadAttributeName()
    {
      this.attributeName = this.nameTable.Intern(this.buffer, this.tokenStart, this.tokenEnd);
      this.tokenStart = this.position;
    }

    /// <summary>
    /// Under validate, xmlns and xmlns:p attributes become namespace declarations instead of
    /// attributes, and attributes already stored in this tag with the same prefix get the new URI.
    /// Other attributes are either streamed or stored with their namespace resolved; an unknown
    /// prefix that would throw falls back to the raw name. The token and value builder are reset
    /// for the next attribute.
    /// </summary>
    private void StoreAttribute()
    {
      if (this.validate && this.attributeName.StartsWith("xmlns", global::System.StringComparison.Ordinal))
      {
        string prefix = "";
        int colon = this.attributeName.IndexOf(":", global::System.StringComparison.Ordinal);
        if (colon > 0)
        {
          prefix = ByteSlicer.SubstringFrom(this.attributeName, colon + 1);
        }
        string uri = this.GetToken();
        NamespaceDeclaration2 declaration = new NamespaceDeclaration2(uri, prefix);
        if (this.collectNamespaces)
        {
          this.namespaceDeclarations.Add(declaration);
        }
        this.namespaceScope.Declare(declaration);
        for (int i = 0; i < this.attributes.Count; i++)
        {
          Attribute attribute = (Attribute)this.attributes[i];
          if (attribute != null && prefix.Equals(attribute.GetPrefix()))
          {
            attribute.SetUri(uri);
          }
        }
        this.FireStartPrefixMapping(prefix, uri);
      }
      else
      {
        if (this.streamAttributes)
        {
          this.FireAttribute(this.attributeName, this.GetAttributeValue());
        }
        else
        {
          NameTest name;
          try
          {
            name = this.CreateAttributeName(this.attributeName);
          }
          catch (MailProtocolException)
          {
            name = new NameTest(this.attributeName);
          }
          this.AddAttribute(name.v, name.qct, name.X, this.GetAttributeValue());
        }
      }
      this.attributeName = "";
      this.tokenStart = this.position;
      this.useValueBuilder = false;
    }

    /// <summary>
    /// The end part reuses elementName, because an empty element has no separate end-tag token.
    /// </summary>
    private void HandleEmptyElement()
    {
      this.HandleStartElement(true);
      this.HandleEndElement(true);
    }

    /// <summary>
    /// A SCRIPT start tag, in any case, makes later non-closing tags scan as text until a SCRIPT
    /// end tag. Under BuildDOM a node is created under the current node, receiving the attribute
    /// and namespace lists and the start and end offsets of the tag. A parentless node becomes the
    /// root.
    /// </summary>
    private void HandleStartElement(bool isEmpty)
    {
      if (this.elementName.Length == 6 && ByteSlicer.EqualsIgnoreCase("SCRIPT", this.elementName))
      {
        this.inScript = true;
      }
      if (this.buildDom || this.validate)
      {
        NameTest x;
        if (this.validate)
        {
          x = this.ResolveElementName(this.elementName, true);
        }
        else
        {
          x = new NameTest(this.keepQualifiedNames ? this.elementName : this.StripPrefix(this.elementName));
        }
        this.FireStartElement(x.qct, x.v, this.elementName, isEmpty);
        if (this.buildDom)
        {
          this.currentNode = new XPathNode2(this.currentNode, x, this.attributes, this.namespaceDeclarations, this.elementStart, this.position);
          if (this.currentNode.GetParent() == null)
          {
            this.rootNode = this.currentNode;
          }
          else
          {
            this.currentNode.GetParent().AppendChild(this.currentNode);
          }
          // A cached failed lookup is dropped, since the new node may now match that path.
          if (this.cachedNode == null && this.cachedXPath != null && this.cachedXPath.Length > 0)
          {
            this.cachedXPath = "";
          }
        }
      }
      else
      {
        this.FireStartElement("", this.keepQualifiedNames ? this.elementName : this.StripPrefix(this.elementName), this.elementName, isEmpty);
      }
      this.rawStart = this.rawEnd;
    }

    /// <summary>
    /// Pending text is flushed first so it lands on the element being closed. Under BuildDOM the
    /// node's end offsets are set, and under PreserveWhitespace whitespace-only content becomes its
    /// text. The current node moves back to the parent but stays on the root once the root closes.
    /// Under validate the name must equal the last open element (201), and the scope's prefix
    /// mappings end before the scope is popped.
    /// </summary>
    private void HandleEndElement(bool isEmpty)
    {
      this.FlushText(FlushContent);
      // For a close tag the name is the token scanned after "</".
      string name = isEmpty ? this.elementName : this.nameTable.Intern(this.buffer, this.tokenStart, this.tokenEnd);
      if (this.inScript && ByteSlicer.EqualsIgnoreCase(name, "SCRIPT"))
      {
        this.inScript = false;
      }
      if (this.buildDom || this.validate)
      {
        NameTest x;
        if (this.validate)
        {
          x = this.ResolveElementName(name, false);
        }
        else
        {
          x = new NameTest(this.keepQualifiedNames ? name : this.StripPrefix(name));
        }
        XPathNode2 parent;
        if (this.buildDom && this.currentNode != null)
        {
          this.currentNode.Index = this.position;
          if (isEmpty)
          {
            this.currentNode.Weight = this.currentNode.Column;
          }
          else
          {
            this.currentNode.Weight = this.elementStart;
          }
          if (this.preserveWhitespace && this.currentNode.GetText().Length == 0)
          {
            if (this.currentNode.Weight > this.currentNode.Column)
            {
              bool allws;
              allws = true;
              string str;
              for (int i = this.currentNode.Column; allws && i < this.currentNode.Weight; i++)
              {
                if ((this.charClasses[this.buffer[i]] & 1) == 0)
                {
                  allws = false;
                }
              }
              str = this.GetRange(this.currentNode.Column, this.currentNode.Weight);
              if (allws)
              {
                this.currentNode.SetText(str);
              }
            }
          }
        }
        parent = this.currentNode == null ? null : this.currentNode.GetParent();
        this.FireEndElement(x.qct, x.v, name, isEmpty);
        if (this.buildDom && parent != null)
        {
          this.currentNode = parent;
        }
        if (this.validate)
        {
          if (this.openElements.G() || !(name.Equals(ListUtil.Last(this.openElements))))
          {
            throw new MailProtocolException(201, "Unbalanced element tag: " + name);
          }
          this.openElements.RemoveAt(this.openElements.Count - 1);
          System.Collections.Generic.IList<NamespaceDeclaration2> declarations;
          declarations = this.namespaceScope.CurrentDeclarations();
          if (declarations != null)
          {
            NamespaceDeclaration2 declaration = null;
            for (int i = 0; i < declarations.Count; i++)
            {
              declaration = declarations[i];
              this.FireEndPrefixMapping(declaration.GetValue());
            }
          }
          this.namespaceScope.PopScope();
        }
      }
      else
      {
        this.FireEndElement("", this.keepQualifiedNames ? name : this.StripPrefix(name), name, isEmpty);
      }
      this.tokenStart = this.position;
      this.rawStart = this.rawEnd;
    }

    /// <summary>
    /// The token runs from after "&lt;!--" to before "--&gt;", set by the comment states in Scan.
    /// </summary>
    private void HandleComment()
    {
      this.FlushText(FlushContent);
      this.FireComment(this.GetToken());
      this.rawStart = this.rawEnd;
    }

    /// <summary>
    /// rawValue is the text between "&lt;?" and "?&gt;". For &lt;?xml version="1.0"
    /// encoding="UTF-8"?&gt; it is `xml version="1.0" encoding="UTF-8"`, and the pairs after the
    /// first space are version/1.0 and encoding/UTF-8. The encoding value is recorded in
    /// detectedEncoding. Stored pairs are readable through GetAttributes only while the handler's
    /// OnProcessingInstruction runs, because the list is cleared afterwards.
    /// </summary>
    private void HandleProcessingInstruction()
    {
      this.FlushText(FlushContent);
      string rawValue;
      if (this.tokenStart < this.tokenEnd)
      {
        rawValue = this.Slice(this.tokenStart, this.tokenEnd);
      }
      else
      {
        rawValue = "";
      }
      int spacePos;
      spacePos = rawValue.IndexOf(" ", global::System.StringComparison.Ordinal);
      if (spacePos > -1)
      {
        string attributePairs;
        attributePairs = ByteSlicer.SubstringFrom(rawValue, spacePos + 1);
        RegexReplacer m;
        m = AttributePattern.Matches(attributePairs);
        if (m.HasMatches())
        {
          do
          {
            string attribName;
            attribName = m.GetGroupValue(1);
            string attribValue;
            attribValue = m.GetGroupValue(3);
            if (ByteSlicer.EqualsIgnoreCase(attribName, "encoding"))
            {
              this.detectedEncoding = attribValue;
            }
            if (this.streamAttributes)
            {
              this.FireAttribute(attribName, attribValue);
            }
            else
            {
              this.attributes.Add(new Attribute(attribName, "", "", attribValue));
            }
          }
          while (m.MoveNext());
        }
      }
      this.FireProcessingInstruction(rawValue);
      if (!this.streamAttributes)
      {
        this.attributes.Clear();
      }
      this.rawStart = this.rawEnd;
      this.tokenStart = this.position;
    }

    /// <summary>
    /// The token is everything after "&lt;!" up to the closing '&gt;', including any quoted strings
    /// or bracketed subset.
    /// </summary>
    private void HandleDeclaration()
    {
      this.FlushText(FlushContent);
      this.FireDeclaration(this.GetToken());
      this.rawStart = this.rawEnd;
    }

    /// <summary>
    /// For &lt;![CDATA[x]]&gt; the token is "CDATA" (the text between the two '[') and the text is
    /// "x". Only CDATA text is added to the current DOM node; every section type goes to the
    /// handler.
    /// </summary>
    private void HandleSection()
    {
      string sectionType;
      sectionType = this.GetToken();
      string sectionText;
      sectionText = "";
      if (this.textEnd > this.textStart)
      {
        sectionText = this.GetTextSegment();
      }
      this.FireSection(sectionType.Trim(), sectionText);
      if (this.buildDom && sectionType.Equals("CDATA") && this.currentNode != null)
      {
        this.currentNode.Text += sectionText;
      }
      this.rawStart = this.rawEnd;
      this.textStart = this.position;
      this.tokenStart = this.position;
    }

    /// <summary>
    /// A start tag pushes its resolved name. An end tag reuses and pops the top entry when its n
    /// matches the name; otherwise the name is resolved anew without popping, and
    /// HandleEndElement's balance check then rejects it. An empty stack throws 201.
    /// </summary>
    private NameTest ResolveElementName(string qName, bool startTag)
    {
      NameTest retVal;
      retVal = null;
      if (startTag)
      {
        retVal = this.CreateElementName(qName);
        this.nameStack.Push(retVal);
      }
      else
      {
        try
        {
          retVal = this.nameStack.Peek();
        }
        catch (global::System.Exception)
        {
          throw new MailProtocolException(201, "Unbalanced element tag: " + qName);
        }
        if (retVal.n.Equals(qName))
        {
          this.nameStack.Pop();
        }
        else
        {
          retVal = this.CreateElementName(qName);
        }
      }

      return retVal;
    }

    /// <summary>
    /// The prefix is taken before the first colon only when the colon is not the first char, so
    /// ":a" is treated as unprefixed. Unprefixed names look up the "" prefix and follow the same
    /// failure rules.
    /// </summary>
    private NameTest CreateElementName(string qName)
    {
      string elemPre;
      string elemName;
      int p;
      p = qName.IndexOf(':');
      if (p > 0)
      {
        elemName = ByteSlicer.SubstringFrom(qName, p + 1);
        elemPre = StringUtil.Slice(qName, 0, p);
      }
      else
      {
        elemName = qName;
        elemPre = "";
      }
      string uri;
      uri = this.LookupElementNamespace(elemPre);
      return new NameTest(elemPre, elemName, uri, qName);
    }

    /// <summary>
    /// With IgnoreBadElementPrefixes the failure becomes a 202 error event and an empty URI;
    /// otherwise it throws.
    /// </summary>
    private string LookupElementNamespace(string name)
    {
      NamespaceDeclaration2 ns;
      string message;
      ns = this.namespaceScope.Find(name);
      if (ns == null)
      {
        message = "Unknown element prefix (can't find namespace).";
        if (!this.GetIgnoreBadElementPrefixes())
        {
          throw new MailProtocolException(202, message);
        }
        this.FireError(202, message);
        return "";
      }
      else
      {
        return ns.GetValue();
      }
    }

    /// <summary>
    /// An unprefixed attribute gets no namespace and skips the lookup, unlike elements.
    /// </summary>
    private string LookupAttributeNamespace(string prefix)
    {
      if (prefix == null || prefix.Length == 0)
      {
        return "";
      }
      else
      {
        NamespaceDeclaration2 ns;
        string message;
        ns = this.namespaceScope.Find(prefix);
        if (ns == null)
        {
          message = "Unknown attribute prefix (can't find namespace).";
          if (!this.GetIgnoreBadAttributePrefixes())
          {
            throw new MailProtocolException(203, message);
          }
          this.FireError(203, message);
          return "";
        }
        else
        {
          return ns.GetValue();
        }
      }
    }

    private string StripPrefix(string qName)
    {
      int p;
      p = qName.IndexOf(':');
      if (p > 0)
      {
        return ByteSlicer.SubstringFrom(qName, p + 1);
      }
      else
      {
        return qName;
      }
    }

    /// <summary>
    /// Runs before each append when caching is off. While in text whose start precedes rawStart,
    /// only the part before textStart is removed so the pending text survives; otherwise everything
    /// before rawStart goes. Every offset is then shifted down by rawStart and clamped at zero:
    /// with rawStart 120, tokenStart 130 and position 200, they become 10 and 80, and
    /// discardedCount grows by 120.
    /// </summary>
    private void CompactBuffer()
    {
      if (this.state == ytlContent && this.textStart < this.rawStart)
      {
        this.buffer.Remove(0, this.textStart);
        this.rawStart = this.textStart;
        this.discardedCount += this.textStart;
      }
      else if (this.rawStart > 0)
      {
        int toDelete;
        toDelete = this.rawStart < this.buffer.Length ? this.rawStart : this.buffer.Length;
        this.buffer.Remove(0, toDelete);
        this.discardedCount += toDelete;
      }
      if (this.rawStart > 0)
      {
        this.tokenStart = this.tokenStart < this.rawStart ? 0 : this.tokenStart - this.rawStart;
        this.tokenEnd = this.tokenEnd < this.rawStart ? 0 : this.tokenEnd - this.rawStart;
        this.textStart = this.textStart < this.rawStart ? 0 : this.textStart - this.rawStart;
        this.textEnd = this.textEnd < this.rawStart ? 0 : this.textEnd - this.rawStart;
        this.rawEnd = this.rawEnd < this.rawStart ? 0 : this.rawEnd - this.rawStart;
        this.position = this.position < this.rawStart ? 0 : this.position - this.rawStart;
        this.elementStart = this.elementStart < this.rawStart ? 0 : this.elementStart - this.rawStart;
        this.entityStart = this.entityStart < this.rawStart ? 0 : this.entityStart - this.rawStart;
        this.entityEnd = this.entityEnd < this.rawStart ? 0 : this.entityEnd - this.rawStart;
        // Only an open element's Column is shifted, and only for the whitespace-preserving tree,
        // where HandleEndElement reads the buffer from Column.
        if (this.preserveWhitespace && this.buildDom && this.currentNode != null && this.currentNode.Weight == 0 && !(this.currentNode.Column < this.rawStart))
        {
          this.currentNode.Column -= this.rawStart;
        }
        this.rawStart = 0;
      }
    }

    /// <summary>
    /// Splits at the first colon when it is not the first char and asks LookupAttributeNamespace
    /// for the URI of the prefix, which may throw 203.
    /// </summary>
    private NameTest CreateAttributeName(string qName)
    {
      string attrName;
      string attrUri;
      string attrPrefix;
      int p;
      attrName = qName;
      attrUri = "";
      attrPrefix = "";
      p = qName.IndexOf(':');
      if (p > 0)
      {
        attrPrefix = StringUtil.Slice(qName, 0, p);
        if (attrPrefix.Equals("xml"))
        {
          attrUri = "http://www.w3.org/XML/1998/namespace";
        }
        attrName = ByteSlicer.SubstringFrom(qName, p + 1);
      }
      attrUri = this.LookupAttributeNamespace(attrPrefix);
      return new NameTest(attrPrefix, attrName, attrUri, qName);
    }

    /// <summary>
    /// Errors that ProviderBase holds as pending are raised after each chunk instead of during the
    /// scan.
    /// </summary>
    private void ParseTo(int newLength)
    {
      this.Scan(newLength);
      if (this.checkPendingErrors)
      {
        this.ThrowPendingErrors();
      }
    }

    /// <summary>
    /// Each pass reads the char at position and advances, then dispatches on state; handlers may
    /// consume further chars in inner loops. Every loop returns when position reaches newLength,
    /// leaving state and offsets for the next chunk. "position--" followed by continue rescans the
    /// current char under the new state.
    /// </summary>
    private void Scan(int newLength)
    {
      while (true)
      {
        if (this.position == newLength)
        {
          return;
        }
        char ch;
        ch = this.buffer[this.position];
        this.position++;
        switch (this.state)
        {
          // After a tag: a whitespace run is skipped. If a '<' follows, or whitespace is not
          // preserved, the run is reported as ignorable and text starts at the next char;
          // otherwise it stays in the pending text. The char is then rescanned as content.
          case ytlFinal:
            while ((this.charClasses[ch] & 1) != 0)
            {
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            if (ch == '<' || !this.preserveWhitespace)
            {
              this.rawEnd = this.position - 1;
              this.textEnd = this.position - 1;
              this.tokenStart = this.position - 1;
              this.FlushText(FlushIgnorable);
            }
            this.state = ytlContent;
            this.position--;
            continue;
          // '&' (unless TreatEntityAsText) ends the text before it and starts an entity. '<'
          // flushes the text, splitting off trailing whitespace, and starts a fresh attribute list
          // so the list handed to the previous element is not reused. '\n' flushes per line when
          // splitting is on.
          case ytlContent:
            while (true)
            {
              if (ch == '&' && !this.treatEntityAsText)
              {
                this.textEnd = this.position - 1;
                this.entityStart = this.position;
                this.state = ytlContentEntity;
                break;
              }
              if (ch == '<')
              {
                this.rawEnd = this.position - 1;
                this.textEnd = this.position - 1;
                this.tokenStart = this.position;
                this.FlushText(FlushBeforeMarkup);
                this.state = ytlTagStart;
                this.markupFound = true;
                if (!this.streamAttributes)
                {
                  this.attributes = new ObjectList2();
                }
                break;
              }
              if (ch == '\n' && this.splitTextAtLineBreaks)
              {
                this.rawEnd = this.position;
                this.textEnd = this.position;
                this.FlushText(FlushLine);
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // The entity name runs while chars are name chars or '#'. At any other char, the text
          // before '&' is flushed and the replacement emitted. A terminator other than ';' is
          // rescanned as content and pulled back into the text by textStart--, so in "&amp x" the
          // space is still text.
          case ytlContentEntity:
            while (this.state == ytlContentEntity)
            {
              if ((this.charClasses[ch] & 4) == 0 && ch != '#')
              {
                this.rawEnd = this.position;
                this.entityEnd = this.position - 1;
                this.FlushText(FlushContent);
                string entityText = this.ResolveEntity(ch);
                this.textEnd = this.position;
                this.FlushEntityText(entityText);
                this.state = ytlContent;
                if (ch != ';')
                {
                  this.textStart--;
                  this.position--;
                  break;
                }
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          // Entity in an unquoted value: the value text before '&' and then the replacement are
          // added to valueBuilder; a terminator other than ';' is rescanned as value text.
          case yagAttrValueEntity:
            while (this.state == yagAttrValueEntity)
            {
              if ((this.charClasses[ch] & 4) == 0 && ch != '#')
              {
                this.rawEnd = this.position;
                this.entityEnd = this.position - 1;
                string entityText = this.ResolveEntity(ch);
                if (this.tokenEnd > this.tokenStart)
                {
                  this.valueBuilder.Append(this.Slice(this.tokenStart, this.tokenEnd));
                }
                this.valueBuilder.Append(entityText);
                this.state = yagAttrValue;
                if (ch != ';')
                {
                  this.position--;
                  break;
                }
                this.tokenStart = this.position;
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          // Like the unquoted case, but the token range restarts after the entity, so the value
          // text that follows is not appended a second time.
          case yagAttrValueAposEntity:
            while (this.state == yagAttrValueAposEntity)
            {
              if ((this.charClasses[ch] & 4) == 0 && ch != '#')
              {
                this.rawEnd = this.position;
                this.entityEnd = this.position - 1;
                string entityText = this.ResolveEntity(ch);
                this.valueBuilder.Append(this.Slice(this.tokenStart, this.tokenEnd));
                this.valueBuilder.Append(entityText);
                this.tokenEnd = this.entityEnd;
                this.tokenStart = this.entityEnd;
                this.state = yagAttrValueApos;
                if (ch != ';')
                {
                  this.position--;
                  break;
                }
                this.tokenStart = this.position;
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          case yagAttrValueQEntity:
            while (this.state == yagAttrValueQEntity)
            {
              if ((this.charClasses[ch] & 4) == 0 && ch != '#')
              {
                this.rawEnd = this.position;
                this.entityEnd = this.position - 1;
                string entityText = this.ResolveEntity(ch);
                this.valueBuilder.Append(this.Slice(this.tokenStart, this.tokenEnd));
                this.valueBuilder.Append(entityText);
                this.tokenEnd = this.entityEnd;
                this.tokenStart = this.entityEnd;
                this.state = yagAttrValueQ;
                if (ch != ';')
                {
                  this.position--;
                  break;
                }
                this.tokenStart = this.position;
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          // Ends only at "?>"; the token excludes those two chars, and tokenStart was set just
          // after "<?".
          case ytlProcInstrStart:
            while (this.state == ytlProcInstrStart)
            {
              if (ch == '>' && this.buffer[this.position - 2] == '?')
              {
                this.rawEnd = this.position;
                this.tokenEnd = this.position - 2;
                this.HandleProcessingInstruction();
                this.state = ytlFinal;
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // Reached after "<!-" or, in HTML mode, after a '-' that follows "--". Another '-'
          // begins a comment body, which starts at the next char; anything else makes the
          // construct a declaration.
          case ytlPreCommentStart:
            if (ch == '-')
            {
              this.tokenStart = this.position;
              this.state = ytlCommentStart;
              continue;
            }
            this.state = ytlPreDeclStart;
            continue;
          case ytlCommentStart:
            while (this.state == ytlCommentStart)
            {
              if (ch == '-')
              {
                this.state = ytlMinusComment;
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // A single '-' inside a comment returns to the body; a second one means "--" was seen.
          case ytlMinusComment:
            if (ch == '-')
            {
              this.state = ytlMinusMinusComment;
              continue;
            }
            this.state = ytlCommentStart;
            continue;
          // After "--", strict comments must end with '>' or error 204 is thrown. HTML mode
          // tolerates a further '-' and whitespace there.
          case ytlMinusMinusComment:
            if (this.htmlComments)
            {
              if (ch == '-')
              {
                this.state = ytlPreCommentStart;
                continue;
              }
              if (char.IsWhiteSpace(ch))
              {
                if (this.buffer[this.position - 3] == '-' && this.buffer[this.position - 2] == '-')
                {
                  this.rawEnd = this.position;
                  this.tokenEnd = this.position - 3;
                  this.HandleComment();
                }
                continue;
              }
            }
            if (ch != '>')
            {
              throw new MailProtocolException(204, "Invalid XML: extra characters in comment declaration.");
            }
            // tokenEnd at position - 3 drops the "-->" from the comment text.
            this.rawEnd = this.position;
            this.tokenEnd = this.position - 3;
            this.HandleComment();
            this.textStart = this.position;
            this.state = ytlFinal;
            continue;
          // Entered after "<![" with tokenStart just past it; the next '[' ends the section
          // keyword and starts its text. "]>" before that ends a section with no text.
          case ytlPreCdataStart:
            while (this.state == ytlPreCdataStart)
            {
              if (ch == '[')
              {
                this.state = ytlCdataStart;
                this.textStart = this.position;
                this.tokenEnd = this.position - 1;
                break;
              }
              if (ch == '>' && this.buffer[this.position - 2] == ']')
              {
                this.rawEnd = this.position;
                this.tokenEnd = this.position - 2;
                this.HandleSection();
                this.state = ytlContent;
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // The section text ends only at "]]>"; a lone ']' or ']>' stays part of it.
          case ytlCdataStart:
            while (this.state == ytlCdataStart)
            {
              if (ch == '>' && this.buffer[this.position - 2] == ']' && this.buffer[this.position - 3] == ']')
              {
                this.rawEnd = this.position;
                this.textEnd = this.position - 3;
                this.HandleSection();
                this.state = ytlContent;
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // Dispatches on the char after "<!": '[' opens a section, '-' may open a comment, '>'
          // ends an empty "<!>" with no event, and anything else starts a declaration.
          case ytlPreTagStart:
            switch (ch)
            {
              case '[':
                this.tokenStart = this.position;
                this.state = ytlPreCdataStart;
                break;
              case '-':
                this.state = ytlPreCommentStart;
                break;
              case '>':
                this.textStart = this.position;
                this.state = ytlFinal;
                break;
              default:
                this.state = ytlPreDeclStart;
                break;
            }
            continue;
          // A declaration ends at the first '>' outside quoted strings and outside a [ ] subset;
          // those states return here when their closing char is seen.
          case ytlPreDeclStart:
            while (this.state == ytlPreDeclStart)
            {
              switch (ch)
              {
                case '>':
                  this.rawEnd = this.position;
                  this.tokenEnd = this.position - 1;
                  this.HandleDeclaration();
                  this.state = ytlFinal;
                  break;
                case '[':
                  this.state = ytlDOCTYPESubset;
                  break;
                case '\"':
                  this.state = ytlDOCTYPEString;
                  break;
                case '\'':
                  this.state = ytlDOCTYPEStringSingle;
                  break;
                default:
                  if (this.position == newLength)
                  {
                    return;
                  }
                  ch = this.buffer[this.position++];
                  break;
              }
            }
            continue;
          case ytlDOCTYPESubset:
            while (this.state == ytlDOCTYPESubset)
            {
              if (ch == ']')
              {
                this.state = ytlPreDeclStart;
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          case ytlDOCTYPEStringSingle:
            while (this.state == ytlDOCTYPEStringSingle)
            {
              if (ch == '\'')
              {
                this.state = ytlPreDeclStart;
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          case ytlDOCTYPEString:
            while (this.state == ytlDOCTYPEString)
            {
              if (ch == '\"')
              {
                this.state = ytlPreDeclStart;
              }
              else
              {
                if (this.position == newLength)
                {
                  return;
                }
                ch = this.buffer[this.position++];
              }
            }
            continue;
          // Handles the char after '<', whose index is recorded as elementStart. A char that
          // cannot start a name and is not '/', '?' or '!' turns the '<' back into text, so "a <
          // b" is character data. In strict mode with ValidateLessThanSign on, error 204 is thrown
          // instead.
          case ytlTagStart:
            this.elementStart = this.position - 2;
            if ((this.charClasses[ch] & 2) == 0 && ch != '/' && ch != '?' && ch != '!')
            {
              this.textStart = this.position - 2;
              this.state = ytlContent;
              this.position--;
              if (!this.IsLenient() && this.validateLessThan && this.buffer[this.position - 1] == '<')
              {
                throw new MailProtocolException(204, "Unescaped character < in the XML");
              }
              continue;
            }
            this.state = ytlElementName;
            this.position--;
            continue;
          // The name runs while chars are name chars. '!' and '?' branch to the markup states, and
          // '/' right after '<' starts a close tag. For "<x/>" the name is "x", and the '/' leads
          // to yagBeforeAttrName, which sees "/>" and reports an empty element. Inside a script,
          // any other tag is rescanned as text.
          case ytlElementName:
            while ((this.charClasses[ch] & 4) != 0)
            {
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            this.rawEnd = this.position;
            switch (ch)
            {
              case '!':
                this.tokenStart = this.position;
                this.FlushText(FlushContent);
                this.state = ytlPreTagStart;
                continue;
              case '?':
                this.tokenStart = this.position;
                this.FlushText(FlushContent);
                this.state = ytlProcInstrStart;
                continue;
              case '/':
                if (this.buffer[this.position - 2] == '<')
                {
                  this.state = ytlCloseTagStart;
                  this.tokenStart = this.position;
                  continue;
                }
                break;
            }
            if (this.inScript)
            {
              this.textStart--;
              this.state = ytlContent;
              this.position--;
              continue;
            }
            this.tokenEnd = this.position - 1;
            this.ReadElementName();
            if (ch == '>')
            {
              this.textStart = this.position;
              if (this.buffer[this.position - 2] == '/')
              {
                this.HandleEmptyElement();
              }
              else
              {
                this.HandleStartElement(false);
              }
              this.state = ytlFinal;
            }
            else
            {
              this.state = yagBeforeAttrName;
            }
            continue;
          // Whitespace and '/' are skipped; '>' closes the tag, which is empty when the char
          // before it is '/'. In strict mode the next attribute name must start with a name-start
          // char.
          case yagBeforeAttrName:
            while ((this.charClasses[ch] & 1) != 0 || ch == '/')
            {
              this.textStart = this.position;
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            if (ch == '>')
            {
              this.rawEnd = this.position;
              this.textStart = this.position;
              if (this.buffer[this.position - 2] == '/')
              {
                this.HandleEmptyElement();
              }
              else
              {
                this.HandleStartElement(false);
              }
              this.state = ytlFinal;
            }
            else
            {
              if (!this.IsLenient() && (this.charClasses[ch] & 2) == 0)
              {
                throw new MailProtocolException(204, "Invalid character " + ch + " used as the Attribute Name");
              }
              this.tokenStart = this.position - 1;
              this.state = yagAttrName;
            }
            continue;
          // The name ends at whitespace, '=', '>' or '/'. At '>' or '/' the attribute is stored
          // with an empty value, because its token range ends before its start, so <input
          // disabled> gives disabled="".
          case yagAttrName:
            while (true)
            {
              bool ws = (this.charClasses[ch] & 1) != 0;
              bool endOfOpenTag = ch == '>';
              bool isEqualsSign = ch == '=';
              bool selfTagEnd = ch == '/';
              if (ws || endOfOpenTag || isEqualsSign || selfTagEnd)
              {
                this.tokenEnd = this.position - 1;
                this.ReadAttributeName();
                if (ws)
                {
                  this.state = yagAfterAttrName;
                  this.tokenStart = this.position;
                }
                else if (isEqualsSign)
                {
                  this.state = yagBeforeAttrValue;
                }
                else
                {
                  this.tokenEnd = this.position - 1;
                  this.StoreAttribute();
                  if (endOfOpenTag)
                  {
                    this.textStart = this.position;
                    if (this.buffer[this.position - 2] == '/')
                    {
                      this.HandleEmptyElement();
                    }
                    else
                    {
                      this.HandleStartElement(false);
                    }
                    this.state = ytlFinal;
                  }
                  else
                  {
                    this.state = yagAfterAttrName;
                  }
                }
                break;
              }
              // Lenient mode accepts any char in an attribute name; strict mode throws 204 on a
              // non-name char.
              if (!this.IsLenient() && (this.charClasses[ch] & 4) == 0)
              {
                throw new MailProtocolException(204, "Invalid character " + ch + " used as the Attribute Name");
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // After whitespace following a name, '=' leads to the value; '>' or another name stores
          // the attribute with an empty value.
          case yagAfterAttrName:
            while ((this.charClasses[ch] & 1) != 0)
            {
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            this.tokenStart = this.position - 1;
            switch (ch)
            {
              case '>':
                this.rawEnd = this.position;
                this.tokenEnd = this.position - 1;
                this.StoreAttribute();
                if (this.buffer[this.position - 2] == '/')
                {
                  this.HandleEmptyElement();
                }
                else
                {
                  this.HandleStartElement(false);
                }
                this.state = ytlFinal;
                break;
              case '=':
                this.state = yagBeforeAttrValue;
                break;
              default:
                this.tokenEnd = this.position - 1;
                this.StoreAttribute();
                this.tokenStart = this.position - 1;
                this.state = yagAttrName;
                break;
            }
            continue;
          // '>' straight after '=' throws under validate and otherwise stores an empty value. A
          // quote starts a quoted value just after it, '&' starts an entity with the builder
          // emptied, and any other char starts an unquoted value.
          case yagBeforeAttrValue:
            while ((this.charClasses[ch] & 1) != 0)
            {
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            switch (ch)
            {
              case '>':
                if (this.validate)
                {
                  throw new MailProtocolException(204, "Invalid XML markup.");
                }
                this.rawEnd = this.position;
                this.tokenEnd = this.position - 1;
                this.StoreAttribute();
                if (this.buffer[this.position - 2] == '/')
                {
                  this.HandleEmptyElement();
                }
                else
                {
                  this.HandleStartElement(false);
                }
                this.state = ytlFinal;
                break;
              case '\'':
                this.state = yagAttrValueApos;
                this.tokenStart = this.position;
                break;
              case '\"':
                this.state = yagAttrValueQ;
                this.tokenStart = this.position;
                break;
              case '&':
                this.state = yagAttrValueEntity;
                this.entityStart = this.position;
                this.useValueBuilder = true;
                this.valueBuilder.SetLength(0);
                break;
              default:
                this.tokenStart = this.position - 1;
                this.state = yagAttrValue;
                break;
            }
            continue;
          // An unquoted value ends at whitespace or '>'. A '/' just before '>' is left out, so <a
          // b=c/> gives b="c" and an empty element. '&' switches to entity handling and keeps the
          // text so far for the builder.
          case yagAttrValue:
            while (true)
            {
              bool endOfOpenTag = ch == '>';
              if (ch == '&')
              {
                if (!this.useValueBuilder)
                {
                  this.useValueBuilder = true;
                  this.valueBuilder.SetLength(0);
                }
                this.tokenEnd = this.position - 1;
                this.state = yagAttrValueEntity;
                this.entityStart = this.position;
                break;
              }
              if ((this.charClasses[ch] & 1) != 0 || endOfOpenTag)
              {
                this.tokenEnd = this.position - 1;
                bool selfTagEnd = this.buffer[this.position - 2] == '/';
                if (endOfOpenTag && selfTagEnd)
                {
                  this.tokenEnd = this.position - 2;
                }
                this.rawEnd = this.position;
                this.StoreAttribute();
                if (endOfOpenTag)
                {
                  this.textStart = this.position;
                  if (selfTagEnd)
                  {
                    this.HandleEmptyElement();
                  }
                  else
                  {
                    this.HandleStartElement(false);
                  }
                  this.state = ytlFinal;
                }
                else
                {
                  this.state = yagBeforeAttrName;
                }
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // A quoted value ends only at the matching quote, so '>' and the other quote char are
          // part of it, as in a="x>y". The tag continues in yagBeforeAttrName.
          case yagAttrValueApos:
            while (true)
            {
              if (ch == '&' && !this.treatEntityAsText)
              {
                if (!this.useValueBuilder)
                {
                  this.useValueBuilder = true;
                  this.valueBuilder.SetLength(0);
                }
                this.tokenEnd = this.position - 1;
                this.entityStart = this.position;
                this.state = yagAttrValueAposEntity;
                break;
              }
              if (ch == '\'')
              {
                this.tokenEnd = this.position - 1;
                this.StoreAttribute();
                this.state = yagBeforeAttrName;
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          case yagAttrValueQ:
            while (true)
            {
              if (ch == '&' && !this.treatEntityAsText)
              {
                if (!this.useValueBuilder)
                {
                  this.useValueBuilder = true;
                  this.valueBuilder.SetLength(0);
                }
                this.tokenEnd = this.position - 1;
                this.entityStart = this.position;
                this.state = yagAttrValueQEntity;
                break;
              }
              if (ch == '\"')
              {
                this.tokenEnd = this.position - 1;
                this.StoreAttribute();
                this.state = yagBeforeAttrName;
                break;
              }
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            continue;
          // Entered on the first char after "</". If it cannot start a name, "</" is treated as
          // text; otherwise the name chars are consumed and its end is recorded, and the following
          // char is rescanned.
          case ytlCloseTagStart:
            if (this.buffer[this.position - 2] == '/' && (this.charClasses[ch] & 2) == 0)
            {
              this.textStart--;
              this.state = ytlContent;
              this.position--;
              continue;
            }
            while ((this.charClasses[ch] & 4) != 0)
            {
              if (this.position == newLength)
              {
                return;
              }
              ch = this.buffer[this.position++];
            }
            this.state = ytlCloseTagName;
            this.tokenEnd = this.position - 1;
            this.position--;
            continue;
          // Whitespace after the name is skipped. The next char ends the tag: '>' returns to
          // ytlFinal, and anything else leads to ytlCloseTag, so "</a >" is accepted.
          case ytlCloseTagName:
            if ((this.charClasses[ch] & 1) == 0)
            {
              this.rawEnd = this.position;
              this.HandleEndElement(false);
              this.state = ch != '>' ? ytlCloseTag : ytlFinal;
            }
            continue;
          // Extra chars after a close-tag name throw 204 under validate; otherwise they are
          // skipped up to '>'.
          case ytlCloseTag:
            if (this.validate)
            {
              throw new MailProtocolException(204, "Invalid XML markup.");
            }
            if (ch == '>')
            {
              this.state = ytlContent;
            }
            continue;
          default:
            continue;
        }
      }
    }

    /// <summary>
    /// Copy-on-write: the first per-instance change copies the shared table, and later changes
    /// reuse that copy.
    /// </summary>
    private void EnsureOwnCharClasses()
    {
      if (this.charClasses == CharClasses)
      {
        this.charClasses = new byte[CharClasses.Length];
        ArrayCopier.Copy(CharClasses, 0, this.charClasses, 0, CharClasses.Length);
      }
    }

    /// <summary>
    /// Each Fire* method forwards to the handler only when one was given to the constructor;
    /// without one, the event is dropped.
    /// </summary>
    public void FireCharacters(string text)
    {
      if (this.handler != null)
      {
        this.handler.OnCharacters(text);
      }
    }

    public void FireStartPrefixMapping(string prefix, string uri)
    {
      if (this.handler != null)
      {
        this.handler.OnStartPrefixMapping(prefix, uri);
      }
    }

    public void FireEndPrefixMapping(string prefix)
    {
      if (this.handler != null)
      {
        this.handler.OnEndPrefixMapping(prefix);
      }
    }

    public void FireIgnorableWhitespace(string text)
    {
      if (this.handler != null)
      {
        this.handler.OnIgnorableWhitespace(text);
      }
    }

    /// <summary>
    /// The handler gets a one-element array holding the resolved text and may overwrite it;
    /// whatever it leaves there replaces the builder's contents.
    /// </summary>
    public void FireEvalEntity(string entity, TextBuilder2 value)
    {
      if (this.handler != null)
      {
        string[] result = new string[] { value.GetText() };
        this.handler.OnEvalEntity(entity, result);
        value.SetLength(0);
        value.Append(result[0]);
      }
    }

    public void FireStartElement(string uri, string localname, string qname, bool isEmpty)
    {
      if (this.handler != null)
      {
        this.handler.OnStartElement(uri, localname, qname, isEmpty);
      }
    }

    public void FireEndElement(string uri, string localname, string qname, bool isEmpty)
    {
      if (this.handler != null)
      {
        this.handler.OnEndElement(uri, localname, qname, isEmpty);
      }
    }

    public void FireAttribute(string name, string value)
    {
      if (this.handler != null)
      {
      }
    }

    public void FireProcessingInstruction(string text)
    {
      if (this.handler != null)
      {
        this.handler.OnProcessingInstruction(text);
      }
    }

    public void FireComment(string text)
    {
      if (this.handler != null)
      {
        this.handler.OnComment(text);
      }
    }

    public void FireSection(string sectionId, string text)
    {
      if (this.handler != null)
      {
        this.handler.OnSection(sectionId, text);
      }
    }

    public void FireDeclaration(string text)
    {
      if (this.handler != null)
      {
        this.handler.OnDeclaration(text);
      }
    }

    /// <summary>
    /// Errors go to the handler rather than to the base implementation; without a handler they are
    /// dropped here.
    /// </summary>
    public override void FireError(int errnm, string message)
    {
      if (this.handler != null)
      {
        this.handler.FireError(errnm, message);
      }
    }
  }
}
