using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Googledrive shared drives as the engine lists them.
/// </summary>
public sealed class GDriveSharedDriveList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal GDriveSharedDriveList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
