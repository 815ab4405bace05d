// The HPACK header table of an HTTP/2 connection (RFC 7541 section 2.3): the static table of Appendix A
// (indexes 1 to 61) followed by the dynamic table (index 62 is the newest entry), with the entry sizes
// and the eviction of section 4.
namespace BlobStorage {
using System;
internal sealed class HpackTable {
  private static readonly string[] staticTable = new string[] {
    ":authority", "", ":method", "GET", ":method", "POST",
    ":path", "/", ":path", "/index.html", ":scheme", "http",
    ":scheme", "https", ":status", "200", ":status", "204",
    ":status", "206", ":status", "304", ":status", "400",
    ":status", "404", ":status", "500", "accept-charset", "",
    "accept-encoding", "gzip, deflate", "accept-language", "", "accept-ranges", "",
    "accept", "", "access-control-allow-origin", "", "age", "",
    "allow", "", "authorization", "", "cache-control", "",
    "content-disposition", "", "content-encoding", "", "content-language", "",
    "content-length", "", "content-location", "", "content-range", "",
    "content-type", "", "cookie", "", "date", "",
    "etag", "", "expect", "", "expires", "",
    "from", "", "host", "", "if-match", "",
    "if-modified-since", "", "if-none-match", "", "if-range", "",
    "if-unmodified-since", "", "last-modified", "", "link", "",
    "location", "", "max-forwards", "", "proxy-authenticate", "",
    "proxy-authorization", "", "range", "", "referer", "",
    "refresh", "", "retry-after", "", "server", "",
    "set-cookie", "", "strict-transport-security", "", "transfer-encoding", "",
    "user-agent", "", "vary", "", "via", "",
    "www-authenticate", "",
  };

  private ObjectList2 entries = new ObjectList2();

  private int size = 0;

  private int maxSize = 4096;

  // empties the dynamic table
  public void B() {
    entries.Clear();
    size = 0;
    maxSize = 4096;
  }

  // the entry at an index of the joined table
  public HeaderEntry a(int index) {
    int count = staticTable.Length / 2;
    if (index > 0 && index <= count)
      return new HeaderEntry(staticTable[(index - 1) * 2], staticTable[(index - 1) * 2 + 1]);
    if (index > count && index - count <= entries.Count)
      return (HeaderEntry)entries[index - count - 1];
    throw new MailProtocolException(9, "COMPRESSION_ERROR: HPACK index " + index.ToString() + " is not in the header table.");
  }

  // the index of the entry of this name and value, or -1
  public int S(HeaderEntry entry) {
    int count = staticTable.Length / 2;
    for (int index = 0; index < count; index++) {
      if (staticTable[index * 2].Equals(entry.a()) && staticTable[index * 2 + 1].Equals(entry.T()))
        return index + 1;
    }
    for (int index = 0; index < entries.Count; index++) {
      HeaderEntry known = (HeaderEntry)entries[index];
      if (known.a().Equals(entry.a()) && known.T().Equals(entry.T()))
        return count + index + 1;
    }
    return -1;
  }

  // the index of the first entry of this name, or -1
  public int f(string name) {
    int count = staticTable.Length / 2;
    for (int index = 0; index < count; index++) {
      if (staticTable[index * 2].Equals(name))
        return index + 1;
    }
    for (int index = 0; index < entries.Count; index++) {
      if (((HeaderEntry)entries[index]).a().Equals(name))
        return count + index + 1;
    }
    return -1;
  }

  // adds an entry at the front of the dynamic table, evicting the oldest ones past the maximum size
  public void a(string name, string value) {
    int entrySize = EntrySize(name, value);
    if (entrySize > maxSize) {
      entries.Clear();
      size = 0;
      return;
    }
    entries.Insert(0, new HeaderEntry(name, value));
    size += entrySize;
    Evict();
  }

  // the maximum size of the dynamic table
  public void H(int value) {
    maxSize = value;
    Evict();
  }

  private void Evict() {
    while (size > maxSize && entries.Count > 0) {
      HeaderEntry oldest = (HeaderEntry)entries[entries.Count - 1];
      entries.RemoveAt(entries.Count - 1);
      size -= EntrySize(oldest.a(), oldest.T());
    }
  }

  private static int EntrySize(string name, string value) {
    return 32 + ByteSlicer.ToUtf8Bytes(name).Length + ByteSlicer.ToUtf8Bytes(value).Length;
  }
}
}
