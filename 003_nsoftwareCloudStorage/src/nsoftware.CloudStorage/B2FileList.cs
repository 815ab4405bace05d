using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
// The files a Backblazeb2 listing found (its Files property).
public sealed class B2FileList : System.ICloneable, System.Collections.Generic.IList<B2File>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal B2FileList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(B2File value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(B2File value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(B2File value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, B2File value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(B2File value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  public void CopyTo(B2File[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<B2File> GetEnumerator()
  {
    return new B2FileEnumerator(m_List.GetEnumerator(), Wrap);
  }

  public int Add(object value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    return m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(object value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(object value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, object value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  object System.Collections.IList.this[int index] {
    get {
      return WrapHelper(m_List[index]);
    }
    set {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  public void Remove(object value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Remove(UnwrapHelper(value));
  }

  public void CopyTo(System.Array array, int index)
  {
    System.Collections.IEnumerator ie = m_List.GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  private static object Wrap(object o)
  {
    if (o is B2File)
      return o;
    return new B2File((BlobStorage.FileEntry)o);
  }

  private static object Unwrap(object o)
  {
    if (o is BlobStorage.FileEntry)
      return o;
    return ((B2File)o).Unwrap();
  }

  private object WrapHelper(object o)
  {
    return o == null ? null : Wrap(o);
  }

  private object UnwrapHelper(object o)
  {
    return o == null ? null : Unwrap(o);
  }

  public int Count  {
    get {
      return m_List.Count;
    }
  }

  public bool IsSynchronized  {
    get {
      return m_List.IsSynchronized;
    }
  }

  public object SyncRoot  {
    get {
      return m_List.SyncRoot;
    }
  }

  public void AddRange(B2FileList coll)
  {
    foreach (B2File v in coll)
    {
      Add((B2File)v.Clone());
    }
  }

  public void Clear()
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Clear();
  }

  public bool IsFixedSize {
    get {
      return m_List.IsFixedSize;
    }
  }

  public bool IsReadOnly {
    get {
      return readOnly;
    }
  }

  public void RemoveAt(int index)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.RemoveAt(index);
  }

  public B2File this[int index]  {
    get {
      return (B2File)WrapHelper(m_List[index]);
    }
    set {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return new BlobStorage.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
  }

  public object Clone()
  {
    BlobStorage.ObjectList list = new BlobStorage.ObjectList();
    for (int i = 0; i < Count; i++) {
      list.Add(UnwrapHelper(this[i].Clone()));
    }
    return new B2FileList(list, readOnly);
  }
}
}
