using System;

namespace BlobStorage {
  /* *
   * This component represents a generic NV pair.
   * */
  internal sealed class HeaderParameter { 
    public HeaderParameter(string name, string value) {
      this.name = name;
      this.value = value;
    }

    /* *
     * The name.
     * */
    public void SetName(string newName) {
      name = newName;
    }
    /* *
     * The name.
     * */
    public string GetName() {
      return name;
    }
    /* *
     * The data.
     * */
    public void SetValue(string newValue) {
      value = newValue;
    }
    /* *
     * The data.
     * */
    public string GetValue() {
      return value;
    }
    public bool NameMatches(string otherName) {
      return StringUtil.Xd(otherName, this.name);
    }
    /* *
     * Returns a string that represents the current object.
     * */
    public override string ToString() {
      return name + "=\"" + value + "\"";
    } 
    private string charset;
    private string language;
    private string name = "";
    private string value = "";
    private bool extended = false;
    private static string Slice(char[] chars, int start, int end, bool trim, bool unquote) {
      if (trim) {
        while (start < chars.Length && char.IsWhiteSpace(chars[start]))
          start++;
        while (end > start && char.IsWhiteSpace(chars[end-1]))
          end--;
      }
      if (unquote) {
        if (start < end && chars[start] == '"')
          start++;
        if (start < end && chars[end-1] == '"')
          end--;
      }
      return new string(chars, start, end-start);
    }

    /* *
     * Return the list of options for the specified line.
     * */
    public static ObjectList ParseHeader(string text) {
      return ParseParameters(text, ';');
    }
    private static string DecodeExtended(string text, string charsetName, string languageName) {
      byte[] bytes = StringUtil.Pd(text);
      ByteBuffer2 buf = new ByteBuffer2();
      buf.SetCharset(charsetName);
      int pos = 0;
      while (pos < bytes.Length) {
        byte b = bytes[pos++];
        if (b == 37) { // '%'
          b = CryptoStream.ON(bytes, pos);
          pos += 2;
        }
        buf.AppendInt32(b);
      }
      return buf.GetTextWithCharset();
    }
    /* *
     * Parses a string and returns a list of header parameters.
     * */
    public static ObjectList ParseParameters(string text, char separator) {
      ObjectList list = new ObjectList();

      int state = 0; // 0==find new name, 1==save as value
      int start = 0;
      int pos = 0;
      string paramName = "";
      string paramValue = "";
      bool inQuotes = false;
      char[] chars = new char[0];
      if (text != null && text.Length > 0) {
        chars = text.ToCharArray();
      }
      start = pos = 0; // both start at beginning of string
      for (; pos < chars.Length; pos++) {
        char ch = chars[pos];
        switch (state) {
          case 0: // find name 
            if (ch == ';')
              start = pos+1;
            else if (ch == '=') {
              paramName = Slice(chars, start, pos, true, false);
              start = pos+1; // skip the equals sign
              state = 1;
            }
            break;
          case 1: // save as value
            if (ch == '"') {
              inQuotes = !inQuotes; 
            }
            else if (ch == separator && !inQuotes) {
              paramValue = Slice(chars, start, pos, true, true);
              list.Add(new HeaderParameter(paramName, paramValue));
              start = pos+1;
              state = 0;
            }
            break;
        }
      }
      if (state == 1) {
        paramValue = Slice(chars, start, pos, true, true);
        list.Add(new HeaderParameter(paramName, paramValue));
      }

      // handle RFC 2231
      string pfn = "";
      string ctn = "";
      string ln = "";
      HeaderParameter gv = null;
      for (int i=0; i < list.Count; i++) {
        HeaderParameter nv = (HeaderParameter)list[i];
        paramName = nv.GetName();
        paramValue = nv.GetValue();
        int starPos = paramName.IndexOf("*0", StringComparison.Ordinal);
        if (starPos > 0) {
          pfn = ByteSlicer.Slice(paramName, 0, starPos+1);
          gv = nv;
          nv.SetName(ByteSlicer.Slice(paramName, 0, starPos));
        }
        if (paramName.EndsWith("*", StringComparison.Ordinal)) {
          if (starPos < 0)
            nv.SetName(ByteSlicer.Slice(paramName, 0, paramName.Length-1));
          int p1 = paramValue.IndexOf('\'', 0);
          int p2 = paramValue.IndexOf('\'', p1+1);
          if (p1 > 0 && p2 > p1) {
            ctn = ByteSlicer.Slice(paramValue, 0, p1);
            ln = ByteSlicer.Slice(paramValue, p1+1, p2);
            paramValue = ByteSlicer.SubstringFrom(paramValue, p2+1);
            nv.charset = ctn;
            nv.language = ln;
          }
          nv.extended = true;
          nv.SetValue(paramValue);
        }
        if (gv != null && starPos < 0) {
          if (paramName.StartsWith(pfn, StringComparison.Ordinal)) {
            gv.SetValue(gv.GetValue() + paramValue);
            list.RemoveAt(i);
          }
          else {
            gv = null;
            pfn = "";
          }
          i--;
        }
      }
      for (int j1=0; j1 < list.Count; j1++) {
        HeaderParameter nv = (HeaderParameter)list[j1];
        if (nv.extended)
          nv.Decode();
      }

      return list;
    }
    public static bool ContainsName(ObjectList list, string paramName) {
      for (int i=0; i < list.Count; i++) {
        HeaderParameter go = (HeaderParameter)list[i];
        if (go.NameMatches(paramName)) {
          return true;
        }
      }
      return false;
    }
    public static string GetValueByName(ObjectList list, string paramName) {
      for (int i=0; i < list.Count; i++) {
        HeaderParameter go = (HeaderParameter)list[i];
        if (go.NameMatches(paramName)) {
          return go.GetValue();
        }
      }
      return "";
    }

    private void Decode() {
      if (!extended) return;
      value = DecodeExtended(value, charset, language);
    }

    // transport (MIME: MimePart2): the parameters of a header value, the name test and the value
    public static ObjectList2 I(string text) {
      ObjectList2 result = new ObjectList2();
      ObjectList list = ParseHeader(text);
      for (int i = 0; i < list.Count; i++) result.Add(list[i]);
      return result;
    }
    public bool a(string otherName) {
      return NameMatches(otherName);
    }
    public string H() {
      return GetValue();
    }

    // HTTP/2 (Http2Connection.cs: CookieEntry.Parse): the name, and a parameter's value or presence in a parsed list
    public string a() {
      return GetName();
    }
    public static string n(ObjectList2 list, string paramName) {
      for (int i=0; i < list.Count; i++) {
        if (((HeaderParameter)list[i]).NameMatches(paramName))
          return ((HeaderParameter)list[i]).GetValue();
      }
      return "";
    }
    public static bool e(ObjectList2 list, string paramName) {
      for (int i=0; i < list.Count; i++) {
        if (((HeaderParameter)list[i]).NameMatches(paramName))
          return true;
      }
      return false;
    }
  }
}
