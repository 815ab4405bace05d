using System;

namespace nsoftware.CloudStorage {
  // The resources a Box listing found (its Resources property).
  public sealed class BoxResourceList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal BoxResourceList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
