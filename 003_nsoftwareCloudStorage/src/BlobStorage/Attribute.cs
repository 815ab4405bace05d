namespace BlobStorage
{
  /// <summary>
  /// An attribute the XML reader read on an element: its (local) name, namespace URI, prefix and value.
  /// </summary>
  internal sealed class Attribute
  {
    private string name;
    private string uri;
    private string prefix;
    private string value;

    public Attribute(string name, string uri, string prefix, string value)
    {
      this.name = name ?? "";
      this.uri = uri ?? "";
      this.prefix = prefix ?? "";
      this.value = value ?? "";
    }

    // name
    public string GetName()
    {
      return this.name;
    }

    // value
    public string GetValue()
    {
      return this.value;
    }

    // prefix
    public string GetPrefix()
    {
      return this.prefix;
    }

    // set the namespace URI (once its prefix is declared)
    public void SetUri(string uri)
    {
      this.uri = uri ?? "";
    }
  }
}
