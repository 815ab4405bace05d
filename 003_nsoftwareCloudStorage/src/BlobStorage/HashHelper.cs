using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// Byte and hash helpers of the engines.
	/// </summary>
	internal static class HashHelper
	{
		// set length bytes of data from offset to zero
		public static void Clear(byte[] data, int offset, int length)
		{
			Array.Clear(data, offset, length);
		}

		// random bytes
		public static byte[] GetRandomBytes(int length)
		{
			byte[] bytes = new byte[length];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return bytes;
		}

		// the hash algorithm of a name (SHA1, SHA256, MD5, RIPEMD160 ...)
		public static HashAlgorithm CreateHash(string hashName)
		{
			string name = hashName == null ? "" : hashName.Replace("-", "").ToUpperInvariant();
			switch (name)
			{
				case "MD5": return MD5.Create();
				case "SHA1": case "SHA": return SHA1.Create();
				case "SHA256": return SHA256.Create();
				case "SHA384": return SHA384.Create();
				case "SHA512": return SHA512.Create();
				case "RIPEMD160": return new RIPEMD160Managed();
			}
			HashAlgorithm algorithm = HashAlgorithm.Create(hashName);
			if (algorithm == null) throw new CryptographicException("Hash algorithm " + hashName + " is not supported.");
			return algorithm;
		}

		// hash size in bits
		public static int GetHashSize(HashAlgorithm algorithm)
		{
			return algorithm.HashSize;
		}

		// the value of a finished hash
		public static byte[] GetHashValue(HashAlgorithm algorithm)
		{
			return algorithm.Hash;
		}
		
		// a hash algorithm by name; provider: 1 managed, 2 FIPS, 3 platform (all the platform's here)
		public static System.Security.Cryptography.HashAlgorithm CreatePlatformHash(string name, int provider)
		{
			string key = (name ?? "").Replace("-", "").ToUpperInvariant();
			System.Security.Cryptography.HashAlgorithm algorithm;
			switch (key)
			{
				case "MD5": algorithm = System.Security.Cryptography.MD5.Create(); break;
				case "SHA1": algorithm = System.Security.Cryptography.SHA1.Create(); break;
				case "SHA256": algorithm = System.Security.Cryptography.SHA256.Create(); break;
				case "SHA384": algorithm = System.Security.Cryptography.SHA384.Create(); break;
				case "SHA512": algorithm = System.Security.Cryptography.SHA512.Create(); break;
				default: throw new System.Security.Cryptography.CryptographicException("Unsupported hash algorithm: " + name);
			}
			return algorithm;
		}

		// the digest of data by the named hash
		public static byte[] ComputePlatformHash(string name, byte[] data)
		{
			using (System.Security.Cryptography.HashAlgorithm algorithm = CreatePlatformHash(name, 3))
			{
				return algorithm.ComputeHash(data);
			}
		}

		// PBKDF2 (RFC 8018) with the named HMAC: length bytes from password and salt
		public static byte[] Pbkdf2(int iterations, string hmacName, byte[] password, byte[] salt, int length)
		{
			using (System.Security.Cryptography.HMAC hmac = System.Security.Cryptography.HMAC.Create(hmacName))
			{
				if (hmac == null) throw new System.Security.Cryptography.CryptographicException("Unsupported HMAC: " + hmacName);
				hmac.Key = password;
				byte[] result = new byte[length];
				int done = 0;
				for (int block = 1; done < length; block++)
				{
					byte[] input = new byte[salt.Length + 4];
					Array.Copy(salt, input, salt.Length);
					input[salt.Length] = (byte)(block >> 24);
					input[salt.Length + 1] = (byte)(block >> 16);
					input[salt.Length + 2] = (byte)(block >> 8);
					input[salt.Length + 3] = (byte)block;
					byte[] u = hmac.ComputeHash(input);
					byte[] t = (byte[])u.Clone();
					for (int i = 1; i < iterations; i++)
					{
						u = hmac.ComputeHash(u);
						for (int k = 0; k < t.Length; k++) t[k] ^= u[k];
					}
					int count = Math.Min(t.Length, length - done);
					Array.Copy(t, 0, result, done, count);
					done += count;
				}
				return result;
			}
		}

		// a symmetric cipher by name (the ones the platform has)
		public static System.Security.Cryptography.SymmetricAlgorithm CreateCipher(string name)
		{
			switch ((name ?? "").ToLowerInvariant())
			{
				case "aes": return System.Security.Cryptography.Aes.Create();
				case "rijndael": return System.Security.Cryptography.Rijndael.Create();
				case "des": return System.Security.Cryptography.DES.Create();
				case "3des": return System.Security.Cryptography.TripleDES.Create();
				case "aes-gcm": return new GcmAlgorithm();
				case "rc2": return System.Security.Cryptography.RC2.Create();
				default: throw new System.Security.Cryptography.CryptographicException("Unsupported algorithm: " + name);
			}
		}

		// key size in bits
		public static void SetKeySize(System.Security.Cryptography.SymmetricAlgorithm algorithm, int keySize) { algorithm.KeySize = keySize; }
		public static int GetKeySize(System.Security.Cryptography.SymmetricAlgorithm algorithm) { return algorithm.KeySize; }

		// block size in bits
		public static int GetBlockSize(System.Security.Cryptography.SymmetricAlgorithm algorithm) { return algorithm.BlockSize; }

		public static void SetKey(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] key) { algorithm.Key = key; }
		public static void SetIV(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] iv) { algorithm.IV = iv; }
		public static void SetMode(System.Security.Cryptography.SymmetricAlgorithm algorithm, System.Security.Cryptography.CipherMode mode) { algorithm.Mode = mode; }
		public static void SetPadding(System.Security.Cryptography.SymmetricAlgorithm algorithm, System.Security.Cryptography.PaddingMode padding) { algorithm.Padding = padding; }

		// RSA PKCS#1 v1.5 signature of data with the named hash
		public static byte[] SignRsa(RSA key, byte[] data, string hashName)
		{
			string name = (hashName ?? "").Replace("-", "").ToUpperInvariant();
			HashAlgorithmName hash = name == "SHA1" ? HashAlgorithmName.SHA1 : name == "SHA384" ? HashAlgorithmName.SHA384 : name == "SHA512" ? HashAlgorithmName.SHA512 : HashAlgorithmName.SHA256;
			return key.SignData(data, hash, RSASignaturePadding.Pkcs1);
		}

		// ---- OCSP, certificate helper
		// the hash of data with the named algorithm
		public static byte[] ComputeHash(string hashName, byte[] data)
		{
			using (HashAlgorithm algorithm = CreateHash(hashName))
			{
				return algorithm.ComputeHash(data);
			}
		}

		// --- EdwardsDsa: ECDSA signatures as DER SEQUENCE { INTEGER r, INTEGER s } ---
		// the DER encoding of r and s (unsigned big-endian bytes)
		public static byte[] EncodeDerSignature(byte[] r, byte[] s)
		{
			byte[] first = DerInteger(r);
			byte[] second = DerInteger(s);
			byte[] content = new byte[first.Length + second.Length];
			Array.Copy(first, content, first.Length);
			Array.Copy(second, 0, content, first.Length, second.Length);
			return DerItem(0x30, content);
		}

		// r and s of a DER-encoded signature into parts; false where signature is not one
		public static bool DecodeDerSignature(byte[] signature, SignatureBlob parts)
		{
			int offset = 0;
			byte[] sequence = DerRead(signature, ref offset, 0x30);
			if (sequence == null || offset != signature.Length) return false;
			offset = 0;
			byte[] r = DerRead(sequence, ref offset, 0x02);
			byte[] s = r == null ? null : DerRead(sequence, ref offset, 0x02);
			if (s == null || offset != sequence.Length) return false;
			parts.t = r;
			parts.p = s;
			return true;
		}

		private static byte[] DerInteger(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) start++;
			bool pad = value.Length == 0 || (value[start] & 0x80) != 0;
			byte[] content = new byte[value.Length - start + (pad ? 1 : 0)];
			Array.Copy(value, start, content, pad ? 1 : 0, value.Length - start);
			return DerItem(0x02, content);
		}

		private static byte[] DerItem(byte tag, byte[] content)
		{
			int lengthBytes = content.Length < 128 ? 0 : content.Length < 256 ? 1 : 2;
			byte[] item = new byte[2 + lengthBytes + content.Length];
			item[0] = tag;
			if (lengthBytes == 0) item[1] = (byte)content.Length;
			else
			{
				item[1] = (byte)(0x80 | lengthBytes);
				for (int i = 0; i < lengthBytes; i++) item[2 + i] = (byte)(content.Length >> (8 * (lengthBytes - 1 - i)));
			}
			Array.Copy(content, 0, item, 2 + lengthBytes, content.Length);
			return item;
		}

		private static byte[] DerRead(byte[] data, ref int offset, byte tag)
		{
			if (data == null || offset + 2 > data.Length || data[offset] != tag) return null;
			int length = data[offset + 1];
			int position = offset + 2;
			if ((length & 0x80) != 0)
			{
				int count = length & 0x7F;
				if (count == 0 || count > 2 || position + count > data.Length) return null;
				length = 0;
				for (int i = 0; i < count; i++) length = (length << 8) | data[position++];
			}
			if (position + length > data.Length) return null;
			byte[] content = new byte[length];
			Array.Copy(data, position, content, 0, length);
			offset = position + length;
			return content;
		}

		// --- verify a signature of data with a public key: RSAParameters (PKCS#1 v1.5 with the named
		// hash), DSAParameters (r || s over SHA-1), EdKeyParameters (EdDSA over the data where hashName is
		// null, else ECDSA over the named hash of the data, DER or r || s) ---
		public static bool Verify(object key, byte[] signature, byte[] data, string hashName)
		{
			if (key is RSAParameters)
			{
				using (RSA rsa = RSA.Create())
				{
					rsa.ImportParameters((RSAParameters)key);
					return rsa.VerifyData(data, signature, HashName(hashName), RSASignaturePadding.Pkcs1);
				}
			}
			if (key is DSAParameters)
			{
				using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
				{
					dsa.ImportParameters((DSAParameters)key);
					return dsa.VerifyData(data, signature);
				}
			}
			if (key is EdKeyParameters)
			{
				EdwardsDsa dsa = new EdwardsDsa();
				dsa.ImportKeyParameters((EdKeyParameters)key);
				if (hashName == null) return dsa.VerifyData(data, signature);
				return dsa.VerifyHash(CreateHash(hashName).ComputeHash(data), signature);
			}
			throw new CryptographicException("Unsupported key type.");
		}

		// the HashAlgorithmName of a hash name (SHA1, SHA-256 ...)
		internal static HashAlgorithmName HashName(string hashName)
		{
			string name = (hashName ?? "").Replace("-", "").ToUpperInvariant();
			return name == "SHA1" ? HashAlgorithmName.SHA1 : name == "SHA384" ? HashAlgorithmName.SHA384 : name == "SHA512" ? HashAlgorithmName.SHA512 : name == "MD5" ? HashAlgorithmName.MD5 : HashAlgorithmName.SHA256;
		}

		// ---- CertificateHelper: signatures with the key parameters the certificate gives
		// (RSAParameters, DSAParameters, EdKeyParameters of an ECDSA or EdDSA key; EdDSA without a hash);
		// Verify (above) verifies them
		public static byte[] Sign(object key, byte[] data, string hashName)
		{
			if (key is RSAParameters)
			{
				if (((RSAParameters)key).D == null) throw new CryptographicException("The certificate has no private key.");
				return CipherFactory.Sign((RSAParameters)key, data, hashName);
			}
			if (key is DSAParameters)
			{
				return CipherFactory.Sign((DSAParameters)key, data, hashName);
			}
			return CipherFactory.Sign(EcPublicParams.FromKeyParameters((EdKeyParameters)key), data, hashName);
		}

		// an unsigned number without its leading zero bytes
		public static byte[] TrimLeadingZeros(byte[] value)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) start++;
			return ByteSlicer.T(value, start, value.Length - start);
		}

		public static KeyedHashAlgorithm CreateHmac(string hmacName)
		{
			return CipherFactory.CreateHmac(hmacName);
		}

		public static void SetHmacKey(KeyedHashAlgorithm hmac, byte[] key)
		{
			CipherFactory.SetHmacKey(hmac, key);
		}
	}
}
