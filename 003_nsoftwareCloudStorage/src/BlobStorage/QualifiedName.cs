using System;

#nullable disable
namespace BlobStorage;

/// <summary>
/// Qualified XML name: prefix, local name, namespace URI and the name as written.
/// </summary>
internal sealed class QualifiedName
{
  private string prefix;
  private string localName;
  private string namespaceUri;
  private string rawName;

  public QualifiedName() : this("", "", "", "")
  {
  }

  public QualifiedName(string prefix, string localName, string namespaceUri, string rawName)
  {
    this.prefix = prefix ?? "";
    this.localName = localName ?? "";
    this.namespaceUri = namespaceUri ?? "";
    this.rawName = rawName ?? "";
  }

  /// <summary>
  ///  The namespace prefix.
  /// </summary>
  internal string K
  {
    get { return prefix; }
  }

  /// <summary>
  ///  The local name (without prefix).
  /// </summary>
  internal string H
  {
    get { return localName; }
  }

  /// <summary>
  ///  The namespace URI.
  /// </summary>
  internal string ivb
  {
    get { return namespaceUri; }
  }

  /// <summary>
  ///  The name as written in the document (prefix:local).
  /// </summary>
  internal string v
  {
    get { return rawName; }
  }

  /// <summary>
  ///  Check if this name matches the XPath step name: the local name, the name as written,
  ///  or "{namespace URI}/{local name}".
  /// </summary>
  internal bool a(string name)
  {
    if (name.Equals(localName) || name.Equals(rawName))
    {
      return true;
    }
    if (namespaceUri.Length == 0)
    {
      return false;
    }
    string uri = namespaceUri.EndsWith("/", StringComparison.Ordinal) ? namespaceUri : namespaceUri + "/";
    return name.Equals(uri + localName);
  }
}
