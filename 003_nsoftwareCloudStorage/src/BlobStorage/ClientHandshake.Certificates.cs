/*
 * Parses the certificate-related TLS handshake messages for one connection and moves the shared
 * handshakeStage counter forward as each message is accepted. ProcessCertificate reads the peer's
 * certificate chain into currentSession. For suite values 13 and 14 it also builds an
 * elliptic-curve key context directly from that certificate. ProcessServerKeyExchange sends the
 * other suites to a finite-field or named-curve parser, which stores its key context in
 * currentSession.PrivateKey. Every parser reads its fields from the MessageBuffer strictly in wire
 * order, and ProcessCertificateVerify dereferences the LocalCertificate set earlier by
 * ProcessCertificate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BlobStorage;

namespace BlobStorage
{
    internal sealed partial class ClientHandshake : IAsyncStreamReader
    {
        private async Task ProcessCertificate(MessageBuffer reader, int messageLength)
        {
            Ty("Certificate message received");
            // The accepted stages depend on the mode. With ccr set, the message is accepted at
            // stage 3 or 31. Otherwise a client expects it at stage 1 and a server at stage 3, and
            // a mismatch sends an error naming the message.
            if (ccr)
            {
                if (handshakeStage != 3 && handshakeStage != 31)
                {
                    await SendError("Certificate");
                }
            }
            else if (isClient ? (handshakeStage != 1) : (handshakeStage != 3))
            {
                await SendError("Certificate");
            }

            int contextLength;
            // With ccr set, the chain is preceded by a context with a one-byte length, which is
            // read and discarded here, as in the TLS 1.3 Certificate layout.
            if (ccr)
            {
                contextLength = reader.ReadByte();
                reader.ReadBytes(contextLength);
            }

            ObjectList certificates = new ObjectList();
            // chainLength is a 24-bit total. consumed counts every byte taken from it: the 3-byte
            // entry length, the certificate and, in ccr mode, the 2-byte extensions length plus
            // the extensions. Example: one 1000-byte certificate with empty extensions gives 3 +
            // 1000 + 2 = 1005.
            int chainLength = reader.ReadUInt24();
            int consumed = 0;
            int certLength = 0;
            while (consumed < chainLength)
            {
                certLength = reader.ReadUInt24();
                consumed += 3;
                // A zero-length entry adds only its 3 length bytes, and the loop goes on to read
                // the next entry.
                if (certLength > 0)
                {
                    int extensionsRead = 0;
                    byte[] certBytes = reader.ReadBytes(certLength);
                    certificates.Add(certBytes);
                    consumed += certLength;
                    if (ccr)
                    {
                        int extensionsLength = reader.ReadUInt16();
                        consumed += 2;
                        if (extensionsLength > 0)
                        {
                            ObjectList extensionTypes = new ObjectList();
                            ObjectList extensionValues = new ObjectList();
                            extensionsRead = ClientHandshake.T(reader, 2, 2, 2, extensionTypes, extensionValues);
                            consumed += extensionsRead;
                            // The byte count returned by the helper must equal the declared
                            // extensionsLength; any difference is reported as an invalid length.
                            if (extensionsLength != extensionsRead)
                            {
                                await T(50, "Invalid contentLen");
                            }
                        }
                    }

                    // When ShouldReadChain returns false, only the first non-empty certificate is
                    // kept and the rest of the chain is left unread.
                    if (!ShouldReadChain())
                    {
                        break;
                    }
                }
            }

            if (certificates.Count > 0)
            {
                // Only the first certificate, which by TLS chain order is the sender's own,
                // becomes currentSession.LocalCertificate. The full list still goes to
                // HandleRecordAsync below.
                currentSession.LocalCertificate = new CertificateHandle2((byte[])certificates[0]);
            }

            // An empty chain is fatal only for a server with requireClientCertificate set. A
            // client, or a server that does not require one, continues with a null certificate.
            if (currentSession.LocalCertificate == null ? (!isClient && requireClientCertificate) : false)
            {
                throw new MailException(276, "Client did not send any certificates and SSLAuthenticateClients is true");
            }

            await HandleRecordAsync(currentSession.LocalCertificate, certificates);
            // For suite values 13 and 14, the key-exchange context is built from the EC parameters
            // in the peer's certificate instead of from a ServerKeyExchange. This is why
            // ProcessServerKeyExchange rejects those same values.
            if (currentSession.ReadState.Suite.pv() == 13 || currentSession.ReadState.Suite.pv() == 14)
            {
                KeyExchangeContext context = KeyExchangeContext.CreateEllipticCurve();
                IDhKeyExchange exchange = context;
                exchange.o((EcPublicParams)CertificateBuilder.GetEcParameters(currentSession.LocalCertificate));
                currentSession.PrivateKey = context;
            }

            // A client outside ccr mode leaves handshakeStage unchanged here.
            if (!isClient || ccr)
            {
                handshakeStage = 4;
            }
        }

        private async Task ProcessCertificateVerify(MessageBuffer reader, int messageLength)
        {
            Ty("CertificateVerify message received");
            // Requires stage 4, which ProcessCertificate sets. currentSession.LocalCertificate
            // must be non-null, since it decides isRsa and with it the default hash.
            if (handshakeStage != 4)
            {
                await SendError("CertificateVerify");
            }

            string hashName = "";
            // Only TLS 1.2 and 1.3 carry a 2-byte signature scheme before the signature. TLS 1.3
            // keeps the scheme on the session, while TLS 1.2 turns it into a hash name right away.
            if (currentSession.IsTls12() || currentSession.IsTls13())
            {
                int scheme = reader.ReadUInt16();
                if (currentSession.IsTls13())
                {
                    currentSession.SignatureAlgorithm = scheme;
                }
                else
                {
                    hashName = ClientHandshake.GetHashName(scheme);
                }

                if (isLogging)
                {
                    LogMessage("CertificateVerify SignatureScheme:" + HostNameMatcher.SchemeName(scheme));
                }
            }

            byte[] signature = reader.ReadBytes(reader.ReadUInt16());
            LogHexDump("signature", signature);
            byte[] handshakeData = GetHandshakeMessages();
            LogHexDump("data for h2 : hsMessages", handshakeData);
            bool isRsa = currentSession.LocalCertificate.cN() == 1;
            // An empty hashName here means either an older protocol or TLS 1.3, whose hash is
            // replaced further down. The default is MD5SHA1 when isRsa and SHA1 otherwise; with
            // isRsa, HashIndex 1 gives SHA256 and HashIndex 2 gives SHA384.
            if (hashName.Length == 0)
            {
                hashName = (isRsa ? "MD5SHA1" : "SHA1");
                if (isRsa && currentSession.HashIndex == 1)
                {
                    hashName = "SHA256";
                }

                if (isRsa && currentSession.HashIndex == 2)
                {
                    hashName = "SHA384";
                }
            }

            byte[] toVerify = null;
            // SSL 3.0 builds the signed data with ComputeLegacyVerifyData from the master secret
            // and the transcript. TLS 1.3 uses the session's ComputeVerifyData over the
            // transcript. All other versions hash the transcript bytes with hashName.
            if (currentSession.IsSsl3())
            {
                toVerify = ComputeLegacyVerifyData(null, currentSession.MasterSecret, handshakeData);
            }
            else
            {
                if (currentSession.IsTls13())
                {
                    hashName = HostNameMatcher.SchemeHashName(currentSession.SignatureAlgorithm);
                    toVerify = currentSession.ComputeVerifyData(handshakeData, false);
                }
                else
                {
                    toVerify = CipherFactory.CreateHash(hashName).ComputeHash(handshakeData);
                }

                LogHexDump("toVerify", toVerify);
            }

            // A failed check throws MailException 276, the same code used for a missing required
            // client certificate. On success the stage moves to 8.
            if (!(await currentSession.VerifySignatureAsync(toVerify, signature, hashName)))
            {
                Ty("Could not validate client certificate verify message");
                throw new MailException(276, "Could not verify certificate verify signature");
            }

            handshakeStage = 8;
        }

        private async Task ProcessServerKeyExchange(MessageBuffer reader, int messageLength)
        {
            Ty("ServerKeyExchange message received");
            if (handshakeStage != 1)
            {
                await SendError("ServerKeyExchange");
            }

            // Routing by suite value: 1 and 2 go to ReadCertificateRequest, which parses a
            // finite-field Diffie-Hellman prime, generator and public value. 11, 12 and 15 go to
            // ReadCertificateVerify, which parses a named-curve point. 13 and 14 expect no
            // ServerKeyExchange, because their key comes from the certificate. Any other value
            // goes to ReadServerKeyExchange.
            switch (currentSession.ReadState.Suite.pv())
            {
                case 1:
                case 2:
                    await ReadCertificateRequest(reader, messageLength);
                    break;
                case 11:
                case 12:
                case 15:
                    await ReadCertificateVerify(reader, messageLength);
                    break;
                case 13:
                case 14:
                    await SendError("ServerKeyExchange");
                    break;
                default:
                    await ReadServerKeyExchange(reader, messageLength);
                    break;
            }
        }

        /// <summary>
        /// Parses a TLS 1.3 CertificateRequest, expected at stage 31. It reads a context with a
        /// one-byte length and saves it on the session. It then copies the extension block, which
        /// has a 2-byte length, into its own buffer and walks it, using messageLength as the count
        /// of bytes left.
        /// </summary>
        private async Task ProcessCertificateRequest13(MessageBuffer reader, int messageLength)
        {
            Ty("CertificateRequest message received");
            if (handshakeStage != 31)
            {
                await SendError("CertificateRequest");
            }

            byte contextLength = reader.ReadByte();
            // messageLength is reduced by the context length byte, the context and the 2-byte
            // extensions length, so what remains should cover the extension block. Example:
            // messageLength 40, an empty context and extensionsLength 37 leave 40 - 1 - 0 - 2 =
            // 37.
            messageLength--;
            currentSession.CertificateRequestContext = reader.ReadBytes(contextLength);
            messageLength -= contextLength;
            MessageBuffer extensions = new MessageBuffer();
            int extensionsLength = reader.ReadUInt16();
            messageLength -= 2;
            extensions.Append(reader.ReadBytes(extensionsLength));
            if (messageLength < extensionsLength)
            {
                await T(40, "Failed to parse the extensions of CertificateRequest.");
            }
            else
            {
                bool hasSignatureAlgorithmsCert = false;
                // Each pass subtracts the 4-byte header plus the body. If a declared body is
                // longer than the bytes left in extensions, the method returns without changing
                // the stage.
                while (messageLength > 0)
                {
                    int extensionType = extensions.ReadUInt16();
                    int extensionLength = extensions.ReadUInt16();
                    messageLength = messageLength - 4 - extensionLength;
                    if (extensionLength > extensions.Remaining())
                    {
                        await T(40, "Invalid extension: bad length.");
                        return;
                    }

                    switch (extensionType)
                    {
                        // In TLS 1.3, extension 13 is signature_algorithms and 50 is
                        // signature_algorithms_cert. Both are matched the same way against the
                        // local scheme list built from ecCurveParams and signatureAlgorithmsText.
                        case 13:
                        case 50:
                            {
                                ObjectList offeredSchemes = new ObjectList();
                                ClientHandshake.v(extensions, 2, 2, offeredSchemes);
                                ObjectList supportedSchemes = ClientHandshake.ParseSignatureSchemes(ecCurveParams, signatureAlgorithmsText);
                                if (supportedSchemes.Count == 0)
                                {
                                    await T(40, "Invalid signature schemes: " + signatureAlgorithmsText);
                                }

                                // The first scheme offered by the peer that also appears in the
                                // local list wins, so the peer's order decides. Example: offered
                                // 0x0403 then 0x0804, local list 0x0804 only; 0x0403 finds
                                // nothing, 0x0804 matches, and chosenScheme becomes 2052. Zero
                                // means no match.
                                int chosenScheme = 0;
                                for (int j = 0; j < offeredSchemes.Count; j++)
                                {
                                    int candidate = (int)offeredSchemes[j];
                                    for (int k = 0; k < supportedSchemes.Count; k++)
                                    {
                                        if (candidate == (int)supportedSchemes[k])
                                        {
                                            chosenScheme = candidate;
                                            break;
                                        }
                                    }

                                    if (chosenScheme > 0)
                                    {
                                        break;
                                    }
                                }

                                if (chosenScheme == 0)
                                {
                                    await T(109, "No matching signature scheme.");
                                }

                                // signature_algorithms_cert takes priority. It always sets
                                // VerifyAlgorithm and raises hasSignatureAlgorithmsCert, so a
                                // later signature_algorithms cannot overwrite it, while an earlier
                                // one is overwritten.
                                if (extensionType == 50)
                                {
                                    if (isLogging)
                                    {
                                        LogMessage("Selected Tls13_OurSignatureScheme(EXT_SIG_ALG_CERT):" + HostNameMatcher.SchemeName(chosenScheme));
                                    }

                                    hasSignatureAlgorithmsCert = true;
                                    currentSession.VerifyAlgorithm = chosenScheme;
                                }
                                else if (!hasSignatureAlgorithmsCert)
                                {
                                    if (isLogging)
                                    {
                                        LogMessage("Selected Tls13_OurSignatureScheme(EXT_SIG_ALG):" + HostNameMatcher.SchemeName(chosenScheme));
                                    }

                                    currentSession.VerifyAlgorithm = chosenScheme;
                                }

                                break;
                            }
                        // Unrecognised extensions are skipped by their declared length, so that
                        // the next header is read at the right offset.
                        default:
                            extensions.Skip(extensionLength);
                            Ty("Unknown extention \"" + extensionType + "\" in the CertificateRequest, ignore it.");
                            break;
                    }
                }

                // After the walk, the stage becomes 3 and Resumed is set on the session.
                handshakeStage = 3;
                currentSession.Resumed = true;
            }
        }

        /// <summary>
        /// Parses a CertificateRequest for TLS 1.2 and earlier, expected at stage 1. It reads a
        /// one-byte count of certificate types, one byte each, then reads past an authority list
        /// with a 2-byte length. Of the session state, only the Resumed flag changes.
        /// </summary>
        private async Task ProcessCertificateRequest12(MessageBuffer reader, int messageLength)
        {
            Ty("CertificateRequest message received");
            if (handshakeStage != 1)
            {
                await SendError("CertificateRequest");
            }

            int typeCount = reader.ReadByte() & 65535;
            int[] certificateTypes = new int[typeCount];
            for (int i = 0; i < typeCount; i++)
            {
                certificateTypes[i] = reader.ReadByte();
            }

            int authoritiesLength = reader.ReadUInt16();
            reader.ReadBytes(authoritiesLength);
            currentSession.Resumed = true;
        }

        /// <summary>
        /// Parses named-curve ECDHE parameters from a ServerKeyExchange: the curve type, a 2-byte
        /// group id and a public point with a one-byte length. For non-anonymous suites it then
        /// picks the hash for the signature that follows.
        /// </summary>
        private async Task ReadCertificateVerify(MessageBuffer reader, int messageLength)
        {
            KeyExchangeContext context = KeyExchangeContext.CreateEllipticCurve();
            int paramsStart = reader.GetPosition();
            byte curveType = reader.ReadByte();
            // Only curve type 3, named_curve in TLS, is accepted. Any other value throws before
            // any session state changes.
            if (curveType == 3)
            {
                int groupId = reader.ReadUInt16() & 65535;
                Ty("Selected Group: " + HostNameMatcher.GroupName(groupId));
                byte[] serverPoint = reader.ReadBytes(reader.ReadByte() & 255);
                IDhKeyExchange exchange = context;
                exchange.B(groupId, false);
                exchange.qR(serverPoint);
            }
            else
            {
                throw new MailException("Unsupported curve type: " + curveType);
            }

            // paramsStart and paramsEnd bracket the raw parameter bytes, so the exact wire bytes,
            // not a re-encoding, go to WriteHandshakeAsync.
            int paramsEnd = reader.GetPosition();
            int paramsLength = paramsEnd - paramsStart;
            byte[] serverParams = reader.GetRange(paramsStart, paramsLength);
            if (!currentSession.ReadState.Suite.IsAnonymous())
            {
                bool usePss = false;
                // Before TLS 1.2, the hash is MD5SHA1 when Kg() is true and SHA1 otherwise.
                string hashName = currentSession.ReadState.Suite.Kg() ? "MD5SHA1" : "SHA1";
                if (currentSession.IsTls12())
                {
                    // TLS 1.2 sends two bytes. The first is tried as the TLS 1.2 hash code (1 MD5
                    // through 6 SHA512); only if that fails is the 16-bit value matched against
                    // the RSA-PSS schemes. Example: bytes 0x08, 0x04 give hashType 8 and scheme
                    // 2052, so SHA256 with usePss. An unknown value is logged and the default hash
                    // is kept.
                    int hashType = reader.ReadByte();
                    int scheme = (hashType << 8) | reader.ReadByte();
                    if (hashType == 1)
                    {
                        hashName = "MD5";
                    }
                    else if (hashType == 2)
                    {
                        hashName = "SHA1";
                    }
                    else if (hashType == 3)
                    {
                        hashName = "SHA224";
                    }
                    else if (hashType == 4)
                    {
                        hashName = "SHA256";
                    }
                    else if (hashType == 5)
                    {
                        hashName = "SHA384";
                    }
                    else if (hashType == 6)
                    {
                        hashName = "SHA512";
                    }
                    else if (scheme == 2052 || scheme == 2057)
                    {
                        hashName = "SHA256";
                        usePss = true;
                    }
                    else if (scheme == 2053 || scheme == 2058)
                    {
                        hashName = "SHA384";
                        usePss = true;
                    }
                    else if (scheme == 2054 || scheme == 2059)
                    {
                        hashName = "SHA512";
                        usePss = true;
                    }
                    else
                    {
                        Ty("onServerECDHKeyExchange: Unknown hash algorithm value 0x" + ByteSlicer.ToHexString(scheme));
                    }
                }

                await WriteHandshakeAsync(serverParams, reader, hashName, usePss);
            }

            // The parsed context is stored as currentSession.PrivateKey whether or not a signature
            // was processed.
            currentSession.PrivateKey = context;
        }

        /// <summary>
        /// Parses finite-field Diffie-Hellman parameters: the prime, the generator and the peer's
        /// public value, each with a 2-byte length. It then handles the signature the same way
        /// ReadCertificateVerify does.
        /// </summary>
        private async Task ReadCertificateRequest(MessageBuffer reader, int messageLength)
        {
            KeyExchangeContext context = KeyExchangeContext.CreateFiniteField();
            int paramsStart = reader.GetPosition();
            context.SetPrime(reader.ReadBytes(reader.ReadUInt16()));
            context.SetGenerator(reader.ReadBytes(reader.ReadUInt16()));
            context.qR(reader.ReadBytes(reader.ReadUInt16()));
            // Unless allowWeakDh is set, a prime under 1024 bits is refused. A 128-byte prime
            // gives 1024 bits and passes; a 96-byte prime gives 768 and throws MailException 286
            // after SendRecords(2, 47).
            if (allowWeakDh ? false : (context.GetPrime().Length * 8 < 1024))
            {
                await SendRecords(2, 47);
                throw new MailException(286, "Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
            }

            int paramsEnd = reader.GetPosition();
            int paramsLength = paramsEnd - paramsStart;
            byte[] serverParams = reader.GetRange(paramsStart, paramsLength);
            if (!currentSession.ReadState.Suite.IsAnonymous())
            {
                bool usePss = false;
                string hashName = currentSession.ReadState.Suite.Kg() ? "MD5SHA1" : "SHA1";
                // For TLS 1.2, when Kg() is true the default becomes SHA256, or SHA384 when
                // HashIndex is 2; the explicit scheme then overrides it. 513, 1025, 1281 and 1537
                // are the rsa_pkcs1 schemes 0x0201, 0x0401, 0x0501 and 0x0601, and 2052 to 2059
                // are RSA-PSS. Any other scheme is logged and keeps the default.
                if (currentSession.IsTls12())
                {
                    int scheme = reader.ReadUInt16();
                    if (currentSession.ReadState.Suite.Kg())
                    {
                        hashName = "SHA256";
                        if (currentSession.HashIndex == 2)
                        {
                            hashName = "SHA384";
                        }
                    }

                    if (scheme == 513)
                    {
                        hashName = "SHA1";
                    }
                    else if (scheme == 1025)
                    {
                        hashName = "SHA256";
                    }
                    else if (scheme == 1281)
                    {
                        hashName = "SHA384";
                    }
                    else if (scheme == 1537)
                    {
                        hashName = "SHA512";
                    }
                    else if (scheme == 2052 || scheme == 2057)
                    {
                        hashName = "SHA256";
                        usePss = true;
                    }
                    else if (scheme == 2053 || scheme == 2058)
                    {
                        hashName = "SHA384";
                        usePss = true;
                    }
                    else if (scheme == 2054 || scheme == 2059)
                    {
                        hashName = "SHA512";
                        usePss = true;
                    }
                    else
                    {
                        Ty("onServerDHKeyExchange: Unknown hash algorithm value 0x" + ByteSlicer.ToHexString(scheme));
                    }
                }

                await WriteHandshakeAsync(serverParams, reader, hashName, usePss);
            }

            currentSession.PrivateKey = context;
        }
    }
}
