using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
	// The core of the async TLS engine (the pieces of this class hold its messages): its settings, the
	// IAsyncStreamReader members the transport (BufferedSocketChannel, ProxyConnection) drives it by, the
	// record layer's output and the events, as TlsConnection (Transport.cs) has them for the sync transport.
	internal sealed partial class ClientHandshake : IAsyncStreamReader
	{
		// ---- settings (IPPortTransmitter.SetupSslAsync and the IAsyncStreamReader setters)
		private bool isClient;
		private int protocolMask = 0;
		private bool verifyPeers = false;
		private bool resumptionEnabled = false;
		private bool allowRenegotiation = false;
		private bool returnChainInfo = false;
		private string pskIdentity = "";
		private string certificateName = "";
		private string caCertificatePath = "";
		private object credentials = null;
		private ICertificateValidator logSink = null;
		private ISslEvents events = null;
		private CertificateHandle2 ecCurveParams = null;
		private string alpnProtocolList = "";
		private RenegotiationInfo secureRenegotiation = new RenegotiationInfo();
		private string signatureHashList = "";
		private string cipherSuiteList = "";
		private string signatureAlgorithmsText = "";
		private string supportedGroupsText = "";
		private string offeredGroupNames = "";
		private byte[] maxFragmentData = null;
		private byte[] emptyKey = null;
		private int ccd = 0;
		private string cdf = "";
		private bool cce = false;
		private string keyLogFile = "";
		private bool isLogging = false;
		private bool isRecordLogging = false;
		private bool allowWeakDh = false;
		private bool requireClientCertificate = false;
		private string ccb = "*";
		private bool cci = false;
		private int cby = 0;
		private string allowedCipherSuites = "*";
		private bool cipherSuitePolicy = false;
		private bool clientAuthEnabled = false;
		private object cco = null;
		private object cdo = null;

		// ---- the connection
		private IUploadSession cdl = null;
		private Hashtable cdg = new Hashtable();
		internal MailException cdk = null;
		private SemaphoreSlim handshakeLock = new SemaphoreSlim(1, 1);
		private SemaphoreSlim receiveLock = new SemaphoreSlim(1, 1);
		private SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
		private MessageBuffer outputBatch = null;
		private byte[] pendingInput = null;
		private byte[] cbq = null;
		private byte[] ccc = null;
		private byte[] appData = null;

		// ---- the handshake
		private int handshakeStage = 0;
		private TlsContext activeState = null;
		private TlsContext currentSession = null;
		private MessageBuffer handshakeMessages = null;
		private byte[] serverRandomBuffer = null;
		private int[] cipherSuites = new int[0];
		private ArrayList namedGroupIds = new ArrayList();
		private ArrayList keyExchanges = new ArrayList();
		private ArrayList supportedVersions = new ArrayList();
		private bool ccr = false;
		private bool isVersionSupported = false;
		private bool requestClientCert = false;
		private bool useExtendedMasterSecret = false;
		private bool sendHeartbeatExtension = false;
		private bool sendMaxFragment = false;
		private string selectedAlpn = "";
		private byte[] heartbeatExtensionData = Defaults.bbw;
		private byte[] cdj = Defaults.bbw;
		private int cdb = -1;
		private byte[] clientHandshakeTrafficSecret = null;
		private byte[] serverHandshakeTrafficSecret = null;
		private HttpProxySettings serverNameIndication = null;
		private HttpProxySettings recordCache = null;
		private byte[] resumptionContext = Defaults.bbw;
		private byte[] resumptionNonce = Defaults.bbw;
		private byte[] pskBinder = Defaults.bbw;
		private long ticketAgeMillis = 0;

		public ClientHandshake(bool client, int flags)
		{
			this.isClient = client;
			this.ccd = flags;
		}

		// ---- the settings IPPortTransmitter.SetupSslAsync gives the engine
		internal void T(bool value) { this.cce = value; }
		internal void y(string value) { this.signatureHashList = value ?? ""; }
		internal void P(string value) { this.cipherSuiteList = value ?? ""; }
		internal void k(string value) { this.signatureAlgorithmsText = value ?? ""; }
		internal void n(string value) { this.offeredGroupNames = value ?? ""; }
		internal void m(string value) { this.supportedGroupsText = value ?? ""; }
		internal void J(string value) { this.alpnProtocolList = value ?? ""; }
		internal void Ta(string value) { this.keyLogFile = value ?? ""; }
		internal void U(bool value) { this.resumptionEnabled = value; }
		internal void o(byte[] value) { this.maxFragmentData = value; this.sendMaxFragment = value != null; }
		internal void Z(string value) { this.cdf = value ?? ""; }
		internal void Q(byte[] value) { this.emptyKey = value; }
		internal void G(string value) { this.cipherSuiteList = value ?? ""; }
		internal void W(RenegotiationInfo value) { this.secureRenegotiation = value ?? new RenegotiationInfo(); }
		internal void a(bool value) { this.allowWeakDh = value; }
		internal void bq(string value) { this.caCertificatePath = value ?? ""; }
		internal void r(string value) { this.certificateName = value ?? ""; }

		// the negotiated ALPN protocol
		internal string I() { return this.selectedAlpn; }

		// ---- IAsyncStreamReader
		public void SetCertificateName(string name) { this.certificateName = name ?? ""; }
		public void SetTargetHost(string host) { this.pskIdentity = host ?? ""; }
		public void SetVerifyCertificate(bool verify) { this.verifyPeers = verify; }
		public void SetClientCertificate(CertificateHandle2 certificate) { this.ecCurveParams = certificate; }
		public void SetCredentials(object value) { this.credentials = value; this.serverNameIndication = value as HttpProxySettings; }
		public object GetCredentials() { return this.serverNameIndication; }
		public object GetSecurityContext() { return this.activeState; }
		public Hashtable GetConnectionInfo() { return this.cdg; }
		public void SetProtocols(int protocols) { this.protocolMask = protocols; }
		public void SetLogSink(ICertificateValidator sink) { this.logSink = sink; }
		public void SetResumeSession(bool resume) { this.resumptionEnabled = resume; }
		public void SetReturnChainInfo(bool returnChain) { this.returnChainInfo = returnChain; }
		public void SetCaCertificatePath(string path) { this.caCertificatePath = path ?? ""; }
		public void SetAllowRenegotiation(bool allow) { this.allowRenegotiation = allow; }

		public void SetStatusListener(object listener)
		{
			this.events = listener as ISslEvents;
		}

		public async Task OpenAsync(IUploadSession session)
		{
			await ResetAsync(session);
		}

		// data received from the peer: its records
		public async Task SendPlainAsync(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return;
			}
			await this.receiveLock.WaitAsync();
			try
			{
				int pendingLength = this.pendingInput == null ? 0 : this.pendingInput.Length;
				MessageBuffer input = new MessageBuffer(pendingLength + count);
				if (pendingLength > 0)
				{
					input.T(this.pendingInput);
				}
				input.T(buffer, offset, count);
				this.pendingInput = null;
				await ProcessFragmentsAsync(input);
			}
			catch (Exception ex)
			{
				await TP(ex);
				if (ex is MailException) throw;
				throw new MailException(ex);
			}
			finally
			{
				this.receiveLock.Release();
			}
			if (this.handshakeStage == 20 && this.cdl != null)
			{
				this.cdl.Shutdown(true);
			}
		}

		// application data to send to the peer
		public async Task EncryptAndSendAsync(byte[] buffer, int offset, int count, int flags)
		{
			await this.sendLock.WaitAsync();
			try
			{
				if (this.handshakeStage == 20 && this.cdl != null)
				{
					await this.cdl.WriteFrameAsync(buffer, offset, count, flags, count);
					return;
				}
				if (this.handshakeStage != 10 && !this.requestClientCert)
				{
					throw new System.Net.Sockets.SocketException(10035);
				}
				while (count > 0)
				{
					int size = Math.Min(count, 16384);
					await B((byte)23, this.activeState.Version, new MessageBuffer(StringUtil.a(buffer, offset, size)));
					if (flags == 2 && this.cdl != null)
					{
						this.cdl.ForwardBytes(StringUtil.a(buffer, offset, size));
					}
					else if (flags == 3 && this.cdl != null)
					{
						this.cdl.ForwardBytes(null);
					}
					offset += size;
					count -= size;
				}
			}
			catch (Exception ex)
			{
				await TP(ex);
				if (ex is MailException) throw;
				throw new MailException(ex);
			}
			finally
			{
				this.sendLock.Release();
			}
		}

		// decrypted application data not taken yet
		public bool HasBufferedData()
		{
			return this.ccc != null && this.ccc.Length > 0;
		}

		public int ReadDecrypted(byte[] buffer, int offset, int count)
		{
			count = Math.Min(buffer.Length - offset, count);
			count = Math.Min(this.ccc.Length, count);
			Array.Copy(this.ccc, 0, buffer, offset, count);
			this.ccc = count < this.ccc.Length ? StringUtil.a(this.ccc, count, this.ccc.Length - count) : null;
			return count;
		}

		public async Task ShutdownAsync()
		{
			await ClearSessionAsync();
		}

		// ---- protocol versions of the protocol mask (SSL3 0x30, TLS1.0 0xC0, TLS1.1 0x300, TLS1.2 0xC00, TLS1.3 0x3000)
		private bool V() { return (this.protocolMask & 0x30) != 0; }
		private bool o() { return (this.protocolMask & 0xC0) != 0; }
		private bool G() { return (this.protocolMask & 0x300) != 0; }
		private bool r() { return (this.protocolMask & 0xC00) != 0; }
		private bool D() { return (this.protocolMask & 0x3000) != 0; }

		// renegotiation allowed
		private bool m() { return this.allowRenegotiation; }

		// the Finished received is the server's
		private bool c() { return this.isClient; }

		// ---- events
		private void Ty(string message)
		{
			if (this.events != null)
			{
				this.events.FireSSLStatus(message);
			}
		}

		// an error of the connection the owner hears of
		private void a(int code, string message)
		{
			if (this.cdl != null)
			{
				this.cdl.HandleError(new MailException(code, message));
			}
			Defaults handler = this.events as Defaults;
			if (handler != null)
			{
				handler.FireError(code, message);
			}
		}

		// the handshake failed: the owner hears of it, and the handshake is over
		private async Task TP(Exception failure)
		{
			MailException ex = failure as MailException ?? new MailException(failure);
			if (this.cdl != null)
			{
				this.cdl.HandleError(ex);
			}
			Defaults handler = this.events as Defaults;
			if (handler != null)
			{
				handler.FireError(ex.GetCode(), failure.Message);
			}
			if (this.handshakeStage != 10)
			{
				await Tk(ex);
			}
		}

		// the handshake is over (error: how it failed)
		private async Task Tk(MailException error)
		{
			this.cdk = error;
			if (this.events != null && this.events is ProxyConnection)
			{
				((ProxyConnection)this.events).dT(error);
			}
			if (this.cdl != null)
			{
				await this.cdl.FinishAsync();
			}
		}

		// the server's certificate (client) / the client's (server): the owner's SSLServerAuthentication event decides
		private bool K(byte[] encoded, CertificateHandle2 certificate, uint status, string message)
		{
			if (this.events == null)
			{
				return true;
			}
			bool[] accept = new bool[] { status == ProtocolConstants.t };
			if (status != ProtocolConstants.t)
			{
				message = "[" + StringUtil.XX((int)status, 4, true) + "] " + message;
			}
			this.events.FireSSLServerAuthentication(encoded, certificate.ag(), certificate.aU(), message, accept);
			return accept[0];
		}

		private bool F(byte[] encoded, CertificateHandle2 certificate, uint status, string message)
		{
			return K(encoded, certificate, status, message);
		}

		// ---- the record layer's output
		private void BA()
		{
			this.outputBatch = new MessageBuffer(16384);
		}

		private async Task Bo()
		{
			MessageBuffer batch = this.outputBatch;
			this.outputBatch = null;
			if (batch != null && batch.o() > 0)
			{
				await Output(batch);
			}
		}

		private async Task Output(MessageBuffer data)
		{
			byte[] buffer = data.y();
			int length = data.o();
			if (this.outputBatch != null)
			{
				this.outputBatch.T(buffer, 0, length);
			}
			else if (this.cdl != null)
			{
				await this.cdl.WriteFrameAsync(buffer, 0, length, 1, length);
			}
		}

		// a handshake message of a type: its header, the length set when it is sent
		private MessageBuffer TX(byte messageType)
		{
			MessageBuffer message = new MessageBuffer();
			message.ii(messageType);
			message.iB(0);
			return message;
		}

		// set the length of a handshake message and add it to the transcript
		private void Tn(MessageBuffer message)
		{
			message.e(1, message.o() - 4);
			this.handshakeMessages.T(message.y(), 0, message.o());
		}

		// send a handshake message
		private async Task Ts(MessageBuffer message)
		{
			Tn(message);
			await B((byte)22, this.currentSession.Version, message);
		}

		// send a record of a content type, encrypted when the write keys are active
		private async Task B(byte contentType, short version, MessageBuffer payload)
		{
			if (this.ccr)
			{
				version = 771;
			}
			MessageBuffer record = new MessageBuffer();
			record.ii(contentType);
			record.id(version);
			record.iR(payload.o());
			record.T(payload.y(), 0, payload.o());
			if (this.activeState != null && this.activeState.WriteState.m())
			{
				await Output(EncryptRecordOut(record, contentType, version, payload));
			}
			else
			{
				await Output(record);
			}
			if (this.isRecordLogging)
			{
				LogRecord(record, null, true);
			}
		}

		// the SSL 2 ClientHello as it is (its own header)
		private async Task Tv(MessageBuffer message)
		{
			await Output(message);
		}

		// a protected record (TLS 1.2 AEAD / block cipher with MAC, TLS 1.3 AEAD with the inner content type)
		private MessageBuffer EncryptRecordOut(MessageBuffer record, byte contentType, short version, MessageBuffer payload)
		{
			CipherState state = this.activeState.WriteState;
			CipherSuite suite = state.N;
			byte[] data = StringUtil.a(payload.y(), 0, payload.o());
			byte outerType = contentType;
			if (this.ccr)
			{
				outerType = 23;
				byte[] inner = new byte[data.Length + 1];
				Array.Copy(data, 0, inner, 0, data.Length);
				inner[data.Length] = contentType;
				data = inner;
			}
			MessageBuffer output = new MessageBuffer();
			output.ii(outerType);
			output.id(version);
			long sequence = state.NextSequence();
			if (suite.IsAead())
			{
				MessageBuffer nonce = new MessageBuffer();
				MessageBuffer additionalData = new MessageBuffer();
				if (this.ccr)
				{
					nonce.T(XorSequence(state.FixedIv(), sequence));
					additionalData.ii(outerType);
					additionalData.id(version);
					additionalData.iR(data.Length + suite.GetTagLength());
				}
				else
				{
					nonce.T(state.FixedIv());
					nonce.iJ(sequence);
					additionalData.iJ(sequence);
					additionalData.ii(contentType);
					additionalData.id(version);
					additionalData.iR(data.Length);
				}
				suite.ProcessAeadBlocks(nonce.e(), additionalData.e(), null);
				byte[] encrypted = suite.Encrypt(data);
				if (this.ccr)
				{
					output.iR(encrypted.Length);
				}
				else
				{
					output.iR(8 + encrypted.Length);
					output.iJ(sequence);
				}
				output.T(encrypted);
			}
			else
			{
				MessageBuffer plain = new MessageBuffer();
				int blockSize = suite.IsRc4() ? 1 : suite.GetBlockSize() / 8;
				if (!suite.IsRc4() && this.activeState.AtLeastTls11())
				{
					plain.T(CipherFactory.iP(blockSize));
				}
				plain.T(data);
				plain.T(EncryptRecord(state, data, 0, data.Length, sequence, contentType));
				if (!suite.IsRc4())
				{
					int padding = blockSize - (plain.o() + 1) % blockSize;
					if (padding == blockSize) padding = 0;
					for (int i = 0; i <= padding; i++)
					{
						plain.ii((byte)padding);
					}
				}
				byte[] encrypted = suite.Encrypt(plain.e());
				output.iR(encrypted.Length);
				output.T(encrypted);
			}
			return output;
		}

		// the per-record nonce of TLS 1.3: the fixed IV XOR the sequence number
		private byte[] P(byte[] iv, long sequence)
		{
			return XorSequence(iv, sequence);
		}

		private static byte[] XorSequence(byte[] iv, long sequence)
		{
			byte[] result = (byte[])iv.Clone();
			for (int i = 0; i < 8; i++)
			{
				result[result.Length - i - 1] ^= (byte)((sequence >> (i * 8)) & 255L);
			}
			return result;
		}

		// ---- alerts
		private async Task SendAlertAsync(int level, int description)
		{
			MessageBuffer alert = new MessageBuffer(2);
			alert.ii((byte)level);
			alert.ii((byte)description);
			short version = this.currentSession != null ? this.currentSession.Version : (this.activeState != null ? this.activeState.Version : (short)0x0301);
			await B((byte)21, version, alert);
		}

		// a fatal alert, and the handshake fails with the message
		private async Task T(int description, string message)
		{
			await SendRecords(2, description);
			throw new MailException(276, message);
		}

		// close_notify
		private async Task B()
		{
			await SendRecords(1, 0);
		}

		// ---- the transcript
		private void h(byte messageType, MessageBuffer message, int offset, int length)
		{
			if (messageType == 0 || this.handshakeMessages == null)
			{
				return;
			}
			this.handshakeMessages.T(message.y(), offset, length);
		}
	}
}
