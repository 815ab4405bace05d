using System;
using System.Collections;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// The key formats CertificateHelper's store reader (ParseInputData) reads, on SigningKey: PEM and
	/// PKCS#1/PKCS#8 keys (plain or encrypted the OpenSSL way), SSH, OpenSSH, PuTTY (v2, MAC checked), JWK
	/// and XML keys, and a certificate joined to its key as PKCS#12.
	/// </summary>
	internal sealed partial class CertificateHelper
	{
		// ---- the key formats the store reader (ParseInputData) reads, on SigningKey

		// a PuTTY key file that is valid but cannot be opened (PPK version 3 needs Argon2)
		private static readonly string CachedProvider = CertificateBuilder.CertStoreErrorMessage.Replace(" in FIPS compliance mode", "");

		// the line of text at position in line[0]; the position after it
		private static int ReadLine(string text, int position, string[] line)
		{
			int end = text.IndexOf('\n', position);
			if (end < 0) end = text.Length;
			line[0] = text.Substring(position, end - position).TrimEnd('\r');
			return end < text.Length ? end + 1 : end;
		}

		private static int SkipWhitespace(string text, int position)
		{
			while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
			return position;
		}

		// the key as PEM text (PKCS#8 PRIVATE KEY, or PUBLIC KEY)
		private static string ExportKeyText(SigningKey key)
		{
			return key.ExportPem();
		}

		private static void ParsePublicKey(SigningKey key, string text)
		{
			aX(key, text);
		}

		// a PKCS#1 / SEC1 private key: 1 RSA, 2 DSA, 3 EC
		private static void ParsePrivateKey(SigningKey key, int type, byte[] body)
		{
			key.LoadTypedPrivateKey(type, body);
		}

		private static void ParsePkcs8Key(SigningKey key, byte[] body, bool publicOnly, bool encrypted, string password)
		{
			if (encrypted) key.LoadEncryptedPrivateKeyInfo(body, password);
			else key.LoadDer(body);
		}

		private static void ParseSsh2PublicKey(SigningKey key, byte[] blob)
		{
			key.LoadSshPublicKey(blob);
		}

		// an SSH2 (RFC 4716 / ssh.com) encrypted private key
		private static void ParseSsh2PrivateKey(SigningKey key, byte[] body, string password)
		{
			throw new MailProtocolException(271, "Cannot open certificate store: SSH2 encrypted private keys are not supported.");
		}

		private static void ParseOpenSshPrivateKey(SigningKey key, byte[] body, string password)
		{
			key.LoadOpenSshPrivateKey(body);
		}

		// an OpenSSH public key line: type, base64 blob, comment
		private static void ParseOpenSshPublicKey(SigningKey key, string line)
		{
			string[] parts = line.Trim().Split(' ');
			if (parts.Length < 2 || !parts[0].StartsWith("ssh-", StringComparison.Ordinal) && !parts[0].StartsWith("ecdsa-", StringComparison.Ordinal))
			{
				throw new MailProtocolException(500, "Not an OpenSSH public key.");
			}
			key.LoadSshPublicKey(Convert.FromBase64String(parts[1]));
		}

		private static void ParseJwk(SigningKey key, string text)
		{
			key.LoadJwk(text);
		}

		// the certificates (X509Certificate elements) and keys (RSAKeyValue, DSAKeyValue) of XML text
		private static void ParseXml(string text, ObjectList2 certificates, ObjectList2 keys)
		{
			int found = 0;
			foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, "<X509Certificate>([^<]*)</X509Certificate>"))
			{
				certificates.Add(new X509CertificateData(Convert.FromBase64String(match.Groups[1].Value.Trim())));
				found++;
			}
			foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, "<(RSA|DSA)KeyValue>.*?</(RSA|DSA)KeyValue>", System.Text.RegularExpressions.RegexOptions.Singleline))
			{
				SigningKey key = new SigningKey();
				key.LoadXmlKey(match.Value);
				keys.Add(key);
				found++;
			}
			if (found == 0) throw new MailProtocolException(500, "No XML certificate or key found.");
		}

		// a PuTTY private key file (version 2, not encrypted or aes256-cbc), its MAC checked
		private static void ParsePuttyKey(SigningKey key, string text, string password)
		{
			Hashtable headers = new Hashtable();
			Hashtable blocks = new Hashtable();
			if (!IsValidPuttyKey(text, headers, blocks)) throw new MailProtocolException(500, "Not a PuTTY key file.");
			if (headers.ContainsKey("PuTTY-User-Key-File-3")) throw new MailProtocolException(271, CachedProvider);
			string algorithm = (string)(headers["PuTTY-User-Key-File-2"] ?? headers["PuTTY-User-Key-File-1"]);
			string encryption = (string)headers["Encryption"];
			string comment = (string)headers["Comment"] ?? "";
			byte[] publicBlob = Convert.FromBase64String((string)blocks["Public"] ?? "");
			byte[] privateBlob = Convert.FromBase64String((string)blocks["Private"] ?? "");
			if (encryption.Equals("aes256-cbc"))
			{
				// the key: SHA-1 of (0,0,0,0 | passphrase) then of (0,0,0,1 | passphrase), 32 bytes; zero IV
				byte[] passphrase = System.Text.Encoding.UTF8.GetBytes(password ?? "");
				byte[] keyBytes = new byte[40];
				using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
				{
					for (int i = 0; i < 2; i++)
					{
						byte[] input = new byte[4 + passphrase.Length];
						input[3] = (byte)i;
						Array.Copy(passphrase, 0, input, 4, passphrase.Length);
						Array.Copy(sha.ComputeHash(input), 0, keyBytes, 20 * i, 20);
					}
				}
				using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
				{
					aes.Mode = System.Security.Cryptography.CipherMode.CBC;
					aes.Padding = System.Security.Cryptography.PaddingMode.None;
					aes.Key = ByteSlicer.T(keyBytes, 0, 32);
					aes.IV = new byte[16];
					privateBlob = aes.CreateDecryptor().TransformFinalBlock(privateBlob, 0, privateBlob.Length);
				}
			}
			MemoryStream macData = new MemoryStream();
			foreach (byte[] part in new byte[][] { System.Text.Encoding.ASCII.GetBytes(algorithm), System.Text.Encoding.ASCII.GetBytes(encryption), System.Text.Encoding.UTF8.GetBytes(comment), publicBlob, privateBlob })
			{
				macData.Write(ByteSlicer.IntToBytes(part.Length), 0, 4);
				macData.Write(part, 0, part.Length);
			}
			byte[] macKey;
			using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
			{
				macKey = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("putty-private-key-file-mac-key" + (encryption.Equals("none") ? "" : password)));
			}
			string mac;
			using (System.Security.Cryptography.HMACSHA1 hmac = new System.Security.Cryptography.HMACSHA1(macKey))
			{
				mac = ByteSlicer.ToHex(hmac.ComputeHash(macData.ToArray()));
			}
			if (!ByteSlicer.EqualsIgnoreCase(mac, (string)headers["Private-MAC"]))
			{
				throw new MailProtocolException(271, CertificateBuilder.LastError);
			}
			key.LoadSshPublicKey(publicBlob);
			key.LoadPuttyPrivate(privateBlob);
		}

		// the body of a PEM block encrypted the OpenSSL way (DEK-Info): key from MD5(password | salt) rounds
		private static byte[] DecryptPemBody(byte[] body, string password, string cipher, byte[] iv, bool strict)
		{
			if (cipher == null) return body;
			string name = cipher.ToUpperInvariant();
			System.Security.Cryptography.SymmetricAlgorithm algorithm;
			int keyLength;
			if (name.StartsWith("DES-EDE3", StringComparison.Ordinal)) { algorithm = System.Security.Cryptography.TripleDES.Create(); keyLength = 24; }
			else if (name.StartsWith("DES-", StringComparison.Ordinal)) { algorithm = System.Security.Cryptography.DES.Create(); keyLength = 8; }
			else if (name.StartsWith("AES-", StringComparison.Ordinal)) { algorithm = System.Security.Cryptography.Aes.Create(); keyLength = int.Parse(name.Substring(4, 3)) / 8; }
			else throw new MailProtocolException(271, "Cannot open certificate store: Unknown algorithm identifer \"" + cipher + "\".");
			byte[] salt = ByteSlicer.T(iv, 0, 8);
			byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password ?? "");
			MemoryStream derived = new MemoryStream();
			byte[] previous = new byte[0];
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				while (derived.Length < keyLength)
				{
					byte[] input = ByteSlicer.Concat(ByteSlicer.Concat(previous, passwordBytes), salt);
					previous = md5.ComputeHash(input);
					derived.Write(previous, 0, previous.Length);
				}
			}
			using (algorithm)
			{
				algorithm.Mode = System.Security.Cryptography.CipherMode.CBC;
				algorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
				algorithm.Key = ByteSlicer.T(derived.ToArray(), 0, keyLength);
				algorithm.IV = iv.Length >= algorithm.BlockSize / 8 ? ByteSlicer.T(iv, 0, algorithm.BlockSize / 8) : iv;
				try
				{
					return algorithm.CreateDecryptor().TransformFinalBlock(body, 0, body.Length);
				}
				catch (System.Security.Cryptography.CryptographicException)
				{
					throw new MailProtocolException(222, "The specified password is not correct.");
				}
			}
		}

		// a certificate and its key as PKCS#12
		private static byte[] BuildPkcs12(byte[] certificate, string password, SigningKey key, string friendlyName)
		{
			// the store is written by the certificate builder (X509Certificate2 takes no private key
			// under Mono: PlatformNotSupportedException)
			CertificateStructure structure = new CertificateStructure();
			structure.Decode(certificate);
			AsymmetricKeyPair pair = new AsymmetricKeyPair();
			pair.Key.CopyFrom(key);
			return CertificateBuilder.BuildPkcs12Container(structure, password, pair, null);
		}
	}
}
