/*
 * Obtains a WS-Trust security context token over SOAP, using either Kerberos or NTLM, and logs raw
 * bytes written to a firewall. Both token methods build a SOAP 1.2 RequestSecurityToken envelope
 * carrying a base64 SPNEGO BinaryExchange and post it through the session's own SetPostData and
 * PostAsync. They then parse the reply with an XmlChars DOM and read fields by XPath. The Kerberos
 * path needs one round trip, while NTLM needs two because it must answer the server's challenge.
 * Both return the same semicolon-joined string built from the issued key, the token identifier,
 * its expiry and two namespace URIs.
 */
using System;
using System.Threading.Tasks;
namespace BlobStorage {
    internal partial class HttpClientSession : TransferClient {
        /// <summary>
        /// Returns "key;uri;identifier;expires;uri", where the key comes from DecryptIssuedKey, and
        /// the URIs are the first namespace declarations found on SecurityContextToken and on
        /// RequestSecurityTokenResponse.
        /// </summary>
        private async Task<string> GetKerberosTokenAsync() {
            XmlChars contextHandle = new XmlChars(null, ((Defaults)this).context);
            contextHandle.SetBuildDom(true);
            // Sets the SOAP 1.2 content type used by the PostAsync call later in this method.
            RequestContentType = " application/soap+xml; charset=utf-8";
            CredentialPair httpRequest = new CredentialPair(null, new Object());
            string hostName = ((ProxyConnection)this).GetServiceName();
            // When GetServiceName gives nothing, the principal falls back to "HTTP/" plus
            // remoteHost, for example "HTTP/storage.local".
            if (StringUtil.IsNullOrEmpty(hostName))
                hostName = "HTTP/" + remoteHost;
            httpRequest.SetServicePrincipal(hostName);
            // A non-empty proxyBypass takes the place of remoteHost as the host given to the
            // Kerberos request.
            if (!(StringUtil.IsNullOrEmpty(proxyBypass)))
                httpRequest.SetHost(proxyBypass);
            else
                httpRequest.SetHost(remoteHost);
            httpRequest.SetUser(user);
            httpRequest.SetPassword(password);
            // Each optional Kerberos setting is copied only when Credentials holds a non-empty
            // value, so unset values leave httpRequest's own defaults in place.
            if (!(StringUtil.IsNullOrEmpty(Credentials.GetKdcHost())))
                httpRequest.SetKdcHost(Credentials.GetKdcHost());
            if (!(StringUtil.IsNullOrEmpty(Credentials.GetRealm())))
                httpRequest.SetRealm(Credentials.GetRealm());
            if (!(StringUtil.IsNullOrEmpty(Credentials.GetKeytabFile())))
                httpRequest.SetKeytabFile(Credentials.GetKeytabFile());
            // A KDC port of 0 counts as unset and is not passed on.
            if (Credentials.GetKdcPort() != 0)
                httpRequest.SetKdcPort(Credentials.GetKdcPort());
            if (!(StringUtil.IsNullOrEmpty(Credentials.GetCacheFile())))
                httpRequest.SetCacheFile(Credentials.GetCacheFile());
            if (!(StringUtil.IsNullOrEmpty(await Credentials.ConfigAsync("GSSChecksum"))))
                await httpRequest.ConfigAsync("GSSChecksum=" + await Credentials.ConfigAsync("GSSChecksum"));
            // KerberosEncryptionTypes is passed on even when Credentials returns an empty value,
            // unlike the settings above.
            await httpRequest.ConfigAsync("KerberosEncryptionTypes=" + await Credentials.ConfigAsync("KerberosEncryptionTypes"));
            httpRequest.SetUseTicketCache(Credentials.GetUseTicketCache());
            httpRequest.SetDelegation(Credentials.GetDelegation());
            // Builds a 24-byte checksum with the value 16 in bytes 0 to 3 and a flag word in bytes
            // 20 to 23. Bytes 4 to 19 stay zero.
            Byte[] buffer = new Byte[24];
            StringUtil.WriteInt(16, buffer, 0, 4);
            int flagValue2 = 2;
            int flagValue4 = 4;
            int bytesRead = 8;
            int flagValue16 = 16;
            int flagValue32 = 32;
            // The OR of 2, 4, 8, 16 and 32 gives 62, which is written at offset 20.
            StringUtil.WriteInt(flagValue2 | flagValue4 | bytesRead | flagValue16 | flagValue32, buffer, 20, 4);
            await httpRequest.ConfigAsync("GSSChecksum=" + StringUtil.ToHex(buffer));
            // InitializeContextAsync must run after all the settings above, because GetToken reads
            // the token it produces.
            await httpRequest.InitializeContextAsync();
            // The initial token is wrapped by WrapSpnegoToken and then base64-encoded to fill the
            // BinaryExchange element.
            String binaryToken = StringUtil.BytesToString(StringUtil.Base64Encode(WrapSpnegoToken(httpRequest.GetToken()), false));
            // The first GUID becomes the WS-Addressing MessageID. The second forms the
            // RequestSecurityToken Context "uuid-<guid>-1".
            String authority = StringUtil.NewGuid();
            String contextId = StringUtil.NewGuid();
            String path = "";
            path += "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">"
            + "  <s:Header>"
            + "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>"
            + "    <a:MessageID>urn:uuid:" + authority + "</a:MessageID>"
            + "    <a:ReplyTo>"
            + "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>"
            + "    </a:ReplyTo>"
            + "    <a:To s:mustUnderstand=\"1\">" + GetTextEncoding() + "</a:To>"
            + "  </s:Header>"
            + "  <s:Body>"
            + "    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">"
            + "      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>"
            + "      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>"
            + "      <t:KeySize>256</t:KeySize>"
            + "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + binaryToken + "</t:BinaryExchange>"
            + "    </t:RequestSecurityToken>"
            + "  </s:Body></s:Envelope>";
            SetPostData(textEncoder.GetBytes(path));
            await PostAsync(2);
            // The response bytes from IsAutomatic are decoded with the same textEncoder that
            // encoded the request.
            String encodedMessage = textEncoder.GetString(IsAutomatic());
            await contextHandle.ParseAsync(encodedMessage);
            contextHandle.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/BinaryExchange");
            // The server's BinaryExchange is decoded, unwrapped with UnwrapSpnegoToken and
            // re-encoded, then handed to the context as ParseAPRep before the issued key is
            // decrypted.
            Byte[] payload = StringUtil.Base64Decode(contextHandle.GetXText());
            await httpRequest.ConfigAsync("ParseAPRep=" + StringUtil.BytesToString(StringUtil.Base64Encode(UnwrapSpnegoToken(payload), false)));
            contextHandle.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            String contentType = await httpRequest.ConfigAsync("DecryptIssuedKey=" + contextHandle.GetXText());
            contextHandle.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
            // GetXNamespaces()[0] takes the first namespace declaration on the node the current
            // XPath selects.
            contentType += ";" + ((NamespaceDeclaration)contextHandle.GetXNamespaces()[0]).GetUri();
            contextHandle.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
            contentType += ";" + contextHandle.GetXText();
            contextHandle.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
            contentType += ";" + contextHandle.GetXText();
            contextHandle.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            contentType += ";" + ((NamespaceDeclaration)contextHandle.GetXNamespaces()[0]).GetUri();
            return contentType;
        }

        /// <summary>
        /// Runs NTLM inside SPNEGO over two posts. The first sends the initial token and reads the
        /// server challenge. The second sends the answer and reads the issued token. It returns the
        /// same five-part string as the Kerberos path.
        /// </summary>
        private async Task<string> GetNtlmTokenAsync() {
            TlsSession ntlmSession = new TlsSession(false, false, false);
            ntlmSession.SetTlsExtended(((ProxyConnection)this).IsTlsExtended());
            ntlmSession.SetSpnego(true);
            XmlChars soapClient = new XmlChars(null, ((Defaults)this).context);
            soapClient.SetBuildDom(true);
            // Empty input bytes produce the first NTLM message. The same ntlmSession must be
            // reused later so that its state carries over to the challenge response.
            String ntlmBinaryToken = StringUtil.ToBase64(ntlmSession.GetAuthToken("NTLM", user, "", password, "", Defaults.EmptyBytes, null));
            String messageId = StringUtil.NewGuid();
            String contextId = StringUtil.NewGuid();
            String soapEnvelope = "";
            soapEnvelope += "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">"
            + "  <s:Header>"
            + "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>"
            + "    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>"
            + "    <a:ReplyTo>"
            + "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>"
            + "    </a:ReplyTo>"
            + "    <a:To s:mustUnderstand=\"1\">" + GetTextEncoding() + "</a:To>"
            + "  </s:Header>"
            + "  <s:Body>"
            + "    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">"
            + "      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>"
            + "      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>"
            + "      <t:KeySize>256</t:KeySize>"
            + "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + ntlmBinaryToken + "</t:BinaryExchange>"
            + "    </t:RequestSecurityToken>"
            + "  </s:Body></s:Envelope>";
            SetPostData(textEncoder.GetBytes(soapEnvelope));
            await PostAsync(2);
            String encodedResponse = textEncoder.GetString(IsAutomatic());
            await soapClient.ParseAsync(encodedResponse);
            // The challenge reply is read from RequestSecurityTokenResponse directly under Body.
            // The final reply is read from inside RequestSecurityTokenResponseCollection.
            soapClient.SetXPath("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
            Byte[] responseBytes = StringUtil.Base64Decode(soapClient.GetXText());
            // Feeding the server's challenge bytes into the same session yields the second NTLM
            // token.
            String ntlmResponseToken = StringUtil.ToBase64(ntlmSession.GetAuthToken("NTLM", user, "", password, "", responseBytes, null));
            // The follow-up message gets a fresh MessageID but keeps contextId, which ties it to
            // the exchange started by the first envelope.
            messageId = StringUtil.NewGuid();
            String responseEnvelope = "";
            responseEnvelope += "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">"
            + "  <s:Header>"
            + "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>"
            + "    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>"
            + "    <a:ReplyTo>"
            + "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>"
            + "    </a:ReplyTo>"
            + "    <a:To s:mustUnderstand=\"1\">" + GetTextEncoding() + "</a:To>"
            + "  </s:Header>"
            + "  <s:Body>"
            + "    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">"
            + "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + ntlmResponseToken + "</t:BinaryExchange>"
            + "    </t:RequestSecurityTokenResponse>"
            + "  </s:Body></s:Envelope>";
            SetPostData(textEncoder.GetBytes(responseEnvelope));
            await PostAsync(2);
            String encodedServerReply = textEncoder.GetString(IsAutomatic());
            // Reset clears the first parsed document before the final reply is parsed into the
            // same XmlChars.
            soapClient.Reset();
            await soapClient.ParseAsync(encodedServerReply);
            // A single-element array that is true when ntlmMode matches ntlmModeV2. It is passed
            // to DecryptKey along with the key bytes and offset 0.
            bool[] signingFlags = new bool[] {StringUtil.Matches(ntlmMode, ntlmModeV2)};
            soapClient.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
            Byte[] sessionKeyBytes = StringUtil.Base64Decode(soapClient.GetXText());
            // The decrypted key is base64-encoded and becomes the first field of the returned
            // string.
            String ntlmResultSummary = StringUtil.ToBase64(ntlmSession.DecryptKey(sessionKeyBytes, 0, signingFlags));
            soapClient.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
            ntlmResultSummary += ";" + ((NamespaceDeclaration)soapClient.GetXNamespaces()[0]).GetUri();
            soapClient.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
            ntlmResultSummary += ";" + soapClient.GetXText();
            soapClient.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
            ntlmResultSummary += ";" + soapClient.GetXText();
            soapClient.SetXPath("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
            ntlmResultSummary += ";" + ((NamespaceDeclaration)soapClient.GetXNamespaces()[0]).GetUri();
            return ntlmResultSummary;
        }

        /// <summary>
        /// Writes the payload before logging it, so a failed write throws and skips the log.
        /// </summary>
        private async Task SendFirewallRequestAsync(byte[] requestPayload) {
            await WriteAsync(requestPayload);
            // Logging happens only when logLevel is 1 or more. Any exception from BytesToText or
            // LogData is swallowed, so logging cannot fail a write that has already completed.
            try {
                if (logLevel >= 1) {
                    LogData(BytesToText(requestPayload), "FirewallRequest");
                }
            } catch (Exception) {
            }
        }
    }
}
