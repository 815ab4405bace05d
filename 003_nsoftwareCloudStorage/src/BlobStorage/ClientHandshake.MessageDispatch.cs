/*
 * Dispatches one handshake message from a MessageBuffer by its type byte: ProcessHandshakeMessage
 * reads a 4-byte header (type plus 24-bit body length), hex-dumps most types when logging, passes
 * the message span to h for most types, then hands the body to a per-type reader. Several readers'
 * consumed byte counts are checked against the declared length and mismatches are reported through
 * T. The flag ccr selects between paths for types 1, 4, 13 and 20. ReadHelloRetryRequest stores
 * the chosen group in currentSession.imt and sets currentSession.ims, which refuses a second such
 * message and, with ccr set, keeps handshakeMessages for a following type-1 message.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
    internal sealed partial class ClientHandshake : IAsyncStreamReader {

        private async Task ProcessHandshakeMessage(MessageBuffer buffer) {
            // Position of the type byte, kept so logging and h receive the whole message, header
            // included.
            int headerOffset = buffer.GetPosition();
            byte contentType = buffer.ReadByte();
            int bodyLength = buffer.ReadUInt24();
            // Header (one type byte and three length bytes) plus body, so a 36-byte body gives 40;
            // used with headerOffset to cover the whole message.
            int bodyEnd = bodyLength + 4;
            byte handshakeType = contentType;
            switch (handshakeType) {
                case 4:
                    if (isLogging) {
                        LogHexDump("NEW_SESSION_TICKET", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    // With ccr set, h is skipped for this type, though E still reads the body.
                    if (!ccr) {
                        h(contentType, buffer, headerOffset, bodyEnd);
                    }
                    // E also receives ccr; the count it returns must equal the declared body
                    // length.
                    int fragmentCount = E(buffer, ccr);
                    if (fragmentCount != bodyLength) {
                        await T(50, "Invalid NEW_SESSION_TICKET length.");
                    }
                    break;
                case 8:
                    if (isLogging) {
                        LogHexDump("EncryptedExtensions", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    h(contentType, buffer, headerOffset, bodyEnd);
                    int extensionsLength = await ParseHelloExtensionsAsync(buffer);
                    if (extensionsLength != bodyLength) {
                        await T(50, "Invalid Encrypted Extensions length.");
                    }
                    break;
                case 1:
                    // A fresh buffer replaces handshakeMessages unless ccr is set and
                    // ReadHelloRetryRequest has already marked the session with ims, in which case
                    // the earlier contents survive.
                    if (!ccr || currentSession == null || !currentSession.ims) {
                        handshakeMessages = new MessageBuffer();
                    }
                    h(contentType, buffer, headerOffset, bodyEnd);
                    if (isLogging) {
                        LogHexDump("ClientHello", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    await Q(buffer, bodyLength);
                    break;
                case 2:
                    if (isLogging) {
                        LogHexDump("ServerHello", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    h(contentType, buffer, headerOffset, bodyEnd);
                    await ReadExtensions(buffer, bodyLength);
                    break;
                case 11:
                    if (isLogging) {
                        LogHexDump("CERTIFICATE", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    h(contentType, buffer, headerOffset, bodyEnd);
                    await ReceiveMessage(buffer, bodyLength);
                    break;
                case 12:
                    h(contentType, buffer, headerOffset, bodyEnd);
                    await ReadFinished(buffer, bodyLength);
                    break;
                case 13:
                    h(contentType, buffer, headerOffset, bodyEnd);
                    // The same type number goes to a different reader depending on ccr.
                    if (!ccr) {
                        await ReadKeyUpdate(buffer, bodyLength);
                    } else {
                        await ReadClientHello(buffer, bodyLength);
                    }
                    break;
                case 15:
                    if (isLogging) {
                        LogHexDump("CERTIFICATE_VERIFY", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    // Here and for type 20 the body is read before h is called, the reverse of the
                    // other cases.
                    await ReadCertificate(buffer, bodyLength);
                    h(contentType, buffer, headerOffset, bodyEnd);
                    break;
                case 14:
                    h(contentType, buffer, headerOffset, bodyEnd);
                    await SendAlert(bodyLength);
                    break;
                case 16:
                    h(contentType, buffer, headerOffset, bodyEnd);
                    await ReadApplicationData(buffer, bodyLength);
                    // DeriveKeyBlock runs only after the reader has finished with the body.
                    DeriveKeyBlock(currentSession);
                    break;
                case 20:
                    if (isLogging) {
                        LogHexDump("FINISHED", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    await ReadChangeCipherSpec(buffer, bodyLength);
                    h(contentType, buffer, headerOffset, bodyEnd);
                    // On the ccr path with currentSession.M set, Ti(false) runs first and pending
                    // output is drained before WriteKeyUpdate when t is set; RestoreCipherState
                    // runs on this path whether or not M is set.
                    if (ccr) {
                        if (currentSession.M) {
                            Ti(false);
                            if (currentSession.t) {
                                await DrainPending();
                                await WriteKeyUpdate();
                            }
                            await SendCertificate(currentSession);
                        }
                        RestoreCipherState(currentSession);
                    } else {
                        // True when isClient and isVersionSupported are equal, both true or both
                        // false.
                        if ((isClient && isVersionSupported) || (!isClient && !isVersionSupported)) {
                            await ReadServerDone();
                            await SendCertificate(currentSession);
                        }
                    }
                    // Runs on both paths; afterwards a ccr side without M sends a new session
                    // ticket.
                    await ReadSessionTicket();
                    if (ccr && !currentSession.M) {
                        await SendNewSessionTicketAsync(true);
                    }
                    break;
                case 0:
                    // This type is neither logged nor passed to h.
                    await ReadHelloRequest(buffer, bodyLength);
                    break;
                case 6:
                    if (isLogging) {
                        LogHexDump("Tls_1_3_HELLO_RETRY_REQUEST", buffer.CopyRange(headerOffset, bodyEnd));
                    }
                    h(contentType, buffer, headerOffset, bodyEnd);
                    await ReadHelloRetryRequest(buffer, bodyLength);
                    break;
                default:
                    // Unknown types are reported through Ty with their number, and no reader runs.
                    Ty("Unexpected Handshake message: " + contentType.ToString());
                    break;
            }
        }

        private async Task ReadHelloRequest(MessageBuffer input, int unusedLength) {
            Ty("HelloRequest message received; server wants to renegotiate connection");
            // Acted on only when handshakeStage is 10; in any other stage the message is ignored.
            if (handshakeStage == 10) {
                if (RenegotiationAllowed()) {
                    await WriteServerHello();
                } else {
                    Ty("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
                    // Refusal path: SendRecords is called with 1 and 100 instead of starting a new
                    // hello.
                    await SendRecords(1, 100);
                }
            }
        }

        private async Task ReadHelloRetryRequest(MessageBuffer input, int messageLength) {
            // ims marks that one such message was already processed; it is set right after this
            // check and later lets a type-1 message keep handshakeMessages.
            if (currentSession.ims) {
                await T(10, "HELLO_RETRY_REQUEST can only be sent once.");
            }
            currentSession.ims = true;

            int extensionsLength = input.ReadUInt16();
            // Counts the two length bytes just read, so the total compared below covers the whole
            // body.
            int offset = 2;
            ObjectList extensionTypes = new ObjectList();
            ObjectList extensionData = new ObjectList();
            // T returns the bytes it consumed while filling the parallel lists of extension types
            // and data.
            offset += T(input, 2, 2, 2, extensionTypes, extensionData);
            if (offset != messageLength) {
                await T(50, "Invalid length of HELLO_RETRY_REQUEST");
            }

            int selectedGroupId = 0;

            // Only the first extension of type 51 is used; its first two bytes form a big-endian
            // group id, e.g. bytes 0x01 and 0x02 give 258.
            for (int i = 0; i < extensionTypes.Count; i++) {
                int extensionType = (int)extensionTypes[i];
                if (extensionType == 51) {
                    byte[] groupBytes = (byte[])extensionData[i];
                    selectedGroupId = groupBytes[0] & 255;
                    selectedGroupId <<= 8;
                    selectedGroupId |= groupBytes[1] & 255;
                    break;
                }
            }

            // Zero means no type-51 extension was found.
            if (selectedGroupId == 0) {
                await T(50, "Cannot find group id in HELLO_RETRY_REQUEST");
            }

            bool groupFound = false;
            // The chosen group must match one of these names once mapped through
            // HostNameMatcher.GroupId.
            string[] supportedGroups = StringUtil.SplitParts("ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192", ",", true, false);
            foreach (string groupName in supportedGroups) {
                int groupCode = HostNameMatcher.GroupId(groupName);
                if (groupCode == selectedGroupId) {
                    groupFound = true;
                    break;
                }
            }
            if (!groupFound) {
                await T(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + Convert.ToString(selectedGroupId));
            }
            // The selected group is stored in currentSession.imt before WriteServerHello is called
            // again.
            currentSession.imt = selectedGroupId;
            await WriteServerHello();
        }
    }
}
