/*
 * Drives file operations against one of fourteen storage backends, chosen by the integer
 * serviceProvider, behind one shared set of properties. Setters and ApplyConfig fill fields and
 * buffers. Each Execute method calls RunAction, which rejects overlapping calls, builds or reuses
 * the backend object for the current provider, copies the stored settings onto it in
 * ConfigureProvider, and then runs one Do method that resolves paths against remoteDirectory and
 * calls that backend. Backend callbacks arrive through the On methods and go on to the Fire
 * methods and eventSink. Directory entries are filtered, date-formatted and collected in listing.
 * Reset returns most fields to their defaults and drops every cached backend object.
 */
using System;
using System.IO;
namespace BlobStorage {
  internal sealed partial class CloudFileClient : ITimeoutSettings, IDirListEvents, ISslEvents 
  {
    /// <summary>
    /// Set through the AllowTransferEventOnly config entry. When true, DoDownload stops demanding a
    /// local file or stream, and OnTransfer calls ResetTransferLog on the active backend before it
    /// raises the transfer event.
    /// </summary>
    private bool transferEventOnly;
    /// <summary>
    /// Starts at 100 in InitializeDefaults, and ConfigureProvider hands it to every backend it
    /// configures.
    /// </summary>
    private int timeout;
    /// <summary>
    /// Starts true. OnDirListItem passes it as the ignoreCase flag when it matches entry names
    /// against the remoteFile mask.
    /// </summary>
    private bool ignoreFileMaskCasing;
    /// <summary>
    /// Read only in DoUpload's provider 1 branch. When overwrite is on and the target exists, true
    /// sends the upload through SetListMarker; false calls PathExists and then CreateFolder.
    /// </summary>
    private bool newVersionOnOverwrite;
    /// <summary>
    /// Pushed to every backend by ConfigureProvider. DoDownload also reads it and throws 608 for an
    /// existing local file when it is false. DoUpload either probes the remote target or passes the
    /// flag on, depending on the provider.
    /// </summary>
    private bool overwrite;
    /// <summary>
    /// When false, the bucket-and-key listing branches set "/" as the object delimiter. Providers
    /// 6, 12, 9, 13 and 14 receive the flag directly in their listing calls.
    /// </summary>
    protected internal bool recursiveDirList;
    /// <summary>
    /// Selects the branch in every provider switch. InitializeDefaults sets it to 1, and
    /// SetServiceProvider accepts only 0 to 14 except 5, which are the values ConfigureProvider's
    /// switch handles.
    /// </summary>
    private int serviceProvider;
    /// <summary>
    /// ConfigureProvider copies this to the backend for downloads. Every DoUpload branch sets the
    /// backend's start byte back to 0, so uploads ignore this value.
    /// </summary>
    private long startByte;
    /// <summary>
    /// Each backend field starts null and is created on first use by ApplyConfig or
    /// ConfigureProvider. It is then reused across actions until Reset nulls it. The object for an
    /// earlier provider stays cached after serviceProvider changes.
    /// </summary>
    private AzureBlobFolder azureBlob;
    private AzureFileFolder azureFile;
    private BucketFolder backblaze;
    private LocalCacheFileSystem cacheFileSystem;
    private ForwardingFileSystem forwardingFileSystem;
    private DriveFileSystem googleDrive;
    private HadoopFileSystem hadoopFileSystem;
    private RemoteFileSystem remoteFileSystem;
    /// <summary>
    /// Holds 0 when idle. During RunAction it holds the action code. EnsureIdle checks it to refuse
    /// overlapping calls, and OnDirListItem checks it for 7 before it accepts listing entries.
    /// </summary>
    private int currentAction;
    private FirewallSettings2 firewall;
    private ProxySettings proxy;
    private CertificateHandle clientCertificate;
    private CertificateHandle serverCertificate;
    /// <summary>
    /// ConfigureProvider overwrites this with the active backend's GetSslServerCert result before
    /// the action runs.
    /// </summary>
    private CertificateHandle lastCertificate;
    private int firewallType;
    /// <summary>
    /// Null unless the constructor's objhnd implements IDirListEvents. Every Fire method checks it
    /// and does nothing when it is null.
    /// </summary>
    private IDirListEvents eventSink;
    /// <summary>
    /// Supplies credentials in ConfigureProvider. Which getter feeds which backend setter differs
    /// per provider, so check each branch before changing what a field holds.
    /// </summary>
    private AuthenticationConfig authConfig = new AuthenticationConfig();
    /// <summary>
    /// Cleared at the start of each listing action and filled by OnDirListItem while the backend
    /// reports entries.
    /// </summary>
    private ObjectList2 listing = new ObjectList2();
    /// <summary>
    /// Passed as the authorization value to providers 1, 2, 3, 4 and 9, and as the delegation token
    /// to provider 10.
    /// </summary>
    private TextBuffer hostName = new TextBuffer();
    private TextBuffer dateFormat = new TextBuffer();
    private TextBuffer secretKey = new TextBuffer();
    private TextBuffer encryptionIv = new TextBuffer();
    private TextBuffer encryptionKey = new TextBuffer();
    /// <summary>
    /// The local path buffer. ConfigureProvider passes it to each backend, and setting a local or
    /// upload stream clears its text.
    /// </summary>
    private TextBuffer2 localFile = new TextBuffer2();
    private TextBuffer localHost = new TextBuffer();
    private TextBuffer remoteFile = new TextBuffer();
    private TextBuffer remoteDirectory = new TextBuffer();
    /// <summary>
    /// Directory parts kept between calls, so relative SetRemoteDirectory input can step from the
    /// current directory. remoteDirectory is rebuilt from these parts.
    /// </summary>
    private StringList2 pathSegments = new StringList2();
    /// <summary>
    /// Handed to the backend as its download stream in DoDownload. When set, it can stand in for a
    /// local file as the download target.
    /// </summary>
    private IStreamAdapter localStream = null;
    /// <summary>
    /// Handed to the backend as its upload stream in DoUpload. When set, an upload can run without
    /// a local file path.
    /// </summary>
    private IStreamAdapter uploadStream = null;

    /// <summary>
    /// Events go to objhnd only when it implements IDirListEvents. control goes to the base
    /// constructor.
    /// </summary>
    public CloudFileClient(Object objhnd, Object control)
      : base(control)
    {
      if (objhnd is IDirListEvents)
      {
        eventSink = (IDirListEvents)objhnd;
      }

      // Created here and not in InitializeDefaults, so Reset keeps the existing firewall and proxy
      // objects.
      firewall = new FirewallSettings2();
      proxy = new ProxySettings();
      InitializeDefaults();
    }

    /// <summary>
    /// Shared by the constructor and Reset. Nulling the backend fields makes ConfigureProvider or
    /// ApplyConfig build fresh backend objects on their next use. authConfig, listing and the text
    /// buffers are reset through their own methods, and the certificate fields are left as they
    /// are.
    /// </summary>
    private void InitializeDefaults() {
      transferEventOnly = false;
      currentAction = 0;
      localStream = null;
      timeout = 100;
      ignoreFileMaskCasing = true;
      newVersionOnOverwrite = false;
      overwrite = false;
      recursiveDirList = false;
      pathSegments.Clear();
      serviceProvider = 1;
      startByte = 0;
      uploadStream = null;
      firewallType = 0;
      rpn = null;
      azureBlob = null;
      azureFile = null;
      cacheFileSystem = null;
      backblaze = null;
      rpr = null;
      forwardingFileSystem = null;
      googleDrive = null;
      rpu = null;
      hadoopFileSystem = null;
      rpw = null;
      rpx = null;
      remoteFileSystem = null;
      rpz = null;
      authConfig.ResetAll();
      hostName.o();
      // The pattern FormatDate reads when it rewrites listing dates. It can be changed through the
      // DateFormat config entry.
      dateFormat.k("yyyy-MM-dd'T'HH:mm:ss");
      listing.Clear();
      secretKey.o();
      encryptionIv.o();
      encryptionKey.o();
      localFile.Clear();
      localHost.o();
      remoteFile.o();
      remoteDirectory.o();
      return;
        }

    public string GetHostName() {
      return hostName.n();
    }

    public void SetHostName(string value) {
      hostName.k(value);
      return;
    }

    public int GetTimeout() {
      return timeout;
    }

    public void SetTimeout(int val) {
      timeout = val;
      return;
    }

    public string GetEncryptionIv() {
      return encryptionIv.n();
    }

    public void SetEncryptionIv(string val) {
      encryptionIv.k(val);
      return;
    }

    public string GetEncryptionKey() {
      return encryptionKey.n();
    }

    public void SetEncryptionKey(string val) {
      encryptionKey.k(val);
      return;
    }

    public string GetSecretKey() {
      return secretKey.n();
    }

    public void SetSecretKey(string val) {
      secretKey.k(val);
      return;
    }

    /// <summary>
    /// True only while no RunAction call is in progress, because RunAction returns currentAction to
    /// 0 in its finally block.
    /// </summary>
    public bool IsIdle() {
      return currentAction == 0;
    }

    /// <summary>
    /// Returns the same text as GetLocalFilePath.
    /// </summary>
    public string GetLocalFileName() {
      return GetLocalFilePath();
    }

    public void SetLocalFilePath(string val) {
      localFile.SetText(val);
      return;
    }

    public string GetLocalFilePath() {
      return localFile.GetText();
    }

    /// <summary>
    /// Takes val's contents through CopyFrom. The localFile object that backends receive stays the
    /// same one.
    /// </summary>
    public void SetLocalFile(TextBuffer2 val) {
      localFile.CopyFrom(val);
      return;
    }

    public string GetLocalHost() {
      return localHost.n();
    }

    public void SetLocalHost(string val) {
      localHost.k(val);
      return;
    }

    public bool GetOverwrite() {
      return overwrite;
    }

    public void SetOverwrite(bool val) {
      overwrite = val;
      return;
    }

    public string GetRemoteFile() {
      return remoteFile.n();
    }

    public void SetRemoteFile(string val) {
      remoteFile.k(val);
      // Backslashes become forward slashes, so "a\b.txt" is stored as "a/b.txt" and resolves like
      // any other relative name.
      remoteFile.Replace("\\", "/");
      return;
    }

    public string GetRemoteDirectory() {
      return remoteDirectory.n();
    }

    /// <summary>
    /// Keeps pathSegments and remoteDirectory in step. Absolute input replaces the stored segments,
    /// relative input is applied on top of them, and empty input or "/" moves to the root.
    /// </summary>
    public void SetRemoteDirectory(string directory) {
      TextBuffer path = new TextBuffer();
      StringList2 segments = new StringList2();
      int i = 0;
      // Throws 143 while an action is running, so the directory cannot change in the middle of an
      // action.
      this.EnsureIdle();
      path.k(directory);
      // Backslashes are converted before splitting, so they act as separators just like "/".
      path.Replace("\\", "/");

      if ((path.e() > 0) && !(path.IsEqual("/"))) {
        segments.Clear();

        // An absolute path replaces the current directory.
        bool absolute = path.StartsWith("/");

        // Splits the input directory using '/', disregarding repeated '/'.
        this.SplitSegments((path.n()), "/", segments);
        // Absolute input replaces the segments as they are. Any "." or ".." inside it is copied as
        // a plain segment, not interpreted.
        if (absolute) {
          pathSegments.Clear();
          for (i = 0; i <= (segments.GetCount() - 1); i++) {
            pathSegments.Add(segments.GetItem(i));
          }
        }
        else {
          // Adjust the input directory using the current directory specifier.
          i = 0;
          while (i < segments.GetCount()) {
            // Trace: with pathSegments ["a","b"] and input "../c/./d", the pieces are "..", "c",
            // "." and "d". ".." removes "b", "c" is added, "." is skipped and "d" is added,
            // leaving ["a","c","d"].
            if (this.CompareOrdinal(".", segments.GetItem(i)) == 0) {
              // Nothing to do, continue onto next directory piece.
            }
            else if (this.CompareOrdinal("..", segments.GetItem(i)) == 0) {
              // Step up to the parent directory.
              if (pathSegments.GetCount() > 0) {
                pathSegments.TryRemoveAt((pathSegments.GetCount() - 1));
              }
              else {
                // Reached when a ".." meets an empty pathSegments. Examples are ".." at the root,
                // or "a/../.." starting from the root, where the second ".." finds nothing left to
                // remove.
                throw new MailProtocolException(604, "Cannot change to parent directory. The current directory is the root.");
              }
            
            }
            else {
              pathSegments.Add(segments.GetItem(i));
            }
          
            i = (i + 1);
          }
        }

        // At this point, pathSegments contains the entire directory.
        remoteDirectory.o();
        // Passes "/" and then each segment to remoteDirectory, so every stored part is preceded by
        // a slash.
        for (i = 0; i <= (pathSegments.GetCount() - 1); i++) {
          remoteDirectory.x("/");
          remoteDirectory.x(pathSegments.GetItem(i));
        }
      }
      else {
        // If no directory is specified move to the root
        remoteDirectory.k("");
        // Clearing the segments here makes a later relative path start from the root.
        pathSegments.Clear();
      }

      return;
    }

    public int GetServiceProvider() {
      return serviceProvider;
    }

    /// <summary>
    /// Accepts 0 to 14 except 5. For example 5, -1 and 15 each throw 202, while 0 and 14 are
    /// stored. Unlike SetRemoteDirectory, it does not check for a running action.
    /// </summary>
    public void SetServiceProvider(int val) {
      // Check if service is valid.
      if (!((val >= 0) && (val != 5)) || !(val < 15)) {
        throw new MailProtocolException(202, "Invalid service provider.");
      }

      serviceProvider = val;
      return;
    }

    public long GetStartByte() {
      return startByte;
    }

    /// <summary>
    /// DoDownload's checks read this value. At 0, an existing named local file needs overwrite.
    /// Above 0, without any encryption setting, the local file must exist.
    /// </summary>
    public void SetStartByte(long val) {
      startByte = val;
      return;
    }

    /// <summary>
    /// Returns the AuthenticationConfig that ConfigureProvider reads credentials from.
    /// </summary>
    public AuthenticationConfig GetTransferOptions() {
      return authConfig;
    }

    public void SetTransferOptions(AuthenticationConfig val) {
      authConfig = val;
      return;
    }

    /// <summary>
    /// Each listing action clears and refills this list.
    /// </summary>
    public ObjectList2 GetListing() {
      return listing;
    }

    public FirewallSettings2 GetFirewall() {
      return firewall;
    }

    public void SetFirewall(FirewallSettings2 val) {
      firewall = val;
      return;
    }

    public ProxySettings GetProxy() {
      return proxy;
    }

    public void SetProxy(ProxySettings val) {
      proxy = val;
      return;
    }

    public CertificateHandle GetClientCertificate() {
      return clientCertificate;
    }

    public void SetClientCertificate(CertificateHandle val) {
      clientCertificate = val;
      return;
    }

    public CertificateHandle GetServerCertificate() {
      return serverCertificate;
    }

    public void SetServerCertificate(CertificateHandle val) {
      serverCertificate = val;
      return;
    }

    /// <summary>
    /// Only ConfigureProvider updates this, so it reflects the backend at the start of the most
    /// recent action.
    /// </summary>
    public CertificateHandle GetLastCertificate() {
      return lastCertificate;
    }

    public int GetFirewallType() {
      return firewallType;
    }

    public void SetFirewallType(int val) {
      firewallType = val;
      return;
    }

    /// <summary>
    /// Also drops every backend object. Settings applied earlier through ApplyConfig to those
    /// backends are not on the new objects built afterwards.
    /// </summary>
    public void Reset() {
      InitializeDefaults();
      return;
        }

    /// <summary>
    ///  Retrieves/Changes all properties including component-specific ones.
    /// Also serves to invoke CopyFile.
    /// </summary>
    protected internal override string ApplyConfig(ConfigEntry entry) {
      // Every recognised name follows one pattern. When entry.IsFlag() is true, the current value
      // comes back as text. Otherwise the value is stored and "" is returned. Names not matched
      // here fall through to the active backend.
      if (entry.NameEquals("AllowTransferEventOnly")) {
        if (entry.IsFlag()) {
          // bool.ToString yields "True" or "False", the same strings the NewVersionOnOverwrite
          // branch returns literally.
          return transferEventOnly.ToString() ?? "";
        }
        else {
          transferEventOnly = entry.AsBool();
          return "";
        }
      }
      else if (entry.NameEquals("DateFormat")) {
        if (entry.IsFlag()) {
          return dateFormat.n();
        }
        else {
          // Only listings made after this change use the new pattern. Dates already in listing
          // keep the form they were stored in.
          dateFormat.k(entry.GetValue());
          return "";
        }

      }
      else if (entry.NameEquals("EncryptionIV")) {
        if (entry.IsFlag()) {
          return GetEncryptionIv();
        }
        else {
          SetEncryptionIv(entry.GetValue());
          return "";
        }

      }
      else if (entry.NameEquals("EncryptionKey")) {
        if (entry.IsFlag()) {
          return GetEncryptionKey();
        }
        else {
          SetEncryptionKey(entry.GetValue());
          return "";
        }

      }
      else if (entry.NameEquals("IgnoreFileMaskCasing")) {
        if (entry.IsFlag()) {
          return ignoreFileMaskCasing.ToString() ?? "";
        }
        else {
          ignoreFileMaskCasing = entry.AsBool();
          return "";
        }

      }
      else if (entry.NameEquals("NewVersionOnOverwrite")) {
        if (entry.IsFlag()) {
          return newVersionOnOverwrite ? "True" : "False";
        }
        else {
          newVersionOnOverwrite = entry.AsBool();
          return "";
        }

      }
      else if ((entry.NameEquals("NormalizedFileName")) && entry.IsFlag()) {
        // Only the read form is handled here, and only with provider 3. Any other provider throws
        // 601.
        if (serviceProvider != 3) {
          throw new MailProtocolException(601, "NormalizedFileName can only be used with the GoogleDrive provider.");
        }

        int index = entry.GetQualifierInt();
        // A qualifier out of range, such as -1 or listing.Count, returns "" instead of throwing.
        if (index >= 0 && index < listing.Count) {
          return ((ListItem)listing[index]).GetModified();
        }


        return "";

      }
      else if (entry.NameEquals("RecursiveDirList")) {
        if (entry.IsFlag()) {
          return recursiveDirList.ToString() ?? "";
        }
        else {
          recursiveDirList = entry.AsBool();
          return "";
        }

      }
      else if (entry.NameEquals("CopyFile") && !entry.IsFlag()) {
        this.ExecuteCopy(entry.GetValue());
        return "";
      }

      // Unmatched names go to the backend for the current provider. The backend is built here, if
      // missing, the same way ConfigureProvider builds it, so settings applied now stay on the
      // object that the next action configures.
      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          if (rpn == null)
          {
            // Session-based backends take a session built with this client. The new backend is
            // then passed to the session's a method.
            S3CompatibleSession session = new S3CompatibleSession(this);
            rpn = new ForwardingClient(session, SyncRoot);
            session.a(rpn);
          }

          return rpn.GetConfigValue(entry);
        }
        case 6: // AzureBlob
        {
          if (azureBlob == null)
          {
            // The sink is built with this client before the backend exists, and SetOwner then
            // gives it the backend, so the sink holds both.
            AzureBlobEventSink sink = new AzureBlobEventSink(this);
            azureBlob = new AzureBlobFolder(sink, SyncRoot);
            sink.SetOwner(azureBlob);
          }

          return azureBlob.HandleProperty(entry);
        }
        case 11: // AzureFile
        {
          if (azureFile == null)
          {
            ShareEventSink sink = new ShareEventSink(this);
            azureFile = new AzureFileFolder(sink, SyncRoot);
            sink.SetOwner(azureFile);
          }

          return azureFile.GetProperty(entry);
        }
        case 12: // BackblazeB2
        {
          if (backblaze == null)
          {
            BucketEventSink sink = new BucketEventSink(this);
            backblaze = new BucketFolder(sink, SyncRoot);
            sink.SetOwner(backblaze);
          }

          return backblaze.HandleProperty(entry);
        }
        case 1:
        {
          if (cacheFileSystem == null)
          {
            FileEventSink sink = new FileEventSink(this);
            cacheFileSystem = new LocalCacheFileSystem(sink, SyncRoot);
            sink.SetOwner(cacheFileSystem);
          }

          return cacheFileSystem.HandleProperty(entry);
        }
        case 8: // DigitalOceanSpaces
        {
          if (rpr == null)
          {
            AzureStorageSession session = new AzureStorageSession(this);
            rpr = new WasabiFileSystem(session, SyncRoot);
            session.a(rpr);
          }

          return rpr.GetConfigValue(entry);
        }
        case 2:
        {
          if (forwardingFileSystem == null)
          {
            SharedLinkEventSink sink = new SharedLinkEventSink(this);
            forwardingFileSystem = new ForwardingFileSystem(sink, SyncRoot, this);
            sink.SetOwner(forwardingFileSystem);
          }

          return forwardingFileSystem.HandleProperty(entry);
        }
        case 3: // GoogleDrive
        {
          if (googleDrive == null)
          {
            PermissionEventSink sink = new PermissionEventSink(this);
            googleDrive = new DriveFileSystem(sink, SyncRoot, this);
            sink.SetOwner(googleDrive);
          }

          return googleDrive.HandleProperty(entry);
        }
        case 9:
        {
          if (rpu == null)
          {
            SwiftStorageSession session = new SwiftStorageSession(this);
            rpu = new GoogleStorageFileSystem(session, SyncRoot, this);
            session.a(rpu);
          }

          return rpu.HandleProperty(entry);
        }
        case 10:
        {
          if (hadoopFileSystem == null)
          {
            ObjectEventSink sink = new ObjectEventSink(this);
            hadoopFileSystem = new HadoopFileSystem(sink, SyncRoot, this);
            sink.SetOwner(hadoopFileSystem);
          }

          return hadoopFileSystem.HandleProperty(entry);
        }
        case 13:
        {
          if (rpw == null)
          {
            BackblazeSession session = new BackblazeSession(this);
            rpw = new IbmStorageFileSystem(session, SyncRoot, this);
            session.a(rpw);
          }

          return rpw.GetConfigValue(entry);
        }
        case 14:
        {
          if (rpx == null)
          {
            OracleStorageSession session = new OracleStorageSession(this);
            rpx = new LinodeFileSystem(session, SyncRoot, this);
            session.a(rpx);
          }

          return rpx.GetConfigValue(entry);
        }
        case 4:
        {
          if (remoteFileSystem == null)
          {
            DriveEventSink sink = new DriveEventSink(this);
            remoteFileSystem = new RemoteFileSystem(sink, SyncRoot, this);
            sink.SetOwner(remoteFileSystem);
          }

          return remoteFileSystem.HandleProperty(entry);
        }
        case 7:
        {
          if (rpz == null)
          {
            DreamObjectsSession session = new DreamObjectsSession(this);
            rpz = new S3ComplianceBase(session, SyncRoot);
            session.a(rpz);
          }

          return rpz.GetConfigValue(entry);
        }
        // Reached for a provider value with no case. The base class then handles the entry.
        default:
          return base.ApplyConfig(entry);
      }
    }

    /// <summary>
    /// Runs action code 6, which RunAction dispatches to DoDeleteFile with path.
    /// </summary>
    public void ExecuteUpload(string path) {
      RunAction(6, path);
      return;
    }

    /// <summary>
    /// Runs action code 4, which RunAction dispatches to DoDownload. The empty argument is not used
    /// there.
    /// </summary>
    public void ExecuteCancel() {
      RunAction(4, "");
      return;
    }

    /// <summary>
    /// Cancels only the backend of the current provider, and only when that object has been
    /// created. It neither checks nor changes currentAction.
    /// </summary>
    public override void Interrupt() {
      switch (serviceProvider) {
        case 0: // AmazonS3
        {
          if (rpn != null) {
            rpn.Cancel();
          }

          break;
        }
        case 6: // AzureBlob
        {
          if (azureBlob != null) {
            azureBlob.Cancel();
          }

          break;
        }
        case 11: // AzureFile
        {
          if (azureFile != null) {
            azureFile.Cancel();
          }

          break;
        }
        case 12: // BackblazeB2
        {
          if (backblaze != null) {
            backblaze.Cancel();
          }

          break;
        }
        case 1:
        {
          if (cacheFileSystem != null) {
            cacheFileSystem.Cancel();
          }

          break;
        }
        case 8: // DigitalOceanSpaces
        {
          if (rpr != null) {
            rpr.Cancel();
          }

          break;
        }
        case 2:
        {
          if (forwardingFileSystem != null) {
            forwardingFileSystem.Cancel();
          }

          break;
        }
        case 3: // GoogleDrive
        {
          if (googleDrive != null) {
            googleDrive.Cancel();
          }

          break;
        }
        case 9:
        {
          if (rpu != null) {
            rpu.Cancel();
          }

          break;
        }
        case 10:
        {
          if (hadoopFileSystem != null) {
            hadoopFileSystem.Cancel();
          }

          break;
        }
        case 13:
        {
          if (rpw != null) {
            rpw.Cancel();
          }

          break;
        }
        case 14:
        {
          if (rpx != null) {
            rpx.Cancel();
          }

          break;
        }
        case 4:
        {
          if (remoteFileSystem != null) {
            remoteFileSystem.Cancel();
          }

          break;
        }
        case 7: {
          if (rpz != null) {
            rpz.Cancel();
          }

          break;
        }}

      return;
    }

    /// <summary>
    /// Runs action code 7, which RunAction dispatches to DoListDirectory. OnDirListItem accepts
    /// entries only while this code is current.
    /// </summary>
    public void ExecuteList() {
      RunAction(7, "");
      return;
    }

    /// <summary>
    /// Runs action code 1, which RunAction dispatches to DoMakeDirectory with path.
    /// </summary>
    public void ExecuteDownload(string path) {
      RunAction(1, path);
      return;
    }

    /// <summary>
    /// Runs action code 2, which RunAction dispatches to DoRemoveDirectory with path.
    /// </summary>
    public void ExecuteDelete(string path) {
      RunAction(2, path);
      return;
    }

    /// <summary>
    /// Runs action code 5, which RunAction dispatches to DoRenameFile with path as the new name.
    /// </summary>
    public void ExecuteMakeDirectory(string path) {
      RunAction(5, path);
      return;
    }

    /// <summary>
    /// Runs action code 8, which RunAction dispatches to DoCopyFile with path as the destination.
    /// </summary>
    public void ExecuteCopy(string path) {
      RunAction(8, path);
      return;
    }

    public void SetLocalStream(IStreamAdapter val) {
      this.localStream = val;
      // A non-null stream clears the local file path. Passing null leaves the path as it was.
      if (val != null) {
        SetLocalFilePath("");
      }

      return;
    }

    public void SetUploadStream(IStreamAdapter val) {
      uploadStream = val;
      // As with SetLocalStream, a non-null stream clears the local file path and null leaves it
      // unchanged.
      if (val != null) {
        SetLocalFilePath("");
      }

      return;
    }

    /// <summary>
    /// Runs action code 3, which RunAction dispatches to DoUpload. The remote name comes from
    /// remoteFile and the source from localFile or uploadStream.
    /// </summary>
    public void ExecuteUploadFile() {
      RunAction(3, "");
      return;
    }

    /// <summary>
    /// Every Execute method ends up here. The busy check must come before currentAction is set.
    /// ConfigureProvider runs inside the try, so a failed configuration still returns the client to
    /// idle.
    /// </summary>
    private void RunAction(int action, string argument) {
      this.EnsureIdle();
      currentAction = action;

      try {
        // Copies the current settings to the backend before each action, so property changes made
        // between actions take effect on the next one.
        this.ConfigureProvider();
        switch (currentAction) {
          case 6: {
            this.DoDeleteFile(argument);
            break;
          }
          case 4: {
            DoDownload();
            break;
          }
          case 7: {
            this.DoListDirectory();
            break;
          }
          case 1: {
            this.DoMakeDirectory(argument);
            break;
          }
          case 2: {
            this.DoRemoveDirectory(argument);
            break;
          }
          case 5: {
            DoRenameFile(argument);
            break;
          }
          case 3: {
            DoUpload();
            break;
          }
          case 8: {
            DoCopyFile(argument);
            break;
          }
        }
      }
      finally {
        // Runs in finally, so an exception from configuration or from the backend does not leave
        // the client marked busy.
        currentAction = 0;
      }

      return;
    }

    /// <summary>
    /// Builds the backend for serviceProvider if it is missing, then copies the shared settings
    /// onto it: firewall, proxy, certificate and SSL values, credentials from authConfig or
    /// hostName, the encryption strings, overwrite, local host, the local file object, the start
    /// byte and the result of this.J(). It runs before every action, so the backend matches this
    /// client's settings when each action starts.
    /// </summary>
    private void ConfigureProvider() {
      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          // Must build the same way as ApplyConfig does, so that config entries applied before the
          // first action land on this same object.
          if (rpn == null)
          {
            S3CompatibleSession session = new S3CompatibleSession(this);
            rpn = new ForwardingClient(session, SyncRoot);
            session.a(rpn);
          }

          // ApplyFirewall compares first and touches the backend's firewall only when it differs
          // from this client's.
          this.ApplyFirewall(rpn);
          rpn.SetProxySettings(proxy);

          ((ISslCertificateSettings)rpn).SetSslCert(serverCertificate);

          rpn.SetSslAcceptServerCert(clientCertificate);

          rpn.SetSslProvider(firewallType);

          // Captured before the action runs, so it holds whatever the backend reports at
          // configuration time.
          lastCertificate = rpn.GetSslServerCert();
          // Provider 0 takes its access key from GetAuthUrl and its secret key from GetPassword.
          // Providers 8, 13, 14 and 7 use the same pair.
          rpn.SetAccessKey(authConfig.GetAuthUrl());
          rpn.SetSecretKey(authConfig.GetPassword());
          rpn.SetEncryptionAlgorithm(timeout);
          rpn.SetEncryptionPassword(secretKey.n());
          rpn.SetEncryptionIV(encryptionIv.n());
          rpn.SetEncryptionKey(encryptionKey.n());
          rpn.SetOverwrite(overwrite);
          // ApplyLocalHost changes the backend's local host only when it differs from this
          // client's value.
          ApplyLocalHost(rpn);
          rpn.SetLocalFileObject(localFile);
          // Downloads start at this offset. DoUpload later overrides it with 0.
          rpn.SetStartByte(startByte);
          rpn.SetTimeout(this.J());
          break;
        }

        case 6: // AzureBlob
        {
          if (azureBlob == null)
          {
            AzureBlobEventSink sink = new AzureBlobEventSink(this);
            azureBlob = new AzureBlobFolder(sink, SyncRoot);
            sink.SetOwner(azureBlob);
          }

          this.ApplyFirewall(azureBlob);
          azureBlob.SetProxySettings(proxy);

          ((ISslCertificateSettings)azureBlob).SetSslCert(serverCertificate);

          azureBlob.SetSslAcceptServerCert(clientCertificate);

          azureBlob.SetSslProvider(firewallType);

          lastCertificate = azureBlob.GetSslServerCert();
          azureBlob.SetAccessKey(authConfig.GetAuthUrl());
          // The two Azure-named branches take the access key from GetAuthUrl and the account name
          // from GetTokenUrl.
          azureBlob.SetAccountName(authConfig.GetTokenUrl());
          azureBlob.SetEncryptionAlgorithm(timeout);
          azureBlob.SetEncryptionPassword(secretKey.n());
          azureBlob.SetEncryptionIV(encryptionIv.n());
          azureBlob.SetEncryptionKey(encryptionKey.n());
          azureBlob.SetOverwrite(overwrite);
          ApplyLocalHost(azureBlob);
          azureBlob.SetLocalFileObject(localFile);
          // Cleared on every configuration, so a prefix left on the cached object by an earlier
          // action does not apply.
          azureBlob.SetPrefix("");
          azureBlob.SetStartByte(startByte);
          azureBlob.Kv(this.J());
          break;
        }

        case 11: // AzureFile
        {
          if (azureFile == null)
          {
            ShareEventSink sink = new ShareEventSink(this);
            azureFile = new AzureFileFolder(sink, SyncRoot);
            sink.SetOwner(azureFile);
          }

          this.ApplyFirewall(azureFile);
          azureFile.SetProxySettings(proxy);

          ((ISslCertificateSettings)azureFile).SetSslCert(serverCertificate);

          azureFile.SetSslAcceptServerCert(clientCertificate);

          azureFile.SetSslProvider(firewallType);

          lastCertificate = azureFile.GetSslServerCert();
          azureFile.SetAccessKey(authConfig.GetAuthUrl());
          azureFile.SetAccountName(authConfig.GetTokenUrl());
          azureFile.SetEncryptionAlgorithm(timeout);
          azureFile.SetEncryptionPassword(secretKey.n());
          azureFile.SetEncryptionIV(encryptionIv.n());
          azureFile.SetEncryptionKey(encryptionKey.n());
          azureFile.SetOverwrite(overwrite);
          ApplyLocalHost(azureFile);
          azureFile.SetLocalFileObject(localFile);
          azureFile.SetStartByte(startByte);
          azureFile.Kv(this.J());
          break;
        }

        case 12: // BackblazeB2
        {
          if (backblaze == null)
          {
            BucketEventSink sink = new BucketEventSink(this);
            backblaze = new BucketFolder(sink, SyncRoot);
            sink.SetOwner(backblaze);
          }

          this.ApplyFirewall(backblaze);
          backblaze.SetProxySettings(proxy);

          ((ISslCertificateSettings)backblaze).SetSslCert(serverCertificate);

          backblaze.SetSslAcceptServerCert(clientCertificate);

          backblaze.SetSslProvider(firewallType);

          lastCertificate = backblaze.GetSslServerCert();
          ((StorageClient)backblaze).SetApplicationKeyId(authConfig.GetClientSecret());
          backblaze.WriteEmpty(authConfig.GetClientId());
          backblaze.SetEncryptionAlgorithm(timeout);
          backblaze.SetEncryptionPassword(secretKey.n());
          backblaze.SetEncryptionIV(encryptionIv.n());
          backblaze.SetEncryptionKey(encryptionKey.n());
          backblaze.SetOverwrite(overwrite);

          backblaze.SetLocalFileObject(localFile);
          ApplyLocalHost(backblaze);
          backblaze.SetStartByte(startByte);
          backblaze.Kv(this.J());
          break;
        }

        case 1:
        {
          if (cacheFileSystem == null)
          {
            FileEventSink sink = new FileEventSink(this);
            cacheFileSystem = new LocalCacheFileSystem(sink, SyncRoot);
            sink.SetOwner(cacheFileSystem);
          }

          this.ApplyFirewall(cacheFileSystem);
          cacheFileSystem.SetProxySettings(proxy);

          ((ISslCertificateSettings)cacheFileSystem).SetSslCert(serverCertificate);

          cacheFileSystem.SetSslAcceptServerCert(clientCertificate);

          cacheFileSystem.SetSslProvider(firewallType);

          lastCertificate = cacheFileSystem.GetSslServerCert();
          // Providers 1, 2, 3 and 4 receive hostName through SetAuthorization and read nothing
          // from authConfig.
          cacheFileSystem.SetAuthorization(hostName.n());
          cacheFileSystem.SetEncryptionAlgorithm(timeout);
          cacheFileSystem.SetEncryptionPassword(secretKey.n());
          cacheFileSystem.SetEncryptionIV(encryptionIv.n());
          cacheFileSystem.SetEncryptionKey(encryptionKey.n());
          cacheFileSystem.SetOverwrite(overwrite);
          cacheFileSystem.SetLocalFileObject(localFile);

          ApplyLocalHost(cacheFileSystem);
          cacheFileSystem.SetStartByte(startByte);
          cacheFileSystem.Kv(this.J());
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          if (rpr == null)
          {
            AzureStorageSession session = new AzureStorageSession(this);
            rpr = new WasabiFileSystem(session, SyncRoot);
            session.a(rpr);
          }

          this.ApplyFirewall(rpr);
          rpr.SetProxySettings(proxy);

          ((ISslCertificateSettings)rpr).SetSslCert(serverCertificate);

          rpr.SetSslAcceptServerCert(clientCertificate);

          rpr.SetSslProvider(firewallType);

          lastCertificate = rpr.GetSslServerCert();
          rpr.SetAccessKey(authConfig.GetAuthUrl());
          rpr.SetSecretKey(authConfig.GetPassword());
          rpr.SetEncryptionAlgorithm(timeout);
          rpr.SetEncryptionPassword(secretKey.n());
          rpr.SetEncryptionIV(encryptionIv.n());
          rpr.SetEncryptionKey(encryptionKey.n());
          rpr.SetOverwrite(overwrite);
          ApplyLocalHost(rpr);
          rpr.SetLocalFileObject(localFile);
          rpr.SetStartByte(startByte);
          rpr.SetTimeout(this.J());
          break;
        }

        case 2:
        {
          if (forwardingFileSystem == null)
          {
            SharedLinkEventSink sink = new SharedLinkEventSink(this);
            forwardingFileSystem = new ForwardingFileSystem(sink, SyncRoot, this);
            sink.SetOwner(forwardingFileSystem);
          }

          this.ApplyFirewall(forwardingFileSystem);
          forwardingFileSystem.SetProxySettings(proxy);

          ((ISslCertificateSettings)forwardingFileSystem).SetSslCert(serverCertificate);

          forwardingFileSystem.SetSslAcceptServerCert(clientCertificate);

          forwardingFileSystem.SetSslProvider(firewallType);

          lastCertificate = forwardingFileSystem.GetSslServerCert();
          forwardingFileSystem.SetAuthorization(hostName.n());
          forwardingFileSystem.SetEncryptionAlgorithm(timeout);
          forwardingFileSystem.SetEncryptionPassword(secretKey.n());
          forwardingFileSystem.SetEncryptionIV(encryptionIv.n());
          forwardingFileSystem.SetEncryptionKey(encryptionKey.n());
          forwardingFileSystem.SetLocalFileObject(localFile);
          ApplyLocalHost(forwardingFileSystem);
          forwardingFileSystem.SetOverwrite(overwrite);
          forwardingFileSystem.SetStartByte(startByte);
          forwardingFileSystem.Kv(this.J());
          break;
        }

        case 3: // GoogleDrive
        {
          if (googleDrive == null)
          {
            PermissionEventSink sink = new PermissionEventSink(this);
            googleDrive = new DriveFileSystem(sink, SyncRoot, this);
            sink.SetOwner(googleDrive);
          }

          this.ApplyFirewall(googleDrive);
          googleDrive.SetProxySettings(proxy);

          ((ISslCertificateSettings)googleDrive).SetSslCert(serverCertificate);

          googleDrive.SetSslAcceptServerCert(clientCertificate);

          ((ISslCertificateSettings)googleDrive).SetSslProvider(firewallType);

          lastCertificate = googleDrive.GetSslServerCert();
          googleDrive.SetAuthorization(hostName.n());
          googleDrive.SetEncryptionAlgorithm(timeout);
          googleDrive.SetEncryptionPassword(secretKey.n());
          googleDrive.SetEncryptionIV(encryptionIv.n());
          googleDrive.SetEncryptionKey(encryptionKey.n());
          googleDrive.SetLocalFileObject(localFile);
          ApplyLocalHost(googleDrive);
          googleDrive.SetOverwrite(overwrite);
          googleDrive.SetStartByte(startByte);
          googleDrive.Kv(this.J());
          break;
        }

        case 9:
        {
          if (rpu == null)
          {
            SwiftStorageSession session = new SwiftStorageSession(this);
            rpu = new GoogleStorageFileSystem(session, SyncRoot, this);
            session.a(rpu);
          }

          this.ApplyFirewall(rpu);
          rpu.SetProxySettings(proxy);

          ((ISslCertificateSettings)rpu).SetSslCert(serverCertificate);

          rpu.SetSslAcceptServerCert(clientCertificate);

          rpu.SetSslProvider(firewallType);

          lastCertificate = rpu.GetSslServerCert();
          rpu.SetAccessKey(authConfig.GetAuthUrl());
          // Provider 9 receives both the access and secret key pair and hostName, and GetUsername
          // is passed to fb.
          rpu.SetAuthorization(hostName.n());
          rpu.SetSecretKey(authConfig.GetPassword());
          rpu.SetEncryptionAlgorithm(timeout);
          rpu.SetEncryptionPassword(secretKey.n());
          rpu.SetEncryptionIV(encryptionIv.n());
          rpu.SetEncryptionKey(encryptionKey.n());
          rpu.SetOverwrite(overwrite);
          ApplyLocalHost(rpu);
          rpu.SetLocalFileObject(localFile);
          rpu.fb(authConfig.GetUsername());
          rpu.SetStartByte(startByte);
          rpu.SetTimeout(this.J());
          break;
        }

        case 10:
        {
          if (hadoopFileSystem == null)
          {
            ObjectEventSink sink = new ObjectEventSink(this);
            hadoopFileSystem = new HadoopFileSystem(sink, SyncRoot, this);
            sink.SetOwner(hadoopFileSystem);
          }

          this.ApplyFirewall(hadoopFileSystem);
          hadoopFileSystem.SetProxySettings(proxy);

          ((ISslCertificateSettings)hadoopFileSystem).SetSslCert(serverCertificate);

          hadoopFileSystem.SetSslAcceptServerCert(clientCertificate);

          hadoopFileSystem.SetSslProvider(firewallType);

          lastCertificate = hadoopFileSystem.GetSslServerCert();
          // Provider 10 maps authConfig its own way. The auth mechanism, hostName, scope, redirect
          // URI and login hint each go to a separate setter.
          hadoopFileSystem.SetAuthMechanism(authConfig.GetAuthMechanism());

          hadoopFileSystem.SetDelegationToken(hostName.n());

          hadoopFileSystem.SetEncryptionAlgorithm(timeout);
          hadoopFileSystem.SetEncryptionPassword(secretKey.n());
          hadoopFileSystem.SetEncryptionIV(encryptionIv.n());
          hadoopFileSystem.SetEncryptionKey(encryptionKey.n());
          hadoopFileSystem.SetOverwrite(overwrite);
          ApplyLocalHost(hadoopFileSystem);
          hadoopFileSystem.SetLocalFileObject(localFile);
          hadoopFileSystem.SetPassword2(authConfig.GetScope());
          hadoopFileSystem.SetStartByte(startByte);
          hadoopFileSystem.SetBasePath(authConfig.GetRedirectUri());
          ((WebHdfsClient)hadoopFileSystem).Delete(authConfig.GetLoginHint());
          hadoopFileSystem.Kv(this.J());
          break;
        }

        case 13:
        {
          if (rpw == null)
          {
            BackblazeSession session = new BackblazeSession(this);
            rpw = new IbmStorageFileSystem(session, SyncRoot, this);
            session.a(rpw);
          }

          this.ApplyFirewall(rpw);
          rpw.SetProxySettings(proxy);

          ((ISslCertificateSettings)rpw).SetSslCert(serverCertificate);

          rpw.SetSslAcceptServerCert(clientCertificate);

          rpw.SetSslProvider(firewallType);

          lastCertificate = rpw.GetSslServerCert();
          rpw.SetAccessKey(authConfig.GetAuthUrl());
          rpw.SetSecretKey(authConfig.GetPassword());
          rpw.SetEncryptionAlgorithm(timeout);
          rpw.SetEncryptionPassword(secretKey.n());
          rpw.SetEncryptionIV(encryptionIv.n());
          rpw.SetEncryptionKey(encryptionKey.n());
          rpw.SetOverwrite(overwrite);
          ApplyLocalHost(rpw);
          rpw.SetLocalFileObject(localFile);
          rpw.SetStartByte(startByte);
          rpw.SetTimeout(this.J());
          break;
        }

        case 14:
        {
          if (rpx == null)
          {
            OracleStorageSession session = new OracleStorageSession(this);
            rpx = new LinodeFileSystem(session, SyncRoot, this);
            session.a(rpx);
          }

          this.ApplyFirewall(rpx);
          rpx.SetProxySettings(proxy);

          ((ISslCertificateSettings)rpx).SetSslCert(serverCertificate);

          rpx.SetSslAcceptServerCert(clientCertificate);

          rpx.SetSslProvider(firewallType);

          lastCertificate = rpx.GetSslServerCert();
          rpx.SetAccessKey(authConfig.GetAuthUrl());
          rpx.SetSecretKey(authConfig.GetPassword());
          rpx.SetEncryptionAlgorithm(timeout);
          rpx.SetEncryptionPassword(secretKey.n());
          rpx.SetEncryptionIV(encryptionIv.n());
          rpx.SetEncryptionKey(encryptionKey.n());
          rpx.SetOverwrite(overwrite);
          ApplyLocalHost(rpx);
          rpx.SetLocalFileObject(localFile);
          rpx.SetStartByte(startByte);
          rpx.SetTimeout(this.J());
          break;
        }

        case 4:
        {
          if (remoteFileSystem == null)
          {
            DriveEventSink sink = new DriveEventSink(this);
            remoteFileSystem = new RemoteFileSystem(sink, SyncRoot, this);
            sink.SetOwner(remoteFileSystem);
          }

          this.ApplyFirewall(remoteFileSystem);
          remoteFileSystem.SetProxySettings(proxy);

          ((ISslCertificateSettings)remoteFileSystem).SetSslCert(serverCertificate);

          remoteFileSystem.SetSslAcceptServerCert(clientCertificate);

          remoteFileSystem.SetSslProvider(firewallType);

          lastCertificate = remoteFileSystem.GetSslServerCert();
          remoteFileSystem.SetAuthorization(hostName.n());
          remoteFileSystem.SetEncryptionAlgorithm(timeout);
          remoteFileSystem.SetEncryptionPassword(secretKey.n());
          remoteFileSystem.SetEncryptionIV(encryptionIv.n());
          remoteFileSystem.SetEncryptionKey(encryptionKey.n());
          remoteFileSystem.SetLocalFileObject(localFile);
          ApplyLocalHost(remoteFileSystem);
          remoteFileSystem.SetOverwrite(overwrite);
          remoteFileSystem.SetStartByte(startByte);
          remoteFileSystem.Kv(this.J());
          break;
        }

        case 7:
        {
          if (rpz == null)
          {
            DreamObjectsSession session = new DreamObjectsSession(this);
            rpz = new S3ComplianceBase(session, SyncRoot);
            session.a(rpz);
          }

          this.ApplyFirewall(rpz);
          rpz.SetProxySettings(proxy);

          ((ISslCertificateSettings)rpz).SetSslCert(serverCertificate);

          rpz.SetSslAcceptServerCert(clientCertificate);

          rpz.SetSslProvider(firewallType);

          lastCertificate = rpz.GetSslServerCert();
          rpz.SetAccessKey(authConfig.GetAuthUrl());
          rpz.SetSecretKey(authConfig.GetPassword());
          rpz.SetEncryptionAlgorithm(timeout);
          rpz.SetEncryptionPassword(secretKey.n());
          rpz.SetEncryptionIV(encryptionIv.n());
          rpz.SetEncryptionKey(encryptionKey.n());
          rpz.SetOverwrite(overwrite);
          ApplyLocalHost(rpz);
          rpz.SetLocalFileObject(localFile);
          rpz.SetStartByte(startByte);
          rpz.SetTimeout(this.J());
          break;
        }
        // Thrown for a provider value with no case, before any Do method runs. RunAction's finally
        // still clears currentAction.
        default:
          throw new MailProtocolException(601, "The specified ServiceProvider is not supported.");
      }
    }

    /// <summary>
    /// Applies this client's firewall to a backend. When the backend refuses the change with error
    /// 211, a level 1 log line is written, the backend is disconnected, and the setting is applied
    /// again once.
    /// </summary>
    private void ApplyFirewall(HttpComponent component) {
      component.GetFirewall().G(firewall.J());
      // Check for changes in firewall settings
      if (component.GetFirewall().Equals(firewall)) {
        // Equal settings return here, so an unchanged firewall never disconnects the backend.
        return;
      }

      try {
        component.SetFirewall(firewall);
      }
      catch (MailProtocolException ex) {
        if (ex.GetErrorCode() == 211) {
          FireLog(1, "Firewall changed, disconnect the current connection", "Info");
          component.Disconnect();
          component.SetFirewall(firewall);
        }
      }

      return;
        }

    /// <summary>
    /// Same compare, then disconnect and retry on 211, as ApplyFirewall, but for the local host
    /// string.
    /// </summary>
    private void ApplyLocalHost(HttpComponent component) {
      // Check for changes in LocalHost
      if (component.LocalHost.Equals(localHost.n())) {
        return;
      }

      try {
        component.SetLocalHost(localHost.n());
      }
      catch (MailProtocolException ex) {
        if (ex.GetErrorCode() == 211) {
          FireLog(1, "LocalHost changed, disconnect the current connection", "Info");
          component.Disconnect();
          component.SetLocalHost(localHost.n());
        }
      }

      return;
        }

    /// <summary>
    /// Reached through action 6. The name is resolved against remoteDirectory and the resulting
    /// path goes to the current provider. The bucket-and-key providers 0, 8 and 7 split the path
    /// first and require a bucket.
    /// </summary>
    private void DoDeleteFile(string fileName) {
      TextBuffer path = new TextBuffer();

      ResolvePath(fileName, remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          // The true flag selects the bucket-and-key split. Parent-and-name splits elsewhere pass
          // false.
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          // Throws 604 before any backend request when the split leaves no bucket.
          this.RequireBucket(bucket);
          rpn.SetBucket(bucket.n());
          rpn.DeleteObject(key.n());
          break;
        }

        case 6: // AzureBlob
        {
          azureBlob.UploadFolder(path.n());
          break;
        }

        case 11: // AzureFile
        {
          azureFile.DeleteFile2(path.n());
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.CreateFolder(path.n());
          break;
        }

        case 1:
        {
          cacheFileSystem.PathExists(path.n());
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpr.SetBucket(bucket.n());
          rpr.DeleteObject(key.n());
          break;
        }

        case 2:
        {
          forwardingFileSystem.Reload(path.n());
          break;
        }

        case 3: // GoogleDrive
        {
          googleDrive.DeleteFile(path.n());
          break;
        }

        case 9:
        {
          rpu.DeleteFile(path.n());
          break;
        }

        case 10:
        {
          hadoopFileSystem.LoadDirectory(path.n());
          break;
        }

        case 13:
        {
          rpw.DeleteFile(path.n());
          break;
        }

        case 14:
        {
          rpx.DeleteFile(path.n());
          break;
        }

        case 4:
        {
          remoteFileSystem.SetChildrenUrl(path.n());
          break;
        }

        case 7:
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpz.SetBucket(bucket.n());
          rpz.DeleteObject(key.n());
          break;
        }}

      return;
        }

    /// <summary>
    /// Reached through action 4. The checks run in order before the path is resolved, so no backend
    /// call happens when one fails: remote name, local target, overwrite, then resume.
    /// </summary>
    private void DoDownload() {
      TextBuffer path = new TextBuffer();

      if (remoteFile.e() == 0) {
        throw new MailProtocolException(604, "Please specify a remote file for download.");
      }

      // transferEventOnly removes the need for a local file or stream. Otherwise a download with
      // neither throws 611.
      if (!(transferEventOnly) && (localFile.Length() == 0 && localStream == null)) {
        throw new MailProtocolException(611, "Please specify a local file for download");
      }

      // Existence is tested only for a fresh download to a named local file. With localStream
      // alone, or startByte above 0, this check is skipped.
      if (startByte == 0 && (localFile.Length() > 0 && LocalFileExists(localFile)) && !(overwrite)) {
        throw new MailProtocolException(608, "LocalFile already exists and Overwrite is False.");
      }

      // A resume requires the local file to exist, unless e() on secretKey, encryptionKey or
      // encryptionIv is non-zero, in which case this check is skipped.
      if (startByte > 0 && ((secretKey.e() == 0 && encryptionKey.e() == 0) && encryptionIv.e() == 0) && !LocalFileExists(localFile)) {
        throw new MailProtocolException(611, "Local file does not exist and StartByte > 0.");
      }

      ResolvePath(remoteFile.n(), remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          // The stream is set on every download, null included, so a stream left from an earlier
          // call is replaced.
          rpn.SetDownloadStream(localStream);
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpn.SetBucket(bucket.n());
          rpn.GetObject(key.n());
          break;
        }

        case 6: // AzureBlob
        {
          azureBlob.SetDownloadStream(localStream);
          azureBlob.SetContainerMarker(path.n());
          break;
        }

        case 11: // AzureFile
        {
          azureFile.SetDownloadStream(localStream);
          azureFile.SetShareMarker(path.n());
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.SetDownloadStream(localStream);
          backblaze.SetApplicationKeyId(path.n());
          break;
        }

        case 1:
        {
          cacheFileSystem.SetDownloadStream(localStream);
          cacheFileSystem.OpenDirectory(path.n());
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          rpr.SetDownloadStream(localStream);
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpr.SetBucket(bucket.n());
          rpr.GetObject(key.n());
          break;
        }

        case 2:
        {
          forwardingFileSystem.SetDownloadStream(localStream);
          forwardingFileSystem.LoadDirectory(path.n());
          break;
        }

        case 3: // GoogleDrive
        {
          googleDrive.SetDownloadStream(localStream);
          googleDrive.OpenFolder(path.n());
          break;
        }

        case 9:
        {
          rpu.SetDownloadStream(localStream);
          rpu.DeleteFolder(path.n());
          break;
        }

        case 10:
        {
          hadoopFileSystem.SetDownloadStream(localStream);
          hadoopFileSystem.Delete(path.n());
          break;
        }

        case 13:
        {
          rpw.SetDownloadStream(localStream);
          rpw.DeleteFolder(path.n());
          break;
        }

        case 14:
        {
          rpx.SetDownloadStream(localStream);
          rpx.DeleteFolder(path.n());
          break;
        }

        case 4:
        {
          remoteFileSystem.SetDownloadStream(localStream);
          remoteFileSystem.LoadEntry(path.n());
          break;
        }

        case 7:
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          rpz.SetDownloadStream(localStream);
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpz.SetBucket(bucket.n());
          rpz.GetObject(key.n());
          break;
        }}

      return;
    }

    /// <summary>
    /// Reached through action 7. listing is cleared first, so OnDirListItem, which runs during the
    /// backend calls, fills it with this listing only. The path is the current remoteDirectory, and
    /// remoteFile serves as the mask in OnDirListItem.
    /// </summary>
    private void DoListDirectory() {
        TextBuffer path = new TextBuffer();

      listing.Clear();
      path.x(remoteDirectory.n());
      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer prefix = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, prefix, true);
          // An empty bucket part lists buckets instead of objects.
          if (bucket.e() == 0) {
            rpn.ListBuckets();
          }
          else {
            rpn.SetBucket(bucket.n());
            // Without recursion, the "/" delimiter limits results to a single level.
            if (!(recursiveDirList)) {
              rpn.SetObjectDelimiter("/");
            }

            if (prefix.e() > 0) {
              // Adds "/" only when missing, so prefix "docs" becomes "docs/" and keys under
              // "docs2" do not match it.
              if (!(prefix.EndsWith("/"))) {
                prefix.x("/");
              }

              rpn.SetObjectPrefix(prefix.n());
              rpn.SetListByPrefix(true);
            }

            try {
              // ListObjects repeats while GetLength of GetObjectMarker() is above 0. The do-while
              // guarantees at least one call.
              do {
                rpn.ListObjects();
              } while (this.GetLength(rpn.GetObjectMarker()) > 0);
            }
            finally {
              // The cached backend would keep these settings, so finally clears them even after a
              // failure, leaving later actions unfiltered.
              rpn.SetObjectPrefix("");
              rpn.SetListByPrefix(false);
              rpn.SetObjectDelimiter("");
            }
          }

          break;
        }

        case 6: // AzureBlob
        {
          // Providers 6, 12, 9, 13 and 14 take recursiveDirList as an argument. The others receive
          // the path alone.
          azureBlob.ListDirectory(path.n(), recursiveDirList);
          break;
        }

        case 11: // AzureFile
        {
          azureFile.ListDirectory(path.n());
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.ListDirectory(path.n(), recursiveDirList);
          break;
        }

        case 1:
        {
          cacheFileSystem.CreateEmbedLink(path.n());
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer prefix = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, prefix, true);
          if (bucket.e() == 0) {
            rpr.ListBuckets();
          }
          else {
            rpr.SetBucket(bucket.n());
            if (!(recursiveDirList)) {
              rpr.SetObjectDelimiter("/");
            }

            if (prefix.e() > 0) {
              if (!(prefix.EndsWith("/"))) {
                prefix.x("/");
              }

              rpr.SetObjectPrefix(prefix.n());
              rpr.SetListByPrefix(true);
            }

            try {
              do {
                rpr.ListObjects();
              } while (this.GetLength(rpr.GetObjectMarker()) > 0);
            }
            finally {
              rpr.SetObjectPrefix("");
              rpr.SetListByPrefix(false);
              rpr.SetObjectDelimiter("");
            }
          }

          break;
        }

        case 2:
        {
          forwardingFileSystem.ExpandAll(path.n());
          break;
        }

        case 3: // GoogleDrive
        {
          googleDrive.LoadChildren(path.n());
          break;
        }

        case 9:
        {
          rpu.ListFilesRecursively(path.n(), recursiveDirList);
          break;
        }

        case 10:
        {
          hadoopFileSystem.Head(path.n());
          break;
        }

        case 13:
        {
          rpw.ListFilesRecursively(path.n(), recursiveDirList);
          break;
        }

        case 14:
        {
          rpx.ListFilesRecursively(path.n(), recursiveDirList);
          break;
        }

        case 4:
        {
          remoteFileSystem.ExpandFolder(path.n());
          break;
        }

        case 7:
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer prefix = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, prefix, true);
          if (bucket.e() == 0) {
            rpz.ListBuckets();
          }
          else {
            rpz.SetBucket(bucket.n());
            if (!(recursiveDirList)) {
              rpz.SetObjectDelimiter("/");
            }

            if (prefix.e() > 0) {
              if (!(prefix.EndsWith("/"))) {
                prefix.x("/");
              }

              rpz.SetObjectPrefix(prefix.n());
              rpz.SetListByPrefix(true);
            }

            try {
              do {
                rpz.ListObjects();
              } while (this.GetLength(rpz.GetObjectMarker()) > 0);
            }
            finally {
              rpz.SetObjectPrefix("");
              rpz.SetListByPrefix(false);
              rpz.SetObjectDelimiter("");
            }
          }

          break;
        }}

      return;
    }

    /// <summary>
    /// Reached through action 1. The resolved path goes to the current provider. The bucket-and-key
    /// providers create a bucket when the key part is empty, and otherwise create an object whose
    /// key ends in "/". Afterwards remoteFile is given the resolved path.
    /// </summary>
    private void DoMakeDirectory(string directory) {
      TextBuffer path = new TextBuffer();

      ResolvePath(directory, remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          rpn.SetBucket(bucket.n());
          if (key.e() == 0) {
            rpn.CreateBucket();
          }
          else {
            // Adds "/" only when missing, so "photos" and "photos/" produce the same key.
            if (!(key.EndsWith("/"))) {
              key.x("/");
            }

            rpn.CreateObject(key.n());
          }

          break;
        }

        case 6: // AzureBlob
        {
          azureBlob.MakeDirectory(path.n());
          break;
        }

        case 11: // AzureFile
        {
          azureFile.MakeDirectory(path.n());
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.HasPath(path.n());
          break;
        }

        case 1:
        {
          TextBuffer parent = new TextBuffer();
          TextBuffer name = new TextBuffer();
          // false selects the parent-and-name split, and the backend receives the two parts
          // separately.
          TransferEngine2.SplitPath(path.n(), parent, name, false);
          cacheFileSystem.RenameFile(parent.n(), name.n());
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          rpr.SetBucket(bucket.n());
          if (key.e() == 0) {
            rpr.CreateBucket();
          }
          else {
            if (!(key.EndsWith("/"))) {
              key.x("/");
            }

            rpr.CreateObject(key.n());
          }

          break;
        }

        case 2:
        {
          forwardingFileSystem.CreateDirectory(path.n());
          break;
        }

        case 3: // GoogleDrive
        {
          TextBuffer parent = new TextBuffer();
          TextBuffer name = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), parent, name, false);
          googleDrive.RenameItem(parent.n(), name.n());
          break;
        }

        case 9:
        {
          rpu.CreateDirectory(path.n());
          break;
        }

        case 10:
        {
          hadoopFileSystem.Post(path.n());
          break;
        }

        case 13:
        {
          rpw.CreateDirectory(path.n());
          break;
        }

        case 14:
        {
          rpx.CreateDirectory(path.n());
          break;
        }

        case 4:
        {
          TextBuffer parent = new TextBuffer();
          TextBuffer name = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), parent, name, false);
          remoteFileSystem.MoveEntry(parent.n(), name.n());
          break;
        }

        case 7:
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          rpz.SetBucket(bucket.n());
          if (key.e() == 0) {
            rpz.CreateBucket();
          }
          else {
            if (!(key.EndsWith("/"))) {
              key.x("/");
            }

            rpz.CreateObject(key.n());
          }

          break;
        }}

      // Runs after every provider branch, so a later action that reads remoteFile gets this
      // resolved path.
      remoteFile.k(path.n());

      return;
    }

    /// <summary>
    /// Reached through action 2. For the bucket-and-key providers, an empty key deletes the
    /// bucket's objects and then the bucket. Otherwise a single object whose key ends in "/" is
    /// deleted.
    /// </summary>
    private void DoRemoveDirectory(string directory) {
      TextBuffer path = new TextBuffer();

      ResolvePath(directory, remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          rpn.SetBucket(bucket.n());
          if (key.e() == 0) {
            // Objects go first. DeleteBucket runs only if this call returns without throwing.
            rpn.DeleteFolderObjects("");
            rpn.DeleteBucket();
          }
          else {
            if (!(key.EndsWith("/"))) {
              key.x("/");
            }

            rpn.DeleteObject(key.n());
          }

          break;
        }

        case 6: // AzureBlob
        {
          azureBlob.RemoveDirectory(path.n());
          break;
        }

        case 11: // AzureFile
        {
          azureFile.RemoveDirectory(path.n());
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.Head(path.n());
          break;
        }

        case 1:
        {
          cacheFileSystem.DeleteDirectory(path.n());
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          rpr.SetBucket(bucket.n());
          if (key.e() == 0) {
            rpr.DeleteFolderObjects("");
            rpr.DeleteBucket();
          }
          else {
            if (!(key.EndsWith("/"))) {
              key.x("/");
            }

            rpr.DeleteObject(key.n());
          }

          break;
        }

        case 2:
        {
          forwardingFileSystem.WriteEmpty(path.n());
          break;
        }

        case 3: // GoogleDrive
        {
          googleDrive.Put(path.n());
          break;
        }

        case 9:
        {
          rpu.ClearFolder(path.n());
          break;
        }

        case 10:
        {
          hadoopFileSystem.Put(path.n());
          break;
        }

        case 13:
        {
          rpw.ClearFolder(path.n());
          break;
        }

        case 14:
        {
          rpx.ClearFolder(path.n());
          break;
        }

        case 4:
        {
          remoteFileSystem.RefreshFolder(path.n());
          break;
        }

        case 7:
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          rpz.SetBucket(bucket.n());
          if (key.e() == 0) {
            rpz.DeleteFolderObjects("");
            rpz.DeleteBucket();
          }
          else {
            if (!(key.EndsWith("/"))) {
              key.x("/");
            }

            rpz.DeleteObject(key.n());
          }

          break;
        }}

      return;
    }

    /// <summary>
    /// Reached through action 5, with the new name as argument. The old name is remoteFile resolved
    /// against remoteDirectory. Providers 0, 6, 11, 12 and 8 refuse with 601 once the checks below
    /// have passed.
    /// </summary>
    private void DoRenameFile(string newName) {
      TextBuffer path = new TextBuffer();
      path.k(newName);

      if (remoteFile.e() == 0) {
        throw new MailProtocolException(604, "Please specify a remote file for rename.");
      }

      // The new name must be a bare name. "b.txt" passes, while "dir/b.txt" throws 601 before any
      // backend call.
      if (path.Contains("/")) {
        throw new MailProtocolException(601, "Renaming a file to a different path is not supported.");
      }

      path.o();
      ResolvePath(remoteFile.n(), remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          throw new MailProtocolException(601, "RenameFile is not supported for AmazonS3.");
        }

        case 6: // AzureBlob
        {
          throw new MailProtocolException(601, "RenameFile is not supported for AzureBlob.");
        }

        case 11: // AzureFile
        {
          throw new MailProtocolException(601, "RenameFile is not supported for AzureFile.");
        }

        case 12: // BackblazeB2
        {
          throw new MailProtocolException(601, "RenameFile is not supported for BackblazeB2.");
        }

        case 1:
        {
          // Providers 1, 2, 3, 10 and 4 clear the backend's local file object before the call.
          // Providers 9, 13, 14 and 7 do not.
          cacheFileSystem.GetLocalFileObject().Clear();
          cacheFileSystem.AppendPath(path.n(), newName);
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          throw new MailProtocolException(601, "RenameFile is not supported for DigitalOcean.");
        }

        case 2:
        {
          forwardingFileSystem.GetLocalFileObject().Clear();
          forwardingFileSystem.MoveEntry(path.n(), newName);
          break;
        }

        case 3: // GoogleDrive
        {
          googleDrive.GetLocalFileObject().Clear();
          googleDrive.CreateSharedDrive(path.n(), newName);
          break;
        }

        case 9:
        {
          rpu.RenameFile(path.n(), newName);
          break;
        }

        case 10:
        {
          hadoopFileSystem.GetLocalFileObject().Clear();
          hadoopFileSystem.AddQueryParam(path.n(), newName);
          break;
        }

        case 13:
        {
          rpw.RenameFile(path.n(), newName);
          break;
        }

        case 14:
        {
          rpx.RenameFile(path.n(), newName);
          break;
        }

        case 4:
        {
          remoteFileSystem.GetLocalFileObject().Clear();
          remoteFileSystem.WriteString(path.n(), newName);
          break;
        }

        case 7:
        {
          // Provider 7 does not refuse the rename. It requires a bucket and passes the key and new
          // name to CopyObjectWithoutPrefix.
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpz.SetBucket(bucket.n());
          rpz.CopyObjectWithoutPrefix(key.n(), newName);
          break;
        }}

      return;
    }

    /// <summary>
    /// Reached through action 3. The target is remoteFile resolved against remoteDirectory, and the
    /// source is localFile or uploadStream. How overwrite is honoured differs by branch: some probe
    /// the target and throw 608, others pass the flag to the backend.
    /// </summary>
    private void DoUpload() {
      TextBuffer path = new TextBuffer();

      if (remoteFile.e() == 0) {
        throw new MailProtocolException(604, "Please specify a remote file for upload.");
      }

      // Either a local path or an upload stream satisfies this. SetUploadStream clears the path,
      // so after a stream is set only the stream remains.
      if (localFile.Length() == 0 && uploadStream == null) {
        throw new MailProtocolException(611, "Please specify a local file for upload.");
      }

      ResolvePath(remoteFile.n(), remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          // Overrides the startByte that ConfigureProvider set, so the upload starts at 0.
          rpn.SetStartByte(0);
          rpn.SetBucket(bucket.n());

          // Probes with GetObjectInfo. If the call returns, the object exists and 608 is thrown.
          // Any MailProtocolException it raises counts as "not present".
          if (!(overwrite)) {
            bool exists = false;
            try {
              rpn.GetObjectInfo(key.n());
              exists = true;
            }
            catch (MailProtocolException) {
            }

            if (exists) {
              throw new MailProtocolException(608, "Item with the same name already exists.");
            }
          }

          rpn.SetUploadStream2(uploadStream);
          rpn.CreateObject(key.n());
          break;
        }

        case 6: // AzureBlob
        {
          azureBlob.SetUploadStream2(uploadStream);
          azureBlob.SetStartByte(0);
          azureBlob.UploadFile(path.n());
          break;
        }

        case 11: // AzureFile
        {
          azureFile.SetUploadStream2(uploadStream);
          azureFile.SetStartByte(0);
          azureFile.SetXPath(path.n());
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.SetUploadStream2(uploadStream);
          backblaze.SetStartByte(0);
          backblaze.UploadFile(path.n(), overwrite);
          break;
        }

        case 1:
        {
          TextBuffer parent = new TextBuffer();
          TextBuffer name = new TextBuffer();
          bool newVersion = false;
          // Provider 1 handles existence itself. An existing target with overwrite off throws 608.
          // With overwrite on, newVersionOnOverwrite decides between SetListMarker on the full
          // path and PathExists followed by CreateFolder with parent and name.
          if (cacheFileSystem.Get(path.n())) {
            if (overwrite) {
              if (newVersionOnOverwrite) {
                newVersion = true;
              }
              else {
                cacheFileSystem.PathExists(path.n());
              }

            }
            else {
              throw new MailProtocolException(608, "Item with the same name already exists.");
            }
          }

          cacheFileSystem.SetUploadStream2(uploadStream);
          cacheFileSystem.SetStartByte(0);

          if (newVersion) {
            cacheFileSystem.SetListMarker(path.n());
          }
          else {
            TransferEngine2.SplitPath(path.n(), parent, name, false);
            cacheFileSystem.CreateFolder(parent.n(), name.n());
          }

          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpr.SetStartByte(0);
          rpr.SetBucket(bucket.n());

          if (!(overwrite)) {
            bool exists = false;
            try {
              rpr.GetObjectInfo(key.n());
              exists = true;
            }
            catch (MailProtocolException) {
            }

            if (exists) {
              throw new MailProtocolException(608, "Item with the same name already exists.");
            }
          }

          rpr.SetUploadStream2(uploadStream);
          rpr.CreateObject(key.n());
          break;
        }

        case 2:
        {
          // Existence is checked only when overwrite is off, and TryResolve is the test.
          if (!(overwrite) && forwardingFileSystem.TryResolve(path.n())) {
            throw new MailProtocolException(608, "Item with the same name already exists.");
          }

          forwardingFileSystem.SetUploadStream2(uploadStream);
          forwardingFileSystem.SetStartByte(0);
          forwardingFileSystem.DeleteEntry(path.n());
          break;
        }

        case 3: // GoogleDrive
        {
          TextBuffer parent = new TextBuffer();
          TextBuffer name = new TextBuffer();
          // With overwrite on, an existing item is deleted before the upload. Without it, 608 is
          // thrown.
          if (googleDrive.Exists(path.n())) {
            if (overwrite) {
              googleDrive.DeleteFile(path.n());
            }
            else {
              throw new MailProtocolException(608, "Item with the same name already exists.");
            }
          }

          googleDrive.SetUploadStream2(uploadStream);
          googleDrive.SetStartByte(0);
          TransferEngine2.SplitPath(path.n(), parent, name, false);
          googleDrive.AddFile(parent.n(), name.n());
          break;
        }

        case 9:
        {
          rpu.SetUploadStream2(uploadStream);
          rpu.SetStartByte(0);
          // Providers 12, 9, 13 and 14 receive overwrite as an argument and do no probe here.
          rpu.CreateFile(path.n(), overwrite);
          break;
        }

        case 10:
        {
          if (!(overwrite) && hadoopFileSystem.Get(path.n())) {
            throw new MailProtocolException(608, "Item with the same name already exists.");
          }

          hadoopFileSystem.SetUploadStream2(uploadStream);
          hadoopFileSystem.SetStartByte(0);
          hadoopFileSystem.GetContentSummary(path.n());
          break;
        }

        case 13:
        {
          rpw.SetUploadStream2(uploadStream);
          rpw.SetStartByte(0);
          rpw.CreateFile(path.n(), overwrite);
          break;
        }

        case 14:
        {
          rpx.SetUploadStream2(uploadStream);
          rpx.SetStartByte(0);
          rpx.CreateFile(path.n(), overwrite);
          break;
        }

        case 4:
        {
          TextBuffer parent = new TextBuffer();
          TextBuffer name = new TextBuffer();
          if (!(overwrite) && remoteFileSystem.PathExists(path.n())) {
            throw new MailProtocolException(608, "Item with the same name already exists.");
          }

          remoteFileSystem.SetUploadStream2(uploadStream);
          remoteFileSystem.SetStartByte(0);
          TransferEngine2.SplitPath(path.n(), parent, name, false);
          remoteFileSystem.AppendPath(parent.n(), name.n());
          break;
        }

        case 7:
        {
          TextBuffer bucket = new TextBuffer();
          TextBuffer key = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), bucket, key, true);
          this.RequireBucket(bucket);
          rpz.SetStartByte(0);
          rpz.SetBucket(bucket.n());

          if (!(overwrite)) {
            bool exists = false;
            try {
              rpz.GetObjectInfo(key.n());
              exists = true;
            }
            catch (MailProtocolException) {
            }

            if (exists) {
              throw new MailProtocolException(608, "Item with the same name already exists.");
            }
          }

          rpz.SetUploadStream2(uploadStream);
          rpz.CreateObject(key.n());
          break;
        }}

      return;
    }

    /// <summary>
    /// Reached through action 8 or the CopyFile config entry. The source is remoteFile resolved
    /// against remoteDirectory. The destination argument is passed on without being resolved.
    /// </summary>
    private void DoCopyFile(string destination) {
      TextBuffer path = new TextBuffer();
      path.k(destination);

      if (remoteFile.e() == 0) {
        throw new MailProtocolException(604, "Please specify a remote file for rename.");
      }

      path.o();
      ResolvePath(remoteFile.n(), remoteDirectory.n(), path);

      switch (serviceProvider) {
        case 0:  // AmazonS3
        {
          TextBuffer sourceBucket = new TextBuffer();
          TextBuffer sourceKey = new TextBuffer();
          TextBuffer targetBucket = new TextBuffer();
          TextBuffer targetKey = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), sourceBucket, sourceKey, true);
          // The destination is split as given. A relative destination is not joined to
          // remoteDirectory, and both bucket parts must be present.
          TransferEngine2.SplitPath(destination, targetBucket, targetKey, true);
          this.RequireBucket(targetBucket);
          this.RequireBucket(sourceBucket);
          rpn.SetBucket(sourceBucket.n());
          rpn.CopyObject(sourceKey.n(), targetBucket.n(), targetKey.n());
          break;
        }

        case 6: // AzureBlob
        {
          azureBlob.AddQueryParameter(path.n(), destination);
          break;
        }

        case 11: // AzureFile
        {
          azureFile.CopyItem(path.n(), destination);
          break;
        }

        case 12: // BackblazeB2
        {
          backblaze.CopyItem(path.n(), destination);
          break;
        }

        case 1:
        {
          cacheFileSystem.GetLocalFileObject().Clear();
          cacheFileSystem.CopyFile(path.n(), destination);
          break;
        }

        case 8: // DigitalOceanSpaces
        {
          TextBuffer sourceBucket = new TextBuffer();
          TextBuffer sourceKey = new TextBuffer();
          TextBuffer targetBucket = new TextBuffer();
          TextBuffer targetKey = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), sourceBucket, sourceKey, true);
          TransferEngine2.SplitPath(destination, targetBucket, targetKey, true);
          this.RequireBucket(targetBucket);
          this.RequireBucket(sourceBucket);
          rpr.SetBucket(sourceBucket.n());
          rpr.CopyObject(sourceKey.n(), targetBucket.n(), targetKey.n());
          break;
        }

        case 2:
        {
          forwardingFileSystem.GetLocalFileObject().Clear();
          forwardingFileSystem.SetCookie(path.n(), destination);
          break;
        }

        case 3: // GoogleDrive
        {
          googleDrive.GetLocalFileObject().Clear();
          googleDrive.MoveFile(path.n(), destination);
          break;
        }

        case 9:
        {
          rpu.MoveFile(path.n(), destination);
          break;
        }

        case 10:
        {
          hadoopFileSystem.GetLocalFileObject().Clear();
          hadoopFileSystem.ConcatFiles(path.n(), destination);
          break;
        }

        case 13:
        {
          rpw.MoveFile(path.n(), destination);
          break;
        }

        case 14:
        {
          rpx.MoveFile(path.n(), destination);
          break;
        }

        case 4:
        {
          remoteFileSystem.GetLocalFileObject().Clear();
          remoteFileSystem.AddCustomHeader(path.n(), destination);
          break;
        }

        case 7:
        {
          TextBuffer sourceBucket = new TextBuffer();
          TextBuffer sourceKey = new TextBuffer();
          TextBuffer targetBucket = new TextBuffer();
          TextBuffer targetKey = new TextBuffer();
          TransferEngine2.SplitPath(path.n(), sourceBucket, sourceKey, true);
          TransferEngine2.SplitPath(destination, targetBucket, targetKey, true);
          this.RequireBucket(sourceBucket);
          this.RequireBucket(targetBucket);
          rpz.SetBucket(sourceBucket.n());
          rpz.CopyObject(sourceKey.n(), targetBucket.n(), targetKey.n());
          break;
        }}

      return;
    }

    /// <summary>
    /// Throws 143 whenever currentAction is non-zero. RunAction and SetRemoteDirectory call it
    /// before doing anything else.
    /// </summary>
    private void EnsureIdle() {
      if (currentAction != 0) {
        throw new MailProtocolException(143, "Busy performing current action");
      }

      return;
    }

    /// <summary>
    /// Throws 604 when bucket.e() is 0, before any backend request is made.
    /// </summary>
    private void RequireBucket(TextBuffer bucket) {
      if (bucket.e() == 0) {
        throw new MailProtocolException(604, "RemotePath must be specified.");
      }

      return;
    }

    /// <summary>
    /// Combines name with directory into result. A name starting with "/" returns at the StartsWith
    /// check, so the directory is ignored. Otherwise result receives directory, preceded by "/"
    /// when directory lacks one, followed by "/" and name. The outer check skips all of this when
    /// result.e() is 0 after name is loaded.
    /// </summary>
    private void ResolvePath(string name, string directory, TextBuffer result) {
      result.k(name);
      if (result.e() > 0) {
        if (result.StartsWith("/")) {
          return;
        }

        result.k(directory);
        if (result.e() > 0 && !(result.StartsWith("/"))) {
          result.k("/");
          result.x(directory);
        }

        result.x("/");
        result.x(name);
      }

      return;
    }

    /// <summary>
    /// Builds a FileFormatDetector from the file's text and returns its a() result unchanged.
    /// </summary>
    private bool LocalFileExists(TextBuffer2 file) {
      bool exists = false;

      if (new FileFormatDetector(file.GetText()).a()) {
        exists = true;
      }


      return exists;
    }

    /// <summary>
    /// Rewrites a listing date using dateFormat. The date is parsed against the dateFormats
    /// candidates. For providers other than 1, a date ending in "Z" is adjusted by the offset H
    /// returns before it is rewritten. Nothing happens when e() of the date or of the format is 0.
    /// </summary>
    private void FormatDate(TextBuffer date) {
      TextBuffer format = new TextBuffer();
      format.k(dateFormat.n());
      if ((date.e() > 0) && (format.e() > 0)) {
        Clock2 clock = new Clock2(Clock2.J(date.n(), dateFormats, true));
        if (!(serviceProvider == 1)) {
          if (date.EndsWith("Z")) {
            int offset = clock.H();
            clock.o(offset);
          }
        }

        date.k(clock.r(dateFormat.n()));
      }


      return;
        }

    /// <summary>
    /// Matches a name against a file mask through FileMaskMatcher. During listings, remoteFile is
    /// the mask.
    /// </summary>
    private bool MatchesMask(TextBuffer name, TextBuffer mask, bool ignoreCase) {
      return FileMaskMatcher.Matches(name.n(), mask.n(), ignoreCase);

    }

    private void SplitSegments(string text, string separator, StringList2 result) {
      // result is cleared first, so earlier contents never mix in.
      result.Clear();

      string[] parts = ByteSlicer.SplitOn(text, separator);
      for (int i = 0; i <= parts.Length - 1; i++) {
        // Zero-length parts from SplitOn are skipped, so leading, trailing or doubled separators
        // add no empty segment.
        if (parts[i].Length > 0)
        {
          result.Add(parts[i]);
        }
      }

      return;
        }

    /// <summary>
    /// Backends call this once for each directory entry. Entries arriving outside a listing action
    /// are ignored. During a listing, an entry is kept when remoteFile is empty or the name matches
    /// it as a mask; its date is then reformatted and it is added to listing before DirList fires.
    /// </summary>
    public void OnDirListItem(string name, bool isDir, long size, string modified, string id) {
      TextBuffer nameBuffer = new TextBuffer();

      // A null name leaves nameBuffer untouched. The raw name, null or not, still goes into the
      // ListItem and the event.
      if (name != null) {
        nameBuffer.k(name);
      }

      if (currentAction == 7) {          
        if ((remoteFile.e() == 0) || MatchesMask(nameBuffer, remoteFile, ignoreFileMaskCasing)) {
          TextBuffer date = new TextBuffer();
          date.k(modified);
          // The formatted date replaces modified, so listing and the DirList event carry the same
          // text.
          FormatDate(date);
          modified = date.n();

          ListItem item = new ListItem(name, modified, isDir, size, id);
          listing.Add(item);
          FireDirList(name, isDir, size, modified);
        }
      }

      return;
    }

    /// <summary>
    /// This and the following forwarders pass backend callbacks unchanged to the matching Fire
    /// method.
    /// </summary>
    public void OnEndTransfer(int direction) {
      FireEndTransfer(direction);
    }

    public void OnError(int code, string description) {
      FireError(code, description);
    }

    public void OnLog(int level, string message, string logType) {
      FireLog(level, message, logType);
    }

    public void OnProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      FireProgress(direction, bytesTransferred, totalBytes, percentDone);
    }

    public void OnSslServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    public void OnSslStatus(string message) {
      FireSSLStatus(message);
    }

    public void OnStartTransfer(int direction) {
      FireStartTransfer(direction);
    }

    public void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      // With transferEventOnly on, ResetTransferLog is called on the current provider's backend
      // first. The transfer event fires in both cases.
      if (transferEventOnly) {
        switch (serviceProvider) {
          case 0:  // AmazonS3
          {
            rpn.ResetTransferLog();
            break;
          }

          case 6: // AzureBlob
          {
            azureBlob.ResetTransferLog();
            break;
          }

          case 11: // AzureFile
          {
            azureFile.ResetTransferLog();
            break;
          }

          case 12: // BackblazeB2
          {
            backblaze.ResetTransferLog();
            break;
          }

          case 1:
          {
            cacheFileSystem.ResetTransferLog();
            break;
          }

          case 8: // DigitalOceanSpaces
          {
            rpr.ResetTransferLog();
            break;
          }

          case 2:
          {
            forwardingFileSystem.ResetTransferLog();
            break;
          }

          case 3: // GoogleDrive
          {
            googleDrive.ResetTransferLog();
            break;
          }

          case 9:
          {
            rpu.ResetTransferLog();
            break;
          }

          case 10:
          {
            hadoopFileSystem.ResetTransferLog();
            break;
          }

          case 13:
          {
            rpw.ResetTransferLog();
            break;
          }

          case 14:
          {
            rpx.ResetTransferLog();
            break;
          }

          case 4:
          {
            remoteFileSystem.ResetTransferLog();
            break;
          }

          case 7:
          {
            rpz.ResetTransferLog();
            break;
          }
        }
      }

      FireTransfer(direction, bytesTransferred, percentDone, text);
    }

    /// <summary>
    /// Each Fire method forwards to eventSink and does nothing when no sink was given at
    /// construction.
    /// </summary>
    public void FireDirList(string name, bool isDir, long size, string modified) {
      if (eventSink != null) {
        eventSink.FireDirList(name, isDir, size, modified);
      }

      return;
    }

    public void FireEndTransfer(int direction) {
      if (eventSink != null) {
        eventSink.FireEndTransfer(direction);
      }

      return;
    }

    /// <summary>
    /// Overrides the base FireError with the same eventSink forwarding.
    /// </summary>
    public override void FireError(int code, string description) {
      if (eventSink != null) {
        eventSink.FireError(code, description);
      }

      return;
    }

    public void FireLog(int level, string message, string logType) {
      if (eventSink != null) {
        eventSink.FireLog(level, message, logType);
      }

      return;
    }

    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (eventSink != null) {
        eventSink.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
      }

      return;
    }

    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (eventSink != null) {
        eventSink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
      }

      return;
    }

    public void FireSSLStatus(string message) {
      if (eventSink != null) {
        eventSink.FireSSLStatus(message);
      }

      return;
    }

    public void FireStartTransfer(int direction) {
      if (eventSink != null) {
        eventSink.FireStartTransfer(direction);
      }

      return;
    }

    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (eventSink != null) {
        eventSink.FireTransfer(direction, bytesTransferred, percentDone, text);
      }

      return;
    }

    /// <summary>
    /// Input patterns that FormatDate passes, together with the date, to Clock2.J. Being public and
    /// static, the array is shared by all instances.
    /// </summary>
    public static string[] dateFormats = {
      "yyyy-MM-dd'T'HH:mm:ss.SSS'Z'",
      "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
      "yyyy-MM-dd'T'HH:mm:ss.SS'Z'",
      "yyyy-MM-dd'T'HH:mm:ss.ff'Z'",
      "yyyy-MM-dd'T'HH:mm:ss.S'Z'",
      "yyyy-MM-dd'T'HH:mm:ss.f'Z'",
      "yyyy-MM-dd'T'HH:mm:ss'Z'",
      "yyyy-MM-dd'T'HH:mm:sszzzz",
      "yyyy-MM-dd HH:mm:ss",
      "yyyyMMdd HH:mm:ss",
      "E, dd MMM yyyy HH:mm:ss z",
      "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'"};
  }
}
