/*
 * Runs TLS/SSL handshake steps on this connection. It parses a server RSA key exchange, reacts to
 * ServerHelloDone, checks a received Finished, routes ClientKeyExchange by key-exchange kind, and
 * writes SSL2-style and regular ClientHello and ServerHello messages. The methods share
 * handshakeStage, currentSession, activeState and the handshakeMessages transcript. The hello
 * senders reset these. ServerHelloDone sets the stage to 8, Finished and ClientKeyExchange send an
 * alert and throw in other stages, and ReportNegotiatedParameters drops the transcript and sets
 * the stage to 10. The Finished verify data stored here is sent back later in ServerHello
 * extension 65281.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace BlobStorage {
	internal sealed partial class ClientHandshake : IAsyncStreamReader {
		#region Async Version
		internal async Task ProcessRsaKeyExchange(MessageBuffer reader) {
			RSAParameters rsaParameters = default(RSAParameters);
			// The signed data is the raw bytes from the modulus length prefix through the end of
			// the exponent. So the start position is taken before either length is read.
			int modulusStart = reader.GetPosition();
			rsaParameters.Modulus = reader.ReadBytes(reader.ReadUInt16());
			rsaParameters.Exponent = reader.ReadBytes(reader.ReadUInt16());
			int length = reader.GetPosition();
			// length is the position after the exponent, so the range spans both length-prefixed
			// fields.
			byte[] data = reader.CopyRange(modulusStart, length - modulusStart);
			bool flag = false;
			// The hash before TLS 1.2 depends only on Kg(). For TLS 1.2 this is only the fallback,
			// because the two-byte value read next normally overrides it.
			string hashAlgorithm = this.currentSession.ReadState.Suite.Kg() ? "MD5SHA1" : "SHA1";
			if (this.currentSession.IsTls12()) {
				int index = reader.ReadUInt16();
				if (this.currentSession.ReadState.Suite.Kg()) {
					hashAlgorithm = "SHA256";
					// HashIndex 2 moves the Kg() default from SHA256 to SHA384. An explicit index
					// below still replaces it.
					if (this.currentSession.HashIndex == 2) hashAlgorithm = "SHA384";
				}
				// In the first four cases the high byte picks the hash. For example, 1025 is
				// 0x0401 and gives SHA256.
				if (index == 513) {
					hashAlgorithm = "SHA1";
				} else if (index == 1025) {
					hashAlgorithm = "SHA256";
				} else if (index == 1281) {
					hashAlgorithm = "SHA384";
				} else if (index == 1537) {
					hashAlgorithm = "SHA512";
				} else if (index == 2052 || index == 2057) {
					hashAlgorithm = "SHA256";
					flag = true;
				} else if (index == 2053 || index == 2058) {
					hashAlgorithm = "SHA384";
					flag = true;
				} else if (index == 2054 || index == 2059) {
					hashAlgorithm = "SHA512";
					flag = true;
				} else {
					// An unrecognised value does not stop processing. The hash chosen earlier
					// stays in use.
					this.Ty("onServerRSAKeyExchange: Unknown hash algorithm value 0x" + ByteSlicer.ToHexString(index));
				}
			}
			// The peer RSA key is stored only after this call returns. If it throws,
			// currentSession keeps no key.
			await this.WriteHandshakeAsync(data, reader, hashAlgorithm, flag);
			this.currentSession.SetPeerRsaKey(rsaParameters);
		}

		internal async Task ProcessServerHelloDone(int flightIndex) {
			this.Ty("ServerHelloDone message received");
			// Stage 8 is the value that ReceiveFinished and ReadClientKeyExchange accept.
			this.handshakeStage = 8;
			this.BA();
			try {
				// On a resumed session, pending data is drained before CertificateVerify, and
				// WriteKeyUpdate follows it. The other steps run in the same order in every case.
				if (this.currentSession.Resumed) {
					await this.DrainPending();
				}
				await this.WriteCertificateVerify();
				if (this.currentSession.Resumed) {
					await this.WriteKeyUpdate();
				}
				await this.ReadServerDone();
				await this.SendCertificate(this.currentSession);
			} finally {
				// Runs in finally, so Bo() is called even when a step throws. BA() and Bo()
				// bracket the whole sequence.
				await this.Bo();
			}
		}

		internal async Task ReceiveFinished(MessageBuffer message, int verifyDataLength) {
			if (this.sendMaxFragment) this.Br();

			// SendError always throws, so a Finished message outside stage 8 is never compared.
			if (this.handshakeStage != 8) {
				await this.SendError("Finished");
			}

			byte[] theirVerify = message.ReadBytes(verifyDataLength);
			this.LogHexDump("theirVerify", theirVerify);

			byte[] label = this.activeState.SelectLabel(false);
			this.LogHexDump("label", label);

			// Our verify data is computed over the current state with the same label. It must
			// match the peer's data byte for byte.
			byte[] ourVerify = this.ComputeVerifyData(this.activeState, label, false);
			this.LogHexDump("ourVerify", ourVerify);

			if (!ByteSlicer.AreEqual(ourVerify, theirVerify)) {
				// An alert record is sent before the exception, so the peer learns of the failure.
				await this.SendRecords(2, 40);
				throw new MailException(286, "Could not verify the Finished message received");
			}

			// The client side keeps the peer's verify data in cdj, and the other side keeps it in
			// heartbeatExtensionData. SendServerHello concatenates the two.
			if (this.IsClientSide()) {
				this.cdj = theirVerify;
			} else {
				this.heartbeatExtensionData = theirVerify;
			}

			this.Ty("Finished message received and verified successfully");
		}

		internal async Task ReadClientKeyExchange(MessageBuffer message, int exchangeMode) {
			// ClientKeyExchange is accepted at stage 4 or 8. Any other stage sends an alert and
			// throws.
			if (this.handshakeStage != 8 && this.handshakeStage != 4) {
				await this.SendError("ClientKeyExchange");
			}
			int keyExchangeKind = this.currentSession.ReadState.Suite.pv();
			// Kinds 1 and 2 go to LogHandshakeEvent, and kinds 11 to 15 go to the ECDH path. Every
			// other value falls through to the DH path.
			if (keyExchangeKind == 1 || keyExchangeKind == 2) {
				this.LogHandshakeEvent(message, exchangeMode);
			} else if (keyExchangeKind >= 11 && keyExchangeKind <= 15) {
				this.ProcessEcdhKeyExchange(message);
			} else {
				this.ProcessDhKeyExchange(message, exchangeMode);
			}
		}

		internal async Task ReportNegotiatedParameters() {
			string report = "Negotiated SSL parameters:";
			report += " Protocol: ";
			string versionName = "";
			short protocolVersion = this.activeState.Version;
			// Version values map to names as written below. An unknown value leaves an empty name
			// in both the report and the published property.
			unchecked {
				switch (protocolVersion) {
				case 0x0300:
					versionName = "SSL3";
					break;
				case 0x0301:
					versionName = "TLS1";
					break;
				case 0x0302:
					versionName = "TLS1.1";
					break;
				case 0x0303:
					versionName = "TLS1.2";
					break;
				case 0x0304:
					versionName = "TLS1.3";
					break;
				default:
					versionName = "";
					break;
				}
				report += versionName;
				CipherSuite cipherSuite = this.activeState.ReadState.Suite;
				// The strength is pK() times 8. For example, 16 is reported as 128.
				report = report + " Cipher: " + cipherSuite.pb() + " Cipher strength: " + (cipherSuite.pK() * 8).ToString();
				if (cipherSuite.pw() == false) {
					report = report + " Hash: " + cipherSuite.ps();
					report = report + " Hash Strength: " + StringUtil.ToHexDigits(cipherSuite.pq(), 4);
				}
				string keyExchangeName = "";
				// When ccr is set, the key-exchange name comes from the private key's group rather
				// than from the cipher suite.
				if (this.ccr) {
					keyExchangeName = HostNameMatcher.GroupName(this.activeState.PrivateKey.GetGroup());
				} else {
					keyExchangeName = cipherSuite.ph();
				}
				report = report + " Key exchange: " + keyExchangeName + " Key exchange strength: " + this.activeState.GetKeySize().ToString();
				if (this.ccr) {
					report = report + " Local Signature scheme: " + ((this.activeState.VerifyAlgorithm == 0) ? "None" : HostNameMatcher.SchemeName(this.activeState.VerifyAlgorithm));
					report = report + " Remote Signature scheme: " + ((this.activeState.SignatureAlgorithm == 0) ? "None" : HostNameMatcher.SchemeName(this.activeState.SignatureAlgorithm));
				}
				// The same values that go into the text report are also published as named
				// properties through ThreadUtil.i on cdg.
				ThreadUtil.i(this.cdg, "SSLNegotiatedVersion", versionName);
				ThreadUtil.i(this.cdg, "SSLNegotiatedCipher", cipherSuite.pb());
				ThreadUtil.i(this.cdg, "SSLNegotiatedCipherSuite", cipherSuite.pz());
				ThreadUtil.i(this.cdg, "SSLNegotiatedKeySize", (cipherSuite.pK() * 8).ToString() ?? "");
				ThreadUtil.i(this.cdg, "SSLNegotiatedKeyExchange", keyExchangeName);
				ThreadUtil.i(this.cdg, "SSLNegotiatedKeyExchangeSize", this.activeState.GetKeySize().ToString() ?? "");
				if (this.ccr) {
					try {
						// The digest of the whole transcript feeds the derivation of SeedBytes
						// from the master secret. It must be taken before handshakeMessages is set
						// to null below.
						var resumeSecret = this.activeState.ComputeDigest(this.handshakeMessages.ToArray());
						this.activeState.SeedBytes = CipherSuite.H(this.activeState.ReadState.Suite.pd(), this.activeState.MasterSecret, HostNameMatcher.ResumptionMasterLabel, resumeSecret, HostNameMatcher.Tls13LabelPrefix);
						resumeSecret = null;
					} catch (Exception cs) {
						// Any failure in the derivation is rethrown wrapped in a MailException.
						throw new MailException(cs);
					}
					if (this.serverNameIndication == null) {
						this.serverNameIndication = new HttpProxySettings(Defaults.bbw, Defaults.bbw);
					}
				}
				this.Ty(report);
				// Dropping the transcript means a later SendClientHello starts a new buffer,
				// because handshakeMessages is null.
				this.handshakeMessages = null;
				this.handshakeStage = 10;
				this.activeState.IsClient = false;
				// When secureRenegotiation.O is set but isVersionSupported is false, the handshake
				// ends with error 293. A rehandshake clears requestClientCert without calling Tk.
				// Otherwise Tk gets a null exception.
				if (this.secureRenegotiation.O && !this.isVersionSupported) {
					await this.Tk(new MailException(293, "TLS session is not resumed"));
				} else {
					if (this.requestClientCert) {
						this.requestClientCert = false;
						this.Ty("Rehandshake done");
					} else {
						await this.Tk(default(MailException));
					}
				}
			}
		}

		internal async Task SendError(string messageName) {
			// The alert record goes out before the exception. Callers rely on this method never
			// returning normally.
			await this.SendRecords(2, 10);
			this.Ty("Unexpected " + messageName + " message received from peer. Aborting.");
			throw new MailException(276, messageName);
		}

		internal async Task FlushOutput() {
			if (this.V() && !this.D()) {
				await this.ReadClientFinished();
			} else {
				await this.WriteServerHello();
			}
		}

		internal async Task SendSsl2ClientHello() {
			this.handshakeStage = 0;
			this.serverRandomBuffer = null;
			// The SSL2 form always starts a new transcript and a new session state. Any earlier
			// handshake bytes are discarded.
			this.handshakeMessages = new MessageBuffer();
			this.currentSession = this.BuildSessionState();
			MessageBuffer message = new MessageBuffer();
			// Two placeholder bytes reserve room for the record header, which is filled in once
			// the body length is known.
			message.WriteUInt16(0);
			message.ii(1);
			this.currentSession.CipherSuiteId = this.GetMaxVersion();
			message.id(this.currentSession.CipherSuiteId);
			this.Ty(this.DescribeEnabledVersions());
			int[] cipherSuites = CipherSuite.a(this.ccb, this.currentSession.CipherSuiteId, this.cci, this.cby, Defaults.bce);
			byte[] sessionId = this.currentSession.SessionId;
			if (sessionId == null) sessionId = Defaults.bbw;
			// Each cipher suite is written as three bytes with WriteInt24, so the list length is
			// the count times 3.
			message.WriteUInt16(cipherSuites.Length * 3);
			message.WriteUInt16(sessionId.Length);
			message.WriteUInt16(16);
			for (int loopIndex = 0; loopIndex < cipherSuites.Length; loopIndex++) {
				message.WriteInt24(cipherSuites[loopIndex]);
			}
			this.Ty(ClientHandshake.FormatCipherSuites(cipherSuites));
			message.WriteBytes(sessionId);
			for (int zeroIndex = 0; zeroIndex < 16; zeroIndex++) {
				this.currentSession.img[zeroIndex] = 0;
			}
			message.WriteRange(this.currentSession.img, 16, 16);
			int recordLength = message.GetLength() - 2;
			// The header keeps the low 15 bits of the body length and sets the top bit. For
			// example, a 40-byte body gives 32808 (0x8028).
			recordLength = (recordLength & 32767) | 32768;
			message.WriteShortAt(0, recordLength);
			// Only the body after the two-byte header goes into the transcript.
			this.handshakeMessages.WriteRange(message.GetRawBuffer(), 2, message.GetLength() - 2);
			await this.Tv(message);
			this.Ty("ClientHello (SSL2) message sent");
		}

		internal async Task SendClientHello() {
			this.handshakeStage = 0;
			this.serverRandomBuffer = null;
			// The existing transcript and session are reused only when D() is true, a transcript
			// already exists, and the current session is not marked as server-side. Otherwise both
			// are rebuilt.
			if (this.handshakeMessages == null || this.D() == false || this.currentSession != null && this.currentSession.IsClient == false) {
				this.handshakeMessages = new MessageBuffer();
				this.currentSession = this.BuildSessionState();
			}
			this.currentSession.CipherSuiteId = this.GetMaxVersion();
			if (this.ccr == false && this.currentSession.IsClient == false) {
				this.currentSession.Version = this.currentSession.CipherSuiteId;
			}
			// When D() is true, the cipher list is built for version 772 whatever the maximum
			// version is.
			this.cipherSuites = CipherSuite.a(this.ccb, this.D() ? 772 : this.currentSession.CipherSuiteId, this.cci, this.cby, Defaults.bce);
			this.Ty(this.DescribeEnabledVersions());
			this.Ty(ClientHandshake.FormatCipherSuites(this.cipherSuites));
			// The group and key-exchange lists are cleared so that values from an earlier hello
			// are not sent again.
			this.namedGroupIds.Clear();
			this.keyExchanges.Clear();
			// The PSK binder is computed only for a resumable session with non-empty settings in
			// serverNameIndication, before the hello is built.
			if (this.D() && this.IsResumable() && this.serverNameIndication.a().Length > 0 && this.serverNameIndication.e()) {
				this.ComputePskBinder();
			}
			MessageBuffer hello = this.BuildServerHello();
			if (this.isLogging) this.LogHexDump("ClientHello", hello.ToArray());
			await this.Ts(hello);
			this.Ty("ClientHello message sent");
		}

		internal async Task SendServerHello(TlsContext serverHello) {
			bool isLegacyVersion = TlsContext.IsTls13Version(serverHello.Version);
			MessageBuffer body = this.TX((byte)2);
			// For a version that IsTls13Version accepts, the version field carries 771 (0x0303).
			// The real version goes into extension 43 below.
			if (isLegacyVersion) {
				body.WriteUInt16(771);
			} else {
				body.id(serverHello.Version);
			}
			body.WriteBytes(serverHello.ServerRandom);
			body.WriteByteValue(serverHello.SessionId.Length);
			body.WriteBytes(serverHello.SessionId);
			int cipherSuite = serverHello.ReadState.Suite.Kt();
			body.WriteUInt16(cipherSuite);
			MessageBuffer extensions = new MessageBuffer();
			// When ccr is set, extension 51 carries the key group and public key, extension 43
			// carries the version, and extension 41 carries cdb only when cdb is not negative.
			if (this.ccr) {
				body.WriteByteValue(serverHello.ReadState.GetCompression());
				extensions.WriteUInt16(51);
				MessageBuffer signatureBlock = new MessageBuffer();
				signatureBlock.WriteUInt16(serverHello.PrivateKey.GetGroup());
				byte[] signatureBytes = serverHello.PrivateKey.GetPublicKey();
				signatureBlock.WriteUInt16(signatureBytes.Length);
				signatureBlock.WriteBytes(signatureBytes);
				extensions.WriteUInt16(signatureBlock.GetLength());
				extensions.WriteBytes(signatureBlock.ToArray());
				// The buffer is reset and reused for extension 43, so its length is just the two
				// version bytes.
				signatureBlock.Reset();
				signatureBlock.id(serverHello.Version);
				extensions.WriteUInt16(43);
				extensions.WriteUInt16(signatureBlock.GetLength());
				extensions.WriteBytes(signatureBlock.ToArray());
				if (!(this.cdb < 0)) {
					extensions.WriteUInt16(41);
					extensions.WriteUInt16(2);
					extensions.WriteUInt16(this.cdb);
				}
				signatureBlock = null;
				signatureBytes = null;
			} else {
				body.WriteByteValue(serverHello.ReadState.GetCompression());
				// The point-format extension 11 is added only for cipher suites that
				// CipherSuite.Bc accepts.
				if (CipherSuite.Bc(cipherSuite)) {
					MessageBuffer cipherList = new MessageBuffer();
					for (int index = 0; index < EcPointFormats.Length; index++) {
						cipherList.WriteByteValue(EcPointFormats[index]);
					}
					this.WriteExtension(extensions, 11, cipherList.ToArray(), 1);
					cipherList = null;
				}
				if (this.sendHeartbeatExtension) {
					// When no Finished data has been stored, extension 65281 is sent empty.
					// Otherwise it holds heartbeatExtensionData followed by cdj.
					if (this.heartbeatExtensionData.Length == 0) {
						this.WriteExtension(extensions, 65281, Defaults.bbw, 1);
					} else {
						this.WriteExtension(extensions, 65281, StringUtil.Concat(this.heartbeatExtensionData, this.cdj), 1);
					}
				}
				if (this.useExtendedMasterSecret) {
					// This writes extension type 23 with a zero length: two type bytes, then two
					// length bytes.
					extensions.WriteBytes(new byte[] { 0, 23, 0, 0 });
				}
			}
			int extensionsLength = extensions.GetLength();
			// The extensions block and its length prefix are left out entirely when no extension
			// was written.
			if (extensionsLength > 0) {
				body.WriteUInt16(extensionsLength);
				body.WriteBytes(extensions.ToArray());
			}
			await this.Ts(body);

			// The body is logged only after it has been handed to Ts.
			if (this.isLogging) {
				this.LogHexDump("ServerHello", body.ToArray());
			}
			this.Ty("ServerHello message sent");
		}
		#endregion
	}
}
