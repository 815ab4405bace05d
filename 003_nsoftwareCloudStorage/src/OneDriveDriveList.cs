using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Onedrive drives as the engine lists them.
/// </summary>
public sealed class OneDriveDriveList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal OneDriveDriveList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
