using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BlobStorage
{
	/// <summary>
	/// An X.509 certificate of the TLS client: a peer certificate from its DER encoding, or a local one
	/// from a store (PEM text, a DER certificate or a PKCS#12 file or blob), with its key. The async
	/// engine calls the same class CertificateHandle2 (see CertificateHandle2.cs).
	/// </summary>
	internal sealed partial class CertificateHandle
	{
		private readonly X509Certificate2 certificate;
		private readonly X509Certificate2Collection chain = new X509Certificate2Collection();
		private readonly int storeType;
		private readonly string store = "";
		private readonly string password = "";
		private readonly string options = "";
		private readonly byte[] storeData = new byte[0];
		private bool allowEdit;
		private readonly Hashtable attributes = new Hashtable();
		private readonly Hashtable editedExtensions = new Hashtable();

		// an empty certificate (a certificate manager's current certificate before one is chosen)
		public CertificateHandle()
		{
		}

		public CertificateHandle(byte[] encoded)
		{
			string text = LooksLikeText(encoded) ? System.Text.Encoding.ASCII.GetString(encoded) : null;
			if (text != null && text.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal) >= 0)
			{
				foreach (byte[] der in PemBlocks(text))
				{
					this.chain.Add(new X509Certificate2(der));
				}
				this.certificate = this.chain[0];
			}
			else if (text != null && IsBase64(text))
			{
				this.certificate = new X509Certificate2(Convert.FromBase64String(text));
				this.chain.Add(this.certificate);
			}
			else
			{
				this.certificate = new X509Certificate2(encoded);
				this.chain.Add(this.certificate);
			}
		}

		// a certificate as PEM or base64 text
		public CertificateHandle(string encoded)
			: this(System.Text.Encoding.ASCII.GetBytes(encoded ?? ""))
		{
		}

		private static bool IsBase64(string text)
		{
			try
			{
				Convert.FromBase64String(text);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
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
			else if (storeType == 0 || storeType == 1)
			{
				// a system store (0 the user's, 1 the machine's) named by store ("MY", "Root"...)
				X509Store system = new X509Store(this.store.Length == 0 ? "MY" : this.store, storeType == 1 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
				system.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				try
				{
					this.chain.AddRange(system.Certificates);
				}
				finally
				{
					system.Close();
				}
			}
			else
			{
				this.chain.Import(this.store, this.password, X509KeyStorageFlags.Exportable);
			}
			this.certificate = this.Select(subject);
		}

		// a store given as bytes: PEM text, a DER certificate, a PKCS#12 blob, or the name of a file
		public CertificateHandle(int storeType, byte[] store, string password, string subject)
		{
			this.storeType = storeType;
			this.password = password ?? "";
			store = store ?? new byte[0];
			this.storeData = store;
			string text = LooksLikeText(store) ? System.Text.Encoding.UTF8.GetString(store) : null;
			if (text != null && text.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal) >= 0)
			{
				this.store = text;
				foreach (byte[] der in PemBlocks(text))
				{
					this.chain.Add(new X509Certificate2(der));
				}
			}
			else if (text != null && text.Length > 0 && System.IO.File.Exists(text))
			{
				this.store = text;
				this.chain.Import(text, this.password, X509KeyStorageFlags.Exportable);
			}
			else if (store.Length > 0 && store[0] == 0x30 && IsCertificate(store))
			{
				this.chain.Add(new X509Certificate2(store));
			}
			else
			{
				this.chain.Import(store, this.password, X509KeyStorageFlags.Exportable);
			}
			this.certificate = this.Select(subject);
		}

		// the certificate manager's form: options is its configuration text for the store
		public CertificateHandle(int storeType, byte[] store, string password, string subject, string options)
			: this(storeType, store, password, subject)
		{
			this.options = options ?? "";
		}

		private X509Certificate2 Select(string subject)
		{
			foreach (X509Certificate2 item in this.chain)
			{
				if (subject == null || subject.Length == 0 || subject == "*" || item.Subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return item;
				}
			}
			throw new MailProtocolException(279, "Certificate not found: " + subject);
		}

		private static bool LooksLikeText(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return false;
			}
			foreach (byte b in data)
			{
				if (b == 0 || (b < 0x20 && b != '\r' && b != '\n' && b != '\t'))
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsCertificate(byte[] data)
		{
			try
			{
				new X509Certificate2(data);
				return true;
			}
			catch (CryptographicException)
			{
				return false;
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
		public byte[] U() { return ByteSlicer.GetDefaultBytes(this.store); }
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

		// elliptic-curve public key: curve id (0 P-256, 1 P-384, 2 P-521, as Transport.cs reads it) and encoded point
		internal EdKeyParameters GetEcPublicKey()
		{
			EdKeyParameters key = new EdKeyParameters();
			byte[] parameters = this.certificate.PublicKey.EncodedParameters.RawData;
			string curve = BitConverter.ToString(parameters);
			key.CurveId = curve == "06-08-2A-86-48-CE-3D-03-01-07" ? 0 : (curve == "06-05-2B-81-04-00-22" ? 1 : (curve == "06-05-2B-81-04-00-23" ? 2 : -1));
			key.Point = this.certificate.PublicKey.EncodedKeyValue.RawData;
			if (key.Point.Length > 1 && key.Point[0] == 4)
			{
				// the uncompressed point's coordinates, as EdwardsDsa's ECDSA takes them
				int size = (key.Point.Length - 1) / 2;
				key.PointX = new byte[size];
				key.PointY = new byte[size];
				Array.Copy(key.Point, 1, key.PointX, 0, size);
				Array.Copy(key.Point, 1 + size, key.PointY, 0, size);
			}
			return key;
		}

		internal int KeyBits()
		{
			if (this.aZ() == 3)
			{
				EcCurve curve = EcCurve.ForGroup(TlsEcdhKeyExchange.vM(this.GetEcPublicKey().CurveId));
				return curve == null ? 0 : curve.Size * 8;
			}
			return this.certificate.PublicKey.Key.KeySize;
		}

		// ECDSA signature (DER SEQUENCE of r and s) over a hash
		internal bool VerifyEcdsa(byte[] hash, byte[] signature)
		{
			EdKeyParameters key = this.GetEcPublicKey();
			EcCurve curve = EcCurve.ForGroup(TlsEcdhKeyExchange.vM(key.CurveId));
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

		// the SHA-1 thumbprint, as hex text
		public string Hi() { return this.GetThumbprint(); }

		// ---- names of the certificate manager (CertificateManager) and the async engine (CertificateHandle2)

		public string GetSubject() { return this.certificate == null ? "" : this.certificate.Subject; }
		public string Bk() { return this.GetSubject(); }
		public string GetIssuer() { return this.certificate == null ? "" : this.certificate.Issuer; }
		public string BH() { return this.GetIssuer(); }
		public string GetCommonName() { return this.certificate == null ? "" : this.certificate.GetNameInfo(X509NameType.SimpleName, false); }

		public byte[] GetEncoded() { return this.certificate == null ? new byte[0] : this.certificate.RawData; }
		public byte[] Bp() { return this.GetEncoded(); }
		public byte[] Bc() { return this.GetEncoded(); }
		public byte[] GetRawData() { return this.GetEncoded(); }
		public byte[] GetCertBytes() { return this.GetEncoded(); }
		public byte[] GetEncodedData() { return this.GetEncoded(); }
		public byte[] GetCertificateBytes() { return this.GetEncoded(); }
		public bool HasEncodedData() { return this.certificate != null; }

		// the serial number as hex text
		public string GetSerialNumber() { return this.certificate == null ? "" : this.certificate.SerialNumber; }
		public string cE() { return this.GetSerialNumber(); }

		// the SHA-1 thumbprint as hex text (what excluded roots name)
		public string GetThumbprint() { return this.certificate == null ? "" : this.certificate.Thumbprint; }
		public string cA() { return this.GetThumbprint(); }

		// the SHA-256 hash of the encoded certificate, as hex text and as bytes
		public string cY() { return ByteSlicer.ToHex(this.aa()); }
		public byte[] aa()
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(this.GetEncoded());
			}
		}

		// key type: 1 RSA, 2 DSA, 3 EC
		public int cN() { return this.aZ(); }
		public int GetKeyType() { return this.aZ(); }

		// the public key algorithm's name
		public string GetKeyAlgorithm()
		{
			if (this.certificate == null) return "";
			string oid = this.certificate.PublicKey.Oid.Value;
			if (oid == "1.2.840.10040.4.1") return "X957_DSA";
			if (oid == "1.2.840.10045.2.1") return "IdEcPublicKey";
			if (oid == "1.3.101.112" || oid == "1.3.101.113") return "EdDSA";
			return "RSA";
		}

		public string GetAlgorithm()
		{
			if (this.certificate == null) return "";
			Oid oid = this.certificate.PublicKey.Oid;
			return string.IsNullOrEmpty(oid.FriendlyName) ? oid.Value : oid.FriendlyName;
		}

		// the signature algorithm's name as the chain check knows it (RSA_SHA256RSA, ECDSA_SHA256...)
		public string GetSignatureAlgorithm()
		{
			if (this.certificate == null) return "";
			return CertificateHelper.GetSignatureAlgorithmName(this.certificate.SignatureAlgorithm.Value);
		}
		public string cI() { return this.GetSignatureAlgorithm(); }

		// the public key (the subjectPublicKey bits)
		public byte[] GetEncodedPublicKey() { return this.certificate == null ? new byte[0] : this.certificate.PublicKey.EncodedKeyValue.RawData; }

		public bool HasPrivateKey() { return this.certificate != null && this.certificate.HasPrivateKey; }
		public bool IsPkcs11() { return this.storeType == 23; }
		// certificates made by this process are kept as PKCS#12 blobs, so none is marked generated
		public bool IsGenerated() { return false; }

		// the keys as the PKCS and TLS code takes them: a SigningKey, which is the RSA (IItemAccessor /
		// IEntryProvider), DSA (IContainerProvider / IRequestSource) and EC (IResourceProvider /
		// IResourceAccessor) key material; the private key is there when the store gave one (RSA, DSA)
		private SigningKey privateKey;
		private SigningKey publicKey;

		public PrivateKeyResult GetPrivateKey()
		{
			if (this.privateKey == null && this.HasPrivateKey())
			{
				AsymmetricAlgorithm key = this.certificate.PrivateKey;
				SigningKey loaded = new SigningKey();
				if (key is RSA)
				{
					loaded.SetRsa(((RSA)key).ExportParameters(true), true);
				}
				else if (key is DSA)
				{
					loaded.SetDsa(((DSA)key).ExportParameters(true), true);
				}
				else
				{
					return null;
				}
				this.privateKey = loaded;
			}
			return this.privateKey;
		}

		public CertificateResult GetPublicKey()
		{
			if (this.publicKey == null && this.certificate != null)
			{
				SigningKey loaded = new SigningKey();
				loaded.LoadDer(this.GetPublicKeyInfo());
				this.publicKey = loaded;
			}
			return this.publicKey;
		}

		public PrivateKeyResult cw() { return this.GetPrivateKey(); }
		public CertificateResult ct() { return this.GetPublicKey(); }

		// the SubjectPublicKeyInfo of the certificate (the seventh element of the TBS with a version)
		private byte[] GetPublicKeyInfo()
		{
			Asn1Detector reader = new Asn1Detector(this.certificate.RawData);
			reader.Decode();
			Asn1Detector tbs = reader.GetChild(0);
			return tbs.GetChild(tbs.GetChild(0).GetTag() == 0xA0 ? 6 : 5).Encoded;
		}

		// the store the certificate came from, as the certificate manager opens it (a system store, a
		// PKCS#12 file or blob); null for the others
		public CertificateStore GetStore()
		{
			CertificateStore opened = null;
			if (this.storeType == 0 || this.storeType == 1)
			{
				opened = new ManagedCertificateStore();
				opened.Open(this.storeType, ByteSlicer.ToBytes(this.store), this.password);
			}
			else if (this.storeType == 2 || this.storeType == 3)
			{
				opened = new BufferCertificateStore();
				opened.Open(this.storeType, this.storeType == 2 ? ByteSlicer.ToBytes(this.store) : this.storeData, this.password);
			}
			return opened;
		}

		// the store type it came from (0 and 1 are the user's and the machine's system stores)
		public int m() { return this.storeType; }

		// this machine has no system certificate store: no native context
		public IntPtr cD() { return IntPtr.Zero; }
		public IntPtr GetHandle() { return IntPtr.Zero; }
		public IntPtr GetContextHandle() { return IntPtr.Zero; }
		public int GetErrorFlags() { return 0; }
		public int GetStatusFlags() { return 0; }

		public string GetFriendlyName()
		{
			string name = (string)this.attributes["FriendlyName"];
			return name != null ? name : (this.certificate == null ? "" : this.certificate.FriendlyName);
		}

		// the key-value attributes kept with the certificate (JWK "alg"/"kid", PKCS#11 settings)
		public Hashtable GetAttributes() { return this.attributes; }

		public bool GetAllowEdit() { return this.allowEdit; }
		public void SetAllowEdit(bool value) { this.allowEdit = value; }
		public bool IsModifiable() { return this.allowEdit; }
		public void SetModifiable(bool value) { this.allowEdit = value; }

		// 0 inside its validity period, -1 not yet valid, 1 expired
		public int CheckValidity()
		{
			if (this.certificate == null) return 0;
			DateTime now = DateTime.Now;
			if (now < this.certificate.NotBefore) return -1;
			if (now > this.certificate.NotAfter) return 1;
			return 0;
		}
		public int Bl() { return this.CheckValidity(); }

		// the certificate and the chain it came with
		public CertificateHandle[] GetChain() { return this.certificate == null ? new CertificateHandle[0] : this.m(""); }
		public CertificateHandle[] BN() { return this.GetChain(); }
		public CertificateHandle[] Z() { return this.GetChain(); }

		// the chain as a degenerate PKCS#7 SignedData (certificates only)
		public byte[] GetPkcs7()
		{
			System.Collections.Generic.List<byte[]> certificates = new System.Collections.Generic.List<byte[]>();
			foreach (CertificateHandle item in this.GetChain())
			{
				certificates.Add(item.GetEncoded());
			}
			return Pkcs7Of(certificates);
		}

		internal static byte[] Pkcs7Of(System.Collections.Generic.List<byte[]> certificates)
		{
			System.IO.MemoryStream certs = new System.IO.MemoryStream();
			foreach (byte[] der in certificates)
			{
				certs.Write(der, 0, der.Length);
			}
			byte[] signedData = Der(0x30, Join(
				Der(0x02, new byte[] { 1 }),
				Der(0x31, new byte[0]),
				Der(0x30, CryptoConfig.EncodeOID("1.2.840.113549.1.7.1")),
				Der(0xA0, certs.ToArray()),
				Der(0x31, new byte[0])));
			return Der(0x30, Join(CryptoConfig.EncodeOID("1.2.840.113549.1.7.2"), Der(0xA0, signedData)));
		}
		public byte[] ExportPkcs7() { return this.GetPkcs7(); }

		public void Release()
		{
			this.editedExtensions.Clear();
			this.attributes.Clear();
		}
		public void Free() { this.Release(); }

		// ---- extensions

		// the value of the extension with this OID (as edited), or null when the certificate has none
		public byte[] GetExtension(string oid)
		{
			if (this.editedExtensions.ContainsKey(oid))
			{
				return (byte[])this.editedExtensions[oid];
			}
			if (this.certificate == null)
			{
				return null;
			}
			foreach (X509Extension extension in this.certificate.Extensions)
			{
				if (extension.Oid.Value == oid)
				{
					return extension.RawData;
				}
			}
			return null;
		}
		public byte[] GetExtensionValue(string oid) { return this.GetExtension(oid); }

		// the certificate's extensions (as edited)
		public ObjectList2 GetExtensions()
		{
			ObjectList2 result = new ObjectList2();
			Hashtable seen = new Hashtable();
			if (this.certificate != null)
			{
				foreach (X509Extension extension in this.certificate.Extensions)
				{
					seen[extension.Oid.Value] = true;
					byte[] value = this.GetExtension(extension.Oid.Value);
					if (value != null)
					{
						result.Add(new ExtensionItem(extension.Oid.Value, value, extension.Critical));
					}
				}
			}
			foreach (DictionaryEntry edited in this.editedExtensions)
			{
				if (!seen.ContainsKey(edited.Key) && edited.Value != null)
				{
					result.Add(new ExtensionItem((string)edited.Key, (byte[])edited.Value, false));
				}
			}
			return result;
		}

		// the key facts a new certificate sharing this one's key is made from
		public CertMatch GetCertMatch()
		{
			return this.certificate == null ? null : new CertMatch(this.GetEncoded(), this.GetSubject(), this.GetKeyAlgorithm());
		}
		public CertMatch GetKeyInfo() { return this.GetCertMatch(); }

		public void SetExtension(string oid, byte[] value)
		{
			if (!this.allowEdit)
			{
				throw new MailProtocolException(279, "The certificate cannot be modified.");
			}
			this.editedExtensions[oid] = value;
		}
		public void SetExtensionValue(string oid, byte[] value) { this.SetExtension(oid, value); }

		// key usage flags: 0x80 digitalSignature, 0x40 nonRepudiation, 0x20 keyEncipherment, 0x10 dataEncipherment,
		// 0x08 keyAgreement, 0x04 keyCertSign, 0x02 cRLSign, 0x01 encipherOnly, 0x8000 decipherOnly
		public void SetUsageFlags(int flags)
		{
			this.SetExtension("2.5.29.15", CertificateHelper.EncodeKeyUsage(flags));
		}

		// key usage as names separated by commas (digitalSignature, keyEncipherment...)
		public void SetUsage(string usage)
		{
			this.SetUsageFlags(CertificateHelper.ParseKeyUsage(usage));
		}

		// extended key usage: OIDs separated by commas
		public string GetExtendedKeyUsage()
		{
			return CertificateHelper.FormatExtendedKeyUsage(this.GetExtension("2.5.29.37"));
		}
		public string GetEnhancedKeyUsage() { return this.GetExtendedKeyUsage(); }

		public void SetExtendedKeyUsage(string usage)
		{
			this.SetExtension("2.5.29.37", (usage ?? "").Trim().Length == 0 ? null : CertificateHelper.EncodeExtendedKeyUsage(usage));
		}

		// subject alternative names separated by commas (DNS names, e-mail addresses, URIs, IP addresses)
		public string GetSubjectAltNames()
		{
			return CertificateHelper.FormatSubjectAltNames(this.GetExtension("2.5.29.17"));
		}
		public string BA() { return this.GetSubjectAltNames(); }

		public void SetSubjectAltNames(string names)
		{
			this.SetExtension("2.5.29.17", CertificateHelper.EncodeSubjectAltNames(names));
		}

		// the URLs of the CRL distribution points
		public ObjectList2 GetCrlDistributionPoints()
		{
			ObjectList2 result = new ObjectList2();
			byte[] value = this.GetExtension("2.5.29.31");
			if (value != null)
			{
				CollectUris(value, result);
			}
			return result;
		}
		public ObjectList2 BG() { return this.GetCrlDistributionPoints(); }

		// the authority information access: pairs of access method OID and location (UriEntry)
		public ObjectList2 aQ()
		{
			ObjectList2 result = new ObjectList2();
			byte[] value = this.GetExtension("1.3.6.1.5.5.7.1.1");
			if (value == null) return result;
			foreach (byte[] description in Children(value, 0))
			{
				System.Collections.Generic.List<byte[]> parts = Children(description, 0);
				if (parts.Count < 2 || parts[1][0] != 0x86) continue;
				result.Add(DecodeOid(Content(parts[0])));
				result.Add(new UriEntry(System.Text.Encoding.ASCII.GetString(Content(parts[1]))));
			}
			return result;
		}
		public ObjectList2 Br() { return this.aQ(); }

		private static void CollectUris(byte[] element, ObjectList2 result)
		{
			if (element[0] == 0x86)
			{
				result.Add(System.Text.Encoding.ASCII.GetString(Content(element)));
			}
			else if ((element[0] & 0x20) != 0)
			{
				foreach (byte[] child in Children(element, 0))
				{
					CollectUris(child, result);
				}
			}
		}

		// ---- DER: whole elements (tag, length, content)

		private static int HeaderLength(byte[] data, int offset, out int length)
		{
			int first = data[offset + 1];
			if ((first & 0x80) == 0)
			{
				length = first;
				return 2;
			}
			int count = first & 0x7F;
			length = 0;
			for (int i = 0; i < count; i++)
			{
				length = (length << 8) | data[offset + 2 + i];
			}
			return 2 + count;
		}

		private static byte[] Content(byte[] element)
		{
			int length;
			int header = HeaderLength(element, 0, out length);
			return ByteSlicer.T(element, header, length);
		}

		private static System.Collections.Generic.List<byte[]> Children(byte[] element, int offset)
		{
			System.Collections.Generic.List<byte[]> result = new System.Collections.Generic.List<byte[]>();
			int length;
			int position = offset + HeaderLength(element, offset, out length);
			int end = position + length;
			while (position < end)
			{
				int childLength;
				int header = HeaderLength(element, position, out childLength);
				result.Add(ByteSlicer.T(element, position, header + childLength));
				position += header + childLength;
			}
			return result;
		}

		private static string DecodeOid(byte[] content)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			long value = 0;
			for (int i = 0; i < content.Length; i++)
			{
				value = (value << 7) | (long)(content[i] & 0x7F);
				if ((content[i] & 0x80) == 0)
				{
					if (text.Length == 0)
					{
						long first = Math.Min(value / 40, 2);
						text.Append(first).Append('.').Append(value - first * 40);
					}
					else
					{
						text.Append('.').Append(value);
					}
					value = 0;
				}
			}
			return text.ToString();
		}

		private static byte[] Der(int tag, byte[] content)
		{
			byte[] length;
			if (content.Length < 0x80) length = new byte[] { (byte)content.Length };
			else if (content.Length < 0x100) length = new byte[] { 0x81, (byte)content.Length };
			else if (content.Length < 0x10000) length = new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
			else length = new byte[] { 0x83, (byte)(content.Length >> 16), (byte)(content.Length >> 8), (byte)content.Length };
			return Join(new byte[] { (byte)tag }, length, content);
		}

		private static byte[] Join(params byte[][] parts)
		{
			System.IO.MemoryStream result = new System.IO.MemoryStream();
			foreach (byte[] part in parts)
			{
				result.Write(part, 0, part.Length);
			}
			return result.ToArray();
		}
	}
}
