using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
public class QueryParamEnumerator : System.Collections.Generic.IEnumerator<QueryParam>, System.Collections.IEnumerator {
  private BlobStorage.ObjectWrapper Wrap;
  private System.Collections.IEnumerator m_Enumerator = null;
  internal QueryParamEnumerator(System.Collections.IEnumerator enumerator, BlobStorage.ObjectWrapper wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o)
  {
    return o == null ? null : Wrap(o);
  }

  public QueryParam Current  {
    get {
      return (QueryParam)WrapHelper(m_Enumerator.Current);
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
