using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The pseudo-random functions of the async TLS engine (TlsContext.PrfDispatch): the SSL 3.0 key
	/// derivation, the TLS 1.0/1.1 MD5+SHA1 PRF and the TLS 1.2 P_SHA256 / P_SHA384 (RFC 5246 section 5),
	/// as TlsSessionState computes them for TlsConnection.
	/// </summary>
	internal static class PrfFunction
	{
		// SSL 3.0
		public static byte[] I(byte[] secret, byte[] seed, int length)
		{
			byte[] result = new byte[length];
			using (MD5 md5 = MD5.Create())
			using (SHA1 sha1 = SHA1.Create())
			{
				int offset = 0;
				for (int i = 0; offset < length; i++)
				{
					byte[] salt = new byte[i + 1];
					for (int j = 0; j <= i; j++) salt[j] = (byte)('A' + i);
					byte[] inner = sha1.ComputeHash(Join(Join(salt, secret), seed));
					byte[] block = md5.ComputeHash(Join(secret, inner));
					int count = Math.Min(block.Length, length - offset);
					Array.Copy(block, 0, result, offset, count);
					offset += count;
				}
			}
			return result;
		}

		// TLS 1.2 with SHA-256
		public static byte[] B(byte[] secret, byte[] seed, int length)
		{
			return PHash("HMACSHA256", secret, seed, length);
		}

		// TLS 1.2 with SHA-384
		public static byte[] c(byte[] secret, byte[] seed, int length)
		{
			return PHash("HMACSHA384", secret, seed, length);
		}

		// TLS 1.0 / 1.1: P_MD5 over the first half of the secret XOR P_SHA1 over the second half
		public static byte[] E(byte[] secret, byte[] seed, int length)
		{
			int half = (secret.Length + 1) / 2;
			byte[] first = new byte[half];
			byte[] second = new byte[half];
			Array.Copy(secret, 0, first, 0, half);
			Array.Copy(secret, secret.Length - half, second, 0, half);
			byte[] md5 = PHash("HMACMD5", first, seed, length);
			byte[] sha1 = PHash("HMACSHA1", second, seed, length);
			for (int i = 0; i < length; i++) md5[i] ^= sha1[i];
			return md5;
		}

		private static byte[] PHash(string algorithm, byte[] secret, byte[] seed, int length)
		{
			byte[] result = new byte[length];
			using (HMAC hmac = HMAC.Create(algorithm))
			{
				hmac.Key = secret;
				byte[] a = seed;
				int offset = 0;
				while (offset < length)
				{
					a = hmac.ComputeHash(a);
					byte[] block = hmac.ComputeHash(Join(a, seed));
					int count = Math.Min(block.Length, length - offset);
					Array.Copy(block, 0, result, offset, count);
					offset += count;
				}
			}
			return result;
		}

		private static byte[] Join(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			Array.Copy(first, 0, result, 0, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
