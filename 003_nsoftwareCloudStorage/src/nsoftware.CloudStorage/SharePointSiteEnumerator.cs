using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
public class SharePointSiteEnumerator : System.Collections.Generic.IEnumerator<SharePointSite>, System.Collections.IEnumerator {
  private BlobStorage.ObjectWrapper Wrap;
  private System.Collections.IEnumerator m_Enumerator = null;
  internal SharePointSiteEnumerator(System.Collections.IEnumerator enumerator, BlobStorage.ObjectWrapper wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o)
  {
    return o == null ? null : Wrap(o);
  }

  public SharePointSite Current  {
    get {
      return (SharePointSite)WrapHelper(m_Enumerator.Current);
    }
  }

  object System.Collections.IEnumerator.Current  {
    get {
      return WrapHelper(m_Enumerator.Current);
    }
  }

  public bool MoveNext()
  {
    return m_Enumerator.MoveNext();
  }

  public void Reset()
  {
    m_Enumerator.Reset();
  }

  public void Dispose()
  {
    m_Enumerator = null;
  }
}
}
