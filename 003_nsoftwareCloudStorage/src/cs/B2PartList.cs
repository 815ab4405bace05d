using System;

namespace nsoftware.CloudStorage {
  // The parts of a Backblazeb2 large file (its Parts property).
  public sealed class B2PartList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal B2PartList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
