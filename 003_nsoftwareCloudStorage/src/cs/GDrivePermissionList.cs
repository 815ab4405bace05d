using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Googledrive permissions as the engine lists them (the component adds to it before UpdatePermissions).
/// </summary>
public sealed class GDrivePermissionList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal GDrivePermissionList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }
}
}
