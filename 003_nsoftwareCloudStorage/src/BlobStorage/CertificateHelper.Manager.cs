using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// The members of CertificateHelper the certificate manager (CertificateManager) calls: keys made,
	/// loaded and written as text, a certificate's store exported in a format, a new certificate as PKCS#12.
	/// </summary>
	internal sealed partial class CertificateHelper
	{
		// the KeyFormat setting of the manager (kept for the component; the keys are written as PEM)
		public static int KeyFormat = 0;

		// a new key pair: RSA, DSA, ECDSA_P256/P384/P521, Ed25519/Ed448
		public static SigningKey CreateKey(string algorithm, int keyLength)
		{
			return CertificateBuilder.GenerateKeyPair(algorithm, keyLength).Key;
		}

		// a PKCS#12 store with a new certificate (self-signed, or signed by issuer) and its new key, or the
		// key of keyInfo's certificate
		public static byte[] CreatePfx(string subject, int serialNumber, string password, int validityOffset, int validityDays, CertificateHandle issuer, CertMatch keyInfo, ObjectList2 extensions, int keyLength, string signatureAlgorithm, string keyAlgorithm)
		{
			return CertificateBuilder.CreateEncryptedKeyBlob(subject, serialNumber, password, validityOffset, validityDays, issuer, keyInfo, extensions, keyLength, signatureAlgorithm, keyAlgorithm);
		}

		// the private key as PEM (PKCS#8), and the public key (SubjectPublicKeyInfo)
		public static string ExportPrivateKey(SigningKey key, string password)
		{
			if (!string.IsNullOrEmpty(password))
			{
				throw new MailProtocolException(292, "Encrypted private key export is not supported.");
			}
			return key.ExportPem();
		}

		public static string ExportPublicKey(SigningKey key)
		{
			return ByteSlicer.ToText(ByteSlicer.ToPem(key.EncodePublicKeyInfo(), "PUBLIC KEY"));
		}

		public static string FormatKey(SigningKey key)
		{
			return key.ExportPem();
		}

		// a key from the text of any key format the store reader knows
		public static void LoadKey(SigningKey key, string text)
		{
			CertificateCollection collection = new CertificateCollection();
			ParseInputData(collection, ByteSlicer.ToBytes(text), "");
			SigningKey loaded = collection.GetPrivateKey();
			if (loaded == null)
			{
				throw new MailProtocolException(202, "No key found.");
			}
			key.CopyFrom(loaded);
		}

		// a CryptoAPI key blob (PRIVATEKEYBLOB / PUBLICKEYBLOB of an RSA key)
		public static void LoadKeyBlob(SigningKey key, byte[] blob, bool publicOnly, bool exchange, string password)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportCspBlob(blob);
				bool isPrivate = !publicOnly && !rsa.PublicOnly;
				key.SetRsa(rsa.ExportParameters(isPrivate), isPrivate);
			}
		}

		// a certificate from a PKCS#12 (or PEM) store given as base64 or text; result[0] its subject
		public static CertificateHandle ParseCertificate(string text, string[] result)
		{
			byte[] data = IsBase64(text) ? ByteSlicer.FromBase64(text) : ByteSlicer.ToBytes(text);
			CertificateHandle certificate = new CertificateHandle(99, data, "", "*");
			result[0] = certificate.GetSubject();
			return certificate;
		}

		// the store's certificate (and key) in a format: X509/PEM (certificate PEM, key after it when asked),
		// DER/CER, PKCS1 / PKCS8 (the key), PFX/PKCS12, P7B; others are refused with 292
		public static byte[] Export(CertificateCollection collection, string format, bool includeKey, string password, Hashtable options)
		{
			X509CertificateData certificate = collection.GetCertificate();
			SigningKey key = collection.GetPrivateKey();
			string name = (format ?? "").ToUpperInvariant();
			if (name == "X509" || name == "PEM")
			{
				if (certificate == null && key != null && includeKey) return ByteSlicer.ToBytes(key.ExportPem());
				string text = ByteSlicer.ToText(ByteSlicer.ToPem(RequireCertificate(certificate), "CERTIFICATE"));
				if (includeKey && key != null && key.HasPrivateKey()) text += key.ExportPem();
				return ByteSlicer.ToBytes(text);
			}
			if (name == "DER" || name == "CER")
			{
				return RequireCertificate(certificate);
			}
			if (name == "PKCS1")
			{
				return ByteSlicer.ToBytes(ExportPkcs1(RequireKey(key)));
			}
			if (name == "PKCS8")
			{
				return ByteSlicer.ToBytes(RequireKey(key).ExportPem());
			}
			if (name == "PFX" || name == "PKCS12")
			{
				return BuildPkcs12(RequireCertificate(certificate), password, RequireKey(key), null);
			}
			if (name == "P7B")
			{
				System.Collections.Generic.List<byte[]> chain = new System.Collections.Generic.List<byte[]>();
				foreach (object item in collection.GetCertificates())
				{
					X509CertificateData data = item as X509CertificateData;
					if (data != null) chain.Add(data.GetEncoded());
				}
				if (chain.Count == 0) chain.Add(RequireCertificate(certificate));
				return CertificateHandle.Pkcs7Of(chain);
			}
			throw new MailProtocolException(292, "Certificate format \"" + format + "\" not supported.");
		}

		private static byte[] RequireCertificate(X509CertificateData certificate)
		{
			if (certificate == null) throw new MailProtocolException(272, "The store holds no certificate.");
			return certificate.GetEncoded();
		}

		private static SigningKey RequireKey(SigningKey key)
		{
			if (key == null || !key.HasPrivateKey()) throw new MailProtocolException(272, "The store holds no private key.");
			return key;
		}

		// an RSA (RSAPrivateKey) or DSA private key as PKCS#1-style PEM
		private static string ExportPkcs1(SigningKey key)
		{
			Asn1Detector writer = new Asn1Detector();
			writer.BeginSequence();
			writer.AddInteger(new byte[] { 0 });
			string label;
			if (key.IsRsa())
			{
				RSAParameters rsa = key.GetRsaPrivateParameters();
				foreach (byte[] value in new byte[][] { rsa.Modulus, rsa.Exponent, rsa.D, rsa.P, rsa.Q, rsa.DP, rsa.DQ, rsa.InverseQ })
				{
					writer.AddInteger(CipherFactory.ToUnsignedInteger(HashHelper.TrimLeadingZeros(value)));
				}
				label = "RSA PRIVATE KEY";
			}
			else if (key.IsDsa())
			{
				DSAParameters dsa = key.GetDsaPrivateParameters();
				foreach (byte[] value in new byte[][] { dsa.P, dsa.Q, dsa.G, dsa.Y, dsa.X })
				{
					writer.AddInteger(CipherFactory.ToUnsignedInteger(HashHelper.TrimLeadingZeros(value)));
				}
				label = "DSA PRIVATE KEY";
			}
			else
			{
				return key.ExportPem();
			}
			writer.EndSequence();
			return ByteSlicer.ToText(ByteSlicer.ToPem(writer.GetEncoded(), label));
		}
	}
}
