using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Googledrive resources (or children) as the engine lists them.
/// </summary>
public sealed class GDriveResourceList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal GDriveResourceList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
