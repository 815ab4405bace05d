using System;

namespace nsoftware.CloudStorage {
  // The files a Backblazeb2 listing found (its Files property).
  public sealed class B2FileList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal B2FileList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
