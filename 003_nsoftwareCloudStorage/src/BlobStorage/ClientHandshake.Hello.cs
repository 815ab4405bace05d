/*
 * Handles the hello stage of a TLS handshake for both roles. One method parses an SSL2-format
 * ClientHello, and one parses a ServerHello and branches between TLS 1.3 and earlier versions.
 * Another sends the final client flight, and another writes an empty EncryptedExtensions message.
 * All of them share the mutable handshake fields: currentSession, activeState, handshakeStage,
 * ccr, isVersionSupported and the handshakeMessages transcript. Calls must follow the protocol
 * order: ReadServerHelloAsync expects handshakeStage 0 and leaves it at 1, 8 or 30, which later
 * steps depend on. The cipher suite is stored on both ReadState and WriteState so the record layer
 * agrees in both directions.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
	internal sealed partial class ClientHandshake : IAsyncStreamReader {
		internal async Task ReadSsl2ClientHelloAsync(MessageBuffer message) {
			Ty("ClientHello (SSL2) message received");
			// The version is compared with 768 (0x0300, SSL 3.0), so a genuine SSL 2.0 client is
			// rejected and only SSL2-framed hellos from newer clients go on.
			short version = message.ReadInt16();
			if (version < 768) {
				throw new MailException(278, "SSL2 not supported");
			}
			currentSession = BuildSessionState();
			currentSession.CipherSuiteId = version;
			short negotiatedVersion = await NegotiateVersionAsync(version);
			version = negotiatedVersion;
			currentSession.Version = version;

			// SSL2 cipher specs are 3 bytes each, so a 30-byte spec list gives 10 entries, each
			// read with ReadInt24.
			int cipherCount = message.ReadInt16() / 3;
			int sessionIdLength = message.ReadInt16();
			int challengeLength = message.ReadInt16();
			int[] cipherSpecs = new int[cipherCount];
			for (int index = 0; index < cipherCount; index++) {
				cipherSpecs[index] = message.ReadInt24();
			}

			Ty(FormatCipherSuites(cipherSpecs));
			CipherSuite selectedCipher = CipherSuite.Select(cipherSpecs, ecCurveParams, null, allowedCipherSuites, clientAuthEnabled, cipherSuitePolicy, false, version);
			if (selectedCipher == null) {
				await SendRecords(2, 40);
				throw new MailException(278, "Could not agree on a cipher suite");
			}

			Ty(FormatSelectedVersion(version));
			Ty("Selected Cipher Suite: " + selectedCipher?.ToString());

			byte[] sessionId = message.ReadBytes(sessionIdLength);
			sessionId = GenerateRandomKey();
			byte[] challenge = message.ReadBytes(challengeLength);

			if (challengeLength < 16) {
				throw new MailException(278, "SSL2 ClientHello challenge too short");
			}

			// The 32-byte client random is built from the SSL2 challenge. A 16-byte challenge is
			// copied to offset 16 of a zeroed 32-byte array, which left-pads it with zeros, and a
			// 32-byte challenge is used as it is.
			if (challengeLength >= 16 && challengeLength < 32) {
				byte[] paddedChallenge = new byte[32];
				Array.Copy(challenge, 0, paddedChallenge, paddedChallenge.Length - challengeLength, challengeLength);
				challenge = paddedChallenge;
			}
			else if (challengeLength > 32) {
				byte[] trimmedChallenge = new byte[32];
				Array.Copy(challenge, challenge.Length - trimmedChallenge.Length, trimmedChallenge, 0, trimmedChallenge.Length);
				challenge = trimmedChallenge;
			}

			currentSession.SessionId = sessionId;
			currentSession.ClientRandom = challenge;

			// Compression is fixed at 0 on both directions before the hash algorithm is chosen
			// from the selected suite.
			currentSession.ReadState.SetCipherSuite(selectedCipher);
			currentSession.WriteState.SetCipherSuite(selectedCipher);
			currentSession.ReadState.SetCompression(0);
			currentSession.WriteState.SetCompression(0);
			currentSession.SelectHashAlgorithm();
			await ProcessAlert(null);
		}

		internal async Task ApplyStateAsync(TlsContext context) {
			// Writes handshake type 8 with a zero-length extensions block, so the body is just the
			// 2-byte length 0.
			MessageBuffer message = TX((byte)8);
			MessageBuffer extensions = new MessageBuffer();
			message.WriteInt16(extensions.GetLength());
			message.Write(extensions.GetBytes());
			await Ts(message);
			Ty("Encrypted Extensions message sent");
		}

		internal async Task RunClientFinishedFlowAsync(HttpProxySettings resumeSession) {
			await SendFinished(currentSession);

			// ccr is true for TLS 1.3, as set in ReadServerHelloAsync; this path derives handshake
			// keys and returns early.
			if (ccr) {
				ComputeHandshakeKeys();
				await ApplyStateAsync(currentSession);

				if (!isVersionSupported) {
					if (clientAuthEnabled && !currentSession.ReadState.Suite.IsAnonymous()) {
						await WriteChangeCipherSpec();
					}
					await DrainPending();
					await WriteKeyUpdate();
				}

				await SendCertificate(currentSession);
				Ti(true);
				// Stage 3 is chosen only when client authentication is on and the suite is not
				// anonymous; otherwise stage 8 is used.
				handshakeStage = (clientAuthEnabled && !currentSession.ReadState.Suite.IsAnonymous()) ? 3 : 8;
				return;
			}

			handshakeStage = 8;
			if (activeState == null) {
				activeState = BuildSessionState();
			}

			// On resumption, the master secret is reused from resumeSession, so key derivation
			// skips the key exchange and the peer's done message is read at once.
			if (resumeSession != null) {
				currentSession.MasterSecret = resumeSession.GetMasterSecret();
				isVersionSupported = true;
				DeriveKeyBlock(currentSession);
				await ReadServerDone();
				await SendCertificate(currentSession);
				return;
			}

			// Bo runs in finally, so it is awaited even if one of the reads throws.
			BA();
			try {
				if (ecCurveParams != null && !currentSession.ReadState.Suite.IsAnonymous()) {
					await DrainPending();
				}
				await ReadVerifyData();
				if (clientAuthEnabled && !currentSession.ReadState.Suite.IsAnonymous()) {
					await ReadAlert();
				}
				await ReadHandshake();
			}
			finally {
				await Bo();
			}
		}

		internal async Task ReadServerHelloAsync(MessageBuffer message, int length) {
			bool retryRequested = false;
			Ty("ServerHello message received");

			// A ServerHello is only valid at stage 0; any other stage reports an error for this
			// message.
			if (handshakeStage != 0) {
				await SendError("ServerHello");
			}

			short serverVersion = message.ReadInt16();
			if (!IsVersionEnabled(serverVersion)) {
				throw new MailException(276, "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
			}
			length -= 2;

			currentSession.ServerRandom = message.ReadBytes(32);
			LogHexDump("ServerRandom", currentSession.ServerRandom);

			// A server random equal to HelloRetryRandom marks a HelloRetryRequest. IsClient
			// records that one has already been seen, so a second one is rejected.
			if (ByteSlicer.AreEqual(currentSession.ServerRandom, ProtocolConstants.HelloRetryRandom)) {
				if (currentSession.IsClient) {
					await T(10, "HELLO_RETRY_REQUEST can only be sent once.");
				}
				retryRequested = true;
				currentSession.IsClient = true;
			}

			length -= 32;
			currentSession.Version = serverVersion;

			// 771 (0x0303) is the legacy version field; the real version may come from the
			// supported_versions extension, masked to 16 bits before narrowing back to short.
			if (serverVersion == 771) {
				int[] versionBox = new int[] { serverVersion };
				if (TryGetSupportedVersion(message, versionBox)) {
					serverVersion = (short)(versionBox[0] & 65535);
					currentSession.Version = serverVersion;
				}
			}

			ccr = TlsContext.IsTls13Version(serverVersion);

			if (ccr) {
				bool versionFound = false;
				// The version the server chose must be one that was offered in supportedVersions.
				for (int versionIndex = 0; versionIndex < supportedVersions.Count; versionIndex++) {
					if (serverVersion == (int)supportedVersions[versionIndex]) {
						versionFound = true;
						break;
					}
				}
				if (!versionFound) {
					await T(70, "Invalid version.");
				}

				Ty(FormatSelectedVersion(serverVersion));
				currentSession.SessionId = message.ReadBytes(message.ReadByte());
				length -= currentSession.SessionId.Length + 1;
				short cipherSuiteId = message.ReadInt16();
				length -= 2;

				bool cipherFound = false;
				for (int cipherIndex = 0; cipherIndex < cipherSuites.Length; cipherIndex++) {
					if (cipherSuiteId == cipherSuites[cipherIndex]) {
						cipherFound = true;
						break;
					}
				}
				if (!cipherFound) {
					await T(47, "Cipher suite invalid.");
				}

				Ty("Selected cipher suite: " + CipherSuite.B(cipherSuiteId));
				currentSession.ReadState.SetCipherSuiteId(cipherSuiteId);
				currentSession.WriteState.SetCipherSuiteId(cipherSuiteId);
				byte legacyCompression = message.ReadByte();
				length--;
				currentSession.ReadState.SetCompression(legacyCompression);
				currentSession.WriteState.SetCompression(legacyCompression);
				isVersionSupported = false;

				// length counts the bytes still unread in the message, so a positive value means
				// an extensions block follows.
				if (length > 0) {
					int extensionsLength = message.ReadInt16();
					byte[] groupKey = null;

					while (extensionsLength > 0) {
						int extensionType = message.ReadInt16();
						int extensionDataLength = message.ReadInt16();

						switch (extensionType) {
							// Extension 51 is key_share. In a retry it carries only the group the
							// server wants, which must be one of the listed named groups.
							// Otherwise it carries a group id and key, matched against the key
							// exchanges that were offered.
							case 51: {
								if (retryRequested) {
									bool groupMatched = false;
									int requestedGroup = message.ReadInt16();
									string[] groupNames = StringUtil.SplitParts("ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);

									for (int groupIndex = 0; groupIndex < groupNames.Length; groupIndex++) {
										if (requestedGroup == HostNameMatcher.GroupId(groupNames[groupIndex])) {
											groupMatched = true;
											break;
										}
									}

									if (!groupMatched) {
										await T(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + requestedGroup.ToString());
									}

									currentSession.HashAlgorithm = requestedGroup;
								}
								else {
									if (currentSession.PrivateKey != null) {
										await T(47, "The server sent more than one server_share entry.");
									}

									int groupId = message.ReadInt16();
									Ty("Selected Group: " + HostNameMatcher.GroupName(groupId));
									int keyShareLength = message.ReadInt16();
									groupKey = message.ReadBytes(keyShareLength);
									LogHexDump("group_key", groupKey);

									for (int shareIndex = 0; shareIndex < keyExchanges.Count; shareIndex++) {
										KeyExchangeContext shareGroup = (KeyExchangeContext)keyExchanges[shareIndex];
										if (shareGroup.GetGroup() == groupId) {
											currentSession.PrivateKey = shareGroup;
											break;
										}
									}

									if (currentSession.PrivateKey == null) {
										await T(47, "No matching group found.");
									}
								}
								break;
							}
							// Extension 41 is pre_shared_key; only identity index 0 is accepted,
							// and it marks the session as resumed.
							case 41: {
								int preSharedKeyMode = message.ReadInt16();
								if (preSharedKeyMode == 0) {
									isVersionSupported = true;
								}
								else {
									await T(47, "Invalid EXT_PRE_SHARED_KEY.");
								}
								break;
							}
							// Extension 44 is the cookie, stored in Finished.
							case 44: {
								currentSession.Finished = message.ReadBytes(message.ReadInt16());
								break;
							}
							default: {
								message.ReadBytes(extensionDataLength);
								break;
							}
						}

						// Each extension uses a 4-byte header plus its data; a key_share with 36
						// data bytes lowers the count by 40.
						extensionsLength -= 4 + extensionDataLength;
					}

					// Outside a retry, the server's key share goes to the matched key exchange
					// context, and the handshake keys are computed from it.
					if (!retryRequested) {
						LogHexDump("group_key", groupKey);
						currentSession.PrivateKey.qR(groupKey);
						ComputeHandshakeKeys();
					}
				}

				// For a retry, the transcript is rewritten. Everything before the retry message at
				// splitOffset is replaced by a synthetic message_hash record (type 254, two zero
				// bytes, digest length, digest), and the retry message bytes are appended after
				// it.
				if (retryRequested) {
					currentSession.SessionId = null;
					currentSession.SelectHashAlgorithm();
					byte[] paddedRecord = handshakeMessages.ToArray();
					int splitOffset = paddedRecord.Length - (message.GetLength() - 4 - 1);
					byte[] encryptedRecord = currentSession.ComputeDigest(handshakeMessages.CopyRange(0, splitOffset));
					handshakeMessages.Reset();
					handshakeMessages.WriteByte(254);
					handshakeMessages.Write(new byte[2]);
					handshakeMessages.WriteByte(encryptedRecord.Length);
					handshakeMessages.Write(encryptedRecord);
					handshakeMessages.WriteRange(paddedRecord, splitOffset, paddedRecord.Length - splitOffset);
					await WriteServerHello();
				}
				else {
					handshakeStage = 30;
				}
				return;
			}

			// In the pre-TLS 1.3 path, when D() holds, the end of ServerRandom is compared
			// backwards with the downgrade sentinel. The sentinel is chosen by whether the version
			// is 771 or lower. The loop ends with downgradeIndex below 0 only if every byte
			// matched.
			if (D()) {
				byte[] downgradeSentinel = null;
				string downgradeMessage = "";

				if (serverVersion == 771) {
					downgradeSentinel = ProtocolConstants.Tls12DowngradeSentinel;
					downgradeMessage = "tls 1.2 downgrade attack detected.";
				}
				else {
					downgradeSentinel = ProtocolConstants.Tls11DowngradeSentinel;
					downgradeMessage = "tls 1.1 downgrade attack detected.";
				}

				if (downgradeSentinel != null) {
					int downgradeOffset = currentSession.ServerRandom.Length - downgradeSentinel.Length;
					int downgradeIndex = downgradeSentinel.Length - 1;
					for (; downgradeIndex >= 0; downgradeIndex--) {
						if (downgradeSentinel[downgradeIndex] != currentSession.ServerRandom[downgradeOffset + downgradeIndex]) {
							break;
						}
					}

					if (downgradeIndex < 0) {
						await T(47, downgradeMessage);
					}
				}
			}

			byte[] sessionId = message.ReadBytes(message.ReadByte());
			length -= sessionId.Length + 1;
			int cipherSuiteCode = message.ReadInt16() & 65535;
			byte compressionMethod = message.ReadByte();
			// This subtracts the 2 cipher suite bytes and the 1 compression byte.
			length -= 3;
			currentSession.SessionId = sessionId;
			currentSession.ReadState.SetCipherSuiteId(cipherSuiteCode);
			currentSession.ReadState.SetCompression(compressionMethod);
			currentSession.WriteState.SetCipherSuiteId(cipherSuiteCode);
			currentSession.WriteState.SetCompression(compressionMethod);
			currentSession.SelectHashAlgorithm();

			if (length > 0) {
				int extensionsLength = message.ReadInt16();
				ParseExtensions(message, extensionsLength);
			}

			Ty(FormatSelectedVersion(currentSession.Version));
			Ty("Selected " + currentSession.ReadState.Suite?.ToString() + " cipher suite");
			handshakeStage = 1;
			isVersionSupported = false;

			// If serverNameIndication accepts the server's non-empty session id, the handshake
			// jumps to stage 8 and keys come from the existing master secret. The session is
			// stored in activeState, or copied into it when one already exists.
			if (serverNameIndication != null && sessionId.Length != 0) {
				if (serverNameIndication.TryResume(sessionId)) {
					handshakeStage = 8;
					DeriveKeyBlock(currentSession);

					// A CLIENT_RANDOM key log line is written only when a key log file name is set
					// and the version is not 772 (TLS 1.3).
					if (keyLogFile.Length > 0 && currentSession.Version != 772) {
						AppendLogLine("CLIENT_RANDOM", currentSession.ClientRandom, currentSession.MasterSecret);
					}

					if (activeState == null) {
						activeState = currentSession;
					}
					else {
						activeState.CopyFrom(currentSession);
					}

					isVersionSupported = true;
					Ty("Resuming previous SSL session.");
				}
			}
		}
	}
}
