/*
 * Runs HTTP transfers for blob storage subclasses. It sends requests, routes a download body to a
 * local file, a stream, a temporary file or memory, and splits uploads into fragments. Optional
 * symmetric encryption is driven by a key and IV or by a password. It also hashes upload sources
 * and builds request header lists. Progress is tracked through FireStartTransfer, FireTransfer and
 * FireEndTransfer, which feed UpdateProgress, and that method relies on BeginFragmentProgress or
 * StartResponseProgress having set the state first. LocalFile and the two stream fields are
 * mutually exclusive: setting either one clears the other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using nsoftware.CloudStorage;

namespace BlobStorage
{
  /// <summary>
  /// Subclasses supply the actual request call and the response callbacks; every event raised here
  /// goes to the owner if it implements IBaseTransferEvents and is dropped otherwise.
  /// </summary>
  internal abstract class TransferEngine2 : HttpComponent
  {
    /******* Configuration Options *******/
    protected internal bool AccumulatePages = true;
    /// <summary>
    /// When true, FireTransfer calls ResetTransferLog before forwarding each transfer event.
    /// </summary>
    private bool allowTransferEventOnly = false;
    /// <summary>
    /// Applied through SetTransferLimit only when ResumeTransfer is called with applyLimit true;
    /// RestartTransfer and Reset use 0 instead.
    /// </summary>
    protected internal long TransferredDataLimit = 0;
    /// <summary>
    /// Index into EncryptionAlgorithms; SetEncryptionAlgorithm accepts 0 to 12 and
    /// CreateSymmetricAlgorithm maps it to a cipher.
    /// </summary>
    protected internal int EncryptionAlgorithm = (int)EncryptionAlgorithms.eaAES;
    /// <summary>
    /// Path of the encrypted download when decrypting to a file; BeginTransferCore fills it from
    /// WriteLocalFileName when empty, and ProcessRequestData decrypts it, deletes it and clears it.
    /// </summary>
    protected internal TextBuffer DownloadTempFile = new TextBuffer();
    protected internal TextBuffer EncryptionIV = new TextBuffer();
    protected internal TextBuffer EncryptionKey = new TextBuffer();
    protected internal int KdfAlgorithm = 0;
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes per upload fragment in RunFragmentedTransfer.
    /// </summary>
    protected internal int FragmentSize = (1024 * 1024 * 10);
    protected internal bool Overwrite = false;
    /// <summary>
    /// When true, progress counts start at StartByte so a resumed transfer reports its position in
    /// the whole object rather than in the remaining part.
    /// </summary>
    protected internal bool ProgressAbsolute = true;
    protected internal TextBuffer2 LocalFile = new TextBuffer2();
    /// <summary>
    /// Both fragment counters are set at the start of RunFragmentedTransfer and reset to 0 once it
    /// finishes.
    /// </summary>
    private int fragmentCount = 0;
    private int fragmentIndex = 0;
    /// <summary>
    /// Set by Cancel and consumed, then cleared, by ThrowIfInterrupted.
    /// </summary>
    private bool interrupted = false;
    protected internal bool LogEnabled = false;
    protected internal TextBuffer EncryptionPassword = new TextBuffer();
    /// <summary>
    /// Resume offset; negative values are stored as 0, and RunFragmentedTransfer resets it to 0
    /// when done.
    /// </summary>
    protected internal long StartByte = 0;
    /// <summary>
    /// Byte range text of the form "start-end" or "start-", read by BuildRangeHeader,
    /// ValidateLocalFileOverwrite and ResumeDownloadIfNeeded.
    /// </summary>
    protected internal TextBuffer Range = new TextBuffer();
    protected internal TextBuffer RawRequest = new TextBuffer();
    protected internal TextBuffer RawResponse = new TextBuffer();
    /// <summary>
    /// Minimum change in percent between two progress events; 0 to 99.
    /// </summary>
    protected internal int ProgressStep = 1;
    /// <summary>
    /// When true, Range is left out of the overwrite and resume checks, though BuildRangeHeader
    /// still reads it.
    /// </summary>
    protected internal bool IgnoreRange = false;
    protected internal TextBuffer TempPath = new TextBuffer();
    private IBaseTransferEvents events = null;
    protected internal IStreamAdapter DownloadStream = null;
    protected internal IStreamAdapter UploadStream = null;
    /// <summary>
    /// 0 idle, 1 fragment progress armed, 2 fragment progress running, 3 response progress armed, 4
    /// response progress running; UpdateProgress moves 1 to 2 and 3 to 4 on the first event it
    /// handles.
    /// </summary>
    private int progressState = 0;
    /// <summary>
    /// The progress fields all use -1 for "idle" or "unknown"; base plus current is the running
    /// byte count that is reported.
    /// </summary>
    private long progressBase = -1;
    private int lastPercent = -1;
    private long progressCurrent = -1;
    /// <summary>
    /// Nesting counter, so nested BeginFragmentProgress calls share one progress run and only the
    /// outermost EndProgress resets it.
    /// </summary>
    private int progressDepth = 0;
    private long progressTotal = -1;
    /// <summary>
    /// The field starts false, so the SetUsePlatformHash(true) call in InitializeFields always
    /// takes effect on first construction.
    /// </summary>
    protected internal bool UsePlatformHash = false;

    /******* Fields *******/
    protected internal bool DeferRequest = false;
    /// <summary>
    /// Headers in RequestHeaders may repeat a name; ExtraHeaders keeps one entry per name (see
    /// AddOrReplaceHeader).
    /// </summary>
    protected internal ObjectList2 RequestHeaders = new ObjectList2();
    protected internal ObjectList2 ExtraHeaders = new ObjectList2();
    protected internal TextBuffer ScratchBuffer = new TextBuffer();
    /// <summary>
    /// Cache key for hashAlgorithm; ComputeFileHash reuses the cached instance while the requested
    /// name stays the same.
    /// </summary>
    private string hashAlgorithmName = "";
    private System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;

    /******* Constructor *******/
    public TransferEngine2(object owner, object context) : base(owner, context)
    {
      // Without this cast, every Fire method below forwards nothing.
      if (owner is IBaseTransferEvents) events = (IBaseTransferEvents)owner;
      // The field initializers are repeated here so that Reset can return every option to its
      // starting value.
      InitializeFields();
    }

    /******* Methods *******/
    protected internal abstract void SendRequestRaw(string url, int action, byte[] data, int length, bool parseResponse);

    /// <summary>
    /// Called by PerformRequest before it rethrows a failed request's error, when the response has
    /// text and the error code is neither 301 nor 201.
    /// </summary>
    protected internal abstract void OnResponseError(TextBuffer response);

    /// <summary>
    /// Called by PerformRequest after a successful request when parseResponse is true, with the
    /// response body as text.
    /// </summary>
    protected internal abstract void OnResponseReceived(TextBuffer response);

    /// <summary>
    /// Restores all configuration, header lists, log buffers and progress state; used by both the
    /// constructor and Reset.
    /// </summary>
    private void InitializeFields()
    {
      /*****CloudStorageBase*****/

      AccumulatePages = true;
      LogEnabled = false;
      DownloadStream = null;

      /*****CloudStorageInternalBase*****/
      TransferredDataLimit = 0;
      EncryptionAlgorithm = (int)EncryptionAlgorithms.eaAES;
      KdfAlgorithm = 0;
      fragmentCount = 0;
      fragmentIndex = 0;
      FragmentSize = 1024 * 1024 * 10;
      interrupted = false;
      Overwrite = false;
      ProgressAbsolute = true;
      progressDepth = 0;
      ProgressStep = 1;
      IgnoreRange = false;
      StartByte = 0;
      UploadStream = null;
      // Clears the cached hash object when the value actually changes.
      SetUsePlatformHash(true);

      /*****Private Fields*****/
      DeferRequest = false;
      // progressDepth was just set to 0, so the decrement inside ResetProgress leaves it at -1,
      // which is not above 0, and the whole progress state returns to idle.
      this.EndProgress();
      ClearLogBuffers();
      // 1024 * 1024 = 1,048,576 bytes.
      this.SetBufferSize(1024 * 1024);
      hashAlgorithmName = "";

      /*****Config Options*****/
      DownloadTempFile.o();
      EncryptionIV.o();
      EncryptionKey.o();
      EncryptionPassword.o();
      LocalFile.Clear();

      /*****Fields*******/
      this.RequestHeaders.Clear();
      ExtraHeaders.Clear();
      Range.o();
      ScratchBuffer.o();
      TempPath.o();

      // Progress states 1 and 3 advance only when a start-transfer event reaches UpdateProgress,
      // so this setting is reapplied to the base on every reset.
      base.ApplyConfig("AlwaysFireStartTransfer=True");

      allowTransferEventOnly = false;

      Base64Util.Kh("utf-8");
      Base64Util.KM("utf-8");
    }

    public int GetEncryptionAlgorithm()
    {
      return EncryptionAlgorithm;
    }

    /// <summary>
    /// Range check only; a value inside 0 to 12 without a case in CreateSymmetricAlgorithm fails
    /// later with error 601.
    /// </summary>
    public void SetEncryptionAlgorithm(int algorithm)
    {
      if (algorithm < 0 || algorithm > 12) throw new MailProtocolException(202, "Invalid encryption algorithm.");
      EncryptionAlgorithm = algorithm;
    }

    public string GetEncryptionIV()
    {
      return EncryptionIV.n();
    }

    public void SetEncryptionIV(string iv)
    {
      EncryptionIV.k(iv);
    }

    public string GetEncryptionKey()
    {
      return EncryptionKey.n();
    }

    public void SetEncryptionKey(string key)
    {
      EncryptionKey.k(key);
    }

    public string GetEncryptionPassword()
    {
      return EncryptionPassword.n();
    }

    public void SetEncryptionPassword(string password)
    {
      EncryptionPassword.k(password);
    }

    public int GetKdfAlgorithm()
    {
      return KdfAlgorithm;
    }

    /// <summary>
    /// Only 0 and 1 are accepted; DeriveKeyAndIV compares the value with PasswordKDFAlgorithms.
    /// </summary>
    public void SetKdfAlgorithm(int algorithm)
    {
      if (algorithm < 0 || algorithm > 1) throw new MailProtocolException(202, "Invalid KDF algorithm.");
      KdfAlgorithm = algorithm;
    }

    public virtual int GetFragmentSize()
    {
      return FragmentSize;
    }

    /// <summary>
    /// Values below 1 are rejected with error 202.
    /// </summary>
    public virtual void SetFragmentSize(int size)
    {
      if (size < 1 || size > Int32.MaxValue) throw new MailProtocolException(202, "Valid values for FragmentSize are 1 to 2147483647, inclusive.");
      FragmentSize = size;
    }

    public string GetLocalFileSource()
    {
      return GetLocalFilePath();
    }

    /// <summary>
    /// A non-empty file name detaches both the download and the upload stream, because the transfer
    /// paths check the streams before LocalFile.
    /// </summary>
    public void SetLocalFile(string fileName)
    {
      LocalFile.SetText(fileName);
      if (LocalFile.Length() != 0)
      {
        SetDownloadStream(null);
        SetUploadStream2(null);
      }
    }

    public string GetLocalFilePath()
    {
      return LocalFile.GetText();
    }

    public TextBuffer2 GetLocalFileObject()
    {
      return LocalFile;
    }

    /// <summary>
    /// Same exclusivity rule as SetLocalFile, applied after copying the given object.
    /// </summary>
    public void SetLocalFileObject(TextBuffer2 file)
    {
      LocalFile.CopyFrom(file);
      if (LocalFile.Length() != 0)
      {
        SetDownloadStream(null);
        SetUploadStream2(null);
      }
    }

    protected internal virtual void OnLocalFileChanged(TextBuffer2 file)
    {
    }

    public bool GetOverwrite()
    {
      return Overwrite;
    }

    public void SetOverwrite(bool overwrite)
    {
      Overwrite = overwrite;
    }

    public int GetProgressStep()
    {
      return ProgressStep;
    }

    public void SetProgressStep(int step)
    {
      if (step < 0 || step > 99) throw new MailProtocolException(202, "Valid values for ProgressStep are 0 to 99, inclusive.");
      ProgressStep = step;
    }

    public long GetStartByte()
    {
      return StartByte;
    }

    /// <summary>
    /// Negative offsets are stored as 0, so a resume offset can never point before the start.
    /// </summary>
    public void SetStartByte(long startByte)
    {
      StartByte = (startByte < 0) ? 0 : startByte;
    }

    public bool GetDeferRequest()
    {
      return DeferRequest;
    }

    public void SetDeferRequest(bool defer)
    {
      DeferRequest = defer;
    }

    /// <summary>
    /// Returns early when the value does not change, which keeps the cached hash object; otherwise
    /// the cache is dropped so the next ComputeFileHash creates one in the matching provider mode.
    /// </summary>
    public void SetUsePlatformHash(bool usePlatformHash)
    {
      if (usePlatformHash == UsePlatformHash) return;
      hashAlgorithm = null;
      UsePlatformHash = usePlatformHash;

    }

    /// <summary>
    /// The transfer limit is cleared first, and then every field goes back to its default.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      SetTransferLimit(0);

      InitializeFields();
    }

    /// <summary>
    /// Handles configuration entries. When entry.IsFlag() is true, the current value is returned as
    /// text; otherwise the value is assigned and "" is returned. Names not listed here go to the
    /// base.
    /// </summary>
    protected internal override string HandleProperty(ConfigEntry entry)
    {
      if (entry.NameEquals("AccumulatePages"))
      {
        if (entry.IsFlag()) return (AccumulatePages ? "True" : "False");
        AccumulatePages = entry.AsBool();
      }
      else if (entry.NameEquals("AllowTransferEventOnly"))
      {
        if (entry.IsFlag()) return (allowTransferEventOnly ? "True" : "False");
        allowTransferEventOnly = entry.AsBool();
      }
      else if (entry.NameEquals("DownloadTempFile"))
      {
        if (entry.IsFlag()) return DownloadTempFile.n();
        DownloadTempFile.k(entry.GetValue());
      }
      else if (entry.NameEquals("EncryptionIV"))
      {
        if (entry.IsFlag()) return GetEncryptionIV();
        SetEncryptionIV(entry.GetValue());
      }
      else if (entry.NameEquals("EncryptionKey"))
      {
        if (entry.IsFlag()) return GetEncryptionKey();
        SetEncryptionKey(entry.GetValue());
      }
      else if (entry.NameEquals("EncryptionPasswordKDF"))
      {
        if (entry.IsFlag()) return GetKdfAlgorithm() + "";
        SetKdfAlgorithm(entry.AsInt());
      }
      else if (entry.NameEquals("FragmentSize"))
      {
        if (entry.IsFlag()) return GetFragmentSize() + "";
        SetFragmentSize(entry.AsInt());
      }
      else if (entry.NameEquals("Interrupt"))
      {
        // Calls base.Cancel directly, so the interrupted flag that ThrowIfInterrupted checks is
        // not set by this entry.
        if (entry.IsFlag()) base.Cancel();
      }
      else if (entry.NameEquals("ProgressAbsolute"))
      {
        if (entry.IsFlag()) return (ProgressAbsolute ? "True" : "False");
        ProgressAbsolute = entry.AsBool();
      }
      else if (entry.NameEquals("ProgressStep"))
      {
        if (entry.IsFlag()) return GetProgressStep() + "";
        SetProgressStep(entry.AsInt());
      }
      else if (entry.NameEquals("RawRequest") || entry.NameEquals("FullRequest"))
      {
        // Both reading and writing require the transfer log; an assigned value is ignored, because
        // these buffers are filled only by LogTransferDetails.
        if (!HasTransferLog()) throw new MailProtocolException(602, "You must set TransferredRequest to On first.");
        if (entry.IsFlag()) return RawRequest.n();
      }
      else if (entry.NameEquals("RawResponse") || entry.NameEquals("FullResponse"))
      {
        if (!HasTransferLog()) throw new MailProtocolException(602, "You must set TransferredRequest to On first.");
        if (entry.IsFlag()) return RawResponse.n();
      }
      else if (entry.NameEquals("TempPath"))
      {
        if (entry.IsFlag()) return TempPath.n();
        TempPath.k(entry.GetValue());
      }
      else if (entry.NameEquals("TransferredDataLimit"))
      {
        if (entry.IsFlag()) return TransferredDataLimit.ToString();
        // Stored only; the limit takes effect at the next ResumeTransfer(true).
        TransferredDataLimit = entry.AsLong();
      }
      else if (entry.NameEquals("UsePlatformHash"))
      {
        if (entry.IsFlag()) return UsePlatformHash ? "True" : "False";
        SetUsePlatformHash(entry.AsBool());
      }
      else
      {
        return base.HandleProperty(entry);
      }

      return "";
    }

    /// <summary>
    /// The flag is set before the base cancels, so a later ThrowIfInterrupted call also reports the
    /// cancellation.
    /// </summary>
    public override void Cancel()
    {
      interrupted = true;
      base.Cancel();
    }

    /// <summary>
    /// A non-null stream clears LocalFile; null leaves LocalFile as it is.
    /// </summary>
    public void SetDownloadStream(IStreamAdapter stream)
    {
      DownloadStream = stream;
      if (DownloadStream != null) LocalFile.Clear();
    }

    public void SetUploadStream2(IStreamAdapter stream)
    {
      UploadStream = stream;
      if (UploadStream != null) LocalFile.Clear();
    }

    /// <summary>
    /// Throws error 301 once per Cancel; PerformRequest treats 301 as a cancellation and does not
    /// pass the response to OnResponseError.
    /// </summary>
    protected internal void ThrowIfInterrupted()
    {
      if (interrupted)
      {
        interrupted = false; // Reset (can be interrupted again).
        throw new MailProtocolException(301, "Interrupted.");
      }
    }

    /// <summary>
    /// Maps a verb name to an HTTPActions value; any name not listed, for example "OPTIONS", yields
    /// defaultAction.
    /// </summary>
    protected internal int ParseHttpMethod(string method, int defaultAction)
    {
      if (this.CompareOrdinal("GET", method) == 0) return (int)HTTPActions.atGet;
      else if (this.CompareOrdinal("POST", method) == 0) return (int)HTTPActions.atPost;
      else if (this.CompareOrdinal("HEAD", method) == 0) return (int)HTTPActions.atHead;
      else if (this.CompareOrdinal("PUT", method) == 0) return (int)HTTPActions.atPut;
      else if (this.CompareOrdinal("DELETE", method) == 0) return (int)HTTPActions.atDelete;
      else if (this.CompareOrdinal("PATCH", method) == 0) return (int)HTTPActions.atPatch;
      else if (this.CompareOrdinal("MOVE", method) == 0) return (int)HTTPActions.atMove;
      else return defaultAction;
    }

    /// <summary>
    /// Inverse of ParseHttpMethod; an action without a verb name throws error 202.
    /// </summary>
    protected internal void WriteHttpAction(int action, TextBuffer result)
    {
      switch (action)
      {
        case (int)HTTPActions.atGet:
          result.k("GET");
          break;
        case (int)HTTPActions.atPost:
          result.k("POST");
          break;
        case (int)HTTPActions.atHead:
          result.k("HEAD");
          break;
        case (int)HTTPActions.atPut:
          result.k("PUT");
          break;
        case (int)HTTPActions.atDelete:
          result.k("DELETE");
          break;
        case (int)HTTPActions.atPatch:
          result.k("PATCH");
          break;
        case (int)HTTPActions.atMove:
          result.k("MOVE");
          break;
        default:
          throw new MailProtocolException(202, "Invalid HTTP action.");
      }
    }

    /// <summary>
    /// True from the moment BeginFragmentProgress or StartResponseProgress arms progress until
    /// ResetProgress returns it to idle.
    /// </summary>
    protected internal bool IsTransferring()
    {
      return (progressState != 0);
    }

    /// <summary>
    /// Does nothing without a stream or for a negative position, so the -1 that GetUploadPosition
    /// returns for "no stream" can be passed straight back in.
    /// </summary>
    protected internal void SeekUploadStream(long position)
    {
      if (UploadStream == null || position < 0) return;
      try
      {
        UploadStream.AsStream.Seek(position, System.IO.SeekOrigin.Begin);
      }
      catch (System.IO.IOException theIOException)
      {
        throw new MailProtocolException(612, MailProtocolException.DescribeError(theIOException));
      }
    }

    /// <summary>
    /// Returns -1 when there is no upload stream, and throws 612 if the stream cannot seek, since
    /// callers must restore this position later.
    /// </summary>
    protected internal long GetUploadPosition()
    {
      if (UploadStream == null)
      {
        return -1;
      }
      else
      {
        if (!UploadStream.CanSeek()) throw new MailProtocolException(612, "Upload stream must support seeking.");
        return UploadStream.AsStream.Position;
      }
    }

    /// <summary>
    /// Re-applies TransferredDataLimit when applyLimit is true, and otherwise removes the limit by
    /// passing 0.
    /// </summary>
    protected internal void ResumeTransfer(bool applyLimit)
    {
      SetTransferLimit(applyLimit ? TransferredDataLimit : 0);
    }

    /// <summary>
    /// Hashes the first source that is present, in this order: data, fileName, UploadStream,
    /// LocalFile, and finally fallbackData. When hexEncode is true the digest is written as Base64
    /// text; otherwise it is written as lowercase hex.
    /// </summary>
    protected internal void ComputeFileHash(string algorithmName, string fileName, ByteBuffer4 data, ByteBuffer4 fallbackData, bool closeStream, bool hexEncode, TextBuffer result)
    {
      byte[] hash; IStreamAdapter fileStream;

      try
      {
        // A new hash object is made only when none is cached or a different algorithm name is
        // requested; the FIPS setting takes precedence over UsePlatformHash.
        if (hashAlgorithm == null || !algorithmName.Equals(hashAlgorithmName))
        {
          if (ProviderBase.UseFipsCompliantApi)
          {
            hashAlgorithm = HashHelper.CreatePlatformHash(algorithmName, 2);
          }
          else if (UsePlatformHash)
          {
            hashAlgorithm = HashHelper.CreatePlatformHash(algorithmName, 3);
          }
          else
          {
            hashAlgorithm = HashHelper.CreatePlatformHash(algorithmName, 1);
          }
          hashAlgorithmName = algorithmName;
        }
        else
        {
          // Initialize (clean) the hash, to prepare for the next transfer:
          hashAlgorithm.Initialize();
        }
      }
      catch (System.Security.Cryptography.CryptographicException theCryptographicException)
      {
        // Provider failures become error 2801 with the platform message.
        throw new MailProtocolException(2801, theCryptographicException.Message);
      }

      hash = null;
      fileStream = null;
      try
      {
        if (data != null)
        {
          hash = hashAlgorithm.ComputeHash(data.n(), 0, data.J());
        }
        else if (fileName.Length > 0)
        {
          fileStream = new FileReader(fileName);
          hash = hashAlgorithm.ComputeHash((System.IO.Stream)fileStream);
        }
        else if (UploadStream != null)
        {
          // The position is saved before hashing and restored afterwards, so the upload that
          // follows reads the same bytes that were hashed.
          long position = GetUploadPosition();

          hash = hashAlgorithm.ComputeHash((System.IO.Stream)UploadStream);

          SeekUploadStream(position);
          // With closeStream set, the stream is closed and detached, so later steps no longer see
          // an upload stream.
          if (closeStream)
          {
            UploadStream.CloseAdapter();
            UploadStream = null;
          }
        }
        else if (LocalFile.Length() > 0)
        {
          fileStream = new FileReader(GetLocalFilePath());
          hash = hashAlgorithm.ComputeHash((System.IO.Stream)fileStream);
        }
        else
        {
          hash = hashAlgorithm.ComputeHash(fallbackData.n(), 0, fallbackData.J());
        }
      }
      catch (System.Exception theE)
      {
        // Any failure, including a missing file, is rethrown as MailProtocolException.
        throw new MailProtocolException(theE);
      }
      finally
      {
        // Only streams opened in this method are closed here; errors while closing are ignored so
        // the original result or exception stands.
        if (fileStream != null)
        {
          try
          {
            fileStream.CloseAdapter();
          }
          catch (System.Exception)
          {
          }
        }
      }

      if (hexEncode) result.k(ByteSlicer.ToText(ByteSlicer.Base64Encode(hash, false)));
      else
      {
        result.o();
        result.AppendHex(hash);
        result.ToLowerInPlace();
      }
    }

    /// <summary>
    /// Any one of password, IV or key being set turns encryption or decryption on for transfers.
    /// </summary>
    protected internal bool IsEncryptionRequired()
    {
      return ((EncryptionPassword.e() > 0 || EncryptionIV.e() > 0) || EncryptionKey.e() > 0);
    }

    /// <summary>
    /// Maps EncryptionAlgorithms to a cipher. RC2 is set to 128-bit keys, RC4 to 2048, TripleDES to
    /// 192 and Blowfish to 448; the other ciphers keep the default key size of the created object.
    /// Provider errors become 601.
    /// </summary>
    protected internal System.Security.Cryptography.SymmetricAlgorithm CreateSymmetricAlgorithm(int algorithm)
    {
      try
      {
        switch (algorithm)
        {
          case (int)EncryptionAlgorithms.eaAES:
            return HashHelper.CreateCipher("aes");
          case (int)EncryptionAlgorithms.eaDES:
            return HashHelper.CreateCipher("des");
          case (int)EncryptionAlgorithms.eaIDEA:
            return HashHelper.CreateCipher("idea");
          case (int)EncryptionAlgorithms.eaRC2:
            System.Security.Cryptography.SymmetricAlgorithm rc2 = HashHelper.CreateCipher("rc2");
            HashHelper.SetKeySize(rc2, 128);
            return rc2;
          case (int)EncryptionAlgorithms.eaRC4:
            System.Security.Cryptography.SymmetricAlgorithm rc4 = HashHelper.CreateCipher("rc4");
            HashHelper.SetKeySize(rc4, 2048);
            return rc4;
          case (int)EncryptionAlgorithms.eaChaCha20:
            return HashHelper.CreateCipher("chacha20");
          case (int)EncryptionAlgorithms.eaTripleDES:
            System.Security.Cryptography.SymmetricAlgorithm tripleDes = HashHelper.CreateCipher("3des");
            HashHelper.SetKeySize(tripleDes, 192);
            return tripleDes;
          case (int)EncryptionAlgorithms.eaBlowfish:
            System.Security.Cryptography.SymmetricAlgorithm blowfish = HashHelper.CreateCipher("blowfish");
            HashHelper.SetKeySize(blowfish, 448);
            return blowfish;
          case (int)EncryptionAlgorithms.eaTwofish:
            return HashHelper.CreateCipher("twofish");
          case (int)EncryptionAlgorithms.eaCast128:
            return HashHelper.CreateCipher("cast5");
          case (int)EncryptionAlgorithms.eaXXTEA:
            return HashHelper.CreateCipher("xxtea");
          case (int)EncryptionAlgorithms.eaRijndael:
            return HashHelper.CreateCipher("Rijndael");
          case (int)EncryptionAlgorithms.eaSalsa20:
            return HashHelper.CreateCipher("salsa20");
          default:
            throw new MailProtocolException(601, "Unsupported algorithm");
        }
      }
      catch (System.Security.Cryptography.CryptographicException theE)
      {
        throw new MailProtocolException(601, theE.Message);
      }
    }

    /// <summary>
    /// Returns the IV length in bytes: 12 for ChaCha20, 24 for Salsa20, otherwise the block size in
    /// bytes, for example a 128-bit block gives 16.
    /// </summary>
    internal int GetKeySizeBytes(int algorithm, int blockSizeBits)
    {
      if (algorithm == (int)EncryptionAlgorithms.eaChaCha20)
      {
        return 12;
      }
      else if (algorithm == (int)EncryptionAlgorithms.eaSalsa20)
      {
        return 24;
      }
      else
        return blockSizeBits / 8;
    }

    /// <summary>
    /// Encrypting reads from inputStream, or data, or LocalFile, and writes to fileName. Decrypting
    /// reads fileName and writes to LocalFile, or, when LocalFile is empty, to memory that is then
    /// copied into data. The cipher always runs in CBC mode with PKCS7 padding.
    /// </summary>
    protected internal void TransformData(string fileName, bool encrypt, ByteBuffer4 data, IStreamAdapter inputStream)
    {
      // Needs either in-memory data or a LocalFile path; this also guarantees data is non-null
      // whenever decryption output goes to memory.
      if (data == null && GetLength(GetLocalFilePath()) == 0) throw new MailProtocolException(508, "Must provide either a file or data to encrypt/decrypt.");

      System.Security.Cryptography.SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(EncryptionAlgorithm);
      HashHelper.SetMode(algorithm, System.Security.Cryptography.CipherMode.CBC);
      HashHelper.SetPadding(algorithm, System.Security.Cryptography.PaddingMode.PKCS7);

      IStreamAdapter input;
      IStreamAdapter output;
      bool closeInput = true;
      bool closeOutput = true;
      // Stream ciphers can transform every buffered byte at once; block ciphers must hold back the
      // last block for padding.
      bool isStreamCipher = (EncryptionAlgorithm == (int)EncryptionAlgorithms.eaChaCha20 || EncryptionAlgorithm == (int)EncryptionAlgorithms.eaRC4 || EncryptionAlgorithm == (int)EncryptionAlgorithms.eaSalsa20) ? true : false;

      if (encrypt)
      {
        try
        {
          output = new FileBackedStream(fileName);
        }
        catch (System.IO.FileNotFoundException theFileNotFoundException)
        {
          throw new MailProtocolException(306, "An I/O exception has occurred: " + MailProtocolException.DescribeError(theFileNotFoundException));
        }

        if (inputStream != null)
        {
          // A caller-supplied stream is closed afterwards only if GetCloseStreamAfterTransfer says
          // so; streams opened here are always closed.
          closeInput = GetCloseStreamAfterTransfer();
          input = inputStream;
        }
        else if ((data != null) && data.J() > 0)
        {
          input = new ByteArrayStream(data.Q());
        }
        else
        {
          try
          {
            input = new FileReader(GetLocalFilePath());
          }
          catch (System.IO.FileNotFoundException theFNF2)
          {
            throw new MailProtocolException(305, "An I/O exception has occurred: " + MailProtocolException.DescribeError(theFNF2));
          }
        }
      }
      else
      {
        try
        {
          input = new FileReader(fileName);
        }
        catch (System.IO.FileNotFoundException theFNF1)
        {
          throw new MailProtocolException(305, "An I/O exception has occurred: " + MailProtocolException.DescribeError(theFNF1));
        }
        // Without a LocalFile path, the decrypted bytes are collected in memory and copied into
        // data in the finally block.
        if (GetLength(GetLocalFilePath()) > 0)
        {
          try
          {
            output = new FileBackedStream(GetLocalFilePath());
          }
          catch (System.IO.FileNotFoundException theFNF2)
          {
            throw new MailProtocolException(306, "An I/O exception has occurred: " + MailProtocolException.DescribeError(theFNF2));
          }
        }
        else
        {
          output = new MemoryOutputStream();
        }
      }

      TextBuffer key = new TextBuffer();
      TextBuffer iv = new TextBuffer();

      // Key and IV come from the same rules that CreateDecryptor uses, so data encrypted here can
      // be decrypted by either path.
      DeriveKeyAndIV(key, iv);

      try
      {
        HashHelper.SetIV(algorithm, iv.GetBytes());
        HashHelper.SetKey(algorithm, key.GetBytes());
      }
      catch (System.Security.Cryptography.CryptographicException)
      {
        throw new MailProtocolException(2801, "Error when generating Key and IV.");
      }

      // 256 KiB read buffer; pending carries the bytes that are not yet transformed from one read
      // to the next.
      byte[] buffer = new byte[262144];
      int bytesRead = 0;
      ByteBuffer4 transformed = new ByteBuffer4();
      ByteBuffer4 pending = new ByteBuffer4();

      // Stays 0 until a read returns data; afterwards it shows whether any input was seen, which
      // matters for the empty-input check after the loop.
      int stage = 0;
      System.Security.Cryptography.ICryptoTransform transform;

      try
      {
        if (encrypt)
        {
          transform = algorithm.CreateEncryptor();
        }
        else
        {
          transform = algorithm.CreateDecryptor();
        }
      }
      catch (System.Security.Cryptography.CryptographicException theCryptographicException2)
      {
        throw new MailProtocolException(theCryptographicException2);
      }
      try
      {
        byte[] finalBlock;
        do
        {
          bytesRead = input.ReadFully(buffer);
          if (bytesRead > 0)
          {
            int count = 0;
            int produced = 0;
            transformed.e();

            int blockLength = HashHelper.GetBlockSize(algorithm) / 8;

            if (encrypt)
            {
              stage = 2;
            }
            else
            {
              stage = 3;
            }

            pending.x(buffer, bytesRead);
            if (isStreamCipher)
            {
              count = pending.J();
            }
            else
            {
              // Keeps at least one full block plus any partial block in pending for
              // TransformFinalBlock. With a 16-byte block and 40 pending bytes, (40/16 - 1) * 16 =
              // 16 bytes are transformed and 24 stay pending; with 10 pending bytes the count is
              // negative and nothing is transformed yet.
              count = (pending.J() / blockLength - 1) * blockLength;
            }

            if (count > 0)
            {
              try
              {
                byte[] block = new byte[count];
                produced = transform.TransformBlock(pending.Q(), 0, count, block, 0);
                transformed.x(block, produced);
              }
              catch (System.Exception theE)
              {
                throw new MailProtocolException(MailProtocolException.DescribeError(theE));
              }
              pending.I(count);
            }

            // Written after each read, even when this read produced no transformed bytes.
            output.WriteAll(transformed.Q());
          }
        } while (bytesRead > 0);

        if (bytesRead <= 0)
        {
          // Decrypting input with no bytes is an error, except for RC4.
          if (!encrypt && stage != 3 && !(EncryptionAlgorithm == (int)EncryptionAlgorithms.eaRC4))
          {
            throw new MailProtocolException("Input cannot be empty.");
          }

          try
          {
            // Applies or strips the PKCS7 padding; a wrong key or damaged ciphertext usually fails
            // here and is rethrown with the error code of the exception.
            finalBlock = transform.TransformFinalBlock(pending.Q(), 0, pending.J()); // it can be empty.
          }
          catch (System.Exception theE)
          {
            int code = MailProtocolException.ErrorCodeOf(theE);
            throw new MailProtocolException(code, MailProtocolException.DescribeError(theE));
          }

          output.WriteAll(finalBlock);
        }

      }
      catch (System.IO.IOException theIOException)
      {
        throw new MailProtocolException(305, "An I/O exception has occurred: " + MailProtocolException.DescribeError(theIOException));
      }
      finally
      {
        try
        {
          if (closeInput && input != null)
          {
            input.CloseAdapter();
            input = null;
          }

          if (closeOutput && output != null)
          {
            // Decryption output held in memory must be copied into data before the stream is
            // closed.
            if ((output is MemoryOutputStream) && encrypt == false &&
                GetLength(GetLocalFilePath()) == 0)
            {
              data.k(((MemoryOutputStream)output).V());
            }

            output.CloseAdapter();
            output = null;
          }
        }
        catch (System.IO.IOException)
        {
          // Any I/O failure while closing is reported as error 304.
          throw new MailProtocolException(304, "Error writing data.");
        }
      }
    }

    /// <summary>
    /// For a DecryptStream that stays open after the transfer, FlushFinal is called here so the
    /// last padded block is written; streams that are closed after the transfer are skipped.
    /// </summary>
    private void FinishDecryption(IStreamAdapter stream)
    {
      if (stream != null && stream is DecryptStream && GetCloseStreamAfterTransfer() == false)
      {
        try
        {
          stream.FlushFinal();
        }
        catch (System.Exception theE)
        {
          throw new MailProtocolException(theE, 2801, "Error during decryption.");
        }
      }
    }

    /// <summary>
    /// Builds the CBC/PKCS7 decryptor used to wrap DownloadStream; under FIPS, only AES and
    /// TripleDES are allowed.
    /// </summary>
    protected internal System.Security.Cryptography.ICryptoTransform CreateDecryptor()
    {
      TextBuffer key = new TextBuffer();
      TextBuffer iv = new TextBuffer();

      DeriveKeyAndIV(key, iv);

      if (ProviderBase.UseFipsCompliantApi)
      {
        if (EncryptionAlgorithm != (int)EncryptionAlgorithms.eaAES &&
            EncryptionAlgorithm != (int)EncryptionAlgorithms.eaTripleDES)
        {
          throw new MailProtocolException("FIPS does not support this algorithm.");
        }
      }

      try
      {
        System.Security.Cryptography.SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(EncryptionAlgorithm);
        HashHelper.SetMode(algorithm, System.Security.Cryptography.CipherMode.CBC);
        HashHelper.SetPadding(algorithm, System.Security.Cryptography.PaddingMode.PKCS7);
        return algorithm.CreateDecryptor(key.GetBytes(), iv.GetBytes());
      }
      catch (System.Exception theE)
      {
        throw new MailProtocolException(theE.Message);
      }
    }

    /// <summary>
    /// Uses the explicit key and IV only when both are set, and then each is hashed separately
    /// through DeriveKeyWithHash. Otherwise the key and IV are derived from the password, with
    /// lengths taken from the cipher: the key size in bytes and the IV length from GetKeySizeBytes.
    /// </summary>
    protected internal void DeriveKeyAndIV(TextBuffer key, TextBuffer iv)
    {
      if (EncryptionKey.e() > 0 && EncryptionIV.e() > 0)
      {
        DeriveKeyWithHash(EncryptionKey.GetBytes(), key);
        DeriveKeyWithHash(EncryptionIV.GetBytes(), iv);
      }
      else
      {
        // Under FIPS the PKCS5 password derivation is refused with error 601.
        if (ProviderBase.UseFipsCompliantApi)
        {
          if (KdfAlgorithm == (int)PasswordKDFAlgorithms.pkPKCS5)
          {
            throw new MailProtocolException(601, "The specified EncryptionPasswordKDF is not FIPS compliant.");
          }
        }

        try
        {
          System.Security.Cryptography.SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(EncryptionAlgorithm);

          int keyLength = (int)(HashHelper.GetKeySize(algorithm) / 8);
          int ivLength = GetKeySizeBytes(EncryptionAlgorithm, HashHelper.GetBlockSize(algorithm));

          byte[] keyBytes = new byte[keyLength];
          byte[] ivBytes = new byte[ivLength];

          if (KdfAlgorithm == (int)PasswordKDFAlgorithms.pkPKCS5) // LEGACY
          {
            KeyDeriver deriver = new KeyDeriver();
            deriver.T(EncryptionPassword.n());
            deriver.B(10, keyBytes, ivBytes, false);
          }
          else if (KdfAlgorithm == (int)PasswordKDFAlgorithms.pkAesHash2)
          {
            // The salt is the SHA-256 of the password, and PBKDF2-HMAC-SHA256 with 1000 rounds
            // yields keyLength + ivLength bytes. For a 32-byte key and a 16-byte IV, 48 bytes are
            // derived: the first 32 become the key and the next 16 the IV.
            byte[] salt = HashHelper.ComputePlatformHash("sha256", EncryptionPassword.GetBytes());
            byte[] derived = HashHelper.Pbkdf2(1000, "HMACSHA256", EncryptionPassword.GetBytes(), salt, keyLength + ivLength);
            Clock2.T(derived, 0, keyBytes, 0, keyBytes.Length);
            Clock2.T(derived, keyBytes.Length, ivBytes, 0, ivBytes.Length);
          }

          key.SetBytes(keyBytes);
          iv.SetBytes(ivBytes);
        }
        catch (System.Exception)
        {
          // Any failure in the password path becomes error 2801.
          throw new MailProtocolException(2801, "Error when generating Key and IV.");
        }
      }
    }

    /// <summary>
    /// Runs the input through Base64Coder in hkSHA256 mode without encoding the digest; if the
    /// digest fails, the result is set to empty bytes instead of throwing.
    /// </summary>
    protected internal void DeriveKeyWithHash(byte[] input, TextBuffer result)
    {
      Base64Coder deriver = new Base64Coder(null, ((ProviderBase)this).SyncRoot);
      deriver.SetEncodeDigest(false);
      deriver.SetInput(input);
      deriver.SetMode((int)KDFAlgorithms.hkSHA256);

      try
      {
        deriver.ComputeDigest();
      }
      catch (MailProtocolException)
      {
        result.SetBytes(ProviderBase.EmptyBytes);
        return;
      }
      result.SetBytes(deriver.GetOutput());
    }

    /// <summary>
    /// When the response announces a zero-length body, the local file is created or truncated, so
    /// even an empty download leaves a matching empty file.
    /// </summary>
    protected internal void EnsureLocalFileExists()
    {
      if (base.transferStates[1].expectedLength == 0)
      {
        try
        {
          new FileFormatDetector(GetLocalFilePath()).U(); // truncate
        }
        catch (System.IO.IOException theE)
        {
          throw new MailProtocolException(611, MailProtocolException.DescribeError(theE));
        }
      }
    }

    /// <summary>
    /// Deletes a file and ignores every error; an empty or null path does nothing.
    /// </summary>
    protected internal void DeleteFileQuietly(string path)
    {
      if (path == null || path.Length == 0) return;

      try
      {
        new FileFormatDetector(path).D();
      }
      catch (System.Exception)
      {

      }
    }

    /// <summary>
    /// Writes into result the name that FileFormatDetector produces for TempPath; BeginTransferCore
    /// uses it as the temporary file for an encrypted download.
    /// </summary>
    protected internal void WriteLocalFileName(TextBuffer result)
    {
      FileFormatDetector tempFile = FileFormatDetector.V(TempPath.n());
      string name = tempFile.L();

      result.k(name);
    }

    /// <summary>
    /// Returns 0 for an empty path without touching the file system.
    /// </summary>
    protected internal long GetFileLength(string path)
    {
      if (GetLength(path) > 0)
      {
        return new FileFormatDetector(path).H();
      }
      else return 0;
    }

    /// <summary>
    /// Uses the same source priority as the upload: the stream, then LocalFile, then data. For a
    /// stream it counts only the bytes left, so a 1000-byte stream at position 200 gives 800.
    /// </summary>
    protected internal long GetContentLength(ByteBuffer4 data)
    {
      if (UploadStream != null)
      {
        return UploadStream.AsStream.Length - UploadStream.AsStream.Position;
      }
      else if (LocalFile.Length() != 0)
      {
        return new FileFormatDetector(GetLocalFilePath()).H();
      }
      else if (data.J() != 0) return (data.J());
      else return 0;
    }

    protected internal void ValidateLocalFileReadable()
    {
      if (LocalFile.Length() > 0)
      {
        if (!new FileFormatDetector(GetLocalFilePath()).a())
          throw new MailProtocolException(611, "Cannot open file \"" + GetLocalFilePath() + "\" for reading.");
      }
    }

    /// <summary>
    /// Refuses to replace an existing file only for a download that starts at zero: StartByte is 0
    /// and Range is empty, ignored or starts with "0-". A resumed download may reuse the existing
    /// file even with Overwrite off.
    /// </summary>
    protected internal void ValidateLocalFileOverwrite()
    {
      if (LocalFile.Length() > 0)
      {
        bool exists = new FileFormatDetector(GetLocalFilePath()).a();

        if ((Overwrite == false) &&
            (exists == true) &&
            ((StartByte == 0) && ((IgnoreRange == true || Range.e() == 0) || (Range.StartsWith("0-") == true))))
        {
          throw new MailProtocolException(608, "LocalFile exists and Overwrite is set to False.");
        }
      }
    }

    /// <summary>
    /// Builds the value of the byte range header. With StartByte 0 and Range "100-199", it gives
    /// "bytes=100-199". With StartByte 50 and Range "100-199", it gives start 150 and end 199, so
    /// "bytes=150-199". With StartByte 50 and no Range, it gives "bytes=50-".
    /// </summary>
    protected internal void BuildRangeHeader(TextBuffer header)
    {
      header.o();
      if (StartByte <= 0 && Range.e() > 0)
      {
        header.k("bytes=");
        header.x(Range.n());
      }
      else if (StartByte > 0)
      {
        long start = StartByte;
        long end = -1;
        if (Range.e() > 0)
        {
          int dash = Range.IndexOf('-');
          if (!(dash > 0))
            throw new MailProtocolException(202, "The Range property's value is not formatted correctly.");

          // header is used as scratch space here to parse the start and end numbers before its
          // final value is written below.
          header.CopyFrom(Range);
          header.Slice(0, dash);
          start += header.ToLong();
          if (Range.e() > dash + 1)
          {
            header.k(Range.SubstringFrom(dash + 1));
            end = header.ToLong();
            // For example, StartByte 150 with Range "0-100" gives start 150, which is not below
            // end 100.
            if (!(start < end))
              throw new MailProtocolException(202, "The StartByte property must be less than the size of the byte range specified by the Range property.");
          }
        }
        header.k("bytes=");
        header.AppendLong(start);
        header.J('-');
        if (end > -1)
        {
          header.AppendLong(end);
        }
      }
    }

    /// <summary>
    /// A resumed download (nonzero StartByte, or a Range that is honoured and does not start at
    /// "0-") appends to its target instead of replacing it. Plain downloads append to LocalFile.
    /// Encrypted downloads append to the temporary file and cannot be resumed into a stream.
    /// </summary>
    protected internal void ResumeDownloadIfNeeded(bool decrypt)
    {
      if (StartByte > 0 || (this.IgnoreRange == false && Range.e() > 0 && Range.StartsWith("0-") == false))
      {
        if (decrypt == false || IsEncryptionRequired() == false)
        {
          if (LocalFile.Length() > 0)
          {
            SetAppend(true);
          }
        }
        else
        {
          if (DownloadStream != null) throw new MailProtocolException(609, "Resuming a download of an encrypted file to a stream is not supported.");
          if (DownloadTempFile.e() > 0)
          {
            SetAppend(true);
          }
        }
      }
    }

    /// <summary>
    /// An expected length of -1 leaves the progress total unknown until UpdateProgress reads it
    /// from the response.
    /// </summary>
    protected internal void Download(bool decrypt)
    {
      StartTransfer(decrypt, -1);
    }

    protected internal void StartTransfer(bool decrypt, long expectedLength)
    {
      BeginTransferCore(decrypt, expectedLength, true);
    }

    /// <summary>
    /// Checks the overwrite rule, re-applies the transfer limit, chooses where the response body
    /// goes and then arms response progress. Encrypted downloads go through a DecryptStream or a
    /// temporary file; other downloads go to DownloadStream or LocalFile, and with neither they
    /// stay in memory.
    /// </summary>
    protected internal void BeginTransferCore(bool decrypt, long expectedLength, bool startProgress)
    {
      if (DownloadStream == null && LocalFile.Length() > 0)
      {
        ValidateLocalFileOverwrite();
      }
      ResumeTransfer(true);
      if (decrypt && IsEncryptionRequired())
      {
        // Decryption happens while the data arrives; CompleteTransfer later takes the stream back
        // and FinishDecryption writes the final block.
        if (DownloadStream != null) base.SetProxyUrl((IStreamAdapter)new DecryptStream(DownloadStream, CreateDecryptor()));
        else
        {
          if (DownloadTempFile.e() == 0)
          {
            // An encrypted resume must append to an existing temporary file, so a freshly
            // generated name is not allowed.
            if (StartByte > 0 || (this.IgnoreRange == false && Range.e() > 0 && Range.StartsWith("0-") == false))
            {
              throw new MailProtocolException(610, "DownloadTempFile must be specified when resuming download of an encrypted file.");
            }
            WriteLocalFileName(DownloadTempFile);
          }
          base.SetDownloadFile(DownloadTempFile.n());
        }
      }
      else
      {
        if (DownloadStream != null)
        {
          base.SetProxyUrl(DownloadStream);
        }
        else if (LocalFile.Length() > 0)
        {
          base.SetDownloadFile(GetLocalFileSource());
        }
      }

      if (startProgress) StartResponseProgress(expectedLength);
    }

    /// <summary>
    /// Returns to the state before a transfer: progress idle, append off, no transfer limit, and
    /// targets and headers cleared by CompleteTransfer.
    /// </summary>
    protected internal void RestartTransfer()
    {
      this.EndProgress();
      SetAppend(false);
      ResumeTransfer(false);
      CompleteTransfer();
    }

    /// <summary>
    /// Runs after the response has arrived. If the body was neither streamed nor saved to a
    /// temporary file, it is read into data when there is no LocalFile; otherwise the local file is
    /// made to exist. An encrypted temporary file is then decrypted into LocalFile or data.
    /// </summary>
    protected internal void ProcessRequestData(ByteBuffer4 data, bool decrypt)
    {
      if ((decrypt == false || DownloadTempFile.e() == 0) && DownloadStream == null)
      {
        if (LocalFile.Length() == 0)
        {
          ReadResponseBody(data);
        }
        else
        {
          EnsureLocalFileExists();
        }
      }
      if (decrypt && DownloadTempFile.e() > 0)
      {
        try
        {
          this.TransformData(DownloadTempFile.n(), false, data, null);
        }
        finally
        {
          // The temporary file is deleted and its name cleared even if decryption fails, so the
          // next download starts without it.
          DeleteFileQuietly(DownloadTempFile.n());
          DownloadTempFile.o();
        }
      }
    }

    /// <summary>
    /// Attaches the upload source in the order fileName, UploadStream, LocalFile, and returns
    /// false; it returns true only when none exists, so the caller must send in-memory data itself.
    /// </summary>
    protected internal bool TryTransferFile(string fileName)
    {
      if (GetLength(fileName) > 0) this.SetAttachedFile(fileName);
      else if (UploadStream != null) base.SetUploadStream(UploadStream);
      else if (LocalFile.Length() > 0) this.SetAttachedFile(GetLocalFilePath());
      else return true;

      return false;
    }

    private void ReadFragment(IStreamAdapter source, ByteBuffer4 data, bool fromFile, long totalLength, ByteBuffer4 fragment)
    {
      // The fragment is FragmentSize bytes or whatever remains after StartByte, whichever is
      // smaller; with 25 MiB in total, 10 MiB fragments and StartByte at 20 MiB, it is 5 MiB.
      int fragmentLength = (int)((totalLength - StartByte) > FragmentSize ? FragmentSize : (totalLength - StartByte));
      if (UploadStream != null || fromFile == true)
      {
        fragment.T(fragmentLength);
        int remaining = fragmentLength;
        // ReadBlock may return fewer bytes than asked for, so reading continues until the whole
        // fragment is filled.
        while (remaining > 0)
        {
          try
          {
            remaining -= source.ReadBlock(fragment.n(), fragmentLength - remaining, remaining);
          }
          catch (System.IO.IOException theIOException)
          {
            fragment.e();
            if (fromFile == true) throw new MailProtocolException(611, "Error when reading file: " + MailProtocolException.DescribeError(theIOException));
            else throw new MailProtocolException(612, "Error when reading stream: " + MailProtocolException.DescribeError(theIOException));
          }
        }
      }
      else
      {
        // For in-memory data, the fragment is taken from data starting at StartByte.
        fragment.o(data.S((int)StartByte), fragmentLength);
      }
    }

    /// <summary>
    /// Uploads totalLength bytes from fileName, LocalFile, UploadStream or data in FragmentSize
    /// pieces, passing each one to OnFragmentData and raising FireFragmentComplete after it. At the
    /// end StartByte and the counters are reset, and the reader is closed, and the upload stream
    /// too when GetCloseStreamAfterTransfer says so.
    /// </summary>
    protected internal void RunFragmentedTransfer(long totalLength, ByteBuffer4 data, string fileName)
    {
      if (totalLength == 0)
      {
        try
        {
          // An empty upload still reports 0% and then 100%; handler exceptions here are ignored.
          FireProgress(0, 0, 0, 0);
        }
        catch (System.Exception)
        {
        }
        try
        {
          FireProgress(0, 0, 0, 100);
        }
        catch (System.Exception)
        {
        }
      }
      else
      {
        bool fromFile = false;
        FileReader reader = null;
        // A file wins over the upload stream, and the reader is positioned at StartByte so a
        // resumed upload skips the bytes already sent.
        if (GetLength(fileName) > 0 || (UploadStream == null && (LocalFile.Length() > 0)))
        {

          string path = GetLength(fileName) > 0 ? fileName : GetLocalFilePath();
          try
          {
            reader = new FileReader(path);
            if (StartByte > 0) reader.Seek(StartByte);
          }
          catch (System.Exception)
          {
            if (reader != null)
            {
              try
              {
                reader.CloseAdapter();
              }
              catch (System.IO.IOException)
              {
              }
            }
            throw new MailProtocolException(611, "Cannot open file \"" + path + "\" for reading.");
          }
          fromFile = true;
        }

        else if (UploadStream != null && StartByte > 0)
        {
          try
          {
            UploadStream.Seek(StartByte);
          }
          catch (System.Exception)
          {
            throw new MailProtocolException(612, "Could not seek upload stream to StartByte.");
          }
        }

        // Rounded-up division: 25 MiB in 10 MiB fragments gives 2 + 1 = 3.
        fragmentCount = (int)(totalLength / FragmentSize) + ((totalLength % FragmentSize == 0) ? 0 : 1);
        // Counts the fragments already sent; StartByte at 20 MiB with 10 MiB fragments gives 2, so
        // the first fragment sent here reports 3 of 3.
        fragmentIndex = (int)(StartByte / FragmentSize);

        if (StartByte < totalLength)
        {
          BeginFragmentProgress(totalLength);
          try
          {
            ByteBuffer4 fragment = new ByteBuffer4();
            // Nothing in this loop moves StartByte, so it ends only when the fragment handling
            // advances StartByte up to totalLength.
            while (StartByte < totalLength)
            {
              ReadFragment(fromFile ? reader : UploadStream, data, fromFile, totalLength, fragment);
              OnFragmentData(fragment, totalLength);
              fragmentIndex++;
              // A one-element array lets the FireFragmentComplete handler request an abort; the
              // base handler leaves it false.
              bool[] abort = new[]{false};
              FireFragmentComplete(fragmentIndex, fragmentCount, abort);
              if (abort[0])
              {
                throw new MailProtocolException(606, "Upload was aborted by user.");
              }
            }
          }
          catch (MailProtocolException)
          {
            if (fromFile == true)
            {
              try
              {
                reader.CloseAdapter();
              }
              catch (System.IO.IOException)
              {
              }
            }
            throw;
          }
          finally
          {
            // Closes the progress run started by BeginFragmentProgress, whether the loop succeeds
            // or fails.
            this.EndProgress();
          }
        }

        StartByte = 0;
        fragmentIndex = fragmentCount = 0;

        if (UploadStream != null)
        {
          if (GetCloseStreamAfterTransfer())
          {
            try
            {
              UploadStream.CloseAdapter();
            }
            catch (System.Exception theE)
            {
              throw new MailProtocolException(612, "Error when closing stream: " + MailProtocolException.DescribeError(theE));
            }
          }
        }

        if (fromFile == true)
        {
          try
          {
            reader.CloseAdapter();
          }
          catch (System.IO.IOException theIOException)
          {
            throw new MailProtocolException(611, "Error when closing file: " + MailProtocolException.DescribeError(theIOException));
          }
        }
      }
    }

    protected internal virtual void OnFragmentData(ByteBuffer4 fragment, long totalLength)
    {
    }

    /// <summary>
    /// Percent of base plus current against the total; for example 512 of 2048 gives 25. -1 means
    /// unknown. An empty total in a running state counts as 100, so a zero-byte transfer still
    /// reaches completion.
    /// </summary>
    private int GetProgressPercent()
    {
      long done = progressBase + progressCurrent;

      if (progressTotal == -1) return -1;
      else if (done == 0)
      {
        if ((progressTotal == 0) && ((progressState == 2) || (progressState == 4))) return 100;
        else return 0;
      }
      else if (done == progressTotal) return 100;
      else return (int)((done / (double)progressTotal) * 100);
    }

    /// <summary>
    /// A negative expectedLength leaves the total at -1, and state 3 of UpdateProgress fills it in
    /// from the response. Without ProgressAbsolute, StartByte is taken off the total so percentages
    /// cover only this pass.
    /// </summary>
    protected internal void StartResponseProgress(long expectedLength)
    {
      this.EndProgress();
      progressBase = ProgressAbsolute ? StartByte : 0;
      progressCurrent = 0;

      if (!(expectedLength < 0))
      {
        progressTotal = expectedLength;
        if (!ProgressAbsolute) progressTotal -= StartByte;
      }

      progressState = 3;
    }

    /// <summary>
    /// Only the outermost call resets and arms progress; inner calls just deepen the nesting, so
    /// each call needs a matching EndProgress.
    /// </summary>
    protected internal void BeginFragmentProgress(long totalLength)
    {
      if (progressDepth == 0)
      {
        this.EndProgress();
        progressDepth++;

        progressBase = ProgressAbsolute ? StartByte : 0;
        progressCurrent = 0;
        progressTotal = totalLength;
        if (!ProgressAbsolute) progressTotal -= StartByte;

        progressState = 1;
      }
      else progressDepth++;
    }

    /// <summary>
    /// Skips events that change the percent by less than ProgressStep, but always reports -1 and
    /// 100; with step 5 and a last report of 20, 23 is skipped and 25 is sent.
    /// </summary>
    private void ReportProgress(int direction)
    {
      int percent = GetProgressPercent();
      if ((percent != -1) && (percent != 100) && ((percent - lastPercent) < ProgressStep)) return;
      lastPercent = percent;
      FireProgress(direction, progressBase + progressCurrent, progressTotal, lastPercent);
    }

    protected internal void EndProgress()
    {
      ResetProgress(false);
    }

    /// <summary>
    /// force skips the nesting check so a completed transfer returns to idle at once; otherwise
    /// only the last ResetProgress clears the state.
    /// </summary>
    private void ResetProgress(bool force)
    {
      progressDepth--;
      if (!force && progressDepth > 0) return;
      progressDepth = 0;
      progressState = 0;
      progressBase = progressTotal = progressCurrent = -1;
      lastPercent = -1;
    }

    /// <summary>
    /// bytesTransferred is -1 for a start event, -2 for an end event, and otherwise the running
    /// count from a transfer event. States 1 and 2 react only to direction 0, and states 3 and 4
    /// only to direction 1, so events in the other direction of the same exchange are ignored.
    /// </summary>
    private void UpdateProgress(int direction, long bytesTransferred)
    {
      if (progressState == 0) return;
      if (progressState <= 2 && direction != 0) return;
      if (progressState >= 3 && direction != 1) return;

      switch (progressState)
      {
        case 1:
          try
          {
            this.ReportProgress(direction);
          }
          finally
          {
            progressState = 2;
          }
          break;
        case 2:
          // Start events carry no count and are ignored once fragment progress is running.
          if (bytesTransferred == -1) return;
          if (bytesTransferred == -2)
          {
            if ((progressBase + progressCurrent) == progressTotal)
            {
              bytesTransferred = 0;
            }
            else
            {
              // End of a request that did not reach the total: the finished bytes move into base,
              // so the next fragment's counts, which start again at 0, add on top. After a 10 MiB
              // fragment, 3 MiB of the next one reports 13 MiB.
              progressBase += progressCurrent;
              progressCurrent = 0;
              break;
            }
          }
          else if (progressBase + bytesTransferred > progressTotal)
          {
            // Caps the count so base plus current never goes past the total.
            bytesTransferred = progressTotal - progressBase;
          }
          if (!((bytesTransferred) < 0))
            progressCurrent = bytesTransferred;
          try
          {
            this.ReportProgress(direction);
          }
          finally
          {
            // Reaching the total resets progress even when it is nested, so no further events are
            // raised for this run.
            if ((progressBase + progressCurrent) == progressTotal)
            {
              this.ResetProgress(true);
            }
          }
          break;
        case 3:
          if (progressTotal < 0)
          {
            // While sending with no body delimiter the total stays unknown; otherwise the expected
            // response length is used, plus StartByte in absolute mode.
            if ((this.GetResponseState() == (int)TransferDirections.tdSend) && (GetBodyMode() == (int)Delimiters.dtNone))
            {
              progressTotal = -1;
            }
            else
            {
              progressTotal = base.transferStates[1].expectedLength;
              if (ProgressAbsolute) progressTotal += StartByte;
            }
          }
          try
          {
            this.ReportProgress(direction);
          }
          finally
          {
            progressState = 4;
          }
          break;
        case 4:
          if (bytesTransferred == -2)
          {
            if ((progressBase + progressCurrent) == progressTotal)
            {
              bytesTransferred = 0;
            }
            else if (progressTotal == -1)
            {
              // An end event with an unknown total finishes the run, because no byte count can
              // ever match it.
              this.ResetProgress(true);
              break;
            }
          }
          if (!((bytesTransferred) < 0))
            progressCurrent = bytesTransferred;
          try
          {
            this.ReportProgress(direction);
          }
          finally
          {
            if ((progressBase + progressCurrent) == progressTotal)
            {
              this.ResetProgress(true);
            }
          }
          break;
      }
    }

    /// <summary>
    /// Sends a text body and always parses the response.
    /// </summary>
    protected internal void SendRequestText(string url, int action, string body)
    {
      this.SendRequestBytes(url, action, body, true);
    }

    protected internal void SendRequestBytes(string url, int action, string body, bool parseResponse)
    {
      // -1 is passed as the length of the converted body.
      SendRequestRaw(url, action, Base64Util.Kw(body), -1, parseResponse);
    }

    /// <summary>
    /// Clears headers, file targets and both streams after a transfer. The current base stream is
    /// taken before it is detached, so FinishDecryption can still write the final block of a
    /// DecryptStream.
    /// </summary>
    protected internal virtual void CompleteTransfer()
    {
      this.RequestHeaders.Clear();
      ExtraHeaders.Clear();
      base.SetDownloadFile("");
      this.SetAttachedFile("");
      IStreamAdapter stream = ((ComponentBase)this).H();
      base.SetProxyUrl((IStreamAdapter)null);
      base.SetUploadStream(null);
      FinishDecryption(stream);
    }

    /// <summary>
    /// A leading UTF-8 byte order mark is skipped before the body is turned into text.
    /// </summary>
    protected internal void GetResponseText(TextBuffer result)
    {
      byte[] body = GetResponseBody();
      if (ByteBuffer.StartsWithBytes(body, Utf8Bom))
        result.k(Base64Util.o(body, Utf8Bom.Length, body.Length - Utf8Bom.Length));
      else
        result.k(Base64Util.KX(body));
    }

    protected internal virtual void OnHeadResponse()
    {
    }

    protected internal void ReadResponseBody(ByteBuffer4 data)
    {
      data.k(GetResponseBody());
    }

    /// <summary>
    /// PATCH and MOVE are sent as PUT, with the real verb passed to SetRedirectUrl; the finally
    /// block clears it so the next request is not affected.
    /// </summary>
    protected internal void PerformRequest(int action, bool parseResponse)
    {
      MailProtocolException error = null;
      TextBuffer response;
      try
      {
        if (action == (int)HTTPActions.atPatch)
        {
          SetRedirectUrl("PATCH");
          action = (int)HTTPActions.atPut;
        }
        else if (action == (int)HTTPActions.atMove)
        {
          SetRedirectUrl("MOVE");
          action = (int)HTTPActions.atPut;
        }
        SendAction(action);
      }
      catch (MailProtocolException theEx1)
      {
        error = theEx1;
      }
      finally
      {
        SetRedirectUrl("");
      }

      response = new TextBuffer();
      // On failure, a non-empty response is passed to OnResponseError unless the code is 301 or
      // 201; otherwise a HEAD request gives OnHeadResponse a chance to run. The original error is
      // rethrown in every case.
      if (error != null)
      {
        GetResponseText(response);
        if ((response.e() > 0) &&
              (error.GetErrorCode() != 301) &&
              (error.GetErrorCode() != 201))
        {
          OnResponseError(response);
          throw error;
        }

        if (action == (int)HTTPActions.atHead)
        {
          OnHeadResponse();
        }
        throw error;
      }

      if (parseResponse)
      {
        GetResponseText(response);
        OnResponseReceived(response);
      }
    }

    /// <summary>
    /// Request text is the sent header bytes, if any, followed by the logged transfer bytes.
    /// </summary>
    private void WriteRawRequest(TextBuffer result)
    {
      if (HasTransferLog() == false)
      {
        throw new MailProtocolException(602, "You must set TransferredRequest to ON first.");
      }

      result.x((sentHeaderBytes != null ? ByteSlicer.GetDefaultString(sentHeaderBytes) : "") + ByteSlicer.GetDefaultString(transferLog.ToArray()));
    }

    /// <summary>
    /// Response text is the status line, the headers and the body, separated by CRLF.
    /// </summary>
    private void WriteRawResponse(TextBuffer result)
    {
      if (HasTransferLog() == false)
      {
        throw new MailProtocolException(602, "You must set TransferredRequest to ON first.");
      }

      result.x(GetStatusLine() + "\r\n" + GetTransferredHeaders() + "\r\n" + ByteSlicer.ToText(GetResponseBody()));
    }

    /// <summary>
    /// Returns the value of the first response header that matches, or "" when none does.
    /// </summary>
    protected internal string GetHeaderValue(string name)
    {
      ObjectList2 headers = GetResponseHeaders();
      for (int index = 0; index < headers.Count; index++)
      {
        HeaderEntry header = (HeaderEntry)headers[index];
        if (header.e(name))
          return header.V();
      }

      return "";
    }

    /// <summary>
    /// Appends the request and response to RawRequest and RawResponse, with marker lines when
    /// LogEnabled is set; errors are ignored, so logging cannot fail a transfer.
    /// </summary>
    protected internal void LogTransferDetails()
    {
      if (!HasTransferLog()) return;

      try
      {
        if (LogEnabled) RawRequest.x("*********BEGIN REQUEST*********\r\n");
        WriteRawRequest(RawRequest);
        if (LogEnabled)
        {
          RawRequest.x("\r\n*********END REQUEST*********\r\n");
          RawResponse.x("*********BEGIN RESPONSE*********\r\n");
        }
        WriteRawResponse(RawResponse);
        if (LogEnabled) RawResponse.x("\r\n*********END RESPONSE*********\r\n");
      }
      catch (System.Exception)
      {

      }
    }

    protected internal void ClearLogBuffers()
    {
      RawRequest.o();
      RawResponse.o();
    }

    /// <summary>
    /// Adds a name/value pair to RequestHeaders and keeps any earlier entry with the same name.
    /// </summary>
    protected internal void SetCookie(string name, string value)
    {
      AddHeaderEntry(RequestHeaders, name, value, true);
    }

    protected internal void AddRequestHeaderInt(string name, int value)
    {
      TextPair header = new TextPair();
      header.SetName(name);
      header.SetValueLength(value);
      AddOrReplaceHeader(RequestHeaders, header, true);
    }

    protected internal void AddRequestHeaderLong(string name, long value)
    {
      TextPair header = new TextPair();
      header.SetName(name);
      header.SetValueLong(value);
      AddOrReplaceHeader(RequestHeaders, header, true);
    }

    /// <summary>
    /// Goes to RequestHeaders like SetCookie, but null or empty values are dropped.
    /// </summary>
    protected internal void AddHeaderIfNotEmpty(string name, string value)
    {
      if (value != null && GetLength(value) > 0) this.SetCookie(name, value);
    }

    protected internal void AddExtraHeaderInt(string name, int value)
    {
      TextPair header = new TextPair();
      header.SetName(name);
      header.SetValueLength(value);
      AddOrReplaceHeader(ExtraHeaders, header, false);
    }

    protected internal void AddExtraHeaderLong(string name, long value)
    {
      TextPair header = new TextPair();
      header.SetName(name);
      header.SetValueLong(value);
      AddOrReplaceHeader(ExtraHeaders, header, false);
    }

    protected internal void AddExtraHeader(string name, string value)
    {
      AddHeaderEntry(ExtraHeaders, name, value, false);
    }

    protected internal void AddHeaderEntry(ObjectList2 headers, string name, string value, bool allowDuplicates)
    {
      TextPair header = new TextPair();
      header.SetName(name);
      header.SetValue(value);
      AddOrReplaceHeader(headers, header, allowDuplicates);
    }

    /// <summary>
    /// Entries without a name are ignored. With duplicates allowed the header is always appended;
    /// otherwise the first entry with that name gets the new value. For example, adding "x-a: 2"
    /// when "x-a: 1" exists leaves one entry with value 2.
    /// </summary>
    private void AddOrReplaceHeader(ObjectList2 headers, TextPair header, bool allowDuplicates)
    {
      if (GetLength(header.GetName()) == 0) return;

      int index = allowDuplicates ? -1 : this.IndexOfHeader(headers, header.GetName());
      if (index >= 0)
        ((TextPair)headers[index]).SetValue(header.GetValue());
      else
        headers.Add(header);
    }

    protected internal void AddExtraHeaderIf(bool condition, string name, int value)
    {
      if (condition) AddExtraHeaderInt(name, value);
    }

    protected internal void AddExtraHeaderStringIf(bool condition, string name, string value)
    {
      if (condition) AddExtraHeader(name, value);
    }

    protected internal void AddExtraHeaderIfValid(string name, string value)
    {
      AddExtraHeaderStringIf(value != null && GetLength(value) > 0, name, value);
    }

    protected internal bool ContainsHeader(ObjectList2 headers, string name)
    {
      return this.IndexOfHeader(headers, name) >= 0;
    }

    /// <summary>
    /// Linear search through CompareIgnoreCase; returns -1 when no entry matches.
    /// </summary>
    protected internal int IndexOfHeader(ObjectList2 headers, string name)
    {
      for (int index = 0; index < headers.Count; index++)
      {
        TextPair header = (TextPair)headers[index];
        if (this.CompareIgnoreCase(name, header.GetName()) == 0)
        {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// True only when every bit of flag is set: value 6 with flag 2 is true, with flag 3 it is
    /// false, because 6 &amp; 3 = 2.
    /// </summary>
    protected internal bool HasFlag(int value, int flag)
    {
      return ((value & flag) == flag);
    }

    protected internal void WriteDate(TextBuffer result)
    {
      result.k(ByteSlicer.NewUniqueId());
    }

    /// <summary>
    /// result is emptied first, so an empty list gives empty text; ["a", "b"] with "," gives "a,b".
    /// </summary>
    protected internal void JoinValues(StringList2 values, string separator, TextBuffer result)
    {
      result.o();
      if (values.GetCount() == 0) return;

      for (int index = 0; index < values.GetCount(); index++)
      {
        if (index > 0)
        {
          result.x(separator);
        }
        result.x(values.GetItem(index));
      }
    }

    protected internal void SplitValues(string text, string separator, StringList2 values)
    {
      SplitValuesInto(text, separator, values, true, false, false);
    }

    /// <summary>
    /// Empty text returns before values is cleared, so the list keeps its old contents. Otherwise
    /// each item is trimmed if asked, and empty items and repeats are dropped unless allowed; if
    /// the reader yields " a", "b " and "a", the list ends as a, b.
    /// </summary>
    protected internal void SplitValuesInto(string text, string separator, StringList2 values, bool trim, bool keepEmpty, bool allowDuplicates)
    {
      if (GetLength(text) == 0) return;
      LineReader2 reader = new LineReader2(text, separator, false);
      reader.a(!keepEmpty);

      values.Clear();
      TextBuffer item = new TextBuffer();

      while (reader.a())
      {
        item.k(reader.V());
        if (trim)
        {
          item.Trim();
          if (!keepEmpty && item.e() == 0)
          {
            continue;
          }
        }

        if (!allowDuplicates && values.FindIndex(item.n()) >= 0)
        {
          continue;
        }
        values.Add(item.n());
      }
    }

    /// <summary>
    /// Rejoins the trimmed list with empty items and repeats removed; result is left untouched for
    /// empty text.
    /// </summary>
    protected internal void GetSplitValues(string text, string separator, TextBuffer result)
    {
      if (GetLength(text) == 0) return;

      StringList2 values = new StringList2();
      SplitValues(text, separator, values);
      this.JoinValues(values, separator, result);
    }

    /// <summary>
    /// With isFolder false the last "/" splits the path: "a/b/c.txt" gives folder "a/b" and name
    /// "c.txt", and "a/" gives folder "a" with name unchanged. With isFolder true a leading "/" is
    /// removed and the first "/" splits, so "/a/b" gives folder "a" and name "b".
    /// </summary>
    public static void SplitPath(string path, TextBuffer folder, TextBuffer name, bool isFolder)
    {
      folder.k(path);
      // Trim the final separator, if any:
      if (isFolder && folder.StartsWith("/"))
      {
        folder.SliceFrom(1);
      }
      int separatorIndex = isFolder ? folder.IndexOf("/") : folder.LastIndexOf("/");
      if (separatorIndex > -1)
      {
        if (separatorIndex < folder.e() - 1)
        {
          name.k(folder.SubstringFrom(separatorIndex + 1));
        }
        folder.Slice(0, separatorIndex);
      }
      else
      {
        if (!isFolder)
        {
          name.k(folder.n());
          folder.k("");
        }
      }
    }

    protected internal void CheckValuePresent(string value, string message)
    {
      CheckValue(value, message, false);
    }

    /// <summary>
    /// A null or empty value throws 604 when isState is set and 202 otherwise.
    /// </summary>
    protected internal void CheckValue(string value, string message, bool isState)
    {
      if (value == null || GetLength(value) == 0) throw new MailProtocolException(isState ? 604 : 202, message);
    }

    /// <summary>
    /// The -2 tells UpdateProgress that a request ended, which folds or completes the progress
    /// count.
    /// </summary>
    public override void FireEndTransfer(int direction)
    {
      if (events != null) events.FireEndTransfer(direction);
      this.UpdateProgress(direction, -2);
    }

    public override void FireError(int errorCode, string description)
    {
      if (events != null) events.FireError(errorCode, description);
    }

    /// <summary>
    /// Override to report fragments; setting interrupt[0] to true makes RunFragmentedTransfer abort
    /// with error 606.
    /// </summary>
    public virtual void FireFragmentComplete(int fragmentNumber, int totalFragments, bool[] interrupt)
    {

    }

    public override void FireHeader(string field, string value)
    {
      if (events != null) events.FireHeader(field, value);
    }

    public override void FireLog(int logLevel, string message, string logType)
    {
      if (events != null) events.FireLog(logLevel, message, logType);
    }

    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
    {
      if (events != null) events.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
    }

    /// <summary>
    /// The -1 moves progress from armed to running and fires the first progress event.
    /// </summary>
    public override void FireStartTransfer(int direction)
    {
      if (events != null) events.FireStartTransfer(direction);
      this.UpdateProgress(direction, -1);
    }

    public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
    {
      if (allowTransferEventOnly == true) ResetTransferLog();
      if (events != null) events.FireTransfer(direction, bytesTransferred, percentDone, text);
      // GetTotalBytes gives the running byte count for this request, which UpdateProgress turns
      // into a percentage.
      this.UpdateProgress(direction, GetTotalBytes());
    }

    /// <summary>
    /// Checked by GetResponseText at the start of the response body.
    /// </summary>
    public static byte[] Utf8Bom = new byte[]{0xEF, 0xBB, 0xBF};
  }
}
