using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Googledrive permissions as the engine lists them (the component adds to it before UpdatePermissions).
/// </summary>
public sealed class GDrivePermissionList : System.ICloneable, System.Collections.Generic.IList<GDrivePermission>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal GDrivePermissionList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(GDrivePermission value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(GDrivePermission value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(GDrivePermission value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, GDrivePermission value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(GDrivePermission value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  public void CopyTo(GDrivePermission[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<GDrivePermission> GetEnumerator()
  {
    return new GDrivePermissionEnumerator(m_List.GetEnumerator(), Wrap);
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
    if (o is GDrivePermission)
      return o;
    if (o is BlobStorage.MediaInfo)
      return new GDrivePermission((BlobStorage.MediaInfo)o);
    return new GDrivePermission((BlobStorage.PermissionItem)o);
  }

  private static object Unwrap(object o)
  {
    if (o is BlobStorage.PermissionItem || o is BlobStorage.MediaInfo)
      return o;
    return ((GDrivePermission)o).Unwrap();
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

  public void AddRange(GDrivePermissionList coll)
  {
    foreach (GDrivePermission v in coll)
    {
      Add((GDrivePermission)v.Clone());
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

  public GDrivePermission this[int index]  {
    get {
      return (GDrivePermission)WrapHelper(m_List[index]);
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
    return new GDrivePermissionList(list, readOnly);
  }
}
}
