using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Sharepoint resources as the engine lists them.
/// </summary>
public sealed class SharePointResourceList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal SharePointResourceList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
