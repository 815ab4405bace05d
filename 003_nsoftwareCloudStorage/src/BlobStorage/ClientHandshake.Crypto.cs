/*
 * Runs the cryptographic side of a TLS handshake for one connection. BuildSessionState seeds a
 * TlsContext with a fresh 32-byte random and any resumable session data, and DeriveKeyBlock later
 * expands the master secret into MAC keys, encryption keys and IVs for that context. EncryptRecord
 * and its helpers turn record payloads into protected bytes through the active context's cipher
 * state. TLS 1.3 resumption tickets are sealed and opened with one process-wide ticketKey, and PSK
 * binders are computed and checked against them. Version selection, option validation and hex or
 * record logging helpers complete the set, all reading the same per-instance flags and
 * handshakeStage.
 */
namespace BlobStorage
{
    internal sealed partial class ClientHandshake : IAsyncStreamReader
    {
        /// <summary>
        /// Cast from a raw number rather than a named enum member; EncryptTicket and DecryptTicket
        /// both pass it, so any change must keep the two in step or existing tickets stop
        /// decrypting.
        /// </summary>
        private const System.Security.Cryptography.CipherMode TicketCipherMode = (System.Security.Cryptography.CipherMode)6;

        /// <summary>
        /// Rebinds the connection to a new upload session and clears all negotiated state before a
        /// fresh handshake; a client also flushes pending output, while a server only moves
        /// handshakeStage to 2.
        /// </summary>
        private async System.Threading.Tasks.Task ResetAsync(IUploadSession upload)
        {
            // Assigned before the try block, so cdl keeps the new session even when the reset
            // below fails.
            cdl = upload;
            try
            {
                activeState = currentSession = null;
                selectedAlpn = "";
                useExtendedMasterSecret = false;
                requestClientCert = false;
                if (isClient)
                {
                    // Only the client side takes the heartbeat setting from cce; the server branch
                    // forces it off.
                    sendHeartbeatExtension = cce;
                    await FlushOutput();
                }
                else
                {
                    sendHeartbeatExtension = false;
                    handshakeStage = 2;
                }
            }
            catch (System.Exception _ex)
            {
                // The original exception goes to TP first and is then rethrown wrapped in
                // MailException, so callers see a single exception type.
                await TP(_ex);
                throw new MailException(_ex);
            }
        }
        #region Generic Functions
        /// <summary>
        /// Double-checked locking: the unlocked test skips the semaphore once handshakeStage is 20,
        /// and the second test inside the lock stops a task that waited from calling SendRecords
        /// again.
        /// </summary>
        private async System.Threading.Tasks.Task EnsureHandshakeAsync()
        {
            if (handshakeStage != 20)
            {
                await handshakeLock.WaitAsync();
                try
                {
                    if (handshakeStage != 20)
                    {
                        await SendRecords(1, 0);
                        // Set only after SendRecords returns; if it throws, the stage is
                        // unchanged, the finally releases the lock, and the next caller tries
                        // again.
                        handshakeStage = 20;
                    }
                }
                finally
                {
                    this.handshakeLock.Release();
                }
            }
        }

        /// <summary>
        /// When handshakeStage is already 20, only cdl is cleared. Otherwise B() runs, any
        /// exception it throws is discarded, and the stage is forced to 20; cdl is left as it was
        /// on that path.
        /// </summary>
        private async System.Threading.Tasks.Task ClearSessionAsync()
        {
            if (handshakeStage == 20)
            {
                cdl = null;
                return;
            }
            try
            {
                await B();
            }
            catch (System.Exception)
            {
            }
            handshakeStage = 20;
        }
        #endregion

        /// <summary>
        /// Initialize resets the passed algorithm so one instance can be reused; p1 goes through
        /// TransformBlock with itself as output buffer, and p2 closes the digest, giving hash(p1 ||
        /// p2).
        /// </summary>
        private byte[] HashPair(System.Security.Cryptography.HashAlgorithm hash, byte[] p1, byte[] p2)
        {
            hash.Initialize();
            hash.TransformBlock(p1, 0, p1.Length, p1, 0);
            hash.TransformFinalBlock(p2, 0, p2.Length);
            return CipherFactory.GetHash(hash);
        }

        /// <summary>
        /// Same pattern as HashPair with one more input, giving hash(p1 || p2 || p3).
        /// </summary>
        private byte[] HashTriple(System.Security.Cryptography.HashAlgorithm hash, byte[] p1, byte[] p2, byte[] p3)
        {
            hash.Initialize();
            hash.TransformBlock(p1, 0, p1.Length, p1, 0);
            hash.TransformBlock(p2, 0, p2.Length, p2, 0);
            hash.TransformFinalBlock(p3, 0, p3.Length);
            return CipherFactory.GetHash(hash);
        }

        /// <summary>
        /// Values copied from activeState are overwritten further down when the
        /// serverNameIndication object offers a resumable session, so a stored ticket takes
        /// precedence over the current session.
        /// </summary>
        private TlsContext BuildSessionState()
        {
            TlsContext t1 = new TlsContext();
            t1.ReadState.SetPlatformProvider(verifyPeers);
            t1.WriteState.SetPlatformProvider(verifyPeers);
            t1.IsServer = isClient;
            t1.Version = 0x0301;
            t1.Certificate = ecCurveParams;

            if (activeState != null)
            {
                t1.SessionId = activeState.SessionId;
                t1.LocalCertificate = activeState.LocalCertificate;
                t1.MasterSecret = activeState.MasterSecret;
            }

            // Resumption is attempted only when the object exists, V() is true, resumptionEnabled
            // is set and T(pskIdentity) accepts the identity; any failed check keeps the values
            // copied above.
            if (serverNameIndication != null && serverNameIndication.V())
            {
                if (resumptionEnabled && serverNameIndication.T(pskIdentity))
                {
                    t1.SessionId = serverNameIndication.J();
                    t1.MasterSecret = serverNameIndication.T();
                    Ty("Resuming previous SSL session.");
                }
            }

            // The 32-byte random is 4 bytes of Clock.a() divided by 1000, written as an unsigned
            // 32-bit value, followed by 28 random bytes; the client stores it in img, the server
            // in ServerRandom.
            MessageBuffer t2 = new MessageBuffer();
            t2.WriteUInt32(Clock.a() / 1000L);
            t2.WriteRandomBytes(28);
            if (isClient)
                t1.img = t2.ToArray();
            else
                t1.ServerRandom = t2.ToArray();

            return t1;
        }

        /// <summary>
        /// Expands MasterSecret into key material, using ServerRandom followed by img as seed and,
        /// for SSL3 contexts, Defaults.bbw instead of the key-expansion label.
        /// </summary>
        private void DeriveKeyBlock(TlsContext t0)
        {
            byte[] b1 = t0.MasterSecret;
            CipherSuite t2 = t0.ReadState.Suite;
            byte[] b3 = t0.IsSsl3() ? Defaults.bbw : HostNameMatcher.KeyExpansionLabel;
            byte[] b4 = ProtocolConstants.Concat(t0.ServerRandom, t0.img);
            // The pw() branch derives only keys and 4-byte IVs: with pK() = 16 it asks for 2 * (16
            // + 4) = 40 bytes, read as 16 + 16 + 4 + 4, and no MAC keys are taken.
            if (t2.pw())
            {
                byte[] b5 = t0.DecryptWithSeed(b1, b3, b4, 2 * (t2.pK() + 4));
                LogHexDump("Key Block", b5);
                MessageBuffer t6 = new MessageBuffer(b5);
                byte[] b7 = t6.ReadBytes(t2.pK());
                byte[] b8 = t6.ReadBytes(t2.pK());
                byte[] b9 = t6.ReadBytes(4);
                byte[] b10 = t6.ReadBytes(4);
                t0.WriteOverride(b7, Defaults.bbw);
                t0.WriteSwapped(b8, Defaults.bbw);
                t0.ExchangeIvs(b9, b10);
            }
            else
            {
                // A fixed 256 bytes is derived and consumed in order: two MAC keys of pq() bytes,
                // two keys of pK() bytes, then two IVs of pN() bytes. With pq() = 20 and pK() =
                // pN() = 16 that uses 104 bytes; the rest is ignored.
                byte[] bA = t0.DecryptWithSeed(b1, b3, b4, 256);
                LogHexDump("Key Block", bA);
                MessageBuffer tB = new MessageBuffer(bA);
                byte[] bC = tB.ReadBytes(t2.pq());
                LogHexDump("Client MAC Key", bC);
                byte[] bD = tB.ReadBytes(t2.pq());
                LogHexDump("Server MAC Key", bD);
                byte[] bE = tB.ReadBytes(t2.pK());
                byte[] bF = tB.ReadBytes(t2.pK());

                // When KC() holds, the keys read above act only as secrets: final keys of pF()
                // bytes are derived from them with the seed order reversed to img then
                // ServerRandom, and the IVs come from a new block derived from Defaults.bbw
                // instead of the rest of the key block.
                if (t2.KC())
                {
                    b4 = ProtocolConstants.Concat(t0.img, t0.ServerRandom);
                    bE = t0.DecryptWithSeed(bE, HostNameMatcher.ClientWriteKeyLabel, b4, t2.pF());
                    bF = t0.DecryptWithSeed(bF, HostNameMatcher.ServerWriteKeyLabel, b4, t2.pF());
                    tB = new MessageBuffer(t0.DecryptWithSeed(Defaults.bbw, HostNameMatcher.IvBlockLabel, b4, 2 * t2.pN()));
                }

                // tB is either the remainder of the key block or the separate IV block from the
                // KC() branch, so the IVs must be read after that branch.
                byte[] bG = tB.ReadBytes(t2.pN());
                byte[] bH = tB.ReadBytes(t2.pN());
                LogHexDump("Client Encryption Key", bE);
                LogHexDump("Server Encryption Key", bF);
                LogHexDump("Client IV", bG);
                LogHexDump("server IV", bH);
                // Client-side values go to WriteOverride and server-side values to WriteSwapped in
                // both branches, so each side's direction is set by those two methods.
                t0.ExchangeRecords(bC, bD);
                t0.WriteOverride(bE, bG);
                t0.WriteSwapped(bF, bH);
            }
        }

        /// <summary>
        /// Checks are tried in order from 0x0300 upward. The final branch makes 0x0303 acceptable
        /// whenever D() holds, even if r() is false: with only D() enabled, 0x0303 returns true
        /// through that last branch.
        /// </summary>
        private bool IsVersionEnabled(short p0)
        {
            if (p0 == 0x0300 && V())
            {
                return true;
            }
            else if (p0 == 0x0301 && this.o())
            {
                return true;
            }
            else if (p0 == 0x0302 && G())
            {
                return true;
            }
            else if (p0 == 0x0303 && this.r())
            {
                return true;
            }
            else if (D())
            {
                return TlsContext.IsTls13Version(p0) || p0 == 0x0303;
            }
            return false;
        }

        /// <summary>
        /// Protects the whole of b with the active context's write state and appends the resulting
        /// bytes to stm2.
        /// </summary>
        private void AppendEncryptedRecord(byte[] b, MessageBuffer stm2, long l, byte ct)
        {
            byte[] b4 = EncryptRecord(activeState.WriteState, b, 0, b.Length, l, ct);
            stm2.WriteBytes(b4);
        }

        /// <summary>
        /// When activeState.AtLeastTls10() is true the layout from EncryptTls13Record is used;
        /// otherwise EncryptTls12Record's. Both need activeState to be set.
        /// </summary>
        private byte[] EncryptRecord(CipherState cipher, byte[] b, int i, int c, long l, byte ct)
        {
            if (activeState.AtLeastTls10())
            {
                return EncryptTls13Record(cipher, b, i, c, l, ct);
            }
            else
            {
                return EncryptTls12Record(cipher, b, i, c, l, ct);
            }
        }

        /// <summary>
        /// Prefixes the payload with 13 bytes (8-byte sequence number, 1-byte content type, 2-byte
        /// version, 2-byte length) and hands the result to Suite.G for the actual transform.
        /// </summary>
        private byte[] EncryptTls13Record(CipherState t0, byte[] b1, int i2, int c3, long l4, byte t5)
        {
            MessageBuffer t6 = new MessageBuffer(13 + c3);
            t6.WriteInt64(l4);
            t6.ii(t5);
            t6.id(activeState.Version);
            t6.WriteUInt16(c3);
            t6.WriteRange(b1, i2, c3);
            return t0.Suite.G(t6.ToArray());
        }

        /// <summary>
        /// Builds a two-stage digest: the inner hash covers pY(), pR(), the 8-byte sequence number,
        /// 1-byte type, 2-byte length and the payload; the outer hash covers pY(), pA() and that
        /// inner result. The buffer is sized to exactly the inner input.
        /// </summary>
        private byte[] EncryptTls12Record(CipherState t0, byte[] b1, int i2, int c3, long l4, byte t5)
        {
            CipherSuite t6 = t0.Suite;
            byte[] b7 = t6.pY();
            byte[] b8 = t6.pR();
            MessageBuffer t9 = new MessageBuffer(b7.Length + 8 + 1 + 2 + c3 + b8.Length);
            t9.WriteBytes(b7);
            t9.WriteBytes(b8);
            t9.WriteInt64(l4);
            t9.ii(t5);
            t9.WriteUInt16(c3);
            t9.WriteRange(b1, i2, c3);
            string t10 = t6.ps();
            byte[] b11 = HashBytes(t10, t9.ToArray());
            byte[] b12 = HostNameMatcher.Concat(b7, t6.pA(), b11);
            // The return value is the outer digest, so its length is that of the hash named by
            // ps(), not of the payload.
            return HashBytes(t10, b12);
        }

        /// <summary>
        /// Creates a new algorithm instance on each call, so no hash state is shared between calls.
        /// </summary>
        private static byte[] HashBytes(string t0, byte[] b1)
        {
            System.Security.Cryptography.HashAlgorithm t2 = CipherFactory.CreateTlsHash(t0);
            return t2.ComputeHash(b1);
        }

        /// <summary>
        /// Null or empty text returns false, and so does any text System.Net.IPAddress.Parse
        /// accepts; only text it rejects returns true.
        /// </summary>
        internal static bool IsNotIpAddress(string t0)
        {
            if (t0 == null || t0.Length == 0)
            {
                return false;
            }
            else
            {
                try
                {
                    System.Net.IPAddress.Parse(t0);
                    return false;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Turns "hash-signature" pairs separated by commas into two bytes each, hash code first.
        /// "sha256-rsa,all-all" gives 04 01 FF FF. Pairs with an unknown name, or without exactly
        /// two parts, are dropped without error.
        /// </summary>
        internal static byte[] ParseHashSignatureAlgorithms(string t0)
        {
            const byte signature_algorithm_anonymous = 0;
            const byte signature_algorithm_rsa = 1;
            const byte signature_algorithm_dsa = 2;
            const byte signature_algorithm_ecdsa = 3;
            const byte signature_algorithm_all = 255;
            const byte hash_algorithm_none = 0;
            const byte hash_algorithm_md5 = 1;
            const byte hash_algorithm_sha1 = 2;
            const byte hash_algorithm_sha224 = 3;
            const byte hash_algorithm_sha256 = 4;
            const byte hash_algorithm_sha384 = 5;
            const byte hash_algorithm_sha512 = 6;

            string[] t1 = StringUtil.SplitParts(t0, ",", true, true);
            ByteBuffer2 tv = new ByteBuffer2();
            for (int t2 = 0; t2 < t1.Length; t2++)
            {
                string[] t3 = StringUtil.SplitParts(t1[t2], "-", true, true);
                if (t3.Length == 2)
                {
                    int h = -1;
                    int s = -1;

                    string t4 = t3[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    string t5 = t3[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);

                    if (t4.Equals("none")) h = hash_algorithm_none;
                    else if (t4.Equals("md5")) h = hash_algorithm_md5;
                    else if (t4.Equals("sha1")) h = hash_algorithm_sha1;
                    else if (t4.Equals("sha224")) h = hash_algorithm_sha224;
                    else if (t4.Equals("sha256")) h = hash_algorithm_sha256;
                    else if (t4.Equals("sha384")) h = hash_algorithm_sha384;
                    else if (t4.Equals("sha512")) h = hash_algorithm_sha512;
                    else if (t4.Equals("all")) h = signature_algorithm_all;

                    if (t5.Equals("anonymous")) s = signature_algorithm_anonymous;
                    else if (t5.Equals("rsa")) s = signature_algorithm_rsa;
                    else if (t5.Equals("dsa")) s = signature_algorithm_dsa;
                    else if (t5.Equals("ecdsa")) s = signature_algorithm_ecdsa;
                    else if (t5.Equals("all")) s = signature_algorithm_all;

                    if ((h >= 0) && (s >= 0))
                    {
                        tv.Append(new byte[] { (byte)h, (byte)s });
                    }
                }
            }

            return tv.ToArray();
        }

        /// <summary>
        /// Only bits 8 to 15 of n are read: 0x0401 gives 4, so "SHA256". Codes 0, 0xff and anything
        /// above 6 all return an empty string.
        /// </summary>
        internal static string GetHashName(int n)
        {
            int h = (n & 0xff00) >> 8;
            if (h == 0) return "";
            else if (h == 1) return "MD5";
            else if (h == 2) return "SHA1";
            else if (h == 3) return "SHA224";
            else if (h == 4) return "SHA256";
            else if (h == 5) return "SHA384";
            else if (h == 6) return "SHA512";
            else if (h == 0xff) return "";
            else return "";
        }

        /// <summary>
        /// Starts with a header line and puts each name on its own indented line, separated by ";";
        /// an empty array produces the header alone.
        /// </summary>
        internal static string FormatCipherSuites(int[] cs)
        {
            HeaderWriter sb = new HeaderWriter();
            sb.pq("Cipher Suites:\r\n    ");
            for (int i = 0; i < cs.Length; i++)
            {
                if (i > 0) sb.pq(";\r\n    ");
                sb.pq(CipherSuite.B(cs[i]));
            }
            return sb.I();
        }

        internal static string FormatSelectedVersion(int v)
        {
            HeaderWriter t1 = new HeaderWriter();
            t1.pq("Selected TLS Version: ");
            switch (v)
            {
                case 0x0303:
                    t1.pq("TLS1.2");
                    break;
                case 0x0302:
                    t1.pq("TLS1.1");
                    break;
                case 0x0301:
                    t1.pq("TLS1.0");
                    break;
                case 0x0300:
                    t1.pq("SSL3.0");
                    break;
                default:
                    // v is masked to 16 bits before the TLS 1.3 test; values that fail it are
                    // printed as decimal numbers.
                    if (TlsContext.IsTls13Version((short)(v & 0xffff)))
                    {
                        t1.pq("TLS1.3");
                    }
                    else
                    {
                        t1.pq("Unknown (" + v + ")");
                    }
                    break;
            }
            return t1.I();
        }

        /// <summary>
        /// Versions are listed from newest to oldest, each followed by a space except the last;
        /// with none enabled only the prefix is returned.
        /// </summary>
        internal string DescribeEnabledVersions()
        {
            HeaderWriter sb = new HeaderWriter();
            sb.pq("Enabling TLS versions: ");
            if (D()) sb.pq("TLS1.3 ");
            if (this.r()) sb.pq("TLS1.2 ");
            if (G()) sb.pq("TLS1.1 ");
            if (this.o()) sb.pq("TLS1.0 ");
            if (V()) sb.pq("SSL3.0");
            return sb.I();
        }

        /// <summary>
        /// Gives 32 fresh random bytes on each call.
        /// </summary>
        private byte[] GenerateRandomKey()
        {
            return CipherFactory.RandomBytes(32);
        }

        /// <summary>
        /// Overwrites the array in place, so every holder of the same reference sees zeros
        /// afterwards.
        /// </summary>
        private void ClearBytes(byte[] b)
        {
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = 0;
            }
        }

        /// <summary>
        /// Without a recordCache this does nothing, and CreateRecordHandler below returns null.
        /// </summary>
        private void SetRecordWriter(HttpProxySettings e)
        {
            if (recordCache != null)
            {
                recordCache.a(e);
            }
        }

        private HttpProxySettings CreateRecordHandler(byte[] id)
        {
            if (recordCache != null)
            {
                return recordCache.H(id);
            }
            return null;
        }

        /// <summary>
        /// Picks the highest enabled version. TLS 1.3 support alone still yields 0x0303 here; if
        /// nothing is enabled it throws error 0x116.
        /// </summary>
        private short GetMaxVersion()
        {
            if (this.r() || D())
            {
                return 0x0303;
            }
            else if (G())
            {
                return 0x0302;
            }
            else if (this.o())
            {
                return 0x0301;
            }
            else if (V())
            {
                return 0x0300;
            }
            else
                throw new MailException(0x116, "No supported protocol versions enabled");
        }

        /// <summary>
        /// Mirror of GetMaxVersion, scanning from the lowest. With o() and r() enabled, min is
        /// 0x0301 and max is 0x0303.
        /// </summary>
        private short GetMinVersion()
        {
            if (V())
            {
                return 0x0300;
            }
            else if (this.o())
            {
                return 0x0301;
            }
            else if (G())
            {
                return 0x0302;
            }
            else if (this.r() || D())
            {
                return 0x0303;
            }
            else
                throw new MailException(0x116, "No supported protocol versions enabled");
        }

        /// <summary>
        /// Only the exact value 0x0304 is named TLS1.3 here, whereas FormatSelectedVersion accepts
        /// anything IsTls13Version accepts.
        /// </summary>
        private string GetVersionName(short v)
        {
            switch (v)
            {
                case 0x0300:
                    return "SSL3.0";
                case 0x0301:
                    return "TLS1.0";
                case 0x0302:
                    return "TLS1.1";
                case 0x0303:
                    return "TLS1.2";
                case 0x0304:
                    return "TLS1.3";
            }
            return "Unknown SSL/TLS version";
        }

        /// <summary>
        /// Same conditions BuildSessionState checks first, without the identity test on
        /// T(pskIdentity).
        /// </summary>
        private bool IsResumable()
        {
            return resumptionEnabled && serverNameIndication != null && serverNameIndication.V();
        }

        /// <summary>
        /// Sets up a TLS 1.3 context from the stored ticket's suite, builds the hello, and then
        /// stores the binder computed over that hello. serverNameIndication is read without a null
        /// check, so any failure, including a missing one, surfaces as a MailException.
        /// </summary>
        private void ComputePskBinder()
        {
            try
            {
                TlsContext context = new TlsContext();
                context.Version = 0x0304;
                context.ReadState.SetCipherSuiteId(serverNameIndication.o());
                context.SelectHashAlgorithm();
                CipherSuite suite = context.ReadState.Suite;
                // The binder starts as pq() zero bytes and is replaced further down once the hello
                // built in between can be hashed.
                pskBinder = new byte[suite.pq()];
                ticketAgeMillis = serverNameIndication.U();
                MessageBuffer hello = BuildServerHello();
                Tn(hello);
                pskBinder = ComputeBinderValue(hello.ToArray(), suite, serverNameIndication.T(), serverNameIndication.r());
                resumptionContext = serverNameIndication.r();
                resumptionNonce = serverNameIndication.T();
            }
            catch (System.Exception _ex)
            {
                throw new MailException(_ex);
            }
        }

        /// <summary>
        /// Derives a PSK from the resumption secret and nonce, an early secret from it with pq()
        /// zero bytes as salt, then a binder key and a finished key, and returns the HMAC of the
        /// truncated hello's hash under that finished key.
        /// </summary>
        private byte[] ComputeBinderValue(byte[] hello, CipherSuite suite, byte[] secret, byte[] nonce)
        {
            LogHexDump("CalcPSKBinder ClientHello", hello);
            LogHexDump("CalcPSKBinder Cipher", StringUtil.Pd(suite.pb()));
            LogHexDump("CalcPSKBinder ResumptionSecret", secret);
            LogHexDump("CalcPSKBinder Nonce", nonce);
            // Drops the trailing 3 + pq() bytes, assuming the hello ends with one binder of pq()
            // bytes and its 2-byte list length and 1-byte entry length; with pq() = 32, 35 bytes
            // are cut.
            MessageBuffer truncated = new MessageBuffer(hello, 0, hello.Length - (3 + suite.pq()));
            byte[] psk = CipherSuite.a(suite.pd(), secret, HostNameMatcher.ResumptionLabel, nonce, suite.pq(), HostNameMatcher.Tls13LabelPrefix);
            byte[] earlySecret = CipherSuite.c(suite.pd(), new byte[suite.pq()], psk);
            byte[] binderKey = CipherSuite.H(suite.pd(), earlySecret, HostNameMatcher.ResumptionBinderLabel, HashBytes(suite.ps(), Defaults.bbw), HostNameMatcher.Tls13LabelPrefix);
            byte[] helloHash = HashBytes(suite.ps(), truncated.ToArray());
            byte[] finishedKey = CipherSuite.a(suite.pd(), binderKey, HostNameMatcher.FinishedLabel, Defaults.bbw, suite.pq(), HostNameMatcher.Tls13LabelPrefix);
            FipsCryptoFacade hmac = new FipsCryptoFacade();
            hmac.InitializeHmac(CipherSuite.o(suite.pd()), finishedKey);
            hmac.UpdateHmac(helloHash, true);
            return hmac.GetMacOutput();
        }

        /// <summary>
        /// Parses a pre_shared_key extension and returns the secret of the first identity whose
        /// recomputed binder matches, writing its index to selected[0]. Without a match,
        /// selected[0] is -1 and Defaults.bbw is returned.
        /// </summary>
        private byte[] SelectPskIdentity(byte[] extension, byte[] hello, int[] selected)
        {
            try
            {
                ObjectList identities = new ObjectList();
                ObjectList ages = new ObjectList();
                ObjectList binders = new ObjectList();
                MessageBuffer reader = new MessageBuffer(extension);
                // Each identity entry takes 2 + length + 4 bytes: length prefix, identity bytes,
                // 4-byte age. Each binder entry takes 1 + length bytes.
                int remaining = reader.ReadUInt16();
                while (remaining > 0)
                {
                    int length = reader.ReadUInt16();
                    identities.Add(reader.ReadBytes(length));
                    ages.Add(reader.ReadInt32());
                    remaining -= 2 + length + 4;
                }
                remaining = reader.ReadUInt16();
                while (remaining > 0)
                {
                    int length = reader.ReadByte();
                    binders.Add(reader.ReadBytes(length));
                    remaining -= 1 + length;
                }
                // Thrown inside the try, so the outer catch wraps this exception in a second
                // MailException.
                if (identities.Count != binders.Count)
                {
                    throw new MailException(276, "Invalid Pre-Shared Key extension");
                }
                for (int index = 0; index < identities.Count; index++)
                {
                    int[] cipher = new int[1];
                    long[] issued = new long[1];
                    byte[] secret;
                    try
                    {
                        // A ticket that fails its MAC check or cannot be parsed just skips that
                        // identity rather than failing the handshake.
                        secret = DecryptTicket((byte[])identities[index], cipher, issued);
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }
                    // 604800 seconds is 7 days; older tickets are skipped even when their binder
                    // would match.
                    if (StringUtil.NowInSeconds() - issued[0] > 604800L)
                    {
                        continue;
                    }
                    TlsContext context = new TlsContext();
                    context.Version = 0x0304;
                    context.ReadState.SetCipherSuiteId(cipher[0]);
                    context.SelectHashAlgorithm();
                    CipherSuite suite = context.ReadState.Suite;
                    // Binders are checked with an empty nonce here, while ComputePskBinder passes
                    // the stored one.
                    byte[] binder = ComputeBinderValue(hello, suite, secret, new byte[0]);
                    if (ByteSlicer.AreEqual(binder, (byte[])binders[index]))
                    {
                        selected[0] = index;
                        return secret;
                    }
                }
            }
            catch (System.Exception _ex)
            {
                throw new MailException(_ex);
            }
            selected[0] = -1;
            return Defaults.bbw;
        }

        /// <summary>
        /// Layout: a 16-byte name, a 16-byte random IV, a 2-byte ciphertext length, the ciphertext,
        /// and an HMAC-SHA256 over everything before it. The plaintext holds 0x0304, the suite, the
        /// secret with its 2-byte length, and the issue time.
        /// </summary>
        private byte[] EncryptTicket(int cipherSuite, byte[] secret, long issued)
        {
            // The first 16 bytes of ticketKey encrypt and the next 16 sign, so ticketKey must stay
            // at least 32 bytes.
            byte[] encryptionKey = StringUtil.SubArray(ticketKey, 0, 16);
            byte[] macKey = StringUtil.SubArray(ticketKey, 16, 16);
            byte[] iv = FipsCryptoFacade.GenerateRandomBytes(16);
            MessageBuffer plain = new MessageBuffer();
            plain.WriteUInt16(0x0304);
            plain.WriteUInt16(cipherSuite);
            plain.WriteUInt16(secret.Length);
            plain.WriteBytes(secret);
            plain.WriteUInt32(issued);
            FipsCryptoFacade aes = new FipsCryptoFacade();
            aes.InitializeSymmetric("AES", encryptionKey, iv, false, TicketCipherMode, System.Security.Cryptography.PaddingMode.None, 0, "");
            byte[] encrypted = aes.TransformSymmetric(plain.ToArray(), 0, plain.GetLength(), true);
            MessageBuffer ticket = new MessageBuffer();
            ticket.WriteBytes(StringUtil.Pd("TLS13 Ticket Key"));
            ticket.WriteBytes(iv);
            ticket.WriteUInt16(encrypted.Length);
            ticket.WriteBytes(encrypted);
            FipsCryptoFacade hmac = new FipsCryptoFacade();
            hmac.InitializeHmac("HMACSHA256", macKey);
            hmac.UpdateHmac(ticket.ToArray(), true);
            ticket.WriteBytes(hmac.GetMacOutput());
            return ticket.ToArray();
        }

        /// <summary>
        /// Inverse of EncryptTicket: the MAC is checked before anything is decrypted, and a
        /// mismatch throws MailException.
        /// </summary>
        private byte[] DecryptTicket(byte[] ticket, int[] cipherSuite, long[] issued)
        {
            byte[] encryptionKey = StringUtil.SubArray(ticketKey, 0, 16);
            byte[] macKey = StringUtil.SubArray(ticketKey, 16, 16);
            MessageBuffer reader = new MessageBuffer(ticket, 0, ticket.Length);
            byte[] keyName = reader.ReadBytes(16);
            byte[] iv = reader.ReadBytes(16);
            byte[] encrypted = reader.ReadBytes(reader.ReadUInt16());
            byte[] mac = reader.ReadBytes(32);
            // The signed part is 16 name bytes + 16 IV bytes + 2 length bytes = 34, plus the
            // ciphertext; the name is read but never compared.
            byte[] signedPart = StringUtil.SubArray(ticket, 0, 34 + encrypted.Length);
            FipsCryptoFacade hmac = new FipsCryptoFacade();
            hmac.InitializeHmac("HMACSHA256", macKey);
            hmac.UpdateHmac(signedPart, true);
            if (!ByteSlicer.AreEqual(hmac.GetMacOutput(), mac))
            {
                throw new MailException("Invalid ticket mac");
            }
            FipsCryptoFacade aes = new FipsCryptoFacade();
            aes.InitializeSymmetric("AES", encryptionKey, iv, false, TicketCipherMode, System.Security.Cryptography.PaddingMode.None, 0, "");
            byte[] plain = aes.TransformSymmetric(encrypted, 0, encrypted.Length, true);
            reader = new MessageBuffer(plain);
            reader.ReadUInt16();
            cipherSuite[0] = reader.ReadUInt16();
            byte[] secret = reader.ReadBytes(reader.ReadUInt16());
            // Written as an unsigned 32-bit value by EncryptTicket and read back here with
            // ReadInt32.
            issued[0] = reader.ReadInt32();
            return secret;
        }

        /// <summary>
        /// Creates the file if needed and appends one line: label, then both arrays in lowercase
        /// hex, separated by spaces and ending in a newline. FileShare.ReadWrite lets other readers
        /// and writers keep the file open meanwhile.
        /// </summary>
        private void AppendLogLine(string label, byte[] first, byte[] second)
        {
            if (!System.IO.File.Exists(keyLogFile)) System.IO.File.Create(keyLogFile).Close();
            System.IO.FileStream stream = System.IO.File.Open(keyLogFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            byte[] line = StringUtil.Pd(label + " " + StringUtil.ToLowerHex(first) + " " + StringUtil.ToLowerHex(second) + "\n");
            stream.Write(line, 0, line.Length);
            stream.Close();
        }

        /// <summary>
        /// True only for the five codes listed: 23, 24, 25, 29 and 30.
        /// </summary>
        public static bool IsEcdheGroup(int group)
        {
            switch (group)
            {
                case 23:
                case 24:
                case 25:
                case 29:
                    return true;
            }
            return group == 30;
        }

        /// <summary>
        /// A single element, zero by default; being public and static, it is shared by all
        /// instances.
        /// </summary>
        public static int[] EcPointFormats = new int[1];
        /// <summary>
        /// Returns "" for null or blank input and the trimmed string otherwise. Every comma part
        /// must be exactly "hash-signature" using the names ParseHashSignatureAlgorithms knows, or
        /// error 0xca is thrown. Validating first makes sure the parser's silent skipping never
        /// drops an entry.
        /// </summary>
        public static string ValidateTls12SignatureAlgorithms(string s)
        {
            if (s == null) return "";
            s = s.Trim();
            if (s.Length == 0) return "";
            string[] t1 = StringUtil.SplitParts(s, ",", true, false);
            for (int t2 = 0; t2 < t1.Length; t2++)
            {
                string[] t3 = StringUtil.SplitParts(t1[t2], "-", true, false);
                if (t3.Length == 2)
                {
                    string t4 = t3[0].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    string t5 = t3[1].Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);

                    if ((t4.Equals("none") || t4.Equals("md5") || t4.Equals("sha1") || t4.Equals("sha224") || t4.Equals("sha256") || t4.Equals("sha384") || t4.Equals("sha512") || t4.Equals("all"))
                        &&
                        (t5.Equals("anonymous") || t5.Equals("rsa") || t5.Equals("dsa") || t5.Equals("ecdsa") || t5.Equals("all")))
                    {
                        // OK
                    }
                    else
                    {
                        throw new MailException(0xca, "Invalid TLS12SignatureAlgorithms value '" + t1[t2] + "'.");
                    }
                }
                else
                {
                    throw new MailException(0xca, "Invalid TLS12SignatureAlgorithms value '" + t1[t2] + "'.");
                }
            }
            return s;
        }

        /// <summary>
        /// Returns "" for null or blank input; each comma part is looked up with String.Contains in
        /// the joined list of names, and a part not found throws error 0xca.
        /// </summary>
        public static string ValidateTls13SignatureAlgorithms(string toCheck)
        {
            if (toCheck == null) return "";
            toCheck = toCheck.Trim();
            if (toCheck.Length == 0) return "";
            string[] temp3 = StringUtil.SplitParts(toCheck, ",", true, false);
            for (int i = 0; i < temp3.Length; i++)
            {
                if (!"rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448".Contains(temp3[i]))
                {
                    throw new MailException(0xca, "Invalid TLS13SignatureAlgorithms value '" + temp3[i] + "'.");
                }
            }
            return toCheck;
        }

        /// <summary>
        /// allowExtended selects the wider list of names; without it only the three ecdhe_secp
        /// entries are checked, with the same String.Contains lookup as above.
        /// </summary>
        public static string ValidateSupportedGroups(string toCheck, bool allowExtended)
        {
            if (toCheck == null) return "";
            toCheck = toCheck.Trim();
            if (toCheck.Length == 0) return "";
            string[] temp3 = StringUtil.SplitParts(toCheck, ",", true, false);
            string tg = allowExtended ? "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192" : "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";
            for (int i = 0; i < temp3.Length; i++)
            {
                if (!tg.Contains(temp3[i]))
                {
                    throw new MailException(0xca, "Invalid TLSSupportedGroups value '" + temp3[i] + "'.");
                }
            }
            return toCheck;
        }

        /// <summary>
        /// Returns before touching b when logging is off. Each line holds 16 bytes as two hex
        /// digits plus a space, then an ASCII column where bytes outside 32..126 show as '.'.
        /// </summary>
        internal void LogHexDump(string tD, byte[] b)
        {
            if (!isLogging) return;
            string temp = "==" + tD + "==(" + b.Length + " bytes)\r\n";
            string hex = "0123456789ABCDEF";
            string ascii = "";
            for (int i = 0; i < b.Length; i++)
            {
                temp += hex[(b[i] & 0xFF) >> 4].ToString() + hex[b[i] & 0xF] + " ";
                if (b[i] < 32 || b[i] > 126)
                {
                    ascii += ".";
                }
                else
                {
                    ascii += (char)b[i];
                }
                if ((i + 1) % 16 == 0)
                {
                    temp += "    " + ascii + "\r\n";
                    ascii = "";
                }
            }
            // A short last line is padded with three spaces per missing byte so its ASCII column
            // lines up: 20 bytes leave 4 on the last line, padded with 36 spaces.
            if (ascii.Length > 0)
            {
                for (int i = 0; i < 16 - ascii.Length; i++)
                    temp += "   ";
                temp += "    " + ascii;
            }
            Ty(temp);
        }

        /// <summary>
        /// stm2 holds the plaintext record and temp, when given, its wire form; both are dumped,
        /// wire form first. The reported size is the wire length when temp is not empty, and the
        /// plaintext length otherwise.
        /// </summary>
        internal void LogRecord(MessageBuffer stm2, MessageBuffer temp, bool tE)
        {
            if (!isRecordLogging) return;

            byte[] tF = stm2.ToArray();
            byte[] tG = temp != null ? temp.ToArray() : Defaults.bbw;

            TextBuffer3 tH = new TextBuffer3();
            TextBuffer3 tI = new TextBuffer3();

            // Byte 0 is the record content type and byte 5 the first byte after the 5-byte record
            // header, so handshake records need at least 6 bytes here.
            int tJ = tF[0 /* Content Type */];

            switch (tJ)
            {
                case 22:
                    int tK = tF[5 /* Handshake Protocol Message Type */ ];
                    switch (tK)
                    {
                        case 1:
                            tI.m("Handshake Protocol: Client Hello");
                            break;
                        case 2:
                            tI.m("Handshake Protocol: Server Hello");
                            break;
                        case 11:
                            tI.m("Handshake Protocol: Certificate");
                            break;
                        case 12:
                            tI.m("Handshake Protocol: Server Key Exchange");
                            break;
                        case 13:
                            tI.m("Handshake Protocol: Certificate Request");
                            break;
                        case 15:
                            tI.m("Handshake Protocol: Certificate Verify");
                            break;
                        case 14:
                            tI.m("Handshake Protocol: Server Hello Done");
                            break;
                        case 16:
                            tI.m("Handshake Protocol: Client Key Exchange");
                            break;
                        case 20:
                            tI.m("Handshake Protocol: Finished");
                            break;
                        case 0:
                            tI.m("Handshake Protocol: Hello Request");
                            break;
                        case 6:
                            tI.m("Handshake Protocol: Hello Retry Request");
                            break;
                        case 4:
                            tI.m("Handshake Protocol: New Session Ticket");
                            break;
                        case 8:
                            tI.m("Handshake Protocol: Encrypted Extensions");
                            break;
                        default:
                            tI.U("Handshake Protocol: Unknown (%d)", new object[] { tK });
                            break;
                    }
                    break;
                case 20:
                    tI.m("ChangeCipherSpecProtocol: ChangeCipherSpec");
                    break;
                case 21:
                    tI.m("Alert");
                    break;
                case 23:
                    tI.m("Application Data Protocol: Application Data");
                    break;
                default:
                    tI.U("Unknown SSL Content Type (%d)", new object[] { tJ });
                    break;
            }

            // tE chooses the "Outgoing" or "Incoming" label.
            tH.U("[TLS] %s %s (%d bytes)\r\n", new object[] { tE ? "Outgoing" : "Incoming", tI.T(), tG.Length > 0 ? tG.Length : tF.Length });
            if (temp != null)
            {
                tH.Tb(tG);
                tH.G("\r\n-----Decrypted (%d bytes)-----\r\n", new object[] { tF.Length });
            }
            tH.Tb(tF);

            Ty(tH.T());
        }

        /// <summary>
        /// Same isLogging gate as LogHexDump, with a "==" prefix.
        /// </summary>
        internal void LogMessage(string tL)
        {
            if (!isLogging)
                return;
            Ty("==" + tL);
        }

        /// <summary>
        /// Created once per process and shared by all instances, so tickets sealed by one process
        /// cannot be opened after a restart or by another process.
        /// </summary>
        private static byte[] ticketKey = FipsCryptoFacade.GenerateRandomBytes(32);
    }
}
