using System;

namespace nsoftware.CloudStorage {
  // The buckets a Backblazeb2 listing found (its Buckets property).
  public sealed class B2BucketList {
    private System.Collections.IList m_List = null;
    private bool readOnly = false;
    internal B2BucketList(System.Collections.IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }
  }
}
