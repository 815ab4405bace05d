/*
 * Implements a TLS layer over a Windows SSPI security context for an upload session. Received
 * bytes enter through SendPlainAsync into inBuffer. ProcessReceivedAsync then either drives the
 * handshake (StartHandshake and HandshakeAsync) or decrypts records (DecryptRecord), and hands the
 * ready bytes to the session. EncryptAndSendAsync encrypts outgoing data in chunks and writes
 * frames back through the same session. Callers configure the object with the setters and then
 * call OpenAsync, which settles the credential handle and, on the client side, sends the first
 * handshake token. Certificate checks, close_notify and alerts, and status text for the ISslEvents
 * listener are handled here too, and the end of the handshake is reported through Complete.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using nsoftware.Sys.Internal.Public;

namespace BlobStorage
{
    /// <summary>
    /// OpenAsync resets the buffer and the flags, so an instance can be opened again. When
    /// resumeSession is set, the credential handle may carry over between openings.
    /// </summary>
    internal sealed class SslConnection : ExpectClient, IAsyncStreamReader
    {
        /// <summary>
        /// Compared against the status returned by SSLSockFilter.DecryptData in DecryptRecord: this
        /// one marks the peer ending the session.
        /// </summary>
        private const int SEC_I_CONTEXT_EXPIRED = 0x00090317;
        /// <summary>
        /// Compared in DecryptRecord as well: this one marks a renegotiation request from the peer.
        /// </summary>
        private const int SEC_I_RENEGOTIATE = 0x00090321;

        /// <summary>
        /// Both are set once by the static constructor. DecryptRecord reads IsWindowsXp and
        /// StartHandshake reads SupportsAlpn.
        /// </summary>
        public static bool IsWindowsXp, SupportsAlpn;
        static SslConnection()
        {
            IsWindowsXp = false;
            SupportsAlpn = false;
            // .NET Framework returns 6.2 for Windows 8.1, preventing accessing ALPN procs
            // https://msdn.microsoft.com/en-us/library/windows/desktop/dn481241(v=vs.85).aspx
            Version osVersion = Environment.OSVersion.Version;
            // Environment.OSVersion only decides the XP case; as noted above, the version it
            // reports can be too low to reveal ALPN support.
            IsWindowsXp = osVersion.Major == 5 && osVersion.Minor == 1;
            try
            {
                // The packed value holds the major version in the high 16 bits and the minor
                // version in the low 16. For example, 0x00060003 gives 6.3, which enables ALPN,
                // while 0x00060002 gives 6.2, which does not. Any exception leaves SupportsAlpn
                // false.
                int ver = nsoftware.Sys.Internal.Public.RtlLib.GetWin32NTVersion();
                int minorVer = ver & 0xFFFF;
                int majorVer = ver >> 16;
                SupportsAlpn = majorVer > 6 || (majorVer == 6 && minorVer >= 3);
            }
            catch (Exception)
            {
            }
        }

        // internal fields

        private bool decryptData = false; // Whether incoming records are decrypted.
        /// <summary>
        /// Differs from decryptData: decryptData turns off as soon as the peer ends the session,
        /// while secureChannel turns off only after SendCloseNotify has run. It controls both
        /// encryption in EncryptAndSendAsync and whether close_notify is sent.
        /// </summary>
        private bool secureChannel = false; // Whether the secure channel has been established.
        private bool remoteClosed = false; // Remote end has signaled end of session.
        /// <summary>
        /// While true, EncryptAndSendAsync refuses writes and ProcessReceivedAsync routes received
        /// bytes to HandshakeAsync instead of the session.
        /// </summary>
        private bool inHandshake = false; // Whether the handshake is in progress.
        private bool isClient = true; // Whether we are communicating as client.
        /// <summary>
        /// Set by DecryptRecord on a permitted renegotiation request. ProcessReceivedAsync clears
        /// it and switches back into handshake mode; on the client side it does so by calling
        /// StartHandshake.
        /// </summary>
        private bool renegotiate = false; // Force sending of handshake data.
        private bool resumeSession = false; // Whether the filter should resume ssl session.
        /// <summary>
        /// On the server side this also adds mutual authentication to the handshake request and
        /// decides whether the client certificate is checked. The client checks the server
        /// certificate regardless.
        /// </summary>
        private bool verifyCertificate = true; // Whether the peer's certificate is verified.
        private bool clientAuth = false; // whether the client should authenticate itself to the server.
        private bool returnChain = false; // Whether to return the full certificate chain.
        /// <summary>
        /// When false, a renegotiation request is answered with an alert, and any other decrypt
        /// error aborts the connection before throwing.
        /// </summary>
        private bool allowRenegotiation = true; // Whether to allow renegotiate.

        /// <summary>
        /// HandshakeAsync reads its q and N values to decide on a manual revocation check, passes M
        /// to the CA chain check and tests O for the resumed-session requirement.
        /// </summary>
        private RenegotiationInfo verificationOptions = new RenegotiationInfo();
        private int credentialFlags = 0;
        private int protocols = 0; // Which TLS protocol version(s) to accept.
        /// <summary>
        /// Passed to the chain policy check. HandshakeAsync sets its top bit, 0x80000000, only
        /// around a retried check and clears it afterwards.
        /// </summary>
        private int certOptions = 0;
        /// <summary>
        /// Layout of inBuffer: bytes [0, decryptedLength) are plaintext ready for the session, and
        /// bytes [decryptedLength, bufferLength) are received but not yet processed.
        /// decryptedLength is kept at or below bufferLength.
        /// </summary>
        private int decryptedLength = 0;
        private int bufferLength = 0;
        /// <summary>
        /// headerSize, maxMessageSize and trailerSize come from InitStreamSizes once the handshake
        /// completes. EncryptAndSendAsync cuts plaintext into chunks of at most maxMessageSize and
        /// places each chunk after headerSize bytes of room.
        /// </summary>
        private int headerSize = 0;
        private int maxMessageSize = 0; // max message size.
        private int trailerSize = 0;
        /// <summary>
        /// Passed to CertMgrLib.GetChainContext when the peer's chain is built.
        /// </summary>
        private int chainFlags = 0;

        private string certificateName = "";
        private string targetHost = ""; // Server name.
        private string certStoreName = ""; // For client certificate authentication
        private string alpnProtocols = ""; // For ALPN extension
        /// <summary>
        /// Filled from the server hello on the client side and returned by GetSynchronizeEvents.
        /// OpenAsync resets it to empty.
        /// </summary>
        private string selectedAlpn = ""; // Selected ALPN ext

        /// <summary>
        /// Receives the negotiated version, cipher, key sizes and cipher suite name through
        /// ThreadUtil.i. GetConnectionInfo returns this same table.
        /// </summary>
        private Hashtable connectionInfo = new Hashtable(6);
        private string caCertificatePath = ""; // Trusted CA certificates used to verify the chain.
        /// <summary>
        /// Allocated at 64 KiB by OpenAsync and enlarged by SendPlainAsync when incoming data would
        /// not fit.
        /// </summary>
        private byte[] inBuffer = null; // Buffer for holding input data.
        /// <summary>
        /// Sized by InitStreamSizes to hold one header, one maximum message and one trailer;
        /// encryption writes into it in place.
        /// </summary>
        private byte[] outBuffer = null; // Buffer for holding outgoing data.

        private object readLock = new object(); // Locker for read process.
        private object writeLock = new object(); // Locker for write process.
        /// <summary>
        /// Can be read or replaced through GetCredentials and SetCredentials. OpenAsync reuses it
        /// when resumeSession is set and the options still match.
        /// </summary>
        private CredentialsHandle credentials = null; // the 'client' credentials to use.

        /// <summary>
        /// Created by the first InitalizeSecurityContext or GetSecurityContext call and updated by
        /// reference on later calls. DeleteContext, called from the finalizer, releases it.
        /// </summary>
        private SecHandle context = null; // The ssl context.

        private CertificateHandle2 clientCertificate = null;

        private IUploadSession session = null;

        /// <summary>
        /// Receives status lines, the certificate decision and errors. It is set only when the
        /// listener given to SetStatusListener implements ISslEvents.
        /// </summary>
        private ISslEvents events = null;

        /// <summary>
        /// receiveSemaphore serializes SendPlainAsync calls and sendSemaphore serializes
        /// EncryptAndSendAsync calls. They are independent, so a send can run while received data
        /// is being processed.
        /// </summary>
        private SemaphoreSlim receiveSemaphore = new SemaphoreSlim(1, 1);
        private SemaphoreSlim sendSemaphore = new SemaphoreSlim(1, 1);


        /* constructor */
        public SslConnection(bool isClient, bool clientAuth, int credentialFlags, string certStoreName, int certOptions, bool resumeSession, int chainFlags, bool returnChain) : base (new object())
        {
            // Only stores options. Buffers, credentials and the context are created later by
            // OpenAsync and the handshake.
            this.isClient = isClient;
            this.clientAuth = clientAuth;
            this.credentialFlags = credentialFlags;
            this.certStoreName = certStoreName;
            this.certOptions = certOptions;
            this.resumeSession = resumeSession;
            this.chainFlags = chainFlags;
            this.returnChain = returnChain;
        }

        /* destructor */
        ~SslConnection()
        {
            // Releases the native security context. Exceptions are swallowed because nothing could
            // catch them on the finalizer thread.
            try
            {
                this.DeleteContext();
            }
            catch
            {

            }
        }

        /* public methods */

        public void SetCertificateName(string cert)
        {
            this.certificateName = cert;
        }

        public void SetTargetHost(string host)
        {
            this.targetHost = host;
        }

        public void SetVerifyCertificate(bool verify)
        {
            this.verifyCertificate = verify;
        }

        public void SetClientCertificate(CertificateHandle2 cert)
        {
            this.clientCertificate = cert;
        }

        public object GetCredentials()
        {
            return this.credentials;
        }

        public void SetCredentials(object @object)
        {
            // The cast throws InvalidCastException for an object of another type. Null clears the
            // cached credentials, so OpenAsync acquires new ones.
            this.credentials = (CredentialsHandle)@object;
        }

        public void SetProtocols(int tlsversion)
        {
            this.protocols = tlsversion;
        }

        public void SetLogSink(ICertificateValidator logSink)
        {
        }

        public void SetStatusListener(object listener)
        {
            // A listener that does not implement ISslEvents is ignored, and the previous listener
            // stays in place.
            if (listener is ISslEvents)
            {
                this.events = (ISslEvents)listener;
            }
        }

        public void SetResumeSession(bool resume)
        {
            this.resumeSession = resume;
        }

        public void SetReturnChainInfo(bool returnChainInfo)
        {
            this.returnChain = returnChainInfo;
        }

        public void SetAllowRenegotiation(bool allow)
        {
            this.allowRenegotiation = allow;
        }

        public object GetSecurityContext()
        {
            return this.context;
        }

        public void SetAlpnProtocols(String value)
        {
            this.alpnProtocols = value;
        }

        /// <summary>
        /// Returns the ALPN protocol read from the server hello. It is an empty string before the
        /// handshake reaches that point or when none was read.
        /// </summary>
        public string GetSynchronizeEvents()
        {
            return this.selectedAlpn;
        }

        public void SetVerificationOptions(RenegotiationInfo options)
        {
            this.verificationOptions = options;
        }

        public void SetCaCertificatePath(string path)
        {
            this.caCertificatePath = path;
        }

        public Hashtable GetConnectionInfo()
        {
            return connectionInfo;
        }

        public async Task OpenAsync(IUploadSession uploadSession)
        {
            this.session = uploadSession;
            // A fresh 64 KiB input buffer; SendPlainAsync grows it as needed.
            this.inBuffer = new byte[65536];
            this.remoteClosed = false;
            this.decryptData = this.secureChannel = false;
            this.selectedAlpn = "";
            // Set before any bytes arrive, so received data is treated as handshake input on both
            // sides.
            this.inHandshake = true;

            try
            {
                // cert is zero when no client certificate is set. The same value is used both to
                // compare and to acquire credentials.
                nint cert = this.clientCertificate == null ? IntPtr.Zero : this.clientCertificate.cD();
                // With resumption, cached credentials survive only if every option still matches.
                // Otherwise they are disposed and cleared, so the branch below acquires new ones.
                if (this.resumeSession && this.credentials != null)
                {
                    if (!this.credentials.MatchesOptions(this.protocols, this.isClient, this.verifyCertificate, this.clientAuth, this.credentialFlags, this.certificateName, this.certStoreName,
                        cert))
                    {
                        this.credentials.Dispose();
                        this.credentials = null;
                    }
                }

                if (!this.resumeSession || this.credentials == null)
                {
                    try
                    {
                        // new ssl situation, acquire a new credential handle (i.e., don't use the cached credential)
                        SecHandle creds = null;
                        if (credentials != null)
                        {
                            credentials.Dispose();
                            credentials = null;
                        }
                        // Acquires a new credential handle from the current protocols, role,
                        // verification setting, client-auth flags and certificate store settings.
                        creds = CertLib.AcquireCredentials(protocols, isClient, verifyCertificate, clientAuth, credentialFlags, certificateName, certStoreName, cert, null);

                        this.credentials = new CredentialsHandle(creds);

                        // Configure receives the same option values that MatchesOptions is given
                        // later, so a later OpenAsync can decide whether this handle may be
                        // reused.
                        credentials.Configure(protocols, isClient, verifyCertificate, clientAuth, credentialFlags, certificateName, certStoreName, cert);

                        events.FireSSLStatus(this.DescribeProtocols(this.protocols));
                        creds = null;
                    }
                    catch (NSSystemException ex)
                    {
                        // Credential failures become MailException code 273, which the outer catch
                        // then wraps once more.
                        throw new MailException(ex, 273, ex.Message);
                    }
                }
                else
                {
                    this.events.FireSSLStatus("Resuming previous SSL session.");
                }
                // Only the client speaks first. A server stays in handshake mode and waits for the
                // client hello to arrive through SendPlainAsync.
                if (isClient)
                {
                    this.events.FireSSLStatus("Starting secure channel handshake.");
                    this.StartHandshake();
                }
                // Aligns decryptedLength with bufferLength, so the region of bytes awaiting
                // processing starts out empty.
                this.decryptedLength = this.bufferLength;
            }
            catch (Exception ex)
            {
                throw new MailException(ex);
            }
        }

        // Processes data received from the remote end.
        public async Task SendPlainAsync(byte[] buffer, int offset, int count)
        {
            // Despite its name, this is the receive path. It appends count bytes from buffer to
            // inBuffer and processes them while holding receiveSemaphore, so concurrent calls
            // cannot interleave their buffer updates.
            await this.receiveSemaphore.WaitAsync();
            try
            {
                // resize modifiable buffer, if necessary
                if (count > (inBuffer.Length - bufferLength))
                {
                    // The new buffer holds exactly bufferLength + count + 1 bytes. For example,
                    // with 65536 bytes held and 4000 arriving, it has 69537 bytes; the old content
                    // is copied across.
                    byte[] newdatain = new byte[bufferLength + count + 1];
                    Array.Copy(inBuffer, 0, newdatain, 0, inBuffer.Length);
                    inBuffer = newdatain;
                    newdatain = null;
                }
                // New bytes land after the bytes already held. bufferLength is advanced only
                // later, in ProcessReceivedAsync.
                Array.Copy(buffer, offset, inBuffer, bufferLength, count);

                // A count of 0 signals that the peer disconnected.
                await ProcessReceivedAsync(count);
            }
            finally
            {
                receiveSemaphore.Release();
            }
        }

        /// <summary>
        /// Advances bufferLength by count. It then repeatedly runs a handshake step or a record
        /// decryption while the step reports unprocessed bytes, switches into renegotiation when
        /// requested, and finally offers the ready bytes to the session and compacts the buffer.
        /// </summary>
        private async Task ProcessReceivedAsync(int count)
        {
            // A zero count adds no bytes. The delivery and remote-close handling below still run.
            if (count == 0)
            {
                // remote end disconnected during handshake
                if (inHandshake)
                {
                    // if we're still in handshake phase and the remote end disconnected,
                    // there is an error that will be handled in the layers above...
                    string s = "Remote end disconnected during SSL handshake.";
                    events.FireSSLStatus(s);
                    inHandshake = false;
                }
            }
            else
            {
                bufferLength += count;
                if (inHandshake)
                {
                    events.FireSSLStatus("Receiving " + count.ToString() + " bytes of handshake data.");
                }

                // The loop runs only while a handshake is in progress or the channel is
                // decrypting; in pass-through mode, bytes go straight to delivery below. Each step
                // returns false when it needs more bytes, which ends the loop until the next call.
                bool done = decryptData || inHandshake;
                while (done)
                {
                    // A server that saw a renegotiation request re-enters handshake mode inside
                    // the loop, so the client's new hello still in the buffer is processed in this
                    // same pass.
                    if (renegotiate && !isClient)
                    {
                        inHandshake = true;
                        renegotiate = false;
                    }

                    if (inHandshake)
                    {
                        done = await this.HandshakeAsync();
                    }
                    else
                    {
                        if (decryptData)
                        {
                            done = DecryptRecord();
                        }
                    }
                }
            }
            // A client handles renegotiation only after the loop: it sends a fresh client hello
            // through StartHandshake and then waits in handshake mode for the server's reply.
            if (renegotiate)
            {
                if (isClient)
                {
                    StartHandshake();
                }
                inHandshake = true;
                renegotiate = false;
            }

            if (inHandshake == false)
            {
                // Delivers only plaintext when decrypting, or every held byte in pass-through
                // mode. The session returns how many bytes it took, which may be fewer.
                int consumed = this.decryptData ? this.decryptedLength : this.bufferLength;
                consumed = await this.session.WriteAndFlushAsync(inBuffer, 0, consumed);
                if (this.decryptData)
                {
                    this.decryptedLength -= consumed;
                }
                // Both lengths drop by the consumed amount, so the layout stays aligned after the
                // shift below. For example, with bufferLength 100, decryptedLength 60 and 50 bytes
                // consumed, 50 bytes move to the front, decryptedLength becomes 10 and
                // bufferLength becomes 50.
                this.bufferLength -= consumed;

                // move the remaining data to the start of the buffer
                Array.Copy(inBuffer, consumed, inBuffer, 0, this.bufferLength);
            }
            // check to see if we should shut down from the remote end.
            if (remoteClosed)
            {
                // The session is shut down only once every held byte has been delivered.
                // Otherwise, ReadDecrypted does it when the last bytes are read.
                if (this.bufferLength == 0)
                {
                    this.session.Shutdown(true);
                }
            }
            return;
        }

        /// <summary>
        /// Once the channel is established, encrypts and writes outgoing data; before that,
        /// forwards the data unchanged with the caller's opcode. sendSemaphore keeps the chunks of
        /// concurrent calls from interleaving.
        /// </summary>
        public async Task EncryptAndSendAsync(byte[] buffer, int offset, int count, int opcode)
        {
            await this.sendSemaphore.WaitAsync();
            try
            {
                // ThrowPendingError runs before any write, so a pending failure stops this call
                // before any data leaves.
                ThrowPendingError();
                if (inHandshake)
                {
                    // In a blocking socket, datain() would block until
                    // the handshake is completed by the other party.
                    // Since we're non-blocking, datain() simply tells
                    // top that the EWOULDBLOCK error has occured, and then
                    // top waits until the receive/read event has been
                    // raised sometime later (ie, after the handshake
                    // has completed.)
                    throw new SocketException(10035);
                }

                if (this.secureChannel)
                {
                    int bytesSent = 0;
                    while (count > 0)
                    {
                        // Chunks are at most maxMessageSize bytes. For example, 40000 bytes with a
                        // maximum of 16384 go out as 16384, 16384 and 7232.
                        int size = Math.Min(count, this.maxMessageSize);

                        // Plaintext is placed after headerSize bytes so that Encrypt can write the
                        // header and trailer around it inside outBuffer.
                        Array.Copy(buffer, offset, this.outBuffer, this.headerSize, size);

                        int bytesEncrypted = 0;
                        try
                        {
                            // bytesEncrypted is the full record length, including header and
                            // trailer. Encryption errors become MailException code 283.
                            bytesEncrypted = SSLSockFilter.Encrypt(this.outBuffer, this.headerSize, this.trailerSize, size, this.context);
                        }
                        catch (NSSystemException ex)
                        {
                            throw new MailException(ex, 283, ex.Message);
                        }
                        // Encrypted records are always written with opcode 1 and the plaintext
                        // size, whatever opcode the caller gave.
                        await this.session.WriteFrameAsync(this.outBuffer, 0, bytesEncrypted, 1, size);

                        // After the encrypted write, opcode 2 also forwards a copy of the chunk,
                        // and opcode 3 forwards null, to the session.
                        if (opcode == 2)    // TF_DATAOOB
                        {
                            byte[] cdataout = new byte[size]; // create a new buffer to hold only the required number of bytes, in case the supplied buffer is larger
                            Array.Copy(buffer, offset, cdataout, 0, size);
                            session.ForwardBytes(cdataout);
                            cdataout = null;
                        }
                        else if (opcode == 3)   // TF_EOF
                        {
                            session.ForwardBytes(null);
                        }
                        count -= size;
                        offset += size;
                        bytesSent += size;
                    }
                }
                else
                {
                    // Before the secure channel exists, data passes through unencrypted with the
                    // caller's opcode.
                    await this.session.WriteFrameAsync(buffer, offset, count, opcode, count);
                }
            }
            finally
            {
                sendSemaphore.Release();
            }
        }

        public bool HasBufferedData()
        {
            // True when ReadDecrypted would return at least one byte: plaintext when decrypting,
            // otherwise any held bytes outside the handshake.
            if (this.decryptData)
            {
                return this.decryptedLength > 0;
            }
            else
            {
                return !this.inHandshake && this.bufferLength > 0;
            }
        }

        public int ReadDecrypted(byte[] buffer, int offset, int count)
        {
            // count is clamped first to the room left in buffer and then to the ready bytes, so
            // the result may be smaller than asked, or 0. For example, with bufferLength 100,
            // decryptedLength 60 and a request of 80, 60 bytes are copied, the other 40 move to
            // the front, and the lengths become 40 and 0.
            count = Math.Min(buffer.Length - offset, count);

            if (this.decryptData)
            {
                count = Math.Min(this.decryptedLength, count);
            }
            else
            {
                count = Math.Min(this.bufferLength, count);
            }

            Array.Copy(this.inBuffer, 0, buffer, offset, count);
            Array.Copy(this.inBuffer, count, this.inBuffer, 0, this.bufferLength - count);

            this.bufferLength -= count;
            if (this.decryptData)
            {
                this.decryptedLength -= count;
            }
            // After the peer has ended the session, reading the last held byte sends close_notify
            // and shuts the session down.
            if (this.remoteClosed && this.bufferLength == 0)
            {
                this.SendCloseNotify();
                this.session.Shutdown(true);
            }
            return count;
        }



        // END PUBLIC METHODS/BEGIN PRIVATE METHODS


        // Does the initial SSL handshake.

        private void StartHandshake()
        {
            // Starts a client handshake with no input token. Because ISC_REQ_ALLOCATE_MEMORY is
            // requested, SSPI allocates the output token, which is sent to the server and then
            // freed.
            SecBuffer ocout = new SecBuffer();
            uint ocreq = 0;
            ulong ts = 0;
            int ocres = 0;
            uint requestedSecProperties = AcquireCredentialsLib.ISC_REQ_REPLAY_DETECT | AcquireCredentialsLib.ISC_REQ_SEQUENCE_DETECT | AcquireCredentialsLib.ISC_REQ_CONFIDENTIALITY | AcquireCredentialsLib.ISC_REQ_ALLOCATE_MEMORY | AcquireCredentialsLib.ISC_REQ_STREAM | AcquireCredentialsLib.ISC_REQ_EXTENDED_ERROR;
            byte[] alpnBytes = BuildAlpnExtension();

            // On systems where the static constructor found no ALPN support, the ALPN bytes are
            // dropped with a warning and the handshake proceeds without them.
            if (alpnBytes != null && !SupportsAlpn) 
            {
                alpnBytes = null;
                if (events != null)
                {
                    events.FireSSLStatus("WARNING: The ALPN extension is not supported on this system. The ALPN extension is only supported on Windows 8.1/Windows Server 2012 or later.");
                }
            }
            
            if (alpnBytes == null)
            {
                ocres = SSLSockFilter.InitalizeSecurityContext(this.credentials.GetHandle(), this.targetHost, requestedSecProperties, ref ocreq, ref ts, ref this.context, null, 0, ref ocout);
            }
            else
            {
                ocres = SSLSockFilter.InitalizeSecurityContext(this.credentials.GetHandle(), this.targetHost, requestedSecProperties, ref ocreq, ref ts, ref this.context, alpnBytes, (uint)(alpnBytes.Length), ref ocout);
            }

            // Only a continue-needed status with a non-empty output token is acted on. Any other
            // result sends nothing and leaves inHandshake as OpenAsync set it.
            if ((ocres == SecurityStatusLib.SEC_I_CONTINUE_NEEDED) && (ocout.cbBuffer != 0) && SSLSockFilter.GetPVBuffer(ocout) != IntPtr.Zero)
            {
                try
                {
                    if (this.events != null)
                    {
                        // The output token here is the client hello, so DescribeCipherSuites can
                        // list the offered suites from it.
                        this.events.FireSSLStatus(DescribeCipherSuites(SSLSockFilter.GetBuffer(ocout)));
                        this.events.FireSSLStatus("Sending " + ocout.cbBuffer.ToString() + " bytes of handshake data.");
                    }
                    this.SendToken(ocout);

                    this.inHandshake = true;
                }
                finally
                {
                    // The token is freed in finally, so a failed send does not leak the SSPI
                    // buffer.
                    SSLSockFilter.FreeContextBuffer(ocout);
                }
            }
        }

        // Main entry point for SSL handshake. We process all handshake data here.
        // Returns whether buffered data remains to be processed.

        private async Task<bool> HandshakeAsync()
        {
            SecBuffer[] ocin = new SecBuffer[2]; // will always have at most this many buffers, no need to allocate array each time
            SecBuffer ocout = new SecBuffer();
            uint ocreq = 0;
            uint ocres = 0;
            ulong ts = 0;
            int scr = 0;

            // The same request flags as StartHandshake, used for both roles; the server adds
            // mutual authentication below.
            ocreq = AcquireCredentialsLib.ISC_REQ_REPLAY_DETECT | AcquireCredentialsLib.ISC_REQ_SEQUENCE_DETECT |
                AcquireCredentialsLib.ISC_REQ_CONFIDENTIALITY | AcquireCredentialsLib.ISC_REQ_ALLOCATE_MEMORY |
                AcquireCredentialsLib.ISC_REQ_STREAM | AcquireCredentialsLib.ISC_REQ_EXTENDED_ERROR;

            bool server = !this.isClient;
            // side names the peer for messages: a server checks the client's certificate and a
            // client checks the server's.
            string side = server ? "client" : "server";

            if (server && this.verifyCertificate)
            {
                ocreq |= AcquireCredentialsLib.ASC_REQ_MUTUAL_AUTH;
            }

            // Feeds the unprocessed bytes of inBuffer, described by both lengths, to the context.
            // The status comes back in scr, the returned flags in ocres and any reply token in
            // ocout.
            scr = SSLSockFilter.GetSecurityContext(
                    this.inBuffer,
                    ocin,
                    ocreq,
                    this.credentials.GetHandle(),
                    server,
                    this.bufferLength,
                    this.decryptedLength,
                    ref ocout,
                    ref this.context,
                    ref ocres,
                    ref ts);



            // Output is handled on success, on continue-needed, and on a failure whose returned
            // flags include extended error, because SSPI may still hand back a token to send in
            // that case.
            if (scr == SecurityStatusLib.SEC_E_OK || scr == SecurityStatusLib.SEC_I_CONTINUE_NEEDED || (scr < 0 && (ocres & AcquireCredentialsLib.ISC_REQ_EXTENDED_ERROR) != 0))
            {
                if (server)
                {
                    // The server reads the record at the front of inBuffer. Type 1 is logged as a
                    // client hello, and the server's own reply token is parsed as the server hello
                    // to report the version and suite.
                    if (this.GetRecordType(this.inBuffer) == 1) // client hello
                    {
                        int recSize = 0;
                        if (ocout.cbBuffer != 0 && this.ValidateClientHello(this.inBuffer, ref recSize))  // found client hello
                        {
                            this.events.FireSSLStatus(this.DescribeCipherSuites(this.inBuffer));

                            ServerHello hi = this.ParseServerHello(SSLSockFilter.GetBuffer(ocout));
                            this.events.FireSSLStatus("Selected TLS Version: " + hi.GetVersionName());
                            this.events.FireSSLStatus("Selected Cipher Suite: " + hi.GetCipherSuiteName());

                            try
                            {
                                // Keeps the suite name up to the character before the first '(';
                                // for a name 'NAME (details)' this gives 'NAME'. A name without
                                // '(' makes Substring throw, and the catch leaves the table entry
                                // unset.
                                string sslCipher = hi.GetCipherSuiteName().Substring(0, hi.GetCipherSuiteName().IndexOf("(") - 1);
                                ThreadUtil.i(this.connectionInfo, "SSLNegotiatedCipherSuite", sslCipher);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                else
                {
                    // The client parses the server hello straight from inBuffer. A null result,
                    // such as from a truncated record, skips the reporting.
                    if (this.GetRecordType(this.inBuffer) == 2) // server hello
                    {
                        ServerHello hi = this.ParseServerHello(this.inBuffer);
                        if (hi != null)
                        {
                            this.events.FireSSLStatus("Selected TLS Version: " + hi.GetVersionName());
                            this.events.FireSSLStatus("Selected Cipher Suite: " + hi.GetCipherSuiteName());

                            try
                            {
                                // selectedAlpn is read before the cipher name, so a failing
                                // Substring does not lose it.
                                this.selectedAlpn = hi.GetAlpnProtocol(); // selected ALPN ext
                                string sslCipher = hi.GetCipherSuiteName().Substring(0, hi.GetCipherSuiteName().IndexOf("(") - 1);
                                ThreadUtil.i(this.connectionInfo, "SSLNegotiatedCipherSuite", sslCipher);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Any reply token, including one produced along with a failure status, is sent and
                // freed before the status is judged.
                if (ocout.cbBuffer != 0 && SSLSockFilter.GetPVBuffer(ocout) != IntPtr.Zero)
                {
                    try
                    {
                        this.events.FireSSLStatus("Sending " + ocout.cbBuffer.ToString() + " bytes of handshake data.");
                        this.SendToken(ocout);
                    }
                    finally
                    {
                        SSLSockFilter.FreeContextBuffer(ocout);
                    }
                }
            }

            // On an incomplete message, all bytes stay in inBuffer and the caller stops looping
            // until more arrive.
            if (scr == SecurityStatusLib.SEC_E_INCOMPLETE_MESSAGE)
            {
                return false; // more processing needed
            }
            else if (scr < 0)
            {
                // Any other failure ends the handshake, completes with MailException code 276 and
                // aborts the connection.
                string err = "Error during handshake: " + NSSystem.FormatMessage(scr);
                this.inHandshake = false;
                this.Complete(new MailException(276, err));
                this.Abort();
                return false;
            }

            // Truncating to decryptedLength drops the consumed handshake bytes. SaveExtra then
            // puts back any extra bytes SSPI reported as unconsumed and adjusts bufferLength.
            this.bufferLength = this.decryptedLength;

            // If there is any data extra, save it
            SSLSockFilter.SaveExtra(this.inBuffer, ocin, ref this.bufferLength);

            // scr 0 means the handshake finished. A client checks the server certificate; a server
            // checks the client's only if verifyCertificate is set.
            if (scr == 0L)
            {
                if (server ? this.verifyCertificate : true)
                {
                    IntPtr pRemoteCert = IntPtr.Zero;
                    string status = null, subject = null, issuer = null, certificate = null;
                    string chain = "";
                    int certResult = 0;
                    try
                    {
                        // get the remote party's certificate
                        certResult = SSLSockFilter.QueryContextAttributes(this.context, ref pRemoteCert);
                        // A missing peer certificate is reported without aborting. certResult
                        // stays non-zero, so trustedI below starts false unless the event handler
                        // accepts.
                        if (certResult != 0)
                        {
                            string err = "Can't find " + side + " certificate. Error " + certResult.ToString("X8");
                            this.events.FireSSLStatus(err);
                            this.ReportError(new MailException(280, err));
                        }
                        else
                        {
                            // The client passes targetHost so that the policy check also compares
                            // the host name; the server passes an empty host.
                            certResult = this.VerifyCertificate(pRemoteCert,
                                                // if client, verify host, if server, don't
                                                server ? "" : this.targetHost,
                                                server ? 1u : 2u,
                                                ref status,
                                                ref subject,
                                                ref issuer,
                                                ref certificate,
                                                ref chain);
                            // On a host name mismatch, if bit 0x80000000 of certOptions is not
                            // already set and a target host exists, targetHost is matched with
                            // HostNameMatcher, first against the subject and then against the
                            // alternative names. Exceptions while matching leave the mismatch
                            // result in place.
                            if (certResult == (int)SecurityStatusLib.CERT_E_CN_NO_MATCH && (certOptions & 0x80000000L) == 0 && !StringUtil.IsNullOrEmpty(targetHost))
                            {
                                // the auto-validation allows for * and ? wildcards in the host name on the certificate.
                                // partial host names are accepted as well, e.g. "servername" against "servername.domain.ext".
                                try
                                {
                                    CertificateHandle2 cs = new CertificateHandle2(StringUtil.Pd(certificate));
                                    bool shouldAccept = false;

                                    // partial match the beginning of the hostname
                                    if (HostNameMatcher.MatchesSubject(cs.Bk(), this.targetHost))
                                    {
                                        shouldAccept = true;
                                    }

                                    // partial match the end of the hostname
                                    if (!shouldAccept && HostNameMatcher.MatchesAltNames(cs.BA(), this.targetHost))
                                    {
                                        shouldAccept = true;
                                    }

                                    // if we should accept this hostname, repeat the validation process but ignore the CN_NO_MATCH error
                                    if (shouldAccept)
                                    {
                                        // The bit is set only around this call and cleared right
                                        // after, so later checks start strict again.
                                        certOptions = (int)(certOptions | 0x80000000L);
                                        certResult = this.VerifyCertificate(pRemoteCert, server ? "" : this.targetHost, server ? 1u : 2u,
                                                                                    ref status, ref subject, ref issuer, ref certificate, ref chain);
                                        certOptions = (int)(certOptions & 0x7FFFFFFFL);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // The revocation check runs only after an otherwise successful
                            // verification, and only when q or N of verificationOptions is
                            // positive; T() supplies the flags.
                            if ((certResult == 0L) && (this.verificationOptions.q > 0 || this.verificationOptions.N > 0))
                            {
                                // manually check for revocation using ocsp/crl.
                                int revocationFlags = this.verificationOptions.T();
                                string[] tmpnames = CertificateBuilder.SplitCertificates(chain);
                                // The first certificate in the PEM chain is the one checked.
                                CertificateHandle2 c = new CertificateHandle2(7, tmpnames[0], "", subject);
                                string[] peerCertVerifyMessage2 = new string[1];
                                string[] certTrusted2 = new string[1];
                                uint revocationResult = CertificateBuilder.VerifyCertificateChain(c, new ObjectList(), chain,
                                    "", 0, "", "", peerCertVerifyMessage2, certTrusted2, revocationFlags);

                                // Success forces certResult to 0 and status to OK. Failure sets
                                // certResult to 1359, takes status from certTrusted2 and reports
                                // error 280 without aborting.
                                if (revocationResult == 0)
                                {
                                    this.events.FireSSLStatus("OCSP/CRL check OK.");
                                    certResult = 0;
                                    status = "OK";
                                }
                                else
                                {
                                    certResult = 1359;
                                    status = certTrusted2[0];
                                    this.events.FireSSLStatus(status);
                                    this.ReportError(new MailException(280, "OCSP/CRL check failed"));
                                }
                            }
                            // These two codes are the untrusted-root and bad-chain results listed
                            // in VerifyCertificate. If a CA certificate path is set, the chain
                            // gets a second check against those CAs, with the first certificate as
                            // the target and the rest as intermediates.
                            if ((certResult == unchecked((int)0x800B0109) || certResult == unchecked((int)0x800B010A)) && (!StringUtil.IsNullOrEmpty(this.caCertificatePath)))
                            {
                                // verify the chain against the trusted CA certificates
                                string[] tmpnames = CertificateBuilder.SplitCertificates(chain);
                                CertificateHandle2 c = new CertificateHandle2(7, tmpnames[0], "", "*");
                                ObjectList sans = new ObjectList();
                                for (int nsi = 1; nsi < tmpnames.Length; nsi++)
                                {
                                    sans.Add(tmpnames[nsi]);
                                }
                                string[] peerCertVerifyMessage2 = new string[1];
                                uint chainResult = CertificateBuilder.VerifyChainCore(c, sans, this.caCertificatePath,
                                    this.verificationOptions.M,
                                    "", 0, "", "", peerCertVerifyMessage2, new string[1], 0, true);

                                // Only a successful CA check clears the error; on failure the
                                // original code stays and is reported below.
                                if (chainResult == 0)
                                {
                                    this.events.FireSSLStatus("Verified certificate chain with trusted CA certificates successfully");
                                    certResult = 0;
                                    status = "OK";
                                }
                                else
                                {
                                    this.events.FireSSLStatus("Verification of certificate chain with trusted CA certificates failed");
                                }
                            }
                            // Any remaining non-zero result is reported as error 280 with the code
                            // in hex, but the final decision rests on the event below.
                            if (certResult != 0)
                            {
                                string err = "Error verifying " + side + " certificate: " + certResult.ToString("X8");
                                this.events.FireSSLStatus(err);
                                this.ReportError(new MailException(280, err));
                            }
                        }

                        // trustedI is a one-element array so that the FireSSLServerAuthentication
                        // handler can override the default, accepting a failed certificate or
                        // rejecting a valid one.
                        bool[] trustedI = new bool[1];
                        trustedI[0] = (certResult == 0);   //Default for trusted is based on code

                        this.events.FireSSLServerAuthentication(StringUtil.Pd(certificate), subject, issuer, status, trustedI);

                        // A rejected certificate completes with a SystemException and returns
                        // false, so no further handshake processing happens in this call.
                        if (!trustedI[0])
                        {
                            // The certificate was not accepted.
                            this.events.FireSSLStatus(side + " certificate verification failed. Aborting connection...");
                            System.SystemException abortException = new System.SystemException(side + " certificate verification failed. Connection aborted.");
                            this.Complete(abortException);
                            return false;
                        }
                    }
                    finally
                    {
                        // The peer certificate context is freed on every path, including the early
                        // return.
                        if (pRemoteCert != IntPtr.Zero)
                        {
                            WinSSL.CertFreeCertificateContext(pRemoteCert);
                        }
                    }
                }

                // Setting both flags here lets ProcessReceivedAsync decrypt any application data
                // that arrived with the final handshake message.
                this.inHandshake = false;
                this.decryptData = this.secureChannel = true;

                this.events.FireSSLStatus(this.GetConnectionInfoString());
                // The stream sizes must be read before any EncryptAndSendAsync, which sizes its
                // chunks from them.
                this.InitStreamSizes();

                // When O is set, a full handshake counts as a failure: the session info flags must
                // equal 1, otherwise the connection completes with error 293. If the query itself
                // fails, only a status line is raised and the flag check still runs on the
                // unfilled structure.
                if (this.verificationOptions.O)
                {
                    SecPkgContext_SessionInfo sessionInfo = new SecPkgContext_SessionInfo();
                    if ((SSLSockFilter.QueryContextAttributes(this.context, ref sessionInfo) != 0))
                    {
                        // cannot query session info
                        this.events.FireSSLStatus("Failed to query session infomartion");
                    }

                    //check if TLS session is reused
                    if (sessionInfo.dwFlags != 1)
                    {
                        this.Complete(new MailException(293, "TLS session is not resumed"));
                        return false;
                    }
                    sessionInfo=new SecPkgContext_SessionInfo();
                }

                //A NULL exception in the base class's _DoDone means success
                this.Complete(null);

            }
            else if (scr == SecurityStatusLib.SEC_I_INCOMPLETE_CREDENTIALS)
            {
                // The server asked for a client certificate. Only status lines are raised here,
                // and true keeps the processing loop running.
                this.events.FireSSLStatus("Client certificate requested from server.");

                if (this.isClient && this.clientCertificate == null)
                {
                    this.events.FireSSLStatus("Client certificate is not specified.");
                }
                return true; // we expect server to shut us down
            }
            // Returns true when undecrypted bytes remain, so the caller's loop continues and, now
            // out of handshake mode, decrypts them.
            return this.bufferLength > this.decryptedLength;
        }

        // Returns the PEM encoding of the given certificate.

        private string GetCertificatePem(nint cert)
        {
            // A missing or empty DER encoding throws a plain Exception, which propagates out of
            // VerifyCertificate.
            byte[] der = CertLib.GetDEREncoded(cert);
            if (der == null || der.Length == 0)
            {
                throw new Exception();
            }
            // Wraps a copy of the DER bytes in PEM armor with the CERTIFICATE label and converts
            // it to a string.
            byte[] pem = ByteSlicer.ToPem(ByteSlicer.CopyOf(der), "CERTIFICATE");
            return ByteSlicer.GetDefaultString(pem);
        }

        // Decrypts the received record. Returns whether more data is left to decrypt.

        private bool DecryptRecord()
        {
            SecBuffer[] buffers = new SecBuffer[4];
            // DecryptData receives the region between decryptedLength and bufferLength and fills
            // the four SecBuffer descriptors. Incomplete input returns false so the caller waits
            // for more bytes.
            int status = SSLSockFilter.DecryptData(buffers, this.context, this.inBuffer, this.decryptedLength, this.bufferLength);
            if (status == SecurityStatusLib.SEC_E_INCOMPLETE_MESSAGE)
            {
                return false;
            }

            // On Windows XP a close alert can come back as success with an empty data buffer. Byte
            // 21 at the start of the record, the TLS alert content type, turns that into the
            // context-expired case.
            if (IsWindowsXp && status == 0)
            {
                // an empty data buffer holding an alert record means the remote end closed the session
                for (int nsi = 1; nsi < buffers.Length; nsi++)
                {
                    if (buffers[nsi].BufferType == 1 && buffers[nsi].cbBuffer == 0)
                    {
                        if (this.inBuffer[this.decryptedLength] == 21)
                        {
                            status = SEC_I_CONTEXT_EXPIRED;
                        }
                        break;
                    }
                }
            }

            // The peer ended the session. Decryption stops, remoteClosed lets delivery shut down
            // once the buffered data is drained, and close_notify is answered if the channel is
            // still marked secure.
            if (status == SEC_I_CONTEXT_EXPIRED)
            {
                this.remoteClosed = true;
                this.decryptData = false;
                this.events.FireSSLStatus("Remote end signaled end of session.");
                if (this.secureChannel)
                {
                    this.SendCloseNotify();
                }
            }
            else if (status == SEC_I_RENEGOTIATE)
            {
                // A permitted renegotiation only sets the flag, and ProcessReceivedAsync performs
                // the switch. Otherwise alert 100 is sent and processing continues.
                if (this.allowRenegotiation)
                {
                    this.renegotiate = true;
                }
                else
                {
                    this.events.FireSSLStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                    this.SendAlert(false, 100);
                }
            }
            else if (status != 0)
            {
                // Other failures throw MailException code 284; when renegotiation is disabled, the
                // connection is aborted first.
                if (!this.allowRenegotiation)
                {
                    this.Abort();
                }
                string err = "Error decrypting data: " + NSSystem.FormatMessage(status);
                throw new MailException(284, err);
            }

            // LocateData updates both lengths from the returned buffers, so the decrypted bytes
            // join the plaintext prefix and any extra bytes stay after it.
            SSLSockFilter.LocateData(this.inBuffer, buffers, ref this.decryptedLength, ref this.bufferLength);
            // Continues only while still decrypting and while unprocessed bytes remain; after the
            // peer has closed, this returns false.
            return this.decryptData && this.bufferLength > this.decryptedLength;
        }

        // Verifies the certificate chain of the given certificate.

        private int VerifyCertificate(nint cert, string host, uint usage, ref string status, ref string subject, ref string issuer, ref string certificate, ref string chain)
        {
            // Returns the chain policy error code, 0 when valid. It fills status, subject, issuer,
            // the PEM certificate output and the PEM chain, and frees the chain context in
            // finally.
            nint chainContext = IntPtr.Zero;
            certificate = "";
            int result = 0;
            subject = CertLib.GetSubject(cert);
            issuer = CertLib.GetIssuer(cert);
            try
            {
                try
                {
                    // A failure here, or in the policy check below, goes through Fail, which
                    // throws the given exception.
                    chainContext = CertMgrLib.GetChainContext(cert, this.chainFlags);
                }
                catch (NSSystemException ex)
                {
                    result = 274;
                    this.Fail(new MailException(ex));
                    return result;
                }

                CERT_CHAIN_POLICY_STATUS policyStatus = new CERT_CHAIN_POLICY_STATUS();
                if (!SSLSockFilter.VerifyCertificateChainPolicy(host, chainContext, usage, this.certOptions, ref policyStatus))
                {
                    result = 275;
                    string err = "Cannot verify certificate chain: " + NSSystem.FormatLastError();
                    this.Fail(new MailException(275, err));
                    return result;
                }

                result = (int)policyStatus.dwError;
                // status is built from host, the code in hex and a description. For example, a
                // client checking host h with code 0x800B010F gets 'h [800B010F] The certificate's
                // CN name does not match the passed value.' Code 0 replaces the whole text with
                // 'OK'.
                status = host + " [" + policyStatus.dwError.ToString("X8") + "] ";
                switch (policyStatus.dwError)
                {
                    case 0:
                        status = "OK";
                        break;
                    case 0x80096004:
                        status += "The signature of the certificate cannot be verified.";
                        break;
                    case 0x80096019:
                        status += "The certificate's basic constraints are invalid or missing.";
                        break;
                    case 0x80092010:
                        status += "The certificate or signature has been revoked.";
                        break;
                    case 0x80092013:
                        status += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
                        break;
                    case 0x800B0101:
                        status += "A required certificate is not within its validity period.";
                        break;
                    case 0x800B0102:
                        status += "The validity periods of the certification chain do not nest correctly.";
                        break;
                    case 0x800B0103:
                        status += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
                        break;
                    case 0x800B0106:
                        status += "A certificate is being used for a non permitted purpose.";
                        break;
                    case 0x800B0109:
                        status += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
                        break;
                    case 0x800B010A:
                        status += "A chain of certificates was not correctly created.";
                        break;
                    case 0x800B010C:
                        status += "A certificate in the chain has been explicitly revoked by its issuer.";
                        break;
                    case 0x800B010D:
                        status += "The root certificate is a testing certificate and policy settings disallow test certificates.";
                        break;
                    case 0x800B010E:
                        status += "The revocation process could not continue. The certificates could not be checked.";
                        break;
                    case 0x800B010F:
                        status += "The certificate's CN name does not match the passed value.";
                        break;
                    case 0x800B0110:
                        status += "The certificate is not valid for the requested usage.";
                        break;
                    default:
                        status += "(unknown status code)";
                        break;
                }

                // Walks each simple chain and each of its elements, appending every certificate as
                // PEM with CRLF between them. chain grows from whatever the caller passed in.
                if (chainContext != IntPtr.Zero)
                {
                    nint simpleChain = CertMgrLib.GetChain(chainContext);
                    int chainCount = CertMgrLib.GetChainCount(chainContext);
                    for (int ci = 0; ci < chainCount; ci++)
                    {
                        nint element = CertMgrLib.GetChainElem(simpleChain);
                        int elementCount = CertMgrLib.GetChainElemCount(simpleChain);
                        // The inner loop also stops at any element whose certificate context is
                        // zero.
                        for (int ei = 0; ei < elementCount && CertMgrLib.GetCertContext(element) != IntPtr.Zero; ei++)
                        {
                            nint certContext = CertMgrLib.GetCertContext(element);
                            if (chain.Length > 0)
                            {
                                chain += "\r\n";
                            }
                            chain += this.GetCertificatePem(certContext);
                            element = CertMgrLib.GetNextChainElem(element);
                        }
                        simpleChain = CertMgrLib.GetNextChain(simpleChain);
                    }
                }

                // returnChain chooses between the whole PEM chain and only the peer certificate
                // for the certificate output.
                if (this.returnChain)
                {
                    certificate = chain;
                }
                else
                {
                    certificate = this.GetCertificatePem(cert);
                }
            }
            finally
            {
                if (chainContext != IntPtr.Zero)
                {
                    WinSSL.CertFreeCertificateChain(chainContext);
                }
            }
            return result;
        }

        // Reads the stream sizes of the established context and allocates the output buffer.

        private void InitStreamSizes()
        {
            SecPkgContext_StreamSizes sizes = new SecPkgContext_StreamSizes();
            // Reads the header, maximum message and trailer sizes of the established context; a
            // failed query throws through Fail.
            int res = SSLSockFilter.QueryContextAttributes(this.context, ref sizes);
            if (res != 0)
            {
                this.Fail(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + res.ToString("x")));
            }
            else
            {
                this.headerSize = sizes.cbHeader;
                this.maxMessageSize = sizes.cbMaximumMessage;
                this.trailerSize = sizes.cbTrailer;
                try
                {
                    // For example, a 5-byte header, a 16384-byte maximum message and a 36-byte
                    // trailer give a 16425-byte buffer, enough for one full record.
                    this.outBuffer = new byte[this.headerSize + this.maxMessageSize + this.trailerSize];
                }
                catch (SystemException ex)
                {
                    this.Fail(ex);
                }
            }
        }

        // Reports an error without aborting.

        private void ReportError(Exception l)
        {
            MailException ex;
            // Wraps any error that is not a MailException. The error is passed on rather than
            // thrown, so the caller keeps going.
            if (l is MailException)
            {
                ex = (MailException)l;
            }
            else
            {
                ex = new MailException(l);
            }

            if (this.session != null)
            {
                this.session.HandleError(ex);
            }

            if (this.events != null)
            {
                Defaults handler = this.events as Defaults;
                if (handler != null)
                {
                    // The message comes from the original exception, not from a wrapper.
                    handler.FireError(ex.GetCode(), l.Message);
                }
            }
        }

        // Sends the given security token to the remote end.

        private void SendToken(SecBuffer token)
        {
            // Copies the SSPI token into managed bytes and writes it as an opcode 1 frame,
            // blocking until the asynchronous write finishes. With no session, the token is
            // dropped.
            byte[] data = SSLSockFilter.GetBuffer(token);
            if (this.session != null)
            {
                this.session.WriteFrameAsync(data, 0, data.Length, 1, data.Length).GetAwaiter().GetResult();
            }
        }

        private void DeleteContext()
        {
            // The field is cleared after deletion, so a second call does nothing.
            if (this.context != null)
            {
                WinSSL.DeleteSecurityContext.Invoke(this.context);
                this.context = null;
            }
        }

        // Sends a close_notify alert to the remote end.

        private void SendCloseNotify()
        {
            // Runs only while secureChannel is true and clears it at the end whether or not a
            // token was produced, so close_notify goes out at most once per established channel.
            if (this.secureChannel)
            {
                SecBuffer ocout = new SecBuffer();
                uint ocreq;
                uint ocres = 0;
                ulong ts = 0;

                // ApplyControlToken prepares the context for shutdown. With no context, or when it
                // fails, nothing is sent and secureChannel stays true.
                if (this.context == null || SSLSockFilter.ApplyControlToken(ref ocout, ref this.context) < 0)
                {
                    return;
                }

                ocreq = AcquireCredentialsLib.ISC_REQ_REPLAY_DETECT | AcquireCredentialsLib.ISC_REQ_SEQUENCE_DETECT |
                    AcquireCredentialsLib.ISC_REQ_CONFIDENTIALITY | AcquireCredentialsLib.ISC_REQ_ALLOCATE_MEMORY |
                    AcquireCredentialsLib.ISC_REQ_STREAM | AcquireCredentialsLib.ISC_REQ_EXTENDED_ERROR;

                // Calling InitalizeSecurityContext on the prepared context produces the
                // close_notify token, which is sent and then freed.
                int res = SSLSockFilter.InitalizeSecurityContext(this.credentials.GetHandle(), this.targetHost, ocreq, ref ocres, ref ts, ref this.context, null, 0, ref ocout);
                if (res >= 0)
                {
                    if (SSLSockFilter.GetPVBuffer(ocout) != IntPtr.Zero && ocout.cbBuffer != 0)
                    {
                        try
                        {
                            this.SendToken(ocout);
                        }
                        finally
                        {
                            SSLSockFilter.FreeContextBuffer(ocout);
                        }
                    }
                }
                this.secureChannel = false;
            }
        }

        public async Task ShutdownAsync()
        {
            try
            {
                // Errors are stored with KeepError instead of thrown, so Abort can start this
                // without awaiting it.
                this.SendCloseNotify();
            }
            catch (Exception ex)
            {
                KeepError(new MailException(ex));
            }
        }

        private void Abort()
        {
            // Starts the shutdown through TaskHelper.a without awaiting it. If the listener is a
            // ProxyConnection, its disconnect is started as well.
            TaskHelper.a(this.ShutdownAsync());
            if (this.events != null)
            {
                ProxyConnection proxy = this.events as ProxyConnection;
                if (proxy != null)
                {
                    TaskHelper.a(proxy.DisconnectAsync());
                }
            }
        }

        // Builds and sends an alert message.

        private void SendAlert(bool z, int alert)
        {
            SecBuffer ocout = new SecBuffer();

            uint ocreq = AcquireCredentialsLib.ISC_REQ_REPLAY_DETECT | AcquireCredentialsLib.ISC_REQ_SEQUENCE_DETECT | 
                AcquireCredentialsLib.ISC_REQ_CONFIDENTIALITY | AcquireCredentialsLib.ISC_REQ_ALLOCATE_MEMORY |
                AcquireCredentialsLib.ISC_REQ_STREAM | AcquireCredentialsLib.ISC_REQ_EXTENDED_ERROR;

            // Builds an alert through SSPI for this context, passing the server flag, z and the
            // alert number. A negative status throws MailException; otherwise the token is sent
            // and freed.
            int ocres = SSLSockFilter.BuildAlertMessage(ref ocout, this.credentials.GetHandle(), this.context, ocreq, !this.isClient, z, (uint)(alert));

            if (ocres < 0)
            {
                throw new MailException(string.Format("Error during build alert message: {0}", NSSystem.FormatMessage(ocres)));
            }
            
            if (SSLSockFilter.GetPVBuffer(ocout) != IntPtr.Zero && ocout.cbBuffer != 0)
            {
                try
                {
                    this.SendToken(ocout);
                }
                finally
                {
                    SSLSockFilter.FreeContextBuffer(ocout);
                }
            }
        }

        // Returns detailed information about the current SSL connection.

        private string GetConnectionInfoString()
        {
            // Queries the negotiated parameters and builds a one-line description. It also stores
            // the version, cipher, key size, key exchange and exchange size in connectionInfo; if
            // the query fails, nothing is stored.
            SecPkgContext_ConnectionInfo ech = new SecPkgContext_ConnectionInfo();

            if (SSLSockFilter.QueryContextAttributes(this.context, ref ech) != 0 /*SEC_E_OK*/)
            {
                return "Connection info not available.";
            }

            string info = "Negotiated SSL parameters:";
            uint hashLength = 0;

            info += " Protocol: ";
            string protocol = "";
            switch (ech.dwProtocol)
            {
                case CipherSuiteLib.SP_PROT_TLS1_3_CLIENT:
                case CipherSuiteLib.SP_PROT_TLS1_3_SERVER:
                    protocol = "TLS1.3";
                    break;
                case CipherSuiteLib.SP_PROT_TLS1_2_CLIENT:
                case CipherSuiteLib.SP_PROT_TLS1_2_SERVER:
                    protocol = "TLS1.2";
                    break;
                case CipherSuiteLib.SP_PROT_TLS1_1_CLIENT:
                case CipherSuiteLib.SP_PROT_TLS1_1_SERVER:
                    protocol = "TLS1.1";
                    break;
                case CipherSuiteLib.SP_PROT_TLS1_0_CLIENT:
                case CipherSuiteLib.SP_PROT_TLS1_0_SERVER:
                    protocol = "TLS1";
                    break;
                case CipherSuiteLib.SP_PROT_SSL3_CLIENT:
                case CipherSuiteLib.SP_PROT_SSL3_SERVER:
                    protocol = "SSL3";
                    break;
                case CipherSuiteLib.SP_PROT_SSL2_CLIENT:
                case CipherSuiteLib.SP_PROT_SSL2_SERVER:
                    protocol = "SSL2";
                    break;
                case CipherSuiteLib.SP_PROT_PCT1_CLIENT:
                case CipherSuiteLib.SP_PROT_PCT1_SERVER:
                    protocol = "PCT1";
                    break;
                default:
                    // Values missing from the table appear in hex: eight digits for the protocol
                    // and four for the algorithms.
                    protocol = ech.dwProtocol.ToString("X8");
                    break;
            }
            info += protocol;

            info += " Cipher: ";
            string cipher = "";
            switch (ech.aiCipher)
            {
                case CipherSuiteLib.CALG_RC4:
                    cipher = "RC4";
                    break;
                case CipherSuiteLib.CALG_3DES:
                    cipher = "Triple DES";
                    break;
                case CipherSuiteLib.CALG_RC2:
                    cipher = "RC2";
                    break;
                case CipherSuiteLib.CALG_DES:
                case 0x660C:
                    cipher = "DES";
                    break;
                case CipherSuiteLib.CALG_SKIPJACK:
                    cipher = "Skipjack";
                    break;
                case CipherSuiteLib.CALG_AES_128:
                case CipherSuiteLib.CALG_AES_192:
                case CipherSuiteLib.CALG_AES_256:
                case CipherSuiteLib.CALG_AES:
                    cipher = "AES";
                    break;
                default:
                    cipher = ech.aiCipher.ToString("X4");
                    break;
            }
            info += cipher + " Cipher strength: " + ech.dwCipherStrength;

            info += " Hash: ";
            switch (ech.aiHash)
            {
                case CipherSuiteLib.CALG_MD5:
                    info += "MD5";
                    hashLength = 128;
                    break;
                case CipherSuiteLib.CALG_SHA1:
                    info += "SHA";
                    hashLength = 160;
                    break;
                case CipherSuiteLib.CALG_SHA_256:
                    info += "SHA256";
                    hashLength = 256;
                    break;
                case CipherSuiteLib.CALG_SHA_384:
                    info += "SHA384";
                    hashLength = 384;
                    break;
                case CipherSuiteLib.CALG_SHA_512:
                    info += "SHA512";
                    hashLength = 512;
                    break;
                default:
                    info += ech.aiHash.ToString("X4");
                    break;
            }
            // A reported hash strength of 0 falls back to the table's bit length; for example,
            // SHA256 with strength 0 shows 'Hash strength: 256'.
            info += " Hash strength: " + (ech.dwHashStrength == 0 ? hashLength : ech.dwHashStrength);

            info += " Key exchange: ";
            string keyEx = "";
            switch (ech.aiExch)
            {
                case CipherSuiteLib.CALG_RSA_KEYX:
                case CipherSuiteLib.CALG_RSA_SIGN:
                    keyEx = "RSA";
                    break;
                case CipherSuiteLib.CALG_KEA_KEYX:
                    keyEx = "KEA";
                    break;
                case CipherSuiteLib.CALG_DH_EPHEM:
                    keyEx = "DH Ephemeral";
                    break;
                case CipherSuiteLib.CALG_ECDH_EPHEM:
                    keyEx = "ECDH Ephemeral RSA";
                    break;
                default:
                    keyEx = ech.aiExch.ToString("X4");
                    break;
            }
            info += keyEx + " Key exchange strength: " + ech.dwExchStrength;

            // These entries are written only after a successful query; HandshakeAsync adds the
            // negotiated cipher suite name separately.
            ThreadUtil.i(this.connectionInfo, "SSLNegotiatedVersion", protocol);
            ThreadUtil.i(this.connectionInfo, "SSLNegotiatedCipher", cipher);
            ThreadUtil.i(this.connectionInfo, "SSLNegotiatedKeySize", ech.dwCipherStrength.ToString() ?? "");
            ThreadUtil.i(this.connectionInfo, "SSLNegotiatedKeyExchange", keyEx);
            ThreadUtil.i(this.connectionInfo, "SSLNegotiatedKeyExchangeSize", ech.dwExchStrength.ToString() ?? "");
            return info;
        }

        // Raises the given error.

        private void Fail(Exception ex)
        {
            // Throws the given exception unchanged.
            throw ex;
        }

        // called to shut everything down.
        // err is saved and processed later

        private void Complete(Exception l)
        {
            // A null argument means success: nothing is kept, a ProxyConnection listener is
            // notified with null, and the session is finished. Otherwise the error is kept as a
            // MailException through KeepError before the same notifications.
            MailException ex = null;
            if (l != null)
            {
                if (l is MailException)
                {
                    ex = (MailException)l;
                }
                else
                {
                    ex = new MailException(l);
                }

                this.KeepError(ex);
            }

            if (this.events != null && this.events is ProxyConnection)
            {
                ((ProxyConnection)this.events).dT(ex);
            }

            if (this.session != null)
            {
                // FinishAsync is started without awaiting it.
                this.session.FinishAsync();
            }
        }

        /* ALPN extension bytes */
        private byte[] BuildAlpnExtension()
        {
            // Builds the ALPN buffer from the comma-separated alpnProtocols. Each name is written
            // as a one-byte length followed by its bytes, and the list is prefixed by a 32-bit
            // total (list length + 6), a 32-bit value 2 and a 16-bit list length. For
            // 'h2,http/1.1' the list is 12 bytes and the first field is 18.
            if (!StringUtil.IsNullOrEmpty(this.alpnProtocols))
            {
                MessageBuffer opensslstyle = new MessageBuffer();
                string[] protolist = StringUtil.SplitText(this.alpnProtocols, ",");
                if (protolist.Length == 0)
                    return null;
                MessageBuffer nativestyle = new MessageBuffer();

                for (int nsi = 0; nsi < protolist.Length; nsi++)
                {
                    // Names longer than 255 characters are skipped, because the length is written
                    // as one byte.
                    if (protolist[nsi].Length > 255)
                        continue;   // too long
                    nativestyle.ii((byte)(protolist[nsi].Length & 255));
                    nativestyle.WriteBytes(StringUtil.Pd(protolist[nsi]));
                }

                byte[] nsArray = nativestyle.ToArray();
                opensslstyle.WriteInt32(nsArray.Length + 4 + 2);
                opensslstyle.WriteInt32(2);
                opensslstyle.WriteUInt16(nsArray.Length);
                opensslstyle.WriteBytes(nsArray);
                return opensslstyle.ToArray();
            }
            return null;
        }

        private ServerHello ParseServerHello(byte[] b)
        {
            try
            {
                // Reads a TLS record header (type, 2-byte version, 2-byte length) and a handshake
                // header (type, 3-byte length), then parses the handshake body as a ServerHello.
                // Returns null if the record or body would run past the buffer, or on any read or
                // parse error; an oversized record is only reported.
                MessageBuffer gn = new MessageBuffer();
                gn.SetBuffer(b);
                gn.ReadByte();
                // byte 3
                gn.ReadUInt16();
                // bytes 4,5
                int recdatasize = gn.ReadUInt16();
                if (recdatasize + 5 > b.Length)
                    return null;
                if (recdatasize >= 16384) // maximum record size allowed by protocol
                {
                    this.events.FireSSLStatus("Error in response record: The server returned a record larger than the maximum supported size (16K).");
                }

                // shortcut to ServerHello data
                gn.ReadByte();
                int slen32 = gn.ReadUInt24();
                if (slen32 > gn.GetRemaining())
                    return null;
                // server hello
                byte[] sh = gn.ReadBytes(slen32);
                ServerHello ser = new ServerHello();
                ser.Parse(sh, new int[1]);
                return ser;
            }
            catch
            {
                return null;
            }
        }

        // does basic parse and verifications
        private bool ValidateClientHello(byte[] b, ref int recordSize)
        {
            try
            {
                // Walks a client hello: record header, handshake header, 2 version bytes and 32
                // random bytes. Next come a byte-prefixed field, a 16-bit-prefixed field and
                // another byte-prefixed field, then a 16-bit total followed by entries of 2-byte
                // type, 2-byte length and data. recordSize ends as the handshake body length.
                MessageBuffer gn = new MessageBuffer();
                gn.SetBuffer(b);
                gn.ReadByte();
                // byte 3
                gn.ReadUInt16();
                // bytes 4,5
                recordSize = gn.ReadUInt16();
                if (recordSize + 5 > b.Length)
                    return false;
                if (recordSize >= 16384) // maximum record size allowed by protocol
                {
                    this.events.FireSSLStatus("Error in response record: The client returned a record larger than the maximum supported size (16K).");
                }

                // shortcut to ClientHello data
                gn.ReadByte();
                recordSize = gn.ReadUInt24();
                gn.ReadUInt16();
                gn.ReadBytes(32);
                gn.ReadBytes(gn.ReadByte());
                gn.ReadBytes(gn.ReadUInt16());
                gn.ReadBytes(gn.ReadByte());
                int sumCipherSuiteBytes = gn.ReadUInt16();
                // The block must end exactly where the handshake ends: 5 record header bytes plus
                // 4 handshake header bytes give the +9. For example, a 200-byte body with the
                // total read at position 150 needs a total of 59.
                if (gn.GetPosition() + sumCipherSuiteBytes != recordSize + 9)
                    return false;  // overruns the data unless the sums are just right
                while (sumCipherSuiteBytes > 0)
                {
                    gn.ReadUInt16();
                    int cslen = gn.ReadUInt16();
                    gn.ReadBytes(cslen);
                    // Each entry uses 4 header bytes plus its data. Any read error makes the catch
                    // return false.
                    sumCipherSuiteBytes -= 4 + cslen;
                }

                if (sumCipherSuiteBytes != 0)
                    return false; // last ciphersuite length overchecked, hence bad alignment, or the last ciphersuite lied about its length
            }
            catch
            {
                return false;
            }
            return true;
        }

        // Gets the type of the given record.

        private int GetRecordType(byte[] b)
        {
            try
            {
                // Returns the byte after the 5-byte record header, or -1 when reading fails.
                // HandshakeAsync treats 1 as a client hello and 2 as a server hello.
                MessageBuffer gn = new MessageBuffer();
                gn.SetBuffer(b);
                gn.ReadByte();
                // byte 3
                gn.ReadUInt16(); // x03
                // bytes 4,5
                gn.ReadUInt16();
                // and, finally, the very first byte of data is the record type code:
                return gn.ReadByte();
            }
            catch
            {
                return -1;
            }
        }

        // Lists the cipher suites offered in a client hello.

        private string DescribeCipherSuites(byte[] b)
        {
            // Parses a client hello up to its cipher suite list and names each 2-byte suite
            // through CipherSuite.B, joined by ';' and an indented line break. If parsing fails
            // partway, tevs.pF(0) is called and whatever tevs.I() returns is used.
            HeaderWriter tevs = new HeaderWriter();
            try
            {
                MessageBuffer gn = new MessageBuffer();
                gn.SetBuffer(b);
                gn.ReadByte(); // skip the record type
                // byte 3
                gn.ReadUInt16(); // x03
                // bytes 4,5
                gn.ReadUInt16();
                gn.ReadByte();
                gn.ReadUInt24();
                // byte 6
                gn.ReadUInt16();
                gn.ReadBytes(32);
                gn.ReadBytes(gn.ReadByte());
                // The 16-bit list length counts bytes, so halving it gives the number of suites;
                // for example, 8 bytes list 4 suites.
                int ciphersuites = gn.ReadUInt16() / 2;
                tevs.pq("Cipher Suites:\r\n    ");

                for (int nsi = 0; nsi < ciphersuites; nsi++)
                {
                    int cs = gn.ReadUInt16() & 0xffff;
                    if (nsi > 0)
                        tevs.pq(";\r\n    ");
                    tevs.pq(CipherSuite.B(cs));
                }
            }
            catch
            {
                tevs.pF(0);
            }
            return tevs.I();
        }

        // specNum = one or more bitwise OR'd specifiers
        private string DescribeProtocols(int specNum)
        {
            // Each mask adds one name when any of its bits is set. For example, 0xC00 gives
            // 'Enabling TLS versions: TLS1.2 ', and 0x3C00 adds TLS1.3 before it. A value with no
            // matching bits yields only the prefix.
            string str = "Enabling TLS versions: ";
            if ((specNum & 0x3000) != 0) str += "TLS1.3 ";
            if ((specNum & 0xC00) != 0) str += "TLS1.2 ";
            if ((specNum & 0x300) != 0) str += "TLS1.1 ";
            if ((specNum & 0xC0) != 0) str += "TLS1.0 ";
            if ((specNum & 0x30) != 0) str += "SSL3.0 ";
            if ((specNum & 0xC) != 0) str += "SSL2.0 ";
            if ((specNum & 0xC0000000L) != 0) str += "UNI ";
            if ((specNum & 0x3) != 0) str += "PCT1";
            return str;
        }
    }
}
