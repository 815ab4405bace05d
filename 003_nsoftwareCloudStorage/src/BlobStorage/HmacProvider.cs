/*
 * Computes a keyed-hash MAC over data fed in chunks, with the algorithm picked by name.
 * InitializeKey must run first to build and key the algorithm. ProcessData then appends each
 * buffer, and a call with finish set closes the hash and stores the result. GetComputedMac returns
 * that result, which is an empty array until a finishing call has run.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	internal sealed class HmacProvider : ISignatureVerifier
	{
		private byte[] m_abHashValue = new byte[0];
		private KeyedHashAlgorithm m_HashObject;
		public void InitializeKey(string HashAlgorithm, byte[] assigned_key)
		{
			// Lowercasing with the invariant culture lets names such as "HMACSHA256" match
			// regardless of case or locale.
			string algo = HashAlgorithm.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (algo.Equals("hmacsha1"))
			{
				m_HashObject = new HmacSha1(assigned_key);
			}
			else if (algo.Equals("hmacmd5"))
			{
				m_HashObject = new HmacMd5(assigned_key);
			}
			else if (algo.Equals("hmacsha256"))
			{
				m_HashObject = new HmacSha256(assigned_key);
			}
			else if (algo.Equals("hmacsha224"))
			{
				m_HashObject = new HmacSha224(assigned_key);
			}
			else if (algo.Equals("hmacsha384"))
			{
				m_HashObject = new HmacSha384(assigned_key);
			}
			else if (algo.Equals("hmacsha512"))
			{
				m_HashObject = new HmacSha512(assigned_key);
			}
			else if (algo.Equals("hmacripemd160"))
			{
				m_HashObject = new HmacRipemd160(assigned_key);
			}
			else
			{
				// An unknown name throws here, before Initialize, so any algorithm built by an
				// earlier call stays in place.
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + HashAlgorithm + "\" not supported.");
			}
			m_HashObject.Initialize();
		}
		public void ProcessData(byte[] buffer, bool finish)
		{
			if (finish)
			{
				m_HashObject.TransformFinalBlock(buffer, 0, buffer.Length);
				// The hash is kept so that GetComputedMac still returns it after ResetHmac
				// restarts the algorithm.
				this.m_abHashValue = m_HashObject.Hash;
			}
			else
			{
				// A null output buffer is passed because only the running hash state matters here,
				// not a copied output.
				m_HashObject.TransformBlock(buffer, 0, buffer.Length, null, 0);
			}
		}
		public void ResetHmac()
		{
			// This restarts hashing with the same key but leaves the last stored MAC in
			// m_abHashValue.
			m_HashObject.Initialize();
		}
		public byte[] GetComputedMac()
		{
			return m_abHashValue;
		}
	}
}
