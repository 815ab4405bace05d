/*
 * Wraps a TLS session around a byte sink using the Windows SSPI channel, acting as either the
 * client or the server party. BeginHandshake gets or reuses a credential handle and, for a client,
 * sends the first handshake message. Raw bytes then arrive through EnqueueIncoming, which appends
 * them to dataQueue and has WriteDataToStream drive ContinueHandshake until the handshake
 * finishes, and DecryptWholeRecords after that. The first decryptedAvail bytes of dataQueue hold
 * plaintext and the bytes up to dataQueueAvail are still unprocessed; plaintext is either pushed
 * to the data sink or pulled with ReadPlaintext. Outgoing data goes through EncryptAndSend, which
 * needs the stream sizes that QueryNativeInformation reads once the handshake completes. Status
 * text and certificate decisions go to the event sink, which BeginHandshake uses without a null
 * check, so it must be set first.
 */
using System;
using System.Collections;
using System.Text;
using nsoftware.Sys.Internal.Public;

namespace BlobStorage
{
  /// <summary>
  /// TLS channel built on the Windows security support provider: runs the handshake,
  /// verifies the peer certificate and encrypts and decrypts application data.
  /// </summary>
  internal sealed class SchannelSession : ITimeoutSettings, ISecureChannel
  {
    /// <summary>
    /// Set once by the static constructor when the reported OS version is 5.1. While it is true,
    /// DecryptWholeRecords detects a closing alert itself instead of relying on the provider
    /// status.
    /// </summary>
    public static bool isWindowsXp;
    /// <summary>
    /// True only when the NT version is major 6 with minor 3 or later, or any higher major. While
    /// it is false, doClientHandshake drops the ALPN extension and logs a warning.
    /// </summary>
    public static bool supportsAlpn;

    static SchannelSession()
    {
      isWindowsXp = false;
      supportsAlpn = false;
      Version version = Environment.OSVersion.Version;
      // Taken from Environment.OSVersion separately from the NT version query below, so this flag
      // does not depend on that query succeeding.
      isWindowsXp = version.Major == 5 && version.Minor == 1;

      // ALPN extension is not supported on Windows 8.0/Windows Server 2012.
      try
      {
        // The packed value is read with the major version in the high 16 bits and the minor
        // version in the low 16 bits. For example, 0x00060003 gives 6.3 and sets supportsAlpn,
        // while 0x00060002 leaves it false. Any exception from the query leaves it false as well.
        int wv = RtlLib.GetWin32NTVersion();
        int minor = wv & 0xffff;
        int major = wv >> 16;
        supportsAlpn = major > 6 || (major == 6 && minor >= 3);
      }
      catch (System.Exception) { }
    }

    #region Private Vars

    /// <summary>
    /// Context request flags passed to every InitalizeSecurityContext call, to GetSecurityContext
    /// in ContinueHandshake (where a server may OR in one extra bit) and to BuildAlertMessage.
    /// </summary>
    private const uint RequestFlags = 0xC11C;

    /// <summary>
    /// Chooses whether reads and sink hand-offs are limited to decryptedAvail. It is cleared again
    /// when the peer signals the end of the session.
    /// </summary>
    bool handshakeComplete = false;
    /// <summary>
    /// Switches EncryptAndSend between encrypting and passing bytes through unchanged. Because it
    /// is cleared after the first close, writeSSLCloseMessage runs at most once per session.
    /// </summary>
    bool encryptionActive = false;
    /// <summary>
    /// Once set, the sink's NN is called with true as soon as dataQueue has been fully drained,
    /// either by ReadPlaintext or by WriteDataToStream.
    /// </summary>
    bool remoteCloseReceived = false;
    /// <summary>
    /// While true, incoming bytes go to ContinueHandshake, EncryptAndSend throws instead of
    /// sending, and HasBufferedData reports nothing.
    /// </summary>
    bool handshakeInProgress = false;
    bool partyIsClient = true;
    /// <summary>
    /// Set by DecryptWholeRecords when the peer asks to renegotiate and that is allowed.
    /// WriteDataToStream consumes it by restarting the handshake, either inside its loop (server)
    /// or after it (client).
    /// </summary>
    bool renegotiationRequested = false;
    bool resumeSession = false;
    bool verifyPeer = true;
    bool credentialOption = false;
    bool includeFullChain = false;
    bool allowRenegotiate = true;
    ValidationSettings settings = new ValidationSettings();
    int serviceClass = 0;
    int enabledProtocols = 0;
    int verificationFlags = 0;
    /// <summary>
    /// Count of bytes at the front of dataQueue that are decrypted plaintext. It never exceeds
    /// dataQueueAvail, and every read or hand-off lowers both counters together.
    /// </summary>
    int decryptedAvail = 0;
    /// <summary>
    /// Total bytes held in dataQueue: plaintext first, then bytes not yet consumed by the handshake
    /// or by decryption.
    /// </summary>
    int dataQueueAvail = 0;
    /// <summary>
    /// The three native sizes stay zero until QueryNativeInformation runs after the handshake.
    /// EncryptAndSend uses them to chunk plaintext and lay out outputBuffer.
    /// </summary>
    int nativeHeaderMaxSize = 0;
    int nativeMaxMessages = 0;
    int nativeTrailerMaxSize = 0;
    int chainFlags = 0;
    string serverName = "";
    string targetName = "";
    string requestedHostName = "";
    string alpnProtocols = "";
    string selectedAlpnProtocol = "";
    /// <summary>
    /// Filled during and after the handshake with the negotiated version, cipher, key size, key
    /// exchange and suite name under fixed SSLNegotiated keys.
    /// </summary>
    Hashtable negotiationInfo = new Hashtable(6);
    string trustedCa = "";
    /// <summary>
    /// Allocated at 64 KiB by BeginHandshake and grown by EnqueueIncoming, so EnqueueIncoming needs
    /// BeginHandshake to have run first.
    /// </summary>
    byte[] dataQueue = null;
    /// <summary>
    /// Sized by QueryNativeInformation as header plus maximum message plus trailer, so one chunk
    /// can be encrypted in place with room on both sides.
    /// </summary>
    byte[] outputBuffer = null;

    /// <summary>
    /// outputLock serializes EncryptAndSend callers. dataQueueLock is held by EnqueueIncoming
    /// around both appending and the processing that follows.
    /// </summary>
    object outputLock = new object();
    object dataQueueLock = new object();

    /// <summary>
    /// Can outlive one session: with resumeSession set, BeginHandshake keeps it when its recorded
    /// options still match, and GetCredentials and SetCredentials move it between sessions.
    /// </summary>
    CredentialHandle credentials = null;
    /// <summary>
    /// Filled by reference by the first InitalizeSecurityContext or GetSecurityContext call, used
    /// by every later encrypt, decrypt and query call, and deleted by ShutdownCreds.
    /// </summary>
    SecHandle secContext = null;
    CertificateHandle clientCertificate = null;
    IDataSink dataSink = null;
    ISslEvents eventSink = null;

    #endregion

    #region Publics

    /// <summary>
    /// Only stores options. No native handle is acquired until BeginHandshake.
    /// </summary>
    public SchannelSession(bool pIsClient, bool pCredentialOption, int pServiceClass, string pRequestedHostName, int pVerificationFlags, bool pResumeSession, int pChainFlags, bool pIncludeFullChain)
      : base(new object())
    {
      partyIsClient = pIsClient;
      this.credentialOption = pCredentialOption;
      serviceClass = pServiceClass;
      requestedHostName = pRequestedHostName;
      verificationFlags = pVerificationFlags;
      resumeSession = pResumeSession;
      chainFlags = pChainFlags;
      includeFullChain = pIncludeFullChain;
    }

    /// <summary>
    /// When this object is destroyed, the associated security context is deleted.
    /// </summary>
    ~SchannelSession()
    {
      // Deletes the native security context when the object is collected. Exceptions are swallowed
      // so that the finalizer itself never throws.
      try
      {
        ShutdownCreds();
      }
      catch { }
    }

    public void SetServerName(string value)
    {
      serverName = value;
    }

    public void SetTargetName(string value)
    {
      targetName = value;
    }

    public void SetVerifyPeer(bool value)
    {
      this.verifyPeer = value;
    }

    public void SetClientCertificate(CertificateHandle value)
    {
      clientCertificate = value;
    }

    public object GetCredentials()
    {
      return credentials;
    }

    public void SetCredentials(object value)
    {
      // Pairs with GetCredentials so a credential handle can be carried into another session for
      // resumption. Any value other than a CredentialHandle makes the cast throw.
      credentials = (CredentialHandle)value;
    }

    public void SetProtocols(int value)
    {
      this.enabledProtocols = value;
    }

    public void SetOwner(ISessionOwner value)
    {
    }

    /// <summary>
    /// Values that do not implement ISslEvents are ignored and leave the previous sink in place.
    /// </summary>
    public void SetEventSink(Object value)
    {
      if (value is ISslEvents) eventSink = (ISslEvents)value;
    }

    public void SetResumeSession(bool value)
    {
      resumeSession = value;
    }

    public void SetPreferPemChain(bool value)
    {
      // When true, GetServerCertInfo reports the whole chain as PEM text instead of only the peer
      // certificate.
      includeFullChain = value;
    }

    public void SetAllowRenegotiate(bool value)
    {
      this.allowRenegotiate = value;
    }

    public object GetSecurityContext()
    {
      return secContext;
    }

    public void SetAlpnProtocols(string value)
    {
      alpnProtocols = value;
    }

    /// <summary>
    /// Returns the ALPN protocol that ContinueHandshake takes from the server hello. The value is
    /// empty before that point and stays empty for a server party.
    /// </summary>
    public string GetNegotiatedCipher()
    {
      return selectedAlpnProtocol;
    }

    public void SetSettings(ValidationSettings value)
    {
      this.settings = value;
    }

    public void SetTrustedCa(string value)
    {
      trustedCa = value;
    }

    /// <summary>
    /// Returns the live table rather than a copy, so later handshakes on this object update what
    /// callers hold.
    /// </summary>
    public Hashtable GetNegotiationInfo()
    {
      return negotiationInfo;
    }

    /// <summary>
    /// Starts the secure session on top of the given data sink. Credentials are acquired
    /// (or reused when resuming) and, for a client, the handshake is begun.
    /// </summary>
    public void BeginHandshake(IDataSink sink)
    {
      dataSink = sink;
      // Each handshake starts with a fresh 64 KiB queue, and bytes left from an earlier session
      // are discarded.
      dataQueue = new byte[65536];
      remoteCloseReceived = false;
      handshakeComplete = encryptionActive = false;
      selectedAlpnProtocol = "";
      handshakeInProgress = true;

      try
      {
        IntPtr certContext = clientCertificate == null ? IntPtr.Zero : clientCertificate.GetHandle();

        // Resumption keeps the old handle only when Matches agrees with every current option and
        // the client certificate. Otherwise the handle is disposed here and a new one is acquired
        // below.
        if (resumeSession && credentials != null)
        {
          if (!credentials.Matches(enabledProtocols, partyIsClient, verifyPeer, credentialOption, serviceClass, serverName, requestedHostName, certContext))
          {
            credentials.Dispose();
            credentials = null;
          }
        }

        // Reached both when resumption is off and when the check above discarded the handle. With
        // resumption off, any existing handle is disposed before a new one is acquired.
        if (!resumeSession || credentials == null)
        {
          try
          {
            if (credentials != null)
            {
              credentials.Dispose();
              credentials = null;
            }

            // A native failure becomes error 273 here, and the outer catch then wraps it in
            // another MailProtocolException.
            SecHandle negotiatedCredHandle = CertLib.AcquireCredentials(enabledProtocols, partyIsClient, verifyPeer, credentialOption, serviceClass, serverName, requestedHostName, certContext, null);
            credentials = new CredentialHandle(negotiatedCredHandle);
            credentials.Configure(enabledProtocols, partyIsClient, verifyPeer, credentialOption, serviceClass, serverName, requestedHostName, certContext);
            eventSink.FireSSLStatus(DescribeEnabledProtocols(enabledProtocols));
          }
          catch (NSSystemException e)
          {
            throw new MailProtocolException(e, 273, e.Message);
          }
        }
        else
        {
          eventSink.FireSSLStatus("Resuming previous SSL session.");
        }

        // Only a client sends first. A server waits for the client hello to arrive through
        // EnqueueIncoming.
        if (partyIsClient)
        {
          eventSink.FireSSLStatus("Starting secure channel handshake.");
          doClientHandshake();
        }
        // Starts decryptedAvail at the current queued count, rather than keeping a value left over
        // from an earlier session.
        decryptedAvail = dataQueueAvail;
      }
      catch (Exception e)
      {
        throw new MailProtocolException(e);
      }
    }

    /// <summary>
    /// Determines whether buffered data is available.
    /// </summary>
    /// <returns>boolean, whether data can be read.</returns>
    public bool HasBufferedData()
    {
      // After the handshake, only decrypted bytes count. Before any handshake, raw queued bytes
      // count as readable. During a handshake nothing is readable.
      if (handshakeComplete)
      {
        return decryptedAvail > 0;
      }
      else if (!handshakeInProgress)
      {
        return dataQueueAvail > 0;
      }
      return false;
    }

    /// <summary>
    /// Reads a specified number of bytes in a specified position from this pipeline level.
    /// </summary>
    /// <param name="rArray">The buffer to read data into.</param>
    /// <param name="off">The offset at which to start writing in the buffer.</param>
    /// <param name="pLen">The number of bytes to read.</param>
    /// <returns>The number of bytes actually read.</returns>
    public int ReadPlaintext(byte[] rArray, int off, int pLen)
    {
      // The request is clamped first to the room after off in rArray, then to what may be read:
      // decrypted bytes after the handshake, or all queued bytes otherwise. For example, a
      // 100-byte array with off 90 and pLen 50 gives 10, and with decryptedAvail 4 the result is
      // 4.
      pLen = Math.Min(rArray.Length - off, pLen);
      if (handshakeComplete)
      {
        pLen = Math.Min(decryptedAvail, pLen);
      }
      else
      {
        pLen = Math.Min(dataQueueAvail, pLen);
      }
      Array.Copy(dataQueue, 0, rArray, off, pLen);
      // Shifts the remaining bytes to index 0, so readable data always starts at the front of the
      // queue.
      Array.Copy(dataQueue, pLen, dataQueue, 0, dataQueueAvail - pLen);
      dataQueueAvail -= pLen;
      if (handshakeComplete)
      {
        decryptedAvail -= pLen;
      }
      // Once the peer has closed and the last byte has been read out, the close message is written
      // back and NN is called with true.
      if (remoteCloseReceived && dataQueueAvail == 0)
      {
        writeSSLCloseMessage();
        dataSink.NN(true);
      }
      return pLen;
    }

    /// <summary>
    /// Buffers incoming data and processes it.
    /// </summary>
    /// <param name="rArray">The buffer to store.</param>
    /// <param name="pOffset">The offset into the buffer from which to store it.</param>
    /// <param name="pLen">The number of bytes to store.</param>
    public void EnqueueIncoming(byte[] rArray, int pOffset, int pLen)
    {
      lock (dataQueueLock)
      {
        // Grows the queue only when the new bytes do not fit after dataQueueAvail, and the new
        // size is exactly dataQueueAvail + pLen + 1. For example, a 65536-byte queue holding 65000
        // bytes that receives 1000 more becomes 66001 bytes.
        if (pLen > (dataQueue.Length - dataQueueAvail))
        {
          byte[] nBuff = new byte[dataQueueAvail + pLen + 1];
          Array.Copy(dataQueue, 0, nBuff, 0, dataQueue.Length);
          dataQueue = nBuff;
        }
        Array.Copy(rArray, pOffset, dataQueue, dataQueueAvail, pLen);
        // dataQueueAvail is raised inside WriteDataToStream, not here. A zero-length call arrives
        // there unchanged and is handled as a disconnect.
        WriteDataToStream(pLen);
      }
    }

    /// <summary>
    /// Processes the specified number of bytes just added to the internal buffer.
    /// </summary>
    /// <param name="len">The number of bytes written.</param>
    private void WriteDataToStream(int len)
    {
      // A zero length means the remote end has gone. During a handshake this only logs the event
      // and ends the handshake, leaving handshakeComplete false.
      if (len == 0)
      {
        if (handshakeInProgress)
        {
          string rsMsg = "Remote end disconnected during SSL handshake.";
          eventSink.FireSSLStatus(rsMsg);
          handshakeInProgress = false;
        }
      }
      else
      {
        dataQueueAvail += len;

        if (handshakeInProgress)
        {
          eventSink.FireSSLStatus("Receiving " + len.ToString() + " bytes of handshake data.");
        }

        // Continue processing while we have data and are still handshaking or
        // we are ready to decrypt more...
        bool go = (handshakeComplete || handshakeInProgress);

        // Each pass performs one step. ContinueHandshake and DecryptWholeRecords return true only
        // when more already-queued bytes can be processed, so the loop stops when it has to wait
        // for input. If the handshake finishes mid-loop, the next pass decrypts any records that
        // arrived with the final handshake message.
        while (go)
        {
          // A server answers a renegotiation request by re-entering the handshake within this
          // loop, while a client restarts its handshake after the loop.
          if (renegotiationRequested && !partyIsClient)
          {
            // We are a server and have received a request to renegotiate.
            handshakeInProgress = true;
            renegotiationRequested = false;
          }

          if (handshakeInProgress)
          {
            // Still handshaking
            go = ContinueHandshake();
          }
          else if (handshakeComplete)
          {
            // Ready to decrypt more data!
            go = DecryptWholeRecords();
          }
        }
      }

      // A client sends a fresh client hello before switching back to handshaking. A server reaches
      // this only when the request arrived on the final loop pass, and here it just switches to
      // handshaking.
      if (renegotiationRequested)
      {
        if (partyIsClient)
        {
          doClientHandshake();
        }
        handshakeInProgress = true;
        renegotiationRequested = false;
      }

      // Outside a handshake, readable bytes are offered to the sink through OE. The count it
      // returns is removed from the front of the queue and the rest is shifted down. When no
      // handshake has completed, raw queued bytes are offered instead.
      if (!handshakeInProgress)
      {
        int copyLen = handshakeComplete ? decryptedAvail : dataQueueAvail;
        copyLen = dataSink.OE(dataQueue, 0, copyLen);

        if (handshakeComplete)
        {
          decryptedAvail -= copyLen;
        }

        dataQueueAvail -= copyLen;
        Array.Copy(dataQueue, copyLen, dataQueue, 0, dataQueueAvail);
      }

      // The same close signal as in ReadPlaintext, raised once the sink has taken everything that
      // was queued.
      if (remoteCloseReceived && dataQueueAvail == 0)
      {
        dataSink.NN(true);
      }
    }

    /// <summary>
    /// This routine encrypts the outgoing data and passes it along to the next
    /// level below this one.
    /// </summary>
    /// <param name="byReference">
    /// The data to be encrypted.</param>
    /// <param name="offset">
    ///	Offset in data from which to read.</param>
    /// <param name="len">
    /// Amount of data to be encrypted.</param>
    /// <param name="dataType">
    ///	Indication of what kind of data this is.</param>
    public void EncryptAndSend(byte[] byReference, int offset, int len, int dataType)
    {
      lock (outputLock)
      {
        ThrowPendingErrors();
        if (handshakeInProgress)
        {
          // Data sent during a handshake is neither queued nor encrypted. It is refused with a
          // SocketException carrying code 10035, and the caller gets the bytes back to send later.
          throw new System.Net.Sockets.SocketException(10035);
        }

        if (encryptionActive)
        {
          // Plaintext is split into chunks no larger than the provider's maximum message size.
          // Each chunk is copied after the header space and encrypted in outputBuffer. For
          // example, with a 16384-byte maximum, 40000 bytes go out as 16384, 16384 and 7232.
          while (len > 0)
          {
            int thislen = Math.Min(len, nativeMaxMessages);

            Array.Copy(byReference, offset, outputBuffer, nativeHeaderMaxSize, thislen);

            int encryptedDataSize = 0;
            try
            {
              encryptedDataSize = SSLSockFilter.Encrypt(outputBuffer, nativeHeaderMaxSize, nativeTrailerMaxSize, thislen, secContext);
            }
            catch (NSSystemException e)
            {
              throw new MailProtocolException(e, 283, e.Message);
            }

            // Each encrypted record goes to the sink as type 1 with its plaintext length, whatever
            // dataType the caller passed.
            dataSink.Ol(outputBuffer, 0, encryptedDataSize, 1, thislen);

            // For dataType 2 each chunk's plaintext is also handed to NK, and for dataType 3 NK is
            // called with null once per chunk.
            if (dataType == 2)
            {
              byte[] certData = new byte[len];
              Array.Copy(byReference, offset, certData, 0, thislen);
              dataSink.NK(certData);
            }
            else if (dataType == 3)
            {
              dataSink.NK(null);
            }

            len -= thislen; offset += thislen;
          }
        }
        else
        {
          // Without encryption the bytes go to the sink unchanged and keep the caller's dataType.
          dataSink.Ol(byReference, offset, len, dataType, len);
        }
      }
    }

    public void ShutdownSafely()
    {
      try
      {
        // Failures are stored through SetError instead of being thrown, so
        // callCustomizationHandler can call this while it is already reporting an error.
        writeSSLCloseMessage();
      }
      catch (Exception e)
      {
        SetError(e);
      }
    }

    #endregion

    #region Privates

    private void doClientHandshake()
    {
      SecBuffer outsecbuf;
      outsecbuf = default(SecBuffer);

      uint inSecurityContextReqAttrib;
      uint outSecurityContextSetAttrib = 0;
      ulong timestamp = 0;
      inSecurityContextReqAttrib = RequestFlags;
      int lmessage = 0;

      // ALPN bytes are built from alpnProtocols and dropped with a warning where the OS check
      // found no support. A null or empty list sends no extension.
      byte[] asnExt = getAlpnExtensionRequest();
      if (asnExt != null && !supportsAlpn)
      {
        asnExt = null;
        // Log a warning
        if (eventSink != null)
        {
          eventSink.FireSSLStatus("WARNING: The ALPN extension is not supported on this system. The ALPN extension is only supported on Windows 8.1/Windows Server 2012 or later.");
        }
      }

      if (asnExt == null)
      {
        // secContext is passed by reference, so this first call creates the context that every
        // later call uses.
        lmessage = SSLSockFilter.InitalizeSecurityContext(credentials.GetCredentials(), targetName, inSecurityContextReqAttrib, ref outSecurityContextSetAttrib, ref timestamp, ref secContext, null, 0, ref outsecbuf);
      } else
      {
        lmessage = SSLSockFilter.InitalizeSecurityContext(credentials.GetCredentials(), targetName, inSecurityContextReqAttrib, ref outSecurityContextSetAttrib, ref timestamp, ref secContext, asnExt, (uint)asnExt.Length, ref outsecbuf);
      }

      // The hello is logged and sent, and the handshake marked in progress, only when the provider
      // asks to continue and returns a non-empty buffer. Any other status leaves the flags as
      // BeginHandshake set them. The native buffer is freed even if sending throws.
      if (lmessage == 0x00090312 && outsecbuf.cbBuffer != 0 && SSLSockFilter.GetPVBuffer(outsecbuf) != IntPtr.Zero)
      { // Full handshake
        try
        {
          if (eventSink != null)
          {
            eventSink.FireSSLStatus(GetAsciiDecodedHandshake(SSLSockFilter.GetBuffer(outsecbuf)));
            eventSink.FireSSLStatus("Sending " + outsecbuf.cbBuffer.ToString() + " bytes of handshake data.");
          }
          sendMessageBufferToNetwork(outsecbuf);
          handshakeInProgress = true;
        }
        finally
        {
          SSLSockFilter.FreeContextBuffer(outsecbuf);
        }
      }
    }

    private bool ContinueHandshake()
    {
      // inbuffers is shared between GetSecurityContext and SaveExtra, which uses it to work out
      // the queue count after this step.
      SecBuffer[] inbuffers = new SecBuffer[2];
      SecBuffer outbuf;
      outbuf = default(SecBuffer);

      uint reqcontattr;
      uint outattr = 0;
      ulong outtime = 0;
      int iasc = 0;

      reqcontattr = RequestFlags;

      bool isServer = !partyIsClient;
      string certSide = isServer ? "client" : "server";
      // Only a server with verifyPeer set ORs the value 2 into the request flags. A client always
      // uses RequestFlags unchanged.
      bool appAuth = isServer ? verifyPeer : false;

      if (appAuth)
      {
        reqcontattr |= 2;
      }

      // The offset and length passed in come from decryptedAvail and dataQueueAvail, so the
      // handshake reads only the part of the queue after the plaintext region.
      iasc = SSLSockFilter.GetSecurityContext(dataQueue, inbuffers, reqcontattr, credentials.GetCredentials(), isServer, dataQueueAvail, decryptedAvail, ref outbuf, ref secContext, ref outattr, ref outtime);

      bool hasOutput;
      // Output is processed for success and continue statuses. For other failures it is processed
      // only when the returned attributes contain the 0x4000 bit, so some failing steps still send
      // what the provider produced.
      if (iasc != 0 && iasc != 0x00090312)
      {
        hasOutput = iasc < 0 && (outattr & 0x4000) != 0;
      }
      else
      {
        hasOutput = true;
      }

      if (hasOutput)
      {
        if (isServer)
        {
          // A server logs the cipher list of the client hello. Once that hello parses completely,
          // it reads the chosen version and suite back from its own outgoing server hello.
          if (GetRecordType(dataQueue) == 1)
          { // Client hello
            int helloLength = 0;
            bool helloReady = outbuf.cbBuffer != 0 ? IsClientHelloReady(dataQueue, ref helloLength) : false;
            if (helloReady)
            {
              eventSink.FireSSLStatus(GetAsciiDecodedHandshake(dataQueue));
              ServerHello selCipherInfo = GetServerHelloCipherInfo(SSLSockFilter.GetBuffer(outbuf));
              eventSink.FireSSLStatus("Selected TLS Version: " + selCipherInfo.GetVersionName());
              eventSink.FireSSLStatus("Selected Cipher Suite: " + selCipherInfo.GetCipherSuiteName());
              try
              {
                // The suite name is cut one character before the first '(', which drops the space
                // before it. A name with no '(' gives a length of -2, so Substring throws and the
                // table is left unchanged.
                string suite = selCipherInfo.GetCipherSuiteName().Substring(0, selCipherInfo.GetCipherSuiteName().IndexOf("(") - 1);
                PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedCipherSuite", suite);
              }
              catch (Exception) {}
            }
          }
        }
        else
        {
          // A client parses the server hello straight from the queue and also takes the ALPN
          // protocol from it. A partial record gives null, and nothing is logged.
          if (GetRecordType(dataQueue) == 2)
          { // Server hello
            ServerHello selCipherInfo = GetServerHelloCipherInfo(dataQueue);
            if (selCipherInfo != null)
            {
              eventSink.FireSSLStatus("Selected TLS Version: " + selCipherInfo.GetVersionName());
              eventSink.FireSSLStatus("Selected Cipher Suite: " + selCipherInfo.GetCipherSuiteName());
              try
              {
                selectedAlpnProtocol = selCipherInfo.GetAlpnProtocol();
                string suite = selCipherInfo.GetCipherSuiteName().Substring(0, selCipherInfo.GetCipherSuiteName().IndexOf("(") - 1);
                PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedCipherSuite", suite);
              }
              catch (Exception) {}
            }
          }
        }

        // Any handshake reply is sent before the status checks below, and the provider buffer is
        // freed even if sending throws.
        if ((outbuf.cbBuffer != 0) && (SSLSockFilter.GetPVBuffer(outbuf) != IntPtr.Zero))
        {
          try
          {
            eventSink.FireSSLStatus("Sending " + outbuf.cbBuffer.ToString() + " bytes of handshake data.");
            sendMessageBufferToNetwork(outbuf);
          }
          finally
          {
            SSLSockFilter.FreeContextBuffer(outbuf);
          }
        }
      }

      // Returning false stops the loop with the queue untouched, so the next EnqueueIncoming call
      // retries the step with more bytes.
      if (iasc == unchecked((int)0x80090318))
      { // Message incomplete, wait for more data
        return false;
      }

      // Any other failure ends the handshake and reports error 276 through HandleError. It then
      // sends a close message and notifies OnHandshakeAborted.
      if (iasc < 0)
      {
        string sfe = string.Format("Error during handshake: {0}", NSSystem.FormatMessage(iasc));
        handshakeInProgress = false;
        HandleError(new MailProtocolException(276, sfe));
        callCustomizationHandler();
        return false;
      }

      // Resets the queue count to the plaintext region, then lets SaveExtra adjust dataQueueAvail
      // from inbuffers, so that bytes the handshake consumed are not fed to it again.
      dataQueueAvail = decryptedAvail;
      SSLSockFilter.SaveExtra(dataQueue, inbuffers, ref dataQueueAvail);

      if (iasc == 0)
      { // The handshake is complete.
        // A client always checks the server certificate. A server checks a client certificate only
        // when verifyPeer is set.
        bool checkPeer = isServer ? verifyPeer : true;
        if (checkPeer)
        {
          IntPtr rchr = IntPtr.Zero;
          String finalMessage = null;
          String commonName = null;
          String issuerName = null;
          String asctext = null;
          String entireIssuer = "";
          int result;

          try
          {
            // Fetches the peer certificate into rchr, which the finally block frees. If the fetch
            // fails, error 280 is reported, but the authentication event still fires with a
            // nonzero result.
            result = SSLSockFilter.QueryContextAttributes(secContext, ref rchr);
            if (result != 0)
            {
              string noCert = "Can't find " + certSide + " certificate. Error " + result.ToString("X8");
              eventSink.FireSSLStatus(noCert);
              ReportException(new MailProtocolException(280, noCert));
            }
            else
            {
              // The expected name is targetName for a client and empty for a server. keyType also
              // differs by role and is passed on to the chain policy check.
              String appProt = isServer ? "" : targetName;
              uint keyType = isServer ? 1u : 2u;
              result = GetServerCertInfo(rchr, appProt, keyType, ref finalMessage, ref commonName, ref issuerName, ref asctext, ref entireIssuer);

              // On a name mismatch, when the 0x80000000 verification bit is clear and a target
              // name is set, the certificate's common and alternative names are matched here. On a
              // match, the check is rerun with that bit set and the bit is cleared again, so it
              // applies only to that single call.
              if (result == unchecked((int)0x800B010F) && (verificationFlags & 0x80000000L) == 0 && !ByteSlicer.IsNullOrEmpty(targetName))
              {
                try
                {
                  CertificateHandle vInfo = new CertificateHandle(ByteSlicer.ToBytes(asctext));
                  if (HostNameMatcher.MatchesName(vInfo.GetCommonName(), targetName) || HostNameMatcher.MatchesAltNames(vInfo.GetSubjectAltNames(), targetName))
                  {
                    verificationFlags |= unchecked((int)0x80000000);
                    result = GetServerCertInfo(rchr, appProt, keyType, ref finalMessage, ref commonName, ref issuerName, ref asctext, ref entireIssuer);
                    verificationFlags &= 0x7FFFFFFF;
                  }
                }
                catch (Exception) {}
              }

              // Revocation is checked only after the chain has passed and only when OCSP or CRL
              // checking is enabled. The first PEM block of the chain text is taken as the leaf. A
              // failure sets result to 1359, so the certificate is rejected below.
              if (result == 0 && (settings.OcspCheck > 0 || settings.CrlCheck > 0))
              {
                int revocationFlags = settings.I();
                string[] usages = CertificateHelper.SplitPemCertificates(entireIssuer);
                CertificateHandle leafCert = new CertificateHandle(7, usages[0], "", commonName);
                string[] badIssuers = new string[1];
                string[] messages = new string[1];
                uint revocation = CertificateHelper.VerifyCertificateChain(leafCert, new ObjectList2(), entireIssuer, "", 0, "", "", badIssuers, messages, revocationFlags);

                if (revocation == 0)
                {
                  eventSink.FireSSLStatus("OCSP/CRL check OK.");
                  result = 0;
                  finalMessage = "OK";
                }
                else
                {
                  result = 1359;
                  finalMessage = messages[0];
                  eventSink.FireSSLStatus(finalMessage);
                  ReportException(new MailProtocolException(280, "OCSP/CRL check failed"));
                }
              }

              // These two statuses can still pass when trustedCa is set. The chain text is split,
              // its first block is taken as the leaf and the rest as intermediates, and the chain
              // is verified against trustedCa.
              if ((result == unchecked((int)0x800B0109) || result == unchecked((int)0x800B010A)) && !ByteSlicer.IsNullOrEmpty(trustedCa))
              {
                string[] usages = CertificateHelper.SplitPemCertificates(entireIssuer);
                CertificateHandle credentialAttrs = new CertificateHandle(7, usages[0], "", "*");

                ObjectList2 arr = new ObjectList2();
                for (int c = 1; c < usages.Length; c++)
                {
                  arr.Add(usages[c]);
                }

                string[] allBadIssuers = new string[1];
                string[] certTitlesIndi = new string[1];
                uint verification = CertificateHelper.VerifyCertificateChain(credentialAttrs, arr, trustedCa, settings.r, "", 0, "", "", allBadIssuers, certTitlesIndi, 0, true);

                if (verification == 0)
                {
                  eventSink.FireSSLStatus("Verified certificate chain with trusted CA certificates successfully");
                  result = 0;
                  finalMessage = "OK";
                }
                else
                {
                  eventSink.FireSSLStatus("Verification of certificate chain with trusted CA certificates failed");
                }
              }

              // Any status left here is reported as error 280, yet the event below still fires and
              // its handler can overrule the outcome.
              if (result != 0)
              {
                string title = "Error verifying " + certSide + " certificate: " + result.ToString("X8");
                eventSink.FireSSLStatus(title);
                ReportException(new MailProtocolException(280, title));
              }
            }

            // accept starts as the computed verdict and is passed as a one-element array, so the
            // handler can change it. A false value aborts through HandleError before the session
            // is marked complete.
            bool[] accept = new bool[1];
            accept[0] = result == 0;
            eventSink.FireSSLServerAuthentication(ByteSlicer.ToBytes(asctext), commonName, issuerName, finalMessage, accept);

            if (!accept[0])
            {
              eventSink.FireSSLStatus(certSide + " certificate verification failed. Aborting connection...");
              SystemException ssfException = new SystemException(certSide + " certificate verification failed. Connection aborted.");
              HandleError(ssfException);
              return false;
            }
          }
          finally
          {
            if (rchr != IntPtr.Zero)
            {
              WinSSL.CertFreeCertificateContext(rchr);
            }
          }
        }

        // Opens the session for encryption, logs the negotiated parameters and sizes the output
        // buffer. EncryptAndSend depends on those sizes.
        handshakeInProgress = false;
        handshakeComplete = encryptionActive = true;

        eventSink.FireSSLStatus(getNegotiatedCipherParams());
        QueryNativeInformation();

        // If session resume is required, confirm that this is an actual resume
        if (settings.u)
        {
          // If the query fails, dwFlags keeps its default of 0, which also fails the check below,
          // so the connection is refused with error 293.
          SecPkgContext_SessionInfo SPSession = default(SecPkgContext_SessionInfo);
          if (SSLSockFilter.QueryContextAttributes(secContext, ref SPSession) != 0)
          {
            eventSink.FireSSLStatus("Failed to query session infomartion");
          }

          if (SPSession.dwFlags != 1)
          {
            HandleError(new MailProtocolException(293, "TLS session is not resumed"));
            return false;
          }
        }
        // A null argument signals a successful end: OnHandshakeEnded gets null and the sink's NE
        // is called without storing any error.
        HandleError(null);
      }

      // This status keeps the loop running even with no further input. A client without a
      // certificate only logs it.
      if (iasc == 0x00090320)
      {
        eventSink.FireSSLStatus("Client certificate requested from server.");
        if (partyIsClient && clientCertificate == null)
        {
          eventSink.FireSSLStatus("Client certificate is not specified.");
        }
        return true;
      }
      // Otherwise the loop continues only while unprocessed bytes remain after the plaintext
      // region.
      return dataQueueAvail > decryptedAvail;
    }

    private string GetAsciiCert(IntPtr pctc)
    {
      // Converts the certificate to PEM text. A missing or empty encoding throws a plain
      // Exception, which escapes from GetServerCertInfo.
      byte[] asb = CertLib.GetDEREncoded(pctc);
      if (asb == null || asb.Length == 0) throw new Exception();
      byte[] auth = ByteSlicer.WrapPem(ByteSlicer.ToBase64(asb), "CERTIFICATE");
      return ByteSlicer.ToText(auth);
    }

    private bool DecryptWholeRecords()
    {
      // The four buffers are filled by DecryptData from the queue bytes between decryptedAvail and
      // dataQueueAvail, then read by LocateData.
      SecBuffer[] inbuffers = new SecBuffer[4];

      int iasc = SSLSockFilter.DecryptData(inbuffers, secContext, dataQueue, decryptedAvail, dataQueueAvail);

      if (iasc == unchecked((int)0x80090318))
      { // Message incomplete, do not decrypt.
        return false;
      }

      // The scan stops at the first empty buffer of type 1, and only then is the first byte of the
      // record compared.
      if (isWindowsXp)
      {
        // the SEC_I_CONTEXT_EXPIRED (0x00090317) error is not reported under Windows XP
        if (iasc == 0)
        {
          for (int x = 1; x < inbuffers.Length; x++)
          {
            if ((inbuffers[x].BufferType == 1) && (inbuffers[x].cbBuffer == 0))
            {
              if (dataQueue[decryptedAvail] == 0x15)
              { // TlsAlertMessage
                iasc = 0x00090317;
              }
              break;
            }
          }
        }
      }

      // When the peer closes, handshakeComplete is cleared so the decrypt loop stops, and our own
      // close message is written back once.
      if (iasc == 0x00090317)
      {
        remoteCloseReceived = true;
        handshakeComplete = false;
        eventSink.FireSSLStatus("Remote end signaled end of session.");

        if (encryptionActive)
        {
          writeSSLCloseMessage();
        }
      }
      else if (iasc == 0x00090321)
      { // Received Renegotiate
        // Renegotiation itself is carried out by WriteDataToStream. When it is disabled, a
        // non-fatal alert with code 100 is sent and decryption carries on.
        if (allowRenegotiate)
        {
          renegotiationRequested = true;
        }
        else
        {
          // just send NO_RENEGOTIATION alert msg.
          eventSink.FireSSLStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
          SendAlert(false, 100);
        }
      }
      else if (iasc != 0)
      { // handle decrypting error...
        // With renegotiation disabled, a decrypt failure first sends a close message and notifies
        // OnHandshakeAborted, and then error 284 is thrown.
        if (!allowRenegotiate)
        {
          callCustomizationHandler();
        }

        String tbErr = "Error decrypting data: " + NSSystem.FormatMessage(iasc);
        throw new MailProtocolException(284, tbErr);
      }

      // LocateData updates both counters from inbuffers. The loop goes on only while the session
      // is open and unprocessed bytes remain.
      SSLSockFilter.LocateData(dataQueue, inbuffers, ref decryptedAvail, ref dataQueueAvail);
      return handshakeComplete ? dataQueueAvail > decryptedAvail : false;
    }

    /// <summary>
    /// Builds the certificate's chain, runs the policy check and returns the policy status. It also
    /// fills in subject, issuer, a readable message, the whole chain as PEM in entireIssuer, and
    /// asctext, which is either that chain or the single certificate depending on includeFullChain.
    /// The serverName parameter hides the field of the same name.
    /// </summary>
    private int GetServerCertInfo(IntPtr pCertContext, String serverName, uint keyType, ref string finalMessage, ref string commonName, ref string issuerName, ref string asctext, ref string entireIssuer)
    {
      // Look up the certificate chain
      IntPtr ChainContext = IntPtr.Zero;
      asctext = "";
      int ret = 0;
      commonName = CertLib.GetSubject(pCertContext);
      issuerName = CertLib.GetIssuer(pCertContext);

      try
      {
        try
        {
          // handleError rethrows the wrapped exception, so chain-building and policy-call failures
          // leave this method as exceptions.
          ChainContext = CertMgrLib.GetChainContext(pCertContext, chainFlags);
        }
        catch (NSSystemException e)
        {
          ret = 274;
          handleError(new MailProtocolException(e));
          return ret;
        }

        CERT_CHAIN_POLICY_STATUS pPolicyStatus = default(CERT_CHAIN_POLICY_STATUS);
        if (!SSLSockFilter.VerifyCertificateChainPolicy(serverName, ChainContext, keyType, verificationFlags, ref pPolicyStatus))
        {
          ret = 275;
          string cocopif = "Cannot verify certificate chain: " + NSSystem.FormatLastError();
          handleError(new MailProtocolException(275, cocopif));
          return ret;
        }

        // The policy status is returned as is, so 0 means the chain passed. For example,
        // 0x800B010F gives the name and code in brackets followed by the mismatch text.
        ret = (int)(pPolicyStatus.dwError);

        finalMessage = serverName + " [" + pPolicyStatus.dwError.ToString("X8") + "] ";

        switch (pPolicyStatus.dwError)
        {
          case 0:
            finalMessage = "OK";
            break;
          case 0x800B010F:
            finalMessage += "The certificate's CN name does not match the passed value.";
            break;
          case 0x80096004:
            finalMessage += "The signature of the certificate cannot be verified.";
            break;
          case 0x800B0110:
            finalMessage += "The certificate is not valid for the requested usage.";
            break;
          case 0x800B0101:
            finalMessage += "A required certificate is not within its validity period.";
            break;
          case 0x800B0102:
            finalMessage += "The validity periods of the certification chain do not nest correctly.";
            break;
          case 0x800B010A:
            finalMessage += "A chain of certificates was not correctly created.";
            break;
          case 0x80096019:
            finalMessage += "The certificate's basic constraints are invalid or missing.";
            break;
          case 0x800B010C:
            finalMessage += "A certificate in the chain has been explicitly revoked by its issuer.";
            break;
          case 0x800B0103:
            finalMessage += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
            break;
          case 0x800B0106:
            finalMessage += "A certificate is being used for a non permitted purpose.";
            break;
          case 0x80092010:
            finalMessage += "The certificate or signature has been revoked.";
            break;
          case 0x800B0109:
            finalMessage += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
            break;
          case 0x80092013:
            finalMessage += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
            break;
          case 0x800B010D:
            finalMessage += "The root certificate is a testing certificate and policy settings disallow test certificates.";
            break;
          case 0x800B010E:
            finalMessage += "The revocation process could not continue. The certificates could not be checked.";
            break;
          default:
            finalMessage += "(unknown status code)";
            break;
        }

        // Walks every simple chain and every element within it, appending each certificate as PEM
        // and separating them with CRLF. ContinueHandshake takes the first block as the leaf.
        if (ChainContext != IntPtr.Zero)
        {
          IntPtr pChain = CertMgrLib.GetChain(ChainContext);
          int chainCount = CertMgrLib.GetChainCount(ChainContext);

          for (int i = 0; i < chainCount; i++)
          {
            //fetch the following from each chain element
            IntPtr pChainElem = CertMgrLib.GetChainElem(pChain);
            int chainElemCount = CertMgrLib.GetChainElemCount(pChain);

            for (int n = 0; n < chainElemCount && CertMgrLib.GetCertContext(pChainElem) != IntPtr.Zero; n++)
            {
              IntPtr pCert = CertMgrLib.GetCertContext(pChainElem);
              if (entireIssuer.Length > 0)
              {
                entireIssuer += "\r\n";
              }

              entireIssuer += GetAsciiCert(pCert);
              pChainElem = CertMgrLib.GetNextChainElem(pChainElem);
            }

            pChain = CertMgrLib.GetNextChain(pChain);
          }
        }

        if (includeFullChain)
        {
          asctext = entireIssuer;
        }
        else
        {
          asctext = GetAsciiCert(pCertContext);
        }
      }
      finally
      {
        // The chain context is released even when the PEM conversion throws.
        if (ChainContext != IntPtr.Zero)
        {
          WinSSL.CertFreeCertificateChain(ChainContext);
        }
      }

      return ret;
    }

    private void QueryNativeInformation()
    {
      SecPkgContext_StreamSizes tsResult;
      tsResult = default(SecPkgContext_StreamSizes);
      // Reads header, trailer and maximum message sizes for this context, and a failure throws
      // through handleError. For example, a header of 5, a maximum of 16384 and a trailer of 36
      // give a 16425-byte buffer.
      int rawr = SSLSockFilter.QueryContextAttributes(secContext, ref tsResult);
      if (rawr != 0)
      {
        handleError(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + rawr.ToString("x")));
      }
      else
      {
        nativeHeaderMaxSize = tsResult.cbHeader;
        nativeMaxMessages = tsResult.cbMaximumMessage;
        nativeTrailerMaxSize = tsResult.cbTrailer;

        try
        {
          outputBuffer = new byte[nativeHeaderMaxSize + nativeMaxMessages + nativeTrailerMaxSize];
        }
        catch (SystemException e)
        {
          handleError(e);
        }
      }
    }

    /// <summary>
    /// Reports an exception to the data sink and the event sink.
    /// </summary>
    private void ReportException(Exception passException)
    {
      // Unlike HandleError, this neither throws nor stores the error, so certificate checking
      // continues after the report. Both sinks receive a MailProtocolException, but the event
      // carries the original message.
      MailProtocolException ssfException;
      if (passException is MailProtocolException)
      {
        ssfException = (MailProtocolException)passException;
      }
      else
      {
        ssfException = new MailProtocolException(passException);
      }

      if (dataSink != null)
      {
        dataSink.NF(ssfException);
      }

      if (eventSink != null)
      {
        ProviderBase provider = eventSink as ProviderBase;
        if (provider != null)
        {
          provider.FireError(ssfException.GetErrorCode(), passException.Message);
        }
      }
    }

    private void sendMessageBufferToNetwork(SecBuffer wBuffer)
    {
      // Copies the provider buffer to managed bytes, and callers still free the native buffer.
      // Handshake bytes go out as type 1, the same as encrypted records.
      byte[] output = SSLSockFilter.GetBuffer(wBuffer);

      if (dataSink != null)
      {
        dataSink.Ol(output, 0, output.Length, 1, output.Length);
      }
    }

    private void ShutdownCreds()
    {
      // Nulling the field keeps a second call from deleting the context again.
      if (secContext != null)
      {
        WinSSL.DeleteSecurityContext.Invoke(secContext);
        secContext = null;
      }
    }

    private void writeSSLCloseMessage()
    {
      if (encryptionActive)
      {
        SecBuffer messageBuffer;
        messageBuffer = default(SecBuffer);

        uint outContextAttrib = 0;
        ulong outExpiry = 0;

        // Applies a shutdown token and asks InitalizeSecurityContext for the resulting close
        // message. A missing context or a failed token returns without clearing encryptionActive.
        if (secContext == null || SSLSockFilter.ApplyControlToken(ref messageBuffer, ref secContext) < 0)
        {
          return;
        }

        int sspiErrorCode = SSLSockFilter.InitalizeSecurityContext(credentials.GetCredentials(), targetName, RequestFlags, ref outContextAttrib, ref outExpiry, ref secContext, null, 0, ref messageBuffer);

        // A negative status sends nothing, but encryption is still switched off below.
        if (sspiErrorCode >= 0)
        {
          if (SSLSockFilter.GetPVBuffer(messageBuffer) != IntPtr.Zero && messageBuffer.cbBuffer != 0)
          {
            try
            {
              sendMessageBufferToNetwork(messageBuffer);
            }
            finally
            {
              SSLSockFilter.FreeContextBuffer(messageBuffer);
            }
          }
        }

        encryptionActive = false; //Don't do it again
      }
    }

    private void callCustomizationHandler()
    {
      // Sends a close message first and then notifies OnHandshakeAborted. Errors during the close
      // are stored rather than thrown, so the notification still runs.
      ShutdownSafely();
      if (eventSink != null)
      {
        ISslCertificateSettings handler = eventSink as ISslCertificateSettings;
        if (handler != null)
        {
          handler.OnHandshakeAborted();
        }
      }
    }

    private void SendAlert(bool isFatal, int alertCode)
    {
      SecBuffer alertBuffer;
      alertBuffer = default(SecBuffer);
      // The role is passed as !partyIsClient. A build failure throws; otherwise the alert bytes
      // are sent the same way as handshake data.
      int status = SSLSockFilter.BuildAlertMessage(ref alertBuffer, credentials.GetCredentials(), secContext, RequestFlags, !partyIsClient, isFatal, (uint)alertCode);
      if (status < 0)
      {
        throw new MailProtocolException(string.Format("Error during build alert message: {0}", NSSystem.FormatMessage(status)));
      }

      if (SSLSockFilter.GetPVBuffer(alertBuffer) != IntPtr.Zero && alertBuffer.cbBuffer != 0)
      {
        try
        {
          sendMessageBufferToNetwork(alertBuffer);
        }
        finally
        {
          SSLSockFilter.FreeContextBuffer(alertBuffer);
        }
      }
    }

    private string getNegotiatedCipherParams()
    {
      SecPkgContext_ConnectionInfo connInfo;
      connInfo = default(SecPkgContext_ConnectionInfo);
      // Builds one status line from the connection info and records version, cipher, key size, key
      // exchange and exchange size in negotiationInfo. A failed query returns early and leaves the
      // table unchanged.
      if (SSLSockFilter.QueryContextAttributes(secContext, ref connInfo) != 0)
      {
        return "Connection info not available.";
      }

      string msg = "Negotiated SSL parameters:";
      uint hashBits = 0;
      msg += " Protocol: ";
      string protocol = "";
      // Each protocol has two flag values that map to one name. Unknown values are shown as eight
      // hex digits, so 0x4000 becomes 00004000.
      switch (connInfo.dwProtocol)
      {
        case 0x1000:
        case 0x2000:
          protocol = "TLS1.3";
          break;
        case 0x400:
        case 0x800:
          protocol = "TLS1.2";
          break;
        case 0x100:
        case 0x200:
          protocol = "TLS1.1";
          break;
        case 0x40:
        case 0x80:
          protocol = "TLS1";
          break;
        case 0x10:
        case 0x20:
          protocol = "SSL3";
          break;
        case 0x4:
        case 0x8:
          protocol = "SSL2";
          break;
        case 0x1:
        case 0x2:
          protocol = "PCT1";
          break;
        default:
          protocol = connInfo.dwProtocol.ToString("X8");
          break;
      }

      msg = msg + protocol + " Cipher: ";
      string cipher = "";
      switch (connInfo.aiCipher)
      {
        case 0x6801:
          cipher = "RC4";
          break;
        case 0x6603:
          cipher = "Triple DES";
          break;
        case 0x6602:
          cipher = "RC2";
          break;
        case 0x6601:
        case 0x660C:
          cipher = "DES";
          break;
        case 0x660A:
          cipher = "Skipjack";
          break;
        case 0x660E:
        case 0x660F:
        case 0x6610:
        case 0x6611:
          cipher = "AES";
          break;
        default:
          cipher = connInfo.aiCipher.ToString("X4");
          break;
      }

      msg = msg + cipher + " Cipher strength: " + connInfo.dwCipherStrength.ToString();
      msg += " Hash: ";
      switch (connInfo.aiHash)
      {
        case 0x8003:
          msg += "MD5";
          hashBits = 128;
          break;
        case 0x8004:
          msg += "SHA";
          hashBits = 160;
          break;
        case 0x800C:
          msg += "SHA256";
          hashBits = 256;
          break;
        case 0x800D:
          msg += "SHA384";
          hashBits = 384;
          break;
        case 0x800E:
          msg += "SHA512";
          hashBits = 512;
          break;
        default:
          msg += connInfo.aiHash.ToString("X4");
          break;
      }

      // A reported hash strength of 0 falls back to the size implied by the algorithm, so SHA256
      // with strength 0 shows 256.
      msg = msg + " Hash strength: " + (connInfo.dwHashStrength == 0 ? hashBits : connInfo.dwHashStrength).ToString();
      msg += " Key exchange: ";
      string keyExchange = "";
      switch (connInfo.aiExch)
      {
        case 0x2400:
        case 0xA400:
          keyExchange = "RSA";
          break;
        case 0xAA04:
          keyExchange = "KEA";
          break;
        case 0xAA02:
          keyExchange = "DH Ephemeral";
          break;
        case 0xAE06:
          keyExchange = "ECDH Ephemeral RSA";
          break;
        default:
          keyExchange = connInfo.aiExch.ToString("X4");
          break;
      }

      msg = msg + keyExchange + " Key exchange strength: " + connInfo.dwExchStrength.ToString();
      PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedVersion", protocol);
      PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedCipher", cipher);
      PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedKeySize", connInfo.dwCipherStrength.ToString());
      PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedKeyExchange", keyExchange);
      PlatformUtil.SetDictionaryValue(negotiationInfo, "SSLNegotiatedKeyExchangeSize", connInfo.dwExchStrength.ToString());
      return msg;
    }

    private void handleError(Exception ex)
    {
      // Always throws, which ends the caller. HandleError, by contrast, records the error and
      // notifies both sinks.
      throw ex;
    }

    private void HandleError(System.Exception e)
    {
      MailProtocolException sslException = null;
      // A null argument stores no error, but OnHandshakeEnded and the sink's NE are still called.
      if (e != null)
      {
        if (e is MailProtocolException)
        {
          sslException = (MailProtocolException)e;
        }
        else
        {
          sslException = new MailProtocolException(e);
        }

        SetError(sslException);
      }

      if (eventSink != null)
      {
        ISslCertificateSettings handler = eventSink as ISslCertificateSettings;
        if (handler != null)
        {
          handler.OnHandshakeEnded(sslException);
        }
      }

      if (dataSink != null)
      {
        dataSink.NE();
      }
    }

    private string DescribeEnabledProtocols(int aOfferedSslVersions)
    {
      string msg = "Enabling TLS versions: ";
      // Each version owns two adjacent bits, the same pairs that getNegotiatedCipherParams maps.
      // For example, 0xF00 gives "Enabling TLS versions: TLS1.2 TLS1.1 ".
      if ((aOfferedSslVersions & 0x3000) != 0) { msg += "TLS1.3 "; }
      if ((aOfferedSslVersions & 0xC00) != 0) { msg += "TLS1.2 "; }
      if ((aOfferedSslVersions & 0x300) != 0) { msg += "TLS1.1 "; }
      if ((aOfferedSslVersions & 0xC0) != 0) { msg += "TLS1.0 "; }
      if ((aOfferedSslVersions & 0x30) != 0) { msg += "SSL3.0 "; }
      if ((aOfferedSslVersions & 0xC) != 0) { msg += "SSL2.0 "; }
      if ((aOfferedSslVersions & 0xC0000000L) != 0) { msg += "UNI "; }
      if ((aOfferedSslVersions & 0x3) != 0) { msg += "PCT1"; }

      return msg;
    }

    private byte[] getAlpnExtensionRequest()
    {
      if (!ByteSlicer.IsNullOrEmpty(alpnProtocols))
      {
        LittleEndianPacketBuffer extBufferProt = new LittleEndianPacketBuffer();

        // Each entry becomes a one-byte length followed by its bytes, and entries over 255
        // characters are skipped. For example, "h2,http/1.1" gives 1+2 and 1+8 bytes, 12 in total.
        string[] allUris = ByteSlicer.Split(alpnProtocols, ",");
        if (allUris.Length == 0) return null;
        LittleEndianPacketBuffer alpnExtensionData = new LittleEndianPacketBuffer();
        byte[] alpData;
        int r = 0;
        while (r < allUris.Length)
        {
          if (allUris[r].Length <= 255)
          {
            //Protocol string is prefixed by count in bytes:
            alpnExtensionData.WriteByte((byte)(allUris[r].Length & 255));
            //Now add protocol string characters
            alpnExtensionData.WriteBytes(ByteSlicer.ToBytes(allUris[r]));
          }
          r++;
        }
        alpData = alpnExtensionData.ToArray();
        // The outer length counts the list plus the six bytes of the two fields written after it,
        // so the 12-byte list gives 18.
        extBufferProt.WriteInt32(alpData.Length + 4 + 2); //outer length
        extBufferProt.WriteInt32(2); //Client type extension
        extBufferProt.WriteUInt16(alpData.Length); //Array length
        extBufferProt.WriteBytes(alpData);
        return extBufferProt.ToArray();
      }
      return null;
    }

    private ServerHello GetServerHelloCipherInfo(byte[] sclienthello)
    {
      //Assumes inputbuffer is one hello TLS record.
      try
      {
        PacketBuffer unpacker = new PacketBuffer();
        unpacker.SetBuffer(sclienthello);
        // Skips the 5-byte record header but keeps its length field. Null is returned when that
        // length plus 5 exceeds the array length, while an over-large record is only logged.
        unpacker.ReadByte();
        unpacker.ReadInt16(); // skip recordtype and version of TLS record
        int l = unpacker.ReadInt16(); // Get length of TLS record
        if ((l + 5) > sclienthello.Length) return null; //Not yet ready

        if (l >= 0x4000)
        {
          eventSink.FireSSLStatus("Error in response record: The server returned a record larger than the maximum supported size (16K).");
        }

        // Skips the handshake type byte, then reads the 3-byte hello length. Any parse error is
        // caught and returns null.
        unpacker.ReadByte();

        l = unpacker.ReadInt24(); // Get hello length
        if (l > unpacker.GetRemaining()) return null;

        ServerHello hello = new ServerHello();
        hello.Parse(unpacker.ReadBytes(l), new int[1]);
        return hello;
      }
      catch
      {
        return null;
      }
    }

    private bool IsClientHelloReady(byte[] inputbuffer, ref int sbytesused)
    {
      //Assumes inputbuffer is one ClientHello TLS record.
      try
      {
        PacketBuffer unpacker = new PacketBuffer();
        unpacker.SetBuffer(inputbuffer);
        unpacker.ReadByte();
        unpacker.ReadInt16(); // skip recordtype and version of TLS record
        sbytesused = unpacker.ReadInt16(); // Get length of TLS record

        // Returns false when the record length plus its 5-byte header exceeds the array length.
        // Over-large records are only logged.
        if ((sbytesused + 5) > inputbuffer.Length) return false; //Not yet ready

        if (sbytesused >= 0x4000)
        {
          eventSink.FireSSLStatus("Error in response record: The client returned a record larger than the maximum supported size (16K).");
        }

        unpacker.ReadByte();

        sbytesused = unpacker.ReadInt24(); // Get clienthello length
        unpacker.ReadInt16(); // skip versions
        unpacker.ReadBytes(32); // skip nonce
        unpacker.ReadBytes(unpacker.ReadByte()); // skip Session Id
        unpacker.ReadBytes(unpacker.ReadInt16()); // skip cipher suites
        unpacker.ReadBytes(unpacker.ReadByte()); // skip compression methods

        int extLength = unpacker.ReadInt16(); // Get extensions length
        // The hello counts as complete only if its extensions end exactly at the hello length plus
        // 9, which is the 5-byte record header and the 4-byte handshake header. For example, a
        // 200-byte hello must end at offset 209.
        if (!((unpacker.GetPosition() + extLength) == (sbytesused + 9))) return false;
        // Walking each extension as type, length and body must use up the declared total exactly.
        // Any leftover or overrun rejects the hello.
        while (extLength > 0)
        {
          unpacker.ReadInt16(); // extension type
          int cl = unpacker.ReadInt16();
          unpacker.ReadBytes(cl);
          extLength -= (4 + cl);
        }
        if (extLength != 0) return false;
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Gets the handshake message type that follows the TLS record header.
    /// </summary>
    private int GetRecordType(byte[] inputBuffer)
    {
      try
      {
        // Reads the byte at offset 5, just after the record header. ContinueHandshake treats 1 as
        // a client hello and 2 as a server hello, and input that is too short gives -1.
        PacketBuffer unpacker = new PacketBuffer();
        unpacker.SetBuffer(inputBuffer);
        unpacker.ReadByte();
        unpacker.ReadInt16();
        unpacker.ReadInt16();
        return unpacker.ReadByte();
      }
      catch
      {
        return -1;
      }
    }

    private string GetAsciiDecodedHandshake(byte[] plain)
    {
      StringBuilder outStr = new StringBuilder();

      try
      {
        PacketBuffer unpacker = new PacketBuffer();
        unpacker.SetBuffer(plain);

        // Skips the record header, handshake header, version, 32-byte random and session id to
        // reach the cipher suite list. Its byte length is halved to count the 2-byte suites, so 8
        // bytes list 4 names.
        unpacker.ReadByte();
        unpacker.ReadInt16();
        unpacker.ReadInt16(); // skip len
        unpacker.ReadByte(); // skip handshake type
        unpacker.ReadInt24(); // skip length
        unpacker.ReadInt16(); // skip version
        unpacker.ReadBytes(32); // nonce
        unpacker.ReadBytes(unpacker.ReadByte());

        int cLen = unpacker.ReadInt16() / 2;
        outStr.Append("Cipher Suites:\r\n    ");

        for (int i = 0; i < cLen; i++)
        {
          int cs = (unpacker.ReadInt16() & 0xffff);
          if (i > 0) outStr.Append(";\r\n    ");
          outStr.Append(CipherNames.GetName(cs));
        }
      }
      catch
      {
        // malformed hello
        outStr.Length = 0;
      }
      // Returns empty text when parsing failed, because the catch clears whatever had already been
      // appended.
      return outStr.ToString();
    }

    #endregion
  }
}
