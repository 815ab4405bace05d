using System;

namespace nsoftware.CloudStorage {
  // The metadata items of a Box resource (its Metadata property).
  public sealed class BoxMetadataList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal BoxMetadataList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
