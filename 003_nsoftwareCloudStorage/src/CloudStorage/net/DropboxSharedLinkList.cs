using System;

namespace nsoftware.CloudStorage {
  // The shared links a Dropbox listing found (its SharedLinks property).
  public sealed class DropboxSharedLinkList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal DropboxSharedLinkList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
