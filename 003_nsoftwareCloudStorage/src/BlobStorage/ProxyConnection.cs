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
		byte[] recvBuffer = Defaults.bbw;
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
		private byte[] outputBuffer = Defaults.bbw;
		private bool isRenegotiating = false;
		private byte[] inputBuffer = Defaults.bbw;
		private HandshakeState handshakeState = new HandshakeState();


		private string userAgent = "";



		private ByteBuffer2 sendQueue = new ByteBuffer2();
		private ByteBuffer2 recvQueue = new ByteBuffer2();
		private int writeOffset = 0;
		private int readOffset = 0;
		private bool isClosing = false;
		byte[] tempBuffer = Defaults.bbw;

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


		
		// the certificate the server presented on the last connection (the components' SSLServerCert)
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
		byte[] masterSecret = Defaults.bbw;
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
			recvBuffer = Defaults.bbw;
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
			outputBuffer = Defaults.bbw;
			isRenegotiating = false;
			inputBuffer = Defaults.bbw;
			handshakeState = new HandshakeState();

			userAgent = "";

			sendQueue = new ByteBuffer2();
			recvQueue = new ByteBuffer2();
			writeOffset = 0;
			readOffset = 0;
			isClosing = false;
			tempBuffer = Defaults.bbw;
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
					TaskHelper.a(ConnectInternalAsync(false, false));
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
				TaskHelper.a(StartReadingAsync(false));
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
					outputBuffer = Defaults.bbw;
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
				else if (an == -1 && ao > -1) {
					ac = StringUtil.SubstringRange(am, 0, ao);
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

		// --- the members the other pieces of ProxyConnection, TransferClient and the connection call
		public virtual void FireSSLStatus(string message)
		{
			if (eventSink != null) eventSink.FireSSLStatus(message);
		}

		public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			localCertificate = new CertificateHandle2(certEncoded);
			if (eventSink != null) eventSink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}


		// the token the connection's waits are cancelled by
		private CancellationTokenSource cancelSource = new CancellationTokenSource();
		internal CancellationToken bbu { get { return cancelSource.Token; } }

		// SOCKS error texts: SOCKS5 reply codes 0-8 and SOCKS4 reply codes 90-93
		internal static string[] bnn = new string[] { "Succeeded", "General SOCKS server failure", "Connection not allowed by ruleset", "Network unreachable", "Host unreachable", "Connection refused", "TTL expired", "Command not supported", "Address type not supported" };
		internal static string[] bno = new string[] { "Request granted", "Request rejected or failed", "Request rejected because SOCKS server cannot connect to identd on the client", "Request rejected because the client program and identd report different user-ids" };

		private int optionFlags = 0;
		private bool useHttpPolicyFileMethod = false;

		// the options this level knows (ParseStateMachine); the others go to ExpectClient
		protected internal override Task<string> HandleOptionAsync(ConfigEntry2 option)
		{
			ParseStateMachine stateMachine = new ParseStateMachine();
			stateMachine.Owner = this;
			stateMachine.Request = option;
			stateMachine.Builder = AsyncTaskMethodBuilder<string>.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		private Task<string> ConfigAsync(ConfigEntry2 option)
		{
			return base.HandleOptionAsync(option);
		}

		private sealed partial class ParseStateMachine
		{
			public int State;
			public AsyncTaskMethodBuilder<string> Builder;
			public ProxyConnection Owner;
			public ConfigEntry2 Request;
			private TaskAwaiter<string> pendingAwaiter;
			private string resultText;
			private ISocketTransport boundBuffer;
			private System.Collections.Hashtable connectionInfo;
		}

		// wait (within the timeout) while the connection is up, so a disconnect can complete
		internal Task NegotiateAsync()
		{
			NegotiateStateMachine stateMachine = new NegotiateStateMachine();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		// start TLS on the connected socket within timeout seconds
		internal Task WriteAsync(int timeout)
		{
			StartSslMachine stateMachine = new StartSslMachine();
			stateMachine.Owner = this;
			stateMachine.TimeoutMs = timeout;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		internal Task CloseAsync()
		{
			return DisconnectAsync();
		}

		// whether the project's own TLS is used (SSLProvider 2, or 0 with the platform's not chosen)
		public bool IsInternalSecurity()
		{
			return sslProvider == 2 || (sslProvider == 0 && !(Defaults.UsePlatformSecurity && Defaults.A()));
		}

		public void SetInternalSecurity(bool value)
		{
			sslProvider = value ? 2 : 1;
		}

		private void RefreshSettings()
		{
			UpdateEffectiveVersion();
		}

		// the receive side: accept data (or stop), the end-of-line bytes, the maximum line length
		internal async Task Rs(bool accept)
		{
			isEnabled = accept;
			if (connectionState != 2 && connectionState != 1) return;
			if (accept)
			{
				AcceptStateMachine stateMachine = new AcceptStateMachine();
				stateMachine.Owner = this;
				stateMachine.Builder = AsyncTaskMethodBuilder.Create();
				stateMachine.State = -1;
				stateMachine.Builder.Start(ref stateMachine);
				await stateMachine.Builder.Task;
			}
			else
			{
				await connection.SetReceivingAsync(false);
			}
		}

		internal bool Ep()
		{
			return isEnabled;
		}

		internal void RT(byte[] eol)
		{
			connection.SetEol(eol ?? Defaults.bbw);
		}

		internal byte[] EI()
		{
			return connection.GetEol();
		}

		internal void dN(int length)
		{
			SetMaxLineLength(length);
		}

		public int GetMaxLineLength()
		{
			return bufferSize;
		}

		public void SetMaxLineLength(int value)
		{
			if (value < 0) throw new MailException(202, "Invalid MaxLineLength.");
			bufferSize = value;
		}

		private Task StartReadingAsync(bool pause)
		{
			connection.SetSingleLine(isConnectPending);
			if (!pause && connectionState == 2) return connection.SetReceivingAsync(isEnabled);
			return Task.CompletedTask;
		}

		private Task ProcessIncomingAsync(int count)
		{
			return connection.FlushAsync();
		}

		// the socket options, kept by the connection
		public bool GetTcpNoDelay() { return ((BufferedSocketChannel)connection).GetTcpNoDelay(); }
		public void SetTcpNoDelay(bool value) { ((BufferedSocketChannel)connection).SetTcpNoDelay(value); }
		public int GetInBufferSize() { return ((TcpClientConnection)connection).GetReceiveBufferSize(); }
		public void SetInBufferSize(int value) { ((TcpClientConnection)connection).SetReceiveBufferSize(value); }
		public int GetOutBufferSize() { return ((TcpClientConnection)connection).GetSendBufferSize(); }
		public void SetOutBufferSize(int value) { ((TcpClientConnection)connection).SetSendBufferSize(value); }
		public bool GetTcpKeepAlive() { return ((TcpClientConnection)connection).IsKeepAliveEnabled(); }
		public void SetTcpKeepAlive(bool value) { ((TcpClientConnection)connection).SetKeepAlive(value); }
		public int GetKeepAliveTime() { return ((TcpClientConnection)connection).GetKeepAliveTime(); }
		public void SetKeepAliveTime(int value) { ((TcpClientConnection)connection).SetKeepAliveTime(value); }
		public int GetKeepAliveInterval() { return ((TcpClientConnection)connection).GetKeepAliveInterval(); }
		public void SetKeepAliveInterval(int value) { ((TcpClientConnection)connection).SetKeepAliveInterval(value); }
		public bool GetLinger() { return ((TcpClientConnection)connection).IsLingerEnabled(); }
		public void SetLinger(bool value) { ((TcpClientConnection)connection).SetLinger(value); }
		public int GetLingerTime() { return ((TcpClientConnection)connection).GetLingerTime(); }
		public void SetLingerTime(int value) { ((TcpClientConnection)connection).SetLingerTime(value); }
		public long GetMaxTransferRate() { return connection.GetMaxTransferRate(); }
		public void SetMaxTransferRate(long value) { connection.SetMaxTransferRate(value); }
		public bool GetUseHttpPolicyFileMethod() { return useHttpPolicyFileMethod; }
		public void SetUseHttpPolicyFileMethod(bool value) { useHttpPolicyFileMethod = value; }

		// the events of the connection, to the owner (ITransferEvents) and to the subclasses
		public virtual void FireLog(int level, string message, string logType)
		{
		}

		internal virtual async Task dF(MailException error)
		{
			if (error != null && connectionState == 1) connectionState = 0;
			h(error == null ? "Connected." : "Connect failed.", error);
			if (owner != null) owner.OnConnected(error == null ? 0 : error.GetCode(), error == null ? "OK" : error.GetMessage());
		}

		internal virtual async Task dh(MailException error)
		{
			connectionState = 0;
			if (owner != null) owner.OnDisconnected(error == null ? 0 : error.GetCode(), error == null ? "OK" : error.GetMessage());
		}

		internal void h(string connectionEvent, MailException error)
		{
			if (owner != null) owner.OnConnectionStatus(connectionEvent, error == null ? 0 : error.GetCode(), error == null ? "OK" : error.GetMessage());
		}

		// an error of any kind left pending, as a MailException; null clears the pending error
		internal void V(Exception error)
		{
			if (error == null)
			{
				lock (t) heldError = null;
				return;
			}
			base.KeepError(error as MailException ?? new MailException(error));
		}


		// whether the connection goes through a firewall (proxy)
		internal bool EU()
		{
			return proxy != null && proxy.GetFirewallType() != 0 && proxy.GetEnabled();
		}

		// connected: the connection is up for sending and reading
		private void gV()
		{
			localHost = connection.GetLocalAddress();
			localPort = connection.GetLocalPort();
			connectionState = 2;
		}

		// before TLS starts: the security info of a previous session is gone
		private void gr()
		{
			tlsExtensions = "";
		}

		private Task gQ()
		{
			return connection.ReleaseTransformAsync();
		}

		// the TLS provider settings of all connections
		internal static void Q(bool internalSecurity, string cipherSuites)
		{
			if (!internalSecurity && !Defaults.A()) throw new MailException(702, "The platform security API is not available on this system.");
		}

		// the TLS session's call (SslConnection): the negotiation ended, error null where it succeeded
		internal void dT(MailException error)
		{
			if (error == null)
			{
				handshakeCount = 3;
			}
			else
			{
				V(error);
				TaskHelper.a(connection.RunSessionAsync(false, false));
			}
			ThreadUtil.PulseAll(t);
		}

		// the channel's calls: the socket is up or ended, data came in, the socket can be written again
		internal Task ConnectionOpenedAsync()
		{
			ConnectionLoop stateMachine = new ConnectionLoop();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		internal Task ConnectionEndedAsync(MailException error)
		{
			return CompleteConnectAsync(error);
		}

		internal Task ReceiveDataAsync(byte[] data, bool endOfLine)
		{
			SetInputCount(InputCount + data.Length);
			return WriteLoopAsync(data, endOfLine);
		}

		internal async Task ReadyToSendAsync()
		{
			if (owner != null) owner.OnReadyToSend();
		}

		// data in: to the owner's DataIn (TransferClient reads lines and transfers from it)
		public virtual async Task UploadDataAsync(byte[] data, bool endOfLine)
		{
			if (owner != null) owner.OnDataIn(data, endOfLine);
		}

		private async Task K(byte[] data, bool endOfLine)
		{
			await UploadDataAsync(data, endOfLine);
		}

		private Task X(byte[] data, bool endOfLine)
		{
			return WriteLoopAsync(data, endOfLine);
		}

		// record mode (lastError bytes a record): data waits in inboundRecords until a record is whole
		private async Task d(byte[] data, int offset, int count, bool endOfLine)
		{
			if (count > 0) inboundRecords.AppendOrAssignRange(data, offset, count);
			while (lastError > 0 && inboundRecords.GetLength() >= lastError)
			{
				byte[] record = inboundRecords.GetRange(0, lastError);
				inboundRecords.RemoveRange(0, lastError);
				await K(record, true);
			}
			if (lastError == 0 && inboundRecords.GetLength() > 0)
			{
				byte[] rest = inboundRecords.ToArray();
				inboundRecords.Reset();
				await K(rest, endOfLine);
			}
		}

		private async Task dR(int recordLength)
		{
			lastError = recordLength;
		}

		// data out: sent data is reported to TransferClient's transfer count
		public virtual async Task ReportChunkAsync(int count, byte[] data)
		{
		}

		internal virtual async Task SendChunkAsync(byte[] data, int mode)
		{
			await l(data, 0, data.Length, mode);
		}

		internal async Task l(byte[] data, int offset, int count, int mode)
		{
			if (connectionState != 2) throw new MailException(1117, "Action impossible while not connected.");
			bool restoreTimeout = Timeout > 0 && StartTicks == 0L;
			if (restoreTimeout) ResetSession();
			try
			{
				await connection.SendAllAsync(data, offset, count, mode);
			}
			finally
			{
				if (restoreTimeout)
				{
					StartTicks = 0L;
					if (SynchronizeEvents) ((ExpectClient)this).Release();
				}
			}
		}

		private Task f(byte[] data, int offset, int count)
		{
			return l(data, offset, count, 2);
		}

		private Task Rz(byte[] data)
		{
			return l(data, 0, data.Length, 2);
		}

		// raw bytes to the socket (the firewall negotiation, before the connection is up)
		internal Task OF(byte[] data)
		{
			return connection.SendAllAsync(data, 0, data.Length);
		}

		// the rest of an HTTP CONNECT request: the host, the user agent and the blank line's start
		private string EY()
		{
			string headers = "Host: " + remoteHost + ":" + remotePort.ToString() + "\r\n";
			if (userAgent.Length > 0) headers += "User-Agent: " + userAgent + "\r\n";
			return headers;
		}

		// the firewall negotiation: the data the firewall answers with waits in recvQueue
		private void ON(byte[] data)
		{
			recvQueue.AppendOrAssign(data);
		}

		// HTTP tunnel: the reply's header block came whole (end of line set to the blank line)
		private async Task y(byte[] data, bool endOfLine)
		{
			if (!endOfLine) return;
			string reply = ByteSlicer.GetDefaultString(data, 0, data.Length);
			int lineEnd = reply.IndexOf("\r\n", StringComparison.Ordinal);
			string statusLine = lineEnd < 0 ? reply : reply.Substring(0, lineEnd);
			string[] parts = statusLine.Split(' ');
			if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal) || !parts[1].StartsWith("2", StringComparison.Ordinal))
			{
				throw new MailException(118, "Firewall error. " + statusLine);
			}
			connection.SetSingleLine(isRenegotiating);
			connection.SetEol(inputBuffer ?? Defaults.bbw);
			await FirewallCompleteAsync();
		}

		// the NTLM/Negotiate tunnels (4, 5, 8) send and read as the HTTP tunnel does
		private Task EN() { return SendProxyConnectAsync(); }
		private Task Es() { return SendProxyConnectAsync(); }

		private async Task k(byte[] data, bool endOfLine)
		{
			connection.SetEol(Defaults.BlankLineBytes);
			await y(data, endOfLine);
		}

		private Task s(byte[] data, bool endOfLine)
		{
			return k(data, endOfLine);
		}

		// SOCKS4: the request with the address; SOCKS4a: with the host name
		private async Task EL()
		{
			System.Net.IPAddress address = ThreadUtil.ResolveAddress(remoteHost, false);
			byte[] ip = address.GetAddressBytes();
			if (ip.Length != 4) throw new MailException(118, "Firewall error. SOCKS4 needs an IPv4 address.");
			byte[] user = ByteSlicer.GetDefaultBytes(proxy.GetUser());
			byte[] request = new byte[9 + user.Length];
			request[0] = 4;
			request[1] = 1;
			request[2] = (byte)(remotePort >> 8);
			request[3] = (byte)(remotePort & 255);
			Array.Copy(ip, 0, request, 4, 4);
			Array.Copy(user, 0, request, 8, user.Length);
			request[8 + user.Length] = 0;
			await OF(request);
		}

		private Task EW()
		{
			Socks4ConnectSender stateMachine = new Socks4ConnectSender();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		// the 8-byte SOCKS4 reply
		private async Task n(byte[] data, bool endOfLine)
		{
			if (recvQueue.GetLength() < 8) return;
			byte[] reply = recvQueue.GetRange(0, 8);
			recvQueue.Reset();
			connection.SetRecordLength(0);
			connection.SetSingleLine(isRenegotiating);
			connection.SetEol(inputBuffer ?? Defaults.bbw);
			ReplyErrorReporter stateMachine = new ReplyErrorReporter();
			stateMachine.Owner = this;
			stateMachine.Reply = reply;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			await stateMachine.Builder.Task;
		}

		private sealed partial class ReplyErrorReporter
		{
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ProxyConnection Owner;
			public byte[] Reply;
			private string ErrorText;
			private Exception CaughtError;
			private TaskAwaiter Awaiter;
		}

		// SOCKS5: the greeting, the user/password request, the connect request and the replies
		private Task EZ()
		{
			GreetingSender stateMachine = new GreetingSender();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		private Task gp()
		{
			AuthRequestSender stateMachine = new AuthRequestSender();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		private Task gI()
		{
			// the connect reply's first five bytes: version, reply code, reserved, address type, address start
			connection.SetRecordLength(5);
			DomainConnectSender stateMachine = new DomainConnectSender();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		private Task gg()
		{
			BindSender stateMachine = new BindSender();
			stateMachine.Owner = this;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		private Task gE()
		{
			return EZ();
		}

		private async Task v(byte[] data, bool endOfLine)
		{
			byte[] reply = recvQueue.ToArray();
			recvQueue.Reset();
			if (sendState == 4)
			{
				connection.SetRecordLength(0);
				connection.SetSingleLine(isRenegotiating);
				connection.SetEol(inputBuffer ?? Defaults.bbw);
			}
			bool addressRead = sendState == 4;
			AuthNegotiator stateMachine = new AuthNegotiator();
			stateMachine.Owner = this;
			stateMachine.ReplyBytes = reply;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			await stateMachine.Builder.Task;
			// a CONNECT is through once the bound address of its reply is read
			if (addressRead && !isSuspended && connectionState == 1)
			{
				await FirewallCompleteAsync();
			}
		}

		// the connect reply's address: its type and first byte came; the rest (and the port) follows
		private void m(byte addressType, byte first)
		{
			sendState = 4;
			switch (addressType)
			{
				case 1:
					serverName = (first & 255).ToString() + ".";
					connection.SetRecordLength(5);
					break;
				case 3:
					serverName = "";
					connection.SetRecordLength((first & 255) + 2);
					break;
				default:
					serverName = StringUtil.ToHexByte(first) + ":";
					connection.SetRecordLength(17);
					break;
			}
		}

		private Task dv(byte[] addressBytes)
		{
			ReplyAddressReader stateMachine = new ReplyAddressReader();
			stateMachine.Owner = this;
			stateMachine.AddressBytes = addressBytes;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			stateMachine.Builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		// a SOCKS5 address: type 1 (IPv4), 4 (IPv6) or 3 (length and name); empty: 0.0.0.0
		private byte[] dx(string host)
		{
			System.Net.IPAddress address;
			if (host.Length == 0) return new byte[] { 1, 0, 0, 0, 0 };
			if (System.Net.IPAddress.TryParse(host, out address))
			{
				byte[] ip = address.GetAddressBytes();
				byte[] result = new byte[ip.Length + 1];
				result[0] = (byte)(ip.Length == 4 ? 1 : 4);
				Array.Copy(ip, 0, result, 1, ip.Length);
				return result;
			}
			byte[] name = ByteSlicer.GetDefaultBytes(host);
			byte[] named = new byte[name.Length + 2];
			named[0] = 3;
			named[1] = (byte)name.Length;
			Array.Copy(name, 0, named, 2, name.Length);
			return named;
		}

		private sealed partial class AcceptStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				int num = State;
				try
				{
					TaskAwaiter awaiter;
					if (num == 0)
					{
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter);
						State = num = -1;
					}
					else
					{
						Owner.isEnabled = true;
						awaiter = Owner.connection.SetReceivingAsync(true).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							State = num = 0;
							Awaiter = awaiter;
							AcceptStateMachine stateMachine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
							return;
						}
					}
					awaiter.GetResult();
				}
				catch (Exception exception)
				{
					State = -2;
					Builder.SetException(exception);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}
		}
	}
}
