/*
 * Wraps an Azure Blob storage client in a designer-friendly component and adds one EventArgs class
 * per event it can raise. Property reads and writes and method calls are forwarded to the inner
 * BlobStorage.BlobStorageClient, and only its MailProtocolException is rethrown as
 * CloudStorageAzureblobException. The client is built with this component, which implements the
 * client's event interfaces, and the public Fire methods are where events enter. Each Fire method
 * fills an args object, calls handlers either directly or marshalled through InvokeThrough, and
 * sends handler exceptions to OnError and to the client's error state. The constructor sets client
 * defaults and then checks licensing, and every operation method calls RTKCheck before it
 * delegates.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.IO;
using System.Text;
using System.Threading;

namespace nsoftware.CloudStorage {
  #region Event Handler Arg Classes
  /// <summary>
  /// Carries one listed blob. The Fire method writes the underscore fields directly, and handlers
  /// see them only through read-only properties.
  /// </summary>
  public class AzureblobBlobListEventArgs : EventArgs {
    /// <summary>
    /// Defaults to ISO-8859-1 until the Fire method copies in the client's charset.
    /// </summary>
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    /// <summary>
    /// The getter returns the encoding's web name, so a value set under an alias can read back
    /// under the canonical name.
    /// </summary>
    public String Charset {
      get { return encoding.WebName; }
      set {
        // A new Encoding is looked up only when the name differs. An unknown name makes
        // GetEncoding throw, and the previous encoding is then kept.
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Name;
    public String Name { get { return _Name; } }

    public String _Container;
    public String Container { get { return _Container; } }

    /// <summary>
    /// The blob type is a raw int from the client and is not mapped to an enum here.
    /// </summary>
    public int _BlobType;
    public int BlobType { get { return _BlobType; } }

    public String _Snapshot;
    public String Snapshot { get { return _Snapshot; } }

    public long _ContentLength;
    public long ContentLength { get { return _ContentLength; } }

    public String _ContentType;
    public String ContentType { get { return _ContentType; } }

    public String _CreatedTime;
    public String CreatedTime { get { return _CreatedTime; } }

    public String _ModifiedTime;
    public String ModifiedTime { get { return _ModifiedTime; } }

    public String _ETag;
    public String ETag { get { return _ETag; } }

    public bool _SoftDeleted;
    public bool SoftDeleted { get { return _SoftDeleted; } }

    public bool _IsLeased;
    public bool IsLeased { get { return _IsLeased; } }

    /// <summary>
    /// A raw int lease state, passed on unchanged from FireBlobList's leaseState argument.
    /// </summary>
    public int _LeaseState;
    public int LeaseState { get { return _LeaseState; } }

  }

  /// <summary>
  /// Carries one block from a block listing: its id, a raw int block type and its size.
  /// </summary>
  public class AzureblobBlockListEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Id;
    public String Id { get { return _Id; } }

    public int _BlockType;
    public int BlockType { get { return _BlockType; } }

    public int _Size;
    public int Size { get { return _Size; } }

  }

  /// <summary>
  /// Carries one listed container, with lease status and the last-modified time held as a string.
  /// </summary>
  public class AzureblobContainerListEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Name;
    public String Name { get { return _Name; } }

    public String _ModifiedTime;
    public String ModifiedTime { get { return _ModifiedTime; } }

    public String _ETag;
    public String ETag { get { return _ETag; } }

    public bool _IsLeased;
    public bool IsLeased { get { return _IsLeased; } }

    public int _LeaseState;
    public int LeaseState { get { return _LeaseState; } }

  }

  /// <summary>
  /// Carries only the transfer direction, as the raw int given to FireEndTransfer.
  /// </summary>
  public class AzureblobEndTransferEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public int _Direction;
    public int Direction { get { return _Direction; } }

  }

  /// <summary>
  /// Error details for OnError. ReportEventError fills this with code -1 when a handler in another
  /// event throws.
  /// </summary>
  public class AzureblobErrorEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public int _ErrorCode;
    public int ErrorCode { get { return _ErrorCode; } }

    public String _Description;
    public String Description { get { return _Description; } }

  }

  /// <summary>
  /// Reports progress through a block-based upload by fragment number and total count.
  /// </summary>
  public class AzureblobFragmentCompleteEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public int _FragmentNumber;
    public int FragmentNumber { get { return _FragmentNumber; } }

    public int _FragmentCount;
    public int FragmentCount { get { return _FragmentCount; } }

    /// <summary>
    /// Writable, unlike the other fields. FireFragmentComplete copies whatever the handler leaves
    /// here back into the caller's interrupt[0].
    /// </summary>
    public bool _Interrupt;
    public bool Interrupt {
      get { return _Interrupt; }
      set { _Interrupt = value; }
    }

  }

  /// <summary>
  /// One header line as separate field and value strings.
  /// </summary>
  public class AzureblobHeaderEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Field;
    public String Field { get { return _Field; } }

    public String _Value;
    public String Value { get { return _Value; } }

  }

  /// <summary>
  /// One log message, its numeric level and a type string.
  /// </summary>
  public class AzureblobLogEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    /// <summary>
    /// An int level whose scale is set by the client and not checked here.
    /// </summary>
    public int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }

    public String _Message;
    public String Message { get { return _Message; } }

    public String _LogType;
    public String LogType { get { return _LogType; } }

  }

  /// <summary>
  /// One metadata item together with the container, blob and snapshot it belongs to.
  /// </summary>
  public class AzureblobMetadataListEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Container;
    public String Container { get { return _Container; } }

    public String _Blob;
    public String Blob { get { return _Blob; } }

    public String _Snapshot;
    public String Snapshot { get { return _Snapshot; } }

    public String _Name;
    public String Name { get { return _Name; } }

    public String _Value;
    public String Value { get { return _Value; } }

  }

  /// <summary>
  /// One common prefix found while listing blobs.
  /// </summary>
  public class AzureblobPrefixListEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Prefix;
    public String Prefix { get { return _Prefix; } }

  }

  /// <summary>
  /// Progress of an upload or download. PercentDone comes from the caller and is not computed from
  /// the byte counts here.
  /// </summary>
  public class AzureblobProgressEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public int _Direction;
    public int Direction { get { return _Direction; } }

    public long _BytesTransferred;
    public long BytesTransferred { get { return _BytesTransferred; } }

    public long _TotalBytes;
    public long TotalBytes { get { return _TotalBytes; } }

    public int _PercentDone;
    public int PercentDone { get { return _PercentDone; } }

  }

  /// <summary>
  /// Lets a handler inspect the server certificate and decide whether to accept it through Accept.
  /// </summary>
  public class AzureblobSSLServerAuthenticationEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public byte[] _CertEncodedB;
    public byte[] CertEncodedB { get { return _CertEncodedB; } }

    /// <summary>
    /// Converts the stored bytes to Base64 on every read, so repeated reads make new strings.
    /// </summary>
    public String CertEncoded { get { return Core.AToBase64String(_CertEncodedB); } }

    public String _CertSubject;
    public String CertSubject { get { return _CertSubject; } }

    public String _CertIssuer;
    public String CertIssuer { get { return _CertIssuer; } }

    public String _Status;
    public String Status { get { return _Status; } }

    /// <summary>
    /// Starts as the caller's accept[0]. FireSSLServerAuthentication writes the final value back
    /// into that array after the handlers run.
    /// </summary>
    public bool _Accept;
    public bool Accept {
      get { return _Accept; }
      set { _Accept = value; }
    }

  }

  /// <summary>
  /// One status message about the secure connection.
  /// </summary>
  public class AzureblobSSLStatusEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public String _Message;
    public String Message { get { return _Message; } }

  }

  /// <summary>
  /// Carries the direction when a document starts transferring.
  /// </summary>
  public class AzureblobStartTransferEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public int _Direction;
    public int Direction { get { return _Direction; } }

  }

  /// <summary>
  /// One chunk of transferred data, with raw bytes in TextB and a decoded view in Text.
  /// </summary>
  public class AzureblobTransferEventArgs : EventArgs {
    private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    public String Charset {
      get { return encoding.WebName; }
      set {
        if (value != encoding.WebName)
          encoding = System.Text.Encoding.GetEncoding(value);
      }
    }

    public int _Direction;
    public int Direction { get { return _Direction; } }

    public long _BytesTransferred;
    public long BytesTransferred { get { return _BytesTransferred; } }

    public int _PercentDone;
    public int PercentDone { get { return _PercentDone; } }

    public byte[] _TextB;
    public byte[] TextB { get { return _TextB; } }

    /// <summary>
    /// Decodes TextB with this object's Charset on each read, which the Fire method sets from the
    /// client, so a handler that changes Charset changes how later reads decode.
    /// </summary>
    public String Text { get { return Core.BytesToString(_TextB, Charset); } }

  }

  #endregion

  /// <summary>
  /// The license provider attribute makes LicenseManager.Validate in the constructor use the
  /// extra-values provider class for this type.
  /// </summary>
  [LicenseProvider(typeof(AzureblobExtraValues))]
  [DefaultEvent("OnTransfer")]
  public class Azureblob : System.ComponentModel.Component, BlobStorage.IBlobListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
    /// <summary>
    /// The wrapped client that holds all state. Every property and method goes through it, and
    /// Dispose releases it.
    /// </summary>
    BlobStorage.BlobStorageClient obj;
    /// <summary>
    /// Lock object shared with the client at construction. InvokeEvent locks and waits on it while
    /// a marshalled handler runs.
    /// </summary>
    object syncObj;

    /// <summary>
    /// Returns the stored HTTP context or the base lookup. Any exception during lookup gives null,
    /// so the constructor's licensing branch never sees an exception from here.
    /// </summary>
    private static object GetHttpContext()
    {
      try
      {
        return httpCtx ?? GetHttpContextBase();
      }
      catch
      {
        return null;
      }
    }

    private static object GetHttpContextBase()
    {
      return null;
    }


    /// <summary>
    /// Parameterless constructor, chained to the full constructor with no container and no runtime
    /// key.
    /// </summary>
    public Azureblob()
      : this(null, null)
    {
    }

    /// <summary>
    /// Supplying a runtime key selects the runtime-key licensing path in the full constructor.
    /// </summary>
    public Azureblob(string rtk)
      : this(null, rtk)
    {
    }

    /// <summary>
    /// For designer use. The container owns the component and disposes it with the container.
    /// </summary>
    public Azureblob(System.ComponentModel.IContainer container)
      : this(container, null)
    {
    }

    /// <summary>
    /// Set after the first successful runtime key activation, so RTKCheck activates at most once
    /// per instance.
    /// </summary>
    bool rtk_pass;
    /// <summary>
    /// Builds the client, applies defaults, then licenses the instance by one of three paths: an
    /// explicit runtime key, runtime validation inside an HTTP context, or plain LicenseManager
    /// validation.
    /// </summary>
    public Azureblob(System.ComponentModel.IContainer container, string rtk)
    {
      // Adding to the container ties this component's disposal to the container's disposal.
      if (container != null)
        container.Add(this);

      try 
      {
        // Created before the client so both use the same lock object.
        this.syncObj = new object();
        // Passes this component as the event sink, so the client's events arrive through the Fire
        // methods below.
        obj = new BlobStorage.BlobStorageClient(this, syncObj);
         obj.SetText("CloudStorage");
         obj.SetTag("8669");
         // Begins with an empty endpoint, which the Authorization property reads and writes.
         obj.SetOverrideEndpoint("");
         obj.SetEncryptionAlgorithm(0);
         obj.SetLocalFile("");
         obj.SetOverwrite(false);
         obj.SetSslProvider(0);
         // Starts the timeout at 60, which matches the Timeout property's DefaultValue, so the
         // designer treats it as unchanged.
         obj.SetTimeout(60);

      } 
      catch (BlobStorage.MailProtocolException) { /* design-time exceptions can be ignored */}

      // An explicit key skips LicenseManager entirely and goes through runtime activation.
      if (rtk != null)
      {
        this.rtk = rtk;
        // Activates at once, so an invalid key fails here in construction rather than at the first
        // operation.
        RTKCheck();
      }
      else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime)
      {
        // A monitor in .Net is always reentrant so we can lock on the class type to make this thread-safe
        lock (typeof(LicenseManager))
        {
          // Saved so the global license context can be restored after validation.
          LicenseContext previousCtx = LicenseManager.CurrentContext;
          try
          {
            // Swaps the process-wide license context for the duration of one validation, which is
            // why this section runs under the type lock.
            LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
            // Locks the context with a private static key so other code cannot replace it during
            // validation.
            LicenseManager.LockContext(licenseManagerLock);
            // Any validation failure here is swallowed by the empty catch, and the result is not
            // stored in lic.
            LicenseManager.Validate(typeof(Azureblob), this);
          }
          catch (Exception) { }
          finally
          {
            // The unlock must use the same key object that locked, and it must come before the old
            // context is restored.
            LicenseManager.UnlockContext(licenseManagerLock);
            LicenseManager.CurrentContext = previousCtx;
          }
        }
      }
      else
      {
        // Throws LicenseException if validation fails, so construction fails. The returned license
        // is kept for disposal.
        this.lic = LicenseManager.Validate(typeof(Azureblob), this);
      }
    }

    /// <summary>
    /// Read-only information for the designer. The getter returns a fixed string, and the empty
    /// setter lets property grids assign a value without error.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [Editor("nsoftware.CloudStorage.AboutAzureblobTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DefaultValue("Cloud Storage 2022 - www.nsoftware.com")]
    [ParenthesizePropertyName(true)]
    public string About {
      get { return "Cloud Storage 2022 [Build 8669]"; }
      // Assignments are ignored.
      set { }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // Returns a non-empty cached key. Otherwise it tries once to derive one, caches the result
      // and returns it, or returns an empty string if derivation fails or yields null.
      get { 
        if (rtk != null && rtk.Length > 0) return rtk; else 
        {
          try
          {
            int pos = 0;
            // The position argument is passed by reference as the helper requires. Exceptions from
            // derivation are swallowed, so a failed derivation just leaves rtk unchanged.
            rtk = BlobStorage.LicenseKeyHelper.GetRuntimeKey(34, typeof(Azureblob), ref pos);
          }
          catch (Exception) {}
          
          return rtk == null ? "" : rtk; 
        }
      }
      // Only a non-empty value replaces the key, so null or empty leaves it unchanged. The single
      // character "-" is stored first and then cleared to null.
      set 
      { 
        if (value != null && value.Length > 0)
        {
          rtk = value;
        }
        // After clearing, the next read of RuntimeLicense tries derivation again.
        if (value == "-") rtk = null; 
      }
    }
    /// <summary>
    /// Static key shared by all instances for LicenseManager.LockContext and UnlockContext.
    /// </summary>
    private static readonly object licenseManagerLock = new object();
    private string rtk;
    private System.ComponentModel.License lic;
    /// <summary>
    /// Static and shared by all instances, and only ever read in the code shown.
    /// </summary>
    private static object httpCtx = null;

    /// <summary>
    /// Each operation method calls this first. Activation runs only until it succeeds once. If it
    /// throws, rtk_pass stays false and the next call tries again.
    /// </summary>
    private void RTKCheck()
    {
      if (!rtk_pass)
      {
        BlobStorage.LicenseKeyHelper.ActivateRuntimeKey(34, typeof(Azureblob), rtk);
        rtk_pass = true;
      }
    }

    /// <summary>
    /// Disposes the license and nulls it so a second Dispose skips it. The client is checked for
    /// null because construction can fail before it is assigned.
    /// </summary>
    void MyDispose()
    {
      if (lic != null)
      {
        lic.Dispose();
        lic = null;
      }
      if (obj != null)
        obj.Dispose();

    }

    /// <summary>
    /// The finally block makes sure the base Component disposal, which removes the component from
    /// its site, runs even if releasing the license or client throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try 
      {
        MyDispose();
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    #region Event Handler Delegates

    /// <summary>
    /// Each event below has the same shape: a delegate type, a public event and a hidden Fire
    /// method that the client calls.
    /// </summary>
    public delegate void OnBlobListHandler(object sender, AzureblobBlobListEventArgs e);
    [Description("Fires once for each blob returned when listing blobs.")]
    public event OnBlobListHandler OnBlobList;

    /// <summary>
    /// Builds args only when a handler is attached, so listings with no subscriber allocate nothing
    /// per item.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBlobList(string name, string container, int blobType, string snapshot, long contentLength, string contentType, string createdTime, string modifiedTime, string ETag, bool softDeleted, bool isLeased, int leaseState) {
      if (OnBlobList != null) {
        AzureblobBlobListEventArgs e = new AzureblobBlobListEventArgs();
        // Copies the client's charset so any text in the args decodes the same way the client
        // encodes.
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Container = container;
        e._BlobType = blobType;
        e._Snapshot = snapshot;
        e._ContentLength = contentLength;
        e._ContentType = contentType;
        e._CreatedTime = createdTime;
        e._ModifiedTime = modifiedTime;
        e._ETag = ETag;
        e._SoftDeleted = softDeleted;
        e._IsLeased = isLeased;
        e._LeaseState = leaseState;
        try
        {
          // Marshals through the configured SynchronizationContext only when the caller is not
          // already running on it. Posting from the same context would wait on itself, so the
          // handler is called directly there.
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnBlobList, e);
          } else OnBlobList(this, e);
        } catch (Exception ex) {
          // Handler exceptions do not reach the client's call stack. They are wrapped with code -1
          // and the handler name, reported to OnError, and recorded on the client through
          // ProviderBase.SetError.
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the BlobList event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnBlockListHandler(object sender, AzureblobBlockListEventArgs e);
    [Description("Fires once for each block returned when listing blocks.")]
    public event OnBlockListHandler OnBlockList;

    /// <summary>
    /// Fires once per block reported by the client, with the same dispatch and error handling as
    /// FireBlobList.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBlockList(string id, int blockType, int size) {
      if (OnBlockList != null) {
        AzureblobBlockListEventArgs e = new AzureblobBlockListEventArgs();
        e.Charset = obj.GetCharset();
        e._Id = id;
        e._BlockType = blockType;
        e._Size = size;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnBlockList, e);
          } else OnBlockList(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the BlockList event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnContainerListHandler(object sender, AzureblobContainerListEventArgs e);
    [Description("Fires once for each container returned when listing containers.")]
    public event OnContainerListHandler OnContainerList;

    /// <summary>
    /// Fires once per listed container. The ETag parameter keeps the casing the client uses.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireContainerList(string name, string modifiedTime, string ETag, bool isLeased, int leaseState) {
      if (OnContainerList != null) {
        AzureblobContainerListEventArgs e = new AzureblobContainerListEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._ModifiedTime = modifiedTime;
        e._ETag = ETag;
        e._IsLeased = isLeased;
        e._LeaseState = leaseState;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnContainerList, e);
          } else OnContainerList(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ContainerList event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnEndTransferHandler(object sender, AzureblobEndTransferEventArgs e);
    [Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;

    /// <summary>
    /// Called with the direction when a transfer ends, and dispatched like the other events.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        AzureblobEndTransferEventArgs e = new AzureblobEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnEndTransfer, e);
          } else OnEndTransfer(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnErrorHandler(object sender, AzureblobErrorEventArgs e);
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    /// <summary>
    /// Same dispatch as the other events.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        AzureblobErrorEventArgs e = new AzureblobErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnError, e);
          } else OnError(this, e);
        } catch (Exception ex) {
          // Unlike the other Fire methods, this does not call ReportEventError, because that would
          // send the failure back into the OnError handler that just threw. It is only recorded on
          // the client.
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnFragmentCompleteHandler(object sender, AzureblobFragmentCompleteEventArgs e);
    [Description("Fires after each block in an automatic block-based upload is complete.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;

    /// <summary>
    /// The one-element interrupt array works as an out parameter so a handler can ask the client to
    /// stop a block-based upload.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (OnFragmentComplete != null) {
        AzureblobFragmentCompleteEventArgs e = new AzureblobFragmentCompleteEventArgs();
        e.Charset = obj.GetCharset();
        e._FragmentNumber = fragmentNumber;
        e._FragmentCount = fragmentCount;
        // Seeds the args with the caller's current value, so a handler that does nothing leaves
        // interrupt[0] unchanged.
        e._Interrupt = interrupt[0];
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnFragmentComplete, e);
          } else OnFragmentComplete(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
        // Runs after the try/catch, so the flag is written back even when the handler threw.
        // Example: a handler sets Interrupt to true and then throws, and interrupt[0] still
        // becomes true.
        interrupt[0] = e._Interrupt;
      }
    }

    public delegate void OnHeaderHandler(object sender, AzureblobHeaderEventArgs e);
    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;

    /// <summary>
    /// Fires once per header line, with field and value split by the client.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        AzureblobHeaderEventArgs e = new AzureblobHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnHeader, e);
          } else OnHeader(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnLogHandler(object sender, AzureblobLogEventArgs e);
    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog;

    /// <summary>
    /// Forwards each log message. The level and type are passed through without filtering.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        AzureblobLogEventArgs e = new AzureblobLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnLog, e);
          } else OnLog(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnMetadataListHandler(object sender, AzureblobMetadataListEventArgs e);
    [Description("Fires once for each metadata item returned when listing metadata.")]
    public event OnMetadataListHandler OnMetadataList;

    /// <summary>
    /// Fires once per metadata item, naming the container, blob and snapshot it belongs to.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string container, string blob, string snapshot, string name, string value) {
      if (OnMetadataList != null) {
        AzureblobMetadataListEventArgs e = new AzureblobMetadataListEventArgs();
        e.Charset = obj.GetCharset();
        e._Container = container;
        e._Blob = blob;
        e._Snapshot = snapshot;
        e._Name = name;
        e._Value = value;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnMetadataList, e);
          } else OnMetadataList(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnPrefixListHandler(object sender, AzureblobPrefixListEventArgs e);
    [Description("Fires once for each common prefix returned when listing blobs.")]
    public event OnPrefixListHandler OnPrefixList;

    /// <summary>
    /// Fires once per common prefix found when listing blobs with a delimiter.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePrefixList(string prefix) {
      if (OnPrefixList != null) {
        AzureblobPrefixListEventArgs e = new AzureblobPrefixListEventArgs();
        e.Charset = obj.GetCharset();
        e._Prefix = prefix;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnPrefixList, e);
          } else OnPrefixList(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnProgressHandler(object sender, AzureblobProgressEventArgs e);
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;

    /// <summary>
    /// Forwards the progress values unchanged. No percentage is computed here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress != null) {
        AzureblobProgressEventArgs e = new AzureblobProgressEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnProgress, e);
          } else OnProgress(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnSSLServerAuthenticationHandler(object sender, AzureblobSSLServerAuthenticationEventArgs e);
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    /// <summary>
    /// The one-element accept array carries the client's preliminary decision in and the handler's
    /// final decision out.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        AzureblobSSLServerAuthenticationEventArgs e = new AzureblobSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        // Keeps the array reference without copying, so the args and the caller share the same
        // certificate bytes.
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnSSLServerAuthentication, e);
          } else OnSSLServerAuthentication(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
        // Written back after the try/catch, so a handler that sets Accept and then throws still
        // decides the outcome.
        accept[0] = e._Accept;
      }
    }

    public delegate void OnSSLStatusHandler(object sender, AzureblobSSLStatusEventArgs e);
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    /// <summary>
    /// Forwards each status message about the secure connection.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        AzureblobSSLStatusEventArgs e = new AzureblobSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnSSLStatus, e);
          } else OnSSLStatus(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnStartTransferHandler(object sender, AzureblobStartTransferEventArgs e);
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;

    /// <summary>
    /// Called with the direction when data starts moving, after the headers.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        AzureblobStartTransferEventArgs e = new AzureblobStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnStartTransfer, e);
          } else OnStartTransfer(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    public delegate void OnTransferHandler(object sender, AzureblobTransferEventArgs e);
    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;

    /// <summary>
    /// The text array is stored without copying and is decoded only if a handler reads Text.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        AzureblobTransferEventArgs e = new AzureblobTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try
        {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(OnTransfer, e);
          } else OnTransfer(this, e);
        } catch (Exception ex) {
          BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(cse);
          ((BlobStorage.ProviderBase)obj).SetError(cse);
        }
      }
    }

    #endregion

    #region Event Processing Methods
    /// <summary>
    /// Calls OnError directly on the current thread, not through InvokeThrough. The args keep their
    /// default ISO-8859-1 charset because Charset is not set here.
    /// </summary>
    private void ReportEventError(BlobStorage.MailProtocolException ce) {
      if (OnError != null) {
        AzureblobErrorEventArgs e = new AzureblobErrorEventArgs();
        // Copies the code and text of the wrapped exception, which the Fire methods create with
        // code -1.
        e._ErrorCode = ce.GetErrorCode();
        e._Description = ce.GetErrorText();
        OnError(this, e);
      }
    }
    #endregion




    /// <summary>
    /// Null by default, which means handlers run on whatever thread raises the event.
    /// </summary>
    System.Threading.SynchronizationContext invoker;
    /// <summary>
    /// Assigning a SynchronizationContext, such as a UI thread's, makes handlers run on that
    /// context while the raising thread waits for them.
    /// </summary>
    [DefaultValue((string)null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }


    /// <summary>
    /// Runs a handler on the invoker's context and blocks the calling thread until it finishes, so
    /// values a handler writes back, such as Accept and Interrupt, exist when the Fire method reads
    /// them.
    /// </summary>
    void InvokeEvent(Delegate onEventDelegate, object onEventArgs)
    {
      // Holding syncObj makes concurrent events from several threads go one at a time through the
      // marshalled path.
      lock (syncObj)
      {
        // Invoke onEventDelegate with invoker
        bool finished = false;
        // Captured by the posted delegate so a handler exception can be rethrown on the original
        // thread.
        System.Exception error = null;
        // Post is asynchronous, so the wait loop below is what makes the call synchronous.
        this.invoker.Post(delegate(object obj) {
          try
          {
            // DynamicInvoke wraps handler exceptions in TargetInvocationException, so the catch
            // below unwraps InnerException to keep the handler's own exception.
            onEventDelegate.DynamicInvoke(new object[]{this, onEventArgs});
          } 
          catch (System.Exception ex) { error = ex.InnerException ?? ex; }
          finally
          {   
            // Set in finally so the waiting thread is released whether the handler returned or
            // threw.
            finished = true;
          }                    
        }, null);
        // Busy wait until finished
        while (!finished)
        {
          // Waits on the shared monitor in 10 millisecond steps and checks the flag after each
          // step.
          BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
        }
        // Rethrows on the raising thread, where the calling Fire method's catch wraps it and
        // reports it.
        if (error != null) throw error;
      }
    }

    #region Object Model

    /// <summary>
    /// Reads and writes the client's sync root, which is held in the client.
    /// </summary>
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }


    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("The Azure access key to use for authentication.")]
    public string AccessKey {
      // Each accessor here only forwards to the client and converts MailProtocolException. Other
      // exception types pass through unchanged.
      get {
        try {
          return obj.GetAccessKey();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetAccessKey(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Each read builds a new list wrapper around the client's signed identifiers.
    /// </summary>
    [Category("AzureBlob")]
    [Description("A collection of access policies.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public AzureAccessPolicyList AccessPolicies {
      get {
        try {
          return new AzureAccessPolicyList(obj.GetSignedIdentifiers(), false);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Storage account name held by the client and used with AccessKey.
    /// </summary>
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("The Azure storage account name.")]
    public string Account {
      get {
        try {
          return obj.GetAccountName();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetAccountName(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Reads and writes the client's override endpoint value, which the constructor sets to empty.
    /// </summary>
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("OAuth 2.0 Authorization Token.")]
    public string Authorization {
      // Returns the same value the constructor set with SetOverrideEndpoint unless it has been
      // assigned since.
      get {
        try {
          return obj.GetOverrideEndpoint();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetOverrideEndpoint(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Raw bytes of the blob content, sharing the client's storage with BlobData.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public byte[] BlobDataB {
      get {
        try {
          return obj.GetContentBytes();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          // Clones the input so a caller who changes their array afterwards does not change the
          // content that will be uploaded. Null is passed through as null.
          obj.SetContentBytes((value != null) ? ((byte[])value.Clone()) : null);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// A text view of the same bytes as BlobDataB, converted with the client's current charset.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public string BlobData {
      get {
        try {
          // Decodes on every read, so changing the charset changes the string returned for the
          // same stored bytes.
          return BlobStorage.TextEncoding.BytesToString(obj.GetContentBytes(), obj.GetCharset());

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          // Encodes with the charset in effect at assignment time. A later charset change does not
          // re-encode the stored bytes.
          obj.SetContentBytes(BlobStorage.TextEncoding.StringToBytes(value, obj.GetCharset()));

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Uploads part of a buffer without the caller having to copy it first.
    /// </summary>
    public void SetBlobData(byte[] value, int offset, int length) {
      try {
        // Stores the slice of value selected by offset and length. Example: a 10-byte array with
        // offset 2 and length 5 selects bytes 2 through 6.
        obj.SetContentBytes(BlobStorage.ByteSlicer.Slice(value, offset, length));

      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// The delimiter groups blob names by prefix during listing, and those groups are what
    /// OnPrefixList reports.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The delimiter string to use when listing blobs.")]
    public string BlobDelimiter {
      get {
        try {
          return obj.GetDelimiter();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetDelimiter(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Holds the paging marker for blob listings. Setting it selects which page the next ListBlobs
    /// returns.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("A marker indicating what page of blobs to return next.")]
    public string BlobMarker {
      get {
        try {
          return obj.GetMarker();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetMarker(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Each read builds a new wrapper over the client's blob items, so keep one reference rather
    /// than reading the property repeatedly in a loop.
    /// </summary>
    [Category("AzureBlob")]
    [Description("A collection of blobs.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public AzureBlobBlobList Blobs {
      get {
        try {
          return new AzureBlobBlobList(obj.GetBlobItems(), false);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Wraps the client's block entries. AddBlock adds to them.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("A collection of blocks.")]
    public AzureBlobBlockList Blocks {
      get {
        try {
          return new AzureBlobBlockList(obj.GetBlockEntries(), false);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// The container that container-level operations act on and that blob operations are taken
    /// relative to.
    /// </summary>
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("Selects a container.")]
    public string Container {
      get {
        try {
          return obj.GetContainerName();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetContainerName(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Paging marker for container listings, kept apart from BlobMarker so the two listings page
    /// independently.
    /// </summary>
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("A marker indicating what page of containers to return next.")]
    public string ContainerMarker {
      get {
        try {
          return obj.GetContainerMarker();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetContainerMarker(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Unlike most list wrappers here, this one is built with true as its second argument.
    /// </summary>
    [Category("AzureBlob")]
    [Description("A collection of containers.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public AzureBlobContainerList Containers {
      get {
        try {
          return new AzureBlobContainerList(obj.GetContainerItems(), true);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Stored in the client as an int. The getter casts it back without checking range, so an int
    /// with no matching enum member is returned as an unnamed enum value.
    /// </summary>
    [DefaultValue(AzureblobEncryptionAlgorithms.eaAES)]
    [Category("AzureBlob")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("The encryption algorithm.")]
    public AzureblobEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (AzureblobEncryptionAlgorithms) obj.GetEncryptionAlgorithm();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetEncryptionAlgorithm((int) value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Password paired with EncryptionAlgorithm. It is only forwarded to the client.
    /// </summary>
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("The encryption password.")]
    public string EncryptionPassword {
      get {
        try {
          return obj.GetEncryptionPassword();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetEncryptionPassword(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Designer serialization hook found by naming convention. Each call reads Firewall, which
    /// builds a new wrapper.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return (Firewall != null); }

    /// <summary>
    /// Null from the client is returned as null and no empty wrapper is made. The setter unwraps to
    /// the client's settings type.
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          // The wrapper built below refers to this settings object, and SetFirewall passes the
          // unwrapped form back.
          BlobStorage.FirewallSettings2 ret = obj.GetFirewall();
          return (ret != null) ? new Firewall(ret) : null;

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetFirewall((value != null)? value.Unwrap() : null);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Read-only status taken from the client on each read.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [ReadOnly(true)]
    [DefaultValue(true)]
    [Browsable(true)]
    [Category("AzureBlob")]
    [Description("The current status of the component.")]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Lease id sent with requests to leased blobs or containers. Lease manages the lease itself.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The lease Id to include when making requests.")]
    public string LeaseId {
      get {
        try {
          return obj.GetLeaseId();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetLeaseId(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// When set, transfers use this file path. The constructor starts it empty.
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The location of the local file.")]
    public string LocalFile {
      get {
        try {
          return obj.GetLocalFile();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetLocalFile(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Local interface or host through which connections are made, forwarded to the client.
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Wraps the client's metadata entries. AddMetadata adds to them, and UpdateMetadata sends
    /// them.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("A collection of metadata items.")]
    public AzureMetadataList Metadata {
      get {
        try {
          return new AzureMetadataList(obj.GetMetadataEntries(), false);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Always false, so the designer never writes OAuth into generated code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeOAuth() { return (false); }

    /// <summary>
    /// Read-only in the designer. The getter wraps the client's last response config, or returns
    /// null when there is none.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [ReadOnly(true)]
    [Category("AzureBlob")]
    [Description("This property holds the OAuth Settings.")]
    public OAuthSettings OAuth {
      get {
        try {
          BlobStorage.ClientConfig ret = obj.GetLastResponse();
          return (ret != null) ? new OAuthSettings(ret) : null;

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Extra request headers held by the client as a single string.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("This property includes other headers as determined by the user (optional).")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetRequestHeaders();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetRequestHeaders(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Starts false from the constructor, matching its DefaultValue.
    /// </summary>
    [DefaultValue(false)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("AzureBlob")]
    [Description("Whether to overwrite the local file, or remote blob.")]
    public bool Overwrite {
      get {
        try {
          return obj.GetOverwrite();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetOverwrite(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Wraps the page ranges that ListPageRanges last loaded into the client.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("AzureBlob")]
    [Description("A collection of page range items.")]
    public AzureRangeList PageRanges {
      get {
        try {
          return new AzureRangeList(obj.GetPageRanges(), true);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Each read wraps the client's current response headers, which the next request replaces.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("AzureBlob")]
    [Description("This property includes a collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders {
      get {
        try {
          return new HeaderList(obj.GetResponseHeaders(), true);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Restricts listings to names that start with this value. Shared by blob and container
    /// listing.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("A prefix used to restrict the results returned when listing blobs or containers.")]
    public string Prefix {
      get {
        try {
          return obj.GetPrefix();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetPrefix(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Designer hook. It serializes Proxy whenever the client returns non-null settings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return (Proxy != null); }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("This property includes a set of properties related to proxy access.")]
    public Proxy Proxy {
      get {
        try {
          BlobStorage.ProxySettings ret = obj.GetProxy();
          return (ret != null) ? new Proxy(ret) : null;

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          // Null clears the client's proxy settings, and a non-null value is unwrapped to the
          // client's type.
          obj.SetProxySettings((value != null)? value.Unwrap() : null);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Wraps the client's query parameters. AddQueryParam adds to them.
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("Additional query parameters to be included in the request.")]
    public QueryParamList QueryParams {
      get {
        try {
          return new QueryParamList(obj.GetQueryParameters(), false);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Byte range for the request, held as a string and forwarded without parsing.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The range of bytes to request.")]
    public string Range {
      get {
        try {
          return obj.GetRange();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetRange(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Snapshot that requests are made against, forwarded to the client.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The blob snapshot to make requests against.")]
    public string Snapshot {
      get {
        try {
          return obj.GetSnapshot();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetSnapshot(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Designer hook that serializes SSLAcceptServerCert when one is set.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
    /// <summary>
    /// Reads go through the ISslCertificateSettings interface cast. Writes use the client's direct
    /// setter.
    /// </summary>
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          // A null handle from the client gives null, and no empty Certificate is built.
          BlobStorage.CertificateHandle ret = ((BlobStorage.ISslCertificateSettings)obj).GetSslAcceptServerCert();
          return (ret != null) ? new Certificate(ret) : null;

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert((value != null)? value.Unwrap() : null);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Designer hook that serializes SSLCert when one is set.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return SSLCert != null; }
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("AzureBlob")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          BlobStorage.CertificateHandle ret = obj.GetSslCert();
          return (ret != null) ? new Certificate(ret) : null;

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      // The setter goes through the ISslCertificateSettings cast, and the getter reads straight
      // from the client.
      set {
        try {
          ((BlobStorage.ISslCertificateSettings)obj).SetSslCert((value != null)? value.Unwrap() : null);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Stored as an int in the client, with the same unchecked cast back as EncryptionAlgorithm.
    /// </summary>
    [DefaultValue(AzureblobSSLProviders.sslpAutomatic)]
    [Category("AzureBlob")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("This specifies the SSL/TLS implementation to use.")]
    public AzureblobSSLProviders SSLProvider {
      get {
        try {
          return (AzureblobSSLProviders) obj.GetSslProvider();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetSslProvider((int) value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Always false, since this is the certificate seen on the last connection and not a setting.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; }

    /// <summary>
    /// Read-only. A new Certificate wrapper is built on each read, or null when there is no
    /// connection yet.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [ReadOnly(true)]
    [Browsable(true)]
    [Category("AzureBlob")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          BlobStorage.CertificateHandle ret = obj.GetSslServerCert();
          return (ret != null) ? new Certificate(ret) : null;

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Resume offset for uploads and downloads. The getter declares 0L as its default value.
    /// </summary>
    [DefaultValue(0L)]
    [Category("AzureBlob")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("The byte offset from which to resume the upload or download.")]
    public long StartByte {
      get {
        try {
          return obj.GetStartByte();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetStartByte(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Constructor sets 60, which matches DefaultValue. Reads go through the ITimeoutSettings
    /// interface.
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(60)]
    [Category("AzureBlob")]
    [Description("A timeout for the component.")]
    public int Timeout {
      get {
        try {
          return ((BlobStorage.ITimeoutSettings)obj).GetTimeout();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetTimeout(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    /// <summary>
    /// Whether the client connects over HTTPS.
    /// </summary>
    [DefaultValue(true)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("AzureBlob")]
    [Description("Whether to use SSL/TLS when connecting.")]
    public bool UseSSL {
      get {
        try {
          return obj.GetUseHttps();

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
      set {
        try {
          obj.SetUseHttps(value);

        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageAzureblobException(ex);
        }
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Every method below calls RTKCheck first, so an unactivated runtime key fails before any
    /// request is made, and then it forwards to the client and converts only MailProtocolException.
    /// </summary>
    public void AbortCopy(string destBlob, string copyId) {

      RTKCheck();
      try {
        obj.AbortCopyBlob(destBlob, copyId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Adds a block id, with a raw int list type, to the client's block collection.
    /// </summary>
    public void AddBlock(string id, int blockListType) {

      RTKCheck();
      try {
        obj.AddBlockEntry(id, blockListType);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Adds an item to the client's metadata collection, which the Metadata property exposes.
    /// </summary>
    public void AddMetadata(string name, string value) {

      RTKCheck();
      try {
        obj.AddMetadataEntry(name, value);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Adds a parameter to the client's query parameter collection, which QueryParams exposes.
    /// </summary>
    public void AddQueryParam(string name, string value) {

      RTKCheck();
      try {
        obj.AddQueryParameter(name, value);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Appends to the named append blob.
    /// </summary>
    public void AppendBlock(string appendBlob) {

      RTKCheck();
      try {
        obj.AppendBlock(appendBlob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Authorize and CalcAuthorization both forward to the same client call.
    /// </summary>
    public void Authorize() {

      RTKCheck();
      try {
        obj.RefreshResponseProcessor();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    public void CalcAuthorization() {

      RTKCheck();
      try {
        obj.RefreshResponseProcessor();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Byte offset and page count are forwarded as given. No alignment is checked here.
    /// </summary>
    public void ClearPages(string pageBlob, long byteOffset, long pageCount) {

      RTKCheck();
      try {
        obj.ClearPageRange(pageBlob, byteOffset, pageCount);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Four exact, case-sensitive keys are answered locally before RTKCheck, so they work even when
    /// activation would fail. Every other string goes to the client.
    /// </summary>
    public String Config(string configurationString) {
      // NodeID and LicenseInfo are computed by the license helper. The version keys return fixed
      // strings.
      if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId();
      else if (configurationString == "BuildInfo") return "22.0.8669";
      else if (configurationString == "MajorVersion") return "22";
      else if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(34, typeof(Azureblob), rtk, "");

      // Runs the compliance check only for a setting in the form "UseFIPSCompliantAPI=..." after
      // leading whitespace. The name is matched case-insensitively and an equals sign must appear
      // after the first character, so a bare "UseFIPSCompliantAPI" query skips the check.
      if (configurationString != null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
        BlobStorage.LicenseKeyHelper.CheckFipsCompliance(rtk);
      }
      RTKCheck();
      try {
        // The client decides whether the string is a query or an assignment and returns the
        // result.
        return obj.ApplyConfig(configurationString);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Returns the string the client produces for the copy.
    /// </summary>
    public String CopyBlob(string srcBlob, string destBlob, string destContainer) {

      RTKCheck();
      try {
        return obj.CopyBlob(srcBlob, destBlob, destContainer);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Blob type is a raw int. The page blob size is forwarded as given.
    /// </summary>
    public void CreateBlob(string blob, int blobType, long pageBlobSize) {

      RTKCheck();
      try {
        obj.CreateBlob(blob, blobType, pageBlobSize);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Creates the container named by the Container property.
    /// </summary>
    public void CreateContainer() {

      RTKCheck();
      try {
        obj.CreateContainer();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Returns the snapshot string the client reports, which can be given to the Snapshot property.
    /// </summary>
    public String CreateSnapshot(string blob) {

      RTKCheck();
      try {
        return obj.CreateSnapshot(blob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// The delete action is a raw int forwarded unchanged.
    /// </summary>
    public void DeleteBlob(string blob, int deleteAction) {

      RTKCheck();
      try {
        obj.DeleteBlob(blob, deleteAction);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Deletes the container named by the Container property.
    /// </summary>
    public void DeleteContainer() {

      RTKCheck();
      try {
        obj.DeleteContainer();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Downloads the named blob through the client. LocalFile, BlobData and StartByte hold the
    /// client's target and offset settings.
    /// </summary>
    public void GetBlob(string blob) {

      RTKCheck();
      try {
        obj.DownloadBlob(blob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Loads the named blob's properties into the client.
    /// </summary>
    public void GetBlobInfo(string blob) {

      RTKCheck();
      try {
        obj.GetBlobProperties(blob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Returns the public access level as a raw int from the client.
    /// </summary>
    public int GetContainerACL() {

      RTKCheck();
      try {
        return obj.GetContainerAcl();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Loads the Container's properties into the client.
    /// </summary>
    public void GetContainerInfo() {

      RTKCheck();
      try {
        obj.GetContainerProperties();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Builds a signed link for the blob from the permission string and the start and expiry time
    /// strings, all forwarded as given.
    /// </summary>
    public String GetLink(string blob, string permissions, string startTime, string expiryTime) {

      RTKCheck();
      try {
        return obj.GenerateSharedAccessSignature(blob, permissions, startTime, expiryTime);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Forwards the start and expiry strings to the client.
    /// </summary>
    public void GetUserDelegationKey(string startTime, string expiryTime) {

      RTKCheck();
      try {
        obj.ReservedMethod(startTime, expiryTime);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Cancels an operation in progress through the client. RTKCheck still runs first.
    /// </summary>
    public void Interrupt() {

      RTKCheck();
      try {
        obj.Cancel();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Lease action and duration are raw ints. newLeaseId is used only by the actions that need it.
    /// </summary>
    public void Lease(string blob, int leaseAction, string newLeaseId, int duration) {

      RTKCheck();
      try {
        obj.ManageLease(blob, leaseAction, newLeaseId, duration);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Lists blobs in Container using Prefix, BlobDelimiter and BlobMarker. Results arrive through
    /// OnBlobList and OnPrefixList.
    /// </summary>
    public void ListBlobs() {

      RTKCheck();
      try {
        obj.ListBlobs();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Forwards the block blob name and the raw int list type to the client's CommitBlockList.
    /// </summary>
    public void ListBlocks(string blockBlob, int blockListType) {

      RTKCheck();
      try {
        obj.CommitBlockList(blockBlob, blockListType);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Lists containers using Prefix and ContainerMarker. Results arrive through OnContainerList.
    /// </summary>
    public void ListContainers() {

      RTKCheck();
      try {
        obj.ListContainers();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Loads the named page blob's ranges into the collection that PageRanges wraps.
    /// </summary>
    public void ListPageRanges(string pageBlob) {

      RTKCheck();
      try {
        obj.ListPageRanges(pageBlob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Stages a block under the given id and returns the string the client reports.
    /// </summary>
    public String PutBlock(string blockBlob, string blockId) {

      RTKCheck();
      try {
        return obj.StageBlock(blockBlob, blockId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// The block list is passed as one string and committed by the client.
    /// </summary>
    public void PutBlockList(string blockBlob, string blockList) {

      RTKCheck();
      try {
        obj.CommitBlockListFromString(blockBlob, blockList);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Writes the pending content at the given offset. No alignment is checked here.
    /// </summary>
    public void PutPages(string pageBlob, long writeOffset) {

      RTKCheck();
      try {
        obj.WritePageRange(pageBlob, writeOffset);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Resets the client's state.
    /// </summary>
    public void Reset() {

      RTKCheck();
      try {
        obj.Reset();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Sends a request with the given HTTP method, blob and body. Responses are reported through
    /// the usual events and ParsedHeaders.
    /// </summary>
    public void SendCustomRequest(string httpMethod, string blob, string requestBody) {

      RTKCheck();
      try {
        obj.ExecuteRequest(httpMethod, blob, requestBody);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Public access level as a raw int, forwarded unchanged.
    /// </summary>
    public void SetContainerACL(int publicAccess) {

      RTKCheck();
      try {
        obj.SetContainerAcl(publicAccess);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// The stream must also implement BlobStorage.IStreamAdapter. Otherwise the cast throws
    /// InvalidCastException, which is not converted, since only MailProtocolException is caught.
    /// </summary>
    public void SetDownloadStream(System.IO.Stream downloadStream) {

      RTKCheck();
      try {
        obj.AttachDownloadStream((BlobStorage.IStreamAdapter)downloadStream);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Same cast requirement as SetDownloadStream. A plain Stream fails the cast before the client
    /// sees it.
    /// </summary>
    public void SetUploadStream(System.IO.Stream uploadStream) {

      RTKCheck();
      try {
        obj.AttachUploadStream((BlobStorage.IStreamAdapter)uploadStream);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Asks the client to restore the named deleted blob.
    /// </summary>
    public void UndeleteBlob(string blob) {

      RTKCheck();
      try {
        obj.UndeleteBlob(blob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Sends the blob's properties as the client currently holds them.
    /// </summary>
    public void UpdateBlobInfo(string blob) {

      RTKCheck();
      try {
        obj.SetBlobProperties(blob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// Sends the metadata collection, built with AddMetadata, for the named blob.
    /// </summary>
    public void UpdateMetadata(string blob) {

      RTKCheck();
      try {
        obj.SetBlobMetadata(blob);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    /// <summary>
    /// New size and sequence number are forwarded with a raw int action that selects how the client
    /// uses them.
    /// </summary>
    public void UpdatePageBlob(string pageBlob, long newSize, int sequenceNumAction, long newSequenceNum) {

      RTKCheck();
      try {
        obj.SetPageBlobProperties(pageBlob, newSize, sequenceNumAction, newSequenceNum);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageAzureblobException(ex);
      }
    }

    #endregion
  }

}
