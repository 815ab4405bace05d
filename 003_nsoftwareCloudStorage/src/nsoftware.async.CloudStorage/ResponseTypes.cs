using System;
using System.Threading.Tasks;
using System.ComponentModel;
using nsoftware.CloudStorage;

namespace nsoftware.async.CloudStorage {
/// <summary>
/// Typed view over a list of native site objects. Items are stored unwrapped and wrapped again on
/// every read. The readOnly flag is enforced only by this class, not by the underlying list.
/// </summary>
public sealed class SharePointSiteList : System.ICloneable, System.Collections.Generic.IList<SharePointSite>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal SharePointSiteList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(SharePointSite value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    // Stores the native object that the wrapper holds, not the wrapper passed in.
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(SharePointSite value)
  {
    // Comparison runs on the native objects, not on the wrappers.
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(SharePointSite value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, SharePointSite value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(SharePointSite value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    // Checked first because the non-generic Remove returns nothing; the result tells whether the
    // item was present before removal.
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  /// <summary>
  /// Items from GetEnumerator are already wrapped, and Wrap passes them through unchanged. Copying
  /// stops when the array is full, so further items are skipped without an exception.
  /// </summary>
  public void CopyTo(SharePointSite[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<SharePointSite> GetEnumerator()
  {
    return new SharePointSiteEnumerator(m_List.GetEnumerator(), Wrap);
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
    // Enumerates the raw list and wraps each item; it stops at the end of the array in the same
    // way.
    System.Collections.IEnumerator ie = m_List.GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  /// <summary>
  /// An object that is neither a SharePointSite nor the native type fails the cast with
  /// InvalidCastException.
  /// </summary>
  private static object Wrap(object o)
  {
    if (o is SharePointSite)
      return o;
    // Every read builds a new wrapper, so two reads of one index return different instances.
    return new SharePointSite((BlobStorage.NativeSharePointSite)o);
  }

  /// <summary>
  /// Mirror of Wrap: native objects pass through, and anything else must be a SharePointSite.
  /// </summary>
  private static object Unwrap(object o)
  {
    if (o is BlobStorage.NativeSharePointSite)
      return o;
    return ((SharePointSite)o).Unwrap();
  }

  /// <summary>
  /// Null entries stay null in both directions, so nulls can be stored and read back.
  /// </summary>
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

  /// <summary>
  /// Each element is cloned before Add, so the two lists share no items. Add throws on the first
  /// element if this list is read-only.
  /// </summary>
  public void AddRange(SharePointSiteList coll)
  {
    foreach (SharePointSite v in coll)
    {
      Add((SharePointSite)v.Clone());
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

  /// <summary>
  /// Reflects only this wrapper's flag; IsFixedSize and IsSynchronized come from the underlying
  /// list.
  /// </summary>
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

  public SharePointSite this[int index]  {
    get {
      return (SharePointSite)WrapHelper(m_List[index]);
    }
    set {
      if (readOnly)
        throw new System.NotSupportedException("Operation prohibited: list is read-only.");
      m_List[index] = UnwrapHelper(value);
    }
  }

  /// <summary>
  /// The non-generic path uses the shared wrapping enumerator with the same Wrap, so both
  /// enumerations yield the same wrapper type.
  /// </summary>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    return new BlobStorage.WrappingEnumerator(m_List.GetEnumerator(), Wrap);
  }

  /// <summary>
  /// Deep copy into a new ObjectList; the copy keeps the source's read-only flag.
  /// </summary>
  public object Clone()
  {
    BlobStorage.ObjectList list = new BlobStorage.ObjectList();
    for (int i = 0; i < Count; i++) {
      list.Add(UnwrapHelper(this[i].Clone()));
    }
    return new SharePointSiteList(list, readOnly);
  }
}
/// <summary>
/// Wraps each element only when Current is read; MoveNext and Reset go straight to the underlying
/// enumerator.
/// </summary>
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
    // After Dispose the enumerator cannot be used again: MoveNext, Reset and Current throw
    // NullReferenceException.
    m_Enumerator = null;
  }
}


/// <summary>
/// Wrapper over a native bucket compliance object. Every property call goes to that object, and a
/// MailException from it is rethrown as CloudStorageException.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class WasabiBucketCompliance : System.ICloneable, System.IDisposable, BlobStorage.IDescriptiveObject {
  private BlobStorage.NativeBucketCompliance obj = null;
  public WasabiBucketCompliance()
  {
    obj = new BlobStorage.NativeBucketCompliance();
  }

  public WasabiBucketCompliance(string status, string lockTime, int retentionDays, string conditionalHold, string deleteAfterRetention)
  {
    obj = new BlobStorage.NativeBucketCompliance(status, lockTime, retentionDays, conditionalHold, deleteAfterRetention);
  }

  /// <summary>
  /// Keeps the given native object without copying. A wrapper built by a list read therefore shares
  /// state with the stored element, and setting a property through it changes that element.
  /// </summary>
  internal WasabiBucketCompliance(BlobStorage.NativeBucketCompliance obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.NativeBucketCompliance Unwrap()
  {
    return obj;
  }

  /// <summary>
  /// DefaultValue only tells designers and serializers the default; it does not initialise the
  /// property.
  /// </summary>
  [DefaultValue("")]
  public string ConditionalHold
  {
    get {
      try {
        return obj.H();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.U(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  [DefaultValue("")]
  public string DeleteAfterRetention
  {
    get {
      try {
        return obj.Q();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.y(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  /// <summary>
  /// Read-only: there is no setter.
  /// </summary>
  [DefaultValue("")]
  public string IsLocked
  {
    get {
      try {
        return obj.a();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  [DefaultValue("")]
  public string LockTime
  {
    get {
      try {
        return obj.r();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.P(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  /// <summary>
  /// -1 is the designer default only; the value actually read comes from the native object.
  /// </summary>
  [DefaultValue(-1)]
  public int RetentionDays
  {
    get {
      try {
        return obj.D();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.e(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  [DefaultValue("")]
  public string Status
  {
    get {
      try {
        return obj.V();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.a(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  /// <summary>
  /// Disposes the native object, which may be shared with a list element when this wrapper came
  /// from a list read. Afterwards obj is null, so property calls throw NullReferenceException
  /// rather than CloudStorageException.
  /// </summary>
  public void Dispose()
  {
    if (obj != null && obj is System.IDisposable) {
      ((System.IDisposable)obj).Dispose();
    }
    obj = null;
  }

  /// <summary>
  /// Clones the native object, so the copy does not share state with this instance.
  /// </summary>
  public object Clone()
  {
    return new WasabiBucketCompliance((BlobStorage.NativeBucketCompliance)(this.obj.Clone()));
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps()
  {
    // A native object that does not implement the interface reports no properties.
    if (obj is BlobStorage.IDescriptiveObject) {
      return ((BlobStorage.IDescriptiveObject)obj).GetDescriptiveProps();
    }
    return new string[0];
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize()
  {
    // A native object without the interface is never serialized.
    if (obj is BlobStorage.IDescriptiveObject) {
      return ((BlobStorage.IDescriptiveObject)obj).GetShouldSerialize();
    }
    return false;
  }
}

/// <summary>
/// Same design as SharePointSiteList, for bucket compliance objects; the readOnly flag is checked
/// only here.
/// </summary>
public sealed class WasabiBucketComplianceList : System.ICloneable, System.Collections.Generic.IList<WasabiBucketCompliance>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal WasabiBucketComplianceList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(WasabiBucketCompliance value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(WasabiBucketCompliance value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(WasabiBucketCompliance value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, WasabiBucketCompliance value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(WasabiBucketCompliance value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    // Checked first because the non-generic Remove returns nothing.
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  public void CopyTo(WasabiBucketCompliance[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    // Copying stops when the array is full, and the remaining items are skipped without an
    // exception.
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<WasabiBucketCompliance> GetEnumerator()
  {
    return new WasabiBucketComplianceEnumerator(m_List.GetEnumerator(), Wrap);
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
    if (o is WasabiBucketCompliance)
      return o;
    // The wrapper keeps the stored native object itself, so edits through a read item change the
    // list element.
    return new WasabiBucketCompliance((BlobStorage.NativeBucketCompliance)o);
  }

  private static object Unwrap(object o)
  {
    if (o is BlobStorage.NativeBucketCompliance)
      return o;
    return ((WasabiBucketCompliance)o).Unwrap();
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

  public void AddRange(WasabiBucketComplianceList coll)
  {
    foreach (WasabiBucketCompliance v in coll)
    {
      // Cloned so that the two lists do not share native objects.
      Add((WasabiBucketCompliance)v.Clone());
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

  public WasabiBucketCompliance this[int index]  {
    get {
      return (WasabiBucketCompliance)WrapHelper(m_List[index]);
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
    // Each element's Clone copies its native object, so the copy does not share items with the
    // source.
    BlobStorage.ObjectList list = new BlobStorage.ObjectList();
    for (int i = 0; i < Count; i++) {
      list.Add(UnwrapHelper(this[i].Clone()));
    }
    return new WasabiBucketComplianceList(list, readOnly);
  }
}
/// <summary>
/// Wraps lazily on Current; after Dispose, every member throws NullReferenceException.
/// </summary>
public class WasabiBucketComplianceEnumerator : System.Collections.Generic.IEnumerator<WasabiBucketCompliance>, System.Collections.IEnumerator {
  private BlobStorage.ObjectWrapper Wrap;
  private System.Collections.IEnumerator m_Enumerator = null;
  internal WasabiBucketComplianceEnumerator(System.Collections.IEnumerator enumerator, BlobStorage.ObjectWrapper wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o)
  {
    return o == null ? null : Wrap(o);
  }

  public WasabiBucketCompliance Current  {
    get {
      return (WasabiBucketCompliance)WrapHelper(m_Enumerator.Current);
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


/// <summary>
/// Same pattern as WasabiBucketCompliance, for one object's compliance settings.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class WasabiObjectCompliance : System.ICloneable, System.IDisposable, BlobStorage.IDescriptiveObject {
  private BlobStorage.NativeObjectCompliance obj = null;
  public WasabiObjectCompliance()
  {
    obj = new BlobStorage.NativeObjectCompliance();
  }

  public WasabiObjectCompliance(string retentionTime, string conditionalHold, string legalHold)
  {
    obj = new BlobStorage.NativeObjectCompliance(retentionTime, conditionalHold, legalHold);
  }

  /// <summary>
  /// Kept without copying, so a wrapper from a list read edits the stored element.
  /// </summary>
  internal WasabiObjectCompliance(BlobStorage.NativeObjectCompliance obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.NativeObjectCompliance Unwrap()
  {
    return obj;
  }

  [DefaultValue("")]
  public string ConditionalHold
  {
    get {
      try {
        return obj.CX();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.a(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  /// <summary>
  /// Read-only: there is no setter.
  /// </summary>
  [DefaultValue("")]
  public string Hash
  {
    get {
      try {
        return obj.CE();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  [DefaultValue("")]
  public string LegalHold
  {
    get {
      try {
        return obj.Cw();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.I(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  [DefaultValue("")]
  public string RetentionTime
  {
    get {
      try {
        return obj.CY();
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.T(value);
      }
      catch(BlobStorage.MailException ex) { throw new CloudStorageException(ex); }
    }
  }

  /// <summary>
  /// Disposes a native object that may be shared with a list element; afterwards property calls
  /// throw NullReferenceException.
  /// </summary>
  public void Dispose()
  {
    if (obj != null && obj is System.IDisposable) {
      ((System.IDisposable)obj).Dispose();
    }
    obj = null;
  }

  public object Clone()
  {
    return new WasabiObjectCompliance((BlobStorage.NativeObjectCompliance)(this.obj.Clone()));
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps()
  {
    if (obj is BlobStorage.IDescriptiveObject) {
      return ((BlobStorage.IDescriptiveObject)obj).GetDescriptiveProps();
    }
    return new string[0];
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize()
  {
    if (obj is BlobStorage.IDescriptiveObject) {
      return ((BlobStorage.IDescriptiveObject)obj).GetShouldSerialize();
    }
    return false;
  }
}

/// <summary>
/// Same design as SharePointSiteList, for object compliance items.
/// </summary>
public sealed class WasabiObjectComplianceList : System.ICloneable, System.Collections.Generic.IList<WasabiObjectCompliance>, System.Collections.IList {
  private System.Collections.IList m_List = null;
  private bool readOnly = false;
  internal WasabiObjectComplianceList(System.Collections.IList list, bool readOnly) {
    m_List = list;
    this.readOnly = readOnly;
  }

  public void Add(WasabiObjectCompliance value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Add(UnwrapHelper(value));
  }

  public bool Contains(WasabiObjectCompliance value)
  {
    return m_List.Contains(UnwrapHelper(value));
  }

  public int IndexOf(WasabiObjectCompliance value)
  {
    return m_List.IndexOf(UnwrapHelper(value));
  }

  public void Insert(int index, WasabiObjectCompliance value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    m_List.Insert(index, UnwrapHelper(value));
  }

  public bool Remove(WasabiObjectCompliance value)
  {
    if (readOnly)
      throw new System.NotSupportedException("Operation prohibited: list is read-only.");
    // Checked first because the non-generic Remove returns nothing.
    bool wasFound = m_List.Contains(UnwrapHelper(value));
    m_List.Remove(UnwrapHelper(value));
    return wasFound;
  }

  public void CopyTo(WasabiObjectCompliance[] array, int index)
  {
    System.Collections.IEnumerator ie = GetEnumerator();
    while(ie.MoveNext() && index < array.Length)
      array.SetValue(WrapHelper(ie.Current), index++);
  }

  public System.Collections.Generic.IEnumerator<WasabiObjectCompliance> GetEnumerator()
  {
    return new WasabiObjectComplianceEnumerator(m_List.GetEnumerator(), Wrap);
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
    if (o is WasabiObjectCompliance)
      return o;
    // Wraps the stored native object itself, not a copy.
    return new WasabiObjectCompliance((BlobStorage.NativeObjectCompliance)o);
  }

  private static object Unwrap(object o)
  {
    if (o is BlobStorage.NativeObjectCompliance)
      return o;
    return ((WasabiObjectCompliance)o).Unwrap();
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

  public void AddRange(WasabiObjectComplianceList coll)
  {
    foreach (WasabiObjectCompliance v in coll)
    {
      // Cloned so that the two lists do not share native objects.
      Add((WasabiObjectCompliance)v.Clone());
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

  public WasabiObjectCompliance this[int index]  {
    get {
      return (WasabiObjectCompliance)WrapHelper(m_List[index]);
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
    // The copy gets its own native objects and keeps the read-only flag.
    BlobStorage.ObjectList list = new BlobStorage.ObjectList();
    for (int i = 0; i < Count; i++) {
      list.Add(UnwrapHelper(this[i].Clone()));
    }
    return new WasabiObjectComplianceList(list, readOnly);
  }
}
public class WasabiObjectComplianceEnumerator : System.Collections.Generic.IEnumerator<WasabiObjectCompliance>, System.Collections.IEnumerator {
  private BlobStorage.ObjectWrapper Wrap;
  private System.Collections.IEnumerator m_Enumerator = null;
  internal WasabiObjectComplianceEnumerator(System.Collections.IEnumerator enumerator, BlobStorage.ObjectWrapper wrap) {
    m_Enumerator = enumerator;
    Wrap = wrap;
  }

  protected object WrapHelper(object o)
  {
    return o == null ? null : Wrap(o);
  }

  public WasabiObjectCompliance Current  {
    get {
      return (WasabiObjectCompliance)WrapHelper(m_Enumerator.Current);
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
} //end of namespace nsoftware.async.CloudStorage
