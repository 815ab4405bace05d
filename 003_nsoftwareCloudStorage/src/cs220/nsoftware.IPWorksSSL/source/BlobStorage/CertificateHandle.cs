using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// An X.509 certificate of the TLS client: a peer certificate from its DER encoding, or a local one
	/// from a store (PEM text or a PKCS#12 file), with its key.
	/// </summary>
	internal sealed class CertificateHandle
	{
		private readonly X509Certificate2 certificate;
		private readonly X509Certificate2Collection chain = new X509Certificate2Collection();
		private readonly int storeType;
		private readonly string store = "";
		private readonly string password = "";

		public CertificateHandle(byte[] encoded)
		{
			this.certificate = new X509Certificate2(encoded);
			this.chain.Add(this.certificate);
		}

		// storeType: 7 and 9 PEM text (one or a chain), others a PKCS#12 file or blob named by store
		public CertificateHandle(int storeType, string store, string password, string subject)
		{
			this.storeType = storeType;
			this.store = store ?? "";
			this.password = password ?? "";
			if (this.store.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal) >= 0)
			{
				foreach (byte[] der in PemBlocks(this.store))
				{
					this.chain.Add(new X509Certificate2(der));
				}
			}
			else
			{
				this.chain.Import(this.store, this.password, X509KeyStorageFlags.Exportable);
			}
			foreach (X509Certificate2 item in this.chain)
			{
				if (subject == null || subject.Length == 0 || subject == "*" || item.Subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					this.certificate = item;
					break;
				}
			}
			if (this.certificate == null)
			{
				throw new MailProtocolException(279, "Certificate not found: " + subject);
			}
		}

		internal static System.Collections.Generic.List<byte[]> PemBlocks(string text)
		{
			System.Collections.Generic.List<byte[]> blocks = new System.Collections.Generic.List<byte[]>();
			const string begin = "-----BEGIN CERTIFICATE-----";
			const string end = "-----END CERTIFICATE-----";
			int start = text.IndexOf(begin, StringComparison.Ordinal);
			while (start >= 0)
			{
				int stop = text.IndexOf(end, start, StringComparison.Ordinal);
				if (stop < 0) break;
				string body = text.Substring(start + begin.Length, stop - start - begin.Length);
				blocks.Add(Convert.FromBase64String(body.Replace("\r", "").Replace("\n", "").Trim()));
				start = text.IndexOf(begin, stop, StringComparison.Ordinal);
			}
			return blocks;
		}

		internal X509Certificate2 Certificate
		{
			get { return this.certificate; }
		}

		// key type: 1 RSA, 2 DSA, 3 EC
		public int aZ()
		{
			string oid = this.certificate.PublicKey.Oid.Value;
			if (oid == "1.2.840.10045.2.1") return 3;
			if (oid == "1.2.840.10040.4.1") return 2;
			return 1;
		}

		public string ag() { return this.certificate.Subject; }
		public string aU() { return this.certificate.Issuer; }
		public byte[] aS() { return this.certificate.RawData; }
		public int P() { return this.storeType; }
		public byte[] U() { return ByteSlicer.Ta(this.store); }
		public string J() { return this.password; }

		// the certificate and the chain it came with
		public CertificateHandle[] m(string keyPassword)
		{
			CertificateHandle[] result = new CertificateHandle[Math.Max(1, this.chain.Count)];
			result[0] = this;
			int index = 1;
			foreach (X509Certificate2 item in this.chain)
			{
				if (item != this.certificate && index < result.Length) result[index++] = new CertificateHandle(item.RawData);
			}
			return index == result.Length ? result : (CertificateHandle[])ResizeTo(result, index);
		}

		private static Array ResizeTo(CertificateHandle[] items, int count)
		{
			CertificateHandle[] result = new CertificateHandle[count];
			Array.Copy(items, result, count);
			return result;
		}

		internal RSAParameters GetRsaPublicKey()
		{
			return ((RSA)this.certificate.PublicKey.Key).ExportParameters(false);
		}

		internal RSA GetRsaPrivateKey()
		{
			return this.certificate.HasPrivateKey ? (RSA)this.certificate.PrivateKey : null;
		}

		internal RSAParameters GetRsaPrivateParameters()
		{
			RSA rsa = this.GetRsaPrivateKey();
			if (rsa == null)
			{
				throw new MailProtocolException(279, "The certificate has no private key.");
			}
			return rsa.ExportParameters(true);
		}

		// elliptic-curve public key: TLS group id and encoded point
		internal EdKeyParameters GetEcPublicKey()
		{
			EdKeyParameters key = new EdKeyParameters();
			byte[] parameters = this.certificate.PublicKey.EncodedParameters.RawData;
			string curve = BitConverter.ToString(parameters);
			key.pkw = curve == "06-08-2A-86-48-CE-3D-03-01-07" ? 23 : (curve == "06-05-2B-81-04-00-22" ? 24 : 0);
			key.Point = this.certificate.PublicKey.EncodedKeyValue.RawData;
			return key;
		}

		internal int KeyBits()
		{
			if (this.aZ() == 3)
			{
				EcCurve curve = EcCurve.ForGroup(this.GetEcPublicKey().pkw);
				return curve == null ? 0 : curve.Size * 8;
			}
			return this.certificate.PublicKey.Key.KeySize;
		}

		// ECDSA signature (DER SEQUENCE of r and s) over a hash
		internal bool VerifyEcdsa(byte[] hash, byte[] signature)
		{
			EdKeyParameters key = this.GetEcPublicKey();
			EcCurve curve = EcCurve.ForGroup(key.pkw);
			if (curve == null || signature.Length < 8 || signature[0] != 0x30)
			{
				return false;
			}
			int offset = (signature[1] & 0x80) != 0 ? 2 + (signature[1] & 0x7F) : 2;
			System.Numerics.BigInteger r = ReadDerInteger(signature, ref offset);
			System.Numerics.BigInteger s = ReadDerInteger(signature, ref offset);
			return curve.Verify(curve.Decode(key.Point), hash, r, s);
		}

		private static System.Numerics.BigInteger ReadDerInteger(byte[] data, ref int offset)
		{
			if (data[offset] != 0x02)
			{
				return System.Numerics.BigInteger.MinusOne;
			}
			int length = data[offset + 1];
			byte[] value = ByteSlicer.T(data, offset + 2, length);
			offset += 2 + length;
			return TlsKeyExchange.ToInteger(value);
		}
	
		// a store given as bytes (the OAuth JWT settings keep it so)
		public CertificateHandle(int storeType, byte[] store, string password, string subject)
			: this(storeType, store == null ? "" : System.Text.Encoding.UTF8.GetString(store), password, subject)
		{
		}

		// the SHA-1 thumbprint, as hex text
		public string Hi() { return this.certificate.Thumbprint; }
	}
}
