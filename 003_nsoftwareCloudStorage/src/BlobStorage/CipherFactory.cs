using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The crypto helpers (hashes, RSA key parameters) as the mono crypto classes call them: the same work as
	/// HashHelper under the other member names of that code.
	/// </summary>
	internal static class CipherFactory
	{
		// hash size in bits
		public static int GetHashSize(HashAlgorithm algorithm)
		{
			return HashHelper.GetHashSize(algorithm);
		}

		// the HMAC of a name (HMACSHA1, HMACSHA256...)
		public static KeyedHashAlgorithm CreateHmac(string hmacName)
		{
			KeyedHashAlgorithm hmac = HMAC.Create(hmacName);
			if (hmac == null) throw new CryptographicException("Could not create keyed hash algorithm: \"" + hmacName + "\" not supported.");
			return hmac;
		}

		// set the key of an HMAC
		public static void SetHmacKey(KeyedHashAlgorithm hmac, byte[] key)
		{
			hmac.Key = key;
		}

		// count random bytes into data from offset
		public static void FillRandom(byte[] data, int offset, int count)
		{
			byte[] random = HashHelper.GetRandomBytes(count);
			Array.Copy(random, 0, data, offset, count);
		}

		// the unsigned big-endian bytes of a number
		public static byte[] GetUnsignedBytes(BigNumber number)
		{
			return number.ToUnsignedByteArray();
		}

		// whether size is one of the legal key sizes
		public static bool IsLegalKeySize(KeySizes[] legalSizes, int size)
		{
			foreach (KeySizes range in legalSizes)
			{
				if (range.SkipSize == 0 ? size == range.MinSize : size >= range.MinSize && size <= range.MaxSize && (size - range.MinSize) % range.SkipSize == 0)
				{
					return true;
				}
			}
			return false;
		}

		// the error of a key size not among the legal ones
		public static void ThrowInvalidKeySize(KeySizes[] legalSizes)
		{
			throw new CryptographicException("Specified key is not a valid size for this algorithm.");
		}

		// RSA parameters as RSACryptoServiceProvider takes them: modulus and exponent without leading zero
		// bytes, the private exponent as long as the modulus, the CRT values half as long
		public static void NormalizeRsaParameters(ref RSAParameters parameters)
		{
			parameters.Modulus = TrimLeadingZeros(parameters.Modulus);
			parameters.Exponent = TrimLeadingZeros(parameters.Exponent);
			if (parameters.Modulus == null) return;
			int length = parameters.Modulus.Length;
			int half = (length + 1) / 2;
			parameters.D = FitLength(parameters.D, length);
			parameters.P = FitLength(parameters.P, half);
			parameters.Q = FitLength(parameters.Q, half);
			parameters.DP = FitLength(parameters.DP, half);
			parameters.DQ = FitLength(parameters.DQ, half);
			parameters.InverseQ = FitLength(parameters.InverseQ, half);
		}

		private static byte[] TrimLeadingZeros(byte[] value)
		{
			if (value == null) return null;
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) start++;
			if (start == 0) return value;
			byte[] result = new byte[value.Length - start];
			Array.Copy(value, start, result, 0, result.Length);
			return result;
		}

		private static byte[] FitLength(byte[] value, int length)
		{
			if (value == null) return null;
			value = TrimLeadingZeros(value);
			if (value.Length >= length) return value;
			byte[] result = new byte[length];
			Array.Copy(value, 0, result, length - value.Length, value.Length);
			return result;
		}

		// RequestSigner (s3compat): the hash of data by a hash name ("sha-256"), the HMAC of data under key by an
		// HMAC name ("HMACSHA256", "hmacSHA1")
		public static byte[] HashData(string hashName, byte[] data)
		{
			return HashHelper.ComputePlatformHash(hashName, data);
		}

		public static byte[] ComputeHmac(string hmacName, byte[] key, byte[] data)
		{
			using (KeyedHashAlgorithm hmac = CreateHmac(hmacName.ToUpperInvariant()))
			{
				SetHmacKey(hmac, key);
				return hmac.ComputeHash(data);
			}
		}

		// --- EdDsaAlgorithm: ECDSA signatures as DER SEQUENCE { INTEGER r, INTEGER s } ---
		public static byte[] EncodeDerSignature(byte[] r, byte[] s)
		{
			return HashHelper.EncodeDerSignature(r, s);
		}

		public static bool DecodeDerSignature(byte[] signature, EcdsaSignatureParts parts)
		{
			return HashHelper.DecodeDerSignature(signature, parts);
		}

		// ---- CertificateBuilder: certificates, requests and key stores

		// the signature of data: RSA PKCS#1 v1.5, DSA (r and s, each as long as q) or ECDSA (r and s, each
		// as long as the field) over the named hash, EdDSA over the data itself
		public static byte[] Sign(RSAParameters key, byte[] data, string hashName)
		{
			using (RSA rsa = RSA.Create())
			{
				NormalizeRsaParameters(ref key);
				rsa.ImportParameters(key);
				return rsa.SignData(data, ToHashName(hashName), RSASignaturePadding.Pkcs1);
			}
		}

		public static byte[] Sign(DSAParameters key, byte[] data, string hashName)
		{
			using (DSA dsa = DSA.Create())
			{
				dsa.ImportParameters(key);
				return dsa.SignData(data, ToHashName(hashName));
			}
		}

		public static byte[] Sign(EcPublicParams key, byte[] data, string hashName)
		{
			EdwardsDsa signer = new EdwardsDsa();
			signer.ImportKeyParameters(key.ToKeyParameters());
			if (key.IsEdwards())
			{
				return signer.SignData(data);
			}
			return signer.SignHash(HashHelper.CreateHash(hashName).ComputeHash(data));
		}

		public static bool Verify(RSAParameters key, byte[] signature, byte[] data, string hashName)
		{
			using (RSA rsa = RSA.Create())
			{
				NormalizeRsaParameters(ref key);
				rsa.ImportParameters(new RSAParameters { Modulus = key.Modulus, Exponent = key.Exponent });
				return rsa.VerifyData(data, signature, ToHashName(hashName), RSASignaturePadding.Pkcs1);
			}
		}

		public static bool Verify(DSAParameters key, byte[] signature, byte[] data, string hashName)
		{
			using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
			{
				dsa.ImportParameters(new DSAParameters { P = key.P, Q = key.Q, G = key.G, Y = key.Y });
				return dsa.VerifyData(data, signature);
			}
		}

		public static bool Verify(EcPublicParams key, byte[] signature, byte[] data, string hashName)
		{
			EdwardsDsa verifier = new EdwardsDsa();
			verifier.ImportKeyParameters(key.ToKeyParameters());
			if (key.IsEdwards())
			{
				return verifier.VerifyData(data, signature);
			}
			return verifier.VerifyHash(HashHelper.CreateHash(hashName).ComputeHash(data), signature);
		}

		private static HashAlgorithmName ToHashName(string hashName)
		{
			switch ((hashName ?? "").Replace("-", "").ToUpperInvariant())
			{
				case "MD5": return HashAlgorithmName.MD5;
				case "SHA1": return HashAlgorithmName.SHA1;
				case "SHA384": return HashAlgorithmName.SHA384;
				case "SHA512": return HashAlgorithmName.SHA512;
				case "SHA256": return HashAlgorithmName.SHA256;
				default: throw new CryptographicException("Unsupported hash: " + hashName);
			}
		}

		// an unsigned big-endian number as the content of a positive INTEGER
		public static byte[] ToUnsignedInteger(byte[] value)
		{
			if (value.Length > 0 && value[0] >= 128)
			{
				byte[] result = new byte[value.Length + 1];
				Array.Copy(value, 0, result, 1, value.Length);
				return result;
			}
			return value;
		}

		public static HashAlgorithm CreateHash(string hashName) { return HashHelper.CreateHash(hashName); }
		public static byte[] GetHash(HashAlgorithm algorithm) { return algorithm.Hash; }
		public static SymmetricAlgorithm CreateSymmetric(string name) { return HashHelper.CreateCipher(name); }
		public static SymmetricAlgorithm CreateSymmetricAlgorithm(string name) { return HashHelper.CreateCipher(name.Equals("tripledes") ? "3des" : name); }
		public static void SetMode(SymmetricAlgorithm algorithm, CipherMode mode) { algorithm.Mode = mode; }
		public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode) { algorithm.Mode = mode; }
		public static void SetPadding(SymmetricAlgorithm algorithm, PaddingMode padding) { algorithm.Padding = padding; }
		public static byte[] DerivePbkdf2(int iterations, string hmacName, byte[] password, byte[] salt, int length) { return HashHelper.Pbkdf2(iterations, hmacName, password, salt, length); }
		public static byte[] RandomBytes(int length) { return HashHelper.GetRandomBytes(length); }
		public static void FillRandom(byte[] data) { using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(data); }

		// DSA parameters without leading zero bytes
		public static void NormalizeDsaParameters(ref DSAParameters parameters)
		{
			parameters.P = TrimLeadingZeros(parameters.P);
			parameters.Q = TrimLeadingZeros(parameters.Q);
			parameters.G = TrimLeadingZeros(parameters.G);
			parameters.Y = TrimLeadingZeros(parameters.Y);
			parameters.X = TrimLeadingZeros(parameters.X);
		}

		// the key store's names (KeyStore.cs)
		public static void SetKeySize(SymmetricAlgorithm algorithm, int keySize) { algorithm.KeySize = keySize; }

		// ---- async TLS engine: CipherSuite, TlsContext
		// the HMAC of a name from the platform provider
		public static KeyedHashAlgorithm CreateHmac(string hmacName, bool platform)
		{
			return CreateHmac(hmacName);
		}

		// the IV / key of a cipher
		public static void SetIV(SymmetricAlgorithm algorithm, byte[] iv)
		{
			if (algorithm is AeadAlgorithmBase) ((AeadAlgorithmBase)algorithm).SetIV(iv);
			else algorithm.IV = iv;
		}

		public static byte[] GetIV(SymmetricAlgorithm algorithm)
		{
			return algorithm.IV;
		}

		public static void SetKey(SymmetricAlgorithm algorithm, byte[] key)
		{
			if (algorithm is AeadAlgorithmBase) ((AeadAlgorithmBase)algorithm).SetKey(key);
			else algorithm.Key = key;
		}

		// a TLS record cipher by name (AES-GCM, AES, 3DES...) from a provider
		public static SymmetricAlgorithm CreateCipher(string cipherName, int provider)
		{
			return CreateSymmetric(cipherName);
		}

		// a hash by name, MD5SHA1 the TLS 1.0/1.1 handshake hash (MD5 and SHA-1 side by side)
		public static HashAlgorithm CreateTlsHash(string hashName)
		{
			if (hashName == "MD5SHA1") return new Md5Sha1Hash();
			return CreateHash(hashName);
		}

		// an asymmetric algorithm of a name, its key size, its parameters
		public static object CreateAsymmetric(string name)
		{
			return AsymmetricAlgorithm.Create(name);
		}

		public static void SetAsymmetricKeySize(ref AsymmetricAlgorithm algorithm, int keySize)
		{
			algorithm.KeySize = keySize;
		}

		public static object ExportRsaParameters(AsymmetricAlgorithm algorithm, bool includePrivate)
		{
			return ((RSA)algorithm).ExportParameters(includePrivate);
		}

		// RSA encryption / decryption (PKCS#1 v1.5, OAEP if asked)
		public static byte[] RsaEncrypt(RSAParameters key, byte[] data, bool oaep)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportParameters(new RSAParameters { Modulus = key.Modulus, Exponent = key.Exponent });
				return rsa.Encrypt(data, oaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
			}
		}

		public static byte[] RsaDecrypt(RSAParameters key, byte[] data, bool oaep)
		{
			using (RSA rsa = RSA.Create())
			{
				NormalizeRsaParameters(ref key);
				rsa.ImportParameters(key);
				return rsa.Decrypt(data, oaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
			}
		}

		// ECDSA / DSA signatures of a hash and their checks, EdDSA over the data itself (TlsContext passes the
		// signature first, then what was signed)
		public static bool VerifyHash(EcPublicParams key, byte[] signature, byte[] hash, string hashName)
		{
			EdwardsDsa verifier = new EdwardsDsa();
			verifier.ImportKeyParameters(key.ToKeyParameters());
			if (key.IsEdwards())
			{
				return verifier.VerifyData(hash, signature);
			}
			return verifier.VerifyHash(hash, signature);
		}

		public static bool VerifyHash(DSAParameters key, byte[] signature, byte[] hash, string hashName)
		{
			using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
			{
				dsa.ImportParameters(new DSAParameters { P = key.P, Q = key.Q, G = key.G, Y = key.Y });
				return dsa.VerifySignature(hash, signature);
			}
		}

		public static byte[] SignHash(EcPublicParams key, byte[] hash, string hashName, bool raw, byte[] context, int contextLength, bool der)
		{
			EdwardsDsa signer = new EdwardsDsa();
			signer.ImportKeyParameters(key.ToKeyParameters());
			return key.IsEdwards() ? signer.SignData(hash) : signer.SignHash(hash);
		}

		public static byte[] SignHash(EcPublicParams key, byte[] data, string hashName)
		{
			return SignHash(key, data, hashName, false, null, 0, true);
		}

		public static byte[] SignHash(DSAParameters key, byte[] hash, string hashName)
		{
			using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
			{
				dsa.ImportParameters(key);
				return dsa.CreateSignature(hash);
			}
		}

		// ---- OcspRequestor.cs: the digest of data by hash name
		public static byte[] Hash(string hashName, byte[] data) { return HashHelper.ComputeHash(hashName, data); }
}
}
