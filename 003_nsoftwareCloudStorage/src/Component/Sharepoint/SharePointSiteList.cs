using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Sharepoint sites as the engine lists them.
/// </summary>
public sealed class SharePointSiteList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal SharePointSiteList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
