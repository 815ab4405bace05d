using System.Collections.Generic;
using System.Text;

namespace BlobStorage
{
  /// <summary>
  /// The XML reader's name table: each element or attribute name read is kept once and handed out again.
  /// </summary>
  internal sealed class XmlNameCache
  {
    private Dictionary<string, string> names = new Dictionary<string, string>();

    // the name between from and to in the buffer
    public string Intern(StringBuilder buffer, int from, int to)
    {
      string name = buffer.ToString(from, to - from);
      string known;
      if (this.names.TryGetValue(name, out known))
      {
        return known;
      }
      this.names[name] = name;
      return name;
    }
  }
}
