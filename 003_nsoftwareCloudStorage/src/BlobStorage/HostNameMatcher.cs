using System;
using System.Text;

namespace BlobStorage
{
	/// <summary>
	/// TLS constants and name tables: key-schedule labels, group, signature-scheme and alert names.
	/// </summary>
	internal sealed class HostNameMatcher
	{
		// TLS 1.3 key schedule labels (RFC 8446, 7.1) and the HKDF label prefix
		public static readonly byte[] Tls13LabelPrefix = Ascii("tls13 ");
		public static readonly byte[] DerivedLabel = Ascii("derived");
		public static readonly byte[] ClientHandshakeTrafficLabel = Ascii("c hs traffic");
		public static readonly byte[] ServerHandshakeTrafficLabel = Ascii("s hs traffic");
		public static readonly byte[] ClientApplicationTrafficLabel = Ascii("c ap traffic");
		public static readonly byte[] ServerApplicationTrafficLabel = Ascii("s ap traffic");
		public static readonly byte[] ExporterMasterLabel = Ascii("exp master");
		public static readonly byte[] ResumptionMasterLabel = Ascii("res master");
		public static readonly byte[] ResumptionBinderLabel = Ascii("res binder");
		public static readonly byte[] FinishedLabel = Ascii("finished");
		public static readonly byte[] ResumptionLabel = Ascii("resumption");

		// TLS 1.0-1.2 PRF labels (RFC 5246, RFC 7627, RFC 2246 export)
		public static readonly byte[] MasterSecretLabel = Ascii("master secret");
		public static readonly byte[] ExtendedMasterSecretLabel = Ascii("extended master secret");
		public static readonly byte[] KeyExpansionLabel = Ascii("key expansion");
		public static readonly byte[] ClientWriteKeyLabel = Ascii("client write key");
		public static readonly byte[] ServerWriteKeyLabel = Ascii("server write key");
		public static readonly byte[] IvBlockLabel = Ascii("IV block");

		// ServerHello.random of a HelloRetryRequest (RFC 8446, 4.1.3)
		public static readonly byte[] HelloRetryRandom = new byte[] {
			0xCF, 0x21, 0xAD, 0x74, 0xE5, 0x9A, 0x61, 0x11, 0xBE, 0x1D, 0x8C, 0x02, 0x1E, 0x65, 0xB8, 0x91,
			0xC2, 0xA2, 0x11, 0x16, 0x7A, 0xBB, 0x8C, 0x5E, 0x07, 0x9E, 0x09, 0xE2, 0xC8, 0xA8, 0x33, 0x9C };
		// downgrade sentinels: TLS 1.2 and TLS 1.1 or below
		public static readonly byte[] Tls12DowngradeSentinel = new byte[] { 0x44, 0x4F, 0x57, 0x4E, 0x47, 0x52, 0x44, 0x01 };
		public static readonly byte[] Tls11DowngradeSentinel = new byte[] { 0x44, 0x4F, 0x57, 0x4E, 0x47, 0x52, 0x44, 0x00 };

		private static readonly string[] GroupNames = { "ecdhe_secp256r1", "ecdhe_secp384r1", "ecdhe_secp521r1", "ecdhe_x25519", "ecdhe_x448", "ffdhe_2048", "ffdhe_3072", "ffdhe_4096", "ffdhe_6144", "ffdhe_8192" };
		private static readonly int[] GroupIds = { 23, 24, 25, 29, 30, 256, 257, 258, 259, 260 };

		private static readonly string[] SchemeNames = { "rsa_pkcs1_sha1", "ecdsa_sha1", "rsa_pkcs1_sha256", "rsa_pkcs1_sha384", "rsa_pkcs1_sha512", "ecdsa_secp256r1_sha256", "ecdsa_secp384r1_sha384", "ecdsa_secp521r1_sha512", "rsa_pss_sha256", "rsa_pss_sha384", "rsa_pss_sha512", "ed25519", "ed448", "rsa_pss_pss_sha256", "rsa_pss_pss_sha384", "rsa_pss_pss_sha512" };
		private static readonly int[] SchemeIds = { 0x0201, 0x0203, 0x0401, 0x0501, 0x0601, 0x0403, 0x0503, 0x0603, 0x0804, 0x0805, 0x0806, 0x0807, 0x0808, 0x0809, 0x080A, 0x080B };

		private static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		// group name -> id
		public static int GroupId(string name)
		{
			string key = (name ?? "").Trim().ToLowerInvariant();
			for (int k = 0; k < GroupNames.Length; k++)
			{
				if (GroupNames[k] == key) return GroupIds[k];
			}
			return 0;
		}

		// group id -> name
		public static string GroupName(int group)
		{
			for (int k = 0; k < GroupIds.Length; k++)
			{
				if (GroupIds[k] == group) return GroupNames[k];
			}
			return "unknown_group_" + group.ToString();
		}

		// signature scheme name -> id
		public static int SchemeId(string name)
		{
			string key = (name ?? "").Trim().ToLowerInvariant();
			for (int k = 0; k < SchemeNames.Length; k++)
			{
				if (SchemeNames[k] == key) return SchemeIds[k];
			}
			return 0;
		}

		// signature scheme id -> name
		public static string SchemeName(int scheme)
		{
			for (int k = 0; k < SchemeIds.Length; k++)
			{
				if (SchemeIds[k] == scheme) return SchemeNames[k];
			}
			return "unknown_scheme_0x" + scheme.ToString("X4");
		}

		// signature scheme id -> hash name
		public static string SchemeHashName(int scheme)
		{
			switch (scheme & 0xFF00)
			{
			case 0x0200: return "SHA1";
			case 0x0400: return "SHA256";
			case 0x0500: return "SHA384";
			case 0x0600: return "SHA512";
			}
			switch (scheme)
			{
			case 0x0804: case 0x0809: return "SHA256";
			case 0x0805: case 0x080A: return "SHA384";
			case 0x0806: case 0x080B: return "SHA512";
			}
			return "";
		}

		// whether a byte is a TLS record content type
		public static bool IsRecordContentType(byte contentType)
		{
			return contentType >= 20 && contentType <= 24;
		}

		public static byte[] Concat(byte[] first, byte[] second)
		{
			return Concat(first, second, null);
		}

		public static byte[] Concat(byte[] first, byte[] second, byte[] third)
		{
			int length = (first == null ? 0 : first.Length) + (second == null ? 0 : second.Length) + (third == null ? 0 : third.Length);
			byte[] result = new byte[length];
			int offset = 0;
			foreach (byte[] part in new byte[][] { first, second, third })
			{
				if (part == null) continue;
				Array.Copy(part, 0, result, offset, part.Length);
				offset += part.Length;
			}
			return result;
		}

		// alert description (RFC 8446, 6)
		public static string AlertName(int alert, bool tls13)
		{
			switch (alert)
			{
			case 0: return "close_notify";
			case 10: return "unexpected_message";
			case 20: return "bad_record_mac";
			case 21: return "decryption_failed";
			case 22: return "record_overflow";
			case 30: return "decompression_failure";
			case 40: return "handshake_failure";
			case 41: return "no_certificate";
			case 42: return "bad_certificate";
			case 43: return "unsupported_certificate";
			case 44: return "certificate_revoked";
			case 45: return "certificate_expired";
			case 46: return "certificate_unknown";
			case 47: return "illegal_parameter";
			case 48: return "unknown_ca";
			case 49: return "access_denied";
			case 50: return "decode_error";
			case 51: return "decrypt_error";
			case 60: return "export_restriction";
			case 70: return "protocol_version";
			case 71: return "insufficient_security";
			case 80: return "internal_error";
			case 86: return "inappropriate_fallback";
			case 90: return "user_canceled";
			case 100: return "no_renegotiation";
			case 109: return "missing_extension";
			case 110: return "unsupported_extension";
			case 112: return "unrecognized_name";
			case 113: return "bad_certificate_status_response";
			case 115: return "unknown_psk_identity";
			case 116: return "certificate_required";
			case 120: return "no_application_protocol";
			}
			return (tls13 ? "TLS 1.3 alert " : "alert ") + alert.ToString();
		}

		// ---- the certificate chain check
		// chain status: accepted, outside the validity period (CERT_E_EXPIRED), not trusted (CERT_E_UNTRUSTEDROOT)
		public static readonly uint Ok = 0;
		public static readonly uint NotTimeValid = 0x800B0101;
		public static readonly uint Untrusted = 0x800B0109;

		// whether a certificate subject's common name names the host (a leading "*." matches one label)
		public static bool MatchesSubject(string subject, string hostName)
		{
			foreach (string part in (subject ?? "").Split(','))
			{
				string item = part.Trim();
				if (item.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) && MatchesHostName(item.Substring(3).Trim('"', ' '), hostName))
				{
					return true;
				}
			}
			return false;
		}

		// whether one of the subject alternative names (separated by commas) names the host
		public static bool MatchesAltNames(string altNames, string hostName)
		{
			foreach (string part in (altNames ?? "").Split(','))
			{
				if (MatchesHostName(part.Trim(), hostName))
				{
					return true;
				}
			}
			return false;
		}

		private static bool MatchesHostName(string pattern, string hostName)
		{
			if (pattern.Length == 0 || string.IsNullOrEmpty(hostName)) return false;
			if (pattern.StartsWith("*.", StringComparison.Ordinal))
			{
				int dot = hostName.IndexOf('.');
				return dot > 0 && string.Equals(hostName.Substring(dot), pattern.Substring(1), StringComparison.OrdinalIgnoreCase);
			}
			return string.Equals(pattern, hostName, StringComparison.OrdinalIgnoreCase);
		}

		// ---- SchannelSession, SSLPipeline.cs: whether a name (a common name) names the host
		public static bool MatchesName(string name, string hostName)
		{
			return MatchesHostName((name ?? "").Trim(), hostName);
		}
	}
}
