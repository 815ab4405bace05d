namespace BlobStorage
{
  /// <summary>
  /// What the XML reader (ContentWriter) reports to the object that handles its parse events.
  /// </summary>
  internal interface IXmlReaderHandler
  {
    void OnCharacters(string text);
    void OnStartPrefixMapping(string prefix, string uri);
    void OnEndPrefixMapping(string prefix);
    void OnIgnorableWhitespace(string text);
    void OnEvalEntity(string entity, string[] value);
    void OnStartElement(string uri, string localName, string qualifiedName, bool isEmpty);
    void OnEndElement(string uri, string localName, string qualifiedName, bool isEmpty);
    void OnProcessingInstruction(string text);
    void OnComment(string text);
    void OnSection(string sectionId, string text);
    void OnDeclaration(string text);
    void FireError(int errorCode, string message);
  }
}
