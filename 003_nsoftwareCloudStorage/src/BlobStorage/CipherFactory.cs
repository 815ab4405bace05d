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
		// the hash algorithm of a name
		public static HashAlgorithm D(string hashName)
		{
			return HashHelper.k(hashName);
		}

		// hash size in bits
		public static int k(HashAlgorithm algorithm)
		{
			return HashHelper.Q(algorithm);
		}

		// the value of a finished hash
		public static byte[] Q(HashAlgorithm algorithm)
		{
			return HashHelper.H(algorithm);
		}

		// the HMAC of a name (HMACSHA1, HMACSHA256...)
		public static KeyedHashAlgorithm T(string hmacName)
		{
			KeyedHashAlgorithm hmac = HMAC.Create(hmacName);
			if (hmac == null) throw new CryptographicException("Could not create keyed hash algorithm: \"" + hmacName + "\" not supported.");
			return hmac;
		}

		// set the key of an HMAC
		public static void y(KeyedHashAlgorithm hmac, byte[] key)
		{
			hmac.Key = key;
		}

		// random bytes
		public static byte[] iP(int length)
		{
			return HashHelper.XB(length);
		}

		// count random bytes into data from offset
		public static void A(byte[] data, int offset, int count)
		{
			byte[] random = HashHelper.XB(count);
			Array.Copy(random, 0, data, offset, count);
		}

		// the unsigned big-endian bytes of a number
		public static byte[] iO(BigNumber number)
		{
			return number.K();
		}

		// whether size is one of the legal key sizes
		public static bool tj(KeySizes[] legalSizes, int size)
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
		public static void @if(KeySizes[] legalSizes)
		{
			throw new CryptographicException("Specified key is not a valid size for this algorithm.");
		}

		// RSA parameters as RSACryptoServiceProvider takes them: modulus and exponent without leading zero
		// bytes, the private exponent as long as the modulus, the CRT values half as long
		public static void @is(ref RSAParameters parameters)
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
		public static byte[] S(string hashName, byte[] data)
		{
			return HashHelper.ii(hashName, data);
		}

		public static byte[] W(string hmacName, byte[] key, byte[] data)
		{
			using (KeyedHashAlgorithm hmac = T(hmacName.ToUpperInvariant()))
			{
				y(hmac, key);
				return hmac.ComputeHash(data);
			}
		}

		// --- p8ed (EdDsaAlgorithm, Zi.cs): ECDSA signatures as DER SEQUENCE { INTEGER r, INTEGER s } ---
		public static byte[] to(byte[] r, byte[] s)
		{
			return HashHelper.ip(r, s);
		}

		public static bool td(byte[] signature, nb parts)
		{
			return HashHelper.iJ(signature, parts);
		}
	}
}
