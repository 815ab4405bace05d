using System;
using System.Numerics;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The managed RSA of RsaEngineWrapper (PKCS #1 v2.2): raw RSA on System.Numerics.BigInteger with
	/// PKCS #1 v1.5 and OAEP encryption, PKCS #1 v1.5 and PSS signatures over a given hash (MGF1 with its own
	/// hash). Keys are made by the framework's RSA.
	/// </summary>
	internal sealed class RsaCore
	{
		private RSAParameters key;
		private bool hasKey = false;
		private int keySize = 2048;

		public int KeySize
		{
			set { keySize = value; }
		}

		public void ImportParameters(RSAParameters parameters)
		{
			key = parameters;
			hasKey = true;
			keySize = BitLength(ToInteger(parameters.Modulus));
		}

		// the key (made first when there is none), with or without its private part
		public RSAParameters j(bool includePrivate, bool newKey)
		{
			if (!hasKey || newKey)
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize))
				{
					rsa.PersistKeyInCsp = false;
					ImportParameters(rsa.ExportParameters(true));
				}
			}
			if (includePrivate) return key;
			RSAParameters publicKey = new RSAParameters();
			publicKey.Modulus = key.Modulus;
			publicKey.Exponent = key.Exponent;
			return publicKey;
		}

		// forget the key
		public void a()
		{
			key = new RSAParameters();
			hasKey = false;
		}

		// encrypt: OAEP or PKCS #1 v1.5 padding
		public byte[] J(byte[] data, bool useOaep, byte[] label, string hashAlgorithm, string mgfHashAlgorithm)
		{
			int k = ModulusLength();
			byte[] block = new byte[k];
			if (useOaep)
			{
				HashAlgorithm hash = Hash(hashAlgorithm);
				int hLen = hash.HashSize / 8;
				if (data.Length > k - 2 * hLen - 2) throw new CryptographicException("Message too long.");
				byte[] db = new byte[k - hLen - 1];
				Array.Copy(hash.ComputeHash(label ?? new byte[0]), db, hLen);
				db[db.Length - data.Length - 1] = 1;
				Array.Copy(data, 0, db, db.Length - data.Length, data.Length);
				byte[] seed = HashHelper.GetRandomBytes(hLen);
				Xor(db, Mgf1(seed, db.Length, mgfHashAlgorithm ?? hashAlgorithm));
				Xor(seed, Mgf1(db, hLen, mgfHashAlgorithm ?? hashAlgorithm));
				Array.Copy(seed, 0, block, 1, hLen);
				Array.Copy(db, 0, block, 1 + hLen, db.Length);
			}
			else
			{
				if (data.Length > k - 11) throw new CryptographicException("Message too long.");
				block[1] = 2;
				byte[] padding = new byte[k - data.Length - 3];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetNonZeroBytes(padding);
				Array.Copy(padding, 0, block, 2, padding.Length);
				Array.Copy(data, 0, block, k - data.Length, data.Length);
			}
			return ToBytes(BigInteger.ModPow(ToInteger(block), ToInteger(key.Exponent), ToInteger(key.Modulus)), k);
		}

		// decrypt
		public byte[] P(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashAlgorithm)
		{
			int k = ModulusLength();
			byte[] block = ToBytes(Private(ToInteger(data)), k);
			if (useOaep)
			{
				HashAlgorithm hash = Hash((string)hashAlgorithm);
				int hLen = hash.HashSize / 8;
				byte[] seed = new byte[hLen];
				byte[] db = new byte[k - hLen - 1];
				Array.Copy(block, 1, seed, 0, hLen);
				Array.Copy(block, 1 + hLen, db, 0, db.Length);
				Xor(seed, Mgf1(db, hLen, mgfHashAlgorithm ?? (string)hashAlgorithm));
				Xor(db, Mgf1(seed, db.Length, mgfHashAlgorithm ?? (string)hashAlgorithm));
				byte[] labelHash = hash.ComputeHash(label ?? new byte[0]);
				bool valid = block[0] == 0;
				for (int i = 0; i < hLen; i++) valid &= db[i] == labelHash[i];
				int index = hLen;
				while (index < db.Length && db[index] == 0) index++;
				if (!valid || index == db.Length || db[index] != 1) throw new CryptographicException("Error occurred while decoding OAEP padding.");
				byte[] message = new byte[db.Length - index - 1];
				Array.Copy(db, index + 1, message, 0, message.Length);
				return message;
			}
			if (block[0] != 0 || block[1] != 2) throw new CryptographicException("Error occurred while decoding PKCS1 padding.");
			int separator = 2;
			while (separator < k && block[separator] != 0) separator++;
			if (separator == k || separator < 10) throw new CryptographicException("Error occurred while decoding PKCS1 padding.");
			byte[] result = new byte[k - separator - 1];
			Array.Copy(block, separator + 1, result, 0, result.Length);
			return result;
		}

		// sign a hash: PSS (saltLength -1: the hash length) or PKCS #1 v1.5 (hash "RAW": no DigestInfo)
		public byte[] y(byte[] hashValue, string hashAlgorithm, bool usePss, string mgfHashAlgorithm, int saltLength)
		{
			int k = ModulusLength();
			int bits = BitLength(ToInteger(key.Modulus));
			byte[] encoded = usePss ? PssEncode(hashValue, hashAlgorithm, mgfHashAlgorithm, saltLength, bits - 1) : Pkcs1Encode(hashValue, hashAlgorithm, k);
			return ToBytes(Private(ToInteger(encoded)), k);
		}

		// verify a signature of a hash
		public bool l(byte[] signature, string hashAlgorithm, byte[] hashValue, bool usePss, string mgfHashAlgorithm, int saltLength, bool strict)
		{
			int k = ModulusLength();
			if (signature.Length > k) return false;
			BigInteger s = ToInteger(signature);
			BigInteger n = ToInteger(key.Modulus);
			if (s >= n) return false;
			byte[] encoded = ToBytes(BigInteger.ModPow(s, ToInteger(key.Exponent), n), k);
			if (usePss)
			{
				return PssVerify(hashValue, encoded, hashAlgorithm, mgfHashAlgorithm, saltLength, BitLength(n) - 1);
			}
			byte[] expected = Pkcs1Encode(hashValue, hashAlgorithm, k);
			int difference = 0;
			for (int i = 0; i < k; i++) difference |= expected[i] ^ encoded[i];
			return difference == 0;
		}

		private byte[] PssEncode(byte[] mHash, string hashAlgorithm, string mgfHashAlgorithm, int saltLength, int emBits)
		{
			HashAlgorithm hash = Hash(hashAlgorithm);
			int hLen = hash.HashSize / 8;
			int sLen = saltLength < 0 ? hLen : saltLength;
			int emLen = (emBits + 7) / 8;
			if (emLen < hLen + sLen + 2) throw new CryptographicException("Encoding error: the key is too short for this hash and salt.");
			byte[] salt = HashHelper.GetRandomBytes(sLen);
			byte[] h = hash.ComputeHash(Concat(new byte[8], mHash, salt));
			byte[] db = new byte[emLen - hLen - 1];
			db[emLen - sLen - hLen - 2] = 1;
			Array.Copy(salt, 0, db, db.Length - sLen, sLen);
			Xor(db, Mgf1(h, db.Length, mgfHashAlgorithm ?? hashAlgorithm));
			db[0] &= (byte)(0xff >> (8 * emLen - emBits));
			byte[] em = new byte[emLen];
			Array.Copy(db, em, db.Length);
			Array.Copy(h, 0, em, db.Length, hLen);
			em[emLen - 1] = 0xbc;
			return em;
		}

		private bool PssVerify(byte[] mHash, byte[] encoded, string hashAlgorithm, string mgfHashAlgorithm, int saltLength, int emBits)
		{
			HashAlgorithm hash = Hash(hashAlgorithm);
			int hLen = hash.HashSize / 8;
			int emLen = (emBits + 7) / 8;
			byte[] em = new byte[emLen];
			Array.Copy(encoded, encoded.Length - emLen, em, 0, emLen);
			if (encoded.Length > emLen && encoded[0] != 0) return false;
			if (em[emLen - 1] != 0xbc || emLen < hLen + 2) return false;
			byte[] db = new byte[emLen - hLen - 1];
			byte[] h = new byte[hLen];
			Array.Copy(em, db, db.Length);
			Array.Copy(em, db.Length, h, 0, hLen);
			if ((db[0] & ~(0xff >> (8 * emLen - emBits))) != 0) return false;
			Xor(db, Mgf1(h, db.Length, mgfHashAlgorithm ?? hashAlgorithm));
			db[0] &= (byte)(0xff >> (8 * emLen - emBits));
			int index = 0;
			while (index < db.Length && db[index] == 0) index++;
			if (index == db.Length || db[index] != 1) return false;
			int sLen = db.Length - index - 1;
			if (saltLength >= 0 && sLen != saltLength) return false;
			byte[] salt = new byte[sLen];
			Array.Copy(db, index + 1, salt, 0, sLen);
			byte[] check = hash.ComputeHash(Concat(new byte[8], mHash, salt));
			int difference = 0;
			for (int i = 0; i < hLen; i++) difference |= check[i] ^ h[i];
			return difference == 0;
		}

		// EMSA-PKCS1-v1_5 of a hash
		private static byte[] Pkcs1Encode(byte[] hashValue, string hashAlgorithm, int k)
		{
			byte[] t = hashValue;
			string name = (hashAlgorithm ?? "").ToUpperInvariant().Replace("-", "");
			if (name.Length > 0 && name != "RAW")
			{
				string oid = CryptoConfig.MapNameToOID(name == "SHA" ? "SHA1" : name);
				if (oid == null) throw new CryptographicException("Hash algorithm " + hashAlgorithm + " is not supported.");
				byte[] oidBytes = CryptoConfig.EncodeOID(oid);
				// SEQUENCE { SEQUENCE { oid, NULL }, OCTET STRING hash }
				byte[] algorithm = Concat(new byte[] { 0x30, (byte)(oidBytes.Length + 2) }, oidBytes, new byte[] { 0x05, 0x00 });
				byte[] digest = Concat(new byte[] { 0x04, (byte)hashValue.Length }, hashValue, new byte[0]);
				t = Concat(new byte[] { 0x30, (byte)(algorithm.Length + digest.Length) }, algorithm, digest);
			}
			if (t.Length > k - 11) throw new CryptographicException("Intended encoded message length too short.");
			byte[] em = new byte[k];
			em[1] = 1;
			for (int i = 2; i < k - t.Length - 1; i++) em[i] = 0xff;
			Array.Copy(t, 0, em, k - t.Length, t.Length);
			return em;
		}

		private byte[] Mgf1(byte[] seed, int length, string hashAlgorithm)
		{
			HashAlgorithm hash = Hash(hashAlgorithm);
			byte[] mask = new byte[length];
			int offset = 0;
			for (uint counter = 0; offset < length; counter++)
			{
				byte[] c = { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
				byte[] block = hash.ComputeHash(Concat(seed, c, new byte[0]));
				int count = Math.Min(block.Length, length - offset);
				Array.Copy(block, 0, mask, offset, count);
				offset += count;
			}
			return mask;
		}

		private BigInteger Private(BigInteger value)
		{
			if (!hasKey || key.D == null) throw new CryptographicException("The key does not hold a private part.");
			BigInteger n = ToInteger(key.Modulus);
			if (value >= n) throw new CryptographicException("The data is larger than the modulus.");
			return BigInteger.ModPow(value, ToInteger(key.D), n);
		}

		private int ModulusLength()
		{
			if (!hasKey) j(false, false);
			return (BitLength(ToInteger(key.Modulus)) + 7) / 8;
		}

		private static HashAlgorithm Hash(string name)
		{
			return HashHelper.CreateHash(name == null || name.Length == 0 ? "SHA1" : name);
		}

		private static void Xor(byte[] target, byte[] mask)
		{
			for (int i = 0; i < target.Length; i++) target[i] ^= mask[i];
		}

		private static byte[] Concat(byte[] first, byte[] second, byte[] third)
		{
			byte[] result = new byte[first.Length + second.Length + third.Length];
			Array.Copy(first, result, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			Array.Copy(third, 0, result, first.Length + second.Length, third.Length);
			return result;
		}

		private static int BitLength(BigInteger value)
		{
			int bits = 0;
			for (BigInteger rest = BigInteger.Abs(value); rest > 0; rest >>= 1) bits++;
			return bits;
		}

		private static BigInteger ToInteger(byte[] bigEndian)
		{
			byte[] little = new byte[bigEndian.Length + 1];
			for (int i = 0; i < bigEndian.Length; i++) little[i] = bigEndian[bigEndian.Length - 1 - i];
			return new BigInteger(little);
		}

		private static byte[] ToBytes(BigInteger value, int length)
		{
			byte[] little = value.ToByteArray();
			byte[] result = new byte[length];
			for (int i = 0; i < length && i < little.Length; i++) result[length - 1 - i] = little[i];
			return result;
		}
	}
}
