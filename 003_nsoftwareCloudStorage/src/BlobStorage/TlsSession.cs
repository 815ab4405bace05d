using System;

namespace BlobStorage {
	// The NTLM/Negotiate authentication session of a connection: the SSPI credentials and security context
	// of one exchange (NativeInterop over nsoftware.Sys.Internal.Public.SystemNTLM, a Windows facility).
	internal sealed class TlsSession {
		private const int ISC_REQ_DELEGATE = 0x1;
		private const int ISC_REQ_MUTUAL_AUTH = 0x2;
		private const int ISC_REQ_CONFIDENTIALITY = 0x10;

		private object credentials = null;
		private object context = null;
		private bool useCurrentUser = false;
		private int flags = 0;
		private bool tlsExtended = false;
		private bool spnego = false;
		private HeaderWriter log = new HeaderWriter();

		public TlsSession(bool useCurrentUser, bool mutualAuth, bool delegation) {
			this.useCurrentUser = useCurrentUser;
			this.flags = ISC_REQ_CONFIDENTIALITY;
			if (mutualAuth) this.flags |= ISC_REQ_MUTUAL_AUTH;
			if (delegation) this.flags |= ISC_REQ_DELEGATE;
		}

		// send the channel bindings of the TLS connection (extended protection)
		public void SetTlsExtended(bool value) {
			tlsExtended = value;
		}

		// wrap the token in SPNEGO (the Negotiate package)
		public void SetSpnego(bool value) {
			spnego = value;
		}

		// the next token of the exchange: inputToken is the server's last token (empty at first);
		// bindingContext is the TLS security context whose channel bindings go with it, if any
		public byte[] GetAuthToken(string package, string user, string domain, string password, string target, byte[] inputToken, object bindingContext) {
			string name = spnego ? "Negotiate" : package;
			bool currentUser = useCurrentUser || StringUtil.IsNullOrEmpty(user);
			byte[] input = (inputToken == null || inputToken.Length == 0) ? null : inputToken;
			byte[] token = NativeInterop.GetAuthToken(name, user, password, domain, target, input, currentUser, ref credentials, ref context, bindingContext, tlsExtended, flags, log);
			log.pq(name + ": " + (input == null ? 0 : input.Length) + " bytes in, " + (token == null ? 0 : token.Length) + " bytes out\r\n");
			return token;
		}

		// the data sealed by the server with the session key (done[0]: false while the message is incomplete)
		public byte[] DecryptKey(byte[] data, int offset, bool[] done) {
			byte[] message = StringUtil.SubArray(data, offset, data.Length - offset);
			return NativeInterop.DecryptMessage(context, message, message.Length, ref done[0]);
		}

		// the names (SECPKG_ATTR_NAMES) of the established context, else of the credentials
		public string GetCipherName() {
			return NativeInterop.GetAttrNames(context, credentials);
		}

		// the user of the credentials in use
		public string GetCurrentUser() {
			if (credentials == null) return "";
			return NativeInterop.QueryCredentialNames(credentials);
		}

		// the exchange so far
		public string GetNegotiateLog() {
			return log.I();
		}

		// whether a base64 Negotiate token carries Kerberos (the SPNEGO mechanism is a Kerberos OID)
		public static bool P(string token) {
			byte[] data;
			try {
				data = Convert.FromBase64String(token ?? "");
			}
			catch (FormatException) {
				return false;
			}
			byte[][] kerberosOids = new byte[][] {
				new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x12, 0x01, 0x02, 0x02 },
				new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x82, 0xF7, 0x12, 0x01, 0x02, 0x02 }
			};
			foreach (byte[] oid in kerberosOids) {
				for (int i = 0; i + oid.Length <= data.Length; i++) {
					int j = 0;
					while (j < oid.Length && data[i + j] == oid[j]) j++;
					if (j == oid.Length) return true;
				}
			}
			return false;
		}
	}
}
