/*
 * Wraps a KeyedHashAlgorithm chosen by name for streaming use. Callers run ConfigureHmac first,
 * then HashData chunks ending with a final one, then GetHashValue.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class HmacProvider3:IDataBuffer {
		/// <summary>
		/// hmacsha1 is accepted on any platform. The three SHA-2 names are accepted only on Windows
		/// with a major version above 5 and not WinCE; otherwise the call throws.
		/// </summary>
		public void ConfigureHmac(String algorithmName, byte[] key) {
			hmac = null;
			String name = algorithmName.ToLower();
			if (name.Equals("hmacsha1")) {
				hmac = new HMACSHA1();
			}
			if (ProviderBase.IsWindowsOs()) {
				bool supported = Environment.OSVersion.Version.Major > 5 && !(Environment.OSVersion.Platform == PlatformID.WinCE);
				if (supported) {
					if (name.Equals("hmacsha256")) {
						hmac = new HmacSha256Managed();
					}
					if (name.Equals("hmacsha384")) {
						hmac = new HmacSha384Managed();
					}
					if (name.Equals("hmacsha512")) {
						hmac = new HmacSha512Managed();
					}
				}
			}
			if (hmac == null) {
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + algorithmName + "\" not supported.");
			}
			hmac.Key = key;
			hmac.Initialize();
		}

		public void HashData(byte[] data, bool final) {
			if (final) {
				hmac.TransformFinalBlock(data, 0, data.Length);
				// The result is captured only on the final chunk, so until then GetHashValue
				// returns an empty array.
				hashValue = hmac.Hash;
			}
else {
				hmac.TransformBlock(data, 0, data.Length, null, 0);
			}
		}

		public void Reset() {
			hmac.Initialize();
		}

		public byte[] GetHashValue() {
			return hashValue;
		}

		private KeyedHashAlgorithm hmac = null;
		private byte[] hashValue = new byte[0];
	}
}
