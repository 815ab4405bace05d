using System;

namespace nsoftware.CloudStorage {
  // The resources a Dropbox listing found (its Resources property).
  public sealed class DropboxResourceList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal DropboxResourceList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
