/*
 * Bridges a QuicConnection and a TLS ClientHandshake. It runs the handshake, buffers the handshake
 * bytes produced meanwhile, and turns secrets into PacketKeys2 for the initial, handshake and
 * application levels. Initial keys come from the connection id, while traffic and update keys are
 * built lazily from the negotiated suite. RotateKeys together with Start/EndKeyUpdate track a key
 * update, and handshake callbacks are forwarded to the connection's event methods. ResetState
 * restores constructor defaults except role, server name, certificate settings and the connection.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class QuicConnection4 : IUploadSession, ISslEvents, IListEventSource
	{
		/// <summary>
		/// Values of state: Idle until HandshakeAsync starts, Handshaking while frames are
		/// buffered, and Established once frames go straight to the connection.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateHandshaking = 1;
		private const int StateEstablished = 2;

		/// <summary>
		/// Encryption levels that SetKeysPacketNumber uses to pick a key pair.
		/// </summary>
		private const int LevelInitial = 0;
		private const int LevelHandshake = 1;
		private const int LevelApplication = 2;

		public QuicConnection4(QuicConnection d)
		{
			clientMode = true;
			handshakeData = new byte[]{};
			earlyData = new byte[]{};
			serverName = "";
			transportParameters = null;
			handshake = null;
			outgoingData = new ByteBuffer2();
			pendingData = new ByteBuffer2();
			this.state = StateIdle;
			this.earlyKeys = null;
			this.clientInitialKeys = null;
			this.serverInitialKeys = null;
			this.clientTrafficKeys = null;
			this.serverTrafficKeys = null;
			this.clientUpdateKeys = null;
			this.serverUpdateKeys = null;
			// Salt and retry key/nonce come from the shared static seed arrays; ResetState repeats
			// these assignments, so the two must stay in sync.
			initialSalt = InitialKeySeed;
			retryIntegrityKey = ClientKeySeed;
			retryNonce = ServerKeySeed;
			lastConnectionId = new byte[]{};
			keyUpdating = false;
			keyPhase = 0;
			keyUpdateDeadline = 0;
			previousKeys = null;
			keyUpdatePacketNumber = -1;
			acceptAnyCertificate = false;
			trustedCertificate = null;
			serverCertificate = null;
			clientCertificate = null;
			connection = d;
		}

		public PacketKeys2 GetEarlyKeys()
		{
			return this.earlyKeys;
		}
	
		public PacketKeys2 GetEarlyKeysForWrite()
		{
			return this.earlyKeys;
		}
	
		public PacketKeys2 GetClientInitialKeys()
		{
			return this.clientInitialKeys;
		}
	
		public PacketKeys2 GetServerInitialKeys()
		{
			return serverInitialKeys;
		}
	
		public PacketKeys2 GetClientTrafficKeys()
		{
			return clientTrafficKeys;
		}
	
		public PacketKeys2 GetServerTrafficKeys()
		{
			return serverTrafficKeys;
		}
	
		public PacketKeys2 GetClientUpdateKeys()
		{
			return clientUpdateKeys;
		}
	
		public PacketKeys2 GetServerUpdateKeys()
		{
			return serverUpdateKeys;
		}
	
		public void SetServerName(string d)
		{
			serverName = d;
		}
	
		public int GetKeyPhase()
		{
			return keyPhase;
		}
	
		public bool IsKeyUpdating()
		{
			return keyUpdating;
		}
	
		public long GetKeyUpdatePacketNumber()
		{
			return keyUpdatePacketNumber;
		}
	
		public PacketKeys2 GetPreviousKeys()
		{
			return previousKeys;
		}
	
		public long GetKeyUpdateDeadline()
		{
			return keyUpdateDeadline;
		}
	
		public Hashtable GetTransportParameters()
		{
			return handshake.GetConnectionInfo();
		}
	
		public TransportParameters GetSessionTicket()
		{
			byte[] d;
			TransportParameters e;
	
			d = handshake.Bp();
	
			if(d == null) return null;
	
			e = new TransportParameters();
			e.Decode(d);
	
			return e;
		}
	
		/// <summary>
		/// When e is true it selects the local sending side: the client keys for a client, the
		/// server keys for a server, and the reverse when e is false. The handshake level maps to
		/// the traffic keys and the application level to the update keys. Only levels 0 to 2 are
		/// handled, and the chosen keys must already exist, otherwise u stays null and the
		/// assignment throws.
		/// </summary>
		public void SetKeysPacketNumber(int d, bool e, long q)
		{
			PacketKeys2 u;
	
			u = null;
			switch(d)
			{
			case LevelInitial:
				if(e)
				u = connection.IsClient()?GetClientInitialKeys():GetServerInitialKeys();
				else
				u = connection.IsClient()?GetServerInitialKeys():GetClientInitialKeys();
				break;
			case LevelHandshake:
				if(e)
				u = connection.IsClient()?GetClientTrafficKeys():GetServerTrafficKeys();
				else
				u = connection.IsClient()?GetServerTrafficKeys():GetClientTrafficKeys();
				break;
			case LevelApplication:
				if(e)
				u = connection.IsClient()?GetClientUpdateKeys():GetServerUpdateKeys();
				else
				u = connection.IsClient()?GetServerUpdateKeys():GetClientUpdateKeys();
				break;
			}
	
			u.packetNumber = q;
		}
	
		public bool HasClientTrafficSecrets()
		{
			return handshake.BB() != null && handshake.Bc() != null;
		}
	
		public bool HasUpdateSecrets()
		{
			return handshake.BE() != null && handshake.BI() != null;
		}
	
		public void DeriveInitialKeys(byte[] d)
		{
			byte[] q;
			byte[] u;
			byte[] v;
	
			// Repeating the same connection id does nothing, so keys are derived once per id.
			if( ByteBuffer2.ContentEquals(d,lastConnectionId) )
				return;
		
			try {
				// Both 32-byte initial secrets come from one value extracted with initialSalt and
				// hash id 3. CreateKeys gets no suite, so it builds AES-128-GCM keys.
				q = CipherSuite.c(3, initialSalt, d);
	
				u = PacketKeys2.ExpandLabel(3, q, "client in", 32);
				v = PacketKeys2.ExpandLabel(3, q, "server in", 32);
	
				clientInitialKeys = PacketKeys2.CreateKeys(u, null);
				serverInitialKeys = PacketKeys2.CreateKeys(v, null);
	
				// The id is stored only after both key sets are built, and the later-level keys
				// are dropped so they are rebuilt from the handshake for the new id.
				lastConnectionId = d;
	
				clientTrafficKeys = null;
				serverTrafficKeys = null;
				clientUpdateKeys = null;
				serverUpdateKeys = null;
			}
			catch(Exception)
			{ 
				// Failure is swallowed, and lastConnectionId keeps its old value, so a later call
				// with the same id retries.
				return;
			}
		}
	
		public void EnsureTrafficKeys()
		{
			// Built once from the handshake's secrets and negotiated suite. The guard tests only
			// clientTrafficKeys, so callers need HasClientTrafficSecrets to be true first.
			if( clientTrafficKeys == null) 
			{
				clientTrafficKeys = PacketKeys2.CreateKeys(handshake.BB(), handshake.BN());
				serverTrafficKeys = PacketKeys2.CreateKeys(handshake.Bc(), handshake.BN());
			}
		}
	
		public void EnsureUpdateKeys()
		{
			if( clientUpdateKeys == null) 
			{
				clientUpdateKeys = PacketKeys2.CreateKeys(handshake.BE(), handshake.BN());
				serverUpdateKeys = PacketKeys2.CreateKeys(handshake.BI(), handshake.BN());
			}
		}
		 
		public async Task WriteRecordAsync(byte[] d)
		{
			try
			{
				await handshake.Tb(d);
			}
			catch(Exception ex)
			{
				throw new MailException(ex);
			}
		}
	
		public async Task<byte[]> HandshakeAsync(TransportParameters d)
		{
			try
			{
			// While state is Handshaking, WriteFrameAsync collects the handshake's output in
			// outgoingData. After OpenAsync, those bytes are returned and cleared, and later
			// frames go straight to the connection. Any exception returns null and leaves state at
			// Handshaking.
			state = StateHandshaking;
			handshake = new ClientHandshake(clientMode, 0);
			handshake.SetTargetHost(connection.iw());
			handshake.SetStatusListener(this);

			handshake.TT(true);

			handshake.SetProtocols(12288);
			handshake.SetCertificateName("TLS_AES_128_GCM_SHA256;TLS_AES_256_GCM_SHA384;TLS_CHACHA20_POLY1305_SHA256");
			handshake.n("ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1");

			handshake.J(serverName);
		
			handshake.Tr(d.Encode());
	
			await handshake.OpenAsync(this);

			byte[] result = outgoingData.ToArray();
			outgoingData.Reset();

			state = StateEstablished;
	
			return result;
			}
			catch(Exception)
			{
				return null;
			}
		}
	
		public byte[] ProtectSessionData(byte[] d, byte[] e)
		{
			MessageBuffer q;
			CipherSuite u;
			byte[] v;
	
			try
			{
				// Puts d's length, d and e into one buffer, then runs an AES-128-GCM suite keyed
				// with retryIntegrityKey and retryNonce over it with an empty payload. Any failure
				// yields an empty array.
				q = new MessageBuffer();
				q.iN(d.Length);
				q.T(d);
				q.T(e);
		
				u = PacketKeys2.CreateAes128Suite();
		
				if(u.pC() is CngAesGcm)
				{
					((CngAesGcm)u.pC()).K(false);
				}
			
				u.a(retryIntegrityKey,new byte[] {});
				u.B(retryNonce,q.e(),null);
	
				v = u.r(new byte[]{});
			}
			catch(Exception)
			{
				return new byte[]{};
			}
	
			return v;
		}
	
         public void RotateKeys()
	 {
		// Requires existing update keys, built by EnsureUpdateKeys. Both directions move to the
		// next generation, and the old server keys stay in previousKeys until EndKeyUpdate clears
		// them.
		clientUpdateKeys = PacketKeys2.UpdateKeys(clientUpdateKeys);
		previousKeys = serverUpdateKeys;
		serverUpdateKeys = PacketKeys2.UpdateKeys(serverUpdateKeys);
	 }
	
	 public void StartKeyUpdate(long d, int e)
	 {
		// Only one update may be in progress. The deadline is the clock value plus the flow
		// limiter's B(0), and the packet number and phase mark where the update began.
		if(keyUpdating)
	 		throw new MailException("startKeyUpdating: IsKeyUpdating is true");

		keyUpdating = true;
		keyUpdateDeadline = Clock.a()+connection.GetFlowLimiter().B((long)0L);
		keyUpdatePacketNumber = d;
		keyPhase = e;
		connection.LogVerbose("KeyUpdate Start: PktNum("+d+"), KeyPhase("+e+")");
	}
	
	//	update the phase and clear the PacketNumber
        	public void EndKeyUpdate()
	 	{
		// Must follow StartKeyUpdate; clears the deadline, packet number and previous keys but
		// keeps keyPhase.
		if(!keyUpdating) throw new MailException("endKeyUpdating: IsKeyUpdating is false");
		keyUpdating = false;
		keyUpdateDeadline = 0;
		keyUpdatePacketNumber = -1;
		previousKeys = null;
	
		connection.LogVerbose("KeyUpdate End");
	}

        	public void ResetState()
	{
		handshakeData = new byte[]{};
		earlyData = new byte[]{};
		transportParameters = null;
		handshake = null;
		outgoingData.Reset();
		pendingData.Reset();
		this.state = StateIdle;
		this.earlyKeys = null;
		this.clientInitialKeys = null;
		this.serverInitialKeys = null;
		this.clientTrafficKeys = null;
		this.serverTrafficKeys = null;
		this.clientUpdateKeys = null;
		this.serverUpdateKeys = null;
		initialSalt = InitialKeySeed;
		retryIntegrityKey = ClientKeySeed;
		retryNonce = ServerKeySeed;
		lastConnectionId = new byte[]{};
		keyUpdating = false;
		keyPhase = 0;
		keyUpdateDeadline = 0;
		previousKeys = null;
		keyUpdatePacketNumber = -1;
		serverCertificate = null;
	}
	
		public async Task<int> WriteAndFlushAsync(byte[] d, int e, int q)
		{
			// Always reports 0 bytes written.
			return 0;
		}
				
		public async Task WriteFrameAsync(byte[] d, int e, int q, int u, int v)
		{
			// Only d is used; the other arguments are ignored.
			if(state == StateEstablished)
			{
				await connection.SendClientHelloAsync(d);
        		}
			else
			{
				outgoingData.Append(d);
			}
		}
	
		public void ForwardBytes(byte[] d)
		{
		}
	
		public void HandleError(MailException d)
		{
		}
	
		public async Task FinishAsync()
		{
			await connection.CompleteHandshakeAsync();
		}
	
		public void Shutdown(bool d)
		{
		}
	
		public async Task WaitOwnerQueueAsync()
		{
		}
	
		public void FireSSLStatus(string d)
		{
			connection.OnPeerSettingReceived(d);
		}
	
		public void FireSSLServerAuthentication(byte[] d, string e, string q, string u, bool[] v)
		{
			CertificateHandle2 x;
	
			x = new CertificateHandle2(d);
	
			// The first element of v is an in/out acceptance flag. acceptAnyCertificate forces it
			// true. Otherwise, given a trusted certificate with non-empty Bc() bytes and no
			// earlier acceptance, it becomes true when XX matches those bytes against
			// ProtocolConstants.n, else it takes Xv's comparison with the server certificate's
			// Bc().
			if(acceptAnyCertificate) {
				v[0] = true;
			}
			else if(trustedCertificate != null)
			{
				byte[] ab = trustedCertificate.Bc();
				if ( !v[0] && ab.Length != 0 ) {
					if ( StringUtil.XX(ab, ProtocolConstants.n) ) {
						v[0] = true;
					} else {
						v[0] = StringUtil.Xv(ab, x.Bc());
					}
				}
			}
	
			// The server certificate is recorded before the connection sees the possibly updated
			// flag.
			serverCertificate = x;
	
			connection.OnHandshakeMessage(d, e, q, u, v);
		}
	
		public void RaiseCertificateRequest(string d, byte[] e, string q, string u, string v, bool[] x)
		{
			connection.OnServerCertificate(d, e, q, u, v, x);
		}
	
		public void RaiseNotice(string d, string e)
		{
			connection.OnAlpnSelected(d, e);
	 	}

		public void RaiseClientCertificateRequest(string d, string e, string q, int[] u, string[] v, string[] x, string[] z)
		{
			connection.OnTransportParametersReceived(d, e, q, u, v, x, z);
		}
	
		private bool clientMode;
		private byte[] handshakeData;
		private byte[] earlyData;
		private string serverName;
		private TransportParameters transportParameters;
		private ClientHandshake handshake;
		private ByteBuffer2 outgoingData;
		private ByteBuffer2 pendingData;
		private int state;
		private PacketKeys2 earlyKeys;
		private PacketKeys2 clientInitialKeys;
		private PacketKeys2 serverInitialKeys;
		private PacketKeys2 clientTrafficKeys;
		private PacketKeys2 serverTrafficKeys;
		private PacketKeys2 clientUpdateKeys;
		private PacketKeys2 serverUpdateKeys;
		private byte[] initialSalt;
		private byte[] retryIntegrityKey;
		private byte[] retryNonce;
		private byte[] lastConnectionId;
		private bool keyUpdating;
		private int keyPhase;
		private long keyUpdateDeadline;
		private PacketKeys2 previousKeys;
		private long keyUpdatePacketNumber;
		private bool acceptAnyCertificate;
		private CertificateHandle2 trustedCertificate;
		private CertificateHandle2 serverCertificate;
		private CertificateHandle2 clientCertificate;
		private QuicConnection connection;
	
		/// <summary>
		/// Shared, writable static seeds. Instances hold the last three by reference, so changing
		/// an array's contents affects every instance using it.
		/// </summary>
		public static byte[] SeedBlockOne = new byte[16];
	
		public static byte[] SeedBlockTwo = new byte[12];
		public static byte[] SeedBlockThree = new byte[16];
		public static byte[] SeedBlockFour = new byte[12];
		public static byte[] SeedBlockFive = new byte[20];
	
		private static byte[] seedBlockSix = new byte[20];
	
		public static byte[] ClientKeySeed = new byte[16];
		public static byte[] ServerKeySeed = new byte[12];
		public static byte[] InitialKeySeed = new byte[20];
	}
	
}
