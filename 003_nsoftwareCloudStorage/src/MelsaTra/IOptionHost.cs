namespace BlobStorage
{
  /// <summary>
  /// What the XML reader (ContentWriter) reports to the object that handles its parse events.
  /// </summary>
  internal interface IOptionHost
  {
    void NA(string text);
    void gu(string prefix, string uri);
    void Nj(string prefix);
    void Nd(string text);
    void gM(string entity, string[] value);
    void Ow(string uri, string localName, string qualifiedName, bool isEmpty);
    void OX(string uri, string localName, string qualifiedName, bool isEmpty);
    void vt(string text);
    void Ns(string text);
    void gl(string sectionId, string text);
    void Nz(string text);
    void FireError(int errorCode, string message);
  }
}
