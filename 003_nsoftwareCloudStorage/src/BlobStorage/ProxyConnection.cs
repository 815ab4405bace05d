using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using nsoftware.Sys.Internal.Public;
using System.Runtime.CompilerServices;

namespace BlobStorage {
	internal partial class ProxyConnection : ExpectClient, ISslEvents {
		protected TaskCompletionSource<int> pendingCompletion = new TaskCompletionSource<int>();

		private int connectionState = 0;
		private int sendState = 0;
		private int recvState = 0;
		private bool isEnabled = true;
		byte[] recvBuffer = Defaults.EmptyBytes;
		private int bufferSize = 2048;

		private bool isConnectPending = false;

		private int remotePort = 0;

		private string remoteHost = "";

		protected internal int localPort = 0;
		protected internal string localHost = "";


		protected internal bool useLocalBinding = false;
		private string serverName = "";
		protected ISocketTransport connection = null;

		protected internal string userName = "";
		private TlsSession session = null;


		private bool autoRetry = true;


		protected internal bool requireClientCert = false;
		protected internal bool useNativeSecurityApi = false;
		protected internal int retryCount = 0;
		private string serviceName = "";


		protected internal FirewallSettings proxy = new FirewallSettings();
		private byte[] outputBuffer = Defaults.EmptyBytes;
		private bool isRenegotiating = false;
		private byte[] inputBuffer = Defaults.EmptyBytes;
		private HandshakeState handshakeState = new HandshakeState();


		private string userAgent = "";



		private ByteBuffer2 sendQueue = new ByteBuffer2();
		private ByteBuffer2 recvQueue = new ByteBuffer2();
		private int writeOffset = 0;
		private int readOffset = 0;
		private bool isClosing = false;
		byte[] tempBuffer = Defaults.EmptyBytes;

		private bool isSuspended = false;
		private HandshakeContext handshaker = null;
		private bool isWriting = false;
		private BodyStream alertInfo = null;
		protected internal bool allowResume = true;
		private bool autoReconnect = true;
		private bool isLoggingEnabled = false;
		private bool isTraceEnabled = false;
		private bool isRestarting = false;

		private int sentCount = 0;
		private int pendingCount = 0;

		internal int fragmentSize = 40;
		internal int minVersion = 0;

		internal int maxVersion = 0;
		private bool isLocked = false;

		private object userContext = null;
		public string allowedHosts = "*";
		public int protocolFlags = 4032;
		public int maxMessageSize = 2048;


		
		private CertificateHandle2 localCertificate = null;
		private ICertificateValidator certValidator = null;

		private object credentialHandle = null;
		private string signatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
		private string ecdheCurves = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
		private string sessionTicket = "";
		private string tlsExtensions = "";
		private string sniName = "";
		private string clientAuthPolicy = "";
		

		private bool resumableFlag = false;
		private bool handshakeFinished = false;
		private bool isHeartbeatOn = false;
		byte[] masterSecret = Defaults.EmptyBytes;
		private string clientCertName = "";
		private RenegotiationInfo tlsOptions = new RenegotiationInfo();
		private string allSignatureSchemes = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
		private string allGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
		private string supportedGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
		public string providerName = "*";
		private CertificateHandle2 clientCertificate = null;
		protected internal CertificateHandle2 selectedCertificate = null;
		protected internal CertificateHandle2 sslCertificate = null;
		protected internal int sslProvider = 0;
		private bool isInitialized = false;
		protected internal int handshakeCount = 0;
		private int tlsVersion = 3;
		
		
		protected internal int effectiveVersion = 3;
		private bool useSessionCache = true;
		private bool compressionFlag = false;
		private bool verifiedFlag = false;
		private bool legacyResumeFlag = false;
		private bool sessionAllowed = true;
		private bool isAutomatic = false;
		private bool keyUpdateFlag = true;
		private ISslEvents eventSink = null;
		private bool sslEnabledFlag = true;

		private string hostNameOverride = "";
		protected internal string expectedHost = "";

		private string proxyUser = null;
		private ITransferEvents owner = null;

		protected internal bool useSystemProxy = true;

		private bool tlsExtendedFlag = false;
		private bool extendedRecordsFlag = true;
		public bool isDebug = false;
		public int debugLevel = 0;
		protected internal string proxyBypass = "";
		private int retryWindow = 0;
		private int lastError = 0;
		private ByteBuffer2 inboundRecords = new ByteBuffer2();
		private bool isHalfClosed = false;
		private string textEncoding = "UTF-8";



		private string caBundlePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";


		private bool useSystemTrust = true;
		private bool isHostVerified = false;
		
		public ProxyConnection(object aa, object ab) : this(aa, (Socket)null, ab) {
		}

		public ProxyConnection(object aa, Socket ab, object ac) : base(ac) {
			SetOwner(aa);
			tlsVersion = 3;
			handshaker = new HandshakeContext(this);

			connection = new TcpClientConnection(this, ab, ac);

			if (ab != null) {
				remoteHost = ThreadUtil.GetPeerAddress(ab);
				remotePort = ThreadUtil.GetPeerPort(ab);
			}

			if (Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major > 6 || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 0)) {
				useNativeSecurityApi = true;
			}
		}

		protected override void OnInputReceived(int aa) {
			var ab = Interlocked.Exchange(ref pendingCompletion, null);
			if (ab != null) {
				ab.SetResult(0);
			}

			if (aa > 0) {
				ProcessIncomingAsync(aa);
			}
		}

		public virtual void Reinitialize() {
			GetUseMasterThread();
		}

		protected internal virtual void GetUseMasterThread() {
			connectionState = 0;
			sendState = 0;
			recvState = 0;
			isEnabled = true;
			recvBuffer = Defaults.EmptyBytes;
			bufferSize = 2048;
			isConnectPending = false;
			remotePort = 0;
			remoteHost = "";
			localPort = 0;
			localHost = "";
			useLocalBinding = false;
			serverName = "";

			userName = "";
			session = null;
			autoRetry = true;

			requireClientCert = false;
			useNativeSecurityApi = false;
			retryCount = 0;
			serviceName = "";

			proxy = new FirewallSettings();
			outputBuffer = Defaults.EmptyBytes;
			isRenegotiating = false;
			inputBuffer = Defaults.EmptyBytes;
			handshakeState = new HandshakeState();

			userAgent = "";

			sendQueue = new ByteBuffer2();
			recvQueue = new ByteBuffer2();
			writeOffset = 0;
			readOffset = 0;
			isClosing = false;
			tempBuffer = Defaults.EmptyBytes;
			isSuspended = false;
			isWriting = false;
			alertInfo = null;
			allowResume = true;
			autoReconnect = true;
			isLoggingEnabled = false;
			isTraceEnabled = false;
			isRestarting = false;

			sentCount = 0;
			pendingCount = 0;

			InputCount = 0;
			LastInputTicks = 0L;
			fragmentSize = 40;
			minVersion = 0;
			maxVersion = 0;
			isLocked = false;

			userContext = null;
			allowedHosts = "*";
			protocolFlags = 4032;
			maxMessageSize = 2048;
			
			
			localCertificate = null;
			certValidator = null;
			credentialHandle = null;
			signatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";
			ecdheCurves = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
			sessionTicket = "";
			tlsExtensions = "";
			sniName = "";
			clientAuthPolicy = "";
			
			resumableFlag = false;
			handshakeFinished = false;
			isHeartbeatOn = false;
			allSignatureSchemes = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";
			allGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";
			supportedGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";
			providerName = "*";

			clientCertificate = null;
			selectedCertificate = null;
			sslCertificate = null;
			handshakeCount = 0;
			tlsVersion = 3;
			effectiveVersion = 3;
			useSessionCache = true;
			compressionFlag = false;
			verifiedFlag = false;
			legacyResumeFlag = false;
			sessionAllowed = true;
			isAutomatic = false;
			keyUpdateFlag = true;
			sslEnabledFlag = true;

			hostNameOverride = "";
			expectedHost = "";

			proxyUser = null;

			useSystemProxy = true;

			tlsExtendedFlag = false;
			proxyBypass = "";
			retryWindow = 0;
			lastError = 0;
			inboundRecords = new ByteBuffer2();

			textEncoding = "UTF-8";
			caBundlePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
			isHostVerified = false;
		}

		public override void SetContext(object aa) {
			base.SetContext(aa);
			if (connection != null && connection is Defaults) ((Defaults)connection).SetContext(aa);
		}

		public virtual void SetOwner(object aa) {
			if (aa is ITransferEvents) {
				owner = (ITransferEvents)aa;
			}

			if (aa is ISslEvents) {
				eventSink = (ISslEvents)aa;
			}
		}

		public virtual void ClearOwner() {
			owner = null;
			eventSink = null;
		}

		public override void OnGuiChanged(bool aa) {
			if (aa && !isDisposed) {
				try {
					TaskHelper.FireAndForget(ConnectInternalAsync(false, false));
				}
				catch (System.Exception) {
				}
				handshaker = null;
			}

			if (connection != null && connection is System.IDisposable) {
				((System.IDisposable)connection).Dispose();
			}

			if (userContext is System.IDisposable) {
				((System.IDisposable)userContext).Dispose();
			}

			base.OnGuiChanged(aa);
		}

		public void SetAutoReconnect(bool aa) {
			autoReconnect = aa;
		}

		public void SetTlsExtensions(string aa) {
			tlsExtensions = aa;
		}

		public string GetTimeout() {
			return tlsExtensions;
		}

		public bool Release() {
			return handshakeFinished;
		}

		public void SetHandshakeDone(bool aa) {
			handshakeFinished = aa;
		}

		public string GetAbsoluteTimeout() {
			return session.GetCipherName();
		}

		internal void SetSocketBlocking(bool aa) {
			connection.SetBlocking(aa);
		}

		internal bool GetThreadUiCulture() {
			return connection.IsBlocking();
		}

		internal bool HasPendingData() {
			return connection.IsReconnectOnFail();
		}

		internal void SetBlocking(bool aa) {
			connection.SetReconnectOnFail(aa);
		}
		public virtual void SetProgressStep(int aa) {
			pendingCount = aa;
		}

		public virtual int ConnectAsync() {
			return pendingCount;
		}
		public string GetEcdheCurves() {
			return ecdheCurves;
		}

		public void SetEncryptionKey(string aa) {
			ecdheCurves = aa;
		}

		public string RunLoopAsync() {
			return allSignatureSchemes;
		}

		public void SetRegion(string aa) {
			allSignatureSchemes = aa;
		}

		public string GetSupportedGroups() {
			return supportedGroups;
		}

		public void SetSupportedGroups(string aa) {
			supportedGroups = aa;
		}

		public string GetUseCustomEventQueue() {
			return allGroups;
		}

		public void SetAllGroups(string aa) {
			allGroups = aa;
		}

		public string GetClientAuthPolicy() {
			return clientAuthPolicy;
		}

		public void SetClientAuthPolicy(string aa) {
			clientAuthPolicy = aa;
		}

		public bool IsSessionResumable() {
			return resumableFlag;
		}

        public void SetSessionResumable(bool aa) {
			resumableFlag = aa;
		}
        public void SetTlsExtended(bool aa) {
			tlsExtendedFlag = aa;
		}

		public bool IsTlsExtended() {
			return tlsExtendedFlag;
		}

        public void SetNoDelay(bool aa) {
			connection.SetIPv6Enabled(aa);
		}

		public bool GetNoDelay() {
			return connection.IsIPv6Enabled();
		}

		public int GetBufferCount() {
			return connection.GetIPVersion();
		}

		public void SetTimeoutMs(int aa) {
			connection.SetIPVersion(aa);
		}

		public string GetTextEncoding() {
			return textEncoding;
		}

		public void SetExtendedRecords(bool aa) {
			extendedRecordsFlag = aa;
		}

		public virtual bool IsExtendedRecords() {
			return extendedRecordsFlag;
		}

		public string GetClientCertName() {
			return clientCertName;
		}

		public void SetClientCertName(string aa) {
			clientCertName = aa;
		}

		public RenegotiationInfo GetTlsOptions() {
			return this.tlsOptions;
		}

		public void SetTlsOptions(RenegotiationInfo aa) {
			this.tlsOptions = aa;
		}

		public bool IsAllowResume() {
			return allowResume;
		}

        public void SetAllowResume(bool aa) {
			allowResume = aa;
		}

		public bool IsConnectPending() {
			return isConnectPending;
		}

        public void SetConnectPending(bool aa) {
			isConnectPending = aa;
			if (aa && autoReconnect) {
				TaskHelper.FireAndForget(StartReadingAsync(false));
			}

			bool ab = connectionState == 2;
			if (ab) {
				connection.SetNeedsFlush(aa);
			}
		}

		public void SetSuspended(bool aa) {
			if (connectionState == 0 || connectionState == 3) {
				isSuspended = aa;
			} else {
				throw new MailException(211, "Action impossible in control's present state.");
			}
		}

		public bool IsSuspended() {
			return isSuspended;
		}

        public void SetUserAgent(string aa) {
			userAgent = aa;
		}

		public string GetUserAgent() {
			return userAgent;
		}

		public virtual string GetServiceName() {
			return serviceName;
		}
		public bool IsSessionAllowed() {
			return IsInternalSecurity() ? sessionAllowed : legacyResumeFlag;
		}

        public void SetSessionAllowed(bool aa) {
			if (IsInternalSecurity())
				sessionAllowed = aa;
			else
				legacyResumeFlag = aa;
		}

		public void CopySessionFlags(ProxyConnection aa) {
			legacyResumeFlag = aa.legacyResumeFlag;
			sessionAllowed = aa.sessionAllowed;
		}

		public bool IsVerified() {
			return verifiedFlag;
		}

        public void SetVerified(bool aa) {
			verifiedFlag = aa;
		}

		public virtual void SetTlsVersion(int aa) {
			if (connectionState == 1 || connectionState == 2) {
				throw new MailException(212, "Action impossible while connected.");
			}

			if (aa != tlsVersion) {
				tlsVersion = aa;
				RefreshSettings();
			}
		}
		public virtual int GetTlsVersion() {
			return tlsVersion;
		}

		public bool IsVersionSet() {
			return tlsVersion != 3;
		}

        public void SetVersionEnabled(bool aa) {
			if (IsVersionSet() != aa) {
				SetTlsVersion(aa ? retryCount : 3);
			}
		}

		internal virtual void UpdateEffectiveVersion() {
			effectiveVersion = ((tlsVersion == 0) ? 1 : tlsVersion);
		}

		public bool IsCheckEnabled() {
			return useSessionCache;
		}

        public void SetCheckEnabled(bool aa) {
			useSessionCache = aa;
		}

		public bool IsKeyUpdateAllowed() {
			return keyUpdateFlag;
		}

        public void SetKeyUpdateAllowed(bool aa) {
			keyUpdateFlag = aa;
		}

        public void SetSslEnabled(bool aa) {
			sslEnabledFlag = aa;
		}

		public bool IsSslEnabled() {
			return sslEnabledFlag;
		}

		public bool IsCompressed() {
			return compressionFlag;
		}

        public void SetCompressed(bool aa) {
			compressionFlag = aa;
		}

		public virtual void SetClientCertificate(CertificateHandle2 aa) {
			clientCertificate = aa;
		}

		public virtual CertificateHandle2 GetClientCertificate() {
			return clientCertificate;
		}

		public CertificateHandle2 GetCertificate() {
			return clientCertificate;
		}

		public virtual CertificateHandle2 GetServerCertificate() {
			return sslCertificate;
		}

		public int GetSslProvider() {
			return sslProvider;
		}
		public void SetSslProvider(int aa) {
			if (aa == sslProvider)
				return;
			
			if (!Defaults.UsePlatformSecurity && aa == 1)
				throw new MailException(202, "The value set for SSLProvider is not compatible with the value set for UseInternalSecurityAPI");
					
			if (aa < 0 || aa > 2)
				throw new MailException(202, "Invalid value for SSLProvider");
				
			sslProvider = aa;
		}

		public virtual void SetSslCertificate(CertificateHandle2 aa) {
			if (aa != null) {
				if (!aa.HasPrivateKey()) {
					throw new MailException(223, "SSLCert must have a private key.");
				}

				if (aa.IsPkcs11()) {
					throw new MailException(702, "PKCS11 certificates are not yet supported for this operation.");
				}

				if (!aa.HasEncodedData() && aa.GetHandle() == IntPtr.Zero) {
					throw new MailException(281, "SSLCert must have an X509 certificate.");
				}
			}

			sslCertificate = aa;
		}

		public void SetProviderName(string aa) {
			providerName = StringUtil.SafeTrim(aa);
		}

		public string GetProviderName() {
			if (providerName.Equals("*")) {
				return "Microsoft Unified Security Protocol Provider";
			} else
				return providerName;
		}

		public void SetProvider(string aa) {
			if (StringUtil.EqualsIgnoreCase(aa, "Internal")) {
				Defaults.UsePlatformSecurity = false;
			} else if (StringUtil.EqualsIgnoreCase(aa, "InternalThisInstance")) {
				this.SetInternalSecurity(true);
			} else {
				Defaults.UsePlatformSecurity = true;
				SetProviderName(aa);
			}
		}

		public string GetProviderOrInternal() {
			if (IsInternalSecurity())
				return "Internal";
			else
				return GetProviderName();
		}

		public void SetAutomatic(bool aa) {
			isAutomatic = aa;
		}

		public bool IsAutomatic() {
			return isAutomatic;
		}

		public virtual void OnTrustChanged(bool aa) {
		}

		public virtual bool HasNoSession() {
			return false;
		}

		public virtual CertificateHandle2 GetLocalCertificate() {
			return localCertificate;
		}
		public void SetFragmentSize(int aa) {
			fragmentSize = aa;
		}

		public int GetFragmentSize() {
			return fragmentSize;
		}

		public string GetAllowedHosts() {
			return allowedHosts;
		}

		public void SetAllowedHosts(string aa) {
			allowedHosts = aa;
		}

		public void SetProtocolFlags(int aa) {
			if ((aa & (4096 | 8192)) == (4096 | 8192))
				optionFlags |= 2;
			else
				optionFlags = (optionFlags & ~2);
			protocolFlags = aa;
		}

		public int GetProtocolFlags() {
			return protocolFlags;
		}

		public void SetMinVersion(int aa) {
			minVersion = aa;
		}

		public int GetMinVersion() {
			return minVersion;
		}

		public static bool IsCryptoAvailable() {
			try {
				return CFLib.IsCFAvailable();
			}
			catch (System.Exception) {
				return false;
			}
		}

		public static void LookupMacProxy(string aa, ref string ab, ref int ac) {
			try {
				CFLib.GetMacProxy(aa, ref ab, ref ac);
			}
			catch (System.Exception) {
			}
		}

		public static bool TryParseKeyLength(string aa, ref uint ab) {
			return NativeInterop.TranslateCipher(aa, ref ab);
		}
		public void SetCertValidator(ICertificateValidator aa) {
			certValidator = aa;
		}

		public virtual void SetSocket(Socket aa) {
			if (connectionState != 0) {
				throw new MailException(211, "Action impossible in control's present state.");
			}

			connection.ReplaceSocket(aa);
		}

		public virtual FirewallSettings GetProxySettings() {
			return proxy;
		}

		public virtual void SetProxySettings(FirewallSettings aa) {
			if (connectionState == 0 || connectionState == 3) {
				if (aa != null) {
					try {
						proxy = (FirewallSettings)aa.Clone();
					}
					catch (System.Exception) {
						proxy = aa;
					}

					proxy.SetConnected(false);
				} else {
					proxy = null;
				}
			} else {
				throw new MailException(211, "Action impossible in control's present state.");
			}
		}

		public byte[] GetOutputBuffer() {
			return outputBuffer;
		}
		public void SetOutputBuffer(byte[] aa, int ab, int ac) {
			if (connectionState == 0 || connectionState == 3) {
				if (aa == null) {
					outputBuffer = Defaults.EmptyBytes;
				} else {
					outputBuffer = new byte[ac];
					Array.Copy(aa, ab, outputBuffer, 0, ac);
				}
			} else {
				throw new MailException(211, "Action impossible in control's present state.");
			}
		}

		public void SetOutputData(byte[] aa) {
			SetOutputBuffer(aa, 0, aa == null ? 0 : aa.Length);
		}
		public virtual void SetLocalHost(string aa) {
			if (connectionState == 0 || connectionState == 3) {
				localHost = aa;
				connection.SetLocalHost(StringUtil.SafeTrim(aa));
			} else {
				string ac = "Cannot change the LocalHost at this time. A connection is in progress.";
				throw new MailException(107, ac);
			}
		}

		public virtual string GetLocalHost() {
			return connectionState == 2 && localHost.Length > 0 ? localHost : connection.GetLocalAddress();
		}

		public virtual void SetLocalPort(int aa) {
			if (connectionState == 0 || connectionState == 3) {
				connection.SetLocalPort(aa);
			} else {
				string ac = "Cannot change the LocalPort at this time. A connection is in progress.";
				throw new MailException(106, ac);
			}
		}

		public virtual int GetLocalPort() {
			return connectionState == 2 && localPort != 0 ? localPort : connection.GetLocalPort();
		}
		public virtual void SetRemoteHost(string aa) {
			if (connectionState == 0 || connectionState == 3) {
				remoteHost = StringUtil.SafeTrim(aa);
			} else {
				string ac = "Cannot change the RemoteHost at this time. A connection is in progress.";
				throw new MailException(101, ac);
			}
		}

		public virtual string GetRemoteHost() {
			return remoteHost;
		}

		public string GetRemoteAddress() {
			try {
				if (connection != null) {
					return connection.GetRemoteAddress();
				}
			}
			catch (System.Exception) {
			}
			return "";
		}
		public void SetRemotePort(int aa) {
			if (connectionState == 0 || connectionState == 3) {
				remotePort = aa;
			} else {
				string ac = "Cannot change the RemotePort at this time. A connection is in progress.";
				throw new MailException(100, ac);
			}
		}

		public virtual int GetRemotePort() {
			return remotePort;
		}

		internal override void ResetSession() {
			base.ResetSession();
			handshakeCount = 0;
		}

		private void ApplyProxyFromEnvironment() {
			PathStep aa;
			string ab, ac;
			int ad, ae;
			if (Defaults.IsMacPlatform()) {
				if (IsCryptoAvailable()) {
					string ah = "";
					int ai = -1;
					LookupMacProxy("https://" + remoteHost, ref ah, ref ai);
					if (ah.Length > 0 && ai > -1) {
						proxy.SetHost(ah);
						proxy.SetPort(ai);
						proxy.SetFirewallType(1);
						return;
					}

					LookupMacProxy("socks://" + remoteHost + ":" + remotePort.ToString(), ref ah, ref ai);
					if (ah.Length > 0 && ai > -1) {
						proxy.SetHost(ah);
						proxy.SetPort(ai);
						proxy.SetFirewallType(3);
						return;
					}
				}
			}

			if (!ProxyCredential.ReadProxyEnabled(useSystemProxy)) {
				return;
			}

			aa = new PathStep(ProxyCredential.ReadProxyServer(useSystemProxy), ";");
			ab = "";
			ac = "";
			ad = -1;
			ae = -1;

			while (aa.HasMoreTokens()) {
				string am = aa.NextToken();
				int an = am.IndexOf("=", StringComparison.Ordinal);
				int ao = am.IndexOf(":", StringComparison.Ordinal);

				if (an > -1 && ao > -1 && am.StartsWith("socks=", StringComparison.Ordinal)) {
					ab = StringUtil.SubstringRange(am, an + 1, ao);
					ad = int.Parse(StringUtil.SubstringFrom(am, ao + 1).Trim());
				}
				else if (an > -1 && ao > -1 && am.StartsWith("https=", StringComparison.Ordinal)) {
					ac = StringUtil.SubstringRange(am, an + 1, ao);
					ae = int.Parse(StringUtil.SubstringFrom(am, ao + 1).Trim());
				}
			}

			if (ac.Length > 0 && ae > -1) {
				proxy.SetHost(ac);
				proxy.SetPort(ae);
				proxy.SetFirewallType(1);
			}
			else if (ab.Length > 0 && ad > -1) {
				proxy.SetHost(ab);
				proxy.SetPort(ad);
				proxy.SetFirewallType(3);
			}
		}
		public void SetLoggingEnabled(bool aa) {
			isTraceEnabled = aa;
		}
		public bool IsClosed() {
			return connectionState == 0;
		}

		public virtual bool IsConnected() {
			return connectionState == 2;
		}

		public bool IsDisconnecting() {
			return connectionState == 3;
		}
	}
}
