using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
// The parts of a Backblazeb2 large file (its Parts property).
public sealed class B2PartList : System.ICloneable, System.Collections.Generic.IList<B2Part>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal B2PartList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(B2Part value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(B2Part value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(B2Part value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, B2Part value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(B2Part value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  public void CopyTo(B2Part[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<B2Part> GetEnumerator()
  {
    return new B2PartEnumerator(m_List.GetEnumerator(), Wrap);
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
    if (o is B2Part)
      return o;
    return new B2Part((BlobStorage.PartEntry)o);
  }

  private static object Unwrap(object o)
  {
    if (o is BlobStorage.PartEntry)
      return o;
    return ((B2Part)o).Unwrap();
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

  public void AddRange(B2PartList coll)
  {
    foreach (B2Part v in coll)
    {
      Add((B2Part)v.Clone());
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

  public B2Part this[int index]  {
    get {
      return (B2Part)WrapHelper(m_List[index]);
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
    return new B2PartList(list, readOnly);
  }
}
}
