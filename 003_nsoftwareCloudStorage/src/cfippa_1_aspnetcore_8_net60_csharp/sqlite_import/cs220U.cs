/*
 * Runs remote file operations (list, upload, download, delete, rename, make and remove directory)
 * against one of fourteen provider clients, chosen by a provider number, and keeps one shared set
 * of settings that it pushes into whichever client is current. Each public operation method passes
 * an operation code to DoInvokeMethod. DoInvokeMethod marks the instance busy, creates or
 * configures the client in PrepareProvider, and calls a Do* method that resolves the target path
 * against the current remote directory and switches on the provider again. Clients call back into
 * the public callback methods, which either collect listing entries into _dirList or forward
 * events to the listener given at construction. Settings this class does not handle itself go to
 * the current client through Xd. Only one operation runs at a time, and _operation returns to idle
 * in a finally block.
 */
using System;
namespace cs220U
{
    internal sealed partial class akR : GFz, api, GRq {

        /// <summary>
        /// When true, DoDownloadFile skips its 611 check, so a download may run with neither a
        /// local file nor a stream. Each Transfer callback also calls JP() on the current client
        /// before firing. It is read and written only through the AllowTransferEventOnly setting in
        /// Xd.
        /// </summary>
        private bool _allowTransferEventOnly;
        private int _encryptionAlgorithm;
        private bool _ignoreFileMaskCasing;
        private bool _newVersionOnOverwrite;
        private bool _overwrite;
        /// <summary>
        /// Recursive-listing flag, read and written through the RecursiveDirList setting.
        /// DoListDirectory passes it to providers 6, 9, 12, 13 and 14. For providers 0, 7 and 8 it
        /// decides whether t("/") is set before listing.
        /// </summary>
        protected internal bool qxa;
        /// <summary>
        /// Selects the client in every provider switch in this class. S() accepts only 0 through 14
        /// except 5, and each of those fourteen values has its own case in PrepareProvider.
        /// </summary>
        private int _serviceProvider;
        /// <summary>
        /// Offset handed to the client in PrepareProvider. DoUploadFile overrides it on the client
        /// with 0, so a non-zero value only changes download behaviour: it bypasses the
        /// existing-file check and, without encryption values, requires the local file to exist.
        /// </summary>
        private long _startByte;
        private akk _azureBlob;
        private akN _azureFile;
        private akp _backblazeB2;
        private ake _box;
        private akB _dropbox;
        private akj _googleDrive;
        private aki _linode;
        private aku _localStorage;
        /// <summary>
        /// Zero when idle, otherwise the running operation's code: 1 make directory, 2 remove
        /// directory, 3 upload, 4 download, 5 rename, 6 delete, 7 list. CheckValidMethod rejects
        /// new calls while it is non-zero. The listing callback M(...) records entries only while
        /// it is 7.
        /// </summary>
        private int _operation;
        private GCG _firewall;
        private GCR _proxy;
        private Gud _sslAcceptServerCert;
        private Gud _sslCert;
        /// <summary>
        /// Never set by a caller. PrepareProvider assigns it from the current client's eT() before
        /// each operation, and sL() returns it.
        /// </summary>
        private Gud _sslServerCert;
        private int _sslProvider;
        /// <summary>
        /// Receives every forwarded event. It stays null when the constructor's caller is not an
        /// api, and then every Fire* method does nothing.
        /// </summary>
        private api _listener;
        /// <summary>
        /// Holds the credential values. PrepareProvider reads different getters from it for
        /// different providers; for example, provider 12 uses Q() and b() while providers 0 and 8
        /// use t() and K().
        /// </summary>
        private akd _account = new akd();
        /// <summary>
        /// Filled only during a listing through the M(...) callback and cleared at the start of
        /// each listing. Xd reads it for NormalizedFileName by index.
        /// </summary>
        private aet _dirList = new aet();
        private GFk _authorization = new GFk();
        /// <summary>
        /// Output pattern for listing dates. If it is set to an empty value, convertDate leaves
        /// dates untouched.
        /// </summary>
        private GFk _dateFormat = new GFk();
        private GFk _encryptionPassword = new GFk();
        private GFk _encryptionIV = new GFk();
        private GFk _encryptionKey = new GFk();
        private GFp _localFile = new GFp();
        private GFk _localHost = new GFk();
        /// <summary>
        /// The download, upload and rename target and, during a listing, the name filter.
        /// DoMakeDirectory overwrites it with the resolved directory path.
        /// </summary>
        private GFk _remoteFile = new GFk();
        /// <summary>
        /// Always rebuilt by N(string) from _remotePathParts, so the two stay in step. It is empty
        /// for the root and otherwise has a '/' before each part; for example, parts a and b give
        /// "/a/b".
        /// </summary>
        private GFk _remotePath = new GFk();
        private GFN _remotePathParts = new GFN();
        /// <summary>
        /// Optional stream targets for download and upload. Setting a non-null one through wp or wN
        /// clears _localFile, and either stream satisfies the local-target checks in DoDownloadFile
        /// and DoUploadFile.
        /// </summary>
        private aed _downloadStream = null;
        private aed _uploadStream = null;

        /// <summary>
        /// Only a caller that is an api becomes the listener. Firewall and proxy objects are
        /// created here and not in Initialize, so a reset through sd() keeps them.
        /// </summary>
        public akR(object p_caller, object poParam) : base(poParam) {
            if (p_caller is api) _listener = (api)p_caller;
            _firewall = new GCG();
            _proxy = new GCR();
            Initialize();
        }

        /// <summary>
        /// Restores defaults and drops every provider client, so the next operation or forwarded
        /// setting builds a fresh client. It leaves _firewall, _proxy, _listener, _sslCert,
        /// _sslAcceptServerCert and _sslServerCert as they are. File-name matching in listings
        /// defaults to ignoring case.
        /// </summary>
        private void Initialize() {
            _allowTransferEventOnly = false;
            _operation = 0;
            _downloadStream = null;
            _encryptionAlgorithm = 0;
            _ignoreFileMaskCasing = true;
            _newVersionOnOverwrite = false;
            _overwrite = false;
            qxa = false;
            // Clearing the parts together with _remotePath keeps the current directory at the
            // root.
            _remotePathParts.K();
            _serviceProvider = 0;
            _startByte = 0L;
            _uploadStream = null;
            _sslProvider = 0;
            qxe = null;
            _azureBlob = null;
            _azureFile = null;
            _box = null;
            _backblazeB2 = null;
            qxj = null;
            _dropbox = null;
            _googleDrive = null;
            qxm = null;
            _linode = null;
            qxo = null;
            qxp = null;
            _localStorage = null;
            qxr = null;
            _account.E();
            _authorization.E();
            // Default output pattern; convertDate formats every parsed listing date with it.
            _dateFormat.f("yyyy-MM-dd'T'HH:mm:ss");
            _dirList.Clear();
            _encryptionPassword.E();
            _encryptionIV.E();
            _encryptionKey.E();
            _localFile.p();
            _localHost.E();
            _remoteFile.E();
            _remotePath.E();
        }

        /// <summary>
        /// The authorization value reaches only providers 1, 2, 3, 4, 9 and 10, through wq or M in
        /// PrepareProvider.
        /// </summary>
        public string Az() {
            return _authorization.M();
        }

        public void M(string value) {
            _authorization.f(value);
        }

        /// <summary>
        /// The encryption algorithm, IV, key and password are stored here and copied into the
        /// client by PrepareProvider before every operation. A non-empty password, key or IV also
        /// lifts the local-file requirement for resumed downloads.
        /// </summary>
        public int sT() {
            return _encryptionAlgorithm;
        }

        public void K(int value) {
            _encryptionAlgorithm = value;
        }

        public string sc() {
            return _encryptionIV.M();
        }

        public void Y(string value) {
            _encryptionIV.f(value);
        }

        public string sO() {
            return _encryptionKey.M();
        }

        public void b(string value) {
            _encryptionKey.f(value);
        }

        public string sB() {
            return _encryptionPassword.M();
        }

        public void D(string value) {
            _encryptionPassword.f(value);
        }

        /// <summary>
        /// True while no operation is running. DoInvokeMethod holds a non-zero _operation for the
        /// whole call, including event callbacks raised during it.
        /// </summary>
        public bool sV() {
            return _operation == 0;
        }

        /// <summary>
        /// Returns the same value as sX().
        /// </summary>
        public string sg() {
            return sX();
        }

        /// <summary>
        /// wp and wN call this with "" to clear the local file when a stream is supplied.
        /// </summary>
        public void I(string value) {
            _localFile.r(value);
        }

        public string sX() {
            return _localFile.S();
        }

        /// <summary>
        /// Replaces the local-file holder's content from another GFp instead of a plain string.
        /// </summary>
        public void t(GFp value) {
            _localFile.Q(value);
        }

        /// <summary>
        /// Applied by copyLocalHost, which leaves a client alone when its value already matches.
        /// </summary>
        public string si() {
            return _localHost.M();
        }

        public void f(string value) {
            _localHost.f(value);
        }

        /// <summary>
        /// Read by PrepareProvider for every client, and by DoDownloadFile and DoUploadFile for
        /// their own existence checks.
        /// </summary>
        public bool sP() {
            return _overwrite;
        }

        public void E(bool value) {
            _overwrite = value;
        }

        public string se() {
            return _remoteFile.M();
        }

        /// <summary>
        /// Backslashes become forward slashes, so remoteFileCr sees the separator it checks for.
        /// For example, a\b.txt is stored as a/b.txt.
        /// </summary>
        public void p(string value) {
            _remoteFile.f(value);
            _remoteFile.N("\\", "/");
        }

        public string sw() {
            return _remotePath.M();
        }

        /// <summary>
        /// Changes the current remote directory. A value starting with '/' replaces the stored
        /// parts, and a relative value is applied part by part to the current ones. For example,
        /// from "/a/b" the value "../c" removes b, appends c and leaves "/a/c". An empty value or a
        /// lone '/' resets to the root, stored as an empty string. It throws 143 while an operation
        /// runs.
        /// </summary>
        public void N(string value) {
            GFk path = new GFk();
            // Checked first, so the directory cannot change under a running operation that
            // resolves paths from _remotePath.
            CheckValidMethod();
            path.f(value);
            // Normalizing before the split lets callers use either separator.
            path.N("\\", "/");
            if (path.I() > 0 && !path.Z("/")) {
                GFN parts = new GFN();
                bool isAbsolute = path.wL("/");
                // SplitPath drops empty segments, so doubled or trailing slashes add no parts.
                SplitPath(path.M(), "/", parts);
                if (isAbsolute) {
                    _remotePathParts.K();
                    for (int i = 0; i < parts.M(); i++) {
                        _remotePathParts.t(parts.E(i));
                    }
                } else {
                    int i = 0;
                    while (i < parts.M()) {
                        // A "." part changes nothing, and ".." removes the last stored part.
                        if (W(".", parts.E(i)) == 0) {
                        } else if (W("..", parts.E(i)) == 0) {
                            if (_remotePathParts.M() > 0) {
                                _remotePathParts.u(_remotePathParts.M() - 1);
                            } else {
                                // Going above the root throws 604; for example, ".." while already
                                // at the root.
                                throw new GFF(604, "Cannot change to parent directory. The current directory is the root.");
                            }
                        } else {
                            _remotePathParts.t(parts.E(i));
                        }
                        i++;
                    }
                }
                // Rebuilds the path with a '/' before every part and no trailing slash, so parts a
                // and c give "/a/c".
                _remotePath.E();
                for (int j = 0; j < _remotePathParts.M(); j++) {
                    _remotePath.M("/");
                    _remotePath.M(_remotePathParts.E(j));
                }
            } else {
                _remotePath.f("");
                _remotePathParts.K();
            }
        }

        public int sA() {
            return _serviceProvider;
        }

        public void S(int value) {
            // Accepts 0 through 14 except 5; for example, 5, 15 and -1 each throw 202. It does not
            // check for a running operation, and clients already built for other providers are
            // kept for a later switch back.
            if (!(value >= 0 && value != 5) || !(value < 15)) throw new GFF(202, "Invalid service provider.");
            _serviceProvider = value;
        }

        public long ss() {
            return _startByte;
        }

        public void o(long value) {
            _startByte = value;
        }

        /// <summary>
        /// Returns the account holder itself, so values set on the returned object are what
        /// PrepareProvider reads next.
        /// </summary>
        public akd sJ() {
            return _account;
        }

        public void Z(akd value) {
            _account = value;
        }

        /// <summary>
        /// Returns the list filled by the most recent listing. The next listing clears it.
        /// </summary>
        public aet sq() {
            return _dirList;
        }

        /// <summary>
        /// The firewall and proxy are pushed into the client by PrepareProvider on every operation;
        /// copyFirewall only reassigns when they differ.
        /// </summary>
        public GCG sm() {
            return _firewall;
        }

        public void wM(GCG value) {
            _firewall = value;
        }

        public GCR sn() {
            return _proxy;
        }

        public void wK(GCR value) {
            _proxy = value;
        }

        /// <summary>
        /// The accepted server certificate and the client certificate are passed through TD and Tg
        /// on every operation, for every provider.
        /// </summary>
        public Gud sk() {
            return _sslAcceptServerCert;
        }

        public void wY(Gud value) {
            _sslAcceptServerCert = value;
        }

        public Gud sy() {
            return _sslCert;
        }

        public void wb(Gud value) {
            _sslCert = value;
        }

        /// <summary>
        /// Returns the value PrepareProvider copied from the client before the last operation; it
        /// is null until then.
        /// </summary>
        public Gud sL() {
            return _sslServerCert;
        }

        public int sR() {
            return _sslProvider;
        }

        /// <summary>
        /// Passed to each client through TK in PrepareProvider.
        /// </summary>
        public void wD(int value) {
            _sslProvider = value;
        }

        /// <summary>
        /// Public reset. It does not check for a running operation.
        /// </summary>
        public void sd() {
            Initialize();
        }

        /// <summary>
        /// Reads or applies one named setting. For each name handled here, one branch returns the
        /// current value as text and the other stores the supplied value and returns "". Other
        /// names go to the current provider's client, which is created here on demand in the same
        /// way as in PrepareProvider, so a setting applied before the first operation stays on the
        /// client that operation uses.
        /// </summary>
        protected internal override string Xd(GFB p_setting) {
            if (p_setting.E("AllowTransferEventOnly")) {
                if (p_setting.S()) return _allowTransferEventOnly.ToString(); else {
                    _allowTransferEventOnly = p_setting.b();
                    return "";
                }
            } else if (p_setting.E("DateFormat")) {
                if (p_setting.S()) return _dateFormat.M(); else {
                    _dateFormat.f(p_setting.N());
                    return "";
                }
            } else if (p_setting.E("EncryptionIV")) {
                if (p_setting.S()) return sc(); else {
                    Y(p_setting.N());
                    return "";
                }
            } else if (p_setting.E("EncryptionKey")) {
                if (p_setting.S()) return sO(); else {
                    b(p_setting.N());
                    return "";
                }
            } else if (p_setting.E("IgnoreFileMaskCasing")) {
                if (p_setting.S()) return _ignoreFileMaskCasing.ToString(); else {
                    _ignoreFileMaskCasing = p_setting.b();
                    return "";
                }
            } else if (p_setting.E("NewVersionOnOverwrite")) {
                // Returns the literal "True" or "False", the same text the other boolean settings
                // get from ToString.
                if (p_setting.S()) return _newVersionOnOverwrite ? "True" : "False"; else {
                    _newVersionOnOverwrite = p_setting.b();
                    return "";
                }
            } else if (p_setting.E("NormalizedFileName") && p_setting.S()) {
                if(!(_serviceProvider == 3)) throw new GFF(601, "NormalizedFileName can only be used with the GoogleDrive provider.");
                int index = p_setting.C();
                if(index >= 0 && index < _dirList.Count) {
                    return ((aah)_dirList[index]).M();
                } else return "";
            } else if (p_setting.E("RecursiveDirList")) {
                if (p_setting.S()) return qxa.ToString(); else {
                    qxa = p_setting.b();
                    return "";
                }
            } else {
                // Each case builds an events adapter with this instance, builds the client around
                // that adapter, then hands the client back to the adapter, so the two reference
                // each other. The client is then kept in its field for later calls.
                switch (_serviceProvider) {
                case 0:
                    if (qxe == null) {
                        aad events = new aad(this);
                        qxe = new aGC(events, pai);
                        events.b(qxe);
                    }
                    return qxe.Xd(p_setting);
                case 6:
                    if (_azureBlob == null) {
                        aaM events = new aaM(this);
                        _azureBlob = new akk(events, pai);
                        events.C(_azureBlob);
                    }
                    return _azureBlob.Xd(p_setting);
                case 11:
                    if (_azureFile == null) {
                        aaw events = new aaw(this);
                        _azureFile = new akN(events, pai);
                        events.Ai(_azureFile);
                    }
                    return _azureFile.Xd(p_setting);
                case 12:
                    if (_backblazeB2 == null) {
                        aax events = new aax(this);
                        _backblazeB2 = new akp(events, pai);
                        events.C(_backblazeB2);
                    }
                    return _backblazeB2.Xd(p_setting);
                case 1:
                    if (_box == null) {
                        aaq events = new aaq(this);
                        _box = new ake(events, pai);
                        events.j(_box);
                    }
                    return _box.Xd(p_setting);
                case 8:
                    if (qxj == null) {
                        aaV events = new aaV(this);
                        qxj = new akx(events, pai);
                        events.b(qxj);
                    }
                    return qxj.Xd(p_setting);
                case 2:
                    if (_dropbox == null) {
                        aay events = new aay(this);
                        _dropbox = new akB(events, pai, this);
                        events.M(_dropbox);
                    }
                    return _dropbox.Xd(p_setting);
                case 3:
                    if (_googleDrive == null) {
                        aas events = new aas(this);
                        _googleDrive = new akj(events, pai, this);
                        events.N(_googleDrive);
                    }
                    return _googleDrive.Xd(p_setting);
                case 9:
                    if (qxm == null) {
                        aao events = new aao(this);
                        qxm = new akh(events, pai, this);
                        events.b(qxm);
                    }
                    return qxm.Xd(p_setting);
                case 10:
                    if (_linode == null) {
                        aaL events = new aaL(this);
                        _linode = new aki(events, pai, this);
                        events.M(_linode);
                    }
                    return _linode.Xd(p_setting);
                case 13:
                    if (qxo == null) {
                        aaz events = new aaz(this);
                        qxo = new akF(events, pai, this);
                        events.b(qxo);
                    }
                    return qxo.Xd(p_setting);
                case 14:
                    if (qxp == null) {
                        akt events = new akt(this);
                        qxp = new akC(events, pai, this);
                        events.b(qxp);
                    }
                    return qxp.Xd(p_setting);
                case 4:
                    if (_localStorage == null) {
                        akG events = new akG(this);
                        _localStorage = new aku(events, pai, this);
                        events.C(_localStorage);
                    }
                    return _localStorage.Xd(p_setting);
                case 7:
                    if (qxr == null) {
                        aka events = new aka(this);
                        qxr = new apG(events, pai);
                        events.b(qxr);
                    }
                    return qxr.Xd(p_setting);
                }
                // Reached only when _serviceProvider has no case above.
                return base.Xd(p_setting);
            }
        }

        /// <summary>
        /// Deletes the named file. DoDeleteFile resolves a relative name against _remotePath.
        /// </summary>
        public void wI(string p_strRemoteFile) {
            DoInvokeMethod(6, p_strRemoteFile);
        }

        /// <summary>
        /// Downloads _remoteFile to the local file or the download stream.
        /// </summary>
        public void sU() {
            DoInvokeMethod(4, "");
        }

        /// <summary>
        /// Forwards Xz() only to the current provider's client, and only when that client already
        /// exists. It never creates one and does not touch clients kept for other providers.
        /// </summary>
        public override void Xz() {
            switch (_serviceProvider) {
                case 0:
                    if (qxe != null) qxe.Xz();
                    break;
                case 6:
                    if (_azureBlob != null) _azureBlob.Xz();
                    break;
                case 11:
                    if (_azureFile != null) _azureFile.Xz();
                    break;
                case 12:
                    if (_backblazeB2 != null) _backblazeB2.Xz();
                    break;
                case 1:
                    if (_box != null) _box.Xz();
                    break;
                case 8:
                    if (qxj != null) qxj.Xz();
                    break;
                case 2:
                    if (_dropbox != null) _dropbox.Xz();
                    break;
                case 3:
                    if (_googleDrive != null) _googleDrive.Xz();
                    break;
                case 9:
                    if (qxm != null) qxm.Xz();
                    break;
                case 10:
                    if (_linode != null) _linode.Xz();
                    break;
                case 13:
                    if (qxo != null) qxo.Xz();
                    break;
                case 14:
                    if (qxp != null) qxp.Xz();
                    break;
                case 4:
                    if (_localStorage != null) _localStorage.Xz();
                    break;
                case 7:
                    if (qxr != null) qxr.Xz();
                    break;
            }
        }

        /// <summary>
        /// Lists _remotePath. Matching entries go to _dirList and the DirList event.
        /// </summary>
        public void sh() {
            DoInvokeMethod(7, "");
        }

        /// <summary>
        /// Creates a directory; DoMakeDirectory then stores the resolved path in _remoteFile.
        /// </summary>
        public void wt(string p_strPath) {
            DoInvokeMethod(1, p_strPath);
        }

        public void wf(string p_strPath) {
            DoInvokeMethod(2, p_strPath);
        }

        /// <summary>
        /// Renames _remoteFile to a bare new name in the same directory.
        /// </summary>
        public void wE(string p_strNewName) {
            DoInvokeMethod(5, p_strNewName);
        }

        /// <summary>
        /// A non-null stream clears _localFile, so the download goes to the stream and
        /// DoDownloadFile's existing-file check, which needs a file name, is skipped. Passing null
        /// leaves _localFile unchanged.
        /// </summary>
        public void wp(aed p_stream) {
            _downloadStream = p_stream;
            if (p_stream != null) I("");
        }

        /// <summary>
        /// Same pairing for uploads: a non-null stream clears _localFile, and DoUploadFile hands
        /// the stream to the client.
        /// </summary>
        public void wN(aed p_stream) {
            _uploadStream = p_stream;
            if (p_stream != null) I("");
        }

        /// <summary>
        /// Uploads the local file or the upload stream to _remoteFile.
        /// </summary>
        public void sF() {
            DoInvokeMethod(3, "");
        }

        /// <summary>
        /// Single path for every operation. It throws 143 if one is already running, for example
        /// when an event handler starts another operation during a transfer. It then records the
        /// code, configures the client, dispatches, and always returns _operation to 0 in the
        /// finally block, even when validation or the provider throws.
        /// </summary>
        private void DoInvokeMethod(int p_intOperationType, string p_strAdditionalData) {
            CheckValidMethod();
            _operation = p_intOperationType;
            try {
                // Runs inside the try, so a failure while configuring the client also clears the
                // busy state.
                PrepareProvider();
                switch (_operation) {
                    case 6:
                        DoDeleteFile(p_strAdditionalData);
                        break;
                    case 4:
                        DoDownloadFile();
                        break;
                    case 7:
                        DoListDirectory();
                        break;
                    case 1:
                        DoMakeDirectory(p_strAdditionalData);
                        break;
                    case 2:
                        DoRemoveDirectory(p_strAdditionalData);
                        break;
                    case 5:
                        DoRenameFile(p_strAdditionalData);
                        break;
                    case 3:
                        DoUploadFile();
                        break;
                }
            } finally {
                _operation = 0;
            }
        }

        /// <summary>
        /// Creates the current provider's client if needed and pushes every shared setting into it
        /// on each call, so changes made between operations apply to the next one. Each case sets
        /// firewall, proxy and the SSL values first, reads the server certificate back, then sets
        /// credentials and encryption values, and finally overwrite, local host, local file and
        /// start byte in a provider-specific order.
        /// </summary>
        private void PrepareProvider() {
            switch (_serviceProvider) {
                case 0:
                    if (qxe == null) {
                        aad events = new aad(this);
                        qxe = new aGC(events, pai);
                        events.b(qxe);
                    }
                    copyFirewall(qxe);
                    qxe.Uy(_proxy);
                    qxe.Tg(_sslCert);
                    qxe.TD(_sslAcceptServerCert);
                    qxe.TK(_sslProvider);
                    // _sslServerCert is assigned only here, from the client's eT(), before the
                    // operation runs.
                    _sslServerCert = qxe.eT();
                    qxe.C(_account.t());
                    qxe.Cb(_account.K());
                    qxe.E(_encryptionAlgorithm);
                    ((Gzs)qxe).b(_encryptionPassword.M());
                    ((Gzs)qxe).t(_encryptionIV.M());
                    ((Gzs)qxe).W(_encryptionKey.M());
                    qxe.Y(_overwrite);
                    copyLocalHost(qxe);
                    qxe.u(_localFile);
                    qxe.K(_startByte);
                    // Every case ends with the same XF(l()) call after the other values are set.
                    qxe.XF(l());
                    break;
                case 6:
                    if (_azureBlob == null) {
                        aaM events = new aaM(this);
                        _azureBlob = new akk(events, pai);
                        events.C(_azureBlob);
                    }
                    copyFirewall(_azureBlob);
                    _azureBlob.Uy(_proxy);
                    _azureBlob.Tg(_sslCert);
                    _azureBlob.TD(_sslAcceptServerCert);
                    _azureBlob.TK(_sslProvider);
                    _sslServerCert = _azureBlob.eT();
                    _azureBlob.E(_account.t());
                    // Provider 6 takes its second credential from _account.W(), where providers 0
                    // and 8 use K().
                    _azureBlob.t(_account.W());
                    _azureBlob.E(_encryptionAlgorithm);
                    ((Gzs)_azureBlob).b(_encryptionPassword.M());
                    ((Gzs)_azureBlob).t(_encryptionIV.M());
                    ((Gzs)_azureBlob).W(_encryptionKey.M());
                    _azureBlob.Y(_overwrite);
                    copyLocalHost(_azureBlob);
                    _azureBlob.u(_localFile);
                    // Provider 6 is the only client given Z("") during preparation. DoUploadFile
                    // later calls Z with the upload stream before uploading.
                    _azureBlob.Z("");
                    _azureBlob.K(_startByte);
                    _azureBlob.XF(l());
                    break;
                case 11:
                    if (_azureFile == null) {
                        aaw events = new aaw(this);
                        _azureFile = new akN(events, pai);
                        events.Ai(_azureFile);
                    }
                    copyFirewall(_azureFile);
                    _azureFile.Uy(_proxy);
                    _azureFile.Tg(_sslCert);
                    _azureFile.TD(_sslAcceptServerCert);
                    _azureFile.TK(_sslProvider);
                    _sslServerCert = _azureFile.eT();
                    _azureFile.M(_account.t());
                    _azureFile.K(_account.W());
                    _azureFile.E(_encryptionAlgorithm);
                    _azureFile.b(_encryptionPassword.M());
                    _azureFile.t(_encryptionIV.M());
                    _azureFile.W(_encryptionKey.M());
                    _azureFile.Y(_overwrite);
                    copyLocalHost(_azureFile);
                    _azureFile.u(_localFile);
                    _azureFile.K(_startByte);
                    _azureFile.XF(l());
                    break;
                case 12:
                    if (_backblazeB2 == null) {
                        aax events = new aax(this);
                        _backblazeB2 = new akp(events, pai);
                        events.C(_backblazeB2);
                    }
                    copyFirewall(_backblazeB2);
                    _backblazeB2.Uy(_proxy);
                    _backblazeB2.Tg(_sslCert);
                    _backblazeB2.TD(_sslAcceptServerCert);
                    _backblazeB2.TK(_sslProvider);
                    _sslServerCert = _backblazeB2.eT();
                    // Provider 12 takes both credentials from different account getters, Q() and
                    // b(), than the other providers do.
                    _backblazeB2.S(_account.Q());
                    ((aaN)_backblazeB2).v(_account.b());
                    _backblazeB2.E(_encryptionAlgorithm);
                    ((Gzs)_backblazeB2).b(_encryptionPassword.M());
                    ((Gzs)_backblazeB2).t(_encryptionIV.M());
                    _backblazeB2.W(_encryptionKey.M());
                    _backblazeB2.Y(_overwrite);
                    _backblazeB2.u(_localFile);
                    copyLocalHost(_backblazeB2);
                    _backblazeB2.K(_startByte);
                    _backblazeB2.XF(l());
                    break;
                case 1:
                    if (_box == null) {
                        aaq events = new aaq(this);
                        _box = new ake(events, pai);
                        events.j(_box);
                    }
                    copyFirewall(_box);
                    _box.Uy(_proxy);
                    _box.Tg(_sslCert);
                    _box.TD(_sslAcceptServerCert);
                    _box.TK(_sslProvider);
                    _sslServerCert = _box.eT();
                    // Provider 1 gets only the authorization value, with no account credentials.
                    _box.wq(_authorization.M());
                    _box.E(_encryptionAlgorithm);
                    ((Gzs)_box).b(_encryptionPassword.M());
                    _box.t(_encryptionIV.M());
                    _box.W(_encryptionKey.M());
                    _box.Y(_overwrite);
                    _box.u(_localFile);
                    copyLocalHost(_box);
                    _box.K(_startByte);
                    _box.XF(l());
                    break;
                case 8:
                    if (qxj == null) {
                        aaV events = new aaV(this);
                        qxj = new akx(events, pai);
                        events.b(qxj);
                    }
                    copyFirewall(qxj);
                    qxj.Uy(_proxy);
                    qxj.Tg(_sslCert);
                    qxj.TD(_sslAcceptServerCert);
                    qxj.TK(_sslProvider);
                    _sslServerCert = qxj.eT();
                    qxj.C(_account.t());
                    qxj.Cb(_account.K());
                    qxj.E(_encryptionAlgorithm);
                    ((Gzs)qxj).b(_encryptionPassword.M());
                    ((Gzs)qxj).t(_encryptionIV.M());
                    ((Gzs)qxj).W(_encryptionKey.M());
                    qxj.Y(_overwrite);
                    copyLocalHost(qxj);
                    qxj.u(_localFile);
                    qxj.K(_startByte);
                    qxj.XF(l());
                    break;
                case 2:
                    if (_dropbox == null) {
                        aay events = new aay(this);
                        _dropbox = new akB(events, pai, this);
                        events.M(_dropbox);
                    }
                    copyFirewall(_dropbox);
                    _dropbox.Uy(_proxy);
                    _dropbox.Tg(_sslCert);
                    _dropbox.TD(_sslAcceptServerCert);
                    _dropbox.TK(_sslProvider);
                    _sslServerCert = _dropbox.eT();
                    _dropbox.wq(_authorization.M());
                    _dropbox.E(_encryptionAlgorithm);
                    ((Gzs)_dropbox).b(_encryptionPassword.M());
                    _dropbox.t(_encryptionIV.M());
                    _dropbox.W(_encryptionKey.M());
                    _dropbox.u(_localFile);
                    copyLocalHost(_dropbox);
                    ((Gzs)_dropbox).Y(_overwrite);
                    _dropbox.K(_startByte);
                    _dropbox.XF(l());
                    break;
                case 3:
                    if (_googleDrive == null) {
                        aas events = new aas(this);
                        _googleDrive = new akj(events, pai, this);
                        events.N(_googleDrive);
                    }
                    copyFirewall(_googleDrive);
                    _googleDrive.Uy(_proxy);
                    _googleDrive.Tg(_sslCert);
                    _googleDrive.TD(_sslAcceptServerCert);
                    _googleDrive.TK(_sslProvider);
                    _sslServerCert = _googleDrive.eT();
                    _googleDrive.wq(_authorization.M());
                    ((Gzs)_googleDrive).E(_encryptionAlgorithm);
                    ((Gzs)_googleDrive).b(_encryptionPassword.M());
                    ((Gzs)_googleDrive).t(_encryptionIV.M());
                    _googleDrive.W(_encryptionKey.M());
                    _googleDrive.u(_localFile);
                    copyLocalHost(_googleDrive);
                    _googleDrive.Y(_overwrite);
                    _googleDrive.K(_startByte);
                    _googleDrive.XF(l());
                    break;
                case 9:
                    if (qxm == null) {
                        aao events = new aao(this);
                        qxm = new akh(events, pai, this);
                        events.b(qxm);
                    }
                    copyFirewall(qxm);
                    qxm.Uy(_proxy);
                    qxm.Tg(_sslCert);
                    qxm.TD(_sslAcceptServerCert);
                    qxm.TK(_sslProvider);
                    _sslServerCert = qxm.eT();
                    ((atw<aty, atL, atz>)qxm).C(_account.t());
                    qxm.wq(_authorization.M());
                    qxm.Cb(_account.K());
                    qxm.E(_encryptionAlgorithm);
                    ((Gzs)qxm).b(_encryptionPassword.M());
                    ((Gzs)qxm).t(_encryptionIV.M());
                    ((Gzs)qxm).W(_encryptionKey.M());
                    qxm.Y(_overwrite);
                    copyLocalHost(qxm);
                    qxm.u(_localFile);
                    // Provider 9 gets an extra account value through Ce, besides the credentials
                    // and authorization set above.
                    qxm.Ce(_account.G());
                    qxm.K(_startByte);
                    qxm.XF(l());
                    break;
                case 10:
                    if (_linode == null) {
                        aaL events = new aaL(this);
                        _linode = new aki(events, pai, this);
                        events.M(_linode);
                    }
                    copyFirewall(_linode);
                    _linode.Uy(_proxy);
                    _linode.Tg(_sslCert);
                    _linode.TD(_sslAcceptServerCert);
                    _linode.TK(_sslProvider);
                    _sslServerCert = _linode.eT();
                    // Provider 10 takes values from five account getters (j, Y, u, N) and the
                    // authorization value, more than any other case.
                    _linode.K(_account.j());
                    _linode.M(_authorization.M());
                    _linode.E(_encryptionAlgorithm);
                    ((Gzs)_linode).b(_encryptionPassword.M());
                    _linode.t(_encryptionIV.M());
                    ((Gzs)_linode).W(_encryptionKey.M());
                    _linode.Y(_overwrite);
                    copyLocalHost(_linode);
                    ((Gzs)_linode).u(_localFile);
                    _linode.E(_account.Y());
                    ((Gzs)_linode).K(_startByte);
                    _linode.Q(_account.u());
                    _linode.v(_account.N());
                    _linode.XF(l());
                    break;
                case 13:
                    if (qxo == null) {
                        aaz events = new aaz(this);
                        qxo = new akF(events, pai, this);
                        events.b(qxo);
                    }
                    copyFirewall(qxo);
                    qxo.Uy(_proxy);
                    qxo.Tg(_sslCert);
                    qxo.TD(_sslAcceptServerCert);
                    qxo.TK(_sslProvider);
                    _sslServerCert = qxo.eT();
                    qxo.C(_account.t());
                    qxo.Cb(_account.K());
                    qxo.E(_encryptionAlgorithm);
                    ((Gzs)qxo).b(_encryptionPassword.M());
                    ((Gzs)qxo).t(_encryptionIV.M());
                    ((Gzs)qxo).W(_encryptionKey.M());
                    qxo.Y(_overwrite);
                    copyLocalHost(qxo);
                    qxo.u(_localFile);
                    qxo.K(_startByte);
                    qxo.XF(l());
                    break;
                case 14:
                    if (qxp == null) {
                        akt events = new akt(this);
                        qxp = new akC(events, pai, this);
                        events.b(qxp);
                    }
                    copyFirewall(qxp);
                    qxp.Uy(_proxy);
                    qxp.Tg(_sslCert);
                    qxp.TD(_sslAcceptServerCert);
                    qxp.TK(_sslProvider);
                    _sslServerCert = qxp.eT();
                    ((atw<aty, atL, atz>)qxp).C(_account.t());
                    qxp.Cb(_account.K());
                    qxp.E(_encryptionAlgorithm);
                    ((Gzs)qxp).b(_encryptionPassword.M());
                    ((Gzs)qxp).t(_encryptionIV.M());
                    ((Gzs)qxp).W(_encryptionKey.M());
                    qxp.Y(_overwrite);
                    copyLocalHost(qxp);
                    qxp.u(_localFile);
                    qxp.K(_startByte);
                    qxp.XF(l());
                    break;
                case 4:
                    if (_localStorage == null) {
                        akG events = new akG(this);
                        _localStorage = new aku(events, pai, this);
                        events.C(_localStorage);
                    }
                    copyFirewall(_localStorage);
                    _localStorage.Uy(_proxy);
                    _localStorage.Tg(_sslCert);
                    _localStorage.TD(_sslAcceptServerCert);
                    _localStorage.TK(_sslProvider);
                    _sslServerCert = _localStorage.eT();
                    _localStorage.wq(_authorization.M());
                    _localStorage.E(_encryptionAlgorithm);
                    ((Gzs)_localStorage).b(_encryptionPassword.M());
                    _localStorage.t(_encryptionIV.M());
                    _localStorage.W(_encryptionKey.M());
                    _localStorage.u(_localFile);
                    copyLocalHost(_localStorage);
                    _localStorage.Y(_overwrite);
                    _localStorage.K(_startByte);
                    _localStorage.XF(l());
                    break;
                case 7:
                    if (qxr == null) {
                        aka events = new aka(this);
                        qxr = new apG(events, pai);
                        events.b(qxr);
                    }
                    copyFirewall(qxr);
                    qxr.Uy(_proxy);
                    qxr.Tg(_sslCert);
                    qxr.TD(_sslAcceptServerCert);
                    qxr.TK(_sslProvider);
                    _sslServerCert = qxr.eT();
                    qxr.C(_account.t());
                    qxr.Cb(_account.K());
                    qxr.E(_encryptionAlgorithm);
                    ((Gzs)qxr).b(_encryptionPassword.M());
                    ((Gzs)qxr).t(_encryptionIV.M());
                    ((Gzs)qxr).W(_encryptionKey.M());
                    qxr.Y(_overwrite);
                    copyLocalHost(qxr);
                    qxr.u(_localFile);
                    qxr.K(_startByte);
                    qxr.XF(l());
                    break;
                // Any provider number without a case above throws 601 before an operation is
                // dispatched.
                default:
                    throw new GFF(601, "The specified ServiceProvider is not supported.");
            }
        }

        /// <summary>
        /// Copies the firewall into the client only when the client's firewall differs. The
        /// client's firewall first receives _firewall.Z() through p(...), then the equality check
        /// decides whether Jo is called. When Jo fails with error 211, the change is logged, ei()
        /// is called as the log text describes, and Jo is retried once.
        /// </summary>
        private void copyFirewall(Gya p_client) {
            p_client.eP().p(_firewall.Z());
            if (p_client.eP().Equals((object)_firewall)) return;
            try {
                p_client.Jo(_firewall);
            } catch (GFF ex) {
                if (ex.C() == 211) {
                    FireLog(1, "Firewall changed, disconnect the current connection", "Info");
                    p_client.ei();
                    p_client.Jo(_firewall);
                }
            }
        }

        /// <summary>
        /// Same pattern for the local host. The client is skipped when its pbx already equals
        /// _localHost; otherwise ic is called, with one retry after ei() on error 211.
        /// </summary>
        private void copyLocalHost(Gya p_client) {
            if (p_client.pbx.Equals(_localHost.M())) return;
            try {
                p_client.ic(_localHost.M());
            } catch (GFF ex) {
                if (ex.C() == 211) {
                    FireLog(1, "LocalHost changed, disconnect the current connection", "Info");
                    p_client.ei();
                    p_client.ic(_localHost.M());
                }
            }
        }

        /// <summary>
        /// Resolves the name against _remotePath, then deletes. Providers 0, 7 and 8 split the
        /// resolved path with Gzs.v(..., true) into the strBucket and splitKey values, set the
        /// bucket on the client, then pass the key to CX. The other providers receive the full
        /// resolved path.
        /// </summary>
        private void DoDeleteFile(string p_strFile) {
            GFk strPath = new GFk();
            remoteFileCr(p_strFile, _remotePath.M(), strPath);
            switch (_serviceProvider) {
                case 0:
                    GFk strBucket = new GFk();
                    GFk splitKey = new GFk();
                    Gzs.v(strPath.M(), strBucket, splitKey, true);
                    // An empty bucket part throws 604 ("RemotePath must be specified") before the
                    // client is called.
                    remoteFileCheck(strBucket);
                    qxe.N(strBucket.M());
                    qxe.CX(splitKey.M());
                    break;
                case 6:
                    _azureBlob.Y(strPath.M());
                    break;
                case 11:
                    _azureFile.Y(strPath.M());
                    break;
                case 12:
                    _backblazeB2.v(strPath.M());
                    break;
                case 1:
                    _box.b(strPath.M());
                    break;
                case 8:
                    GFk strBucket8 = new GFk();
                    GFk splitKey8 = new GFk();
                    Gzs.v(strPath.M(), strBucket8, splitKey8, true);
                    remoteFileCheck(strBucket8);
                    qxj.N(strBucket8.M());
                    qxj.CX(splitKey8.M());
                    break;
                case 2:
                    _dropbox.C(strPath.M());
                    break;
                case 3:
                    _googleDrive.t(strPath.M());
                    break;
                case 9:
                    qxm.b(strPath.M());
                    break;
                case 10:
                    _linode.a(strPath.M());
                    break;
                case 13:
                    qxo.Ae(strPath.M());
                    break;
                case 14:
                    qxp.Y(strPath.M());
                    break;
                case 4:
                    _localStorage.C(strPath.M());
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk splitKey7 = new GFk();
                    Gzs.v(strPath.M(), strBucket7, splitKey7, true);
                    remoteFileCheck(strBucket7);
                    ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                    qxr.CX(splitKey7.M());
                    break;
            }
        }

        /// <summary>
        /// Validates before resolving the path, so no client call is made when a check fails. The
        /// resolved path is built from _remoteFile and _remotePath, and each case hands the
        /// download stream (null when none) to the client before starting.
        /// </summary>
        private void DoDownloadFile() {
            GFk strPath = new GFk();
            // 604 when no remote file is set.
            if (_remoteFile.I() == 0) throw new GFF(604, "Please specify a remote file for download.");
            // 611 when there is neither a local file nor a stream, unless _allowTransferEventOnly
            // lets the download proceed with only Transfer events.
            if (!_allowTransferEventOnly && _localFile.b() == 0 && _downloadStream == null) throw new GFF(611, "Please specify a local file for download");
            // A fresh download (StartByte 0) to an existing named local file throws 608 unless
            // Overwrite is true.
            if (_startByte == 0L && _localFile.b() > 0 && localFileExists(_localFile) && !_overwrite) throw new GFF(608, "LocalFile already exists and Overwrite is False.");
            // A resumed download (StartByte > 0) with no encryption password, key or IV set needs
            // the local file to exist, else 611. If any of those values is set, this check is
            // skipped.
            if (_startByte > 0L && _encryptionPassword.I() == 0 && _encryptionKey.I() == 0 && _encryptionIV.I() == 0 && !localFileExists(_localFile)) throw new GFF(611, "Local file does not exist and StartByte > 0.");
            remoteFileCr(_remoteFile.M(), _remotePath.M(), strPath);
            switch (_serviceProvider) {
                case 0:
                    GFk strBucket = new GFk();
                    GFk splitKey = new GFk();
                    qxe.H(_downloadStream);
                    Gzs.v(strPath.M(), strBucket, splitKey, true);
                    remoteFileCheck(strBucket);
                    qxe.N(strBucket.M());
                    qxe.Ct(splitKey.M());
                    break;
                case 6:
                    _azureBlob.H(_downloadStream);
                    _azureBlob.v(strPath.M());
                    break;
                case 11:
                    _azureFile.H(_downloadStream);
                    _azureFile.v(strPath.M());
                    break;
                case 12:
                    _backblazeB2.H(_downloadStream);
                    _backblazeB2.o(strPath.M());
                    break;
                case 1:
                    _box.H(_downloadStream);
                    _box.p(strPath.M());
                    break;
                case 8:
                    GFk strBucket8 = new GFk();
                    GFk splitKey8 = new GFk();
                    qxj.H(_downloadStream);
                    Gzs.v(strPath.M(), strBucket8, splitKey8, true);
                    remoteFileCheck(strBucket8);
                    qxj.N(strBucket8.M());
                    qxj.Ct(splitKey8.M());
                    break;
                case 2:
                    _dropbox.H(_downloadStream);
                    _dropbox.v(strPath.M());
                    break;
                case 3:
                    _googleDrive.H(_downloadStream);
                    _googleDrive.G(strPath.M());
                    break;
                case 9:
                    qxm.H(_downloadStream);
                    qxm.r(strPath.M());
                    break;
                case 10:
                    _linode.H(_downloadStream);
                    _linode.f(strPath.M());
                    break;
                case 13:
                    qxo.H(_downloadStream);
                    qxo.Aw(strPath.M());
                    break;
                case 14:
                    qxp.H(_downloadStream);
                    qxp.v(strPath.M());
                    break;
                case 4:
                    _localStorage.H(_downloadStream);
                    _localStorage.v(strPath.M());
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk splitKey7 = new GFk();
                    qxr.H(_downloadStream);
                    Gzs.v(strPath.M(), strBucket7, splitKey7, true);
                    remoteFileCheck(strBucket7);
                    ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                    qxr.Ct(splitKey7.M());
                    break;
            }
        }

        /// <summary>
        /// Lists _remotePath itself. _remoteFile is not resolved here and only filters names in the
        /// M(...) callback. _dirList is cleared first, so it ends up holding only this listing's
        /// entries.
        /// </summary>
        private void DoListDirectory() {
            GFk strPath = new GFk();
            _dirList.Clear();
            strPath.M(_remotePath.M());
            switch (_serviceProvider) {
                case 0:
                    GFk strBucket = new GFk();
                    GFk oKey = new GFk();
                    Gzs.v(strPath.M(), strBucket, oKey, true);
                    // When there is no bucket part (listing at the root), Xo() is called instead
                    // of an object listing.
                    if (strBucket.I() == 0) {
                        qxe.Xo();
                    } else {
                        qxe.N(strBucket.M());
                        // t("/") is set unless listing recursively, and is cleared again in the
                        // finally block.
                        if (!qxa) {
                            qxe.t("/");
                        }
                        if (oKey.I() > 0) {
                            // A key part gets a trailing '/' before going to Ch; for example,
                            // "docs" becomes "docs/".
                            if (!oKey.ww("/")) {
                                oKey.M("/");
                            }
                            qxe.Ch(oKey.M());
                            qxe.Cl(true);
                        }
                        try {
                            // XI() is called at least once and repeated while E(qxe.dX()) is
                            // positive, so one listing may take several calls.
                            do {
                                qxe.XI();
                            } while (E(qxe.dX()) > 0);
                        } finally {
                            // Ch, Cl and t are restored even when listing throws, so later
                            // operations on the same client do not inherit the listing values.
                            qxe.Ch("");
                            qxe.Cl(false);
                            qxe.t("");
                        }
                    }
                    break;
                case 6:
                    // Providers 6, 9, 12, 13 and 14 take the recursive flag directly; the others
                    // get only the path.
                    _azureBlob.C(strPath.M(), qxa);
                    break;
                case 11:
                    _azureFile.o(strPath.M());
                    break;
                case 12:
                    _backblazeB2.OF(strPath.M(), qxa);
                    break;
                case 1:
                    _box.H(strPath.M());
                    break;
                case 8:
                    GFk strBucket8 = new GFk();
                    GFk oKey8 = new GFk();
                    Gzs.v(strPath.M(), strBucket8, oKey8, true);
                    if (strBucket8.I() == 0) {
                        qxj.Xo();
                    } else {
                        qxj.N(strBucket8.M());
                        if (!qxa) {
                            qxj.t("/");
                        }
                        if (oKey8.I() > 0) {
                            if (!oKey8.ww("/")) {
                                oKey8.M("/");
                            }
                            qxj.Ch(oKey8.M());
                            qxj.Cl(true);
                        }
                        try {
                            do {
                                qxj.XI();
                            } while (E(qxj.dX()) > 0);
                        } finally {
                            qxj.Ch("");
                            qxj.Cl(false);
                            qxj.t("");
                        }
                    }
                    break;
                case 2:
                    _dropbox.a(strPath.M());
                    break;
                case 3:
                    _googleDrive.N(strPath.M());
                    break;
                case 9:
                    qxm.Y(strPath.M(), qxa);
                    break;
                case 10:
                    _linode.W(strPath.M());
                    break;
                case 13:
                    qxo.Od(strPath.M(), qxa);
                    break;
                case 14:
                    qxp.M(strPath.M(), qxa);
                    break;
                case 4:
                    _localStorage.a(strPath.M());
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk oKey7 = new GFk();
                    Gzs.v(strPath.M(), strBucket7, oKey7, true);
                    if (strBucket7.I() == 0) {
                        qxr.Xo();
                    } else {
                        ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                        if (!qxa) {
                            qxr.t("/");
                        }
                        if (oKey7.I() > 0) {
                            if (!oKey7.ww("/")) {
                                oKey7.M("/");
                            }
                            qxr.Ch(oKey7.M());
                            qxr.Cl(true);
                        }
                        try {
                            do {
                                qxr.XI();
                            } while (E(qxr.dX()) > 0);
                        } finally {
                            qxr.Ch("");
                            qxr.Cl(false);
                            qxr.t("");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the path like the other operations. Providers 0, 7 and 8 call XM() when only a
        /// bucket part is present, and otherwise call Cj with a key ending in '/'. Providers 1, 3
        /// and 4 split the path with Gzs.v(..., false) into parent and name values.
        /// </summary>
        private void DoMakeDirectory(string p_strPath) {
            GFk strPath = new GFk();
            remoteFileCr(p_strPath, _remotePath.M(), strPath);
            switch (_serviceProvider) {
                case 0:
                    GFk strBucket = new GFk();
                    GFk oKey = new GFk();
                    Gzs.v(strPath.M(), strBucket, oKey, true);
                    qxe.N(strBucket.M());
                    if (oKey.I() == 0) {
                        qxe.XM();
                    } else {
                        if (!oKey.ww("/")) {
                            oKey.M("/");
                        }
                        qxe.Cj(oKey.M());
                    }
                    break;
                case 6:
                    _azureBlob.o(strPath.M());
                    break;
                case 11:
                    _azureFile.C(strPath.M());
                    break;
                case 12:
                    _backblazeB2.C(strPath.M());
                    break;
                case 1:
                    GFk strParent1 = new GFk();
                    GFk strName1 = new GFk();
                    Gzs.v(strPath.M(), strParent1, strName1, false);
                    _box.OF(strParent1.M(), strName1.M());
                    break;
                case 8:
                    GFk strBucket8 = new GFk();
                    GFk oKey8 = new GFk();
                    Gzs.v(strPath.M(), strBucket8, oKey8, true);
                    qxj.N(strBucket8.M());
                    if (oKey8.I() == 0) {
                        qxj.XM();
                    } else {
                        if (!oKey8.ww("/")) {
                            oKey8.M("/");
                        }
                        qxj.Cj(oKey8.M());
                    }
                    break;
                case 2:
                    _dropbox.N(strPath.M());
                    break;
                case 3:
                    GFk strParent3 = new GFk();
                    GFk strName3 = new GFk();
                    Gzs.v(strPath.M(), strParent3, strName3, false);
                    _googleDrive.r(strParent3.M(), strName3.M());
                    break;
                case 9:
                    qxm.D(strPath.M());
                    break;
                case 10:
                    _linode.j(strPath.M());
                    break;
                case 13:
                    qxo.AA(strPath.M());
                    break;
                case 14:
                    qxp.o(strPath.M());
                    break;
                case 4:
                    GFk strParent4 = new GFk();
                    GFk strName4 = new GFk();
                    Gzs.v(strPath.M(), strParent4, strName4, false);
                    _localStorage.t(strParent4.M(), strName4.M());
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk oKey7 = new GFk();
                    Gzs.v(strPath.M(), strBucket7, oKey7, true);
                    ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                    if (oKey7.I() == 0) {
                        qxr.XM();
                    } else {
                        if (!oKey7.ww("/")) {
                            oKey7.M("/");
                        }
                        qxr.Cj(oKey7.M());
                    }
                    break;
            }
            // The resolved path replaces _remoteFile, so afterwards se() returns it and the next
            // download, upload, rename or listing filter reads it.
            _remoteFile.f(strPath.M());
        }

        /// <summary>
        /// Resolves the path, then removes it. For providers 0 and 8 with only a bucket part, XI()
        /// runs, CX is called for every entry in Z(), and then Xv() runs. Provider 7 calls Xv()
        /// directly in that case. A key part gets a trailing '/' before CX.
        /// </summary>
        private void DoRemoveDirectory(string p_strPath) {
            GFk strPath = new GFk();
            remoteFileCr(p_strPath, _remotePath.M(), strPath);
            switch (_serviceProvider) {
                case 0:
                    GFk strBucket = new GFk();
                    GFk oKey = new GFk();
                    Gzs.v(strPath.M(), strBucket, oKey, true);
                    qxe.N(strBucket.M());
                    if (oKey.I() == 0) {
                        qxe.XI();
                        // Each entry in Z() is cast to atL and its j() value passed to CX before
                        // the bucket-level Xv() call.
                        for (int i = 0; i < qxe.Z().Count; i++) {
                            qxe.CX(((atL)qxe.Z()[i]).j());
                        }
                        qxe.Xv();
                    } else {
                        if (!oKey.ww("/")) {
                            oKey.M("/");
                        }
                        qxe.CX(oKey.M());
                    }
                    break;
                case 6:
                    _azureBlob.C(strPath.M());
                    break;
                case 11:
                    _azureFile.D(strPath.M());
                    break;
                case 12:
                    _backblazeB2.D(strPath.M());
                    break;
                case 1:
                    _box.M(strPath.M());
                    break;
                case 8:
                    GFk strBucket8 = new GFk();
                    GFk oKey8 = new GFk();
                    Gzs.v(strPath.M(), strBucket8, oKey8, true);
                    qxj.N(strBucket8.M());
                    if (oKey8.I() == 0) {
                        qxj.XI();
                        for (int i = 0; i < qxj.Z().Count; i++) {
                            qxj.CX(((atL)qxj.Z()[i]).j());
                        }
                        qxj.Xv();
                    } else {
                        if (!oKey8.ww("/")) {
                            oKey8.M("/");
                        }
                        qxj.CX(oKey8.M());
                    }
                    break;
                case 2:
                    _dropbox.f(strPath.M());
                    break;
                case 3:
                    _googleDrive.p(strPath.M());
                    break;
                case 9:
                    qxm.C(strPath.M());
                    break;
                case 10:
                    _linode.o(strPath.M());
                    break;
                case 13:
                    qxo.As(strPath.M());
                    break;
                case 14:
                    qxp.C(strPath.M());
                    break;
                case 4:
                    _localStorage.N(strPath.M());
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk oKey7 = new GFk();
                    Gzs.v(strPath.M(), strBucket7, oKey7, true);
                    ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                    if (oKey7.I() == 0) {
                        qxr.Xv();
                    } else {
                        if (!oKey7.ww("/")) {
                            oKey7.M("/");
                        }
                        qxr.CX(oKey7.M());
                    }
                    break;
            }
        }

        /// <summary>
        /// Renames _remoteFile, resolved against _remotePath, to p_strNewName. The old name is
        /// resolved, but the new name is passed to the client as given. Both checks run before any
        /// client call.
        /// </summary>
        private void DoRenameFile(string p_strNewName) {
            GFk strPath = new GFk();
            strPath.f(p_strNewName);
            if (_remoteFile.I() == 0) throw new GFF(604, "Please specify a remote file for rename.");
            // A new name containing '/' throws 601, so a rename cannot also move the file.
            if (strPath.wh("/")) throw new GFF(601, "Renaming a file to a different path is not supported.");
            // strPath is reused: it is cleared after the '/' check and refilled with the resolved
            // old path.
            strPath.E();
            remoteFileCr(_remoteFile.M(), _remotePath.M(), strPath);
            switch (_serviceProvider) {
                case 0:
                    // Providers 0, 6, 8, 11 and 12 always throw 601 here. Provider 7, although
                    // bucket-style, splits the path and renames the key.
                    throw new GFF(601, "RenameFile is not supported for AmazonS3.");
                case 6:
                    throw new GFF(601, "RenameFile is not supported for AzureBlob.");
                case 11:
                    throw new GFF(601, "RenameFile is not supported for AzureFile.");
                case 12:
                    throw new GFF(601, "RenameFile is not supported for BackblazeB2.");
                case 1:
                    _box.H().p();
                    _box.Oz(strPath.M(), p_strNewName);
                    break;
                case 8:
                    throw new GFF(601, "RenameFile is not supported for DigitalOcean.");
                case 2:
                    ((Gzs)_dropbox).H().p();
                    _dropbox.t(strPath.M(), p_strNewName);
                    break;
                case 3:
                    ((Gzs)_googleDrive).H().p();
                    _googleDrive.o(strPath.M(), p_strNewName);
                    break;
                case 9:
                    qxm.K(strPath.M(), p_strNewName);
                    break;
                case 10:
                    ((Gzs)_linode).H().p();
                    _linode.D(strPath.M(), p_strNewName);
                    break;
                case 13:
                    qxo.OU(strPath.M(), p_strNewName);
                    break;
                case 14:
                    qxp.K(strPath.M(), p_strNewName);
                    break;
                case 4:
                    ((Gzs)_localStorage).H().p();
                    _localStorage.G(strPath.M(), p_strNewName);
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk splitKey7 = new GFk();
                    Gzs.v(strPath.M(), strBucket7, splitKey7, true);
                    remoteFileCheck(strBucket7);
                    ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                    qxr.E(splitKey7.M(), p_strNewName);
                    break;
            }
        }

        /// <summary>
        /// Validates the remote name and the local source, then resolves the path. Each case hands
        /// the upload stream (null when none) to the client, applies its own overwrite rule, and
        /// uploads.
        /// </summary>
        private void DoUploadFile() {
            GFk strPath = new GFk();
            if (_remoteFile.I() == 0) throw new GFF(604, "Please specify a remote file for upload.");
            // 611 when there is neither a local file nor an upload stream; unlike downloads,
            // _allowTransferEventOnly does not lift this.
            if (_localFile.b() == 0 && _uploadStream == null) throw new GFF(611, "Please specify a local file for upload.");
            remoteFileCr(_remoteFile.M(), _remotePath.M(), strPath);
            switch (_serviceProvider) {
                case 0:
                    GFk strBucket = new GFk();
                    GFk splitKey = new GFk();
                    Gzs.v(strPath.M(), strBucket, splitKey, true);
                    remoteFileCheck(strBucket);
                    // K(0L) overrides the StartByte set in PrepareProvider; every case does this,
                    // so uploads always start at offset 0.
                    qxe.K(0L);
                    qxe.N(strBucket.M());
                    // Without Overwrite, CK is tried on the key. If it returns without a GFF, the
                    // item exists and 608 is thrown. Any GFF from CK is taken to mean the item is
                    // absent.
                    if (!_overwrite) {
                        bool exists = false;
                        try {
                            qxe.CK(splitKey.M());
                            exists = true;
                        } catch (GFF) {
                        }
                        if (exists) throw new GFF(608, "Item with the same name already exists.");
                    }
                    qxe.Z(_uploadStream);
                    qxe.Cj(splitKey.M());
                    break;
                case 6:
                    _azureBlob.Z(_uploadStream);
                    _azureBlob.K(0L);
                    _azureBlob.D(strPath.M());
                    break;
                case 11:
                    _azureFile.Z(_uploadStream);
                    _azureFile.K(0L);
                    _azureFile.I(strPath.M());
                    break;
                case 12:
                    _backblazeB2.Z(_uploadStream);
                    _backblazeB2.K(0L);
                    _backblazeB2.Oz(strPath.M(), _overwrite);
                    break;
                case 1:
                    GFk strParent1 = new GFk();
                    GFk strName1 = new GFk();
                    bool uploadNewVersion = false;
                    // For an existing item with Overwrite, NewVersionOnOverwrite selects a
                    // new-version upload through I(path); otherwise the item is deleted and
                    // uploaded again into its parent. Without Overwrite it throws 608.
                    if (_box.S(strPath.M())) {
                        if (_overwrite) {
                            if (_newVersionOnOverwrite) uploadNewVersion = true; else {
                                _box.b(strPath.M());
                            }
                        } else throw new GFF(608, "Item with the same name already exists.");
                    }
                    _box.Z(_uploadStream);
                    _box.K(0L);
                    if (uploadNewVersion) {
                        _box.I(strPath.M());
                    } else {
                        Gzs.v(strPath.M(), strParent1, strName1, false);
                        _box.BT(strParent1.M(), strName1.M());
                    }
                    break;
                case 8:
                    GFk strBucket8 = new GFk();
                    GFk splitKey8 = new GFk();
                    Gzs.v(strPath.M(), strBucket8, splitKey8, true);
                    remoteFileCheck(strBucket8);
                    qxj.K(0L);
                    qxj.N(strBucket8.M());
                    if (!_overwrite) {
                        bool exists = false;
                        try {
                            qxj.CK(splitKey8.M());
                            exists = true;
                        } catch (GFF) {
                        }
                        if (exists) throw new GFF(608, "Item with the same name already exists.");
                    }
                    qxj.Z(_uploadStream);
                    qxj.Cj(splitKey8.M());
                    break;
                case 2:
                    if (!_overwrite && _dropbox.S(strPath.M())) throw new GFF(608, "Item with the same name already exists.");
                    ((Gzs)_dropbox).Z(_uploadStream);
                    _dropbox.K(0L);
                    _dropbox.b(strPath.M());
                    break;
                case 3:
                    GFk strParent3 = new GFk();
                    GFk strName3 = new GFk();
                    // An existing item is deleted first when Overwrite is true, otherwise 608; the
                    // upload then goes into the parent folder under the split name.
                    if (_googleDrive.a(strPath.M())) {
                        if (_overwrite) {
                            _googleDrive.t(strPath.M());
                        } else throw new GFF(608, "Item with the same name already exists.");
                    }
                    _googleDrive.Z(_uploadStream);
                    _googleDrive.K(0L);
                    Gzs.v(strPath.M(), strParent3, strName3, false);
                    _googleDrive.C(strParent3.M(), strName3.M());
                    break;
                case 9:
                    qxm.Z(_uploadStream);
                    qxm.K(0L);
                    // Providers 9, 12, 13 and 14 receive Overwrite as an argument and are not
                    // checked here. Providers 6 and 11 get no check in this method beyond the flag
                    // set in PrepareProvider.
                    qxm.j(strPath.M(), _overwrite);
                    break;
                case 10:
                    if (!_overwrite && _linode.C(strPath.M())) throw new GFF(608, "Item with the same name already exists.");
                    _linode.Z(_uploadStream);
                    ((Gzs)_linode).K(0L);
                    _linode.D(strPath.M());
                    break;
                case 13:
                    qxo.Z(_uploadStream);
                    qxo.K(0L);
                    qxo.Oh(strPath.M(), _overwrite);
                    break;
                case 14:
                    qxp.Z(_uploadStream);
                    qxp.K(0L);
                    qxp.E(strPath.M(), _overwrite);
                    break;
                case 4:
                    GFk strParent4 = new GFk();
                    GFk strName4 = new GFk();
                    if (!_overwrite && _localStorage.S(strPath.M())) throw new GFF(608, "Item with the same name already exists.");
                    _localStorage.Z(_uploadStream);
                    _localStorage.K(0L);
                    Gzs.v(strPath.M(), strParent4, strName4, false);
                    _localStorage.a(strParent4.M(), strName4.M());
                    break;
                case 7:
                    GFk strBucket7 = new GFk();
                    GFk splitKey7 = new GFk();
                    Gzs.v(strPath.M(), strBucket7, splitKey7, true);
                    remoteFileCheck(strBucket7);
                    qxr.K(0L);
                    ((atw<aty, atL, atz>)qxr).N(strBucket7.M());
                    if (!_overwrite) {
                        bool exists = false;
                        try {
                            qxr.CK(splitKey7.M());
                            exists = true;
                        } catch (GFF) {
                        }
                        if (exists) throw new GFF(608, "Item with the same name already exists.");
                    }
                    qxr.Z(_uploadStream);
                    qxr.Cj(splitKey7.M());
                    break;
            }
        }

        /// <summary>
        /// Throws 143 while any operation is in progress. N(string) and DoInvokeMethod call it.
        /// </summary>
        private void CheckValidMethod() {
            if (_operation != 0) throw new GFF(143, "Busy performing current action");
        }

        /// <summary>
        /// Rejects an empty bucket part with 604 before a bucket-style client is called.
        /// </summary>
        private void remoteFileCheck(GFk p_strRemoteFile) {
            if (p_strRemoteFile.I() == 0) throw new GFF(604, "RemotePath must be specified.");
        }

        /// <summary>
        /// Builds an absolute remote path. An empty name leaves the output empty, and a name
        /// starting with '/' is used as is. Otherwise the default directory gets a leading '/' if
        /// it lacks one, then "/" and the name are appended. For example, "a.txt" with "docs" or
        /// "/docs" gives "/docs/a.txt", and with "" gives "/a.txt".
        /// </summary>
        private void remoteFileCr(string p_strPath, string p_strDefaultPath, GFk p_remoteFile) {
            p_remoteFile.f(p_strPath);
            if (p_remoteFile.I() > 0) {
                if (p_remoteFile.wL("/")) {
                    return;
                }
                p_remoteFile.f(p_strDefaultPath);
                if (p_remoteFile.I() > 0 && !p_remoteFile.wL("/")) {
                    p_remoteFile.f("/");
                    p_remoteFile.M(p_strDefaultPath);
                }
                p_remoteFile.M("/");
                p_remoteFile.M(p_strPath);
            }
        }

        /// <summary>
        /// Builds an apL from the stored local path and reports its a() result.
        /// </summary>
        private bool localFileExists(GFp p_strFile) {
            bool fileExists = false;
            if (new apL(p_strFile.S()).a()) {
                fileExists = true;
            }
            return fileExists;
        }

        /// <summary>
        /// Rewrites a listing date in place using _dateFormat. An empty date or an empty pattern
        /// leaves the value unchanged.
        /// </summary>
        private void convertDate(GFk p_strDate) {
            GFk strMask = new GFk();
            strMask.f(_dateFormat.M());
            if (p_strDate.I() > 0 && strMask.I() > 0) {
                // Parsing tries the patterns in j with the flag set to true.
                Guu dt = new Guu(Guu.b(p_strDate.M(), j, true));
                // Except for provider 1, a value ending in "Z" is shifted by dt.b() through
                // dt.t(...) before formatting.
                if (!(_serviceProvider == 1)) {
                    if (p_strDate.ww("Z")) {
                        int offset = dt.b();
                        dt.t(offset);
                    }
                }
                p_strDate.f(dt.D(_dateFormat.M()));
            }
        }

        /// <summary>
        /// Listing filter comparison; case handling follows _ignoreFileMaskCasing.
        /// </summary>
        private bool strCompare(GFk s1, GFk s2, bool p_bIgnoreCase) {
            return Gyt.N(s1.M(), s2.M(), p_bIgnoreCase);
        }

        /// <summary>
        /// Clears the output, then keeps only non-empty tokens, so if GFh.Nh returns "a", "" and
        /// "b", only a and b are stored.
        /// </summary>
        private void SplitPath(string p_strValue, string p_strSeparators, GFN p_arrOutput) {
            p_arrOutput.K();
            string[] tokens = GFh.Nh(p_strValue, p_strSeparators);
            for (int i = 0; i < tokens.Length; i++) {
                if (tokens[i].Length > 0) {
                    p_arrOutput.t(tokens[i]);
                }
            }
        }

        /// <summary>
        /// Listing callback from the clients. Entries are recorded only while _operation is 7, so
        /// entries reported during any other operation are dropped. With _remoteFile empty every
        /// entry is kept; otherwise only names matching it are kept.
        /// </summary>
        public void M(string p_strName, bool p_bDir, long p_iSize, string p_strModified, string p_strId) {
            GFk strName = new GFk();
            // A null name becomes an empty holder for the comparison only; the entry and event
            // below still receive the raw p_strName.
            if (p_strName != null) strName.f(p_strName);
            if (_operation == 7) {
                if (_remoteFile.I() == 0 || strCompare(strName, _remoteFile, _ignoreFileMaskCasing)) {
                    GFk tmpStr = new GFk();
                    tmpStr.f(p_strModified);
                    convertDate(tmpStr);
                    p_strModified = tmpStr.M();
                    // The entry stores the converted date, and DirList fires with the same
                    // converted value, so _dirList and the event agree.
                    aah tmpEntry = new aah(p_strName, p_strModified, p_bDir, p_iSize, p_strId);
                    _dirList.M(tmpEntry);
                    FireDirList(p_strName, p_bDir, p_iSize, p_strModified);
                }
            }
        }

        /// <summary>
        /// Callback forwarders from the clients; each one relays to the matching Fire* method
        /// unchanged.
        /// </summary>
        public void LD(int p_iDirection) {
            FireEndTransfer(p_iDirection);
        }

        public void v(int errorCode, string description) {
            FireError(errorCode, description);
        }

        public void a(int logLevel, string message, string logType) {
            FireLog(logLevel, message, logType);
        }

        public void N(int p_iDirection, long bytesTransferred, long totalBytes, int percentDone) {
            FireProgress(p_iDirection, bytesTransferred, totalBytes, percentDone);
        }

        public void K(byte[] sCertEncoded, string sCertSubject, string sCertIssuer, string sStatus, bool[] accept) {
            FireSSLServerAuthentication(sCertEncoded, sCertSubject, sCertIssuer, sStatus, accept);
        }

        public void LU(string sEvtMessage) {
            FireSSLStatus(sEvtMessage);
        }

        public void LI(int p_iDirection) {
            FireStartTransfer(p_iDirection);
        }

        /// <summary>
        /// When _allowTransferEventOnly is set, JP() is called on the current provider's client
        /// before the Transfer event fires.
        /// </summary>
        public void l(int p_iDirection, long p_lProgress, int p_iPercent, byte[] p_baBuffer) {
            if (_allowTransferEventOnly) {
                switch (_serviceProvider) {
                    case 0:
                        qxe.JP();
                        break;
                    case 6:
                        _azureBlob.JP();
                        break;
                    case 11:
                        _azureFile.JP();
                        break;
                    case 12:
                        _backblazeB2.JP();
                        break;
                    case 1:
                        _box.JP();
                        break;
                    case 8:
                        qxj.JP();
                        break;
                    case 2:
                        _dropbox.JP();
                        break;
                    case 3:
                        _googleDrive.JP();
                        break;
                    case 9:
                        qxm.JP();
                        break;
                    case 10:
                        _linode.JP();
                        break;
                    case 13:
                        qxo.JP();
                        break;
                    case 14:
                        qxp.JP();
                        break;
                    case 4:
                        _localStorage.JP();
                        break;
                    case 7:
                        qxr.JP();
                        break;
                }
            }
            FireTransfer(p_iDirection, p_lProgress, p_iPercent, p_baBuffer);
        }

        #region Firings

        /// <summary>
        /// Each Fire* method forwards to _listener and does nothing when it is null.
        /// </summary>
        public void FireDirList(string p_strName, bool p_bDir, long p_iSize, string p_strModified) {
            if (_listener != null) _listener.FireDirList(p_strName, p_bDir, p_iSize, p_strModified);
        }

        public void FireEndTransfer(int p_iDirection) {
            if (_listener != null) _listener.FireEndTransfer(p_iDirection);
        }

        /// <summary>
        /// Overrides the base FireError so that provider errors reach the listener.
        /// </summary>
        public override void FireError(int errorCode, string description) {
            if (_listener != null) _listener.FireError(errorCode, description);
        }

        public void FireLog(int logLevel, string message, string logType) {
            if (_listener != null) _listener.FireLog(logLevel, message, logType);
        }

        public void FireProgress(int p_iDirection, long bytesTransferred, long totalBytes, int percentDone) {
            if (_listener != null) _listener.FireProgress(p_iDirection, bytesTransferred, totalBytes, percentDone);
        }

        public void FireSSLServerAuthentication(byte[] sCertEncoded, string sCertSubject, string sCertIssuer, string sStatus, bool[] accept) {
            if (_listener != null) _listener.FireSSLServerAuthentication(sCertEncoded, sCertSubject, sCertIssuer, sStatus, accept);
        }

        public void FireSSLStatus(string sEvtMessage) {
            if (_listener != null) _listener.FireSSLStatus(sEvtMessage);
        }

        public void FireStartTransfer(int p_iDirection) {
            if (_listener != null) _listener.FireStartTransfer(p_iDirection);
        }

        public void FireTransfer(int p_iDirection, long p_lProgress, int p_iPercent, byte[] p_baBuffer) {
            if (_listener != null) _listener.FireTransfer(p_iDirection, p_lProgress, p_iPercent, p_baBuffer);
        }

        #endregion

        /// <summary>
        /// Input patterns for convertDate's parser, tried as a set: ISO-style values with
        /// fractional seconds and a trailing Z, an offset form, two space-separated forms, and two
        /// day-name forms. The output pattern is _dateFormat, not this list.
        /// </summary>
        public static string[] j = new string[]{"yyyy-MM-dd'T'HH:mm:ss.SSS'Z'", "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", "yyyy-MM-dd'T'HH:mm:ss.SS'Z'", "yyyy-MM-dd'T'HH:mm:ss.ff'Z'", "yyyy-MM-dd'T'HH:mm:ss.S'Z'", "yyyy-MM-dd'T'HH:mm:ss.f'Z'", "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:sszzzz", "yyyy-MM-dd HH:mm:ss", "yyyyMMdd HH:mm:ss", "E, dd MMM yyyy HH:mm:ss z", "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'"};
    }
}
