using System;

namespace BlobStorage {
	internal sealed partial class CertificateBuilder {
#if STUB_COPY
		public static string LastError;
#endif
public static bool ValidatePuttyKey(string text, System.Collections.Hashtable headers, System.Collections.Hashtable keyData)
{
    int pos = 0;
    int length = text.Length;
    string[] line = new String[] { "" };
    while (pos < length)
    {
        pos = z(text, pos, line);
        line[0] = line[0].Trim();
        if (line[0].Contains(":"))
        {
            int colon = line[0].IndexOf(":", StringComparison.Ordinal);
            string name = ByteSlicer.Slice(line[0], 0, colon).Trim();
            string value = ByteSlicer.SubstringFrom(line[0], colon + 1).Trim();
            ThreadUtil.i(headers, name,value);
            if (name.Equals("Public-Lines"))
            {
                int publicLineCount = int.Parse(value);
                string publicData = "";
                for (int i = 0; i < publicLineCount; i++)
                {
                    pos = z(text, pos, line);
                    line[0] = line[0].Trim();
                    publicData += line[0];
                }
                ThreadUtil.i(keyData, "Public",publicData);
            }
            if (name.Equals("Private-Lines"))
            {
                int privateLineCount = int.Parse(value);
                string privateData = "";
                for (int i = 0; i < privateLineCount; i++)
                {
                    pos = z(text, pos, line);
                    line[0] = line[0].Trim();
                    privateData += line[0];
                }
                ThreadUtil.i(keyData, "Private",privateData);
            }
        }
    }
    if (headers.ContainsKey("PuTTY-User-Key-File-3"))
    {
        if (!headers.ContainsKey("Encryption") ||
            !headers.ContainsKey("Comment") ||
            !headers.ContainsKey("Public-Lines") ||
            !headers.ContainsKey("Private-Lines") ||
            !headers.ContainsKey("Private-MAC")
        ) return false;
        string keyType = (string)ThreadUtil.m(headers, "PuTTY-User-Key-File-3");
        if (
            !keyType.Equals("ssh-rsa") && !keyType.Equals("ssh-dsa") && !keyType.Equals("ssh-dss") && !keyType.Equals("ssh-ed25519") && !keyType.Equals("ssh-ed448")
            && !keyType.Equals("ecdsa-sha2-nistp256") && !keyType.Equals("ecdsa-sha2-nistp384") && !keyType.Equals("ecdsa-sha2-nistp521")
        ) return false;
        string encryption = (string)ThreadUtil.m(headers, "Encryption");
        if (encryption.Equals("aes256-cbc"))
        {
            return headers.ContainsKey("Key-Derivation") &&
                headers.ContainsKey("Argon2-Memory") &&
                headers.ContainsKey("Argon2-Passes") &&
                headers.ContainsKey("Argon2-Parallelism") &&
                headers.ContainsKey("Argon2-Salt");
        }
        else if (encryption.Equals("none"))
        {
            return true;
        }
    }
    else if (headers.ContainsKey("PuTTY-User-Key-File-1") ||
        headers.ContainsKey("PuTTY-User-Key-File-2"))
    {
        if (
            !headers.ContainsKey("Encryption") ||
            !headers.ContainsKey("Comment") ||
            !headers.ContainsKey("Public-Lines") ||
            !headers.ContainsKey("Private-Lines") ||
            !headers.ContainsKey("Private-MAC")
        ) return false;
        string keyType = headers.ContainsKey("PuTTY-User-Key-File-1") ? (string)ThreadUtil.m(headers, "PuTTY-User-Key-File-1") : (string)ThreadUtil.m(headers, "PuTTY-User-Key-File-2");
        if (!keyType.Equals("ssh-rsa") && !keyType.Equals("ssh-dsa") && !keyType.Equals("ssh-dss") && !keyType.Equals("ssh-ed25519") && !keyType.Equals("ssh-ed448")
            && !keyType.Equals("ecdsa-sha2-nistp256") && !keyType.Equals("ecdsa-sha2-nistp384") && !keyType.Equals("ecdsa-sha2-nistp521")) return false;
        string encryption = (string)ThreadUtil.m(headers, "Encryption");
        if (encryption.Equals("aes256-cbc") || encryption.Equals("none")) return true;
    }
    return false;
}

		public static void ParseInput(KeyStore store, byte[] data, string password) {
			ParseInputData(store, data, password, null, null, null);
		}

		public static void ParseInputData(KeyStore store, byte[] data, string password, TextBuffer3 log, bool[] fromFile, int[] format) {
			store.Reset();
			bool isRawData = true;
			if (fromFile != null) fromFile[0] = false;
			if (format != null) format[0] = 0;
			if (data.Length < 1024) {
				string path = ByteSlicer.GetDefaultString(data);
				if (new FileInfoHelper(path).e()) {
					if (log != null) log.a("Input data is in file format.\r\n");
					data = Rp(path);
					if (fromFile != null) fromFile[0] = true;
					isRawData = false;
				}
			}
			string text = ByteSlicer.GetDefaultString(data);
			ObjectList certificates = new ObjectList();
			ObjectList keys = new ObjectList();
			ObjectList tags = new ObjectList();
			ObjectList headers = new ObjectList();
			ObjectList bodies = new ObjectList();
			if (T(text, tags, headers, bodies)) {
				if (log != null) log.a("Parsed PEM input data successfully.\r\n");
				Certificate2 certificate = null;
				AsymmetricKeyPair privateKey = null;
				for (int i = 0; i < tags.Count; i++) {
					AsymmetricKeyPair key = new AsymmetricKeyPair();
					string tag = (string)tags[i];
					System.Collections.Hashtable tagHeaders = (System.Collections.Hashtable)headers[i];
					byte[] body = (byte[])bodies[i];
					if (log != null) log.a("current tag: " + tag + "\r\n");
					if (tag.Equals("PKCS7")) {
						DsaEntry pkcs7 = new DsaEntry();
						pkcs7.x(body);
						if (format != null) format[0] = isRawData ? 12 : 11;
						StoreEntry2 entry = new StoreEntry2();
						entry.dsaEntry = pkcs7;
						entry.rawData = data;
						store.AddEntry(entry);
					} else if (tag.Equals("CERTIFICATE")) {
						Certificate2 cert = new Certificate2(body);
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.certificate = cert;
						entry.rawData = ByteSlicer.ToPem(body, "CERTIFICATE");
						store.AddEntry(entry);
						certificate = cert;
					} else if (tag.Equals("SSH2 ENCRYPTED PRIVATE KEY")) {
						y(key, body, password);
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.key = key;
						entry.rawData = StringUtil.Pd(RU(key));
						store.AddEntry(entry);
					} else if (tag.Equals("SSH2 PUBLIC KEY")) {
						YQ(key, body);
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.key = key;
						entry.rawData = StringUtil.Pd(RU(key));
						entry.key.SetComment(StringUtil.Base64Encode(body));
						store.AddEntry(entry);
					} else if (tag.Equals("OPENSSH PRIVATE KEY")) {
						m(key, body, password);
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.key = key;
						entry.rawData = StringUtil.Pd(RU(key));
						store.AddEntry(entry);
					} else if (tag.Equals("ENCRYPTED PRIVATE KEY") || tag.Equals("PRIVATE KEY")) {
						P(key, body, false, tag.Equals("ENCRYPTED PRIVATE KEY"), password);
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.key = key;
						entry.rawData = StringUtil.Pd(RU(key));
						store.AddEntry(entry);
						privateKey = key;
					} else if (tag.Equals("PUBLIC KEY")) {
						Yc(key, ByteSlicer.GetDefaultString(ByteSlicer.ToPem(body, "PUBLIC KEY")));
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.key = key;
						entry.rawData = StringUtil.Pd(RU(key));
						entry.key.SetComment(StringUtil.Base64Encode(body));
						store.AddEntry(entry);
					} else {
						string cipherName = null;
						byte[] iv = null;
						if (tagHeaders != null && ThreadUtil.m(tagHeaders ,"DEK-Info") != null) {
							string[] dekInfo = StringUtil.SplitAt((string)ThreadUtil.m(tagHeaders,"DEK-Info"), ",", true);
							cipherName = dekInfo[0];
							iv = StringUtil.Decode(8, ByteSlicer.GetDefaultBytes(dekInfo[1]));
						}
						if (tag.Equals("RSA PRIVATE KEY")) {
							body = DecryptKeyBlob(body, password, cipherName, iv, false);
							J(key, 1, body);
							if (format != null) format[0] = isRawData ? 7 : 6;
							StoreEntry2 entry = new StoreEntry2();
							entry.key = key;
							entry.rawData = StringUtil.Pd(RU(key));
							store.AddEntry(entry);
							privateKey = key;
						} else if (tag.Equals("DSA PRIVATE KEY")) {
							body = DecryptKeyBlob(body, password, cipherName, iv, false);
							J(key, 2, body);
							if (format != null) format[0] = isRawData ? 7 : 6;
							StoreEntry2 entry = new StoreEntry2();
							entry.key = key;
							entry.rawData = StringUtil.Pd(RU(key));
							store.AddEntry(entry);
							privateKey = key;
						} else if (tag.Equals("EC PRIVATE KEY")) {
							body = DecryptKeyBlob(body, password, cipherName, iv, false);
							J(key, 3, body);
							if (format != null) format[0] = isRawData ? 7 : 6;
							StoreEntry2 entry = new StoreEntry2();
							entry.key = key;
							entry.rawData = StringUtil.Pd(RU(key));
							store.AddEntry(entry);
							privateKey = key;
						} else if (tag.Equals("RSA PUBLIC KEY")) {
							Yc(key, ByteSlicer.GetDefaultString(ByteSlicer.ToPem(body, "RSA PUBLIC KEY")));
							if (format != null) format[0] = isRawData ? 7 : 6;
							StoreEntry2 entry = new StoreEntry2();
							entry.key = key;
							entry.rawData = StringUtil.Pd(RU(key));
							entry.key.SetComment(StringUtil.Base64Encode(body));
							store.AddEntry(entry);
						} else if (tag.Equals("DSA PUBLIC KEY")) {
							Yc(key, ByteSlicer.GetDefaultString(ByteSlicer.ToPem(body, "DSA PUBLIC KEY")));
							if (format != null) format[0] = isRawData ? 7 : 6;
							StoreEntry2 entry = new StoreEntry2();
							entry.key = key;
							entry.rawData = StringUtil.Pd(RU(key));
							entry.key.SetComment(StringUtil.Base64Encode(body));
							store.AddEntry(entry);
						} else if (tag.Equals("EC PUBLIC KEY")) {
							Yc(key, ByteSlicer.GetDefaultString(ByteSlicer.ToPem(body, "EC PUBLIC KEY")));
							if (format != null) format[0] = isRawData ? 7 : 6;
							StoreEntry2 entry = new StoreEntry2();
							entry.key = key;
							entry.rawData = StringUtil.Pd(RU(key));
							entry.key.SetComment(StringUtil.Base64Encode(body));
							store.AddEntry(entry);
						} else if (tag.Equals("SECURITY KEY")) {
							EcdsaEntry securityKey = new EcdsaEntry();
							securityKey.f(text, password);
							if (format != null) format[0] = 20;
							StoreEntry2 entry = new StoreEntry2();
							entry.ecdsaEntry = securityKey;
							entry.rawData = data;
							store.AddEntry(entry);
						} else if (log != null) {
							log.a("Unknown PEM tag " + "(" + tag + ") was ignored.\r\n");
						}
					}
				}
				if (tags.Count == 2 && certificate != null && privateKey != null) {
					byte[] pfxData = BuildPkcs12Container(certificate.M.K, password, privateKey, null);
					ParseInput(store, pfxData, password);
					if (format != null) format[0] = isRawData ? 7 : 6;
				} else if (certificate != null && privateKey != null) {
					if (store.LinkPrivateKeys()) if (format != null) format[0] = isRawData ? 7 : 6;
				}
			} else {
				if (IsBase64String(text)) data = StringUtil.FromBase64(text);
				if (SignatureWriter.aK(data, true)) {
					try {
						Pkcs12Archive2 pfx = new Pkcs12Archive2();
						pfx.Load(data, password);
						if (format != null) format[0] = isRawData ? 3 : 2;
						StoreEntry2 entry = new StoreEntry2();
						entry.pkcs12 = pfx;
						entry.rawData = data;
						store.AddEntry(entry);
						if (log != null) log.a("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
						return;
					} catch (System.Exception ex) {
						if (log != null) log.a("Parsing ASN.1 input data as PFX certificate failed: " + MailException.DescribeError(ex) + "\r\n");
						if (ex is MailException && ((MailException)ex).GetCode() == 500) {
							if (format != null) format[0] = isRawData ? 3 : 2;
							return;
						}
					}
					try {
						Certificate2 cert = new Certificate2(data);
						if (format != null) format[0] = isRawData ? 7 : 6;
						StoreEntry2 entry = new StoreEntry2();
						entry.certificate = cert;
						entry.rawData = ByteSlicer.ToPem(data, "CERTIFICATE");
						store.AddEntry(entry);
						if (log != null) log.a("Successfully parsed ASN.1 input data as X509 certificate.\r\n");
						return;
					} catch (System.Exception ex) {
						if (log != null) log.a("Parsing ASN.1 input data as X509 certificate failed: " + MailException.DescribeError(ex) + "\r\n");
					}
					try {
						DsaEntry pkcs7 = new DsaEntry();
						pkcs7.x(data);
						if (format != null) format[0] = isRawData ? 12 : 11;
						StoreEntry2 entry = new StoreEntry2();
						entry.dsaEntry = pkcs7;
						entry.rawData = data;
						store.AddEntry(entry);
						if (log != null) log.a("Successfully parsed ASN.1 input data as P7B certificate.\r\n");
						return;
					} catch (System.Exception ex) {
						if (log != null) log.a("Parsing ASN.1 input data as P7B certificate failed: " + MailException.DescribeError(ex) + "\r\n");
					}
					try {
						BcfksData bcfks = new BcfksData();
						bcfks.d(data, password);
						if (format != null) format[0] = isRawData ? 22 : 21;
						StoreEntry2 entry = new StoreEntry2();
						entry.trustEntry = bcfks;
						entry.rawData = data;
						store.AddEntry(entry);
						if (log != null) log.a("Successfully parsed ASN.1 input data as PFX certificate.\r\n");
						return;
					} catch (System.Exception ex) {
						if (log != null) log.a("Parsing ASN.1 input data as BCFKS certificate failed: " + MailException.DescribeError(ex) + "\r\n");
					}
				}
				try {
					E(text, certificates, keys);
					if (format != null) format[0] = isRawData ? 17 : 16;
					for (int i = 0; i < certificates.Count; i++) {
						StoreEntry2 entry = new StoreEntry2();
						entry.certificate = (Certificate2)certificates[i];
						entry.rawData = ByteSlicer.ToPem(entry.certificate.B(), "CERTIFICATE");
						store.AddEntry(entry);
					}
					for (int i = 0; i < keys.Count; i++) {
						StoreEntry2 entry = new StoreEntry2();
						entry.key = (AsymmetricKeyPair)keys[i];
						entry.rawData = StringUtil.Pd(RU(entry.key));
						store.AddEntry(entry);
					}
					if (log != null) log.a("Successfully parsed ASCII input data as XML.\r\n");
					return;
				} catch (System.Exception ex) {
					if (log != null) log.a("Parsing input data as XML failed: " + MailException.DescribeError(ex) + "\r\n");
				}
				try {
					AsymmetricKeyPair key = new AsymmetricKeyPair();
					r(key, text, password);
					if (format != null) format[0] = isRawData ? 15 : 14;
					StoreEntry2 entry = new StoreEntry2();
					entry.key = key;
					entry.rawData = StringUtil.Pd(RU(key));
					store.AddEntry(entry);
					if (log != null) log.a("Successfully parsed ASCII input data as PPK.\r\n");
					return;
				} catch (System.Exception ex) {
					if (log != null) log.a("Parsing input data as PPK failed: " + MailException.DescribeError(ex) + "\r\n");
					if (MailException.DescribeError(ex).Equals(LastError)) {
						if (format != null) format[0] = isRawData ? 15 : 14;
						if (log != null) log.a("Parsing PPK failed: " + LastError + "\r\n");
						return;
					}
				}
				try {
					AsymmetricKeyPair key = new AsymmetricKeyPair();
					Yw(key, text);
					if (format != null) format[0] = isRawData ? 19 : 18;
					StoreEntry2 entry = new StoreEntry2();
					entry.key = key;
					entry.rawData = StringUtil.Pd(RU(key));
					store.AddEntry(entry);
					if (log != null) log.a("Successfully parsed ASCII input data as JWK.\r\n");
					return;
				} catch (System.Exception ex) {
					if (log != null) log.a("Parsing input data as JWK failed: " + MailException.DescribeError(ex) + "\r\n");
				}
				try {
					string[] lines = new string[] {
						text
					};
					if (text.StartsWith("ssh-", StringComparison.Ordinal) && (text.Contains("\n") || text.Contains("\r"))) {
						text = text.Replace("\r\n", "\n").Replace("\r", "\n");
						lines = StringUtil.SplitParts(text, "\n", true, false);
					}
					for (int i = 0; i < lines.Length; i++) {
						text = lines[i];
						AsymmetricKeyPair key = new AsymmetricKeyPair();
						Yd(key, text);
						if (format != null) format[0] = isRawData ? 10 : 13;
						StoreEntry2 entry = new StoreEntry2();
						entry.key = key;
						entry.rawData = StringUtil.Pd(RU(key));
						string[] parts = StringUtil.SplitParts(text, " ", true, false);
						if (parts.Length >= 2) entry.key.SetComment(StringUtil.Pd(parts[1]));
						store.AddEntry(entry);
						if (log != null) log.a("Successfully parsed ASCII input data as OpenSSH public key.\r\n");
					}
					return;
				} catch (System.Exception ex) {
					if (log != null) log.a("Parsing input data as OpenSSH public key failed: " + MailException.DescribeError(ex) + "\r\n");
				}
				try {
					AsymmetricKeyPair key = new AsymmetricKeyPair();
					YQ(key, data);
					if (format != null) format[0] = isRawData ? 10 : 13;
					StoreEntry2 entry = new StoreEntry2();
					entry.key = key;
					entry.rawData = StringUtil.Pd(RU(key));
					store.AddEntry(entry);
					if (log != null) log.a("Successfully parsed ASCII input data as SSH public key without header.\r\n");
					return;
				} catch (System.Exception ex) {
					if (log != null) log.a("Parsing input data as SSH public key without header failed: " + MailException.DescribeError(ex) + "\r\n");
				}
				if (log != null) log.a("All attempts to parse the input data failed.\n");
			}
		}

		public static bool IsBase64String(string text) {
			int pos = 0;
			int length = text.Length;
			char c = ' ';
			pos = bY(text, pos);
			if (pos >= length) return false;
			int count = 0;
			while (true) {
				while (pos < length) {
					c = text[pos];
					if (c == 43 || c == 47 || (c >= 48 && c <= 57) || (c >= 97 && c <= 122) || (c >= 65 && c <= 90)) {
						pos++;
						count++;
					} else {
						break;
					}
				}
				if (pos >= length) {
					break;
				}
				if (c == 32 || c == 9 || c == 13 || c == 10) {
					while (pos < length && ((c = text[pos]) == 32 || c == 9 || c == 13 || c == 10)) {
						pos++;
					}
					if (pos >= length) {
						break;
					}
				} else {
					if (c == 61) {
						pos++;
						count++;
						if (pos < length && text[pos] == 61) {
							pos++;
							count++;
						}
						break;
					}
					return false;
				}
			}
			pos = bY(text, pos);
			return pos >= length && count > 0 && count % 4 == 0;
		}

		public static string GetFormatName(int format) {
			switch (format) {
				case 0:
					return ("User");
				case 1:
					return ("Machine");
				case 2:
				case 3:
					return ("PFX");
				case 4:
				case 5:
					return ("JKS");
				case 6:
				case 7:
					return ("PEM");
				case 8:
				case 9:
					return ("Public Key");
				case 11:
				case 12:
					return ("P7B");
				case 10:
				case 13:
					return ("SSH Public Key");
				case 14:
				case 15:
					return ("PPK");
				case 16:
				case 17:
					return ("XML");
				case 18:
				case 19:
					return ("JWK");
				case 21:
				case 22:
					return ("BCFKS");
				case 99:
					return ("Auto");
			}
			return ("Unknown");
		}

		public static string[] SplitCertificates(string text) {
			StringList parts = new StringList();
			int start = 0;
			int index = 0;
			while (true) {
				index = text.IndexOf("-----BEGIN CERTIFICATE-----", index, StringComparison.Ordinal);
				if (index > start) {
					parts.AddText(ByteSlicer.Slice(text, start, index));
					start = index;
				} else if (index < 0) {
					if (start >= 0) {
						parts.AddText(ByteSlicer.SubstringFrom(text, start));
					}
					break;
				}
				index++;
			}
			return parts.ToArray();
		}

#if STUB_COPY
		private static System.Threading.Tasks.Task<byte[]> DownloadBytesAsync(string url, ObjectList headers, byte[] body) {
			DownloadState state = new DownloadState();
			state.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<byte[]>.Create();
			state.Url = url;
			state.Headers = headers;
			state.Body = body;
			state.State = -1;
			state.Builder.Start<DownloadState>(ref state);
			return state.Builder.Task;
		}
#endif

		public static uint VerifyCertificateChain(CertificateHandle2 certificate, ObjectList chain, string trustedCerts, string purpose, int options, string serverName, string allowedSignatures, string[] errors, string[] messages, int revocationFlags) {
			return (VerifyChainCore(certificate, chain, trustedCerts, "", purpose, options, serverName, allowedSignatures, errors, messages, revocationFlags, true));
		}

#if STUB_COPY
		public static System.Threading.Tasks.Task<uint> VerifyCertificateChainAsync(CertificateHandle2 certificate, ObjectList chain, string trustedCerts, string purpose, int options, string serverName, string allowedSignatures, string[] errors, string[] messages, int revocationFlags) {
			ChainStatusState state = new ChainStatusState();
			state.Builder = new System.Runtime.CompilerServices.AsyncTaskMethodBuilder<uint>();
			state.Certificate = certificate;
			state.Chain = chain;
			state.Policy = trustedCerts;
			state.ServerName = purpose;
			state.Options = options;
			state.Purpose = serverName;
			state.Hostname = allowedSignatures;
			state.Roots = errors;
			state.Extras = messages;
			state.Flags = revocationFlags;
			state.State = -1;
			state.Builder.Start<ChainStatusState>(ref state);
			return state.Builder.Task;
		}
#endif

		public static uint VerifyChainCore(CertificateHandle2 certificate, ObjectList chain, string trustedCerts, string excludedRoots, string purpose, int options, string serverName, string allowedSignatures, string[] errors, string[] messages, int revocationFlags, bool searchMachineStore) {
			uint result = HostNameMatcher.Ok;
			messages[0] = "OK";
			if ((options & 1) == 0) {
				int validity = certificate.Bl();
				if (validity != 0) {
					messages[0] = "A required certificate is not within its validity period.";
					result = HostNameMatcher.NotTimeValid;
				}
			}
			string chainText = "";
			bool skipRoot = false;
			if (chain.Count > 0 && !StringUtil.IsNullOrEmpty(excludedRoots)) {
				string[] rootNames = StringUtil.SplitText(excludedRoots, ",");
				CertificateHandle2 rootCert = new CertificateHandle2(9, (string)chain[chain.Count - 1], "", "*");
				for (int i = 0; i < rootNames.Length; i++) {
					if (rootCert.cA().Equals(rootNames[i])) {
						skipRoot = true;
						break;
					}
				}
			}
			for (int i = 0; i < chain.Count; i++) {
				if (i == chain.Count - 1 & skipRoot) {
					break;
				}
				if (chainText.Length > 0) {
					chainText += "\r\n";
				}
				chainText += (string)chain[i];
			}
			try {
				CertificateChainChecker checker = new CertificateChainChecker();
				checker.SetSearchMachineStore(searchMachineStore);
				CertificateHandle2 chainCert = certificate;
				if (chain.Count > 1 && chainText.Length > 0) {
					chainCert = new CertificateHandle2(9, chainText, "", certificate.Bk());
				}
				if (result == HostNameMatcher.Ok) {
					if (!StringUtil.IsNullOrEmpty(trustedCerts)) {
						string[] trusted = SplitCertificates(trustedCerts);
						ObjectList trustedList = new ObjectList();
						for (int i = 0; i < trusted.Length; i++) {
							CertificateHandle2 trustedCert = new CertificateHandle2(7, trusted[i], "", "*");
							trustedList.Add(trustedCert);
						}
						checker.SetCertList(trustedList);
					}
					if (checker.CheckChainWithFlags(chainCert, purpose, options) != 0) {
						result = HostNameMatcher.Untrusted;
						messages[0] = "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
					}
					try {
						if ((revocationFlags & 4) != 0 || (revocationFlags & 8) != 0) {
							bool requireOcsp = ((revocationFlags & 8) != 0);
							CheckOcsp(certificate, chainCert, chain, trustedCerts, requireOcsp);
						}
						if ((revocationFlags & 1) != 0 || (revocationFlags & 2) != 0) {
							bool requireCrl = ((revocationFlags & 2) != 0);
							CheckRevocationList(certificate, 0, chainCert, chain, trustedCerts, requireCrl);
							for (int i = 1; i < chain.Count; i++) {
								CertificateHandle2 chainEntry = new CertificateHandle2(9, (string)chain[i], "", "*");
								CheckRevocationList(chainEntry, i, chainCert, chain, trustedCerts, false);
							}
							if (!StringUtil.IsNullOrEmpty(trustedCerts)) {
								string[] trustedParts = SplitCertificates(trustedCerts);
								for (int i = 1; i < trustedParts.Length; i++) {
									CertificateHandle2 trustedEntry = new CertificateHandle2(9, trustedParts[i], "", "*");
									CheckRevocationList(trustedEntry, i, chainCert, chain, trustedCerts, false);
								}
							}
						}
					} catch (MailException ex) {
						result = (uint)ex.GetCode();
						messages[0] = ex.GetMessage();
					}
				}
			} catch (Exception ex) {
				errors[0] = "Error verifying certificate chain: " + MailException.DescribeError(ex);
				result = 275;
			}
			if ((result == HostNameMatcher.Ok) && (!StringUtil.IsNullOrEmpty(serverName) && (!HostNameMatcher.MatchesSubject(certificate.Bk(), serverName) && !HostNameMatcher.MatchesAltNames(certificate.BA(), serverName)))) {
				result = 275;
				messages[0] = "Server name does not match server certificate";
			}
			if (!StringUtil.IsNullOrEmpty(allowedSignatures) && certificate != null && (object)certificate.cI() != null) {
				string signatureName = certificate.cI().Trim();
				bool supported = true;
				if (StringUtil.Xd(signatureName, "sha1RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha1", "rsa");
				} else if (StringUtil.Xd(signatureName, "DATA_STRUCTURE")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha1", "dsa");
				} else if (StringUtil.Xd(signatureName, "dsa-with-sha256")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha256", "dsa");
				} else if (StringUtil.Xd(signatureName, "RSA_MD5")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "md5", "rsa");
				} else if (StringUtil.Xd(signatureName, "RSA_MD5RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "md5", "rsa");
				} else if (StringUtil.Xd(signatureName, "RSA_SHA1RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha1", "rsa");
				} else if (StringUtil.Xd(signatureName, "RSA_SHA256RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha256", "rsa");
				} else if (StringUtil.Xd(signatureName, "RSA_SHA384RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha384", "rsa");
				} else if (StringUtil.Xd(signatureName, "RSA_SHA512RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha512", "rsa");
				} else if (StringUtil.Xd(signatureName, "RSA_SHA224RSA")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha224", "rsa");
				} else if (StringUtil.Xd(signatureName, "ECDSA_SHA1")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha1", "ecdsa");
				} else if (StringUtil.Xd(signatureName, "ECDSA_SHA224")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha224", "ecdsa");
				} else if (StringUtil.Xd(signatureName, "ECDSA_SHA256")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha256", "ecdsa");
				} else if (StringUtil.Xd(signatureName, "ECDSA_SHA384")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha384", "ecdsa");
				} else if (StringUtil.Xd(signatureName, "ECDSA_SHA512")) {
					supported = MatchesSignatureAlgorithm(allowedSignatures, "sha512", "ecdsa");
				} else {
					messages[0] = "Unrecognized server certificate signature algorithm (" + signatureName + ").";
					return (280);
				}
				if (!supported) {
					messages[0] = "Unsupported certificate signature algorithm (" + signatureName + "). Supported signature algorithms: " + allowedSignatures;
					return (280);
				}
			}
			return (result);
		}

#if STUB_COPY
		public static System.Threading.Tasks.Task<uint> VerifyChainCoreAsync(CertificateHandle2 certificate, ObjectList chain, string trustedCerts, string excludedRoots, string purpose, int options, string serverName, string allowedSignatures, string[] errors, string[] messages, int revocationFlags, bool searchMachineStore) {
			ChainValidationState state = new ChainValidationState();
			state.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<uint>.Create();
			state.Certificate = certificate;
			state.Chain = chain;
			state.ServerName = trustedCerts;
			state.Policy = excludedRoots;
			state.Purpose = purpose;
			state.Options = options;
			state.Hostname = serverName;
			state.SignatureAlgorithm = allowedSignatures;
			state.Errors = errors;
			state.Messages = messages;
			state.Flags = revocationFlags;
			state.checkRevocation = searchMachineStore;
			state.State = -1;
			state.Builder.Start<ChainValidationState>(ref state);
			return state.Builder.Task;
		}
#endif
		public static bool CheckRevocationList(CertificateHandle2 certificate, int chainIndex, CertificateHandle2 chainCert, ObjectList chain, string trustedCerts, bool required) {
			ObjectList crlUrls = certificate.BG();
			if (crlUrls.Count == 0) {
				if (required) throw new MailException(280, "CRL check failed: CRL is not supported by the certificate.");
				return false;
			}
			for (int i = 0; i < crlUrls.Count; i++) {
				string url = ((string)crlUrls[i]).Trim();
				if (!url.StartsWith("http://", StringComparison.Ordinal) && !url.StartsWith("https://", StringComparison.Ordinal)) {
					continue;
				}
				CrlInfo crl = new CrlInfo();
  byte[] crlData = TaskHelper.H<byte[]>(DownloadBytesAsync(url, null, null));
				if (crlData == null || crlData.Length == 0) {
					if (required) throw new MailException(280, "Failed to get a valid response from the CRL server: " + url);
					return false;
				}
				crl.o(crlData);
				CertificateHandle2 issuer = null;
				if (chain.Count > 1) {
					CertificateHandle2[] chainCerts = chainCert.BN();
					for (int k = chainIndex; k < chainCerts.Length; k++) {
						CertificateHandle2 candidate = chainCerts[k];
						string issuerName = NormalizeDistinguishedName(candidate.Bk());
						if (crl.a.Equals(issuerName)) {
							issuer = new CertificateHandle2(7, candidate.Bc(), "", "*");
							break;
						}
					}
				}
				if (issuer == null && !StringUtil.IsNullOrEmpty(trustedCerts)) {
					string[] trusted = SplitCertificates(trustedCerts);
					for (int k = 0; k < trusted.Length; k++) {
						CertificateHandle2 candidate = new CertificateHandle2(7, trusted[k], "", "*");
						string candidateName = NormalizeDistinguishedName(candidate.Bk());
						if (crl.a.Equals(candidateName)) {
							issuer = candidate;
							break;
						}
					}
				}
				if (issuer == null) {
					if (required) throw new MailException(280, "CRL check failed: the CRL issuer certificate was not found: " + url);
					return false;
				}
				if (!VerifySignatureData(crl.ftd, crl.M, crl.K, issuer)) {
					throw new MailException(280, "Server CRL cert signature mismatched.");
				}
				if (crl.t.Count == 0) {
					continue;
				}
				byte[] serial = StringUtil.SerialToBytes(certificate.cE());
				for (int k = 0; k < crl.t.Count; k++) {
					if (Yz((byte[])crl.t[k], serial)) {
						throw new MailException(280, "The certificate was revoked. The revocation date is: " + crl.p[k]?.ToString());
					}
				}
			}
			return true;
		}

#if STUB_COPY
		public static System.Threading.Tasks.Task<bool> CheckRevocationListAsync(CertificateHandle2 certificate, int chainIndex, CertificateHandle2 chainCert, ObjectList chain, string trustedCerts, bool required) {
			CheckRevocationState state = new CheckRevocationState();
			state.Builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
			state.Certificate = certificate;
			state.Index = chainIndex;
			state.issuerCertificate = chainCert;
			state.Crls = chain;
			state.IssuerUrl = trustedCerts;
			state.requireCrl = required;
			state.State = -1;
			state.Builder.Start<CheckRevocationState>(ref state);
			return state.Builder.Task;
		}
#endif
	}
}
