using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Sharepoint document libraries as the engine lists them.
/// </summary>
public sealed class SharePointDocumentLibraryList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal SharePointDocumentLibraryList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
