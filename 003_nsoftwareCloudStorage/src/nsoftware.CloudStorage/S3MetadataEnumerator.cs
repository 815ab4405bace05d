using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
public class S3MetadataEnumerator : System.Collections.Generic.IEnumerator<S3Metadata>, System.Collections.IEnumerator {
  private BlobStorage.ObjectWrapper Wrap;
  private System.Collections.IEnumerator m_Enumerator = null;
  internal S3MetadataEnumerator(System.Collections.IEnumerator enumerator, BlobStorage.ObjectWrapper wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o)
  {
    return o == null ? null : Wrap(o);
  }

  public S3Metadata Current  {
    get {
      return (S3Metadata)WrapHelper(m_Enumerator.Current);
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
