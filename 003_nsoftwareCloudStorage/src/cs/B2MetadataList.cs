using System;

namespace nsoftware.CloudStorage {
  // The metadata of a Backblazeb2 file or bucket (its Metadata property).
  public sealed class B2MetadataList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal B2MetadataList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
