using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Onedrive drives as the engine lists them.
/// </summary>
public sealed class OneDriveDriveList : System.ICloneable, System.Collections.Generic.IList<OneDriveDrive>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal OneDriveDriveList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(OneDriveDrive value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(OneDriveDrive value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(OneDriveDrive value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, OneDriveDrive value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(OneDriveDrive value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  public void CopyTo(OneDriveDrive[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<OneDriveDrive> GetEnumerator()
  {
    return new OneDriveDriveEnumerator(m_List.GetEnumerator(), Wrap);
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
    if (o is OneDriveDrive)
      return o;
    return new OneDriveDrive((BlobStorage.DriveInfo)o);
  }

  private static object Unwrap(object o)
  {
    if (o is BlobStorage.DriveInfo)
      return o;
    return ((OneDriveDrive)o).Unwrap();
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

  public void AddRange(OneDriveDriveList coll)
  {
    foreach (OneDriveDrive v in coll)
    {
      Add((OneDriveDrive)v.Clone());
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

  public OneDriveDrive this[int index]  {
    get {
      return (OneDriveDrive)WrapHelper(m_List[index]);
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
    return new OneDriveDriveList(list, readOnly);
  }
}
}
