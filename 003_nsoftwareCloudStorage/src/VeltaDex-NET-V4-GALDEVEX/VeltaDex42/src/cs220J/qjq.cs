/*
 * Holds plain value records and turns list and transfer events from several client types into
 * calls on a YYm target. YXU, YXh, YXi and YXn keep strings in XOs fields beside numbers and
 * flags, reset them through one method and clone shallowly. YXV forwards events to T. Each of its
 * subclasses is paired with one client type and turns that client's list events into T.e(name,
 * isFolder, size, modified, extra) calls. YYC exposes container and blob operations through
 * remote-path methods, and it raises its M flag around internal lookups so that YXq drops the list
 * events those lookups produce.
 */
namespace cs220J
{
  using System;

  /// <summary>
  /// Nine XOs-backed strings, one long in longValue1, two ints and two more longs, each with a
  /// reader and a writer method. Readers and writers don't pair by letter: U() reads text5 while
  /// U(string) writes text3, so match them by field when changing callers.
  /// </summary>
  internal sealed class YXU
    : System.ICloneable
  {
    internal static byte[] D;
    XOs text1 = new XOs(), text2 = new XOs(), text3 = new XOs(), text4 = new XOs(), text5 =
      new XOs(), text6 = new XOs(), text7 = new XOs(), text8 = new XOs(), text9 = new XOs();
    private long longValue1;
    private int intValue1, intValue2;
    private long longValue2, longValue3;
    /// <summary>
    /// Runs M() so a new instance starts in the same state that a reset leaves.
    /// </summary>
    public YXU() { M(); }
    /// <summary>
    /// Zeroes all five numeric fields and calls d() on each of the nine XOs fields; the overload
    /// M(string) is unrelated and writes text2.
    /// </summary>
    public void M()
    {
      longValue1 = 0;
      intValue1 = 0;
      intValue2 = 0;
      longValue2 = 0;
      longValue3 = 0;

      text1.d();
      text2.d();
      text3.d();
      text4.d();
      text5.d();
      text6.d();
      text7.d();
      text8.d();
      text9.d();
    }
    public string l() { return text1.f(); }
    public void Q(string value) { text1.p(value); }
    public string S() { return text2.f(); }
    public void M(string value) { text2.p(value); }
    public string n() { return text3.f(); }
    public void U(string value) { text3.p(value); }
    public string b() { return text4.f(); }
    public void O(string value) { text4.p(value); }
    public string U() { return text5.f(); }
    public void f(string value) { text5.p(value); }
    public long d() { return longValue1; }
    public void c(long value) { longValue1 = value; }
    public string p() { return text6.f(); }
    public void e(string value) { text6.p(value); }
    public string T() { return text7.f(); }
    public void n(string value) { text7.p(value); }
    public string j() { return text8.f(); }
    public void T(string value) { text8.p(value); }
    public int O() { return intValue1; }
    public void W(int value) { intValue1 = value; }
    public int i() { return intValue2; }
    public void b(int value) { intValue2 = value; }
    public string r() { return text9.f(); }
    public void d(string value) { text9.p(value); }
    public long X() { return longValue2; }
    public void X(long value) { longValue2 = value; }
    public long FM() { return longValue3; }
    public void p(long value) { longValue3 = value; }
    /// <summary>
    /// MemberwiseClone copies field references, so the clone shares the same nine XOs objects with
    /// the original while the numbers are copied by value; a change made through a shared XOs
    /// object shows in both.
    /// </summary>
    public object Clone() { return MemberwiseClone(); }
  }

  /// <summary>
  /// Six XOs strings and two ints; only text4, text1 and text2 take part in matching through X.
  /// </summary>
  internal sealed class YXh
    : System.ICloneable
  {
    /// <summary>
    /// Shallow like YXU.Clone: the copy holds the same six XOs objects as this instance.
    /// </summary>
    public object Clone() { return MemberwiseClone(); }
    XOs text1 = new XOs(), text2 = new XOs(), text3 = new XOs(), text4 = new XOs(), text5 =
      new XOs(), text6 = new XOs();
    private int intValue1;
    private int intValue2;
    /// <summary>
    /// Starts from the state that b() leaves.
    /// </summary>
    public YXh() { b(); }
    public void b()
    {
      intValue1 = 0;
      intValue2 = 0;

      text1.d();
      text2.d();
      text3.d();
      text4.d();
      text5.d();
      text6.d();
    }
    // An empty value matches anything.
    internal bool X(string first, string second, string third)
    {
      bool matches;
      // The tests run in a fixed order: text4 against first, then text1 against second, then text2
      // against third. The first failing test yields false without evaluating the rest, and a
      // field whose V() is 0 skips its bb call.
      if (text4.V() == 0 || text4.bb(first))
      {
        if (text1.V() == 0 || text1.bb(second))
        {
          if (text2.V() == 0 || text2.bb(third))
            matches = true;
          else
            matches = false;
        }
        else
        {
          matches = false;
        }
      }
      else
      {
        matches = false;
      }
      return matches;
    }
    /// <summary>
    /// As in YXU, reader and writer names don't pair: W() reads text1 but W(string) writes text2,
    /// and p() reads text6 while p(string) writes text4.
    /// </summary>
    public string W() { return text1.f(); }
    public void U(string value) { text1.p(value); }
    public string k() { return text2.f(); }
    public void W(string value) { text2.p(value); }
    public int i() { return intValue1; }
    public void V(int value) { intValue1 = value; }
    public string Q() { return text3.f(); }
    public void H(string value) { text3.p(value); }
    public string j() { return text4.f(); }
    public void p(string value) { text4.p(value); }
    public string S() { return text5.f(); }
    public void Q(string value) { text5.p(value); }
    public string p() { return text6.f(); }
    public void O(string value) { text6.p(value); }
    public int e() { return intValue2; }
    public void i(int value) { intValue2 = value; }
  }

  /// <summary>
  /// Twenty-one XOs strings plus three ints, three flags and one long, each with a reader and a
  /// writer; pJ and Clone are the two ways to duplicate an instance.
  /// </summary>
  internal sealed class YXi
    : System.ICloneable
  {
    XOs
      text1 = new XOs(),
      text2 = new XOs(),
      text3 = new XOs(),
      text4 = new XOs(),
      text5 = new XOs(),
      text6 = new XOs(),
      text7 = new XOs(),
      text8 = new XOs(),
      text9 = new XOs(),
      text10 = new XOs(),
      text11 = new XOs(),
      text12 = new XOs(),
      text13 = new XOs(),
      text14 = new XOs(),
      text15 = new XOs(),
      text16 = new XOs(),
      text17 = new XOs(),
      text18 = new XOs(),
      text19 = new XOs(),
      text20 = new XOs(),
      text21 = new XOs();
    private int intValue1;
    private bool flag1, flag2;
    private long longValue1;
    private int intValue2;
    private bool flag3;
    private int intValue3;
    public YXi() { b(); }
    /// <summary>
    /// Resets the seven scalar fields to zero or false and calls d() on all twenty-one XOs fields;
    /// b(string) is a different member that writes text4.
    /// </summary>
    public void b()
    {
      intValue1 = 0;
      flag1 = false;
      flag2 = false;
      longValue1 = 0;
      intValue2 = 0;
      flag3 = false;
      intValue3 = 0;

      text1.d();
      text2.d();
      text3.d();
      text4.d();
      text5.d();
      text6.d();
      text7.d();
      text8.d();
      text9.d();
      text10.d();
      text11.d();
      text12.d();
      text13.d();
      text14.d();
      text15.d();
      text16.d();
      text17.d();
      text18.d();
      text19.d();
      text20.d();
      text21.d();
    }
    /// <summary>
    /// Reader and writer letters differ per field: i() reads text3 while i(string) writes text2,
    /// and p() reads text7 while p(string) writes text1. pJ pairs them by field, not by letter.
    /// </summary>
    public string W() { return text1.f(); }
    public void p(string value) { text1.p(value); }
    public string k() { return text2.f(); }
    public void i(string value) { text2.p(value); }
    public string i() { return text3.f(); }
    public void H(string value) { text3.p(value); }
    public string Q() { return text4.f(); }
    public void b(string value) { text4.p(value); }
    public string j() { return text5.f(); }
    public void d(string value) { text5.p(value); }
    public string S() { return text6.f(); }
    public void M(string value) { text6.p(value); }
    public string p() { return text7.f(); }
    public void n(string value) { text7.p(value); }
    public string e() { return text8.f(); }
    public void V(string value) { text8.p(value); }
    public string M() { return text9.f(); }
    public void U(string value) { text9.p(value); }
    public string d() { return text10.f(); }
    public void r(string value) { text10.p(value); }
    public string z() { return text11.f(); }
    public void e(string value) { text11.p(value); }
    public string bu() { return text12.f(); }
    public void k(string value) { text12.p(value); }
    public string bb() { return text13.f(); }
    public void T(string value) { text13.p(value); }
    public string bC() { return text14.f(); }
    public void Q(string value) { text14.p(value); }
    public string bh() { return text15.f(); }
    public void z(string value) { text15.p(value); }
    public string bW() { return text16.f(); }
    public void pg(string value) { text16.p(value); }
    public int bk() { return intValue1; }
    public void pp(int value) { intValue1 = value; }
    public bool bi() { return flag1; }
    public void pi(bool value) { flag1 = value; }
    public string bo() { return text17.f(); }
    public void pH(string value) { text17.p(value); }
    public string bv() { return text18.f(); }
    public void pA(string value) { text18.p(value); }
    public bool bQ() { return flag2; }
    public void pb(bool value) { flag2 = value; }
    public long bN() { return longValue1; }
    public void pd(long value) { longValue1 = value; }
    public int bF() { return intValue2; }
    public void pM(int value) { intValue2 = value; }
    public string bj() { return text19.f(); }
    public void pn(string value) { text19.p(value); }
    public bool bS() { return flag3; }
    public void pV(bool value) { flag3 = value; }
    public string bg() { return text20.f(); }
    public void pC(string value) { text20.p(value); }
    public int bp() { return intValue3; }
    public void pF(int value) { intValue3 = value; }
    public string be() { return text21.f(); }
    public void pw(string value) { text21.p(value); }
    /// <summary>
    /// Shallow copy: the twenty-one XOs objects are shared with the clone, unlike the
    /// value-by-value copy in pJ.
    /// </summary>
    public object Clone() { return MemberwiseClone(); }
    // Copies every value from another instance.
    public void pJ(YXi source)
    {
      // Each of the 28 fields is read from source and written through this instance's own setter.
      // Unlike Clone, this instance keeps its own XOs objects and only the values move across. A
      // field added to the class has to be added here as well.
      p(source.W());
      i(source.k());
      H(source.i());
      b(source.Q());
      d(source.j());
      M(source.S());
      n(source.p());
      V(source.e());
      U(source.M());
      r(source.d());
      e(source.z());
      k(source.bu());
      T(source.bb());
      Q(source.bC());
      z(source.bh());
      pg(source.bW());
      pp(source.bk());
      pi(source.bi());
      pH(source.bo());
      pA(source.bv());
      pb(source.bQ());
      pd(source.bN());
      pM(source.bF());
      pn(source.bj());
      pV(source.bS());
      pC(source.bg());
      pF(source.bp());
      pw(source.be());
    }
  }

  /// <summary>
  /// Has no setters: values arrive only through the five-argument constructor and are read back
  /// through U, W, V, H and p.
  /// </summary>
  internal sealed class YXn
    : System.ICloneable
  {
    XOs text1 = new XOs(), text2 = new XOs(), text3 = new XOs();
    private long number;
    private bool flag;
    /// <summary>
    /// Leaves the three XOs fields as their initializers created them; only flag and number are
    /// set.
    /// </summary>
    public YXn() { flag = false; number = 0; }
    /// <summary>
    /// Arguments map as first to text1, second to text2, isSet to flag, amount to number and third
    /// to text3, and they are read back by U, W, H, V and p respectively.
    /// </summary>
    public YXn(string first, string second, bool isSet, long amount, string third)
    {
      text1.p(first);
      text2.p(second);
      flag = isSet;
      number = amount;
      text3.p(third);
    }
    public string U() { return text1.f(); }
    public string W() { return text2.f(); }
    public long V() { return number; }
    public bool H() { return flag; }
    public string p() { return text3.f(); }
    public object Clone() { return MemberwiseClone(); }
  }

  /// <summary>
  /// Base for the event adapters: every Fire method does nothing when T is null, and the subclasses
  /// add only an Nx override, a client setter and their own list handlers.
  /// </summary>
  internal abstract class YXV
  {
    protected internal YYm T;
    public YXV(YYm target) { T = target; }
    /// <summary>
    /// The base answer is false, so transfer events pass. Each subclass here returns true when its
    /// client is set and the client's bC() is false, and that silences start, end and transfer-data
    /// events.
    /// </summary>
    protected internal virtual bool Nx() { return false; }
    public void FireEndTransfer(int direction)
    {
      // Start, end and transfer-data events are the only ones gated by Nx; error, log, progress
      // and SSL events reach T whenever it is set.
      if (T != null && !Nx())
        T.bL(direction);
    }
    public void FireError(int code, string description)
    {
      if (T != null)
        T.W(code, description);
    }
    /// <summary>
    /// Has no body, so fragment events are dropped and interrupt is left as the caller passed it.
    /// </summary>
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
    {
    }
    public void FireHeader(string field, string value)
    {
    }
    public void FireLog(int level, string message, string logType)
    {
      if (T != null)
        T.U(level, message, logType);
    }
    public void FireProgress(int direction, long transferred, long total, int percent)
    {
      // Calls the four-argument W overload on T, which is distinct from the two-argument W used by
      // FireError.
      if (T != null)
        T.W(direction, transferred, total, percent);
    }
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string
      status, bool[] accept)
    {
      // The same accept array object is handed to T.r, so any value T.r writes into it is seen by
      // the caller.
      if (T != null)
        T.r(certEncoded, certSubject, certIssuer, status, accept);
    }
    public void FireSSLStatus(string message)
    {
      if (T != null)
        T.bM(message);
    }
    public void FireStartTransfer(int direction)
    {
      if (T != null && !Nx())
        T.bd(direction);
    }
    public void FireTransfer(int direction, long transferred, int percent, byte[] data)
    {
      if (T != null && !Nx())
        T.S(direction, transferred, percent, data);
    }
  }

  /// <summary>
  /// Adapter for a YYC client, set through p. Blob and prefix names are reported relative to the
  /// client's GI() root, and containers are reported as folders.
  /// </summary>
  internal sealed class YXq
    : YXV, YdU, YEK, XUY
  {
    private YYC client;
    public YXq(YYm target) : base(target) { }
    public void p(YYC value) { client = value; }
    protected internal override bool Nx()
    {
      return client != null && !client.bC();
    }
    public void FireBlobList(string name, string snapshot, int blobType, string contentType,
      long size, string eTag, string created, string modified, string extra, bool deleted, bool marker, int index)
    {
      // client is read here without a null check, so p must have been called before blob events
      // arrive. While client.M is true, as during YYC.BlobExists and the listing inside YYC.j, the
      // event is dropped.
      if (T != null && !client.M)
      {
        XOs root = new XOs();
        root.p(client.GI());

        // Don't return the root prefix itself.
        if (root.bb(name))
          return;

        // A name ending in "/" is reported as a folder; for example "docs/" gives folder true and
        // is passed to XOV.H with 0 and 4. Any other name is a file and skips XOV.H.
        bool folder = name.EndsWith("/", System.StringComparison.Ordinal);
        if (folder)
          name = XOV.H(name, 0, name.Length - 1);

        // Remove the root prefix.
        if (root.V() > 0
            && name.StartsWith(root.f(), System.StringComparison.Ordinal))
          name = XOV.oA(name, root.V());

        // Size and modified are forwarded and the extra slot is an empty string; snapshot, content
        // type, eTag and the remaining arguments are not used.
        T.e(name, folder, size, modified, "");
      }
    }
    // Needed for the interface only.
    public void FireBlockList
      (string blockId, int blockType, int size)
    {
    }
    public void FireContainerList(string name, string modified, string eTag,
      bool locked, int index)
    {
      // Containers are folders with size 0. Unlike the blob and prefix handlers, this one checks
      // neither client.M nor the GI() root.
      if (T != null)
        T.e(name, true, 0, modified, "");
    }
    // Needed for the interface only.
    public void FireMetadataList(string name, string container, string key, string value,
      string extra)
    {
    }
    /// <summary>
    /// Same root filtering and folder detection as FireBlobList, but size is 0 and modified is
    /// empty because the event carries neither.
    /// </summary>
    public void FirePrefixList(string prefix)
    {
      if (T != null && !client.M)
      {
        XOs root = new XOs();
        root.p(client.GI());

        // Don't return the root prefix itself.
        if (root.bb(prefix))
          return;

        bool folder = prefix.EndsWith("/", System.StringComparison.Ordinal);
        if (folder)
          prefix = XOV.H(prefix, 0, prefix.Length - 1);

        // Remove the root prefix.
        if (root.V() > 0
            && prefix.StartsWith(root.f(), System.StringComparison.Ordinal))
          prefix = XOV.oA(prefix, root.V());

        T.e(prefix, folder, 0, "", "");
      }
    }
  }

  /// <summary>
  /// Adapter for a YYs client, set through b. List events are dropped while the client's B flag is
  /// up, and YYs raises that flag around FileExists.
  /// </summary>
  internal sealed class YXz
    : YXV, Ydh, YEK, XUY
  {
    private YYs client;
    public YXz(YYm target) : base(target) { }
    public void b(YYs value) { this.client = value; }
    protected internal override bool Nx()
    {
      return this.client != null && !this.client.bC();
    }
    public void FireResourceList(string name, string path, string info, int resourceType,
      string attributes, long size, string modified)
    {
      // resourceType 1 is reported as a folder and any other value as a file; the modified
      // argument is not forwarded, so T receives an empty string.
      if (T != null && !this.client.B)
        T.e(name, resourceType == 1, size, "", "");
    }
    public void FireShareList(string name, string info1, string info2, int quota)
    {
      // Shares always appear as folders with size 0.
      if (T != null && !this.client.B)
        T.e(name, true, 0, "", "");
    }
  }

  /// <summary>
  /// Adapter for a YYK client, set through f. Bucket and file events are dropped while qkp is true,
  /// which YYK.i sets around its bucket-id lookup.
  /// </summary>
  internal sealed class YYE
    : YXV, Ydi, YEK, XUY
  {
    private YYK client;
    public YYE(YYm target) : base(target) { }
    public void f(YYK value) { client = value; }
    protected internal override bool Nx()
    {
      return client != null && !client.bC();
    }
    public void FireAppKeyList(string keyId, string keyName, string capabilities, string
      buckets, string prefix, long expiration)
    {
    }
    public void FireBucketList(string id, string name, string bucketType, long revision)
    {
      if (T != null && !client.qkp)
        T.e(name, true, 0, "", "");
    }
    public void FireFileList(string id, string name, string bucketId, long size,
      string contentType, long uploaded, long extra, string action, string hash)
    {
      if (T != null && !client.qkp)
      {
        XOs root = new XOs();
        root.p(client.FU());

        // Don't return the root prefix itself.
        if (root.bb(name))
          return;

        // Folder status comes from action equalling "folder", compared ordinally and
        // case-sensitively, not from a trailing slash. A file whose name ends in "/" keeps that
        // slash.
        bool folder = action.Equals("folder");
        if (folder && name.EndsWith("/", System.StringComparison.Ordinal))
          name = XOV.H(name, 0, name.Length - 1);

        // Remove the root prefix.
        if (root.V() > 0
            && name.StartsWith(root.f(), System.StringComparison.Ordinal))
          name = XOV.oA(name, root.V());

        // The uploaded timestamp goes through YYK.U, which gives an empty string for 0.
        T.e(name, folder, size, client.U(uploaded), "");
      }
    }
    public void FireMetadataList(string fileId, string name, string key, string value)
    {
    }
    public void FirePartList(int partNumber, string fileId, long size, long uploaded, string hash)
    {
    }
  }

  /// <summary>
  /// Adapter for a YYU client, set through U; resource events are dropped while qkr is true, and
  /// resourceType 1 means folder.
  /// </summary>
  internal sealed class YYX
    : YXV, Ydn, YEK, XUY
  {
    private YYU client;
    public YYX(YYm target) : base(target) { }
    public void U(YYU value) { client = value; }
    protected internal override bool Nx()
    {
      return client != null && !client.bC();
    }
    public void FireMetadataList(string id, string name, int index, string
      key, string value, string scope)
    {
    }
    public void FireResourceList(string id, string name, string path,
      int resourceType, string created, string modified, long size, string owner, string parentId, string info
      , bool locked, string extra)
    {
      if (T != null && !client.qkr)
        T.e(name, resourceType == 1, size, modified, "");
    }
  }

  /// <summary>
  /// Adapter for a YYh client, set through U. It has no suppression flag, so every resource event
  /// reaches T whenever T is set.
  /// </summary>
  internal sealed class YYp
    : YXV, Ydr, YEK, XUY
  {
    private YYh client;
    public YYp(YYm target) : base(target) { }
    public void U(YYh value) { client = value; }
    protected internal override bool Nx()
    {
      return client != null && !client.bC();
    }
    public void FireResourceList(string id, string name, string path, int resourceType, string modified, long size,
      int index, string revision, string hash, bool shared)
    {
      if (T != null)
        T.e(name, resourceType == 1, size, modified, "");
    }
    public void FireSharedLinkList(string id, string name, string path
      , string url, int access, int visibility, string expiration)
    {
    }
  }

  /// <summary>
  /// Adapter for a YYi client, set through b. Only resource events are forwarded, and each carries
  /// a normalized name from the client as the extra value.
  /// </summary>
  internal sealed class YYd
    : YXV, Ydj, YEK, XUY
  {
    private YYi client;
    public YYd(YYm target) : base(target) { }
    public void b(YYi value) { client = value; }
    protected internal override bool Nx()
    {
      return client != null && !client.bC();
    }
    public void FireChangeList(string id, string fileId, bool removed, string
      changed, int changeType)
    {
    }
    public void FirePermissionList(string id, int role, int permissionType, string
      email, string domain, bool deleted)
    {
    }
    public void FireResourceList(string id, string name, string mimeType,
      string description, int resourceType, string created, string owner, string modified, long size, bool trashed)
    {
      if (T != null && !client.B)
      {
        // The key indexes the last entry of client.G(): with 3 entries it reads
        // NormalizedFileName[2], and with none it reads NormalizedFileName[-1].
        string
          normalizedName = client.Fh("NormalizedFileName[" + (client.G().Count - 1).ToString() + "]");

        T.e(name, resourceType == 1, size, modified, normalizedName);
      }
    }
    public void FireSharedDriveList(string id, string name, string
      created, bool hidden, int index, int count)
    {
    }
  }

  /// <summary>
  /// Splits a remote path into a container part and a path inside it with Xzq.U, selects the
  /// container, then calls one base operation.
  /// </summary>
  internal sealed class YYC
    : YEm
  {
    public bool M;                   // Set while events from internal lookups are to be ignored.
    public YYC(object owner, object exceptionStore) : base(owner, exceptionStore) { M = false; }
    /// <summary>
    /// A normal return from FT counts as existence and any XOr from it as absence. M is raised
    /// around the call so that YXq drops events FT may raise, and it is cleared after the XOr is
    /// handled. Exception types other than XOr propagate.
    /// </summary>
    private bool BlobExists(string name)
    {
      bool exists = false;
      try
      {
        M = true;
        FT(name);
        exists = true;
      }
      catch (XOr)
      {
      }
      M = false;
      return exists;
    }
    /// <summary>
    /// Operations that go through here fail with 604 on an empty container part before any base
    /// call.
    /// </summary>
    private void SelectContainer(XOs container)
    {
      if (container.V() == 0)
        throw new XOr(604, "RemotePath must be specified.");

      p(container.f());
    }
    /// <summary>
    /// Works on a single item: the path part must be non-empty, and the base p is called with a
    /// second argument of 0.
    /// </summary>
    public void k(string remotePath)
    {
      XOs container = new XOs(), path = new XOs();
      Xzq.U(remotePath, container, path, true);
      SelectContainer(container);

      if (path.V() == 0)
        throw new XOr(604, "Invalid file name.");

      p(path.f(), 0);
    }
    public void i(string remotePath)
    {
      XOs container = new XOs(), path = new XOs();
      Xzq.U(remotePath, container, path, true);
      SelectContainer(container);
      if (path.V() == 0)
        throw new XOr(604, "Invalid file name.");

      Fp(path.f());
    }
    public void U(string remotePath, bool recursive)
    {
      XOs container = new XOs(), path = new XOs();
      Xzq.U(remotePath, container, path, true);
      // With no container part, the loop calls GT until X(base.M()) returns 0 or less. The method
      // then returns without touching the filter state below.
      if (container.V() == 0)
      {
        do
        {
          GT();
        }
        while (((XOh) this).X(base.M()) > 0);
        return;
      }

      p(container.f());

      // Non-recursive listing calls U("/") before the loop; recursive listing skips that call.
      if (!recursive)
      {
        U("/");
      }

      if (path.V() > 0)
      {
        // Make sure filter path ends in a slash.
        if (!path.bh("/"))
        {
          path.b("/");
        }

        // X and Fn(true) are set only when a path part exists, but Fn(false) is still applied in
        // the finally either way.
        X(path.f());
        Fn(true);
      }
      try
      {
        // Gl runs at least once and repeats while X(k()) is positive.
        do
        {
          Gl();
        }
        while (((XOh) this).X(k()) > 0);
      }
      finally
      {
        // Resets U, X and Fn even when listing throws, so the next call does not inherit the
        // values this one set.
        U("");
        X("");
        Fn(false);
      }
    }
    public void Q(string remotePath)
    {
      XOs container = new XOs(), path = new XOs();
      Xzq.U(remotePath, container, path, true);
      SelectContainer(container);
      // An empty path part calls GN. Otherwise the path gets a trailing slash and is passed to V
      // with 0 and -1, the same call S uses for uploads.
      if (path.V() == 0)
        GN();
      else
      {
        if (!path.bh("/"))
        {
          path.b("/");
        }
        V(path.f(), 0, -1);
      }
    }
    public void j(string remotePath)
    {
      XOs container = new XOs(), path = new XOs();
      Xzq.U(remotePath, container, path, true);
      SelectContainer(container);

      // An empty path part calls GE. Otherwise the entries under the path are listed, each is
      // passed to p(name, 0) as k does for one item, and the path itself goes last.
      if (path.V() == 0)
      {
        GE();
      }
      else
      {
        if (!path.bh("/"))
        {
          path.b("/");
        }

        // M stays true through the listing so that YXq does not forward these entries to T; the
        // finally clears M and X even if listing fails.
        M = true;
        try
        {
          X(path.f());
          do
          {
            Gl();
          }
          while (((XOh) this).X(k()) > 0);
        }
        finally
        {
          M = false;
          X("");
        }

        string name = null;
        // Entries come from Q() as YEF items. Any name for which path.bb returns true is skipped
        // in the loop, because the path itself is handled after it.
        for (int index = 0; index < Q().Count; index++)
        {
          name = ((YEF) Q()[index]).Ju();
          if (!path.bb(name))
          {
            p(name, 0);
          }
        }

        p(path.f(), 0);
      }
    }
    public void S(string remotePath)
    {
      XOs container = new XOs(), path = new XOs();
      Xzq.U(remotePath, container, path, true);
      SelectContainer(container);

      if (path.V() == 0)
        throw new XOr(604, "Cannot upload files to the root of an" + " AzureBlob account.");

      // When qbn is true, short-circuiting skips BlobExists and V runs directly. When qbn is
      // false, an existing blob makes the call fail with 608 before V.
      if (!qbn && BlobExists(path.f()))
        throw new XOr(608, "Item with the same name already exists.");

      V(path.f(), 0, -1);
    }
  }
}
