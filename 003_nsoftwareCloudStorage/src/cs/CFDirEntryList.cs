using System;

namespace nsoftware.CloudStorage {
  // The entries of Cloudfiles' last directory listing (its DirList property).
  public sealed class CFDirEntryList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal CFDirEntryList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
