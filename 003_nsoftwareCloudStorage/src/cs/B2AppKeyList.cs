using System;

namespace nsoftware.CloudStorage {
  // The application keys a Backblazeb2 listing found (its AppKeys property).
  public sealed class B2AppKeyList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal B2AppKeyList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
