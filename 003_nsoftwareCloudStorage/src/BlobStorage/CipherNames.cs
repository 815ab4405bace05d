using System;
using System.Collections;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// A TLS cipher suite: its table entry (key exchange, bulk cipher, MAC), the keys of one direction
	/// and the record cipher (AES-CBC with HMAC, AES-GCM), plus the TLS 1.3 HKDF functions.
	/// </summary>
	internal sealed class CipherNames
	{
		// key exchange kinds
		private const int KxRsa = 1;
		private const int KxEcdheEcdsa = 11;
		private const int KxEcdheRsa = 12;
		private const int KxTls13 = 16;

		// hash ids
		private const int HashSha1 = 2;
		private const int HashSha256 = 3;
		private const int HashSha384 = 4;

		// id, name, key exchange, key length, aead, hash id, TLS 1.2 only
		private static readonly object[][] Suites = new object[][] {
			new object[] { 0x1301, "TLS_AES_128_GCM_SHA256", KxTls13, 16, true, HashSha256 },
			new object[] { 0x1302, "TLS_AES_256_GCM_SHA384", KxTls13, 32, true, HashSha384 },
			new object[] { 0xC02F, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", KxEcdheRsa, 16, true, HashSha256 },
			new object[] { 0xC030, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", KxEcdheRsa, 32, true, HashSha384 },
			new object[] { 0xC02B, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", KxEcdheEcdsa, 16, true, HashSha256 },
			new object[] { 0xC02C, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", KxEcdheEcdsa, 32, true, HashSha384 },
			new object[] { 0xC027, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", KxEcdheRsa, 16, false, HashSha256 },
			new object[] { 0xC013, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", KxEcdheRsa, 16, false, HashSha1 },
			new object[] { 0xC014, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", KxEcdheRsa, 32, false, HashSha1 },
			new object[] { 0x009C, "TLS_RSA_WITH_AES_128_GCM_SHA256", KxRsa, 16, true, HashSha256 },
			new object[] { 0x009D, "TLS_RSA_WITH_AES_256_GCM_SHA384", KxRsa, 32, true, HashSha384 },
			new object[] { 0x003C, "TLS_RSA_WITH_AES_128_CBC_SHA256", KxRsa, 16, false, HashSha256 },
			new object[] { 0x003D, "TLS_RSA_WITH_AES_256_CBC_SHA256", KxRsa, 32, false, HashSha256 },
			new object[] { 0x002F, "TLS_RSA_WITH_AES_128_CBC_SHA", KxRsa, 16, false, HashSha1 },
			new object[] { 0x0035, "TLS_RSA_WITH_AES_256_CBC_SHA", KxRsa, 32, false, HashSha1 },
		};

		// SSL 3.0 MAC pads
		public static readonly byte[] qeg = Pad(0x36, 48);
		public static readonly byte[] P = Pad(0x5C, 48);
		public static readonly byte[] E = Pad(0x36, 40);
		public static readonly byte[] y = Pad(0x5C, 40);

		private readonly int id;
		private readonly string name;
		private readonly int keyExchange;
		private readonly int keyLength;
		private readonly bool aead;
		private readonly int hashId;

		private byte[] key = ProviderBase.EmptyBytes;
		private byte[] iv = ProviderBase.EmptyBytes;
		internal byte[] macKey = ProviderBase.EmptyBytes;
		private byte[] nonce;
		private byte[] additionalData;
		private byte[] tag;
		private ICryptoTransform block;

		private CipherNames(object[] entry)
		{
			this.id = (int)entry[0];
			this.name = (string)entry[1];
			this.keyExchange = (int)entry[2];
			this.keyLength = (int)entry[3];
			this.aead = (bool)entry[4];
			this.hashId = (int)entry[5];
		}

		private static byte[] Pad(byte value, int length)
		{
			byte[] pad = new byte[length];
			for (int i = 0; i < length; i++) pad[i] = value;
			return pad;
		}

		private static object[] Find(int suite)
		{
			for (int i = 0; i < Suites.Length; i++)
			{
				if ((int)Suites[i][0] == suite) return Suites[i];
			}
			return null;
		}

		// the suite of an id, null where it is not supported
		internal static CipherNames Create(int suite)
		{
			object[] entry = Find(suite);
			return entry == null ? null : new CipherNames(entry);
		}

		// ---- table entry

		public int Ip() { return this.id; }
		public string It() { return this.name; }
		public override string ToString() { return this.name; }
		public int pW() { return this.keyExchange == KxTls13 ? 772 : 771; }
		public int L() { return this.keyExchange; }
		public string W()
		{
			switch (this.keyExchange)
			{
			case KxRsa: return "RSA";
			case KxEcdheRsa: return "ECDHE_RSA";
			case KxEcdheEcdsa: return "ECDHE_ECDSA";
			}
			return "TLS13";
		}
		public string r() { return this.keyLength == 16 ? "AES128" : "AES256"; }
		public int Q() { return this.keyLength; }
		public int o() { return this.aead ? 12 : 16; }
		public int D() { return HashLength(this.aead || this.keyExchange == KxTls13 ? this.hashId : this.hashId); }
		public int U() { return this.keyLength; }
		public int pV() { return 16; }
		public bool pD() { return this.aead; }
		public bool pa() { return false; }
		public bool IV() { return false; }
		public bool II() { return false; }
		public bool IE() { return this.keyExchange == KxRsa || this.keyExchange == KxEcdheRsa; }
		public bool IC() { return this.keyExchange == KxEcdheEcdsa; }
		public bool IK() { return this.keyExchange == KxRsa || this.keyExchange == KxEcdheRsa; }
		public int Ia() { return 12; }
		public int pZ() { return this.hashId; }
		public string pL() { return HashName(this.hashId); }
		public byte[] pU() { return this.hashId == HashSha1 ? E : qeg; }
		public byte[] po() { return this.hashId == HashSha1 ? y : P; }
		public byte[] Z() { return this.key; }
		public byte[] pI() { return this.iv; }
		public byte[] pr() { return this.macKey; }

		// ---- keys and record protection

		public void a(byte[] key, byte[] iv)
		{
			this.key = key;
			this.iv = iv;
			this.block = null;
		}

		internal void SetIv(byte[] iv)
		{
			this.iv = iv;
		}

		// AEAD parameters of the next record
		public void I(byte[] nonce, byte[] additionalData, byte[] tag)
		{
			this.nonce = nonce;
			this.additionalData = additionalData;
			this.tag = tag;
		}

		// encrypt: AEAD gives cipher text and tag; CBC chains on from the last block
		public byte[] vh(byte[] data)
		{
			if (this.aead)
			{
				return Gcm(data, true);
			}
			byte[] output = new byte[data.Length];
			byte[] chain = (byte[])this.iv.Clone();
			for (int offset = 0; offset < data.Length; offset += 16)
			{
				for (int i = 0; i < 16; i++) chain[i] ^= data[offset + i];
				EncryptBlock(chain, 0, output, offset);
				Array.Copy(output, offset, chain, 0, 16);
			}
			this.iv = chain;
			return output;
		}

		// decrypt: AEAD checks the tag given to I and throws where it differs
		public byte[] vM(byte[] data)
		{
			if (this.aead)
			{
				return Gcm(data, false);
			}
			if (data.Length % 16 != 0)
			{
				throw new CryptographicException("Cipher text is not a whole number of blocks.");
			}
			byte[] output = new byte[data.Length];
			byte[] chain = (byte[])this.iv.Clone();
			using (ICryptoTransform decryptor = CreateAes().CreateDecryptor(this.key, null))
			{
				for (int offset = 0; offset < data.Length; offset += 16)
				{
					decryptor.TransformBlock(data, offset, 16, output, offset);
					for (int i = 0; i < 16; i++) output[offset + i] ^= chain[i];
					Array.Copy(data, offset, chain, 0, 16);
				}
			}
			this.iv = chain;
			return output;
		}

		// HMAC of the data with this direction's MAC key
		public byte[] vv(byte[] data)
		{
			using (HMAC hmac = CreateHmac(this.hashId, this.macKey))
			{
				return hmac.ComputeHash(data);
			}
		}

		private static Aes CreateAes()
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.ECB;
			aes.Padding = PaddingMode.None;
			return aes;
		}

		private void EncryptBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
		{
			if (this.block == null)
			{
				this.block = CreateAes().CreateEncryptor(this.key, null);
			}
			this.block.TransformBlock(input, inputOffset, 16, output, outputOffset);
		}

		// AES-GCM (NIST SP 800-38D) with a 96-bit nonce and a 128-bit tag
		private byte[] Gcm(byte[] data, bool encrypt)
		{
			byte[] h = new byte[16];
			EncryptBlock(new byte[16], 0, h, 0);
			byte[] counter = new byte[16];
			Array.Copy(this.nonce, 0, counter, 0, 12);
			counter[15] = 1;
			byte[] tagMask = new byte[16];
			EncryptBlock(counter, 0, tagMask, 0);
			byte[] output = new byte[data.Length];
			byte[] stream = new byte[16];
			for (int offset = 0; offset < data.Length; offset += 16)
			{
				for (int i = 15; i >= 12; i--)
				{
					if (++counter[i] != 0) break;
				}
				EncryptBlock(counter, 0, stream, 0);
				int count = Math.Min(16, data.Length - offset);
				for (int i = 0; i < count; i++) output[offset + i] = (byte)(data[offset + i] ^ stream[i]);
			}
			byte[] cipherText = encrypt ? output : data;
			byte[] aad = this.additionalData ?? ProviderBase.EmptyBytes;
			byte[] s = new byte[16];
			GhashUpdate(s, h, aad);
			GhashUpdate(s, h, cipherText);
			byte[] lengths = new byte[16];
			WriteBits(lengths, 0, aad.Length);
			WriteBits(lengths, 8, cipherText.Length);
			GhashUpdate(s, h, lengths);
			for (int i = 0; i < 16; i++) s[i] ^= tagMask[i];
			if (encrypt)
			{
				byte[] result = new byte[output.Length + 16];
				Array.Copy(output, 0, result, 0, output.Length);
				Array.Copy(s, 0, result, output.Length, 16);
				return result;
			}
			int diff = (this.tag == null || this.tag.Length != 16) ? 1 : 0;
			if (diff == 0) for (int i = 0; i < 16; i++) diff |= s[i] ^ this.tag[i];
			if (diff != 0)
			{
				throw new CryptographicException("AEAD tag mismatch.");
			}
			return output;
		}

		private static void WriteBits(byte[] target, int offset, long byteCount)
		{
			long bits = byteCount * 8;
			for (int i = 7; i >= 0; i--)
			{
				target[offset + i] = (byte)bits;
				bits >>= 8;
			}
		}

		private static void GhashUpdate(byte[] s, byte[] h, byte[] data)
		{
			for (int offset = 0; offset < data.Length; offset += 16)
			{
				int count = Math.Min(16, data.Length - offset);
				for (int i = 0; i < count; i++) s[i] ^= data[offset + i];
				GfMultiply(s, h);
			}
		}

		// s = s * h in GF(2^128), bit-reflected as GCM defines it
		private static void GfMultiply(byte[] s, byte[] h)
		{
			byte[] z = new byte[16];
			byte[] v = (byte[])h.Clone();
			for (int i = 0; i < 128; i++)
			{
				if ((s[i >> 3] & (0x80 >> (i & 7))) != 0)
				{
					for (int j = 0; j < 16; j++) z[j] ^= v[j];
				}
				bool lsb = (v[15] & 1) != 0;
				for (int j = 15; j > 0; j--) v[j] = (byte)((v[j] >> 1) | (v[j - 1] << 7));
				v[0] >>= 1;
				if (lsb) v[0] ^= 0xE1;
			}
			Array.Copy(z, s, 16);
		}

		// ---- hashes

		private static string HashName(int hashId)
		{
			switch (hashId)
			{
			case HashSha1: return "SHA1";
			case HashSha384: return "SHA384";
			case 5: return "SHA512";
			}
			return "SHA256";
		}

		private static int HashLength(int hashId)
		{
			switch (hashId)
			{
			case HashSha1: return 20;
			case HashSha384: return 48;
			case 5: return 64;
			}
			return 32;
		}

		// HMAC algorithm name of a hash id
		public static string vN(int hashId)
		{
			return "HMAC" + HashName(hashId);
		}

		private static HMAC CreateHmac(int hashId, byte[] key)
		{
			switch (hashId)
			{
			case HashSha1: return new HMACSHA1(key);
			case HashSha384: return new HMACSHA384(key);
			case 5: return new HMACSHA512(key);
			}
			return new HMACSHA256(key);
		}

		// HKDF-Extract (RFC 5869)
		public static byte[] V(int hashId, byte[] salt, byte[] inputKey)
		{
			if (salt == null || salt.Length == 0)
			{
				salt = new byte[HashLength(hashId)];
			}
			using (HMAC hmac = CreateHmac(hashId, salt))
			{
				return hmac.ComputeHash(inputKey ?? ProviderBase.EmptyBytes);
			}
		}

		// HKDF-Expand-Label (RFC 8446, 7.1)
		public static byte[] x(int hashId, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix)
		{
			context = context ?? ProviderBase.EmptyBytes;
			PacketBuffer info = new PacketBuffer();
			info.WriteUInt16(length);
			info.WriteByteValue(prefix.Length + label.Length);
			info.WriteBytes(prefix);
			info.WriteBytes(label);
			info.WriteByteValue(context.Length);
			info.WriteBytes(context);
			byte[] infoBytes = info.ToArray();
			byte[] result = new byte[length];
			byte[] previous = ProviderBase.EmptyBytes;
			using (HMAC hmac = CreateHmac(hashId, secret))
			{
				int offset = 0;
				for (byte counter = 1; offset < length; counter++)
				{
					byte[] input = HostNameMatcher.Concat(previous, infoBytes, new byte[] { counter });
					previous = hmac.ComputeHash(input);
					int count = Math.Min(previous.Length, length - offset);
					Array.Copy(previous, 0, result, offset, count);
					offset += count;
				}
			}
			return result;
		}

		// Derive-Secret (RFC 8446, 7.1)
		public static byte[] Ow(int hashId, byte[] secret, byte[] label, byte[] transcriptHash, byte[] prefix)
		{
			return x(hashId, secret, label, transcriptHash, HashLength(hashId), prefix);
		}

		// ---- suite lists

		public static string vq(int suite)
		{
			object[] entry = Find(suite);
			return entry == null ? "UNKNOWN_0x" + suite.ToString("X4") : (string)entry[1];
		}

		// whether a list holds an elliptic-curve suite
		public static bool vR(int[] suites)
		{
			for (int i = 0; i < suites.Length; i++)
			{
				object[] entry = Find(suites[i]);
				if (entry != null && ((int)entry[2] == KxEcdheRsa || (int)entry[2] == KxEcdheEcdsa)) return true;
			}
			return false;
		}

		// whether a suite is a TLS 1.3 one
		public static bool vi(int suite)
		{
			object[] entry = Find(suite);
			return entry != null && (int)entry[2] == KxTls13;
		}

		private static bool Matches(string pattern, string name)
		{
			if (pattern == null || pattern.Length == 0 || pattern == "*") return true;
			string[] names = pattern.Split(new char[] { ';', ',', ':' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i].Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		private static bool Usable(object[] entry, int version)
		{
			int kx = (int)entry[2];
			if (kx == KxTls13) return version >= 772;
			if ((bool)entry[4] || (int)entry[5] != HashSha1) return version >= 771;
			return true;
		}

		// the suites a client offers, most preferred first
		public static int[] OX(string pattern, int version, bool allowWeakDh, int protocolMask, bool fipsOnly)
		{
			ArrayList list = new ArrayList();
			for (int i = 0; i < Suites.Length; i++)
			{
				if (Usable(Suites[i], version) && Matches(pattern, (string)Suites[i][1]))
				{
					list.Add(Suites[i][0]);
				}
			}
			return (int[])list.ToArray(typeof(int));
		}

		// the suite a server picks from a client's list
		public static CipherNames M(int[] suites, CertificateHandle certificate, ObjectList2 groups, string pattern, bool requireClientCertificate, bool allowWeakDh, bool tls13, int version)
		{
			for (int i = 0; i < suites.Length; i++)
			{
				object[] entry = Find(suites[i]);
				if (entry == null || !Usable(entry, version) || !Matches(pattern, (string)entry[1])) continue;
				if (tls13 != ((int)entry[2] == KxTls13)) continue;
				if (!tls13 && (int)entry[2] != KxRsa && (groups == null || groups.Count == 0)) continue;
				return new CipherNames(entry);
			}
			return null;
		}

		// ---- ServerHello of OcspClient.cs
		public static string GetName(int suite)
		{
			return vq(suite);
		}
	}
}
