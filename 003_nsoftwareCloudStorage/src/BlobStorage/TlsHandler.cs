/*
 * Connects the connection to a TlsConnection engine. It starts the handshake, feeds received
 * handshake bytes in, and takes the engine's callbacks through IDataSink, ISslEvents and
 * ITlsEvents. It derives and holds client and server packet keys for the initial, handshake and
 * application levels, rotates application keys and tracks the key-update window. Initial keys come
 * from a connection id and a salt. Handshake and application keys come from secrets exposed by the
 * engine, so they need StartHandshake to have run.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Quic TLS state class.
  /// </summary>
  internal sealed class TlsHandler : IDataSink, ISslEvents, ITlsEvents 
  {
    /// <summary>
    /// Passed to the TlsConnection constructor in StartHandshake.
    /// </summary>
    private bool isWin32 = true;

    // member variables
    private byte[] originalDestinationId;
    private byte[] lastSecret;
    private string applicationProtocols;
    private TransportParameters2 sslConfig;
    private TlsConnection sslEngine;
    private ByteBuffer inputBuffer;            // TLS handshake data
    private ByteBuffer outputBuffer;
    /// <summary>
    /// 0 before the handshake, 1 while StartHandshake runs, 2 once it returns. OnDataReceived uses
    /// 2 to choose between forwarding and buffering.
    /// </summary>
    private int sslState;
    private PacketKeys earlyKeys;
    private PacketKeys clientInitialKeys;
    private PacketKeys serverInitialKeys;
    private PacketKeys clientHandshakeKeys;
    private PacketKeys serverHandshakeKeys;
    private PacketKeys clientAppKeys;
    private PacketKeys serverAppKeys;
    private byte[] initialSalt;
    private byte[] retryKey;
    private byte[] retryNonce;
    /// <summary>
    /// Remembers the id that produced the current initial keys, so a repeated id skips derivation.
    /// </summary>
    private byte[] lastConnectionId;
    /// <summary>
    /// isUpdatingKey, keyPhase, keyDiscardTime, keyUpdatePkt and previousKeys are set together by
    /// StartKeyUpdating and RotateKeys, and cleared by EndKeyUpdating.
    /// </summary>
    private bool isUpdatingKey;
    private int keyPhase;
    private long keyDiscardTime;
    private PacketKeys previousKeys;
    private long keyUpdatePkt;
    private bool acceptAnyCertificate;
    private CertificateHandle pinnedCertificate;
    private CertificateHandle peerCertificate;
    private CertificateHandle clientCertificate;
    private QuicConnection2 connection;

    public TlsHandler(QuicConnection2 conn) 
    {
      this.isWin32 = true;
      originalDestinationId = ProviderBase.EmptyBytes;
      lastSecret = ProviderBase.EmptyBytes;
      this.applicationProtocols = "";
      this.sslConfig = null;
      this.sslEngine = null;
      this.inputBuffer = new ByteBuffer();
      this.outputBuffer = new ByteBuffer();
      this.sslState = 0;
      earlyKeys = null;
      clientInitialKeys = null;
      serverInitialKeys = null;
      clientHandshakeKeys = null;
      serverHandshakeKeys = null;
      clientAppKeys = null;
      serverAppKeys = null;
      // These start from the static arrays below, and Reset restores the same values.
      initialSalt = InitialSaltSeed;
      retryKey = InitialKeySeed;
      retryNonce = AuthKeySeed;
      lastConnectionId = ProviderBase.EmptyBytes;
      connection = null;
      isUpdatingKey = false;
      keyPhase = 0;
      keyDiscardTime = 0;
      previousKeys = null;
      keyUpdatePkt = - 1;
      acceptAnyCertificate = false;
      pinnedCertificate = null;
      peerCertificate = null;
      clientCertificate = null;

      this.connection = conn;
    }

    public PacketKeys GetZeroRttKeys() 
    {
      return earlyKeys;
    }

    public PacketKeys GetEarlyKeys() 
    {
      return earlyKeys;
    }

    public PacketKeys GetClientInitialKeys() 
    {
      return clientInitialKeys;
    }

    public PacketKeys GetServerInitialKeys() 
    {
      return serverInitialKeys;
    }

    public PacketKeys GetClientHandshakeKeys() 
    {
      return clientHandshakeKeys;
    }

    public PacketKeys GetServerHandshakeKeys() 
    {
      return serverHandshakeKeys;
    }

    public PacketKeys GetClientAppKeys() 
    {
      return clientAppKeys;
    }

    public PacketKeys GetServerAppKeys() 
    {
      return serverAppKeys;
    }

    /// <summary>
    /// The stored value is what StartHandshake passes to SetApplicationProtocols. The engine's
    /// server name comes from connection.at() instead.
    /// </summary>
    public void SetServerName(string name) 
    {
      applicationProtocols = name;
    }

    public int GetKeyPhase() 
    {
      return keyPhase;
    }

    public Boolean IsKeyUpdating() 
    {
      return isUpdatingKey;
    }

    public long GetKeyUpdatePacketNumber() 
    {
      return keyUpdatePkt;
    }

    public PacketKeys GetPreviousKeys() 
    {
      return previousKeys;
    }

    public long GetKeyUpdateDeadline() 
    {
      return keyDiscardTime;
    }

    public System.Collections.Hashtable GetTlsOptions() 
    {
      // sslEngine is null before StartHandshake and after Reset, so this and the other engine
      // queries need a started handshake.
      return this.sslEngine.GetConnectionInfo();
    }

    public TransportParameters2 GetTransportParameters() 
    {
      // Returns null until the engine holds the peer's parameters. Otherwise the bytes are decoded
      // into a new object on each call.
      byte[] buf = this.sslEngine.GetTransportParameters();
      if (buf == null) return null;
      TransportParameters2 config = new TransportParameters2();
      config.Decode(buf);
      return config;
    }

    /// <summary>
    /// Level 0 is initial, 1 is handshake and 2 is application. With isPeer true, a client gets the
    /// client-direction keys and a server the server-direction keys; false gives the opposite. Any
    /// other level, or keys not yet derived, leaves key null and the assignment throws.
    /// </summary>
    public void SetKeyPacketNumber(int level, Boolean isPeer, long val) 
    {
      PacketKeys key = null;
      switch (level)
      {
        case 0:
        {
          if (isPeer)
          {
            key = this.connection.IsClient() ? GetClientInitialKeys() : GetServerInitialKeys();
          }
          else
          {
            key = this.connection.IsClient() ? GetServerInitialKeys() : GetClientInitialKeys();
          }
          break;
        }
        case 1:
        {
          if (isPeer)
          {
            key = this.connection.IsClient() ? GetClientHandshakeKeys() : GetServerHandshakeKeys();
          }
          else
          {
            key = this.connection.IsClient() ? GetServerHandshakeKeys() : GetClientHandshakeKeys();
          }
          break;
        }
        case 2:
        {
          if (isPeer)
          {
            key = this.connection.IsClient() ? GetClientAppKeys() : GetServerAppKeys();
          }
          else
          {
            key = this.connection.IsClient() ? GetServerAppKeys() : GetClientAppKeys();
          }
          break;
        }
        default:
        {
          key = null;
          break;
        }
      }
      key.PacketNumber = val;
    }

    public Boolean HasHandshakeSecrets() 
    {
      // DeriveHandshakeKeys depends on both secrets being present.
      return this.sslEngine.GetClientHandshakeSecret() != null && this.sslEngine.GetServerHandshakeSecret() != null;
    }

    public Boolean HasApplicationSecrets() 
    {
      return this.sslEngine.GetClientAppSecret() != null && this.sslEngine.GetServerAppSecret() != null;
    }

    public void DeriveInitialKeys(byte[] buf) 
    {
      // Reusing the same id keeps the existing keys. A new id rebuilds both initial key sets and
      // clears the other levels so they are derived again later.
      if (!ByteBuffer.BytesEqual(buf, lastConnectionId))
      {
        try
        {
          // The salt and the id are combined through CipherNames.V, then expanded with the labels
          // client in and server in to 32 bytes each. FromSecret with a null config then applies
          // the initial defaults.
          byte[] raw_secrets = CipherNames.V(3, this.initialSalt, buf);
          byte[] v1_client_in = PacketKeys.HkdfExpandLabel(3, raw_secrets, "client in", 32);
          byte[] v1_server_in = PacketKeys.HkdfExpandLabel(3, raw_secrets, "server in", 32);
          this.clientInitialKeys = PacketKeys.FromSecret(v1_client_in, null);
          this.serverInitialKeys = PacketKeys.FromSecret(v1_server_in, null);
          // The id is recorded only after both derivations succeed. If an exception is swallowed,
          // the keys are unchanged and a later call with the same id tries again.
          this.lastConnectionId = buf;
          this.clientHandshakeKeys = null; // calculate on demand
          this.serverHandshakeKeys = null; // calculate on demand
          this.clientAppKeys = null; // calculate on demand
          this.serverAppKeys = null; // calculate on demand
        }
        catch (Exception)
        {
          // secrect extraction failed, then we need to wait for more data
        }
      }
    }

    public void DeriveHandshakeKeys() 
    {
      // Only the client field is checked because both directions are always set together. Both use
      // the engine's read cipher suite.
      if (this.clientHandshakeKeys == null) 
      {
        this.clientHandshakeKeys = PacketKeys.FromSecret(this.sslEngine.GetClientHandshakeSecret(), this.sslEngine.GetReadCipherSuite());
        this.serverHandshakeKeys = PacketKeys.FromSecret(this.sslEngine.GetServerHandshakeSecret(), this.sslEngine.GetReadCipherSuite());
      }
    }

    public void DeriveApplicationKeys() 
    {
      if (this.clientAppKeys == null) 
      {
        this.clientAppKeys = PacketKeys.FromSecret(this.sslEngine.GetClientAppSecret(), this.sslEngine.GetReadCipherSuite());
        this.serverAppKeys = PacketKeys.FromSecret(this.sslEngine.GetServerAppSecret(), this.sslEngine.GetReadCipherSuite());
      }
    }

    public void FeedTlsData(byte[] buf) 
    {
      try
      {
        this.sslEngine.FeedHandshakeData(buf);
      }
      catch (Exception ex)
      {
        // Any engine failure reaches the caller as a MailProtocolException.
        throw new MailProtocolException(ex);
      }
    }

    public byte[] StartHandshake(TransportParameters2 parameters) 
    {
      try
      {
        // Create SSL connection
        this.sslState = 1;
        this.sslEngine = new TlsConnection(this.isWin32, 0);
        this.sslEngine.SetServerName(this.connection.at());
        this.sslEngine.SetEventSinks(this);
        this.sslEngine.SetDeferredSend(true);
        this.sslEngine.SetProtocolMask(12288);
        // The three offered suites match ids 0x1301–0x1303, the only ones FromSecret accepts.
        this.sslEngine.SetHostPattern("TLS_AES_128_GCM_SHA256;" + "TLS_AES_256_GCM_SHA384;" + "TLS_CHACHA20_POLY1305_SHA256");
        this.sslEngine.SetSupportedGroups13("ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1");
        this.sslEngine.SetApplicationProtocols(this.applicationProtocols);
        this.sslEngine.SetTransportParameters(parameters.Encode());
        this.sslEngine.StartHandshake(this);
        // Output the engine produced during StartHandshake was appended to inputBuffer because
        // sslState was 1. It is returned here as the first flight, and later output goes straight
        // to the connection. On an exception, null is returned and sslState stays 1.
        byte[] bytes = this.inputBuffer.ToArray();
        this.inputBuffer.ResetBuffer();
        this.sslState = 2;
        return bytes;
      }
      catch (Exception)
      {
        return null;
      }
    }

    public byte[] ComputeRetryIntegrityTag(byte[] raw_tp, byte[] raw_tp_hdr) 
    {
      try
      {
        PacketBuffer header = new PacketBuffer();
        // The input is laid out as a length byte, raw_tp and then raw_tp_hdr. It is given with
        // retryNonce to an AES-128 suite keyed by retryKey, and an empty payload is sealed. Any
        // exception yields an empty array.
        header.WriteByteValue(raw_tp.Length);
        header.WriteBytes(raw_tp);
        header.WriteBytes(raw_tp_hdr);
        CipherNames cipherConf = PacketKeys.CreateAes128Cipher();
        object settings = cipherConf.a();
        if (settings is TlsSettings) ((TlsSettings)settings).W(false);
        cipherConf.a(this.retryKey, ProviderBase.EmptyBytes);
        cipherConf.I(this.retryNonce, header.ToArray(), null);
        return cipherConf.vh(ProviderBase.EmptyBytes);
      }
      catch (Exception)
      {
        return ProviderBase.EmptyBytes;
      }
    }

    public void RotateKeys() 
    {
      this.clientAppKeys = PacketKeys.UpdateKeys(this.clientAppKeys);
      // The old server keys stay available as previousKeys until EndKeyUpdating clears them.
      this.previousKeys = this.serverAppKeys;
      this.serverAppKeys = PacketKeys.UpdateKeys(this.serverAppKeys);
    }

    public void StartKeyUpdating(long updatePktNum, int updated_keyPhase) 
    {
      // Start and End must alternate; each one throws if called out of turn.
      if (isUpdatingKey == true)
        throw new MailProtocolException("startKeyUpdating: IsKeyUpdating is true");

      isUpdatingKey = true;
      // Before any RTT sample, the deadline is the Clock2.J() value plus 333+664=997.
      keyDiscardTime = Clock2.J() + connection.GetRttEstimator().GetProbeTimeout(0);
      keyUpdatePkt = updatePktNum;
      keyPhase = updated_keyPhase;
      connection.LogVerbose("KeyUpdate Start: PktNum(" + updatePktNum + "), KeyPhase(" + updated_keyPhase + ")");
    }

    public void EndKeyUpdating() 
    {      
      if (isUpdatingKey == false)
        throw new MailProtocolException("endKeyUpdating: IsKeyUpdating is false");

      isUpdatingKey = false;
      keyDiscardTime = 0;
      keyUpdatePkt = - 1;
      previousKeys = null;
      connection.LogVerbose("KeyUpdate End");
    }

    /// <summary>
    /// Returns to the constructor state but keeps connection, applicationProtocols, isWin32 and the
    /// acceptAnyCertificate, pinned and client certificate settings. The buffers are emptied in
    /// place, not replaced.
    /// </summary>
    public void Reset() 
    {
      originalDestinationId = ProviderBase.EmptyBytes;
      lastSecret = ProviderBase.EmptyBytes;
      this.sslConfig = null;
      this.sslEngine = null;
      this.inputBuffer.ResetBuffer();
      outputBuffer.ResetBuffer();
      this.sslState = 0;
      earlyKeys = null;
      clientInitialKeys = null;
      serverInitialKeys = null;
      clientHandshakeKeys = null;
      serverHandshakeKeys = null;
      clientAppKeys = null;
      serverAppKeys = null;
      initialSalt = InitialSaltSeed;
      retryKey = InitialKeySeed;
      retryNonce = AuthKeySeed;
      lastConnectionId = ProviderBase.EmptyBytes;
      isUpdatingKey = false;
      keyPhase = 0;
      keyDiscardTime = 0;
      previousKeys = null;
      keyUpdatePkt = - 1;
      peerCertificate = null;
    }

    // TLS callback methods
    public int ReadDecryptedData(byte[] buf, int off, int len) 
    {
      return 0;
    }

    public void OnDataReceived(byte[] buf, int off, int len, int encryptionLevel, int phaseNo) 
    {
      // Engine output is forwarded only after StartHandshake has finished; before that it collects
      // in inputBuffer.
      if (this.sslState == 2) 
      { // read output after io_established
        this.connection.BuildPacketsForState(buf);
      }
      else
      { // read output before io_established
        this.inputBuffer.AppendBytes(buf);
      }
    }

    public void OnSessionTicket(byte[] data) 
    {
    }

    public void OnError(MailProtocolException se) 
    {
    }

    public void OnHandshakeComplete() 
    {
      this.connection.OnHandshakeConfirmed();
    }

    public void OnHandshakeFlag(Boolean server_initiated) 
    {
    }

    public void OnHandshakeReset() 
    {
    }

    public void FireSSLStatus(string message) 
    {
      this.connection.OnProtocolNegotiated(message);
    }

    public void FireSSLServerAuthentication(byte[] cert, string commonName, string orgUnit, string validFrom, Boolean[] validate) 
    {
      CertificateHandle peer_cert = new CertificateHandle(cert);
      // acceptAnyCertificate forces acceptance. Otherwise, with a pinned certificate, an engine
      // verdict of false and a non-empty aa() value, validate[0] is set to true when ByteSlicer.gv
      // matches that value against HostNameMatcher.K, or else to ByteSlicer.gN of the pinned and
      // peer values.
      if (acceptAnyCertificate)
      {
        validate[0] = true; // accpet client cert
      }
      else if (this.pinnedCertificate != null)
      {
        byte[] pinned_cert_valid_fromHash = this.pinnedCertificate.aa();
        if (!validate[0] && pinned_cert_valid_fromHash.Length != 0)
        {
          if (ByteSlicer.gv(pinned_cert_valid_fromHash, HostNameMatcher.K))
          {
            validate[0] = true;
          }
          else
          {
            validate[0] = ByteSlicer.gN(pinned_cert_valid_fromHash, peer_cert.aa());
          }
        }
      }
      // The connection receives validate after these checks and may change validate[0] again.
      this.peerCertificate = peer_cert; // save peer cert

      // Forwards the above verification to the user, so that they can verify slightly
      // differently if they wish.
      this.connection.OnTlsMessage(cert, commonName, orgUnit, validFrom, validate);
    }

    public void ForwardSslCallback(string name, byte[] cert, string subject, string issuer, string validFrom, Boolean[] validate) 
    {
      // Passes the engine's callback to the connection unchanged, including the shared validate
      // array.
      this.connection.OnHandshakeMessage(name, cert, subject, issuer, validFrom, validate);
    }

    public void ForwardSslInfo(string protocol, string cipher) 
    {
      this.connection.OnCertificateInfo(protocol, cipher);
    }

    public void ForwardSslParameters(string message, string char2, string file, int[] line, string[] func, string[] varName, string[] value) 
    {
      this.connection.OnExtensionReceived(message, char2, file, line, func, varName, value);
    }

    public static byte[] ConstantKeyOne = new byte[16];

    public static byte[] ConstantKeyTwo = new byte[12];

    public static byte[] ConstantKeyThree = new byte[16];

    public static byte[] ConstantKeyFour = new byte[12];

    public static byte[] ConstantKeyFive = new byte[20];

    public static byte[] InitialKeySeed = new byte[16];

    public static byte[] AuthKeySeed = new byte[12];

    public static byte[] InitialSaltSeed = new byte[20];
  }
}
