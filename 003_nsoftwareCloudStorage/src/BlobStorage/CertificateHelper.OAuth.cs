using System;
using System.IO;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The pieces of CertificateHelper the OAuth engine calls: a certificate's RSA private key (to sign a
	/// JWT) and the bytes of a file (its token cache).
	/// </summary>
	internal sealed partial class CertificateHelper
	{
		// the RSA key parameters of a certificate (RSAParameters; with the private part when the store gave
		// the key): what the JWT is signed with (HashHelper.Sign) and a signature is checked with (HashHelper.Verify)
		public static object U(CertificateHandle certificate)
		{
			return certificate.HasPrivateKey() ? certificate.GetRsaPrivateParameters() : certificate.GetRsaPublicKey();
		}

		// the contents of a file
		public static byte[] br(string path)
		{
			return File.ReadAllBytes(path);
		}

		// ---- the certificate store's PKCS#12 pieces (Pkcs12Archive, CertificateCollection)

		// the index of the first certificate of the list whose subject matches, or -1
		public static int aj(ObjectList2 certificates, string subject)
		{
			for (int i = 0; i < certificates.Count; i++)
			{
				CertificateReader reader = certificates[i] as CertificateReader;
				if (reader == null && certificates[i] is X509CertificateData)
				{
					reader = ((X509CertificateData)certificates[i]).t;
				}
				if (reader != null && SubjectMatches(reader.Subject, subject))
				{
					return i;
				}
			}
			return -1;
		}

		// "*" matches any; a full name matches itself; "CN=a, O=b" matches a name holding each of its
		// parts; a text without "=" matches the common name
		internal static bool SubjectMatches(string certificateSubject, string subject)
		{
			if (subject == null || subject.Length == 0 || subject.Equals("*"))
			{
				return true;
			}
			System.Collections.Generic.List<string> parts = SubjectParts(certificateSubject);
			if (subject.IndexOf('=') < 0)
			{
				return parts.Contains("CN=" + subject.Trim().ToUpperInvariant());
			}
			foreach (string part in SubjectParts(subject))
			{
				if (!parts.Contains(part))
				{
					return false;
				}
			}
			return true;
		}

		private static System.Collections.Generic.List<string> SubjectParts(string name)
		{
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			foreach (string part in (name ?? "").Split(','))
			{
				int equals = part.IndexOf('=');
				if (equals > 0)
				{
					parts.Add(part.Substring(0, equals).Trim().ToUpperInvariant() + "=" + part.Substring(equals + 1).Trim().ToUpperInvariant());
				}
			}
			return parts;
		}

		// reads a key (PEM text or base64 of its PKCS#8, PKCS#1 or SubjectPublicKeyInfo encoding) into key
		public static void aX(SigningKey key, string text)
		{
			string body = text ?? "";
			int begin = body.IndexOf("-----BEGIN", StringComparison.Ordinal);
			if (begin >= 0)
			{
				int start = body.IndexOf('\n', begin);
				int end = body.IndexOf("-----END", StringComparison.Ordinal);
				body = body.Substring(start + 1, end - start - 1);
			}
			byte[] der;
			try
			{
				der = Convert.FromBase64String(body.Replace("\r", "").Replace("\n", "").Trim());
			}
			catch (FormatException)
			{
				throw new MailProtocolException(500, "Private key could not be parsed.");
			}
			key.LoadDer(der);
		}

		// PBES2 (RFC 8018): data decrypted (encrypt false) or encrypted with the cipher named, its key
		// derived from the password by PBKDF2 with the named HMAC
		public static byte[] b(byte[] data, string password, string cipherName, byte[] salt, bool encrypt, string hmacName, int iterations, byte[] iv)
		{
			string algorithmName = cipherName.StartsWith("AES", StringComparison.Ordinal) ? "aes" : "3des";
			int keyLength = cipherName.Equals("AES-256-CBC") ? 32 : cipherName.Equals("AES-128-CBC") ? 16 : 24;
			byte[] key = HashHelper.Pbkdf2(iterations, hmacName, System.Text.Encoding.UTF8.GetBytes(password ?? ""), salt, keyLength);
			using (SymmetricAlgorithm cipher = HashHelper.CreateCipher(algorithmName))
			{
				HashHelper.SetPadding(cipher, PaddingMode.PKCS7);
				HashHelper.SetMode(cipher, CipherMode.CBC);
				ICryptoTransform transform = encrypt ? cipher.CreateEncryptor(key, iv) : cipher.CreateDecryptor(key, iv);
				return transform.TransformFinalBlock(data, 0, data.Length);
			}
		}
	}
}
