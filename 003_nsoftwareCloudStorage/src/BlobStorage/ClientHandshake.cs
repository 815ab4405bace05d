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
		// ---- settings (ProxyConnection.SetupSslAsync and the IAsyncStreamReader setters)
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
		private string cco = "";
		private bool cdo = false;
		private int dhKeySize = 2048;
		private bool verifyCertificate = true;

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
		private TlsSessionCache recordCache = null;
		private byte[] resumptionContext = Defaults.bbw;
		private byte[] resumptionNonce = Defaults.bbw;
		private byte[] pskBinder = Defaults.bbw;
		private long ticketAgeMillis = 0;

		public ClientHandshake(bool client, int flags)
		{
			this.isClient = client;
			this.ccd = flags;
		}

		// ---- the settings ProxyConnection.SetupSslAsync gives the engine
		internal void SetVerifyPeers(bool value) { this.verifyPeers = value; }
		internal void SetSignatureHashList(string value) { this.signatureHashList = value ?? ""; }
		internal void SetCipherSuiteList(string value) { this.cipherSuiteList = value ?? ""; }
		internal void SetSignatureAlgorithms(string value) { this.signatureAlgorithmsText = value ?? ""; }
		internal void SetSupportedGroups(string value) { this.supportedGroupsText = value ?? ""; }
		internal void SetOfferedGroupNames(string value) { this.offeredGroupNames = value ?? ""; }
		internal void SetAlpnProtocols(string value) { this.alpnProtocolList = value ?? ""; }
		internal void SetEmptyKey(byte[] value) { this.emptyKey = value; }
		internal void SetAllowWeakDh(bool value) { this.allowWeakDh = value; }
		internal void SetDhKeySize(int value) { this.dhKeySize = value; }
		internal void Z(string value) { this.cdf = value ?? ""; }
		internal void SetRecordLogging(bool value) { this.isRecordLogging = value; }
		internal void G(string value) { this.cco = value ?? ""; }
		internal void SetSecureRenegotiation(RenegotiationInfo value) { this.secureRenegotiation = value ?? new RenegotiationInfo(); }
		internal void a(bool value) { this.cdo = value; }
		internal void SetKeyLogFile(string value) { this.keyLogFile = value ?? ""; }

		// the negotiated ALPN protocol
		internal string GetSelectedAlpn() { return this.selectedAlpn; }

		// ---- IAsyncStreamReader
		public void SetCertificateName(string name) { this.certificateName = name ?? ""; }
		public void SetTargetHost(string host) { this.pskIdentity = host ?? ""; }
		public void SetVerifyCertificate(bool verify) { this.verifyCertificate = verify; }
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
				if (this.cdl == null)
				{
					// the channel has let this session go: what comes late is not for the connection it has now
					return;
				}
				int pendingLength = this.pendingInput == null ? 0 : this.pendingInput.Length;
				MessageBuffer input = new MessageBuffer(pendingLength + count);
				if (pendingLength > 0)
				{
					input.WriteBytes(this.pendingInput);
				}
				input.WriteRange(buffer, offset, count);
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
					await B((byte)23, this.activeState.Version, new MessageBuffer(StringUtil.SubArray(buffer, offset, size)));
					if (flags == 2 && this.cdl != null)
					{
						this.cdl.ForwardBytes(StringUtil.SubArray(buffer, offset, size));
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
			this.ccc = count < this.ccc.Length ? StringUtil.SubArray(this.ccc, count, this.ccc.Length - count) : null;
			return count;
		}

		public async Task ShutdownAsync()
		{
			await ClearSessionAsync();
			this.cdl = null;
		}

		// ---- protocol versions of the protocol mask (SSL3 0x30, TLS1.0 0xC0, TLS1.1 0x300, TLS1.2 0xC00, TLS1.3 0x3000)
		private bool V() { return (this.protocolMask & 0x30) != 0; }
		private bool o() { return (this.protocolMask & 0xC0) != 0; }
		private bool G() { return (this.protocolMask & 0x300) != 0; }
		private bool r() { return (this.protocolMask & 0xC00) != 0; }
		private bool D() { return (this.protocolMask & 0x3000) != 0; }

		// renegotiation allowed
		private bool RenegotiationAllowed() { return this.allowRenegotiation; }

		// the Finished received is the server's
		private bool IsClientSide() { return this.isClient; }

		// ---- events
		private void Ty(string message)
		{
			if (this.events != null)
			{
				this.events.FireSSLStatus(message);
			}
		}

		// an error of the connection the owner hears of (a certificate error the owner may still accept: the
		// connection goes on, so it is not left pending on the connection)
		private void a(int code, string message)
		{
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
			bool[] accept = new bool[] { status == HostNameMatcher.Ok };
			if (status != HostNameMatcher.Ok)
			{
				message = "[" + StringUtil.ToHexString((int)status, 4, true) + "] " + message;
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
			if (batch != null && batch.GetLength() > 0)
			{
				await Output(batch);
			}
		}

		private async Task Output(MessageBuffer data)
		{
			byte[] buffer = data.GetRawBuffer();
			int length = data.GetLength();
			if (this.outputBatch != null)
			{
				this.outputBatch.WriteRange(buffer, 0, length);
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
			message.WriteInt24(0);
			return message;
		}

		// set the length of a handshake message
		private void Tn(MessageBuffer message)
		{
			message.WriteInt24At(1, message.GetLength() - 4);
		}

		// send a handshake message (it joins the transcript)
		private async Task Ts(MessageBuffer message)
		{
			Tn(message);
			this.handshakeMessages.WriteRange(message.GetRawBuffer(), 0, message.GetLength());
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
			record.WriteUInt16(payload.GetLength());
			record.WriteRange(payload.GetRawBuffer(), 0, payload.GetLength());
			if (this.activeState != null && this.activeState.WriteState.IsActive())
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
			CipherSuite suite = state.Suite;
			byte[] data = StringUtil.SubArray(payload.GetRawBuffer(), 0, payload.GetLength());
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
					nonce.WriteBytes(XorSequence(state.FixedIv(), sequence));
					additionalData.ii(outerType);
					additionalData.id(version);
					additionalData.WriteUInt16(data.Length + suite.GetTagLength());
				}
				else
				{
					nonce.WriteBytes(state.FixedIv());
					nonce.WriteInt64(sequence);
					additionalData.WriteInt64(sequence);
					additionalData.ii(contentType);
					additionalData.id(version);
					additionalData.WriteUInt16(data.Length);
				}
				suite.B(nonce.ToArray(), additionalData.ToArray(), null);
				byte[] encrypted = suite.Encrypt(data);
				if (this.ccr)
				{
					output.WriteUInt16(encrypted.Length);
				}
				else
				{
					output.WriteUInt16(8 + encrypted.Length);
					output.WriteInt64(sequence);
				}
				output.WriteBytes(encrypted);
			}
			else
			{
				MessageBuffer plain = new MessageBuffer();
				int blockSize = suite.IsRc4() ? 1 : suite.GetBlockSize() / 8;
				if (!suite.IsRc4() && this.activeState.AtLeastTls11())
				{
					plain.WriteBytes(CipherFactory.RandomBytes(blockSize));
				}
				plain.WriteBytes(data);
				plain.WriteBytes(EncryptRecord(state, data, 0, data.Length, sequence, contentType));
				if (!suite.IsRc4())
				{
					int padding = blockSize - (plain.GetLength() + 1) % blockSize;
					if (padding == blockSize) padding = 0;
					for (int i = 0; i <= padding; i++)
					{
						plain.ii((byte)padding);
					}
				}
				byte[] encrypted = suite.Encrypt(plain.ToArray());
				output.WriteUInt16(encrypted.Length);
				output.WriteBytes(encrypted);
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
			this.handshakeMessages.WriteRange(message.GetRawBuffer(), offset, length);
		}

		// ---- the records received
		// the next whole record of the input from offset (SSL 2 ClientHello records too), the rest kept for later
		private MessageBuffer k(MessageBuffer input, int offset)
		{
			int available = input.GetLength() - offset;
			if (available < 5)
			{
				SaveRemainder(input, offset);
				return null;
			}
			byte contentType = input.GetByteAt(offset);
			if (contentType >= 20 && contentType <= 24)
			{
				int payloadLength = ((input.GetByteAt(offset + 3) & 255) << 8) | (input.GetByteAt(offset + 4) & 255);
				if (available < payloadLength + 5)
				{
					SaveRemainder(input, offset);
					return null;
				}
				return new MessageBuffer(input.GetRawBuffer(), offset, payloadLength + 5);
			}
			if (this.isClient)
			{
				throw new MailException(276, "Unrecognized SSL packet data received.");
			}
			int ssl2Length = (((input.GetByteAt(offset) & 255) << 8) | (input.GetByteAt(offset + 1) & 255)) & 32767;
			if (available < ssl2Length + 2)
			{
				SaveRemainder(input, offset);
				return null;
			}
			return new MessageBuffer(input.GetRawBuffer(), offset, ssl2Length + 2);
		}

		private void SaveRemainder(MessageBuffer input, int offset)
		{
			int remaining = input.GetLength() - offset;
			this.pendingInput = remaining == 0 ? null : StringUtil.SubArray(input.GetRawBuffer(), offset, remaining);
		}

		// a KeyUpdate / close alert of TLS 1.3 joins the transcript
		private void TJ(MessageBuffer record)
		{
			h((byte)21, record, 0, record.GetLength());
		}

		// ChangeCipherSpec received: the read keys of the new state come in
		private void Br()
		{
			if (this.activeState == null)
			{
				this.activeState = this.currentSession;
			}
			this.activeState.ReadState = this.currentSession.ReadState;
			this.activeState.ReadState.Activate();
			Ty("ChangeCipherSpec message received. Switching read context");
			this.activeState.CopyFrom(this.currentSession);
		}

		// NewSessionTicket: kept for resumption; the length read
		private int E(MessageBuffer message, bool tls13)
		{
			int start = message.GetPosition();
			if (tls13)
			{
				long lifetime = StringUtil.ReadBigEndian(message.ReadBytes(4), 0, 4);
				long ageAdd = StringUtil.ReadBigEndian(message.ReadBytes(4), 0, 4);
				byte[] nonce = message.ReadBytes(message.ReadByte());
				byte[] ticket = message.ReadBytes(message.ReadUInt16());
				ObjectList types = new ObjectList();
				ObjectList values = new ObjectList();
				ClientHandshake.T(message, 2, 2, 2, types, values);
				this.serverNameIndication = new HttpProxySettings(this.activeState.SessionId, this.activeState.SeedBytes);
				this.serverNameIndication.SetTicket(ticket, lifetime, ageAdd, nonce, this.pskIdentity, this.activeState.ReadState.Suite.Kt(), true);
			}
			else
			{
				long lifetime = StringUtil.ReadBigEndian(message.ReadBytes(4), 0, 4);
				byte[] ticket = message.ReadBytes(message.ReadUInt16());
				byte[] sessionId = (this.currentSession.SessionId != null && this.currentSession.SessionId.Length != 0) ? this.currentSession.SessionId : GenerateRandomKey();
				this.serverNameIndication = new HttpProxySettings(sessionId, this.currentSession.MasterSecret);
				this.serverNameIndication.SetTicket(ticket, lifetime, 0, Defaults.bbw, this.pskIdentity, this.currentSession.ReadState.Suite.Kt(), false);
			}
			return message.GetPosition() - start;
		}

		// a ClientHello reaches a client only by the peer's fault
		private async Task Q(MessageBuffer message, int length)
		{
			if (this.isClient)
			{
				await SendError("ClientHello");
			}
			throw new MailException(278, "The internal security API of this component does not accept TLS connections.");
		}

		// the list readers of the extensions (a length of sizeBytes, then items)
		internal static int T(MessageBuffer data, int sizeBytes, int typeSize, int itemLengthSize, ObjectList types, ObjectList items)
		{
			int read = sizeBytes;
			int total = ReadNumber(data, sizeBytes);
			while (read < total + sizeBytes)
			{
				if (typeSize > 0)
				{
					types.Add(ReadNumber(data, typeSize));
				}
				read += typeSize;
				int itemLength = ReadNumber(data, itemLengthSize);
				read += itemLengthSize;
				items.Add(data.ReadBytes(itemLength));
				read += itemLength;
			}
			return read;
		}

		internal static int v(MessageBuffer data, int sizeBytes, int intSize, ObjectList values)
		{
			int read = 0;
			int total = ReadNumber(data, sizeBytes);
			while (read < total)
			{
				values.Add(ReadNumber(data, intSize));
				read += intSize;
			}
			return read + sizeBytes;
		}

		private static int ReadNumber(MessageBuffer data, int size)
		{
			switch (size)
			{
				case 1: return data.ReadByte() & 255;
				case 2: return data.ReadUInt16();
				case 3: return data.ReadUInt24();
				case 4: return (int)StringUtil.ReadBigEndian(data.ReadBytes(4), 0, 4);
				default: throw new MailException(276, "Invalid size=" + size.ToString());
			}
		}

		// the signature schemes of a list that the local certificate's key can make
		internal static ObjectList ParseSignatureSchemes(CertificateHandle2 certificate, string schemeList)
		{
			string[] names = StringUtil.SplitParts(schemeList, ",", true, false);
			ObjectList usable = new ObjectList();
			int keyType = certificate == null ? 0 : certificate.cN();
			for (int i = 0; i < names.Length; i++)
			{
				int scheme = HostNameMatcher.SchemeId(names[i]);
				if (keyType == 1 && (scheme == 2052 || scheme == 2053 || scheme == 2054))
				{
					usable.Add(scheme);
				}
				else if (keyType == 3)
				{
					int curve = ((EcPublicParams)CertificateBuilder.GetEcParameters(certificate)).M;
					if ((curve == 0 && scheme == 1027) || (curve == 1 && scheme == 1283) || (curve == 2 && scheme == 1539))
					{
						usable.Add(scheme);
					}
				}
				else if (keyType == 4)
				{
					int curve = ((EcPublicParams)CertificateBuilder.GetEdParameters(certificate)).M;
					if ((curve == 3 && scheme == 2055) || (curve == 4 && scheme == 2056))
					{
						usable.Add(scheme);
					}
				}
			}
			return usable;
		}

		// the whole certificate chain is read (else the first certificate only)
		private bool ShouldReadChain()
		{
			return this.returnChainInfo;
		}

		// the hash of a name for the key exchange's signatures
		private System.Security.Cryptography.HashAlgorithm TE(string hashName)
		{
			return CipherFactory.CreateTlsHash(hashName);
		}

		// ---- the state machines of the CSharpSmb piece, started
		// the peer's certificate chain, checked, and accepted by the owner
		private Task<bool> HandleRecordAsync(CertificateHandle2 certificate, ObjectList certificates)
		{
			ValidateServerCertificate machine = new ValidateServerCertificate();
			machine.Builder = AsyncTaskMethodBuilder<bool>.Create();
			machine.Owner = this;
			machine.Context = certificate;
			machine.Certificates = certificates;
			machine.State = -1;
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		// the signature of the server's key exchange parameters, checked
		private Task WriteHandshakeAsync(byte[] parameters, MessageBuffer message, string hashName, bool pss)
		{
			VerifyKeyExchangeSignature machine = new VerifyKeyExchangeSignature();
			machine.Builder = AsyncTaskMethodBuilder.Create();
			machine.Owner = this;
			machine.ServerParams = parameters;
			machine.Writer = message;
			machine.SignatureAlgorithm = hashName;
			machine.IsClient = pss;
			machine.State = -1;
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		// the signature of the server's own key exchange parameters
		private Task<byte[]> SignKeyExchangeAsync(byte[] parameters, string hashName)
		{
			ComputeSignatureHash machine = new ComputeSignatureHash();
			machine.Builder = AsyncTaskMethodBuilder<byte[]>.Create();
			machine.Owner = this;
			machine.Input = parameters;
			machine.HashName = hashName;
			machine.State = -1;
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		// the version a server answers a client's with
		private Task<short> NegotiateVersionAsync(short version)
		{
			NegotiateVersion machine = new NegotiateVersion();
			machine.Builder = AsyncTaskMethodBuilder<short>.Create();
			machine.Owner = this;
			machine.Version = version;
			machine.State = -1;
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		// ---- the messages the engine sends (as TlsConnection sends them)
		private async Task SendChangeCipherSpecAsync()
		{
			MessageBuffer message = new MessageBuffer();
			message.WriteByteValue(1);
			await B((byte)20, this.currentSession.Version, message);
			if (this.isClient)
			{
				this.serverNameIndication = new HttpProxySettings(this.currentSession.SessionId, this.currentSession.MasterSecret);
				this.serverNameIndication.SetHost(this.pskIdentity);
			}
			else
			{
				SetRecordWriter(new HttpProxySettings(this.currentSession.SessionId, this.currentSession.MasterSecret));
			}
			if (!this.isClient || this.activeState == null)
			{
				this.activeState = this.currentSession;
			}
			this.activeState.WriteState = this.currentSession.WriteState;
			this.activeState.WriteState.Activate();
			Ty("ChangeCipherSpec message sent. Switching write context");
		}

		private async Task SendFinishedAsync(TlsContext session)
		{
			byte[] label = session.SelectLabel(true);
			MessageBuffer message = TX((byte)20);
			byte[] verifyData = ComputeVerifyData(session, label, true);
			if (this.isClient)
			{
				this.heartbeatExtensionData = verifyData;
			}
			else
			{
				this.cdj = verifyData;
			}
			message.WriteBytes(verifyData);
			await Ts(message);
			Ty("Finished message sent");
		}

		private async Task SendCertificateAsync()
		{
			MessageBuffer message = TX((byte)11);
			if (this.ccr)
			{
				byte[] context = this.currentSession.CertificateRequestContext;
				message.WriteByteValue(context == null ? 0 : context.Length);
				if (context != null)
				{
					message.WriteBytes(context);
				}
			}
			if (this.ecCurveParams == null)
			{
				message.WriteInt24(0);
				Ty("Client certificate is not specified.");
			}
			else
			{
				byte[] encoded = this.ecCurveParams.aS();
				MessageBuffer chain = new MessageBuffer();
				chain.WriteInt24(encoded.Length);
				chain.WriteBytes(encoded);
				if (this.ccr)
				{
					chain.WriteUInt16(0);
				}
				message.WriteInt24(chain.GetLength());
				message.WriteRange(chain.GetRawBuffer(), 0, chain.GetLength());
			}
			await Ts(message);
			if (this.ecCurveParams != null)
			{
				Ty("Certificate sent to peer");
			}
		}

		private async Task SendServerHelloDoneAsync()
		{
			await Ts(TX((byte)14));
			Ty("ServerHelloDone message sent");
		}

		private async Task SendCertificateRequestAsync()
		{
			MessageBuffer message = TX((byte)13);
			message.WriteByteValue(2);
			message.WriteByteValue(1);
			message.WriteByteValue(2);
			if (this.currentSession.IsTls12())
			{
				byte[] algorithms = ParseHashSignatureAlgorithms("sha256-rsa,sha1-dsa");
				message.WriteUInt16(algorithms.Length);
				message.WriteBytes(algorithms);
			}
			message.WriteUInt16(0);
			await Ts(message);
			this.handshakeStage = 3;
			Ty("CertificateRequest message sent");
		}

		private async Task SendTls13CertificateRequestAsync()
		{
			MessageBuffer message = TX((byte)13);
			byte[] context = this.currentSession.CertificateRequestContext;
			message.WriteByteValue(context == null ? 0 : context.Length);
			if (context != null)
			{
				message.WriteBytes(context);
			}
			string[] schemeNames = StringUtil.SplitParts(this.signatureAlgorithmsText, ",", true, false);
			MessageBuffer extensions = new MessageBuffer();
			extensions.WriteUInt16(13);
			extensions.WriteUInt16(schemeNames.Length * 2 + 2);
			extensions.WriteUInt16(schemeNames.Length * 2);
			for (int i = 0; i < schemeNames.Length; i++)
			{
				extensions.WriteUInt16(HostNameMatcher.SchemeId(schemeNames[i]));
			}
			message.WriteUInt16(extensions.GetLength());
			message.WriteBytes(extensions.ToArray());
			await Ts(message);
			Ty("CertificateRequest message sent");
		}

		private async Task SendServerKeyExchangeAsync()
		{
			switch (this.currentSession.ReadState.Suite.pv())
			{
				case 2:
					if (this.currentSession.NeedsBigKeyPath())
					{
						await SendRsaServerKeyExchangeAsync();
					}
					break;
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
					await SendDhServerKeyExchangeAsync();
					break;
				case 11:
				case 12:
				case 15:
					await SendEcdhServerKeyExchangeAsync();
					break;
			}
		}

		// the hash and signature ids of TLS 1.2 for a hash of the session's PRF
		private string KeyExchangeHash(MessageBuffer message, bool isRsa, bool writeIds)
		{
			string hashName = isRsa ? "MD5SHA1" : "SHA1";
			if (this.currentSession.IsTls12())
			{
				string algorithm = "sha1";
				hashName = "SHA1";
				if (isRsa && this.currentSession.HashIndex == 1)
				{
					algorithm = "sha256";
					hashName = "SHA256";
				}
				if (isRsa && this.currentSession.HashIndex == 2)
				{
					algorithm = "sha384";
					hashName = "SHA384";
				}
				if (writeIds)
				{
					message.WriteBytes(ParseHashSignatureAlgorithms(algorithm + (isRsa ? "-rsa" : "-dsa")));
				}
			}
			return hashName;
		}

		private async Task SendRsaServerKeyExchangeAsync()
		{
			System.Security.Cryptography.RSAParameters rsaParameters = TlsContext.LoadDefaultRsaParameters();
			byte[] modulus = TlsContext.StripLeadingZero(rsaParameters.Modulus);
			byte[] exponent = TlsContext.StripLeadingZero(rsaParameters.Exponent);
			this.currentSession.SetPeerRsaKey(rsaParameters);
			MessageBuffer parameters = new MessageBuffer();
			parameters.WriteUInt16(modulus.Length);
			parameters.WriteBytes(modulus);
			parameters.WriteUInt16(exponent.Length);
			parameters.WriteBytes(exponent);
			byte[] parameterBytes = parameters.ToArray();
			MessageBuffer message = TX((byte)12);
			message.WriteBytes(parameterBytes);
			string hashName = KeyExchangeHash(message, this.currentSession.ReadState.Suite.Kg(), true);
			byte[] signature = await SignKeyExchangeAsync(parameterBytes, hashName);
			message.WriteUInt16(signature.Length);
			message.WriteBytes(signature);
			await Ts(message);
			Ty("ServerKeyExchange message with ephemeral RSA keys sent");
		}

		private async Task SendDhServerKeyExchangeAsync()
		{
			KeyExchangeContext exchange = KeyExchangeContext.CreateFiniteField();
			exchange.SetGroup(this.currentSession.ReadState.Suite.IsExport(), this.dhKeySize, false);
			byte[] prime = TlsContext.StripLeadingZero(exchange.GetPrime());
			byte[] generator = exchange.GetGenerator();
			byte[] publicKey = TlsContext.StripLeadingZero(exchange.GetPublicKey());
			MessageBuffer parameters = new MessageBuffer();
			parameters.WriteUInt16(prime.Length);
			parameters.WriteBytes(prime);
			parameters.WriteUInt16(generator.Length);
			parameters.WriteBytes(generator);
			parameters.WriteUInt16(publicKey.Length);
			parameters.WriteBytes(publicKey);
			byte[] parameterBytes = parameters.ToArray();
			MessageBuffer message = TX((byte)12);
			message.WriteBytes(parameterBytes);
			if (!this.currentSession.ReadState.Suite.IsAnonymous())
			{
				string hashName = KeyExchangeHash(message, this.currentSession.ReadState.Suite.Kg(), true);
				byte[] signature = await SignKeyExchangeAsync(parameterBytes, hashName);
				message.WriteUInt16(signature.Length);
				message.WriteBytes(signature);
			}
			this.currentSession.PrivateKey = exchange;
			await Ts(message);
			Ty("ServerKeyExchange message with Diffie-Hellman keys sent");
		}

		private async Task SendEcdhServerKeyExchangeAsync()
		{
			KeyExchangeContext exchange = this.currentSession.PrivateKey;
			exchange.B();
			byte[] publicKey = exchange.GetPublicKey();
			MessageBuffer parameters = new MessageBuffer();
			parameters.WriteByteValue(3);
			parameters.WriteUInt16(exchange.GetGroup());
			parameters.WriteByteValue(publicKey.Length);
			parameters.WriteBytes(publicKey);
			byte[] parameterBytes = parameters.ToArray();
			MessageBuffer message = TX((byte)12);
			message.WriteBytes(parameterBytes);
			if (!this.currentSession.ReadState.Suite.IsAnonymous())
			{
				string hashName = "MD5SHA1";
				if (this.currentSession.IsTls12())
				{
					int hashId = this.currentSession.HashIndex == 1 ? 4 : (this.currentSession.HashIndex == 2 ? 5 : 2);
					hashName = hashId == 4 ? "SHA256" : (hashId == 5 ? "SHA384" : "SHA1");
					message.WriteByteValue(hashId);
					message.WriteByteValue(this.currentSession.ReadState.Suite.pv() == 11 ? 3 : 1);
				}
				byte[] signature = await SignKeyExchangeAsync(parameterBytes, hashName);
				message.WriteUInt16(signature.Length);
				message.WriteBytes(signature);
			}
			await Ts(message);
			Ty("ServerKeyExchange message with Elliptic Curve Diffie-Hellman keys sent");
		}

		private async Task SendHelloRetryRequestAsync(TlsContext session, int group, int cipherSuite)
		{
			MessageBuffer message = TX((byte)2);
			message.WriteUInt16(771);
			message.WriteBytes(ProtocolConstants.HelloRetryRandom);
			message.WriteByteValue(session.SessionId.Length);
			message.WriteBytes(session.SessionId);
			message.WriteUInt16(cipherSuite);
			message.WriteByteValue(session.ReadState.GetCompression());
			MessageBuffer extensions = new MessageBuffer();
			extensions.WriteUInt16(51);
			extensions.WriteUInt16(2);
			extensions.WriteUInt16(group);
			extensions.WriteUInt16(43);
			extensions.WriteUInt16(2);
			extensions.id(session.Version);
			message.WriteUInt16(extensions.GetLength());
			message.WriteBytes(extensions.ToArray());
			await Ts(message);
			Ty("HelloRetryRequest message sent");
			session.ims = true;
		}

		// TLS 1.3: the application traffic secrets of the transcript so far, their keys and IVs (the session
		// applies them with RestoreCipherState)
		private void Ti(bool sending)
		{
			byte[] messages = GetHandshakeMessages();
			LogHexDump("data for h4, hsMessages", messages);
			byte[] transcriptHash = this.activeState.ComputeDigest(messages);
			LogHexDump("h4", transcriptHash);
			CipherSuite cipher = this.activeState.SelectReadState(sending);
			byte[] clientSecret = CipherSuite.H(cipher.pd(), this.activeState.MasterSecret, HostNameMatcher.ClientApplicationTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (keyLogFile.Length > 0) AppendLogLine("CLIENT_TRAFFIC_SECRET_0", this.activeState.img, clientSecret);
			LogHexDump("context.Tls13_ClientTrafficSecret", clientSecret);
			byte[] serverSecret = CipherSuite.H(cipher.pd(), this.activeState.MasterSecret, HostNameMatcher.ServerApplicationTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (keyLogFile.Length > 0) AppendLogLine("SERVER_TRAFFIC_SECRET_0", this.activeState.img, serverSecret);
			LogHexDump("context.Tls13_ServerTrafficSecret", serverSecret);
			this.activeState.DigestBytes = CipherSuite.H(cipher.pd(), this.activeState.MasterSecret, HostNameMatcher.ExporterMasterLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
			if (keyLogFile.Length > 0) AppendLogLine("EXPORTER_SECRET", this.activeState.img, this.activeState.DigestBytes);
			this.activeState.ClientWriteKey = CipherSuite.a(cipher.pd(), clientSecret, StringUtil.Pd("key"), Defaults.bbw, cipher.pK(), HostNameMatcher.Tls13LabelPrefix);
			this.activeState.ServerWriteKey = CipherSuite.a(cipher.pd(), clientSecret, StringUtil.Pd("iv"), Defaults.bbw, cipher.pN(), HostNameMatcher.Tls13LabelPrefix);
			this.activeState.ClientIv = CipherSuite.a(cipher.pd(), serverSecret, StringUtil.Pd("key"), Defaults.bbw, cipher.pK(), HostNameMatcher.Tls13LabelPrefix);
			this.activeState.ServerIv = CipherSuite.a(cipher.pd(), serverSecret, StringUtil.Pd("iv"), Defaults.bbw, cipher.pN(), HostNameMatcher.Tls13LabelPrefix);
		}
	}
}
