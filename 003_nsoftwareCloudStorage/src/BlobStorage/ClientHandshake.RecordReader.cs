/*
 * Decodes incoming TLS traffic for the handshake and builds the server's NewSessionTicket message.
 * ProcessFragmentsAsync cuts the input into records with k and hands each to ProcessRecordAsync.
 * That method decrypts the record through DecryptRecordAsync when activeState is set, then
 * dispatches by TLS content type (22 handshake, 21 alert, 20 change_cipher_spec, 23 application
 * data). DecryptRecordAsync returns a buffer with the same 5-byte header layout, so the caller
 * reads decrypted and plain records alike. ParseHelloExtensionsAsync walks hello extensions,
 * records ALPN names and sets handshakeStage.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage
{

#pragma warning disable 1591

	internal sealed partial class ClientHandshake : IAsyncStreamReader
	{
		/// <summary>
		/// Returns the bytes consumed, counting the 2-byte list length: one 11-byte extension gives
		/// offset 4+11=15 and a return of 17. Offset follows the declared lengths, not the bytes
		/// actually read.
		/// </summary>
		private async Task<int> ParseHelloExtensionsAsync(MessageBuffer reader)
		{
			// Extensions
			int extensionsLength = reader.ReadUInt16();
			int offset = 0;
			while (offset < extensionsLength)
			{
				int extensionType = reader.ReadUInt16() & 0xFFFF;
				int extensionLength = reader.ReadUInt16();
				// Each extension has a 4-byte header (type and length) ahead of its data.
				offset += (4 + extensionLength);
				switch (extensionType)
				{
				case 0:
					reader.Skip(extensionLength);
					// SNI is not supported, so it is skipped by Length
					break;
				case 1:
					reader.Skip(extensionLength);
					await T(47, "Unsupported extension: EXT_MAX_FRAGMENT_LENGTH");
					break;
				case 10:
					ObjectList supportedGroups = new ObjectList();
					int parsedLength = v(reader, 2, 2, supportedGroups);
					// A supported groups body whose parsed size differs from its declared length
					// is reported with code 50.
					if (parsedLength != extensionLength)
					{
						await T(50, "Invalid EXT_SUPPORTED_GROUPS size.");
					}
					break;
				case 14:
					reader.Skip(extensionLength);
					await T(47, "Unsupported extension: EXT_USE_SRTP");
					break;
				case 15:
					reader.Skip(extensionLength);
					await T(47, "Unsupported extension: EXT_HEARTBEAT");
					break;
				// ALPN body: a 2-byte list length, then entries each made of a 1-byte length and a
				// name. listOffset starts at 2 to count that prefix.
				case 16:
					reader.ReadUInt16(); // ALPN data length (Byte length of the list)
					int listOffset = 2;
					// Non-empty names are joined with commas, so entries "h2" and "http/1.1" give
					// "h2,http/1.1". A zero-length entry only advances listOffset by 1.
					this.selectedAlpn = "";
					while (listOffset < extensionLength)
					{
						int length = reader.ReadByte() & 0xFF;
						if (length > 0 && selectedAlpn.Length > 0)
							selectedAlpn += ",";
						if (length > 0)
							selectedAlpn += ByteSlicer.GetDefaultString(reader.ReadBytes(length));
						listOffset += (length + 1);
					}
					break;
				case 19:
					reader.Skip(extensionLength);
					await T(47, "Unsupported extension: EXT_CLIENT_CERTIFICATE_TYPE");
					break;
				case 42:
					reader.Skip(extensionLength);
					await T(47, "Unsupported extension: EXT_EARLY_DATA");
					break;
				case 57:
					// The raw body is kept in maxFragmentData.
					maxFragmentData = reader.ReadBytes(extensionLength);
					break;
				default:
					reader.Skip(extensionLength);
					await T(47, "Unsupported extension: " + extensionType);
					break;
				}
			}
			// The next stage depends on isVersionSupported, which is not set here.
			if (isVersionSupported)
				handshakeStage = 8;
			else
				handshakeStage = 31;
			return offset + 2;
		}
		private async Task SendNewSessionTicketAsync(bool sendTicket)
		{
			// Nothing is written unless sendTicket is true.
			if (sendTicket == true)
			{
				MessageBuffer buffer = TX((byte)4);
				// The ticket is built from activeState and the current time in seconds.
				byte[] ticketBytes = EncryptTicket(activeState.e.Suite.Kt(), activeState.w, StringUtil.NowInSeconds());
				// 604800 seconds is 7 days.
				buffer.WriteInt32(604800); // Lifetime
				buffer.WriteBytes(FipsCryptoFacade.GenerateRandomBytes(4)); // Age Add
				buffer.WriteByteValue(0); //No Nonce
				buffer.WriteUInt16(ticketBytes.Length); // Opaque ticket<1..2^16-1>
				buffer.WriteBytes(ticketBytes); // ticket
				buffer.WriteUInt16(0); // Extensions
				Tn(buffer);
				// Sent as a handshake record (content type 22).
				await B((byte)22, currentSession.q, buffer);
				Ty("NewSessionTicket message sent");
				buffer = null;
				ticketBytes = null;
			}
		}
		private async Task ProcessRecordAsync(MessageBuffer input)
		{
			MessageBuffer record = input, headerBuffer = new MessageBuffer();
			// In stage 20 the record bytes go straight to the output with no parsing or
			// decryption.
			if (handshakeStage == 20)
			{
				await WriteOutputAsync(record.GetRawBuffer(), 0, record.GetLength());
			}
			else
			{
				byte contentType = record.GetByteAt(0);
				// When ccr is set, only application data records (23) are decrypted. Other types
				// are parsed as received.
				if (activeState != null && activeState.n())
				{
					if (!ccr || contentType == 23)
					{
						// The still-encrypted bytes are kept so the log can show them next to the
						// decrypted record.
						if (isRecordLogging)
							headerBuffer.WriteBytes(input.ToArray());
						record = await DecryptRecordAsync(record);
					}
				}
				int fragmentLength = (activeState != null) ? activeState.q : (this.currentSession != null) ? this.currentSession.q : GetMaxVersion();
				int payloadLength = 0;
				// Leftover bytes in serverRandomBuffer are put in front of this record's body
				// (past its 5-byte header) and the result is handled as handshake data. The buffer
				// is then cleared, so this happens once.
				if (serverRandomBuffer != null)
				{
					byte[] keyMaterial = ProtocolConstants.Concat(serverRandomBuffer, record.CopyFromOffset(5));
					record = new MessageBuffer(keyMaterial);
					contentType = (byte)22;
					payloadLength = keyMaterial.Length;
					serverRandomBuffer = null;
				}
				else
				{
					// Reads the 5-byte header: type, the 2-byte field after it (into
					// fragmentLength), and payload length.
					contentType = record.ReadByte();
					fragmentLength = record.ReadUInt16();
					payloadLength = record.ReadUInt16();
				}
				if (isRecordLogging)
					LogRecord(record, (headerBuffer.GetLength() > 0) ? headerBuffer : null, false);
				switch (contentType)
				{
				case 22:
					await DrainRecordsAsync(record, payloadLength);
					break;
				case 21:
					await HandleAlertAsync(record);
					break;
				case 20:
					if (!isClient && this.currentSession.X == null)
					{
						await SendError("ChangeCipherSpec");
					}
					Br();
					break;
				case 23:
					await WriteBufferAsync(record, payloadLength);
					break;
				default:
					// An unknown type is tried as an SSL 2.0 record only in stage 2. In any other
					// stage it throws.
					if (handshakeStage == 2)
					{
						await ReadSsl2RecordAsync(input);
						break;
					}
					throw new MailException(278, "SSL data packet with unknown Content Type");
				}
			}
		}
		private async Task ReadSsl2RecordAsync(MessageBuffer input)
		{
			input.ResetPosition();
			// The SSL 2.0 header's top bit is masked off: bytes 0x80 0x2E give length 46.
			int length = input.ReadUInt16() & 0x7FFF;
			byte contentType = input.ReadByte();
			byte contentTypeCopy = contentType;
			// Only type 1 goes on. handshakeMessages starts fresh before h records the message.
			if (contentTypeCopy == 1)
			{
				handshakeMessages = new MessageBuffer();
				h(contentType, input, 2, length);
				await ReadHandshakeMessage(input);
			}
			else
			{
				throw new MailException(278, "SSL 2.0 not supported");
			}
		}
		private async Task<MessageBuffer> DecryptRecordAsync(MessageBuffer input)
		{
			// The result is laid out as type, version, length and plaintext, with its position
			// reset.
			MessageBuffer record = new MessageBuffer();
			byte contentType = input.ReadByte();
			short version = (short)input.ReadUInt16();
			int recordLength = input.ReadUInt16();
			MessageBuffer nonce = null;
			MessageBuffer additionalData = null;
			byte[] ciphertext = Defaults.bbw;
			byte[] authTag = Defaults.bbw;
			if (activeState.e.Suite.pw())
			{
				nonce = new MessageBuffer(); // nonce
				additionalData = new MessageBuffer(); // additional_data
				if (ccr)
				{
					// The record must be longer than the tag size pu().
					if (recordLength <= activeState.e.Suite.pu())
					{
						await SendRecords(2, 50);
						throw new MailException(286, "AEAD encrypted packet is too short.");
					}
					byte[] iv = activeState.e.FixedIv(); // per_connection_iv or client_write_iv
					long sequenceNumber = activeState.e.NextSequence();
					nonce.WriteBytes(P(iv, sequenceNumber)); // Using the per_connection_iv, sequence number network byte order
					// Everything after the header except the trailing tag is ciphertext.
					ciphertext = input.ReadBytes(input.GetRemaining() - activeState.e.Suite.pu()); // encrypted_record
					authTag = input.ReadBytes(activeState.e.Suite.pu());
					/*
					 struct {
						opaque content[TLSPlaintext.length];
						ContentType type;
						uint8 zeros[length_of_padding];
					 } TLSInnerPlaintext;
					 additional_data = TLSCiphertext.opaque_type || TLSCiphertext.legacy_record_version || TLSCiphertext.length
					 */
					additionalData.ii(contentType); // TLSCiphertext.opaque_type
					additionalData.id(version); // TLSCiphertext.legacy_record_version
					additionalData.WriteUInt16(recordLength); // TLSCiphertext.length
				}
				else
				{
					// Explicit-nonce form: 8 nonce bytes, ciphertext, tag. A 40-byte record with a
					// 16-byte tag leaves 40-8-16=16 ciphertext bytes.
					if (recordLength < 8 + activeState.e.Suite.pu())
					{
						await SendRecords(2, 50);
						throw new MailException(286, "AEAD encrypted packet is too short.");
					}
					long explicitSequence = activeState.e.NextSequence(); // 64 bit sequence number
					byte[] explicitNonce = input.ReadBytes(8); //Explicit Nonce on wire used
					int innerLength = recordLength - 8 - activeState.e.Suite.pu(); // Length without Explicit Nonce and tag
					nonce.WriteBytes(activeState.e.Suite.pl()); // server_write_iv
					nonce.WriteBytes(explicitNonce); // explicit_nonce
					// The additional data is 13 bytes: 8-byte sequence, type, version and
					// ciphertext length.
					additionalData.WriteInt64(explicitSequence); // Provide sequence number
					additionalData.ii(contentType); // 5 bytes of addtional data; we don't currently have the plaintext
					additionalData.id(version);
					additionalData.WriteUInt16(innerLength);
					ciphertext = input.ReadBytes(innerLength); // encrypted_record
					authTag = input.ReadBytes(activeState.e.Suite.pu());
				}
				// Any exception in this block, including the index errors below, ends in
				// SendRecords(2, 20) and MailException 286.
				try
				{
					activeState.e.Suite.B(nonce.ToArray(), additionalData.ToArray(), authTag);
					if (isLogging)
					{
						LogHexDump("AEAD decrypt Nonce", nonce.ToArray());
						LogHexDump("AEAD decrypt additional_data", additionalData.ToArray());
						LogHexDump("AEAD decrypt tag", authTag);
						LogHexDump("AEAD encrypt Key", activeState.e.Suite.pM());
						LogHexDump("AEAD encrypted data", ciphertext);
					}
					// The output of Suite.D is taken as the plaintext.
					byte[] plaintext = activeState.e.Suite.D(ciphertext);
					LogHexDump("PlainText from Decrypted", plaintext);
					if (ccr)
					{
						// RFC 8446 Section 5.2
						int paddingCount = 0;
						// Trailing zero bytes are padding, and the last non-zero byte is the real
						// content type. For "hi",0x17,0,0, paddingCount is 2, the type is 0x17 and
						// the content is "hi".
						for (int i = plaintext.Length - 1; i >= 0; i--)
						{
							if (plaintext[i] != 0)
							{
								break;
							}
							paddingCount++;
						}
						// An all-zero plaintext gives index -1 here, which falls into the catch.
						byte realContentType = plaintext[plaintext.Length - paddingCount - 1];
						if (isLogging)
							LogMessage("Data realContentType:" + realContentType);
						plaintext = StringUtil.SubArray(plaintext, 0, plaintext.Length - paddingCount - 1);
						record.ii(realContentType); // Set the Content Type to the valid one, "Size" will represent the attempted Length
					}
					else
					{
						record.ii(contentType);
					}
					record.id(version); // store the version
					LogHexDump("AEAD decrypted plaintext", plaintext);
					record.WriteUInt16(plaintext.Length);
					record.WriteBytes(plaintext);
					plaintext = null;
				}
				catch (Exception ex)
				{
					if (isLogging)
						LogMessage("AEAD decrypt failed. (" + MailException.DescribeError(ex) + ")");
					await SendRecords(2, 20);
					throw new MailException(286, "AEAD decrypt failed.");
				}
				additionalData = null;
				nonce = null;
				ciphertext = null;
				authTag = null;
			}
			else
			{
				// Non-AEAD path: the header is written now and the length once checks pass.
				record.ii(contentType);
				record.id(version); // store the version
				byte[] encrypted = input.ReadBytes(recordLength);
				LogHexDump("Encrypted data", encrypted);
				byte[] decrypted = activeState.e.Suite.D(encrypted);
				LogHexDump("Decrypted data", decrypted);
				int dataLength = decrypted.Length;
				int paddingLength = 0;
				int explicitOffset = 0;
				// When pX() is false, the last byte gives the padding length, and r() adds an
				// explicit prefix of pN() bytes to skip.
				if (!activeState.e.Suite.pX())
				{
					paddingLength = (dataLength > 0) ? (decrypted[dataLength - 1] & 0xFF) : 0;
					if (paddingLength >= dataLength)
					{
						await SendRecords(2, 20);
						throw new MailException(286, "Invalid padding found in encrypted packet");
					}
					if (activeState.r())
					{
						explicitOffset += activeState.e.Suite.pN();
					}
				}
				int macSize = activeState.e.Suite.pq();
				// Example: 64 decrypted bytes, a 20-byte MAC and a padding byte of 11 give
				// 64-20-12=32. A 16-byte prefix then leaves 16 content bytes.
				int plaintextLength = dataLength - macSize - (activeState.e.Suite.pX() ? 0 : paddingLength + 1);
				if (plaintextLength < explicitOffset)
				{
					await SendRecords(2, 20);
					throw new MailException(286, "Invalid MAC found in encrypted packet");
				}
				// The sequence number is used up before the MAC is checked.
				long macSequence = activeState.e.NextSequence();
				byte[] mac = EncryptRecord(activeState.e, decrypted, explicitOffset, plaintextLength - explicitOffset, macSequence, contentType);
				int paddingDiff = 0;
				if (!activeState.e.Suite.pX())
				{
					if (activeState.T())
					{
						// When T() holds, each padding byte must equal the padding length.
						// Differences are ORed, not returned early.
						for (int padIndex = dataLength - 2; padIndex >= dataLength - 1 - paddingLength; padIndex--)
						{
							paddingDiff |= decrypted[padIndex] ^ (byte)paddingLength;
						}
					}
				}
				// A missing or short MAC counts as a mismatch. Both checks finish before either
				// error is raised.
				int macDiff = (mac == null || mac.Length < macSize) ? 1 : 0;
				for (int macIndex = 0; macIndex < macSize; macIndex++)
				{
					macDiff |= decrypted[plaintextLength + macIndex] ^ ((mac != null && macIndex < mac.Length) ? mac[macIndex] : 0);
				}
				if (paddingDiff != 0)
				{
					await SendRecords(2, 20);
					throw new MailException(286, "Invalid padding found in encrypted packet");
				}
				if (macDiff != 0)
				{
					await SendRecords(2, 20);
					throw new MailException(286, "Invalid MAC found in encrypted packet");
				}
				record.WriteUInt16(plaintextLength - explicitOffset); // store the length
				record.WriteRange(decrypted, explicitOffset, plaintextLength - explicitOffset); // store the data
				encrypted = null;
				decrypted = null;
				mac = null;
			}
			record.ResetPosition();
			additionalData = null;
			nonce = null;
			return record;
		}
		private async Task ProcessFragmentsAsync(MessageBuffer input)
		{
			int offset = 0;
			MessageBuffer chunk;
			while (true)
			{
				// Each non-empty chunk from k is processed in order, and offset moves past it. A
				// null or empty chunk ends the loop.
				chunk = k(input, offset);
				if (chunk != null && chunk.GetLength() != 0)
				{
					offset += chunk.GetLength();
					await ProcessRecordAsync(chunk);
				}
				else
				{
					break;
				}
				chunk = null;
			}
		}
	}

#pragma warning restore 1591
}
