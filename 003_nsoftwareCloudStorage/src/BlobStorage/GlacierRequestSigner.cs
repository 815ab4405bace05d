namespace BlobStorage {
	using System;
	using System.Security.Cryptography;
	using System.Text;
	// AWS Signature Version 4 signer of the Glacier engine: signs a request (method, URL, query
	// parameters, headers, payload hash) with the access key, secret key, region and service, and
	// the hash helpers the engine computes its SHA-256 tree hashes with. A TextBuffer holding raw bytes
	// holds them one byte a char (Latin-1), as ByteSlicer.ToBytes/Tm convert them.
	internal sealed class GlacierRequestSigner {
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private object owner;
		private string accessKey = "";
		private string secretKey = "";
		private string service = "";
		private string lastCanonicalRequest = "";
		private string lastStringToSign = "";
		public GlacierRequestSigner(object owner) {
			this.owner = owner;
		}
		// reset
		public void Reset() {
			accessKey = "";
			secretKey = "";
			service = "";
			lastCanonicalRequest = "";
			lastStringToSign = "";
		}
		// credentials and service name
		public void SetCredentials(string accessKey, string secretKey, string service) {
			this.accessKey = accessKey ?? "";
			this.secretKey = secretKey ?? "";
			this.service = service ?? "";
		}
		// the string to sign of the last request
		public string GetLastStringToSign() {
			return lastStringToSign;
		}
		// the canonical request of the last request
		public string GetLastCanonicalRequest() {
			return lastCanonicalRequest;
		}
		// signs: adds the x-amz-date (and, while signing, host) headers and writes the Authorization value to authorization
		public void Sign(bool z, string method, string region, string url, ObjectList2 queryParams, ObjectList2 headers, string payloadHash, TextBuffer authorization) {
			if(accessKey.Length == 0) throw new MailProtocolException(603, "AccessKey must be specified.");
			if(secretKey.Length == 0) throw new MailProtocolException(603, "SecretKey must be specified.");
			string host, path;
			ParseUrl(url, out host, out path);
			string amzDate = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ", System.Globalization.CultureInfo.InvariantCulture);
			string scope = amzDate.Substring(0, 8) + "/" + region + "/" + service + "/aws4_request";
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
			lastCanonicalRequest = method + "\n" + path + "\n" + string.Join("&", query.ToArray()) + "\n" + canonicalHeaders + "\n" + signedHeaders + "\n" + payloadHash;
			lastStringToSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(Encoding.UTF8.GetBytes(lastCanonicalRequest)));
			byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + secretKey), amzDate.Substring(0, 8));
			key = Hmac(key, region);
			key = Hmac(key, service);
			key = Hmac(key, "aws4_request");
			string signature = Hex(Hmac(key, lastStringToSign));
			authorization.k("AWS4-HMAC-SHA256 Credential=" + accessKey + "/" + scope + ",SignedHeaders=" + signedHeaders + ",Signature=" + signature);
		}
		// URL-encodes a path segment into result
		public static void EncodePathSegment(string segment, TextBuffer result) {
			result.k(Uri.EscapeDataString(segment ?? ""));
		}
		// SHA-256 of the bytes in data, as bytes, into result
		public static void Sha256Bytes(TextBuffer data, TextBuffer result) {
			result.k(Latin1.GetString(Sha256(Latin1.GetBytes(data.n()))));
		}
		// the bytes in data as lower-case hex into result
		public static void ToHex(TextBuffer data, TextBuffer result) {
			result.k(Hex(Latin1.GetBytes(data.n())));
		}
		// hex in source back to bytes into result
		public static void FromHex(TextBuffer source, TextBuffer result) {
			string hex = source.n();
			byte[] data = new byte[hex.Length / 2];
			for(int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			result.k(Latin1.GetString(data));
		}
		// SHA-256 of the bytes in data as hex into result
		public static void Sha256Hex(TextBuffer data, TextBuffer result) {
			result.k(Hex(Sha256(Latin1.GetBytes(data.n()))));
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
