using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Googledrive changes as the engine lists them.
/// </summary>
public sealed class GDriveChangeList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal GDriveChangeList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
