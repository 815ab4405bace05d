/*
 * Base client plumbing that tracks session deadlines, decides whether GUI-style event pumping is
 * used, answers string configuration options and records traffic as Expect-style script text.
 * StartTimer stamps StartTicks when a Timeout is set. WaitForTimeoutAsync turns that stamp into a
 * remaining budget, and PollAsync throws a timeout for a negative budget or otherwise yields and
 * checks for held errors. HandleOptionAsync reads or writes settings by key and passes unknown
 * keys to the base class. RecordData formats each chunk, and WriteRecording sends it to the file
 * and/or buffer set up by StartRecording; NativeInterop wraps native security and certificate
 * calls.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace BlobStorage {
  /// <summary>
  /// Settings exist both as fields and as Get/Set pairs; HandleOptionAsync goes through the pairs,
  /// so overrides of the virtual setters such as SetAbsoluteTimeout and SetLogLevel also see option
  /// changes.
  /// </summary>
  internal class ExpectClient : Defaults {
    internal ExpectClient(System.Object globalLockRef)
      : base(globalLockRef) {
      // GUI mode starts on only when the constructing thread has a SynchronizationContext; if
      // reading it throws, the static default is used, and a MailException from either setter is
      // swallowed so construction does not fail.
      try {
        try {
          SetGuiAvailable(System.Threading.SynchronizationContext.Current != null);
          return;
        }
        catch (Exception) {
        }

        SetGuiAvailable(defaultGuiAvailable);
      }
      catch (MailException) {
      }
    }

    internal void ResetState3() {
    }

    internal virtual void Release() {
    }

    protected internal bool UseDaemonThreads = true;
    internal static string[] ModeNames = new string[] { "CLIENT", "SERVER", "INFO" };
    protected internal void SetUseMasterThread(bool value) {
      useMasterThread = value;
    }

    protected internal bool GetUseMasterThread() {
      return useMasterThread;
    }

    protected internal bool SynchronizeEvents = false;
    protected internal void SetSynchronizeEvents(bool value) {
      SynchronizeEvents = value;
    }

    protected internal bool GetSynchronizeEvents() {
      return SynchronizeEvents;
    }

    protected internal TraceLog SessionLog = null;
    /// <summary>
    /// Scaled by TimeoutMultiplier before use; 0 means no deadline, because StartTimer then leaves
    /// StartTicks at 0.
    /// </summary>
    protected internal int Timeout = 0;
    public virtual int GetLogLevel() {
      return logLevel;
    }

    public virtual void SetLogLevel(int value) {
      logLevel = value;
    }

    /// <summary>
    /// Clock reading when the current deadline began; 0 means no deadline is running.
    /// </summary>
    protected internal long StartTicks = 0L;
    /// <summary>
    /// When true, RefreshTimer leaves the deadline alone, so incoming input does not extend it.
    /// </summary>
    protected internal bool AbsoluteTimeout = false;
    protected internal int TimeoutMultiplier = 1000;
    protected internal int InputCount = 0;
    /// <summary>
    /// Clock reading of the last input, or 0 while InputCount is 0.
    /// </summary>
    protected internal long LastInputTicks = 0L;
    private string debugName = null;
    [Conditional("DEBUG")]
    public void SetDebugName(String name) {
      if (debugName == null) {
        debugName = this.GetType().Name;
      }
    }

    /// <summary>
    /// Used only when the constructor's SynchronizationContext check throws.
    /// </summary>
    private static bool defaultGuiAvailable = true;
    public String GetThreadCulture() {
      return threadCulture;
    }

    public void SetThreadCulture(String value) {
      threadCulture = value;
    }

    public String GetThreadUiCulture() {
      return threadUiCulture;
    }

    public void SetThreadUiCulture(String value) {
      threadUiCulture = value;
    }

    protected internal Thread MasterThread = null;
    private ObjectList queuedObjects = new ObjectList();
    private bool useMasterThread = true;
    private bool guiAvailable = false;
    private bool useCustomEventQueue = true;
    private String threadCulture = "";
    private String threadUiCulture = "";
    private int logLevel = 1;
    /// <summary>
    /// Each known key is a read when the entry has only a key, returning the current value as text,
    /// and a write otherwise, after which an empty string is returned.
    /// </summary>
    protected internal async override System.Threading.Tasks.Task<string> HandleOptionAsync(ConfigEntry2 option) {
      if (option.MatchesKey("AbsoluteTimeout")) {
        if (option.IsKeyOnly()) {
          return GetAbsoluteTimeout().ToString() ?? "";
        }
        else {
          SetAbsoluteTimeout(option.AsBool());
        }
      }
      else if (option.MatchesKey("UseMasterThread")) {
        if (option.IsKeyOnly()) {
          return GetUseMasterThread().ToString() ?? "";
        }
        else {
          SetUseMasterThread(option.AsBool());
        }
      }
      else if (option.MatchesKey("SynchronizeEvents")) {
        if (option.IsKeyOnly()) {
          return GetSynchronizeEvents().ToString() ?? "";
        }
        else {
          SetSynchronizeEvents(option.AsBool());
        }
      }
      else if (option.MatchesKey("TimeoutInMilliseconds")) {
        if (option.IsKeyOnly()) {
          // Reports True only when the multiplier is 1, meaning Timeout is used directly in clock
          // units.
          return (TimeoutMultiplier == 1).ToString() ?? "";
        }
        else {
          // True makes Timeout count directly in clock units; false restores the factor of 1000.
          TimeoutMultiplier = (option.AsBool()) ? 1 : 1000;
        }
      }
      else if (option.MatchesKey("GuiAvailable")) {
        if (option.IsKeyOnly()) {
          return IsGuiAvailable().ToString() ?? "";
        }
        else {
          SetGuiAvailable(option.AsBool());
        }
      }
      else if (option.MatchesKey("RecordToFile")) {
        if (option.IsKeyOnly()) {
          return GetRecordFileName();
        }
        else {
          SetRecordFileName(option.Value());
        }
      }
      else if (option.MatchesKey("RecordToString")) {
        if (option.IsKeyOnly()) {
          // Returns everything captured so far, decoded as text, or an empty string when string
          // recording is off.
          return (RecordBuffer == null) ? "" : ByteSlicer.GetDefaultString(RecordBuffer.ToArray());
        }
        else if (StringUtil.Xd(option.RawValue(), "on")) {
          RecordBuffer = new ByteBuffer2();
        }
        else
          RecordBuffer = null;
      }
      else if (option.MatchesKey("UseCustomAWTEventQueue")) {
        if (option.IsKeyOnly()) {
          return GetUseCustomEventQueue().ToString() ?? "";
        }
        else {
          SetUseCustomEventQueue(option.AsBool());
        }
      }
      else if (option.MatchesKey("ThreadCulture")) {
        if (option.IsKeyOnly()) {
          return GetThreadCulture();
        }
        else {
          SetThreadCulture(option.Value());
        }
      }
      else if (option.MatchesKey("ThreadUICulture")) {
        if (option.IsKeyOnly()) {
          return GetThreadUiCulture();
        }
        else {
          SetThreadUiCulture(option.Value());
        }
      }
      else if (option.MatchesKey("UseDaemonThreads")) {
        if (option.IsKeyOnly()) {
          return UseDaemonThreads.ToString() ?? "";
        }
        else {
          UseDaemonThreads = option.AsBool();
        }
      }
      else if (option.MatchesKey("LogLevel")) {
        if (option.IsKeyOnly()) {
          return GetLogLevel().ToString() ?? "";
        }
        else {
          SetLogLevel(option.AsInt());
        }
      }
      else {
        return await base.HandleOptionAsync(option);
      }

      return "";
    }

    public virtual void SetAbsoluteTimeout(bool value) {
      AbsoluteTimeout = value;
    }

    public virtual bool GetAbsoluteTimeout() {
      return AbsoluteTimeout;
    }

    /// <summary>
    /// An empty name means StartRecording opens no file.
    /// </summary>
    private String recordFileName = "";
    private FileSink recordFile = null;
    public void SetRecordFileName(String value) {
      recordFileName = value;
    }

    public String GetRecordFileName() {
      return recordFileName;
    }

    public virtual void SetTimeout(int value) {
      // 2147483 * 1000 = 2,147,483,000, just under int.MaxValue (2,147,483,647), so the int
      // product Timeout * TimeoutMultiplier in WaitForTimeoutAsync cannot overflow with the
      // default multiplier.
      if (value > 2147483) value = 2147483;
      Timeout = value;
      ThreadUtil.PulseAll(base.t);
    }

    public virtual int GetTimeout() {
      return Timeout;
    }

    protected internal ByteBuffer2 RecordBuffer = null;
    /// <summary>
    /// Stores the new count, restamps LastInputTicks (0 when the count is 0), then calls the
    /// OnInputReceived hook with the same value.
    /// </summary>
    public void SetInputCount(int value) {
      InputCount = value;
      UpdateInputTimestamp();
      OnInputReceived(value);
    }

    public int GetInputCount() {
      return InputCount;
    }

    public bool GetUseCustomEventQueue() {
      return useCustomEventQueue;
    }

    public void SetUseCustomEventQueue(bool value) {
      useCustomEventQueue = value;
    }

    /// <summary>
    /// Prepares a new operation: clears event state when events are synchronized, restarts the
    /// deadline from now and drops any error kept from an earlier operation.
    /// </summary>
    internal virtual void ResetSession() {
      if (SynchronizeEvents) {
        ResetState3();
      }

      StartTimer();
      heldError = null;
    }

    public virtual async Task WaitForTimeoutAsync() {
      // With no deadline running the budget is a fixed 100. Otherwise, e.g. StartTicks 5000,
      // Timeout 30, multiplier 1000 and a clock of 20000 give 5000 + 30000 - 20000 = 15000; a
      // passed deadline gives a negative budget, and PollAsync throws timeout 201.
      int remaining = (StartTicks == 0L) ? 100 : (int)(StartTicks + Timeout * TimeoutMultiplier - Clock.a());
      await PollAsync(remaining);
    }

    /// <summary>
    /// Waits 1 ms first unless GUI mode is on and SyncContextHelper.a() holds, then polls with a
    /// budget of 50, which can never time out.
    /// </summary>
    public override async Task WaitForIdleAsync() {
      if (!guiAvailable || !SyncContextHelper.a()) {
        await Task.Delay(1);
      }

      await PollAsync(50);
    }

    /// <summary>
    /// Only the sign of budget matters: negative throws timeout 201, zero skips yielding, and any
    /// positive value yields once. ThrowPendingError runs both before and after the yield.
    /// </summary>
    internal virtual async Task PollAsync(int budget) {
      if (budget < 0) {
        throw new MailException(201, "Timeout.");
      }

      ThrowPendingError();
      if (guiAvailable) {
        if (SyncContextHelper.a()) {
          SyncContextHelper.T();
        }
      }

      if (budget > 0) {
        // Task.Yield would post the rest of this method to that context; Thread.Yield only gives
        // up the time slice and continues on the same thread.
        if (System.Threading.SynchronizationContext.Current != null) {
          Thread.Yield();
        }
        else {
          await Task.Yield();
        }
      }

      ThrowPendingError();
    }

    /// <summary>
    /// Synchronous counterpart of PollAsync with no yielding: a negative budget throws 201, then
    /// held errors are checked.
    /// </summary>
    internal virtual void CheckTimeout(int budget) {
      if (budget < 0) {
        throw new MailException(201, "Timeout.");
      }

      ThrowPendingError();
    }

    protected virtual void OnInputReceived(int value) {
    }

    /// <summary>
    /// Also restamps the last-input time. With Timeout 0, StartTicks stays 0, which
    /// WaitForTimeoutAsync and RefreshTimer read as no deadline.
    /// </summary>
    internal virtual void StartTimer() {
      UpdateInputTimestamp();
      StartTicks = (Timeout == 0) ? 0L : Clock.a();
    }

    internal virtual void UpdateInputTimestamp() {
      LastInputTicks = (InputCount == 0) ? 0L : Clock.a();
    }

    /// <summary>
    /// Static, so all instances share one lookup result for the lifetime of the process.
    /// </summary>
    private static bool httpContextProbed = false;
    private static object httpContext = null;
    private object NX() {
      Version ver = System.Environment.Version;
      string mang = "System.Web.HttpContext, System.Web, Version=" + ver.Major.ToString() + "." + ver.Minor.ToString() + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      Type httpContextType = Type.GetType(mang);
      if (httpContextType != null) {
        PropertyInfo pi = httpContextType.GetProperty("Current");
        if (pi != null) {
          return pi.GetValue(null, null);
        }
      }

      return null;
    }

    /// <summary>
    /// The flag is set before probing, so a probe that throws is never retried and every later call
    /// returns null.
    /// </summary>
    private object NO() {
      try {
        if (!httpContextProbed) {
          httpContextProbed = true;
          httpContext = NX();
        }

        return httpContext;
      }
      catch {
        return null;
      }
    }

    /// <summary>
    /// When GUI mode turns on for a live object, the task from InterruptAsync is handed to
    /// TaskHelper.a instead of being awaited here.
    /// </summary>
    public override void OnGuiChanged(bool value) {
      if (value && !isDisposed) {
        TaskHelper.a(InterruptAsync());
      }
    }

    /// <summary>
    /// Turning GUI mode on holds only when NO() finds no HttpContext, so under a current ASP.NET
    /// context the field ends up false; turning it off needs no check.
    /// </summary>
    public override void SetGuiAvailable(bool value) {
      guiAvailable = value;
      if (value) {
        guiAvailable = NO() == null;
      }
    }

    public override bool IsGuiAvailable() {
      return guiAvailable;
    }

    /// <summary>
    /// Restarts the deadline from now only for sliding timeouts with a deadline running; with
    /// AbsoluteTimeout set, the original deadline stands, and with StartTicks 0, no deadline is
    /// created.
    /// </summary>
    public virtual void RefreshTimer(int value) {
      UpdateInputTimestamp();
      if (!AbsoluteTimeout && StartTicks != 0) {
        StartTimer();
      }
    }

    public async virtual Task InterruptSessionAsync() {
      await InterruptAsync();
    }

    /// <summary>
    /// Stores an Interrupted error (code 301) through KeepError rather than throwing it, then
    /// pulses base.t.
    /// </summary>
    internal virtual async Task InterruptAsync() {
      KeepError(new MailException(301, "Interrupted."));
      ThreadUtil.PulseAll(base.t);
    }

    /// <summary>
    /// A single poll with budget 50, so it yields once and checks errors but never times out.
    /// </summary>
    public virtual async Task DelayAsync() {
      await PollAsync(50);
    }

    /// <summary>
    /// Closes any open record file first, opens recordFileName when it is set (an IOException
    /// becomes error 303), and empties the string buffer so each recording starts clean.
    /// </summary>
    internal void StartRecording() {
      StopRecording();
      if (recordFileName.Length > 0) {
        try {
          recordFile = new FileSink(recordFileName, true, FileShare.ReadWrite);
        }
        catch (IOException exc) {
          throw new MailException(303, "Error opening file specified by RecordToFile.");
        }
      }

      if (RecordBuffer != null) {
        RecordBuffer.Reset();
      }
    }

    /// <summary>
    /// IOExceptions from qv are ignored, and the field is cleared in finally, so a later call or
    /// StartRecording sees no open file.
    /// </summary>
    internal void StopRecording() {
      if (recordFile != null) {
        try {
          recordFile.qv();
        }
        catch (IOException exc) {
        }
        finally {
          recordFile = null;
        }
      }
    }

    /// <summary>
    /// Writes to both sinks when both are active; a file IOException becomes error 304 and is
    /// thrown before the buffer gets that chunk.
    /// </summary>
    internal void WriteRecording(byte[] bytes) {
      if (recordFile != null) {
        try {
          recordFile.Cs(bytes);
        }
        catch (IOException exc) {
          throw new MailException(304, "Error writing recorded data to file.");
        }
      }

      if (RecordBuffer != null) {
        RecordBuffer.Append(bytes);
      }
    }

    /// <summary>
    /// Writes nothing unless a sink is active and len is positive. dir 0 emits an expect -exact
    /// line; dir 1 emits a send line, -binary for non-text data and -nonewline for text; other
    /// values write nothing. E.g. dir 1 with "ab" writes \r\nsend -nonewline "ab"\r\n.
    /// </summary>
    internal void RecordData(int dir, byte[] data, int off, int len) {
      if ((recordFile != null || RecordBuffer != null) && len > 0) {
        // Copies the slice only when it is not the whole array, so IsText and WriteEscaped see
        // exactly len bytes.
        if (off != 0 || len != data.Length) data = StringUtil.SubArray(data, off, len);
        bool isBinary = !IsText(data);
        switch (dir) {
          case 0:
            WriteRecording(ByteSlicer.GetDefaultBytes("\r\nexpect -exact \""));
            WriteEscaped(data, isBinary);
            WriteRecording(ByteSlicer.GetDefaultBytes("\"\r\n"));
            break;
          case 1:
            WriteRecording((isBinary) ? ByteSlicer.GetDefaultBytes("\r\nsend -binary \"") : ByteSlicer.GetDefaultBytes("\r\nsend -nonewline \""));
            WriteEscaped(data, isBinary);
            WriteRecording(ByteSlicer.GetDefaultBytes("\"\r\n"));
            break;
        }
      }
    }

    /// <summary>
    /// Bytes below 32 or above 122 become a backslash and three octal digits: 27 gives \033, and
    /// 200 gives 3,1,0, so \310. In text mode CR and LF pass through raw. A printable backslash,
    /// dollar sign, quote or square bracket gets a backslash before the byte itself.
    /// </summary>
    internal void WriteEscaped(byte[] data, bool isBinary) {
      // One-byte buffer reused for every raw single-byte write.
      byte[] tmpArr = new byte[1];

      for (int i = 0; i < data.Length; i++) {
        char c = (char)data[i];

        if (c < 32 || c > 122) {
          if (!isBinary && (c == '\r' || c == '\n')) {
            tmpArr[0] = data[i];
            WriteRecording(tmpArr);
          }
          else {
            int na = data[i];
            String tmp = "\\" + ((na >> 6) & 0x07) + ((na >> 3) & 0x07) + (na & 0x07);
            WriteRecording(ByteSlicer.GetDefaultBytes(tmp));
          } 
        }
        else {
          switch (c) {
            case '\\': case '$': case '"': case '{': case '}': case '[': case ']':
              WriteRecording(ByteSlicer.GetDefaultBytes("\\"));
              break;

            default: break;
          }

          tmpArr[0] = data[i];
          WriteRecording(tmpArr);
        } 
      }
    }

    /// <summary>
    /// Text here means every CR is directly followed by LF and no LF stands alone; "a\r\nb" and an
    /// empty array pass, while "a\nb" and "a\rb" do not.
    /// </summary>
    private bool IsText(byte[] data) {
      for (int i = 0; i < data.Length; i++) {
        switch (data[i]) {
          case (byte)'\r':
            if (i + 1 < data.Length && data[i + 1] == '\n') {
              // Skips the LF of a CRLF pair, so the LF case only sees bare line feeds.
              i++;
              break;
            }

            return false;
          case (byte)'\n':
            return false;

          default: break;
        }
      }
      return true;
    }
  }

  /// <summary>
  /// Static wrappers over native security, certificate and key-storage calls, mostly one native
  /// call each; handles travel as Object and are cast to SecHandle before use.
  /// </summary>
  internal static class NativeInterop {
    public static String GetLastError() {
      return nsoftware.Sys.Internal.Public.NSSystem.FormatLastError();
    }

    /// <summary>
    /// Casts both handles, frees them through the native call and writes the values it leaves back
    /// into the caller's references.
    /// </summary>
    public static void FreeHandles(ref Object credentials, ref Object context) {
      nsoftware.Sys.Internal.Public.SecHandle h1 = (nsoftware.Sys.Internal.Public.SecHandle)credentials;
      nsoftware.Sys.Internal.Public.SecHandle h2 = (nsoftware.Sys.Internal.Public.SecHandle)context;
      nsoftware.Sys.Internal.Public.SystemNTLM.FreeHandles(ref h1, ref h2);
      credentials = h1;
      context = h2;
    }

    /// <summary>
    /// Prefers names from the security context and falls back to the credentials only when that
    /// result is null or empty.
    /// </summary>
    public static String GetAttrNames(Object context, Object credentials) {
      String names = QueryContextNames(context);
      if (StringUtil.IsNullOrEmpty(names)) {
        names = QueryCredentialNames(credentials);
      }

      return names;
    }

    /// <summary>
    /// Credentials and context are passed by ref to the native call and written back to the
    /// caller's references afterwards.
    /// </summary>
    public static byte[] GetAuthToken(String package, String user, String password, String domain, String target, byte[] inputToken, bool useCurrentUser, ref Object credentials, ref Object context, Object inputHandle, bool option, int flags, HeaderWriter trace) {
      nsoftware.Sys.Internal.Public.SecHandle c = (nsoftware.Sys.Internal.Public.SecHandle)credentials;
      nsoftware.Sys.Internal.Public.SecHandle chc = (nsoftware.Sys.Internal.Public.SecHandle)context;
      nsoftware.Sys.Internal.Public.SecHandle ao = (nsoftware.Sys.Internal.Public.SecHandle)inputHandle;
      var res = nsoftware.Sys.Internal.Public.SystemNTLM.GetAuthenticationToken(package, user, password, domain, target, inputToken, useCurrentUser, ref c, ref chc, ref ao, option, flags);
      credentials = c;
      context = chc;
      return res;
    }

    public static byte[] DecryptMessage(Object context, byte[] data, int length, ref bool done) {
      nsoftware.Sys.Internal.Public.SecHandle c = (nsoftware.Sys.Internal.Public.SecHandle)context;
      return nsoftware.Sys.Internal.Public.SystemNTLM.DecryptMessage(c, data, length, ref done);
    }

    public static String QueryContextNames(Object handle) {
      nsoftware.Sys.Internal.Public.SecHandle c = (nsoftware.Sys.Internal.Public.SecHandle)handle;
      return nsoftware.Sys.Internal.Public.SystemNTLM.QueryContextAttrNames(c);
    }

    public static String QueryCredentialNames(Object handle) {
      nsoftware.Sys.Internal.Public.SecHandle c = (nsoftware.Sys.Internal.Public.SecHandle)handle;
      return nsoftware.Sys.Internal.Public.SystemNTLM.QueryCredentialsAttrNames(c);
    }

    private static long state = -1;
    public delegate bool AcquireContextDelegate(ref nint provider, String container, String providerName, uint providerType, uint flags);
    public delegate bool GetKeyParamDelegate(nint key, uint param, byte[] data, ref int dataLength, uint flags);
    public delegate bool GetProvParamDelegate(nint provider, uint param, byte[] data, ref int dataLength, uint flags);
    public struct TrustStatus {
      public int ErrorStatus;
      public int InfoStatus;
    }

    public delegate bool ReleaseContextDelegate(nint provider, uint flags);
    public delegate bool StoreEnumCallback(nint systemStore, uint flags, nint storeInfo, nint reserved, nint arg);
    public static NativeInterop.AcquireContextDelegate AcquireContext = null;
    public static NativeInterop.GetKeyParamDelegate GetKeyParam = null;
    public static NativeInterop.GetProvParamDelegate GetProvParam = null;
    public static NativeInterop.ReleaseContextDelegate ReleaseContext = null;
    /// <summary>
    /// Binds the four public delegate fields to the native CryptoAPI functions when the class is
    /// first used; being public fields, they can be reassigned later.
    /// </summary>
    static NativeInterop() {
      AcquireContext = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke;
      GetKeyParam = nsoftware.Sys.Internal.Public.WinSSL.CryptGetKeyParam.Invoke;
      GetProvParam = nsoftware.Sys.Internal.Public.WinSSL.CryptGetProvParam.Invoke;
      ReleaseContext = nsoftware.Sys.Internal.Public.WinSSL.CryptReleaseContext.Invoke;
    }

    /// <summary>
    /// Wraps the caller's callback in the native delegate type before enumerating and returns the
    /// native call's result.
    /// </summary>
    public static bool EnumSystemStores(int flags, nint location, nint arg, NativeInterop.StoreEnumCallback callback) {
      nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate scd = new nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate(callback.Invoke);
      return nsoftware.Sys.Internal.Public.WinSSL.CertEnumSystemStore(flags, location, arg, scd);
    }

    public static void FreeChainContext(nint chain) {
      nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateChain(chain);
    }

    public static String FindOidInfo(uint keyType, byte[] key, int groupId) {
      return nsoftware.Sys.Internal.Public.WinSSL.CryptFindOIDInfoReturnString(keyType, key, groupId);
    }

    public static bool EnumCngKeys(nint provider, ref nint enumState, uint flags, ref String keyName, ref String algorithm, ref int keySpec, ref int keyFlags) {
      return nsoftware.Sys.Internal.Public.CertLib.CngEnumKeys(provider, ref enumState, flags, ref keyName, ref algorithm, ref keySpec, ref keyFlags);
    }

    public static bool CngKeyExists(String keyName) {
      return nsoftware.Sys.Internal.Public.CertLib.CngKeyExists(keyName);
    }

    public static void ImportCngKey(String keyName, byte[] keyBlob, uint flags, int options) {
      nsoftware.Sys.Internal.Public.CertLib.CngImportKey(keyName, keyBlob, flags, options);
    }

    public static byte[] ExportCngKey(String keyName) {
      return nsoftware.Sys.Internal.Public.CertLib.CngExportKey(keyName);
    }

    public static void DeleteCngKey(String keyName, uint flags) {
      nsoftware.Sys.Internal.Public.CertLib.CngDeleteKey(keyName, flags);
    }

    public static nint OpenCngProvider() {
      return nsoftware.Sys.Internal.Public.CertLib.CngOpenStorageProvider();
    }

    public static void CloseCngProvider(nint provider) {
      nsoftware.Sys.Internal.Public.CertLib.CngCloseStorageProvider(provider);
    }

    public static String TranslateAlgorithm(String algorithm) {
      return nsoftware.Sys.Internal.Public.CertLib.TransAlg(algorithm);
    }

    /// <summary>
    /// An NSSystemException from the native layer is rethrown as a MailException carrying it and
    /// its message.
    /// </summary>
    public static nint GetChainContext(nint certContext) {
      try {
        return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(certContext);
      }
      catch (nsoftware.Sys.Internal.Public.NSSystemException exc) {
        throw new MailException(exc, exc.Message);
      }
    }

    /// <summary>
    /// Copies the native error and info status words into the local TrustStatus struct.
    /// </summary>
    public static NativeInterop.TrustStatus GetTrustStatus(nint chain) {
      NativeInterop.TrustStatus rct = new NativeInterop.TrustStatus();
      var result = nsoftware.Sys.Internal.Public.CertMgrLib.GetTrustStatus(chain);
      rct.ErrorStatus = result.dwErrorStatus;
      rct.InfoStatus = result.dwInfoStatus;
      return rct;
    }

    public static bool TranslateCipher(String cipherName, ref uint algorithmId) {
      return nsoftware.Sys.Internal.Public.CertLib.TransCipherName(cipherName, ref algorithmId);
    }

    public static int[] GetWin32Version() {
      return nsoftware.Sys.Internal.Public.RtlLib.GetWin32NTVersionEx();
    }

    public static bool IsServerOs() {
      return nsoftware.Sys.Internal.Public.RtlLib.IsServerOS();
    }
  }
}
