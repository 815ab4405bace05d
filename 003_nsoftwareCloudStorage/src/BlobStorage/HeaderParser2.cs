using System;

namespace BlobStorage
{
  // The header block of a MIME part as MimeReader reads it: a list of NameValueEntry (continuation
  // lines joined), and whether a header is in a list.
  internal sealed class HeaderParser2
  {
    // fill list with the headers of text
    public static void T(ObjectList list, string text)
    {
      ObjectList2 headers = new ObjectList2();
      HeaderParser.ParseHeaders(headers, text);
      list.Clear();
      for (int i = 0; i < headers.Count; i++)
      {
        HeaderEntry header = (HeaderEntry)headers[i];
        list.Add(new NameValueEntry(header.GetName(), HeaderParser.UnfoldLines(header.GetValue()).Trim()));
      }
    }

    // is a header of this name in list
    public static bool a(ObjectList list, string name)
    {
      for (int i = 0; i < list.Count; i++)
      {
        if (((NameValueEntry)list[i]).Matches(name))
          return true;
      }
      return false;
    }

    // the first header of this name in list, or null
    public static NameValueEntry I(ObjectList list, string name)
    {
      for (int i = 0; i < list.Count; i++)
      {
        if (((NameValueEntry)list[i]).Matches(name))
          return (NameValueEntry)list[i];
      }
      return null;
    }
  }
}
