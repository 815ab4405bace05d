using System;

namespace BlobStorage
{
  /// <summary>
  /// One HTTP header (name and value) as received from the server.
  /// </summary>
  internal sealed class HeaderEntry
  {
    private string name;
    private string value;

    public HeaderEntry(string name, string value)
    {
      this.name = name ?? "";
      this.value = value ?? "";
    }

    public string GetName()
    {
      return name;
    }

    public string GetValue()
    {
      return value;
    }

    public string V()
    {
      return value;
    }

    public bool e(string headerName)
    {
      return string.Compare(name, headerName, StringComparison.OrdinalIgnoreCase) == 0;
    }

    public bool HasName(string headerName)
    {
      return e(headerName);
    }

    public void AppendValue(string more)
    {
      value = value.Length == 0 ? more : value + ", " + more;
    }

    // Azure File request (FileStorageRequest): I() is GetName()
    public string I()
    {
      return GetName();
    }

    // HTTP/2 (Http2Connection.cs: HPACK table and HEADERS frame): a() is the name, T() the value
    public string a()
    {
      return name;
    }

    public string T()
    {
      return value;
    }

    // transport (MIME: MimeMessage): replaces the value
    public void Q(string newValue)
    {
      value = newValue ?? "";
    }
  }
}
