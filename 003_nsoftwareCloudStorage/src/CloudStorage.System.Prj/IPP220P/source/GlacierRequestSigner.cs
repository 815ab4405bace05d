namespace BlobStorage {
	using System;
	using System.Security.Cryptography;
	using System.Text;
	// AWS Signature Version 4 signer of the Glacier engine: signs a request (method, URL, query
	// parameters, headers, payload hash) with the access key, secret key, region and service, and
	// the hash helpers the engine computes its SHA-256 tree hashes with. A TextBuffer holding raw bytes
	// holds them one byte a char (Latin-1), as ByteSlicer.Tx/Tm convert them.
	internal sealed class GlacierRequestSigner {
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private object owner;
		private string accessKey = "";
		private string secretKey = "";
		private string service = "";
		private string lastCanonicalRequest = "";
		private string lastStringToSign = "";
		public GlacierRequestSigner(object z) {
			owner = z;
		}
		// reset
		public void T() {
			accessKey = "";
			secretKey = "";
			service = "";
			lastCanonicalRequest = "";
			lastStringToSign = "";
		}
		// credentials and service name
		public void gp(string z, string ab, string ac) {
			accessKey = z ?? "";
			secretKey = ab ?? "";
			service = ac ?? "";
		}
		// the string to sign of the last request
		public string H() {
			return lastStringToSign;
		}
		// the canonical request of the last request
		public string L() {
			return lastCanonicalRequest;
		}
		// signs: adds the x-amz-date (and, while signing, host) headers and writes the Authorization value to ah
		public void q(bool z, string ab, string ac, string ae, ObjectList2 queryParams, ObjectList2 headers, string payloadHash, TextBuffer ah) {
			if(accessKey.Length == 0) throw new MailProtocolException(603, "AccessKey must be specified.");
			if(secretKey.Length == 0) throw new MailProtocolException(603, "SecretKey must be specified.");
			string host, path;
			ParseUrl(ae, out host, out path);
			string amzDate = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture);
			string scope = amzDate.Substring(0, 8) + "/" + ac + "/" + service + "/aws4_request";
			SetHeader(headers, "x-amz-date", amzDate);
			TextPair hostHeader = new TextPair("host", host);
			headers.Add(hostHeader);
			StringBuilder canonicalHeaders = new StringBuilder();
			StringBuilder signedHeaders = new StringBuilder();
			System.Collections.Generic.SortedDictionary<string, string> sorted = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
			for(int i = 0; i < headers.Count; i++) {
				TextPair header = (TextPair)headers[i];
				string name = header.GetName().Trim().ToLowerInvariant();
				string value = System.Text.RegularExpressions.Regex.Replace(header.GetValue().Trim(), " +", " ");
				sorted[name] = sorted.ContainsKey(name) ? sorted[name] + "," + value : value;
			}
			headers.Remove(hostHeader);
			foreach(System.Collections.Generic.KeyValuePair<string, string> header in sorted) {
				canonicalHeaders.Append(header.Key).Append(':').Append(header.Value).Append('\n');
				if(signedHeaders.Length > 0) signedHeaders.Append(';');
				signedHeaders.Append(header.Key);
			}
			System.Collections.Generic.List<string> query = new System.Collections.Generic.List<string>();
			for(int i = 0; i < queryParams.Count; i++) {
				TextPair param = (TextPair)queryParams[i];
				query.Add(Uri.EscapeDataString(param.GetName()) + "=" + Uri.EscapeDataString(param.GetValue()));
			}
			query.Sort(StringComparer.Ordinal);
			lastCanonicalRequest = ab + "\n" + path + "\n" + string.Join("&", query.ToArray()) + "\n" + canonicalHeaders + "\n" + signedHeaders + "\n" + payloadHash;
			lastStringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(lastCanonicalRequest)));
			byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), amzDate.Substring(0, 8));
			key = Hmac(key, ac);
			key = Hmac(key, service);
			key = Hmac(key, "aws4_request");
			string signature = Hex(Hmac(key, lastStringToSign));
			ah.k("AWS4-HMAC-SHA256 Credential=" + accessKey + "/" + scope + ",SignedHeaders=" + signedHeaders + ",Signature=" + signature);
		}
		// URL-encodes a path segment into ab
		public static void P(string z, TextBuffer ab) {
			ab.k(Uri.EscapeDataString(z ?? ""));
		}
		// SHA-256 of the bytes in z, as bytes, into ab
		public static void y(TextBuffer z, TextBuffer ab) {
			ab.k(Latin1.GetString(Sha256(Latin1.GetBytes(z.n()))));
		}
		// the bytes in z as lower-case hex into ab
		public static void U(TextBuffer z, TextBuffer ab) {
			ab.k(Hex(Latin1.GetBytes(z.n())));
		}
		// hex in z back to bytes into ab
		public static void r(TextBuffer z, TextBuffer ab) {
			string hex = z.n();
			byte[] data = new byte[hex.Length / 2];
			for(int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			ab.k(Latin1.GetString(data));
		}
		// SHA-256 of the bytes in z as hex into ab
		public static void L(TextBuffer z, TextBuffer ab) {
			ab.k(Hex(Sha256(Latin1.GetBytes(z.n()))));
		}
		private static void SetHeader(ObjectList2 headers, string name, string value) {
			for(int i = 0; i < headers.Count; i++) {
				TextPair header = (TextPair)headers[i];
				if(string.Equals(header.GetName(), name, StringComparison.OrdinalIgnoreCase)) {
					header.SetValue(value);
					return;
				}
			}
			headers.Add(new TextPair(name, value));
		}
		private static void ParseUrl(string url, out string host, out string path) {
			string rest = url ?? "";
			int query = rest.IndexOf('?');
			if(query >= 0) rest = rest.Substring(0, query);
			int scheme = rest.IndexOf("://", StringComparison.Ordinal);
			if(scheme >= 0) rest = rest.Substring(scheme + 3);
			int slash = rest.IndexOf('/');
			host = slash < 0 ? rest : rest.Substring(0, slash);
			path = slash < 0 ? "/" : rest.Substring(slash);
		}
		private static byte[] Sha256(byte[] data) {
			using(SHA256 sha = SHA256.Create()) return sha.ComputeHash(data);
		}
		private static byte[] Hmac(byte[] key, string data) {
			using(HMACSHA256 hmac = new HMACSHA256(key)) return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
		}
		private static string Hex(byte[] data) {
			StringBuilder hex = new StringBuilder();
			foreach(byte b in data) hex.Append(b.ToString("x2"));
			return hex.ToString();
		}
	}
}
