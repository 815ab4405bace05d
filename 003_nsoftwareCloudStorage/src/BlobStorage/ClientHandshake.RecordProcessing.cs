using System;
using System.IO;
using System.Threading.Tasks;
using BlobStorage;
using System.Security.Cryptography;

namespace BlobStorage
{
    internal sealed partial class ClientHandshake : IAsyncStreamReader
    {
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(HelloRetryRequestMachine))]
        private Task ProcessPendingRecords(TlsContext state, int group, int cipherSuite)
        {
            var machine = new HelloRetryRequestMachine();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.connectionState = state;
            machine.hrrGroup = group;
            machine.selectedCipherSuite = cipherSuite;
            machine.state = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadHandshakeMessageState))]
        private Task ReadHandshakeMessage(MessageBuffer reader)
        {
            var machine = new ReadHandshakeMessageState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Client = this;
            machine.Reader = reader;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
#if STUB_COPY
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ApplyStateAsyncState))]
        private Task ApplyStateAsync(TlsContext context)
        {
            var machine = new ApplyStateAsyncState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Handshake = this;
            machine.VersionHelper = context;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
#endif
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ClientFinishedFlow))]
        private Task ProcessAlert(HttpProxySettings session)
        {
            var machine = new ClientFinishedFlow();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Handshake = this;
            machine.Context = session;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        private void ComputeHandshakeKeys()
        {
            currentSession.Ticket = null;
            currentSession.PrivateKey.StoreSharedSecret();
            byte[] sharedSecret = currentSession.PrivateKey.GetSharedSecret();
            LogHexDump("dhSecret", sharedSecret);
            currentSession.SelectHashAlgorithm();
            CipherSuite cipher = currentSession.ReadState.Suite;
            byte[] zeroKey = new byte[cipher.pq()];
            if (isVersionSupported)
            {
                currentSession.Ticket = CipherSuite.a(cipher.pd(), resumptionNonce, StringUtil.Pd("resumption"), resumptionContext, cipher.pq(), HostNameMatcher.Tls13LabelPrefix);
            }
            else if (currentSession.Ticket == null)
            {
                currentSession.Ticket = zeroKey;
            }
            LogHexDump("PSK", currentSession.Ticket);
            byte[] earlySecret = CipherSuite.c(cipher.pd(), zeroKey, currentSession.Ticket);
            if (keyLogFile.Length > 0) AppendLogLine("CLIENT_EARLY_TRAFFIC_SECRET", currentSession.img, earlySecret);
            LogHexDump("Tls13_EarlySecret", earlySecret);
            byte[] emptyHash = CipherFactory.CreateHash(cipher.ps()).ComputeHash(Defaults.bbw);
            LogHexDump("h0", emptyHash);
            byte[] derivedSecret = earlySecret;
            derivedSecret = CipherSuite.H(cipher.pd(), earlySecret, HostNameMatcher.DerivedLabel, emptyHash, HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("preHandshakeSecret", derivedSecret);
            byte[] handshakeSecret = CipherSuite.c(cipher.pd(), derivedSecret, sharedSecret);
            LogHexDump("Tls13_HandshakeSecret", handshakeSecret);
            if (isLogging) LogHexDump("h2 bytes:", handshakeMessages.ToArray());
            byte[] transcriptHash = currentSession.ComputeDigest(handshakeMessages.ToArray());
            LogHexDump("h2", transcriptHash);
            clientHandshakeTrafficSecret = CipherSuite.H(cipher.pd(), handshakeSecret, HostNameMatcher.ClientHandshakeTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
            if (keyLogFile.Length > 0) AppendLogLine("CLIENT_HANDSHAKE_TRAFFIC_SECRET", currentSession.img, clientHandshakeTrafficSecret);
            LogHexDump("Tls13_ClientHandshakeTrafficSecret", clientHandshakeTrafficSecret);
            serverHandshakeTrafficSecret = CipherSuite.H(cipher.pd(), handshakeSecret, HostNameMatcher.ServerHandshakeTrafficLabel, transcriptHash, HostNameMatcher.Tls13LabelPrefix);
            if (keyLogFile.Length > 0) AppendLogLine("SERVER_HANDSHAKE_TRAFFIC_SECRET", currentSession.img, serverHandshakeTrafficSecret);
            LogHexDump("Tls13_ServerHandshakeTrafficSecret", serverHandshakeTrafficSecret);
            byte[] clientKey = CipherSuite.a(cipher.pd(), clientHandshakeTrafficSecret, StringUtil.Pd("key"), Defaults.bbw, cipher.pK(), HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("Tls13_ClientHandshakeKey", clientKey);
            byte[] clientIv = CipherSuite.a(cipher.pd(), clientHandshakeTrafficSecret, StringUtil.Pd("iv"), Defaults.bbw, cipher.pN(), HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("Tls13_ClientHandshakeIV", clientIv);
            byte[] serverKey = CipherSuite.a(cipher.pd(), serverHandshakeTrafficSecret, StringUtil.Pd("key"), Defaults.bbw, cipher.pK(), HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("Tls13_ServerHandshakeKey", serverKey);
            byte[] serverIv = CipherSuite.a(cipher.pd(), serverHandshakeTrafficSecret, StringUtil.Pd("iv"), Defaults.bbw, cipher.pN(), HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("Tls13_ServerHandshakeIV", serverIv);
            byte[] masterDerived = CipherSuite.H(cipher.pd(), handshakeSecret, HostNameMatcher.DerivedLabel, emptyHash, HostNameMatcher.Tls13LabelPrefix);
            currentSession.MasterSecret = CipherSuite.c(cipher.pd(), masterDerived, zeroKey);
            LogHexDump("MasterSecret", currentSession.MasterSecret);
            currentSession.WriteOverride(clientKey, clientIv);
            currentSession.WriteSwapped(serverKey, serverIv);
            byte[] clientFinishedKey = CipherSuite.a(cipher.pd(), clientHandshakeTrafficSecret, HostNameMatcher.FinishedLabel, Defaults.bbw, cipher.pq(), HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("client_finished_key", clientFinishedKey);
            byte[] serverFinishedKey = CipherSuite.a(cipher.pd(), serverHandshakeTrafficSecret, HostNameMatcher.FinishedLabel, Defaults.bbw, cipher.pq(), HostNameMatcher.Tls13LabelPrefix);
            LogHexDump("server_finished_key", serverFinishedKey);
            currentSession.ExchangeRecords(clientFinishedKey, serverFinishedKey);
            currentSession.ExchangeIvs(clientIv, serverIv);
            currentSession.ReadState.Activate();
            currentSession.WriteState.Activate();
            if (activeState == null) activeState = currentSession;
            else activeState.CopyFrom(currentSession);
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadExtensionsState))]
        private Task ReadExtensions(MessageBuffer reader, int remaining)
        {
            var machine = new ReadExtensionsState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Handshake = this;
            machine.Reader = reader;
            machine.Remaining = remaining;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        private void ParseExtensions(MessageBuffer reader, int remaining)
        {
            while (remaining > 0)
            {
                int type = reader.ReadUInt16();
                int length = reader.ReadUInt16();
                switch (type)
                {
                    case 16:
                        int listLength = reader.ReadUInt16();
                        while (listLength > 0)
                        {
                            int nameLength = reader.ReadByte();
                            if (selectedAlpn.Length > 0) selectedAlpn += ",";
                            selectedAlpn = ByteSlicer.GetDefaultString(reader.ReadBytes(nameLength));
                            listLength -= nameLength + 1;
                        }
                        break;
                    case 23:
                        if (secureRenegotiation.t)
                        {
                            useExtendedMasterSecret = true;
                        }
                        break;
                    default:
                        reader.ReadBytes(length);
                        break;
                }
                remaining -= 4 + length;
            }
        }
        private bool TryGetSupportedVersion(MessageBuffer reader, int[] version)
        {
            int position = reader.GetPosition();
            try
            {
                reader.ReadBytes(reader.ReadByte());
                reader.ReadUInt16();
                reader.ReadByte();
                if (reader.GetRemaining() > 2)
                {
                    int extensionsLength = reader.ReadUInt16();
                    int end = extensionsLength + reader.GetPosition();
                    int extType, extLength;
                    for (; reader.GetPosition() < end; reader.ReadBytes(extLength))
                    {
                        extType = reader.ReadUInt16();
                        extLength = reader.ReadUInt16();
                        if (extType == 43)
                        {
                            version[0] = reader.ReadUInt16();
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                reader.SetPosition(position);
            }
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(CertificateStateMachine))]
        private Task ReceiveMessage(MessageBuffer reader, int remaining)
        {
            var machine = new CertificateStateMachine();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Remaining = remaining;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(CertificateVerifyStateMachine))]
        private Task ReadCertificate(MessageBuffer reader, int phase)
        {
            var machine = new CertificateVerifyStateMachine();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Phase = phase;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadFinishedState))]
        private Task ReadFinished(MessageBuffer reader, int messageLength)
        {
            var machine = new ReadFinishedState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.messageLength = messageLength;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(CertificateRequestStateMachine))]
        private Task ReadClientHello(MessageBuffer reader, int length)
        {
            var machine = new CertificateRequestStateMachine();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Y = length;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(CertificateRequestV12StateMachine))]
        private Task ReadKeyUpdate(MessageBuffer reader, int phase)
        {
            var machine = new CertificateRequestV12StateMachine();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Phase = phase;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
#if STUB_COPY
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(EcdhKeyExchangeStateMachine))]
        private Task ReadCertificateVerify(MessageBuffer reader, int phase)
        {
            var machine = new EcdhKeyExchangeStateMachine();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Phase = phase;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
#endif
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(DhKeyExchangeStateMachine))]
        private Task ReadServerKeyExchange(MessageBuffer reader, int phase)
        {
            var machine = new DhKeyExchangeStateMachine();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Phase = phase;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
#if STUB_COPY
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadCertificateRequestState))]
        private Task ReadCertificateRequest(MessageBuffer reader, int phase)
        {
            var machine = new ReadCertificateRequestState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.Reader = reader;
            machine.Phase = phase;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
#endif
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendAlertState))]
        private Task SendAlert(int flightIndex)
        {
            var machine = new SendAlertState();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.flightIndex = flightIndex;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(FinishedReceiver))]
        private Task ReadChangeCipherSpec(MessageBuffer message, int verifyDataLength)
        {
            var machine = new FinishedReceiver();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.message = message;
            machine.verifyDataLength = verifyDataLength;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ClientKeyExchangeSender))]
        private Task ReadApplicationData(MessageBuffer message, int exchangeMode)
        {
            var machine = new ClientKeyExchangeSender();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.message = message;
            machine.exchangeMode = exchangeMode;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        private void LogHandshakeEvent(MessageBuffer reader, int length)
        {
            Ty("ClientKeyExchange message with rsa encrypted pre-master-secret received");
            int size = length;
            if (currentSession.AtLeastTls10())
            {
                size = reader.ReadUInt16();
            }
            byte[] encrypted = reader.ReadBytes(size);
            byte[] preMasterSecret = null;
            short major, minor;
            try
            {
                preMasterSecret = currentSession.DecryptPrivateKey(encrypted);
            }
            catch (Exception) { }
            major = (byte)(currentSession.CipherSuiteId >> 8);
            minor = (byte)(currentSession.CipherSuiteId & 255);
            if (preMasterSecret == null || preMasterSecret.Length != 48 || preMasterSecret[0] != major || preMasterSecret[1] != minor)
            {
                preMasterSecret = CipherFactory.RandomBytes(48);
                Ty("Failed to decrypt Client RSA pre-master-secret, generating new random one");
            }
            SetMasterSecret(preMasterSecret);
            ClearBytes(preMasterSecret);
        }
        private void ProcessDhKeyExchange(MessageBuffer reader, int length)
        {
            Ty("ClientKeyExchange with client's diffie-hellman public key received");
            byte[] publicKey = reader.ReadBytes(reader.ReadUInt16());
            if (publicKey.Length != 0)
            {
                currentSession.PrivateKey.qR(publicKey);
            }
            else
            {
                if (currentSession.LocalCertificate == null) throw new MailException(276, "Client has no certificate and didn't provide DH keys");
                throw new MailException(278, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
            }
            byte[] secret = currentSession.PrivateKey.ComputeSharedSecret();
            SetMasterSecret(TlsContext.StripLeadingZero(secret));
            ClearBytes(secret);
        }
        private void ProcessEcdhKeyExchange(MessageBuffer reader)
        {
            Ty("ClientKeyExchange with client's Elliptic Curve Diffie-Hellman public key received");
            int size = reader.ReadByte() & 255;
            byte[] publicKey = reader.ReadBytes(size);
            if (publicKey.Length != 0)
            {
                currentSession.PrivateKey.qR(publicKey);
            }
            else
            {
                if (currentSession.LocalCertificate == null) throw new MailException(276, "Client has no certificate and didn't provide ECDH keys");
                throw new MailException(278, "Certificates with Fixed Elliptic Curve Diffie-Hellman keys not supported at this time");
            }
            if (currentSession.ReadState.Suite.pv() == 14 || currentSession.ReadState.Suite.pv() == 13)
            {
                var curve = (EcPublicParams)CertificateBuilder.GetEcParameters(ecCurveParams);
                ((IDhKeyExchange)(object)currentSession.PrivateKey).o(curve);
            }
            byte[] secret = currentSession.PrivateKey.ComputeSharedSecret();
            SetMasterSecret(secret);
            ClearBytes(secret);
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(NegotiatedParamsReporter))]
        private Task ReadSessionTicket()
        {
            var machine = new NegotiatedParamsReporter();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
#if STUB_COPY
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendErrorState))]
        private Task SendError(string messageName)
        {
            var machine = new SendErrorState();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.messageName = messageName;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
#endif
#if STUB_COPY
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(FlushOutputState))]
        private Task FlushOutput()
        {
            var machine = new FlushOutputState();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
#endif
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadClientFinishedState))]
        private Task ReadClientFinished()
        {
            var machine = new ReadClientFinishedState();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ClientHelloSender))]
        private Task WriteServerHello()
        {
            var machine = new ClientHelloSender();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        private MessageBuffer BuildServerHello()
        {
            MessageBuffer message;
            message = TX((byte)1);
            message.id(currentSession.CipherSuiteId);
            message.WriteBytes(currentSession.img);
            if (currentSession.SessionId != null)
            {
                message.WriteByteValue(currentSession.SessionId.Length);
                message.WriteBytes(currentSession.SessionId);
            }
            else
            {
                message.WriteByteValue(0);
            }
            message.WriteUInt16(cipherSuites.Length * 2);
            for (int i = 0; i < cipherSuites.Length; i++)
            {
                message.WriteUInt16(cipherSuites[i]);
            }
            message.WriteByteValue(1);
            message.WriteByteValue(0);
            MessageBuffer extensions = BuildExtensions();
            message.WriteUInt16(extensions.GetLength());
            if (extensions.GetLength() > 0)
            {
                message.WriteBytes(extensions.ToArray());
            }
            return message;
        }
        private void WriteExtension(MessageBuffer buffer, int type, byte[] data, int lengthSize)
        {
            buffer.WriteUInt16(type);
            buffer.WriteUInt16(data.Length + lengthSize);
            if (lengthSize == 1)
            {
                buffer.WriteByteValue(data.Length);
            }
            else
            {
                buffer.WriteUInt16(data.Length);
            }
            buffer.WriteBytes(data);
        }
        private MessageBuffer BuildExtensions()
        {
            MessageBuffer extensions = new MessageBuffer();
            if (D())
            {
                var versions = new MessageBuffer();
                supportedVersions.Clear();
                versions.WriteUInt16(772);
                supportedVersions.Add(772);
                if (r())
                {
                    versions.WriteUInt16(771);
                    supportedVersions.Add(771);
                }
                if (G())
                {
                    versions.WriteUInt16(770);
                    supportedVersions.Add(770);
                }
                if (o())
                {
                    versions.WriteUInt16(769);
                    supportedVersions.Add(769);
                }
                if (V())
                {
                    versions.WriteUInt16(768);
                    supportedVersions.Add(768);
                }
                WriteExtension(extensions, 43, versions.ToArray(), 1);
                if (keyExchanges.Count == 0 || namedGroupIds.Count == 0)
                {
                    string[] groupNames = StringUtil.SplitParts(supportedGroupsText, ",", true, false);
                    for (int i = 0; i < groupNames.Length; i++)
                    {
                        string groupName = groupNames[i];
                        if (Defaults.bce && !"ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192".Contains(groupName))
                        {
                            continue;
                        }
                        int groupId = HostNameMatcher.GroupId(groupName);
                        namedGroupIds.Add(groupId);
                        bool offered = offeredGroupNames.Contains(groupName);
                        if (currentSession.IsClient)
                        {
                            offered = (groupId == currentSession.HashAlgorithm);
                        }
                        if (offered)
                        {
                            KeyExchangeContext context;
                            if (IsEcdheGroup(groupId))
                            {
                                context = KeyExchangeContext.CreateEllipticCurve();
                                IDhKeyExchange exchange = (IDhKeyExchange)(object)context;
                                exchange.B(groupId, true);
                                exchange.B();
                            }
                            else
                            {
                                context = KeyExchangeContext.CreateFiniteField();
                                context.SetGroup(false, groupId, true);
                            }
                            keyExchanges.Add(context);
                            if (currentSession.IsClient)
                            {
                                break;
                            }
                        }
                    }
                }
                var groups = new MessageBuffer();
                MessageBuffer keyShares = new MessageBuffer();
                for (int i = 0; i < namedGroupIds.Count; i++)
                {
                    groups.WriteUInt16((int)namedGroupIds[i]);
                }
                for (int i = 0; i < keyExchanges.Count; i++)
                {
                    KeyExchangeContext share = (KeyExchangeContext)keyExchanges[i];
                    keyShares.WriteUInt16(share.GetGroup());
                    byte[] publicKey = share.GetPublicKey();
                    keyShares.WriteUInt16(publicKey.Length);
                    keyShares.WriteBytes(publicKey);
                    LogHexDump("send keyshare pbk", publicKey);
                }
                WriteExtension(extensions, 10, groups.ToArray(), 2);
                WriteExtension(extensions, 51, keyShares.ToArray(), 2);
                if (D() && currentSession.IsClient)
                {
                    if (currentSession.Finished != null)
                    {
                        WriteExtension(extensions, 44, currentSession.Finished, 2);
                    }
                }
                MessageBuffer pskModes = new MessageBuffer();
                pskModes.WriteByteValue(1);
                WriteExtension(extensions, 45, pskModes.ToArray(), 1);
            }
            if (IsNotIpAddress(pskIdentity))
            {
                byte[] hostBytes = ByteSlicer.GetDefaultBytes(pskIdentity);
                extensions.WriteUInt16(0);
                extensions.WriteUInt16(hostBytes.Length + 1 + 2 + 2);
                extensions.WriteUInt16(hostBytes.Length + 1 + 2);
                extensions.WriteByteValue(0);
                extensions.WriteUInt16(hostBytes.Length);
                extensions.WriteBytes(hostBytes);
            }
            if (D())
            {
                var schemes = new MessageBuffer();
                string[] schemeNames = StringUtil.SplitParts(signatureAlgorithmsText, ",", true, false);
                for (int i = 0; i < schemeNames.Length; i++)
                {
                    schemes.WriteUInt16(HostNameMatcher.SchemeId(schemeNames[i]));
                }
                WriteExtension(extensions, 13, schemes.ToArray(), 2);
            }
            else
            {
                bool hasEcc = CipherSuite.BE(cipherSuites);
                if (hasEcc)
                {
                    var curves = new MessageBuffer();
                    string[] curveNames = StringUtil.SplitParts(cipherSuiteList, ",", true, false);
                    int i = 0;
                    for (; i < curveNames.Length; i++)
                    {
                        int curveId = HostNameMatcher.GroupId(curveNames[i]);
                        curves.WriteUInt16(curveId);
                    }
                    WriteExtension(extensions, 10, curves.ToArray(), 2);
                    curves.Reset();
                    i = 0;
                    for (; i < EcPointFormats.Length; i++)
                    {
                        curves.WriteByteValue(EcPointFormats[i]);
                    }
                    WriteExtension(extensions, 11, curves.ToArray(), 1);
                }
                if (r() && !StringUtil.IsNullOrEmpty(signatureHashList))
                {
                    byte[] signatureAlgorithms = ParseHashSignatureAlgorithms(signatureHashList);
                    if (signatureAlgorithms.Length != 0)
                    {
                        extensions.WriteUInt16(13);
                        extensions.WriteUInt16(signatureAlgorithms.Length + 2);
                        extensions.WriteUInt16(signatureAlgorithms.Length);
                        extensions.WriteBytes(signatureAlgorithms);
                    }
                }
            }
            if (!StringUtil.IsNullOrEmpty(alpnProtocolList))
            {
                string[] protocols = StringUtil.SplitText(alpnProtocolList, ",");
                if (protocols.Length != 0)
                {
                    var protocolList = new MessageBuffer();
                    for (int i = 0; i < protocols.Length; i++)
                    {
                        if (protocols[i].Length > 255)
                        {
                            continue;
                        }
                        protocolList.ii((byte)(protocols[i].Length & 255));
                        protocolList.WriteBytes(StringUtil.Pd(protocols[i]));
                    }
                    byte[] protocolBytes = protocolList.ToArray();
                    extensions.WriteUInt16(16);
                    extensions.WriteUInt16(protocolBytes.Length + 2);
                    extensions.WriteUInt16(protocolBytes.Length);
                    extensions.WriteBytes(protocolBytes);
                }
            }
            if (secureRenegotiation.t)
            {
                extensions.WriteBytes(new byte[] { 0x00, 0x17, 0x00, 0x00 });
            }
            if (sendHeartbeatExtension && !D())
            {
                WriteExtension(extensions, 65281, heartbeatExtensionData, 1);
            }
            if (sendMaxFragment)
            {
                if (maxFragmentData != null)
                {
                    extensions.WriteUInt16(57);
                    extensions.WriteUInt16(maxFragmentData.Length);
                    extensions.WriteBytes(maxFragmentData);
                }
            }
            if (emptyKey != null)
            {
                if (emptyKey.Length != 0) extensions.WriteBytes(emptyKey);
            }
            if (IsResumable() && serverNameIndication.a().Length != 0)
            {
                if (serverNameIndication.e())
                {
                    byte[] ticket = serverNameIndication.a();
                    var pskExtension = new MessageBuffer();
                    pskExtension.WriteUInt16(2 + ticket.Length + 4);
                    pskExtension.WriteUInt16(ticket.Length);
                    pskExtension.WriteBytes(ticket);
                    pskExtension.WriteUInt32(ticketAgeMillis);
                    pskExtension.WriteUInt16(1 + pskBinder.Length);
                    pskExtension.WriteByteValue(pskBinder.Length);
                    pskExtension.WriteBytes(pskBinder);
                    extensions.WriteUInt16(41);
                    extensions.WriteUInt16(pskExtension.GetLength());
                    extensions.WriteBytes(pskExtension.ToArray());
                }
                else
                {
                    extensions.WriteUInt16(35);
                    extensions.WriteUInt16(serverNameIndication.a().Length);
                    extensions.WriteBytes(serverNameIndication.a());
                }
            }
            else
            {
                extensions.WriteBytes(new byte[] { 0x00, 0x23, 0x00, 0x00 });
            }
            return extensions;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendFinishedState))]
        private Task SendFinished(TlsContext serverHello)
        {
            var machine = new SendFinishedState();
            machine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.owner = this;
            machine.serverHello = serverHello;
            machine.State = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(PendingFlightSender))]
        private Task ReadHandshake()
        {
            var machine = new PendingFlightSender();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadAlertState))]
        private Task ReadAlert()
        {
            var machine = new ReadAlertState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendDistinguishedNamesAsync))]
        private Task WriteChangeCipherSpec()
        {
            var machine = new SendDistinguishedNamesAsync();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadServerDoneState))]
        private Task ReadServerDone()
        {
            var machine = new ReadServerDoneState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendCertificateState))]
        private Task SendCertificate(TlsContext keyContext)
        {
            var machine = new SendCertificateState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.keyContext = keyContext;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        private void RestoreCipherState(TlsContext state)
        {
            state.ReadState.SetCipherSuiteId(state.ReadState.Suite.Kt());
            state.WriteState.SetCipherSuiteId(state.WriteState.Suite.Kt());
            state.WriteOverride(state.ClientWriteKey, state.ServerWriteKey);
            state.WriteSwapped(state.ClientIv, state.ServerIv);
            state.ExchangeIvs(state.ServerWriteKey, state.ServerIv);
            state.ReadState.Activate();
            state.WriteState.Activate();
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendRecordAsync))]
        private Task SendRecords(int firstValue, int secondValue)
        {
            var machine = new SendRecordAsync();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.firstValue = firstValue;
            machine.secondValue = secondValue;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        private byte[] GetHandshakeMessages()
        {
            return handshakeMessages.ToArray();
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(DrainPendingState))]
        private Task DrainPending()
        {
            var machine = new DrainPendingState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadVerifyDataState))]
        private Task ReadVerifyData()
        {
            var machine = new ReadVerifyDataState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ProcessHeartbeatState))]
        private Task ProcessHeartbeat()
        {
            var machine = new ProcessHeartbeatState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadEarlyDataState))]
        private Task ReadEarlyData()
        {
            var machine = new ReadEarlyDataState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadKeyShareState))]
        private Task ReadKeyShare()
        {
            var machine = new ReadKeyShareState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadServerFlight))]
        private Task WriteCertificateVerify()
        {
            var machine = new ReadServerFlight();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadNewSessionTicketState))]
        private Task ReadNewSessionTicket()
        {
            var machine = new ReadNewSessionTicketState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendEcdhKeyExchange))]
        private Task WriteEncryptedExtensions()
        {
            var machine = new SendEcdhKeyExchange();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(ReadEndOfEarlyDataState))]
        private Task ReadEndOfEarlyData()
        {
            var machine = new ReadEndOfEarlyDataState();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        [System.Runtime.CompilerServices.AsyncStateMachine(typeof(SendCertificateVerify))]
        private Task WriteKeyUpdate()
        {
            var machine = new SendCertificateVerify();
            machine.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
            machine.Owner = this;
            machine.State = -1;
            machine.Builder.Start(ref machine);
            return machine.Builder.Task;
        }
        private byte[] ComputeVerifyData(TlsContext state, byte[] label, bool readSide)
        {
            byte[] masterSecret = state.MasterSecret;
            byte[] messages = GetHandshakeMessages();
            LogHexDump("masterSecret", masterSecret);
            LogHexDump("data for hsMessages", messages);
            if (state.IsSsl3())
            {
                return ComputeLegacyVerifyData(label, masterSecret, messages);
            }
            else if (state.IsTls13())
            {
                byte[] hash = state.ComputeDigest(messages);
                LogHexDump("hash", hash);
                CipherSuite cipher = state.SelectReadState(readSide);
                LogHexDump("cipher hmac base key", cipher.pY());
                return cipher.G(hash);
            }
            else
            {
                byte[] digest = state.ComputeDigest(messages);
                CipherSuite suite = state.WriteState.Suite;
                if (suite == null) suite = state.ReadState.Suite;
                return activeState.DecryptWithSeed(masterSecret, label, digest, suite.KF());
            }
        }
        private byte[] ComputeLegacyVerifyData(byte[] sender, byte[] masterSecret, byte[] messages)
        {
            HashAlgorithm md5 = CipherFactory.CreateTlsHash("MD5");
            HashAlgorithm sha1 = CipherFactory.CreateTlsHash("SHA1");
            var buffer = new MessageBuffer();
            buffer.WriteBytes(messages);
            if (sender != null)
            {
                buffer.WriteBytes(sender);
            }
            buffer.WriteBytes(masterSecret);
            byte[] md5Hash = HashTriple(md5, masterSecret, CipherSuite.w, HashPair(md5, buffer.ToArray(), CipherSuite.ill));
            byte[] sha1Hash = HashTriple(sha1, masterSecret, CipherSuite.L, HashPair(sha1, buffer.ToArray(), CipherSuite.ilm));
            return ProtocolConstants.Concat(md5Hash, sha1Hash);
        }
        private void SetMasterSecret(byte[] preMasterSecret)
        {
            LogHexDump("pre-master-secret", preMasterSecret);
            currentSession.MasterSecret = currentSession.AtLeastTls10() ? DeriveExtendedMasterSecret(preMasterSecret) : DeriveMasterSecret(preMasterSecret);
            if (keyLogFile.Length > 0) AppendLogLine("CLIENT_RANDOM", currentSession.img, currentSession.MasterSecret);
            LogHexDump("master-secret", currentSession.MasterSecret);
            Ty("Master Secret Key generated");
        }
        private byte[] DeriveExtendedMasterSecret(byte[] preMasterSecret)
        {
            if (useExtendedMasterSecret)
            {
                byte[] sessionHash = Defaults.bbw;
                Ty("Use extended master secret");
                byte[] messages = GetHandshakeMessages();
                sessionHash = currentSession.ComputeDigest(messages);
                byte[] seed = HostNameMatcher.Concat(HostNameMatcher.ExtendedMasterSecretLabel, sessionHash, Defaults.bbw);
                LogHexDump("calc Session hash, hsMessages", messages);
                LogHexDump("seed", seed);
                return currentSession.PrfDispatch(preMasterSecret, seed, 48);
            }
            else
            {
                byte[] label = HostNameMatcher.MasterSecretLabel;
                byte[] clientRandom = currentSession.img;
                LogHexDump("client-random", clientRandom);
                byte[] serverRandom = currentSession.ServerRandom;
                LogHexDump("server-random", serverRandom);
                byte[] seed = HostNameMatcher.Concat(label, clientRandom, serverRandom);
                return currentSession.PrfDispatch(preMasterSecret, seed, 48);
            }
        }
        private byte[] DeriveMasterSecret(byte[] preMasterSecret)
        {
            byte[] clientRandom = currentSession.img;
            LogHexDump("client-random", clientRandom);
            byte[] serverRandom = currentSession.ServerRandom;
            LogHexDump("server-random", serverRandom);
            byte[] seed = ProtocolConstants.Concat(clientRandom, serverRandom);
            return currentSession.PrfDispatch(preMasterSecret, seed, 48);
        }
    }
}
