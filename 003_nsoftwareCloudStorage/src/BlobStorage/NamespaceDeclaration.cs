using System;

#nullable disable
namespace BlobStorage;

/// <summary>
/// A name/value pair of an XML node: an attribute (prefix, local name, namespace URI, value)
/// or a namespace in scope (prefix "xmlns", the declared prefix, the URI).
/// </summary>
internal sealed class NamespaceDeclaration
{
  private string prefix;
  private string localName;
  private string namespaceUri;
  private string value;

  public NamespaceDeclaration(string prefix, string localName, string namespaceUri, string value)
  {
    this.prefix = prefix ?? "";
    this.localName = localName ?? "";
    this.namespaceUri = namespaceUri ?? "";
    this.value = value ?? "";
  }

  /// <summary>
  ///  Gets the prefix.
  /// </summary>
  public string B()
  {
    return prefix;
  }

  /// <summary>
  ///  Gets the local name.
  /// </summary>
  public string P()
  {
    return localName;
  }

  /// <summary>
  ///  Gets the value.
  /// </summary>
  public string c()
  {
    return value;
  }

  /// <summary>
  ///  Gets the namespace URI.
  /// </summary>
  public string GetUri()
  {
    return namespaceUri;
  }
}
