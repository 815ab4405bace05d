using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Onedrive resources as the engine lists them.
/// </summary>
public sealed class OneDriveResourceList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal OneDriveResourceList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
